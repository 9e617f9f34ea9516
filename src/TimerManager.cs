/// <summary>
/// 
/// UGUI可用来做一些定时任务的计时器管理类
///
/// </summary>
///
using System;
using System.Collections.Generic;
using UnityEngine;
using Jaldalia;
using System.Runtime;
/// <summary>
/// Pooled timer scheduler that Unity drives through Update and LateUpdate. Init must run before
/// NewTimer, because the dictionaries and pool are only created there. Each timer is keyed by an
/// increasing integer ID.
/// </summary>
public class TimerManager : SingletonMonoBehaviour<TimerManager>
{
    /// <summary>
    /// 通过ID快速找到一个计时器
    /// </summary>
    private Dictionary<int, Timer> m_timerDict;
    /// <summary>
    /// 对象池容器
    /// </summary>
    private Queue<Timer> m_timerQueue;
    /// <summary>
    /// 下一个Tiemr的ID
    /// </summary>
    private int NextID;
    /// <summary>
    /// 待添加Timer
    /// </summary>
    private Dictionary<int, Timer> m_waitToAddTimerDict;
    /// <summary>
    /// Resets the ID counter, recreates every collection and pre-fills the pool with size reset
    /// timers. Calling it again drops all running and pending timers. With size 0 the pool starts
    /// empty and NewTimer allocates.
    /// </summary>
    public void Init(int size)
    {
        NextID = 0;
        m_waitToAddTimerDict = new Dictionary<int, Timer>();
        m_timerDict = new Dictionary<int, Timer>();

        m_timerQueue = new Queue<Timer>(size);

        for (int i = 0; i < size; i++)
        {
            Timer timer = new Timer();
            timer.Reset();
            m_timerQueue.Enqueue(timer);
        }
    }

    /// <summary>
    /// 创建分配一个新的计时器,并返回这个计时器的ID
    /// </summary>
    /// <param name="repeatRate">间隔时间,秒</param>
    /// <param name="endTime">总共执行的时间,秒</param>
    /// <param name="callback">触发执行的方法</param>
    /// <returns></returns>
    public int NewTimer(float repeatRate, float endTime, Action callback)
    {
        Timer timer;
        // Reuses a pooled timer when one is left, otherwise allocates; InitTimer reconfigures it
        // either way.
        if (m_timerQueue.Count > 0)
        {
            timer = m_timerQueue.Dequeue();
        }
        else
        {
            timer = new Timer();
        }
        timer.InitTimer(repeatRate, endTime, callback);
        int id = NextID++;

        // New timers wait in the pending dictionary and only join m_timerDict in LateUpdate, so a
        // timer created from a callback during Update never alters the collection being ticked.
        // IDs start at 0, so the first three calls return 0, 1 and 2.
        m_waitToAddTimerDict.Add(id, timer);
        return id;
    }

    /// <summary>
    /// 根据唯一的ID强制移除一个计时器
    /// </summary>
    /// <param name="id">计时器对应ID</param>
    public void RemoveTimer(int id)
    {
        // Clears the ID from both the active and pending sets; an unknown ID is ignored, and the
        // removed timer is not returned to the pool.
        m_timerDict.Remove(id);
        m_waitToAddTimerDict.Remove(id);
    }
    private void Update()
    {
        // The null check covers frames that run before Init.
        if (m_timerDict != null && m_timerDict.Count > 0)
        {

            List<int> removes;
            List<KeyValuePair<int, Timer>> snapshot;
            using (ListPool<int>.Block(out removes))
            using (ListPool<KeyValuePair<int, Timer>>.Block(out snapshot))
            {
                // Ticking a copy lets callbacks call RemoveTimer without breaking the enumeration.
                // The ContainsKey check skips timers already removed earlier in this frame.
                snapshot.AddRange(m_timerDict);
                foreach (KeyValuePair<int, Timer> kv in snapshot)
                {
                    if (!m_timerDict.ContainsKey(kv.Key))
                    {
                        continue;
                    }
                    Timer value = kv.Value;

                    if (value.Update(Time.deltaTime))
                    {
                        removes.Add(kv.Key);
                    }
                }
                foreach (int remove in removes)
                {
                    Timer finished;
                    // TryGetValue skips IDs that a later callback removed after they were marked,
                    // so only finished timers still present go back to the pool.
                    if (m_timerDict.TryGetValue(remove, out finished))
                    {
                        m_timerQueue.Enqueue(finished);
                        m_timerDict.Remove(remove);
                    }
                }
            }
        }
    }
    private void LateUpdate()
    {
        if (m_waitToAddTimerDict != null && m_waitToAddTimerDict.Count > 0)
        {
            // This runs after every Update in the frame, so a timer created this frame gets its
            // first tick in the next frame.
            foreach (KeyValuePair<int, Timer> kv in m_waitToAddTimerDict)
            {
                m_timerDict.Add(kv.Key, kv.Value);
            }
            m_waitToAddTimerDict.Clear();
        }
    }
}

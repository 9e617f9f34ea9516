/*
 * Timer driven by explicit Update calls that fires its callback once at EndTime, or every
 * repeatRate seconds with an optional stop at EndTime; Update returns true only on the call that
 * finishes it, after which all state is reset.
 */
using System;
using UnityEngine;

namespace Jaldalia
{
    public class Timer
    {
        public float EndTime { get; private set; }
        
        private float m_repeatRate; //触发时间间隔
        private bool m_isRepeat; //是否循环触发

        private float m_interval; //记录每次触发的时间间隔
        private float m_curTime; //记录经过的总时间,用于计算endTime

        private bool isTicked; //判断这次tick是否已经被tick过（避免总时间到endTime时精度未到固定间隔）
        private bool IsRunning; //计时器是否执行
        
        private Action m_tickEvent; //计时器的触发事件

        public void Reset()
        {
            IsRunning = false;
            EndTime = 0;
            m_repeatRate = 0;
            m_isRepeat = false;
            m_interval = 0;
            m_curTime = 0;
            m_tickEvent = null;
        }
        
        /// <summary>
        /// A repeatRate of zero or less gives a one-shot timer; m_interval and m_curTime keep
        /// earlier values unless Reset has been called.
        /// </summary>
        public void InitTimer (float repeatRate, float endTime, Action callback) {
            m_repeatRate = repeatRate;
            EndTime = endTime;
            m_isRepeat = repeatRate > 0;
            m_tickEvent = callback;
            IsRunning = true;
        }

        private void Tick()
        {
            m_tickEvent?.Invoke();
        }

        public bool Update (float deltaTime)
        {
            if(!IsRunning)
                return false;
            
            if (m_isRepeat) {
                isTicked = false;
                m_interval += deltaTime;
                // m_interval restarts at zero instead of keeping the overshoot, so with repeatRate
                // 1 and steps of 0.6, ticks fire at 1.2 and 2.4 seconds.
                if (m_interval >= m_repeatRate) {
                    m_interval = 0;
                    isTicked = true;
                    Tick();
                }

                //EndTime <= 0 代表永不停止的计时器
                if (EndTime > 0) {
                    m_curTime += deltaTime;
                    if (m_curTime >= EndTime) {
                        // isTicked stops a second callback when the last step reaches both
                        // repeatRate and EndTime.
                        if (!isTicked) {
                            Tick();
                        }
                        
                        Reset();
                        return true;
                    }
                }
            }
            else {
                m_curTime += deltaTime;
                if (m_curTime >= EndTime) {
                    Tick();
                    Reset();
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Holds one character's schedule settings: a priority per schedule type, where 0 or a missing
 * entry means off, and a cached list of enabled types ordered by priority. Init gives every type
 * from the game data's list that lacks an entry priority 2, then builds that list. SetPriority and
 * EnableAll do not re-sort, so SortPriority must run after them before GetSortedScheduleList
 * reflects the change.
 */
using System.Collections.Generic;

public class ScheduleData
{
    public int ChrID;
    public Dictionary<int,int> PriorityMap;

    public string ForestArea;//伐竹指定区域

    public int TrainTime;//杂项状态训练截止时间
    public float TodayTrainTime;//今日已进行杂项状态训练时间

    public int ZazenTime;//打坐截止时间
    public float TodayZazenTime;//今日已进行打坐时间
    
    public int ReadTime;//看书截止时间
    public float TodayReadTime;//今日已进行看书时间

    private List<int> SortedScheduleList;
    
    public bool IsOn(int scheduleType)
    {
        PriorityMap.TryGetValue(scheduleType, out var priority);
        // Missing types read as 0 and count as off, as do negative priorities.
        return priority > 0;
    }

    public void Init()
    {
        if (PriorityMap==null)
        {
            PriorityMap = new Dictionary<int, int>();
        }

        for (int i = 0; i < SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.ScheduleTypeList.Count; i++)
        {
            var type = SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.ScheduleTypeList[i];
            if (!PriorityMap.ContainsKey(type))
            {
                PriorityMap[type] = 2;
            }
        }
        SortPriority();
    }

    public void SetPriority(int scheduleType,int priority)
    {
        PriorityMap[scheduleType] = priority;
    }
    
    public void SortPriority()
    {
        if (SortedScheduleList==null)
        {
            SortedScheduleList = new List<int>();
        }
        else
        {
            SortedScheduleList.Clear();
        }

        foreach (var key in SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.ScheduleTypeList)
        {
            if (IsOn(key))
            {
                SortedScheduleList.Add(key);
            }
        }
        
        // Higher priority comes first; ties fall back to DefaultSchedulePriorityMap, also higher
        // first, so two types at 2 with defaults 1 and 5 put the 5 type first. Equal defaults
        // leave the order unspecified.
        SortedScheduleList.Sort((a, b) =>
        {
            PriorityMap.TryGetValue(a, out var pA);
            PriorityMap.TryGetValue(b, out var pB);
            if (pA==pB)
            {
                SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.DefaultSchedulePriorityMap.TryGetValue(a, out pA);
                SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.DefaultSchedulePriorityMap.TryGetValue(b, out pB);
            }
            return -pA.CompareTo(pB);
        });
    }
    
    public List<int> GetSortedScheduleList()
    {
        // Null until SortPriority first runs; each sort clears and refills the same list instance.
        return SortedScheduleList;
    }

    public void EnableAll(bool enable)
    {
        if (enable)
        {
            foreach (var key in SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.ScheduleTypeList)
            {
                if (!IsOn(key)) 
                    SetPriority(key, 2);
            }
        }
        else
        {
            foreach (var key in SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.ScheduleTypeList)
            {
                if (IsOn(key)) 
                    SetPriority(key, 0);
            }
        }
    }
}

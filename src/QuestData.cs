/*
 * Holds one quest's saved progress: current stage, finished and hidden flags, countdown end time,
 * extra trace targets, requirement counters and stages already triggered. Maps are created lazily
 * on first write, and the getters treat a null map as empty.
 */
using System.Collections.Generic;

public class QuestData
{
    public class MapRegion
    {
        public string MapID;
        public string RegionID;
    }

    public string ID;
    public int Stage;
    public bool IsOver;
    public bool HideOnPanel;
    public int EndTime;
    public List<string> ExtraTraceEntityIDList;
    public List<MapRegion> ExtraTracePosList;

    public Dictionary<int, bool> TriggeredStages;
    
    public Dictionary<int, int> RequirementValueMap;

    public void SetCountdown(int countdown)
    {
        // End time is counted in the same quarters as TotalQuarters: at 100 with a countdown of 8
        // it becomes 108; the trace log is then notified with this quest.
        EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + countdown;
        EventDispatcher.Broadcast("TraceLog.UpdateCountdown", this);
    }

    /// <summary>
    /// Clears collections in place and leaves null ones null.
    /// </summary>
    public void Reset()
    {
        Stage = -1;
        IsOver = false;
        HideOnPanel = false;
        EndTime = 0;
        ExtraTraceEntityIDList?.Clear();
        ExtraTracePosList?.Clear();
        RequirementValueMap?.Clear();
        TriggeredStages?.Clear();
    }

    public void SetRequirementValue(int id, int value)
    {
        if (RequirementValueMap == null)
        {
            RequirementValueMap = new Dictionary<int, int>();
        }
        RequirementValueMap[id] = value;
    }
    public int GetRequirementValue(int id)
    {
        if (RequirementValueMap == null)
        {
            return 0;
        }
        // A missing id leaves value at its default, so the result is 0.
        RequirementValueMap.TryGetValue(id, out var value);
        return value;
    }
    
    public bool IsStageTriggered(int stage)
    {
        if (TriggeredStages == null)
        {
            return false;
        }
        return TriggeredStages.ContainsKey(stage);
    }
    public void SetTriggeredStage(int stage)
    {
        if (TriggeredStages == null)
        {
            TriggeredStages = new Dictionary<int, bool>();
        }
        // Only key presence is read by IsStageTriggered; the stored value is always true.
        TriggeredStages[stage] = true;
    }

    /// <summary>
    /// Removes the listed stages so IsStageTriggered reports them as not triggered; a null list or
    /// map does nothing.
    /// </summary>
    public void ResetTriggeredStages(List<int> list)
    {
        if (list == null || TriggeredStages == null)
        {
            return;
        }
        foreach (int stage in list)
        {
            TriggeredStages.Remove(stage);
        }
    }
} 

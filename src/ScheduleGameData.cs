/*
 * Schedule config: the type list and tie-break priorities ScheduleData reads, a default train time
 * and colors.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScheduleGameData : BaseGameData
{
    public List<int> ScheduleTypeList;
    public Dictionary<int, int> DefaultSchedulePriorityMap;
    public int DefaultTrainTime;
    public List<Color> PriorityColorList;
}

/*
 * Saved schedule state: a ScheduleData per int key and a CustomPriority flag.
 */
using System.Collections.Generic;

public class ScheduleUserData
{
    public Dictionary<int,ScheduleData> ScheduleDataMap;
    public bool CustomPriority;
}

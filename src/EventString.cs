/// <summary>
/// Event keys named Group_Event; each carries the same string as Events.Group.Event, so listeners
/// of either name hear the other's broadcasts.
/// </summary>
public static class EventString
{
    public const string GameUpdate = Events.GameUpdate;
    public const string AddCommonMessage = Events.QuestMessage.AddCommonMessage;
    public const string AddCommonMessageWithName = Events.QuestMessage.AddCommonMessageWithName;
    public const string Building_UpdateBuildingItem = Events.Building.UpdateBuildingItem;
    public const string EscortAgency_UpdateOrderList = Events.EscortAgency.UpdateOrderList;
    public const string EscortAgency_UpdateSpentTime = Events.EscortAgency.UpdateSpentTime;
    public const string Record_AddFloatText = Events.Record.AddFloatText;
    public const string Time_OnDayChanged = Events.Time.OnDayChanged;
    public const string Time_UpdateQuarter = Events.Time.UpdateQuarter;
    public const string TraceLog_UpdateQuestTrace = Events.TraceLog.UpdateQuestTrace;
    public const string TraceLog_UpdateRandomQuest = Events.TraceLog.UpdateRandomQuestTrace;
}

/// <summary>
/// What happened to or with a map entity; passed to triggers as the TriggerMapEntityEvent
/// context argument, which makes up the event key a trigger registers under. Stored in trigger
/// data as its int value, so new members go at the end.
/// </summary>
public enum MapEntityEvent
{
    MeetPlayer,
    Talk,
    Hit,
    Investigate,
    PutInAndTakeOut,
    WakeUp,
    BattleStart,
    Kill,
    Steal,
    BeKilled,
    BeDefeated,
    CompeteWin,
    CompeteLose,
    AggressEvent,
    Comatose,
    Awake,
    Reset,
    On,
    Off,
}

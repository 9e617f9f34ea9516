/// <summary>
/// Tracks a three-step state that defaults to NotStarted (0).
/// </summary>
public enum LunWuState
{
    NotStarted,
    Started,
    AllRoundEnd
}

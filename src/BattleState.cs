/// <summary>
/// Three battle lifecycle states: Started (0), Over (1) and Exited (2).
/// </summary>
public enum BattleState
{
    Started,
    Over,
    Exited
}

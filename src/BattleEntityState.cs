/// <summary>
/// Lists battle entity states from Idle (0) to Fall (7), with Count at 8, one past the last.
/// </summary>
public enum BattleEntityState {
    Idle,
    Forward,
    Leave,
    Moves,
    Hurt,
    Dodge,
    Parry,
    Fall,
    Count
}

/// <summary>
/// Common battle actions from Rest (0) to Custom (5), with Count at 6.
/// </summary>
public enum CommonBattleActionType {
    Rest,
    ChangeWeapon,
    Halt,
    Escape,
    Surrender,
    Custom,
    Count
}

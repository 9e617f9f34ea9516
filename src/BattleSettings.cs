/// <summary>
/// Battle options as distinct bits that combine with |, so DisallowEscape | PlayerInitiated is 5;
/// None and Default are both 0.
/// </summary>
public enum BattleSettings
{
    None = 0x0,
    DisallowEscape = 0x1,
    ContinueOnDefeat = 0x2,
    PlayerInitiated = 0x4,
    DisallowAssist = 0x8,
    AggravateEnemy = 0x10,
    BattleKillerFirst = 0x20,
    Default = None
}

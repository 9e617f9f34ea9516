/// <summary>
/// Uses separate bits for player states, so they can combine; Battle | Arrested is 0x210.
/// </summary>
public enum MapPlayerState
{
    Idle = 1,
    Attacked = 2,
    Battle = 0x10,
    Teleporting = 0x80,
    Arrested = 0x200
}

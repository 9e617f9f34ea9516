/// <summary>
/// Classifies moves as Normal (0), Active (1) or Passive (2).
/// </summary>
public enum MartialMoveType
{
    Normal,
    Active,
    Passive
}

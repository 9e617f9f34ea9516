/// <summary>
/// Two bounty kinds, Arrest (0) and Collect (1); Count is 2.
/// </summary>
public enum BountyType
{
    Arrest,
    Collect,
    Count
}

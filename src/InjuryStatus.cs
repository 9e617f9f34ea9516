/// <summary>
/// Orders treatment states from Untreated (0) to Treated (2); Count is 3.
/// </summary>
public enum InjuryStatus
{
    Untreated,
    Treating,
    Treated,
    Count
}

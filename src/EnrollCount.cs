/// <summary>
/// Pairs a MaxPrestige threshold with a RandomValueInt count for enrollment.
/// </summary>
public struct EnrollCount
{
    public int MaxPrestige;
    public RandomValueInt Count;
}

/// <summary>
/// Holds four integer bounty reward amounts, each 0 in a default instance.
/// </summary>
public struct BountyReward {
    public int Contribution;
    public int Prestige;
    public int Money;
    public int Potential;
}

/// <summary>
/// The maximum roving bandit level for one location ID.
/// </summary>
public class RovingBanditDistributionInfo
{
  public string LocationID;
  public int MaxLevel;
}

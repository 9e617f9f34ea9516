/*
 * Configuration for a bounty board: maximum amount, per-bounty weights, and map ID and filters.
 */
using System.Collections.Generic;

public class BountyBoardInfo
{
  public string ID;
  public int MaxAmount;
  public Dictionary<string, int> BountyWeightMap;
  public string MapID;
  public List<string> MapFilter;
}

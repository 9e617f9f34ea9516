/*
 * Per-save bounty state: active bounties by ID, the next ID and time, unclaimed rewards, and the
 * roving bandits list.
 */
using System.Collections.Generic;

public class BountyUserData
{
  public Dictionary<int, BountyData> BountyDataMap;
  public int NextBountyID;
  public int NextBountyTime;
  public int UnClaimedMoney;
  public int UnClaimedContribution;
  public int UnClaimedPrestige;
  public int UnClaimedPotential;
  public List<string> RovingBandits;
}

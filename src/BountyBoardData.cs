/*
 * Runtime state of one bounty board: its ID, listed bounty IDs and next bounty time.
 */
using System.Collections.Generic;

public class BountyBoardData
{
  public string ID;
  public List<int> mBountyDataList;
  public int NextBountyTime;
}

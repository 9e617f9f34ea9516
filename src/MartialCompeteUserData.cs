/*
 * Stores saved martial-competition progress: round, state, round end time, first-prize flag, and
 * competitor entries keyed by int.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompetitorData
{
  public string EntityID;
  public int ChrID;
  public int Score;
  public int Rank;
  public bool IsDefaultEnemy;
}

public class MartialCompeteUserData
{
  public int Round;
  public LunWuState State;
  public Dictionary<int, CompetitorData> CompetitorMap;
  public bool WonFirstPrize;
  public int RoundEndTime;
}

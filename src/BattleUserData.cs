/*
 * Per-save battle data: default traveler and defender grid positions, and provoke-battle records.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleUserData
{
  public List<Vector2Int> TravelerPosList;
  public List<Vector2Int> DefenderPosList;
  public Dictionary<int, ProvokeBattleRecord> ProvokeBattleRecordMap;
}

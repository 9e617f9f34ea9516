/*
 * A named formation: a list of grid positions, identified by ID and ModID.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleFormation
{
  public ulong ModID;
  public int Type;
  public int ID;
  public string Name;
  public List<Vector2Int> PosList;
}

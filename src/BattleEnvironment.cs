/*
 * Pairs an integer ID with an integer grid position.
 */
using UnityEngine;

public class BattleEnvironment
{
  public int ID;
  public Vector2Int GridPos;
}

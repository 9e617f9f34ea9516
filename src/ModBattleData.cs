/*
 * A mod's own formations and common actions, each with a counter for the next ID.
 */
using System.Collections.Generic;

public class ModBattleData
{
  public int NextFormationID;
  public Dictionary<int, BattleFormation> BattleFormationMap;
  public int NextActionID;
  public Dictionary<int, CommonBattleAction> CommonBattleActions;
}

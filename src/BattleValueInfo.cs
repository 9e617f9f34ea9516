/*
 * Display styling for one battle value type: text color, color code, description and recovery
 * flag.
 */
using UnityEngine;

public class BattleValueInfo
{
  public Color TextColor;
  public bool IsRecoveryValue;
  public string ColorCode;
  public string Description;
}

/*
 * Holds the battle configuration that BattleModel reads from the global game data. It has
 * message-ID arrays that are picked from at random for parry and dodge text, and lookup maps for
 * damage types, auras, zhen fa, formations, value and text styling, and provoke-battle presets.
 * NextFormationID is the counter AddFormation uses for formations under mod ID 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleGameData : BaseGameData
{
  public int ParryTextID;
  public int DodgeTextID;
  public int ForceResistTextID;
  public int SPMax;
  public Dictionary<int, MoveDamageTypeInfo> MoveDamageTypeInfoMap;
  public List<DamageStatusInfo> DamageStatusInfoList;
  public List<CommonBattleAction> CommonBattleActions;
  public int[] WeaponParryMsg;
  public int[] UnarmedParryMsg;
  public int[] WeaponParryHiddenMsg;
  public int[] UnarmedParryHiddenMsg;
  public int[] DodgeMsg;
  public Dictionary<string, ZhenFa> ZhenFaMap;
  public Dictionary<int, AuraInfo> AuraInfoMap;
  public List<int> HotKeyList;
  public Dictionary<int, string> BattleCastAreaDescMap;
  public int NextFormationID;
  public List<string> BattleTeamFilterTexts;
  public Dictionary<int, BattleFormation> BattleFormationMap;
  public List<string> BattleTypeTexts;
  public Dictionary<int, BattleValueInfo> BattleValueInfoMap;
  public Dictionary<int, BattleTextInfo> BattleTextInfoMap;
  public Dictionary<int, ProvokeBattlePreset> ProvokeBattlePresetMap;
  /// <summary>
  /// Maps each helper entity ID to a preset ID. SaveInfo(0) rebuilds it from the Helpers of every
  /// preset before saving.
  /// </summary>
  public Dictionary<string, int> EntityProvokeBattleIdMap;
}

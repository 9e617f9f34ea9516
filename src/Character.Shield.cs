/*
 * Handles shield modifiers on a Character. A shield is any modifier reached through ModifierIDMap
 * whose ShieldValue is above zero. RemoveShiled strips every such modifier, and TakeShieldEffect
 * lets shields absorb a hit and returns the damage left over. Both methods look up each modifier
 * and its info through ModifierModel, gather the ones to drop in a pooled list, and call
 * RemoveModifier once the loops over ModifierIDMap have finished. CanWrite is a separate check of
 * the literacy knowledge level.
 */
using System.Collections.Generic;
using UnityEngine;
using ExcelDataReader;
using UnityEngine.Assertions;

public partial class Character
{
    public void RemoveShiled(){
        if(ModifierIDMap == null){
            return;
        }
        // The pooled list is handed back when the using block ends. Removals wait until
        // enumeration is over so that ModifierIDMap is left unchanged while it is being walked.
        using(ListPool<KeyValuePair<Modifier, ModifierInfo>>.Block(out var removeModifierInfos))
        {
            foreach(KeyValuePair<string, List<int>> kvp in ModifierIDMap){
                foreach(int modifierID in kvp.Value){
                    Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                    if(modifier.ShieldValue <= 0){
                        continue;
                    }
                    ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
                    removeModifierInfos.Add(new KeyValuePair<Modifier, ModifierInfo>(modifier, modifierInfo));
                }
            }

            foreach(KeyValuePair<Modifier, ModifierInfo> kvp in removeModifierInfos){
                RemoveModifier(kvp.Key, kvp.Value, true);
            }
        }
    }

    // consume shield and reduce damage, return damage
    public int TakeShieldEffect(BattleEntity entity, int damage){
        if(ModifierIDMap == null){
            return damage;
        }
        int maxShield = 0;
        Modifier maxShieldModifier = null;
        using(ListPool<KeyValuePair<Modifier, ModifierInfo>>.Block(out var removeModifierInfos))
        {
            foreach(KeyValuePair<string, List<int>> kvp in ModifierIDMap){
                foreach(int modifierID in kvp.Value){
                    Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                    if(modifier.ShieldValue <= 0){
                        continue;
                    }
                    if(modifier.ShieldValue > maxShield){
                        maxShield = modifier.ShieldValue;
                        maxShieldModifier = modifier;
                    }
                    // Every shield is reduced by the full damage, not by a share of it. A shield
                    // equal to or below the damage is queued for removal. Example: shields of 30
                    // and 10 with damage 20 leave the 30 at 10, and the 10 is removed.
                    if(modifier.ShieldValue > damage){
                        modifier.SetShieldValue(modifier.ShieldValue - damage);
                    }
                    else{
                        ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
                        removeModifierInfos.Add(new KeyValuePair<Modifier, ModifierInfo>(modifier, modifierInfo));
                    }
                }
            }

            if(maxShieldModifier != null){
                // The reported loss is capped by the largest shield. In the example, min(30, 20) =
                // 20.
                int shieldLoss = Mathf.Min(maxShield, damage);
                // While an entity is acting, the loss is attached to that entity's battle text.
                // Otherwise a message carrying this character's name goes straight into the battle
                // description. The floating value is broadcast in both cases.
                if(BattleManager.Instance.IsEntityActing){
                    entity.AddBattleTextValue(BattleTextType.ShieldLoss, shieldLoss);
                }
                else{
                    BattleTextInfo info = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.ShieldLoss);
                    string message = info.GetBattleMsg(GetName(), shieldLoss);
                    BattleManager.Instance.AppendBattleDesc(message);
                }
                EventDispatcher.Broadcast<BattleValueType, /** entityID */ int, /** value */ int>(Events.EventType.Battle_AddFloatingValue, BattleValueType.ShieldLoss, entity.ID, shieldLoss);
            }

            foreach(KeyValuePair<Modifier, ModifierInfo> kvp in removeModifierInfos){
                RemoveModifier(kvp.Key, kvp.Value, true);
            }
        }
        // Only the largest shield lowers the damage. In the example 20 - 30 is clamped to 0, and a
        // hit of 50 would pass 20 through.
        return Mathf.Max(damage - maxShield, 0);
    }

    public bool CanWrite()
	{
        int level = GetKnowledgeLevel(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.LiterateID);
        // A character can write once the knowledge named by LiterateID reaches level 50 or higher.
        return level >= 50;
    }
}

/*
 * Manages the modifiers on a character. It adds them with characteristic replacement, immunity,
 * group-level and same-caster checks, changes their stacks, removes them, expires them by world
 * minutes or battle turns, and purges buffs or debuffs. Per-character state is ModifierIDMap,
 * which maps a modifier info ID to the list of live modifier IDs, while the Modifier objects are
 * fetched from ModifierModel by ID. A new modifier is registered by ApplyModifier, which records
 * its ID, calls Init and applies its CacheValues as stats. The other RemoveModifier overloads, the
 * timers and the purges end in RemoveModifier(Modifier, ModifierInfo, bool), which unapplies those
 * values and deletes the modifier from ModifierModel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class Character
{
    /// <summary>
    /// Battle version of adding a modifier, with rounds counted in turns. It returns the new or
    /// reused Modifier, or null when the ID is empty, stack is 0, the info is missing or replaced
    /// by "null", the character avoids it, an existing entry is stale, or a higher group level
    /// blocks it. casterID decides reuse when AllowDifferentCaster is set, and resultData is passed
    /// to the triggers.
    /// </summary>
    public Modifier AddModifier(int casterID, string modifierInfoID, int startTurn, int rounds, int stack, bool isAura, BattleActionResultData resultData = null)
    {
        if (string.IsNullOrEmpty(modifierInfoID))
        {
            return null;
        }

        // Only zero is rejected here. For a new Stackable modifier the count is clamped into
        // 1..MaxStack further down.
        if (stack == 0)
            return null;

        // Each characteristic may remap the requested ID. The first characteristic with a mapping
        // wins and the loop stops, so a replaced ID is never remapped a second time.
        if (Characteristics != null)
        {
            foreach (string chara in Characteristics)
            {
                Characteristic charaInfo = CharacterModel.Instance.GetCharacteristic(chara);
                if (charaInfo?.ReplaceModifierMap != null && charaInfo.ReplaceModifierMap.TryGetValue(modifierInfoID, out string replacedModifierID))
                {
                    modifierInfoID = replacedModifierID;
                    break;
                }
            }
        }

        // This compares against the literal text "null", not a null reference, so a replacement
        // map can cancel the add by mapping to that word.
        if (modifierInfoID == "null")
        {
            return null;
        }

        ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifierInfoID);
        if (modifierInfo == null)
        {
            return null;
        }

        //dobule check
        if (!ModifierIDMap.TryGetValue(modifierInfoID, out List<int> addedModifierIDAry))
        {
            // Creates the per-info list on first use, so the code below can read and append to
            // addedModifierIDAry without a null check. The entry stays in the map even if the add
            // is refused later.
            addedModifierIDAry = new List<int>();
            ModifierIDMap[modifierInfoID] = addedModifierIDAry;
        }

        // flags is a local copy of the enum value, so the aura overrides below affect only this
        // call. StackModifier and ApplyModifier read modifierInfo's own flags and do not see these
        // overrides.
        ModifierFlags flags = modifierInfo.flags;

        // An aura skips immunity, runs the add and refresh triggers, reuses the single existing
        // instance whatever its caster, and is always refreshed when re-added.
        if (isAura)
        {
            flags |= ModifierFlags.CannotAvoid;
            flags |= ModifierFlags.UseInBattle;
            flags &= ~ModifierFlags.HideInBattle;
            flags &= ~ModifierFlags.HideFloatingMsg;
            flags &= ~ModifierFlags.AllowDifferentCaster;
            flags &= ~ModifierFlags.NotRefreshable;
        }

        // A modifier that is neither a buff nor poison is treated as a debuff by the checks below.
        if (!flags.CheckFlag(ModifierFlags.CannotAvoid))//看下自己身上是否有免疫的
        {
            //如果没有强制,那么尝试免疫,看看有没有对应的免疫
            bool isBuff = flags.CheckFlag(ModifierFlags.IsBuff);
            bool isPoison = flags.CheckFlag(ModifierFlags.Poison);

            // Avoiding a debuff also clears the existing debuffs through CounteractDebuff, then
            // shows floating text and a battle log line before refusing the add.
            if (!isBuff && !isPoison && IsStateEffective(ModifierState.AvoidDebuff))
            {
                //如果免疫到debuff
                // 解除所有debuff
                CounteractDebuff();
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(this.ID);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1838", modifierInfo.GetText("Name")));
                string hitMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1840", this.GetName(), modifierInfo.GetText("Name"));
                BattleManager.Instance.AppendBattleDesc(hitMsg);
                return null;
            }
            else if (isBuff && !flags.CheckFlag(ModifierFlags.MartialActive) && IsStateEffective(ModifierState.AvoidBuff))//不能是主动技能
            {
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(this.ID);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1839", modifierInfo.GetText("Name")));
                string hitMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1841", this.GetName(), modifierInfo.GetText("Name"));
                BattleManager.Instance.AppendBattleDesc(hitMsg);
                return null;
            }
            else if (isPoison && IsStateEffective(ModifierState.AvoidPoison))
            {
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(this.ID);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1838", modifierInfo.GetText("Name")));
                string hitMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1840", this.GetName(), modifierInfo.GetText("Name"));
                BattleManager.Instance.AppendBattleDesc(hitMsg);
                return null;
            }

            // A live modifier that lists the new ID in its AvoidModifierList blocks the add with
            // no text shown. Entries with empty lists are skipped because they hold no live
            // instance.
            foreach (var kv in ModifierIDMap)
            {
                if (kv.Value.Count > 0)
                {
                    ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);
                    //免疫的规则是互相的
                    if (info.AvoidModifierList != null && info.AvoidModifierList.Contains(modifierInfoID))
                    {
                        return null;
                    }
                }
            }
        }

        // isNewModifier separates the create path from the refresh path. oldModifier ends up as
        // the instance to return.
        bool isNewModifier = false;
        Modifier oldModifier = null;
        //看看自身是否有可替换的Modifier
        if (addedModifierIDAry.Count != 0 && !flags.CheckFlag(ModifierFlags.AllowDifferentCaster))
        {
            // Without AllowDifferentCaster, an info keeps one shared instance, the first ID in its
            // list. If that ID no longer resolves, only the stale entry is dropped and this call
            // returns null instead of creating a replacement.
            int oldModifierID = addedModifierIDAry[0];
            oldModifier = ModifierModel.Instance.GetModifier(oldModifierID); //获取这个Buff对象
            if (oldModifier == null) //如果是空的话
            {
                addedModifierIDAry.RemoveAt(0);//清除这个信息
                return null; //添加过程终止
            }
        }
        else
        {
            // This branch runs when nothing is registered yet or different casters are allowed. A
            // grouped info removes same-or-lower levels of its group, including earlier instances
            // of this same info, and is refused if a higher level exists.
            if (modifierInfo.GroupID != null)
            {
                if (HasHigherLevelGaroupModifier(modifierInfo) == false)
                {
                    isNewModifier = true;
                    oldModifier = ModifierModel.Instance.GenerateModifier();
                }
            }
            else
            {
                // A match from the same caster fills oldModifier and goes down the refresh path.
                // Otherwise a fresh modifier is generated.
                if (HasSameCasterModifier(modifierInfo, casterID, out oldModifier) == false)
                {
                    isNewModifier = true;
                    oldModifier = ModifierModel.Instance.GenerateModifier();
                }
            }
        }

        // oldModifier is null here only when a higher group level refused the add.
        if (oldModifier != null)
        {
            if (isNewModifier)
            {
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(this.ID);
                // Battle modifiers use Turn mode, and UpdateModifierTime skips Turn-mode
                // modifiers, leaving their expiry to UpdateModifierTimeInBattle.
                oldModifier.TimerMode = ModifierTimerMode.Turn;
                oldModifier.InfoID = modifierInfoID;
                oldModifier.Duration = rounds;
                oldModifier.OwnerID = this.ID;
                oldModifier.CasterID = casterID;
                oldModifier.StartTurn = startTurn;

                // Example: stack 5 with MaxStack 3 gives 3, and stack -2 gives 1. A non-stackable
                // info keeps the count exactly as passed.
                if (flags.CheckFlag(ModifierFlags.Stackable))
                {
                    oldModifier.Stack = Mathf.Clamp(stack, 1, modifierInfo.MaxStack);
                }
                else
                {
                    oldModifier.Stack = stack;
                }


                // rounds -1 marks a permanent modifier and leaves EndTime as generated. Otherwise
                // a modifier added on turn 4 for 3 rounds gets EndTime 7.
                if (rounds > -1)
                {
                    oldModifier.EndTime = startTurn + rounds;
                }
                oldModifier.EffectCount = modifierInfo.EffectCount;

                // ApplyModifier runs before the triggers, so the modifier is registered and its
                // stats are applied by the time the ModifierAdded handlers get the context.
                ApplyModifier(addedModifierIDAry, modifierInfo, oldModifier);

                // HideInBattle, after the aura overrides, skips the value refresh and both add
                // triggers.
                if (!flags.CheckFlag(ModifierFlags.HideInBattle))
                {
                    // The context comes from a pool and must be recycled. The global TriggerModel
                    // event and the info's own trigger share the same context.
                    Context context = ContextModel.Instance.GetContext();
                    context.SetIntArg(ContextArgType.Modifier, oldModifier.ID);
                    context.SetObjectArg(ContextArgType.BattleActionResult, resultData);
                    context.SetObjectArg(ContextArgType.TriggerBattleEntity, entity);
                    oldModifier.UpdateValuesOverTime(context);//刷新一下被动技能的修正值,这里主要是处理护盾之类的 
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.ModifierAdded, context);//调用Modifier加入时候的触发器 
                    modifierInfo.TriggerEvent("ModifierAdded", context);//调用Modifier加入时候的触发器 
                    ContextModel.Instance.Recycle(context);
                }
            }
            else if (!flags.CheckFlag(ModifierFlags.NotRefreshable))
            {
                // This is the refresh path for a reused instance. A NotRefreshable instance skips
                // it and keeps its turn, duration, caster and stacks.
                oldModifier.StartTurn = startTurn;

                if (flags.CheckFlag(ModifierFlags.DurationStack))
                {
                    // DurationStack adds the new rounds on top, so EndTime 6 plus rounds 3 becomes
                    // 9.
                    oldModifier.Duration += rounds;
                    oldModifier.EndTime += rounds;
                }
                else if (oldModifier.Duration != -1 && oldModifier.EndTime < startTurn + rounds)
                {
                    // Otherwise the end is only moved later, never earlier, and a permanent (-1)
                    // instance stays permanent. With EndTime 6, an add on turn 5 for 3 rounds
                    // gives 8, while one for 1 round leaves 6.
                    oldModifier.Duration = rounds;
                    oldModifier.EndTime = startTurn + rounds;
                }

                // The latest caster takes over the instance, even when it was reused through the
                // single-instance path from another caster.
                oldModifier.CasterID = casterID;
                // StackModifier reapplies the stats even when the count does not change, and it
                // may show its own floating text.
                StackModifier(modifierInfo, oldModifier, stack);
                oldModifier.EffectCount = modifierInfo.EffectCount;

                if (!flags.CheckFlag(ModifierFlags.HideInBattle))
                {
                    // Same trigger sequence as the add path, but it raises ModifierRefresh.
                    Context context = ContextModel.Instance.GetContext();
                    context.SetIntArg(ContextArgType.Modifier, oldModifier.ID);
                    context.SetObjectArg(ContextArgType.BattleActionResult, resultData);
                    context.SetObjectArg(ContextArgType.TriggerBattleEntity, BattleManager.Instance.GetEntityByChrID(this.ID));
                    oldModifier.UpdateValuesOverTime(context);
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.ModifierRefresh, context);
                    modifierInfo.TriggerEvent("ModifierRefresh", context);
                    ContextModel.Instance.Recycle(context);
                }
            }

            // A reused NotRefreshable instance is still returned unchanged, so callers get a
            // non-null result even though nothing was refreshed.
            return oldModifier;
        }

        return null;
    }

    /// <summary>
    /// World-time version with no caster, no turn and no immunity checks. duration is in TimeModel
    /// minutes, with -1 for permanent. An existing instance is always stacked and extended;
    /// otherwise only a higher group level can refuse the add. No TriggerModel events are raised on
    /// either path.
    /// </summary>
    public Modifier AddModifier(string modifierInfoID, int duration = -1, int stack = 1)
    {
        if (string.IsNullOrEmpty(modifierInfoID))
        {
            return null;
        }

        if (Characteristics != null)
        {
            foreach (string chara in Characteristics)
            {
                Characteristic charaInfo = CharacterModel.Instance.GetCharacteristic(chara);
                if (charaInfo?.ReplaceModifierMap != null && charaInfo.ReplaceModifierMap.TryGetValue(modifierInfoID, out string replacedModifierID))
                {
                    modifierInfoID = replacedModifierID;
                    break;
                }
            }
        }

        if (modifierInfoID == "null")
        {
            return null;
        }

        ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifierInfoID);
        if (modifierInfo == null)
        {
            return null;
        }

        //dobule check
        if (!ModifierIDMap.TryGetValue(modifierInfoID, out List<int> addedModifierIDAry))
        {
            addedModifierIDAry = new List<int>();
            ModifierIDMap[modifierInfoID] = addedModifierIDAry;
        }

        // Unlike the battle version, zero or negative stacks become 1 instead of cancelling the
        // add.
        if (!(stack > 0))
        {
            stack = 1;
        }
        // Any existing entry is reused whatever its caster or AllowDifferentCaster, and the first
        // ID stands for the info.
        if (addedModifierIDAry.Count != 0)
        {
            int oldModifierID = addedModifierIDAry[0];
            Modifier oldModifier = ModifierModel.Instance.GetModifier(oldModifierID);
            if (oldModifier == null)//数据出现问题
            {
                // A stale first ID is dropped and this call returns null without creating a
                // modifier.
                addedModifierIDAry.RemoveAt(0);
                return null;
            }
            StackModifier(modifierInfo, oldModifier, stack);
            if (modifierInfo.HasFlag(ModifierFlags.DurationStack))
            {
                oldModifier.Duration += duration;
                oldModifier.EndTime += duration;
            }
            else if (oldModifier.Duration != -1 && oldModifier.Duration < duration)
            {
                // The remaining minutes are only raised, and a permanent instance stays permanent.
                // Duration 30 re-added for 60 at TotalMinutes 100 gives Duration 60 and EndTime
                // 161. This compares Duration, whereas the battle version compares EndTime.
                oldModifier.Duration = duration;
                oldModifier.EndTime = TimeModel.Instance.TotalMinutes + duration + 1;
            }
            // Matches the new-modifier path below, which also sets StartTurn to -1.
            oldModifier.StartTurn = -1;
            oldModifier.EffectCount = modifierInfo.EffectCount;

            // Only the modifier ID goes into the context here, with no battle entity or result
            // attached.
            Context context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, oldModifier.ID);
            oldModifier.UpdateValuesOverTime(context);
            ContextModel.Instance.Recycle(context);

            return oldModifier;
        }
        else
        {
            // For an ungrouped info this returns false and removes nothing. For a grouped one it
            // first removes same-or-lower members of the group.
            if (!HasHigherLevelGaroupModifier(modifierInfo))
            {
                Modifier modifier = ModifierModel.Instance.GenerateModifier();
                modifier.InfoID = modifierInfoID;
                modifier.Duration = duration;
                modifier.OwnerID = this.ID;
                // The world-time path records no caster and no start turn, using -1 for both.
                modifier.CasterID = -1;
                modifier.StartTurn = -1;

                // The MaxStack > 0 test matters because Mathf.Clamp(3, 1, 0) returns 0, so a
                // MaxStack of 0 would otherwise set the stack to 0.
                if (modifierInfo.HasFlag(ModifierFlags.Stackable) && modifierInfo.MaxStack > 0)
                {
                    modifier.Stack = Mathf.Clamp(stack, 1, modifierInfo.MaxStack);
                }
                else
                {
                    modifier.Stack = stack > 0 ? stack : 1;
                }


                if (duration != -1)
                {
                    // Added at TotalMinutes 100 for 30 minutes gives EndTime 131.
                    // UpdateModifierTime then computes Duration 0 at minute 131 and removes the
                    // modifier.
                    modifier.EndTime = TimeModel.Instance.TotalMinutes + duration + 1;
                }

                modifier.EffectCount = modifierInfo.EffectCount;

                // The modifier must be registered through ApplyModifier before
                // UpdateValuesOverTime runs with its ID.
                ApplyModifier(addedModifierIDAry, modifierInfo, modifier);

                Context context = ContextModel.Instance.GetContext();
                context.SetIntArg(ContextArgType.Modifier, modifier.ID);
                modifier.UpdateValuesOverTime(context);
                ContextModel.Instance.Recycle(context);

                return modifier;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds stacks to an existing instance. A Stackable info adds the count up to MaxStack: 2 plus
    /// 3 with MaxStack 4 gives 4, and an instance already at MaxStack stays. Other infos take the
    /// larger of the two counts, so current 2 with request 1 stays 2.
    /// </summary>
    private void StackModifier(ModifierInfo modifierInfo, Modifier modifier, int stack)
    {
        bool isStackChanged = false;
        if (modifierInfo.HasFlag(ModifierFlags.Stackable))
        {
            if (modifier.Stack < modifierInfo.MaxStack)
            {
                isStackChanged = true;
                modifier.Stack = Mathf.Clamp(modifier.Stack + stack, 1, modifierInfo.MaxStack);
            }
        }
        else
        {
            if (modifier.Stack < stack)
            {
                isStackChanged = true;
                modifier.Stack = stack;
            }
        }

        // The pooled list given to UpdateProperties is then passed to SetProperties as the new
        // values. The list returns to the pool when the using block ends.
        using (ListPool<float>.Block(out List<float> updatedLst))
        {
            modifier.UpdateProperties(updatedLst);
            CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, updatedLst, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
        }

        // Only a real change broadcasts the stack update and shows floating text: green for buffs,
        // red otherwise. MartialActive infos, hidden ones, or characters without a battle entity
        // show no text.
        if (isStackChanged)
        {
            EventDispatcher.Broadcast("Character.UpdateModifierStack", this.ID, modifier);

            if (!modifierInfo.HasFlag(ModifierFlags.MartialActive))
            {
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(this.ID);
                if (entity != null)
                {
                    if (!modifierInfo.HasFlag(ModifierFlags.HideFloatingMsg) && !modifierInfo.HasFlag(ModifierFlags.HideInBattle))
                    {
                        if (modifierInfo.HasFlag(ModifierFlags.IsBuff))
                        {
                            EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.Format("<color=#00ff00>{0}</color>", modifierInfo.GetText("Name")));
                        }
                        else
                        {
                            EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.Format("<color=#ff0000>{0}</color>", modifierInfo.GetText("Name")));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets an exact stack count with no MaxStack clamp, then reapplies stats and raises the
    /// refresh triggers. A count equal to the current one does nothing. The modifier must exist in
    /// ModifierModel.
    /// </summary>
    public void SetModifierStack(int modifierID, int stack)
    {
        Modifier modifier = ModifierModel.Instance.GetModifier(modifierID);
        if (modifier.Stack != stack)
        {
            ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);

            // Unlike RemoveModifier, a count of 0 or below does not remove the modifier here.
            modifier.Stack = stack;

            using (ListPool<float>.Block(out List<float> updatedLst))
            {
                modifier.UpdateProperties(updatedLst);
                CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, updatedLst, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
            }
            Context context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, modifier.ID);
            context.SetObjectArg(ContextArgType.TriggerBattleEntity, BattleManager.Instance.GetEntityByChrID(this.ID));
            modifier.UpdateValuesOverTime(context);
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.ModifierRefresh, context);
            modifierInfo.TriggerEvent("ModifierRefresh", context);
            ContextModel.Instance.Recycle(context);

            EventDispatcher.Broadcast("Character.UpdateModifierStack", this.ID, modifier);
        }
    }

    /// <summary>
    /// Returns true when a live modifier of the same group has a strictly higher GroupLevel. When
    /// it returns false, it also removes every live same-group modifier of equal or lower level.
    /// Adding level 2 while levels 1 and 2 are present removes both; with level 3 present, nothing
    /// is removed and true is returned. Infos with no GroupID return false.
    /// </summary>
    bool HasHigherLevelGaroupModifier(ModifierInfo addModifierInfo)
    {
        bool hasHighLevel = false;
        // Matching info IDs are collected first, so nothing is removed unless the whole scan finds
        // no higher level.
        using (ListPool<string>.Block(out List<string> lowLevelList))
        {
            if (addModifierInfo.GroupID != null)
            {
                foreach (var kv in ModifierIDMap)
                {
                    if (kv.Value.Count > 0) // modifier to remainness
                    {
                        ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);

                        if (info.GroupID == addModifierInfo.GroupID)
                        {
                            if (info.GroupLevel > addModifierInfo.GroupLevel)
                            {
                                hasHighLevel = true;
                                break;
                            }
                            else
                            {
                                lowLevelList.Add(kv.Key);
                            }
                        }
                    }
                }
                //如果没有比自己更高级的,就可以把自己添加进去
                if (hasHighLevel == false)
                {
                    foreach (string modifierInfoID in lowLevelList)
                    {
                        // Each call drops every instance of that info, whatever its stack count.
                        RemoveModifier(modifierInfoID, true);
                    }
                }
            }
        }
        return hasHighLevel;
    }

    /// <summary>
    /// Returns the first instance of this info, in list order, whose CasterID matches, or null
    /// through the out value. Every registered ID must resolve in ModifierModel.
    /// </summary>
    bool HasSameCasterModifier(ModifierInfo addModifierInfo, int casterID, out Modifier sameCasterModifier)
    {
        bool hasSameCaster = false;
        sameCasterModifier = null;
        if (ModifierIDMap.TryGetValue(addModifierInfo.ID, out List<int> addIDAry))
        {
            foreach (int id in addIDAry)
            {
                Modifier modifier = ModifierModel.Instance.GetModifier(id);
                if (modifier.CasterID == casterID)
                {
                    sameCasterModifier = modifier;
                    hasSameCaster = true;
                    break;
                }
            }
        }

        return hasSameCaster;
    }

    /// <summary>
    /// Registers a freshly generated modifier in this order: disarm handling, floating text,
    /// recording its ID, Init, stat application, state refresh, then the AddModifier broadcast.
    /// RemoveModifier later unapplies the same CacheValues applied here.
    /// </summary>
    private void ApplyModifier(List<int> modifierIDList, ModifierInfo modifierInfo, Modifier modifier)
    {
        if (modifierInfo.ContainStates(ModifierState.Disarm))
        {
            // The check runs before this ID is added, so the new modifier does not count itself.
            // The weapon's stats are taken off only when no live modifier already holds or avoids
            // Disarm.
            bool needUnloadEquipment = true;
            foreach (var kv in ModifierIDMap)
            {
                if (kv.Value.Count == 0)
                    continue;

                ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);
                if (info.ContainStates(ModifierState.Disarm) || info.IsStateAvoided(ModifierState.Disarm))
                {
                    needUnloadEquipment = false;
                    break;
                }
            }

            if (needUnloadEquipment)
            {
                ItemData equipment;
                if (TryGetEquipItem((int)EquipmentPosition.Weapon, out equipment))
                {
                    equipment.EquipmentApply(this, CharacterStatUtility.StatAction.UnUse, true);
                }
            }
        }

        // The floating text follows the same rules as in StackModifier.
        if (!modifierInfo.HasFlag(ModifierFlags.MartialActive))
        {
            BattleEntity entity;
            if (BattleManager.Instance.TryGetBattleEntity(this.ID, out entity))
            {
                if (!modifierInfo.HasFlag(ModifierFlags.HideFloatingMsg) && !modifierInfo.HasFlag(ModifierFlags.HideInBattle))
                {
                    if (modifierInfo.HasFlag(ModifierFlags.IsBuff))
                    {
                        EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.Format("<color=#00ff00>{0}</color>", modifierInfo.GetText("Name")));
                    }
                    else
                    {
                        EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, Singleton<LocalizationManager>.Instance.Format("<color=#ff0000>{0}</color>", modifierInfo.GetText("Name")));
                    }
                }
            }
        }

        // The ID must be in the list before UpdateModifierStates scans the character's modifiers.
        modifierIDList.Add(modifier.ID);
        modifier.Init();
        CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, modifier.CacheValues, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
        //更新Character的状态
        if (modifierInfo.ContainState > 0 || modifierInfo.AvoidState > 0)
        {
            // States are recomputed only for infos whose ContainState or AvoidState is non-zero.
            UpdateModifierStates();
        }
        EventDispatcher.Broadcast("Character.AddModifier", this.ID, modifier);
    }

    /// <summary>
    /// Removes removeCount stacks from the first instance of the info. 3 stacks minus 1 leaves 2
    /// and broadcasts a stack update, while 3 minus 5 removes the instance. Other instances of the
    /// same info are untouched, and the first ID must resolve.
    /// </summary>
    public void RemoveModifier(string modifierInfoID, int removeCount, bool triggerEvent = true)
    {
        if (string.IsNullOrEmpty(modifierInfoID))
        {
            return;
        }

        if (ModifierIDMap.TryGetValue(modifierInfoID, out List<int> modifierIDAry))
        {
            if (modifierIDAry.Count > 0)
            {
                ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifierInfoID);
                int modifierID = modifierIDAry[0];
                Modifier modifier = ModifierModel.Instance.GetModifier(modifierID);
                modifier.Stack -= removeCount;
                if (modifier.Stack <= 0)
                {
                    RemoveModifier(modifier, modifierInfo, triggerEvent);
                }
                else
                {
                    using (ListPool<float>.Block(out List<float> updatedLst))
                    {
                        modifier.UpdateProperties(updatedLst);
                        CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, updatedLst, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
                    }
                    EventDispatcher.Broadcast("Character.UpdateModifierStack", this.ID, modifier);
                }
            }
        }
    }

    /// <summary>
    /// Works like the string overload but on one instance by ID, and removeCount -1 removes all
    /// stacks. It does nothing when the ID does not resolve or is not registered on this character.
    /// </summary>
    public void RemoveModifier(int modifierID, int removeCount, bool triggerEvent)
    {
        Modifier modifier = ModifierModel.Instance.GetModifier(modifierID);

        if (modifier == null)
        {
            return;
        }

        if (ModifierIDMap.TryGetValue(modifier.InfoID, out List<int> modifierIDList))
        {
            if (modifierIDList.Contains(modifierID))
            {
                ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
                if (removeCount == -1)
                {
                    modifier.Stack = 0;
                }
                else
                {
                    modifier.Stack -= removeCount;
                }

                if (modifier.Stack <= 0)
                {
                    RemoveModifier(modifier, modifierInfo, triggerEvent);
                }
                else
                {
                    using (ListPool<float>.Block(out List<float> updatedLst))
                    {
                        modifier.UpdateProperties(updatedLst);
                        CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, updatedLst, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
                    }
                    EventDispatcher.Broadcast("Character.UpdateModifierStack", this.ID, modifier);
                }
            }
        }
    }

    /// <summary>
    /// Removes every instance of the info whatever its stacks. Index 0 is read each time because
    /// each successful removal takes that ID out of the list. The count is taken up front to bound
    /// the loop.
    /// </summary>
    public void RemoveModifier(string modifierInfoID, bool triggerEvent = true)
    {
        if (string.IsNullOrEmpty(modifierInfoID))
        {
            return;
        }

        if (ModifierIDMap.TryGetValue(modifierInfoID, out List<int> modifierIDAry))
        {
            ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifierInfoID);
            int modifierListCount = modifierIDAry.Count;
            for (int i = 0; i < modifierListCount; ++i)
            {
                Modifier modifier = ModifierModel.Instance.GetModifier(modifierIDAry[0]);
                RemoveModifier(modifier, modifierInfo, triggerEvent);
            }
        }
    }

    /// <summary>
    /// If the ID is registered here, this unregisters it, unapplies its CacheValues stats,
    /// refreshes states, broadcasts the removal, restores the weapon, zeroes the shield and
    /// optionally raises ModifierRemoved. The ModifierModel deletion at the end runs in every
    /// non-null case. The result tells whether the modifier was registered on this character.
    /// </summary>
    public bool RemoveModifier(Modifier modifier, ModifierInfo modifierInfo, bool triggerEvent)
    {
        if (modifier == null)
        {
            return false;
        }

        bool removeResult = false;
        if (ModifierIDMap.TryGetValue(modifier.InfoID, out List<int> modifierIDAry))
        {
            // List.Remove returns false for an unregistered ID, which skips everything up to the
            // ModifierModel deletion.
            removeResult = modifierIDAry.Remove(modifier.ID);
            if (removeResult)
            {
                if (modifierInfo != null)
                {
                    CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, modifier.CacheValues, CharacterStatUtility.StatAction.UnUse, StatSource.Modifier, true);
                    //更新Character的状态
                    if (modifierInfo.ContainState > 0 || modifierInfo.AvoidState > 0)
                    {
                        UpdateModifierStates();
                    }
                }

                EventDispatcher.Broadcast("Character.RemoveModifier", ID, modifier.ID);

                // This runs after the ID left the list and the states were refreshed. Another
                // Disarm that is still active keeps the weapon's stats off.
                if (modifierInfo != null && modifierInfo.ContainStates(ModifierState.Disarm) && IsStateEffective(ModifierState.Disarm) == false)
                {
                    ItemData equipment;
                    if (TryGetEquipItem((int)EquipmentPosition.Weapon, out equipment))
                    {
                        equipment.EquipmentApply(this, CharacterStatUtility.StatAction.Use, true);
                    }
                }

                // The shield is zeroed before the removal triggers run.
                modifier.SetShieldValue(0);

                if (triggerEvent)
                {
                    Context context = ContextModel.Instance.GetContext();
                    context.SetIntArg(ContextArgType.Modifier, modifier.ID);
                    BattleEntity entity;
                    if (BattleManager.Instance.TryGetBattleEntity(this.ID, out entity))
                    {
                        context.SetObjectArg(ContextArgType.TriggerBattleEntity, entity);
                    }
                    TriggerModel.Instance.TriggerEvent(CustomFunctionType.ModifierRemoved, context);
                    if (modifierInfo != null)
                    {
                        modifierInfo.TriggerEvent("ModifierRemoved", context);
                    }
                    ContextModel.Instance.Recycle(context);
                }
            }
        }
        ModifierModel.Instance.RemoveModifier(modifier.ID);
        return removeResult;
    }


    /// <summary>
    /// World-time expiry. For each minute-based, non-permanent modifier, Duration is recomputed as
    /// EndTime minus TotalMinutes, and those at 0 or below are removed with triggers. IDs that no
    /// longer resolve are dropped from their lists during the scan.
    /// </summary>
    public void UpdateModifierTime()
    {
        if (ModifierIDMap.Count > 0)
        {
            using (ListPool<KeyValuePair<Modifier, ModifierInfo>>.Block(out List<KeyValuePair<Modifier, ModifierInfo>> removeLst))
            {
                //这里也不用忙着清理,因为本身这个还不用太担心性能问题,还没良好到要这样优化的地步,后面要扩充需要得时候再加
                foreach (var kv in ModifierIDMap)
                {
                    List<int> aryRef = kv.Value;
                    if (aryRef.Count > 0) // modifier ID list
                    {
                        ModifierInfo info = ModifierModel.StaticInstance.GetModifierInfoByID(kv.Key);
                        // The loop runs backwards so that RemoveAt(i) on a stale ID does not skip
                        // the next entry.
                        for (int i = aryRef.Count - 1; i >= 0; --i)
                        {
                            int modifierID = aryRef[i];
                            Modifier modifier = ModifierModel.StaticInstance.GetModifier(modifierID);
                            if (modifier != null)
                            {
                                if (modifier.TimerMode == ModifierTimerMode.Turn || modifier.Duration == -1)
                                    continue;

                                modifier.Duration = modifier.EndTime - TimeModel.Instance.TotalMinutes;
                                if (modifier.Duration <= 0)
                                {
                                    removeLst.Add(new KeyValuePair<Modifier, ModifierInfo>(modifier, info));
                                }
                            }
                            else
                            {
                                aryRef.RemoveAt(i);
                            }
                        }
                    }
                }

                // Removal waits until after the scan because RemoveModifier edits the lists being
                // iterated.
                for (int i = 0; i < removeLst.Count; ++i)
                {
                    RemoveModifier(removeLst[i].Key, removeLst[i].Value, true);
                }
            }
        }
    }

    /// <summary>
    /// Battle expiry. Each modifier is asked through UpdateDurationInBattle, with the battle entity
    /// looked up once. Each modifier queued for removal raises ModifierOver unless it is hidden,
    /// and is then removed with ModifierRemoved triggers. Every registered ID must resolve here.
    /// </summary>
    public void UpdateModifierTimeInBattle()
    {
        if (ModifierIDMap.Count > 0)
        {
            using (ListPool<Modifier>.Block(out List<Modifier> removeLst))
            {
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(this.ID);
                //这里也不用忙着清理,因为本身这个还不用太担心性能问题
                foreach (var kv in ModifierIDMap)
                {
                    List<int> aryRef = kv.Value;
                    // foreach on a List throws if the list changes during the loop, so the
                    // removals are queued.
                    foreach (int modifierID in aryRef)
                    {
                        Modifier modifier = ModifierModel.Instance.GetModifier(modifierID);
                        if (modifier.UpdateDurationInBattle(entity))
                        {
                            removeLst.Add(modifier);
                        }
                    }
                }

                for (int i = 0; i < removeLst.Count; ++i)
                {
                    Modifier modifier = removeLst[i];
                    ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
                    // Hidden or info-less modifiers skip ModifierOver, but RemoveModifier still
                    // raises ModifierRemoved for them.
                    if (modifierInfo != null && !modifierInfo.HasFlag(ModifierFlags.HideInBattle))
                    {
                        Context context = ContextModel.Instance.GetContext();
                        context.SetIntArg(ContextArgType.Modifier, modifier.ID);
                        context.SetObjectArg(ContextArgType.TriggerBattleEntity, entity);
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.ModifierOver, context);
                        modifierInfo.TriggerEvent("ModifierOver", context);
                        ContextModel.Instance.Recycle(context);
                    }
                    //这里的信息可以适量取少点
                    RemoveModifier(removeLst[i], modifierInfo, true);
                }
            }
        }
    }

    /// <summary>
    /// Purges up to count Purgeable modifiers: buffs when isBuff is true, otherwise non-buffs,
    /// skipping poison unless containPoison is set. With 3 candidates and count 2, the first two in
    /// map order are removed, with a newline only between their log lines. Returns true whenever a
    /// candidate exists, even for count 0.
    /// </summary>
    public bool PurgeModifier(int count, bool isBuff, bool containPoison, string purgeMsg = null)
    {
        using (ListPool<int>.Block(out List<int> modifierIDLst))
        {
            foreach (var kv in ModifierIDMap)
            {
                if (kv.Value.Count > 0)
                {
                    ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);
                    if (info.HasFlag(ModifierFlags.Purgeable) && info.HasFlag(ModifierFlags.IsBuff) == isBuff)
                    {
                        if (!containPoison && info.HasFlag(ModifierFlags.Poison))
                        {
                            continue;
                        }
                        foreach (int modifierID in kv.Value)
                        {
                            modifierIDLst.Add(modifierID);
                        }
                    }
                }
            }

            if (modifierIDLst.Count > 0)
            {
                BattleEntity entity = BattleManager.Instance.GetEntityByChrID(ID);
                // The builder comes from a pool and is recycled after its text is handed to the
                // battle log.
                StringBuilder builder = Custom.Util.GetStringBuilder();

                string purgeDetailText;
                if (isBuff)
                {
                    purgeDetailText = Singleton<LocalizationManager>.Instance.GetText(ConstText.PurgeBuffText);
                    // The colours are reversed from the add text: losing buffs shows red, losing
                    // debuffs shows green.
                    EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, "<color=#ff0000>解除</color>");
                }
                else
                {
                    purgeDetailText = Singleton<LocalizationManager>.Instance.GetText(ConstText.PurgeDebuffText);
                    EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, "<color=#00ff00>解除</color>");
                }


                if (!string.IsNullOrEmpty(purgeMsg))
                {
                    builder.AppendLine(purgeMsg);
                }

                if (count == -1)
                {
                    // Widening -1 to int.MaxValue means the i < count test never stops the loop
                    // early.
                    count = int.MaxValue;
                }

                for (int i = 0; i < modifierIDLst.Count && i < count; ++i)
                {
                    int modifierID = modifierIDLst[i];
                    Modifier modifier = ModifierModel.Instance.GetModifier(modifierID);
                    ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
                    // purgeDetailText receives the character's name and the modifier's name as
                    // format arguments 0 and 1.
                    builder.AppendFormat(purgeDetailText, this.GetName(), info.GetText("Name"));
                    if (i != modifierIDLst.Count - 1 && i != count - 1)
                    {
                        builder.Append("\n");
                    }

                    RemoveModifier(modifier, info, true);
                }

                BattleManager.Instance.AppendBattleDesc(builder.ToString());
                Custom.Util.RecycleStringBuiler(builder);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Purges one given modifier if its info is Purgeable, and the text follows that info's IsBuff
    /// flag. A modifier not registered here is still deleted from ModifierModel by RemoveModifier,
    /// but false is returned and no text is shown.
    /// </summary>
    public bool PurgeModifier(Modifier modifier, string purgeMsg)
    {
        if (modifier == null)
        {
            return false;
        }

        ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
        if (info == null || !info.HasFlag(ModifierFlags.Purgeable))
        {
            return false;
        }

        if (RemoveModifier(modifier, info, true))
        {
            BattleEntity entity = BattleManager.Instance.GetEntityByChrID(ID);
            StringBuilder builder = Custom.Util.GetStringBuilder();
            string purgeDetailText;
            if (info.HasFlag(ModifierFlags.IsBuff))
            {
                purgeDetailText = Singleton<LocalizationManager>.Instance.GetText(ConstText.PurgeBuffText);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, "<color=#ff0000>解除</color>");
            }
            else
            {
                purgeDetailText = Singleton<LocalizationManager>.Instance.GetText(ConstText.PurgeDebuffText);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", entity.ID, "<color=#00ff00>解除</color>");
            }

            if (!string.IsNullOrEmpty(purgeMsg))
            {
                builder.AppendLine(purgeMsg);
                // The "Attacker" parameter is filled with this character's name, whereas the
                // count-based overload appends purgeMsg unchanged.
                builder.ReplaceParam("Attacker", GetName());
            }

            builder.AppendFormat(purgeDetailText, this.GetName(), info.GetText("Name"));
            BattleManager.Instance.AppendBattleDesc(builder.ToString());
            Custom.Util.RecycleStringBuiler(builder);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts live instances, not infos, so an info with two instances adds 2. Poison is included,
    /// matching PurgeModifier with containPoison set.
    /// </summary>
    public int GetPurgeableModifierCount(bool isBuff)
    {
        int count = 0;
        foreach (var kv in ModifierIDMap)
        {
            if (kv.Value.Count > 0)
            {
                ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);
                if (info.HasFlag(ModifierFlags.Purgeable) && info.HasFlag(ModifierFlags.IsBuff) == isBuff)
                {
                    count += kv.Value.Count;
                }
            }
        }

        return count;
    }

    public int GetPurgeablePoisonModifierCount()
    {
        int count = 0;
        foreach (var kv in ModifierIDMap)
        {
            if (kv.Value.Count > 0)
            {
                ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);
                // Purgeable and Poison are passed to HasFlag as one combined mask, and IsBuff is
                // not checked.
                if (info.HasFlag(ModifierFlags.Purgeable | ModifierFlags.Poison))
                {
                    count += kv.Value.Count;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Counts every live poison instance, purgeable or not.
    /// </summary>
    public int GetPoisonModifierCount()
    {
        int count = 0;
        foreach (var kv in ModifierIDMap)
        {
            if (kv.Value.Count > 0)
            {
                ModifierInfo info = ModifierModel.Instance.GetModifierInfoByID(kv.Key);
                if (info.HasFlag(ModifierFlags.Poison))
                {
                    count += kv.Value.Count;
                }
            }
        }

        return count;
    }
}

/*
 * Holds one combatant's battle state and runs its side of combat. Damage enters through
 * ReceiveDamage or ReceiveMoveDamage, which scale the amount, record it by nesting depth, run
 * BeforeDamaged defence effects, cap it in CalcFinalDamage, then hand it to OnDamaged for the
 * shield, HP loss, death, damage records, events and AfterDamaged effects. Cooldown objects come
 * from two static pools shared by every entity and go back to them on expiry or Reset. Effect
 * triggering gathers matching effects from martial skills, equipment and modifiers into pooled
 * lists, then applies and recycles them. Turn-based checks compare stored end turns against
 * CurrentTurn, so they rely on CurrentTurn being current when they are called.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

// A BattleEntity represents the data of an entity in battle. Player / NPC / Monster
public class BattleEntity
{
    /// <summary>
    /// Pool shared by all entities. Martial and common-action cooldown entries are popped from it
    /// when first needed and pushed back after Reset when they expire or are cleared, so a pushed
    /// entry must already be removed, or about to be removed, from every map.
    /// </summary>
    public static Stack<MoveCD> MoveCDPool = new Stack<MoveCD>();
    /// <summary>
    /// Pool for effect cooldown entries. CreateEffectCooldown draws from it, and in this class only
    /// Reset refills it, through RecyclEffectCooldown.
    /// </summary>
    public static Stack<EffectCooldown> EffectCooldownPool = new Stack<EffectCooldown>();
    
    public int ID;
    public Character Chr;
    public Vector2Int GridPos;
    /// <summary>
    /// MoveTo writes the ID of the cell being left here, not the one being entered.
    /// </summary>
    public int LastCellID;// Cell Position Encoded Value
    public int Team;
    public int ActPriority;
    public EntityForward Forward;
    public EntityForward ForwardBeforeMoved;
    public int CurrentTurn;
    /// <summary>
    /// ReduceSP keeps this within 0 to 100.
    /// </summary>
    public float SP;
    /// <summary>
    /// Reset to 1 at the start of every damage call. CalcFinalDamage reads it after the
    /// BeforeDamaged defence effects have run, and any value below 1 caps a hit at that fraction of
    /// max HP.
    /// </summary>
    public float InjuryRatio;
    public bool IsAlive;
    /// <summary>
    /// Set on the defender by CounterAttack. While it is true, AllowCounterAttack refuses, so a
    /// counter cannot be countered.
    /// </summary>
    public bool BeCounterAttack;
    public bool HasNextMove;
    public bool Moved;
    public bool Attacked;
    public bool ConfirmMoved;
    public bool IsSummoned;
    public bool SummonInited;
    public bool DisableRest;
    public int NextAutoRestTurn;
    public int NormalChaseCount;
    /// <summary>
    /// Nesting level of damage calls currently in progress. Each call raises it on entry and lowers
    /// it on exit, and ReceivedDamageMap is keyed by it.
    /// </summary>
    public int DamageDepth;
    public int RepelledCount;
    public int KnockbackCellID;
    public bool ShieldValueDirty;
    public int ForcedRestCount;
    public int DisplayShieldValue;
    public int AliveHP; // after the Entity is dead. We have to record remaining HPs for checking Specific BattleActions

    // RunTime Data
    public int MurdererID;
    public float SpeedValue;
    public int EffectiveForceLevel;
    public int LastTrauma;
    public int LastInternalInjury;
    public int Taunted;  // was a move taunted previously
    public BattleAction CurrentAction { get; set; } // Store Battle Command, Martial Move, Comprehension, Etc.
    /// <summary>
    /// On a defender, holds the IDs of the entities that have started a counterattack against it
    /// (see CounterAttack).
    /// </summary>
    public HashSet<int> CounterEntitySet;
    /// <summary>
    /// Outer key is the martial skill ID and inner key is the move ID. UpdateMoveCD deletes inner
    /// entries once they expire, but outer keys stay in place.
    /// </summary>
    public Dictionary<string, Dictionary<int, MoveCD>> MartialMoveCDMap;
    /// <summary>
    /// Outer key is a mod ID. The inner key is the action type's enum value, or for Custom actions
    /// the CustomID, so both kinds share one key space within a mod.
    /// </summary>
    public Dictionary<ulong, Dictionary<int, MoveCD>> CommonActionCDMap;
    /// <summary>
    /// Keyed by effect ID. Flag holds an EffectStatus as an int. The Set, Apply and Reset cooldown
    /// methods below move entries between statuses, and IsEffectOnCooldown reads them.
    /// </summary>
    public Dictionary<int, EffectCooldown> EffectCDMap;
    public Dictionary<int, int> EffectTriggeredMap;
    /// <summary>
    /// Per martial ID and move ID, an extra MP amount that GetFinalMPCost adds before the
    /// percentage and grade factors are applied.
    /// </summary>
    public Dictionary<string, Dictionary<int, int>> MartialMoveExtraMPMap;
    /// <summary>
    /// Pairs of martial skill ID and move ID. Equip and Unequip rebuild it from Chr whenever a
    /// weapon changes, and GetUsableMoves reads it.
    /// </summary>
    public List<KeyValuePair<string, int>> EquipedActiveMovesList;
    /// <summary>
    /// IDs of the modifiers added to Chr by InitMartialBattleBuffs and UpdateMartialBattleBuffs.
    /// The update method diffs against this list to decide what to remove.
    /// </summary>
    public List<int> EquipedMartialBuffIds;
    /// <summary>
    /// Damage dealt by this entity, summed per target entity ID by RecordDamage.
    /// </summary>
    public Dictionary<int, int> DamageMap;
    /// <summary>
    /// Damage taken, summed per injury ID. OnDamaged only records an injury ID when InjuryModel
    /// knows it, and AddInjury turns these totals into lasting injuries.
    /// </summary>
    public Dictionary<string, int> TakenDamageMap;
    public Dictionary<string, HashSet<int>> MartialMoveDeactiveMap;
    public Dictionary<string, int> TempValueMap;
    public Dictionary<string, float> FloatTempValueMap;
    /// <summary>
    /// Maps a flag to the first turn at which it no longer counts (see SetRoundFlag and
    /// HasRoundFlag).
    /// </summary>
    public Dictionary<string, int> RoundFlagMap;
    /// <summary>
    /// Damage record for each nesting depth, so effects running inside a nested damage call see
    /// their own hit through TryGetCurrentDamageData.
    /// </summary>
    public Dictionary<int, ReceivedDamageData> ReceivedDamageMap;
    /// <summary>
    /// Result data per target entity ID. Entries come from BattleManager's pool through
    /// GetResultData and persist until Reset clears the map.
    /// </summary>
    public Dictionary<int, BattleActionResultData> ResultMap;
    public Dictionary<int, int> PoisonCacheMap; // <poisonItemID, targetItemID>
    /// <summary>
    /// Per BattleTextType value, a running total that AddBattleTextValue accumulates while the
    /// entity is acting and ShowBattleTexts prints and clears.
    /// </summary>
    public Dictionary<int, int> BattleTextValueMap;
    
    public List<PerformModifier> PostModifierList;
    /// <summary>
    /// Keyed by modifier ID. UpdateAuras treats every key with a non-empty list as an aura
    /// currently on this entity, then empties the lists before recomputing.
    /// </summary>
    public Dictionary<string, List<int>> AuraModifierSourceCharacters;

    /// <summary>
    /// Returns the entity to an empty state so the instance can be reused. Collections are cleared
    /// rather than reallocated, so every map, list and CurrentAction must already exist. Pooled
    /// objects are handed back before their containers are cleared.
    /// </summary>
    public void Reset()
    {
        this.NextAutoRestTurn = 0;
        this.ActPriority = 0;
        this.DisplayShieldValue = 0;
        this.ForcedRestCount = 0;
        this.ShieldValueDirty = false;
        this.RepelledCount = 0;
        this.KnockbackCellID = 1024;
        this.Taunted = 0;
        this.InjuryRatio = 1f;
        this.DamageDepth = 0;
        this.LastTrauma = 0;
        this.LastInternalInjury = 0;
        this.MurdererID = -1;
        // Chr is nulled here, so no step below may use it. The cooldown resets and clears that
        // follow touch only this object's own maps.
        this.Chr = null;

        this.CurrentAction.Reset();
        this.SP = 0;
        this.EquipedActiveMovesList.Clear();
        this.EquipedMartialBuffIds.Clear();
        this.EffectTriggeredMap.Clear();
        this.MartialMoveExtraMPMap.Clear();
        this.HasNextMove = false;
        this.BeCounterAttack = false;
        this.IsAlive = false;
        this.IsSummoned = false;
        this.SummonInited = false;
        this.DisableRest = false;
        this.SpeedValue = 0;
        this.EffectiveForceLevel = 0;
        this.TakenDamageMap.Clear();
        this.DamageMap.Clear();
        this.NormalChaseCount = 0;
        this.Moved = false;
        this.Attacked = false;
        this.ConfirmMoved = false;
        this.MartialMoveDeactiveMap.Clear();
        this.CounterEntitySet.Clear();
        this.TempValueMap.Clear();
        this.FloatTempValueMap.Clear();
        this.ReceivedDamageMap.Clear();
        this.RoundFlagMap.Clear();
        this.ResultMap.Clear();
        // Inner cooldown dictionaries are emptied into the pool, but the martial ID keys remain
        // with empty maps.
        this.ResetAllMoveCD();
        this.ResetAllCommonActionCD();
        this.PoisonCacheMap.Clear();
        this.AuraModifierSourceCharacters.Clear();

        // Recycling has to come before EffectCDMap.Clear below. Clearing first would drop these
        // objects without returning them to the pool.
        foreach (var pair in this.EffectCDMap)
        {
            this.RecyclEffectCooldown(pair.Value);
        }

        // Each modifier is returned to BattleManager before the list is cleared, for the same
        // reason.
        foreach (var perform in this.PostModifierList)
        {
            BattleManager.Instance.RecyclePerformModifier(perform);
        }

        this.PostModifierList.Clear();
        this.EffectCDMap.Clear();
        this.BattleTextValueMap.Clear();
    }

    // get and sort all usable moves by priority
    public void GetUsableMoves(List<KeyValuePair<MartialSkillInfo, MartialMoveInfo>> list)
    {
        bool first = false;
        bool any = false;
        foreach (var pair in this.EquipedActiveMovesList)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(pair.Key);
            var moveInfo = skillInfo.GetMoveInfo(pair.Value);
            if (moveInfo.Priority >= 0)
            {
                if (moveInfo.CheckEffectType(MoveEffectType.Heal))
                {
                    // The team HP scan runs at most once per call, on the first heal move met. Its
                    // answer is cached in any for later heal moves, and non-heal moves never
                    // trigger it.
                    if (!first)
                    {
                        first = true;
                        var team = BattleManager.Instance.GetTeamData(this.Team);
                        foreach (var id in team.Entities)
                        {
                            var entity = BattleManager.Instance.GetEntityByID(id);
                            // CurrentValueNormalized below 1 means some HP is missing. One such
                            // entity is enough, so the loop stops there.
                            if (entity.Chr.GetStat(CharacterPropertyType.HP).CurrentValueNormalized < 1f)
                            {
                                any = true;
                                break;
                            }
                        }
                    }

                    if (any && moveInfo.CanPerformMove(this, pair.Key))
                    {
                        list.Add(new KeyValuePair<MartialSkillInfo, MartialMoveInfo>(skillInfo, moveInfo));
                    }
                }
                else
                {
                    if (moveInfo.CanPerformMove(this, pair.Key))
                    {
                        list.Add(new KeyValuePair<MartialSkillInfo, MartialMoveInfo>(skillInfo, moveInfo));
                    }
                }
            }
        }

        if (list.Count > 0)
        {
            // Because the list is sorted as a whole, entries the caller added beforehand are
            // reordered together with the new ones.
            list.Sort(this.SortMoves);
        }
    }

    /// <summary>
    /// Comparator ranking moves from best to worst. Higher Priority comes first, then higher
    /// SPCost. Between two damage moves, the one with the larger AtkFactor plus ForceFactor comes
    /// first. A non-damage move sorts ahead of a damage move. Remaining ties are broken at random,
    /// so equal moves can come out in a different order on each call.
    /// </summary>
    int SortMoves(KeyValuePair<MartialSkillInfo, MartialMoveInfo> item1, KeyValuePair<MartialSkillInfo, MartialMoveInfo> item2)
    {
        if (item1.Value.Priority != item2.Value.Priority)
        {
            // Negating the comparison gives descending order. For priorities 5 and 3,
            // 5.CompareTo(3) is 1, so the result is -1 and the priority-5 move sorts first.
            return -item1.Value.Priority.CompareTo(item2.Value.Priority);
        }

        var item1SpCost = item1.Value.GetProperty(MartialMoveProperty.SPCost);
        var item2SpCost = item2.Value.GetProperty(MartialMoveProperty.SPCost);
        if (item1SpCost != item2SpCost)
        {
            return -item1SpCost.CompareTo(item2SpCost);
        }

        var item1IsDamageMove = item1.Value.IsDamageMove();
        var item2IsDamageMove = item2.Value.IsDamageMove();
        if (item1IsDamageMove && item2IsDamageMove)
        {
            int damage1 = item1.Value.GetProperty(MartialMoveProperty.AtkFactor) +
                item1.Value.GetProperty(MartialMoveProperty.ForceFactor);
            int damage2 = item2.Value.GetProperty(MartialMoveProperty.AtkFactor) +
                item2.Value.GetProperty(MartialMoveProperty.ForceFactor);
            if (damage1 != damage2)
            {
                return -damage1.CompareTo(damage2);
            }
            else
            {
                // Integer Random.Range excludes its upper bound, so this returns -1, 0 or 1.
                return UnityEngine.Random.Range(-1, 2);
            }
        }
        else if (item1IsDamageMove != item2IsDamageMove)
        {
            // A return of 1 places item1 after item2, so the damage move sorts behind the
            // non-damage one.
            return item1IsDamageMove ? 1 : -1;
        }
        else
        {
            return UnityEngine.Random.Range(-1, 2);
        }
    }

    /// <summary>
    /// Passing false resets the action data and then marks it unused. Passing true keeps the
    /// current data and only marks it in use.
    /// </summary>
    public void SetCurrentAction(bool activeAction)
    {
        if (!activeAction)
        {
            this.CurrentAction.Reset();
        }

        this.CurrentAction.InUse = activeAction;
    }

    public int GetTeam()
    {
        return this.Team;
    }

    /// <summary>
    /// Turns only when the target is on another cell, since the same cell gives no direction. The
    /// logical Forward is updated first and then pushed to the entity's view.
    /// </summary>
    public void TurnFaceTo(Vector2Int targetPos)
    {
        //让自己的朝向转向目标角色
        if (targetPos != this.GridPos)
        {
            BattleGridDirection direction =
                BattleManager.Instance.mGrid.GetRelativeDirection(this.GridPos, targetPos);
            var newForward = SingletonMonoBehaviour<BattleModel>.Instance.GetForwardByDirection(direction);
            //面朝改变
            this.Forward = newForward;
            var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
            entityView.SetForward(this.Forward);
        }
    }

    /// <summary>
    /// Same as the position overload, but the grid direction is already known, so no grid lookup is
    /// needed.
    /// </summary>
    public void TurnFaceTo(BattleGridDirection battleGridDirection)
    {
        var newForward = SingletonMonoBehaviour<BattleModel>.Instance.GetForwardByDirection(battleGridDirection);
        //面朝改变
        this.Forward = newForward;
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        entityView.SetForward(this.Forward);
    }

    public void TurnFaceTo(EntityForward forward)
    {
        //面朝改变
        this.Forward = forward;
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        entityView.SetForward(this.Forward);
    }

    /// <summary>
    /// Returns the Cooldown value stored at the last UpdateMoveCD or SetMoveCD, not a fresh EndTurn
    /// minus CurrentTurn. Returns 0 when the move has no entry.
    /// </summary>
    public int GetMartialMoveCDTime(string martialID, int moveID)
    {
        if (this.MartialMoveCDMap.TryGetValue(martialID, out var moveIdCcDMap))
        {
            if (moveIdCcDMap.TryGetValue(moveID, out var moveCD))
            {
                return moveCD.Cooldown;
            }
        }
    
        return 0;
    }

    /// <summary>
    /// Gets the cooldown entry for a move. An empty inner dictionary is created for an unseen
    /// martialID even when readOnly is true. With readOnly false, a missing entry is drawn from the
    /// pool, starts with EndTurn equal to CurrentTurn, and is stored. The method returns false only
    /// when readOnly is true and no entry exists.
    /// </summary>
    public bool TryGetMartialMoveCD(string martialID, int moveID, bool readOnly, out MoveCD moveCD)
    {
        if (!this.MartialMoveCDMap.TryGetValue(martialID, out var dictionary))
        {
            dictionary = new Dictionary<int, MoveCD>();
            this.MartialMoveCDMap[martialID] = dictionary;
        }

        if (!dictionary.TryGetValue(moveID, out moveCD))
        {
            if (!readOnly)
            {
                if (MoveCDPool.Count > 0)
                {
                    moveCD = MoveCDPool.Pop();
                }
                else
                {
                    moveCD = new MoveCD();
                }

                // EndTurn starts at the current turn, so the Increase branch of SetMoveCD can add
                // its value on top. For example, at turn 10 an Increase of 3 gives EndTurn 13.
                moveCD.EndTurn = this.CurrentTurn;
                dictionary[moveID] = moveCD;
                return true;
            }
            else
                return false;
        }

        return true;
    }

    /// <summary>
    /// True only when the move was deactivated through SetMoveActive(false) and has not been
    /// re-enabled since.
    /// </summary>
    public bool IsMoveDeactive(string martialID, int moveID)
    {
        if (this.MartialMoveDeactiveMap.TryGetValue(martialID, out var hashSet)
            && hashSet.Contains(moveID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Deactivation creates the martial's set on demand. Re-activation only removes the ID, and an
    /// empty set is left in place.
    /// </summary>
    public void SetMoveActive(string martialID, int moveID, bool active)
    {
        if (!active)
        {
            if (!this.MartialMoveDeactiveMap.TryGetValue(martialID, out var hashSet))
            {
                hashSet = new HashSet<int>();
                this.MartialMoveDeactiveMap[martialID] = hashSet;
            }

            hashSet.Add(moveID);
        }
        else
        {
            if (this.MartialMoveDeactiveMap.TryGetValue(martialID, out var hashSet))
            {
                hashSet.Remove(moveID);
            }
        }
    }

    /// <summary>
    /// Recomputes each remaining cooldown as EndTurn minus CurrentTurn and frees the entries that
    /// have reached zero or below. For example, EndTurn 13 at turn 12 leaves Cooldown 1, and at
    /// turn 13 the entry is reset, pooled and removed. The same is done for the common-action
    /// cooldowns.
    /// </summary>
    public void UpdateMoveCD()
    {
        using (ListPool<int>.Block(out var idList))
        {
            foreach (var martialPair in this.MartialMoveCDMap)
            {
                foreach (var movePair in martialPair.Value)
                {
                    var moveCD = movePair.Value;
                    moveCD.Cooldown = moveCD.EndTurn - CurrentTurn;
                    
                    if (moveCD.Cooldown <= 0)
                    {
                        moveCD.Reset();
                        MoveCDPool.Push(moveCD);
                        // Keys are collected and removed after the inner loop, because removing
                        // from a Dictionary while enumerating it throws.
                        idList.Add(movePair.Key);
                    }
                }

                foreach (var id in idList)
                {
                    martialPair.Value.Remove(id);
                }

                // Cleared for each martial, so keys gathered from one inner map are never removed
                // from the next.
                idList.Clear();
            }
        }

        using (ListPool<int>.Block(out var idList))
        {
            foreach (var commonActionCdPair in this.CommonActionCDMap)
            {
                foreach (var idCDPair in commonActionCdPair.Value)
                {
                    var moveCD = idCDPair.Value;
                    moveCD.Cooldown = moveCD.EndTurn - CurrentTurn;
                    
                    if (moveCD.Cooldown <= 0)
                    {
                        moveCD.Reset();
                        MoveCDPool.Push(moveCD);
                        idList.Add(idCDPair.Key);
                    }
                }

                foreach (var id in idList)
                {
                    commonActionCdPair.Value.Remove(id);
                }

                idList.Clear();
            }
        }
    }

    /// <summary>
    /// Pools every martial move cooldown. Outer keys stay with empty dictionaries.
    /// </summary>
    public void ResetAllMoveCD()
    {
        foreach (var martialPair in this.MartialMoveCDMap)
        {
            foreach (var movePair in martialPair.Value)
            {
                movePair.Value.Reset();
                MoveCDPool.Push(movePair.Value);
            }
            martialPair.Value.Clear();
        }
    }

    /// <summary>
    /// Pools and removes one move's cooldown. Does nothing when there is no entry.
    /// </summary>
    public void ResetMoveCD(string martialID, int moveID)
    {
        if (this.MartialMoveCDMap.TryGetValue(martialID, out var moveIdCcDMap))
        {
            if (moveIdCcDMap.TryGetValue(moveID, out var moveCD))
            {
                moveCD.Reset();
                MoveCDPool.Push(moveCD);
                moveIdCcDMap.Remove(moveID);
            }
        }
    }

    /// <summary>
    /// Changes one move's cooldown. Increase adds to both Cooldown and EndTurn, creating the entry
    /// if needed. Decrease only touches an existing entry and frees it at zero or below: Cooldown 5
    /// decreased by 2 leaves 3 with EndTurn moved back 2, while a decrease of 5 or more frees it.
    /// Set 0 frees the entry, and a positive Set restarts it from the current turn. Non-positive
    /// Increase or Decrease values and negative Set values are ignored.
    /// </summary>
    public void SetMoveCD(string martialID, int moveID, ValueAlterMode alterMode, int value)
    {
        switch (alterMode)
        {
            case ValueAlterMode.Increase:
                if (value <= 0)
                {
                    break;
                }
            
                this.TryGetMartialMoveCD(martialID, moveID, false, out var ccd0);
                ccd0.Cooldown = ccd0.Cooldown + value;
                ccd0.EndTurn = ccd0.EndTurn + value;
                break;
            case ValueAlterMode.Decrease:
                if (value <= 0)
                {
                    break;
                }
            
                if (this.TryGetMartialMoveCD(martialID, moveID, true, out var ccd1))
                {
                    ccd1.Cooldown = ccd1.Cooldown - value;
                    if (ccd1.Cooldown <= 0)
                    {
                        ccd1.Reset();
                        MoveCDPool.Push(ccd1);
                        // The inner dictionary is known to exist here, because TryGetMartialMoveCD
                        // created it on its way in.
                        this.MartialMoveCDMap[martialID].Remove(moveID);
                    }
                    else
                    {
                        ccd1.EndTurn = ccd1.EndTurn - value;
                    }
                }
                break;
            case ValueAlterMode.Set:
                if (value < 0)
                {
                    break;
                }

                if (value == 0)
                {
                    if (this.TryGetMartialMoveCD(martialID, moveID, true, out var ccd2))
                    {
                        ccd2.Reset();
                        MoveCDPool.Push(ccd2);
                        this.MartialMoveCDMap[martialID].Remove(moveID);
                    }
                }
                else
                {
                    this.TryGetMartialMoveCD(martialID, moveID, false, out var ccd3);
                    ccd3.Cooldown = value;
                    // Example: Set 4 at turn 6 gives Cooldown 4 and EndTurn 10, and UpdateMoveCD
                    // frees the entry at turn 10.
                    ccd3.EndTurn = this.CurrentTurn + value;
                }

                break;
        }
    }

    /// <summary>
    /// Same as ResetAllMoveCD, applied to the common-action cooldowns.
    /// </summary>
    void ResetAllCommonActionCD()
    {
        foreach (var actionIDPair in this.CommonActionCDMap)
        {
            foreach (var moveCdPair in actionIDPair.Value)
            {
                moveCdPair.Value.Reset();
                MoveCDPool.Push(moveCdPair.Value);
            }
            actionIDPair.Value.Clear();
        }
    }

    /// <summary>
    /// Looks only under mod ID 0 and by enum value. Custom actions and actions of other mods are
    /// not found here, so GetCommonActionCDTime handles those.
    /// </summary>
    public int GetCommonActionCD(CommonBattleActionType type)
    {
        if (this.CommonActionCDMap.TryGetValue(0, out var idCdMap))
        {
            if (idCdMap.TryGetValue((int)type, out var moveCD))
            {
                return moveCD.Cooldown;
            }
        }
    
        return 0;
    }

    /// <summary>
    /// Reads a stored cooldown using the same mod and key rules that GetCommonActionCD uses when
    /// writing it. Returns 0 when there is no entry.
    /// </summary>
    public int GetCommonActionCDTime(CommonBattleAction commonBattleAction)
    {
        if (this.CommonActionCDMap.TryGetValue(commonBattleAction.ModID, out var idCdMap))
        {
            if (commonBattleAction.Type == CommonBattleActionType.Custom)
            {
                if (idCdMap.TryGetValue(commonBattleAction.CustomID, out var moveCD))
                {
                    return moveCD.Cooldown;
                }
            }
            else
            {
                if (idCdMap.TryGetValue((int)(commonBattleAction.Type), out var moveCD))
                {
                    return moveCD.Cooldown;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Gets or creates the cooldown entry for an action. Unlike TryGetMartialMoveCD, it does not
    /// set EndTurn on a new entry, so the caller must set both fields.
    /// </summary>
    MoveCD GetCommonActionCD(CommonBattleAction commonBattleAction)
    {
        if(!this.CommonActionCDMap.TryGetValue(commonBattleAction.ModID, out var idCdMap))
        {
            idCdMap = new Dictionary<int, MoveCD>();
            this.CommonActionCDMap[commonBattleAction.ModID] = idCdMap;
        }

        if (commonBattleAction.Type == CommonBattleActionType.Custom)
        {
            if(!idCdMap.TryGetValue(commonBattleAction.CustomID, out var moveCD))
            {
                if(MoveCDPool.Count > 0)
                {
                    moveCD = MoveCDPool.Pop();
                }
                else
                {
                    moveCD = new MoveCD();
                }

                idCdMap[commonBattleAction.CustomID] = moveCD;
            }

            return moveCD;
        }
        else
        {   
            if(!idCdMap.TryGetValue((int)(commonBattleAction.Type), out var moveCD))
            {
                if(MoveCDPool.Count > 0)
                {
                    moveCD = MoveCDPool.Pop();
                }
                else
                {
                    moveCD = new MoveCD();
                }

                idCdMap[(int)commonBattleAction.Type] = moveCD;
            }
        
            return moveCD;
        }
    }

    /// <summary>
    /// A cooldown of 0 stores nothing, and any other value overwrites an existing entry. For
    /// example, a cooldown of 2 at turn 7 gives EndTurn 9, and UpdateMoveCD frees it at turn 9.
    /// </summary>
    public void SetCommonActionCD(CommonBattleAction commonBattleAction)
    {
        int cooldown = commonBattleAction.Cooldown;
        if(cooldown == 0)
        {
            return;
        }

        var moveCD = GetCommonActionCD(commonBattleAction);
        
        moveCD.Cooldown = cooldown;
        moveCD.EndTurn = this.CurrentTurn + cooldown;
    }

    /// <summary>
    /// Collects every attack effect matching the trigger, first from martial skills, then
    /// equipment, then modifiers, and only then applies them in that order, recycling each one.
    /// Martial skills are skipped while DisableEffect is active. The context belongs to the caller
    /// and is not recycled here.
    /// </summary>
    public void TriggerAttackEffect(BattleEntity target, Context context,
        AttackEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag = CombatEffectTriggerFlag.None)
    {
        var attackEffectSetList = ListPool<AttackEffectSet>.Get();
        
        // ・武功効果
        if (!this.Chr.IsStateEffective(ModifierState.DisableEffect))
        {
            using (HashSetPool<string>.Block(out var effectedMartialSet))
            {
                // The current attack martial is added first so that an equipped slot holding the
                // same martial is not matched a second time.
                effectedMartialSet.Add(this.CurrentAction.AtkMartialData.ID);
                
                // ・当前攻击武功
                this.CurrentAction.AtkMartialData.GetMatchedAttackEffects(triggerType, triggerFlag,
                    context, attackEffectSetList);
                
                MartialSkillData skillData;
                // Checks equipped slots 0 and 1, each for both the primary and the second martial,
                // skipping any skill ID already counted.
                for (int i = 0; i <= 1; i++)
                {
                    if (this.Chr.TryGetEquipedMartial(i, out skillData) && !effectedMartialSet.Contains(skillData.ID))
                    {
                        effectedMartialSet.Add(skillData.ID);
                        skillData.GetMatchedAttackEffects(triggerType, triggerFlag,
                            context, attackEffectSetList);
                    }
                
                    if (this.Chr.TryGetEquipedSecondMartial(i, out skillData) && !effectedMartialSet.Contains(skillData.ID))
                    {
                        effectedMartialSet.Add(skillData.ID);
                        skillData.GetMatchedAttackEffects(triggerType, triggerFlag,
                            context, attackEffectSetList);
                    }
                }
            }
        }
        
        
        // TriggerMartial is present only while equipment and modifier effects are matched. It is
        // removed before the effects are applied.
        context.SetObjectArg(ContextArgType.TriggerMartial, this.CurrentAction.AtkMartialData);
        var disarm = this.Chr.IsStateEffective(ModifierState.Disarm);
        
        // ・装备
        using (ListPool<KeyValuePair<int, int>>.Block(out var equipList))
        {
            this.Chr.GetEquipList(equipList);
            foreach (var equipInfo in equipList)
            {
                // Slot key 0 holds the weapon. While Disarm is active, the weapon's effects are
                // skipped.
                if (equipInfo.Key == 0 && disarm)
                {
                    // Is Weapon Slot + Disarm State Effective Check
                    continue;
                }
                
                if (equipInfo.Key == 0)
                {
                    // Weapon Skill Check
                    var skillType = this.Chr.GetAtkMartialSkillType();
                    // The weapon's effects also count only when the attack's move uses the same
                    // skill type as the weapon's martial skill.
                    if(skillType != this.CurrentAction.AtkMoveInfo.SkillType)
                    {
                        continue;
                    }
                }
                
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(equipInfo.Value);
                itemData?.GetMatchedAttackEffects(triggerType, triggerFlag, context, attackEffectSetList);
            }
        }
        
        // ・Modifier
        using (ListPool<int>.Block(out var modifierIdList))
        {
            this.Chr.GetModifierIDListWithoutFlag(ModifierFlags.HideInBattle, modifierIdList);
            foreach (var modifierID in modifierIdList)
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                modifier?.GetMatchedAttackEffects(triggerType, triggerFlag, context, attackEffectSetList);
            }
        }
        context.RemoveObjectArg(ContextArgType.TriggerMartial);



        // Effects are applied only after collection has finished, so applying one cannot change
        // which others were gathered in this pass.
        foreach (var attackEffectSet in attackEffectSetList)
        {
            attackEffectSet.Apply(this, target, context);
            BattleManager.Instance.RecycleAttackEffectSet(attackEffectSet);
        }
        
        ListPool<AttackEffectSet>.Recycle(attackEffectSetList);
    }

    /// <summary>
    /// Defence-side counterpart of TriggerAttackEffect. It builds and recycles its own context,
    /// with this entity as both trigger and target. Which caster the context gets depends on the
    /// trigger type. Collected effects are applied with a flag saying whether an attacker counts as
    /// caster.
    /// </summary>
    public void TriggerDefenceEffect(BattleEntity attacker, DefenceEffectTriggerType triggerType,
        CombatEffectTriggerFlag triggerFlag)
    {
        bool hasAttacker = false;
        var defenceEffectSetList = ListPool<DefenceEffectSet>.Get();
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        context.SetObjectArg(ContextArgType.TargetBattleEntity, this);

        switch (triggerType)
        {
            case DefenceEffectTriggerType.AfterPerform:
            case DefenceEffectTriggerType.BeforePerform:
                context.SetObjectArg(ContextArgType.CasterBattleEntity, attacker);
                hasAttacker = true;
                break;
            case DefenceEffectTriggerType.AfterDamaged:
            case DefenceEffectTriggerType.BeforeDamaged:
                // The Damaged triggers name a caster only when the innermost damage record came
                // from a move. DamageBattleEntity is set either way.
                if (this.TryGetCurrentDamageData(out var receivedDamageData) 
                    && receivedDamageData.SourceType == DamageSourceType.Move)
                {
                    context.SetObjectArg(ContextArgType.CasterBattleEntity, attacker);
                    hasAttacker = true;
                }
                context.SetObjectArg(ContextArgType.DamageBattleEntity, attacker);
                break;
        }

        if (attacker != null)
        {
            // GetResultData creates an entry in the attacker's ResultMap for this target if none
            // exists.
            context.SetObjectArg(ContextArgType.BattleActionResult, attacker.GetResultData(this.ID));
        }
        
        if (!this.Chr.IsStateEffective(ModifierState.DisableEffect))
        {
            // ・武功による防御効果
            using (HashSetPool<string>.Block(out var effectedMartialSet))
            {
                MartialSkillData skillData;
                for (int i = 0; i <= 1; i++)
                {
                    if (this.Chr.TryGetEquipedMartial(i, out skillData) && !effectedMartialSet.Contains(skillData.ID))
                    {
                        effectedMartialSet.Add(skillData.ID);
                        skillData.GetMatchedDefenceEffects(triggerType, triggerFlag, context, defenceEffectSetList);
                    }

                    if (this.Chr.TryGetEquipedSecondMartial(i, out skillData) && !effectedMartialSet.Contains(skillData.ID))
                    {
                        effectedMartialSet.Add(skillData.ID);
                        skillData.GetMatchedDefenceEffects(triggerType, triggerFlag, context, defenceEffectSetList);
                    }
                }
                
                // The parry skill adds its effects unless it is a basic skill or was already
                // counted through a martial slot.
                var parrySkillData = this.Chr.GetUsingParrySkill(true);
                if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(parrySkillData.ID) 
                    && !effectedMartialSet.Contains(parrySkillData.ID))
                {
                    parrySkillData.GetMatchedDefenceEffects(triggerType, triggerFlag, context, defenceEffectSetList);
                }
            }
        }
        
        if (hasAttacker)
        {
            context.SetObjectArg(ContextArgType.TriggerMartial, attacker.CurrentAction.AtkMartialData);       
        }
        
        //・武器・防具・アクセサリーの効果
        using (ListPool<KeyValuePair<int, int>>.Block(out var equipList))
        {
            this.Chr.GetEquipList(equipList);
            // Unlike the attack path, there is no weapon-slot, disarm or skill-type filter here,
            // so every equipped item can add defence effects.
            foreach (var equipInfo in equipList)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(equipInfo.Value);
                itemData?.GetMatchedDefenceEffects(triggerType, triggerFlag, context, defenceEffectSetList);
            }
        }

        // ・Modifier
        using (ListPool<int>.Block(out var modifierIdList))
        {
            this.Chr.GetModifierIDListWithoutFlag(ModifierFlags.HideInBattle, modifierIdList);
            foreach (var modifierID in modifierIdList)
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                modifier?.GetMatchedDefenceEffects(triggerType, triggerFlag, context, defenceEffectSetList);
            }
        }
        
        context.RemoveObjectArg(ContextArgType.TriggerMartial);

        foreach (var defenceEffectSet in defenceEffectSetList)
        {
            defenceEffectSet.Apply(this, attacker, context, hasAttacker);
            BattleManager.Instance.RecycleDefenceEffectSet(defenceEffectSet);
        }
        
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        ListPool<DefenceEffectSet>.Recycle(defenceEffectSetList);
    }

    /// <summary>
    /// Applies a hit that has already been scaled and capped. The shield takes it first unless the
    /// damage is Special, the attacker has IgnoreShield, or the attacker's result for this target
    /// is flagged IgnoreShield. HP loss, death, damage records, messages, AfterDamaged effects and
    /// the damage triggers follow, in that order.
    /// </summary>
    void OnDamaged(BattleEntity attacker, ReceivedDamageData receivedDamage)
    {
        bool for_shield = true;
        
        if (receivedDamage.DamageType == BattleDamageType.Special)
        {
            for_shield = false;
        }
        else if (attacker != null)
        {
            if (attacker.Chr.IsStateEffective(ModifierState.IgnoreShield))
            {
                for_shield = false;
            }
            else
            {
                var data = attacker.GetResultData(this.ID);
                if (data != null && data.IgnoreShield)
                {
                    for_shield = false;
                }
            }
        }

        // check shield
        if (for_shield)
        {
            // TakeShieldEffect returns the part the shield did not absorb. Writing it back into
            // receivedDamage changes what the calling Receive method returns.
            receivedDamage.Damage = this.Chr.TakeShieldEffect(this, receivedDamage.Damage);
            if (receivedDamage.Damage == 0)
            {
                // When the shield absorbs everything, nothing below runs: no HP change, no damage
                // records, no floating text, no AfterDamaged effects.
                return;
            }
        }

        // HP before the hit. For example, 30 HP hit for 50 stores AliveHP 30.
        int beforeValue = this.Chr.GetCurrentValue(CharacterPropertyType.HP);
            
        this.Chr.ChangeStatRawValue(CharacterPropertyType.HP, -receivedDamage.Damage);
        
        //记录死亡标记
        if(this.Chr.GetCurrentValue(CharacterPropertyType.HP) <= 0)
        {
            this.AliveHP = beforeValue;
            // The killer is recorded as -1 when there is no attacker. Die may refuse under Undead
            // and raise HP to 1 instead.
            this.Die(attacker != null ? attacker.ID : -1);
        }
        else
        {
            this.Chr.UpdateModifierProperties(ModifierRefreshType.HPChanged);
        }

        //记录伤害
        var injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(receivedDamage.InjuryID);
        // Only injury IDs known to InjuryModel are tallied. The amount recorded is the amount
        // after the shield.
        if(injuryInfo != null)
        {
            this.TakenDamageMap.TryGetValue(receivedDamage.InjuryID, out int recordedDamage);
            this.TakenDamageMap[receivedDamage.InjuryID] = recordedDamage + receivedDamage.Damage;
        }

        attacker?.RecordDamage(this.ID, receivedDamage.Damage);

        var valueType = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleValueType(receivedDamage.DamageType);
        
        EventDispatcher.Broadcast(Events.EventType.Battle_AddFloatingValue, valueType, this.ID, receivedDamage.Damage);
        BattleManager.Instance.AppendDamageMsg(receivedDamage.DamageType, this, receivedDamage.Damage);
        
        // 受到伤害后触发的防守方效果
        this.TriggerDefenceEffect(attacker, DefenceEffectTriggerType.AfterDamaged, CombatEffectTriggerFlag.None);
        
        // Trigger CustomFunction
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.DamageBattleEntity, attacker);
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
            CustomFunctionType.GenericEntityDamaged, context);
        this.TriggerTerrainEffectEvent(TerrainEffectEvent.DamageReceived, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    /// <summary>
    /// Caps the hit at InjuryRatio times max HP whenever the ratio is below 1. With max HP 200 and
    /// ratio 0.25 the cap is 50, so an 80 hit becomes 50. A small positive ratio whose cap
    /// truncates to 0 still allows 1 damage. A ratio of exactly 0 allows none.
    /// </summary>
    void CalcFinalDamage(ReceivedDamageData receivedDamage)
    {
        if (this.InjuryRatio < 1f)
        {
            int maxHP = this.Chr.GetMaxValue(CharacterPropertyType.HP);
            int damageLimit = (int)(maxHP * this.InjuryRatio);
            if (this.InjuryRatio > 0 && damageLimit == 0)
                damageLimit = 1;
            if (receivedDamage.Damage > damageLimit)
            {
                receivedDamage.Damage = damageLimit;
            }
         }
    }

    //Move can be reaction
    public int ReceiveMoveDamage(BattleEntity attacker, float damage, BattleDamageType damageType, 
        string injuryID, Action<int> callback = null)
    {
        this.InjuryRatio = 1f;
        this.DamageDepth++;
        
        // 受到伤害时, 要考虑损伤/爆头/打断的影响
        if (damageType != BattleDamageType.Special)
        {
            // 接收伤害加成
            int recieveDamageRatio = this.Chr.GetCurrentValue(CharacterPropertyType.RecieveDamage);
            // RecieveDamage is a percentage: 110 turns 45 into 49.5.
            damage = damage * recieveDamageRatio * 0.01f;
        }
        
        // Difficulty scaling applies only between different teams when there is an attacker. On
        // Easy, hits from a team-1 attacker are multiplied by 0.7 and all others by 1.3. On any
        // difficulty other than Easy or Normal the factors are swapped. Normal leaves the amount
        // unchanged. For example, 49.5 on Easy from team 1 becomes 34.65, which rounds up to 35.
        if (attacker != null && attacker.Team != this.Team)
        {
            if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty == GameDifficulty.Easy)
            {
                if (attacker.Team == 1)
                {
                    damage *= 0.7f; 
                }
                else
                {
                    damage *= 1.3f;
                }
            }
            else if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty != GameDifficulty.Normal)
            {
                if (attacker.Team == 1)
                {
                    damage *= 1.3f; 
                }
                else
                {
                    damage *= 0.7f;
                }
            }
        }
        
        var receivedDamage = BattleManager.Instance.GetReceivedDamageData();
        receivedDamage.Damage = Mathf.CeilToInt(damage);
        receivedDamage.DamageType = damageType;
        receivedDamage.SourceType = DamageSourceType.Move;
        receivedDamage.InjuryID = injuryID;
        
        // Stored at this depth so that effects run during this hit, including nested damage calls,
        // can look up their own record.
        this.ReceivedDamageMap[this.DamageDepth] = receivedDamage;
        
        // 受到伤害前触发的防守方效果
        this.TriggerDefenceEffect(attacker, DefenceEffectTriggerType.BeforeDamaged, CombatEffectTriggerFlag.None);
        
        this.CalcFinalDamage(receivedDamage);
        callback?.Invoke(receivedDamage.Damage);

        if (receivedDamage.Damage > 0)
        {
            this.OnDamaged(attacker, receivedDamage); 
        }

        // Read back after OnDamaged, so any shield absorption is reflected in the returned amount.
        damage = receivedDamage.Damage;
        BattleManager.Instance.RecycleDamageData(receivedDamage);
        // Removing the record and lowering the depth must stay paired with the increment above.
        // Otherwise TryGetCurrentDamageData would read a stale slot.
        this.ReceivedDamageMap.Remove(this.DamageDepth);
        this.DamageDepth--;
        return (int)damage;
    }

    /// <summary>
    /// General damage path with the same scaling as ReceiveMoveDamage. It returns early for Return
    /// damage when AvoidDamageReturn is active, and only processes hits at depth 2 or less.
    /// sourceType is taken from the caller instead of being fixed to Move.
    /// </summary>
    public int ReceiveDamage(BattleEntity attacker, float damage, BattleDamageType damageType, 
        string injuryID, DamageSourceType sourceType)
    {
        // This check runs before the depth counter is touched, so nothing needs unwinding when it
        // returns.
        if (damageType == BattleDamageType.Return && this.Chr.IsStateEffective(ModifierState.AvoidDamageReturn))
        {
            //防止无限循环反伤
            return 0;
        }
        
        this.InjuryRatio = 1f;
        this.DamageDepth++;

        // 受到伤害时, 要考虑损伤/爆头/打断的影响
        if (damageType != BattleDamageType.Special)
        {
            // 接收伤害加成
            int recieveDamageRatio = this.Chr.GetCurrentValue(CharacterPropertyType.RecieveDamage);
            damage = damage * recieveDamageRatio * 0.01f;
        }

        if (attacker != null && attacker.Team != this.Team)
        {
            if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty == GameDifficulty.Easy)
            {
                if (attacker.Team == 1)
                {
                    damage *= 0.7f; 
                }
                else
                {
                    damage *= 1.3f;
                }
            }
            else if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty != GameDifficulty.Normal)
            {
                if (attacker.Team == 1)
                {
                    damage *= 1.3f; 
                }
                else
                {
                    damage *= 0.7f;
                }
            }
        }
        
        var receivedDamage = BattleManager.Instance.GetReceivedDamageData();
        receivedDamage.Damage = Mathf.CeilToInt(damage);
        receivedDamage.DamageType = damageType;
        receivedDamage.SourceType = sourceType;
        receivedDamage.InjuryID = injuryID;
        
        this.ReceivedDamageMap[this.DamageDepth] = receivedDamage;
        // Depths 1 and 2 are processed. A third nested call, counting ReceiveMoveDamage levels
        // too, only records and returns the scaled amount, with no effects, no cap and no HP
        // change.
        if (this.DamageDepth <= 2)
        {
            // 受到伤害前触发的防守方效果
            this.TriggerDefenceEffect(attacker, DefenceEffectTriggerType.BeforeDamaged, CombatEffectTriggerFlag.None);
            
            this.CalcFinalDamage(receivedDamage);

            if (receivedDamage.Damage > 0)
            {
                this.OnDamaged(attacker, receivedDamage); 
            }
        }

        damage = receivedDamage.Damage;

        BattleManager.Instance.RecycleDamageData(receivedDamage);
        this.ReceivedDamageMap.Remove(this.DamageDepth);
        this.DamageDepth--;
        return (int)damage;
    }

    /// <summary>
    /// Returns the record of the innermost damage call in progress, or false when no damage call is
    /// running.
    /// </summary>
    public bool TryGetCurrentDamageData(out ReceivedDamageData damageData)
    {
        return this.ReceivedDamageMap.TryGetValue(this.DamageDepth, out damageData);
    }

    /// <summary>
    /// Converts part of a hit into MP cost. Huajin is the percentage of the damage paid from MP,
    /// rounded up, and it is all or nothing. For example, damage 37 with Huajin 30 costs 12 MP and
    /// leaves 25, but with only 8 MP the damage is returned unchanged along with 0.
    /// </summary>
    public (float damage, int damageReducedByMp) ReduceDamageByMP(float damage)
    {
        int huajin = this.Chr.GetCurrentValue(CharacterPropertyType.Huajin);
        if (huajin == 0)
            return (damage, 0);

        //战斗中, 扣除 伤害百分比 转换值
        int reduceMP = Mathf.CeilToInt(damage * huajin * 0.01f);
        int mp = this.Chr.GetCurrentValue(CharacterPropertyType.MP);

        if (mp < reduceMP)
        {
            return (damage, 0);
        }

        this.Chr.ChangeStatRawValue(CharacterPropertyType.MP, -reduceMP);
        damage -= reduceMP;
        return (damage, reduceMP);
    }
    
    /// <summary>
    /// Does nothing on an entity that is already dead. Undead blocks death unless ignoreUndead is
    /// set, and in that case HP is only raised back to at least 1. The ID is added to
    /// DeadEntityIDList at most once.
    /// </summary>
    public void Die(int murdererID, bool ignoreUndead = false)
    {
        if (this.IsAlive)
        {
            if (ignoreUndead || !this.Chr.IsStateEffective(ModifierState.Undead))
            {
                this.IsAlive = false;
                this.MurdererID = murdererID;
                if (!BattleManager.Instance.DeadEntityIDList.Contains(this.ID))
                {
                    BattleManager.Instance.DeadEntityIDList.Add(this.ID);
                }
            }
            else
            {
                // 防止不死buff导致的血量低于0
                if (this.Chr.GetCurrentValue(CharacterPropertyType.HP) < 1)
                {
                    this.Chr.SetStatRawValue(CharacterPropertyType.HP, 1);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false if already alive. Otherwise marks the entity alive, removes it from the dead
    /// list, and raises HP to at least 1 so the entity does not stand at 0.
    /// </summary>
    public bool Revive()
    {
        if (!this.IsAlive)
        {
            this.IsAlive = true;
            BattleManager.Instance.DeadEntityIDList.Remove(this.ID);
            if (this.Chr.GetCurrentValue(CharacterPropertyType.HP) < 1)
            {
                this.Chr.SetStatRawValue(CharacterPropertyType.HP, 1);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// HPRecover is a percentage bonus: 50 with HPRecover 20 becomes 60, truncated. If the result
    /// is not positive, nothing is applied and that value is returned as is. The message is either
    /// added to the per-action text totals while an entity is acting, or appended straight away.
    /// </summary>
    public int RestoreHP(int healValue, bool ignoreFactor = false, bool showMsg = true)
    {
        if (!ignoreFactor)
        {
            //有特效加成
            int multipler = this.Chr.GetCurrentValue(CharacterPropertyType.HPRecover);
            healValue = (int)(healValue * (1 + multipler * 0.01f));
        }

        if (healValue > 0)
        {
            this.Chr.ChangeStatRawValue(CharacterPropertyType.HP, healValue);
            EventDispatcher.Broadcast(Events.EventType.Battle_AddFloatingValue, BattleValueType.HealthRecovery, 
                this.ID, healValue);
            
            if (showMsg)
            {
                // While someone is acting, amounts are summed into BattleTextValueMap and printed
                // once by ShowBattleTexts. Otherwise the message is appended at once.
                if (BattleManager.Instance.IsEntityActing)
                {
                    this.AddBattleTextValue(BattleTextType.HealthRecovery, healValue);
                }
                else
                {
                    var textInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.HealthRecovery);
                    BattleManager.Instance.AppendBattleDesc(textInfo.GetBattleMsg(this.Chr.GetName(), healValue));                        
                }
                
            }
            
            this.TriggerHPRecoverEvent(healValue);
        }
        
        return healValue;
    }

    /// <summary>
    /// Direct HP loss with no shield, scaling or defence effects. Die(-1) is called only when HP
    /// reads exactly 0 afterwards, and modifiers are refreshed for the HP change.
    /// </summary>
    public void ReduceHP(int value, bool showFloatingText, bool showMsg = true)
    {
        this.Chr.ChangeStatRawValue(CharacterPropertyType.HP, -value);
        if (this.Chr.GetCurrentValue(CharacterPropertyType.HP) == 0)
        {
            this.Die(-1);
        }

        if (showFloatingText)
        {
            EventDispatcher.Broadcast(Events.EventType.Battle_AddFloatingValue, BattleValueType.HealthLoss, this.ID, value);
        }

        if (showMsg)
        {
            if (BattleManager.Instance.IsEntityActing)
            {
                this.AddBattleTextValue(BattleTextType.HealthLoss, value);
            }
            else
            {
                var msgInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.HealthLoss);
                BattleManager.Instance.AppendBattleDesc(msgInfo.GetBattleMsg(this.Chr.GetName(), value));
            }
        }
        
        this.Chr.UpdateModifierProperties(ModifierRefreshType.HPChanged);
    }

    /// <summary>
    /// MP counterpart of RestoreHP. MPRecover is the percentage bonus, and non-positive results are
    /// not applied.
    /// </summary>
    public int RestoreMP(int healValue, bool ignoreFactor = false, bool showMsg = true)
    {
        if (!ignoreFactor)
        {
            //有特效加成
            int multiplier = this.Chr.GetCurrentValue(CharacterPropertyType.MPRecover);
            healValue = (int)(healValue * (1 + multiplier * 0.01f));
        }

        if (healValue > 0)
        {
            this.Chr.ChangeStatRawValue(CharacterPropertyType.MP, healValue);
            EventDispatcher.Broadcast(Events.EventType.Battle_AddFloatingValue, BattleValueType.EnergyRecovery, 
                this.ID, healValue);
            
            if (showMsg)
            {
                if (BattleManager.Instance.IsEntityActing)
                {
                    this.AddBattleTextValue(BattleTextType.EnergyRecovery, healValue);
                }
                else
                {
                    var textInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.EnergyRecovery);
                    BattleManager.Instance.AppendBattleDesc(textInfo.GetBattleMsg(this.Chr.GetName(), healValue));                        
                }
            }
            
            this.TriggerMPRecoverEvent(healValue);
        }
        
        return healValue;
    }

    /// <summary>
    /// Gets or creates the result data for a target. The attacker and defender IDs are rewritten on
    /// every call.
    /// </summary>
    public BattleActionResultData GetResultData(int targetID)
    {
        if (!this.ResultMap.TryGetValue(targetID, out var result))
        {
            result = BattleManager.Instance.GetResultData();
            this.ResultMap.Add(targetID, result);
        }

        result.AttackerId = this.ID;
        result.DefenderId = targetID;
        return result;
    }

    /// <summary>
    /// Applies no scaling or clamping here, and fires TriggerMPCostEvent even for a value of 0.
    /// </summary>
    public void ReduceMP(int value, bool showFloatingText, bool showMsg = true)
    {
        this.Chr.ChangeStatRawValue(CharacterPropertyType.MP, -value);
        if (showFloatingText)
        {
            EventDispatcher.Broadcast(Events.EventType.Battle_AddFloatingValue, BattleValueType.EnergyLoss, this.ID, value);
        }

        if (showMsg)
        {
            if (BattleManager.Instance.IsEntityActing)
            {
                this.AddBattleTextValue(BattleTextType.EnergyLoss, value);
            }
            else
            {
                var msgInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.EnergyLoss);
                BattleManager.Instance.AppendBattleDesc(msgInfo.GetBattleMsg(this.Chr.GetName(), value));
            }
        }
        
        this.TriggerMPCostEvent(value);
    }

    /// <summary>
    /// Order: poison update, modifier and terrain triggers sharing one context, recycling of that
    /// context, then a refresh of MP-dependent modifier properties.
    /// </summary>
    public void TriggerMPCostEvent(int value)
    {
        this.Chr.UpdatePoisonEffect(2);
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.CostMP, value);
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        this.TriggerModifierEffect(CustomFunctionType.ModifierCostMP, context);
        this.TriggerTerrainEffectEvent(TerrainEffectEvent.EnergyLost, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        this.Chr.UpdateModifierProperties(ModifierRefreshType.MPChanged);
    }

    public void TriggerMPRecoverEvent(int value)
    {
        this.Chr.UpdatePoisonEffect(3);
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.RecoveredMP, value);
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        this.TriggerModifierEffect(CustomFunctionType.ModifierRecoverMP, context);
        this.TriggerTerrainEffectEvent(TerrainEffectEvent.EnergyRestored, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        this.Chr.UpdateModifierProperties(ModifierRefreshType.MPChanged);
    }
    
    public void TriggerHPRecoverEvent(int value)
    {
        this.Chr.UpdatePoisonEffect(4);
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.RecoveredHP, value);
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        this.TriggerModifierEffect(CustomFunctionType.ModifierRecoverHP, context);
        this.TriggerTerrainEffectEvent(TerrainEffectEvent.HealthRestored, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        this.Chr.UpdateModifierProperties(ModifierRefreshType.HPChanged);
    }

    /// <summary>
    /// The result stays within 0 to 100. For example, SP 30 reduced by 50 becomes 0, and a negative
    /// value raises SP up to the 100 limit.
    /// </summary>
    public void ReduceSP(int value, bool showMsg)
    {
        this.SP = Mathf.Clamp(this.SP - value, 0f, 100f);

        if (showMsg)
        {
            if (BattleManager.Instance.IsEntityActing)
            {
                this.AddBattleTextValue(BattleTextType.SPLoss, value);
            }
            else
            {
                var msgInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.SPLoss);
                BattleManager.Instance.AppendBattleDesc(msgInfo.GetBattleMsg(this.Chr.GetName(), value));
            }
        }
    }

    /// <summary>
    /// Cost equals MPCost times BaseManaCost, plus any extra from MartialMoveExtraMPMap, times (1 +
    /// MPCostFactor%), times the grade factor from MPCostFactorTable, truncated. For example, 10
    /// times 2 is 20, plus 5 is 25, times 1.2 is 30, and times a grade factor of 1.5 gives 45.
    /// </summary>
    public int GetFinalMPCost(string martialID, MartialMoveInfo movesInfo)
    {
        var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        
        // 招数MP ＝ 招数本身mp ＊ 修身值(基础内功MP作用) ＊ 默认MP成本系数 ＊ 额外MP消耗比 ＊ 招式等级
        float currentMP = movesInfo.GetFloatProperty(MartialMoveProperty.MPCost)
          * this.Chr.GetCurrentValue(CharacterPropertyType.BaseManaCost);
        
        if (this.MartialMoveExtraMPMap.TryGetValue(martialID,out var idMPMap))
        {
            if (idMPMap.TryGetValue(movesInfo.ID, out var add))
            {
                currentMP += add;
            }
        }
        
        float skillLevel = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MPCostFactorTable[skillInfo.Grade];
        currentMP *= (1 + this.Chr.GetCurrentValue(CharacterPropertyType.MPCostFactor) * 0.01f) * skillLevel;
        return (int)currentMP;
    }

    /// <summary>
    /// Turns this battle's damage totals into lasting injuries on Chr. Returns false when nothing
    /// was taken, or when a team-0 character that has not joined the school is anyone other than
    /// the mate.
    /// </summary>
    public bool AddInjury()
    {
        if (this.TakenDamageMap.Count == 0) 
            return false;
        
        if (this.Team == 0 && !this.Chr.IsJoinedSchool())
        {
            var entityID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(this.Chr.ID);
            if (entityID != SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID)
            {
                return false;
            }
        }
        
        bool hasInjury = false;
        float maxHP = this.Chr.GetMaxValue(CharacterPropertyType.HP);
        float decrease = 1f - this.Chr.GetCurrentValue(CharacterPropertyType.DamageReduce) * 0.01f;
        foreach (var damagePair in this.TakenDamageMap)
        {
            // An injury type counts only above 10% of max HP, and exactly 10% adds nothing. The
            // value is the ratio times (1 - DamageReduce%) times 100000. For example, 100 of 400
            // HP with DamageReduce 20 gives 0.25 × 0.8 × 100000, which is 20000.
            float injuryRatio = Mathf.Clamp(damagePair.Value / maxHP, 0f, 1f);
            if (injuryRatio > 0.1f)
            {
                hasInjury = true;
                int injuryValue = (int)(injuryRatio * decrease * 100000);
                this.Chr.AddInjury(damagePair.Key, injuryValue);
            }
        }

        return hasInjury;
    }
    
    public void ShowCircle(bool show)
    {
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        entityView.EntityCircle.SetActive(show);
    }

    /// <summary>
    /// Adds to a running total per target, so several hits on the same target accumulate.
    /// </summary>
    public void RecordDamage(int targetEntityID, int damage)
    {
        this.DamageMap.TryGetValue(targetEntityID, out int curDamage);
        this.DamageMap[targetEntityID] = curDamage + damage;
    }

    /// <summary>
    /// Get Total Damage (Specify targetID to get damage recorded on one target)
    /// </summary>
    /// <param name="targetID"></param>
    /// <returns></returns>
    public int GetTotalDamage(int targetID = -1)
    {
        int totalDamage = 0;
        if (targetID != -1)
        {
            this.DamageMap.TryGetValue(targetID, out totalDamage);
        }
        else
        {
            foreach (var pair in this.DamageMap)
            {
                totalDamage += pair.Value;
            }
        }
        return totalDamage;
    }

    /// <summary>
    /// Sums only the damage recorded under injury IDs, which OnDamaged limits to injuries known to
    /// InjuryModel.
    /// </summary>
    public int GetRecievedDamage()
    {
        int totalDamage = 0;
        foreach (var pair in this.TakenDamageMap)
        {
            totalDamage += pair.Value;
        }
        return totalDamage;
    }

    /// <summary>
    /// Takes off a weapon as a battle command. If the view is mid-move, the action and cast points
    /// snap to the current cell and the move scope is hidden. Otherwise the cast point returns to
    /// the action point. The item then goes to the Vault when Chr is in the school and to the
    /// Backpack otherwise, and the action is marked in use.
    /// </summary>
    public void UnequipWeaponCommand(ItemData weapon)
    {
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
        {
            //解除该武器后移动...
            CurrentAction.ActionPoint = this.GridPos;
            CurrentAction.CastPoint = this.GridPos;
            CurrentAction.InMove = true;
            //解除武器带来的武功范围显示
            BattleManager.Instance.HideMoveScope();
        }
        else
        {
            CurrentAction.CastPoint = CurrentAction.ActionPoint;
        }

        this.Unequip(weapon);
        //取消装备武器后的处理
        //放回背包...
        if (this.Chr.IsInSchool())
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, weapon, 1, MsgShowType.None);
        }
        else
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, weapon, 1, MsgShowType.None);
        }

        this.SetCurrentAction(true);
        //隐藏指令
        EventDispatcher.Broadcast("Battle.HideCommand");
    }

    /// <summary>
    /// Returns false and changes nothing when the item's gender flag does not match. Otherwise it
    /// repositions the action like UnequipWeaponCommand and equips the item with reserveItem set.
    /// </summary>
    public bool EquipWeaponCommand(ItemStorageType storageType, ItemData weapon)
    {
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(weapon.InfoID, out var itemInfo);
        if (!itemInfo.GenderFlag.IsMatchGender(this.Chr.Gender))
        {
            var warningMsg = Singleton<LocalizationManager>.Instance.GetText(ConstText.EquipmentNotMatchGender);
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(warningMsg);
            return false;
        }
        
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
        {
            //走到一半装备武器...
            CurrentAction.ActionPoint = this.GridPos;
            CurrentAction.CastPoint = this.GridPos;
            CurrentAction.InMove = true;
            //解除武器带来的武功范围显示
            BattleManager.Instance.HideMoveScope();
        }
        else
        {
            CurrentAction.CastPoint = CurrentAction.ActionPoint;
        }
        
        this.Equip(weapon, storageType, true);
        this.SetCurrentAction(true);

        //隐藏指令
        EventDispatcher.Broadcast("Battle.HideCommand");
        return true;
    }

    /// <summary>
    /// Equip(item)
    /// If weapon item changed, This function will FetchAttackMove from AI
    /// </summary>
    /// <param name="itemData"></param>
    /// <param name="storageType"></param>
    /// <param name="reserveItem"></param>
    public void Equip(ItemData itemData, ItemStorageType storageType, bool reserveItem)
    {
        if (itemData == null)
        {
            return;
        }
        
        int removedItemId = this.Chr.EquipItem(itemData, storageType, reserveItem);

        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo)
            && itemInfo.IsWeapon())
        {
            this.EquipedActiveMovesList.Clear();
            this.Chr.GetEquipedActiveMoves(this.EquipedActiveMovesList);

            this.UpdateMartialBattleBuffs();
            
            if (this.CurrentAction.InUse)
            {
                BattleManager.Instance.FetchEntityAttackMartial(this);
            }
        }
        
        if (this.Chr.IsJoinedSchool())
        {
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.ManipulatedItemAmount, 1);
            context.SetIntArg(ContextArgType.TriggerPlayer, this.Chr.ID);
            
            // EquipItem returns the ID of the displaced item, or a value below 0 when nothing was
            // displaced.
            if (removedItemId > -1)
            {
                context.SetIntArg(ContextArgType.ManipulatedItem, removedItemId);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                    CustomFunctionType.EquipmentEvent_1, context);                    
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                    CustomFunctionType.AnyEquipmentEvent_1, context);
            }
            
            // ManipulatedItem is overwritten here, so the equip events see the new item and not
            // the displaced one.
            context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                CustomFunctionType.EquipmentEvent_0, context);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                CustomFunctionType.AnyEquipmentEvent_0, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }
    
    /// <summary>
    /// Unequip(Item)
    /// If weapon item changed，This function will FetchAttackMove from AI
    /// </summary>
    /// <param name="itemData"></param>
    public void Unequip(ItemData itemData)
    {
        if (itemData == null)
        {
            return;
        }
        
        this.Chr.UnEquipItem(itemData);

        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo)
            && itemInfo.IsWeapon())
        {
            this.EquipedActiveMovesList.Clear();
            this.Chr.GetEquipedActiveMoves(this.EquipedActiveMovesList);
            this.UpdateMartialBattleBuffs();
            
            if (this.CurrentAction.InUse)
            {
                BattleManager.Instance.FetchEntityAttackMartial(this);
            }
        }
        
        if (this.Chr.IsJoinedSchool())
        {
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
            context.SetIntArg(ContextArgType.ManipulatedItemAmount, 1);
            context.SetIntArg(ContextArgType.TriggerPlayer, this.Chr.ID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                CustomFunctionType.EquipmentEvent_1, context);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                CustomFunctionType.AnyEquipmentEvent_1, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }
    
    /// <summary>
    /// Decides whether this entity may counter defender. It refuses when this entity is dead, on
    /// the same team, itself being countered, blocked by defender's AvoidCounter or its own
    /// CannotCounter, or out of range. The range check uses the attack move's inclusive
    /// CounterDistanceMin to CounterDistanceMax, so with 1 to 2 a distance of 3 fails. It is
    /// skipped when ignoreDistance is set or InfiniteCounterDistance is active.
    /// </summary>
    public bool AllowCounterAttack(BattleEntity defender, bool ignoreDistance)
    {
        if (!this.IsAlive)
        {
            return false;
        }
        
        if (defender.Team == this.Team)
        {
            //友军不反击
            return false;
        }

        if (this.BeCounterAttack)
        {
            //反击者本身不能反击...
            return false;
        }

        if (defender.Chr.IsStateEffective(ModifierState.AvoidCounter))
        {
            //have modifier that can say no to counter
            return false;
        }

        if (this.Chr.IsStateEffective(ModifierState.CannotCounter))
        {
            // have modifier that say no to perform
            return false;
        }

        if (!ignoreDistance && !this.Chr.IsStateEffective(ModifierState.InfiniteCounterDistance))
        {
            //check per-move range
            (var _, var moveInfo) = this.Chr.GetAtkMartialMove();
            int counterDistanceMin = moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMin);
            int counterDistanceMax = moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMax);
            int distance = BattleGrid.GetAxialLength(defender.GridPos, this.GridPos);
            //check range
            if (distance < counterDistanceMin || distance > counterDistanceMax)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Counter damage keeps the largest value offered. Only the first call sets up the counter and
    /// its single target. Later calls while a counter is in use raise the damage but leave the
    /// target unchanged.
    /// </summary>
    public void CounterAttack(BattleEntity defender, float counterDamage)
    {
        //增大伤害伤害值
        if (counterDamage > this.CurrentAction.CounterDamage)
        {
            this.CurrentAction.CounterDamage = counterDamage;
        }

        if (!this.CurrentAction.InUse || this.CurrentAction.ActionType != BattleActionType.CounterAttack)
        {
            //反击者本身不能反击
            defender.BeCounterAttack = true;
            defender.CounterEntitySet.Add(this.ID);
            this.CurrentAction.ActionType = BattleActionType.CounterAttack;
            this.CurrentAction.Targets.Clear();
            this.CurrentAction.Targets.Add(defender);
            BattleManager.Instance.FetchEntityAttackMartial(this);
            this.SetCurrentAction(true);
        }
    }


    /// <summary>
    /// Moves the occupancy mark from the current cell to targetCell and records the old cell in
    /// LastCellID before GridPos changes. The current GridPos must map to a cell, because the
    /// lookup result is used without being checked. With changePosition false, the view's position
    /// is left for the caller to move.
    /// </summary>
    public void MoveTo(BattleGridCell targetCell, bool changePosition = true)
    {
        //清除地图上旧的角色引用关联
        BattleManager.Instance.mGrid.TryGetCell(this.GridPos, out var cell);
        cell.EntityId = -1;
        
        //添加新的对象引用
        targetCell.EntityId = this.ID;
        this.LastCellID = cell.ID;
        this.GridPos = targetCell.AxialPos;
        
        if (changePosition)
        {
            //把角色移动到指定的格子为中心的位置
            var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
            entityView.transform.localPosition = targetCell.transform.localPosition;
        }
    }

    /// <summary>
    /// Mod-scoped integer scratch value. A non-zero modID prefixes the key, so mod 12 and key
    /// "hits" become "12_hits", while mod 0 uses the bare key. Missing keys and empty keys read as
    /// 0.
    /// </summary>
    public int GetTempValue(ulong modID, string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return 0;
        }

        if (modID != 0)
        {
            key = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), key);
        }

        this.TempValueMap.TryGetValue(key, out int value);
        return value;
    }

    /// <summary>
    /// Empty keys are ignored. Other keys are written with the same modID prefix rule as
    /// GetTempValue.
    /// </summary>
    public void SetTempValue(ulong modID, string key, int value)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (modID != 0)
        {
            key = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), key);
        }

        this.TempValueMap[key] = value;
    }

    /// <summary>
    /// Float counterpart of GetTempValue, with the same key rules. It is stored separately, so the
    /// same key can hold independent int and float values.
    /// </summary>
    public float GetTempValueFloat(ulong modID, string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return 0;
        }

        if (modID != 0)
        {
            key = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), key);
        }

        this.FloatTempValueMap.TryGetValue(key, out float value);
        return value;
    }

    public void SetTempValueFloat(ulong modID, string key, float value)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (modID != 0)
        {
            key = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), key);
        }

        this.FloatTempValueMap[key] = value;
    }

    /// <summary>
    /// Counts how many times a defence effect has triggered, keyed by its unique ID.
    /// </summary>
    public void AddTriggeredCount(DefenceEffect effect)
    {
        int effectId = effect.GetUniqueID();
        this.EffectTriggeredMap.TryGetValue(effectId, out int count);
        this.EffectTriggeredMap[effectId] = count + 1;
    }

    EffectCooldown CreateEffectCooldown()
    {
        if (EffectCooldownPool.Count > 0)
            return EffectCooldownPool.Pop();
        else
            return new EffectCooldown();
    }

    /// <summary>
    /// Clears Flag and EndTurn before pooling, so a reused entry starts with no status and no end
    /// turn.
    /// </summary>
    void RecyclEffectCooldown(EffectCooldown effectCooldown)
    {
        effectCooldown.Flag = 0;
        effectCooldown.EndTurn = 0;
        EffectCooldownPool.Push(effectCooldown);
    }

    /// <summary>
    /// Promotes pending attack-effect cooldowns to active. Until this runs, IsEffectOnCooldown
    /// still reports them as available.
    /// </summary>
    public void ApplyEffectsCooldown()
    {
        foreach (var pair in this.EffectCDMap)
        {
            // Only flag EffectOnCooldown, Keep flag EffectInCooldown
            if (pair.Value.Flag == (int) EffectStatus.EffectOnCooldown)
            {
                pair.Value.Flag = (int) EffectStatus.EffectInCooldown;
            }
        }
    }

    /// <summary>
    /// Ends active cooldowns at turn start. Action cooldowns always end, and Round cooldowns end
    /// once CurrentTurn is past EndTurn. Set at turn 5 with cooldown 2, EndTurn is 7, so the entry
    /// clears at the start of turn 8.
    /// </summary>
    public void ResetEffectCooldownOnTurnStart()
    {
        foreach (var pair in this.EffectCDMap)
        {
            if (pair.Value.Flag != (int) EffectStatus.EffectInCooldown)
            {
                continue;
            }
            else if (pair.Value.Type == EffectCooldownType.Action 
                     || this.CurrentTurn > pair.Value.EndTurn)
            {
                pair.Value.Flag = (int) EffectStatus.None;
            }
        }
    }

    /// <summary>
    /// At turn end, only Action cooldowns clear. Round cooldowns wait for
    /// ResetEffectCooldownOnTurnStart.
    /// </summary>
    public void ResetEffectCooldownOnTurnEnd()
    {
        foreach (var pair in this.EffectCDMap)
        {
            if (pair.Value.Flag != (int) EffectStatus.EffectInCooldown)
            {
                continue;
            }
            else if (pair.Value.Type == EffectCooldownType.Action)
            {
                pair.Value.Flag = (int) EffectStatus.None;
            }
        }
    }

    /// <summary>
    /// Attack effects start as pending (EffectOnCooldown) and defence effects start active
    /// (EffectInCooldown). Round cooldowns need a positive length and otherwise create nothing.
    /// Action cooldowns ignore the length.
    /// </summary>
    public void SetEffectCooldown(int id, EffectCooldownType cooldownType, bool isAttackEffect, int cooldown = 0)
    {
        switch (cooldownType)
        {
            case EffectCooldownType.Round:
                if (cooldown > 0)
                {
                    if (!this.EffectCDMap.TryGetValue(id, out var effectCooldown))
                    {
                        effectCooldown = CreateEffectCooldown();
                        this.EffectCDMap[id] = effectCooldown;
                    }
                    effectCooldown.Flag = (int) (isAttackEffect 
                        ? EffectStatus.EffectOnCooldown 
                        : EffectStatus.EffectInCooldown);
                    effectCooldown.EndTurn = this.CurrentTurn + cooldown;
                }
                break;
            case EffectCooldownType.Action:
                if (!this.EffectCDMap.TryGetValue(id, out var cd))
                {
                    cd = CreateEffectCooldown();
                    this.EffectCDMap[id] = cd;
                }
                cd.Flag = (int) (isAttackEffect 
                    ? EffectStatus.EffectOnCooldown 
                    : EffectStatus.EffectInCooldown);
                break;
        }
    }

    /// <summary>
    /// Only the active status counts. A pending attack-effect cooldown, or an effect with no entry,
    /// reports false.
    /// </summary>
    public bool IsEffectOnCooldown(int id)
    {
        if (!this.EffectCDMap.TryGetValue(id, out var effectCooldown))
        {
            return false;
        }
        else
        {
            return effectCooldown.Flag == (int) EffectStatus.EffectInCooldown;
        }
    }

    /// <summary>
    /// Check whether a state(flag) is effective(not timeout).
    /// </summary>
    /// <returns></returns>
    public bool HasRoundFlag(ulong modID, string flag)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return false;
        }

        if (modID != 0)
        {
            flag = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), flag);
        }
        
        if (!this.RoundFlagMap.TryGetValue(flag, out var flagRound))
        {
            return false;
        }

        // The stored value is the first turn at which the flag stops counting. Set at turn 4 with
        // round 2, it stores 7 and is true on turns 4, 5 and 6.
        return flagRound > this.CurrentTurn;
    }

    /// <summary>
    /// Removes the flag at once, using the same modID prefix rule as SetRoundFlag.
    /// </summary>
    public void RemoveRoundFlag(ulong modID, string flag)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return;
        }

        if (modID != 0)
        {
            flag = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), flag);
        }
        
        this.RoundFlagMap.Remove(flag);
    }

    /// <summary>
    /// Set/Update a state(flag) with its duration.
    /// If duration < 1, it will be 1.
    /// </summary>
    public void SetRoundFlag(ulong modID, string flag, int round)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return;
        }

        if (modID != 0)
        {
            flag = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", modID.ToString(), flag);
        }
        
        if (round < 1)
        {
            round = 1;
        }
        
        // The extra +1 makes the flag cover the turn it was set in plus round further turns.
        this.RoundFlagMap[flag] = round + this.CurrentTurn + 1;
    }

    /// <summary>
    /// For each modifier not flagged HideInBattle that still resolves, fires the global trigger and
    /// then the modifier info's own trigger, with Modifier set to that ID. The caller owns the
    /// context, and the last Modifier value stays in it afterwards.
    /// </summary>
    public void TriggerModifierEffect(CustomFunctionType eventType, Context context)
    {
        using (ListPool<int>.Block(out var modifierIDList))
        {
            this.Chr.GetModifierIDListWithoutFlag(ModifierFlags.HideInBattle, modifierIDList);
            if (modifierIDList.Count <= 0)
                return;

            foreach(var id in modifierIDList)
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(id);
                if (modifier == null)
                {
                    continue;
                }

                context.SetIntArg(ContextArgType.Modifier, id);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(eventType, context);
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
                modifierInfo.TriggerEvent(eventType, context);
            }
        }
    }

    /// <summary>
    /// Like the overload above, but it makes its own context with this entity as trigger. It
    /// returns before taking a context when there are no modifiers.
    /// </summary>
    public void TriggerModifierEffect(CustomFunctionType eventType)
    {
        using (ListPool<int>.Block(out var modifierIDList))
        {
            this.Chr.GetModifierIDListWithoutFlag(ModifierFlags.HideInBattle, modifierIDList);
            if (modifierIDList.Count <= 0)
            {
                return;
            }

            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
            
            foreach(var id in modifierIDList)
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(id);
                if (modifier == null)
                {
                    continue;
                }

                context.SetIntArg(ContextArgType.Modifier, id);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(eventType, context);
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
                modifierInfo.TriggerEvent(eventType, context);
            }
            
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    /// <summary>
    /// Gathers equipped items whose item info resolves, then fires the event through TriggerModel
    /// and each item info in turn. A context is taken only when at least one item qualifies.
    /// </summary>
    public void TriggerItemEffect(CustomFunctionType eventType)
    {
        if (this.Chr.EquipMap == null)
        {
            return;
        }

        using (ListPool<ItemData>.Block(out var itemList))
        {
            foreach (var pair in this.Chr.EquipMap)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(pair.Value);
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
                {
                    continue;
                }
                
                itemList.Add(itemData);
            }

            if (itemList.Count > 0)
            {
                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
                
                foreach (var itemData in itemList)
                {
                    context.SetIntArg(ContextArgType.TriggerItem, itemData.ID);
                    context.SetObjectArg(ContextArgType.TriggerItemInfo, itemData.InfoID);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(eventType, context);
               
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo);
                    itemInfo.TriggerEvent(eventType, context);
                }
                
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }
        }
    }

    /// <summary>
    /// Fires a terrain event only when the cell under the entity has a terrain effect with a live
    /// instance. The context is created and recycled here.
    /// </summary>
    public void TriggerTerrainEffectEvent(TerrainEffectEvent effectEvent)
    {
        BattleManager.Instance.mGrid.TryGetCell(this.GridPos, out var cell);
        if (!BattleManager.Instance.TryGetTerrainEffectIdByCellId(cell.ID, out int effectID))
        {
            return;
        }
        if (!BattleManager.Instance.TryGetTerrainEffectInstance(effectID, out var effectInstance))
        {
            return;
        }
        
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        context.SetIntArg(ContextArgType.TriggerTerrainEffect, effectID);
        effectInstance.TriggerEvent(effectEvent, this, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }
    
    /// <summary>
    /// Uses the caller's context and calls ClearCache on it afterwards instead of recycling it, so
    /// the caller keeps ownership.
    /// </summary>
    public void TriggerTerrainEffectEvent(TerrainEffectEvent effectEvent, Context context)
    {
        BattleManager.Instance.mGrid.TryGetCell(this.GridPos, out var cell);
        if (!BattleManager.Instance.TryGetTerrainEffectIdByCellId(cell.ID, out int effectID))
        {
            return;
        }

        if (!BattleManager.Instance.TryGetTerrainEffectInstance(effectID, out var effectInstance))
        {
            return;
        }

        context.SetIntArg(ContextArgType.TriggerTerrainEffect, effectID);
        effectInstance.TriggerEvent(effectEvent, this, context);
        context.ClearCache();
    }

    public void UpdateShieldValue()
    {
        this.DisplayShieldValue = this.Chr.GetShieldValue();
    }

    //debuff / something may cause entity fall-down

    public bool TryToFallDown()
    {
        if (this.IsAlive)
        {
            return false;
        }

        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.MurdererBattleEntity, BattleManager.Instance.GetEntityByID(this.MurdererID));
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);

        // Equipped MartialType Effect
        using (ListPool<int>.Block(out var typeList))
        {
            this.Chr.GetEquipedMartialTypeList(typeList);
            foreach (var martialType in typeList)
            {
                context.SetIntArg(ContextArgType.TriggerMartialType, martialType);

                if (this.Chr.TryGetEquipedMartial(martialType, out var martialSkillData))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, martialSkillData);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.MartialBeforeDeath, context);
                }
               
                // The context cache is cleared between the primary and second martial triggers so
                // the second does not see data left by the first.
                context.ClearCache();
                if (this.Chr.TryGetEquipedSecondMartial(martialType, out martialSkillData))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, martialSkillData);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SecondMartialBeforeDeath, context);
                }
            }
        }

        context.ClearCache();
        context.RemoveObjectArg(ContextArgType.TriggerMartial);

        // Modifier Effect
        this.TriggerModifierEffect(CustomFunctionType.ModifierBeforeDeath, context);

        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

        // Player or battle action can rescue entity from the verge of death
        if (this.IsAlive)
        {
            return false;
        }

        // play animation
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        entityView.ChangeState<BattleEntityStateFall>();
        return true;
    }

    /// <summary>
    /// An entity with no view counts as fallen.
    /// </summary>
    public bool IsFallen()
    {
        var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
        if(entityView == null)
        {
            return true;
        }

        return entityView.IsCurrentState<BattleEntityStateFall>();
    }

    /// <summary>
    /// A locked critical multiplier wins. Otherwise CritHitDamage is read as a percentage plus the
    /// extra: 150 with an extra of 0.2 gives 1.7.
    /// </summary>
    public float GetCritHitDamage(BattleActionResultData resultData)
    {
        if (resultData.LockedCriticalDamage > 0)
            return resultData.LockedCriticalDamage;
        else
            return this.Chr.GetCurrentValue(CharacterPropertyType.CritHitDamage) * 0.01f + resultData.ExtraCriticalDamage;
    }

    /// <summary>
    /// Fires battle-start triggers in order: map-entity events (when Chr has a map entity), the
    /// generic start event, each equipped martial type's primary and second martial, then modifiers
    /// and items, which use their own contexts.
    /// </summary>
    public void TriggerBattleStartEvent(Context context)
    {
        // Trigger Entity Event
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(this.Chr.ID);
        if (entityData != null)
        {
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.BattleStart);
            context.SetObjectArg(ContextArgType.TriggerMapEntity, entityData);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                CustomFunctionType.AnyEntityEvent, context);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                CustomFunctionType.SpecificEntityEvent, context);
            // The context is reset so map-entity arguments do not carry over into the battle
            // events that follow.
            context.Reset();
        }     
        
        // Trigger Battle Event        
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, this);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
            CustomFunctionType.GenericEntityStartBattle, context);

        using (ListPool<int>.Block(out var typeList))
        {
            this.Chr.GetEquipedMartialTypeList(typeList);
            foreach (var martialType in typeList)
            {
                context.SetIntArg(ContextArgType.TriggerMartialType, martialType);
                if (this.Chr.TryGetEquipedMartial(martialType, out var martialSkillData))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, martialSkillData);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                        CustomFunctionType.MartialBattleStart, context);
                }
               
                if (this.Chr.TryGetEquipedSecondMartial(martialType, out martialSkillData))
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, martialSkillData);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                        CustomFunctionType.SecondMartialBattleStart, context);
                }
            }
        }

        this.TriggerModifierEffect(CustomFunctionType.ModifierBattleStart);
        this.TriggerItemEffect(CustomFunctionType.ItemBattleBegin);
    }

    /// <summary>
    /// Adds a modifier to Chr for each effective martial battle buff and tracks its ID. Only the ID
    /// list is cleared first, so modifiers added earlier stay on Chr.
    /// </summary>
    public void InitMartialBattleBuffs()
    {
        this.EquipedMartialBuffIds.Clear();
        using (ListPool<string>.Block(out var buffInfoIDList))
        {
            this.Chr.GetEffectiveMartialBattleBuffInfoIds(buffInfoIDList);
            foreach (var buffInfoId in buffInfoIDList)
            {
                var modifier = this.Chr.AddModifier(-1, buffInfoId, this.CurrentTurn, -1, 1);
                if (modifier != null)
                {
                    this.EquipedMartialBuffIds.Add(modifier.ID);
                }
            }
        }
    }

    /// <summary>
    /// Brings the tracked buffs in line with the current effective list. With tracked A and B and
    /// latest B and C, B is kept, C is added and A is removed. IDs whose modifier no longer exists
    /// are dropped from tracking. Removals from Chr happen after the additions.
    /// </summary>
    public void UpdateMartialBattleBuffs()
    {
        using (ListPool<string>.Block(out var latestIdList))
        {
            this.Chr.GetEffectiveMartialBattleBuffInfoIds(latestIdList);

            var existedIdSet = HashSetPool<string>.Get();
            var removeModifierIdList = ListPool<int>.Get();
            foreach (var modifierId in this.EquipedMartialBuffIds)
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierId);
                if (modifier == null)
                {
                    removeModifierIdList.Add(modifierId);
                    continue;
                }
                if (!latestIdList.Contains(modifier.InfoID))
                {
                    removeModifierIdList.Add(modifierId);
                }
                else
                {
                    existedIdSet.Add(modifier.InfoID);
                }
            }

            this.EquipedMartialBuffIds.RemoveAll(id => removeModifierIdList.Contains(id));
            foreach (var infoId in latestIdList)
            {
                if (existedIdSet.Contains(infoId))
                    continue;
                var modifier = this.Chr.AddModifier(-1, infoId, this.CurrentTurn, -1, 1);
                if (modifier != null)
                {
                    this.EquipedMartialBuffIds.Add(modifier.ID);
                }
            }

            foreach (var modifierId in removeModifierIdList)
            {
                // In-battle, On Chr not on map
                this.Chr.RemoveModifier(modifierId, -1, true);
            }

            HashSetPool<string>.Recycle(existedIdSet);
            ListPool<int>.Recycle(removeModifierIdList);
        }
    }

    public void ResetPos()
    {
        if (BattleManager.Instance.mGrid.TryGetCell(this.GridPos, out var cell))
        {
            //把角色移动到指定的格子为中心的位置
            var entityView = BattleManager.Instance.GetEntityViewByID(this.ID);
            entityView.transform.localPosition = cell.transform.localPosition;
        }
    }

    /// <summary>
    /// Recomputes which auras apply to this entity. Every key with a non-empty source list is taken
    /// as currently on, and the lists are emptied. Each live source in AppliedAuras then applies
    /// each aura that matches the teams and is within range. Modifiers that were on before but not
    /// reapplied are removed.
    /// </summary>
    public void UpdateAuras()
    {
        var togglingSet = HashSetPool<string>.Get();
        var nextAurasSet = HashSetPool<string>.Get();
        foreach (var pair in this.AuraModifierSourceCharacters)
        {
            if (pair.Value.Count > 0)
            {
                togglingSet.Add(pair.Key);
                pair.Value.Clear();
            }
        }
        
        foreach (var auraPair in BattleManager.Instance.AppliedAuras)
        {
            var chrId = auraPair.Key;
            // The AppliedAuras key is used directly as an entity ID for the lookup. Sources with
            // no character or that are not alive are skipped.
            var entity = BattleManager.Instance.GetEntityByID(chrId);
            if (entity?.Chr == null)
                continue;
            if (!entity.IsAlive)
                continue;
            
            foreach (CompoundKey key in auraPair.Value)
            {
                if (!SingletonMonoBehaviour<BattleModel>.Instance.TryGetAura(key, out var auraInfo))
                    continue;

                if (!auraInfo.IsTeamMatched(entity.Team, this.Team))
                    continue;
                
                // A Radius of 0 or less means no range limit. With Radius 2, a source at distance
                // 3 is skipped.
                if (auraInfo.Radius > 0 && BattleGrid.GetAxialLength(entity.GridPos, this.GridPos) > auraInfo.Radius)
                    continue;
                
                auraInfo.ApplyEffect(entity, this);
                nextAurasSet.Add(auraInfo.AttachedModifierID);
            }
        }
        
        // remove unapplied auras.
        togglingSet.ExceptWith(nextAurasSet);
        foreach (var modifierId in togglingSet)
        {
            this.Chr.RemoveModifier(modifierId, true);
        }

        HashSetPool<string>.Recycle(togglingSet);
        HashSetPool<string>.Recycle(nextAurasSet);
    }

    /// <summary>
    /// Sums per text type, so heals of 20 and 15 during one action print once as 35.
    /// </summary>
    public void AddBattleTextValue(BattleTextType textType, int value)
    {
        this.BattleTextValueMap.TryGetValue((int)textType, out int textValue);
        this.BattleTextValueMap[(int)textType] = textValue + value;
    }

    /// <summary>
    /// Prints the totals in numeric type order, starting at HealthLoss and stopping before value
    /// 16, not in the order they happened. Afterwards all totals are cleared, including any type
    /// outside that range, which is not printed.
    /// </summary>
    public void ShowBattleTexts()
    {
        if (this.BattleTextValueMap.Count > 0)
        {
            for (BattleTextType battleTextType = BattleTextType.HealthLoss; 
                (int)battleTextType < 16; 
                battleTextType++)
            {
                if (this.BattleTextValueMap.TryGetValue((int)battleTextType, out int battleTextValue))
                {
                    var textInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(battleTextType);
                    var msg = textInfo.GetBattleMsg(this.Chr.GetName(), battleTextValue);
                    BattleManager.Instance.AppendBattleDescAfterHit(msg);
                }
            }
            
            this.BattleTextValueMap.Clear();
        }
    }
}

/*
 * Resolves an entity's committed action in one pass when the state is entered. For any action that
 * is not a CommonAction, it plays the attack effects and charges the HP, SP and MP costs. It then
 * walks a copy of the target list: it performs the move on each target and reads back that
 * target's result, which sends it down the dodge, parry/force-resist or plain-hit path, followed
 * by equipment collisions, modifiers, triggers, kill or counter-attack checks and battle text.
 * After every target is handled, knocked-back targets are pushed across the grid, farthest first.
 * Post-attack modifiers are then cleared and a critical shake plays if any target was hit
 * critically. Both branches end by moving the entity's machine to BattleEntityStatePostAct and
 * clearing the manager's IsEntityActing flag.
 */
using System;
using System.Collections.Generic;
using ByTheTale.StateMachine;
using UnityEngine;

/// <summary>
/// Resolves a committed action for every target: costs, dodge/parry/damage, equipment collisions,
/// triggers, counter-attacks, then knockback.
/// </summary>
public class BattleEntityStateAction : State
{
    /// <summary>
    /// Cached in Enter and then read by OnDodge and OnParryOrForceResist, so those helpers only
    /// work after Enter has set these fields.
    /// </summary>
    private BattleEntityView EntityView;
    private BattleEntity Entity;
    /// <summary>
    /// Filled from the move's damage type in Enter and handed to DoDamage in both the plain-hit
    /// path and OnParryOrForceResist. It is only refreshed for non-common actions.
    /// </summary>
    private string InjuryID; // 针对这个攻击动作效果的外伤ID

    /// <summary>
    /// All resolution happens in this single call; nothing is spread over later frames.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        // The machine that owns this state is the entity's view, and the battle entity is read
        // from it.
        EntityView = GetMachine<BattleEntityView>();
        Entity = EntityView.Entity;
        BattleAction action = Entity.CurrentAction;
        
        // Every action type except CommonAction gets full resolution. Only Martial adds the SP and
        // MP costs below, so other types still perform the move and hit their targets.
        if(action.ActionType != BattleActionType.CommonAction)
        {
            // 若为武学动作，需演算动作效果
            MartialMoveInfo move = action.AtkMoveInfo;
            MartialSkillInfo skill = action.AtkMartialInfo;

            // 攻击特效
            AvatarAnimInfo animInfo = action.AtkMartialInfo.GetAnimInfo(move.AnimInfoID);
            // Effects play only when the move has anim info that carries an effect list.
            if(animInfo != null && animInfo.EffectList != null)
                BattleManager.Instance.PlayEffects(EntityView, action, animInfo.EffectList, true);

            // weaponData is kept for the PoZhao branch later, where it applies poison and takes
            // part in collisions. The attacker and weapon names here feed ShowBattleRecord for
            // each target.
            ItemData weaponData;
            string entityName = Entity.Chr.GetName();
            string punchName;
            if(Entity.Chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out weaponData))
            {
                punchName = weaponData.GetName();
            }
            else
            {
                punchName = Singleton<LocalizationManager>.Instance.GetText(ConstText.PunchName);
            }

            MoveDamageTypeInfo moveDamageInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetMoveDamageTypeInfo(Entity.CurrentAction.AtkMoveInfo.DamageType);
            InjuryID = moveDamageInfo.InjuryID;

            // CurHPCost is a percent of current HP; e.g. 30 with 200 HP costs 60 HP.
            int curHPCost = move.GetProperty(MartialMoveProperty.CurHPCost);
            // Zero or negative costs skip the HP charge. The cast truncates the amount; for
            // example, a cost of 10 with 95 HP gives 9.5, which becomes 9.
            if(curHPCost > 0)
            {
                curHPCost = (int)(curHPCost * 0.01f * Entity.Chr.GetCurrentValue(CharacterPropertyType.HP));
                Entity.ReduceHP(curHPCost, true, true);
            }

            // 扣除该次动作是否耗费体力
            if(action.ActionType == BattleActionType.Martial)
            {
                MartialMoveInfo curMove = Entity.CurrentAction.AtkMoveInfo;
                // For example, 50 SP with a cost of 20 leaves 30, and 10 SP with a cost of 20
                // stays at 10. A cost of -1 passes the check whenever SP is not negative, so SP
                // drops to 0.
                int toSPCost = curMove.GetProperty(MartialMoveProperty.SPCost);

                // SP is spent only when enough remains; a cost of -1 drains all SP, and a
                // shortfall charges nothing.
                if(Entity.SP >= toSPCost)
                {
                    if(toSPCost != -1)
                        Entity.SP -= toSPCost;
                    else
                        Entity.SP = 0;
                }

                // The MP cost comes from GetFinalMPCost using the skill ID and the move. It is
                // charged whether or not the SP cost was paid; only a positive result reduces MP.
                int toMPCost = Entity.GetFinalMPCost(skill.ID, curMove);
                if(toMPCost > 0)
                {
                    Entity.ReduceMP(toMPCost, false, false);
                }
            } // 扣除该次动作是否耗费体力 完毕

            // 遍历Target List
            bool playCritical = false;
            // The list comes from a pool and goes back when the using block ends, so no reference
            // to it may outlive the block.
            List<BattleEntity> copyTargetList;
            // Targets are copied because resolving hits can change action.Targets, and the copy is
            // later trimmed for knockback.
            using(ListPool<BattleEntity>.Block(out copyTargetList))
            {
                copyTargetList.AddRange(action.Targets);
                foreach(BattleEntity targetEntity in copyTargetList)
                {
                    // Perform动作
                    move.Perform(Entity, targetEntity);
                    BattleEntityView targetEntityView = BattleManager.Instance.GetEntityViewByID(targetEntity.ID);
                    // The target's hurt stun lasts as long as the attacker's recovery.
                    targetEntityView.TakeHitDuration = EntityView.RecoveryDuration; // 该次表演结束，受击者开始受击硬直
                    // The flag marks the target's hurt stun as still pending; it is reset for each
                    // target hit by this action.
                    targetEntityView.TakeHitEnded = false;

                    // 解析ActionResult
                    string defenderName = targetEntity.Chr.GetName();
                    ItemData defenderWeaponData;
                    string defenderNameOfMove;
                    // Slot 0 is read here as the defender's weapon, while the attacker uses
                    // ItemType.Weapon.
                    if(targetEntity.Chr.TryGetEquipItem(0, out defenderWeaponData))
                    {
                        defenderNameOfMove = defenderWeaponData.GetName();
                    }
                    else
                    {
                        defenderNameOfMove = Singleton<LocalizationManager>.Instance.GetText(ConstText.PunchName);
                    }

                    // Results are stored per target ID, so each target in the loop reads its own
                    // outcome.
                    BattleActionResultData actionResultData = Entity.GetResultData(targetEntity.ID);
                    // Dodge takes precedence over parry and force resist; only a plain hit applies
                    // damage, heal and hurt state.
                    if(actionResultData.Result.CheckFlag(BattleActionResult.Dodge))
                    {
                        OnDodge(targetEntity);
                    }
                    else if(actionResultData.Result.CheckFlag(BattleActionResult.Parry) || actionResultData.Result.CheckFlag(BattleActionResult.ForceResist))
                    {
                        OnParryOrForceResist(targetEntity, actionResultData);
                    }
                    else
                    {
                        // 计算攻击伤害
                        if(actionResultData.MoveDamage > 0)
                        {
                            // Damage goes through DoDamage along with the injury ID taken from the
                            // move's damage type.
                            SingletonMonoBehaviour<MartialSkillModel>.Instance.DoDamage(Entity, targetEntity, actionResultData, InjuryID);
                        }
                        else
                        {
                            // With no damage, the move's HitDesc text is logged if one exists, and
                            // any heal is applied. Healing only happens in this no-damage branch.
                            string descID = skill.GetMovesText(move.ID, "HitDesc");
                            if(!string.IsNullOrEmpty(descID))
                            {
                                // 写入战斗日志
                                BattleManager.Instance.AppendBattleDesc(descID);
                            }

                            if(actionResultData.HealHP > 0)
                            {
                                targetEntity.RestoreHP(actionResultData.HealHP, false, true);
                            }
                        }

                        // A hurt reaction needs a bad effect on the target, and self-targeted
                        // moves never get one.
                        if(actionResultData.IsBadEffect)
                        {
                            if(targetEntity.ID != Entity.ID) // 攻击别人时才需要被击动作
                            {
                                // The knockback offset has a minimum; for example, a move value of
                                // 5 becomes 20, while 35 stays 35.
                                targetEntityView.CurHurtType = move.GetProperty(MartialMoveProperty.BodyHurtAnimType);
                                // Knockback offset is at least 20 even when the move sets a
                                // smaller value.
                                targetEntityView.KnockbackOffset = Mathf.Max(move.GetProperty(MartialMoveProperty.KnockbackOffset), 20);

                                targetEntity.TurnFaceTo(Entity.GridPos);
                                targetEntityView.ShowHitEffect = !Entity.CurrentAction.AtkMoveInfo.HideHitEffect;

                                // A falling entity or one already switching state keeps its state
                                // instead of playing hurt.
                                if(!targetEntityView.IsCurrentState<BattleEntityStateFall>() && !targetEntityView.IsChangingState())
                                {
                                    // The hurt state starts after hurt type, offset, facing and
                                    // hit-effect visibility are set, so it can read them.
                                    targetEntityView.ChangeState<BattleEntityStateHurt>();
                                }
                            }
                        }
                    }

                    // 标记普通招式和奇门招式攻击击中效果造成的伤势
                    if(move.CheckEffectType(MoveEffectType.Common) || move.CheckEffectType(MoveEffectType.Special))
                    {
                        // Only Common or Special effect moves overwrite LastTrauma and
                        // LastInternalInjury. The damage values are truncated to int, and every
                        // such hit replaces the previous values.
                        targetEntity.LastTrauma = (int)actionResultData.PhysicalDamage;
                        targetEntity.LastInternalInjury = (int)actionResultData.ForceDamage;
                    }

                    // 中招后，武侠可能附带发动中毒技，用来判断是中毒反杀还是反杀用毒
                    MartialSkillTypeInfo skillType = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(move.SkillType);
                    // Poison and equipment collisions run only for attack-type skills whose result
                    // carries the PoZhao flag.
                    if(skillType.IsAttackType)
                    {
                        // On PoZhao both sides may apply weapon poison and both items are tested
                        // for breaking; the defender's item poisons back only for skill type 3.
                        if(actionResultData.Result.CheckFlag(BattleActionResult.PoZhao))
                        {
                            ItemData defWeaponData;
                            targetEntity.Chr.TryGetEquipItem(3, out defWeaponData); // 防御者的饰品
                            // The attacker's item poisons the target first, then is tested against
                            // the defender's item; a break is recorded under the item's owner.
                            if(weaponData != null)
                            {
                                weaponData.HitWithPoison(Entity, targetEntity, true);
                                if(weaponData.OnCollision(defWeaponData))
                                {
                                    BattleManager.Instance.RecordBrokentEquipment(Entity, weaponData);
                                }
                            }
                            // The defender's item is still tested when the attacker has no weapon,
                            // because weaponData is passed to OnCollision as it is.
                            if(defWeaponData!=null)
                            {
                                if(move.SkillType == 3)
                                {
                                    defWeaponData.HitWithPoison(targetEntity, Entity, false);
                                }
                                if(defWeaponData.OnCollision(weaponData))
                                {
                                    BattleManager.Instance.RecordBrokentEquipment(targetEntity, defWeaponData);
                                }
                            }
                        }
                    }

                    // 对被打中的Entity产生影响
                    move.AddModifier(Entity, targetEntity, actionResultData);
                    move.TakeEffect(Entity, targetEntity, actionResultData, AttackEffectTriggerType.OnMoveCastOver);

                    // 触发 [角色 的 武功/武技 造成伤害后]
                    Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    context.SetObjectArg(ContextArgType.TriggerBattleEntity, Entity);
                    context.SetObjectArg(ContextArgType.CasterBattleEntity, Entity);
                    context.SetObjectArg(ContextArgType.TargetBattleEntity, targetEntity);
                    context.SetObjectArg(ContextArgType.BattleActionResult, actionResultData);
                    // Damage triggers and the HP status line run only when the move did damage.
                    if (actionResultData.MoveDamage > 0)
                    {
                        context.SetObjectArg(ContextArgType.TriggerMartial, Entity.CurrentAction.AtkMartialData);
                        // The same event fires twice: once through the global TriggerModel and
                        // once on the move itself.
                        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.GenericEntitySpecificMovesDamage, context);
                        Entity.CurrentAction.AtkMoveInfo.TriggerEvent("GenericEntitySpecificMovesDamage", context);
                        context.RemoveObjectArg(ContextArgType.TriggerMartial);

                        // The status line uses the target's HP after damage has been applied
                        // above.
                        float mCurrHP = targetEntity.Chr.GetStat(CharacterPropertyType.HP).CurrentValueNormalized;
                        // Normalized HP becomes a 0-100 percent; e.g. 0.374 gives 37.
                        int hpCam = (int)(mCurrHP * 100);
                        int desId = SingletonMonoBehaviour<BattleModel>.Instance.GetDamageStatusDesc(hpCam);
                        BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.GetText(desId));
                    }
                    // Attack effects fire for every target. Defence AfterPerform effects fire only
                    // when the move counts as a damage move.
                    Entity.TriggerAttackEffect(targetEntity, context, AttackEffectTriggerType.OnMoveCastOver, CombatEffectTriggerFlag.None);
                    if (Entity.CurrentAction.AtkMoveInfo.IsDamageMove())
                    {
                        targetEntity.TriggerDefenceEffect(Entity, DefenceEffectTriggerType.AfterPerform, CombatEffectTriggerFlag.None);
                    }

                    // 判断是否是敌人
                    if(targetEntity.Team != Entity.Team)
                    {
                        // 判断是否有死亡
                        if(!targetEntity.IsAlive)
                        {
                            // Kill triggers fire only for enemy targets that are no longer alive
                            // after this hit; living enemies instead get a chance to counter.
                            context.SetObjectArg(ContextArgType.TriggerMartial, Entity.CurrentAction.AtkMartialData);
                            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.GenericEntitySpecificMovesKill, context);
                            Entity.CurrentAction.AtkMoveInfo.TriggerEvent("GenericEntitySpecificMovesKill", context);
                            context.RemoveObjectArg(ContextArgType.TriggerMartial);
                        }
                        else
                        {
                            // 触发 [反击]
                            if(actionResultData.MoveDamage > 0)
                            {
                                // A counter needs damage, permission from AllowCounterAttack, and
                                // a random roll. A chance at or below 0 never triggers one.
                                if(targetEntity.AllowCounterAttack(Entity, false))
                                {
                                    float prob = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.CounterAttack) * 0.01f;
                                    int backStab = actionResultData.BackStabLevel;
                                    // Each backstab level lowers the chance by 6 points; e.g. 30
                                    // CounterAttack with level 2 gives 0.18.
                                    prob -= backStab * 0.06f;
                                    if(UnityEngine.Random.value < prob)
                                    {
                                        // The counter-attack runs inside the loop, before the
                                        // remaining targets are resolved.
                                        targetEntity.CounterAttack(Entity, 1f);
                                    }
                                }
                            }
                        }
                    }

                    // 释放Context
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

                    // 显示各角色的战斗文字
                    targetEntity.ShowBattleTexts();
                    // Texts are flushed after each target, so queued texts appear per hit rather
                    // than all at once at the end.
                    Entity.ShowBattleTexts();
                    // Other entities also show queued texts, since effects may have reached them.
                    foreach(var other in BattleManager.Instance.mEntities)
                    {
                        if(other.Key == Entity.ID || other.Key == targetEntity.ID)
                            continue;
                        other.Value.ShowBattleTexts();
                    }

                    // 显示打击部位
                    string partDesc = Singleton<LocalizationManager>.Instance.GetText(actionResultData.AttackBodyPart.TextID);
                    // The record pairs the attacker and defender names with their weapon-or-punch
                    // names and the body part that was struck.
                    BattleManager.Instance.ShowBattleRecord(entityName, defenderName, punchName, defenderNameOfMove, partDesc);

                    // Any single critical target is enough; the shake plays once after the loop,
                    // not once per target.
                    if(actionResultData.Result.CheckFlag(BattleActionResult.Critical))
                        playCritical = true;
                }

                // 处理击退
                for(int i = copyTargetList.Count - 1; i >= 0; --i)
                {
                    // The loop runs backwards so that RemoveAt does not shift entries that have
                    // not been checked yet; targets with no knockback drop out.
                    if(copyTargetList[i].RepelledCount == 0)
                    {
                        copyTargetList.RemoveAt(i);
                    }
                }

                // The comparer negates the comparison to sort by descending distance; for example,
                // targets at distances 1 and 3 end up with the one at 3 first.
                if(copyTargetList.Count > 1)
                {
                    // Farthest targets are pushed first so they clear cells for nearer ones behind
                    // them.
                    copyTargetList.Sort((entity1, entity2) =>
                    {
                        int distance1 = BattleGrid.GetAxialLength(Entity.GridPos, entity1.GridPos);
                        int distance2 = BattleGrid.GetAxialLength(Entity.GridPos, entity2.GridPos);
                        return -distance1.CompareTo(distance2);
                    });
                }

                foreach(BattleEntity repelledEntity in copyTargetList)
                {
                    // Each step moves the target by one cell, up to RepelledCount cells in total.
                    for(int step = 0; step < repelledEntity.RepelledCount; ++step)
                    {
                        List<int> directions;
                        using(ListPool<int>.Block(out directions))
                        {
                            bool moved = false;
                            // The push tries the direction away from the attacker, then the
                            // neighbouring directions; if none is free the remaining steps are
                            // dropped.
                            BattleGridDirection direction = BattleManager.Instance.mGrid.GetRelativeDirection(Entity.GridPos, repelledEntity.GridPos);
                            // The away direction comes first, and GetAdjacentDirection appends its
                            // neighbours; the first cell that exists and is available is the one
                            // used.
                            directions.Add((int)direction);
                            BattleGrid.GetAdjacentDirection((int)direction, directions);
                            foreach(int dir in directions)
                            {
                                Vector2Int offset = BattleManager.Instance.mGrid.GetDirectionAxialOffset(dir);
                                Vector2Int targetPos = repelledEntity.GridPos + offset;
                                BattleGridCell cell;
                                if(BattleManager.Instance.mGrid.TryGetCell(targetPos, out cell) && cell.IsAvailable())
                                {
                                    moved = true;
                                    // After several steps, KnockbackCellID holds the last cell the
                                    // target moved into.
                                    repelledEntity.KnockbackCellID = cell.ID;
                                    repelledEntity.MoveTo(cell, false);
                                    break;
                                }
                            }
                            if(!moved)
                            {
                                // A blocked step ends this target's knockback; steps that follow
                                // are not tried.
                                break;
                            }
                        }
                    }
                    // Reset so the same knockback is not applied again by a later action.
                    repelledEntity.RepelledCount = 0;
                }
            }

            // 攻击结束刷掉PropertyRecorder内缓存起来的数据
            if(action.AtkMoveInfo.IsDamageMove())
            {
                // Post-attack modifiers are removed only after damage moves, once all targets and
                // knockback are done.
                Entity.Chr.RemoveModifierAfterAttack();
            }

            if(playCritical)
            {
                // 震动
                BattleManager.Instance.Shake();
                // The critical text shows beside the attacker, not beside the targets.
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", Entity.ID, Singleton<LocalizationManager>.Instance.GetText(ConstText.CriticalFloatingText));
            }
        }
        else
        {
            // Common actions skip all resolution and only flush texts and show the record with no
            // arguments.
            Entity.ShowBattleTexts();

            BattleManager.Instance.ShowBattleRecord();
        }

        // 使用者Action跳转
        machine.ChangeState<BattleEntityStatePostAct>();

        // Cleared after the state change so the manager does not start another action earlier.
        BattleManager.Instance.IsEntityActing = false;
    }

    /// <summary>
    /// Shows parry/resist text, applies any damage, tests the weapon against the defender's weapon
    /// (parry) or equipment (resist), then plays parry.
    /// </summary>
    private void OnParryOrForceResist(BattleEntity targetEntity, BattleActionResultData resultData)
    {
        // Looks up the target's view to set its parry reaction, and reads skill and move from the
        // attacker's current action.
        BattleEntityView targetEntityView = BattleManager.Instance.GetEntityViewByID(targetEntity.ID);
        MartialSkillInfo skillInfo = Entity.CurrentAction.AtkMartialInfo;
        MartialMoveInfo moveInfo = Entity.CurrentAction.AtkMoveInfo;

        // A result can carry both flags, in which case both floating texts appear.
        if(resultData.Result.CheckFlag(BattleActionResult.Parry))
        {
            var parryFlowerText = Singleton<LocalizationManager>.Instance.GetText(SingletonMonoBehaviour<BattleModel>.Instance.mGameData.ParryTextID);
            EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", targetEntity.ID, parryFlowerText);
        }
        if(resultData.Result.CheckFlag(BattleActionResult.ForceResist))
        {
            var forceResistFlowerText = Singleton<LocalizationManager>.Instance.GetText(SingletonMonoBehaviour<BattleModel>.Instance.mGameData.ForceResistTextID);
            EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", targetEntity.ID, forceResistFlowerText);
        }

        // Unlike a dodge, a parry or force resist still applies any damage the result carries.
        if(resultData.MoveDamage > 0)
        {
            SingletonMonoBehaviour<MartialSkillModel>.Instance.DoDamage(Entity, targetEntity, resultData, InjuryID);
        }
        else
        {
            string descID = skillInfo.GetMovesText(moveInfo.ID, "HitDesc");
            if(!string.IsNullOrEmpty(descID))
            {
                // 写入战斗日志
                BattleManager.Instance.AppendBattleDesc(descID);
            }
        }

        // 判断武功技类型
        MartialSkillTypeInfo skillType = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(Entity.CurrentAction.AtkMoveInfo.SkillType);
        // Parry tests the weapons against each other; ForceResist tests the attacker's weapon
        // against the defender's equipment. If both flags are set, only the parry branch runs.
        if(skillType.IsAttackType)
        {
            ItemData weaponData;
            // The attacker's weapon is fetched again here rather than shared with Enter, and may
            // be absent.
            Entity.Chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out weaponData);
            if(resultData.Result.CheckFlag(BattleActionResult.Parry))
            {
                ItemData defWeaponData;
                targetEntity.Chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out defWeaponData); // 防御者的武器

                // Each side's item is tested against the other's, even when the other item is
                // missing; a break is recorded under the item's owner.
                if(weaponData != null)
                {
                    if(weaponData.OnCollision(defWeaponData))
                    {
                        BattleManager.Instance.RecordBrokentEquipment(Entity, weaponData);
                    }
                }

                if(defWeaponData != null)
                {
                    if(defWeaponData.OnCollision(weaponData))
                    {
                        BattleManager.Instance.RecordBrokentEquipment(targetEntity, defWeaponData);
                    }
                }
            }
            else if(resultData.Result.CheckFlag(BattleActionResult.ForceResist))
            {
                ItemData defEquipData;
                targetEntity.Chr.TryGetEquipItem((int)ItemType.Equipment, out defEquipData); // 防御者的饰品

                // Same pairing as the parry branch, but against the defender's equipment item.
                if(weaponData != null)
                {
                    if(weaponData.OnCollision(defEquipData))
                    {
                        BattleManager.Instance.RecordBrokentEquipment(Entity, weaponData);
                    }
                }

                if(defEquipData != null)
                {
                    if(defEquipData.OnCollision(weaponData))
                    {
                        BattleManager.Instance.RecordBrokentEquipment(targetEntity, defEquipData);
                    }
                }
            }
        }

        // Targeting oneself gets no reaction, the same rule as the hurt path in Enter.
        if(targetEntity.ID != Entity.ID) // 攻击别人时才需要被击动作
        {
            int animInfoID = moveInfo.GetAnimInfoID();
            AvatarAnimInfo animInfo = skillInfo.GetAnimInfo(animInfoID);

            targetEntityView.CurHurtType = moveInfo.GetProperty(MartialMoveProperty.BodyHurtAnimType);
            // The same minimum knockback offset of 20 applies as in the hurt path.
            targetEntityView.KnockbackOffset = Mathf.Max(moveInfo.GetProperty(MartialMoveProperty.KnockbackOffset), 20);

            targetEntity.TurnFaceTo(Entity.GridPos);
            targetEntityView.ShowHitEffect = !Entity.CurrentAction.AtkMoveInfo.HideHitEffect;

            if(!targetEntityView.IsCurrentState<BattleEntityStateFall>() && !targetEntityView.IsChangingState())
            {
                // The parry state starts only when the target is not falling and not already
                // switching state.
                targetEntityView.ChangeState<BattleEntityStateParry>();
            }
        }
    }

    /// <summary>
    /// Logs a dodge line, shows the dodge floating text on the target, and plays its dodge state;
    /// no damage, hurt type or knockback is set here.
    /// </summary>
    private void OnDodge(BattleEntity targetEntity)
    {
        BattleEntityView targetEntityView = BattleManager.Instance.GetEntityViewByID(targetEntity.ID);
        MartialSkillInfo skillInfo = Entity.CurrentAction.AtkMartialInfo;
        MartialMoveInfo moveInfo = Entity.CurrentAction.AtkMoveInfo;

        // The description falls back from the move's MissDesc to the defender's dodge CastDesc to
        // the default dodge message.
        MartialSkillData targetSkillData = targetEntity.Chr.GetMartialSkillByType((int)MartialSkillType.Dodge, true);
        // Looks up the defender's dodge skill info so its CastDesc can be used as the second
        // fallback.
        MartialSkillInfo targetSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(targetSkillData.ID);
        // 描述可能为
        // 1.武功本身Move的Miss
        // 2.对方的功能技CastDesc
        // 3.默认的MissDesc from Battle GameData
        string descID = skillInfo.GetMovesText(moveInfo.ID, "MissDesc");
        if(string.IsNullOrEmpty(descID))
        {
            // The move ID is picked at random, so the fallback text can differ from one dodge to
            // the next.
            descID = targetSkillInfo.GetMovesText(targetSkillData.GetRandomNormalMoveID((int)MartialSkillType.Dodge), "CastDesc");
            if(string.IsNullOrEmpty(descID))
            {
                descID = SingletonMonoBehaviour<BattleModel>.Instance.GetDodgeMsg();
            }
        }
        // A line is always appended, because the last fallback comes from BattleModel.
        BattleManager.Instance.AppendBattleDesc(descID);

        string dodgeFloatText = Singleton<LocalizationManager>.Instance.GetText(SingletonMonoBehaviour<BattleModel>.Instance.mGameData.DodgeTextID);
        EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", targetEntity.ID, dodgeFloatText);

        if(targetEntity.ID != Entity.ID) // 攻击别人时才需要被击动作
        {
            int animInfoID = moveInfo.GetAnimInfoID();
            AvatarAnimInfo animInfo = skillInfo.GetAnimInfo(animInfoID);

            // The target turns toward the attacker even when its state cannot change.
            targetEntity.TurnFaceTo(Entity.GridPos);

            if(!targetEntityView.IsCurrentState<BattleEntityStateFall>() && !targetEntityView.IsChangingState())
            {
                // As with the other reactions, a falling entity or one already switching state
                // keeps its current state.
                targetEntityView.ChangeState<BattleEntityStateDodge>();
            }
        }
    }

    /// <summary>
    /// Execute adds nothing beyond the base; all of this state's work happens in Enter.
    /// </summary>
    public override void Execute()
    {
        base.Execute();
    }
}

/*
 * Runs after an attack move lands. Over RecoveryDuration it lerps the unit from where it stands to
 * the move's cast offset, or keeps it in place for a common action. When the time is up, a weapon
 * change sends the unit back to move or action command. Any other action ends the targets'
 * take-hit, fires end-of-move triggers and cooldowns, drops dead targets and decides the next
 * move: multi-move children first, then combo repeats, then chase strikes from
 * AdditionalAttackCountMap, then a random normal chase. A chosen move loops back through PreAct or
 * the be-counter-attack state on the same BattleAction; with no move, a unit that does not fall
 * goes to Idle, Leave or the be-counter-attack state.
 */
using UnityEngine;
using System.Collections.Generic;
using ByTheTale.StateMachine;

/// <summary>
/// Recovery after an attack move: moves the unit by the move's cast offset, fires end-of-move
/// effects, then picks a multi-move step, combo, chase or the end of the action.
/// </summary>
public class BattleEntityStatePostAct : State
{
    /// <summary>
    /// Cached in Enter from the machine that owns this state.
    /// </summary>
    private BattleEntityView EntityView;
    private BattleEntity Entity;

    /// <summary>
    /// Reset to 0 in Enter and advanced by deltaTime each frame; it drives both the lerp and the
    /// end check.
    /// </summary>
    private float ElapsedTime;

    /// <summary>
    /// Ends of the recovery lerp; they are equal for a common action, so the unit does not move.
    /// </summary>
    private Vector3 StartPos;
    private Vector3 EndPos;

    /// <summary>
    /// Assigned in Enter only for actions that are not common actions; the next-move lookup and the
    /// chase choices read them later.
    /// </summary>
    private MartialSkillInfo martialInfo;
    private MartialMoveInfo movesInfo;

    public override void Enter()
    {
        base.Enter();

        EntityView = GetMachine<BattleEntityView>();
        Entity = EntityView.Entity;

        // 记录起始位置
        StartPos = EntityView.transform.localPosition;

        // 如果是普攻直接回原位，否则靠技能数据调整
        if (Entity.CurrentAction.ActionType == BattleActionType.CommonAction)
        {
            // 普通攻击
            EndPos = StartPos;
        }
        else
        {
            // martialInfo is where the next move ID is looked up; movesInfo is the move just
            // played, and its SkillType picks chase moves.
            martialInfo = Entity.CurrentAction.AtkMartialInfo;
            movesInfo = Entity.CurrentAction.AtkMoveInfo;

            int animInfoID = movesInfo.GetAnimInfoID();

            // CastOffset is in hundredths of a unit; here a Left-facing unit is moved to -x, the
            // opposite of the knock-back rule.
            float castOffset = movesInfo.GetProperty(MartialMoveProperty.CastOffset) * 0.01f;
            // With a CastOffset of 30, castOffset is 0.3, so a unit facing Right ends 0.3 units
            // along +x and one facing Left ends at -0.3.
            Vector3 offsetVec = new Vector3(castOffset, 0, 0);
            if (Entity.Forward == EntityForward.Left)
            {
                offsetVec *= -1;
            }
            EndPos = StartPos + offsetVec;
        }

        ElapsedTime = 0;
    }

    public override void Execute()
    {
        base.Execute();

        // Update elapsed time
        ElapsedTime += Time.deltaTime;

        // Move entity to target
        if (EntityView.RecoveryDuration > 0)
        {
            // With zero recovery time the lerp is skipped, and the end check below runs on the
            // first frame.
            float factor = ElapsedTime / EntityView.RecoveryDuration;
            // Vector3.Lerp clamps factor to 1; with RecoveryDuration 0.5, the unit is halfway
            // after 0.25 s and rests on EndPos from 0.5 s on.
            EntityView.transform.localPosition = Vector3.Lerp(StartPos, EndPos, factor);
        }

        // If move ended
        if (ElapsedTime >= EntityView.RecoveryDuration)
        {
            // This is the same object as Entity.CurrentAction, so target, combo and chase changes
            // made below carry into the next move.
            BattleAction action = Entity.CurrentAction;
            if (action.ActionType == BattleActionType.CommonAction &&
                action.CommonAction.Type == CommonBattleActionType.ChangeWeapon)
            {
                // 武器变换后也是可以选择移动的
                EntityView.PlayAtkMartialAnim(AvatarAnimType.Idle);
                // Changing weapon does not end the turn; the unit goes back to choosing a move, or
                // an action if it cannot move or has already moved.
                Entity.SetCurrentAction(false);

                // The move command is skipped when moving is blocked or the move is already
                // confirmed.
                if (Entity.Chr.IsStateEffective(ModifierState.CannotMove) ||
                    Entity.ConfirmMoved)
                {
                    BattleManager.Instance.ChangeState<BattleStateCommandAction>();
                    machine.ChangeState<BattleEntityStateCommandAction>();
                }
                else
                {
                    // The move scope is shown before both machines switch to the move command.
                    BattleManager.Instance.ShowMoveScope(Entity.ID, true);
                    BattleManager.Instance.ChangeState<BattleStateCommandMove>();
                    machine.ChangeState<BattleEntityStateCommandMove>();
                }
            }
            else
            {
                // 如果当前行动是主动动作，则触发连击
                if (action.ActionType != BattleActionType.CommonAction)
                {
                    // Ends the take-hit of every target so their hurt, dodge or parry states can
                    // finish.
                    foreach (BattleEntity target in action.Targets)
                    {
                        // A target without a view is skipped; the others get the flag that lets
                        // their take-hit state finish.
                        BattleEntityView targetView = BattleManager.Instance.GetEntityViewByID(target.ID);
                        if (targetView != null)
                        {
                            targetView.TakeHitEnded = true;
                        }
                    }

                    // One pooled context serves every end-of-move call below and is recycled only
                    // after the last of them.
                    Context context = ContextModel.Instance.GetContext();
                    context.SetObjectArg(ContextArgType.TriggerBattleEntity, Entity);
                    context.SetObjectArg(ContextArgType.CasterBattleEntity, Entity);
                    context.SetObjectArg(ContextArgType.TriggerMartial, Entity.CurrentAction.AtkMartialData);
                    if (action.ActionType == BattleActionType.Martial)
                    {
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.GenericEntitySpecificMovesCasted,
                            context);

                        // The move's own handlers get the same event by name, after the generic
                        // trigger has fired.
                        Entity.CurrentAction.AtkMoveInfo.TriggerEvent("GenericEntitySpecificMovesCasted", context);
                    }

                    // End-of-move effects run in this order: the entity's attack effects, then the
                    // move's TakeEffect, then its modifiers.
                    Entity.TriggerAttackEffect(null, context, AttackEffectTriggerType.OnMoveOver,
                        CombatEffectTriggerFlag.None);
                    Entity.CurrentAction.AtkMoveInfo.TakeEffect(Entity, null, null,
                        AttackEffectTriggerType.OnMoveOver);
                    Entity.CurrentAction.AtkMoveInfo.ApplyModifiers(Entity, null, AttackEffectTriggerType.OnMoveOver,
                        context);
                    // Cooldowns start only after all end-of-move effects have fired.
                    Entity.ApplyEffectsCooldown();
                    ContextModel.Instance.Recycle(context);
                }

                // 判断是否可以连击
                if (action.ComboCount > 0)
                {
                    // Set again on every pass while ComboCount is above 0; once the count reaches
                    // 0 the flag stays set until the combo branch below clears it.
                    action.IsComboEffecting = true;
                }

                // 判断是否可以追击
                if (action.AdditionalAttackCountMap.Count > 0)
                {
                    // Like the combo flag, this stays set after the map empties, until the chase
                    // branch below clears it.
                    action.IsChaseEffecting = true;
                }

                // 如果当前目标死亡，则从列表中移除
                for (int i = action.Targets.Count - 1; i >= 0; i--)
                {
                    // The walk goes from the end so RemoveAt does not shift entries that are still
                    // to be checked.
                    if (!action.Targets[i].IsAlive)
                    {
                        action.Targets.RemoveAt(i);
                    }
                }

                // -1 means no further move; it changes only if one of the branches below picks a
                // move.
                int nextMove = -1;
                // 死亡后不再继续攻击
                if (Entity.IsAlive &&
                    (action.ActionType == BattleActionType.Attack || action.ActionType == BattleActionType.Martial) &&
                    action.Targets.Count > 0)
                {
                    MartialSkillData martialData = action.AtkMartialData;
                    // Child moves come first; MultiMoveIndex is moved forward as each child is
                    // taken, and the multi-move is reset once the list runs out.
                    if (action.MultiMove)
                    {
                        MartialMoveInfo parentMoveInfo = action.AtkMartialInfo.GetMoveInfo(action.ParentMoveID);
                        // A missing parent move or child list counts the same as running out of
                        // children.
                        if (parentMoveInfo?.ChildMoveList != null && parentMoveInfo.ChildMoveList.Count > action.MultiMoveIndex)
                        {
                            // With three children, successive passes take indices 0, 1 and 2, and
                            // the pass that finds index 3 resets the multi-move and leaves
                            // nextMove at -1.
                            nextMove = parentMoveInfo.ChildMoveList[action.MultiMoveIndex++].ID;
                        }
                        else
                        {
                            // Multi-move children are taken even under Stop, because the stun
                            // check sits only on the other branch.
                            action.MultiMove = false;
                            action.MultiMoveIndex = 0;
                        }
                    }
                    // 判断眩晕
                    else if (!Entity.Chr.IsStateEffective(ModifierState.Stop))
                    {
                        // A running combo blocks chase strikes and normal chase until ComboCount
                        // reaches 0.
                        if (action.IsComboEffecting)
                        {
                            // Under CannotCombo the pass picks no move but keeps both flags, so
                            // the chain ends with the combo still marked.
                            if (!Entity.Chr.IsStateEffective(ModifierState.CannotCombo))
                            {
                                if (action.ComboCount > 0)
                                {
                                    // A combo repeats the move just played.
                                    nextMove = action.AtkMoveInfo.ID;
                                    action.ComboCount--;
                                    EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", Entity.ID, "<color=#00ffff>连击</color>");
                                }
                                else
                                {
                                    // Each pass that finds ComboCount above 0 repeats the move and
                                    // lowers the count; the pass that finds it at 0 clears both
                                    // flags, leaving nextMove at -1, so no chase follows in that
                                    // pass.
                                    action.IsComboEffecting = false;
                                    action.IsChaseEffecting = false;
                                }
                            }
                        }
                        else if (!Entity.Chr.IsStateEffective(ModifierState.NoAdditionalAttack))
                        {
                            if (action.IsChaseEffecting)
                            {
                                // The flag can still be set from an earlier pass after the map has
                                // emptied; that pass clears both flags and falls through to the
                                // normal chase check.
                                if (action.AdditionalAttackCountMap.Count == 0)
                                {
                                    action.IsComboEffecting = false;
                                    action.IsChaseEffecting = false;
                                }
                                else
                                {
                                    // Chase targets come from the map keys; each count drops by
                                    // one, and a key is removed when its count reaches 1 or less.
                                    action.Targets.Clear();
                                    // Keys are gathered first and changed in a second loop, so the
                                    // map is not modified while the first loop enumerates it.
                                    using (ListPool<int>.Block(out var removeID))
                                    {
                                        foreach (KeyValuePair<int, int> pair in action.AdditionalAttackCountMap)
                                        {
                                            // A dead target's key is still counted down, even
                                            // though it is not added to Targets.
                                            removeID.Add(pair.Key);
                                            BattleEntity target = BattleManager.Instance.GetEntityByID(pair.Key);
                                            if(target != null && target.IsAlive)
                                            {
                                                action.Targets.Add(target);
                                            }
                                        }

                                        foreach (int id in removeID)
                                        {
                                            int count;
                                            action.AdditionalAttackCountMap.TryGetValue(id, out count);
                                            if (count <= 1)
                                            {
                                                action.AdditionalAttackCountMap.Remove(id);
                                            }
                                            else
                                            {
                                                // A count of 2 yields two chase strikes: the first
                                                // pass lowers it to 1, and the second removes the
                                                // key.
                                                action.AdditionalAttackCountMap[id] = count - 1;
                                            }
                                        }
                                    }
                                    // If every chase target is dead, nextMove stays -1; the flag
                                    // is still set, so the normal chase below is skipped and the
                                    // chain ends.
                                    if (action.Targets.Count > 0)
                                    {
                                        // The chase move is a random normal move of the same skill
                                        // type as the move just played.
                                        nextMove = martialData.GetRandomNormalMoveID(movesInfo.SkillType);
                                        // The chase strike is a normal attack, so on the next pass
                                        // the normal chase check goes by the Attack rules.
                                        action.ActionType = BattleActionType.Attack;
                                        EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", Entity.ID, "<color=#00ffff>追击</color>");
                                    }
                                }
                            }

                            // 判断普问
                            if (!action.IsChaseEffecting && action.Targets.Count == 1 && Entity.NormalChaseCount < 5)
                            {
                                // Normal chase needs exactly one target, no chase strike in
                                // progress and fewer than 5 normal chases so far.
                                if (Entity.CurrentAction.ActionType == BattleActionType.Attack)
                                {
                                    MartialSkillTypeInfo moveTypeInfo =
                                        SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(
                                            movesInfo.SkillType);
                                    // A ChaseFactor of 0 or less turns off normal chase for this
                                    // skill type, whatever the dodge gap.
                                    if (moveTypeInfo.ChaseFactor > 0)
                                    {
                                        int casterDodge = Entity.Chr.GetCurrentValue(CharacterPropertyType
                                            .DodgeAttainment);
                                        int targetDodge = Entity.CurrentAction.Targets[0].Chr.GetCurrentValue(
                                            CharacterPropertyType.DodgeAttainment);

                                        // Each point of dodge over the target, up to 100, adds
                                        // 0.0008 chance; e.g. 60 points over gives 0.048 on top of
                                        // ChaseFactor.
                                        float attainmentChaseFactor =
                                            UnityEngine.Mathf.Clamp(casterDodge - targetDodge, 0, 100) * 0.0008f;
                                        // With a ChaseFactor of 0.1 and dodge 250 against 100, the
                                        // gap clamps to 100 and adds 0.08, so the strike happens
                                        // when the roll is under 0.18.
                                        if (UnityEngine.Random.value < moveTypeInfo.ChaseFactor + attainmentChaseFactor)
                                        {
                                            Entity.NormalChaseCount += 1;

                                            nextMove = martialData.GetRandomNormalMoveID(movesInfo.SkillType);
                                            EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", Entity.ID,
                                                "<color=#00ffff>追击</color>");
                                        }
                                    }
                                }
                                else if (Entity.CurrentAction.ActionType == BattleActionType.Martial)
                                {
                                    // A martial move can set up a normal chase only if both
                                    // properties are 0 and the target is on the other team.
                                    if (movesInfo.GetProperty(MartialMoveProperty.TargetType) == 0 &&
                                        movesInfo.GetProperty(MartialMoveProperty.CastAreaType) == 0 &&
                                        Entity.Team != action.Targets[0].Team)
                                    {
                                        MartialSkillTypeInfo moveTypeInfo =
                                            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(
                                                movesInfo.SkillType);
                                        if (moveTypeInfo.ChaseFactor > 0)
                                        {
                                            int casterDodge = Entity.Chr.GetCurrentValue(CharacterPropertyType
                                                .DodgeAttainment);
                                            int targetDodge =
                                                Entity.CurrentAction.Targets[0].Chr.GetCurrentValue(
                                                    CharacterPropertyType.DodgeAttainment);

                                            float attainmentChaseFactor =
                                                UnityEngine.Mathf.Clamp(casterDodge - targetDodge, 0, 100) * 0.0008f;
                                            if (UnityEngine.Random.value < moveTypeInfo.ChaseFactor + attainmentChaseFactor)
                                            {
                                                Entity.NormalChaseCount += 1;

                                                // Unlike a chase strike, a normal chase after a
                                                // martial move keeps the action type as Martial.
                                                nextMove = martialData.GetRandomNormalMoveID(movesInfo.SkillType);
                                                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", Entity.ID,
                                                    "<color=#00ffff>追击</color>");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // nextMove -1, or an ID that martialInfo does not have, ends the chain here;
                // martialInfo is null when the action is a common action.
                MartialMoveInfo nextMoveInfo = martialInfo?.GetMoveInfo(nextMove);

                if (nextMoveInfo == null)
                {
                    Entity.HasNextMove = false;
                    action.MultiMove = false;
                    action.MultiMoveIndex = 0;
                    // The normal chase count is reset only when the chain ends, so the limit of 5
                    // counts across a whole chain.
                    Entity.NormalChaseCount = 0;
                    // A falling unit only drops its action here; the fall path takes over its
                    // state.
                    if (!Entity.TryToFallDown())
                    {
                        if (Entity.CurrentAction.ActionType == BattleActionType.CounterAttack)
                        {
                            // A finished counter-attack sends the counter-attacker back to idle
                            // rather than through Leave.
                            machine.ChangeState<BattleEntityStateIdle>();
                        }
                        else
                        {
                            bool flag = false;
                            // The unit waits to be counter-attacked only while at least one
                            // counter-attacker is still alive; otherwise it leaves.
                            if (Entity.BeCounterAttack)
                            {
                                // The first living counter-attacker found is enough to wait for
                                // the counter.
                                foreach (int id in Entity.CounterEntitySet)
                                {
                                    BattleEntity e = BattleManager.Instance.GetEntityByID(id);
                                    if (e.IsAlive)
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                            }

                            if (!flag)
                            {
                                machine.ChangeState<BattleEntityStateLeave>();
                            }
                            else
                            {
                                machine.ChangeState<BattleEntityStateBeCounterAttack>();
                            }
                        }
                    }
                    else
                    {
                        Entity.SetCurrentAction(false);
                    }
                }
                else
                {
                    Entity.HasNextMove = true;
                    // The chosen move replaces AtkMoveInfo on the same action; the targets, combo
                    // count and chase map carry over.
                    action.AtkMoveInfo = nextMoveInfo;
                    if (!Entity.BeCounterAttack)
                    {
                        // PreAct starts the next move at once, unless the unit is waiting to be
                        // counter-attacked.
                        machine.ChangeState<BattleEntityStatePreAct>();
                    }
                    else
                    {
                        machine.ChangeState<BattleEntityStateBeCounterAttack>();
                    }
                }

                // Result data is recycled after the next state is chosen, and every path comes
                // through here.
                BattleManager.Instance.SetTail(EntityView, null);
                foreach (KeyValuePair<int, BattleActionResultData> pair in Entity.ResultMap)
                {
                    BattleManager.Instance.RecycleResultData(pair.Value);
                }

                // The map is cleared after its entries are handed back, so no entry still points
                // at recycled data.
                Entity.ResultMap.Clear();

                // The battle record is shown once this move's results have been handled.
                BattleManager.Instance.ShowBattleRecord();
            }
        }
    }

    /// <summary>
    /// The state cannot be left while the quest message panel is open.
    /// </summary>
    public override bool CanExit => !UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);
}

/*
 * Closes an entity's turn. While the entity is alive, Enter fires turn-end triggers through a
 * pooled Context, then over-time, modifier, item and terrain effects. It then always ticks
 * cooldowns and modifier and terrain durations, clears per-turn flags and hides the turn markers.
 * Execute waits 0.2 s before checking whether the entity falls down, and idles it if not.
 */
using ByTheTale.StateMachine;
using Custom;
using UnityEngine;

public class BattleEntityStateTurnEnd : State
{
    private BattleEntity mEntity;
    private float mDuration;

    public override void Enter()
    {
        base.Enter();
        mDuration = 0f;
        var mEntityView = GetMachine<BattleEntityView>();
        // Resets z to 0, undoing the -0.1 z that BattleEntityStateTurnStart gives the acting
        // entity.
        mEntityView.transform.localPosition = new Vector3(mEntityView.transform.localPosition.x, mEntityView.transform.localPosition.y, 0f);
        
        mEntity = mEntityView.Entity;
        
        if(mEntity.IsAlive)
        {
            // One pooled context serves the generic trigger and every martial trigger. Its
            // TriggerMartialType and TriggerMartial args are overwritten for each equipped type
            // and each slot, and it is recycled once the loop finishes.
            Context context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerBattleEntity, mEntity);
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.GenericEntityTurnEnd, context);

            using (ListPool<int>.Block(out var martialTypeTempList))
            {
                mEntity.Chr.GetEquipedMartialTypeList(martialTypeTempList);
                foreach (var type in martialTypeTempList)
                {
                    context.SetIntArg(ContextArgType.TriggerMartialType, type);
                    if (mEntity.Chr.TryGetEquipedMartial(type, out var martialData))
                    {
                        context.SetObjectArg(ContextArgType.TriggerMartial, martialData);
                        //武功回合结束
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.MartialTurnEnd, context);
                    }
                    if (mEntity.Chr.TryGetEquipedSecondMartial(type, out martialData))
                    {
                        context.SetObjectArg(ContextArgType.TriggerMartial, martialData);
                        //武功回合结束
                        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SecondMartialTurnEnd, context);
                    }
                }
            }
            ContextModel.Instance.Recycle(context);


            //触发状态效果
            mEntity.Chr.TakeEffectOverTime(true);

            //触发增益触发器
            mEntity.TriggerModifierEffect(CustomFunctionType.ModifierTurnEnd);

            //触发武器效果
            mEntity.TriggerItemEffect(CustomFunctionType.ItemTurnEnd);

            //触发地形事件
            mEntity.TriggerTerrainEffectEvent(TerrainEffectEvent.TurnEnd);

        }

        //重置效果cd
        mEntity.ResetEffectCooldownOnTurnEnd();

        //刷新状态持续时间
        mEntity.Chr.UpdateModifierTimeInBattle();

        //刷新轮数依赖的地格效果持续时间
        BattleManager.Instance.UpdateTrunLimitedTerrainEffectsDuration(mEntity);

        //更新武功CD
        mEntity.UpdateMoveCD();

        // These resets sit outside the IsAlive check, so per-turn state is cleared even for a dead
        // entity.
        mEntity.HasNextMove = false;

        mEntity.BeCounterAttack = false;

        mEntity.CounterEntitySet.Clear();

        EventDispatcher.Broadcast("Battle.HideCurEntity");

        mEntity.ShowCircle(false);

        BattleManager.Instance.ShowBattleRecord();
    }

    public override void Execute()
    {
        base.Execute();
        mDuration += Time.deltaTime;
        // Every 0.2 s the fall-down check runs. If TryToFallDown returns false the entity goes
        // idle; otherwise it stays here and the timer restarts. CurrentEntityID is cleared to -1
        // in both cases.
        if (mDuration >= 0.2f)
        {
            mDuration = 0f;

            //判断是否已死亡
            if (!mEntity.TryToFallDown())
            {
                machine.ChangeState<BattleEntityStateIdle>();
            }

            BattleManager.Instance.CurrentEntityID = -1;
        }

    }

    /// <summary>
    /// Entering and leaving this state both wait while the QuestMessage panel is open.
    /// </summary>
    public override bool CanEnter => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);

    public override bool CanExit => !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage);
}

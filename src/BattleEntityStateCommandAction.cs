/*
 * Holds a battle entity while it waits for its action command. On entry it zeroes the entity's
 * speed value. For a team-0 entity outside auto battle whose action is not yet in use, it also
 * broadcasts Battle.ShowCommand, unless the battle is in or entering the command-scope state. From
 * a later frame on, Execute watches CurrentAction.InUse. Once it is set, Execute commits the move
 * to the action point, turns the entity and records attacks. It fires martial triggers, then
 * switches the entity to PreAct and the battle manager to the Attack state.
 */
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.UI;

public class BattleEntityStateCommandAction :  State
{
    private BattleEntity mEntity;
    private BattleEntityView mEntityView;
    private int curFrameCount;
    public override void Enter()
    {
        base.Enter();

        mEntityView = GetMachine<BattleEntityView>();
        mEntity = mEntityView.Entity;

        mEntity.SpeedValue = 0;

        if(mEntity.Team == 0 && !BattleManager.Instance.IsAutoBattle() && !mEntity.CurrentAction.InUse
            && !BattleManager.Instance.IsCurrentState<BattleStateCommandScope>() && !BattleManager.Instance.IsChangingState<BattleStateCommandScope>())
        {
            EventDispatcher.Broadcast("Battle.ShowCommand", mEntity.ID);
        }
        // This frame stamp makes Execute skip the frame in which the state was entered, so an
        // action already marked in use is acted on no earlier than the next frame.
        curFrameCount = Time.frameCount;
    }

    public override void Execute()
    {
        base.Execute();
        if (Time.frameCount > curFrameCount)
        {
            if (mEntity.CurrentAction.InUse)
            {
                if(mEntity.Moved)
                {
                    mEntity.ConfirmMoved = true;
                }

                BattleManager.Instance.HideCastScope();

                BattleGridCell cell;
                // The cell lookup uses the position before the move below, so LastCellID keeps the
                // cell the entity starts from. If the lookup fails, LastCellID keeps its old
                // value.
                if (BattleManager.Instance.mGrid.TryGetCell(mEntity.GridPos, out cell))
                {
                    mEntity.LastCellID = cell.ID;
                }


                // 移动先于动作
                mEntity.GridPos = mEntity.CurrentAction.ActionPoint;

                // The entity faces the cast point when it acts on another cell. When it casts on
                // its own cell, it uses the action's stored direction unless that is None, in
                // which case facing is left alone.
                if(mEntity.GridPos != mEntity.CurrentAction.CastPoint)
                {
                    BattleGridDirection direction = BattleManager.Instance.mGrid.GetRelativeDirection(mEntity.GridPos, mEntity.CurrentAction.CastPoint);
                    mEntity.TurnFaceTo(direction);
                }
                else if(mEntity.CurrentAction.Direction != (int)BattleGridDirection.None)
                {
                    mEntity.TurnFaceTo((BattleGridDirection)mEntity.CurrentAction.Direction);
                }

                // Both attacks and martial moves set Attacked; any other action type leaves it as
                // it was.
                if(mEntity.CurrentAction.ActionType == BattleActionType.Attack || mEntity.CurrentAction.ActionType == BattleActionType.Martial)
                {
                    mEntity.Attacked = true;
                }

                if(mEntity.CurrentAction.ActionType == BattleActionType.Martial)
                {
                    // A pooled context is filled with the entity as trigger and caster plus the
                    // martial data. It is passed to the global trigger model and to the move's own
                    // trigger list, then returned to the pool.
                    Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    context.SetObjectArg(ContextArgType.TriggerBattleEntity, mEntity);
                    context.SetObjectArg(ContextArgType.CasterBattleEntity, mEntity);
                    context.SetObjectArg(ContextArgType.TriggerMartial, mEntity.CurrentAction.AtkMartialData);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.GenericEnttiySpecificMovesCommand, context);
                    mEntity.CurrentAction.AtkMoveInfo.TriggerEvent("GenericEnttiySpecificMovesCommand", context);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                }
                
                mEntityView.ChangeState<BattleEntityStatePreAct>();
                BattleManager.Instance.ChangeState<BattleStateAttack>();
            }
        }
    }
}

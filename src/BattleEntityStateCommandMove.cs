/*
 * Per-entity state that waits for the entity's chosen action to finish its move. On entry, team 0
 * entities announce themselves as current and, unless auto battle is on, request the command
 * panel. Each frame after the action reports InMove, it picks one of two routes. If the action
 * point already equals the grid position, it goes straight to the action states; otherwise it
 * switches the battle manager and entity into the move states.
 */
using ByTheTale.StateMachine;

public class BattleEntityStateCommandMove : State
{
    private BattleEntity mEntity;
    private BattleEntityView mEntityView;

    public override void Enter()
    {
        base.Enter();
        mEntity = GetMachine<BattleEntityView>().Entity;
        mEntityView = GetMachine<BattleEntityView>();

        // Only team 0 entities send these UI broadcasts; entities on other teams enter silently.
        if (mEntity.Team == 0)
        {
            EventDispatcher.Broadcast("Battle.SetCurEntity", mEntity.ID);
            if (!BattleManager.Instance.IsAutoBattle())
            {
                EventDispatcher.Broadcast("Battle.ShowCommand", mEntity.ID);
            }
        }
    }

    public override void Execute()
    {
        base.Execute();

        if(mEntity.CurrentAction.InMove)
        {
            BattleEntityView mainTarget = BattleManager.Instance.GetEntityViewByID(mEntity.ID);
            if(mEntity.CurrentAction.ActionPoint == mEntity.GridPos)
            {
                // The battle-level switch is skipped while the manager is already in
                // BattleStateCommandScope or is mid-transition, but the entity still enters its
                // own action state.
                if (!BattleManager.Instance.IsCurrentState<BattleStateCommandScope>()
                    && !BattleManager.Instance.IsChangingState())
                {
                    BattleManager.Instance.ChangeState<BattleStateCommandAction>();
                }

                machine.ChangeState<BattleEntityStateCommandAction>();
            }
            else
            {
                BattleManager.Instance.ChangeState<BattleStateMove>();
                mainTarget.ChangeState<BattleEntityStateMove>();
            }
        }
    }
}

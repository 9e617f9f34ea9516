/*
 * Battle state that waits for every entity view to settle after an attack before it returns to
 * BattleStateIdle. Each frame it checks every entity and stops at the first one that is still
 * changing state or is in neither Fall nor Idle. An entity that is idle while dead is switched to
 * Fall instead.
 */
using ByTheTale.StateMachine;

public class BattleStateAttack : State
{
    public override void Enter()
    {
        base.Enter();
    }

    public override void Execute()
    {
        base.Execute();

        var isAllReady = true;
        foreach (var kvp in BattleManager.Instance.mEntities)
        {
            var entity = kvp.Value;
            var entityView = BattleManager.Instance.GetEntityViewByID(entity.ID);
            if (entityView.IsChangingState())
            {
                isAllReady = false;
                break;
            }
            var isFallStateDone = entityView.IsCurrentState<BattleEntityStateFall>();
            var isIdleStateDone = entityView.IsCurrentState<BattleEntityStateIdle>();
            if (!isFallStateDone && !isIdleStateDone)
            {
                isAllReady = false;
                break;
            }

            // 如果动作状态为待机且实体为死亡则让其切换到死亡
            if (isIdleStateDone && !entity.IsAlive)
            {
                isAllReady = false;
                entityView.ChangeState<BattleEntityStateFall>();
                break;
            }
        }
        // Reached only when the loop passed every entity without breaking.
        if (isAllReady)
        {
            machine.ChangeState<BattleStateIdle>();
        }
    }
}

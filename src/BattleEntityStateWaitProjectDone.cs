/*
 * Holds the entity until each projectile view of its current action reports mDone, destroying
 * finished views frame by frame, then passes to BattleEntityStateAction.
 */
using System;
using ByTheTale.StateMachine;

public class BattleEntityStateWaitProjectDone : State
{

    private BattleEntity mEntity;

    public override void Enter()
    {
        base.Enter();

        var entityView = GetMachine<BattleEntityView>();
        mEntity = entityView.Entity;
    }

    public override void Execute()
    {
        base.Execute();

        // The loop runs backwards so RemoveAt keeps unvisited indices valid; if the list is empty
        // on entry, the state moves on in the first frame.
        for (int i = mEntity.CurrentAction.ProjectileViewList.Count - 1; i >= 0; i--)
        {
            var view = mEntity.CurrentAction.ProjectileViewList[i];
            if (view.mDone)
            {
                UnityEngine.Object.Destroy(view.gameObject);
                mEntity.CurrentAction.ProjectileViewList.RemoveAt(i);
            }
        }

        if (mEntity.CurrentAction.ProjectileViewList.Count == 0)
        {
            machine.ChangeState<BattleEntityStateAction>();
        }
    }
}

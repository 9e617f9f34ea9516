/*
 * Keeps a counter-attacked entity waiting, checking every 0.1 seconds until each entity in its
 * CounterEntitySet is in the Fall or Idle state. An empty set passes at the first check. Once all
 * have settled, it clears the counter flag and the set, and drops dead targets from the current
 * action. It then moves to PreAct if a next move exists and a target remains; otherwise it moves
 * to Leave.
 */
using ByTheTale.StateMachine;
using UnityEngine;

public class BattleEntityStateBeCounterAttack : State
{
    private BattleEntityView mEntityView;
    private BattleEntity mEntity;
    private float ElapsedTime;

    public override void Enter()
    {
        base.Enter();
        ElapsedTime = 0;
        mEntityView = GetMachine<BattleEntityView>();
        mEntity = mEntityView.Entity;

        mEntityView.PlayAtkMartialAnim(AvatarAnimType.Idle);
    }

    public override void Execute()
    {
        base.Execute();
        ElapsedTime += Time.deltaTime;
        // The check runs about ten times per second rather than every frame. ElapsedTime restarts
        // at zero after each check, whatever its outcome.
        if (ElapsedTime >= 0.1f)
        {
            ElapsedTime = 0;
            bool isAllFinish = true;
            foreach (var beid in mEntity.CounterEntitySet)
            {
                BattleEntityView bv = BattleManager.Instance.GetEntityViewByID(beid);
                // Any single counter-attacker still in another state ends the scan early and
                // delays the decision to a later check.
                if (!bv.IsCurrentState<BattleEntityStateFall>() && !bv.IsCurrentState<BattleEntityStateIdle>())
                {
                    isAllFinish = false;
                    break;
                }
            }
            if (isAllFinish)
            {
                mEntity.BeCounterAttack = false;
                mEntity.CounterEntitySet.Clear();
                if (mEntity.HasNextMove)
                {
                    // The loop walks backwards so that RemoveAt does not shift the indices still
                    // to be visited.
                    for (int i = mEntity.CurrentAction.Targets.Count - 1; i >= 0; --i)
                    {
                        BattleEntity target = mEntity.CurrentAction.Targets[i];
                        if (!target.IsAlive)
                        {
                            mEntity.CurrentAction.Targets.RemoveAt(i);
                        }
                    }
                    if (mEntity.CurrentAction.Targets.Count > 0)
                    {
                        machine.ChangeState<BattleEntityStatePreAct>();
                    }
                    else
                    {
                        machine.ChangeState<BattleEntityStateLeave>();
                    }
                }
                else
                {
                    machine.ChangeState<BattleEntityStateLeave>();
                }
            }
        }
    }
}

/*
 * Reacts to a parried hit. It plays the parry animation, may place a parry effect at the hurt
 * point, and tweens the unit over TakeHitDuration either to its knock-back cell or back by
 * KnockbackOffset hundredths of a unit. Execute then waits for TakeHitEnded, which the attacker's
 * post-act state sets on each target. After that it finishes the tween, chooses the next state and
 * resets the knock-back data.
 */
using DG.Tweening;
using ByTheTale.StateMachine;

/// <summary>
/// Same flow as hurt, with a parry animation and a parry effect in place of the hit effect.
/// </summary>
public class BattleEntityStateParry : State
{
    private BattleEntityView EntityView;
    private BattleEntity Entity;
    private Tweener MoveTween;

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Enter()
    {
        base.Enter();

        EntityView = GetMachine<BattleEntityView>();
        Entity = EntityView.Entity;

        EntityView.PlayAtkMartialAnim(AvatarAnimType.Parry);

        if(EntityView.ShowHitEffect)
        {
            UnityEngine.Transform t = BattleManager.Instance.GenerateParryEffect();
            // The parry effect is placed at the hurt point for CurHurtType, the same point the
            // hurt state uses for its hit effect.
            t.position = EntityView.AnimPlayer.GetHurtPosition(EntityView.CurHurtType);
            UnityEngine.GameObject.Destroy(t.gameObject, 1);
        }

        UnityEngine.Vector3 tarPos;
        BattleGridCell cell;
        if (BattleManager.Instance.mGrid.TryGetCell(Entity.KnockbackCellID, out cell))
        {
            tarPos = cell.transform.localPosition;
        }
        else
        {
            // KnockbackOffset is in hundredths of a unit, as in the hurt state.
            UnityEngine.Vector3 offsetVec = new UnityEngine.Vector3(EntityView.KnockbackOffset * 0.01f, 0, 0);
            // Facing Right flips the offset to -x, so a KnockbackOffset of 40 gives -0.4 units.
            if (Entity.Forward == EntityForward.Right)
            {
                offsetVec *= -1;
            }
            tarPos = EntityView.transform.localPosition + offsetVec;
        }

        MoveTween = EntityView.transform.DOLocalMove(tarPos, EntityView.TakeHitDuration).SetEase(Ease.OutQuad);
    }

    public override void Execute()
    {
        base.Execute();

        if(EntityView.TakeHitEnded)
        {
            EntityView.TakeHitEnded = false;
            // Kill(true) completes the tween so the unit reaches tarPos before ResetPos below may
            // move it again.
            MoveTween.Kill(true);

            BattleManager.Instance.SetTail(EntityView, null);

            // Only a standing unit chooses its next state; a falling one leaves through the fall
            // path.
            if (!Entity.TryToFallDown())
            {
                EntityView.PlayAtkMartialAnim(AvatarAnimType.Idle);
                if (Entity.CurrentAction.InUse && Entity.CurrentAction.ActionType == BattleActionType.CounterAttack)
                {
                    machine.ChangeState<BattleEntityStatePreCounter>();
                }
                else if (Entity.BeCounterAttack)
                {
                    machine.ChangeState<BattleEntityStateBeCounterAttack>();
                }
                else
                {
                    machine.ChangeState<BattleEntityStateIdle>();
                }
            }

            BattleGridCell cell;
            if (!BattleManager.Instance.mGrid.TryGetCell(Entity.KnockbackCellID, out cell))
            {
                Entity.ResetPos();
            }

            // These resting values are set after the ResetPos check, because that check still has
            // to read this hit's cell ID.
            Entity.KnockbackCellID = 1024;
            EntityView.KnockbackOffset = 0;
        }
    }
}

/*
 * Plays the hurt animation chosen by CurHurtType, optionally spawns a hit effect at the matching
 * hurt position, and tweens the entity to the knockback cell or a sideways offset. Execute waits
 * for the view's TakeHitEnded flag, clears it and finishes the tween. Unless the entity falls, it
 * then moves to counter preparation, being counter-attacked, or idle. It resets the knockback
 * inputs last.
 */
using DG.Tweening;
using ByTheTale.StateMachine;

public class BattleEntityStateHurt : State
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

        // The hurt animations follow Hurt_Up in enum order; CurHurtType selects one, so Hurt_Up + 2 is
        // the third.
        EntityView.PlayAtkMartialAnim((AvatarAnimType)((int)AvatarAnimType.Hurt_Up + EntityView.CurHurtType));

        if(EntityView.ShowHitEffect)
        {
            UnityEngine.Transform t = BattleManager.Instance.GenerateHitEffect();
            t.position = EntityView.AnimPlayer.GetHurtPosition(EntityView.CurHurtType);
            // The effect object is destroyed one second after spawning, whether or not this state
            // is still active.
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
            // KnockbackOffset is scaled by 0.01, so an offset of 50 moves 0.5 units; the sign
            // flips when facing right, pushing the entity opposite to its facing.
            UnityEngine.Vector3 offsetVec = new UnityEngine.Vector3(EntityView.KnockbackOffset * 0.01f, 0, 0);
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
            // Kill(true) completes the tween first, so the view reaches the target before the next
            // state is chosen.
            MoveTween.Kill(true);

            BattleManager.Instance.SetTail(EntityView, null);

            // When TryToFallDown succeeds, none of the three transitions below run.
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
            // ResetPos is called only when no knockback cell was found.
            if (!BattleManager.Instance.mGrid.TryGetCell(Entity.KnockbackCellID, out cell))
            {
                Entity.ResetPos();
            }

            // Both knockback inputs are cleared after each reaction so the next hit starts fresh.
            Entity.KnockbackCellID = 1024;
            EntityView.KnockbackOffset = 0;
        }
    }
}

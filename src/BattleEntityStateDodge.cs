/*
 * Plays a dodge animation and tweens the entity to a knockback target, then chooses the next
 * entity state once the view reports the hit reaction ended. The target is the grid cell found for
 * KnockbackCellID, or else a 0.5-unit sideways step from the current position. Execute polls
 * TakeHitEnded every frame and resets that flag before acting, so each reaction is handled once.
 */
using DG.Tweening;
using ByTheTale.StateMachine;

public class BattleEntityStateDodge : State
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
        EntityView.PlayAtkMartialAnim(AvatarAnimType.Dodge);

        UnityEngine.Vector3 tarPos;
        BattleGridCell cell;
        if(BattleManager.Instance.mGrid.TryGetCell(Entity.KnockbackCellID, out cell))
        {
            tarPos = cell.transform.localPosition;
        }
        else
        {
            UnityEngine.Vector3 offsetVec = new UnityEngine.Vector3(0.5f, 0, 0);
            // The step is +0.5 on x and becomes -0.5 when facing right, so the entity always moves
            // opposite to its facing.
            if(Entity.Forward == EntityForward.Right)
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
            // Kill(true) completes the tween before killing it, so the view sits on the target
            // before the next state is chosen.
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
            // ResetPos runs only when no knockback cell was found, that is, after the plain
            // sideways step.
            if(!BattleManager.Instance.mGrid.TryGetCell(Entity.KnockbackCellID, out cell))
            {
                Entity.ResetPos();
            }

            // Both knockback inputs are reset after every reaction so a later hit does not reuse
            // this one's target or offset.
            Entity.KnockbackCellID = 1024;
            EntityView.KnockbackOffset = 0;
        }
    }
}

/*
 * Plays idle on entry and, on a later frame, switches to the turn-end state and snaps the entity's
 * view onto its grid cell's position.
 */
using DG.Tweening;
using ByTheTale.StateMachine;

public class BattleEntityStateLeave : State
{
    private BattleEntityView mEntityView;
    private BattleEntity mEntity;
    private int CurFrameCount;

    public override void Enter()
    {
        base.Enter();
        mEntityView = GetMachine<BattleEntityView>();

        mEntity = mEntityView.Entity;

        CurFrameCount = UnityEngine.Time.frameCount;

        mEntityView.PlayAtkMartialAnim(AvatarAnimType.Idle);
    }

    public override void Execute()
    {
        base.Execute();

        // The entry frame is recorded in Enter, so the switch waits at least one frame and never
        // happens in the same frame as Enter.
        if (UnityEngine.Time.frameCount > CurFrameCount)
        {
            machine.ChangeState<BattleEntityStateTurnEnd>();
            BattleGridCell cell;
            BattleManager.Instance.mGrid.TryGetCell(mEntity.GridPos, out cell);
            BattleManager.Instance.GetEntityViewByID(mEntity.ID).transform.localPosition = cell.transform.localPosition;
        }
    }
}

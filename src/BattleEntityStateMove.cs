/*
 * Walks an entity along an A* path from its grid cell to the action point, taking mForwardDuration
 * seconds per cell. Enter builds the path, faces and starts toward the first cell, scales the
 * forward animation to the path length and frees the source cell. Execute lerps between cells and
 * turns at each step. On arrival it switches the battle manager and entity into the action-command
 * states, plays idle and claims the target cell.
 */
using DG.Tweening;
using System.Collections.Generic;
using ByTheTale.StateMachine;

public class BattleEntityStateMove : State
{
    private BattleEntity mEntity;
    private BattleEntityView mEntityView;

    private float mForwardDuration;
    public float mTime;

    private BattleGridCell mSrcCell;
    private UnityEngine.Vector3 mSrcPos;
    private BattleGridCell mTargetCell;
    private UnityEngine.Vector3 mTargetPos;
    private List<BattleGridCell> mCellPaths = new List<BattleGridCell>();

    private AvatarAnimInfo animInfo;

    public override void Enter()
    {
        base.Enter();
        mEntityView = GetMachine<BattleEntityView>();
        mEntity = mEntityView.Entity;

        // The facing from before the move is kept on the entity before any TurnFaceTo call changes
        // it.
        mEntity.ForwardBeforeMoved = mEntity.Forward;

        mForwardDuration = 0.1f;
        mTime = 0;

        mCellPaths.Clear();

        BattleGridCell srcCell, tarCell;
        BattleManager.Instance.mGrid.TryGetCell(mEntity.GridPos, out srcCell);
        BattleManager.Instance.mGrid.TryGetCell(mEntity.CurrentAction.ActionPoint, out tarCell);

        BattleManager.Instance.mGrid.AStarNavigation(srcCell, tarCell, mCellPaths);

        BattleGridCell targetCell;
        if (mCellPaths.Count > 0)
        {
            mSrcCell = srcCell;
            mSrcPos = mEntityView.transform.localPosition;
            mTargetCell = mCellPaths[0];
            mTargetPos = mTargetCell.transform.localPosition;

            BattleGridDirection dir = BattleManager.Instance.mGrid.GetRelativeDirection(mSrcCell.AxialPos, mTargetCell.AxialPos);

            mEntity.TurnFaceTo(dir);

            mEntityView.PlayAtkMartialAnim(AvatarAnimType.Forward);

            float animLen = mEntityView.GetCurAnimLength();
            if (animLen > 0)
            {
                // The clip is sped up so one play spans the whole walk: a 0.8 s clip over 4 cells
                // gives 0.8 / 0.1 / 4 = 2, so it plays once in the 0.4 s the walk takes.
                float playSpeed = animLen / mForwardDuration / mCellPaths.Count;
                mEntityView.SetPlaySpeed(playSpeed);
            }

            // The first cell is already the current target, so it is removed and the list holds
            // only cells still to reach.
            mCellPaths.RemoveAt(0);
        }
        else
        {
            // With no path, mTime starts at the full duration, so the first Execute ends the move
            // in place on that frame.
            mTime = mForwardDuration;
            mSrcCell = srcCell;
            mSrcPos = mEntityView.transform.localPosition;
            mTargetCell = mSrcCell;
            mTargetPos = mSrcPos;
        }

        // The entity's cell is freed at the start of the move, whether or not a path was found;
        // the destination is claimed only on arrival.
        BattleManager.Instance.mGrid.TryGetCell(mEntity.GridPos, out targetCell);
        targetCell.EntityId = -1;

        mEntity.Moved = true;
    }

    public override void Execute()
    {
        base.Execute();
        mTime += UnityEngine.Time.deltaTime;
        float factor = mTime / mForwardDuration;
        // Vector3.Lerp clamps factor to 1, so a frame that overshoots a step leaves the view
        // exactly on the target cell.
        mEntityView.transform.localPosition = UnityEngine.Vector3.Lerp(mSrcPos, mTargetPos, factor);
        if(mTime >= mForwardDuration)
        {
            if(mCellPaths.Count > 0)
            {
                mSrcCell = mTargetCell;
                mSrcPos = mTargetPos;
                mTargetCell = mCellPaths[0];
                mTargetPos = mTargetCell.transform.localPosition;
                mCellPaths.RemoveAt(0);

                BattleGridDirection dir = BattleManager.Instance.mGrid.GetRelativeDirection(mSrcCell.AxialPos, mTargetCell.AxialPos);

                mEntity.TurnFaceTo(dir);

                // Time past the end of a step is discarded, so each cell takes at least
                // mForwardDuration.
                mTime = 0;
            }
            else
            {
                BattleManager.Instance.ChangeState<BattleStateCommandAction>();
                machine.ChangeState<BattleEntityStateCommandAction>(); 
                mEntityView.PlayAtkMartialAnim(AvatarAnimType.Idle);

                BattleGridCell tarCell;
                BattleManager.Instance.mGrid.TryGetCell(mEntity.CurrentAction.ActionPoint, out tarCell);
                tarCell.EntityId = mEntity.ID;
            }
        }
    }
}

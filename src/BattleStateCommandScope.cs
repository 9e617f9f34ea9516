/*
 * Battle state that, on entry, shows the cast area around the grid cell whose id is
 * BattleGrid.SelectedCellId; if that id names no cell, nothing is shown.
 */
using ByTheTale.StateMachine;


public class BattleStateCommandScope : State
{
    public override void Enter()
    {
        base.Enter();

        BattleGridCell targetCell;
        if (BattleManager.Instance.mGrid.TryGetCell(BattleGrid.SelectedCellId, out targetCell))
        {
            BattleManager.Instance.ShowCastArea(targetCell.AxialPos);
        }
    }

    public override void Execute()
    {
        base.Execute();
    }
}

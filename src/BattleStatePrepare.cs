using ByTheTale.StateMachine;


/// <summary>
/// Has no logic of its own; the state only marks the preparation phase.
/// </summary>
public class BattleStatePrepare : State
{
    public override void Enter()
    {
        base.Enter();
    }

    public override void Execute()
    {
        base.Execute();
    }
}

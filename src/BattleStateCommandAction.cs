/*
 * Battle state with no behaviour of its own; Enter and Execute only call the base State.
 */
using ByTheTale.StateMachine;


public class BattleStateCommandAction : State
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

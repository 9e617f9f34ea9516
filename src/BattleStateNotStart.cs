using ByTheTale.StateMachine;


/// <summary>
/// Has no logic of its own; the state only marks the battle before it starts.
/// </summary>
public class BattleStateNotStart : State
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

using ByTheTale.StateMachine;


/// <summary>
/// Has no logic of its own; the state only marks the end of the battle.
/// </summary>
public class BattleStateOver : State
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

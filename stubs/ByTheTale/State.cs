// Stand-in for the ByTheTale state machine library: one state of a MachineBehaviour. Initialize
// runs once when the machine adds it, Enter when it becomes current, Execute every frame while it
// is current, Exit when the machine leaves it. CanEnter / CanExit hold a requested change back
// until both allow it.
namespace ByTheTale.StateMachine
{
    public abstract class State
    {
        public MachineBehaviour machine;

        public virtual bool CanEnter => true;
        public virtual bool CanExit => true;

        public virtual void Initialize() { }
        public virtual void Enter() { }
        public virtual void Execute() { }
        public virtual void Exit() { }

        public T GetMachine<T>() where T : MachineBehaviour
        {
            return (T)machine;
        }
    }
}

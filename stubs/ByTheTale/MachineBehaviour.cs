// Stand-in for the ByTheTale state machine library: a component that holds states and runs the
// current one. AddStates (written by the subclass) runs on Awake; the initial state is entered on
// Start. ChangeState requests a change that is made at the start of the machine's next Update,
// once the current state may exit and the new one may enter; until then IsChangingState is true.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ByTheTale.StateMachine
{
    public abstract class MachineBehaviour : MonoBehaviour
    {
        readonly Dictionary<Type, State> states = new Dictionary<Type, State>();
        State initialState;
        State pendingState;
        bool statesAdded;

        public State currentState { get; private set; }

        public abstract void AddStates();

        public void AddState<T>() where T : State, new()
        {
            if (states.ContainsKey(typeof(T)))
                return;
            var state = new T { machine = this };
            states.Add(typeof(T), state);
            state.Initialize();
        }

        public void SetInitialState<T>() where T : State
        {
            initialState = GetState(typeof(T));
        }

        public void ChangeState<T>() where T : State
        {
            EnsureStates();
            pendingState = GetState(typeof(T));
        }

        public bool IsCurrentState<T>() where T : State
        {
            return currentState is T;
        }

        public bool IsChangingState()
        {
            return pendingState != null;
        }

        public bool IsChangingState<T>() where T : State
        {
            return pendingState is T;
        }

        State GetState(Type type)
        {
            if (!states.TryGetValue(type, out State state))
                throw new InvalidOperationException(GetType().Name + " has no state " + type.Name + "; add it in AddStates");
            return state;
        }

        void EnsureStates()
        {
            if (statesAdded)
                return;
            statesAdded = true;
            AddStates();
        }

        protected virtual void Awake()
        {
            EnsureStates();
        }

        protected virtual void Start()
        {
            EnsureStates();
            if (currentState == null && initialState != null)
            {
                currentState = initialState;
                currentState.Enter();
            }
        }

        protected virtual void Update()
        {
            if (pendingState != null)
            {
                State next = pendingState;
                if ((currentState == null || currentState.CanExit) && next.CanEnter)
                {
                    pendingState = null;
                    currentState?.Exit();
                    currentState = next;
                    next.Enter();
                }
            }
            currentState?.Execute();
        }
    }
}

// Stand-in for the Behavior Designer runtime: the description of a tree (root task and tree
// variables). A tree asset (ExternalBehavior) holds one; every BehaviorTree that uses the asset
// builds its own copy of the tasks and variables from it, so instances never share state.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public class BehaviorSource
    {
        public Task RootTask;
        public List<SharedVariable> Variables = new List<SharedVariable>();
    }

    /// <summary>A tree kept as an asset, so that prefabs holding a BehaviorTree can refer to it.</summary>
    public class ExternalBehavior : ScriptableObject
    {
        BehaviorSource mBehaviorSource = new BehaviorSource();

        public BehaviorSource BehaviorSource
        {
            get => mBehaviorSource;
            set => mBehaviorSource = value ?? new BehaviorSource();
        }
    }
}

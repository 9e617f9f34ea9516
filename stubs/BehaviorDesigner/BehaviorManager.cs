// Stand-in for the Behavior Designer runtime: ticks the enabled trees, every frame or, with
// UpdateIntervalType.Custom, only when Tick is called.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public enum UpdateIntervalType
    {
        EveryFrame,
        SpecifySeconds,
        Custom
    }

    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;

        public UpdateIntervalType UpdateInterval = UpdateIntervalType.EveryFrame;
        public float UpdateIntervalSeconds;

        readonly List<Behavior> behaviors = new List<Behavior>();
        float elapsed;

        internal static BehaviorManager GetOrCreate()
        {
            if (instance == null)
                instance = new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
            return instance;
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        internal void Add(Behavior behavior)
        {
            if (!behaviors.Contains(behavior))
                behaviors.Add(behavior);
        }

        internal void Remove(Behavior behavior)
        {
            behaviors.Remove(behavior);
        }

        void Update()
        {
            if (UpdateInterval == UpdateIntervalType.EveryFrame)
            {
                Tick();
            }
            else if (UpdateInterval == UpdateIntervalType.SpecifySeconds)
            {
                elapsed += Time.deltaTime;
                if (elapsed >= UpdateIntervalSeconds)
                {
                    elapsed = 0f;
                    Tick();
                }
            }
        }

        /// <summary>Ticks every enabled tree once.</summary>
        public void Tick()
        {
            foreach (Behavior behavior in behaviors.ToArray())
                behavior.Tick();
        }

        /// <summary>Ticks one tree once.</summary>
        public void Tick(Behavior behavior)
        {
            if (behavior != null)
                behavior.Tick();
        }

        /// <summary>Ends the tree's running tasks; it starts again from its root.</summary>
        public void RestartBehavior(Behavior behavior)
        {
            if (behavior != null)
                behavior.Restart();
        }
    }
}

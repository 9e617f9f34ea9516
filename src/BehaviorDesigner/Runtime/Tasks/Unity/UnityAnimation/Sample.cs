/*
 * Behavior tree action that finds the target GameObject, caches its Animation component and calls
 * Animation.Sample on each update, returning Failure with a warning when there is no Animation.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Unity.UnityAnimation
{
    [TaskCategory("Unity/Animation")]
    [TaskDescription("Samples animations at the current state. Returns Success.")]
    public class Sample : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject targetGameObject;

        private Animation animation;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            GameObject go = GetDefaultGameObject(targetGameObject.Value);
            // The component lookup runs only when the resolved GameObject differs from the
            // previous run, so repeated runs on the same object reuse the cached Animation.
            if (go != prevGameObject) {
                animation = go.GetComponent<Animation>();
                prevGameObject = go;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (animation == null) {
                Debug.LogWarning("Animation is null");
                return TaskStatus.Failure;
            }
            animation.Sample();

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            targetGameObject = null;
        }
    }
}

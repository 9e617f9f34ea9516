/*
 * Two placeholder behaviour-tree tasks that hold an AI data field but do no work: the action
 * always reports Running and the condition always reports Failure.
 */
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("")]
    public class AIActionTemplate : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            TaskStatus result = TaskStatus.Running;
            return result;
        }
    }

    [TaskDescription("")]
    public class AIConditionTemplate : Conditional
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            TaskStatus result = TaskStatus.Failure;
            return result;
        }
    }
}

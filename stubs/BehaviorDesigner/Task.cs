// Stand-in for the Behavior Designer runtime: the tasks a tree is made of. Leaf tasks (Action,
// Conditional) do their work in OnUpdate; parent tasks (Sequence, Selector) run their children in
// order, RandomSelector in an order shuffled each time it starts. OnAwake runs once when the tree
// is built, OnStart when a task begins running, OnEnd when it has returned Success or Failure (or
// the tree is restarted or stopped while it runs). NodeData keeps the status of a task's last run.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        public Behavior Owner { get; private set; }

        internal bool IsRunning;

        /// <summary>What the runner keeps of the task: the status of its last run.</summary>
        public NodeData NodeData { get; set; } = new NodeData();

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() => TaskStatus.Success;
        public virtual void OnEnd() { }
        public virtual void OnReset() { }

        /// <summary>The given object, or the tree's own object when it is null.</summary>
        protected GameObject GetDefaultGameObject(GameObject go)
        {
            return go == null ? gameObject : go;
        }

        internal void Bind(Behavior owner)
        {
            Owner = owner;
            gameObject = owner.gameObject;
            transform = owner.transform;
        }

        internal Task ShallowCopy() => (Task)MemberwiseClone();
    }

    public class NodeData
    {
        public TaskStatus ExecutionStatus { get; set; } = TaskStatus.Inactive;
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    /// <summary>A task with children; Execute runs them through the tree's runner.</summary>
    public abstract class ParentTask : Task
    {
        public List<Task> Children = new List<Task>();

        /// <summary>Index of the child that runs next (kept while the task is Running).</summary>
        protected int currentChildIndex;

        public void AddChild(Task child)
        {
            Children.Add(child);
        }

        public override void OnStart()
        {
            currentChildIndex = 0;
        }

        internal abstract TaskStatus Execute(System.Func<Task, TaskStatus> run);
    }

    public abstract class Composite : ParentTask
    {
    }

    /// <summary>Runs the children in order until one fails; succeeds when all succeed.</summary>
    public class Sequence : Composite
    {
        internal override TaskStatus Execute(System.Func<Task, TaskStatus> run)
        {
            while (currentChildIndex < Children.Count)
            {
                TaskStatus status = run(Children[currentChildIndex]);
                if (status == TaskStatus.Running || status == TaskStatus.Failure)
                    return status;
                currentChildIndex++;
            }
            return TaskStatus.Success;
        }
    }

    /// <summary>Runs the children in order until one succeeds; fails when all fail.</summary>
    public class Selector : Composite
    {
        internal override TaskStatus Execute(System.Func<Task, TaskStatus> run)
        {
            while (currentChildIndex < Children.Count)
            {
                TaskStatus status = run(Children[currentChildIndex]);
                if (status == TaskStatus.Running || status == TaskStatus.Success)
                    return status;
                currentChildIndex++;
            }
            return TaskStatus.Failure;
        }
    }

    /// <summary>Runs the children in a new random order each time it starts, until one succeeds.</summary>
    public class RandomSelector : Selector
    {
        public override void OnStart()
        {
            base.OnStart();
            for (int i = Children.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (Children[i], Children[j]) = (Children[j], Children[i]);
            }
        }
    }
}

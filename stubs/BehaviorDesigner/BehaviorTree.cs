// Stand-in for the Behavior Designer runtime: the component that owns one running tree. The tree
// comes from ExternalBehavior (a shared asset) or from GetBehaviorSource(); it is built for this
// component on first use (tasks and variables copied, OnAwake called) and runs when the
// BehaviorManager ticks it. A task's shared-variable field is linked to the tree's variable of the
// same Name (IsShared), or, when the description leaves the field empty, to the tree's only
// variable of that type.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class Behavior : MonoBehaviour
    {
        public ExternalBehavior ExternalBehavior;
        public bool StartWhenEnabled = true;
        public bool RestartWhenComplete;

        readonly BehaviorSource ownSource = new BehaviorSource();
        readonly List<SharedVariable> variables = new List<SharedVariable>();
        Task rootTask;
        List<Task> allTasks;
        bool built;
        bool enabledBehavior;
        bool completed;

        /// <summary>Running while the tree runs; Success or Failure once the root has finished.</summary>
        public TaskStatus ExecutionStatus { get; private set; } = TaskStatus.Inactive;

        /// <summary>The tree description used when no ExternalBehavior is set.</summary>
        public BehaviorSource GetBehaviorSource() => ownSource;

        public SharedVariable GetVariable(string name)
        {
            EnsureBuilt();
            foreach (SharedVariable variable in variables)
            {
                if (variable.Name == name)
                    return variable;
            }
            return null;
        }

        /// <summary>This tree's tasks of type T (its own copies, built on first use).</summary>
        public List<T> FindTasks<T>() where T : Task
        {
            EnsureBuilt();
            var found = new List<T>();
            foreach (Task task in allTasks)
            {
                if (task is T match)
                    found.Add(match);
            }
            return found;
        }

        public void EnableBehavior()
        {
            EnsureBuilt();
            if (enabledBehavior)
                return;
            enabledBehavior = true;
            completed = false;
            ExecutionStatus = TaskStatus.Running;
            BehaviorManager.GetOrCreate().Add(this);
        }

        public void DisableBehavior()
        {
            DisableBehavior(false);
        }

        public void DisableBehavior(bool pause)
        {
            if (!enabledBehavior)
                return;
            enabledBehavior = false;
            if (!pause)
            {
                EndRunningTasks();
                ExecutionStatus = TaskStatus.Inactive;
            }
            if (BehaviorManager.instance != null)
                BehaviorManager.instance.Remove(this);
        }

        protected virtual void Start()
        {
            if (StartWhenEnabled)
                EnableBehavior();
        }

        protected virtual void OnDestroy()
        {
            DisableBehavior();
        }

        /// <summary>Runs the tree until a task returns Running or the root finishes.</summary>
        internal void Tick()
        {
            if (!enabledBehavior || rootTask == null)
                return;
            if (completed)
            {
                if (!RestartWhenComplete)
                    return;
                completed = false;
                ExecutionStatus = TaskStatus.Running;
            }
            TaskStatus status = Run(rootTask);
            if (status != TaskStatus.Running)
            {
                ExecutionStatus = status;
                completed = true;
            }
        }

        /// <summary>Ends the running tasks and starts again from the root on the next tick.</summary>
        internal void Restart()
        {
            EndRunningTasks();
            completed = false;
            if (enabledBehavior)
                ExecutionStatus = TaskStatus.Running;
        }

        TaskStatus Run(Task task)
        {
            if (!task.IsRunning)
            {
                task.IsRunning = true;
                task.OnStart();
            }
            TaskStatus status = task is ParentTask parent ? parent.Execute(Run) : task.OnUpdate();
            task.NodeData.ExecutionStatus = status;
            if (status != TaskStatus.Running)
            {
                task.IsRunning = false;
                task.OnEnd();
            }
            return status;
        }

        void EndRunningTasks()
        {
            if (rootTask != null)
                EndRunning(rootTask);
        }

        static void EndRunning(Task task)
        {
            if (!task.IsRunning)
                return;
            if (task is ParentTask parent)
            {
                foreach (Task child in parent.Children)
                    EndRunning(child);
            }
            task.IsRunning = false;
            task.OnEnd();
        }

        void EnsureBuilt()
        {
            if (built)
                return;
            built = true;
            BehaviorSource source = ExternalBehavior != null ? ExternalBehavior.BehaviorSource : ownSource;
            var byName = new Dictionary<string, SharedVariable>();
            foreach (SharedVariable template in source.Variables)
            {
                if (template == null)
                    continue;
                SharedVariable copy = template.Copy();
                copy.IsShared = true;
                variables.Add(copy);
                if (!string.IsNullOrEmpty(copy.Name))
                    byName[copy.Name] = copy;
            }
            allTasks = new List<Task>();
            rootTask = source.RootTask == null ? null : CopyTask(source.RootTask, byName);
            foreach (Task task in allTasks)
                task.OnAwake();
        }

        Task CopyTask(Task template, Dictionary<string, SharedVariable> byName)
        {
            Task task = template.ShallowCopy();
            task.IsRunning = false;
            task.NodeData = new NodeData();
            task.Bind(this);
            allTasks.Add(task);
            for (Type type = task.GetType(); type != null && type != typeof(Task); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType))
                        continue;
                    var value = (SharedVariable)field.GetValue(task);
                    if (value == null)
                    {
                        // A field the tree description left empty is linked to the tree's one
                        // variable of the field's type, when there is exactly one.
                        SharedVariable only = null;
                        int matches = 0;
                        foreach (SharedVariable candidate in byName.Values)
                        {
                            if (field.FieldType.IsInstanceOfType(candidate))
                            {
                                only = candidate;
                                matches++;
                            }
                        }
                        if (matches == 1)
                            field.SetValue(task, only);
                        continue;
                    }
                    if (value.IsShared && !string.IsNullOrEmpty(value.Name)
                        && byName.TryGetValue(value.Name, out SharedVariable shared)
                        && field.FieldType.IsInstanceOfType(shared))
                    {
                        field.SetValue(task, shared);
                    }
                    else
                    {
                        field.SetValue(task, value.Copy());
                    }
                }
            }
            if (task is ParentTask parent)
            {
                var children = new List<Task>();
                foreach (Task child in parent.Children)
                    children.Add(CopyTask(child, byName));
                parent.Children = children;
            }
            return task;
        }
    }

    public class BehaviorTree : Behavior
    {
    }
}

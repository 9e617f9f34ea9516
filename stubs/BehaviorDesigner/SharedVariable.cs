// Stand-in for the Behavior Designer runtime: variables a tree shares between its tasks. A task
// field holding a variable marked IsShared with a Name is bound, when the tree is built, to the
// tree's variable of that name, so all tasks and GetVariable see one value.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }
        public bool IsShared { get; set; }

        public abstract object GetValue();
        public abstract void SetValue(object value);

        /// <summary>A new variable of the same type, name and value.</summary>
        internal SharedVariable Copy()
        {
            return (SharedVariable)MemberwiseClone();
        }
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get => mValue;
            set => mValue = value;
        }

        public override object GetValue() => mValue;
        public override void SetValue(object value) => mValue = value == null ? default(T) : (T)value;

        public override string ToString() => mValue == null ? "(null)" : mValue.ToString();
    }

    public class SharedGameObject : SharedVariable<GameObject>
    {
        public static implicit operator SharedGameObject(GameObject value) => new SharedGameObject { mValue = value };
    }
}

// Stand-in for the Behavior Designer runtime: the attributes that describe tasks and their fields
// to the editor (no effect at run time).
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskDescriptionAttribute : Attribute
    {
        public readonly string mDescription;
        public TaskDescriptionAttribute(string description) { mDescription = description; }
        public string Description => mDescription;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskCategoryAttribute : Attribute
    {
        public readonly string mCategory;
        public TaskCategoryAttribute(string category) { mCategory = category; }
        public string Category => mCategory;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskIconAttribute : Attribute
    {
        public readonly string mIconPath;
        public TaskIconAttribute(string iconPath) { mIconPath = iconPath; }
        public string IconPath => mIconPath;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequiredFieldAttribute : Attribute
    {
    }

    /// <summary>Base of the attributes that pick a custom field drawer in the editor.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ObjectDrawerAttribute : Attribute
    {
    }
}

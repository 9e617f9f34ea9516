// Stand-in for the Unity engine: ScriptableObject (CreateInstance runs Awake and OnEnable as Unity does).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { lock (Engine.s_ScriptableObjects) Engine.s_ScriptableObjects.Add(this); }
        public static ScriptableObject CreateInstance(string className)
        {
            var t = Resources.FindTypeByName(className, typeof(ScriptableObject));
            if (t == null) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type.IsAbstract) { Debug.LogError("Instance of " + type.Name + " couldn't be created because it is abstract."); return null; }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            try { Cloner.ApplyDefaults(so); } catch (Exception e) { Debug.LogException(e, so); }
            Engine.CallMessage(so, "Awake");
            Engine.CallMessage(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}

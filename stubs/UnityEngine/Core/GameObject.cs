// Stand-in for the Unity engine: GameObject (name, active state, tag/layer, component list, Find).
// A GameObject whose root is a prefab asset (Resources placeholder or registered prefab) lives outside the
// scene: it gets no messages until it is instantiated. On the objects of a placeholder prefab (missing art) and
// their copies, GetComponent<T>() / GetComponentInChildren<T>() of a missing component type adds a blank one,
// as a missing asset gives a blank one (Transform.Find and GetChild grow blank children the same way);
// TryGetComponent does not.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{

    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;            // set on the root of a prefab asset tree
        internal bool m_DontDestroyOnLoad;
        internal bool m_Placeholder;        // part of a placeholder prefab (missing art): missing children and components grow on demand
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asAsset, bool rect = false)
        {
            this.name = name;
            m_IsAsset = asAsset;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        internal bool ActiveChain { get { for (var t = m_Transform; (object)t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false; return true; } }
        internal GameObject RootObject { get { var t = m_Transform; while ((object)t.m_Parent != null) t = t.m_Parent; return t.m_GameObject; } }
        internal bool InScene => !m_Destroyed && !RootObject.m_IsAsset;
        public bool activeInHierarchy => InScene && ActiveChain;
        public bool isStatic { get; set; }
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here without a check, unlike Unity, which throws when the tag is
        /// not defined in the tag manager; null becomes "Untagged" in this stub.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            // A destroyed object returns here silently, while Unity throws a
            // MissingReferenceException when a destroyed GameObject is used.
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.ActivateTree(this);
            else if (was && !now) Engine.DeactivateTree(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t) return t; return m_Placeholder ? (T)(object)Placeholders.Grow(this, typeof(T)) : default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return m_Placeholder ? Placeholders.Grow(this, type) : null; }
        /// <summary>GetComponent without growing a missing part on a placeholder (for the stand-in's own lookups).</summary>
        internal T Peek<T>() { foreach (var c in m_Components) if (c is T t) return t; return default; }
        internal Component Peek(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
        /// <summary>
        /// Unlike the typed overloads, this string lookup never grows a blank component on a
        /// placeholder; it returns null when no type name or full name matches.
        /// </summary>
        public Component GetComponent(string type) { foreach (var c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = Peek<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = Peek(type); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in m_Components) if (c is T t) results.Add(t); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); GetComponents(type, l); return l.ToArray(); }
        public void GetComponents(Type type, List<Component> results) { results.Clear(); foreach (var c in m_Components) if (type.IsInstanceOfType(c)) results.Add(c); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var t in m_Transform.Descendants(includeInactive)) foreach (var c in t.m_GameObject.m_Components) if (c is T r) return r;
            return m_Placeholder ? (T)(object)Placeholders.Grow(this, typeof(T)) : default;
        }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var t in m_Transform.Descendants(includeInactive)) foreach (var c in t.m_GameObject.m_Components) if (type.IsInstanceOfType(c)) return c;
            return m_Placeholder ? Placeholders.Grow(this, type) : null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var t in m_Transform.Descendants(includeInactive)) foreach (var c in t.m_GameObject.m_Components) if (c is T r) results.Add(r);
        }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            foreach (var t in m_Transform.Descendants(includeInactive)) foreach (var c in t.m_GameObject.m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; (object)t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.ActiveChain) foreach (var c in t.m_GameObject.m_Components) if (c is T r) return r;
            return default;
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; (object)t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.ActiveChain) foreach (var c in t.m_GameObject.m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInParent(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = m_Transform; (object)t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.ActiveChain) foreach (var c in t.m_GameObject.m_Components) if (c is T r) results.Add(r);
        }

        // ---- static find ----
        public static GameObject Find(string name) => Engine.FindGameObject(name);
    }
}

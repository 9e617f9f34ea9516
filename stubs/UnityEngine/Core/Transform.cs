// Stand-in for the Unity engine: Transform (hierarchy, sibling order, Find by path, local/world TRS maths).
// On a placeholder prefab's objects (missing art), Find and GetChild grow the blank children they ask for; a name
// that a real part below carries (one the start program builds) finds that part, as a search of the prefab would.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }
        public bool hasChanged { get; set; } = true;

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.m_Destroyed) p = null;
            if (ReferenceEquals(p, m_Parent)) return;
            for (var t = p; (object)t != null; t = t.m_Parent) if (ReferenceEquals(t, this)) { Debug.LogError("Cannot set the parent of a transform to itself or its child."); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            var go = m_GameObject;
            bool was = go.activeInHierarchy;
            Engine.SendTransformMessage(this, "OnBeforeTransformParentChanged");
            var old = m_Parent;
            if ((object)old != null) old.m_Children.Remove(this);
            m_Parent = p;
            if ((object)p != null) p.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                if ((object)p != null) { var ps = p.lossyScale; m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z)); } else m_LocalScale = ws;
            }
            if ((object)p != null && go.m_DontDestroyOnLoad) go.m_DontDestroyOnLoad = false;
            bool now = go.activeInHierarchy;
            Engine.SendTransformMessage(this, "OnTransformParentChanged");
            if ((object)old != null) Engine.SendTransformMessage(old, "OnTransformChildrenChanged");
            if ((object)p != null) Engine.SendTransformMessage(p, "OnTransformChildrenChanged");
            if (!was && now) Engine.ActivateTree(go); else if (was && !now) Engine.DeactivateTree(go);
            hasChanged = true;
        }
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Transform root { get { var t = this; while ((object)t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            // Past the last child, a placeholder object grows blank children named Child0, Child1
            // and so on up to the index, where Unity throws; a negative index still throws.
            if (index >= m_Children.Count && m_GameObject.m_Placeholder) while (m_Children.Count <= index) Placeholders.GrowChild(this, "Child" + m_Children.Count);
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public int GetSiblingIndex() => (object)m_Parent == null ? Engine.RootIndex(this) : m_Parent.m_Children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, so SetSiblingIndex, SetAsFirstSibling and
            // SetAsLastSibling do nothing on it, while Unity reorders root objects within their
            // scene.
            if ((object)m_Parent == null) return;
            var l = m_Parent.m_Children; l.Remove(this);
            if (index < 0) index = 0; if (index > l.Count) index = l.Count;
            l.Insert(index, this);
            Engine.SendTransformMessage(m_Parent, "OnTransformChildrenChanged");
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() { if ((object)m_Parent != null) SetSiblingIndex(m_Parent.m_Children.Count - 1); }
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException("name");
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = cur.m_Parent;
                else foreach (var c in cur.m_Children) if (c.m_GameObject.name == part) { next = c; break; }
                if ((object)next == null && part != ".." && cur.m_GameObject.m_Placeholder) next = RealPart(cur, part) ?? Placeholders.GrowChild(cur, part);
                if ((object)next == null) return null;
                cur = next;
            }
            return cur;
        }
        /// <summary>The shallowest real part of that name below (one the start program builds into a placeholder prefab).</summary>
        static Transform RealPart(Transform t, string n)
        {
            var queue = new Queue<Transform>(t.m_Children);
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                if (!c.m_GameObject.m_Placeholder && c.m_GameObject.name == n) return c;
                foreach (var g in c.m_Children) queue.Enqueue(g);
            }
            return null;
        }
        public Transform FindChild(string n) => Find(n);
        /// <summary>
        /// Enumeration walks a copy of the children list, so reparenting or destroying children
        /// inside a foreach still visits every original child; Unity's enumerator walks the live
        /// list by index and skips children moved away during the loop.
        /// </summary>
        public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();

        /// <summary>Self and all descendants, pre-order; inactive subtrees are skipped unless includeInactive.</summary>
        internal IEnumerable<Transform> Descendants(bool includeInactive)
        {
            if (!includeInactive && !m_GameObject.ActiveChain) yield break;
            var stack = new Stack<Transform>(); stack.Push(this);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) { var c = t.m_Children[i]; if (includeInactive || c.m_GameObject.m_ActiveSelf) stack.Push(c); }
            }
        }

        // ---- local TRS ----
        /// <summary>The local position; a RectTransform works it out from its anchored position.</summary>
        internal virtual Vector3 LocalPos { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localPosition { get => LocalPos; set { LocalPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        // ---- world TRS ----
        public Vector3 position
        {
            get => (object)m_Parent == null ? LocalPos : m_Parent.TransformPoint(LocalPos);
            set => localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public Matrix4x4 localToWorldMatrix { get { var m = Matrix4x4.TRS(LocalPos, m_LocalRotation, m_LocalScale); return (object)m_Parent == null ? m : m_Parent.localToWorldMatrix * m; } }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = LocalPos + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return (object)m_Parent == null ? local : m_Parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = (object)m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_LocalRotation) * (local - LocalPos);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) { if (relativeTo == Space.World) position += translation; else position += TransformDirection(translation); }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) { if ((object)relativeTo != null) position += relativeTo.TransformDirection(translation); else position += translation; }
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = rotation * (Quaternion.Inverse(rotation) * q * rotation);
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) { if ((object)target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if ((object)target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp); }
    }
}

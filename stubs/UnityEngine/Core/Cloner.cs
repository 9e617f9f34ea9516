// Stand-in for the Unity engine: Instantiate. Copies an object tree with its components; the components'
// serialized fields (public or [SerializeField], not [NonSerialized], of serializable types) are copied as
// Unity's serializer would: references to objects inside the copied tree point at the copies, [Serializable]
// classes, arrays and lists are copied deeply, other fields keep the values the constructor gave them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if ((object)parent != null && parent.m_Destroyed) parent = null;
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var copy = CloneTree(srcGo, map);
                copy.name = srcGo.name + "(Clone)";
                var src = srcGo.m_Transform; var dst = copy.m_Transform;
                if ((object)parent != null)
                {
                    dst.m_Parent = parent; parent.m_Children.Add(dst);
                    if (pos.HasValue) { dst.position = pos.Value; dst.rotation = rot ?? Quaternion.identity; }
                    else if (worldStays) { dst.position = src.position; dst.rotation = src.rotation; }
                }
                else if (pos.HasValue) { dst.localPosition = pos.Value; dst.m_LocalRotation = rot ?? Quaternion.identity; }
                else if ((object)src.m_Parent != null) { dst.localPosition = src.position; dst.m_LocalRotation = src.rotation; dst.m_LocalScale = src.lossyScale; }
                copy.m_IsAsset = false;
                if ((object)parent != null) Engine.SendTransformMessage(parent, "OnTransformChildrenChanged");
                if (copy.activeInHierarchy) Engine.ActivateTree(copy);
                return map[original];
            }
            return CloneAsset(original);
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            var root = CopyObject(src, null, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, map, 0);
            return root;
        }

        private static GameObject CopyObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, (object)parent == null, src.m_Transform is RectTransform);
            go.m_ActiveSelf = src.m_ActiveSelf; go.m_Placeholder = src.m_Placeholder; go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
            map[src] = go;
            var st = src.m_Transform; var dt = go.m_Transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr) ((RectTransform)dt).CopyRectFrom(sr);
            if ((object)parent != null) { dt.m_Parent = parent; parent.m_Children.Add(dt); }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = Engine.CreateComponent(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in st.m_Children) CopyObject(ch.m_GameObject, dt, map, pairs);
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            var t = original.GetType();
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(t, true);
                CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                Engine.CallMessage(copy, "Awake"); Engine.CallMessage(copy, "OnEnable");
                return copy;
            }
            // Any asset other than a ScriptableObject is copied shallowly with MemberwiseClone, so
            // objects it references stay shared between the original and the copy unless OnCloned
            // replaces them. Unity duplicates the asset through its own serialization instead.
            copy = (Object)MemberwiseCloneOf(original);
            copy.m_InstanceID = new Object().m_InstanceID;
            copy.m_Destroyed = false; copy.m_DestroyPending = false;
            copy.name = original.name + "(Clone)";
            if (copy is IClonedAsset ca) ca.OnCloned();
            return copy;
        }
        private static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object MemberwiseCloneOf(object o) => s_MemberwiseClone.Invoke(o, null);

        // ---------------------------------------------------------------- serialized fields
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity would serialize on this type (and its bases up to Component/Object).</summary>
        internal static FieldInfo[] SerializedFields(Type type) => s_Fields.GetOrAdd(type, t =>
        {
            var l = new List<FieldInfo>();
            for (var tt = t; tt != null && tt != typeof(Object) && tt != typeof(Component) && tt != typeof(object); tt = tt.BaseType)
                foreach (var f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    l.Add(f);
                }
            return l.ToArray();
        });

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }
        private static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
            if (t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."))) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            if (src is ISerializationCallbackReceiver sr) try { sr.OnBeforeSerialize(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map, depth) ?? DefaultFor(f.FieldType, depth));
            if (dst is ISerializationCallbackReceiver dr) try { dr.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>What Unity's serializer leaves in a serialized field that holds null: "" for strings, empty
        /// arrays and lists, a default-built object for [Serializable] classes (engine objects stay null).</summary>
        internal static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth > 7 || t.IsAbstract) return null;
            try
            {
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                var o = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
                ApplyDefaults(o, depth + 1);
                return o;
            }
            catch { return null; }
        }
        /// <summary>Fills the null serialized fields of a new object as Unity's serializer does (AddComponent, CreateInstance).</summary>
        internal static void ApplyDefaults(object o, int depth = 0)
        {
            if (o == null || depth > 7) return;
            foreach (var f in SerializedFields(o.GetType()))
                if (f.GetValue(o) == null) { var d = DefaultFor(f.FieldType, depth); if (d != null) f.SetValue(o, d); }
        }

        /// <summary>
        /// The declared parameter is ignored, and the copy is built from the value's runtime type,
        /// so a derived object in a base-typed field stays derived. Unity's serializer stores a
        /// plain [Serializable] field as its declared type and drops the derived part, except under
        /// [SerializeReference].
        /// </summary>
        private static object CloneValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (depth > 10) return null;
            if (v is Array arr)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CloneValue(arr.GetValue(i), et, map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CloneValue(e, et, map, depth + 1));
                return nl;
            }
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return v;
            object copy;
            if (t.IsValueType) copy = Activator.CreateInstance(t);
            else
            {
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            }
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }

    /// <summary>An asset that needs to fix itself up after Instantiate made a memberwise copy of it.</summary>
    internal interface IClonedAsset { void OnCloned(); }
}

// Stand-in for the Unity engine: Resources. Looks up, in order: assets registered by Engine.RegisterPrefab /
// RegisterAsset (by full path or by last path part, with or without extension); files under
// <dataPath>/Resources (text assets, PNG/JPG textures and sprites); else a blank placeholder (missing art)
// of the asked type. A GameObject asked under a name that is a component type's name ("UI/PanelLogin" ->
// class PanelLogin) is a prefab carrying that component, whose serialized GameObject/Component fields hold
// blank placeholder children of their types (a few levels deep), so that screens open. Results are cached:
// the same path gives the same asset, as in Unity. TextAsset is the one kind that stays null when missing.
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        private static readonly object s_Lock = new object();

        private static readonly Dictionary<string, GameObject> s_PlaceholderPrefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        internal static void ResetState() { lock (s_Lock) { s_Registered.Clear(); s_Cache.Clear(); s_PlaceholderPrefabs.Clear(); } }
        /// <summary>Registers under the name as given and without its extension ("UIRoot.prefab" is found as "UIRoot" too).</summary>
        internal static void Register(string name, Object asset)
        {
            lock (s_Lock) { s_Registered[Norm(name)] = asset; s_Registered[StripExt(Norm(name))] = asset; s_Cache.Clear(); }
        }

        private static string Norm(string p)
        {
            p = (p ?? "").Replace('\\', '/').Trim('/');
            return p;
        }
        private static string StripExt(string p) { int dot = p.LastIndexOf('.'), slash = p.LastIndexOf('/'); return dot > slash ? p.Substring(0, dot) : p; }
        private static string LastPart(string p) { int slash = p.LastIndexOf('/'); return slash >= 0 ? p.Substring(slash + 1) : p; }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            if (systemTypeInstance == null) systemTypeInstance = typeof(Object);
            string p = Norm(path);
            lock (s_Lock)
            {
                if (s_Cache.TryGetValue((p, systemTypeInstance), out var cached) && cached) return cached;
                var r = Find(p, systemTypeInstance);
                if ((object)r != null) s_Cache[(p, systemTypeInstance)] = r;
                return r;
            }
        }

        private static Object Find(string p, Type type)
        {
            foreach (var key in new[] { p, StripExt(p), LastPart(p), StripExt(LastPart(p)) })
                if (s_Registered.TryGetValue(key, out var reg) && reg)
                {
                    var fit = Fit(reg, type);
                    if ((object)fit != null) return fit;
                }
            var file = FromFile(p, type);
            if ((object)file != null) return file;
            return Placeholder(StripExt(LastPart(p)), type);
        }

        private static Object Fit(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.Peek(type);
            // A texture asked for as a Sprite always gets a new whole-texture sprite with a
            // centred pivot, and Load caches it per path and type so repeat loads return that same
            // sprite; Unity gives a sprite only for a texture imported as one, and null for a
            // plain texture.
            if (o is Texture2D tex && type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            return null;
        }

        private static Object FromFile(string p, Type type)
        {
            // Files are read at run time from the one folder <dataPath>/Resources, whereas Unity
            // serves assets built from every folder named Resources anywhere under Assets, so a
            // file kept in any other Resources folder is not found here.
            string dir = Path.Combine(Application.dataPath, "Resources");
            string baseName = Path.Combine(dir, StripExt(p));
            string folder = Path.GetDirectoryName(baseName);
            if (!Directory.Exists(folder)) return null;
            string stem = Path.GetFileName(baseName);
            foreach (var f in Directory.GetFiles(folder, stem + ".*"))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
                if (image && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite) || type == typeof(Object)))
                {
                    var tex = new Texture2D(2, 2) { name = stem };
                    if (!tex.LoadImage(File.ReadAllBytes(f))) continue;
                    return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
                }
                if (!image && (type == typeof(TextAsset) || type == typeof(Object)))
                    return new TextAsset(File.ReadAllBytes(f)) { name = stem };
            }
            return null;
        }

        private static Object Placeholder(string name, Type type)
        {
            if (type == typeof(TextAsset)) return null;
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // one placeholder prefab per name, whatever type it is asked as (as one asset in Unity)
                if (!s_PlaceholderPrefabs.TryGetValue(name, out var go) || !go)
                    s_PlaceholderPrefabs[name] = go = Placeholders.CreatePrefab(name, FindTypeByName(name, typeof(Component)));
                if (type == typeof(Object) || type == typeof(GameObject)) return go;
                var c = go.Peek(type);
                if ((object)c != null) return c;
                var concrete = type.IsAbstract ? Placeholders.Concrete(type) : type;
                return concrete == null ? null : Placeholders.CreatePrefab(name, concrete).GetComponent(type);
            }
            if (type == typeof(Sprite)) return Placeholders.BlankSprite(name);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(type); so.name = name; return so;
            }
            if (type == typeof(Material)) return new Material(Shader.Find("UI/Default")) { name = name };
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type.IsAbstract) return null;
            try
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            catch (MissingMethodException) { return null; }
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            foreach (var o in LoadAll(path, typeof(T))) l.Add((T)o);
            return l.ToArray();
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string p = Norm(path);
            var l = new List<Object>();
            lock (s_Lock)
                foreach (var kv in s_Registered)
                    if (p.Length == 0 || kv.Key.Equals(p, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        var fit = Fit(kv.Value, systemTypeInstance);
                        if ((object)fit != null && !l.Contains(fit)) l.Add(fit);
                    }
            string dir = Path.Combine(Application.dataPath, "Resources", p);
            // Only a folder path reads files from disk: a path naming a single file finds no
            // folder and adds nothing but registered assets, while Unity returns every asset
            // inside that file, such as each sprite of a sliced texture.
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    string rel = Path.GetRelativePath(Path.Combine(Application.dataPath, "Resources"), f).Replace('\\', '/');
                    var o = Load(StripExt(rel), systemTypeInstance);
                    if ((object)o != null && !l.Contains(o) && Path.GetExtension(f).Length > 0 && FromFileKind(f, systemTypeInstance)) l.Add(o);
                }
            return l.ToArray();
        }
        private static bool FromFileKind(string f, Type t)
        {
            string ext = Path.GetExtension(f).ToLowerInvariant();
            bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            return image ? (t == typeof(Object) || t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(Texture)) : (t == typeof(Object) || t == typeof(TextAsset));
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded at once, during this call, so asset is already set and only
            // isDone waits for the next frame; Unity loads it in the background and the request
            // finishes later.
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            Engine.AddPendingOperation(r);
            return r;
        }

        // ---------------------------------------------------------------- type lookup
        private static readonly ConcurrentDictionary<(string, Type), Type> s_Types = new ConcurrentDictionary<(string, Type), Type>();
        /// <summary>A loaded, non-abstract class named so (simple or full name) deriving from baseType; game assemblies first.</summary>
        internal static Type FindTypeByName(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return s_Types.GetOrAdd((name, baseType), k =>
            {
                Type stubHit = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic) continue;
                    string an = asm.GetName().Name;
                    if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "mscorlib" || an == "netstandard") continue;
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (var t in types)
                    {
                        if (t == null || t.IsAbstract || t.ContainsGenericParameters || !k.Item2.IsAssignableFrom(t)) continue;
                        if (t.Name != k.Item1 && t.FullName != k.Item1) continue;
                        if (asm == typeof(Resources).Assembly) { stubHit ??= t; continue; }
                        return t;
                    }
                }
                return stubHit;
            });
        }
    }

    /// <summary>Builds the blank placeholder assets (missing art and prefabs).</summary>
    internal static class Placeholders
    {
        private const int MaxDepth = 3;
        private const int MaxObjects = 1500;

        internal static Sprite BlankSprite(string name)
        {
            var tex = new Texture2D(2, 2) { name = name };
            var s = Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        internal static GameObject CreatePrefab(string name, Type componentType)
        {
            var go = new GameObject(name, true, true) { m_Placeholder = true };
            if (componentType != null)
            {
                var c = Engine.AddComponent(go, componentType);
                if ((object)c != null)
                {
                    int budget = MaxObjects;
                    s_Ancestors.Add(c);
                    Fill(c, go, 0, new HashSet<Type> { componentType }, ref budget);
                    s_Ancestors.RemoveAt(s_Ancestors.Count - 1);
                }
            }
            return go;
        }

        /// <summary>A missing component asked of a placeholder object: a blank one of that (or a concrete engine) type.</summary>
        internal static Component Grow(GameObject go, Type type)
        {
            // Where Unity gives null for a component an object lacks, a placeholder object has a
            // blank one added. Transform types and destroyed objects never grow. Starting at depth
            // MaxDepth - 1 fills two levels of fields, not a prefab's four, and the budget allows
            // 200 new child objects rather than 1500.
            if (go.m_Destroyed || !typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type)) return null;
            var concrete = Concrete(type);
            if (concrete == null) return null;
            // one control to an object: a button asked whether it is also an input field is not
            if (typeof(UI.Selectable).IsAssignableFrom(concrete) && go.GetComponents<UI.Selectable>().Any(x => !concrete.IsInstanceOfType(x))) return null;
            var c = Engine.AddComponent(go, concrete, false);
            if ((object)c == null || c is Transform) return c;
            int budget = 200;
            s_Ancestors.Add(c);
            Fill(c, go, MaxDepth - 1, new HashSet<Type> { concrete }, ref budget);
            s_Ancestors.RemoveAt(s_Ancestors.Count - 1);
            if (go.activeInHierarchy) Engine.ActivateComponent(c);
            return c;
        }
        /// <summary>A missing child asked of a placeholder object (Transform.Find / GetChild): a blank one.</summary>
        internal static Transform GrowChild(Transform parent, string name)
        {
            var child = new GameObject(name, false, true) { m_Placeholder = true };
            child.m_Transform.SetParent(parent, false);
            return child.m_Transform;
        }

        private static GameObject NewChild(GameObject owner, string name)
        {
            var child = new GameObject(name, false, true) { m_Placeholder = true };
            child.m_Transform.m_Parent = owner.m_Transform;
            owner.m_Transform.m_Children.Add(child.m_Transform);
            return child;
        }

        private static readonly List<Component> s_Ancestors = new List<Component>();

        /// <summary>
        /// Unity has no objects like these, since a missing prefab loads as null. Here each null
        /// GameObject or component field gets a blank child named after the field, plain class
        /// fields are built and filled in place, and null arrays and lists become empty. path holds
        /// the types open on the current chain so no type fills itself again; depth stops at
        /// MaxDepth, and budget counts the children made.
        /// </summary>
        private static void Fill(object target, GameObject owner, int depth, HashSet<Type> path, ref int budget)
        {
            foreach (var f in Cloner.SerializedFields(target.GetType()))
            {
                if (budget <= 0) return;
                var ft = f.FieldType; var v = f.GetValue(target);
                // a toggle's group (the stand-in's or a toggle built on Selectable) is left empty, as on Unity's default controls
                if (typeof(UI.Selectable).IsAssignableFrom(f.DeclaringType) && ft.Name.EndsWith("ToggleGroup")) continue;
                if (ft == typeof(GameObject))
                {
                    if (!(v as Object)) { f.SetValue(target, NewChild(owner, f.Name)); budget--; }
                }
                else if (typeof(Component).IsAssignableFrom(ft))
                {
                    if (v as Object) continue;
                    // a field of a type that a component higher up the prefab has points back at it, as prefabs wire them
                    var back = s_Ancestors.FindLast(ft.IsInstanceOfType);
                    if ((object)back != null) { f.SetValue(target, back); continue; }
                    var concrete = Concrete(ft);
                    if (concrete == null) continue;
                    var child = NewChild(owner, f.Name); budget--;
                    Component c;
                    if (typeof(Transform).IsAssignableFrom(concrete)) c = child.m_Transform;
                    else c = Engine.AddComponent(child, concrete);
                    if ((object)c == null || !ft.IsInstanceOfType(c)) continue;
                    f.SetValue(target, c);
                    if (!(c is Transform) && depth < MaxDepth && path.Add(concrete)) { s_Ancestors.Add(c); Fill(c, child, depth + 1, path, ref budget); s_Ancestors.RemoveAt(s_Ancestors.Count - 1); path.Remove(concrete); }
                }
                else if (typeof(Object).IsAssignableFrom(ft)) continue;
                else if (ft.IsArray) { if (v == null) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0)); }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { if (v == null) f.SetValue(target, Activator.CreateInstance(ft)); }
                else if (ft.IsClass && ft != typeof(string))
                {
                    if (v == null)
                    {
                        var ctor = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                        if (ctor == null) continue;
                        try { v = ctor.Invoke(null); } catch { continue; }
                        f.SetValue(target, v);
                    }
                    if (depth < MaxDepth && path.Add(ft)) { Fill(v, owner, depth + 1, path, ref budget); path.Remove(ft); }
                }
            }
        }

        private static readonly ConcurrentDictionary<Type, Type> s_Concrete = new ConcurrentDictionary<Type, Type>();
        /// <summary>The type itself, or for an abstract component type a concrete one deriving from it (engine ones first).</summary>
        internal static Type Concrete(Type t)
        {
            if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(EventSystems.UIBehaviour)) return null;
            if (!t.IsAbstract && !t.IsInterface) return t;
            return s_Concrete.GetOrAdd(t, k =>
            {
                if (k == typeof(UI.Graphic) || k == typeof(UI.MaskableGraphic)) return typeof(UI.Image);
                // an abstract engine or library type gets one of the stand-ins' own subclasses (UI ones first);
                // an abstract game type stays empty
                var asm = typeof(Resources).Assembly;
                if (k.Assembly != asm) return null;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                Type first = null;
                foreach (var c in types)
                    if (c != null && !c.IsAbstract && !c.ContainsGenericParameters && k.IsAssignableFrom(c) && typeof(Component).IsAssignableFrom(c))
                    {
                        if (c.Name.EndsWith("UGUI") || typeof(UI.Graphic).IsAssignableFrom(c) && first != null && !typeof(UI.Graphic).IsAssignableFrom(first)) first = c;
                        first ??= c;
                    }
                return first;
            });
        }
    }
}

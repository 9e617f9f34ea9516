// Stand-in for the Unity engine: the part that Unity's player does by itself (object registry, life-cycle
// messages, frame loop, deferred Destroy, Invoke, quitting). Not part of Unity's API; the start program and
// the tests drive it.
//
// Public control API (UnityEngine.Engine):
//   Engine.Reset(string dataFolder)        sets the data folder (Application paths, PlayerPrefs file), clears all
//                                          objects (silently, no messages), coroutines, scenes, time, input,
//                                          PlayerPrefs cache, registered prefabs/assets, quit state and the
//                                          handlers of Application's events. Subscribe to Application events after it.
//   Engine.DataFolder                      the data folder set by Reset.
//   Engine.FrameDeltaTime                  unscaled seconds per frame (default 1/60); Time.deltaTime = it * timeScale.
//   Engine.RegisterPrefab(name, go)        Resources.Load(name) / Load<GameObject>(path ending in name) returns go
//                                          (go's tree becomes a prefab asset: out of the scene, no messages).
//   Engine.RegisterAsset(path, asset)      Resources.Load(path) returns asset (any Object: Sprite, TextAsset, ...).
//   Engine.CreatePrefab(name, types...)    a new prefab asset root GameObject (with those components), registered
//                                          under name; build its children with new GameObject + SetParent(root).
//   Engine.RunFrames(n)                    runs n frames (stops early once a quit went through).
//   Engine.RunUntilQuit(maxFrames)         runs frames until Application.Quit is accepted; true if it was.
//   Engine.RunUntil(condition, maxFrames, sleepMilliseconds = 0)  runs frames until condition() holds (checked
//                                          before each frame); true if it did. The sleep leaves time to the
//                                          game's loading tasks (it waits on them frame by frame).
//   Engine.QuitRequested / Engine.ExitCode a quit was accepted (wantsToQuit did not refuse) / its exit code.
//   Engine.FrameCount                      frames run since Reset.
//   Engine.PointerOverUI                   what EventSystem.IsPointerOverGameObject() answers (default false).
//   Input feeding (applied at the start of the next frame, GetKeyDown/Up true for that one frame):
//     Engine.SetKey(KeyCode, bool down), Engine.TapKey(KeyCode) (down one frame, released the next),
//     Engine.SetMouseButton(int, bool), Engine.TapMouseButton(int), Engine.SetMousePosition(Vector3),
//     Engine.SetMouseScroll(Vector2) (one frame), Engine.SetAxis(string, float), Engine.SetInputString(string) (one frame).
//   Engine.Click(GameObject)              a left click on that object as the EventSystem sends it (enter, down, up,
//                                          click, exit, bubbling like Unity); true if a click handler took it.
//   Logging: Engine.EchoLog (print to the console, default true); Engine.GetLog() snapshot of the messages
//     logged since Reset (LogEntry: type, message, stackTrace; the newest 100000 at most); Engine.ClearLog().
//   Engine.OnReset                         event raised at the end of Reset (for other stand-ins' static state).
// Exceptions thrown by a message, Invoke or coroutine are logged with Debug.LogException and the loop goes on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public struct LogEntry
        {
            public LogType type; public string message; public string stackTrace;
            public override string ToString() => type + ": " + message;
        }

        private static readonly object s_Lock = new object();
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static int s_DeadObjects;
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<(Object obj, float time)> s_TimedDestroy = new List<(Object, float)>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<LogEntry> s_Log = new List<LogEntry>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static bool s_InFrame;
        internal static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        private static bool s_QuitAccepted, s_QuitDone;
        private static string s_DataFolder;

        private sealed class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float repeat; public int frame; }

        public static string DataFolder => s_DataFolder ??= Path.Combine(Path.GetTempPath(), "unity-standin-data");
        public static float FrameDeltaTime { get; set; } = 1f / 60f;
        public static bool EchoLog { get; set; } = true;
        public static bool QuitRequested => s_QuitAccepted;
        public static int ExitCode { get; internal set; }
        public static int FrameCount => FrameNumber;
        /// <summary>What EventSystem.IsPointerOverGameObject reports (there is no pointer raycasting); false after Reset.</summary>
        public static bool PointerOverUI { get; set; }
        internal static int FrameNumber;
        public static event Action OnReset;

        // ---------------------------------------------------------------- control
        public static void Reset(string dataFolder)
        {
            lock (s_Lock)
            {
                foreach (var go in s_Objects) { foreach (var c in go.m_Components) c.m_Destroyed = true; go.m_Destroyed = true; }
                foreach (var so in s_ScriptableObjects) so.m_Destroyed = true;
                s_Objects.Clear(); s_DeadObjects = 0; s_Behaviours.Clear(); s_PendingDestroy.Clear(); s_TimedDestroy.Clear(); s_Invokes.Clear();
                s_ScriptableObjects.Clear(); s_Log.Clear(); s_Operations.Clear();
            }
            Coroutines.Clear();
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_InFrame = false; s_QuitAccepted = false; PointerOverUI = false; s_QuitDone = false; ExitCode = 0; FrameNumber = 0;
            s_DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(s_DataFolder);
            Application.ResetState();
            Time.ResetState();
            Input.ResetState();
            PlayerPrefs.ResetState();
            Resources.ResetState();
            SceneManagement.SceneManager.ResetState();
            Debug.ResetState();
            Screen.ResetState();
            EventSystems.EventSystem.ResetState();
            UI.LayoutRebuilder.ResetState();
            UI.Selectable.ResetState();
            UI.StencilMaterial.ClearAll();
            MainThreadContext.Instance.Clear();
            MainThreadContext.Install();
            OnReset?.Invoke();
        }

        public static void RegisterPrefab(string name, GameObject prefab)
        {
            if ((object)prefab == null) throw new ArgumentNullException(nameof(prefab));
            MakeAsset(prefab);
            Resources.Register(name, prefab);
        }
        public static void RegisterAsset(string path, Object asset) => Resources.Register(path, asset);
        /// <summary>A new prefab asset root (out of the scene: components added to it and its children get no
        /// messages until it is instantiated), registered under name.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true, false);
            foreach (var t in components) go.AddComponent(t);
            Resources.Register(name, go);
            return go;
        }

        /// <summary>Takes a GameObject tree out of the scene and makes it a prefab asset.</summary>
        internal static void MakeAsset(GameObject go)
        {
            if ((object)go.transform.parent != null) go.transform.SetParent(null, false);
            if (go.activeInHierarchy) DeactivateTree(go);
            go.m_IsAsset = true;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !s_QuitDone; i++) RunFrame();
        }
        public static bool RunUntilQuit(int maxFrames)
        {
            for (int i = 0; i < maxFrames && !s_QuitDone; i++) RunFrame();
            return s_QuitAccepted;
        }

        /// <summary>Runs frames until condition() is true (checked before each frame) or maxFrames ran; true if it
        /// became true. sleepMilliseconds between frames leaves time to the game's background loading tasks.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames, int sleepMilliseconds = 0)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (s_QuitDone) return false;
                RunFrame();
                if (sleepMilliseconds > 0) Thread.Sleep(sleepMilliseconds);
            }
            return condition();
        }

        public static void SetKey(KeyCode key, bool down) => Input.Feed.SetKey(key, down);
        public static void TapKey(KeyCode key) => Input.Feed.TapKey(key);
        public static void SetMouseButton(int button, bool down) => Input.Feed.SetKey(KeyCode.Mouse0 + button, down);
        public static void TapMouseButton(int button) => Input.Feed.TapKey(KeyCode.Mouse0 + button);
        public static void SetMousePosition(Vector3 position) => Input.Feed.mousePosition = position;
        public static void SetMouseScroll(Vector2 delta) => Input.Feed.scroll = delta;
        public static void SetAxis(string axisName, float value) => Input.Feed.SetAxis(axisName, value);
        public static void SetInputString(string text) => Input.Feed.inputString = text ?? "";

        /// <summary>Clicks target with the left button as the EventSystem would after a raycast hit it: pointer
        /// enter, down (bubbling up to the first handler), up and click (to the object that took the press, if it
        /// is the click handler), exit. Returns true if a click handler got the click.</summary>
        public static bool Click(GameObject target)
        {
            MainThreadContext.Install();
            if (target == null || !target.activeInHierarchy) return false;
            var es = EventSystems.EventSystem.current;
            var pos = (object)target.transform != null ? (Vector2)target.transform.position : Vector2.zero;
            var hit = new EventSystems.RaycastResult { gameObject = target, screenPosition = pos };
            var ed = new EventSystems.PointerEventData(es)
            {
                button = EventSystems.PointerEventData.InputButton.Left, position = pos, pressPosition = pos, clickCount = 1, eligibleForClick = true,
                pointerCurrentRaycast = hit, pointerPressRaycast = hit, pointerEnter = target, rawPointerPress = target, clickTime = Time.unscaledTime,
            };
            var enter = new List<GameObject>();
            for (var t = target.transform; t != null; t = t.parent) { enter.Add(t.gameObject); ed.hovered.Add(t.gameObject); }
            foreach (var g in enter) EventSystems.ExecuteEvents.Execute(g, ed, EventSystems.ExecuteEvents.pointerEnterHandler);
            var clickHandler = EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IPointerClickHandler>(target);
            // Unity's StandaloneInputModule also deselects the current selection when a press
            // lands on another object and sends initializePotentialDrag with the press. Neither
            // happens here, and no drag or drop events follow.
            var pressed = EventSystems.ExecuteEvents.ExecuteHierarchy(target, ed, EventSystems.ExecuteEvents.pointerDownHandler) ?? clickHandler;
            ed.pointerPress = pressed;
            bool clicked = false;
            if (pressed != null)
            {
                EventSystems.ExecuteEvents.Execute(pressed, ed, EventSystems.ExecuteEvents.pointerUpHandler);
                if (pressed == clickHandler) clicked = EventSystems.ExecuteEvents.Execute(clickHandler, ed, EventSystems.ExecuteEvents.pointerClickHandler);
            }
            foreach (var g in enter) if (g != null) EventSystems.ExecuteEvents.Execute(g, ed, EventSystems.ExecuteEvents.pointerExitHandler);
            return clicked;
        }

        public static LogEntry[] GetLog() { lock (s_Log) return s_Log.ToArray(); }
        public static void ClearLog() { lock (s_Log) s_Log.Clear(); }
        internal static void AddLog(LogType type, string message, string stack)
        {
            lock (s_Log)
            {
                if (s_Log.Count >= 100000) s_Log.RemoveRange(0, 10000); // keeps the newest entries on very long runs
                s_Log.Add(new LogEntry { type = type, message = message, stackTrace = stack });
            }
        }

        // ---------------------------------------------------------------- frame loop
        /// <summary>
        /// The main thread's synchronization context, as Unity's player has one: work posted to it (the rest
        /// of an async method, an async void method's exception) runs in the frame loop after Update, and
        /// what it throws is logged.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            public static readonly MainThreadContext Instance = new MainThreadContext();
            private readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public static void Install()
            {
                if (Current != Instance) SetSynchronizationContext(Instance);
            }

            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_MainThreadId) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                    done.Wait();
                }
            }

            public void Run()
            {
                while (m_Queue.TryDequeue(out var work))
                {
                    try { work.Key(work.Value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear()
            {
                while (m_Queue.TryDequeue(out _)) { }
            }
        }

        private static void RunFrame()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            MainThreadContext.Install();
            s_InFrame = true;
            FrameNumber++;
            Time.BeginFrame(FrameDeltaTime);
            Input.BeginFrame();
            Debug.DispatchQueued();
            foreach (var op in s_Operations.ToArray()) if (op.isDone) s_Operations.Remove(op);
            FlushDestroy();
            RunTimedDestroys();
            CompactBehaviours();

            foreach (var mb in s_Behaviours.ToArray())
                if (Runs(mb) && !mb.m_Started) { mb.m_Started = true; if (mb.m_Messages.Start != null) Call(mb, mb.m_Messages.Start); }
            FlushDestroy();
            // FixedUpdate runs exactly once per frame here, right before Update. Unity runs it on
            // its fixed time step, so it may run zero times or several times in one frame.
            foreach (var mb in s_Behaviours.ToArray()) if (mb.m_Messages.FixedUpdate != null && Runs(mb) && mb.m_Started) Call(mb, mb.m_Messages.FixedUpdate);
            foreach (var mb in s_Behaviours.ToArray()) if (mb.m_Messages.Update != null && Runs(mb) && mb.m_Started) Call(mb, mb.m_Messages.Update);
            FlushDestroy();
            RunInvokes();
            MainThreadContext.Instance.Run();
            Coroutines.RunUpdatePhase();
            FlushDestroy();
            foreach (var mb in s_Behaviours.ToArray()) if (mb.m_Messages.LateUpdate != null && Runs(mb) && mb.m_Started) Call(mb, mb.m_Messages.LateUpdate);
            FlushDestroy();
            UI.LayoutRebuilder.RunPending();
            FlushDestroy();
            Coroutines.RunEndOfFrame();
            FlushDestroy();
            Debug.DispatchQueued();
            s_InFrame = false;
            if (s_QuitAccepted && !s_QuitDone) Shutdown();
        }
        private static bool Runs(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_EnabledCalled && mb.m_Enabled;

        private static void CompactBehaviours()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            if (s_DeadObjects > 256 && s_DeadObjects > s_Objects.Count / 2) lock (s_Lock) { s_Objects.RemoveAll(g => g.m_Destroyed); s_DeadObjects = 0; }
        }

        internal static void RequestQuit(int exitCode)
        {
            if (s_QuitAccepted) return;
            if (!Application.AskWantsToQuit()) return;
            s_QuitAccepted = true; ExitCode = exitCode;
            if (!s_InFrame) Shutdown();
        }
        private static void Shutdown()
        {
            s_QuitDone = true;
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed && mb.m_Awoken) CallMessage(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var go in SceneObjects(true)) if ((object)go.transform.parent == null) DestroyNow(go);
            Debug.DispatchQueued();
        }

        internal static void AddPendingOperation(AsyncOperation op) { s_Operations.Add(op); }

        // ---------------------------------------------------------------- registry
        internal static void Register(GameObject go) { lock (s_Lock) s_Objects.Add(go); }
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            lock (s_Lock) foreach (var g in s_Objects) { if (g.m_Destroyed || (object)g.m_Transform.m_Parent != null) continue; if (ReferenceEquals(g.m_Transform, t)) return i; i++; }
            return 0;
        }
        internal static List<GameObject> SceneObjects(bool includeInactive)
        {
            var l = new List<GameObject>();
            lock (s_Lock) foreach (var g in s_Objects) if (!g.m_Destroyed && g.InScene && (includeInactive || g.activeInHierarchy)) l.Add(g);
            return l;
        }
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in s_ScriptableObjects.ToArray()) if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
                yield break;
            }
            foreach (var g in SceneObjects(includeInactive))
            {
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (var c in g.m_Components.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
            }
        }
        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (var g in SceneObjects(false)) if (g.name == name) return g;
                return null;
            }
            bool rooted = name[0] == '/';
            var parts = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (var g in SceneObjects(false))
            {
                if (g.name != parts[0]) continue;
                if (rooted && (object)g.transform.parent != null) continue;
                var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // ---------------------------------------------------------------- components & life cycle
        internal static Component AddComponent(GameObject go, Type type) => AddComponent(go, type, true);
        internal static Component AddComponent(GameObject go, Type type, bool activate)
        {
            if (type == null) throw new ArgumentNullException("componentType");
            if (go.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) EnsureRectTransform(go);
                return go.transform;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type " + type.FullName);
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                var existing = go.Peek(type);
                if ((object)existing != null) { Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!"); return null; }
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && (object)go.Peek(rt) == null && !rt.IsAbstract) AddComponent(go, rt);
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(type)) EnsureRectTransform(go);
            var c = CreateComponent(go, type);
            if (activate && c != null && go.activeInHierarchy) ActivateComponent(c);
            return c;
        }

        /// <summary>Creates the component with go already set (so its constructor sees it), adds it to go; no messages.</summary>
        internal static Component CreateComponent(GameObject go, Type type)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (ctor != null) ctor.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                else { typeof(Object).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null).Invoke(c, null); if (c is Behaviour b) b.m_Enabled = true; }
            }
            catch (Exception e) { Debug.LogException(e, c); }
            c.m_GameObject = go;
            try { Cloner.ApplyDefaults(c); } catch (Exception e) { Debug.LogException(e, c); }
            return c;
        }

        internal static void EnsureRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { m_GameObject = go };
            rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            rt.LocalPos = old.m_LocalPosition;
            if ((object)old.m_Parent != null) { int i = old.m_Parent.m_Children.IndexOf(old); old.m_Parent.m_Children[i] = rt; }
            foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
            old.m_Children.Clear();
            go.m_Transform = rt;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            old.m_Destroyed = true;
        }

        internal static void ActivateTree(GameObject go)
        {
            var list = new List<GameObject>();
            foreach (var t in go.m_Transform.Descendants(false)) list.Add(t.m_GameObject);
            foreach (var g in list)
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.m_Components.ToArray()) ActivateComponent(c);
            }
        }

        internal static void ActivateComponent(Component c)
        {
            if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
            if (!(c is MonoBehaviour mb)) { c.m_Awoken = true; if (c is Behaviour b0) b0.m_EnabledCalled = b0.m_Enabled; return; }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                if (!mb.m_Registered) { mb.m_Registered = true; mb.m_Messages = FrameMessages.For(mb.GetType()); s_Behaviours.Add(mb); }
                CallMessage(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_EnabledCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnabledCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        /// <summary>Called after go (or an ancestor) stopped being active in the hierarchy.</summary>
        internal static void DeactivateTree(GameObject go)
        {
            foreach (var g in WasActiveSubtree(go))
                foreach (var c in g.m_Components.ToArray()) DisableComponent(c);
        }
        private static List<GameObject> WasActiveSubtree(GameObject go)
        {
            var l = new List<GameObject>();
            var stack = new Stack<Transform>(); stack.Push(go.m_Transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop(); l.Add(t.m_GameObject);
                for (int i = t.m_Children.Count - 1; i >= 0; i--) if (t.m_Children[i].m_GameObject.m_ActiveSelf) stack.Push(t.m_Children[i]);
            }
            return l;
        }
        private static void DisableComponent(Component c)
        {
            if (c is Behaviour b && b.m_EnabledCalled)
            {
                b.m_EnabledCalled = false;
                if (b is MonoBehaviour mb0) CallMessage(mb0, "OnDisable");
            }
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if ((object)b.m_GameObject == null || !b.m_Awoken || !b.m_GameObject.activeInHierarchy || b.m_Destroyed) return;
            if (b.m_Enabled && !b.m_EnabledCalled) { b.m_EnabledCalled = true; if (b is MonoBehaviour mb) CallMessage(mb, "OnEnable"); }
            else if (!b.m_Enabled && b.m_EnabledCalled) { b.m_EnabledCalled = false; if (b is MonoBehaviour mb) CallMessage(mb, "OnDisable"); }
        }

        // ---------------------------------------------------------------- destroy
        internal static void ScheduleDestroy(Object obj, float t)
        {
            lock (s_Lock)
            {
                if (t > 0f) { s_TimedDestroy.Add((obj, Time.time + t)); return; }
                if (obj.m_DestroyPending) return;
                obj.m_DestroyPending = true;
                s_PendingDestroy.Add(obj);
            }
        }
        private static void RunTimedDestroys()
        {
            List<Object> due = null;
            lock (s_Lock)
                for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
                    if (Time.time >= s_TimedDestroy[i].time) { (due ??= new List<Object>()).Add(s_TimedDestroy[i].obj); s_TimedDestroy.RemoveAt(i); }
            if (due != null) foreach (var o in due) ScheduleDestroy(o, 0f);
            FlushDestroy();
        }
        internal static void FlushDestroy()
        {
            while (true)
            {
                List<Object> batch;
                lock (s_Lock) { if (s_PendingDestroy.Count == 0) return; batch = s_PendingDestroy; s_PendingDestroy = new List<Object>(); }
                foreach (var o in batch) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                // Destroying a Transform is silently ignored here. Unity also leaves the Transform
                // in place, but it logs an error saying that the GameObject should be destroyed
                // instead.
                case Transform _: break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable"); CallMessage(so, "OnDestroy");
                    so.m_Destroyed = true; break;
                default: obj.m_Destroyed = true; break;
            }
        }
        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            foreach (var t in go.m_Transform.Descendants(true)) all.Add(t.m_GameObject);
            if (go.activeInHierarchy) DeactivateTree(go);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        if (mb.m_Awoken && !mb.m_Destroyed) CallMessage(mb, "OnDestroy");
                        CancelInvoke(mb, null);
                    }
            var p = go.m_Transform.m_Parent;
            if ((object)p != null) { p.m_Children.Remove(go.m_Transform); go.m_Transform.m_Parent = null; }
            lock (s_Lock)
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components) c.m_Destroyed = true;
                    g.m_Destroyed = true; s_DeadObjects++;
                }
            if ((object)p != null && !p.m_Destroyed) SendTransformMessage(p, "OnTransformChildrenChanged");
        }
        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnabledCalled) { mb.m_EnabledCalled = false; CallMessage(mb, "OnDisable"); }
                Coroutines.StopAll(mb);
                if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
                CancelInvoke(mb, null);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---------------------------------------------------------------- messages
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Messages = new ConcurrentDictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMessage(Type type, string name)
        {
            return s_Messages.GetOrAdd((type, name), k =>
            {
                for (var t = k.Item1; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == k.Item2 && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
                return null;
            });
        }
        internal sealed class FrameMessages
        {
            private static readonly ConcurrentDictionary<Type, FrameMessages> s_Cache = new ConcurrentDictionary<Type, FrameMessages>();
            public MethodInfo Start, FixedUpdate, Update, LateUpdate;
            public static FrameMessages For(Type t) => s_Cache.GetOrAdd(t, k => new FrameMessages
            {
                Start = FindMessage(k, "Start"), FixedUpdate = FindMessage(k, "FixedUpdate"), Update = FindMessage(k, "Update"), LateUpdate = FindMessage(k, "LateUpdate")
            });
        }
        private static void Call(MonoBehaviour target, MethodInfo m)
        {
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                // If Update, FixedUpdate or LateUpdate returns an IEnumerator, this starts a new
                // coroutine on every call. Unity rejects such methods with a script error and
                // allows only Start and some other messages to be coroutines.
                if (r is IEnumerator e) target.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        /// <summary>Calls a message by name if the object's class has it; exceptions are logged. Start may be a coroutine.</summary>
        internal static bool CallMessage(Object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e, target); }
            return true;
        }
        internal static void SendTransformMessage(Transform t, string name)
        {
            foreach (var c in t.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) CallMessage(mb, name);
        }
        internal static bool SendMessageTo(MonoBehaviour mb, string name, object value)
        {
            MethodInfo found = null;
            for (var t = mb.GetType(); t != null && found == null && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))) { found = m; break; }
                }
            if (found == null) return false;
            try
            {
                var r = found.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, found.GetParameters().Length == 0 ? null : new[] { value }, null);
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e, mb); }
            return true;
        }
        internal static IEnumerator CallCoroutineMethod(MonoBehaviour mb, string name, object value)
        {
            for (var t = mb.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) return (IEnumerator)m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
                    if (ps.Length == 1) return (IEnumerator)m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null);
                }
            return null;
        }

        // ---------------------------------------------------------------- Invoke
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            if (repeat == 0f) repeat = -1f;
            s_Invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat, frame = FrameNumber });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) => s_Invokes.RemoveAll(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => s_Invokes.Exists(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));
        private static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(inv)) continue;
                if (inv.target.m_Destroyed) { s_Invokes.Remove(inv); continue; }
                if (inv.frame >= FrameNumber || Time.time < inv.time) continue;
                if (inv.repeat > 0f) { inv.time += inv.repeat; inv.frame = FrameNumber; } else s_Invokes.Remove(inv);
                if (!SendMessageTo(inv.target, inv.method, null)) Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }
    }
}

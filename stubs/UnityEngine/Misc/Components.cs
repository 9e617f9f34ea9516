// Stand-in for the Unity engine: the built-in non-UI components as plain data (Camera with its projection
// maths, renderers, lights, particles, animation, audio without sound, colliders) and Physics/Physics2D
// queries (nothing to hit: raycasts return false/empty), Gizmos and GUI drawing (no-ops).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; } = -1f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        private float? m_Aspect;
        public float aspect { get => m_Aspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => m_Aspect = value; }
        /// <summary>
        /// The setter ignores its value, so pixelRect is always derived from rect and the screen or
        /// target size. In Unity, assigning it changes the camera's viewport.
        /// </summary>
        public Rect pixelRect { get { var r = rect; float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; return new Rect(r.x * w, r.y * h, r.width * w, r.height * h); } set { } }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.FindObjects(typeof(Camera), false)) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        /// <summary>
        /// Returns the main camera at all times; in Unity this property is the camera that is
        /// rendering right now and is null outside rendering callbacks.
        /// </summary>
        public static Camera current => main;

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public Matrix4x4 projectionMatrix
        {
            get { float s = orthographicSize, a = aspect; return orthographic ? Matrix4x4.Ortho(-s * a, s * a, -s, s, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, a, nearClipPlane, farClipPlane); }
            // Assignment is ignored, and the getter keeps building the matrix from the camera's
            // fields. In Unity, an assigned matrix is used until ResetProjectionMatrix is called.
            set { }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint(position);
            var c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = c.w == 0f ? 1f : c.w;
            return new Vector3((c.x / w + 1f) * 0.5f, (c.y / w + 1f) * 0.5f, -v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var vp = WorldToViewportPoint(position); var pr = pixelRect;
            return new Vector3(pr.x + vp.x * pr.width, pr.y + vp.y * pr.height, vp.z);
        }
        /// <summary>
        /// The eye argument is ignored. In Unity, a stereo camera uses that eye's view and
        /// projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 v;
            if (orthographic) v = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, -z);
            else { float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); v = new Vector3(nx * z * t * aspect, ny * z * t, -z); }
            return cameraToWorldMatrix.MultiplyPoint(v);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) { var pr = pixelRect; return new Vector3(pr.width == 0 ? 0 : (position.x - pr.x) / pr.width, pr.height == 0 ? 0 : (position.y - pr.y) / pr.height, position.z); }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => ScreenToWorldPoint(position);
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var a = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var b = ScreenToWorldPoint(new Vector3(pos.x, pos.y, farClipPlane));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 pos, MonoOrStereoscopicEye eye) => ScreenPointToRay(pos);
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled and its object is active. In Unity, this is true
        /// only while some camera actually renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Returns the shared first entry as is. In Unity, reading material gives this renderer its
        /// own instance of the material.
        /// </summary>
        public Material material { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
        public int sortingOrder { get; set; }
    }
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public bool isEmpty => m_Values.Count == 0;
        public void Clear() => m_Values.Clear();
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : Color.clear;
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
    }

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc = 4 }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant { get; set; } public float constantMin { get; set; } public float constantMax { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            public float Evaluate(float time) => constant;
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; } public Color colorMin { get; set; } public Color colorMax { get; set; }
            public MinMaxGradient(Color color) { this.color = color; colorMin = color; colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        internal sealed class Data
        {
            public float duration = 5f, startLifetime = 5f;
            public bool loop = true, playOnAwake = true, emissionEnabled = true;
            public Color startColor = Color.white;
        }
        internal Data m_Data = new Data();
        public struct MainModule
        {
            internal ParticleSystem m_PS;
            public float duration { get => m_PS.m_Data.duration; set => m_PS.m_Data.duration = value; }
            public bool loop { get => m_PS.m_Data.loop; set => m_PS.m_Data.loop = value; }
            public bool playOnAwake { get => m_PS.m_Data.playOnAwake; set => m_PS.m_Data.playOnAwake = value; }
            /// <summary>
            /// Only value.color is kept, so a two-colour gradient reads back as a single colour.
            /// Unity keeps the whole gradient.
            /// </summary>
            public MinMaxGradient startColor { get => m_PS.m_Data.startColor; set => m_PS.m_Data.startColor = value.color; }
        }
        public struct EmissionModule
        {
            internal ParticleSystem m_PS;
            public bool enabled { get => m_PS.m_Data.emissionEnabled; set => m_PS.m_Data.emissionEnabled = value; }
        }
        private bool m_Playing, m_Paused;
        private float m_StartTime;
        public MainModule main => new MainModule { m_PS = this };
        public bool isPlaying => m_Playing && !m_Paused && (m_Data.loop || Time.time - m_StartTime < m_Data.duration + m_Data.startLifetime);
        public bool IsAlive() => isPlaying;
        /// <summary>
        /// withChildren is ignored, and only this system is checked. In Unity, passing true also
        /// counts live particles in child systems.
        /// </summary>
        public bool IsAlive(bool withChildren) => isPlaying;
        public float time { get => m_Playing ? Time.time - m_StartTime : 0f; set => m_StartTime = Time.time - value; }
        public float totalTime => time;
        private IEnumerable<ParticleSystem> Family(bool withChildren) { if (!withChildren) { yield return this; yield break; } foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) yield return p; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Family(withChildren)) { p.m_Playing = true; p.m_Paused = false; p.m_StartTime = Time.time; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Family(withChildren)) { p.m_Playing = false; p.m_Paused = false; } }
        /// <summary>
        /// The stop behaviour is ignored, and every call acts as a full stop. In Unity,
        /// StopEmitting leaves existing particles alive until their lifetime ends.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Family(withChildren)) p.m_Paused = true; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
    }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class RuntimeAnimatorController : Object
    {
        internal List<AnimationClip> m_Clips = new List<AnimationClip>();
        public AnimationClip[] animationClips => m_Clips.ToArray();
    }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private RuntimeAnimatorController m_Controller;
        private readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set { m_Controller = value; m_Clips = value != null ? new List<AnimationClip>(value.m_Clips) : new List<AnimationClip>(); } }
    }
    public struct AnimatorStateInfo
    {
        internal int m_Hash; internal float m_Normalized, m_Length, m_Speed; internal bool m_Loop;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;
    }
    public struct AnimatorClipInfo { public AnimationClip clip { get; internal set; } public float weight { get; internal set; } }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private int m_State; private string m_StateName = ""; private float m_StateStart;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => runtimeAnimatorController != null;
        public bool hasBoundPlayables => false;
        public Avatar avatar { get; set; }
        /// <summary>
        /// A simple multiply-by-31 string hash. Its values differ from the hashes Unity produces,
        /// so ids stored or computed with real Unity do not match the ones here.
        /// </summary>
        public static int StringToHash(string name) { unchecked { int h = 0; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored, and the value is set at once. In Unity, the
        /// parameter moves toward the value over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetTrigger(string name) => m_Triggers.Add(StringToHash(name));
        public void ResetTrigger(string name) => m_Triggers.Remove(StringToHash(name));
        /// <summary>
        /// These overloads pass normalizedTime 0, so calling Play again on the current state
        /// restarts it from the beginning. In Unity, the default negative-infinity time leaves a
        /// state that is already playing untouched.
        /// </summary>
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { m_StateName = stateName ?? ""; Play(StringToHash(m_StateName), layer, normalizedTime); }
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; m_StateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * StateLength; }
        /// <summary>
        /// Always true. In Unity, the result depends on whether the controller actually has a state
        /// with that id on that layer.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => true;
        private AnimationClip StateClip { get { if (runtimeAnimatorController == null) return null; foreach (var c in runtimeAnimatorController.animationClips) if (c != null && StringToHash(c.name) == m_State) return c; return null; } }
        private float StateLength { get { var c = StateClip; float l = c != null ? c.length : 0f; return l > 0f ? l : 1f; } }
        public void Update(float deltaTime) { m_StateStart -= deltaTime; }
    }
    public sealed class Avatar : Object { public bool isValid => true; }

    public sealed class AnimationState : TrackedReference
    {
        internal AnimationClip m_Clip;
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length => m_Clip != null ? m_Clip.length : 0f;
        public int layer { get; set; }
        public AnimationClip clip => m_Clip;
        public string name { get; set; }
    }
    public class TrackedReference { }
    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationState m_Playing; private float m_PlayStart;
        public AnimationClip clip { get; set; }
        public bool isPlaying => m_Playing != null && (m_Playing.wrapMode == WrapMode.Loop || Time.time - m_PlayStart < m_Playing.length / Mathf.Max(0.0001f, Mathf.Abs(m_Playing.speed)));
        public AnimationState this[string name] { get { foreach (var s in m_States) if (s.name == name) return s; return null; } }
        public void AddClip(AnimationClip clip, string newName) { RemoveClip(newName); m_States.Add(new AnimationState { m_Clip = clip, name = newName, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default }); }
        public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
        private AnimationState StateFor(string name)
        {
            var s = this[name];
            if (s == null && clip != null && (name == null || clip.name == name)) { AddClip(clip, clip.name); s = this[clip.name]; }
            return s;
        }
        public bool Play() => Play(clip != null ? clip.name : null, PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode) { var s = StateFor(animation); if (s == null) return false; m_Playing = s; s.enabled = true; s.time = 0f; m_PlayStart = Time.time; return true; }
        public void Stop() { if (m_Playing != null) m_Playing.enabled = false; m_Playing = null; }
        public void Stop(string name) { if (m_Playing != null && m_Playing.name == name) Stop(); }
        public void Rewind() { if (m_Playing != null) { m_Playing.time = 0f; m_PlayStart = Time.time; } }
        /// <summary>
        /// The name is ignored, and the state that is playing is rewound. In Unity, only the named
        /// animation is rewound.
        /// </summary>
        public void Rewind(string name) => Rewind();
        /// <summary>
        /// Does nothing. In Unity, it applies the current animation state to the object.
        /// </summary>
        public void Sample() { }
        public bool IsPlaying(string name) => isPlaying && m_Playing.name == name;
        public System.Collections.IEnumerator GetEnumerator() => m_States.GetEnumerator();
    }
    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing, m_Paused; private float m_Start;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        private float ClipLength => clip != null ? clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)) : 0f;
        public bool isPlaying => m_Playing && !m_Paused && (loop || Time.unscaledTime - m_Start < ClipLength);
        public float time { get => m_Playing ? (Time.unscaledTime - m_Start) * pitch : 0f; set => m_Start = Time.unscaledTime - value / Mathf.Max(0.01f, pitch); }
        public void Play() { m_Playing = true; m_Paused = false; m_Start = Time.unscaledTime; }
        /// <summary>
        /// The delay is ignored, and playback starts at once. In Unity, playback starts after the
        /// given delay in samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; m_Paused = false; }
        /// <summary>
        /// Elapsed time is not frozen, so time keeps growing while paused. In Unity, the playback
        /// position holds still during a pause.
        /// </summary>
        public void Pause() { m_Paused = true; }
    }
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // ---------------------------------------------------------------- colliders & physics (nothing to hit)
    public class Collider : Component { public bool enabled { get; set; } = true; public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; } }
    public class Rigidbody : Component { public Vector3 position { get => transform.position; set => transform.position = value; } }
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public virtual bool OverlapPoint(Vector2 point) => false;
    }
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override bool OverlapPoint(Vector2 point)
        {
            var local = (Vector2)transform.InverseTransformPoint(point) - offset;
            return Mathf.Abs(local.x) <= size.x / 2f && Mathf.Abs(local.y) <= size.y / 2f;
        }
    }
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        public override bool OverlapPoint(Vector2 point) => ((Vector2)transform.InverseTransformPoint(point) - offset).magnitude <= radius;
    }
    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] private List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };
        public Vector2[] points { get => m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; set { if (m_Paths.Count == 0) m_Paths.Add(value); else m_Paths[0] = (Vector2[])value.Clone(); } }
        public override bool OverlapPoint(Vector2 point)
        {
            var p = (Vector2)transform.InverseTransformPoint(point) - offset;
            bool inside = false;
            foreach (var path in m_Paths)
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) && p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x) inside = !inside;
            return inside;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray) => false;
        public static bool Raycast(Ray ray, float maxDistance) => false;
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => false;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => new RaycastHit[0];
    }
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => new RaycastHit2D[0];
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) => new RaycastHit2D[0];
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) => new RaycastHit2D[0];
        /// <summary>
        /// Always null, even though the colliders above implement OverlapPoint. In Unity, this call
        /// tests every 2D collider in the scene.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point) => null;
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => null;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public class GUIContent { public string text { get; set; } = ""; public Texture image { get; set; } public string tooltip { get; set; } = ""; public GUIContent() { } public GUIContent(string text) { this.text = text; } public GUIContent(Texture image) { this.image = image; } public static GUIContent none => new GUIContent(); }
    /// <summary>
    /// The copy constructor copies nothing, and fontSize and font are left at their defaults. In
    /// Unity, it copies every setting of the other style.
    /// </summary>
    public sealed class GUIStyle { public GUIStyle() { } public GUIStyle(GUIStyle other) { } public int fontSize { get; set; } public Font font { get; set; } public static GUIStyle none => new GUIStyle(); }
    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, GUIContent content) => false;
        public static bool Toggle(Rect position, bool value, string text) => value;
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum StencilOp { Keep, Zero, Replace, IncrementSaturate, DecrementSaturate, Invert, IncrementWrap, DecrementWrap }
    [System.Flags] public enum ColorWriteMask { Alpha = 1, Blue = 2, Green = 4, Red = 8, All = 15 }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, float> m_Params = new System.Collections.Generic.Dictionary<string, float>();
        /// <summary>
        /// Stores any name and always returns true. In Unity, it returns false when the mixer has
        /// no exposed parameter with that name.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        /// <summary>
        /// Returns false until SetFloat has stored the name. In Unity, an exposed parameter reports
        /// its current value even if it was never set.
        /// </summary>
        public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; internal set; } }
    public class AudioMixerSnapshot : Object { public AudioMixer audioMixer { get; internal set; } }
}

// Stand-in for the Unity engine: Random (seedable, xorshift128 like Unity's), LayerMask, Screen, Cursor,
// SystemInfo, Resolution, GUIUtility clipboard. No display: Screen is a fixed 1920x1080 window
// whose size and mode read back what code sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { [SerializeField] internal uint s0, s1, s2, s3; }
        private static State s_State = Seed(Environment.TickCount);
        private static readonly object s_Lock = new object();
        private static State Seed(int seed)
        {
            var st = new State();
            st.s0 = (uint)seed;
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }
        private static uint Next()
        {
            lock (s_Lock)
            {
                uint t = s_State.s0 ^ (s_State.s0 << 11);
                s_State.s0 = s_State.s1; s_State.s1 = s_State.s2; s_State.s2 = s_State.s3;
                s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
                return s_State.s3;
            }
        }
        public static void InitState(int seed) { lock (s_Lock) s_State = Seed(seed); }
        public static State state { get { lock (s_Lock) return s_State; } set { lock (s_Lock) s_State = value; } }
        /// <summary>[0,1] inclusive, as in Unity.</summary>
        public static float value => (Next() & 0x7FFFFF) / 8388607f;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        /// <summary>[min,max) for ints; returns min when max &lt;= min, as in Unity.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            uint span = (uint)(maxExclusive - minInclusive);
            return minInclusive + (int)(Next() % span);
        }
        public static Vector2 insideUnitCircle { get { float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Knows only these six built-in layer slots. Unity also finds the named layers set in the
        /// project.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName) is int i && i >= 0 && layerName.Length > 0 ? i : -1;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorMode { Auto, ForceSoftware }

    public struct Resolution
    {
        private int m_Width, m_Height, m_RefreshRate;
        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
        public int refreshRate { get => m_RefreshRate; set => m_RefreshRate = value; }
        public override string ToString() => string.Format("{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate);
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;
        public static int width => s_Width;
        public static int height => s_Height;
        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_Mode = value; }
        /// <summary>
        /// Fixed at 1920 x 1080 at 60 Hz, whatever SetResolution sets. Unity reports the display's
        /// actual mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// The refresh rate is dropped here. Unity uses it as the preferred refresh rate in
        /// full-screen modes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { s_Width = width; s_Height = height; s_Mode = fullscreenMode; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) => SetResolution(width, height, fullscreenMode);
        internal static void ResetState() { s_Width = 1920; s_Height = 1080; s_Mode = FullScreenMode.FullScreenWindow; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        /// <summary>
        /// Does nothing in this stub. Unity replaces the mouse cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed 16384. Unity reports the machine's memory in megabytes.
        /// </summary>
        public static int systemMemorySize => 16384;
    }

    public sealed class GUIUtility
    {
        /// <summary>
        /// Only a static string here, starting empty. Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix; }
    }
}

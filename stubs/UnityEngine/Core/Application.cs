// Stand-in for the Unity engine: Application (paths under the stand-in's data folder, platform, Quit with
// wantsToQuit/quitting, log events) and Time (a fixed step per frame: deltaTime = Engine.FrameDeltaTime * timeScale;
// realtimeSinceStartup is the unscaled frame clock, so runs are repeatable).
// Paths: dataPath = <data>/Data, streamingAssetsPath = <data>/Data/StreamingAssets,
//        persistentDataPath = <data>/Persistent, temporaryCachePath = <data>/Temp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
    }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        internal static void ResetState()
        {
            logMessageReceived = null; logMessageReceivedThreaded = null; wantsToQuit = null; quitting = null;
            targetFrameRate = -1; runInBackground = false; backgroundLoadingPriority = ThreadPriority.Normal;
            foreach (var d in new[] { dataPath, streamingAssetsPath, persistentDataPath, temporaryCachePath }) Directory.CreateDirectory(d);
        }
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void RaiseLogThreaded(string condition, string stackTrace, LogType type) => logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        internal static bool AskWantsToQuit()
        {
            var h = wantsToQuit; if (h == null) return true;
            bool ok = true;
            foreach (Func<bool> f in h.GetInvocationList())
                try { ok &= f(); } catch (Exception e) { Debug.LogException(e); }
            return ok;
        }
        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }

        private static string P(string s) => s.Replace('\\', '/');
        public static string dataPath => P(Path.Combine(Engine.DataFolder, "Data"));
        public static string streamingAssetsPath => P(Path.Combine(Engine.DataFolder, "Data", "StreamingAssets"));
        public static string persistentDataPath => P(Path.Combine(Engine.DataFolder, "Persistent"));
        public static string temporaryCachePath => P(Path.Combine(Engine.DataFolder, "Temp"));
        /// <summary>
        /// Unlike Unity, which reports the platform the player actually runs on, this stub always
        /// reports WindowsPlayer.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// These flags are fixed here: isEditor is always false, and isPlaying and isFocused are
        /// always true. In Unity they follow the real editor, play and focus state.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        /// <summary>
        /// This stub always returns "1.0.0", whereas Unity returns the application version set in
        /// the project's player settings.
        /// </summary>
        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void Quit() => Engine.RequestQuit(0);
        public static void Quit(int exitCode) => Engine.RequestQuit(exitCode);
        /// <summary>
        /// The URL is only written to the log and nothing is opened, unlike Unity, which hands it
        /// to the system browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class Time
    {
        private static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount => Engine.FrameNumber;
        public static int captureFramerate { get; set; }
        public static float timeScale
        {
            get => s_TimeScale;
            // Only negative and NaN values are rejected, so values above 100 are stored, although
            // Unity's own range check, quoted in this message, also refuses them.
            set { if (value < 0f || float.IsNaN(value)) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } s_TimeScale = value; }
        }
        internal static void ResetState() { time = 0; deltaTime = 0; unscaledTime = 0; unscaledDeltaTime = 0; s_TimeScale = 1f; fixedDeltaTime = 0.02f; captureFramerate = 0; }
        internal static void BeginFrame(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * s_TimeScale; time += deltaTime;
        }
    }
}

/*
 * Defines the platform-independent lifecycle and achievement API that concrete channels fill in.
 * Init creates the achievement table, then calls the subclass's OnInit, and runs OnInitAchievement
 * only if OnInit reported success. The achievement mutators change local entries and mark them
 * Dirty. The virtual ApplyChange/ApplyReset hooks are where a subclass pushes those changes to its
 * platform. Player data and the achievement table are static, so they are shared by all channels.
 */
using System.Collections.Generic;

namespace Custom.Distribution
{
    public abstract class DistributionChannel
    {
        /// <summary>
        /// Static fields keep their values after Destroy, and every channel instance sees the same
        /// values.
        /// </summary>
        public static ulong PlayerID;
        public static string PlayerName;
        public static AchievementConfig Config;
        public static Dictionary<string, AchievementInfo> AchievementDict;

        public static string PluginRootPath
        {
            get
            {
                if (pluginRootPath == null)
                {
                    // Computed once on first access and cached, for example
                    // "<dataPath>/Plugins/Distribution".
                    pluginRootPath = System.IO.Path.Combine(UnityEngine.Application.dataPath, "Plugins/Distribution");
                }
                return pluginRootPath;
            }
        }
        private static string pluginRootPath = null;

        public bool InitOK { get; protected set; } = false;

        /// <summary>
        /// A second call while InitOK is true only logs a warning. After Destroy, the full setup
        /// runs again.
        /// </summary>
        public virtual bool Init()
        {
            if (InitOK)
            {
                UnityEngine.Debug.LogWarning("Already OK");
                return InitOK;
            }
            // A fresh table is created before OnInit so the subclass fills an empty one. Every
            // achievement method below needs Init to have run first, because the dictionary is
            // null until then.
            AchievementDict = new Dictionary<string, AchievementInfo>();
            OnInit();
            if (InitOK)
            {
                OnInitAchievement();
            }
            return InitOK;
        }
        public virtual void Update()
        {
            if (!InitOK) return;
            OnUpdate();
        }
        public virtual void Destroy()
        {
            OnDestroy();
            // Reset so that Update becomes a no-op and a later Init runs the full setup again.
            InitOK = false;
        }
        protected virtual void OnInit() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnDestroy() { }


        protected virtual void OnInitAchievement() { }

        public void AddAchievement(string name, int value, bool apply = true)
        {
            if (AchievementDict.TryGetValue(name, out AchievementInfo tar))
            {
                // Adds a delta rather than setting a value. For example, progress 3 plus value 2
                // gives 5. Passing apply false batches changes until a later ApplyChange.
                tar.CurProgress += value;
                tar.Dirty = true;
                if (apply)
                {
                    ApplyChange();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("Not Found Achievement : {0}", name);
            }
        }
        public void ChangeAchievement(string name, int curProgress, bool apply)
        {
            if (AchievementDict.TryGetValue(name, out AchievementInfo tar))
            {
                // Sets an absolute progress, unlike AddAchievement's delta.
                tar.CurProgress = curProgress;
                tar.Dirty = true;
                if (apply)
                {
                    ApplyChange();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("Not Found Achievement : {0}", name);
            }
        }
        public void UnlockAchievement(string name, bool apply = true)
        {
            // Unlocks are ignored on Normal difficulty or once the user data has HadDebug set, and
            // nothing is marked Dirty in that case.
            if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty == GameDifficulty.Normal
               || SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.HadDebug)
            {
                return;
            }
            if (AchievementDict.TryGetValue(name, out AchievementInfo tar))
            {
                tar.Achieved = true;
                tar.Dirty = true;
                if (apply)
                {
                    ApplyChange();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("Not Found Achievement : {0}", name);
            }
        }
        public void ResetAchievement()
        {
            foreach (var tar in AchievementDict)
            {
                var info = tar.Value;
                info.Achieved = false;
                info.CurProgress = 0;
                info.Dirty = true;
            }
            // Local entries are zeroed and marked dirty first. ApplyReset then lets the channel
            // clear the platform side.
            ApplyReset();
        }

        public virtual void ApplyChange()
        {

        }
        protected virtual void ApplyReset() { }

    }
}

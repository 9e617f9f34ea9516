/*
 * Wraps the Steam client as a distribution channel and keeps the shared achievement table in step
 * with Steam stats and unlocks. OnInit starts the client, hooks Steam events and fills
 * AchievementDict with one entry per Steam achievement. Base-class mutators mark entries Dirty,
 * and ApplyChange pushes only those entries to Steam. Progress callbacks from Steam overwrite
 * local entries. The config classes at the end describe achievements as serializable data.
 */
using Steamworks;
using Steamworks.Data;
using System;
using UnityEngine;

namespace Custom.Distribution
{
    public class ChannelSteam : DistributionChannel
    {
        public static string ChannelName = "Steam";
        public static string ChannelSymbol = "CHANNEL_STEAM";
        public static string PluginPath = "Steam";
        /// <summary>
        /// Passed to SteamClient.Init as the app identifier, so the Steam session and its stats
        /// belong to this id.
        /// </summary>
        const int Id = 1058770;

        protected override void OnInit()
        {
            // Exceptions are only logged. If one is thrown before InitOK is set, the base Init
            // returns false and the manager quits the game. InitOK is set before the achievement
            // loop, so an exception inside the loop still leaves the channel reported as ready,
            // with a partly filled dictionary.
            try
            {
                SteamClient.Init(Id, true);
                PlayerID = SteamClient.SteamId.AccountId;
                PlayerName = SteamClient.Name;
                // A Steam client shutdown and a duration-control notice both lead to the manager's
                // quit path.
                SteamUtils.OnSteamShutdown += () => { DistributionManager.OnPlatformQuit(); };
                SteamUser.OnDurationControl += (DurationControl c) => { DistributionManager.OnAntiIndulgence(); };
                SteamUserStats.OnAchievementProgress += OnAchievementProgress;
                SteamUserStats.OnUserStatsStored += OnUserStatsStored;
                SteamUserStats.OnUserStatsUnloaded += OnUserStatsUnloaded;
                InitOK = true;
                // Dicitonary
                foreach (var tar in SteamUserStats.Achievements)
                {
                    // Entries are keyed by achievement identifier, and progress comes from a stat
                    // named after it plus "_S" (e.g. "WIN" reads "WIN_S"). MaxProgress stays 0
                    // until an OnAchievementProgress callback fills it.
                    AchievementDict[tar.Identifier] = new AchievementInfo()
                    {
                        Name = tar.Identifier,
                        Achieved = tar.State,
                        Target = tar,
                        CurProgress = SteamUserStats.GetStatInt($"{tar.Identifier}_S")
                    };
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnDestroy()
        {
            SteamClient.Shutdown();
        }

        // Event
        public override void ApplyChange()
        {
            // Only entries with Dirty set are sent, and Dirty is cleared only once Steam accepts
            // every step for that entry, so a failed entry is retried as a whole on the next call.
            foreach (var tar in AchievementDict)
            {
                var achInfo = tar.Value;
                if (achInfo.Dirty)
                {
                    if (achInfo.CurProgress > 0)
                    {
                        // Progress above zero is written to the "<Name>_S" stat and stored before
                        // any unlock. For example, CurProgress 5 on "WIN" calls SetStat("WIN_S",
                        // 5), then StoreStats, and only then Trigger if Achieved is set.
                        if (SteamUserStats.SetStat($"{achInfo.Name}_S", achInfo.CurProgress) && SteamUserStats.StoreStats())
                        {
                            // Trigger is called here when the entry is marked as achieved.
                            if (achInfo.Achieved)
                            {
                                if (!achInfo.Target.Trigger())
                                {
                                    Debug.LogWarningFormat("Apply Achieve Failed:{0}", achInfo.Name);
                                    // Skips the Dirty reset, so the stat write and the trigger
                                    // both run again on the next ApplyChange.
                                    continue;
                                }
                            }
                            achInfo.Dirty = false;
                        }
                        else
                        {
                            // The entry stays dirty, and it is retried on the next ApplyChange.
                            Debug.LogWarningFormat("Apply Progress Failed:{0}", achInfo.Name);
                        }
                    }
                    else if (achInfo.Achieved)
                    {
                        // With zero or negative progress, only the unlock is sent. A dirty entry
                        // that is neither achieved nor above zero is left untouched and stays
                        // dirty.
                        if (achInfo.Target.Trigger())
                        {
                            achInfo.Dirty = false;
                        }
                        else
                        {
                            Debug.LogWarningFormat("Apply Achieve Failed:{0}", achInfo.Name);
                        }
                    }
                }
            }
        }

        protected override void ApplyReset()
        {
            // The true argument makes the reset include achievements too. Dirty is cleared only
            // when Steam reports success; otherwise the entries keep the Dirty flag set by
            // ResetAchievement.
            if (SteamUserStats.ResetAll(true))
            {
                foreach (var tar in AchievementDict)
                    tar.Value.Dirty = false;
            }
        }

        // Callbacks...
        public void OnUserStatsStored(Result result)
        {
        }

        public void OnUserStatsUnloaded(SteamId id)
        {
            Debug.Log("OnUserStatsUnloaded");
        }

        /// <summary>
        /// Steam's values replace the local entry and Dirty is cleared, so any local change to that
        /// entry that was not yet applied is dropped. Identifiers missing from the dictionary are
        /// ignored.
        /// </summary>
        public void OnAchievementProgress(Achievement ach, int curProgress, int maxProgress)
        {
            if(AchievementDict.TryGetValue(ach.Identifier, out AchievementInfo info))
            {
                info.CurProgress = curProgress;
                info.MaxProgress = maxProgress;
                info.Achieved = ach.State;
                info.Dirty = false;
                Debug.LogFormat("OnAchievementProgress - {0}", info.CurProgress);
            }
        }
    }

    // https://partner.steamgames.com/doc/features/achievements/ach_guide#Effective
    public class AchievementInfo
    {
        public string Name;
        public bool Achieved;
        public int CurProgress;           // Stat
        public int MaxProgress;           // StatMax
        /// <summary>
        /// Set by AddAchievement, ChangeAchievement, UnlockAchievement and ResetAchievement;
        /// ApplyChange looks only at entries where this is true.
        /// </summary>
        public bool Dirty;
        public Achievement Target;
    }

    [Serializable]
    public class AchievementDataConfig
    {
        public string Name;
        public bool IsProgress;
        public string StatName;
        public int MaxProgress;
    }

    [Serializable]
    public class AchievementConfig
    {
        public const string FilePath = "";
        public System.Collections.Generic.List<AchievementDataConfig> Datas;
    }
}

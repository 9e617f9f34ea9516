// Stand-in for the Steamworks client library (Facepunch.Steamworks API): the user, stats, utils
// and workshop services. With no Steam client their events never fire, stats read as unset, and
// every store or delete request fails.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamUser
    {
        public static event Action<DurationControl> OnDurationControl;
    }

    public static class SteamUtils
    {
        public static event Action OnSteamShutdown;
    }

    public static class SteamUserStats
    {
        public static event Action<Achievement, int, int> OnAchievementProgress;
        public static event Action<Result> OnUserStatsStored;
        public static event Action<SteamId> OnUserStatsUnloaded;

        public static IEnumerable<Achievement> Achievements => Array.Empty<Achievement>();

        public static int GetStatInt(string name) => 0;
        public static bool SetStat(string name, int value) => false;
        public static bool StoreStats() => false;
        public static bool ResetAll(bool includeAchievements) => false;
    }

    public static class SteamUGC
    {
        public static event Action<Result> OnDownloadItemResult;

        public static Task<bool> DeleteFileAsync(PublishedFileId file) => Task.FromResult(false);
    }
}

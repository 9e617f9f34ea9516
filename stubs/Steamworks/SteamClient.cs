// Stand-in for the Steamworks client library (Facepunch.Steamworks API): there is no Steam here,
// so the client never starts. Init throws as the real one does when Steam is not running,
// IsValid and IsLoggedOn stay false, and reading the signed-in user fails.
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid => false;
        public static bool IsLoggedOn => false;

        public static SteamId SteamId => throw NotRunning();
        public static string Name => throw NotRunning();

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            throw new Exception("Steam client could not start: no Steam on this machine.");
        }

        public static void Shutdown()
        {
        }

        internal static Exception NotRunning()
        {
            return new InvalidOperationException("Steam client is not initialized");
        }
    }
}

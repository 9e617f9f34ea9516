// Stand-in for the Steamworks client library (Facepunch.Steamworks API): there is no Steam here,
// so the client never starts. Init throws as the real one does when Steam is not running,
// IsValid and IsLoggedOn stay false, and the signed-in user reads as the stand-in's own empty user
// (id 0, no name).
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid => false;
        public static bool IsLoggedOn => false;

        public static SteamId SteamId => default;
        public static string Name => string.Empty;

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            throw new Exception("Steam client could not start: no Steam on this machine.");
        }

        public static void Shutdown()
        {
        }
    }
}

// Stand-in for the Steamworks client library (Facepunch.Steamworks API): ids and result codes.
namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public uint AccountId => (uint)(Value & 0xFFFFFFFFul);

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;

        public override string ToString() => Value.ToString();
    }

    public struct Friend
    {
        public SteamId Id;
        /// <summary>
        /// A fixed text here; Facepunch reads the user's persona name from Steam.
        /// </summary>
        public string Name => "[unknown]";

        /// <summary>No Steam client: nothing is learned about the user.</summary>
        public System.Threading.Tasks.Task<bool> RequestInfoAsync() => System.Threading.Tasks.Task.FromResult(false);
    }

    public enum Result
    {
        OK = 1,
        InvalidParameter = 8,
        FileNotFound = 9,
        Timeout = 16,
        NotLoggedOn = 21,
        LimitExceeded = 25,
        DuplicateRequest = 29,
    }
}

namespace Steamworks.Data
{
    public struct PublishedFileId
    {
        public ulong Value;

        public static implicit operator PublishedFileId(ulong value) => new PublishedFileId { Value = value };
        public static implicit operator ulong(PublishedFileId id) => id.Value;

        public override string ToString() => Value.ToString();
    }

    public struct DurationControl
    {
    }

    public struct Achievement
    {
        public string Identifier { get; internal set; }
        /// <summary>
        /// Always false here; Facepunch asks Steam whether the achievement is unlocked.
        /// </summary>
        public bool State => false;

        /// <summary>Unlocking needs the Steam client, so it fails here.</summary>
        public bool Trigger(bool apply = true) => false;
    }
}

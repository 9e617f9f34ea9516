// Stand-in for the Steamworks client library (Facepunch.Steamworks API): workshop queries, items
// and uploads. Without Steam a query gives an empty page, an item can't be fetched, and an
// upload or download fails.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public enum UgcType
    {
        All = -1,
    }

    public struct Query
    {
        public Query(UgcType type)
        {
        }

        /// <summary>
        /// Each chaining call ignores its argument and returns the query unchanged, unlike
        /// Facepunch.Steamworks, where it records the filter or sort order for the request.
        /// </summary>
        public Query WithLongDescription(bool value) => this;
        public Query WhereUserPublished(SteamId user) => this;
        public Query WhereUserSubscribed(SteamId user) => this;
        public Query SortBySubscriptionDate() => this;
        public Query RankedByPublicationDate() => this;
        public Query RankedByTotalUniqueSubscriptions() => this;
        public Query RankedByTrend() => this;
        public Query WithTag(string tag) => this;
        public Query WithFileId(params PublishedFileId[] files) => this;

        /// <summary>No Steam client: the page holds no items.</summary>
        public Task<ResultPage?> GetPageAsync(int page = 1) => Task.FromResult<ResultPage?>(new ResultPage());
    }

    public struct ResultPage
    {
        public int ResultCount;
        public int TotalCount;
        /// <summary>
        /// Always empty, whatever ResultCount says; the library's page lists the returned items.
        /// </summary>
        public IEnumerable<Item> Entries => Array.Empty<Item>();
    }

    public struct Item
    {
        public PublishedFileId Id { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public string[] Tags { get; internal set; }
        public Friend Owner { get; internal set; }
        public bool IsPublic { get; internal set; }
        public bool IsFriendsOnly { get; internal set; }
        public bool IsPrivate { get; internal set; }
        public string PreviewImageUrl { get; internal set; }
        public string Url { get; internal set; }
        public ulong NumSubscriptions { get; internal set; }
        public System.DateTime Updated { get; internal set; }
        public bool IsSubscribed => false;
        public bool IsInstalled => false;
        public bool IsDownloading => false;
        public bool IsDownloadPending => false;
        public bool NeedsUpdate => false;
        public float DownloadAmount => 0f;
        public long DownloadBytesTotal => 0;
        public long DownloadBytesDownloaded => 0;
        public string Directory => null;

        /// <summary>
        /// Always null here; the library fetches the item and gives null only when the query fails.
        /// </summary>
        public static Task<Item?> GetAsync(PublishedFileId id, int maxageseconds = 1800) => Task.FromResult<Item?>(null);

        public Task<bool> DownloadAsync(Action<float> progress = null, int milisecondsUpdateDelay = 60, System.Threading.CancellationToken ct = default) => Task.FromResult(false);
        public Task<bool> Subscribe() => Task.FromResult(false);
        public Task<bool> Unsubscribe() => Task.FromResult(false);
        public Task<Result?> Vote(bool up) => Task.FromResult<Result?>(null);
    }

    public struct PublishResult
    {
        public bool Success => Result == Result.OK;
        public Result Result;
        public PublishedFileId FileId;
        public bool NeedsWorkshopAgreement;
    }

    public struct Editor
    {
        public Editor(PublishedFileId fileId)
        {
        }

        public static Editor NewCommunityFile => new Editor(default(PublishedFileId));

        /// <summary>
        /// Like Query, these ignore their arguments, which the library keeps for the upload.
        /// </summary>
        public Editor ForAppId(uint appId) => this;
        public Editor WithTitle(string title) => this;
        public Editor WithDescription(string description) => this;
        public Editor WithContent(string folderName) => this;
        public Editor WithChangeLog(string changeLog) => this;
        public Editor WithPreviewFile(string path) => this;
        public Editor WithPublicVisibility() => this;
        public Editor WithFriendsOnlyVisibility() => this;
        public Editor WithPrivateVisibility() => this;
        public Editor WithTag(string tag) => this;

        /// <summary>No Steam client: the upload fails.</summary>
        public Task<PublishResult> SubmitAsync(IProgress<float> progress = null) => Task.FromResult(new PublishResult { Result = Result.NotLoggedOn });
    }
}

/*
 * Keeps the registry of mods for the editor and for play: mods the signed-in Steam user published,
 * in LocalModDict, and workshop items seen in queries or in the workshop content folder, in
 * UGCModPageCacheDict. PreInit sets the workshop folder, and Init then fills both maps, either
 * from Steam or with a single offline test mod. Editing goes through SwitchEditMod, which sets
 * CurInEditMod and rebuilds the shared long-name maps; create, upload, delete and re-download work
 * on those same entries through Steamworks UGC calls. For play, LoadModsGameData runs each listed
 * mod through every model on worker tasks, applies version fixes, and records the mods that
 * succeed in mEnableModList, which LoadModAssets and UnloadMods then use.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;
using UnityEngine;

namespace Custom.Distribution
{
    /// <summary>
    /// All state is static and shared across callers. LocalModDict and UGCModPageCacheDict stay
    /// null until Init runs; GetModInfo returns null in that case, while most other members index
    /// the maps directly.
    /// </summary>
    public static class ModManager
    {
        public static bool IsUGCSyncOK { get; private set; } = false;
        /// <summary>
        /// Keyed by "{modId}-{simpleFileName}"; for example, mod 123 with file "a.png" gives
        /// "123-a.png" mapped to 123. LoadFileDict fills it, and SwitchEditMod and LoadModsGameData
        /// clear it. It therefore holds only the edited mod, or the mods loaded since the last
        /// clear.
        /// </summary>
        public static Dictionary<string, ulong> LongNameToModIDMap = new Dictionary<string, ulong>();
        /// <summary>
        /// Maps the same long name back to its simple file name; for example, "123-a.png" maps to
        /// "a.png". It is filled and cleared together with LongNameToModIDMap.
        /// </summary>
        public static Dictionary<string, string> LongNameToSimpleNameMap = new Dictionary<string, string>();
        /// <summary>
        /// IDs of the mods that LoadModsGameData loaded without failure, in load order.
        /// LoadModAssets walks this list, and UnloadMods empties it.
        /// </summary>
        public static List<ulong> mEnableModList = new List<ulong>();

        /// <summary>
        /// Entries are marked IsLocal and are edited from their EditorFolder. They come from the
        /// user's published items, from the offline test mod, from LoadDebugMod, or from newly
        /// created mods.
        /// </summary>
        public static Dictionary<ulong, ModInfo> LocalModDict;
        /// <summary>
        /// Workshop items from queries, installs or the workshop content folder. GetModInfo falls
        /// back to this map when an ID is not in LocalModDict.
        /// </summary>
        public static Dictionary<ulong, ModInfo> UGCModPageCacheDict;
        public static ResultPage CurResultPage;
        public static ModInfo CurInEditMod;
        public static string UGCDir;

		/// <summary>
		/// Builds the editor folder path under FileUtil.ModProjectDir; for example, ID 123 gives
		/// ModProjectDir combined with "123/".
		/// </summary>
		public static string  ModIdToEditorFolder(ulong ModId) => Path.Combine(FileUtil.ModProjectDir, ModId + "/");

        //模组主信息def路径及文件名
        public static string MainInfoPath = "ModMainInfo";
        /// <summary>
        /// The shown code reads only the values. Uploads and queries iterate the values and send
        /// each flag's enum name as the tag string.
        /// </summary>
        public static Dictionary<string, Tags> TagsMap = new Dictionary<string, Tags>();

        /// <summary>
        /// Becomes true only on the Steam path of Init; the offline test-mod path leaves it false.
        /// Dispose sets it back to false.
        /// </summary>
        public static bool InitOK { get; private set; } = false;

        /// <summary>
        /// Must run before Init, because LoadLocalUGCMods reads UGCDir while Init runs.
        /// </summary>
        public static void PreInit()
        {
            // Climbs three folders above Application.dataPath into workshop/content, then into a
            // folder named by the same app ID that ForAppId receives elsewhere in this class.
            UGCDir = Application.dataPath + "/../../../workshop/content/" + 1058770u + "/";
        }

        /// <summary>
        /// Returns 0 when no mod is open for editing.
        /// </summary>
        public static ulong CurModID => (ulong)(CurInEditMod == null ? 0 : CurInEditMod.Id);

        /// <summary>
        /// Registers the tag flags, resets both mod maps, then takes one of two paths depending on
        /// whether DistributionManager initialised Steam.
        /// </summary>
        public static void Init()
        {
            TagsMap["character"] = Tags.Character;
            TagsMap["martial"] = Tags.Martial;
            TagsMap["item"] = Tags.Item;
            TagsMap["function"] = Tags.Function;
            TagsMap["quest"] = Tags.Quest;
            TagsMap["comprehensive"] = Tags.Comprehensive;

            // Both maps are recreated here, so calling Init a second time drops every earlier
            // entry.
            CurResultPage = default;
            LocalModDict = new Dictionary<ulong, ModInfo>();
            UGCModPageCacheDict = new Dictionary<ulong, ModInfo>();

            if (!DistributionManager.InitOK)
            {
                Debug.LogWarning("Steam Not Logged, Load Test Mod");
                // Offline path: registers one test mod with ID 1. Its MainInfo carries the current
                // game version, so FixInfo sees a non-zero version when this mod is loaded.
                var Data = new ModInfo(1);
                Data.IsLocal = true;
                Data.MainInfo = new ModMainInfo{ID = 1,Encrypt = false,MainVersion = GlobalConfigManager.VersionConfig.MainVersion
                    ,FunctionVersion = GlobalConfigManager.VersionConfig.FunctionVersion, FixVersion = GlobalConfigManager.VersionConfig.FixVersion};
                LocalModDict[1] = Data;
                Data.Title = "TestMod";
                Data.Desc = "TestMod";
                // Creates the editor folder so that saving and importing into the test mod have a
                // target directory.
                if (!Directory.Exists(Data.EditorFolder))
                {
                    FileUtil.CreateDir(Data.EditorFolder);
                }
            }
            else
            {
                // Removing the handler before adding it keeps exactly one subscription, even if
                // Init runs again.
                SteamUGC.OnDownloadItemResult -= OnDownload;
                SteamUGC.OnDownloadItemResult += OnDownload;

                // CheckLocalMods is async void and is not awaited. InitOK is therefore set before
                // the Steam query returns, and LocalModDict fills in later.
                CheckLocalMods();
                LoadLocalUGCMods();
                InitOK = true;
            }

        }

        /// <summary>
        /// Queries one page (page 1 by default) of items published by the current Steam user.
        /// LocalModDict is cleared only once a result arrives; when the result is null, the
        /// existing entries stay.
        /// </summary>
        public static async void CheckLocalMods(int PageStartAt1 = 1)
        {
            var query = new Steamworks.Ugc.Query(UgcType.All).WithLongDescription(true);
            var result = await query.WhereUserPublished(SteamClient.SteamId).GetPageAsync(PageStartAt1);

            if (result != null)
            {
                LocalModDict.Clear();

                var page = result.Value;
                foreach (var item in page.Entries)
                {
                    // Each item's folder check starts without being awaited, so the downloads for
                    // several mods can run at the same time.
                    CheckLocalFolderAsync(item);
                }
            }
        }

        /// <summary>
        /// Creates or updates the local entry and refreshes it from the workshop item. It loads the
        /// mod's main info file and fills an empty title or description in that file from the
        /// workshop values. When the editor folder is missing, it downloads the item and copies it
        /// into the folder; SyncFromServer stays true during this sync.
        /// </summary>
        public static async Task CheckLocalFolderAsync(Item item)
        {
            var id = item.Id.Value;
            if (!LocalModDict.TryGetValue(id, out var Data))
            {
                Data = new ModInfo(id);
                LocalModDict[item.Id.Value] = Data;
            }
            Data.IsLocal = true;
            Data.FetchFromItem(item);
            // When the main info file is absent or fails to load, MainInfo stays as it was, and
            // may stay null; the check below allows for that.
            LoadMainInfo(Data);
            if (Data.MainInfo != null)
            {
                if (string.IsNullOrEmpty(Data.MainInfo.Title))
                {
                    Data.MainInfo.Title = Data.Title;
                }

                if (string.IsNullOrEmpty(Data.MainInfo.Desc))
                {
                    Data.MainInfo.Desc = Data.Desc;
                }
            }

            // An existing editor folder is left untouched, so local edits are never replaced by
            // server content on this path.
            if (!Directory.Exists(Data.EditorFolder))
            {
                Data.SyncFromServer = true;
                // The download reports its progress fraction into Data.Progresser.Value for the
                // UI.
                var IsSuccess = await item.DownloadAsync(f =>
                {
                    Data.Progresser.Value = f;
                });
                if (IsSuccess)
                {
                    // The copy runs on a worker thread. Data.SyncFromServer stays true until the
                    // copy ends, and UI listeners hear "UpdateModItem" back on the calling thread.
                    var TaskProgress = Task.Run(() =>
                    {
                        FileUtil.CreateDir(Data.EditorFolder);
                        FileUtil.CopyDir(item.Directory, Data.EditorFolder);
                    });
                    await TaskProgress;
                    Data.SyncFromServer = false;
                    EventDispatcher.Broadcast("UpdateModItem", Data);
                }
                else
                {
                    // On a failed download, no folder is created. A later CheckLocalMods call will
                    // find the folder still missing and try again.
                    Data.SyncFromServer = false;
                }
            }
        }

        /// <summary>
        /// Unlike CheckLocalFolderAsync, this replaces MainInfo unconditionally with a new one
        /// built from the workshop title and description and the current game version. It creates
        /// the editor folder only when asked to.
        /// </summary>
        private static ModInfo CreateLocalModData(Item item, bool CreateEditorFolder = false)
        {
            var ID = item.Id.Value;
            if (!LocalModDict.TryGetValue(ID, out var Data))
            {
                Data = new ModInfo(ID);
                LocalModDict[item.Id.Value] = Data;
            }
            Data.IsLocal = true;
            Data.FetchFromItem(item);
            Data.MainInfo = new ModMainInfo { ID = ID, Title = item.Title, Desc = item.Description, Encrypt = false,
                MainVersion = GlobalConfigManager.VersionConfig.MainVersion,
                FunctionVersion = GlobalConfigManager.VersionConfig.FunctionVersion,
                FixVersion = GlobalConfigManager.VersionConfig.FixVersion
            };
            if (CreateEditorFolder)
            {
                FileUtil.CreateDir(Data.EditorFolder);
            }
            return Data;
        }


        /// <summary>
        /// Creates a new workshop item for the app. On success it registers the item as a local
        /// mod, writes its initial data, makes it the edited mod and starts the first upload. On
        /// failure it shows a prompt and returns false.
        /// </summary>
        public static async Task<bool> CreateNewModAsync(string Title, string Desc)
        {
            var result = await Editor.NewCommunityFile
                    .WithTitle(Title)
                    .WithDescription(Desc)
                    .ForAppId(1058770)
                    .SubmitAsync();

            // The Busy panel, opened before this call, is closed as soon as the submit returns,
            // whatever the outcome.
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);

            if (result.Success)
            {
                // submitted
                var ID = result.FileId;

                if (result.NeedsWorkshopAgreement)
                {
                    // need to agree
                }

                // When GetAsync yields null, no local entry is made, yet the method still returns
                // true below.
                var item = await Item.GetAsync(ID);
                if (item != null)
                {
                    // created item for this app
                    var Data = CreateLocalModData(item.GetValueOrDefault(), true);
                    // SaveMod writes the main info file stamped with the current version.
                    // SwitchEditMod must come before SaveAll, because SaveAll reads
                    // CurInEditMod.Id to choose which mod each model saves into.
                    SaveMod(Data);
                    SwitchEditMod(Data.Id);
                    SaveAll();
                    // Busy is reopened for the upload, which is not awaited.
                    // UploadLocalModToServerAsync closes Busy itself on each of its exit paths.
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Busy, "初始化至创意工坊");
                    UploadLocalModToServerAsync(Data.Id,"初始化");

                    // Records the open time for the new mod and saves the user settings right
                    // away.
                    GlobalUserSettingManager.Setting.SetModLastOpenTime(Data.Id);
                    GlobalUserSettingManager.Save();
                }
                Debug.Log(string.Format("创建模组成功 [{0}] {1} : {2}", result.FileId, Title, result.Result));
                return true;
            }
            else
            {
                string msg = string.Format("{0} 创建模组失败: {1}", Title, result.Result);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = msg,
                    Buttons = PromptButton.Yes,
					YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
				});
            }
            return false;
        }

        /// <summary>
        /// Uploads the whole editor folder of a local mod as new content. It returns false without
        /// submitting when the mod is unknown, when a Steam operation for it is still running, or
        /// when the current user is not its owner. Every exit closes the Busy panel, and most exits
        /// also show a prompt.
        /// </summary>
        public static async Task<bool> UploadLocalModToServerAsync(ulong id,string ChangeLog = "")
        {
            if (LocalModDict.TryGetValue(id, out var Data))
            {
                // Progresser.IsRunning is used as a per-mod lock, so only one Steam operation runs
                // per mod at a time.
                if (Data.Progresser.IsRunning)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);
                    string msg = string.Format("当前任务还未完成:{0}", id);
                    return false;
                }

                if (Data.Owner != SteamClient.SteamId)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);
                    string msg = string.Format("当前用户ID:{0}与模组作者信息不符{1}", SteamClient.SteamId, Data.Owner);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = msg,
                        Buttons = PromptButton.Yes,
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                    });
                    return false;
                }

                // SaveMod stamps the current game version into the main info file before the
                // folder is uploaded.
                SaveMod(Data);

                Data.Progresser.IsRunning = true;
                // WithContent points at the editor folder, so everything in EditorFolder becomes
                // the item's content.
                var upd = new Editor(id)
                    .ForAppId(1058770)
                    .WithContent(Data.EditorFolder)
                    .WithChangeLog(ChangeLog);
                // Title, description and preview are sent only when marked dirty, so unchanged
                // values on the server are not overwritten.
                if (Data.TitleDirty)
                {
                    upd = upd.WithTitle(Data.Title);
                }

                if (Data.DescDirty)
                {
                    upd = upd.WithDescription(Data.Desc);
                }

                if (Data.PreviewDirty && !string.IsNullOrEmpty(Data.PreviewFile))
                {
                    upd = upd.WithPreviewFile(Data.PreviewFile);
                }

                // A VisibleType outside these three cases leaves the item's visibility unchanged.
                switch (Data.VisibleType)
                {
                    case VisibleType.Public:
                    {
                        upd = upd.WithPublicVisibility();
                        break;
                    }
                    case VisibleType.FriendOnly:
                    {
                        upd = upd.WithFriendsOnlyVisibility();
                        break;
                    }
                    case VisibleType.Private:
                    {
                        upd = upd.WithPrivateVisibility();
                        break;
                    }
                }

                // Adds one tag for each flag fully contained in Data.Tags. For example, Tags =
                // Character | Item adds two tags, named by the enum's ToString.
                foreach (var t in TagsMap)
                {
                    if ((Data.Tags & t.Value) == t.Value)
                    {
                        upd = upd.WithTag(t.Value.ToString());
                    }
                }
                // Data.Progresser is passed as the progress sink, so upload progress shows on the
                // same object that download progress uses.
                var result = await upd.SubmitAsync(Data.Progresser);
                Data.Progresser.IsRunning = false;
                SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);
                if (result.Success)
                {
                    // Not awaited: the item is re-read in the background, and its dirty flags are
                    // cleared there.
                    RefreshLocalModData(id);
                    string msg = "上传成功";
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = msg,
                        Buttons = PromptButton.Yes,
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                    });
                    return true;
                }
                else
                {
                    string msg = string.Format("上传失败 {0} : {1}。", id, result.Result);
                    // Appends a hint chosen by the failure kind; any other result keeps only the
                    // bare message with the ID and result.
                    if (result.NeedsWorkshopAgreement)
                    {
                        msg += "需要用浏览器登录Steam创意工坊，并同意创意工坊相关协议。";
                    }
                    else if (result.Result == Steamworks.Result.Timeout || result.Result == Steamworks.Result.DuplicateRequest)
                    {
                        msg += "请检查网络连接，稍后再次尝试。";
                    }
                    else if (result.Result == Steamworks.Result.InvalidParameter)
                    {
                        msg += "请检查模组的预览图片，图片需要为PNG格式，且文件名不能包含中文，大小不能超过2MB";
                    }
                    else if (result.Result == Steamworks.Result.LimitExceeded)
                    {
                        msg += "请检查模组的标题是否过长。";
                    }
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = msg,
                        Buttons = PromptButton.Yes,
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                    });
                    return false;
                }
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);
                string msg = string.Format("Upload Mod Not Found For {0}", id);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = msg,
                    Buttons = PromptButton.Yes,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                });
            }
            return false;
        }


        /// <summary>
        /// Deletes the workshop item. Only after Steam confirms does it drop the mod from both maps
        /// and delete its editor and content folders from disk.
        /// </summary>
        public static async void DeleteMod(ulong ID)
        {
            var Operate = await SteamUGC.DeleteFileAsync(ID);
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);
            if (Operate)
            {
                // GetModInfo searches both maps; when neither has the ID, the folders are left
                // alone, but listeners are still notified.
                var Data = GetModInfo(ID);
                if (Data != null)
                {
                    LocalModDict.Remove(ID);
                    UGCModPageCacheDict.Remove(ID);
                    FileUtil.DeleteDir(Data.EditorFolder);
                    FileUtil.DeleteDir(Data.ContentFolder);
                }

                // Deleting the mod being edited switches to ID 0, which takes SwitchEditMod's
                // unload branch when no entry with ID 0 exists.
                if (CurInEditMod != null && ID == CurInEditMod.Id)
                {
                    SwitchEditMod(0);
                }
                EventDispatcher.Broadcast("UpdateLocalMods");
            }
            else
            {
                string msg = "删除失败";
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = msg,
                    Buttons = PromptButton.Yes,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                });
            }
        }

        /// <summary>
        /// Replaces the local editor folder with a fresh copy of the workshop content, then reopens
        /// the mod for editing. Local changes that were not uploaded are lost.
        /// </summary>
        public static async void DeleteAndDownloadMod(ulong ID)
        {
            var Data = GetModInfo(ID);
            if (Data != null)
            {
                Data.SyncFromServer = true;
                var Operate = await Data.Item.DownloadAsync(f =>
                {
                    Data.Progresser.Value = f;
                });
                if (Operate)
                {
                    // Deleting the folder and creating it again before the copy ensures that files
                    // no longer on the server do not survive.
                    FileUtil.DeleteDir(Data.EditorFolder);
                    FileUtil.CreateDir(Data.EditorFolder);
                    FileUtil.CopyDir(Data.Item.Directory, Data.EditorFolder);
                    Data.SyncFromServer = false;

                    // The main info is reloaded because the folder changed, and CheckMainInfo
                    // guarantees it is non-null. SwitchEditMod then reloads the config and file
                    // lists, even if this mod was already the one being edited.
                    LoadMainInfo(Data);
                    CheckMainInfo(Data);
                    SwitchEditMod(ID);
                }
                else
                {
                    Data.SyncFromServer = false;
                }
            }
            else
            {
                string msg = "操作失败";
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = msg,
                    Buttons = PromptButton.Yes,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                });
            }
            // Busy is closed on every path, including when the mod is unknown.
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Busy);
        }

        /// <summary>
        /// Sends only a new title and description, with the same running and owner checks as the
        /// full upload. Problems are logged as warnings rather than shown in prompts.
        /// </summary>
        public static async Task<bool> UpdateLocalModInfoToServerAsync(ulong id, string Title,string Desc)
        {
            if (LocalModDict.TryGetValue(id, out var Data))
            {
                if (Data.Progresser.IsRunning)
                {
                    UnityEngine.Debug.LogWarning(string.Format("Current Has Not Finished Task For {0}", id));
                    return false;
                }

                if (Data.Owner != SteamClient.SteamId)
                {
                    UnityEngine.Debug.LogWarning(string.Format("Upload Mod Not Author For {0}", id));
                    return false;
                }

                Data.Progresser.IsRunning = true;

                var result = await new Editor(id)
                        .WithTitle(Title)
                        .WithDescription(Desc)
                        .ForAppId(1058770)
                        .SubmitAsync();
                Data.Progresser.IsRunning = false;
                if (result.Success)
                {
                    RefreshLocalModData(id);
                    return true;
                }
                else
                {
                    UnityEngine.Debug.LogWarning(string.Format("Upload Mod Failed For {0} : {1}", id, result.Result));
                    return false;
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning(string.Format("Upload Mod Not Found For {0}", id));
            }
            return false;
        }

        /// <summary>
        /// Registers every subfolder of the workshop content folder whose name parses as a non-zero
        /// ulong. For example, "12345" becomes ID 12345, while "abc" and "0" are skipped.
        /// </summary>
        public static void LoadLocalUGCMods()
        {
            var Dirs = FileUtil.GetDirectories(UGCDir);
            if (Dirs != null)
            {
                for (int i = 0; i < Dirs.Length; i++)
                {
                    var IDString = Dirs[i].Name;
                    if (ulong.TryParse(IDString,out var ID))
                    {
                        if (ID != 0)
                        {
                            // Entries already in the cache are kept, so data fetched by a query is
                            // not replaced by this bare folder entry.
                            if (!UGCModPageCacheDict.ContainsKey(ID))
                            {
                                var Data = new ModInfo(ID);
                                // Marking the entry IsLocalUGC makes the IsModExist checks return
                                // true without touching the disk.
                                Data.IsLocalUGC = true;
                                Data.ContentFolder = Dirs[i].FullName;
                                UGCModPageCacheDict[ID] = Data;
                                LoadMainInfo(Data);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one workshop page query with the given ranking, optional subscription filter and
        /// tags. The result goes to listeners through events rather than through the return value.
        /// </summary>
        public static async void UpdateUGCMods(int queryID, bool subscribe, ModSortType sortType, int PageStartAt1, Tags tags)
        {
            var query = new Steamworks.Ugc.Query(UgcType.All).WithLongDescription(true);

            switch (sortType)
            {
                case ModSortType.MostRecent:
                    query = query.RankedByPublicationDate();
                    break;
                case ModSortType.TotalUniqueSubscribers:
                    query = query.RankedByTotalUniqueSubscriptions();
                    break;
                default:
                    query = query.RankedByTrend();
                    break;
            }

            // With subscribe set, the user's subscriptions are selected and the subscription-date
            // sort is added after the ranking chosen above.
            if (subscribe)
                query = query.WhereUserSubscribed(SteamClient.SteamId).SortBySubscriptionDate();

            // A tags value of 0 means no tag filter. Otherwise each flag fully set in tags adds
            // its enum name as a required tag.
            if (tags != 0)
            {
                foreach (var t in TagsMap)
                {
                    if ((tags & t.Value) == t.Value)
                        query = query.WithTag(t.Value.ToString());
                }
            }

            var result = await query.GetPageAsync(PageStartAt1);
            if (result != null && result.Value.ResultCount > 0)
            {
                EventDispatcher.Broadcast("Mod.OnUGCUpdate");
            }
            // Broadcast on every call, even when the result is null or empty, so the listener that
            // issued queryID always receives a reply.
            EventDispatcher.Broadcast("Mod.UpdateModList",queryID, result);
        }

        /// <summary>
        /// Looks up the given workshop IDs and creates or refreshes their cache entries. An empty
        /// list returns before any query is made.
        /// </summary>
        public static async void UpdateUGCMods(List<ulong> modIDList)
        {
            if (modIDList.Count == 0)
                return;
            var query = new Steamworks.Ugc.Query(UgcType.All).WithLongDescription(true);
            PublishedFileId[] ids = new PublishedFileId[modIDList.Count];
            for (int i = 0; i < modIDList.Count; i++)
            {
                ids[i] = new PublishedFileId() { Value = modIDList[i] };
            }
            // Only page 1 of the lookup is read.
            var result = await query.WithFileId(ids).GetPageAsync(1);
            if (result != null && result.Value.ResultCount > 0)
            {
                var page = result.Value;
                foreach (var item in page.Entries)
                {
                    // These entries are non-local, so LoadMainInfo reads them as DataType.Mod
                    // under their mod ID.
                    var Data = CreateUGCItemData(item);
                    LoadMainInfo(Data);
                }
                EventDispatcher.Broadcast("Mod.OnUGCUpdate");
            }
        }

        /// <summary>
        /// Creates or reuses a cache entry and refreshes it from the workshop item. Both local
        /// flags are cleared, so GetDataTypeAndModID reports the entry as Mod, and IsModExist
        /// checks its ContentFolder.
        /// </summary>
        public static ModInfo CreateUGCItemData(Item item)
        {
            var id = item.Id.Value;
            if (!UGCModPageCacheDict.TryGetValue(id, out var Data))
            {
                Data = new ModInfo(id);
                UGCModPageCacheDict[item.Id.Value] = Data;
            }
            Data.IsLocalUGC = false;
            Data.IsLocal = false;
            Data.FetchFromItem(item);
            return Data;
        }

        /// <summary>
        /// Makes sure a cache entry exists, then downloads the item and reports progress into the
        /// entry's Progresser. The download result is not returned.
        /// </summary>
        public static async Task InstallUGCMod(Item item)
        {
            var id = item.Id.Value;
            if (!UGCModPageCacheDict.TryGetValue(id, out var Data))
            {
                UGCModPageCacheDict[id] = Data = new ModInfo(id);
            }
            Data.FetchFromItem(item);
            var Result = await item.DownloadAsync(f =>
            {
                Data.Progresser.Value = f;
            });
        }

        /// <summary>
        /// Subscribes to or unsubscribes from the item, depending on the flag, and returns Steam's
        /// boolean answer.
        /// </summary>
        public static async Task<bool> Subscribe(Item item, bool subscribe = true)
        {
            if (subscribe)
                return await item.Subscribe();
            else
                return await item.Unsubscribe();
        }

        /// <summary>
        /// Passes the vote direction to item.Vote and returns its result.
        /// </summary>
        public static async Task<Result?> Like(Item item,bool vote = true)
        {
            return await item.Vote(vote);
        }
        

        /// <summary>
        /// Re-reads a workshop item and refreshes the local entry from it. Items owned by other
        /// users are ignored.
        /// </summary>
        public static async Task RefreshLocalModData(ulong id)
        {
            var item = await Item.GetAsync(id);
            if (item != null)
            {
                if (item.Value.Owner.Id != SteamClient.SteamId)
                    return;
                if (!LocalModDict.TryGetValue(id, out var Data))
                {
                    Data = new ModInfo(id);
                    // A new entry gets a default MainInfo at version 0.0.0 through CheckMainInfo.
                    CheckMainInfo(Data);
                    LocalModDict[item.Value.Id.Value] = Data;
                }
                Data.IsLocal = true;
                // The server now matches the local data, so every dirty flag is cleared and the
                // next upload will not resend title, description or preview.
                Data.DescDirty = false;
                Data.TitleDirty = false;
                Data.PreviewDirty = false;
                Data.FetchFromItem(item.Value);
            }
        }


        /// <summary>
        /// Only resets InitOK; the maps, the edited mod and the download handler stay as they are.
        /// </summary>
        public static void Dispose()
        {
            InitOK = false;
        }

        /// <summary>
        /// Handler for SteamUGC download results; it only logs the result, with a separate message
        /// for FileNotFound.
        /// </summary>
        private static void OnDownload(Result result)
        {
            if (result == Result.FileNotFound)
            {
                Debug.Log("创意工坊下载结果：未找到文件");
                return;
            }
            Debug.Log(string.Format("创意工坊下载结果：{0}", result));
        }

        /// <summary>
        /// Makes the mod with this ID the edited mod, or clears editing when the ID is not in
        /// LocalModDict. Either way the long-name maps are rebuilt from scratch, and UpdateCurMod
        /// is broadcast.
        /// </summary>
        public static void SwitchEditMod(ulong ID)
        {
            //编辑模组
            if (LocalModDict.TryGetValue(ID, out var Data))
            {
                LongNameToModIDMap.Clear();
                LongNameToSimpleNameMap.Clear();

                if (CurInEditMod != null)
                {
                    // The previous mod's editable assets are unloaded before CurInEditMod is
                    // replaced.
                    EditableAssetsManager.UnloadMod(CurInEditMod, true);
                }
                CurInEditMod = Data;
                Data.LoadConfig();
                LoadFileList(Data);
                // "UnloadModGameData" is sent with 0 here and in UnloadMods. LoadModsGameData
                // sends it with a specific mod ID when that mod fails.
                EventDispatcher.Broadcast<ulong>("UnloadModGameData", 0);
                var ModInfo = GetModInfo(ID);
                if(ModInfo != null)
                    SingletonMonoBehaviour<GlobalManager>.Instance.SwitchEditMod(ModInfo);
                else
                    Debug.LogError("找不到模组：" + ID);
            }
            else
            {
                // Not-found branch, for example SwitchEditMod(0) after a delete: the current mod
                // is unloaded and nothing replaces it.
                LongNameToModIDMap.Clear();
                LongNameToSimpleNameMap.Clear();
                if (CurInEditMod != null)
                {
                    EditableAssetsManager.UnloadMod(CurInEditMod, true);
                    CurInEditMod = null;
                }
                EventDispatcher.Broadcast<ulong>("UnloadModGameData", 0);
            }
            EventDispatcher.Broadcast("UpdateCurMod");
        }

        /// <summary>
        /// Registers the long names of every picture, audio, animation and FX file in the mod's
        /// file list.
        /// </summary>
        public static void LoadFileList(ModInfo Mod)
        {
            var FileList = Mod.FileList;
            LoadFileDict(Mod, FileList.SimpleNamePictureDict);
            LoadFileDict(Mod, FileList.SimpleNameAudioDict);
            LoadFileDict(Mod, FileList.SimpleNameAnimDict);
            LoadFileDict(Mod, FileList.SimpleNameFXDict);
        }
        /// <summary>
        /// Only the keys of Dict are used; each key is a simple file name, which is turned into
        /// "{modId}-{name}" in both shared maps.
        /// </summary>
        private static void LoadFileDict(ModInfo Mod, Dictionary<string, FilePath> Dict)
        {
            foreach (var i in Dict)
            {
                var SimpleFileName = i.Key;
                var LongFileName = $"{Mod.Id}-{SimpleFileName}";
                LongNameToModIDMap[LongFileName] = Mod.Id;
                LongNameToSimpleNameMap[LongFileName] = SimpleFileName;
            }
        }
        /// <summary>
        /// Copies the given files into the matching type subfolder of the edited mod, records each
        /// one in the file list, and saves the config. Returns null when no mod is being edited.
        /// </summary>
        public static List<FilePath> ImportAssetsIntoCurEditMod(List<string> files, EditableAssetType type)
        {
            if (CurInEditMod == null)
            {
                Debug.LogWarning("No In Edit Mod");
                return null;
            }
            string TargetPath = CurInEditMod.EditorFolder;
            ulong ID = CurInEditMod.Id;
            var FileList = CurInEditMod.FileList;
            // Defaults to the animation dictionary. A type outside the four cases copies into the
            // editor folder root, with a FileRelatePath of just the file name.
            var FileDict = FileList.SimpleNameAnimDict;
            string TypeFileName = "";
            
            var Result = new List<FilePath>();
            switch (type)
            {
                case EditableAssetType.Sprite:
                    TargetPath = Path.Combine(TargetPath, "Pic");
                    TypeFileName = "Pic";
                    FileDict = FileList.SimpleNamePictureDict;
                    break;
                case EditableAssetType.Audio:
                    TargetPath = Path.Combine(TargetPath, "Audio");
                    TypeFileName = "Audio";
                    FileDict = FileList.SimpleNameAudioDict;
                    break;
                case EditableAssetType.Anim:
                    TargetPath = Path.Combine(TargetPath, "Anim");
                    TypeFileName = "Anim";
                    FileDict = FileList.SimpleNameAnimDict;
                    break;
                case EditableAssetType.FX:
                    TargetPath = Path.Combine(TargetPath, "FX");
                    TypeFileName = "FX";
                    FileDict = FileList.SimpleNameFXDict;
                    break;
            }
            foreach (string filePath in files)
            {
                string fileName = Path.GetFileName(filePath);
                string newPath = Path.Combine(TargetPath, fileName);
                // The copy is skipped when the source already is the target, which happens when a
                // file inside the folder is imported again.
                if (!FileUtil.NormalizePath(filePath).Equals(FileUtil.NormalizePath(newPath)))
                {
                    FileUtil.CopyFile(filePath, newPath);
                }
                var Info = new FilePath() { SimpleFileName = fileName, FileRelatePath = Path.Combine(TypeFileName, fileName) };
                // Importing a second file with the same name replaces the earlier dictionary
                // entry.
                FileDict[fileName] = Info;
                Result.Add(Info);
            }
            CurInEditMod.SaveConfig();
            return Result;
        }

        #region JsonData
        public static ModInfo GetModInfo(ulong modID)
        {
            if (LocalModDict != null)
            {
                if (!LocalModDict.TryGetValue(modID, out var mod))
                {
                    UGCModPageCacheDict.TryGetValue(modID, out mod);
                }
                return mod;
            }
            return null;
        }
        #endregion

        #region ModGameData
        /// <summary>
        /// Coroutine that loads game data for each listed mod, yielding while worker tasks run so
        /// the main thread keeps drawing. Failures are written to stringBuilder, and skipped mods
        /// to unloadedMods; a null argument for either gets a local list or builder whose contents
        /// are discarded.
        /// </summary>
        public static IEnumerator LoadModsGameData(List<ulong> modIDList, StringBuilder stringBuilder, List<string> unloadedMods)
        {
            LongNameToModIDMap.Clear();
            LongNameToSimpleNameMap.Clear();

            var reportSb = stringBuilder ?? new StringBuilder();
            var unloaded = unloadedMods ?? new List<string>();
            var logSb = Util.GetStringBuilder();
            var seenModIDs = new HashSet<ulong>();
            // A concurrent queue, because worker tasks add errors while the coroutine is between
            // yields.
            var errors = new ConcurrentQueue<string>();
            var heavyModels = new List<IModel>();
            var lightModels = new List<IModel>();
            try
            {
                if (modIDList != null && modIDList.Count > 0)
                {
                    logSb.AppendLine("-----------------模组加载开始-----------------");
                    foreach (var modID in modIDList)
                    {
                        // A duplicate ID in modIDList is processed only once.
                        if (!seenModIDs.Add(modID))
                            continue;

                        var modInfo = GetModInfo(modID);
                        if (modInfo == null)
                        {
                            // Unknown IDs are reported as "{id}-[unknown]" and are not attempted.
                            unloaded.Add($"{modID}-[unknown]");
                            continue;
                        }

                        var modName = modInfo.GetName();
                        EventDispatcher.Broadcast(Events.EventType.Loading_UpdateModName, modName);
                        logSb.AppendLine(modName);
                        // This yield lets the loading screen show the mod name before the heavy
                        // work starts.
                        yield return 1;

                        LoadMainInfo(modInfo);
                        CheckMainInfo(modInfo);

                        // 统计是否有文件偏多的Model
                        int failedModelCount = 0;
                        // Models with fewer than 50 files for this mod share a small worker pool,
                        // and every other model gets its own task. A model whose count throws goes
                        // into neither list and is counted as a failure, which makes the whole mod
                        // fail.
                        heavyModels.Clear();
                        lightModels.Clear();
                        foreach (var model in GlobalManager.ModelList)
                        {
                            try
                            {
                                if (model.GetModFileCount(modInfo) < 50)
                                {
                                    lightModels.Add(model);
                                    continue;
                                }

                                heavyModels.Add(model);
                            }
                            catch (Exception ex)
                            {
                                Interlocked.Increment(ref failedModelCount);
                                errors.Enqueue($"统计模组{modName}的{model.GetType().Name}文件数失败：{ex}");
                                continue;
                            }
                        }

                        // Worker count is min(light models, max(1, cores - 1)). For example, 10
                        // light models on 8 cores gives 7 workers, and 0 light models gives 0
                        // workers.
                        int lightModelWorkerCount = Mathf.Min(lightModels.Count, Mathf.Max(1, Environment.ProcessorCount - 1));
                        // Starts at -1, so the first Interlocked.Increment hands out index 0 and
                        // every light model is claimed exactly once.
                        int nextLightModelIndex = -1;
                        GlobalManager.CurModProgress = 0;
                        // Progress units are one per heavy model, one per light worker and one for
                        // the fix step. For example, 3 heavy models and 7 workers give 11.
                        GlobalManager.MaxModProgress = heavyModels.Count + lightModelWorkerCount + 1;
                        var tasks = new List<Task>(heavyModels.Count + lightModelWorkerCount);
                        foreach (var model in heavyModels)
                        {
                            // The foreach variable is fresh on each iteration, so every task
                            // captures its own model.
                            tasks.Add(Task.Run(() =>
                            {
                                try
                                {
                                    model.LoadModGameData(modInfo);
                                }
                                catch (Exception ex)
                                {
                                    Interlocked.Increment(ref failedModelCount);
                                    errors.Enqueue($"模组{modName}在{model.GetType().Name}加载失败：{ex}");
                                }
                                finally
                                {
                                    Interlocked.Increment(ref GlobalManager.CurModProgress);
                                }
                            }));
                        }
                        for (int workerIndex = 0; workerIndex < lightModelWorkerCount; workerIndex++)
                        {
                            tasks.Add(Task.Run(() =>
                            {
                                while (true)
                                {
                                    // Each worker keeps claiming the next unclaimed index until
                                    // the list runs out.
                                    int currentModelIndex = Interlocked.Increment(ref nextLightModelIndex);
                                    if (currentModelIndex >= lightModels.Count)
                                        break;

                                    var model = lightModels[currentModelIndex];
                                    try
                                    {
                                        model.LoadModGameData(modInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        Interlocked.Increment(ref failedModelCount);
                                        errors.Enqueue($"模组{modName}在{model.GetType().Name}加载失败：{ex}");
                                    }
                                }
                                // A light worker adds progress once, when it finishes, not once
                                // per model it loaded.
                                Interlocked.Increment(ref GlobalManager.CurModProgress);
                            }));
                        }

                        EventDispatcher.Broadcast(Events.EventType.Loading_EnableModProgressUpdate, true);
                        var loadTask = Task.WhenAll(tasks);
                        // The coroutine polls once per frame instead of blocking on the tasks.
                        while (!loadTask.IsCompleted)
                        {
                            yield return 1;
                        }

                        bool isFixed = false;
                        // FixInfo runs with save set to false, so fixes are applied without
                        // saving. The mod config is reloaded only when FixInfo returns true.
                        var fixTask = Task.Run(() =>
                        {
                            try
                            {
                                isFixed = FixInfo(modInfo, false);
                                if (isFixed)
                                {
                                    modInfo.LoadConfig();
                                }
                            }
                            catch (Exception ex)
                            {
                                errors.Enqueue($"模组{modName}修复失败：{ex}");
                            }
                            finally
                            {
                                Interlocked.Increment(ref GlobalManager.CurModProgress);
                            }
                        });

                        while (!fixTask.IsCompleted)
                        {
                            yield return 1;
                        }

                        // Errors are moved into the report on the main thread only after all the
                        // tasks have ended.
                        while (errors.TryDequeue(out var error))
                        {
                            reportSb.AppendLine(error);
                        }

                        // A mod is enabled only when FixInfo returned true and no model failed to
                        // count or load.
                        if (isFixed && failedModelCount == 0)
                        {
                            LoadFileList(modInfo);
                            if (!mEnableModList.Contains(modID))
                            {
                                mEnableModList.Add(modID);
                            }
                        }
                        else
                        {
                            // A failed mod is removed from the enabled list, reported, and its
                            // partially loaded data is unloaded through the event.
                            mEnableModList.Remove(modID);
                            unloaded.Add($"{modID}-{modName}");
                            reportSb.AppendLine($"模组{modID}-{modName}加载失败，已跳过。");
                            EventDispatcher.Broadcast("UnloadModGameData", modID);
                        }

                        EventDispatcher.Broadcast(Events.EventType.Loading_EnableModProgressUpdate, false);
                        yield return 1;
                    }
                    logSb.AppendLine("-----------------模组加载结束-----------------");
                    Debug.Log(logSb.ToString());
                }
            }
            finally
            {
                // Progress and the loading UI are reset after the last mod, or when an exception
                // leaves the loop.
                GlobalManager.CurModProgress = 0;
                GlobalManager.MaxModProgress = 1;
                EventDispatcher.Broadcast(Events.EventType.Loading_EnableModProgressUpdate, false);
                EventDispatcher.Broadcast(Events.EventType.Loading_UpdateModName, string.Empty);
                Util.RecycleStringBuiler(logSb);
            }
        }

        /// <summary>
        /// Loads editable assets for each enabled mod in mEnableModList order, yielding into each
        /// mod's own loading coroutine.
        /// </summary>
        public static IEnumerator LoadModAssets()
        {
            foreach (var modID in mEnableModList)
            {
                var mod = GetModInfo(modID);
                yield return EditableAssetsManager.LoadFromModCoroutine(mod);
            }
        }

        /// <summary>
        /// Broadcasts an unload of all mod game data, unloads the assets of each enabled mod found,
        /// empties the enabled list, then forces a garbage collection.
        /// </summary>
        public static void UnloadMods(bool isEndGame)
        {
            EventDispatcher.Broadcast<ulong>("UnloadModGameData", 0);
            if (mEnableModList.Count > 0)
            {
                foreach (var modID in mEnableModList)
                {
                    var mod = GetModInfo(modID);
                    if (mod != null)
                    {
                        EditableAssetsManager.UnloadMod(mod, isEndGame);
                    }

                }
                mEnableModList.Clear();
            }
            GC.Collect();
        }

        /// <summary>
        /// ID 0 and unknown IDs map to Game data. Otherwise a local mod maps to ModProject and any
        /// other mod to Mod.
        /// </summary>
        public static DataType GetDataTypeByModID(ulong modID)
        {
            if (modID == 0)
            {
                return DataType.Game;
            }

            var modInfo = GetModInfo(modID);
            if (modInfo == null)
            {
                return DataType.Game;
            }

            return modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
        }

        /// <summary>
        /// A null modInfo gives (Game, 0). Otherwise the result pairs the same local test as
        /// GetDataTypeByModID with the mod's ID.
        /// </summary>
        public static (DataType, ulong) GetDataTypeAndModID(ModInfo modInfo)
        {
            ulong modID = 0;
            DataType type;
            if (modInfo == null)
            {
                type = DataType.Game;
            }
            else
            {
                type = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
                modID = modInfo.Id;
            }
            return (type,modID);
        }

        /// <summary>
        /// Reuses an existing entry or builds a debug test entry. The entry is registered and
        /// opened for editing only when its editor folder exists on disk.
        /// </summary>
        public static void LoadDebugMod(ulong id)
        {
            if(!LocalModDict.TryGetValue(id, out var Data))
            {
                Data = new ModInfo(id);
                Data.Title = "TestMod";
                Data.Desc = "TestMod";
                Data.IsLocal = true;
                Data.IsDebug = true;
                
            }

            if (Directory.Exists(Data.EditorFolder))
            {
                LocalModDict[id] = Data;
                LoadMainInfo(Data);
                CheckMainInfo(Data);
                SwitchEditMod(id);
            }
        }

        /// <summary>
        /// Loads the main info file through DataManager, using the type and ID from
        /// GetDataTypeAndModID. A non-empty title or description in the file overrides the entry's
        /// own values.
        /// </summary>
        public static void LoadMainInfo(ModInfo modInfo)
        {
            var (type, modID) = GetDataTypeAndModID(modInfo);
            try
            {
                modInfo.MainInfo = Singleton<DataManager>.Instance.Load<ModMainInfo>(MainInfoPath, type, null, modID);
            }
            catch (Exception e)
            {
                // On an exception, the message is logged and MainInfo keeps its previous value.
                Debug.Log(e.Message);
                return;
            }
            if (modInfo.MainInfo != null)
            {
                if (!string.IsNullOrEmpty(modInfo.MainInfo.Title))
                {
                    modInfo.Title = modInfo.MainInfo.Title;
                }
                if (!string.IsNullOrEmpty(modInfo.MainInfo.Desc))
                {
                    modInfo.Desc = modInfo.MainInfo.Desc;
                }
            }
        }

        //检查MainInfo
        public static void CheckMainInfo(ModInfo modInfo)
        {
            // Gives a missing MainInfo a default with version 0.0.0.
            if (modInfo.MainInfo == null)
            {
                // Version 0.0.0 makes FixInfo reload the file. If the version is still 0 after
                // that, the mod is treated as unfixable and is skipped by LoadModsGameData.
                modInfo.MainInfo = new ModMainInfo { ID = modInfo.Id, Encrypt = false,MainVersion = 0
                    ,FunctionVersion = 0, FixVersion = 0
                };
            }
        }
        
        /// <summary>
        /// Stamps the current game version into MainInfo and writes it as ModProject data. MainInfo
        /// must be non-null.
        /// </summary>
        public static void SaveMod(ModInfo modInfo)
        {
            modInfo.MainInfo.MainVersion = GlobalConfigManager.VersionConfig.MainVersion;
            modInfo.MainInfo.FunctionVersion = GlobalConfigManager.VersionConfig.FunctionVersion;
            modInfo.MainInfo.FixVersion = GlobalConfigManager.VersionConfig.FixVersion;
            Singleton<DataManager>.Instance.Save(MainInfoPath, modInfo.MainInfo, DataType.ModProject, null, modInfo.Id);
        }
        
        /// <summary>
        /// Has each model save its data for the edited mod. CurInEditMod must be set.
        /// </summary>
        public static void SaveAll()
        {
            var id = CurInEditMod.Id;
            foreach (var Model in GlobalManager.ModelList)
            {
                Model.SaveMod(id);
            }
        }
        /// <summary>
        /// Saves the mod config first, then one model per frame, for the edited mod; CurInEditMod
        /// must be set.
        /// </summary>
        public static IEnumerator SaveAllCoroutine()
        {
            CurInEditMod.SaveConfig();
            ulong modID = CurInEditMod.Id;
            foreach (var model in GlobalManager.ModelList)
            {
                model.SaveMod(modID);
                yield return 0;
            }
        }

        
		//对模组内容进行修复。save为 是否保存
        public static bool FixInfo(ModInfo modInfo,bool save)
        {
            // Brings a mod's data up to the current game version by running each later fixer in
            // turn. Returns false only when the mod version stays 0 after reloading.
            var index = 0;
            // Packs the version as main * 1000000 + function * 1000 + fix. For example, 1.2.3
            // gives 1002003.
            var mVersion = modInfo.MainInfo.MainVersion * 1000000 + modInfo.MainInfo.FunctionVersion * 1000 + modInfo.MainInfo.FixVersion;
            if (mVersion == 0)
            {
                //这里偶尔会出现读取异常为0的情况,重新读取一下
                LoadMainInfo(modInfo);
                CheckMainInfo(modInfo);
                mVersion = modInfo.MainInfo.MainVersion * 1000000 + modInfo.MainInfo.FunctionVersion * 1000 + modInfo.MainInfo.FixVersion;
                if (mVersion == 0)
                {
                    return false;
                }
            }

            var gameData = SingletonMonoBehaviour<ArchiveModel>.Instance.mGameData;
            // Counts leading versions that are not above the mod version. For example, with
            // VersionList [1000000, 1002000, 1003000] and mod version 1002003, index becomes 2 and
            // only 1003000 is considered.
            foreach (int version in gameData.VersionList)
            {
                if (mVersion < version)
                {
                    break;
                }
                index++;
            }
            if (index < gameData.VersionList.Count)
            {
                for (int i = index; i < gameData.VersionList.Count; i++)
                {
                    //根据版本号逐次获取修复方法
                    int Version = gameData.VersionList[i];
                    if (gameData.FixModVersionMap.ContainsKey(Version))
                    {
                        Type type = typeof(ModFixer);
                        // The fixer is looked up by name, for example "Fix1003000", as a public
                        // static method on ModFixer. It is invoked with (mod ID, save), so its
                        // parameters must accept those two values.
                        string methodName = "Fix" + Version;
                        System.Reflection.MethodInfo method = type.GetMethod(methodName,System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                        if (method != null)
                        {
                            method.Invoke(null, new object[] { modInfo.Id ,save});
                        }
                    }
                }
                // The main info is saved with the current version only when the caller asked to
                // save and at least one later version existed.
                if (save)
                {
                    SaveMod(modInfo);
                }
            }
            // Returns true even when no fixer ran.
            return true;
        }
        #endregion

        /// <summary>
        /// Returns the first 8 characters of the string that Util.GetMd5Str produces for the
        /// content.
        /// </summary>
        public static string ConvertToPassword(string content)
        {
            string Md5 = Util.GetMd5Str(content);
            string Password = Md5.Substring(0, 8);
            return Password;
        }

        /// <summary>
        /// Shuts down the Steam client.
        /// </summary>
        public static void Shutdown()
        {
            SteamClient.Shutdown();
        }
        /// <summary>
        /// Workshop-folder mods count as present without a disk check. Otherwise a local mod checks
        /// EditorFolder and any other mod checks ContentFolder, and an empty path gives false.
        /// </summary>
        public static bool IsModExist(ModInfo mod)
        {
            if (mod.IsLocalUGC)
            {
                return true;
            }
            else if (mod.IsLocal && !string.IsNullOrEmpty(mod.EditorFolder))
            {
                return FileUtil.IsDirectoryExists(mod.EditorFolder);
            }
            else if (!mod.IsLocal && !string.IsNullOrEmpty(mod.ContentFolder))
            {
                return FileUtil.IsDirectoryExists(mod.ContentFolder);
            }
            return false;
        }

        /// <summary>
        /// Like IsModExist, but checks only EditorFolder, whatever the mod's IsLocal flag.
        /// </summary>
        public static bool IsLocalModExist(ModInfo mod)
        {
            if (mod.IsLocalUGC)
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(mod.EditorFolder))
            {
                return FileUtil.IsDirectoryExists(mod.EditorFolder);
            }
            return false;
        }

        /// <summary>
        /// Like IsModExist, but checks only ContentFolder, whatever the mod's IsLocal flag.
        /// </summary>
        public static bool IsUGCModExist(ModInfo mod)
        {
            if (mod.IsLocalUGC)
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(mod.ContentFolder))
            {
                return FileUtil.IsDirectoryExists(mod.ContentFolder);
            }
            return false;
        }
    }
}

using System;
using Custom;
using Custom.Distribution;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

/// <summary>
/// Holds every known archive keyed by ID and the archive and slot currently in play. It implements
/// IModel explicitly, so the shared model hooks reach it only through that interface. Most IModel
/// hooks are empty here because archive state is read in InitModel rather than from a save folder.
/// </summary>
public class ArchiveModel : ModelBase<ArchiveModel>, IModel
{

    /// <summary>
    /// Assigned in InitModel. LoadGameData uses it to report that the archive game data could not
    /// be fetched.
    /// </summary>
    private ILogService mLogService;

    /// <summary>
    /// Filled by LoadGameData from GlobalManager. Its VersionList and FixVersionMap decide which
    /// migration methods LoadSlotCoroutine invokes after a save is read.
    /// </summary>
    public ArchiveGameData mGameData;

    public const int MaxArchiveCount = 10;

    /// <summary>
    /// InitModel probes exactly this many manual slot folders, numbered 0 to 9. The manual slot
    /// list therefore starts at this length, with null for empty positions.
    /// </summary>
    public const int MaxSlotCount = 10;

    /// <summary>
    /// After an auto save, SaveAuto deletes the first auto slot in the list when the count goes
    /// above this value. With 5 as the limit, a sixth save removes one entry and leaves 5.
    /// </summary>
    public const int MaxAutoSlotCount = 5;

    /// <summary>
    /// The key is the archive ID, which is also the archive's folder name. InitModel fills the map,
    /// SaveGame adds the current archive the first time it is saved, and DeleteArchive removes
    /// entries.
    /// </summary>
    public Dictionary<string, ArchiveData> mArchiveDataMap;

    /// <summary>
    /// In these templates {0} is the archive ID and {1} is a slot number. The "Root" variants end
    /// in a slash and get "{0}" appended later, so each model can format its own file name into the
    /// path. The "Path" variants name the slot's ArchiveSlot metadata file, and the "Dir" variants
    /// name the folder whose subfolders are slots.
    /// </summary>
    public const string ArchivePathFormat = "{0}/Archieve";

    public const string ManualSlotDir = "{0}/Manual";

    /// <summary>
    /// LoadSlotCoroutine uses this folder as the read root for a manual slot, and DeleteManualSlot
    /// deletes it.
    /// </summary>
    public const string ManualSlotRoot = "{0}/Manual/{1}/";

    public const string ManualSlotPath = "{0}/Manual/{1}/ArchiveSlot";

    public const string AutoSlotDir = "{0}/Auto";

    /// <summary>
    /// Auto slot folders are named by a numeric slot ID, not by a position. InitModel therefore
    /// lists and sorts them instead of probing a fixed range.
    /// </summary>
    public const string AutoSlotRoot = "{0}/Auto/{1}/";

    public const string AutoSlotPath = "{0}/Auto/{1}/ArchiveSlot";

    /// <summary>
    /// SaveGame writes everything here first. Only after every write succeeds does it copy the
    /// folder to the real slot location and delete this one.
    /// </summary>
    public const string TempSlotRoot = "{0}/Temp/{1}/";

    public const string TempSlotPath = "{0}/Temp/{1}/ArchiveSlot";

    public const int IronmanSaveInterval = 3;

    /// <summary>
    /// Mod IDs to enable for the next slot load. QuickLoad replaces it with the slot's recorded
    /// mods, and LoadSlotCoroutine passes it both to ModManager and to each model's LoadUserData.
    /// </summary>
    public List<ulong> SelectedModList = new List<ulong>();

    /// <summary>
    /// 当前游戏中使用的存档
    /// </summary>
    public ArchiveData CurArchiveData;

    /// <summary>
    /// 当前游戏中使用的存档槽
    /// </summary>
    public ArchiveSlotData CurSlotData;

    /// <summary>
    /// Rebuilds mArchiveDataMap from disk. An exception while reading one archive is caught and
    /// logged, so the remaining archives still load.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Archive";
        mArchiveDataMap = new Dictionary<string, ArchiveData>();
        using (ListPool<string>.Block(out var dirNameList))
        {
            //每个文件夹的名字就是存档的ID
            Singleton<DataManager>.Instance.GetAllDirName(ref dirNameList);
            // One pass per archive folder. The archive metadata file sits at ArchivePathFormat
            // under that folder.
            for (int i = 0; i < dirNameList.Count; i++)
            {
                var archiveID = dirNameList[i];
                try
                {
                    var path = string.Format(ArchivePathFormat, archiveID);
                    var data = Singleton<DataManager>.Instance.LoadUserData<ArchiveData>(path, false);
                    if (data != null)
                    {
                        // Fix() returning true means the loaded metadata was changed in memory.
                        // The result is written straight back so the file matches what is kept in
                        // the map.
                        if(data.Fix())
                        {
                            Singleton<DataManager>.Instance.Save(path, data, DataType.User);
                        }
                        
                        //加入到当前已加载的存档列表中来
                        mArchiveDataMap[archiveID] = data;

                        // Manual slots are positional: entry j is slot j. A missing or unreadable
                        // slot becomes null, so the list stays exactly MaxSlotCount long and
                        // indexes line up with slot numbers.
                        var manualSlotList = new List<ArchiveSlotData>();
                        const int manualSlotCount = ArchiveModel.MaxSlotCount;
                        for (int j = 0; j < manualSlotCount; j++)
                        {
                            try
                            {
                                string slotDir = string.Format(ManualSlotPath, archiveID, j);
                                var slotData = Singleton<DataManager>.Instance.LoadUserData<ArchiveSlotData>(slotDir, false);
                                if (slotData != null)
                                {
                                    // The slot number comes from the folder that was read, not
                                    // from the file contents, so a moved or stale Index value in
                                    // the file is overwritten.
                                    slotData.Index = j;
                                    manualSlotList.Add(slotData);
                                }
                                else
                                {
                                    //当前存档下指定ID的存档槽不存在，说明用户没有进行过该槽的存档
                                    manualSlotList.Add(null);
                                }
                            }
                            catch (Exception e)
                            {
                                // A corrupt slot still takes its position as null, so later slots
                                // keep their index.
                                manualSlotList.Add(null);
                                Debug.LogFormat("{0}的{1}号手动存档有损坏文件：{2}", data.ID, j, e.Message + "\n" + e.StackTrace);
                            }
                        }

                        data.SetManualSlots(manualSlotList);

                        // Auto slots are only added when they load, so this list can be shorter
                        // than the number of auto slot folders on disk.
                        var autoSlotList = new List<ArchiveSlotData>();
                        var autoSlotDir = string.Format(AutoSlotDir, archiveID);
                        using (ListPool<string>.Block(out var archiveSlotIDList))
                        {
                            int maxAutoSlotID = -1;
                            //存档槽是存档文件的子节点，文件夹的名字就是存档槽的ID
                            Singleton<DataManager>.Instance.GetAllDirName(ref archiveSlotIDList, autoSlotDir);
                            // Sorts by numeric value instead of by string, so "10" comes after
                            // "9". A name that does not parse compares as 0.
                            archiveSlotIDList.Sort((string slotID1Str, string slotID2Str) =>
                            {
                                int.TryParse(slotID1Str, out var slotID1);
                                int.TryParse(slotID2Str, out var slotID2);
                                return slotID1.CompareTo(slotID2);
                            });
                            for (int j = 0; j < archiveSlotIDList.Count; j++)
                            {
                                try
                                {
                                    var slotID = archiveSlotIDList[j];
                                    string slotPath = string.Format(AutoSlotPath, archiveID, slotID);
                                    var slotData = Singleton<DataManager>.Instance.LoadUserData<ArchiveSlotData>(slotPath, false);
                                    if (slotData != null)
                                    {
                                        // The folder name becomes the slot's Index when it parses
                                        // as an integer. Otherwise the Index read from the file is
                                        // kept.
                                        if (int.TryParse(slotID, out var slot_ID))
                                        {
                                            slotData.Index = slot_ID;
                                        }

                                        autoSlotList.Add(slotData);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Debug.LogFormat("{0}的{1}号自动存档有损坏文件：{2}", data.ID, archiveSlotIDList[j], e.Message + "\n" + e.StackTrace);
                                }
                            }

                            // The list is in ascending numeric slot order, so index 0 is the
                            // lowest-numbered auto save. SaveAuto relies on that position when it
                            // trims.
                            data.SetAutoSlots(autoSlotList);
                            //给当前档案赋一个当前存档槽集合中最大的存档槽ID
                            if (archiveSlotIDList.Count > 0)
                            {
                                // After the numeric sort, the last folder name is the highest slot
                                // ID. It is taken even if that slot failed to load. The value
                                // stays -1 when the folder has no subfolders or the last name does
                                // not parse.
                                if (int.TryParse(archiveSlotIDList[archiveSlotIDList.Count - 1], out var curMaxAutoSlotID))
                                {
                                    maxAutoSlotID = curMaxAutoSlotID;
                                }
                            }

                            data.SetMaxAutoSlotID(maxAutoSlotID);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here skips the archive entirely. If it happens after the map
                    // assignment, the archive stays in the map with whatever slots were set before
                    // the exception.
                    Debug.Log("存档出错: " + archiveID + " 异常:" + e.Message);
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Pulls this model's configuration, including the version list used for migrations, from
    /// GlobalManager. On failure it only logs, and mGameData keeps its previous value.
    /// </summary>
    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Archive, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo() { }

    void IModel.AfterLoadGameData() { }

    /// <summary>
    /// Slot data for archives is read in InitModel, so a slot load passes through here without
    /// doing anything.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList) { }

    void IModel.AfterLoadUserData() { }

    /// <summary>
    /// Only the current archive is dropped. CurSlotData keeps its last value until
    /// LoadSlotCoroutine assigns a new one.
    /// </summary>
    void IModel.UnloadUserData()
    {
        CurArchiveData = null;
    }

    /// <summary>
    /// This model writes nothing into the temporary save folder when SaveGame walks the model list.
    /// </summary>
    void IModel.SaveGame(string path) { }

    void IModel.SaveMod(ulong modID) { }

    /// <summary>
    /// Reports that no mod files belong to this model.
    /// </summary>
    int IModel.GetModFileCount(ModInfo modInfo) => 0;

    void IModel.LoadModGameData(ModInfo modInfo) { }

    /// <summary>
    /// Called with true at the start of SaveGame and LoadSlotCoroutine, and with false at their
    /// end. It disables the components in GlobalManager.ModelGOList and sets Time.timeScale to 0,
    /// then reverses both. Skipping the false call would leave the game frozen.
    /// </summary>
    private void PauseGame(bool value)
    {
        foreach (var comp in GlobalManager.ModelGOList)
            comp.enabled = !value;
        Time.timeScale = value ? 0 : 1f;
    }

    /// <summary>
    /// 保存存档
    /// </summary>
    /// <param name="index">存档槽ID</param>
    public IEnumerator SaveData(int index)
    {
        // Shows the AutoSave panel and waits one frame so it can appear. It then runs a manual
        // save into slot `index`, broadcasts the slot index so archive UI can refresh, and closes
        // the panel. The broadcast happens even if SaveGame reported a failure.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.AutoSave);
        yield return null;
        yield return SaveGame(index, false);
        EventDispatcher.Broadcast("SaveArchive.UpdateArchiveUI", index);
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.AutoSave);
    }

    /// <summary>
    /// Same panel handling as SaveData, but it goes through SaveAuto, which picks the next auto
    /// slot ID and trims old auto slots. No UI refresh event is broadcast.
    /// </summary>
    public IEnumerator SaveAutoData()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.AutoSave);
        yield return null;
        yield return SaveAuto();
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.AutoSave);
    }

    /// <summary>
    /// Writes only the slot metadata object, for example after its Comment changes. It goes to the
    /// ManualSlotPath or AutoSlotPath file chosen by `auto` and named by slotData.Index, and leaves
    /// the model data files alone.
    /// </summary>
    public void SaveSlotData(string archiveID, ArchiveSlotData slotData, bool auto)
    {
        string path;
        if (!auto)
        {
            //存档槽的相对路径是由存档的ID和存档槽的索引拼接而来
            path = string.Format(ManualSlotPath, archiveID, slotData.Index);
        }
        else
        {
            path = string.Format(AutoSlotPath, archiveID, slotData.Index);
        }
        Singleton<DataManager>.Instance.Save(path, slotData, DataType.User);
    }

    /// <summary>
    /// Saves in three stages, and each stage can fail without touching the real slot folder. First
    /// every model writes into the temp folder on a worker task. Then the slot metadata is written
    /// into the same temp folder. Finally, on another task, the temp folder is copied onto the
    /// target slot folder. The archive's in-memory slot list is changed before the copy and
    /// restored if the copy fails. Requires CurArchiveData to be set.
    /// </summary>
    public IEnumerator SaveGame(int index, bool autoSave = false)
    {
        // The temp folder is keyed by archive ID and slot index, so manual slot 3 and auto slot 3
        // share one temp folder.
        var tempDir = Singleton<LocalizationManager>.Instance.Format(TempSlotRoot, CurArchiveData.ID, index);
        // Appending "{0}" makes a template. The models format their own file names into it when
        // they save.
        var tempPath = tempDir + "{0}";

        List<ArchiveSlotData> slotList;
        if (autoSave)
        {
            // The auto list gets the new slot appended at the end. Nothing needs padding because
            // auto slots are not positional.
            slotList = CurArchiveData.GetAutoSlots();
        }
        else
        {
            slotList = CurArchiveData.GetManualSlots();
            // Manual slots are addressed by index. The list is padded with nulls up to `index` so
            // that slotList[index] exists. Example: a list of 10 and index 12 adds entries 10, 11
            // and 12.
            if (index >= slotList.Count)
            {
                for (int i = slotList.Count; i <= index; i++)
                {
                    slotList.Add(null);
                }
            }
        }

        //暂停一下游戏，避免和各个模块中的update方法起冲突
        PauseGame(true);

        yield return 1; // return null会有破碎感

        // These locals are captured by the worker task and polled by the coroutine, which is how
        // the task reports completion and errors back to the main thread.
        bool saveDone = false;
        StringBuilder sb = Util.GetStringBuilder();
        string errorMsg = string.Empty;
        // One try wraps the whole loop, so an exception from one model stops the later models from
        // saving. The partial temp folder is deleted further down.
        Task.Run(
            () =>
            {
                try
                {
                    //逻辑层面的保存
                    foreach (var model in GlobalManager.ModelList)
                        model.SaveGame(tempPath);
                }
                catch (IOException e)
                {
                    // The message shows the low 16 bits of the exception's HResult as an error
                    // code. The full message and stack trace go to sb for the log.
                    errorMsg = $"存档失败，错误代码：{e.HResult & 0xFFFF}";
                    sb.Append(e.Message + "\n" + e.StackTrace).Append("\n");
                }
                catch (Exception e)
                {
                    errorMsg = $"存档失败，错误信息：{e.Message}";
                    sb.Append(e.Message + "\n" + e.StackTrace).Append("\n");
                }
                // This is set after the catches, so the waiting loop below ends whether the save
                // threw or not.
                saveDone = true;
            });

        // Yields once per frame until the worker finishes, so the main thread keeps rendering
        // while the game is paused.
        while (!saveDone)
        {
            yield return 1;
        }
        // A non-empty sb marks the first stage as failed. The error is shown and the partial temp
        // folder is deleted. The slot list keeps only the null padding added above.
        if (sb.Length > 0)
        {
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, "错误", errorMsg);
            Singleton<DataManager>.Instance.DeleteDir(tempDir, DataType.User);
            Debug.Log(sb);
        }
        else
        {
            // The builder and message are cleared so the metadata stage below can reuse them for
            // its own error check.
            errorMsg = string.Empty;
            sb.Clear();

            // The metadata is built on the main thread after the model data is written. It records
            // time, school, in-game date, leader name, game version parts and the enabled mods for
            // the slot picker and for later loads.
            var character = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            var slotData = new ArchiveSlotData()
            {
                Index = index,
                SaveTime = DateTime.Now.ToString(),
                SchoolName = SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName,
                GameTime = SingletonMonoBehaviour<TimeModel>.Instance.GetShortChineseDate(),
                LeaderName = character.GetName(),
                MainVersion = GlobalConfigManager.VersionConfig.MainVersion,
                FunctionVersion = GlobalConfigManager.VersionConfig.FunctionVersion,
                FixVersion = GlobalConfigManager.VersionConfig.FixVersion,
                ModList = new List<ulong>(),
            };
            // 保存这个模组列表
            slotData.ModList.AddRange(ModManager.mEnableModList);

            // A manual overwrite keeps the user's comment from the slot being replaced. Auto saves
            // start without a comment.
            if(!autoSave)
            {
                if (slotList[index] != null)
                {
                    slotData.Comment = slotList[index].Comment;
                }
            }
            
            // The metadata goes into the same temp folder, so it is copied to the target along
            // with the model files.
            try
            {
                //独立保存存档对应的base信息
                var tempSlotPath = Singleton<LocalizationManager>.Instance.Format(TempSlotPath, CurArchiveData.ID, index);
                Singleton<DataManager>.Instance.Save(tempSlotPath, slotData, DataType.User);
            }
            catch (IOException e)
            {
                errorMsg = $"存档失败，错误代码：{e.HResult & 0xFFFF}";
                sb.Append(e.Message + "\n" + e.StackTrace).Append("\n");
            }
            catch (Exception e)
            {
                errorMsg = $"存档失败，错误信息：{e.Message}";
                sb.Append(e.Message + "\n" + e.StackTrace).Append("\n");
            }

            // A failure writing the metadata also discards the temp folder. The slot list has not
            // been touched yet apart from the padding.
            if (sb.Length > 0)
            {
                SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, "错误", errorMsg);
                Singleton<DataManager>.Instance.DeleteDir(tempDir, DataType.User);
                Debug.Log(sb);
            }
            else
            {
                string targetDir;
                ArchiveSlotData lastSlotData = null;
                // The auto target is named by the slot ID passed in by SaveAuto. The manual target
                // is named by the slot index.
                if (autoSave)
                {
                    targetDir = Singleton<LocalizationManager>.Instance.Format("{0}/Auto/{1}", CurArchiveData.ID, index.ToString());
                    slotList.Add(slotData); // 自动保存从列表末尾添加
                }
                else
                {
                    targetDir = Singleton<LocalizationManager>.Instance.Format("{0}/Manual/{1}", CurArchiveData.ID, index.ToString());
                    // The replaced slot is kept so the list can be restored if the copy below
                    // fails. It stays null when the position was empty.
                    if (slotList[index] != null)
                    {
                        lastSlotData = slotList[index]; // 保存一下原始的，如果出错好还原回去
                    }
                    slotList[index] = slotData;
                }

                // A newly created archive becomes known, and its metadata file is written, on its
                // first successful save. This happens before the copy, and the copy's failure
                // branch does not undo it.
                if (!mArchiveDataMap.ContainsKey(CurArchiveData.ID))
                {
                    mArchiveDataMap[CurArchiveData.ID] = CurArchiveData;
                    //保存存档目录下的基本信息
                    var path = Singleton<LocalizationManager>.Instance.Format(ArchivePathFormat, CurArchiveData.ID);
                    Singleton<DataManager>.Instance.Save(path, CurArchiveData, DataType.User);
                }

                //最后在文件IO线程中进行资源拷贝
                saveDone = false;
                // saveDone, errorMsg and sb still hold values from the earlier stages. Without
                // resetting saveDone, the wait loop below would end at once, before the copy has
                // run.
                errorMsg = string.Empty;
                sb.Clear();
                // The copy runs off the main thread. The specific catches set only errorMsg, while
                // the generic IOException and Exception catches also fill sb. That is why the
                // failure check below tests errorMsg rather than sb.
                Task.Run(() =>
                {
                    try
                    {
                        // CopyDir places the temp folder's files into the slot folder, overwriting
                        // an earlier save in the same slot.
                        Singleton<DataManager>.Instance.CopyDir(tempDir, targetDir, DataType.User);
                    }
                    catch (FileNotFoundException)
                    {
                        errorMsg = "存档失败，目标文件未找到";
                    }
                    catch (DirectoryNotFoundException)
                    {
                        errorMsg = "存档失败，目标路径未找到";
                    }
                    catch (DriveNotFoundException)
                    {
                        errorMsg = "存档失败，无效路径";
                    }
                    catch (PathTooLongException)
                    {
                        errorMsg = "存档失败，路径超过系统支持长度";
                    }
                    catch (UnauthorizedAccessException)
                    {
                        errorMsg = "存档失败，没有权限操作文件";
                    }
                    catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32)
                    {
                        errorMsg = "存档失败，文件或目录正在使用中";
                    }
                    catch (IOException ex) when ((ex.HResult & 0xFFFF) == 80)
                    {
                        errorMsg = "存档失败，文件已存在";
                    }
                    catch (IOException e)
                    {
                        errorMsg = $"存档失败，错误代码：{e.HResult & 0xFFFF}";
                        sb.Append("An exception occurred:\n" +
                                  $"Error code: {e.HResult & 0xFFFF}\n" +
                                  $"Message: {e.Message}");

                    }
                    catch (Exception e)
                    {
                        errorMsg = $"存档失败，错误信息：{e.Message}";
                        sb.Append(e.Message + "\n" + e.StackTrace);
                    }

                    saveDone = true;
                });

                while (!saveDone)
                {
                    yield return 1;
                }

                // On failure the in-memory list is restored to its state before the save. The temp
                // folder is left on disk in this branch.
                if (errorMsg.Length > 0)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, "错误", errorMsg);
                    if (autoSave)
                    {
                        // The auto slot appended above is the last entry, so removing the last
                        // entry undoes it.
                        slotList.RemoveAt(slotList.Count - 1);
                    }
                    else
                    {
                        // Puts back the slot that was overwritten, or null if the position was
                        // empty before.
                        slotList[index] = lastSlotData;
                    }
                }
                else
                {
                    // After a successful copy the temp folder has no further use, and deleting it
                    // keeps the next save of the same slot from mixing in old files.
                    Singleton<DataManager>.Instance.DeleteDir(tempDir, DataType.User);
                }

                if (sb.Length > 0)
                    Debug.Log(sb);
            }   // if(sb.Length > 0) else
        }   // if(sb.Length > 0) else

        // The builder from Util.GetStringBuilder is handed back on every path through the method.
        Util.RecycleStringBuiler(sb);

        // User settings are saved and the game is unpaused whether the save succeeded or not.
        GlobalUserSettingManager.Save();

        PauseGame(false);
    }

    /// <summary>
    /// Asks the archive for the next auto slot ID and saves into it; SaveGame appends the new slot
    /// at the end of the list. If the list then holds more than MaxAutoSlotCount entries, entry 0
    /// is deleted from the list and from disk. Example: five auto slots, and a sixth save leads to
    /// one deletion, leaving 5.
    /// </summary>
    public IEnumerator SaveAuto()
    {
        int slotID = CurArchiveData.GetNextAutoSlotID();
        yield return SaveGame(slotID, true);
        var slotList = CurArchiveData.GetAutoSlots();
        // Only one slot is removed per save. If a load left more than five auto slots, the count
        // shrinks by at most one each time.
        if (slotList.Count > MaxAutoSlotCount)
        {
            ArchiveSlotData removeSlot = slotList[0];
            DeleteAutoSlot(CurArchiveData.ID, removeSlot);
        }
    }

    /// <summary>
    /// Offers to load the last auto slot of the current archive, which after InitModel's numeric
    /// sort and SaveGame's appends is the highest-numbered or most recently added one.
    /// </summary>
    public void QuickLoad()
    {
        var autoSlots = CurArchiveData.GetAutoSlots();
        // Without an auto save there is nothing to load, so the prompt only has a confirm button.
        if(autoSlots.Count == 0)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = Singleton<LocalizationManager>.Instance.GetText("1830"),
                Buttons = PromptButton.Yes,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
            });
            return;
        }
        var lastSlot = autoSlots[autoSlots.Count - 1];
        // If the slot's mods are not all installed, the method returns without showing anything.
        if (!lastSlot.AllModsInstalled())
        {
            return;
        }
        // The load starts only when the user confirms. The slot's recorded mod list becomes
        // SelectedModList, and it stays empty when the slot has none.
        Action<bool> callback = (bool confirm) =>
        {
            if (!confirm)
            {
                return;
            }
            SelectedModList.Clear();
            if (lastSlot.ModList != null)
            {
                SelectedModList.AddRange(lastSlot.ModList);
            }
            LoadSlot(CurArchiveData.ID, lastSlot.Index, true);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Content = Singleton<LocalizationManager>.Instance.GetText("1832"),
            Buttons = PromptButton.OK | PromptButton.Cancel,
            Callback = callback
        });
    }

    /// <summary>
    /// User data is unloaded first, so the coroutine starts from a cleared state before the slot's
    /// data is read.
    /// </summary>
    public void LoadSlot(string archiveID, int slotIndex, bool auto)
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.UnLoadUserData();
        StartCoroutine(LoadSlotCoroutine(archiveID, slotIndex, auto));
    }

    /// <summary>
    /// Runs the full slot load. The UI is reset and the game paused. The archive, slot and version
    /// are resolved, mods are loaded, and each model reads the slot folder on a worker task.
    /// Migrations then run around AfterLoadUserData, and the game starts. Read errors or a failed
    /// verification end the game instead, with a message.
    /// </summary>
    IEnumerator LoadSlotCoroutine(string archiveID, int slotIndex, bool auto)
    {
        SingletonMonoBehaviour<UIManager>.Instance.CloseAll();
        SingletonMonoBehaviour<UIManager>.Instance.ShowAll();

        // 加载变量
        GlobalManager.MaxProgress = GlobalManager.ModelList.Count * 2 + 1;
        // MaxProgress, set just above, counts two progress steps per model plus one. Each model
        // adds one step in the worker's LoadUserData loop and one in the AfterLoadUserData loop.
        // Example: 20 models gives a maximum of 41.
        GlobalManager.CurProgress = 0;
        GlobalManager.VerificationFailed = false;

        // 暂停游戏
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Loading);
        // The game is paused right after the Loading panel opens, and the following frame lets
        // that panel draw before the heavy work begins.
        PauseGame(true);
        yield return 0; // 等一帧，让界面能够显示出来

        // 获取该存档的数据文件路径
        CurArchiveData = GetArchive(archiveID);
        // The read root depends on whether the slot is an auto or a manual one. The appended "{0}"
        // lets each model format its own file name into it.
        string path;
        if (auto)
        {
            path = Singleton<LocalizationManager>.Instance.Format(AutoSlotRoot, archiveID, slotIndex.ToString());
        }
        else
        {
            path = Singleton<LocalizationManager>.Instance.Format(ManualSlotRoot, archiveID, slotIndex.ToString());
        }
        path += "{0}";
        // CurSlotData supplies the game version that the slot was saved with. The version
        // comparison below depends on it.
        CurSlotData = CurArchiveData.GetSlotData(auto, slotIndex);

        // The three version parts become one integer, which is compared with the entries of
        // mGameData.VersionList.
        int version = GlobalConfigManager.ConvertVersion(CurSlotData.MainVersion, CurSlotData.FunctionVersion, CurSlotData.FixVersion);
        GlobalManager.CurrentArchiveVersion = version;

        StringBuilder erorrSb = Util.GetStringBuilder();
        StringBuilder modErrorSb = Util.GetStringBuilder();

        // Filled by LoadModsGameData with mods that could not be loaded, and reported to the user
        // after the game starts.
        var unloadedMods = new List<string>();
        // Previously loaded mods are unloaded before the selected set is loaded, so mods from an
        // earlier session do not stay active.
        ModManager.UnloadMods(false);
        yield return ModManager.LoadModsGameData(SelectedModList, modErrorSb, unloadedMods);

        // Models read their data on a worker thread. They read in list order, because later models
        // may depend on earlier ones already being loaded.
        Task.Run(() =>
        {
            foreach (var model in GlobalManager.ModelList)
            {
                try
                {
                    // Each model gets the slot's saved mod list and the newly selected one, so it
                    // can handle data that belonged to mods which are now missing.
                    model.LoadUserData(path, CurSlotData.ModList, SelectedModList);
                }
                catch (Exception e)
                {
                    erorrSb.AppendLine(e.Message).AppendLine(e.StackTrace);
                    // The first exception stops the loop, and the remaining models are not loaded.
                    // The error text goes to erorrSb, which later ends the game.
                    break;
                }

                GlobalManager.CurProgress++;
                // A model can set VerificationFailed during its load. The loop then stops, and the
                // game is ended with a message about incomplete save data.
                if (GlobalManager.VerificationFailed)
                {
                    break;
                }
            }
            // Set after the loop however it ends, so the main-thread wait below cannot hang on a
            // failed load.
            GameTempValue.SaveFileLoaded = true;
        });

        // Yields frame by frame until the worker sets the flag.
        while (!GameTempValue.SaveFileLoaded)
        {
            yield return 0;
        }

        //当资源加载完成之后，再执行一遍游戏数据的脚本资源绑定
        yield return ModManager.LoadModAssets();
        
        if (modErrorSb.Length > 0)
        {
            Debug.Log(modErrorSb);
        }

        // A read error ends the game, logs the details and tells the user the save could not be
        // read. Neither migrations nor AfterLoadUserData run.
        if (erorrSb.Length > 0)
        {
            yield return SingletonMonoBehaviour<GlobalManager>.Instance.EndGameCoroutine();
            Debug.Log(erorrSb);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Message, "错误", "无法读取存档，可查看日志并联系开发者。");
        } 
        else if (GlobalManager.VerificationFailed)
        {
            // Failed verification ends the game the same way, without logging details, and shows a
            // different message.
            yield return SingletonMonoBehaviour<GlobalManager>.Instance.EndGameCoroutine();
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Message, "信息", "该存档数据不完整，可能是由于steam云存档同步失败导致，请尝试读取其他存档。");
        }
        else
        {
            //数据已全部加载完成
            //找到存档版本号应该执行的下一个修改号
            int index = 0;
            // Finds the first entry in VersionList greater than the slot's version. Everything
            // from there on is newer and needs migrating. Example: list [1003, 2005, 3000] and
            // version 2005 give index 2, so only 3000 runs. An entry equal to the saved version is
            // treated as already applied.
            foreach (int key in mGameData.VersionList)
            {
                if (version < key)
                {
                    break;
                }
                index++;
            }

            // 存档的版本号处理
            for (int i = index; i < mGameData.VersionList.Count; i++)
            {
                // Only versions that have an entry in FixVersionMap get a migration call. The
                // method name is then built from the version number.
                int curVersion = mGameData.VersionList[i];
                if (mGameData.FixVersionMap.ContainsKey(curVersion))
                {
                    Type type = typeof(ArchiveModel);
                    // The private instance method `Fix<version>` is found by name. A missing
                    // method gives null and is skipped, so renaming a migration method stops it
                    // from running without any error.
                    MethodInfo info = type.GetMethod("Fix" + curVersion, BindingFlags.NonPublic | BindingFlags.Instance);
                    info?.Invoke(this, null);
                    // One frame per migration lets the loading screen update between them.
                    yield return 0;
                }
            }

            // Every model's AfterLoadUserData runs after the `Fix<version>` migrations, so the
            // models finish their setup on data that has already been migrated.
            foreach (var model in GlobalManager.ModelList)
            {
                model.AfterLoadUserData();
                GlobalManager.CurProgress++;
                yield return 0; // 必须等1帧确保GlobalManager.CurProgress正确刷新到UIManager
            }

            // The `FixAfter<version>` methods run after every model has finished
            // AfterLoadUserData, for the same version range. All `Fix<version>` methods therefore
            // run before any `FixAfter<version>`, whatever their version numbers.
            for (int i = index; i < mGameData.VersionList.Count; i++)
            {
                int curVersion = mGameData.VersionList[i];
                if (mGameData.FixVersionMap.ContainsKey(curVersion))
                {
                    Type type = typeof(ArchiveModel);
                    MethodInfo info = type.GetMethod("FixAfter" + curVersion, BindingFlags.NonPublic | BindingFlags.Instance);
                    info?.Invoke(this, null);
                    yield return 0;
                }
            }

            // Entity AI is added after all migrations, so it sees the final entity state.
            yield return SingletonMonoBehaviour<MapEntityModel>.Instance.AddEntityAI();

            //读档完成则直接游戏开始
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Loading);
            // The game starts before the last-load time is recorded and before mods that failed to
            // load are reported.
            SingletonMonoBehaviour<GlobalManager>.Instance.StartGame();

            //更新最后读档时间
            GlobalUserSettingManager.Setting.SetLastLoadTime(archiveID);

            // Each mod that failed to load gets one line from the text with ID "664", and the
            // lines are shown in a message box.
            if(unloadedMods.Count > 0)
            {
                var sb = Util.GetStringBuilder();
                foreach (var modID in unloadedMods)
                {
                    sb.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("664", modID));
                }
                SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, Singleton<LocalizationManager>.Instance.GetText("690"), sb.ToString());
                Util.RecycleStringBuiler(sb);
            }
        }

        // Both builders are returned and the game is unpaused on the success path and the failure
        // paths alike.
        Util.RecycleStringBuiler(erorrSb);
        Util.RecycleStringBuiler(modErrorSb);
        PauseGame(false);
    }

    /// <summary>
    /// Starts a fresh game with the chosen mods, without reading any save folder.
    /// </summary>
    public void LoadOnStart(List<ulong> modIDList)
    {
        StartCoroutine(LoadOnStartCoroutine(modIDList));
    }
    
    IEnumerator LoadOnStartCoroutine(List<ulong> modIDList)
    {
        // Progress here is exactly two steps per model, one in the LoadUserData loop and one in
        // the AfterLoadUserData loop.
        GlobalManager.MaxProgress = GlobalManager.ModelList.Count * 2;
        GlobalManager.CurProgress = 0;
        // A new game counts as already at the current version, so no migration applies.
        GlobalManager.CurrentArchiveVersion = GlobalConfigManager.ConvertVersion(GlobalConfigManager.VersionConfig.MainVersion, GlobalConfigManager.VersionConfig.FunctionVersion, GlobalConfigManager.VersionConfig.FixVersion);

        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Login);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Loading);

        // The Login panel closes and Loading opens, and this frame wait lets Loading draw before
        // the work starts.
        yield return 0; // 等一帧，让界面能够显示出来

        StringBuilder modErrorSb = Util.GetStringBuilder();

        var unloadedMods = new List<string>();
        yield return ModManager.LoadModsGameData(modIDList, modErrorSb, unloadedMods);

        Task.Run(() =>
        {
            foreach (var model in GlobalManager.ModelList)
            {
                try
                {
                    // A null path and a null saved mod list tell each model to set up new-game
                    // data rather than read from disk.
                    model.LoadUserData(null, null, modIDList);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message + "\n" + e.StackTrace);
                    // An exception is only logged. The loop stops, but setup continues with the
                    // models that did load.
                    break;
                }

                GlobalManager.CurProgress++;
            }
            GameTempValue.SaveFileLoaded = true;
        });

        while (!GameTempValue.SaveFileLoaded)
        {
            yield return 0;
        }

        yield return ModManager.LoadModAssets();
        if (modErrorSb.Length > 0)
        {
            Debug.Log(modErrorSb);
        }
        Util.RecycleStringBuiler(modErrorSb);


        // AfterLoadUserData runs after mod assets are loaded, one model per frame so the progress
        // display can update.
        foreach (var model in GlobalManager.ModelList)
        {
            model.AfterLoadUserData();
            GlobalManager.CurProgress++;
            yield return 0; // 必须等1帧确保GlobalManager.CurProgress正确刷新到UIManager
        }

        yield return SingletonMonoBehaviour<MapEntityModel>.Instance.AddEntityAI();

        // A new game ends on the CreateSchool panel instead of calling StartGame.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CreateSchool);
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Loading);

        if (unloadedMods.Count > 0)
        {
            var sb = Util.GetStringBuilder();
            foreach (var modName in unloadedMods)
            {
                sb.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("664", modName));
            }
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, Singleton<LocalizationManager>.Instance.GetText("690"), sb.ToString());
            Util.RecycleStringBuiler(sb);
        }
    }

    /// <summary>
    /// 根据ID获取存档
    /// </summary>
    /// <param name="ID">存档ID</param>
    /// <returns>获取到的存档对象</returns>
    public ArchiveData GetArchive(string ID)
    {
        // A null or empty ID returns null before the lookup. An ID not in the map also gives null,
        // through TryGetValue's default.
        if (string.IsNullOrEmpty(ID))
            return null;

        mArchiveDataMap.TryGetValue(ID, out var archive);
        return archive;
    }

    /// <summary>
    /// The slot entry is set to null rather than removed, so the later manual slots keep their
    /// positions. The folder is deleted even when the list is shorter than the index. The archive
    /// must exist in mArchiveDataMap.
    /// </summary>
    public void DeleteManualSlot(string ID, int index)
    {
        var data = GetArchive(ID);
        var list = data.GetManualSlots();
        if (list.Count > index)
        {
            list[index] = null;
        }
        string path = string.Format(ManualSlotRoot, ID, index);
        Singleton<DataManager>.Instance.DeleteDir(path, DataType.User);
    }

    /// <summary>
    /// The list entry is removed by reference, so a slot that failed to load in InitModel, and is
    /// therefore absent from the list, does not shift anything. Its folder is still deleted by
    /// slotData.Index.
    /// </summary>
    public void DeleteAutoSlot(string ID, ArchiveSlotData slotData)
    {
        var data = GetArchive(ID);
        var list = data.GetAutoSlots();
        // 只能删列表里能找到的，因为有的档读入失败，but list.Count大，自动存档满时会删除错误文件
        list.Remove(slotData);

        string path = string.Format(AutoSlotRoot, ID, slotData.Index);
        Singleton<DataManager>.Instance.DeleteDir(path, DataType.User);
    }

    /// <summary>
    /// The archive's folder is deleted by its ID, since InitModel uses folder names as IDs. The map
    /// entry is removed as well.
    /// </summary>
    public void DeleteArchive(string ID)
    {
        Singleton<DataManager>.Instance.DeleteDir(ID, DataType.User);
        mArchiveDataMap.Remove(ID);
    }

    /// <summary>
    /// 将门派与强盗阵营的关系值设为-600
    /// </summary>
    private void Fix1003()
    {
        // Only an existing relation entry is changed. No relation is created if the school has
        // none with that alliance.
        if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.RelationMap.TryGetValue(SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID, out var robberRelation))
        {
            robberRelation.RelationValue = -600;
        }
    }

    private void Fix1008()
    {
    }

    private void Fix1022()
    {
        // Once this quest is over, the entity with this ID is returned to its recorded origin
        // location and region.
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("yanshang_start");
        if (quest != null && quest.IsOver)
        {
            var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("gaibang-daipengyi_0_20191112220412");
            if (data != null)
            {
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(data.OriginLocationID, data.OriginRegionID, data);
            }
        }

        //规范1022版本之前的关系
        foreach (var pair in SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.RelationMap)
        {
            // Clamps each relation value into the alliance config's FriendinessInterval, with
            // index 0 as the lower bound and index 1 as the upper bound. Example: interval [-1000,
            // 1000] turns 1500 into 1000.
            pair.Value.RelationValue = Mathf.Clamp(pair.Value.RelationValue, SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FriendinessInterval[0],
                SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FriendinessInterval[1]);
        }
    }
    
    private void Fix2005()
    {
        // Walks every character's channel data and removes acupoints that are neither on nor
        // showing progress.
        foreach (var pair in SingletonMonoBehaviour<ChannelModel>.Instance.mUserData.ChrChannelMap)
        {
            var rootData = pair.Value;
            using (ListPool<int>.Block(out var list))
            {
                // The keys are copied into a pooled list first, so entries can be removed from
                // AcupointDataMap without changing the dictionary while it is being enumerated.
                list.AddRange(rootData.AcupointDataMap.Keys);
                for (int i = 0; i < list.Count; i++)
                {
                    var acupointID = list[i];
                    var data = rootData.AcupointDataMap[acupointID];
                    if (!data.IsOn && data.Progress <= 0)//1.移除掉所有没冲的穴位
                    {
                        rootData.AcupointDataMap.Remove(acupointID);
                    }
                }
            }
        }
    }
    
    private void Fix2006()
    {
    }

    private void Fix2009()
    {
        using (ListPool<MapEntityData>.Block(out var mojiaList))
        {
            // Every entity with this InfoID is set back to EntityState.Normal.
            SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityList("mojia-kuilei", mojiaList);
            foreach (var entityData in mojiaList)
            {
                entityData.State = EntityState.Normal;
            }
        }
    }

    private void Fix2010()
    {
        // Replaces the cached followers with an empty list before any follower is set.
        SingletonMonoBehaviour<CriminalModel>.Instance.mUserData.CacheFollowers = new List<string>();
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_009");
        // The follower is only restored when the quest exists and is over.
        if (quest != null && quest.IsOver)
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower("yueshuangning-male_0_20200828210853", true);
        }
        using (ListPool<MapEntityData>.Block(out var mojiaList))
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityList("mojia-yiji-damen", mojiaList);
            foreach (var mapEntity in mojiaList)
            {
                // A map flag is set when any matching environment object is in the on state.
                // Nothing clears the flag when none is.
                var envObjEntity = mapEntity.GetTarget<EnvironmentObjData>();
                if (envObjEntity != null)
                {
                    if (envObjEntity.IsOn)
                    {
                        SingletonMonoBehaviour<MapModel>.Instance.mUserData.MapFlags["mojia-damen-open"] = true;
                    }
                }
            }
        }
    }

    private void Fix2011()
    {
        using (ListPool<string>.Block(out var listStr))
        {
            // Entity IDs that should exist. Any that the save lacks is rebuilt from its origin
            // data. IDs that are present are left unchanged.
            listStr.Add("wutianhe_0_20191223131239");
            listStr.Add("wanhongbao_0_20200430164717");
            listStr.Add("mojia-moqinghuan_0");
            foreach (var id in listStr)
            {
                var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
                if (data == null)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntityDataFromOriginData(SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(id));
                }
            }
        }

        // The TalkTimes temporary value is removed from every entity.
        foreach (var pair in SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.mEntityDataDict)
        {
            pair.Value.RemoveTemporaryValue(EntityTempValue.TalkTimes);
        }

        // Characters get an empty Characteristics list if they have none. Those without playerData
        // get random characteristics.
        foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            if (pair.Value.Characteristics == null)
            {
                pair.Value.Characteristics = new List<string>();
            }

            if (pair.Value.playerData == null)
            {
                pair.Value.RandomCharacteristics();
            }
        }
    }

    private void Fix2012()
    {
        // Walks EnrollEntityIDList backwards so RemoveAt does not shift entries that have not been
        // checked yet. IDs whose entity no longer exists are dropped.
        int count = SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollEntityIDList.Count - 1;
        for (; count >= 0; count--)
        {
            if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollEntityIDList[count]) == null)
            {
                SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollEntityIDList.RemoveAt(count);
            }
        }

        using (ListPool<string>.Block(out var listStr))
        {
            // Same restore pattern as Fix2011: the entity is rebuilt from origin data only when
            // the save has no entity with that ID.
            listStr.Add("wudaota-latadaoshi_0");
            foreach (var id in listStr)
            {
                var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
                if (data == null)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntityDataFromOriginData(SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(id));
                }
            }
        }
    }

    private void Fix2013()
    {
        using (ListPool<string>.Block(out var listStr))
        {
            // Six entity IDs are restored from origin data when missing.
            listStr.Add("shaolin-damodongrou_0_20200911121414");
            listStr.Add("shaolin-damodonggang_0_20200910213503");
            listStr.Add("shaolin-damodongkuai_0_20200911165317");
            listStr.Add("shaolin-damodongzhuo_0_20200911152001");
            listStr.Add("shaolin-damodongqiao_0_20200911110320");
            listStr.Add("shaolin-damodongxian_0_20200911180355");

            foreach (var id in listStr)
            {
                var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
                if (data == null)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntityDataFromOriginData(SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(id));
                }
            }
        }

        // Removes the DoingExposeJieCi constant from each player character's changed constants.
        // Character IDs with no character are skipped, and so are characters whose ChangedConsts
        // is null.
        foreach (var chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if (chr == null)
            {
                continue;
            }

            chr.ChangedConsts?.Remove((int)CharacterPropertyType.DoingExposeJieCi);
        }
    }

    private void Fix2014()
    {
        using (ListPool<string>.Block(out var listStr))
        {
            // One entity ID is restored from origin data when missing.
            listStr.Add("wudaota-daoshixuying_0");
            foreach (var id in listStr)
            {
                var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
                if (data == null)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntityDataFromOriginData(SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(id));
                }
            }
        }
    }

    private void Fix2016()
    {
        // While this quest exists at stage 0, the entity is moved to the "_hidden" location,
        // region "0".
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_012");
        if (quest != null && quest.Stage == 0)
        {
            var stone = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("hangzhou-huqingyu_0_20191128175255");
            if (stone != null)
            {
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("_hidden", "0", stone);
            }
        }
        // When this entity is missing or dead, one entity is created from the "yangzhou-blood"
        // template and placed in a fixed region. The code assumes CreateEntityData returns at
        // least one entity.
        var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("sizhou-shitian_0_20191223213831");
        if (entity == null || entity.State == EntityState.Dead)
        {
            using (ListPool<MapEntityData>.Block(out var list))
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("yangzhou-blood", 1, list);
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("sizhou", "shitian-chufang", list[0]);
            }
        }
    }

    /// <summary>
    /// 字符串ID的修复
    /// </summary>
    private void Fix2017()
    {
        // Empty alliance IDs become "0".
        foreach (var item in SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.AllianceDataMap)
        {
            var data = item.Value;
            if (string.IsNullOrEmpty(data.ID))
            {
                data.ID = "0";
            }
        }
        
        // Characters with an empty Alliance become alliance "0".
        foreach (var item in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            var chr = item.Value;
            if (string.IsNullOrEmpty(chr.Alliance))
            {
                chr.Alliance = "0";
            }
        }

        // Random quests with an empty AllianceID become alliance "0".
        foreach (var item in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
        {
            var data = item.Value;
            if (string.IsNullOrEmpty(data.AllianceID))
            {
                data.AllianceID = "0";
            }
        }

        // An empty invading alliance ID is also set to "0".
        if (string.IsNullOrEmpty(SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.InvadeAllianceID))
        {
            SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.InvadeAllianceID = "0";
        }

        foreach (var pair in SingletonMonoBehaviour<ProduceModel>.Instance.mUserData.ProduceDataMap)
        {
            var data = pair.Value;
            foreach (var pair2 in data.DispatchedChrMap)
            {
                var workData = pair2.Value;
                // RecipeID is rewritten in two ways: empty becomes "0", and the literal "-1"
                // becomes null. The same rewrite follows for finished products.
                if (string.IsNullOrEmpty(workData.RecipeID))
                {
                    workData.RecipeID = "0";
                }
                else if (workData.RecipeID.Equals("-1"))
                {
                    workData.RecipeID = null;
                }
            }

            for (int i = 0; i < data.ProductList.Count; i++)
            {
                var product = data.ProductList[i];
                if (string.IsNullOrEmpty(product.RecipeID))
                {
                    product.RecipeID = "0";
                }
                else if (product.RecipeID.Equals("-1"))
                {
                    product.RecipeID = null;
                }
            }
        }
    }

    private void Fix2020() 
    {
        // A follower with this entity ID is sent back to its origin location and stops being a
        // follower. This happens only once this quest is over.
        if (SingletonMonoBehaviour<QuestModel>.Instance.IsQuestOver("yanshang_start"))
        {
            var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("gaibang-shenyue_0_20191228181144");
            if (data != null)
            {
                if(SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(data.ID))
                {
                    SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(data.OriginLocationID, data.OriginRegionID, data);
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(data.ID, false);
                }
            }
        }

        foreach (var item in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            var chr = item.Value;
            if(chr.characterSettings != null)
            {
                foreach (var settings in chr.characterSettings)
                {
                    // Character settings with an empty index get "0".
                    if(string.IsNullOrEmpty(settings.index))
                    {
                        settings.index = "0";
                    }
                }
            }
        }

        //把各阵营的附加实体加入消失队列
        foreach (var item in SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.AllianceDataMap)
        {
            var data = item.Value;
            if(data.RandomEntityIDList != null)
            {
                // Every random entity of each alliance is queued for destruction.
                foreach (var id in data.RandomEntityIDList)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(id, false);
                }
            }
        }
    }

    private void Fix2026()
    {
        // Items whose InfoID appears in the weapon replacement map are moved to a new InfoID
        // picked by quality. Other items only get random properties when they have none.
        foreach (var item in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ReplaceWeaponMap.TryGetValue(item.Value.InfoID, out var newWeaponIDList))
            {
                var weapon = item.Value;
                weapon.PropertyMap.TryGetValue((int) ItemProperty.Quality, out var oldQuality);
                // The replacement is picked by quality band, 300 quality per band. Example:
                // quality 450 gives ceil(1.5) - 1 = 1, and 900 gives 2. A missing quality reads as
                // 0 and gives -1, which, like an index past the end, selects the last replacement.
                int newIndex = Mathf.CeilToInt(oldQuality / 300f) - 1;
                if (newIndex < 0 || newIndex >= newWeaponIDList.Count)
                {
                    weapon.InfoID = newWeaponIDList[newWeaponIDList.Count - 1];
                }
                else
                {
                    weapon.InfoID = newWeaponIDList[newIndex];
                }
                // A self-made custom name is stripped of color tags and colored again with the new
                // item's grade color, because the grade can change with the InfoID.
                if (!string.IsNullOrEmpty(weapon.SelfMadeData?.CustomName))
                {
                    var strName = TextFormater.StripColorTags(weapon.SelfMadeData.CustomName);
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(weapon.InfoID, out var itemInfo);
                    weapon.SetCustomStringValue(ItemStringValueType.CustomName, Util.SetTextColor(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.GradeColor[itemInfo.Grade], strName));
                }
                // Quality, forge school, grade and max durability are removed from the property
                // map before random properties are generated again.
                weapon.PropertyMap.Remove((int) ItemProperty.Quality);
                weapon.PropertyMap.Remove((int) ItemProperty.ForgeSchool);
                weapon.PropertyMap.Remove((int)ItemProperty.Grade);
                weapon.PropertyMap.Remove((int) ItemProperty.MaxDurability);
                weapon.GenerateRandomProperty(null, 0);
            }
            else
            {
                if(item.Value.RandomPropertyList == null)
                {
                    item.Value.GenerateRandomProperty(null, 0);
                }
            }
        }
    }

    private void Fix2027()
    {
        foreach (var keyValuePair in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
        {
            var item = keyValuePair.Value;
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var info))
            {
                // Items that are not equipment, or that have the NoRandomProperty flag, lose their
                // random properties entirely.
                if(info.Type != (int)ItemType.Equipment || info.CheckAttributes(ItemInfoAttributes.NoRandomProperty))
                {
                    //这种情况一般不会出现
                    item.RandomPropertyList?.Clear();
                    item.RandomPropertyList = null;
                }
                else
                {
                    // Subtype 6 and Parasol get a complete regeneration instead of trimming.
                    if(info.SubType == 6 || info.SubType == (int) ItemSubType.Parasol)
                    {
                        //武器的随机属性本来就不对，重新生成
                        item.RandomPropertyList?.Clear();
                        item.GenerateRandomProperty(null, 0);
                    }
                    else
                    {
                        var rpCountList = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomPropertyCountList(info.Grade);
                        if(item.RandomPropertyList != null && item.RandomPropertyList.Count > 0)
                        {
                            // The last entry is checked because a Special property there does not
                            // count toward the cap in rpCountList[1].
                            var lastRandPropInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(item.RandomPropertyList[item.RandomPropertyList.Count - 1].ID);
                            int maxIndex = item.RandomPropertyList.Count - 1;
                            if(lastRandPropInfo.Type == RandomPropertyType.Special)
                            {
                                maxIndex -= 1;//特殊属性不计入武器词缀数量上限
                            }
                            // Removes entries from maxIndex down to the cap. Example: five
                            // properties ending in a Special one with a cap of 3 makes maxIndex 3.
                            // Removing index 3 shifts the Special entry down, which leaves three
                            // regular properties plus the Special one.
                            for (int i = maxIndex; i >= rpCountList[1]; i--)
                            {
                                item.RandomPropertyList.RemoveAt(i);
                            }
                            // An emptied list is replaced by null.
                            if(item.RandomPropertyList.Count == 0)
                            {
                                item.RandomPropertyList = null;
                            }
                        }
                    }
                }
            }
        }
    }

    private void Fix2028()
    {
        foreach (var keyValuePair in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
        {
            var item = keyValuePair.Value;
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var info))
            {
                if(info.Type != (int)ItemType.Equipment || info.CheckAttributes(ItemInfoAttributes.NoRandomProperty))
                {
                    //这种情况不会出现
                    item.RandomPropertyList?.Clear();
                    item.RandomPropertyList = null;
                }
                else
                {
                    if(info.SubType == 6  || info.SubType == (int)ItemSubType.Parasol)
                    {
                        //伞和刀的随机属性数量较多，重新生成
                        item.RandomPropertyList?.Clear();
                        item.GenerateRandomProperty(null, 0);
                    }
                    else
                    {
                        var rpCountList = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomPropertyCountList(info.Grade);
                        if(item.RandomPropertyList != null && item.RandomPropertyList.Count > 0)
                        {
                            var lastRandPropInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(item.RandomPropertyList[item.RandomPropertyList.Count - 1].ID);
                            // rpCountList[0] regular properties plus one trailing Special are
                            // allowed; anything beyond that is generated again. Example: with
                            // rpCountList[0] = 2, four properties regenerate, and three properties
                            // regenerate unless the last one is Special.
                            if(item.RandomPropertyList.Count > rpCountList[0] + 1
                                || (item.RandomPropertyList.Count == rpCountList[0] + 1 && lastRandPropInfo.Type != RandomPropertyType.Special))
                            {
                                item.RandomPropertyList.Clear();
                                item.GenerateRandomProperty(null, 0);
                            }
                            else
                            {
                                // Within the size limit, one property whose AvailableTypeList
                                // excludes the item's subtype is enough to regenerate the whole
                                // list.
                                bool needClear = false;
                                foreach (var rpData in item.RandomPropertyList)
                                {
                                    var rpInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(rpData.ID);
                                    if(rpInfo.AvailableTypeList != null && !rpInfo.AvailableTypeList.Contains(info.SubType))
                                    {
                                        needClear = true;
                                        break;
                                    }
                                }
                                if(needClear)
                                {
                                    item.RandomPropertyList.Clear();
                                    item.GenerateRandomProperty(null, 0);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void Fix2030()
    {
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
        // When the leader is dispatched to travel but has no map location, the location is set to
        // the configured start location and the region to that map's start region.
        if(workData.Dispatch == DispatchType.Travel && string.IsNullOrEmpty(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID))//玩家未出发
        {
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID = SingletonMonoBehaviour<MapModel>.Instance.mGameData.StartLocationID;
            var locationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID);
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID = locationInfo.StartRegionID;
        }
    }

    private void Fix2034()
    {
        foreach (var item in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
        {
            if (item.Value.InfoID.Equals("head"))
            {
                if (string.IsNullOrEmpty(item.Value.SelfMadeData?.PartOfChrName))
                {
                    item.Value.SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.GetText(ConstText.RotHeadName));
                    item.Value.SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.GetText(ConstText.RotHeadDesc));
                }
                else
                {
                    item.Value.SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.HeadName, item.Value.SelfMadeData.PartOfChrName));
                }
            }
        }
    }

    private void Fix2036()
    {
        // Player characters scheduled for BreakThrough or Zazen are taken off their schedule, and
        // the room or house they held is released.
        var chrList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList();
        foreach (var id in chrList)
        {
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(id);
            if (workData.Schedule == DispatchType.BreakThrough)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(id);
                var room = SingletonMonoBehaviour<QuietroomModel>.Instance.GetRoomByChrID(id);
                if (room != null)
                {
                    // -1 marks the quiet room as having no occupant.
                    room.ChrID = -1;
                }
            }
            else if(workData.Schedule == DispatchType.Zazen)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(id);
                var room = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByChrID(id);
                if (room != null)
                {
                    room.Using = false;
                }
            }
        }
    }

    private void Fix2038()
    {
        // Starts with every item ID as a candidate and removes each ID found in any holder. What
        // remains is referenced nowhere and is deleted from ItemDataMap at the end.
        using (DictionaryPool<int, bool>.Block(out var itemIDDict))
        {
            foreach (var item in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
            {
                itemIDDict[item.Key] = true;
            }

            // Iterates the InventoryType values from Vault to Backpack inclusive, relying on their
            // enum order.
            for (var type = InventoryType.Vault; type <= InventoryType.Backpack; type++)
            {
                foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory[type])
                {
                    foreach (var id in pair.Value)
                    {
                        itemIDDict.Remove(id);
                    }
                }
            }

            foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
            {
                if (pair.Value.EquipMap == null)
                {
                    continue;
                }

                foreach (var equipment in pair.Value.EquipMap)
                {
                    itemIDDict.Remove(equipment.Value);
                }
            }

            foreach (var pair in SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.mEntityDataDict)
            {
                // An item entity on the map points at its item through TargetID. Other entities
                // can carry a backpack list of item IDs.
                if (pair.Value.GetEntityType() == MapEntityType.Item)
                {
                    itemIDDict.Remove(pair.Value.TargetID);
                }
                else
                {
                    var itemList = pair.Value.GetBackpackList(true);
                    if (itemList != null)
                    {
                        foreach (var id in itemList)
                        {
                            itemIDDict.Remove(id);
                        }
                    }
                }
            }

            if(SingletonMonoBehaviour<ForestModel>.Instance.mUserData.WorkDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<ForestModel>.Instance.mUserData.WorkDataMap)
                {
                    if(pair.Value.FoodList != null)
                    {
                        foreach (var id in pair.Value.FoodList)
                        {
                            itemIDDict.Remove(id);
                        }
                    }
                    if(pair.Value.Backpack != null)
                    {
                        foreach (var id in pair.Value.Backpack)
                        {
                            itemIDDict.Remove(id);
                        }
                    }
                }
            }

            if(SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap)
                {
                    itemIDDict.Remove(pair.Value.FoodID);
                }
            }

            if(SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
                {
                    foreach (var questItem in pair.Value.QuestItemDataList)
                    {
                        itemIDDict.Remove(questItem.ItemDataID);
                    }
                }
            }

            if(SingletonMonoBehaviour<SchoolShopModel>.Instance.mUserData.ShopDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<SchoolShopModel>.Instance.mUserData.ShopDataMap)
                {
                    if(pair.Value.GoodsList != null)
                    {
                        foreach (var itemID in pair.Value.GoodsList)
                        {
                            itemIDDict.Remove(itemID);
                        }
                    }
                }
            }

            if(SingletonMonoBehaviour<SchoolTheatreModel>.Instance.mUserData.TheatreDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<SchoolTheatreModel>.Instance.mUserData.TheatreDataMap)
                {
                    if(pair.Value.GoodsList != null)
                    {
                        foreach (var itemID in pair.Value.GoodsList)
                        {
                            itemIDDict.Remove(itemID);
                        }
                    }
                }
            }
            
            if(SingletonMonoBehaviour<StableModel>.Instance.mUserData.WorkDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<StableModel>.Instance.mUserData.WorkDataMap)
                {
                    if(pair.Value.FoodList != null)
                    {
                        foreach (var id in pair.Value.FoodList)
                        {
                            itemIDDict.Remove(id);
                        }
                    }
                    if(pair.Value.Backpack != null)
                    {
                        foreach (var id in pair.Value.Backpack)
                        {
                            itemIDDict.Remove(id);
                        }
                    }
                }
            }
            
            if(SingletonMonoBehaviour<BuildingModel>.Instance.mUserData.BuildingDataMap != null)
            {
                foreach (var pair in SingletonMonoBehaviour<BuildingModel>.Instance.mUserData.BuildingDataMap)
                {
                    if(pair.Value.DecorationList != null)
                    {
                        foreach (var itemData in pair.Value.DecorationList)
                        {
                            itemIDDict.Remove(itemData.ID);
                        }
                    }
                }
            }

            // Enumerates the pooled dictionary and deletes from the separate ItemDataMap, so no
            // collection is changed while it is being enumerated.
            foreach (var pair in itemIDDict)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap.Remove(pair.Key);
            }
        }
    }

    private void Fix2039()
    {
        // Every existing player character is moved to the "player" alliance.
        foreach (var item in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            var data = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item);
            if (data != null)
            {
                data.Alliance = "player";
            }
        }
    }

    private void Fix2040()
    {
        var begQuest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("dujidaobao");
        // Once this quest is over, three statues are added to one region if the first of them is
        // missing, and one entity is added to another region if it is missing.
        if (begQuest != null && begQuest.IsOver)
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo("wudang", "nanyangong");
            if (regionInfo != null)
            {
                bool hasData = false;
                // The region's entity list is searched for the first statue's InfoID. Its presence
                // stands in for all three, so the group is created together or not at all.
                foreach (var entityID in regionInfo.EntityIDList)
                {
                    var mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    if(mapEntity != null && mapEntity.InfoID.Equals("wudang-yuanshitianzunxiang"))
                    {
                        hasData = true;
                        break;
                    }
                }
                if(!hasData)
                {
                    using (ListPool<MapEntityData>.Block(out var list))
                    {
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("wudang-yuanshitianzunxiang", 1, list);
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("wudang", "nanyangong", list[0]);
                        // The pooled list is cleared between CreateEntityData calls, so list[0] is
                        // the entity just created.
                        list.Clear();
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("wudang-daodetianzunxiang", 1, list);
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("wudang", "nanyangong", list[0]);
                        list.Clear();
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("wudang-lingbaotianzunxiang", 1, list);
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("wudang", "nanyangong", list[0]);
                    }
                }
            }

            regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo("wudang", "nanyan4");
            if (regionInfo != null)
            {
                bool hasData = false;
                foreach (var entityID in regionInfo.EntityIDList)
                {
                    var mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    if(mapEntity != null && mapEntity.InfoID.Equals("wudang-jiguan"))
                    {
                        hasData = true;
                        break;
                    }
                }
                if(!hasData)
                {
                    using (ListPool<MapEntityData>.Block(out var list))
                    {
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("wudang-jiguan", 1, list);
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("wudang", "nanyan4", list[0]);
                    }
                }
            }
        }
    }

    private void Fix2041()
    {
        // Zazen-scheduled player characters are taken off their schedule and their quiet room
        // freed, as in Fix2036, but without the house branch.
        var chrList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList();
        foreach (var id in chrList)
        {
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(id);
            if (workData.Schedule == DispatchType.Zazen)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(id);
                var room = SingletonMonoBehaviour<QuietroomModel>.Instance.GetRoomByChrID(id);
                if (room != null)
                {
                    room.ChrID = -1;
                }
            }
        }
    }

    private void Fix2044()
    {
        // Random-quest entity records take their current entity's name, or the fixed placeholder
        // name when the entity no longer exists.
        if (SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.EntityMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.EntityMap)
            {
                var mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(pair.Value.ID);
                if (mapEntity != null)
                {
                    pair.Value.Name = mapEntity.GetName();
                }
                else
                {
                    pair.Value.Name = "无名氏";
                }
            }
        }

        using (ListPool<string>.Block(out var listStr))
        {
            // Two entity IDs are restored from origin data when missing.
            listStr.Add("0_20201223174020_4");
            listStr.Add("0_20201223180410_5");
            foreach (var id in listStr)
            {
                var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
                if (data == null)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntityDataFromOriginData(SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(id));
                }
            }
        }
    }

    private void Fix2051()
    {
        var map = SingletonMonoBehaviour<MapEntityModel>.Instance.GetAllEntityDataMap();
        foreach (var pair in map)
        {
            // Character entities get their KnowledgeSkills rebuilt from their info. The only
            // entries created are "literate" and "stealing", and whatever was there before is
            // discarded.
            if (pair.Value is CharacterEntity chr)
            {
                var target = chr.GetTarget<Character>();
                var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(target?.InfoID);
                if (info == null) continue;

                target.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();

                if (info.KnowledgeMap != null)
                {
                    if (info.KnowledgeMap.TryGetValue("literate", out var literateInfo))
                    {
                        var lvl = literateInfo.Lvl;
                        if (info.Preset != null && info.Preset.RandomKnowledge)
                        {
                            // Unity's integer Random.Range excludes its upper bound, so the +1
                            // makes KnowledgeLevelMax reachable. Example: a range of 1 to 3 adds
                            // 1, 2 or 3 to the base level.
                            lvl += UnityEngine.Random.Range(info.Preset.KnowledgeLevelMin, info.Preset.KnowledgeLevelMax + 1);
                        }
                        KnowledgeSkillData preset = new KnowledgeSkillData
                        {
                            ID = "literate",
                            Lvl = lvl,
                        };
                        target.KnowledgeSkills["literate"] = preset;
                    }
                    if (info.KnowledgeMap.TryGetValue("stealing", out var stealingInfo))
                    {
                        KnowledgeSkillData preset = new KnowledgeSkillData
                        {
                            ID = "stealing",
                            Lvl = stealingInfo.Lvl,
                        };
                        target.KnowledgeSkills["stealing"] = preset;
                    }
                }
            } 
        }
    }

    private void Fix3000()
    {
        // A large migration. Character data is normalized and given social and entity records. Map
        // entities get knowledge skills and backpacks rebuilt. Collected knowledge moves between
        // models, delay triggers are renumbered, and several quest-dependent flags are set.
        foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(pair.Value.InfoID);
            var chr = pair.Value;
            if(info != null)
            {
                if(info.NeedRandomName)
                {
                    // Characters whose info uses random names get one fixed surname substitution
                    // in their stored name.
                    chr.Name = chr.Name.Replace("公治", "公冶");
                }

                // Empty ChangedConsts, ChangedFactors and ItemUsedCountMap collections become
                // null.
                if(chr.ChangedConsts != null && chr.ChangedConsts.Count == 0)
                {
                    chr.ChangedConsts = null;
                }

                if(chr.ChangedFactors != null && chr.ChangedFactors.Count == 0)
                {
                    chr.ChangedFactors = null;
                }

                if(chr.ItemUsedCountMap != null && chr.ItemUsedCountMap.Count == 0)
                {
                    chr.ItemUsedCountMap = null;
                }

                // Every character with known info gets a social record.
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddSocialData(pair.Key);

                // Characters who joined the school get a new map entity of the player character
                // type, linked to them and placed at "home", region "0".
                if(chr.IsJoinedSchool())
                {
                    using (ListPool<MapEntityData>.Block(out var list))
                    {
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID, 1, list, pair.Key);
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("home", "0", list[0]);
                    }
                }

                // Characters with random images get a newly generated image set. Bonze characters
                // have fore hair, back hair and left eyebrow sprites cleared.
                if(info.RandomImage)
                {
                    var imageSet = SingletonMonoBehaviour<CharacterModel>.Instance.AddChrImage(pair.Key, true);
                    if (info.Class == CharacterClass.Bonze)
                    {
                        if(imageSet.PartDict.TryGetValue((int) CharacterImagePartType.ForeHair, out var imagePart))
                        {
                            imagePart.SPName = null;
                        }
                        if(imageSet.PartDict.TryGetValue((int) CharacterImagePartType.BackHair, out imagePart))
                        {
                            imagePart.SPName = null;
                        }
                        if(imageSet.PartDict.TryGetValue((int) CharacterImagePartType.LEyebrow, out imagePart))
                        {
                            imagePart.SPName = null;
                        }
                    }
                    // Male and eunuch characters aged 30 or older who have a beard part with no
                    // sprite get a random beard.
                    if ((chr.Gender == (int)GenderType.Male || chr.Gender == (int)GenderType.Eunuch) && chr.GetRealAge() >= 30)
                    {
                        if (imageSet.PartDict.TryGetValue((int) CharacterImagePartType.Beard, out var beardInfo)
                            && beardInfo.SPName == null)
                        {
                            beardInfo.RandomSP(chr.Gender, true);
                        }
                    }

                    var stat = chr.GetStat(CharacterPropertyType.Appearance);
                    if (stat != null)
                    {
                        // The lower the Appearance raw value, the more face parts are pushed to
                        // the extremes of their configured position and size. Every part costs 9,
                        // and the loop stops when less than 9 remains. Example: raw value 20 gives
                        // 30, then 21, 12 and 3, so three parts change. A raw value of 41 or more
                        // changes nothing.
                        int tryCount = 50 - stat.RawValue;
                        while (tryCount > 9)
                        {
                            // The loop walks image part types from LEyebrow to Mouth in enum
                            // order. If it finishes the range with budget left, the outer while
                            // starts again at LEyebrow.
                            for (CharacterImagePartType imagePartType = CharacterImagePartType.LEyebrow; imagePartType <= CharacterImagePartType.Mouth; imagePartType++)
                            {
                                var partConfig = CharacterImageManager.StandardConfig.PartConfigDict[imagePartType];
                                imageSet.PartDict.TryGetValue((int) imagePartType, out var partInfo);
                                float imgOffsetX;
                                // Each axis and the size ratio are set to the configured minimum
                                // or maximum with equal odds, never to a value in between.
                                if (UnityEngine.Random.value <= 0.5f)
                                {
                                    imgOffsetX = partConfig.PosRatioXMin;
                                }
                                else
                                {
                                    imgOffsetX = partConfig.PosRatioXMax;
                                }
                                
                                float imgOffsetY;
                                if (UnityEngine.Random.value <= 0.5f)
                                {
                                    imgOffsetY = partConfig.PosRatioYMin;
                                }
                                else
                                {
                                    imgOffsetY = partConfig.PosRatioYMax;
                                }
                                partInfo.PosOffset = new Vector2(imgOffsetX, imgOffsetY);

                                if (UnityEngine.Random.value <= 0.5f) // 随机变化SizeRatio
                                {
                                    partInfo.SizeRatio = partConfig.SizeRatioMin;
                                }
                                else
                                {
                                    partInfo.SizeRatio = partConfig.SizeRatioMax;
                                }
                                tryCount -= 9;
                                if (tryCount < 9)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else if(info.ImageSet != null && info.ImageSet.CustomSP == null)
                {
                    // Characters with a preset image set but no custom sprite get their Appearance
                    // value from that image set. A missing stat is first created with the info's
                    // Appearance value as its maximum.
                    var appearanceStat = chr.GetStat(CharacterPropertyType.Appearance);
                    if (appearanceStat == null)
                    {
                        info.Properties.TryGetValue((int) CharacterPropertyType.Appearance, out var maxValue);
                        appearanceStat = new SimpleCharacterStat(CharacterPropertyType.Appearance, maxValue);
                        chr.Stats[(int) CharacterPropertyType.Appearance] = appearanceStat;
                    }
                    appearanceStat.SetCurrentRawValue(SingletonMonoBehaviour<CharacterModel>.Instance.GetAppearanceFromImageSet(info.ImageSet));//定义profile且没定义customSP的角色的外貌值
                }
            }
        }

        #region 武功初始化及修复
        // Towns that family members are moved to when they sit in one of the location IDs listed
        // below.
        var randomAllianceIDList = new List<string>();
        randomAllianceIDList.Add("yangzhou");
        randomAllianceIDList.Add("luoyang");
        randomAllianceIDList.Add("changan");
        randomAllianceIDList.Add("suzhou");
        randomAllianceIDList.Add("hangzhou");
        randomAllianceIDList.Add("lanzhou");

        // Every knowledge skill ID known to KnowledgeModel, used below to copy matching entries
        // from each character's info.
        var defaultSkillIDList = new List<string>();
        var knowledgeDict = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos();
        foreach (var pair in knowledgeDict)
        {
            defaultSkillIDList.Add(pair.Key);
        }
        foreach (var pair in SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.mEntityDataDict)
        {
            var target = pair.Value.GetTarget<Character>();
            if (target != null)
            {
                if (target.InfoID == SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID)
                {
                    // Entities of the player character type lose their destruct time.
                    pair.Value.RemoveTemporaryValue(EntityTempValue.DestructTime);
                }

                if (pair.Value.LocationID == "rq-cave0" || pair.Value.LocationID == "rq-island0"
                    || pair.Value.LocationID == "rq_desert0" || pair.Value.LocationID == "rq_marsh0"
                    || pair.Value.LocationID == "rq_pit0")
                {
                    // Characters in those location IDs who are neither followers nor school
                    // members, and whose alliance is a family, are moved to a random town and a
                    // random spawn region in it.
                    if (!SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(pair.Key))
                    {
                        if (!target.IsJoinedSchool())
                        {
                            //家族成员随机移动到列表中的城镇
                            var alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(target.Alliance);
                            if (alliance != null && alliance.IsFamily)
                            {
                                var locationID = randomAllianceIDList.GetRandomValue();
                                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(locationID, SingletonMonoBehaviour<MapModel>.Instance.GetRandomSpawnRegionID(locationID), pair.Value);
                            }
                        }
                    }
                }
                // The entity's backpack list, when not empty, is copied into the character's own
                // Backpack as a new list.
                var list = (pair.Value as CharacterEntity).BackPackList;
                if (list != null && list.Count > 0)
                {
                    target.Backpack = new List<int>(list);
                }
                //武功修复
                var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(target?.InfoID);
                // Skills are copied only for characters whose info exists. The `continue` skips
                // just this entity.
                if (info == null) continue;
                if (info.KnowledgeMap != null)
                {
                    foreach (var knowledgeID in defaultSkillIDList)
                    {
                        // Every knowledge skill in the info is written as a new entry, with the
                        // same inclusive random bonus as in Fix2051. Existing entries with the
                        // same ID are overwritten, and others are kept.
                        if (info.KnowledgeMap.TryGetValue(knowledgeID, out var knowledgeInfo))
                        {
                            if (target.KnowledgeSkills == null)
                            {
                                target.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
                            }
                            var lvl = knowledgeInfo.Lvl;
                            if (info.Preset != null && info.Preset.RandomKnowledge)
                            {
                                lvl += UnityEngine.Random.Range(info.Preset.KnowledgeLevelMin, info.Preset.KnowledgeLevelMax + 1);
                            }
                            KnowledgeSkillData presetData = new KnowledgeSkillData
                            {
                                ID = knowledgeID,
                                Lvl = lvl
                            };
                            target.KnowledgeSkills[knowledgeID] = presetData;
                        }
                    }
                }
            }
        }
        #endregion

        #region fix 安静躺|开门破阵法
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_005");
        // The "zhuxian004_show" flag is added when quest "zhuxian_005" is missing or below stage 1
        // and "zhuxian_004" is at stage 7 or later.
        if (quest == null || quest.Stage < 1)
        {
            quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_004");
            if (quest != null && quest.Stage >= 7)
            {
                SingletonMonoBehaviour<MapModel>.Instance.AddFlag("zhuxian004_show");
            }
        }
        #endregion

        #region fix 密玄现状
        quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_008");
        // The "zhuxian008_show" flag is added when quest "zhuxian_008" is at a stage from 15 to
        // 28.
        if (quest != null && quest.Stage < 29)
        {
            if (quest.Stage >= 15)
            {
                SingletonMonoBehaviour<MapModel>.Instance.AddFlag("zhuxian008_show");
            }
        }
        #endregion

        #region fix 中枢维护升级
        if(SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedKnowledgeBookMap != null)
        {
            // Collected knowledge books and knowledge move from MartialSkillModel to
            // KnowledgeModel when present. The source fields are then nulled, so the data ends up
            // in KnowledgeModel only.
            SingletonMonoBehaviour<KnowledgeModel>.Instance.mUserData.CollectedKnowledgeBookMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedKnowledgeBookMap;
        }
        if(SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedKnowledgeMap != null)
        {
            SingletonMonoBehaviour<KnowledgeModel>.Instance.mUserData.CollectedKnowledgeMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedKnowledgeMap;
        }
        SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedKnowledgeBookMap = null;
        SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedKnowledgeMap = null;
        #endregion

        if(SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.CompeteDataMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.CompeteDataMap)
            {
                // SkillType is used as an index into SchoolKnowledgeIDList only when it lies
                // inside the list. Out-of-range values keep their old KnowledgeID.
                if(pair.Value.SkillType >= 0 && pair.Value.SkillType < SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList.Count)
                {
                    pair.Value.KnowledgeID = SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList[pair.Value.SkillType];
                }
            }
        }

        // Zero means delay triggers have no IDs yet. The counter starts at 1 and each existing
        // trigger takes the next value. Example: three triggers get 1, 2 and 3, and the counter
        // ends at 4.
        if(SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.NextDelayTriggerID == 0)
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.NextDelayTriggerID = 1;
            if(SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.DelayTriggers != null)
            {
                foreach (var trigger in SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.DelayTriggers)
                {
                    trigger.ID = SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.NextDelayTriggerID++;
                }
            }
            
        }

        //为登记入门的角色创建实体
        foreach (var chrID in SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollChrIDList)
        {
            // Every enrolled character gets a player-type entity at "home", region "0", with its
            // AI paused.
            using (ListPool<MapEntityData>.Block(out var list))
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID, 1, list, chrID);
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("home", "0", list[0]);
                list[0].SetTemporaryValue(EntityTempValue.PauseAI, 1);
            }
        }

        // A compete state stored as raw value 3 is moved to AllRoundEnd, with the round end set to
        // the current time.
        if(SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.State == (LunWuState)3)
        {
            SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.State = LunWuState.AllRoundEnd;
            SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.RoundEndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters;
        }

        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("yueshuangning-male_0_20200828210853");
        if(entityData != null)
        {
            // If this entity has a character, one item is generated from the "special-cloth10"
            // info and equipped when generation yields one.
            if(entityData.GetTarget<Character>() is {} playerChr)
            {
                using (ListPool<ItemData>.Block(out var equips))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo("special-cloth10", equips, 1);
                    if (equips.Count > 0)
                    {
                        playerChr.EquipItem(equips[0], ItemStorageType.None);
                    }
                }
            }
        }
    }

    private void Fix3001()
    {
        // A positive remaining prison term has the current TotalQuarters added to it.
        if (SingletonMonoBehaviour<CriminalModel>.Instance.mUserData.RemainingPrisonTerm > 0)
        {
            SingletonMonoBehaviour<CriminalModel>.Instance.mUserData.RemainingPrisonTerm += SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters;
        }

        // Empty strings are removed from the relation lists of existing characters. List.Remove
        // takes out only the first empty entry in each list.
        foreach (var pair in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
        {
            var list = pair.Value;
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(pair.Key);
            if(chr == null)
            {
                continue;
            }

            if(list.RelationMap != null)
            {
                foreach (var relationPair in list.RelationMap)
                {
                    var relation = relationPair.Value;
                    if(relation.RelationList != null)
                    {
                        relation.RelationList.Remove(string.Empty);
                    }
                }
            }
        }

        foreach (var pair in SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.mEntityDataDict)
        {
            if(pair.Value is CharacterEntity chr)
            {
                // Comatose characters with AI get a wake-up time 4 quarters after the current
                // time.
                if (chr.HasProperty(EntityProperty.HaveAI) && chr.State == EntityState.Comatose)
                {
                    chr.SetTemporaryValue(EntityTempValue.WakeUpTime, SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 4);
                }
            }
        }
    }
    private void Fix3002()
    {
        // Collects every item ID that something still references, then deletes items in
        // ItemDataMap that are not in the set. The dictionary comes from the pool and is handed
        // back at the end of the method.
        var existItemIDDict = DictionaryPool<int, bool>.Get();
        foreach (var pair in SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.mEntityDataDict)
        {
            if (pair.Value.GetEntityType() == MapEntityType.Character)
            {
                var chr = pair.Value.GetTarget<Character>();
                if (chr != null)
                {
                    // Characters with AI are charged a very large sum, which goes through the
                    // entity's own CostMoney.
                    if (pair.Value.HasProperty(EntityProperty.HaveAI))
                    {
                        ((CharacterEntity) pair.Value).CostMoney(10000000);
                    }

                    if (chr.Backpack != null)
                    {
                        using (DictionaryPool<string, ItemData>.Block(out var itemNameMap))
                        {
                            //合并角色背包中可叠加的同类物品
                            for (int i = chr.Backpack.Count - 1; i >= 0; i--)
                            {
                                var id = chr.Backpack[i];
                                var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
                                if (item != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo))
                                {
                                    if (itemInfo.MaxStack > 1)
                                    {
                                        if (itemNameMap.TryGetValue(item.InfoID, out var singleItem))
                                        {
                                            singleItem.Amount += item.Amount;
                                            chr.Backpack.RemoveAt(i);
                                            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(item, ItemStorageType.PersonalBackpack);//把后面的物品统一移除，往前面的物品叠加
                                        }
                                        else
                                        {
                                            itemNameMap[item.InfoID] = item;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Equipped items count as referenced.
                    if (chr.EquipMap != null)
                    {
                        foreach (var pair2 in chr.EquipMap)
                        {
                            existItemIDDict[pair2.Value] = true;
                        }
                    }
                }
            }
            else if (pair.Value.GetEntityType() == MapEntityType.Item)
            {
                existItemIDDict[pair.Value.TargetID] = true;
            }

            //物品实体和角色实体都有背包
            var listID = pair.Value.GetBackpackList(true);
            if (listID != null)
            {
                foreach (var id in listID)
                {
                    existItemIDDict[id] = true;
                }
            }
        }

        for (var type = InventoryType.Vault; type <= InventoryType.Backpack; type++)
        {
            foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory[type])
            {
                foreach (var id in pair.Value)
                {
                    existItemIDDict[id] = true;
                }
            }
        }

        if(SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap)
            {
                existItemIDDict[pair.Value.FoodID] = true;
            }
        }

        foreach (var pair in SingletonMonoBehaviour<ForestModel>.Instance.mUserData.WorkDataMap)
        {
            if(pair.Value.FoodList != null)
            {
                foreach (var id in pair.Value.FoodList)
                {
                    existItemIDDict[id] = true;
                }
            }
            if(pair.Value.Backpack != null)
            {
                foreach (var id in pair.Value.Backpack)
                {
                    existItemIDDict[id] = true;
                }
            }
        }
        foreach (var pair in SingletonMonoBehaviour<StableModel>.Instance.mUserData.WorkDataMap)
        {
            if(pair.Value.FoodList != null)
            {
                foreach (var id in pair.Value.FoodList)
                {
                    existItemIDDict[id] = true;
                }
            }
            if(pair.Value.Backpack != null)
            {
                foreach (var id in pair.Value.Backpack)
                {
                    existItemIDDict[id] = true;
                }
            }
        }

        if(SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
            {
                foreach (var rqItem in pair.Value.QuestItemDataList)
                {
                    existItemIDDict[rqItem.ItemDataID] = true;
                }
            }
        }
        
        foreach (var pair in SingletonMonoBehaviour<BuildingModel>.Instance.mUserData.BuildingDataMap)
        {
            if(pair.Value.DecorationList != null)
            {
                foreach (var itemData in pair.Value.DecorationList)
                {
                    existItemIDDict[itemData.ID] = true;
                }
            }
        }

        foreach (var pair in SingletonMonoBehaviour<SchoolShopModel>.Instance.mUserData.ShopDataMap)
        {
            var shopData = pair.Value;
            foreach (var itemID in shopData.GoodsList)
            {
                existItemIDDict[itemID] = true;
            }
        }

        foreach (var pair in SingletonMonoBehaviour<SchoolTheatreModel>.Instance.mUserData.TheatreDataMap)
        {
            var theatreData = pair.Value;
            foreach (var itemID in theatreData.GoodsList)
            {
                existItemIDDict[itemID] = true;
            }
        }


        using (ListPool<int>.Block(out var idList))
        {
            foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)//清理没有在背包里的itemdata
            {
                // An item whose WearerID is -1 loses that property. This happens before the
                // reference check, so it applies to items that are kept as well.
                if (pair.Value.PropertyMap.TryGetValue((int) ItemProperty.WearerID, out var chrID) && chrID == -1)
                {
                    pair.Value.PropertyMap.Remove((int) ItemProperty.WearerID);//道具的主人不存在时，移除道具绑定的数据
                }
                // IDs are collected first and deleted afterwards, so ItemDataMap is not changed
                // while it is being enumerated.
                if (!existItemIDDict.ContainsKey(pair.Key))
                {
                    idList.Add(pair.Key);
                }
            }
            foreach (var itemID in idList)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap.Remove(itemID);
            }
        }

        foreach (var pair in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
        {
            if(pair.Value.RelationMap != null)
            {
                foreach (var pair2 in pair.Value.RelationMap)
                {
                    if(pair2.Value.RelationList != null)
                    {
                        // Empty relation lists become null.
                        if(pair2.Value.RelationList.Count == 0)
                        {
                            pair2.Value.RelationList = null;
                        }
                    }
                }
            }
        }

        DictionaryPool<int, bool>.Recycle(existItemIDDict);
    }

    private void Fix3003()
    {
        foreach (var pair in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
        {
            var data = pair.Value;
            if (data.RelationMap != null)
            {
                using (ListPool<int>.Block(out var list))
                {
                    foreach (var pair2 in data.RelationMap)
                    {
                        // A relation is pruned when impression is below 10000 and hatred below 15.
                        // Otherwise, while more than 40 relations would remain, relations with
                        // hatred below 41 and an empty or missing relation list are also pruned.
                        // Example: 60 relations with 10 already pruned leaves 50, so pruning
                        // continues until 40 would remain.
                        if (pair2.Value.Impression < 10000 && pair2.Value.Hatred < 15)
                        {
                            list.Add(pair2.Key);
                        }
                        else if (data.RelationMap.Count - list.Count > 40 && pair2.Value.Hatred < 41 && (pair2.Value.RelationList == null
                            || pair2.Value.RelationList.Count == 0))
                        {
                            list.Add(pair2.Key);
                        }
                    }
                    foreach (var chrID in list)
                    {
                        // Deletion happens after the scan, so RelationMap is not changed while it
                        // is being enumerated.
                        data.RelationMap.Remove(chrID);
                    }
                }
            }
            // Every social record gets a new empty TimeList, even when it has no relations.
            data.TimeList = new List<int>();
        }
    }

    private void Fix3007()//处理武评论后的对手实体销毁
    {
        // Enrolled entity IDs move into the idle-man alliance's random entity list, and the enroll
        // list is emptied.
        var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.IdleManAllianceID);
        allianceData.RandomEntityIDList.AddRange(SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollEntityIDList);
        SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollEntityIDList.Clear();
        
        // Walks backwards so RemoveAt keeps unchecked indexes valid. Characters who already joined
        // the school leave that list and are detached from enrolment, triggers, alliances, random
        // quests and the destructable map. They are also reset to Normal with no temporary values,
        // and their mate, follower or assistant status is cleared.
        for(int i = allianceData.RandomEntityIDList.Count - 1; i >= 0; --i)
        {
            var entityID = allianceData.RandomEntityIDList[i];
            if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) is CharacterEntity chrEntity)
            {
                var chr = chrEntity.GetTarget<Character>();
                if(chr != null)
                {
                    if (chr.IsJoinedSchool())
                    {
                        allianceData.RandomEntityIDList.RemoveAt(i);
                        SingletonMonoBehaviour<SchoolModel>.Instance.RemoveEnrollChr(chrEntity.TargetID);
                        SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityFlags(chrEntity.ID);
                        SingletonMonoBehaviour<AllianceModel>.Instance.RemoveAllianceEntity(chrEntity.ID);
                        SingletonMonoBehaviour<RandomQuestModel>.Instance.OnEntityDestructed(chrEntity.ID);

                        SingletonMonoBehaviour<MapEntityModel>.Instance.mDestructableMap?.Remove(chrEntity.ID);
                        var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chr?.InfoID);
                        chrEntity.State = EntityState.Normal;
                        chrEntity.TempValues.Clear();

                        if(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID == chrEntity.ID)
                        {
                            SingletonMonoBehaviour<MapEntityModel>.Instance.UnsetMate();
                        }
                        else
                        {
                            SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(chrEntity.ID, false);
                            SingletonMonoBehaviour<MapEntityModel>.Instance.SetAssistant(chrEntity.ID, false);
                        }
                    }
                }
            }
        }

        foreach (var pair in SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.mEntityDataDict)
        {
            var entityData = pair.Value;
            if(entityData.GetEntityType() == MapEntityType.Character)
            {
                var chr = pair.Value.GetTarget<Character>();
                if(chr != null)
                {
                    // Player-type characters outside the school and outside the idle list are
                    // queued for destruction, unless they are enrolled, in which case they become
                    // idle men.
                    if (chr.InfoID == "player" && !chr.IsJoinedSchool() && !allianceData.RandomEntityIDList.Contains(pair.Key))
                    {
                        if (!SingletonMonoBehaviour<SchoolModel>.Instance.IsEnrollChr(chr.ID))
                        {
                            SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(pair.Key, false);
                        }
                        else
                        {
                            SingletonMonoBehaviour<AllianceModel>.Instance.AddIdleMan(pair.Key);
                        }
                    }
                    // School members lose their personal backpack items and the same attachments
                    // as above, so that they remain only as school characters.
                    if (chr.IsJoinedSchool())
                    {
                        if(chr.Backpack != null)
                        {
                            foreach (var id in chr.Backpack)
                            {
                                SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(id, ItemStorageType.PersonalBackpack);
                            }
                            chr.Backpack.Clear();
                        }
                    
                        SingletonMonoBehaviour<SchoolModel>.Instance.RemoveEnrollChr(entityData.TargetID);
                        SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityFlags(entityData.ID);
                        SingletonMonoBehaviour<AllianceModel>.Instance.RemoveIdleMan(entityData.ID);
                        var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chr?.InfoID);
                        SingletonMonoBehaviour<AllianceModel>.Instance.RemoveAllianceEntity(entityData.ID);

                        SingletonMonoBehaviour<MapEntityModel>.Instance.mDestructableMap?.Remove(entityData.ID);
                        entityData.State = EntityState.Normal;
                        entityData.TempValues.Clear();

                        if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID == entityData.ID)
                        {
                            SingletonMonoBehaviour<MapEntityModel>.Instance.UnsetMate();
                        }
                        else
                        {
                            SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(entityData.ID, false);
                            SingletonMonoBehaviour<MapEntityModel>.Instance.SetAssistant(entityData.ID, false);
                        }
                    }
                }
            }
        }

        // Regions "80" to "84" of this location, and the one region below, lose entities with
        // either of the two InfoIDs by queueing them for destruction.
        for (int i = 80; i <= 84; i++)
        {
            var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo("yangzhou-wai", i.ToString());
            foreach (var entityID in region.EntityIDList)
            {
                var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                if(entity != null && (entity.InfoID == "yangzhouwai-dushe" || entity.InfoID == "qiangdao-travel"))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entity.ID, false);
                }
            }
        }
        var region2 = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo("guanwai", "famu");
        foreach (var entityID in region2.EntityIDList)
        {
            var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
            if (entity != null && (entity.InfoID == "yangzhouwai-dushe" || entity.InfoID == "qiangdao-travel"))
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entity.ID, false);
            }
        }

        // When nobody is listed as dispatched, the leader is added.
        if (SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Count == 0)
        {
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Add(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
        }
        
        //为建筑物创建实体
        var idList = ListPool<string>.Get();
        // Candidate home regions "1" to "N" for buildings without a fixed place. Regions reserved
        // by the buildings in the config map are removed from the list.
        var sceneCount = SingletonMonoBehaviour<MapModel>.Instance.GetHomeRegionAmount();
        for (int i = 1; i <= sceneCount; i++)
        {
            idList.Add(i.ToString());
        }
        foreach (var pair in SingletonMonoBehaviour<BuildingModel>.Instance.mGameData.BuildingDataMap)
        {
            var buildingInfo = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(pair.Value.InfoID);
            idList.Remove(buildingInfo.DefaultRegionID);
        }

        using (ListPool<BuildingData>.Block(out var buildingList))
        {
            buildingList.AddRange(SingletonMonoBehaviour<BuildingModel>.Instance.mUserData.BuildingDataMap.Values);
            // Buildings whose info has a DefaultRegionID sort first, so they claim their regions
            // before buildings placed at random. List.Sort does not keep the order within each
            // group.
            buildingList.Sort((building0, building1) =>
            {
                var info0 = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(building0.InfoID);
                var info1 = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(building1.InfoID);
                if(!string.IsNullOrEmpty(info0.DefaultRegionID) && string.IsNullOrEmpty(info1.DefaultRegionID)) {
                    return -1;
                } else if(string.IsNullOrEmpty(info0.DefaultRegionID) && !string.IsNullOrEmpty(info1.DefaultRegionID)) {
                    return 1;
                } else return 0;
            });
            foreach (var buildingData in buildingList)
            {
                // Only buildings without an entity get one. Already-linked buildings keep their
                // entity and place.
                if (string.IsNullOrEmpty(buildingData.EntityID))
                {
                    var info = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(buildingData.InfoID);
                    if (info != null)
                    {
                        using (ListPool<MapEntityData>.Block(out var list))
                        {
                            SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData(info.EnvObjID, 1, list);
                            if (list.Count > 0)
                            {
                                var entityData = list[0];
                                var locationID = SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID;
                                var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID);
                                var regionID = mapInfo.MapCenterID;
                                // A building whose ID is in the config map goes to its info's
                                // default region, on the home map.
                                if (SingletonMonoBehaviour<BuildingModel>.Instance.mGameData.BuildingDataMap.ContainsKey(buildingData.ID))//标签占位符建筑物
                                {
                                    var buildingInfo = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(buildingData.InfoID);
                                    regionID = buildingInfo.DefaultRegionID;
                                }
                                else
                                {
                                    // Info ID 20 is placed by its shop data's common region and
                                    // info ID 21 by its theatre data's common region. Others go to
                                    // their default map and region, or to a random free home
                                    // region.
                                    if (info.ID == 20)
                                    {
                                        var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(buildingData.ID);
                                        var commonRegion = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(shopData.CommonRegionID);
                                        locationID = commonRegion.MapID;
                                        regionID = commonRegion.RegionID;
                                    }
                                    else if (info.ID == 21)
                                    {
                                        var theatreData = SingletonMonoBehaviour<SchoolTheatreModel>.Instance.GetTheatreData(buildingData.ID);
                                        var commonRegion = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(theatreData.CommonRegionID);
                                        locationID = commonRegion.MapID;
                                        regionID = commonRegion.RegionID;
                                    }
                                    else if(!string.IsNullOrEmpty(info.DefaultMapID) && !string.IsNullOrEmpty(info.DefaultRegionID))
                                    {
                                        locationID = info.DefaultMapID;
                                        regionID = info.DefaultRegionID;
                                    } 
                                    else
                                    {
                                        regionID = idList.GetRandomValue();
                                    }
                                }
                                // The chosen region leaves the candidate list, so two random
                                // buildings do not end up in the same region.
                                idList.Remove(regionID);

                                buildingData.EntityID = entityData.ID;
                                // The entity and the building are linked both ways, through
                                // EntityID and through EntityBuildingMap.
                                SingletonMonoBehaviour<BuildingModel>.Instance.mUserData.EntityBuildingMap[entityData.ID] = buildingData.ID;
                                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(locationID, regionID, entityData);
                            }
                        }
                    }
                }
            }
        }

        // The candidate list from ListPool.Get goes back to the pool by hand because it is not
        // inside a using block.
        ListPool<string>.Recycle(idList);
    }

    private void FixAfter3007()
    {
        // Runs after AfterLoadUserData. Every enrolled character's entity is reported to
        // RandomQuestModel as destructed.
        foreach (var chrID in SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollChrIDList)
        {
            var entityID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(chrID);
            SingletonMonoBehaviour<RandomQuestModel>.Instance.OnEntityDestructed(entityID);
        }
    }

    private void FixAfter3008()
    {
        if(SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollChrIDList != null)
        {
            foreach (var chrID in SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnrollChrIDList)
            {
                // Enrolled characters' entities lose their AI data and temporary values and stop
                // being idle men.
                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID);
                if(entityData != null)
                {
                    Singleton<MapEntityAIManager>.Instance.RemoveEntityAIData(entityData.ID);
                    entityData.TempValues.Clear();
                    SingletonMonoBehaviour<AllianceModel>.Instance.RemoveIdleMan(entityData.ID);
                }
            }
        }
    }

    private void FixAfter3010()
    {
        foreach (var pair in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
        {
            if(pair.Value.RelationMap != null)
            {
                //修复关系表中出现自身关系的问题
                pair.Value.RelationMap.Remove(pair.Key);
            }
        }

        //修复存档中目前派遣的建筑物ID和工作数据中的不一致的问题
        var dispatchIDList = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList;
        foreach (var id in dispatchIDList)
        {
            var data = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(id);
            if(data != null)
            {
                // Dispatching each player character again to the building recorded in its work
                // data brings the other dispatch records in line with it.
                SingletonMonoBehaviour<CharacterModel>.Instance.DispatchBuilding(id, data.DispatchBuildingID);
            }
        }
    }

    private void Fix3012()
    {
        foreach (var mapPair in  SingletonMonoBehaviour<MapModel>.Instance.mUserData.mMapDataDict)
        {
            foreach (var regionPair in mapPair.Value.RegionDataDict)
            {
                // Every region of every map gets RegionShopType -1.
                regionPair.Value.RegionShopType = -1;
            }
        }
    }

    private void Fix3015()//未追踪的任务TraceStage默认为-1
    {
        foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
        {
            if (!pair.Value.Tracing)
            {
                // Untracked random quests at TraceStage 0 get -1. Other stages are left as they
                // are.
                if (pair.Value.TraceStage == 0)
                {
                    pair.Value.TraceStage = -1;
                }
            }
        }
    }

    private void FixAfter3016()
    {
        foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            var chr = pair.Value;
            var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chr.InfoID);
            if(info != null)
            {
                // A character's ChrClass is copied from its info's Class when the info exists.
                chr.ChrClass = (int) info.Class;
            }
        }
    }

    private void FixAfter3017()
    {
        // Quest IDs are collected first and removed after the loop, because RemoveQuest changes
        // QuestDataMap, which the loop is enumerating.
        using (ListPool<int>.Block(out var idList))
        {
            foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
            {
                var quest = pair.Value;
                if (quest.FinishedStage == null || quest.FinishedStage.Count == 0)
                {
                    continue;
                }

                // Each quest InfoID pairs with one location ID. A quest that finished stage 4 is
                // removed when the player is not at that location. The location strings are
                // compared exactly as written.
                if (quest.InfoID == "explore_cave0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-cave0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "explore_desert0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-desert0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "explore_island0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-island0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "explore_marsh0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-marsh0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "explore_pit0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-pit0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "shanzhai0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-shanzhai0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "shanzhai1")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq-shanzhai1")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "village0")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq_village0")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "village1")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq_village1")
                    {
                        idList.Add(quest.ID);
                    }
                }
                else if (quest.InfoID == "village2")
                {
                    if (quest.FinishedStage.Contains(4) && SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != "rq_village2")
                    {
                        idList.Add(quest.ID);
                    }
                }
            }

            foreach (var id in idList)
            {
                SingletonMonoBehaviour<RandomQuestModel>.Instance.RemoveQuest(id);
            }
        }

        // Character entities in this map whose ID starts with "initialnpc" are queued for
        // destruction.
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo("initialmap0");
        foreach (var pair in mapInfo.RegionDataDict)
        {
            for (int count = pair.Value.EntityIDList.Count - 1; count >= 0; count--)
            {
                var entityID = pair.Value.EntityIDList[count];
                if(!entityID.StartsWith("initialnpc"))
                {
                    continue;
                }
                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                if(entityData != null && entityData is CharacterEntity)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, false);
                }
            }
        }
    }

    private void Fix3019()
    {
        // The RovingBandits list is reset, and all random entities of the robber alliance are
        // queued for destruction and removed from its list.
        SingletonMonoBehaviour<BountyModel>.Instance.mUserData.RovingBandits = new List<string>();
        var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID);
        if(allianceData?.RandomEntityIDList != null)
        {
            foreach (var id in allianceData.RandomEntityIDList)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(id, false);
            }
            allianceData.RandomEntityIDList.Clear();
        }
    }

    private void Fix3020()
    {
        var map = SingletonMonoBehaviour<MapEntityModel>.Instance.GetAllEntityDataMap();
        foreach (var pair in map)
        {
            // Entities dropped from a character get a destruct time 48 quarters after the current
            // time. The dropped character ID itself is not used.
            if(pair.Value.TryGetTempValue(EntityTempValue.DropFromCharacter, out var dropEntityChrID))
            {
                pair.Value.SetTemporaryValue(EntityTempValue.DestructTime, SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 48);
            }
        }
    }

    private void FixAfter3020()
    {
        //如果选手的实体依然是动态的，加入消失队列
        foreach (var pair in SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.CompetitorMap)
        {
            var competitor = pair.Value;
            if(competitor.EntityID != null)
            {
                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(competitor.EntityID);
                if (entityData == null)
                    continue;
                // Competitor entities that are still dynamic are queued for destruction.
                // Non-dynamic and missing entities are skipped.
                if (!entityData.Dynamic)
                    continue;
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(competitor.EntityID, false);
            }
        }

        // While the compete is in the Started state, contestants are chosen at once.
        if(SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.State == LunWuState.Started)//到时间，结算选手
        {
            SingletonMonoBehaviour<MartialCompeteModel>.Instance.ChooseContestants();
        }
    }

    private void FixAfter3022()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_013");
        // Once this quest is over, the two entities' origin is set to a fixed location and region
        // and marked as changed. Each entity is moved there only if its character has not joined
        // the school.
        if(quest != null && quest.IsOver)
        {
            var duanmin = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("duanmin_0_20200413151100");
            if (duanmin?.GetTarget<Character>() is { } duanminChr)
            {
                duanmin.OriginLocationChanged = true;
                duanmin.OriginLocationID = "taihu";
                duanmin.OriginRegionID = "caolu";
                if (!duanminChr.IsJoinedSchool())
                {
                    SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("taihu", "caolu", duanmin);
                }
            }

            var pig = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("yueshuangning_0_20200828210853");
            if (pig?.GetTarget<Character>() is { } pigChr)
            {
                pig.OriginLocationChanged = true;
                pig.OriginLocationID = "bailianjiao";
                pig.OriginRegionID = "30";
                if (!pigChr.IsJoinedSchool())
                {
                    SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("bailianjiao", "30", pig);
                }
            }
        }
    }

    private void FixAfter3027()
    {
        foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.CustomChrImageMap.map)
        {
            var imageSet = pair.Value;
            if (imageSet.PartDict.TryGetValue((int) CharacterImagePartType.REyebrow, out var rEbBrowInfo) 
                && imageSet.PartDict.TryGetValue((int) CharacterImagePartType.LEyebrow, out var lEbBrowInfo))
            {
                // Each left eyebrow and eye mirrors the right one: the x offset is negated, while
                // y and size are copied. Example: a right offset of (0.1, 0.2) gives a left offset
                // of (-0.1, 0.2).
                lEbBrowInfo.PosOffset = new Vector2(-rEbBrowInfo.PosOffset.x, rEbBrowInfo.PosOffset.y);
                lEbBrowInfo.SizeRatio = rEbBrowInfo.SizeRatio;
            }

            if (imageSet.PartDict.TryGetValue((int) CharacterImagePartType.REye, out var rEyeInfo)
                && imageSet.PartDict.TryGetValue((int) CharacterImagePartType.LEye, out var lEyeInfo))
            {
                lEyeInfo.PosOffset = new Vector2(-rEyeInfo.PosOffset.x, rEyeInfo.PosOffset.y);
                lEyeInfo.SizeRatio = rEyeInfo.SizeRatio;
            }
        }
    }

    private void FixAfter3028()
    {
        using (ListPool<ItemData>.Block(out var buffList))
        {
            for (InventoryType inventoryType = InventoryType.Vault; inventoryType <= InventoryType.Backpack; inventoryType++)
            {
                // Base-game ship items (ModID 0) are taken out of the equipment list of each
                // inventory, from Vault to Backpack, and added back through Inventory.AddItem.
                var bagInventory = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[inventoryType].GetInventoryList((int)ItemType.Equipment);
                // Walking backwards lets RemoveWithoutGroupAt take items out without skipping the
                // next one. The items are added back only after the scan, so the list is not
                // changed while it is being walked.
                for (int i = bagInventory.Count - 1; i >= 0; i--)
                {
                    var itemID = bagInventory[i];
                    var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item?.InfoID, out var info)) 
                        continue;
                    if (info.SubType == (int) ItemSubType.Ships && info.ModID == 0)
                    {
                        bagInventory.RemoveWithoutGroupAt(i);
                        buffList.Add(item);
                    }
                }
                foreach (var item in buffList)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(inventoryType, item, item.Amount, MsgShowType.None);
                }
                buffList.Clear();
            }
        }
    }

    private void FixAfter3030()
    {
        if(SingletonMonoBehaviour<StopeModel>.Instance.mUserData.AutoOperationList != null)
        {
            // The first 0 is removed from the list, and every remaining entry is lowered by 1.
            // Example: [0, 2, 5] becomes [1, 4].
            SingletonMonoBehaviour<StopeModel>.Instance.mUserData.AutoOperationList.Remove(0);
            for (int i = 0; i < SingletonMonoBehaviour<StopeModel>.Instance.mUserData.AutoOperationList.Count; i++)
            {
                SingletonMonoBehaviour<StopeModel>.Instance.mUserData.AutoOperationList[i] -= 1;
            }
        }
    }

    private void FixAfter3032()
    {
        foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
        {
            var quest = pair.Value;
            if (quest.InfoID == "xingxiu_corpse")
            {
                // Random quests with this InfoID are released from hold.
                quest.Hold = false;
            }
        }
    }

    private void FixAfter3034()
    {
        foreach (var pair in SingletonMonoBehaviour<StableModel>.Instance.mUserData.WorkDataMap)
        {
            var data = pair.Value;
            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(data.ChrID);
            if (entityData != null)
            {
                // Stable workers' entities move to the common stable region of their area.
                var regionID = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionByAreaID(data.AreaID, CommonRegionType.Stable);
                var regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(regionID);
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(regionInfo.MapID, regionInfo.RegionID, entityData);
            }
        }
    }

    private void FixAfter3039()
    {
        foreach (var pair in SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.AllianceDataMap)
        {
            var data = pair.Value;
            // Unity's integer Random.Range excludes the upper bound, so the multiplier is 1 to 20.
            // Each alliance's next demand time is therefore 16 to 320 quarters after the current
            // time.
            data.NextDemandTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + UnityEngine.Random.Range(1, 21) * 16;
        }
    }

    private void FixAfter3040()
    {
        foreach (var pair in SingletonMonoBehaviour<ModifierModel>.Instance.mUserData.ModifierMap)
        {
            // Stack values of 0 or below, and NaN if the type is floating point, are set to 1.
            if (!(pair.Value.Stack > 0))
            {
                pair.Value.Stack = 1;
            }
        }
    }

    private void FixAfter3045()
    {
        foreach (var pair in SingletonMonoBehaviour<ShopModel>.Instance.mUserData.ShopDataMap)
        {
            var shopData = pair.Value;
            var shopInfo = SingletonMonoBehaviour<ShopModel>.Instance.GetShopInfo(shopData.InfoID);
            // Mod shops are skipped. Base shops with a refresh interval get a next refresh time of
            // the interval times a random factor from 0.9 to 1.1, rounded up. Example: an interval
            // of 100 gives 90 to 110 quarters after the current time.
            if(shopInfo.ModID != 0)
            {
                continue;
            }
            if(shopInfo.RefreshInterval > 0)
            {
                shopData.NextRefreshTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + Mathf.CeilToInt(shopInfo.RefreshInterval * UnityEngine.Random.Range(0.9f, 1.1f));
                shopData.RefreshGoods = true;
            }
        }
    }

    private void FixAfter4000()
    {
        foreach (var pair in SingletonMonoBehaviour<ShopModel>.Instance.mUserData.ShopDataMap)
        {
            var shopData = pair.Value;
            var shopInfo = SingletonMonoBehaviour<ShopModel>.Instance.GetShopInfo(shopData.InfoID);
            // Base-game weapon and medicine shops are marked to refresh their goods.
            if(shopInfo.ModID == 0 && (shopInfo.Type == (int) ShopType.Weapon || shopInfo.Type == (int) ShopType.Medicine))
            {
                shopData.RefreshGoods = true;
            }
        }
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_007");
        if(quest != null && quest.IsOver)
        {
            // A finished "zhuxian_007" quest adds the "zhuxian_007" map flag.
            SingletonMonoBehaviour<MapModel>.Instance.AddFlag("zhuxian_007");
        }

        foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            if(pair.Value.playerData != null)
            {
                // Characters outside the school lose their join date and their second equipped
                // martial skill in slot 2.
                if(!pair.Value.IsJoinedSchool())
                {
                    pair.Value.playerData.JoinDate = null;
                }
            }

            if(!pair.Value.IsJoinedSchool())
            {
                if(pair.Value.SecondEquipMartials != null)
                {
                    pair.Value.SecondEquipMartials.Remove(2);
                }

                // 角色脱离门派时修复武功点
                var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(pair.Value.InfoID);
                if(info == null || pair.Value.KnowledgeSkills == null)
                {
                    continue;
                }
                // For characters outside the school, the "martial-theory" skill level is set from
                // one school-specific skill chosen by the info's Catalog, overwriting any existing
                // martial-theory entry. Characters without info or knowledge skills are skipped.
                if(info.Catalog == "门派-丐帮" || info.Catalog == "门派-华山")
                {
                    if(pair.Value.KnowledgeSkills.TryGetValue("zhengqijue", out var skillData))
                    {
                        pair.Value.KnowledgeSkills["martial-theory"] = new KnowledgeSkillData { ID = "martial-theory", Lvl = skillData.Lvl };
                    }
                }
                else if(info.Catalog == "门派-五毒")
                {
                    if (pair.Value.KnowledgeSkills.TryGetValue("poison-wudu", out var skillData))
                    {
                        pair.Value.KnowledgeSkills["martial-theory"] = new KnowledgeSkillData { Lvl = skillData.Lvl, ID = "martial-theory" };
                    }
                }
                else if(info.Catalog == "门派-少林")
                {
                    if (pair.Value.KnowledgeSkills.TryGetValue("buddhism", out var skillData))
                    {
                        pair.Value.KnowledgeSkills["martial-theory"] = new KnowledgeSkillData { Lvl = skillData.Lvl, ID = "martial-theory" };
                    }
                }
                else if(info.Catalog == "门派-星宿")
                {
                    if (pair.Value.KnowledgeSkills.TryGetValue("poison-xingxiu", out var skillData))
                    {
                        pair.Value.KnowledgeSkills["martial-theory"] = new KnowledgeSkillData { Lvl = skillData.Lvl, ID = "martial-theory" };
                    }
                }
                else if(info.Catalog == "门派-武当")
                {
                    if (pair.Value.KnowledgeSkills.TryGetValue("taoism", out var skillData))
                    {
                        pair.Value.KnowledgeSkills["martial-theory"] = new KnowledgeSkillData { Lvl = skillData.Lvl, ID = "martial-theory" };
                    }
                }
                else if(info.Catalog == "门派-血刀")
                {
                    if (pair.Value.KnowledgeSkills.TryGetValue("tantra", out var skillData))
                    {
                        pair.Value.KnowledgeSkills["martial-theory"] = new KnowledgeSkillData { Lvl = skillData.Lvl, ID = "martial-theory" };
                    }
                }
            }
        }

        if(SingletonMonoBehaviour<WudaoModel>.Instance.mUserData.EnemyIDMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<WudaoModel>.Instance.mUserData.EnemyIDMap)
            {
                // Enemy characters get a custom title made from their "wudao-buff" modifier names,
                // each wrapped in a color tag and followed by a space.
                foreach (var chrId in pair.Value)
                {
                    var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(chrId);
                    if (entity?.GetTarget<Character>() is { } chr)
                    {
                        var sb = Util.GetStringBuilder();
                        using (ListPool<string>.Block(out var modifierList))
                        {
                            chr.GetAllModifierInfoIDList(modifierList);
                            foreach (var modifierID in modifierList)
                            {
                                if (!modifierID.StartsWith("wudao-buff"))
                                {
                                    continue;
                                }
                                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifierID);
                                sb.AppendFormat("<color=#ff00ff>{0}</color> ", modifierInfo.GetText("Name"));
                            }
                        }
                        if (sb.Length > 0)
                        {
                            // The trailing space after the last name is removed. With no matching
                            // modifiers the title becomes an empty string.
                            sb.Remove(sb.Length - 1, 1);
                        } 
                        chr.CustomTitle = sb.ToString();
                        Util.RecycleStringBuiler(sb);
                    }
                }
            }
        }
        
        // These six martial skills are marked as collected unconditionally.
        SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill("biyundaofa");
        SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill("biyungunfa");
        SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill("biyunqifa");
        SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill("lingyundaofa");
        SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill("lingyungunfa");
        SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill("lingyunqifa");

        // Every random entity of alliance "13" is queued for destruction. The list itself is not
        // cleared here.
        var idleData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("13");
        if(idleData.RandomEntityIDList != null)
        {
            foreach (var entityID in idleData.RandomEntityIDList)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID, false);
            }
        }
    }

    private void FixAfter4002()
    {
        var quest13 = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_013");
        var quest14 = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_014");
        // The trigger for quest 014 is registered when 013 is over, 014 has not started and its
        // switch is absent. Pending delay triggers with that ID are then removed, so it does not
        // fire twice.
        if(quest13 != null && quest13.IsOver && quest14 == null)
        {
            //013完成但未触发014时，补注册014的触发器
            if (!SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.TriggerSwitchMap.ContainsKey("zhuxian_014_00"))
            {
                SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.TriggerSwitchMap["zhuxian_014_00"] = true;
                var trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger("zhuxian_014_00");
                if (trigger != null)
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.RegisterEvent(trigger);
                    //移除仍然存在的014延时触发
                    if (SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.DelayTriggers != null)
                    {
                        // Walks backwards so RemoveAt does not shift delay triggers that have not
                        // been checked.
                        for (int i = SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.DelayTriggers.Count - 1; i >= 0; i--)
                        {
                            var delayTrigger = SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.DelayTriggers[i];
                            if (delayTrigger.TriggerID == "zhuxian_014_00")
                            {
                                SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.DelayTriggers.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        var quest16 = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_016");
        if(quest16 != null && quest16.IsOver)
        {
            // A finished "zhuxian_016" sets "zhuxian_017" to stage 0.
            SingletonMonoBehaviour<QuestModel>.Instance.SetQuestStage("zhuxian_017", 0);
        }
    }

    private void FixAfter4006()
    {
        foreach (var chrPair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            // Life spans are recomputed for every character.
            chrPair.Value.SetLifeSpan();
        }

        foreach (var id in SingletonMonoBehaviour<MapEntityModel>.Instance.FollowerSet)
        {
            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
            // The first follower in a tied-up state becomes the hostage. The loop stops there, so
            // at most one is chosen.
            if (entityData == null || entityData.State != EntityState.TiedUp)
            {
                continue;
            }
            SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID = id;
            break;
        }
    }

    private void FixAfter4008()
    {
        // Quests with this InfoID are collected first and then removed, so QuestDataMap is not
        // changed while it is being enumerated.
        using (ListPool<int>.Block(out var listInt))
        {
            foreach (var pair in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
            {
                if (pair.Value.InfoID.Equals("family_defend6"))
                {
                    listInt.Add(pair.Value.ID);
                }
            }

            foreach (var id in listInt)
            {
                SingletonMonoBehaviour<RandomQuestModel>.Instance.RemoveQuest(id);
            }
        }

        if(SingletonMonoBehaviour<BountyModel>.Instance.mUserData.RovingBandits != null)
        {
            // Roving bandit entities are queued for destruction, and the list is nulled.
            foreach (var entityID in SingletonMonoBehaviour<BountyModel>.Instance.mUserData.RovingBandits)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID, false);
            }

            SingletonMonoBehaviour<BountyModel>.Instance.mUserData.RovingBandits = null;
        }
    }

    private void Fix4015()
    {
        foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
        {
            if(pair.Value.RandomPropertyList != null)
            {
                foreach (var item in pair.Value.RandomPropertyList)
                {
                    // A random property's ID is remapped through the replacement map first. Attack
                    // and defence effect properties then get their values rolled again from the
                    // item's quality.
                    if(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MartialRandomPropertyNameReplaceMap.TryGetValue(item.ID, out var martialEffectID))
                    {
                        item.ID = martialEffectID;
                    }
                    var info = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(item.ID);
                    if(info != null)
                    {
                        if((info is AttackEffectProperty) || (info is DefenceEffectProperty))
                        {
                            item.Value = info.GetRandomValue(pair.Value.GetProperty(ItemProperty.Quality));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 重新初始化农田作物的产出
    /// </summary>
    private void FixAfter4021()
    {
        if(SingletonMonoBehaviour<FarmModel>.Instance.mUserData.Data != null)
        {
            foreach (var field in SingletonMonoBehaviour<FarmModel>.Instance.mUserData.Data.FieldDataList)
            {
                if(field.Crop != null)
                {
                    // Crops in the farm fields set up their products again.
                    field.Crop.InitProducts();
                }
            }
        }
    }

    /// <summary>
    /// 按配置重置角色属性的基础值
    /// </summary>
    private void FixAfter4022()
    {
        foreach (var chrPair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            var chr = chrPair.Value;
            var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chr.InfoID);
            if(info != null)
            {
                foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap)
                {
                    CharacterPropertyType type = (CharacterPropertyType) pair.Key;
                    var stat = chr.GetStat(type);
                    if(stat != null)
                    {
                        // Each property in ChrPropertyInfoMap that the character has gets its base
                        // value from the info. A property absent from the info gets the default,
                        // 0.
                        info.Properties.TryGetValue((int) type, out var baseValue);
                        stat.SetBaseValue(baseValue);
                    }
                }
                
                // The default player property values are applied after that and override the info
                // values for those keys.
                foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DefaultPlayerPropertyMap)
                {
                    chr.GetStat((CharacterPropertyType) pair.Key).SetBaseValue(pair.Value);
                }

                // The mood modifier is recomputed after the base values change.
                chr.UpdateMoodModifier();
            }
        }
    }

    private void FixAfter4024()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_019");
        if(quest != null && quest.Stage == 0)
        {
            // While "zhuxian_019" is at stage 0, the action of trigger "zhuxian_019_00_0" runs
            // with a pooled context, which is recycled afterwards.
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            var trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger("zhuxian_019_00_0");
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteAction(trigger, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    private void FixAfter4027()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_008");
        // At stage 28 of "zhuxian_008", if this entity is in the Normal state, the quest moves to
        // stage 37.
        if(quest != null && quest.Stage == 28)
        {
            var liushi = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("liushi_0_20200828210853");
            if(liushi != null && liushi.State == EntityState.Normal)
            {
                SingletonMonoBehaviour<QuestModel>.Instance.SetQuestStage("zhuxian_008", 37);
            }
        }
    }

    private void FixAfter4028()
    {
        // The school's moral value is recomputed.
        SingletonMonoBehaviour<SchoolModel>.Instance.UpdateMoral();
    }

    private void FixAfter4030()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_021");
        // While "zhuxian_021" is at stage 0, alliances "0", "8", "18", "20" and "21" get their
        // entry flag set.
        if(quest != null && quest.Stage == 0)
        {
            var data = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("0");
            data.SetEntryFlag(true);
            data = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("8");
            data.SetEntryFlag(true);
            data = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("18");
            data.SetEntryFlag(true);
            data = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("20");
            data.SetEntryFlag(true);
            data = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("21");
            data.SetEntryFlag(true);
        }
    }

    private void FixAfter5000()
    {
        // For these entity IDs, the Appearance base value is reset from the character info.
        // Missing entities, and characters without the stat, are skipped.
        string[] ids = { "duanmin_0_20200413151100", "0_20221018115756_2", "0_20230322211057_3",
                            "yangzhou-zhouwu_0_20200410111150", "huashan-yuezhenyuan_0_20190823133346", "0_20230603161128_0",
                            "0_20230426152339_0", "shaolin-xuantong_0_20191128163156", "wudang-zhangxi_0_20200516003430",
                            "0_20210903155618_0", "xingxiu-dumenggong_0_20200821104738", "xuedao-xuedaolaozu_0_20200721032853", "zhuxian_bxc",
                            "yueshuangning_0_20200828210853" };
        foreach (var id in ids)
        {
            var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
            if (data != null)
            {
                var chr = data.GetTarget<Character>();
                chr.Info.Properties.TryGetValue((int)CharacterPropertyType.Appearance, out var value);
                var stat = chr.GetStat(CharacterPropertyType.Appearance);
                if(stat == null)
                {
                    continue;
                }
                stat.SetBaseValue(value);
            }
        }
    }

    private void FixAfter5003()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_029");
        // At stage 14 of "zhuxian_029", alliance "21" gets its entry flag set.
        if (quest != null && quest.Stage == 14)
        {
            var data = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("21");
            if (data != null)
            {
                data.SetEntryFlag(true);
            }
        }
    }

    private void FixAfter5004()
    {
        // Prestige is clamped to the config's PrestigeInterval, index 0 as minimum and 1 as
        // maximum. Every character's RequiredPrestige that is not zero is set to 0.
        SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Prestige = Mathf.Clamp(SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Prestige
            , SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PrestigeInterval[0], SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PrestigeInterval[1]);
        foreach (var chrPair in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
        {
            if(chrPair.Value.GetCurrentValue(CharacterPropertyType.RequiredPrestige) != 0)
            {
                chrPair.Value.SetStatRawValue(CharacterPropertyType.RequiredPrestige, 0);
            }
        }
    }

    private void Fix5006()
    {
        foreach (var pair in SingletonMonoBehaviour<PoisonModel>.Instance.mUserData.PoisonMap)
        {
            // Every poison updates its effect value, with false passed to UpdateEffectValue.
            pair.Value.UpdateEffectValue(false);
        }
    }

    private void Fix5007()
    {
        // Difficulty comes from the old mode flags. Ironman wins over newbie mode, and with
        // neither flag the difficulty is Normal.
        if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.IronmanMode)
        {
            SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty = GameDifficulty.Master;
        }
        else if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.NewbieMode)
        {
            SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty = GameDifficulty.Easy;
        }
        else
        {
            SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty = GameDifficulty.Normal;
        }
    }

    private void Fix5008()
    {
        //兑换商店的兑换次数迁移
        foreach (var pair in SingletonMonoBehaviour<PointStoreModel>.Instance.mUserData.StoreDataMap)
        {
            // Exchange counts keyed by item info ID move to ExchangedItemMap, keyed by exchange
            // goods ID. Each item maps to the first goods entry with that ItemInfoID. Stores
            // without old data or without goods info end with an empty map.
            var data = pair.Value;
            data.ExchangedItemMap = new Dictionary<int, int>();
            if (data.ExchangedMap == null)
            {
                continue;
            }
            var info = SingletonMonoBehaviour<PointStoreModel>.Instance.GetStoreInfo(pair.Key);
            if(info == null || info.ExchangeGoodsList == null)
            {
                continue;
            }
            foreach (var pair2 in data.ExchangedMap)
            {
                var itemID = pair2.Key;
                var amount = pair2.Value;
                foreach (var exchangeGoods in info.ExchangeGoodsList)
                {
                    if(exchangeGoods.ItemInfoID == itemID)
                    {
                        if(data.ExchangedItemMap == null)
                            data.ExchangedItemMap = new Dictionary<int, int>();
                        data.ExchangedItemMap[exchangeGoods.ID] = amount;
                        break;
                    }
                }
            }
        }

        //把背包和金库中的钱币物品转为金钱
        var inventoryList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetInventoryList(1);
        // Walks backwards so removal does not skip the next entry.
        for(int i = inventoryList.Count - 1; i >= 0; i--)
        {
            var itemID = inventoryList[i];
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if(SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
            {
                if(itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
                {
                    inventoryList.RemoveWithoutGroupAt(i);
                    SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Money += itemData.Amount;
                    SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap.Remove(itemData.ID);
                }
            }
        }
        inventoryList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetInventoryList(1);
        for(int i = inventoryList.Count - 1; i >= 0; i--)
        {
            var itemID = inventoryList[i];
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if(SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
            {
                if(itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
                {
                    inventoryList.RemoveWithoutGroupAt(i);
                    SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Money += itemData.Amount;
                    SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap.Remove(itemData.ID);
                }
            }
        }
    }

    private void FixAfter5009()
    {
        var damuQuest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhenxinzhen_damu_qingqiu");
        if(damuQuest != null && damuQuest.IsOver)
        {
            var mainQuest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_001");
            if (mainQuest == null || mainQuest.Stage == -1)
            {
                // When this quest is over and "zhuxian_001" is missing or at stage -1,
                // "zhuxian_001" is set to stage 0 without a message.
                SingletonMonoBehaviour<QuestModel>.Instance.SetQuestStageWithoutMessage("zhuxian_001", 0);
            }
        }
    }

    private void FixAfter5011()//合并金库中可叠加的物品
    {
        foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault])
        {
            var inv = pair.Value;
            // Per vault inventory, the dictionary holds the one stack per item info ID that still
            // has room. Later items pour into it up to MaxStack. Example with MaxStack 99: a stack
            // of 60 and an item of 50 give a full stack of 99 and leave 11, which becomes the next
            // open stack.
            using (DictionaryPool<string, ItemData>.Block(out var dict))
            {
                foreach (var id in inv)
                {
                    var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
                    if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item?.InfoID, out var itemInfo)
                        || itemInfo.MaxStack <= 1)
                    {
                        continue;
                    }

                    if (dict.TryGetValue(itemInfo.ID, out var stackItemData))
                    {
                        if(SingletonMonoBehaviour<ItemModel>.Instance.CanMerge(item, stackItemData))
                        {
                            var maxAmountOfThisStack = itemInfo.MaxStack - stackItemData.Amount;
                            if (item.Amount <= maxAmountOfThisStack)//全部都可以叠加
                            {
                                stackItemData.Amount += item.Amount;
                                item.Amount = 0;
                                // A stack that has just filled leaves the dictionary, so the next
                                // item of the same kind starts a new stack.
                                if (stackItemData.Amount == itemInfo.MaxStack)
                                {
                                    dict.Remove(itemInfo.ID);
                                }
                            }
                            else
                            {
                                stackItemData.Amount = itemInfo.MaxStack;
                                item.Amount -= maxAmountOfThisStack;
                                if (item.Amount < itemInfo.MaxStack)
                                {
                                    dict[itemInfo.ID] = item;
                                }
                            }
                        }
                    }					
                    else if(item.Amount < itemInfo.MaxStack)
                    {
                        // The first partial stack of a kind becomes the open stack. Full stacks
                        // are never registered.
                        dict[itemInfo.ID] = item;
                    }
                }
                // Items emptied by merging, and IDs with no item data, are deleted from
                // ItemDataMap and from the inventory. Walking backwards keeps RemoveAt from
                // skipping entries.
                for (int i = inv.Count - 1; i >= 0; i--)//倒序遍历可以方便remove
                {
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(inv[i]);
                    if (itemData == null || itemData.Amount == 0)
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap.Remove(inv[i]);
                        inv.RemoveAt(i);
                    }
                }
            }
        }
    }

    private void FixAfter5013()//直接给待进食的角色喂食
    {
        if(SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap != null)
        {
            // Each waiting eater is fed its food at once. When the item effect applies, the food
            // is consumed through the forest, the stable or the vault, depending on the schedule.
            // Entries without work data or without a character are skipped.
            foreach (var pair in SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap)
            {
                var data = pair.Value;
                var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(data.ChrID);
                if(workData == null)
                {
                    continue;
                }
                var character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(data.ChrID);
                if(character == null)
                {
                    continue;
                }
                var food = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(data.FoodID);
                if (food != null)
                {
                    if(character.ApplyItemEffect(food) > 0)
                    {
                        if (SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workData.Schedule))
                        {
                            SingletonMonoBehaviour<ForestModel>.Instance.ConsumeFood(character.ID, food);
                        }
                        else if(workData.Schedule == DispatchType.StableTravel)
                        {
                            SingletonMonoBehaviour<StableModel>.Instance.ConsumeFood(character.ID, food);
                        }
                        else
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(food, ItemStorageType.Vault);
                        }
                    }
                }
                // The schedule is recovered whether or not the food existed or took effect.
                SingletonMonoBehaviour<CharacterModel>.Instance.RecoverSchedule(data.ChrID);
            }
            // The waiting list is emptied after every entry has been handled.
            SingletonMonoBehaviour<KitchenModel>.Instance.mUserData.EaterDataMap.Clear();
        }
    }

    private void FixAfter5014()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_032");
        // While "zhuxian_032" is at stage 0, the missing entity is created from info "94" under a
        // fixed entity ID and moved into place.
        if (quest != null && quest.Stage == 0)
        {
            var jack = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("zhuxian_zhike");
            if (jack == null)
            {
                jack = SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("94", "zhuxian_zhike");
                if (jack != null)
                {
                    SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("shaolin", "shijie1", jack);
                }
            }
        }
    }

    private void FixAfter5015()
    {
        if(SingletonMonoBehaviour<ShopModel>.Instance.mUserData.CustomShopItemMap != null)
        {
            foreach (var shopListPair in SingletonMonoBehaviour<ShopModel>.Instance.mUserData.CustomShopItemMap)
            {
                foreach (var shopItem in shopListPair.Value)
                {
                    // Custom shop item qualities of 0 or more go down by 1. Example: 0 becomes -1,
                    // and values already below 0 stay as they are.
                    if (shopItem.Quality >= 0)
                    {
                        shopItem.Quality--;
                    }
                }
            }
        }
    }

    private void FixAfter6002()
    {
        if(SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.Data?.SelectableOrderMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.Data.SelectableOrderMap)
            {
                // Each selectable order's ID is set to its dictionary key.
                pair.Value.ID = pair.Key;
            }
        }
    }

    /// <summary>
    /// 玩家仍停留在随机任务地图时，将玩家移回扬州广场
    /// </summary>
    private void FixAfter6003()
    {
        // When the player is in one of these five location IDs, they are moved to the "yangzhou"
        // location, region "guangchang".
        if(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == "rq-cave0" || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == "rq-island0"
            || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == "rq_desert0" || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == "rq_pit0"
            || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == "rq_tomb0")
        {
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID = "yangzhou";
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID = "guangchang";
        }
    }

    /// <summary>
    /// 重新计算武器卓越词条中受到伤害属性的数值
    /// </summary>
    private void FixAfter6004()
    {
        // Exceptions are caught and logged with the method name, so a failure here does not stop
        // the rest of the load.
        try
        {
            foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mItemListUserData.ItemDataMap)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(pair.Value.InfoID, out var itemInfo)
                    && itemInfo.Type == (int)ItemType.Equipment)
                {
                    if (pair.Value.RandomPropertyList != null && pair.Value.RandomPropertyList.Count > 0)
                    {
                        foreach (var itemRandomProperty in pair.Value.RandomPropertyList)
                        {
                            if (itemRandomProperty.IsExcellent)
                            {
                                var rpInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(itemRandomProperty.ID);
                                // Excellent random properties that add RecieveDamage get their
                                // value again from the item's quality.
                                if (rpInfo is SimpleRandomProperty simpleRandomProperty
                                    && simpleRandomProperty.AddProperty.property == CharacterPropertyType.RecieveDamage)
                                {
                                    var quality = pair.Value.GetProperty(ItemProperty.Quality);
                                    itemRandomProperty.Value = simpleRandomProperty.GetExcellentValue(quality);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("{0}:{1}\n{2}", nameof(FixAfter6004), e.Message, e.StackTrace));
        }
    }

    /// <summary>
    /// 将已派遣的生产数据迁移到生产队列中
    /// </summary>
    private void Fix6008()
    {
        foreach (var pair in SingletonMonoBehaviour<ProduceModel>.Instance.mUserData.ProduceDataMap)
        {
            var data = pair.Value;
            // ProducingList is replaced with a new list. Each dispatched work entry moves into it
            // with ChrID -1, and the dispatch map is then nulled.
            data.ProducingList = new List<ProduceWorkData>();
            if(data.DispatchedChrMap != null)
            {
                foreach (var workPair in data.DispatchedChrMap)
                {
                    var workData = workPair.Value;
                    workData.ChrID = -1;
                    data.ProducingList.Add(workData);
                }
                data.DispatchedChrMap = null;
            }
        }
    }

    private void FixAfter6012()
    {
        foreach (var mapPair in SingletonMonoBehaviour<MapModel>.Instance.mUserData.mMapDataDict)
        {
            var mapData = mapPair.Value;
            // Maps get an empty override dictionary and region dictionary when those are null, so
            // the loop below has something to iterate.
            if(mapData.RegionOverrideDict == null)
            {
                mapData.RegionOverrideDict = new Dictionary<string, RegionOverride>();
            }
            if(mapData.RegionDataDict == null)
            {
                mapData.RegionDataDict = new Dictionary<string, RegionInfo>();
            }
            foreach (var regionPair in mapData.RegionDataDict)
            {
                var regionData = regionPair.Value;
                //迁移区域的动态文本（CustomName与CustomDesc）
                regionData.MapID = mapPair.Key;
                if (regionData.CustomName != null || regionData.CustomDesc != null)
                {
                    var regionOverride = new RegionOverride { Id = regionPair.Key, StringValues = new Dictionary<int, string>() };
                    if (regionData.CustomName != null)
                    {
                        regionOverride.StringValues[(int)RegionOverrideStringValue.Name] = regionData.CustomName;
                        regionData.CustomName = null;
                    }
                    if (regionData.CustomDesc != null)
                    {
                        regionOverride.StringValues[(int)RegionOverrideStringValue.Desc] = regionData.CustomDesc;
                        regionData.CustomDesc = null;
                    }
                    mapData.RegionOverrideDict[regionPair.Key] = regionOverride;
                }
            } 
        }
    }

    private void FixAfter6014()
    {
        var quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_020");
        // When "zhuxian_020" is over and "zhuxian_021" has not started, the action of trigger
        // "zhuxian_020_10_2" runs with a pooled context.
        if(quest != null && quest.IsOver)
        {
            quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData("zhuxian_021");
            if(quest == null)
            {
                var trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger("zhuxian_020_10_2");
                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteAction(trigger, context);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }

        }
    }

    public int[] ArchiveDataFixIDs = new int[] { 1 };
}

/*
 * Runs the save browser. Archives are listed newest-loaded first, and picking one fills ten slot
 * rows from its manual or auto saves. Picking a slot fills the detail area, including a mod list
 * that merges the slot's saved mods with the shared ArchiveModel.SelectedModList. While a slot is
 * selected, Update polls every mod row each frame. It enables loading only when each selected mod
 * counts as installed. SelectedArchiveId, SelectedSlotData and IsAutoToggleOn are shared by all
 * handlers. Init must create the ten slot rows before Show runs, because slot refreshes read rows
 * 0 to 9 by position.
 */
using Custom.Distribution;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelArchive : PanelBase
{
    /// <summary>
    /// Child names under each mod row: the states its Status switch can show, plus the download
    /// progress bar.
    /// </summary>
    private static class UIs
    {
        public const string Status = "Status";
        public const string Downloading = "Downloading";
        public const string DownloadingFG = "DownloadingFG";
        public const string Downloaded = "Downloaded";
        public const string Update = "Update";
        public const string NotInstalled = "NotInstalled";
        public const string LocalUGC = "LocalUGC";
    }

    public ItemList SlotItemList;
    private ItemList mArchiveList;
    /// <summary>
    /// ID of the archive whose slots are listed. It is null when there are no archives, and then
    /// the slot rows show empty.
    /// </summary>
    private string SelectedArchiveId = null;
    /// <summary>
    /// The slot shown in the detail area. When it is null the detail root is hidden and the Load,
    /// Mod and Delete buttons just hide that root and return.
    /// </summary>
    private ArchiveSlotData SelectedSlotData = null;
    /// <summary>
    /// Chooses auto saves over manual saves. It is passed on to every slot lookup, save, load and
    /// delete.
    /// </summary>
    private bool IsAutoToggleOn = false;
    /// <summary>
    /// Set to true before the mod rows are refreshed. Any selected mod that is not installed sets
    /// it back to false.
    /// </summary>
    private bool mAllModInstalled = false;
    /// <summary>
    /// Maps each mod ID to its row. UpdateCurArchiveSlot rebuilds it, and Update walks it every
    /// frame.
    /// </summary>
    private Dictionary<ulong, TransformContainer> mModUIMap = new Dictionary<ulong, TransformContainer>();
    private ItemList mModItemList;

    public override void Init(params object[] args)
    {
        mArchiveList = mContainer["ArchiveList"].ItemList;
        mArchiveList.Init();

        SlotItemList.Init();
        // Gives each slot row an int of UI data, keyed by instance ID. The refresh methods write
        // the row's real slot Index there, or -1 when the row is empty.
        SlotItemList.InitUIData(ItemList.UIDataType.Int);
        InitSlots();
        mContainer["AutoToggle"].SetToggleOnValueChanged(OnAutoToggleValueChanged);

        mModItemList = mContainer["ModItemList"].ItemList;
        mModItemList.Init();

        mContainer["LoadBtn"].SetButtonOnClick(OnLoadBtn);
        mContainer["ModBtn"].SetButtonOnClick(OnModBtn);
        mContainer["bg/ArchiveSlotRoot/Content/buttons/DeleteBtn"].SetButtonOnClick(OnDeleteSlotBtn);
        mContainer["ClearBtn"].SetButtonOnClick(OnClearModBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// The list is rebuilt on every Show. The mod-update listener exists only between Show and
    /// Hide, so events do not touch the panel while it is hidden.
    /// </summary>
    public override void Show(params object[] args)
    {
        ShowArchieves();

        EventDispatcher.AddListener("Mod.OnUGCUpdate", UpdateCurArchiveSlot);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener("Mod.OnUGCUpdate", UpdateCurArchiveSlot);
    }

    private void Update()
    {
        if (!isOpen)
        {
            return;
        }
        //ModList状态监测
        if (SelectedSlotData != null)
        {
            //每帧检查
            mAllModInstalled = true;
            foreach (var kvp in mModUIMap)
            {
                var modID = kvp.Key;
                var modUI = kvp.Value;
                UpdateModItemUI(modUI, modID);
            }
            mContainer["ModTips"].Active = !mAllModInstalled;
            mContainer["LoadBtn"].Button.interactable = mAllModInstalled;
            mContainer["ClearBtn"].Active = !mAllModInstalled;
        }
    }

    /// <summary>
    /// Reuses an existing row by position and creates one only past the current count. Later,
    /// TrimItem drops any leftover rows.
    /// </summary>
    private TransformContainer GetArchiveItem(int index)
    {
        if (mArchiveList.Count > index)
        {
            return mContainer[mArchiveList.GetItem(index)];
        }
        else
        {
            return mContainer[mArchiveList.InstantiateItem()];
        }
    }

    #region Archive
    private void ShowArchieves()
    {
        // Starts from the archive currently loaded, so its row comes up selected. If none is
        // loaded, the first row is used.
        SelectedArchiveId = SingletonMonoBehaviour<ArchiveModel>.Instance.CurArchiveData?.ID;
        int usingIndex = 0;
        Toggle targetToggle = null;
        using (ListPool<ArchiveData>.Block(out var allArchives))
        {
            foreach (var item in SingletonMonoBehaviour<ArchiveModel>.Instance.mArchiveDataMap)
            {
                allArchives.Add(item.Value);
            }
            // Sorts by last load time, newest first, with ties broken by numeric ID in descending
            // order. An ID that fails to parse counts as 0. For example, times 200 and 100 put the
            // first archive ahead; two archives never loaded, with IDs "12" and "7", put 12 first.
            allArchives.Sort((item1, item2) =>
            {
                long item1LastLoadTime = GlobalUserSettingManager.Setting.GetLastLoadTime(item1.ID);
                long item2LastLoadTime = GlobalUserSettingManager.Setting.GetLastLoadTime(item2.ID);
                // 先按 lastLoadTime 排序
                if (item1LastLoadTime != item2LastLoadTime)
                {
                    return item2LastLoadTime.CompareTo(item1LastLoadTime);
                }
                else
                {
                    // 如果 lastLoadTime 相同，按 ID 排序
                    long.TryParse(item1.ID, out long item1ID);
                    long.TryParse(item2.ID, out long item2ID);
                    return -item1ID.CompareTo(item2ID);
                }
            });

            for (int i = 0; i < allArchives.Count; i++)
            {
                var archiveData = allArchives[i];
                string archiveID = archiveData.ID;
                var item = GetArchiveItem(usingIndex++);
                var difficultyInfo = SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.DifficultyInfoList[(int)archiveData.Difficulty];
                item["School"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("{0}-{1}", archiveData.SchoolName, archiveData.LeaderName));
                item["Difficulty"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(difficultyInfo.NameId);
                // The marker appears on the first row only, and only if that archive has a
                // recorded load time above zero.
                item["LastLoadFlag"].Active = i == 0 && GlobalUserSettingManager.Setting.GetLastLoadTime(archiveID) > 0;
                if (archiveID == SelectedArchiveId)
                {
                    targetToggle = item["Toggle"].Toggle;
                }
                // Set without notifying, so rebuilding the rows does not run UpdateSlotList once
                // per row. The single selection happens after the loop.
                item["Toggle"].Toggle.SetIsOnWithoutNotify(archiveID == SelectedArchiveId);
                item["Toggle"].SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        SelectedArchiveId = archiveID;
                        // Master difficulty forces auto mode on without firing the toggle's
                        // handler, so the slots are refreshed only once, just below. Other
                        // difficulties keep the current mode.
                        if (archiveData.Difficulty == GameDifficulty.Master)
                        {
                            mContainer["AutoToggle"].Toggle.SetIsOnWithoutNotify(true);
                            IsAutoToggleOn = true;
                        }
                        UpdateSlotList();
                    }
                });
                item["DeleteBtn"].SetButtonOnClick(() =>
                {
                    // Runs only when the player confirms. If the deleted archive is the one
                    // loaded, the current data is reset as well. The list is then rebuilt, which
                    // selects a row again.
                    Action<bool> callback = (confirm) =>
                    {
                        if (confirm)
                        {
                            SingletonMonoBehaviour<ArchiveModel>.Instance.DeleteArchive(archiveID);
                            if (SingletonMonoBehaviour<ArchiveModel>.Instance.CurArchiveData?.ID == archiveID)
                            {
                                SingletonMonoBehaviour<ArchiveModel>.Instance.CurArchiveData.Reset();
                            }
                            ShowArchieves();
                        }
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = Singleton<LocalizationManager>.Instance.Format("将删除角色[<color=#ff0000>{0}</color>]的存档，是否继续？", archiveData.LeaderName),
                        Callback = callback,
                        Buttons = PromptButton.Ok | PromptButton.Cancel,
                    }); ;
                });
            }
        }
        // Removes rows left over from a longer previous list.
        mArchiveList.TrimItem(usingIndex);
        if (mArchiveList.Count > 0)
        {
            if (targetToggle == null)
            {
                targetToggle = mContainer[mArchiveList.GetItem(0)]["Toggle"].Toggle;
            }
            // Setting isOn to true when it is already on raises no change event. The handler is
            // therefore invoked directly, so the slot list is refreshed in both cases.
            if (targetToggle.isOn)
            {
                targetToggle.onValueChanged.Invoke(true);
            }
            else
            {
                targetToggle.isOn = true;
            }
        }
        else
        {
            // With no archives, all ten slot rows are marked empty and the detail area is hidden.
            SelectedArchiveId = null;
            UpdateSlotList();
        }
    }
    #endregion

    #region Slots
    /// <summary>
    /// Builds the fixed ten slot rows once. Each handler captures its row's instance ID and reads
    /// the slot index from UI data when clicked, so the handlers stay correct after the slot list
    /// is refreshed. The Index label is the row number, starting at 1.
    /// </summary>
    private void InitSlots()
    {
        SlotItemList.Init();
        for (int i = 0; i < 10; ++i)
        {
            var item = SlotItemList.InstantiateItem();
            var container = mContainer[item];
            var itemInstanceID = item.GetInstanceID();
            container["Index"].TextMeshProUGUI.SetText("{0}", i + 1);
            container.SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    // Empty rows hold -1, and that value is passed to GetSlotData as given.
                    SlotItemList.TryGetIntUIData(itemInstanceID, out var index);
                    var archiveData = SingletonMonoBehaviour<ArchiveModel>.Instance.GetArchive(SelectedArchiveId);
                    // 查看模组列表
                    if (archiveData != null)
                    {
                        var slotData = archiveData.GetSlotData(IsAutoToggleOn, index);
                        SelectedSlotData = slotData;
                        // The shared selection is reset to the slot's saved mods, so any edits
                        // start from what the save was made with. Those mods are also handed to
                        // the UGC update.
                        SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Clear();
                        if (slotData != null && slotData.ModList != null)
                        {
                            SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.AddRange(slotData.ModList);
                            Custom.Distribution.ModManager.UpdateUGCMods(SelectedSlotData.ModList);
                        }
                    }
                    else
                    {
                        SelectedSlotData = null;
                    }
                    UpdateCurArchiveSlot();
                }
            });
            container["EditBtn"].SetButtonOnClick(() =>
            {
                // The callback fetches the slot data again when the player submits. It then writes
                // the comment, updates the row's name and saves the slot in the current mode.
                if (SlotItemList.TryGetIntUIData(itemInstanceID, out var index))
                {
                    var archiveData = SingletonMonoBehaviour<ArchiveModel>.Instance.GetArchive(SelectedArchiveId);
                    Action<string> callback = (value) =>
                    {
                        var slotData = archiveData.GetSlotData(IsAutoToggleOn, index);
                        slotData.Comment = value;
                        container["Name"].TextMeshProUGUI.text = slotData.GetName();
                        SingletonMonoBehaviour<ArchiveModel>.Instance.SaveSlotData(archiveData.ID, slotData, IsAutoToggleOn);
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.EditString, RuntimeLayer, new EditStringArgs("存档名字", archiveData.GetSlotData(IsAutoToggleOn, index).GetName(), 10, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
                }
            });
        }
    }

    /// <summary>
    /// Gives a row one of three looks: filled, empty but selectable, or hidden and locked. In auto
    /// mode with 3 auto saves, rows 0 to 2 are filled, rows 3 and 4 are empty, and rows 5 to 9 are
    /// hidden and cannot be clicked.
    /// </summary>
    private void UpdateSlotUI(int index, TransformContainer container, ArchiveSlotData slotData)
    {
        if(slotData == null)
        {
            container["NormalRoot"].Active = false;
            if (IsAutoToggleOn && index >= 5)
            {
                container["EmptyRoot"].Active = false;
                container["Index"].Active = false;
                container.Toggle.interactable = false;
            }
            else
            {
                container["EmptyRoot"].Active = true;
                container["Index"].Active = true;
                container.Toggle.interactable = true;
            }
        }
        else
        {
            container["NormalRoot"].Active = true;
            container["EmptyRoot"].Active = false;
            container["Index"].Active = true;
            container["GameTime"].TextMeshProUGUI.text = slotData.GameTime;
            container["SaveTime"].TextMeshProUGUI.text = slotData.SaveTime;
            container["Name"].TextMeshProUGUI.text = slotData.GetName();
            container["Version"].TextMeshProUGUI.SetText("v{0}.{1}.{2}", slotData.MainVersion, slotData.FunctionVersion, slotData.FixVersion);
            container.Toggle.interactable = true;
        }
    }

    private void UpdateSlotList()
    {
        // Cleared first, so a slot from the previous archive or mode never stays selected.
        SelectedSlotData = null;
        if (!string.IsNullOrEmpty(SelectedArchiveId))
        {
            var archiveData = SingletonMonoBehaviour<ArchiveModel>.Instance.GetArchive(SelectedArchiveId);
            if (IsAutoToggleOn)
            {
                UpdateAutoSlotList(archiveData);
            }
            else
            {
                UpdateManualSlotList(archiveData);
            }
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                var container = mContainer[SlotItemList.GetItem(i)];
                var itemInstanceID = container.transform.GetInstanceID();
                SlotItemList.SetUIData(itemInstanceID, -1);
                UpdateSlotUI(i, container, null);
            }
        }
        // Row 0 is turned on silently, and then its handler is fired directly. This way the detail
        // area is rebuilt even if row 0 was already on.
        mContainer[SlotItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[SlotItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
    }

    private void UpdateAutoSlotList(ArchiveData archiveData)
    {
        using (ListPool<ArchiveSlotData>.Block(out var filteredList))
        {
            var autoSlotList = archiveData.GetAutoSlots();
            // Walks the auto slots backwards, so the last entry goes to row 0. For example, [a, b,
            // c] fills rows 0 to 2 with c, b, a, and rows 3 to 9 get -1.
            for (int i = autoSlotList.Count - 1; i >= 0; i--)
            {
                autoSlotList[i].IsAutoSave = true;
                filteredList.Add(autoSlotList[i]);
            }
            for (int i = 0; i < 10; i++)
            {
                var container = mContainer[SlotItemList.GetItem(i)];
                var itemInstanceID = container.transform.GetInstanceID();
                ArchiveSlotData slotData = null;
                if (i < filteredList.Count)
                {
                    slotData = filteredList[i];
                    // Stores the slot's own Index rather than the row number. The toggle handler
                    // looks the slot up by this value, and OnLoadBtn loads by it.
                    SlotItemList.SetUIData(itemInstanceID, slotData.Index);
                }
                else
                {
                    SlotItemList.SetUIData(itemInstanceID, -1);
                }
                UpdateSlotUI(i, container, slotData);
            }
        }
    }

    private void UpdateManualSlotList(ArchiveData archiveData)
    {
        for (int i = 0; i < 10; i++)
        {
            // Manual row i always shows manual slot i, or empty if there is none.
            var slotData = archiveData.GetSlotData(false, i);
            var container = mContainer[SlotItemList.GetItem(i)];
            var itemInstanceID = container.transform.GetInstanceID();
            if (slotData != null)
            {
                SlotItemList.SetUIData(itemInstanceID, slotData.Index);
            }
            else
            {
                SlotItemList.SetUIData(itemInstanceID, -1);
            }
            UpdateSlotUI(i, container, slotData);
        }
    }
    #endregion

    /// <summary>
    /// Rebuilds the mod rows from scratch. The slot's saved mods come first, kept even if
    /// deselected. After them come selected mods the slot did not have. This method sets only the
    /// tips and clear button; Update sets the Load button each frame.
    /// </summary>
    private void UpdateCurArchiveSlot()
    {
        var root = mContainer["ArchiveSlotRoot"];
        if (SelectedSlotData == null)
        {
            root.Active = false;
            return;
        }
        else
        {
            mModUIMap.Clear();
            mModItemList.Clear();
            //Mod列表全部已经安装
            mAllModInstalled = true;

            root.Active = true;
            root["SchoolNameText"].TextMeshProUGUI.text = SelectedSlotData.SchoolName;
            root["LeaderNameText"].TextMeshProUGUI.text = SelectedSlotData.LeaderName;
            root["DateTimeText"].TextMeshProUGUI.text = SelectedSlotData.GameTime;
            root["SystemTimeText"].TextMeshProUGUI.text = SelectedSlotData.SaveTime;
            root["VersionText"].TextMeshProUGUI.SetText("V{0}.{1}.{2}", SelectedSlotData.MainVersion, SelectedSlotData.FunctionVersion, SelectedSlotData.FixVersion);
            if (SelectedSlotData.ModList != null)
            {
                for (int i = 0; i < SelectedSlotData.ModList.Count; i++)
                {
                    var modID = SelectedSlotData.ModList[i];
                    var modUI = mModItemList.InstantiateItem();
                    var container = mContainer[modUI];
                    mModUIMap[modID] = container;
                    // Removes the mod from the selection and rebuilds the rows. A saved mod stays
                    // listed, now in red, with no remove button.
                    container["RemoveBtn"].SetButtonOnClick(() =>
                    {
                        SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Remove(modID);
                        UpdateCurArchiveSlot();
                    });
                    UpdateModItemUI(container, modID);
                }
            }
            for (int i = 0; i < SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Count; i++)
            {
                var modID = SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList[i];
                if (SelectedSlotData.ModList == null || !SelectedSlotData.ModList.Contains(modID))
                {
                    var modUI = mModItemList.InstantiateItem();
                    var container = mContainer[modUI];
                    mModUIMap[modID] = container;
                    container["RemoveBtn"].SetButtonOnClick(() =>
                    {
                        SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Remove(modID);
                        UpdateCurArchiveSlot();
                    });
                    UpdateModItemUI(container, modID);
                }
            }

            mContainer["ModTips"].Active = !mAllModInstalled;
            mContainer["ClearBtn"].Active = !mAllModInstalled;
        }
    }

    /// <summary>
    /// Sets a mod row's status, name and colour. It clears mAllModInstalled when the mod is
    /// selected but not installed. Local UGC and mods needing an update count as installed. A mod
    /// that is downloading, missing on disk, or unknown does not.
    /// </summary>
    private void UpdateModItemUI(TransformContainer modUI, ulong modID)
    {
        bool installed;
        var modInfo = ModManager.GetModInfo(modID);
        if (modInfo != null)
        {
            var modName = modInfo.Title;
            if (modInfo.IsLocalUGC)
            {
                if (string.IsNullOrEmpty(modInfo.Title))
                {
                    modName = $"未命名本地模组:{modID}";
                }
                modUI[UIs.Status].Switch(UIs.Downloaded);
                installed = true;
            }
            else
            {
                if (modInfo.Item.IsDownloading)
                {
                    modUI[UIs.Status].Switch(UIs.Downloading);
                    // Fill amount is bytes downloaded over the total. For example, 25 of 100 bytes
                    // gives 0.25.
                    var progress = modInfo.Item.DownloadBytesDownloaded * 1f / modInfo.Item.DownloadBytesTotal;
                    modUI[UIs.DownloadingFG].Image.fillAmount = progress;
                    installed = false;
                }
                else
                {
                    if (modInfo.Item.NeedsUpdate)
                    {
                        modUI[UIs.Status].Switch(UIs.Update);
                        installed = true;
                    }
                    else if ((modInfo.IsLocal || modInfo.Item.IsInstalled) && ModManager.IsModExist(modInfo))
                    {
                        modUI[UIs.Status].Switch(UIs.Downloaded);
                        installed = true;
                    }
                    else
                    {
                        modUI[UIs.Status].Switch(UIs.NotInstalled);
                        installed = false;
                    }
                }
            }
            modUI["ModText"].TextMeshProUGUI.text = modName;
        }
        else
        {
            modUI[UIs.Status].Switch(UIs.NotInstalled);
            modUI["ModText"].TextMeshProUGUI.text = $"未知模组:{modID}";
            installed = false;
        }

        // Green means added on top of the save, white means saved and still selected, and red
        // means saved but deselected. Only selected mods get a remove button.
        if (SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Contains(modID))
        {
            if (SelectedSlotData.ModList == null || !SelectedSlotData.ModList.Contains(modID))
            {
                modUI["ModText"].TextMeshProUGUI.color = Color.green;
            }
            else
            {
                modUI["ModText"].TextMeshProUGUI.color = Color.white;
            }
            modUI["RemoveBtn"].Active = true;
        }
        else
        {
            modUI["ModText"].TextMeshProUGUI.color = Color.red;
            modUI["RemoveBtn"].Active = false;
        }

        // Deselected mods never block loading, even if they are not installed.
        if (SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Contains(modID) && !installed)
        {
            mAllModInstalled = false;
        }
    }
    /// <summary>
    /// Deselects each of the slot's saved mods that would not count as installed under the rules in
    /// UpdateModItemUI, and each mod that is unknown. Mods added beyond the slot's list are left
    /// alone. A null ModList is treated as empty.
    /// </summary>
    private void OnClearModBtn()
    {
        foreach (var modID in SelectedSlotData.ModList ?? Enumerable.Empty<ulong>())
        {
            var modInfo = ModManager.GetModInfo(modID);
            if (modInfo != null)
            {
                if (modInfo.IsLocalUGC)
                {
                    continue;
                }
                else
                {
                    if (modInfo.Item.IsDownloading)
                    {
                        continue;
                    }
                    else
                    {
                        if (modInfo.Item.NeedsUpdate)
                        {
                            continue;
                        }
                        else if ((modInfo.IsLocal || modInfo.Item.IsInstalled) && ModManager.IsModExist(modInfo))
                        {
                            continue;
                        }
                    }
                }
                SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Remove(modID);
            }
            else
            {
                SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Remove(modID);
            }
        }
        UpdateCurArchiveSlot();
    }
    #region Button
    private void OnLoadBtn()
    {
        if (SelectedSlotData == null)
        {
            mContainer["ArchiveSlotRoot"].Active = false;
            return;
        }
        // Before loading, a running battle is forced to exit, or else an open quest message is
        // closed.
        if (SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.Battle))
        {
            BattleManager.Instance.ForceToExit();
        }
        else if (SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.QuestMessage);
        }
        // Loads by the slot's stored Index in the current mode, not by the row position.
        SingletonMonoBehaviour<ArchiveModel>.Instance.LoadSlot(SelectedArchiveId, SelectedSlotData.Index, IsAutoToggleOn);
    }

    private void OnAutoToggleValueChanged(bool isOn)
    {
        IsAutoToggleOn = isOn;
        // Switching mode refreshes all ten rows and selects row 0 again.
        UpdateSlotList();
    }
    public void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnModBtn()
    {
        if (SelectedSlotData == null)
        {
            mContainer["ArchiveSlotRoot"].Active = false;
            return;
        }

        // The list panel's result replaces the whole shared selection, and the mod rows are
        // rebuilt from it.
        Action<List<ulong>> callback = (modList) =>
        {
            SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.Clear();
            SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList.AddRange(modList);
            UpdateCurArchiveSlot();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.ModList,RuntimeLayer, callback, SingletonMonoBehaviour<ArchiveModel>.Instance.SelectedModList);
    }

    private void OnDeleteSlotBtn()
    {
        if (SelectedSlotData == null)
        {
            mContainer["ArchiveSlotRoot"].Active = false;
            return;
        }

        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                // Auto saves are deleted by passing the slot data itself; manual saves are deleted
                // by index. The slot list is refreshed afterwards.
                if (IsAutoToggleOn)
                {
                    SingletonMonoBehaviour<ArchiveModel>.Instance.DeleteAutoSlot(SelectedArchiveId, SelectedSlotData);
                }
                else
                {
                    SingletonMonoBehaviour<ArchiveModel>.Instance.DeleteManualSlot(SelectedArchiveId, SelectedSlotData.Index);
                }
                UpdateSlotList();
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Content = Singleton<LocalizationManager>.Instance.Format("将删除存档<color=#ff0000>Save{0}</color>，是否继续？", SelectedSlotData.Index),
            Callback = callback,
            Buttons = PromptButton.Ok | PromptButton.Cancel,
        });
    }
    #endregion
}

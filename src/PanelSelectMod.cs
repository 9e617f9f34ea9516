/*
 * Lets the player pick one locally known mod and passes its ID to a callback supplied by the
 * caller. Show stores the callback, builds the rows from ModManager.LocalModDict, and subscribes
 * to two dispatcher events; Hide removes both subscriptions. While the panel is open, Update
 * re-applies every row's status each frame. Each row's toggle writes its mod ID into mCurModID,
 * and mUIMap maps mod IDs to rows so UpdateModItem can find a row or create it. Confirming works
 * only when the chosen mod exists locally; it then records the mod's open time, saves the settings
 * and closes the panel.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PanelSelectMod : PanelBase
{
    /// <summary>
    /// The ID of the selected mod, where 0 means nothing is selected. OnConfirmBtnClick returns
    /// early while it is 0, and every rebuild resets it because the rows are destroyed.
    /// </summary>
    private ulong mCurModID = 0;
    private ItemList mModItemList;
    /// <summary>
    /// Set from Show's first argument with an as cast, so a wrong argument type leaves this null
    /// and confirming invokes nothing.
    /// </summary>
    private Action<ulong> mCallback;
    /// <summary>
    /// Row lookup by mod ID. It is cleared each time mModItemList is cleared, so no entry points at
    /// a destroyed row.
    /// </summary>
    private Dictionary<ulong, TransformContainer> mUIMap = new Dictionary<ulong, TransformContainer>();
    /// <summary>
    /// Runs once: it sets up the item list and wires the buttons. Show may run many times after
    /// this.
    /// </summary>
    public override void Init(params object[] args)
    {
        mModItemList = mContainer[UIs.ModItemList].ItemList;
        mModItemList.Init();
        mContainer[UIs.RefreshBtn].SetButtonOnClick(OnRefreshBtnClick);
        mContainer[UIs.ConfirmBtn].SetButtonOnClick(OnConfirmBtnClick);
        mContainer[UIs.CloseBtn].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void Show(params object[] args)
    {
        // Show needs at least one argument; an empty args array throws here.
        mCallback = args[0] as Action<ulong>;
        UpdateModList();
        // Subscriptions are added on every Show and removed in Hide. Keeping the two paired stops
        // duplicate handlers from piling up when the panel is opened repeatedly.
        EventDispatcher.AddListener("UpdateLocalMods", UpdateModList);
        EventDispatcher.AddListener<ModInfo>("UpdateModItem", UpdateModItem);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener("UpdateLocalMods", UpdateModList);
        EventDispatcher.RemoveListener<ModInfo>("UpdateModItem", UpdateModItem);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Unity calls this every frame. Polling each local mod keeps the status and download bar
    /// current without relying on events. It does nothing while the panel is closed.
    /// </summary>
    void Update()
    {
        if (!isOpen)
        {
            return;
        }

        //刷新Mod状态
        foreach (KeyValuePair<ulong, ModInfo> pair in ModManager.LocalModDict)
        {
            ulong modID = pair.Key;
            ModInfo modInfo = pair.Value;
            UpdateModItem(modInfo);
        }
    }

    private void UpdateModList()
    {
        mCurModID = 0;
        mModItemList.Clear(true);
        mUIMap.Clear();
        // The pooled list is borrowed only for the duration of the using block. It collects the
        // dictionary values so they can be sorted.
        using (ListPool<ModInfo>.Block(out var list))
        {
            foreach (KeyValuePair<ulong, ModInfo> pair in ModManager.LocalModDict)
            {
                list.Add(pair.Value);
            }

            //按上一次打开时间倒序排
            list.Sort((ModInfo item1, ModInfo item2) =>
            {
                long time1 = GlobalUserSettingManager.Setting.GetModLastOpenTime(item1.Id);
                return GlobalUserSettingManager.Setting.GetModLastOpenTime(item2.Id).CompareTo(time1);
            });

            foreach (ModInfo modInfo in list)
            {
                CreateModItem(modInfo);
                // CreateModItem only wires the callbacks, so this call fills in the ID, the name
                // and the status right away.
                UpdateModItem(modInfo);
            }

            //选中第一个物品
            if (mModItemList.Count > 0)
            {
                // Setting isOn with notification runs the row's toggle handler, which stores that
                // row's mod ID in mCurModID. This works because CreateModItem left the toggle off
                // without notifying.
                mContainer[mModItemList.GetItem(0)][UIs.Toggle].Toggle.isOn = true;
            }
        }
    }

    private TransformContainer GetModUI(ulong ID)
    {
        // TryGetValue leaves value null when the ID has no row, and UpdateModItem takes that as
        // the cue to create one.
        mUIMap.TryGetValue(ID, out var value);
        return value;
    }

    private TransformContainer CreateModItem(ModInfo modInfo)
    {
        Transform item = mModItemList.InstantiateItem();
        TransformContainer container = mContainer[item];
        // The row is registered before its handlers are wired. Registering the same ID again
        // overwrites the earlier row.
        mUIMap[modInfo.Id] = container;

        //toggle
        container[UIs.Toggle].Toggle.SetIsOnWithoutNotify(false);
        container[UIs.Toggle].SetToggleOnValueChanged((bool isOn) =>
        {
            // The lambda captures modInfo, so each row's toggle reports its own mod. Turning a
            // toggle off clears the selection back to 0.
            if (isOn)
            {
                mCurModID = modInfo.Id;
            }
            else
            {
                mCurModID = 0;
            }
        });

        //更新
        container[UIs.Update].SetButtonOnClick(() =>
        {
            // The Update and Install buttons both run the same folder check on the mod's item.
            ModManager.CheckLocalFolderAsync(modInfo.Item);
        });

        //安装
        container[UIs.InstallBtn].SetButtonOnClick(() =>
        {
            ModManager.CheckLocalFolderAsync(modInfo.Item);
        });

        //删除
        container[UIs.DeleteBtn].SetButtonOnClick(() =>
        {
            // Deletion runs only from the confirm panel's callback, after the user types the
            // required word. The Busy panel is opened before DeleteMod is called.
            Action confirm = () =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Busy, "正在尝试删除");
                ModManager.DeleteMod(modInfo.Id);
            };
            string tip = $"若要删除模组{modInfo.Id}[{modInfo.Title}]，请输入\"DELETE\"进行确认";
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InputConfirm, tip, "DELETE", confirm);
        });

        return container;
    }

    private void UpdateModItem(ModInfo modInfo)
    {
        // A mod reported by an event or by Update that has no row yet gets one created here.
        TransformContainer modUI = GetModUI(modInfo.Id);
        if (modUI == null)
        {
            modUI = CreateModItem(modInfo);
        }

        if (modUI != null)
        {
            modUI[UIs.IDText].TextMeshProUGUI.SetText(modInfo.Id.ToString());
            modUI[UIs.NameText].TextMeshProUGUI.SetText(modInfo.Title);
            // The status is chosen in priority order: local copy present gives Downloaded;
            // otherwise, if the mod is not installed or does not exist, the result is a download
            // in progress, then NeedsUpdate, then NotInstalled; an installed, existing mod with no
            // local copy also shows NotInstalled.
            if (ModManager.IsLocalModExist(modInfo))
            {
                modUI[UIs.Status].Switch(UIs.Downloaded);
            }
            else if (!modInfo.Item.IsInstalled || !ModManager.IsModExist(modInfo))
            {
                if (modInfo.Item.IsDownloading || modInfo.SyncFromServer)
                {
                    modUI[UIs.Status].Switch(UIs.Downloading);
                    // Multiplying by 1.0f first makes this a floating-point division. For example,
                    // 250 of 1000 bytes gives a fill of 0.25.
                    float value = 1.0f * modInfo.Item.DownloadBytesDownloaded / modInfo.Item.DownloadBytesTotal;
                    modUI[UIs.DownloadingFG].Image.fillAmount = value;
                }
                else
                {
                    if (modInfo.Item.NeedsUpdate)
                    {
                        modUI[UIs.Status].Switch(UIs.Update);
                    }
                    else
                    {
                        modUI[UIs.Status].Switch(UIs.NotInstalled);
                    }
                }
            }
            else
            {
                //订阅了mod，但是文件夹不存在本地
                modUI[UIs.Status].Switch(UIs.NotInstalled);
            }
        }
    }

    private void OnConfirmBtnClick()
    {
        if (mCurModID == 0)
        {
            return;
        }

        ModInfo modInfo = ModManager.GetModInfo(mCurModID);
        // Only a mod with a local copy can be confirmed. Otherwise the panel stays open and
        // nothing is reported.
        if (ModManager.IsLocalModExist(modInfo))
        {
            mCallback?.Invoke(mCurModID);
            // Recording the open time puts this mod first the next time the list is sorted.
            GlobalUserSettingManager.Setting.SetModLastOpenTime(mCurModID);
            GlobalUserSettingManager.Save();
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    private void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// Cancel and confirm coming from outside the buttons go through the same handlers.
    /// </summary>
    public override void OnCancel()
    {
        OnCloseBtnClick();
    }

    public override void OnConfirm()
    {
        OnConfirmBtnClick();
    }

    private void OnRefreshBtnClick()
    {
        // Refreshing clears the rows and the map but leaves mCurModID as it was. The next Update
        // recreates unsorted rows through UpdateModItem, and an UpdateLocalMods event rebuilds the
        // sorted list.
        mModItemList.Clear(true);
        mUIMap.Clear();
        ModManager.CheckLocalMods();
    }

    /// <summary>
    /// Key strings for the TransformContainer lookups. Each value equals its field name through
    /// nameof, so renaming a field changes the key, and the key must still match the UI element
    /// names.
    /// </summary>
    private static class UIs
    {
        public static readonly string ModItemList = nameof(ModItemList);
        public static readonly string ModItem = nameof(ModItem);
        public static readonly string OnSelect = nameof(OnSelect);
        public static readonly string IDText = nameof(IDText);
        public static readonly string NameText = nameof(NameText);
        public static readonly string Status = nameof(Status);
        public static readonly string EnableToggle = nameof(EnableToggle);
        public static readonly string Downloading = nameof(Downloading);
        public static readonly string DownloadingFG = nameof(DownloadingFG);
        public static readonly string Downloaded = nameof(Downloaded);
        public static readonly string Update = nameof(Update);
        public static readonly string NotInstalled = nameof(NotInstalled);
        public static readonly string LocalUGC = nameof(LocalUGC);
        public static readonly string InstallBtn = nameof(InstallBtn);
        public static readonly string DeleteBtn = nameof(DeleteBtn);
        public static readonly string Toggle = nameof(Toggle);
        public static readonly string SelectBtn = nameof(SelectBtn);

        public static readonly string RefreshBtn = nameof(RefreshBtn);
        public static readonly string ConfirmBtn = nameof(ConfirmBtn);
        public static readonly string CloseBtn = nameof(CloseBtn);
    }
}

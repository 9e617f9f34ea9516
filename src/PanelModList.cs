/*
 * Lets the player choose which mods to enable from the local mods plus one page of trend-sorted
 * workshop results, then hands the chosen IDs to a caller. Show stores the callback and a starting
 * enabled list, subscribes to the "Mod.UpdateModList" event and calls ShowPage. ShowPage clears
 * the row maps and asks ModManager for a page. UpdateModList then fills mModInfoMap, builds a row
 * for each entry and records it in mModUIMap. Update re-evaluates every row each frame and gates
 * the confirm button on mAllInstalled, and confirming passes mEnableModList to the callback before
 * the panel closes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Steamworks;
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Custom;
using Custom.Distribution;

public class PanelModList: PanelBase
{
	/// <summary>
	/// Child names looked up in the panel and row containers; Downloading, NotInstalled, Update and
	/// LocalUGC also serve as the states passed to the Status switch.
	/// </summary>
	private static class UIs
	{
		public const string ModItemList = "ModItemList";
		public const string Toggle = "Toggle";
		public const string Status = "Status";
		public const string EnableToggle = "EnableToggle";
		public const string Downloading = "Downloading";
		public const string DownloadingFG = "DownloadingFG";
		public const string Downloaded = "Downloaded";
		public const string Update = "Update";
		public const string NotInstalled = "NotInstalled";
		public const string LocalUGC = "LocalUGC";
		public const string LastPageBtn = "LastPageBtn";
		public const string CurPageText = "CurPageText";
		public const string NextPageBtn = "NextPageBtn";
		public const string ContentRoot = "ContentRoot";
		public const string PreviewImage = "PreviewImage";
		public const string TitleText = "TitleText";
		public const string IDText = "IDText";
		public const string OwnerText = "OwnerText";
		public const string GameVersionText = "GameVersionText";
		public const string ModVersionText = "ModVersionText";
		public const string DescText = "DescText";
		public const string ConfirmBtn = "ConfirmBtn";
		public const string CloseBtn = "CloseBtn";
	}
	
	private ItemList mModItemList;
	private TransformContainer mContentRoot;
	
	/// <summary>
	/// ID of the mod shown in the detail pane; it is reset to 0 on Show and on every page change.
	/// </summary>
	private ulong mCurModID;
    private Action<List<ulong>> mCallback;
	/// <summary>
	/// IDs the player has ticked. The list survives page changes, so ticks on other pages are kept,
	/// and it is the list handed to mCallback.
	/// </summary>
	private List<ulong> mEnableModList = new List<ulong>();
	/// <summary>
	/// Mods of the current page keyed by ID, with mModUIMap holding the matching row for each;
	/// ShowPage clears both together.
	/// </summary>
	private Dictionary<ulong, ModInfo> mModInfoMap = new Dictionary<ulong, ModInfo>();
	private Dictionary<ulong, TransformContainer> mModUIMap = new Dictionary<ulong, TransformContainer>();
	/// <summary>
	/// Page count, -1 until the first non-empty response after Show computes it; page changes do
	/// not reset it.
	/// </summary>
	private int MaxPage;
	private int mCurPage;
	/// <summary>
	/// Incremented on each Show, so UpdateModList drops responses to requests from an earlier
	/// opening.
	/// </summary>
	private int QueryID = 0;
	/// <summary>
	/// Recomputed every frame: Update sets it true and UpdateModItemUI clears it for any enabled
	/// mod on this page that is not installed.
	/// </summary>
	private bool mAllInstalled;
	
	public override void Init(params object[] args)
	{
		mModItemList = mContainer[UIs.ModItemList].ItemList;
		mModItemList.Init();
		mContentRoot = mContainer[UIs.ContentRoot];
		mContainer[UIs.LastPageBtn].SetButtonOnClick(OnLastPageBtn);
		mContainer[UIs.NextPageBtn].SetButtonOnClick(OnNextPageBtn);
		mContainer[UIs.ConfirmBtn].SetButtonOnClick(OnConfirmBtnClick);
		mContainer[UIs.CloseBtn].SetButtonOnClick(OnCloseBtnClick);
	}
	
	/// <summary>
	/// args[0] is the callback and args[1] the enabled IDs; when args[1] is missing, the list left
	/// from the previous opening is kept.
	/// </summary>
	public override void Show(params object[] args)
	{
		QueryID++;
        mCurModID = 0;
        if (args.Length > 0)
        {
            mCallback = args[0] as Action<List<ulong>>;
        }
        if (args.Length > 1)
        {
			mEnableModList.Clear();
            var enableModList = args[1] as List<ulong>;
            mEnableModList.AddRange(enableModList);
        }
		mCurPage = 1;
		MaxPage = -1;
		// Paired with the RemoveListener in Hide, so page results reach the panel only while it is
		// shown.
		EventDispatcher.AddListener<int, ResultPage?>("Mod.UpdateModList", UpdateModList);
		ShowPage();
	}

	public override void Refresh(params object[] args)
	{
		
	}

	public override void Hide()
	{
		EventDispatcher.RemoveListener<int, ResultPage?>("Mod.UpdateModList", UpdateModList);
	}

	public override void UnInit()
	{
	}

	/// <summary>
	/// Runs every frame while open so download progress and install state stay current. The confirm
	/// button ends up enabled only when no enabled mod on this page is missing, downloading, queued
	/// or outdated.
	/// </summary>
	void Update()
	{
		if (!isOpen)
		{
			return;
		}
		mAllInstalled = true;
		foreach (var pair in mModInfoMap)
		{
			var modID = pair.Key;
			var modInfo = pair.Value;
			if (mModUIMap.TryGetValue(modID, out var modUI))
			{
				UpdateModItemUI(modUI, modInfo);
			}
		}
		mContainer[UIs.ConfirmBtn].Button.interactable = mAllInstalled;
	}

	void EnablePageButtons(bool enabled)
	{
		mContainer[UIs.LastPageBtn].Button.interactable = enabled;
		mContainer[UIs.NextPageBtn].Button.interactable = enabled;
	}

	void UpdatePageButtons()
	{
		mContainer[UIs.LastPageBtn].Button.interactable = mCurPage > 1;
		// Next stays disabled when MaxPage is 1, which is also the value an empty response sets.
		mContainer[UIs.NextPageBtn].Button.interactable = mCurPage < MaxPage;
	}

	/// <summary>
	/// Clears the rows and both maps before requesting, so stale rows never mix with the new page,
	/// and locks paging until UpdateModList re-enables it.
	/// </summary>
	void ShowPage()
	{
		mContainer[UIs.CurPageText].TextMeshProUGUI.text = mCurPage.ToString();
		// The previous-page button is hidden on page 1 rather than only disabled.
		mContainer[UIs.LastPageBtn].Active = mCurPage > 1;
		mModItemList.Clear();
		mModInfoMap.Clear();
		mModUIMap.Clear();
		mModItemList.LookatByIdx(0);
		mContentRoot.Active = false;
		EnablePageButtons(false);
		ModManager.UpdateUGCMods(QueryID, true, ModSortType.Trend, mCurPage, 0);
	}

	/// <summary>
	/// On page 1 the local mods are inserted first, so a workshop entry with the same ID is skipped
	/// and the local copy is the one listed.
	/// </summary>
	void UpdateModList(int queryID, ResultPage? result)
	{
		if (QueryID != queryID)
			return;
		if (mCurPage <= 1)
		{
			foreach (var pair in ModManager.LocalModDict)
				mModInfoMap.Add(pair.Key, pair.Value);
		}
		if (result.HasValue && result.Value.ResultCount > 0)
		{
			var page = result.Value;
			foreach (var item in page.Entries)
			{
				var modInfo = ModManager.CreateUGCItemData(item);
				ModManager.LoadMainInfo(modInfo);
				if (!mModInfoMap.ContainsKey(modInfo.Id))
					mModInfoMap.Add(modInfo.Id, modInfo);
			}
			// Ceiling of TotalCount over 50. For example, a TotalCount of 120 gives 2, plus 1 for
			// the remainder 20, so 3 pages; the Max keeps the result at least 1.
			if (MaxPage == -1)
			{
				int maxPage = page.TotalCount / 50;
				if (page.TotalCount % 50 > 0)
					maxPage++;
				MaxPage = Mathf.Max(maxPage, 1);
			}
		}
		else
		{
			MaxPage = 1;
		}
        // Rows are built from the whole merged map, local mods included, and each row gets its
        // current state at once instead of waiting for the next Update.
        foreach (var pair in mModInfoMap)
        {
			var modInfo = pair.Value;
            var item = mModItemList.InstantiateItem(-1);
            var modItemUI = mContainer[item];
            InitModItemUI(modItemUI, modInfo);
            UpdateModItemUI(modItemUI, modInfo);
            modItemUI.Active = true;
        }
		// Re-run for mCurModID, which is 0 after Show or a page change, so the pane stays hidden
		// unless a listed mod has that ID.
		UpdateCurMod();
		UpdatePageButtons();
	}

	/// <summary>
	/// Wires one row to its mod; the lambdas capture modID and modInfo, so each row acts only on
	/// its own mod.
	/// </summary>
	void InitModItemUI(TransformContainer modUI, ModInfo modInfo)
	{
		var modID = modInfo.Id;
		mModUIMap[modID] = modUI;
		modUI[UIs.TitleText].TextMeshProUGUI.SetText(modInfo.Title);
		// Keeps mEnableModList free of duplicates; unticking removes the single entry.
		modUI[UIs.EnableToggle].SetToggleOnValueChanged((isOn)=>
		{
			if (isOn)
			{
				if (!mEnableModList.Contains(modID))
					mEnableModList.Add(modID);
			}
			else
			{
				if (mEnableModList.Contains(modID))
					mEnableModList.Remove(modID);
			}
		});
		// Only a switch to on selects a mod; turning the toggle off leaves mCurModID unchanged.
		modUI[UIs.Toggle].SetToggleOnValueChanged((isOn)=>
		{
			if (isOn)
			{
				mCurModID = modID;
				UpdateCurMod();
			}
		});
		// The update and install buttons both ask ModManager to install the same workshop item.
		modUI[UIs.Update].SetButtonOnClick(()=>
		{
			ModManager.InstallUGCMod(modInfo.Item);
		});
		modUI["InstallBtn"].SetButtonOnClick(()=>
		{
			ModManager.InstallUGCMod(modInfo.Item);
		});
	}
	

	/// <summary>
	/// Picks one status in this order: local workshop copy, downloading or queued, missing on disk,
	/// outdated, otherwise "empty". Only the first and last count as installed, so an enabled mod
	/// that is 40% downloaded turns mAllInstalled false for that frame.
	/// </summary>
	void UpdateModItemUI(TransformContainer modUI, ModInfo modInfo)
	{
		var modID = modInfo.Id;
		bool isInstalled = false;
		if (modInfo.IsLocalUGC)
		{
			modUI[UIs.Status].Switch(UIs.LocalUGC);
			isInstalled = true;
		}
		else if (modInfo.Item.IsDownloading || modInfo.Item.IsDownloadPending)
		{
			modUI[UIs.Status].Switch(UIs.Downloading);
			if (modInfo.Item.IsDownloading)
			{
				// DownloadAmount is a 0–1 fraction, shown here as a whole-number percentage.
				modUI[UIs.Downloading].TextMeshProUGUI.SetText("{0:0}%", modInfo.Item.DownloadAmount* 100);
			}
			else
			{
				modUI[UIs.Downloading].TextMeshProUGUI.SetText("等待下载");
			}
		}
		else if (!ModManager.IsModExist(modInfo))
		{
			modUI[UIs.Status].Switch(UIs.NotInstalled);
		}
		else if (modInfo.Item.NeedsUpdate)
		{
			modUI[UIs.Status].Switch(UIs.Update);
		}
		else 
		{
			modUI[UIs.Status].Switch("empty");
			isInstalled = true;
		}

		// The WithoutNotify setters let this run every frame without firing the toggle handlers
		// set in InitModItemUI.
		modUI[UIs.EnableToggle].Toggle.SetIsOnWithoutNotify(mEnableModList.Contains(modID));
		if (mEnableModList.Contains(modID) && !isInstalled)
		{
			mAllInstalled = false;
		}
		modUI[UIs.Toggle].Toggle.SetIsOnWithoutNotify(mCurModID == modID);
	}

	/// <summary>
	/// Fills the detail pane from mModInfoMap; any ID that is not on the current page hides the
	/// pane.
	/// </summary>
	void UpdateCurMod()
	{
        if (mModInfoMap.TryGetValue(mCurModID, out var modInfo))
        {
            mContentRoot.Active = true;
            var modMainInfo = modInfo.MainInfo;
            mContentRoot[UIs.TitleText].TextMeshProUGUI.SetText(modInfo.Title);
            mContentRoot[UIs.IDText].TextMeshProUGUI.SetText(modInfo.Id.ToString());
            mContentRoot[UIs.OwnerText].TextMeshProUGUI.SetText(modInfo.Item.Owner.Name);
            // The owner name is not loaded yet, so GetCurUserName fetches it and fills the label
            // later.
            if (modInfo.Item.Owner.Name == "[unknown]")
            {
                GetCurUserName(modInfo);
            }
            
            if (modMainInfo != null)
            {
                mContentRoot[UIs.GameVersionText].TextMeshProUGUI.SetText("{0}.{1}.{2}", modMainInfo.MainVersion, modMainInfo.FunctionVersion, modMainInfo.FixVersion);
            }
            else
            {
                mContentRoot[UIs.GameVersionText].TextMeshProUGUI.SetText(string.Empty);
            }
            mContentRoot["UpdateDateText"].TextMeshProUGUI.SetText(modInfo.Item.Updated.ToString());
            mContentRoot[UIs.DescText].TextMeshProUGUI.SetText(modInfo.Desc);
            // The loaded texture is stored on modInfo, so selecting the mod again reuses it
            // without a second load.
            if (modInfo.PreviewTexture != null)
            {
                mContentRoot[UIs.PreviewImage].RawImage.texture = modInfo.PreviewTexture;
            }
            else
            {
                mContentRoot[UIs.PreviewImage].RawImage.texture = null;
                if (!string.IsNullOrEmpty(modInfo.PreviewFile))
                {
                    Singleton<ResourcesManager>.Instance.GetTextureAsync(modInfo.PreviewFile, (tex)=>
                    {
                        modInfo.PreviewTexture = tex;
                        // The load can finish after the panel closes or after another mod is
                        // picked; in that case the texture is only cached, not shown.
                        if (isOpen && modInfo.Id == mCurModID)
                        {
                            mContentRoot[UIs.PreviewImage].RawImage.texture = tex;
                        }
                    });
                }
            }
        }
        else
        {
            mContentRoot.Active = false;
        }
	}

    /// <summary>
    /// Being async void, nothing waits for it, so the same open-and-selected check guards the late
    /// write.
    /// </summary>
    async void GetCurUserName(ModInfo modInfo)
    {
        await modInfo.Item.Owner.RequestInfoAsync();
        if (isOpen && modInfo.Id == mCurModID)
        {
            mContentRoot[UIs.OwnerText].TextMeshProUGUI.text = modInfo.Item.Owner.Name;
        }
    }

	/// <summary>
	/// Clamped at page 1; ShowPage queries again even when the page did not change.
	/// </summary>
	void OnLastPageBtn()
	{
		mCurModID = 0;
		mCurPage--;
		if (mCurPage < 1)
			mCurPage = 1;
		ShowPage();
	}
	
	/// <summary>
	/// There is no upper bound here; UpdatePageButtons disables next at MaxPage.
	/// </summary>
	void OnNextPageBtn()
	{
		mCurModID = 0;
		mCurPage++;
		ShowPage();
	}

	/// <summary>
	/// Hands the mEnableModList instance itself to the callback, not a copy, then closes the panel.
	/// </summary>
	void OnConfirmBtnClick()
	{
		mCallback?.Invoke(mEnableModList);
		UIManager.Instance.Close(this);
	}

	void OnCloseBtnClick()
	{
		UIManager.Instance.Close(this);
	}

    /// <summary>
    /// Goes through the confirm button's interactable state, so this path follows the same install
    /// check that Update applies.
    /// </summary>
    public override void OnConfirm()
    {
        if (mContainer[UIs.ConfirmBtn].Button.interactable)
        {
			OnConfirmBtnClick();
        }
    }
}

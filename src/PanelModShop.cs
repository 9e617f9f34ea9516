/*
 * Browses workshop mods one page at a time, sorted by the dropdown choice and filtered by the tag
 * toggles, and lets the player subscribe, unsubscribe, install or update them. ShowPage clears the
 * rows, increments QueryID and asks ModManager for a page. The "Mod.UpdateModList" event,
 * registered in Show and removed in Hide, delivers the page to UpdateModList, which builds a row
 * for each titled entry and records it in mUIMap. The detail pane, its buttons and the subscribe
 * actions read mods from ModManager.UGCModPageCacheDict by mCurModID, and Update refreshes every
 * row and the selected mod's subscribe buttons each frame.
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

public class PanelModShop: PanelBase
{
	private static class UIs
	{
		public const string ModItemList = "ModItemList";
		public const string Toggle = "Toggle";
		public const string EnableToggle = "EnableToggle";
		public const string Status = "Status";
		public const string Downloading = "Downloading";
		public const string DownloadingFG = "DownloadingFG";
		public const string Downloaded = "Downloaded";
		public const string Update = "Update";
		public const string NotInstalled = "NotInstalled";
		public const string InstallBtn = "InstallBtn";
		public const string SortTypeDropdown = "SortTypeDropdown";
		public const string LastPageBtn = "LastPageBtn";
		public const string CurPageText = "CurPageText";
		public const string NextPageBtn = "NextPageBtn";
		public const string ContentRoot = "ContentRoot";
		public const string PreviewImage = "PreviewImage";
		public const string TitleText = "TitleText";
		public const string ScoreText = "ScoreText";
		public const string IDText = "IDText";
		public const string OwnerText = "OwnerText";
		public const string LikeToggle = "LikeToggle";
		public const string Liked = "Liked";
		public const string UnLike = "UnLike";
		public const string LikeAmountText = "LikeAmountText";
		public const string URLText = "URLText";
		public const string URLBtn = "URLBtn";
		public const string GameVersionText = "GameVersionText";
		public const string ModVersionText = "ModVersionText";
		public const string DescText = "DescText";
		public const string SubscribeRoot = "SubscribeRoot";
		public const string SubscribeBtn = "SubscribeBtn";
		public const string UnsubscribeBtn = "UnsubscribeBtn";
		public const string ConfirmBtn = "ConfirmBtn";
		public const string CloseBtn = "CloseBtn";
	}
	
	/// <summary>
	/// Init fills this list with one toggle per Tags value.
	/// </summary>
	public ItemList TagList;
	
	private ItemList mModItemList;
	private TransformContainer mContentRoot;
	/// <summary>
	/// Rows of the current page keyed by mod ID; Update walks this map every frame.
	/// </summary>
	private Dictionary<ulong, TransformContainer> mUIMap = new Dictionary<ulong, TransformContainer>();
	
	private ulong mCurModID;
	private int MaxPage;
	private int mCurPage;
	/// <summary>
	/// Dropdown index, cast to ModSortType when a page is requested.
	/// </summary>
	private int mCurSortType;
	/// <summary>
	/// Incremented in Show and in every ShowPage, so only the response to the latest request passes
	/// the check in UpdateModList.
	/// </summary>
	private int QueryID = 0;
	/// <summary>
	/// Bit flags of the ticked tags, sent with every request and reset to 0 in Show.
	/// </summary>
	private Tags CurTags;
	
	public override void Init(params object[] args)
	{
		mModItemList = mContainer[UIs.ModItemList].ItemList;
		mModItemList.Init();
		// The detail pane root is RightBG; ShowPage and UpdateButtons reach the same object by
		// name and by path.
		mContentRoot = mContainer["RightBG"];
		//初始化排序类型下拉框
		var sortTypeDropdown = mContainer[UIs.SortTypeDropdown].Dropdown;
		sortTypeDropdown.ClearOptions();
		var options = new List<string>();
		// Adds one option per ModSortType from Trend while its int value is below 3; the chosen
		// option's index becomes mCurSortType.
		for (var type = ModSortType.Trend; (int)type < 3; type++)
		{
			options.Add(type.ToChinese());
		}
		sortTypeDropdown.AddOptions(options);
		mContainer[UIs.SortTypeDropdown].SetDropdownOnValueChanged(OnSortTypeDropdownValueChanged);
		mContainer[UIs.LastPageBtn].SetButtonOnClick(OnLastPageBtn);
		mContainer[UIs.NextPageBtn].SetButtonOnClick(OnNextPageBtn);
		mContainer[UIs.URLBtn].SetButtonOnClick(OnURLBtnClick);
		mContainer[UIs.SubscribeBtn].SetButtonOnClick(OnSubscribeBtn);
		mContainer[UIs.UnsubscribeBtn].SetButtonOnClick(OnUnsubscribeBtn);
		mContainer[UIs.CloseBtn].SetButtonOnClick(OnCloseBtnClick);
		
		
		TagList.Init();
        // One toggle per Tags value. Each change rebuilds the filter, restarts at page 1 and
        // resets MaxPage to -1 so the page count is recomputed.
        foreach(var tag in (Tags[])Enum.GetValues(typeof(Tags)))
        {
            var container = mContainer[TagList.InstantiateItem(-1, true)];
            container["Name"].TextMeshProUGUI.text = tag.ToChinese();
			container.SetToggleOnValueChanged((isOn) =>{
				if (isOn)
				{
					// Sets or clears only this tag's bits; with two tags ticked, unticking one
					// leaves the other in CurTags.
					CurTags |= tag;
				}
				else
				{
					CurTags = CurTags & ~tag;
				}
                MaxPage = -1;
                mCurPage = 1;
                ShowPage();
			});
		}
	}
	
	public override void Show(params object[] args)
	{
		QueryID++;
		CurTags = 0;
		mCurModID = 0;
        // Unticked WithoutNotify so that clearing the filter does not start one ShowPage per
        // toggle.
        for (var i = 0; i < TagList.Count; i++)
        {
            mContainer[TagList.GetItem(i)].Toggle.SetIsOnWithoutNotify(false);
        }
        mCurPage = 1;
		MaxPage = -1;
		mCurSortType = (int)ModSortType.Trend;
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
	/// Each frame, refreshes the subscription and download state of every row, then the subscribe
	/// buttons of the selected mod if the page cache holds it.
	/// </summary>
	void Update()
	{
		if (!isOpen)
		{
			return;
		}
		foreach (var pair in mUIMap)
		{
			var modID = pair.Key;
			UpdateModItemUI(modID);
		}
		if (ModManager.UGCModPageCacheDict.TryGetValue(mCurModID, out var modInfo))
		{
			UpdateButtons(modInfo);
		}
	}

	/// <summary>
	/// Also locks the tag toggles through their CanvasGroup, so the filters are not interactable
	/// while a request is pending.
	/// </summary>
	void EnablePageButtons(bool enabled)
	{
		mContainer[UIs.LastPageBtn].Button.interactable = enabled;
		mContainer[UIs.NextPageBtn].Button.interactable = enabled;
        mContainer["ToggleRoot"].CanvasGroup.interactable = enabled;
	}

	void UpdatePageButtons()
	{
		mContainer[UIs.LastPageBtn].Button.interactable = mCurPage > 1;
		mContainer[UIs.NextPageBtn].Button.interactable = mCurPage < MaxPage;
        mContainer["ToggleRoot"].CanvasGroup.interactable = true;
	}

	/// <summary>
	/// Order matters: the pane is hidden and the rows and mUIMap are cleared before QueryID is
	/// incremented and the request is sent, so the old page's rows are gone before new results
	/// arrive.
	/// </summary>
	void ShowPage()
	{
		mContainer["RightBG"].Active = false;
		//设置排序类型
		mContainer["SortTypeDropdown"].Dropdown.SetValueWithoutNotify(mCurSortType);
		//设置页码
		mContainer[UIs.CurPageText].TextMeshProUGUI.text = mCurPage.ToString();
		mModItemList.Clear();
		mUIMap.Clear();
		mModItemList.LookatByIdx(0);
		mContentRoot.Active = false;
		EnablePageButtons(false);
		//加载商城Mod
		QueryID++;
		ModManager.UpdateUGCMods(QueryID, false, (ModSortType)mCurSortType, mCurPage, CurTags);
	}

	/// <summary>
	/// Stale responses are dropped by QueryID; entries with an empty title get no row, although
	/// they still count toward TotalCount.
	/// </summary>
	void UpdateModList(int queryID, ResultPage? result)
	{
		if (QueryID != queryID)
			return;
		if (result.HasValue && result.Value.ResultCount > 0)
		{
			var page = result.Value;
			foreach (var item in page.Entries)
			{
				var modInfo = ModManager.CreateUGCItemData(item);
				ModManager.LoadMainInfo(modInfo);
				if (!string.IsNullOrEmpty(modInfo.Title))
				{
					//创建UI
					var modItem = mModItemList.InstantiateItem();
					var modItemUI = mContainer[modItem];
					InitModItemUI(modItemUI, modInfo);
					UpdateModItemUI(modInfo.Id);
					modItemUI.Active = true;
				}
			}
			// Computed once per Show, filter change or sort change. For example, a TotalCount of
			// 101 gives 2, plus 1 for the remainder, so 3 pages; an empty response sets 1, which
			// disables next.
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
		UpdatePageButtons();
	}

	/// <summary>
	/// Sets the row's fixed text and handlers once; the changing state is left to UpdateModItemUI.
	/// </summary>
	void InitModItemUI(TransformContainer modUI, ModInfo mod)
	{
		var modID = mod.Id;
		mUIMap[modID] = modUI;
		modUI[UIs.TitleText].TextMeshProUGUI.SetText(mod.Title);
		modUI["SubscribeCount"].TextMeshProUGUI.SetText("{0}", mod.Item.NumSubscriptions);
		// Lists every TagsMap tag whose bits are all set in mod.Tags, joined with a full-width
		// comma; the builder comes from Util's pool and is handed back once the label is set.
		var typeString = Util.GetStringBuilder();
		foreach(var pair in ModManager.TagsMap)
		{
			if ((mod.Tags & pair.Value) == pair.Value)
			{
				if (typeString.Length > 0)
				{
					typeString.Append("，");
				}
				typeString.Append(pair.Value.ToChinese());
			}
		}
		modUI["Type"].TextMeshProUGUI.SetText(typeString);
		Util.RecycleStringBuiler(typeString);
		// Only a switch to on selects; the lambda captures this row's modID.
		modUI[UIs.Toggle].SetToggleOnValueChanged((isOn)=>
		{
			if (isOn)
			{
				mCurModID = modID;
				UpdateCurMod();
			}
		});
		// Looks the mod up again in the page cache when the toggle changes; if the mod is not
		// cached, no subscribe call is made.
		modUI["SubscribeToggle"].SetToggleOnValueChanged((isOn)=>
		{
			if (ModManager.UGCModPageCacheDict.TryGetValue(modID, out var modInfo))
			{
				Subscribe(modInfo, isOn);
			}
		});
		modUI[UIs.Update].SetButtonOnClick(()=>
		{
			ModManager.InstallUGCMod(mod.Item);
		});
		modUI[UIs.InstallBtn].SetButtonOnClick(()=>
		{
			ModManager.InstallUGCMod(mod.Item);
		});
	}
	
	/// <summary>
	/// Reads state through ModManager.GetModInfo on each call. Status is shown only for subscribed
	/// mods, in this order: downloading or queued, then not installed (Steam reports it or the
	/// files are missing), then outdated, otherwise "empty". Unsubscribed mods always show "empty".
	/// </summary>
	void UpdateModItemUI(ulong modID)
	{
		if (mUIMap.TryGetValue(modID, out var modUI))
		{
			var modInfo = ModManager.GetModInfo(modID);
			// WithoutNotify keeps the per-frame sync from firing Subscribe; the toggle is locked
			// while the item downloads.
			modUI["SubscribeToggle"].Toggle.SetIsOnWithoutNotify(modInfo.Item.IsSubscribed);
			modUI["SubscribeToggle"].Toggle.interactable = !modInfo.Item.IsDownloading;
			modUI[UIs.Toggle].Toggle.SetIsOnWithoutNotify(mCurModID == modID);
			if (modInfo.Item.IsSubscribed)
			{
				if (modInfo.Item.IsDownloading || modInfo.Item.IsDownloadPending)
				{
					modUI[UIs.Status].Switch(UIs.Downloading);
					if (modInfo.Item.IsDownloading)
					{
						// The DownloadAmount fraction is shown as a whole-number percentage.
						modUI[UIs.Downloading].TextMeshProUGUI.SetText("{0:0}%", modInfo.Item.DownloadAmount* 100);
					}
					else
					{
						modUI[UIs.Downloading].TextMeshProUGUI.SetText("等待下载");
					}
				}
				else if (!modInfo.Item.IsInstalled || !ModManager.IsModExist(modInfo))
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
				}
			}
			else
			{
				modUI[UIs.Status].Switch("empty");
			}
		}
	}

	/// <summary>
	/// Fills the pane from the page cache for mCurModID and hides it when that ID is not cached;
	/// the preview object stays hidden until a texture exists.
	/// </summary>
	void UpdateCurMod()
	{
        if (ModManager.UGCModPageCacheDict.TryGetValue(mCurModID, out var modInfo))
        {
            mContentRoot.Active = true;
            var modMainInfo = modInfo.MainInfo;
            mContentRoot[UIs.TitleText].TextMeshProUGUI.SetText(modInfo.Title);
            mContentRoot[UIs.IDText].TextMeshProUGUI.SetText(modInfo.Id.ToString());
            mContentRoot[UIs.OwnerText].TextMeshProUGUI.SetText(modInfo.Item.Owner.Name);
            // The owner is not resolved yet, so GetCurUserName requests the name and patches the
            // label later.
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
            if (modInfo.PreviewTexture != null)
            {
                mContentRoot[UIs.PreviewImage].Active = true;
                mContentRoot[UIs.PreviewImage].RawImage.texture = modInfo.PreviewTexture;
            }
            else
            {
                mContentRoot[UIs.PreviewImage].Active = false;
                if (!string.IsNullOrEmpty(modInfo.PreviewFile))
                {
                    // The texture is cached on modInfo and shown only if the panel is still open
                    // and the same mod is selected when loading ends.
                    Singleton<ResourcesManager>.Instance.GetTextureAsync(modInfo.PreviewFile, (tex)=>
                    {
                        modInfo.PreviewTexture = tex;
                        if (isOpen && mCurModID == modInfo.Id)
                        {
                            mContentRoot[UIs.PreviewImage].Active = true;
                            mContentRoot[UIs.PreviewImage].RawImage.texture = tex;
                        }
                    });
                }
            }
            UpdateButtons(modInfo);
        }
        else
        {
            mContentRoot.Active = false;
        }
	}

	/// <summary>
	/// Shows exactly one of the subscribe and unsubscribe buttons, based on subscription state, and
	/// disables both while the item is downloading or queued.
	/// </summary>
	void UpdateButtons(ModInfo modInfo)
	{
		// Addressed by full path under RightBG, the same root as mContentRoot.
		var subscribeBtn = mContainer["root/Content/RightBG/ContentRoot/buttons/SubscribeBtn"];
		var unsubscribeBtn = mContainer["root/Content/RightBG/ContentRoot/buttons/UnsubscribeBtn"];
		if (modInfo.Item.IsSubscribed)
		{
			subscribeBtn.Active = false;
			unsubscribeBtn.Active = true;
		}
		else
		{
			subscribeBtn.Active = true;
			unsubscribeBtn.Active = false;
		}
		subscribeBtn.Button.interactable = !modInfo.Item.IsDownloading && !modInfo.Item.IsDownloadPending;
		unsubscribeBtn.Button.interactable = !modInfo.Item.IsDownloading && !modInfo.Item.IsDownloadPending;
	}

    /// <summary>
    /// Awaits the owner lookup, then writes the name only if this mod is still the selected one.
    /// </summary>
    async void GetCurUserName(ModInfo modInfo)
    {
        await modInfo.Item.Owner.RequestInfoAsync();
        if (modInfo.Id == mCurModID)
        {
            mContentRoot[UIs.OwnerText].TextMeshProUGUI.text = modInfo.Item.Owner.Name;
        }
    }

	/// <summary>
	/// Picking the current sort again does nothing; a new sort restarts at page 1 and recomputes
	/// MaxPage.
	/// </summary>
	void OnSortTypeDropdownValueChanged(int index)
	{
		if (mCurSortType == index)
			return;
		MaxPage = -1;
		mCurPage = 1;
		mCurSortType = index;
		ShowPage();
	}

	/// <summary>
	/// Clamped at page 1, followed by a fresh request.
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
	/// There is no upper clamp here; UpdatePageButtons disables next at MaxPage.
	/// </summary>
	void OnNextPageBtn()
	{
		mCurModID = 0;
		mCurPage++;
		ShowPage();
	}

	void OnCloseBtnClick()
	{
		UIManager.Instance.Close(this);
	}

	/// <summary>
	/// Opens the selected item's Url through Unity; nothing happens when the selected ID is not in
	/// the cache.
	/// </summary>
	void OnURLBtnClick()
	{
		if (ModManager.UGCModPageCacheDict.TryGetValue(mCurModID, out var modInfo))
		{
			Application.OpenURL(modInfo.Item.Url);
		}
	}

	void OnSubscribeBtn()
	{
		if (ModManager.UGCModPageCacheDict.TryGetValue(mCurModID, out var modInfo))
		{
			Subscribe(modInfo, true);
		}
	}
	void OnUnsubscribeBtn()
	{
		if (ModManager.UGCModPageCacheDict.TryGetValue(mCurModID, out var modInfo))
		{
			Subscribe(modInfo, false);
		}
	}
	/// <summary>
	/// Being async void, callers do not wait for it. After the subscribe call completes, a
	/// subscription also installs the item when it is not installed, its files are missing or it
	/// needs an update; unsubscribing stops after the first call.
	/// </summary>
	async void Subscribe(ModInfo modInfo, bool subscribe)
	{
		await ModManager.Subscribe(modInfo.Item, subscribe);
        if (subscribe && (!modInfo.Item.IsInstalled || !ModManager.IsModExist(modInfo) || modInfo.Item.NeedsUpdate))
        {
            await ModManager.InstallUGCMod(modInfo.Item);
        }
	}
}

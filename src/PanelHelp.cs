/*
 * Help browser. It groups built-in help entries by their catalog string and mod entries by mod
 * key, in sorted maps. Entries can be filtered by '|'-separated search terms. It builds a list of
 * collapsible groups: expanding a group fills its entry list, and selecting an entry shows its
 * text in Desc. The maps live from Init onward and their lists are only cleared, so groups that
 * end up empty are skipped when the list is built.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class PanelHelp : PanelBase
{
	public ItemList CatalogList;
	public TextMeshProUGUI Desc;
	public TMP_InputField SearchInput;
	/// <summary>
	/// Set by Show and by a non-empty search. ShowCatalogList then opens the first group and
	/// ShowSubList selects its first entry and clears the flag.
	/// </summary>
	private bool ShowFirstItem;
	private SortedDictionary<string, List<GameHelpInfo>> GameDataMap;
	private SortedDictionary<ulong, List<GameHelpInfo>> ModGameDataMap;

	public override void Init(params object[] args)
	{
		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
		CatalogList.Init(null);
		GameDataMap = new SortedDictionary<string, List<GameHelpInfo>>();
		ModGameDataMap = new SortedDictionary<ulong, List<GameHelpInfo>>();
		SearchInput.onEndEdit.AddListener(OnSearchInputEndEdit);
	}

	public override void Show(params object[] args)
	{
		ShowFirstItem = true;
		Desc.text = string.Empty;
		SearchInput.text = string.Empty;
		ShowCatalogList();
	}

	public override void Refresh(params object[] args) { }

	public override void Hide() { }

	public override void UnInit() { }

	private void OnSearchInputEndEdit(string value)
	{
		// Cancelled edits are ignored. An empty search rebuilds the full list but does not turn
		// ShowFirstItem on.
		if (!SearchInput.wasCanceled)
		{
			if (!string.IsNullOrEmpty(value))
			{
				ShowFirstItem = true;
			}
			ShowCatalogList();
		}
	}

	private void ShowCatalogList()
	{
		// Lists are emptied instead of removed, so keys left over from earlier searches stay in
		// the maps with no entries.
		foreach (var item in GameDataMap)
		{
			item.Value.Clear();
		}
		foreach (var item in ModGameDataMap)
		{
			item.Value.Clear();
		}

		if (string.IsNullOrEmpty(SearchInput.text))
		{
			foreach (var item in SingletonMonoBehaviour<GuideModel>.Instance.mGameData.HelpInfoMap)
			{
				if (!GameDataMap.TryGetValue(item.Value.Catalog, out var list))
				{
					list = new List<GameHelpInfo>();
					GameDataMap[item.Value.Catalog] = list;
				}
				list.Add(item.Value);
			}

			foreach (var item in SingletonMonoBehaviour<GuideModel>.Instance.ModGameDataMap)
			{
				if (!ModGameDataMap.TryGetValue(item.Key, out var list))
				{
					list = new List<GameHelpInfo>();
					ModGameDataMap[item.Key] = list;
				}
				foreach (var info in item.Value.HelpInfos)
				{
					list.Add(info);
				}
			}
		}
		else
		{
			// "a|b" gives two terms. An entry is kept when ContainsAnyFilterIgnoringTags matches
			// its help text against them.
			string[] filter = SearchInput.text.Split('|');
			foreach (var item in SingletonMonoBehaviour<GuideModel>.Instance.mGameData.HelpInfoMap)
			{
				string helpText = item.Value.GetHelpText();
				if (helpText.ContainsAnyFilterIgnoringTags(filter))
				{
					if (!GameDataMap.TryGetValue(item.Value.Catalog, out var list))
					{
						list = new List<GameHelpInfo>();
						GameDataMap[item.Value.Catalog] = list;
					}
					list.Add(item.Value);
				}
			}

			foreach (var item in SingletonMonoBehaviour<GuideModel>.Instance.ModGameDataMap)
			{
				// Every mod key gets a list even when nothing matches; the build loop skips the
				// empty ones.
				if (!ModGameDataMap.TryGetValue(item.Key, out var list))
				{
					list = new List<GameHelpInfo>();
					ModGameDataMap[item.Key] = list;
				}
				foreach (var info in item.Value.HelpInfos)
				{
					string helpText = info.GetHelpText();
					if (helpText.ContainsAnyFilterIgnoringTags(filter))
					{
						list.Add(info);
					}
				}
			}
		}
		CatalogList.Clear(true);

		foreach (var item in GameDataMap)
		{
			if (item.Value.Count > 0)
			{
				TransformContainer container = mContainer[CatalogList.InstantiateItem(-1, false)];
				container["Catalog"].TextMeshProUGUI.text = item.Key;
				container["flag"].Active = false;
				Toggle toggle = container["TypeToggle"].Toggle;
				toggle.SetIsOnWithoutNotify(false);
				// The arrow is rotated 90 degrees while a group is collapsed and set back to zero
				// when it is expanded.
				container["Arrow"].rectTransform.eulerAngles = new Vector3(0f, 0f, 90f);
				ItemList itemList = container.ItemList;
				itemList.Init(null);
				// Listeners are cleared before one is added, so a row object never carries more
				// than one expand handler.
				toggle.onValueChanged.RemoveAllListeners();
				toggle.onValueChanged.AddListener((bool isOn) =>
				{
					if (isOn)
					{
						container["Arrow"].rectTransform.eulerAngles = Vector3.zero;
						// Since C# 5 each foreach iteration has its own item, so each toggle
						// expands its own group.
						ShowSubList(itemList, item.Value);
					}
					else
					{
						container["Arrow"].rectTransform.eulerAngles = new Vector3(0f, 0f, 90f);
						itemList.Clear(true);
					}
				});
				container.Active = true;
			}
		}

		foreach (var item in ModGameDataMap)
		{
			if (item.Value.Count == 0)
			{
				continue;
			}
			// Mod groups whose mod info cannot be resolved are not shown. A visible flag marks a
			// group as a mod group.
			var modInfo = Custom.Distribution.ModManager.GetModInfo(item.Key);
			if (modInfo == null)
			{
				continue;
			}

			TransformContainer container = mContainer[CatalogList.InstantiateItem(-1, false)];
			container["Catalog"].TextMeshProUGUI.text = modInfo.Title;
			container["flag"].Active = true;
			Toggle toggle = container["TypeToggle"].Toggle;
			toggle.SetIsOnWithoutNotify(false);
			container["Arrow"].rectTransform.eulerAngles = new Vector3(0f, 0f, 90f);
			ItemList itemList = container.ItemList;
			itemList.Init(null);
			toggle.onValueChanged.RemoveAllListeners();
			toggle.onValueChanged.AddListener((bool isOn) =>
			{
				if (isOn)
				{
					container["Arrow"].rectTransform.eulerAngles = Vector3.zero;
					ShowSubList(itemList, item.Value);
				}
				else
				{
					container["Arrow"].rectTransform.eulerAngles = new Vector3(0f, 0f, 90f);
					itemList.Clear(true);
				}
			});
			container.Active = true;
		}

		if (ShowFirstItem && CatalogList.Count > 0)
		{
			// Setting isOn fires the group's listener, which calls ShowSubList; that selects the
			// first entry and clears ShowFirstItem.
			mContainer[CatalogList.GetItem(0)]["TypeToggle"].Toggle.isOn = true;
		}
		else
		{
			ShowFirstItem = false;
		}
	}

	/// <summary>
	/// Builds one row per entry, and selecting a row shows its help text. Only groups with at least
	/// one entry get a row, so GetItem(0) has an item to return.
	/// </summary>
	private void ShowSubList(ItemList itemList, List<GameHelpInfo> dataList)
	{
		foreach (var helpInfo in dataList)
		{
			TransformContainer container = mContainer[itemList.InstantiateItem(-1, false)];
			container["ItemName"].TextMeshProUGUI.text = helpInfo.Name;
			container.Toggle.SetIsOnWithoutNotify(false);
			container.SetToggleOnValueChanged((bool isOn) =>
			{
				if (isOn)
				{
					Desc.text = helpInfo.GetHelpText();
				}
			});
			container.Active = true;
		}
		if (ShowFirstItem)
		{
			ShowFirstItem = false;
			mContainer[itemList.GetItem(0)].Toggle.isOn = true;
		}
	}
}

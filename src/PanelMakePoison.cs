/*
 * Runs the poison-making panel: the player picks a character and up to three poison materials from
 * one inventory, and the panel creates a mixed poison item from them. Show takes the inventory
 * type in args[0], takes pooled collections that Hide later returns, and asks for a character.
 * ShowEffectTypeList then groups the qualifying materials by unlocked effect into
 * PoisonMaterialMap. The effect toggles set CurEffectID, which decides the rows InitItem binds.
 * Each change to the selection runs UpdateProductInfo, which rebuilds EffectRecordList.
 * OnMakePoisonBtn turns that list into the item, uses up the materials and stamina, and writes to
 * the message log.
 */
using Custom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelMakePoison : PanelBase
{
	public TextMeshProUGUI CharacterText;

	public TextMeshProUGUI SkillLevelText;

	public TextMeshProUGUI MaterialText;

	public TextMeshProUGUI EffectText;

	public Slider StaminaSlider;

	public ItemList EffectTypeList;

	public ItemList ItemList;

	public ItemList MsgList;

	public ScrollRect MessageScrollRect;

	private const string AllKey = "All";

	/// <summary>
	/// One instance is shared by every ScrollMessage run instead of being allocated for each
	/// message.
	/// </summary>
	private readonly WaitForEndOfFrame mWaitForEndOfFrame = new WaitForEndOfFrame();

	private InventoryType m_InventoryType;

	/// <summary>
	/// Set only by the dispatch callbacks. UpdateProductInfo reads it once two or more materials
	/// are selected, and OnMakePoisonBtn reads it every time.
	/// </summary>
	private Character mChr;

	/// <summary>
	/// The key into PoisonMaterialMap for the effect toggle that is on. ShowItemList and InitItem
	/// index the map with it, so it must be an existing key.
	/// </summary>
	private string CurEffectID;

	/// <summary>
	/// Maps an effect ID, or "All", to material info IDs. While it is built, each list holds a
	/// given info ID only once.
	/// </summary>
	private Dictionary<string, List<string>> PoisonMaterialMap;

	/// <summary>
	/// Selected material info IDs in the order they were picked. The row toggles keep the list at
	/// three or fewer.
	/// </summary>
	private List<string> SelectedItemInfoIDList;

	/// <summary>
	/// Effects shared by at least two selected materials, in sorted order. It drives the effect
	/// text, the Make button and the item that gets created.
	/// </summary>
	private List<EffectRecord> EffectRecordList;

	/// <summary>
	/// Records recycled by RecycleEffectRecord, which GetEffectRecord reuses.
	/// </summary>
	private Stack<EffectRecord> EffectRecordStack;

	/// <summary>
	/// Items made while the panel is shown, keyed by item ID, so hovering a hyperlink in the log
	/// can find them.
	/// </summary>
	private Dictionary<int, ItemData> CacheItemMap;

	public override void Init(params object[] args)
	{
		mContainer["DispatchChrBtn"].SetButtonOnClick(OnDispatchBtn);
		mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
		mContainer["ClearBtn"].SetButtonOnClick(OnClearMaterialBtn);
		mContainer["MakeBtn"].SetButtonOnClick(OnMakePoisonBtn);
		EffectTypeList.Init(null);
		MsgList.Init(null);
		// ItemList is dynamic: it calls InitItem for each visible row index.
		ItemList.Init(InitItem);
	}

	public override void Show(params object[] args)
	{
		// The pooled collections are taken first, because everything below reads them, and Hide
		// returns them.
		PoisonMaterialMap = DictionaryPool<string, List<string>>.Get();
		SelectedItemInfoIDList = ListPool<string>.Get();
		EffectRecordList = ListPool<EffectRecord>.Get();
		EffectRecordStack = StackPool<EffectRecord>.Get();
		CacheItemMap = DictionaryPool<int, ItemData>.Get();
		SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(15);
		m_InventoryType = (InventoryType)args[0];
		// Only the first returned ID is used, which matches the count of 1 requested below.
		Action<List<int>> callback = delegate(List<int> chrIDList)
		{
			mChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrIDList[0]);
			UpdateCharacterInfo();
		};
		SingletonMonoBehaviour<CharacterModel>.Instance.OpenDispatchWorkUI(32, 1, m_InventoryType == InventoryType.Vault, canCancel: false, callback);
		// With an empty selection this fills only the placeholder names and disables both buttons,
		// so mChr is not needed yet.
		UpdateProductInfo();
		ShowEffectTypeList();
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		// The row count is zeroed before the collections that InitItem reads are returned.
		ItemList.SetDynamicTotalCount(0);
		foreach (KeyValuePair<string, List<string>> item in PoisonMaterialMap)
		{
			// Each inner list goes back to its pool before the map that holds it.
			ListPool<string>.Recycle(item.Value);
		}
		DictionaryPool<string, List<string>>.Recycle(PoisonMaterialMap);
		ListPool<string>.Recycle(SelectedItemInfoIDList);
		ListPool<EffectRecord>.Recycle(EffectRecordList);
		StackPool<EffectRecord>.Recycle(EffectRecordStack);
		DictionaryPool<int, ItemData>.Recycle(CacheItemMap);
	}

	public override void UnInit()
	{
	}

	/// <summary>
	/// Pops a reset record when one is available; otherwise it creates a record with its own
	/// RelateItemIDs list.
	/// </summary>
	private EffectRecord GetEffectRecord()
	{
		EffectRecord result;
		if (EffectRecordStack.Count > 0)
		{
			result = EffectRecordStack.Pop();
		}
		else
		{
			EffectRecord effectRecord = new EffectRecord();
			effectRecord.RelateItemIDs = new List<string>();
			result = effectRecord;
		}
		return result;
	}

	private void RecycleEffectRecord(EffectRecord effectRecord)
	{
		// Every field is reset so that a reused record starts out like a new one, but the list
		// instance is kept.
		effectRecord.RelateItemIDs.Clear();
		effectRecord.Factor = 0f;
		effectRecord.Count = 0;
		effectRecord.Value = 0;
		effectRecord.UnlockCount = 0;
		effectRecord.Grade = 0;
		effectRecord.EffectID = null;
		EffectRecordStack.Push(effectRecord);
	}

	private void UpdateCharacterInfo()
	{
		CharacterText.SetText(mChr.GetName());
		KnowledgeSkillData knowledgeData = mChr.GetKnowledgeData(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID);
		if (knowledgeData != null)
		{
			// The percentage is truncated. For example, Exp 30 of a required 120 gives 25, shown
			// as "3(25%)" at level 3.
			SkillLevelText.SetText("{0}({1}%)", knowledgeData.Lvl, (int)(knowledgeData.Exp * 100f / knowledgeData.GetRequireExp()));
		}
		else
		{
			SkillLevelText.SetText("0(0%)");
		}
		int maxValue = mChr.GetMaxValue(CharacterPropertyType.Stamina);
		int currentValue = mChr.GetCurrentValue(CharacterPropertyType.Stamina);
		StaminaSlider.maxValue = maxValue;
		StaminaSlider.value = currentValue;
	}

	private void ShowEffectTypeList()
	{
		// Lists are emptied but their keys are kept, so effect keys from an earlier build stay
		// with empty lists.
		foreach (KeyValuePair<string, List<string>> item in PoisonMaterialMap)
		{
			item.Value.Clear();
		}
		using (ListPool<ItemData>.Block(out var result))
		{
			SingletonMonoBehaviour<ItemModel>.Instance.Inventory[m_InventoryType].CopyValidItemsByTypeTo((int)ItemType.ProduceMaterial, result);
			// Tracks which info IDs each key has already received. Several stacks of one material
			// then add only one entry, and the list keeps the order of first appearance.
			Dictionary<string, HashSet<string>> dictionary = new Dictionary<string, HashSet<string>>();
			foreach (ItemData item in result)
			{
				ItemInfo info;
				// Skips items with no info, with a subtype other than 45, or with no poison
				// effects.
				if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out info) || info.SubType != 45 || info.PoisonEffects == null)
				{
					continue;
				}
				// Every qualifying material goes under "All", even one that has no unlocked
				// effect.
				if (!PoisonMaterialMap.TryGetValue("All", out var value))
				{
					value = ListPool<string>.Get();
					PoisonMaterialMap["All"] = value;
				}
				if (!dictionary.TryGetValue("All", out var value2))
				{
					value2 = new HashSet<string>();
					dictionary["All"] = value2;
				}
				if (!value2.Contains(item.InfoID))
				{
					value2.Add(item.InfoID);
					value.Add(item.InfoID);
				}
				foreach (PoisonEffectData poisonEffect in info.PoisonEffects)
				{
					// A per-effect list is made only for an effect that is unlocked for this
					// material and that PoisonModel knows.
					if (!SingletonMonoBehaviour<ItemModel>.Instance.IsPoisonEffectUnlocked(item.InfoID, poisonEffect.EffectID))
					{
						continue;
					}
					PoisonEffect poisonEffect2 = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poisonEffect.EffectID);
					if (poisonEffect2 != null)
					{
						if (!PoisonMaterialMap.TryGetValue(poisonEffect.EffectID, out var value3))
						{
							value3 = ListPool<string>.Get();
							PoisonMaterialMap[poisonEffect.EffectID] = value3;
						}
						if (!dictionary.TryGetValue(poisonEffect.EffectID, out value2))
						{
							value2 = new HashSet<string>();
							dictionary[poisonEffect.EffectID] = value2;
						}
						if (!value2.Contains(item.InfoID))
						{
							value2.Add(item.InfoID);
							value3.Add(item.InfoID);
						}
					}
				}
			}
		}
		// Builds one toggle per map key, including keys left with empty lists.
		EffectTypeList.Clear();
		foreach (KeyValuePair<string, List<string>> item2 in PoisonMaterialMap)
		{
			TransformContainer itemContainer = mContainer[EffectTypeList.InstantiateItem()];
			InitEffectTypeItem(item2.Key, itemContainer);
		}
		if (EffectTypeList.Count > 0)
		{
			// SetIsOnWithoutNotify suppresses the handler, so it is invoked by hand to set
			// CurEffectID and fill the rows.
			mContainer[EffectTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
			mContainer[EffectTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(arg0: true);
		}
	}

	private void InitEffectTypeItem(string key, TransformContainer container)
	{
		if (key == "All")
		{
			container["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText));
		}
		else
		{
			PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(key);
			container["Name"].TextMeshProUGUI.SetText(poisonEffect.GetText("Name"));
		}
		// The closure captures key. Turning a toggle off does nothing, because the toggle that
		// turns on sets the new key.
		container.SetToggleOnValueChanged(delegate(bool isOn)
		{
			if (isOn)
			{
				CurEffectID = key;
				ShowItemList();
			}
		});
	}

	private void ShowItemList()
	{
		ItemList.SetDynamicTotalCount(PoisonMaterialMap[CurEffectID].Count);
	}

	private void InitItem(Transform transform, int index)
	{
		// Rows are reused, so the earlier listeners are removed to keep handlers from a previous
		// binding from stacking.
		TransformContainer transformContainer = mContainer[transform];
		Toggle toggle = transformContainer.Toggle;
		toggle.onValueChanged.RemoveAllListeners();
		string infoID = PoisonMaterialMap[CurEffectID][index];
		if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info))
		{
			int itemAmount = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[m_InventoryType].GetItemAmount(infoID);
			transformContainer["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("{0}×{1}", info.GetText("Name"), itemAmount.ToString()));
			Func<PanelBase> showDetailFunc = () =>
			{
				ItemDetailUIArgs itemDetailUIArgs = ItemDetailUIArgs.Get();
				itemDetailUIArgs.Info = info;
				itemDetailUIArgs.EnableAltKey = true;
				return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIArgs);
			};
			transformContainer.ToolTip.Init(PanelEnum.ItemDetail, showDetailFunc);
			// The toggle mirrors the selection, so a material chosen under one effect also shows
			// as on under "All".
			toggle.SetIsOnWithoutNotify(SelectedItemInfoIDList.Contains(info.ID));
			// Only selected rows stay usable once three are chosen, so a fourth can't be added but
			// any chosen one can be removed.
			toggle.interactable = SelectedItemInfoIDList.Contains(info.ID) || SelectedItemInfoIDList.Count < 3;
			toggle.onValueChanged.AddListener(delegate(bool isOn)
			{
				bool flag = false;
				if (isOn)
				{
					SelectedItemInfoIDList.Add(info.ID);
					UpdateProductInfo();
					flag = true;
				}
				else
				{
					SelectedItemInfoIDList.Remove(info.ID);
					UpdateProductInfo();
					flag = true;
				}
				if (flag)
				{
					List<string> list = PoisonMaterialMap[CurEffectID];
					// After each change, re-checks every row that GetItem returns. For example,
					// picking the third material disables every unselected row, and removing one
					// enables them again.
					for (int i = 0; i < list.Count; i++)
					{
						Transform item = ItemList.GetItem(i);
						if (item != null)
						{
							mContainer[item].Toggle.interactable = SelectedItemInfoIDList.Contains(list[i]) || SelectedItemInfoIDList.Count < 3;
						}
					}
				}
			});
		}
		else
		{
			// A row whose info can't be found shows Unknown, has no tooltip and can't be toggled.
			transformContainer["Name"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
			transformContainer.ToolTip.UnInit();
			toggle.SetIsOnWithoutNotify(value: false);
			toggle.interactable = false;
		}
	}

	private void UpdateProductInfo()
	{
		using (ListPool<string>.Block(out var result))
		{
			// Always three slots; an empty slot shows text 958.
			for (int i = 0; i < 3; i++)
			{
				if (SelectedItemInfoIDList.Count > i && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SelectedItemInfoIDList[i], out var info))
				{
					result.Add(info.GetText("Name"));
				}
				else
				{
					result.Add(Singleton<LocalizationManager>.Instance.GetText("958"));
				}
			}
			MaterialText.SetText(Singleton<LocalizationManager>.Instance.Format("{0}，{1}，{2}", result[0], result[1], result[2]));
		}
		bool flag = false;
		// At least two materials are needed. With zero or one, the effect text shows NoneText and
		// Make stays disabled.
		if (SelectedItemInfoIDList.Count > 1)
		{
			int knowledgeLevel = mChr.GetKnowledgeLevel(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID);
			using (DictionaryPool<string, EffectRecord>.Block(out var result2))
			{
				// Index into SelectedItemInfoIDList. It advances even when the info lookup fails,
				// so it stays aligned with the current ID.
				int num = 0;
				foreach (string selectedItemInfoID in SelectedItemInfoIDList)
				{
					if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(selectedItemInfoID, out var info))
					{
						foreach (PoisonEffectData poisonEffect in info.PoisonEffects)
						{
							if (SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poisonEffect.EffectID) == null)
							{
								continue;
							}
							// One record per effect ID across all selected materials. Grade,
							// Factor and Value keep their maximum, Count counts the material
							// entries, and UnlockCount counts those where the effect is unlocked.
							if (!result2.TryGetValue(poisonEffect.EffectID, out var value))
							{
								value = GetEffectRecord();
								value.EffectID = poisonEffect.EffectID;
								result2[poisonEffect.EffectID] = value;
							}
							if (info.Grade > value.Grade)
							{
								value.Grade = info.Grade;
							}
							if (poisonEffect.Factor > value.Factor)
							{
								value.Factor = poisonEffect.Factor;
							}
							if (SingletonMonoBehaviour<ItemModel>.Instance.IsPoisonEffectUnlocked(selectedItemInfoID, poisonEffect.EffectID))
							{
								value.UnlockCount++;
							}
							value.Count++;
							int num2;
							if (SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poisonEffect.EffectID).SkillEffectValue)
							{
								// The knowledge level adds 0.3% per level. For example, Value 100,
								// Factor 1.5 and level 10 give 100 × 1.5 × 1.03 = 154.5, rounded
								// up to 155.
								num2 = Mathf.CeilToInt((float)SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poisonEffect.EffectID).Value * poisonEffect.Factor * (1f + (float)knowledgeLevel * 0.003f));
							}
							else
							{
								num2 = Mathf.CeilToInt((float)SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poisonEffect.EffectID).Value * poisonEffect.Factor);
							}
							if (num2 > value.Value)
							{
								value.Value = num2;
							}
							value.RelateItemIDs.Add(SelectedItemInfoIDList[num]);
						}
					}
					num++;
				}
				// Records from the previous call are recycled before the new set replaces them.
				foreach (EffectRecord effectRecord in EffectRecordList)
				{
					RecycleEffectRecord(effectRecord);
				}
				EffectRecordList.Clear();
				foreach (KeyValuePair<string, EffectRecord> item in result2)
				{
					// Only effects named by more than one material survive. If A has X and Y and B
					// has X, then X (Count 2) is kept and Y (Count 1) is recycled.
					if (item.Value.Count > 1)
					{
						EffectRecordList.Add(item.Value);
					}
					else
					{
						RecycleEffectRecord(item.Value);
					}
				}
				if (EffectRecordList.Count > 0)
				{
					flag = true;
					// Puts value (None) effects first, then orders by EffectID; OnMakePoisonBtn
					// names the new item after the first entry.
					EffectRecordList.Sort(delegate(EffectRecord record1, EffectRecord record2)
					{
						PoisonEffect poisonEffect2 = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(record1.EffectID);
						PoisonEffect poisonEffect3 = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(record2.EffectID);
						return (poisonEffect2.Type != poisonEffect3.Type) ? ((poisonEffect2.Type == PoisonEffectType.None) ? (-1) : 1) : record1.EffectID.CompareTo(record2.EffectID);
					});
					StringBuilder stringBuilder = Util.GetStringBuilder();
					foreach (EffectRecord effectRecord2 in EffectRecordList)
					{
						// Detail lines appear only for effects unlocked in at least two materials.
						// If there are none, Unknown is shown, but Make is still enabled.
						if (effectRecord2.UnlockCount > 1)
						{
							PoisonEffect poisonEffect4 = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(effectRecord2.EffectID);
							stringBuilder.AppendLine(poisonEffect4.GetEffectValueDetail(knowledgeLevel, 0, effectRecord2.Factor));
						}
					}
					if (stringBuilder.Length == 0)
					{
						stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
					}
					EffectText.SetText(stringBuilder.ToString());
					Util.RecycleStringBuiler(stringBuilder);
				}
			}
		}
		if (!flag)
		{
			EffectText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
		}
		// Clear needs any selection; Make needs at least one shared effect.
		mContainer["ClearBtn"].Button.interactable = SelectedItemInfoIDList.Count > 0;
		mContainer["MakeBtn"].Button.interactable = flag;
	}

	private void DisplayMessage(string color, string msg)
	{
		if (!string.IsNullOrEmpty(color))
		{
			msg = Util.SetTextColor(color, msg);
		}
		// The log holds at most 60 lines: the oldest is removed before each new line is added.
		if (MsgList.Count >= 60)
		{
			MsgList.RemoveItem(0);
		}
		TransformContainer transformContainer = mContainer[MsgList.InstantiateItem()];
		transformContainer.TextMeshProUGUI.SetText(msg);
		// Waits for the end of the frame so the new row exists, then scrolls to the bottom (0).
		StartCoroutine(ScrollMessage());
	}

	private void DisplayHyperLinkMessage(string color, string msg)
	{
		if (!string.IsNullOrEmpty(color))
		{
			msg = Util.SetTextColor(color, msg);
		}
		if (MsgList.Count >= 60)
		{
			MsgList.RemoveItem(0);
		}
		TransformContainer transformContainer = mContainer[MsgList.InstantiateItem()];
		transformContainer.TextMeshProUGUI.SetText(msg);
		// Lets the text receive pointer events so that HandleHyperLink can react to hover and
		// scrolling.
		transformContainer.TextMeshProUGUI.raycastTarget = true;
		HandleHyperLink handleHyperLink = transformContainer.transform.gameObject.AddComponent<HandleHyperLink>();
		handleHyperLink.onScroll = OnHyperLinkScroll;
		handleHyperLink.onEnterLink = OnHyperLinkEnter;
		handleHyperLink.onExitLink = OnHyperLinkExit;
		StartCoroutine(ScrollMessage());
	}

	private IEnumerator ScrollMessage()
	{
		yield return mWaitForEndOfFrame;
		MessageScrollRect.verticalNormalizedPosition = 0f;
	}

	private void OnHyperLinkScroll(PointerEventData eventData)
	{
		// Passes the scroll wheel over the log to the item detail panel while that panel is open
		// and interactable.
		PanelBase uniquePanel = SingletonMonoBehaviour<UIManager>.Instance.GetUniquePanel(PanelEnum.ItemDetail);
		if (uniquePanel.isOpen && uniquePanel.Interactable)
		{
			uniquePanel.TryScroll(eventData);
		}
	}

	private void OnHyperLinkEnter(string id)
	{
		// The link ID is the item ID written into text 282 by OnMakePoisonBtn. Only items made
		// during this showing are in the cache.
		if (CacheItemMap.TryGetValue(int.Parse(id), out var value))
		{
			if (value.Amount == 0)
			{
				// An amount of 0 is shown as 1 in the detail panel.
				value.Amount = 1;
			}
			ItemDetailUIArgs itemDetailUIArgs = ItemDetailUIArgs.Get();
			itemDetailUIArgs.Item = value;
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIArgs);
		}
	}

	private void OnHyperLinkExit(string id)
	{
		SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.ItemDetail);
	}

	private void OnDispatchBtn()
	{
		Action<List<int>> callback = delegate(List<int> chrIDList)
		{
			mChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrIDList[0]);
			UpdateCharacterInfo();
			// Recomputes the effects as well, because the knowledge level of the new character
			// changes the values.
			UpdateProductInfo();
		};
		SingletonMonoBehaviour<CharacterModel>.Instance.OpenDispatchWorkUI(32, 1, m_InventoryType == InventoryType.Vault, canCancel: false, callback);
	}

	private void OnClearMaterialBtn()
	{
		SelectedItemInfoIDList.Clear();
		UpdateProductInfo();
		// Rebinds the rows so that every toggle turns off and becomes usable again.
		ShowItemList();
	}

	private void OnMakePoisonBtn()
	{
		// Needs the same 5000 stamina that is deducted once the item is made.
		if (mChr.GetCurrentValue(CharacterPropertyType.Stamina) < 5000)
		{
			DisplayMessage("#ff0000", Singleton<LocalizationManager>.Instance.FormatTextID("262", mChr.GetName()));
			return;
		}
		DisplayMessage("", Singleton<LocalizationManager>.Instance.FormatTextID("280", mChr.GetName()));
		// num becomes the highest grade among the records, and num2 the sum of their values. For
		// example, records (grade 2, value 155) and (grade 3, value 40) give grade 3 and value
		// 195.
		int num = 0;
		int num2 = 0;
		int knowledgeLevel = mChr.GetKnowledgeLevel(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID);
		StringBuilder stringBuilder = Util.GetStringBuilder();
		foreach (EffectRecord effectRecord in EffectRecordList)
		{
			if (effectRecord.Grade > num)
			{
				num = effectRecord.Grade;
			}
			num2 += effectRecord.Value;
			foreach (string relateItemID in effectRecord.RelateItemIDs)
			{
				// A material is processed only when UnlockPoisonEffect returns true. It is then
				// added to the message and to that effect's list.
				if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(relateItemID, out var info) || !SingletonMonoBehaviour<ItemModel>.Instance.UnlockPoisonEffect(relateItemID, effectRecord.EffectID))
				{
					continue;
				}
				PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(effectRecord.EffectID);
				if (poisonEffect == null)
				{
					continue;
				}
				stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", info.GetText("Name"), poisonEffect.GetText("Name")));
				if (!PoisonMaterialMap.TryGetValue(effectRecord.EffectID, out var value))
				{
					// An effect key seen for the first time gets its own list and toggle here.
					value = new List<string>();
					PoisonMaterialMap[effectRecord.EffectID] = value;
					TransformContainer itemContainer = mContainer[EffectTypeList.InstantiateItem()];
					InitEffectTypeItem(effectRecord.EffectID, itemContainer);
				}
				if (!value.Contains(relateItemID))
				{
					value.Add(relateItemID);
				}
			}
			foreach (KeyValuePair<string, List<string>> item in PoisonMaterialMap)
			{
				// Every list is sorted again after each record.
				ItemInfoSorter.Sort(item.Value);
			}
		}
		if (stringBuilder.Length > 0)
		{
			SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, Singleton<LocalizationManager>.Instance.GetText("962"), stringBuilder.ToString());
		}
		Util.RecycleStringBuiler(stringBuilder);
		// The template item comes from the highest grade.
		string infoID = SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.GradeToPoisonTemplateMap[num];
		using (ListPool<ItemData>.Block(out var result))
		{
			SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(infoID, result, 1);
			ItemData itemData = result[0];
			itemData.SetProperty(ItemProperty.Value, num2);
			foreach (string selectedItemInfoID in SelectedItemInfoIDList)
			{
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(selectedItemInfoID, out var info2))
				{
					// Uses up one of each selected material, passing exceptPoisoned: true.
					SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(m_InventoryType, selectedItemInfoID, 1, exceptPoisoned: true, MsgShowType.None);
				}
			}
			foreach (KeyValuePair<string, List<string>> item2 in PoisonMaterialMap)
			{
				// Walks backwards so RemoveAt does not skip an entry. A material left at an amount
				// of 0 or less leaves every list and the selection.
				for (int num3 = item2.Value.Count - 1; num3 >= 0; num3--)
				{
					string text = item2.Value[num3];
					if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[m_InventoryType].CompareItemAmount(text, true, 0, CompareType.LessOrEqual))
					{
						item2.Value.RemoveAt(num3);
						SelectedItemInfoIDList.Remove(text);
					}
				}
			}
			// The name and its color come from the first record after sorting and from the highest
			// grade.
			PoisonEffect poisonEffect2 = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectRecordList[0].EffectID);
			string text2 = Singleton<LocalizationManager>.Instance.FormatTextID("960", poisonEffect2.GetText("Name"));
			text2 = Util.SetTextColor(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.GradeColor[num], text2);
			itemData.SetCustomStringValue(ItemStringValueType.CustomName, text2);
			itemData.SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.GetText("961"));
			// Stores the knowledge level and each shared effect at its highest factor.
			itemData.ContainPoison = new MixedPoison
			{
				SkillLevel = knowledgeLevel,
				PoisonEffects = new List<PoisonEffectData>(),
				EmpoisonChrID = -1
			};
			foreach (EffectRecord effectRecord2 in EffectRecordList)
			{
				itemData.ContainPoison.PoisonEffects.Add(new PoisonEffectData
				{
					EffectID = effectRecord2.EffectID,
					Factor = effectRecord2.Factor
				});
			}
			SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(m_InventoryType, itemData, 1, MsgShowType.None);
			// Cached so that the hyperlink in the following message can open this item.
			CacheItemMap[itemData.ID] = itemData;
			DisplayHyperLinkMessage("#00ffff", Singleton<LocalizationManager>.Instance.FormatTextID("282", mChr.GetName(), itemData.ID, itemData.GetName()));
			// Knowledge experience is based on the item's Value, which is the sum computed above.
			mChr.UpdateSchoolKnowledgeExp(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID, 1f, itemData.GetProperty(ItemProperty.Value));
			mChr.ChangeStatRawValue(CharacterPropertyType.Stamina, -5000);
			UpdateCharacterInfo();
			// Rebuilds the records for whatever selection is left after the used-up materials are
			// removed.
			UpdateProductInfo();
			ShowItemList();
		}
	}

	private void OnCloseBtn()
	{
		// The panel closes only if the prompt is confirmed.
		Action<bool> callback = delegate(bool confirm)
		{
			if (confirm)
			{
				SingletonMonoBehaviour<UIManager>.Instance.Close(this);
			}
		};
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
		{
			Content = Singleton<LocalizationManager>.Instance.GetText("581"),
			Buttons = PromptButton.Cancel | PromptButton.Ok,
			Callback = callback
		});
	}

	public override void OnCancel()
	{
		// Cancel goes through the same confirmation.
		OnCloseBtn();
	}

	private void Update()
	{
		if (!isOpen)
		{
			return;
		}
		PanelBase coveringPanel;
		// The shortcuts C (Clear) and F (Make) act only while the panel is open and not covered,
		// and only when the matching button is enabled. Only one of them runs in a frame.
		if (Input.GetKeyDown(KeyCode.C) && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out coveringPanel) && mContainer["ClearBtn"].Button.interactable)
		{
			OnClearMaterialBtn();
			return;
		}
		if (Input.GetKeyDown(KeyCode.F) && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out coveringPanel) && mContainer["MakeBtn"].Button.interactable)
		{
			OnMakePoisonBtn();
		}
	}

	/// <summary>
	/// The combined data for one effect across the selected materials, as built by
	/// UpdateProductInfo.
	/// </summary>
	private class EffectRecord
	{
		public string EffectID;

		/// <summary>
		/// Highest grade among the materials that have this effect.
		/// </summary>
		public int Grade;

		public float Factor;

		/// <summary>
		/// Highest computed value among those materials; the item's Value is the sum of these
		/// across records.
		/// </summary>
		public int Value;

		public int Count;

		public int UnlockCount;

		/// <summary>
		/// The materials that contributed, in selection order, where a material may appear more
		/// than once.
		/// </summary>
		public List<string> RelateItemIDs;
	}
}

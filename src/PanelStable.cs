/*
 * Drives the stable building panel in Unity. It shows stable totals, meaning stable count, free
 * manpower, and income, expense and profit for today and yesterday. It also shows a list of areas
 * with their connection state, a list of stationed workers, and details for the selected worker.
 * Init wires the buttons once, Show builds every list and subscribes to dispatcher events, and
 * Hide releases character images, returns the pooled dictionary and removes the same listeners.
 * mCurChrID holds the selected worker and mWorkerItemUIMap finds a worker's row by character ID,
 * so event handlers can refresh single rows. Data is read from StableModel, CharacterModel,
 * MapModel and ItemModel; manpower purchases, the food toggle, the wallet setting and each row's
 * back button write back to those models.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelStable : PanelBase
{
	public ItemList mStableItemList;
    public ItemList mWorkerInfoList;
    public ItemList mFoodItemList;
	public ItemList mBackpackItemList;
    public PanelBuildingRecord mBuildingRecord;
	public TMPro.TextMeshProUGUI MoneyText;

	/// <summary>
	/// Taken from Show's first argument; used by the building root and the schedule button.
	/// </summary>
	private int mBuildingID;
	/// <summary>
	/// Rented from DictionaryPool in Show and returned in Hide, so it is only valid while the panel
	/// is shown. InitWorkerItem fills it and RemoveWorkerItem drains it.
	/// </summary>
	private Dictionary<int, TransformContainer> mWorkerItemUIMap;
	/// <summary>
	/// -1 means no worker is selected; Update returns early on it.
	/// </summary>
	private int mCurChrID;
	/// <summary>
	/// Both arrays have four entries and are handed together to PanelBuildingRoot.Init in Show.
	/// </summary>
	private string[] ContentRootNames = new string[]
	{
		"介绍",
		"路线",
		"历练",
		"记录"
	};
	private string[] ContentRootTransNames = new string[]
	{
		"SummaryRoot",
		"MainRoot",
		"TravelRoot",
		"PanelBuildingRecord"
	};

	public override void Init(params object[] args)
	{
		mBuildingRecord.Init(this);
        mStableItemList.Init(null);
		mWorkerInfoList.Init(null);
		mFoodItemList.Init(null);
		mBackpackItemList.Init(null);

		mContainer["AddManPowerBtn"].SetButtonOnClick(OnAddManPowerBtnClick);
		mContainer["ScheduleBtn"].SetButtonOnClick(OnScheduleBtnClick);
		mContainer["MoneyBtn"].SetButtonOnClick(OnMoneyBtn);
		// LowToggle on stores SetFood 0 and off stores 1; ShowSettingInfo reads the same encoding
		// back.
		mContainer["LowToggle"].SetToggleOnValueChanged((bool isOn) =>
		{
			SingletonMonoBehaviour<StableModel>.Instance.mUserData.SetFood = isOn ? 0 : 1;
		});
    }

    public override void UnInit()
	{
		mBuildingRecord.UnInit();
    }

    public override void Show(params object[] args)
	{
		// Must be rented before ShowWorkerList and InitWorkerItem write rows into it.
		mWorkerItemUIMap = DictionaryPool<int, TransformContainer>.Get();

		// args[0] must be a boxed int; any other type makes the cast throw.
		mBuildingID = (int)args[0];
		var mPanelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
		mPanelBuildingRoot.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);
		mBuildingRecord.Show(mBuildingID);

		// Reset before ShowWorkerList so InitWorkerItem leaves every toggle off. ShowWorkerList
		// then selects the first row, if there is one.
		mCurChrID = -1;

		UpdateStableInfo();
		UpdateStableList();

		ShowWorkerList();
		UpdateCurChrInfo();
		ShowSettingInfo();

		// Subscribed after the first build. Hide removes each handler with the same method group,
		// so the two lists must stay in step.
		EventDispatcher.AddListener("Stable.UpdateStableInfo", UpdateStableInfo);
		EventDispatcher.AddListener<int>("Stable.UpdateWorker", UpdateWorkerInfoItem);
		EventDispatcher.AddListener<int>("Stable.AddWorker", AddWokerItem);
		EventDispatcher.AddListener<int>("Stable.RemoveWorker", RemoveWorkerItem);
		EventDispatcher.AddListener<int>("Character.UpdateDispatch", OnUpdateChrItem);
    }

	public override void Refresh(params object[] args)
	{
		
	}

    public override void Hide()
	{
		// Images are released from every worker row before the map goes back to the pool.
		for (int i = 0; i < mWorkerInfoList.Count; ++i)
		{
			RecycleImageItem(mWorkerInfoList.GetItem(i));
        }
		DictionaryPool<int, TransformContainer>.Recycle(mWorkerItemUIMap);
		mBuildingRecord.Hide();
		mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
		EventDispatcher.RemoveListener("Stable.UpdateStableInfo", UpdateStableInfo);
		EventDispatcher.RemoveListener<int>("Stable.UpdateWorker", UpdateWorkerInfoItem);
		EventDispatcher.RemoveListener<int>("Stable.AddWorker", AddWokerItem);
		EventDispatcher.RemoveListener<int>("Stable.RemoveWorker", RemoveWorkerItem);
		EventDispatcher.RemoveListener<int>("Character.UpdateDispatch", OnUpdateChrItem);
	}

	private void UpdateStableInfo()
	{
		int stableCount = SingletonMonoBehaviour<StableModel>.Instance.GetStableCount();
		mContainer["StableAmountText"].TextMeshProUGUI.SetText("{0}", stableCount);

		// Free manpower is hired manpower minus working characters. For example, 5 hired with 3 in
		// WorkDataMap shows "2/5".
		int freeCount = SingletonMonoBehaviour<StableModel>.Instance.mUserData.ManPower - SingletonMonoBehaviour<StableModel>.Instance.mUserData.WorkDataMap.Count;
		mContainer["ManPowerText"].TextMeshProUGUI.SetText("{0}/{1}", freeCount, SingletonMonoBehaviour<StableModel>.Instance.mUserData.ManPower);
		// The add button disappears once ManPower reaches MaxManPower.
		mContainer["AddManPowerBtn"].Active = (SingletonMonoBehaviour<StableModel>.Instance.mUserData.ManPower < SingletonMonoBehaviour<StableModel>.Instance.mGameData.MaxManPower);

		mContainer["ExpendToday"].TextMeshProUGUI.SetText("{0}", SingletonMonoBehaviour<StableModel>.Instance.mUserData.ExpendToday);
		mContainer["ExpendYesterday"].TextMeshProUGUI.SetText("{0}", SingletonMonoBehaviour<StableModel>.Instance.mUserData.ExpendYesterday);
		mContainer["IncomeToday"].TextMeshProUGUI.SetText("{0}", SingletonMonoBehaviour<StableModel>.Instance.mUserData.IncomeToday);
		mContainer["IncomeYesterday"].TextMeshProUGUI.SetText("{0}", SingletonMonoBehaviour<StableModel>.Instance.mUserData.IncomeYesterday);

		int profit;
		// Profit can be negative: income 120 and expense 300 gives -180.
		profit = SingletonMonoBehaviour<StableModel>.Instance.mUserData.IncomeToday - SingletonMonoBehaviour<StableModel>.Instance.mUserData.ExpendToday;
		mContainer["ProfitToday"].TextMeshProUGUI.SetText("{0}", profit);
		profit = SingletonMonoBehaviour<StableModel>.Instance.mUserData.IncomeYesterday - SingletonMonoBehaviour<StableModel>.Instance.mUserData.ExpendYesterday;
		mContainer["ProfitYesterday"].TextMeshProUGUI.SetText("{0}", profit);
    }

	private void UpdateStableList()
	{
		// Rebuilt from scratch. Areas whose MapID has no map info get no row, so there can be
		// fewer rows than AreaInfoMap entries.
		mStableItemList.Clear();
		foreach (var pair in SingletonMonoBehaviour<StableModel>.Instance.mGameData.AreaInfoMap)
		{
			var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(pair.Value.MapID);
            if (mapInfo == null)
            {
                continue;
            }

			var trans = mStableItemList.InstantiateItem();
			var container = mContainer[trans];
			container["MapNameText"].TextMeshProUGUI.SetText(mapInfo.GetName());
			bool connected = SingletonMonoBehaviour<MapModel>.Instance.IsMapConnected(mapInfo.ID);
			if (connected)
			{
				container["StatusRoot"].Switch("Connected");
			}
			else
			{
				container["StatusRoot"].Switch("NotConnect");
			}
        }
    }

	private void OnAddManPowerBtnClick()
	{
		// Runs when the amount panel confirms. Money is checked again at that point: with value 3
		// and price 50 the cost is 150, and holding only 100 logs a system record and changes
		// nothing.
		void Callback(int value)
		{
			int cost = value * SingletonMonoBehaviour<StableModel>.Instance.mGameData.ManPowerPrice;
			if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < cost)
			{
				string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.StableNoMoneyPurchaseManPower);
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
            }
			else
			{
				SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-cost);
				SingletonMonoBehaviour<StableModel>.Instance.mUserData.ManPower += value;
				SingletonMonoBehaviour<StableModel>.Instance.mUserData.ExpendToday += cost;
				UpdateStableInfo();
			}
        }

		// The cap is the smaller of what money buys (integer division) and the room left under
		// MaxManPower. For example, money 230, price 50, max 10 and current 7 gives min(4, 3) = 3.
		int maxAmount = Mathf.Min(SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() / SingletonMonoBehaviour<StableModel>.Instance.mGameData.ManPowerPrice,
			SingletonMonoBehaviour<StableModel>.Instance.mGameData.MaxManPower - SingletonMonoBehaviour<StableModel>.Instance.mUserData.ManPower);
		// The shared args object is filled before OpenUnique, which is called with no further
		// arguments.
		var args = PanelEditAmount.GetArgs();
		args.CurValue = 1;
		args.MinValue = 1;
		args.MaxValue = maxAmount;
		args.Title = Singleton<LocalizationManager>.Instance.GetText("1783");
		args.CostLabel = Singleton<LocalizationManager>.Instance.GetText("1781");
		args.Cost = SingletonMonoBehaviour<StableModel>.Instance.mGameData.ManPowerPrice;
		args.Callback = Callback;
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
	}

	/// <summary>
	/// Reuses the row at index if one exists, otherwise instantiates a new one. Callers count up
	/// from 0, so each call adds at most one row.
	/// </summary>
	private TransformContainer GetChrItem(int index)
	{
		if (mWorkerInfoList.Count > index)
		{
			return mContainer[mWorkerInfoList.GetItem(index)];
        }
		return mContainer[mWorkerInfoList.InstantiateItem()];
    }

	/// <summary>
	/// The character image is the first child of the row's ImageItem; a row with no child has
	/// nothing to recycle.
	/// </summary>
	private void RecycleImageItem(Transform parent)
	{
		Transform imageRoot = parent.Find("ImageItem");
		if (imageRoot.childCount > 0)
		{
			int instanceID = imageRoot.GetChild(0).GetInstanceID();
			CharacterImageItem.Recycle(instanceID);
        }
    }

	private void ShowWorkerList()
	{
		// Rows are reused in dictionary order and rebound to whatever character now lands at each
		// index.
		mWorkerItemUIMap.Clear();

		int count = 0;
		Dictionary<int, StableWorkData> dict = SingletonMonoBehaviour<StableModel>.Instance.GetAllWorkDataMap();
		foreach (var pair in dict)
		{
			StableWorkData workData = pair.Value;
			InitWorkerItem(GetChrItem(count), workData.ChrID);
			count++;
        }
		// Surplus rows are removed from the end, and each has its image recycled before the row
		// goes.
		int res = mWorkerInfoList.Count - count; 
		for (int i = 0; i < res; ++i)
		{
			RecycleImageItem(mWorkerInfoList.GetItem(mWorkerInfoList.Count - 1));
			mWorkerInfoList.RemoveItem(mWorkerInfoList.Count - 1);
        }

		if (mWorkerInfoList.Count > 0)
		{
			// isOn is set silently and the handler is then invoked by hand. The handler runs even
			// when the toggle was already on, which sets mCurChrID and refreshes the detail area.
			mContainer[mWorkerInfoList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
			mContainer[mWorkerInfoList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
    }

	private void AddWokerItem(int chrID)
	{
        TransformContainer container = mContainer[mWorkerInfoList.InstantiateItem()];
		InitWorkerItem(container, chrID);

        // A new row is auto-selected only when it is the only row; otherwise the current selection
        // stays.
        if (mWorkerInfoList.Count == 1)
		{
			container.Toggle.SetIsOnWithoutNotify(true);
			container.Toggle.onValueChanged.Invoke(true);
        }
	}

	public void InitWorkerItem(TransformContainer container, int chrID)
	{
		var workData = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(chrID);
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);

		container["Name"].TextMeshProUGUI.text = chr.GetName();
		// 0 or less hides the flag. 1 uses one label and tooltip pair, and any other positive
		// value uses the other pair.
		if (workData.MoralType > 0)
		{
			if (workData.MoralType == 1)
			{
				container["MoralFlag"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("2009");
				container["MoralFlag"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("2007"));
			}
			else
			{
				container["MoralFlag"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("2010");
				container["MoralFlag"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("2008"));
			}
			container["MoralFlag"].Active = true;
		}
		else
		{
			container["MoralFlag"].Active = false;
		}
		// Reflects the current selection without firing the handler.
		container.Toggle.SetIsOnWithoutNotify(mCurChrID == chrID);

        // The lambda captures chrID, so a reused row reports the character it was last bound to.
        // Turning a toggle off does nothing here.
        container.SetToggleOnValueChanged((bool isOn) =>
		{
			if (isOn)
			{
				mCurChrID = chrID;
				UpdateCurChrInfo();
            }
        });

		UpdateChrItem(container, chrID);

		CharacterImageItem item;
		// A reused row keeps its existing image child; a new CharacterImageItem is created only
		// when ImageItem is empty.
		if (container["ImageItem"].transform.childCount == 0)
		{
			item = CharacterImageItem.Get(container["ImageItem"].transform, 0.32f);
		}
		else
		{
			item = CharacterImageItem.Get(container["ImageItem"].transform.GetChild(0));
		}
		item.SetCharacterImageSet(chr, false);

		container["DetailBtn"].SetButtonOnClick(()=>
		{
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
        });
		container["BackBtn"].SetButtonOnClick(() => 
		{
			SingletonMonoBehaviour<StableModel>.Instance.UnScheduleChr(chrID);
        });

		// Overwrites any older mapping for this character.
		mWorkerItemUIMap[chrID] = container;
    }

	private void OnUpdateChrItem(int chrID)
	{
		// Only the row's location is refreshed. The detail status follows only when this character
		// is the selected one.
		if (mWorkerItemUIMap.TryGetValue(chrID, out var container))
		{
			UpdateChrItem(container, chrID);
        }

		if (mCurChrID == chrID)
		{
            var curWorkUI = mContainer["WorkDataRoot"];
			string status = SingletonMonoBehaviour<StableModel>.Instance.GetDispatchName(chrID);
			curWorkUI["Status"]["Text"].TextMeshProUGUI.text = status;
        }
	}

	private void UpdateChrItem(TransformContainer container, int chrID)
    {
		// A character with no work data gets an empty location. A missing map gives null text
		// through the ?. operator.
		if (SingletonMonoBehaviour<StableModel>.Instance.mUserData.WorkDataMap.TryGetValue(chrID, out var workData))
		{
			var areaInfo = SingletonMonoBehaviour<StableModel>.Instance.GetAreaInfo(workData.AreaID);
			var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(areaInfo.MapID);
			container["location"].TextMeshProUGUI.text = mapInfo?.GetName();
        }
		else
		{
			container["location"].TextMeshProUGUI.text = string.Empty;
        }
    }

	private void RemoveWorkerItem(int chrID)
	{
		if (mWorkerItemUIMap.TryGetValue(chrID, out var container))
		{
            // The image must be recycled while the row still exists, before RemoveItem drops it.
            RecycleImageItem(container.transform);
            mWorkerItemUIMap.Remove(chrID);
			mWorkerInfoList.RemoveItem(container.transform);

			// If the removed worker was selected, selection moves to the new first row, or to -1
			// with cleared details when the list is empty.
			if (mCurChrID == chrID)
			{
				if (mWorkerInfoList.Count > 0)
				{
					mContainer[mWorkerInfoList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
					mContainer[mWorkerInfoList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
                }
				else
				{
					mCurChrID = -1;
					UpdateCurChrInfo();
                }
			}
        }
    }

	private void UpdateWorkerInfoItem(int chrID)
	{
		if (mCurChrID == chrID)
		{
			UpdateCurChrInfo();
        }
    }

	private void OnScheduleBtnClick()
	{
		var buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(mBuildingID);
		int chrCount = SingletonMonoBehaviour<StableModel>.Instance.GetChrCount();
		int manPower = SingletonMonoBehaviour<StableModel>.Instance.mUserData.ManPower;
		// Scheduling is refused once the stable's character count reaches hired manpower, for
		// example 5 characters with 5 manpower.
		if (chrCount >= manPower)
		{
			string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.StableLackManpower);
			EventDispatcher.Broadcast("Record.AddFloatText", text);
        }
		else
		{
			// MaxCount is 1, so only the first chosen ID is used; it opens the prepare panel for
			// that character.
			void OnSelectCallback(List<int> chrIDList)
			{
				int chrID = chrIDList[0];
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.StablePrepare, chrID);
			}

			var args = new SelectCharacterArgs()
			{
				SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonRank,
				Callback = OnSelectCallback,
				CanCancel = true,
				MaxCount = 1,
				ForbidLeader = true,
			};
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
		}
	}

	private void UpdateCurChrInfo()
	{
		var workDataRoot = mContainer["WorkDataRoot"];
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mCurChrID);
		var workData = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(mCurChrID);
		// Details show only when both the character and its work data resolve. Otherwise every
		// field is blanked, progress shows "0%" and both item lists are cleared.
		if (chr != null && workData != null)
		{
			workDataRoot["Chr"]["Text"].TextMeshProUGUI.text = chr.GetName();
            var areaInfo = SingletonMonoBehaviour<StableModel>.Instance.GetAreaInfo(workData.AreaID);
            workDataRoot["AreaText"].TextMeshProUGUI.text = areaInfo.GetName();
            string status = SingletonMonoBehaviour<StableModel>.Instance.GetDispatchName(chr.ID);
            workDataRoot["Status"]["Text"].TextMeshProUGUI.text = status;
            workDataRoot["Wallet"]["Text"].TextMeshProUGUI.SetText("{0}", workData.Wallet);
            UpdateFoodList(workData);
            UpdateBackpackList(workData);
            UpdateProgress(workDataRoot, workData);
		}
		else
		{
            workDataRoot["Chr"]["Text"].TextMeshProUGUI.text = string.Empty;
            workDataRoot["Status"]["Text"].TextMeshProUGUI.text = string.Empty;
			workDataRoot["AreaText"].TextMeshProUGUI.text = string.Empty;
            workDataRoot["Status"]["Text"].TextMeshProUGUI.text = string.Empty;
			workDataRoot["Wallet"]["Text"].TextMeshProUGUI.text = string.Empty;
			workDataRoot["Progress"]["Text"].TextMeshProUGUI.text = "0%";
			UpdateFoodList(null);
            UpdateBackpackList(null);
		}
    }

	private void UpdateProgress(TransformContainer workUI, StableWorkData workData)
	{
		float percent;
		// In Head status, progress is measured against the area's HeadProgress; in any other
		// status, against the global TravelProgress.
		if (workData.Status == StableTravelStatus.Head)
		{
			var areaInfo = SingletonMonoBehaviour<StableModel>.Instance.GetAreaInfo(workData.AreaID);
			percent = (workData.Progress / areaInfo.HeadProgress) * 100f;
		}
		else
		{
			percent = (workData.Progress / SingletonMonoBehaviour<StableModel>.Instance.mGameData.TravelProgress) * 100f;
		}
		// The cast truncates, so 75.9 shows as "75%".
		int result = (int)percent;
		workUI["Progress"]["Text"].TextMeshProUGUI.SetText("{0}%", result);
	}

	/// <summary>
	/// Progress is redrawn every frame while the panel is open and a worker is selected; the other
	/// fields change only through events.
	/// </summary>
	private void Update()
	{
		if (!isOpen)
		{
			return;
		}

		// With no selection there is nothing to draw.
		if (mCurChrID == -1)
        {
			return;
        }

		var workDataRoot = mContainer["WorkDataRoot"];
		var workData = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(mCurChrID);
		if (workData != null)
		{
            UpdateProgress(workDataRoot, workData);
		}
	}

	private void UpdateFoodList(StableWorkData workData)
	{
		if (workData == null)
		{
            mFoodItemList.Clear();
            return;
        }

        // i counts only rows actually filled. Unknown item IDs are skipped without using up a row,
        // so rows stay contiguous.
        int i = 0;
		foreach (int id in workData.FoodList)
		{
			var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
            if (itemData == null)
            {
                continue;
            }

            TransformContainer container;
			if (mFoodItemList.Count > i)
			{
				container = mContainer[mFoodItemList.GetItem(i)];
            }
			else
			{
				container = mContainer[mFoodItemList.InstantiateItem()];
            }

			container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}×{1}", itemData.GetName(), itemData.Amount.ToString());

            i++;
        }
        // Rows from index i onward are handed to TrimItem after the loop.
        mFoodItemList.TrimItem(i);
    }

	private void UpdateBackpackList(StableWorkData workData)
	{
		if (workData == null)
		{
            mBackpackItemList.Clear();
            return;
        }

		// Unlike the food list, every backpack ID gets a row; there is no skip for a missing item.
		for (int i = 0; i < workData.Backpack.Count; ++i)
		{
			var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(workData.Backpack[i]);
            TransformContainer container;
            if (mBackpackItemList.Count > i)
            {
                container = mContainer[mBackpackItemList.GetItem(i)];
            }
            else
            {
                container = mContainer[mBackpackItemList.InstantiateItem()];
            }

			container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}×{1}", itemData.GetName(), itemData.Amount.ToString());
        }
		// Extra rows from a longer earlier backpack are removed from the end.
		int res = mBackpackItemList.Count - workData.Backpack.Count;
		for (int i = 0; i < res; ++i)
		{
			mBackpackItemList.RemoveItem(mBackpackItemList.Count - 1);
        }
    }

	private void OnMoneyBtn()
	{
		void Callback(int amount)
		{
			// Stores the amount and redraws it with N0 digit grouping.
			SingletonMonoBehaviour<StableModel>.Instance.mUserData.mPrepareWallet = amount;
			MoneyText.text = Singleton<LocalizationManager>.Instance.Format("{0:N0}", SingletonMonoBehaviour<StableModel>.Instance.mUserData.mPrepareWallet);
        }

		var args = PanelInputAmount.GetArgs();
		// The input is seeded with the current value and limited to 0 through 100000.
		args.CurValue = SingletonMonoBehaviour<StableModel>.Instance.mUserData.mPrepareWallet;
		args.MinValue = 0;
		args.MaxValue = 100000;
		args.Title = Singleton<LocalizationManager>.Instance.GetText("1785");
		args.Callback = Callback;
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InputAmount);
	}

	private void ShowSettingInfo()
	{
		MoneyText.text = Singleton<LocalizationManager>.Instance.Format("{0:N0}", SingletonMonoBehaviour<StableModel>.Instance.mUserData.mPrepareWallet);
		// Both toggles are set silently, so the LowToggle listener does not write SetFood back
		// while the saved value is being displayed.
		if (SingletonMonoBehaviour<StableModel>.Instance.mUserData.SetFood == 0)
		{
			mContainer["LowToggle"].Toggle.SetIsOnWithoutNotify(true);
            mContainer["HighToggle"].Toggle.SetIsOnWithoutNotify(false);
        }
		else
		{
			mContainer["HighToggle"].Toggle.SetIsOnWithoutNotify(true);
			mContainer["LowToggle"].Toggle.SetIsOnWithoutNotify(false);
        }
    }

    /// <summary>
    /// nameof constants, each equal to its own identifier.
    /// </summary>
    public static class UIs
    {
		public const string PanelBuildingRoot = nameof(PanelBuildingRoot);
		public const string StableItemList = nameof(StableItemList);
		public const string MapNameText = nameof(MapNameText);
		public const string StatusRoot = nameof(StatusRoot);
		public const string Connected = nameof(Connected);
		public const string NotConnect = nameof(NotConnect);
		public const string WorkerInfoList = nameof(WorkerInfoList);
		public const string Name = nameof(Name);
		public const string Text = nameof(Text);
		public const string Status = nameof(Status);
		public const string FoodText = nameof(FoodText);
		public const string BackpackText = nameof(BackpackText);
		public const string ReturnBtn = nameof(ReturnBtn);
		public const string Area = nameof(Area);
		public const string AutoOffToggle = nameof(AutoOffToggle);
		public const string AutoOnToggle = nameof(AutoOnToggle);
		public const string AutoAreaItemList = nameof(AutoAreaItemList);
		public const string AutoAreaText = nameof(AutoAreaText);
		public const string AutoFoodText = nameof(AutoFoodText);
		public const string AutoFoodDownBtn = nameof(AutoFoodDownBtn);
		public const string AutoFoodUPBtn = nameof(AutoFoodUPBtn);
		public const string WalletText = nameof(WalletText);
		public const string WalletInputField = nameof(WalletInputField);
		public const string ChangeWalletBtn = nameof(ChangeWalletBtn);
		public const string ConfirmWalletBtn = nameof(ConfirmWalletBtn);
		public const string WorkDataRoot = nameof(WorkDataRoot);
		public const string Chr = nameof(Chr);
		public const string Wallet = nameof(Wallet);
		public const string FoodItemList = nameof(FoodItemList);
		public const string Backpack = nameof(Backpack);
		public const string BackpackItemList = nameof(BackpackItemList);
		public const string NameText = nameof(NameText);
		public const string AmountText = nameof(AmountText);
	}
}

/*
 * Runs the mine building: it loads and saves StopeUserData, advances prospecting and mining on
 * each game update, refills depleted ores on a random day countdown, and assigns characters to
 * areas and jobs. Each area's WorkerMap maps a character to an ore ID or ProspectID, while
 * StopeData.WorkerAreaMap maps the character to the area; the scheduling calls keep both in step.
 * Game data has to be loaded before user data, since new saves clone InitData and area repair
 * reads AreaInfoMap. Prospecting turns reserve into stock, mining turns stock into vault items,
 * and miners fall back to prospecting when an ore's stock runs out.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using UnityEngine;

public class StopeModel : ModelBase<StopeModel>, IBuildingModel, IModel
{
	/// <summary>
	/// Registers with the building model under the Stope type and subscribes to updates and day
	/// changes; both handlers dereference mUserData.
	/// </summary>
	void IModel.InitModel(ILogService logService)
	{
		this.mLogService = logService;
		this.mName = "Stope";
		SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.Stope, SingletonMonoBehaviour<StopeModel>.Instance);
		EventDispatcher.AddListener("GameUpdate", new Action(this.GameUpdate));
		EventDispatcher.AddListener<int>("Time.OnDayChanged", new Action<int>(this.OnDayChanged));
	}

	/// <summary>
	/// A null path starts a fresh save, and a path whose load returns null does too. Fresh saves
	/// deep-clone InitData and enable every operation index, e.g. three operations give
	/// AutoOperationList 0, 1, 2.
	/// </summary>
	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		if (path != null)
		{
			this.mUserData = Singleton<DataManager>.Instance.Load<StopeUserData>(this.mName, DataType.User, path, 0UL, false);
			if (this.mUserData == null)
			{
				this.mUserData = new StopeUserData
				{
					Data = this.mGameData.InitData.CloneObject(true),
					AutoSchedule = true,
					AutoOperationList = new List<int>(),
					StopeAreaDataMap = new Dictionary<string, StopeAreaData>(),
					mChrScheduleAreaMap = new Dictionary<int, string>()
				};
				int i = 0;
				while (i < this.mGameData.OperationList.Length)
				{
					this.mUserData.AutoOperationList.Add(i);
					i++;
				}
			}
			else if (this.mUserData.StopeDataMap != null)
			{
				// Saves that still carry the obsolete StopeDataMap take the entry under key 2 as
				// Data, then clear the map so this conversion happens once.
				this.mUserData.Data = this.mUserData.StopeDataMap[2].CloneObject(true);
				this.mUserData.StopeDataMap = null;
			}
		}
		else
		{
			this.mUserData = new StopeUserData
			{
				Data = this.mGameData.InitData.CloneObject(true),
				AutoSchedule = true,
				AutoOperationList = new List<int>(),
				StopeAreaDataMap = new Dictionary<string, StopeAreaData>(),
				mChrScheduleAreaMap = new Dictionary<int, string>()
			};
			for (int j = 0; j < this.mGameData.OperationList.Length; j++)
			{
				this.mUserData.AutoOperationList.Add(j);
			}
		}
		// Reconciles each saved area with its static info: adds ores listed in OreMap at their
		// configured reserve, drops ores no longer listed, and finally removes areas without info.
		List<string> areaList;
		using (ListPool<string>.Block(out areaList))
		{
			foreach (KeyValuePair<string, StopeAreaData> keyValuePair in this.mUserData.StopeAreaDataMap)
			{
				StopeAreaInfo areaInfo = this.GetAreaInfo(keyValuePair.Key);
				StopeAreaData value = keyValuePair.Value;
				// Areas are queued and removed after the loop because the dictionary cannot change
				// while it is being enumerated.
				if (areaInfo == null)
				{
					areaList.Add(keyValuePair.Key);
					continue;
				}
				foreach (KeyValuePair<string, int> keyValuePair2 in areaInfo.OreMap)
				{
					if (!value.ProductMap.ContainsKey(keyValuePair2.Key))
					{
						value.ProductMap.Add(keyValuePair2.Key, new StopeProductData
						{
							ItemID = keyValuePair2.Key,
							Reserve = keyValuePair2.Value
						});
					}
				}
				List<string> removeList;
				using (ListPool<string>.Block(out removeList))
				{
					foreach (KeyValuePair<string, StopeProductData> keyValuePair3 in value.ProductMap)
					{
						if (!areaInfo.OreMap.ContainsKey(keyValuePair3.Key))
						{
							removeList.Add(keyValuePair3.Key);
						}
					}
					foreach (string key in removeList)
					{
						value.ProductMap.Remove(key);
					}
				}
				// Valid areas are queued too; the ContainsKey check below keeps them.
				areaList.Add(keyValuePair.Key);
			}
			foreach (string key2 in areaList)
			{
				if (!this.mGameData.AreaInfoMap.ContainsKey(key2))
				{
					this.mUserData.StopeAreaDataMap.Remove(key2);
				}
			}
		}
	}

	void IModel.UnloadUserData()
	{
		this.mUserData = null;
	}

	/// <summary>
	/// Drops WorkerAreaMap entries whose area is no longer configured or whose character no longer
	/// exists; area WorkerMaps are pruned separately by GetWorkerListMap.
	/// </summary>
	void IModel.AfterLoadUserData()
	{
		List<int> list;
		using (ListPool<int>.Block(out list))
		{
			foreach (KeyValuePair<int, string> keyValuePair in this.mUserData.Data.WorkerAreaMap)
			{
				if (!this.mGameData.AreaInfoMap.ContainsKey(keyValuePair.Value))
				{
					list.Add(keyValuePair.Key);
				}
				else if (!SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(keyValuePair.Key))
				{
					list.Add(keyValuePair.Key);
				}
			}
			foreach (int key in list)
			{
				this.mUserData.Data.WorkerAreaMap.Remove(key);
			}
		}
	}

	/// <summary>
	/// On failure only an error is logged; nothing is thrown.
	/// </summary>
	void IModel.LoadGameData()
	{
		if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<StopeGameData>(GameDataType.Stope, out this.mGameData))
		{
			this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
		}
	}

	void IModel.LoadInfo()
	{
	}

	void IModel.AfterLoadGameData()
	{
	}

	void IModel.SaveGame(string path)
	{
		Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path, 0UL, false);
	}

	public StopeData GetStopeData()
	{
		return this.mUserData.Data;
	}

	/// <summary>
	/// For each area: groups workers by job, advances prospecting when anyone prospects, advances
	/// mining for each ore with workers, then gives every Mine-dispatched worker knowledge
	/// experience from game time and advances its WorkData.Progress with real delta time.
	/// </summary>
	private void GameUpdate()
	{
		StopeData data = this.mUserData.Data;
		foreach (KeyValuePair<string, StopeAreaData> keyValuePair in this.mUserData.StopeAreaDataMap)
		{
			StopeAreaData value = keyValuePair.Value;
			// The returned map is one shared buffer rebuilt for every area, so its lists are valid
			// only until the next call.
			Dictionary<string, List<int>> workerListMap = this.GetWorkerListMap(value);
			List<int> list;
			if (workerListMap.TryGetValue(StopeModel.ProspectID, out list))
			{
				this.UpdateProspectProgress(data, value, list);
			}
			foreach (KeyValuePair<string, StopeProductData> keyValuePair2 in value.ProductMap)
			{
				// Lookup by ItemID, which matches the job string stored in WorkerMap for that ore.
				if (workerListMap.TryGetValue(keyValuePair2.Value.ItemID, out list))
				{
					this.UpdateMiningProgress(data, value, keyValuePair2.Value, list);
				}
			}
			foreach (KeyValuePair<int, string> keyValuePair3 in value.WorkerMap)
			{
				WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(keyValuePair3.Key);
				if (workData != null && workData.Dispatch == DispatchType.Mine)
				{
					Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(keyValuePair3.Key);
					chrByID.UpdateSchoolKnowledgeExpByWork(DispatchType.Mine, SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime, 1f, 0f);
					workData.Progress += SingletonMonoBehaviour<TimeModel>.Instance.DeltaTime;
					// Progress wraps to 0 instead of subtracting 1, so any overshoot is discarded.
					if (workData.Progress >= 1f)
					{
						workData.Progress = 0f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts EarthquakeTime down by the elapsed days; at zero or below it resets to 10 to 20 days,
	/// since the integer Range upper bound is exclusive, and each ore with no reserve and no stock
	/// gets back a share of its configured reserve.
	/// </summary>
	private void OnDayChanged(int elapsedDays)
	{
		this.mUserData.EarthquakeTime -= elapsedDays;
		if (this.mUserData.EarthquakeTime <= 0)
		{
			this.mUserData.EarthquakeTime = UnityEngine.Random.Range(10, 21);
			bool flag = false;
			foreach (KeyValuePair<string, StopeAreaData> keyValuePair in this.mUserData.StopeAreaDataMap)
			{
				StopeAreaData value = keyValuePair.Value;
				StopeAreaInfo areaInfo = this.GetAreaInfo(value.ID);
				using (Dictionary<string, StopeProductData>.Enumerator enumerator2 = value.ProductMap.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						KeyValuePair<string, StopeProductData> keyValuePair2 = enumerator2.Current;
						StopeProductData value2 = keyValuePair2.Value;
						int num;
						// Only ores still listed for the area qualify. The roll splits as below
						// 0.5 gives 10%, below 0.85 gives 15%, else 20%; e.g. configured reserve
						// 25 at 15% gives CeilToInt(3.75) = 4.
						if (areaInfo.OreMap.TryGetValue(value2.ItemID, out num) && value2.Reserve == 0 && value2.Stock == 0)
						{
							flag = true;
							float num2;
							float value3 = UnityEngine.Random.value;
							if (value3 < 0.5f)
							{
								num2 = 0.1f;
							}
							else if (value3 < 0.85f)
							{
								num2 = 0.15f;
							}
							else
							{
								num2 = 0.2f;
							}
							value2.Reserve += Mathf.CeilToInt((float)num * num2);
						}
					}
				}
			}
			// One record covers the whole refill, however many ores were refilled.
			if (flag)
			{
				string text = Singleton<LocalizationManager>.Instance.GetText("881");
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
				SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
			}
		}
	}

	/// <summary>
	/// Adds the prospectors' workload times game delta time to ProspectProgress; each whole
	/// ProspectThreshold crossed uncovers one unit from a random ore with reserve left. E.g.
	/// threshold 100 and progress 250 give 2 finds and leave 50.
	/// </summary>
	private void UpdateProspectProgress(StopeData stopeData, StopeAreaData areaData, List<int> workerList)
	{
		areaData.ProspectProgress += this.GetWorkLoadPerMin(workerList) * SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
		if (areaData.ProspectProgress >= (float)this.mGameData.ProspectThreshold)
		{
			// The int cast applies to the progress before dividing, so this counts whole
			// thresholds; the modulo keeps the remainder.
			int num = (int)areaData.ProspectProgress / this.mGameData.ProspectThreshold;
			areaData.ProspectProgress %= (float)this.mGameData.ProspectThreshold;
			StopeAreaInfo areaInfo = this.GetAreaInfo(areaData.ID);
			// Per-find chance of also putting a random special ore into the vault.
			float value = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("stope_specialoreprospectlevel");
			if (num > 0)
			{
				List<StopeProductData> productList;
				using (ListPool<StopeProductData>.Block(out productList))
				{
					int num2 = 0;
					areaData.GetAvailableProducts(productList);
					// The shuffled list is walked in order, and num2 advances only when the
					// current ore's reserve reaches zero, so several finds in one step can land on
					// the same ore.
					productList.RandomSort<StopeProductData>();
					for (int i = 0; i < num; i++)
					{
						// Once every available ore is used up, the remaining finds of this step
						// are dropped; their progress has already been removed.
						if (productList.Count <= num2)
						{
							break;
						}
						StopeProductData stopeProductData = productList[num2];
						stopeProductData.Stock++;
						// Chance of a bonus stock unit; reserve still drops by only one.
						float value2 = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("stope_oreprospectlevel");
						if (UnityEngine.Random.value < value2)
						{
							stopeProductData.Stock++;
						}
						stopeProductData.Reserve--;
						ItemInfo itemInfo;
						if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(stopeProductData.ItemID, out itemInfo))
						{
							string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StopeProspectOnce, areaInfo.GetName(), itemInfo.GetText("Name"));
							SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(stopeData.ID, content);
							EventDispatcher.Broadcast<string, string, int>("Stope.UpdateDiscoveredOreInfo", areaData.ID, stopeProductData.ItemID, stopeProductData.Stock);
						}
						// The special ore's message names both the prospected ore and the special
						// ore.
						if (UnityEngine.Random.value < value)
						{
							string itemID = this.mGameData.SpecialMineTable[UnityEngine.Random.Range(0, this.mGameData.SpecialMineTable.Length)];
							ItemInfo itemInfo2;
							if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out itemInfo2))
							{
								SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemID, 1, 0, MsgShowType.None);
								string content2 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StopeSpecialOre, areaInfo.GetName(), itemInfo.GetText("Name"), itemInfo2.GetText("Name"));
								SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(stopeData.ID, content2);
							}
						}
						if (stopeProductData.Reserve == 0)
						{
							num2++;
						}
					}
				}
			}
			// Broadcast whenever a threshold was crossed, even when no ore had reserve left.
			EventDispatcher.Broadcast<int, string>("Stope.UpdateReserve", stopeData.ID, areaData.ID);
			EventDispatcher.Broadcast<string>("Stope.UpdateAreaItem", areaData.ID);
		}
	}

	/// <summary>
	/// Skips ores with no stock or no ThresholdMap entry; otherwise workload accumulates in
	/// product.Progress and each whole threshold crossed moves one stock unit into the vault, with
	/// a CoalProbability chance of an extra coal item.
	/// </summary>
	private void UpdateMiningProgress(StopeData stopeData, StopeAreaData areaData, StopeProductData product, List<int> workerList)
	{
		if (product.Stock == 0)
		{
			return;
		}
		int num;
		if (!this.mGameData.ThresholdMap.TryGetValue(product.ItemID, out num))
		{
			return;
		}
		product.Progress += this.GetWorkLoadPerMin(workerList) * SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
		if (product.Progress >= (float)num)
		{
			// E.g. threshold 30 and progress 95 give 3 units and leave 5 progress.
			int num2 = (int)product.Progress / num;
			product.Progress %= (float)num;
			StopeAreaInfo areaInfo = this.GetAreaInfo(areaData.ID);
			for (int i = 0; i < num2; i++)
			{
				// Stock drops before the item lookup, so a unit is consumed even when no item info
				// is found.
				product.Stock--;
				ItemInfo itemInfo;
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(product.ItemID, out itemInfo))
				{
					SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, product.ItemID, 1, 0, MsgShowType.None);
					string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StopeGetOnce, areaInfo.GetName(), itemInfo.GetText("Name"));
					SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(stopeData.ID, content);
					if (UnityEngine.Random.value < this.mGameData.CoalProbability)
					{
						SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, this.mGameData.CoalInfoID, 1, 0, MsgShowType.None);
						content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StopeGetCoal, areaInfo.GetName(), itemInfo.GetText("Name"));
						SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(stopeData.ID, content);
					}
				}
				// When stock runs out, every miner on this ore is switched to prospecting,
				// leftover progress is cleared and the rest of this step's units are forfeited.
				if (product.Stock == 0)
				{
					foreach (int num3 in workerList)
					{
						areaData.WorkerMap[num3] = StopeModel.ProspectID;
						EventDispatcher.Broadcast<int, int>("Stope.UpdateWorkerInfo", stopeData.ID, num3);
						EventDispatcher.Broadcast<int>("Character.UpdateDispatch", num3);
					}
					product.Progress = 0f;
					break;
				}
			}
			EventDispatcher.Broadcast<string, string, int>("Stope.UpdateDiscoveredOreInfo", areaData.ID, product.ItemID, product.Stock);
		}
	}

	/// <summary>
	/// Records the job in the area's WorkerMap and the area in WorkerAreaMap before telling
	/// CharacterModel; returns false when there is no StopeData or the area has not been added.
	/// </summary>
	public bool ScheduleChr(int buildingID, int chrID, string areaID, string jobID)
	{
		StopeData stopeData = this.GetStopeData();
		bool result = false;
		if (stopeData != null)
		{
			StopeAreaData areaData = this.GetAreaData(areaID);
			if (areaData != null)
			{
				areaData.WorkerMap[chrID] = jobID;
				stopeData.WorkerAreaMap[chrID] = areaID;
				SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.Mine, buildingID);
				result = true;
				EventDispatcher.Broadcast<int>("Stope.InitWorkerItem", chrID);
				EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
			}
		}
		return result;
	}

	/// <summary>
	/// Overload for the single stored building ID; it broadcasts the building refresh again after
	/// the inner call.
	/// </summary>
	public void UnScheduleChr(int chrID)
	{
		this.UnScheduleChr(this.mUserData.Data.ID, chrID);
		EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", this.mUserData.Data.ID);
	}

	/// <summary>
	/// The WorkerAreaMap entry is removed even when its area no longer exists, but CharacterModel
	/// is told only when the area was found.
	/// </summary>
	public void UnScheduleChr(int buildingID, int chrID)
	{
		StopeData stopeData = this.GetStopeData();
		if (stopeData != null)
		{
			string areaID;
			if (stopeData.WorkerAreaMap.TryGetValue(chrID, out areaID))
			{
				StopeAreaData areaData = this.GetAreaData(areaID);
				if (areaData != null)
				{
					areaData.WorkerMap.Remove(chrID);
					SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
					EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
					EventDispatcher.Broadcast<int, int>("Stope.RemoveWorkerItem", buildingID, chrID);
				}
				stopeData.WorkerAreaMap.Remove(chrID);
			}
		}
	}

	/// <summary>
	/// Same clean-up as UnScheduleChr, but only when the area still lists the character; it also
	/// forgets the character's preferred schedule area in every case.
	/// </summary>
	void IBuildingModel.OnDiscipleQuitSchool(int chrID)
	{
		StopeData data = this.mUserData.Data;
		string chrArea = data.GetChrArea(chrID);
		if (!string.IsNullOrEmpty(chrArea))
		{
			StopeAreaData areaData = this.GetAreaData(chrArea);
			if (areaData != null && areaData.WorkerMap.ContainsKey(chrID))
			{
				areaData.WorkerMap.Remove(chrID);
				data.WorkerAreaMap.Remove(chrID);
				SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
				EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", data.ID);
				EventDispatcher.Broadcast<int, int>("Stope.RemoveWorkerItem", data.ID, chrID);
			}
		}
		this.mUserData.mChrScheduleAreaMap.Remove(chrID);
	}

	/// <summary>
	/// Only one building ID is stored, so a later call replaces it.
	/// </summary>
	public void AddBuilding(int buildingID)
	{
		this.mUserData.Data.ID = buildingID;
	}

	/// <summary>
	/// Creates or replaces the area with every configured ore at full reserve and no workers;
	/// replacing drops any existing workers and progress.
	/// </summary>
	public void AddArea(string regionID, string areaID)
	{
		StopeAreaData stopeAreaData = new StopeAreaData
		{
			ID = areaID,
			ProductMap = new Dictionary<string, StopeProductData>(),
			WorkerMap = new Dictionary<int, string>()
		};
		StopeAreaInfo areaInfo = this.GetAreaInfo(areaID);
		foreach (KeyValuePair<string, int> keyValuePair in areaInfo.OreMap)
		{
			stopeAreaData.ProductMap.Add(keyValuePair.Key, new StopeProductData
			{
				ItemID = keyValuePair.Key,
				Reserve = keyValuePair.Value
			});
		}
		this.mUserData.StopeAreaDataMap[areaID] = stopeAreaData;
	}

	public void OnBuildingDestroyed(int buildingID)
	{
		EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
	}

	/// <summary>
	/// Counts every character with an area; buildingID plays no part.
	/// </summary>
	int IBuildingModel.GetChrCount(int buildingID)
	{
		StopeData stopeData = this.GetStopeData();
		return stopeData.WorkerAreaMap.Count;
	}

	public StopeAreaInfo GetAreaInfo(string areaID)
	{
		StopeAreaInfo result;
		this.mGameData.AreaInfoMap.TryGetValue(areaID, out result);
		return result;
	}

	/// <summary>
	/// A null or empty ID, or an area not yet added, gives null.
	/// </summary>
	public StopeAreaData GetAreaData(string areaID)
	{
		if (!string.IsNullOrEmpty(areaID))
		{
			StopeAreaData result;
			this.mUserData.StopeAreaDataMap.TryGetValue(areaID, out result);
			return result;
		}
		return null;
	}

	public bool IsAreaDataExsist(string areaID)
	{
		return !string.IsNullOrEmpty(areaID) && this.mUserData.StopeAreaDataMap.ContainsKey(areaID);
	}

	public Dictionary<string, StopeAreaData> GetAllAreaMap()
	{
		return this.mUserData.StopeAreaDataMap;
	}

	/// <summary>
	/// Sums the mine work speed of listed characters still dispatched to Mine, then scales by the
	/// stope_workspeed technology value; e.g. speeds 2 and 3 with value 1.5 give 7.5.
	/// </summary>
	public float GetWorkLoadPerMin(List<int> chrList)
	{
		float num = 0f;
		foreach (int chrID in chrList)
		{
			WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
			if (workData.Dispatch == DispatchType.Mine)
			{
				Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
				num += chrByID.GetWorkSpeed(DispatchType.Mine);
			}
		}
		num *= SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("stope_workspeed");
		return num;
	}

	/// <summary>
	/// Units per minute for one job: workload divided by the ore's threshold, falling back to
	/// ProspectThreshold for ProspectID or unlisted items; e.g. workload 7.5 against threshold 30
	/// gives 0.25.
	/// </summary>
	public float GetGainPerMin(string itemID, List<int> workerList)
	{
		int num = this.mGameData.ProspectThreshold;
		int threshold;
		if (this.mGameData.ThresholdMap.TryGetValue(itemID, out threshold))
		{
			num = threshold;
		}
		float workLoadPerMin = this.GetWorkLoadPerMin(workerList);
		return workLoadPerMin / (float)num;
	}

	/// <summary>
	/// Label is the prospect status, the mining status with the ore name, or the generic dispatch
	/// name when the character is not mining, has no area, or the item is unknown.
	/// </summary>
	public string GetDispatchName(int buildingID, int chrID)
	{
		WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
		StopeData stopeData = this.GetStopeData();
		string result;
		if (workData.Dispatch == DispatchType.Mine)
		{
			string chrArea = stopeData.GetChrArea(chrID);
			StopeAreaData areaData = this.GetAreaData(chrArea);
			if (areaData != null)
			{
				string itemID;
				if (areaData.WorkerMap.TryGetValue(chrID, out itemID))
				{
					if (itemID.Equals(StopeModel.ProspectID))
					{
						result = Singleton<LocalizationManager>.Instance.GetText(ConstText.StopeProspectStatus);
					}
					else
					{
						ItemInfo itemInfo;
						if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out itemInfo))
						{
							string text = itemInfo.GetText("Name");
							result = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StopeMineStatus, new object[]
							{
								text
							});
						}
						else
						{
							result = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
						}
					}
				}
				else
				{
					// A Mine-dispatched character whose area has no job entry for it is
					// unscheduled as a side effect of reading its label.
					this.UnScheduleChr(chrID);
					result = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
				}
			}
			else
			{
				result = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
			}
		}
		else
		{
			result = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
		}
		return result;
	}

	/// <summary>
	/// Stores DefaultAreaID on first query, so a read can also change saved data.
	/// </summary>
	public string GetChrScheduleArea(int chrID)
	{
		string geozoneId;
		if (!this.mUserData.mChrScheduleAreaMap.TryGetValue(chrID, out geozoneId))
		{
			geozoneId = this.mGameData.DefaultAreaID;
			this.mUserData.mChrScheduleAreaMap[chrID] = geozoneId;
		}
		return geozoneId;
	}

	/// <summary>
	/// Ignored for unknown characters; otherwise records the area and dispatches the character
	/// again to its scheduled building.
	/// </summary>
	public void SetChrScheduleArea(int chrID, string areaID)
	{
		if (!SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(chrID))
		{
			return;
		}
		this.mUserData.mChrScheduleAreaMap[chrID] = areaID;
		WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
		SingletonMonoBehaviour<CharacterModel>.Instance.DispatchBuilding(chrID, workData.ScheduleBuildingID);
	}

	/// <summary>
	/// Groups the area's workers by job into one reused dictionary; lists are cleared rather than
	/// removed, so keys from earlier areas stay with empty lists. Workers whose character no longer
	/// exists are removed from WorkerMap after the loop.
	/// </summary>
	public Dictionary<string, List<int>> GetWorkerListMap(StopeAreaData areaData)
	{
		if (this.WorkerListMap == null)
		{
			this.WorkerListMap = new Dictionary<string, List<int>>();
		}
		else
		{
			foreach (KeyValuePair<string, List<int>> keyValuePair in this.WorkerListMap)
			{
				keyValuePair.Value.Clear();
			}
		}
		List<int> removeList;
		using (ListPool<int>.Block(out removeList))
		{
			foreach (KeyValuePair<int, string> keyValuePair2 in areaData.WorkerMap)
			{
				if (SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(keyValuePair2.Key) == null)
				{
					removeList.Add(keyValuePair2.Key);
				}
				else
				{
					List<int> list;
					if (!this.WorkerListMap.TryGetValue(keyValuePair2.Value, out list))
					{
						// New lists come from ListPool and stay in the map for reuse; they are not
						// returned to the pool.
						list = ListPool<int>.Get();
						this.WorkerListMap[keyValuePair2.Value] = list;
					}
					list.Add(keyValuePair2.Key);
				}
			}
			foreach (int key in removeList)
			{
				areaData.WorkerMap.Remove(key);
			}
		}
		return this.WorkerListMap;
	}

	public void SaveInfo()
	{
		SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Stope);
	}

	void IModel.SaveMod(ulong modID)
	{
	}

	int IModel.GetModFileCount(ModInfo modInfo)
	{
		return 0;
	}

	void IModel.LoadModGameData(ModInfo modInfo)
	{
	}

	private ILogService mLogService;

	public StopeUserData mUserData;

	public StopeGameData mGameData;

	/// <summary>
	/// Job key for prospecting; ore jobs use item IDs instead.
	/// </summary>
	public static string ProspectID = "Prospect";

	/// <summary>
	/// Scratch map rebuilt by GetWorkerListMap for each area.
	/// </summary>
	private Dictionary<string, List<int>> WorkerListMap;
}

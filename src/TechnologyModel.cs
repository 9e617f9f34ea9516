/*
 * Runs a research tree. It keeps two kinds of data: research definitions (TechResearchInfo in
 * mResearchInfoMap, plus value and flag definitions in mGameData) and per-save progress
 * (mUserData: status and progress per research, the current research and the assigned characters).
 * On each GameUpdate event, the current research gains progress from the summed work speed of its
 * assigned characters. When progress reaches the total, OnResearchFinish completes the research,
 * recomputes the affected values and flags, adds map flags and unlocks any locked research whose
 * preconditions are all completed. Other code reads the results through GetValue and GetFlag,
 * which use NumericDict and BoolDict as rebuilt by LoadAbilityFromTechProfile. LoadUserData needs
 * mGameData and the research definitions to be loaded first.
 */
using Custom;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using LitJson;

public class TechnologyModel : ModelBase<TechnologyModel>, IModel
{
	/// <summary>
	/// UserFilePath is used by LoadUserTechTree and SaveGame, but the research paths below are
	/// written out as literals in LoadResearchInfoByID, LoadAllInfoFromApplicationPath and
	/// SaveResearchInfo, so changing a constant here does not change those paths.
	/// </summary>
	public static class Consts
	{
		/// <summary>
		/// 用户数据文件名
		/// </summary>
		public const string UserFilePath = "Technology";
		/// <summary>
		/// UI刷新时间间隔
		/// </summary>
		public const float UIUpdateInterval = 1f;
		/// <summary>
		/// 科技树路径
		/// </summary>
		public const string TechTreePath = "Tech/TechTree/";
		/// <summary>
		/// 科技路径
		/// </summary>
		public const string ResearchPath = "Tech/Research/";
	}

	public static class UIElement
	{
		public const string TechList = "_TechList";
		public const string TechNameText = "_TechNameText";
		public const string DescText = "_DescText";
		public const string UnlockPanel = "_UnlockPanel";
		public const string CostText = "_CostText";
		public const string ProgressValue = "_ProgressValue";
		public const string StartResearchBtn = "_StartResearchBtn";
		public const string StartUnableBtn = "_StartUnableBtn";
		public const string OnDevelopingPanel = "_OnDevelopingPanel";
		public const string ProgressBar = "_ProgressBar";
		public const string ProgressText = "_ProgressText";
		public const string TotalProgressText = "_TotalProgressText";
		public const string ChrName = "_ChrName";
		public const string CancelBtn = "_CancelBtn";
		public const string CompletedPanel = "_CompletedPanel";
		public const string AddDescPanel = "_AddDescPanel";
		public const string AddDescText = "_AddDescText";
	}

	/// <summary>
	/// Per-save state. It is null after UnloadUserData, and most methods dereference it without a
	/// check, so user data must be loaded before they are called.
	/// </summary>
	public TechUserData mUserData;
	/// <summary>
	/// Holds the value and flag definitions and TreeInfo.ResearchInfoList, the ordered IDs that
	/// make up the tree.
	/// </summary>
	public TechGameData mGameData;

	/// <summary>
	/// Keyed by value item ID. Each entry pairs the definition's default with the ration and
	/// addition totals taken from the completed researches in its researchList.
	/// </summary>
	public Dictionary<string, TechUserNumeric> NumericDict = new Dictionary<string, TechUserNumeric>();
	/// <summary>
	/// Keyed by flag ID. completed is true when any research in researchList is Completed.
	/// </summary>
	public Dictionary<string, TechUserBool> BoolDict = new Dictionary<string, TechUserBool>();

	public List<string> mResultModules = new List<string>();
	/// <summary>
	/// Filled by SearchValues, and mResultFlags below by SearchFlags. Each search clears the
	/// earlier results first.
	/// </summary>
	public List<string> mResultValues = new List<string>();
	public List<string> mResultFlags = new List<string>();
	/// <summary>
	/// Replaced as a whole by LoadAllInfoFromApplicationPath, and also filled one entry at a time
	/// by GetResearchInfoById when a lookup misses.
	/// </summary>
	public Dictionary<string, TechResearchInfo> mResearchInfoMap = new Dictionary<string, TechResearchInfo>();//科技

	private bool mNeedSaveText;

	#region Init & LoadData
	void IModel.InitModel(ILogService logService)
	{
		mName = "Technology";
		// Research progress advances only through this subscription.
		EventDispatcher.AddListener("GameUpdate", GameUpdate);
	}

	void IModel.LoadGameData()
	{
		// A failure is only logged; LoadUserData and the editing methods still read mGameData
		// afterwards.
		if (!GlobalManager.Instance.TryGetGameData(GameDataType.Tech, out mGameData))
		{
			Debug.LogError(mName + "Model 游戏数据加载失败");
		}
	}
	void IModel.LoadInfo()
	{
		LoadAllInfoFromApplicationPath();
	}

	void IModel.AfterLoadGameData()
	{

	}

	/// <summary>
	/// Writes every research definition, with its language data under the same key, as one
	/// BuildPackData. This is the same shape that LoadAllInfoFromApplicationPath reads back into
	/// DataMap and TextMap.
	/// </summary>
	public override void PackGameData()
	{
		BuildPackData<TechResearchInfo> dataPack = new BuildPackData<TechResearchInfo>()
		{ DataMap = mResearchInfoMap, TextMap = new Dictionary<string, LanguageData>() };
		foreach (var item in mResearchInfoMap)
		{
			dataPack.TextMap.Add(item.Key, item.Value.GetLanguageData());
		}
		JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("Tech"), dataPack, true, false, null);
	}

	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		// The tree must be built first so that ResearchDataMap has an entry for every tree ID
		// before the ability tables are built from it.
		LoadUserTechTree(path);
		LoadAbilityFromTechProfile();
	}

	public void SaveInfo()
	{
		// Game data is written first, then each research definition to its own per-ID file.
		SaveModuleInfos();
		SaveResearchInfos();
		if (mNeedSaveText)
		{
			LocalizationManager.Instance.Save();
			mNeedSaveText = false;
		}
	}

	void IModel.UnloadUserData()
	{
		mUserData = null;
	}

	void IModel.AfterLoadUserData()
	{
		// Drops assigned characters that no longer exist or whose schedule is no longer
		// Technology, so GameUpdate and the finish step only see valid assignments.
		if (mUserData != null && mUserData.ResearchChrList != null)
		{
			// The loop runs backwards so that RemoveAt does not shift an unvisited entry into the
			// index just checked.
			for (int i = mUserData.ResearchChrList.Count - 1; i >= 0; i--)
			{
				int researchChrID = mUserData.ResearchChrList[i];
				WorkData chrWorkData = SchoolModel.Instance.GetWorkData(researchChrID);
				if (chrWorkData == null || chrWorkData.Schedule != DispatchType.Technology)
				{
					mUserData.ResearchChrList.RemoveAt(i);
				}
				else if (CharacterModel.Instance.GetChrByID(researchChrID) == null)
				{
					mUserData.ResearchChrList.RemoveAt(i);
				}
			}
		}
	}

	void IModel.SaveMod(ulong modID)
	{
		
	}

	int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
	{
		return 0;
	}

	void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
	{

	}

	#endregion

	/// <summary>
	/// Each tick adds speed times delta game time to the progress. For example, two characters with
	/// speeds 1.5 and 0.5 over a delta of 2 add (1.5 + 0.5) * 2 = 4.
	/// </summary>
	private void GameUpdate()
	{
		float updateTime = TimeModel.Instance.DeltaGameTime;
		// A null or empty CurResearchID gives null here, so nothing advances until a research is
		// set.
		TechResearchData researchData = GetResearchDataById(mUserData.CurResearchID);
		if (researchData == null)
		{
			return;
		}
		if (researchData.status == ResearchStatus.OnDeveloping)
		{
			float speed = 0;
			foreach (var chrID in mUserData.ResearchChrList)
			{
				var workData = SchoolModel.Instance.GetWorkData(chrID);
				// Only characters whose current Dispatch is Technology count, even when they are
				// still in ResearchChrList.
				if (workData != null && workData.Dispatch == DispatchType.Technology)
				{
					var chr = CharacterModel.Instance.GetChrByID(chrID);
					if (chr != null)
					{
						speed += chr.GetWorkSpeed(DispatchType.Technology);
						chr.UpdateSchoolKnowledgeExpByWork(DispatchType.Technology, TimeModel.Instance.DeltaGameTime);
					}
				}
			}
			researchData.Progress += speed * updateTime;

			var researchInfo = GetResearchInfoById(researchData.InfoID);
			// The shared fraction is shown on each working character; 40 of 100 gives 0.4. It is
			// written before the completion check, so on the finishing tick it can be above 1.
			foreach (var chrID in mUserData.ResearchChrList)
			{
				var workData = SchoolModel.Instance.GetWorkData(chrID);
				if (workData != null && workData.Dispatch == DispatchType.Technology)
				{
					workData.Progress = researchData.Progress / researchInfo.TotalProgress;
				}
			}

			if (researchData.Progress >= researchInfo.TotalProgress)
			{
				// The current ID is cleared before OnResearchFinish, which with showRecord true
				// also unschedules and clears every research character.
				mUserData.CurResearchID = null;
				OnResearchFinish(researchData, true);
				EventDispatcher.Broadcast("MainHall.UpdateCurResearch");
				EventDispatcher.Broadcast("Tech.UpdateAllResearch");
			}
		}
	}

	public List<int> GetResearchChrList()
	{
		return mUserData.ResearchChrList;
	}

	/// <summary>
	/// The building becomes the stored main hall. A character already in the list is not scheduled
	/// again, but the update events are broadcast either way.
	/// </summary>
	public void ScheduleChr(int buildingID, int chrID)
	{
		mUserData.MainHallID = buildingID;
		if (mUserData.ResearchChrList == null)
		{
			mUserData.ResearchChrList = new List<int>();
		}
		if (!mUserData.ResearchChrList.Contains(chrID))
		{
			mUserData.ResearchChrList.Add(chrID);
			CharacterModel.Instance.ScheduleChr(chrID, (int)DispatchType.Technology, buildingID);
		}
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
		EventDispatcher.Broadcast("MainHall.UpdateResearchChrList");
	}

	public void UnScheduleChr(int chrID)
	{
		// CharacterModel is told only when the character was actually in the list.
		if (mUserData.ResearchChrList.Remove(chrID))
		{
			CharacterModel.Instance.UnScheduleChr(chrID);
		}
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", mUserData.MainHallID);
		EventDispatcher.Broadcast("MainHall.UpdateResearchChrList");
	}

	public string GetDispatchName(int buildingID, int chrID)
	{
		string dispatchName;
		var workData = SchoolModel.Instance.GetWorkData(chrID);
		// GetWorkData must return non-null for this character, or the Dispatch read throws.
		dispatchName = CharacterModel.Instance.GetDispatchNameByType((int)workData.Dispatch);
		return dispatchName;
	}

	public string GetCurResearch()
	{
		return mUserData.CurResearchID;
	}

	public int GetResearchChrCount()
	{
		return mUserData.ResearchChrList.Count;
	}

	#region 修改效果
	/// <summary>
	/// Sets only the ID. GameUpdate advances this research only after StartResearch has set its
	/// status to OnDeveloping.
	/// </summary>
	public void SetCurResearch(string researchID)
	{
		mUserData.CurResearchID = researchID;
	}

	/// <summary>
	/// Joins the Desc text of every value effect, then every flag effect, with newlines and no
	/// trailing newline. Two values and one flag give "v1\nv2\nf1"; two values and no flags give
	/// "v1\nv2". Every effect's ItemId must have a ChildMap entry, or the indexer throws.
	/// </summary>
	public string GetDetailInfo(TechResearchInfo research)
	{
		var sb = Util.GetStringBuilder();
		LanguageData resData = research.GetLanguageData();
		for (int i = 0; i < research.ValueList.Count; i++)
		{
			sb.Append(resData.ChildMap[research.ValueList[i].ItemId].GetText("Desc"));
			if (i != research.ValueList.Count - 1 || research.FlagList.Count > 0)
			{
				sb.Append("\n");
			}
		}
		for (int i = 0; i < research.FlagList.Count; i++)
		{
			string text = resData.ChildMap[research.FlagList[i].ItemId].GetText("Desc");
			if (text.Contains("[RECIPE]"))
			{
				// The [RECIPE] placeholder is replaced with the text for recipes this research
				// unlocks.
				text = text.Replace("[RECIPE]", RecipeModel.Instance.GetUnlockRecipeText(research.ID));
			}
			sb.Append(text);
			if (i != research.FlagList.Count - 1)
			{
				sb.Append("\n");
			}
		}
		string value = sb.ToString();
		// The builder goes back to the pool after ToString, so it must not be used after this
		// line.
		Util.RecycleStringBuiler(sb);
		return value;
	}

	//-----------------值-----------------------
	public void SearchValues(string itemName)
	{
		mResultValues.Clear();
		// Only the query is lowercased, not the keys. For example, "Speed" becomes "speed", which
		// matches "move_speed" but not "MoveSpeed".
		string searchName = itemName.ToLowerInvariant();
		foreach (var pair in mGameData.ValueMap)
		{
			if (pair.Key.Contains(searchName))
			{
				mResultValues.Add(pair.Key);
			}
		}
	}

	public void SearchFlags(string itemName)
	{
		mResultFlags.Clear();
		string searchName = itemName.ToLowerInvariant();
		foreach (var pair in mGameData.FlagMap)
		{
			if (pair.Key.Contains(searchName))
			{
				mResultFlags.Add(pair.Key);
			}
		}
	}

	public void ClearCurModuleValue()
	{
		mGameData.ValueMap.Clear();
	}

	public void ClearCurModuleFlag()
	{
		mGameData.FlagMap.Clear();
	}

	public TechValueItem GetValueInfo(string valueID)
	{
		mGameData.ValueMap.TryGetValue(valueID, out TechValueItem value);
		return value;
	}

	public void AddNewValue(string ID)
	{
		TechValueItem value = new TechValueItem();
		value.ID = ID;
		// Dictionary.Add throws on an ID that already exists; AddNewFlag below behaves the same
		// way.
		mGameData.ValueMap.Add(ID, value);
	}

	public void RemoveValue(string item)
	{
		mGameData.ValueMap.Remove(item);
	}

	//-------------流程-----------------
	public TechFlagItem GetFlagInfo(string valueID)
	{
		mGameData.FlagMap.TryGetValue(valueID, out TechFlagItem flag);
		return flag;
	}

	public void AddNewFlag(string ID)
	{
		TechFlagItem flag = new TechFlagItem();
		flag.ID = ID;
		mGameData.FlagMap.Add(ID, flag);
	}

	public void RemoveFlag(string item)
	{
		mGameData.FlagMap.Remove(item);
	}

	public bool ValidModuleAndValue(string valueId)
	{
		// Checks only that the key exists in ValueMap.
		return mGameData.ValueMap.ContainsKey(valueId);
	}

	public bool ValidModuleAndFlag(string flagId)
	{
		return mGameData.FlagMap.ContainsKey(flagId);
	}

	public void SaveModuleInfos()
	{
		GlobalManager.Instance.SaveGameData(GameDataType.Tech);
		return;
	}
	#endregion


	#region 功能

	/// <summary>
	/// Rebuilds both tables from scratch. It first creates one zeroed entry for each defined value
	/// and flag, then attaches each research's data to every item its definition lists.
	/// </summary>
	private void LoadAbilityFromTechProfile()
	{
		NumericDict.Clear();
		BoolDict.Clear();
		foreach (var valuePair in mGameData.ValueMap)
		{
			NumericDict[valuePair.Value.ID] = new TechUserNumeric()
			{
				valueId = valuePair.Value.ID,
				ration = 0,
				addition = 0,
				defaultValue = valuePair.Value.defaultValue,
				researchList = new List<TechResearchData>(),
			};
		}
		foreach (var flagPair in mGameData.FlagMap)
		{
			BoolDict[flagPair.Value.ID] = new TechUserBool()
			{
				valueId = flagPair.Value.ID,
				completed = false,
				defaultValue = flagPair.Value.defaultValue,
				researchList = new List<TechResearchData>(),
			};
		}
		foreach (var researchDataPair in mUserData.ResearchDataMap)
		{
			var researchData = researchDataPair.Value;
			var researchInfo = GetResearchInfoById(researchData.InfoID);
			if (researchInfo != null)
			{
				foreach (var item in researchInfo.ValueList)
				{
					if (NumericDict.ContainsKey(item.ItemId))
					{
						NumericDict[item.ItemId].researchList.Add(researchData);
					}
					else
					{
						if (mGameData.ValueMap.TryGetValue(item.ItemId, out TechValueItem valueInfo))
						{
							NumericDict[item.ItemId] = new TechUserNumeric()
							{
								valueId = item.ItemId,
								ration = 0,
								addition = 0,
								defaultValue = valueInfo.defaultValue,
								researchList = new List<TechResearchData>() { researchData },
							};
						}
					}
				}
				foreach (var item in researchInfo.FlagList)
				{
					if (BoolDict.ContainsKey(item.ItemId))
					{
						BoolDict[item.ItemId].researchList.Add(researchData);
					}
					else
					{
						if (mGameData.FlagMap.TryGetValue(item.ItemId, out TechFlagItem flagInfo))
						{
							BoolDict[item.ItemId] = new TechUserBool()
							{
								valueId = flagInfo.ID,
								completed = false,
								defaultValue = flagInfo.defaultValue,
								researchList = new List<TechResearchData>() { researchData },
							};
						}
					}
				}
				// Map flags live in MapModel, so each loaded completed research adds its map flags
				// again.
				if (researchData.status == ResearchStatus.Completed && researchInfo.MapFlagList != null)
				{
					foreach (var flagId in researchInfo.MapFlagList)
					{
						MapModel.Instance.AddFlag(flagId);
					}
				}
			}
		}
		// Totals are computed only after every research list is attached, so each item sees all
		// its researches.
		RefreshAllAbility();
	}

	public void RefreshAllAbility()
	{
		RefreshAllValue();
		RefreshAllFlag();
	}

	private void RefreshAllValue()
	{
		foreach (var valuePair in NumericDict)
		{
			TechUserNumeric valueItem = valuePair.Value;
			valueItem.ration = 0;
			valueItem.addition = 0;
			// Each item is reset to zero and then rebuilt; GetRationAndAddition gets the two
			// totals by ref so each completed research can update them in place.
			foreach (var research in valueItem.researchList)
			{
				if (research.status == ResearchStatus.Completed)
				{
					research.GetRationAndAddition(valueItem.valueId, ref valueItem.ration, ref valueItem.addition);
				}
			}
		}
	}

	private void RefreshValue(string moduleId, string itemId)
	{
		// Recomputes one item in the same way as RefreshAllValue; IDs missing from NumericDict are
		// ignored.
		if (NumericDict.ContainsKey(itemId))
		{
			TechUserNumeric valueItem = NumericDict[itemId];
			valueItem.ration = 0;
			valueItem.addition = 0;
			foreach (var research in valueItem.researchList)
			{
				if (research.status == ResearchStatus.Completed)
				{
					research.GetRationAndAddition(valueItem.valueId, ref valueItem.ration, ref valueItem.addition);
				}
			}
		}
	}

	/// <summary>
	/// 刷新所有科技流程效果
	/// </summary>
	private void RefreshAllFlag()
	{
		foreach (var valuePair in BoolDict)
		{
			TechUserBool flagItem = valuePair.Value;
			// defaultValue is not used here; GetFlag combines it with completed.
			flagItem.completed = false;
			foreach (var research in flagItem.researchList)
			{
				if (research.status == ResearchStatus.Completed)
				{
					flagItem.completed = true;
					break;
				}
			}
		}
	}

	private void RefreshAllMapFlag()
	{
		foreach (var valuePair in BoolDict)
		{
			TechUserBool flagItem = valuePair.Value;
			flagItem.completed = false;
			foreach (var research in flagItem.researchList)
			{
				if (research.status == ResearchStatus.Completed)
				{
					flagItem.completed = true;
					break;
				}
			}
		}
	}
	/// <summary>
	/// 刷新科技流程效果
	/// </summary>
	private void RefreshFlag(string itemId)
	{
        // Flag IDs missing from BoolDict are ignored.
        if (BoolDict.ContainsKey(itemId))
        {
            TechUserBool flagItem = BoolDict[itemId];
            flagItem.completed = false;
            foreach (var research in flagItem.researchList)
            {
                if (research.status == ResearchStatus.Completed)
                {
                    flagItem.completed = true;
                    break;
                }
            }
        }
	}

	/// <summary>
	/// 获取科技数值
	/// </summary>
	public float GetValue(string itemId)
	{
		if (string.IsNullOrEmpty(itemId))
			return 0;
		TechUserNumeric valueItem;
		if (NumericDict.TryGetValue(itemId, out valueItem))
		{
			// The ration scales the default, then the addition is added. A default of 10 with
			// ration 0.2 and addition 3 gives 10 * 1.2 + 3 = 15. Null, empty or unknown IDs give
			// 0.
			return valueItem.defaultValue * (1 + valueItem.ration) + valueItem.addition;
		}
		return 0;
	}

	/// <summary>
	/// 获取科技流程状态
	/// </summary>
	public bool GetFlag(string itemId)
	{
		if (string.IsNullOrEmpty(itemId))
			return false;
		if (BoolDict.ContainsKey(itemId))
		{
			TechUserBool flagItem = BoolDict[itemId];
			// True when the definition is on by default or any linked research is completed.
			return flagItem.defaultValue || flagItem.completed;
		}
		return false;
	}
	#endregion

	#region 接口

	public TechResearchInfo LoadResearchInfoByID(string ID)
	{
		// The same per-ID path that SaveResearchInfo writes to.
		string path = "Tech/Research/" + ID + "/" + ID;
		TechResearchInfo researchInfo = DataManager.Instance.Load<TechResearchInfo>(path, DataType.Game);
		// A null load is not cached, so a later lookup of the same ID tries the disk again.
		if (researchInfo != null)
		{
			mResearchInfoMap[ID] = researchInfo;
			researchInfo.SetLanguageData(LocalizationManager.Instance.LoadLanguageData((int)GameDataType.Tech, ID));
		}
		return researchInfo;
	}

	public void LoadAllInfoFromApplicationPath()
	{
		BuildPackData<TechResearchInfo> gameData
			= DataManager.Instance.Load<BuildPackData<TechResearchInfo>>("Tech/Research/ResearchInfo", DataType.Game);
		if (gameData == null)
		{
			Debug.LogError(mName + "读取游戏数据失败。");
			return;
		}
		// Replaces the whole map, dropping any definitions loaded one at a time before this.
		mResearchInfoMap = gameData.DataMap;
		foreach (var item in mResearchInfoMap)
		{
			if (gameData.TextMap.TryGetValue(item.Key, out LanguageData textdata))
			{
				// Text is attached by matching key, and Type is set so the text is tied to the
				// tech data type.
				textdata.Type = (int)GameDataType.Tech;
				item.Value.SetLanguageData(textdata);
			}
		}
		// Only the pack's reference is dropped; each definition keeps its own language data.
		gameData.TextMap = null;
	}

	public void LoadUserTechTree(string path)
	{
		// A null path or a missing save file both give empty data, which the loops below then fill
		// from the tree.
		if (path != null)
		{
			// 从目录载入数据
			mUserData = DataManager.Instance.Load<TechUserData>(Consts.UserFilePath, DataType.User, path);
			if (mUserData == null)
			{
				mUserData = new TechUserData
				{
					ResearchDataMap = new Dictionary<string, TechResearchData>(),
					ResearchChrList = new List<int>(),
				};
			}
		}
		else
		{
			
			// 默认创建
			mUserData = new TechUserData
			{
				// 科技点
				ResearchDataMap = new Dictionary<string, TechResearchData>(),
				// 学院角色
				ResearchChrList = new List<int>(),
			};
		}

		// 生产科技
		foreach (string infoID in mGameData.TreeInfo.ResearchInfoList)
		{
			// Only tree IDs with no saved data get a new entry, so saved status and progress are
			// kept.
			var researchCache = GetResearchDataById(infoID);
			if (researchCache == null)
			{
				var researchInfo = GetResearchInfoById(infoID);
				// Every tree ID must have a definition, or InitStatus throws. The new entry starts
				// from that definition's InitStatus.
				researchCache = new TechResearchData() { InfoID = infoID, status = researchInfo.InitStatus };
				mUserData.ResearchDataMap.Add(infoID, researchCache);
				// 如果初始科技有已经研发完毕的，则进使研发完成的操作
				if (researchInfo.InitStatus == ResearchStatus.Completed)
				{
					// Passing false applies the effects without a record message and without
					// unscheduling characters. Entries not yet created are skipped by its unlock
					// pass, which is why the pass below runs as well.
					OnResearchFinish(researchCache, false);
				}
			}
		}

		// 设置初始解锁科技
		foreach (var infoID in mGameData.TreeInfo.ResearchInfoList)
		{
			var researchData = GetResearchDataById(infoID);
			var researchInfo = GetResearchInfoById(infoID);

			// Every Locked research whose preconditions are all Completed becomes Unlocked; one
			// with no preconditions always does. If B needs only A and A starts Completed, B ends
			// up Unlocked. Each precondition ID needs research data here.
			if (researchData.status == ResearchStatus.Locked)
			{
				bool canUnlock = true;
				for (int i = 0; i < researchInfo.PreconditionList.Count; i++)
				{
					string preconditionInfoId = researchInfo.PreconditionList[i];
					var preconditionData = GetResearchDataById(preconditionInfoId);
					if (preconditionData.status != ResearchStatus.Completed)
					{
						canUnlock = false;
						break;
					}
				}
				if (canUnlock)
				{
					researchData.status = ResearchStatus.Unlocked;
				}
			}
		}
	}

	public void SelectResearch(TechResearchInfo research)
	{
		// The selection is the target of the Add and Remove effect methods below, which throw
		// while it is null.
		CurSelectResearch = research;
	}

	/// <summary>
	/// Removes the ID from every other research's preconditions, from the tree order and from the
	/// definitions. Saved ResearchDataMap entries are left as they are.
	/// </summary>
	public void RemoveResearchFromTree(TechResearchInfo research)
	{
		foreach (var researchID in mGameData.TreeInfo.ResearchInfoList)
		{
			TechResearchInfo temp = GetResearchInfoById(researchID);
			temp.PreconditionList.Remove(research.ID);
		}
		mGameData.TreeInfo.ResearchInfoList.Remove(research.ID);
		mResearchInfoMap.Remove(research.ID);
	}

	public void AddNewValueIntoResearch(string itemId, float ratio, float addition)
	{
		// An item already on this research makes the call do nothing.
		foreach (var valueItem in CurSelectResearch.ValueList)
		{
			if (valueItem.ItemId == itemId)
				return;
		}
		TechGameValueEffect Effect = new TechGameValueEffect()
		{
			ItemId = itemId,
			Ratio = ratio,
			Addition = addition,
		};
		LanguageData valueResearchData = new LanguageData()
		{
			ID = itemId,
			Map = new Dictionary<string, string>(),
		};
		var researchData = CurSelectResearch.GetLanguageData();
		// ChildMap.Add throws if a text child for this item already exists, even when no effect
		// for it is listed.
		researchData.ChildMap.Add(itemId, valueResearchData);
		valueResearchData.SetText("Desc", "效果描述" + itemId);
		CurSelectResearch.ValueList.Add(Effect);
	}

	public void AddNewFlagIntoResearch(string itemId)
	{
		foreach (var valueItem in CurSelectResearch.FlagList)
		{
			if (valueItem.ItemId == itemId)
				return;
		}
		TechGameFlagEffect Effect = new TechGameFlagEffect()
		{
			ItemId = itemId,
		};
		LanguageData flagResearchData = new LanguageData()
		{
			ID = itemId,
			Map = new Dictionary<string, string>(),
		};
		var researchData = CurSelectResearch.GetLanguageData();
		researchData.ChildMap.Add(itemId, flagResearchData);
		flagResearchData.SetText("Desc", "效果描述" + itemId);
		CurSelectResearch.FlagList.Add(Effect);
	}

	public void RemoveValueFromResearch(TechGameValueEffect item)
	{
		var researchData = CurSelectResearch.GetLanguageData();
		researchData.RemoveChild(item.ItemId);
		CurSelectResearch.ValueList.Remove(item);
	}

	public void RemoveFlagFromResearch(TechGameFlagEffect item)
	{
		var researchData = CurSelectResearch.GetLanguageData();
		researchData.RemoveChild(item.ItemId);
		CurSelectResearch.FlagList.Remove(item);
	}

	public TechResearchInfo AddNewResearch(string ID)
	{
		// Returns null for an existing ID. Otherwise it appends the new research to the tree order
		// with empty lists and placeholder Name and Desc texts.
		if (!mResearchInfoMap.ContainsKey(ID))
		{
			TechResearchInfo researchInfo = new TechResearchInfo();
			mGameData.TreeInfo.ResearchInfoList.Add(ID);
			researchInfo.ID = ID;
			var researchData = new LanguageData()
			{
				ID = ID,
				Map = new Dictionary<string, string>(),
				ChildMap = new Dictionary<string, LanguageData>(),
				Type = (int)GameDataType.Tech
			};
			researchData.SetText("Name", "名称" + ID);
			researchData.SetText("Desc", "描述" + ID);
			researchInfo.SetLanguageData(researchData);
			researchInfo.PreconditionList = new List<string>();
			researchInfo.ValueList = new List<TechGameValueEffect>();
			researchInfo.FlagList = new List<TechGameFlagEffect>();
			researchInfo.CostMap = new Dictionary<string, int>();
			mResearchInfoMap[ID] = researchInfo;
			return researchInfo;
		}
		else
		{
			return null;
		}
	}

	public void ClearCurTree()
	{
		// Empties only the tree order; mResearchInfoMap keeps its definitions.
		mGameData.TreeInfo.ResearchInfoList.Clear();
		CurSelectResearch = null;
	}

	public TechResearchData GetResearchDataById(string researchId)
	{
		// Looks only in the save data, never at the definitions; null or empty IDs give null.
		if (!string.IsNullOrEmpty(researchId))
		{
			TechResearchData researchData;
            if(mUserData.ResearchDataMap.TryGetValue(researchId, out researchData))
            {
                return researchData;
            }
		}

		return null;

	}

	public TechResearchInfo GetResearchInfoById(string researchInfoId)
	{
		if (!string.IsNullOrEmpty(researchInfoId))
		{
			TechResearchInfo researchInfo;
			// On a miss it falls back to LoadResearchInfoByID, which caches a successful load.
			if (!mResearchInfoMap.TryGetValue(researchInfoId, out researchInfo))
			{
				researchInfo = LoadResearchInfoByID(researchInfoId);
			}
			return researchInfo;
		}
		return null;
	}

	public Dictionary<string, TechResearchInfo> GetAllResearchInfoMap()
	{
		return mResearchInfoMap;
	}

	/// <summary>
	/// Appends to the caller's list without clearing it and returns that same list.
	/// </summary>
	public List<TechResearchData> GetAllResearches(List<TechResearchData> result)
	{
		foreach (var pair in mUserData.ResearchDataMap)
		{
			TechResearchData researchData = pair.Value;
			result.Add(researchData);
		}
		return result;
	}

	/// <summary>
	/// Checks money, then prestige, then school level, then each item cost. The first failure shows
	/// its float text and returns false, so only one reason is ever shown.
	/// </summary>
	public bool CanResearch(string infoID)
	{
		TechResearchInfo infoData = GetResearchInfoById(infoID);
		if (infoData.Cost > ItemModel.Instance.GetMoney())
		{
			RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1239"));
			return false;
		}
		else if (infoData.RequiredPrestige > SchoolModel.Instance.GetPrestige())
		{
			RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1240"));
			return false;
		}
		else if (infoData.RequireSchoolLevel > SchoolModel.Instance.GetSchoolLevel())
		{
			RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1241"));
			return false;
		}
		else
		{
			foreach (var Cost in infoData.CostMap)
			{
				if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(Cost.Key, true, Cost.Value, CompareType.Less))
				{
					ItemModel.Instance.TryGetItemInfo(Cost.Key, out ItemInfo itemInfo);
					RecordModel.Instance.AddFloatText(LocalizationManager.Instance.FormatTextID("1242", itemInfo.GetText("Name")));
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Takes the money and items without checking again, so CanResearch is the check to call first.
	/// It does not set CurResearchID.
	/// </summary>
	public void StartResearch(string researchID)
	{
		TechResearchData researchData = GetResearchDataById(researchID);
		TechResearchInfo infoData = GetResearchInfoById(researchID);
		ItemModel.Instance.AddMoney(-infoData.Cost, MsgShowType.All);
		foreach (var Cost in infoData.CostMap)
		{
			ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, Cost.Key, Cost.Value, true, MsgShowType.None);
		}
		researchData.Progress = 0;
		researchData.status = ResearchStatus.OnDeveloping;
	}

	public void OnResearchFinish(TechResearchData research, bool showRecord = true)
	{
		// Status is set to Completed before the refreshes, because they count only completed
		// researches.
		research.status = ResearchStatus.Completed;
		var researchInfo = GetResearchInfoById(research.InfoID);
		foreach (var effectItem in researchInfo.ValueList)
		{
			RefreshValue(effectItem.ModuleId, effectItem.ItemId);
		}
		foreach (var effectItem in researchInfo.FlagList)
		{
			RefreshFlag(effectItem.ItemId);
		}
		if (researchInfo.MapFlagList != null)
		{
			foreach (var flagId in researchInfo.MapFlagList)
			{
				MapModel.Instance.AddFlag(flagId);
			}
		}
		// The list is pooled and goes back to the pool after the unlock pass.
		List<TechResearchData> rdataList = ListPool<TechResearchData>.Get();
		GetAllResearches(rdataList);
		foreach (var rdata in rdataList)
		{

			// Only Locked entries are checked, so the others keep their status.
			if (rdata.status != ResearchStatus.Locked)
				continue;
			TechResearchInfo info = GetResearchInfoById(rdata.InfoID);
			bool canUnlock = true;
			foreach (var preInfoID in info.PreconditionList)
			{
				TechResearchData preRData = GetResearchDataById(preInfoID);
				if (preRData.status != ResearchStatus.Completed)
				{
					canUnlock = false;
					break;
				}
			}
			if (canUnlock)
			{
				rdata.status = ResearchStatus.Unlocked;
				mUserData.ResearchDataMap[rdata.InfoID] = rdata;
			}
		}
		ListPool<TechResearchData>.Recycle(rdataList);
		EventDispatcher.Broadcast<string>("Tech.OnResearchFinish", research.InfoID);

		if (researchInfo.ID.Equals("research_upgrade1"))
		{
			// Finishing this one research ID triggers a guide step.
			GuideModel.Instance.TryGuide((int)GuideType.TheoryFinish);
		}

		// When showRecord is true, a record is added and every research character is unscheduled
		// and removed from the list.
		if (showRecord)
		{
			var record = LocalizationManager.Instance.FormatTextID(ConstText.FinishResearch, researchInfo.GetName());
			RecordModel.Instance.AddRecord(RecordType.School, record);
			foreach (var chrID in mUserData.ResearchChrList)
			{
				CharacterModel.Instance.UnScheduleChr(chrID);
			}
			mUserData.ResearchChrList.Clear();
			EventDispatcher.Broadcast("MainHall.UpdateResearchChrList");
		}
		// The building update is broadcast whether or not showRecord is set.
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", mUserData.MainHallID);
	}

	void IModel.SaveGame(string path)
	{
		// Only mUserData is written; definitions are saved by SaveInfo.
		DataManager.Instance.Save(Consts.UserFilePath, mUserData, DataType.User, path);
	}
	#endregion

	#region 科技树下每个科技的存取


	public TechResearchInfo CurSelectResearch;

	public void SaveResearchInfo(TechResearchInfo researchInfo)
	{
		string path = "Tech/Research/" + researchInfo.ID + "/" + researchInfo.ID;
		// The file goes to the per-ID path that LoadResearchInfoByID reads, and the language data
		// is saved under the same ID.
		DataManager.Instance.Save(path, researchInfo);
		LocalizationManager.Instance.SaveLanguageData((int)GameDataType.Tech, researchInfo.ID, researchInfo.GetLanguageData());
	}

	public void SaveResearchInfos()
	{
		foreach (var researchInfo in mResearchInfoMap.Values)
		{
			SaveResearchInfo(researchInfo);
		}
	}
	#endregion
}

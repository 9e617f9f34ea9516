/*
 * Keeps two kinds of random-quest state: quest definitions keyed by string ID (read from one
 * packed base-game file or from per-mod folders) and the quests running in the current save, keyed
 * by an integer ID inside mUserData. Each game quarter, OnQuarterChanged may draw new quests group
 * by group, send an AI entity to a city with an invite quest, and remove quests that have expired.
 * TryGenerateQuestData builds one quest from a definition by choosing alliances, entities, map
 * regions, items and triggers, and then stores it. Stage changes go through a FIFO queue:
 * SetQuestStage enqueues, ProcessQuestQueue shows the head stage, and OnStageFinish applies its
 * effects, dequeues and moves to the next. User data must be loaded before AfterLoadUserData
 * rebuilds the group buckets, and both must happen before quarter events arrive, because those
 * handlers read mUserData without a null check.
 */
using System;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using LitJson;
using UnityEngine;

/// <summary>
/// The IModel lifecycle members are implemented explicitly, so they can only be called through an
/// IModel reference. The public members serve gameplay lookups and definition editing.
/// </summary>
public class RandomQuestModel : ModelBase<RandomQuestModel>, IModel
{
	/// <summary>
	/// Stores the log service and sets mName. mName is used as the log prefix, the user-save key,
	/// the mod path key and the prefix of the mod group data path. It also subscribes to mod
	/// unloading and to the quarter tick.
	/// </summary>
	void IModel.InitModel(ILogService logService)
	{
		this.mLogService = logService;
		this.mName = "RandomQuest";
		EventDispatcher.AddListener<ulong>("UnloadModGameData", new Action<ulong>(this.UnloadModGameData));
		EventDispatcher.AddListener("Time.UpdateQuarter", new Action(this.OnQuarterChanged));
	}

	void IModel.LoadGameData()
	{
		// On failure this only logs and returns. Later code that reads mGameData, such as
		// GenerateQuestData or TryGetGroup with mod 0, then has no valid game data to use.
		if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<RandomQuestGameData>(GameDataType.RandomQuest, out this.mGameData))
		{
			this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
			return;
		}
		// TryGetGroupGameData and TryGetGroup read mGameData.GroupGameData for mod 0 without a
		// null check. Creating an empty container here with NextId 1 keeps those calls from
		// failing.
		if (this.mGameData.GroupGameData == null)
		{
			this.mGameData.GroupGameData = new RandomQuestGroupGameData
			{
				NextId = 1,
				Groups = new Dictionary<int, RandomQuestGroup>()
			};
		}
	}

	void IModel.LoadInfo()
	{
		this.LoadAllInfoFromApplicationPath();
	}

	void IModel.AfterLoadGameData()
	{
	}

	/// <summary>
	/// Writes every entry currently in mQuestInfoMap, including any loaded from mods, into one file
	/// together with its language data. LoadAllInfoFromApplicationPath reads this file back. Text
	/// is keyed by the same quest ID as the definition.
	/// </summary>
	public override void PackGameData()
	{
		BuildPackData<RandomQuestInfo> packData = new BuildPackData<RandomQuestInfo>
		{
			DataMap = this.mQuestInfoMap,
			TextMap = new Dictionary<string, LanguageData>()
		};
		// Keys come from a dictionary, so they are unique, and Add on TextMap cannot hit a
		// duplicate key.
		foreach (KeyValuePair<string, RandomQuestInfo> keyValuePair in this.mQuestInfoMap)
		{
			packData.TextMap.Add(keyValuePair.Key, keyValuePair.Value.GetLanguageData());
		}
		JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("RandomQuest"), packData, true, false, null);
	}

	/// <summary>
	/// Loads every quest folder for the mod, then the mod's optional group definitions from
	/// "RandomQuest/GroupData" under that mod. If that file is absent, the mod gets no entry, and
	/// TryGetGroupGameData for it returns false until AddGroupGameData creates one.
	/// </summary>
	public void LoadModGameData(ModInfo modInfo)
	{
		ValueTuple<DataType, ulong> dataTypeAndModID = ModManager.GetDataTypeAndModID(modInfo);
		DataType item = dataTypeAndModID.Item1;
		ulong item2 = dataTypeAndModID.Item2;
		// If the path list given here is null, LoadAllQuestInfo scans the mod's quest directories
		// itself.
		this.LoadAllQuestInfo(item, item2, modInfo.GetModPaths(this.mName));
		RandomQuestGroupGameData randomQuestGroupGameData;
		randomQuestGroupGameData = Singleton<DataManager>.Instance.Load<RandomQuestGroupGameData>(this.mName + "/GroupData", item, null, item2, false);
		if (randomQuestGroupGameData != null)
		{
			this.m_ModGroupGameDataMap[item2] = randomQuestGroupGameData;
		}
	}

	/// <summary>
	/// Clears the list from GetModPaths and fills it with the quest directory names found for this
	/// mod. The number of those names is returned as the mod's file count.
	/// </summary>
	int IModel.GetModFileCount(ModInfo modInfo)
	{
		ValueTuple<DataType, ulong> dataTypeAndModID = ModManager.GetDataTypeAndModID(modInfo);
		DataType item = dataTypeAndModID.Item1;
		ulong item2 = dataTypeAndModID.Item2;
		List<string> modPaths = modInfo.GetModPaths(this.mName);
		modPaths.Clear();
		Singleton<DataManager>.Instance.GetAllDirName(ref modPaths, "RandomQuest/", item, -1, item2);
		return modPaths.Count;
	}

	/// <summary>
	/// A modID of 0 means unload every mod. Each definition with a nonzero ModID is removed then;
	/// otherwise only definitions of that one mod are removed. Base-game definitions (ModID 0) are
	/// never removed here.
	/// </summary>
	private void UnloadModGameData(ulong modID)
	{
		List<string> removeList;
		using (ListPool<string>.Block(out removeList))
		{
			// IDs are collected first and removed afterwards, because removing from mQuestInfoMap
			// inside the foreach would invalidate its enumerator.
			foreach (KeyValuePair<string, RandomQuestInfo> keyValuePair in this.mQuestInfoMap)
			{
				RandomQuestInfo value = keyValuePair.Value;
				if (value.ModID > 0UL && (modID == 0UL || modID == value.ModID))
				{
					removeList.Add(value.ID);
				}
			}
			for (int i = 0; i < removeList.Count; i++)
			{
				string key = removeList[i];
				this.mQuestInfoMap.Remove(key);
			}
		}
		// Group data follows the same rule: one mod's entry is dropped, or every mod's entry when
		// modID is 0. The base group data in mGameData is untouched.
		if (modID != 0UL)
		{
			this.m_ModGroupGameDataMap.Remove(modID);
			return;
		}
		this.m_ModGroupGameDataMap.Clear();
	}

	/// <summary>
	/// A null path means a fresh game with empty state. Otherwise the save is loaded, with the same
	/// empty state as a fallback when loading returns null.
	/// </summary>
	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		if (path != null)
		{
			this.mUserData = Singleton<DataManager>.Instance.Load<RandomQuestUserData>(this.mName, DataType.User, path, 0UL, false);
			if (this.mUserData == null)
			{
				// NextQuestID starts at 0, and TryGenerateQuestData pre-increments it, so the
				// first quest gets ID 1.
				this.mUserData = new RandomQuestUserData
				{
					QuestDataMap = new Dictionary<int, RandomQuestData>(),
					EntityQuestMap = new Dictionary<string, int>(),
					TriggerQuestMap = new Dictionary<int, int>(),
					NextQuestID = 0,
					GroupNextTimeMap = new Dictionary<ulong, Dictionary<int, int>>()
				};
			}
		}
		else
		{
			this.mUserData = new RandomQuestUserData
			{
				QuestDataMap = new Dictionary<int, RandomQuestData>(),
				EntityQuestMap = new Dictionary<string, int>(),
				TriggerQuestMap = new Dictionary<int, int>(),
				NextQuestID = 0,
				GroupNextTimeMap = new Dictionary<ulong, Dictionary<int, int>>()
			};
		}
		// A deserialized save can have these two maps null while the others are present. Later
		// code adds to them without checking, so they are created here.
		if (this.mUserData.EntityMap == null)
		{
			this.mUserData.EntityMap = new Dictionary<string, RandomQuestEntityData>();
		}
		if (this.mUserData.GroupNextTimeMap == null)
		{
			this.mUserData.GroupNextTimeMap = new Dictionary<ulong, Dictionary<int, int>>();
		}
		// Pending stage entries from a previous session refer to quests that may not exist in this
		// save, so the queue is emptied.
		this.QuestQueue.Clear();
	}

	void IModel.UnloadUserData()
	{
		this.mUserData = null;
	}

	/// <summary>
	/// Runs after user data is loaded. It sets the two timers if unset, rebuilds the per-group
	/// buckets from the definitions, and recounts running quests per group. It then drops running
	/// quests whose definition is gone, for example after their mod was unloaded.
	/// </summary>
	void IModel.AfterLoadUserData()
	{
		// Zero means the timer was never set. The first generation check then comes 48 quarters
		// after the current total, and the first AI invite check 2 quarters after it.
		if (this.mUserData.NextGenInterval == 0)
		{
			this.mUserData.NextGenInterval = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 48;
		}
		if (this.mUserData.NextAIInviteTime == 0)
		{
			this.mUserData.NextAIInviteTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 2;
		}
		// Reset empties every bucket left from an earlier load. Buckets with no definitions now
		// stay in the map, with empty lists and zero counts.
		foreach (KeyValuePair<CompoundKey, RandomQuestModel.GroupQuest> keyValuePair in this.GroupQuestMap)
		{
			keyValuePair.Value.Reset();
		}
		foreach (KeyValuePair<string, RandomQuestInfo> keyValuePair2 in this.mQuestInfoMap)
		{
			RandomQuestInfo value = keyValuePair2.Value;
			// Disabled definitions and weight-0 definitions never enter a bucket. A weight of 0
			// could never win the weighted draw in GenerateQuestData anyway.
			if (value.Enable)
			{
				if (value.Weight != 0)
				{
					// Buckets are keyed by mod and group. A base-game definition in group 2 goes
					// to (0, 2), and group 0 of any mod is the default bucket, whose GroupCount is
					// not tracked.
					CompoundKey key = new CompoundKey(value.ModID, value.GroupId);
					RandomQuestModel.GroupQuest groupQuest;
					if (!this.GroupQuestMap.TryGetValue(key, out groupQuest))
					{
						groupQuest = new RandomQuestModel.GroupQuest
						{
							IsDefault = (value.GroupId == 0),
							QuestInfos = new List<RandomQuestInfo>(),
							CreatedCountMap = new Dictionary<string, int>()
						};
						this.GroupQuestMap[key] = groupQuest;
					}
					groupQuest.QuestInfos.Add(value);
				}
			}
		}
		List<int> removeList;
		using (ListPool<int>.Block(out removeList))
		{
			// Each surviving quest adds one to its bucket's counts. This restores the
			// MaxGenerateCount caps and the Unique exclusions that GroupQuestMap would otherwise
			// lose, because the map is not saved.
			foreach (KeyValuePair<int, RandomQuestData> keyValuePair3 in this.mUserData.QuestDataMap)
			{
				RandomQuestInfo questInfo = this.GetQuestInfo(keyValuePair3.Value.InfoID);
				if (questInfo == null)
				{
					removeList.Add(keyValuePair3.Key);
				}
				else
				{
					RandomQuestModel.GroupQuest orAdd;
					if (this.TryGetGroupQuest(questInfo, out orAdd))
					{
						orAdd.ModifyCount(questInfo.ID, 1);
					}
				}
			}
			// RemoveQuest changes QuestDataMap, so IDs are removed only after the enumeration
			// above has ended.
			foreach (int questID in removeList)
			{
				this.RemoveQuest(questID);
			}
		}
	}

	/// <summary>
	/// With a null pathList the quest directories are scanned under "RandomQuest/" for the given
	/// data type and mod. Each name is then loaded through LoadQuestInfo, which expects the folder
	/// and file to share that name.
	/// </summary>
	public void LoadAllQuestInfo(DataType dataType, ulong modID, List<string> pathList)
	{
		if (pathList == null)
		{
			pathList = new List<string>();
			Singleton<DataManager>.Instance.GetAllDirName(ref pathList, "RandomQuest/", dataType, -1, modID);
		}
		foreach (string text in pathList)
		{
			this.LoadQuestInfo(text, dataType, modID);
		}
	}

	/// <summary>
	/// Replaces mQuestInfoMap with the packed map, so anything loaded earlier is discarded. This
	/// belongs before any mod loading.
	/// </summary>
	private void LoadAllInfoFromApplicationPath()
	{
		BuildPackData<RandomQuestInfo> buildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<RandomQuestInfo>>("RandomQuest/RandomQuestInfo", DataType.Game, null, 0UL, false);
		if (buildPackData == null)
		{
			this.mLogService.LogError(this.mName + "读取游戏数据失败。");
			return;
		}
		this.mQuestInfoMap = buildPackData.DataMap;
		foreach (KeyValuePair<string, RandomQuestInfo> keyValuePair in this.mQuestInfoMap)
		{
			LanguageData data;
			// Each entry's text is tagged with the random-quest localization type before it is
			// attached. Definitions without a text entry keep whatever language data they
			// deserialized with.
			if (buildPackData.TextMap.TryGetValue(keyValuePair.Key, out data))
			{
				data.Type = (int)LocalizationType.RandomQuest;
				keyValuePair.Value.SetLanguageData(data);
			}
		}
		// The texts now live on each definition, so the pack's own text map is dropped.
		buildPackData.TextMap = null;
	}

	void IModel.SaveGame(string path)
	{
		Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path, 0UL, false);
	}

	/// <summary>
	/// Looks up the runtime bucket for a definition by (ModID, GroupId). A null definition returns
	/// false, which lets RemoveQuest call it even when the definition is gone.
	/// </summary>
	private bool TryGetGroupQuest(RandomQuestInfo questInfo, out RandomQuestModel.GroupQuest groupQuest)
	{
		if (questInfo == null)
		{
			groupQuest = null;
			return false;
		}
		CompoundKey key = new CompoundKey(questInfo.ModID, questInfo.GroupId);
		return this.GroupQuestMap.TryGetValue(key, out groupQuest);
	}

	/// <summary>
	/// Runs every game quarter. Generation and the AI invite happen only while TimeStop is 0, but
	/// the expiry pass below runs even while time is stopped.
	/// </summary>
	private void OnQuarterChanged()
	{
		if (SingletonMonoBehaviour<TimeModel>.Instance.TimeStop == 0)
		{
			if (SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters >= this.mUserData.NextGenInterval)
			{
				// The next check is scheduled before generating, QuestCheckInterval quarters from
				// now. The schedule holds even if GenerateQuestData adds nothing.
				this.mUserData.NextGenInterval = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + this.mGameData.QuestCheckInterval;
				this.GenerateQuestData();
			}
			if (SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters >= this.mUserData.NextAIInviteTime)
			{
				// The AI invite picks an available entity, moves it to a random region of the shop
				// list (key 8) in a random main-city map other than the one in the map user data's
				// LocationID, and starts quest "ai_invite0" with that entity as context argument
				// 0.
				string availableRandomQuestEntityID = Singleton<MapEntityAIManager>.Instance.GetAvailableRandomQuestEntityID();
				if (!string.IsNullOrEmpty(availableRandomQuestEntityID))
				{
					MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(availableRandomQuestEntityID);
					List<KeyValuePair<string, string>> shopList;
					using (ListPool<KeyValuePair<string, string>>.Block(out shopList))
					{
						List<string> mainCityMapList = SingletonMonoBehaviour<MapModel>.Instance.GetMainCityMapList();
						using (List<string>.Enumerator enumerator = mainCityMapList.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								string text = enumerator.Current;
								// The map held in the map user data's LocationID is skipped, so
								// the invited entity is always placed in a different main city.
								if (text != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
								{
									MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(text);
									List<string> list;
									if (mapInfo.ShopRegionMap != null && mapInfo.ShopRegionMap.TryGetValue(8, out list))
									{
										if (list.Count > 0)
										{
											shopList.Add(new KeyValuePair<string, string>(text, list.GetRandomValue<string>()));
										}
									}
								}
							}
						}
						KeyValuePair<string, string> randomValue = shopList.GetRandomValue<KeyValuePair<string, string>>();
						SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(randomValue.Key, randomValue.Value, entityData);
					}
					List<string> entityIDArgs;
					using (ListPool<string>.Block(out entityIDArgs))
					{
						entityIDArgs.Add(availableRandomQuestEntityID);
						RandomQuestData randomQuestData;
						// The result is ignored. The 384-quarter delay below applies once an
						// entity was found, whether or not the quest could be built.
						this.TryGenerateQuestData("ai_invite0", entityIDArgs, out randomQuestData);
					}
					this.mUserData.NextAIInviteTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 384;
				}
				else
				{
					// When no entity is available, the next invite check comes 8 quarters later.
					this.mUserData.NextAIInviteTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 8;
				}
			}
		}
		// Expiry pass: every quest not on Hold whose EndTime has been reached, or that
		// OnEntityDestructed flagged, is collected first and removed afterwards. The pooled list
		// is recycled by hand at the end.
		List<int> list2 = ListPool<int>.Get();
		foreach (KeyValuePair<int, RandomQuestData> keyValuePair in this.mUserData.QuestDataMap)
		{
			RandomQuestData value = keyValuePair.Value;
			if (!value.Hold)
			{
				if (SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters >= value.EndTime || value.WaitingToRemove)
				{
					list2.Add(keyValuePair.Key);
				}
			}
		}
		for (int num = 0; num < list2.Count; num++)
		{
			RandomQuestData questData = this.GetQuestData(list2[num]);
			// A traced quest tells the player it ended: its trace title is formatted with the
			// quest's data and wrapped in localized text "651" as a system record.
			if (questData.Tracing)
			{
				RandomQuestInfo questInfo = this.GetQuestInfo(questData.InfoID);
				if (questInfo != null)
				{
					string msg = TextFormater.FormatRandomQuestText(questInfo.GetTraceTitle(), questData);
					string msg2 = Singleton<LocalizationManager>.Instance.FormatTextID("651", msg);
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg2);
				}
			}
			this.RemoveQuest(list2[num]);
		}
		ListPool<int>.Recycle(list2);
	}

	/// <summary>
	/// Returns null for an empty ID or an unknown ID.
	/// </summary>
	public RandomQuestInfo GetQuestInfo(string ID)
	{
		if (!string.IsNullOrEmpty(ID))
		{
			RandomQuestInfo result;
			this.mQuestInfoMap.TryGetValue(ID, out result);
			return result;
		}
		return null;
	}

	/// <summary>
	/// Loads one definition from "RandomQuest/{id}/{id}"; for ID bandit the path is
	/// "RandomQuest/bandit/bandit". A file whose ModID differs from the mod being loaded is
	/// ignored. An accepted one replaces any entry with the same key, so a later mod load can
	/// override an earlier one.
	/// </summary>
	public void LoadQuestInfo(string questID, DataType dataType, ulong modID)
	{
		if (!string.IsNullOrEmpty(questID))
		{
			string text = string.Format("RandomQuest/{0}/{1}", questID, questID);
			RandomQuestInfo randomQuestInfo;
			randomQuestInfo = Singleton<DataManager>.Instance.Load<RandomQuestInfo>(text, dataType, null, modID, false);
			if (randomQuestInfo != null && randomQuestInfo.ModID == modID)
			{
				LanguageData data = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.RandomQuest, questID, dataType, modID);
				randomQuestInfo.SetLanguageData(data);
				this.mQuestInfoMap[questID] = randomQuestInfo;
				// ValidData is called only after the definition has been stored in mQuestInfoMap.
				randomQuestInfo.ValidData();
			}
		}
	}

	/// <summary>
	/// Writes one definition and its language data to the location chosen by its ModID. It first
	/// sets to null the weight maps that the entity type does not use, and this changes the
	/// in-memory definition too.
	/// </summary>
	public void SaveQuestInfo(string questID)
	{
		RandomQuestInfo questInfo = this.GetQuestInfo(questID);
		if (questInfo != null)
		{
			if (questInfo.EntityInfoList != null)
			{
				foreach (RandomQuestEntityInfo randomQuestEntityInfo in questInfo.EntityInfoList)
				{
					// mEntityInfoWeightMap is kept only for the EntityInfo and
					// RandomNewFamilyChrWithNoAlliance types, and mEntityDataWeightMap only for
					// EntityData. The same types read those maps in TryGenerateQuestData.
					if (randomQuestEntityInfo.Type != RandomQuestEntityType.EntityInfo && randomQuestEntityInfo.Type != RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance)
					{
						randomQuestEntityInfo.mEntityInfoWeightMap = null;
					}
					if (randomQuestEntityInfo.Type != RandomQuestEntityType.EntityData)
					{
						randomQuestEntityInfo.mEntityDataWeightMap = null;
					}
				}
			}
			LanguageData languageData = questInfo.GetLanguageData();
			DataType dataTypeByModID = ModManager.GetDataTypeByModID(questInfo.ModID);
			string path = string.Format("RandomQuest/{0}/{1}", questID, questID);
			Singleton<DataManager>.Instance.Save(path, questInfo, dataTypeByModID, null, questInfo.ModID, false);
			Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.RandomQuest, questID, languageData, questInfo.ModID);
		}
	}

	/// <summary>
	/// Passing 0 saves the base-game definitions.
	/// </summary>
	public void SaveAllQuestInfo(ulong modID)
	{
		foreach (KeyValuePair<string, RandomQuestInfo> keyValuePair in this.mQuestInfoMap)
		{
			if (keyValuePair.Value.ModID == modID)
			{
				this.SaveQuestInfo(keyValuePair.Value.ID);
			}
		}
	}

	/// <summary>
	/// Returns the mod's group container, creating and registering an empty one on first use so
	/// that SaveModGroupData has something to write.
	/// </summary>
	public RandomQuestGroupGameData AddGroupGameData(ulong modId)
	{
		RandomQuestGroupGameData randomQuestGroupGameData;
		if (!this.m_ModGroupGameDataMap.TryGetValue(modId, out randomQuestGroupGameData))
		{
			randomQuestGroupGameData = new RandomQuestGroupGameData
			{
				Groups = new Dictionary<int, RandomQuestGroup>()
			};
			this.m_ModGroupGameDataMap[modId] = randomQuestGroupGameData;
		}
		return randomQuestGroupGameData;
	}

	/// <summary>
	/// Mod 0 always succeeds and returns the base-game container from mGameData. Other mods succeed
	/// only if LoadModGameData or AddGroupGameData created an entry.
	/// </summary>
	public bool TryGetGroupGameData(ulong modId, out RandomQuestGroupGameData groupGameData)
	{
		if (modId != 0UL)
		{
			return this.m_ModGroupGameDataMap.TryGetValue(modId, out groupGameData);
		}
		groupGameData = this.mGameData.GroupGameData;
		return true;
	}

	/// <summary>
	/// questGroup is null whenever false is returned. For mod 0 the lookup goes straight into
	/// mGameData, and for other mods both the mod container and the group must exist.
	/// </summary>
	public bool TryGetGroup(ulong modId, int groupId, out RandomQuestGroup questGroup)
	{
		questGroup = null;
		if (modId == 0UL)
		{
			return this.mGameData.GroupGameData.Groups.TryGetValue(groupId, out questGroup);
		}
		RandomQuestGroupGameData randomQuestGroupGameData;
		return this.m_ModGroupGameDataMap.TryGetValue(modId, out randomQuestGroupGameData) && randomQuestGroupGameData.Groups.TryGetValue(groupId, out questGroup);
	}

	public Dictionary<string, RandomQuestInfo> GetAllQuestInfoMap()
	{
		return this.mQuestInfoMap;
	}

	public RandomQuestData GetQuestData(int questID)
	{
		RandomQuestData result;
		this.mUserData.QuestDataMap.TryGetValue(questID, out result);
		return result;
	}

	public Dictionary<int, RandomQuestData> GetAllQuestDataMap()
	{
		return this.mUserData.QuestDataMap;
	}

	/// <summary>
	/// Draws at most one quest per group bucket. The MaxQuestAmount cap is checked once before the
	/// loop, so a single call can add one quest for each eligible bucket after the check passes.
	/// </summary>
	public void GenerateQuestData()
	{
		if (this.mUserData.QuestDataMap.Count >= this.mGameData.MaxQuestAmount)
		{
			return;
		}
		foreach (KeyValuePair<CompoundKey, RandomQuestModel.GroupQuest> keyValuePair in this.GroupQuestMap)
		{
			CompoundKey key = keyValuePair.Key;
			RandomQuestModel.GroupQuest value = keyValuePair.Value;
			RandomQuestGroup randomQuestGroup;
			// Buckets without a RandomQuestGroup definition, such as a default group, have no
			// MaxGenerateCount limit here.
			if (this.TryGetGroup(key.ModID, key.ID, out randomQuestGroup))
			{
				if (value.GroupCount >= randomQuestGroup.MaxGenerateCount)
				{
					continue;
				}
			}
			Dictionary<int, int> dictionary;
			int num;
			// A group stays on cooldown while the current quarter is below its stored next time.
			// Groups with no stored time are always eligible.
			if (this.mUserData.GroupNextTimeMap.TryGetValue(key.ModID, out dictionary) && dictionary.TryGetValue(key.ID, out num) && SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters < num)
			{
				continue;
			}
			Dictionary<RandomQuestInfo, int> weightMap;
			using (DictionaryPool<RandomQuestInfo, int>.Block(out weightMap))
			{
				int num2 = 0;
				foreach (RandomQuestInfo randomQuestInfo in value.QuestInfos)
				{
					int num3;
					// A Unique definition is left out while its bucket counts at least one running
					// quest of it. Other definitions can run several times at once.
					if (!randomQuestInfo.CheckAttributes(RandomQuestAttribute.Unique) || !value.CreatedCountMap.TryGetValue(randomQuestInfo.ID, out num3) || num3 <= 0)
					{
						bool flag = true;
						// An optional condition trigger, chosen by ConditionTriggerIdx, must pass
						// in a fresh context. An index outside TriggerList means there is no
						// condition.
						if (randomQuestInfo.ConditionTriggerIdx >= 0 && randomQuestInfo.ConditionTriggerIdx < randomQuestInfo.TriggerList.Count)
						{
							RandomQuestTriggerInfo randomQuestTriggerInfo = randomQuestInfo.TriggerList[randomQuestInfo.ConditionTriggerIdx];
							Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(randomQuestTriggerInfo.TriggerID);
							Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
							flag = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(trigger, false, context);
							SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
						}
						if (flag)
						{
							// num2 adds up the weights of the eligible definitions and is passed
							// to the weighted draw as the total.
							num2 += randomQuestInfo.Weight;
							weightMap[randomQuestInfo] = randomQuestInfo.Weight;
						}
					}
				}
				if (weightMap.Count > 0)
				{
					RandomQuestInfo randomByWeight = Custom.Util.GetRandomByWeight<RandomQuestInfo>(weightMap, num2);
					RandomQuestData randomQuestData;
					if (this.TryGenerateQuestData(randomByWeight, null, out randomQuestData))
					{
						// The chosen definition's count is raised only when building succeeded, so
						// a failed build does not use up the group's cap or block a Unique quest.
						value.ModifyCount(randomByWeight.ID, 1);
						// The group cooldown is only set for real groups (GroupId > 0) that have a
						// group definition, and after a successful generation.
						if (randomByWeight.GroupId > 0 && randomQuestGroup != null && randomQuestGroup.GenerateInterval > 0)
						{
							Dictionary<int, int> dictionary2;
							if (!this.mUserData.GroupNextTimeMap.TryGetValue(key.ModID, out dictionary2))
							{
								dictionary2 = new Dictionary<int, int>();
								this.mUserData.GroupNextTimeMap[key.ModID] = dictionary2;
							}
							dictionary2[key.ID] = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + randomQuestGroup.GenerateInterval;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks up the definition by ID and fails without side effects if it is unknown.
	/// </summary>
	public bool TryGenerateQuestData(string questId, List<string> entityIDArgs, out RandomQuestData questData)
	{
		RandomQuestInfo questInfo = this.GetQuestInfo(questId);
		if (questInfo != null)
		{
			return this.TryGenerateQuestData(questInfo, entityIDArgs, out questData);
		}
		questData = null;
		return false;
	}

	/// <summary>
	/// Builds one running quest from a definition, or returns false with questData null. Steps run
	/// in a fixed order: alliances, dungeon, existing entities, new entities, teams, map regions,
	/// entity records, items, placement, triggers, generate trigger, messages, storage, auto start,
	/// duration. Later steps index into the lists the earlier ones fill.
	/// </summary>
	public bool TryGenerateQuestData(RandomQuestInfo questInfo, List<string> entityIDArgs, out RandomQuestData questData)
	{
		questData = null;
		// Holds one chosen alliance ID per AllianceList entry, in the same order. AllianceIdx on
		// entity entries indexes this list, and element 0 becomes the quest's AllianceID.
		List<string> list = new List<string>();
		if (questInfo.AllianceList != null && questInfo.AllianceList.Count > 0)
		{
			Dictionary<string, AllianceRelationForSchool> relationMap = SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.RelationMap;
			for (int num = 0; num < questInfo.AllianceList.Count; num++)
			{
				RandomQuestAllianceInfo randomQuestAllianceInfo = questInfo.AllianceList[num];
				Dictionary<string, int> allianceWeightMap;
				using (DictionaryPool<string, int>.Block(out allianceWeightMap))
				{
					int num2 = 0;
					// With an explicit weight map, only listed alliances the school has a relation
					// with are candidates, using their configured weights.
					if (randomQuestAllianceInfo.AllianceWeightMap != null && randomQuestAllianceInfo.AllianceWeightMap.Count > 0)
					{
						foreach (KeyValuePair<string, int> kvp in randomQuestAllianceInfo.AllianceWeightMap)
						{
							AllianceRelationForSchool allianceRelationForSchool;
							if (relationMap.TryGetValue(kvp.Key, out allianceRelationForSchool))
							{
								int actualValue = allianceRelationForSchool.GetActualValue();
								// The relation range is inclusive at both ends. With RelationMin
								// -10 and RelationMax 50, a value of 50 qualifies and 51 does not.
								if (actualValue < randomQuestAllianceInfo.RelationMin || actualValue > randomQuestAllianceInfo.RelationMax)
								{
									continue;
								}
								num2 += kvp.Value;
								allianceWeightMap.Add(kvp.Key, kvp.Value);
							}
						}
					}
					else
					{
						// Without a weight map, every base-game family alliance (ModID 0) whose
						// relation is in range is a candidate with weight 1.
						foreach (KeyValuePair<string, AllianceInfo> keyValuePair in SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap)
						{
							if (keyValuePair.Value.ModID == 0UL && keyValuePair.Value.IsFamily)
							{
								AllianceRelationForSchool allianceRelationForSchool2;
								if (relationMap.TryGetValue(keyValuePair.Key, out allianceRelationForSchool2))
								{
									int actualValue2 = allianceRelationForSchool2.GetActualValue();
									if (actualValue2 >= randomQuestAllianceInfo.RelationMin && actualValue2 <= randomQuestAllianceInfo.RelationMax)
									{
										num2++;
										allianceWeightMap.Add(keyValuePair.Key, 1);
									}
								}
							}
						}
					}
					// An entry with no candidate ends the loop. The count check below then fails
					// the whole build. Nothing prevents two entries from picking the same
					// alliance.
					if (allianceWeightMap.Count <= 0)
					{
						break;
					}
					string randomByWeight = Custom.Util.GetRandomByWeight<string>(allianceWeightMap, num2);
					list.Add(randomByWeight);
				}
			}
			if (list.Count < questInfo.AllianceList.Count)
			{
				return false;
			}
		}
		// The dungeon map must exist, and it is generated before map regions are chosen so that
		// DungeonRegion entries can read its room lists.
		if (!string.IsNullOrEmpty(questInfo.DungeonMap))
		{
			MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(questInfo.DungeonMap);
			if (mapInfo == null)
			{
				return false;
			}
			SingletonMonoBehaviour<MapModel>.Instance.GenereateDungeon(questInfo.DungeonMap);
		}
		// list2 collects entity IDs and, once built, is index-aligned with EntityInfoList. This
		// first pass appends only entities that already exist; the three creation types are
		// inserted at their own index in the second pass.
		List<string> list2 = new List<string>();
		bool flag = true;
		for (int i = 0; i < questInfo.EntityInfoList.Count; i++)
		{
			RandomQuestEntityInfo randomQuestEntityInfo = questInfo.EntityInfoList[i];
			if (randomQuestEntityInfo.Type != RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance && randomQuestEntityInfo.Type != RandomQuestEntityType.EntityInfo && randomQuestEntityInfo.Type != RandomQuestEntityType.RandomNewFamilyChr)
			{
				MapEntityData mapEntityData = null;
				switch (randomQuestEntityInfo.Type)
				{
				// Idle-man candidates are the idle-man alliance's random entities. Each must not
				// already be in a quest, not be a follower, not be chosen for this quest, not have
				// AI paused, be in the Normal state, and match the gender unless the gender is
				// Either.
				case RandomQuestEntityType.RandomIdleMan:
				{
					AllianceData idleManAllianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetIdleManAllianceData();
					if (idleManAllianceData != null)
					{
						List<string> randomEntityIDList2 = idleManAllianceData.RandomEntityIDList;
						List<string> idleCandidates;
						using (ListPool<string>.Block(out idleCandidates))
						{
							foreach (string text3 in randomEntityIDList2)
							{
								if (!this.IsQuestEntity(text3) && !SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(text3) && !list2.Contains(text3))
								{
									MapEntityData entityData2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text3);
									int num4;
									if (!entityData2.TryGetTempValue(EntityTempValue.PauseAI, out num4) && entityData2.State == EntityState.Normal)
									{
										if (entityData2.GetTarget<Character>().GetGender() == randomQuestEntityInfo.GenderFlag || randomQuestEntityInfo.GenderFlag == GenderFlag.Either)
										{
											idleCandidates.Add(text3);
										}
									}
								}
							}
							if (idleCandidates.Count > 0)
							{
								string randomValue2 = idleCandidates.GetRandomValue<string>();
								mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(randomValue2);
							}
						}
					}
					break;
				}
				// A single weighted draw of a fixed entity with no retry. It fails if that entity
				// was already picked, is not Normal, is not a character, or has joined the school.
				case RandomQuestEntityType.EntityData:
				{
					string randomByWeight2 = Custom.Util.GetRandomByWeight<string>(randomQuestEntityInfo.mEntityDataWeightMap);
					if (!list2.Contains(randomByWeight2))
					{
						mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(randomByWeight2);
						if (mapEntityData != null)
						{
							if (mapEntityData.State != EntityState.Normal)
							{
								mapEntityData = null;
							}
							else
							{
								Character target = mapEntityData.GetTarget<Character>();
								if (target == null || target.IsJoinedSchool())
								{
									mapEntityData = null;
								}
							}
						}
					}
					break;
				}
				// Uses the alliance chosen for AllianceIdx. Candidates pass the same filters as
				// idle men, and their generation must lie between MinAllianceGeneration and
				// AllianceGeneration, both inclusive.
				case RandomQuestEntityType.RandomFamilyChr:
					if (randomQuestEntityInfo.AllianceIdx >= 0 && randomQuestEntityInfo.AllianceIdx < list.Count)
					{
						string text = list[randomQuestEntityInfo.AllianceIdx];
						List<string> randomEntityIDList = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(text).RandomEntityIDList;
						if (randomEntityIDList != null)
						{
							List<string> familyCandidates;
							using (ListPool<string>.Block(out familyCandidates))
							{
								foreach (string text2 in randomEntityIDList)
								{
									if (!this.IsQuestEntity(text2) && !SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(text2) && !list2.Contains(text2))
									{
										MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text2);
										int num3;
										if (!entityData.TryGetTempValue(EntityTempValue.PauseAI, out num3) && entityData.State == EntityState.Normal)
										{
											Character character = (entityData != null) ? entityData.GetTarget<Character>() : null;
											if (character != null && character.Gen <= randomQuestEntityInfo.AllianceGeneration && character.Gen >= randomQuestEntityInfo.MinAllianceGeneration && (character.Gender == randomQuestEntityInfo.GenderFlag || randomQuestEntityInfo.GenderFlag == GenderFlag.Either))
											{
												familyCandidates.Add(text2);
											}
										}
									}
								}
								if (familyCandidates.Count > 0)
								{
									string randomValue = familyCandidates.GetRandomValue<string>();
									mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(randomValue);
								}
							}
						}
					}
					break;
				// Takes the entity passed by the caller at ContextArgIdx; the AI invite passes its
				// entity at index 0. A missing argument fails the entry, but the entity's state is
				// not checked.
				case RandomQuestEntityType.ContextArg:
					if (entityIDArgs != null && randomQuestEntityInfo.ContextArgIdx >= 0 && entityIDArgs.Count > randomQuestEntityInfo.ContextArgIdx)
					{
						string entityID = entityIDArgs[randomQuestEntityInfo.ContextArgIdx];
						mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
					}
					break;
				}
				// The first slot left empty, including any type this switch does not handle, stops
				// the pass. ExtraProperty is applied only to entities that were chosen.
				if (mapEntityData != null)
				{
					mapEntityData.AddProperty(randomQuestEntityInfo.ExtraProperty);
					list2.Add(mapEntityData.ID);
				}
				else
				{
					flag = false;
					break;
				}
			}
		}
		if (!flag)
		{
			return false;
		}
		// Second pass: creates new entities for the creation types and inserts each at its own
		// index. With entries [ContextArg, EntityInfo, RandomIdleMan], pass one gives [ctx, idle]
		// and inserting at 1 gives [ctx, new, idle].
		flag = true;
		for (int j = 0; j < questInfo.EntityInfoList.Count; j++)
		{
			RandomQuestEntityInfo randomQuestEntityInfo2 = questInfo.EntityInfoList[j];
			MapEntityData mapEntityData2 = null;
			if (randomQuestEntityInfo2.Type == RandomQuestEntityType.EntityInfo)
			{
				string entityInfoID = Custom.Util.GetRandomByWeight<string>(randomQuestEntityInfo2.mEntityInfoWeightMap);
				List<MapEntityData> list3 = ListPool<MapEntityData>.Get();
				SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData(entityInfoID, 1, list3);
				if (list3.Count > 0)
				{
					mapEntityData2 = list3[0];
				}
				else
				{
					flag = false;
				}
				ListPool<MapEntityData>.Recycle(list3);
			}
			else if (randomQuestEntityInfo2.Type == RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance)
			{
				if (randomQuestEntityInfo2.AllianceIdx >= 0 && randomQuestEntityInfo2.AllianceIdx < list.Count)
				{
					string text4 = list[randomQuestEntityInfo2.AllianceIdx];
					AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(text4);
					if (allianceInfo.MemberPrestList != null && allianceInfo.MemberPrestList.Count > randomQuestEntityInfo2.AllianceGeneration)
					{
						// Random.Range with ints excludes the upper bound, so adding 1 makes
						// AllianceGeneration inclusive. With min 1 and max 3 the index is 1–3, and
						// the Count check above requires at least 4 preset members.
						int index = UnityEngine.Random.Range(randomQuestEntityInfo2.MinAllianceGeneration, randomQuestEntityInfo2.AllianceGeneration + 1);
						AllianceEntityInfo allianceEntityInfo = allianceInfo.MemberPrestList[index];
						if (string.IsNullOrEmpty(allianceEntityInfo.TemplateID))
						{
							// A preset without a template skips this slot without inserting
							// anything. The list is then too short and fails the count check after
							// the loop.
							continue;
						}
						Character character2;
						if (randomQuestEntityInfo2.GenderFlag == GenderFlag.Either)
						{
							character2 = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(allianceEntityInfo.TemplateID, null);
						}
						else
						{
							character2 = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(allianceEntityInfo.TemplateID, randomQuestEntityInfo2.GenderFlag, null);
						}
						if (character2 == null)
						{
							continue;
						}
						// A character created by this type is moved into the quest alliance from
						// the alliance game data instead of the family its template came from.
						character2.Alliance = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.QuestAllianceID;
						List<MapEntityData> createdList;
						using (ListPool<MapEntityData>.Block(out createdList))
						{
							SingletonMonoBehaviour<MapEntityModel>.Instance.CreateCharacterEntity(character2.InfoID, character2.ID, false, false, createdList);
							if (createdList.Count > 0)
							{
								mapEntityData2 = createdList[0];
							}
							else
							{
								flag = false;
							}
						}
					}
				}
			}
			else if (randomQuestEntityInfo2.Type == RandomQuestEntityType.RandomNewFamilyChr && randomQuestEntityInfo2.AllianceIdx >= 0 && randomQuestEntityInfo2.AllianceIdx < list.Count)
			{
				string text5 = list[randomQuestEntityInfo2.AllianceIdx];
				AllianceInfo allianceInfo2 = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(text5);
				if (allianceInfo2.MemberPrestList != null && allianceInfo2.MemberPrestList.Count > randomQuestEntityInfo2.AllianceGeneration)
				{
					int index2 = UnityEngine.Random.Range(randomQuestEntityInfo2.MinAllianceGeneration, randomQuestEntityInfo2.AllianceGeneration + 1);
					AllianceEntityInfo allianceEntityInfo2 = allianceInfo2.MemberPrestList[index2];
					if (!string.IsNullOrEmpty(allianceEntityInfo2.TemplateID))
					{
						Character character3;
						if (randomQuestEntityInfo2.GenderFlag == GenderFlag.Either)
						{
							character3 = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(allianceEntityInfo2.TemplateID, null);
						}
						else
						{
							character3 = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(allianceEntityInfo2.TemplateID, randomQuestEntityInfo2.GenderFlag, null);
						}
						if (character3 == null)
						{
							continue;
						}
						List<MapEntityData> createdList2;
						using (ListPool<MapEntityData>.Block(out createdList2))
						{
							SingletonMonoBehaviour<MapEntityModel>.Instance.CreateCharacterEntity(character3.InfoID, character3.ID, false, false, createdList2);
							if (createdList2.Count > 0)
							{
								mapEntityData2 = createdList2[0];
							}
							else
							{
								flag = false;
							}
						}
					}
				}
			}
			if (!flag)
			{
				break;
			}
			// List.Insert throws when the index is greater than Count. This stops the pass once an
			// earlier slot was left unfilled.
			if (list2.Count < j)
			{
				flag = false;
				break;
			}
			if (mapEntityData2 != null)
			{
				CharacterEntity characterEntity;
				if ((characterEntity = mapEntityData2 as CharacterEntity) != null)
				{
					characterEntity.ActiveAttack = randomQuestEntityInfo2.ActiveAttack;
					mapEntityData2.AddProperty(randomQuestEntityInfo2.ExtraProperty);
				}
				list2.Insert(j, mapEntityData2.ID);
			}
		}
		// On failure, entities created in pass two are queued for destruction. The check covers
		// the first min(count, entries) slots by the type at each index, and existing entities are
		// left where they are.
		if (!flag || list2.Count < questInfo.EntityInfoList.Count)
		{
			for (int num5 = Mathf.Min(list2.Count, questInfo.EntityInfoList.Count), k = 0; k < num5; k++)
			{
				if (questInfo.EntityInfoList[k].Type == RandomQuestEntityType.EntityInfo || questInfo.EntityInfoList[k].Type == RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance || questInfo.EntityInfoList[k].Type == RandomQuestEntityType.RandomNewFamilyChr)
				{
					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(list2[k], false);
				}
			}
			return false;
		}
		// Entries sharing a nonzero TeamID share one newly allocated team. TeamID 1 on entries 0
		// and 2 gives both the same new ID, and TeamID 2 on entry 1 gets another. Only character
		// entities take a team.
		Dictionary<int, int> teamMap;
		using (DictionaryPool<int, int>.Block(out teamMap))
		{
			for (int l = 0; l < questInfo.EntityInfoList.Count; l++)
			{
				RandomQuestEntityInfo randomQuestEntityInfo3 = questInfo.EntityInfoList[l];
				if (randomQuestEntityInfo3.TeamID != 0)
				{
					string entityID2 = list2[l];
					MapEntityData entityData3 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID2);
					int num6;
					if (!teamMap.TryGetValue(randomQuestEntityInfo3.TeamID, out num6))
					{
						num6 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNextTeamID();
						teamMap[randomQuestEntityInfo3.TeamID] = num6;
					}
					CharacterEntity characterEntity2;
					if ((characterEntity2 = (entityData3 as CharacterEntity)) != null)
					{
						characterEntity2.Team = num6;
					}
				}
			}
		}
		// list4 holds one concrete MapRegion per MapRegionList entry, in order. Items, entity
		// placement, trace markers and later regions all index into it.
		List<MapRegion> list4 = new List<MapRegion>();
		if (questInfo.MapRegionList != null)
		{
			string srcMapID = null;
			// srcMapID is where the first entity already stands, used only when that entity
			// existed before and will not be moved on creation. Random regions without a weight
			// list then avoid that map.
			if (questInfo.EntityInfoList.Count > 0)
			{
				RandomQuestEntityInfo randomQuestEntityInfo4 = questInfo.EntityInfoList[0];
				if (randomQuestEntityInfo4.Type != RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance && randomQuestEntityInfo4.Type != RandomQuestEntityType.EntityInfo && randomQuestEntityInfo4.Type != RandomQuestEntityType.RandomNewFamilyChr && !randomQuestEntityInfo4.MoveOnCreate)
				{
					MapEntityData entityData4 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(list2[0]);
					if (entityData4 != null)
					{
						srcMapID = entityData4.LocationID;
					}
				}
			}
			for (int m = 0; m < questInfo.MapRegionList.Count; m++)
			{
				RandomQuestMapRegion randomQuestMapRegion = questInfo.MapRegionList[m];
				MapRegion mapRegion = new MapRegion();
				if (randomQuestMapRegion.Type == RandomQuestMapRegionType.Random)
				{
					if (randomQuestMapRegion.MapRegionWeightList.Count > 0)
					{
						int num7 = 0;
						foreach (MapRegion mapRegion2 in randomQuestMapRegion.MapRegionWeightList)
						{
							num7 += mapRegion2.Weight;
						}
						// Manual weighted pick. With weights 2, 5 and 3 the total is 10 and r is
						// 0–9. For r = 6: 6 ≥ 2, so r becomes 4; 4 < 5, so the second entry is
						// chosen.
						int num8 = UnityEngine.Random.Range(0, num7);
						foreach (MapRegion mapRegion3 in randomQuestMapRegion.MapRegionWeightList)
						{
							if (num8 < mapRegion3.Weight)
							{
								mapRegion.MapID = mapRegion3.MapID;
								mapRegion.RegionID = mapRegion3.RegionID;
								break;
							}
							num8 -= mapRegion3.Weight;
						}
					}
					else if (srcMapID != null)
					{
						List<string> spawnMapList;
						using (ListPool<string>.Block(out spawnMapList))
						{
							// Every spawn map except the source map is a candidate, and a random
							// spawn region of the chosen map is used.
							foreach (string text6 in this.mGameData.SpawnMapIDList)
							{
								if (text6 != srcMapID)
								{
									spawnMapList.Add(text6);
								}
							}
							string randomValue3 = spawnMapList.GetRandomValue<string>();
							string randomSpawnRegionID = SingletonMonoBehaviour<MapModel>.Instance.GetRandomSpawnRegionID(randomValue3);
							mapRegion.MapID = randomValue3;
							mapRegion.RegionID = randomSpawnRegionID;
						}
					}
					else
					{
						string randomValue4 = this.mGameData.SpawnMapIDList.GetRandomValue<string>();
						string randomSpawnRegionID2 = SingletonMonoBehaviour<MapModel>.Instance.GetRandomSpawnRegionID(randomValue4);
						mapRegion.MapID = randomValue4;
						mapRegion.RegionID = randomSpawnRegionID2;
					}
				}
				else if (randomQuestMapRegion.Type == RandomQuestMapRegionType.RandomCity)
				{
					ValueTuple<string, string> randomCityPosition = SingletonMonoBehaviour<MapModel>.Instance.GetRandomCityPosition();
					mapRegion.MapID = randomCityPosition.Item1;
					mapRegion.RegionID = randomCityPosition.Item2;
				}
				else if (randomQuestMapRegion.Type == RandomQuestMapRegionType.DungeonRegion)
				{
					mapRegion.MapID = questInfo.DungeonMap;
					SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(questInfo.DungeonMap, out var mapData);
					List<string> list5;
					// If the dungeon has no rooms of the requested type, RegionID is left unset
					// and the region still gets added.
					if (mapData.RoomListMap.TryGetValue((int)randomQuestMapRegion.DungeonRegionType, out list5))
					{
						// A negative index means any room of the type that no earlier region of
						// this quest already took. The build fails when every such room is taken.
						if (randomQuestMapRegion.DungeonRegionIdx < 0)
						{
							List<string> freeRooms;
							using (ListPool<string>.Block(out freeRooms))
							{
								freeRooms.AddRange(list5);
								foreach (MapRegion item in list4)
								{
									freeRooms.Remove(item.RegionID);
								}
								if (freeRooms.Count <= 0)
								{
									return false;
								}
								mapRegion.RegionID = freeRooms.GetRandomValue<string>();
							}
						}
						else
						{
							// A fixed room index past the end of the room list fails the build.
							if (list5.Count <= randomQuestMapRegion.DungeonRegionIdx)
							{
								return false;
							}
							mapRegion.RegionID = list5[randomQuestMapRegion.DungeonRegionIdx];
						}
					}
				}
				list4.Add(mapRegion);
			}
		}
		// Entity regions are filled only after all regions exist. They copy the entity's current
		// position before the moves further down, so an entity that will move on creation is
		// recorded at its earlier spot.
		for (int n = 0; n < questInfo.MapRegionList.Count; n++)
		{
			MapRegion mapRegion4 = list4[n];
			RandomQuestMapRegion randomQuestMapRegion2 = questInfo.MapRegionList[n];
			if (randomQuestMapRegion2.Type == RandomQuestMapRegionType.Entity)
			{
				string entityID3 = list2[randomQuestMapRegion2.EntityIdx];
				MapEntityData entityData5 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID3);
				if (entityData5 != null)
				{
					mapRegion4.MapID = entityData5.LocationID;
					mapRegion4.RegionID = entityData5.RegionID;
				}
			}
		}
		// TraceStage -1 means no stage trace yet, and GetTraceDesc then shows the general trace
		// text.
		questData = new RandomQuestData
		{
			ID = ++this.mUserData.NextQuestID,
			InfoID = questInfo.ID,
			FinishedStage = new List<int>(),
			TriggerList = new List<int>(),
			EntityIDList = list2,
			QuestItemDataList = new List<RandomQuestItemData>(),
			AllianceID = ((list.Count > 0) ? list[0] : null),
			AllianceIDList = list,
			MapRegionList = list4,
			TraceStage = -1
		};
		// Each entity is linked to this quest and given a record with its slot index and starting
		// location. RemoveQuest uses that location to send the entity back, and IsEntityMoveable
		// and NeedsShowMark use the slot index.
		for (int num9 = 0; num9 < list2.Count; num9++)
		{
			string text7 = list2[num9];
			MapEntityData entityData6 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text7);
			if (entityData6 != null)
			{
				this.mUserData.EntityQuestMap[text7] = questData.ID;
				RandomQuestEntityData randomQuestEntityData = new RandomQuestEntityData
				{
					ID = text7,
					EntityIdx = num9,
					SrcMapID = entityData6.LocationID,
					SrcRegionID = entityData6.RegionID,
					Name = entityData6.GetName(),
					GenderName = string.Empty
				};
				CharacterEntity characterEntity3;
				if ((characterEntity3 = (entityData6 as CharacterEntity)) != null)
				{
					Character target2 = characterEntity3.GetTarget<Character>();
					// For character entities the localized gender word is stored, so message
					// formatting does not have to look it up again.
					GenderTypeInfo genderTypeInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(target2.Gender);
					randomQuestEntityData.GenderName = Singleton<LocalizationManager>.Instance.GetText(genderTypeInfo.PersonID);
				}
				this.mUserData.EntityMap[text7] = randomQuestEntityData;
			}
		}
		// One RandomQuestItemData is added per item entry, even when its draw picks nothing, so
		// ItemIdx and RewardItemIdx stay aligned with RandomItemList.
		for (int num10 = 0; num10 < questInfo.RandomItemList.Count; num10++)
		{
			RandomQuestItemInfo randomQuestItemInfo = questInfo.RandomItemList[num10];
			RandomQuestItemData randomQuestItemData = new RandomQuestItemData();
			questData.QuestItemDataList.Add(randomQuestItemData);
			int num11 = 0;
			foreach (KeyValuePair<string, RandomQuestItemWeightItem> keyValuePair in randomQuestItemInfo.WeightItemMap)
			{
				num11 += keyValuePair.Value.Weight;
			}
			// Same manual weighted draw as map regions. If every weight is 0, Range(0, 0) returns
			// 0, no entry satisfies 0 < weight, and ItemInfoID stays unset.
			int num12 = UnityEngine.Random.Range(0, num11);
			foreach (KeyValuePair<string, RandomQuestItemWeightItem> keyValuePair2 in randomQuestItemInfo.WeightItemMap)
			{
				RandomQuestItemWeightItem value = keyValuePair2.Value;
				if (num12 < value.Weight)
				{
					string key = keyValuePair2.Key;
					randomQuestItemData.ItemInfoID = key;
					// The amount range is inclusive: MinAmount 2 and MaxAmount 4 give 2, 3 or 4.
					int num13 = UnityEngine.Random.Range(value.MinAmount, value.MaxAmount + 1);
					randomQuestItemData.Amount = num13;
					// With PlaceType None the item only exists as a record, to be checked by Give
					// stages or handed out as a stage reward. Otherwise a real item is created
					// now.
					if (randomQuestItemInfo.PlaceType != RandomQuestItemPlaceType.None)
					{
						List<ItemData> list6 = ListPool<ItemData>.Get();
						SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(key, list6, num13, 0);
						ItemData itemData = list6[0];
						ListPool<ItemData>.Recycle(list6);
						randomQuestItemData.ItemDataID = itemData.ID;
						if (randomQuestItemInfo.PlaceType == RandomQuestItemPlaceType.MapRegion)
						{
							// The clamp is written back into the definition. PlaceMapRegionIdx 5
							// with three regions becomes 2 and stays 2 for later quests.
							randomQuestItemInfo.PlaceMapRegionIdx = Mathf.Clamp(randomQuestItemInfo.PlaceMapRegionIdx, 0, list4.Count - 1);
							MapRegion mapRegion5 = list4[randomQuestItemInfo.PlaceMapRegionIdx];
							List<MapEntityData> list7 = SingletonMonoBehaviour<ItemModel>.Instance.DropItemInMap(itemData, num13, mapRegion5.MapID, mapRegion5.RegionID);
							// The dropped map entities are remembered so that RemoveQuest can
							// destroy them when the quest ends.
							randomQuestItemData.EntityList = new List<string>();
							for (int num14 = 0; num14 < list7.Count; num14++)
							{
								MapEntityData mapEntityData3 = list7[num14];
								randomQuestItemData.EntityList.Add(mapEntityData3.ID);
							}
						}
						else if (randomQuestItemInfo.PlaceType == RandomQuestItemPlaceType.EntityBackpack)
						{
							// Also clamped into the definition, here against the quest's entity
							// count.
							randomQuestItemInfo.PlaceEntityIdx = Mathf.Clamp(randomQuestItemInfo.PlaceEntityIdx, 0, questData.EntityIDList.Count - 1);
							string entityID4 = questData.EntityIDList[randomQuestItemInfo.PlaceEntityIdx];
							MapEntityData entityData7 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID4);
							CharacterEntity characterEntity4;
							if ((characterEntity4 = (entityData7 as CharacterEntity)) != null)
							{
								Character target3 = characterEntity4.GetTarget<Character>();
								if (target3 != null)
								{
									target3.AddItemIdToBackpack(itemData.ID);
								}
							}
							else
							{
								EnvironmentEntity environmentEntity;
								if ((environmentEntity = (entityData7 as EnvironmentEntity)) != null)
								{
									environmentEntity.BackPackList.Add(itemData.ID);
								}
							}
						}
					}
					break;
				}
				num12 -= value.Weight;
			}
		}
		// Entities created for this quest move to the region at their MapRegionIdx. Entities that
		// already existed move only when MoveOnCreate is set and MovePositionIdx is within the
		// regions.
		for (int num15 = 0; num15 < questInfo.EntityInfoList.Count; num15++)
		{
			RandomQuestEntityInfo randomQuestEntityInfo5 = questInfo.EntityInfoList[num15];
			string entityID5 = list2[num15];
			MapEntityData entityData8 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID5);
			if (entityData8 != null)
			{
				if (randomQuestEntityInfo5.Type == RandomQuestEntityType.EntityInfo || randomQuestEntityInfo5.Type == RandomQuestEntityType.RandomNewFamilyChr || randomQuestEntityInfo5.Type == RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance)
				{
					MapRegion mapRegion6 = list4[randomQuestEntityInfo5.MapRegionIdx];
					SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapRegion6.MapID, mapRegion6.RegionID, entityData8);
				}
				else if (randomQuestEntityInfo5.MoveOnCreate && list4.Count > randomQuestEntityInfo5.MovePositionIdx)
				{
					MapRegion mapRegion7 = list4[randomQuestEntityInfo5.MovePositionIdx];
					SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapRegion7.MapID, mapRegion7.RegionID, entityData8);
				}
			}
		}
		// questData.TriggerList stays index-aligned with the definition's TriggerList. -1 marks a
		// slot that is not registered or failed to register, and RemoveQuest skips those.
		for (int num16 = 0; num16 < questInfo.TriggerList.Count; num16++)
		{
			RandomQuestTriggerInfo randomQuestTriggerInfo = questInfo.TriggerList[num16];
			if (randomQuestTriggerInfo.AutoRegister)
			{
				Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
				context.SetObjectArg(ContextArgType.TriggerRandomQuest, questData);
				DynamicTrigger dynamicTrigger;
				if (SingletonMonoBehaviour<TriggerModel>.Instance.TryAddDynamicTrigger(questInfo.ModID, randomQuestTriggerInfo.TriggerID, context, null, out dynamicTrigger))
				{
					questData.TriggerList.Add(dynamicTrigger.ID);
					// TriggerQuestMap lets GetQuestDataByTriggerID find the quest from a dynamic
					// trigger ID.
					this.mUserData.TriggerQuestMap[dynamicTrigger.ID] = questData.ID;
				}
				else
				{
					questData.TriggerList.Add(-1);
				}
				SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
			}
			else
			{
				questData.TriggerList.Add(-1);
			}
		}
		// The generate trigger runs once with the quest in its context. At this point the quest is
		// not yet in QuestDataMap, so lookups by quest ID made from it find nothing.
		if (questInfo.GenerateTriggerIdx >= 0 && questInfo.GenerateTriggerIdx < questInfo.TriggerList.Count)
		{
			RandomQuestTriggerInfo randomQuestTriggerInfo2 = questInfo.TriggerList[questInfo.GenerateTriggerIdx];
			string triggerID = randomQuestTriggerInfo2.TriggerID;
			Context context2 = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
			context2.SetObjectArg(ContextArgType.TriggerRandomQuest, questData);
			SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(triggerID, false, context2, false);
			SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context2);
		}
		string text8 = null;
		// The generation text is built once and reused for the Message record below when both
		// attributes are set.
		if (questInfo.CheckAttributes(RandomQuestAttribute.MsgBox))
		{
			text8 = this.GetGenDesc(questData);
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new object[]
			{
				new PromptData
				{
					Content = text8,
					Buttons = PromptButton.Yes,
					YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
				}
			});
		}
		this.mUserData.QuestDataMap[questData.ID] = questData;
		if (questInfo.CheckAttributes(RandomQuestAttribute.Message))
		{
			if (text8 == null)
			{
				text8 = this.GetGenDesc(questData);
			}
			SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, text8);
		}
		// Auto start goes through the stage queue. Its EndTime is assigned only afterwards, so a
		// ResetDuration applied by a stage handled right away is then overwritten.
		if (questInfo.CheckAttributes(RandomQuestAttribute.AutoStart))
		{
			this.SetQuestStage(questData, 0);
		}
		// Random.Range with ints excludes the maximum: DurationMin 192 and DurationMax 288 give an
		// end 192 to 287 quarters from now.
		questData.EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + UnityEngine.Random.Range(questInfo.DurationMin, questInfo.DurationMax);
		return true;
	}

	/// <summary>
	/// Undoes a quest: unregisters its dynamic triggers, unlinks its entities and sends back,
	/// refreshes or destroys them, destroys its dropped item entities, removes the quest, updates
	/// the trace panel if traced and lowers its group counts. Unknown IDs are ignored.
	/// </summary>
	public void RemoveQuest(int questID)
	{
		RandomQuestData questData = this.GetQuestData(questID);
		if (questData != null)
		{
			RandomQuestInfo questInfo = this.GetQuestInfo(questData.InfoID);
			for (int i = 0; i < questData.TriggerList.Count; i++)
			{
				int num = questData.TriggerList[i];
				if (num != -1)
				{
					SingletonMonoBehaviour<TriggerModel>.Instance.RemoveDynamicTrigger(num);
					this.mUserData.TriggerQuestMap.Remove(num);
				}
			}
			for (int j = 0; j < questData.EntityIDList.Count; j++)
			{
				string text = questData.EntityIDList[j];
				RandomQuestEntityInfo randomQuestEntityInfo = null;
				if (questInfo != null && questInfo.EntityInfoList.Count > j)
				{
					randomQuestEntityInfo = questInfo.EntityInfoList[j];
				}
				int num2;
				// The entity-to-quest link is removed only if it still points to this quest, so an
				// entity that another quest has since taken keeps that quest's link.
				if (this.mUserData.EntityQuestMap.TryGetValue(text, out num2) && num2 == questID)
				{
					this.mUserData.EntityQuestMap.Remove(text);
				}
				RandomQuestEntityData randomQuestEntityData;
				if (this.mUserData.EntityMap.TryGetValue(text, out randomQuestEntityData))
				{
					this.mUserData.EntityMap.Remove(text);
				}
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
				// Entities that existed before the quest return to their recorded start when
				// ReturnOnEnd is set, they are not a follower and the start is known; otherwise
				// the map item is refreshed. If the definition is gone, every entity takes the
				// destroy branch below.
				if (randomQuestEntityInfo != null && randomQuestEntityInfo.Type != RandomQuestEntityType.EntityInfo && randomQuestEntityInfo.Type != RandomQuestEntityType.RandomNewFamilyChr && randomQuestEntityInfo.Type != RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance)
				{
					if (entityData != null && randomQuestEntityData != null)
					{
						if (randomQuestEntityInfo.ReturnOnEnd && !SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(text) && !string.IsNullOrEmpty(randomQuestEntityData.SrcMapID) && !string.IsNullOrEmpty(randomQuestEntityData.SrcRegionID))
						{
							SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(randomQuestEntityData.SrcMapID, randomQuestEntityData.SrcRegionID, entityData);
						}
						else
						{
							EventDispatcher.Broadcast<string>("Map.RefreshEntityItem", text);
						}
					}
				}
				else
				{
					Character character = (entityData != null) ? entityData.GetTarget<Character>() : null;
					// Created entities are destroyed unless they are characters who joined the
					// school meanwhile.
					if (character == null || !character.IsJoinedSchool())
					{
						SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(text, false);
					}
				}
			}
			for (int k = 0; k < questData.QuestItemDataList.Count; k++)
			{
				RandomQuestItemData randomQuestItemData = questData.QuestItemDataList[k];
				if (randomQuestItemData.EntityList != null)
				{
					for (int l = 0; l < randomQuestItemData.EntityList.Count; l++)
					{
						string entityID = randomQuestItemData.EntityList[l];
						SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID, false);
					}
				}
			}
			this.mUserData.QuestDataMap.Remove(questID);
			if (questData.Tracing)
			{
				EventDispatcher.Broadcast<PanelTraceLog.UpdateType, RandomQuestData>("TraceLog.UpdateRandomQuest", PanelTraceLog.UpdateType.Remove, questData);
			}
			RandomQuestModel.GroupQuest orAdd;
			// questInfo may be null here, and TryGetGroupQuest then returns false, so no count is
			// changed.
			if (this.TryGetGroupQuest(questInfo, out orAdd))
			{
				orAdd.ModifyCount(questInfo.ID, -1);
			}
		}
	}

	public RandomQuestData GetQuestDataByTriggerID(int triggerID)
	{
		int questID;
		if (this.mUserData.TriggerQuestMap.TryGetValue(triggerID, out questID))
		{
			return this.GetQuestData(questID);
		}
		return null;
	}

	/// <summary>
	/// Entities outside any quest are always movable. Movement is refused when the quest has the
	/// ForbidMove attribute or the entity's own slot sets ForbidMove.
	/// </summary>
	public bool IsEntityMoveable(string entityID)
	{
		RandomQuestData questDataByEntityID = this.GetQuestDataByEntityID(entityID);
		if (questDataByEntityID != null)
		{
			RandomQuestInfo questInfo = this.GetQuestInfo(questDataByEntityID.InfoID);
			if (questInfo != null)
			{
				if (questInfo.CheckAttributes(RandomQuestAttribute.ForbidMove))
				{
					return false;
				}
				RandomQuestEntityData questEntityData = this.GetQuestEntityData(entityID);
				if (questEntityData != null && questInfo.EntityInfoList != null && questInfo.EntityInfoList.Count > questEntityData.EntityIdx && questInfo.EntityInfoList[questEntityData.EntityIdx].ForbidMove)
				{
					return false;
				}
			}
		}
		return true;
	}

	public RandomQuestData GetQuestDataByEntityID(string entityID)
	{
		if (string.IsNullOrEmpty(entityID))
		{
			return null;
		}
		int questID;
		if (this.mUserData.EntityQuestMap.TryGetValue(entityID, out questID))
		{
			return this.GetQuestData(questID);
		}
		return null;
	}

	public RandomQuestEntityData GetQuestEntityData(string entityID)
	{
		if (!string.IsNullOrEmpty(entityID))
		{
			RandomQuestEntityData result;
			this.mUserData.EntityMap.TryGetValue(entityID, out result);
			return result;
		}
		return null;
	}

	public bool IsQuestEntity(string entityID)
	{
		if (string.IsNullOrEmpty(entityID))
		{
			return false;
		}
		// Either map is enough, so an entity still linked in only one of them counts as a quest
		// entity.
		return this.mUserData.EntityMap.ContainsKey(entityID) || this.mUserData.EntityQuestMap.ContainsKey(entityID);
	}

	/// <summary>
	/// True when the entity's slot shows a mark and at least one stage is waiting for that slot.
	/// Such a stage has an interaction, its PreStage (-1 for none) is finished, and it is
	/// repeatable or not yet finished.
	/// </summary>
	public bool NeedsShowMark(string entityId)
	{
		int questID;
		if (!this.mUserData.EntityQuestMap.TryGetValue(entityId, out questID))
		{
			return false;
		}
		RandomQuestEntityData questEntityData;
		if (!this.mUserData.EntityMap.TryGetValue(entityId, out questEntityData))
		{
			return false;
		}
		RandomQuestData questData = this.GetQuestData(questID);
		RandomQuestInfo questInfo = this.GetQuestInfo((questData != null) ? questData.InfoID : null);
		if (questInfo == null)
		{
			return false;
		}
		RandomQuestEntityInfo entityInfo;
		if (!questInfo.TryGetEntityInfo(questEntityData.EntityIdx, out entityInfo))
		{
			return false;
		}
		if (entityInfo.ShowMark)
		{
			for (int i = questInfo.QuestStages.Count - 1; i >= 0; i--)
			{
				RandomQuestStage stage = questInfo.QuestStages[i];
				if (stage.EntityIdx != questEntityData.EntityIdx)
				{
					continue;
				}
				if (stage.InteractionType == RandomQuestInteractionType.None)
				{
					continue;
				}
				if (stage.PreStage != -1 && !questData.FinishedStage.Contains(stage.PreStage))
				{
					continue;
				}
				if (!stage.Repeat && questData.FinishedStage.Contains(i))
				{
					continue;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when the interaction advanced a quest. For Dialog, args[0] is the dialog ID and
	/// args[1] the option index. For Give, args[0] is either an ItemData or an int amount of money.
	/// Other types need a matching stage on the entity's quest.
	/// </summary>
	public bool TryInteraction(RandomQuestInteractionType interactionType, string entityID, params object[] args)
	{
		bool result = false;
		if (interactionType == RandomQuestInteractionType.Dialog)
		{
			// The ID has the form built in ProcessQuestQueue, so "rq_12_3" splits into quest 12
			// and stage 3. Fewer than three parts is not treated as a quest dialog.
			string[] array = (args[0] as string).Split(new char[]
			{
				'_'
			});
			if (array.Length < 3)
			{
				return result;
			}
			int questId = int.Parse(array[1]);
			int stageIdx = int.Parse(array[2]);
			int dialogOptionIndex = (int)args[1];
			RandomQuestData questData = this.GetQuestData(questId);
			RandomQuestStage stage = this.GetQuestInfo(questData.InfoID).GetStage(stageIdx);
			RandomStageDialogOption randomStageDialogOption = stage.DialogOptionList[dialogOptionIndex];
			result = true;
			// The open dialog's stage is still at the head of the queue, because ProcessQuestQueue
			// does not finish dialog stages. It is finished and dequeued first, then the chosen
			// option's next stage is queued.
			this.OnStageFinish();
			this.SetQuestStage(questData, randomStageDialogOption.NextStage);
		}
		else if (interactionType != RandomQuestInteractionType.None)
		{
			int questID;
			if (this.mUserData.EntityQuestMap.TryGetValue(entityID, out questID))
			{
				RandomQuestData questData2 = this.GetQuestData(questID);
				RandomQuestInfo questInfo = this.GetQuestInfo(questData2.InfoID);
				// Stages are scanned from last to first and the first match wins. A match needs
				// its prerequisite finished, to be repeatable or unfinished, the same interaction
				// type, and its entity slot to be this entity; a slot outside the list accepts any
				// entity.
				for (int i = questInfo.QuestStages.Count - 1; i >= 0; i--)
				{
					RandomQuestStage randomQuestStage = questInfo.QuestStages[i];
					if ((randomQuestStage.PreStage == -1 || questData2.FinishedStage.Contains(randomQuestStage.PreStage)) && (randomQuestStage.Repeat || !questData2.FinishedStage.Contains(i)) && interactionType == randomQuestStage.InteractionType && (randomQuestStage.EntityIdx < 0 || randomQuestStage.EntityIdx >= questData2.EntityIDList.Count || !(questData2.EntityIDList[randomQuestStage.EntityIdx] != entityID)))
					{
						if (randomQuestStage.EventTriggerIdx >= 0 && randomQuestStage.EventTriggerIdx < questInfo.TriggerList.Count)
						{
							RandomQuestTriggerInfo randomQuestTriggerInfo = questInfo.TriggerList[randomQuestStage.EventTriggerIdx];
							Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
							context.SetObjectArg(ContextArgType.TriggerRandomQuest, questData2);
							// A stage with an event trigger is used only if that trigger returns
							// true; otherwise the scan moves on to earlier stages.
							bool flag = SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(randomQuestTriggerInfo.TriggerID, false, context, false);
							SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
							if (!flag)
							{
								continue;
							}
						}
						RandomQuestInteractionType randomQuestInteractionType = interactionType;
						if (randomQuestInteractionType != RandomQuestInteractionType.Give)
						{
							result = true;
							this.SetQuestStage(questData2, i);
						}
						else
						{
							if (randomQuestStage.ItemIdx >= 0 && questData2.QuestItemDataList.Count > randomQuestStage.ItemIdx)
							{
								RandomQuestItemData randomQuestItemData = questData2.QuestItemDataList[randomQuestStage.ItemIdx];
								ItemData itemData;
								if ((itemData = (args[0] as ItemData)) != null)
								{
									if (randomQuestItemData.ItemInfoID != SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID)
									{
										ItemInfo itemInfo;
										SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfo);
										// Stackable items match by info ID and non-stackable ones
										// by exact item ID. Either way the offered stack must hold
										// at least the required amount, and exactly that amount is
										// consumed.
										if (((itemInfo.MaxStack > 1 && randomQuestItemData.ItemInfoID == itemData.InfoID) || (itemInfo.MaxStack == 1 && randomQuestItemData.ItemDataID == itemData.ID)) && itemData.Amount >= randomQuestItemData.Amount)
										{
											result = true;
											SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, itemData.ID, randomQuestItemData.Amount, MsgShowType.FloatText);
											this.SetQuestStage(questData2, i);
										}
									}
								}
								else
								{
									int num = (int)args[0];
									// args[0] is the money on hand. With a requirement of 50 and
									// 80 held, 50 is deducted and the stage is set.
									if (randomQuestItemData.ItemInfoID == SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID && randomQuestItemData.Amount <= num)
									{
										result = true;
										SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-randomQuestItemData.Amount, MsgShowType.All);
										this.SetQuestStage(questData2, i);
									}
								}
							}
						}
						if (result)
						{
							break;
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// A stage index of -1 means no stage and is ignored. The stage is marked finished and current
	/// at once, before its content is shown.
	/// </summary>
	public void SetQuestStage(RandomQuestData questData, int stageIdx)
	{
		if (questData == null)
		{
			return;
		}
		if (stageIdx == -1)
		{
			return;
		}
		questData.FinishedStage.Add(stageIdx);
		questData.Stage = stageIdx;
		this.QuestQueue.Enqueue(new KeyValuePair<int, int>(questData.ID, stageIdx));
		// Processing starts only when this entry is the only one queued. If another stage is still
		// showing, the new one waits, and OnStageFinish drains the queue in order.
		if (this.QuestQueue.Count == 1)
		{
			this.ProcessQuestQueue();
		}
	}

	/// <summary>
	/// Shows the head stage without dequeuing it. A QuestMessage stage finishes when the message
	/// panel calls OnFinish, a Dialog stage finishes through TryInteraction, and any other stage
	/// writes its messages as records and finishes at once.
	/// </summary>
	private void ProcessQuestQueue()
	{
		KeyValuePair<int, int> keyValuePair = this.QuestQueue.Peek();
		int key = keyValuePair.Key;
		RandomQuestData questData = this.GetQuestData(key);
		RandomQuestInfo questInfo = this.GetQuestInfo(questData.InfoID);
		int value = keyValuePair.Value;
		RandomQuestStage randomQuestStage = questInfo.QuestStages[value];
		if (randomQuestStage.ContentType == (int)RandomQuestStageContentType.QuestMessage)
		{
			if (randomQuestStage.MessageList != null && randomQuestStage.MessageList.Count > 0)
			{
				QuestMessageData questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Quest);
				questMessageData.OnFinish = new Action(this.OnStageFinish);
				LanguageData stageLanguageData = questInfo.GetStageLanguageData(value);
				for (int i = 0; i < randomQuestStage.MessageList.Count; i++)
				{
					RandomStageMessage randomStageMessage = randomQuestStage.MessageList[i];
					// Each message picks one text key by weight from that message's own weight map
					// and reads it from the stage's language data.
					string randomByWeight = Custom.Util.GetRandomByWeight<string>(randomStageMessage.TextWeightMap);
					string text = stageLanguageData.GetText(randomByWeight);
					string text2 = null;
					if (randomStageMessage.EntityIdx >= 0 && questData.EntityIDList.Count > randomStageMessage.EntityIdx)
					{
						text2 = questData.EntityIDList[randomStageMessage.EntityIdx];
					}
					else if (randomStageMessage.EntityIdx == -2)
					{
						text2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
					}
					text = this.FormatMsg(text, questData, text2);
					questMessageData.AddMessage(text2, text);
				}
				SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessageData);
			}
			else
			{
				this.OnStageFinish();
			}
		}
		else if (randomQuestStage.ContentType == (int)RandomQuestStageContentType.Dialog)
		{
			if (randomQuestStage.DialogOptionList != null && randomQuestStage.DialogOptionList.Count > 0)
			{
				string text3 = null;
				if (randomQuestStage.EntityIdx >= 0 && randomQuestStage.EntityIdx < questData.EntityIDList.Count)
				{
					text3 = questData.EntityIDList[randomQuestStage.EntityIdx];
				}
				// Encodes quest and stage into the dialog ID, e.g. "rq_12_3". TryInteraction
				// splits this on '_' to find the stage again.
				string dialogID = Singleton<LocalizationManager>.Instance.Format("rq_{0}_{1}", key.ToString(), value.ToString());
				LanguageData stageLanguageData2 = questInfo.GetStageLanguageData(value);
				string text4 = stageLanguageData2.GetText("DialogTitle");
				string content = this.FormatMsg(text4, questData, text3);
				int chrID = -1;
				// Without a speaking character the dialog gets chrID -1.
				CharacterEntity characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text3) as CharacterEntity;
				if (text3 != null && characterEntity != null)
				{
					chrID = characterEntity.TargetID;
				}
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new object[]
				{
					new DialogData
					{
						Content = content,
						DialogID = dialogID,
						Type = DialogType.RandomQuest,
						ChrID = chrID
					}
				});
				for (int j = 0; j < randomQuestStage.DialogOptionList.Count; j++)
				{
					RandomStageDialogOption randomStageDialogOption = randomQuestStage.DialogOptionList[j];
					// An option whose condition trigger fails gets no button. Buttons keep their
					// original index j, so TryInteraction can index DialogOptionList directly.
					if (!string.IsNullOrEmpty(randomStageDialogOption.ConditionTrigger))
					{
						bool conditionMet = true;
						Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
						context.SetObjectArg(ContextArgType.TriggerRandomQuest, questData);
						if (!SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(randomStageDialogOption.ConditionTrigger, false, context))
						{
							conditionMet = false;
						}
						SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
						if (!conditionMet)
						{
							continue;
						}
					}
					string text5 = stageLanguageData2.GetText(randomStageDialogOption.TextId);
					text5 = this.FormatMsg(text5, questData, text3);
					string text6 = stageLanguageData2.GetText(randomStageDialogOption.TooltipId);
					if (!string.IsNullOrEmpty(text6))
					{
						text6 = this.FormatMsg(text6, questData, text3);
						EventDispatcher.Broadcast<ulong, string, int, string, string>("Dialog.CreateButton", 0UL, dialogID, j, text5, text6);
					}
					else
					{
						EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, dialogID, j, text5);
					}
				}
			}
			else
			{
				this.OnStageFinish();
			}
		}
		else
		{
			if (randomQuestStage.MessageList != null && randomQuestStage.MessageList.Count > 0)
			{
				LanguageData stageLanguageData3 = questInfo.GetStageLanguageData(value);
				for (int k = 0; k < randomQuestStage.MessageList.Count; k++)
				{
					RandomStageMessage randomStageMessage2 = randomQuestStage.MessageList[k];
					string randomByWeight2 = Custom.Util.GetRandomByWeight<string>(randomStageMessage2.TextWeightMap);
					string text7 = stageLanguageData3.GetText(randomByWeight2);
					string text8 = null;
					if (randomStageMessage2.EntityIdx >= 0 && questData.EntityIDList.Count > randomStageMessage2.EntityIdx)
					{
						text8 = questData.EntityIDList[randomStageMessage2.EntityIdx];
					}
					else if (randomStageMessage2.EntityIdx == -2)
					{
						text8 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
					}
					text7 = this.FormatMsg(text7, questData, text8);
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text7);
				}
			}
			this.OnStageFinish();
		}
	}

	/// <summary>
	/// The speaker is the given entity's character, if it is one, and the target is the leader.
	/// Dialogue placeholders are filled first, then quest placeholders.
	/// </summary>
	private string FormatMsg(string srcMsg, RandomQuestData questData, string entityID)
	{
		Character target = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
		Character character = null;
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		if (entityData != null && entityData is CharacterEntity)
		{
			character = entityData.GetTarget<Character>();
		}
		srcMsg = TextFormater.FormatDialogueText(srcMsg, character, target, -1);
		srcMsg = TextFormater.FormatRandomQuestText(srcMsg, questData);
		return srcMsg;
	}

	/// <summary>
	/// Applies the head stage's effects in order: reward item, prestige, potential, favor, alliance
	/// relation, finish trigger, dynamic triggers, hold, duration, trace state, end or next stage.
	/// It then broadcasts, dequeues and processes the next queued stage.
	/// </summary>
	private void OnStageFinish()
	{
		PanelTraceLog.UpdateType type = PanelTraceLog.UpdateType.Refresh;
		KeyValuePair<int, int> keyValuePair = this.QuestQueue.Peek();
		int key = keyValuePair.Key;
		RandomQuestData questData = this.GetQuestData(key);
		int value = keyValuePair.Value;
		RandomQuestInfo questInfo = this.GetQuestInfo(questData.InfoID);
		RandomQuestStage randomQuestStage = questInfo.QuestStages[value];
		if (randomQuestStage.RewardItemIdx >= 0 && randomQuestStage.RewardItemIdx < questData.QuestItemDataList.Count)
		{
			RandomQuestItemData questItemData = questData.QuestItemDataList[randomQuestStage.RewardItemIdx];
			List<ItemData> rewardItems;
			using (ListPool<ItemData>.Block(out rewardItems))
			{
				SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(questItemData.ItemInfoID, rewardItems, questItemData.Amount, 0);
				for (int i = 0; i < rewardItems.Count; i++)
				{
					ItemData itemData = rewardItems[i];
					SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, itemData.Amount, MsgShowType.All);
				}
			}
		}
		if (randomQuestStage.Prestige != 0)
		{
			SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(randomQuestStage.Prestige, MsgShowType.Record, -1);
		}
		if (randomQuestStage.Potential != 0)
		{
			// Potential goes to every character listed as dispatched in the map user data, with
			// one summary message.
			foreach (int chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
			{
				Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
				chrByID.AddPotential(randomQuestStage.Potential, false);
			}
			SingletonMonoBehaviour<RecordModel>.Instance.ShowTravePotentialGainMsg(randomQuestStage.Potential);
		}
		MapEntityData mapEntityData = null;
		// mapEntityData is set only here, so the alliance fallback below uses the stage entity
		// only when Favor is nonzero.
		if (randomQuestStage.Favor != 0)
		{
			if (randomQuestStage.EntityIdx >= 0 && randomQuestStage.EntityIdx < questData.EntityIDList.Count)
			{
				string entityID = questData.EntityIDList[randomQuestStage.EntityIdx];
				mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
				CharacterEntity characterEntity;
				if (mapEntityData != null && (characterEntity = (mapEntityData as CharacterEntity)) != null)
				{
					characterEntity.ChangeImpressionOfLeader(randomQuestStage.Favor, true, MsgShowType.Record);
				}
			}
		}
		if (randomQuestStage.AllianceRelation != 0)
		{
			string text = null;
			// The alliance is the quest's first chosen alliance. Without one, it falls back to the
			// stage entity's character's alliance.
			if (!string.IsNullOrEmpty(questData.AllianceID))
			{
				text = questData.AllianceID;
			}
			else if (mapEntityData != null)
			{
				Character target = mapEntityData.GetTarget<Character>();
				text = target.Alliance;
			}
			if (!string.IsNullOrEmpty(text))
			{
				// The sign chooses the mode and the magnitude is passed: -15 becomes Decrease by
				// 15.
				if (randomQuestStage.AllianceRelation > 0)
				{
					SingletonMonoBehaviour<SchoolModel>.Instance.ChangeAllianceRelationValue(text, randomQuestStage.AllianceRelation, ValueAlterMode.Increase, MsgShowType.Record, true);
				}
				else
				{
					SingletonMonoBehaviour<SchoolModel>.Instance.ChangeAllianceRelationValue(text, -randomQuestStage.AllianceRelation, ValueAlterMode.Decrease, MsgShowType.Record, true);
				}
			}
		}
		if (randomQuestStage.FinishTriggerIdx >= 0 && questInfo.TriggerList.Count > randomQuestStage.FinishTriggerIdx)
		{
			RandomQuestTriggerInfo randomQuestTriggerInfo = questInfo.TriggerList[randomQuestStage.FinishTriggerIdx];
			string triggerID = randomQuestTriggerInfo.TriggerID;
			Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
			context.SetObjectArg(ContextArgType.TriggerRandomQuest, questData);
			SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(triggerID, false, context, false);
			SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
		}
		if (randomQuestStage.DynamicTriggerList != null)
		{
			foreach (int num2 in randomQuestStage.DynamicTriggerList)
			{
				if (num2 >= 0 && questInfo.TriggerList.Count > num2)
				{
					Context context2 = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
					context2.SetObjectArg(ContextArgType.TriggerRandomQuest, questData);
					RandomQuestTriggerInfo randomQuestTriggerInfo2 = questInfo.TriggerList[num2];
					string triggerID2 = randomQuestTriggerInfo2.TriggerID;
					DynamicTrigger dynamicTrigger;
					if (SingletonMonoBehaviour<TriggerModel>.Instance.TryAddDynamicTrigger(questInfo.ModID, triggerID2, context2, null, out dynamicTrigger))
					{
						// The new trigger ID goes into the slot matching its index in the
						// definition. With TriggerList count 2 and index 5, -1 is added at 2, 3
						// and 4 and the ID at 5.
						if (num2 < questData.TriggerList.Count)
						{
							questData.TriggerList[num2] = dynamicTrigger.ID;
						}
						else
						{
							for (int j = questData.TriggerList.Count; j < num2; j++)
							{
								questData.TriggerList.Add(-1);
							}
							questData.TriggerList.Add(dynamicTrigger.ID);
						}
						this.mUserData.TriggerQuestMap[dynamicTrigger.ID] = questData.ID;
					}
					SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context2);
				}
			}
		}
		// OpenHold wins when both hold flags are set. A held quest is skipped by the expiry pass
		// in OnQuarterChanged.
		if (randomQuestStage.OpenHold)
		{
			questData.Hold = true;
		}
		else if (randomQuestStage.CloseHold)
		{
			questData.Hold = false;
		}
		if (randomQuestStage.ResetDuration)
		{
			questData.EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + UnityEngine.Random.Range(questInfo.DurationMin, questInfo.DurationMax);
		}
		// Turning tracing on reports Add to the panel, or Refresh if the quest was already traced.
		// Turning it off reports Remove. TraceStage records which stage's trace text and markers
		// apply.
		if (randomQuestStage.OpenTrace)
		{
			if (questData.Tracing)
			{
				type = PanelTraceLog.UpdateType.Refresh;
			}
			else
			{
				type = PanelTraceLog.UpdateType.Add;
			}
			questData.Tracing = true;
			questData.TraceStage = value;
		}
		else if (randomQuestStage.CloseTrace)
		{
			questData.Tracing = false;
			questData.TraceStage = value;
			type = PanelTraceLog.UpdateType.Remove;
		}
		else if (randomQuestStage.RefreshTrace && questData.Tracing)
		{
			type = PanelTraceLog.UpdateType.Refresh;
		}
		// An end stage counts a finished quest for the school and removes the quest. questData
		// remains referenced, so the Remove broadcast below still carries it.
		if (randomQuestStage.EndStage)
		{
			SingletonMonoBehaviour<SchoolModel>.Instance.AddRandomQuestCount(1);
			type = PanelTraceLog.UpdateType.Remove;
			this.RemoveQuest(key);
		}
		// NextStage must be above 0, so stage 0 can never follow through this path. The next stage
		// is queued while this entry is still the head, so it runs only after the dequeue below.
		if (!randomQuestStage.EndStage && randomQuestStage.NextStage > 0 && randomQuestStage.NextStage < questInfo.QuestStages.Count)
		{
			this.SetQuestStage(questData, randomQuestStage.NextStage);
		}
		// The trace panel is updated before dequeuing, so listeners still see this stage as the
		// queue head.
		EventDispatcher.Broadcast<PanelTraceLog.UpdateType, RandomQuestData>("TraceLog.UpdateRandomQuest", type, questData);
		this.QuestQueue.Dequeue();
		if (this.QuestQueue.Count > 0)
		{
			this.ProcessQuestQueue();
		}
	}

	public string GetGenDesc(RandomQuestData questData)
	{
		return TextFormater.FormatRandomQuestText(this.GetQuestInfo(questData.InfoID).GetGenDesc(), questData);
	}

	/// <summary>
	/// TraceStage -1 uses the definition's general trace text; otherwise the traced stage's trace
	/// log text is used.
	/// </summary>
	public string GetTraceDesc(RandomQuestData questData)
	{
		RandomQuestInfo questInfo = this.GetQuestInfo(questData.InfoID);
		if (questData.TraceStage == -1)
		{
			return TextFormater.FormatRandomQuestText(questInfo.GetTraceDesc(), questData);
		}
		return TextFormater.FormatRandomQuestText(questInfo.GetStageTraceLog(questData.TraceStage), questData);
	}

	/// <summary>
	/// enroll flags the owning quest when any of its entities is destroyed; otherwise only the
	/// quest's first entity does. Flagged quests are removed at the next quarter unless on Hold.
	/// </summary>
	public void OnEntityDestructed(string entityID, bool enroll = false)
	{
		RandomQuestData questDataByEntityID = this.GetQuestDataByEntityID(entityID);
		if (questDataByEntityID != null)
		{
			if (enroll)
			{
				questDataByEntityID.WaitingToRemove = true;
				return;
			}
			if (questDataByEntityID.EntityIDList.Count > 0 && questDataByEntityID.EntityIDList[0] == entityID)
			{
				questDataByEntityID.WaitingToRemove = true;
			}
		}
	}

	/// <summary>
	/// Fills questMap with region ID → quest IDs for the markers of traced quests in one location.
	/// New lists come from ListPool, and a quest is added once per marker, so it can appear twice
	/// under one region.
	/// </summary>
	public void GetQuestMapInLocation(string locationID, Dictionary<string, List<int>> questMap)
	{
		foreach (KeyValuePair<int, RandomQuestData> keyValuePair in this.mUserData.QuestDataMap)
		{
			RandomQuestData value = keyValuePair.Value;
			RandomQuestInfo questInfo = this.GetQuestInfo(value.InfoID);
			if (questInfo != null && value != null && value.Tracing)
			{
				// With no stage traced, markers come from entity slots with AskPos and from map
				// regions with TracePos. Otherwise the traced stage decides, and trace entities
				// take precedence over trace positions.
				if (value.TraceStage == -1)
				{
					for (int i = 0; i < value.EntityIDList.Count; i++)
					{
						if (i < questInfo.EntityInfoList.Count)
						{
							RandomQuestEntityInfo randomQuestEntityInfo = questInfo.EntityInfoList[i];
							if (randomQuestEntityInfo.AskPos)
							{
								MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(value.EntityIDList[i]);
								if (entityData != null && entityData.LocationID == locationID)
								{
									List<int> list;
									if (!questMap.TryGetValue(entityData.RegionID, out list))
									{
										list = ListPool<int>.Get();
										questMap[entityData.RegionID] = list;
									}
									list.Add(keyValuePair.Key);
								}
							}
						}
					}
					for (int j = 0; j < value.MapRegionList.Count; j++)
					{
						if (j < questInfo.MapRegionList.Count)
						{
							RandomQuestMapRegion randomQuestMapRegion = questInfo.MapRegionList[j];
							if (randomQuestMapRegion.TracePos)
							{
								MapRegion mapRegion = value.MapRegionList[j];
								// Hidden regions and regions on other maps get no marker.
								if (!mapRegion.Hide && !(mapRegion.MapID != locationID))
								{
									List<int> list2;
									if (!questMap.TryGetValue(mapRegion.RegionID, out list2))
									{
										list2 = ListPool<int>.Get();
										questMap[mapRegion.RegionID] = list2;
									}
									list2.Add(keyValuePair.Key);
								}
							}
						}
					}
				}
				else
				{
					RandomQuestStage stage = questInfo.GetStage(value.TraceStage);
					if (stage != null)
					{
						if (stage.HasTraceEntity)
						{
							foreach (int num in stage.TraceEntityList)
							{
								if (num >= 0 && num < value.EntityIDList.Count)
								{
									MapEntityData entityData2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(value.EntityIDList[num]);
									if (entityData2 != null && entityData2.LocationID == locationID)
									{
										List<int> list3;
										if (!questMap.TryGetValue(entityData2.RegionID, out list3))
										{
											list3 = ListPool<int>.Get();
											questMap[entityData2.RegionID] = list3;
										}
										list3.Add(keyValuePair.Key);
									}
								}
							}
						}
						else if (stage.HasTracePos)
						{
							foreach (int num2 in stage.TracePosList)
							{
								if (num2 >= 0 && num2 < value.MapRegionList.Count)
								{
									MapRegion mapRegion2 = value.MapRegionList[num2];
									if (!mapRegion2.Hide && !(mapRegion2.MapID != locationID))
									{
										List<int> list4;
										if (!questMap.TryGetValue(mapRegion2.RegionID, out list4))
										{
											list4 = ListPool<int>.Get();
											questMap[mapRegion2.RegionID] = list4;
										}
										list4.Add(keyValuePair.Key);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	public void SaveInfo()
	{
		SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.RandomQuest);
	}

	/// <summary>
	/// Does nothing for a mod that has no group container.
	/// </summary>
	public void SaveModGroupData(ulong modID)
	{
		RandomQuestGroupGameData data;
		if (this.m_ModGroupGameDataMap.TryGetValue(modID, out data))
		{
			DataType dataTypeByModID = ModManager.GetDataTypeByModID(modID);
			Singleton<DataManager>.Instance.Save(this.mName + "/GroupData", data, dataTypeByModID, null, modID, false);
		}
	}

	/// <summary>
	/// Creates a definition in memory only; SaveQuestInfo writes it. Defaults include weight 10,
	/// duration 192–287 quarters and -1 trigger indices meaning none, plus placeholder texts under
	/// AskDesc and GenDesc. Returns null if the ID exists.
	/// </summary>
	public RandomQuestInfo CreateQuestInfo(string ID, ulong modID)
	{
		if (!this.mQuestInfoMap.ContainsKey(ID))
		{
			RandomQuestInfo randomQuestInfo = new RandomQuestInfo
			{
				ID = ID,
				ModID = modID,
				Name = "新随机任务",
				EntityInfoList = new List<RandomQuestEntityInfo>(),
				TriggerList = new List<RandomQuestTriggerInfo>(),
				QuestStages = new List<RandomQuestStage>(),
				RandomItemList = new List<RandomQuestItemInfo>(),
				AllianceList = new List<RandomQuestAllianceInfo>(),
				MapRegionList = new List<RandomQuestMapRegion>(),
				Weight = 10,
				DurationMin = 192,
				DurationMax = 288,
				ConditionTriggerIdx = -1,
				GenerateTriggerIdx = -1
			};
			LanguageData languageData = new LanguageData
			{
				Type = (int)LocalizationType.RandomQuest,
				ID = ID,
				Map = new Dictionary<string, string>(),
				ChildMap = new Dictionary<string, LanguageData>()
			};
			languageData.SetText("AskDesc", "打听描述");
			languageData.SetText("GenDesc", "创建任务描述");
			randomQuestInfo.SetLanguageData(languageData);
			this.mQuestInfoMap[ID] = randomQuestInfo;
			return randomQuestInfo;
		}
		Debug.Log("已存在");
		return null;
	}

	/// <summary>
	/// Clones a definition under a new, unused ID for the given mod, points its language data at
	/// that ID and saves it at once. An empty target, the same ID or a taken ID returns null.
	/// </summary>
	public RandomQuestInfo DuplicateQuestInfo(RandomQuestInfo questInfo, string targetID, ulong modID)
	{
		if (!string.IsNullOrEmpty(targetID) && questInfo.ID != targetID && !this.mQuestInfoMap.ContainsKey(targetID))
		{
			RandomQuestInfo randomQuestInfo = questInfo.CloneObject(true);
			randomQuestInfo.ID = targetID;
			randomQuestInfo.ModID = modID;
			LanguageData languageData = randomQuestInfo.GetLanguageData();
			languageData.ID = targetID;
			this.mQuestInfoMap[targetID] = randomQuestInfo;
			this.SaveQuestInfo(targetID);
			return randomQuestInfo;
		}
		return null;
	}

	/// <summary>
	/// Appends a stage named after its index and adds a child language entry keyed by that index,
	/// so the fourth stage is "Stage3" with key "3". The -1 fields mean no link.
	/// </summary>
	public RandomQuestStage AddStage(RandomQuestInfo questInfo)
	{
		string text = questInfo.QuestStages.Count.ToString();
		RandomQuestStage randomQuestStage = new RandomQuestStage
		{
			EndStage = false,
			MessageList = new List<RandomStageMessage>(),
			PreStage = -1,
			NextStage = -1,
			InteractionType = RandomQuestInteractionType.None,
			EntityIdx = -1,
			ItemIdx = -1,
			EventTriggerIdx = -1,
			FinishTriggerIdx = -1,
			Name = "Stage" + text,
			RewardItemIdx = -1,
			Repeat = false,
			Prestige = 0,
			AllianceRelation = 0,
			ContentType = (int)RandomQuestStageContentType.QuestMessage,
			Favor = 0
		};
		questInfo.GetLanguageData().ChildMap[text] = new LanguageData
		{
			ID = text,
			Map = new Dictionary<string, string>()
		};
		questInfo.QuestStages.Add(randomQuestStage);
		return randomQuestStage;
	}

	/// <summary>
	/// New regions default to the Entity type with EntityIdx -1, so an entity index must be set
	/// before the quest can build.
	/// </summary>
	public RandomQuestMapRegion AddMapRegion(RandomQuestInfo questInfo)
	{
		RandomQuestMapRegion randomQuestMapRegion = new RandomQuestMapRegion
		{
			Type = RandomQuestMapRegionType.Entity,
			MapRegionWeightList = new List<MapRegion>(),
			EntityIdx = -1
		};
		questInfo.MapRegionList.Add(randomQuestMapRegion);
		return randomQuestMapRegion;
	}

	/// <summary>
	/// Renames a definition: re-keys the map, updates its language ID, saves under the new path,
	/// then deletes the old folder from game data with mod ID 0. Returns false if the IDs are equal
	/// or the target already exists.
	/// </summary>
	public bool SetQuestID(string srcID, string targetID)
	{
		if (srcID != targetID && !this.mQuestInfoMap.ContainsKey(targetID))
		{
			RandomQuestInfo questInfo = this.GetQuestInfo(srcID);
			questInfo.ID = targetID;
			this.mQuestInfoMap.Add(targetID, questInfo);
			this.mQuestInfoMap.Remove(srcID);
			LanguageData languageData = questInfo.GetLanguageData();
			languageData.ID = targetID;
			this.SaveQuestInfo(targetID);
			Singleton<DataManager>.Instance.DeleteDir("RandomQuest/" + srcID, DataType.Game, null, 0UL);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Deletes a definition's folder for its mod and drops it from the map. Running quests that use
	/// it lose their definition and are removed by AfterLoadUserData on the next load.
	/// </summary>
	public void DeleteQuest(string questID)
	{
		RandomQuestInfo randomQuestInfo;
		if (this.mQuestInfoMap.TryGetValue(questID, out randomQuestInfo))
		{
			DataType dataTypeByModID = ModManager.GetDataTypeByModID(randomQuestInfo.ModID);
			Singleton<DataManager>.Instance.DeleteDir("RandomQuest/" + questID, dataTypeByModID, null, randomQuestInfo.ModID);
			this.mQuestInfoMap.Remove(questID);
		}
	}

	/// <summary>
	/// Removes random-item options whose item info does not exist and region options whose map
	/// region does not exist, logging each one removed. This changes the definitions in memory
	/// only.
	/// </summary>
	public void Validate()
	{
		foreach (KeyValuePair<string, RandomQuestInfo> keyValuePair in this.mQuestInfoMap)
		{
			RandomQuestInfo value = keyValuePair.Value;
			foreach (RandomQuestItemInfo randomQuestItemInfo in value.RandomItemList)
			{
				List<string> missingList;
				using (ListPool<string>.Block(out missingList))
				{
					foreach (KeyValuePair<string, RandomQuestItemWeightItem> keyValuePair2 in randomQuestItemInfo.WeightItemMap)
					{
						ItemInfo itemInfo;
						if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(keyValuePair2.Key, out itemInfo))
						{
							missingList.Add(keyValuePair2.Key);
						}
					}
					// Missing keys are removed after the scan, since removing inside the foreach
					// would invalidate the enumerator.
					foreach (string key in missingList)
					{
						randomQuestItemInfo.WeightItemMap.Remove(key);
						Debug.Log("RandomQuest：" + value.ID + "，找不到ItemInfoID：" + key + "，删除该随机物品。");
					}
				}
			}
			foreach (RandomQuestMapRegion randomQuestMapRegion in value.MapRegionList)
			{
				// The loop runs backwards so that RemoveAt does not shift entries still to be
				// checked.
				for (int i = randomQuestMapRegion.MapRegionWeightList.Count - 1; i >= 0; i--)
				{
					MapRegion mapRegion = randomQuestMapRegion.MapRegionWeightList[i];
					RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapRegion.MapID, mapRegion.RegionID);
					if (regionInfo == null)
					{
						randomQuestMapRegion.MapRegionWeightList.RemoveAt(i);
						Debug.LogFormat("{0}：{1}/{2}", new object[]
						{
							value.Name,
							mapRegion.MapID,
							mapRegion.RegionID
						});
					}
				}
			}
		}
	}

	/// <summary>
	/// Saves the mod's group data first, then each definition belonging to that mod.
	/// </summary>
	void IModel.SaveMod(ulong modID)
	{
		this.SaveModGroupData(modID);
		this.SaveAllQuestInfo(modID);
	}

	/// <summary>
	/// Every loaded definition, base game and mods together, keyed by quest ID. Keys are expected
	/// to match each definition's ID.
	/// </summary>
	public Dictionary<string, RandomQuestInfo> mQuestInfoMap = new Dictionary<string, RandomQuestInfo>();

	public RandomQuestModel()
	{
	}

	private ILogService mLogService;

	/// <summary>
	/// State of the current save: running quests, entity and trigger links, timers and group
	/// cooldowns. It is null between UnloadUserData and the next LoadUserData.
	/// </summary>
	public RandomQuestUserData mUserData;

	public RandomQuestGameData mGameData;

	public const string QuestInfoDir = "RandomQuest/";

	public const string QuestInfoPath = "RandomQuest/{0}/{1}";

	/// <summary>
	/// Group definitions per nonzero mod ID. Base-game groups live in mGameData.GroupGameData
	/// instead.
	/// </summary>
	private Dictionary<ulong, RandomQuestGroupGameData> m_ModGroupGameDataMap = new Dictionary<ulong, RandomQuestGroupGameData>();

	/// <summary>
	/// Runtime buckets keyed by (ModID, GroupId), holding the drawable definitions and running
	/// counts. They are not saved and are rebuilt in AfterLoadUserData.
	/// </summary>
	private Dictionary<CompoundKey, RandomQuestModel.GroupQuest> GroupQuestMap = new Dictionary<CompoundKey, RandomQuestModel.GroupQuest>();

	/// <summary>
	/// Pending (quest ID, stage index) pairs. The head is the stage being shown, and it stays
	/// queued until OnStageFinish dequeues it.
	/// </summary>
	private Queue<KeyValuePair<int, int>> QuestQueue = new Queue<KeyValuePair<int, int>>();

	/// <summary>
	/// Tallies for one generation bucket. GroupCount enforces MaxGenerateCount and CreatedCountMap
	/// enforces Unique.
	/// </summary>
	public class GroupQuest
	{
		/// <summary>
		/// The bucket object is kept, so existing references stay valid, while its definitions and
		/// counts start empty.
		/// </summary>
		public void Reset()
		{
			this.GroupCount = 0;
			this.QuestInfos.Clear();
			this.CreatedCountMap = new Dictionary<string, int>();
		}

		/// <summary>
		/// Counts never go below 0: a count of 0 with delta -1 stays 0. The default bucket leaves
		/// GroupCount alone, since the group cap does not apply to it.
		/// </summary>
		public void ModifyCount(string infoId, int delta)
		{
			if (!this.IsDefault)
			{
				this.GroupCount = Mathf.Clamp(this.GroupCount + delta, 0, int.MaxValue);
			}
			int count;
			this.CreatedCountMap.TryGetValue(infoId, out count);
			this.CreatedCountMap[infoId] = Mathf.Clamp(count + delta, 0, int.MaxValue);
		}

		public bool IsDefault;

		public int GroupCount;

		public List<RandomQuestInfo> QuestInfos;

		public Dictionary<string, int> CreatedCountMap;
	}
}

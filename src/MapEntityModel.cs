using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Custom.Distribution;
using ExcelDataReader;
using UnityEngine;

/// <summary>
/// Model for map entities, driven through explicit IModel methods. AfterLoadUserData depends on
/// state left by earlier stages: GameDataEntitySet from LoadUserData, and mGameData from
/// LoadGameData.
/// </summary>
public class MapEntityModel : ModelBase<MapEntityModel>, IModel
{
	/// <summary>
	/// Used only to report load failures; mName is prefixed to each message.
	/// </summary>
	private ILogService mLogService;
	/// <summary>
	/// Per-save state, including the runtime entity dictionary, ID and team counters, removal
	/// records, mate, hostage and spawn data. UnloadUserData sets it to null, and most accessors
	/// dereference it without a check, so they are only usable while a save is loaded.
	/// </summary>
	public MapEntityUserData mUserData;
	/// <summary>
	/// Static tables read here: spawn infos, function data, type texture names, type sort IDs and
	/// the corpse info ID.
	/// </summary>
	public MapEntityGameData mGameData;

	/// <summary>
	/// Creates an empty info dictionary so that lookups before LoadInfo return null instead of
	/// throwing, then subscribes the time, new-game, late-update and mod-unload handlers.
	/// </summary>
	void IModel.InitModel(ILogService logService)
	{
		mLogService = logService;
		mName = "MapEntity";
		mEntityInfoDict = new Dictionary<string, MapEntityInfo>();
		
		// UnloadModGameData treats a mod ID of 0 as "every mod", so this event can strip all mod
		// content at once.
		EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
		
		EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
		EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
		EventDispatcher.AddListener("Time.OnSeasonChanged", OnSeasonChanged);
		EventDispatcher.AddListener("NewGameStepOne", NewGameStepOne);
		EventDispatcher.AddListener("Time.LateUpdate", GameLateUpdate);
	}

	/// <summary>
	/// A failed lookup is only logged; later code that reads mGameData, such as AfterLoadUserData,
	/// would then fail on its first access.
	/// </summary>
	void IModel.LoadGameData()
	{
		if (!GlobalManager.Instance.TryGetGameData(GameDataType.MapEntity, out mGameData))
		{
			mLogService.LogError(mName + "Model 游戏数据加载失败");
		}
		
		// Caches every EntityFunctionType value as an int so that destruction and map changes can
		// walk all function lists without calling Enum.GetValues each time.
		Array values = Enum.GetValues(typeof(EntityFunctionType));
		// Unboxing each boxed enum value straight to int only works while the enum's underlying
		// type is int.
		foreach (int value in values)
		{
			EntityFunctionValues.Add(value);
		}
	}

	/// <summary>
	/// Relative paths handed to DataManager. ModelDataPath is the per-save file, and the formatted
	/// paths take an ID in place of {0}.
	/// </summary>
	const string ModelDataPath = "MapEntity/MapEntity";
	/// <summary>
	/// Each info lives in a folder named after its ID, holding a file of the same name; ID "x"
	/// becomes "MapEntity/MapEntityInfo/x/x". This is why GetModFileCount counts directories for
	/// infos and RemoveEntityInfo deletes a whole directory.
	/// </summary>
	const string EntityInfoPath = "MapEntity/MapEntityInfo/{0}/{0}";
	const string EntityDataPath = "MapEntity/MapEntityData/{0}";
	/// <summary>
	/// Folder roots used for enumeration: info IDs are directory names and data IDs are file names.
	/// </summary>
	const string EntityDataDir = "MapEntity/MapEntityData/";
	const string EntityInfoDir = "MapEntity/MapEntityInfo/";

	/// <summary>
	/// Both loaders replace their dictionaries with the packed ones, so mod infos and mod data must
	/// be loaded after this call or they are lost.
	/// </summary>
	void IModel.LoadInfo()
	{
		LoadAllInfoFromApplicationPath();
		LoadAllDataFromApplicationPath();
	}

	void IModel.AfterLoadGameData()
	{
	}

	/// <summary>
	/// Writes the inverse of the two packed loaders. Infos are written together with a TextMap of
	/// their language data keyed by info ID, which LoadAllInfoFromApplicationPath reattaches.
	/// Origin data is written without text.
	/// </summary>
	public override void PackGameData()
	{
		// DataMap references the live dictionary rather than a copy, so the pack reflects the
		// current editor state, including mod entries.
		var packData = new BuildPackData<MapEntityInfo>()
		{
			DataMap = mEntityInfoDict,
			TextMap = new Dictionary<string, LanguageData>()
		};
		foreach (var pair in mEntityInfoDict)
		{
			packData.TextMap.Add(pair.Key, pair.Value.GetLanguageData());
		}
		// The destination comes from GlobalManager.GetPackGameDataDir; the extra true argument is
		// passed through to this JsonMapper overload as given.
		LitJson.JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("MapEntityInfo"), packData, true);

		// Origin data carries no localized text, so this pack sets no TextMap.
		var packData2 = new BuildPackData<MapEntityData>()
		{
			DataMap = OriginEntityDict
		};
		LitJson.JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("MapEntityData"), packData2, true);
	}
	
	/// <summary>
	/// Reads the ID lists stored on modInfo under "EntityInfo" and "EntityData". In this file only
	/// GetModFileCount clears and refills those lists, so it is expected to run first for the same
	/// mod.
	/// </summary>
	public void LoadModGameData(ModInfo modInfo)
	{
		var modID = modInfo.Id;
		var dataType = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
		
		// Each entry is an info folder name. LoadEntityInfo drops any info whose ModID differs
		// from this mod.
		var entityInfoIDList =  modInfo.GetModPaths("EntityInfo");
		for (int i = 0; i < entityInfoIDList.Count; i++)
		{
			var entityInfoID = entityInfoIDList[i];
			// Passing modInfo lets LoadEntityInfo resolve the data type and mod ID through
			// ModManager.
			LoadEntityInfo(entityInfoID, modInfo);
		}
		
		var entityDataIDList =  modInfo.GetModPaths("EntityData");
		for (int i = 0; i < entityDataIDList.Count; i++)
		{
			LoadOriginData(entityDataIDList[i], modID);
		}
	}

	/// <summary>
	/// Refreshes the mod's path lists from disk and returns their combined size. For example, 3
	/// info folders and 5 data files give 8, which is presumably used for progress counting.
	/// </summary>
	int IModel.GetModFileCount(ModInfo modInfo)
	{
		var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var entityInfoIDList =  modInfo.GetModPaths("EntityInfo");
        entityInfoIDList.Clear();
        // Infos are listed by directory name, data by file name, matching the on-disk layout of
        // EntityInfoPath and EntityDataPath.
        DataManager.Instance.GetAllDirName(ref entityInfoIDList, EntityInfoDir, dataType, modID: modID);
        var entityDataIDList =  modInfo.GetModPaths("EntityData");
        entityDataIDList.Clear();
        DataManager.Instance.GetAllFileName(ref entityDataIDList, EntityDataDir, dataType, modID: modID);
        return entityInfoIDList.Count + entityDataIDList.Count;
	}

	/// <summary>
	/// Removes mod-owned infos and origin data. Entries with ModID 0 are base game content and are
	/// never touched. A modID of 0 removes every mod's entries; otherwise only that mod's. For
	/// example, an entry with ModID 7 goes for modID 0 or 7 and stays for modID 3.
	/// </summary>
	void UnloadModGameData(ulong modID)
	{
		// Keys are collected first and removed in a second loop, because removing from a
		// Dictionary while enumerating it throws InvalidOperationException. The pooled list is
		// returned when the method exits.
		using var _0 = ListPool<string>.Block(out var removeList);
		foreach (var pair in mEntityInfoDict)
		{
			var entityInfo = pair.Value;
			if (entityInfo.ModID > 0 && (modID == 0 || modID == entityInfo.ModID))
			{
				removeList.Add(entityInfo.ID);
			}
		}
		for (var i = 0; i < removeList.Count; i++)
		{
			var removeID = removeList[i];
			mEntityInfoDict.Remove(removeID);
		}

		using var _1 = ListPool<string>.Block(out var removeList2);
		foreach (var pair in OriginEntityDict)
		{
			var entityData = pair.Value;
			if (entityData.ModID > 0 && (modID == 0 || modID == entityData.ModID))
			{
				removeList2.Add(entityData.ID);
			}
		}
		for (var i = 0; i < removeList2.Count; i++)
		{
			var removeID = removeList2[i];
			OriginEntityDict.Remove(removeID);
		}
	}

	/// <summary>
	/// Rebuilds runtime state for a save. It clears caches, loads the save (or creates an empty one
	/// when path is null, as for a new game), drops removal records of mods that are no longer
	/// active, and clones every origin entity that the save lacks and has not recorded as removed.
	/// </summary>
	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		// These caches belong to the previous save. Clearing them first keeps stale IDs out even
		// when loading fails below.
		GameDataEntitySet.Clear();
		ChrIDToEntityIDMap.Clear();
		
		FollowerSet.Clear();
		AssistantSet.Clear();
		mMapFunctionEntityDict.Clear();
		mMapEntitiesMap.Clear();
		
		if (path != null)
		{
			// A missing or unreadable save flags verification failure and returns with mUserData
			// null, so AfterLoadUserData must not run after this path.
			mUserData = DataManager.Instance.Load<MapEntityUserData>(ModelDataPath, DataType.User, path);
			if (mUserData == null)
			{
				GlobalManager.VerificationFailed = true;
				return;
			}
			// Older or partial saves may lack these collections; they are normalized so that later
			// code can use them without null checks.
			if (mUserData.RemovedEntityIDMap == null)
			{
				mUserData.RemovedEntityIDMap = new HashSet<string>();
			}
			
			if (mUserData.FollowerList != null)
			{
				foreach (var entityID in mUserData.FollowerList)
				{
					FollowerSet.Add(entityID);
				}
			}
			else
			{
				mUserData.FollowerList = new List<string>();
			}

			if (mUserData.AssistantList != null)
			{
				foreach (var chrId in mUserData.AssistantList)
				{
					AssistantSet.Add(chrId);
				}
			}
			else
			{
				mUserData.AssistantList = new List<string>();
			}
		}
		else
		{
			// New game. NextTeamID starts at 1 so that 0 can mean "no team yet", which
			// AfterLoadUserData checks when upgrading spawn data.
			mUserData = new MapEntityUserData
			{
				FollowerList = new List<string>(),
				AssistantList = new List<string>(),
				mEntityDataDict = new Dictionary<string, MapEntityData>(),
				RemovedEntityIDMap = new HashSet<string>(),
				NextTeamID = 1,
			};
		}

		// Holds one removal set per mod ID, kept apart from base-game removals so that whole mods
		// can be forgotten.
		if (mUserData.ModRemovedEntityIDMap == null)
		{
			mUserData.ModRemovedEntityIDMap = new Dictionary<ulong, HashSet<string>>();
		}
		// srcModList is the mod set the save was made with, newModList the current one, and
		// newModList must be non-null whenever srcModList is. For example, if mod 5 was in the
		// save but is not active now, its removal set is dropped, so re-enabling it later restores
		// its entities.
		if (srcModList != null)
		{
			foreach (var srcModID in srcModList)
			{
				if (!newModList.Contains(srcModID))
				{
					mUserData.ModRemovedEntityIDMap.Remove(srcModID);
				}
			}
		}

		// Every origin ID is recorded in GameDataEntitySet so AfterLoadUserData can delete static
		// entities whose authored source has disappeared. Only missing, non-removed origins are
		// cloned; entities already in the save keep their saved state.
		foreach (var pair in OriginEntityDict)
		{
			var dataID = pair.Key;
			var modID = pair.Value.ModID;
			GameDataEntitySet.Add(dataID);
			if (modID == 0)
			{
				if (!mUserData.RemovedEntityIDMap.Contains(dataID) && !mUserData.mEntityDataDict.ContainsKey(dataID))
				{
					LoadEntityDataFromOriginData(pair.Value);
				}
			}
			else
			{
				// Creates the mod's removal set on first sight, so later destruction and revive
				// code can look it up directly.
				if (!mUserData.ModRemovedEntityIDMap.TryGetValue(modID, out var removedIDList))
				{
					removedIDList = new HashSet<string>();
					mUserData.ModRemovedEntityIDMap[modID] = removedIDList;
				}
				if (!mUserData.mEntityDataDict.ContainsKey(dataID) && !removedIDList.Contains(dataID))
				{
					LoadEntityDataFromOriginData(pair.Value);
				}
			}
		}
	}

	/// <summary>
	/// Post-load pass that runs after all user data is loaded. It drops invalid entities, prunes
	/// follower, assistant, trigger-flag and mate references to entities that no longer exist,
	/// reconciles spawn data with the current spawn tables, fills empty spawn slots, and finally
	/// refreshes building properties.
	/// </summary>
	void IModel.AfterLoadUserData()
	{
		using (ListPool<MapEntityData>.Block(out var destructList))
		{
			foreach (var pair in mUserData.mEntityDataDict)
			{
				var entityID = pair.Key;
				var entityData = pair.Value;
				var entityInfo = GetEntityInfo(entityData.InfoID);
				// An entity is deleted when its info is gone, or when it is static (not Dynamic)
				// and its origin no longer exists, for example after a mod was removed. The Delete
				// type stops DestructEntityImmediate from adding it to a removal record.
				if (entityInfo == null || (!entityData.Dynamic && !GameDataEntitySet.Contains(entityID)))
				{
					destructList.Add(entityData);
					continue;
				}

				// ValidateEntityData also creates missing targets and registers the entity in
				// regions, map sets and the character map. Entities are only destroyed after the
				// loop because destruction removes them from the dictionary being enumerated.
				if (!ValidateEntityData(entityData))
				{
					destructList.Add(entityData);
				}
			}

			for (int i = 0; i < destructList.Count; i++)
			{
				var entityData = destructList[i];
				DestructEntityImmediate(entityData, EntityDestructType.Delete);
			}
		}
		
		// The set is only needed for the check above and is kept empty outside loading.
		GameDataEntitySet.Clear();

		// FollowerList is just the saved copy. The sets are authoritative at runtime and are
		// written back to the lists in SaveGame.
		foreach (var id in mUserData.FollowerList)
		{
			var entityData = GetEntityData(id);
			if (entityData == null)
			{
				FollowerSet.Remove(id);
			}
		}

		foreach (var chrId in mUserData.AssistantList)
		{
			var entityData = GetEntityData(chrId);
			if (entityData == null)
			{
				AssistantSet.Remove(chrId);
			}
		}

		// Trigger flags keyed by entity ID are dropped for entities that did not survive
		// validation, so triggers do not see dangling IDs.
		if (SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.EntityFlagMap != null)
		{
			using (ListPool<string>.Block(out var destructList))
			{
				foreach (var pair in SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.EntityFlagMap)
				{
					var entityData = GetEntityData(pair.Key);
					if (entityData == null)
					{
						destructList.Add(pair.Key);
					}
				}

				foreach (var entityID in destructList)
				{
					SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.EntityFlagMap.Remove(entityID);
				}
			}
		}
		
		// The mate is always kept in both the follower and assistant sets, and is cleared if the
		// entity is gone.
		if (!string.IsNullOrEmpty(mUserData.MateID))
		{
			var entityData = GetEntityData(mUserData.MateID);
			if (entityData == null)
			{
				mUserData.MateID = null;
			}
			else
			{
				FollowerSet.Add(mUserData.MateID);
				AssistantSet.Add(mUserData.MateID);
			}
		}
		
		// Older saves may have no spawn data. An empty map lets the loops below create every
		// entry.
		if (mUserData.SpawnDataMap == null)
		{
			mUserData.SpawnDataMap = new Dictionary<int, SpawnData>();
		}
		// First pass: forget spawn entries whose SpawnInfo was removed from game data, and inner
		// slot lists whose entity-slot key no longer exists in that SpawnInfo.
		using (ListPool<int>.Block(out var removeList))
		{
			//移除不存在的刷怪数据
			foreach (var pair in mUserData.SpawnDataMap)
			{
				// Whole entries are collected and removed after the loop. The inner lists are
				// edited directly, because removing from pair.Value's dictionary does not touch
				// SpawnDataMap.
				if (!mGameData.SpawnInfoMap.TryGetValue(pair.Key, out var spawnInfo))
				{
					removeList.Add(pair.Key);
					continue;
				}
				using (ListPool<int>.Block(out var removeList2))
				{
					foreach (var pair2 in pair.Value.EntityIDsMap)
					{
						if (!spawnInfo.SpawnEntityInfos.ContainsKey(pair2.Key))
						{
							removeList2.Add(pair2.Key);
						}
					}

					foreach (var removedEntityInfoID in removeList2)
					{
						pair.Value.EntityIDsMap.Remove(removedEntityInfoID);
					}
				}
			}

			foreach (var removedSpawnDataID in removeList)
			{
				mUserData.SpawnDataMap.Remove(removedSpawnDataID);
			}
		}
		
		//检查是否有数据需要新增
		foreach (var pair in mGameData.SpawnInfoMap)
		{
			var spawnInfo = pair.Value;
			// A new spawn point gets the next team ID and its first refresh one interval from now.
			// For example, at TotalQuarters 100 with RefreshInterval 8, the first refresh is at
			// 108.
			if (!mUserData.SpawnDataMap.TryGetValue(pair.Key, out var spawnData))
			{
				spawnData = new SpawnData
				{
					ID = pair.Key,
					TeamID = mUserData.NextTeamID++,
					EntityIDsMap = new Dictionary<int, List<string>>(),
					NextRefreshTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + spawnInfo.RefreshInterval,
				};
				mUserData.SpawnDataMap[pair.Key] = spawnData;
			}
			else
			{
				// Saved entries from before team IDs existed hold 0 and receive one here.
				if (spawnData.TeamID == 0)
				{
					spawnData.TeamID = mUserData.NextTeamID++;
				}
			}

			// Only slots with no saved list are filled immediately, with SpawnCount entities, each
			// drawn from a random candidate info ID. Existing lists are left for OnQuarterChanged
			// to top up on refresh.
			foreach (var pair2 in spawnInfo.SpawnEntityInfos)
			{
				var spawnEntityInfo = pair2.Value;
				if (!spawnData.EntityIDsMap.ContainsKey(spawnEntityInfo.ID))
				{
					var entityIDList = new List<string>();
					spawnData.EntityIDsMap[spawnEntityInfo.ID] = entityIDList;
					for (var i = 0; i < spawnEntityInfo.SpawnCount; i++)
					{
						using var _0 = ListPool<MapEntityData>.Block(out var entityList);
						// If creation fails (unknown info, count 0), the slot ends up shorter than
						// SpawnCount. The next refresh pads it with empty IDs and retries.
						CreateEntityData(spawnEntityInfo.OptionalEntityInfoIDList.GetRandomValue(), 1, entityList);
						if (entityList.Count == 0)
						{
							continue;
						}
						var entityData = entityList[0];
						// Spawned characters are hostile and share the spawn point's team, which
						// is presumably what lets them act as one group.
						if (entityData is CharacterEntity characterEntity)
						{
							characterEntity.ActiveAttack = true;
							characterEntity.Team = spawnData.TeamID;
						}

						SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(spawnEntityInfo.LocationID,
							spawnEntityInfo.RegionID, entityData);
						entityIDList.Add(entityData.ID);
					}
				}
			}
		}
		
		// Runs last so that building bonuses see the final entity set.
		SingletonMonoBehaviour<BuildingModel>.Instance.UpdateExtraProperties();
	}

	/// <summary>
	/// Writes every origin entity that belongs to this mod; modID 0 writes base entities.
	/// </summary>
	void IModel.SaveMod(ulong modID)
	{
		SaveAllDataByEditor(modID);
	}

	/// <summary>
	/// Pending destructions are discarded rather than executed, since the save is being dropped.
	/// Follower and other ID caches are cleared by the next LoadUserData instead.
	/// </summary>
	void IModel.UnloadUserData()
	{
		mDestructableMap.Clear();
		
		//清空所有AI数据
		Singleton<MapEntityAIManager>.Instance.Reset();
		
		mUserData = null;
	}

	/// <summary>
	/// Writes the runtime follower and assistant sets back into the save lists before saving. When
	/// a set is empty, a null list stays null, which LoadUserData tolerates.
	/// </summary>
	void IModel.SaveGame(string path)
	{
		mUserData.FollowerList?.Clear();
		if (FollowerSet.Count > 0)
		{
			if (mUserData.FollowerList == null)
			{
				mUserData.FollowerList = new List<string>();
			}
			foreach (var entityID in FollowerSet)
			{
				mUserData.FollowerList.Add(entityID);
			}
		}
		
		mUserData.AssistantList?.Clear();
		if (AssistantSet.Count > 0)
		{
			if (mUserData.AssistantList == null)
			{
				mUserData.AssistantList = new List<string>();
			}
			foreach (var chrId in AssistantSet)
			{
				mUserData.AssistantList.Add(chrId);
			}
		}
		
		DataManager.Instance.Save(ModelDataPath, mUserData, DataType.User, path);
	}

	/// <summary>
	/// Brings a loaded or revived entity into a consistent world state. Returns false only when its
	/// target (character, item or environment object) cannot be found. The entity's info must
	/// exist, since it is dereferenced without a check; AfterLoadUserData filters missing infos
	/// first.
	/// </summary>
	public bool ValidateEntityData(MapEntityData entityData)
	{
		var entityInfo = GetEntityInfo(entityData.InfoID);
		bool skipPreInitFrameData = false;
		// TargetID -1 marks authored data that has no runtime target yet, as created by
		// CreateEntityDataByEditor. The target is generated from the info's TargetID, and Init is
		// later told to skip its pre-init frame data.
		if (entityData.TargetID == -1)
		{
			skipPreInitFrameData = true;
			switch ((MapEntityType)entityData.Type)
			{
				case MapEntityType.Character:
					var chr = SingletonMonoBehaviour<CharacterModel>.Instance.AddChrFromInfo(entityInfo.TargetID);
					if (chr != null)
					{
						entityData.UpdateTargetId(chr.ID);
					}
					break;
				case MapEntityType.Item:
					using (ListPool<ItemData>.Block(out var itemList))
					{
						// Authored item entities carry their own count and quality, and the first
						// generated item becomes the target.
						var amount = ((ItemEntity)entityData).InitialCount;
						var quality = ((ItemEntity)entityData).InitialQuality;
						SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(entityInfo.TargetID, itemList,amount, quality);

						if (itemList.Count > 0)
						{
							entityData.UpdateTargetId(itemList[0].ID);
						}
					}
					break;
				case MapEntityType.EnvironmentObj:
					var envObjData = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GenerateEnvObjData(entityInfo.TargetID);
					if (envObjData != null)
					{
						entityData.UpdateTargetId(envObjData.ID);
					}

					break;
			}
		}
		
		// This check also catches a failed creation above, because UpdateTargetId is then never
		// called.
		var missTarget = false;
		switch (entityInfo.Type)
		{
			case MapEntityType.Character:
				var chr = entityData.GetTarget<Character>();
				if(chr == null)
				{
					missTarget = true;
				}
				break;
			case MapEntityType.Item:
				if (entityData.GetTarget<ItemData>() == null)
				{
					missTarget = true;
				}
				break;
			case MapEntityType.EnvironmentObj:
				if (entityData.GetTarget<EnvironmentObjData>() == null)
				{
					missTarget = true;
				}
				break;
		}

		if (missTarget)
		{
			Debug.Log("数据丢失，删除实体:" + entityData.ID +" InfoID:"+ entityData.InfoID);
			return false;
		}
		
		// Init runs only after the target is confirmed to exist.
		entityData.Init(skipPreInitFrameData);

		// Static entities are re-synced with their authored origin, so edits to game data reach
		// existing saves.
		if (!entityData.Dynamic)
		{
			if (entityData is CharacterEntity characterEntity)
			{
				var originData = GetOriginData(entityData.ID);
				if (originData != null)
				{
					characterEntity.ActiveAttack = ((CharacterEntity)originData).ActiveAttack;
					characterEntity.Team = ((CharacterEntity)originData).Team;

					// UpdateFlag lets newer authored data force a refresh. For example, origin 3
					// against saved 2 sets the entity to 3 and calls UpdateData on its character;
					// equal or lower values change nothing.
					if (originData.UpdateFlag > entityData.UpdateFlag)
					{
						entityData.UpdateFlag = originData.UpdateFlag;
						entityData.GetTarget<Character>()?.UpdateData();
					}
				}
			}
			
			// If the authored position moved and the entity is still where the old origin put it,
			// the entity follows to the new position. An entity that has wandered elsewhere stays
			// put. Either way, the origin fields are updated to the new authored spot.
			if (!entityData.OriginLocationChanged)
			{
				var originData = GetOriginData(entityData.ID);
				if (originData != null)
				{
					if (entityData.LocationID.Equals(entityData.OriginLocationID) && 
					    entityData.RegionID.Equals(entityData.OriginRegionID))
					{
						entityData.LocationID = originData.LocationID;
						entityData.RegionID = originData.RegionID;
					}

					entityData.OriginLocationID = originData.LocationID;
					entityData.OriginRegionID = originData.RegionID;
				}
			}
		}
		
		// Region resolution has several fallbacks: the saved region; then the origin position for
		// static entities, or the map's start region for dynamic ones; then the start location's
		// start region.
		var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData.LocationID);
		var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
		if (regionInfo == null)
		{
			if(!entityData.Dynamic)
			{
				var originData = GetOriginData(entityData.ID);
				if (originData != null)
				{
					regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(originData.LocationID, originData.RegionID);
					if (regionInfo != null)
					{
						entityData.LocationID = originData.LocationID;
						entityData.RegionID = originData.RegionID;
						regionInfo.AddEntityID(entityData.ID);
						mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData.LocationID);
					}
				}
			}
			else
			{
				if (mapInfo != null)
				{
					entityData.RegionID = mapInfo.StartRegionID;
					regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
					if (regionInfo != null)
					{
						regionInfo.AddEntityID(entityData.ID);
					}
				}
			}
		}
		else
		{
			regionInfo.AddEntityID(entityData.ID);
		}

		// Last resort; it assumes the start location and its start region always exist.
		if (mapInfo == null || regionInfo == null)
		{
			entityData.LocationID = SingletonMonoBehaviour<MapModel>.Instance.mGameData.StartLocationID;
			mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData.LocationID);
			entityData.RegionID = mapInfo.StartRegionID;
			regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
			regionInfo.AddEntityID(entityData.ID);
		}
		
		// Adds the entity to the per-map set; GetMapEntities returns null only for an empty
		// location.
		var mapEntitySet = GetMapEntities(entityData.LocationID);
		mapEntitySet?.Add(entityData.ID);
		
		// Characters are indexed by character ID so GetEntityByChrID can find their entity.
		if (entityData.GetEntityType() == MapEntityType.Character)
		{
			ChrIDToEntityIDMap[entityData.TargetID] = entityData.ID;
		}

		return true;
	}
	
	/// <summary>
	/// Cache of map ID → function value → entity IDs, built by GetMapEntitiesByFunctionValue and
	/// updated by map changes and destruction.
	/// </summary>
	public Dictionary<string, Dictionary<int, List<string>>> mMapFunctionEntityDict = new Dictionary<string, Dictionary<int, List<string>>>();

	/// <summary>
	/// Coroutine that attaches AI to every character entity and yields after every 10 successful
	/// AddAI calls to spread the work over frames. For example, 25 successes yield after the 10th
	/// and 20th, then once more at the end. It bumps the global progress counter once when
	/// finished.
	/// </summary>
	public IEnumerator AddEntityAI()
	{
		int count = 0;
		foreach (var item in mUserData.mEntityDataDict)
		{
			if (item.Value is CharacterEntity chrEntity)
			{
				if (chrEntity.AddAI())
				{
					count++;
				}

				// Only successful adds count, so failures never cause a yield.
				if (count == 10)
				{
					count = 0;
					yield return 0;
				}
			}
		}
		GlobalManager.CurProgress++;
		yield return 0;
	}

	
	#region 实体信息
	/// <summary>
	/// Info ID → definition. It is replaced wholesale by LoadAllInfoFromApplicationPath and then
	/// extended by mods and editor actions.
	/// </summary>
	public Dictionary<string, MapEntityInfo> mEntityInfoDict;
	public Dictionary<string, MapEntityInfo> GetALLMapEntityInfoMap() => mEntityInfoDict;
	/// <summary>
	/// Null or empty IDs and unknown IDs both return null, so callers can check a single result.
	/// </summary>
	public MapEntityInfo GetEntityInfo(string entityInfoID)
	{
		if (!string.IsNullOrEmpty(entityInfoID) && mEntityInfoDict.TryGetValue(entityInfoID, out var value))
		{
			return value;
		}

		return null;
	}

	#endregion

	
	/// <summary>
	/// Resolves through ChrIDToEntityIDMap. An entry whose entity was removed without clearing the
	/// map also yields null.
	/// </summary>
	public MapEntityData GetEntityByChrID(int chrID)
	{
		if (ChrIDToEntityIDMap.TryGetValue(chrID, out var entityID))
		{
			return GetEntityData(entityID);
		}

		return null;
	}
	
	/// <summary>
	/// Returns the mapped ID without checking that the entity still exists.
	/// </summary>
	public string GetEntityIDByChrID(int chrID)
	{
		if (ChrIDToEntityIDMap.TryGetValue(chrID, out var entityID))
		{
			return entityID;
		}

		return null;
	}

	/// <summary>
	/// These two let other models keep the character map in sync when they move a character to
	/// another entity.
	/// </summary>
	public void RemoveChrIDToEntityID(int chrID)
	{
		ChrIDToEntityIDMap.Remove(chrID);
	}
	
	public void SetChrIDToEntityID(int chrID, string entityID)
	{
		ChrIDToEntityIDMap[chrID] = entityID;
	}

	//判断该人物实体是否存活
	public bool IsCharacterEntityAlive(int chrId)
	{
        // Missing entities and non-character entities both count as not alive.
        CharacterEntity characterEntity = GetEntityByChrID(chrId) as CharacterEntity;
        if(characterEntity == null)
        {
            return false;
        }
        else
        {
            return characterEntity.State != EntityState.Dead;
        }
	}

	#region 实体数据

	/// <summary>
	/// Looks only at runtime entities; GetOriginData reads the authored ones.
	/// </summary>
	public MapEntityData GetEntityData(string entityDataID)
	{
		if (string.IsNullOrEmpty(entityDataID))
		{
			return null;
		}
		mUserData.mEntityDataDict.TryGetValue(entityDataID, out var value);
		return value;
	}

	/// <summary>
	/// Out value is null whenever the result is false.
	/// </summary>
	public bool TryGetEntityData(string entityID, out MapEntityData entityData)
	{
		entityData = null;
		if (string.IsNullOrEmpty(entityID))
		{
			return false;
		}
		return mUserData.mEntityDataDict.TryGetValue(entityID, out entityData);
	}
	
	public Dictionary<string, MapEntityData> GetAllEntityDataMap()
	{
		return mUserData.mEntityDataDict;
	}
	
	/// <summary>
	/// Runtime IDs are the decimal form of a save-wide counter. If NextID is 41, the ID is "41" and
	/// the counter becomes 42. Editor IDs use a separate underscore-delimited format built from mod
	/// ID, timestamp and index.
	/// </summary>
	public string GetNextDataID()
	{
		int id = mUserData.NextID++;
		return id.ToString();
	}

	/// <summary>
	/// Authored data is shared; runtime code should clone it through LoadEntityDataFromOriginData
	/// instead of changing it.
	/// </summary>
	public MapEntityData GetOriginData(string entityDataID)
	{
		if (string.IsNullOrEmpty(entityDataID))
		{
			return null;
		}
		OriginEntityDict.TryGetValue(entityDataID, out var value);
		return value;
	}

	/// <summary>
	/// A file whose ModID does not match the requested mod is ignored, and a later load with the
	/// same ID replaces the earlier entry.
	/// </summary>
	void LoadOriginData(string entityDataID, ulong modID)
	{
		var entityDataPath = LocalizationManager.Instance.Format(EntityDataPath, entityDataID);
		var dataType = ModManager.GetDataTypeByModID(modID);
		var data = DataManager.Instance.Load<MapEntityData>(entityDataPath, dataType, modID:modID);
		if (data != null && data.ModID == modID)
        {
			OriginEntityDict[entityDataID] = data;
        }
	}

	/// <summary>
	/// Appends to the caller's list without clearing it; every runtime entity is scanned.
	/// </summary>
	public void GetEntityList(string infoID, List<MapEntityData> list)
	{
		foreach(var pair in mUserData.mEntityDataDict)
        {			
			if (pair.Value.InfoID.Equals(infoID))
				list.Add(pair.Value);
        }
	}
	
	/// <summary>
	/// Wraps an existing target in a new dynamic entity. A targetDataID of -1 falls back to
	/// CreateEntityData, which creates fresh targets. count is only used for items, as the stack
	/// amount. The info must exist.
	/// </summary>
	public void CreateEntityDataWithTargetID(string targetInfoID, int count, List<MapEntityData> result, int targetDataID = -1)
		//创建指定ID的entity实体数据
	{
		var entityInfoID = targetInfoID;
		if (targetDataID == -1)
		{
			CreateEntityData(entityInfoID, count, result);
		}
		else
		{
			var entityInfo = GetEntityInfo(entityInfoID);
			switch (entityInfo.Type)
			{
				case MapEntityType.Character:
					var chrentity = new CharacterEntity(GetNextDataID(), entityInfoID, targetDataID);
					//临时的实体则设置为动态的
					chrentity.Dynamic = true;
					// Characters are also indexed by character ID and get AI at once, matching the
					// other character creation paths.
					ChrIDToEntityIDMap[targetDataID] = chrentity.ID;
					result.Add(chrentity);
					mUserData.mEntityDataDict.Add(chrentity.ID, chrentity);
					chrentity.Init(true);
					chrentity.AddAI();
					break;
				case MapEntityType.Item:
					var itementity = new ItemEntity(GetNextDataID(), entityInfoID, targetDataID, count);
					itementity.Dynamic = true;
					result.Add(itementity);
					itementity.Init(true);
					mUserData.mEntityDataDict.Add(itementity.ID, itementity);
					break;

				case MapEntityType.EnvironmentObj:
					var envEntity = new EnvironmentEntity(GetNextDataID(), entityInfoID, targetDataID);
					envEntity.Dynamic = true;
					result.Add(envEntity);
					envEntity.Init(true);
					mUserData.mEntityDataDict.Add(envEntity.ID, envEntity);
					break;
			}
		}
	}
	
	/// <summary>
	/// Creates one dynamic character entity for an existing character. Infos that are not
	/// characters produce nothing. With addAI false, the entity is marked with the NoAI temporary
	/// value instead of receiving AI.
	/// </summary>
	public void CreateCharacterEntity(string targetInfoID, int targetDataID, bool addAI, bool randomBackpack, List<MapEntityData> result)
	{
		var entityInfoID = targetInfoID;
		var entityInfo = GetEntityInfo(entityInfoID);
		if (entityInfo.Type != MapEntityType.Character)
		{
			return;
		}

		var entity = new CharacterEntity(GetNextDataID(), entityInfoID, targetDataID);
		//临时的实体则设置为动态的
		entity.Dynamic = true;
		ChrIDToEntityIDMap[targetDataID] = entity.ID;
		result.Add(entity);
		mUserData.mEntityDataDict.Add(entity.ID, entity);
		entity.Init(true, randomBackpack);
		if (!addAI)
		{
			entity.SetTemporaryValue(EntityTempValue.NoAI, 1);
		}
		else
		{
			entity.AddAI();
		}
	}
	
	/// <summary>
	/// Indexed by the enum's integer value, so the table must have an entry for every
	/// MapEntityType.
	/// </summary>
	public string GetEntityTypeTextureName(MapEntityType mapEntityType)
	{
		return mGameData.EntityTypeTextureNames[(int)mapEntityType];
	}
	
	/// <summary>
	/// Creates dynamic entities together with new targets. It returns false only for a zero count
	/// or an unknown info, and true otherwise, even when nothing was added (for example a negative
	/// count, or an info type no case handles).
	/// </summary>
	public bool CreateEntityData(string infoID, int count, List<MapEntityData> result)
	{
		if (count == 0)
        {
			return false;
        }

		MapEntityInfo mapEntityInfo = GetEntityInfo(infoID);
        if (mapEntityInfo == null)
        {
			return false;
        }
		// Characters and environment objects produce one entity per unit. Items produce one entity
		// per ItemData that ItemModel generates, with that item's Amount, so the number of
		// entities depends on how ItemModel splits the count.
		switch (mapEntityInfo.Type)
		{
			case MapEntityType.Character:
			{
				for (var i = 0; i < count; i++)
				{
					Character character = SingletonMonoBehaviour<CharacterModel>.Instance.AddChrFromInfo(mapEntityInfo.TargetID);
					CharacterEntity entity = new CharacterEntity(GetNextDataID(), infoID, character.ID);
					entity.Dynamic = true;
					result.Add(entity);
					mUserData.mEntityDataDict.Add(entity.ID, entity);
					entity.Init(true, true);
					entity.AddAI();
					ChrIDToEntityIDMap[character.ID] = entity.ID;
				}
			}
			break;
			case MapEntityType.Item:
			{
				using(ListPool<ItemData>.Block(out var itemList))
				{
					SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(mapEntityInfo.TargetID, itemList, count);
					for (var i = 0; i < itemList.Count; i++)
					{
						ItemEntity entity = new ItemEntity(GetNextDataID(), infoID, itemList[i].ID, itemList[i].Amount);
						result.Add(entity);
						entity.Dynamic = true;
						mUserData.mEntityDataDict.Add(entity.ID, entity);
						entity.Init(true, true);
					}
				}
			}
			break;
			case MapEntityType.EnvironmentObj:
			{
				for (var i = 0; i < count; i++)
				{
					EnvironmentObjData objData = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GenerateEnvObjData(mapEntityInfo.TargetID);
					EnvironmentEntity entity = new EnvironmentEntity(GetNextDataID(), infoID, objData.ID);
					result.Add(entity);
					entity.Dynamic = true;
					mUserData.mEntityDataDict.Add(entity.ID, entity);
					entity.Init(true, true);
				}
			}
			break;

		}
		return true;
	}

	//创建指定数据
	public MapEntityData CreateEntityData(string infoID, string id)
	{
		// Reuses a fixed ID. If that ID is queued for destruction, it is destroyed now with
		// Remove, freeing the slot; if it belongs to a live entity that is not queued, the call
		// returns null and nothing is created.
		if (mDestructableMap.ContainsKey(id))
		{
			mDestructableMap.Remove(id);
			DestructEntityImmediate(id, EntityDestructType.Remove);
		}
		else if (mUserData.mEntityDataDict.ContainsKey(id))
		{
			return null;
		}

		// The info must exist; an info type with no matching case returns null after the ID was
		// possibly freed above.
		var mapEntityInfo = GetEntityInfo(infoID);
		MapEntityData entityData = null;
		switch (mapEntityInfo.Type)
		{
			case MapEntityType.Character:
			{
				Character character =
					SingletonMonoBehaviour<CharacterModel>.Instance.AddChrFromInfo(mapEntityInfo.TargetID);
				entityData = new CharacterEntity(id, infoID, character.ID);
				entityData.Dynamic = true;
				
				ChrIDToEntityIDMap[character.ID] = entityData.ID;
				mUserData.mEntityDataDict.Add(entityData.ID, entityData);
				entityData.Init(true, true);
				((CharacterEntity)entityData).AddAI();
			}
				break;
			case MapEntityType.Item:
			{
				using(ListPool<ItemData>.Block(out var itemDataList))
				{
					// Exactly one item is generated, and the first one becomes the target.
					SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(mapEntityInfo.TargetID, itemDataList, 1);
					ItemEntity itemEntity = new ItemEntity(id, infoID, itemDataList[0].ID);
					entityData = itemEntity;
					itemEntity.Dynamic = true;
					mUserData.mEntityDataDict.Add(entityData.ID, entityData);
					entityData.Init(true, true);
				}
			}
				break;
			case MapEntityType.EnvironmentObj:
			{
				EnvironmentObjData objData =
					SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GenerateEnvObjData(mapEntityInfo.TargetID);
				entityData = new EnvironmentEntity(id, infoID, objData.ID);
				entityData.Dynamic = true;
				mUserData.mEntityDataDict.Add(entityData.ID, entityData);
				entityData.Init(true, true);
			}
				break;
		}

		return entityData;
	}

	/// <summary>
	/// Creates a dynamic corpse entity from the entity's current state, using the corpse info ID
	/// from game data. The caller's backpack list is cleared after the entity is built and
	/// initialized.
	/// </summary>
	public MapEntityData CreateCorpseEntity(string entityID, List<int> backPackList)
	{
		var targetEntity = GetEntityData(entityID);
		CorpseData corpseData =  SingletonMonoBehaviour<CorpseModel>.Instance.GenerateCorpse(targetEntity);
		CorpseEntity entity = new CorpseEntity(GetNextDataID(), mGameData.corpseInfoID, corpseData.ID, backPackList);
		entity.Dynamic = true;
		mUserData.mEntityDataDict.Add(entity.ID, entity);
		entity.Init(true, true);
		backPackList?.Clear();
		return entity;
	}
	
	//复生
	public void ReviveEntity(string entityID)
	{
		// Two cases. If the entity is gone and has an origin, it is cloned back, dropped from its
		// removal record so saves keep it, validated into the world and shown. If the entity still
		// exists, it is recovered unless it is in battle. Dynamic entities that are gone have no
		// origin, so nothing happens for them.
		var entityData = GetEntityData(entityID);
		if (entityData == null)
		{
			var originEntityData = GetOriginData(entityID);
			if (originEntityData != null)
			{
				entityData = LoadEntityDataFromOriginData(originEntityData);
				if (entityData.ModID == 0)
				{
					mUserData.RemovedEntityIDMap.Remove(entityData.ID);
				}
				else
				{
					// Mod entities are tracked per mod. A missing set means nothing was recorded,
					// so there is nothing to undo.
					if (mUserData.ModRemovedEntityIDMap.TryGetValue(entityData.ModID, out var removedSet))
					{
						removedSet.Remove(entityData.ID);
					}
				}

				// Validation places the clone in its region and map sets; its result is not
				// checked here.
				ValidateEntityData(entityData);
				entityData.UpdateShowState(true);
			}
		}
		else
		{
			//如果在战斗中则不恢复
			if (!BattleManager.Instance.IsBattleEntity(entityData.TargetID))
			{
				// Recover is skipped for battle participants so that combat state is not reset
				// mid-fight.
				entityData.Recover();
			}
		}
	}
	//复生并且传送到指定位置
	public void ReviveEntityAtPosition(string entityID, string mapID, string regionID)
	{
		// Same as ReviveEntity, with a move to the given map and region afterwards. An entity in
		// battle is neither recovered nor moved.
		var entityData = GetEntityData(entityID);
		if(entityData == null)
		{
			var originEntityData = GetOriginData(entityID);
			if (originEntityData != null)
			{
				entityData = LoadEntityDataFromOriginData(originEntityData);
				if (entityData.ModID == 0)
				{
					mUserData.RemovedEntityIDMap.Remove(entityData.ID);
				}
				else
				{
					if (mUserData.ModRemovedEntityIDMap.TryGetValue(entityData.ModID, out var removedSet))
					{
						removedSet.Remove(entityData.ID);
					}
				}
				ValidateEntityData(entityData);
				entityData.UpdateShowState(true);
				SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, entityData);
			}
        }
        else
        {
			//如果在战斗中则不恢复
			if (!BattleManager.Instance.IsBattleEntity(entityData.TargetID))
			{
				entityData.Recover();
				SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, entityData);
			}
        }
	}
	
	/// <summary>
	/// Clones the authored data so runtime changes never reach OriginEntityDict. Dictionary.Add
	/// throws if the ID is already live, so callers check for an existing entity first.
	/// </summary>
	public MapEntityData LoadEntityDataFromOriginData(MapEntityData originData)
	{
		if (originData == null)
		{
			return null;
		}
		
		var entiyData = originData.CloneEntity();
		mUserData.mEntityDataDict.Add(entiyData.ID, entiyData);
		return entiyData;
	}

	/// <summary>
	/// Loads one info file and its localized text. The info is kept only if its ModID matches the
	/// mod being loaded (0 for base data). Missing text gets a fresh entry with empty appear and
	/// disappear descriptions so that editors can fill them in.
	/// </summary>
	public void LoadEntityInfo(string entityInfoID, ModInfo modInfo = null)
	{
		var entityInfoPath = string.Format(EntityInfoPath, entityInfoID);
		var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
		var data = DataManager.Instance.Load<MapEntityInfo>(entityInfoPath, dataType, modID:modID);
		if (data != null && data.ModID == modID)
		{
			mEntityInfoDict[entityInfoID] = data;
			var languageData = LocalizationManager.Instance.LoadLanguageData((int)LocalizationType.MapEntity, entityInfoID, dataType, modID);
			if (languageData == null)
			{
				languageData = new LanguageData
				{
					ID = data.ID,
					Map = new Dictionary<string, string>(),
					ChildMap = new Dictionary<string, LanguageData>(),
					Type = (int)LocalizationType.MapEntity,
				};
				languageData.SetText("AppearDesc", string.Empty);
				languageData.SetText("DisappearDesc", string.Empty);
			}
			data.SetLanguageData(languageData);
			// Child entries are normalized to non-null maps so that later code can write text into
			// them without checks.
			if (languageData.ChildMap != null)
			{
				foreach (var pair in languageData.ChildMap)
				{
					if (pair.Value.ChildMap == null)
					{
						pair.Value.ChildMap = new Dictionary<string, LanguageData>();
					}
					if (pair.Value.Map == null)
					{
						pair.Value.Map = new Dictionary<string, string>();
					}
				}
			}
		}
	}

	/// <summary>
	/// Loads all base infos from the packed file and attaches the packed text by info ID. Infos
	/// with no TextMap entry get no language data here. On failure, the error is logged and the
	/// dictionary created in InitModel stays in place.
	/// </summary>
	void LoadAllInfoFromApplicationPath()
	{
		var data = DataManager.Instance.Load<BuildPackData<MapEntityInfo>>("MapEntity/MapEntityInfo/MapEntityInfo", DataType.Game);
		if (data == null)
		{
			mLogService.LogError(mName + "读取游戏数据失败。");
			return;
		}

		// Replaces the dictionary, which is why mod infos must be loaded after this.
		mEntityInfoDict = data.DataMap;

		foreach (var pair in mEntityInfoDict)
		{
			if (data.TextMap.TryGetValue(pair.Key, out var languageData))
			{
				languageData.Type = (int)LocalizationType.MapEntity;
				pair.Value.SetLanguageData(languageData);
				if (languageData.ChildMap != null)
				{
					foreach (var pair2 in languageData.ChildMap)
					{
						if (pair2.Value.ChildMap == null)
						{
							pair2.Value.ChildMap = new Dictionary<string, LanguageData>();
						}
						if (pair2.Value.Map == null)
						{
							pair2.Value.Map = new Dictionary<string, string>();
						}
					}
				}
			}
		}
		// Text now lives on each info, so the pack's copy is released.
		data.TextMap = null;
	}

	/// <summary>
	/// Replaces OriginEntityDict with the packed base origin data; on failure, the previous
	/// dictionary is kept.
	/// </summary>
	void LoadAllDataFromApplicationPath()
	{
		var data = DataManager.Instance.Load<BuildPackData<MapEntityData>>("MapEntity/MapEntityData/MapEntityData", DataType.Game);
		if (data == null)
		{
			mLogService.LogError(mName + "读取游戏数据失败。");
			return;
		}

		OriginEntityDict = data.DataMap;
	}

	#endregion

	#region 销毁实体

	/// <summary>
	/// Entity ID → pending destruction type, flushed each frame by GameLateUpdate. A second request
	/// for the same ID overwrites the type.
	/// </summary>
	public Dictionary<string, EntityDestructType> mDestructableMap = new Dictionary<string, EntityDestructType>();
	
	/// <summary>
	/// Origin IDs present during the current load; filled in LoadUserData and cleared in
	/// AfterLoadUserData.
	/// </summary>
	HashSet<string> GameDataEntitySet = new HashSet<string>();
	/// <summary>
	/// Character ID (an entity's TargetID) → entity ID, kept in sync by creation, validation and
	/// destruction.
	/// </summary>
	Dictionary<int, string> ChrIDToEntityIDMap = new Dictionary<int, string>();

	/// <summary>
	/// Every EntityFunctionType value as an int, filled in LoadGameData.
	/// </summary>
	List<int> EntityFunctionValues = new List<int>();

	/// <summary>
	/// Missing IDs resolve to null, which the overload below ignores.
	/// </summary>
	public void DestructEntityImmediate(string entityID, EntityDestructType destructType)
	{
		DestructEntityImmediate(GetEntityData(entityID), destructType);
	}

	/// <summary>
	/// The indexer throws KeyNotFoundException for unknown keys.
	/// </summary>
	public EntityFunctionData GetFunctionData(int key)
	{
		return mGameData.EntityFunctionDataMap[key];
	}

	/// <summary>
	/// Removes an entity from the runtime dictionary and from every system that references it:
	/// triggers, mate, follower and assistant sets, hostage, alliance and school data, random
	/// quests, region lists, map sets, function lists, the interacting entity, AI and shops.
	/// Finally it releases the target unless releaseTarget is false.
	/// </summary>
	public void DestructEntityImmediate(MapEntityData entityData, EntityDestructType destructType, bool releaseTarget = true)
	{
		if(entityData == null)
			return;
		
		//根据物体类型，删除实体数据
		mUserData.mEntityDataDict.Remove(entityData.ID);
		// Static entities removed by Remove or Dead are recorded so that LoadUserData does not
		// clone them again. Delete skips the record, since it is used to purge invalid data.
		if (!entityData.Dynamic && destructType != EntityDestructType.Delete)
		{
			if (entityData.ModID == 0)
			{
				mUserData.RemovedEntityIDMap.Add(entityData.ID);
			}
			else
			{
				if (!mUserData.ModRemovedEntityIDMap.TryGetValue(entityData.ModID, out var removedSet))
				{
					removedSet = new HashSet<string>();
					mUserData.ModRemovedEntityIDMap[entityData.ModID] = removedSet;
				}
				removedSet.Add(entityData.ID);
			}
		}

		// Trigger data is cleared for every entity type, not only for characters.
		SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityFlags(entityData.ID);
		SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityCustomValues(entityData.ID);
		
		// Removing the mate goes through UnsetMate. Other characters are taken out of the sets
		// directly, bypassing SetFollower's guard that refuses to drop the hostage.
		if (entityData.GetEntityType() == MapEntityType.Character)
		{
			if (mUserData.MateID == entityData.ID)
			{
				UnsetMate();
			}
			else
			{
				// The hostage is cleared separately below, after the set removal.
				FollowerSet.Remove(entityData.ID);
			    AssistantSet.Remove(entityData.ID);
			}
            if(mUserData.HostageID == entityData.ID)
            {
                mUserData.HostageID = null;
            }
			// TargetID is the character ID for character entities, so this removes the reverse
			// index entry.
			ChrIDToEntityIDMap.Remove(entityData.TargetID);
			//删除出门标识
			SingletonMonoBehaviour<AllianceModel>.Instance.RemoveIdleMan(entityData.ID);
			
			//删除报名
			SingletonMonoBehaviour<SchoolModel>.Instance.RemoveEnrollChr(entityData.TargetID);
			
			//帮会
			SingletonMonoBehaviour<AllianceModel>.Instance.RemoveAllianceEntity(entityData.ID);
		}
		
		//随机任务处理
		SingletonMonoBehaviour<RandomQuestModel>.Instance.OnEntityDestructed(entityData.ID);
		
		// The region and map lookups need LocationID and RegionID, so they run before those fields
		// are cleared below.
		var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
		if (regionInfo != null)
		{
			regionInfo.EntityIDList.Remove(entityData.ID);
		}

		// Only a visible entity needs a hide broadcast.
		if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entityData.LocationID, entityData.RegionID))
		{
			EventDispatcher.Broadcast("Map.ShowEntity", entityData.ID, false);
		}

		var mapSet = GetMapEntities(entityData.LocationID);
		mapSet?.Remove(entityData.ID);

		var entityInfo = GetEntityInfo(entityData.InfoID);
		
		// Passing false means only lists that are already cached are touched. If the info is
		// missing, the ID is removed from every cached list, since its functions cannot be
		// checked.
		foreach (var functionValue in EntityFunctionValues)
		{
			var functionSet = GetMapEntitiesByFunctionValue(entityData.LocationID, functionValue, false);
			if(functionSet == null)
				continue;
			if (entityInfo == null || entityInfo.HaveFunctionValue((EntityFunctionType)functionValue))
			{
				functionSet.Remove(entityData.ID);
			}
		}

		// Empty location values mark the entity as off the map for any code still holding a
		// reference.
		entityData.LocationID = string.Empty;
		entityData.RegionID = string.Empty;
		
		if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity!= null && SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID.Equals(entityData.ID))
		{
			SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity = null;
		}
		
		//删除AI数据
		Singleton<MapEntityAIManager>.Instance.RemoveEntityAIData(entityData.ID);
		
		//删除商店数据
		SingletonMonoBehaviour<ShopModel>.Instance.RemoveShopData(entityData.ID);
		
		// A Dead destruction tells Release that the entity died, as opposed to a plain removal.
		if (releaseTarget)
		{
			entityData.Release(destructType == EntityDestructType.Dead);
		}
	}

	/// <summary>
	/// New-game setup: each entity scans once and gets a zero-day update.
	/// </summary>
	private void NewGameStepOne()
	{
		// Iterates a copy, so Scan or OnDayUpdated may add or remove entities without invalidating
		// the enumeration.
		using (ListPool<MapEntityData>.Block(out var entityDataList))
		{
			foreach (var pair in mUserData.mEntityDataDict)
			{
				entityDataList.Add(pair.Value);
			}

			foreach (var entityData in entityDataList)
			{
				entityData.Scan();
				entityData.OnDayUpdated(0);
			}
		}
	}

	/// <summary>
	/// Every quarter, each entity scans and due spawn points are refreshed. A refresh trims or pads
	/// each slot list to SpawnCount and recreates any entity that no longer resolves.
	/// </summary>
	void OnQuarterChanged()
	{
		// Iterates a copy, so Scan may change the dictionary.
		using (ListPool<MapEntityData>.Block(out var entityDataList))
		{
			foreach (var pair in mUserData.mEntityDataDict)
			{
				entityDataList.Add(pair.Value);
			}
			
			foreach (var entityData in entityDataList)
			{
				entityData.Scan();
			}
		}
		
		//检测刷新实体
		foreach (var pair in mUserData.SpawnDataMap)
		{
			var spawnData = pair.Value;
			// Not due yet; NextRefreshTime is in TotalQuarters.
			if(spawnData.NextRefreshTime > SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters)
				continue;

			// Spawn data whose SpawnInfo vanished during play is skipped here; AfterLoadUserData
			// removes it on the next load.
			if (mGameData.SpawnInfoMap.TryGetValue(spawnData.ID, out var spawnInfo))
			{
				spawnData.NextRefreshTime =
					SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + spawnInfo.RefreshInterval;
				//检验实体数量，并进行删改
				foreach (var pair2 in spawnData.EntityIDsMap)
				{
					if (spawnInfo.SpawnEntityInfos.TryGetValue(pair2.Key, out var spawnEntityInfo))
					{
						// Example of trimming: with SpawnCount 3 and 5 IDs, indices 4 and 3 are
						// queued for destruction and removed, leaving 3. Queued entities still
						// resolve until GameLateUpdate flushes them.
						if (pair2.Value.Count > spawnEntityInfo.SpawnCount)
						{
							for (int i = pair2.Value.Count - 1; i > spawnEntityInfo.SpawnCount - 1; i--)
							{
								AddToDestructionList(pair2.Value[i], false);
								pair2.Value.RemoveAt(i);
							}
						}
						else
						{
							// Example of padding: with SpawnCount 3 and 1 ID, two empty strings
							// are appended. GetEntityData returns null for empty IDs, so the loop
							// below fills them.
							var addCount = spawnEntityInfo.SpawnCount - pair2.Value.Count;
							for (int i = 0; i < addCount; i++)
							{
								pair2.Value.Add(string.Empty);
							}
						}

						//检查是否需要新建角色
						var isCreate = false;
						// IDs of destroyed entities also fail to resolve, so killed spawns come
						// back on the next due refresh.
						for (int i = 0; i < pair2.Value.Count; i++)
						{
							var entityID = pair2.Value[i];
							var entityData = GetEntityData(entityID);
							if (entityData == null)
							{
								using (ListPool<MapEntityData>.Block(out var entityList))
								{
									CreateEntityData(spawnEntityInfo.OptionalEntityInfoIDList.GetRandomValue(), 1, entityList);
									// The continue leaves this slot unresolved so the next refresh
									// retries it.
									if (entityList.Count == 0)
									{
										continue;
									}
									isCreate = true;
									entityData = entityList[0];
									if (entityData is CharacterEntity characterEntity)
									{
										characterEntity.ActiveAttack = true;
										characterEntity.Team = spawnData.TeamID;
									}
									SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(spawnEntityInfo.LocationID,
										spawnEntityInfo.RegionID, entityData);
									pair2.Value[i] = entityData.ID;
								}
							}
						}

						// A spawn message is recorded only when something was created, the slot
						// has a description, and the player is at that spot.
						if (isCreate && !string.IsNullOrEmpty(spawnEntityInfo.SpawnDesc) && 
						    SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(spawnEntityInfo.LocationID, spawnEntityInfo.RegionID))
						{
							SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, spawnEntityInfo.SpawnDesc);
						}
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Passes the elapsed day count to every runtime entity.
	/// </summary>
	void OnDayChanged(int elapsedDays)
	{
		//检测腐烂
		foreach (var pair in mUserData.mEntityDataDict)
		{
			pair.Value.OnDayUpdated(elapsedDays);
		}
	}

	void OnSeasonChanged()
	{
	}

	/// <summary>
	/// Flushes queued destructions once per frame. The queue is copied and cleared first, so
	/// destructions requested during the flush land in the fresh map and run next frame.
	/// </summary>
	void GameLateUpdate()
	{
		if (mDestructableMap.Count > 0)
		{
			using (ListPool<KeyValuePair<string, EntityDestructType>>.Block(out var destructList))
			{
				foreach (var pair in mDestructableMap)
				{
					destructList.Add(pair);
				}

				mDestructableMap.Clear();
				foreach (var pair in destructList)
				{
					DestructEntityImmediate(pair.Key, pair.Value);
				}
			}
		}
    }

	/// <summary>
	/// Unknown IDs are ignored. Queuing the same ID again overwrites the type, so Dead followed by
	/// Remove ends up as Remove.
	/// </summary>
	public void AddToDestructionList(string entityID, bool isDead = false)
	{
		var entityData = GetEntityData(entityID);
		if (entityData != null)
		{
			mDestructableMap[entityID] = isDead ? EntityDestructType.Dead : EntityDestructType.Remove;
			//防止同帧出现死亡走逻辑，加一个死亡的标记
			entityData.State = EntityState.Dead;
		}
	}

	/// <summary>
	/// Null or empty IDs return false instead of throwing.
	/// </summary>
	public bool IsInDestructionList(string entityID)
	{
		if (!string.IsNullOrEmpty(entityID) && mDestructableMap.ContainsKey(entityID))
		{
			return true;
		}
		return false;
	}

	//计算偷窃难度
	//thief: 偷窃者
	//itemData: 目标物品
	//amount: 偷窃数量
	public float CalcStealingSuccessRate(Character thief , ItemData itemData , int amount)
	{
		//偷窃technique.稀有度
		KnowledgeSkillData stealingData = thief.GetKnowledgeData("stealing");
        // Example: ShenFa 100 gives 0.6. A weight of 2 for 1 item gives log10(2)×0.05 ≈ 0.015, and
        // a value of 100 gives log100(100)×0.05 = 0.05. At rank 0 the rate is (0.6 − 0.05 − 0.015)
        // × 1 ≈ 0.535; rank 2 multiplies by 1.2. The result is clamped to 0.01–0.9.
        int stealingRank = stealingData != null ? stealingData.Rank : 0;
		
		//敏捷度/500 = 成功率	,最终目标偷窃成功率会乘以偷窃者成功率 1--0.9 上限0.9
		float shenfaSuccessRate = thief.GetCurrentValue(CharacterPropertyType.ShenFa) * 0.002f + 0.4f;

		//物品每重取log10后
		float weightFactor = itemData.GetProperty(ItemProperty.Weight);
		// Weightless items count as 0.2 per unit, so the logarithm below has a positive argument.
		if (weightFactor <= 0)
		{
			weightFactor = 0.2f;
		}

		weightFactor = weightFactor * amount;
		weightFactor = Mathf.Log(weightFactor, 10) * 0.05f;
		
		//物品价值取Log100后
		float valueFactor = (float)(itemData.GetProperty(ItemProperty.Value) * amount);
		// With a total value of 0, Log returns negative infinity, which drives the rate to
		// positive infinity, so the clamp yields 0.9.
		valueFactor = Mathf.Log(valueFactor, 100) * 0.05f;
		
		//减去后为最终的偷窃成功率，最低不低于0.01
		float successRate = Mathf.Clamp((shenfaSuccessRate - valueFactor - weightFactor) * (1 + stealingRank*0.1f), 0.01f , 0.9f);

		return successRate;
	}

	//计算 偷窃力 用来处理偷窃对目标突然袭击的处理
	public int CalcStealPower(Character thief)
	{
		//偷窃technique.稀有度
		KnowledgeSkillData stealingData = thief.GetKnowledgeData("stealing");
		
		// Steal power is (ShenFa + 200) × (1 + rank × 0.1), rounded up. For example, ShenFa 100 at
		// rank 0 gives 300.
		int stealingRank = stealingData != null ? stealingData.Rank : 0;
		//敏捷度
		int shenfa = thief.GetCurrentValue(CharacterPropertyType.ShenFa);
		//敏捷度+200 乘以技法倍率 作为偷窃力
		int stealPower = Mathf.CeilToInt((shenfa + 200) * (1 + stealingRank*0.1f));
		
		return stealPower;
	}
	
	#endregion

	/// <summary>
	/// The mate is always both a follower and an assistant; empty IDs are ignored.
	/// </summary>
	public void SetMate(string mateID)
	{
		if(string.IsNullOrEmpty(mateID))
			return;
		
		mUserData.MateID = mateID;
		SetFollower(mateID, true);
		SetAssistant(mateID, true);
	}

	/// <summary>
	/// MateID is cleared before the set calls, because SetFollower and SetAssistant refuse to
	/// remove the current mate.
	/// </summary>
	public void UnsetMate()
	{
		if(string.IsNullOrEmpty(mUserData.MateID))
			return;
		
		var id = mUserData.MateID;
		mUserData.MateID = null;
		SetFollower(id, false);
		SetAssistant(id, false);
	}


	//是否为同行人员
	public bool IsFollower(string entityID)
	{
		return FollowerSet.Contains(entityID);
	}

	/// <summary>
	/// Adds or removes a follower, then broadcasts a refresh for that entity even if the set did
	/// not change. Empty IDs are ignored.
	/// </summary>
	public void SetFollower(string entityID, bool isFollow = true)
	{
		if(string.IsNullOrEmpty(entityID))
			return;
		
		if (isFollow)
		{
			FollowerSet.Add(entityID);
		}
		else
		{
			// The mate and the hostage cannot stop following through this call; UnsetMate or
			// clearing HostageID must happen first.
			if (mUserData.MateID == entityID || mUserData.HostageID == entityID)
				return;
			FollowerSet.Remove(entityID);
		}

		EventDispatcher.Broadcast("Map.RefreshEntityItem", entityID);
	}
	
	public void SetAssistant(string entityID, bool isAdd)
	{
		if(string.IsNullOrEmpty(entityID))
			return;
		
		if (isAdd)
		{
			AssistantSet.Add(entityID);
		}
		else
		{
			// Only the mate is protected from removal here.
			if (mUserData.MateID == entityID)
				return;
			AssistantSet.Remove(entityID);
		}
	}

	/// <summary>
	/// Hands out the same counter that spawn points use, so team IDs never repeat within a save.
	/// </summary>
	public int GetNextTeamID()
	{
		return mUserData.NextTeamID++;
	}

	/// <summary>
	/// Comparison for ordering runtime entity lists. Missing entities come first, then types by
	/// EntityTypeSortIDMap. For characters, those not in a school come before school members, and
	/// members are ordered by their index in DispatchedChrIDList. Non-members are ordered
	/// non-followers first, then static before dynamic, then higher Gen first, then by ID.
	/// Non-characters are ordered static first, then by ID.
	/// </summary>
	public int SortEntityList(string id1, string id2)
	{
		var entityData1 = GetEntityData(id1);
		var entityData2 = GetEntityData(id2);
		if (entityData1 != null && entityData2 != null)
		{
			var type1 = mGameData.EntityTypeSortIDMap[(int)entityData1.GetEntityType()];
			var type2 = mGameData.EntityTypeSortIDMap[(int)entityData2.GetEntityType()];
			if (type1 == type2)
			{
				if (entityData1.GetEntityType() == MapEntityType.Character)
				{
					var chr1 = entityData1.GetTarget<Character>();
					var chr2 = entityData2.GetTarget<Character>();
					bool isJoin1 = chr1.IsJoinedSchool();
					bool isJoin2 = chr2.IsJoinedSchool();
					if (isJoin1 == isJoin2)
					{
						if(isJoin1)
						{
							// IndexOf returns -1 for characters not in the dispatch list, so they
							// sort before dispatched ones.
							var index1 = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.IndexOf(chr1.ID);
							var index2 = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.IndexOf(chr2.ID);
							return index1.CompareTo(index2);
						}
						else
						{
							bool followFlag1 = IsFollower(id1);
							bool followFlag2 = IsFollower(id2);
							if (followFlag1 == followFlag2)
							{
				// Reached only for two non-school, same-follow-state characters.
				if (entityData1.Dynamic == entityData2.Dynamic)
                {
                    //排辈分
                    if (chr1.Gen == chr2.Gen)
                    {
                        return id1.CompareTo(id2);
                    }
                    else
                    {
                        return - chr1.Gen.CompareTo(chr2.Gen);
                    }
                }
                else
                {
                    if (!entityData1.Dynamic)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
							}
							else
							{
								if (!followFlag1)
								{
									return -1;
								}
								else
								{
									return 1;
								}
							}
						}
					}
					else
					{
						if (!isJoin1)
						{
							return -1;
						}
						else
						{
							return 1;
						}
					}

				}
				else
				{
					if (entityData1.Dynamic == entityData2.Dynamic)
					{
						return id1.CompareTo(id2);
					}
					else
					{
						if (!entityData1.Dynamic)
						{
							return -1;
						}
						else
						{
							return 1;
						}
					}
				}
			}
			else
			{
				return type1.CompareTo(type2);
			}
		}
		else
		{
			// A missing entity sorts before an existing one; two missing ones compare equal.
			if (entityData1 == null && entityData2 == null)
			{
				return 0;
			}
			return entityData1 == null ? -1 : 1;
		}
	}
	
	/// <summary>
	/// Editor ordering over origin data. Missing entries come first, then environment objects, then
	/// the remaining types in enum order, then by ID.
	/// </summary>
	public int SortEditorEntityList(string id1, string id2)
	{
		var entityData1 = GetOriginData(id1);
		var entityData2 = GetOriginData(id2);

		if (entityData1 == null || entityData2 == null)
		{
			if (entityData1 == null && entityData2 != null)
			{
				return -1;
			}
			if (entityData2 == null && entityData1 != null)
			{
				return 1;
			}
			return 0;
		}
		
		var type1 = entityData1.GetEntityType();
		var type2 = entityData2.GetEntityType();
		if (type1 != type2)
		{
			if (type1 == MapEntityType.EnvironmentObj)
			{
				return -1;
			}
			if (type2 == MapEntityType.EnvironmentObj)
			{
				return 1;
			}
			return type1.CompareTo(type2);
		}
		else
		{
			return id1.CompareTo(id2);
		}
	}

	/// <summary>
	/// Returns the cached list of entities on a map that have a given function. With cacheData
	/// false, it only returns an existing list or null and never creates one. With cacheData true,
	/// missing levels are created and a newly created list is filled once from the map's entity
	/// set. After that, the list is kept current by OnEntityMapChanged and DestructEntityImmediate.
	/// </summary>
	public List<string> GetMapEntitiesByFunctionValue(string mapID, int functionValue, bool cacheData)
	{
		if (string.IsNullOrEmpty(mapID))
		{
			return null;
		}

		bool cacheFlagFunctionList = false;
		if (!mMapFunctionEntityDict.TryGetValue(mapID, out var functionEntityDict))
		{
			if (cacheData)
			{
				cacheFlagFunctionList = true;
				functionEntityDict = new Dictionary<int, List<string>>();
				mMapFunctionEntityDict[mapID] = functionEntityDict;
			}
			else
			{
				return null;
			}
		}

		if (!functionEntityDict.TryGetValue(functionValue, out var functionSet))
		{
			if (cacheData)
			{
				cacheFlagFunctionList = true;
				functionSet = new List<string>();
				functionEntityDict[functionValue] = functionSet;
			}
			else
			{
				return null;
			}
		}

		// The non-short-circuit & gives the same result as && here; the list is filled only when
		// this call created it.
		if (cacheData & cacheFlagFunctionList)//缓存数据且缓存标记 状态为处于缓存中
		{
			var entityIDSet = GetMapEntities(mapID);
			foreach (var entityID in entityIDSet)
			{
				var entityData = GetEntityData(entityID);
				if(entityData == null)
					continue;
				
				var entityInfo = GetEntityInfo(entityData.InfoID);
				if (entityInfo != null && entityInfo.HaveFunctionValue((EntityFunctionType)functionValue))
				{
					functionSet.Add(entityID);
				}
			}
		}

		return functionSet;
	}

	/// <summary>
	/// Returns the entity ID set for a map, creating an empty one on first use; only a null or
	/// empty map ID returns null.
	/// </summary>
	public HashSet<string> GetMapEntities(string mapID)
	{
		if (string.IsNullOrEmpty(mapID))
		{
			return null;
		}

		//首先检查需不需要建立，如果无则建立
		if (!mMapEntitiesMap.TryGetValue(mapID, out var entitySet))
		{
			entitySet = new HashSet<string>();
			mMapEntitiesMap[mapID] = entitySet;
		}
		return entitySet;
	}
	
	public Dictionary<string, HashSet<string>> mMapEntitiesMap = new Dictionary<string, HashSet<string>>();
	
	/// <summary>
	/// Finds the region path within one map and inserts the steps at the end of results in
	/// start-to-target order. The start region itself is excluded. Cost is the hop count from the
	/// start, with no heuristic, so the cell with the fewest hops is expanded first. Nothing is
	/// added if the start equals the target, the target region is missing, or no path exists.
	/// </summary>
	public void AStarNavigation(string mapID, string startRegionID, string targetRegionID, ref List<NavigationStep> results)
	{
		if (startRegionID == targetRegionID)
		{
			return;
		}

		var targetRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, targetRegionID);
		if (targetRegionInfo == null) // 数据异常 丢弃该路径
		{
			return;
		}
		
		// Every cell taken from MapModel's pool is tracked in memberList and returned at the end.
		// The steps added to results are not recycled here and belong to the caller.
		List<NavigationCell> openList = ListPool<NavigationCell>.Get();
		List<NavigationCell> closeList = ListPool<NavigationCell>.Get();
		List<NavigationCell> memberList = ListPool<NavigationCell>.Get();
			
		NavigationCell cell = SingletonMonoBehaviour<MapModel>.Instance.GetCell();
		memberList.Add(cell);
		cell.RegionID = startRegionID;//root为当前前站
		openList.Add(cell);//先添加到openlist
		
		while (openList.Count > 0)
		{
			// Takes the cell with the lowest cost; on a tie, the earliest in openList wins.
			NavigationCell tempCell = openList[0];
			var tempIndex = 0;
			if (openList.Count > 1)
			{//寻找openlist内最逼近末点的cell
				for (var i = 0; i < openList.Count; i++)
				{
					var tCell = openList[i];
					if (tCell.Cost < tempCell.Cost)
					{
						tempCell = tCell;
						tempIndex = i;
					}
				}
			}
			
			//从openlist内删除该cell		
			openList.RemoveAt(tempIndex);
			//添加如closelist
			closeList.Add(tempCell);
			
			// Example: for start A, then B, then target C, parents lead C→B→A. Inserting at the
			// original count while walking back from C gives the steps [B, C].
			if (tempCell.RegionID.Equals(targetRegionInfo.ID))//已找到path
			{
				var node = tempCell;//目标根节点
				var loopCount = results.Count;
				while (node != cell)
				{
					NavigationStep step = SingletonMonoBehaviour<MapModel>.Instance.GetStep();
					step.MapID = mapID;
					step.Direction = node.Direction;
					step.RegionID = node.RegionID;
					results.Insert(loopCount, step);
					node = node.Parent;
				}
				break;
			}
			
			// Neighbors are the exits of the current region that are active under the map flags.
			var tRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, tempCell.RegionID);
			//获取该cell的子节点
			foreach(var exitInfo in tRegionInfo.ExitInfoList)
			{
				// An exit to another map is skipped unless its region ID equals the target region.
				if (!exitInfo.LocationID.Equals(mapID) && !exitInfo.RegionID.Equals(targetRegionID))
				{
					continue;
				}

				if (!exitInfo.IsAcitve(SingletonMonoBehaviour<MapModel>.Instance.mUserData.MapFlags))
				{
					continue;
				}
					
				//遍历该cell的子节点
				var inCloseList = false;
				foreach (var clCell in closeList)
				{
					//需要该cell不存在于closelist内
					if (clCell.RegionID.Equals(exitInfo.RegionID))
					{
						inCloseList = true;
						break;
					}
				}
				if(inCloseList)
					continue;

				var inOpenList = false;
				foreach (var childCell in openList)
				{
					//寻找该cell是否存在于openList内
					if (childCell.RegionID.Equals(exitInfo.RegionID))//如存在于openlist内
					{
						inOpenList = true;
						break;
					}
				}	
				// A region already in openList is not re-parented. With unit costs, its first
				// parent is already on a shortest path.
				if (!inOpenList)
				{
					//生成一个AI cell
					var childCell = SingletonMonoBehaviour<MapModel>.Instance.GetCell();
					memberList.Add(childCell);

					openList.Add(childCell);
					//寻找到子节点后，将该子节点调整为刚找到的nearest node
					childCell.RegionID = exitInfo.RegionID;
					childCell.Parent = tempCell;
					childCell.Direction = exitInfo.Direction;
					var childRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, childCell.RegionID);

					//生成该节点patch记分
					childCell.Cost = tempCell.Cost + 1;
				}
			}
		}
			
		foreach (var member in memberList)
		{
			SingletonMonoBehaviour<MapModel>.Instance.RecycleCell(member);
		}

		ListPool<NavigationCell>.Recycle(openList);
		ListPool<NavigationCell>.Recycle(closeList);
		ListPool<NavigationCell>.Recycle(memberList);
	}

	//寻路
	public void Navigation(string entityID, string finalMapID, string finalRegionID,
		List<NavigationStep> results, bool randomNeighbor = true)
	{
		// Plans a route for an entity and appends the steps to results. Within one map this is a
		// single AStarNavigation call. Across maps, MapModel gives the sequence of maps; each leg
		// routes to a border region chosen from NeighborMap, at random or the first entry, then
		// adds a step into the next map, and the last leg routes to finalRegionID.
		var entityData = GetEntityData(entityID);
		using var _ = ListPool<KeyValuePair<string, string>>.Block(out var idList);

		if (finalMapID != entityData.LocationID)
        {
			//先搜索大地图的路径
			var mapIDList = ListPool<string>.Get();
			SingletonMonoBehaviour<MapModel>.Instance.GetMapPath(entityData.LocationID, finalMapID, ref mapIDList);
			//在存在地图时，根据地图id重新寻找大地图的相应路径
			var startRegionID = entityData.RegionID;
			for (var i = 0; i < mapIDList.Count; i++)
			{
				var srcMapID = mapIDList[i];
				var startRegionID2 = startRegionID;
				var targetRegionID = startRegionID2;
				if(i < mapIDList.Count - 1)
				{
					var targetMapID = mapIDList[i+1];
					var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(srcMapID);
					// If no neighbor entry exists for this pair, the leg adds nothing and the next
					// leg starts from the unchanged region.
					if (mapInfo.NeighborMap.TryGetValue(targetMapID, out var neighborList) && neighborList.Count > 0)
					{
						MapNeighborInfo neighborInfo;
						if (randomNeighbor)
						{
							neighborInfo = neighborList.GetRandomValue();	
						}
						else
						{
							neighborInfo = neighborList[0];
						}
						// The neighbor's TargetRegionID, on the next map, becomes the start of the
						// next leg.
						startRegionID = neighborInfo.TargetRegionID;
						targetRegionID = neighborInfo.RegionID;

						AStarNavigation(srcMapID, startRegionID2, targetRegionID, ref results);

						NavigationStep step = SingletonMonoBehaviour<MapModel>.Instance.GetStep();
						step.MapID = targetMapID;
						step.Direction = neighborInfo.Direction;
						step.RegionID = neighborInfo.TargetRegionID;
						results.Add(step);
					}
				}
				else
				{
					targetRegionID = finalRegionID;
					AStarNavigation(srcMapID, startRegionID2, targetRegionID, ref results);
				}
			}
			ListPool<string>.Recycle(mapIDList);
        }
        else
        {
			AStarNavigation(finalMapID, entityData.RegionID, finalRegionID, ref results);
        }
		
	}

	/// <summary>
	/// Null or empty IDs give a null entity, which the overload below dereferences.
	/// </summary>
	public string GetNearestCity(string entityID)
	{
		var entityData = GetEntityData(entityID);
		return GetNearestCity(entityData);
	}

	/// <summary>
	/// Returns the map's NearestCity, or the entity's own location when that field is empty, or
	/// null if the map is unknown.
	/// </summary>
	public string GetNearestCity(MapEntityData entity)
	{
        MapInfo currentMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        if(currentMapInfo != null)
		{
			if (!string.IsNullOrEmpty(currentMapInfo.NearestCity))
			{
				//找到参与者当前所属的城市
				return currentMapInfo.NearestCity;
			}
			//参与者当前区域本身就是城市状态
			return entity.LocationID;
		}
		return null;
	}

	/// <summary>
	/// Moves the entity ID between per-map sets and between the function lists that are already
	/// cached (false means none are created). Duplicate adds to the target list are skipped. The
	/// entity and its info must exist.
	/// </summary>
	public void OnEntityMapChanged(string entityID, string srcMapID, string targetMapID)
	{
		var srcSet = GetMapEntities(srcMapID);
		srcSet?.Remove(entityID);
		var targetSet = GetMapEntities(targetMapID);
		targetSet?.Add(entityID);
		
		var entityData = GetEntityData(entityID);
		var entityInfo = GetEntityInfo(entityData.InfoID);
		foreach (var functionValue in EntityFunctionValues)
		{
			if (entityInfo.HaveFunctionValue((EntityFunctionType)functionValue))
			{
				var srcList = GetMapEntitiesByFunctionValue(srcMapID, functionValue, false);
				if (srcList != null)
				{
					srcList.Remove(entityID);
				}

				var targetList = GetMapEntitiesByFunctionValue(targetMapID, functionValue, false);
				if (targetList != null && !targetList.Contains(entityID))
				{
					targetList.Add(entityID);
				}
			}
		}
	}

	/// <summary>
	/// Checks the player's current region, not the target's, for people who see an act against
	/// targetEntity. It returns true at once if the target is on its alliance's family map. Other
	/// human character entities in Normal state, except the leader, are considered. Relatives or
	/// friends of the target produce a record and, for a killing hit or a kidnap, a social memory.
	/// Witnesses who are neither school members nor followers make the result true.
	/// </summary>
	public bool HasWitness(CharacterEntity targetEntity, GeneralInteractionType interactionType)
	{
		var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
		if (regionInfo == null)
			return false;

		var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(targetEntity.GetTarget<Character>().Alliance);
		if (allianceInfo != null)
		{
			if (targetEntity.LocationID == allianceInfo.FamilyMapID)
				return true;
		}
		
		bool hasEthicsWitness = false;
		var chr = targetEntity.GetTarget<Character>();
		var leaderChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
		
		//遍历所有该信息下的实体
		foreach (var otherEntityID in regionInfo.EntityIDList)
		{
			if(otherEntityID == targetEntity.ID)
				continue;

			// Non-character entities and those not in Normal state cannot witness.
			var otherEntity = GetEntityData(otherEntityID) as CharacterEntity;
			if (otherEntity == null || otherEntity.State != EntityState.Normal)
			{
				continue;
			}
				
			//发现一个角色
			var otherChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(otherEntity.TargetID);
			if (otherChr != null && otherChr.IsHuman() && otherChr.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
			{
				var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(otherChr.ID);
				// Friends and relatives are recorded even when they do not count as ethics
				// witnesses below.
				if (socialData.IsRelative(chr.ID) || socialData.IsFriend(chr.ID))
				{
					var viewStr = LocalizationManager.Instance.FormatTextID("1170", otherChr.GetName());
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, viewStr);
					if (interactionType == GeneralInteractionType.Hit)
					{
						if (targetEntity.State == EntityState.Dead)
						{
							socialData.AddRecord("60082", leaderChr.GetName());
						}
					}
					else if(interactionType == GeneralInteractionType.Kidnap)
					{
						socialData.AddRecord("60083", leaderChr.GetName());
					}
				}

				if (!otherChr.IsJoinedSchool() && !IsFollower(otherEntityID))
				{
					hasEthicsWitness = true;
				}
			}
		}
		
		return hasEthicsWitness;
	}
	
	#region Editor

	//保存单个地图实体
	public void SaveEntityInfo(string infoID)
	{
		// Unknown IDs are ignored.
		if (mEntityInfoDict.TryGetValue(infoID, out var entityInfo))
        {
			SaveEntityInfo(entityInfo);
        }
	}

	public void SaveEntityInfo(MapEntityInfo entityInfo)
	{
		// An empty timetable is stored as null so that the file omits it.
		if (entityInfo.TimeTableList != null && entityInfo.TimeTableList.Count == 0)
        {
			entityInfo.TimeTableList = null;
        }
		var dataType = ModManager.GetDataTypeByModID(entityInfo.ModID);
		var path = string.Format(EntityInfoPath, entityInfo.ID);
		DataManager.Instance.Save(path, entityInfo, dataType, modID:entityInfo.ModID);
		LocalizationManager.Instance.SaveLanguageData((int)LocalizationType.MapEntity, entityInfo.ID, entityInfo.GetLanguageData(), entityInfo.ModID);
	}

	//删除地图数据
	public void RemoveEntityInfo(string infoID)
    {
		// Deletes an info's folder and drops it from memory. An unknown ID still deletes the
		// matching folder in base game data, with mod ID 0.
		var dataType = DataType.Game;
        ulong modID = 0;
        if (mEntityInfoDict.TryGetValue(infoID, out var mapEntityInfo))
        {
			dataType = ModManager.GetDataTypeByModID(mapEntityInfo.ModID);
			modID = mapEntityInfo.ModID;
		}
		DataManager.Instance.DeleteDir(EntityInfoDir + infoID, dataType, modID:modID);
		mEntityInfoDict.Remove(infoID);
	}

	//保存地图实体信息
	public void SaveEntityDataByEditor(MapEntityData entityData)
	{
		// Writes one origin entity to its own file under the data type of its ModID.
		var path = string.Format(EntityDataPath, entityData.ID);
		var dataType = ModManager.GetDataTypeByModID(entityData.ModID);
		DataManager.Instance.Save(path, entityData, dataType, modID : entityData.ModID);
	}

	public void SaveAllInfoByEditor()
	{
		foreach (var mapEntityInfo in mEntityInfoDict.Values)
        {
			SaveEntityInfo(mapEntityInfo);
		}
	}

	/// <summary>
	/// Writes only origin entities whose ModID equals modID; the default 0 saves base data.
	/// </summary>
	public void SaveAllDataByEditor(ulong modID = 0)
	{
		foreach (var pair in OriginEntityDict)
		{
			var entityData = pair.Value;
			if (entityData.ModID == modID)
			{
				SaveEntityDataByEditor(entityData);
			}
		}
	}

	/// <summary>
	/// Deletes one origin entity's file; the in-memory entry is left for the caller to remove.
	/// </summary>
	public void DeleteEntityData(string entityID, ulong modID)
	{
		var path = string.Format(EntityDataPath, entityID);
		var dataType = ModManager.GetDataTypeByModID(modID);
		DataManager.Instance.DeleteData(path, dataType, modID);
	}

	/// <summary>
	/// Counter appended to editor IDs so that IDs generated within the same second differ.
	/// </summary>
	private int EntityDataEditorIndex = 0;
	
	/// <summary>
	/// Builds editor IDs as mod ID, a second-resolution timestamp and the running index, joined by
	/// underscores.
	/// </summary>
	public string GetNextDataIDByEditor(ulong modID)
	{
		return LocalizationManager.Instance.Format("{0}_{1}_{2}", modID.ToString(),
			DateTime.Now.ToString("yyyyMMddHHmmss"), EntityDataEditorIndex++.ToString());
	}
	
	/// <summary>
	/// Creates static origin entities with TargetID -1, so ValidateEntityData creates their targets
	/// when a save loads them. Items are split into full stacks plus a remainder. An unknown item
	/// info creates nothing.
	/// </summary>
	public void CreateEntityDataByEditor(string infoID, int count, ulong modID, List<MapEntityData> result)
	{
		var entityInfo = GetEntityInfo(infoID);
		switch (entityInfo.Type)
		{
			case MapEntityType.Character:
				for (var i = 0; i < count; i++)
				{
					MapEntityData entity = new CharacterEntity(GetNextDataIDByEditor(modID), infoID, -1);
					result.Add(entity);
					entity.Dynamic = false;
					OriginEntityDict.Add(entity.ID, entity);
				}
				break;
			case MapEntityType.Item:
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(entityInfo.TargetID, out var itemInfo))
				{
					//如果数量大于 则需要创建多组
					int count1 = count / itemInfo.MaxStack;
					// Example: a count of 25 with MaxStack 10 gives two entities of 10 and one of
					// 5; a count of 10 gives a single entity of 10.
					int count2 = count % itemInfo.MaxStack;

					for (int i = 0; i < count1; i++)
                    {
						MapEntityData entity = new ItemEntity(GetNextDataIDByEditor(modID), infoID, -1, itemInfo.MaxStack);
						result.Add(entity);
						entity.Dynamic = false;
						OriginEntityDict.Add(entity.ID, entity);
					}

					if (count2 > 0)
                    {
						MapEntityData entity = new ItemEntity(GetNextDataIDByEditor(modID), infoID, -1, count2);
						result.Add(entity);
						entity.Dynamic = false;
						OriginEntityDict.Add(entity.ID, entity);
					}
                }
				break;
			case MapEntityType.EnvironmentObj:
				for (var i = 0; i < count; i++)
				{
					MapEntityData entity = new EnvironmentEntity(GetNextDataIDByEditor(modID), infoID, -1);
					result.Add(entity);
					entity.Dynamic = false;
					OriginEntityDict.Add(entity.ID, entity);
				}
				break;

		}
	}
	
	/// <summary>
	/// Deletes the file when the origin exists, then drops the entry in any case.
	/// </summary>
	public void RemoveEntityByEditor(string entityDataID)
    {
		var entity = GetOriginData(entityDataID);
		if (entity != null)
		{
			DeleteEntityData(entityDataID, entity.ModID);
		}

		OriginEntityDict.Remove(entityDataID);
    }
	
	/// <summary>
	/// Registers the origin entities of one location in their regions so the editor can show them;
	/// entries whose region is missing are skipped.
	/// </summary>
	public void LoadEntitiesByEditor(string locationID)
    {
		foreach (var pair in OriginEntityDict)
        {
			if (pair.Value.LocationID.Equals(locationID))
            {
				var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID, pair.Value.RegionID);
				if (regionInfo != null)
				{
					regionInfo.AddEntityID(pair.Key);
				}
			}
        }
	}

	#endregion

	#region Editor-New

	/// <summary>
	/// Copies an info under a new ID and mod. Returns null if the ID is taken. The clone's TargetID
	/// and its language data ID are also set to the new ID. Nothing is written to disk here.
	/// </summary>
	public MapEntityInfo CloneEntityInfo(MapEntityInfo entityInfo, string newID, ulong modID)
	{
		if (!mEntityInfoDict.ContainsKey(newID))
		{
			var newMapEntityInfo = entityInfo.CloneObject(true);
			newMapEntityInfo.ModID = modID;
			newMapEntityInfo.ID = newID;
			newMapEntityInfo.TargetID = newID;

			var languageData = newMapEntityInfo.GetLanguageData();
			languageData.ID = newID;
			mEntityInfoDict[newID] = newMapEntityInfo;
			return newMapEntityInfo;
		}

		return null;
	}

	/// <summary>
	/// Creates and registers an empty info with blank appear and disappear text. Dictionary.Add
	/// throws if the ID already exists.
	/// </summary>
	public MapEntityInfo GenerateEntityInfo(string targetID, MapEntityType type, ulong modID = 0)
	{
		var entity = new MapEntityInfo
		{
			ID = targetID,
			ModID = modID,
			TargetID = targetID,
			Type = type
		};
		
		var languageData = new LanguageData
		{
			ID = targetID,
			Map = new Dictionary<string, string>(),
			ChildMap = new Dictionary<string, LanguageData>(),
			Type = (int)LocalizationType.MapEntity,
		};
		languageData.SetText("AppearDesc", string.Empty);
		languageData.SetText("DisappearDesc", string.Empty);
		entity.SetLanguageData(languageData);
		
		mEntityInfoDict.Add(entity.ID, entity);
		return entity;
	}
	
	/// <summary>
	/// Renames an info or, when targetID is null, deletes it, carrying the change into every
	/// dependent store. Origin entities are re-pointed and saved, or deleted; trigger properties
	/// are replaced, with an empty string meaning removal; shop and random quest references are
	/// moved or dropped. Finally, the info is saved under the new ID and the old folder is removed.
	/// </summary>
	public void SetEntityInfoID(string srcID, string targetID)
    {
		if(srcID == targetID)
			return;
		
		// Renaming onto an existing ID is refused, so no other info is overwritten.
		if(targetID != null && mEntityInfoDict.ContainsKey(targetID))
			return;
		
		//保存一个数据用于数据编辑器保存使用
		if (mEntityInfoDict.TryGetValue(srcID, out var entityInfo))
        {
			var modID = entityInfo.ModID;
			//处理地图文本数据文件
			if (targetID != null)
			{
				// The info object is renamed in place and stays under srcID in the dictionary
				// until the end, so RemoveEntityInfo can still find its ModID.
				var languageData = entityInfo.GetLanguageData();
				entityInfo.ID = targetID;
				languageData.ID = targetID;
			}
			//修改依赖该数据的所有实体数据
			if (targetID != null)
			{
				foreach (var pair in OriginEntityDict)
				{
					var entityData = pair.Value;
					if(!entityData.InfoID.Equals(srcID))
						continue;
					
					entityData.InfoID = targetID;
					SaveEntityDataByEditor(entityData);
				}
			}
			else
			{
				// Deleting an info deletes every origin entity that uses it, both on disk and in
				// memory.
				using (ListPool<MapEntityData>.Block(out var removeList))
				{
					foreach (var pair in OriginEntityDict)
					{
						var entityData = pair.Value;
						if(!entityData.InfoID.Equals(srcID))
							continue;
						
						removeList.Add(entityData);
					}

					foreach (var entityData in removeList)
					{
						DeleteEntityData(entityData.ID, entityData.ModID);
						OriginEntityDict.Remove(entityData.ID);
					}
				}
			}
			//修改依赖该数据的触发器数据
			SingletonMonoBehaviour<TriggerModel>.Instance.ReplaceTriggerProperty("MapEntityInfo", srcID, targetID ?? string.Empty, modID);
			//处理商店数据文件
			if (SingletonMonoBehaviour<ShopModel>.Instance.ShopInfoMap.TryGetValue(srcID, out var shopInfo))
			{
				// The shop info moves to the new key, or disappears on deletion, and is saved
				// under the info's mod.
				SingletonMonoBehaviour<ShopModel>.Instance.ShopInfoMap.Remove(srcID);
				if (targetID != null)
				{
					SingletonMonoBehaviour<ShopModel>.Instance.ShopInfoMap[targetID] = shopInfo;
				}
				SingletonMonoBehaviour<ShopModel>.Instance.SaveByEditor(modID);
			}

			var questInfoMap = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetAllQuestInfoMap();
			foreach (var questInfo in questInfoMap.Values)
			{
				var change = false;
				for (var i = 0; i < questInfo.EntityInfoList.Count; i++)
				{
					var entityRandomInfo = questInfo.EntityInfoList[i];
					if (entityRandomInfo.mEntityInfoWeightMap!=null && entityRandomInfo.mEntityInfoWeightMap.TryGetValue(srcID, out var value))
					{
						if (targetID != null)
						{
							entityRandomInfo.mEntityInfoWeightMap[targetID] = value;
						}
						entityRandomInfo.mEntityInfoWeightMap.Remove(srcID);
						change = true;
					}
				}

				if (change)
				{
					SingletonMonoBehaviour<RandomQuestModel>.Instance.SaveQuestInfo(questInfo.ID);
				}
			}
			
			// The new entry is saved before the old folder is deleted, so the info stays on disk
			// under one of its two IDs throughout.
			if (targetID != null)
			{
				mEntityInfoDict[targetID] = entityInfo;
				SaveEntityInfo(entityInfo);
			}
			RemoveEntityInfo(srcID);
		}
    }

	/// <summary>
	/// Strips item pool entries whose item info no longer exists, removes pools left empty, and
	/// sets ItemPools to null when none remain.
	/// </summary>
	public void Validate()
    {
		foreach (var pair in mEntityInfoDict)
		{
			var entityinfo = pair.Value;
			if (entityinfo.ItemPools != null)
			{
				// Both loops run backwards so RemoveAt does not skip the next element.
				for (var i = entityinfo.ItemPools.Count - 1; i >= 0; i--)
				{
					var pool = entityinfo.ItemPools[i];
					for (var j = pool.ItemList.Count - 1; j >= 0; j--)
					{
						var info = pool.ItemList[j];
						if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(info.InfoID, out _))
						{
							pool.ItemList.RemoveAt(j);
							Debug.LogFormat("{0}的物品{1}丢失", entityinfo.ID, info.InfoID);
						}
					}

					if (pool.ItemList.Count == 0)
					{
						entityinfo.ItemPools.RemoveAt(i);
					}
				}

				if (entityinfo.ItemPools.Count == 0)
				{
					entityinfo.ItemPools = null;
				}
			}
        }
	}

	/// <summary>
	/// Imports spawn tables from a workbook chosen in a file dialog; a cancelled dialog returns
	/// null. In the first named sheet, each row gives a spawn ID, pipe-separated slot IDs and a
	/// refresh interval. In the second, each row sets one slot's count, location, region,
	/// description and pipe-separated candidate info IDs.
	/// </summary>
	public static Dictionary<int,SpawnInfo> LoadExcelData()
    {
		Dictionary<int, SpawnInfo> spawnDataMap = null;
        string filePath = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath,
			"*.xlsx;*.xls", "Excel文件");
		if (filePath.Length > 0)
		{
			// FileShare.ReadWrite lets the file be read while another program has it open.
			using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			using var excelReader = ExcelReaderFactory.CreateReader(stream);
			do
			{
				// The second sheet adds to the map created by the first, so the first must come
				// earlier in the workbook.
				if(excelReader.Name.Equals("刷怪1"))
                {
					excelReader.Read(); // 忽略第一行
					spawnDataMap = new Dictionary<int, SpawnInfo>();
					while (excelReader.Read())
					{
						// Rows whose first cell is not an integer, such as blank rows, are
						// skipped; other malformed number cells throw from int.Parse.
						if (int.TryParse(excelReader.GetValue(0)?.ToString(), out var id))
						{
							var spawnInfo = new SpawnInfo
							{
								ID = id,
								SpawnEntityInfos = new Dictionary<int, SpawnEntityInfo>(),
								RefreshInterval = int.Parse(excelReader.GetValue(2).ToString()),
							};
							spawnDataMap.Add(id, spawnInfo);
							var entityinfoIDStrs = excelReader.GetValue(1).ToString().Split('|');
							foreach (var str in entityinfoIDStrs)
                            {
								var entityinfoID = int.Parse(str);
								spawnInfo.SpawnEntityInfos[entityinfoID] = new SpawnEntityInfo
                                {
									ID = entityinfoID,
									OptionalEntityInfoIDList = new List<string>()
                                };
                            }
						}
					}
				}
				else if (excelReader.Name.Equals("刷怪2"))
                {
					excelReader.Read(); // 忽略第一行
					while (excelReader.Read())
					{
						if (int.TryParse(excelReader.GetValue(0)?.ToString(), out var id))
						{
							// Rows that name an unknown spawn ID or slot ID are ignored.
							if (spawnDataMap.TryGetValue(id, out var spawnData))
                            {
								var entityinfoID = int.Parse(excelReader.GetValue(1).ToString());
								if (spawnData.SpawnEntityInfos.TryGetValue(entityinfoID, out var spawnEntityInfo))
                                {
									spawnEntityInfo.SpawnCount = int.Parse(excelReader.GetValue(3).ToString());
									spawnEntityInfo.LocationID = excelReader.GetValue(4).ToString();
									spawnEntityInfo.RegionID = excelReader.GetValue(5).ToString();
									spawnEntityInfo.SpawnDesc = excelReader.GetValue(6)?.ToString();
									// Candidate IDs are appended, so two rows for the same slot
									// combine their candidate lists.
									var entityinfoIDStrs = excelReader.GetValue(2).ToString().Split('|');
									foreach (var str in entityinfoIDStrs)
									{
										spawnEntityInfo.OptionalEntityInfoIDList.Add(str);
									}
								}
							}
						}
					}
				}
			} while (excelReader.NextResult());
			
		}

		// Null when no file was chosen or when the first sheet is absent.
		return spawnDataMap;
	}
	#endregion

	/// <summary>
	/// Authored entity data by ID, for both base and mod content. Runtime entities are clones of
	/// these entries, and static entities are re-synced against them in ValidateEntityData.
	/// </summary>
	public Dictionary<string, MapEntityData> OriginEntityDict = new Dictionary<string, MapEntityData>();

	#region 同行

	/// <summary>
	/// IDs of entities travelling with the player. This set is authoritative at runtime and is
	/// persisted through FollowerList in SaveGame.
	/// </summary>
	public HashSet<string> FollowerSet = new HashSet<string>();
	
	#endregion
	
	/// <summary>
	/// IDs of assistant entities; the mate is always included, and the set is persisted through
	/// AssistantList.
	/// </summary>
	public HashSet<string> AssistantSet = new HashSet<string>();
}

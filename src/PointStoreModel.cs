/*
 * Keeps point-exchange store definitions and per-save point balances. It merges base game entries
 * with mod entries and writes each mod's entries back out. InitModel must run first: it creates
 * the two lookup maps and subscribes to mod unloading. LoadGameData then copies base entries in,
 * LoadModGameData adds mod entries without replacing existing keys, and UnloadModGameData removes
 * mod-owned ones. LoadUserData must set mUserData before SetAccumulatePoint, AddStoreData or
 * TryGetStoreData are called. SaveByEditor saves only the entries whose ModID matches the given
 * mod.
 */
using System.Collections.Generic;
using Custom.Distribution;
using UnityEngine;

public class PointStoreModel : ModelBase<PointStoreModel>, IModel
{
    private ILogService mLogService;

    public PointStoreUserData mUserData;
    public PointStoreGameData mGameData;

    /// <summary>
    /// Lookup of point definitions from base data and every loaded mod, keyed by point id.
    /// </summary>
    public Dictionary<string, AccumulatePointInfo> AccumulatePointInfoMap;
    /// <summary>
    /// Lookup of store definitions keyed by entity info id, as CreateStoreInfo and CopyStoreInfo
    /// use the entity id as the key.
    /// </summary>
    public Dictionary<string, PointStoreInfo> StoreInfoMap;

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "PointStore";

        AccumulatePointInfoMap = new();
        StoreInfoMap = new();

        // Mod unloading arrives through this event with a mod id, where 0 means every mod (see
        // UnloadModGameData).
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    void IModel.LoadGameData()
    {
        // On failure the maps get no base entries, and mGameData may not hold usable data even
        // though SetAccumulatePoint and SaveByEditor read it.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.PointStore, out this.mGameData))
        {
            this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
            return;
        }


        // Dictionary.Add throws on a duplicate key, so running this twice without emptying the
        // maps fails.
        foreach (KeyValuePair<string, PointStoreInfo> pair in this.mGameData.StoreInfoMap)
        {
            StoreInfoMap.Add(pair.Key, pair.Value);
        }
        
        foreach (KeyValuePair<string, AccumulatePointInfo> pair in this.mGameData.AccumulatePointInfoMap)
        {
            AccumulatePointInfoMap.Add(pair.Key, pair.Value);
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path takes the new-save branch; both branches leave non-null empty maps, so later
        // PointMap and StoreDataMap lookups need no null checks.
        if (path is not null)
        {
            this.mUserData = Singleton<DataManager>.Instance.Load<PointStoreUserData>(this.mName, DataType.User, path);
            if (this.mUserData == null)
            {
                this.mUserData = new PointStoreUserData
                {
                    StoreDataMap = new Dictionary<string, PointStoreData>(),
                    PointMap = new Dictionary<string, int>()
                };
            }
        }
        else
        {
            this.mUserData = new PointStoreUserData
            {
                StoreDataMap = new Dictionary<string, PointStoreData>(),
                PointMap = new Dictionary<string, int>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        // Until LoadUserData runs again, every method that reads mUserData would throw.
        this.mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.SaveMod(ulong modID)
    {
        SaveByEditor(modID);
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path);
    }

    public void LoadModGameData(ModInfo modInfo)
    {
        (DataType dataType, ulong modID) = ModManager.GetDataTypeAndModID(modInfo);
        // A null result means this mod has no point store data, and the method adds nothing.
        PointStoreGameData modGameData = Singleton<DataManager>.Instance.Load<PointStoreGameData>(mName, dataType, modID: modID);
        if (modGameData == null)
        {
            return;
        }

        if (modGameData.StoreInfoMap != null)
        {
            foreach (var pair in modGameData.StoreInfoMap)
            {
                // Only entries stamped with the loading mod's id are taken; entries carrying any
                // other ModID are skipped.
                if (pair.Value.ModID == modID)
                {
                    // First loaded wins: a key already present from base data or an earlier mod
                    // keeps its entry.
                    if (!StoreInfoMap.ContainsKey(pair.Key))
                    {
                        StoreInfoMap[pair.Key] = pair.Value;
                    }
                }
            }
        }

        if (modGameData.AccumulatePointInfoMap != null)
        {
            foreach (var pair in modGameData.AccumulatePointInfoMap)
            {
                if (pair.Value.ModID == modID)
                {
                    if (!AccumulatePointInfoMap.ContainsKey(pair.Key))
                    {
                        AccumulatePointInfoMap[pair.Key] = pair.Value;
                    }
                }
            }
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    private void UnloadModGameData(ulong modID)
    {
        // Keys are gathered into a pooled list and removed afterwards because removing from a
        // Dictionary during its foreach throws; the list goes back to the pool when the block
        // ends.
        using (ListPool<string>.Block(out List<string> cacheList))
        {
            foreach (var pair in StoreInfoMap)
            {
                var info = pair.Value;
                // Entries with ModID 0 are never removed; modID 0 removes every mod entry.
                // Example: entries with ModID 0, 5 and 7 and modID 0 leave only the first; modID 5
                // removes only the second.
                if (info.ModID > 0 && (modID == 0 || modID == info.ModID))
                {
                    cacheList.Add(pair.Key);
                }
            }

            for (int i = 0; i < cacheList.Count; i++)
            {
                string id = cacheList[i];
                StoreInfoMap.Remove(id);
            }

            // The same pooled list is emptied and reused for the second map.
            cacheList.Clear();
            foreach (var pair in AccumulatePointInfoMap)
            {
                var info = pair.Value;
                if (info.ModID > 0 && (modID == 0 || modID == info.ModID))
                {
                    cacheList.Add(pair.Key);
                }
            }

            for (int i = 0; i < cacheList.Count; i++)
            {
                string id = cacheList[i];
                AccumulatePointInfoMap.Remove(id);
            }
        }
    }

    public void SetAccumulatePoint(string id, int amount, ValueAlterMode alterMode, bool showMsg = true, int buildingID = -1)
    {
        // An id with no stored balance starts from 0.
        mUserData.PointMap.TryGetValue(id, out int point);
        var pointInfo = GetAccumulatePointInfo(id);
        // Unknown point ids change nothing, record nothing and broadcast nothing.
        if (pointInfo == null)
        {
            return;
        }

        string recordContent = string.Empty;
        switch (alterMode)
        {
            case ValueAlterMode.Increase:
                point += amount;
                recordContent = Singleton<LocalizationManager>.Instance.FormatTextID("1052", amount, pointInfo.GetName());
                break;
            case ValueAlterMode.Decrease:
                point -= amount;
                recordContent = Singleton<LocalizationManager>.Instance.FormatTextID("1053", amount, pointInfo.GetName());
                break;
            // Set builds no record text, so it adds neither a system nor a building record.
            case ValueAlterMode.Set:
                point = amount;
                break;
        }

        // Keeps the balance in 0..PointLimit. Example: balance 10, Decrease 15 gives -5, stored as
        // 0; with PointLimit 100, Increase 95 gives 105, stored as 100. The record text still
        // shows the requested amount.
        point = Mathf.Clamp(point, 0, mGameData.PointLimit);

        // Writes the entry even when the value is unchanged, so the id now exists in PointMap.
        mUserData.PointMap[id] = point;

        if (recordContent.Length > 0)
        {
            if (showMsg)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, recordContent);
            }

            // -1 means no building; any other id also gets the record, whether or not showMsg is
            // set.
            if (buildingID != -1)
            {
                SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(buildingID, recordContent);
            }
        }

        // Broadcast after every change that passed the definition check, including Set and clamped
        // no-op changes.
        EventDispatcher.Broadcast(Events.EventType.PointChanged);
    }

    public void SetLastUsedPoint(string id, int amount)
    {
        // Stored as given with no check against PointMap or the definitions.
        mUserData.LastUsedPointID = id;
        mUserData.LastUsedPoint = amount;
    }

    public int GetAccumulatePoint(string id)
    {
        // Null or empty ids read as a zero balance instead of a dictionary lookup.
        if (string.IsNullOrEmpty(id))
        {
            return 0;
        }

        mUserData.PointMap.TryGetValue(id, out int point);
        return point;
    }

    public AccumulatePointInfo GetAccumulatePointInfo(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        AccumulatePointInfoMap.TryGetValue(id, out AccumulatePointInfo pointInfo);
        return pointInfo;
    }

    public PointStoreInfo GetStoreInfo(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        StoreInfoMap.TryGetValue(id, out PointStoreInfo storeInfo);

        return storeInfo;
    }

    public PointStoreData AddStoreData(string id)
    {
        // Creates the record on first use; later calls return the same stored instance. A null id
        // is not checked here and throws in the Dictionary lookup.
        if (!mUserData.StoreDataMap.TryGetValue(id, out PointStoreData storeData))
        {
            storeData = new PointStoreData()
            {
                EntityInfoID = id,
                ExchangedItemMap = new Dictionary<int, int>(),
                ExchangedCustomItemMap = new Dictionary<int, int>()
            };
            mUserData.StoreDataMap[id] = storeData;
        }

        return storeData;
    }

    public bool TryGetStoreData(string id, out PointStoreData storeData)
    {
        // Unlike AddStoreData, this never creates a record.
        return mUserData.StoreDataMap.TryGetValue(id, out storeData);
    }

    public void SaveByEditor(ulong modID)
    {
        DataType type = ModManager.GetDataTypeByModID(modID);
        // In the Game branch, mGameData's own maps are emptied and refilled with entries whose
        // ModID equals modID, so the loaded object ends up matching what is saved.
        if (type == DataType.Game)
        {
            mGameData.StoreInfoMap.Clear();
            mGameData.AccumulatePointInfoMap.Clear();

            foreach (KeyValuePair<string, PointStoreInfo> pair in StoreInfoMap)
            {
                if (modID == pair.Value.ModID)
                {
                    mGameData.StoreInfoMap[pair.Key] = pair.Value;
                }
            }
            
            foreach (KeyValuePair<string, AccumulatePointInfo> pair in AccumulatePointInfoMap)
            {
                if (modID == pair.Value.ModID)
                {
                    mGameData.AccumulatePointInfoMap[pair.Key] = pair.Value;
                }
            }

            Singleton<DataManager>.Instance.Save(mName, mGameData, DataType.Game);
        }
        else
        {
            // Other types get a fresh object, leaving mGameData untouched, and are saved under the
            // mod's id.
            var gameData = new PointStoreGameData()
            {
                StoreInfoMap = new Dictionary<string, PointStoreInfo>(),
                AccumulatePointInfoMap = new Dictionary<string, AccumulatePointInfo>()
            };

            foreach (KeyValuePair<string, PointStoreInfo> pair in StoreInfoMap)
            {
                if (modID == pair.Value.ModID)
                {
                    gameData.StoreInfoMap[pair.Key] = pair.Value;
                }
            }
            
            foreach (KeyValuePair<string, AccumulatePointInfo> pair in AccumulatePointInfoMap)
            {
                if (modID == pair.Value.ModID)
                {
                    gameData.AccumulatePointInfoMap[pair.Key] = pair.Value;
                }
            }

            Singleton<DataManager>.Instance.Save(mName, gameData, type, modID: modID);
        }
    }

    public PointStoreInfo CreateStoreInfo(string entityInfoID, ulong modID)
    {
        MapEntityInfo mapEntityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityInfoID);
        // Only character entities can host a store; other types show a prompt and return null
        // without changing the map.
        if (mapEntityInfo.Type != MapEntityType.Character)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "只能使用角色作为兑换商店",
                Buttons = PromptButton.Yes,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            });
            return null;
        }

        // One store per entity: an id already in the map shows a prompt and returns null.
        if (!StoreInfoMap.ContainsKey(entityInfoID))
        {
            // The new store starts with point id "0", empty goods and the caller's mod id, so
            // SaveByEditor and UnloadModGameData treat it as that mod's.
            PointStoreInfo storeInfo = new PointStoreInfo()
            {
                AccumulatePointID = "0",
                ExchangeGoodsList = new List<ExchangeGoods>(),
                ModID = modID
            };
            StoreInfoMap[entityInfoID] = storeInfo;

            return storeInfo;
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "此角色已经关联兑换商店",
                Buttons = PromptButton.Yes,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            });

            return null;
        }
    }

    public PointStoreInfo CopyStoreInfo(string entityInfoID, PointStoreInfo srcInfo, ulong modID)
    {
        MapEntityInfo mapEntityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityInfoID);
        if (mapEntityInfo.Type != MapEntityType.Character)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "只能使用角色作为兑换商店",
                Buttons = PromptButton.Yes,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            });
            return null;
        }

        if (!StoreInfoMap.ContainsKey(entityInfoID))
        {
            // The result of CloneObject is stored instead of srcInfo, and its ModID is set to
            // modID so saving and unloading follow the target mod, not the source.
            PointStoreInfo copy = srcInfo.CloneObject(true);
            copy.ModID = modID;
            StoreInfoMap[entityInfoID] = copy;

            return copy;
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "此角色已经关联兑换商店",
                Buttons = PromptButton.Yes,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            });

            return null;
        }
    }
}

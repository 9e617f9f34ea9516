/*
 * Runs the single wine workshop building: a list of vats, each possibly holding a wine that an
 * assigned character brews, that then ferments over game time, and that a character finally
 * harvests into the vault. GameUpdate adds up game time and, once a full second has passed,
 * advances fermentation, advances assigned work, and recounts vats that are waiting for work,
 * lacking requirements or awaiting harvest. TryWork and TryWorkField assign characters and record
 * them in DispatchedChrMap (character ID to vat index, -1 when the character holds no vat).
 * UnScheduleChr, OnDiscipleQuitSchool and RemoveWine undo both that entry and the vat's ChrID.
 * LoadUserData must run before AddBuilding or any tick, because they write or read mUserData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Model for the single wine workshop: one WorkshopData with a fixed list of vats (fields), each
/// holding at most one WineData that moves WaitForProduction -&gt; Brewing -&gt; InTheFermentation -&gt;
/// Complete -&gt; WaitForProduction (cyclic) or Idle (stopped).
/// </summary>
public class WineWorkshopModel : ModelBase<WineWorkshopModel>, IModel, IBuildingModel
{
    private ILogService mLogService = null;
    /// <summary>
    /// Saved state; WorkshopData stays null until AddBuilding creates it, and most methods below
    /// read it without checking.
    /// </summary>
    public WineWorkshopUserData mUserData = null;
    /// <summary>
    /// Static settings; FieldCountResearchIDList and RequiredKnowledge are read from it during
    /// research handling and vat assignment.
    /// </summary>
    public WineWorkshopGameData mGameData = null;

    /// <summary>
    /// Game time gathered since the last tick; the whole value (at least 1) is later used as the
    /// step for fermentation and work progress.
    /// </summary>
    private float mElapsedTime = 0f;

    /// <summary>
    /// These three counters are rebuilt from scratch on every tick, so they only describe the
    /// latest pass over the vats.
    /// </summary>
    public int WaitProductionCount { get; private set; }
    public int LackMaterialsCount { get; private set; }
    public int WaitHarvestCount { get; private set; }

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "WineWorkshop";
        // Registers this instance under the WineWorkshop building type, so building-level calls
        // reach the IBuildingModel methods below.
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.WineWorkshop, SingletonMonoBehaviour<WineWorkshopModel>.Instance);

        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        EventDispatcher.AddListener<string>("Tech.OnResearchFinish", OnResearchFinish);
    }

    void IModel.LoadGameData()
    {
        // A failed load is only logged; OnResearchFinish and TryWorkField later read mGameData and
        // depend on this having succeeded.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.WineWorkshop, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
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
        // A null path means no save to read; a failed load also falls back to empty user data.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<WineWorkshopUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new WineWorkshopUserData();
            }
        }
        else
        {
            mUserData = new WineWorkshopUserData();
        }

        // Counters are cleared so no figures from a previous save show before the first tick.
        WaitProductionCount = 0;
        LackMaterialsCount = 0;
        WaitHarvestCount = 0;
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
        // After this, anything that reads mUserData must wait for the next LoadUserData.
        mUserData = null;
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

    void IModel.SaveGame(string path)
    {
        // Uses the same name and DataType as the Load in LoadUserData, so a save round-trips
        // through it.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Scans vats in index order and gives the character the first one that holds a wine, has no
    /// worker (ChrID below 1) and is accepted by TryWorkField; returns false if no vat accepts.
    /// </summary>
    public bool TryWork(Character character)
    {
        for (int i = 0; i < mUserData.WorkshopData.FieldDataList.Count; ++i)
        {
            WineFieldData fieldData = mUserData.WorkshopData.FieldDataList[i];
            if (fieldData.Wine != null && fieldData.Wine.ChrID < 1 && TryWorkField(mUserData.WorkshopData, character, i))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds vats when a research in FieldCountResearchIDList finishes, growing the list to the
    /// current capacity value. Example: 4 vats and capacity 6 adds vats with IDs 4 and 5. A
    /// capacity at or below the count gives expandCount of zero or less, so nothing is added and no
    /// vat is ever removed.
    /// </summary>
    private void OnResearchFinish(string researchID)
    {
        if (mUserData.WorkshopData == null)
        {
            return;
        }
        if (!mGameData.FieldCountResearchIDList.Contains(researchID))
        {
            return;
        }

        int capacity = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("wineworkshop_capacity");
        WineWorkshopData workshopData = mUserData.WorkshopData;
        int expandCount = capacity - workshopData.FieldDataList.Count;
        for (int i = 0; i < expandCount; ++i)
        {
            // The new ID equals the vat's index, which keeps ID and index equal; RemoveWine and
            // the field-status broadcasts rely on that.
            WineFieldData fieldData = new WineFieldData()
            {
                ID = workshopData.FieldDataList.Count,
            };
            workshopData.FieldDataList.Add(fieldData);
        }
        EventDispatcher.Broadcast("WineWorkshop.UpdateFieldList", workshopData.ID);
    }

    private void GameUpdate()
    {
        // DeltaGameTime is game time, so the one-second threshold follows game speed rather than
        // real time.
        mElapsedTime += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
        if (mElapsedTime >= 1f)
        {
            WaitProductionCount = 0;
            WaitHarvestCount = 0;
            LackMaterialsCount = 0;

            if (mUserData.WorkshopData != null)
            {
                var workshopData = mUserData.WorkshopData;
                for (int i = 0; i < workshopData.FieldDataList.Count; ++i)
                {
                    var fieldData = workshopData.FieldDataList[i];
                    if (fieldData.Wine != null)
                    {
                        // Fermentation needs no worker, so fermenting vats advance whether or not
                        // a character is set.
                        if (fieldData.Wine.Status == (int)WineStatus.InTheFermentation)
                        {
                            UpdateWineFermentation(workshopData, fieldData);
                        }
                        else if (fieldData.Wine.ChrID < 1)
                        {
                            if (fieldData.Wine.Status == (int)WineStatus.Complete)
                            {
                                WaitHarvestCount += 1;
                            }
                            else if (fieldData.Wine.Status == (int)WineStatus.Brewing)
                            {
                                WaitProductionCount += 1;
                            }
                            else if (fieldData.Wine.Status == (int)WineStatus.WaitForProduction)
                            {
                                if (fieldData.Wine.LackMaterial)
                                {
                                    LackMaterialsCount += 1;
                                }
                                else
                                {
                                    WaitProductionCount += 1;
                                }
                            }
                        }
                        else
                        {
                            // Work advances only while the assigned character's dispatch is still
                            // MakeWine.
                            WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(fieldData.Wine.ChrID);
                            if (workData != null)
                            {
                                if (workData.Dispatch == DispatchType.MakeWine)
                                {
                                    ProcessNotFermentatingWine(workshopData, fieldData);
                                }
                            }
                            else
                            {
                                // No work data for the character frees the vat; the character's
                                // DispatchedChrMap entry is left as it is.
                                fieldData.Wine.ChrID = -1;
                            }
                        }
                    }
                }
            }

            // The reset comes after the pass, so both update methods see the full accumulated
            // time.
            mElapsedTime = 0f;
        }
    }

    /// <summary>
    /// Adds elapsed time × tech speed × (1 + FermentationSpeed property / 100). Example: 1.2 s
    /// elapsed, speed 2 and property 25 give 1.2 × 2 × 1.25 = 3.0. On reaching the recipe's
    /// FermentationTime the wine turns Complete and then needs a worker to harvest it. A missing
    /// recipe removes the wine.
    /// </summary>
    private void UpdateWineFermentation(WineWorkshopData workshopData, WineFieldData fieldData)
    {
        float delta = mElapsedTime * GetFermentationSpeed();
        BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workshopData.ID);
        int speedup = buildingData.GetProperty(BuildingProperty.FermentationSpeed);
        delta *= (1f + speedup * 0.01f);
        fieldData.Wine.FermentationTime += delta;
        RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
        if (recipeInfo == null)
        {
            RemoveWine(fieldData.ID);
        }
        else if (fieldData.Wine.FermentationTime >= recipeInfo.FermentationTime)
        {
            fieldData.Wine.Status = (int)WineStatus.Complete;
            EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldData.ID);
        }
    }

    /// <summary>
    /// Advances the assigned character's work on a Brewing or Complete vat. Reaching the stage
    /// threshold resets both progress values, then either starts fermentation or harvests. Below
    /// the threshold it only mirrors progress to the character. workData is used directly, so
    /// callers must make sure it exists, as GameUpdate does.
    /// </summary>
    public void ProcessNotFermentatingWine(WineWorkshopData workshopData, WineFieldData fieldData)
    {
        int chrID = fieldData.Wine.ChrID;
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        if (workData.Dispatch == DispatchType.MakeWine)
        {
            fieldData.Wine.UpdateWorkProgress(mElapsedTime);
            // Any status other than Brewing or Complete gets a threshold of 0, so it reaches the
            // threshold at once. The switch then changes nothing, and only the events go out.
            int threshold = GetWorkThreshold(fieldData.Wine);
            if (fieldData.Wine.WorkProgress >= threshold)
            {
                fieldData.Wine.WorkProgress = 0f;
                workData.Progress = 0f;
                switch ((WineStatus)fieldData.Wine.Status)
                {
                    case WineStatus.Brewing:
                        {
                            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
                            if (recipeInfo == null)
                            {
                                RemoveWine(fieldData.ID);
                            }
                            else
                            {
                                // Brewing ends: the vat starts fermenting from zero with Harvest
                                // set to the recipe amount, and it is freed from the worker.
                                fieldData.Wine.Status = (int)WineStatus.InTheFermentation;
                                fieldData.Wine.Harvest = recipeInfo.Amount;
                                fieldData.Wine.ChrID = -1;
                                fieldData.Wine.FermentationTime = 0f;

                                // The character stays in the map with -1 while looking for another
                                // vat. That search cannot pick this vat again, because
                                // TryWorkField rejects InTheFermentation. If nothing is found, the
                                // character is unscheduled entirely.
                                workshopData.DispatchedChrMap[chrID] = -1;
                                if (!TryWork(workshopData, chrID))
                                {
                                    UnScheduleChr(chrID);
                                }
                            }
                        }
                        break;
                    case WineStatus.Complete:
                        {
                            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
                            if (recipeInfo != null)
                            {
                                // Harvest adds the recipe's Amount, not Wine.Harvest, to the vault
                                // and writes a building record, but only if the item info exists.
                                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out ItemInfo itemInfo))
                                {
                                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, recipeInfo.ItemInfoID, recipeInfo.Amount);
                                    string record = Singleton<LocalizationManager>.Instance.FormatTextID("40258", recipeInfo.Amount.ToString(), itemInfo.GetText("Name"));
                                    SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(workshopData.ID, record);
                                }

                                fieldData.Wine.ChrID = -1;

                                // Cyclic vats go back to WaitForProduction to brew the same recipe again;
                                // others stop (Idle) until restarted.
                                if (fieldData.Cyclic)
                                {
                                    fieldData.Wine.Status = (int)WineStatus.WaitForProduction;
                                }
                                else
                                {
                                    fieldData.Wine.Status = (int)WineStatus.Idle;
                                }
                                fieldData.Wine.FermentationTime = 0f;
                            }
                            else
                            {
                                // Without a recipe the wine is discarded instead of reset.
                                fieldData.Wine = null;
                            }

                            // Same reassignment as after brewing: the character tries another vat
                            // or is unscheduled.
                            workshopData.DispatchedChrMap[chrID] = -1;
                            if (!TryWork(workshopData, chrID))
                            {
                                UnScheduleChr(chrID);
                            }
                        }
                        break;
                }

                EventDispatcher.Broadcast("WineWorkshop.UpdateChrItem", workshopData.ID, chrID);
                EventDispatcher.Broadcast("WineWorkshop.UpdateField", workshopData.ID, fieldData);
                EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldData.ID);                
            }
            else
            {
                // Shows progress as a fraction. Example: WorkProgress 150 against WorkToMake 600
                // gives 0.25.
                workData.Progress = fieldData.Wine.WorkProgress / threshold;
            }
        }
        // Sent on every call, even when the dispatch check fails.
        EventDispatcher.Broadcast("Character.UpdateDispatch", chrID);
    }

    private int GetWorkThreshold(WineData wineData)
    {
        // Brewing uses the recipe's WorkToMake, or 0 if the recipe is missing. Complete uses a
        // fixed harvest cost of 600. Every other status yields 0.
        int threshold = 0;
        switch ((WineStatus)wineData.Status)
        {
            case WineStatus.Brewing:
                RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(wineData.RecipeID);
                if (recipeInfo != null)
                {
                    threshold = recipeInfo.WorkToMake;
                }
                break;
            case WineStatus.Complete:
                threshold = 600;
                break;
        }
        return threshold;
    }

    public float GetFermentationSpeed()
    {
        // Multiplier read from the technology tree each time; UpdateWineFermentation applies it
        // per tick.
        return SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("wineworkshop_speed");
    }

    /// <summary>
    /// Same scan as the Character overload, but it looks the character up by ID for each candidate
    /// vat and stops at the first vat that accepts.
    /// </summary>
    public bool TryWork(WineWorkshopData workshopData, int chrID)
    {
        bool result = false;
        for (int i = 0; i < workshopData.FieldDataList.Count; ++i)
        {
            WineFieldData fieldData = workshopData.FieldDataList[i];
            if (fieldData.Wine != null && fieldData.Wine.ChrID < 1)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                result = TryWorkField(workshopData, chr, i);
                if (result)
                {
                    break;
                }
            }
        }

        return result;
    }

    public bool TryWorkField(WineWorkshopData workshopData, Character character, int fieldIdx)
    {
        WineFieldData fieldData = workshopData.FieldDataList[fieldIdx];
        int buildingID = workshopData.ID;
        // A stopped (Idle) cyclic vat restarts as WaitForProduction so it can be brewed again.
        if (fieldData.Wine.Status == (int)WineStatus.Idle && fieldData.Cyclic)//酿酒模式
        {
            fieldData.Wine.Status = (int)WineStatus.WaitForProduction;//进入酿酒环节
        }

        // Starting a batch needs three things: the character's knowledge level in
        // RequiredKnowledge at least the recipe's skill level, enough materials, and the building
        // having the recipe's decoration. SynthetizeItem runs once, at the moment brewing starts.
        if (fieldData.Wine.Status == (int)WineStatus.WaitForProduction)//酿酒环节
        {
            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
            if (recipeInfo == null)
            {
                RemoveWine(fieldData.ID);
                return false;
            }
            if (character.GetKnowledgeLevel(mGameData.RequiredKnowledge) >= recipeInfo.RequiredSkillLevel
                && SingletonMonoBehaviour<ItemModel>.Instance.HasEnoughMaterials(recipeInfo)
                && SingletonMonoBehaviour<RecipeModel>.Instance.BuildingHasDecoration(buildingID, recipeInfo))
            {
                fieldData.Wine.LackMaterial = false;
                fieldData.Wine.Status = (int)WineStatus.Brewing;
                fieldData.Wine.ChrID = character.ID;

                // The map stores the vat index, which UnScheduleChr and OnDiscipleQuitSchool use
                // to find this vat again.
                workshopData.DispatchedChrMap[character.ID] = fieldIdx;

                SingletonMonoBehaviour<ItemModel>.Instance.SynthetizeItem(recipeInfo, 1);

                EventDispatcher.Broadcast("WineWorkshop.UpdateChrList", workshopData.ID);
                EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldData.ID);
                EventDispatcher.Broadcast("Character.UpdateDispatch", character.ID);
                EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
                return true;
            }
            else
            {
                // Any failed check, including skill or decoration, sets LackMaterial, so all of
                // them count toward LackMaterialsCount.
                fieldData.Wine.LackMaterial = true;
                EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldData.ID);
            }
        }
        else if (fieldData.Wine.Status == (int)WineStatus.Brewing || fieldData.Wine.Status == (int)WineStatus.Complete)//工作
        {
            fieldData.Wine.ChrID = character.ID;
            workshopData.DispatchedChrMap[character.ID] = fieldIdx;
            EventDispatcher.Broadcast("WineWorkshop.UpdateChrList", workshopData.ID);
            EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldData.ID);
            EventDispatcher.Broadcast("Character.UpdateDispatch", character.ID);
            EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
            return true;
        }

        // Reached for InTheFermentation, non-cyclic Idle, or WaitForProduction that failed its
        // checks.
        return false;
    }

    /// <summary>
    /// Frees the vat the character holds, if any, and drops the map entry. It then always asks
    /// CharacterModel to unschedule the character, whether or not the map held them.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        if (mUserData.WorkshopData == null)
        {
            return;
        }

        WineWorkshopData workshopData = mUserData.WorkshopData;
        if (workshopData.DispatchedChrMap.TryGetValue(chrID, out int fieldIdx))
        {
            if (fieldIdx != -1)
            {
                var fieldData = workshopData.FieldDataList[fieldIdx];
                fieldData.Wine.ChrID = -1;
                // Sends the vat index as the field ID, relying on ID and index being equal.
                EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldIdx);
            }

            workshopData.DispatchedChrMap.Remove(chrID);
        }

        SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);

        EventDispatcher.Broadcast("Building.UpdateBuildingItem", workshopData.ID);
        EventDispatcher.Broadcast("WineWorkshop.UpdateChrList", workshopData.ID);
    }

    /// <summary>
    /// Same cleanup as UnScheduleChr, but without the CharacterModel call.
    /// </summary>
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        if (mUserData.WorkshopData != null)
        {
            if (mUserData.WorkshopData.DispatchedChrMap.TryGetValue(chrID, out int fieldIdx))
            {
                if (fieldIdx != -1)
                {
                    var fieldData = mUserData.WorkshopData.FieldDataList[fieldIdx];
                    fieldData.Wine.ChrID = -1;
                    EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldIdx);
                }

                mUserData.WorkshopData.DispatchedChrMap.Remove(chrID);
            }

            EventDispatcher.Broadcast("Building.UpdateBuildingItem", mUserData.WorkshopData.ID);
            EventDispatcher.Broadcast("WineWorkshop.UpdateChrList", mUserData.WorkshopData.ID);
        }
    }

    /// <summary>
    /// Creates vats with IDs 0 to capacity-1 and replaces any existing WorkshopData, because the
    /// model holds only one workshop.
    /// </summary>
    void IBuildingModel.AddBuilding(int buildingID)
    {
        WineWorkshopData workshopData = new WineWorkshopData
        {
            ID = buildingID,
            DispatchedChrMap = new Dictionary<int, int>(),
            FieldDataList = new List<WineFieldData>(),
        };
        int capacity = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("wineworkshop_capacity");
        for (int i = 0; i < capacity; ++i)
        {
            WineFieldData fieldData = new WineFieldData()
            {
                ID = i,
            };
            workshopData.FieldDataList.Add(fieldData);
        }
        mUserData.WorkshopData = workshopData;
    }

    public void OnBuildingDestroyed(int buildingID)
    {
        // Does nothing to the data if no workshop exists, but still broadcasts the building
        // update.
        mUserData.WorkshopData?.StopWork();
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
    }

    /// <summary>
    /// For MakeWine, builds a brewing or harvesting label with the recipe's item name. The name is
    /// empty if the recipe or item is missing. The result is empty for a character holding no vat
    /// (-1) or a vat in any other status. Other dispatch types use CharacterModel's generic name.
    /// </summary>
    public string GetDispatchName(int buildingID, int chrID)
    {
        string name = string.Empty;

        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        if (workData.Dispatch == DispatchType.MakeWine)
        {
            if (mUserData.WorkshopData.DispatchedChrMap.TryGetValue(chrID, out int fieldID) && fieldID >= 0)
            {
                var fieldData = mUserData.WorkshopData.FieldDataList[fieldID];

                RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
                string itemName = string.Empty;
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo itemInfo))
                {
                    itemName = itemInfo.GetText("Name");
                }
                switch ((WineStatus)fieldData.Wine.Status)
                {
                    case WineStatus.Brewing:
                        name = Singleton<LocalizationManager>.Instance.FormatTextID("40261", itemName);
                        break;
                    case WineStatus.Complete:
                        name = Singleton<LocalizationManager>.Instance.FormatTextID("40277", itemName);
                        break;
                }
            }
        }
        else
        {
            name = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
        }
        return name;
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        // Counts every map entry, including characters at -1 that are dispatched here without a
        // vat.
        return mUserData.WorkshopData.DispatchedChrMap.Count;
    }

    /// <summary>
    /// The field ID is used as a list index, and IDs out of range are ignored. The map entry is
    /// removed before UnScheduleChr, so that call only does the CharacterModel unscheduling and the
    /// broadcasts.
    /// </summary>
    public void RemoveWine(int fieldID)
    {
        if (mUserData.WorkshopData.FieldDataList.Count > fieldID)
        {
            var fieldData = mUserData.WorkshopData.FieldDataList[fieldID]; 
            if (fieldData.Wine != null)
            {
                int chrID = fieldData.Wine.ChrID;
                if (chrID != -1)
                {
                    mUserData.WorkshopData.DispatchedChrMap.Remove(chrID);
                    UnScheduleChr(chrID);
                }

                fieldData.Wine = null;
            }
            EventDispatcher.Broadcast("WineWorkshop.UpdateField", mUserData.WorkshopData.ID, fieldData);
            EventDispatcher.Broadcast("WineWorkshop.UpdateFieldStatus", fieldData.ID);
        }
    }
}

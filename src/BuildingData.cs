/*
 * Keeps the record of each placed building and the configuration of each building type, and does
 * the arithmetic between them. BuildingData holds one building's runtime state and reads its
 * BuildingInfo through BuildingModel by InfoID; every method except ResetExtraProperties and
 * ChangeExtraProperty depends on that lookup. A building's property is the sum of its type's base
 * value, its decorations' bonuses and runtime extras. BuildingInfo works out the count cap and
 * unlock state, and decides whether a new building may be started. BuildingUserData and
 * BuildingGameData only hold maps and counters; no logic here reads them.
 */
using System;
using DG.Tweening;
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;

/// <summary>
/// One building instance; InfoID must name an existing BuildingInfo, since most methods dereference
/// the lookup result without a null check.
/// </summary>
public class BuildingData
{
    public int ID;
    public int InfoID;
    public List<int> ChrList;
    public int BuildStatus;
    public int BuildProgress;
    public int damageInterval;
    public List<ItemData> DecorationList;
    public List<string> RecordList;
    public string EntityID;
    /// <summary>
    /// Null until the first ChangeExtraProperty call; GetProperty and ResetExtraProperties both
    /// accept the null state.
    /// </summary>
    private Dictionary<string, int> ExtraPropertyMap;

    public int GetCancelReturnMoney()
    {
        BuildingInfo info = BuildingModel.Instance.GetBuildingInfoByID(InfoID);
        // The refund is the unbuilt fraction, rounded up. With Cost 100, progress 30 and total 40,
        // the fraction is 0.25 and the refund is 25.
        float progress = 1 - BuildProgress / (float)info.TotalProgress;
        return Mathf.CeilToInt(info.Cost * progress);
    }

    /// <summary>
    /// Applies the same unbuilt fraction as GetCancelReturnMoney to each material separately; with
    /// 10 of a material and a fraction of 0.25, 2.5 rounds up to 3.
    /// </summary>
    public void GetCancelReturnMaterialMap(ref Dictionary<string, int> returnMap)
    {
        BuildingInfo info = BuildingModel.Instance.GetBuildingInfoByID(InfoID);
        float progress = 1 - BuildProgress / (float)info.TotalProgress;
        
        foreach (var pair in info.MaterialMap)
        {
            // Each material is rounded up on its own, so the total refunded can exceed the
            // unrounded share.
            int materialAmount = Mathf.CeilToInt(pair.Value * progress);
            
            // Uses Add, so returnMap must not already contain these material keys.
            returnMap.Add(pair.Key, materialAmount);
        }
    }

    /// <summary>
    /// Sums the base value from BuildingInfo, every decoration's bonus, and runtime extras. Missing
    /// entries count as 0.
    /// </summary>
    public int GetProperty(BuildingProperty property)
    {
        // One string key serves all three sources, so the base map, decoration bonuses and extras
        // must use the same property names.
        string key = property.FastToString((int)property);
        int value = 0;
        BuildingInfo info = BuildingModel.Instance.GetBuildingInfoByID(InfoID);
        if (info.BasicPropertyMap != null)
        {
            // When the key is missing, TryGetValue writes 0 into value; with no map at all, value
            // keeps its initial 0.
            info.BasicPropertyMap.TryGetValue(key, out value);
        }

        // Worked sum: base 5, two decorations giving +2 and +3, and an extra of -1 give 9.
        for(int i = 0; i < DecorationList.Count; i++){
            ItemData itemData = DecorationList[i];
            value += itemData.GetBuildingProperty(key);
        }

        if (ExtraPropertyMap != null
            && ExtraPropertyMap.TryGetValue(key, out int extraProperty))
        {
            value += extraProperty;
        }

        return value;
    }

    public string GetName()
    {
        var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(InfoID);
        // An unknown InfoID gives an empty name instead of null.
        if (buildingInfo != null)
        {
            return buildingInfo.GetName();
        }

        return string.Empty;
    }

    public void ResetExtraProperties()
    {
        // Keeps the dictionary and drops its entries, so GetProperty then returns base plus
        // decorations only.
        ExtraPropertyMap?.Clear();
    }

    public void ChangeExtraProperty(string key, int value)
    {
        // Created lazily, so ResetExtraProperties may find it null.
        ExtraPropertyMap ??= new Dictionary<string, int>();
        // A missing key leaves extraValue at 0. So ChangeExtraProperty("A", 3) then ("A", -5)
        // stores -2.
        ExtraPropertyMap.TryGetValue(key, out int extraValue);
        // Values add to what is already stored rather than replacing it, and may be negative.
        ExtraPropertyMap[key] = extraValue + value;
    }

    public bool HasDecoration(string itemInfoID)
    {
        // Linear scan that stops at the first decoration whose InfoID matches exactly, so
        // duplicates make no difference.
        for (int i = 0; i < DecorationList.Count; i++)
        {
            ItemData itemData = DecorationList[i];
            if (itemData.InfoID == itemInfoID)
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Container of maps and counters only; nothing in this class keeps its fields consistent with each
/// other.
/// </summary>
public class BuildingUserData
{
    public Dictionary<int, BuildingData> BuildingDataMap;
    public Dictionary<string, int> EntityBuildingMap;
    public int NextBuildingID;
    public List<int> constructingBuildings;
    public List<string> RemoveObstacleList;
    public Dictionary<int, List<int>> BuildingIDMap;
    public Dictionary<int, int> BuildingSelectedToggleIdxMap;
}

public class BuildingGameData : BaseGameData
{
    public Dictionary<int, BuildingInfo> BuildingInfoMap;
    public Dictionary<int, BuildingData> BuildingDataMap;
    public int NextBuildingID;
    public Dictionary<string, int> BuildingPropertyNameMap;
    public Dictionary<int, bool> DecorationUniqueMap;
    public string InConstructionEntityID;
    public int MoveCost;
}

/// <summary>
/// Configuration shared by every building of one type; BuildingData points to it through InfoID.
/// </summary>
public class BuildingInfo
{
    public int ID;
    public int NameID;
    public int DescID;
    public int SummaryID;
    public int category;
    public PanelEnum panelEnum;
    public int TotalProgress;
    public int Cost;
    public Dictionary<string, int> MaterialMap;
    public int MaxCount;
    public string MaxCountTech;
    public int SortID;

    public int[] RelyBuildings;
    public List<string> RelyTechs;
    public int RecipeType;
    public string DecorationAmountTech;
    public Dictionary<string, int> BasicPropertyMap;
    public List<string> InitDecorationList;
    public string EnvObjID;
    public string DefaultMapID;
    public string DefaultRegionID;

    public bool ForbidMove;
    public bool HideTextUI;

    public Dictionary<string, int> EffectPropertyMap;

    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }

    /// <summary>
    /// With no MaxCountTech the fixed MaxCount applies; a MaxCount of 0 makes CanBuild always fail
    /// at the first check.
    /// </summary>
    public int GetMaxCount()
    {
        int maxCount;
        if (string.IsNullOrEmpty(MaxCountTech))
        {
            maxCount = MaxCount;
        }
        else
        {
            // When a tech is set, its value overrides MaxCount; it is truncated to int.
            maxCount = (int)TechnologyModel.Instance.GetValue(MaxCountTech);
        }
        return maxCount;
    }

    /// <summary>
    /// Every listed tech must have research data with status Completed; a tech with no research
    /// data counts as locked. A null or empty RelyTechs means unlocked.
    /// </summary>
    public bool IsUnlocked()
    {
        if (RelyTechs != null)
        {
            foreach (var techID in RelyTechs)
            {
                var res = TechnologyModel.Instance.GetResearchDataById(techID);
                if (res == null || res.status != ResearchStatus.Completed)
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Checks are done in order: count cap, finished prerequisite buildings, researched techs,
    /// money, then vault materials. Any single shortfall blocks the build.
    /// </summary>
    public bool CanBuild()
    {
        // The cap counts buildings under CityBuildStatus.Count, while prerequisites below need at
        // least one under CityBuildStatus.Finished.
        int count = BuildingModel.Instance.GetBuildingCount(ID, CityBuildStatus.Count);
        int maxCount = GetMaxCount();
        // With MaxCount 3 and 3 buildings already counted, 3 >= 3 blocks the build.
        if (count >= maxCount)
        {
            return false;
        }
        
        if (RelyBuildings != null)
        {
            foreach (var relyBuilding in RelyBuildings)
            {
                // Each prerequisite needs only one matching building; a null RelyBuildings skips
                // this check.
                int relyCount = BuildingModel.Instance.GetBuildingCount(relyBuilding, CityBuildStatus.Finished);
                if (relyCount == 0)
                {
                    return false;
                }
            }
        }
        
        if (!IsUnlocked())
        {
            return false;
        }
    
        // Money equal to Cost passes; only a strictly larger Cost blocks.
        if (Cost > ItemModel.Instance.GetMoney())
        {
            return false;
        }

        // MaterialMap must be non-null here, unlike RelyBuildings.
        foreach (var pair in MaterialMap)
        {
            // The build is blocked as soon as one material's vault amount compares Less than the
            // required amount; later materials are not checked.
            if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(pair.Key, false, pair.Value, CompareType.Less))
            {
                return false;
            }
        }
        
        return true;
    }
}

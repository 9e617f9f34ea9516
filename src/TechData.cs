/*
 * Holds plain data for the technology system: research configuration, per-save research progress,
 * the tree layout, and string IDs for modules, values and flags. A TechResearchData entry carries
 * only its own progress and status. It looks up its TechResearchInfo through TechnologyModel by
 * InfoID whenever it needs effects or cost figures. Cancel refunds scale the configured money and
 * material costs by the share of progress not yet made.
 */
using System.Collections.Generic;

public class TechFlag
{
    public const string special_forge = "special_forge";
}

public class TechGameFlagEffect
{
    public string ItemId;
}

public class TechGameValueEffect
{
    public string ModuleId;
    public string ItemId;
    public float Ratio;
    public float Addition;
}

public class TechItem
{
    public string ID;
}

public class TechFlagItem : TechItem
{
    public bool defaultValue;
}

public class TechValueItem : TechItem
{
    public float defaultValue;
}

public class TechModule
{
    public const string Farm = "farm";
    public const string Stope = "stope";
    public const string Smithy = "smithy";
    public const string TrainingRoom = "trainingroom";
    public const string EscortAgency = "escortagency";
    public const string Dispensary = "dispensary";
    public const string MainHall = "mainhall";
    public const string House = "house";
    public const string Storage = "storage";
    public const string Kitchen = "kitchen";
    public const string Clinic = "clinic";
    public const string Stable = "stable";
    public const string Forest = "forest";
}

public class TechResearchData
{
    public int ID;
    public string InfoID;
    public float Progress;
    public ResearchStatus status;
    /// <summary>
    /// Adds into the caller's running totals, so calling it once per research sums their effects.
    /// Only the first ValueList entry whose ItemId matches is applied. If none matches, ratio and
    /// addition keep their incoming values.
    /// </summary>
    public void GetRationAndAddition(string itemId, ref float ratio, ref float addition)
    {
        var info = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(InfoID);
        foreach (var value in info.ValueList)
        {
            if (value.ItemId == itemId)
            {
                ratio += value.Ratio;
                addition += value.Addition;
                return;
            }
        }
    }

    // 已投入研究的资源返还
    public int GetCancelReturnMoney()
    {
        var info = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(InfoID);
        // The refund share is the fraction of progress still remaining. For example, Progress 30
        // of TotalProgress 100 gives a share of 0.7, so a Cost of 200 returns 140. The int cast
        // truncates toward zero.
        var ratio = 1 - Progress / info.TotalProgress;
        return (int)(info.Cost * ratio);
    }
    /// <summary>
    /// The same remaining-progress share is applied to each material cost. A null result makes the
    /// call return without doing anything. Because Dictionary.Add throws on an existing key, result
    /// must not already hold any key that is also in CostMap.
    /// </summary>
    public void GetCancelReturnMaterial(Dictionary<string, int> result)
    {
        if(result == null)
            return;

        var info = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(InfoID);
        var ratio = 1 - Progress / info.TotalProgress;
        foreach (var kvp in info.CostMap)
        {
            var value = (int)(kvp.Value * ratio);
            // Amounts that truncate to zero are left out, e.g. a cost of 3 with a share of 0.2
            // gives 0.6, which becomes 0.
            if (value > 0)
            {
                result.Add(kvp.Key, value);
            }
        }
    }
}

public class TechResearchInfo
{
    public string ID;
    public int Cost;
    public int RequiredPrestige;	// 需要威望
    public int RequireSchoolLevel; // 需要的学堂等级
    public Dictionary<string, int> CostMap;
    /// <summary>
    /// Serves as the denominator for both refund shares and is divided in float arithmetic.
    /// </summary>
    public int TotalProgress;
    public int X;
    public int Y;
    public List<string> PreconditionList;
    public List<TechGameValueEffect> ValueList;
    public List<TechGameFlagEffect> FlagList;
    public List<string> MapFlagList;
    public ResearchStatus InitStatus;
    private LanguageData mLanguageData; // 当前技能当前本地化语言对应的文本数据

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }
    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }
    /// <summary>
    /// Reads the "Name" key of the language data. SetLanguageData must have been called first, or
    /// mLanguageData is null and the call throws.
    /// </summary>
    public string GetName()
    {
        return mLanguageData.GetText("Name");
    }
    public string GetDesc()
    {
        return mLanguageData.GetText("Desc");
    }
}

public class TechTreeInfo
{
    public List<string> ResearchInfoList;
}

/// <summary>
/// Per-save state of a boolean tech value, together with the research entries that affect it.
/// </summary>
public class TechUserBool
{
    public string valueId;
    public bool defaultValue;
    public bool completed = false;
    public List<TechResearchData> researchList;
}

/// <summary>
/// Per-save state of a numeric tech value. ration and addition match the ref accumulators that
/// GetRationAndAddition fills in.
/// </summary>
public class TechUserNumeric
{
    public string valueId;
    public float defaultValue;
    public float ration;
    public float addition;
    public List<TechResearchData> researchList;
}

/// <summary>
/// String IDs for numeric tech values. The first three are capitalized, while the rest are
/// lowercase with underscores.
/// </summary>
public class TechValue
{
    public const string Comfort = "Comfort";
    public const string Cleanliness = "Cleanliness";
    public const string Beauty = "Beauty";
    public const string MaxLoad = "maxload";
    public const string farm_capacity = "farm_capacity";
    public const string farm_growspeed = "farm_growspeed";
    public const string farm_harvest = "farm_harvest";
    public const string forest_food_capacity = "forest_food_capacity";
    public const string forest_backpack_capacity = "forest_backpack_capacity";
    public const string clinic_recoverspeed = "clinic_recoverspeed";
    public const string escort_speed = "escort_speed";
    public const string escort_level = "escort_level";
    public const string escort_rewardratio = "escort_rewardratio";
    public const string dispensary_workercount = "dispensary_workercount";
    public const string dispensary_productcount = "dispensary_productcount";
    public const string mainhall_schoollevel = "mainhall_schoollevel";
    public const string kitchen_workercount = "kitchen_workercount";
    public const string stope_workspeed = "stope_workspeed";
    public const string stope_workercount = "stope_workercount";
    public const string stope_oreprospectlevel = "stope_oreprospectlevel";
    public const string stope_specialoreprospectlevel = "stope_specialoreprospectlevel";
    public const string wineworkshop_speed = "wineworkshop_speed";
    public const string wineworkshop_capacity = "wineworkshop_capacity";
}

/// <summary>
/// Static tech configuration. ValueMap and FlagMap are keyed by string ID and hold each item's
/// default value.
/// </summary>
public class TechGameData : BaseGameData
{
    public string DefaultSelectedTech;
    public Dictionary<string, TechValueItem> ValueMap;
    public Dictionary<string, TechFlagItem> FlagMap;
    public TechTreeInfo TreeInfo;
}

/// <summary>
/// Saved research state. ResearchDataMap is keyed by string, and CurResearchID names the research
/// currently in progress.
/// </summary>
public class TechUserData
{
    public Dictionary<string, TechResearchData> ResearchDataMap;
    public List<int> ResearchChrList;
    public string CurResearchID;
    public int MainHallID;
}

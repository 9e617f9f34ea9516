/*
 * Serializable festival records, split between static game data and per-save user state.
 * FestivalGameData maps each FestivalInfo by its ID field. FestivalUserData maps each FestivalData
 * by InfoID, which links a saved record to the FestivalInfo with the same ID. FestivalInfo also
 * works out how much of its festival is left from the time model's quarter count.
 */
using System.Collections.Generic;


[Proto]
public class FestivalInfo
{
    [ProtoField(ID = 1)]
    public int ID;

    [ProtoField(ID = 2)]
    public string NameID;

    [ProtoField(ID = 3)]
    public string DescID;

    [ProtoField(ID = 4, SubType = typeof(GameDateTime), SubClassType = "GameDateTime")]
    public GameDateTime StartTime;

    [ProtoField(ID = 5)]
    public int Duration;

    [ProtoField(ID = 6)]
    public string StartFcuntionName;

    [ProtoField(ID = 7)]
    public string EndFunctionName;

    [ProtoField(ID = 8)]
    public string TriggerFunctionName;

    [ProtoField(ID = 9)]
    public string MessageEndFunctionName;

    [ProtoField(ID = 10)]
    public string ConditionFunctionName;

    [ProtoField(ID = 11)]
    public string MapID;

    [ProtoField(ID = 12)]
    public string RegionID;

    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }

    /// <summary>
    /// The festival ends at StartTime, converted to total quarters, plus Duration. That end minus
    /// the displayed current total gives the result, so Duration is counted in quarters. For
    /// example, start 100, duration 8 and now 105 gives 3, while now 110 gives -2, which is clamped
    /// to 0.
    /// </summary>
    public int GetRemainTime()
    {
        int endTime = SingletonMonoBehaviour<TimeModel>.Instance.CalcTotalQuarters(StartTime) + Duration;
        int result = endTime - SingletonMonoBehaviour<TimeModel>.Instance.GetDisplayedTotalQuarters();
        if (result < 0)
        {
            result = 0;
        }

        return result;
    }
}

[Proto]
public class FestivalData
{
    [ProtoField(ID = 1)]
    public int InfoID;

    [ProtoField(ID = 2)]
    public bool Triggered;

    [ProtoField(ID = 3)]
    public bool Disabled;
}

[Proto]
public class FestivalUserData
{
    /// <summary>
    /// The map key is taken from each entry's InfoID when the map is rebuilt from its repeated
    /// entries.
    /// </summary>
    [ProtoField(ID = 1, Repeated = true, MapEntryType = typeof(FestivalData), MapKeyName = "InfoID", MapKeyType = ProtoFieldType.Int32, ProtoType = ProtoFieldType.Int32, SubType = typeof(FestivalData), SubClassType = "FestivalData")]
    public Dictionary<int, FestivalData> FestivalDataMap;

    [ProtoField(ID = 2, DefaultValue = null, Repeated = true, ProtoType = ProtoFieldType.Float)]
    public List<float> SunriseRandomValues;
}

[Proto]
public class FestivalGameData : BaseGameData
{
    /// <summary>
    /// Entries are keyed by FestivalInfo.ID, the same number FestivalData.InfoID refers to.
    /// </summary>
    [ProtoField(ID = 1, Repeated = true, MapEntryType = typeof(FestivalInfo), MapKeyName = "ID", MapKeyType = ProtoFieldType.Int32, ProtoType = ProtoFieldType.Int32, SubType = typeof(FestivalInfo), SubClassType = "FestivalInfo")]
    public Dictionary<int, FestivalInfo> FestivalInfoMap;

    [ProtoField(ID = 2, Repeated = true, Packed = true, SubType = typeof(RandomItem), SubClassType = "RandomItem")]
    public List<List<RandomItem>> QiXiGifts;
}

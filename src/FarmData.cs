/*
 * Holds farm save and table data. A save keeps one FarmData, with the characters dispatched to it
 * and its fields. StopWork ends all farming at once: it unschedules every dispatched character,
 * clears the dispatch map and empties every field's crop.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Custom.Distribution;

public class FieldData
{
    public int ID;
    public CropData Crop;
}

public class FarmData
{
    public int ID;
    public Dictionary<int, int> DispatchedChrMap;
    public List<FieldData> FieldDataList;
    public void StopWork()
    {
        foreach (var iter in DispatchedChrMap)
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(iter.Key);
        }
        // Cleared after the loop, because changing a Dictionary while enumerating it throws
        // InvalidOperationException.
        DispatchedChrMap.Clear();

        foreach (var iter in FieldDataList)
        {
            // Only the crop is cleared. The fields and their IDs stay in the list.
            iter.Crop = null;
        }
    }
}

public class FarmUserData
{
    /* Key: BuildingID Value: FarmData */
    [Obsolete]
    public Dictionary<int, FarmData> FarmDataMap;
    /// <summary>
    /// Single farm record that takes the place of the map keyed by building ID.
    /// </summary>
    public FarmData Data;
    /* 下次触发幸运事件的游戏时间（小时）*/
    public int NextLuckyEventTime;
}

public class FarmGameData : BaseGameData
{
    public int ID;
    public int NextCropID;
    public int RandomEventInterval;

    public Dictionary<int, CropInfo> CropInfoMap;
    public CropRandomEventInfo[] RandomEventTable;
    public int[] CropStatusNameTable;
    public int[] WorkThreshold;
    public List<string> FieldCountResearchIDList;

    public float RainyGrowFactor;
    public float[] HarvestRatio;
    public int LuckyEventInterval; // 农事幸运事件出现的间隔(游戏时间/小时)
    public float LuckyEventChance; // 农事幸运事件出现的概率
}

public class FarmModGameData
{
    public int NextID;
    public Dictionary<int, CropInfo> CropInfoMap;
}

/*
 * Holds the item configuration loaded as game data: type, subtype, quality and equipment tables,
 * random-property and treasure tables, and the IDs of special items. The class only stores fields.
 * Other code reads them through the item model; for example, ItemFilter reads the subtype map.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGameData : BaseGameData
{
    public List<ItemTypeInfo> ItemTypeInfoList;
    /// <summary>
    /// ItemFilter.Reset copies this map's keys into its subtype set, and ItemFilter.IsDefault
    /// compares against this map's Count. Adding or removing an entry therefore changes which
    /// filters count as default.
    /// </summary>
    public Dictionary<int, SubItemTypeInfo> ItemSubTypeInfoMap;
    public EquipmentPositionInfo[] equipmentPositionInfos;
    public ItemQualityInfo[] QualityInfos;
    public ItemUnitInfo[] ItemUnitInfos;
    public Dictionary<string, ItemPropertyInfo> PropertyInfoMap;
    public EquipmentTypeInfo[] equipmentTypeInfos;
    public List<string> GradeColor;
    public string MoneyID;
    public string RepairMaterialID;
    public int NextGroupID;
    public Dictionary<int, SpecialRandomPropertyInfo> SpecialRandomPropertyInfoMap;
    public Dictionary<string, BaseRandomProperty> RandomPropertyMap;
    public List<BaseRandomProperty> SpecialRandomPropertyList;
    public Dictionary<string, List<string>> ReplaceWeaponMap;
    public Dictionary<int, List<int>> GradeRandomPropertyCountMap;
    public Dictionary<int, string> ProjectileMap;
    public Dictionary<int, List<string>> DefaultWeaponMap;
    public Dictionary<string, float> Noxious_Insect_Map;
    public Dictionary<int, List<Treasure>> TreasureMap;
    public Dictionary<int, List<string>> UniqueTreasuerMap;
    public Dictionary<string, int> Default_Dig_ItemMap;
    public Dictionary<string, bool> TreasureMaps;
    public List<int> SortedItemSubTypes;
    public List<int> SortedItemTypeList;
    public Dictionary<string, string> RoastMap;
    public Dictionary<string, string> MartialRandomPropertyNameReplaceMap;
    public List<string> TriggerEventList;
    public List<float> ExcellentProbability;
}

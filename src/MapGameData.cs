/*
 * Data holders for the map system: Direction vectors, MapMark icons, the saved map state in
 * MapUserData and the map configuration in MapGameData. MapModGameData carries only the flag list
 * and min-path routes under the same names and types as MapGameData.
 */
using System.Collections.Generic;

/// <summary>
/// 基础朝向
/// </summary>
public struct Direction
{
    public int x;
    public int y;

    /// <summary>
    /// True when either component is zero, so (0, 1) is straight and (1, 1) is diagonal; (0, 0)
    /// also counts as straight.
    /// </summary>
    public bool IsStraight()
    {
        return this.x == 0 || this.y == 0;
    }
}

public class MapMark
{
    public string SpriteName;
    public string Note;
    public UnityEngine.Color Color;
    /// <summary>
    /// Sets both the sprite and the tint on the given image, resolving the sprite from SpriteName
    /// on each call.
    /// </summary>
    public void SetImage(UnityEngine.UI.Image image)
    {
        image.sprite = Custom.Util.GetSprite(SpriteName);
        image.color = Color;
    }
}

public class MapUserData
{
    public string LocationID;
    public string RegionID;
    public string LastLocationID;
    public string LastRegionID;

    /// <summary>
    /// 主城外强制带出的弟子
    /// </summary>
    public List<int> DispatchedChrIDList;

    /// <summary>
    /// 已连接地图
    /// </summary>
    public Dictionary<string, bool> ConnectedMap;

    public Dictionary<string, bool> MapFlags;

    public string TeleportLocationID;
    public string TeleportRegionID;

    public Dictionary<string, MapData> mMapDataDict;

    /// <summary>
    /// 已经走过的路线
    /// </summary>
    public Dictionary<string, Dictionary<string, bool>> ExploredPositionMap;

    /// <summary>
    /// 已添加休息处的位置
    /// </summary>
    public Dictionary<string, Dictionary<string, bool>> DynamicRestroomMap;

    /// <summary>
    /// 已触发的陷阱
    /// </summary>
    public Dictionary<string, Dictionary<string, bool>> TriggeredTrapMap;

    /// <summary>
    /// 距离上次休息时间长度
    /// </summary>
    public float LengthOfRest;

    public bool IsWellRested;
    /// <summary>
    /// Ferries here are nested under two string keys, unlike the list-per-key ferryInfoMap in
    /// MapGameData.
    /// </summary>
    public Dictionary<string, Dictionary<string, FerryInfo>> ferryInfoMap;

    public Dictionary<string, Dictionary<string, MapMark>> MapMarkDict;

    public string[] TemporaryMarkIds;
}

public class MapGameData : BaseGameData
{
    /// <summary>
    /// 前上右下左
    /// </summary>
    public Direction[] DirectionArray;
    public Dictionary<int, int> BaseDirectionMap;
    public Dictionary<int, int> KeyCodeDirectionMap;
    public Dictionary<int, List<WritableKeyValuePair<int, int>>> CombinationKeyMap;
    public Dictionary<int, string> DirectionSighMap;

    public string CartLocationID;
    public string CartRegionID;
    public string ShipLocationID;
    public string ShipRegionID;
    public string StartLocationID;

    public string[] InitConnectedMaps;
    public Dictionary<string, StableInfo> stableInfoMap;
    public Dictionary<string, List<FerryInfo>> ferryInfoMap;

    public List<string> AllMapFlags;
    public Dictionary<int, MapAction> MapActionMap;

    public Dictionary<string, RegionTemplate> RegionTemplateMap;
    public List<RegionTrap> RegionTrapList;

    public List<TrapHitPosition> TrapHitPositions;

    public List<string> DodgeTrapTexts;

    /// <summary>
    /// 最小东八区地图到终极地图的寻路路线
    /// locationID|locationID map 记录路线第一站
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> MinPathMap;

    public string HomeMapID;
    public string HomeExitRegionID;
    public string HomeEntryMapID;
    public string HomeEntryRegionID;
    public int InitHomeRegionAmount;
    public Dictionary<string, int> HomeRegionAmoutTechMap;
    public string HiddenMapID;
    public string HiddenRegionID;
}

/// <summary>
/// Holds only AllMapFlags and MinPathMap, with the same names and types as those fields in
/// MapGameData.
/// </summary>
public class MapModGameData
{
    public List<string> AllMapFlags;
    public Dictionary<string, Dictionary<string, string>> MinPathMap;
}

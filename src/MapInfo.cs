/*
 * Static description of one map: bounds, regions, music, world position, dungeon generation
 * settings and neighbor data. Its layout helpers use the same formulas as MapData. GetName
 * combines runtime map data with localized text, and GetDungeonTemplate picks a random template
 * per tile type.
 */
using System.Collections.Generic;

public class MapInfo
{
    public string ID;
    public ulong ModID;
    public string StartRegionID;
    public string MapCenterID;

    public int MinCoordX;
    public int MaxCoordX;

    public int MinCoordY;
    public int MaxCoordY;

    public Dictionary<string, RegionInfo> RegionDataDict;

    public List<string> Musics;

    public float Posx;

    public float Posy;

    public bool IsShow;

    public bool HiddenInMod;

    public MapInfoType MapType;

    /// <summary>
    /// Set through SetLanguageData. GetName reads it whenever MapModel has no non-empty runtime
    /// name for this map, so it must be set before then.
    /// </summary>
    private LanguageData mLanguageData;

    public int DungeonWidth;

    public int DungeonHeight;

    public Dictionary<int, int> DungeonRoomAmountMap;

    public Dictionary<int, List<string>> DungeonTemplateMap;

    public int DungeonWinding;

    public int DungeonExtraConnector;

    public bool DungeonDoubleSize;

    public string NearestCity;

    public Dictionary<string, List<MapNeighborInfo>> NeighborMap;

    public Dictionary<int, List<string>> AttributeRegionMap;

    public Dictionary<int, List<string>> ShopRegionMap;

    /// <summary>
    /// Same formula as MapData.GetMapSize, applied to this info's own bounds.
    /// </summary>
    public (int, int) GetMapSize(int regionWidth, int regionHeight, int spacing)
    {
        var mapSizeX = ((MaxCoordX - MinCoordX) + 1) * (regionWidth + spacing) + spacing * 2;
        var mapSizeY = ((MaxCoordY - MinCoordY) + 1) * (regionHeight + spacing) + spacing * 2;

        return (mapSizeX, mapSizeY);
    }

    public (float, float) GetCenterPos(RegionInfo centerRegion, int regionWidth, int regionHeight, int spacing)
    {
        var mapCenterX = (MaxCoordX + MinCoordX) * 0.5f;
        var mapCenterY = (MaxCoordY + MinCoordY) * 0.5f;
        var posX = (centerRegion.CoordX - mapCenterX) * (regionWidth + spacing);
        var posY = (centerRegion.CoordY - mapCenterY) * (regionHeight + spacing);

        return (posX, posY);
    }

    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    /// <summary>
    /// A non-empty Name on the runtime MapData for this ID takes precedence over the localized
    /// "Name" text. Once MapModel user data is loaded, the result also goes through the dialogue
    /// text formatter.
    /// </summary>
    public string GetName()
    {
        string result;
        if (MapModel.Instance.TryGetMapData(ID, out var mapData) && !string.IsNullOrEmpty(mapData.Name))
        {
            result = mapData.Name;
        }
        else
        {
            result = mLanguageData.GetText("Name");
        }

        if(MapModel.Instance.mUserData != null)
        {
            result = TextFormater.FormatDialogueText(result, null, null, -1);
        }

        return result;
    }

    /// <summary>
    /// Returns a random entry from the list for this tile type, or null when there is no template
    /// map or no entry for the tile.
    /// </summary>
    public string GetDungeonTemplate(Dungeon.TileType tile)
    {
        if(DungeonTemplateMap != null && DungeonTemplateMap.TryGetValue((int)tile, out var list))
        {
            return list.GetRandomValue();
        }

        return null;
    }
}

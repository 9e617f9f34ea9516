/*
 * Runtime state for one map: its coordinate bounds, region data and per-region overrides. Its
 * helpers turn the grid bounds into pixel sizes and offsets for layout.
 */
using System.Collections.Generic;

public class MapData
{
    public string ID;
    public string Name;
    public int NextDynamicRegionId;

    public int MinCoordX;
    public int MaxCoordX;

    public int MinCoordY;
    public int MaxCoordY;
    public Dictionary<string, RegionInfo> RegionDataDict;
    public Dictionary<string, RegionOverride> RegionOverrideDict;
    public Dictionary<int, List<string>> RoomListMap;

    public bool TryGetRegionOverride(string id, out RegionOverride regionOverride)
    {
        return RegionOverrideDict.TryGetValue(id, out regionOverride);
    }

    /// <summary>
    /// Get-or-create, so repeated calls with the same ID return the same override object.
    /// </summary>
    public RegionOverride AddRegionOverride(string id)
    {
        if(!RegionOverrideDict.TryGetValue(id, out var regionOverride))
        { 
            regionOverride = new RegionOverride()
            {
                Id = id,
            };

            RegionOverrideDict[id] = regionOverride;
        }

        return regionOverride;
    }

    /// <summary>
    /// Each grid cell takes the region size plus spacing, and spacing is added twice more as an
    /// outer margin. For MinCoordX 0, MaxCoordX 4, width 100 and spacing 10, the width is 5 * 110 +
    /// 20 = 570.
    /// </summary>
    public (int, int) GetMapSize(int regionWidth, int regionHeight, int spacing)
    {
        var mapSizeX = ((MaxCoordX - MinCoordX) + 1) * (regionWidth + spacing) + spacing * 2;
        var mapSizeY = ((MaxCoordY - MinCoordY) + 1) * (regionHeight + spacing) + spacing * 2;

        return (mapSizeX, mapSizeY);
    }

    /// <summary>
    /// Offset of a region from the grid center. With MinCoordX 0 and MaxCoordX 4 the center is 2,
    /// so a region at CoordX 3 with width 100 and spacing 10 sits at 110.
    /// </summary>
    public (float, float) GetCenterPos(RegionInfo centerRegion, int regionWidth, int regionHeight, int spacing)
    {
        var mapCenterX = (MaxCoordX + MinCoordX) * 0.5f;
        var mapCenterY = (MaxCoordY + MinCoordY) * 0.5f;
        var posX = (centerRegion.CoordX - mapCenterX) * (regionWidth + spacing);
        var posY = (centerRegion.CoordY - mapCenterY) * (regionHeight + spacing);

        return (posX, posY);
    }
}

/*
 * Describes one quest map region with dungeon tile fields, weighted map regions and an optional
 * entity index.
 */
using System.Collections.Generic;

public class RandomQuestMapRegion
{
    public string Name;
    public RandomQuestMapRegionType Type;
    public int EntityIdx;

    // 地牢地块
    public Dungeon.TileType DungeonRegionType;
    public int DungeonRegionIdx;

    // 地图地块
    public List<MapRegion> MapRegionWeightList;

    public bool TracePos;
}

namespace Dungeon
{
    /// <summary>
    /// Room0 through Room2 are interior kinds for rooms; Count stays last as the size of per-tile
    /// arrays.
    /// </summary>
    public enum TileType
    {
        Entry,  // 老窝
        Wall,   // 石头
        Road,   // 地板
        Room0,  // 房间，表示房间内部的概念
        Room1,  // 同上
        Room2,  // 同上
        Count
    }
}

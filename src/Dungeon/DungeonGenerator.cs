/*
 * Builds a grid dungeon for one map: a tile array of 2n+1 per axis, where tiles at odd x and odd y
 * are cells and the tiles between and around them start as walls. Generate runs a fixed pipeline
 * over the shared mMap and mRegions arrays: InitMap walls everything and places an entry on the
 * border, AddRooms drops single-cell rooms, FillMaze grows mazes through the remaining cells,
 * ConnectRegions opens walls between regions, and RemoveDeadEnds prunes corridor ends. InstanceMap
 * then turns tiles above Road into dynamic regions through MapModel and links those separated by
 * an open tile. Positions given to regions are relative to the entry, which becomes (0, 0).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Dungeon
{
    public class DungeonGenerator
    {
        /// <summary>
        /// Keyed by TileType cast to int, giving how many single-cell rooms of that type AddRooms
        /// places.
        /// </summary>
        public Dictionary<int, int> mRoomAmountMap = null;
        /// <summary>
        /// Percent chance, compared with Random.Range(0, 100), that a connector whose regions are
        /// already joined is opened anyway, adding a loop.
        /// </summary>
        public int mExtraConnectorChance = 0;
        public int roomExtraSize = 0;
        /// <summary>
        /// Percent compared with Random.Range(0, 100) in GrowMaze; higher values make corridors
        /// turn more often instead of running straight.
        /// </summary>
        public int mWindingPercent = 0;
        public int mWidth = 0;
        public int mHeight = 0;

        /// <summary>
        /// Grid IDs of cells already used as rooms, so AddRooms never puts two rooms on one cell.
        /// </summary>
        private List<int> rooms = null;
        /// <summary>
        /// Last region number handed out; numbering starts at 1, so 0 in mRegions marks tiles
        /// outside any region.
        /// </summary>
        private int mCurrentRegion = 0;
        private int[,] mRegions = null;
        private TileType[,] mMap = null;

        private MapData mMapData = null;
        private MapInfo mMapInfo = null;

        /// <summary>
        /// Grid position of the entry tile; subtracting it turns grid coordinates into map
        /// coordinates with the entry at (0, 0).
        /// </summary>
        private Vector2Int mDungeonMapOffset;
        /// <summary>
        /// Maps a tile's grid ID to the ID of the dynamic region InstanceMap created for it.
        /// </summary>
        private Dictionary<int, string> mRegionIDMap = null;

        /// <summary>
        /// When set, InstanceMap visits every tile instead of only odd cells, so passage tiles can
        /// become regions too.
        /// </summary>
        private bool mDoubleSize = false;

        public DungeonGenerator(string mapID)
        {
            // MapModel supplies both the MapInfo that configures generation and the MapData the
            // results are written into.
            mMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
            SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(mapID, out mMapData);

            rooms = new List<int>();
            // A width of 5 cells gives 11 tiles, indices 0 to 10, with cells at 1, 3, 5, 7 and 9
            // and walls between.
            mWidth = mMapInfo.DungeonWidth * 2 + 1;
            mHeight = mMapInfo.DungeonHeight * 2 + 1;
            mMap = new TileType[mWidth, mHeight];
            mRegions = new int[mWidth, mHeight];

            mRoomAmountMap = mMapInfo.DungeonRoomAmountMap;
            mWindingPercent = mMapInfo.DungeonWinding;
            mExtraConnectorChance = mMapInfo.DungeonExtraConnector;
            mRegionIDMap = new Dictionary<int, string>();

            mDoubleSize = mMapInfo.DungeonDoubleSize;
        }

        public void Generate()
        {
            // Cells at odd indices need odd sizes to keep a wall border on both sides; with an
            // even size the method logs and builds nothing.
            if (mWidth % 2 == 0 || mHeight % 2 == 0) 
            {
                Debug.Log("地图长宽不能为偶数");
                return;
            }

            // Order matters: rooms must exist before FillMaze so mazes route around them, regions
            // must exist before ConnectRegions, and InstanceMap reads the final tiles.
            InitMap();
            AddRooms();
            FillMaze();
            ConnectRegions();
            RemoveDeadEnds();
            InstanceMap();
        }

        private void AddRooms()
        {
            // Every type from Room0 up to but not including Count is looked up; types absent from
            // mRoomAmountMap get no rooms.
            for(TileType roomType = TileType.Room0; roomType < TileType.Count; roomType++)
            {
                int roomCount = 0;
                if (mRoomAmountMap.TryGetValue((int)roomType, out int roomAmount))
                {
                    while (roomCount < roomAmount)
                    {
                        int roomWidth = 1;
                        int roomHeight = 1;

                        // Random.Range with ints excludes the maximum, so with mWidth 11 the pick
                        // is 0 to 4 and newX is one of 1, 3, 5, 7, 9.
                        int newX = UnityEngine.Random.Range(0, (mWidth - roomWidth) / 2) * 2 + 1;
                        int newY = UnityEngine.Random.Range(0, (mHeight - roomHeight) / 2) * 2 + 1;

                        int roomID = Coord2ID(newX, newY);
                        // Picks that land on an occupied cell are not counted, so the loop
                        // continues until roomAmount distinct cells are found.
                        if (!rooms.Contains(roomID))
                        {
                            rooms.Add(roomID);
                            // Each room gets its own region so ConnectRegions treats it as a
                            // separate area to join; passing the room type makes Carve overwrite
                            // the tile.
                            StartRegion();
                            Carve(new Vector2(newX, newY), roomType);
                            ++roomCount;
                        }
                    }
                }
            }
        }

        private void FillMaze()
        {
            // Any odd cell still wall after rooms and earlier mazes seeds a new maze, so every odd
            // cell ends up carved.
            for (int j = 1; j < mWidth; j += 2)
            {
                for (int i = 1; i < mHeight; i += 2)
                {
                    Vector2 pos = new Vector2(j, i);
                    if (mMap[j, i] == TileType.Wall)
                    {
                        GrowMaze(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Growing-tree maze that always extends the newest cell: it steps two tiles into an
        /// uncarved cell, opening the wall between, and pops the cell when no direction is open, so
        /// the whole maze shares one region.
        /// </summary>
        private void GrowMaze(Vector2 start)
        {
            List<Vector2> cells = new List<Vector2>();
            Vector2 lastDir = Directions.none;

            StartRegion();
            Carve(start);
            cells.Add(start);
            while (cells != null && cells.Count != 0)
            {
                Vector2 cell = cells[cells.Count - 1];
                List<Vector2> unmadeCells = new List<Vector2>();

                foreach (Vector2 dir in Directions.all)
                {
                    if (CanCarve(cell, dir))
                    {
                        unmadeCells.Add(dir);
                    }
                }

                if (unmadeCells != null && unmadeCells.Count != 0)
                {
                    Vector2 dir;
                    // Keeps the previous direction while it is open and the roll beats
                    // mWindingPercent; with 30, rolls 31 to 99 continue straight, 69 percent of
                    // the time.
                    if (unmadeCells.Contains(lastDir) && UnityEngine.Random.Range(0, 100) > mWindingPercent)
                    {
                        dir = lastDir;
                    }
                    else
                    {
                        dir = unmadeCells[UnityEngine.Random.Range(0, unmadeCells.Count)];
                    }
                    Carve(cell + dir);
                    Carve(cell + dir * 2);
                    cells.Add(cell + dir * 2);
                    lastDir = dir;
                }
                else
                {
                    // Backtracking clears lastDir so the next step from the older cell chooses
                    // freely.
                    cells.Remove(cells[cells.Count - 1]);
                    lastDir = Directions.none;
                }
            }
        }

        private void ConnectRegions()
        {
            // Connector candidates are interior wall tiles touching two or more different nonzero
            // regions, keyed by grid ID; here y runs along the width and x along the height.
            Dictionary<int, List<int>> connectorRegions = new Dictionary<int, List<int>>();
            for (int y = 1; y < mWidth - 1; y++)
            {
                for (int x = 1; x < mHeight - 1; x++)
                {
                    int ID = Coord2ID(y, x);
                    if (mMap[y, x] != TileType.Wall)
                        continue;

                    List<int> regions = new List<int>();
                    foreach (Vector2 dir in Directions.all)
                    {
                        int region = mRegions[(int)y + (int)dir.x, (int)x + (int)dir.y];
                        if (region != 0 && !regions.Contains(region))
                            regions.Add(region);
                    }
                    if (regions.Count < 2)
                        continue;

                    connectorRegions[ID] = regions;
                }
            }

            List<int> connectors = connectorRegions.Keys.ToList();
            List<int> mMerged = new List<int>();
            List<int> openRegions = new List<int>();
            // mMerged[r] is the region r now belongs to, starting as itself; openRegions holds
            // regions not yet merged into another, and both include index 0.
            for (int i = 0; i <= mCurrentRegion; i++)
            {
                mMerged.Add(i);
                openRegions.Add(i);
            }

            while (openRegions.Count > 1 && connectors.Count > 0)
            {
                // Each pass opens one random connector and merges all its regions into the merged
                // id of its first listed region.
                int connectorIdx = UnityEngine.Random.Range(0, connectors.Count);
                int connector = connectors[connectorIdx];

                Vector2 pos = ID2Coord(connector);
                AddJunction(pos);

                List<int> regins = ListPool<int>.Get();
                List<int> regions = connectorRegions[connector];
                for (int i = 0; i < regions.Count; i++)
                {
                    // Regions are translated through mMerged so connectors between already joined
                    // areas map to their shared id.
                    regins.Add(mMerged[regions[i]]);
                }

                int dest = regins[0];
                regins.RemoveAt(0);

                var sources = HashSetPool<int>.Get();
                foreach (var region in regins)
                {
                    sources.Add(region);
                }
                ListPool<int>.Recycle(regins);

                // Relabels every region whose merged id is a source, so whole previously merged
                // groups move to dest at once.
                for (int i = 0; i <= mCurrentRegion; i++)
                {
                    if (sources.Contains(mMerged[i]))
                    {
                        mMerged[i] = dest;
                    }
                }

                openRegions.RemoveAll(value => sources.Contains(value));
                HashSetPool<int>.Recycle(sources);

                using (ListPool<int>.Block(out var removeList))
                {
                    foreach (var con in connectors)
                    {
                        Vector2 otherPos = ID2Coord(con);
                        // The opened connector and its four direct neighbours, squared distance 1
                        // or less, are removed from the candidates even if they still join
                        // different regions.
                        if ((pos - otherPos).SqrMagnitude() <= 1)
                        {
                            removeList.Add(con);
                        }

                        var tempList = ListPool<int>.Get();
                        for (int i = 0; i < connectorRegions[con].Count; i++)
                        {
                            tempList.Add(mMerged[connectorRegions[con][i]]);
                        }
                        var regionSet = new HashSet<int>(tempList);
                        ListPool<int>.Recycle(tempList);
                        // A connector whose regions now all share one merged id would only add a
                        // loop; it is opened with mExtraConnectorChance percent and removed either
                        // way.
                        if (regionSet.Count > 1)
                        {
                            continue;
                        }

                        if (UnityEngine.Random.Range(0, 100) < mExtraConnectorChance)
                            AddJunction(otherPos);

                        removeList.Add(con);
                    }

                    // Removal waits until after the scan because connectors is being enumerated
                    // above.
                    foreach (var con in removeList)
                    {
                        connectors.Remove(con);
                    }
                }
            }
        }

        private void RemoveDeadEnds()
        {
            // Repeats full passes until one removes nothing; a Road tile with exactly one non-wall
            // neighbour is walled up and leaves its region, which can expose the next dead end,
            // while rooms and the entry stay.
            bool done = false;
            while (!done)
            {
                done = true;
                for (int j = 1; j < mWidth - 1; j++)
                {
                    for (int i = 1; i < mHeight - 1; i++)
                    {
                        if (mMap[j, i] != TileType.Road)
                            continue;

                        int exits = 0;
                        foreach (Vector2 dir in Directions.all)
                        {
                            if (mMap[(int)j + (int)dir.x, (int)i + (int)dir.y] != TileType.Wall)
                                exits++;
                        }
                        if (exits != 1)
                        {
                            continue;
                        }

                        done = false;
                        mRegions[j, i] = 0;
                        mMap[j, i] = TileType.Wall;
                    }
                }
            }
        }

        private void StartRegion()
        {
            mCurrentRegion++;
        }

        /// <summary>
        /// Road carving changes only wall tiles, while any other type overwrites; the region id is
        /// always written, so carving an existing tile moves it into the current region.
        /// </summary>
        private void Carve(Vector2 pos, TileType type = TileType.Road)
        {
            int x = (int)pos.x;
            int y = (int)pos.y;
            if (mMap[x, y] == TileType.Wall || type != TileType.Road)
                mMap[x, y] = type;

            mRegions[x, y] = mCurrentRegion;
        }

        /// <summary>
        /// Targets the cell two tiles ahead if it is still wall and the tile three ahead is inside
        /// the grid, keeping the target off the border; with mWidth 11, moving right from x 7
        /// checks 10 and targets 9, while from x 9 it fails.
        /// </summary>
        private bool CanCarve(Vector2 pos, Vector2 dir)
        {
            Vector2 carvePos = pos + 3 * dir;
            int carveX = (int)carvePos.x;
            int carveY = (int)carvePos.y;
            if (carveX < 0 || carveX >= mWidth || carveY < 0 || carveY >= mHeight)
                return false;

            carvePos = pos + 2 * dir;
            carveX = (int)carvePos.x;
            carveY = (int)carvePos.y;
            return mMap[carveX, carveY] == TileType.Wall;
        }

        /// <summary>
        /// Opens a wall to Road without assigning a region, so opened connectors keep region 0;
        /// tiles that are not walls are left unchanged.
        /// </summary>
        private void AddJunction(Vector2 pos)
        {
            if (mMap[(int)pos.x, (int)pos.y] == TileType.Wall)
                mMap[(int)pos.x, (int)pos.y] = TileType.Road;
        }

        private void InitMap()
        {
            for (int j = 0; j < mWidth; j++)
            {
                for (int i = 0; i < mHeight; i++)
                {
                    mMap[j, i] = TileType.Wall;
                }
            }

            int x, y;
            // Half the time the entry goes on the left or right column, otherwise on the bottom or
            // top row, each side equally likely.
            float temp = UnityEngine.Random.Range(0f, 1f);
            if (temp < 0.5f)
            {
                if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                {
                    x = mWidth - 1;
                }
                else
                {
                    x = 0;
                }
                y = UnityEngine.Random.Range(0, mHeight);
                // The position along the border is made odd so the entry faces a cell; with
                // mHeight 11, 0 becomes 1, 10 becomes 9, 4 becomes 3 and odd values stay.
                if (y == 0)
                {
                    y++;
                }
                else if (y % 2 == 0)
                {
                    y--;
                }
            }
            else
            {
                x = UnityEngine.Random.Range(0, mWidth);
                if (x == 0)
                {
                    x++;
                }
                else if (x % 2 == 0)
                {
                    x--;
                }
                if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                {
                    y = mHeight - 1;
                }
                else
                {
                    y = 0;
                }
            }
            // Clears region data from any earlier generation of this map before the start region
            // is added back.
            mMapData.RegionDataDict.Clear();
            mMapData.RegionOverrideDict.Clear();
            mDungeonMapOffset = new Vector2Int(x, y);
            mMap[x, y] = TileType.Entry;

            if (mMapInfo.RegionDataDict.TryGetValue(mMapInfo.StartRegionID, out var regionInfo))
            {
                var newRegionInfo = Extension.CloneObject(regionInfo, true);
                newRegionInfo.RegionShopType = -1;
                string name = regionInfo.GetName();
                string desc = regionInfo.GetDesc();

                var regionOverride = mMapData.AddRegionOverride(newRegionInfo.ID);
                regionOverride.SetStringValue(RegionOverrideStringValue.Name, name);
                regionOverride.SetStringValue(RegionOverrideStringValue.Desc, desc);
                mMapData.RegionDataDict[newRegionInfo.ID] = newRegionInfo;
            }
        }

        private int Coord2ID(int x, int y)
        {
            // Indexes x-major, valid while 0 <= y < mHeight; with mHeight 11, (3, 5) gives 38, and
            // ID2Coord recovers 38 / 11 = 3 and 38 % 11 = 5.
            return x * mHeight + y;
        }

        private Vector2 ID2Coord(int ID)
        {
            int x = ID / mHeight;
            int y = ID % mHeight;
            return new Vector2(x, y);
        }

        /// <summary>
        /// With the entry at grid (0, 5), map (3, 0) converts to grid (3, 5), and CoordDungeon2Map
        /// converts it back.
        /// </summary>
        private Vector2Int CoordMap2Dungeon(int x, int y)
        {
            return new Vector2Int(x + mDungeonMapOffset.x, y + mDungeonMapOffset.y);
        }

        private Vector2Int CoordDungeon2Map(int x, int y)
        {
            return new Vector2Int(x - mDungeonMapOffset.x, y - mDungeonMapOffset.y);
        }

        private bool CheckCoord(int x, int y)
        {
            if (x >= 0 && x < mWidth && y >= 0 && y < mHeight)
                return true;

            return false;
        }

        private void InstanceMap()
        {
            // A step of 2 visits only odd cells; in double-size mode the step is 1, so passage
            // tiles are instanced as well.
            int SizeMultiplier = mDoubleSize ? 1 : 2;
            mMapData.RoomListMap = new Dictionary<int, List<string>>();
            for (int j = 1; j < mWidth; j += SizeMultiplier)
            {
                for (int i = 1; i < mHeight; i += SizeMultiplier)
                {
                    var mapType = mMap[j, i];
                    // Only tiles whose TileType value is above Road get a region; their IDs are
                    // grouped per type in RoomListMap and their stored position is relative to the
                    // entry.
                    if (mapType <= TileType.Road)
                        continue;

                    if (!mMapData.RoomListMap.TryGetValue((int)mapType, out List<string> roomList))
                    {
                        roomList = new List<string>();
                        mMapData.RoomListMap[(int)mapType] = roomList;
                    }

                    var templateType = mMapInfo.GetDungeonTemplate(mapType);
                    var newRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.CreateDynamicRegion(mMapData.ID, templateType);
                    roomList.Add(newRegionInfo.ID);
                    var pos = CoordDungeon2Map(j, i);
                    newRegionInfo.CoordX = pos.x;
                    newRegionInfo.CoordY = pos.y;

                    int ID = Coord2ID(j, i);
                    mRegionIDMap[ID] = newRegionInfo.ID;
                }
            }

            // From each tile with a region, an open tile one step away plus a region
            // SizeMultiplier steps away in the same direction produces links both ways.
            for (int j = 1; j < mWidth; j += SizeMultiplier)
            {
                for (int i = 1; i < mHeight; i += SizeMultiplier)
                {
                    var ID = Coord2ID(j, i);
                    if (!mRegionIDMap.TryGetValue(ID, out var region) ||
                        !mMapData.RegionDataDict.TryGetValue(region, out var regionInfo))
                        continue;

                    for (int k = 0; k < Directions.all.Length; k++)
                    {
                        var dir = Directions.all[k];
                        var newI = j + dir.x;
                        var newJ = i + dir.y;

                        if (!CheckCoord(newI, newJ))
                            continue;

                        int newID = Coord2ID(newI, newJ);
                        var newMapType = mMap[newI, newJ];
                        if (newMapType == TileType.Wall)
                        {
                            continue;
                        }

                        var nextI = j + dir.x * SizeMultiplier;
                        var nextJ = i + dir.y * SizeMultiplier;
                        int nextID = Coord2ID(nextI, nextJ);
                        if (!mRegionIDMap.TryGetValue(nextID, out var nextRegion) ||
                            !mMapData.RegionDataDict.TryGetValue(nextRegion, out var nextRegionInfo))
                            continue;

                        int dirType = Directions.MapDirections[k];
                        SingletonMonoBehaviour<MapModel>.Instance.ConnectDynamicRegion(regionInfo, mMapInfo.ID, nextRegionInfo.ID, dirType);
                        // Opposite direction codes sum to 7, so the return link uses the reverse
                        // direction, for example right 4 pairs with left 3.
                        int inverseDirType = 7 - dirType;
                        SingletonMonoBehaviour<MapModel>.Instance.ConnectDynamicRegion(nextRegionInfo, mMapInfo.ID, regionInfo.ID, inverseDirType);
                    }
                }
            }

            // The start region is linked the same way to regions on tiles directly next to the
            // entry, which sits at map (0, 0).
            if (mMapData.RegionDataDict.TryGetValue(mMapInfo.StartRegionID, out var startRegioninfo))
            {
                var startPos = CoordMap2Dungeon(0, 0);
                for (int k = 0; k < Directions.all.Length; k++)
                {
                    var dir = Directions.all[k];
                    var newI = startPos.x + dir.x;
                    var newJ = startPos.y + dir.y;

                    if (!CheckCoord(newI, newJ))
                        continue;

                    int newID = Coord2ID(newI, newJ);
                    var newMapType = mMap[newI, newJ];
                    if (newMapType == TileType.Wall)
                    {
                        continue;
                    }

                    if (!mRegionIDMap.TryGetValue(newID, out var nextRegion) ||
                        !mMapData.RegionDataDict.TryGetValue(nextRegion, out var nextRegionInfo))
                        continue;

                    int dirType = Directions.MapDirections[k];
                    SingletonMonoBehaviour<MapModel>.Instance.ConnectDynamicRegion(startRegioninfo, mMapInfo.ID, nextRegionInfo.ID, dirType);
                    int inverseDirType = 7 - dirType;
                    SingletonMonoBehaviour<MapModel>.Instance.ConnectDynamicRegion(nextRegionInfo, mMapInfo.ID, startRegioninfo.ID, inverseDirType);
                }
            }
            SingletonMonoBehaviour<MapModel>.Instance.SetRegionPos(mMapInfo.ID, true);
        }
    }
}

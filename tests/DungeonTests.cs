using System;
using System.Collections.Generic;
using Dungeon;
using Xunit;

[Collection("Game")]
public class DungeonTests
{
    readonly BootedGame game;
    public DungeonTests(BootedGame game) { this.game = game; }

    // Generates a dungeon map of width x height cells as MapModel.GenereateDungeon does, checks it,
    // then takes the test map out of the shared world again.
    static void Generate(int width, int height, Dictionary<int, int> rooms, Action<MapData> check)
    {
        MapModel model = SingletonMonoBehaviour<MapModel>.Instance;
        // A dungeon lives in the user's map data; without a game loaded, give it the part of a
        // new game's map data it uses.
        MapUserData userData = model.mUserData;
        if (userData == null)
            model.mUserData = new MapUserData { LocationID = "", RegionID = "", mMapDataDict = new Dictionary<string, MapData>() };
        var start = new RegionInfo { MapID = "test_dungeon", ID = "test_start", ExitInfoList = new List<ExitInfo>() };
        model.GetAllMapInfos()["test_dungeon"] = new MapInfo
        {
            ID = "test_dungeon", StartRegionID = "test_start", MapCenterID = "test_start",
            RegionDataDict = new Dictionary<string, RegionInfo> { ["test_start"] = start },
            DungeonWidth = width, DungeonHeight = height, DungeonRoomAmountMap = rooms,
        };
        try
        {
            model.GenereateDungeon("test_dungeon");
            Assert.True(model.TryGetMapData("test_dungeon", out MapData map));
            check(map);
        }
        finally
        {
            model.GetAllMapInfos().Remove("test_dungeon");
            model.mUserData.mMapDataDict.Remove("test_dungeon");
            model.mUserData = userData;
        }
    }

    [Fact]
    public void ADungeonOfRoomsOnlyLinksEveryRoomBothWays()
    {
        Generate(3, 3, new Dictionary<int, int> { [(int)TileType.Room0] = 9 }, map =>
        {
            // Every cell is a room, so each is its own region; ConnectRegions opens walls until all
            // regions are merged, so the rooms form one linked graph, and links go both ways.
            List<string> rooms = map.RoomListMap[(int)TileType.Room0];
            Assert.Equal(9, rooms.Count);
            var seen = new HashSet<string> { rooms[0] };
            var queue = new Queue<string>(seen);
            while (queue.Count > 0)
            {
                RegionInfo region = map.RegionDataDict[queue.Dequeue()];
                foreach (ExitInfo exit in region.ExitInfoList)
                {
                    Assert.Contains(map.RegionDataDict[exit.RegionID].ExitInfoList, e => e.RegionID == region.ID && e.Direction == 7 - exit.Direction);
                    if (rooms.Contains(exit.RegionID) && seen.Add(exit.RegionID)) queue.Enqueue(exit.RegionID);
                }
            }
            Assert.Equal(9, seen.Count);
            Assert.Contains(map.RegionDataDict["test_start"].ExitInfoList, e => rooms.Contains(e.RegionID));
        });
    }

    [Fact]
    public void EachRoomTypeGetsItsAmountAndCorridorsBecomeNoRegions()
    {
        Generate(5, 4, new Dictionary<int, int> { [(int)TileType.Room0] = 2, [(int)TileType.Room2] = 3 }, map =>
        {
            Assert.Equal(2, map.RoomListMap[(int)TileType.Room0].Count);
            Assert.Equal(3, map.RoomListMap[(int)TileType.Room2].Count);
            Assert.Equal(2, map.RoomListMap.Count);
            Assert.Equal(1 + 5, map.RegionDataDict.Count);
        });
    }
}

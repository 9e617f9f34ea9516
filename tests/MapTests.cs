using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MapTests
{
    public MapTests(BootedGame game) { }

    [Fact]
    public void TheLeaderTravelsOutWithAPartyWalksTheMapAndComesHomeThroughTheGate()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        Assert.Equal(map.mGameData.HomeMapID, map.mUserData.LocationID);
        Engine.ClearLog();
        var detail = WorldDataTests.OpenDetail(MapEntityModel.Instance.GetEntityData("home_cart_driver"));
        Assert.False(detail.Container["NoClothMask"].Active); // he wears his robe (the world's people all read 他未着衣衫)
        Assert.False(detail.Container["ExperienceRoot"].Active); // his 基本 page shows without the 经历 list
        // the forest's detail, opened over his, shows no equipment title (his 他的装备 stayed)
        Assert.False(WorldDataTests.OpenDetail(MapEntityModel.Instance.mUserData.mEntityDataDict.Values.First(e => e.InfoID == "building_15")).Container["EquipList"].transform.gameObject.activeInHierarchy);
        detail = WorldDataTests.OpenDetail(MapEntityModel.Instance.GetEntityData("home_cart_driver"));
        // his 经历 tab shows his experiences in his description's place
        Assert.True(Engine.Click(detail.Container["SocialToggle"].transform.gameObject));
        Assert.False(detail.Container["Introduction"].transform.gameObject.activeInHierarchy);
        Assert.True(Engine.Click(detail.Container["BasicInfoToggle"].transform.gameObject));
        // his rows are numbered for the number keys (NPC交互1-10 of the settings): the ride's key ([8].乘车) offers the location map as its click does
        var ride = detail.GetComponentsInChildren<UIInteraction>().Single(u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)GeneralInteractionType.Ride);
        string label = ride.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "Name").text;
        Engine.TapKey(KeyCode.Alpha0 + int.Parse(label.Substring(1, label.IndexOf(']') - 1)) % 10);
        Engine.RunFrames(2);
        Assert.NotNull(BootedGame.Panel<PanelLocation>());
        UIManager.Instance.CloseUnique(PanelEnum.Location);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        // leaving home: the cart driver at the gate offers the location map, whose pick opens the travel preparation
        // screen that picks the party; OK sets off
        WorldDataTests.TravelTo(map.mGameData.StartLocationID, map.GetMapInfo(map.mGameData.StartLocationID).GetName().Substring(0, 1));
        OverviewShowsTheMapThePartyIsOn();
        Assert.Null(BootedGame.Panel<PanelTravelPrepare>());
        Assert.True(MapModel.IsTraveling);
        Assert.Equal(map.GetMapInfo(map.mGameData.StartLocationID).StartRegionID, map.mUserData.RegionID);
        Assert.Contains(CharacterModel.Instance.mUserData.LeaderChrID, map.mUserData.DispatchedChrIDList);
        // walking the mountain path and back to its gate through the map's exits
        string gate = map.mUserData.RegionID;
        var leaderDetail = SchoolLifeTests.Detail(CharacterModel.Instance.mUserData.LeaderChrID, 0); // the leader's 位置 follows the walk while it shows
        Walk(map.mUserData.LocationID, map.GetCurRegionInfo().ExitInfoList[0].RegionID);
        Assert.Equal(map.GetMapInfo(map.mUserData.LocationID).GetName() + map.GetCurRegionInfo().GetName(),
            leaderDetail.GetComponentInChildren<CharacterUIBasicPanel>().transform.Find("BasicInfoRoot/Position/Value").GetComponent<TMPro.TMP_Text>().text);
        UIManager.Instance.Close(leaderDetail);
        Walk(map.mUserData.LocationID, gate);
        // and through the gate's exit into the school, where the travel ends
        Walk(map.mGameData.HomeMapID, map.mGameData.HomeExitRegionID);
        Assert.False(MapModel.IsTraveling);
        WorldDataTests.Arrive();
        OverviewShowsTheMapThePartyIsOn();
        // on to the main hall: the map screen tells its region as the hall (was blank), and back to the gate
        WorldDataTests.WalkTo(MapEntityModel.Instance.GetEntityData(CraftTests.Room(BuildingType.MainHall, "17").EntityID));
        Assert.Equal("<line-indent=2em>门派议事之所，可研究技艺。", BootedGame.Panel<PanelMap>().Container["RegionDesc"].TextMeshProUGUI.text);
        WorldDataTests.WalkTo(map.mGameData.HomeMapID, map.mGameData.HomeExitRegionID);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The map screen's action of the name is clicked.</summary>
    internal static void Act(string name)
    {
        Engine.RunFrames(2);
        var actions = BootedGame.Panel<PanelMap>().ActionList;
        Assert.True(Engine.Click(Enumerable.Range(0, actions.Count).Select(actions.GetItem).First(t => t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == name).gameObject));
    }

    [Fact]
    public void TheMapOffersItsActionsAndATreasureMapDugOutWithABoughtShovelPaysItsGradesMoney()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var leader = CharacterModel.Instance.GetLeader();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        var actions = BootedGame.Panel<PanelMap>().ActionList;
        Assert.Equal(new[] { "跳", "爬", "演练", "挖掘", "演奏" }, Enumerable.Range(0, actions.Count).Select(actions.GetItem).Select(t => t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text));
        // 演练: the leader, picked, practises a skill that can grow
        int levels = leader.MartialSkills.Values.Sum(s => s.Lvl);
        Act("演练");
        BuildingTests.SelectCharacter(leader.ID);
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null, 1200));
        Assert.True(leader.MartialSkills.Values.Sum(s => s.Lvl) > levels);
        // a shovel and a treasure map from the island's shopkeeper, packed at home; used from the backpack's item menu, the map shows its place
        ShopTests.Buy(("tool-shovel", 1), ("treasure_map", 1));
        ItemTests.Pack("tool-shovel");
        ItemTests.Pack("treasure_map");
        Engine.ClearLog();
        var treasure = backpack.GetInventoryList((int)ItemType.Other).Select(ItemModel.Instance.GetItemDataByID).Single(i => i.InfoID == "treasure_map");
        Assert.True(treasure.TryGetCustomStringValue(ItemStringValueType.TreasureLocation, out var location));
        Assert.True(treasure.TryGetCustomStringValue(ItemStringValueType.TreasureRegion, out var region));
        Assert.Equal("initialmap0", location); // the one 郊外 map
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "BackpackBtn").gameObject));
        Engine.RunFrames(3);
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        NewGameDataTests.Use(detail, "treasure_map");
        var shown = BootedGame.Panel<PanelTreasureMap>();
        Assert.Equal(map.GetRegionInfo(location, region).GetName(), shown.RegionList.GetItem(0).Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(shown.MarkObj.activeSelf);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(shown, "CloseBtn").gameObject));
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        // on its place 挖掘 offers 照图挖宝, which pays the grade's money (more with luck)
        WorldDataTests.TravelTo(location, map.GetMapInfo(location).GetName().Substring(0, 1));
        WorldDataTests.Walk(location, region);
        int money = ItemModel.Instance.GetMoney();
        Act("挖掘");
        var dig = BootedGame.Panel<PanelDialog>().ButtonList.GetItem(0);
        Assert.Equal("照图挖宝", dig.GetComponentInChildren<TMPro.TMP_Text>().text);
        Assert.True(Engine.Click(dig.gameObject));
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null, 600));
        Assert.InRange(ItemModel.Instance.GetMoney(), money + 1000, money + 1200);
        Assert.Equal(0, backpack.GetItemAmount("treasure_map"));
        // the leader has his own 福缘 (each character rolls it), and a plain dig with the shovel finds, at 1 % a point, one of the dig table's items
        Assert.InRange(leader.GetCurrentValue(CharacterPropertyType.Lucky), 10, 50);
        int Dug() => ItemModel.Instance.mGameData.Default_Dig_ItemMap.Keys.Sum(id => backpack.GetItemAmount(id));
        int found = Dug();
        UnityEngine.Random.InitState(6); // the same draws whichever tests ran before (its first two are below 0.1, under any rolled 福缘)
        for (int i = 0; i < 3 && Dug() == found; i++)
        {
            Act("挖掘");
            Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null, 600));
        }
        Assert.True(Dug() > found);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome();
    }

    /// <summary>The map screen's exit towards the given place is clicked, and the party walks there as time runs.</summary>
    static void Walk(string location, string region)
    {
        var map = MapModel.Instance;
        Engine.RunFrames(30);
        var exit = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIRegionItem>().First(i => i.Direction != -1
            && map.GetCurRegionInfo().ExitInfoList.Any(e => e.Direction == i.Direction && e.LocationID == location && e.RegionID == region));
        Assert.True(Engine.Click(exit.gameObject));
        Assert.True(BuildingTests.RunTime(() => (map.mUserData.LocationID, map.mUserData.RegionID) == (location, region) && !map.IsMoving, 600));
    }

    /// <summary>
    /// The map overview lays out the regions of the map the party stands on, the party's region among them, and
    /// of other maps only the cells its exits lead to.
    /// </summary>
    internal static void OverviewShowsTheMapThePartyIsOn()
    {
        var map = MapModel.Instance;
        var items = BootedGame.Panel<PanelMapOverview>().GetComponentsInChildren<MapOverviewItem>();
        var regions = map.GetMapInfo(map.mUserData.LocationID).RegionDataDict.Values;
        Assert.Equal(regions.Count(r => r.IsShownOnMap), items.Count(i => i.MapID == map.mUserData.LocationID));
        Assert.All(items.Where(i => i.MapID != map.mUserData.LocationID), i =>
            Assert.Contains(regions.SelectMany(r => r.ExitInfoList), e => e.LocationID == i.MapID && e.RegionID == i.RegionInfo.ID));
        Assert.Contains(items, i => i.RegionInfo.ID == map.mUserData.RegionID);
    }

    [Fact]
    public void TheSchoolMapButtonShowsTheHomeMapOnTheSmallMap()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var main = BootedGame.Panel<PanelMain>();
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "SchoolMapBtn").gameObject));
        Engine.RunFrames(2);
        var small = BootedGame.Panel<PanelSmallMap>();
        Assert.NotNull(small);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        // every region of the school's map is drawn, and the player's position is marked
        var home = MapModel.Instance.GetMapInfo(MapModel.Instance.mGameData.HomeMapID);
        var drawn = small.GetComponentsInChildren<SmallMapUIItem>().Where(i => i.MapID == home.ID).Select(i => i.RegionID).ToList();
        Assert.Equal(home.RegionDataDict.Keys.OrderBy(k => k), drawn.Distinct().OrderBy(k => k));
        Assert.Contains(small.GetComponentsInChildren<SmallMapMark>(), m => m.Type == SmallMapMarkType.PlayerPosition);
        // the overview shows the locations in the school's map's place
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(small, "MapOverviewBtn").gameObject));
        Engine.RunFrames(2);
        Assert.DoesNotContain(small.GetComponentsInChildren<SmallMapUIItem>(), i => i.MapID == home.ID);
        UIManager.Instance.Close(small);
        Engine.RunFrames(2);
        Assert.Null(BootedGame.Panel<PanelSmallMap>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

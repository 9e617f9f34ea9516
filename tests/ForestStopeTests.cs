using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class ForestStopeTests
{
    readonly ITestOutputHelper output;
    public ForestStopeTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>The region is bought at the region shop of the island's officer, who sells the plots listed there, and the party rides home.</summary>
    static void BuyRegion(string regionID)
    {
        var regions = CommonRegionModel.Instance;
        if (regions.GetRegionData(regionID) != null)
            return;
        var officer = ShopTheatreTests.GoTo("bounty_officer");
        Assert.Equal(regions.GetRegionInfo(regionID).SellLocationId, officer.LocationID);
        WorldDataTests.InteractSpecial(officer, "region_shop");
        var shop = BootedGame.Panel<PanelRegionShop>();
        Engine.RunFrames(1);
        int row = regions.GetShopRegionList(officer.LocationID).Where(id => regions.GetRegionData(id) == null).ToList().IndexOf(regionID);
        Assert.True(Engine.Click(shop.Container["GoodItemList"].ItemList.GetItem(row).gameObject));
        Assert.StartsWith("确定花100两银子买下", BuildingTests.Prompts.Last().Content); // its price (was 花0两)
        BuildingTests.AnswerYes();
        Assert.NotNull(regions.GetRegionData(regionID));
        UIManager.Instance.Close(shop);
        WorldDataTests.RideHome();
    }

    /// <summary>A founder other than the leader.</summary>
    static int Disciple() => CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != CharacterModel.Instance.GetLeader().ID);

    /// <summary>The stope's or forest's screen (its row in the school overview) turns its own scheduling of workers on or off.</summary>
    static void AutoSchedule<T>(BuildingType type, bool on) where T : PanelBase
    {
        BuildingTests.OpenBuilding(BuildingModel.Instance.GetFinishedBuildingID((int)type));
        var panel = BootedGame.Panel<T>();
        Assert.NotNull(panel);
        SmithyTests.Tab(panel, panel is PanelStope ? "采矿" : "采集");
        var toggle = panel.GetComponentsInChildren<UnityEngine.UI.Toggle>(true).First(t => t.name == (on ? "AutoOnToggle" : "AutoOffToggle"));
        if (!toggle.isOn)
            Assert.True(Engine.Click(toggle.gameObject));
        UIManager.Instance.Close(panel);
    }

    /// <summary>Played in a new world of its own: the shared world's idle disciples, whose schedules end with woodcutting,
    /// have long cut the school's woodland bare (the year's turn grows back a tenth to a fifth of it).</summary>
    [Fact]
    public void ForestWorkerCutsWoodIntoTheVault() => EditorSaveTests.SecondStart.Play(typeof(ForestStopeTests), nameof(CutWood));

    static void CutWood()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var forest = ForestModel.Instance;
        // the new game's forest lodge lets the schedule send woodcutters (its screen's toggle), and a disciple's schedule
        // has only woodcutting on: he goes to the school's own woodland (宗门林地), which has its trees from the new game
        int chrID = Disciple();
        AutoSchedule<PanelForest>(BuildingType.Forest, true);
        SocialTests.ScheduleOnly(chrID, DispatchType.Cutdown);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int wood = vault.GetItemAmount("wood");
        // he heads out, searches, cuts a tree, and the full backpack brings the wood home
        Assert.True(BuildingTests.RunTime(() => forest.GetWorkData(chrID)?.AreaID == "area_home", 300));
        int trees = forest.GetAreaData("area_home").ObjMapList[0]["tree"];
        // the character list tells the work: 伐木 松树 (its woodcutting name and the tree) while he cuts
        var job = BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<UIChrItem>().First(r => r.ChrID == chrID).GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "DispatchText");
        Assert.True(BuildingTests.RunTime(() => job.text == "伐木 松树", 300));
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount("wood") > wood, 600));
        // every tree cut (his, and the other idle disciples') is a wood in the vault
        Assert.Equal(trees - (vault.GetItemAmount("wood") - wood), forest.GetAreaData("area_home").ObjMapList[0]["tree"]);
        // the forest region the player buys is one more woodland
        BuyRegion("forest1");
        Assert.True(forest.GetAreaData("area_forest").Unlock);
        trees = forest.GetAreaData("area_forest").ObjMapList[0]["tree"];
        // the forest screen's area rows, hovered, describe the woodland
        BuildingTests.OpenBuilding(BuildingModel.Instance.GetFinishedBuildingID((int)BuildingType.Forest));
        var screen = BootedGame.Panel<PanelForest>();
        SmithyTests.Tab(screen, "介绍"); // the summary tab shows no area list; it stands in the 区域 tab
        Assert.DoesNotContain(screen.GetComponentsInChildren<ToolTip>(), t => t.name == "Tooltip");
        SmithyTests.Tab(screen, "区域");
        foreach (var (areaID, desc) in new[] { ("area_home", "门派自家的一片林地。"), ("area_forest", "轩辕岛后山的松林，可伐木取材。") })
        {
            var tip = screen.GetComponentsInChildren<ToolTip>().First(t => t.name == "Tooltip" && t.transform.parent.GetComponentsInChildren<TMPro.TextMeshProUGUI>()
                .Any(x => x.name == "Name" && x.text.StartsWith(forest.GetForestAreaInfo(areaID).GetName())));
            tip.OnPointerEnter(new PointerEventData(EventSystem.current));
            Engine.RunFrames(2);
            Assert.Equal(desc, BootedGame.Panel<PanelForestAreaDetail>().Container["DescText"].TextMeshProUGUI.text);
            tip.OnPointerExit(new PointerEventData(EventSystem.current));
        }
        SmithyTests.Tab(screen, "采集");
        // its food -/+ set how much food a sent worker takes along, up to the forest's food capacity (was 0/0, unmoved)
        Assert.True(Engine.Click(screen.Container["AutoFoodDownBtn"].transform.gameObject));
        Assert.Equal("4/5", screen.Container["AutoFoodText"].TextMeshProUGUI.text);
        Assert.True(Engine.Click(screen.Container["AutoFoodUPBtn"].transform.gameObject));
        UIManager.Instance.Close(screen);
        // when the school's woodland has no tree left for him, he goes on to the bought one, whose trees become wood too
        Assert.True(BuildingTests.RunTime(() => forest.GetWorkData(chrID)?.AreaID == "area_forest", 600));
        wood = vault.GetItemAmount("wood");
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount("wood") > wood, 600));
        Assert.True(forest.GetAreaData("area_forest").ObjMapList[0]["tree"] < trees);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The stope screen's toggle that lets the schedule send miners to dig the found ore.</summary>
    static void MineOre(bool on)
    {
        BuildingTests.OpenBuilding(BuildingModel.Instance.GetFinishedBuildingID((int)BuildingType.Stope));
        var panel = BootedGame.Panel<PanelStope>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no mining settings; they stand in the 采矿 tab
        Assert.False(panel.GetComponentsInChildren<ItemList>(true).First(l => l.name == "AutoOreOperationList").gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "采矿");
        var ops = panel.GetComponentsInChildren<ItemList>(true).First(l => l.name == "AutoOreOperationList");
        var toggle = ops.GetItem(Array.IndexOf(StopeModel.Instance.mGameData.OperationList, "iron_ore")).GetComponent<UnityEngine.UI.Toggle>();
        if (toggle.isOn != on)
            Assert.True(Engine.Click(toggle.gameObject));
        Assert.Equal(on, toggle.isOn);
        UIManager.Instance.Close(panel);
    }

    [Fact]
    public void StopeWorkersProspectThenMineOre()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var stope = StopeModel.Instance;
        BuyRegion("mine1");
        var area = stope.GetAreaData("area_mine");
        var ore = area.ProductMap["iron_ore"];
        int reserve = ore.Reserve;
        CraftTests.Room(BuildingType.Stope, "2"); // the stope's pithead sends the miners
        AutoSchedule<PanelStope>(BuildingType.Stope, true);
        MineOre(false);
        // a disciple whose schedule has only mining prospects: reserve turns into stock that can be mined
        int chrID = Disciple();
        SocialTests.ScheduleOnly(chrID, DispatchType.Mine);
        // mining wants a pickaxe: a miner without one works slower (缺少工具, work efficiency -50)
        var miners = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID);
        bool Holds(Character c) => c.TryGetEquipItem((int)EquipmentPosition.Tool, out var tool) && tool.InfoID == "pickaxe";
        var miner = CharacterModel.Instance.GetChrByID(chrID);
        if (!Holds(miner))
            Assert.True(BuildingTests.RunTime(() => miner.HasModifier("lack_tool"), 300, 0.1f));
        Assert.True(BuildingTests.RunTime(() => ore.Stock > 0 && area.WorkerMap.TryGetValue(chrID, out var job) && job == StopeModel.ProspectID, 600, 0.1f));
        Assert.True(ore.Reserve < reserve);
        // the finds are written in the stope's own record
        var pithead = BuildingModel.Instance.GetBuildingDataByID(BuildingModel.Instance.GetFinishedBuildingID((int)BuildingType.Stope));
        Assert.Contains(pithead.RecordList, r => r.Contains(ItemModel.Instance.GetTempData("iron_ore", 1).GetName()));
        // with the ore's mining let on, the schedule sets the miners to dig the found ore, which is carried into the vault
        // (the few found are dug out at once); a pickaxe bought for the vault is taken up by a miner at his digging
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        if (!miners.Any(Holds) && vault.GetItemAmount("pickaxe") == 0)
            ShopTests.Buy(("pickaxe", 1)); // from the island's shopkeeper
        int iron = vault.GetItemAmount("iron_ore"), stock = ore.Stock;
        MineOre(true);
        Assert.True(BuildingTests.RunTime(() => ore.Stock == 0, 600, 0.1f));
        Assert.Equal(iron + stock, vault.GetItemAmount("iron_ore"));
        Assert.Contains(miners, c => Holds(c) && !c.HasModifier("lack_tool"));
        // when the found ore is all dug out the miners go back to prospecting
        Assert.Equal(StopeModel.ProspectID, area.WorkerMap[chrID]);
        // the stope screen stops sending miners; the disciple's schedule has all its jobs again
        AutoSchedule<PanelStope>(BuildingType.Stope, false);
        SocialTests.ScheduleAll(chrID);
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class ForestStopeTests
{
    readonly ITestOutputHelper output;
    public ForestStopeTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    [Fact]
    public void ForestWorkerCutsWoodIntoTheVault()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var forest = ForestModel.Instance;
        // buying the forest region opens its area to the school's woodcutters
        if (ItemModel.Instance.GetMoney() <= 0) ItemModel.Instance.AddMoney(10);
        if (!forest.IsAreaDataExsist("area_forest")) Assert.True(CommonRegionModel.Instance.BuyRegion("forest1"));
        Assert.True(forest.GetAreaData("area_forest").Unlock);
        int wood = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("wood");
        var chr = CharacterModel.Instance.GetLeader();
        Assert.True(forest.ScheduleChr(forest.GetForestBuildingID(), chr.ID, "area_forest", (int)DispatchType.Cutdown));
        // head out, search, cut a tree: the full backpack brings the wood home
        bool home = BuildingTests.RunTime(() => forest.GetWorkData(chr.ID) == null, 600);
        Dump();
        Assert.True(home);
        Assert.Equal(wood + 1, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("wood"));
        Assert.Equal(9, forest.GetAreaData("area_forest").ObjMapList[0]["tree"]);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void StopeWorkersProspectThenMineOre()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var stope = StopeModel.Instance;
        if (ItemModel.Instance.GetMoney() <= 0) ItemModel.Instance.AddMoney(10);
        if (!stope.IsAreaDataExsist("area_mine")) Assert.True(CommonRegionModel.Instance.BuyRegion("mine1"));
        var ore = stope.GetAreaData("area_mine").ProductMap["iron_ore"];
        int reserve = ore.Reserve;
        var chr = CharacterModel.Instance.GetLeader();
        int building = stope.GetStopeData().ID;
        // prospecting turns reserve into stock that can be mined
        Assert.True(stope.ScheduleChr(building, chr.ID, "area_mine", StopeModel.ProspectID));
        Assert.True(BuildingTests.RunTime(() => ore.Stock > 0, 600));
        Assert.True(ore.Reserve < reserve);
        // mining the found ore carries it into the vault
        int iron = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("iron_ore");
        stope.UnScheduleChr(chr.ID);
        Assert.True(stope.ScheduleChr(building, chr.ID, "area_mine", "iron_ore"));
        int stock = ore.Stock;
        var area = stope.GetAreaData("area_mine");
        // when the found ore is all dug out the miner goes back to prospecting
        Assert.True(BuildingTests.RunTime(() => area.WorkerMap[chr.ID] == StopeModel.ProspectID, 600));
        Assert.Equal(0, ore.Stock);
        Assert.Equal(iron + stock, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("iron_ore"));
        stope.UnScheduleChr(chr.ID);
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

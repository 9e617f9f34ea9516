using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class StableTests
{
    readonly ITestOutputHelper output;
    public StableTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>A founder other than the leader (the pickers take one at work too: the trip or the escort replaces its work).</summary>
    static Character Disciple()
    {
        var leader = CharacterModel.Instance.GetLeader();
        return CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != leader.ID));
    }

    static void ClosePrompt()
    {
        var prompt = BootedGame.Panel<PanelPrompt>();
        if (prompt != null) UIManager.Instance.Close(prompt);
    }

    [Fact]
    public void StableSendsADiscipleTravellingWhoComesBackWithATale()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var building = CraftTests.Room(BuildingType.Stable, "24");
        var regions = CommonRegionModel.Instance;
        if (regions.GetRegionData("stable1") == null)
        {
            // the officer at the island's hall sells the stable region, which brings its travel area
            WorldDataTests.TravelTo("xuanyuandao", "轩");
            var officer = MapEntityModel.Instance.GetEntityData("bounty_officer");
            WorldDataTests.WalkTo(officer);
            WorldDataTests.InteractSpecial(officer, "region_shop");
            var shop = BootedGame.Panel<PanelRegionShop>();
            Engine.RunFrames(1);
            Assert.True(Engine.Click(shop.Container["GoodItemList"].ItemList.GetItem(0).gameObject));
            BuildingTests.AnswerYes();
            UIManager.Instance.Close(shop);
            var map = MapModel.Instance;
            WorldDataTests.WalkTo(map.mGameData.HomeMapID, map.GetMapInfo(map.mGameData.HomeMapID).StartRegionID);
        }
        Engine.ClearLog();
        var stable = StableModel.Instance;
        var chr = Disciple();
        int salve = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve");
        // the stable's screen: its travel button, the disciple picked and the prepared area confirmed
        BuildingTests.OpenBuilding(building.ID);
        var panel = BootedGame.Panel<PanelStable>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no travel button; it stands in the 历练 tab
        Assert.False(NewGameSetup.ButtonNamed(panel, "ScheduleBtn").gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "历练");
        if (stable.GetChrCount() >= stable.mUserData.ManPower)
        {
            // a hand is hired first
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AddManPowerBtn").gameObject));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelEditAmount>(), "ConfirmBtn").gameObject));
        }
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 20); // a give: no seller sells dishes; the kitchen cooks them in its own test (CraftTests)
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "ScheduleBtn").gameObject));
        BuildingTests.SelectCharacter(chr.ID);
        // the prepare screen packs the vault's dishes for the road, five, the stable's food capacity (it packed 米饭×0)
        var prepare = BootedGame.Panel<PanelStablePrepare>();
        var packed = Enumerable.Range(0, prepare.FoodItemList.Count).Select(i => prepare.FoodItemList.GetItem(i).GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();
        Assert.All(packed, t => Assert.StartsWith("米饭×", t));
        Assert.Equal(5, packed.Sum(t => int.Parse(t.Substring(3))));
        int dishes = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("rice_dish");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "ConfirmBtn").gameObject));
        Assert.Equal(dishes - 5, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("rice_dish")); // taken along
        UIManager.Instance.CloseUnique(PanelEnum.Stable);
        Assert.Equal(DispatchType.StableTravel, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.Equal("area_stable", stable.GetWorkData(chr.ID).AreaID);
        // the character list's row names where the disciple is heading
        Engine.RunFrames(2);
        var row = BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<UIChrItem>().First(r => r.ChrID == chr.ID);
        string area = MapModel.Instance.GetMapInfo(stable.GetAreaInfo("area_stable").MapID).GetName();
        Assert.Equal("前往" + area, row.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "DispatchText").text);
        // the way there, one event on the road, whose result puts a salve in the backpack, and home again with it full
        Assert.True(BuildingTests.RunTime(() => stable.GetWorkData(chr.ID) == null, 600));
        ClosePrompt();
        Dump();
        Assert.NotEqual(DispatchType.StableTravel, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("行商") && r.Text.Contains(chr.GetName()) && r.Text.Contains("获得药膏×1"));
        Assert.Equal(salve + 1, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve")); // the backpack's good goes to the vault
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void EscortAgencyOrderIsCarriedOutForMoneyAndPrestige()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var agency = BuildingModel.Instance.GetFinishedBuilding((int)BuildingType.EscortAgency) ?? BuildingTests.Build((int)BuildingType.EscortAgency, "15");
        var escort = EscortAgencyModel.Instance;
        var data = escort.GetEscortAgencyData(agency.ID);
        Assert.True(BuildingTests.RunTime(() => data.SelectableOrderMap.Count > 0, 1200)); // the agency posts orders when built and each week
        // a hungry disciple takes no order: dishes in the vault, which the hungry eat as time passes
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 20); // a day's meals: sleepers eat when they wake
        int fed = CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.HungerLackThreshold);
        Assert.True(BuildingTests.RunTime(() => CharacterModel.Instance.GetPlayerChrIDList().All(id => CharacterModel.Instance.GetChrByID(id).GetCurrentValue(CharacterPropertyType.Hunger) >= fed), 300));
        Engine.ClearLog();
        var order = data.SelectableOrderMap.Values.First();
        int money = ItemModel.Instance.GetMoney(), prestige = SchoolModel.Instance.GetPrestige(), manPower = data.FreeManPower;
        var chr = Disciple();
        // the agency screen: on its escort tab the order's dispatch button, a disciple picked, who leaves with its men
        BuildingTests.OpenBuilding(agency.ID); // its row in the school overview
        var panel = BootedGame.Panel<PanelEscortAgency>();
        Assert.NotNull(panel);
        Assert.Equal(data.TotalManPower + "两", panel.MaintenanceCostText.text); // a day's upkeep, a silver a man (it read 0两)
        var tab = panel.GetComponentsInChildren<UnityEngine.UI.Toggle>(true).First(t => t.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Any(x => x.text == "走镖"));
        Assert.True(Engine.Click(tab.gameObject));
        Engine.RunFrames(1);
        var row = Enumerable.Range(0, panel.OrderItemList.Count).Select(panel.OrderItemList.GetItem).First(r => r.Find("DispatchBtn").gameObject.activeSelf);
        Assert.Contains("路程1日", row.Find("Desc").GetComponent<TMPro.TextMeshProUGUI>().text); // a day's road (it read 路程0日)
        Assert.True(Engine.Click(row.Find("DispatchBtn").gameObject));
        BuildingTests.SelectCharacter(chr.ID);
        int setOut = TimeModel.Instance.TotalMinutes;
        UIManager.Instance.CloseUnique(PanelEnum.EscortAgency);
        Assert.Equal(DispatchType.Escort, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.Equal(manPower - order.ManPower, data.FreeManPower);
        Assert.NotEqual("home", MapEntityModel.Instance.GetEntityByChrID(chr.ID).LocationID); // gone from home while on the road (stayed at home)
        // the money held the frame before the delivery (the school's own trade goes on meanwhile)
        int before = money;
        Assert.True(BuildingTests.RunTime(() => data.StartedOrderMap.Count == 0 || (before = ItemModel.Instance.GetMoney()) < 0, 600));
        ClosePrompt();
        Dump();
        // delivered: the cargo's reward share and a silver a cell of the way (it paid nothing for the way), and the order's prestige;
        // men and disciple come back
        Assert.Equal(before + (int)(order.Value * 0.1f) + order.ObjectDistance, ItemModel.Instance.GetMoney());
        Assert.InRange(TimeModel.Instance.TotalMinutes - setOut, 1440, 1460); // the cargo was a day on the road (it arrived 10 minutes after setting out)
        Assert.Equal(prestige + 5, SchoolModel.Instance.GetPrestige());
        Assert.Equal(manPower, data.FreeManPower);
        Assert.NotEqual(DispatchType.Escort, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.Equal("home", MapEntityModel.Instance.GetEntityByChrID(chr.ID).LocationID); // back home
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

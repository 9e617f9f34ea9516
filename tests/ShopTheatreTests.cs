using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ShopTheatreTests
{
    public ShopTheatreTests(BootedGame game) { }

    static Transform[] Rows(ItemList list) => Enumerable.Range(0, list.Count).Select(list.GetItem).Where(t => t.gameObject.activeSelf).ToArray();

    /// <summary>The world's own character of the given map entity, reached as a player does: the cart driver's ride to its map and a walk to its region
    /// (after it by the cart again when it travels on to another city meanwhile).</summary>
    internal static MapEntityData GoTo(string entityID)
    {
        var entity = MapEntityModel.Instance.GetEntityData(entityID);
        var map = MapModel.Instance;
        for (int i = 0; i < 3 && !map.IsPlayerPosition(entity.LocationID, entity.RegionID); i++)
        {
            WorldDataTests.TravelTo(entity.LocationID, map.GetMapInfo(entity.LocationID).GetName().Substring(0, 1));
            for (int j = 0; j < 10 && map.mUserData.LocationID == entity.LocationID && !map.IsPlayerPosition(entity.LocationID, entity.RegionID); j++)
                WorldDataTests.Walk(entity.LocationID, entity.RegionID);
        }
        Assert.True(map.IsPlayerPosition(entity.LocationID, entity.RegionID), entity.LocationID + "/" + entity.RegionID);
        return entity;
    }

    /// <summary>A region is bought at its region shop (the special interaction its seller offers on the map it is sold on), the party rides home, and the region's building is returned.</summary>
    internal static BuildingData BuyRegion(string regionID)
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var regions = CommonRegionModel.Instance;
        var info = regions.GetRegionInfo(regionID);
        if (regions.GetRegionData(regionID) == null)
        {
            // the officer in the island's hall sells the plots listed for sale there
            var officer = GoTo("bounty_officer");
            Assert.Equal(info.SellLocationId, officer.LocationID);
            int money = ItemModel.Instance.GetMoney();
            WorldDataTests.InteractSpecial(officer, "region_shop");
            var shop = BootedGame.Panel<PanelRegionShop>();
            Assert.NotNull(shop);
            Assert.Equal(money + "两", shop.Container["MoneyText"].TextMeshProUGUI.text); // the purse reads as it does after a purchase
            var list = shop.Container["GoodItemList"].ItemList;
            int row = regions.GetShopRegionList(officer.LocationID).Where(id => regions.GetRegionData(id) == null).ToList().IndexOf(regionID);
            int rows = Rows(list).Length;
            Assert.True(Engine.Click(Rows(list)[row].gameObject));
            BuildingTests.AnswerYes();
            Assert.Equal(money - info.Price, ItemModel.Instance.GetMoney());
            Assert.Equal(money - info.Price + "两", shop.Container["MoneyText"].TextMeshProUGUI.text);
            Assert.Equal(rows - 1, Rows(list).Length); // the bought region leaves the list
            UIManager.Instance.Close(shop);
            WorldDataTests.RideHome();
        }
        var building = BuildingModel.Instance.GetBuildingDataByID(regions.GetRegionData(regionID).BuildingID);
        Assert.Equal((int)CityBuildStatus.Finished, building.BuildStatus);
        Assert.Equal(building, BuildingModel.Instance.GetBuildingByRegionID(info.MapID, info.RegionID));
        return building;
    }

    /// <summary>On the open shop screen, a shop with no type yet gets the first one from the type button's list.</summary>
    static void SetFirstType(PanelSchoolShop panel, SchoolShopData data)
    {
        if (data.Type >= 0)
            return;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "SetTypeBtn").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelChangeShopType>().mItemList.GetItem(0).gameObject));
        Assert.Equal(0, data.Type);
    }

    /// <summary>On the open shop screen, the goods screen takes all the vault's goods of the shop's type onto the shelf.</summary>
    static void StockAll(PanelSchoolShop panel)
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "SetGoodsBtn").gameObject));
        var goods = BootedGame.Panel<PanelGoodsSetting>();
        Assert.NotNull(goods);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(goods, "AddAllGoodsBtn").gameObject));
        UIManager.Instance.Close(goods);
    }

    [Fact]
    public void ABoughtShopRegionRunsASchoolShopThatSellsItsGoodsOverTime()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var building = BuyRegion("shop1");
        var model = SchoolShopModel.Instance;
        var data = model.GetShopData(building.ID);
        Assert.Equal("shop1", data.CommonRegionID);
        // the building opens its shop screen; a type is set and a keeper sent
        BuildingTests.OpenBuilding(building.ID);
        var panel = BootedGame.Panel<PanelSchoolShop>();
        Assert.NotNull(panel);
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no keeper's button; it stands in the 店铺 tab
        Assert.False(panel.DispatchBtn.gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "店铺");
        SetFirstType(panel, data);
        if (data.ChrID < 0)
        {
            int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
            Assert.True(Engine.Click(panel.DispatchBtn.gameObject));
            BuildingTests.SelectCharacter(chrID);
            Assert.Equal(chrID, data.ChrID);
        }
        // the goods screen takes the vault's dishes (the type's goods) onto the shelf
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 20); // a give: no seller sells dishes; the kitchen cooks them in its own test (CraftTests)
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int dishes = vault.GetItemAmount("rice_dish");
        StockAll(panel);
        Assert.Equal(0, vault.GetItemAmount("rice_dish"));
        int onShelf() => data.GoodsList.Sum(id => ItemModel.Instance.GetItemDataByID(id).Amount);
        Assert.Equal(dishes, onShelf());
        // time passes: passers-by buy dishes and the shop earns
        int money = ItemModel.Instance.GetMoney();
        Assert.True(BuildingTests.RunTime(() => data.IncomeToday > 0, 2000));
        Assert.True(onShelf() < dishes);
        Assert.True(ItemModel.Instance.GetMoney() > money);
        // as a 药铺 it serves the region's passers-by too, several a quarter: five salves go in fewer than five sales
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "ChangeTypeBtn").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelChangeShopType>().mItemList.GetItem(2).gameObject)); // the dishes go back to the vault
        int salves = vault.GetItemAmount("salve");
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "salve", 5); // a give, as the debug menu's 添加物品 would: the shopkeeper's shelf is shared by later tests
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "SetGoodsBtn").gameObject));
        var goods = BootedGame.Panel<PanelGoodsSetting>();
        ShopTests.Pick(goods.InventoryItemList, "salve", 5);
        UIManager.Instance.Close(goods);
        Assert.Equal((5, salves), (onShelf(), vault.GetItemAmount("salve")));
        var records = panel.Container["RecordItemList"].ItemList;
        int shown = records.Count;
        UnityEngine.Random.InitState(1);
        Assert.True(BuildingTests.RunTime(() => onShelf() == 0, 2000));
        Assert.InRange(Enumerable.Range(shown, records.Count - shown).Count(i => records.GetItem(i).GetComponent<TMPro.TextMeshProUGUI>().text.Contains("药膏")), 1, 4);
        // the keeper is recalled: the shop stops selling (later tests see no income from it)
        Assert.True(Engine.Click(panel.RecallBtn.gameObject));
        Assert.Equal(-1, data.ChrID);
        Assert.False(panel.InfoTexts[0].gameObject.activeInHierarchy); // nor his name (was left showing)
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ABoughtTheatreRegionHiresHandsAndTakesTicketsAndSellsItsGoods()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var building = BuyRegion("theatre1");
        var data = SchoolTheatreModel.Instance.GetTheatreData(building.ID);
        Assert.Equal("theatre1", data.CommonRegionID);
        BuildingTests.OpenBuilding(building.ID);
        var panel = BootedGame.Panel<PanelSchoolTheatre>();
        Assert.NotNull(panel);
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no manager's button; it stands in the 店铺 tab
        Assert.False(panel.DispatchProcuressBtn.gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "店铺");
        // a manager is sent and a hand hired
        if (CharacterModel.Instance.GetChrByID(data.ProcuressChrID) == null)
        {
            int chrID = CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != CharacterModel.Instance.GetLeader().ID);
            Assert.True(Engine.Click(panel.DispatchProcuressBtn.gameObject));
            BuildingTests.SelectCharacter(chrID);
            Assert.Equal(chrID, data.ProcuressChrID);
        }
        int hands = data.TotalManPower;
        int money = ItemModel.Instance.GetMoney();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AddManPowerBtn").gameObject));
        var amount = BootedGame.Panel<PanelEditAmount>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.Equal(hands + 1, data.TotalManPower);
        Assert.Equal(money - SchoolTheatreModel.Instance.mGameData.ManPowerPrice, ItemModel.Instance.GetMoney());
        // its goods screen takes the vault's wine (the theatre's goods sub type) onto the shelf
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_wine", 20); // a give: no seller sells wine; the wine workshop brews it in its own test (CraftTests)
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int wine = vault.GetItemAmount("rice_wine");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "SetGoodsBtn").gameObject));
        var goods = BootedGame.Panel<PanelGoodsSetting>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(goods, "AddAllGoodsBtn").gameObject));
        Assert.Equal(0, vault.GetItemAmount("rice_wine"));
        int onShelf() => data.GoodsList.Sum(id => ItemModel.Instance.GetItemDataByID(id).Amount);
        Assert.Equal(wine, onShelf());
        UIManager.Instance.Close(goods);
        // time passes: visitors pay their tickets and buy wine
        money = ItemModel.Instance.GetMoney();
        Assert.True(BuildingTests.RunTime(() => onShelf() < wine, 2000));
        Assert.True(data.VisitorToday > 0 || data.VisitorYesterday > 0);
        Assert.True(ItemModel.Instance.GetMoney() > money);
        // the record of a visit tells its visitors and takings, which the screen's income of the day adds
        var records = panel.Container["RecordItemList"].ItemList;
        string Last() => records.GetItem(records.Count - 1).GetComponent<TMPro.TextMeshProUGUI>().text;
        string date = TimeModel.Instance.GetShortChineseDate();
        int income = int.Parse(panel.InfoTexts[11].text), count = records.Count;
        Assert.True(BuildingTests.RunTime(() => records.Count > count && Last().Contains("看客"), 200));
        var visit = System.Text.RegularExpressions.Regex.Match(Last(), @"^(.+?)，来了\d+位看客，(?:售出.+)?得银(\d+)两。$");
        Assert.True(visit.Success, Last());
        Assert.Equal((visit.Groups[1].Value == date ? income : 0) + int.Parse(visit.Groups[2].Value), int.Parse(panel.InfoTexts[11].text));
        // the manager is recalled and the hands let go: no more visits or wages (later tests see no money from it)
        Assert.True(Engine.Click(panel.RecallProcuressBtn.gameObject));
        Assert.Equal(-1, data.ProcuressChrID);
        Assert.False(panel.InfoTexts[0].gameObject.activeInHierarchy); // nor the manager's name (was left showing)
        Assert.True(Engine.Click(panel.DispatchCourtesanBtn.gameObject)); // so with a lead performer sent and recalled
        BuildingTests.SelectCharacter(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != CharacterModel.Instance.GetLeader().ID));
        Assert.True(Engine.Click(panel.RecallCourtesanBtn.gameObject));
        Assert.False(panel.InfoTexts[1].gameObject.activeInHierarchy, panel.InfoTexts[1].text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "RemoveManPowerBtn").gameObject));
        amount = BootedGame.Panel<PanelEditAmount>();
        amount.InputField.text = data.TotalManPower.ToString();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.Equal(0, data.TotalManPower);
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheLeaderPlaysACollectedScoreOnTheQinFromTheMapsActions()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var items = ItemModel.Instance;
        var vault = items.Inventory[InventoryType.Vault];
        Engine.ClearLog();
        // the score and the qin are bought from the island's shopkeeper
        WorldDataTests.GoHome();
        bool collected = MusicModel.Instance.IsMusicCollected("score_guqin");
        if (!collected)
            ShopTests.Buy(("score_guqin", 1));
        if (vault.GetItemAmount("guqin") == 0)
            ShopTests.Buy(("guqin", 1));
        // the score is collected from its item menu; the qin lies in the vault
        if (!collected)
        {
            var detail = SchoolLifeTests.Detail(CharacterModel.Instance.GetLeader().ID, 5);
            NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "score_guqin").Find("button").gameObject);
            NewGameDataTests.ClickMenuEntry("1037"); // Collect
            UIManager.Instance.Close(detail);
            Assert.True(MusicModel.Instance.IsMusicCollected("score_guqin"));
            Assert.Equal(0, vault.GetItemAmount("score_guqin"));
        }
        // the leader's 音律 is set to 100 by the debug menu: play can't reach it in a test's span (a founder's share of a
        // school knowledge is at most 3 × 25 = 75, and no music book or teacher ships)
        var leader = CharacterModel.Instance.GetLeader();
        if (leader.GetKnowledgeLevel("music") < 100)
        {
            AudioDebugTests.Run("设置知识等级");
            BuildingTests.SelectCharacter(leader.ID);
            var knowledge = BootedGame.Panel<PanelSelectKnowledge>();
            Engine.RunFrames(2);
            Assert.True(Engine.Click(EditorScreenTests.RowOf(knowledge, "音律").Find("Toggle").gameObject));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(knowledge, "OKBtn").gameObject));
            AudioDebugTests.EnterAmount(100);
        }
        // a member of the school in the party's region listens (the party walks to one at home when none is by): his
        // mood as his detail shows it
        Character Listener() => MapModel.Instance.GetCurRegionInfo().EntityIDList.Select(MapEntityModel.Instance.GetEntityData)
            .Where(e => e?.GetEntityType() == MapEntityType.Character).Select(e => e.GetTarget<Character>()).FirstOrDefault(c => c.IsJoinedSchool() && c.ID != leader.ID);
        if (Listener() == null)
            WorldDataTests.WalkTo(CharacterModel.Instance.GetPlayerChrIDList().Where(id => id != leader.ID).Select(MapEntityModel.Instance.GetEntityByChrID)
                .First(e => e.LocationID == MapModel.Instance.mGameData.HomeMapID));
        var listener = Listener();
        int ShownMood()
        {
            var detail = SchoolLifeTests.Detail(listener.ID, 0);
            string shown = detail.GetComponentsInChildren<UIPropertyItem>(true).First(r => r.ChrProperty == CharacterPropertyType.Mood).Text.text;
            UIManager.Instance.Close(detail);
            Engine.RunFrames(1);
            return int.Parse(shown);
        }
        int mood = ShownMood();
        // the map's Play action asks who plays, then the music screen picks instrument and score
        int stamina = leader.GetCurrentValue(CharacterPropertyType.Stamina); // playing takes 5000 stamina
        MapTests.Act(LocalizationManager.Instance.GetText(MapModel.Instance.GetMapAction((int)MapActionType.Play).NameID));
        BuildingTests.SelectCharacter(leader.ID);
        var play = BootedGame.Panel<PanelPlayMusic>();
        Assert.NotNull(play);
        Assert.Equal("瑶琴", play.InstrumentName.text);
        Assert.False(play.InstrumentListRoot.activeSelf || play.ScoreListRoot.activeSelf); // neither list shows till its button opens it
        // its instrument list opens on its button and closes once one is picked
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(play, "InstrumentBtn").gameObject));
        Engine.RunFrames(1);
        Assert.True(Engine.Click(play.InstrumentList.GetItem(0).gameObject));
        Assert.False(play.InstrumentList.GetItem(0).gameObject.activeInHierarchy);
        // the player's row shows the stamina in thousands
        var row = Enumerable.Range(0, play.ChrList.Count).Select(play.ChrList.GetItem).First(t => t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == leader.GetName());
        Assert.Equal((stamina / 1000).ToString(), row.Find("Stamina").GetComponent<TMPro.TextMeshProUGUI>().text);
        // 音律 100 plays at level 1 (100 / 100, the qin adds none): the score's first figure
        Assert.Equal("听者心情提升1。", play.ScoreEffect.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(play, "ConfirmBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelPlayMusic>());
        Assert.Equal(stamina - 5000, leader.GetCurrentValue(CharacterPropertyType.Stamina));
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null, 600));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        // the good tune lifts the listener's mood by the figure
        Assert.Equal(mood + 1, ShownMood());
    }

    [Fact]
    public void TheOfficersPointStoreTradesMeritForASword()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var store = PointStoreModel.Instance;
        var bounty = BountyModel.Instance;
        int points = store.GetAccumulatePoint("merit");
        // merit is earned on a bounty: the posted target struck down, the reward claimed from the officer
        Assert.True(BuildingTests.RunTime(() => bounty.mUserData.BountyDataMap.Count > 0, 200));
        QuestTests.StrikeDown(MapEntityModel.Instance.GetEntityData(bounty.mUserData.BountyDataMap.Values.First().TargetEntityID));
        WorldDataTests.GoHome();
        var officer = GoTo("bounty_officer");
        WorldDataTests.Interact(officer, GeneralInteractionType.Talk);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Equal(points += 10, store.GetAccumulatePoint("merit"));
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int swords = backpack.GetItemAmount("tiejian");
        Engine.ClearLog();
        WorldDataTests.Interact(officer, GeneralInteractionType.PointShop);
        var shop = BootedGame.Panel<PanelPointShop>();
        Assert.NotNull(shop);
        Assert.Equal(points.ToString(), shop.PointValueText.text);
        Assert.True(Engine.Click(Rows(shop.GoodsItemList).Single().gameObject));
        var amount = BootedGame.Panel<PanelEditAmount>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.Equal(points - 10, store.GetAccumulatePoint("merit"));
        Assert.Equal((points - 10).ToString(), shop.PointValueText.text);
        Assert.Equal(swords + 1, backpack.GetItemAmount("tiejian"));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(shop, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelPointShop>());
        // the sword is given to the island's host, who takes it up if his hand is free; then from the shopkeeper a pickaxe,
        // which he takes up at once (his tool slot is free), as the record tells, and a dearer sword, which he keeps in
        // his bag and takes up when he next sorts his gear (swords are his sword art's weapon)
        ItemData Item(string infoID) => ItemModel.Instance.GetItemDataByID(backpack.GetInventoryList((int)ItemType.Equipment).Last(id => ItemModel.Instance.GetItemDataByID(id).InfoID == infoID));
        var host = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.Single(e => e.InfoID == "xuanyuan_host");
        var chr = CharacterModel.Instance.GetChrByID(host.TargetID);
        GoTo(host.ID); // he travels between the cities
        WorldDataTests.Give(host, Item("tiejian"));
        ShopTests.BuyOnTheIsland(("pickaxe", 1), ("steel_blade", 1));
        var pickaxe = Item("pickaxe");
        var sword = Item("steel_blade");
        GoTo(host.ID);
        WorldDataTests.Give(host, pickaxe);
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Tool, out var held) && held.ID == pickaxe.ID);
        Assert.Contains(CharacterInteractionTests.Records(), r => r == chr.GetName() + "装备上了" + pickaxe.GetFullName() + "。");
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out var old));
        WorldDataTests.Give(host, sword);
        Assert.Equal(old.ID, chr.EquipMap[(int)EquipmentPosition.Weapon]);
        Assert.True(BuildingTests.RunTime(() => chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out held) && held.ID == sword.ID, 600));
        WorldDataTests.RideHome();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheAppreciationCommandRollsTheCreditsWhichCloseOnlyAtTheirEnd()
    {
        NewGameSetup.EnsureGameLoaded();
        Engine.ClearLog();
        var context = ContextModel.Instance.GetContext();
        TriggerFunction.Execute("OpenAppreciate", context); // a trigger's execute-function command
        ContextModel.Instance.Recycle(context);
        var panel = BootedGame.Panel<PanelAppreciate>();
        Assert.NotNull(panel);
        var bg = panel.Container["bg"].transform.gameObject;
        Assert.True(Engine.Click(bg));
        Engine.RunFrames(1);
        Assert.True(panel.isOpen); // still rolling
        var content = panel.Container["Content"].rectTransform;
        Assert.True(Engine.RunUntil(() => content.anchoredPosition.y >= 0, 5000));
        Engine.RunFrames(1);
        Assert.True(Engine.Click(bg));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelAppreciate>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AtTheDayChangeTheTheatrePaysItsHandsAndTodaysIncomeBecomesYesterdays()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var theatre = SchoolTheatreModel.Instance.GetTheatreData(BuyRegion("theatre1").ID);
        var shop = SchoolShopModel.Instance.GetShopData(BuyRegion("shop1").ID);
        Engine.ClearLog();
        theatre.TotalManPower = 2; // two hands on the pay roll (hired with the screen's button above)
        theatre.IncomeToday = 7;
        shop.IncomeToday = 5;
        Assert.True(BuildingTests.RunTime(() => theatre.IncomeYesterday == 7, 20000));
        Assert.Equal((0, 5, 0), (theatre.IncomeToday, shop.IncomeYesterday, shop.IncomeToday));
        Assert.Equal(2 * SchoolTheatreModel.Instance.mGameData.ManPowerSalary, theatre.ExpendToday);
        theatre.TotalManPower = 0;
        // the day's news came as dialogs and notices (a disciple courting another...): the player reads them all
        for (int i = 0; i < 100 && (BootedGame.Panel<PanelPrompt>() != null || BootedGame.Panel<PanelDialog>() != null); i++)
        {
            Engine.RunFrames(30); // a prompt takes clicks after 0.2 s; a dialog answers itself when its countdown ends
            var prompt = BootedGame.Panel<PanelPrompt>();
            if (prompt != null)
                Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject);
            Engine.RunFrames(1);
        }
        Assert.Null(BootedGame.Panel<PanelPrompt>());
        Assert.Null(BootedGame.Panel<PanelDialog>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ChangingTheShopsTypeSendsItsGoodsBackToTheVault()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var building = BuyRegion("shop1");
        var data = SchoolShopModel.Instance.GetShopData(building.ID);
        Engine.ClearLog();
        BuildingTests.OpenBuilding(building.ID);
        var panel = BootedGame.Panel<PanelSchoolShop>();
        SmithyTests.Tab(panel, "店铺");
        // a type is set and the vault's dishes stocked on the shop's screens (as above)
        SetFirstType(panel, data);
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 3); // a give: no seller sells dishes (as above)
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        StockAll(panel);
        int dishes = vault.GetItemAmount("rice_dish") + data.GoodsList.Sum(id => ItemModel.Instance.GetItemDataByID(id).Amount);
        Assert.NotEmpty(data.GoodsList);
        // each type sells its own kind of goods, as the shop's info tells (杂货铺, 药铺 and 布庄 read 材料)
        foreach (var (type, goods) in new[] { (1, "杂项"), (2, "药品"), (3, "装备"), (0, "食物") })
        {
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "ChangeTypeBtn").gameObject));
            Assert.True(Engine.Click(BootedGame.Panel<PanelChangeShopType>().mItemList.GetItem(type).gameObject));
            Assert.Equal(type, data.Type);
            Assert.Equal(goods, panel.InfoTexts[7].text);
            Assert.Empty(data.GoodsList);
            Assert.Equal(dishes, vault.GetItemAmount("rice_dish"));
        }
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

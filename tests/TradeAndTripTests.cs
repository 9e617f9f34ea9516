using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The smithy's high research, the families' shops and the escort agency's hands, on the player's path
/// (the gem, the blade and Badao's reforge are played in SmithyTests, the stable trip's good in StableTests).</summary>
[Collection("Game")]
public class TradeAndTripTests
{
    public TradeAndTripTests(BootedGame game) { }

    /// <summary>The high smithy research, unless done: its node in the tech tree is picked, the start button begins it
    /// (after the basic research it needs) and the researchers finish it while game time passes.</summary>
    internal static void ResearchHighSmithy()
    {
        MartialTests.ResearchBasic();
        var data = TechnologyModel.Instance.GetResearchDataById("research_high_smithy");
        if (data.status == ResearchStatus.Unlocked)
        {
            var hall = MartialTests.OpenTechTree();
            Engine.RunFrames(2);
            var tree = BootedGame.Panel<PanelTechTree>();
            var nodes = (Dictionary<string, TransformContainer>)typeof(PanelTechTree).GetField("mResearchUIMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tree);
            Assert.True(Engine.Click(nodes["research_high_smithy"].transform.gameObject));
            Assert.Equal("铁匠铺可以融合锻造。", tree.Container["AddDescText"].TextMeshProUGUI.text);
            Assert.Equal("钻研更精深的锻造之法。", tree.Container["CurResearchDescText"].TextMeshProUGUI.text); // was blank
            Afford(TechnologyModel.Instance.GetResearchInfoById("research_high_smithy").Cost);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tree, "StartBtn").gameObject));
            CloseHall(hall);
        }
        Assert.True(BuildingTests.RunTime(() => data.status == ResearchStatus.Completed, 600));
    }

    /// <summary>A give of what the purse lacks of a sum: the shared school's purse may be spent by the jobs before.</summary>
    static void Afford(int silver)
    {
        int lacking = silver - ItemModel.Instance.GetMoney();
        if (lacking > 0)
            ItemModel.Instance.AddMoney(lacking, MsgShowType.None);
    }

    /// <summary>The main hall's screen, its family row of the given alliance picked.</summary>
    internal static PanelMainHall OpenFamily(string allianceID)
    {
        BuildingTests.OpenBuilding(CraftTests.Room(BuildingType.MainHall, "17").ID);
        Engine.RunFrames(3);
        var hall = BootedGame.Panel<PanelMainHall>();
        SmithyTests.Tab(hall, "江湖势力");
        string name = AllianceModel.Instance.GetAllianceInfo(allianceID).GetName();
        var row = Enumerable.Range(0, hall.mFamilyList.Count).Select(hall.mFamilyList.GetItem).Single(t => hall.Container[t]["Name"].TextMeshProUGUI.text == name);
        Assert.True(Engine.Click(row.gameObject));
        return hall;
    }

    /// <summary>A vase of the vault, the good the family wants (the only one the families ask for), given at the main
    /// hall: its gift button, one vase, confirmed. The hall's screen is left open.</summary>
    internal static PanelMainHall GiveAVase(string allianceID)
    {
        Assert.Equal("vase", AllianceModel.Instance.GetAllianceData(allianceID).DemandItemInfoID);
        var hall = OpenFamily(allianceID);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(hall, "AllianceGiftBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelAllianceGiftGiving>(), "ConfirmBtn").gameObject));
        // the prompt names the relation's level before the gift and after
        Assert.Matches(@"关系将由[^（]+（-?\d+）变为[^（]+（-?\d+）", BootedGame.Panel<PanelPrompt>().Container["Content"].TextMeshProUGUI.text);
        BuildingTests.AnswerYes();
        return hall;
    }

    internal static void CloseHall(PanelMainHall hall)
    {
        Engine.Click(hall.GetComponentInChildren<PanelBuildingRoot>(true).CloseBtn.gameObject);
        Engine.RunFrames(3);
        Assert.Null(BootedGame.Panel<PanelMainHall>());
    }

    [Fact]
    public void TheHighSmithyResearchIsStartedInTheTreeAndUnlocksTheMixedForge()
    {
        BuildingTests.School();
        var smithy = CraftTests.Room(BuildingType.Smithy, "23");
        Engine.ClearLog();
        ResearchHighSmithy();
        Assert.True(TechnologyModel.Instance.GetFlag("special_forge"));
        BuildingTests.OpenBuilding(smithy.ID);
        var panel = BootedGame.Panel<PanelSmithy>();
        SmithyTests.Tab(panel, "锻造");
        Assert.True(NewGameSetup.ButtonNamed(panel, "MixedForgeBtn").interactable);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "MixedForgeBtn").gameObject));
        Assert.NotNull(BootedGame.Panel<PanelMixedForge>());
        UIManager.Instance.CloseUnique(PanelEnum.MixedForge);
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AGiftAtTheHallBuysTheFamilysGoodsThereAndAtItsMerchantOnTheIsland()
    {
        BuildingTests.School();
        var merchant = MapEntityModel.Instance.GetEntityData("alliance_merchant");
        string family = merchant.GetTarget<Character>().Alliance; // the 外派 merchant is one of a family's
        Assert.True(AllianceModel.Instance.GetAllianceInfo(family).IsFamily);
        var alliance = AllianceModel.Instance.GetAllianceData(family);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int favor = alliance.OwnFavor;
        Engine.ClearLog();
        // the gift raises the family's relation, and its favour twice as much
        ShopTests.Buy(("vase", 1)); // from the island's shopkeeper
        var hall = GiveAVase(family);
        Assert.Equal("城外的武林世家。", hall.mFamilyDescText.text); // the family's row tells of it
        Assert.True(alliance.OwnFavor >= favor + 30);
        favor = alliance.OwnFavor;
        int salve = vault.GetItemAmount("salve");
        // the hall's shop button sells the family's good for its favour, to the vault
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(hall, "AllianceShopBtn").gameObject));
        var shop = BootedGame.Panel<PanelAllianceShop>();
        Assert.True(Engine.Click(shop.Container["GoodItemList"].ItemList.GetItem(0).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelEditAmount>(), "ConfirmBtn").gameObject));
        Assert.Equal((favor - 10, salve + 1), (alliance.OwnFavor, vault.GetItemAmount("salve")));
        UIManager.Instance.Close(shop);
        CloseHall(hall);
        // and the merchant in the island's hall sells it for the same favour, to the backpack
        ShopTheatreTests.GoTo("alliance_merchant");
        salve = backpack.GetItemAmount("salve");
        WorldDataTests.Interact(merchant, GeneralInteractionType.AllianceShop);
        shop = BootedGame.Panel<PanelAllianceShop>();
        Assert.True(Engine.Click(shop.Container["GoodItemList"].ItemList.GetItem(0).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelEditAmount>(), "ConfirmBtn").gameObject));
        Assert.Equal((favor - 20, salve + 1), (alliance.OwnFavor, backpack.GetItemAmount("salve")));
        UIManager.Instance.Close(shop);
        WorldDataTests.RideHome();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheEscortAgencyHiresAHandFromThePurse()
    {
        BuildingTests.School();
        var agency = BuildingModel.Instance.GetFinishedBuilding((int)BuildingType.EscortAgency) ?? BuildingTests.Build((int)BuildingType.EscortAgency, "15");
        var data = EscortAgencyModel.Instance.GetEscortAgencyData(agency.ID);
        int price = EscortAgencyModel.Instance.mGameData.BaseManPowerPrice;
        Afford(price);
        int money = ItemModel.Instance.GetMoney(), free = data.FreeManPower, total = data.TotalManPower;
        Engine.ClearLog();
        // the agency's hire button asks how many; one is hired for its price
        BuildingTests.OpenBuilding(agency.ID);
        var panel = BootedGame.Panel<PanelEscortAgency>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no hire button; it stands in the 走镖 tab
        Assert.False(NewGameSetup.ButtonNamed(panel, "PurchaseBtn").gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "走镖");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "PurchaseBtn").gameObject));
        var amount = BootedGame.Panel<PanelEditAmount>();
        amount.InputField.text = "1";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.Equal((money - price, free + 1, total + 1), (ItemModel.Instance.GetMoney(), data.FreeManPower, data.TotalManPower));
        Assert.Equal((total + 1).ToString(), panel.TotalManPowerText.text);
        UIManager.Instance.CloseUnique(PanelEnum.EscortAgency);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

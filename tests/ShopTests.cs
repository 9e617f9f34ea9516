using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ShopTests
{
    public ShopTests(BootedGame game) { }

    [Fact]
    public void TheTravellingMerchantsTipOpensATradeThatBuysGoods()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Buy(("salve", 2)); // salves to sell him
        var tips = (PanelTips)UIManager.Instance.OpenUnique(PanelEnum.Tips);
        var shop = ShopModel.Instance;
        if (!shop.mUserData.TravelShopVisited)
        {
            // The merchant comes two days after the load, later 3-5 days after he left (up to 480 quarters, ~720 frames).
            Assert.True(CompetitionTests.RunGameTimeUntil(() => shop.mUserData.TravelShopVisited, 800));
            Engine.RunFrames(30); // a prompt takes clicks after 0.2 s
            var guide = BootedGame.Panel<PanelPrompt>(); // the first visit is explained once by its guide
            if (guide != null)
            {
                Assert.True(Engine.Click(NewGameSetup.ButtonNamed(guide, "YesBtn").gameObject));
                Engine.RunFrames(1);
                Assert.Null(BootedGame.Panel<PanelPrompt>());
            }
            Assert.True(GlobalUserSettingManager.Setting.GuideMap.ContainsKey((int)GuideType.TravelingMerchant));
        }
        int salve = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve");
        Engine.ClearLog();
        var tip = tips.GetComponentsInChildren<UITipItem>().First(t => t.TipType == (int)TipType.TravelingMerchant);
        Assert.True(Engine.Click(tip.gameObject));
        var trade = BootedGame.Panel<PanelTrade>();
        Assert.NotNull(trade);
        Assert.False(trade.mLoadText.gameObject.activeInHierarchy); // the vault's trade tells no backpack load (it read 0)

        int money = ItemModel.Instance.GetMoney(); // the new game's purse
        int rice = ItemModel.Instance.GetResourceCount(3);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "AllBuyBtn").gameObject));
        Assert.Equal("重置交易", NewGameSetup.ButtonNamed(trade, "CancelTradeBtn").GetComponentInChildren<TMPro.TextMeshProUGUI>(true)?.text); // goods picked: the cancel button resets (its label stood on another object)
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.Equal(rice + 5, ItemModel.Instance.GetResourceCount(3));
        Assert.Equal(money - 5, ItemModel.Instance.GetMoney()); // value 1 at 1.4 less the contact factor
        Assert.Empty(shop.mUserData.TravelShopData.GoodsList);
        // and sells him the salve from the vault, at his price for medicine: the medicine tab, then all of it (the
        // school's wood and rice, also salable, stay)
        var tab = trade.mSelfTogglesList.GetItem(1 + ItemModel.Instance.mGameData.SortedItemTypeList.IndexOf((int)ItemType.Medicine));
        tab.GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "AllSellBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.Equal(0, ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve"));
        Assert.InRange(ItemModel.Instance.GetMoney(), money - 5 + salve, money - 5 + salve * 10);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "CancelTradeBtn").gameObject)); // leaving asks once
        Engine.RunFrames(30);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelPrompt>(), "YesBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelTrade>());
    }

    [Fact]
    public void TheShopkeeperOnTheIslandSellsThreeSalvesAndBuysOneBack()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var keeper = ShopTheatreTests.GoTo("shopkeeper");
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack]; // on the road the backpack trades
        int salve = backpack.GetItemAmount("salve");
        int money = ItemModel.Instance.GetMoney(); // the new game's purse
        int Shelf() => ShopModel.Instance.GetShopData(keeper.ID).GoodsList.Select(ItemModel.Instance.GetItemDataByID).Where(i => i.InfoID == "salve").Sum(i => i.Amount);
        Engine.ClearLog();
        WorldDataTests.Interact(keeper, GeneralInteractionType.Trade);
        var trade = BootedGame.Panel<PanelTrade>();
        Assert.NotNull(trade);
        int shelf = Shelf();
        // three of his salves, typed into the amount box (which shows 1), at 1.4 of their value less the contact factor
        Pick(trade.GoodsList, "salve", 3, typed: true);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.Equal(salve + 3, backpack.GetItemAmount("salve"));
        Assert.Equal(money - 3 * 13, ItemModel.Instance.GetMoney());
        // and one sold back, at his price for medicine
        Pick(trade.BackpackList, "salve", 1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.Equal(salve + 2, backpack.GetItemAmount("salve"));
        Assert.Equal(money - 3 * 13 + 5, ItemModel.Instance.GetMoney());
        Assert.Equal(shelf - 3 + 1, Shelf()); // the one bought back is on his shelf
        // and two more, Backspace pressed in the box (which shows 1) before the 2 is typed
        Pick(trade.GoodsList, "salve", 2, typed: true, erased: true);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.Equal(salve + 4, backpack.GetItemAmount("salve"));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "CancelTradeBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelTrade>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.RideHome();
    }

    /// <summary>
    /// The button of an item list's row (the trade screen's, the backpack screen's) is clicked, once the screen has
    /// drawn (the list lays out the rows its page holds), and the amount dialog, which a single item skips, takes the
    /// amount (typed: its box clicked and the amount typed, as a player does; erased: Backspace pressed before).
    /// </summary>
    internal static void Pick(ItemList list, string infoID, int amount, bool typed = false, bool erased = false)
    {
        Engine.RunFrames(1);
        ItemModel.Instance.TryGetItemInfo(infoID, out var info);
        var row = list.m_trans_list.First(t => t.gameObject.activeSelf && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == info.GetText("Name"));
        Assert.True(Engine.Click(row.GetComponentInChildren<UnityEngine.UI.Button>().gameObject));
        if (BootedGame.Panel<PanelEditAmount>() is { } edit)
        {
            if (!typed) edit.InputField.text = amount.ToString();
            else { Assert.True(Engine.Click(edit.InputField.gameObject)); if (erased) { Engine.TapKey(KeyCode.Backspace); Engine.RunFrames(1); } Engine.SetInputString(amount.ToString()); Engine.RunFrames(1); }
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(edit, "ConfirmBtn").gameObject));
        }
    }

    /// <summary>
    /// Goods bought as a player buys them, from the school's purse: the party goes to the island's shopkeeper, his
    /// Trade row opens the trade screen, each good's row is picked for its amount and the trade confirmed (on the
    /// road the backpack trades); the party rides home, where the backpack's goods are put in the vault, which the
    /// school's buildings work from.
    /// </summary>
    internal static void Buy(params (string infoID, int amount)[] goods)
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        var held = goods.Select(g => vault.GetItemAmount(g.infoID)).ToArray();
        BuyOnTheIsland(goods);
        WorldDataTests.RideHome();
        Assert.Equal(goods.Select((g, i) => held[i] + g.amount), goods.Select(g => vault.GetItemAmount(g.infoID)));
    }

    /// <summary>The goods bought at the island's shopkeeper; the party stays there, the goods in its backpack.</summary>
    internal static void BuyOnTheIsland(params (string infoID, int amount)[] goods)
    {
        var keeper = ShopTheatreTests.GoTo("shopkeeper");
        WorldDataTests.Interact(keeper, GeneralInteractionType.Trade);
        var trade = BootedGame.Panel<PanelTrade>();
        foreach (var (infoID, amount) in goods)
            Pick(trade.GoodsList, infoID, amount);
        // A give of what the purse lacks of the sum the screen shows: the shared school's purse may be spent by the
        // jobs before (their buildings take it to the last coin), and on the road the backpack holds none of the school's
        // goods that he buys (its wood and rice stay in the vault).
        int lacking = int.Parse(Regex.Match(trade.ExchangeMoneyText.text, @"(\d+)两").Groups[1].Value) - ItemModel.Instance.GetMoney();
        if (lacking > 0)
            ItemModel.Instance.AddMoney(lacking, MsgShowType.None);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "CancelTradeBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelTrade>());
    }
}

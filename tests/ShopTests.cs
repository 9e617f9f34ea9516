using System.Linq;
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
        var tips = (PanelTips)UIManager.Instance.OpenUnique(PanelEnum.Tips);
        var shop = ShopModel.Instance;
        if (!shop.mUserData.TravelShopVisited)
        {
            shop.mUserData.NextTravelShop = TimeModel.Instance.TotalQuarters; // the merchant is due
            Assert.True(CompetitionTests.RunGameTimeUntil(() => shop.mUserData.TravelShopVisited));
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
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "salve", 2);
        int salve = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve");
        Engine.ClearLog();
        var tip = tips.GetComponentsInChildren<UITipItem>().First(t => t.TipType == (int)TipType.TravelingMerchant);
        Assert.True(Engine.Click(tip.gameObject));
        var trade = BootedGame.Panel<PanelTrade>();
        Assert.NotNull(trade);

        ItemModel.Instance.AddMoney(100, MsgShowType.None);
        int money = ItemModel.Instance.GetMoney();
        int rice = ItemModel.Instance.GetResourceCount(3);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "AllBuyBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.Equal(rice + 5, ItemModel.Instance.GetResourceCount(3));
        Assert.Equal(money - 5, ItemModel.Instance.GetMoney()); // value 1 at 1.4 less the contact factor
        Assert.Empty(shop.mUserData.TravelShopData.GoodsList);
        // and sells him the salve from the vault, at his price for medicine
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
}

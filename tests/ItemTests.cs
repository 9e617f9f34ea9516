using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class ItemTests
{
    public ItemTests(BootedGame game) { }

    static string Text(Component root, string name) =>
        root.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.gameObject.name == name).text;

    static string[] RowNames(ItemList list) =>
        list.m_trans_list.Where(t => t.gameObject.activeSelf).Select(t => Text(t, "Name")).ToArray();

    /// <summary>
    /// At home, the inventory screen's backpack button opens the packing screen, whose vault list, narrowed to the
    /// item's type, moves one of the item into the backpack with a click on its row.
    /// </summary>
    internal static void Pack(string infoID)
    {
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int packed = backpack.GetItemAmount(infoID);
        var inventory = UIManager.Instance.OpenUnique(PanelEnum.Inventory);
        Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(inventory, "BackpackBtn").gameObject));
        var prepare = BootedGame.Panel<PanelBackpackPrepare>();
        Assert.True(ItemModel.Instance.TryGetItemInfo(infoID, out var info));
        prepare.VaultTypeList.GetItem(1 + ItemModel.Instance.mGameData.SortedItemTypeList.IndexOf(info.Type)).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(1);
        ShopTests.Pick(prepare.VaultItemList, infoID, 1);
        Assert.Equal(packed + 1, backpack.GetItemAmount(infoID));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "CloseBtn").gameObject));
        UIManager.Instance.Close(inventory);
    }

    [Fact]
    public void InventoryListsFiltersDetailsAndDropsVaultItems()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ShopTests.Buy(("vase", 1)); // from the island's shopkeeper
        Assert.True(vault.GetItemAmount("wood") > 0); // the new game's
        // the main screen's 木材 tooltip shows the vault's stock (was hidden with its upper-limit row); hovered after the
        // silver's, it shows no school wealth (the silver's figure, 1110, stayed)
        var moneyTip = BootedGame.Panel<PanelMain>().ResourceToolTips[(int)ResourceType.Money - 1];
        moneyTip.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(1);
        moneyTip.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        var woodTip = BootedGame.Panel<PanelMain>().ResourceToolTips[(int)ResourceType.Wood - 1];
        woodTip.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(1);
        Assert.Equal(vault.GetItemAmount("wood").ToString(), BootedGame.Panel<PanelResourceDetail>()?.StockText.text);
        Assert.False(BootedGame.Panel<PanelResourceDetail>().WealthText.gameObject.activeInHierarchy);
        woodTip.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        var panel = UIManager.Instance.OpenUnique(PanelEnum.Inventory) as PanelInventory;
        Engine.RunFrames(2);
        Assert.Contains("木材", RowNames(panel.InventoryItemList));
        Assert.Contains("花瓶", RowNames(panel.InventoryItemList));

        // the type toggle for decorations narrows the list
        int decoToggle = 1 + ItemModel.Instance.mGameData.SortedItemTypeList.IndexOf((int)ItemType.Decoration);
        panel.mTogglesList.GetItem(decoToggle).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(1);
        Assert.NotEmpty(RowNames(panel.InventoryItemList));
        Assert.All(RowNames(panel.InventoryItemList), n => Assert.Equal("花瓶", n));

        // the row's tooltip opens the item detail
        var vase = ItemModel.Instance.GetItemDataByID(vault.GetInventoryList((int)ItemType.Decoration).First());
        var args = ItemDetailUIArgs.Get();
        args.Item = vase;
        var detail = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
        Engine.RunFrames(1);
        Assert.Equal("花瓶", Text(detail, "ItemName"));
        Assert.Equal("陈设的花瓶，摆在屋里可添舒适。", Text(detail, "Desc")); // was blank
        Assert.DoesNotContain("性别要求", Text(detail, "BaseInfoText")); // anyone may use it: no gender line
        UIManager.Instance.Close(detail);

        // batch drop: Drop, tick a vase, confirm, answer yes
        int vases = vault.GetItemAmount("vase");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "DropBtn").gameObject));
        panel.InventoryItemList.m_trans_list.First(t => t.gameObject.activeSelf).Find("Toggle").GetComponent<Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "ConfirmDropBtn").gameObject));
        BuildingTests.AnswerYes();
        Assert.Equal(vases - 1, vault.GetItemAmount("vase"));
        Assert.Equal(vases - 1, RowNames(panel.InventoryItemList).Length);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        UIManager.Instance.Close(panel);
    }

    [Fact]
    public void AChestTakesPutInItemsAndGivesItsOwnToTheBackpack()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        // a herb bought from the island's shopkeeper is packed at home; the chest stands in the island's training ground
        ShopTests.Buy(("herb", 1));
        Pack("herb");
        var chest = MapEntityModel.Instance.GetEntityData("xuanyuandao_chest");
        WorldDataTests.GoTo(chest);
        Engine.ClearLog();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        // the chest was filled from its item pool when the world was made
        Assert.Equal(new[] { "salve" }, chest.GetBackpackList(true).Select(id => ItemModel.Instance.GetItemDataByID(id).InfoID).ToArray());
        // its put-in/take-out interaction: the backpack's herb goes into the chest
        int herbs = backpack.GetItemAmount("herb"), salves = backpack.GetItemAmount("salve");
        WorldDataTests.Interact(chest, GeneralInteractionType.PutInAndTakeOut);
        var box = BootedGame.Panel<PanelPutInItem>();
        Assert.NotNull(box);
        Assert.Equal("箱子", box.EntityName.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "PutInAllBtn").gameObject));
        Assert.Equal(0, backpack.GetItemAmount("herb"));
        Assert.Contains(chest.GetBackpackList(true), id => ItemModel.Instance.GetItemDataByID(id).InfoID == "herb");
        // money put in through the amount box, erased with Backspace and 5 typed as a player does: 5 goes in (was 15:
        // the emptied box snapped to its minimum 1 before the 5)
        int money = ItemModel.Instance.GetMoney();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "PutMoneyBtn").gameObject));
        var amount = BootedGame.Panel<PanelInputAmount>();
        Assert.True(Engine.Click(amount.InputField.gameObject));
        Engine.TapKey(KeyCode.Backspace); Engine.RunFrames(1);
        Engine.SetInputString("5"); Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.Equal(money - 5, ItemModel.Instance.GetMoney());
        // Pick All takes everything into the backpack, and the box is closed
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "PickAllBtn").gameObject));
        Assert.Empty(chest.GetBackpackList(true));
        Assert.Equal(herbs, backpack.GetItemAmount("herb"));
        Assert.Equal(salves + 2, backpack.GetItemAmount("salve"));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "CloseBtn").gameObject));
        Assert.False(box.isOpen);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.RideHome();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

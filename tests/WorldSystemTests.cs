using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldSystemTests
{
    public WorldSystemTests(BootedGame game) { }

    [Fact]
    public void ReadingABookFromTheItemMenuShowsItsText()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var items = ItemModel.Instance;
        ShopTests.Buy(("book_wenxue", 1)); // from the island's shopkeeper
        var letter = items.Inventory[InventoryType.Vault].GetInventoryList(6).Select(items.GetItemDataByID).Last(i => i?.InfoID == "book_wenxue");
        Assert.True(letter.TryGetReadableContent(out string text));
        Engine.ClearLog();
        // the leader's row in the character list opens his detail; its item tab lists the vault, the book's row its menu
        var detail = SchoolLifeTests.Detail(CharacterModel.Instance.GetLeader().ID, 5);
        var tab = detail.GetComponentInChildren<CharacterUIPropPanel>();
        NewGameDataTests.RightClick(NewGameDataTests.Row(tab, "book_wenxue").Find("button").gameObject);
        NewGameDataTests.ClickMenuEntry("1035"); // Read
        var book = BootedGame.Panel<PanelBook>();
        Assert.NotNull(book);
        Assert.Equal(text, book.Content.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(book, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelBook>());
        // the book ticked for 丢弃 in the vault's list, then the backpack shown: the tick stays behind, and 丢弃 there has
        // nothing to confirm (the vault's book was dropped on the map from the backpack as well, and kept in the vault)
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tab, "DropBtn").gameObject));
        var list = tab.OptionalPropItemList; // the book's type still picked from reading it
        Enumerable.Range(0, list.Count).Select(list.GetItem).First(t => t.gameObject.activeSelf && list.TryGetItemIndex(t, out int n)
            && list.TryGetData<ItemData>(n, out var d) && d.ID == letter.ID).Find("Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.True(Engine.Click(tab.BackpackToggle.gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tab, "DropBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tab, "ConfirmDropBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelPrompt>());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tab, "CancelBtn").gameObject));
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

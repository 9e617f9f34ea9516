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
        items.Inventory.AddItem(InventoryType.Vault, "book_wenxue", 1);
        var letter = items.Inventory[InventoryType.Vault].GetInventoryList(6).Select(items.GetItemDataByID).Last(i => i?.InfoID == "book_wenxue");
        Assert.True(letter.TryGetReadableContent(out string text));
        Engine.ClearLog();
        var near = (RectTransform)BootedGame.Panel<PanelMain>().transform;
        PanelItemPopMenu.SetArgs(letter, CharacterModel.Instance.GetLeader(), false); // the item's menu in the leader's inventory
        var menu = (PanelItemPopMenu)UIManager.Instance.OpenUnique(PanelEnum.ItemPopMenu, near, near);
        var read = menu.mItemList.m_trans_list.First(t => t.gameObject.activeSelf
            && t.Find("Text").GetComponent<TextMeshProUGUI>().text == LocalizationManager.Instance.GetText("1035"));
        Assert.True(Engine.Click(read.gameObject));
        var book = BootedGame.Panel<PanelBook>();
        Assert.NotNull(book);
        Assert.Equal(text, book.Content.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(book, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelBook>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

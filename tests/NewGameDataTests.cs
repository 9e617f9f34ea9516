using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>New game, items and tips on the shipped data alone, through the game's own screens.</summary>
[Collection("Game")]
public class NewGameDataTests
{
    public NewGameDataTests(BootedGame game) { }

    static TextMeshProUGUI Text(Component root, string name) =>
        root.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.gameObject.name == name);

    internal static void RightClick(GameObject go) =>
        UIClickListener.Get(go).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });

    /// <summary>The item tab's row of the item, its type picked on the tab's type toggles.</summary>
    internal static Transform Row(CharacterUIPropPanel items, string itemID)
    {
        ItemModel.Instance.TryGetItemInfo(itemID, out var info);
        items.ItemTypeToggleList.GetItem(1 + ItemModel.Instance.mGameData.SortedItemTypeList.IndexOf(info.Type)).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(1);
        var list = items.OptionalPropItemList;
        return Enumerable.Range(0, list.Count).Select(list.GetItem).First(t => t.gameObject.activeSelf
            && list.TryGetItemIndex(t, out int n) && list.TryGetData<ItemData>(n, out var d) && d.InfoID == itemID);
    }

    /// <summary>The item's Use on its row's menu in a character's item tab.</summary>
    internal static void Use(Component detail, string itemID)
    {
        RightClick(Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), itemID).Find("button").gameObject);
        ClickMenuEntry("1034"); // Use
    }

    internal static void ClickMenuEntry(string textID)
    {
        var menu = BootedGame.Panel<PanelItemPopMenu>();
        Assert.NotNull(menu);
        var entry = menu.mItemList.m_trans_list.First(t => t.gameObject.activeSelf && Text(t, "Text").text == LocalizationManager.Instance.GetText(textID));
        Assert.True(Engine.Click(entry.gameObject));
    }

    [Fact]
    public void ANewSchoolSpendsTalentPointsAndItsFoundersStartWithKnowledgeNamesAndPotential()
    {
        var create = NewGameSetup.ToCreateSchool();
        create.mSchoolNameInputField.text = "白鹤";
        create.mSchoolNameInputField.onEndEdit.Invoke("白鹤");
        // the leader's first talent takes a point from the pool
        var row = create.PropertyList.GetItem(0);
        var add = row.GetComponentsInChildren<Button>(true).First(b => b.gameObject.name == "AddBtn");
        var value = Text(row, "Value");
        int before = int.Parse(value.text);
        Assert.True(add.interactable);
        Assert.True(Engine.Click(add.gameObject));
        Assert.Equal(before + 1, int.Parse(value.text));
        // the wheel scrolls the knowledge list (three rows in view) down to its last knowledge, 酿酒, under its own name
        var knowledges = create.GetComponentInChildren<DynamicItemList>();
        for (int i = 0; i < 12; i++, Engine.RunFrames(1))
            knowledges.GetComponentInChildren<ScrollRect>().OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, -120) });
        Assert.Contains("酿酒", Enumerable.Range(0, knowledges.Count).Select(i => Text(knowledges.GetItemInList(i), "Name").text));
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(create, "ConfirmBtn").gameObject));
        BuildingTests.AnswerYes(); // the points still left
        Assert.True(NewGameSetup.PlayThroughOverture());
        var founders = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID).ToList();
        var leader = CharacterModel.Instance.GetLeader();
        Assert.Equal(before + 1, leader.GetStat(CharacterModel.Instance.mGameData.TalentPropertyList[0]).RawValue);
        Assert.NotEmpty(leader.KnowledgeSkills);
        Assert.All(leader.KnowledgeSkills.Keys, id => Assert.Contains(id, KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList));
        // the founders' knowledge points fall on the knowledges the schedule's jobs ask too (烹饪, 医术, 手工...), not only on the others
        var jobKnowledges = ScheduleModel.Instance.GetScheduleTypeList().Select(t => CharacterModel.Instance.GetDispatchInfo(t).RequiredKnowledge).Where(k => k != null).ToList();
        Assert.Contains(founders, c => jobKnowledges.Any(k => c.GetKnowledgeLevel(k) > 0));
        Assert.True(founders.Select(c => c.GetName()).Distinct().Count() > 1);
        Assert.All(founders, c => Assert.True(c.GetCurrentValue(CharacterPropertyType.GenGu) > 0));
        // the starting silver is in the purse, none of it lies in the vault as silver items
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        string silverID = ItemModel.Instance.mGameData.MoneyID;
        int silver = SchoolModel.Instance.mGameData.InitialItemMap[silverID];
        Assert.Equal(silver, ItemModel.Instance.GetMoney());
        Assert.Equal(0, vault.GetItemAmount(silverID));
        // the purse and the vault's wood pay for the main hall
        var hall = BuildingModel.Instance.GetBuildingInfoByID((int)BuildingType.MainHall);
        int wood = vault.GetItemAmount("wood");
        BuildingTests.Build(hall.ID, "17");
        Assert.Equal(silver - hall.Cost, ItemModel.Instance.GetMoney());
        Assert.Equal(wood - hall.MaterialMap["wood"], vault.GetItemAmount("wood"));
        // with game time their potential grows
        Assert.True(BuildingTests.RunTime(() => founders.All(c => c.Potential > 0), 300));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ASalveUsedFromADisciplesItemMenuTreatsTheirInjury()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ShopTests.Buy(("salve", 1)); // from the island's shopkeeper
        int salves = vault.GetItemAmount("salve");
        // a disciple with no other injury (a cheap dish may have poisoned one), awake (a sleeper uses no item): game
        // time runs till there is one
        Character disciple = null;
        Assert.True(BuildingTests.RunTime(() => (disciple = CharacterModel.Instance.GetPlayerChrIDList().Skip(1).Select(CharacterModel.Instance.GetChrByID)
            .FirstOrDefault(c => !(c.InjuryMap?.Count > 0) && SchoolModel.Instance.GetWorkData(c.ID).Dispatch != DispatchType.Sleeping)) != null, 3 * 144));
        disciple.AddInjury("cut", 500); // as the debug menu's add-injury does: a spar's cut (some 90000) is more than a salve's 1000 treats
        Engine.ClearLog();
        // the disciple's row in the character list opens its detail; its item tab lists the vault
        var detail = SchoolLifeTests.Detail(disciple.ID, 5);
        var cut = detail.GetComponentsInChildren<ToolTip>().First(t => t.transform.parent.name == "InjuryItemList");
        cut.OnPointerEnter(new PointerEventData(EventSystem.current)); // hovered, the cut's row tells how bad it is
        Engine.RunFrames(2);
        Assert.Equal("1%(轻微)", BootedGame.Panel<PanelInjuryDetail>().ProgressText.text);
        Assert.Equal("等候医治", BootedGame.Panel<PanelInjuryDetail>().StatusText.text);
        cut.OnPointerExit(new PointerEventData(EventSystem.current));
        var items = detail.GetComponentInChildren<CharacterUIPropPanel>();
        Assert.DoesNotContain(items.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.name == "CurrentLoad"); // the vault shows no backpack load
        Use(detail, "salve");
        Assert.Null(disciple.GetInjuryData("cut"));
        Assert.Equal(salves - 1, vault.GetItemAmount("salve"));
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AnItemDroppedFromTheBackpackLiesOnTheMapAndIsPickedUpAgain()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, "fan", 1); // a give: no seller on the island has fans (the handwork room makes them, into the vault)
        int fans = backpack.GetItemAmount("fan");
        Engine.ClearLog();
        // the main screen's backpack button opens the leader's item tab on the backpack
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "BackpackBtn").gameObject));
        Engine.RunFrames(3);
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        var items = detail.GetComponentInChildren<CharacterUIPropPanel>();
        RightClick(Row(items, "fan").Find("button").gameObject);
        ClickMenuEntry("1036"); // Drop
        var amount = BootedGame.Panel<PanelEditAmount>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        Assert.Equal(0, backpack.GetItemAmount("fan"));
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        // it lies in the region's entity list on the map; a right click picks it up
        var lying = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>()
            .Single(u => MapEntityModel.Instance.GetEntityData(u.EntityID) is ItemEntity e && e.InfoID == "fan");
        lying.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
        Assert.Equal(fans, backpack.GetItemAmount("fan"));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

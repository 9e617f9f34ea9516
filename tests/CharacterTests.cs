using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class CharacterTests
{
    public CharacterTests(BootedGame game) { }

    [Fact]
    public void ClickingADiscipleInTheListOpensItsDetailWithItsProperties()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var list = BootedGame.Panel<PanelCharacterList>();
        Assert.NotNull(list);
        var rows = list.GetComponentsInChildren<UIChrItem>().ToArray();
        var ids = CharacterModel.Instance.GetPlayerChrIDList();
        Assert.Equal(ids, rows.Select(r => r.ChrID));
        var disciple = CharacterModel.Instance.GetChrByID(ids[1]);
        Engine.ClearLog();
        Assert.True(Engine.Click(rows[1].gameObject));
        Engine.RunFrames(3);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        Assert.NotNull(detail);
        // one row per shown property, each bound to the clicked disciple and showing its value
        var rowsShown = detail.GetComponentsInChildren<UIPropertyItem>(true);
        Assert.Equal(CharacterModel.Instance.SortedPropertyList.Count(t =>
            CharacterModel.Instance.mGameData.ChrPropertyInfoMap[(int)t].HasFlag(ChrPropertyFlags.ShowUI)), rowsShown.Length);
        Assert.All(rowsShown, r => Assert.Equal(disciple.ID, r.ChrID));
        var genGu = rowsShown.First(r => r.ChrProperty == CharacterPropertyType.GenGu);
        Assert.Contains(disciple.GetCurrentValue(CharacterPropertyType.GenGu).ToString(), genGu.Text.text);
        // the basic tab tells the founders' backgrounds: the family drawn, then the disciple's founding
        var lines = Backgrounds(detail);
        Assert.Equal(2, lines.Length);
        Assert.Equal($"{disciple.GetName()}随师父下山，与师父一同开山立派。", lines[1]);
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Null(BootedGame.Panel<PanelCharacterDetailWithList>());
        var leader = CharacterModel.Instance.GetLeader(); // and the leader's, as the school's first head
        detail = SchoolLifeTests.Detail(leader.ID, 0);
        Assert.Equal($"{leader.GetName()}出师下山，开宗立派，做了一派掌门。", Backgrounds(detail).Last());
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Equal(1f, Time.timeScale); // outside battle the detail never stopped game time
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The background lines of the detail's basic tab.</summary>
    static string[] Backgrounds(PanelCharacterDetailWithList detail)
    {
        var list = detail.GetComponentInChildren<CharacterUIBasicPanel>().ChrSettingList;
        return Enumerable.Range(0, list.Count).Select(i => list.GetItem(i).GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "Desc").text).ToArray();
    }

    [Fact]
    public void TheStartingSwordIsTakenOffAndPutBackOnInTheEquipmentTab()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        int chrID = CharacterModel.Instance.GetPlayerChrIDList()[1];
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out var sword));
        Engine.ClearLog();
        // a click on the weapon's slot of the disciple's equipment tab takes the sword off into the vault
        var detail = SchoolLifeTests.Detail(chrID, 4);
        var equip = detail.GetComponentInChildren<CharacterUIEquipPanel>();
        // hovered, the worn sword's detail tips a click to take it off, the vault's sword's to put it on
        string shown = null, heading = null; // the tip's value and material lines, and the heading over its extra lines
        string Tip<T>(Transform hovered) where T : PanelBase
        {
            hovered.GetComponent<ToolTip>().OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Engine.RunFrames(2);
            var ui = BootedGame.Panel<T>().GetComponentsInChildren<ItemDetailUI>().First(d => d.TipsList.Count > 0);
            shown = ui.BaseInfoText.text + "\n" + ui.MaterialText.text;
            heading = ui.ExtraTypeName.gameObject.activeInHierarchy ? ui.ExtraTypeName.text : null;
            string tip = ui.TipsList.GetItem(0).GetComponent<TMPro.TMP_Text>().text;
            hovered.GetComponent<ToolTip>().OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            return tip;
        }
        Assert.Equal("点击可卸下此物", Tip<PanelItemDetail>(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Weapon).Find("bg2")));
        Assert.Matches(@"\n价值：\d+\n·当前耐久：\d+/130\n·重量：30\n·硬度：10\n·韧性：50\n$", shown); // the sword's value, durability (worn in earlier fights) and materials named
        Assert.Equal("装备属性", heading); // over the sword's arm strength requirement
        Assert.Equal("点击可卸下此物", Tip<PanelItemDetail>(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Body).Find("bg2")));
        Assert.Null(heading); // the robe, hovered next, has no extra lines: no heading (the sword's stood with none under it)
        Assert.Equal("35", equip.EquipWeightText.text); // what he wears weighs: the sword 30 and the robe 5 (all gear weighed 0)
        Assert.True(Engine.Click(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Weapon).Find("bg2").gameObject));
        Assert.False(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out _));
        // the tab's weapon toggle lists the vault's weapons; a click on the sword's row puts it back on
        var row = SmithyTests.GearRow(equip, sword);
        Assert.Equal("点击可换上此物", Tip<PanelItemCompare>(row));
        Assert.True(Engine.Click(row.Find("button").gameObject));
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out var worn));
        Assert.Equal(sword.ID, worn.ID);
        Assert.True(Engine.Click(equip.EquipTypeToggleList.GetItem(0).gameObject)); // all gear listed again
        SchoolLifeTests.Detail(chrID, 1); // on the 武功 tab the equipment page is hidden (see-through, taking no clicks; its slots stayed shown)
        Assert.Contains(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Weapon).GetComponentsInParent<CanvasGroup>(true), g => g.alpha == 0 && !g.blocksRaycasts);
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

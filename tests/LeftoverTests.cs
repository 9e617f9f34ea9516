using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Paths of jobs 7 and 9 that wanted other issues' data first, played from a new game.</summary>
[Collection("Game")]
public class LeftoverTests
{
    public LeftoverTests(BootedGame game) { }

    static void Pick(PanelBase pick, string martialID)
    {
        string name = MartialSkillModel.Instance.GetSkillInfoByID(martialID).GetName();
        Assert.True(Engine.Click(pick.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name" && t.text.Contains(name)).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(pick, "OKBtn").gameObject));
    }

    [Fact]
    public void ADiscipleLearnsACollectedManualsSkillAndSetsItInTheMartialTab()
    {
        BuildingTests.School();
        var chr = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID)
            .Last(c => c.ID != CharacterModel.Instance.GetLeader().ID && c.IsInSchool() && !c.MartialSkills.ContainsKey("changquan"));
        Engine.ClearLog();
        // the manual in the vault is collected from the item tab's menu
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        if (!MartialSkillModel.Instance.HasCollectMartial("changquan"))
        {
            ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "manual_changquan", 1);
            NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "manual_changquan").Find("button").gameObject);
            NewGameDataTests.ClickMenuEntry("1037"); // Collect
            Assert.True(MartialSkillModel.Instance.HasCollectMartial("changquan"));
        }
        // the training tab's learn button lists the collected skills the disciple doesn't know
        detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "LearnMartialBtn").gameObject));
        Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        Assert.True(chr.MartialSkills.ContainsKey("changquan"));
        // the martial tab's slot of its kind picks it from the known skills
        detail.CharacterDetailUI.TabToggleItemList.GetItem(1).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        var martial = detail.GetComponentInChildren<CharacterUIMartialPanel>();
        int type = MartialSkillModel.Instance.GetSkillInfoByID("changquan").TypeList[0];
        Assert.True(Engine.Click(martial.mMartialSkillItemList.GetItem(type).Find("MainMartial").gameObject));
        Pick(BootedGame.Panel<PanelCharacterMartialList>(), "changquan");
        Assert.Equal("changquan", chr.GetEquipedMartialSkillByType(type)?.ID);
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AHungryDiscipleIsFedADishFromTheirItemMenu()
    {
        BuildingTests.School();
        var chr = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList()[1]);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        Engine.ClearLog();
        // time passes until the disciple is hungry; then a dish from the vault is used on it
        Assert.True(BuildingTests.RunTime(() => chr.GetCurrentValue(CharacterPropertyType.Hunger) < chr.GetMaxValue(CharacterPropertyType.Hunger), 3000));
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 1);
        int dishes = vault.GetItemAmount("rice_dish"), hunger = chr.GetCurrentValue(CharacterPropertyType.Hunger);
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "rice_dish").Find("button").gameObject);
        NewGameDataTests.ClickMenuEntry("1034"); // Use
        Assert.True(chr.GetCurrentValue(CharacterPropertyType.Hunger) > hunger);
        Assert.Equal(dishes - 1, vault.GetItemAmount("rice_dish"));
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

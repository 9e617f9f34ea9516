using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>School life on the shipped data, as a player plays it from a new game.</summary>
[Collection("Game")]
public class SchoolLifeTests
{
    public SchoolLifeTests(BootedGame game) { }

    /// <summary>A disciple at home, idle or at the school's work.</summary>
    static int Disciple() => CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != CharacterModel.Instance.GetLeader().ID
        && CharacterModel.Instance.GetChrByID(id).IsInSchool());

    /// <summary>The character list's row opens the disciple's detail on the given tab.</summary>
    internal static PanelCharacterDetailWithList Detail(int chrID, int tab)
    {
        Assert.True(Engine.Click(BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<UIChrItem>().First(r => r.ChrID == chrID).gameObject));
        Engine.RunFrames(2);
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        detail.CharacterDetailUI.TabToggleItemList.GetItem(tab).GetComponent<Toggle>().isOn = true;
        Engine.RunFrames(2);
        return detail;
    }

    [Fact]
    public void ARobeIsPutOnAndTakenOffInTheCharacterDetail()
    {
        BuildingTests.School();
        int chrID = Disciple();
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "robe", 1);
        int robes = vault.GetItemAmount("robe");
        Engine.ClearLog();
        // the equipment tab lists the vault's gear for a disciple in school; a click on the robe's row puts it on
        var detail = Detail(chrID, 4);
        var equip = detail.GetComponentInChildren<CharacterUIEquipPanel>();
        var list = equip.OptionalEquipmentItemList;
        var row = Enumerable.Range(0, list.DataCount).Select(i => list.GetItem(i)).First(t => t != null && list.TryGetData(t, out ItemData d) && d.InfoID == "robe");
        Assert.True(Engine.Click(row.Find("button").gameObject));
        Assert.True(chr.TryGetEquipItem((int)EquipmentPosition.Body, out var worn));
        Assert.Equal("robe", worn.InfoID);
        Assert.Equal(robes - 1, vault.GetItemAmount("robe"));
        // a click on the worn robe's slot takes it off, back into the vault
        Assert.True(Engine.Click(equip.EquipmentItemList.GetItem((int)EquipmentPosition.Body).Find("bg2").gameObject));
        Assert.False(chr.TryGetEquipItem((int)EquipmentPosition.Body, out _));
        Assert.Equal(robes, vault.GetItemAmount("robe"));
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AHungryDiscipleEatsACookedDishFromTheVault()
    {
        BuildingTests.School();
        var chr = CharacterModel.Instance.GetChrByID(Disciple());
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 5); // a dish for every disciple, as the kitchen cooks them
        int dishes = vault.GetItemAmount("rice_dish");
        Engine.ClearLog();
        // time passes: the disciple gets hungry, and at the threshold eats a dish from the vault and is fed
        int hunger = chr.GetCurrentValue(CharacterPropertyType.Hunger), low = hunger;
        Assert.True(BuildingTests.RunTime(() =>
        {
            int now = chr.GetCurrentValue(CharacterPropertyType.Hunger), last = hunger;
            (hunger, low) = (now, System.Math.Min(low, now));
            return now > last;
        }, 3000));
        Assert.True(low < chr.GetMaxValue(CharacterPropertyType.Hunger));
        Assert.True(hunger > CharacterModel.Instance.GetConstantValue(PlayerConstantProperty.HungerLackThreshold));
        Assert.True(vault.GetItemAmount("rice_dish") < dishes);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ADiscipleTrainsABasicSkillInTheTrainingRoom()
    {
        BuildingTests.School();
        CraftTests.Room(BuildingType.TrainingRoom, "11");
        Engine.ClearLog();
        // the schedule picks a basic skill a disciple with nothing else to do can train and sends it to the training room
        Character chr = null;
        Assert.True(BuildingTests.RunTime(() => (chr = CharacterModel.Instance.GetPlayerChrIDList().Select(CharacterModel.Instance.GetChrByID)
            .FirstOrDefault(c => SchoolModel.Instance.GetWorkData(c.ID).Dispatch == DispatchType.Train)) != null, 600));
        var skill = chr.GetMartialSkillDataByID(chr.GetTrainingMartialID());
        Assert.StartsWith("basic", skill.ID);
        int level = skill.Lvl;
        Assert.True(BuildingTests.RunTime(() => skill.Lvl > level, 3000)); // where the skill rises
        // and practised in the detail's training tab: the practice list opens on the first basic skill, and Practice
        // spends potential on it
        var basic = chr.GetMartialSkillDataByID("basic0");
        (level, float potential) = (basic.Lvl, chr.Potential);
        var detail = Detail(chr.ID, 3);
        Assert.True(Engine.Click(detail.GetComponentsInChildren<Button>(true).First(b => b.name == "MartialBtn" && b.transform.parent.name == "PracticeRoot").gameObject));
        var pick = BootedGame.Panel<PanelCharacterMartialList>();
        Assert.True(Engine.Click(pick.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name" && t.text.Contains(MartialSkillModel.Instance.GetSkillInfoByID("basic0").GetName())).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(pick, "OKBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "PracticeBtn").gameObject));
        Assert.True(basic.Lvl > level);
        Assert.True(chr.Potential < potential);
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Game-data fields that the jobs read, played as a player plays them.</summary>
[Collection("Game")]
public class FieldDataBTests
{
    public FieldDataBTests(BootedGame game) { }

    [Fact]
    public void ADiscipleFedTheCheapestDishNowAndThenGetsFoodPoisoning()
    {
        BuildingTests.School();
        var chr = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList()[1]);
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "rice_dish", 80); // a give: no seller sells dishes; the kitchen cooks them in its own test (CraftTests)
        var records = RecordModel.Instance.mUserData.RecordList;
        int before = records.Count;
        Engine.ClearLog();
        // dish after dish from his item menu, until a bad one makes him ill: the school's record tells of it
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        for (int i = 0; i < 80 && !records.Skip(before).Any(r => r.Text.Contains(chr.GetName() + "吃了不洁的饭菜")); i++)
        {
            NewGameDataTests.Use(detail, "rice_dish");
        }
        UIManager.Instance.Close(detail);
        Assert.Contains(records.Skip(before), r => r.Text == chr.GetName() + "吃了不洁的饭菜，上吐下泻。");
        var illness = chr.InjuryMap.Values.Single(i => InjuryModel.Instance.GetInjuryInfoByID(i.ID).GetName() == "食物中毒");
        Assert.InRange(illness.Progress, 10000, 19999);
        Assert.True(chr.HasModifier("ill"));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AWhetstoneUsedFromTheItemTabOpensTheRepairScreenAndMendsTheLeadersWornSword()
    {
        BuildingTests.School();
        var items = ItemModel.Instance;
        var backpack = items.Inventory[InventoryType.Backpack];
        var sword = EntityFunctionTests.WornWeapon(); // worn in spars at home
        ShopTests.Buy(("modaoshi", 1));
        ItemTests.Pack("modaoshi");
        int stones = backpack.GetItemAmount("modaoshi"), need = sword.CalcRepairMaterialCount();
        Assert.True(need > 0);
        Engine.ClearLog();
        // the whetstone's Use in the leader's item tab on the backpack (the main screen's backpack button) opens the
        // repair screen, which lists the worn sword; its row mends it for a whetstone from the backpack
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "BackpackBtn").gameObject));
        Engine.RunFrames(3);
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        NewGameDataTests.Use(detail, "modaoshi");
        var repair = BootedGame.Panel<PanelRepairEquip>();
        Assert.NotNull(repair);
        EntityFunctionTests.RepairRow(repair, sword);
        Assert.False(sword.IsDamaged());
        Assert.Equal(stones - need, backpack.GetItemAmount("modaoshi"));
        UIManager.Instance.Close(repair);
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void WithFourDirectionKeysTheMapWaitsForADiagonalThenWalksOneWay()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var user = GlobalUserSettingManager.Setting;
        bool eight = user.EightDirection;
        var setting = JobGapsATests.OpenSetting();
        Assert.True(Engine.Click(setting.transform.Find("root/Content/HotkeyRoot/Direction/FourToggle").gameObject));
        JobGapsATests.CloseSetting(setting);
        Assert.False(user.EightDirection);
        try
        {
            for (PanelMessage note; (note = BootedGame.Panel<PanelMessage>()) != null;) // a notice left open (a first poison's findings) is read and closed
                Assert.True(Engine.Click(NewGameSetup.ButtonNamed(note, "CloseBtn").gameObject));
            Engine.ClearLog();
            // a tap of an east or west key: a few frames pass for a second key that would make a diagonal
            // (the combinations of each key), and the party walks through the exit that way
            string from = map.mUserData.RegionID;
            var exit = map.GetCurRegionInfo().ExitInfoList.First(e => e.Direction == 3 || e.Direction == 4);
            Engine.TapKey(exit.Direction == 4 ? KeyCode.D : KeyCode.A);
            Assert.True(BuildingTests.RunTime(() => map.mUserData.RegionID == exit.RegionID && !map.IsMoving, 300));
            Engine.TapKey(exit.Direction == 4 ? KeyCode.A : KeyCode.D); // and back
            Assert.True(BuildingTests.RunTime(() => map.mUserData.RegionID == from && !map.IsMoving, 300));
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            setting = JobGapsATests.OpenSetting();
            if (eight)
                Engine.Click(setting.transform.Find("root/Content/HotkeyRoot/Direction/EightToggle").gameObject);
            JobGapsATests.CloseSetting(setting);
        }
    }
}

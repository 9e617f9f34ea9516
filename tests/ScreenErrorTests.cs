using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Screens a player opens from a new game with no gives draw without an error: the character detail's
/// 经脉 tab, the school list with a warehouse and a garden, a battle's result closed with the confirm key.
/// </summary>
[Collection("Game")]
public class ScreenErrorTests
{
    public ScreenErrorTests(BootedGame game) { }

    /// <summary>A founder other than the leader.</summary>
    static Character Disciple()
    {
        var leader = CharacterModel.Instance.GetLeader();
        return CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != leader.ID));
    }

    /// <summary>The schedule screen's column menu of the job turns it on (entry 0) or off (entry 1) for everyone.</summary>
    static void ScheduleColumn(DispatchType job, int entry) => SocialTests.OnScheduleScreen(panel =>
    {
        Assert.True(Engine.Click(panel.mTitleItemList.GetItem(ScheduleModel.Instance.GetScheduleTypeList().IndexOf((int)job)).GetComponentsInChildren<Button>(true).First(b => b.name == "Button").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelPopupMenu>().mItemList.GetItem(entry).gameObject));
    });

    [Fact]
    public void TheChannelTabsButtonSpendsTheQuietRoomsZhenqiOnAnAcupoint()
    {
        BuildingTests.School();
        CraftTests.Room(BuildingType.QuietRoom, "13");
        var chr = Disciple();
        var channels = ChannelModel.Instance;
        var root = channels.GetChannelRootData(chr.ID);
        int acupointID = channels.GetChannelInfo(channels.mGameData.ChannelList[0]).AcupointList.First(id => channels.GetAcupointData(chr.ID, id)?.IsOn != true);
        var acupoint = channels.GetAcupointInfo(acupointID);
        var property = acupoint.Properties[0].property;
        // the disciple alone sits in the quiet room (the zazen column off for everyone, then its schedule only zazen)
        // until its zhenqi fills the channel's next closed acupoint, and is awake
        ScheduleColumn(DispatchType.Zazen, 1);
        SocialTests.ScheduleOnly(chr.ID, DispatchType.Zazen);
        try
        {
            Assert.True(BuildingTests.RunTime(() => root.Zhenqi >= acupoint.TotalProgress && SchoolModel.Instance.GetWorkData(chr.ID).Dispatch != DispatchType.Sleeping, 3000));
        }
        finally
        {
            ScheduleColumn(DispatchType.Zazen, 0);
            SocialTests.ScheduleAll(chr.ID);
        }
        Engine.ClearLog();
        // the 经脉 tab shows the channel and its acupoints; 冲穴 opens the next closed one with the zhenqi
        var detail = SchoolLifeTests.Detail(chr.ID, 6);
        var tab = detail.GetComponentInChildren<CharacterUIChannelPanel>();
        float zhenqi = root.Zhenqi;
        int value = chr.GetCurrentValue(property);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tab, "ChongxueBtn").gameObject));
        Assert.Equal(zhenqi - acupoint.TotalProgress, root.Zhenqi, 3);
        Assert.True(channels.GetAcupointData(chr.ID, acupointID).IsOn);
        Assert.Equal(LocalizationManager.Instance.GetText(ConstText.ChannelStatusOn), tab.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "AcupointStatusText").text);
        Assert.Equal(value + acupoint.Properties[0].Value.GetFloatValue(), chr.GetCurrentValue(property));
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheSchoolListShowsEveryRowWithAWarehouseAndAGardenBuiltAndOpensTheWarehouse()
    {
        BuildingTests.School();
        var model = BuildingModel.Instance;
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int silver = ItemModel.Instance.GetMoney(), wood = vault.GetItemAmount("wood");
        BuildingData warehouse = null, garden = null;
        try
        {
            warehouse = BuildingTests.Build((int)BuildingType.Storage, "4");
            garden = BuildingTests.Build((int)BuildingType.Garden, "25");
            Engine.ClearLog();
            // the main screen's 门派 button lists every building of the school, one row each; the warehouse's row opens its store
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "SchoolBtn").gameObject));
            Engine.RunFrames(1);
            var city = BootedGame.Panel<PanelMainCity>();
            var rows = (System.Collections.Generic.Dictionary<int, TransformContainer>)typeof(PanelMainCity).GetField("mUIMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(city);
            Assert.Equal(model.GetAllBuildingData().Keys.OrderBy(id => id), rows.Keys.OrderBy(id => id));
            Assert.True(Engine.Click(rows[warehouse.ID].transform.gameObject));
            Engine.RunFrames(1);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(city, "CloseBtn").gameObject));
            var inventory = BootedGame.Panel<PanelInventory>();
            Assert.NotNull(inventory);
            UIManager.Instance.Close(inventory);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            // the garden draws the disciples' visits and the warehouse stands once: both are taken down for the tests after
            foreach (var built in new[] { warehouse, garden }.Where(b => b != null))
            {
                Assert.True(BuildingTests.RunTime(() => !model.mUserData.constructingBuildings.Contains(built.ID), 10));
                model.RemoveBuilding(built.ID);
            }
            // the purse and the vault's wood put back as they were (taking the buildings down refunds nothing)
            ItemModel.Instance.AddMoney(silver - ItemModel.Instance.GetMoney(), MsgShowType.None);
            if (wood > vault.GetItemAmount("wood"))
                ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "wood", wood - vault.GetItemAmount("wood"));
        }
    }

    [Fact]
    public void TheConfirmKeyClosesASparsResultWithNoError()
    {
        BuildingTests.School();
        var battle = BattleManager.Instance;
        bool auto = battle.mAutoBattle;
        // the fight runs on engine time, the world clock running as on the map
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        var clock = TimeModel.Instance;
        var (stop, speed) = (clock.TimeStop, clock.PlayerTimeScale);
        try
        {
            (clock.TimeStop, clock.PlayerTimeScale) = (0, 1);
            var foe = BattleTests.Spar();
            // fought on auto from the prepare panel to its result; Space (the confirm key) closes the result and leaves the field
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelBattleOver>() != null, 20000));
            Engine.RunFrames(30);
            Engine.ClearLog();
            Engine.TapKey(KeyCode.Space);
            Engine.RunFrames(3);
            Assert.Null(BootedGame.Panel<PanelBattleOver>());
            Assert.Equal(BattleState.Exited, battle.BattleState);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
            // the fighters' cuts heal while game time runs (they lie in bed till then), and the notices of those days are
            // confirmed: the tests after find them well and the main screen uncovered
            var fighters = new[] { CharacterModel.Instance.GetLeader(), foe };
            Assert.True(BuildingTests.RunTime(() => fighters.All(c => !(c.InjuryMap?.Count > 0) && SchoolModel.Instance.GetWorkData(c.ID).Dispatch != DispatchType.Lying), 1500));
            Assert.True(ArchiveLoadTests.AnswerYesUntil(() => BootedGame.Panel<PanelPrompt>() == null));
        }
        finally
        {
            battle.ForceToExit();
            battle.mAutoBattle = auto;
            Time.timeScale = timeScale;
            (clock.TimeStop, clock.PlayerTimeScale) = (stop, speed);
        }
    }
}

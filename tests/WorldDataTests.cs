using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>The world's jobs on the shipped data alone, as a player plays them from a new game.</summary>
[Collection("Game")]
public class WorldDataTests
{
    readonly ITestOutputHelper output;
    public WorldDataTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>The entity's row on the map opens its detail; the row of the given interaction is clicked.</summary>
    static void Interact(MapEntityData entity, GeneralInteractionType type)
    {
        Engine.RunFrames(2);
        var mapRow = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == entity.ID);
        Assert.True(Engine.Click(mapRow.gameObject));
        var detail = BootedGame.Panel<PanelEntityDetail>();
        Assert.NotNull(detail);
        var rows = detail.GetComponentsInChildren<UIInteraction>();
        var row = rows.Single(u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)type);
        Assert.True(Engine.Click(row.gameObject));
    }

    static void WalkTo(string location, string region)
    {
        var map = MapModel.Instance;
        map.MoveTo(location, region);
        Assert.True(Engine.RunUntil(() => map.mUserData.RegionID == region && !map.IsMoving, 300));
    }

    [Fact]
    public void TheLeaderSparsWithADiscipleTakingABattlePillAndRestsOnHisTurn()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var battle = BattleManager.Instance;
        var leader = CharacterModel.Instance.GetLeader();
        var disciple = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.OfType<CharacterEntity>().First(e => e.TargetID != leader.ID
            && CharacterModel.Instance.GetPlayerChrIDList().Contains(e.TargetID) && e.LocationID == map.mUserData.LocationID && e.CheckState(EntityState.Normal));
        WalkTo(disciple.LocationID, disciple.RegionID);
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, "battle_pill", 1);
        int pills = backpack.GetItemAmount("battle_pill");
        bool auto = battle.mAutoBattle;
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        Engine.ClearLog();
        try
        {
            Interact(disciple, GeneralInteractionType.Compete);
            var prepare = BootedGame.Panel<PanelBattlePrepare>();
            Assert.NotNull(prepare);
            // the leader's row picks the pill from the backpack's battle medicines
            var pillBtn = prepare.GetComponentsInChildren<Button>(true).First(b => b.gameObject.name == "MedicineBtn" && b.interactable);
            Assert.True(Engine.Click(pillBtn.gameObject));
            var select = BootedGame.Panel<PanelSelectMedicine>();
            Assert.NotNull(select);
            Engine.RunFrames(1);
            Assert.True(Engine.Click(select.MedicineList.GetItem(0).gameObject));
            Assert.Null(BootedGame.Panel<PanelSelectMedicine>());
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = false;
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject));
            BattleEntity hero = null;
            bool CommandShown() => BootedGame.Panel<PanelBattle>()?.Container["CommandRoot"].Active == true;
            Assert.True(Engine.RunUntil(() => (hero = battle.GetEntityByChrID(leader.ID)) != null && battle.CurrentEntityID == hero.ID && CommandShown(), 3000));
            Assert.Equal(pills - 1, backpack.GetItemAmount("battle_pill")); // taken as the fight began
            // on his turn the leader rests: the battle goes on to the next turn
            var panel = BootedGame.Panel<PanelBattle>();
            Assert.True(Engine.Click(panel.CommonActionList.GetItem(0).gameObject));
            Assert.True(Engine.RunUntil(() => battle.CurrentEntityID != hero.ID || battle.IsCurrentState<BattleStateOver>(), 600));
            var lines = panel.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text).ToList();
            Assert.Contains(lines, l => l.Contains("运功调息"));
            Assert.Contains(lines, l => l.Contains("恢复"));
            Dump();
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            battle.ForceToExit();
            battle.mAutoBattle = auto;
            Time.timeScale = timeScale;
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
    }

    [Fact]
    public void WithAMapRoomBuiltTheLeaderPicksTheIslandOnTheLocationMapAndTravelsThere()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        if (BuildingModel.Instance.GetAnyBuildingByInfoID(12) == null)
            BuildingTests.Build(12, "19");
        if (MapModel.IsTraveling)
        {
            map.LeaveMap();
            Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == map.mGameData.HomeMapID && !map.IsMoving, 300));
        }
        Engine.ClearLog();
        map.Travel(); // the main screen's travel button
        var location = BootedGame.Panel<PanelLocation>();
        Assert.NotNull(location);
        var names = location.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Where(t => t.gameObject.name == "LocationName").ToList();
        Assert.Equal(3, names.Count);
        var island = names.Single(t => t.text == "轩").GetComponentInParent<Button>();
        Assert.True(island.interactable);
        Assert.True(Engine.Click(island.gameObject));
        var prepare = BootedGame.Panel<PanelTravelPrepare>();
        Assert.NotNull(prepare);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "OKBtn").gameObject));
        Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == "xuanyuandao" && !map.IsMoving, 300));
        Assert.Equal("wuchang", map.mUserData.RegionID);
        map.LeaveMap();
        Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == map.mGameData.HomeMapID && !map.IsMoving, 300));
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheHomeChestIsLookedAtAndOpenedAndItsSalveTaken()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var chest = MapEntityModel.Instance.GetEntityData("home_chest");
        WalkTo(chest.LocationID, chest.RegionID);
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int salve = backpack.GetItemAmount("salve");
        Engine.ClearLog();
        try
        {
            Interact(chest, GeneralInteractionType.Investigate); // its contents are told in the record
            Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("药膏(2)"));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Interact(chest, GeneralInteractionType.PutInAndTakeOut);
            var box = BootedGame.Panel<PanelPutInItem>();
            Assert.NotNull(box);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "PickAllBtn").gameObject));
            Assert.Equal(salve + 2, backpack.GetItemAmount("salve"));
            Assert.Empty(chest.GetBackpackList(false));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(box, "CloseBtn").gameObject));
            Dump();
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { UIManager.Instance.CloseUnique(PanelEnum.EntityDetail); }
    }
}

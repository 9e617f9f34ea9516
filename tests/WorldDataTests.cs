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

    /// <summary>The entity's row on the map opens its detail, whose interaction row that matches is clicked.</summary>
    static void Pick(MapEntityData entity, System.Func<UIInteraction, bool> match)
    {
        Engine.RunFrames(2);
        AnswerDialogs();
        var mapRow = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == entity.ID);
        Assert.True(Engine.Click(mapRow.gameObject));
        var detail = BootedGame.Panel<PanelEntityDetail>();
        Assert.NotNull(detail);
        Assert.True(Engine.Click(detail.GetComponentsInChildren<UIInteraction>().Single(match).gameObject));
    }

    internal static void Interact(MapEntityData entity, GeneralInteractionType type) =>
        Pick(entity, u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)type);

    internal static void InteractSpecial(MapEntityData entity, string id)
    {
        Pick(entity, u => u.Type == UIInteractionType.Special && u.SpecialInteractionID == id);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
    }

    internal static void WalkTo(string location, string region)
    {
        var map = MapModel.Instance;
        if (map.mUserData.LocationID != location && location == map.mGameData.HomeMapID)
        {
            map.LeaveMap();
            Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == location && !map.IsMoving, 300));
            Arrive();
        }
        map.MoveTo(location, region);
        Assert.True(Engine.RunUntil(() => map.mUserData.RegionID == region && !map.IsMoving, 300));
        Arrive();
    }

    /// <summary>
    /// The arrival that the map screen ends: a transfer sets the position at once and its arrival (the
    /// region's quests and events, the overview) comes when the screen has laid out the exits, 0.2 s
    /// later; a move ordered before that waits in the queue and the arrival it passes is skipped.
    /// </summary>
    internal static void Arrive()
    {
        Engine.RunFrames(1);
        Assert.True(Engine.RunUntil(() => !MapModel.Instance.IsAnimating(), 300));
    }

    /// <summary>A disciple at home up for a spar (one who sparred lately says no).</summary>
    static CharacterEntity SparringDisciple() => MapEntityModel.Instance.mUserData.mEntityDataDict.Values.OfType<CharacterEntity>().First(e =>
        e.TargetID != CharacterModel.Instance.mUserData.LeaderChrID && CharacterModel.Instance.GetPlayerChrIDList().Contains(e.TargetID)
        && e.LocationID == MapModel.Instance.mUserData.LocationID && e.CheckState(EntityState.Normal) && !e.TryGetTempValue(EntityTempValue.CompeteFlag, out _));

    [Fact]
    public void TheLeaderSparsWithADiscipleTakingABattlePillAndRestsOnHisTurn()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var battle = BattleManager.Instance;
        var leader = CharacterModel.Instance.GetLeader();
        var disciple = SparringDisciple();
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

    /// <summary>
    /// From home through the cart driver at the gate, the location map he offers and the travel
    /// preparation to the map's start; the rows of the disciples picked there join the party.
    /// </summary>
    internal static void TravelTo(string mapID, string initial, System.Func<int, bool> party = null)
    {
        var map = MapModel.Instance;
        if (map.mUserData.LocationID == mapID)
            return;
        if (MapModel.IsTraveling)
        {
            map.LeaveMap();
            Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == map.mGameData.HomeMapID && !map.IsMoving, 300));
        }
        var driver = MapEntityModel.Instance.GetEntityData("home_cart_driver");
        WalkTo(driver.LocationID, driver.RegionID);
        Interact(driver, GeneralInteractionType.Ride);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        var location = BootedGame.Panel<PanelLocation>();
        Assert.NotNull(location);
        var names = location.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Where(t => t.gameObject.name == "LocationName").ToList();
        Assert.Equal(4, names.Count); // 青, 轩, 武 and the school itself, where the party stands
        var pick = names.Single(t => t.text == initial).GetComponentInParent<Button>();
        Assert.True(pick.interactable);
        Assert.True(Engine.Click(pick.gameObject));
        var prepare = BootedGame.Panel<PanelTravelPrepare>();
        Assert.NotNull(prepare);
        if (party != null)
            foreach (var row in prepare.GetComponentsInChildren<UIChrItem>().Where(row => party(row.ChrID)))
                row.GetComponent<Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prepare, "OKBtn").gameObject));
        Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == mapID && !map.IsMoving, 300));
        Arrive();
        Assert.Equal(map.GetMapInfo(mapID).StartRegionID, map.mUserData.RegionID);
    }

    /// <summary>
    /// From a map away from home back to the school: the map's own cart driver's ride opens the location map,
    /// where the school is offered free to a party on a connected map, and the prompt is answered.
    /// </summary>
    internal static void RideHome()
    {
        var map = MapModel.Instance;
        var entities = MapEntityModel.Instance;
        string home = map.mGameData.HomeMapID;
        if (map.mUserData.LocationID == home)
            return;
        var driver = entities.mUserData.mEntityDataDict.Values.First(e => e.LocationID == map.mUserData.LocationID
            && entities.GetEntityInfo(e.InfoID).HaveFunctionValue(EntityFunctionType.CartDriver));
        WalkTo(driver.LocationID, driver.RegionID);
        Interact(driver, GeneralInteractionType.Ride);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        var location = BootedGame.Panel<PanelLocation>();
        Assert.NotNull(location);
        var school = location.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)
            .Single(t => t.gameObject.name == "LocationName" && t.text == map.GetMapInfo(home).GetName().Substring(0, 1)).GetComponentInParent<Button>();
        Assert.True(school.interactable);
        int money = ItemModel.Instance.GetMoney();
        Assert.True(Engine.Click(school.gameObject));
        BuildingTests.AnswerYes();
        Assert.True(Engine.RunUntil(() => map.mUserData.LocationID == home && !map.IsMoving, 300));
        Assert.Null(BootedGame.Panel<PanelLocation>());
        Assert.Equal(map.mGameData.stableInfoMap[home].Region, map.mUserData.RegionID);
        Assert.Equal(money, ItemModel.Instance.GetMoney()); // the ride home is free
        Assert.False(MapModel.IsTraveling);
    }

    [Fact]
    public void TheCartDriverAtTheGateTakesThePartyToTheIslandAndTheIslandsDriverBringsItHome()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        TravelTo("xuanyuandao", "轩");
        // the island's own cart driver takes the party home again
        RideHome();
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

    static readonly System.Reflection.FieldInfo ShownDialog = typeof(PanelDialog).GetField("CurData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    /// <summary>The dialog of the given ID once it shows; the world's other dialogs before it (a courtship's...) are answered with their last option.</summary>
    static PanelDialog Dialog(string id) => Engine.RunUntil(() =>
    {
        var open = BootedGame.Panel<PanelDialog>();
        if (open == null || open.ButtonList.Count == 0) return false;
        if (((DialogData)ShownDialog.GetValue(open)).DialogID == id) return true;
        Engine.Click(open.ButtonList.GetItem(open.ButtonList.Count - 1).gameObject);
        return false;
    }, 200) ? BootedGame.Panel<PanelDialog>() : null;

    static PanelDialog ArrestDialog() => Dialog(CriminalModel.Instance.mGameData.DialogID);

    /// <summary>Answers the dialogs the world has put up (a courtship's...) with their last option, as a player does before going on.</summary>
    static void AnswerDialogs()
    {
        for (int i = 0; i < 50 && BootedGame.Panel<PanelDialog>() is { } open && open.ButtonList.Count > 0; i++)
        {
            Engine.Click(open.ButtonList.GetItem(open.ButtonList.Count - 1).gameObject);
            Engine.RunFrames(1);
        }
    }

    [Fact]
    public void HittingAConstableBeforeHimIsFinedAndThenJailedUntilTheTermEnds()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var criminal = CriminalModel.Instance;
        TravelTo("xuanyuandao", "轩");
        var constable = MapEntityModel.Instance.GetEntityData("constable");
        WalkTo(constable.LocationID, constable.RegionID);
        ItemModel.Instance.AddMoney(50000, MsgShowType.None);
        Engine.ClearLog();
        try
        {
            // a blow before the law: the party is caught and may pay its fine
            Interact(constable, GeneralInteractionType.Hit);
            BuildingTests.AnswerYes();
            Assert.NotNull(ArrestDialog());
            int money = ItemModel.Instance.GetMoney();
            int fine = criminal.GetCriminalMoney();
            Assert.True(fine >= 5000 * map.mUserData.DispatchedChrIDList.Count); // 5 for the witnessed blow, each member
            Assert.True(Engine.Click(ArrestDialog().ButtonList.GetItem(0).gameObject));
            Assert.Equal(money - fine, ItemModel.Instance.GetMoney());
            Assert.Equal(0, criminal.GetCriminalMoney());
            Engine.RunFrames(2);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);

            // a second blow, and this time the party goes to jail for its term
            Interact(constable, GeneralInteractionType.Hit);
            BuildingTests.AnswerYes();
            Assert.NotNull(ArrestDialog());
            var dialog = ArrestDialog();
            Assert.Equal(3, dialog.ButtonList.Count); // the fine, jail, or resisting
            Assert.True(Engine.Click(dialog.ButtonList.GetItem(1).gameObject));
            Assert.Equal(("prison", "cell"), (map.mUserData.LocationID, map.mUserData.RegionID));
            Assert.True(BuildingTests.RunTime(() => criminal.mUserData.RemainingPrisonTerm < 0, 3000));
            Assert.Equal(("xuanyuandao", "dating"), (map.mUserData.LocationID, map.mUserData.RegionID));
            var left = BootedGame.Panel<PanelDialog>();
            Assert.True(left == null || ((DialogData)ShownDialog.GetValue(left)).DialogID != criminal.mGameData.DialogID); // not arrested again
            Dump();
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            AnswerDialogs();
            WalkTo(map.mGameData.HomeMapID, map.GetMapInfo(map.mGameData.HomeMapID).StartRegionID);
        }
    }

    [Fact]
    public void ATriggerListeningForTheOutcomeOfASparRunsWhenTheLeaderSparsWithADisciple()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var triggers = TriggerModel.Instance;
        var leader = CharacterModel.Instance.GetLeader();
        WalkTo(map.mGameData.HomeMapID, map.GetMapInfo(map.mGameData.HomeMapID).StartRegionID);
        var disciple = SparringDisciple();
        WalkTo(disciple.LocationID, disciple.RegionID);
        const string key = "world.spar.outcome";
        var ids = new[] { PlayerEvent.WinCompete, PlayerEvent.LoseCompete }.Select(e =>
        {
            string id = "world.spar." + e;
            var trigger = triggers.CreateTrigger(id, 0);
            trigger.mEvents.Add(TriggerTests.Function("{\"FuncType\":\"PlayerEvent\",\"ArgList\":[{\"fields\":[1,0,0],\"value\":" + (int)e + "}]}"));
            trigger.mActions.Add(TriggerTests.Function("{\"FuncType\":\"CacheGlobalObj\",\"ArgList\":[{\"fields\":[3,0,0],\"value\":\"" + key + "\"},{\"fields\":[1,1,0],\"value\":" + (int)e + "}]}"));
            triggers.SetTriggerState(id, true, true); // as the action that switches a trigger on does
            Assert.True(triggers.IsTriggerEnabled(id));
            return id;
        }).ToList();
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        Engine.ClearLog();
        try
        {
            Interact(disciple, GeneralInteractionType.Compete);
            Assert.True(Engine.RunUntil(() =>
            {
                if (BootedGame.Panel<PanelBattlePrepare>() is { } prepare)
                {
                    prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
                    Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject);
                }
                if (BootedGame.Panel<PanelBattleOver>() is { } over && BattleManager.Instance.IsCurrentState<BattleStateOver>())
                    Engine.Click(NewGameSetup.ButtonNamed(over, "CloseBtn").gameObject);
                return BattleManager.Instance.BattleState == BattleState.Exited && BootedGame.Panel<PanelBattlePrepare>() == null;
            }, 20000));
            // the outcome of the spar was the player event the one trigger waited on
            Assert.Contains(triggers.GetCacheObj(key), new object[] { (int)PlayerEvent.WinCompete, (int)PlayerEvent.LoseCompete });
            Dump();
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            Time.timeScale = timeScale;
            foreach (var id in ids)
            {
                triggers.SetTriggerState(id, false, true);
                triggers.GetAllTriggers().Remove(id);
            }
            triggers.RemoveCacheObj(key);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
    }
}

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

    /// <summary>
    /// The entity's row on the map opens its detail, whose interaction row that matches is clicked; an autosave
    /// that came due is waited out first (it holds the world at a stop while it writes, and a fight begun meanwhile
    /// would take that stop for the game's speed).
    /// </summary>
    static void Pick(MapEntityData entity, System.Func<UIInteraction, bool> match) =>
        Assert.True(Engine.Click(OpenDetail(entity).GetComponentsInChildren<UIInteraction>().Single(match).gameObject));

    /// <summary>The entity's detail, opened by a click on its row of the map screen (walked to first).</summary>
    internal static PanelEntityDetail OpenDetail(MapEntityData entity)
    {
        Engine.RunFrames(2);
        AnswerDialogs();
        WalkTo(entity); // after him, when he has walked on meanwhile
        Assert.True(ScreenTests.NoSaveRunning());
        var mapRow = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == entity.ID);
        Assert.True(Engine.Click(mapRow.gameObject));
        var detail = BootedGame.Panel<PanelEntityDetail>();
        Assert.NotNull(detail);
        return detail;
    }

    internal static void Interact(MapEntityData entity, GeneralInteractionType type) =>
        Pick(entity, u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)type);

    /// <summary>The backpack's item given to the character: its Give row opens the backpack list, where the item's row is picked.</summary>
    internal static void Give(MapEntityData entity, ItemData item)
    {
        Interact(entity, GeneralInteractionType.Give);
        var give = BootedGame.Panel<PanelSelectBackpack>();
        Assert.NotNull(give);
        Engine.RunFrames(2); // the backpack list lays out its rows
        var row = give.mItemList.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.name == "Name" && t.text == item.GetName()).transform.parent;
        Assert.True(Engine.Click(row.Find("button").gameObject));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
    }

    internal static void InteractSpecial(MapEntityData entity, string id)
    {
        Pick(entity, u => u.Type == UIInteractionType.Special && u.SpecialInteractionID == id);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
    }

    /// <summary>
    /// The party walks to the region: on the map it stands on, by a right click on the region in the map overview
    /// (it steps there while game time runs); away from home, to home first by the way out of where it is (GoHome).
    /// Other maps are reached by TravelTo.
    /// </summary>
    internal static void WalkTo(string location, string region)
    {
        var map = MapModel.Instance;
        if (map.mUserData.LocationID != location)
        {
            Assert.Equal(map.mGameData.HomeMapID, location);
            GoHome();
        }
        Walk(location, region);
    }

    /// <summary>The party walks to where the entity stands, after it when it has walked on meanwhile.</summary>
    internal static void WalkTo(MapEntityData entity)
    {
        for (int i = 0; i < 10 && !MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID); i++)
            WalkTo(entity.LocationID, entity.RegionID);
        Assert.True(MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID), entity.LocationID + "/" + entity.RegionID);
    }

    /// <summary>The party goes to the entity: by the cart to the map it is on (people travel between the cities), then on foot.</summary>
    internal static void GoTo(MapEntityData entity)
    {
        var map = MapModel.Instance;
        if (entity.LocationID != map.mGameData.HomeMapID)
            TravelTo(entity.LocationID, map.GetMapInfo(entity.LocationID).GetName().Substring(0, 1));
        WalkTo(entity);
    }

    /// <summary>A right click on the region's cell in the map overview: the party sets off there.</summary>
    internal static void RightClick(string location, string region)
    {
        var cell = BootedGame.Panel<PanelMapOverview>().GetComponentsInChildren<MapOverviewItem>().First(c => c.MapID == location && c.RegionInfo.ID == region);
        var click = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right };
        Assert.True(UnityEngine.EventSystems.ExecuteEvents.Execute(cell.gameObject, click, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler));
    }

    /// <summary>
    /// The region's cell in the map overview (of this map, or one its exits lead to) is right-clicked: the party
    /// steps there as game time runs (at the first speed, as a right click in a paused game sets; the speed the test
    /// had is put back after, the helpers that run game time set it directly, past the speed toggles). A question
    /// or talk that the world puts up on the way stops the walk: it is answered and the cell clicked again.
    /// </summary>
    internal static void Walk(string location, string region)
    {
        var map = MapModel.Instance;
        var time = TimeModel.Instance;
        int scale = time.PlayerTimeScale;
        try
        {
            time.PlayerTimeScale = 1;
            for (int i = 0; i < 10 && !(map.IsPlayerPosition(location, region) && !map.IsAnimating()); i++)
            {
                Arrive();
                AnswerDialogs();
                if (BootedGame.Panel<PanelQuestMessage>() is { } talk)
                    Engine.Click(talk.gameObject);
                if (map.IsPlayerPosition(location, region))
                    continue;
                if (map.GetRegionInfo(location, region).CheckAttributes(RegionAttributes.NeedExplore) && !map.IsRegionExplored(location, region))
                {
                    // a region not yet explored is no target on the overview (the wudao tower's rooms): the map screen's
                    // exits are clicked one by one on the way there
                    StepTowards(location, region);
                    continue;
                }
                ScreenTests.NoSaveRunning(); // an autosave (as many frames as its task takes) is waited out before the click, as a player does
                RightClick(location, region);
                int still = 0;
                Engine.RunUntil(() => map.IsPlayerPosition(location, region) && !map.IsAnimating() || (map.IsAnimating() ? still = 0 : ++still) > 30, 3000);
            }
        }
        finally { time.PlayerTimeScale = scale; }
        Assert.True(map.IsPlayerPosition(location, region), map.mUserData.LocationID + "/" + map.mUserData.RegionID + " -> " + location + "/" + region);
        Arrive();
    }

    /// <summary>The map screen's exit on the shortest way to the region (of the map the party stands on) is clicked, and the party steps there.</summary>
    static void StepTowards(string location, string region)
    {
        var map = MapModel.Instance;
        string here = map.mUserData.RegionID;
        var came = new System.Collections.Generic.Dictionary<string, (string from, int direction)>();
        var queue = new System.Collections.Generic.Queue<string>(new[] { here });
        while (queue.Count > 0 && !came.ContainsKey(region))
        {
            string at = queue.Dequeue();
            foreach (var e in map.GetRegionInfo(location, at).ExitInfoList.Where(e => e.LocationID == location && e.RegionID != here && !came.ContainsKey(e.RegionID)))
            {
                came[e.RegionID] = (at, e.Direction);
                queue.Enqueue(e.RegionID);
            }
        }
        Assert.True(came.ContainsKey(region), "no way to " + region);
        string step = region;
        while (came[step].from != here)
            step = came[step].from;
        Engine.RunFrames(2);
        var exit = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIRegionItem>().First(i => i.Direction == came[step].direction);
        Assert.True(Engine.Click(exit.gameObject));
        Assert.True(BuildingTests.RunUntilNotSaving(() => map.IsPlayerPosition(location, step) && !map.IsAnimating(), 300));
    }

    /// <summary>
    /// The party goes home from where it is, by the way out that each place offers: the prison lets it out on the
    /// island when its term ends, the wudao tower's gate in the start room leads out to the island, the mountain path's
    /// first region opens on the school's gate, and a city's cart driver rides home (RideHome).
    /// </summary>
    internal static void GoHome()
    {
        var map = MapModel.Instance;
        string home = map.mGameData.HomeMapID;
        var criminal = CriminalModel.Instance;
        if (map.IsPlayerPosition(criminal.mGameData.PrisonRegion[0], criminal.mGameData.PrisonRegion[1]))
            Assert.True(BuildingTests.RunTime(() => criminal.mUserData.RemainingPrisonTerm < 0 && !map.IsAnimating(), 5000));
        var tower = WudaoModel.Instance;
        if (map.mUserData.LocationID == tower.mGameData.MapID)
        {
            var gate = tower.mUserData.CreatedEntityIDList.Select(MapEntityModel.Instance.GetEntityData).First(e => e?.InfoID == tower.mGameData.GateID);
            WalkTo(gate);
            InteractSpecial(gate, "wudao_leave");
            BuildingTests.AnswerYes();
            Arrive();
        }
        if (map.mUserData.LocationID == home)
            return;
        if (map.GetCurLocation().RegionDataDict.Values.Any(r => r.ExitInfoList.Any(e => e.LocationID == home)))
            Walk(home, map.mGameData.HomeExitRegionID);
        else
            RideHome();
        Assert.False(MapModel.IsTraveling);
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

    [Fact]
    public void TheLeaderSparsWithADiscipleTakingABattlePillAndRestsOnHisTurn()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var battle = BattleManager.Instance;
        var leader = CharacterModel.Instance.GetLeader();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        // the pill is bought from the island's shopkeeper; home, it goes from the vault into the backpack
        ShopTests.Buy(("battle_pill", 1));
        ItemTests.Pack("battle_pill");
        int pills = backpack.GetItemAmount("battle_pill");
        var disciple = BattleTests.SparringDisciple();
        WalkTo(disciple);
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
    /// preparation to the map's start; the rows of the disciples picked there join the party, and
    /// prepared is handed the preparation screen before its OK.
    /// </summary>
    internal static void TravelTo(string mapID, string initial, System.Func<int, bool> party = null, System.Action<PanelTravelPrepare> prepared = null)
    {
        var map = MapModel.Instance;
        if (map.mUserData.LocationID == mapID)
            return;
        if (MapModel.IsTraveling)
            GoHome();
        var driver = MapEntityModel.Instance.GetEntityData("home_cart_driver");
        WalkTo(driver);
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
        prepared?.Invoke(prepare);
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
        WalkTo(driver);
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
        Arrive();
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
        WalkTo(chest);
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int salve = backpack.GetItemAmount("salve");
        Engine.ClearLog();
        try
        {
            var records = RecordModel.Instance.mUserData.RecordList;
            var last = records.Last();
            Interact(chest, GeneralInteractionType.Investigate); // its description and its contents are told in the record
            Assert.Equal("一口寻常的木箱，可存放杂物。", records[records.IndexOf(last) + 1].Text); // (was a blank line)
            Assert.Contains(records, r => r.Text.Contains("药膏(2)"));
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
        WalkTo(constable);
        ItemModel.Instance.AddMoney(50000, MsgShowType.None); // a give: the fines are far beyond a new game's purse and what play earns here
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
        var disciple = BattleTests.SparringDisciple();
        WalkTo(disciple);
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

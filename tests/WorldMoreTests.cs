using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>The other world systems: fairylands, invasions, obstacles, and the poison room's building screen.</summary>
[Collection("Game")]
public class WorldMoreTests
{
    public WorldMoreTests(BootedGame game) { }

    /// <summary>A script action as trigger files keep it: each argument is "fields": [ValueType, ParamIndex, SortIdx] and its "value".</summary>
    static CustomFunction Action(string funcType, params (int type, string value)[] args) => CustomFunction.Convert(JsonMapper.ToObject<JsonData>(
        "{\"FuncType\":\"" + funcType + "\",\"ArgList\":[" + string.Join(",", args.Select((a, i) => "{\"fields\":[" + a.type + "," + i + ",0],\"value\":" + a.value + "}")) + "]}"));

    /// <summary>Runs a trigger whose actions cache the realm's ID and call the named trigger command on it, as quest triggers do.</summary>
    static void RunFairylandCommand(string command)
    {
        var triggers = TriggerModel.Instance;
        var trigger = triggers.CreateTrigger("world.fairyland", 0);
        trigger.mActions.Add(Action("CacheObjWithStringKey", (3, "\"fairyId\""), (3, "\"fairy_cave\"")));
        trigger.mActions.Add(Action("ExecuteFunction", (3, "\"" + command + "\"")));
        var context = ContextModel.Instance.GetContext();
        try { triggers.ExecuteAction(trigger, context); }
        finally
        {
            triggers.GetAllTriggers().Remove("world.fairyland");
            ContextModel.Instance.Recycle(context);
        }
    }

    static bool FairylandIs(FairylandState state)
    {
        var context = ContextModel.Instance.GetContext();
        var result = FunctionModel.Instance.Execute(Action("CheckFairylandState", (3, "\"fairy_cave\""), (1, ((int)state).ToString())), context);
        bool value = result.BoolValue;
        FunctionModel.Instance.RecycleReturnData(result);
        ContextModel.Instance.Recycle(context);
        return value;
    }

    [Fact]
    public void AFinishedFairylandClosesWhileThePartyIsAwayAndReopensAfterItsInterval()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var fairy = FairylandModel.Instance;
        var map = MapModel.Instance;
        Assert.DoesNotContain(map.mUserData.LocationID, fairy.GetFairylandInfo("fairy_cave").ResetMapIDList); // the party is outside the realm
        Engine.ClearLog();
        RunFairylandCommand("OpenFairyLand");
        Assert.True(FairylandIs(FairylandState.Open));
        RunFairylandCommand("FinishFairyLand");
        Assert.True(FairylandIs(FairylandState.Finish));
        // the next quarter closes it (the party is elsewhere); ResetInternal quarters later it resets and opens again
        int quarters = TimeModel.Instance.TotalQuarters;
        Assert.True(BuildingTests.RunTime(() => FairylandIs(FairylandState.Close), 200));
        int closedAt = fairy.GetFairylandData("fairy_cave").ResetTime - fairy.GetFairylandInfo("fairy_cave").ResetInternal;
        Assert.True(closedAt > quarters);
        Assert.True(BuildingTests.RunTime(() => FairylandIs(FairylandState.Open), 400));
        Assert.True(TimeModel.Instance.TotalQuarters >= closedAt + 4);
        Assert.True(map.mUserData.MapFlags.ContainsKey("fairy_cave_open")); // the reset sets the realm's map flags
        var records = RecordModel.Instance.mUserData.RecordList.Select(r => r.Text).ToList();
        Assert.True(records.LastIndexOf(LocalizationManager.Instance.GetText("95203")) > records.LastIndexOf(LocalizationManager.Instance.GetText("95202"))); // closed, then reset
        BuildingTests.AnswerYes(); // the reset's notice
        Assert.Empty(BuildingTests.ErrorsFrom("Fairyland", "TriggerFunction"));
        map.RemoveFlag("fairy_cave_open");
    }

    [Fact]
    public void HostileRobbersInvadeAndAnUndefendedSchoolPaysForIt()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var school = SchoolModel.Instance;
        var alliances = AllianceModel.Instance;
        string robbers = alliances.mGameData.RobberAllianceID;
        Assert.True(alliances.GetAllianceData(robbers).CanInvade()); // the new game's start made them hostile
        Engine.ClearLog();
        // the invasion check comes every InvadeIntervalMin..Max quarters (480..960; 2/3 quarter a frame):
        // first the rumour (a prompt), eight quarters later the robbers are at the gate; this test answers them itself
        Assert.True(BuildingTests.RunTime(() => school.mUserData.PrepareInvade, 1500, answerRobbers: false));
        Assert.True(BuildingTests.RunTime(() => BootedGame.Panel<PanelInvade>() != null, 400, answerRobbers: false));
        var invade = BootedGame.Panel<PanelInvade>();
        var intruders = (List<int>)typeof(PanelInvade).GetField("IntruderList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(invade);
        Assert.Equal("bandit", CharacterModel.Instance.GetChrByID(intruders.Single()).InfoID);
        int money = ItemModel.Instance.GetMoney();
        // fleeing leaves the school undefended: it loses a share of its money, and the robbers leave
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(invade, "EscapeBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelInvade>());
        Assert.Equal(money - (int)(money * school.mGameData.NoDefendMoneyRatio), ItemModel.Instance.GetMoney());
        Assert.Null(CharacterModel.Instance.GetChrByID(intruders[0]));
        BuildingTests.AnswerYes();
        Assert.Empty(BuildingTests.ErrorsFrom("SchoolModel", "AllianceModel", "PanelInvade"));
    }

    [Fact]
    public void DebrisOrderedClearedIsClearedByADiscipleAndItsGoodsReachTheVault()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var obstacles = ObstacleModel.Instance;
        string home = MapModel.Instance.mGameData.HomeMapID;
        // the new game left debris in home region 1, which takes the region
        var debris = obstacles.GetAllObstacles().Values.First();
        var entity = MapEntityModel.Instance.GetEntityData(debris.EntityID);
        Assert.Equal((home, "1"), (entity.LocationID, entity.RegionID));
        var menu = BuildingTests.RegionMenu("1"); // its menu on the small map offers no Build
        Assert.False(NewGameSetup.ButtonNamed(menu, "BuildBtn").gameObject.activeSelf);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(menu, "Button").gameObject)); // the menu's backdrop closes it
        UIManager.Instance.Close(BootedGame.Panel<PanelSmallMap>());
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        int wood = vault.GetItemAmount("wood");
        int Trees() => ForestModel.Instance.GetAreaData("area_home").ObjMapList[0]["tree"];
        int trees = Trees();
        Engine.ClearLog();
        // investigating it opens its screen; Clear orders it cleared
        WorldDataTests.WalkTo(entity);
        WorldDataTests.Interact(entity, GeneralInteractionType.Investigate);
        var panel = BootedGame.Panel<PanelObstacle>();
        Assert.NotNull(panel);
        Assert.Equal("坍塌屋舍留下的碎砖烂瓦，清理之后方可建造。", panel.Container["DescText"].TextMeshProUGUI.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "ClearBtn").gameObject));
        Assert.True(debris.NeedClear);
        // a disciple whose schedule has only clearing on goes to it, and time runs until it is gone
        int chrID = CharacterModel.Instance.GetPlayerChrIDList().First(id => id != CharacterModel.Instance.GetLeader().ID);
        SocialTests.ScheduleOnly(chrID, DispatchType.Clear);
        try
        {
            Assert.True(BuildingTests.RunTime(() => debris.ChrList.Contains(chrID), 400));
            Assert.True(BuildingTests.RunTime(() => obstacles.GetObstacleData(debris.EntityID) == null, 3000));
        }
        finally { SocialTests.ScheduleAll(chrID); }
        Assert.Null(MapEntityModel.Instance.GetEntityData(debris.EntityID));
        // what lay in it goes to the vault, beside a wood for each tree the school's idle woodcutters cut in its woodland meanwhile
        Assert.Equal(wood + 2 + trees - Trees(), vault.GetItemAmount("wood"));
        Assert.Null(BootedGame.Panel<PanelObstacle>()); // its screen closes
        Assert.NotEqual((int)DispatchType.Clear, (int)SchoolModel.Instance.GetWorkData(chrID).Dispatch);
        Assert.Empty(BuildingTests.ErrorsFrom("Obstacle", "ScheduleModel"));
        obstacles.CreateInitObstacles(); // the world as the new game left it, for the tests after (only a new game places debris)
    }

    [Fact]
    public void ThePoisonRoomBuildingOpensItsOwnScreen()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.PoisonRoom, "22");
        Engine.ClearLog();
        BuildingTests.OpenBuilding(room.ID); // its row in the school overview
        var panel = BootedGame.Panel<PanelPoisonRoom>();
        Assert.NotNull(panel);
        Assert.Null(BootedGame.Panel<PanelMakePoison>());
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

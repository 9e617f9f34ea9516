using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class QuestTests
{
    readonly ITestOutputHelper output;
    public QuestTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    [Fact]
    public void RegionQuestStartsWhenThePartyWalksIntoItsRegionAfterTheRideAndEndsWithItsReward()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var quests = QuestModel.Instance;
        var map = MapModel.Instance;
        int prestige = SchoolModel.Instance.GetPrestige();
        // the cart takes the party to 青; on the overview the party walks east to region 5, where nothing waits
        WorldDataTests.TravelTo("initialmap0", "青");
        var overview = BootedGame.Panel<PanelMapOverview>();
        MapOverviewItem Region(string id) => overview.GetComponentsInChildren<MapOverviewItem>().Single(i => i.MapID == "initialmap0" && i.RegionInfo.ID == id);
        JobGapsATests.WalkByRightClick(Region("5"), "5");
        Assert.False(quests.IsQuestProcessing("q_visit"));
        ClickThroughTalks(); // the world's news of the days on the road (an arrival during a talk starts nothing)
        // one region on, the arrival starts the quest whose first stage waits there
        JobGapsATests.WalkByRightClick(Region("6"), "6");
        Assert.True(quests.IsQuestProcessing("q_visit"));
        Assert.Contains("有人来拜山。", ClickThroughTalks(() => quests.IsQuestOver("q_visit")));
        Assert.True(quests.IsQuestOver("q_visit")); // its end stage pays the prestige
        Assert.Equal(prestige + 10, SchoolModel.Instance.GetPrestige());
        // back to 5 and in again: an ended quest is not started again
        JobGapsATests.WalkByRightClick(Region("5"), "5");
        JobGapsATests.WalkByRightClick(Region("6"), "6");
        Assert.DoesNotContain("有人来拜山。", ClickThroughTalks());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome(); // by the path's first region into the school's gate
    }

    /// <summary>
    /// The player clicks through the talks on screen until none is left and what is awaited has come; gives
    /// the lines that the talks showed.
    /// </summary>
    internal static System.Collections.Generic.List<string> ClickThroughTalks(System.Func<bool> awaited = null)
    {
        var shown = new System.Collections.Generic.List<string>();
        Assert.True(Engine.RunUntil(() =>
        {
            var p = BootedGame.Panel<PanelQuestMessage>();
            if (p != null)
            {
                shown.AddRange(p.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
                Engine.Click(p.gameObject);
            }
            return p == null && (awaited == null || awaited());
        }, 300), string.Join(", ", UnityEngine.Object.FindObjectsOfType<PanelBase>().Where(p => p.isOpen).Select(p => p.name)));
        return shown;
    }

    [Fact]
    public void RandomQuestIsGeneratedAsTimePassesAndPlaysOut()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        int done = SchoolModel.Instance.mUserData.RandomQuestCount;
        // every check interval the model draws a quest from the enabled ones; this one starts at once
        // (a rumour record), plays its single stage as a message and ends
        Assert.True(BuildingTests.RunTime(() => SchoolModel.Instance.mUserData.RandomQuestCount > done, 2000));
        Dump();
        var records = RecordModel.Instance.mUserData.RecordList;
        Assert.Contains(records, r => r.Text.Contains("后山有猛虎"));
        Assert.Contains(records, r => r.Text.Contains("不攻自破"));
        Assert.DoesNotContain(records, r => r.Text.StartsWith("几天后")); // told in the same quarter as the rumour
        Assert.DoesNotContain(RandomQuestModel.Instance.GetAllQuestDataMap().Values, q => q.InfoID == "rq_rumor");
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void BountyBoardPostsATargetWhoseKillIsPaidAtTheOfficer()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        var bounty = BountyModel.Instance;
        // the board fills as time passes: a wanted bandit stands at the bounty's place
        Assert.True(BuildingTests.RunTime(() => bounty.mUserData.BountyDataMap.Count > 0, 200));
        var data = bounty.mUserData.BountyDataMap.Values.First();
        var target = MapEntityModel.Instance.GetEntityData(data.TargetEntityID);
        Assert.Equal(("initialmap0", "7"), (target.LocationID, target.RegionID));
        Assert.StartsWith("缉拿山贼", data.GetDesc());
        Assert.DoesNotContain("{0}", data.GetDesc());
        // the party waits by the bandit until the board is due for its next bounty, and strikes him down in the
        // day's last quarter (the game paused, the fight stops the clock): the board posts the next at midnight
        var time = TimeModel.Instance;
        WorldDataTests.TravelTo("initialmap0", "青");
        // his 气血 and 攻击 carry his basic skills and talents as the challenger's do: 100 + his years (30 when posted) × half
        // his 根骨, 1 a level of 基本内功; 1.5 a point of 臂力, 2 a level of 基本拳法 (with no talents they read 101 and 6)
        var (hp, attack) = CompetitionTests.Shown(target);
        CompetitionTests.HasHisYearsHp(target, hp);
        Assert.InRange(attack, 10, 24);
        WorldDataTests.WalkTo(target);
        Assert.True(BuildingTests.RunTime(() => time.TotalQuarters + 1 >= bounty.mUserData.NextBountyTime && time.TotalQuarters % 96 == 95
            && MapModel.Instance.IsPlayerPosition(target.LocationID, target.RegionID), 3000));
        StrikeDown(target);
        // the bandit is worth under 10 经验, yet the fight gives each of the party some 潜力
        Assert.DoesNotContain("0", Gains.Where((_, i) => i % 2 == 1)); // each row: 经验, 潜力
        int money = ItemModel.Instance.GetMoney();
        Assert.Empty(bounty.mUserData.BountyDataMap);
        Assert.Equal(50, bounty.mUserData.UnClaimedMoney);
        Assert.True(BuildingTests.RunTime(() => bounty.mUserData.BountyDataMap.Count > 0, 10));
        Assert.Equal(0, time.TotalQuarters % 96); // the day's first quarter
        string postedOn = BootedGame.Panel<PanelMap>().DateText.text; // the new day, as the map tells it
        // the reward waits to be claimed from the officer on the island
        var map = MapModel.Instance;
        WorldDataTests.GoHome();
        WorldDataTests.TravelTo("xuanyuandao", "轩");
        var officer = MapEntityModel.Instance.GetEntityData("bounty_officer");
        WorldDataTests.WalkTo(officer);
        int prestige = SchoolModel.Instance.GetPrestige();
        WorldDataTests.Interact(officer, GeneralInteractionType.Talk);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Dump();
        Assert.Equal(money + 50, ItemModel.Instance.GetMoney());
        Assert.Equal(prestige + 10, SchoolModel.Instance.GetPrestige()); // the bounty's prestige (it paid none)
        Assert.Contains("门派声望增加10。", CharacterInteractionTests.Records());
        Assert.Equal(0, bounty.mUserData.UnClaimedMoney);
        Assert.Contains("获得潜能20点。", CharacterInteractionTests.Records()); // the party's share of the reward
        // the board in the officer's hall dates the new bounty on the day the map told
        WorldDataTests.Interact(MapEntityModel.Instance.GetEntityData("bounty_board"), GeneralInteractionType.Investigate);
        var board = BootedGame.Panel<PanelBountyBoard>();
        Assert.NotNull(board);
        Assert.Equal(postedOn, board.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.name == "DateText").text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(board, "CloseBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelBountyBoard>());
        Assert.Equal("官府张贴悬赏告示的木榜，缉拿的要犯与赏银都写在上面。", // the board's detail tells what it is (it was blank)
            BootedGame.Panel<PanelEntityDetail>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.name == "Introduction").text);
        Assert.Equal(new[] { "[1].查看" }, // a notice board, no chest: no 存取 row (it took goods in)
            BootedGame.Panel<PanelEntityDetail>().mInteractionList.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where(t => t.name == "Name").Select(t => t.text));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome(); // by the island's cart driver
    }

    /// <summary>A bounty's target: the party goes out and strikes him down, then finishes him off where he lies (the party stays there).</summary>
    internal static void StrikeDown(MapEntityData target)
    {
        WorldDataTests.TravelTo("initialmap0", "青");
        WorldDataTests.WalkTo(target);
        WorldDataTests.Interact(target, GeneralInteractionType.Hit);
        BuildingTests.AnswerYes();
        Assert.True(FightOut(), BattleManager.Instance.BattleState + " " + BattleManager.Instance.currentState?.GetType().Name + " | open: "
            + string.Join(",", UnityEngine.Object.FindObjectsOfType<PanelBase>().Where(p => p.isOpen).Select(p => p.name)));
        Assert.True(target.CheckState(EntityState.Comatose));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        WorldDataTests.Interact(target, GeneralInteractionType.Hit);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
    }

    /// <summary>The 经验 and 潜力 of each row of the last fight's result screen, as FightOut saw it.</summary>
    internal static string[] Gains;

    /// <summary>The fight the blow starts, as the battle prepare screen offers it: fought out in auto battle.</summary>
    internal static bool FightOut()
    {
        float timeScale = Time.timeScale;
        Time.timeScale = 1f;
        try
        {
            bool prepared = false;
            return Engine.RunUntil(() =>
            {
                if (BootedGame.Panel<PanelBattlePrepare>() is { } prepare && (prepared = true))
                {
                    prepare.GetComponentsInChildren<UnityEngine.UI.Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
                    Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject);
                }
                if (BootedGame.Panel<PanelBattleOver>() is { } over && BattleManager.Instance.IsCurrentState<BattleStateOver>())
                {
                    Gains = over.MsgList.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where(t => t.name is "ExpValue" or "PotentialValue").Select(t => t.text).ToArray();
                    Engine.Click(NewGameSetup.ButtonNamed(over, "CloseBtn").gameObject);
                }
                return prepared && BattleManager.Instance.BattleState == BattleState.Exited && BootedGame.Panel<PanelBattlePrepare>() == null;
            }, 20000);
        }
        finally { Time.timeScale = timeScale; }
    }
}

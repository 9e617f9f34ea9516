using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class CompetitionTests
{
    public CompetitionTests(BootedGame game) { }

    /// <summary>Lets game time run (as the player's play speed does) until the condition holds.</summary>
    public static bool RunGameTimeUntil(Func<bool> condition, int maxFrames = 400) => BuildingTests.RunTime(condition, maxFrames);

    /// <summary>The 气血 and 攻击 a foe's character detail shows, opened by his portrait in his entity detail (the rows
    /// refresh once a second).</summary>
    internal static (int hp, int attack) Shown(MapEntityData foe)
    {
        var entity = WorldDataTests.OpenDetail(foe);
        Assert.True(Engine.Click(entity.transform.Find("InfoRoot/CharacterInfo").GetComponentInChildren<UnityEngine.UI.Button>(true).gameObject));
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        Engine.RunFrames(70);
        int Row(CharacterPropertyType property) => int.Parse(detail.GetComponentsInChildren<UIPropertyItem>(true).First(r => r.ChrProperty == property).Text.text);
        var shown = (Row(CharacterPropertyType.HP), Row(CharacterPropertyType.Atk));
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        return shown;
    }

    /// <summary>A foe's shown 气血 is at least 100 + his years × half of 根骨 5 and 1 a level of 基本内功 (his modifiers
    /// may add to 根骨; a later foe's levels are higher).</summary>
    internal static void HasHisYearsHp(MapEntityData foe, int hp)
    {
        var man = foe.GetTarget<Character>();
        Assert.True(hp >= 100 + man.GetRealAge() * 5 / 2 + man.GetMartialSkillDataByID("basic0").Lvl, $"气血 {hp}");
    }

    [Fact]
    public void AChallengerComesWhenDueAndLeavesBeaten()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var challenge = ChallengeModel.Instance;
        Engine.ClearLog();
        // the first challenger comes a day into the game, then one every Interval quarters (960, ten days; 2/3 quarter a frame)
        Assert.True(RunGameTimeUntil(() => !string.IsNullOrEmpty(challenge.mUserData.EntityID), 1700));
        var data = challenge.mGameData;
        var challenger = MapEntityModel.Instance.GetEntityData(challenge.mUserData.EntityID);
        Assert.Equal(data.StartLocationID, challenger.LocationID);
        Assert.Equal(data.StartRegionID, challenger.RegionID);
        Assert.True(challenge.mUserData.EndTime > TimeModel.Instance.TotalQuarters);

        // the party rides out to him and takes up his challenge: the duel, won or lost, ends it
        WorldDataTests.TravelTo(challenger.LocationID, MapModel.Instance.GetMapInfo(challenger.LocationID).GetName().Substring(0, 1));
        WorldDataTests.WalkTo(challenger);
        QuestTests.ClickThroughTalks(); // the news of the road
        WorldDataTests.OpenDetail(challenger);
        CharacterInteractionTests.TellsAGrownAge(challenger.GetTarget<Character>()); // his detail tells a grown man's age
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        // his 气血 and 攻击 carry his basic skills, levels 1 to 3 as a new disciple's, and his talents, drawn as the world's
        // men and the gate's applicants get theirs (28 points, 5 to 10 each): 100 + his years (25 when he set out) × half his
        // 根骨, and 1 a level of 基本内功; 1.5 a point of 臂力, 3 of his 长拳 and 2 a level of 基本拳法 (with no talents they
        // read 101 and 7)
        var (hp, attack) = Shown(challenger);
        HasHisYearsHp(challenger, hp);
        Assert.InRange(attack, 13, 27);
        WorldDataTests.Interact(challenger, GeneralInteractionType.Compete);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        var records = RecordModel.Instance.mUserData.RecordList;
        var last = records.LastOrDefault(); // the list holds its newest 120, so a count taken now may not grow
        Assert.True(QuestTests.FightOut());
        Assert.Contains("获得潜能20点。", records.Skip(records.IndexOf(last) + 1).Select(r => r.Text)); // the party's share of the win (it read 获得潜能0点。)
        Assert.Equal(-1, challenge.mUserData.EndTime);
        Assert.Empty(challenge.mUserData.EntityID);
        Assert.DoesNotContain(Engine.GetLog(), e => e.type == LogType.Exception && e.stackTrace.Contains("ChallengeModel"));
        WorldDataTests.GoHome();
    }

    [Fact]
    public void AFestivalOpensInItsWindowAndPlaysWhereItIsHeld()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var festival = FestivalModel.Instance;
        Assert.True(festival.TryGetFestivalInfo(1, out var info));
        Engine.ClearLog();
        Assert.True(RunGameTimeUntil(() => festival.IsFestivalStarted(1), 200)); // dawn comes (a day is 144 frames)
        Assert.InRange(int.Parse(Regex.Match(festival.GetCurrentFestivalText(), @"（尚余(\d+)刻）").Groups[1].Value), 1, 95); // a daily window
        Assert.Contains(info.GetName(), festival.GetCurrentFestivalText());
        bool Traced() => BootedGame.Panel<PanelTraceLog>().GetComponentsInChildren<UITrackingEntry>(true)
            .Any(e => e.gameObject.activeSelf && e.Type == TrackingType.Festival && e.IntID == 1);
        Assert.True(Traced()); // the trace log lists it

        var map = MapModel.Instance;
        // the party rides out and walks to where the festival is held
        WorldDataTests.TravelTo(info.MapID, map.GetMapInfo(info.MapID).GetName().Substring(0, 1));
        WorldDataTests.WalkTo(info.MapID, info.RegionID);
        for (int day = 0; day < 2; day++) // the scene plays on arrival in the window, else (and the next day) at dawn there
        {
            Assert.True(RunGameTimeUntil(() => festival.IsFestivalStarted(1) && festival.mUserData.FestivalDataMap[1].Triggered, 200));
            int rolls = festival.mUserData.SunriseRandomValues.Count;
            Assert.True(Engine.RunUntil(() => // the party watches the scene to its end
            {
                var scene = BootedGame.Panel<PanelQuestMessage>();
                if (scene != null) Engine.Click(scene.gameObject);
                return scene == null;
            }, 300));
            Assert.Equal(rolls - 1, festival.mUserData.SunriseRandomValues.Count); // its reward was rolled
            Assert.True(RunGameTimeUntil(() => !festival.IsFestivalStarted(1), 200)); // the window closes
            Assert.False(Traced());
        }
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome();
    }

    [Fact]
    public void TheWulinHostOffersNoStartBeforeTheGathering()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var wulin = WulinCompetitionModel.Instance;
        Assert.False(FestivalModel.Instance.IsFestivalStarted(7)); // the gathering's festival is not on
        var host = MapEntityModel.Instance.GetEntityData(wulin.mGameData.HostEntityID); // he travels between the cities (his AI): the party goes to him
        WorldDataTests.TravelTo(host.LocationID, MapModel.Instance.GetMapInfo(host.LocationID).GetName().Substring(0, 1));
        WorldDataTests.WalkTo(host);
        Engine.ClearLog();
        WorldDataTests.InteractSpecial(host, "wulin_start"); // the player asks the host to begin
        Engine.RunFrames(30);
        Assert.Null(BootedGame.Panel<PanelQuestMessage>()); // nothing is told, nothing begins
        Assert.Equal(WulinCompetitionModel.CompetitionState.NotStarted, wulin.mUserData.State);
        Assert.Empty(wulin.mUserData.TeamDataMap);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.GoHome(); // by the cart driver of the map the host was on
    }
}

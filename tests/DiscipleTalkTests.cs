using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class DiscipleTalkTests
{
    readonly ITestOutputHelper output;
    public DiscipleTalkTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    // The disciples' tree (DAI*): with game time running, a disciple whose interaction is due
    // draws a joke on its own tree (DAIActionJoke) and jokes with a schoolmate in the player's region:
    // the cooldown starts, both think better of each other, both keep a record of it, the player
    // reads it, and the joker gains in 'contact' (School.EnrollActionList[Talk], nature factors).
    [Fact]
    public void ADueDiscipleJokesWithASchoolmateInThePlayersRegion()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.True(BuildingTests.RunTime(() => TimeModel.Instance.TotalMinutes % 1440 is >= 540 and < 1020, 3000));
        var chars = CharacterModel.Instance;
        var socials = SocialContactModel.Instance;
        var map = MapModel.Instance.mUserData;
        string region = map.RegionID;
        var ids = chars.GetPlayerChrIDList().ToList();
        var pairs = ids.SelectMany(a => ids.Where(b => b != a).Select(b => (a, b))).ToList();
        var last = pairs.ToDictionary(p => p, p => socials.GetSocialData(p.a).GetImpression(p.b));
        var told = new List<(int chr, SocialRecord record)>();
        int now = 0;
        string place = null; // the map's and region's names at the joke (a region is named after debris while it lies there)
        System.Action<int, SocialRecord> listen = (id, r) =>
        {
            if (told.Count == 0 && r.Text == "60088" && MapEntityModel.Instance.GetEntityByChrID(id) is MapEntityData e && MapModel.Instance.IsPlayerPosition(e.LocationID, e.RegionID) && !MapModel.Instance.IsAnimating())
            {
                told.Add((id, r));
                now = TimeModel.Instance.TotalMinutes;
                place = MapModel.Instance.GetMapInfo(map.LocationID).GetName() + "|" + MapModel.Instance.GetRegionInfo(map.LocationID, map.RegionID).GetName();
            }
            else if (told.Count == 1 && r.Text == "60089")
                told.Add((id, r));
        };
        var records = RecordModel.Instance.mUserData.RecordList;
        var lastRecord = records.LastOrDefault();
        Engine.ClearLog();
        EventDispatcher.AddListener(Events.Character.AddContactRecord, listen);
        try
        {
            // Each frame ticks one group of trees; the impressions before the joke's frame are kept.
            Assert.True(AmongTheDisciples(() =>
            {
                if (told.Count == 2) return true;
                foreach (var p in pairs) last[p] = socials.GetSocialData(p.a).GetImpression(p.b);
                return false;
            }, () => told.Count == 0));
            var (chrID, mine) = told[0];
            var (targetID, theirs) = told[1];
            var chr = chars.GetChrByID(chrID);
            var target = chars.GetChrByID(targetID);
            var social = socials.GetSocialData(chrID);
            Assert.NotEqual(chars.mUserData.LeaderChrID, chrID);
            Assert.Equal(now + MapEntityAIModel.Instance.mGameData.InteractionCDTime, social.GetTime(SocialTimeEnum.NextInteraction));
            Assert.Equal(place + "|" + target.GetName(), mine.Args);
            Assert.Equal(place + "|" + chr.GetName(), theirs.Args);
            Assert.Equal("在" + place.Replace("|", "") + "与" + target.GetName() + "说笑。",
                LocalizationManager.Instance.FormatTextID(mine.Text, mine.Args.Split('|')));
            string named = targetID == chars.mUserData.LeaderChrID ? "你" : target.GetName();
            Assert.Contains(records.Skip(records.IndexOf(lastRecord) + 1), r => r.Text == chr.GetName() + "给" + named + "讲了个笑话。");
            // (schoolmates begin at the top of the scale, 100000, where a joke adds nothing)
            Assert.True(social.GetImpression(targetID) > last[(chrID, targetID)] || last[(chrID, targetID)] == 100000);
            Assert.True(socials.GetSocialData(targetID).GetImpression(chrID) > last[(targetID, chrID)] || last[(targetID, chrID)] == 100000);
            Assert.True(chr.GetKnowledgeData("contact").Exp > 0 || chr.GetKnowledgeLevel("contact") > 0);
            SchoolLifeTests.ShowsModifier(targetID, "school-contact-douxiao"); // the one joked with was made to laugh
            foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            EventDispatcher.RemoveListener(Events.Character.AddContactRecord, listen);
            WorldDataTests.WalkTo(map.LocationID, region);
        }
    }

    /// <summary>
    /// Game time runs until done holds; the disciples walk about the school, and while follow holds the player goes
    /// where they (those who may, when given) are when none is with him (a right click on the overview).
    /// </summary>
    static bool AmongTheDisciples(System.Func<bool> done, System.Func<bool> follow, System.Func<Character, bool> may = null)
    {
        var chars = CharacterModel.Instance;
        var map = MapModel.Instance.mUserData;
        (string location, string region) heading = default;
        return BuildingTests.RunTime(() =>
        {
            if (done()) return true;
            var mates = chars.GetPlayerChrIDList().Where(id => id != chars.mUserData.LeaderChrID).Select(id => MapEntityModel.Instance.GetEntityByChrID(id))
                .Where(e => e?.LocationID == map.LocationID && (may == null || may(e.GetTarget<Character>()))).ToList();
            if (follow() && !MapModel.Instance.IsAnimating() && mates.Count > 0 && mates.All(e => e.RegionID != map.RegionID)
                && heading != (mates[0].LocationID, mates[0].RegionID))
            {
                heading = (mates[0].LocationID, mates[0].RegionID);
                WorldDataTests.RightClick(heading.location, heading.region);
            }
            return false;
        }, 3000);
    }

    // A disciple of a mean nature (or at odds with a schoolmate's morals) whose interaction is due insults a
    // schoolmate in the player's region (DAIActionInsult): the record tells who scoffed and who mocked whom.
    [Fact]
    public void ADisciplesInsultIsToldWithTheInsulterMockingTheOneInsulted()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var chars = CharacterModel.Instance;
        var records = RecordModel.Instance.mUserData.RecordList;
        var lastRecord = records.LastOrDefault();
        (string insulter, string insulted) insult = default;
        System.Action<int, SocialRecord> listen = (id, r) =>
        {
            if (insult.insulter == null && r.Text == "60092" && MapEntityModel.Instance.GetEntityByChrID(id) is MapEntityData e && MapModel.Instance.IsPlayerPosition(e.LocationID, e.RegionID))
            {
                string target = r.Args.Split('|')[2];
                insult = (chars.GetChrByID(id).GetName(), target == chars.GetLeader().GetName() ? "你" : target);
            }
        };
        EventDispatcher.AddListener(Events.Character.AddContactRecord, listen);
        UnityEngine.Random.InitState(1); // the insulter's turn is drawn
        // the player goes where a disciple of a mean nature is (the schoolmates' morals are alike)
        try { Assert.True(AmongTheDisciples(() => insult.insulter != null, () => insult.insulter == null, c => c.GetNature() is (int)ChrNature.Sinister or (int)ChrNature.Cunning or (int)ChrNature.Cruel)); }
        finally { EventDispatcher.RemoveListener(Events.Character.AddContactRecord, listen); }
        var told = records.Skip(records.IndexOf(lastRecord) + 1).Select(r => r.Text).ToList();
        // it read <insulter>上下打量着你，嗤笑他不过如此。 (the pronoun of the one insulted, 他 for the leader too)
        Assert.Contains(insult.insulter + "上下打量着" + insult.insulted + "，嗤笑道：“不过如此。”", told);
        // it read <insulted>嘲讽地对<insulter>说道：“就凭你？”
        Assert.Contains(insult.insulter + "嘲讽地对" + insult.insulted + "说道：“就凭你？”", told);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

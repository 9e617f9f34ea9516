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

    // Job 33, the disciples' tree (DAI*): with game time running, a disciple whose interaction is due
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
        System.Action<int, SocialRecord> listen = (id, r) =>
        {
            if (told.Count == 0 && r.Text == "60088" && MapEntityModel.Instance.GetEntityByChrID(id) is MapEntityData e && MapModel.Instance.IsPlayerPosition(e.LocationID, e.RegionID) && !MapModel.Instance.IsAnimating())
            {
                told.Add((id, r));
                now = TimeModel.Instance.TotalMinutes;
            }
            else if (told.Count == 1 && r.Text == "60089")
                told.Add((id, r));
        };
        var records = RecordModel.Instance.mUserData.RecordList;
        var lastRecord = records.LastOrDefault();
        (string location, string region) heading = default;
        Engine.ClearLog();
        EventDispatcher.AddListener(Events.Character.AddContactRecord, listen);
        try
        {
            // Each frame ticks one group of trees; the impressions before the joke's frame are kept.
            Assert.True(BuildingTests.RunTime(() =>
            {
                if (told.Count == 2) return true;
                foreach (var p in pairs) last[p] = socials.GetSocialData(p.a).GetImpression(p.b);
                // the disciples walk about the school; the player goes where they are when none is with him
                var mates = ids.Where(id => id != chars.mUserData.LeaderChrID).Select(id => MapEntityModel.Instance.GetEntityByChrID(id))
                    .Where(e => e?.LocationID == map.LocationID).ToList();
                if (told.Count == 0 && !MapModel.Instance.IsAnimating() && mates.Count > 0 && mates.All(e => e.RegionID != map.RegionID)
                    && heading != (mates[0].LocationID, mates[0].RegionID))
                {
                    heading = (mates[0].LocationID, mates[0].RegionID);
                    WorldDataTests.RightClick(heading.location, heading.region); // on the overview
                }
                return false;
            }, 3000));
            var (chrID, mine) = told[0];
            var (targetID, theirs) = told[1];
            var chr = chars.GetChrByID(chrID);
            var target = chars.GetChrByID(targetID);
            var social = socials.GetSocialData(chrID);
            Assert.NotEqual(chars.mUserData.LeaderChrID, chrID);
            Assert.Equal(now + MapEntityAIModel.Instance.mGameData.InteractionCDTime, social.GetTime(SocialTimeEnum.NextInteraction));
            string place = MapModel.Instance.GetMapInfo(map.LocationID).GetName() + "|" + MapModel.Instance.GetRegionInfo(map.LocationID, map.RegionID).GetName();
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
}

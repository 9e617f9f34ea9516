using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class DiscipleTalkTests
{
    readonly ITestOutputHelper output;
    public DiscipleTalkTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    // Job 33, the disciples' tree (DAI*): a disciple whose interaction is due jokes with a schoolmate
    // in the player's region (DAIActionJoke, run on the disciple's own tree data): the cooldown starts,
    // both think better of each other, both keep a record of it, the player reads it, and the joker
    // gains in 'contact' (School.EnrollActionList[Talk], CharacterNatureTable factors).
    [Fact]
    public void ADueDiscipleJokesWithASchoolmateInThePlayersRegion()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.True(BuildingTests.RunTime(() => TimeModel.Instance.TotalMinutes % 1440 is >= 540 and < 1020, 3000));
        var chars = CharacterModel.Instance;
        var manager = Singleton<MapEntityAIManager>.Instance;
        var map = MapModel.Instance.mUserData;
        var disciples = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.OfType<CharacterEntity>().Where(e =>
            e.TargetID != chars.mUserData.LeaderChrID && manager.AIDataMap.TryGetValue(e.ID, out var d) && d.EntityAI.AIType == EntityAIType.Disciple).ToList();
        Assert.True(disciples.Count >= 2);
        foreach (var d in disciples.Take(2))
            d.MoveTo(-1, map.LocationID, map.RegionID);
        var entity = disciples[0];
        var chr = chars.GetChrByID(entity.TargetID);
        var social = SocialContactModel.Instance.GetSocialData(chr.ID);
        int now = TimeModel.Instance.TotalMinutes;
        social.SetTime(SocialTimeEnum.NextInteraction, now);
        var region = MapModel.Instance.GetRegionInfo(map.LocationID, map.RegionID).EntityIDList.Select(id => MapEntityModel.Instance.GetEntityData(id))
            .OfType<CharacterEntity>().Where(e => e != entity).Select(e => e.TargetID).ToList();
        var before = region.ToDictionary(id => id, id => (social.GetImpression(id), SocialContactModel.Instance.GetSocialData(id).GetImpression(chr.ID)));
        foreach (int id in region) // (schoolmates begin at the top of the scale; put back after)
        {
            social.SetImpression(id, 50000);
            SocialContactModel.Instance.GetSocialData(id).SetImpression(chr.ID, 50000);
        }
        var told = new List<(int chr, SocialRecord record)>();
        System.Action<int, SocialRecord> listen = (id, r) => told.Add((id, r));
        var records = RecordModel.Instance.mUserData.RecordList;
        var last = records.LastOrDefault();
        Engine.ClearLog();
        EventDispatcher.AddListener(Events.Character.AddContactRecord, listen);
        try
        {
            var joke = new DAIActionJoke { mAIData = (SharedAIData)manager.AIDataMap[entity.ID].AITree.GetVariable("AIData") };
            Assert.Same(chr, joke.mAIData.Value.AIChr);
            Assert.Equal(BehaviorDesigner.Runtime.Tasks.TaskStatus.Success, joke.OnUpdate());

            Assert.Equal(now + MapEntityAIModel.Instance.mGameData.InteractionCDTime, social.GetTime(SocialTimeEnum.NextInteraction));
            var (_, mine) = told.Single(t => t.chr == chr.ID);
            var (targetID, theirs) = told.Single(t => t.chr != chr.ID);
            var target = chars.GetChrByID(targetID);
            string place = MapModel.Instance.GetMapInfo(map.LocationID).GetName() + "|" + MapModel.Instance.GetRegionInfo(map.LocationID, map.RegionID).GetName();
            Assert.Equal(("60088", place + "|" + target.GetName()), (mine.Text, mine.Args));
            Assert.Equal(("60089", place + "|" + chr.GetName()), (theirs.Text, theirs.Args));
            Assert.Equal("在" + place.Replace("|", "") + "与" + target.GetName() + "说笑。",
                LocalizationManager.Instance.FormatTextID(mine.Text, mine.Args.Split('|')));
            string named = targetID == chars.mUserData.LeaderChrID ? "你" : target.GetName();
            Assert.Contains(records.Skip(records.IndexOf(last) + 1), r => r.Text == chr.GetName() + "给" + named + "讲了个笑话。");
            Assert.True(social.GetImpression(targetID) > 50000);
            Assert.True(SocialContactModel.Instance.GetSocialData(targetID).GetImpression(chr.ID) > 50000);
            Assert.True(chr.GetKnowledgeData("contact").Exp > 0 || chr.GetKnowledgeLevel("contact") > 0);
            foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            EventDispatcher.RemoveListener(Events.Character.AddContactRecord, listen);
            foreach (var (id, (mine, theirs)) in before)
            {
                social.SetImpression(id, mine);
                SocialContactModel.Instance.GetSocialData(id).SetImpression(chr.ID, theirs);
            }
        }
    }
}

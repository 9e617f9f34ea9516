using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// A character who hates the leader at revenge level is offered to be reconciled: the click starts the
/// dissolve-hatred random quest (MapEntityAI.DissolveHatredQuestIDs), which sends a killer after them carrying their token.
/// </summary>
[Collection("Game")]
public class DissolveHatredTests
{
    readonly ITestOutputHelper output;
    public DissolveHatredTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    /// <summary>The rows that the entity's detail offers, opened from its row on the map.</summary>
    static GeneralInteractionType[] Offered(MapEntityData entity)
    {
        Assert.True(Engine.Click(BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == entity.ID).gameObject));
        return BootedGame.Panel<PanelEntityDetail>().GetComponentsInChildren<UIInteraction>()
            .Where(u => u.Type == UIInteractionType.General).Select(u => (GeneralInteractionType)u.GeneralInteractionID).ToArray();
    }

    [Fact]
    public void AFamilyMemberBeatenHatesTheLeaderAndReconcilingStartsTheQuestOfTheKillerSentAfterThem()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        try
        {
            // one of the family on the island whom no other job needs friendly (the knights' and monks' jobs need them unhated)
            var member = ShopTheatreTests.GoTo("family_member_2");
            var social = SocialContactModel.Instance.GetSocialData(member.TargetID);
            int leader = CharacterModel.Instance.mUserData.LeaderChrID;
            // hit, the member fights back and is beaten; the blow brings the hatred to revenge level; woken, the member is met again
            WorldDataTests.Interact(member, GeneralInteractionType.Hit);
            BuildingTests.AnswerYes();
            Assert.True(QuestTests.FightOut());
            WorldDataTests.Interact(member, GeneralInteractionType.WakeUp);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.True(social.GetHatred(leader) >= MapEntityModel.Instance.mGameData.RevengeHatred);
            // reconciling starts the quest: the member tells of the killer, who stands by with the member's token
            WorldDataTests.Interact(member, GeneralInteractionType.DissolveHatred);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            var quest = RandomQuestModel.Instance.GetQuestDataByEntityID(member.ID);
            Assert.Equal("rq_dissolve_hatred", quest.InfoID);
            var killer = (CharacterEntity)MapEntityModel.Instance.GetEntityData(quest.EntityIDList[1]);
            Assert.True(MapModel.Instance.IsPlayerPosition(killer.LocationID, killer.RegionID));
            var token = ItemModel.Instance.GetItemDataByID(quest.QuestItemDataList[0].ItemDataID);
            Assert.Contains(token.ID, killer.GetBackpackList());
            Assert.Equal(member.GetName() + "的信物", token.GetName());
            Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.StartsWith(member.GetName() + "道：有人雇了杀手"));
            // while it runs the member is not offered to be reconciled again, and the killer, a quest's character, can be talked to
            Assert.DoesNotContain(GeneralInteractionType.DissolveHatred, Offered(member));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            WorldDataTests.Interact(killer, GeneralInteractionType.Talk);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace);
            WorldDataTests.GoHome();
        }
    }
}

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
    public void TheHeroineBeatenHatesTheLeaderAndReconcilingStartsTheQuestOfTheKillerSentAfterHer()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        try
        {
            // the heroine of the herb shop, whom the corpse job kills after (which ends her quest): the knights and the
            // family are left unhated for their jobs after
            var heroine = ShopTheatreTests.GoTo("nvxia");
            var social = SocialContactModel.Instance.GetSocialData(heroine.TargetID);
            int leader = CharacterModel.Instance.mUserData.LeaderChrID;
            // hit, she fights back and is beaten; the blow brings the hatred to revenge level; woken, she is met again
            WorldDataTests.Interact(heroine, GeneralInteractionType.Hit);
            BuildingTests.AnswerYes();
            Assert.True(QuestTests.FightOut());
            WorldDataTests.Interact(heroine, GeneralInteractionType.WakeUp);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.True(social.GetHatred(leader) >= MapEntityModel.Instance.mGameData.RevengeHatred);
            // reconciling starts the quest: she tells of the killer, who stands by her with her token
            WorldDataTests.Interact(heroine, GeneralInteractionType.DissolveHatred);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            var quest = RandomQuestModel.Instance.GetQuestDataByEntityID(heroine.ID);
            Assert.Equal("rq_dissolve_hatred", quest.InfoID);
            var killer = (CharacterEntity)MapEntityModel.Instance.GetEntityData(quest.EntityIDList[1]);
            Assert.True(MapModel.Instance.IsPlayerPosition(killer.LocationID, killer.RegionID));
            var token = ItemModel.Instance.GetItemDataByID(quest.QuestItemDataList[0].ItemDataID);
            Assert.Contains(token.ID, killer.GetBackpackList());
            // the killer is made to match her: each of her talents (臂力, 身法, 根骨, 悟性), less 0 to 2
            Character her = heroine.GetTarget<Character>(), hired = killer.GetTarget<Character>();
            Assert.All(CharacterModel.Instance.mGameData.TalentPropertyList, p => Assert.InRange(hired.GetCurrentValue(p), her.GetCurrentValue(p) - 2, her.GetCurrentValue(p)));
            Assert.Equal(heroine.GetName() + "的信物", token.GetName());
            Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.StartsWith(heroine.GetName() + "道：有人雇了杀手"));
            // while it runs she is not offered to be reconciled again, and the killer, a quest's character, can be talked to
            Assert.DoesNotContain(GeneralInteractionType.DissolveHatred, Offered(heroine));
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

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// A family (a system alliance: no intruder list of its own) whose member the party hits before witnesses turns
/// hostile, and the invasion schedule sends its disciples to avenge it: Alliance.SystemRevengeIntruderInfos give
/// their number and level, the family's MemberPrestList their template.
/// </summary>
[Collection("Game")]
public class FamilyInvasionTests
{
    readonly ITestOutputHelper output;
    public FamilyInvasionTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void AFamilyWhoseHeadWasHitAvengesItOnTheSchoolAndAGiftAppeasesIt()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var school = SchoolModel.Instance;
        const string family = "family8";
        var alliance = AllianceModel.Instance.GetAllianceData(family);
        Assert.False(alliance.CanInvade());
        Engine.ClearLog();
        try
        {
            // 寒江家主 at the wulin hall's arena, hit before the other heads: he fights back and is beaten, and his
            // family turns hostile; woken, he is left there
            var head = ShopTheatreTests.GoTo("family8_head");
            WorldDataTests.Interact(head, GeneralInteractionType.Hit);
            BuildingTests.AnswerYes();
            Assert.True(QuestTests.FightOut());
            Assert.Contains("本门与寒江世家的关系变为水火不容。", CharacterInteractionTests.Records());
            WorldDataTests.Interact(head, GeneralInteractionType.WakeUp);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            WorldDataTests.RideHome();
            Assert.True(alliance.CanInvade());
            // the invasion check picks one of the hostile (the robbers, when they come first, are answered as they
            // come): the family's rumour, and eight quarters later its disciples, as many as its revenge tier sends
            // (seeded: which of the hostile comes is drawn at each check; the tests before drew the robbers six times running)
            UnityEngine.Random.InitState(1);
            Assert.True(BuildingTests.RunTime(() => school.mUserData.PrepareInvade && school.mUserData.InvadeAllianceID == family, 8000));
            Assert.True(school.mUserData.InvadeForRevenging);
            Assert.True(BuildingTests.RunTime(() => BootedGame.Panel<PanelInvade>() != null, 400, answerRobbers: false));
            var invade = BootedGame.Panel<PanelInvade>();
            Assert.Contains("寒江世家弟子", invade.Container["Content"].TextMeshProUGUI.text);
            var intruders = (List<int>)typeof(PanelInvade).GetField("IntruderList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(invade);
            Assert.Equal("wulin_fighter", CharacterModel.Instance.GetChrByID(intruders.Single()).InfoID); // the family's member template
            // fleeing leaves the school undefended: it loses a share of its money, and the disciples leave
            int money = ItemModel.Instance.GetMoney();
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(invade, "EscapeBtn").gameObject));
            Assert.Equal(money - (int)(money * school.mGameData.NoDefendMoneyRatio), ItemModel.Instance.GetMoney());
            Assert.Null(CharacterModel.Instance.GetChrByID(intruders[0]));
            BuildingTests.AnswerYes();
            // a vase, what the family wants, given at the main hall lifts its relation above the line it invades from
            ShopTests.Buy(("vase", 1)); // from the island's shopkeeper
            TradeAndTripTests.CloseHall(TradeAndTripTests.GiveAVase(family));
            Assert.False(alliance.CanInvade());
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace);
            WorldDataTests.GoHome();
        }
    }
}

using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// The brothel's services played to their results as a player clicks them on the island.
/// </summary>
[Collection("Game")]
public class MediateBrothelTests
{
    readonly ITestOutputHelper output;
    public MediateBrothelTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    [Fact]
    public void TheBrothelsHostOfTheOtherSexPoursTheLeaderAWineAndPlaysASongForTheirSilver()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var leader = CharacterModel.Instance.GetLeader();
        Engine.ClearLog();
        try
        {
            // the brothel's woman serves men, its man ladies (a new game draws its leader of either sex)
            var host = ShopTheatreTests.GoTo(leader.GetGender() == 0 ? "courtesan" : "courtesan_2");
            var social = SocialContactModel.Instance.GetSocialData(host.TargetID);
            // A give of the two services' price (1000 each) where the purse holds less (the jobs before may have spent
            // the shared school's purse to the last coin); paid, the purse is back at what it held, not emptied.
            if (ItemModel.Instance.GetMoney() < 2000)
                ItemModel.Instance.AddMoney(2000, MsgShowType.None);
            int money = ItemModel.Instance.GetMoney();
            int impression = social.GetImpression(leader.ID);
            // a drink: paid when the cups are emptied, the host thinks better of the leader, who is in good spirits
            WorldDataTests.Interact(host, GeneralInteractionType.DrinkInBrothel);
            CharacterInteractionTests.Settle();
            Assert.Equal(money - 1000, ItemModel.Instance.GetMoney());
            Assert.Equal(impression + 10000, social.GetImpression(leader.ID));
            Assert.True(leader.HasModifier("brothel_drink"));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // a song: paid when it ends, and its own good mood
            WorldDataTests.Interact(host, GeneralInteractionType.ListenMusicInBrothel);
            CharacterInteractionTests.Settle();
            Assert.Equal(money - 2000, ItemModel.Instance.GetMoney());
            Assert.Contains(LocalizationManager.Instance.GetText("1087"), CharacterInteractionTests.Records().TakeLast(3));
            Assert.True(leader.HasModifier("brothel_song"));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PastimeTests
{
    public PastimeTests(BootedGame game) { }

    [Fact]
    public void PlayingTheWeiqiProblemsAnswerCapturesAndSolvesIt()
    {
        NewGameSetup.EnsureGameLoaded();
        var weiqi = WeiqiModel.Instance;
        var kifu = weiqi.GetKifu(1);
        Assert.NotNull(kifu);
        Engine.ClearLog();
        var panel = (PanelWeiqi)UIManager.Instance.OpenUnique(PanelEnum.Weiqi, kifu); // as a board on the map opens it
        var stones = panel.GetComponentsInChildren<ItemList>(true).First(l => l.name == "StoneItemList");
        Assert.Equal(4, stones.m_trans_list.Count(t => t.gameObject.activeSelf));
        weiqi.DoMove(kifu.Answer[0]); // the click on that point
        Assert.True(weiqi.GetKifuFinish(1));
        Assert.Equal(4, stones.m_trans_list.Count(t => t.gameObject.activeSelf)); // one placed, the white one taken
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        UIManager.Instance.Close(panel);
        Engine.RunFrames(1);
    }

    [Fact]
    public void ABetAtTheDiceTableTakesTheStakeAndRollsAfterTheShake()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var banker = MapEntityModel.Instance.GetEntityData("xuanyuandao-daozhu_0_20200513224554"); // the island's host keeps the dice table
        WorldDataTests.TravelTo(banker.LocationID, map.GetMapInfo(banker.LocationID).GetName().Substring(0, 1)); // he travels between the cities (his AI)
        WorldDataTests.WalkTo(banker);
        if (ItemModel.Instance.GetMoney() < 100) // a give of the stake: the jobs before may spend the shared school's purse to the last coin
            ItemModel.Instance.AddMoney(100, MsgShowType.None);
        int money = ItemModel.Instance.GetMoney();
        int records = 0;
        System.Action<RecordData> onRecord = r => records++;
        EventDispatcher.AddListener("Record.AddRecord", onRecord);
        Engine.ClearLog();
        WorldDataTests.Interact(banker, GeneralInteractionType.Bet);
        var gamble = BootedGame.Panel<PanelGamble>();
        Assert.NotNull(gamble);
        gamble.AmountSlider.value = 2; // a stake of 100 on the first prize
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(gamble, "BetBtn").gameObject));
        Assert.Equal(money - 100, ItemModel.Instance.GetMoney());
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null, 600),
            $"the shake did not end: timeScale {Time.timeScale}, active {BootedGame.Panel<PanelInteractionProgress>()?.gameObject.activeInHierarchy}");
        int after = ItemModel.Instance.GetMoney();
        Assert.True(after == money - 100 || after == money - 100 + 100 * GambleModel.Instance.GetOdds(0).Odds);
        EventDispatcher.RemoveListener("Record.AddRecord", onRecord);
        Assert.True(records >= 2); // the roll and its outcome are told
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        WorldDataTests.WalkTo(MapModel.Instance.mGameData.HomeMapID, MapModel.Instance.GetMapInfo(MapModel.Instance.mGameData.HomeMapID).StartRegionID);
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PastimeTests
{
    public PastimeTests(BootedGame game) { }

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
        // each prize reads what the roll pays: the host's first-prize pair, an even pair, a sum of seven, a sum of 3, 5, 9 or 11
        var prizes = gamble.Container["PrizeList"].ItemList;
        Assert.Equal(new[] { "头彩：两骰开出头彩点数", "双对：两骰同为双数点", "七星：两骰点数相加为七", "三星：两骰点数相加为三、五、九或十一" },
            Enumerable.Range(0, 4).Select(i => gamble.Container[prizes.GetItem(i)]["Desc"].TextMeshProUGUI.text));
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
        // the island's gambling house, watched a while: the room tells a gambler's small win (300-499, his own record's) as a
        // win, and a loss that left him money as no loss of all he had
        WorldDataTests.TravelTo("xuanyuandao", "轩");
        WorldDataTests.WalkTo("xuanyuandao", "dufang");
        string told = null, smallWin = null, lossLeft = null;
        onRecord = r => told = r.Text;
        System.Action<int, SocialRecord> onGamble = (id, r) => { if (r.Text == "60049" && int.Parse(r.Args.Split('|')[2]) < 800) smallWin = told;
            else if (r.Text == "60050" && ((CharacterEntity)MapEntityModel.Instance.GetEntityByChrID(id)).GetMoney() > 0) lossLeft = told; };
        EventDispatcher.AddListener("Record.AddRecord", onRecord);
        EventDispatcher.AddListener("Character.AddContactRecord", onGamble);
        UnityEngine.Random.InitState(1);
        Assert.True(BuildingTests.RunTime(() => smallWin != null && lossLeft != null, 6000, 0.5f));
        EventDispatcher.RemoveListener("Record.AddRecord", onRecord);
        EventDispatcher.RemoveListener("Character.AddContactRecord", onGamble);
        Assert.EndsWith("手气不错，小赢了一把。", smallWin);
        Assert.EndsWith("手气不佳，输了一把。", lossLeft);
        WorldDataTests.WalkTo(MapModel.Instance.mGameData.HomeMapID, MapModel.Instance.GetMapInfo(MapModel.Instance.mGameData.HomeMapID).StartRegionID);
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>An item the party places on the road (a tent, RestLevel) and packs up again from its map row.</summary>
[Collection("Game")]
public class PlacedItemTests
{
    public PlacedItemTests(BootedGame game) { }

    [Fact]
    public void ATentBoughtOnTheIslandIsPitchedRestedInAndPackedUp()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int purse = ItemModel.Instance.GetMoney();
        // the tent bought on the road goes to the backpack
        ShopTests.BuyOnTheIsland(("tent", 1));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        int tents = backpack.GetItemAmount("tent");
        Assert.True(tents > 0);
        string origin = map.mUserData.RegionID;
        Engine.ClearLog();
        try
        {
            // the tent's Use in the leader's item tab pitches it: the party is in a rest room of its name, the tent lies there
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "BackpackBtn").gameObject));
            Engine.RunFrames(3);
            var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
            NewGameDataTests.Use(detail, "tent");
            Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
            WorldDataTests.Arrive();
            string room = map.mUserData.RegionID;
            Assert.NotEqual(origin, room);
            Assert.True(map.IsDynamicRestroom(map.mUserData.LocationID, room));
            Assert.Equal("帐篷", map.GetCurRegionInfo().GetName());
            Assert.Equal(tents - 1, backpack.GetItemAmount("tent"));
            Assert.Contains(BootedGame.Panel<PanelRecord>().mRecordItemList.m_trans_list, t => t.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text == "你安顿下来，可以安心歇息。"); // the record of entering a rest room
            var tent = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>()
                .Select(u => MapEntityModel.Instance.GetEntityData(u.EntityID)).Single(e => e is ItemEntity && e.InfoID == "tent");
            // resting in it leaves the party well rested
            Assert.True(BuildingTests.RunTime(() => map.mUserData.IsWellRested, 600));
            Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("歇足了精神"));
            // its row's PackUp puts it back in the backpack and takes the party back where it was pitched
            WorldDataTests.Interact(tent, GeneralInteractionType.PackUp);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            WorldDataTests.Arrive();
            Assert.Equal(tents, backpack.GetItemAmount("tent"));
            Assert.True(map.IsPlayerPosition("xuanyuandao", origin));
            Assert.Null(map.GetRegionInfo("xuanyuandao", room));
            Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text.Contains("你收起了帐篷"));
            Assert.Contains(RecordModel.Instance.mUserData.RecordList, r => r.Text == "你起身离开了歇息之处。"); // the record of leaving a rest room
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            WorldDataTests.RideHome();
            // A give of what the tent cost: the shared school's purse is left as it was for the jobs after (the dice table's stake).
            if (ItemModel.Instance.GetMoney() < purse)
                ItemModel.Instance.AddMoney(purse - ItemModel.Instance.GetMoney(), MsgShowType.None);
        }
    }
}

using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// A lover is wed before a witness and the wedding held, as a player plays it: the island's host (岛主) witnesses the
/// marriage and writes the marriage contract (婚书), then holds the wedding in the island's hall, whose guests bring
/// wedding gifts (贺礼).
/// </summary>
[Collection("Game")]
public class WeddingTests
{
    readonly ITestOutputHelper output;
    public WeddingTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    static ItemData[] InBackpack(ItemType type, string infoID) => ItemModel.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int)type)
        .Select(ItemModel.Instance.GetItemDataByID).Where(i => i.InfoID == infoID).ToArray();

    [Fact]
    public void TheIslandsHostWitnessesTheMarriageAndHoldsTheWedding()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var leader = CharacterModel.Instance.GetLeader();
        var social = SocialContactModel.Instance.GetSocialData(leader.ID);
        var texts = LocalizationManager.Instance;
        var entities = MapEntityModel.Instance;
        var host = entities.mUserData.mEntityDataDict.Values.Single(e => e.InfoID == "xuanyuan_host");
        Assert.False(social.HasMate()); // not wed by the world's own courtships meanwhile
        Engine.ClearLog();
        try
        {
            // the courted lover (the courting test's way) comes along
            var her = ShopTheatreTests.GoTo(leader.GetGender() == 0 ? "nvxia_2" : "family_member_3");
            CharacterInteractionTests.Court(her);
            WorldDataTests.Interact(her, GeneralInteractionType.InviteMate);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Equal(her.ID, entities.mUserData.MateID);
            // the host witnesses the marriage to the lover chosen, and the contract names the pair
            WorldDataTests.GoTo(host);
            WorldDataTests.InteractSpecial(host, "marry_witness");
            BuildingTests.SelectCharacter(her.TargetID);
            Assert.True(BuildingTests.RunTime(() => InBackpack(ItemType.Book, "marriage_contract").Length > 0, 100));
            Assert.True(social.IsMate(her.TargetID));
            Assert.Equal(her.TargetID, social.MateWithWitness);
            Assert.Equal(texts.FormatTextID("1313", leader.GetName(), her.GetName()), InBackpack(ItemType.Book, "marriage_contract").Single().GetName());
            // the wedding: its fee paid, the talks heard, the toasts drunk, in the island's hall; the guests' gifts in the backpack
            var gifts = InBackpack(ItemType.Other, "wedding_gift").Select(i => i.ID).ToHashSet();
            WorldDataTests.InteractSpecial(host, "perform_marriage"); // short of the fee, the host names it in silver's unit
            BuildingTests.AnswerYes();
            Assert.Contains("操办婚事需要100000两银两", CharacterInteractionTests.Records().Last());
            ItemModel.Instance.AddMoney(100000, MsgShowType.None); // a give: the wedding's fee is far beyond what play earns here
            int money = ItemModel.Instance.GetMoney();
            WorldDataTests.InteractSpecial(host, "perform_marriage");
            BuildingTests.AnswerYes();
            Assert.Equal(money - 100000, ItemModel.Instance.GetMoney());
            string done = texts.GetText("1289").Split('{')[0];
            string bow = null; // the narrated bow shows no speaker's name (the host's stayed over it)
            Assert.True(Engine.RunUntil(() =>
            {
                if (BootedGame.Panel<PanelQuestMessage>() is { } talk)
                {
                    if (talk.Content.text == texts.FormatTextID("1279", her.GetName())) bow = talk.EntityName.gameObject.activeInHierarchy ? talk.EntityName.text : "";
                    Engine.Click(talk.gameObject);
                }
                if (BootedGame.Panel<PanelDialog>() is { } toast && toast.ButtonList.Count > 0) Engine.Click(toast.ButtonList.GetItem(0).gameObject);
                return CharacterInteractionTests.Records().Any(r => r.StartsWith(done));
            }, 20000));
            Assert.Equal("", bow);
            Assert.True(leader.HasModifier("drunk")); // a guest's toast drunk
            Assert.True(MapModel.Instance.IsPlayerPosition("xuanyuandao", "dating")); // the island's hall, the wedding's hall and its banquet's
            Assert.True(SocialContactModel.Instance.HaveWeddingRecord(her.TargetID));
            var brought = InBackpack(ItemType.Other, "wedding_gift").Where(i => !gifts.Contains(i.ID)).ToArray();
            Assert.NotEmpty(brought); // the disciples at home came, drank and brought theirs
            Assert.All(brought, g => Assert.EndsWith(texts.FormatTextID("1296", ""), g.GetName()));
            Assert.Equal(texts.FormatTextID("1289", brought.Length.ToString()), CharacterInteractionTests.Records().Last(r => r.StartsWith(done)));
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
            // parted again, she goes her way
            WorldDataTests.Interact(her, GeneralInteractionType.Divorce);
            BuildingTests.AnswerYes();
            Assert.False(social.HasMate());
            Assert.Null(entities.mUserData.MateID);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }
}

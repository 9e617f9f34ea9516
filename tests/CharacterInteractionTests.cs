using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// The interactions that characters met on the way, hostages, dropped items and corpses offer, played from their rows
/// on the map as a player clicks them, each run to its handler's result.
/// </summary>
[Collection("Game")]
public class CharacterInteractionTests
{
    readonly ITestOutputHelper output;
    public CharacterInteractionTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    internal static string[] Records() => RecordModel.Instance.mUserData.RecordList.Select(r => r.Text).ToArray();

    static UIInteraction[] Rows(UIInteractionType type) =>
        BootedGame.Panel<PanelEntityDetail>().GetComponentsInChildren<UIInteraction>().Where(u => u.Type == type).ToArray();

    /// <summary>Frames run until the progress bar is done; an autosave holds the world (and the bar) while its thread
    /// writes (wall-clock time, longer under load): its frames are not counted.</summary>
    internal static void Settle()
    {
        int frames = 0;
        Engine.RunUntil(() => BootedGame.Panel<PanelInteractionProgress>() == null || !UIManager.Instance.IsUniquePanelOpened(PanelEnum.AutoSave) && ++frames > 600, 60000);
        Assert.Null(BootedGame.Panel<PanelInteractionProgress>());
    }

    [Fact]
    public void TheMonkAnswersAnInquiryAndTeachesTheKnowledgeConsulted()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var leader = CharacterModel.Instance.GetLeader();
        int buddhism = leader.GetKnowledgeLevel("buddhism");
        Engine.ClearLog();
        try
        {
            var monk = ShopTheatreTests.GoTo("heshang");
            // the inquiry row lists his questions; the question asked is answered in the record
            WorldDataTests.Interact(monk, GeneralInteractionType.Inquiry);
            Assert.True(Engine.Click(Rows(UIInteractionType.Inquiry).Single().gameObject));
            Assert.Contains("阿弥陀佛，小寺清贫，全赖岛上施主布施。", Records().Last());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // the consult row lists what he can teach (buddhism, at his level 100); the lesson passes and the leader learns
            WorldDataTests.Interact(monk, GeneralInteractionType.Consult);
            Assert.True(Engine.Click(Rows(UIInteractionType.Custom).Single().gameObject));
            Settle();
            Assert.InRange(leader.GetKnowledgeLevel("buddhism"), buddhism + 1, buddhism + 10);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }

    [Fact]
    public void ASalveDroppedOnTheIslandIsPickedUpFromItsDetail()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        var keeper = ShopTheatreTests.GoTo("shopkeeper");
        // a salve bought on the road goes to the backpack
        WorldDataTests.Interact(keeper, GeneralInteractionType.Trade);
        var trade = BootedGame.Panel<PanelTrade>();
        ShopTests.Pick(trade.GoodsList, "salve", 1);
        // A give of what the purse lacks of the price the screen shows, as ShopTests.Buy does: the jobs before may
        // have spent the shared school's purse to the last coin.
        int lacking = int.Parse(System.Text.RegularExpressions.Regex.Match(trade.ExchangeMoneyText.text, @"(\d+)两").Groups[1].Value) - ItemModel.Instance.GetMoney();
        if (lacking > 0)
            ItemModel.Instance.AddMoney(lacking, MsgShowType.None);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "ConfirmTradeBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(trade, "CancelTradeBtn").gameObject));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        int salves = backpack.GetItemAmount("salve");
        Engine.ClearLog();
        try
        {
            // all the salves are dropped from the backpack screen, and lie in the region
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "BackpackBtn").gameObject));
            Engine.RunFrames(3);
            var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
            NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "salve").Find("button").gameObject);
            NewGameDataTests.ClickMenuEntry("1036"); // Drop
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelEditAmount>(), "ConfirmBtn").gameObject));
            Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
            Engine.RunFrames(3);
            Assert.Equal(0, backpack.GetItemAmount("salve"));
            var lying = MapEntityModel.Instance.GetEntityData(BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>()
                .Single(u => MapEntityModel.Instance.GetEntityData(u.EntityID) is ItemEntity e && e.InfoID == "salve").EntityID);
            // its row opens its detail, whose Pick row puts them back in the backpack
            WorldDataTests.Interact(lying, GeneralInteractionType.Pick);
            Assert.Equal(salves, backpack.GetItemAmount("salve"));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }


    /// <summary>The steal screen's row of the item (a click takes it), once the screen has drawn.</summary>
    static void StealRow(string itemName)
    {
        Engine.RunFrames(1);
        var steal = BootedGame.Panel<PanelSelectStolenItem>();
        var row = steal.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.gameObject.name == "Name" && t.text == itemName).transform.parent;
        Assert.True(Engine.Click(row.GetComponentInChildren<UnityEngine.UI.Button>().gameObject));
    }

    [Fact]
    public void TheKnightBeatenToComatoseIsWokenRobbedKidnappedExtortedAndUntied()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        Engine.ClearLog();
        try
        {
            var knight = ShopTheatreTests.GoTo("youxia");
            void Beat()
            {
                WorldDataTests.Interact(knight, GeneralInteractionType.Hit);
                BuildingTests.AnswerYes();
                Assert.True(QuestTests.FightOut());
                Assert.Equal(EntityState.Comatose, knight.State);
            }
            // beaten, he lies comatose; the WakeUp row brings him round
            Beat();
            WorldDataTests.Interact(knight, GeneralInteractionType.WakeUp);
            Assert.Equal(EntityState.Normal, knight.State);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // beaten again, the first thing his purse holds is stolen as he lies (a sure theft); the world's
            // thieves, inns and gamblers may have left him nothing, and then the steal screen opens empty
            Beat();
            var item = knight.GetBackpackList()?.Count > 0 ? ItemModel.Instance.GetItemDataByID(knight.GetBackpackList()[0]) : null;
            WorldDataTests.Interact(knight, GeneralInteractionType.Steal);
            Engine.RunFrames(1);
            Assert.NotNull(BootedGame.Panel<PanelSelectStolenItem>());
            if (item != null)
            {
                bool money = item.InfoID == ItemModel.Instance.mGameData.MoneyID;
                int held = money ? ItemModel.Instance.GetMoney() : backpack.GetItemAmount(item.InfoID);
                int amount = item.Amount;
                StealRow(item.GetName());
                Settle();
                Assert.Equal(held + amount, money ? ItemModel.Instance.GetMoney() : backpack.GetItemAmount(item.InfoID));
            }
            UIManager.Instance.CloseUnique(PanelEnum.SelectStolenItem);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // kidnapped, he is tied up and follows as the hostage; a hostage offers Extort and Untie
            WorldDataTests.Interact(knight, GeneralInteractionType.Kidnap);
            Settle();
            Assert.Equal(EntityState.TiedUp, knight.State);
            Assert.Contains($"你一拥而上，将{knight.GetName()}捆了个结实。", Records());
            Assert.Equal(knight.ID, MapEntityModel.Instance.mUserData.HostageID);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // extorted, he gives up all he still has (the container opens on it), or has nothing left to give
            bool left = knight.GetBackpackList().Count + knight.GetTarget<Character>().EquipMap.Count > 0;
            WorldDataTests.Interact(knight, GeneralInteractionType.Extort);
            if (left)
            {
                Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelContainer>(), "PickAllBtn").gameObject));
                Assert.Empty(knight.GetBackpackList());
            }
            else
                Assert.Equal(LocalizationManager.Instance.FormatTextID("1470", knight.GetName()), Records().Last());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // untied, he is let go
            WorldDataTests.Interact(knight, GeneralInteractionType.Untie);
            BuildingTests.AnswerYes();
            Assert.Equal(EntityState.Normal, knight.State);
            Assert.Null(MapEntityModel.Instance.mUserData.HostageID);
            Assert.False(MapEntityModel.Instance.IsFollower(knight.ID));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }

    /// <summary>The open entity detail tells the character's age, a grown one's (14 or more).</summary>
    internal static void TellsAGrownAge(Character chr)
    {
        var age = BootedGame.Panel<PanelEntityDetail>().GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "Age").text;
        Assert.EndsWith(LocalizationManager.Instance.GetAgeDesc(chr.GetRealAge()), age);
        Assert.True(chr.GetRealAge() >= 14, age);
    }

    [Fact]
    public void AnIdleManIsAGrownManOfTheIdleMenWhoCarriesSilverWalksOnAndCanBeHit()
    {
        NewGameSetup.ToCreateSchool(); // a new game's (the ones of an aged world may have spent their silver)
        NewGameSetup.EnsureSchoolConfirmed();
        var idle = AllianceModel.Instance.GetIdleManAllianceData().RandomEntityIDList;
        Assert.True(BuildingTests.RunTime(() => idle.Count > 0, 600)); // the world spawns them as game time runs
        Engine.ClearLog();
        try
        {
            var man = (CharacterEntity)MapEntityModel.Instance.GetEntityData(idle.First(id => MapEntityModel.Instance.GetEntityData(id).State == EntityState.Normal));
            var chr = man.GetTarget<Character>();
            Assert.Equal(AllianceModel.Instance.mGameData.IdleManAllianceID, chr.Alliance);
            Assert.True(man.GetMoney() > 0);
            // he walks on to another region as game time runs (on a map of one region, the arena's, only when he
            // travels: every two to four days, when no need or whim holds him that pass)
            var at = (man.LocationID, man.RegionID);
            Assert.True(BuildingTests.RunTime(() => (man.LocationID, man.RegionID) != at, 1500));
            // gone to, his detail tells a grown man's age, and its Hit row asks to confirm (a child's is refused)
            ShopTheatreTests.GoTo(man.ID);
            WorldDataTests.Interact(man, GeneralInteractionType.Hit);
            TellsAGrownAge(chr);
            Assert.NotNull(BootedGame.Panel<PanelPrompt>());
            ModEditorSetup.AnswerPrompt("NoBtn");
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }

    [Fact]
    public void TheMonkInvitedIntoTheSchoolAnswersAsHisFavourStands()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.ClearLog();
        try
        {
            var monk = ShopTheatreTests.GoTo("heshang_2");
            var chr = monk.GetTarget<Character>();
            var texts = LocalizationManager.Instance;
            // a stranger to the leader (he joins only at a favour a new game has not earned) hears the invitation and declines
            Assert.True(SocialContactModel.Instance.GetSocialData(chr.ID).GetImpression(CharacterModel.Instance.mUserData.LeaderChrID) < 100000);
            WorldDataTests.Interact(monk, GeneralInteractionType.Invite);
            var said = Records().TakeLast(2).ToArray();
            Assert.Equal(texts.GetText(ConstText.IdleMan_Invite).ReplaceParam("ENTITY", chr.Name).ReplaceParam("School", SchoolModel.Instance.mUserData.SchoolName), said[0]);
            Assert.Equal(texts.GetText(ConstText.IdleMan_LowFavor).ReplaceParam("ENTITY", chr.Name).ReplaceParam("SELF", texts.GetSelfPoliteAppellation(chr)), said[1]);
            Assert.False(chr.IsJoinedSchool());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }

    [Fact]
    public void WhatIsStolenFromTheKnightIsTakenOrTheThiefSeenIsHated()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        Engine.ClearLog();
        try
        {
            var knight = ShopTheatreTests.GoTo("youxia_2");
            var social = SocialContactModel.Instance.GetSocialData(knight.TargetID);
            int leader = CharacterModel.Instance.mUserData.LeaderChrID;
            int hatred = social.GetHatred(leader);
            bool seen = false;
            // each item his purse holds is tried (the odds are the thief's against its value and weight): a theft
            // unseen takes it, one seen brings his hatred and ends the tries
            while (!seen && knight.GetBackpackList().Count > 0)
            {
                var item = ItemModel.Instance.GetItemDataByID(knight.GetBackpackList()[0]);
                bool money = item.InfoID == ItemModel.Instance.mGameData.MoneyID;
                int held = money ? ItemModel.Instance.GetMoney() : backpack.GetItemAmount(item.InfoID);
                int amount = item.Amount;
                WorldDataTests.Interact(knight, GeneralInteractionType.Steal);
                StealRow(item.GetName());
                Settle();
                seen = social.GetHatred(leader) > hatred;
                if (seen)
                    Assert.Equal(hatred + MapEntityModel.Instance.mGameData.HatredForStealing, social.GetHatred(leader));
                else
                    Assert.Equal(held + amount, money ? ItemModel.Instance.GetMoney() : backpack.GetItemAmount(item.InfoID));
                UIManager.Instance.CloseUnique(PanelEnum.SelectStolenItem);
                UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            }
            if (seen)
            {
                // an enemy now, he hides what he keeps from enemies and is offered to be reconciled
                WorldDataTests.Interact(knight, GeneralInteractionType.Steal);
                UIManager.Instance.CloseUnique(PanelEnum.SelectStolenItem);
                var offered = Rows(UIInteractionType.General).Select(u => (GeneralInteractionType)u.GeneralInteractionID).ToArray();
                Assert.Contains(GeneralInteractionType.DissolveHatred, offered);
                Assert.DoesNotContain(GeneralInteractionType.Talk, offered);
                UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            }
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }

    /// <summary>
    /// The leader talks with the character until her impression of him reaches the given value (five talks a day earn
    /// it; game time runs on to the next morning between).
    /// </summary>
    internal static void Befriend(MapEntityData her, int impression)
    {
        int leaderID = CharacterModel.Instance.mUserData.LeaderChrID;
        var social = SocialContactModel.Instance.GetSocialData(her.TargetID);
        for (int i = 0; i < 40 && social.GetImpression(leaderID) < impression; i++)
        {
            if (her.TryGetTempValue(EntityTempValue.TalkTimes, out int times) && times >= 5)
                Assert.True(BuildingTests.RunTime(() => (!her.TryGetTempValue(EntityTempValue.TalkTimes, out int t) || t < 5) && TimeModel.Instance.mUserData.GameDateTime.Hours >= 8, 300));
            WorldDataTests.Interact(her, GeneralInteractionType.Talk);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
        Assert.True(social.GetImpression(leaderID) >= impression);
    }

    /// <summary>The character, fond enough of the leader, is courted from her Chase row and becomes his lover.</summary>
    internal static void Court(MapEntityData her)
    {
        Befriend(her, SocialContactModel.Instance.mGameData.ChaseAgreeImpressionMin);
        WorldDataTests.Interact(her, GeneralInteractionType.Chase);
        Settle();
        Assert.True(SocialContactModel.Instance.GetSocialData(CharacterModel.Instance.mUserData.LeaderChrID).IsLover(her.TargetID));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
    }

    [Fact]
    public void TheHeroineCourtedIsLeftThenWedAndDivorced()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var leader = CharacterModel.Instance.GetLeader();
        var social = SocialContactModel.Instance.GetSocialData(leader.ID);
        var texts = LocalizationManager.Instance;
        Engine.ClearLog();
        try
        {
            // not the knight youxia_2, whom the theft test may leave hating the leader
            var her = ShopTheatreTests.GoTo(leader.GetGender() == 0 ? "nvxia_2" : "family_member_3");
            // a stranger to the leader is not courted: her Chase row comes when talks have made her fond enough of him
            var fondness = SocialContactModel.Instance.GetSocialData(her.TargetID);
            if (fondness.GetImpression(leader.ID) == 0)
            {
                WorldDataTests.Interact(her, GeneralInteractionType.Talk);
                Assert.DoesNotContain(Rows(UIInteractionType.General), u => u.GeneralInteractionID == (int)GeneralInteractionType.Chase);
                UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            }
            // a lover is asked to bed where there is no room to rest (the market): not here
            Court(her);
            Assert.True(leader.HasModifier("chase_success"));
            WorldDataTests.Interact(her, GeneralInteractionType.SexWithMate);
            Assert.Equal(texts.GetText("1216"), Records().Last());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // the Breakup row ends it, once confirmed
            WorldDataTests.Interact(her, GeneralInteractionType.Breakup);
            BuildingTests.AnswerYes();
            Assert.False(social.IsLover(her.TargetID));
            Assert.True(CharacterModel.Instance.GetChrByID(her.TargetID).HasModifier("breakup"));
            Assert.Contains(texts.FormatTextID("1143", texts.GetText(ConstText.You), her.GetName()), Records());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // courted again and wed (a leader the world's own courtships have not wed already), the Divorce row parts them
            if (!social.HasMate())
            {
                Court(her);
                Befriend(her, SocialContactModel.Instance.mGameData.MarryAgreeImpressionMin); // her Marry row wants her fonder still
                WorldDataTests.Interact(her, GeneralInteractionType.Marry);
                Settle();
                Assert.True(social.IsMate(her.TargetID));
                UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
                WorldDataTests.Interact(her, GeneralInteractionType.Divorce);
                BuildingTests.AnswerYes();
                Assert.False(social.HasMate());
                Assert.True(leader.HasModifier("divorce"));
                Assert.Contains(texts.FormatTextID("1149", texts.GetText(ConstText.You), her.GetName()), Records());
                UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            }
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }
    [Fact]
    public void TheHeroineKilledLeavesACorpseThatIsSearchedAndBeheaded()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var backpack = ItemModel.Instance.Inventory[InventoryType.Backpack];
        int heads = backpack.GetItemAmount("head");
        Engine.ClearLog();
        try
        {
            // beaten to comatose, then struck again where she lies: she dies, and her corpse lies in the region
            var her = ShopTheatreTests.GoTo("nvxia");
            WorldDataTests.Interact(her, GeneralInteractionType.Hit);
            BuildingTests.AnswerYes();
            Assert.True(QuestTests.FightOut());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            WorldDataTests.Interact(her, GeneralInteractionType.Hit);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Equal(EntityState.Dead, her.State);
            Engine.RunFrames(5);
            var corpse = (CorpseEntity)BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>()
                .Select(u => MapEntityModel.Instance.GetEntityData(u.EntityID)).Single(e => e is CorpseEntity);
            // its detail offers Investigate, which describes it, and Decapitate, which takes the head into the backpack
            WorldDataTests.Interact(corpse, GeneralInteractionType.Investigate);
            Assert.Equal(corpse.GetDesc(), Records().Last());
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            WorldDataTests.Interact(corpse, GeneralInteractionType.Decapitate);
            Assert.True(corpse.GetTarget<CorpseData>().Headless);
            Assert.Equal(heads + 1, backpack.GetItemAmount("head"));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally { Dump(); WorldDataTests.GoHome(); }
    }
}

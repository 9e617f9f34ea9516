using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class TreeReachTests
{
    public TreeReachTests(BootedGame game) { }

    // The behaviour trees: with game time running from a new game, the disciples' tree reaches
    // every one of its tasks at school (a garden standing for the visit), and the NPCs of the shipped
    // maps (MapEntityAI) meet encounters, eat, sleep, work, walk and travel between their maps, with
    // no error.
    [Fact]
    public void GameTimeReachesEveryDiscipleTaskAndTheNpcsNeeds()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var trees = Singleton<MapEntityAIManager>.Instance.AIDataMap;
        foreach (var task in trees.Values.SelectMany(d => d.AITree.FindTasks<Task>()))
            task.NodeData.ExecutionStatus = TaskStatus.Inactive;
        var disciple = trees.Values.First(d => d.EntityAI.AIType == EntityAIType.Disciple).AITree.FindTasks<Task>()
            .Where(t => t is not ParentTask).Select(t => t.GetType().Name).ToHashSet();
        var needs = new[] { "EAIActionEncounter:Success", "EAIActionEat:Success", "EAIActionSleep:Success", "EAIActionMoveTo:Success", "EAIActionTravel:Success",
            "EAIActionWork:Success" };
        var reached = new HashSet<string>();
        var maps = new HashSet<string>();
        bool Reached(params string[] tasks)
        {
            foreach (var data in trees.Values)
            {
                var ai = data.EntityAI;
                if (ai.AIType == EntityAIType.Entity && ai.Running)
                    maps.Add(MapEntityModel.Instance.GetEntityData(ai.EntityID).LocationID);
                foreach (var task in data.AITree.FindTasks<Task>().Where(t => t.NodeData.ExecutionStatus != TaskStatus.Inactive))
                    reached.Add(ai.AIType == EntityAIType.Disciple ? task.GetType().Name : task.GetType().Name + ":" + task.NodeData.ExecutionStatus);
            }
            return tasks.All(reached.Contains);
        }
        var model = BuildingModel.Instance;
        BuildingData garden = null;
        Engine.ClearLog();
        try
        {
            // No garden yet: a disciple who draws entertainment has nothing to do and walks around.
            Assert.True(BuildingTests.RunTime(() => Reached("DAIActionWalkAround"), 1000));
            garden = BuildingTests.Build((int)BuildingType.Garden, "25");
            Assert.True(BuildingTests.RunTime(() => Reached(disciple.Concat(needs).ToArray()), 6000),
                string.Join(" ", disciple.Concat(needs).Except(reached)));
            Assert.True(maps.Count >= 2);
            // an NPC's chance find names the amount found, also when it joins a stack in the backpack (it read 0件米饭)
            Assert.DoesNotContain(SocialContactModel.Instance.mUserData.ChrSocialMap.Values.SelectMany(s => s.Records), r => r.Text == ConstText.EntityEncounterGetItem && r.Args.StartsWith("0"));
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            if (garden != null)
            {
                Assert.True(BuildingTests.RunTime(() => !model.mUserData.constructingBuildings.Contains(garden.ID), 10));
                model.RemoveBuilding(garden.ID);
            }
        }
    }

    /// <summary>
    /// The player's answers to what the world puts up while time runs: a dialog's last option (no to
    /// a courtship or a challenge, the money for hired killers), yes to a notice, and a battle begun
    /// from its preparation on auto and left from its result.
    /// </summary>
    static void AnswerTheWorld()
    {
        T Open<T>(PanelEnum panel) where T : PanelBase => UIManager.Instance.GetUniquePanel(panel) is T open && open.isOpen ? open : null;
        if (Open<PanelDialog>(PanelEnum.Dialog) is { } dialog && dialog.ButtonList.Count > 0)
            Engine.Click(dialog.ButtonList.GetItem(dialog.ButtonList.Count - 1).gameObject);
        if (Open<PanelPrompt>(PanelEnum.Prompt) is { } prompt)
            Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject);
        if (Open<PanelBattlePrepare>(PanelEnum.BattlePrepare) is { } prepare)
        {
            prepare.GetComponentsInChildren<Toggle>(true).First(t => t.gameObject.name == "Toggle").isOn = true;
            Engine.Click(NewGameSetup.ButtonNamed(prepare, "PrepareDoneBtn").gameObject);
        }
        if (Open<PanelBattleOver>(PanelEnum.BattleOver) is { } over)
            Engine.Click(NewGameSetup.ButtonNamed(over, "CloseBtn").gameObject);
    }

    /// <summary>No battle is set or fought and no dialog or notice waits for an answer.</summary>
    static bool Calm() => BattleManager.Instance.BattleState == BattleState.Exited && BattleManager.Instance.GetBattlePlayers().Count == 0
        && BootedGame.Panel<PanelBattlePrepare>() == null && BootedGame.Panel<PanelDialog>() == null && BootedGame.Panel<PanelPrompt>() == null;

    /// <summary>The party walks to the character and gives it money through the give screen's money button.</summary>
    static void GiveMoney(MapEntityData chr, int money)
    {
        WorldDataTests.WalkTo(chr);
        WorldDataTests.Interact(chr, GeneralInteractionType.Give);
        var give = BootedGame.Panel<PanelSelectBackpack>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(give, "MoneyBtn").gameObject));
        var amount = BootedGame.Panel<PanelInputAmount>();
        amount.InputField.text = money.ToString();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amount, "ConfirmBtn").gameObject));
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
    }

    /// <summary>A character of the given kind that is on the island and up (they travel between the cities).</summary>
    static MapEntityData OnTheIsland(string infoID)
    {
        MapEntityData found = null;
        Assert.True(BuildingTests.RunTime(() =>
        {
            AnswerTheWorld();
            found = MapEntityModel.Instance.mUserData.mEntityDataDict.Values.FirstOrDefault(e =>
                e.InfoID == infoID && e.LocationID == "xuanyuandao" && e.State == EntityState.Normal);
            return found != null;
        }, 3000, 0.5f));
        return found;
    }

    // The NPCs of the shipped world: from a new game the leader rides to the island with two
    // disciples and stays in its hall while game time runs. The island's shops, gambling house,
    // brothel, temple and clinic, its wanderers, monks and family disciples and the party give every
    // task of the NPCs' tree (MapEntityAI) its place: each runs, and the ones that look for a place,
    // a state or the party succeed, the party's courtship, marriage, gifts and revenge among them.
    // The player only plays: collects a book into the library (the monks read it), courts a monk
    // with money (he gives back) and has a family disciple along for a while, for whom the companion
    // check runs; that check succeeds only for a companion who comes to hate the leader, which the
    // game lets no player cause to one who follows (no blow, no theft), so it is only seen to run.
    [Fact]
    public void GameTimeOnTheShippedWorldRunsEveryNpcTask()
    {
        // a new game: back to the main menu from the option screen (earlier tests have aged the world), where two of
        // the founding disciples are made women on the create-school screen (the draws may make none)
        var create = NewGameSetup.ToCreateSchool();
        foreach (int row in new[] { 1, 2 })
        {
            Assert.True(Engine.Click(create.CharacterList.GetItem(row).gameObject));
            Assert.True(Engine.Click(create.FemaleToggle.gameObject));
        }
        NewGameSetup.EnsureSchoolConfirmed();
        var map = MapModel.Instance;
        var entities = MapEntityModel.Instance;
        ShopTests.Buy(("book_wenxue", 1)); // from the island's shopkeeper
        var inventory = UIManager.Instance.OpenUnique(PanelEnum.Inventory);
        Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(inventory, "AllCollectBtn").gameObject));
        UIManager.Instance.Close(inventory);
        Assert.True(KnowledgeModel.Instance.HasCollectKnowledgeBook("book_wenxue"));
        int held = ItemModel.Instance.GetMoney();
        ItemModel.Instance.AddMoney(200000, MsgShowType.None); // a give: the 50000 given to the monk below is far beyond a new game's purse and what play earns here
        Engine.ClearLog();
        try
        {
            // two unattached disciples, women where there are such: most of the island's NPCs who court are men
            var chars = CharacterModel.Instance;
            bool Attached(int id) => SocialContactModel.Instance.GetSocialData(id) is var social && (social.LoversCount > 0 || social.HasMate());
            var party = chars.GetPlayerChrIDList().Where(id => id != chars.mUserData.LeaderChrID && chars.GetChrByID(id).IsInSchool())
                .OrderBy(Attached).ThenBy(id => chars.GetChrByID(id).GetGender() != 1).Take(2).ToList();
            WorldDataTests.TravelTo("xuanyuandao", "轩", party.Contains);
            Assert.Equal(party.Count + 1, map.mUserData.DispatchedChrIDList.Count);
            var monk = OnTheIsland("heshang");
            GiveMoney(monk, 25000);
            GiveMoney(monk, 25000);
            var companion = OnTheIsland("family_member");
            WorldDataTests.WalkTo(companion);
            WorldDataTests.Interact(companion, GeneralInteractionType.Talk);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            CharacterInteractionTests.Befriend(companion, SocialContactModel.Instance.mGameData.ChaseAgreeImpressionMin); // more talks, till she is fond enough to come along
            WorldDataTests.Interact(companion, GeneralInteractionType.InviteMate);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Equal(companion.ID, entities.mUserData.MateID);
            WorldDataTests.WalkTo("xuanyuandao", "dating");

            var trees = Singleton<MapEntityAIManager>.Instance.AIDataMap;
            var npcTasks = trees.Values.Where(d => d.EntityAI.AIType == EntityAIType.Entity).SelectMany(d => d.AITree.FindTasks<Task>()).ToList();
            foreach (var task in npcTasks)
                task.NodeData.ExecutionStatus = TaskStatus.Inactive;
            var eai = typeof(EAIActionCheckMate).Assembly.GetTypes().Where(t => t.Name.StartsWith("EAI") && typeof(Task).IsAssignableFrom(t)).Select(t => t.Name).ToList();
            Assert.Equal(eai.OrderBy(n => n), npcTasks.Where(t => t is not ParentTask).Select(t => t.GetType().Name).Distinct().OrderBy(n => n));
            var succeed = new[] { "BuyArmor", "BuyCloth", "BuyMedicine", "BuyWeapon", "Confession", "Gamble", "Heal", "PerformMartial", "Read",
                "SellGoods", "TakeMedicine", "Whore", "WooPlayer", "MarryPlayer", "GiftPlayer", "Revenge", "RevengePlayer", "Preach", "Punish",
                "Cure", "BecomeGoodFriend" }.Select(t => "EAIAction" + t).ToList();
            var ran = new HashSet<string>();
            var succeeded = new HashSet<string>();
            var asked = new List<string>(); // the world's dialogs, as put up
            string repenting = null; // the name the map's list gives one repenting at the temple
            bool Reached(IEnumerable<string> run, IEnumerable<string> success)
            {
                if (BootedGame.Panel<PanelDialog>() is { } shown)
                    asked.Add(shown.TitleText.text);
                AnswerTheWorld();
                foreach (var data in trees.Values)
                {
                    if (data.EntityAI.AIType != EntityAIType.Entity)
                        continue;
                    if (data.EntityAI.Status == AIStatus.Confession)
                        repenting ??= entities.GetEntityData(data.EntityAI.EntityID).GetFullName();
                    foreach (var task in data.AITree.FindTasks<Task>())
                    {
                        if (task.NodeData.ExecutionStatus == TaskStatus.Inactive || task is ParentTask)
                            continue;
                        ran.Add(task.GetType().Name);
                        if (task.NodeData.ExecutionStatus == TaskStatus.Success)
                            succeeded.Add(task.GetType().Name);
                    }
                }
                return run.All(ran.Contains) && success.All(succeeded.Contains);
            }
            // half a second a frame: five game minutes, a group of trees ticked each frame
            Assert.True(BuildingTests.RunTime(() => Reached(new[] { nameof(EAIActionCheckMate) }, new string[0]), 400, 0.5f));
            WorldDataTests.Interact(companion, GeneralInteractionType.RemoveMate);
            BuildingTests.AnswerYes();
            Assert.Null(entities.mUserData.MateID);
            var gifts = new List<string>(); // the gifts' records: "X送给Y1件花瓶。"
            var paid = new List<string>(); // the money paid to killers sent after the party: "你赔了4000两银子，替X了结了这段恩怨。"
            System.Action<RecordData> onGift = r => { if (r.Text.Contains("送给")) gifts.Add(r.Text); if (r.Text.Contains("了结了这段恩怨")) paid.Add(r.Text); };
            EventDispatcher.AddListener("Record.AddRecord", onGift);
            var feuds = new List<(int id, SocialRecord record)>(); // a revenge fight's two records, the avenger's first
            System.Action<int, SocialRecord> onFeud = (id, r) => { if (r.Text is "60008" or "60009") feuds.Add((id, r)); };
            EventDispatcher.AddListener("Character.AddContactRecord", onFeud);
            Assert.True(BuildingTests.RunTime(() => Reached(eai, succeed), 200000, 0.5f),
                "not run: " + string.Join(" ", eai.Except(ran)) + "; not succeeded: " + string.Join(" ", succeed.Except(succeeded)));
            EventDispatcher.RemoveListener("Record.AddRecord", onGift);
            EventDispatcher.RemoveListener("Character.AddContactRecord", onFeud);
            Assert.StartsWith("（忏悔中）", repenting);
            Assert.NotEmpty(gifts);
            Assert.All(gifts, g => Assert.DoesNotContain("一份", g));
            // killers sent after the party are counted as people (仇家二人, it read 二个仇家) and paid off in 两, as the
            // dialog's button offers (the record read 文钱)
            Assert.All(asked.Where(t => t.Contains("找上门来")), t => Assert.Matches("^仇家[一二三四五六七八九十]+人找上门来", t));
            Assert.All(paid, p => Assert.Matches("^你赔了\\d+两银子，替.+了结了这段恩怨。$", p));
            var carried = entities.mUserData.mEntityDataDict.Values.SelectMany(e => e.GetBackpackList(true) ?? new List<int>()).ToHashSet();
            Assert.All(ItemModel.Instance.mItemListUserData.ItemDataMap.Values.Where(i => i.InfoID == "rice_dish"), i => Assert.Contains(i.ID, carried)); // the dishes eaten up are gone
            // a gambler of the island: his detail's experiences tell his winnings, losses and wages in the game's money, 两
            var gambler = entities.mUserData.mEntityDataDict.Values.First(e => e.LocationID == "xuanyuandao" && e.GetEntityType() == MapEntityType.Character
                && SocialContactModel.Instance.GetSocialData(e.TargetID)?.Records.Any(r => r.Text is "60049" or "60050") == true);
            var detail = WorldDataTests.OpenDetail(gambler);
            detail.Container["SocialToggle"].Toggle.isOn = true;
            var bets = Enumerable.Range(0, detail.mExperiencetemList.Count).Select(i => detail.mExperiencetemList.GetItem(i).GetComponent<TMPro.TextMeshProUGUI>().text).Where(t => t.Contains("赌钱") || t.Contains("做工")).ToList();
            Assert.NotEmpty(bets);
            Assert.All(bets, t => Assert.Matches(@"(赌钱，(赢|输)了|做工，挣了)\d+两[。，]", t));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            // one of the island who sought revenge and was beaten: his experiences tell a fight lost, not that he was the one sought (it read 在…被…寻仇)
            var avenger = feuds.Where((f, i) => i % 2 == 0 && f.record.Text == "60009").Select(f => (entity: entities.GetEntityByChrID(f.id), f.record))
                .First(f => f.entity?.LocationID == "xuanyuandao" && SocialContactModel.Instance.GetSocialData(f.entity.TargetID).Records.Contains(f.record)).entity;
            detail = WorldDataTests.OpenDetail(avenger);
            detail.Container["SocialToggle"].Toggle.isOn = true;
            var fights = Enumerable.Range(0, detail.mExperiencetemList.Count).Select(i => detail.mExperiencetemList.GetItem(i).GetComponent<TMPro.TextMeshProUGUI>().text).ToList();
            Assert.Contains(fights, t => t.Contains("落了下风"));
            Assert.DoesNotContain(fights, t => System.Text.RegularExpressions.Regex.IsMatch(t, "被.+寻仇"));
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            // a fight or a question the world has just put up is seen through, not left to the next test
            BuildingTests.RunTime(() => { AnswerTheWorld(); return Calm(); }, 3000, 0.5f);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            if (entities.mUserData.MateID != null)
                entities.UnsetMate(); // only when the test stopped before the party parted from the companion
            if (MapModel.IsTraveling)
                WorldDataTests.GoHome();
            // the robbers and the revenge of the long run take what they will of the give: the purse is not left
            // below what the new game held, which the jobs after work from
            if (ItemModel.Instance.GetMoney() < held)
                ItemModel.Instance.AddMoney(held - ItemModel.Instance.GetMoney(), MsgShowType.None);
        }
    }
}

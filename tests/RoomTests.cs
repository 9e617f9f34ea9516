using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class RoomTests
{
    readonly ITestOutputHelper output;
    public RoomTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>A founder other than the leader (the rooms' pickers take one at work too: the room's work replaces it).</summary>
    static Character Disciple()
    {
        var leader = CharacterModel.Instance.GetLeader();
        return CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != leader.ID));
    }

    /// <summary>A founder other than the leader whom the new game made literate (wenxue 50 or more, as the new game's draws
    /// fall), to write in the class room.</summary>
    static Character LiterateDisciple()
    {
        var leader = CharacterModel.Instance.GetLeader();
        return CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != leader.ID && CharacterModel.Instance.GetChrByID(id).GetKnowledgeLevel("wenxue") >= 50));
    }

    /// <summary>A click on the disciple's cell of the job turns it on or off.</summary>
    internal static void ClickScheduleCell(int chrID, DispatchType job) => SocialTests.OnScheduleScreen(panel =>
    {
        var row = Enumerable.Range(0, panel.mChrItemList.Count).Select(panel.mChrItemList.GetItem).First(r => panel.mChrItemList.TryGetData(r, out int id) && id == chrID);
        var cells = row.GetComponentsInChildren<ItemList>(true).First(l => l.name == "ScheduleItemList");
        Assert.True(Engine.Click(cells.GetItem(ScheduleModel.Instance.GetScheduleTypeList().IndexOf((int)job)).gameObject));
    });

    /// <summary>The job's column menu turns it on (entry 0) or off (entry 1) for everyone.</summary>
    static void ScheduleColumn(DispatchType job, int entry) => SocialTests.OnScheduleScreen(panel =>
    {
        Assert.True(Engine.Click(panel.mTitleItemList.GetItem(ScheduleModel.Instance.GetScheduleTypeList().IndexOf((int)job)).GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == "Button").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelPopupMenu>().mItemList.GetItem(entry).gameObject));
    });

    /// <summary>
    /// The schedule screen leaves the disciple only the job on (alone: the job's column is turned off for the
    /// others first): the schedule sends it to the room, and time runs until the work shows; then a click turns
    /// the job off too, and the schedule sends it out of the room. Its schedule (and the column) is all on again after.
    /// </summary>
    static void WorkInRoom(int chrID, DispatchType job, Func<bool> worked, bool alone = false)
    {
        SocialTests.ScheduleOnly(chrID, job);
        if (alone)
        {
            ScheduleColumn(job, 1);
            ClickScheduleCell(chrID, job);
        }
        try
        {
            Assert.True(BuildingTests.RunTime(() => SchoolModel.Instance.GetWorkData(chrID).Schedule == job, 600));
            Assert.True(BuildingTests.RunTime(worked, 600));
            ClickScheduleCell(chrID, job);
            Assert.True(BuildingTests.RunTime(() => SchoolModel.Instance.GetWorkData(chrID).Schedule != job, 300));
        }
        finally
        {
            if (alone)
                ScheduleColumn(job, 0);
            SocialTests.ScheduleAll(chrID);
        }
    }

    [Fact]
    public void TrainingRoomPractisesTheChosenSkill()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.TrainingRoom, "11");
        Engine.ClearLog();
        var chr = Disciple();
        // the manual, bought, goes to the school's collection from the item tab's menu
        var detail = LeftoverTests.CollectChangquan(chr.ID);
        // the training tab's learn button: the disciple learns it; the auto-training button picks it to train
        detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2);
        if (!chr.MartialSkills.ContainsKey("changquan"))
        {
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "LearnMartialBtn").gameObject));
            LeftoverTests.Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        }
        Assert.True(Engine.Click(detail.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == "MartialBtn" && b.transform.parent.name == "AutoTrainningRoot").gameObject));
        var trainable = BootedGame.Panel<PanelCharacterMartialList>(); // on the tab of the skill's type
        trainable.GetComponentsInChildren<ItemList>().First(l => l.name == "TypeToggles").GetItem(MartialSkillModel.Instance.GetSkillInfoByID("changquan").TypeList[0]).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        LeftoverTests.Pick(trainable, "changquan");
        Assert.Equal("changquan", chr.GetTrainingMartialID());
        UIManager.Instance.Close(detail);
        // the schedule sends the disciple to the training room, where the chosen skill rises; then out of it
        var skill = chr.GetMartialSkillDataByID("changquan");
        int level = skill.Lvl;
        WorkInRoom(chr.ID, DispatchType.Train, () => TrainingRoomModel.Instance.GetChrList(room.ID).Contains(chr.ID) && skill.Lvl > level);
        Dump();
        Assert.DoesNotContain(chr.ID, TrainingRoomModel.Instance.GetChrList(room.ID));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>Another character chosen in the character detail's side list.</summary>
    internal static void Choose(PanelCharacterDetailWithList detail, Character chr)
    {
        var rows = detail.CharacterList;
        Assert.True(Engine.Click(Enumerable.Range(0, rows.Count).Select(rows.GetItemInList).First(t => t.gameObject.activeSelf && t.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(x => x.name == "Name" && x.text == chr.GetGroupOrName())).gameObject));
        Engine.RunFrames(2);
    }

    /// <summary>A knowledge's rank names by level / 50: 初窥门径 below 50, then a martial skill's at the same level.</summary>
    static readonly string[] KnowledgeRanks = { "初窥门径", "登堂入室", "渐入佳境", "驾轻就熟", "融会贯通", "炉火纯青", "出类拔萃", "出神入化", "登峰造极", "返璞归真", "已臻化境" };

    [Fact]
    public void ClassRoomReadersStudyTheirKnowledge()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.ClassRoom, "12");
        Engine.ClearLog();
        var chr = Disciple();
        // the book, bought from the island's shopkeeper, goes to the school's library from the item tab's menu
        bool collected = KnowledgeModel.Instance.HasCollectKnowledgeBook("book_wenxue");
        if (!collected)
            ShopTests.Buy(("book_wenxue", 1));
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        if (!collected)
        {
            NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "book_wenxue").Find("button").gameObject);
            NewGameDataTests.ClickMenuEntry("1037"); // Collect
            Assert.True(KnowledgeModel.Instance.HasCollectKnowledgeBook("book_wenxue"));
        }
        // the training tab's knowledge button lists the library's knowledge; the disciple picks it to study
        detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail.GetComponentInChildren<CharacterUITrainPanel>(), "KnowledgeBtn").gameObject));
        var pick = BootedGame.Panel<PanelSelectKnowledge>();
        Assert.NotNull(pick);
        string name = KnowledgeModel.Instance.GetKnowledgeInfoByID("wenxue").GetName();
        var list = pick.GetComponentsInChildren<ItemList>().First(l => l.name == "MartialSkillList");
        var row = Enumerable.Range(0, list.Count).Select(list.GetItem).First(t => t.gameObject.activeSelf && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == name);
        Assert.True(Engine.Click(row.Find("Button").gameObject)); // the row's detail tells the knowledge (was blank)
        Assert.Equal("读书识字、吟诗作文的学问。", pick.KnowledgeDetailUI.DescText.text);
        row.Find("Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(pick, "OKBtn").gameObject));
        Assert.Equal("wenxue", chr.playerData.KnowledgeID);
        // the button shows its rank and level: the rank as a martial skill's at that level
        int literate = chr.GetKnowledgeLevel("wenxue");
        var shown = detail.GetComponentInChildren<CharacterUITrainPanel>().transform.Find("KnowledgeTrainRoot/KnowledgeBtn");
        Assert.Equal($"{KnowledgeRanks[literate / 50]} - {literate}级", shown.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.name == "Level").text);
        // another disciple, who has picked none, chosen in the detail's list: his button shows no knowledge, not the last one's
        var other = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().First(id => string.IsNullOrEmpty(CharacterModel.Instance.GetChrByID(id).playerData?.KnowledgeID)));
        Choose(detail, other);
        Assert.All(shown.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => Assert.Equal("", t.text));
        UIManager.Instance.Close(detail);
        // the schedule sends the disciple reading in the class room, where the knowledge rises; then out of it
        int before = chr.GetKnowledgeData("wenxue")?.Exp ?? 0;
        WorkInRoom(chr.ID, DispatchType.Reading, () => SchoolModel.Instance.GetWorkData(chr.ID).ScheduleBuildingID == room.ID
            && chr.GetKnowledgeData("wenxue") is var k && k != null && (k.Lvl > 0 || k.Exp > before));
        Dump();
        Assert.DoesNotContain(chr.ID, ClassRoomModel.Instance.GetClassRoomData(room.ID).ReadingChrList);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>Played in a world of its own: a founder's changquan at 500 would change the shared world's training and draws. On the way, at 50, the training room names its rank.</summary>
    [Fact]
    public void ClassRoomWriterWritesThePlannedSummary() => EditorSaveTests.SecondStart.Play(typeof(RoomTests), nameof(WriteSummary));

    static void WriteSummary()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.ClassRoom, "12");
        var chr = LiterateDisciple();
        // the manual, bought with the school's silver, is collected from the item tab's menu; the training tab learns it
        var detail = LeftoverTests.CollectChangquan(chr.ID);
        // the founder writes below, so he is one the new game made literate (wenxue 50 or more): the knowledge tab's row names its rank
        int literate = chr.GetKnowledgeLevel("wenxue");
        Assert.InRange(literate, 50, 500);
        detail.CharacterDetailUI.TabToggleItemList.GetItem(2).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2);
        var knowledge = detail.GetComponentInChildren<CharacterUIKnowledgePanel>().KnowledgeList;
        var wenxue = Enumerable.Range(0, knowledge.Count).Select(knowledge.GetItemInList)
            .First(t => t.gameObject.activeInHierarchy && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == KnowledgeModel.Instance.GetKnowledgeInfoByID("wenxue").GetName());
        Assert.Equal("- " + KnowledgeRanks[literate / 50], wenxue.Find("Rank").GetComponent<TMPro.TextMeshProUGUI>().text);
        detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "LearnMartialBtn").gameObject));
        LeftoverTests.Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        UIManager.Instance.Close(detail);
        // a new school can't train it to 50, let alone 500 (~12 game years), in a test's span: the player sets it by the debug menu
        void SetLevel(int level) => SetChangquanLevel(chr.ID, level);
        // his detail's 拳掌造诣 (fist attainment) grows with changquan's rank: learnt at 1 (略有小成) it gives 10, at 50 (登堂入室) 20
        int fist = SchoolLifeTests.Shown(chr.ID, CharacterPropertyType.FistAttainment);
        SetLevel(50);
        Assert.Equal(fist + 10, SchoolLifeTests.Shown(chr.ID, CharacterPropertyType.FistAttainment));
        // the schedule sends the disciple to the training room; there, on the room's screen, his skill's row names its rank, the third
        var training = CraftTests.Room(BuildingType.TrainingRoom, "11");
        SocialTests.ScheduleOnly(chr.ID, DispatchType.Train);
        BuildingTests.OpenBuilding(training.ID);
        var trainingPanel = BootedGame.Panel<PanelTrainingRoom>();
        SmithyTests.Tab(trainingPanel, "介绍"); // the summary tab shows no skill list; it stands in the 演武 tab
        Assert.False(trainingPanel.GetComponentsInChildren<ItemList>(true).First(l => l.name == "SkillList").gameObject.activeInHierarchy);
        SmithyTests.Tab(trainingPanel, "演武");
        var skillRows = trainingPanel.GetComponentsInChildren<ItemList>(true).First(l => l.name == "SkillList");
        Transform Changquan() => Enumerable.Range(0, skillRows.Count).Select(skillRows.GetItemInList)
            .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text.Contains("长拳"));
        var chrRows = trainingPanel.GetComponentsInChildren<ItemList>(true).First(l => l.name == "ChrList"); // his row among the room's trainees shows his skills
        Transform Row() => Enumerable.Range(0, chrRows.Count).Select(chrRows.GetItemInList)
            .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.Find("Name/Text").GetComponent<TMPro.TextMeshProUGUI>().text == chr.GetName());
        Assert.True(BuildingTests.RunTime(() => Row() != null, 600));
        Assert.True(Engine.Click(Row().gameObject));
        Assert.NotNull(Changquan());
        Assert.Equal("登堂入室", Changquan().Find("Rank").GetComponent<TMPro.TextMeshProUGUI>().text);
        // his skill, picked, shows its detail; the screen opened again has none picked and shows no detail (the last pick's name stayed)
        Assert.True(Engine.Click(Changquan().gameObject));
        var picked = trainingPanel.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Single(t => t.name == "CurMartialNameText");
        Assert.Contains("长拳", picked.text);
        UIManager.Instance.Close(trainingPanel);
        BuildingTests.OpenBuilding(training.ID);
        Assert.False(picked.gameObject.activeInHierarchy);
        UIManager.Instance.Close(trainingPanel);
        SocialTests.ScheduleAll(chr.ID);
        SetLevel(500);
        Assert.Equal(fist + 100, SchoolLifeTests.Shown(chr.ID, CharacterPropertyType.FistAttainment)); // 已臻化境 gives 110
        // the class room's screen plans its summary; the schedule sends the founder writing it
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelClassRoom>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no plan buttons; they stand in the 信息 tab
        Assert.False(NewGameSetup.ButtonNamed(panel, "AddSummaryBtn").gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "信息");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AddSummaryBtn").gameObject));
        LeftoverTests.Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        UIManager.Instance.Close(panel);
        Engine.ClearLog();
        WorkInRoom(chr.ID, DispatchType.Writing, () => TrainingRoomModel.Instance.ContainsSummary("changquan"));
        Assert.Subset(CharacterInteractionTests.Records().ToHashSet(), new[] { "<color=#FFFFFF>长拳</color>的心得写成了。", "收藏了<color=#FFFFFF>长拳</color>心得。" }.ToHashSet());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>The debug menu's 设置武学等级 sets the character's changquan (learnt, where he hasn't it) to the level.</summary>
    static void SetChangquanLevel(int chrID, int level)
    {
        AudioDebugTests.Run("设置武学等级");
        BuildingTests.SelectCharacter(chrID);
        var skills = BootedGame.Panel<PanelSelectMartialSkill>(); // on the tab of the skill's type
        skills.TypeItemList.GetItem(MartialSkillModel.Instance.GetSkillInfoByID("changquan").TypeList[0]).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2); // the skill list fills
        LeftoverTests.Pick(skills, "changquan");
        AudioDebugTests.EnterAmount(level);
    }

    /// <summary>Played in a world of its own, as the summary's: a founder's changquan at 500. A record planned of a skill
    /// the school hasn't collected, whose manual is collected while the founder writes it, ends as a book in the vault;
    /// the book's collect entry tells that the skill is collected already.</summary>
    [Fact]
    public void ClassRoomWriterOfARecordCollectedMeanwhileLeavesABook() => EditorSaveTests.SecondStart.Play(typeof(RoomTests), nameof(WriteRecord));

    static void WriteRecord()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.ClassRoom, "12");
        var chr = LiterateDisciple();
        ShopTests.Buy(("manual_changquan", 1)); // the manual, bought, waits in the vault
        // a new school can't train changquan to 500 in a test's span: the player sets it by the debug menu (which teaches it)
        SetChangquanLevel(chr.ID, 500);
        // the class room's screen plans its record; the schedule sends the founder writing it
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelClassRoom>();
        SmithyTests.Tab(panel, "信息");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "AddRecordBtn").gameObject));
        LeftoverTests.Pick(BootedGame.Panel<PanelSelectMartialList>(), "changquan");
        UIManager.Instance.Close(panel);
        Engine.ClearLog();
        var writing = ClassRoomModel.Instance.GetClassRoomData(room.ID);
        SocialTests.ScheduleOnly(chr.ID, DispatchType.Writing);
        Assert.True(BuildingTests.RunTime(() => writing.TryGetWritingSchedule(chr.ID, out var record) && record.Progress > 0, 600));
        // while he writes, the manual is collected from the item tab's menu
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "manual_changquan").Find("button").gameObject);
        NewGameDataTests.ClickMenuEntry("1037"); // Collect
        Assert.True(MartialSkillModel.Instance.HasCollectMartial("changquan"));
        UIManager.Instance.Close(detail);
        // the record, written, goes to the vault as a book named for the skill
        var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
        Assert.True(BuildingTests.RunTime(() => vault.GetItemAmount("book-record") == 1, 600));
        SocialTests.ScheduleAll(chr.ID);
        detail = SchoolLifeTests.Detail(chr.ID, 5);
        var book = NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "book-record");
        Assert.Equal("<color=#FFFFFF>长拳</color>抄本", book.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "Name").text);
        // its collect entry says the skill is collected already, and the book stays
        NewGameDataTests.RightClick(book.Find("button").gameObject);
        NewGameDataTests.ClickMenuEntry("1037");
        Assert.Equal("此书已经收藏过了。", CharacterInteractionTests.Records().Last());
        Assert.Equal(1, vault.GetItemAmount("book-record"));
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void QuietRoomSitterGathersZhenqi()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.QuietRoom, "13");
        Engine.ClearLog();
        var chr = Disciple();
        var quiet = QuietroomModel.Instance;
        float zhenqi = ChannelModel.Instance.GetChannelRootData(chr.ID).Zhenqi;
        // the quiet room takes one sitter: the schedule sends the disciple there alone, where it gathers zhenqi; then out of it
        WorkInRoom(chr.ID, DispatchType.Zazen, () => quiet.GetRoomByChrID(chr.ID)?.ID == room.ID && ChannelModel.Instance.GetChannelRootData(chr.ID).Zhenqi > zhenqi, alone: true);
        Dump();
        Assert.Equal(room.ID, quiet.GetEmptyRoom().ID);
        // its screen's summary tab shows no zhenqi; it stands in the 信息 tab
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelQuietroom>();
        SmithyTests.Tab(panel, "介绍");
        Assert.False(panel.Container["ZhenqiText"].transform.gameObject.activeInHierarchy);
        UIManager.Instance.Close(panel);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void PenaltyRoomHoldsTheDiscipleUntilReleasedAndAfterAWeekItGrowsDepressedAndKeptFromFoodHungry()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.PenaltyRoom, "14");
        Engine.ClearLog();
        var chr = Disciple();
        int id = chr.ID;
        var penalty = PenaltyRoomModel.Instance;
        // the room's screen sends the disciple to reflect on faults (its dispatch button, the disciple picked); the days there are counted
        BuildingTests.OpenBuilding(room.ID);
        var panel = BootedGame.Panel<PanelPenaltyRoom>();
        SmithyTests.Tab(panel, "介绍"); // the summary tab shows no dispatch button; it stands in the 受罚弟子 tab
        Assert.False(NewGameSetup.ButtonNamed(panel, "DispatchBtn").gameObject.activeInHierarchy);
        SmithyTests.Tab(panel, "受罚弟子");
        Transform Row() => Enumerable.Range(0, panel.ChrItemList.Count).Select(panel.ChrItemList.GetItem)
            .First(t => t.Find("DetailBtn/Name").GetComponent<TMPro.TextMeshProUGUI>().text == chr.GetGroupOrName());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "DispatchBtn").gameObject));
        BuildingTests.SelectCharacter(id);
        Assert.Equal(DispatchType.Introspection, SchoolModel.Instance.GetWorkData(id).Dispatch);
        Assert.Equal(room.ID, SchoolModel.Instance.GetWorkData(id).DispatchBuildingID);
        Assert.True(penalty.TryGetPenaltyData(id, out var data));
        // and forbids it food
        Row().Find("EatToggle").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.True(data.ForbidEat);
        UIManager.Instance.Close(panel);
        Assert.True(BuildingTests.RunTime(() => data.Duration >= 60, 600));
        // past a week there, at each day's end the disciple may leave the school, or stays on depressed.
        // The game is quick-saved (F5) shortly before the eighth day's end; while the disciple leaves, the
        // save is quick-loaded (F6) and the day ends again.
        const int beforeTheEnd = 24 * 60 - 200;
        Assert.True(BuildingTests.RunTime(() => data.SadDuration >= beforeTheEnd, 5000));
        Assert.True(ArchiveLoadTests.AnswerYesUntil(() => !UIManager.Instance.IsCovered(BootedGame.Panel<PanelMain>(), out _)));
        var autoSlots = ArchiveModel.Instance.CurArchiveData.GetAutoSlots();
        var saved = autoSlots.LastOrDefault();
        Engine.TapKey(KeyCode.F5);
        Assert.True(Engine.RunUntil(() => autoSlots.LastOrDefault() != saved && BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        for (int tries = 0; ; tries++)
        {
            Assert.True(penalty.TryGetPenaltyData(id, out data) && data.SadDuration >= beforeTheEnd); // the day has not ended yet
            Assert.True(BuildingTests.RunTime(() => !penalty.TryGetPenaltyData(id, out _) || data.SadDuration < beforeTheEnd, 3000));
            if (penalty.TryGetPenaltyData(id, out _))
                break;
            Assert.True(tries < 10); // at each day's end the disciple stays with a chance of at least seven in ten
            string archive = ArchiveModel.Instance.CurArchiveData.ID;
            GlobalUserSettingManager.Setting.LastLoadTimeMap?.Remove(archive);
            // the notice of the leaving, which covers the main screen and keeps F6 from it, is confirmed first
            Assert.True(ArchiveLoadTests.AnswerYesUntil(() => !UIManager.Instance.IsCovered(BootedGame.Panel<PanelMain>(), out _)));
            Engine.TapKey(KeyCode.F6);
            Assert.True(ArchiveLoadTests.AnswerYesUntil(() => GlobalUserSettingManager.Setting.GetLastLoadTime(archive) > 0));
            Engine.RunFrames(5);
        }
        chr = CharacterModel.Instance.GetChrByID(id);
        Assert.True(chr.HasModifier("school-yiyu"));
        SchoolLifeTests.ShowsModifier(id, "school-yiyu"); // the disciple's detail shows it
        SchoolLifeTests.ShowsModifier(id, "hungry"); // and, kept from food, that it is hungry
        // the room's screen lets the disciple go (its row's cancel button)
        BuildingTests.OpenBuilding(room.ID);
        panel = BootedGame.Panel<PanelPenaltyRoom>();
        Assert.True(Engine.Click(Row().Find("CancelBtn").gameObject));
        UIManager.Instance.Close(panel);
        Dump();
        Assert.False(penalty.TryGetPenaltyData(id, out _));
        Assert.Equal(DispatchType.None, SchoolModel.Instance.GetWorkData(id).Schedule);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

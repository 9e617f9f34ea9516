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

    [Fact]
    public void TrainingRoomPractisesTheChosenSkill()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.TrainingRoom, "11");
        Engine.ClearLog();
        var chr = Disciple();
        ItemModel.Instance.TryGetItemInfo("manual_changquan", out var manual);
        manual.Collect(false);
        var skill = chr.LearnMartialSkill("changquan", false);
        int level = skill.Lvl;
        // the training room's worker list: the disciple trains the chosen skill there
        Assert.True(TrainingRoomModel.Instance.ScheduleChr(room.ID, chr.ID, "changquan"));
        Assert.Equal(DispatchType.Train, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.True(BuildingTests.RunTime(() => skill.Lvl > level, 600));
        TrainingRoomModel.Instance.UnScheduleChr(chr.ID);
        Dump();
        Assert.DoesNotContain(chr.ID, TrainingRoomModel.Instance.GetChrList(room.ID));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void ClassRoomReadersStudyTheirKnowledge()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var room = CraftTests.Room(BuildingType.ClassRoom, "12");
        Engine.ClearLog();
        var chr = Disciple();
        // the book in the vault goes to the school's library from the item tab's menu
        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "book_wenxue", 1);
        var detail = SchoolLifeTests.Detail(chr.ID, 5);
        NewGameDataTests.RightClick(NewGameDataTests.Row(detail.GetComponentInChildren<CharacterUIPropPanel>(), "book_wenxue").Find("button").gameObject);
        NewGameDataTests.ClickMenuEntry("1037"); // Collect
        Assert.True(KnowledgeModel.Instance.HasCollectKnowledgeBook("book_wenxue"));
        // the training tab's knowledge button lists the library's knowledge; the disciple picks it to study
        detail.CharacterDetailUI.TabToggleItemList.GetItem(3).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.RunFrames(2);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail.GetComponentInChildren<CharacterUITrainPanel>(), "KnowledgeBtn").gameObject));
        var pick = BootedGame.Panel<PanelSelectKnowledge>();
        Assert.NotNull(pick);
        string name = KnowledgeModel.Instance.GetKnowledgeInfoByID("wenxue").GetName();
        var list = pick.GetComponentsInChildren<ItemList>().First(l => l.name == "MartialSkillList");
        var row = Enumerable.Range(0, list.Count).Select(list.GetItem).First(t => t.gameObject.activeSelf && t.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text == name);
        row.Find("Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(pick, "OKBtn").gameObject));
        Assert.Equal("wenxue", chr.playerData.KnowledgeID);
        UIManager.Instance.Close(detail);
        // and goes reading in the class room
        int before = chr.GetKnowledgeData("wenxue")?.Exp ?? 0;
        ClassRoomModel.Instance.ScheduleReading(room.ID, chr);
        Assert.Equal(DispatchType.Reading, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.True(BuildingTests.RunTime(() => chr.GetKnowledgeData("wenxue") is var k && k != null && (k.Lvl > 0 || k.Exp > before), 600));
        ClassRoomModel.Instance.UnScheduleChr(chr.ID);
        Dump();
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
        Assert.Equal(room.ID, quiet.GetEmptyRoom().ID);
        float zhenqi = ChannelModel.Instance.GetChannelRootData(chr.ID).Zhenqi;
        // the quiet room takes one sitter, who meditates there
        quiet.ScheduleChr(room.ID, chr.ID);
        Assert.Equal(DispatchType.Zazen, SchoolModel.Instance.GetWorkData(chr.ID).Dispatch);
        Assert.Null(quiet.GetEmptyRoom());
        Assert.True(BuildingTests.RunTime(() => ChannelModel.Instance.GetChannelRootData(chr.ID).Zhenqi > zhenqi, 600));
        quiet.UnScheduleChr(chr.ID);
        Dump();
        Assert.Equal(room.ID, quiet.GetEmptyRoom().ID);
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
        var panel = (PanelPenaltyRoom)UIManager.Instance.OpenUnique(PanelEnum.PenaltyRoom, room.ID);
        Transform Row() => Enumerable.Range(0, panel.ChrItemList.Count).Select(panel.ChrItemList.GetItem)
            .First(t => t.Find("DetailBtn/Name").GetComponent<TMPro.TextMeshProUGUI>().text == chr.GetGroupOrName());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "DispatchBtn").gameObject));
        var select = BootedGame.Panel<PanelSelectCharacter>();
        Assert.NotNull(select);
        select.OnChrSelected(id, true);
        select.OnOKBtnClick();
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
            Engine.TapKey(KeyCode.F6);
            Assert.True(ArchiveLoadTests.AnswerYesUntil(() => GlobalUserSettingManager.Setting.GetLastLoadTime(archive) > 0));
            Engine.RunFrames(5);
        }
        chr = CharacterModel.Instance.GetChrByID(id);
        Assert.True(chr.HasModifier("school-yiyu"));
        SchoolLifeTests.ShowsModifier(id, "school-yiyu"); // the disciple's detail shows it
        SchoolLifeTests.ShowsModifier(id, "hungry"); // and, kept from food, that it is hungry
        // the room's screen lets the disciple go (its row's cancel button)
        panel = (PanelPenaltyRoom)UIManager.Instance.OpenUnique(PanelEnum.PenaltyRoom, room.ID);
        Assert.True(Engine.Click(Row().Find("CancelBtn").gameObject));
        UIManager.Instance.Close(panel);
        Dump();
        Assert.False(penalty.TryGetPenaltyData(id, out _));
        Assert.Equal(DispatchType.None, SchoolModel.Instance.GetWorkData(id).Schedule);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

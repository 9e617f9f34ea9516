using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class MartialTests
{
    readonly ITestOutputHelper output;
    public MartialTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>The main hall's research button (to select one, or to change the current one) opens the tech tree over
    /// the hall's screen, which is returned to be closed.</summary>
    internal static PanelMainHall OpenTechTree()
    {
        BuildingTests.OpenBuilding(CraftTests.Room(BuildingType.MainHall, "17").ID);
        Engine.RunFrames(3);
        var hall = BootedGame.Panel<PanelMainHall>();
        SmithyTests.Tab(hall, "介绍"); // the summary tab shows no research buttons; they stand in the 研究 tab
        Assert.False(NewGameSetup.ButtonNamed(hall, "SelectResearchBtn").gameObject.activeInHierarchy);
        SmithyTests.Tab(hall, "研究");
        Assert.Single(new[] { "SelectResearchBtn", "ChangeResearchBtn" }, n => NewGameSetup.ButtonNamed(hall, n).gameObject.activeInHierarchy); // by whether one is picked
        Assert.Equal(NewGameSetup.ButtonNamed(hall, "ChangeResearchBtn").gameObject.activeInHierarchy, hall.ResearchProgressImage.gameObject.activeInHierarchy); // the picked one's bar with it
        var research = new[] { "SelectResearchBtn", "ChangeResearchBtn" }.Select(n => NewGameSetup.ButtonNamed(hall, n)).First(b => b.gameObject.activeInHierarchy);
        Assert.True(Engine.Click(research.gameObject));
        return hall;
    }

    /// <summary>The basic research, unless done: the tech tree's start button begins it and the researchers finish it
    /// while game time passes (it unlocks the first recipes).</summary>
    internal static void ResearchBasic()
    {
        CraftTests.Room(BuildingType.MainHall, "17"); // researchers work in the main hall
        var data = TechnologyModel.Instance.GetResearchDataById("research_basic");
        if (data.status == ResearchStatus.Unlocked)
        {
            var hall = OpenTechTree();
            Engine.RunFrames(2);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelTechTree>(), "StartBtn").gameObject));
            TradeAndTripTests.CloseHall(hall);
        }
        Assert.True(BuildingTests.RunTime(() => data.status == ResearchStatus.Completed, 600));
    }

    [Fact]
    public void TheDebugMenusUnlockedSpecialIsLinkedToTheLeadersFistArt() => EditorSaveTests.SecondStart.Play(typeof(MartialTests), nameof(LinkTheSpecial)); // in a world of its own: the leader keeps it

    static void LinkTheSpecial()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Character hero = CharacterModel.Instance.GetLeader();
        BattleTests.TakeUpChangquan(hero);
        AudioDebugTests.Run("解锁全部感悟");
        Assert.Contains("领悟了奥义「开碑」。", RecordModel.Instance.mUserData.RecordList.Select(r => r.Text));
        // the martial tab's 奥义 button lists it; its row's picker offers the leader's fist art
        var detail = SchoolLifeTests.Detail(hero.ID, 1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(detail, "MartialSpecialBtn").gameObject));
        var specials = BootedGame.Panel<PanelMartialSpecial>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(specials, "Button").gameObject));
        LeftoverTests.Pick(BootedGame.Panel<PanelCharacterMartialList>(), "changquan");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(specials, "CloseBtn").gameObject));
        var slot = detail.GetComponentInChildren<CharacterUIMartialPanel>().mMartialSkillItemList.GetItem((int)MartialSkillType.Fist).Find("MainMartial");
        Assert.True(slot.GetComponentsInChildren<Transform>(true).First(t => t.name == "SpecialMark").gameObject.activeSelf);
    }

    [Fact]
    public void TheMainScreensMartialListTellsTheSelectedArt()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "MartialInventoryBtn").gameObject));
        var list = BootedGame.Panel<PanelMartialList>();
        var detail = list.MartialDetailUI;
        Assert.False(detail.MartialNameText.gameObject.activeInHierarchy); // the detail hides until an art is clicked
        Assert.Equal("<color=#FFFFFF>基本内功</color>", detail.MartialNameText.text); // the first art listed is selected
        Assert.Equal("吐纳调息、积蓄内力的入门功夫。", detail.MartialDescText.text); // was blank
        // the sword tab selects 基本剑法, whose normal move strikes and counters the cell beside (its counter range read 0)
        Assert.True(Engine.Click(list.Container["TypeToggles"].ItemList.GetItem((int)MartialSkillType.Sword).gameObject));
        Assert.Equal(("剑法攻击距离", "1"), (detail.mCounterDistanceList.GetItem(0).Find("Label").GetComponent<TMPro.TMP_Text>().text,
            detail.mCounterDistanceList.GetItem(0).Find("Distance").GetComponent<TMPro.TMP_Text>().text));
        UIManager.Instance.Close(list);
    }

    [Fact]
    public void TechTreeStartsResearchThatResearchersFinish()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        CraftTests.Room(BuildingType.MainHall, "17"); // researchers work in the main hall
        Engine.ClearLog();
        var tech = TechnologyModel.Instance;
        var data = tech.GetResearchDataById("research_basic");
        // the build list's tooltip for the wine workshop names what it waits for: the main hall (built), the research
        PanelBuildingDetail WineDetail() => BuildingTests.HoverBuildRow((int)BuildingType.WineWorkshop);
        var wine = WineDetail();
        Assert.Equal("大殿", wine.BuildingList.GetItem(0).GetComponent<TMPro.TextMeshProUGUI>().text);
        bool researched = data.status == ResearchStatus.Completed; // done by an earlier run of this world
        if (!researched)
        {
            Assert.Equal(ResearchStatus.Unlocked, data.status);
            Assert.True(wine.Container["TechRoot"].Active);
            Assert.Equal("需研究" + tech.GetResearchInfoById("research_basic").GetName(), wine.TechText.text);
            // the pointer moved on to the house's row: its detail names no research (the wine workshop's stayed)
            var rows = BootedGame.Panel<PanelSelectBuilding>().GetComponentsInChildren<ToolTip>();
            rows.First(t => t.IsShowing).OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            string house = LocalizationManager.Instance.GetText(BuildingModel.Instance.GetBuildingInfoByID((int)BuildingType.House).NameID);
            rows.First(t => t.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(x => x.text == house)).OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Engine.RunFrames(1);
            Assert.False(BootedGame.Panel<PanelBuildingDetail>().TechText.gameObject.activeInHierarchy);
        }
        BuildingTests.LeaveBuildRow();
        if (researched) return;
        var hall = OpenTechTree();
        Engine.RunFrames(2);
        var panel = BootedGame.Panel<PanelTechTree>();
        Assert.NotNull(panel);
        Assert.Equal("门派经营的基本学问，是钻研其他技艺的前提。", panel.Container["CurResearchDescText"].TextMeshProUGUI.text); // was blank
        Assert.Equal("庖屋：米饭\n药房：药膏\n百巧堂：折扇\n工坊：木板\n天工堂：铁剑\n酒坊：米酒", panel.Container["AddDescText"].TextMeshProUGUI.text); // the recipes it unlocks, by room (was blank)
        int money = ItemModel.Instance.GetMoney();
        // the tree's start button pays the cost and makes the selected research current
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "StartBtn").gameObject));
        Engine.RunFrames(2);
        Assert.Equal(ResearchStatus.OnDeveloping, data.status);
        Assert.Equal("research_basic", tech.GetCurResearch());
        Assert.Equal(money - 10, ItemModel.Instance.GetMoney());
        Assert.Null(BootedGame.Panel<PanelTechTree>());
        TradeAndTripTests.CloseHall(hall);
        hall = OpenTechTree(); // the tree stays open while the researchers finish
        // the schedule sends an idle disciple to research in the main hall while game time passes
        Assert.True(BuildingTests.RunTime(() => data.status == ResearchStatus.Completed, 600));
        panel = BootedGame.Panel<PanelTechTree>();
        Assert.False(panel.Container["StartBtn"].Active); // the open tree shows it done: no start button (was still shown)
        Assert.False(panel.mCostItemList.gameObject.activeInHierarchy); // nor its cost (the paid 10两 stayed shown)
        Assert.Contains(panel.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.name == "ResearchNameText" && t.text == "基础"); // its row still shows its name (its background's switch hid it)
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "CloseBtn").gameObject));
        TradeAndTripTests.CloseHall(hall);
        Assert.True(RecipeModel.Instance.HasCollected("r_rice_dish")); // the research unlocks its recipes
        Assert.False(WineDetail().Container["TechRoot"].Active); // and the wine workshop
        BuildingTests.LeaveBuildRow();
        Dump();
        Assert.Null(tech.GetCurResearch());
        Assert.Empty(tech.GetResearchChrList());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

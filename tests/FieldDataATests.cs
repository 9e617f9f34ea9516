/*
 * Drives the booted game through its screens and checks that data-driven labels come out filled.
 * It covers a schoolmate's impression names on the social tab, the source names and description in
 * a property's tooltip, the rank rows of the alliance editor, and the skills the character
 * editor's main-skill button adds. Each test clears the engine log after its setup and checks the
 * log's errors, so anything a screen logged while opening fails the test. Values are captured
 * first, panels closed and the editor sent back to login, and only then are the final assertions
 * made, so a failing check never leaves a panel open for the next test.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game-data fields of the social, character, school, martial and alliance sections
/// that a job's path reads, played as the player meets them.</summary>
[Collection("Game")]
public class FieldDataATests
{
    /// <summary>
    /// Taking the BootedGame fixture ties the class to the shared booted game of the "Game"
    /// collection; the instance itself is not kept.
    /// </summary>
    public FieldDataATests(BootedGame game) { }

    [Fact]
    public void TheSocialTabNamesHowEachSchoolmateRegardsTheDisciple()
    {
        BuildingTests.School();
        int leader = CharacterModel.Instance.GetLeader().ID;
        // Clearing here, after the school setup, means only what opening the detail and its tab
        // logs is counted.
        Engine.ClearLog();
        // the leader's detail, its social tab (社交): one row per schoolmate, each with the impression's name
        var detail = SchoolLifeTests.Detail(leader, 7);
        var social = detail.GetComponentInChildren<PanelSocialDetail>(true);
        // The click's result is asserted so a toggle that could not be clicked fails here, not as
        // an empty row list later.
        Assert.True(Engine.Click(social.FellowToggle.gameObject));
        Engine.RunFrames(2); // the list lays out its rows
        // Rows are fetched by index from 0 to DataCount - 1 and null items are dropped, so
        // NotEmpty needs at least one built row.
        var rows = Enumerable.Range(0, social.mRelationItemList.DataCount).Select(social.mRelationItemList.GetItem).Where(t => t != null).ToList();
        Assert.NotEmpty(rows);
        // Errors are read before the detail closes, so anything logged while closing is not part
        // of this check.
        var errors = BootedGame.Errors(Engine.GetLog());
        // Each row's first TextMeshProUGUI named ImpressionNameText gives its text, inactive ones
        // included; a row without that child yields null, which the last assertion fails like an
        // empty name.
        var names = rows.Select(r => r.GetComponentsInChildren<TextMeshProUGUI>(true).FirstOrDefault(t => t.name == "ImpressionNameText")?.text).ToList();
        UIManager.Instance.Close(detail);
        Engine.RunFrames(1);
        Assert.True(errors.Length == 0, string.Join("\n", errors));
        Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));
    }

    [Fact]
    public void APropertysDetailNamesWhereEachPartOfItsValueComesFrom()
    {
        BuildingTests.School();
        int leader = CharacterModel.Instance.GetLeader().ID;
        Engine.ClearLog();
        // the leader's detail; the pointer over his mood's row shows its sources (the difficulty's among them)
        var detail = SchoolLifeTests.Detail(leader, 0);
        var mood = detail.GetComponentsInChildren<UIPropertyItem>(true).First(r => r.ChrProperty == CharacterPropertyType.Mood);
        // The event is built on the current EventSystem and handed straight to the row's handler,
        // so no raycast or real cursor is involved.
        mood.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(2);
        // A missing tooltip leaves sources null instead of throwing here, so the detail is still
        // closed before the assertions run.
        var shown = BootedGame.Panel<PanelPropertyDetail>();
        var sources = shown?.GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.name == "Name").Select(t => t.text).ToList();
        mood.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        // and over his arm strength's row, a line tells what it does
        var arm = detail.GetComponentsInChildren<UIPropertyItem>(true).First(r => r.ChrProperty == CharacterPropertyType.LvLi);
        arm.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(2);
        // Only DescText is read for arm strength; its sources are not checked.
        string armDesc = BootedGame.Panel<PanelPropertyDetail>()?.DescText.text;
        arm.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        UIManager.Instance.Close(detail);
        Engine.RunFrames(1);
        // Here the errors are read after the detail closes, so what closing logs counts too.
        var errors = BootedGame.Errors(Engine.GetLog());
        Assert.True(errors.Length == 0, string.Join("\n", errors));
        // Contains looks for a list element exactly equal to this text, not a substring of a
        // longer name.
        Assert.Contains("难度", sources);
        Assert.False(string.IsNullOrEmpty(armDesc), armDesc);
    }

    [Fact]
    public void TheAllianceEditorListsTheKillersMemberRanksInTheirTitleColour()
    {
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "阵营").gameObject));
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<PanelEditorAlliance>();
        // the killers' row, then a double click on its member templates' row opens their ranks
        var killer = editor.GetComponentsInChildren<Text>(true).First(t => t.name == "ID" && t.text == "killer").transform.parent;
        Assert.True(Engine.Click(killer.gameObject));
        // Single throws unless exactly one Name text carries this label, so a duplicated field row
        // also fails the test.
        var members = editor.GetComponentsInChildren<Text>(true).Single(t => t.name == "Name" && t.text == "随机成员模板信息").transform.parent;
        // A left-button event with clickCount 2 is sent through ExecuteEvents' pointer-click
        // handler, which is how the double click reaches the row without a real mouse.
        UnityEngine.EventSystems.ExecuteEvents.Execute(members.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, clickCount = 2 }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Engine.RunFrames(2);
        var ranks = BootedGame.Panel<PanelEditorAllianceEntityInfo>();
        var rows = ranks?.GetComponentsInChildren<Text>(true).Where(t => t.name == "ID").Select(t => t.text).ToList();
        var errors = BootedGame.Errors(Engine.GetLog());
        // The ranks panel is closed with its OKBtn only when it opened; the editor is closed and
        // login restored either way.
        if (ranks != null)
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(ranks, "OKBtn").gameObject));
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
        Assert.True(errors.Length == 0, string.Join("\n", errors));
        // nine ranks, one a generation (the editor fills the list up to nine), each in its title colour
        Assert.Equal(Enumerable.Range(0, 9).Select(i => $"<color=#FFFFFF>地位{i}</color>"), rows);
    }

    [Fact]
    public void TheCharacterEditorsPrimarySkillButtonGivesANewCharacterTheMainSkills()
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, "角色").gameObject));
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<PanelEditorCharacter>();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建角色").gameObject));
        // The name prompt is answered with boxer, and the new character's info is found by the ID
        // CheckInfoID builds from that name and the test mod's ID.
        JobGapsBTests.EnterString("boxer");
        var info = CharacterModel.Instance.GetChrInfoByID(Custom.Util.CheckInfoID("boxer", ModEditorSetup.TestModID));
        // The catalog row is the tree component, inactive ones included, whose node item is a
        // TreeViewCustomItem carrying that character's ID.
        var row = editor.CatalogTree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewCustomItem>>(true)
            .First(c => c.Node?.Item is TreeViewCustomItem item && item.StringID == info.ID);
        Assert.True(Engine.Click(row.gameObject));
        // its martial page's "main skills" button, on its 武功 tab
        Assert.True(Engine.Click(editor.GetComponentsInChildren<Toggle>().First(t => t.GetComponentsInChildren<Text>().Any(x => x.text == "武功")).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "AddPrimarySkillBtn").gameObject));
        var errors = BootedGame.Errors(Engine.GetLog());
        // The skill keys are copied into a list now because the character is deleted next.
        var skills = info.MartialSkillMap?.Keys.ToList();
        // Deletion is confirmed with YesBtn so the created character does not stay in the test
        // mod.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除角色").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
        Assert.True(errors.Length == 0, string.Join("\n", errors));
        Assert.Contains("changquan", skills);
    }
}

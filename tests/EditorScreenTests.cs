/*
 * Drives the game's editor screens through simulated clicks, key taps and typed text, then checks
 * three things: the editors' model objects, the files their saves write, and, in one case, what an
 * edited trigger does in a new game. Each test opens an editor in one of two ways: from the base
 * game's editor menu, reached through the mod editor (OpenFromMenu), or from the mod editor with
 * the test mod open (OpenInMod). The test then edits, saves and asserts. Several tests remove or
 * reset what they added so the shipped data reads as before. Small helpers find a panel's children
 * by GameObject name and shown text. All tests share one booted game through the "Game"
 * collection, so each one closes its panels and returns to the menu or login screen for the next.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>The editor screens whose buttons, fields and dropdowns are bound.</summary>
[Collection("Game")]
public class EditorScreenTests
{
    /// <summary>
    /// The xUnit sink that Dump writes to, so logged errors show up beside a failing test.
    /// </summary>
    readonly ITestOutputHelper output;
    /// <summary>
    /// xUnit builds a new instance for every test and passes in the collection's BootedGame fixture
    /// and that test's output helper; only the helper is kept.
    /// </summary>
    public EditorScreenTests(BootedGame game, ITestOutputHelper output) { this.output = output; }
    /// <summary>
    /// Filters the engine's collected log to Error and Exception entries and writes each message
    /// with its stack trace. It asserts nothing, so tests call it just before
    /// Assert.Empty(JobErrors()) to leave the causes in the output if that check fails.
    /// </summary>
    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>
    /// Finds the button by GameObject name under the given panel and fails the test if Engine.Click
    /// reports that the click did not land.
    /// </summary>
    static void Click(Component panel, string button) => Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, button).gameObject));

    /// <summary>The editor menu (base game) opens one of its editors.</summary>
    static T OpenFromMenu<T>(string button, out PanelEditorMain main) where T : PanelBase
    {
        // The editor menu is reached by first opening the mod editor. The menu panel is handed
        // back through main so tests can later press its Save or Back buttons.
        main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        // The log is cleared once navigation is done, so Dump and later log checks only see
        // entries from opening the editor onwards.
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, button).gameObject));
        // Two frames let the panel opened by the button come up before BootedGame.Panel<T> looks
        // for it. The NotNull check makes a missing panel fail here, not later as a null
        // reference.
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<T>();
        Assert.NotNull(editor);
        return editor;
    }

    /// <summary>
    /// Searches only active TMP_Text children (no includeInactive argument). A null text matches
    /// any content, which is used where only the element's name is known. First throws when nothing
    /// matches, so a wrong name fails at once.
    /// </summary>
    static TMPro.TMP_Text Text(Component panel, string name, string text) =>
        panel.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == name && (text == null || t.text == text));

    /// <summary>
    /// Includes inactive children, so fields on hidden tabs can still be found. Matching is by
    /// GameObject name only, and the first in hierarchy order wins when names repeat.
    /// </summary>
    static T Field<T>(Component panel, string name) where T : Component =>
        panel.GetComponentsInChildren<T>(true).First(c => c.name == name);

    [Fact]
    public void TheBountyEditorMakesABountyWithItsTextsAndPlaceWhichItsSaveAndTheMenusSaveWrite()
    {
        // The menu button is found by its shown text, 悬赏.
        var editor = OpenFromMenu<PanelEditorBounty>("悬赏", out var main);
        Click(editor, "CreateBountyBtn");
        // The create button opens a text prompt, which EnterString answers, so the new bounty's ID
        // is b_new.
        JobGapsBTests.EnterString("b_new");
        // Its ID button renames it; the shipped bounty's ID is taken.
        Click(editor, "SetBountyIDBtn");
        // b_bandit is already used by a shipped bounty, so this rename is refused and the ID field
        // still reads b_new. The next rename to b_test is accepted.
        JobGapsBTests.EnterString("b_bandit");
        Assert.Equal("b_new", Field<TMPro.TMP_InputField>(editor, "BountyIDInputField").text);
        Click(editor, "SetBountyIDBtn");
        JobGapsBTests.EnterString("b_test");
        Assert.Equal("b_test", Field<TMPro.TMP_InputField>(editor, "BountyIDInputField").text);
        // After sorting, the list's IDText rows are exactly the shipped b_bandit and b_test. This
        // shows the rename replaced b_new instead of adding a second row.
        Assert.Equal(new[] { "b_bandit", "b_test" }, editor.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.name == "IDText").Select(t => t.text).OrderBy(t => t));
        // Each pair is a button and the text typed into the prompt it opens. The bounty
        // description keeps its {0} placeholder exactly as typed, which the pack check below
        // compares.
        foreach (var (button, text) in new[] { ("BountyDescBtn", "缉拿盗匪，赏银{0}。"), ("EntityDescBtn", "被悬赏的盗匪。"), ("CoagentDescBtn", "盗匪的同伙。") })
        {
            Click(editor, button);
            JobGapsBTests.EnterString(text);
        }
        // Only the entity description is read back from its field here; the other two texts are
        // checked through the save and the pack.
        Assert.Equal("被悬赏的盗匪。", Field<TMPro.TMP_InputField>(editor, "EntityDescInputField").text);

        // Its place: a region of 青峰山 picked in the region picker.
        Click(editor, "AddLocationBtn");
        // AddLocationBtn opens the region picker; it is fetched before its lists are filled, and
        // the two frames after that let them fill.
        var regions = BootedGame.Panel<PanelSelectAllRegion>();
        Engine.RunFrames(2); // its lists fill
        // Map rows show a name with the map ID in full-width brackets. The click goes to the
        // text's parent, which is the clickable row.
        Assert.True(Engine.Click(Text(regions, "Name", "青峰山（initialmap0）").transform.parent.gameObject));
        Engine.RunFrames(2);
        // Picking the map refills the region list (hence the two frames); the region whose ID text
        // is 7 is then picked and confirmed with OK, after which the editor's RegionText must
        // contain 7.
        var region = Text(regions, "ID", "7");
        Assert.True(Engine.Click(region.transform.parent.gameObject));
        Click(regions, "OKBtn");
        Assert.Contains("7", Text(editor, "RegionText", null).text);

        Click(editor, "SaveBtn");
        // The bounty's own save writes it to Bounty/<id>/<id> in the game data. PositionMap maps a
        // map ID to the list of region IDs picked on it.
        var saved = Singleton<DataManager>.Instance.Load<BountyInfo>("Bounty/b_test/b_test", DataType.Game);
        Assert.Equal(new[] { "7" }, saved.PositionMap["initialmap0"]);
        Assert.Equal(1, saved.Rewards.Count); // one reward a level, from MinLevel to MaxLevel (0..0)
        // Localized texts are stored apart from the bounty info, per localization type and bounty
        // ID, with EntityDesc as the key of the entity description.
        Assert.Equal("被悬赏的盗匪。", LocalizationManager.Instance.LoadLanguageData((int)LocalizationType.Bounty, "b_test", DataType.Game).GetText("EntityDesc"));
        Click(editor, "CloseBtn");
        // Panel<T> returning null confirms the close button really removed the editor.
        Assert.Null(BootedGame.Panel<PanelEditorBounty>());

        // The editor menu's Save packs it where the game reads its bounties.
        Click(main, "SaveBtn");
        // The menu's Save packs the bounties into one Bounty/BountyInfo file. TextMap holds each
        // bounty's texts by key, with Desc for the bounty description, and DataMap holds each
        // bounty's info.
        var pack = Singleton<DataManager>.Instance.Load<BuildPackData<BountyInfo>>("Bounty/BountyInfo", DataType.Game);
        Assert.Equal(("b_test", "缉拿盗匪，赏银{0}。"), (pack.TextMap["b_test"].ID, pack.TextMap["b_test"].Map["Desc"]));
        Assert.Equal(new[] { "7" }, pack.DataMap["b_test"].PositionMap["initialmap0"]);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        // Back leaves the editor menu, the state the following menu tests start from.
        Click(main, "BackBtn");
    }

    /// <summary>A row of an editor's list, found by the text it shows.</summary>
    static Transform Row(Component panel, string textName, string text) =>
        panel.GetComponentsInChildren<Text>().First(t => t.name == textName && t.text == text).transform.parent;

    [Fact]
    public void TheForestEditorMakesAnAreaAndAnObjectThatDropsWoodInItAndSavesBoth()
    {
        var editor = OpenFromMenu<PanelEditorForest>("森林", out var main);
        // The shipped tree shows its work name.
        Assert.True(Engine.Click(Row(editor, "IDText", "tree").Find("Toggle").gameObject));
        Assert.Equal("伐木", Field<Dropdown>(editor, "WorkNameDropdown").captionText.text);
        // Each add button appends one entry to its list: one area and one object.
        Click(editor, "AddForestAreaBtn");
        Click(editor, "AddForestObjectBtn");
        // These literal IDs depend on how many areas and objects ship. If that count changes, the
        // Row lookups below throw in First.
        string areaID = "ForestArea2", objectID = "ForestObject1"; // numbered after the shipped areas and object
        Assert.True(Engine.Click(Row(editor, "IDText", areaID).Find("Toggle").gameObject));
        // The name edit buttons act on whichever row is selected, so each row's toggle is clicked
        // before its button.
        Click(editor, "AreaNameEditBtn");
        JobGapsBTests.EnterString("竹林");
        Assert.True(Engine.Click(Row(editor, "IDText", objectID).Find("Toggle").gameObject));
        Click(editor, "ObjectNameEditBtn");
        JobGapsBTests.EnterString("竹子");
        // The row's NameText updates as soon as the prompt is answered, without a save.
        Assert.Equal("竹子", Row(editor, "IDText", objectID).Find("NameText").GetComponent<Text>().text);
        // Its work type, picked in its dropdown: gathering.
        var workType = Field<Dropdown>(editor, "WorkTypeDropdown").gameObject;
        // Opening a legacy Dropdown builds its option list as child objects, one Toggle per
        // option. The option is then picked by its label text, exactly as a player would.
        Assert.True(Engine.Click(workType));
        Assert.True(Engine.Click(workType.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "采集").gameObject));
        // Its work name, picked in its dropdown: hunting.
        var workName = Field<Dropdown>(editor, "WorkNameDropdown").gameObject;
        Assert.True(Engine.Click(workName));
        // The work name is set separately from the work type. The saved object below keeps Gather
        // as its type even though its name is 狩猎.
        Assert.True(Engine.Click(workName.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "狩猎").gameObject));

        // It drops wood (picked in the item list) and stands in the area, among its work type's objects.
        Click(editor, "AddProductBtn");
        // The item picker is fetched right after AddProductBtn; its list fills over the next two
        // frames.
        var items = BootedGame.Panel<PanelSelectItemList>();
        Engine.RunFrames(2); // its list fills
        // The wood row is found by its full-width bracketed ID suffix, whatever display name comes
        // before it.
        Assert.True(Engine.Click(items.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "Name" && t.text.EndsWith("（wood）")).transform.parent.gameObject));
        Click(items, "OKBtn");
        // Adds the selected object to the area selected earlier. The area's ObjectMap is keyed by
        // work type, so the object is filed under Gather, the type just picked.
        Click(editor, "AddToCurAreaBtn");

        // Area and object are saved by separate buttons, each to its own per-ID file under
        // Forest/, and both are loaded back below.
        Click(editor, "SaveForestAreaBtn");
        Click(editor, "SaveForestObjectBtn");
        var area = Singleton<DataManager>.Instance.Load<ForestAreaInfo>("Forest/ForestAreaInfo/" + areaID + "/" + areaID, DataType.Game);
        // The area file records the object under the Gather index with the value 0.
        Assert.Equal(0, area.ObjectMap[(int)ForestWorkType.Gather][objectID]);
        var obj = Singleton<DataManager>.Instance.Load<ForestObjectInfo>("Forest/ForestObjectInfo/" + objectID + "/" + objectID, DataType.Game);
        // The object stores its work name as a localization ID, so it is resolved through GetText
        // to compare it with the picked 狩猎.
        Assert.Equal(("wood", (int)ForestWorkType.Gather, "狩猎"), (obj.ProductList.Single().ItemInfoID, obj.WorkType, LocalizationManager.Instance.GetText(obj.WorkNameID)));
        Assert.Equal("竹子", LocalizationManager.Instance.LoadLanguageData((int)LocalizationType.ForestObject, objectID, DataType.Game).GetText("Name"));
        // SaveAll and Fix are pressed only for what they do as a whole; their result is checked
        // only through the empty job-error list below.
        Click(editor, "SaveAllBtn");
        Click(editor, "FixBtn");
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());

        // Removed again, the shipped forest stays as it was.
        Assert.True(Engine.Click(Row(editor, "IDText", areaID).Find("RemoveBtn").gameObject));
        Assert.True(Engine.Click(Row(editor, "IDText", objectID).Find("RemoveBtn").gameObject));
        Assert.Equal(new[] { "area_home", "area_forest" }, ForestModel.Instance.GetForestAreaInfoMap().Keys);
        Click(editor, "CloseBtn");
        Assert.Null(BootedGame.Panel<PanelEditorForest>());
        Click(main, "BackBtn");
    }

    /// <summary>The map picker (one pick): the map's row confirms it.</summary>
    internal static void PickMap(string mapID)
    {
        // Reusable by other test classes. The picker is fetched, and two frames let its list fill.
        var maps = BootedGame.Panel<PanelSelectMap>();
        Engine.RunFrames(2); // its list fills
        // One click on the row both picks and confirms the map: the picker must be gone right
        // after, with no OK button pressed.
        Assert.True(Engine.Click(maps.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "Name" && t.text.EndsWith("（" + mapID + "）")).transform.parent.gameObject));
        Assert.Null(BootedGame.Panel<PanelSelectMap>());
    }

    [Fact]
    public void TheCommonRegionEditorFromTheModEditorMakesARegionAndOffersItInAShop()
    {
        // The common region editor is opened from the mod editor with the test mod loaded, not
        // from the editor menu.
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, "公共区域").gameObject));
        var editor = BootedGame.Panel<PanelEditorCommonRegion>();
        Assert.NotNull(editor);
        // The region map is read again after the add, so the one new ID can be found by removing
        // the snapshot of keys taken before it. Single fails if the add made no region or more
        // than one. The same map is compared with the snapshot at the end.
        var regions = CommonRegionModel.Instance.GetAllCommonRegionInfoMap();
        var shipped = regions.Keys.ToArray();
        Click(editor, "AddRegionBtn");
        string id = regions.Keys.Except(shipped).Single();
        // The new region's row is found by its IDText and clicked so the info fields below edit
        // it.
        var row = editor.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "IDText" && t.text == id).transform.parent;
        Assert.True(Engine.Click(row.gameObject));

        // A forest region of 青峰山 for 500, its areas typed in.
        var info = editor.transform.Find("RegionInfoRoot");
        // Each field gets its text and then an explicit onEndEdit call. In Unity, assigning
        // InputField.text does not raise onEndEdit, and onEndEdit is what passes the value on to
        // the region.
        foreach (var (field, value) in new[] { ("PriceInputField", "500"), ("ForestInputField", "area_forest"), ("StopeInputField", "area_mine"), ("StableInputField", "area_stable") })
        {
            var input = info.GetComponentsInChildren<InputField>().First(f => f.name == field);
            input.text = value;
            input.onEndEdit.Invoke(value);
        }
        // Setting Dropdown.value raises onValueChanged in Unity, so the type reaches the region
        // without opening the list.
        info.GetComponentsInChildren<Dropdown>().First(d => d.name == "TypeDropdown").value = (int)CommonRegionType.Forest;
        // The button is searched under the info root, so a same-named button elsewhere in the
        // editor is not picked.
        Click(info, "SetMapIDBtn");
        PickMap("initialmap0");
        var region = CommonRegionModel.Instance.GetRegionInfo(id);
        // The tuple comparison checks all five fields at once; the price is the typed "500" read
        // back as the int 500.
        Assert.Equal((500, CommonRegionType.Forest, "area_forest", "area_mine", "area_stable"), (region.Price, region.Type, region.ForestAreaID, region.StopeAreaID, region.StableAreaID));
        Assert.Equal("initialmap0", info.GetComponentsInChildren<InputField>().First(f => f.name == "MapIDInputField").text);

        // A shop on 武林会 that sells it.
        Click(editor, "AddShopBtn");
        PickMap("wulinhui");
        // AddShopBtn opens the map picker, and the shop is created for the picked map. Its row is
        // found by the MapIDText showing that map.
        var shop = editor.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "MapIDText" && t.text == "wulinhui").transform.parent;
        Assert.True(Engine.Click(shop.gameObject));
        // Adds the region selected earlier to the shop just selected; the shop's list must then
        // show the region's ID.
        Click(editor, "AddToCurShopBtn");
        Assert.Contains(editor.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.name == "RegionIDText" && t.text == id);
        Click(editor, "SaveBtn");
        // Saving updates both sides of the link: the model's shop list for wulinhui and the
        // region's SellLocationId.
        Assert.Equal(new[] { id }, CommonRegionModel.Instance.GetShopRegionList("wulinhui"));
        Assert.Equal("wulinhui", region.SellLocationId);
        Engine.RunFrames(1); // written at the frame's end, where the base game's data reads it back
        Assert.Equal(new[] { id }, DataManager.Instance.Load<CommonRegionGameData>("CommonRegion", DataType.Game).ShopRegionListMap["wulinhui"]);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());

        // Removed again (shop and region), the shipped regions stay as they were.
        Assert.True(Engine.Click(shop.Find("RemoveBtn").gameObject));
        // The shop's row is removed first, then the region's. Afterwards both the region's fields
        // and the editor stay up for the checks below.
        Assert.True(Engine.Click(editor.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "IDText" && t.text == id).transform.parent.Find("RemoveBtn").gameObject));
        Engine.RunFrames(1); // the removed region's fields stay shown; typed in again, they throw nothing
        // The pattern matches the four editable fields. The assignment expression yields "600", so
        // each field is both set and ended with that value.
        foreach (var input in info.GetComponentsInChildren<InputField>().Where(f => f.name is "PriceInputField" or "ForestInputField" or "StopeInputField" or "StableInputField"))
            input.onEndEdit.Invoke(input.text = "600");
        Click(editor, "SaveBtn");
        // After the save, the live key collection must match the snapshot taken before the add, in
        // order.
        Assert.Equal(shipped, regions.Keys);
        Click(editor, "CloseBtn");
        Assert.Null(BootedGame.Panel<PanelEditorCommonRegion>());
        // Returns to the login screen, where tests that use OpenTestMod finish.
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheCharacterPropertyEditorListsThePropertiesAndRenamesOneWhoseTextItsSaveWrites()
    {
        var editor = OpenFromMenu<PanelEditorChrProperty>("角色属性", out var main);
        // One Category text is drawn per entry of the game data's property info map.
        Assert.Equal(CharacterModel.Instance.mGameData.ChrPropertyInfoMap.Count, editor.GetComponentsInChildren<Text>().Count(t => t.name == "Category"));
        // The first property is shown; its name row, picked, opens the text editor on Return.
        var name = Row(editor, "Name", "名字");
        // The row showing 名字 is the first property's name. Its current value is kept so the second
        // pass of the loop can restore it.
        string old = name.Find("Value").GetComponent<Text>().text;
        Assert.True(Engine.Click(name.gameObject));
        // Two passes over the same steps: first 膂力 is written, then the old value. Both are saved,
        // so the shipped language file ends with the text it had.
        foreach (string content in new[] { "膂力", old })
        {
            // Return on the selected row opens the localization editor, which needs two frames to
            // come up.
            Engine.TapKey(KeyCode.Return);
            Engine.RunFrames(2);
            var texts = BootedGame.Panel<PanelEditorLocalization>();
            var text = Field<InputField>(texts, "TextInputField");
            // The ID shown in the localization editor is the key under which the saved Chinese
            // language data stores the text.
            int id = int.Parse(Field<InputField>(texts, "IDInputField").text);
            text.text = content;
            text.onEndEdit.Invoke(content);
            Click(texts, "OKBtn");
            Assert.Equal(content, name.Find("Value").GetComponent<Text>().text);
            Click(editor, "SaveBtn");
            // The Chinese localization file is loaded from disk after each save, so the check
            // reads what was written, not what is in memory.
            var saved = Singleton<DataManager>.Instance.Load<LanguageData>("Localizations/Chinese", DataType.Game);
            Assert.Equal(content, saved.Map[id.ToString()]);
        }
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        Click(editor, "CloseBtn");
        Assert.Null(BootedGame.Panel<PanelEditorChrProperty>());
        Click(main, "BackBtn");
    }

    [Fact]
    public void TheKnowledgeAndPoisonCatalogTreesShowNoBlankRow()
    {
        // Opens the menu without OpenFromMenu: two editors are opened in turn from the same menu.
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "知识").gameObject));
        var knowledge = BootedGame.Panel<PanelEditorKnowledge>();
        // Every node in the knowledge catalog tree must show a non-empty label.
        Assert.All(knowledge.CatalogTree.GetComponentsInChildren<TreeViewNode>(), row => Assert.NotEqual("", row.mText.text));
        // Closed through UIManager directly, so the next menu button can be clicked.
        UIManager.Instance.Close(knowledge);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "毒性").gameObject));
        var poison = BootedGame.Panel<PanelEditorPoisonEffect>();
        Assert.All(poison.CatalogTree.GetComponentsInChildren<TreeViewNode>(), row => Assert.NotEqual("", row.mText.text));
        // A texture name typed while a catalog (no effect) is selected only completes the name.
        Assert.True(Engine.Click(poison.CatalogTree.GetComponentsInChildren<TreeViewNode>().First(n => n.Data.mContent is EditorPoisonEffectRoot).mContentToggle.gameObject));
        // With a catalog selected, ending the texture name edit with "frog" only turns the field
        // into "frog.png".
        poison.TextureNameInputField.onEndEdit.Invoke("frog");
        Assert.Equal("frog.png", poison.TextureNameInputField.text);
        UIManager.Instance.Close(poison);
        Click(main, "BackBtn");
    }

    /// <summary>The mod editor (the test mod open) opens one of its editors.</summary>
    static T OpenInMod<T>(string button) where T : PanelBase
    {
        // Same steps as OpenFromMenu, but from the mod editor with the test mod open. There is no
        // menu to return to, so these tests end with ModEditorSetup.ToLogin.
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, button).gameObject));
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<T>();
        Assert.NotNull(editor);
        return editor;
    }

    /// <summary>
    /// Searches all descendants, inactive included, for a Transform by name and returns the first
    /// in hierarchy order.
    /// </summary>
    static Transform Find(Component panel, string name) => panel.GetComponentsInChildren<Transform>(true).First(t => t.name == name);

    [Fact]
    public void TheCharacterEditorsIDButtonRenamesAModCharacterAndItsFormationButtonsOpenThePickerAndClear()
    {
        var editor = OpenInMod<PanelEditorCharacter>("角色");
        // 新建角色 opens a prompt, which is answered with sage.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建角色").gameObject));
        JobGapsBTests.EnterString("sage");
        // Mod entry IDs pass through Custom.Util.CheckInfoID with the test mod's ID, so the test
        // builds the expected ID the same way instead of spelling it out.
        var info = CharacterModel.Instance.GetChrInfoByID(Custom.Util.CheckInfoID("sage", ModEditorSetup.TestModID));
        // Searches tree rows including inactive ones; ?. skips components that carry no node. The
        // row is matched by the StringID of its item.
        var row = editor.CatalogTree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewCustomItem>>(true)
            .First(c => c.Node?.Item is TreeViewCustomItem item && item.StringID == info.ID);
        Assert.True(Engine.Click(row.gameObject));
        Assert.False(Engine.Click(NewGameSetup.ButtonNamed(editor, "AddPrimarySkillBtn").gameObject)); // in the 武功 tab, not the 基础 one it opens on

        // The edit button under IDRoot opens a prompt for the new ID.
        Assert.True(Engine.Click(Find(editor, "IDRoot").Find("EditBtn").gameObject));
        JobGapsBTests.EnterString("hermit_sage");
        string id = Custom.Util.CheckInfoID("hermit_sage", ModEditorSetup.TestModID);
        // The same info object now carries the new ID, so the rename changed it in place, and the
        // ID label shows it too.
        Assert.Equal(id, info.ID);
        Assert.Equal(id, Find(editor, "IDRoot").Find("ID").GetComponent<Text>().text);

        // The formation: its edit button opens the formation picker (the data ships no formation), its clear
        // button leaves the character without one.
        var formation = editor.GetComponentsInChildren<InfoButtonUI>(true).Single();
        // Exactly one InfoButtonUI is expected in the editor, since Single throws otherwise; its
        // edit button opens the formation picker.
        Assert.True(Engine.Click(formation.EditBtn.gameObject));
        var picker = BootedGame.Panel<PanelSelectZhenfa>();
        Assert.NotNull(picker);
        Click(picker, "CloseBtn");
        Assert.True(Engine.Click(formation.ClearBtn.gameObject));
        // The clear button sets the character's ZhenfaId to null and empties the shown text.
        Assert.Null(info.ZhenfaId);
        Assert.Equal("", formation.InfoText.text);

        // Deleting asks for confirmation, answered with YesBtn; the character must then be gone
        // from the model by its new ID.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除角色").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        Assert.Null(CharacterModel.Instance.GetChrInfoByID(id));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    /// <summary>
    /// Merges TMP and legacy Text elements named Name, so it works on pickers built with either
    /// kind. Rows match when the text contains the name, since rows also show IDs. The text's
    /// parent, the row, is returned.
    /// </summary>
    internal static Transform RowOf(Component panel, string name) =>
        panel.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t as Component).Concat(panel.GetComponentsInChildren<Text>())
            .First(t => t.name == "Name" && (t is TMPro.TMP_Text m ? m.text : ((Text)t).text).Contains(name)).transform.parent;

    [Fact]
    public void TheCharacterSettingEditorAddsASkillKnowledgeAndCharacteristicsToANewSetting()
    {
        var editor = OpenInMod<PanelEditorCharacterSetting>("人物设定");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建").gameObject));
        JobGapsBTests.EnterString("scholar");
        // The new setting is read from index 0 of mChrSettingMaps under its checked ID, so later
        // asserts can inspect it directly.
        var setting = CharacterModel.Instance.mChrSettingMaps[0][Custom.Util.CheckInfoID("scholar", ModEditorSetup.TestModID)];

        // Each picker follows the same pattern: open it from the editor's button, wait two frames
        // for its list, click the row, then confirm with OK.
        Click(editor, "AddMartialSkillBtn");
        var skills = BootedGame.Panel<PanelSelectMartialSkill>();
        Engine.RunFrames(2); // its list fills
        Assert.True(Engine.Click(RowOf(skills, "基本内功").gameObject));
        Click(skills, "OKBtn");
        Click(editor, "AddKnowledgeBtn");
        var knowledge = BootedGame.Panel<PanelSelectKnowledge>();
        Engine.RunFrames(2);
        Assert.True(Engine.Click(RowOf(knowledge, "音律").Find("Button").gameObject)); // a knowledge without a book: its detail shows (was hidden with its book row)
        Assert.Equal((true, "乐器与曲律之学。"), (knowledge.KnowledgeDetailUI.gameObject.activeInHierarchy, knowledge.KnowledgeDetailUI.DescText.text));
        // The 文学 row is selected through its Toggle child, separate from the Button that showed
        // 音律's detail just before.
        Assert.True(Engine.Click(RowOf(knowledge, "文学").Find("Toggle").gameObject));
        Click(knowledge, "OKBtn");
        // The same 沉稳 characteristic is added to both lists, which is why the exclusive and
        // inclusive lists compare equal below.
        foreach (var button in new[] { "AddExcludeCharacteristicBtn", "AddInclusiveCharacteristicBtn" })
        {
            Click(editor, button);
            var characteristics = BootedGame.Panel<PanelSelectCharacteristic>();
            Engine.RunFrames(2);
            Assert.True(Engine.Click(RowOf(characteristics, "沉稳").gameObject));
            Click(characteristics, "OKBtn");
        }
        // the work list offers the school's jobs a setting may ban: mining's toggle bans it
        Assert.True(Engine.Click(RowOf(editor, "采矿").Find("Toggle").gameObject));
        // Banned jobs are stored as DispatchType values cast to int; only mining was toggled.
        Assert.Equal(new[] { (int)DispatchType.Mine }, setting.BanJobs);
        Assert.Single(setting.MartialSkillMap);
        // The knowledge map holds one entry whose value is 1.
        Assert.Equal(1, setting.KnowledgeMap.Values.Single());
        Assert.Single(setting.ExclusiveCharacteristics);
        Assert.Equal(setting.ExclusiveCharacteristics, setting.InclusiveCharacteristics);
        // The editor's four UI lists must hold one row each, matching the setting's data.
        foreach (var list in new[] { editor.mMartialSkillList, editor.mKnowledgeList, editor.mExcludeCharacteristicList, editor.mIncludeCharacteristicList })
            Assert.Equal(1, list.Count);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheItemEditorsIDButtonRenamesAModItem()
    {
        var editor = OpenInMod<PanelEditorItem>("物品");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加物品").gameObject));
        JobGapsBTests.EnterString("gem");
        // Item IDs are checked with an extra "1" argument, unlike the other mod entries here.
        string id = Custom.Util.CheckInfoID("gem", ModEditorSetup.TestModID, "1");
        // Searches inactive rows too and matches by Contains, since the row text includes the ID;
        // its first Toggle selects the item.
        var row = editor.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "ItemNameText" && t.text.Contains(id)).transform.parent;
        Assert.True(Engine.Click(row.GetComponentsInChildren<Toggle>(true).First().gameObject));
        Click(editor, "InfoIDEditBtn");
        JobGapsBTests.EnterString("jewel");
        string newID = Custom.Util.CheckInfoID("jewel", ModEditorSetup.TestModID, "1");
        // After the rename, the new ID resolves in the model and the old one no longer does.
        Assert.Equal(newID, Find(editor, "InfoIDText").GetComponent<Text>().text);
        Assert.True(ItemModel.Instance.TryGetItemInfo(newID, out _));
        Assert.False(ItemModel.Instance.TryGetItemInfo(id, out _));

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除物品").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        Assert.False(ItemModel.Instance.TryGetItemInfo(newID, out _));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    /// <summary>An editor's catalog tree: the catalog holding the entry opens, and the entry's row is clicked.</summary>
    internal static void PickInCatalog(Component tree, string id)
    {
        // Row searches every tree row component, inactive ones included, for the first with a node
        // that matches.
        UIWidgets.TreeViewComponentBase<ITreeViewCustomItem> Row(System.Func<UIWidgets.TreeNode<ITreeViewCustomItem>, bool> match) =>
            tree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewCustomItem>>(true).First(c => c.Node != null && match(c.Node));
        // Entries with no StringID are compared by their IntID as text, so numeric IDs can be
        // passed as strings too.
        bool IsEntry(UIWidgets.TreeNode<ITreeViewCustomItem> n) => n.Item is TreeViewCustomItem item && (item.StringID ?? item.IntID.ToString()) == id;
        // The catalog is the node that has the entry among its direct children, so an entry must
        // sit directly under a catalog to be found.
        var catalog = Row(n => n.Nodes != null && n.Nodes.Any(IsEntry));
        // ToggleNode flips the state, so it runs only when the catalog is closed; on an open one
        // it would close it.
        if (!catalog.Node.IsExpanded) catalog.ToggleNode(); // its catalog opens
        Assert.True(Engine.Click(Row(IsEntry).gameObject));
    }

    [Fact]
    public void TheQuestEditorExportsTheTalkOfTheQuestPicked()
    {
        var editor = OpenFromMenu<PanelEditorQuest>("任务", out var main);
        // The quest is picked through its catalog, so the stage fields below show its first stage.
        PickInCatalog(editor.CatalogTree, "q_visit");
        Assert.Equal("位置", editor.TriggerDropdown.captionText.text); // its first stage's trigger type (Region)
        Assert.Equal("有人来拜山，往青峰山的空地6见一见来人。", Find(editor, "StageDesc").GetComponent<TMPro.TextMeshProUGUI>().text); // its first stage's description (was blank)
        Assert.False(Engine.Click(Find(editor, "AddFavorBtn").gameObject)); // the 奖励 tab's add-favor button is hidden while the messages show
        // The export writes quest.txt one folder above Application.dataPath. An earlier file is
        // deleted first so the reads below cannot pass on old content.
        string file = System.IO.Path.Combine(Application.dataPath, "..", "quest.txt");
        if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "导出任务").gameObject));
        var quest = QuestModel.Instance.GetQuestInfo("q_visit");
        var stage = quest.QuestStageMap[0];
        // The file must begin with the first stage's heading: four characters, 阶段1 and a newline.
        Assert.Equal("阶段1\n", System.IO.File.ReadAllText(file).Substring(0, 4));
        // The text of the first stage's first message must appear in the export.
        Assert.Contains(quest.GetStageText(stage.ID, stage.MessageList[0].TextID), System.IO.File.ReadAllText(file));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
    }

    [Fact]
    public void TheMartialSkillEditorListsAnArtsFactorsAndKeepsThemWhenAnotherTypeIsTurnedOff()
    {
        var editor = OpenFromMenu<PanelEditorMartialSkill>("武功", out var main);
        PickInCatalog(editor.CatalogTree, "changquan");
        // One frame lets the factor rows for the picked art be built.
        Engine.RunFrames(1);
        // Lists each value field's row as "label value", in list order, so whole lists can be
        // compared.
        string[] Factors() => Find(editor, "MartialPropertiesItemList").GetComponentsInChildren<InputField>().Where(f => f.name == "ValueInputField")
            .Select(f => f.transform.parent.GetComponentsInChildren<Text>().First(t => t.name == "LabelText").text + " " + f.text).ToArray();
        var fist = new[] { "攻击 150", "内功攻击 100", "命中 100", "破招 100", "内力穿透 100" }; // 长拳's shipped factors
        Assert.Equal(fist, Factors());
        // 内功 turned on adds its factors at 0; turned off again, the fist factors stay.
        var inner = Find(editor, "TypeItemList").GetComponentsInChildren<Text>().First(t => t.name == "TypeNameText" && t.text == "内功").GetComponentInParent<Toggle>();
        // The 内功 toggle is found by its TypeNameText label and clicked. A second click later turns
        // it off again.
        Assert.True(Engine.Click(inner.gameObject));
        Engine.RunFrames(1); // the old rows go at the frame's end
        // Order matters: 内功's four factors come first, the fist factors stay in place, and one
        // more 内功 factor is added at the end, all new ones at 0.
        Assert.Equal(new[] { "外防 0", "内防 0", "气血 0", "内力 0" }.Concat(fist).Append("内力抵抗 0"), Factors());
        Assert.True(Engine.Click(inner.gameObject));
        Engine.RunFrames(1);
        Assert.Equal(fist, Factors());
        // After the toggling, the model still holds 150 for AtkFactor, the first fist factor's
        // value.
        Assert.Equal(150, MartialSkillModel.Instance.GetSkillInfoByID("changquan").Properties["AtkFactor"]);
        // Its move (长拳 has one active move) picked in the moves tree offers the battle events its own trigger can take.
        var move = Find(editor, "ActiveMovesTree").GetComponentsInChildren<TreeViewNode>(true).First(n => n.Data?.mContent is EditorMoveData);
        // The first moves-tree node whose content is EditorMoveData is the active move. Selecting
        // it fills the trigger dropdown with the events listed.
        Assert.True(Engine.Click(move.mContentToggle.gameObject));
        Assert.Equal(new[] { "战斗实体准备施展招式", "战斗实体发布招式指令", "战斗实体招式造成伤害", "任意战斗实体当前招式击倒敌人", "战斗实体施展招式结束" },
            Find(editor, "AddTriggerBtn").GetComponent<Dropdown>().options.Select(o => o.text));
        // A hit effect added and opened takes a cooldown by rounds, kept by OK; then it is removed.
        Click(editor, "AddHitEffectBtn");
        // The new hit effect is item 0 of HitEffectList; its Button opens the attack effect
        // editor.
        var hit = Find(editor, "HitEffectList").GetComponent<ItemList>().GetItem(0);
        Assert.True(Engine.Click(hit.Find("Button").gameObject));
        var effect = BootedGame.Panel<PanelEditorAttackEffect>();
        Assert.False(Engine.Click(effect.transform.Find("ValueRoot/FormularID").gameObject)); // its value a 数值: the 公式 tab's formula button is hidden
        // The cooldown is picked by the option's text, not a fixed index, then kept by the OK
        // below.
        effect.CooldownDropdown.value = effect.CooldownDropdown.options.FindIndex(o => o.text == "按回合冷却");
        Click(effect, "OKBtn");
        Assert.Equal(EffectCooldownType.Round, MartialSkillModel.Instance.GetSkillInfoByID("changquan").AttackEffectList.Single().CooldownType);
        Assert.True(Engine.Click(hit.Find("RemoveBtn").gameObject));
        Assert.Null(MartialSkillModel.Instance.GetSkillInfoByID("changquan").AttackEffectList); // none left, as the editor keeps it
        // A move effect added and opened offers its type's trigger types and shows its description; then it is removed.
        Click(editor, "AddEffectBtn");
        // The new move effect is item 0 of PerformEffectList; its EffectBtn opens the perform
        // effect editor.
        var moveEffect = editor.PerformEffectList.GetItem(0);
        Assert.True(Engine.Click(moveEffect.Find("EffectBtn").gameObject));
        var perform = BootedGame.Panel<PanelEditorPerformEffect>();
        // The editor must offer at least one trigger type for the effect's type.
        Assert.NotEqual(0, perform.TriggerTypeList.Count);
        Assert.Equal("目标气势清零", Find(perform, "Comment").GetComponent<TMPro.TextMeshProUGUI>().text);
        Click(perform, "CloseBtn");
        Assert.True(Engine.Click(moveEffect.Find("RemoveBtn").gameObject));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
    }

    [Fact]
    public void ThePoisonEditorsIDFieldRenamesAModEffect()
    {
        var editor = OpenInMod<PanelEditorPoisonEffect>("毒性");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加").gameObject));
        JobGapsBTests.EnterString("sting");
        var effect = PoisonModel.Instance.GetPoisonEffect(Custom.Util.CheckInfoID("sting", ModEditorSetup.TestModID));
        // The node is matched by reference to the new effect object, and Single requires exactly
        // one such node.
        Assert.True(Engine.Click(editor.CatalogTree.GetComponentsInChildren<TreeViewNode>().Single(n => n.Data.mContent == effect).mContentToggle.gameObject));
        editor.IDInput.text = "bite";
        // As with Unity's InputField elsewhere, the ID only reaches the effect when onEndEdit is
        // invoked after the text is set.
        editor.IDInput.onEndEdit.Invoke("bite");
        string id = Custom.Util.CheckInfoID("bite", ModEditorSetup.TestModID);
        Assert.Equal(id, effect.ID);
        // The rename moves the same object to its new key, and the tree keeps it selected.
        Assert.Same(effect, PoisonModel.Instance.GetPoisonEffect(id));
        Assert.Same(effect, editor.CatalogTree.GetSelectedNode().Data.mContent);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        Assert.Null(PoisonModel.Instance.GetPoisonEffect(id));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheRandomQuestEditorsIDFieldRenamesAModQuest()
    {
        var editor = OpenInMod<PanelEditorRandomQuest>("随机任务");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建").gameObject));
        JobGapsBTests.EnterString("errand");
        var quest = RandomQuestModel.Instance.GetQuestInfo(Custom.Util.CheckInfoID("errand", ModEditorSetup.TestModID));
        // The TMP ID field shows the new quest's checked ID before it is edited.
        var idInput = Field<TMPro.TMP_InputField>(editor, "m_IDInput");
        Assert.Equal(quest.ID, idInput.text);
        idInput.text = "chore";
        idInput.onEndEdit.Invoke("chore");
        string id = Custom.Util.CheckInfoID("chore", ModEditorSetup.TestModID);
        Assert.Equal(id, quest.ID);
        // The field is rewritten to the checked ID, not left as the raw "chore" that was typed.
        Assert.Equal(id, idInput.text);
        Assert.False(Engine.Click(Find(editor, "AddEntityBtn").gameObject)); // the 实体 tab's add button is hidden while 物品 shows
        // Switching to the 实体 tab makes its add button clickable.
        Assert.True(Engine.Click(Field<Toggle>(editor, "m_EntityTabToggle").gameObject));
        Assert.False(Find(editor, "ActiveAttackToggle").gameObject.activeInHierarchy); // shown only with an entity picked
        Assert.True(Engine.Click(Find(editor, "AddEntityBtn").gameObject)); // a new entity (a random idle man) takes either gender picked
        var gender = Field<TMPro.TMP_Dropdown>(editor, "m_EntityGenderDropdown");
        // The gender is picked by option text; setting value raises the change that stores
        // GenderFlag on the new entity.
        gender.value = gender.options.FindIndex(o => o.text == "任意");
        Assert.Equal(GenderFlag.Either, quest.EntityInfoList.Single().GenderFlag);
        Assert.True(Engine.Click(Field<Toggle>(editor, "m_MapRegionTabToggle").gameObject));
        Assert.False(Field<Toggle>(editor, "m_MapRegionTraceToggle").gameObject.activeInHierarchy); // shown only with a region picked
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        // Confirmed deletion removes the quest under its new ID.
        Assert.Null(RandomQuestModel.Instance.GetQuestInfo(id));
        Assert.True(Engine.Click(Field<Component>(editor, "m_CatalogTree").GetComponentsInChildren<TreeViewCustomComponent>().First().gameObject)); // a folder picked
        // Each listed button must sit under at least one CanvasGroup with alpha 0 that blocks no
        // raycasts.
        foreach (var part in new[] { "AddEntityBtn", "AddStageItemBtn" }) // its quest's info and stages fade
            Assert.Contains(Find(editor, part).GetComponentsInParent<CanvasGroup>(true), g => g.alpha == 0 && !g.blocksRaycasts);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    /// <summary>The character editor draws each shipped character's page: a knight's first, then every one.</summary>
    [Fact]
    public void TheCharacterEditorDrawsEveryShippedCharactersPage()
    {
        // Opened from the menu, so shipped characters are shown rather than the test mod's.
        var editor = OpenFromMenu<PanelEditorCharacter>("角色", out var main);
        Assert.False(editor.GetComponentsInChildren<Text>(true).First(t => t.text == "形象").gameObject.activeInHierarchy); // no tab before a character is picked
        UIWidgets.TreeViewComponentBase<ITreeViewCustomItem>[] Rows() => editor.CatalogTree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewCustomItem>>(true);
        // Every catalog is opened first, so each character's row exists to be clicked.
        foreach (var catalog in Rows().Where(c => c.Node?.Nodes != null && !c.Node.IsExpanded))
            catalog.ToggleNode(); // the catalogs open
        // OrderBy on the bool puts youxia first, because false sorts before true. OrderBy is
        // stable, so the rest keep the map's order. ToArray fixes the list before any clicks.
        foreach (var id in CharacterModel.Instance.mChrInfoMap.Keys.OrderBy(id => id != "youxia").ToArray())
        {
            Assert.True(Engine.Click(Rows().First(c => c.Node?.Item is TreeViewCustomItem item && item.StringID == id).gameObject));
            // The failure message names the character and lists its job errors.
            Assert.True(ModEditorSetup.JobErrors().Length == 0, id + ": " + string.Join("\n", ModEditorSetup.JobErrors()));
            Assert.NotEmpty(editor.RankText.text); // the page's last part, drawn after the stats
            if (CharacterModel.Instance.mChrInfoMap[id].Preset != null) // its preset's weapon quality shows (none set: 随机)
                Assert.Equal("随机", editor.EquipQualityDropdowns[0].captionText?.text);
        }
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
    }

    /// <summary>Each item type lists its items (the seventh, 书籍, the head), and viewing an item (a poison and its
    /// materials too) leaves it as it was.</summary>
    [Fact]
    public void TheItemEditorListsEveryTypesItemsAndViewingOneLeavesIt()
    {
        var editor = OpenFromMenu<PanelEditorItem>("物品", out var main);
        Assert.Equal(new[] { "重量", "硬度", "韧性", "每人限用次数", "休息效果", "可用次数" }, // the optional property rows are named
            Find(editor, "PropertyList").GetComponentsInChildren<Text>(true).Where(t => t.name == "LabelText").Select(t => t.text));
        // what a save would write of an item, less the unit that the unit dropdown writes back (0, read where none is)
        static string Saved(ItemInfo info)
        {
            // Exports the item to JSON as text through LitJson and drops the exact substring for
            // an ItemUnit of 0. Two exports can then be compared before and after viewing.
            var text = new System.IO.StringWriter();
            ItemInfo.Export(info, new LitJson.JsonStreamWriter(text));
            return text.ToString().Replace(",\"ItemUnit\":0", "");
        }
        // Type labels are zipped with the model's type list, so the nth label is taken to be the
        // nth type. Zip stops at the shorter of the two.
        var types = editor.GetComponentsInChildren<Text>(true).Where(t => t.name == "TypeNameText").ToArray();
        foreach (var (type, typeInfo) in types.Zip(ItemModel.Instance.GetItemTypeInfoList()))
        {
            Assert.True(Engine.Click(type.transform.parent.GetComponentInChildren<Toggle>(true).gameObject));
            var rows = editor.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.name == "ItemNameText").ToArray();
            // Each row is mapped back to the single item whose ID appears in full-width brackets
            // at the end of its text; Single fails on no match or two.
            var items = rows.Select(r => ItemModel.Instance.mItemInfoMap.Values.Single(i => r.text.EndsWith("（" + i.ID + "）"))).ToArray();
            // Both sides are ordered by ID, so the check is that the rows are exactly this type's
            // items, in any display order.
            Assert.Equal(ItemModel.Instance.mItemInfoMap.Values.Where(i => i.Type == typeInfo.ID).OrderBy(i => i.ID), items.OrderBy(i => i.ID));
            if (typeInfo.ID == 6)
                Assert.Contains("首级（head）", rows.Select(r => r.text));
            foreach (var (row, item) in rows.Zip(items))
            {
                string saved = Saved(item);
                bool filled = item.SubType == (int)ItemSubType.Poison && item.PoisonEffects == null; // a poison with none gets four
                Assert.True(Engine.Click(row.transform.parent.GetComponentInChildren<Toggle>(true).gameObject));
                // A poison that had no effects is changed just by viewing it, so its export is not
                // compared.
                if (!filled)
                    Assert.Equal(saved, Saved(item));
                if (item.AddProperties?.FirstOrDefault() is AdditionalProperty added) // an added property shows its effect (a dish's 恢复)
                    Assert.Equal(added.effectType.ToChinese(), editor.PropertyEditComponent.PropertyItemList.GetItem(0).Find("EffectDropdown").GetComponent<Dropdown>().captionText.text);
                if (item.PoisonEffects != null) // a poison's or poison material's four effects show by name
                    Assert.All(Enumerable.Range(0, 4), i => Assert.NotEmpty(editor.PoisonEffectList.GetItem(i).Find("Button/Text").GetComponent<Text>().text));
            }
        }
        // Read after every item has been viewed.
        Assert.Equal(47, ItemModel.Instance.mItemInfoMap["guqin"].SubType);
        Assert.Empty(ModEditorSetup.JobErrors());
        Assert.True(Engine.Click(types[0].transform.parent.GetComponentInChildren<Toggle>(true).gameObject)); // the editor opens on the type last shown
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
    }

    /// <summary>
    /// The trigger editor shows what each shipped trigger does; an argument of the new game's action, edited
    /// in the function's and the argument's editors, is saved and read back (then set back as it was).
    /// </summary>
    [Fact]
    public void TheTriggerEditorShowsTheShippedTriggersAndSavesAnEditedArgument()
    {
        var editor = OpenFromMenu<PanelTriggerEditor>("触发器", out var main);
        // Only nodes with data are kept: the parts of the selected trigger.
        TreeViewNode[] Nodes() => editor.GetComponentsInChildren<TreeViewNode>().Where(n => n.Data != null).ToArray();
        UIWidgets.TreeViewComponentBase<ITreeViewTriggerItem>[] Rows() => editor.CatalogTree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewTriggerItem>>(true);
        foreach (var catalog in Rows().Where(c => c.Node?.Nodes != null && !c.Node.IsExpanded))
            catalog.ToggleNode(); // the catalogs open
        Assert.Equal(new[] { "default" }, Rows().Where(c => c.Node?.Item is TreeViewTriggerCatalog).Select(c => c.TextAdapter.text)); // the shipped triggers sit in default, no nameless folder
        void Select(string id) => Assert.True(Engine.Click(Rows().First(c => c.Node?.Item is TreeViewTriggerItem item && item.ID == id).gameObject));
        // The trigger IDs are copied to an array before selecting each one in turn.
        foreach (var id in TriggerModel.Instance.GetAllTriggers().Keys.ToArray())
        {
            Select(id);
            Assert.All(Nodes(), n => Assert.DoesNotContain("待修改", n.mText.text)); // each function's config is found, its arguments valid
        }

        Select("newgame0_start");
        Assert.Contains(editor.BulkEnableToggle.GetComponentsInParent<CanvasGroup>(true), g => g.alpha == 0 && !g.blocksRaycasts); // the folder's bulk edit fades beside a trigger
        var trigger = TriggerModel.Instance.GetTrigger("newgame0_start");
        // Looked up on every call, not kept, so each check finds the node for the trigger's first
        // action as the tree currently shows it.
        TreeViewNode Action() => Nodes().Single(n => n.Data.mContent == trigger.mActions[0]);
        Assert.Equal("修改玩家与阵营山贼的关系：设为-600，是否显示消息：不是", Action().mText.text);
        // The whole edit path: E opens the function setting and a number key opens the argument at
        // that position. The value editor is confirmed, then each panel's OK in reverse order,
        // then the save button, found by its label. Each newly opened panel is given two frames.
        void SetValue(string value)
        {
            Assert.True(Action().mContentToggle.isOn); // the trigger's first part is selected
            Engine.TapKey(KeyCode.E); // edit it
            Engine.RunFrames(2);
            var function = BootedGame.Panel<PanelTriggerSetting>();
            Engine.TapKey(KeyCode.Alpha3); // its third argument
            Engine.RunFrames(2);
            var arg = BootedGame.Panel<PanelEditorFunctionArg>();
            foreach (var part in new Component[] { arg.VariableDropdown, arg.CatalogDropdown }) // a value's argument dims the variable and function parts
                Assert.Contains(part.GetComponentsInParent<CanvasGroup>(true), g => g.alpha == 0.5f && !g.blocksRaycasts);
            Click(arg, "EditValueBtn");
            var integer = BootedGame.Panel<PanelEditorInteger>();
            integer.ValueInput.text = value;
            integer.ValueInput.onEndEdit.Invoke(value);
            Click(integer, "ConfirmBtn");
            Click(arg, "OKBtn");
            Engine.TapKey(KeyCode.Alpha4); // its fourth, 是否显示消息: 是 picked, then 不是
            Engine.RunFrames(2);
            Click(BootedGame.Panel<PanelEditorFunctionArg>(), "EditValueBtn");
            var boolean = BootedGame.Panel<PanelEditorBoolean>();
            // Both toggles are clicked in order; && stops at the first click that fails.
            Assert.True(Engine.Click(boolean.TrueToggle.gameObject) && Engine.Click(boolean.FalseToggle.gameObject));
            Click(boolean, "OKBtn");
            Click(BootedGame.Panel<PanelEditorFunctionArg>(), "OKBtn");
            Click(function, "OKBtn");
            Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存当前 Ctrl+S").gameObject));
        }
        // ArgList is zero-based, so index 2 is the third argument set through Alpha3. -500 is
        // checked on screen and in the saved file, and -600 then restores the shipped value.
        SetValue("-500");
        Assert.Equal("修改玩家与阵营山贼的关系：设为-500，是否显示消息：不是", Action().mText.text);
        var saved = Singleton<DataManager>.Instance.Load<Trigger>("Trigger/newgame0_start/newgame0_start", DataType.Game);
        Assert.Equal(-500, saved.mActions[0].ArgList[2].IntValue);
        Assert.False(saved.mActions[0].ArgList[3].BoolValue); // 不是, picked after 是, saved as False
        Assert.Equal("default", saved.Catalog); // saved back in its folder
        SetValue("-600");
        Assert.Equal(-600, trigger.mActions[0].ArgList[2].IntValue);
        // the function filter's list, searched for a name no function has, lists none: the confirm key picks nothing
        Engine.ClearLog();
        // The function filter is switched on, and its search button is reached through the
        // editor's Container by path.
        Assert.True(Engine.Click(editor.FilterFunctionToggle.gameObject));
        Assert.True(Engine.Click(editor.Container["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn"].transform.gameObject));
        var functions = BootedGame.Panel<PanelTriggerFunctionList>();
        // Waits, with a limit of 300, for the list's Interactable flag before typing.
        Assert.True(Engine.RunUntil(() => functions.Interactable, 300)); // its fade-in done
        functions.SearchInput.text = "无此功能";
        functions.SearchInput.onEndEdit.Invoke("无此功能");
        Engine.TapKey(KeyCode.Space); // the confirm key
        Engine.RunFrames(2);
        // The list stays open with nothing picked, and no errors were logged since the ClearLog
        // above.
        Assert.True(functions.isOpen);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        UIManager.Instance.Close(functions);
        // The name filter is switched back on after the function filter was used.
        Assert.True(Engine.Click(editor.FilterNameToggle.gameObject));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
    }

    [Fact]
    public void ATriggerActionSetsAnIntegerVariableThatTheNextActionReadsInANewGame()
    {
        var editor = OpenFromMenu<PanelTriggerEditor>("触发器", out var main);
        UIWidgets.TreeViewComponentBase<ITreeViewTriggerItem>[] Rows() => editor.CatalogTree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewTriggerItem>>(true);
        // Opens every closed catalog on each call, since the editor is reopened later and its tree
        // starts collapsed again.
        void Select() // newgame0_start, in its opened folder
        {
            foreach (var catalog in Rows().Where(c => c.Node?.Nodes != null && !c.Node.IsExpanded))
                catalog.ToggleNode();
            Assert.True(Engine.Click(Rows().First(c => c.Node?.Item is TreeViewTriggerItem item && item.ID == "newgame0_start").gameObject));
        }
        void Press(string text) => Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, text).gameObject));
        void Type(string text) { var input = BootedGame.Panel<PanelEditorString>(); input.mInputField.text = text; Click(input, "OKBtn"); }
        // The variable's row is two levels above the TMP text showing its name.
        Transform Row(PanelSelectTriggerVariable variables) => variables.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.text == "EditorScreenTests").transform.parent.parent;
        // Two frames before the number key let the previous panel settle, and two after let the
        // argument editor open.
        PanelEditorFunctionArg Arg(KeyCode key) { Engine.RunFrames(2); Engine.TapKey(key); Engine.RunFrames(2); return BootedGame.Panel<PanelEditorFunctionArg>(); }
        // Searched with inactive children included, so a hidden toggle can still be checked
        // through activeInHierarchy.
        Toggle VariableToggle(PanelEditorFunctionArg arg) => arg.GetComponentsInChildren<Toggle>(true).First(t => t.name == "VariableToggle");
        void Pick(PanelEditorFunctionArg arg, string button) // the variable, in the picker the button opens
        {
            // The given button opens the variable picker, and the test variable is picked and
            // confirmed; the argument editor's OK then closes it.
            Click(arg, button);
            var picker = BootedGame.Panel<PanelSelectTriggerVariable>();
            Assert.True(Engine.Click(Row(picker).gameObject));
            Click(picker, "OKBtn");
            Click(arg, "OKBtn");
        }
        // Opens a new action's setting panel and types the search text without ending the edit.
        // The panel is returned so its OK can be pressed later.
        PanelTriggerSetting NewAction(string search)
        {
            Press("新动作 Alt+3");
            var action = BootedGame.Panel<PanelTriggerSetting>();
            action.SearchInput.text = search;
            return action;
        }
        // Creates the test variable in the variable editor; it is deleted again at the end.
        Press("编辑变量");
        Click(BootedGame.Panel<PanelSelectTriggerVariable>(), "AddBtn");
        Type("EditorScreenTests"); // a new variable, of the first type (整数)
        Click(BootedGame.Panel<PanelSelectTriggerVariable>(), "CloseBtn");
        Select();
        // The first action, found by 变量, stores -500 in the test variable: argument 1 picks the
        // variable and argument 2 sets the integer.
        var function = NewAction("变量");
        var arg = Arg(KeyCode.Alpha1);
        Assert.False(VariableToggle(arg).gameObject.activeInHierarchy); // the variable argument takes no variable: no 变量 toggle
        Pick(arg, "EditValueBtn");
        Click(Arg(KeyCode.Alpha2), "EditValueBtn");
        var integer = BootedGame.Panel<PanelEditorInteger>();
        integer.ValueInput.text = "-500";
        integer.ValueInput.onEndEdit.Invoke("-500");
        Click(integer, "ConfirmBtn");
        Click(BootedGame.Panel<PanelEditorFunctionArg>(), "OKBtn");
        Click(function, "OKBtn");
        // The second action, found by Cache, caches under EditorScreenTests.key. Its second
        // argument is switched to a variable with the toggle and then pointed at the test
        // variable, so the value is read when the action runs.
        function = NewAction("Cache");
        Click(Arg(KeyCode.Alpha1), "EditValueBtn");
        Type("EditorScreenTests.key");
        Click(BootedGame.Panel<PanelEditorFunctionArg>(), "OKBtn");
        arg = Arg(KeyCode.Alpha2);
        Assert.True(Engine.Click(VariableToggle(arg).gameObject));
        Pick(arg, "EditVariableBtn");
        Click(function, "OKBtn");
        Press("保存当前 Ctrl+S");
        // The trigger's last two parts must read as these two new actions, in order.
        Assert.Equal(new[] { "设置变量新变量为-500", "缓存EditorScreenTests.key为(新变量)" }, editor.GetComponentsInChildren<TreeViewNode>().Where(n => n.Data != null).TakeLast(2).Select(n => n.mText.text));
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
        ModEditorSetup.ToLogin();
        // A new game is started from login; once the school is confirmed, the cache must hold the
        // -500 that the first action set.
        NewGameSetup.StartFromLogin();
        NewGameSetup.EnsureSchoolConfirmed(); // the overture's end runs newgame0_start
        Assert.Equal(-500, TriggerModel.Instance.GetCacheObj("EditorScreenTests.key"));

        editor = OpenFromMenu<PanelTriggerEditor>("触发器", out main); // the trigger and the variable as shipped again
        Select();
        // The nodes are copied to a list first, since deleting changes the tree while the loop
        // runs.
        foreach (var node in editor.GetComponentsInChildren<TreeViewNode>().Where(n => n.Data != null).TakeLast(2).ToList()) // the two actions out, by the Delete key
        {
            Assert.True(Engine.Click(node.mContentToggle.gameObject));
            Engine.TapKey(KeyCode.Delete);
            Engine.RunFrames(2);
        }
        // With both added actions deleted, the trigger is back to two actions before it is saved.
        Assert.Equal(2, TriggerModel.Instance.GetTrigger("newgame0_start").mActions.Count);
        Press("保存当前 Ctrl+S");
        Press("编辑变量");
        // The test variable's row is deleted, with a Yes answer to the confirmation.
        Click(Row(BootedGame.Panel<PanelSelectTriggerVariable>()), "DeleteBtn");
        ModEditorSetup.AnswerPrompt("YesBtn");
        Click(BootedGame.Panel<PanelSelectTriggerVariable>(), "CloseBtn");
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        Click(main, "BackBtn");
    }

    [Fact]
    public void TheFormationEditorMovesAPositionOnTheGridAndSavesItAndItsCameraMovesAndZooms()
    {
        var editor = OpenInMod<PanelEditorFormation>("战斗阵型");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加").gameObject));
        // The amount is ended with onEndEdit so the new formation takes 2 positions.
        editor.AmountInput.text = "2";
        editor.AmountInput.onEndEdit.Invoke("2");
        // The test mod's last formation is taken as the one just added.
        var formation = BattleModel.Instance.ModBattleDataMap[ModEditorSetup.TestModID].BattleFormationMap.Values.Last();

        // Position 0, pressed on the grid, moves to a free cell of its side (the engine sends mouse
        // messages to live cells only).
        var cells = BattleManager.Instance.mGrid.CellDict.Values;
        // The cell holding position 0 must be active, since mouse messages only reach live cells.
        var from = cells.Single(c => c.PosIndex == 0);
        Assert.True(from.gameObject.activeInHierarchy);
        // BattleTests.Mouse sends the named mouse message to the cell; a second message on the
        // target cell completes the move.
        BattleTests.Mouse(from, "OnMouseDown");
        // The target is the first selectable cell holding no position, shown by PosIndex -1.
        var to = cells.First(c => c.mState == BattleGridCellState.Selectable && c.PosIndex == -1);
        BattleTests.Mouse(to, "OnMouseDown");
        Assert.Equal(to.AxialPos, formation.PosList[0]);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存").gameObject));
        // Saving writes the mod's battle data to the mod project, which is loaded back by the test
        // mod's ID.
        var saved = Singleton<DataManager>.Instance.Load<ModBattleData>("Battle", DataType.ModProject, null, ModEditorSetup.TestModID);
        Assert.Equal(to.AxialPos, saved.BattleFormationMap[formation.ID].PosList[0]);

        // The battle camera, at zoomPos 1 (size 6.7), pans right (Horizontal) and zooms in (E) with
        // the pointer amid the view (at its edge it pans that way): 10 frames of 1/60 s at speed 5
        // move it 5/6 and take zoomPos to 2/3 (size 5.8).
        var camera = BattleManager.Instance.SceneCamera;
        Engine.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2));
        Engine.RunFrames(1);
        // Compared to three decimal places, like the checks below.
        Assert.Equal(6.7f, camera.orthographicSize, 3);
        float x = camera.transform.position.x;
        Engine.SetAxis("Horizontal", 1f);
        Engine.SetKey(KeyCode.E, true);
        // Ten frames of 1/60 s at speed 5 move the camera 10 × 5 / 60 = 0.833, the 5/6 checked
        // below.
        Engine.RunFrames(10);
        Engine.SetAxis("Horizontal", 0f);
        Engine.SetKey(KeyCode.E, false);
        // Axis, key and pointer are released before the asserts, so no later frame moves the
        // camera further.
        Engine.SetMousePosition(Vector3.zero);
        Assert.Equal(x + 5f / 6f, camera.transform.position.x, 3);
        Assert.Equal(5.8f, camera.orthographicSize, 3);

        // Deleted and saved again, the test mod keeps no formation.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        // Saving again after the delete writes the mod's data without the formation.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存").gameObject));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        // OnCancel closes the formation editor directly before the test returns to login.
        editor.OnCancel();
        ModEditorSetup.ToLogin();
    }
}

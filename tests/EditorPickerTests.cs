/*
 * Drives the mod editors, the developer editor menu and the new-game character list through
 * simulated clicks, key taps and typed strings, then checks both what the panels show and what the
 * data manager loads back from disk. OpenEditor opens the test mod and one editor by its button
 * text, and Row and ClickRows check that a catalog tree keeps exactly one row selected.
 * DoubleClick sends a pointer event with a click count of two. The tests clear the engine log
 * before acting, print any errors through Dump, and assert that no errors were logged before
 * closing the panels they opened.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>The editors whose trees, pickers and menu entries are joined up.</summary>
[Collection("Game")]
public class EditorPickerTests
{
    /// <summary>
    /// Dump writes here so that a failing run shows the logged errors with their stack traces.
    /// </summary>
    readonly ITestOutputHelper output;
    public EditorPickerTests(BootedGame game, ITestOutputHelper output) { this.output = output; }
    /// <summary>
    /// Dump only prints Error and Exception entries and never fails the test; the Assert.Empty
    /// calls after it do the failing.
    /// </summary>
    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    /// <summary>
    /// Internal so that EditorSaveTests can open its formula editor the same way. The log is
    /// cleared after the test mod opens, so later error checks only see what happened in this
    /// editor.
    /// </summary>
    internal static T OpenEditor<T>(string button) where T : PanelBase
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, button).gameObject));
        // The editor panel is looked up only after two frames have run past the click.
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<T>();
        Assert.NotNull(editor);
        return editor;
    }

    /// <summary>
    /// Single throws if no row or more than one row holds this content. Because the comparison is
    /// by reference, it checks that this exact object is shown once.
    /// </summary>
    static TreeViewNode Row(TreeView tree, object content) =>
        tree.GetComponentsInChildren<TreeViewNode>().Single(n => n.Data?.mContent == content);

    // The catalog tree selects the row clicked and only that one: a catalog, its new entry, the catalog again.
    static void ClickRows(TreeView tree, object catalog, object entry)
    {
        // Each click switches the selection between the two rows, and the switch is made in both
        // directions twice. A toggle left on by the previous click would show up as two ticked
        // rows.
        foreach (var content in new[] { catalog, entry, catalog, entry })
        {
            Assert.True(Engine.Click(Row(tree, content).mContentToggle.gameObject));
            Assert.Same(content, tree.GetSelectedNode().Data.mContent);
            // Besides the tree's selected node, this checks that exactly one row toggle is on and
            // that it is the one clicked.
            Assert.Equal(new[] { content }, tree.GetComponentsInChildren<TreeViewNode>().Where(n => n.mContentToggle.isOn).Select(n => n.Data.mContent));
        }
    }

    [Fact]
    public void TheKnowledgeEditorAddsAKnowledgeToTheCatalogPickedInItsTreeAndSavesIt()
    {
        var editor = OpenEditor<PanelEditorKnowledge>("知识");
        // The catalog is the node the editor already has selected when it opens, so the new
        // knowledge is expected to land in it.
        var catalog = editor.CatalogTree.GetSelectedNode().Data.mContent;
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建").gameObject));
        // EnterString types the ID into the prompt that New opens. The lookup goes through
        // Custom.Util.CheckInfoID with the test mod's ID, the form under which the entry is then
        // fetched.
        JobGapsBTests.EnterString("lore");
        var info = KnowledgeModel.Instance.GetKnowledgeInfoByID(Custom.Util.CheckInfoID("lore", ModEditorSetup.TestModID));
        Assert.Equal(ModEditorSetup.TestModID, info.ModID);
        ClickRows(editor.CatalogTree, catalog, info);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存当前").gameObject));
        // A non-null load from the mod project at Knowledge/<id>/<id> shows that saving the
        // current entry wrote a file of its own for it.
        Assert.NotNull(Singleton<DataManager>.Instance.Load<KnowledgeSkillInfo>("Knowledge/" + info.ID + "/" + info.ID, DataType.ModProject, null, ModEditorSetup.TestModID));
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void ThePoisonEditorAddsAnEffectToTheCatalogPickedInItsTreeAndSavesIt()
    {
        var editor = OpenEditor<PanelEditorPoisonEffect>("毒性");
        var catalog = editor.CatalogTree.GetSelectedNode().Data.mContent;
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加").gameObject));
        JobGapsBTests.EnterString("venom");
        var effect = PoisonModel.Instance.GetPoisonEffect(Custom.Util.CheckInfoID("venom", ModEditorSetup.TestModID));
        Assert.Equal(ModEditorSetup.TestModID, effect.ModID);
        ClickRows(editor.CatalogTree, catalog, effect);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存").gameObject));
        // Unlike a knowledge entry, poison effects are read back from one dictionary file, keyed
        // by effect ID.
        var saved = Singleton<DataManager>.Instance.Load<Dictionary<string, PoisonEffect>>("Poison/PoisonEffect", DataType.ModProject, null, ModEditorSetup.TestModID);
        Assert.Contains(effect.ID, saved.Keys);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheNewGameCharacterRowsSwitchWithWAndSAndClicks()
    {
        var create = BootedGame.Panel<PanelCreateSchool>();
        // The create-school panel is reused if it is already open; otherwise the test goes back to
        // login and starts a new game to reach it.
        if (create == null)
        {
            ModEditorSetup.ToLogin();
            NewGameSetup.StartFromLogin();
            create = BootedGame.Panel<PanelCreateSchool>();
        }
        Engine.ClearLog();
        // Only the first five rows of the character list are checked.
        var rows = Enumerable.Range(0, 5).Select(i => create.CharacterList.GetItem(i).GetComponent<Toggle>()).ToArray();
        string name(int i) => rows[i].transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text;
        void Shows(int i)
        {
            // Shows(i) checks that exactly row i is ticked and that the surname field followed by
            // the personal-name field spells that row's name.
            Assert.Equal(new[] { i }, Enumerable.Range(0, 5).Where(j => rows[j].isOn));
            Assert.Equal(name(i), create.mSurnameInputField.text + create.mPersonalNameInputField.text);
        }
        Shows(0);
        // Traced from row 0: W wraps up to row 4, S wraps back down to 0, S moves to 1, and W
        // returns to 0.
        foreach (var (key, row) in new[] { (KeyCode.W, 4), (KeyCode.S, 0), (KeyCode.S, 1), (KeyCode.W, 0) })
        {
            Engine.TapKey(key);
            Engine.RunFrames(2); // pressed, then released
            Shows(row);
        }
        // Clicking 3, then 0, then 3 again checks that a click both moves the selection and clears
        // the row clicked before.
        foreach (int row in new[] { 3, 0, 3 })
        {
            Assert.True(Engine.Click(rows[row].gameObject));
            Shows(row);
        }
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        // This leaves the shared game with a confirmed school, as the other tests that call it
        // expect.
        NewGameSetup.EnsureSchoolConfirmed();
    }

    [Fact]
    public void TheModifierEditorShowsANewModifierWithItsTriggerEventsAndSavesIt()
    {
        var editor = OpenEditor<PanelEditorModifier>("状态效果");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加").gameObject));
        JobGapsBTests.EnterString("calm");
        string id = Custom.Util.CheckInfoID("calm", ModEditorSetup.TestModID);
        // After Add and the typed ID, the new modifier is expected to be the tree's selected node.
        Assert.Equal(id, ((TreeViewCustomItem)editor.CatalogTree.SelectedNode.Item).StringID);
        var events = editor.GetComponentsInChildren<Dropdown>(true).Single(d => d.name == "AddTriggerBtn");
        Assert.False(Engine.Click(events.gameObject)); // it stands in the 触发器 tab (TriggerRoot), not the 基础 one it opens on
        // The trigger-event dropdown offers exactly one option.
        Assert.Equal(new[] { "当前状态效果附加" }, events.options.Select(o => o.text));
        // An effect over time added and opened holds a number (数值): the 公式 tab's formula button is hidden.
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "AddEffectBtn").gameObject));
        // The Button of the first effect row opens the over-time effect panel.
        Assert.True(Engine.Click(editor.EffectList.GetItem(0).Find("Button").gameObject));
        var overTime = BootedGame.Panel<PanelEditorEffectOverTime>();
        Assert.False(Engine.Click(overTime.transform.Find("root/Content/Value/ValueRoot/FormularIDBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(overTime, "CloseBtn").gameObject));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存当前").gameObject));
        // The modifier is saved to its own file at ModifierInfo/<id>/<id>, and that file carries
        // the test mod's ID.
        Assert.Equal(ModEditorSetup.TestModID, Singleton<DataManager>.Instance.Load<ModifierInfo>("ModifierInfo/" + id + "/" + id, DataType.ModProject, null, ModEditorSetup.TestModID).ModID);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheEditorMenusTriggerConfigEntryOpensTheFunctionConfigsWhichSaveAnEditedOne()
    {
        // The editor menu: the anim editor closed without a mod (and without saving) leads there.
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "触发器配置").gameObject));
        var configs = BootedGame.Panel<PanelFunctionConfig>();
        Assert.NotNull(configs);

        // This takes the first config row with a non-empty name. Its key is then found by that
        // name, and Single fails if two configs share it.
        var name = configs.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "Name" && t.text != "");
        string key = FunctionModel.Instance.mGameData.FunctionConfigMap.Single(kv => kv.Value.Name == name.text).Key;
        Assert.True(Engine.Click(name.transform.parent.Find("EditBtn").gameObject));
        var editor = BootedGame.Panel<PanelEditorTriggerConfig>();
        // Setting InputField.text does not raise onEndEdit, so the event is invoked by hand, as it
        // is wherever text is typed in these tests.
        editor.CommentInput.text = "改过的说明";
        editor.CommentInput.onEndEdit.Invoke("改过的说明");
        // A parameter added and its name edited: a cancelled edit is dropped, a confirmed one kept; then removed.
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "AddBtn").gameObject));
        // Confirming the new parameter right away leaves its name empty.
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelFunctionParamConfig>(), "OKBtn").gameObject));
        // First pass: a name is typed and the panel closed, so it is dropped. Second pass: the
        // panel shows an empty name, and the typed name is confirmed. Third pass: the panel shows
        // the confirmed name, and closing it changes nothing.
        foreach (var (typed, button, shown) in new[] { ("丢弃的名字", "CloseBtn", ""), ("改过的参数", "OKBtn", ""), ("改过的参数", "CloseBtn", "改过的参数") })
        {
            Assert.True(Engine.Click(editor.ArgItemList.GetItem(0).Find("EditBtn").gameObject));
            var param = BootedGame.Panel<PanelFunctionParamConfig>();
            Assert.Equal(shown, param.NameInput.text ?? "");
            param.NameInput.text = typed;
            param.NameInput.onEndEdit.Invoke(typed);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(param, button).gameObject));
        }
        Assert.True(Engine.Click(editor.ArgItemList.GetItem(0).Find("RemoveBtn").gameObject));
        // Removing the only parameter leaves the argument list with zero rows.
        Assert.Equal(0, editor.ArgItemList.Count);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "OKBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(configs, "SaveBtn").gameObject));
        // The configs are read back from the base game's data (DataType.Game), not from a mod
        // project, because this menu edits the base game.
        var saved = Singleton<DataManager>.Instance.Load<FunctionGameData>("Function", DataType.Game);
        Assert.Equal("改过的说明", saved.FunctionConfigMap[key].Comment);
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(configs, "CloseBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "BackBtn").gameObject));
        ModEditorSetup.ToLogin();
    }

    /// <summary>
    /// ExecuteEvents.Execute calls the click handlers on the target object only, with clickCount 2.
    /// This reaches handlers that react to a double click, which a single click does not trigger.
    /// </summary>
    static void DoubleClick(GameObject target) =>
        UnityEngine.EventSystems.ExecuteEvents.Execute(target, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, clickCount = 2 }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);

    [Fact]
    public void ThePointStoreEditorsCurrencyPickerShowsThePoolItReturns()
    {
        var editor = OpenEditor<PanelEditorPointStore>("兑换商店");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "PointBtn").gameObject));
        var picker = BootedGame.Panel<PanelSelectAccumulatePoint>();
        Assert.True(picker.PointsList.GetItemInList(0).GetComponent<Toggle>().isOn); // the first pool, which OK returns, is ticked (no row was)
        UIManager.Instance.Close(picker);
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheShopEditorMakesAShopForAMapEntityPickedInItsPickerAndSavesItsGoods()
    {
        var editor = OpenEditor<PanelEditorShop>("商店");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加").gameObject));
        var picker = BootedGame.Panel<PanelSelectMapEntity>();
        // Rows are looked up again after each change, because unfolding a catalog adds new row
        // components to the tree.
        static UIWidgets.TreeViewComponentBase<ITreeViewEntityItem>[] Rows(PanelSelectMapEntity picker) =>
            picker.CatalogTree.GetComponentsInChildren<UIWidgets.TreeViewComponentBase<ITreeViewEntityItem>>();
        // Single requires exactly one catalog row to be visible before unfolding.
        Rows(picker).Single(c => c.Node?.Item is TreeViewEntityCatalog).ToggleNode(); // the characters' catalog unfolds
        var host = Rows(picker).First(c => c.Node?.Item is TreeViewEntityItem item && item.ID == "wulin_host");
        Assert.True(Engine.Click(host.gameObject));
        // Picking an entity closes the picker by itself.
        Assert.Null(BootedGame.Panel<PanelSelectMapEntity>());
        var shop = ShopModel.Instance.GetShopInfo("wulin_host");
        Assert.Equal(ModEditorSetup.TestModID, shop.ModID);
        // Its row, the shop being edited, is the one highlighted.
        Assert.EndsWith("（wulin_host）", editor.GetComponentsInChildren<Text>().Single(t => t.name == "IDText" && t.GetComponentInParent<Toggle>().isOn).text);

        // Its goods: the shop's extra goods row opens the goods list, whose Add picks an item.
        var goodsRow = editor.GetComponentsInChildren<Text>(true).Single(t => t.name == "Name" && t.text == "额外出售商品").transform.parent;
        // The goods row is found by its Name text, among inactive objects as well.
        DoubleClick(goodsRow.gameObject);
        var goods = BootedGame.Panel<PanelEditorShopItemList>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(goods, "AddBtn").gameObject));
        var items = BootedGame.Panel<PanelSelectItemList>();
        // This is the row whose name ends with the iron_ore ID in brackets.
        var rice = items.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "Name" && t.text.EndsWith("（iron_ore）")).transform.parent;
        Assert.True(Engine.Click(rice.gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(items, "OKBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(goods, "ConfirmBtn").gameObject));
        // The shop in memory now sells exactly one good.
        Assert.Equal(new[] { "iron_ore" }, shop.GoodsList.Select(g => g.InfoID));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存").gameObject));
        var saved = Singleton<DataManager>.Instance.Load<ShopModGameData>("Shop", DataType.ModProject, null, ModEditorSetup.TestModID);
        // The saved Shop file of the mod project holds the same single good for wulin_host.
        Assert.Equal(new[] { "iron_ore" }, saved.ShopInfoMap["wulin_host"].GoodsList.Select(g => g.InfoID));
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);

        // The mod saved and ticked for a new game: trading with the entity shows the goods.
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelModEditor>(), "SaveModBtn").gameObject));
        // The test waits until the auto-save panel has gone before leaving for login.
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        var modList = ModTests.OpenModList(ModEditorSetup.ToLogin());
        // Single fails unless the mod list shows exactly one enable toggle.
        Assert.True(Engine.Click(modList.GetComponentsInChildren<Toggle>().Single(t => t.name == "EnableToggle").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modList, "ConfirmBtn").gameObject));
        // The new game counts as started once its save file is loaded and the loading progress has
        // reached its maximum.
        Assert.True(Engine.RunUntil(() => GameTempValue.SaveFileLoaded && GlobalManager.CurProgress >= GlobalManager.MaxProgress, 3000, 2));
        Engine.RunFrames(5);
        NewGameSetup.EnsureSchoolConfirmed();
        var wulinHost = MapEntityModel.Instance.GetEntityData("wulin_host");
        // The second argument is the first character of the map's name.
        WorldDataTests.TravelTo(wulinHost.LocationID, MapModel.Instance.GetMapInfo(wulinHost.LocationID).GetName().Substring(0, 1)); // he travels between the cities (his AI)
        WorldDataTests.WalkTo(wulinHost);
        WorldDataTests.Interact(wulinHost, GeneralInteractionType.Trade);
        var trade = BootedGame.Panel<PanelTrade>();
        Assert.NotNull(trade);
        // The player's shop data holds item data IDs, which are mapped back to info IDs for the
        // comparison.
        Assert.Equal(new[] { "iron_ore" }, ShopModel.Instance.mUserData.ShopDataMap["wulin_host"].GoodsList.Select(id => ItemModel.Instance.GetItemDataByID(id).InfoID));
        Dump();
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        UIManager.Instance.Close(trade);
        // Later new games start without the mod.
        modList = ModTests.OpenModList(ModEditorSetup.ToLogin());
        // Clicking the same toggle a second time turns the mod off, and the list is closed rather
        // than confirmed.
        Assert.True(Engine.Click(modList.GetComponentsInChildren<Toggle>().Single(t => t.name == "EnableToggle").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modList, "CloseBtn").gameObject));
    }
}

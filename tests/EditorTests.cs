using System.IO;
using System.Linq;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The way into the editors: Login's Editor button → the mod editor → open the local mod.</summary>
static class ModEditorSetup
{
    /// <summary>Without a Steam login, ModManager.Init makes the local test mod with this ID.</summary>
    public const ulong TestModID = 1;

    /// <summary>
    /// Errors raised in the code these jobs drive (mods, the editor screens and what they save
    /// through). Leftovers of earlier tests that tick in the shared frame loop are not counted.
    /// </summary>
    public static string[] JobErrors() =>
        BuildingTests.ErrorsFrom("ModManager", "ModInfo", "PanelMod", "PanelSelectMod", "PanelEditor", "PanelEditable", "PanelImagePicker",
            "EditableAssetsManager", "DataManager", "ArchiveModel", "ItemModel", "SwitchEditMod");

    public static Button ButtonWithText(Component panel, string text) =>
        panel.GetComponentsInChildren<Button>(true).First(b =>
            b.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text == text) ||
            b.GetComponentsInChildren<Text>(true).Any(t => t.text == text));

    /// <summary>Back on the Login screen: an open mod editor closes (unsaved), a loaded game ends.</summary>
    public static PanelLogin ToLogin()
    {
        // The anim editor hides the mod editor while it is open; one closed without a mod leaves
        // it hidden (and open) behind the developer menu.
        var modEditor = Object.FindObjectsOfType<PanelModEditor>(true).FirstOrDefault(p => p.isOpen);
        if (modEditor != null)
        {
            modEditor.OnCancel();
            if (BootedGame.Panel<PanelPrompt>() != null)
                AnswerPrompt("NoBtn");
            Engine.RunFrames(3);
        }
        if (BootedGame.Panel<PanelLogin>() == null)
            NewGameSetup.ToTitle();
        var login = BootedGame.Panel<PanelLogin>();
        Assert.NotNull(login);
        return login;
    }

    /// <summary>
    /// Clicks a prompt's button once the prompt takes clicks (it ignores them for a moment after it
    /// opens); prompts queued before it by earlier tests that lack that button are cancelled (Esc).
    /// </summary>
    public static void AnswerPrompt(string button) =>
        Assert.True(Engine.RunUntil(() =>
        {
            var prompt = BootedGame.Panel<PanelPrompt>();
            if (prompt != null)
            {
                var b = NewGameSetup.ButtonNamed(prompt, button);
                if (b.gameObject.activeInHierarchy)
                    Engine.Click(b.gameObject);
                else
                    prompt.OnCancel();
            }
            return BootedGame.Panel<PanelPrompt>() == null;
        }, 600));

    public static PanelModEditor OpenModEditor()
    {
        var login = ToLogin();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(login, "EditorBtn").gameObject));
        Engine.RunFrames(2);
        var modEditor = BootedGame.Panel<PanelModEditor>();
        Assert.NotNull(modEditor);
        return modEditor;
    }

    /// <summary>With no mod open, the anim editor hides the mod editor and, closed (No), leads to the editor menu.</summary>
    public static PanelEditorMain OpenEditorMenu(PanelModEditor modEditor)
    {
        Assert.True(Engine.Click(ButtonWithText(modEditor, "动画").gameObject));
        Engine.RunFrames(2);
        BootedGame.Panel<PanelEditableAnimEditor>().OnCancel();
        AnswerPrompt("NoBtn");
        return BootedGame.Panel<PanelEditorMain>();
    }

    /// <summary>The mod editor's "open mod" → the mod picker (the local mod is preselected) → Confirm.</summary>
    public static PanelModEditor OpenTestMod()
    {
        var modEditor = OpenModEditor();
        Assert.True(Engine.Click(ButtonWithText(modEditor, "打开模组").gameObject));
        Engine.RunFrames(2);
        var picker = BootedGame.Panel<PanelSelectMod>();
        Assert.NotNull(picker);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(picker, "ConfirmBtn").gameObject));
        Assert.True(Engine.RunUntil(() => ModManager.CurModID == TestModID && BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        return modEditor;
    }
}

[Collection("Game")]
public class EditorTests
{
    public EditorTests(BootedGame game) { }

    [Fact]
    public void TheItemEditorSavesANewItemAndItsPriceIntoTheModProject()
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, "物品").gameObject));
        Engine.RunFrames(2);
        var itemEditor = BootedGame.Panel<PanelEditorItem>();
        Assert.NotNull(itemEditor);

        // Add an item: the ID goes in through the string editor.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(itemEditor, "添加物品").gameObject));
        var idEditor = BootedGame.Panel<PanelEditorString>();
        idEditor.mInputField.text = "jade";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(idEditor, "OKBtn").gameObject));
        Engine.RunFrames(2);
        string id = Custom.Util.CheckInfoID("jade", ModEditorSetup.TestModID, "1");
        Assert.True(ItemModel.Instance.TryGetItemInfo(id, out var info));
        Assert.Equal(ModEditorSetup.TestModID, info.ModID);
        string file = Path.Combine(ModManager.ModIdToEditorFolder(ModEditorSetup.TestModID), "ItemInfo", id, id + ".json");
        Assert.True(File.Exists(file));

        // Pick it in the list, change its price and save the current item.
        var row = itemEditor.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "ItemNameText" && t.text.Contains(id)).transform.parent;
        Assert.True(Engine.Click(row.GetComponentsInChildren<Toggle>(true).First().gameObject));
        var price = itemEditor.GetComponentsInChildren<InputField>(true).First(f => f.name == "PriceInputField");
        price.text = "120";
        price.onEndEdit.Invoke("120");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(itemEditor, "保存当前").gameObject));
        var saved = Singleton<DataManager>.Instance.Load<ItemInfo>("ItemInfo/" + id + "/" + id, DataType.ModProject, null, ModEditorSetup.TestModID);
        Assert.Equal(120, saved.GetProperty(ItemProperty.Value));
        // It is no poison: its four poison-effect rows stand in the hidden 毒素 tab, out of reach.
        Assert.False(Engine.Click(itemEditor.PoisonEffectList.GetItem(0).Find("Button").gameObject));
        // Its add-property picker (属性 tab) lists the properties on its first click.
        Assert.True(Engine.Click(itemEditor.GetComponentsInChildren<Toggle>(true).First(t => t.name == "PropertyTabToggle").gameObject));
        var picker = itemEditor.PropertyEditComponent.PropertyDropdown;
        Assert.True(Engine.Click(picker.gameObject));
        Assert.Equal(picker.options[0].Text, picker.ItemList.GetItem(0)?.Find("Item Label").GetComponent<TMPro.TextMeshProUGUI>().text);
        // Its add-trigger list offers the events battle fires on worn gear; 回合结束 picked gives the item that trigger.
        var events = itemEditor.GetComponentsInChildren<Dropdown>(true).Single(d => d.name == "AddTriggerBtn");
        Assert.Equal(new[] { "当前装备物品战斗开始", "当前装备物品战斗结束", "当前装备物品回合开始", "当前装备物品回合结束" }, events.options.Select(o => o.text));
        events.value = 3;
        Assert.Equal(new[] { "ItemTurnEnd" }, info.TriggerMap.Keys);

        Assert.Empty(ModEditorSetup.JobErrors());
        // Excel import opens the Windows file dialog (Comdlg32.dll), which this machine lacks, and
        // reads the chosen file in the same call: it stops at the dialog.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(itemEditor, "导入物品").gameObject));
        Assert.Contains(Engine.GetLog(), e => e.type == LogType.Exception && e.message.Contains("DllNotFoundException"));

        UIManager.Instance.Close(itemEditor);
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheDeveloperMenuOpensWhenTheAnimEditorClosesWithoutAModAndLeadsToTheEditors()
    {
        var modEditor = ModEditorSetup.OpenModEditor();
        Assert.Null(ModManager.CurInEditMod);
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, "动画").gameObject));
        var animEditor = BootedGame.Panel<PanelEditableAnimEditor>();
        Engine.RunFrames(600);
        Assert.Empty(BootedGame.Errors(Engine.GetLog())); // ten seconds open, its players idle

        // Closing without a mod in edit (answer No to saving) leads to the developer menu.
        animEditor.OnCancel();
        ModEditorSetup.AnswerPrompt("NoBtn");
        var main = BootedGame.Panel<PanelEditorMain>();
        Assert.NotNull(main);
        Assert.Null(BootedGame.Panel<PanelEditableAnimEditor>());

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "物品").gameObject));
        var itemEditor = BootedGame.Panel<PanelEditorItem>();
        Assert.NotNull(itemEditor);
        UIManager.Instance.Close(itemEditor);
        // 地面效果: a new effect (effect data) is switched to a native one in its effect type dropdown; reloading drops it.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "地面效果").gameObject));
        var effectEditor = BootedGame.Panel<PanelTerrainEffectEditor>();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(effectEditor, "添加").gameObject));
        var fxType = effectEditor.FxTypeDropdown;
        fxType.value = fxType.options.FindIndex(o => o.text == "原生特效");
        Assert.True(BattleModel.Instance.TerrainEffectTemplateDataMap[0].TemplateMap.Values.Single().IsNativeFX);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(effectEditor, "重新读取").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        UIManager.Instance.Close(effectEditor);
        // 作物: the shipped crop's product group shows its pool type (0, each item rolled).
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "作物").gameObject));
        var cropEditor = BootedGame.Panel<PanelEditorCrop>();
        var crop = FarmModel.Instance.mGameData.CropInfoMap.Values.First();
        EditorScreenTests.PickInCatalog(cropEditor.CatalogTree, crop.ID.ToString());
        Assert.Equal(new[] { "道具池", "掉落道具池" }[crop.Products[0].PoolType], cropEditor.ProductList.GetItem(0).Find("Dropdown").GetComponent<Dropdown>().captionText.text);
        UIManager.Instance.Close(cropEditor);
        // 地图: the map picked in its picker opens on its start region (山门), its exits listed by direction (山道 to its right).
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "地图").gameObject));
        var mapEditor = BootedGame.Panel<PanelMapEditor>();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(mapEditor, "打开地图").gameObject));
        EditorScreenTests.PickMap("initialmap0");
        Assert.Equal("山道", mapEditor.RegionItemLists[4].GetItem(0).Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        // Its exit to 山道 edited: the exit's trigger picker lists the shipped triggers.
        var exit = mapEditor.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "ExitRegionText" && t.text.StartsWith("山道")).transform.parent;
        Assert.True(Engine.Click(exit.Find("EditExitBtn").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelEditExitInfo>().TriggerBtn.gameObject));
        var triggers = BootedGame.Panel<PanelSelectTrigger>();
        var catalogs = triggers.CatalogTree.GetComponentsInChildren<TreeViewTriggerComponent>().Where(c => c.Node?.Item is TreeViewTriggerCatalog).ToArray();
        Assert.Equal(new[] { "default" }, catalogs.Select(c => c.TextAdapter.text));
        catalogs[0].ToggleNode(); // it opens on its triggers
        Assert.Equal(TriggerModel.Instance.GetAllTriggers().Values.Where(t => t.ModID == 0).Select(t => t.TriggerName).OrderBy(n => n),
            triggers.CatalogTree.GetComponentsInChildren<TreeViewTriggerComponent>().Where(c => c.Node?.Item is TreeViewTriggerItem).Select(c => c.TextAdapter.text).OrderBy(n => n));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(triggers, "CloseBtn").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelEditExitInfo>().CloseBtn.gameObject));
        UIManager.Instance.Close(mapEditor);
        // 地图实体: it opens on its 基础设置 tab; the 交谈文本 tab's add button is hidden with its tab.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "地图实体").gameObject));
        var entityEditor = BootedGame.Panel<PanelEditMapEntity>();
        Assert.False(Engine.Click(NewGameSetup.ButtonNamed(entityEditor, "AddDialogueBtn").gameObject));
        UIManager.Instance.Close(entityEditor);
        // 装备随机属性: its 一般属性 catalog opens to rp_ji, which shows a range for each of the five qualities (the fifth 1-5).
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "装备随机属性").gameObject));
        var randomProperty = BootedGame.Panel<PanelEditorRandomProperty>();
        static TreeViewNode Node(TreeView tree, string text) => tree.GetComponentsInChildren<TreeViewNode>().First(n => n.mText.text == text);
        Assert.True(Engine.Click(Node(randomProperty.CatalogTree, "一般属性").mCollapseToggle.gameObject));
        Assert.True(Engine.Click(Node(randomProperty.CatalogTree, "rp_ji").mContentToggle.gameObject));
        Assert.Equal("5", randomProperty.PropertyList.GetItem(4).Find("MaxInputField").GetComponent<InputField>().text);
        Assert.Equal("无上神品", randomProperty.PropertyList.GetItem(4).Find("Quality").GetComponent<Text>().text); // the fifth quality's name (read 巧夺天工, as the fourth)
        Assert.False(Engine.Click(NewGameSetup.ButtonNamed(randomProperty, "MartialButton").gameObject)); // in the hidden 武功加成 (Martial) tab
        Assert.True(Engine.Click(Node(randomProperty.CatalogTree, "一般属性").mContentToggle.gameObject)); // the folder picked
        Assert.False(randomProperty.AvailableTypeList.gameObject.activeInHierarchy); // the item-type toggles hide with rp_ji's info
        Assert.False(randomProperty.IDInput.gameObject.activeInHierarchy); // and its ID input (its edit read the picked property, none)
        Engine.RunFrames(15);
        Engine.TapKey(KeyCode.Escape); // closes the editor alone, the menu beneath stays
        Engine.RunFrames(1);
        Assert.Equal((false, true), (randomProperty.isOpen, BootedGame.Panel<PanelEditorMain>() != null));
        // 帮助: its 基础 catalog opens to its entries (时间).
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "帮助").gameObject));
        var help = BootedGame.Panel<PanelEditorHelp>();
        Assert.True(Engine.Click(Node(help.CatalogTree, "基础").mCollapseToggle.gameObject));
        Assert.Contains("时间", help.CatalogTree.GetComponentsInChildren<TreeViewNode>().Select(n => n.mText.text));
        UIManager.Instance.Close(help);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "BackBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelEditorMain>());
        Assert.NotNull(BootedGame.Panel<PanelLogin>());
        Assert.Empty(ModEditorSetup.JobErrors());

        // A new game from there: no editor is left open (hidden) at the create-school screen, no title screen over the map.
        NewGameSetup.StartFromLogin();
        Assert.DoesNotContain(Object.FindObjectsOfType<PanelBase>(true), p => p.isOpen && p.GetType().Name.Contains("Editor"));
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.Null(BootedGame.Panel<PanelLogin>());
        ModEditorSetup.ToLogin();
    }
}

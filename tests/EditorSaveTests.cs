using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Linq;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class EditorSaveTests
{
    public EditorSaveTests(BootedGame game) { }

    /// <summary>
    /// The developer menu (the anim editor closed without a mod, as EditorTests reaches it) edits the
    /// base game: its Save packs the data where the game reads it; the localization editor's Save
    /// writes the texts, and its Reload reads them back from disk as a restart does.
    /// </summary>
    [Fact]
    public void TheEditorMenuSavesTheBaseGamesDataAndTexts()
    {
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Engine.ClearLog();

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "物品").gameObject));
        var itemEditor = BootedGame.Panel<PanelEditorItem>();
        var row = itemEditor.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "ItemNameText" && t.text.Contains("hanjing")).transform.parent;
        Assert.True(Engine.Click(row.GetComponentsInChildren<Toggle>(true).First().gameObject));
        var price = itemEditor.GetComponentsInChildren<InputField>(true).First(f => f.name == "PriceInputField");
        price.text = "321";
        price.onEndEdit.Invoke("321");
        UIManager.Instance.Close(itemEditor);

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "任务").gameObject));
        var questEditor = BootedGame.Panel<PanelEditorQuest>();
        EditorScreenTests.PickInCatalog(questEditor.CatalogTree, "q_visit");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(questEditor.GetComponentsInChildren<Transform>(true).First(t => t.name == "NameRoot"), "EditNameBtn").gameObject));
        var name = BootedGame.Panel<PanelEditorString>();
        name.mInputField.text = "拜山门";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(name, "OKBtn").gameObject));
        UIManager.Instance.Close(questEditor);

        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "SaveBtn").gameObject));
        var items = Singleton<DataManager>.Instance.Load<BuildPackData<ItemInfo>>("ItemInfo/ItemInfo", DataType.Game);
        Assert.Equal(321, items.DataMap["hanjing"].GetProperty(ItemProperty.Value));
        var quests = Singleton<DataManager>.Instance.Load<BuildPackData<QuestInfo>>("QuestInfo/QuestInfo", DataType.Game);
        Assert.Equal("拜山门", quests.TextMap["q_visit"].Map["Name"]);

        // The localization editor opens on the first text; edited, saved and reloaded it shows the
        // new text, then the old one goes back.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "本地化").gameObject));
        var texts = BootedGame.Panel<PanelEditorLocalization>();
        var text = texts.GetComponentsInChildren<InputField>(true).First(f => f.name == "TextInputField");
        string old = text.text;
        foreach (var content in new[] { "新文本", old })
        {
            text.text = content;
            text.onEndEdit.Invoke(content);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(texts, "SaveBtn").gameObject));
            text.text = "";
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(texts, "ReloadBtn").gameObject));
            Assert.Equal(content, text.text);
        }
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(texts);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "BackBtn").gameObject));
    }

    /// <summary>
    /// What the editor menu's Save wrote into the data folder stays there: a second start of the program on the
    /// folder (a copy of it, so the shared world keeps its own) stops at the sign-in check, and behind it loads
    /// the saved data without an error and opens Login, and its trigger editor lists the shipped triggers under its default folder row.
    /// </summary>
    [Fact]
    public void ASecondStartOnTheDataFolderLoadsWhatTheEditorMenuSavedAndOpensLogin()
    {
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "物品").gameObject));
        var itemEditor = BootedGame.Panel<PanelEditorItem>();
        var row = itemEditor.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "ItemNameText" && t.text.Contains("hanjing")).transform.parent;
        Assert.True(Engine.Click(row.GetComponentsInChildren<Toggle>(true).First().gameObject));
        var price = itemEditor.GetComponentsInChildren<InputField>(true).First(f => f.name == "PriceInputField");
        price.text = "654";
        price.onEndEdit.Invoke("654");
        UIManager.Instance.Close(itemEditor);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "SaveBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "BackBtn").gameObject));

        var (quit, errors, login, seen) = SecondStart.On(Engine.DataFolder);
        Assert.True(quit);
        Assert.Empty(errors);
        Assert.True(login);
        Assert.Equal(654, seen.hanjingPrice);
        Assert.Equal(TriggerModel.Instance.GetAllTriggers().Where(t => t.Value.ModID == 0).Select(t => "default/" + t.Key).OrderBy(id => id), seen.triggersListed?.OrderBy(id => id));
    }

    /// <summary>
    /// What an editor saves of a type's game data (GlobalManager.SaveGameData) is there at the next start: the
    /// character property editor's MP maximum, a region added in the common region editor and a recipe's work in
    /// the recipe editor, seen by a second start on the data folder. Then all go back as they were.
    /// </summary>
    [Fact]
    public void ACharacterPropertyAndARegionSavedInTheirEditorsAreThereAtASecondStart()
    {
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "角色属性").gameObject));
        var properties = BootedGame.Panel<PanelEditorChrProperty>();
        Transform Row(string name) => properties.GetComponentsInChildren<Text>().First(t => t.name == "Name" && t.text == name).transform.parent;
        Assert.True(Engine.Click(Row("MP").gameObject));
        string oldMax = Row("最大值").Find("Value").GetComponent<Text>().text;
        void SetMax(string value)
        {
            Assert.True(Engine.Click(Row("最大值").gameObject));
            Engine.TapKey(KeyCode.Return);
            Engine.RunFrames(2);
            var integer = BootedGame.Panel<PanelEditorInteger>();
            integer.ValueInput.text = value;
            integer.ValueInput.onEndEdit.Invoke(value);
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(integer, "ConfirmBtn").gameObject));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(properties, "SaveBtn").gameObject));
        }
        SetMax("888");

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "公共区域").gameObject));
        var regions = BootedGame.Panel<PanelEditorCommonRegion>();
        var shipped = CommonRegionModel.Instance.GetAllCommonRegionInfoMap().Keys.ToArray();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(regions, "AddRegionBtn").gameObject));
        string id = CommonRegionModel.Instance.GetAllCommonRegionInfoMap().Keys.Except(shipped).Single();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(regions, "SaveBtn").gameObject));

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "配方").gameObject));
        var recipes = BootedGame.Panel<PanelEditorRecipe>();
        EditorScreenTests.PickInCatalog(recipes.CatalogTree, "r_rice_dish");
        var work = recipes.GetComponentsInChildren<InputField>().First(f => f.name == "WorkAmountInputField");
        string oldWork = work.text;
        void SetWork(string value)
        {
            work.text = value;
            work.onEndEdit.Invoke(value);
            Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(recipes, "全部保存").gameObject));
        }
        SetWork("90");
        Engine.RunFrames(1); // the saves are written at the frame's end

        var (quit, errors, login, seen) = SecondStart.On(Engine.DataFolder);
        Assert.True(quit && login);
        Assert.Empty(errors);
        Assert.Equal(888, seen.mpMax);
        Assert.Contains(id, seen.regionIDs);
        Assert.Equal(90, seen.riceDishWork);

        SetWork(oldWork);
        UIManager.Instance.Close(recipes);

        Assert.True(Engine.Click(regions.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "IDText" && t.text == id).transform.parent.Find("RemoveBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(regions, "SaveBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(regions, "CloseBtn").gameObject));
        SetMax(oldMax);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(properties, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Empty(ModEditorSetup.JobErrors());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "BackBtn").gameObject));
    }

    /// <summary>
    /// The common region editor's Set ID renames the region picked, in the list, its fields and the shop that
    /// sells it; a taken ID is refused.
    /// </summary>
    [Fact]
    public void TheCommonRegionEditorRenamesARegionAndRefusesATakenID()
    {
        var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor());
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(main, "公共区域").gameObject));
        var editor = BootedGame.Panel<PanelEditorCommonRegion>();
        var shipped = CommonRegionModel.Instance.GetAllCommonRegionInfoMap().Keys.ToArray();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "AddRegionBtn").gameObject));
        string id = CommonRegionModel.Instance.GetAllCommonRegionInfoMap().Keys.Except(shipped).Single();
        Transform Row(string name, string text) => editor.GetComponentsInChildren<TMPro.TMP_Text>().FirstOrDefault(t => t.name == name && t.text == text)?.transform.parent;
        Assert.True(Engine.Click(Row("MapIDText", "xuanyuandao").gameObject)); // the shop of 轩辕岛 sells it
        Assert.True(Engine.Click(Row("IDText", id).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "AddToCurShopBtn").gameObject));
        var idField = editor.GetComponentsInChildren<InputField>().First(f => f.name == "IDInputField");

        foreach (var (newID, shown) in new[] { ("shop1", id), ("r_renamed", "r_renamed") })
        {
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "SetIDBtn").gameObject));
            JobGapsBTests.EnterString(newID);
            Assert.Equal(shown, idField.text);
            Assert.NotNull(Row("IDText", shown));
        }
        Assert.Null(Row("IDText", id));
        Assert.Equal("shop1", CommonRegionModel.Instance.GetRegionInfo("shop1").ID);
        Assert.Contains("r_renamed", CommonRegionModel.Instance.GetShopRegionList("xuanyuandao"));
        Assert.DoesNotContain(id, CommonRegionModel.Instance.GetShopRegionList("xuanyuandao"));

        Assert.True(Engine.Click(Row("IDText", "r_renamed").Find("RemoveBtn").gameObject));
        Assert.Equal(shipped, CommonRegionModel.Instance.GetAllCommonRegionInfoMap().Keys);
        Assert.Empty(ModEditorSetup.JobErrors());
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "CloseBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "BackBtn").gameObject));
    }

    /// <summary>The formula list keeps a sort ID typed for the mod's formula, and its Save writes it.</summary>
    [Fact]
    public void TheFormulaListKeepsASortIDAndSavesIt()
    {
        var editor = EditorPickerTests.OpenEditor<PanelEditorFormularList>("公式");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "添加").gameObject));
        JobGapsBTests.EnterString("sorted");
        var formula = FormularModel.Instance.GetFormula(Custom.Util.CheckInfoID("sorted", ModEditorSetup.TestModID));
        var row = editor.CatalogTree.GetComponentsInChildren<TreeViewComponentBase<ITreeViewCustomItem>>(true).First(c => c.Node?.Item is TreeViewCustomItem item && item.StringID == formula.ID);
        Assert.True(Engine.Click(row.gameObject));
        var sortID = editor.GetComponentsInChildren<InputField>(true).First(f => f.name == "SortIDInput");
        sortID.text = "7";
        sortID.onEndEdit.Invoke("7");
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存当前").gameObject));
        var saved = Singleton<DataManager>.Instance.Load<Formular>("Formulars/" + formula.ID + "/" + formula.ID, DataType.ModProject, null, ModEditorSetup.TestModID);
        Assert.Equal("7", saved.SortID);

        // with its catalog selected instead, Copy puts the copy in that catalog and saves it
        TreeViewComponentBase<ITreeViewCustomItem> Row(Func<ITreeViewCustomItem, bool> match) =>
            editor.CatalogTree.GetComponentsInChildren<TreeViewComponentBase<ITreeViewCustomItem>>(true).First(c => c.Node?.Item is { } item && match(item));
        Assert.True(Engine.Click(Row(item => item is TreeViewCustomCatalog c && c.IsMod && c.Name == formula.Catalog).gameObject));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "复制").gameObject));
        JobGapsBTests.EnterString("sorted_copy");
        string copyID = Custom.Util.CheckInfoID("sorted_copy", ModEditorSetup.TestModID);
        Assert.Equal(formula.Catalog, Singleton<DataManager>.Instance.Load<Formular>("Formulars/" + copyID + "/" + copyID, DataType.ModProject, null, ModEditorSetup.TestModID)?.Catalog);
        Assert.True(Engine.Click(Row(item => item is TreeViewCustomItem f && f.StringID == copyID).gameObject));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        Assert.Null(FormularModel.Instance.GetFormula(copyID));

        Assert.True(Engine.Click(Row(item => item is TreeViewCustomItem f && f.StringID == formula.ID).gameObject));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "删除").gameObject));
        ModEditorSetup.AnswerPrompt("YesBtn");
        Assert.Null(FormularModel.Instance.GetFormula(formula.ID));
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }

    /// <summary>
    /// A second start as a new process makes it: the program, the game and the engine stand-in loaded afresh
    /// (their static state new) in a load context of their own, the test framework shared.
    /// </summary>
    internal sealed class SecondStart : AssemblyLoadContext
    {
        SecondStart() : base("second start", true) { }

        /// <summary>Plays a static method of the tests in a world of its own: a new data folder that the shipped game
        /// data is installed into, booted as the shared world was; the shared world keeps its state and its draws.</summary>
        public static void Play(Type type, string method)
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId + "-" + method);
            var context = SynchronizationContext.Current;
            var start = new SecondStart();
            try
            {
                var tests = start.LoadFromAssemblyPath(typeof(EditorSaveTests).Assembly.Location);
                tests.GetType(typeof(SecondStart).FullName).GetMethod(nameof(Fresh), BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { folder, type.FullName, method }, null);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                start.Unload();
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        static void Fresh(string folder, string type, string method)
        {
            Assert.True(new BootedGame(folder).DataLoaded);
            typeof(SecondStart).Assembly.GetType(type).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            bool framework = name.Name.StartsWith("xunit") || name.Name.StartsWith("Microsoft.") || name.Name.StartsWith("Newtonsoft") || name.Name == "testhost";
            return File.Exists(path) && !framework ? LoadFromAssemblyPath(path) : null;
        }

        /// <summary>Starts on a copy of the data folder (the shared world keeps its own) and tells what the game loaded.</summary>
        public static (bool quit, string[] errors, bool login, (int hanjingPrice, int mpMax, string[] regionIDs, int riceDishWork, string[] triggersListed) seen) On(string dataFolder)
        {
            string copy = dataFolder + "-second";
            if (Directory.Exists(copy)) Directory.Delete(copy, true);
            foreach (string file in Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(dataFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var context = SynchronizationContext.Current;
            var start = new SecondStart();
            try
            {
                var tests = start.LoadFromAssemblyPath(typeof(EditorSaveTests).Assembly.Location);
                var run = tests.GetType(typeof(SecondStart).FullName).GetMethod(nameof(Run), BindingFlags.Static | BindingFlags.NonPublic);
                return ((bool, string[], bool, (int, int, string[], int, string[])))run.Invoke(null, new object[] { copy });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                start.Unload();
                Directory.Delete(copy, true);
            }
        }

        /// <summary>Runs in the fresh load context: the start program, then the start behind its sign-in check.</summary>
        static (bool, string[], bool, (int, int, string[], int, string[])) Run(string dataFolder)
        {
            Program.Boot(dataFolder, Path.Combine(AppContext.BaseDirectory, "data"));
            bool quit = Engine.RunUntilQuit(60);
            bool loaded = BootedGame.StartBehindTheCheck(dataFolder);
            var errors = BootedGame.Errors(Engine.GetLog());
            ItemModel.Instance.TryGetItemInfo("hanjing", out var hanjing);
            var mp = CharacterModel.Instance.mGameData.ChrPropertyInfoMap.Values.First(p => p.property == CharacterPropertyType.MP);
            var regionIDs = CommonRegionModel.Instance.GetAllCommonRegionInfoMap().Keys.ToArray();
            int riceDishWork = RecipeModel.Instance.GetRecipeInfoByID("r_rice_dish").WorkToMake;
            bool login = BootedGame.Panel<PanelLogin>() != null;
            var main = ModEditorSetup.OpenEditorMenu(ModEditorSetup.OpenModEditor()); // its trigger editor lists the triggers under their catalogs
            Engine.Click(ModEditorSetup.ButtonWithText(main, "触发器").gameObject);
            var listed = BootedGame.Panel<PanelTriggerEditor>()?.CatalogTree.GetComponentsInChildren<TreeViewComponentBase<ITreeViewTriggerItem>>(true).Where(c => c.Node?.Item is TreeViewTriggerCatalog)
                .SelectMany(c => c.Node.Nodes.Select(n => c.TextAdapter.text + "/" + ((TreeViewTriggerItem)n.Item).ID)).ToArray(); // each under its folder row's name
            return (quit && loaded, errors, login, (hanjing?.GetProperty(ItemProperty.Value) ?? -1, mp.maxValue, regionIDs, riceDishWork, listed));
        }
    }
}

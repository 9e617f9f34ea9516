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
        TreeViewComponentBase<ITreeViewCustomItem> Row(System.Func<TreeNode<ITreeViewCustomItem>, bool> match) =>
            questEditor.CatalogTree.GetComponentsInChildren<TreeViewComponentBase<ITreeViewCustomItem>>(true).First(c => c.Node != null && match(c.Node));
        bool IsVisit(TreeNode<ITreeViewCustomItem> n) => n.Item is TreeViewCustomItem item && item.StringID == "q_visit";
        Row(n => n.Nodes != null && n.Nodes.Any(IsVisit)).ToggleNode(); // its catalog opens
        Assert.True(Engine.Click(Row(IsVisit).gameObject));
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
    /// the saved data without an error and opens Login.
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

        string copy = Engine.DataFolder + "-second";
        if (Directory.Exists(copy)) Directory.Delete(copy, true);
        foreach (string file in Directory.GetFiles(Engine.DataFolder, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(copy, Path.GetRelativePath(Engine.DataFolder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        var (quit, errors, login, hanjingPrice) = SecondStart.On(copy);
        Assert.True(quit);
        Assert.Empty(errors);
        Assert.True(login);
        Assert.Equal(654, hanjingPrice);
        Directory.Delete(copy, true);
    }

    /// <summary>
    /// A second start as a new process makes it: the program, the game and the engine stand-in loaded afresh
    /// (their static state new) in a load context of their own, the test framework shared.
    /// </summary>
    sealed class SecondStart : AssemblyLoadContext
    {
        SecondStart() : base("second start", true) { }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            bool framework = name.Name.StartsWith("xunit") || name.Name.StartsWith("Microsoft.") || name.Name.StartsWith("Newtonsoft") || name.Name == "testhost";
            return File.Exists(path) && !framework ? LoadFromAssemblyPath(path) : null;
        }

        public static (bool quit, string[] errors, bool login, int hanjingPrice) On(string dataFolder)
        {
            var context = SynchronizationContext.Current;
            var start = new SecondStart();
            try
            {
                var tests = start.LoadFromAssemblyPath(typeof(EditorSaveTests).Assembly.Location);
                var run = tests.GetType(typeof(SecondStart).FullName).GetMethod(nameof(Run), BindingFlags.Static | BindingFlags.NonPublic);
                return ((bool, string[], bool, int))run.Invoke(null, new object[] { dataFolder });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                start.Unload();
            }
        }

        /// <summary>Runs in the fresh load context: the start program, then the start behind its sign-in check.</summary>
        static (bool, string[], bool, int) Run(string dataFolder)
        {
            Program.Boot(dataFolder, Path.Combine(AppContext.BaseDirectory, "data"));
            bool quit = Engine.RunUntilQuit(60);
            bool loaded = BootedGame.StartBehindTheCheck(dataFolder);
            var errors = BootedGame.Errors(Engine.GetLog());
            ItemModel.Instance.TryGetItemInfo("hanjing", out var hanjing);
            return (quit && loaded, errors, BootedGame.Panel<PanelLogin>() != null, hanjing?.GetProperty(ItemProperty.Value) ?? -1);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>The editors whose trees, pickers and menu entries issue 24 joins up.</summary>
[Collection("Game")]
public class EditorPickerTests
{
    readonly ITestOutputHelper output;
    public EditorPickerTests(BootedGame game, ITestOutputHelper output) { this.output = output; }
    void Dump() { foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace); }

    static T OpenEditor<T>(string button) where T : PanelBase
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, button).gameObject));
        Engine.RunFrames(2);
        var editor = BootedGame.Panel<T>();
        Assert.NotNull(editor);
        return editor;
    }

    static void EnterString(string text)
    {
        var editor = BootedGame.Panel<PanelEditorString>();
        Assert.NotNull(editor);
        editor.mInputField.text = text;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(editor, "OKBtn").gameObject));
        Engine.RunFrames(2);
    }

    static TreeViewNode Row(TreeView tree, object content) =>
        tree.GetComponentsInChildren<TreeViewNode>().Single(n => n.Data?.mContent == content);

    // The catalog tree selects the row clicked and only that one: a catalog, its new entry, the catalog again.
    static void ClickRows(TreeView tree, object catalog, object entry)
    {
        foreach (var content in new[] { catalog, entry, catalog, entry })
        {
            Assert.True(Engine.Click(Row(tree, content).mContentToggle.gameObject));
            Assert.Same(content, tree.GetSelectedNode().Data.mContent);
            Assert.Equal(new[] { content }, tree.GetComponentsInChildren<TreeViewNode>().Where(n => n.mContentToggle.isOn).Select(n => n.Data.mContent));
        }
    }

    [Fact]
    public void TheKnowledgeEditorAddsAKnowledgeToTheCatalogPickedInItsTreeAndSavesIt()
    {
        var editor = OpenEditor<PanelEditorKnowledge>("知识");
        var catalog = editor.CatalogTree.GetSelectedNode().Data.mContent;
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "新建").gameObject));
        EnterString("lore");
        var info = KnowledgeModel.Instance.GetKnowledgeInfoByID(Custom.Util.CheckInfoID("lore", ModEditorSetup.TestModID));
        Assert.Equal(ModEditorSetup.TestModID, info.ModID);
        ClickRows(editor.CatalogTree, catalog, info);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存当前").gameObject));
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
        EnterString("venom");
        var effect = PoisonModel.Instance.GetPoisonEffect(Custom.Util.CheckInfoID("venom", ModEditorSetup.TestModID));
        Assert.Equal(ModEditorSetup.TestModID, effect.ModID);
        ClickRows(editor.CatalogTree, catalog, effect);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(editor, "保存").gameObject));
        var saved = Singleton<DataManager>.Instance.Load<Dictionary<string, PoisonEffect>>("Poison/PoisonEffect", DataType.ModProject, null, ModEditorSetup.TestModID);
        Assert.Equal(new[] { effect.ID }, saved.Keys);
        Dump();
        Assert.Empty(ModEditorSetup.JobErrors());
        UIManager.Instance.Close(editor);
        ModEditorSetup.ToLogin();
    }
}

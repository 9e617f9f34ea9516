using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Game")]
public class AnimEditorTests
{
    public AnimEditorTests(BootedGame game) { }

    /// <summary>A 1x1 PNG picture, as a user would pick in the file dialog.</summary>
    const string DotPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

    [Fact]
    public void TheAnimEditorMakesAnAnimWithAnImportedPictureAndSavesItIntoTheMod()
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        var mod = ModManager.CurInEditMod;
        Engine.ClearLog();
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(modEditor, "动画").gameObject));
        var animEditor = BootedGame.Panel<PanelEditableAnimEditor>();
        Assert.NotNull(animEditor);
        Engine.RunFrames(2);
        // Its time line is marked in seconds every 10 frames: the seventh mark stands at frame 60.
        Assert.Equal("1.00", animEditor.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.transform.parent.name == "LineTextList").ElementAt(6).text);

        // A new anim with one frame.
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(animEditor, "创建动画").gameObject));
        var idEditor = BootedGame.Panel<PanelEditorString>();
        idEditor.mInputField.text = "wave";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(idEditor, "OKBtn").gameObject));
        Assert.True(Engine.Click(Child(animEditor, "EditFrameBtn")));
        Engine.RunFrames(1);
        // The tool panel offers the parts a frame moves (the picture and its five slots) and the three handles:
        // 旋转 picked shows the rotate handle in place of the move handle.
        var parts = animEditor.PartDrop;
        Assert.Equal(6, parts.options.Count);
        var tools = animEditor.ToolDrop;
        Assert.True(Child(animEditor, "TransHandle").activeSelf);
        tools.value = tools.options.FindIndex(o => o.text == "旋转");
        Assert.True(Child(animEditor, "RotHandle").activeSelf);
        Assert.False(Child(animEditor, "TransHandle").activeSelf);
        tools.value = 0;

        // The frame's picture: the image picker's Import opens the Windows file dialog, which this
        // machine lacks (Comdlg32.dll: DllNotFoundException). The test begins where the dialog
        // hands back the chosen file: the picker copies it into the mod and loads it.
        Assert.True(Engine.Click(Child(Child(animEditor, "SpriteValue").transform, "ValueField")));
        var picker = BootedGame.Panel<PanelImagePicker>();
        Assert.NotNull(picker);
        string png = Path.Combine(Path.GetTempPath(), "dot-" + Environment.ProcessId + ".png");
        File.WriteAllBytes(png, Convert.FromBase64String(DotPng));
        var files = ModManager.ImportAssetsIntoCurEditMod(new List<string> { png }, EditableAssetType.Sprite);
        EditableAssetsManager.LoadModFiles(mod, files, EditableAssetType.Sprite, false, null);
        Assert.True(File.Exists(Path.Combine(mod.EditorFolder, "Pic", Path.GetFileName(png))));

        picker.FilterInput.text = "dot-";
        var cell = picker.GetComponentsInChildren<ItemList>(true).First(l => l.Count > 0).GetItem(0);
        Assert.True(Engine.Click(cell.gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(picker, "OKBtn").gameObject));

        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(animEditor, "保存当前").gameObject));
        string saved = File.ReadAllText(Path.Combine(mod.EditorFolder, "Anim", "wave.canim"));
        Assert.Contains(Path.GetFileNameWithoutExtension(png), saved);
        Assert.Contains("wave", mod.FileList.SimpleNameAnimDict.Keys);
        Assert.Empty(ModEditorSetup.JobErrors());

        // Frame 0 gets the event "hit", is copied and pasted at frame 10, whose event becomes "kick":
        // frame 0 keeps "hit", and the pasted frame is in the anim.
        var wave = EditableAssetsManager.EditLongNameAnims.Values.Single(a => a.Name == "wave");
        var eventInput = Child(Child(animEditor, "EventField").transform, "ValueField").GetComponent<TMPro.TMP_InputField>();
        void SetEvent(string name) { eventInput.text = name; eventInput.onEndEdit.Invoke(name); }
        SetEvent("hit");
        Assert.True(Engine.Click(Child(animEditor, "CopyFrameBtn")));
        AtFrame(animEditor, animEditor.FrameBar.transform.gameObject, 10);
        Assert.True(Engine.Click(Child(animEditor, "PasteFrameBtn")));
        Assert.Contains(wave.SpriteCurve.FrameList, k => k.FrameIndex == 10);
        SetEvent("kick");
        AtFrame(animEditor, animEditor.FrameBar.transform.gameObject, 0);
        Assert.Equal("hit", eventInput.text);
        // Frame 10, picked and right-dragged onto frame 0, merges into it: frame 0 now has "kick" and
        // is the one edited next; frame 10 is gone.
        AtFrame(animEditor, animEditor.FrameBar.transform.gameObject, 10);
        var item10 = animEditor.FrameBar.transform.GetComponentsInChildren<RectTransform>().First(r => r.parent == animEditor.FrameBar.transform && r.anchoredPosition.x > 0);
        AtFrame(animEditor, item10.gameObject, 0, rightDrag: true);
        Assert.Equal(new[] { (0, "kick") }, wave.EventCurve.FrameList.Select(k => (k.FrameIndex, k.Value)));
        Assert.Equal(new[] { 0 }, wave.SpriteCurve.FrameList.Select(k => k.FrameIndex));
        SetEvent("jab");
        Assert.Equal(new[] { (0, "jab") }, wave.EventCurve.FrameList.Select(k => (k.FrameIndex, k.Value)));
        // Frame 0, picked on the time line, loads the inspector; the picture's X position focused and
        // left with Enter, nothing typed, sets no position key.
        AtFrame(animEditor, animEditor.FrameBar.transform.gameObject, 0);
        var posX = Child(Child(Child(animEditor, "SpriteTransField").transform, "Position").transform, "ValueX").GetComponent<UnityEngine.UI.InputField>();
        Assert.True(Engine.Click(posX.gameObject));
        Assert.True(posX.isFocused);
        Engine.TapKey(KeyCode.Return);
        Engine.RunFrames(2);
        Assert.False(posX.isFocused);
        Assert.Empty(wave.SpriteTrans.PositionCurve.FrameList);

        // 转换 with the anim list shown turns the only anim into an FX: nothing stays selected, so
        // 保存当前 doesn't write the removed anim back. The same back with the FX list shown.
        string animFile = Path.Combine(mod.EditorFolder, "Anim", "wave.canim");
        string fxFile = Path.Combine(mod.EditorFolder, "FX", "wave.cfx");
        Assert.Equal(new[] { "wave" }, EditableAssetsManager.EditLongNameAnims.Values.Select(a => a.Name));
        Assert.Empty(EditableAssetsManager.EditLongNameFX);
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(animEditor, "转换").gameObject));
        Assert.True(File.Exists(fxFile));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(animEditor, "保存当前").gameObject));
        Assert.False(File.Exists(animFile));
        animEditor.DataSwitcher.value = 1;
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(animEditor, "转换").gameObject));
        Assert.True(File.Exists(animFile));
        Assert.True(Engine.Click(ModEditorSetup.ButtonWithText(animEditor, "保存当前").gameObject));
        Assert.False(File.Exists(fxFile));

        // Closing it (answer No to saving again) brings the mod editor back.
        animEditor.OnCancel();
        ModEditorSetup.AnswerPrompt("NoBtn");
        Assert.Null(BootedGame.Panel<PanelEditableAnimEditor>());
        Assert.NotNull(BootedGame.Panel<PanelModEditor>());
        ModEditorSetup.ToLogin();
    }

    /// <summary>A left click on the frame bar at the frame index, or a right drag of target to it.</summary>
    static void AtFrame(PanelEditableAnimEditor editor, GameObject target, int index, bool rightDrag = false)
    {
        Rect bar = PanelUtil.GetWorldRect(editor.FrameBar.rectTransform);
        var e = new PointerEventData(EventSystem.current)
        {
            button = rightDrag ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left,
            position = new Vector2(bar.xMin + index * bar.width / 121f, bar.center.y),
        };
        if (rightDrag) ExecuteEvents.Execute<IDragHandler>(target, e, (h, d) => h.OnDrag((PointerEventData)d));
        else ExecuteEvents.Execute(target, e, ExecuteEvents.pointerClickHandler);
    }

    static GameObject Child(Component panel, string name) =>
        panel.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name)?.gameObject;
}

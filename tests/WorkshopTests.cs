using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorkshopTests
{
    public WorkshopTests(BootedGame game) { }

    /// <summary>The mod editor's upload: the change log goes in, the workshop refuses (not signed in), the busy screen closes on the refusal prompt.</summary>
    [Fact]
    public void TheModEditorsUploadEndsInTheWorkshopsRefusal()
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modEditor, "UploadBtn").gameObject));
        var changeLog = BootedGame.Panel<PanelEditorString>();
        changeLog.mInputField.text = "更新";
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(changeLog, "OKBtn").gameObject));
        Engine.RunFrames(2);

        Assert.Null(BootedGame.Panel<PanelBusy>());
        var prompt = BootedGame.Panel<PanelPrompt>();
        Assert.Contains("上传失败 1 : NotLoggedOn", prompt.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "Content").text);
        BuildingTests.AnswerYes();
        Assert.Empty(ModEditorSetup.JobErrors());
        ModEditorSetup.ToLogin();
    }
}

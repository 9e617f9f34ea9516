using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SettingsTests
{
    readonly BootedGame game;
    public SettingsTests(BootedGame game) { this.game = game; }

    [Fact]
    public void AChangedHotKeyAndSettingAreSavedAndLoadedBack()
    {
        GlobalUserSetting setting = GlobalUserSettingManager.Setting;
        Assert.Equal(KeyCode.M, GlobalUserSettingManager.GetHotKeyCode(HotkeyType.MiniMap));
        setting.HotkeyMap[HotkeyType.MiniMap.ToString()] = KeyCode.N;
        float volume = setting.MusicVolume;
        setting.MusicVolume = 0.25f;
        GlobalUserSettingManager.Save();
        setting.HotkeyMap[HotkeyType.MiniMap.ToString()] = KeyCode.M;
        setting.MusicVolume = volume;

        string path = FileUtil.UserDataDir + GlobalUserSettingManager.DataPath;
        Assert.True(File.Exists(path));
        Assert.StartsWith(Path.GetFullPath(Engine.DataFolder), Path.GetFullPath(path));
        var loaded = JsonMapper.ToObject<GlobalUserSetting>(path, false);
        Assert.Equal(KeyCode.N, loaded.HotkeyMap[HotkeyType.MiniMap.ToString()]);
        Assert.Equal(0.25f, loaded.MusicVolume);
        GlobalUserSettingManager.Save();
    }

    /// <summary>
    /// The cancel and confirm keys answer the top dialog: Escape closes the help screen; on the map it opens the option screen, under which F3
    /// keeps the game paused; the save screen's delete question is cancelled by Escape and confirmed by the confirm key
    /// (Space by default); Escape then closes the option screen.
    /// </summary>
    [Fact]
    public void EscapeAndTheConfirmKeyAnswerTheTopDialog()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        void Tap(KeyCode key)
        {
            Engine.TapKey(key);
            Engine.RunFrames(30); // a dialog takes keys once it has faded in
        }
        if (TimeModel.Instance.PlayerTimeScale > 0)
            Tap(KeyCode.Space); // the player pauses first: no world event's dialog comes on top
        // Escape closes the help screen (its button opens it), and only that screen.
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "HelpBtn").gameObject));
        Engine.RunFrames(30);
        Tap(KeyCode.Escape);
        Assert.Equal((false, false), (BootedGame.Panel<PanelHelp>() != null, BootedGame.Panel<PanelOption>() != null));
        Tap(KeyCode.Escape);
        var option = BootedGame.Panel<PanelOption>();
        Assert.NotNull(option);
        Tap(KeyCode.F3);
        Assert.Equal(0, TimeModel.Instance.PlayerTimeScale);

        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(option, "SaveBtn").gameObject));
        var save = BootedGame.Panel<PanelSaveArchive>();
        var archive = ArchiveModel.Instance.CurArchiveData;
        var slot = save.SlotItemList.GetItem(9);
        Assert.False(NewGameSetup.ButtonNamed(slot, "EditBtn").gameObject.activeInHierarchy); // an empty slot shows no edit button
        Assert.True(Engine.Click(slot.gameObject)); // the empty last slot saves at once
        Assert.True(Engine.RunUntil(() => archive.GetSlotData(false, 9) != null && BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        // Its name screen takes two Escapes (the first cancels the typing only); the overwrite question then closes on one.
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(slot, "EditBtn").gameObject));
        Engine.RunFrames(30);
        int escapes = 0;
        for (; escapes < 3 && BootedGame.Panel<PanelEditString>() != null; escapes++) Tap(KeyCode.Escape);
        Assert.True(Engine.Click(slot.gameObject));
        Engine.RunFrames(30);
        Tap(KeyCode.Escape);
        Assert.Equal((2, false), (escapes, BootedGame.Panel<PanelPrompt>() != null));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(slot, "DeleteBtn").gameObject));
        Engine.RunFrames(30);
        Tap(KeyCode.Escape);
        Assert.Null(BootedGame.Panel<PanelPrompt>());
        Assert.NotNull(archive.GetSlotData(false, 9));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(slot, "DeleteBtn").gameObject));
        Engine.RunFrames(30);
        Tap(KeyCode.Space);
        Assert.Null(BootedGame.Panel<PanelPrompt>());
        Assert.Null(archive.GetSlotData(false, 9));

        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(save, "CloseBtn").gameObject));
        Tap(KeyCode.Escape);
        Assert.Null(BootedGame.Panel<PanelOption>());
        Assert.NotNull(BootedGame.Panel<PanelMain>());
        Tap(KeyCode.Space);
    }
}

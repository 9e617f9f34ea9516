/*
 * Drives the booted game through its save and load paths and checks both the in-memory
 * ArchiveModel and the files on disk. The paths covered are a manual save of slot 0 from the
 * options screen, F5 quick save with F6 quick load, the timed auto save, the cap on auto slots,
 * and reloading after a return to the title screen. The tests share one game in the "Game"
 * collection, so each starts with NewGameSetup.EnsureSchoolConfirmed and works on whatever archive
 * earlier tests left. SaveSlot0, LoadSlot0FromTheArchiveScreen and AnswerYesUntil are shared
 * helpers. Each load clears the archive's last-load time first, so a later GetLastLoadTime(id) > 0
 * shows that this load finished.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ArchiveLoadTests
{
    public ArchiveLoadTests(BootedGame game) { }

    [Fact]
    public void AManualSaveLoadsBackThroughTheArchiveScreen()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        SaveAndLoadThroughTheScreens();
    }

    [Fact]
    public void QuickSaveAndQuickLoadGoThroughTheHotKeys()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var archive = ArchiveModel.Instance;
        // autoSlots is read again after each save, so it must stay the live list. Comparing its
        // last element, not its count, still detects a new save once the count has stopped growing
        // at the cap.
        var autoSlots = archive.CurArchiveData.GetAutoSlots();
        var last = autoSlots.LastOrDefault();
        BuildingTests.RunTime(() => false, 3); // some game time passes
        double savedNow = TimeModel.Instance.mUserData.mGameNow;

        Engine.ClearLog();
        Engine.TapKey(KeyCode.F5);
        // Both conditions are needed: the new slot shows that the save was written, and the closed
        // PanelAutoSave shows that the save has finished.
        Assert.True(Engine.RunUntil(() => autoSlots.LastOrDefault() != last && BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        var quick = autoSlots.Last();
        // The slot's GameTime must equal the current short date, so the save stamps the date at
        // the moment it runs.
        Assert.Equal(TimeModel.Instance.GetShortChineseDate(), quick.GameTime);

        // Game time has to move past savedNow before loading; otherwise the later equality would
        // pass even if the load restored nothing.
        Assert.True(BuildingTests.RunTime(() => TimeModel.Instance.mUserData.mGameNow != savedNow, 10));
        string id = archive.CurArchiveData.ID;
        GlobalUserSettingManager.Setting.LastLoadTimeMap?.Remove(id);
        Engine.TapKey(KeyCode.F6);
        // F6 may raise a confirmation prompt, so prompts are answered Yes until the cleared
        // last-load time is set again.
        Assert.True(AnswerYesUntil(() => GlobalUserSettingManager.Setting.GetLastLoadTime(id) > 0));
        Engine.RunFrames(5);

        // Same, not Equal: the slot that was loaded must be the very object the quick save
        // appended.
        Assert.Same(quick, archive.CurSlotData);
        Assert.Equal(savedNow, TimeModel.Instance.mUserData.mGameNow);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void AutoSaveComesWhenTheSettingsIntervalHasPassed()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        if (TimeModel.Instance.TimeStop != 0) SaveAndLoadThroughTheScreens(); // the auto save waits while time is stopped; a loaded game starts it
        var autoSlots = ArchiveModel.Instance.CurArchiveData.GetAutoSlots();
        var last = autoSlots.LastOrDefault();
        Assert.True(GlobalUserSettingManager.Setting.AutoSave);
        // ArchiveInterval is read as minutes of real time between auto saves.
        int minutes = GlobalUserSettingManager.Setting.ArchiveInterval;

        Engine.ClearLog();
        float frame = Engine.FrameDeltaTime;
        // At 30 seconds a frame, two frames make one minute, so minutes * 2 frames reach the
        // interval and 10 more give margin. For example, an interval of 5 minutes allows 5 * 2 +
        // 10 = 20 frames.
        Engine.FrameDeltaTime = 30; // half a minute of real time a frame
        try { Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelAutoSave>() != null, minutes * 2 + 10)); }
        finally { Engine.FrameDeltaTime = frame; }
        Assert.True(Engine.RunUntil(() => autoSlots.LastOrDefault() != last && BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        Assert.Equal(TimeModel.Instance.GetShortChineseDate(), autoSlots.Last().GameTime);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void QuickSavesKeepOnlyTheNewestFiveAutoSlots()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var data = ArchiveModel.Instance.CurArchiveData;
        var autoSlots = data.GetAutoSlots();
        // One save more than MaxAutoSlotCount forces the oldest auto slot out.
        for (int i = 0; i < ArchiveModel.MaxAutoSlotCount + 1; i++)
        {
            var last = autoSlots.LastOrDefault();
            Engine.TapKey(KeyCode.F5);
            Assert.True(Engine.RunUntil(() => autoSlots.LastOrDefault() != last && BootedGame.Panel<PanelAutoSave>() == null, 600, 2));
        }
        Assert.Equal(ArchiveModel.MaxAutoSlotCount, autoSlots.Count);
        // Each auto slot is a folder named by its Index under the archive's Auto folder. Comparing
        // the sorted names shows that the evicted slot's folder was deleted from disk as well as
        // from the list.
        var onDisk = System.IO.Directory.GetDirectories(System.IO.Path.Combine(Engine.DataFolder, ".userdataE", "User", data.ID, "Auto"));
        Assert.Equal(autoSlots.Select(a => a.Index.ToString()).OrderBy(n => n), onDisk.Select(System.IO.Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void AfterARestartTheMainMenuLoadsTheSaveFromDisk()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var archive = ArchiveModel.Instance;
        string id = archive.CurArchiveData.ID;
        var (savedNow, _) = SaveSlot0();

        // back to the main menu from the option screen, then the archives are read from disk as at start
        NewGameSetup.ToTitle();
        ((IModel)archive).InitModel(new UnityLogService());
        Assert.NotNull(archive.GetArchive(id)?.GetSlotData(false, 0));

        var login = BootedGame.Panel<PanelLogin>();
        // the title's update log names the game's version
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(login, "UpdateLogBtn").gameObject));
        var log = BootedGame.Panel<PanelAnnouncement>();
        Assert.Equal("V" + GlobalConfigManager.VersionConfig, log.VersionList.GetItem(0).GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(log, "CloseBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(login, "LoadBtn").gameObject));
        LoadSlot0FromTheArchiveScreen(id);
        Assert.Equal(savedNow, TimeModel.Instance.mUserData.mGameNow);
        // PanelLogin being gone shows that the load left the title screen.
        Assert.Null(BootedGame.Panel<PanelLogin>());
    }

    /// <summary>Saves slot 0 from PanelSaveArchive, lets time run on, and loads slot 0 back from PanelArchive's LoadBtn.</summary>
    static void SaveAndLoadThroughTheScreens()
    {
        string id = ArchiveModel.Instance.CurArchiveData.ID;
        var (savedNow, savedQuarters) = SaveSlot0();
        Assert.True(BuildingTests.RunTime(() => TimeModel.Instance.mUserData.mGameNow != savedNow, 10));

        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "OptionBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelOption>(), "LoadBtn").gameObject));
        LoadSlot0FromTheArchiveScreen(id);
        Assert.False(GameTempValue.IsOverture);
        Assert.Equal(savedNow, TimeModel.Instance.mUserData.mGameNow);
        Assert.Equal(savedQuarters, TimeModel.Instance.mUserData.TotalQuarters);
        Assert.NotNull(CharacterModel.Instance.GetLeader());
    }

    /// <summary>
    /// After some game time, slot 0 is saved on the save screen that the main screen's options open (a filled
    /// slot is overwritten after its question): the slot holds the date, its files are on disk. Returns the saved time.
    /// </summary>
    static (double, int) SaveSlot0()
    {
        var archive = ArchiveModel.Instance;
        // The condition never holds, so RunTime runs its full length and returns false. That is
        // why its result is not asserted.
        BuildingTests.RunTime(() => false, 5);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "OptionBtn").gameObject));
        var option = BootedGame.Panel<PanelOption>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(option, "SaveBtn").gameObject));
        var save = BootedGame.Panel<PanelSaveArchive>();
        // The previous slot object is kept so that the wait can tell a freshly written slot from
        // the old one. It is null when slot 0 was empty.
        var before = archive.CurArchiveData.GetSlotData(false, 0);
        Engine.ClearLog();
        Assert.True(Engine.Click(save.SlotItemList.GetItem(0).gameObject));
        // Overwriting a filled slot raises a prompt, which AnswerYesUntil accepts. The save counts
        // as done only when a new non-null slot object is in place and PanelAutoSave has closed.
        Assert.True(AnswerYesUntil(() => archive.CurArchiveData.GetSlotData(false, 0) is var s && s != null && s != before && BootedGame.Panel<PanelAutoSave>() == null));
        var saved = (TimeModel.Instance.mUserData.mGameNow, TimeModel.Instance.mUserData.TotalQuarters);
        Assert.Equal(TimeModel.Instance.GetShortChineseDate(), archive.CurArchiveData.GetSlotData(false, 0).GameTime);
        // Files are matched by full path containing both the archive ID and "Manual", searching
        // the whole data folder.
        var files = System.IO.Directory.EnumerateFiles(Engine.DataFolder, "*", System.IO.SearchOption.AllDirectories)
            .Where(f => f.Contains(archive.CurArchiveData.ID) && f.Contains("Manual")).Select(System.IO.Path.GetFileName).ToList();
        Assert.Contains("Time.json", files); // the slot's header and each model's data
        Assert.Contains("ArchiveSlot.json", files);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(save, "CloseBtn").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(option, "BackBtn").gameObject));
        // The extra frames let the closed panels go before the caller looks up PanelMain again.
        Engine.RunFrames(2);
        return saved;
    }

    /// <summary>The open archive screen selects the current (else the last loaded) archive and its slot 0 when it shows.</summary>
    static void LoadSlot0FromTheArchiveScreen(string id)
    {
        // Clearing the last-load time makes GetLastLoadTime(id) > 0 below a sign of this load, not
        // of an earlier one.
        GlobalUserSettingManager.Setting.LastLoadTimeMap?.Remove(id);
        var panel = BootedGame.Panel<PanelArchive>();
        Assert.NotNull(panel);
        // an empty slot picked shows no details nor their buttons; slot 0 picked again shows them
        var slots = Enumerable.Range(0, panel.SlotItemList.Count).Select(panel.SlotItemList.GetItem).ToList();
        // slots.IndexOf maps each list item to its slot index. First throws if no visible slot is
        // empty, so this helper needs at least one free slot in the archive.
        Assert.True(Engine.Click(slots.First(s => s.gameObject.activeInHierarchy && ArchiveModel.Instance.GetArchive(id).GetSlotData(false, slots.IndexOf(s)) == null).gameObject));
        Assert.DoesNotContain(panel.GetComponentsInChildren<UnityEngine.UI.Button>(), b => b.name == "LoadBtn");
        Assert.True(Engine.Click(slots[0].gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "LoadBtn").gameObject));
        string tip = null; // the loading screen's tip line while it shows
        Assert.True(Engine.RunUntil(() =>
        {
            // The tip is sampled every frame and kept through ?? once PanelLoading is gone,
            // because the panel has closed by the time the load time is set.
            tip = BootedGame.Panel<PanelLoading>()?.Tips.text ?? tip;
            return GlobalUserSettingManager.Setting.GetLastLoadTime(id) > 0;
        }, 3000, 2));
        Engine.RunFrames(5);
        Assert.NotEqual("", tip);
        // The tip shown must be non-empty and one of the texts that BootTests.ShippedTips returns.
        Assert.Contains(tip, BootTests.ShippedTips());

        Assert.True(GameTempValue.SaveFileLoaded);
        Assert.Same(ArchiveModel.Instance.GetArchive(id), ArchiveModel.Instance.CurArchiveData);
        Assert.Null(BootedGame.Panel<PanelLoading>());
        Assert.NotNull(BootedGame.Panel<PanelMain>());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    /// <summary>Answers Yes to each prompt that shows (a prompt takes clicks after 0.2 s) until the condition holds.</summary>
    internal static bool AnswerYesUntil(System.Func<bool> condition) => Engine.RunUntil(() =>
    {
        var prompt = BootedGame.Panel<PanelPrompt>();
        // Click's result is ignored: a prompt that refuses an early click is tried again on the
        // next frame of RunUntil.
        if (prompt != null) Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject);
        return condition();
    }, 3000, 2);
}

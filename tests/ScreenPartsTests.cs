/*
 * Plays the booted game's screens the way a player would and checks what they read from their
 * prefab parts. It covers the settings screen's sliders, direction toggles and hot key list, the
 * speed keys, a map exit, the login music, and the character detail's equipment and martial tabs.
 * Most tests start from a confirmed school, clear the engine log and end by asserting it holds no
 * errors. Tests that change shared state, such as settings, time scale or the party's region, put
 * it back before finishing, since every test in the "Game" collection runs on the same booted
 * game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What screens read from the parts of their prefabs: slider ranges, toggle groups, the music lists.</summary>
[Collection("Game")]
public class ScreenPartsTests
{
    public ScreenPartsTests(BootedGame game) { }

    /// <summary>
    /// The music source is the first AudioSource on the AudioManager object.
    /// </summary>
    static AudioSource MusicSource => AudioManager.Instance.GetComponents<AudioSource>()[0];

    [Fact]
    public void TheSettingsSlidersAndDirectionAreSetOnTheScreenAndKeptOnDisk()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var user = GlobalUserSettingManager.Setting;
        // The original values are kept so the last steps can restore them.
        var (music, sound, interval) = (user.MusicVolume, user.SoundVolume, user.ArchiveInterval);
        Engine.ClearLog();
        var setting = JobGapsATests.OpenSetting();
        // The slider runs 0 to 100 while the setting stores 0 to 1, so a stored 0.5 shows as 50;
        // precision 3 absorbs float rounding.
        Assert.Equal(music * 100, setting.MusicSlider.value, 3); // opening it leaves the volumes as they were
        Slider intervalSlider = setting.transform.Find("SavaIntervalSlider").GetComponent<Slider>();
        setting.MusicSlider.value = 40;
        setting.SoundSlider.value = 30;
        intervalSlider.value = 25;
        var four = setting.transform.Find("root/Content/HotkeyRoot/Direction/FourToggle").GetComponent<Toggle>();
        var eight = setting.transform.Find("root/Content/HotkeyRoot/Direction/EightToggle").GetComponent<Toggle>();
        // Clicking whichever toggle is not current flips the direction: four when eight-direction
        // is on, otherwise eight.
        Assert.True(Engine.Click(user.EightDirection ? four.gameObject : eight.gameObject));
        Assert.NotEqual(four.isOn, eight.isOn);
        bool eightOn = eight.isOn;
        JobGapsATests.CloseSetting(setting);

        // what a restart reads back
        var saved = LitJson.JsonMapper.ToObject<GlobalUserSetting>(FileUtil.UserDataDir + GlobalUserSettingManager.DataPath, false);
        // Slider values 40 and 30 are stored as 0.4 and 0.3, while the save interval is stored as
        // the slider's own 25.
        Assert.Equal((0.4f, 0.3f, 25, eightOn), (saved.MusicVolume, saved.SoundVolume, saved.ArchiveInterval, saved.EightDirection));

        // opened again: the sliders show what was set, the hot key list has one row a key
        setting = JobGapsATests.OpenSetting();
        Assert.Equal((40f, 30f, 25f), (setting.MusicSlider.value, setting.SoundSlider.value, intervalSlider.value));
        Assert.Equal(0.4f, user.MusicVolume, 3);
        var keys = setting.mKeyItemlsit;
        // The list holds one item per HotkeyType value, and exactly 25 of its transforms are
        // active.
        Assert.Equal(System.Enum.GetValues(typeof(HotkeyType)).Length, keys.Count);
        Assert.Equal(25, keys.m_trans_list.Count(t => t.gameObject.activeSelf));
        setting.MusicSlider.value = music * 100;
        setting.SoundSlider.value = sound * 100;
        intervalSlider.value = interval;
        // The same flip as before undoes the direction change before the screen closes.
        Assert.True(Engine.Click(eightOn ? four.gameObject : eight.gameObject));
        JobGapsATests.CloseSetting(setting);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void SpacePausesAndResumesAndF1ResumesAtNormalSpeed()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var time = TimeModel.Instance;
        int speed = time.PlayerTimeScale;
        // Press returns PlayerTimeScale as read after the key's frames, so each assertion sees the
        // scale that key left.
        int Press(KeyCode key)
        {
            Engine.TapKey(key);
            Engine.RunFrames(2); // pressed, then let go
            return time.PlayerTimeScale;
        }
        // F2 sets scale 2 first, so the resume after Space can be told apart from F1's normal
        // speed of 1.
        Assert.Equal(2, Press(KeyCode.F2));
        Assert.Equal(0, Press(KeyCode.Space));
        Assert.Equal(2, Press(KeyCode.Space)); // back to the speed chosen last
        Assert.Equal(0, Press(KeyCode.Space));
        Assert.Equal(1, Press(KeyCode.F1));
        // Only a game that started paused gets one more Space press; any other starting speed is
        // left at 1.
        if (speed == 0)
            Press(KeyCode.Space);
    }

    [Fact]
    public void AMapExitClickedMovesTheParty()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Engine.RunFrames(30);
        var map = MapModel.Instance;
        string home = map.mUserData.RegionID;
        // Exit picks the first active region item with a real direction (not -1); given a target
        // region, that direction must lead there in the current region's exit list.
        UIRegionItem Exit(string to) => BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIRegionItem>()
            .First(i => i.Direction != -1 && (to == null || map.GetCurRegionInfo().ExitInfoList.Any(e => e.Direction == i.Direction && e.RegionID == to)));
        var exit = Exit(null);
        // The destination is the region ID of the current region's exit in the clicked item's
        // direction.
        string next = map.GetCurRegionInfo().ExitInfoList.First(e => e.Direction == exit.Direction).RegionID;
        Engine.ClearLog();
        Assert.True(Engine.Click(exit.gameObject));
        // Success needs both the new region ID and IsMoving cleared; the test fails if RunTime
        // reports this never held within 600.
        Assert.True(BuildingTests.RunTime(() => map.mUserData.RegionID == next && !map.IsMoving, 600));
        Engine.RunFrames(30);
        // Going back through the exit that leads home restores the party's starting region for
        // later tests.
        Assert.True(Engine.Click(Exit(home).gameObject));
        Assert.True(BuildingTests.RunTime(() => map.mUserData.RegionID == home && !map.IsMoving, 600));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    [Fact]
    public void TheLoginScreenPlaysTheLoginMusic()
    {
        ModEditorSetup.ToLogin();
        Assert.True(MusicSource.isPlaying);
        // The playing clip must be one of the names in the Login slot of BGMLists, indexed by that
        // enum value.
        Assert.Contains(MusicSource.clip.name, EditableAssetsManager.BGMLists[(int)BackgroundMusicType.Login]);
    }

    /// <summary>
    /// Equipping and learning want the disciple in school (its work data), which the new game's data
    /// doesn't give yet: the tabs are opened and listed, and the list of all known arts is shown.
    /// </summary>
    [Fact]
    public void TheCharacterDetailsEquipmentAndMartialTabsListTheirSlots()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        // Index 1 of the player's character list picks the row, so at least two player characters
        // are needed.
        var row = BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<UIChrItem>().First(r => r.ChrID == CharacterModel.Instance.GetPlayerChrIDList()[1]);
        Engine.ClearLog();
        Assert.True(Engine.Click(row.gameObject));
        Engine.RunFrames(3);
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        var tabs = detail.CharacterDetailUI.TabToggleItemList;

        Assert.True(Engine.Click(tabs.GetItem(4).gameObject)); // 装备: one slot a position, each with its icon
        Engine.RunFrames(1);
        var equip = detail.GetComponentInChildren<CharacterUIEquipPanel>();
        // There is one slot per EquipmentPosition value below Count, so Count's value is the slot
        // total.
        Assert.Equal((int)EquipmentPosition.Count, equip.EquipmentItemList.Count);
        Assert.All(equip.EquipmentItemList.m_trans_list, t => Assert.NotNull(t.Find("icon").GetComponent<Image>().sprite));

        Assert.True(Engine.Click(tabs.GetItem(1).gameObject)); // 武功: one row a category, then the list of all known arts
        Engine.RunFrames(1);
        var martial = detail.GetComponentInChildren<CharacterUIMartialPanel>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(martial, "AllMartialBtn").gameObject));
        Engine.RunFrames(1);
        var known = BootedGame.Panel<PanelCharacterMartialList>();
        Assert.NotNull(known);
        Assert.Equal(8, martial.mMartialSkillItemList.Count);
        Assert.All(martial.mMartialSkillItemList.m_trans_list, t => Assert.NotNull(t.Find("BasicMartial/icon").GetComponent<Image>().sprite));
        var arts = known.transform.Find("MartialSkillList").GetComponent<ItemList>();
        Assert.True(arts.Count > 0);
        Assert.False(known.MartialDetailUI.MartialNameText.gameObject.activeInHierarchy); // no art's details until a row is clicked
        Assert.True(Engine.Click(arts.GetItem(0).gameObject)); // a row shows the art's details
        Assert.True(known.transform.Find("root/bg/InfoRoot").gameObject.activeSelf);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(known, "CloseBtn").gameObject));
        // Closing the detail is not asserted; the errors are read after three more frames so what
        // the close logs still counts.
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

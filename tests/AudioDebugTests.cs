/*
 * Drives the booted game through its own screens to check sound and debug features: the settings
 * sliders against the music source, the map music before and after travel, the error console, and
 * the F9 debug menu's item, prestige, time and building commands. All tests share one running game
 * through the "Game" collection, so each one puts back what it changed, such as volumes, open
 * panels and the player's time scale. Run and EnterAmount are helpers that other test classes call
 * too. Run opens the debug menu and clicks one entry, and EnterAmount answers the number prompt
 * that some entries open next.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class AudioDebugTests
{
    /// <summary>
    /// Taking the collection's BootedGame fixture ties this class to the shared, already booted
    /// game; the members reach that game through BootedGame's static calls instead.
    /// </summary>
    public AudioDebugTests(BootedGame game) { }

    /// <summary>
    /// Reads the first AudioSource component on the AudioManager object each time it is used, so
    /// the checks below rely on the music source coming first among that object's sources.
    /// </summary>
    static AudioSource MusicSource => AudioManager.Instance.GetComponents<AudioSource>()[0];

    [Fact]
    public void TheSettingsMusicSliderSetsTheMusicVolume()
    {
        // The current volumes are stored as fractions so the sliders can be set back to them at
        // the end; otherwise the changed volume would stay for the rest of the shared run.
        var user = GlobalUserSettingManager.Setting;
        float music = user.MusicVolume, sound = user.SoundVolume;
        // The settings screen is reached one of two ways: directly from the login screen when it
        // is open, or else from the main screen through its option panel.
        var login = BootedGame.Panel<PanelLogin>();
        if (login != null)
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(login, "SettingBtn").gameObject));
        else
        {
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "OptionBtn").gameObject));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelOption>(), "SettingBtn").gameObject));
        }
        // One frame lets the newly opened settings panel show before it is looked up.
        Engine.RunFrames(1);
        var setting = BootedGame.Panel<PanelSetting>();
        Assert.NotNull(setting);
        // The slider runs 0..100, so 40 stands for a share of 0.4, and the music source must then
        // play at 0.4 / 2 = 0.2, checked to three decimals.
        setting.MusicSlider.value = 40;
        Assert.Equal(0.2f, MusicSource.volume, 3); // playback is half the slider's share
        // The stored fractions times 100 put both sliders back where they were, for example 0.8
        // becomes 80.
        setting.MusicSlider.value = music * 100;
        setting.SoundSlider.value = sound * 100;
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(setting, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelSetting>());
        // The option panel is only open when the settings were reached from the main screen;
        // backing out of it leaves the main screen on top, as the next test expects.
        if (BootedGame.Panel<PanelOption>() is PanelOption option)
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(option, "BackBtn").gameObject));
    }

    [Fact]
    public void TheMainScreenPlaysTheCurrentMapsMusic()
    {
        // Makes sure a game is running with its school confirmed, which leaves the main screen on
        // top.
        NewGameSetup.EnsureSchoolConfirmed();
        Assert.NotNull(BootedGame.Panel<PanelMain>());
        var map = MapModel.Instance;
        // The local check reads the player's location again on every call, so it follows the
        // player after each trip; the clip that plays must be one of that map's listed musics and
        // must loop.
        void HearsTheMapsMusic()
        {
            var musics = map.GetMapInfo(map.mUserData.LocationID).Musics;
            Assert.NotEmpty(musics);
            Assert.True(MusicSource.isPlaying);
            Assert.Contains(MusicSource.clip.name, musics);
            Assert.True(MusicSource.loop);
        }
        HearsTheMapsMusic(); // after a new game: the home map's
        // TravelTo takes a map ID and a single character used to pick the destination; the music
        // is checked again on arrival.
        WorldDataTests.TravelTo("xuanyuandao", "轩"); // a ride to the island
        HearsTheMapsMusic();
        WorldDataTests.RideHome();
        WorldDataTests.Arrive();
        // RideHome followed by Arrive must bring the player to the home map, so the third check
        // hears the home music again.
        Assert.Equal(map.mGameData.HomeMapID, map.mUserData.LocationID);
        HearsTheMapsMusic(); // home's again
    }

    [Fact]
    public void AnErrorOpensTheConsoleWithItsMessage()
    {
        // A distinctive message lets its row be found among any older console rows; the match
        // needs the message followed by a line break at the start of the row's text.
        Debug.LogError("console probe 42");
        Engine.RunFrames(1);
        var console = BootedGame.Panel<PanelConsole>();
        Assert.NotNull(console);
        Assert.Contains(console.mItemList.m_trans_list, row => row.GetComponent<Text>().text.StartsWith("console probe 42\n"));
        // The deliberate error is removed from the engine log so that later tests which assert an
        // error-free log don't count it.
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(console, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelConsole>());
    }

    [Fact]
    public void TheDebugMenuGivesItemsAndPrestige()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        // The player's time scale is stored and put back in the finally block, so the shared game
        // is not left paused if an assertion fails.
        int speed = TimeModel.Instance.PlayerTimeScale;
        try
        {
            Engine.Click(BootedGame.Panel<PanelMap>().transform.Find("root/Image/ControlRoot/PauseToggle").gameObject); // the player pauses the game first
            Assert.Equal(0, TimeModel.Instance.PlayerTimeScale);
            // Any announcement or console panel still open is closed first, so that nothing covers
            // the debug menu or takes its clicks.
            foreach (var popup in new PanelBase[] { BootedGame.Panel<PanelAnnouncement>(), BootedGame.Panel<PanelConsole>() })
                if (popup != null) Engine.Click(NewGameSetup.ButtonNamed(popup, "CloseBtn").gameObject); // the player dismisses what is on top
            if (BootedGame.Panel<PanelPrompt>() is PanelPrompt left)
                UIManager.Instance.Close(left); // a question another screen left open
            Engine.RunFrames(1);

            // The entry opens the item picker; the test then chooses a row, confirms with OK and
            // types the amount.
            Run("添加物品"); // the item list opens: a row picked, OK, then its amount
            var items = BootedGame.Panel<PanelSelectItemList>();
            Engine.RunFrames(2); // its list fills
            // Picks the first name label ending in a full-width closing bracket, which is an item
            // row whose text ends in "（id）".
            var row = items.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "Name" && t.text.EndsWith("）"));
            // Cuts out the text after the last "（" and trims the closing "）"; for example a row
            // reading "木材（wood）" gives "wood".
            string id = row.text.Substring(row.text.LastIndexOf('（') + 1).TrimEnd('）');
            var vault = ItemModel.Instance.Inventory[InventoryType.Vault];
            // The amount before the grant is read first, so the check holds no matter how much the
            // vault already held.
            int had = vault.GetItemAmount(id);
            Assert.True(Engine.Click(row.transform.parent.gameObject));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(items, "OKBtn").gameObject));
            // Three goes in through the number prompt, so the vault must end up with three more of
            // the item than it had.
            EnterAmount(3);
            Assert.Equal(had + 3, vault.GetItemAmount(id));

            // Prestige is read before the command in the same way, so the check is for ten more
            // than before.
            int prestige = SchoolModel.Instance.GetPrestige();
            Run("增加声望");
            EnterAmount(10);
            Assert.Equal(prestige + 10, SchoolModel.Instance.GetPrestige());

            Run("设置时间"); // the time screen opens on 子时 (its hour dropdown), its seasons and quarters to pick; closed unchanged
            var time = BootedGame.Panel<PanelEditorTime>();
            Dropdown Drop(string name) => time.transform.GetComponentsInChildren<Transform>(true).First(t => t.name == name).Find("Dropdown").GetComponent<Dropdown>();
            // A tuple compares the hour caption with the option counts of the months and quarters
            // dropdowns in one assertion: "子", 5 and 8.
            Assert.Equal(("子", 5, 8), (Drop("Hours").captionText.text, Drop("Months").options.Count, Drop("Quarters").options.Count));
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(time, "CloseBtn").gameObject));
        }
        finally { TimeModel.Instance.PlayerTimeScale = speed; }
        // BuildAll is handed over by type and method name, so SecondStart.Play can run it apart
        // from this game; the time scale has already been put back by then.
        EditorSaveTests.SecondStart.Play(typeof(AudioDebugTests), nameof(BuildAll)); // in a world of its own: it fills the school
    }

    /// <summary>全部建筑 places and finishes each listed building in an empty building region of home, the workshop first.</summary>
    static void BuildAll()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        Run("全部建筑");
        // After the command, the count of buildings for 19 in the Finished status must be exactly
        // one.
        Assert.Equal(1, BuildingModel.Instance.GetBuildingCount(19, CityBuildStatus.Finished));
    }

    /// <summary>The debug key on the main screen asks once before it opens the menu; the entry runs its command.</summary>
    internal static void Run(string entryName)
    {
        // F9 is the debug key; the 30 frames give the confirmation prompt time to start taking
        // clicks.
        Engine.TapKey(KeyCode.F9);
        Engine.RunFrames(30); // a prompt takes clicks after 0.2 s
        // The prompt is only present the first time the menu is asked for, so later calls go
        // straight to the menu.
        if (BootedGame.Panel<PanelPrompt>() is PanelPrompt prompt)
        {
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(prompt, "YesBtn").gameObject));
            Engine.RunFrames(1);
        }
        var panel = BootedGame.Panel<PanelDebug>();
        Assert.NotNull(panel);
        // Searches inactive buttons too, and matches on the TextMeshPro label of each button's
        // "Text" child; a button without that child gives null and is skipped.
        var entry = panel.GetComponentsInChildren<Button>(true)
            .First(b => b.transform.Find("Text")?.GetComponent<TMPro.TextMeshProUGUI>().text == entryName);
        Assert.True(Engine.Click(entry.gameObject));
        Engine.RunFrames(1);
        // Clicking an entry must close the debug menu, so the caller next deals with whatever
        // panel the command opens.
        Assert.Null(BootedGame.Panel<PanelDebug>());
    }

    internal static void EnterAmount(int amount)
    {
        var amountPanel = BootedGame.Panel<PanelEditorInteger>();
        // Setting the text does not raise onEndEdit, so the event is raised by hand so the panel
        // takes the value before Confirm is clicked.
        amountPanel.ValueInput.text = amount.ToString();
        amountPanel.ValueInput.onEndEdit.Invoke(amountPanel.ValueInput.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(amountPanel, "ConfirmBtn").gameObject));
        Engine.RunFrames(1);
        // The prompt must close after Confirm; if it stays open, the amount was not accepted.
        Assert.Null(BootedGame.Panel<PanelEditorInteger>());
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Starts a new game from the Login screen's own Start button when no game is loaded yet.</summary>
static class NewGameSetup
{
    public static Button ButtonNamed(Component panel, string name) =>
        panel.GetComponentsInChildren<Button>(true).First(b => b.gameObject.name == name);

    /// <summary>Login Start → mod list Confirm → the new-game load (every model's fresh user data).</summary>
    public static void StartFromLogin()
    {
        var login = BootedGame.Panel<PanelLogin>();
        Assert.NotNull(login);
        Assert.True(Engine.Click(ButtonNamed(login, "StartBtn").gameObject));
        Engine.RunFrames(2);
        var modList = BootedGame.Panel<PanelModList>();
        Assert.NotNull(modList);
        Assert.True(Engine.Click(ButtonNamed(modList, "ConfirmBtn").gameObject));
        Assert.True(Engine.RunUntil(() => GameTempValue.SaveFileLoaded && GlobalManager.CurProgress >= GlobalManager.MaxProgress, 3000, 2));
        // the load's frames are as many as its threads take; the idle men's alliance makes one on every even frame
        // (AllianceModel.GameUpdate), so the new game starts on the same frame parity and takes the same draws on every run
        Engine.RunFrames(5 + Time.frameCount % 2);
    }

    /// <summary>
    /// Back to the title as a player goes: the create-school screen's close button, else the main screen's option
    /// button and the option screen's RestartBtn, answered Yes.
    /// </summary>
    public static PanelLogin ToTitle()
    {
        var create = BootedGame.Panel<PanelCreateSchool>();
        if (create != null)
            Assert.True(Engine.Click(ButtonNamed(create, "CloseBtn").gameObject));
        else
        {
            Assert.True(Engine.Click(ButtonNamed(BootedGame.Panel<PanelMain>(), "OptionBtn").gameObject));
            Assert.True(Engine.Click(ButtonNamed(BootedGame.Panel<PanelOption>(), "RestartBtn").gameObject));
        }
        Assert.True(ArchiveLoadTests.AnswerYesUntil(() => BootedGame.Panel<PanelLogin>() != null));
        Engine.RunFrames(3);
        return BootedGame.Panel<PanelLogin>();
    }

    /// <summary>The create-school screen of a new game: the one open, else a new game begun from the title.</summary>
    public static PanelCreateSchool ToCreateSchool()
    {
        EnsureGameLoaded();
        if (BootedGame.Panel<PanelCreateSchool>() == null)
        {
            ToTitle(); // back to the title for a new game
            StartFromLogin();
        }
        var create = BootedGame.Panel<PanelCreateSchool>();
        Assert.NotNull(create);
        return create;
    }

    public static void EnsureGameLoaded()
    {
        if (!GameTempValue.SaveFileLoaded || TimeModel.Instance.mUserData == null)
            StartFromLogin();
    }

    /// <summary>Clicks through the prologue until it hands over to the map (it closes itself).</summary>
    public static bool PlayThroughPrologue() => Engine.RunUntil(() =>
    {
        var p = BootedGame.Panel<PanelPrologue>();
        if (p != null) Engine.Click(ButtonNamed(p, "ClickMask").gameObject);
        return p == null;
    }, 600);

    /// <summary>
    /// Clicks through the rest of the overture: the opening quest's talk, whose end starts the game
    /// (a second prologue, then the school's home map), and any talk that comes up on the way.
    /// </summary>
    public static bool PlayThroughOverture() => Engine.RunUntil(() =>
    {
        var p = BootedGame.Panel<PanelPrologue>();
        if (p != null) Engine.Click(ButtonNamed(p, "ClickMask").gameObject);
        var q = BootedGame.Panel<PanelQuestMessage>();
        if (q != null) Engine.Click(q.gameObject);
        return p == null && q == null && !GameTempValue.IsOverture;
    }, 1500);

    /// <summary>
    /// A loaded new game whose school was confirmed on PanelCreateSchool (there is a leader) and
    /// whose overture has played: the main screens are open on the school's home map.
    /// </summary>
    public static void EnsureSchoolConfirmed()
    {
        EnsureGameLoaded();
        var create = BootedGame.Panel<PanelCreateSchool>();
        if (create != null && CharacterModel.Instance.GetLeader() == null)
        {
            create.mSchoolNameInputField.text = "青山";
            create.mSchoolNameInputField.onEndEdit.Invoke("青山");
            Engine.Click(ButtonNamed(create, "ConfirmBtn").gameObject);
            BuildingTests.AnswerYes(); // the founders' talent points left unspent
            Engine.RunFrames(5);
        }
        if (GameTempValue.IsOverture || BootedGame.Panel<PanelPrologue>() != null)
        {
            Assert.True(PlayThroughOverture());
            WorldDataTests.Arrive(); // the move home ends 0.2 s later, with the home map's arrival (its music, events)
        }
        Assert.NotNull(CharacterModel.Instance.GetLeader());
    }
}

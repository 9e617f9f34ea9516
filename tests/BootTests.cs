/*
 * Checks what the shared boot recorded: the start quits when the sign-in channel fails to start,
 * yet the game data still loads without logged errors, and the login screen opens showing one of
 * the tips shipped with the game.
 */
using Xunit;

[Collection("Game")]
public class BootTests
{
    readonly BootedGame game;
    public BootTests(BootedGame game) { this.game = game; }

    [Fact]
    public void TheSignInCheckQuitsTheStartWithoutSteam()
    {
        Assert.True(game.StartQuit);
        Assert.Contains(game.StartLog, e => e.message == "ChannelSteam Init failed!");
    }

    [Fact]
    public void BehindTheCheckTheDataLoadsWithoutErrorsAndLoginOpens()
    {
        Assert.True(game.DataLoaded);
        Assert.Empty(BootedGame.Errors(game.BootLog));
        Assert.True(game.LoginOpenAfterBoot);
        // the title's tip line shows one of the shipped tips (data/game_data/Tips.json, a list of texts)
        Assert.NotEqual("", game.LoginTipAfterBoot);
        Assert.Contains(game.LoginTipAfterBoot, ShippedTips());
    }

    /// <summary>
    /// Reads the shipped tips file next to the test binaries as a JSON array of strings, so the
    /// title's tip can be matched against it exactly.
    /// </summary>
    internal static string[] ShippedTips() => System.Text.Json.JsonSerializer.Deserialize<string[]>(
        System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data/game_data/Tips.json")));
}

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
    }
}

using Xunit;

// Until the boot test comes: the game assembly builds and carries the screens' enum that UIManager opens by.
public class BuildTests
{
    [Fact]
    public void GameAssemblyHoldsThePanelEnum()
    {
        Assert.True(System.Enum.IsDefined(typeof(PanelEnum), "Login"));
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class NewGameTests
{
    public NewGameTests(BootedGame game) { }

    [Fact]
    public void LoginStartLoadsANewGameAndOpensCreateSchool()
    {
        // Login Start → mod list Confirm → ArchiveModel's new-game load (or the game another test started).
        NewGameSetup.EnsureGameLoaded();
        Assert.True(GameTempValue.SaveFileLoaded);
        Assert.True(GlobalManager.CurProgress >= GlobalManager.MaxProgress);
        Assert.Null(BootedGame.Panel<PanelLogin>());
        Assert.Null(BootedGame.Panel<PanelLoading>());
        // every model made fresh user data: the map puts the player at the home map's centre
        var map = MapModel.Instance;
        Assert.Equal(map.mGameData.HomeMapID, map.mUserData.LocationID);
        Assert.Equal(map.GetMapInfo(map.mGameData.HomeMapID).MapCenterID, map.mUserData.RegionID);
        Assert.NotNull(TimeModel.Instance.mUserData);
        // the create-school screen is open with its five candidates registered as characters
        Assert.NotNull(BootedGame.Panel<PanelCreateSchool>());
        Assert.True(CharacterModel.Instance.mUserData.ChrMap.Count >= 5);
    }
}

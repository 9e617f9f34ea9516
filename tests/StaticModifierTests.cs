using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class StaticModifierTests
{
    public StaticModifierTests(BootedGame game) { }

    [Fact]
    public void AMemberWithNoHouseToSleepInIsUneasyAsTimeRuns()
    {
        BuildingTests.School();
        Engine.ClearLog();
        // the new school has built no house yet: its members have nowhere to sleep
        var homeless = CharacterModel.Instance.GetPlayerChrIDList().Where(id => HouseModel.Instance.GetHouseByChrID(id) == null).Select(CharacterModel.Instance.GetChrByID).ToList();
        Assert.NotEmpty(homeless);
        Assert.True(BuildingTests.RunTime(() => homeless.All(c => c.HasModifier("no_room")), 10));
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

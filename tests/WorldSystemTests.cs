using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldSystemTests
{
    public WorldSystemTests(BootedGame game) { }

    [Fact]
    public void ACrimeRaisesThePartysFineAndPrisonTerm()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var criminal = CriminalModel.Instance;
        int leader = CharacterModel.Instance.mUserData.LeaderChrID;
        Assert.Contains(leader, MapModel.Instance.mUserData.DispatchedChrIDList);
        criminal.ClearCriminalValue();
        criminal.AddCriminalValue(leader, 10); // as a theft or assault seen by witnesses does
        Assert.Equal(10, CharacterModel.Instance.GetChrByID(leader).GetCurrentValue(CharacterPropertyType.Criminal));
        Assert.Equal(10000, criminal.GetCriminalMoney());
        Assert.Equal(1, criminal.GetPrisonTerm());
        criminal.ClearCriminalValue();
        Assert.Equal(0, criminal.GetCriminalMoney());
    }
}

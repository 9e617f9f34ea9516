using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class GardenTests
{
    public GardenTests(BootedGame game) { }

    // The garden: once one stands finished, a disciple whose interaction is due and who draws
    // entertainment (MapEntityAI.DiscipleInteractionWeightMap, DAIConditionInteraction) walks to its
    // region (DAIConditionVisitGarden, EAIActionMoveTo), stays 45 minutes (DAIActionVisitGarden), and
    // then has a record of the visit and 4 hours before the next one.
    [Fact]
    public void ADiscipleVisitsTheGardenOnTheirOwn()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var home = MapModel.Instance.mGameData.HomeMapID;
        var model = BuildingModel.Instance;
        Assert.Null(model.GetBuildingByRegionID(home, "25"));
        Assert.Null(model.GetFinishedBuilding((int)BuildingType.Garden));
        var visits = new List<(int chr, SocialRecord record)>();
        System.Action<int, SocialRecord> told = (id, r) => { if (r.Text == "60096") visits.Add((id, r)); };
        BuildingData garden = null;
        try
        {
            garden = BuildingTests.Build((int)BuildingType.Garden, "25");
            Engine.ClearLog();
            EventDispatcher.AddListener(Events.Character.AddContactRecord, told);
            Assert.True(BuildingTests.RunTime(() => visits.Count > 0, 3000));
            var (chrID, record) = visits[0];
            var social = SocialContactModel.Instance.GetSocialData(chrID);
            Assert.NotEqual(CharacterModel.Instance.mUserData.LeaderChrID, chrID);
            Assert.Contains(chrID, CharacterModel.Instance.GetPlayerChrIDList());
            Assert.Equal(MapModel.Instance.GetMapInfo(home).GetName() + "|" + MapModel.Instance.GetRegionInfo(home, "25").GetName(), record.Args);
            Assert.InRange(social.GetTime(SocialTimeEnum.NextEntertainment) - TimeModel.Instance.TotalMinutes, 200, 240);
            SchoolLifeTests.ShowsModifier(chrID, "school-entertainment"); // the visitor's detail shows the fun had
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            EventDispatcher.RemoveListener(Events.Character.AddContactRecord, told);
            if (garden != null)
            {
                Assert.True(BuildingTests.RunTime(() => !model.mUserData.constructingBuildings.Contains(garden.ID), 10));
                model.RemoveBuilding(garden.ID);
            }
        }
    }
}

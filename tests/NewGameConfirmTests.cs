using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class NewGameConfirmTests
{
    public NewGameConfirmTests(BootedGame game) { }

    [Fact]
    public void ConfirmingTheSchoolPlaysTheOvertureAndEntersTheSchool()
    {
        NewGameSetup.EnsureGameLoaded();
        bool confirmedHere = CharacterModel.Instance.GetLeader() == null;
        if (confirmedHere)
        {
            var create = BootedGame.Panel<PanelCreateSchool>();
            Assert.NotNull(create);
            create.mSchoolNameInputField.text = "青山";
            create.mSchoolNameInputField.onEndEdit.Invoke("青山");
            Engine.ClearLog();
            Assert.True(Engine.Click(NewGameSetup.ButtonNamed(create, "ConfirmBtn").gameObject));
            BuildingTests.AnswerYes(); // the founders' talent points left unspent
            Engine.RunFrames(5);
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
            Assert.Equal("青山", SchoolModel.Instance.mUserData.SchoolName);
            Assert.Equal(5, CharacterModel.Instance.GetPlayerChrIDList().Count);
            Assert.Equal("青山", ArchiveModel.Instance.CurArchiveData.SchoolName);
            Assert.Null(BootedGame.Panel<PanelCreateSchool>());
            Assert.NotNull(BootedGame.Panel<PanelPrologue>());
            // the prologue hands over to the opening map, where the founders travel together
            Assert.True(NewGameSetup.PlayThroughPrologue());
            Assert.True(GameTempValue.IsOverture);
            Assert.Equal("initialmap0", MapModel.Instance.mUserData.LocationID);
            Assert.Contains(CharacterModel.Instance.mUserData.LeaderChrID, MapModel.Instance.mUserData.DispatchedChrIDList);
            Assert.NotNull(BootedGame.Panel<PanelMain>());
            Assert.NotNull(BootedGame.Panel<PanelMap>());
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
            // once the opening quest's first line is read, the four disciples' rows on the map are titled by the
            // school just named (they read 云门弟子, the name field's default)
            string[] Followers() => BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>()
                .Where(u => MapEntityModel.Instance.GetEntityData(u.EntityID) is CharacterEntity e && e.TargetID != CharacterModel.Instance.mUserData.LeaderChrID)
                .Select(u => u.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.name == "Name").text).ToArray();
            Assert.True(Engine.RunUntil(() =>
            {
                var q = BootedGame.Panel<PanelQuestMessage>();
                if (q != null) Engine.Click(q.gameObject);
                return Followers().Length == 4;
            }, 300));
            Assert.All(Followers(), n => Assert.StartsWith("青山弟子 ", n));
        }
        // else an earlier test confirmed the school through NewGameSetup: the rest is the same
        // the opening quest's talk ends the overture: a second prologue, then the school's home map
        Assert.True(NewGameSetup.PlayThroughOverture());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        Assert.False(GameTempValue.IsOverture);
        Assert.Equal(MapModel.Instance.mGameData.HomeMapID, MapModel.Instance.mUserData.LocationID);
        Assert.Equal(new[] { CharacterModel.Instance.mUserData.LeaderChrID }, MapModel.Instance.mUserData.DispatchedChrIDList);
        if (confirmedHere) Assert.Equal(0, TimeModel.Instance.TimeStop); // the overture's end lets time run
        foreach (int id in CharacterModel.Instance.GetPlayerChrIDList())
            Assert.Equal(MapModel.Instance.mGameData.HomeMapID, MapEntityModel.Instance.GetEntityByChrID(id).LocationID);
        Assert.NotNull(BootedGame.Panel<PanelMain>());
        Assert.NotNull(BootedGame.Panel<PanelMap>());
        // once the map screen has ended the arrival, the overview shows the home map's regions
        WorldDataTests.Arrive();
        MapTests.OverviewShowsTheMapThePartyIsOn();
        // the forest lodge the school starts with stands at the gate: its row on the map reads its building's name
        var forest = BuildingModel.Instance.GetFinishedBuilding((int)BuildingType.Forest);
        var row = BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().Single(u => u.EntityID == forest.EntityID);
        Assert.Equal("森林", row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.name == "Name").text);
    }

    [Fact]
    public void AfterReturningToTheTitleANewGameFoundsAFreshSchool()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        // back to the title, then Start again: the create-school screen is shown a second time
        NewGameSetup.ToTitle();
        NewGameSetup.StartFromLogin();
        var create = BootedGame.Panel<PanelCreateSchool>();
        Assert.NotNull(create);
        Assert.True(Engine.Click(create.mSchoolNameInputField.gameObject)); // the name typed over the one shown, and Return
        Engine.SetInputString("紫竹\n");
        Engine.RunFrames(1);
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(create, "ConfirmBtn").gameObject));
        BuildingTests.AnswerYes(); // the founders' talent points left unspent
        Engine.RunFrames(5);
        Assert.Equal("紫竹", SchoolModel.Instance.mUserData.SchoolName);
        // exactly the five new candidates joined, as the player's school
        var ids = CharacterModel.Instance.GetPlayerChrIDList();
        Assert.Equal(5, ids.Count);
        Assert.All(ids, id => Assert.True(CharacterModel.Instance.GetChrByID(id).IsJoinedSchool()));
        // on the opening map the map's actions are hidden and a click on its x6 speed toggle does nothing till the overture ends
        Assert.True(NewGameSetup.PlayThroughPrologue());
        var map = BootedGame.Panel<PanelMap>();
        var x6 = map.transform.Find("root/Image/ControlRoot/X6Toggle").gameObject;
        Assert.False(map.ActionList.GetItem(0).gameObject.activeInHierarchy);
        Engine.Click(x6);
        Assert.NotEqual(6, TimeModel.Instance.PlayerTimeScale);
        Assert.True(NewGameSetup.PlayThroughOverture());
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        Assert.Equal(MapModel.Instance.mGameData.HomeMapID, MapModel.Instance.mUserData.LocationID);
        Assert.All(ids, id => Assert.True(CharacterModel.Instance.GetChrByID(id).HasModifier("join_school")));
        // home again, the school's first task was told and is in the record: build a workshop
        Assert.Contains("山门初立，百废待兴。先建一座工坊，弟子们才好各展所长。", CharacterInteractionTests.Records());
    }
}

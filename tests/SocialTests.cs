using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SocialTests
{
    public SocialTests(BootedGame game) { }

    [Fact]
    public void AClickOnAScheduleCellTurnsThatJobOffForTheDisciple()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var main = BootedGame.Panel<PanelMain>();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "ScheduleBtn").gameObject));
        var panel = BootedGame.Panel<PanelSchedule>();
        Assert.NotNull(panel);
        Engine.RunFrames(2); // the row list lays out its rows
        Transform row = panel.mChrItemList.GetItem(0);
        Assert.True(panel.mChrItemList.TryGetData(row, out int chrID));
        var schedule = ScheduleModel.Instance.GetScheduleData(chrID);
        var types = ScheduleModel.Instance.GetScheduleTypeList();
        int index = types.FindIndex(t => t != 5 && t != 30 && t != 31); // a job that needs no training, quiet or class room
        int type = types[index];
        schedule.SetPriority(type, 2);
        var cell = row.GetComponentsInChildren<ItemList>(true).First(l => l.name == "ScheduleItemList").GetItem(index);
        Assert.True(Engine.Click(cell.gameObject));
        Assert.False(schedule.IsOn(type));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.DoesNotContain(type, schedule.GetSortedScheduleList());
        schedule.SetPriority(type, 2);
        schedule.SortPriority();
    }

    [Fact]
    public void FoundersStartCloseAndAWonPursuitMakesLovers()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var social = SocialContactModel.Instance;
        var chars = CharacterModel.Instance;
        int leader = chars.mUserData.LeaderChrID;
        // (with game time running, schoolmates may have quarrelled with the leader since: the closest one)
        int other = chars.mUserData.PlayerChrIDList.Where(id => id != leader).OrderByDescending(id => social.GetSocialData(id).GetImpression(leader)).First();
        Assert.Equal(100000, social.GetSocialData(other).GetImpression(leader)); // school creation made the founders close
        bool won = social.PlayerTryToPursue(other);
        Assert.Equal(won, social.GetSocialData(leader).LoverList?.Contains(other) == true);
        Assert.Equal(won, social.GetSocialData(other).LoverList?.Contains(leader) == true);
    }
}

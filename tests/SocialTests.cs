using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SocialTests
{
    public SocialTests(BootedGame game) { }

    /// <summary>On the schedule screen (the main screen's button) the disciple's row menu turns all its jobs off, and a
    /// click on the job's cell turns that one on; the screen is closed (the schedule takes the change on its next check).</summary>
    internal static void ScheduleOnly(int chrID, DispatchType job) => EditSchedule(chrID, 1, (int)job);

    /// <summary>On the schedule screen the disciple's row menu turns all its jobs on again.</summary>
    internal static void ScheduleAll(int chrID) => EditSchedule(chrID, 0, -1);

    /// <summary>The schedule screen (the main screen's button), its rows laid out; closed after the change.</summary>
    internal static void OnScheduleScreen(System.Action<PanelSchedule> change)
    {
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "ScheduleBtn").gameObject));
        var panel = BootedGame.Panel<PanelSchedule>();
        Assert.NotNull(panel);
        Engine.RunFrames(2); // the row list lays out its rows
        change(panel);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "CloseBtn").gameObject));
        Engine.RunFrames(1);
    }

    static void EditSchedule(int chrID, int menuEntry, int job)
    {
        OnScheduleScreen(panel =>
        {
            var row = Enumerable.Range(0, panel.mChrItemList.Count).Select(panel.mChrItemList.GetItem).First(r => panel.mChrItemList.TryGetData(r, out int id) && id == chrID);
            Assert.True(Engine.Click(row.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == "Button").gameObject));
            Assert.True(Engine.Click(BootedGame.Panel<PanelPopupMenu>().mItemList.GetItem(menuEntry).gameObject));
            if (job >= 0)
            {
                var cells = row.GetComponentsInChildren<ItemList>(true).First(l => l.name == "ScheduleItemList");
                Assert.True(Engine.Click(cells.GetItem(ScheduleModel.Instance.GetScheduleTypeList().IndexOf(job)).gameObject));
            }
        });
        Assert.Equal(ScheduleModel.Instance.GetScheduleTypeList().Where(t => job < 0 || t == job), ScheduleModel.Instance.GetScheduleData(chrID).GetSortedScheduleList().OrderBy(t => ScheduleModel.Instance.GetScheduleTypeList().IndexOf(t)));
    }

    [Fact]
    public void AClickOnAScheduleCellTurnsThatJobOffForTheDisciple()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var main = BootedGame.Panel<PanelMain>();
        var types = ScheduleModel.Instance.GetScheduleTypeList();
        int index = types.FindIndex(t => t != 5 && t != 30 && t != 31); // a job that needs no training, quiet or class room
        int type = types[index];
        ScheduleData schedule = null;
        Transform Cell(PanelSchedule panel)
        {
            Engine.RunFrames(2); // the row list lays out its rows
            Transform row = panel.mChrItemList.GetItem(0);
            Assert.True(panel.mChrItemList.TryGetData(row, out int chrID));
            schedule = ScheduleModel.Instance.GetScheduleData(chrID);
            return row.GetComponentsInChildren<ItemList>(true).First(l => l.name == "ScheduleItemList").GetItem(index);
        }
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "ScheduleBtn").gameObject));
        var panel = BootedGame.Panel<PanelSchedule>();
        Assert.NotNull(panel);
        var cell = Cell(panel);
        if (!schedule.IsOn(type))
            Assert.True(Engine.Click(cell.gameObject)); // on first, where an earlier click left it off
        Assert.True(schedule.IsOn(type));
        Assert.True(Engine.Click(cell.gameObject));
        Assert.False(schedule.IsOn(type));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.DoesNotContain(type, schedule.GetSortedScheduleList());
        // and on again, as it was
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "ScheduleBtn").gameObject));
        Assert.True(Engine.Click(Cell(BootedGame.Panel<PanelSchedule>()).gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelSchedule>(), "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Contains(type, schedule.GetSortedScheduleList());
    }

    [Fact]
    public void FoundersStartClose()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var social = SocialContactModel.Instance;
        var chars = CharacterModel.Instance;
        int leader = chars.mUserData.LeaderChrID;
        // (with game time running, schoolmates may have quarrelled with the leader since: the closest one)
        int other = chars.mUserData.PlayerChrIDList.Where(id => id != leader).OrderByDescending(id => social.GetSocialData(id).GetImpression(leader)).First();
        Assert.Equal(100000, social.GetSocialData(other).GetImpression(leader)); // school creation made the founders close
        // (a won pursuit, from the Chase row, is CharacterInteractionTests.Court's)
    }
}

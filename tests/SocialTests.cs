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

    /// <summary>The first row's training, meditation and reading quota dropdowns.</summary>
    static TMPro.TMP_Dropdown[] Quotas(PanelSchedule panel) => new[] { "TrainTimeDropdown", "ZazenTimeDropdown", "ReadTimeDropdown" }
        .Select(n => panel.mChrItemList.GetItem(0).GetComponentsInChildren<TMPro.TMP_Dropdown>(true).First(d => d.name == n)).ToArray();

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
        // the 烹饪 column reads the disciple's 烹饪 level, the knowledge the kitchen's recipes ask of the cook
        Assert.True(panel.mChrItemList.TryGetData(panel.mChrItemList.GetItem(0), out int chrID));
        var cook = cell.GetComponentInParent<ItemList>().GetItem(types.IndexOf(13)).GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "Level");
        Assert.Equal(CharacterModel.Instance.GetChrByID(chrID).GetKnowledgeLevel("pengren").ToString(), cook.text);
        // the row's daily quotas (training, meditation, reading) show none, and the training one opened offers none to
        // the day's twelve 时辰; two picked, the disciple's quota is two 时辰 and the caption says so
        var quotas = Quotas(panel);
        Assert.Equal(new[] { "无", "无", "无" }, quotas.Select(d => d.captionText.text));
        Assert.True(Engine.Click(quotas[0].gameObject));
        var options = quotas[0].GetComponentsInChildren<UnityEngine.UI.Toggle>().Select(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>().text).ToList();
        Assert.Equal((13, "无", "二时辰", "十二时辰"), (options.Count, options[0], options[2], options[12]));
        Assert.True(Engine.Click(quotas[0].GetComponentsInChildren<UnityEngine.UI.Toggle>()[2].gameObject));
        Assert.Equal((2, "二时辰"), (schedule.TrainTime, quotas[0].captionText.text));
        if (!schedule.IsOn(type))
            Assert.True(Engine.Click(cell.gameObject)); // on first, where an earlier click left it off
        Assert.True(schedule.IsOn(type));
        Assert.True(Engine.Click(cell.gameObject));
        Assert.False(schedule.IsOn(type));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(panel, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.DoesNotContain(type, schedule.GetSortedScheduleList());
        // and on again, as it was; the reopened screen shows the training quota kept, set back to none
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(main, "ScheduleBtn").gameObject));
        Assert.True(Engine.Click(Cell(BootedGame.Panel<PanelSchedule>()).gameObject));
        quotas = Quotas(BootedGame.Panel<PanelSchedule>());
        Assert.Equal("二时辰", quotas[0].captionText.text);
        Assert.True(Engine.Click(quotas[0].gameObject));
        Assert.True(Engine.Click(quotas[0].GetComponentsInChildren<UnityEngine.UI.Toggle>()[0].gameObject));
        Assert.Equal((0, "无"), (schedule.TrainTime, quotas[0].captionText.text));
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

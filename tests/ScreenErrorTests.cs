using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Issue 40: screens a player opens from a new game with no gives draw without an error: the character detail's
/// 经脉 tab, the school list with a warehouse and a garden, a battle's result closed with the confirm key.
/// </summary>
[Collection("Game")]
public class ScreenErrorTests
{
    public ScreenErrorTests(BootedGame game) { }

    /// <summary>A founder other than the leader.</summary>
    static Character Disciple()
    {
        var leader = CharacterModel.Instance.GetLeader();
        return CharacterModel.Instance.GetChrByID(CharacterModel.Instance.GetPlayerChrIDList().Last(id => id != leader.ID));
    }

    /// <summary>The schedule screen's column menu of the job turns it on (entry 0) or off (entry 1) for everyone.</summary>
    static void ScheduleColumn(DispatchType job, int entry) => SocialTests.OnScheduleScreen(panel =>
    {
        Assert.True(Engine.Click(panel.mTitleItemList.GetItem(ScheduleModel.Instance.GetScheduleTypeList().IndexOf((int)job)).GetComponentsInChildren<Button>(true).First(b => b.name == "Button").gameObject));
        Assert.True(Engine.Click(BootedGame.Panel<PanelPopupMenu>().mItemList.GetItem(entry).gameObject));
    });

    [Fact]
    public void TheChannelTabsButtonSpendsTheQuietRoomsZhenqiOnAnAcupoint()
    {
        BuildingTests.School();
        CraftTests.Room(BuildingType.QuietRoom, "13");
        var chr = Disciple();
        var channels = ChannelModel.Instance;
        var root = channels.GetChannelRootData(chr.ID);
        int acupointID = channels.GetChannelInfo(channels.mGameData.ChannelList[0]).AcupointList[0];
        var acupoint = channels.GetAcupointInfo(acupointID);
        var property = acupoint.Properties[0].property;
        // the disciple alone sits in the quiet room (its schedule only zazen, the others' zazen column off) until its
        // zhenqi fills the channel's first acupoint, and is awake
        SocialTests.ScheduleOnly(chr.ID, DispatchType.Zazen);
        ScheduleColumn(DispatchType.Zazen, 1);
        SocialTests.ScheduleOnly(chr.ID, DispatchType.Zazen);
        try
        {
            Assert.True(BuildingTests.RunTime(() => root.Zhenqi >= acupoint.TotalProgress && SchoolModel.Instance.GetWorkData(chr.ID).Dispatch != DispatchType.Sleeping, 3000));
        }
        finally
        {
            ScheduleColumn(DispatchType.Zazen, 0);
            SocialTests.ScheduleAll(chr.ID);
        }
        Engine.ClearLog();
        // the 经脉 tab shows the channel and its first acupoint; 冲穴 opens it with the zhenqi
        var detail = SchoolLifeTests.Detail(chr.ID, 6);
        var tab = detail.GetComponentInChildren<CharacterUIChannelPanel>();
        float zhenqi = root.Zhenqi;
        int value = chr.GetCurrentValue(property);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(tab, "ChongxueBtn").gameObject));
        Assert.Equal(zhenqi - acupoint.TotalProgress, root.Zhenqi, 3);
        Assert.True(channels.GetAcupointData(chr.ID, acupointID).IsOn);
        Assert.Equal(LocalizationManager.Instance.GetText("831"), tab.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "AcupointStatusText").text);
        Assert.Equal(value + acupoint.Properties[0].Value.GetFloatValue(), chr.GetCurrentValue(property));
        UIManager.Instance.Close(detail);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

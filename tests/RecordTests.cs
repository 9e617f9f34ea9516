using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class RecordTests
{
    public RecordTests(BootedGame game) { }

    [Fact]
    public void RecordsTipsAndMessagesReachTheirScreens()
    {
        NewGameSetup.EnsureGameLoaded();
        var ui = UIManager.Instance;
        var recordPanel = (PanelRecord)ui.OpenUnique(PanelEnum.Record); // as the main screens open it
        RecordModel.Instance.AddRecord(RecordType.School, "record probe 31");
        Assert.Equal("record probe 31", RecordModel.Instance.mUserData.RecordList.Last().Text);
        Assert.Contains(recordPanel.mRecordItemList.m_trans_list,
            t => t.Find("Text").GetComponent<TextMeshProUGUI>().text == "record probe 31");

        var tips = (PanelTips)ui.OpenUnique(PanelEnum.Tips);
        int rows = tips.mTipItemList.m_trans_list.Count(t => t.gameObject.activeSelf);
        TipsModel.Instance.RemoveTip(1);
        TipsModel.Instance.SetTip(1, 3);
        Assert.Equal(3, TipsModel.Instance.GetTipData(1).Amount);
        Assert.Equal(rows + 1, tips.mTipItemList.m_trans_list.Count(t => t.gameObject.activeSelf));
        TipsModel.Instance.RemoveTip(1);
        Assert.Null(TipsModel.Instance.GetTipData(1));

        var message = (PanelMessage)ui.Open(PanelEnum.Message, "title", "message probe");
        Assert.Equal("message probe", message.Content.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(message, "CloseBtn").gameObject));
        Engine.RunFrames(1);
        Assert.Null(BootedGame.Panel<PanelMessage>());
    }

    [Fact]
    public void TheRecordKeepsOnlyTheNewestEntries()
    {
        NewGameSetup.EnsureGameLoaded();
        var model = RecordModel.Instance;
        for (int i = 0; i <= RecordModel.MaxRecordCount; i++)
            model.AddRecord(RecordType.System, "cap probe " + i);
        Assert.Equal(RecordModel.MaxRecordCount, model.mUserData.RecordList.Count);
        Assert.Equal("cap probe 1", model.mUserData.RecordList[0].Text);
    }
}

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
        NewGameSetup.EnsureSchoolConfirmed();
        var ui = UIManager.Instance;
        var recordPanel = (PanelRecord)ui.OpenUnique(PanelEnum.Record); // as the main screens open it
        RecordModel.Instance.AddRecord(RecordType.School, "record probe 31");
        Assert.Equal("record probe 31", RecordModel.Instance.mUserData.RecordList.Last().Text);
        Assert.Contains(recordPanel.mRecordItemList.m_trans_list,
            t => t.Find("Text").GetComponent<TextMeshProUGUI>().text == "record probe 31");

        // with game time the tips count the disciples in need; a tip's row opens to name them, and
        // a name opens that disciple
        var tips = (PanelTips)ui.OpenUnique(PanelEnum.Tips);
        TipData tip = null;
        Assert.True(BuildingTests.RunTime(() => (tip = TipsModel.Instance.mUserData.TipDataMap.Values.FirstOrDefault(d => d.SubDatas?.Count > 0
            && TipsModel.Instance.GetTipInfo(d.Type).SubItemType == TipSubItemType.Character)) != null, 600));
        var row = tips.mTipItemList.m_trans_list.First(t => t.gameObject.activeSelf && t.GetComponent<UITipItem>().TipType == tip.Type);
        Assert.True(Engine.Click(row.gameObject));
        var sub = row.GetComponentsInChildren<UISubTipItem>().First(s => s.Index == 0);
        int named = tip.SubDatas[0].IntValue;
        Assert.Equal(CharacterModel.Instance.GetChrByID(named).GetName(), sub.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "ContentText").text);
        Assert.True(Engine.Click(sub.gameObject));
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        Assert.NotNull(detail);
        Assert.All(detail.GetComponentsInChildren<UIPropertyItem>(true), r => Assert.Equal(named, r.ChrID));
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);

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

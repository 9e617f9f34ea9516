using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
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
        var records = RecordModel.Instance.mUserData.RecordList;
        var last = records.LastOrDefault();

        // with game time the school's days are recorded, and the tips count the disciples in need; a tip's
        // row opens to name them, and a name opens that disciple
        var tips = (PanelTips)ui.OpenUnique(PanelEnum.Tips);
        TipData tip = null;
        Assert.True(BuildingTests.RunTime(() => records.LastOrDefault() != last && (tip = TipsModel.Instance.mUserData.TipDataMap.Values.FirstOrDefault(d => d.SubDatas?.Count > 0
            && TipsModel.Instance.GetTipInfo(d.Type).SubItemType == TipSubItemType.Character)) != null, 600));
        Assert.Contains(recordPanel.mRecordItemList.m_trans_list,
            t => t.Find("Text").GetComponent<TextMeshProUGUI>().text == records.Last().Text);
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

        // the main screen's help button opens the help on its first entry
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(BootedGame.Panel<PanelMain>(), "HelpBtn").gameObject));
        var help = BootedGame.Panel<PanelHelp>();
        Assert.Equal("空格键暂停或继续时间，F1、F2、F3切换时间流速。", help.Desc.text);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(help, "CloseBtn").gameObject));
    }

    /// <summary>
    /// The record's filters and the item tab's type toggles are one choice each: after any filter 全部
    /// shows every record again, and a reopened item tab shows the one type it filters by.
    /// </summary>
    [Fact]
    public void AfterAnyFilterAllShowsEveryRecordAndEachToggleSetHoldsOneChoice()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        if (ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("salve") == 0)
            ShopTests.Buy(("salve", 1)); // from the island's shopkeeper
        var record = (PanelRecord)UIManager.Instance.OpenUnique(PanelEnum.Record);
        var filters = record.GetComponentsInChildren<Toggle>().Where(t => t.gameObject.activeInHierarchy).ToArray();
        var all = filters.Single(t => t.name == "AllToggle");
        Toggle Filter(string label) => filters.Single(t => t.GetComponentsInChildren<TextMeshProUGUI>().Any(x => x.name == "Label" && x.text == label));
        string[] Shown() => record.mRecordItemList.m_trans_list.Select(t => t.Find("Text").GetComponent<TextMeshProUGUI>().text).ToArray();
        string[] Records(RecordType? type = null) => RecordModel.Instance.mUserData.RecordList.Where(r => type == null || r.Type == (int)type).Select(r => r.Text).ToArray();
        Engine.ClearLog();
        var everything = Records();
        Assert.NotEmpty(everything);
        foreach (var (label, type) in new[] { ("任务", RecordType.Quest), ("物品", RecordType.UseItem) })
        {
            Assert.True(Engine.Click(Filter(label).gameObject));
            Assert.Equal(Records(type), Shown());
            Assert.Equal(new[] { Filter(label) }, filters.Where(t => t.isOn));
            Assert.True(Engine.Click(all.gameObject));
            Assert.Equal(everything, Shown());
            Assert.Equal(new[] { all }, filters.Where(t => t.isOn));
        }
        Assert.True(Engine.Click(all.gameObject)); // the chosen one stays chosen
        Assert.True(all.isOn);
        Assert.Equal(everything, Shown());

        // a disciple's item tab: one type at a time, and the tab opened again shows the type it lists (the vault's salve and the new game's wood)
        int disciple = CharacterModel.Instance.GetPlayerChrIDList()[1];
        var detail = SchoolLifeTests.Detail(disciple, 5);
        var items = detail.GetComponentInChildren<CharacterUIPropPanel>();
        Toggle[] Types() => items.ItemTypeToggleList.m_trans_list.Select(t => t.GetComponent<Toggle>()).ToArray();
        int TypeID(string id) => ItemModel.Instance.TryGetItemInfo(id, out var info) ? info.Type : -1;
        Toggle TypeOf(string id) => Types()[1 + ItemModel.Instance.mGameData.SortedItemTypeList.IndexOf(TypeID(id))];
        string[] Listed() => Enumerable.Range(0, items.OptionalPropItemList.DataCount)
            .Select(i => items.OptionalPropItemList.TryGetData<ItemData>(i, out var d) ? d.InfoID : null).ToArray();
        Assert.True(Engine.Click(TypeOf("salve").gameObject));
        Assert.True(Engine.Click(TypeOf("wood").gameObject));
        Assert.Equal(new[] { TypeOf("wood") }, Types().Where(t => t.isOn));
        Assert.Contains("wood", Listed());
        Assert.DoesNotContain("salve", Listed());
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        detail = SchoolLifeTests.Detail(disciple, 5);
        items = detail.GetComponentInChildren<CharacterUIPropPanel>();
        Assert.Equal(new[] { TypeOf("wood") }, Types().Where(t => t.isOn));
        Assert.All(Listed(), id => Assert.Equal(TypeID("wood"), TypeID(id)));
        Assert.True(Engine.Click(Types()[0].gameObject)); // 全部
        Assert.Equal(new[] { Types()[0] }, Types().Where(t => t.isOn));
        Assert.Contains("salve", Listed());
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}

/*
 * Parses ChangeLog.json into version entries that hold typed text lines, then renders them as
 * nested item lists. Init parses the file once. Show rebuilds the whole list from that data on
 * every call, giving each version one sub-list per change type. UnInit empties the parsed data.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class ChangeLogText
{
    public ChangeLogType Type;
    public string Text;
}

public class ChangeLogItem
{
    public string Version;

    public List<ChangeLogText> Texts;
}

public class PanelAnnouncement : PanelBase
{
    List<ChangeLogItem> ChangeLogItems;

    public ItemList VersionList;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        var text = FileUtil.ReadGameText("ChangeLog.json");
        // If the file cannot be read, ChangeLogItems stays null and Show renders an empty list.
        if (text != null)
        {
            ChangeLogItems = JsonMapper.ToObject<List<ChangeLogItem>>(text);
        }

        VersionList.Init();
    }

    public override void Show(params object[] args)
    {
        VersionList.Clear();
        if (ChangeLogItems != null)
        {
            foreach (var item in ChangeLogItems)
            {
                var versionItem = mContainer[VersionList.InstantiateItem()];
                versionItem.TextMeshProUGUI.text = item.Version;
                versionItem.ItemList.Init();
                // One category row is created for each type value from 0 to Fix, in order, so a
                // row's index equals the type's integer value; the GetItem lookups below depend on
                // this.
                for (int i = 0; i <= (int)ChangeLogType.Fix; ++i)
                {
                    var typeItem = mContainer[versionItem.ItemList.InstantiateItem()];
                    typeItem.TextMeshProUGUI.text = $"{((ChangeLogType)i).ToChinese()}：";
                    typeItem.ItemList.Init();
                }

                foreach(var textItem in item.Texts)
                {
                    // For example, a text of type 2 goes into the list of the third category row.
                    var itemList = mContainer[versionItem.ItemList.GetItem((int)textItem.Type)].ItemList;
                    var textItemContainer = mContainer[itemList.InstantiateItem()];
                    textItemContainer.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("  ·<indent=2em>{0}", textItem.Text);
                }

                for (int i = 0; i <= (int)ChangeLogType.Fix; ++i)
                {
                    var typeItem = mContainer[versionItem.ItemList.GetItem(i)];
                    // A category that received no text gets one localized placeholder line, so
                    // every type row shows at least one entry.
                    if(typeItem.ItemList.Count == 0)
                    {
                        var noneItemContainer = mContainer[typeItem.ItemList.InstantiateItem()];
                        noneItemContainer.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("  ·<indent=2em>{0}", Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
                    }
                }
            }
        }
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {
        // After UnInit the list is empty but not null, so Show renders nothing until Init reads
        // the file again.
        ChangeLogItems?.Clear();
    }

    private void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }
}

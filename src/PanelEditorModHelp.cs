/*
 * Edits the help entries (name and text) of the mod selected in
 * Custom.Distribution.ModManager.CurModID, stored in GuideModel's HelpInfos list. UpdateItemList
 * builds FilterList from the search text and HelpInfoIndexMap from ID to position in the full
 * HelpInfos list. InitItem binds recycled rows and keys them in UIIndexMap by transform instance
 * ID. CurrentInfo is the selected entry that ShowContent shows and the name and text inputs write
 * into. Show borrows the pooled collections, which Hide returns.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
/// <summary>
/// Mod开发游戏帮助面板
/// </summary>
public class PanelEditorModHelp : PanelBase
{
    public EditorPanel EditorPanel;

    public ItemList mItemList;

    public TMP_InputField NameInput;
    public TMP_InputField TextInput;
    public TextMeshProUGUI PreviewText;
    public TMP_InputField SearchInput;

    private GameHelpInfo CurrentInfo;
    /// <summary>
    /// Maps a row's transform instance ID to the FilterList index it currently shows; it is not
    /// cleared on rebuild, because rows are reused and only their index is updated.
    /// </summary>
    private Dictionary<int, int> UIIndexMap;
    // 每个GameHelpInfo对应的UI下标
    private Dictionary<int, int> HelpInfoIndexMap;
    /// <summary>
    /// Entries that match the search, in HelpInfos order; row indices index into this list, not
    /// into HelpInfos.
    /// </summary>
    private List<GameHelpInfo> FilterList;

    /// <summary>
    /// 初始化面板
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加", OnAddBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteBtn);

        mItemList.Init(InitItem);

        TextInput.onEndEdit.AddListener(OnInputEndEdit);
        NameInput.onEndEdit.AddListener(OnNameEndEdit);
        SearchInput.onEndEdit.AddListener(OnSearchInputEndEdit);
    }

    /// <summary>
    /// 显示面板
    /// </summary>
    public override void Show(params object[] args)
    {
        FilterList = ListPool<GameHelpInfo>.Get();
        UIIndexMap = DictionaryPool<int, int>.Get();
        HelpInfoIndexMap = DictionaryPool<int, int>.Get();

        SearchInput.SetTextWithoutNotify(string.Empty);

        UpdateItemList(true);
    }

    /// <summary>
    /// 刷新面板
    /// </summary>
    public override void Refresh(params object[] args)
    {
        
    }

    /// <summary>
    /// 隐藏面板
    /// </summary>
    public override void Hide()
    {
        mItemList.SetDynamicTotalCount(0, false);
        PreviewText.text = string.Empty;
        CurrentInfo = null;
        DictionaryPool<int, int>.Recycle(UIIndexMap);
        DictionaryPool<int, int>.Recycle(HelpInfoIndexMap);
        ListPool<GameHelpInfo>.Recycle(FilterList);
    }

    /// <summary>
    /// 反初始化面板
    /// </summary>
    public override void UnInit()
    {
       
    }

    /// <summary>
    /// 刷新列表
    /// </summary>
    private void UpdateItemList(bool resetPos)
    {
        FilterList.Clear();
        HelpInfoIndexMap.Clear();

        // Even with a search active, HelpInfoIndexMap gets every entry, so reordering and deleting
        // use positions in the full list.
        GuideModGameData curModGameData = GuideModel.Instance.GetModGameData(Custom.Distribution.ModManager.CurModID);
        if (string.IsNullOrEmpty(SearchInput.text))
        {
            for (int i = 0; i < curModGameData.HelpInfos.Count; i++)
            {
                GameHelpInfo item = curModGameData.HelpInfos[i];
                FilterList.Add(item);
                HelpInfoIndexMap[item.ID] = i;
            }
        }
        else
        {
            int i = 0;
            foreach (GameHelpInfo item in curModGameData.HelpInfos)
            {
                HelpInfoIndexMap[item.ID] = i++;
                // An entry matches when its Name or Text contains the search text, ignoring case
                // under the current culture.
                if (item.Name.IndexOf(SearchInput.text, System.StringComparison.CurrentCultureIgnoreCase) <= -1 && item.Text.IndexOf(SearchInput.text, System.StringComparison.CurrentCultureIgnoreCase) <= -1)
                {
                    continue;
                }

                FilterList.Add(item);
            }
        }

        // A selection that is still set is kept even when it no longer matches the search.
        if (CurrentInfo == null && FilterList.Count > 0)
        {
            CurrentInfo = FilterList[0];
        }

        // ShowContent runs before the rows are bound, and CurrentInfo is never null while
        // FilterList has rows, which InitItem relies on when it reads CurrentInfo.ID.
        ShowContent();
        mItemList.SetDynamicTotalCount(FilterList.Count, resetPos);
    }

    /// <summary>
    /// 初始化Item
    /// </summary>
    private void InitItem(Transform transform, int index)
    {
        GameHelpInfo item = FilterList[index];
        HelpInfoIndexMap.TryGetValue(item.ID, out int realIndex);

        TransformContainer preUI = mContainer[transform];
        // The field shows the entry's position in the full HelpInfos list, so under a search the
        // numbers can skip.
        preUI["InputField"].InputField.text = realIndex.ToString();
        preUI["Label"].TextMeshProUGUI.text = item.Name;
        preUI["Checkmark"].Active = CurrentInfo.ID == item.ID;

        int instanceID = preUI.transform.GetInstanceID();
        // 如果已经添加了监听事件（说明此时是列表复用），则不重新添加
        if (!UIIndexMap.ContainsKey(instanceID))
        {
            // 左侧按钮点击
            preUI["Button"].SetButtonOnClick(() =>
            {
                // Handlers attached once per row look up the row's current FilterList index at
                // event time, since a reused row may show a different entry.
                if (UIIndexMap.TryGetValue(instanceID, out int itemIndex))
                {
                    GameHelpInfo clickedInfo = FilterList[itemIndex];
                    CurrentInfo = clickedInfo;
                    ShowContent();
                    HideAllCheckmarks();
                    preUI["Checkmark"].Active = true;
                }
            });

            // 输入框事件
            preUI["InputField"].SetInputFieldOnEndEdit(value =>
            {
                if (UIIndexMap.TryGetValue(instanceID, out int itemIndex))
                {
                    var curModGameData = GuideModel.Instance.GetModGameData(Custom.Distribution.ModManager.CurModID);
                    GameHelpInfo movedInfo = FilterList[itemIndex];
                    HelpInfoIndexMap.TryGetValue(movedInfo.ID, out int originCount);

                    int.TryParse(value, out int count);
                    // The entry is removed before the clamp, so the upper bound is the shortened
                    // Count and inserting there appends. Example: with 5 entries, moving position
                    // 1 to "9" leaves 4 after removal, clamps 9 to 4, and the entry becomes last;
                    // unparsable text gives 0.
                    curModGameData.HelpInfos.RemoveAt(originCount);
                    count = Mathf.Clamp(count, 0, curModGameData.HelpInfos.Count);
                    curModGameData.HelpInfos.Insert(count, movedInfo);

                    UpdateItemList(false);
                }
            });
        }

        UIIndexMap[instanceID] = index;
    }

    /// <summary>
    /// 隐藏所有标记
    /// </summary>
    private void HideAllCheckmarks()
    {
        for (int i = 0; i < mItemList.Count; i++)
        {
            TransformContainer preUI = mContainer[mItemList.GetItemInList(i)];
            preUI["Checkmark"].Active = false;
        }
    }

    /// <summary>
    /// 展示内容
    /// </summary>
    private void ShowContent()
    {
        if (CurrentInfo == null)
        {
            mContainer["ContentRoot"].Active = false;
            mContainer["PreviewRoot"].Active = false;
        }
        else
        {
            mContainer["ContentRoot"].Active = true;
            mContainer["PreviewRoot"].Active = true;
            NameInput.SetTextWithoutNotify(CurrentInfo.Name);
            TextInput.SetTextWithoutNotify(CurrentInfo.Text);
            PreviewText.text = CurrentInfo.Text;
        }    
    }

    private void OnAddBtn()
    {
        var curModGameData = GuideModel.Instance.GetModGameData(Custom.Distribution.ModManager.CurModID);

        // The post-increment gives this entry the current counter value; the default name is that
        // ID as text.
        int id = curModGameData.NextHelpInfoID++;
        curModGameData.HelpInfos.Add(new GameHelpInfo() { ID = id, Name = id.ToString(), Text = string.Empty });
        UpdateItemList(false);
    }

    private void OnDeleteBtn()
    {
        if (CurrentInfo == null)
        {
            return;
        }

        System.Action<bool> callback = confirm =>
        {
            if (!confirm)
            {
                return;
            }

            var curModGameData = GuideModel.Instance.GetModGameData(Custom.Distribution.ModManager.CurModID);
            // 实际从本地删除
            if (HelpInfoIndexMap.TryGetValue(CurrentInfo.ID, out int index))
            {
                // The entry is removed by its position in the full list, taken from
                // HelpInfoIndexMap.
                curModGameData.HelpInfos.RemoveAt(index);
            }

            for (int i = 0; i < FilterList.Count; i++)
            {
                if (FilterList[i].ID == CurrentInfo.ID)
                {
                    // The new selection is the next filtered entry, the previous one when the
                    // deleted entry was last, or none when it was the only match. Example: with
                    // filtered A, B, C, deleting C selects B and deleting A selects B.
                    if (FilterList.Count == 1)
                    {
                        CurrentInfo = null;
                    }
                    else if (i == FilterList.Count - 1)
                    {
                        CurrentInfo = FilterList[FilterList.Count - 2];
                    }
                    else
                    {
                        CurrentInfo = FilterList[i + 1];
                    }

                    UpdateItemList(false);
                    break;
                }
            }         
        };

        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = "是否确定删除？", Callback = callback, Buttons = PromptButton.Yes | PromptButton.No});
    }

    private void OnSaveBtn()
    {
        GuideModel.Instance.SaveInfo(Custom.Distribution.ModManager.CurModID);
    }

    private void OnNameEndEdit(string value)
    {
        // When the edit was cancelled, GameTempValue.CanCancel is set to false.
        if (NameInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }

        if (CurrentInfo != null)
        {
            // An empty name falls back to the entry's ID as text, the same default OnAddBtn uses.
            if (string.IsNullOrEmpty(value))
            {
                value = CurrentInfo.ID.ToString();
                NameInput.SetTextWithoutNotify(value);
            }

            CurrentInfo.Name = value;

            for (int i = 0; i < FilterList.Count; i++)
            {
                if (FilterList[i].ID == CurrentInfo.ID)
                {
                    // The row index is the FilterList position; the row object is absent when the
                    // row isn't instantiated, and then only the data changes.
                    Transform tran = mItemList.GetItem(i);
                    if (tran)
                    {
                        TransformContainer preUI = mContainer[tran];
                        preUI["Label"].TextMeshProUGUI.text = value;
                    }

                    break;
                }
            }
        }  
    }

    private void OnInputEndEdit(string value)
    {
        if (TextInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }

        if (CurrentInfo != null)
        {
            CurrentInfo.Text = value;
        }

        // The preview shows the typed text even when no entry is selected.
        PreviewText.text = value;
    }

    private void OnSearchInputEndEdit(string value)
    {
        if (SearchInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }

        // Clearing the selection makes UpdateItemList select the first match of the new search.
        CurrentInfo = null;
        UpdateItemList(true);
    }
}

/*
 * Lets the player pick character info IDs from a catalog tree and returns them as strings through
 * a callback. Show takes the callback and an optional maximum, fills the tree with character
 * entries and draws the picked list. Clicking a tree node either finishes at once when the maximum
 * is 1 or adds the ID to a side list. Each entry in that list has a remove button that drops the
 * ID again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PanelSelectCharacterInfo : PanelBase
{
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;
    public ItemList SelectedList;

    private Action<List<string>> Callback;
    private int MaxCount;
    private HashSet<string> SelectedItems;
    public override void Init(params object[] args)
    {
        SelectedList.Init();
        CatalogTree.NodeSelected.AddListener((selectNode) =>
        {
            if (selectNode.Item is TreeViewCustomItem item)
            {
                // With a maximum of 1, the first pick is stored and the panel closes immediately
                // through OnOKBtn.
                if (MaxCount == 1)
                {
                    SelectedItems.Add(item.StringID);
                    OnOKBtn();
                }
                else//左侧树形列表，作为配置展示
                {
                    // Duplicates and picks beyond the maximum are ignored without any feedback.
                    if (SelectedItems.Count < MaxCount && !SelectedItems.Contains(item.StringID))
                    {
                        SelectedItems.Add(item.StringID);
                        UpdateSelectedList();
                    }
                    //optimization:UIWidget异常拖拽判定。不将Item反选，引发打开Detail界面。
                    CatalogTree.DeselectAll(false);
                }
            }
        });
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        SelectedItems = HashSetPool<string>.Get();
        // int.MaxValue means no limit; when args[1] is present it must be a boxed int for the
        // cast.
        MaxCount = int.MaxValue;
        Callback = args[0] as Action<List<string>>;
        if(args.Length > 1)
        {
            MaxCount = (int)args[1];
        }
        UpdateCatalogList();
        UpdateSelectedList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        HashSetPool<string>.Recycle(SelectedItems);
        TreeViewData.Clear();
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    private void OnOKBtn()
    {
        // With nothing picked, the panel closes without calling the callback.
        if (SelectedItems.Count > 0)
        {
            // Copied because the set goes back to the pool in Hide.
            var finalList = new List<string>(SelectedItems);
            Callback?.Invoke(finalList);
        }
        UIManager.Instance.Close(this);
    }
    public override void OnConfirm()
    {
        OnOKBtn();
    }
    private void UpdateCatalogList()
    {
        TreeViewData.UpdateData(TreeViewCustomItemType.Character);
    }

    private void UpdateSelectedList()
    {
        // Rebuilds every row after each change; each remove button captures its own chrInfoID from
        // its loop pass.
        SelectedList.Clear();
        foreach(var chrInfoID in SelectedItems)
        {
            var info = CharacterModel.Instance.GetChrInfoByID(chrInfoID);
            var container = mContainer[SelectedList.InstantiateItem()];
            // The info name is used as the format pattern, with the ID as its argument.
            container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format(info.GetName(), chrInfoID);
            container["RemoveBtn"].SetButtonOnClick(() => OnSelectedItem(chrInfoID));
        }
    }

    private void OnSelectedItem(string chrInfoID)
    {
        SelectedItems.Remove(chrInfoID);
        UpdateSelectedList();
    }
}

/*
 * Edits the accumulate-point types that belong to the current mod: listing, renaming, changing
 * IDs, deleting and adding. Show takes a pooled list and a close callback, and UpdateItemList
 * fills the list from PointStoreModel's map, filtered by ModManager.CurModID. InitItem binds each
 * row's buttons to edits that write straight into the shared map. Hide recycles the list and then
 * runs the callback.
 */
using System;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PanelEditorAccumulatePoint : PanelBase
{
    public ItemList PointsList;

    /// <summary>
    /// Taken from a pool in Show and returned in Hide, so it is valid only while the panel is
    /// shown.
    /// </summary>
    private List<AccumulatePointInfo> PointInfos;

    private Action Callback;

    public override void Init(params object[] args)
    {
        PointsList.Init(InitItem);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        PointInfos = ListPool<AccumulatePointInfo>.Get();
        // args[0] must be a non-null Action, because Hide invokes it without a check.
        Callback = args[0]as Action;
        UpdateItemList();
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        // The rows are emptied first, then the list goes back to the pool.
        PointsList.SetDynamicTotalCount(0,false);
        ListPool<AccumulatePointInfo>.Recycle(PointInfos);
        Callback();
    }

    public override void UnInit()
    {
        
    }

    void UpdateItemList()
    {
        PointInfos.Clear();
        // Only entries whose ModID equals the current mod are kept, in the map's enumeration
        // order.
        foreach (var point in PointStoreModel.Instance.AccumulatePointInfoMap)
        {
            if( point.Value.ModID == ModManager.CurModID ) PointInfos.Add(point.Value);
        }
        PointsList.SetDynamicTotalCount(PointInfos.Count,false);
    }
    private void InitItem(Transform itemTransform, int index)
    {
        var pointInfo = PointInfos[index];
        var container = mContainer[itemTransform];
        container["NameBtn"]["Text"].Text.text = pointInfo.GetName();
        // For ModID 0, Name holds a numeric localization ID as text, and it is edited through the
        // localization panel. A non-numeric Name parses to 0.
        if (pointInfo.ModID == 0)
        {
            container["NameBtn"].SetButtonOnClick(() =>
            {
                Action<int> callback = (id) =>
                {
                    pointInfo.Name = id.ToString();
                    container["NameBtn"]["Text"].Text.text = LocalizationManager.Instance.GetText(pointInfo.Name);
                };
                int.TryParse(pointInfo.Name, out int cId);
                UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization, cId, callback);
            });
        }
        else
        {
            // For any other mod, Name is free text edited directly.
            container["NameBtn"].SetButtonOnClick(() =>
            {
                Action<string> callback = (value) =>
                {
                    pointInfo.Name = value;
                    container["NameBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(pointInfo.Name, callback, TMP_InputField.LineType.MultiLineSubmit));
            });
        }
        container["IDBtn"]["Text"].Text.text = pointInfo.ID;
        container["IDBtn"].SetButtonOnClick(() =>
        {
            Action<string> callback = (value) =>
            {
                // Input that is empty or equal to the current ID is ignored. Otherwise the final
                // ID comes from Util.CheckInfoID with the point's ModID.
                if (value.Length > 0 && !string.Equals(value, pointInfo.ID))
                {
                    string id = Util.CheckInfoID(value, pointInfo.ModID);
                    // If that ID is free, the entry is re-keyed by removing the old key, storing
                    // under the new one and updating the object. If it is taken, a prompt is shown
                    // and nothing changes.
                    if (PointStoreModel.Instance.GetAccumulatePointInfo(id) == null )
                    {
                        PointStoreModel.Instance.AccumulatePointInfoMap.Remove(pointInfo.ID);
                        PointStoreModel.Instance.AccumulatePointInfoMap[id] = pointInfo;
                        pointInfo.ID = id;
                    }
                    else
                    {
                        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                        {
                            Content = "已存在同ID的积分类型",
                            Buttons = PromptButton.Yes,
                            YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                        });
                    }
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", pointInfo.ID, TMP_InputField.LineType.MultiLineSubmit, callback));
        });
        container["DeleteBtn"].SetButtonOnClick(() =>
        {
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    // Deletion happens only after Yes, and the rows are rebuilt from the map.
                    PointStoreModel.Instance.AccumulatePointInfoMap.Remove(pointInfo.ID);
                    UpdateItemList();
                }
            };
            string content = LocalizationManager.Instance.Format("是否确定要删除 {0}？", pointInfo.Name);
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = content,
                Callback = callback,
                Buttons = PromptButton.Yes | PromptButton.No,
            });
        });
    }

    void OnAddBtn()
    {
        Action<string> callback = (value) =>
        {
            // Same ID rules as renaming: empty input is ignored and a taken ID shows a prompt.
            if (value.Length == 0) return;
            string id = Util.CheckInfoID(value, ModManager.CurModID);
            if (PointStoreModel.Instance.GetAccumulatePointInfo(id) == null)
            {
                var newPoint = new AccumulatePointInfo
                {
                    ID = id,
                    ModID = ModManager.CurModID,
                };
                // A new point under mod 0 gets Name "-1" as its localization ID text. Others get a
                // default plain name.
                if (newPoint.ModID == 0)
                {
                    newPoint.Name = "-1";
                }
                else
                {
                    newPoint.Name = "未命名";
                }
                PointStoreModel.Instance.AccumulatePointInfoMap[id] = newPoint;
                
                UpdateItemList();
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = "已存在同ID的积分类型",
                    Buttons = PromptButton.Yes,
                    YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                });
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, callback));
    }

    void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    
}

/*
 * Generic dropdown-style list that shows one row per value of type T and passes the clicked value
 * to a callback. Callers fill the static Args through SetArgs. C# keeps that static storage
 * separately for each closed type T, so the int and string subclasses have separate arguments.
 * Show anchors and sizes the root and then builds the rows. Rows are reused across openings, and a
 * map from each row's instance ID to its value decides what a click returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

/// <summary>
/// Integer variant that adds no behavior of its own.
/// </summary>
public class PanelIntItemSelection : PanelItemSelectionBase<int>
{

}
public class PanelItemSelectionBase<T> : PanelBase
{
    private static UIArgs Args = null;
    internal class UIArgs
    {
        public UIDirection AnchorFlag;
        public Vector2 ScreenPos;
        public float ItemWidth;
        public List<T> ItemList;
        public Func<T, string> ShowFunc;
        public Action<T> Callback;
    }

    public static void SetArgs(UIDirection anchorFlag, Vector2 screenPos, float itemWidth, List<T> itemList, Func<T, string> showFunc, Action<T> callback)
    {
        if(PanelItemSelectionBase<T>.Args == null)
        {
            PanelItemSelectionBase<T>.Args = new UIArgs
            {
                ItemList = new List<T>(),
            };
        }
        PanelItemSelectionBase<T>.Args.AnchorFlag = anchorFlag;
        PanelItemSelectionBase<T>.Args.ScreenPos = screenPos;
        PanelItemSelectionBase<T>.Args.ItemWidth = itemWidth;
        PanelItemSelectionBase<T>.Args.ShowFunc = showFunc;
        PanelItemSelectionBase<T>.Args.Callback = callback;
        PanelItemSelectionBase<T>.Args.ItemList.Clear();
        // The items are copied into the panel's own list, so later changes to the caller's list do
        // not affect the rows shown.
        PanelItemSelectionBase<T>.Args.ItemList.AddRange(itemList);
    }

    public ItemList mItemList;

    private Dictionary<int, T> UIValueMap;

    public override void Init(params object[] args)
    {
        this.UIValueMap = DictionaryPool<int, T>.Get();
        this.mItemList.Init();
        this.mContainer["Button"].SetButtonOnClick(this.OnCancel);
    }

    public override void Show(params object[] args)
    {
        RectTransform root = this.mContainer["Root"].rectTransform;
        // TopLeft pins the root's top-left corner and the list grows to the right; any other flag
        // pins the top-right corner and the list grows to the left.
        if (PanelItemSelectionBase<T>.Args.AnchorFlag == UIDirection.TopLeft)
        {
            root.anchorMin = new Vector2(0, 1);
            root.anchorMax = new Vector2(0, 1);
            root.pivot = new Vector2(0, 1);
        }
        else
        {
            root.anchorMin = Vector2.one;
            root.anchorMax = Vector2.one;
            root.pivot = Vector2.one;
        }
        SetRootPositionAccordingToPosition(PanelItemSelectionBase<T>.Args.ScreenPos, PanelItemSelectionBase<T>.Args.AnchorFlag == UIDirection.TopLeft ? UIDirection.RightDown : UIDirection.LeftDown);

        root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Args.ItemWidth);
        // Height is row height times item count plus 6, clamped to 50 to 250. For example, 30px
        // rows give 156 for 5 items and 250 for 10 items.
        float height = (this.mItemList.m_template as RectTransform).rect.height * PanelItemSelectionBase<T>.Args.ItemList.Count + 6;
        height = Mathf.Clamp(height, 50, 250);
        root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        ShowList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        this.mItemList.Clear();
        // Drops the items and delegates so the static Args holds no references to them once the
        // panel is hidden.
        PanelItemSelectionBase<T>.Args.ItemList.Clear();
        PanelItemSelectionBase<T>.Args.ShowFunc = null;
        PanelItemSelectionBase<T>.Args.Callback = null;
    }

    public override void UnInit()
    {
        DictionaryPool<int, T>.Recycle(UIValueMap);
    }


    private TransformContainer GetItem(int index)
    {
        // Reuses the existing row at this index when there is one; otherwise a new row is
        // instantiated.
        if (this.mItemList.Count > index)
            return this.mContainer[this.mItemList.GetItem(index)];
        else
            return this.mContainer[this.mItemList.InstantiateItem()];
    }

    private void ShowList()
    {
        for (int i = 0; i < PanelItemSelectionBase<T>.Args.ItemList.Count; ++i)
        {
            TransformContainer container = this.GetItem(i);
            container["Text"].TextMeshProUGUI.text = PanelItemSelectionBase<T>.Args.ShowFunc(PanelItemSelectionBase<T>.Args.ItemList[i]);
            int id = container.transform.GetInstanceID();
            // The click handler is bound only the first time a row is used. It looks up the value
            // at click time, so updating the map below is enough for reused rows.
            if(!this.UIValueMap.ContainsKey(id))
            {
                container.SetButtonOnClick(delegate ()
                {
                    if (this.UIValueMap.TryGetValue(id, out T value))
                    {
                        PanelItemSelectionBase<T>.Args.Callback(value);
                        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                    }
                });
            }
            this.UIValueMap[id] = PanelItemSelectionBase<T>.Args.ItemList[i];
        }
        // Removes rows beyond the current item count that are left over from a longer earlier
        // list.
        this.mItemList.TrimItem(PanelItemSelectionBase<T>.Args.ItemList.Count);
    }

}

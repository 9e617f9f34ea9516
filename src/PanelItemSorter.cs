/*
 * Lets the user reorder item sort criteria by dragging rows and flip each row's direction, then
 * returns the list through a callback. Show copies either the passed list or the defaults into a
 * pooled working list. Amount options stay in that list but are never displayed, so display
 * indices differ from list indices, and ToListIndex converts between them. Reset restores the
 * defaults, and confirming passes the working list to the callback and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PanelItemSorter : PanelBase
{

    [SerializeField]
    DynamicItemList m_SortOptionItemList;
    List<ItemSortOption> m_SortOptionList;
    System.Action<List<ItemSortOption>> m_Callback;

    public override void Init(params object[] args)
    {
        this.mContainer["Button"].SetButtonOnClick(this.OnCancel);
        this.mContainer["CancelBtn"].SetButtonOnClick(this.OnCancel);
        this.mContainer["ResetBtn"].SetButtonOnClick(this.OnResetBtn);
        this.mContainer["ConfirmBtn"].SetButtonOnClick(this.OnConfirm);
        // Row contents are filled by OnOptionItemUpdate on every refresh, while
        // OnOptionItemInstantiate wires the drag and button handlers once per created row.
        m_SortOptionItemList.Init(DynamicItemList.UIDataType.Generic, OnOptionItemUpdate);
        m_SortOptionItemList.onDynamicItemInstantiate += OnOptionItemInstantiate;

        m_SortOptionList = ListPool<ItemSortOption>.Get();
    }

    public override void Show(params object[] args)
    {
        m_SortOptionList.Clear();
        // Show expects args[0] to be the clicked button used for placement, args[1] the current
        // options or null for the defaults, and args[2] the confirm callback.
        RectTransform clickedBtn = args[0] as RectTransform;
        List<ItemSortOption> sortOptionList = args[1] as List<ItemSortOption>;
        m_Callback = args[2] as System.Action<List<ItemSortOption>>;
        if (sortOptionList == null)
        {
            ItemSorter.CopyDefaultOptionTo(m_SortOptionList);
        }
        else
        {
            m_SortOptionList.AddRange(sortOptionList);
        }

        UpdateOptionList();
        this.SetChildPositionRelativeToTarget(UIDirection.TopRight, UIDirection.TopLeft, clickedBtn, 1);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {
        ListPool<ItemSortOption>.Recycle(m_SortOptionList);
    }

    private void UpdateOptionList()
    {
        List<ItemSortOption> optionList;
        using (ListPool<ItemSortOption>.Block(out optionList))
        {
            foreach (ItemSortOption option in m_SortOptionList)
            {
                // Amount options are left out of the display only; they remain in m_SortOptionList
                // and reach the callback.
                if (option.SortBy != ItemSortBy.Amount)
                {
                    optionList.Add(option);
                }
            }

            m_SortOptionItemList.SetDataList(optionList);
        }
        m_SortOptionItemList.UpdateList();
    }

    private void OnOptionItemUpdate(Transform itemTransform, int index)
    {
        if(!m_SortOptionItemList.TryGetData(index, out ItemSortOption option)) return;
        TransformContainer container = this.mContainer[itemTransform];
        UpdateOptionItem(container, option);

        var dropTarget = container.GetComponent<DropTarget>();
        var dragHandle = container["DragHandle"].GetComponent<DraggableItem>();
        // The drop target and the drag handle both carry the display index, which onEndDrag
        // compares against.
        dropTarget.Index = dragHandle.Index = index;
    }

    private void OnOptionItemInstantiate(Transform itemTransform)
    {
        TransformContainer container = this.mContainer[itemTransform];
        var dropTarget = container.GetComponent<DropTarget>();
        var dragHandle = container["DragHandle"].GetComponent<DraggableItem>();
        // Tagging both with this list's instance ID groups together the drag sources and drop
        // targets of this list.
        dropTarget.ParentID = dragHandle.ParentID = m_SortOptionItemList.GetInstanceID();
        dragHandle.onDragHandleInit = (GameObject handle) =>
        {
            // The row's index is looked up when the event fires, because a row can hold different
            // data after refreshes.
            if(!m_SortOptionItemList.TryGetItemIndex(itemTransform, out int index)) return;
            if(!m_SortOptionItemList.TryGetData(index, out ItemSortOption sortOption)) return;
            TransformContainer dragHandleContainer = this.Container[handle.transform];
            UpdateOptionItem(dragHandleContainer, sortOption);
        };
        dragHandle.onEndDrag = delegate (DropTarget targetItem)
        {
            if(!m_SortOptionItemList.TryGetItemIndex(itemTransform, out int currentIndex)) return;
            if(!m_SortOptionItemList.TryGetData(currentIndex, out ItemSortOption sortOption)) return;
            if(targetItem.Index == currentIndex) return;

            // The option is removed first, and the target display index is then mapped against the
            // shortened list before the option is inserted.
            m_SortOptionList.RemoveAt(ToListIndex(currentIndex));
            m_SortOptionList.Insert(ToListIndex(targetItem.Index), sortOption);
            UpdateOptionList();
        };
        container["SortDirectionBtn"].SetButtonOnClick(delegate
        {
            /*取得index*/
            if(!m_SortOptionItemList.TryGetItemIndex(itemTransform, out int currentIndex)) return;
            if(!m_SortOptionItemList.TryGetData(currentIndex, out ItemSortOption sortOption)) return;
            // Maps direction value 0 to 1 and value 1 to 0.
            sortOption.Direction = (SortDirection)(1 - (int)sortOption.Direction);
            // The option is written back to both the working list and the displayed data, and then
            // only this row is redrawn instead of the whole list.
            m_SortOptionList[ToListIndex(currentIndex)] = sortOption;
            m_SortOptionItemList.SetDataAtIndex(currentIndex, sortOption);
            UpdateOptionItem(container, sortOption);
        });
    }

    // Maps a display index to its index in m_SortOptionList, skipping Amount options.
    private int ToListIndex(int displayIndex)
    {
        // Holds the position just after the last non-Amount entry seen, which becomes the result
        // when displayIndex runs past the shown options.
        int listIndex = 0;
        for (int i = 0; i < m_SortOptionList.Count; i++)
        {
            if (m_SortOptionList[i].SortBy == ItemSortBy.Amount) continue;
            // Counts down over non-Amount entries only. For example, with [Name, Amount, Type] and
            // display index 1, the loop skips Amount and returns 2.
            if (displayIndex-- == 0) return i;
            listIndex = i + 1;
        }
        // A display index past the last shown option maps to just after the last non-Amount entry,
        // or to 0 when there are none.
        return listIndex;
    }

    private void UpdateOptionItem(TransformContainer container, ItemSortOption sortOption)
    {
        container["SortBy"].TextMeshProUGUI.text = SingletonMonoBehaviour<ItemModel>.Instance.GetNameOfSortBy(sortOption.SortBy);
        // The arrow keeps rotation 0 for ascending and is turned 180 degrees for descending.
        if (sortOption.Direction == SortDirection.Ascending)
        {
            container["arrow"].transform.localEulerAngles = Vector3.zero;
        }
        else
        {
            container["arrow"].transform.localEulerAngles = new Vector3(0, 0, 180);
        }
        container["SortDirection"].TextMeshProUGUI.text = SingletonMonoBehaviour<ItemModel>.Instance.GetNameOfSortDirection(sortOption.Direction);

    }


    private void OnResetBtn()
    {
        m_SortOptionList.Clear();
        ItemSorter.CopyDefaultOptionTo(m_SortOptionList);
        UpdateOptionList();
    }
    public override void OnConfirm()
    {
        // Hands over the pooled working list itself, which is recycled in UnInit.
        m_Callback(m_SortOptionList);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}

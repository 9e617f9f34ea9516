/*
 * Shows a long data list in a scrolling UI view while keeping alive only the items for the visible
 * lines plus a few cached lines, reusing them from a pool as the content moves. Init fixes the
 * data type and bind callback and must come before SetDataList, which accepts only data of that
 * type; UpdateList then records the count and flags a rebuild. LateUpdate measures cells and the
 * page after layout. Update waits until that is done, then places items, applies deferred scrolls,
 * slides the live window and raises selection events. ItemIndexMap maps each placed transform back
 * to its data index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DynamicItemList : MonoBehaviour
{
    public enum Direction
    {
        Vertical,
        Horiziontal
    }

    public enum UIDataType
    {
        Int,
        String,
        Generic
    }

    /// <summary>
    /// Inactive item transforms kept for reuse. GetNewItem takes from here before cloning the
    /// template, and RecycleItem puts items back without unparenting them.
    /// </summary>
    private readonly Queue<Transform> m_PoolingTransforms = new Queue<Transform>();

    /**************************列表的基本设置***************************/
    [Header("列表的基本设置")]
    [SerializeField]
    private Transform m_content_root;
    [SerializeField]
    private Transform m_template;
    /// <summary>
    /// Cells per line: these are columns when scrolling vertically and rows when scrolling
    /// horizontally. SetPageSize divides the available width or height by it, and index math
    /// elsewhere groups indices into lines of this size.
    /// </summary>
    [SerializeField] private int m_cell_count_eachline = 1;
    /// <summary>
    /// Live items in data-index order, so entry i shows data index m_last_start_index + i. Every
    /// window update keeps this alignment by removing items at one end and adding them at the
    /// other.
    /// </summary>
    [SerializeField]
    private List<Transform> m_UsingTransList;
    public int SelectedIndex { get; private set; }
    /// <summary>
    /// Counts live item transforms, not data entries; DataCount gives the data count.
    /// </summary>
    public int Count
    {
        get
        {
            if (m_UsingTransList != null)
            {
                return m_UsingTransList.Count;
            }

            return 0;
        }
    }
    /// <summary>
    /// Extra lines kept alive before and after the visible page, so the window holds m_page_count +
    /// m_cell_count_eachline * m_cache_count * 2 items. Example: 5 visible lines of 2 cells with
    /// cache 1 gives 10 + 4 = 14 items.
    /// </summary>
    [Range(1, 5)]
    [SerializeField] private int m_cache_count = 1;

    /// <summary>
    /// Set once in Init. Each SetDataList and TryGetData overload does nothing or returns false
    /// unless this matches its kind.
    /// </summary>
    private UIDataType DataType;
    /// <summary>
    /// Written whenever an item is placed for a data index. Recycling does not remove an entry; the
    /// entry is overwritten when that transform is placed again.
    /// </summary>
    private Dictionary<Transform, int> ItemIndexMap = null;
    private IList m_DataList;

    /// <summary>
    /// Runs only once; later calls return at once. The action receives each item and its data index
    /// whenever the item is bound to data.
    /// </summary>
    public void Init(UIDataType dataType, System.Action<Transform,int> action)
    {
        if (m_Inited)
        {
            return;
        }
        m_Inited = true;
        DataType = dataType;
        // The template stays a hidden prototype, so clones made from it start inactive too.
        m_template.gameObject.SetActive(false);

        // Defers all sizing to LateUpdate, after layout has given the viewport its real size.
        m_NeedsResizePage = true;
        m_dynamic_init_action = action;
        
        var templateTran = m_template as RectTransform;
        // A top-left anchor and pivot let the anchoredPosition from GetContentPosByIndex be
        // measured from the content's top-left corner. When stretching horizontally, SetPageSize
        // sets the anchors instead.
        if (!m_StretchHorizontal)
        {
            templateTran.anchorMin = new Vector2(0, 1);
            templateTran.anchorMax = new Vector2(0, 1);
            templateTran.pivot = new Vector2(0, 1);
        }
        // Layout components would override the positions and content size set by this class, so
        // they are switched off.
        GridLayoutGroup grid = transform.GetComponentInChildren<GridLayoutGroup>();
        if (grid != null)
        {
            grid.enabled = false;
        }
        ContentSizeFitter _content_fitter = transform.GetComponentInChildren<ContentSizeFitter>();
        if (_content_fitter != null)
        {
            _content_fitter.enabled = false;
        }

        if (ItemIndexMap == null)
        {
            ItemIndexMap = new Dictionary<Transform, int>();
        }
        else
        {
            ItemIndexMap.Clear();
        }
    }

    /// <summary>
    /// Only sets a flag: the page is measured again in the next LateUpdate, and Update pauses until
    /// then.
    /// </summary>
    public void ResetPageSize()
    {
        m_NeedsResizePage = true;
    }

    private Vector2 m_cell_size;

    /// <summary>
    /// Measures the viewport, or this object when there is no ScrollRect, then derives the cell
    /// size and how many cells fit on one page, then resizes the content. Only the cross-axis cell
    /// size is computed; the size along the scroll axis comes from the template.
    /// </summary>
    public void SetPageSize()
    {
        if (m_ScrollRect != null)
        {
            m_page_size = new Vector2(m_ScrollRect.viewport.rect.width, m_ScrollRect.viewport.rect.height);
        }
        else
        {
            m_page_size = new Vector2((transform as RectTransform).rect.width, (transform as RectTransform).rect.height);
        }
        var templateTran = m_template as RectTransform;
        if (m_direction == Direction.Vertical)
        {
            // Width shared among the cells after padding and gaps. Example: page 500, padding 10
            // and 10, spacing 20, 3 per line gives (500 - 20 - 40) / 3 ≈ 146.7.
            var items_size = new Vector2((m_page_size.x - mPadding.left - mPadding.right - mSpacing.x * (m_cell_count_eachline - 1)) / m_cell_count_eachline, templateTran.rect.height);
            m_cell_size = items_size;
            // A single stretched column keeps its width through anchors and padding offsets
            // instead of a fixed size, so it follows later viewport changes.
            if (m_cell_count_eachline == 1 && m_StretchHorizontal)
            {
                templateTran.anchorMax = new Vector2(1f, 1f);
                templateTran.offsetMin = new Vector2(mPadding.left, templateTran.offsetMin.y);
                templateTran.offsetMax = new Vector2(-mPadding.right, templateTran.offsetMax.y);
                templateTran.pivot = new Vector2(0f, 1f);
            }
            else
            {
                // Live and pooled items are resized as well, so reused items match the new width.
                templateTran.sizeDelta = items_size;
                foreach (var trans in m_UsingTransList)
                {
                    (trans as RectTransform).sizeDelta = items_size;
                }

                foreach (var trans in m_PoolingTransforms)
                {
                    (trans as RectTransform).sizeDelta = items_size;
                }
            }
            // A partly visible line counts only if more than one spacing gap of it shows. Example
            // with cell 100 and spacing 10: a 500 page leaves 60 > 10, giving 5 lines; a 450 page
            // leaves exactly 10, giving 4 lines. The line count is then multiplied by cells per
            // line.
            if (m_page_size.y % (m_cell_size.y + mSpacing.y) > mSpacing.y)
            {
                m_page_count = Mathf.CeilToInt(m_page_size.y / (m_cell_size.y + mSpacing.y)) * m_cell_count_eachline ;
            }
            else
            {
                m_page_count = (int)(m_page_size.y / (m_cell_size.y + mSpacing.y)) * m_cell_count_eachline;
            }
        }
        else
        {
            // Mirrors the vertical case: the height is shared among the rows, and the width comes
            // from the template.
            var items_size = new Vector2(templateTran.rect.width, (m_page_size.y - mPadding.top - mPadding.bottom - mSpacing.y * (m_cell_count_eachline - 1)) / m_cell_count_eachline);
            m_cell_size = items_size;
            
            templateTran.sizeDelta = items_size;
            foreach (var trans in m_UsingTransList)
            {
                (trans as RectTransform).sizeDelta = items_size;
            }

            foreach (var trans in m_PoolingTransforms)
            {
                (trans as RectTransform).sizeDelta = items_size;
            }

            if (m_page_size.x % (m_cell_size.x + mSpacing.x) > mSpacing.x)
            {
                m_page_count = Mathf.CeilToInt(m_page_size.x / (m_cell_size.x + mSpacing.x)) * m_cell_count_eachline;
            }
            else
            {
                m_page_count = (int)(m_page_size.x / (m_cell_size.x + mSpacing.x)) * m_cell_count_eachline;
            }
        }
        UpdateContentSize();
    }

    /// <summary>
    /// Takes a data index and returns its live transform, or null when the index is outside the
    /// current window.
    /// </summary>
    public Transform GetItem(int index)
    {
        index -= m_last_start_index;
        if (index >= 0 && m_UsingTransList.Count > index)
        {
            return m_UsingTransList[index];
        }
        else
            return null;
    }
    /// <summary>
    /// Takes a position within the live list, not a data index.
    /// </summary>
    public Transform GetItemInList(int index)
    {
        if (index >= 0 && m_UsingTransList.Count > index)
        {
            return m_UsingTransList[index];
        }
        else
            return null;
    }

    /// <summary>
    /// Pooled items are used before cloning. Passing false leaves the item inactive so the caller
    /// can bind and place it first.
    /// </summary>
    private Transform GetNewItem(bool active)
    {
        Transform trans;
        if (m_PoolingTransforms.Count > 0)
        {
            trans = m_PoolingTransforms.Dequeue();
        }
        else
        {
            trans = Instantiate(m_template);
        }
        if (active)
        {
            trans.gameObject.SetActive(true);
        }
        return trans;
    }

    /// <summary>
    /// Pooled items stay parented under the content; only their active state changes.
    /// </summary>
    private void RecycleItem(Transform item, bool hide = true)
    {
        m_PoolingTransforms.Enqueue(item);
        if (hide)
        {
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds an item to the live list, either at the end or at index. Inserting also moves the item
    /// in the hierarchy so sibling order matches list order: before the old first item for index 0,
    /// otherwise right after its predecessor. Callers inside this class pass -1 and false.
    /// </summary>
    public Transform InstantiateItem(int index = -1, bool active = true)
    {
        Transform item = GetNewItem(active);
        if (m_content_root != null)
        {
            item.SetParent(m_content_root, false);
        }
        else
        {
            item.SetParent(transform, false);
        }
        item.SetAsLastSibling();
        if (index != -1)
        {
            m_UsingTransList.Insert(index, item);
            if (index == 0)
            {
                if (m_UsingTransList.Count != 1)
                    item.SetSiblingIndex(m_UsingTransList[1].GetSiblingIndex());
            }
            else
            {
                item.SetSiblingIndex(m_UsingTransList[index - 1].GetSiblingIndex() + 1);
            }
        }
        else
        {
            m_UsingTransList.Add(item);
        }
        // Resets the item to the template's position; callers that show data set anchoredPosition
        // afterwards.
        item.localPosition = m_template.localPosition;
        return item;
    }
    /// <summary>
    /// Used when scrolling back. The caller positions, binds and activates the item; sibling order
    /// is left unchanged.
    /// </summary>
    private Transform NewItemAtStart()
    {
        Transform item = GetNewItem(false);
        if (m_content_root != null)
        {
            item.SetParent(m_content_root, false);
        }
        else
        {
            item.SetParent(transform, false);
        }
        item.localPosition = m_template.localPosition;
        m_UsingTransList.Insert(0, item);
        return item;
    }
    /// <summary>
    /// Used when scrolling forward, with the same contract as NewItemAtStart.
    /// </summary>
    private Transform NewItemAtEnd()
    {
        Transform item = GetNewItem(false);
        if (m_content_root != null)
        {
            item.SetParent(m_content_root, false);
        }
        else
        {
            item.SetParent(transform, false);
        }
        item.localPosition = m_template.localPosition;
        m_UsingTransList.Add(item);
        return item;
    }

    /// <summary>
    /// Removes an item by list position and ignores positions past the end. onItemRecycle runs
    /// before the item is hidden and pooled.
    /// </summary>
    private void InternalRemoveItem(int index)
    {
        if (m_UsingTransList.Count > index)
        {
            var val = m_UsingTransList[index];
            m_UsingTransList.RemoveAt(index);
            onItemRecycle?.Invoke(val);
            RecycleItem(val);
        }
    }
    /// <summary>
    /// Removes the item for a data index from the view and shifts later items up. Only
    /// m_total_count changes; m_DataList is left as it is. An index at or below the window end
    /// loses its live item (the first live item if the index is before the window), and ReorderItem
    /// repositions from there. A later index only shrinks the content.
    /// </summary>
    public void RemoveItem(int index)
    {
        if (index == -1 || index >= m_total_count)
        {
            return;
        }
        m_total_count--;
        if (index <= m_last_start_index + m_page_count + m_cell_count_eachline * m_cache_count * 2 - 1)
        {
            var key = index - m_last_start_index;
            if (key < 0)
                key = 0;
            Transform i = m_UsingTransList[key];
            m_UsingTransList.RemoveAt(key);
            onItemRecycle?.Invoke(i);
            RecycleItem(i);
            // Remaining items are moved, not rebound; only items created to refill the window run
            // the init action.
            ReorderItem(index);
        }
        else
        {
            UpdateContentSize();
        }
    }
    /// <summary>
    /// Returns the data index that was removed, or -1 when the transform is not live, in which case
    /// nothing changes.
    /// </summary>
    public int RemoveItem(Transform trans, bool hide = true)
    {
        int index = FindItem(trans);
        RemoveItem(index);
        return index;
    }

    /// <summary>
    /// Converts a live-list position into a data index; -1 means the transform is not live.
    /// </summary>
    public int FindItem(Transform trans)
    {
        int index = m_UsingTransList.IndexOf(trans);
        if(index!=-1)
            index += m_last_start_index;
        return index;
    }

    /// <summary>
    /// Before the first sizing, the target is stored and ScrollTo runs in a later Update.
    /// </summary>
    public void LookatByIdx(int idx)
    {
        if (idx < 0)
            idx = 0;
        if (!m_NeedsResizePage)
        {
            ScrollTo(idx);
        }
        else
        {
            m_IsScrolling = true;
            m_ScrollTargetIndex = idx;
        }
    }

    /// <summary>
    /// Works on the vertical axis only. It moves the content the least amount needed to bring the
    /// item fully into view, and leaves the content alone when the item is already visible.
    /// </summary>
    private void ScrollTo(int idx)
    {
        if (m_ScrollRect == null)
        {
            return;
        }
        float destination = GetContentPosByIndex(idx).y;
        float differnce = destination - m_cell_size.y;
        var content = m_content_root as RectTransform;
        // If the item's top is above the viewport top, its top is aligned with padding.top.
        if (destination + content.anchoredPosition.y > -mPadding.top)
        {
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, -mPadding.top - destination);
        }
        else if (differnce + content.anchoredPosition.y < -m_page_size.y + mPadding.bottom)
        {
            // If the item's bottom is below the viewport, its bottom is aligned with the page
            // bottom minus padding. Example: one per line, cell 100, spacing 10, padding 10 each,
            // page 500. Index 10 sits at y -1110, so its bottom is -1210, and content y becomes
            // -490 + 1210 = 720.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, -m_page_size.y + mPadding.bottom - differnce);
        }
    }

    /// <summary>
    /// Reads the data count; call it after SetDataList. An empty list recycles every live item at
    /// once and, when there is a ScrollRect, collapses the content. Otherwise the rebuild waits for
    /// the next Update or LateUpdate.
    /// </summary>
    public void UpdateList(bool resetPos = false)
    {
        m_total_count = m_DataList != null ? m_DataList.Count : 0;
        if (m_total_count == 0)
        {
            if (m_ScrollRect != null)
            {
                var content = m_content_root as RectTransform;
                if (m_direction == Direction.Vertical)
                {
                    content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
                }
                else
                {
                    content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
                }
            }

            foreach (var item in m_UsingTransList)
            {
                onItemRecycle?.Invoke(item);
                RecycleItem(item);
            }
            m_UsingTransList.Clear();
        }
        else
        {
            m_NeedsUpdateItems = true;
        }
        if (resetPos)
            ResetContentPosition();
    }

    /// <summary>
    /// Scrolls back to the start and cancels inertia; does nothing without a ScrollRect.
    /// </summary>
    public void ResetContentPosition()
    {
        if (m_ScrollRect == null)
        {
            return;
        }
        var content = m_content_root as RectTransform;
        content.anchoredPosition = Vector2.zero;
        m_ScrollRect.StopMovement();
    }

    public void StopMovement()
    {
        m_ScrollRect?.StopMovement();
    }

    /// <summary>
    /// Content length along the scroll axis is the padding plus one cell and gap per line, less the
    /// trailing gap. Example: 7 items, 2 per line, cell 100, spacing 10, padding 5 and 5 gives 10 +
    /// 110 * 4 - 10 = 440. UpdateContentSize computes the same value.
    /// </summary>
    public void SetContentSize()
    {
        var content = m_content_root as RectTransform;
        Vector2 page_size;
        if (m_direction == Direction.Vertical)
        {
            page_size = new Vector2(m_page_size.x, mPadding.top + mPadding.bottom + (m_cell_size.y + mSpacing.y) * Mathf.CeilToInt(m_total_count/(float)m_cell_count_eachline) - mSpacing.y);
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, page_size.y);
        }
        else
        {
            page_size = new Vector2(mPadding.left + mPadding.right + (m_cell_size.x + mSpacing.x) * Mathf.CeilToInt(m_total_count/(float)m_cell_count_eachline) - mSpacing.x, m_page_size.y);
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, page_size.x);
        }
    }

    /// <summary>
    /// Skips the frame while a resize is pending, so nothing is placed with stale cell sizes. Steps
    /// run in this order: rebuild, deferred scroll, window slide, then the selection event.
    /// </summary>
    void Update()
    {
        if (m_NeedsResizePage)
        {
            return;
        }

        if (m_NeedsUpdateItems)
        {
            SetContentSize();
            UpdateDynamicItems();
            m_NeedsUpdateItems = false;
        }
        if (m_IsScrolling)
        {
            m_IsScrolling = false;
            ScrollTo(m_ScrollTargetIndex);
        }
        UpdateScrolledItems();
        if (m_IsItemSwitching)
        {
            m_IsItemSwitching = false;
            onItemSelected?.Invoke(SelectedIndex);
        }
    }

    /// <summary>
    /// Runs after layout, so the viewport rect is current when the page is measured. A pending
    /// rebuild is then done in the same frame.
    /// </summary>
    void LateUpdate()
    {
        if (m_NeedsResizePage)
        {
            m_NeedsResizePage = false;
            SetPageSize();
            if (m_NeedsUpdateItems)
            {
                SetContentSize();
                UpdateDynamicItems();
                m_NeedsUpdateItems = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the window from the current scroll position. It reuses live items by offset, clones
    /// more when there are too few, binds and positions each item, then recycles any surplus at the
    /// end. Every item in the window runs the init action, not only new ones.
    /// </summary>
    private void UpdateDynamicItems()
    {
        m_last_start_index = GetStartIndexByPos();
        var cur_idx = m_last_start_index;
        // The window ends after the visible items plus cache lines on both sides, clamped to the
        // last data index.
        m_last_end_index = m_last_start_index + m_page_count + m_cell_count_eachline * m_cache_count * 2 - 1;
        if (m_last_end_index > m_total_count - 1)
        {
            m_last_end_index = m_total_count - 1;
        }
        while (cur_idx <= m_last_end_index)
        {
            var index = cur_idx - m_last_start_index;
            if (index < 0)
            {
                cur_idx++;
                continue;
            }
            Transform item;
            if (index < m_UsingTransList.Count)
            {
                item = m_UsingTransList[index];
                ItemIndexMap[item] = cur_idx;
            }
            else
            {
                item = InstantiateItem(-1, false);
                ItemIndexMap[item] = cur_idx;
                onDynamicItemInstantiate?.Invoke(item);
            }
            m_dynamic_init_action?.Invoke(item, cur_idx);
            if (!item.gameObject.activeSelf)
                item.gameObject.SetActive(true);
            var transform = item as RectTransform;
            Vector2 pos = GetContentPosByIndex(cur_idx);
            transform.anchoredPosition = pos;
            cur_idx++;
        }

        // Items past the filled range, for example after the data shrank, go back to the pool.
        for (int i = m_UsingTransList.Count - 1; i >= cur_idx - m_last_start_index; i--)
        {
            InternalRemoveItem(i);
        }
    }

    public UnityAction<int> onItemSelected;
    public UnityAction<Transform> onItemRecycle;
    public UnityAction<Transform> onDynamicItemInstantiate;
    private Action<Transform, int> m_dynamic_init_action;

    /// <summary>
    /// Slides the window when the first line changes. Moving forward recycles items from the front
    /// and appends new ones; moving backward recycles from the back and prepends. A jump with no
    /// overlap rebuilds fully. Example: window 0..13 with a new start of 4 and a new end of 17
    /// pools four front items and adds 14..17.
    /// </summary>
    private void UpdateScrolledItems()
    {
        int start_idx = GetStartIndexByPos();
        if (start_idx == m_last_start_index)
        {
            return;
        }
        int end_idx = start_idx + m_page_count + m_cell_count_eachline * m_cache_count * 2 - 1;
        if (end_idx > m_total_count - 1)
        {
            end_idx = m_total_count - 1;
        }
        // A new start inside the old window means the content moved forward.
        if (start_idx >= m_last_start_index && start_idx <= m_last_end_index)
        {
            for (int i = 0; i < start_idx - m_last_start_index; i++)
            {
                var trans = m_UsingTransList[0];
                m_UsingTransList.RemoveAt(0);
                onItemRecycle?.Invoke(trans);
                RecycleItem(trans);
            }

            for (int i = m_last_end_index + 1; i <= end_idx; i++)
            {
                Vector2 pos = GetContentPosByIndex(i);
                var item = NewItemAtEnd();
                var transform = item as RectTransform;
                transform.anchoredPosition = pos;
                ItemIndexMap[item] = i;
                m_dynamic_init_action?.Invoke(item,i);
                item.gameObject.SetActive(true);
            }
        }
        else if (end_idx <= m_last_end_index && end_idx >= m_last_start_index)
        {
            // A new end inside the old window means the content moved backward. Prepending runs
            // from high to low index so the list stays in ascending order.
            for (int i = 0; i < m_last_end_index - end_idx; i++)
            {
                var trans = m_UsingTransList[m_UsingTransList.Count - 1];
                m_UsingTransList.RemoveAt(m_UsingTransList.Count - 1);
                onItemRecycle?.Invoke(trans);
                RecycleItem(trans);
            }
            for (int i = m_last_start_index - 1; i >= start_idx; i--)
            {
                Vector2 pos = GetContentPosByIndex(i);
                var item = NewItemAtStart();
                var transform = item as RectTransform;
                transform.anchoredPosition = pos;
                ItemIndexMap[item] = i;
                m_dynamic_init_action?.Invoke(item,i);
                item.gameObject.SetActive(true);
            }
        }
        else
        {
            // With no overlap, UpdateDynamicItems sets the new start and end itself, and the
            // assignments below store the same values.
            UpdateDynamicItems();
        }

        m_last_start_index = start_idx;
        m_last_end_index = end_idx;
    }

    /// <summary>
    /// After a removal, repositions live items from a data index to the window end, fills the
    /// window from the pool and recycles extras. m_last_start_index is kept; only the end is
    /// recomputed.
    /// </summary>
    private void ReorderItem(int startOrderIndex)
    {
        UpdateContentSize();
        var end_idx = m_last_start_index + m_page_count + m_cell_count_eachline * m_cache_count * 2 - 1;
        if (end_idx > m_total_count - 1)
        {
            end_idx = m_total_count - 1;
        }
        while (startOrderIndex <= end_idx)
        {
            var index = startOrderIndex - m_last_start_index;
            if (index < 0)
            {
                startOrderIndex++;
                continue;
            }
            Transform item;
            if (index < m_UsingTransList.Count)
            {
                item = m_UsingTransList[index];
            }
            else
            {
                item = InstantiateItem(-1, false);
                ItemIndexMap[item] = startOrderIndex;
                onDynamicItemInstantiate?.Invoke(item);
                m_dynamic_init_action?.Invoke(item,startOrderIndex);
                item.gameObject.SetActive(true);
            }
            var transform = item as RectTransform;
            Vector2 pos = GetContentPosByIndex(startOrderIndex);
            transform.anchoredPosition = pos;
            startOrderIndex++;
        }

        for (int i = m_UsingTransList.Count - 1; i >= startOrderIndex - m_last_start_index; i--)
        {
            InternalRemoveItem(i);
        }

        m_last_end_index = end_idx;
    }

    /// <summary>
    /// First data index of the window: whole lines scrolled past the top padding, minus the cache
    /// lines, clamped at 0, times cells per line. Returns 0 until cell sizes are known. Example:
    /// content y 560, top 10, cell 100, spacing 10, cache 1, 2 per line: 550 / 110 = 5, minus 1 is
    /// 4, so the start is 8.
    /// </summary>
    private int GetStartIndexByPos()
    {
        int res = 0;
        if (m_cell_size.x != 0 && m_cell_size.y != 0)
        {
            if (m_direction == Direction.Vertical)
            {
                res = (int)(((m_content_root as RectTransform).anchoredPosition.y - mPadding.top) / (m_cell_size.y + mSpacing.y));
                res = res - m_cache_count;
                if (res < 0) res = 0;
            }
            else
            {
                res = (int)((-(m_content_root as RectTransform).anchoredPosition.x - mPadding.left) / (m_cell_size.x + mSpacing.x));
                res = res - m_cache_count;
                if (res < 0) res = 0;
            }
        }
        return res * m_cell_count_eachline;
    }

    private Vector2 GetContentPosByIndex(int index)
    {
        int lineIndex, cellIndex;
        Vector2 pos;
        if (m_direction == Direction.Vertical)
        {
            lineIndex = Mathf.CeilToInt((index + 1) * 1f / m_cell_count_eachline) - 1;
            cellIndex = index % m_cell_count_eachline;
            pos = new Vector2(cellIndex * (m_cell_size.x + mSpacing.x) + mPadding.left, -lineIndex * (m_cell_size.y + mSpacing.y) - mPadding.top);
        }
        else
        {
            cellIndex = Mathf.CeilToInt((index + 1) * 1f / m_cell_count_eachline) - 1;
            lineIndex = index % m_cell_count_eachline;
            pos = new Vector2(cellIndex * (m_cell_size.x + mSpacing.x) + mPadding.left, -lineIndex * (m_cell_size.y + mSpacing.y) - mPadding.top);
        }
        return pos;
    }

    private void UpdateContentSize()
    {
        var content = m_content_root as RectTransform;
        Vector2 page_size;
        if (m_direction == Direction.Vertical)
        {
            page_size = new Vector2(m_page_size.x, mPadding.top + mPadding.bottom + (m_cell_size.y + mSpacing.y) * Mathf.CeilToInt(m_total_count / (float)m_cell_count_eachline) - mSpacing.y);
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, page_size.y);   
        }
        else
        {
            page_size = new Vector2(mPadding.left + mPadding.right + (m_cell_size.x + mSpacing.x) * Mathf.CeilToInt(m_total_count/(float)m_cell_count_eachline) - mSpacing.x, m_page_size.y);
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, page_size.x);
        }
    }

    /// <summary>
    /// Sets the selection without scrolling. With notify, onItemSelected fires in the next Update.
    /// </summary>
    public void SelectItem(int index, bool notify)
    {
        SelectedIndex = index;
        if (notify)
        {
            m_IsItemSwitching = true;
        }
    }

    /// <summary>
    /// Ignored while a selection event or deferred scroll is pending. Wraps from the last index to
    /// 0 and scrolls at once; the event fires in the next Update.
    /// </summary>
    public void SwitchToNextItem()
    {
        if (m_IsItemSwitching || m_IsScrolling)
        {
            return;
        }
        if (SelectedIndex < m_total_count - 1)
        {
            SelectedIndex++;
        }
        else
        {
            SelectedIndex = 0;
        }
        m_IsItemSwitching = true;
        ScrollTo(SelectedIndex);
    }

    /// <summary>
    /// Works like SwitchToNextItem but moves backward, wrapping from 0 to the last index.
    /// </summary>
    public void SwitchToPreviousItem()
    {
        if (m_IsItemSwitching || m_IsScrolling)
        {
            return;
        }
        if (SelectedIndex > 0)
        {
            SelectedIndex--;
        }
        else
        {
            SelectedIndex = m_total_count - 1;
        }
        m_IsItemSwitching = true;
        ScrollTo(SelectedIndex);
    }

    public bool TryGetItemIndex(Transform itemTransform, out int index)
    {
        return ItemIndexMap.TryGetValue(itemTransform, out index);
    }

    /// <summary>
    /// Unity calls this when the rect size changes; both flags force a new measurement and rebuild
    /// in LateUpdate.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        m_NeedsResizePage = true;
        m_NeedsUpdateItems = true;
    }

    /**************************以下为滑动列表设置****************************/
    [Header("以下为滑动列表设置")]
    [SerializeField]
    private ScrollRect m_ScrollRect;
    [SerializeField]
    private Direction m_direction;
    [SerializeField]
    private RectOffset mPadding;//头尾偏移
    [SerializeField]
    private Vector2 mSpacing;//item之间的距离
    [SerializeField]
    private bool m_StretchHorizontal;//水平拉伸
        
    /// <summary>
    /// Viewport size measured in SetPageSize.
    /// </summary>
    private Vector2 m_page_size;
    /// <summary>
    /// Items that fit on one page: a whole number of lines times cells per line.
    /// </summary>
    private int m_page_count;
    /// <summary>
    /// Set from the data count by UpdateList and decremented by RemoveItem; layout uses this value,
    /// not m_DataList.Count.
    /// </summary>
    private int m_total_count;
    /// <summary>
    /// Inclusive data index range of the live items.
    /// </summary>
    private int m_last_start_index;
    private int m_last_end_index;

    private bool m_NeedsResizePage;
    private bool m_NeedsUpdateItems;

    private bool m_Inited;
    private bool m_IsItemSwitching;
    private bool m_IsScrolling;
    private int m_ScrollTargetIndex;

    public int DataCount
    {
        get
        {
            if (m_DataList != null)
            {
                return m_DataList.Count;
            }
            return 0;
        }
    }

    /// <summary>
    /// Clears the data, then empties the view and scrolls back to the start.
    /// </summary>
    public void ClearList()
    {
        m_DataList?.Clear();
        UpdateList(true);
    }

    /// <summary>
    /// Copies the list into the stored data; ignored unless Init chose Int. The view changes only
    /// after UpdateList.
    /// </summary>
    public void SetDataList(List<int> list)
    {
        if (DataType != UIDataType.Int)
        {
            return;
        }
        if (m_DataList == null)
        {
            m_DataList = new List<int>();
        }
        else
        {
            m_DataList.Clear();
        }
        if (list != null)
        {
            (m_DataList as List<int>).AddRange(list);
        }
    }

    /// <summary>
    /// Finds the item's data index through ItemIndexMap, then reads the data at that index.
    /// </summary>
    public bool TryGetData(Transform transform, out int value)
    {
        value = 0;
        if (DataType != UIDataType.Int)
        {
            return false;
        }
        if (m_DataList == null)
        {
            return false;
        }
        if (!TryGetItemIndex(transform, out int index))
        {
            return false;
        }
        if (m_DataList.Count <= index)
        {
            return false;
        }
        value = (m_DataList as List<int>)[index];
        return true;
    }

    public bool TryGetData(int index, out int value)
    {
        value = 0;
        if (DataType != UIDataType.Int)
        {
            return false;
        }
        if (m_DataList == null || m_DataList.Count <= index)
        {
            return false;
        }
        value = (m_DataList as List<int>)[index];
        return true;
    }

    public void SetDataList(List<string> list)
    {
        if (DataType != UIDataType.String)
        {
            return;
        }
        if(m_DataList == null)
        {
            m_DataList = new List<string>();
        }
        else
        {
            m_DataList.Clear();
        }
        if(list != null)
        {
            (m_DataList as List<string>).AddRange(list);
        }
    }

    public bool TryGetData(Transform transform, out string value)
    {
        value = null;
        if (DataType != UIDataType.String)
        {
            return false;
        }
        if (m_DataList == null)
        {
            return false;
        }
        if (!TryGetItemIndex(transform, out int index))
        {
            return false;
        }
        if (m_DataList.Count <= index)
        {
            return false;
        }
        value = (m_DataList as List<string>)[index];
        return true;
    }
    
    public bool TryGetData(int index, out string value)
    {
        value = null;
        if (DataType != UIDataType.String)
        {
            return false;
        }
        if (m_DataList == null || m_DataList.Count <= index)
        {
            return false;
        }
        value = (m_DataList as List<string>)[index];
        return true;
    }
    
    /// <summary>
    /// Ignored unless Init chose Generic; as with the other overloads, the view changes only after
    /// UpdateList.
    /// </summary>
    public void SetDataList<T>(List<T> list)
    {
        if (DataType != UIDataType.Generic)
        {
            return;
        }
        if (m_DataList == null)
        {
            m_DataList = new List<T>();
        }
        else
        {
            m_DataList.Clear();
        }
        if (list != null)
        {
            (m_DataList as List<T>).AddRange(list);
        }
    }

    /// <summary>
    /// Overwrites one entry in place; the view is not refreshed here.
    /// </summary>
    public void SetDataAtIndex<T>(int index, T data)
    {
        if (DataType != UIDataType.Generic)
        {
            return;
        }
        if (m_DataList == null)
        {
            return;
        }
        (m_DataList as List<T>)[index] = data;
    }
    
    public bool TryGetData<T>(Transform transform, out T value)
    {
        if (DataType != UIDataType.Generic)
        {
            value = default;
            return false;
        }
        if (m_DataList == null)
        {
            value = default;
            return false;
        }
        if (!TryGetItemIndex(transform, out int index))
        {
            value = default;
            return false;
        }
        if (m_DataList.Count <= index)
        {
            value = default;
            return false;
        }
        value = (m_DataList as List<T>)[index];
        return true;
    }
    
    public bool TryGetData<T>(int index, out T value)
    {
        if(DataType != UIDataType.Generic)
        {
            value = default;
            return false;
        }
        if(m_DataList == null || m_DataList.Count <= index)
        {
            value = default;
            return false;
        }
        value = (m_DataList as List<T>)[index];
        return true;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A list of rows copied from a hidden template. Init() or Init(null) makes a plain list whose
/// rows the screen creates itself; Init(action) makes a dynamic list that keeps only the rows in
/// view plus a cache margin, fills each through action(row, dataIndex) and reuses rows while
/// scrolling. Rows taken out of use are parked hidden and reused before new copies are made.
/// </summary>
public class ItemList : MonoBehaviour
{
    public enum UIDataType
    {
        Int
    }

    private enum Direction
    {
        Vertical,
        Horizontal
    }

    public Transform m_template;
    /// <summary>
    /// Live rows in order. In a dynamic list m_trans_list[0] shows data index m_start_index.
    /// </summary>
    public List<Transform> m_trans_list = new List<Transform>();

    [SerializeField]
    private Direction m_direction = Direction.Vertical;
    [SerializeField]
    private int m_cell_count_eachline = 1;
    [SerializeField]
    private int m_cache_count = 1;
    [SerializeField]
    private RectOffset mPadding = new RectOffset();
    [SerializeField]
    private Vector2 mSpacing;

    public UnityAction<int> onItemSelected;
    public UnityAction<Transform> onItemRecycle;
    public UnityAction<Transform> onDynamicItemInstantiate;

    public int SelectedIndex { get; private set; } = -1;

    public int Count => m_trans_list.Count;

    private readonly Queue<Transform> m_PoolingTransforms = new Queue<Transform>();
    private Action<Transform, int> m_dynamic_init_action;
    private bool m_IsDynamic;
    private int m_total_count;
    private int m_start_index;
    private Vector2 m_LastContentPosition;
    private bool m_NeedsResizePage = true;
    private Vector2 m_cell_size;
    private Vector2 m_page_size;
    private ScrollRect m_ScrollRect;

    private UIDataType m_UIDataType;
    private Dictionary<int, int> m_IntUIData;

    /// <summary>
    /// Takes out the rows of an earlier fill and hides the template. A non-null action turns the
    /// list dynamic; calling Init again replaces the action.
    /// </summary>
    public void Init(Action<Transform, int> dynamicInitAction = null)
    {
        Clear();
        if (m_template != null && m_template.gameObject.activeSelf)
        {
            m_template.gameObject.SetActive(false);
        }
        m_dynamic_init_action = dynamicInitAction;
        m_IsDynamic = dynamicInitAction != null;
        if (m_IsDynamic)
        {
            // Rows are placed by index, so layout components on the content would fight them.
            GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();
            if (grid != null)
            {
                grid.enabled = false;
            }
            ContentSizeFitter fitter = GetComponentInChildren<ContentSizeFitter>();
            if (fitter != null)
            {
                fitter.enabled = false;
            }
            m_NeedsResizePage = true;
        }
    }

    private Transform ItemRoot
    {
        get
        {
            if (m_template != null && m_template.parent != null)
            {
                return m_template.parent;
            }
            return transform;
        }
    }

    /// <summary>
    /// The scroll view the list sits in, if any.
    /// </summary>
    private ScrollRect ScrollRect
    {
        get
        {
            if (m_ScrollRect == null)
            {
                m_ScrollRect = GetComponentInParent<ScrollRect>();
            }
            return m_ScrollRect;
        }
    }

    private RectTransform Content
    {
        get
        {
            ScrollRect scrollRect = ScrollRect;
            if (scrollRect != null && scrollRect.content != null)
            {
                return scrollRect.content;
            }
            return ItemRoot as RectTransform;
        }
    }

    #region 条目

    private Transform GetNewItem(out bool created)
    {
        created = false;
        while (m_PoolingTransforms.Count > 0)
        {
            Transform pooled = m_PoolingTransforms.Dequeue();
            if (pooled != null)
            {
                return pooled;
            }
        }
        created = true;
        return Instantiate(m_template);
    }

    private void RecycleItem(Transform item, bool destroy)
    {
        onItemRecycle?.Invoke(item);
        if (destroy)
        {
            m_IntUIData?.Remove(item.GetInstanceID());
            Destroy(item.gameObject);
        }
        else
        {
            item.gameObject.SetActive(false);
            m_PoolingTransforms.Enqueue(item);
        }
    }

    private Transform CreateItem(int index, bool active, out bool created)
    {
        Transform item = GetNewItem(out created);
        item.SetParent(ItemRoot, false);
        item.localPosition = m_template.localPosition;
        item.SetAsLastSibling();
        if (index >= 0 && index < m_trans_list.Count)
        {
            item.SetSiblingIndex(m_trans_list[index].GetSiblingIndex());
            m_trans_list.Insert(index, item);
        }
        else
        {
            m_trans_list.Add(item);
        }
        // Not active: the row is shown or hidden as the template is.
        bool shown = active || m_template.gameObject.activeSelf;
        if (item.gameObject.activeSelf != shown)
        {
            item.gameObject.SetActive(shown);
        }
        return item;
    }

    /// <summary>
    /// -1 appends; another index inserts the row at that place in the list. Not active leaves the
    /// row shown or hidden as the template is.
    /// </summary>
    public Transform InstantiateItem(int index = -1, bool active = true)
    {
        return CreateItem(index, active, out _);
    }

    /// <summary>
    /// Leaves exactly count shown rows, reusing the rows already there.
    /// </summary>
    public void InstantiateItemList(int count)
    {
        for (int i = 0; i < count; i++)
        {
            GetOrCreateItem(i);
        }
        TrimItem(count);
    }

    public Transform GetOrCreateItem(int index, bool active = true)
    {
        if (index >= 0 && index < m_trans_list.Count)
        {
            Transform item = m_trans_list[index];
            if (item.gameObject.activeSelf != active)
            {
                item.gameObject.SetActive(active);
            }
            return item;
        }
        return InstantiateItem(-1, active);
    }

    /// <summary>
    /// In a dynamic list the index is a data index and the result is null when that row is not in
    /// view; in a plain list it is the place in the list.
    /// </summary>
    public Transform GetItem(int index)
    {
        if (m_IsDynamic)
        {
            index -= m_start_index;
        }
        return GetItemInList(index);
    }

    public Transform GetItemInList(int index)
    {
        if (index >= 0 && index < m_trans_list.Count)
        {
            return m_trans_list[index];
        }
        return null;
    }

    /// <summary>
    /// Data index of a live row, or -1.
    /// </summary>
    public int FindItem(Transform trans)
    {
        int index = m_trans_list.IndexOf(trans);
        if (index != -1 && m_IsDynamic)
        {
            index += m_start_index;
        }
        return index;
    }

    public bool TryGetItemIndex(Transform itemTransform, out int index)
    {
        index = FindItem(itemTransform);
        return index != -1;
    }

    /// <summary>
    /// Removes every row; destroy drops them instead of keeping them for reuse.
    /// </summary>
    public void Clear(bool destroy = false)
    {
        for (int i = m_trans_list.Count - 1; i >= 0; i--)
        {
            Transform item = m_trans_list[i];
            m_trans_list.RemoveAt(i);
            RecycleItem(item, destroy);
        }
        m_start_index = 0;
        if (m_IsDynamic)
        {
            m_total_count = 0;
            UpdateContentSize();
        }
    }

    /// <summary>
    /// In a dynamic list the index is a data index: the total shrinks by one and the rows in view
    /// are filled again. Out-of-range indices are ignored.
    /// </summary>
    public void RemoveItem(int index, bool destroy = false)
    {
        if (m_IsDynamic)
        {
            if (index < 0 || index >= m_total_count)
            {
                return;
            }
            int listIndex = index - m_start_index;
            if (listIndex >= 0 && listIndex < m_trans_list.Count)
            {
                Transform item = m_trans_list[listIndex];
                m_trans_list.RemoveAt(listIndex);
                RecycleItem(item, destroy);
            }
            m_total_count--;
            UpdateContentSize();
            RebuildDynamicItems();
            return;
        }
        if (index < 0 || index >= m_trans_list.Count)
        {
            return;
        }
        Transform removed = m_trans_list[index];
        m_trans_list.RemoveAt(index);
        RecycleItem(removed, destroy);
    }

    public int RemoveItem(Transform trans, bool destroy = false)
    {
        int index = FindItem(trans);
        RemoveItem(index, destroy);
        return index;
    }

    /// <summary>
    /// Keeps the first count rows and removes the rest.
    /// </summary>
    public void TrimItem(int count)
    {
        if (count < 0)
        {
            count = 0;
        }
        for (int i = m_trans_list.Count - 1; i >= count; i--)
        {
            Transform item = m_trans_list[i];
            m_trans_list.RemoveAt(i);
            RecycleItem(item, false);
        }
    }

    #endregion

    #region 选择

    public void SelectItem(int index, bool notify = true)
    {
        SelectedIndex = index;
        // A listener that selects again (a row's own toggle handler) is not told a second time.
        if (notify && !m_Notifying)
        {
            m_Notifying = true;
            try
            {
                onItemSelected?.Invoke(SelectedIndex);
            }
            finally
            {
                m_Notifying = false;
            }
        }
    }

    private bool m_Notifying;

    private int SelectableCount => m_IsDynamic ? m_total_count : m_trans_list.Count;

    /// <summary>
    /// Wraps from the last entry to the first, scrolls it into view and reports it.
    /// </summary>
    public void SwitchToNextItem()
    {
        int total = SelectableCount;
        if (total == 0)
        {
            return;
        }
        SelectedIndex = SelectedIndex < total - 1 ? SelectedIndex + 1 : 0;
        LookatByIdx(SelectedIndex);
        onItemSelected?.Invoke(SelectedIndex);
    }

    public void SwitchToPreviousItem()
    {
        int total = SelectableCount;
        if (total == 0)
        {
            return;
        }
        SelectedIndex = SelectedIndex > 0 ? SelectedIndex - 1 : total - 1;
        LookatByIdx(SelectedIndex);
        onItemSelected?.Invoke(SelectedIndex);
    }

    #endregion

    #region 条目数据

    /// <summary>
    /// Values are kept per row instance id, also while a row is parked for reuse, so a screen can
    /// tell a row it has already wired up.
    /// </summary>
    public void InitUIData(UIDataType dataType)
    {
        m_UIDataType = dataType;
        if (m_IntUIData == null)
        {
            m_IntUIData = new Dictionary<int, int>();
        }
        else
        {
            m_IntUIData.Clear();
        }
    }

    public void SetUIData(int instanceId, int value)
    {
        if (m_IntUIData == null)
        {
            InitUIData(UIDataType.Int);
        }
        m_IntUIData[instanceId] = value;
    }

    public bool TryGetIntUIData(int instanceId, out int value)
    {
        value = 0;
        return m_IntUIData != null && m_IntUIData.TryGetValue(instanceId, out value);
    }

    public bool ContainsUIData(int instanceId)
    {
        return m_IntUIData != null && m_IntUIData.ContainsKey(instanceId);
    }

    #endregion

    #region 动态列表

    /// <summary>
    /// Sets how many data rows the dynamic list has and fills the rows in view again.
    /// </summary>
    public void SetDynamicTotalCount(int count, bool resetPos = false)
    {
        m_total_count = Mathf.Max(0, count);
        if (m_NeedsResizePage)
        {
            SetPageSize();
        }
        if (resetPos)
        {
            RectTransform content = Content;
            if (content != null)
            {
                content.anchoredPosition = Vector2.zero;
            }
            ScrollRect?.StopMovement();
        }
        UpdateContentSize();
        RebuildDynamicItems();
    }

    public void ResetPageSize()
    {
        m_NeedsResizePage = true;
    }

    /// <summary>
    /// Size of all rows with padding and spacing; the content's own size while rows are not
    /// measured.
    /// </summary>
    public Vector2 GetContentSize()
    {
        if (m_NeedsResizePage)
        {
            SetPageSize();
        }
        if (IsMeasured)
        {
            return CalculateContentSize();
        }
        RectTransform content = Content;
        return content != null ? content.rect.size : Vector2.zero;
    }

    /// <summary>
    /// Scrolls only as far as needed to bring the row into view.
    /// </summary>
    public void LookatByIdx(int idx)
    {
        if (idx < 0)
        {
            idx = 0;
        }
        ScrollRect scrollRect = ScrollRect;
        if (scrollRect == null)
        {
            return;
        }
        if (m_NeedsResizePage)
        {
            SetPageSize();
        }
        if (!IsMeasured)
        {
            // Without row sizes the place follows from the index alone.
            int total = SelectableCount;
            float normalized = total > 1 ? 1f - Mathf.Clamp01(idx / (float)(total - 1)) : 1f;
            if (m_direction == Direction.Vertical)
            {
                scrollRect.verticalNormalizedPosition = normalized;
            }
            else
            {
                scrollRect.horizontalNormalizedPosition = 1f - normalized;
            }
            return;
        }
        RectTransform content = Content;
        int line = idx / m_cell_count_eachline;
        if (m_direction == Direction.Vertical)
        {
            float step = m_cell_size.y + mSpacing.y;
            float top = mPadding.top + line * step;
            float bottom = top + m_cell_size.y;
            float offset = content.anchoredPosition.y;
            if (top < offset)
            {
                offset = top;
            }
            else if (bottom > offset + m_page_size.y)
            {
                offset = bottom - m_page_size.y;
            }
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, offset);
        }
        else
        {
            float step = m_cell_size.x + mSpacing.x;
            float left = mPadding.left + line * step;
            float right = left + m_cell_size.x;
            float offset = -content.anchoredPosition.x;
            if (left < offset)
            {
                offset = left;
            }
            else if (right > offset + m_page_size.x)
            {
                offset = right - m_page_size.x;
            }
            content.anchoredPosition = new Vector2(-offset, content.anchoredPosition.y);
        }
        if (m_IsDynamic)
        {
            UpdateScrolledItems();
        }
    }

    private bool IsMeasured => m_cell_size.x > 0 && m_cell_size.y > 0 && m_page_size.x > 0 && m_page_size.y > 0;

    /// <summary>
    /// Row size comes from the template (split across the line when several rows share it), page
    /// size from the scroll view's viewport.
    /// </summary>
    private void SetPageSize()
    {
        m_NeedsResizePage = false;
        if (m_cell_count_eachline < 1)
        {
            m_cell_count_eachline = 1;
        }
        ScrollRect scrollRect = ScrollRect;
        RectTransform viewport = scrollRect != null ? (scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform) : transform as RectTransform;
        m_page_size = viewport != null ? viewport.rect.size : Vector2.zero;
        RectTransform template = m_template as RectTransform;
        if (template == null)
        {
            m_cell_size = Vector2.zero;
            return;
        }
        Vector2 cell = template.rect.size;
        if (m_cell_count_eachline > 1)
        {
            if (m_direction == Direction.Vertical)
            {
                cell.x = (m_page_size.x - mPadding.left - mPadding.right - mSpacing.x * (m_cell_count_eachline - 1)) / m_cell_count_eachline;
            }
            else
            {
                cell.y = (m_page_size.y - mPadding.top - mPadding.bottom - mSpacing.y * (m_cell_count_eachline - 1)) / m_cell_count_eachline;
            }
        }
        m_cell_size = cell;
        if (IsMeasured)
        {
            // Rows are placed from the content's top-left corner.
            template.anchorMin = new Vector2(0, 1);
            template.anchorMax = new Vector2(0, 1);
            template.pivot = new Vector2(0, 1);
            template.sizeDelta = cell;
        }
    }

    private Vector2 CalculateContentSize()
    {
        int lines = Mathf.CeilToInt(m_total_count / (float)m_cell_count_eachline);
        if (m_direction == Direction.Vertical)
        {
            float height = mPadding.top + mPadding.bottom + lines * (m_cell_size.y + mSpacing.y) - (lines > 0 ? mSpacing.y : 0);
            return new Vector2(m_page_size.x, height);
        }
        float width = mPadding.left + mPadding.right + lines * (m_cell_size.x + mSpacing.x) - (lines > 0 ? mSpacing.x : 0);
        return new Vector2(width, m_page_size.y);
    }

    private void UpdateContentSize()
    {
        if (!m_IsDynamic || !IsMeasured)
        {
            return;
        }
        RectTransform content = Content;
        if (content == null)
        {
            return;
        }
        Vector2 size = CalculateContentSize();
        if (m_direction == Direction.Vertical)
        {
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
        else
        {
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        }
    }

    /// <summary>
    /// The first and last data index to keep as rows: the rows in view plus m_cache_count lines on
    /// each side, or every row while sizes are not measured.
    /// </summary>
    private void GetWindow(out int start, out int end)
    {
        if (!IsMeasured)
        {
            start = 0;
            end = m_total_count - 1;
            return;
        }
        RectTransform content = Content;
        float offset, step, page, padding;
        if (m_direction == Direction.Vertical)
        {
            offset = content.anchoredPosition.y;
            step = m_cell_size.y + mSpacing.y;
            page = m_page_size.y;
            padding = mPadding.top;
        }
        else
        {
            offset = -content.anchoredPosition.x;
            step = m_cell_size.x + mSpacing.x;
            page = m_page_size.x;
            padding = mPadding.left;
        }
        int firstLine = Mathf.Max(0, Mathf.FloorToInt((offset - padding) / step) - m_cache_count);
        int lineCount = Mathf.CeilToInt(page / step) + m_cache_count * 2 + 1;
        start = firstLine * m_cell_count_eachline;
        end = Mathf.Min(m_total_count - 1, start + lineCount * m_cell_count_eachline - 1);
    }

    private void PlaceItem(Transform item, int index)
    {
        if (!IsMeasured)
        {
            return;
        }
        int line = index / m_cell_count_eachline;
        int cell = index % m_cell_count_eachline;
        Vector2 pos;
        if (m_direction == Direction.Vertical)
        {
            pos = new Vector2(mPadding.left + cell * (m_cell_size.x + mSpacing.x), -mPadding.top - line * (m_cell_size.y + mSpacing.y));
        }
        else
        {
            pos = new Vector2(mPadding.left + line * (m_cell_size.x + mSpacing.x), -mPadding.top - cell * (m_cell_size.y + mSpacing.y));
        }
        RectTransform rect = item as RectTransform;
        if (rect != null)
        {
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.sizeDelta = m_cell_size;
            rect.anchoredPosition = pos;
        }
    }

    private Transform CreateDynamicItem()
    {
        Transform item = CreateItem(-1, false, out bool created);
        if (created)
        {
            onDynamicItemInstantiate?.Invoke(item);
        }
        return item;
    }

    /// <summary>
    /// Reuses the live rows in order, fills every row in view again and parks the surplus.
    /// </summary>
    private void RebuildDynamicItems()
    {
        if (!m_IsDynamic)
        {
            return;
        }
        GetWindow(out int start, out int end);
        m_start_index = start;
        int needed = Mathf.Max(0, end - start + 1);
        for (int i = 0; i < needed; i++)
        {
            Transform item = i < m_trans_list.Count ? m_trans_list[i] : CreateDynamicItem();
            PlaceItem(item, start + i);
            m_dynamic_init_action?.Invoke(item, start + i);
            if (!item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(true);
            }
        }
        TrimItem(needed);
        RectTransform content = Content;
        m_LastContentPosition = content != null ? content.anchoredPosition : Vector2.zero;
    }

    /// <summary>
    /// After a scroll only the rows entering the view are filled; rows that stay keep their
    /// content.
    /// </summary>
    private void UpdateScrolledItems()
    {
        GetWindow(out int start, out int end);
        RectTransform content = Content;
        m_LastContentPosition = content != null ? content.anchoredPosition : Vector2.zero;
        if (start == m_start_index && end - start + 1 == m_trans_list.Count)
        {
            return;
        }
        var kept = new Dictionary<int, Transform>();
        var free = new List<Transform>();
        for (int i = 0; i < m_trans_list.Count; i++)
        {
            int dataIndex = m_start_index + i;
            if (dataIndex >= start && dataIndex <= end)
            {
                kept[dataIndex] = m_trans_list[i];
            }
            else
            {
                free.Add(m_trans_list[i]);
            }
        }
        m_trans_list.Clear();
        foreach (Transform item in free)
        {
            RecycleItem(item, false);
        }
        m_start_index = start;
        for (int index = start; index <= end; index++)
        {
            if (kept.TryGetValue(index, out Transform item))
            {
                m_trans_list.Add(item);
                item.SetAsLastSibling();
                continue;
            }
            item = CreateDynamicItem();
            PlaceItem(item, index);
            m_dynamic_init_action?.Invoke(item, index);
            item.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        if (!m_IsDynamic)
        {
            return;
        }
        if (m_NeedsResizePage)
        {
            SetPageSize();
            UpdateContentSize();
            RebuildDynamicItems();
            return;
        }
        RectTransform content = Content;
        if (content != null && content.anchoredPosition != m_LastContentPosition)
        {
            UpdateScrolledItems();
        }
    }

    private void OnRectTransformDimensionsChange()
    {
        m_NeedsResizePage = true;
    }

    #endregion
}

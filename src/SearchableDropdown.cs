/*
 * A dropdown with a search field. Options live in DataList, the filter text narrows them by
 * substring into ShowingList, and ItemList calls InitItem for each visible row. CurrentValue is an
 * index into DataList, while onValueChanged and the row mapping use option IDs. Init must run
 * before use. A click calls Show, which sizes the popup, flips it if it would leave the root
 * canvas, and adds a blocker. Choosing a row, clicking the blocker, cancelling or disabling all
 * call Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;

public class SearchableDropdown : Selectable, IPointerClickHandler, ICancelHandler, IScrollHandler
{
    [System.Serializable]
    public class DropdownEvent : UnityEvent<int> { }

    /// <summary>
    /// 允许使用滚轮改变选项
    /// </summary>
    [SerializeField, Tooltip("允许使用滚轮改变选项")] private bool m_Scrollable = false;

    /// <summary>
    /// Receives the chosen option's ID, not its position in options.
    /// </summary>
    private DropdownEvent m_OnValueChanged = new DropdownEvent();

    [System.Serializable]
    public class OptionData
    {
        public int ID;
        public string Text;

        public OptionData() { }

        public OptionData(int id, string text)
        {
            ID = id;
            Text = text;
        }
    }

    public DropdownEvent onValueChanged
    {
        get { return m_OnValueChanged; }
        set { m_OnValueChanged = value; }
    }

    public List<OptionData> options
    {
        get
        {
            return DataList;
        }
    }

    public int Value
    {
        get
        {
            return CurrentValue;
        }
    }

    /// <summary>
    /// 高度，因ItemList可为滚动列表，会影响到对话框的初始高度
    /// </summary>
    private float m_DropdownHeight;

    /// <summary>
    /// 下拉选单的父窗口
    /// </summary>
    public GameObject Dropdown;
    /// <summary>
    /// 搜索框
    /// </summary>
    public TMP_InputField FilterInput;
    /// <summary>
    /// 菜单选项列表
    /// </summary>
    public ItemList ItemList;
    /// <summary>
    /// 显示当前选项
    /// </summary>
    public TextMeshProUGUI CaptionText;

    private TransformContainer Container;
    /// <summary>
    /// Maps the instance ID of each reused row Transform to the option ID it shows now, so a row's
    /// click handler reads the current ID when clicked.
    /// </summary>
    private Dictionary<int, int> UIIDMap = new Dictionary<int, int>();

    /// <summary>
    /// 当前显示的选项数据
    /// </summary>
    List<OptionData> ShowingList = new List<OptionData>();
    /// <summary>
    /// 所有选项数据
    /// </summary>
    List<OptionData> DataList = new List<OptionData>();
    
    /// <summary>
    /// 遮罩
    /// </summary>
    private GameObject Blocker;

    /// <summary>
    /// 当前选项的数据索引
    /// </summary>
    private int CurrentValue;

    public void Init()
    {
        options.Clear();

        Container = new TransformContainer(transform);

        if (FilterInput != null)
        {
            FilterInput.onValueChanged.AddListener(value => UpdateList());
            FilterInput.onEndEdit.AddListener(value =>
            {
                if (FilterInput.wasCanceled)
                {
                    GameTempValue.CanCancel = false;
                }

                Select();
            });
        }

        ItemList.Init((trans, index) => InitItem(trans, index));
        // The authored height is kept as the upper limit for Show, which shrinks the popup when
        // there are few options.
        m_DropdownHeight = (Dropdown.transform as RectTransform).sizeDelta.y;
    }

    public void RefreshShownValue()
    {
        if (CaptionText != null)
        {
            if (DataList.Count > CurrentValue)
            {
                CaptionText.text = DataList[CurrentValue].Text;
            }
            else
            {
                CaptionText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// 设置当前选项
    /// </summary>
    /// <param name="value"></param>
    /// <param name="sendCallback"></param>
    public void SetValue(int value, bool sendCallback = true)
    {
        if (options.Count == 0)
            return;

        // With five options, 7 becomes 4 and -1 becomes 0. An empty list leaves the value
        // unchanged and sends nothing.
        value = Mathf.Clamp(value, 0, options.Count - 1);
        CurrentValue = value;
        RefreshShownValue();
        if (sendCallback)
        {
            // 调用valueChanged回调函数
            onValueChanged.Invoke(options[CurrentValue].ID);
        }
    }

    /// <summary>
    /// 根据ID寻找选项在数据中的索引
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private int FindData(int id)
    {
        for (int i = 0; i < DataList.Count; i++)
        {
            if (DataList[i].ID == id)
                return i;
        }
        // Returns the first matching index, or -1 when no option has that ID.
        return -1;
    }

    private void Show()
    {
        if (!IsActive() || !IsInteractable() || Dropdown.activeSelf)
            return;

        // The filter is emptied without firing its listener, so UpdateList below rebuilds the rows
        // once with every option.
        FilterInput?.SetTextWithoutNotify(string.Empty);

        var parentCanvases = ListPool<Canvas>.Get();
        gameObject.GetComponentsInParent(false, parentCanvases);
        if (parentCanvases.Count == 0) return;

        // Starts from the outermost parent canvas and prefers the first one marked as root.
        Canvas rootCanvas = parentCanvases[parentCanvases.Count - 1];
        for (int i = 0; i < parentCanvases.Count; i++)
            if (parentCanvases[i].isRootCanvas)
            {
                rootCanvas = parentCanvases[i];
                break;
            }

        ListPool<Canvas>.Recycle(parentCanvases);

        UpdateList();

        // The height is the smaller of the authored height and the content height plus the offset
        // lengths of ItemList's grandparent. For example, authored 400, content 120 and offsets of
        // length 10 each give 140.
        var dropdownHeight = Mathf.Min(m_DropdownHeight, ItemList.GetContentSize().y + (ItemList.transform.parent.parent as RectTransform).offsetMax.magnitude + (ItemList.transform.parent.parent as RectTransform).offsetMin.magnitude);
        var dropdown = Dropdown.transform as RectTransform;
        dropdown.sizeDelta = new Vector2(dropdown.sizeDelta.x, dropdownHeight);
        // Fills the shared GlobalManager.Corners buffer with the popup's four world corners, which
        // the bounds check below reads.
        dropdown.GetWorldCorners(GlobalManager.Corners);

        RectTransform rootRectTransform = rootCanvas.transform as RectTransform;

        // The root canvas' rect gives its virtual size, which is needed to keep the list inside its bounds.
        Rect rootCanvasRect = rootRectTransform.rect;

        // First check to see if applying the offset would push it out of bounds.
        for (int axis = 0; axis < 2; axis++)
        {
            bool outOfBounds = false;

            for (int i = 0; i < 4; i++)
            {
                // Each corner is moved into the root canvas' local space. If any corner lies
                // outside the canvas rect on this axis beyond rounding, the popup's layout is
                // mirrored on that axis.
                Vector3 corner = rootRectTransform.InverseTransformPoint(GlobalManager.Corners[i]);

                if (corner[axis] < rootCanvasRect.min[axis] && !Mathf.Approximately(corner[axis], rootCanvasRect.min[axis])
                    || corner[axis] > rootCanvasRect.max[axis] && !Mathf.Approximately(corner[axis], rootCanvasRect.max[axis]))
                {
                    outOfBounds = true;
                    break;
                }
            }
            if (outOfBounds)
                RectTransformUtility.FlipLayoutOnAxis(dropdown, axis, false, false);
        }
        // now set it active so OnEnable() gets called
        Dropdown.SetActive(true);
        // Create blocker
        CreateBlocker(rootRectTransform);

        // show currently selected item
        if (CaptionText != null)
        {
            // CurrentValue indexes DataList, but the filter was just cleared, so the rows match
            // DataList one to one and the index lines up.
            ItemList.LookatByIdx(CurrentValue);
        }
    }

    private void UpdateList()
    {
        ShowingList.Clear();
        foreach (var data in DataList)
        {
            // This is plain string.Contains, so the match is case-sensitive.
            if (string.IsNullOrEmpty(FilterInput?.text) || data.Text.Contains(FilterInput.text))
            {
                ShowingList.Add(data);
            }
        }
        ItemList.SetDynamicTotalCount(ShowingList.Count, true);
    }

    private void InitItem(Transform transform, int index)
    {
        if (!IsActive())
            return;

        var data = ShowingList[index];
        var uiBinding = Container[transform];

        // Rows need children named "Item Label" and "Checkmark", found through Container. The
        // checkmark compares IDs, because a row's index differs from its DataList index once the
        // list is filtered.
        uiBinding["Item Label"].TextMeshProUGUI.text = data.Text;

        // If there's a check mark, set its visibility based on if it is current value.
        uiBinding["Checkmark"].Image.enabled = CaptionText != null && DataList.Count > CurrentValue && data.ID == DataList[CurrentValue].ID;

        // Add data's content script.
        int instanceId = transform.GetInstanceID();
        // A row gets its DropdownItem and click handler only the first time it is seen; after
        // that, only its mapped ID changes.
        if (!UIIDMap.ContainsKey(instanceId))
        {
            uiBinding.transform.gameObject.AddComponent<DropdownItem>();
            uiBinding.SetButtonOnClick(() =>
            {
                if (!UIIDMap.TryGetValue(instanceId, out var id))
                    return;

                // Picking a row stores its DataList index, fires the ID, then closes the popup and
                // refreshes the caption.
                CurrentValue = FindData( id);
                onValueChanged.Invoke(id);
                Hide();
                RefreshShownValue();
            });
        }

        UIIDMap[instanceId] = data.ID;
    }

    /// <summary>
    /// 关闭下拉菜单
    /// </summary>
    public void Hide()
    {
        // Can run while already closed, because the blocker is checked before Destroy; the row
        // count drops to zero.
        Dropdown.SetActive(false);

        if (Blocker)
        {
            Destroy(Blocker);
        }
        Blocker = null;

        ItemList.SetDynamicTotalCount(0, false);
    }

    /// <summary>
    /// 创建遮罩
    /// </summary>
    /// <param name="rootTransform"></param>
    private void CreateBlocker(Transform rootTransform)
    {
        // The blocker is parented under the root canvas and its Button calls Hide, so a click
        // outside the popup closes it.
        Blocker = ResourcesManager.Instance.GetInstance("Blocker.prefab", string.Empty) as GameObject;

        Blocker.transform.SetParent(rootTransform, false);

        Button blockerButton = Blocker.GetComponent<Button>();
        blockerButton.onClick.AddListener(Hide);
    }

    /// <summary>
    /// Hovering a row makes it the EventSystem selection; cancel on a row closes the nearest parent
    /// SearchableDropdown.
    /// </summary>
    protected internal class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
    {
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            var dropdown = GetComponentInParent<SearchableDropdown>();
            if (dropdown)
            {
                GameTempValue.CanCancel = false;
                dropdown.Hide();
            }
        }
    }

    protected override void OnDisable()
    {
        // Closing on disable stops the popup and blocker from staying open after the control goes
        // away.
        Hide();
        base.OnDisable();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Show();
    }

    public void OnCancel(BaseEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(null);
        GameTempValue.CanCancel = false;
        Hide();
    }

    public void OnScroll(PointerEventData eventData)
    {
        // Scrolling steps the value only while the popup is closed, m_Scrollable is on, options
        // exist and a caption is set.
        if (!IsActive() || !IsInteractable() || Dropdown.activeSelf || !m_Scrollable || options.Count == 0 || CaptionText == null)
            return;

        // A positive scroll moves to the previous option and any other scroll to the next.
        // SetValue clamps at both ends and sends the callback.
        if (eventData.scrollDelta.y > 0)
        {
            SetValue(CurrentValue-1, true);
        }
        else
        {
            SetValue(CurrentValue+1, true);
        }
    }
}

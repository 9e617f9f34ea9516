/*
 * Wraps a Transform so UI code can reach its descendants and common components through one object.
 * Every wrapper is cached in a static map keyed by the Transform's instance ID. The indexers look
 * up or create wrappers for a given Transform, or for a descendant found by name, and Check prunes
 * entries whose Transform was destroyed. Most component properties keep the first GetComponent
 * result and query again only while the cached reference is null or destroyed. Pointer and drag
 * setters assign delegates on listener components, while the UnityEvent setters clear script-added
 * listeners before adding the new callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Runtime;
using Object = UnityEngine.Object;

using TMPro;

public class TransformContainer
{
    // 缓存字典
    private static Dictionary<int, TransformContainer> TransformContainerMap = new Dictionary<int, TransformContainer>();

    /// <summary>
    /// Dead keys are collected first and removed after the loop, because a Dictionary cannot change
    /// while it is enumerated. A destroyed Transform tests false through Unity's overloaded bool
    /// conversion.
    /// </summary>
    public static void Check()
    {
        using (ListPool<int>.Block(out var list))
        {
            foreach (var pair in TransformContainerMap)
            {
                if (!pair.Value.transform)
                    list.Add(pair.Key);
            }

            foreach (var val in list)
            {
                TransformContainerMap.Remove(val);
            }
        }
    }

    /// <summary>
    /// Registers itself in the map and overwrites any earlier wrapper for the same Transform, so
    /// the map keeps only the newest one.
    /// </summary>
    public TransformContainer(Transform trans)
    {
        m_Transform = trans;
        TransformContainerMap[trans.GetInstanceID()] = this;
    }

    /// <summary>
    /// Ignores the current instance entirely and returns the cached wrapper for trans, creating one
    /// if needed, so reading container[t] twice yields the same object.
    /// </summary>
    public TransformContainer this[Transform trans]
    {
        get
        {
            var key = (int)trans.GetInstanceID();
            TransformContainer child;
            if (!TransformContainerMap.TryGetValue(key, out child) || child == null)
            {
                child = new TransformContainer(trans);
            }
            return child;
        }
    }
    /// <summary>
    /// Searches this wrapper's Transform with Custom.Util.FindChildByBFS. It returns null when
    /// nothing matches, otherwise the cached wrapper or a new one.
    /// </summary>
    public TransformContainer this[string name]
    {
        get
        {
            var _trans = Custom.Util.FindChildByBFS(m_Transform, name);
            if (!_trans) return null;
            var key = (int)_trans.GetInstanceID();
            TransformContainer child;
            if (!TransformContainerMap.TryGetValue(key, out child) || child == null)
            {
                child = new TransformContainer(_trans);
            }
            return child;
        }
    }

    private Transform m_Transform;
    public Transform transform => m_Transform;
    /// <summary>
    /// The as cast gives null when the Transform is not a RectTransform.
    /// </summary>
    public RectTransform rectTransform => m_Transform as RectTransform;

    /// <summary>
    /// This call is not cached; every call queries the component again.
    /// </summary>
    public T GetComponent<T>() where T : Component
    {
        return m_Transform.GetComponent<T>();
    }

    public string Name
    {
        get => m_Transform.name;
        set => m_Transform.name = value;
    }
    public bool Active
    {
        get => m_Transform.gameObject.activeSelf;
        // SetActive is only called when the state actually differs, so repeated assignments of the
        // same value do nothing.
        set
        {
            if (m_Transform.gameObject.activeSelf != value)
                m_Transform.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// In cached getters like this one, the ! test uses Unity's destroyed-object comparison, so a
    /// component that was destroyed is fetched again. If the component is absent, every access
    /// queries again and returns null.
    /// </summary>
    private ToolTip mToolTip = null;
    public ToolTip ToolTip
    {
        get
        {
            if (!mToolTip)
            {
                mToolTip = m_Transform.GetComponent<ToolTip>();
            }
            return mToolTip;
        }
    }
    private TextMeshProUGUI mMeshProUGUI = null;

    public TextMeshProUGUI TextMeshProUGUI
    {
        get
        {
            if (!mMeshProUGUI)
            {
                mMeshProUGUI = m_Transform.GetComponent<TextMeshProUGUI>();
            }
            return mMeshProUGUI;
        }
    }
    private UITrackingTarget m_TrackingTarget = null;

    public UITrackingTarget UITrackingTarget
    {
        get
        {
            if (!m_TrackingTarget)
            {
                m_TrackingTarget = m_Transform.GetComponent<UITrackingTarget>();
            }
            return m_TrackingTarget;
        }
    }

    private CanvasGroup mCanvasGroup = null;
    public CanvasGroup CanvasGroup
    {
        get
        {
            if (!mCanvasGroup)
            {
                mCanvasGroup = m_Transform.GetComponent<CanvasGroup>();
            }
            return mCanvasGroup;
        }
    }
    private GraphicRaycaster mGraphicRaycaster = null;
    public GraphicRaycaster GraphicRaycaster
    {
        get
        {
            if (!mGraphicRaycaster)
            {
                mGraphicRaycaster = m_Transform.GetComponent<GraphicRaycaster>();
            }
            return mGraphicRaycaster;
        }
    }

    private Canvas mCanvas = null;
    public Canvas Canvas
    {
        get
        {
            if (!mCanvas)
            {
                mCanvas = m_Transform.GetComponent<Canvas>();
            }
            return mCanvas;
        }
    }
    private ItemList mItemlist = null;
    public ItemList ItemList
    {
        get
        {
            if (!mItemlist)
            {
                mItemlist = m_Transform.GetComponent<ItemList>();
            }
            return mItemlist;
        }
    }
    private Button mButton = null;
    public Button Button
    {
        get
        {
            if (!mButton)
            {
                mButton = m_Transform.GetComponent<Button>();
            }
            return mButton;
        }
    }
    private Image mImage = null;
    public Image Image
    {
        get
        {
            if (!mImage)
            {
                mImage = m_Transform.GetComponent<Image>();
            }
            return mImage;
        }
    }
    private RawImage mRawImage = null;
    public RawImage RawImage
    {
        get
        {
            if (!mRawImage)
            {
                mRawImage = m_Transform.GetComponent<RawImage>();
            }
            return mRawImage;
        }
    }
    private TweenRotation mTweenRotation = null;
    public TweenRotation TweenRotation
    {
        get
        {
            if (!mTweenRotation)
            {
                mTweenRotation = m_Transform.GetComponent<TweenRotation>();
            }
            return mTweenRotation;
        }
    }
    private TabGroup mTabGroup = null;
    public TabGroup TabGroup
    {
        get
        {
            if (!mTabGroup)
            {
                mTabGroup = m_Transform.GetComponent<TabGroup>();
            }
            return mTabGroup;
        }
    }
    /// <summary>
    /// Each Switch overload forwards to the TabGroup component, so this Transform must carry one.
    /// </summary>
    public void Switch(string tabgroup)
    {
        TabGroup.Switch(tabgroup);
    }
    public void Switch(Transform trans)
    {
        TabGroup.Switch(trans);
    }
    public void Switch(int index)
    {
        TabGroup.Switch(index);
    }

    /// <summary>
    /// Unlike the earlier getters, this and the following cached getters first check m_Transform
    /// and return null once the wrapped Transform is destroyed.
    /// </summary>
    private Text mText = null;

    public Text Text
    {
        get
        {
            if (m_Transform)
            {
                if (!mText)
                {
                    mText = m_Transform.GetComponent<Text>();
                }
                return mText;
            }
            else
                return null;
        }
    }
    private InputField mInputField;
    public InputField InputField
    {
        get
        {
            if (m_Transform)
            {
                if (!mInputField)
                {
                    mInputField = m_Transform.GetComponent<InputField>();
                }
                return mInputField;
            }
            return null;
        }
    }
    private TMP_InputField mTMP_InputField;
    public TMP_InputField TMP_InputField
    {
        get
        {
            if (m_Transform)
            {
                if (!mTMP_InputField)
                {
                    mTMP_InputField = m_Transform.GetComponent<TMP_InputField>();
                }
                return mTMP_InputField;
            }
            return null;
        }
    }
    
    private Toggle mToggle;
    public Toggle Toggle
    {
        get
        {
            if (m_Transform)
            {
                if (!mToggle)
                {
                    mToggle = m_Transform.GetComponent<Toggle>();
                }
                return mToggle;
            }
            return null;
        }
    }
    private CustomToggle mCustomToggle;
    public CustomToggle CustomToggle
    {
        get
        {
            if (m_Transform)
            {
                if (!mCustomToggle)
                {
                    mCustomToggle = m_Transform.GetComponent<CustomToggle>();
                }
                return mCustomToggle;
            }
            return null;
        }
    }

    /// <summary>
    /// ToggleGroup and Slider are not cached, so each access calls GetComponent.
    /// </summary>
    public ToggleGroup ToggleGroup
    {
        get
        {
            if (m_Transform)
            {
                ToggleGroup _ToggleGroup = m_Transform.GetComponent<ToggleGroup>();
                return _ToggleGroup;
            }
            return null;
        }
    }
    public Slider Slider
    {
        get
        {
            if (m_Transform)
            {
                Slider _Slider = m_Transform.GetComponent<Slider>();
                return _Slider;
            }
            return null;
        }
    }
    /// <summary>
    /// The dropdown getters skip the m_Transform check that Text and the input getters make.
    /// </summary>
    private Dropdown mDropdown = null;
    public Dropdown Dropdown
    {
        get
        {
            if (!mDropdown)
            {
                mDropdown = m_Transform.GetComponent<Dropdown>();
            }
            return mDropdown;
        }
    }
    private TMP_Dropdown mTMP_Dropdown = null;
    public TMP_Dropdown TMP_Dropdown
    {
        get
        {
            if (!mTMP_Dropdown)
            {
                mTMP_Dropdown = m_Transform.GetComponent<TMP_Dropdown>();
            }
            return mTMP_Dropdown;
        }
    }
    private TreeView mTreeView = null;
    public TreeView TreeView
    {
        get
        {
            if (m_Transform)
            {
                if (!mTreeView)
                {
                    mTreeView = m_Transform.GetComponent<TreeView>();
                }
                return mTreeView;
            }
            return null;
        }
    }

    /// <summary>
    /// Has the same effect as the Active setter, but does nothing if the wrapped Transform was
    /// destroyed.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (m_Transform)
        {
            if (m_Transform.gameObject.activeSelf != isActive)
                m_Transform.gameObject.SetActive(isActive);
        }
    }
    /// <summary>
    /// Each pointer setter assigns rather than adds the delegate, so a later call replaces the
    /// earlier callback on this GameObject.
    /// </summary>
    public void SetOnClick(UIClickListener.VoidDelegate callback)
    {
        UIClickListener.Get(m_Transform.gameObject).mOnPointerClick = callback;
    }
    public void SetOnRightClick(UIClickListener.VoidDelegate callback)
    {
        UIClickListener.Get(m_Transform.gameObject).mOnRightClick = callback;
    }
    public void SetOnDoubleClick(UIClickListener.VoidDelegate callback)
    {
        UIClickListener.Get(m_Transform.gameObject).mOnDoublePointerClick = callback;
    }
    public void SetOnPointerEnter(UIEnterExitListener.VoidDelegate callback)
    {
        UIEnterExitListener.Get(m_Transform.gameObject).onPointerEnter = callback;
    }
    public void SetOnPointerExit(UIEnterExitListener.VoidDelegate callback)
    {
        UIEnterExitListener.Get(m_Transform.gameObject).onPointerExit = callback;
    }
    /// <summary>
    /// UIDragListener.Get adds the listener component on the first call, so the drag setters work
    /// on any GameObject.
    /// </summary>
    public void SetOnBeginDrag(UIDragListener.VoidDelegate callback)
    {
        UIDragListener.Get(m_Transform.gameObject).onBeginDrag = callback;
    }
    public void SetOnEndDrag(UIDragListener.VoidDelegate callback)
    {
        UIDragListener.Get(m_Transform.gameObject).onEndDrag = callback;
    }
    public void SetOnDrag(UIDragListener.VoidDelegate callback) {
        UIDragListener.Get(m_Transform.gameObject).onDrag = callback;

    }
    
    /// <summary>
    /// RemoveAllListeners clears only listeners added from script, so the callback becomes the only
    /// script listener. Passing null just clears them; listeners set in the Inspector stay. The
    /// setters below follow the same pattern.
    /// </summary>
    public void SetToggleOnValueChanged(UnityEngine.Events.UnityAction<bool> callback)
    {
        Toggle.onValueChanged.RemoveAllListeners();
        if (callback != null)
        {
            Toggle.onValueChanged.AddListener(callback);
        }
    }
    public void SetCustomToggleOnValueChanged(UnityEngine.Events.UnityAction<bool> callback)
    {
        CustomToggle.onValueChanged.RemoveAllListeners();
        if (callback != null)
        {
            CustomToggle.onValueChanged.AddListener(callback);
        }
    }
    public void SetButtonOnClick(UnityEngine.Events.UnityAction callback)
    {
        Button.onClick.RemoveAllListeners();
        if (callback != null)
        {
            Button.onClick.AddListener(callback);
        }
    }

    public void SetDropdownOnValueChanged(UnityEngine.Events.UnityAction<int> callback)
    {
        Dropdown.onValueChanged.RemoveAllListeners();
        if (callback != null)
        {
            Dropdown.onValueChanged.AddListener(callback);
        }
    }

    public void SetInputFieldOnEndEdit(UnityEngine.Events.UnityAction<string> callback)
    {
        InputField.onEndEdit.RemoveAllListeners();
        if (callback != null)
        {
            InputField.onEndEdit.AddListener(callback);
        }
    }
    public void SetTMPInputFieldOnEndEdit(UnityEngine.Events.UnityAction<string> callback)
    {
        TMP_InputField.onEndEdit.RemoveAllListeners();
        if (callback != null)
        {
            TMP_InputField.onEndEdit.AddListener(callback);
        }
    }
    /// <summary>
    /// This getter is neither cached nor guarded against a destroyed Transform.
    /// </summary>
    public ScrollRect ScrollRect
    {
        get
        {
            ScrollRect _ScrollRect = m_Transform.GetComponent<ScrollRect>();
            return _ScrollRect;
        }
    }
}

using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 界面基类
/// UIManager creates a panel from "Panel" + its PanelEnum name, then calls InitTweener and Init
/// once and drives it through SwitchStatus: Show (fade in) → Idle, Refresh while open, Hiding
/// (fade out) → NotActive, where a panel that isn't Cacheable is destroyed. Each screen fills in Init/Show/Refresh/Hide/UnInit.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public abstract class PanelBase : MonoBehaviour
{
    /// <summary>
    /// A corner of a rect, or the way a panel opens from a point (RightDown opens to the right and
    /// downward).
    /// </summary>
    public enum UIDirection
    {
        TopLeft,
        TopRight,
        LeftDown,
        RightDown
    }

    // 界面类型、层级和次级设置，在预制体上配置
    public PanelType panelType = PanelType.Window;
    [SerializeField]
    private PanelDynamicSetting m_DefaultSetting;
    /// <summary>
    /// 只有缓存的界面关闭后才会被Open复用
    /// </summary>
    public bool Cacheable;
    /// <summary>
    /// 为真时，置顶弹窗会屏蔽除关闭、确认和调速以外的快捷键
    /// </summary>
    public bool ForbidInput;
    /// <summary>
    /// 置顶时不响应的按键
    /// </summary>
    [SerializeField]
    private List<KeyCode> m_DisabledKeys = new List<KeyCode>();
    public Color BlockerColor = Color.white;
    public bool BlurBlocker = true;
    public bool IsBlockerInteractable = true;
    public AudioClip OpenAudio;
    public AudioClip IdleAudio;
    public AudioClip HideAudio;
    [SerializeField]
    private float m_ShowDuration = 0.2f;
    [SerializeField]
    private float m_HideDuration = 0.2f;

    // 运行时信息，由UIManager设置
    public int panelEnum;
    public int PanelID;
    public int RuntimeLayer;
    public PanelDynamicSetting RuntimeSetting;
    /// <summary>
    /// Tooltip panels follow the mouse each frame unless this is set.
    /// </summary>
    public bool IsFixedPosition;

    protected TransformContainer mContainer;
    private UIStatus mStatus = UIStatus.NotActive;
    private bool mIsOpen;
    private Tweener mShowTweener;
    private Tweener mHideTweener;
    private RectTransform mRootRectTransform;
    private static readonly Vector3[] sCorners = new Vector3[4];

    public PanelDynamicSetting DefaultSetting => m_DefaultSetting;

    /// <summary>
    /// True from Show until Hiding starts.
    /// </summary>
    public bool isOpen => mIsOpen;

    public TransformContainer Container
    {
        get
        {
            if (mContainer == null)
            {
                mContainer = new TransformContainer(transform);
            }
            return mContainer;
        }
    }

    public UILayer UILayer => SingletonMonoBehaviour<UIManager>.Instance.GetLayer(RuntimeLayer);

    public bool BlocksRaycasts
    {
        get => Container.CanvasGroup.blocksRaycasts;
        set => Container.CanvasGroup.blocksRaycasts = value;
    }

    /// <summary>
    /// False while the panel fades in or out, or while a screen has turned raycasts off.
    /// </summary>
    public bool Interactable => mIsOpen && BlocksRaycasts;

    public abstract void Init(params object[] args);

    public abstract void Show(params object[] args);

    public abstract void Refresh(params object[] args);

    public abstract void Hide();

    public abstract void UnInit();

    /// <summary>
    /// 关闭当前界面（ESC、右键或遮罩点击）
    /// </summary>
    public virtual void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// The base panel does nothing with the confirm key, so it hands the key press on to the
    /// shortcuts.
    /// </summary>
    public virtual void OnConfirm()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OnConfirmed = false;
    }

    /// <summary>
    /// Returns true when the panel used the scroll.
    /// </summary>
    public virtual bool TryScroll(PointerEventData eventData)
    {
        return false;
    }

    public void ApplyDefaultSetting()
    {
        RuntimeSetting = m_DefaultSetting;
    }

    /// <summary>
    /// Starts from the default setting; a layer of -1 keeps the default layer, and each flag the
    /// new setting enables or disables replaces the default's state of that flag.
    /// </summary>
    public void ApplyNewSetting(PanelDynamicSetting setting)
    {
        PanelDynamicSetting runtime = m_DefaultSetting;
        if (setting.Layer != -1)
        {
            runtime.Layer = setting.Layer;
        }
        for (int i = 0; i < PanelDynamicSetting.FlagsCount; i++)
        {
            PanelSettingFlags flag = (PanelSettingFlags)(1 << i);
            if (!setting.HasFlag(flag))
            {
                continue;
            }
            runtime.EnabledFlags &= ~flag;
            runtime.DisabledFlags &= ~flag;
            if (setting.IsSettingEffective(flag))
            {
                runtime.EnabledFlags |= flag;
            }
            else
            {
                runtime.DisabledFlags |= flag;
            }
        }
        RuntimeSetting = runtime;
    }

    public bool IsKeyDisabled(KeyCode keyCode)
    {
        return m_DisabledKeys != null && m_DisabledKeys.Contains(keyCode);
    }

    /// <summary>
    /// An open popup covers another panel when it is drawn above it: on a higher layer, or later
    /// in the same layer.
    /// </summary>
    public bool IsCover(PanelBase panel)
    {
        if (panel == null || panel == this || !mIsOpen || !gameObject.activeSelf || panelType != PanelType.Popup)
        {
            return false;
        }
        if (RuntimeLayer != panel.RuntimeLayer)
        {
            return RuntimeLayer > panel.RuntimeLayer;
        }
        return transform.GetSiblingIndex() > panel.transform.GetSiblingIndex();
    }

    #region 状态切换

    /// <summary>
    /// Builds the fade tweens once, on real time as the game's own fades where time may stop; they are kept and replayed on every show and hide.
    /// </summary>
    public void InitTweener()
    {
        KillTweener();
        CanvasGroup canvasGroup = Container.CanvasGroup;
        mShowTweener = canvasGroup.DOFade(1f, m_ShowDuration).SetUpdate(true);
        mShowTweener.SetAutoKill(false);
        mShowTweener.OnComplete(OnShowTweenComplete);
        mShowTweener.Pause();
        mHideTweener = canvasGroup.DOFade(0f, m_HideDuration).SetUpdate(true);
        mHideTweener.SetAutoKill(false);
        mHideTweener.OnComplete(OnHideTweenComplete);
        mHideTweener.Pause();
    }

    public void KillTweener()
    {
        if (mShowTweener != null)
        {
            mShowTweener.Kill();
            mShowTweener = null;
        }
        if (mHideTweener != null)
        {
            mHideTweener.Kill();
            mHideTweener = null;
        }
    }

    public void SwitchStatus(UIStatus status, params object[] args)
    {
        switch (status)
        {
            case UIStatus.Show:
                mStatus = UIStatus.Show;
                mIsOpen = true;
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                BlocksRaycasts = false;
                mHideTweener?.Pause();
                Show(args);
                SingletonMonoBehaviour<UIManager>.Instance.PlayOpenAudio(OpenAudio);
                if (mShowTweener != null)
                {
                    mShowTweener.Restart();
                }
                else
                {
                    SwitchStatus(UIStatus.Idle);
                }
                break;
            case UIStatus.Idle:
                mStatus = UIStatus.Idle;
                Container.CanvasGroup.alpha = 1f;
                BlocksRaycasts = true;
                break;
            case UIStatus.Refresh:
                // An open panel that was hidden (UIManager.ShowPanel) is shown again. A refresh
                // during the fade-in leaves the fade to finish and switch to Idle.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                Refresh(args);
                SingletonMonoBehaviour<UIManager>.Instance.PlayIdleAudio(IdleAudio);
                if (mStatus != UIStatus.Show)
                {
                    mStatus = UIStatus.Idle;
                }
                break;
            case UIStatus.Hiding:
                mStatus = UIStatus.Hiding;
                mIsOpen = false;
                BlocksRaycasts = false;
                mShowTweener?.Pause();
                Hide();
                SingletonMonoBehaviour<UIManager>.Instance.PlayHideAudio(HideAudio);
                if (mHideTweener != null && gameObject.activeInHierarchy)
                {
                    mHideTweener.Restart();
                }
                else
                {
                    SwitchStatus(UIStatus.NotActive);
                }
                break;
            case UIStatus.NotActive:
                mStatus = UIStatus.NotActive;
                Container.CanvasGroup.alpha = 0f;
                BlocksRaycasts = false;
                gameObject.SetActive(false);
                // Only cached panels are opened again once closed; the others are destroyed.
                if (!Cacheable)
                {
                    SingletonMonoBehaviour<UIManager>.Instance.Destroy(this);
                }
                break;
        }
    }

    private void OnShowTweenComplete()
    {
        if (mStatus == UIStatus.Show)
        {
            SwitchStatus(UIStatus.Idle);
        }
    }

    private void OnHideTweenComplete()
    {
        if (mStatus == UIStatus.Hiding)
        {
            SwitchStatus(UIStatus.NotActive);
        }
    }

    #endregion

    #region 位置

    /// <summary>
    /// The part of the panel that is moved: the child named "Root" (or "root"), else the panel.
    /// </summary>
    protected RectTransform RootRectTransform
    {
        get
        {
            if (mRootRectTransform == null)
            {
                TransformContainer root = Container["Root"] ?? Container["root"];
                mRootRectTransform = root != null && root.rectTransform != null ? root.rectTransform : transform as RectTransform;
            }
            return mRootRectTransform;
        }
    }

    /// <summary>
    /// Opens the root from the mouse toward the lower right, offset pixels away from the cursor.
    /// </summary>
    public void SetRootPositionAccordingToMousePosition(int offset)
    {
        Vector3 mouse = Input.mousePosition;
        SetRootPositionAccordingToPosition(new Vector2(mouse.x + offset, mouse.y - offset), 1, 2);
    }

    public void SetRootPositionAccordingToPosition(Vector2 screenPos, UIDirection direction)
    {
        switch (direction)
        {
            case UIDirection.TopLeft:
                SetRootPositionAccordingToPosition(screenPos, 2, 1);
                break;
            case UIDirection.TopRight:
                SetRootPositionAccordingToPosition(screenPos, 1, 1);
                break;
            case UIDirection.LeftDown:
                SetRootPositionAccordingToPosition(screenPos, 2, 2);
                break;
            default:
                SetRootPositionAccordingToPosition(screenPos, 1, 2);
                break;
        }
    }

    /// <summary>
    /// Places the root beside a screen point. horizontal 1 opens to the right of the point, 2 to
    /// the left; vertical 1 opens upward, 2 downward. A side that leaves the screen is swapped for
    /// the other one, and the root is then kept inside the screen.
    /// </summary>
    public void SetRootPositionAccordingToPosition(Vector2 screenPos, int horizontal, int vertical)
    {
        RectTransform root = RootRectTransform;
        if (root == null)
        {
            return;
        }
        root.GetWorldCorners(sCorners);
        float width = sCorners[2].x - sCorners[0].x;
        float height = sCorners[2].y - sCorners[0].y;

        float left = horizontal == 2 ? screenPos.x - width : screenPos.x;
        if (horizontal == 2 && left < 0)
        {
            left = screenPos.x;
        }
        else if (horizontal != 2 && left + width > Screen.width)
        {
            left = screenPos.x - width;
        }

        float bottom = vertical == 1 ? screenPos.y : screenPos.y - height;
        if (vertical == 1 && bottom + height > Screen.height)
        {
            bottom = screenPos.y - height;
        }
        else if (vertical != 1 && bottom < 0)
        {
            bottom = screenPos.y;
        }

        MoveRoot(root, left, bottom, width, height);
    }

    /// <summary>
    /// Puts the root's childCorner on the target's targetCorner, spacingX away from the target
    /// sideways and spacingY along the way the root opens. When the root would leave the screen
    /// sideways it goes to the target's other side, and the result is true.
    /// </summary>
    public bool SetChildPositionRelativeToTarget(UIDirection targetCorner, UIDirection childCorner, RectTransform target, float spacingX, float spacingY = 0)
    {
        RectTransform root = RootRectTransform;
        if (root == null || target == null)
        {
            return false;
        }
        root.GetWorldCorners(sCorners);
        float width = sCorners[2].x - sCorners[0].x;
        float height = sCorners[2].y - sCorners[0].y;
        target.GetWorldCorners(sCorners);

        float left, bottom;
        GetPlacement(targetCorner, childCorner, spacingX, spacingY, width, height, out left, out bottom);
        bool flipped = false;
        if (left < 0 || left + width > Screen.width)
        {
            float flippedLeft, flippedBottom;
            GetPlacement(Mirror(targetCorner), Mirror(childCorner), spacingX, spacingY, width, height, out flippedLeft, out flippedBottom);
            if (flippedLeft >= 0 && flippedLeft + width <= Screen.width)
            {
                left = flippedLeft;
                bottom = flippedBottom;
                flipped = true;
            }
        }

        MoveRoot(root, left, bottom, width, height);
        return flipped;
    }

    /// <summary>
    /// sCorners holds the target's world corners: 0 bottom left, 1 top left, 2 top right, 3 bottom
    /// right.
    /// </summary>
    private static void GetPlacement(UIDirection targetCorner, UIDirection childCorner, float spacingX, float spacingY, float width, float height, out float left, out float bottom)
    {
        Vector3 point = sCorners[CornerIndex(targetCorner)];
        bool childOnLeftSide = childCorner == UIDirection.TopLeft || childCorner == UIDirection.LeftDown;
        bool childOnTop = childCorner == UIDirection.TopLeft || childCorner == UIDirection.TopRight;
        bool targetOnRightSide = targetCorner == UIDirection.TopRight || targetCorner == UIDirection.RightDown;

        // The gap points away from the target: right of a right corner, left of a left corner.
        float x = point.x + (targetOnRightSide ? spacingX : -spacingX);
        float y = point.y + (childOnTop ? -spacingY : spacingY);
        left = childOnLeftSide ? x : x - width;
        bottom = childOnTop ? y - height : y;
    }

    private static int CornerIndex(UIDirection corner)
    {
        switch (corner)
        {
            case UIDirection.LeftDown:
                return 0;
            case UIDirection.TopLeft:
                return 1;
            case UIDirection.TopRight:
                return 2;
            default:
                return 3;
        }
    }

    private static UIDirection Mirror(UIDirection corner)
    {
        switch (corner)
        {
            case UIDirection.TopLeft:
                return UIDirection.TopRight;
            case UIDirection.TopRight:
                return UIDirection.TopLeft;
            case UIDirection.LeftDown:
                return UIDirection.RightDown;
            default:
                return UIDirection.LeftDown;
        }
    }

    /// <summary>
    /// Keeps the rect inside the screen and moves the root so its bottom-left corner lands on
    /// (left, bottom). An overlay canvas has world units equal to screen pixels.
    /// </summary>
    private static void MoveRoot(RectTransform root, float left, float bottom, float width, float height)
    {
        left = Mathf.Clamp(left, 0, Mathf.Max(0, Screen.width - width));
        bottom = Mathf.Clamp(bottom, 0, Mathf.Max(0, Screen.height - height));
        root.GetWorldCorners(sCorners);
        Vector3 position = root.position;
        position.x += left - sCorners[0].x;
        position.y += bottom - sCorners[0].y;
        root.position = position;
    }

    #endregion
}

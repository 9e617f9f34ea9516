/*
 * Opens a panel through UIManager while the pointer is over this object and closes it when the
 * pointer leaves or the component is disabled. Init or InitFixedPositionPanel must be called
 * first; either one chooses whether the panel comes from UIManager.OpenUnique with stored
 * arguments or from a caller-supplied factory. In fixed-position mode, a coroutine waits one frame
 * after opening and then places the panel next to this object's RectTransform using Anchor, Pivot
 * and Offset. PanelID ties showing and hiding together: ShowPanel records it and HidePanel closes
 * the panel by it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;


public class ToolTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Anchor and Pivot are passed unchanged to SetChildPositionRelativeToTarget when the panel is
    /// placed at a fixed position.
    /// </summary>
    public PanelBase.UIDirection Anchor = PanelBase.UIDirection.TopRight;
    public PanelBase.UIDirection Pivot = PanelBase.UIDirection.TopLeft;

    /// <summary>
    /// Passed as the last positioning argument, after a literal 0, in SetPositionCoroutine.
    /// </summary>
    public int Offset = 5;

    /// <summary>
    /// OnPointerEnter and Refresh do nothing while this is false, so hovering before Init shows
    /// nothing.
    /// </summary>
    protected bool isInitialized;
    
    public bool IsShowing
    {
        get => isShowing;
        private set { isShowing = value; }
    }

    /// <summary>
    /// Id of the last panel ShowPanel obtained; OnPointerEnter resets it to 0, and HidePanel closes
    /// the panel with this id.
    /// </summary>
    protected int PanelID;
    protected PanelEnum mPanelEnum;
    /// <summary>
    /// The positioning coroutine; HidePanel stops it so it cannot position a panel that has already
    /// been closed.
    /// </summary>
    protected Coroutine RunningCoroutine;
    protected bool FixedPosition; //是否只有在第一次打开时设置位置（打开时一般是固定位置的）
    /// <summary>
    /// Selects which panel source ShowPanel uses; each Init overload sets it together with the
    /// matching field.
    /// </summary>
    private ArgsType m_ArgsType;
    private object[] mArgs;
    private System.Func<PanelBase> PanelFunc;
    private bool isShowing = false;
    public bool IsInitialized => isInitialized;

    private enum ArgsType
    {
        Params,
        Func
    }
    
    public void InitFixedPositionPanel(PanelEnum panelEnum, System.Func<PanelBase> func)
    {
        FixedPosition = true;
        isInitialized = true;
        mPanelEnum = panelEnum;
        PanelFunc = func;
        m_ArgsType = ArgsType.Func;
    }
    
    public void InitFixedPositionPanel(PanelEnum panelEnum, params object[] args)
    {
        FixedPosition = true;
        isInitialized = true;
        mPanelEnum = panelEnum;
        mArgs = args;
        m_ArgsType = ArgsType.Params;
    }


    public void Init(PanelEnum panelEnum, System.Func<PanelBase> func)
    {
        FixedPosition = false;
        isInitialized = true;
        mPanelEnum = panelEnum;
        PanelFunc = func;
        m_ArgsType = ArgsType.Func;
    }

    public virtual void Init(PanelEnum panelEnum,params object[] args)
    {
        FixedPosition = false;
        mPanelEnum = panelEnum;
        mArgs = args;
        isInitialized = true;
        m_ArgsType = ArgsType.Params;
    }

    /// <summary>
    /// Clears the panel sources and blocks later shows, but leaves any open panel and IsShowing as
    /// they are.
    /// </summary>
    public void UnInit()
    {
        isInitialized = false;
        PanelFunc = null;
        mArgs = null;
    }

    /// <summary>
    /// Re-runs ShowPanel while a panel is showing, so the panel is opened again from the current
    /// sources.
    /// </summary>
    public void Refresh()
    {
        if (isInitialized)
        {
            if (IsShowing)
            {
                ShowPanel();
            }
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (isInitialized)
        {
            IsShowing = true;
            PanelID = 0;
            ShowPanel();
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        HidePanel();
    }
    
    public virtual void ShowPanel()
    {
        // Only drops the reference; a coroutine started earlier keeps running.
        RunningCoroutine = null;
        PanelBase panel;
        switch (m_ArgsType)
        {
            case ArgsType.Params:
                panel = UIManager.Instance.OpenUnique(mPanelEnum, mArgs);
                break;
            case ArgsType.Func:
                panel = PanelFunc();
                break;
            // Any other value falls back to the argument-based path.
            default:
                panel = UIManager.Instance.OpenUnique(mPanelEnum, mArgs);
                break;
        }
        
        if (panel != null)
        {
            PanelID = panel.PanelID;
            if (FixedPosition)
            {
                ShowAtFixedPosition(panel);
            }
        }
        else
        {
            // When no panel is returned while the tooltip counts as showing, it closes whatever
            // panel PanelID still names.
            if (isShowing)
            {
                UIManager.Instance.Close(PanelID);
            }
        }
    }

    protected void ShowAtFixedPosition(PanelBase panel)
    {
        panel.IsFixedPosition = true;
        RunningCoroutine = StartCoroutine(SetPositionCoroutine());
    }

    protected IEnumerator SetPositionCoroutine()
    {
        // Waits one frame, then looks the panel up again by PanelID instead of keeping the
        // reference passed to ShowAtFixedPosition.
        yield return null;
        var panel = UIManager.Instance.GetPanel(PanelID);
        panel.SetChildPositionRelativeToTarget(Anchor, Pivot, transform as RectTransform, 0, Offset);
    }

    protected void HidePanel()
    {
        // Checking IsShowing first means repeated calls from pointer exit and OnDisable close the
        // panel just once.
        if (IsShowing)
        {
            UIManager.Instance.Close(PanelID);
            IsShowing = false;
            if (RunningCoroutine != null)
            {
                StopCoroutine(RunningCoroutine);
            }
        }
    }

    private void OnDisable()
    {
        HidePanel();
    }
}

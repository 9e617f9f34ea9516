/*
 * A right-click popup menu whose layout comes from static arguments that SetArgs stores before the
 * panel opens. Show creates ItemAmount buttons and rebuilds the layout so the root has its final
 * size. It then pins the root by its top-left or top-right corner, and shows or hides a reverse
 * mask around an optional target rect. While the menu is open it listens for PopupMenu_SetItem
 * events, through which callers fill each item's text and callback by index. Hide clears the items
 * and the listener, and a right mouse click closes the panel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using UIWidgets;

public class PanelPopupMenuInEditor : PanelBase
{
    /// <summary>
    /// Parameters for one opening of the menu, read by Show.
    /// </summary>
    public class UIArgs
    {
        public int ItemAmount;
        public UIDirection AnchorFlag;
        public Vector2 AnchorPos;
        public RectTransform MaskTargetRect;
        public RectTransform CanvasRect;
    }

    /// <summary>
    /// Static, so it can be filled before any instance exists; Show reads it without a null check,
    /// so one SetArgs overload must run before the panel opens.
    /// </summary>
    static UIArgs Args;

    public ItemList mItemList;
    public MutiRect mMutiRect;

    /// <summary>
    /// 设置界面参数。必须在打开界面前调用。
    /// </summary>
    /// <param name="itemAmount">菜单项的数量</param>
    /// <param name="anchorFlag">锚点方向</param>
    /// <param name="anchorPos">锚点在屏幕中的位置</param>
    public static void SetArgs(int itemAmount, UIDirection anchorFlag, Vector2 anchorPos)
    {
        if (Args == null)
            Args = new UIArgs();

        Args.ItemAmount = itemAmount;
        Args.AnchorFlag = anchorFlag;
        Args.AnchorPos = anchorPos;
        // Clearing both rects keeps a mask target from an earlier opening from carrying over; with
        // a null target Show hides mMutiRect.
        Args.MaskTargetRect = null;
        Args.CanvasRect = null;
    }

    /// <summary>
    /// 设置界面参数。必须在打开界面前调用。
    /// </summary>
    /// <param name="itemAmount">菜单项的数量</param>
    /// <param name="anchorFlag">锚点方向</param>
    /// <param name="anchorPos">锚点在屏幕中的位置</param>
    /// <param name="targetRect">UIMask的选取目标</param>
    public static void SetArgs(int itemAmount, UIDirection anchorFlag, Vector2 anchorPos, RectTransform targetRect, RectTransform canvasRect)
    {
        if (Args == null)
            Args = new UIArgs();

        Args.ItemAmount = itemAmount;
        Args.AnchorFlag = anchorFlag;
        Args.AnchorPos = anchorPos;
        Args.MaskTargetRect = targetRect;
        Args.CanvasRect = canvasRect;
    }

    public override void Init(params object[] args)
    {
        mItemList.Init();
        mContainer["Button"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        for (int i = 0; i < Args.ItemAmount; i++)
        {
            // Every item button closes the menu through OnCancel; the per-item callbacks arrive
            // later through SetItem.
            Transform buttonTrans = mItemList.InstantiateItem();
            TransformContainer button = mContainer[buttonTrans];
            button.SetButtonOnClick(OnCancel);
        }

        RectTransform rootTrans = mContainer["Root"].rectTransform;
        // Rebuilding now gives the root its size for the items just added, before it is anchored
        // and positioned.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rootTrans);

        // TopLeft puts the anchor and pivot at (0,1), so the root's top-left corner sits on the
        // anchor; every other direction uses (1,1), the top-right corner.
        if (Args.AnchorFlag == UIDirection.TopLeft)
        {
            rootTrans.anchorMin = new Vector2(0, 1);
            rootTrans.anchorMax = new Vector2(0, 1);
            rootTrans.pivot = new Vector2(0, 1);
        }
        else
        {
            rootTrans.anchorMin = Vector2.one;
            rootTrans.anchorMax = Vector2.one;
            rootTrans.pivot = Vector2.one;
        }
        // The second argument follows the anchor choice above: 1 for TopLeft, 2 for any other
        // direction.
        SetRootPositionAccordingToPosition(Args.AnchorPos, (Args.AnchorFlag == UIDirection.TopLeft) ? 1 : 2, 2);

        if (Args.MaskTargetRect == null)
            mMutiRect.gameObject.SetActive(false);
        else
        {
            mMutiRect.gameObject.SetActive(true);
            mMutiRect.SetRevertMask(Args.MaskTargetRect, Args.CanvasRect, UILayer.layerTrans as RectTransform);
        }

        // Registered on every Show and removed in Hide, so SetItem only runs while the items it
        // looks up by index exist.
        EventDispatcher.AddListener<int, string, UnityAction>(Events.EventType.PopupMenu_SetItem, SetItem);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mItemList.Clear();
        EventDispatcher.RemoveListener<int, string, UnityAction>(Events.EventType.PopupMenu_SetItem, SetItem);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Fills one item; a null callback greys it out by disabling both the Button and its
    /// ColorTransition, otherwise both are enabled and the callback is added to onClick with
    /// AddListener.
    /// </summary>
    private void SetItem(int index, string text, UnityAction callback)
    {
        var item = mItemList.GetItem(index);
        TransformContainer transformContainer = mContainer[item];
        transformContainer["Text"].TextMeshProUGUI.text = text;
        if (callback == null)
        {
            transformContainer.Button.interactable = false;
            transformContainer.GetComponent<ColorTransition>().interactable = false;
        }
        else
        {
            transformContainer.Button.interactable = true;
            transformContainer.GetComponent<ColorTransition>().interactable = true;
            transformContainer.Button.onClick.AddListener(callback);
        }
    }

    void Update()
    {
        // Input is ignored while the panel is closed.
        if (isOpen == false)
            return;

        if (Input.GetKeyDown(KeyCode.Mouse1))
        {
            // A right mouse button press (Mouse1) closes the menu through the UIManager.
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }
}

/*
 * Shows a popup menu with a given number of buttons next to an anchor position, optionally with a
 * reverse mask around a target rect. Callers set the layout through one of the static SetArgs
 * overloads before opening the panel. They then fill each button by raising PopupMenu_SetItem with
 * an index, a label and a callback. Every item button and the panel's own Button close the menu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Events;

public class PanelPopupMenu : PanelBase
{
    public class UIArgs
    {
        public int ItemAmount;
        public float ItemWidth;
        public UIDirection AnchorFlag;
        public Vector2 AnchorPos;
        public RectTransform MaskTargetRect;
        public RectTransform CanvasRect;
    }
    /// <summary>
    /// Static and shared by all instances; Show reads it directly, so SetArgs must run before the
    /// panel is opened.
    /// </summary>
    private static UIArgs Args;

    public ItemList mItemList;
    public MutiRect mMutiRect;

    public static void SetArgs(
        int itemAmount,
        UIDirection anchorFlag,
        Vector2 anchorPos,
        float itemWidth = 115f)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }
        Args.ItemAmount = itemAmount;
        Args.AnchorFlag = anchorFlag;
        Args.AnchorPos = anchorPos;
        // This overload clears the mask rects so a mask from an earlier call is not reused; Show
        // then hides the mask.
        Args.MaskTargetRect = null;
        Args.CanvasRect = null;
        Args.ItemWidth = itemWidth;
    }
    public static void SetArgs(
        int itemAmount,
        UIDirection anchorFlag,
        Vector2 anchorPos,
        RectTransform targetRect,
        RectTransform canvasRect,
        float itemWidth = 115f)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }
        Args.ItemAmount = itemAmount;
        Args.AnchorFlag = anchorFlag;
        Args.AnchorPos = anchorPos;
        Args.MaskTargetRect = targetRect;
        Args.CanvasRect = canvasRect;
        Args.ItemWidth = itemWidth;
    }

    public override void Init(params object[] args)
    {
        mItemList.Init(null);
        mContainer["Button"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // 设置宽度
        mContainer["Root"].rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Args.ItemWidth);
        // Each created item closes the menu on click; labels and extra callbacks arrive later
        // through SetItem.
        for (int i = 0; i < Args.ItemAmount; i++)
        {
            var transformContainer = mContainer[mItemList.InstantiateItem()];
            transformContainer.SetButtonOnClick(OnCancel);
        }


        // 锚点位置
        var rectTransform = mContainer["Root"].rectTransform;
        // Forces a layout pass so the root's size reflects the new items before its anchor and
        // position are set.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        // TopLeft anchors and pivots the root at its top-left corner; every other direction uses
        // the top-right corner.
        if (Args.AnchorFlag == UIDirection.TopLeft)
        {
            rectTransform.anchorMin = new Vector2(0, 1);
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.pivot = new Vector2(0, 1);
        }
        else
        {
            rectTransform.anchorMin = Vector2.one;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.pivot = Vector2.one;
        }
        SetRootPositionAccordingToPosition(Args.AnchorPos, (int)Args.AnchorFlag == 0 ? 1 : 2, 2);

        // 遮罩
        if (Args.MaskTargetRect == null)
        {
            mMutiRect.gameObject.SetActive(false);
        }
        else
        {
            mMutiRect.gameObject.SetActive(true);
            mMutiRect.SetRevertMask(
                Args.MaskTargetRect,
                Args.CanvasRect,
                UILayer.layerTrans as RectTransform);
        }

        // The listener stays active until Hide, so items can be set only while the menu is shown.
        EventDispatcher.AddListener<int, string, UnityAction>(Events.EventType.PopupMenu_SetItem, SetItem);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mItemList.Clear(true);
        EventDispatcher.RemoveListener<int, string, UnityAction>(Events.EventType.PopupMenu_SetItem, SetItem);
    }

    public override void UnInit()
    {
    }

    private void SetItem(int index, string text, UnityAction callback)
    {
        // index must address one of the items created in Show. A null callback leaves the label
        // visible but disables the button; otherwise the callback is added alongside the OnCancel
        // handler set in Show.
        var transformContainer = mContainer[mItemList.GetItem(index)];
        transformContainer["Text"].TextMeshProUGUI.text = text;
        if (callback == null)
        {
            transformContainer.Button.interactable = false;
        }
        else
        {
            transformContainer.Button.interactable = true;
            transformContainer.Button.onClick.AddListener(callback);
        }
    }
}

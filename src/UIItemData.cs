/*
 * Item slot that reports clicks, pointer enter and pointer exit with its ItemID and, as a
 * ScrollableTooltip, opens the item detail panel for that item. SetItemID stores the ID and fills
 * the name and amount texts from the item model.
 */
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIItemData : ScrollableTooltip, IPointerClickHandler
{
    public UnityAction<int> onClick;
    public UnityAction<int> onEnter;
    public UnityAction<int> onExit;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI AmountText;
    public int ItemID;
    public string AmountFormat = "{0}";

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            onClick?.Invoke(ItemID);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        onEnter?.Invoke(ItemID);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        onExit?.Invoke(ItemID);
    }

    public override void ShowPanel()
    {
        RunningCoroutine = null;
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(ItemID);
        // An ID without item data opens no detail panel.
        if (itemData == null)
        {
            return;
        }

        ItemDetailUIArgs args = ItemDetailUIArgs.Get();
        args.Item = itemData;
        args.EnableAltKey = true;
        // OpenUnique receives the pooled args, and the panel's PanelID is stored before the panel
        // is placed at the fixed position.
        PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
        PanelID = panel.PanelID;
        ShowAtFixedPosition(panel);
    }

    public void SetItemID(int itemID)
    {
        isInitialized = true;
        ItemID = itemID;
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
        if (NameText != null)
        {
            NameText.SetText(itemData?.GetName());
        }
        if (AmountText != null)
        {
            // A missing item shows 0 through AmountFormat, so the default "{0}" displays "0".
            AmountText.SetText(AmountFormat, itemData == null ? 0 : itemData.Amount);
        }
    }
}

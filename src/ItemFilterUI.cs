/*
 * A button and icon that open the item filter panel for a shared ItemFilter and show whether that
 * filter differs from its default. Init subscribes the owner's callback and the icon refresh to
 * onFilterChanged, which is handed to the panel. SetData must supply the filter and layer before
 * the icon updates or the button is clicked.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Custom;

public class ItemFilterUI : MonoBehaviour
{
    private ItemFilter Filter;   //筛选对象
    private int Layer;

    public Image Icon;
    public Button Button;
    public UnityEvent onFilterChanged = new UnityEvent();   //新增事件

    public void Init(UnityAction callback)
    {
        onFilterChanged.AddListener(callback);
        onFilterChanged.AddListener(UpdateIcon);

        Button.onClick.AddListener(() =>
        {
            //打开筛选对象面板，并注入筛选事件和筛选对象
            SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.ItemFilter, Layer, transform as RectTransform, Filter, onFilterChanged);
        });
    }

    public void SetData(ItemFilter filter, int layer)
    {
        Filter = filter;
        Layer = layer;

        UpdateIcon();
    }
    private void UpdateIcon()
    {
        if (Filter.IsDefault())
            Icon.sprite = Util.GetSprite("icon_24.png");
        else
            Icon.sprite = Util.GetSprite("icon_25.png");
    }
}

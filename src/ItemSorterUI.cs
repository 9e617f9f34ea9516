using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sort button of an item list: it opens the sort editor beside itself with the options saved
/// under the current key, and the editor hands the confirmed options to the callback.
/// </summary>
public class ItemSorterUI : MonoBehaviour
{
    public Button Button;

    private int Layer;
    private string SorterKey;
    private Action<List<ItemSortOption>> Callback;

    /// <summary>
    /// The click listener is added here, so call once.
    /// </summary>
    public void Init(int layer, Action<List<ItemSortOption>> callback)
    {
        Layer = layer;
        Callback = callback;
        Button.onClick.AddListener(() =>
        {
            List<ItemSortOption> options = SingletonMonoBehaviour<ItemModel>.Instance.Inventory.GetSortOptions(SorterKey);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.ItemSorter, Layer, transform as RectTransform, options, Callback);
        });
    }

    public void SetData(string sorterKey)
    {
        SorterKey = sorterKey;
    }
}

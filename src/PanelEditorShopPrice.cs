/*
 * Edits a shop's purchase price ratios per item subtype on a copy of
 * ShopInfo.PurchasePriceRatioMap. Show clones the map, ShowList builds one input row per subtype,
 * and OnConfirm stores the copy back, or null when it is empty. Each ratio is kept between 0 and
 * 10, and a ratio of 0 means no entry rather than a stored zero. The batch button sets all
 * subtypes to one value through a separate float editor.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEditorShopPrice : PanelBase
{
    public ItemList m_ItemList;
    /// <summary>
    /// Working copy of the ratio map keyed by subtype; it stays null when the shop had no map until
    /// a non-zero ratio is entered.
    /// </summary>
    private Dictionary<int, float> editingMap;
    private ShopInfo m_shopInfo;

    private System.Action m_Callback;

    public override void Init(params object[] args)
    {
        // No bind callback is given, because ShowList creates the rows directly.
        m_ItemList.Init(null);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["BatchBtn"].SetButtonOnClick(OnBatchBtn);
    }

    public override void Show(params object[] args)
    {
        m_shopInfo = args[0] as ShopInfo;
        m_Callback = args[1] as System.Action;
        editingMap = m_shopInfo.PurchasePriceRatioMap?.CloneObject(true);
        ShowList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        editingMap = null;
    }

    public override void UnInit()
    {
    }

    public override void OnConfirm()
    {
        // An empty or missing map is saved as null, so clearing every ratio removes the shop's
        // map.
        if (editingMap != null && editingMap.Count > 0)
        {
            m_shopInfo.PurchasePriceRatioMap = editingMap;
        }
        else
        {
            m_shopInfo.PurchasePriceRatioMap = null;
        }
        m_Callback.Invoke();
        UIManager.Instance.Close(this);
    }

    void OnBatchBtn()
    {
        // Receives the value from the float editor, which opens with 0.
        System.Action<float> callback = value =>
        {
            // For example, 12 becomes 10, and any value at or below 0 clears every ratio.
            value = Mathf.Clamp(value, 0.0f, 10.0f);
            if (value > 0.0f)
            {
                if (editingMap == null)
                {
                    editingMap = new Dictionary<int, float>();
                }
                // Writes every subtype in the game data, including Currency, which the list
                // hides.
                foreach (var pair in ItemModel.Instance.mGameData.ItemSubTypeInfoMap)
                {
                    editingMap[pair.Key] = value;
                }
            }
            else
            {
                editingMap?.Clear();
            }

            // Every existing row shows the clamped value that was written to the map.
            for (int i = 0; i < m_ItemList.Count; i++)
            {
                var container = mContainer[m_ItemList.GetItem(i)];
                container["Input"].InputField.text = value.ToString();
                
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorFloat, 0.0f, callback);
    }


    void ShowList()
    {
        // Removes the rows of an earlier Show before rebuilding.
        m_ItemList.Clear(true);
        foreach (int ST in ItemModel.Instance.mGameData.SortedItemSubTypes)
        {
            // Currency gets no row, so its ratio can only be set through the batch button.
            if (ST == (int)ItemSubType.Currency)
                continue;
            var ST1 = ST;
            var container = mContainer[m_ItemList.InstantiateItem(-1, true)];
            container["Name"].TextMeshProUGUI.text = ((ItemSubType)ST).ToChinese();
            container["Input"].SetInputFieldOnEndEdit(value =>
            {
                // Unparsable text leaves 0, so it clears this subtype's ratio like an explicit 0;
                // for example, -3 and 15 become 0 and 10.
                float.TryParse(value, out float value1);
                value1 = Mathf.Clamp(value1, 0.0f, 10.0f);
                container["Input"].InputField.text = value1.ToString();
                if (value1 != 0.0f)
                {
                    if (editingMap == null)
                    {
                        editingMap = new Dictionary<int, float>();
                    }
                    editingMap[ST1] = value1;
                }
                else
                {
                    editingMap?.Remove(ST1);
                }
            });
            // Rows start from the copied map, and subtypes without an entry show 0.
            if (editingMap != null && editingMap.TryGetValue(ST1, out float value))
            {
                container["Input"].InputField.text = value.ToString();
            }
            else
            {
                container["Input"].InputField.text = "0";
            }
        }
    }
}

/*
 * Lets the player choose a character to steal with and an item to steal from a map entity, then
 * reports the choice through a callback. Show resolves the entity from an ID, stores the callback
 * and a snapshot of the entity's backpack item IDs, then builds one toggle per dispatched
 * character. Turning a character on makes it the thief and rebuilds the item list. Item rows
 * compute the success rate on hover for the rate label and again on click for the callback. A
 * global event can also rebuild the item list while the panel is shown, and Hide detaches it and
 * clears all per-show state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PanelSelectStolenItem : PanelBase
{
    [SerializeField]
    private DynamicItemList m_ItemList;
    [SerializeField]
    private ItemList m_ChrList;
    /// <summary>
    /// Receives the thief, the entity ID, the chosen item, the success rate, and a flag that is
    /// true when the item's ID is not in the backpack snapshot, which here means it was added from
    /// the target's equipment.
    /// </summary>
    private Action<Character, string, ItemData, float, bool> mCallback;
    private MapEntityData m_Entity;
    private Character m_Thief;
    /// <summary>
    /// Backpack item IDs captured once in Show; row clicks compare against this list, and it is not
    /// refreshed when the item list is rebuilt.
    /// </summary>
    private List<int> mBackpackList;

    public TextMeshProUGUI RateText;

    public override void Init(params object[] args)
    {
        // InitItem fills a row each time the list renders it, while OnItemInstantiate wires a
        // row's handlers only once, when the row is created.
        m_ItemList.Init(DynamicItemList.UIDataType.Generic, InitItem);
        m_ItemList.onDynamicItemInstantiate = OnItemInstantiate;

        m_ChrList.Init(null);

        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // args[0] must be the entity ID string and args[1] the callback; a value of another type
        // makes the cast throw InvalidCastException.
        m_Entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData((string)args[0]);
        mCallback = (Action<Character, string, ItemData, float, bool>)args[1];
        mBackpackList = m_Entity.GetBackpackList(true);

        ShowChrList();
        RateText.SetText(string.Empty);

        // Stays paired with the RemoveListener in Hide, so a hidden panel does not rebuild its
        // list against the state Hide has cleared.
        EventDispatcher.AddListener("SelectStolenItem.RefreshItemList", ShowItemList);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
        m_Thief = null;
        m_Entity = null;
        mBackpackList = null;
        m_ItemList.ClearList();

        EventDispatcher.RemoveListener("SelectStolenItem.RefreshItemList", ShowItemList);
    }

    public void ShowChrList()
    {
        m_ChrList.Clear(true);
        foreach (int chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            TransformContainer transformContainer = mContainer[m_ChrList.InstantiateItem(-1, true)];
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            transformContainer["Name"].TextMeshProUGUI.text = chr.GetName();
            transformContainer["Level"].TextMeshProUGUI.SetText("{0}", SingletonMonoBehaviour<MapEntityModel>.Instance.CalcStealPower(chr));
            transformContainer.SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    OnSelectChrItem(chr);
                }
            });
        }

        // Setting isOn to the value it already has raises no onValueChanged, so an already-on
        // first toggle has its event invoked by hand; both branches end with the first character
        // as thief and the item list built.
        Toggle firstToggle = mContainer[m_ChrList.GetItem(0)].Toggle;
        if (firstToggle.isOn)
        {
            firstToggle.onValueChanged.Invoke(true);
        }
        else
        {
            firstToggle.isOn = true;
        }
    }

    public void OnSelectChrItem(Character chr)
    {
        m_Thief = chr;
        ShowItemList();
    }

    public void ShowItemList()
    {
        using (ListPool<ItemData>.Block(out List<ItemData> itemList))
        {
            if (mBackpackList != null)
            {
                foreach (int itemID in mBackpackList)
                {
                    ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    // Only items whose info resolves are listed, and itemData?.InfoID keeps an
                    // unknown item ID from throwing here.
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo _))
                    {
                        itemList.Add(itemData);
                    }
                }
            }

            // The target character's equipped items are added after the backpack items only when
            // the entity is comatose or the thief's stealing knowledge level is exactly 500.
            if (m_Entity.CheckState(EntityState.Comatose) || m_Thief.GetKnowledgeLevel("stealing") == 500)
            {
                Character chr = m_Entity.GetTarget<Character>();
                using (ListPool<int>.Block(out List<int> equipedItemIDs))
                {
                    foreach (KeyValuePair<int, int> kv in chr.EquipMap)
                    {
                        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(kv.Value);
                        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo _))
                        {
                            itemList.Add(itemData);
                        }
                    }
                }
            }

            m_ItemList.SetDataList(itemList);
            m_ItemList.UpdateList(true);
        }
    }

    private void InitItem(Transform transform, int index)
    {
        TransformContainer transformContainer = mContainer[transform];
        // An index with no data blanks the name, and the amount text keeps whatever it showed
        // before.
        if (m_ItemList.TryGetData(index, out ItemData item))
        {
            transformContainer["Name"].TextMeshProUGUI.text = item.GetName();
            Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(transformContainer["Amount"].TextMeshProUGUI, item.Amount);
        }
        else
        {
            transformContainer["Name"].TextMeshProUGUI.text = string.Empty;
        }
    }

    private void OnItemInstantiate(Transform transform)
    {
        TransformContainer transformContainer = mContainer[transform];
        // Each handler looks up the row's current index and data when it fires instead of
        // capturing an item, so it follows whatever the row shows at that moment and does nothing
        // if the row maps to no data.
        transformContainer.SetButtonOnClick(() =>
        {
            if (!m_ItemList.TryGetItemIndex(transform, out int index))
            {
                return;
            }

            if (!m_ItemList.TryGetData(index, out ItemData itemData))
            {
                return;
            }

            float rate;
            // A comatose entity makes the steal certain; otherwise the rate depends on the thief,
            // the item and the item's full amount.
            if (m_Entity.CheckState(EntityState.Comatose))
            {
                rate = 1f;
            }
            else
            {
                rate = SingletonMonoBehaviour<MapEntityModel>.Instance.CalcStealingSuccessRate(m_Thief, itemData, itemData.Amount);
            }
            // The panel is not closed here, only by the close button or from outside.
            mCallback(m_Thief, m_Entity.ID, itemData, rate, mBackpackList == null || !mBackpackList.Contains(itemData.ID));
        });

        // Builds the item detail panel for the tooltip only when it is asked for, returning null
        // when the row has no data.
        Func<PanelBase> getPanelFunc = () =>
        {
            if (!m_ItemList.TryGetItemIndex(transform, out int index))
            {
                return null;
            }

            if (!m_ItemList.TryGetData(index, out ItemData itemData))
            {
                return null;
            }

            var itemDetailUIData = ItemDetailUIArgs.Get();
            itemDetailUIData.Item = itemData;
            itemDetailUIData.EnableAltKey = true;
            PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIData);
            return panel;
        };
        transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, getPanelFunc);

        transformContainer.SetOnPointerEnter((go, eventData) =>
        {
            if (!m_ItemList.TryGetItemIndex(transform, out int index))
            {
                return;
            }

            if (!m_ItemList.TryGetData(index, out ItemData itemData))
            {
                return;
            }
            
            float rate;
            if (m_Entity.CheckState(EntityState.Comatose))
            {
                rate = 1f;
            }
            else
            {
                rate = SingletonMonoBehaviour<MapEntityModel>.Instance.CalcStealingSuccessRate(m_Thief, itemData, itemData.Amount);
            }
            // For example, a rate of 0.42 is shown as 42 followed by the success-rate text.
            RateText.SetText("{0:0}% 成功率", rate * 100);
        });
        transformContainer.SetOnPointerExit((go, eventData) =>
        {
            RateText.SetText(string.Empty);
        });
    }

    public void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}

/*
 * Lets the player pick a dispatched character and a poison-carrying backpack item, then applies
 * that poison through PoisonModel.Empoison against the entity the map is interacting with. Show
 * resets the selection, fills the character list with success rates against that entity, and fills
 * the dynamic poison list. Row toggles write m_SelectedChr and m_SelectedItem. The confirm button
 * stays disabled until an item toggle turns on, and OnConfirm closes the panel after applying the
 * poison.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PanelPoisoning : PanelBase
{
    public ItemList ChrList;
    [SerializeField]
    private DynamicItemList m_PoisonList;
    private Character m_SelectedChr;
    private ItemData m_SelectedItem;
    private MapEntityData m_TargetEntity;
    public override void Init(params object[] args)
    {
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        ChrList.Init(null);
        m_PoisonList.Init(DynamicItemList.UIDataType.Generic, OnItemUpdate);
        m_PoisonList.onDynamicItemInstantiate += OnItemInstantiate;
    }
    public override void Show(params object[] args)
    {
        m_SelectedChr = null;
        m_SelectedItem = null;
        // Read once per showing; the success rates and their target character come from this
        // entity.
        m_TargetEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        ShowChrList();
        ShowPoisonList();
        mContainer["ConfirmBtn"].Button.interactable = false;
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        m_PoisonList.ClearList();
        mContainer["ConfirmBtn"].Button.interactable = false;
    }
    public override void UnInit()
    {
    }
    /// <summary>
    /// Does nothing until an item is selected. The character comes from the first-row selection
    /// made in ShowChrList unless another row was chosen.
    /// </summary>
    public override void OnConfirm()
    {
        if (m_SelectedItem == null)
        {
            return;
        }
        SingletonMonoBehaviour<PoisonModel>.Instance.Empoison(m_SelectedChr, m_SelectedItem);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    private void ShowChrList()
    {
        // Reuses existing rows for the first indexes and creates only the extra ones; TrimItem
        // below removes rows beyond the current count.
        for (int i = 0; i < SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Count; ++i)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList[i]);
            TransformContainer transformContainer;
            if (i < ChrList.Count)
            {
                transformContainer = mContainer[ChrList.GetItem(i)];
            }
            else
            {
                transformContainer = mContainer[ChrList.InstantiateItem()];
            }
            // The rate is scaled by 100 and shown as a percentage with one decimal place next to
            // the poison knowledge level; for example, 0.375 displays as 37.5%.
            var successRate = SingletonMonoBehaviour<PoisonModel>.Instance.GetEmpoisonSuccessRate(chr, m_TargetEntity, m_TargetEntity.GetTarget<Character>()) * 100;
            transformContainer["Name"].TextMeshProUGUI.text = chr.GetName();
            transformContainer["Level"].TextMeshProUGUI.SetText("{0}（{1:1}%）", chr.GetKnowledgeLevel(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID), successRate);
            transformContainer.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (isOn)
                {
                    m_SelectedChr = chr;
                }
            });
        }
        ChrList.TrimItem(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Count);
        // Turns the first row on silently, then invokes the handler directly so m_SelectedChr is
        // set even when the toggle was already on.
        mContainer[ChrList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[ChrList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
    }
    private void ShowPoisonList()
    {
        using (ListPool<ItemData>.Block(out var itemList))
        {
            var inventory = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetInventoryList(3);
            foreach (var itemDataID in inventory)
            {
                var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
                if (item == null)
                {
                    continue;
                }
                // Offers only items that contain a poison whose EmpoisonChrID is -1.
                if (item.ContainPoison != null && item.ContainPoison.EmpoisonChrID == -1)
                {
                    itemList.Add(item);
                }
            }
            // The pooled itemList is released when the using block ends, after SetDataList and
            // UpdateList have used it.
            m_PoisonList.SetDataList(itemList);
            m_PoisonList.UpdateList();
        }
    }
    private void OnItemUpdate(Transform transform, int index)
    {
        var transformContainer = mContainer[transform];
        m_PoisonList.TryGetData<ItemData>(index, out var item);
        transformContainer["Name"].TextMeshProUGUI.text = item.GetName();
        transformContainer["Level"].TextMeshProUGUI.SetText("{0}", item.ContainPoison.SkillLevel);
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(transformContainer["Amount"].TextMeshProUGUI, item.Amount);
        // Restores the selection mark on a reused row by matching item IDs, without firing the
        // toggle handler.
        transformContainer.Toggle.SetIsOnWithoutNotify(m_SelectedItem != null && m_SelectedItem.ID == item.ID);
    }
    private void OnItemInstantiate(Transform transform)
    {
        var transformContainer = mContainer[transform];
        System.Func<PanelBase> toolTipFunc = () =>
        {
            if (!m_PoisonList.TryGetItemIndex(transform, out var index))
            {
                return null;
            }
            if (!m_PoisonList.TryGetData<ItemData>(index, out var itemData))
            {
                return null;
            }
            var uiArgs = ItemDetailUIArgs.Get();
            uiArgs.Item = itemData;
            uiArgs.EnableAltKey = true;
            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, uiArgs);
        };
        transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, toolTipFunc);
        transformContainer.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn)
            {
                // Resolves which data the row shows at the moment of the event, because the row
                // may have been rebound since it was created.
                if (!m_PoisonList.TryGetItemIndex(transform, out var index))
                {
                    return;
                }
                if (!m_PoisonList.TryGetData<ItemData>(index, out var itemData))
                {
                    return;
                }
                m_SelectedItem = itemData;
                mContainer["ConfirmBtn"].Button.interactable = true;
            }
            else
            {
                // Turning a toggle off clears the selection and disables confirm again.
                m_SelectedItem = null;
                mContainer["ConfirmBtn"].Button.interactable = false;
            }
        });
    }
}

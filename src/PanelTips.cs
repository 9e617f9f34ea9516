/*
 * Shows one row per active tip from TipsModel and keeps the rows in step with model events.
 * ShowTipList rebuilds every row in ascending ID order. While the panel is shown, the "Tips.*"
 * events add, update and remove rows and rewrite or trim their sub-items. Each row and sub-row is
 * found again through its transform instance ID, which keys the component maps and the running
 * flicker tweens. Clicking a row either expands or collapses its sub-list or runs a type-specific
 * action. Clicking a sub-row opens the UI for the entity it names.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;

public class PanelTips : PanelBase
{
    //展示的tip
    public ItemList mTipItemList;

    /// <summary>
    /// Indexed directly by TipInfo.Importance, so every importance value used must be a valid index
    /// into this array.
    /// </summary>
    public Sprite[] Icons;

    public Color DefaultFlickerColor;

    //instanceid to ui tip item
    private Dictionary<int, UITipItem> UITipItemMap;
    private Dictionary<int, UISubTipItem> UISubTipItemMap;

    /// <summary>
    /// Flicker tweens still running, keyed by the row's transform instance ID, so a tween can be
    /// killed before that row is reused or the list is rebuilt.
    /// </summary>
    private Dictionary<int, Tweener> UsingTweeners;


    public override void Init(params object[] args)
    {
        mTipItemList.Init();
        UsingTweeners = new Dictionary<int, Tweener>();
        UITipItemMap = new Dictionary<int, UITipItem>();
        UISubTipItemMap = new Dictionary<int, UISubTipItem>();
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // The list is rebuilt before the listeners are added, so events raised during the rebuild
        // are not handled twice.
        ShowTipList();
        EventDispatcher.AddListener<TipData>("Tips.AddTip", OnAddTip);
        EventDispatcher.AddListener<TipData>("Tips.UpdateTip", OnUpdateTip);
        EventDispatcher.AddListener<int>("Tips.RemoveTip", OnRemoveTip);
        EventDispatcher.AddListener<int, int>("Tips.SetSubItem", SetSubItem);
        EventDispatcher.AddListener<int, int>("Tips.ClearSpareSubItem", ClearSpareSubItem);
    }

    public override void Hide()
    {
        // These must mirror the AddListener calls in Show exactly; otherwise a handler stays
        // registered and runs again after the next Show.
        EventDispatcher.RemoveListener<TipData>("Tips.AddTip", OnAddTip);
        EventDispatcher.RemoveListener<TipData>("Tips.UpdateTip", OnUpdateTip);
        EventDispatcher.RemoveListener<int>("Tips.RemoveTip", OnRemoveTip);
        EventDispatcher.RemoveListener<int, int>("Tips.SetSubItem", SetSubItem);
        EventDispatcher.RemoveListener<int, int>("Tips.ClearSpareSubItem", ClearSpareSubItem);
    }


    private void ShowTipList()
    {
        // Kill(false) stops each tween without firing OnComplete, so the Remove inside the
        // callback never runs during this loop; the dictionary is emptied just after.
        foreach (var kv in UsingTweeners)
        {
            kv.Value.Kill(false);
        }
        UsingTweeners.Clear();

        mTipItemList.Clear();

        // During the overture no rows are built at all, and AddTip applies the same check.
        if (GameTempValue.IsOverture)
            return;

        Dictionary<int, TipData> tipMap = TipsModel.Instance.GetAllTipMap();


        using (ListPool<TipData>.Block(out List<TipData> tipDatas))
        {
            foreach (var kv in tipMap)
            {
                tipDatas.Add(kv.Value);
            }

            // Rows are built in ascending tip ID order, for example IDs 5, 2, 9 become rows 2, 5,
            // 9. The initial rebuild passes false, so none of these rows flicker.
            tipDatas.Sort((a, b) =>
            {
                return a.ID.CompareTo(b.ID);
            });

            foreach (var tipData in tipDatas)
            {
                AddTip(tipData, false);
            }
        }
    }


    private Transform GetTipUI(int type)
    {
        // Linear scan that returns the first row whose cached UITipItem has the given type, or
        // null when no such row is shown.
        for (int i = 0; i < mTipItemList.Count; i++)
        {
            Transform item = mTipItemList.GetItem(i);

            if (UITipItemMap.TryGetValue(item.GetInstanceID(), out UITipItem uitip) && uitip.TipType == type)
            {
                return item;
            }
        }
        return null;
    }


    void OnAddTip(TipData tipData)
    {
        AddTip(tipData, true);
    }
    void AddTip(TipData tipData, bool applyFlicker)
    {
        // Checked here as well because OnAddTip can arrive while the overture is active.
        if (GameTempValue.IsOverture)
            return;
        
        TransformContainer trans = mContainer[mTipItemList.InstantiateItem(0, false)];


        TipInfo tipInfo = TipsModel.Instance.GetTipInfo(tipData.Type);
        trans["Icon"].Image.sprite = Icons[tipInfo.Importance];
        trans.ItemList.Init();

        // Type, Switch, the arrow and the flicker are all reset below, because the instantiated
        // item can carry state from an earlier use.
        int cid = trans.transform.GetInstanceID();
        if (!UITipItemMap.TryGetValue(cid, out var uitip))
        {
            uitip = trans.GetComponent<UITipItem>();
            uitip.mOnPointerClick = OnTipItemClick;
            UITipItemMap[cid] = uitip;
        }

        uitip.TipType = tipData.Type;
        // A new row always starts collapsed, with the arrow at zero rotation, matching the
        // collapsed branch in OnTipItemClick.
        uitip.Switch = false;

        if (tipInfo.HasSubItem)
        {
            trans["Arrow"].rectTransform.localEulerAngles = Vector3.zero;
            trans["Arrow"].Active = true;
        }
        else
        {
            trans["Arrow"].Active = false;
        }

        trans.Active = true;

        tipData.SetText(trans["Content"].TextMeshProUGUI);

        // Only tips added through the event can flicker; rows from a rebuild never do.
        if (applyFlicker && tipInfo.Flickering)
        {
            trans["Flicker"].Active = true;
            // Color is reset first so each fade starts from the default color instead of the alpha
            // left by an earlier, interrupted tween.
            trans["Flicker"].Image.color = DefaultFlickerColor;

            int cinstanceid = trans.transform.GetInstanceID();
            if (UsingTweeners.TryGetValue(cinstanceid, out var tween))
            {
                tween.Kill(false);
            }
            // Holds the flicker for 2 seconds, then fades alpha to 0 over 2 seconds. On completion
            // the flicker is hidden and its entry is dropped from UsingTweeners.
            tween = trans["Flicker"].Image.DOFade(0, 2).SetDelay(2).OnComplete(() =>
            {
                trans["Flicker"].Active = false;
                UsingTweeners.Remove(cinstanceid);
            });
            UsingTweeners[cid] = tween;
        }
        else
        {
            trans["Flicker"].Active = false;
        }
    }

    void OnUpdateTip(TipData tipData)
    {
        // Only the text is rewritten. The icon, arrow and sub-items keep their current state, and
        // nothing happens if no row of that type is shown.
        Transform ti = GetTipUI(tipData.Type);

        if (ti != null)
        {
            tipData.SetText(mContainer[ti]["Content"].TextMeshProUGUI);
        }
    }
    
    void OnTipItemClick(GameObject gameObject, PointerEventData pointerEventData)
    {
        UITipItem uIBuildingStateItem = UITipItemMap[gameObject.transform.GetInstanceID()];
        TipInfo tipInfo = TipsModel.Instance.GetTipInfo(uIBuildingStateItem.TipType);

        // Expandable tips toggle on each click. Switch true means expanded, and it is flipped only
        // after the UI has changed.
        if (tipInfo.HasSubItem)
        {
            TipData tipData = TipsModel.Instance.GetTipData(uIBuildingStateItem.TipType);

            TransformContainer trans = mContainer[gameObject.transform];
            if (uIBuildingStateItem.Switch)
            {
                trans.ItemList.Clear();

                trans["Arrow"].rectTransform.localEulerAngles = Vector3.zero;
            }
            else
            {
                // Rotating to -90 marks the row as expanded. One sub-item is then built for each
                // current SubData entry.
                trans["Arrow"].rectTransform.localEulerAngles = new Vector3(0, 0, -90);

                for (int i = 0; i < tipData.SubDatas.Count; i++)
                {
                    SetSubItemUI(i, trans, tipInfo, tipData);
                }
            }
            uIBuildingStateItem.Switch = !uIBuildingStateItem.Switch;
        }
        else
        {
            if (uIBuildingStateItem.TipType == (int)TipType.HasEnrolling)
            {
                // Opens the building returned for 7 with toggle index 1, then closes the character
                // detail panel.
                int idx = BuildingModel.Instance.GetFinishedBuildingID(7);
                BuildingModel.Instance.SetBuildingSelectedToggleIdx(idx, 1);
                BuildingModel.Instance.OpenBuildingUI(idx);

                UIManager.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
            }
            else if (uIBuildingStateItem.TipType == (int)TipType.TravelingMerchant)
            {
                ShopModel.Instance.TradeWithTravelingMerchant();
            }
        }
    }

    private void SetSubItemUI(int index, TransformContainer tipUI, TipInfo tipInfo, TipData tipData)
    {
        // Stays empty when a lookup below fails or the sub-item type is not handled, so the
        // sub-row then shows blank text.
        string str = string.Empty;

        TipData.SubData data = tipData.SubDatas[index];

        switch (tipInfo.SubItemType)
        {
            case TipSubItemType.Character:
            {
                Character chr = CharacterModel.Instance.GetChrByID(data.IntValue);
                if (chr != null)
                {
                    str = chr.GetName();
                }
                break;
            }
            case TipSubItemType.Building:
            {
                BuildingData buildingData = BuildingModel.Instance.GetBuildingDataByID(data.IntValue);
                if (buildingData != null)
                {
                    // A shop with a non-negative type is labelled by its shop type name; any other
                    // building uses its BuildingInfo name.
                    if (SchoolShopModel.Instance.TryGetShopData(buildingData.ID, out SchoolShopData shopData) && shopData.Type >= 0)
                    {
                        str = SchoolShopModel.Instance.GetShopTypeName(shopData.Type);
                    }
                    else
                    {
                        BuildingInfo buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingData.InfoID);
                        str = buildingInfo.GetName();
                    }
                }

                break;
            }
            case TipSubItemType.CharacterItem:
            {
                Character chr = CharacterModel.Instance.GetChrByID(data.IntValue);
                if(chr!=null && ItemModel.Instance.TryGetItemInfo(data.StringValue, out ItemInfo itemInfo))
                {
                    str = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", chr.GetName(), itemInfo.GetText("Name"));
                }
                break;
            }
            case TipSubItemType.Seed:
            {
                if(ItemModel.Instance.TryGetItemInfo(data.StringValue, out ItemInfo itemInfo))
                {
                    str = Singleton<LocalizationManager>.Instance.Format("{0}({1})", itemInfo.GetText("Name"), data.IntValue);
                }
                break;
            }
        }


        TransformContainer trans;
        // Reuses the existing sub-row at this index and appends one only past the end. For
        // example, with 3 rows, index 1 is rewritten and index 3 creates a new row.
        if(tipUI.ItemList.Count>index)
        {
            trans = mContainer[tipUI.ItemList.GetItem(index)];
        }
        else
        {
            trans = mContainer[tipUI.ItemList.InstantiateItem()];
        }
        
        int insid = trans.transform.GetInstanceID();
        UISubTipItem subitem;
        if (!UISubTipItemMap.TryGetValue(insid, out subitem))
        {
            subitem = trans.GetComponent<UISubTipItem>();
            subitem.mOnPointerClick = OnSubItemClick;
            UISubTipItemMap[insid] = subitem;
        }

        // These values let OnSubItemClick find the same SubData in the model again when the row is
        // clicked.
        subitem.TipsType = tipData.Type;
        subitem.SubType = tipInfo.SubItemType;
        subitem.Index = index;
        trans["ContentText"].TextMeshProUGUI.text = str;
    }

    void OnSubItemClick(GameObject gameObject, PointerEventData pointerEventData)
    {
        UISubTipItem uISubTipItem = UISubTipItemMap[gameObject.transform.GetInstanceID()];

        // SubData is read from the model at click time, so Index must still be in range for the
        // current SubDatas list.
        TipData tipData = TipsModel.Instance.GetTipData(uISubTipItem.TipsType);

        switch (uISubTipItem.SubType)
        {
            case TipSubItemType.Character:
            case TipSubItemType.CharacterItem:
            {
                Character chr = CharacterModel.Instance.GetChrByID(tipData.SubDatas[uISubTipItem.Index].IntValue);
                // The detail panel opens only for characters that have joined the school; other
                // clicks do nothing.
                if (chr != null && chr.IsJoinedSchool())
                {
                    UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList
                        , CharacterModel.Instance.mUserData.PlayerChrIDList
                        , chr.ID
                        , UIAccess.Normal);
                }
                break;
            }
            case TipSubItemType.Building:
            {
                BuildingModel.Instance.OpenBuildingUI(tipData.SubDatas[uISubTipItem.Index].IntValue);
                break;
            }
            case TipSubItemType.Seed:
            {
                // Seed entries all open the farm building, whatever the clicked index.
                BuildingModel.Instance.OpenBuildingUI(FarmModel.Instance.mUserData.Data.ID);
                break;
            }
        }
    }

    void OnRemoveTip(int type)
    {
        Transform ti = GetTipUI(type);
        if (ti != null)
        {
            // Sub-items are cleared before the row itself is removed from the list.
            mContainer[ti].ItemList.Clear();
            mTipItemList.RemoveItem(ti.transform);
        }
    }

    void SetSubItem(int index, int type)
    {
        Transform ti = GetTipUI(type);
        // Collapsed or missing rows ignore sub-item updates; their sub-list is rebuilt from the
        // model when the row is next expanded.
        if (ti == null || !UITipItemMap[ti.GetInstanceID()].Switch)
            return;

        TipInfo tipInfo = TipsModel.Instance.GetTipInfo(type);
        TipData tidata = TipsModel.Instance.GetTipData(type);
        TransformContainer trans = mContainer[ti];

        SetSubItemUI(index, trans, tipInfo, tidata);
    }

    void ClearSpareSubItem(int type, int count)
    {
        Transform ti = GetTipUI(type);
        // Like SetSubItem, this only acts on a row that is shown and expanded.
        if (ti == null ||!UITipItemMap[ti.GetInstanceID()].Switch)
            return;

        TransformContainer trans = mContainer[ti];
        trans.ItemList.TrimItem(count);
    }


    public override void Refresh(params object[] args)
    {
        ShowTipList();
    }
}

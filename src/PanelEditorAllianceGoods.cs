/*
 * Edits the goods list of an AllianceInfo in place. UpdateList builds one row per
 * AllianceGoodsInfo with the item name, an item-detail tooltip and a remove button. Selecting a
 * row makes ShowInfo bind the item, price and relation widgets to that entry. OnAddBtn opens an
 * item picker and appends one entry for each chosen ID. The detail side is hidden while the list
 * is empty, and OK, confirm and cancel all run the callback and close the panel.
 */
using System;
using System.Collections.Generic;
using Custom;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorAllianceGoods : PanelBase
{
    private AllianceInfo mAllianceInfo;
    private Action Callback;
    public ItemList mItemList;
    public InputField ValueInput;
    public InputField RelationInput;
    public CustomToggleGroup ToggleGroup;
    
    public override void Init(params object[] args)
    {
        mItemList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
    }
    
    public override void Show(params object[] args)
    {
        // args[0] must be the AllianceInfo and args[1] the Action.
        this.mAllianceInfo = args[0] as AllianceInfo;
        this.Callback = args[1] as Action;
        
        UpdateList();
    }
    
    private void UpdateList()
    {
        mItemList.Clear();
        if (this.mAllianceInfo.GoodsInfoList != null)
        {
            // Switch-off is allowed only while the rows are built, so every toggle can start off
            // and exactly one is then selected.
            ToggleGroup.allowSwitchOff = true;

            for (int i = 0; i < this.mAllianceInfo.GoodsInfoList.Count; i++)
            {
                ItemInfo info;
                int index = i;
                var container = mContainer[mItemList.InstantiateItem()];
                // The label reads info with ?., so a null item shows an empty name.
                ItemModel.Instance.TryGetItemInfo(mAllianceInfo.GoodsInfoList[i].ItemInfoID, out info);

                container["Name"].Text.text = info?.GetText("Name");
                container["RemoveBtn"].SetButtonOnClick((() =>
                {
                    // Removes by the captured index, sets the list to null once it is empty and
                    // rebuilds the rows so that later indices are recaptured.
                    mAllianceInfo.GoodsInfoList.RemoveAt(index);
                    if (mAllianceInfo.GoodsInfoList.Count == 0)
                    {
                        mAllianceInfo.GoodsInfoList = null;
                    }
                    UpdateList();
                }));
                
                // The tooltip opens ItemDetail with the info captured for this row when it was
                // built.
                Func<PanelBase> getPanelFunc = () =>
                {
                    var args = ItemDetailUIArgs.Get();
                    args.Info = info;
                    args.EnableAltKey = true;
                    var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                };
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, getPanelFunc);
                container.SetCustomToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        ShowInfo(index);
                    }
                });
                container.CustomToggle.SetIsOnWithoutNotify(false);
            }
            
            if (mItemList.Count > 0)
            {
                mContainer[mItemList.GetItem(0)].CustomToggle.isOn = true;
            }
            
            ToggleGroup.allowSwitchOff = false;
        }

        // With a null or empty GoodsInfoList no rows exist after Clear, so the detail side is
        // hidden.
        mContainer["RightRoot"].Active = mItemList.Count != 0;
    }
    
    private void OnAddBtn()
    {
        // Each chosen ID becomes a new entry with the default price and relation. Duplicates are
        // not checked, so picking an item that is already listed adds a second entry.
        Action<List<string>> selectCallBack = (infoIDs) =>
        {
            if (mAllianceInfo.GoodsInfoList == null)
            {
                mAllianceInfo.GoodsInfoList = new List<AllianceGoodsInfo>();
            }

            foreach (var infoID in infoIDs)
            {
                var goodsInfo = new AllianceGoodsInfo()
                {
                    ItemInfoID = infoID
                };
                mAllianceInfo.GoodsInfoList.Add(goodsInfo);
            }
            
            UpdateList();
        };

        // Fills a pooled list with type -1 and passes 20 to the picker, where the single-choice
        // picker in ShowInfo passes 1.
        using (ListPool<ItemInfo>.Block(out var allInfoList))
        {
            ItemModel.Instance.GetItemInfoListByType(-1, allInfoList);
            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, allInfoList, 20, selectCallBack);
        }
    }
    
    private void ShowInfo(int index)
    {
        // All handlers bound below capture this entry and write into it.
        var goodInfo = this.mAllianceInfo.GoodsInfoList[index];
        ValueInput.text = goodInfo.Price.ToString();
        RelationInput.text = goodInfo.RelationValue.ToString();
        ItemInfo info;
        ItemModel.Instance.TryGetItemInfo(goodInfo.ItemInfoID, out info);
        mContainer["TemplateBtn"]["Text"].Text.text = info?.GetText("Name");
        mContainer["TemplateBtn"].SetButtonOnClick((() =>
        {
            Action<List<string>> selectCallBack = (infoIDs) =>
            {
                // Replacing the item updates the entry, the button label and the selected row's
                // name. The row's tooltip is bound again because the delegate from UpdateList
                // still holds the old info.
                goodInfo.ItemInfoID = infoIDs[0];
                ItemModel.Instance.TryGetItemInfo(goodInfo.ItemInfoID, out info);
                mContainer["TemplateBtn"]["Text"].Text.text = info?.GetText("Name");
                var enumerable = ToggleGroup.ActiveToggles();
                foreach (var customToggle in enumerable)
                {
                    mContainer[customToggle.transform]["Name"].Text.text = info?.GetText("Name");
                    Func<PanelBase> getPanelFunc = () =>
                    {
                        var args = ItemDetailUIArgs.Get();
                        args.Info = info;
                        args.EnableAltKey = true;
                        var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                        return panel;
                    };
                    mContainer[customToggle.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, getPanelFunc);
                }
            };
            using (ListPool<ItemInfo>.Block(out var allInfoList))
            {
                ItemModel.Instance.GetItemInfoListByType(-1, allInfoList);
                UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, allInfoList, 1, selectCallBack);
            }
        }));
        mContainer["ClearBtn"].SetButtonOnClick((() =>
        {
            // Clearing leaves the entry with no item and blanks both the button and the selected
            // row's name.
            goodInfo.ItemInfoID = null;
            mContainer["TemplateBtn"]["Text"].Text.text = string.Empty;
            
            var enumerable = ToggleGroup.ActiveToggles();
            foreach (var customToggle in enumerable)
            {
                mContainer[customToggle.transform]["Name"].Text.text = string.Empty;
            }
        }));
        
        ValueInput.onEndEdit.RemoveAllListeners();
        ValueInput.onEndEdit.AddListener(value =>
        {
            // Unparsable text gives 0, and the value is clamped to be non-negative, so "-5"
            // becomes 0.
            int.TryParse(value, out int price);
            price = Mathf.Clamp(price, 0, int.MaxValue);
            goodInfo.Price = price;
            ValueInput.text = price.ToString();
        });
        
        RelationInput.onEndEdit.RemoveAllListeners();
        RelationInput.onEndEdit.AddListener(value =>
        {
            int.TryParse(value, out int relationValue);
            // Clamped to the FriendinessInterval bounds from the game data. With an interval of
            // [-100, 100], for example, "150" is stored and shown as 100.
            relationValue = Mathf.Clamp(relationValue, AllianceModel.Instance.mGameData.FriendinessInterval[0], AllianceModel.Instance.mGameData.FriendinessInterval[1]);
            goodInfo.RelationValue = relationValue;
            RelationInput.text = relationValue.ToString();
        });
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
    }
    
    private void OnOKBtn()
    {
        Callback?.Invoke();
        UIManager.Instance.Close(this);
    }
    
    public override void OnConfirm() { OnOKBtn(); }
    /// <summary>
    /// Cancel also runs the callback, since the edits are already applied.
    /// </summary>
    public override void OnCancel() { OnOKBtn(); }
}

/*
 * Lists every characteristic from the character model as a toggle and returns the ticked IDs
 * through a callback. Show reads args[0] to choose single mode, in which the toggles share the
 * list's ToggleGroup so ticking one unticks the rest, and args[1] as the callback. Each toggle's
 * handler adds its ID to SelectedList or removes it, and OK passes that list on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PanelSelectCharacteristic : PanelBase
{
    public ItemList mItemList;

    private List<string> SelectedList;
    private Action<List<string>> Callback;

    public override void Init(params object[] args)
    {
        mItemList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        SelectedList = ListPool<string>.Get();
        // Rows are rebuilt on every Show, all starting unticked.
        mItemList.Clear();
        bool isSingleMode = (bool)args[0];
        Callback = (Action<List<string>>)args[1];
        foreach (var item in CharacterModel.Instance.mCharacteristicMap)
        {
            string id = item.Key;
            var data = item.Value;
            var container = mContainer[mItemList.InstantiateItem()];
            container["Name"].Text.text = data.Name;
            container.Toggle.SetIsOnWithoutNotify(false);
            if (isSingleMode)
            {
                container.Toggle.group = mContainer[mItemList.transform].ToggleGroup;
            }
            else
            {
                container.Toggle.group = null;
            }
            container.SetToggleOnValueChanged((isOn) =>
            {
                // In single mode the group unticks the previous row, whose handler removes its ID,
                // so the list holds at most one entry.
                if (isOn)
                {
                    if (!SelectedList.Contains(id))
                    {
                        SelectedList.Add(id);
                    }
                }
                else
                {
                    SelectedList.Remove(id);
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.CharacteristicDetail, null, data);
        }
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        ListPool<string>.Recycle(SelectedList);
    }

    public override void UnInit()
    {

    }

    private void OnOKBtn()
    {
        // Passes the pooled list itself, which goes back to the pool in Hide, so a caller that
        // keeps it must copy it.
        Callback?.Invoke(SelectedList);
        UIManager.Instance.Close(this);
    }
    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }
    public override void OnConfirm()
    {
        OnOKBtn();
    }
}

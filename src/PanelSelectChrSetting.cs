using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the character settings of one type as a toggle group and returns the chosen setting
/// through a callback. Show takes the type key and the callback, builds one row per setting, then
/// ticks the first row. Switch-off is allowed while loading so all rows can start unticked, and
/// turned off afterwards so one row always stays on. OK hands the recorded setting to the callback.
/// </summary>
public class PanelSelectChrSetting : PanelBase
{
    public ItemList mItemList;

    private int SettingType;
    private CharacterSetting SelectedSetting;
    private Action<CharacterSetting> Callback;

    public override void Init(params object[] args)
    {
        mItemList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        mItemList.Clear();
        // Reset so a setting from an earlier Show is never returned.
        SelectedSetting = null;
        SettingType = (int)args[0];
        Callback = (Action<CharacterSetting>)args[1];
        var chrSettingMap = CharacterModel.Instance.mChrSettingMaps[SettingType];
        mContainer[mItemList.transform].ToggleGroup.allowSwitchOff = true;//加载时允许，全关掉
        foreach (var item in chrSettingMap)
        {
            var data = item.Value;
            var container = mContainer[mItemList.InstantiateItem()];
            container["Name"].Text.text = data.Name;
            container.Toggle.SetIsOnWithoutNotify(false);
            // Only ticking records a setting; unticking needs no handling because the group always
            // keeps one row on.
            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    SelectedSetting = data;
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ChrSettingInfo, null, data);
        }
        // Ticking with notification runs the handler, so SelectedSetting starts as the first
        // entry; this needs at least one setting of this type.
        mContainer[mItemList.GetItem(0)].Toggle.isOn = true;
        mContainer[mItemList.transform].ToggleGroup.allowSwitchOff = false;//至少要选一个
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
        Callback?.Invoke(SelectedSetting);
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

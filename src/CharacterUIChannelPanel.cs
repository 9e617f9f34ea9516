/*
 * Shows a character's channels, the acupoints of the selected channel, the selected acupoint's
 * status and properties, and the character's Zhenqi. UpdateUI makes or reuses one toggle per
 * configured channel and selects the first; that toggle's handler sets CurChannelID and rebuilds
 * the acupoint list, whose first toggle in turn sets CurAcupointID and fills the acupoint details.
 * The listeners added in Show redraw a piece only when the event concerns the shown character and,
 * for channels and acupoints, the current selection. Two buttons ask the channel model to break
 * acupoints in the selected channel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CharacterUIChannelPanel : CharacterUISubPanel
{
    public ItemList ChannelItemList;
    public ItemList AcupointItemList;
    public ItemList AcupointPropertyList;
    public TextMeshProUGUI mZhenqiText;

    /// <summary>
    /// Channel and acupoint whose details are shown; each is set only by the toggle handlers below.
    /// </summary>
    private int CurChannelID;
    private int CurAcupointID;
    /// <summary>
    /// Channel ID to its list item, taken from a pool in Init and returned in UnInit; items are
    /// created once per channel and reused on later UpdateUI calls.
    /// </summary>
    private Dictionary<int, TransformContainer> ChannelUIMap;
    private Dictionary<int, TransformContainer> AcupointUIMap;
    public override void Init(TransformContainer container, PanelBase parentPanel)
    {
        base.Init(container, parentPanel);

        ChannelUIMap = DictionaryPool<int, TransformContainer>.Get();
        AcupointUIMap = DictionaryPool<int, TransformContainer>.Get();

        Container["ChongxueBtn"].SetButtonOnClick(OnChongxueBtn);
        Container["ChongxueAllBtn"].SetButtonOnClick(OnChongxueAllBtn);
        ChannelItemList.Init();
        AcupointItemList.Init();
        AcupointPropertyList.Init();
    }
    public override void UnInit()
    {
        DictionaryPool<int, TransformContainer>.Recycle(ChannelUIMap);
        DictionaryPool<int, TransformContainer>.Recycle(AcupointUIMap);
    }

    public override void Show(UIAccess UIType)
    {
        base.Show(UIType);
        EventDispatcher.AddListener<int>("Character.OnChrZhenqiChanged", OnZhenqiChanged);
        EventDispatcher.AddListener<int, int>("Character.OnChrChannelChanged", OnChrChannelChanged);
        EventDispatcher.AddListener<int, int>("Character.OnChrAcupointChanged", OnChrAcupointChanged);
        EventDispatcher.AddListener<int, int>("Character.UpdateChannel", UpdateChannelUI);
    }
    public override void Hide()
    {
        base.Hide();
        EventDispatcher.RemoveListener<int>("Character.OnChrZhenqiChanged", OnZhenqiChanged);
        EventDispatcher.RemoveListener<int, int>("Character.OnChrChannelChanged", OnChrChannelChanged);
        EventDispatcher.RemoveListener<int, int>("Character.OnChrAcupointChanged", OnChrAcupointChanged);
        EventDispatcher.RemoveListener<int, int>("Character.UpdateChannel", UpdateChannelUI);
    }

    public override void UpdateUI(Character character)
    {
        base.UpdateUI(character);
        UpdateChannelList();
        UpdateZhenqi();
    }


    #region UpdateUI
    /// <summary>
    /// Marks which channels are on (none when the character has no channel data), then selects the
    /// first channel: its toggle is set without notification and its handler invoked by hand, so
    /// each UpdateUI reopens the first channel, while the false passed to the others is ignored by
    /// their handlers.
    /// </summary>
    private void UpdateChannelList()
    {
        ChrChannelRootData chrChannelRootData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(Chr.ID);
        for(int i = 0; i < SingletonMonoBehaviour<ChannelModel>.Instance.mGameData.ChannelList.Count; ++i)
        {
            int channelID = SingletonMonoBehaviour<ChannelModel>.Instance.mGameData.ChannelList[i];
            var itemContainer = GetChannelUI(channelID);
            itemContainer["IsOn"].Active = chrChannelRootData != null && chrChannelRootData.IsChannelOn(channelID);
            itemContainer.Toggle.SetIsOnWithoutNotify(i == 0);
            itemContainer.Toggle.onValueChanged.Invoke(i == 0);
        }
    }
    /// <summary>
    /// Refreshes only the on marker of one channel's item.
    /// </summary>
    private void UpdateChannelUI(int chrID, int channelID)
    {
        if (chrID != Chr.ID)
        {
            return;
        }
        var itemContainer = GetChannelUI(channelID);
        ChrChannelRootData chrChannelRootData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(Chr.ID);
        itemContainer["IsOn"].Active = chrChannelRootData.IsChannelOn(channelID);
    }
    /// <summary>
    /// On first request the item is built: its toggle is turned off before the selection handler is
    /// attached, and the handler captures this call's channelID, so selecting the item sets
    /// CurChannelID and redraws the channel details.
    /// </summary>
    private TransformContainer GetChannelUI(int channelID)
    {
        if(!ChannelUIMap.TryGetValue(channelID, out var itemContainer))
        {
            var channelInfo = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelInfo(channelID);
            itemContainer = Container[ChannelItemList.InstantiateItem()];
            ChannelUIMap[channelID] = itemContainer;
            itemContainer["ChannelNameText"].TextMeshProUGUI.SetText(channelInfo.Name);
            itemContainer.SetToggleOnValueChanged(null);
            itemContainer.Toggle.isOn = false;
            itemContainer.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    CurChannelID = channelID;
                    UpdateCurChanel();
                }
            });
        }
        
        return itemContainer;
    }
    /// <summary>
    /// Fills the acupoint list by index: existing items are hidden and given a new handler, missing
    /// ones are created, each is shown again once set up, and the first is selected by hand so the
    /// acupoint details follow the channel. Without channel data or info the acupoint list is left
    /// as it was.
    /// </summary>
    private void UpdateCurChanel()
    {
        ChrChannelRootData chrChannelRootData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(Chr.ID);
        ChrChannelInfo channelInfo = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelInfo(CurChannelID);
        ChrChannelData chrChannelData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelData(Chr.ID, CurChannelID);
        Container["ChannelNameTitleText"].TextMeshProUGUI.SetText(channelInfo.Name);
        Container["IsOnFlag"].Active = chrChannelRootData.IsChannelOn(CurChannelID);
        if (chrChannelData != null && channelInfo != null)
        {
            for(int i = 0; i < channelInfo.AcupointList.Count; ++i)
            {
                int acupointID = channelInfo.AcupointList[i];
                var acupointInfo = SingletonMonoBehaviour<ChannelModel>.Instance.GetAcupointInfo(acupointID);
                var acupointData = SingletonMonoBehaviour<ChannelModel>.Instance.GetAcupointData(Chr.ID, acupointID);
                bool isAcupointOn = acupointData != null && acupointData.IsOn;

                Transform item = null;
                if (i < AcupointItemList.Count)
                {
                    item = AcupointItemList.GetItem(i);
                    item.gameObject.SetActive(false);
                }
                else
                {
                    item = AcupointItemList.InstantiateItem(-1, false);
                }
                var itemContainer = Container[item];
                itemContainer["AcupointText"].TextMeshProUGUI.SetText(acupointInfo.Name);
                itemContainer["IsOn"].Active = isAcupointOn;
                itemContainer.SetToggleOnValueChanged((bool isOn) =>
                {
                    if (isOn)
                    {
                        CurAcupointID = acupointID;
                        UpdateCurAcupoint();
                    }
                });
                itemContainer.Toggle.SetIsOnWithoutNotify(i == 0);
                if(i == 0)
                {
                    itemContainer.Toggle.onValueChanged.Invoke(true);
                }

                itemContainer.Active = true;
            }
            // Removal runs from the end backwards so lower indexes stay valid, e.g. going from 8
            // acupoints to 5 removes items 7, 6 and 5.
            for(int i = AcupointItemList.Count - 1;i >= channelInfo.AcupointList.Count;--i)
            {
                AcupointItemList.RemoveItem(i);
            }
        }
    }
    /// <summary>
    /// Missing acupoint data counts as off with progress 0. An off acupoint shows progress against
    /// the total, e.g. 30/100; an on one hides the progress. The property list is refilled from the
    /// info each time; without info nothing changes.
    /// </summary>
    private void UpdateCurAcupoint()
    {
        AcupointData acupointData = SingletonMonoBehaviour<ChannelModel>.Instance.GetAcupointData(Chr.ID, CurAcupointID);
        AcupointInfo acupointInfo = SingletonMonoBehaviour<ChannelModel>.Instance.GetAcupointInfo(CurAcupointID);
        if (acupointInfo != null)
        {
            bool isOn = acupointData?.IsOn ?? false;
            int progress = acupointData?.Progress ?? 0;
            Container["AcupointNameText"].TextMeshProUGUI.SetText(acupointInfo.Name);
            if (!isOn)
            {
                string desc = Singleton<LocalizationManager>.Instance.GetText(ConstText.ChannelStatusOff);
                Container["AcupointStatusText"].TextMeshProUGUI.SetText(desc);
                Container["AcupointProgress"].Active = true;
                Container["AcupointProgressText"].TextMeshProUGUI.SetText("{0}/{1}", progress, acupointInfo.TotalProgress);
            }
            else
            {
                string desc = Singleton<LocalizationManager>.Instance.GetText(ConstText.ChannelStatusOn);
                Container["AcupointStatusText"].TextMeshProUGUI.SetText(desc);
                Container["AcupointProgress"].Active = false;
            }

            AcupointPropertyList.Clear(true);
            if(acupointInfo.Properties != null)
            {
                for(int i = 0; i < acupointInfo.Properties.Count; ++i)
                {
                    var item = AcupointPropertyList.InstantiateItem();
                    var itemContainer = Container[item];
                    var property = acupointInfo.Properties[i];
                    itemContainer["PropertyText"].TextMeshProUGUI.SetText(property.GetDetail());
                }
            }
        }
    }
    #endregion
    private void OnChrChannelChanged(int chrID, int channelID)
    {
        if(chrID == Chr.ID && CurChannelID == channelID)
        {
            UpdateCurChanel();
        }
    }
    private void OnChrAcupointChanged(int chrID, int acutpointID)
    {
        if(chrID == Chr.ID && CurAcupointID == acutpointID)
        {
            UpdateCurAcupoint();
        }
    }
    private void OnZhenqiChanged(int chrID)
    {
        if(chrID == Chr.ID)
        {
            UpdateZhenqi();
        }
    }
    /// <summary>
    /// The int cast drops any fraction, e.g. 12.9 shows as 12.
    /// </summary>
    private void UpdateZhenqi()
    {
        ChrChannelRootData root = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(Chr.ID);
        int roundZhenqi = (int)root.Zhenqi;
        mZhenqiText.SetText("{0}", roundZhenqi);
    }
    /// <summary>
    /// Allowed only for a school member under Normal access; a sleeping character gets a system
    /// record instead. This button and OnChongxueAllBtn differ only in the last argument to
    /// BreakAcupoint, 1 here and 100 there.
    /// </summary>
    private void OnChongxueBtn()
    {
        if (Chr.IsJoinedSchool() && CurUIAccess == UIAccess.Normal)
        {
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(Chr.ID);
            if (workData.Dispatch == DispatchType.Sleeping)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("811"));
            }
            else SingletonMonoBehaviour<ChannelModel>.Instance.BreakAcupoint(Chr.ID, CurChannelID, 1);
        }
    }

    private void OnChongxueAllBtn()
    {
        if (Chr.IsJoinedSchool() && CurUIAccess == UIAccess.Normal)
        {
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(Chr.ID);
            if (workData.Dispatch == DispatchType.Sleeping)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("811"));
            }
            else SingletonMonoBehaviour<ChannelModel>.Instance.BreakAcupoint(Chr.ID, CurChannelID, 100);
        }
    }
}

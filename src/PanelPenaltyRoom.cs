/*
 * Shows the penalty room panel: a list of punished characters, each row holding name, duration, a
 * no-eating toggle, an avatar and detail and cancel buttons, plus a dispatch button that sends
 * more characters in. Rows are pooled in ChrItemList and reused, and UIChrIDMap maps each row's
 * transform instance ID to the character it currently shows, so handlers attached once per row act
 * on whoever occupies it. Show builds the list and subscribes to add, remove and GameUpdate
 * events, Hide unsubscribes, and UnInit returns the pooled map.
 */
using System;
using System.Collections.Generic;
using Custom;
using UnityEngine;

public class PanelPenaltyRoom : PanelBase
{
    private PanelBuildingRecord mBuildingRecord;
    private Dictionary<int, int> UIChrIDMap;
    public ItemList ChrItemList;

    /// <summary>
    /// Paired by position with ContentRootTransNames: each name matches the path at the same index,
    /// and both go to PanelBuildingRoot.Init together.
    /// </summary>
    private readonly string[] ContentRootNames = new string[] { "介绍", "受罚弟子", "记录" };
    private readonly string[] ContentRootTransNames = new string[] { "SummaryRoot", "MainRoot", "PanelBuildingRecord" };


    public override void Init(params object[] args)
    {
        UIChrIDMap = DictionaryPool<int, int>.Get();
        mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
        mBuildingRecord.Init(this);

        ChrItemList.Init(null);

        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/DispatchBtn"].SetButtonOnClick(OnDispatchBtn);
    }

    public override void Show(params object[] args)
    {
        PanelBuildingRoot buildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        buildingRoot.Init(this, PenaltyRoomModel.Instance.mUserData.BuildingID, ContentRootNames, ContentRootTransNames);
        mBuildingRecord.Show(PenaltyRoomModel.Instance.mUserData.BuildingID);

        ShowChrList();

        EventDispatcher.AddListener<int>(Events.EventType.PenaltyRoom_RemoveChrItem, RemoveChrItem);
        EventDispatcher.AddListener<int>(Events.EventType.PenaltyRoom_AddChrItem, AddChrItem);
        EventDispatcher.AddListener("GameUpdate", UpdateTime);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mBuildingRecord.Hide();
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();

        EventDispatcher.RemoveListener<int>(Events.EventType.PenaltyRoom_RemoveChrItem, RemoveChrItem);
        EventDispatcher.RemoveListener<int>(Events.EventType.PenaltyRoom_AddChrItem, AddChrItem);
        EventDispatcher.RemoveListener("GameUpdate", UpdateTime);
    }

    public override void UnInit()
    {
        mBuildingRecord.UnInit();
        DictionaryPool<int, int>.Recycle(UIChrIDMap);
    }

    private TransformContainer GetChrItem(int index)
    {
        // Reuses the row at index when one exists, otherwise instantiates a new one, so asking for
        // index Count always adds a row.
        if (ChrItemList.Count > index)
        {
            return mContainer[ChrItemList.GetItem(index)];
        }

        return mContainer[ChrItemList.InstantiateItem(-1, true)];
    }

    private void ShowChrList()
    {
        int index = 0;

        foreach (var pair in PenaltyRoomModel.Instance.mUserData.PenaltyDataMap)
        {
            TransformContainer item = GetChrItem(index++);

            var data = pair.Value;

            InitChrItem(item, data);
        }

        // Trims the list to the number of rows filled above; e.g. with five rows and three
        // penalties, rows 0 to 2 are kept.
        ChrItemList.TrimItem(index);
    }

    void RemoveChrItem(int chrID)
    {
        // Scans from the end and stops at the first row whose mapped character matches, so at most
        // one row is removed per event.
        for (int i = ChrItemList.Count -1; i >= 0; i--)
        {
            var item = ChrItemList.GetItem(i);
            
            int instanceID = item.GetInstanceID();

            if (UIChrIDMap.TryGetValue(instanceID, out int chrIDInMap) && chrIDInMap == chrID)
            {
                ChrItemList.RemoveItem(i, true);
                return;
            }
        }
    }

    void AddChrItem(int chrID)
    {
        // IDs with no penalty data are ignored, so no empty row is added.
        if (!PenaltyRoomModel.Instance.TryGetPenaltyData(chrID, out var data))
        {
            return;
        }
        
        TransformContainer item = GetChrItem(ChrItemList.Count);

        InitChrItem(item, data);
    }

    private void InitChrItem(TransformContainer container, PenaltyData penaltyData)
    {
        var chr = CharacterModel.Instance.GetChrByID(penaltyData.ChrID);

        // 角色名
        container["DetailBtn/Name"].TextMeshProUGUI.text = chr.GetGroupOrName();

        // 时长
        container["bg/extra"].TextMeshProUGUI.SetText(LocalizationManager.Instance.GetText("1516"), penaltyData.Duration / 1440f);

        // 禁止进食
        container["EatToggle"].Toggle.SetIsOnWithoutNotify(penaltyData.ForbidEat);

        // 头像
        if (container["ImageItem"].transform.childCount == 0)
        {
            // On a row's first display an avatar is created under ImageItem with 0.32f; later
            // calls reuse child 0 and only replace its image set.
            var avatar = CharacterImageItem.Get(container["ImageItem"].transform, 0.32f);
            avatar.SetCharacterImageSet(chr);
        }
        else
        {
            var avatar = CharacterImageItem.Get(container["ImageItem"].transform.GetChild(0));
            avatar.SetCharacterImageSet(chr);
        }

        var instanceID = container.transform.GetInstanceID();

        // Handlers are attached only the first time a row is seen, so reused rows never stack
        // duplicate listeners; each handler looks up the character in UIChrIDMap at click time
        // instead of capturing chr.
        if (!UIChrIDMap.ContainsKey(instanceID))
        {
            container["DetailBtn"].SetButtonOnClick(() =>
            {
                if (UIChrIDMap.TryGetValue(instanceID, out int chrID))
                {
                    UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
                }
            });

            // The toggle is filled in above without notifying, so displaying a row does not
            // trigger this handler writing ForbidEat back to the penalty data.
            container["EatToggle"].SetToggleOnValueChanged((bool isOn) =>
            {
                if (UIChrIDMap.TryGetValue(instanceID, out int chrID) && PenaltyRoomModel.Instance.TryGetPenaltyData(chrID, out var penaltyData))
                {
                    penaltyData.ForbidEat = isOn;
                }
            });

            container["CancelBtn"].SetButtonOnClick(() =>
            {
                if (UIChrIDMap.TryGetValue(instanceID, out int chrID))
                {
                    PenaltyRoomModel.Instance.UnScheduleChr(chrID);
                }
            });
        }

        // Updated on every call, so a reused row now points its handlers at the new character.
        UIChrIDMap[instanceID] = chr.ID;
    }

    private void UpdateTime()
    {
        // Runs on each GameUpdate event and refreshes every row whose character still has penalty
        // data.
        for (int i = 0; i < ChrItemList.Count; i++)
        {
            var item = ChrItemList.GetItem(i);

            TransformContainer container = mContainer[item];

            var instanceID = container.transform.GetInstanceID();

            if (UIChrIDMap.TryGetValue(instanceID, out int chrID) && PenaltyRoomModel.Instance.TryGetPenaltyData(chrID, out var penaltyData))
            {
                // Duration is divided by 1440 as a float, e.g. 2160 gives 1.5, and formatted into
                // the localized text.
                container["bg/extra"].TextMeshProUGUI.SetText(LocalizationManager.Instance.GetText("1516"), penaltyData.Duration / 1440f);
            }
        }
    }

    private void OnDispatchBtn()
    {
        Action<List<int>> onSelectedChr = chrIDList =>
        {
            foreach (var chrID in chrIDList)
            {
                PenaltyRoomModel.Instance.ScheduleChr(chrID);
            }
        };

        // A MaxCount of Int32.MaxValue leaves no practical selection limit, ForbidLeader keeps the
        // leader out, and the callback schedules each chosen ID.
        SelectCharacterArgs args = new SelectCharacterArgs
        {
            SortComparison = CharacterModel.Instance.ComparisonID,
            Callback = onSelectedChr,
            CanCancel = true,
            MaxCount = Int32.MaxValue,
            ForbidLeader = true
        };

        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
    }
}

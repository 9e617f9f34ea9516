/*
 * Builds a scheduling grid: one title column per schedule type from ScheduleModel, and one row per
 * player character (leader excluded) whose cells show and edit that character's ScheduleData. Init
 * wires the title popups, the column cells, the row list callbacks and the custom-priority toggle
 * once. Show then recomputes which building-gated types are available, fills the row data and
 * redraws. Rows come from a DynamicItemList that recycles item transforms, so row handlers look up
 * their character id when they fire. Edits go straight into ScheduleData, and OnCancel asks
 * ScheduleModel to sort schedules when the panel closes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class PanelSchedule : PanelBase
{
    public ItemList mTitleItemList;
    public DynamicItemList mChrItemList;
    /// <summary>
    /// Pool of star markers. UpdateChrItem reparents instances under schedule cells, and
    /// UpdateChrList clears the pool before every redraw.
    /// </summary>
    public ItemList mStarList;
    public UnityEngine.UI.Toggle CustomToggle;

    /// <summary>
    /// Set in Show from finished-building counts for building types 4, 14 and 3, in that order.
    /// UpdateChrItem reads them to grey out schedule types 5, 30 and 31.
    /// </summary>
    private bool HasTrainingRoom;
    private bool HasQuietRoom;
    private bool HasClassRoom;

    /// <summary>
    /// Cell sprite for unavailable schedule types; m_NormalSprite is used for cells the character
    /// can work.
    /// </summary>
    [SerializeField]
    private Sprite m_DisabledSprite;
    [SerializeField]
    private Sprite m_NormalSprite;

    /// <summary>
    /// Runs before Show. It creates the title items and cell items that Show and UpdateChrItem
    /// index by position in GetScheduleTypeList, so both rely on that list keeping the same order
    /// and length.
    /// </summary>
    public override void Init(params object[] args)
    {
        mTitleItemList.Init(null);

        List<int> scheduleTypeList = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleTypeList();
        for (int i = 0; i < scheduleTypeList.Count; i++)
        {
            // Declared inside the loop so each title's click closure captures its own schedule
            // type rather than the last one.
            int scheduleType = scheduleTypeList[i];

            TransformContainer titleUI = mContainer[mTitleItemList.InstantiateItem()];
            TextMeshProUGUI titleText = titleUI["TitleText"].TextMeshProUGUI;
            string text = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType(scheduleType);
            titleText.SetText(text);

            // Clicking a title opens the shared popup menu anchored at the button's world corner 2
            // and fills it with bulk actions. These act on every id in PlayerChrIDList, including
            // ids not shown as rows.
            titleUI["Button"].SetButtonOnClick(() =>
            {
                titleUI["Button"].rectTransform.GetWorldCorners(GlobalManager.Corners);
                Vector2 v2 = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);

                // Custom mode adds two more menu entries, so the popup gets a height of 135
                // instead of 115 and 4 items instead of 2.
                int height = SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority ? 135 : 115;

                PanelPopupMenu.SetArgs(SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority ? 4 : 2, PanelBase.UIDirection.TopLeft, v2, height);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PopupMenu, Array.Empty<object>());

                // Bulk enable leaves types that are already on untouched, so existing custom
                // priorities survive; the others get priority 2, the same value a single click
                // writes outside custom mode.
                var action = new UnityEngine.Events.UnityAction(() =>
                {
                    foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
                    {
                        ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

                        if (!scheduleData.IsOn(scheduleType))
                        {
                            scheduleData.SetPriority(scheduleType, 2);
                        }
                    }

                    UpdateChrList(false);
                });

                // Broadcast after OpenUnique; the number is the menu slot, from 0 to 3 across this
                // handler.
                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "全部勾选", action);

                action = new UnityEngine.Events.UnityAction(() =>
                {
                    foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
                    {
                        ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

                        scheduleData.SetPriority(scheduleType, 0);
                    }

                    UpdateChrList(false);
                });

                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "全部取消", action);

                // Outside custom priority mode only the first two entries are set, matching the
                // item count of 2 passed to SetArgs.
                if (!SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority)
                {
                    return;
                }

                action = new UnityEngine.Events.UnityAction(() =>
                {
                    foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
                    {
                        ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

                        // A type missing from PriorityMap reads as 0. Raising stops at the last
                        // index of PriorityColorList: with 5 colors, priority 3 becomes 4 and 4
                        // stays 4, so the color lookup in UpdateChrItem stays in range.
                        scheduleData.PriorityMap.TryGetValue(scheduleType, out int priority);
                        if (priority < SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList.Count - 1)
                        {
                            priority++;
                            scheduleData.SetPriority(scheduleType, priority);
                        }
                    }

                    UpdateChrList(false);
                });

                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 2, "提高优先级", action);

                action = new UnityEngine.Events.UnityAction(() =>
                {
                    foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
                    {
                        ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

                        // Lowering stops at 0, the value the bulk disable writes.
                        scheduleData.PriorityMap.TryGetValue(scheduleType, out int priority);
                        if (priority > 0)
                        {
                            priority--;
                            scheduleData.SetPriority(scheduleType, priority);
                        }
                    }

                    UpdateChrList(false);
                });

                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 3, "降低优先级", action);
            });
        }

        // Creates one cell per schedule type in the panel's own ScheduleItemList so its column
        // count matches the title row.
        ItemList scheduleTypeItemList = mContainer["ScheduleItemList"].ItemList;

        scheduleTypeItemList.Init(null);
        for (int i = 0; i < scheduleTypeList.Count; i++)
        {
            int scheduleType = scheduleTypeList[i];

            scheduleTypeItemList.InstantiateItem();
        }

        // Rows hold int character ids. UpdateChrItem redraws a row for a data index, and
        // OnItemInstantiate wires each newly created row transform once.
        mChrItemList.Init(DynamicItemList.UIDataType.Int, UpdateChrItem);
        mChrItemList.onDynamicItemInstantiate = OnItemInstantiate;

        mStarList.Init(null);

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        // Changing mode only flips the user flag and redraws. Stored priorities are kept, and
        // non-custom display reads them through IsOn.
        CustomToggle.onValueChanged.AddListener((bool isOn) =>
        {
            SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority = isOn;
            UpdateChrList(false);
        });
    }

    public override void Show(params object[] args)
    {
        // Building counts are taken on each Show, so buildings finished while the panel was hidden
        // are picked up on the next open.
        HasTrainingRoom = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount(4, CityBuildStatus.Finished) > 0;
        HasQuietRoom = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount(14, CityBuildStatus.Finished) > 0;
        HasClassRoom = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount(3, CityBuildStatus.Finished) > 0;

        List<int> scheduleTypeList = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleTypeList();
        // Title items follow the order of GetScheduleTypeList, so title i belongs to
        // scheduleTypeList[i].
        for (int i = 0; i < scheduleTypeList.Count; i++)
        {
            bool hasNotice = false;

            if (scheduleTypeList[i] == 5)
            {
                if (!HasTrainingRoom)
                {
                    hasNotice = true;
                    mContainer[mTitleItemList.GetItem(i)]["Warning"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, "需要建造演武堂");
                }
            }
            else if (scheduleTypeList[i] == 30)
            {
                if (!HasQuietRoom)
                {
                    hasNotice = true;
                    mContainer[mTitleItemList.GetItem(i)]["Warning"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, "需要建造静室");
                }
            }
            else if (scheduleTypeList[i] == 31)
            {
                if (!HasClassRoom)
                {
                    hasNotice = true;
                    mContainer[mTitleItemList.GetItem(i)]["Warning"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, "需要建造书房");
                }
            }

            // The warning stays hidden for types without a building requirement or whose building
            // exists.
            mContainer[mTitleItemList.GetItem(i)]["Warning"].Active = hasNotice;
        }

        // Set without notify so opening the panel does not fire the toggle listener and trigger an
        // extra redraw.
        CustomToggle.SetIsOnWithoutNotify(SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority);
        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(1);

        // The leader and ids with no Character are skipped, so UpdateChrItem can use the Character
        // without a null check.
        using (ListPool<int>.Block(out List<int> dataList))
        {
            foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                if (chrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    continue;
                }

                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                if (chr == null)
                    continue;

                dataList.Add(chrID);
            }

            mChrItemList.SetDataList(dataList);
        }

        // Full reset redraw after new data; later edits call UpdateChrList(false).
        UpdateChrList(true);
    }

    public override void Refresh(params object[] args)
    { }

    /// <summary>
    /// Clears the rows so they are rebuilt from current data on the next Show.
    /// </summary>
    public override void Hide()
    {
        mChrItemList.ClearList();
    }

    public override void UnInit()
    { }

    /// <summary>
    /// The star pool is cleared first because UpdateChrItem creates new stars on every redraw, and
    /// otherwise markers would pile up.
    /// </summary>
    private void UpdateChrList(bool reset)
    {
        mStarList.Clear(true);
        mChrItemList.UpdateList(reset);
    }

    /// <summary>
    /// Redraws one row: the name, one cell per schedule type, and the three time dropdowns.
    /// </summary>
    private void UpdateChrItem(Transform chrTrans, int index)
    {
        List<int> scheduleTypeList = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleTypeList();
        TransformContainer chrUI = mContainer[chrTrans];

        ItemList scheduleItemList = chrUI["ScheduleItemList"].ItemList;

        // Resets the hover highlight instantly; pointer enter and exit fade it in and out over 0.2
        // seconds.
        chrUI.Image.CrossFadeAlpha(0, 0, true);

        mChrItemList.TryGetData(index, out int chrID);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);
        chrUI["ChrNameText"].TextMeshProUGUI.text = chr.GetName();

        for (int i = 0; i < scheduleTypeList.Count; i++)
        {
            int scheduleType = scheduleTypeList[i];

            TransformContainer scheduleUI = mContainer[scheduleItemList.GetItem(i)];

            // A cell has two children of its own. A third child is a star left by an earlier
            // redraw, and it is returned to the pool before deciding whether to add a new one.
            if (scheduleUI.transform.childCount == 2 + 1)
            {
                mStarList.RemoveItem(scheduleUI.transform.GetChild(2));
            }

            // Building-gated types are blanked and stop taking raycasts so clicks do not reach the
            // cell handlers. The final else gives the same treatment when the character cannot
            // work the type.
            if (scheduleType == 5
                && !HasTrainingRoom)
            {
                scheduleUI.Image.sprite = m_DisabledSprite;
                scheduleUI.Image.raycastTarget = false;
                scheduleUI["schedulecheckmark"].Image.color = Color.clear;
                scheduleUI["Level"].TextMeshProUGUI.SetText(string.Empty);
            }
            else if (scheduleType == 30
                && !HasQuietRoom)
            {
                scheduleUI.Image.sprite = m_DisabledSprite;
                scheduleUI.Image.raycastTarget = false;
                scheduleUI["schedulecheckmark"].Image.color = Color.clear;
                scheduleUI["Level"].TextMeshProUGUI.SetText(string.Empty);
            }
            else if (scheduleType == 31
                && !HasClassRoom)
            {
                scheduleUI.Image.sprite = m_DisabledSprite;
                scheduleUI.Image.raycastTarget = false;
                scheduleUI["schedulecheckmark"].Image.color = Color.clear;
                scheduleUI["Level"].TextMeshProUGUI.SetText(string.Empty);
            }
            else if (chr.CanWork(scheduleType))
            {
                scheduleUI.Image.sprite = m_NormalSprite;
                scheduleUI.Image.raycastTarget = true;

                // Custom mode colors the cell by the stored priority index, 0 if absent. Otherwise
                // an on cell uses color 2 and an off cell is clear, matching the value 2 that
                // clicks write.
                if (SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority)
                {
                    scheduleData.PriorityMap.TryGetValue(scheduleType, out int priority);
                    scheduleUI["schedulecheckmark"].Image.color = SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList[priority];
                }
                else
                {
                    scheduleUI["schedulecheckmark"].Image.color = scheduleData.IsOn(scheduleType) ? SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList[2] : Color.clear;
                }

                DispatchInfo dispatchSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo(scheduleType);

                // Types without required knowledge show no level and never get a star.
                if (dispatchSetting.RequiredKnowledge == null)
                {
                    scheduleUI["Level"].TextMeshProUGUI.SetText(string.Empty);
                }
                else
                {
                    int curKnowledgeLevel = chr.GetKnowledgeLevel(dispatchSetting.RequiredKnowledge);
                    int favorFlag = chr.GetKnowledgeFavorFlag(dispatchSetting.RequiredKnowledge);
                    scheduleUI["Level"].TextMeshProUGUI.SetText("{0}", curKnowledgeLevel);
                    // Flag 0 adds a red star and flag 2 a green one; any other flag adds none. The
                    // star is centered in the cell and becomes its third child, which the check
                    // above removes next time.
                    if (favorFlag == 0)
                    {
                        TransformContainer obj = mContainer[mStarList.InstantiateItem()];
                        obj.Image.color = Color.red;
                        obj.transform.SetParent(scheduleUI.transform, false);
                        obj.rectTransform.anchoredPosition = Vector2.zero;
                    }
                    else if (favorFlag == 2)
                    {
                        TransformContainer obj = mContainer[mStarList.InstantiateItem()];
                        obj.Image.color = Color.green;
                        obj.transform.SetParent(scheduleUI.transform, false);
                        obj.rectTransform.anchoredPosition = Vector2.zero;
                    }
                }
            }
            else
            {
                scheduleUI.Image.sprite = m_DisabledSprite;
                scheduleUI["schedulecheckmark"].Image.color = Color.clear;
                scheduleUI.Image.raycastTarget = false;
                scheduleUI["Level"].TextMeshProUGUI.SetText(string.Empty);
            }
        }

        // Set without notify so redrawing does not trigger the dropdown listeners that write back
        // into ScheduleData.
        chrUI["TrainTimeDropdown"].TMP_Dropdown.SetValueWithoutNotify(scheduleData.TrainTime);
        chrUI["ZazenTimeDropdown"].TMP_Dropdown.SetValueWithoutNotify(scheduleData.ZazenTime);
        chrUI["ReadTimeDropdown"].TMP_Dropdown.SetValueWithoutNotify(scheduleData.ReadTime);
    }

    /// <summary>
    /// Runs once per created row transform. Because the list recycles rows, each handler looks up
    /// the character id from the transform when it fires and returns if the transform has no data.
    /// </summary>
    private void OnItemInstantiate(Transform transform)
    {
        TransformContainer chrUI = mContainer[transform];

        List<int> scheduleTypeList = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleTypeList();
        ItemList scheduleTypeItemList = chrUI["ScheduleItemList"].ItemList;

        for (int i = 0; i < scheduleTypeList.Count; i++)
        {
            TransformContainer scheduleUI = mContainer[scheduleTypeItemList.GetItem(i)];
            int scheduleType = scheduleTypeList[i];

            // In custom mode a left click raises priority up to the last color index; otherwise it
            // toggles between 2 and 0. Only this cell's color is updated, with no full redraw.
            scheduleUI.SetOnClick((obj, eventData) =>
            {
                if (!mChrItemList.TryGetData(transform, out int chrID))
                    return;

                ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

                if (SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority)
                {
                    scheduleData.PriorityMap.TryGetValue(scheduleType, out int priority);
                    if (priority < SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList.Count - 1)
                    {
                        priority++;
                        scheduleUI["schedulecheckmark"].Image.color = SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList[priority];
                        scheduleData.SetPriority(scheduleType, priority);
                    }
                }
                else
                {
                    if (!scheduleData.IsOn(scheduleType))
                    {
                        scheduleData.SetPriority(scheduleType, 2);
                        scheduleUI["schedulecheckmark"].Image.color = SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList[2];
                    }
                    else
                    {
                        scheduleData.SetPriority(scheduleType, 0);
                        scheduleUI["schedulecheckmark"].Image.color = Color.clear;
                    }
                }
            });
            // A right click only acts in custom mode; it lowers priority and stops at 0.
            scheduleUI.SetOnRightClick((obj, eventData) =>
            {
                if (!SingletonMonoBehaviour<ScheduleModel>.Instance.mUserData.CustomPriority)
                    return;

                if (!mChrItemList.TryGetData(transform, out int chrID))
                    return;

                ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

                scheduleData.PriorityMap.TryGetValue(scheduleType, out int priority);
                if (priority > 0)
                {
                    priority--;
                    scheduleUI["schedulecheckmark"].Image.color = SingletonMonoBehaviour<ScheduleModel>.Instance.mGameData.PriorityColorList[priority];
                    scheduleData.SetPriority(scheduleType, priority);
                }
            });
        }

        // Each dropdown writes its selected index straight into the matching ScheduleData time
        // field.
        chrUI["TrainTimeDropdown"].TMP_Dropdown.onValueChanged.AddListener((int value) =>
        {
            if (!mChrItemList.TryGetData(transform, out int chrID))
                return;

            ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);
            scheduleData.TrainTime = value;
        });
        chrUI["ZazenTimeDropdown"].TMP_Dropdown.onValueChanged.AddListener((int value) =>
        {
            if (!mChrItemList.TryGetData(transform, out int chrID))
                return;

            ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);
            scheduleData.ZazenTime = value;
        });
        chrUI["ReadTimeDropdown"].TMP_Dropdown.onValueChanged.AddListener((int value) =>
        {
            if (!mChrItemList.TryGetData(transform, out int chrID))
                return;

            ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);
            scheduleData.ReadTime = value;
        });

        // Per-row menu with two entries. The index and ScheduleData are read when the menu opens
        // and used when an entry is chosen, and only this row is redrawn.
        chrUI["Button"].SetButtonOnClick(() =>
        {
            if (!mChrItemList.TryGetItemIndex(transform, out int index))
                return;
            if (!mChrItemList.TryGetData(index, out int chrID))
                return;

            ScheduleData scheduleData = SingletonMonoBehaviour<ScheduleModel>.Instance.GetScheduleData(chrID);

            chrUI["Button"].rectTransform.GetWorldCorners(GlobalManager.Corners);
            Vector2 v2 = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);

            PanelPopupMenu.SetArgs(2, PanelBase.UIDirection.TopLeft, v2, 115);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PopupMenu);

            var action = new UnityEngine.Events.UnityAction(() =>
            {
                scheduleData.EnableAll(true);
                UpdateChrItem(transform, index);
            });

            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "全部勾选", action);

            action = new UnityEngine.Events.UnityAction(() =>
            {
                scheduleData.EnableAll(false);
                UpdateChrItem(transform, index);
            });

            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "全部取消", action);
        });

        chrUI.SetOnPointerEnter((obj, eventData) =>
        {
            chrUI.Image.CrossFadeAlpha(1, 0.2f, true);
        });

        chrUI.SetOnPointerExit((obj, eventData) =>
        {
            chrUI.Image.CrossFadeAlpha(0, 0.2f, true);
        });
    }

    /// <summary>
    /// Sorting runs after the base cancel each time the panel closes through CloseBtn or cancel.
    /// </summary>
    public override void OnCancel()
    {
        base.OnCancel();
        SingletonMonoBehaviour<ScheduleModel>.Instance.SortSchedules();
    }
}

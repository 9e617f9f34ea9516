/*
 * Drives the classroom building panel: a character list that switches between characters being
 * taught and self-studying characters, and a schedule list of writing tasks that can be reordered,
 * removed and added. Show loads the building's ClassRoomData from the id in args[0], fills both
 * lists and subscribes to three model events, which Hide unsubscribes. Those events only set dirty
 * flags; Update consumes each flag once per frame and redraws that list without resetting scroll,
 * and it also refreshes every visible progress bar each frame. Adding schedules takes two steps: a
 * button sets WriteType and opens a selection panel, whose callback adds the chosen ids with that
 * type.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;

public class PanelClassRoom : PanelBase
{
    /// <summary>
    /// Display names paired by index with the transform names on the next line; both arrays go to
    /// PanelBuildingRoot.Init in Show, so they must keep the same length and order.
    /// </summary>
    private readonly string[] ContentRootNames = { "介绍", "信息", "设施" };
    private readonly string[] ContentRootTransNames = { "SummaryRoot", "MainRoot", "PanelDecoration" };

    [SerializeField]
    private DynamicItemList m_ChrList; // 教学或自学弟子名单
    [SerializeField]
    private DynamicItemList m_ScheduleList; // 教学计划表
    [SerializeField]
    private GameObject m_ScrollingMark; // 教学计划滚动标记

    /// <summary>
    /// Data for the building opened by the last Show; every list fill and schedule edit reads or
    /// changes it.
    /// </summary>
    private ClassRoomData m_ClassRoomData;
    /// <summary>
    /// True while a schedule row is being moved with the scroll wheel; UpdateScheduleItem then
    /// disables every other row's button and shows the scrolling mark on the moved row.
    /// </summary>
    private bool m_IsEditingScheduleList;
    /// <summary>
    /// Current index of the row being moved; each successful swap shifts it by one, so later scroll
    /// steps keep following the same schedule.
    /// </summary>
    private int m_ScrollingItemIndex;
    private bool m_WritingChrListDirty; // 教学名单内容脏了，需要更新
    private bool m_ReadingChrListDirty; // 自学名单内容脏了，需要更新
    private bool m_ScheduleListDirty; // 计划表内容脏了，需要更新
    private PanelBuildingRoot buildingRoot;
    /// <summary>
    /// Set by the write and read toggles; it also decides which of the two character dirty flags
    /// Update acts on.
    /// </summary>
    private bool m_IsWritingChrShowing = true; // 显示正在被传授弟子，否则显示在自学弟子

    public override void Init(params object[] args)
    {
        // Cached once, so both add buttons hand the same delegate to the selection panel.
        m_SelectMartialCallback = OnSelectMartial;

        // The taught list and the self-study list both go through this one int-data list and item
        // updater, since each holds only character ids.
        m_ChrList.Init(DynamicItemList.UIDataType.Int, UpdateWritingChrItem);
        m_ChrList.onDynamicItemInstantiate = OnChrItemInstantiate;

        m_ScheduleList.Init(DynamicItemList.UIDataType.Generic, UpdateScheduleItem);
        m_ScheduleList.onDynamicItemInstantiate = OnScheduleItemInstantiate;

        mContainer["AddRecordBtn"].SetButtonOnClick(OnAddRecordBtn);
        mContainer["AddSummaryBtn"].SetButtonOnClick(OnAddSummaryBtn);

        mContainer["WriteToggle"].SetToggleOnValueChanged(OnWriteToggle);
        mContainer["ReadToggle"].SetToggleOnValueChanged(OnReadToggle);

        mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
        mPanelDecoration.Init(this);
    }

    public override void UnInit()
    {
        mPanelDecoration.UnInit();
    }

    public override void Show(params object[] args)
    {
        // Flags are reset before the fresh fill below, so events left over from a previous opening
        // don't trigger an extra redraw.
        m_WritingChrListDirty = false;
        m_ReadingChrListDirty = false;
        m_ScheduleListDirty = false;
        m_IsEditingScheduleList = false;

        var buildingID = (int)args[0];
        m_ClassRoomData = SingletonMonoBehaviour<ClassRoomModel>.Instance.GetClassRoomData(buildingID);
        buildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        buildingRoot.Init(this, buildingID, ContentRootNames, ContentRootTransNames);

        // The first fill resets scroll to the top; later refreshes from Update pass false to keep
        // the user's position.
        UpdateChrList(true);
        UpdateScheduleList(true);
        mPanelDecoration.Show(args);

        // Listeners are added after the first fill and removed in Hide, so the panel reacts to
        // model events only while it is open.
        EventDispatcher.AddListener("ClassRoom.OnUpdateWriteChrList", OnWritingChrListUpdated);
        EventDispatcher.AddListener("ClassRoom.OnUpdateReadChrList", OnReadingChrListUpdated);
        EventDispatcher.AddListener("ClassRoom.OnUpdateScheduleList", OnUpdateScheduleList);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Clearing both lists on hide means the next Show rebuilds every row from current data.
        m_ChrList.ClearList();
        m_ScheduleList.ClearList();
        mPanelDecoration.Hide();
        buildingRoot.UnInit();

        EventDispatcher.RemoveListener("ClassRoom.OnUpdateWriteChrList", OnWritingChrListUpdated);
        EventDispatcher.RemoveListener("ClassRoom.OnUpdateReadChrList", OnReadingChrListUpdated);
        EventDispatcher.RemoveListener("ClassRoom.OnUpdateScheduleList", OnUpdateScheduleList);
    }

    private void OnWriteToggle(bool isOn)
    {
        // Only a toggle turning on acts; the off event from the other toggle is ignored, so a
        // switch redraws once, with scroll reset.
        if (isOn)
        {
            m_IsWritingChrShowing = true;
            UpdateChrList(true);
        }
    }

    private void OnReadToggle(bool isOn)
    {
        if (isOn)
        {
            m_IsWritingChrShowing = false;
            UpdateChrList(true);
        }
    }

    /// <summary>
    /// Event handlers only mark lists dirty; the redraw waits for Update, so several events in one
    /// frame cost one rebuild.
    /// </summary>
    private void OnUpdateScheduleList()
    {
        m_ScheduleListDirty = true;
    }

    private void OnWritingChrListUpdated()
    {
        m_WritingChrListDirty = true;
    }

    private void OnReadingChrListUpdated()
    {
        m_ReadingChrListDirty = true;
    }

    private void UpdateChrList(bool resetPos)
    {
        if (m_IsWritingChrShowing)
        {
            UpdateWritingChrList(resetPos);
        }
        else
        {
            UpdateReadingChrList(resetPos);
        }
    }

    private void UpdateWritingChrList(bool resetPos)
    {

        // The id list is rented from ListPool and returned when the using block ends; it is set
        // and drawn inside the block.
        using (ListPool<int>.Block(out var dataList))
        {

            // The model fills the ids here; this path applies no existence check, unlike the
            // self-study path below.
            m_ClassRoomData.PopulateListWithWritingChrIds(dataList);
            m_ChrList.SetDataList(dataList);

            // 滚动条重置到顶部
            m_ChrList.UpdateList(resetPos);
        }
    }

    private void UpdateReadingChrList(bool resetPos)
    {
        using (ListPool<int>.Block(out var dataList))
        {
            // Ids of characters that no longer exist are dropped, so the shown list can be shorter
            // than ReadingChrList: ids 3, 7 and 9 with 7 gone show only 3 and 9.
            foreach (var chrID in m_ClassRoomData.ReadingChrList)
            {
                // 读取时可能有些人不存在了
                if (SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(chrID))
                {
                    dataList.Add(chrID);
                }
            }

            m_ChrList.SetDataList(dataList);

            // 滚动条重置到顶部
            m_ChrList.UpdateList(resetPos);
        }
    }

    private void UpdateScheduleList(bool resetPos)
    {
        // The schedule list is fed WorkList, the collection that the scroll swaps and
        // RemoveSchedule change, so each redraw reflects its current order.
        m_ScheduleList.SetDataList(m_ClassRoomData.WorkList);

        // 滚动条重置到顶部
        m_ScheduleList.UpdateList(resetPos);
    }

    /// <summary>
    /// Runs once per created row; the click handler captures the row transform and looks up the
    /// row's index and id only when clicked.
    /// </summary>
    private void OnChrItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];
        container["DetailBtn"].SetButtonOnClick(() =>
        {
            // Looking up at click time means the character opened is the one this row shows at the
            // moment of the click.
            if (!m_ChrList.TryGetItemIndex(transform, out var itemIndex))
            {
                return;
            }

            if (!m_ChrList.TryGetData(itemIndex, out int chrId))
            {
                // 空白数据
                return;
            }

            // 如果人物不存在
            if (!SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(chrId))
            {
                return;
            }

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrId, UIAccess.Normal);
        });
    }

    /// <summary>
    /// Used for both character lists; when the id has no data or the character is gone, name and
    /// status are blanked instead of keeping stale text.
    /// </summary>
    private void UpdateWritingChrItem(Transform transform, int index)
    {
        var container = mContainer[transform];
        if (m_ChrList.TryGetData(index, out int chrId) && SingletonMonoBehaviour<CharacterModel>.Instance.TryGetCharacter(chrId, out Character chr))
        {
            // 填充数据
            container["Name"].TextMeshProUGUI.text = chr.GetName();
            // Status is looked up from the classroom model by this room's id and the character id.
            container["Status"].TextMeshProUGUI.text = SingletonMonoBehaviour<ClassRoomModel>.Instance.GetDispatchName(m_ClassRoomData.ID, chrId);
        }
        else
        {
            container["Name"].TextMeshProUGUI.text = string.Empty;
            container["Status"].TextMeshProUGUI.text = string.Empty;
        }
    }

    /// <summary>
    /// Each schedule row gets two handlers: its remove button deletes that schedule, and a click on
    /// the row itself starts reorder mode.
    /// </summary>
    private void OnScheduleItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];
        container["RemoveBtn"].SetButtonOnClick(() =>
        {
            if (!m_ScheduleList.TryGetItemIndex(transform, out var itemIndex))
            {
                return;
            }
            // Only the data changes here; this handler does no redraw itself.
            m_ClassRoomData.RemoveSchedule(itemIndex);
        });

        container.SetButtonOnClick(() =>
        {
            if (!m_ScheduleList.TryGetItemIndex(transform, out var itemIndex))
            {
                return;
            }

            // 进入编辑模式
            m_IsEditingScheduleList = true;
            m_ScrollingItemIndex = itemIndex;
            // Redrawing without a scroll reset applies edit mode: the other rows lose
            // interactivity and the mark attaches to this row.
            UpdateScheduleList(false);

            // Wheel input during edit mode arrives here; each step swaps the moved schedule with a
            // neighbour, and the index, the view and the dirty flag change only when Swap reports
            // success.
            UnityAction<PointerEventData> onScroller = (eventData) =>
            {
                // 下滑
                if (eventData.scrollDelta.y > 0)
                {
                    // Positive y swaps with the previous entry: a schedule at index 2 swaps with
                    // index 1, m_ScrollingItemIndex becomes 1, and LookatByIdx brings that row
                    // into view.
                    if (m_ClassRoomData.WorkList.Swap(m_ScrollingItemIndex - 1, m_ScrollingItemIndex))
                    {
                        --m_ScrollingItemIndex;
                        m_ScheduleList.LookatByIdx(m_ScrollingItemIndex);
                        m_ScheduleListDirty = true;
                    }
                }
                // 上滑
                else if (eventData.scrollDelta.y < 0)
                {
                    // Negative y swaps with the next entry: index 2 swaps with 3 and the tracked
                    // index becomes 3.
                    if (m_ClassRoomData.WorkList.Swap(m_ScrollingItemIndex, m_ScrollingItemIndex + 1))
                    {
                        ++m_ScrollingItemIndex;
                        m_ScheduleList.LookatByIdx(m_ScrollingItemIndex);
                        m_ScheduleListDirty = true;
                    }
                }
            };

            // Closing the blocker leaves edit mode, hides the mark and redraws, so every row is
            // clickable again.
            UnityAction onClose = () =>
            {
                m_IsEditingScheduleList = false;
                m_ScrollingMark.gameObject.SetActive(false);
                UpdateScheduleList(false);
            };

            // Both callbacks go to the blocker panel opened here; the list's own inertia is halted
            // after it opens, so the list doesn't keep drifting while wheel steps reorder rows.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ScrollListenerBlocker, onScroller, onClose);

            // 停止移动
            m_ScheduleList.StopMovement();
        });
    }

    /// <summary>
    /// Draws one schedule row from its WriteSchedule; a row whose data can't be read is left as it
    /// is.
    /// </summary>
    private void UpdateScheduleItem(Transform transform, int index)
    {
        var container = mContainer[transform];
        if (m_ScheduleList.TryGetData<WriteSchedule>(index, out var schedule))
        {
            var writingMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(schedule.MartialID);
            // The null-conditional means an unknown martial id gives a null name instead of an
            // exception.
            container["Name"].TextMeshProUGUI.text = writingMartialInfo?.GetColorName();
            // The write type's enum value indexes the localized label table, so the table order
            // must match the enum.
            container["type"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ClassRoomWriteTypeText[(int)schedule.WriteType]);
            // Progress is divided by 100 for the fill: progress 45 gives a fillAmount of 0.45.
            container["Fill"].Image.fillAmount = schedule.Progress / 100f;
            // Outside edit mode every row is clickable; in edit mode only the row at
            // m_ScrollingItemIndex is, so index 3 of 5 leaves rows 0 to 2 and row 4 disabled.
            container.Button.interactable = !m_IsEditingScheduleList || index == m_ScrollingItemIndex;

            if (m_IsEditingScheduleList && index == m_ScrollingItemIndex)
            {
                // The single mark object is re-parented under the moved row without keeping world
                // position, then stretched to fill it, so it follows the row as swaps redraw the
                // list.
                m_ScrollingMark.transform.SetParent(transform, false);
                PanelUtil.StretchRect(m_ScrollingMark.transform as RectTransform);
                m_ScrollingMark.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Touches only the fill of each instantiated row, mapping each row to its data index, so
    /// progress can move every frame without a full rebuild.
    /// </summary>
    private void UpdateScheduleListProgress()
    {
        for (int count = 0; count < m_ScheduleList.Count; count++)
        {
            var container = mContainer[m_ScheduleList.GetItemInList(count)];
            if (m_ScheduleList.TryGetItemIndex(container.transform, out var itemIndex) &&
                m_ScheduleList.TryGetData<WriteSchedule>(itemIndex, out var schedule))
            {
                container["Fill"].Image.fillAmount = schedule.Progress / 100f;
            }
        }
    }

    private void Update()
    {
        // Each frame, progress bars are updated first; then each dirty flag is cleared before its
        // redraw.
        if (isOpen)
        {
            UpdateScheduleListProgress();

            if (m_ReadingChrListDirty)
            {
                // The flag is cleared even while the self-study list is hidden; switching to it
                // later refills from current data through UpdateChrList(true).
                m_ReadingChrListDirty = false;
                if(!m_IsWritingChrShowing)
                {
                    UpdateReadingChrList(false);
                }
            }

            if (m_WritingChrListDirty)
            {
                m_WritingChrListDirty = false;
                if (m_IsWritingChrShowing)
                {
                    UpdateWritingChrList(false);
                }
            }

            if (m_ScheduleListDirty)
            {
                m_ScheduleListDirty = false;
                UpdateScheduleList(false);
            }
        }
    }

    /// <summary>
    /// Remembers which add button opened the selection panel; OnSelectMartial reads it when the
    /// selection comes back.
    /// </summary>
    MartialWriteType WriteType;
    private Action<List<string>> m_SelectMartialCallback;
    private PanelDecoration mPanelDecoration;
    private void OnAddRecordBtn()
    {
        using (ListPool<string>.Block(out var recordableMartialIds))
        {
            // Candidates are computed against the current WorkList; an empty result shows a
            // floating message instead of opening the selector.
            SingletonMonoBehaviour<ClassRoomModel>.Instance.PopulateListWithRecordableMatialIds(m_ClassRoomData.WorkList, recordableMartialIds);

            if (recordableMartialIds.Count == 0)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1579"));
            }
            else
            {
                // WriteType must be set before the selector opens, because the shared callback has
                // no other way to tell record from summary.
                WriteType = MartialWriteType.Record;
                PanelSelectMartialList.SetArgs(-1, int.MaxValue, recordableMartialIds, m_SelectMartialCallback);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialList);
            }
        }
    }

    private void OnAddSummaryBtn()
    {
        using (ListPool<string>.Block(out var summarizableMartialIds))
        {
            // Same flow as the record button, using summary candidates and the summary write type.
            SingletonMonoBehaviour<ClassRoomModel>.Instance.PopulateListWithSummarizableMatialIds(m_ClassRoomData.WorkList, summarizableMartialIds);

            if (summarizableMartialIds.Count == 0)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1580"));
            }
            else
            {
                WriteType = MartialWriteType.Summary;
                PanelSelectMartialList.SetArgs(-1, int.MaxValue, summarizableMartialIds, m_SelectMartialCallback);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialList);
            }
        }
    }

    /// <summary>
    /// Adds the selected ids as schedules using the WriteType stored when the selector was opened.
    /// </summary>
    private void OnSelectMartial(List<string> selectMartialList)
    {
        m_ClassRoomData.AddSchedules(WriteType, selectMartialList);
    }
}

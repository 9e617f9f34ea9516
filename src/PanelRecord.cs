/*
 * Shows the message log kept in RecordModel, filtered by a record type picked with toggles, and
 * keeps the view pinned to the newest line. Init wires the scroll view, the font size slider and
 * one toggle per filter. Show turns on the All toggle, which rebuilds the list, and then
 * subscribes to the record events until Hide unsubscribes them. ShowAllRecord resets RecordCount
 * and passes every stored record through AddRecord, which reuses the row at RecordCount or creates
 * one, and then trims the rows left over. Scrolling up sets StopScroll so that new records stop
 * pulling the view down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using Object = UnityEngine.Object;
using GameObject = UnityEngine.GameObject;

public class PanelRecord : PanelBase
{
    public ItemList mRecordItemList;

    public ItemList ToggleList;

    public ScrollRect MsgScrollRect;
    private Slider FontSizeSlider;

    private const float MinFontSize = 12;
    private const float MaxFontSize = 23;

    /// <summary>
    /// Set while a ScrollToBottom coroutine is pending, so that many records added in one frame
    /// start only one coroutine; the coroutine clears it.
    /// </summary>
    private bool Scrolled = false;
    /// <summary>
    /// One cached yield instruction is reused by every ScrollToBottom run instead of allocating a
    /// new one each time.
    /// </summary>
    private WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();

    // 限制滚动到底部，判断是否有显示消息数量超出上限
    // 当时无法减少UI显示数量，只能靠和停止滚动来实现限制
    private int RecordCount = 0;
    /// <summary>
    /// True once the user has scrolled away from the bottom; AddRecord then stops auto-scrolling,
    /// and ShowAllRecord clears it.
    /// </summary>
    private bool StopScroll; 

    /// <summary>
    /// Filter code: 0 shows everything, 1 matches records whose Type is -1 (AddRecord compares
    /// against Type + 2), and each RecordType toggle uses its value + 2.
    /// </summary>
    private int CurrentRecordType;

    public override void Init(params object[] args)
    {
        mRecordItemList.Init();
        ToggleList.Init();

        MsgScrollRect.onValueChanged.AddListener(OnScrollValueChanged);

        FontSizeSlider = mContainer["FontSizeSlider"].Slider;
        // The listener is cleared and added back only after min, max and value are set, so the
        // initial clamp doesn't call OnFontSize and save the settings.
        FontSizeSlider.onValueChanged.RemoveAllListeners();
        FontSizeSlider.minValue = MinFontSize;
        FontSizeSlider.maxValue = MaxFontSize;
        // A saved size outside the range is only clamped for display, e.g. a saved 30 shows as 23;
        // the setting changes only when the slider moves.
        FontSizeSlider.value = Mathf.Clamp(GlobalUserSettingManager.Setting.FontSize, MinFontSize, MaxFontSize);
        FontSizeSlider.onValueChanged.AddListener(OnFontSize);

        mContainer["AllToggle"].SetToggleOnValueChanged((bool isOn) => 
        {
            if (isOn)
            {
                CurrentRecordType = 0;
                ShowAllRecord();
            }
        });
        mContainer["NormalToggle"].SetToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                CurrentRecordType = 1;
                ShowAllRecord();
            }
        });
        // One toggle is created per RecordType from System up to Count, excluding Count.
        for (RecordType type = RecordType.System; type < RecordType.Count; ++type)
        {
            // Copied into a local because a for-loop variable is shared by every iteration, so
            // each lambda would otherwise see the final value.
            int _type = (int)type;

            var container = mContainer[ToggleList.InstantiateItem(-1)];
            container["Label"].TextMeshProUGUI.text = type.ToChinese();
            container.Toggle.onValueChanged.AddListener((bool isOn) => 
            {
                if (isOn)
                {
                    CurrentRecordType = _type + 2;
                    ShowAllRecord();
                }
            });
        }
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // Turning the toggle on without notifying and then invoking the event runs ShowAllRecord
        // even if the toggle was already on, so each Show rebuilds the list.
        mContainer["AllToggle"].Toggle.SetIsOnWithoutNotify(true);
        mContainer["AllToggle"].Toggle.onValueChanged.Invoke(true);

        // These subscriptions last only while the panel is shown; Hide removes the same handlers.
        EventDispatcher.AddListener<RecordData>("Record.AddRecord", AddRecord);

        EventDispatcher.AddListener("Record.ClearRecord", ClearRecord);

        EventDispatcher.AddListener<bool>("Record.ShowMask", ShowMask);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener<RecordData>("Record.AddRecord", AddRecord);

        EventDispatcher.RemoveListener("Record.ClearRecord", ClearRecord);
        EventDispatcher.RemoveListener<bool>("Record.ShowMask", ShowMask);
    }

    /// <summary>
    /// A y above 0 means the view is no longer at the bottom. Coming back to the bottom while
    /// paused rebuilds the list, which also clears StopScroll.
    /// </summary>
    private void OnScrollValueChanged(Vector2 value)
    {
        // 向上滚动
        if (value.y > 0)
        {
            StopScroll = true;
        }
        else if (StopScroll)
        {
            ShowAllRecord();
        }
    }
    // 显示该记录类型的所有记录，但限制显示上限
    private void ShowAllRecord()
    {
        // Both are reset so that AddRecord refills rows from index 0.
        StopScroll = false;
        RecordCount = 0;
        foreach (var record in RecordModel.Instance.mUserData.RecordList)
        {
            AddRecord(record);
        }

        // 修剪显示数量
        mRecordItemList.TrimItem(RecordCount);
    }

    // 清除显示记录类型的记录，不是清除整个记录
    private void ClearRecord()
    {
        // 仅隐藏显示的记录
        mRecordItemList.Clear();
    }

    /// <summary>
    /// RecordCount is the next row index to fill, so rows from an earlier pass are overwritten in
    /// place before new ones are created.
    /// </summary>
    private void AddRecord(RecordData record)
    {
        // 只显示当前记录类型的记录
        if (CurrentRecordType != 0 && CurrentRecordType != record.Type + 2)
            return;

        TransformContainer container;
        if (mRecordItemList.Count > RecordCount)
        {
            container = mContainer[mRecordItemList.GetItem(RecordCount)];
        }
        else
        {
            container = mContainer[mRecordItemList.InstantiateItem()];
        }
        ++RecordCount;

        // 显示
        if (record.Type != -1)
        {
            string Title = LocalizationManager.Instance.GetRecordTitle(record.Type);
            container["Label"].Active = true;
            container["Label"].TextMeshProUGUI.text = Title;
            container["Label"].TextMeshProUGUI.fontSize = GlobalUserSettingManager.Setting.FontSize;
            var layoutElement = container["Label"].GetComponent<LayoutElement>();
            // Fixes the label's layout width to the width of its text, so the title column fits
            // the title at the current font size.
            layoutElement.minWidth = layoutElement.preferredWidth = container["Label"].TextMeshProUGUI.preferredWidth;
        }
        else
        {
            container["Label"].Active = false;
        }
        container["Text"].TextMeshProUGUI.text = record.Text;
        // Color.clear means the record has no colour of its own. Both branches set a colour
        // because rows are reused and would otherwise keep the last record's colour.
        if (record.Color != Color.clear)
        {
            container["Text"].TextMeshProUGUI.color = record.Color;
        }
        else
        {
            container["Text"].TextMeshProUGUI.color = Color.white;
        }
        container["Text"].TextMeshProUGUI.fontSize = GlobalUserSettingManager.Setting.FontSize;

        // 展示滚动条到末尾
        if (gameObject.activeSelf && !Scrolled && !StopScroll)
        {
            Scrolled = true;
            StartCoroutine(ScrollToBottom());
        }

        // The list is capped at 120 rows by dropping the oldest row.
        if (mRecordItemList.Count > 120)
        {
            mRecordItemList.RemoveItem(0);
        }
    }
    /// <summary>
    /// Waits until the end of the frame so that layout includes the new rows before the scrollbar
    /// is moved to its end.
    /// </summary>
    private IEnumerator ScrollToBottom()
    {
        // 展示滚动条到末尾
        yield return WaitForEndOfFrame;
        MsgScrollRect.verticalScrollbar.value = 0;
        Scrolled = false;
    }
    /// <summary>
    /// Saves the new size and applies it to every existing row, recomputing each visible label's
    /// width as AddRecord does; the settings are saved on every slider change.
    /// </summary>
    private void OnFontSize(float v)
    {
        GlobalUserSettingManager.Setting.FontSize = v;

        foreach (Transform trans in mRecordItemList.m_trans_list)
        {
            var container = mContainer[trans];
            container["Text"].TextMeshProUGUI.fontSize = v;
            if (container["Label"].Active)
            {
                container["Label"].TextMeshProUGUI.fontSize = v;
                var layoutElement = container["Label"].GetComponent<LayoutElement>();
                layoutElement.minWidth = layoutElement.preferredWidth = container["Label"].TextMeshProUGUI.preferredWidth;
            }
        }

        GlobalUserSettingManager.Save();
    }

    private void ShowMask(bool isShow)
    {
        if (isShow)
        {
            RectTransform rectTransform = mContainer["RecordRoot"].rectTransform;
            UIManager.Instance.OpenUnique(PanelEnum.Blocker, rectTransform);
        }
        else
        {
            UIManager.Instance.CloseUnique(PanelEnum.Blocker);
        }
    }
}

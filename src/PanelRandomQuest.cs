/*
 * Lists the user's random quests that have the Ask attribute, sorted by InfoID, in a dynamic list,
 * with the first one selected. Selecting a row shows its title, mod name, remaining time,
 * description and position hints. Texts name the informant entity passed in args[0]. The trace
 * toggle sets the selected quest's Tracing flag, updates that row's mark and broadcasts the change
 * to the trace log.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using static Custom.Util;
using Custom.Distribution;

public class PanelRandomQuest : PanelBase
{
    [SerializeField]
    private DynamicItemList m_QuestItemList;
    public ItemList PositionList;

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI PositionText;
    public TextMeshProUGUI ModNameText;

    public Toggle TraceToggle;

    public Color[] ItemColors;

    private RandomQuestData m_SelectedQuestData;

    /// <summary>
    /// Read from args[0] with an as-cast; ShowQuestDetail calls GetName on it.
    /// </summary>
    private MapEntityData WellInformedEntity;

    #region Panel Method
    public override void Init(params object[] args)
    {
        m_QuestItemList.Init(DynamicItemList.UIDataType.Generic, UpdateQuestItem);
        m_QuestItemList.onDynamicItemInstantiate += OnQuestItemInstantiate;
        PositionList.Init(null);

        TraceToggle.onValueChanged.AddListener(OnTraceToggleValueChanged);

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        WellInformedEntity = args[0] as MapEntityData;

        ShowQuestList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        m_QuestItemList.ClearList();
    }

    public override void UnInit()
    {
    }

    #endregion

    /// <summary>
    /// The selected row is found by its checkmark, and only that row's mark follows the toggle.
    /// </summary>
    private void OnTraceToggleValueChanged(bool isOn)
    {
        if (m_SelectedQuestData != null)
        {
            m_SelectedQuestData.Tracing = isOn;

            for (int i = 0; i < m_QuestItemList.Count; i++)
            {
                var transform = m_QuestItemList.GetItemInList(i);
                var container = mContainer[transform];
                if (container["checkmark"].Active)
                {
                    container["mark"].Active = isOn;
                    break;
                }
            }

            if (isOn)
            {
                EventDispatcher.Broadcast("TraceLog.UpdateRandomQuest", PanelTraceLog.UpdateType.Add, m_SelectedQuestData);
            }
            else
            {
                EventDispatcher.Broadcast("TraceLog.UpdateRandomQuest", PanelTraceLog.UpdateType.Remove, m_SelectedQuestData);
            }
        }
    }

    /// <summary>
    /// Quests are skipped when they have no info or lack Ask, or when their stage is missing. A
    /// hidden stage is skipped only after progress has been made: a quest at stage 0 with no
    /// finished stages is listed even if stage 0 is hidden.
    /// </summary>
    private void ShowQuestList()
    {
        m_SelectedQuestData = null;
        using (ListPool<RandomQuestData>.Block(out var idList))
        {
            foreach (KeyValuePair<int, RandomQuestData> pair in RandomQuestModel.Instance.mUserData.QuestDataMap)
            {
                var questData = pair.Value;
                RandomQuestInfo info = RandomQuestModel.Instance.GetQuestInfo(questData.InfoID);
                if (info == null || !info.CheckAttributes(RandomQuestAttribute.Ask))
                {
                    continue;
                }
                RandomQuestStage stage = info.GetStage(questData.Stage);
                if (stage == null)
                {
                    continue;
                }
                if (questData.Stage != 0 || questData.FinishedStage.Count != 0)
                {
                    if (stage.Hide)
                    {
                        continue;
                    }
                }

                idList.Add(questData);
            }

            if (idList.Count > 0)
            {
                idList.Sort((RandomQuestData itemX, RandomQuestData itemY) =>
                {
                    return numericComparer.Compare(itemX.InfoID, itemY.InfoID);
                });

                // Selection is set before the list is bound, so UpdateQuestItem checks the first
                // row when it renders.
                m_SelectedQuestData = idList[0];
                ShowQuestDetail();
            }

            m_QuestItemList.SetDataList(idList);
            m_QuestItemList.UpdateList(true);
        }
    }

    /// <summary>
    /// Row colours alternate by index parity, so index 0 uses ItemColors[0], 1 uses [1] and 2 uses
    /// [0] again; ItemColors needs at least two entries.
    /// </summary>
    private void UpdateQuestItem(Transform transform, int index)
    {
        m_QuestItemList.TryGetData(index, out RandomQuestData questData);
        RandomQuestInfo info = RandomQuestModel.Instance.GetQuestInfo(questData.InfoID);

        TransformContainer container = mContainer[transform];

        container.Image.color = ItemColors[index % 2];
        container["Name"].TextMeshProUGUI.text = TextFormater.FormatRandomQuestText(info.GetTraceTitle(), questData);
        container["mark"].Active = questData.Tracing;
        container["checkmark"].Active = m_SelectedQuestData == questData;
    }

    /// <summary>
    /// Each row gets its handler once when it is instantiated, and the handler looks up data by
    /// transform at click time, so reused rows act on their current quest.
    /// </summary>
    private void OnQuestItemInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container.SetButtonOnClick(() =>
        {
            if (m_QuestItemList.TryGetData(transform, out RandomQuestData questData))
            {
                m_SelectedQuestData = questData;
                UpdateQuestItemsCheckMark(transform);
                ShowQuestDetail();
            }
        });
    }

    private void UpdateQuestItemsCheckMark(Transform selectedItem)
    {
        for (int i = 0; i < m_QuestItemList.Count; i++)
        {
            Transform transform = m_QuestItemList.GetItemInList(i);
            TransformContainer container = mContainer[transform];
            container["checkmark"].Active = transform == selectedItem;
        }
    }

    /// <summary>
    /// The toggle is shown only when TraceStage is -1 and is set without notification, so selecting
    /// a quest does not broadcast a trace change.
    /// </summary>
    private void ShowQuestDetail()
    {
        RandomQuestInfo info = RandomQuestModel.Instance.GetQuestInfo(m_SelectedQuestData.InfoID);
        TraceToggle.gameObject.SetActive(m_SelectedQuestData.TraceStage == -1);
        TraceToggle.SetIsOnWithoutNotify(m_SelectedQuestData.Tracing);

        TitleText.text = TextFormater.FormatRandomQuestText(info.GetTraceTitle(), m_SelectedQuestData);

        // A ModID of 0 hides the mod label; an unknown mod shows the localized Unknown text.
        if (info.ModID != 0)
        {
            ModInfo modInfo = ModManager.GetModInfo(info.ModID);
            string modName = modInfo != null ? modInfo.GetName() : Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            ModNameText.text = Singleton<LocalizationManager>.Instance.FormatTextID("1938", modName);
            ModNameText.gameObject.SetActive(true);
        }
        else
        {
            ModNameText.gameObject.SetActive(false);
        }

        if (!m_SelectedQuestData.Hold)
        {
            //显示剩余时间
            int leftQuarter = m_SelectedQuestData.EndTime - TimeModel.Instance.TotalQuarters;
            if (leftQuarter > 0)
            {
                TimeText.SetText(Singleton<LocalizationManager>.Instance.GetText("1231"), leftQuarter);
            }
            else
            {
                TimeText.SetText(string.Empty);
            }
        }
        else
        {
            TimeText.SetText(string.Empty);
        }

        string descText = TextFormater.FormatRandomQuestText(info.GetAskDesc(), m_SelectedQuestData);
        // The description's ENTITY placeholder becomes the informant's name.
        DescText.text = "·<indent=1em>" + descText.ReplaceParam("ENTITY", WellInformedEntity.GetName());

        PositionList.Clear(true);
        StringBuilder sb = GetStringBuilder();

        int idx = 0;
        // A position row is built only for indices present in both EntityIDList and EntityInfoList
        // with AskPos set and existing entity data.
        for (int i = 0; i < m_SelectedQuestData.EntityIDList.Count; i++)
        {
            if (i < info.EntityInfoList.Count)
            {
                RandomQuestEntityInfo entityInfo = info.EntityInfoList[i];
                if (entityInfo.AskPos)
                {
                    string entityID = m_SelectedQuestData.EntityIDList[i];
                    MapEntityData data = MapEntityModel.Instance.GetEntityData(entityID);

                    if (data != null)
                    {
                        TransformContainer container = mContainer[PositionList.InstantiateItem()];

                        MapInfo mapInfo = MapModel.Instance.GetMapInfo(data.LocationID);
                        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(data.LocationID, data.RegionID);

                        sb.Append("·<indent=1em>").Append(WellInformedEntity.GetName())
                            .Append("：")
                            .Append(Singleton<LocalizationManager>.Instance.GetText(RandomQuestModel.Instance.mGameData.SingleMapRegionDescTextList[idx++]));
                        // Placeholders are replaced in the shared builder after each append, and a
                        // missing map or region passes null.
                        sb.ReplaceParam("ENTITY", data.GetName());
                        sb.ReplaceParam("MAP", mapInfo?.GetName());
                        sb.ReplaceParam("REGION", regionInfo?.GetName());

                        container.TextMeshProUGUI.text = sb.ToString();
                        if (idx >= RandomQuestModel.Instance.mGameData.SingleMapRegionDescTextList.Count)
                        {
                            idx = 0;
                        }
                        // The builder is cleared after each row so texts do not accumulate.
                        sb.Clear();
                    }
                }
            }
        }
        RecycleStringBuiler(sb);
    }
}

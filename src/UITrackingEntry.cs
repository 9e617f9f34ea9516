/*
 * Renders one collapsible row in a tracking panel for a festival, quest, bounty or random quest,
 * chosen by Type and looked up by IntID or StringID. SetData or the toggle button calls
 * UpdateItemUI. That method fills the header, description, time tooltip, interaction button and
 * requirement lines for the current type. It then fills the list of clickable UITrackingTarget
 * rows, but only while expanded, and turns the arrow. Awake must run before SetData because it
 * initialises both item lists and the child lookup container. The tooltip callback and the button
 * listener are each registered only once, on first use, and read the entry's current fields
 * whenever they run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITrackingEntry : MonoBehaviour
{
    /// <summary>
    /// Selects which Update*UI and Show*TrackingItems branch runs; Festival, Bounty and RandomQuest
    /// entries are looked up by IntID, Quest entries by StringID.
    /// </summary>
    public TrackingType Type;
    public int IntID;
    /// <summary>
    /// Each SetData overload writes only one of IntID or StringID, so the other keeps whatever
    /// value it held before.
    /// </summary>
    public string StringID;
    /// <summary>
    /// Read by every refresh: when false, the description is blanked, no requirement lines are
    /// built and the tracking target list is trimmed to zero rows.
    /// </summary>
    public bool isExpanded; //是否展开

    /// <summary>
    /// Guards the tooltip so its content callback is registered only on the first
    /// ShowTimeTooltip(true) call.
    /// </summary>
    private bool TimeTooltipInited = false;
    public ToolTip TimeTooltip = null; //剩余时间
    /// <summary>
    /// One-time guard for the interaction button listener, so repeated refreshes never stack
    /// duplicate click handlers.
    /// </summary>
    private bool InteractionBtnInited = false;
    public Button InteractionBtn = null; //交互按钮
    public Button ToggleBtn = null;
    public TextMeshProUGUI InteractionText = null; //交互按钮文本

    public ItemList TrackingItemList;
    public ItemList RequirementItemList;

    /// <summary>
    /// Resolves named children ("Name", "Desc", "QuestType", "Arrow") and wraps list items; it is
    /// only built in Awake.
    /// </summary>
    private TransformContainer m_Container;

    void Awake()
    {
        // Both lists are initialised here, before any SetData call creates, clears or trims their
        // items.
        TrackingItemList.Init();
        RequirementItemList.Init();

        m_Container = new TransformContainer(transform);

        ToggleBtn.onClick.AddListener(OnToggleBtn);
    }

    void OnToggleBtn()
    {
        // Flipping the flag and rebuilding the whole entry is what shows or hides description,
        // requirements, targets and changes the arrow angle.
        isExpanded = !isExpanded;
        UpdateItemUI();
    }

    public void ShowTimeTooltip(bool show)
    {
        if (!show)
        {
            // Active state is checked first so SetActive is only called on an actual change.
            if (TimeTooltip.gameObject.activeSelf)
                TimeTooltip.gameObject.SetActive(false);
        }
        else
        {
            if (!TimeTooltip.gameObject.activeSelf)
                TimeTooltip.gameObject.SetActive(true);

            // The closure reads Type, IntID and StringID when the tooltip asks for text, not when
            // it is created, so later SetData calls change its content without re-registering.
            if (!TimeTooltipInited)
            {
                TimeTooltipInited = true;

                System.Func<string> func = () =>
                {
                    if (Type == TrackingType.Festival)
                    {
                        if (SingletonMonoBehaviour<FestivalModel>.Instance.TryGetFestivalInfo(IntID, out FestivalInfo festivalInfo))
                        {
                            return LocalizationManager.Instance.FormatTextID("1231", festivalInfo.GetRemainTime().ToString());
                        }
                    }
                    if (Type == TrackingType.RandomQuest)
                    {
                        RandomQuestData data = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestData(IntID);
                        // Held random quests yield no text here, consistent with
                        // UpdateRandomQuestUI hiding the tooltip for them.
                        if (data != null && !data.Hold)
                        {
                            // Example: EndTime 100 with 96 displayed quarters gives 4; at 110
                            // displayed quarters the result -10 is clamped to 0.
                            int remainTime = data.EndTime - SingletonMonoBehaviour<TimeModel>.Instance.GetDisplayedTotalQuarters();
                            if (remainTime < 0)
                                remainTime = 0;
                            return LocalizationManager.Instance.FormatTextID("1231", remainTime.ToString());
                        }
                    }
                    if (Type == TrackingType.Quest)
                    {
                        QuestData data = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(StringID);
                        if (data != null)
                        {
                            int remainTime = data.EndTime - SingletonMonoBehaviour<TimeModel>.Instance.GetDisplayedTotalQuarters();
                            if (remainTime < 0)
                                remainTime = 0;
                            return LocalizationManager.Instance.FormatTextID("1231", remainTime.ToString());
                        }
                    }
                    // Bounty entries and any failed lookup fall through to an empty string.
                    return string.Empty;
                };
                TimeTooltip.InitFixedPositionPanel(PanelEnum.ToolTip, func);
            }
        }
    }

    public void ShowInteractionBtn(bool show)
    {
        if (!show)
        {
            if (InteractionBtn.gameObject.activeSelf)
                InteractionBtn.gameObject.SetActive(false);
        }
        else
        {
            // On every call with show true the label is recomputed, because the quest stage may
            // have changed since the previous refresh.
            if (!InteractionBtn.gameObject.activeSelf)
                InteractionBtn.gameObject.SetActive(true);

            QuestInfo questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(StringID);
            QuestData questData = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(StringID);

            // Asks for the current stage's text under the key "Interaction"; an empty result falls
            // back to LocalizationManager.GetText(-1).
            string text = questInfo.GetStageText(questData.Stage, "Interaction");
            if (!string.IsNullOrEmpty(text))
            {
                InteractionText.SetText(text);
            }
            else
            {
                InteractionText.SetText(LocalizationManager.Instance.GetText(-1));
            }

            if (!InteractionBtnInited)
            {
                InteractionBtnInited = true;
                InteractionBtn.onClick.AddListener(OnInteractionBtnClick);
            }
        }
    }

    /// <summary>
    /// Re-reads the quest's current stage at click time, so the trigger executed belongs to the
    /// stage the player sees now.
    /// </summary>
    private void OnInteractionBtnClick()
    {
        QuestInfo questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(StringID);
        QuestData questData = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(StringID);
        QuestStage questStage = questInfo.GetStage(questData.Stage);

        if (questStage.TryGetInteractionTrigger(out Trigger trigger))
        {
            // The context is taken from ContextModel for this one action and returned with Recycle
            // right after ExecuteAction.
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteAction(trigger, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    void UpdateArrow()
    {
        // Expanded rows rotate the arrow to -90 degrees, collapsed rows to 90.
        if (isExpanded)
            m_Container["Arrow"].rectTransform.localEulerAngles = new Vector3(0f, 0f, -90f);
        else
            m_Container["Arrow"].rectTransform.localEulerAngles = new Vector3(0f, 0f, 90f); //朝向右，代表可展开
    }

    /// <summary>
    /// Integer-keyed overload, used by the Festival, Bounty and RandomQuest branches; it rebuilds
    /// the entry immediately.
    /// </summary>
    public void SetData(TrackingType type, int intID)
    {
        Type = type;
        IntID = intID;
        UpdateItemUI();
    }

    /// <summary>
    /// String-keyed overload, read only by the Quest branches.
    /// </summary>
    public void SetData(TrackingType type, string stringID)
    {
        Type = type;
        StringID = stringID;
        UpdateItemUI();
    }

    /// <summary>
    /// The type-specific update runs first, then the target list and arrow; an unknown Type still
    /// trims the target list to zero and sets the arrow.
    /// </summary>
    private void UpdateItemUI()
    {
        switch (Type)
        {
            case TrackingType.Festival:
                UpdateFestivalUI();
                break;
            case TrackingType.Quest:
                UpdateQuestUI();
                break;
            case TrackingType.Bounty:
                UpdateBountyUI();
                break;
            case TrackingType.RandomQuest:
                UpdateRandomQuestUI();
                break;
            default:
                break;
        }

        ShowTrackingItemList();
        UpdateArrow();        
    }

    private void UpdateFestivalUI()
    {
        // A failed lookup returns before any widget is touched, so text from the previous data
        // stays on screen; the other update methods share this behaviour.
        if (!SingletonMonoBehaviour<FestivalModel>.Instance.TryGetFestivalInfo(IntID, out FestivalInfo festivalInfo))
            return;

        m_Container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.FormatTextID("1365", festivalInfo.GetName());
        m_Container["QuestType"].Active = false;
        RequirementItemList.Clear();
        // Festivals always show the time tooltip and never the interaction button.
        ShowTimeTooltip(true);
        ShowInteractionBtn(false);

        if (isExpanded)
        {
            if (string.IsNullOrEmpty(festivalInfo.DescID))
            {
                m_Container["Desc"].TextMeshProUGUI.text = string.Empty;
            }
            else
            {
                m_Container["Desc"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(festivalInfo.DescID);
            }
        }
        else
        {
            m_Container["Desc"].TextMeshProUGUI.text = string.Empty;
        }
    }

    private void UpdateBountyUI()
    {
        BountyData data = SingletonMonoBehaviour<BountyModel>.Instance.GetBountyData(IntID);
        if (data == null)
            return;

        // The title formats ConstText.BountyTraceTitle with the target name; bounties show neither
        // the time tooltip nor the interaction button.
        m_Container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.FormatTextID(ConstText.BountyTraceTitle, data.TargetName);
        m_Container["QuestType"].Active = false;
        RequirementItemList.Clear();
        ShowTimeTooltip(false);
        ShowInteractionBtn(false);

        if (isExpanded)
        {
            m_Container["Desc"].TextMeshProUGUI.text = data.GetDesc();
        }
        else
        {
            m_Container["Desc"].TextMeshProUGUI.text = string.Empty;
        }
    }

    private void UpdateQuestUI()
    {
        QuestData data = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(StringID);
        if (data == null)
            return;
        // Quest info is fetched by the data's own ID, not by StringID directly.
        QuestInfo info = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(data.ID);
        if (info == null)
            return;

        m_Container["Name"].TextMeshProUGUI.text = info.GetName();
        // MainQuest takes precedence over a nonzero ModID for the type label; with neither, the
        // label is hidden.
        if (info.MainQuest)
        {
            m_Container["QuestType"].Active = true;
            m_Container["QuestType"].TextMeshProUGUI.text = "主线";
        }
        else if (info.ModID != 0)
        {
            m_Container["QuestType"].Active = true;
            m_Container["QuestType"].TextMeshProUGUI.text = "模组";
        }
        else
        {
            m_Container["QuestType"].Active = false;
        }
        // Shows the tooltip only while EndTime is strictly after TotalQuarters: EndTime 100 shows
        // at 99 and hides at 100.
        ShowTimeTooltip((data.EndTime - SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters > 0));
        // Requirement lines are cleared and rebuilt from scratch on each refresh, unlike tracking
        // targets, which are reused by index.
        RequirementItemList.Clear();

        // Needs both expansion and a resolvable current stage; otherwise the description is
        // blanked and the button hidden.
        if (isExpanded && info.TryGetStage(data.Stage, out QuestStage stageInfo))
        {
            m_Container["Desc"].TextMeshProUGUI.text = TextFormater.FormatText(TextFormater.InputTextType.Normal, info.GetStageText(data.Stage, "Desc"));
            if (stageInfo.Requirements != null && stageInfo.Requirements.Count > 0)
            {
                LanguageData languageData = info.GetLanguageData();
                foreach (int requirementID in stageInfo.Requirements)
                {
                    // Requirement IDs with no definition in the quest info are skipped without a
                    // line.
                    if (!info.TryGetRequirenment(requirementID, out QuestRequirement requirement))
                        continue;

                    string requirementText = languageData.GetText(requirement.TextID);

                    int value = 0;//需求物品数量
                    // A missing map or missing key leaves value at 0, since TryGetValue writes the
                    // default on a miss.
                    if (data.RequirementValueMap != null)
                        data.RequirementValueMap.TryGetValue(requirementID, out value);
                    var TrackingText = m_Container[RequirementItemList.InstantiateItem()].TextMeshProUGUI;
                    // Example: 3 of MaxValue 5 gives "·name：3/5"; at 5 or more the same text is
                    // wrapped in strike-through and grey tags.
                    if (value < requirement.MaxValue)
                        TrackingText.text = LocalizationManager.Instance.Format("·{0}：{1}/{2}", requirementText, value.ToString(), requirement.MaxValue.ToString());
                    else
                        TrackingText.text = LocalizationManager.Instance.Format("<s><color=#808080>·{0}：{1}/{2}", requirementText, value.ToString(), requirement.MaxValue.ToString());

                }
            }

            // The button appears only when the stage defines an interaction trigger, the same
            // trigger OnInteractionBtnClick executes.
            if (stageInfo.TryGetInteractionTrigger(out Trigger trigger))
            {
                ShowInteractionBtn(true);
            }
            else
            {
                ShowInteractionBtn(false);
            }
        }
        else
        {
            m_Container["Desc"].TextMeshProUGUI.text = string.Empty;
            ShowInteractionBtn(false);
        }
    }

    private void UpdateRandomQuestUI()
    {
        var data = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestData(IntID);
        if (data == null)
            return;
        var info = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestInfo(data.InfoID);
        if (info == null)
            return;

        m_Container["Name"].TextMeshProUGUI.text = TextFormater.FormatRandomQuestText(info.GetTraceTitle(),data);
        m_Container["QuestType"].Active = false;
        RequirementItemList.Clear();
        // Random quests never show the interaction button.
        ShowInteractionBtn(false);

        if (!data.Hold)
        {//如果任务没有开始，则不要显示剩余时间
            // Like the quest branch, EndTime must be strictly later than TotalQuarters.
            if (data.EndTime > SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters)
            {
                ShowTimeTooltip(true);
            }
            else
            {
                ShowTimeTooltip(false);
            }
        }
        else
        {
            ShowTimeTooltip(false);
        }

        if (isExpanded)
        {
            // Expanded random quests take their description from RandomQuestModel.GetTraceDesc for
            // this data.
            string desc = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetTraceDesc(data);
            m_Container["Desc"].TextMeshProUGUI.text = desc;
        }
        else
        {
            m_Container["Desc"].TextMeshProUGUI.text = string.Empty;
        }
    }

    private void ShowTrackingItemList()
    {
        // Each helper returns how many rows it filled; TrimItem then removes rows left over from a
        // larger earlier refresh, and a collapsed entry trims to zero.
        int itemCount = 0;
        if (isExpanded)
        {
            switch (Type)
            {
                case TrackingType.Festival:
                    itemCount = ShowFestivalTrackingItems();
                    break;
                case TrackingType.Quest:
                    itemCount = ShowQuestTrackingItems();
                    break;
                case TrackingType.Bounty:
                    itemCount = ShowBountyTrackingItems();
                    break;
                case TrackingType.RandomQuest:
                    itemCount = ShowRandomQuestTrackingItems();
                    break;
                default:
                    break;
            }
        }
        TrackingItemList.TrimItem(itemCount);
    }

    /// <summary>
    /// Returns the existing row at index or instantiates a new one; callers ask for indexes 0, 1,
    /// 2… in order, so a list of 2 rows grows by one when index 2 is requested.
    /// </summary>
    private TransformContainer GetTrackingItem(int index)
    {
        if (index < TrackingItemList.Count)
            return m_Container[TrackingItemList.GetItem(index)];
        else
            return m_Container[TrackingItemList.InstantiateItem()];
    }

    /// <summary>
    /// Festivals produce at most one location target at their map and region.
    /// </summary>
    private int ShowFestivalTrackingItems()
    {
        if (!SingletonMonoBehaviour<FestivalModel>.Instance.TryGetFestivalInfo(IntID, out FestivalInfo festivalInfo))
            return 0;

        var trackingItem = GetTrackingItem(0);
        UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
        trackingTarget.SetData(TrackingTargetType.Location, festivalInfo.MapID, festivalInfo.RegionID);

        return 1;
    }

    /// <summary>
    /// Bounties produce at most one entity target; the second ID is null.
    /// </summary>
    private int ShowBountyTrackingItems()
    {
        BountyData data = SingletonMonoBehaviour<BountyModel>.Instance.GetBountyData(IntID);
        if (data == null)
            return 0;

        var trackingItem = GetTrackingItem(0);
        UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
        trackingTarget.SetData(TrackingTargetType.Entity, data.TargetEntityID, null);

        return 1;
    }

    /// <summary>
    /// Returns rows filled; TraceStage -1 lists every eligible entity and region, any other value
    /// only those named by that stage.
    /// </summary>
    private int ShowRandomQuestTrackingItems()
    {
        var questData = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestData(IntID);
        if (questData == null)
            return 0;
        var questInfo = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestInfo(questData.InfoID);
        if (questInfo == null)
            return 0;

        int itemCount = 0;
        if (questData.TraceStage == -1)
        {
            // trace all
            for (int i = 0; i < questData.EntityIDList.Count; ++i)
            {
                // Entity IDs are paired with EntityInfoList by index; IDs beyond the info list are
                // skipped.
                if (i >= questInfo.EntityInfoList.Count)
                    continue;
                var entityInfo = questInfo.EntityInfoList[i];
                if (!entityInfo.AskPos)
                    continue; // don't add to trace list
                MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(questData.EntityIDList[i]);
                // Only entities in the Normal or Comatose state whose region resolves are listed.
                if (entityData == null || (entityData.State != EntityState.Normal && entityData.State != EntityState.Comatose))
                    continue;
                RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
                if (regionInfo == null)
                    continue;

                // itemCount advances only when a row is filled, so skipped entries leave no gaps
                // in the list.
                var trackingItem = GetTrackingItem(itemCount++);
                UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                trackingTarget.SetData(TrackingTargetType.Entity, entityData.ID, null);
            }
            for (int i = 0; i < questData.MapRegionList.Count; ++i)
            {
                // Regions are paired with the info's MapRegionList by index, like entities above.
                if (i >= questInfo.MapRegionList.Count)
                    continue;
                RandomQuestMapRegion mapRegionInfo = questInfo.MapRegionList[i];
                if (!mapRegionInfo.TracePos)
                    continue; // don't add to trace list
                MapRegion regionData = questData.MapRegionList[i];
                // Hidden regions, and regions whose map or region info does not resolve, are
                // skipped.
                if (regionData.Hide)
                    continue;
                //判断地图是否打开
                MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(regionData.MapID); 
                RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(regionData.MapID, regionData.RegionID);
                if (mapInfo == null || regionInfo == null)
                    continue;

                var trackingItem = GetTrackingItem(itemCount++);
                UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                trackingTarget.SetData(TrackingTargetType.Location, regionData.MapID, regionData.RegionID);
            }
        }
        else
        {
            // trace stage
            RandomQuestStage stageInfo = questInfo.GetStage(questData.TraceStage);
            if (stageInfo != null)
            {
                // Entity tracing takes precedence: when the stage has trace entities, its
                // TracePosList is ignored.
                if (stageInfo.HasTraceEntity && stageInfo.TraceEntityList != null)
                {
                    // stage TraceEntity not null
                    foreach (int traceIndex in stageInfo.TraceEntityList)
                    {
                        // Stage indexes point into the quest data's EntityIDList; negative or
                        // too-large indexes are skipped.
                        if (traceIndex < 0 || traceIndex >= questData.EntityIDList.Count)
                            continue;

                        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(questData.EntityIDList[traceIndex]);
                        if (entityData == null || (entityData.State != EntityState.Normal && entityData.State != EntityState.Comatose))
                            continue;
                        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
                        if (regionInfo == null)
                            continue;

                        var trackingItem = GetTrackingItem(itemCount++);
                        UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                        trackingTarget.SetData(TrackingTargetType.Entity, entityData.ID, null);
                    }
                }
                else if (stageInfo.HasTracePos && stageInfo.TracePosList != null)
                {
                    // stage TracePos not null
                    foreach (int traceIndex in stageInfo.TracePosList)
                    {
                        // Indexes here point into the quest data's MapRegionList and are
                        // range-checked the same way.
                        if (traceIndex < 0 || traceIndex >= questData.MapRegionList.Count)
                            continue;

                        MapRegion regionData = questData.MapRegionList[traceIndex];
                        if (regionData.Hide)
                            continue;
                        //判断地图是否打开
                        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(regionData.MapID);
                        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(regionData.MapID, regionData.RegionID);

                        if (mapInfo == null || regionInfo == null)
                            continue;

                        var trackingItem = GetTrackingItem(itemCount++);
                        UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                        trackingTarget.SetData(TrackingTargetType.Location, regionData.MapID, regionData.RegionID);
                    }
                }
            }
        }
        

        return itemCount;
    }

    private int ShowQuestTrackingItems()
    {
        // Rows come in order: stage location, extra positions, stage entity, extra entities, each
        // only if its region resolves; e.g. stage region plus two extra positions and a defeated
        // entity gives 3.
        QuestData data = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(StringID);
        if (data == null)
            return 0;
        QuestInfo info = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(data.ID);
        if (info == null)
            return 0;
        if (!info.TryGetStage(data.Stage, out QuestStage stageInfo))
            return 0;

        int itemCount = 0;

        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(stageInfo.LocationID, stageInfo.RegionID);
        if (regionInfo != null)
        {
            var trackingItem = GetTrackingItem(itemCount++);
            UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
            trackingTarget.SetData(TrackingTargetType.Location, stageInfo.LocationID, stageInfo.RegionID);
        }

        if (data.ExtraTracePosList != null)
        {
            foreach (var regionData in data.ExtraTracePosList)
            {
                regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(regionData.MapID, regionData.RegionID);
                if (regionInfo != null)
                {
                    var trackingItem = GetTrackingItem(itemCount++);
                    UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                    trackingTarget.SetData(TrackingTargetType.Location, regionData.MapID, regionData.RegionID);
                }
            }
        }

        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(stageInfo.EntityID);
        // The stage entity is added only in the Normal or Comatose state and only when its current
        // region resolves.
        if (entityData != null && (entityData.State == EntityState.Normal || entityData.State == EntityState.Comatose))
        {
            regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
            if (regionInfo != null)
            {
                var trackingItem = GetTrackingItem(itemCount++);
                UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                trackingTarget.SetData(TrackingTargetType.Entity, stageInfo.EntityID, null);
            }
        }

        if (data.ExtraTraceEntityIDList != null)
        {
            foreach (string entityID in data.ExtraTraceEntityIDList)
            {
                entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                // Extra entities follow the same state and region checks as the stage entity.
                if (entityData != null && (entityData.State == EntityState.Normal || entityData.State == EntityState.Comatose))
                {
                    regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
                    if (regionInfo != null)
                    {
                        var trackingItem = GetTrackingItem(itemCount++);
                        UITrackingTarget trackingTarget = trackingItem.UITrackingTarget;
                        trackingTarget.SetData(TrackingTargetType.Entity, entityID, null);
                    }
                }
            }
        }
        
        return itemCount;
    }
}

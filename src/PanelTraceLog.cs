/*
 * Keeps an on-screen list of tracked festivals, main quests, bounties and random quests in step
 * with their game models. ShowLogList rebuilds the whole list in a fixed block order: festivals by
 * ID, then accepted quests, then bounties by ID, then random quests by ID. While the panel is
 * shown, event handlers add, refresh or remove single entries, and each Add path computes an
 * insertion index that keeps this block order. UITraceItemMap is the shared state that links each
 * list item's transform instance ID to its entry component. Init must run before Show, because the
 * map is created there, and Show and Hide subscribe and unsubscribe the same six events in
 * matching pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelTraceLog : PanelBase
{
    /// <summary>
    /// The list widget that owns the entry transforms; its item order is the display order that the
    /// Add handlers' index scans read.
    /// </summary>
    private ItemList mLogList;
    /// <summary>
    /// Maps the instance ID of each entry's transform to its UITrackingEntry, so handlers can find
    /// entries by type and ID and scans can classify list items by position.
    /// </summary>
    private Dictionary<int, UITrackingEntry> UITraceItemMap;

    public override void Init(params object[] args)
    {
        // The map is created only here, so any Show, Hide or event call before Init would find it
        // null.
        UITraceItemMap = new Dictionary<int, UITrackingEntry>();
        mLogList = mContainer["LogList"].ItemList;
        mLogList.Init();
        mContainer["FoldBtn"].SetButtonOnClick(OnFoldBtn);
        mContainer["ExpandBtn"].SetButtonOnClick(OnExpandBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // The list is rebuilt before subscribing, so no event handler runs against a half-built
        // list.
        ShowLogList();
        EventDispatcher.AddListener<UpdateType, BountyData>("TraceLog.UpdateBountyTrace", UpdateBountyTrace);
        EventDispatcher.AddListener<UpdateType, int>("TraceLog.UpdateFestivalTrace", UpdateFestivalTrace);
        EventDispatcher.AddListener<UpdateType, QuestData>("TraceLog.UpdateQuestTrace", UpdateQuestTrace);
        EventDispatcher.AddListener<UpdateType, RandomQuestData>("TraceLog.UpdateRandomQuest", UpdateRandomQuestTrace);
        EventDispatcher.AddListener<QuestData>("TraceLog.UpdateTracking", UpdateQuestTracking);
        EventDispatcher.AddListener<QuestData>("TraceLog.UpdateCountdown", UpdateQuestCountdown);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Only the map is cleared here; the list items themselves are cleared by the next
        // ShowLogList when the panel is shown again.
        UITraceItemMap.Clear();
        EventDispatcher.RemoveListener<UpdateType, BountyData>("TraceLog.UpdateBountyTrace", UpdateBountyTrace);
        EventDispatcher.RemoveListener<UpdateType, int>("TraceLog.UpdateFestivalTrace", UpdateFestivalTrace);
        EventDispatcher.RemoveListener<UpdateType, QuestData>("TraceLog.UpdateQuestTrace", UpdateQuestTrace);
        EventDispatcher.RemoveListener<UpdateType, RandomQuestData>("TraceLog.UpdateRandomQuest", UpdateRandomQuestTrace);
        EventDispatcher.RemoveListener<QuestData>("TraceLog.UpdateTracking", UpdateQuestTracking);
        EventDispatcher.RemoveListener<QuestData>("TraceLog.UpdateCountdown", UpdateQuestCountdown);
    }

    /// <summary>
    /// Creates a list item at the given position and returns its entry component; ShowLogList
    /// passes the default of -1, while the Add handlers pass a computed index.
    /// </summary>
    private UITrackingEntry CreateTrackingEntry(int index = -1)
    {
        var trackingEntryTransform = mLogList.InstantiateItem(index);
        var instanceID = trackingEntryTransform.GetInstanceID();

        // If the new transform's instance ID is already mapped, the cached component is reused
        // instead of calling GetComponent again.
        if (!UITraceItemMap.TryGetValue(instanceID, out UITrackingEntry trackingEntry))
        {
            trackingEntry = trackingEntryTransform.GetComponent<UITrackingEntry>();
            UITraceItemMap[instanceID] = trackingEntry;
        }

        // Every new or reused entry starts expanded, whatever a previous Fold click set.
        trackingEntry.isExpanded = true;
        return trackingEntry;
    }

    private void OnFoldBtn()
    {
        // Only mapped entries are changed; RefreshLogList then re-applies data to each one and
        // drops those whose source data is gone.
        foreach (var item in UITraceItemMap)
        {
            item.Value.isExpanded = false;
        }

        RefreshLogList();
    }

    private void OnExpandBtn()
    {
        foreach (var item in UITraceItemMap)
        {
            item.Value.isExpanded = true;
        }

        RefreshLogList();
    }

    /// <summary>
    /// Festival entries form the first block of the list, ordered by ascending festival ID.
    /// </summary>
    private void UpdateFestivalTrace(UpdateType updateType, int festivalID)
    {
        switch (updateType)
        {
            case UpdateType.Add:
                // The scan counts leading festival entries with a smaller ID and stops at the
                // first entry that is not a festival or whose ID is equal or larger. Example: for
                // [Festival 3, Festival 7, Quest], adding festival 5 counts Festival 3, stops at
                // Festival 7, and inserts at index 1.
                var index = 0;

                for (int i = 0; i < mLogList.Count; i++)
                {
                    var instanceID = mLogList.GetItem(i).GetInstanceID();
                    // List items whose instance ID is not in the map neither advance the index nor
                    // stop the scan.
                    if (UITraceItemMap.TryGetValue(instanceID, out UITrackingEntry trackingEntry))
                    {
                        if (trackingEntry.Type == TrackingType.Festival && festivalID > trackingEntry.IntID)
                        {
                            index++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                var newFestivalEntry = CreateTrackingEntry(index);
                newFestivalEntry.SetData(TrackingType.Festival, festivalID);
                break;
            case UpdateType.Refresh:
                // The dictionary is changed inside the foreach, but the break right after leaves
                // the loop before the enumerator is used again.
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.Festival && item.Value.IntID == festivalID)
                    {
                        // The entry is kept only while the model still returns info for this
                        // festival; otherwise it is removed from both the list and the map.
                        var festivalInfo = SingletonMonoBehaviour<FestivalModel>.Instance.TryGetFestivalInfo(festivalID, out _);
                        if (!festivalInfo)
                        {
                            mLogList.RemoveItem(item.Value.transform);
                            UITraceItemMap.Remove(item.Key);
                        }
                        else
                        {
                            item.Value.SetData(TrackingType.Festival, festivalID);
                        }
                        break;
                    }
                }
                break;
            case UpdateType.Remove:
                // Only the first matching festival entry is removed.
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.Festival && item.Value.IntID == festivalID)
                    {
                        mLogList.RemoveItem(item.Value.transform);
                        UITraceItemMap.Remove(item.Key);
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Bounties sit after festivals and quests, ordered by ascending bounty ID, and are shown only
    /// if their target entity exists and IsTrace is set.
    /// </summary>
    private void UpdateBountyTrace(UpdateType updateType, BountyData bountyData)
    {
        switch (updateType)
        {
            case UpdateType.Add:
                // The null-conditional passes a null ID when bountyData is null, and the IsTrace
                // check is reached only after a non-null entity is returned.
                var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(bountyData?.TargetEntityID);
                if (null != targetEntity && bountyData.IsTrace)
                {
                    // Festival and quest entries are always counted, and bounties with a smaller
                    // ID are counted too; the scan stops at a random quest or a bounty with an
                    // equal or larger ID. Example: for [Festival 3, Quest, Bounty 5], adding
                    // bounty 9 counts all three and inserts at index 3, the end.
                    var index = 0;

                    for (int i = 0; i < mLogList.Count; i++)
                    {
                        var instanceID = mLogList.GetItem(i).GetInstanceID();
                        if (UITraceItemMap.TryGetValue(instanceID, out UITrackingEntry trackingEntry))
                        {
                            if (trackingEntry.Type == TrackingType.Festival || trackingEntry.Type == TrackingType.Quest)
                            {
                                index++;
                            }
                            else if (trackingEntry.Type == TrackingType.Bounty && bountyData.ID > trackingEntry.IntID)
                            {
                                index++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    var bountyEntry = CreateTrackingEntry(index);
                    bountyEntry.SetData(TrackingType.Bounty, bountyData.ID);
                }
                break;
            case UpdateType.Refresh:
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.Bounty && item.Value.IntID == bountyData.ID)
                    {
                        // Refresh applies the same visibility rule as Add, so a bounty whose
                        // target entity is gone or whose IsTrace was cleared loses its entry.
                        var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(bountyData?.TargetEntityID);
                        if (null == entity || !bountyData.IsTrace)
                        {
                            mLogList.RemoveItem(item.Value.transform);
                            UITraceItemMap.Remove(item.Key);
                        }
                        else
                        {
                            item.Value.SetData(TrackingType.Bounty, bountyData.ID);
                        }
                        break;
                    }
                }
                break;
            case UpdateType.Remove:
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.Bounty && item.Value.IntID == bountyData.ID)
                    {
                        mLogList.RemoveItem(item.Value.transform);
                        UITraceItemMap.Remove(item.Key);
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Random quests form the last block, ordered by ascending ID. Add does not check Tracing, but
    /// Refresh removes the entry once Tracing is false.
    /// </summary>
    private void UpdateRandomQuestTrace(UpdateType updateType, RandomQuestData questData)
    {
        switch (updateType)
        {
            case UpdateType.Add:
                // Every non-random entry is counted, so the new entry lands after all other
                // blocks, at the position of the first random quest whose ID is not smaller.
                var index = 0;

                for (int i = 0; i < mLogList.Count; i++)
                {
                    var instanceID = mLogList.GetItem(i).GetInstanceID();
                    if (UITraceItemMap.TryGetValue(instanceID, out UITrackingEntry trackingEntry))
                    {
                        if (trackingEntry.Type != TrackingType.RandomQuest)
                        {
                            index++;
                        }
                        else if (questData.ID > trackingEntry.IntID)
                        {
                            index++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                var newQuestEntry = CreateTrackingEntry(index);
                newQuestEntry.SetData(TrackingType.RandomQuest, questData.ID);
                break;
            case UpdateType.Refresh:
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.RandomQuest && item.Value.IntID == questData.ID)
                    {
                        if (!questData.Tracing)
                        {
                            mLogList.RemoveItem(item.Value.transform);
                            UITraceItemMap.Remove(item.Key);
                        }
                        else
                        {
                            item.Value.SetData(TrackingType.RandomQuest, questData.ID);
                        }
                        break;
                    }
                }
                break;
            case UpdateType.Remove:
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.RandomQuest && item.Value.IntID == questData.ID)
                    {
                        mLogList.RemoveItem(item.Value.transform);
                        UITraceItemMap.Remove(item.Key);
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Main quest entries are matched by StringID, while the other types are matched by IntID.
    /// </summary>
    private void UpdateQuestTrace(UpdateType updateType, QuestData questData)
    {
        switch (updateType)
        {
            case UpdateType.Add:
                // Quests hidden on the panel or without quest info are skipped, matching the
                // filter ShowLogList uses.
                if (questData.HideOnPanel)
                {
                    return;
                }

                var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(questData.ID);
                if (null == questInfo)
                {
                    return;
                }

                // Only the leading festival entries are counted, so a new quest is inserted at the
                // top of the quest block. This matches ShowLogList, which adds accepted quests
                // from the last to the first.
                var index = 0;

                for (int i = 0; i < mLogList.Count; i++)
                {
                    var instanceID = mLogList.GetItem(i).GetInstanceID();
                    if (UITraceItemMap.TryGetValue(instanceID, out UITrackingEntry trackingEntry))
                    {
                        if (trackingEntry.Type == TrackingType.Festival)
                        {
                            index++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                var newQuestEntry = CreateTrackingEntry(index);
                newQuestEntry.SetData(TrackingType.Quest, questData.ID);
                break;
            case UpdateType.Refresh:
                foreach (var item in UITraceItemMap)
                {
                    // Refresh only re-applies data and never removes a quest entry; removal comes
                    // from Remove or from UpdateQuestTracking.
                    if (item.Value.Type == TrackingType.Quest && item.Value.StringID == questData.ID)
                    {
                        item.Value.SetData(TrackingType.Quest, questData.ID);
                        break;
                    }
                }
                break;
            case UpdateType.Remove:
                foreach (var item in UITraceItemMap)
                {
                    if (item.Value.Type == TrackingType.Quest && item.Value.StringID == questData.ID)
                    {
                        mLogList.RemoveItem(item.Value.transform);
                        UITraceItemMap.Remove(item.Key);
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Responds to a quest's HideOnPanel flag changing: a hidden quest loses its entry, and a
    /// visible quest that is not yet listed is added.
    /// </summary>
    private void UpdateQuestTracking(QuestData questData)
    {
        if (questData.HideOnPanel)
        {
            foreach (var item in UITraceItemMap)
            {
                if (item.Value.Type == TrackingType.Quest && item.Value.StringID == questData.ID)
                {
                    mLogList.RemoveItem(item.Value.transform);
                    UITraceItemMap.Remove(item.Key);
                    break;
                }
            }
        }
        else
        {
            var hasQuest = false;
            // This check prevents a duplicate entry, because UpdateQuestTrace's Add path does not
            // look for an existing one.
            foreach (var item in UITraceItemMap)
            {
                if (item.Value.Type == TrackingType.Quest && item.Value.StringID == questData.ID)
                {
                    hasQuest = true;
                    break;
                }
            }

            if (!hasQuest)
            {
                var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(questData.ID);
                if (null == questInfo)
                {
                    return;
                }

                // Add checks HideOnPanel and quest info again before inserting at the head of the
                // quest block.
                UpdateQuestTrace(UpdateType.Add, questData);
            }
        }
    }

    /// <summary>
    /// Updates only the first quest entry whose StringID matches.
    /// </summary>
    private void UpdateQuestCountdown(QuestData questData)
    {
        foreach (var item in UITraceItemMap)
        {
            if (item.Value.Type == TrackingType.Quest && item.Value.StringID == questData.ID)
            {
                // Passes true while the quest's end time is still ahead of the current quarter
                // count. Example: EndTime 40 with TotalQuarters 36 gives 4 > 0, which is true; at
                // 40 or later it is false.
                item.Value.ShowTimeTooltip(questData.EndTime - SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters > 0);
                break;
            }
        }
    }

    private void ShowLogList()
    {
        // Clearing the list first keeps a rebuild from stacking on the items of a previous Show.
        mLogList.Clear();

        //节日
        using (ListPool<FestivalInfo>.Block(out var festivalInfoList))
        {
            // Disabled festivals and festivals without info from the model are left out of the
            // list.
            foreach (var item in SingletonMonoBehaviour<FestivalModel>.Instance.mUserData.FestivalDataMap)
            {
                if (!item.Value.Disabled && SingletonMonoBehaviour<FestivalModel>.Instance.TryGetFestivalInfo(item.Key, out var festivalInfo))
                    festivalInfoList.Add(festivalInfo);
            }
            // Sorting by ID gives the same ascending order that UpdateFestivalTrace's Add path
            // keeps.
            festivalInfoList.Sort((item1, item2) => { return item1.ID.CompareTo(item2.ID); });
            foreach (var item in festivalInfoList)
            {
                var newFestivalLog = CreateTrackingEntry();
                newFestivalLog.SetData(TrackingType.Festival, item.ID);
            }
        }

        //主线任务
        var acceptedQuestList = SingletonMonoBehaviour<QuestModel>.Instance.mUserData.AcceptedQuestList;
        // The reverse walk puts the last accepted quest at the top of the quest block, the same
        // position a quest added later by event takes.
        for (int i = acceptedQuestList.Count - 1; i >= 0; i--)
        {
            var questId = acceptedQuestList[i];
            var questData = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(questId);
            // A quest is skipped if it has no data, is hidden on the panel, or has no quest info.
            if (questData == null || questData.HideOnPanel)
                continue;

            var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(questId);
            if (null == questInfo)
                continue;

            var newQuestLog = CreateTrackingEntry();
            newQuestLog.SetData(TrackingType.Quest, questId);
        }

        //赏金
        using (ListPool<BountyData>.Block(out var bountyIdList))
        {
            // Bounties are filtered by the same rule the event handler uses: the target entity
            // exists and IsTrace is set.
            foreach (var item in SingletonMonoBehaviour<BountyModel>.Instance.mUserData.BountyDataMap)
            {
                var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(item.Value.TargetEntityID);
                if (null != targetEntity && item.Value.IsTrace)
                {
                    bountyIdList.Add(item.Value);
                }
            }
            // Ascending ID order matches the bounty insertion scan in UpdateBountyTrace.
            bountyIdList.Sort((item1, item2) => { return item1.ID.CompareTo(item2.ID); });
            foreach (var item in bountyIdList)
            {
                var newQuestLog = CreateTrackingEntry();
                newQuestLog.SetData(TrackingType.Bounty, item.ID);
            }
        }

        //随机任务
        using (ListPool<RandomQuestData>.Block(out var randomQuestDataList))
        {
            // Only random quests with Tracing set are listed, then sorted by ascending ID to match
            // UpdateRandomQuestTrace.
            foreach (var item in SingletonMonoBehaviour<RandomQuestModel>.Instance.mUserData.QuestDataMap)
            {
                var randomQuestData = item.Value;
                if (randomQuestData.Tracing)
                {
                    randomQuestDataList.Add(randomQuestData);
                }
            }
            randomQuestDataList.Sort((item1, item2) => { return item1.ID.CompareTo(item2.ID); });
            foreach (var item in randomQuestDataList)
            {
                var newQuestLog = CreateTrackingEntry();
                newQuestLog.SetData(TrackingType.RandomQuest, item.ID);
            }
        }
    }

    /// <summary>
    /// Re-applies data to every mapped entry in place without reordering, and removes entries whose
    /// backing data no longer exists.
    /// </summary>
    private void RefreshLogList()
    {
        // Keys to drop are collected first and removed after the loop, so the dictionary is not
        // changed while it is being enumerated.
        using (ListPool<int>.Block(out var removeItems))
        {
            foreach (var item in UITraceItemMap)
            {
                var trackingEntry = item.Value;
                var container = mContainer[trackingEntry.transform];

                switch (trackingEntry.Type)
                {
                    case TrackingType.Quest:
                        // Quest entries are looked up by StringID, and any other type by IntID.
                        var questData = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(trackingEntry.StringID);
                        if (null == questData)
                        {
                            removeItems.Add(item.Key);
                        }
                        else
                        {
                            item.Value.SetData(TrackingType.Quest, trackingEntry.StringID);
                        }
                        break;
                    case TrackingType.RandomQuest:
                        var randomQuestData = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestData(trackingEntry.IntID);
                        if (null == randomQuestData)
                        {
                            removeItems.Add(item.Key);
                        }
                        else
                        {
                            item.Value.SetData(TrackingType.RandomQuest, randomQuestData.ID);
                        }
                        break;
                    case TrackingType.Bounty:
                        var bountyData = SingletonMonoBehaviour<BountyModel>.Instance.GetBountyData(trackingEntry.IntID);
                        // A bounty entry survives only if its data, its target entity and IsTrace
                        // all hold, the same rule used in Add and Refresh.
                        var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(bountyData?.TargetEntityID);
                        if (null != targetEntity && bountyData.IsTrace)
                        {
                            item.Value.SetData(TrackingType.Bounty, bountyData.ID);
                        }
                        else
                        {
                            removeItems.Add(item.Key);
                        }
                        break;
                    case TrackingType.Festival:
                        // A festival that the model no longer returns info for is dropped;
                        // ShowLogList's Disabled filter is not applied here.
                        if (!SingletonMonoBehaviour<FestivalModel>.Instance.TryGetFestivalInfo(trackingEntry.IntID, out var festivalInfo))
                        {
                            removeItems.Add(item.Key);
                        }
                        else
                        {
                            trackingEntry.SetData(TrackingType.Festival, festivalInfo.ID);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Each key is removed from the map before its transform is removed from the list
            // widget.
            foreach (var item in removeItems)
            {
                var trackingEntry = UITraceItemMap[item];
                UITraceItemMap.Remove(item);
                mLogList.RemoveItem(trackingEntry.transform);
            }
        }
    }

    /// <summary>
    /// Tells the trace event handlers whether to insert a new entry, update or drop an existing
    /// one, or remove it outright.
    /// </summary>
    public enum UpdateType
    {
        Add,
        Refresh,
        Remove,
    }
}

/*
 * Describes one random-quest template: stages, entities, map regions, random items, triggers and
 * alliances, plus localized text in a LanguageData tree whose child nodes are keyed by stage
 * index. Parts refer to each other by list position (ConditionTriggerIdx, stage EntityIdx, item
 * PlaceEntityIdx and others), so ValidateTriggerList, RemoveEntityInfo and SwapEntityInfo rewrite
 * every such index before changing a list. The two entity editors then broadcast dropdown-update
 * events. ValidData replaces null item, alliance and entity lists with empty ones.
 */
using System.Collections.Generic;

public class RandomQuestInfo
{
    public string ID;
    public ulong ModID;
    public string Catalog;
    public bool Enable;
    public RandomQuestAttribute Attributes;
    public string Name;
    public int Weight;
    public int DurationMin;
    public int DurationMax;
    public string DungeonMap;
    public List<RandomQuestStage> QuestStages;
    public List<RandomQuestEntityInfo> EntityInfoList;
    public List<RandomQuestMapRegion> MapRegionList;
    public List<RandomQuestItemInfo> RandomItemList;
    public List<RandomQuestTriggerInfo> TriggerList;

    public int ConditionTriggerIdx;
    public int GenerateTriggerIdx;
    public List<RandomQuestAllianceInfo> AllianceList;
    
    public int GroupId;
    
    private LanguageData mLanguageData;

    /// <summary>
    /// QuestStages, MapRegionList and TriggerList are not touched here, so code that walks them
    /// still needs them set.
    /// </summary>
    public void ValidData()
    {
        if (RandomItemList == null)
        {
            RandomItemList = new List<RandomQuestItemInfo>();
        }

        if (AllianceList == null)
        {
            AllianceList = new List<RandomQuestAllianceInfo>();
        }

        if (EntityInfoList == null)
        {
            EntityInfoList = new List<RandomQuestEntityInfo>();
        }
    }

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }

    /// <summary>
    /// Returns null when no node exists for the stage; SetLanguageData must have been called first.
    /// </summary>
    public LanguageData GetStageLanguageData(int questStage)
    {
        LanguageData stageData;
        // The child key is the index in decimal text, so stage 2 is looked up as "2".
        mLanguageData.ChildMap.TryGetValue(questStage.ToString(), out stageData);

        return stageData;
    }

    public string GetAskDesc()
    {
        return mLanguageData.GetText("AskDesc");
    }

    public string GetGenDesc()
    {
        return mLanguageData.GetText("GenDesc");
    }

    public string GetTraceTitle()
    {
        return mLanguageData.GetText("TraceTitle");
    }

    public string GetTraceDesc()
    {
        return mLanguageData.GetText("TraceDesc");
    }

    /// <summary>
    /// Returns null when the stage has no language node, otherwise whatever GetText yields for the
    /// key.
    /// </summary>
    public string GetStageMsgText(int stageIdx, string key)
    {
        LanguageData stageData;
        if(mLanguageData.ChildMap.TryGetValue(stageIdx.ToString(), out stageData))
        {
            return stageData.GetText(key);
        }

        return null;
    }

    public string GetStageTraceLog(int stageIdx)
    {
        LanguageData stageData;
        if(mLanguageData.ChildMap.TryGetValue(stageIdx.ToString(), out stageData))
        {
            return stageData.GetText("TraceLog");
        }

        return null;
    }

    /// <summary>
    /// Does nothing when the stage has no node; otherwise drops the key from that node's Map.
    /// </summary>
    public void RemoveStageMsgText(int stageIdx, string key)
    {
        LanguageData stageData;
        if (mLanguageData.ChildMap.TryGetValue(stageIdx.ToString(), out stageData))
        {
            stageData.Map.Remove(key);
        }
    }

    /// <summary>
    /// True only if every bit of attribute is set: with Attributes 0b011, asking 0b001 gives true
    /// and asking 0b101 gives false.
    /// </summary>
    public bool CheckAttributes(RandomQuestAttribute attribute)
    {
        return (Attributes & attribute) == attribute;
    }

    public RandomQuestStage GetStage(int stageIdx)
    {
        // Returns null when QuestStages is null or stageIdx is at or past the end.
        if (QuestStages != null && QuestStages.Count > stageIdx)
            return QuestStages[stageIdx];

        return null;
    }

    public bool TryGetStage(int id, out RandomQuestStage stage)
    {
        if (QuestStages != null && QuestStages.Count > id && id >= 0)
        {
            stage = QuestStages[id];
            return true;
        }
        stage = null;
        return false;
    }


    public bool TryGetEntityInfo(int idx, out RandomQuestEntityInfo entityInfo)
    {
        if (EntityInfoList == null)
        {
            entityInfo = null;
            return false;
        }

        if (idx >= 0 && idx < EntityInfoList.Count)
        {
            entityInfo = EntityInfoList[idx];
            return true;
        }

        entityInfo = null;
        return false;
    }

    /// <summary>
    /// PlaceEntityIdx and PlaceMapRegionIdx keep their default of 0; RandomItemList must be
    /// non-null, as ValidData ensures.
    /// </summary>
    public void AddRandomItemInfo()
    {
        RandomQuestItemInfo itemInfo = new RandomQuestItemInfo() 
        {
            WeightItemMap = new Dictionary<string, RandomQuestItemWeightItem>(),
            PlaceType = RandomQuestItemPlaceType.None,
        };
        RandomItemList.Add(itemInfo);
    }

    public bool TryGetRandomItemInfo(int index, out RandomQuestItemInfo itemInfo)
    {
        if (index >= 0 && RandomItemList.Count > index)
        {
            itemInfo = RandomItemList[index];
            return true;
        }
        itemInfo = null;
        return false;
    }

    /// <summary>
    /// Drops every trigger entry whose TriggerID TriggerModel cannot resolve, renumbering all
    /// indices that point into TriggerList.
    /// </summary>
    public void ValidateTriggerList()
    {
        // Walking backward means RemoveAt(i) only shifts entries already checked.
        for (int i = TriggerList.Count - 1; i >= 0; i--)
        {
            RandomQuestTriggerInfo triggerInfo = TriggerList[i];
            Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(triggerInfo.TriggerID);
            if (trigger == null)
            {
                // Indices above i move down by one and an index equal to i becomes -1; with
                // triggers 0..2 and 1 missing, GenerateTriggerIdx 2 becomes 1 and an
                // EventTriggerIdx of 1 becomes -1.
                if (ConditionTriggerIdx > i)
                {
                    ConditionTriggerIdx--;
                }
                else if (ConditionTriggerIdx == i)
                {
                    ConditionTriggerIdx = -1;
                }

                if (GenerateTriggerIdx > i)
                {
                    GenerateTriggerIdx--;
                }
                else if (GenerateTriggerIdx == i)
                {
                    GenerateTriggerIdx = -1;
                }

                for (int j = 0; j < QuestStages.Count; j++)
                {
                    RandomQuestStage stage = QuestStages[j];
                    if (stage.DynamicTriggerList != null)
                    {
                        // DynamicTriggerList entries are rewritten in place, so a removed trigger
                        // leaves a -1 entry rather than shrinking the list.
                        for (int k = 0; k < stage.DynamicTriggerList.Count; k++)
                        {
                            int index = stage.DynamicTriggerList[k];
                            if (index > i)
                            {
                                stage.DynamicTriggerList[k] = index - 1;
                            }
                            else if (index == i)
                            {
                                stage.DynamicTriggerList[k] = -1;
                            }
                        }
                    }

                    if (stage.EventTriggerIdx > i)
                    {
                        stage.EventTriggerIdx--;
                    }
                    else if (stage.EventTriggerIdx == i)
                    {
                        stage.EventTriggerIdx = -1;
                    }

                    if (stage.FinishTriggerIdx > i)
                    {
                        stage.FinishTriggerIdx--;
                    }
                    else if (stage.FinishTriggerIdx == i)
                    {
                        stage.FinishTriggerIdx = -1;
                    }
                }

                // Removal comes last because every comparison above uses positions from before the
                // removal.
                TriggerList.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// References above index shift down by one; references to the removed entity become 0 for
    /// items and map regions and -1 for stages. Removing entity 1 of three turns a stage EntityIdx
    /// of 2 into 1, 1 into -1, and leaves 0 alone.
    /// </summary>
    public void RemoveEntityInfo(int index)
    {
        // 检查物品
        foreach (RandomQuestItemInfo itemInfo in RandomItemList)
        {
            if (itemInfo.PlaceEntityIdx > index)
            {
                itemInfo.PlaceEntityIdx--;
            }
            else if (itemInfo.PlaceEntityIdx == index)
            {
                itemInfo.PlaceEntityIdx = 0;
            }
        }

        // 检查地块
        for (int i = 0; i < MapRegionList.Count; i++)
        {
            RandomQuestMapRegion mapRegion = MapRegionList[i];
            if (mapRegion.EntityIdx > index)
            {
                mapRegion.EntityIdx--;
            }
            else if (mapRegion.EntityIdx == index)
            {
                mapRegion.EntityIdx = 0;
            }
        }

        // 检查阶段
        for (int i = 0; i < QuestStages.Count; i++)
        {
            RandomQuestStage stage = QuestStages[i];
            if (stage.EntityIdx > index)
            {
                stage.EntityIdx--;
            }
            else if (stage.EntityIdx == index)
            {
                stage.EntityIdx = -1;
            }
        }

        // The list entry is removed only after all references have been renumbered against the old
        // positions.
        EntityInfoList.RemoveAt(index);

        // Lets listeners of the item place-entity and stage-entity dropdowns rebuild them from the
        // changed list.
        EventDispatcher.Broadcast(Events.EventType.RandomQuest_UpdateItemPlaceEntityDropdown);
        EventDispatcher.Broadcast(Events.EventType.RandomQuest_UpdateStageEntityDropdown);
    }

    /// <summary>
    /// Exchanges references to indexA and indexB in items, map regions and stages, then swaps the
    /// list entries, so each reference keeps pointing at the same entity. With A 0 and B 2, a stage
    /// EntityIdx of 0 becomes 2, 2 becomes 0, and 1 is unchanged.
    /// </summary>
    public void SwapEntityInfo(int indexA, int indexB)
    {
        if (indexA == indexB)
        {
            return;
        }

        // 检查物品
        foreach (RandomQuestItemInfo itemInfo in RandomItemList)
        {
            // The else-if keeps a reference just changed to indexB from being switched back to
            // indexA.
            if (itemInfo.PlaceEntityIdx == indexA)
            {
                itemInfo.PlaceEntityIdx = indexB;
            }
            else if (itemInfo.PlaceEntityIdx == indexB)
            {
                itemInfo.PlaceEntityIdx = indexA;
            }
        }

        // 检查地块
        for (int i = 0; i < MapRegionList.Count; i++)
        {
            RandomQuestMapRegion mapRegion = MapRegionList[i];
            if (mapRegion.EntityIdx == indexA)
            {
                mapRegion.EntityIdx = indexB;
            }
            else if (mapRegion.EntityIdx == indexB)
            {
                mapRegion.EntityIdx = indexA;
            }
        }

        // 检查阶段
        for (int i = 0; i < QuestStages.Count; i++)
        {
            RandomQuestStage stage = QuestStages[i];
            if (stage.EntityIdx == indexA)
            {
                stage.EntityIdx = indexB;
            }
            else if (stage.EntityIdx == indexB)
            {
                stage.EntityIdx = indexA;
            }
        }

        RandomQuestEntityInfo tmp = EntityInfoList[indexA];
        EntityInfoList[indexA] = EntityInfoList[indexB];
        EntityInfoList[indexB] = tmp;

        EventDispatcher.Broadcast(Events.EventType.RandomQuest_UpdateItemPlaceEntityDropdown);
        EventDispatcher.Broadcast(Events.EventType.RandomQuest_UpdateStageEntityDropdown);
    }
}

/*
 * Holds the runtime state of one generated random quest: its template InfoID, current, traced and
 * finished stages, trigger and entity IDs, spawned items and alliance teams. TryGetQuestItem
 * returns false with a null item for any index outside QuestItemDataList.
 */
using System.Collections.Generic;

public class RandomQuestData
{
    public int ID;
    public string InfoID;
    public int EndTime;
    public int Stage;
    public int TraceStage;
    public List<int> FinishedStage;
    public List<int> TriggerList;
    public List<string> EntityIDList;
    // 道具列表
    public List<RandomQuestItemData> QuestItemDataList;
    public List<MapRegion> MapRegionList;

    public string AllianceID;
    // 偶遇触发队伍
    public List<string> AllianceIDList;

    public bool Tracing;
    public bool Hold;

    public bool SrcMapID;
    public bool SrcRegionID;

    public bool WaitingToRemove;

    public bool TryGetQuestItem(int index, out RandomQuestItemData item)
    {
        if (index >= 0 && QuestItemDataList.Count > index)
        {
            item = QuestItemDataList[index];
            return true;
        }
        item = null;
        return false;
    }
}

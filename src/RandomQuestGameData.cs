/*
 * Global random-quest settings: check interval, quest cap, region description text IDs, spawn
 * maps, default character template and group data.
 */
using System.Collections.Generic;

public class RandomQuestGameData : BaseGameData
{
    public int QuestCheckInterval;
    public int MaxQuestAmount;
    public List<int> SingleMapRegionDescTextList;
    public List<int> CommonMapRegionDescTextList;
    public List<string> SpawnMapIDList;
    public string DefaultChrInfoID;
    public RandomQuestGroupGameData GroupGameData;
    // 无赌相关的特殊文本
    public List<List<CompoundData<string, string>>> WuduDailyTexts;
}

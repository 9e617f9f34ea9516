/*
 * Saved random-quest state: quests by ID with the next ID, trigger-to-quest and entity lookup
 * maps, group generation times and timers.
 */
using System.Collections.Generic;

public class RandomQuestUserData
{
    public Dictionary<int, RandomQuestData> QuestDataMap;
    public int NextQuestID;
    // Trigger，任务ID
    public Dictionary<int, int> TriggerQuestMap;
    public Dictionary<string, int> EntityQuestMap;
    public Dictionary<string, RandomQuestEntityData> EntityMap;
    public Dictionary<ulong, Dictionary<int, int>> GroupNextTimeMap;
    public int NextGenInterval;
    public int NextAIInviteTime;
}

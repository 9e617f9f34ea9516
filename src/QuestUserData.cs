/*
 * Player's quest save state: per-quest data by id and the list of accepted quest ids.
 */
using System.Collections.Generic;

public class QuestUserData
{
    public Dictionary<string, QuestData> QuestDataMap;
    public List<string> AcceptedQuestList;
} 

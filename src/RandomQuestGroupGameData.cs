/*
 * Holds quest groups keyed by ID; AddGroup stores a default group under NextId and then increments
 * it, so each call uses a fresh ID and Groups must already exist.
 */
using System.Collections.Generic;

public class RandomQuestGroupGameData
{
    public int NextId;
    public Dictionary<int, RandomQuestGroup> Groups;

    public void AddGroup()
    {
        RandomQuestGroup group = new RandomQuestGroup()
            {
                GroupId = NextId, 
                Name = "未命名",
                GenerateInterval = 0,
                MaxGenerateCount = 1
            };
        
        Groups[NextId] = group;
        NextId++;
    }
}

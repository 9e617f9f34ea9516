/*
 * Describes one alliance option of a quest template: relation and moral ranges plus weighted
 * alliance choices.
 */
using System.Collections.Generic;

public class RandomQuestAllianceInfo
{
    public string Name;
    public int RelationMin;
    public int RelationMax;
    public int MoralMin;
    public int MoralMax;
    public Dictionary<string, int> AllianceWeightMap;
}

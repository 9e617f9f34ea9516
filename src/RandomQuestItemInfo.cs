/*
 * Template for a random quest item: weighted candidates with amount ranges, plus its placement by
 * entity or map region index.
 */
using System.Collections.Generic;

public class RandomQuestItemWeightItem
{
    public int Weight;
    public int MinAmount;
    public int MaxAmount;
}

public class RandomQuestItemInfo
{
    public string Name;
    public Dictionary<string, RandomQuestItemWeightItem> WeightItemMap;
    public RandomQuestItemPlaceType PlaceType;
    public int PlaceEntityIdx;
    public int PlaceMapRegionIdx;
}

/*
 * Plain data holders for forest work: product entries with chance and amount, weighted object
 * entries, and per-character work state with progress and two int lists.
 */
using System.Collections.Generic;

public class ForestObjectProductInfo
{
    public string ItemInfoID;
    public int Probability;
    public int Amount;
}

public class ForestObjectWeightData
{
    public string ObjectID;
    public int Weight;
}

public class ForestWorkData
{
    public int ChrID;
    public int ScheduledWork;
    
    public int WorkStatus;
    public string AreaID;
    public string FrostObjectID;
    public float Progress;
    public List<int> FoodList;
    public List<int> Backpack;

}

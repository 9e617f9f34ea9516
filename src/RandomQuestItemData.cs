/*
 * Runtime record of a quest item with its amount and entity list.
 */
using System.Collections.Generic;

public class RandomQuestItemData
{
    public string ItemInfoID;
    public int ItemDataID;
    public List<string> EntityList;
    public int Amount;
}

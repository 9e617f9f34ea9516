/*
 * Tracks one forest area's unlock state and its remaining gatherable objects, grouped by type
 * index into maps from object ID to count. The counting methods sum one group or all groups, and
 * ConsumeObj lowers a single count.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestAreaData
{
  public string ID;
  public bool Unlock;

  // 刷新的野外采集物
  public List<Dictionary<string,int>> ObjMapList;

  // 获取区域内的资源数量
  public int GetObjAmount()
  { 
    int amount = 0;
    // A null list counts as an empty area, so the result is 0.
    if (ObjMapList != null)
    {
      for (int idx = 0; idx < ObjMapList.Count; idx++)
      {
        Dictionary<string, int> tempMap = ObjMapList[idx];
        foreach (KeyValuePair<string, int> item in tempMap)
        {
          amount += item.Value;
        }
      }
    }
    return amount;
  }

  // 获取区域内指定类型的资源数量
  public int GetObjAmount(int type)
  {
    int amount = 0;
    if (ObjMapList != null)
    {
      // A type at or past the group count returns 0; with two groups, type 2 gives 0.
      if (ObjMapList.Count > type)
      {
        Dictionary<string, int> tempMap = ObjMapList[type];
        foreach (KeyValuePair<string, int> item in tempMap)
        {
          amount += item.Value;
        }
      }
    }
    return amount;
  }

  public void ConsumeObj(int type, string objID, int amount = 1)
  {
    if (ObjMapList.Count > type)
    {
      Dictionary<string, int> map = ObjMapList[type];
      // Taking more than remains sets the count to 0; with 2 left and amount 3, the result is 0.
      if (map[objID] >= amount)
      {
        map[objID] -= amount;
      }
      else 
      {
        map[objID] = 0;
      }
    }
  }
}

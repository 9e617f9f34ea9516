/*
 * Per-player forest state: refresh status per area ID, automatic work per key, prepared food, and
 * scheduling settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestUserData
{
  // 森林每个区域的刷新状况
  public Dictionary<string, ForestAreaData> AreaDataMap;
  
  // 自动工作
  public Dictionary<int, ForestWorkData> WorkDataMap;

  // 准备的食物
  public List<int> mPrepareFoodList;

  public int BuildingID;
  public bool AutoSchedule;
  public int AutoFoodAmount;
  public int NextRefreshTime;
}

/*
 * Settings for the forest feature, extending BaseGameData with the initially unlocked areas, work
 * name and type mappings, frame-based progress lengths and a minimum and maximum refresh rate.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestGameData : BaseGameData
{
  // 初始解锁的区域
  public List<string> InitUnlockAreaList;

  // 当前工作的类型产量的映射
  public Dictionary<int, int> WorkTypeNameMap;

  // 当前工作的描述文本映射
  public Dictionary<int, int> WorkStatusNameMap;

  // 搜索进度祯数
  public int SearchProgress;
  // 起手进度祯数
  public int HeadProgress;

  // 打工工作的名字映射
  public List<int> WorkNameIDs;

  // 派遣的工作类型映射
  public Dictionary<int, int> DispatchWorkTypeMap;

  // 最小刷新频率
  public float RefreshRateMin;

  // 最大刷新频率
  public float RefreshRateMax;
}

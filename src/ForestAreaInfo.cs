/*
 * Holds a forest area's definition: its object groups and weight totals, plus a name and
 * description read through the attached LanguageData, which must be set before GetName or GetDesc
 * is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestAreaInfo
{
  public string ID;

  public string CommonRegionID;

  // 收集物的分组，用于保底机制
  public List<Dictionary<string,int>> ObjectMap;

  // 总权重
  public int[] TotalWeight;

  private LanguageData mLanguageData;

  public LanguageData GetLanguageData()
  {
    return mLanguageData;
  }

  public void SetLanguageData(LanguageData languageData)
  {
    mLanguageData = languageData;
  }

  /// <summary>
  /// 获取中文名
  /// </summary>
  public string GetName()
  {
    return mLanguageData.GetText("Name");
  }

  public string GetDesc()
  {
    return mLanguageData.GetText("Desc");
  }
}

/*
 * Static definition of a bounty type: duration and level bounds, per-level rewards, coagent counts
 * and positions, and a LanguageData attached after loading. The description getters read named
 * entries from that language data, so SetLanguageData must be called before they are used.
 */
using System.Collections.Generic;

public class BountyInfo
{
  public string ID;
  public int DurationMin;
  public int DurationMax;
  public int MinLevel;
  public int MaxLevel;
  public List<BountyReward> Rewards;
  public List<int> CoagentCountList;
  public Dictionary<string, List<string>> PositionMap;
  private LanguageData mLanguageData;

  public LanguageData GetLanguageData() => this.mLanguageData;

  public void SetLanguageData(LanguageData languageData) => this.mLanguageData = languageData;

  public string GetDesc() => this.mLanguageData.GetText("Desc");

  public string GetEntityDesc() => this.mLanguageData.GetText("EntityDesc");

  public string GetCoagentDesc() => this.mLanguageData.GetText("CoagentDesc");
}

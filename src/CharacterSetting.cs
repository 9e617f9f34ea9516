/*
 * Holds the data for one initial character setting, returns its description text, and tests which
 * usages the setting carries.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 初始人物属性
/// </summary>
public class CharacterSetting
{
    public string ID;
    public ulong ModID;
    public string Name;
    public string Desc;

    public int Weight;

    public ChrSettingUsage Usage;

    [Obsolete]
    public bool NoFamily;
    [Obsolete]
    public bool NoJiazu;

    [Obsolete]
    public bool OnlyBeginning; // only for restricting init char properties

    public List<AdditionalProperty> Properties;
    [Obsolete]
    public Dictionary<int, int> SkillMap;
    public Dictionary<string, int> MartialSkillMap;
    public Dictionary<string, int> KnowledgeMap;

    public Dictionary<int, ItemData> EquipMap;
    public List<int> BanJobs;

    public int GenderFlag; // 0=male,1=female
    public List<string> ExclusiveCharacteristics;
    public List<string> InclusiveCharacteristics;

    /// <summary>
    /// When ModID is nonzero, Desc is returned unchanged; when it is zero, Desc is used as a key
    /// for the localization lookup.
    /// </summary>
    public string GetDesc()
    {
        if (ModID != 0)
        {
            // mod人物设定
            return Desc;
        }
        return Singleton<LocalizationManager>.Instance.GetText(Desc);
    }

    /// <summary>
    /// True only when every bit of usage is set in Usage, so Usage 0b101 matches 0b100 but not
    /// 0b110; a zero usage always matches.
    /// </summary>
    public bool HasUsage(ChrSettingUsage usage)
    {
        return (Usage & usage) == usage;
    }
}

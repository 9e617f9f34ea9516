/*
 * Describes a character as authored data: identity, flags, base properties, equipment, and learned
 * and equipped martial skills. ChrInfoMartial and ChrInfoKnowledge pair a skill or knowledge ID
 * with levels clamped on assignment. CharacterInfo adds helpers that keep its maps consistent when
 * skills are added or removed, and it reads localized text through a LanguageData set from
 * outside. TravelGroup lists character IDs under a group ID.
 */
using System.Collections.Generic;
using UnityEngine;


public class ChrInfoMartial
{
    public string ID;

    private int lvl;
    public int Lvl {
        get { return lvl;}

        // Martial levels are clamped to 1..500, so assigning 0 stores 1 and 600 stores 500.
        set { lvl = Mathf.Clamp(value, 1, 500);}
    }

    private int maxLvl;
    public int MaxLvl {
        get { return maxLvl;}

        set { maxLvl = Mathf.Clamp(value, 0, 500);}
    }
}

public class ChrInfoKnowledge
{
    public string ID;

    private int lvl;
    public int Lvl {
        get { return lvl;}

        // Unlike martial skills, a knowledge level may be 0, which gives a range of 0..500.
        set { lvl = Mathf.Clamp(value, 0, 500);}
    }

    private int maxLvl;
    public int MaxLvl {
        get { return maxLvl;}

        set { maxLvl = Mathf.Clamp(value, 0, 500);}
    }
}

public class CharacterInfo
{
    public string ID;
    public ulong ModID;
    public int age;
    public int gender;
    public int nature;
    public string ZhenfaId;
    public string AllianceID;

    public int Generation;
    public CharacterClass Class;

    public bool NeedRandomName;
    public bool CanEnroll;
    public bool Immortal;
    public bool RandomChrSetting;

    public bool CustomAttainment;
    public bool HideTitle;
    
    public List<CharacterSettingData> CharacterSettings;
    public Dictionary<int, int> Properties;
    public Dictionary<int/*EquipmentPosition*/, EditorEquipData> EquipMap;
    public Dictionary<string, ChrInfoMartial> MartialSkillMap;
    public Dictionary<string, ChrInfoKnowledge> KnowledgeMap;
    public Dictionary<int, string> EquipMartialSkillMap;
    public Dictionary<int, string> SecondEquipMartialSkillMap;
    public bool RandomImage;
    public CharacterImageSet ImageSet;

    public CharacterPreset Preset;
    /// <summary>
    /// GetName, GetDesc, GetTitle and GetNickName read from this field, so SetLanguageData must be
    /// called before them.
    /// </summary>
    private LanguageData mLanguageData;

    public string Comment;
    public string Catalog;
    
    public void RemoveMartialSkill(string skillID)
    {
        // Removing a skill also unequips it. For each type in the skill's TypeList, a primary or
        // secondary slot is cleared only if it holds this exact skill ID.
        if (MartialSkillMap.ContainsKey(skillID))
        {
            MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
            foreach (int type in skillInfo.TypeList)
            {
                string equipID;
                // EquipMartialSkillMap must be non-null here, while the secondary map is checked
                // for null.
                if (EquipMartialSkillMap.TryGetValue(type, out equipID))
                {
                    if (equipID.Equals(skillID))
                    {
                        EquipMartialSkillMap.Remove(type);
                    }
                }

                if (SecondEquipMartialSkillMap != null && SecondEquipMartialSkillMap.TryGetValue(type, out equipID))
                {
                    if (equipID.Equals(skillID))
                    {
                        SecondEquipMartialSkillMap.Remove(type);
                    }
                }
            }
            MartialSkillMap.Remove(skillID);
        }
    }

    public void AddMartialSkill(string skillID)
    {
        string key = skillID.ToString();
        if (MartialSkillMap == null)
        {
            MartialSkillMap = new Dictionary<string, ChrInfoMartial>();
        }
        // Adding a skill the map already holds does nothing, so the existing level is kept. A new
        // entry starts at level 1.
        if (!MartialSkillMap.ContainsKey(key))
        {
            ChrInfoMartial skillInfo = new ChrInfoMartial
            {
                ID = skillID,
                Lvl = 1,
            };

            MartialSkillMap.Add(key, skillInfo);
        }
    }
    
    public int GetBaseProperty(CharacterPropertyType property)
    {
        return GetBaseProperty((int)property);
    }

    public int GetBaseProperty(int key)
    {
        // A property key that is absent reads as 0.
        Properties.TryGetValue(key, out int value);
        return value;
    }

    public void SetProperty(int key, int value)
    {
        // Adds the key if needed, otherwise overwrites it. Properties must already exist.
        Properties[key] = value;
    }

    public EditorEquipData GetEquipment(EquipmentPosition pos)
    {
        // Returns null when EquipMap is null or the slot is empty.
        if (EquipMap != null && EquipMap.TryGetValue((int)pos, out EditorEquipData data))
        {
            return data;
        }
        return null;
    }
    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }
    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public string GetName()
    {
        return mLanguageData.GetText("Name");
    }

    public string GetDesc()
    {
        return mLanguageData.GetText("Desc");
    }

    public string GetTitle()
    {
        return mLanguageData.GetText("Title");
    }

    public string GetNickName()
    {
        return mLanguageData.GetText("NickName");
    }
}

public class TravelGroup
{
    public int ID;
    public List<int> ChrIDList;
}

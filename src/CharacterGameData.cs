/*
 * Holds character configuration loaded as game data. It includes info IDs for the player and NPCs,
 * per-key lookup maps, status and body-part tables, lists of modifier IDs, limits on martial
 * additions, and numeric factors for potential, zhenqi, favor and rebellion. The class has no
 * logic of its own, and other code reads these fields directly.
 */
using System.Collections.Generic;
using UnityEngine;



public class CharacterGameData : BaseGameData
{
    public string PlayerChrInfoID;
    public string NPCInfoID;

    public Dictionary<int, GenderTypeInfo> GenderTypeInfoMap;
    public Dictionary<int, DispatchInfo> DispatchInfoMap;

    public CharacterHPStatusInfo[] HPStatusList;
    public CharacterNature[] CharacterNatureTable;
    public int[] CharacterSettingNameTable;
    public BodyPart[] BodyPartList;
    public Dictionary<int, CharacterProperty> ChrPropertyInfoMap;
    public Dictionary<string, int> PlayerConstantValueMap;
    public Dictionary<int, List<string>> DefaultClothsMap;

    public List<CharacterPropertyType> TalentPropertyList;

    public List<string> MoodsModifierList;
    public List<string> BeautyModifierList;
    public List<string> RestModifierList;

    public Dictionary<int, int> MartialAdditionLimitMap;
    public Dictionary<int, int> MartialAdditionMap;

    public Dictionary<int, int> DefaultPlayerPropertyMap;
    public List<float> StandingAttainmentFactors;
    public float DefaultPotentialGain;
    public float DefaultZhenqiGain;
    /// <summary>
    /// The knowledge ID whose level CharacterInfo-backed characters are checked against in
    /// CanWrite, where level 50 is needed.
    /// </summary>
    public string LiterateID;
    public Dictionary<int, float> GiftFavorFactorMap;
    public float MaxPotential;
    public float MaxZhenqi;
    public float RebelSpeed;
    /// <summary>
    /// Read by other code; this class places no length or range rule on the array.
    /// </summary>
    public float[] QuitSchoolRebels;

    public string[] StatSourceTextIDs;
}

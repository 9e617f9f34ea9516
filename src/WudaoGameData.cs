/*
 * Plain data containers for the Wudao mode, with no logic. The game-data classes hold static
 * definitions: enemy modifiers, enemy templates, per-stage settings, the object IDs placed on the
 * map, and item pools. WudaoUserData holds the per-save progress through stages and battles. Other
 * code fills and reads these fields.
 */
using System.Collections.Generic;

public class WudaoEnemyModifier
{
    public string ModifierInfoID;
    public bool IsUnique;
    public string GroupID;
}

public class WudaoStageInfo
{
    /// <summary>
    /// Each WudaoStageInfo describes one stage, with its own modifier stack count, bonus factor and
    /// probability list.
    /// </summary>
    public int DifficultyModifierStack;
    public float BonusFactor;
    public List<float> EnemyProbabilityList;
}

public class WudaoEnemyInfo
{
    public int ID;
    public string EntityInfoID;
    public int Attainment;
    public int Bonus;
    public int Property;
    public int MartialLevel;//武学等级
    public int MartialGrade;//武学品阶
    public int WeaponLevel;//兵器等级
    /// <summary>
    /// Each enemy template carries its own list of probabilities.
    /// </summary>
    public List<float> BuffCountProbabilityList;
}

public class WudaoUserData
{
    public int CurrentStage;
    public int MaxFinisedStage;
    public int CurrentBattleIndex;
    public float BonusFactor;
    public int FinishedCountInCurrentStage;
    /// <summary>
    /// Maps an int key to a list of string IDs.
    /// </summary>
    public Dictionary<int, List<string>> EnemyIDMap;
    public Dictionary<int, string> CushionMap;
    public List<string> CreatedEntityIDList;
    public Dictionary<string, bool> TrapRegionMap;
    public bool AllStageFinished;
}

public class WudaoGameData : BaseGameData
{
    public string DifficultyModifierID;
    public string MapID;
    public string CushionID;
    public string BoxID;
    public string StairID;
    public string GateID;
    public string PointID;
    public string IndexFlagID;
    public string EmptyFlagID;
    public string KeyID;
    public RandomValueInt EnemyCountEachWave;
    public string EntranceMapID;
    public string EntranceRegionID;
    public List<WudaoEnemyModifier> WudaoEnemyModifiers;
    public List<WudaoEnemyInfo> WudaoEnemyInfos;
    public List<WudaoStageInfo> WudaoStageInfos;
    /// <summary>
    /// One ItemPool per entry, kept in a list for the box drops.
    /// </summary>
    public List<ItemPool> BoxItemPools;
    public List<string> RelateModifierIDList;
    public Dictionary<int, List<string>> WeaponMap;
    public Dictionary<string, string> FuUseDescMap;
    /// <summary>
    /// Each entry is a whole array of strings rather than a single text.
    /// </summary>
    public List<string[]> TrapInjuryTextList;
    //浮屠副本掉落
    public List<string> TutengIDList;
    public List<List<float>> TutengProbabilityList;
}

/*
 * Holds the shared martial lookup tables and lists, loaded as one BaseGameData object.
 * MartialSkillInfo reaches it through MartialSkillModel.Instance.mGameData and reads
 * MartialGradeList to colour skill names and to localize grade names.
 */
using System.Collections.Generic;

public class MartialSkillGameData : BaseGameData
{
	public Dictionary<int, MartialSkillTypeInfo> SkillTypeInfoMap;

	public MartialSkillRankData[] SkillRankDataArray;

	public Dictionary<int, int> WeaponSkillMap;

	public Dictionary<string, string> MartialPropertyNameMap;

	public float[] DamageFactorTable;

	public float[] HealFactorTable;

	public float[] HPFactorTable;

	public float[] MPCostFactorTable;

	public float[] AtkSpeedFactorTable;

	public List<MartialFeature> MartialFeatureList;

	/// <summary>
	/// MartialSkillInfo indexes this list directly by its Grade, so list positions must line up
	/// with grade values.
	/// </summary>
	public List<MartialGradeInfo> MartialGradeList;

	public List<MartialCollectAchievement> CollectAchievementList;

	public float[] RankFactorTable;

	public float[] GradeFactorTable;

	public List<PerformEffect> SortedPerformEffectTypes;

	public List<AttackEffectType> SortedAttackEffectTypes;

	public List<DefenceEffectType> SortedDefenceEffectTypes;

	public Dictionary<int, AttackEffectConfig> AttackEffectConfigs;

	public Dictionary<int, DefenceEffectConfig> DefenceEffectConfigs;

	public Dictionary<int, PerformEffectConfig> PerformEffectConfigs;

	public Dictionary<int, AttackEffectTriggerType> DefaultPerformEffectTriggerTypeMap;

	public List<string> InitialMartialIDList;

	public List<string> MoveTriggerEventList;

	public Dictionary<string, List<int>> AutoPerformCheckMap;

	public Dictionary<int, int> AttackEffectTriggerTypeFlagMap;

	public List<string> PrimarySkills;

	public Dictionary<string, string> NPCMartialModifierMap;

	public List<List<string>> SkillIcons;
}

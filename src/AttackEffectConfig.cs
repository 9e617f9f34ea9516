using System.Collections.Generic;

/// <summary>
/// Editor-side description of one attack effect kind: which values may be edited, display bounds
/// for them, and the conditions (action, target, trigger type) under which the effect applies.
/// </summary>
public class AttackEffectConfig
{
	/// <summary>
	/// UI表格内排序
	/// </summary>
	public int SortID;
	/// <summary>
	/// 说明
	/// </summary>
	public string ValueDesc;
	/// <summary>
	/// 是否允许编辑修为
	/// </summary>
	public bool EditModifier;
	/// <summary>
	/// 是否允许编辑层数
	/// </summary>
	public bool EditStack;
	/// <summary>
	/// 是否允许编辑伤害倍率
	/// </summary>
	public bool EditDamageMultiplier;
	/// <summary>
	/// 是否只在伤害行动中生效
	/// </summary>
	public bool IsDamageActionRequired;
	/// <summary>
	/// 是否需要目标才能生效
	/// </summary>
	public bool RequireTarget;
	/// <summary>
	/// 备注
	/// </summary>
	public string Comment;
	/// <summary>
	/// 数值是否为百分比
	/// </summary>
	public bool IsFactorValue;
	/// <summary>
	/// 整数最小值(显示用,用以控制必须大于0的能力限制)
	/// </summary>
	public int MinInt;
	/// <summary>
	/// 整数最大值(显示用,用以控制必须小于等于0的能力限制)
	/// </summary>
	public int MaxInt;
	/// <summary>
	/// 浮点数最小值(显示用,用以控制必须大于0的能力限制)
	/// </summary>
	public float MinFloat;
	/// <summary>
	/// 浮点数最大值(显示用,用以控制必须小于等于0的能力限制)
	/// </summary>
	public float MaxFloat;
	/// <summary>
	/// 触发时依赖的行动,如依赖招式该字段为空
	/// </summary>
	public List<BattleActionType> ExclusiveActions;
	/// <summary>
	/// 攻击特效需要的攻击触发新类型
	/// </summary>
	public AttackEffectTriggerTypeFlag RequireAttackTriggerType;
	/// <summary>
	/// 与哪些特效互斥
	/// </summary>
	public CombatEffectTriggerFlag TriggerFlag;
}

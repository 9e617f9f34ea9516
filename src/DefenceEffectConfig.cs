using System.Collections.Generic;

/// <summary>
/// Editor-side description of one defence effect kind; unlike attack effects it has no action list
/// or damage multiplier, but can require a damage type and real-damage check.
/// </summary>
public class DefenceEffectConfig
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
	/// 是否需要设置伤害类型
	/// </summary>
	public bool ShowDamageTypeEdit;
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
	/// 特效需要的防御触发新类型
	/// </summary>
	public List<DefenceEffectTriggerType> RequireDefenceTriggerType;
	/// <summary>
	/// 是否判定真实伤害
	/// </summary>
	public bool CheckRealDamage;
	/// <summary>
	/// 与哪些特效互斥
	/// </summary>
	public CombatEffectTriggerFlag TriggerFlag;
}

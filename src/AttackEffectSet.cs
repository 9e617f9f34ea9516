/*
 * Applies a group of attack effects while recording what triggered them in a shared context. Apply
 * sets context arguments according to Type, runs each effect in EffectList in order, then removes
 * those same arguments, so effects see them only while this set is running.
 */
using System;
using System.Collections.Generic;

public class AttackEffectSet
{
	/// <summary>
	/// 类型:0 功法 1 道具 2 战斗移动
	/// </summary>
	public int Type;
	/// <summary>
	/// 招式ID或者道具ID
	/// </summary>
	public int IntID;
	/// <summary>
	/// 招式数据,这里存储引用是因为可能会来自装备,保证数据一致性
	/// </summary>
	public MartialSkillData MartialSkill;
	/// <summary>
	/// 招式特效列表
	/// </summary>
	public List<AttackEffect> EffectList;
	public void Apply(BattleEntity self, BattleEntity target, Context context)
	{
		switch (Type)
		{
			case 0:
				context.SetObjectArg(ContextArgType.TriggerMartial, MartialSkill);
				break;
			// Type 1 records the item ID, and the triggering skill comes from the attacker's
			// current action.
			case 1:
                context.SetObjectArg(ContextArgType.TriggerMartial, self.CurrentAction.AtkMartialData);
                context.SetIntArg(ContextArgType.TriggerItem, IntID);
                break;
			case 2:
				context.SetObjectArg(ContextArgType.TriggerMartial, self.CurrentAction.AtkMartialData);
				context.SetIntArg(ContextArgType.Modifier, IntID);
				break;
		}
		foreach (var effect in EffectList)
		{
			effect.ApplyEffect(self, target, context);
		}
		// Clears exactly the arguments set above. A Type outside 0–2 sets and clears nothing.
		switch (Type)
		{
			case 0:
				context.RemoveObjectArg(ContextArgType.TriggerMartial);
				break;
			case 1:
				context.RemoveObjectArg(ContextArgType.TriggerMartial);
				context.RemoveIntArg(ContextArgType.TriggerItem);
				break;
			case 2:
				context.RemoveObjectArg(ContextArgType.TriggerMartial);
				context.RemoveIntArg(ContextArgType.Modifier);
				break;
		}
    }
}

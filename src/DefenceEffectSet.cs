/*
 * Runs one source's defence effects in three steps: it publishes trigger args on the shared
 * context according to Type, lets each effect in EffectList read them, and then removes them
 * again.
 */
using System;
using System.Collections.Generic;

public class DefenceEffectSet
{
	/// <summary>
	/// Type 0 is a technique, 1 an item and 2 a combat move; any other value sets and removes no
	/// context args.
	/// </summary>
	public int Type;
	public int IntID;
	public MartialSkillData MartialSkill;
	public List<DefenceEffect> EffectList;
	/// <summary>
	/// effectByMove decides whether items and moves record the attacker's technique; the removal
	/// below runs regardless.
	/// </summary>
	public void Apply(BattleEntity self, BattleEntity target, Context context,bool effectByMove)
	{
		switch (Type)
		{
			case 0:
				context.SetObjectArg(ContextArgType.TriggerMartial, MartialSkill);
				break;
			case 1:
				if (effectByMove)
				{
                    // On defence the technique comes from target, the attacker, not from self.
                    context.SetObjectArg(ContextArgType.TriggerMartial, target.CurrentAction.AtkMartialData);
                }
				context.SetIntArg(ContextArgType.TriggerItem, IntID);
				break;
			case 2:
                if (effectByMove)
                {
                    context.SetObjectArg(ContextArgType.TriggerMartial, target.CurrentAction.AtkMartialData);
                }
                // As on attack, a move's IntID is stored under Modifier, not TriggerItem.
                context.SetIntArg(ContextArgType.Modifier, IntID);
				break;
		}
		foreach (var effect in EffectList)
		{
			effect.ApplyEffect(self, target, context);
		}
		// This switch mirrors the one above so that args set for this set do not leak into the
		// next set applied with the same context.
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

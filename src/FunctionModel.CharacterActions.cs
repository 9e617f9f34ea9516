/*
 * Runs the script-function handlers on FunctionModel that open selection panels, play audio, and
 * change a character's stats, skills, age, equipment, potential and zhenqi. Each handler reads its
 * inputs by argument index from the CustomFunction, evaluated against the given Context. Most
 * handlers first turn argument 0 or 1 into a character through CharacterModel.GetChrByID and do
 * nothing more if no character is found. Results of function.GetArg(i).GetValue are passed to
 * RecycleReturnData right after their value is copied out. The three WithCallback handlers open a
 * panel, clone the context, and run the argument list at a set parameter index as follow-up nodes
 * when the panel reports back.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using UnityEngine.SceneManagement;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
	/// <summary>
	/// 挑选人物性命绑定
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData SelectPlayerWithCallback(CustomFunction function, Context context)
	{
		// The callback runs later, when the selection panel reports back, so it gets its own
		// context from ContextModel rather than the caller's; that context is recycled at the end
		// of the callback.
		Context newContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext(context, true);
		// Stores the chosen IDs as SelectedCharacterList, then evaluates the follow-up nodes found
		// at parameter index 2 in list order against the cloned context.
		Action<List<int>> callBack = (chrIDList) =>
		{
			newContext.SetObjectArg(ContextArgType.SelectedCharacterList, chrIDList);
			var args = ListPool<FunctionArg>.Get();
			//执行后续ACE节点
			function.GetArgListByParamIndex(2, args);
			for (int i = 0; i < args.Count; i++)
			{
				var arg = args[i];
				arg.GetValue(newContext);
				// A node that sets Returned ends the chain, so the nodes after it are not
				// evaluated.
				if (newContext.Returned)
				{
					break;
				}
			}
			// The list goes back to ListPool and newContext goes back to ContextModel here, so
			// neither may be used by this callback after these two lines.
			ListPool<FunctionArg>.Recycle(args);
			SingletonMonoBehaviour<ContextModel>.Instance.Recycle(newContext);
		};
		// pType picks which characters the panel offers: 1 is player characters working in the
		// school, 2 is all player characters, and 0 or any other value is the dispatched list from
		// MapModel.
		var pType = GetArgIntValue(function, 0, context);
		var num = GetArgIntValue(function, 1, context);
		// A count below 1 becomes 1, so 0 or -3 both open the panel with MaxCount 1.
		if (num < 1)
		{
			num = 1;
		}
		var args3 = new SelectCharacterArgs
		{
			SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonID,
			CanCancel = true,
			MaxCount = num,
			Callback = callBack
		};
		switch (pType)
		{
			case 0:
			default:
				args3.ChrIDList = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList;
				break;
			case 1:
				// The list comes from ListPool.Block and returns to the pool when the using block
				// ends. That is why the panel is opened and the method returns inside the block,
				// while the list is still checked out.
				using (ListPool<int>.Block(out var playerIDList))
				{
					foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
					{
						// Player characters without work data, or whose work data says they are
						// not working in the school, are left out of the list.
						var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
						if (workData == null) continue;
						if(!workData.WorkingInSchool()) continue;
						playerIDList.Add(chrID);
					}

					args3.ChrIDList = playerIDList;
					SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, args3);
					return null;
				}
			case 2:
				args3.ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList;
				break;
		}
		// Shared exit for cases 0, 2 and the default. Case 1 has already returned above.
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, args3);
		return null;
	}
	
	/// <summary>
	/// 编辑数量绑定
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData EditAmountWithCallback(CustomFunction function, Context context)
	{
		// The cloned context is shared by the confirm and cancel callbacks below. Whichever of
		// them runs recycles it.
		Context newContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext(context, true);
		var minValue = GetArgIntValue(function, 0, context);
		var maxValue = GetArgIntValue(function, 1, context);
		var title = GetArgObjectValue<string>(function, 2, context);
		// Stores the confirmed number as ConfirmedAmount, then runs the follow-up nodes from
		// parameter index 3. As in the character selection, it stops at the first node that sets
		// Returned.
		Action<int> callback = (amount) =>
		{
			newContext.SetIntArg(ContextArgType.ConfirmedAmount,amount);
			var args = ListPool<FunctionArg>.Get();
			//执行后续ACE节点
			function.GetArgListByParamIndex(3, args);
			for (int i = 0; i < args.Count; i++)
			{
				var arg = args[i];
				arg.GetValue(newContext);
				if (newContext.Returned)
				{
					break;
				}
			}
			ListPool<FunctionArg>.Recycle(args);
			SingletonMonoBehaviour<ContextModel>.Instance.Recycle(newContext);
		};
		// Cancelling only recycles the context, so none of the follow-up nodes run.
		Action cancelCallback = () =>
		{
			SingletonMonoBehaviour<ContextModel>.Instance.Recycle(newContext);
		};
		// The fields are set on the object from PanelEditAmount.GetArgs(). OpenUnique gets no
		// argument here, so every field is filled in before the panel is opened.
		var args1 = PanelEditAmount.GetArgs();
		args1.MinValue = minValue;
		args1.MaxValue = maxValue;
		// The panel starts at the minimum. For example, min 5 and max 20 opens showing 5.
		args1.CurValue = minValue;
		args1.Title = title;
		args1.Callback = callback;
		args1.CancelCallback = cancelCallback;
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
		return null;
	}
	
	/// <summary>
	/// 给予待办物品绑定
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData GiveItemWithCallback(CustomFunction function, Context context)
	{
		// Argument 0 is an entity ID string. Only an entity whose data is a CharacterEntity opens
		// the backpack panel. For any other entity, or none, no context is taken and nothing
		// happens.
		var entityID = GetArgObjectValue<string>(function, 0, context);
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) is CharacterEntity entityData)
		{
			Context newContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext(context, true);
			// Both branches record the target entity and the current leader as TriggerPlayer. An
			// item gift also records the item's ID and amount, while a money gift records the
			// amount as ManipulatedMoney. The follow-up nodes then run from parameter index 1.
			Action<ItemData, int, bool> callback = (item,amount, isMoney) =>
			{
				if (!isMoney)
				{
					newContext.SetObjectArg(ContextArgType.TriggerMapEntity, entityData);
					newContext.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
					newContext.SetIntArg(ContextArgType.ManipulatedItem, item.ID);
					newContext.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
				}
				else
				{
					newContext.SetObjectArg(ContextArgType.TriggerMapEntity, entityData);
					newContext.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
					newContext.SetIntArg(ContextArgType.ManipulatedMoney, amount);
				}
				var args = ListPool<FunctionArg>.Get();
				//执行后续ACE节点
				function.GetArgListByParamIndex(1, args);
				for (int i = 0; i < args.Count; i++)
				{
					var arg = args[i];
					arg.GetValue(newContext);
					if (newContext.Returned)
					{
						break;
					}
				}
				ListPool<FunctionArg>.Recycle(args);
				SingletonMonoBehaviour<ContextModel>.Instance.Recycle(newContext);
			};
			// Cancel releases the cloned context without running any follow-up nodes.
			Action cancelCallback = () =>
			{
				SingletonMonoBehaviour<ContextModel>.Instance.Recycle(newContext);
			};
			// OpenUnique receives both callbacks directly, unlike the edit-amount panel, which
			// takes them through its args object.
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectBackpack, callback, cancelCallback);
		}
		return null;
	}
	
	
	/// <summary>
	/// 音频/音乐
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData PlayAudio(CustomFunction function, Context context)
	{
		var path = GetArgObjectValue<string>(function, 0, context);
		// The string argument is looked up as an editable audio asset. A missing asset, or one
		// with no clip, plays nothing.
		var anim = EditableAssetsManager.GetAudio(path);
		if(anim?.Audio != null){
			SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(anim.Audio);
		}
		return null;
	}

	private FunctionReturnData PlayMusic(CustomFunction function, Context context)
	{
		var path = GetArgObjectValue<string>(function, 0, context);
		// Argument 1 decides whether the custom music loops.
		var loop = GetArgBoolValue(function, 1, context);
		var anim = EditableAssetsManager.GetAudio(path);
		if(anim?.Audio != null){
			SingletonMonoBehaviour<AudioManager>.Instance.PlayCustomMusic(anim.Audio, loop);
		}
		return null;
	}

	private FunctionReturnData StopMusic(CustomFunction function, Context context)
	{
		SingletonMonoBehaviour<AudioManager>.Instance.StopCustomMusic();
		return null;
	}
	
	/// <summary>
	/// 人物相关-属性
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ModifySpecificCharacterAttribute(CustomFunction function, Context context)
	{
		// Argument layout: 0 is the character ID, 1 the property type, 2 the alter mode, 3 the
		// amount. Arguments 1 to 3 are evaluated only after the character is found.
		var arg = function.GetArg(0).GetValue(context);
		
		var chrID = arg.IntValue;
		
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var pTypeID = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var eModeId = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(3).GetValue(context);
			var num = arg.IntValue;
			RecycleReturnData(arg);
			// The raw ints are cast to CharacterPropertyType and ValueAlterMode. How the change is
			// applied, including any clamping, is left to ChangeAttribute.
			chr.ChangeAttribute((CharacterPropertyType)pTypeID, num, (ValueAlterMode)eModeId);
		}
		return null;
	}

	private FunctionReturnData ChangeSpecificCharacterHP(CustomFunction function, Context context)
	{
		// The order differs from the attribute handler: the character ID is argument 1, the
		// restore flag is argument 0 and the amount is argument 2.
		var arg = function.GetArg(1).GetValue(context);
		
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(0).GetValue(context);
			var restore = arg.BoolValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var num = arg.IntValue;
			RecycleReturnData(arg);
			// Direction comes from the restore flag, not from the sign, so zero or negative
			// amounts do nothing. For example, restore false with num 10 removes 10 HP.
			if (num <= 0) return null;
			// A character with a battle entity has HP changed through that entity. Otherwise the
			// raw HP stat is shifted by plus or minus num.
			var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
			if (entity != null)
			{
				// A dead battle entity's HP is left unchanged.
				if (entity.IsAlive)
				{
					if (restore)
					{
						entity.RestoreHP(num, false,true);
					}
					else
					{
						entity.ReduceHP(num, true, true);
					}
				}
			}
			else
			{
				if (restore)
				{
					chr.ChangeStatRawValue(CharacterPropertyType.HP, num);
				}
				else
				{
					chr.ChangeStatRawValue(CharacterPropertyType.HP, -num);
				}
			}
		}
		return null;
	}

	private FunctionReturnData ChangeSpecificCharacterMP(CustomFunction function, Context context)
	{
		var arg = function.GetArg(1).GetValue(context);
		
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(0).GetValue(context);
			var restore = arg.BoolValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var num = arg.IntValue;
			RecycleReturnData(arg);
			if (num <= 0) return null;
			// Same layout as the HP handler, but here a battle entity's MP changes without an
			// IsAlive check.
			var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
			if (entity != null)
			{
				if (restore)
				{
					entity.RestoreMP(num, false,true);
				}
				else
				{
					entity.ReduceMP(num, true, true);
				}
			}
			else
			{
				if (restore)
				{
					chr.ChangeStatRawValue(CharacterPropertyType.MP, num);
				}
				else
				{
					chr.ChangeStatRawValue(CharacterPropertyType.MP, -num);
				}
			}
		}
		return null;
	}

	private FunctionReturnData ChangeSpecificCharacterStamina(CustomFunction function, Context context)
	{
		var arg = function.GetArg(1).GetValue(context);
		
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(0).GetValue(context);
			var restore = arg.BoolValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var num = arg.IntValue;
			RecycleReturnData(arg);
			// Stamina has no battle-entity path; it always changes the raw stat by plus or minus
			// num.
			if (num <= 0) return null;
			if (restore)
			{
				chr.ChangeStatRawValue(CharacterPropertyType.Stamina, num);
			}
			else
			{
				chr.ChangeStatRawValue(CharacterPropertyType.Stamina, -num);
			}
		}
		return null;
	}

	private FunctionReturnData ChangeSpecificCharacterHunger(CustomFunction function, Context context)
	{
		var arg = function.GetArg(1).GetValue(context);
		
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(0).GetValue(context);
			var restore = arg.BoolValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var num = arg.IntValue;
			RecycleReturnData(arg);
			// Works like the stamina handler, for the raw Hunger stat.
			if (num <= 0) return null;
			if (restore)
			{
				chr.ChangeStatRawValue(CharacterPropertyType.Hunger, num);
			}
			else
			{
				chr.ChangeStatRawValue(CharacterPropertyType.Hunger, -num);
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-武学学习/移除
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ModifySpecificCharacterMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			// A non-string argument 1 gives a null ID through the as cast. Argument 2 is the alter
			// mode and argument 3 the value it applies.
			var knowledgeID = arg.ObjectValue as string;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var eModeId = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(3).GetValue(context);
			var toWhat = arg.IntValue;
			RecycleReturnData(arg);
			chr.ChangeMartialSkillLevel(knowledgeID,toWhat, (ValueAlterMode)eModeId);
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-武学全部增加
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ModifySpecificCharacterAllMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		// A character with no MartialSkills collection is skipped before arguments 1 and 2 are
		// read.
		if (chr != null && chr.MartialSkills != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var eModeId = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var toWhat = arg.IntValue;
			RecycleReturnData(arg);
			// The skill keys are copied out first. The loop that calls ChangeMartialSkillLevel
			// then walks this copy instead of chr.MartialSkills, so changes that call makes to the
			// collection don't disturb the iteration.
			using (ListPool<string>.Block(out var skillIds))
			{
				foreach (var item in chr.MartialSkills)
				{
					skillIds.Add(item.Key);
				}

				foreach (var skillID in skillIds) 
				{
					chr.ChangeMartialSkillLevel(skillID, toWhat, (ValueAlterMode)eModeId);
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-学识全部增加
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ModifySpecificCharacterAllKnowledge(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null && chr.KnowledgeSkills != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var eModeId = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var toWhat = arg.IntValue;
			RecycleReturnData(arg);
			// Same copy-then-change pattern as the martial version, applied to KnowledgeSkills.
			using (ListPool<string>.Block(out var skillIds))
			{
				foreach (var item in chr.KnowledgeSkills)
				{
					skillIds.Add(item.Key);
				}
				
				foreach (var skillID in skillIds) 
				{
					chr.ChangeKnowledgeSkillLevel(skillID, toWhat, (ValueAlterMode)eModeId);
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-学识
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ModifySpecificCharacterKnowledge(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var knowledgeID = arg.ObjectValue as string;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var eModeId = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(3).GetValue(context);
			var toWhat = arg.IntValue;
			RecycleReturnData(arg);
			chr.ChangeKnowledgeSkillLevel(knowledgeID,toWhat, (ValueAlterMode)eModeId);
		}
		return null;
	}

	private FunctionReturnData ModifySpecificCharacterAge(CustomFunction function, Context context)
	{
		FunctionReturnData arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var eModeId = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var toWhat = arg.IntValue;
			RecycleReturnData(arg);
			// Increase and Decrease clamp the result to at least 1, so age 30 decreased by 50
			// gives -20, which becomes 1. Set goes through SetAge with no clamp here. Any other
			// mode changes nothing, but the broadcast below still fires.
			switch ((ValueAlterMode)eModeId)
			{
				case ValueAlterMode.Increase:
					chr.Age = Mathf.Clamp(chr.Age + toWhat, 1, Int32.MaxValue);
					break;
				case ValueAlterMode.Decrease:
					chr.Age = Mathf.Clamp(chr.Age - toWhat, 1, Int32.MaxValue);
					break;
				case ValueAlterMode.Set:
					chr.SetAge(toWhat);
					break;
			}
			EventDispatcher.Broadcast("Character.UpdateBasicInfo", chr.ID);
		}
		return null;
	}

	
	/// <summary>
	/// 人物相关-内功悟性
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ModifySpecificCharacterNature(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var nature = arg.IntValue;
			RecycleReturnData(arg);
			// Only a real change to Nature queues a full stat update and broadcasts. Setting the
			// same value does nothing.
			if (chr.Nature != nature)
			{
				chr.Nature = nature;
				SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(chr.ID);
				EventDispatcher.Broadcast("Character.UpdateBasicInfo", chr.ID);
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-直接加武学熟练度
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData IncreaseSpecificCharacterMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			// The experience amount (argument 2) is read before the skill ID (argument 1). Zero or
			// negative experience returns before the remaining arguments are evaluated.
			arg = function.GetArg(2).GetValue(context);
			var exp = arg.IntValue;
			RecycleReturnData(arg);
			if (exp <= 0) return null;
			arg = function.GetArg(1).GetValue(context);
			var martialID = arg.ObjectValue as string;
			RecycleReturnData(arg);
			// When argument 3 is true, the skill only needs to exist in MartialSkillModel. It is
			// learned if needed, and 500 minus its current level is passed as GainExp's second
			// argument, so level 480 passes 20.
			var pot = GetArgBoolValue(function, 3, context);
			if (pot)
			{
				var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
				if (skillInfo != null)
				{
					var skillData = chr.LearnMartialSkill(martialID, false);
					if (skillData.GainExp(exp, 500 - skillData.Lvl))
					{
						// Runs only when GainExp returns true. The flag passed says whether the
						// skill now sits at level 500.
						chr.OnSingleMartialSkillLevelChanged(martialID, skillData.Lvl == 500);
					}
				}
			}
			else
			{
				// Without the flag, the character must pass CanLearnMartial, and
				// GetMartialPotentialUpgrades supplies GainExp's second argument. A result of 0 or
				// less skips GainExp because of the short-circuit.
				if (chr.CanLearnMartial(martialID))
				{
					var skillData = chr.LearnMartialSkill(martialID, false);
					var martialPotentialUpgrades = chr.GetMartialPotentialUpgrades(martialID, false, out _);
					if (martialPotentialUpgrades > 0 && skillData.GainExp(exp, martialPotentialUpgrades))
					{
						chr.OnSingleMartialSkillLevelChanged(martialID, skillData.Lvl == 500);
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-直接加学识熟练度 
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData AddSpecificCharacterKowledgeExp(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var knowledgeID = arg.ObjectValue as string;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var exp = arg.IntValue;
			RecycleReturnData(arg);
			if (exp <= 0) return null;
			// When argument 3 is true, the knowledge is learned and given experience with no
			// checks. When false, it must pass CanLearnKnowledge and IsKnowledgeUpgradable. The
			// two GainExp calls differ only in their last flag.
			bool smart = GetArgBoolValue(function, 3, context);
			if (smart)
			{
				var knowledgeSkillData = chr.LearnKnowledgeSkill(knowledgeID);
				knowledgeSkillData.GainExp(chr, exp, int.MaxValue, false, true);
			}
			else
			{
				if (chr.CanLearnKnowledge(knowledgeID, out _))
				{
					KnowledgeSkillData knowledgeSkillData = chr.LearnKnowledgeSkill(knowledgeID);
					if (chr.IsKnowledgeUpgradable(knowledgeID, false, false))
					{
						knowledgeSkillData.GainExp(chr, exp, int.MaxValue, false, false);
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-获取学识等级
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData GetCharacterKnowledgeLevel(CustomFunction function, Context context)
	{
		// The result object is taken before the lookup. If the character is not found, it is
		// returned as GetReturnData produced it. It is handed to the caller, not recycled here.
		var retData = GetReturnData();
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var knowledgeID = arg.ObjectValue as string;
			retData.IntValue = chr.GetKnowledgeLevel(knowledgeID);
			RecycleReturnData(arg);
		}
		return retData;
	}
	/// <summary>
	/// 人物相关-装备武功
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData SetEquipMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			// Argument 1 is the row and argument 2 the martial ID passed to EquipMartialSkill.
			arg = function.GetArg(1).GetValue(context);
			var row = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var martialID = arg.ObjectValue as string;
			RecycleReturnData(arg);
			chr.EquipMartialSkill(row, martialID);
		}
		return null;
	}
	
	private FunctionReturnData SetEquipSecondMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			// Same argument layout as SetEquipMartial, but applied to the second martial set.
			arg = function.GetArg(1).GetValue(context);
			var row = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var martialID = arg.ObjectValue as string;
			RecycleReturnData(arg);
			chr.EquipSecondMartialSkill(row, martialID);
		}
		return null;
	}
	/// <summary>
	/// 人物相关-卸下武功
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData UnsetEquipedMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var row = arg.IntValue;
			RecycleReturnData(arg);
			// Only the row is needed to clear a slot.
			chr.UnEquipMartialSkill(row);
			
		}
		return null;
	}
	
	private FunctionReturnData UnsetEquipedSecondMartial(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var row = arg.IntValue;
			RecycleReturnData(arg);
			chr.UnEquipSecondMartialSkill(row);
		}
		return null;
	}
	
	
	/// <summary>
	/// 人物相关-装备
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData SetEquipment(CustomFunction function, Context context)
	{
		// Uses the GetArg*Value helpers instead of calling GetValue and recycling each result by
		// hand.
		var chrID = GetArgIntValue(function, 0, context);
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		if (chr != null)
		{
			var infoID = GetArgObjectValue<string>(function, 1, context);
			var quality = GetArgIntValue(function, 2, context);
			// Argument 4 is inverted: true in the script means the destiny step is not skipped.
			bool skipDestiny = !GetArgBoolValue(function, 4, context);
			// The equipment is created from an info ID and quality. The unlock flag (argument 3)
			// is read only when creation succeeds, and a failed creation equips nothing.
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGenerateEquipmentFromInfo(infoID, quality, skipDestiny, out var itemID))
			{
				bool unlock = GetArgBoolValue(function, 3, context);
				// A character in battle equips through its battle entity, otherwise through the
				// character data. The same split appears in the equipment handlers below.
				var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
				if (entity != null)
				{
					entity.Equip(itemID, ItemStorageType.None, unlock);
				}
				else
				{
					chr.EquipItem(itemID, ItemStorageType.None, unlock);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// 人物相关-装备从道具数据
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData SetEquipmentFromData(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var itemDataId = arg.IntValue;
			RecycleReturnData(arg);
			var targetItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataId);
			if (targetItem == null) return null;
			// Only items whose info Type is 2 are equipped. An unknown info ID or any other type
			// does nothing.
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(targetItem.InfoID, out var itemInfo) && itemInfo.Type == 2)
			{
				// A clone of the item is equipped under a new ID, so the source item given by
				// argument 1 stays where it is.
				var itemID = SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(targetItem, false);
				var unlock = false;
					
				// Argument 2 is optional. If GetArg(2) returns null, unlock stays false.
				arg = function.GetArg(2)?.GetValue(context);
				if(arg != null)
				{
					unlock = arg.BoolValue;
					RecycleReturnData(arg);
				}
				var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
				if (entity != null)
				{
					entity.Equip(itemID, ItemStorageType.None, unlock);
				}
				else
				{
					chr.EquipItem(itemID, ItemStorageType.None, unlock);
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 人物相关-卸下装备
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData UnsetEquipment(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var slotID = arg.IntValue;
			RecycleReturnData(arg);
			// An empty slot, missing item data or missing item info ends the call with nothing
			// changed.
			if (chr.EquipMap.TryGetValue(slotID, out var itemID))
			{
				var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
				if (item != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var info))
				{
					var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
					if (entity != null)
					{
						// The item is unequipped before argument 2 is read, so that step happens
						// whether the item is then kept or deleted.
						entity.Unequip(item);
					}
					else
					{
						chr.UnEquipItem(item);
					}
					bool retrieve = false;
					arg = function.GetArg(2)?.GetValue(context);
					if(arg != null)
					{
						retrieve = arg.BoolValue;
						RecycleReturnData(arg);
					}
					if (retrieve)
					{
						// With work data, the item goes to inventory 1 when the character is
						// dispatched on Travel and to inventory 0 otherwise. Without work data, it
						// goes into the character's own backpack.
						var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
						if (workData != null)
						{
							var inventory = (InventoryType)((workData.Dispatch == DispatchType.Travel)?1:0);
							SingletonMonoBehaviour<ItemModel>.Instance.Inventory[inventory].AddItem(info.Type, item, true);
						}
						else
						{
							chr.AddItemIdToBackpack(itemID);
						}
					}
					else
					{
						// When retrieve is not set, the unequipped item is deleted outright.
						SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemID, ItemStorageType.None);
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 装备在两个人物之间交换
	/// </summary>
	/// <param name="function"></param>
	/// <param name="context"></param>
	/// <returns></returns>
	private FunctionReturnData ChangeEquipmentBetweenTwoCharacters(CustomFunction function, Context context)
	{
		// Both characters are resolved before either is checked. If either is missing, the slot
		// argument is not evaluated and nothing moves.
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		arg = function.GetArg(1).GetValue(context);
		var chrID1 = arg.IntValue;
		var chr1 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID1);
		RecycleReturnData(arg);
		if (chr != null && chr1 != null)
		{
			arg = function.GetArg(2).GetValue(context);
			var slotID = arg.IntValue;
			RecycleReturnData(arg);
			// item and item1 stay null when that character's slot is empty or the ID doesn't
			// resolve. The swap still passes them on to Unequip and Equip.
			ItemData item = null;
			if (chr.EquipMap.TryGetValue(slotID, out var itemID))
			{
				item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
			}
			ItemData item1 = null;
			if (chr1.EquipMap.TryGetValue(slotID, out var itemID1))
			{
				item1 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID1);
			}
			var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
			var entity1 = BattleManager.Instance.GetEntityByChrID(chr1.ID);
			// Each side first removes its own item, then equips the other's with unlock true. It
			// goes through the battle entity when one exists.
			if (entity != null)
			{
				entity.Unequip(item);
				entity.Equip(item1, ItemStorageType.None, true);
			}
			else
			{
				chr.UnEquipItem(item);
				chr.EquipItem(item1, ItemStorageType.None, true);
			}
			if (entity1 != null)
			{
				entity1.Unequip(item1);
				entity1.Equip(item, ItemStorageType.None, true);
			}
			else
			{
				chr1.UnEquipItem(item1);
				chr1.EquipItem(item, ItemStorageType.None, true);
			}
		}
		return null;
	}


	/// <summary>
	/// Moves the item in slotID from the second character (argument 1) to the first (argument 0).
	/// The first character's current item in that slot is not removed here.
	/// </summary>
	private FunctionReturnData GainEquipmentFromOtherCharacter(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		arg = function.GetArg(1).GetValue(context);
		var chrID1 = arg.IntValue;
		var chr1 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID1);
		RecycleReturnData(arg);
		if (chr != null && chr1 != null)
		{
			arg = function.GetArg(2).GetValue(context);
			var slotID = arg.IntValue;
			RecycleReturnData(arg);
			ItemData item = null;
			if (chr1.EquipMap.TryGetValue(slotID, out var itemID))
			{
				item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
			}

			// Nothing happens if the giver has no item data in that slot.
			if (item != null)
			{
				var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
				var entity1 = BattleManager.Instance.GetEntityByChrID(chr1.ID);
				// The receiver equips before the giver unequips the same item.
				if (entity != null)
				{
					entity.Equip(item, ItemStorageType.None, true);
				}
				else
				{
					chr.EquipItem(item, ItemStorageType.None, true);
				}
				if (entity1 != null)
				{
					entity1.Unequip(item);
				}
				else
				{
					chr1.UnEquipItem(item);
				}
			}
		}
		return null;
	}

	#region

	private FunctionReturnData SetCharacterPotential(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var modifyType = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var num = arg.FloatValue;
			RecycleReturnData(arg);
			// The amount is a float. Any mode value other than the three listed skips the change,
			// but the clamp below still runs.
			switch ((ValueAlterMode)modifyType)
			{
				case ValueAlterMode.Increase:
					chr.Potential += num;
					break;
				case ValueAlterMode.Decrease:
					chr.Potential -= num;
					break;
				case ValueAlterMode.Set:
					chr.Potential = num;
					break;
			}

			// The result is kept within 0 and MaxPotential, so potential 3 decreased by 5 gives
			// -2, which becomes 0.
			chr.Potential = Mathf.Clamp(chr.Potential, 0f, SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxPotential);
		}
		return null;
	}
	
	private FunctionReturnData SetCharacterZhenqi(CustomFunction function, Context context)
	{
		var arg = function.GetArg(0).GetValue(context);
		var chrID = arg.IntValue;
		var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		RecycleReturnData(arg);
		if (chr != null)
		{
			arg = function.GetArg(1).GetValue(context);
			var modifyType = arg.IntValue;
			RecycleReturnData(arg);
			arg = function.GetArg(2).GetValue(context);
			var num = arg.FloatValue;
			RecycleReturnData(arg);
			// Decrease is AddZhenqi with the amount negated. Any limits are left to ChannelModel,
			// since nothing is clamped here.
			switch ((ValueAlterMode)modifyType)
			{
				case ValueAlterMode.Increase:
					SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(chr.ID, num);
					break;
				case ValueAlterMode.Decrease:
					SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(chr.ID, -num);
					break;
				case ValueAlterMode.Set:
					SingletonMonoBehaviour<ChannelModel>.Instance.SetZhenqi(chr.ID, num);
					break;
			}
		}
		return null;
	}
	#endregion
}

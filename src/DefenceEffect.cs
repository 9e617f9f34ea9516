/*
 * Defines one defensive combat effect: how it is read from JSON, when it may fire, and what it
 * does to the entity being hit and to the other party. CheckCondition reads the trigger counts and
 * cooldown keyed by UniqueID that ApplyEffect records on the entity. Each instance takes its
 * UniqueID from a static counter at construction, so that state is kept apart per instance.
 * Temporary values set from outside override Probability and EffectValue whenever they are above
 * zero. ApplyEffect computes a value clamped to the type's config range, changes entity or damage
 * data, and finally runs ActionTrigger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom;
using LitJson;
using UnityEngine;

public class DefenceEffect : ICombatEffect
{
	public int ID;

	public DefenceEffectType EffectType;

	public DefenceEffectTriggerType TriggerType;

	public string Name;

	public string Desc;

	/// <summary>
	/// Trigger name that, when set, decides the outcome of CheckCondition on its own.
	/// </summary>
	public string ConditionTrigger;

	/// <summary>
	/// Trigger name that ApplyEffect looks up and runs after the type's action.
	/// </summary>
	public string ActionTrigger;

	public string ModifierID;

	/// <summary>
	/// Minimum choke level; checked only when CheckCondition receives a curChoke of 0 or more.
	/// </summary>
	public int RequiredLevel;

	public int Flag;

	//回合/次
	public int Cooldown;
	//冷却类型
	public EffectCooldownType CooldownType;

	/// <summary>
	/// When positive, limits how often the effect fires: CheckCondition rejects once the entity's
	/// count for UniqueID reaches it. Zero or less sets no limit.
	/// </summary>
	public int TriggerCount;

	/// <summary>
	/// Chance from 0 to 1, compared against UnityEngine.Random.value. Zero or less means no roll is
	/// made and the effect passes.
	/// </summary>
	public float Probability;

	/// <summary>
	/// When false, the damage-changing types leave damage of type Special alone.
	/// </summary>
	public bool EffectiveForRealDamage;

	/// <summary>
	/// Type of the damage this effect deals in DoDamage, DoFactorDamage and ReflectDamage; Convert
	/// falls back to Special.
	/// </summary>
	public BattleDamageType DamageType;

	public VariableValue EffectValue;

	/// <summary>
	/// Evaluated into the modifier stack count, clamped to 1..99999; when null, one stack is used.
	/// </summary>
	public VariableValue ModifierStack;

	/// <summary>
	/// Indexed by choke level minus one, so level 1 reads the first entry.
	/// </summary>
	public List<string> ChokeTexts;

	public List<string> EffectMsgList;

	/// <summary>
	/// Result flags the triggering action must hit; None means no requirement.
	/// </summary>
	public BattleActionResult OptionalResult;

	/// Temporary Fields
	private int TempModifierId;
	/// <summary>
	/// Replaces Probability in CheckCondition when above zero.
	/// </summary>
	private float TempProbability;
	/// <summary>
	/// Replaces EffectValue in both value getters when above zero.
	/// </summary>
	private float TempEffectValue;
	/// <summary>
	/// Only stored and returned by SetRageValue and GetRageValue.
	/// </summary>
	private ValueTuple<int, int> TempRangeValue;

	/// <summary>
	/// Key for this instance's trigger count and cooldown on a battle entity.
	/// </summary>
	private int UniqueID;

	/// <summary>
	/// Builds a blank effect using the first sorted effect type, empty strings and an EffectValue
	/// with empty text. The sorted list must hold at least one type, or the index throws.
	/// </summary>
	public static DefenceEffect Get()
	{
		var combatEffect = new DefenceEffect
		{
			EffectType = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.SortedDefenceEffectTypes[0],
			EffectValue = new VariableValue
			{
				value = string.Empty,
			},
			Name = string.Empty,
			Desc = string.Empty,
		};

		return combatEffect;
	}

	public DefenceEffect()
	{
		// Get and Convert both reach this constructor, so each instance gets a fresh ID and its
		// own cooldown and trigger state.
		UniqueID = MartialSkillModel.NextEffectID++;
	}

	public int GetUniqueID()
	{
		return UniqueID;
	}

	/// <summary>
	/// Reads each known key when present; missing keys keep their defaults, except for the
	/// fallbacks below.
	/// </summary>
	public static DefenceEffect Convert(IJsonWrapper input)
	{
		var ret = new DefenceEffect();
		if (input.TryGetData("ID", out var element))
		{
			ret.ID = element.GetInt();
		}

		if (input.TryGetData("EffectType", out element))
		{
			ret.EffectType = (DefenceEffectType)element.GetInt();
		}

		if (input.TryGetData("TriggerType", out element))
		{
			ret.TriggerType = (DefenceEffectTriggerType)element.GetInt();
		}

		if (input.TryGetData("DamageType", out element))
		{
			ret.DamageType = (BattleDamageType)element.GetInt();
		}
		else
		{
			ret.DamageType = BattleDamageType.Special;
		}

		if (input.TryGetData("Name", out element))
		{
			// A present but null value leaves Name null, unlike Get, which sets empty strings.
			ret.Name = element?.GetString();
		}

		if (input.TryGetData("Desc", out element))
		{
			ret.Desc = element?.GetString();
		}

		if (input.TryGetData("ConditionTrigger", out element))
		{
			ret.ConditionTrigger = element?.GetString();
		}

		if (input.TryGetData("ActionTrigger", out element))
		{
			ret.ActionTrigger = element?.GetString();
		}

		if (input.TryGetData("ModifierID", out element))
		{
			ret.ModifierID = element?.GetString();
		}

		if (input.TryGetData("RequiredLevel", out element))
		{
			ret.RequiredLevel = element.GetInt();
		}


		if (input.TryGetData("Flag", out element))
		{
			ret.Flag = element.GetInt();
		}

		if (input.TryGetData("Cooldown", out element))
		{
			ret.Cooldown = element.GetInt();
		}
		
		// Relies on Cooldown already being read: with no CooldownType key, a Cooldown of 2 gives
		// Round, while 0 keeps the default type.
		if (input.TryGetData("CooldownType", out element))
		{
			ret.CooldownType = (EffectCooldownType)element.GetInt();
		}
		else if (ret.Cooldown > 0)
		{
			ret.CooldownType = EffectCooldownType.Round;
		}

		if (input.TryGetData("TriggerCount", out element))
		{
			ret.TriggerCount = element.GetInt();
		}

		if (input.TryGetData("Probability", out element))
		{
			ret.Probability = (float)element.GetDouble();
		}

		if (input.TryGetData("EffectiveForRealDamage", out element))
		{
			ret.EffectiveForRealDamage = element.GetBoolean();
		}

		if (input.TryGetData("EffectValue", out element))
		{
			ret.EffectValue = VariableValue.Convert(element);
		}

		if (input.TryGetData("ModifierStack", out element))
		{
			ret.ModifierStack = VariableValue.Convert(element);
		}

		if (input.TryGetData("ChokeTexts", out element))
		{
			// A present key always yields a list, which is empty when the value is null.
			ret.ChokeTexts = new List<string>();
			if (element != null)
			{
				foreach (IJsonWrapper item in element)
				{
					ret.ChokeTexts.Add(item.GetString());
				}
			}
		}

		if (input.TryGetData("EffectMsgList", out element))
		{
			ret.EffectMsgList = new List<string>();
			if (element != null)
			{
				foreach (IJsonWrapper item in element)
				{
					ret.EffectMsgList.Add(item.GetString());
				}
			}
		}

		if (input.TryGetData("OptionalResult", out element))
		{
			ret.OptionalResult = (BattleActionResult)element.GetInt();
		}
		else if (input.TryGetData("RequireResult", out element) && element != null)
		{
			foreach (IJsonWrapper item in element)
			{
				ret.OptionalResult = (BattleActionResult)((int)ret.OptionalResult | item.GetInt());
			}
		}

		return ret;
	}

	public void SetModifierId(int id)
	{
		TempModifierId = id;
	}

	public int GetModifierId()
	{
		return TempModifierId;
	}

	/// <summary>
	/// 设置大于0时，使用此值，优先级最高
	/// </summary>
	/// <param name="value"></param>
	public void SetTempProbability(float value)
	{
		TempProbability = value;
	}

	/// <summary>
	/// Turns a 0..1 fraction into a percentage rounded up to two decimals: 0.12345 becomes
	/// CeilToInt(1234.5) = 1235, then 12.35.
	/// </summary>
	public float GetDisplayTempProbability()
	{
		return Mathf.CeilToInt(TempProbability * 10000) / 100f;
	}

	/// <summary>
	/// 设置大于0时，使用此值，优先级最高
	/// </summary>
	/// <param name="value"></param>
	public void SetTempEffectValue(float value)
	{
		TempEffectValue = value;
	}

	/// <summary>
	/// Factor-type effects show as a percentage (0.255 becomes 25.5); other types keep their raw
	/// value rounded up to two decimals (3.141 becomes 3.15).
	/// </summary>
	public float GetDisplayTempEffectValue()
	{
		var config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(EffectType);
		if (config.IsFactorValue)
		{
			return Mathf.CeilToInt(TempEffectValue * 10000) / 100f;
		}
		else
		{
			return Mathf.CeilToInt(TempEffectValue * 100f) / 100f;
		}
	}

	public void SetRageValue(ValueTuple<int, int> value)
	{
		TempRangeValue = value;
	}

	public ValueTuple<int, int> GetRageValue()
	{
		return TempRangeValue;
	}

	public VariableValue GetEffectValue()
	{
		return EffectValue;
	}

	/// <summary>
	/// Reports Cooldown only for Round-type cooldowns; any other type gives 0 and false, even with
	/// a positive Cooldown.
	/// </summary>
	public bool TryGetCooldownRound(out int round)
	{
		if (CooldownType == EffectCooldownType.Round)
		{
			round = Cooldown;
			return true;
		}

		round = 0;
		return false;
	}

	public string GetModifierInfoId()
	{
		return ModifierID;
	}

	public string GetChokeText(int choke)
	{
		// Choke levels are 1-based; zero, a negative level, a level past the list or a null list
		// gives an empty string.
		if (ChokeTexts != null && choke > 0 && ChokeTexts.Count > choke - 1)
		{
			return ChokeTexts[choke - 1];
		}

		return string.Empty;
	}

	/// <summary>
	/// Appends the main description, then one line for each chokepoint index from 1 up to the
	/// chokepoint count that has text. Indexes up to chokeLevel use the first format; higher ones
	/// use the second, which also shows the index. For example, chokeLevel 1 with two chokepoints
	/// shows index 1 as reached and index 2 as not yet reached. ChokeTexts past the chokepoint
	/// count are ignored.
	/// </summary>
	public void GetDesc(MartialSkillInfo martialInfo, int chokeLevel, List<string> texts)
	{
		texts.Add(GetDesc());
		if (martialInfo.ChokepointInfos != null)
		{
			for (int chokeIndex = 1; chokeIndex <= martialInfo.ChokepointInfos.Count; chokeIndex++)
			{
				string chokeText = GetChokeText(chokeIndex);
				if (chokeText.Length > 0)
				{
					chokeText = TextFormater.FormatText(TextFormater.InputTextType.CombatEffect, chokeText, this, null, null);
					if (chokeLevel >= chokeIndex)
					{
						texts.Add(Singleton<LocalizationManager>.Instance.Format("<color=#A4D2BA>·<indent=1em>{0}</indent></color>", chokeText));
					}
					else
					{
						texts.Add(Singleton<LocalizationManager>.Instance.Format("<color=#808080>·<indent=1em>突破瓶颈{0}：{1}</indent></color>", chokeIndex.ToString(), chokeText));
					}
				}
			}
		}
	}

	public string GetDesc()
	{
		return TextFormater.FormatText(TextFormater.InputTextType.CombatEffect, Desc, this, null, null);
	}

	public string GetRandomDefenceDesc()
	{
		// A null list gives an empty string, which ApplyEffect treats as no battle text.
		if (EffectMsgList != null)
		{
			return EffectMsgList.GetRandomValue();
		}

		return string.Empty;
	}

	/// <summary>
	/// Checks run in order: required level, trigger limit, cooldown, same-team caster, result
	/// flags, per-type state, then the condition trigger or a probability roll. The first failure
	/// returns false.
	/// </summary>
	public bool CheckCondition(Context context, int curChoke = -1)
	{
		/// 条件限制
		BattleEntity self = context.GetObjectArg<BattleEntity>(ContextArgType.TargetBattleEntity);
		// The default curChoke of -1 skips this check; curChoke 2 with RequiredLevel 3 fails.
		if (curChoke >= 0 && curChoke < RequiredLevel) return false;
		if (TriggerCount > 0 && self.EffectTriggeredMap.TryGetValue(UniqueID, out int value) && TriggerCount <= value)
			return false;

		if (self.IsEffectOnCooldown(UniqueID)) return false;

		BattleEntity caster = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
		BattleActionResultData resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
		// damageData stays null when no current damage exists; several type checks below reject
		// that case.
		self.TryGetCurrentDamageData(out ReceivedDamageData damageData);

		// A caster on self's team blocks every type; with no caster this check passes.
		if (caster != null && self.Team == caster.Team) return false;

		bool resultSuccess = false;
		if (OptionalResult == BattleActionResult.None)
		{
			resultSuccess = true;
		}
		else if (resultData != null)
		{
			// Passes when any flag overlaps, so a requirement with two flags is met by either one.
			resultSuccess = (resultData.Result & OptionalResult) > 0;
		}

		if (!resultSuccess) return false;

		switch (EffectType)
		{
			case DefenceEffectType.StealMP:
				if (!self.IsAlive) return false;
				if (caster == null || caster.Team == self.Team) return false;
				int casterMP = caster.Chr.GetCurrentValue(CharacterPropertyType.MP);
				// A caster with no MP has nothing to steal.
				if (casterMP == 0) return false;
				break;
			case DefenceEffectType.IgnoreDistanceCounterAttack:
			case DefenceEffectType.CounterAttack:
				// The flag passed to AllowCounterAttack says whether distance is ignored.
				if (caster == null || !self.AllowCounterAttack(caster, EffectType == DefenceEffectType.IgnoreDistanceCounterAttack)) return false;
				break;
			case DefenceEffectType.RecoverHP:
			case DefenceEffectType.RecoverMP:
				if (!self.IsAlive)
					return false;
				break;
			case DefenceEffectType.ChangeConstantDamage:
				// Special damage is changed only when EffectiveForRealDamage is set.
				if (!self.IsAlive || damageData == null || (damageData.DamageType == BattleDamageType.Special && !EffectiveForRealDamage))
					return false;
				break;
			case DefenceEffectType.ChangePercentDamage:
				if (!self.IsAlive || damageData == null || damageData.Damage == 0 || (damageData.DamageType == BattleDamageType.Special && !EffectiveForRealDamage))
					return false;
				break;
			case DefenceEffectType.RecoverHPByDamage:
			case DefenceEffectType.RecoverMPByDamage:
			case DefenceEffectType.DamageConvertToHeal:
			case DefenceEffectType.ReflectDamage:
				if (!self.IsAlive || damageData == null || damageData.Damage == 0)
					return false;
				break;
			case DefenceEffectType.Revive:
			case DefenceEffectType.Undead:
				// Revive and Undead fire only on a dead entity.
				if (self.IsAlive)
					return false;
				break;
			case DefenceEffectType.FatalDamageRedirection:
				// Damage that is already RedirectionDamage is not redirected again. Self must be
				// dead, and the alive count for self's team and ID must be non-zero.
				if (damageData.DamageType == BattleDamageType.RedirectionDamage)
					return false;
				if (self.IsAlive)
					return false;
				if (BattleManager.Instance.GetAliveEntityCount(self.Team, self.ID) == 0)
					return false;
				break;
			case DefenceEffectType.FatalDamageInvalid:
				if (self.IsAlive)
					return false;
				break;
			case DefenceEffectType.AddModifier:
				if (caster == null || caster.Team == self.Team)
					return false;
				break;
			case DefenceEffectType.DoDamage:
				if (caster == null || caster.Team == self.Team)
					return false;
				// A DamageDepth above 1 blocks these damage-dealing types.
				if (self.DamageDepth > 1)
					return false;
				break;
			case DefenceEffectType.DoFactorDamage:
				if (caster == null || caster.Team == self.Team || resultData == null || resultData.TotalDamage == 0)
					return false;
				if (self.DamageDepth > 1)
					return false;
				break;
			case DefenceEffectType.Dodge:
				// A hit marked HitWithoutFail cannot be dodged, and only damaging moves can be
				// dodged.
				if (resultData.HitWithoutFail)
					return false;
				if (!caster.CurrentAction.AtkMoveInfo.IsDamageMove())
					return false;
				break;
			case DefenceEffectType.UnavoidableHit:
			case DefenceEffectType.ChangeDodge:
				if (!caster.CurrentAction.AtkMoveInfo.IsDamageMove())
					return false;
				break;
			default:
				break;
		}

		// When a condition trigger is set, its result is final and no probability is rolled.
		if (!string.IsNullOrEmpty(ConditionTrigger))
		{
			bool conditionResult = SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(ConditionTrigger, false, context, false);
			return conditionResult;
		}

		// Random.value lies in [0,1], so a chance of 0.25 passes about a quarter of rolls.
		if (TempProbability > 0)
		{
			return TempProbability - UnityEngine.Random.value >= 0;
		}

		if (Probability > 0)
		{
			return Probability - UnityEngine.Random.value >= 0;
		}

		return true;
	}

	/// <summary>
	/// Uses TempEffectValue when positive; otherwise it evaluates EffectValue in the context and
	/// clears the context cache afterwards, and a null EffectValue gives 0. The result is clamped
	/// to the config float range, so 1.5 with a range of 0..1 gives 1.
	/// </summary>
	private float GetFloatEffectValue(Context context, DefenceEffectConfig config)
	{
		float effectValue = 0f;
		if (TempEffectValue > 0)
		{
			effectValue = TempEffectValue;
		}
		else if (EffectValue != null)
		{
			effectValue = EffectValue.GetFloatValue(context);
			context.ClearCache();
		}

		effectValue = Mathf.Clamp(effectValue, config.MinFloat, config.MaxFloat);
		return effectValue;
	}

	/// <summary>
	/// Same order as the float version, but a positive TempEffectValue is truncated (2.9 becomes 2)
	/// before being clamped to the int range.
	/// </summary>
	private int GetIntEffectValue(Context context, DefenceEffectConfig config)
	{
		int effectValue = 0;
		if (TempEffectValue > 0)
		{
			effectValue = (int)TempEffectValue;
		}
		else if (EffectValue != null)
		{
			effectValue = EffectValue.GetValue(context);
			context.ClearCache();
		}

		effectValue = Mathf.Clamp(effectValue, config.MinInt, config.MaxInt);
		return effectValue;
	}

	/// <summary>
	/// The trigger count, when limited, and the cooldown are recorded first, so later checks in the
	/// battle see them. Then the text, stack count and received damage are gathered, and the type's
	/// action runs. self is the entity holding the effect; target is the other entity, which loses
	/// MP, takes counter, reflected or effect damage, or has its result data changed.
	/// </summary>
	public void ApplyEffect(BattleEntity self, BattleEntity target, Context context)
	{
		if (TriggerCount > 0)
		{
			self.AddTriggeredCount(this);
		}
		self.SetEffectCooldown(UniqueID, CooldownType, false, Cooldown);

		var config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(EffectType);
		string desc = GetRandomDefenceDesc();

		int modCount = 1;
		if (ModifierStack != null)
		{
			// A null ModifierStack means one stack.
			modCount = Mathf.Clamp(ModifierStack.GetValue(context), 1, 99999);
			context.ClearCache();
		}

		int receivedDamage = 0;
		// receivedDamage stays 0 when there is no current damage data.
		if (self.TryGetCurrentDamageData(out var damageData))
		{
			receivedDamage = damageData.Damage;
		}

		switch (EffectType)
		{
			case DefenceEffectType.StealMP:
				int changeValue = GetIntEffectValue(context, config);
				int casterMP = target.Chr.GetCurrentValue(CharacterPropertyType.MP);
				// The steal is capped at the target's current MP: a value of 50 against 30 MP
				// steals 30.
				if (changeValue > casterMP)
				{
					changeValue = casterMP;
				}

				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				target.ReduceMP(changeValue, true);
				self.RestoreMP(changeValue, false, true);
				break;
			case DefenceEffectType.IgnoreDistanceCounterAttack:
			case DefenceEffectType.CounterAttack:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDescAfterHit(target, self, desc);
				}

				float changeValue2 = GetFloatEffectValue(context, config);
				self.CounterAttack(target, changeValue2);
				break;
			case DefenceEffectType.AddModifier:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				int potency = GetIntEffectValue(context, config);
				// Applies ModifierID to target at target's current turn, with the int value as
				// potency and modCount stacks.
				target.Chr.AddModifier(self.Chr.ID, ModifierID, target.CurrentTurn, potency, modCount);
				break;
			case DefenceEffectType.AddSelfModifier:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				int potency2 = GetIntEffectValue(context, config);
				self.Chr.AddModifier(self.Chr.ID, ModifierID, self.CurrentTurn, potency2, modCount);
				break;
			case DefenceEffectType.RecoverHP:
				float changeValue6 = GetFloatEffectValue(context, config);
				// A fraction of max HP, rounded up: 0.1 of 455 gives 46.
				int addValue2 = Mathf.CeilToInt(self.Chr.GetMaxValue(CharacterPropertyType.HP) * changeValue6);
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				self.RestoreHP(addValue2);
				break;
			case DefenceEffectType.RecoverMP:
				float changeValue7 = GetFloatEffectValue(context, config);
				int addValue3 = Mathf.CeilToInt(self.Chr.GetMaxValue(CharacterPropertyType.MP) * changeValue7);
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				self.RestoreMP(addValue3);
				break;
			case DefenceEffectType.PurgeDebuff:
				int modifierType = GetIntEffectValue(context, config);
				if (desc.Length > 0)
				{
					// The text is formatted here and handed to PurgeModifier instead of being
					// appended; the int value selects the modifier type to purge.
					desc = BattleManager.Instance.FormatBattleDesc(target, self, desc);
				}

				self.Chr.PurgeModifier(modifierType, false, true, desc);
				break;
			case DefenceEffectType.Revive:
				// HP and MP are both set to the same fraction of their maximums, rounded up, so
				// 0.3 of 1000 HP gives 300. Modifier properties refresh after each change.
				float winRatio = GetFloatEffectValue(context, config);

				self.Revive();

				int maxHP = self.Chr.GetMaxValue(CharacterPropertyType.HP);
				int maxMP = self.Chr.GetMaxValue(CharacterPropertyType.MP);
				self.Chr.ChangeStatRawValue(CharacterPropertyType.HP, Mathf.CeilToInt(maxHP * winRatio));
				self.Chr.UpdateModifierProperties(ModifierRefreshType.HPChanged);
				self.Chr.ChangeStatRawValue(CharacterPropertyType.MP, Mathf.CeilToInt(maxMP * winRatio));
				self.Chr.UpdateModifierProperties(ModifierRefreshType.MPChanged);
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				self.Chr.PurgeModifier(int.MaxValue, false, true);
				BattleEntityView fx = BattleManager.Instance.GetEntityViewByID(self.ID);

				EditableAssetsManager.GetNativeFX("Heal.prefab", out NativeFX go);
				BattleManager.Instance.PlayNativeEffectOnEntity(fx.AnimPlayer, go, BattleEffectPosition.SelfBottomSlot, 2);

				// The context is taken from ContextModel, used for the revive event and handed
				// back with Recycle.
				Context reviveContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
				reviveContext.SetObjectArg(ContextArgType.TriggerBattleEntity, self);
				SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.GenericEntityRevive, reviveContext);
				SingletonMonoBehaviour<ContextModel>.Instance.Recycle(reviveContext);
				break;
			case DefenceEffectType.Undead:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				int potency3 = GetIntEffectValue(context, config);
				// Adds one stack of the fixed undead modifier, with the int value as potency,
				// before reviving.
				self.Chr.AddModifier(self.Chr.ID, "buff-undead", self.CurrentTurn, potency3, 1);

				self.Revive();
				break;
			case DefenceEffectType.DoDamage:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				int fixDamage = GetIntEffectValue(context, config);
				target.ReceiveDamage(self, fixDamage, DamageType, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, DamageSourceType.Effect);
				break;
			case DefenceEffectType.DoFactorDamage:
				BattleActionResultData resultData = target.GetResultData(self.ID);
				float factor = GetFloatEffectValue(context, config);
				// Scales the total damage in target's result data for self, rounded up: 120 × 0.25
				// = 30.
				int dFixDamage = Mathf.CeilToInt(resultData.TotalDamage * factor);
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				target.ReceiveDamage(self, dFixDamage, DamageType, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, DamageSourceType.Effect);
				break;
			case DefenceEffectType.DamageConvertToHeal:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				// Heals by the full received damage and sets the damage to zero.
				self.RestoreHP(receivedDamage);
				damageData.Damage = 0;
				break;
			case DefenceEffectType.RecoverHPByDamage:
				float factor2 = GetFloatEffectValue(context, config);
				int hpRestore = Mathf.CeilToInt(receivedDamage * factor2);
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				self.RestoreHP(hpRestore);
				break;
			case DefenceEffectType.RecoverMPByDamage:
				float factor3 = GetFloatEffectValue(context, config);
				int mpRestore = Mathf.CeilToInt(receivedDamage * factor3);
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				self.RestoreMP(mpRestore);
				break;
			case DefenceEffectType.FatalDamageRedirection:
				// Acts only when an entity is found: self revives with at least AliveHP, and that
				// entity takes the full received damage as RedirectionDamage.
				BattleEntity maxHPEnemy = BattleManager.Instance.GetMaxHPAliveEntity(self.Team, self.ID);
				if (maxHPEnemy != null)
				{
					self.Revive();
					if (self.Chr.GetCurrentValue(CharacterPropertyType.HP) < self.AliveHP)
					{
						self.Chr.SetStatRawValue(CharacterPropertyType.HP, self.AliveHP);
					}

					if (desc.Length > 0)
					{
						BattleManager.Instance.AppendBattleDesc(target, self, desc);
					}

					maxHPEnemy.ReceiveDamage(self, receivedDamage, BattleDamageType.RedirectionDamage, damageData.InjuryID, DamageSourceType.Effect);
					EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", self.ID, Custom.Util.SetTextColor("#00ffff", Name));
				}

				break;
			case DefenceEffectType.FatalDamageInvalid:
				self.Revive();
				if (self.Chr.GetCurrentValue(CharacterPropertyType.HP) < self.AliveHP)
				{
					self.Chr.SetStatRawValue(CharacterPropertyType.HP, self.AliveHP);
				}

				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				// While an entity is acting, the blocked amount is queued as battle text on self;
				// otherwise the message goes straight into the battle description.
				if(BattleManager.Instance.IsEntityActing)
				{
					self.AddBattleTextValue(BattleTextType.InvalidFatalDmg, receivedDamage);
				}
				else
				{
					BattleTextInfo textInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleTextInfo(BattleTextType.InvalidFatalDmg);
					BattleManager.Instance.AppendBattleDesc(textInfo.GetBattleMsg(self.Chr.GetName(), receivedDamage));
				}
				EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", self.ID, Custom.Util.SetTextColor("#00ffff", Name));
				break;
			case DefenceEffectType.ChangePercentDamage:
				float per = GetFloatEffectValue(context, config);
				// Damage is reduced by the fraction and rounded up: 100 damage with 0.25 becomes
				// 75.
				damageData.Damage = Mathf.CeilToInt(receivedDamage * (1 - per));
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				break;
			case DefenceEffectType.ChangeConstantDamage:
				int cons = GetIntEffectValue(context, config);
				// A value of zero leaves the damage and the text alone; 80 damage with 30 becomes
				// 50.
				if (cons != 0)
				{
					damageData.Damage = receivedDamage - cons;
					if (desc.Length > 0)
					{
						BattleManager.Instance.AppendBattleDesc(target, self, desc);
					}
				}

				break;
			case DefenceEffectType.Dodge:
				BattleActionResultData resultData2 = target.GetResultData(self.ID);
				// SpecialDodge is set even when the result already has the Dodge flag, and in that
				// case the result and text are left as they are.
				resultData2.SpecialDodge = true;
				if (resultData2.Result.CheckFlag(BattleActionResult.Dodge))
				{
					break;
				}

				// Replaces the result outright, so any other flags are dropped.
				resultData2.Result = BattleActionResult.Dodge;
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				break;
			case DefenceEffectType.ChangeDodge:
				float dodge = GetFloatEffectValue(context, config);
				BattleActionResultData resultData3 = target.GetResultData(self.ID);
				// Adds to any extra dodge already in target's result data.
				resultData3.ExtraDodge += dodge;
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				break;
			case DefenceEffectType.UnavoidableHit:
				BattleActionResultData resultData4 = target.GetResultData(self.ID);
				resultData4.HitWithoutFail = true;
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				break;
			case DefenceEffectType.ReflectDamage:
				if (target == null)
				{
					break;
				}

				float defenceRatio = GetFloatEffectValue(context, config);
				int selfReceive;
				// The hit is split: damage is set to the rounded-up (1 - ratio) part, and
				// selfReceive, the rest, is dealt to target. For example, 100 with 0.25 keeps 75
				// and deals 25.
				if (damageData.DamageType != BattleDamageType.Special || EffectiveForRealDamage)
				{
					damageData.Damage = Mathf.CeilToInt(receivedDamage * (1 - defenceRatio));
					selfReceive = receivedDamage - damageData.Damage;
					if (selfReceive == 0)
					{
						break;
					}
				}
				else //真实伤害的话自身免伤不生效
				{
					// Special damage without EffectiveForRealDamage stays in full on self, while
					// target is still dealt the computed share.
					int tempReal = Mathf.CeilToInt(receivedDamage * (1 - defenceRatio));
					selfReceive = receivedDamage - tempReal;
					if (selfReceive == 0)
					{
						break;
					}
				}

				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				target.ReceiveDamage(self, selfReceive, DamageType, damageData.InjuryID, DamageSourceType.Effect);
				break;
			case DefenceEffectType.DamageLimit:
				if (target == null)
				{
					break;
				}

				float ratio = GetFloatEffectValue(context, config);
				// Keeps the lower of the current InjuryRatio and the new ratio.
				if (ratio < self.InjuryRatio)
				{
					self.InjuryRatio = ratio;
				}

				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				break;
			default:
				if (desc.Length > 0)
				{
					BattleManager.Instance.AppendBattleDesc(target, self, desc);
				}

				break;
		}

		// Reached after every type, including those that break early; nothing runs when no trigger
		// resolves.
		Trigger actTrigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(ActionTrigger);
		if (actTrigger != null)
		{
			SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteAction(actTrigger, context);
		}
	}
}

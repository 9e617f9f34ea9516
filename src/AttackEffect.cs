/*
 * Defines a configurable combat effect for martial moves: Convert builds one from JSON,
 * CheckCondition decides whether it fires for the caster and target held in a Context, and
 * ApplyEffect then writes its result into the caster's per-target BattleActionResultData, the
 * caster's current action, characters' modifiers or equipment. The effect's strength comes from
 * EffectValue evaluated against the Context, unless a positive temporary value was set through
 * SetTempEffectValue, and the two value helpers clamp it to the range in the AttackEffectConfig
 * for the EffectType. Each instance gets its own UniqueID, which keys the caster's cooldown
 * record, so CheckCondition rejects the effect while the cooldown that ApplyEffect starts is
 * running. The Temp setters hold per-use overrides; the temporary probability and effect value
 * feed both the checks and the display getters.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class AttackEffect : ICombatEffect
{
    /// <summary>
    /// Configuration identifier read from JSON; the logic here does not use it, unlike UniqueID,
    /// which keys cooldowns.
    /// </summary>
    public int ID;
    /// <summary>
    /// Selects the config fetched from MartialSkillModel and the branch taken in both
    /// CheckCondition and ApplyEffect.
    /// </summary>
    public AttackEffectType EffectType;
    /// <summary>
    /// Moment the effect fires; ApplyEffect maps it to a flag bit and checks that bit against the
    /// config.
    /// </summary>
    public AttackEffectTriggerType TriggerType;
    public string Name;
    public string Desc;
    /// <summary>
    /// Name of a trigger whose evaluation, when set, replaces the probability roll in
    /// CheckCondition.
    /// </summary>
    public string ConditionTrigger;
    /// <summary>
    /// Name of a trigger run at the end of every ApplyEffect call that gets past the trigger-type
    /// check, whatever the EffectType.
    /// </summary>
    public string ActionTrigger;
    public string ModifierID;
    /// <summary>
    /// Minimum chokepoint level; CheckCondition rejects the effect when a non-negative current
    /// level is below it.
    /// </summary>
    public int RequiredLevel;
    public int Flag;
    /// <summary>
    /// Chance on the same 0..1 scale as Random.value; 0 or less means no roll, so with no trigger
    /// and no temporary chance the effect passes that step.
    /// </summary>
    public float Probability;
    /// <summary>
    /// When true, damage factor changes are appended to the Independent*DamageFactors lists instead
    /// of being summed into the Extra*DamageFactor fields.
    /// </summary>
    public bool IsIndependentMultiplier;
    public EffectCooldownType CooldownType;
    /// <summary>
    /// Length passed with CooldownType when ApplyEffect starts the cooldown.
    /// </summary>
    public int Cooldown;
    /// <summary>
    /// Per-chokepoint texts; chokepoint 1 is stored at position 0.
    /// </summary>
    public List<string> ChokeTexts;
    public List<string> EffectMsgList;
    /// <summary>
    /// Bit mask of BattleActionResult flags; a nonzero mask requires the stored result against the
    /// target to share at least one bit with it.
    /// </summary>
    public BattleActionResult OptionalResult;
    /// <summary>
    /// Action types allowed to trigger the effect; a null or empty list makes CheckCondition fail
    /// every time.
    /// </summary>
    public List<BattleActionType> RequireAction;
    public VariableValue EffectValue;
    /// <summary>
    /// Optional stack count for added modifiers; null means a stack of 1.
    /// </summary>
    public VariableValue ModifierStack = null;

    /// <summary>
    /// Per-use overrides set from outside; TempProbability and TempEffectValue take precedence over
    /// the configured values only when greater than zero.
    /// </summary>
    private int TempModifierId;
    private float TempProbability;
    private float TempEffectValue;
    private (int, int) TempRangeValue;
    /// <summary>
    /// Sequence number taken from MartialSkillModel.NextEffectID at construction, so every
    /// instance, even two built from the same config entry, has its own cooldown key.
    /// </summary>
    private int UniqueID;

    public AttackEffect()
    {
        UniqueID = MartialSkillModel.NextEffectID++;
    }

    /// <summary>
    /// Builds a blank effect for new entries: the first of the sorted effect types, an EffectValue
    /// holding an empty string, and empty Name and Desc instead of null.
    /// </summary>
    public static AttackEffect Get()
    {
        return new AttackEffect
        {
            EffectType = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.SortedAttackEffectTypes[0],
            EffectValue = new VariableValue { value = string.Empty },
            Name = string.Empty,
            Desc = string.Empty,
        };
    }

    /// <summary>
    /// Reads an effect from a JSON wrapper. Each key is optional and a missing key leaves the field
    /// at its default, except TriggerType, CooldownType and OptionalResult, which fall back to
    /// other keys or derived values.
    /// </summary>
    public static AttackEffect Convert(IJsonWrapper input)
    {
        AttackEffect effect = new AttackEffect();

        IJsonWrapper temp;
        // TryGetData reports whether the key exists, but a present key may still carry a null
        // wrapper; the string fields allow for that with ?. and the lists test it explicitly.
        if (input.TryGetData("ID", out temp))
        {
            effect.ID = temp.GetInt();
        }
        if (input.TryGetData("Name", out temp))
        {
            effect.Name = temp?.GetString();
        }
        if (input.TryGetData("Desc", out temp))
        {
            effect.Desc = temp?.GetString();
        }
        if (input.TryGetData("EffectType", out temp))
        {
            effect.EffectType = (AttackEffectType)temp.GetInt();
        }
        // TriggerType takes priority; otherwise the boolean TriggerOnMoveStart key maps true to
        // OnMoveStart and false to OnMoveCast, and with neither key the effect fires on
        // OnMoveCast.
        if (input.TryGetData("TriggerType", out temp))
        {
            effect.TriggerType = (AttackEffectTriggerType)temp.GetInt();
        }
        else if (input.TryGetData("TriggerOnMoveStart", out temp))
        {
            // 兼容旧代码，已经配了的TriggerOnMoveStart字段
            if (temp.GetBoolean() == true)
            {
                effect.TriggerType = AttackEffectTriggerType.OnMoveStart;
            }
            else
            {
                effect.TriggerType = AttackEffectTriggerType.OnMoveCast;
            }
        }
        else
        {
            effect.TriggerType = AttackEffectTriggerType.OnMoveCast;
        }
        
        if (input.TryGetData("ConditionTrigger", out temp))
        {
            effect.ConditionTrigger = temp?.GetString();
        }
        if (input.TryGetData("ActionTrigger", out temp))
        {
            effect.ActionTrigger = temp?.GetString();
        }
        if (input.TryGetData("ModifierID", out temp))
        {
            effect.ModifierID = temp?.GetString();
        }
        if (input.TryGetData("IsIndependentMultiplier", out temp))
        {
            effect.IsIndependentMultiplier = temp.GetBoolean();
        }
        if (input.TryGetData("RequiredLevel", out temp))
        {
            effect.RequiredLevel = temp.GetInt();
        }
        if (input.TryGetData("Flag", out temp))
        {
            effect.Flag = temp.GetInt();
        }
        // Cooldown is read before CooldownType so that the fallback below can test it.
        if (input.TryGetData("Cooldown", out temp))
        {
            effect.Cooldown = temp.GetInt();
        }
        // Without a CooldownType key, a positive Cooldown implies a round-based cooldown, e.g.
        // Cooldown 2 gives Round with length 2; a Cooldown of 0 leaves the enum default.
        if (input.TryGetData("CooldownType", out temp))
        {
            effect.CooldownType = (EffectCooldownType)temp.GetInt();
        }
        else if (effect.Cooldown > 0)
        {
            // 旧数据
            effect.CooldownType = EffectCooldownType.Round;
        }
        if (input.TryGetData("Probability", out temp))
        {
            effect.Probability = (float)temp.GetDouble();
        }
        if (input.TryGetData("ChokeTexts", out temp))
        {
            // A present ChokeTexts key always produces a list, empty when its value is null; an
            // absent key leaves the field null, which GetChokeText handles.
            effect.ChokeTexts = new List<string>();
            if (temp != null)
            {
                foreach (IJsonWrapper item in temp)
                {
                    effect.ChokeTexts.Add(item.GetString());
                }
            }
        }
        if (input.TryGetData("EffectMsgList", out temp))
        {
            effect.EffectMsgList = new List<string>();
            if (temp != null)
            {
                foreach (IJsonWrapper item in temp)
                {
                    effect.EffectMsgList.Add(item.GetString());
                }
            }
        }
        // A single integer OptionalResult key wins; otherwise each integer in the RequireResult
        // array is ORed in, so [1, 4] yields the mask 5.
        if (input.TryGetData("OptionalResult", out temp))
        {
            effect.OptionalResult = (BattleActionResult)temp.GetInt();
        }
        else if (input.TryGetData("RequireResult", out temp))
        {
            if (temp != null)
            {
                foreach (IJsonWrapper item in temp)
                {
                    // Starts from the enum default and ORs each array entry into the mask.
                    effect.OptionalResult = (BattleActionResult)((int)effect.OptionalResult | item.GetInt());
                }
            }
        }
        // Unlike the text lists, a null RequireAction value leaves the field null, which makes
        // CheckCondition fail.
        if (input.TryGetData("RequireAction", out temp))
        {
            if (temp != null)
            {
                effect.RequireAction = new List<BattleActionType>();
                foreach (IJsonWrapper item in temp)
                {
                    effect.RequireAction.Add((BattleActionType)item.GetInt());
                }
            }
        }
        if (input.TryGetData("EffectValue", out temp))
        {
            effect.EffectValue = VariableValue.Convert(temp);
        }
        // ModifierStack stays null when absent, which ApplyEffect treats as a stack of 1.
        if (input.TryGetData("ModifierStack", out temp))
        {
            effect.ModifierStack = VariableValue.Convert(temp);
        }

        return effect;
    }

    public void SetModifierId(int id)
    {
        TempModifierId = id;
    }

    /// <summary>
    /// Returns whatever SetModifierId last stored, 0 before any call.
    /// </summary>
    public int GetModifierId()
    {
        return TempModifierId;
    }

    public void SetTempProbability(float value)
    {
        TempProbability = value;
    }

    /// <summary>
    /// Turns the 0..1 temporary chance into a percentage rounded up to two decimals: 0.12345
    /// becomes ceil(1234.5) / 100 = 12.35.
    /// </summary>
    public float GetDisplayTempProbability()
    {
        return Mathf.CeilToInt(TempProbability * 10000) / 100f;
    }

    public void SetTempEffectValue(float value)
    {
        TempEffectValue = value;
    }

    /// <summary>
    /// Formats the temporary value according to the config: factor values become a percentage
    /// rounded up to two decimals, e.g. 0.5 gives 50, while other values are rounded up to two
    /// decimals, e.g. 3.141 gives ceil(314.1) / 100 = 3.15.
    /// </summary>
    public float GetDisplayTempEffectValue()
    {
        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(EffectType);
        if (config.IsFactorValue)
        {
            return Mathf.CeilToInt(TempEffectValue * 10000) / 100f;
        }
        else
        {
            return Mathf.CeilToInt(TempEffectValue * 100) / 100f;
        }
    }

    /// <summary>
    /// Stored as given and returned unchanged by GetRageValue; nothing else here reads it.
    /// </summary>
    public void SetRageValue((int, int) value)
    {
        TempRangeValue = value;
    }

    public (int, int) GetRageValue()
    {
        return TempRangeValue;
    }

    public VariableValue GetEffectValue()
    {
        return EffectValue;
    }

    /// <summary>
    /// Reports a cooldown length only for round-based cooldowns; any other type gives false with
    /// round 0, even when Cooldown is set.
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

    /// <summary>
    /// choke is a 1-based chokepoint level: 1 reads index 0, while 0, negative values or levels
    /// past the list give an empty string.
    /// </summary>
    public string GetChokeText(int choke)
    {
        if (ChokeTexts != null && choke > 0 && ChokeTexts.Count > choke - 1)
        {
            return ChokeTexts[choke - 1];
        }
        return string.Empty;
    }

    /// <summary>
    /// Appends the formatted description, then one line for each chokepoint of the skill that has a
    /// nonempty text at that level.
    /// </summary>
    public void GetDesc(MartialSkillInfo martialInfo, int chokeLevel, List<string> texts)
    {
        texts.Add(GetDesc());

        if (martialInfo.ChokepointInfos != null)
        {
            // i runs from 1 to ChokepointInfos.Count to match GetChokeText's 1-based numbering;
            // when the skill has more chokepoints than texts, the missing levels are skipped.
            for (int i = 1; i <= martialInfo.ChokepointInfos.Count; ++i)
            {
                string choke = GetChokeText(i);
                if (choke.Length > 0)
                {
                    choke = TextFormater.FormatText(TextFormater.InputTextType.CombatEffect, choke, this);
                    // Levels up to chokeLevel count as reached and use the first colour; higher
                    // levels use the other colour and also show their level number i before the
                    // text.
                    if (chokeLevel >= i)
                    {
                        texts.Add(Singleton<LocalizationManager>.Instance.Format("<color=#A4D2BA>·<indent=1em>{0}</indent></color>", choke));
                    }
                    else
                    {
                        texts.Add(Singleton<LocalizationManager>.Instance.Format("<color=#808080>·<indent=1em>突破瓶颈{0}：{1}</indent></color>", i.ToString(), choke));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Formats Desc as a combat-effect text and passes this effect as the source of the formatting.
    /// </summary>
    public string GetDesc()
    {
        return TextFormater.FormatText(TextFormater.InputTextType.CombatEffect, Desc, this);
    }

    /// <summary>
    /// Picks one hit message at random, or an empty string when there is no list; ApplyEffect tests
    /// desc.Length before appending the message.
    /// </summary>
    public string GetRandomHitDesc()
    {
        if (EffectMsgList != null)
        {
            return EffectMsgList.GetRandomValue();
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Runs the checks in a fixed order and returns false at the first one that fails: chokepoint
    /// level, action kind, config requirements, cooldown, result mask, allowed actions, per-type
    /// rules, and last the trigger or probability roll, so the random roll is only made once
    /// everything else passes.
    /// </summary>
    public bool CheckCondition(Context context, int curChoke = -1)
    {
        // The default curChoke of -1 skips the level test; e.g. curChoke 2 with RequiredLevel 3
        // fails.
        if (curChoke >= 0 && curChoke < RequiredLevel)
        {
            return false;
        }
        // The target may be null; the RequireTarget flag and the result-mask check both handle
        // that case.
        BattleEntity self = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        BattleEntity target = context.GetObjectArg<BattleEntity>(ContextArgType.TargetBattleEntity);

        // Common actions never trigger these effects.
        if (self.CurrentAction.ActionType == BattleActionType.CommonAction)
        {
            return false;
        }

        // 不满足配置条件
        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(EffectType);
        if (config.IsDamageActionRequired && !self.CurrentAction.AtkMoveInfo.IsDamageMove())
        {
            return false;
        }
        if (config.RequireTarget && target == null)
        {
            return false;
        }

        // CD中不能触发
        if (self.IsEffectOnCooldown(UniqueID))
        {
            return false;
        }

        // 目标结果是否满足
        bool requireResult = true;
        // With a mask set, the stored result against the target must share a bit with it, e.g. a
        // mask of Critical passes only when data.Result carries that flag; with no target, this
        // check is skipped.
        if (OptionalResult != 0 && target != null)
        {
            BattleActionResultData data = self.GetResultData(target.ID);
            requireResult = (data.Result & OptionalResult) > 0;
        }
        if (!requireResult)
        {
            return false;
        }

        bool requireAction = false;
        // A null or empty list leaves requireAction false, so the effect fails; otherwise at least
        // one listed type must equal the current action type.
        if (RequireAction == null || RequireAction.Count == 0)
        {
            requireAction = false;
        }
        else
        {
            foreach (BattleActionType type in RequireAction)
            {
                if (self.CurrentAction.ActionType == type)
                {
                    requireAction = true;
                    break;
                }
            }
        }
        if (!requireAction)
        {
            return false;
        }

        switch (EffectType)
        {
            // A combo needs a single damaging move of a martial action that is not already
            // comboing or chasing, and a caster free of CannotCombo.
            case AttackEffectType.Combo:
                if (self.CurrentAction.ActionType != BattleActionType.Martial)
                {
                    return false;
                }
                if (!self.CurrentAction.AtkMoveInfo.IsDamageMove())
                {
                    return false;
                }
                if (self.CurrentAction.MultiMove)
                {
                    return false;
                }
                if (self.CurrentAction.IsComboEffecting || self.CurrentAction.IsChaseEffecting)
                {
                    return false;
                }
                if (self.Chr.IsStateEffective(ModifierState.CannotCombo))
                {
                    return false;
                }
                break;

            // Additional attacks exclude counterattacks; for martial actions the move must be a
            // single damaging move of an attack-type skill, and none may fire while a combo or
            // chase is in effect, a normal chase or combo count is set, or the caster is under
            // NoAdditionalAttack.
            case AttackEffectType.AdditionalAttack:
                if (self.CurrentAction.ActionType == BattleActionType.CounterAttack)
                {
                    return false;
                }
                if (self.CurrentAction.ActionType == BattleActionType.Martial)
                {
                    if (!self.CurrentAction.AtkMoveInfo.IsDamageMove())
                    {
                        return false;
                    }
                    if (self.CurrentAction.MultiMove)
                    {
                        return false;
                    }
                    // The skill-type info of the move decides whether the skill counts as an
                    // attack type.
                    MartialSkillTypeInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(self.CurrentAction.AtkMoveInfo.SkillType);
                    if (!info.IsAttackType)
                    {
                        return false;
                    }
                }
                if (self.CurrentAction.IsComboEffecting || self.CurrentAction.IsChaseEffecting)
                {
                    return false;
                }
                if (self.NormalChaseCount > 0)
                {
                    return false;
                }
                if (self.CurrentAction.ComboCount > 0)
                {
                    return false;
                }
                if (self.Chr.IsStateEffective(ModifierState.NoAdditionalAttack))
                {
                    return false;
                }
                break;

            // Weapon damage needs the target to hold a weapon with known item info that is not
            // gloves and lacks the NoDamaged attribute; ApplyEffect reads that weapon again
            // without repeating these tests.
            case AttackEffectType.DamageWeapon:
                if (!target.Chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out ItemData weapon))
                {
                    return false;
                }
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(weapon.InfoID, out ItemInfo itemInfo))
                {
                    return false;
                }
                if (itemInfo.SubType == (int)ItemSubType.Gloves)
                {
                    return false;
                }
                if (itemInfo.CheckAttributes(ItemInfoAttributes.NoDamaged))
                {
                    return false;
                }
                break;

            // These damage changes do not apply to moves carrying the Special move effect.
            case AttackEffectType.ChangeDamageFactor:
            case AttackEffectType.EnhanceDamageConstant:
            case AttackEffectType.ChangeWaigongDamageFactor:
            case AttackEffectType.ChangeNeigongDamageFactor:
                if (self.CurrentAction.AtkMoveInfo.CheckEffectType(MoveEffectType.Special))
                {
                    return false;
                }
                break;

            // Critical damage changes need a stored result for the target that already carries the
            // Critical flag.
            case AttackEffectType.ChangeCriticalDamage:
            case AttackEffectType.LockCriticalDamage:
                BattleActionResultData data_r = self.GetResultData(target.ID);
                if (data_r == null || !Extension.CheckFlag(data_r.Result, BattleActionResult.Critical))
                {
                    return false;
                }
                break;

            // Forcing a crit needs both the martial data and the move to allow crits, no
            // CannotCrit on the caster, no AvoidCrit on the target, and positive move damage
            // against it.
            case AttackEffectType.CriticalAttack:
                if (!self.CurrentAction.AtkMartialData.AllowCriticalHit())
                {
                    return false;
                }
                if (!self.CurrentAction.AtkMoveInfo.AllowCriticalHit())
                {
                    return false;
                }
                if (self.Chr.IsStateEffective(ModifierState.CannotCrit) || target.Chr.IsStateEffective(ModifierState.AvoidCrit))
                {
                    return false;
                }
                BattleActionResultData data_c = self.GetResultData(target.ID);
                if (data_c.MoveDamage <= 0)
                {
                    return false;
                }
                break;

            // Same tests as CriticalAttack, except that the target's AvoidCrit state is not
            // checked.
            case AttackEffectType.MustBeCritical:
                if (!self.CurrentAction.AtkMartialData.AllowCriticalHit())
                {
                    return false;
                }
                if (!self.CurrentAction.AtkMoveInfo.AllowCriticalHit())
                {
                    return false;
                }
                if (self.Chr.IsStateEffective(ModifierState.CannotCrit))
                {
                    return false;
                }
                BattleActionResultData data_m = self.GetResultData(target.ID);
                if (data_m.MoveDamage <= 0)
                {
                    return false;
                }
                break;

            case AttackEffectType.IgnoreShield:
                if (!target.Chr.HasShield())
                {
                    return false;
                }
                break;
        }

        // 触发条件
        if (!string.IsNullOrEmpty(ConditionTrigger))
        {
            return SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(ConditionTrigger, false, context, false);
        }
        else if (TempProbability > 0)
        {
            return (TempProbability - UnityEngine.Random.value) >= 0;
        }
        else if (Probability > 0)
        {
            return (Probability - UnityEngine.Random.value) >= 0;
        }
        // With no trigger and no positive chance, the effect always fires.
        return true;
    }

    /// <summary>
    /// A positive TempEffectValue takes precedence over EffectValue; otherwise EffectValue is
    /// evaluated against the context, and the context cache is cleared so the next evaluation
    /// starts from an empty cache. Every path, including the default of 0, ends clamped to
    /// MinFloat..MaxFloat, e.g. 1.8 with a maximum of 1.5 gives 1.5.
    /// </summary>
    private float GetFloatEffectValue(Context context, AttackEffectConfig config)
    {
        float value = 0;
        if (TempEffectValue > 0)
        {
            value = TempEffectValue;
        }
        else if (EffectValue != null)
        {
            value = EffectValue.GetFloatValue(context);
            context.ClearCache();
        }
        value = Mathf.Clamp(value, config.MinFloat, config.MaxFloat);
        return value;
    }

    /// <summary>
    /// Integer counterpart: a positive temporary value is truncated, so 2.9 becomes 2, before
    /// clamping to MinInt..MaxInt.
    /// </summary>
    private int GetIntEffectValue(Context context, AttackEffectConfig config)
    {
        int value = 0;
        if (TempEffectValue > 0)
        {
            value = (int)TempEffectValue;
        }
        else if (EffectValue != null)
        {
            value = EffectValue.GetValue(context);
            context.ClearCache();
        }
        value = Mathf.Clamp(value, config.MinInt, config.MaxInt);
        return value;
    }

    /// <summary>
    /// Applies an effect that CheckCondition accepted. The cooldown starts first, before any other
    /// test, so it runs even when the config then rejects the trigger type and nothing else
    /// happens.
    /// </summary>
    public void ApplyEffect(BattleEntity self, BattleEntity target, Context context)
    {
        self.SetEffectCooldown(UniqueID, CooldownType, true, Cooldown);

        // The trigger type maps to a flag bit, and the config must include every bit of it in
        // RequireAttackTriggerType; otherwise the method returns before both the effect and the
        // ActionTrigger run.
        AttackEffectTriggerTypeFlag flag = (AttackEffectTriggerTypeFlag)SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.AttackEffectTriggerTypeFlagMap[(int)TriggerType];
        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(EffectType);
        if ((config.RequireAttackTriggerType & flag) != flag)
        {
            return;
        }

        // data is the result against one target; with no target it stays null, and several cases
        // below then apply the change to every entry of self.ResultMap instead. Cases that use
        // data directly depend on a target being given.
        BattleActionResultData data = null;
        if (target != null)
        {
            data = self.GetResultData(target.ID);
        }

        string desc = GetRandomHitDesc();

        // Evaluated once for both modifier cases and clamped to 1..99999, e.g. an evaluated 0
        // becomes 1.
        int stack = 1;
        if (ModifierStack != null)
        {
            stack = Mathf.Clamp(ModifierStack.GetValue(context), 1, 99999);
            context.ClearCache();
        }

        // Most cases append the random hit message before or after their change; the purge cases
        // pass it to the callee instead, and StealBuff does not use it.
        switch (EffectType)
        {
            // Additive mode adds the value to both the Waigong and Neigong extra factors, e.g. two
            // +0.2 effects give +0.4; independent mode appends each value to both lists instead.
            case AttackEffectType.ChangeDamageFactor:
                float factorChange = GetFloatEffectValue(context, config);
                if (data != null)
                {
                    if (IsIndependentMultiplier)
                    {
                        data.IndependentWaigongDamageFactors.Add(factorChange);
                        data.IndependentNeigongDamageFactors.Add(factorChange);
                    }
                    else
                    {
                        data.ExtraWaigongDamageFactor += factorChange;
                        data.ExtraNeigongDamageFactor += factorChange;
                    }
                }
                else
                {
                    // ResultMap holds one result per target id, and every entry gets the same
                    // change.
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        if (IsIndependentMultiplier)
                        {
                            kv.Value.IndependentWaigongDamageFactors.Add(factorChange);
                            kv.Value.IndependentNeigongDamageFactors.Add(factorChange);
                        }
                        else
                        {
                            kv.Value.ExtraWaigongDamageFactor += factorChange;
                            kv.Value.ExtraNeigongDamageFactor += factorChange;
                        }
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ChangeCritRate:
                float critChange = GetFloatEffectValue(context, config);
                if (data != null)
                {
                    data.ExtraCritRate += critChange;
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.ExtraCritRate += critChange;
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            // Uses data directly; for this type, CheckCondition requires a stored critical result
            // for the target.
            case AttackEffectType.ChangeCriticalDamage:
                data.ExtraCriticalDamage += GetFloatEffectValue(context, config);
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            // Overwrites rather than adds, so the last lock applied wins.
            case AttackEffectType.LockCriticalDamage:
                float lockCriticalRate = GetFloatEffectValue(context, config);
                data.LockedCriticalDamage = lockCriticalRate;
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ChangeWaigongDamageFactor:
                float waigongChange = GetFloatEffectValue(context, config);
                if (data != null)
                {
                    if (IsIndependentMultiplier)
                    {
                        data.IndependentWaigongDamageFactors.Add(waigongChange);
                    }
                    else
                    {
                        data.ExtraWaigongDamageFactor += waigongChange;
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        if (IsIndependentMultiplier)
                        {
                            kv.Value.IndependentWaigongDamageFactors.Add(waigongChange);
                        }
                        else
                        {
                            kv.Value.ExtraWaigongDamageFactor += waigongChange;
                        }
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ChangeNeigongDamageFactor:
                float neigongChange = GetFloatEffectValue(context, config);
                if (data != null)
                {
                    if (IsIndependentMultiplier)
                    {
                        data.IndependentNeigongDamageFactors.Add(neigongChange);
                    }
                    else
                    {
                        data.ExtraNeigongDamageFactor += neigongChange;
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        if (IsIndependentMultiplier)
                        {
                            kv.Value.IndependentNeigongDamageFactors.Add(neigongChange);
                        }
                        else
                        {
                            kv.Value.ExtraNeigongDamageFactor += neigongChange;
                        }
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ReduceMP:
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                // Adds a flat MP loss to the result against the target.
                data.LostMP += GetIntEffectValue(context, config);
                break;

            case AttackEffectType.ReduceMPFactor:
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                // Scales by the target's max MP and rounds up: 0.1 against 455 max MP loses
                // ceil(45.5) = 46.
                data.LostMP += Mathf.CeilToInt(GetFloatEffectValue(context, config) * target.Chr.GetMaxValue(CharacterPropertyType.MP));
                break;

            case AttackEffectType.AddModifier:
                // The modifier goes onto PostTargetModifierList rather than onto the target at
                // once, with the effect value as its duration.
                PerformModifier modifier = BattleManager.Instance.GetPerformModifier();
                modifier.InfoID = ModifierID;
                modifier.Duration = GetIntEffectValue(context, config);
                modifier.Stack = stack;
                data.PostTargetModifierList.Add(modifier);
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.RemoveSelfModifier:
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                self.Chr.RemoveModifier(ModifierID, true);
                break;

            case AttackEffectType.Combo:
                // Combo clears all pending additional-attack counts, then can only raise
                // ComboCount: a value of 2 over a current 3 changes nothing and shows no message.
                self.CurrentAction.AdditionalAttackCountMap.Clear();
                int comboCount =  GetIntEffectValue(context, config);
                if (comboCount > self.CurrentAction.ComboCount)
                {
                    self.CurrentAction.ComboCount = comboCount;
                    if (desc.Length > 0) BattleManager.Instance.AppendBattleDescAfterHit(desc);
                }
                break;

            // Counts are stored per target and only ever raised; with no single target, each
            // current target is raised, and the message is shown once if any entry changed.
            case AttackEffectType.AdditionalAttack:
                int totalAttackCount = GetIntEffectValue(context, config);
                if (target != null)
                {
                    int attackCount = 0;
                    self.CurrentAction.AdditionalAttackCountMap.TryGetValue(target.ID, out attackCount);
                    if (totalAttackCount > attackCount)
                    {
                        self.CurrentAction.AdditionalAttackCountMap[target.ID] = totalAttackCount;
                        if (desc.Length > 0) BattleManager.Instance.AppendBattleDescAfterHit(desc);
                    }
                }
                else
                {
                    bool find = false;
                    foreach (BattleEntity entity in self.CurrentAction.Targets)
                    {
                        int attackCount = 0;
                        self.CurrentAction.AdditionalAttackCountMap.TryGetValue(entity.ID, out attackCount);
                        if (totalAttackCount > attackCount)
                        {
                            self.CurrentAction.AdditionalAttackCountMap[entity.ID] = totalAttackCount;
                            find = true;
                        }
                    }
                    if (find)
                    {
                        if (desc.Length > 0) BattleManager.Instance.AppendBattleDescAfterHit(desc);
                    }
                }
                break;

            // The count and the result data go to MartialSkillModel.StealBuff; the hit message is
            // not used here.
            case AttackEffectType.StealBuff:
                SingletonMonoBehaviour<MartialSkillModel>.Instance.StealBuff(self, target, GetIntEffectValue(context, config), data);
                break;

            case AttackEffectType.AddSelfModifier:
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                // When triggered at move end the self modifier is added at once; otherwise it is
                // queued in PostModifierList and applied later.
                if (TriggerType == AttackEffectTriggerType.OnMoveOver)
                {
                    self.Chr.AddModifier(self.Chr.ID, ModifierID, self.CurrentTurn, GetIntEffectValue(context, config), stack);
                }
                else
                {
                    modifier = BattleManager.Instance.GetPerformModifier();
                    modifier.InfoID = ModifierID;
                    modifier.Duration = GetIntEffectValue(context, config);
                    modifier.Stack = stack;
                    self.PostModifierList.Add(modifier);
                }
                break;

            case AttackEffectType.RecoverHP:
                // Heals a fraction of max HP rounded up, e.g. 0.15 of 1000 gives 150, and 0.15 of
                // 999 gives ceil(149.85) = 150.
                int hp = Mathf.CeilToInt(self.Chr.GetMaxValue(CharacterPropertyType.HP) * GetFloatEffectValue(context, config));
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                self.RestoreHP(hp);
                break;

            case AttackEffectType.RecoverMP:
                int mp = Mathf.CeilToInt(self.Chr.GetMaxValue(CharacterPropertyType.MP) * GetFloatEffectValue(context, config));
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                self.RestoreMP(mp);
                break;

            case AttackEffectType.EnhanceDamageConstant:
                // In the loop, GetIntEffectValue runs once per result entry, so EffectValue is
                // evaluated separately for each target; the extra-damage cases below work the same
                // way.
                if (data != null)
                {
                    data.ExtraDamage += GetIntEffectValue(context, config);
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.ExtraDamage += GetIntEffectValue(context, config);
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ExtraWaigongDamage:
                if (data != null)
                {
                    data.ExtraWaigongDamage += GetIntEffectValue(context, config);
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.ExtraWaigongDamage += GetIntEffectValue(context, config);
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ExtraNeigongDamage:
                if (data != null)
                {
                    data.ExtraNeigongDamage += GetIntEffectValue(context, config);
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.ExtraNeigongDamage += GetIntEffectValue(context, config);
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ExtraSpecialDamage:
                if (data != null)
                {
                    data.ExtraSpecialDamage += GetIntEffectValue(context, config);
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.ExtraSpecialDamage += GetIntEffectValue(context, config);
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.ExtraPoisonDamage:
                if (data != null)
                {
                    data.ExtraPoisonDamage += GetIntEffectValue(context, config);
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.ExtraPoisonDamage += GetIntEffectValue(context, config);
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            // The purge cases pass desc to PurgeModifier instead of appending it; the two calls
            // differ in their first boolean argument.
            case AttackEffectType.PurgeSelfDebuff:
                self.Chr.PurgeModifier(GetIntEffectValue(context, config), false, true, desc);
                break;

            case AttackEffectType.PurgeBuff:
                target.Chr.PurgeModifier(GetIntEffectValue(context, config), true, true, desc);
                break;

            case AttackEffectType.RecoverMPFromDamage:
                data.GainMPFactor += GetFloatEffectValue(context, config);
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.RecoverHPFromDamage:
                data.GainHPFactor += GetFloatEffectValue(context, config);
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            // The caster's weapon hardness, 15 with no weapon, is compared with three times the
            // target weapon's tenacity: hardness 15 against tenacity 6 (18) takes
            // ceil(maxDurability × value) off, e.g. 25 from a maximum of 100 at 0.25, while
            // tenacity 5 (15) breaks the weapon outright.
            case AttackEffectType.DamageWeapon:
                int selfHardness = 15;
                if (self.Chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out ItemData weapon))
                {
                    selfHardness = weapon.GetProperty(ItemProperty.Hardness);
                }

                // The return value is ignored; for this type, CheckCondition already required a
                // target weapon.
                target.Chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out ItemData targetWeapon);
                (int durability, int maxDurability) = targetWeapon.GetDurability();
                int tenacity = targetWeapon.GetProperty(ItemProperty.Tenacity);

                if (selfHardness < tenacity * 3)
                {
                    int loss = Mathf.CeilToInt(maxDurability * GetFloatEffectValue(context, config));
                    durability -= loss;
                }
                else
                {
                    durability = 0;
                }

                // Durability is floored at 0, and a weapon that reaches 0 is recorded as broken
                // before the new value is stored.
                if (durability <= 0)
                {
                    durability = 0;
                    BattleManager.Instance.RecordBrokentEquipment(target, targetWeapon);
                }
                targetWeapon.SetProperty(ItemProperty.Durability, durability);

                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                // Shows the effect Name as floating text beside the caster.
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", self.ID, Custom.Util.SetTextColor("#00ffff", Name));
                break;

            // Kills the target with the caster's id as the killer and shows the effect Name beside
            // the caster.
            case AttackEffectType.OneHitKill:
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                target.Die(self.ID);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", self.ID, Custom.Util.SetTextColor("#00ffff", Name));
                break;

            // An already critical result is left alone with no message; otherwise the Critical
            // flag is added.
            case AttackEffectType.CriticalAttack:
                if ((data.Result & BattleActionResult.Critical) == BattleActionResult.Critical)
                {
                    // 如果已经是暴击直接break
                    break;
                }
                data.Result |= BattleActionResult.Critical;
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            case AttackEffectType.MustBeCritical:
                if ((data.Result & BattleActionResult.Critical) == BattleActionResult.Critical)
                {
                    // 如果已经是暴击直接break
                    break;
                }
                // Unlike CriticalAttack, this case also sets ForceCrit.
                data.ForceCrit = true;
                data.Result |= BattleActionResult.Critical;
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            // Only ever raises the stored ignore-defence factor, so 0.3 applied after 0.5 keeps
            // 0.5.
            case AttackEffectType.IgnoreDefence:
                float ignoreRate = GetFloatEffectValue(context, config);
                if (ignoreRate > data.IgnoreDefenceFactor)
                {
                    data.IgnoreDefenceFactor = ignoreRate;
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", self.ID, Custom.Util.SetTextColor("#00ffff", Name));
                break;

            case AttackEffectType.IgnoreShield:
                data.IgnoreShield = true;
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                EventDispatcher.Broadcast("Battle.ShowBesideFloatingText", self.ID, Custom.Util.SetTextColor("#00ffff", Name));
                break;

            case AttackEffectType.HitWithoutFail:
                if (data != null)
                {
                    data.HitWithoutFail = true;
                }
                else
                {
                    foreach (KeyValuePair<int, BattleActionResultData> kv in self.ResultMap)
                    {
                        kv.Value.HitWithoutFail = true;
                    }
                }
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;

            // Types without a case here only show the hit message before the ActionTrigger step.
            default:
                if (desc.Length > 0) BattleManager.Instance.AppendBattleDesc(desc);
                break;
        }

        // 执行Trigger
        Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(ActionTrigger);
        // Runs after every case, including the early breaks for results that were already
        // critical; when GetTrigger finds no trigger, nothing runs.
        if (trigger != null)
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteAction(trigger, context);
            context.ClearCache();
        }
    }


}

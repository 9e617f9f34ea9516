/*
 * Defines the configuration and runtime records for a turn-based martial combat system: skill
 * categories, special skill traits with attack and defence effects, modifier-granting rules,
 * property requirements, a self-registering model base, and the live Modifier with its save format
 * and per-turn effects. PerformModifierInfo.Apply checks its gates, then either adds a modifier to
 * a character at once or queues a pooled PerformModifier for later. A Modifier is initialised by
 * Init, which caches stack- and poison-adjusted property values and a shield. UpdateValuesOverTime
 * derives the per-turn amounts that TakeEffectOverTime later spends on HP or MP. Convert and
 * Export share one positional field order in the saved JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using LitJson;

/// <summary>
/// Plain data record for a martial skill category; apart from GetName, nothing in it has logic, and
/// its fields are filled from outside.
/// </summary>
public class MartialSkillTypeInfo
{
    public int ID;
    public int NameID;
    public float ChaseFactor;
    public bool IsAttackType;
    public int WeaponSubType;
    public int RelatedEfficiency;
    public int RelateAttainment;
    public int DamageProperty;
    public MartialSkillData BasicSkill;
    public MartialProperty[] IncludedProperties;
    public CharacterPropertyType[] EquipProperties;
    public CharacterPropertyType[] EffectProperties;
    public string SpriteName;

    public string GetName()
    {
        // Nothing is cached: each call asks the LocalizationManager singleton for the text of
        // NameID.
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }
}

/// <summary>
/// Describes a special trait of a martial skill: the skill types it applies to, its attack and
/// defence effects, and optional per-property factors.
/// </summary>
public class MartialSpecial
{
    public int ID;
    public string Name;
    public string Desc;
    public string Comment;
    public List<int> AvailableTypes;
    public bool ForbidCriticalHit;
    public List<AttackEffect> AttackEffects;
    public List<DefenceEffect> DefenceEffects;
    public Dictionary<string, float> MartialPropertyFactorMap;

    /// <summary>
    /// An explicit Desc always wins; otherwise the text is built from the attack effects, or from
    /// the defence effects only when there are no attack effects, never from both. With an empty
    /// Desc, both lists must be non-null, because Count is read directly.
    /// </summary>
    public string GetDesc()
    {
        if (!string.IsNullOrEmpty(Desc))
        {
            return Desc;
        }
        if (AttackEffects.Count > 0)
        {
            // The builder comes from a shared pool and goes back via RecycleStringBuiler; ToString
            // runs first, so the returned string does not depend on later reuse of the builder.
            StringBuilder sb = Custom.Util.GetStringBuilder();
            foreach (AttackEffect eff in AttackEffects)
            {
                sb.AppendLine(eff.GetDesc());
            }
            string result = sb.ToString();
            Custom.Util.RecycleStringBuiler(sb);
            return result;
        }
        else if (DefenceEffects.Count > 0)
        {
            StringBuilder sb = Custom.Util.GetStringBuilder();
            foreach (DefenceEffect eff in DefenceEffects)
            {
                sb.AppendLine(eff.GetDesc());
            }
            string result = sb.ToString();
            Custom.Util.RecycleStringBuiler(sb);
            return result;
        }
        // Reached when Desc is empty and both effect lists are empty.
        return string.Empty;
    }
    /// <summary>
    /// A null map yields false with value 0; otherwise it behaves like Dictionary.TryGetValue,
    /// which also gives 0 for a missing key.
    /// </summary>
    public bool TryGetPropertyFactor(string key, out float value)
    {
        if (MartialPropertyFactorMap == null)
        {
            value = 0f;
            return false;
        }
        return MartialPropertyFactorMap.TryGetValue(key, out value);
    }

    /// <summary>
    /// True as soon as any requested type is in AvailableTypes; an empty request list returns
    /// false. Each request does a linear List.Contains scan.
    /// </summary>
    public bool ContainMartialType(List<int> types)
    {
        bool isMatched = false;
        foreach (int requestType in types)
        {
            if (AvailableTypes.Contains(requestType))
            {
                isMatched = true;
                break;
            }
        }
        return isMatched;
    }

    /// <summary>
    /// Only the first entry of each list is inspected, attack before defence. Example: the first
    /// attack effect is not Round-based and the first defence effect is Round with Cooldown 2, so
    /// the result is 2. The result is -1 when neither first entry uses Round.
    /// </summary>
    public int GetCooldown()
    {
        // 目前只有AttackEffect能配置成以半招记的冷却回合数，因此为了需要
        // 暂时只考虑AttackEffect的情况，就算有DefenceEffect能配置成以半招
        // 记为单位的冷却回合数，反应到战斗中也要等到攻击者选定技能以后
        // 才能在战斗外显示技能的冷却回合数。
        if (AttackEffects.Count > 0)
        {
            AttackEffect firstEffect = AttackEffects[0];
            if (firstEffect.CooldownType == EffectCooldownType.Round)
            {
                return firstEffect.Cooldown;
            }
        }
        if (DefenceEffects.Count > 0)
        {
            DefenceEffect firstEffect = DefenceEffects[0];
            if (firstEffect.CooldownType == EffectCooldownType.Round)
            {
                return firstEffect.Cooldown;
            }
        }
        return -1;
    }
}

/// <summary>
/// Pooled record of a modifier waiting to be applied, taken from BattleManager.GetPerformModifier
/// and placed on a post list by PerformModifierInfo.Apply.
/// </summary>
public class PerformModifier
{
    public string InfoID;
    public int Duration;
    public int Stack;
}

/// <summary>
/// Rule for granting a modifier during an attack; TargetFlag selects the acting entity (false) or
/// the action's targets (true).
/// </summary>
public class PerformModifierInfo
{
    public bool TargetFlag;
    public string ModifierID;
    public string TriggerID;
    public float Probability;
    public int ChokeRequirement;
    public AttackEffectTriggerType TriggerType;
    public VariableValue Duration;
    public VariableValue Stack;
    /// <summary>
    /// Kept alongside the single OptionalResult, which is the only one Apply reads.
    /// </summary>
    [Obsolete]
    public List<BattleActionResult> OptionalResults;
    public BattleActionResult OptionalResult;

    /// <summary>
    /// Fills a missing Stack or Duration with a VariableValue holding "1", so Apply can call
    /// GetValue without null checks; it should run on loaded data before Apply.
    /// </summary>
    public static void Validate(PerformModifierInfo performModifierInfo)
    {
        if (performModifierInfo.Stack == null)
        {
            performModifierInfo.Stack = new VariableValue() { value = "1" };
        }
        if (performModifierInfo.Duration == null)
        {
            performModifierInfo.Duration = new VariableValue() { value = "1" };
        }
    }

    // resultData: 当且仅当目标Modifier是被攻击时受到，否则为null
    public void Apply(BattleEntity self, BattleActionResultData resultData, AttackEffectTriggerType triggerType, Context context)
    {
        // An unknown ModifierID makes the whole call a silent no-op.
        ModifierInfo matchedInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(ModifierID);
        if (matchedInfo == null)
        {
            return;
        }
        // Requires self.CurrentAction to be set. Example: ChokeRequirement 2 and Chokepoint 1
        // means nothing is applied.
        if (self.CurrentAction.AtkMartialData.Chokepoint < ChokeRequirement)
        {
            return;
        }
        // With a non-default OptionalResult, resultData must exist and share at least one flag bit
        // with it through the bitwise AND; otherwise the modifier is skipped.
        if (OptionalResult != BattleActionResult.Default)
        {
            if (resultData == null || (resultData.Result & OptionalResult) == 0)
            {
                return;
            }
        }

        // A trigger takes precedence: when TriggerID is set, Probability is never consulted.
        if (TriggerID != null)
        {
            if (!SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(TriggerID, false, context, false))
            {
                return;
            }
        }
        else if (Probability > 0f)
        {
            // Random.value lies in [0,1]. Example: Probability 0.3 and a roll of 0.5 give -0.2, so
            // the modifier is skipped. Probability 1 or more always passes, and Probability 0 or
            // less with no trigger applies unconditionally.
            if (Probability - UnityEngine.Random.value < 0f)
            {
                return;
            }
        }
        // Stack is raised to at least 1, so a computed 0 or negative becomes 1; duration is used
        // exactly as evaluated.
        int stack = Mathf.Clamp(this.Stack.GetValue(context), 1, int.MaxValue);
        int duration = this.Duration.GetValue(context);
        if (!TargetFlag)
        {
            // At move-start or move-over time, the modifier is added straight away. At other
            // trigger points, it is queued as a pooled PerformModifier to be applied later.
            if (triggerType == AttackEffectTriggerType.OnMoveStart
                || triggerType == AttackEffectTriggerType.OnMoveOver)
            {
                // The entity is both caster and owner, and the start turn is its own CurrentTurn.
                self.Chr.AddModifier(self.Chr.ID, ModifierID, self.CurrentTurn, duration, stack);
            }
            else
            {
                // Any other trigger point queues the pooled record on the entity's
                // PostModifierList instead of applying it.
                PerformModifier report = BattleManager.Instance.GetPerformModifier();
                report.InfoID = ModifierID;
                report.Duration = duration;
                report.Stack = stack;
                self.PostModifierList.Add(report);
            }
        }
        else
        {
            // At move start or move over, every target of the current action receives the modifier
            // at once, using that target's own result data and turn.
            if (triggerType == AttackEffectTriggerType.OnMoveStart ||
                triggerType == AttackEffectTriggerType.OnMoveOver)
            {
                foreach (BattleEntity target in self.CurrentAction.Targets)
                {
                    BattleActionResultData data = self.GetResultData(target.ID);
                    // Anything without the IsBuff flag counts as a bad effect on the target's
                    // result data.
                    if (!matchedInfo.HasFlag(ModifierFlags.IsBuff))
                    {
                        data.IsBadEffect = true;
                    }
                    target.Chr.AddModifier(self.Chr.ID, ModifierID, target.CurrentTurn, duration, stack, data);
                }
            }
            else
            {
                // This path uses resultData directly, so at these trigger points it must be
                // non-null, which per the existing note holds only when the target was attacked.
                if (!matchedInfo.HasFlag(ModifierFlags.IsBuff))
                {
                    resultData.IsBadEffect = true;
                }
                PerformModifier report = BattleManager.Instance.GetPerformModifier();
                report.InfoID = ModifierID;
                report.Duration = duration;
                report.Stack = stack;
                resultData.PostTargetModifierList.Add(report);
            }
        }
    }
}

/// <summary>
/// Plain data record with no logic of its own.
/// </summary>
public class SkillPrerequisite
{
    public int Type;
    public Dictionary<string, int> DataMap;
}

/// <summary>
/// Compares one character property against Value, using the comparison mode held in CompareType.
/// </summary>
public class PropertyRequirement
{
    public CharacterPropertyType PropertyType;
    public int CompareType;
    public int Value;

    public PropertyRequirement()
    {

    }

    public PropertyRequirement(CharacterPropertyType propertyType, int compareType, int value)
    {
        this.PropertyType = propertyType;
        this.CompareType = compareType;
        this.Value = value;
    }

    /// <summary>
    /// Properties flagged ComplexStat are compared by their max value, all others by their current
    /// value; how CompareType is interpreted is left to Custom.Util.Compare.
    /// </summary>
    public bool Check(Character character)
    {
        int propertyValue;
        CharacterProperty info = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.PropertyType);
        if (!info.HasFlag(ChrPropertyFlags.ComplexStat))
        {
            propertyValue = character.GetCurrentValue(this.PropertyType);
        }
        else
        {
            propertyValue = character.GetMaxValue(this.PropertyType);
        }
        return Custom.Util.Compare(propertyValue, this.Value, this.CompareType);
    }
}

/// <summary>
/// Generic singleton base for game models, which registers itself with GlobalManager when it wakes.
/// </summary>
public class ModelBase<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour, IModel
{
    public string mName;
    protected override void Awake()
    {
        // Runs the singleton's own Awake first, then adds this object to both the interface list
        // and the object list.
        base.Awake();
        GlobalManager.ModelList.Add(this as IModel);
        GlobalManager.ModelGOList.Add(this);
    }

    /// <summary>
    /// Empty hook for derived models to override.
    /// </summary>
    public virtual void PackGameData()
    {
    }
}

/// <summary>
/// Live modifier on a character. CacheValues holds one entry per property of its ModifierInfo, in
/// the same order, and ValuesOverTime holds the per-turn amounts spent by TakeEffectOverTime.
/// </summary>
public class Modifier
{
    public int ID;
    public string InfoID;
    public int Stack;
    public ModifierTimerMode TimerMode;
    /// <summary>
    /// Turns left; -1 keeps UpdateDurationInBattle from ever counting it down.
    /// </summary>
    public int Duration;
    /// <summary>
    /// Turn at which the modifier ends; Duration is recomputed from it as EndTime minus the current
    /// turn.
    /// </summary>
    public int EndTime;
    public int CasterID;
    public int OwnerID;
    public int EffectCount;
    /// <summary>
    /// Pool of cumulative damage: increased by UpdateValuesOverTime and reduced as damage is dealt.
    /// </summary>
    public float TotalDamage;
    public int StartTurn;
    public string CustomDesc;
    public int ShieldValue;
    public List<float> ValuesOverTime;
    public List<float> CacheValues;
    public Dictionary<string, int> CustomValues;

    /// <summary>
    /// Clears counters and empties collections in place while keeping ID, InfoID, TimerMode,
    /// CasterID and OwnerID, so a pooled instance keeps its lists.
    /// </summary>
    public void Reset()
    {
        Stack = 0;
        Duration = 0;
        EndTime = 0;
        EffectCount = 0;
        TotalDamage = 0;
        StartTurn = 0;
        ShieldValue = 0;
        CustomDesc = null;
        ValuesOverTime?.Clear();
        CacheValues?.Clear();
        CustomValues?.Clear();
    }

    /// <summary>
    /// Builds a Modifier from saved JSON in either of two layouts, chosen by the archive version.
    /// </summary>
    public static Modifier Convert(IJsonWrapper input)
    {
        Modifier modifier = new Modifier();
        // Archives at version 3039 or later store a positional "fields" array plus short keys "v",
        // "c1" and "c2".
        if (GlobalManager.CurrentArchiveVersion >= 3039)
        {
            if (input.TryGetData("fields", out IJsonWrapper temp))
            {
                IList temp2 = temp;
                modifier.ID = (temp2[0] as IJsonWrapper).GetInt();
                // InfoID may be a JSON null, in which case the cast yields null and InfoID stays
                // null.
                modifier.InfoID = (temp2[1] as IJsonWrapper)?.GetString();
                modifier.Stack = (temp2[2] as IJsonWrapper).GetInt();
                modifier.Duration = (temp2[3] as IJsonWrapper).GetInt();
                modifier.EndTime = (temp2[4] as IJsonWrapper).GetInt();
                modifier.CasterID = (temp2[5] as IJsonWrapper).GetInt();
                modifier.OwnerID = (temp2[6] as IJsonWrapper).GetInt();
                modifier.EffectCount = (temp2[7] as IJsonWrapper).GetInt();
                // Stored as a double and narrowed back to float.
                modifier.TotalDamage = (float)(temp2[8] as IJsonWrapper).GetDouble();
                // Indices 9 to 11 are optional, so shorter arrays still load, leaving StartTurn 0,
                // CustomDesc null and ShieldValue 0.
                if (temp2.Count > 9)
                    // StartTurn，2.070加
                    modifier.StartTurn = (temp2[9] as IJsonWrapper).GetInt();
                if (temp2.Count > 10)
                    // CustomDesc，2.071加
                    modifier.CustomDesc = (temp2[10] as IJsonWrapper)?.GetString();
                if (temp2.Count > 11)
                    // ShieldValue，2.077加
                    modifier.ShieldValue = (temp2[11] as IJsonWrapper).GetInt();
            }
            if (input.TryGetData("v", out temp))
            {
                modifier.ValuesOverTime = new List<float>();
                foreach (IJsonWrapper subData in temp)
                    modifier.ValuesOverTime.Add((float)subData.GetDouble());
            }
            if (input.TryGetData("c1", out temp))
            {
                modifier.CacheValues = new List<float>();
                foreach (IJsonWrapper subData in temp)
                {
                    // Cached values may have been written as integers or as doubles; both are read
                    // as float.
                    if (subData.IsInt)
                    {
                        modifier.CacheValues.Add((float)subData.GetInt());
                    }
                    else
                    {
                        modifier.CacheValues.Add((float)subData.GetDouble());
                    }
                }
            }
            if (input.TryGetData("c2", out temp))
            {
                modifier.CustomValues = new Dictionary<string, int>();
                // "c2" is a JSON object whose keys become the dictionary keys and whose values are
                // read as ints.
                foreach (DictionaryEntry kv in temp as IDictionary)
                {
                    modifier.CustomValues.Add(kv.Key as string, (kv.Value as IJsonWrapper).GetInt());
                }
            }
        }
        else
        {
            // Older archives use named properties, each optional; a missing one keeps its field
            // default.
            if (input.TryGetData("ID", out IJsonWrapper temp))
                modifier.ID = temp.GetInt();
            if (input.TryGetData("InfoID", out temp))
                modifier.InfoID = temp?.GetString();
            if (input.TryGetData("Stack", out temp))
                modifier.Stack = temp.GetInt();
            if (input.TryGetData("Duration", out temp))
                modifier.Duration = temp.GetInt();
            if (input.TryGetData("EndTime", out temp))
                modifier.EndTime = temp.GetInt();
            if (input.TryGetData("CasterID", out temp))
                modifier.CasterID = temp.GetInt();
            if (input.TryGetData("OwnerID", out temp))
                modifier.OwnerID = temp.GetInt();
            if (input.TryGetData("EffectCount", out temp))
                modifier.EffectCount = temp.GetInt();
            if (input.TryGetData("TotalDamage", out temp))
                modifier.TotalDamage = (float)temp.GetDouble();
            if (input.TryGetData("ValuesOverTime", out temp))
            {
                modifier.ValuesOverTime = new List<float>();
                foreach (IJsonWrapper subData in temp)
                    modifier.ValuesOverTime.Add((float)subData.GetDouble());
            }
            if (input.TryGetData("CacheValues", out temp))
            {
                modifier.CacheValues = new List<float>();
                foreach (IJsonWrapper subData in temp)
                {
                    if (subData.IsInt)
                    {
                        modifier.CacheValues.Add((float)subData.GetInt());
                    }
                    else
                    {
                        modifier.CacheValues.Add((float)subData.GetDouble());
                    }
                }
            }
            if (input.TryGetData("CustomValues", out temp))
            {
                modifier.CustomValues = new Dictionary<string, int>();
                foreach (DictionaryEntry kv in temp as IDictionary)
                {
                    modifier.CustomValues.Add(kv.Key as string, (kv.Value as IJsonWrapper).GetInt());
                }
            }
        }

        return modifier;
    }
    /// <summary>
    /// Always writes the positional format; the array order must match the indices read by Convert,
    /// so new fields can only be appended.
    /// </summary>
    public static void Export(Modifier modifier, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("fields");
        writer.WriteArrayStart();

        writer.Write(modifier.ID);
        // InfoID and CustomDesc may be null and are written as JSON null.
        writer.Write(modifier.InfoID);
        writer.Write(modifier.Stack);
        writer.Write(modifier.Duration);
        writer.Write(modifier.EndTime);
        writer.Write(modifier.CasterID);
        writer.Write(modifier.OwnerID);
        writer.Write(modifier.EffectCount);
        writer.Write(modifier.TotalDamage);
        // 以下为2.070新加字段，保持顺序
        writer.Write(modifier.StartTurn);
        // 以下为2.071新加字段，保持顺序
        writer.Write(modifier.CustomDesc);
        // 以下为2.077新加字段，保持顺序
        writer.Write(modifier.ShieldValue);

        writer.WriteArrayEnd();

        // Null or empty collections are not written, so after a reload they come back null rather
        // than empty.
        if (modifier.ValuesOverTime != null && modifier.ValuesOverTime.Count > 0)
        {
            writer.WritePropertyName("v");
            writer.WriteArrayStart();

            foreach (float val in modifier.ValuesOverTime)
                writer.Write(val);

            writer.WriteArrayEnd();
        }
        if (modifier.CacheValues != null && modifier.CacheValues.Count > 0)
        {
            writer.WritePropertyName("c1");
            writer.WriteArrayStart();

            foreach (float val in modifier.CacheValues)
                writer.Write(val);

            writer.WriteArrayEnd();
        }

        if (modifier.CustomValues != null && modifier.CustomValues.Count > 0)
        {
            writer.WritePropertyName("c2");
            writer.WriteObjectStart();
            foreach (var kv in modifier.CustomValues)
            {
                writer.WritePropertyName(kv.Key);
                writer.Write(kv.Value);
            }
            writer.WriteObjectEnd();
        }

        writer.WriteObjectEnd();
    }

    // modifier刚被gegerate出来，需要进行初始化
    public void Init()
    {
        // The pooled context carries this modifier's ID so that VariableValues can refer to it,
        // and it is recycled at the end.
        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.Modifier, ID);
        var info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
        // Precondition: InfoID must resolve to a ModifierInfo, since info is used without a null
        // check.
        if (info.Properties != null)
        {
            if (CacheValues == null)
            {
                CacheValues = new List<float>();
            }
            else
            {
                CacheValues.Clear();
            }
            foreach (AdditionalProperty prop in info.Properties)
            {
                // Example: a base of 10, Stack 3 and StackRatio 0.5 give 10 × (1 + 2 × 0.5) = 20;
                // with Stack 1 the base is kept unchanged.
                float value = prop.Value.GetFloatValue(context) * (1 + (Stack - 1) * info.StackRatio);
                CacheValues.Add(value);
            }
            if (info.HasFlag(ModifierFlags.Poison))
            {
                // 对毒有特殊的毒抗力属性处理
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(OwnerID);
                int resist = chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
                for (int i = 0; i < CacheValues.Count; i++)
                {
                    var value = CacheValues[i];
                    // Resist is counted in thousandths: a resist of 200 scales 20 down to 20 × 0.8
                    // = 16.
                    value *= (1f - resist * 0.001f);
                    CacheValues[i] = value;
                }
            }
        }
        else
        {
            // With no properties, CacheValues becomes null rather than an empty list.
            CacheValues = null;
        }
        // A positive configured shield replaces the current ShieldValue and marks the battle
        // entity dirty through SetShieldValue.
        if (info.ShieldValue > 0)
        {
            SetShieldValue(info.ShieldValue);
        }
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    public void CheckValues()
    {
        // Recomputes the cache and shield, then rebuilds ValuesOverTime with a fresh context; each
        // call also adds positive cumulative values into TotalDamage again.
        Init();
        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.Modifier, ID);
        UpdateValuesOverTime(context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    /// <summary>
    /// Recomputes each property and appends its change to the caller's list in property order.
    /// CacheValues must already hold one entry per property, as Init leaves it. Example: cached 20,
    /// new 24, appends 4 and stores 24.
    /// </summary>
    public void UpdateProperties(List<float> changeValues)
    {
        var info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
        if (info.Properties != null)
        {
            int index = 0;
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, ID);
            // In the poison branch the current resist is applied too, so a change in resist alone
            // produces a non-zero delta.
            if (!info.HasFlag(ModifierFlags.Poison))
            {
                foreach (AdditionalProperty prop in info.Properties)
                {
                    float value = prop.Value.GetFloatValue(context) * (1 + (Stack - 1) * info.StackRatio);
                    float changeValue = value - CacheValues[index];
                    changeValues.Add(changeValue);
                    CacheValues[index] = value;
                    index += 1;
                }
            }
            else
            {
                // 对毒有特殊的毒抗力属性处理
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(OwnerID);
                int resist = chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
                foreach (AdditionalProperty prop in info.Properties)
                {
                    float value = prop.Value.GetFloatValue(context) * (1 + (Stack - 1) * info.StackRatio);
                    value *= (1f - resist * 0.001f);
                    float changeValue = value - CacheValues[index];
                    changeValues.Add(changeValue);
                    CacheValues[index] = value;
                    index += 1;
                }
            }
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    // 更新每回合生效的数值
    public void UpdateValuesOverTime(Context context)
    {
        ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
        if (info?.EffectOverTimes != null)
        {
            if (ValuesOverTime == null)
            {
                ValuesOverTime = new List<float>();
            }
            else
            {
                ValuesOverTime.Clear();
            }
            foreach (EffectOverTime eot in info.EffectOverTimes)
            {
                float value = eot.Value.GetFloatValue(context);
                // For a flat cumulative effect, positive values feed the TotalDamage pool and the
                // per-turn amount is the pool spread over the remaining Duration. Example: pool
                // 30, new value 30, Duration 4 gives 60 / 4 = 15. With Duration 0 or less, no
                // entry is added for this effect.
                if (!eot.IsPercentage && eot.Cumulate)
                {
                    if (value > 0)
                    {
                        TotalDamage += value;
                    }
                    if (Duration > 0)
                    {
                        ValuesOverTime.Add(TotalDamage / Duration);
                    }
                }
                else
                {
                    ValuesOverTime.Add(value);
                }
            }
        }
        else
        {
            ValuesOverTime = null;
        }
    }

    // 仅限在战斗中使用
    public void TakeEffectOverTime(bool isTurnEnd)
    {
        // Does nothing when no per-turn values exist or the info has no effects over time.
        if (ValuesOverTime == null || ValuesOverTime.Count == 0) return;
        var info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
        if (info.EffectOverTimes == null || info.EffectOverTimes.Count == 0) return;

        bool start = false;
        BattleEntity target = BattleManager.Instance.GetEntityByChrID(OwnerID);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(OwnerID);
        string desc = info.GetText("EffectDesc");
        // Only effects whose EffectOnTurnEnd equals isTurnEnd fire. The EffectDesc text is added
        // to the battle log once, before the first such effect, and processing stops when
        // ValuesOverTime has fewer entries than effects.
        for (int i = 0; i < info.EffectOverTimes.Count; i++)
        {
            if (ValuesOverTime.Count <= i)
            {
                return;
            }
            EffectOverTime info2 = info.EffectOverTimes[i];
            if (info2.EffectOnTurnEnd != isTurnEnd) continue;
            if (!start)
            {
                start = true;
                if (!string.IsNullOrEmpty(desc))
                {
                    desc = TextFormater.FormatText(TextFormater.InputTextType.Modifier, desc, this);
                    BattleManager.Instance.AppendBattleDesc(desc);
                }
            }
            float value = ValuesOverTime[i];
            // Stack scaling happens before any percentage conversion.
            if (info2.IsStack)
            {
                value *= Stack;
            }
            if (info2.EffectFlag == 0)
            {
                if (info2.IsPercentage)
                {
                    // A percentage is of max HP: 5 with a max HP of 800 gives 40.
                    value = value * 0.01f * chr.GetMaxValue(CharacterPropertyType.HP);
                }
                if (!info2.IsNegative)
                {
                    // Healing is rounded up to a whole number.
                    target.RestoreHP(Mathf.CeilToInt(value));
                }
                else
                {
                    // Damage drains the cumulative pool, which cannot go below 0: a pool of 60 hit
                    // for 15 leaves 45.
                    if (this.TotalDamage > 0f)
                    {
                        TotalDamage -= value;
                        if (TotalDamage < 0f)
                        {
                            TotalDamage = 0f;
                        }
                    }
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.DoModifierDamage(target, this, value, info2.DamageType, info2.InjuryID);
                }
            }
            else
            {
                // Any EffectFlag other than 0 targets MP, with the percentage taken of max MP.
                if (info2.IsPercentage)
                {
                    value = value * 0.01f * chr.GetMaxValue(CharacterPropertyType.MP);
                }
                if (!info2.IsNegative)
                {
                    target.RestoreMP(Mathf.CeilToInt(value));
                }
                else
                {
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.DoModifierMPDamage(target, this, value, false);
                }
            }
        }
    }

    // 返回当前影响该门客的Modifier是否已经年老过时了
    public bool UpdateDurationInBattle(BattleEntity battleEntity)
    {
        bool isExpired = false;
        if (TimerMode == ModifierTimerMode.Turn && (Duration != -1))
        {
            // Example: EndTime 7 at turn 5 gives Duration 2; at turn 7 it gives 0, so the modifier
            // expires and its RemoveDesc text is logged.
            Duration = EndTime - battleEntity.CurrentTurn;
            if (Duration <= 0)
            {
                isExpired = true;
                ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
                string desc = info.GetText("RemoveDesc");
                // Needs GetText to return a non-null string, since Length is read directly.
                if (desc.Length > 0)
                {
                    desc = TextFormater.FormatText(TextFormater.InputTextType.Modifier, desc, this);
                    BattleManager.Instance.AppendBattleDesc(desc);
                }
            }
        }
        return isExpired;
    }

    /// <summary>
    /// Collects this modifier's attack effects that match the trigger type, the trigger flag and
    /// their conditions into one pooled set, which is added to the list only when it is non-empty.
    /// </summary>
    public void GetMatchedAttackEffects(AttackEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag, Context context, List<AttackEffectSet> list)
    {
        ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
        if (info.AttackEffectList != null && info.AttackEffectList.Count > 0)
        {
            // The pooled set and the context argument are taken only when the info has attack
            // effects.
            AttackEffectSet attackEffectSet = BattleManager.Instance.GetAttackEffectSet();
            context.SetIntArg(ContextArgType.Modifier, ID);
            foreach (AttackEffect effect in info.AttackEffectList)
            {
                if (effect.TriggerType != triggerType) continue;
                bool matchedFlag = SingletonMonoBehaviour<MartialSkillModel>.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag);
                if (!matchedFlag) continue;

                if (effect.CheckCondition(context, -1))
                {
                    attackEffectSet.EffectList.Add(effect);
                }
                // Clears the context cache after every condition check so that evaluated values do
                // not carry over between effects.
                context.ClearCache();
            }
            // The Modifier argument is removed again so the caller's shared context is left
            // without this modifier's ID.
            context.RemoveIntArg(ContextArgType.Modifier);
            if (attackEffectSet.EffectList.Count > 0)
            {
                attackEffectSet.Type = (int)CombatEffectSource.Modifier;
                attackEffectSet.IntID = ID;
                list.Add(attackEffectSet);
            }
            else
            {
                // An empty set goes straight back to the pool.
                BattleManager.Instance.RecycleAttackEffectSet(attackEffectSet);
            }
        }
    }

    public void GetMatchedDefenceEffects(DefenceEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag, Context context, List<DefenceEffectSet> list)
    {
        // Unlike the attack version, a set is always taken and the argument always set, even
        // without a defence list; the empty-set branch then recycles it.
        DefenceEffectSet defenceEffectSet = BattleManager.Instance.GetDefenceEffectSet();
        context.SetIntArg(ContextArgType.Modifier, ID);
        ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(InfoID);
        if (info.DefenceEffectList != null)
        {
            foreach (DefenceEffect effect in info.DefenceEffectList)
            {
                if (effect.TriggerType != triggerType) continue;
                if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
                {
                    continue;
                }

                if (effect.CheckCondition(context, -1))
                {
                    defenceEffectSet.EffectList.Add(effect);
                }
                context.ClearCache();
            }
        }
        context.RemoveIntArg(ContextArgType.Modifier);
        if (defenceEffectSet.EffectList.Count > 0)
        {
            defenceEffectSet.Type = (int)CombatEffectSource.Modifier;
            defenceEffectSet.IntID = ID;
            list.Add(defenceEffectSet);
        }
        else
        {
            BattleManager.Instance.RecycleDefenceEffectSet(defenceEffectSet);
        }
    }

    // 在Modifier上存储其他数据，方便相关逻辑之间沟通
    public void SetCustomValue(string key, int value)
    {
        if (CustomValues == null)
        {
            CustomValues = new Dictionary<string, int>();
        }
        CustomValues[key] = value;
    }

    public void RemoveCustomValue(string key)
    {
        CustomValues?.Remove(key);
    }

    /// <summary>
    /// Returns 0 both for a missing key and when no values exist, so a stored 0 cannot be told
    /// apart from an absent key.
    /// </summary>
    public int GetCustomValue(string key)
    {
        if (CustomValues == null)
        {
            return 0;
        }
        CustomValues.TryGetValue(key, out int value);
        return value;
    }

    public void SetCustomDesc(string desc)
    {
        CustomDesc = desc;
    }

    /// <summary>
    /// Outside battle the value is only stored; inside battle the owner's entity is also flagged so
    /// that its shield is refreshed.
    /// </summary>
    public void SetShieldValue(int value)
    {
        ShieldValue = value;
        if (BattleManager.Instance.IsBattleEntity(OwnerID))
        {
            BattleEntity entity = BattleManager.Instance.GetEntityByChrID(OwnerID);
            entity.ShieldValueDirty = true;
        }
    }
}

/// <summary>
/// Configuration of one per-turn HP or MP effect, read by Modifier.UpdateValuesOverTime and
/// TakeEffectOverTime.
/// </summary>
public class EffectOverTime
{
    public int EffectFlag; // 0: HP, 1:MP
    public VariableValue Value;
    public BattleDamageType DamageType;
    public bool IsPercentage;
    /// <summary>
    /// When set and not a percentage, values feed the modifier's TotalDamage pool and are spread
    /// over its remaining duration.
    /// </summary>
    public bool Cumulate;
    /// <summary>
    /// Multiplies the per-turn amount by the modifier's Stack.
    /// </summary>
    public bool IsStack;
    /// <summary>
    /// Selects damage instead of restoration.
    /// </summary>
    public bool IsNegative;
    public bool EffectOnTurnEnd;
    public string InjuryID;
}

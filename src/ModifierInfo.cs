/*
 * Describes one modifier definition: identity, stacking and removal counts, state bit masks, stat
 * properties, per-turn effects, attack and defence effects, and named triggers. SetLanguageData
 * should run first, because the text helpers read the stored LanguageData and GetText returns an
 * empty string without it. The bitmask helpers feed the description builders. GetPropertyDesc
 * returns a header line plus property details, GetDetails appends a comma-joined summary, and
 * GetCombatEffectsDesc appends attack and defence effect text. TriggerEvent runs a matching
 * trigger through the TriggerModel singleton and then clears the context cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// UpdateFormualrID and UpdateModifierID rewrite stored references from an old ID to a new one and
/// report whether anything changed.
/// </summary>
public class ModifierInfo : IFormularIDCheck, IModifierIDCheck
{
    public string ID;
    //组ID
    public string GroupID;
    //组等级
    public int GroupLevel;
    public ulong ModID;
    public string TextureName;
    public bool CustomIcon;
    public List<AdditionalProperty> Properties;
    public ModifierFlags flags;
    public ModifierRefreshType RefreshType;
    public ModifierState ContainState;
    public ModifierState AvoidState;
    public List<string> AvoidModifierList;
    public int MaxStack;
    public float StackRatio;
    public int DamageRemoveCount;
    public int AttackRemoveCount;
    //分类标签
    public string Catalog;
    //优先级
    public int Priority;
    //可作用的次数
    public int EffectCount;
    public int ShieldValue;
    public bool Protect;
    public int ProtectDistance;
    public List<EffectOverTime> EffectOverTimes;
    public List<AttackEffect> AttackEffectList;
    public List<DefenceEffect> DefenceEffectList;
    public Dictionary<string, Trigger> TriggerMap;
    /// <summary>
    /// The attribute keeps this out of serialization. Only ValidateTriggers writes it, and it is
    /// true after a trigger has failed validation.
    /// </summary>
    [NonSerializedProperty]
    public bool NeedFix { get; private set; }

    /// <summary>
    /// Localized text store for this modifier. It stays null until SetLanguageData is called.
    /// </summary>
    private LanguageData mLanguageData;
    /// <summary>
    /// Stores the language data and ensures each trigger key has a child LanguageData entry. A
    /// missing entry is created with the trigger's ID, the trigger localization type and an empty
    /// text map. An existing child is reused, so calling this again keeps earlier trigger texts.
    /// Each trigger is then handed its child entry.
    /// </summary>
    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
        if (TriggerMap != null)
        {
            foreach (var pair in TriggerMap)
            {
                // ChildMap is created lazily inside the loop, so a modifier with no triggers
                // leaves the passed data untouched.
                if (languageData.ChildMap == null)
                {
                    languageData.ChildMap = new Dictionary<string, LanguageData>();
                }
                if (!languageData.ChildMap.TryGetValue(pair.Key, out var triggerLanguageData))
                {
                    triggerLanguageData = new LanguageData
                    {
                        ID = pair.Value.ID,
                        Type = (int)LocalizationType.Trigger,
                        Map = new Dictionary<string, string>()
                    };
                    languageData.ChildMap[pair.Key] = triggerLanguageData;
                }
                pair.Value.SetLanguageData(triggerLanguageData);
            }
        }
    }
    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }
    /// <summary>
    /// Ignored silently while no language data has been set.
    /// </summary>
    public void SetText(string key, string value)
    {
        if (mLanguageData == null)
            return;
        mLanguageData.SetText(key, value);
    }
    /// <summary>
    /// Returns an empty string, not null, when no language data is set, so callers such as
    /// GetShortName can read Length on the result.
    /// </summary>
    public string GetText(string key)
    {
        if (mLanguageData == null)
            return string.Empty;
        return mLanguageData.GetText(key);
    }
    /// <summary>
    /// Having no triggers counts as valid. The loop stops at the first trigger whose Validate
    /// returns false. NeedFix always ends as the negation of the return value.
    /// </summary>
    public bool ValidateTriggers()
    {
        if (TriggerMap == null || TriggerMap.Count == 0)
        {
            NeedFix = false;
            return true;
        }
        foreach (var pair in TriggerMap)
        {
            if (pair.Value.Validate() == false)
            {
                NeedFix = true;
                return false;
            }
        }
        NeedFix = false;
        return true;
    }
    /// <summary>
    /// Asks each property value to swap oldID for newID without stopping early, so every match is
    /// updated. Returns true if any property reported a change.
    /// </summary>
    public bool UpdateFormualrID(string oldID, string newID)
    {
        var result = false;
        if (Properties != null)
        {
            for (int i = 0; i < Properties.Count; i++)
            {
                if (Properties[i].Value.UpdateFormualrID(oldID, newID))
                {
                    result = true;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// 检查刷新类型
    /// </summary>
    /// <param name="refreshType"></param>
    /// <returns></returns>
    public bool CheckRefreshType(ModifierRefreshType refreshType)
    {
        // True only when every bit of refreshType is set. For example, if RefreshType were 5 (bits
        // 1 and 4), checking 4 gives true and checking 6 gives false. A zero argument always gives
        // true.
        return (RefreshType & refreshType) == refreshType;
    }
    public bool HasFlag(ModifierFlags flag)
    {
        // Same all-bits rule as CheckRefreshType, so passing several flags requires all of them.
        return (flags & flag) == flag;
    }
    /// <summary>
    /// 包含状态
    /// </summary>
    /// <param name="modifierState"></param>
    /// <returns></returns>
    public bool ContainStates(ModifierState modifierState)
    {
        // True only if ContainState holds every bit of the argument.
        return (ContainState & modifierState) == modifierState;
    }
    /// <summary>
    /// 免疫状态
    /// </summary>
    /// <param name="modifierState"></param>
    /// <returns></returns>
    public bool IsStateAvoided(ModifierState modifierState)
    {
        // True only if AvoidState holds every bit of the argument. GetDetails uses this to list
        // the avoided states.
        return (AvoidState & modifierState) == modifierState;
    }
    /// <summary>
    /// Builds an indented bullet line. The header names the modifier in cyan when it has IsBuff and
    /// in red otherwise. It is followed by desc and then each constant-valued property, each on its
    /// own line. The builder comes from Util's pool and is returned there after ToString.
    /// </summary>
    public string GetPropertyDesc(string desc, int duration, bool isBattle)
    {
        var sb = Util.GetStringBuilder();
        sb.Append("·<indent=1em>");
        // Only a positive duration adds a time part. For example, duration 3 reads as 3 minutes
        // outside battle and as 3 rounds after entering battle. A duration of 0 or less gives just
        // the gain wording.
        if (duration > 0)
        {
            if (isBattle == false)
            {
                if (HasFlag(ModifierFlags.IsBuff))
                {
                    sb.AppendFormat("{0}分钟内获得[<color=#00ffff>{1}</color>]效果：", duration.ToString(), GetText("Name"));
                }
                else
                {
                    sb.AppendFormat("{0}分钟内获得[<color=#ff0000>{1}</color>]效果：", duration.ToString(), GetText("Name"));
                }
            }
            else
            {
                if (HasFlag(ModifierFlags.IsBuff))
                {
                    sb.AppendFormat("进入战斗后获得{0}回合[<color=#00ffff>{1}</color>]效果：", duration.ToString(), GetText("Name"));
                }
                else
                {
                    sb.AppendFormat("进入战斗后获得{0}回合[<color=#ff0000>{1}</color>]效果：", duration.ToString(), GetText("Name"));
                }
            }
        }
        else
        {
            if (isBattle == false)
            {
                if (HasFlag(ModifierFlags.IsBuff))
                {
                    sb.AppendFormat("获得[<color=#00ffff>{0}</color>]效果：", GetText("Name"));
                }
                else
                {
                    sb.AppendFormat("获得[<color=#ff0000>{0}</color>]效果：", GetText("Name"));
                }
            }
            else
            {
                if (HasFlag(ModifierFlags.IsBuff))
                {
                    sb.AppendFormat("进入战斗后获得[<color=#00ffff>{0}</color>]效果：", GetText("Name"));
                }
                else
                {
                    sb.AppendFormat("进入战斗后获得[<color=#ff0000>{0}</color>]效果：", GetText("Name"));
                }
            }
        }
        // 拼接特殊描述
        if (desc.Length > 0)
        {
            // sb always holds at least the bullet prefix by this point, so desc and every property
            // always start on a new line.
            if (sb.Length > 0)
            {
                sb.Append("\n");
            }
            sb.Append(desc);
        }
        if (Properties != null)
        {
            // 属性摘要
            foreach (var prop in Properties)
            {
                // Only properties whose value type is Value are listed; others, such as formulas,
                // are left out. The number is read with a null context.
                if (prop.Value.Type == VariableValueType.Value)
                {
                    var num = prop.Value.GetFloatValue(null);
                    if (sb.Length > 0)
                    {
                        sb.Append("\n");
                    }
                    // 添加属性
                    sb.Append(prop.GetDetail(num));
                }
            }
        }
        var ret = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return ret;
    }
    /// <summary>
    /// Appends a pooled AttackEffect whose ID is one more than the last entry's ID, or 0 in an
    /// empty list; for example, IDs 0, 1, 4 give 5. It uses the last entry rather than the maximum,
    /// so IDs stay unique while the list keeps ascending ID order. Adding here and removing by
    /// index both keep that order.
    /// </summary>
    public void AddAttackEffect()
    {
        if (AttackEffectList == null)
        {
            AttackEffectList = new List<AttackEffect>();
        }
        var effect = AttackEffect.Get();
        //添加时，赋值一个id（为避免顺序导致ID冲突，按顺序递增）
        if (AttackEffectList.Count == 0)
        {
            effect.ID = 0;
        } else {
            effect.ID = AttackEffectList[AttackEffectList.Count - 1].ID + 1;
        }
        AttackEffectList.Add(effect);
    }
    /// <summary>
    /// idx must be a valid index in an existing list. Removing the last entry resets the list to
    /// null, and the Add methods recreate it on demand.
    /// </summary>
    public void RemoveAttackEffect(int idx)
    {
        AttackEffectList.RemoveAt(idx);
        if (AttackEffectList.Count == 0)
            AttackEffectList = null;
    }
    /// <summary>
    /// Same ID scheme as AddAttackEffect, applied to the defence list.
    /// </summary>
    public void AddDefenceEffect()
    {
        if (DefenceEffectList == null)
        {
            DefenceEffectList = new List<DefenceEffect>();
        }
        
        var effect = DefenceEffect.Get();
        //添加时，赋值一个id（为避免顺序导致ID冲突，按顺序递增）
        if (DefenceEffectList.Count == 0)
        {
            effect.ID = 0;
        } else {
            effect.ID = DefenceEffectList[DefenceEffectList.Count - 1].ID + 1;
        }
        DefenceEffectList.Add(effect);
    }
    /// <summary>
    /// Like RemoveAttackEffect, an emptied list goes back to null.
    /// </summary>
    public void RemoveDefenceEffect(int idx)
    {
        DefenceEffectList.RemoveAt(idx);
        if (DefenceEffectList.Count == 0)
            DefenceEffectList = null;
    }

    /// <summary>
    /// Replaces oldID with newID in the ModifierID of every attack and defence effect, using
    /// ordinal string equality. Entries with a null ModifierID are skipped. Returns true if any
    /// entry changed.
    /// </summary>
    public bool UpdateModifierID(string oldID, string newID)
    {
        var result = false;
        if(AttackEffectList != null)
        {
            foreach (var attackEffect in AttackEffectList)
            {
                if(attackEffect.ModifierID != null && attackEffect.ModifierID.Equals(oldID))
                {
                    attackEffect.ModifierID = newID;
                    result = true;
                }
            }
        }
        if (DefenceEffectList != null)
        {
            foreach (var attackEffect in DefenceEffectList)
            {
                if (attackEffect.ModifierID != null && attackEffect.ModifierID.Equals(oldID))
                {
                    attackEffect.ModifierID = newID;
                    result = true;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A missing map or key does nothing. The context cache is cleared only after a trigger has
    /// actually been executed.
    /// </summary>
    public void TriggerEvent(string key, Context context)
    {
        if (TriggerMap == null)
        {
            return;
        }
        if (TriggerMap.TryGetValue(key, out var trigger))
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, context);
            context.ClearCache();
        }
    }

    /// <summary>
    /// Same as the string overload, except that the lookup key is built from the enum with
    /// FastToString.
    /// </summary>
    public void TriggerEvent(CustomFunctionType eventType, Context context)
    {
        if (TriggerMap == null) return;
        var key = eventType.FastToString((int)eventType);
        if (TriggerMap.TryGetValue(key, out var trigger))
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, context);
            context.ClearCache();
        }
    }

    /// <summary>
    /// Picks a background color by the first matching flag in a fixed order: MartialActive, Poison,
    /// IsBuff, UseInBattle, then a default. A modifier with several flags takes the earliest one's
    /// color.
    /// </summary>
    public UnityEngine.Color GetModifierColor()
    {
        if (HasFlag(ModifierFlags.MartialActive))
        {
            return new Color(0x82 / 255F, 0x46 / 255F, 0xaa / 255F);
        }
        else if (HasFlag(ModifierFlags.Poison))
        {
            return new Color(0x00 / 255F, 0x96 / 255F, 0x00 / 255F);
        }
        else if (HasFlag(ModifierFlags.IsBuff))
        {
            return new Color(0x00 / 255F, 0xB4 / 255F, 0xB4 / 255F);
        }
        else if (HasFlag(ModifierFlags.UseInBattle))
        {
            return new Color(0x97 / 255F, 0x28 / 255F, 0x00 / 255F);
        }
        return new Color(0xd1 / 255F, 0x9e / 255F, 0x26 / 255F);
    }

    /// <summary>
    /// Checks flags in the same order as GetModifierColor, so text color and background are chosen
    /// by the same flag.
    /// </summary>
    public UnityEngine.Color GetModifierTextColor()
    {
        if (HasFlag(ModifierFlags.MartialActive))
        {
            return Color.white;
        }
        else if (HasFlag(ModifierFlags.Poison))
        {
            return Color.white;
        }
        else if (HasFlag(ModifierFlags.IsBuff))
        {
            return Color.black;
        }
        else if (HasFlag(ModifierFlags.UseInBattle))
        {
            return new Color(0xFF / 255F, 0xD3 / 255F, 0x00 / 255F);
        }
        return Color.black;
    }

    /// <summary>
    /// Keeps at most the first four UTF-16 chars; for example, a six-char value is cut to four. The
    /// language data must already be set.
    /// </summary>
    public void SetShortName(string value)
    {
        if (value.Length > 4)
        {
            value = value.Substring(0, 4);
        }
        mLanguageData.SetText("ShortName", value);
    }

    /// <summary>
    /// A stored short name wins. Otherwise it falls back to the Name text, cut to four chars, which
    /// can be empty when no Name text exists.
    /// </summary>
    public string GetShortName()
    {
        var value = mLanguageData.GetText("ShortName");
        if (!string.IsNullOrEmpty(value))
        {
            return value;
        }
        value = GetText("Name");
        if (value.Length > 4)
        {
            return value.Substring(0, 4);
        }
        return value;
    }

    /// <summary>
    /// Appends a summary to the caller's builder, joining sections with a full-width comma. The
    /// sections come in this order: increased properties, decreased properties, contained states,
    /// avoided states, immune modifiers, and per-turn effects when getPeriodicEffects is true.
    /// hasStateEffect records whether anything was written yet, which decides whether the next
    /// section needs a leading comma. If no section applies, nothing is appended.
    /// </summary>
    public void GetDetails(StringBuilder stringBuilder, bool getPeriodicEffects)
    {
        var hasStateEffect = false;
        if (Properties != null && Properties.Count > 0)
        {
            var plist = ListPool<string>.Get();
            var llist = ListPool<string>.Get();
            // 属性摘要
            foreach (var prop in Properties)
            {
                // Properties are split by sign: zero and positive values count as increases,
                // negative ones as decreases. For example, values 5, 0 and -3 give two increases
                // and one decrease. Unlike GetPropertyDesc, every value type is read here, with a
                // null context.
                var num = prop.Value.GetFloatValue(null);
                if (num >= 0)
                {
                    plist.Add(prop.GetDescDetail(num));
                }
                else
                {
                    llist.Add(prop.GetDescDetail(num));
                }
            }

            if (plist.Count > 0)
            {
                stringBuilder.Append("增加");
                for (int i = 0; i < plist.Count; i++)
                {
                    if (i != 0)
                    {
                        stringBuilder.Append("、");
                    }
                    stringBuilder.Append(plist[i]);
                }

                // The comma between the increase and decrease parts is written here, because the
                // decrease block only writes its own leading word.
                if (llist.Count > 0)
                {
                    stringBuilder.Append("，");
                }
                hasStateEffect = true;
            }
            //构造减少属性描述
            if (llist.Count > 0)
            {
                stringBuilder.Append("减少");
                for (int i = 0; i < llist.Count; i++)
                {
                    if (i != 0)
                    {
                        stringBuilder.Append("、");
                    }

                    stringBuilder.Append(llist[i]);
                }

                hasStateEffect = true;
            }

            // Both pooled lists go back to the pool after their text has been written.
            ListPool<string>.Recycle(plist);
            ListPool<string>.Recycle(llist);
        }

        // 状态附带
        if ((int) ContainState > 0)
        {
            // 插入分隔符
            if (hasStateEffect)
            {
                stringBuilder.Append("，");
            }

            stringBuilder.Append("附带");
            // Marks that a state name has already been written, so each later name gets an
            // enumeration comma first.
            var hasMultipleModifierState = false;
            // Walks every state info in the ModifierModel game data and names those whose type
            // bits are all set in ContainState. The output follows the map's order, not bit order.
            foreach (var pair in SingletonMonoBehaviour<ModifierModel>.Instance.mGameData.ModifierStateInfoMap)
            {
                var modifierState = pair.Value;
                if (ContainStates(modifierState.Type) == false)
                    continue;

                if (hasMultipleModifierState)
                {
                    stringBuilder.Append("、");
                }

                stringBuilder.Append(
                    SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierStateDesc(modifierState.Type));
                hasMultipleModifierState = true;
            }

            hasStateEffect = true;
        }

        //状态免疫
        if ((int) AvoidState > 0)
        {
            // 插入分隔符
            if (hasStateEffect)
            {
                stringBuilder.Append("，");
            }

            // The state names sit between a leading "make" word and a trailing "ineffective" word.
            // The same state-map walk is used as for contained states.
            stringBuilder.Append("使");
            var hasMultipleModifierState = false;
            foreach (var pair in SingletonMonoBehaviour<ModifierModel>.Instance.mGameData.ModifierStateInfoMap)
            {
                var modifierState = pair.Value;
                if (IsStateAvoided(modifierState.Type) == false)
                    continue;

                if (hasMultipleModifierState)
                {
                    stringBuilder.Append("、");
                }

                stringBuilder.Append(
                    SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierStateDesc(modifierState.Type));
                hasMultipleModifierState = true;
            }

            stringBuilder.Append("无效");

            hasStateEffect = true;
        }

        // 指定状态免疫
        if (AvoidModifierList != null && AvoidModifierList.Count > 0)
        {
            // A pooled set of display names drops duplicates, so two IDs with the same Name text
            // appear once. IDs with no ModifierInfo are skipped. If none resolve, nothing is
            // written and no comma is added. Names follow the set's enumeration order, not the
            // list order.
            var set = HashSetPool<string>.Get();
            foreach (var s in AvoidModifierList)
            {
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(s);
                if (modifierInfo == null)
                    continue;
                set.Add(modifierInfo.GetText("Name"));
            }

            if (set.Count > 0)
            {
                if (hasStateEffect)
                {
                    stringBuilder.Append("，");
                }

                stringBuilder.Append("免疫");

                bool first = true;
                foreach (var s in set)
                {
                    if (!first)
                    {
                        stringBuilder.Append("、");
                    }

                    stringBuilder.Append("<color=#FF00A5>").Append(s).Append("</color>");
                    first = false;
                }

                stringBuilder.Append("效果");

                hasStateEffect = true;
            }

            HashSetPool<string>.Recycle(set);
        }

        // 每回合效果
        if (getPeriodicEffects && EffectOverTimes != null)
        {
            // 构造开始回合效果
            var effectsOnTurnStart = ListPool<EffectOverTime>.Get();
            // 构造结束回合效果
            var effectsOnTurnEnd = ListPool<EffectOverTime>.Get();
            // Each non-formula effect is sorted by EffectOnTurnEnd. Turn-start effects are always
            // written before turn-end effects, whatever their order in the list.
            foreach (var effect in EffectOverTimes)
            {
                // 公式的部分无法显示，略过
                if (effect.Value.Type == VariableValueType.Formular)
                    continue;

                if (effect.EffectOnTurnEnd)
                {
                    effectsOnTurnEnd.Add(effect);
                }
                else
                {
                    effectsOnTurnStart.Add(effect);
                }
            }

            // 先处理开始回合效果
            if (effectsOnTurnStart.Count > 0)
            {
                // 插入分隔符
                if (hasStateEffect)
                {
                    stringBuilder.Append("，");
                }

                stringBuilder.Append("每回合开始时");
                AppendPeriodicEffectsText(stringBuilder, effectsOnTurnStart);
                hasStateEffect = true;
            }

            // 再处理结束回合效果
            if (effectsOnTurnEnd.Count > 0)
            {
                // 插入分隔符
                if (hasStateEffect)
                {
                    stringBuilder.Append("，");
                }

                stringBuilder.Append("每回合结束时");
                AppendPeriodicEffectsText(stringBuilder, effectsOnTurnEnd);
                hasStateEffect = true;
            }

            ListPool<EffectOverTime>.Recycle(effectsOnTurnStart);
            ListPool<EffectOverTime>.Recycle(effectsOnTurnEnd);
        }
    }

    /// <summary>
    /// Writes each effect, separated by an enumeration comma. EffectFlag 0 is an HP change and any
    /// other value is an inner-energy change. IsNegative switches the wording from recovery in
    /// green to damage or loss in red. IsPercentage makes the amount a percent of the maximum. For
    /// example, a non-negative HP effect of 10 with IsPercentage reads as recovering 10% of max HP.
    /// </summary>
    private void AppendPeriodicEffectsText(StringBuilder stringBuilder, List<EffectOverTime> effectList)
    {
        bool isFirst = true;
        foreach (var effect in effectList)
        {
            if (!isFirst)
            {
                stringBuilder.Append("、");
            }
            else
            {
                isFirst = false;
            }
            // 气血变化
            if (effect.EffectFlag == 0)
            {
                // 非负面效果，表示正面效果
                if (!effect.IsNegative)
                {
                    stringBuilder.Append("恢复").Append("<color=#00ff00>").Append(effect.Value.value);
                    if (effect.IsPercentage) stringBuilder.Append("%</color>最大气血");
                    else stringBuilder.Append("</color>点气血");
                }
                else
                {
                    stringBuilder.Append("受到").Append("<color=#ff0000>").Append(effect.Value.value);
                    if (effect.IsPercentage) stringBuilder.Append("%</color>最大气血的");
                    else stringBuilder.Append("</color>点");
                    // Only negative HP effects name a damage type, appended after the amount.
                    stringBuilder.Append(effect.DamageType.ToChinese());
                }
            }
            // 内力变化
            else
            {
                // 非负面效果，表示正面效果
                if (!effect.IsNegative)
                {
                    stringBuilder.Append("恢复").Append("<color=#00ff00>").Append(effect.Value.value);
                    if (effect.IsPercentage) stringBuilder.Append("%</color>最大内力");
                    else stringBuilder.Append("</color>点内力");
                }
                else
                {
                    stringBuilder.Append("损失").Append("<color=#ff0000>").Append(effect.Value.value);
                    if (effect.IsPercentage) stringBuilder.Append("%</color>最大内力");
                    else stringBuilder.Append("</color>点内力");
                }
            }
        }
    }

    /// <summary>
    /// Appends each attack effect's description and then each defence effect's, with no separator
    /// added between them.
    /// </summary>
    public void GetCombatEffectsDesc(StringBuilder stringBuilder) 
    {
        if (AttackEffectList != null) 
        {
            foreach (var e in AttackEffectList)
            {
                //没有名字代表这个特效不展示
                if (string.IsNullOrEmpty(e.Name))
                {
                    continue;
                }
                stringBuilder.Append(e.GetDesc());
            }
        }

        if (DefenceEffectList != null)
        {
            foreach (var e in DefenceEffectList)
            {
                //没有名字代表这个特效不展示
                if (string.IsNullOrEmpty(e.Name))
                {
                    continue;
                }
                stringBuilder.Append(e.GetDesc());
            }
        }
    }

}

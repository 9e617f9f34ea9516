/*
 * Recomputes a character's stats from game data. A full pass, UpdateAllStat, clears each stat's
 * factors and constants and reapplies bonuses from settings, nature, injuries, stored changes,
 * school-only bonuses, modifiers, poisons, acupoints and equipment. It then rewrites each raw base
 * value through the UpdateRaw formulas, in an order where later formulas read values written by
 * earlier ones. A single-stat update, UpdateStat, runs a handler that Init found by reflection.
 * When the value moves, it cascades to the properties the config lists as affected and notifies
 * the character. Two flags on the singleton switch that cascade and notification off during the
 * full pass.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Callers reach this component through
/// SingletonMonoBehaviour&lt;CharacterStatUtility&gt;.Instance, and the handlers Init creates are
/// bound to that instance rather than to the object Init runs on.
/// </summary>
public class CharacterStatUtility : SingletonMonoBehaviour<CharacterStatUtility>
{
    /// <summary>
    /// Direction passed to SetProperty: UnUse negates the incoming amount before anything is
    /// applied, so the same property list applied with Use and then UnUse feeds opposite-signed
    /// amounts under the same source.
    /// </summary>
    public enum StatAction
    {
        Use = 0,
        UnUse = 1
    }

    /// <summary>
    /// Keyed by the int value of a property type, holding that property's UpdateRaw method. It is
    /// filled only in Init, so a property without a matching private method has no entry and
    /// UpdateStat does nothing for it.
    /// </summary>
    Dictionary<int, Func<Character, bool>> mHandlerMap;
    /// <summary>
    /// When false, OnPropertyChanged skips recomputing effectProperties. UpdateAllStat clears it
    /// while stats are rebuilt, so each raw update runs once in the pass's fixed order instead of
    /// recursing into its dependents.
    /// </summary>
    bool AllowUpdateRelateProperties;
    /// <summary>
    /// When false, OnPropertyChanged does not call character.OnStatValueChanged. UpdateAllStat
    /// keeps it false until its last line, so a full recompute raises no per-stat change events.
    /// </summary>
    bool AllowOnStatValueChanged;
    /// <summary>
    /// Holds the special force skills (type 0) fetched once per full pass. It is non-null only
    /// between the Get and Recycle calls in UpdateAllStat or UpdateAllStatInEditor, and while it is
    /// set, CalcMP, CalcHP and CalcManaCost read it instead of building their own pooled list.
    /// </summary>
    List<MartialSkillData> m_SpecialForceList;

    /// <summary>
    /// Must run before UpdateStat, which otherwise has no map to read. For every entry of
    /// ChrPropertyInfoMap it appends the string FastToString returns for the property to
    /// "UpdateRaw". For example, a property whose string is "HP" binds to UpdateRawHP. Each call
    /// allocates a fresh map, so calling Init again rebuilds the handlers from scratch.
    /// </summary>
    public void Init()
    {
        // Both flags start enabled, so UpdateStat and SetProperty cascade and notify outside a
        // full pass.
        AllowUpdateRelateProperties = true;
        AllowOnStatValueChanged = true;
        mHandlerMap = new Dictionary<int, Func<Character, bool>>();

        var selfType = typeof(CharacterStatUtility);
        // The dictionary key, not infoData.property, becomes the handler key, and UpdateStat looks
        // handlers up by (int)propertyName, so the config's keys must equal the enum values.
        foreach (var kv in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap)
        {
            CharacterProperty infoData = kv.Value;
            var PropertyName = "UpdateRaw" + EnumExtension.FastToString(infoData.property, (int)infoData.property);
            // Only non-public instance methods are searched, which is why every UpdateRaw method
            // is private; a public method of the same name would not be bound.
            MethodInfo methodInfo = selfType.GetMethod(PropertyName, BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo != null)
            {
                // Delegate.CreateDelegate throws if a method with the expected name does not have
                // the signature bool(Character). The delegate targets the singleton Instance, not
                // necessarily this object.
                var handler = (Func<Character, bool>)Delegate.CreateDelegate(typeof(Func<Character, bool>),
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance, methodInfo);
                mHandlerMap.Add(kv.Key, handler);
            }
        }
    }

    /// <summary>
    /// 根据属性类型更新属性值
    /// </summary>
    public void UpdateStat(CharacterPropertyType propertyName, Character character)
    {
        // A handler rewrites the raw value and returns whether the value it checks changed;
        // OnPropertyChanged runs only then. lastValue is always the stat's CurrentValue taken
        // before the handler, even for handlers such as UpdateRawHP that compare MaxValue.
        if (mHandlerMap.TryGetValue((int)propertyName, out Func<Character, bool> handler))
        {
            CharacterProperty PropertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(propertyName);
            var stat = character.GetStat(propertyName);
            int lastValue = stat.CurrentValue;
            // For properties flagged ChangeWithMaxValue, the stat caches its value through
            // CacheValueForComplexStat before the handler rewrites the maximum.
            if (PropertyInfo.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
            {
                stat.CacheValueForComplexStat();
            }

            if (handler(character))
            {
                if (PropertyInfo != null)
                {
                    // updateRelateProperties is passed as true here, so a change can recurse: each
                    // affected property runs UpdateStat in turn and may cascade further.
                    OnPropertyChanged(PropertyInfo, character, true, lastValue, stat.CurrentValue);
                }
            }
        }
    }

    /// <summary>
    /// Shared tail of UpdateStat and both SetProperty overloads. For example, last 120 and current
    /// 150 give an offset of 30: each listed effectProperty is recomputed, then the character is
    /// told of the +30 change.
    /// </summary>
    void OnPropertyChanged(CharacterProperty property, Character character, bool updateRelateProperties, int lastValue, int currentValue)
    {
        int offset = currentValue - lastValue;
        // An unchanged value returns at once. This is also the only point where a cascade chain
        // stops, since recursion ends only where a recompute leaves the value as it was.
        if (offset == 0)
        {
            return;
        }

        //连带影响
        if (AllowUpdateRelateProperties && updateRelateProperties && property.effectProperties != null)
        {
            // How deep this recursion goes depends on the effectProperties graph in the config,
            // because each entry calls back into UpdateStat.
            foreach (var i in property.effectProperties)
            {
                UpdateStat(i, character);
            }
        }

        if (AllowOnStatValueChanged)
        {
            // Runs after the cascade, so dependent stats have already been recomputed when the
            // character is notified.
            character.OnStatValueChanged(property.property, lastValue, currentValue, offset);
        }
    }

    #region 设置增减的额外属性

    /// <summary>
    /// 设置增减的额外属性
    /// </summary>
    /// <param name="multiple">效果倍率(Use为1,UnUse为-1)</param>
    public void SetProperties(Character character, List<AdditionalProperty> properties, StatAction action, StatSource source, bool updateRelateProperty = true, int multiple = 1)
    {
        // Each property's configured value is evaluated with a null context, multiplied by
        // multiple, and applied through the float SetProperty. For example, value 5 with multiple
        // -1 and Use applies -5. Passing both multiple -1 and UnUse negates twice, which gives +5.
        if (properties != null && properties.Count > 0)
        {
            foreach (var curProperty in properties)
            {
                SetProperty(character, curProperty, curProperty.Value.GetFloatValue(null) * multiple, action, source, updateRelateProperty);
            }
        }
    }

    /// <summary>
    /// 设置增减的额外属性
    /// </summary>
    public void SetProperties(Character character, List<AdditionalProperty> properties, StatAction action, StatSource source, int quality, bool updateRelateProperty, Context context = null)
    {
        // The quality factor scales only values that help the character: positive values of normal
        // properties and negative values of properties flagged Negative. For example, with factor
        // 1.5, +10 on a normal property becomes +15, while -10 on it stays -10.
        if (properties != null && properties.Count > 0)
        {
            ItemQualityInfo qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(quality);
            float qualityFactor = qualityInfo.GetEffectFactor(QualityEffect.AdditionalProperty);
            foreach (var curProperty in properties)
            {
                CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(curProperty.property);
                // The value is evaluated against context, which is null when the caller omits it.
                float value = curProperty.Value.GetFloatValue(context);
                //负面属性增加品阶负面效果， 普通属性增加品阶正面效果
                if ((!propertyInfo.HasFlag(ChrPropertyFlags.Negative) && value > 0) || (propertyInfo.HasFlag(ChrPropertyFlags.Negative) && value < 0))
                {
                    value *= qualityFactor;
                }
                SetProperty(character, curProperty, value, action, source, updateRelateProperty);
            }
        }
    }
    
    ///<summary>
    ///设置增减的额外属性
    ///Values中的值从左往右依次对应properties中的各条属性
    ///</summary>
    ///<param> character 执行角色</param>
    ///<param> properties 属性集合</param>
    ///<param> Values 各条属性对应的值</param>
    ///<param> action 增减属性</param>
    ///<param> source 属性来源</param>
    public void SetProperties(Character character, List<AdditionalProperty> properties, List<int> Values, StatAction action, StatSource source, bool updateRelateProperty)
    {
        // Values are matched to properties by position and override each property's configured
        // value. Values must have at least as many entries as properties; extra entries are
        // ignored because the loop runs over properties.
        if (Values != null && Values.Count > 0 && properties != null && properties.Count > 0)
        {
            int tempValue = 0;
            foreach (var curProperty in properties)
            {
                SetProperty(character, curProperty, Values[tempValue++], action, source, updateRelateProperty);
            }
        }
    }

    /// <summary>
    /// 设置增减的额外属性
    /// </summary>
    /// <param name="Values">属性额外浮动范围</param>
    public void SetProperties(Character character, List<AdditionalProperty> properties, List<float> Values, StatAction action, StatSource source, bool updateRelateProperty)
    {
        // The float twin of the overload above, with the same positional pairing. The float path
        // lets Restore entries be rounded up by CeilToInt instead of truncated.
        if (Values != null && Values.Count > 0 && properties != null && properties.Count > 0)
        {
            int tempValue = 0;
            foreach (var curProperty in properties)
            {
                SetProperty(character, curProperty, Values[tempValue++], action, source, updateRelateProperty);
            }
        }
    }

    /// <summary>
    /// Add changes the stat's factor or constant under the given source; Restore changes the raw
    /// value directly through the character. A property with no stat does nothing, and effect types
    /// other than Add and Restore are ignored.
    /// </summary>
    public void SetProperty(Character character, AdditionalProperty additionalProperty, int value, StatAction action, StatSource source, bool updateRelateProperties)
    {
        if (action == StatAction.UnUse)
        {
            value = -value;
        }

        var stat = character.GetStat(additionalProperty.property);
        if (stat != null)
        {
            switch (additionalProperty.effectType)
            {
                case PropertyEffectType.Add:
                {
                    int oldValue = stat.CurrentValue;
                    var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(additionalProperty.property);
                    // IsFactor goes to the factor only for properties not flagged Percentage; on
                    // Percentage properties the amount is added as a constant instead.
                    if (additionalProperty.IsFactor && !propertyInfo.HasFlag(ChrPropertyFlags.Percentage))
                    {
                        stat.ChangeFactor(source, value);
                    }
                    else
                    {
                        stat.ChangeConstant(source, value);
                    }
                    // Add passes the caller's updateRelateProperties through, so bulk appliers can
                    // pass false and defer dependent recomputes to the full pass.
                    OnPropertyChanged(propertyInfo, character, updateRelateProperties, oldValue, stat.CurrentValue);
                    break;
                }
                case PropertyEffectType.Restore:
                {
                    int oldValue = stat.CurrentValue;
                    var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(additionalProperty.property);
                    if (additionalProperty.IsFactor && !propertyInfo.HasFlag(ChrPropertyFlags.Percentage))
                    {
                        // Integer arithmetic truncates toward zero. For example, CurrentValue 250
                        // with value 15 gives 3750 / 100 = 37, and with UnUse gives -37.
                        character.ChangeStatRawValue(additionalProperty.property, stat.CurrentValue * value / 100);
                    }
                    else
                    {
                        character.ChangeStatRawValue(additionalProperty.property, value);
                    }
                    // Restore always passes false, so it never cascades into related properties
                    // regardless of the argument.
                    OnPropertyChanged(propertyInfo, character, false, oldValue, stat.CurrentValue);
                    break;
                }
            }
        }

    }

    /// <summary>
    /// Add passes the float amount through unchanged; Restore rounds with CeilToInt. Small positive
    /// restores therefore round up to at least 1, and negative ones round toward zero.
    /// </summary>
    public void SetProperty(Character character, AdditionalProperty additionalProperty, float value, StatAction action, StatSource source, bool updateRelateProperties)
    {
        if (action == StatAction.UnUse)
        {
            value = -value;
        }

        var stat = character.GetStat(additionalProperty.property);
        if (stat != null)
        {
            switch (additionalProperty.effectType)
            {
                case PropertyEffectType.Add:
                {
                    int oldValue = stat.CurrentValue;
                    var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(additionalProperty.property);
                    if (additionalProperty.IsFactor && !propertyInfo.HasFlag(ChrPropertyFlags.Percentage))
                    {
                        stat.ChangeFactor(source, value);
                    }
                    else
                    {
                        stat.ChangeConstant(source, value);
                    }

                    OnPropertyChanged(propertyInfo, character, updateRelateProperties, oldValue, stat.CurrentValue);
                    break;
                }
                case PropertyEffectType.Restore:
                {
                    int oldValue = stat.CurrentValue;
                    var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(additionalProperty.property);
                    if (additionalProperty.IsFactor && !propertyInfo.HasFlag(ChrPropertyFlags.Percentage))
                    {
                        // For example, CurrentValue 250 with value 15 gives ceil(37.5) = 38, while
                        // the UnUse form gives ceil(-37.5) = -37, so here the two directions
                        // differ by one.
                        character.ChangeStatRawValue(additionalProperty.property, Mathf.CeilToInt(stat.CurrentValue * value * 0.01f));
                    }
                    else
                    {
                        character.ChangeStatRawValue(additionalProperty.property, Mathf.CeilToInt(value));
                    }
                    OnPropertyChanged(propertyInfo, character, false, oldValue, stat.CurrentValue);
                    break;
                }
            }
        }
    }

    #endregion

    #region 特殊状态属性计算

    /// <summary>
    /// 包括内伤的特殊状态造成的增减属性
    /// </summary>
    void CalculateModifierProperty(Character character)
    {
        // IDs are gathered into a pooled list that is returned when the using block ends. Each ID
        // that resolves to a modifier feeds its CacheValues, matched by position to the info's
        // Properties, into SetProperties under the Modifier source without cascading. IDs with no
        // modifier are skipped.
        List<int> modifierList;
        using (ListPool<int>.Block(out modifierList))
        {
            character.GetAllModifierIDList(modifierList);

            foreach (int modifierID in modifierList)
            {
                Modifier curModifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                if (curModifier != null)
                {
                    var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(curModifier.InfoID);
                    // CheckValues runs before CacheValues is read, so the values applied are the
                    // ones it leaves behind.
                    curModifier.CheckValues();
                    SetProperties(character, modifierInfo.Properties, curModifier.CacheValues, StatAction.Use, StatSource.Modifier, false);
                }
            }
        }
    }

    /// <summary>
    /// 更新角色内伤列表中的各内伤的实时属性数值
    /// </summary>
    void CalculateInjuryProperty(Character character)
    {
        // Injuries whose info is found have their effect values cleared and rebuilt by
        // UpdateEffect. The others are gathered and removed after the loop, because removing from
        // a Dictionary while enumerating it throws.
        if (character.InjuryMap != null)
        {
            List<string> removeList;
            using (ListPool<string>.Block(out removeList))
            {
                foreach (var kv in character.InjuryMap)
                {
                    InjuryInfo injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(kv.Key);
                    if (injuryInfo != null)
                    {
                        kv.Value.ClearEffectValues();
                        kv.Value.UpdateEffect(injuryInfo, character);
                    }
                    else
                    {
                        removeList.Add(kv.Key);
                    }
                }

                foreach (var id in removeList)
                {
                    character.InjuryMap.Remove(id);
                }
            }
        }
    }

    /// <summary>
    /// 计算所有中毒状态的扣除属性
    /// </summary>
    void CalculatePoisonProperty(Character character)
    {
        if (character.PoisonList != null)
        {
            // Walking backwards lets RemoveAt drop IDs with no poison entry without shifting the
            // indexes still to be visited.
            for (int i = character.PoisonList.Count - 1; i >= 0; --i)
            {
                int id = character.PoisonList[i];
                Poison poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(id);
                if (poison != null)
                {
                    poison.ApplyEffectProperty();
                }
                else
                {
                    character.PoisonList.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Reapplies the character's stored per-property constant and factor changes under
    /// StatSource.Other after the clear in UpdateAllStat. Keys are property type ints, and keys
    /// with no stat are skipped.
    /// </summary>
    void CalcPersistProperty(Character character)
    {
        if (character.ChangedConsts != null)
        {
            foreach (KeyValuePair<int, float> kv in character.ChangedConsts)
            {
                var stat = character.GetStat((CharacterPropertyType)kv.Key);
                if (stat == null)
                {
                    continue;
                }
                stat.ChangeConstant(StatSource.Other, kv.Value);
            }
        }

        if (character.ChangedFactors != null)
        {
            foreach (KeyValuePair<int, float> kv in character.ChangedFactors)
            {
                var stat = character.GetStat((CharacterPropertyType)kv.Key);
                if (stat == null)
                {
                    continue;
                }
                stat.ChangeFactor(StatSource.Other, kv.Value);
            }
        }
    }

    /// <summary>
    /// Adds flat Difficulty-source constants: 50 to WorkEfficiency and 30000 to Mood. UpdateAllStat
    /// calls this only for school members on Easy difficulty, and a missing stat is skipped.
    /// </summary>
    void CalcNewbieAddition(Character character)
    {
        var wuXing = character.GetStat(CharacterPropertyType.WorkEfficiency);
        wuXing?.ChangeConstant(StatSource.Difficulty, 50);

        var mood = character.GetStat(CharacterPropertyType.Mood);
        mood?.ChangeConstant(StatSource.Difficulty, 30000);
    }

    /// <summary>
    /// 计算五段以上内功心法对相应的外功和轻功的品阶加成
    /// </summary>
    void CalcAllMartialAddition(Character character)
    {
        // Rebuilds MartialAdditionMap (target, then skill grade, then bonus) from scratch on each
        // pass, so bonuses never carry over. Force maps to target 2, Dodge to 1, the five weapon
        // types to 0, and other types are skipped. Per target and grade, the first qualifying
        // skill sets the grade's base from MartialAdditionMap, and each further one adds 1 up to
        // the grade's limit.
        if (character.MartialAdditionMap == null)
        {
            character.MartialAdditionMap = new Dictionary<int, Dictionary<int, int>>();
        }
        else
        {
            character.MartialAdditionMap.Clear();
        }

        // Compared with ==, so only skills at exactly this level take part.
        int theLvlBar = 500;
        if (character.MartialSkills != null)
        {
            foreach (KeyValuePair<string, MartialSkillData> kv in character.MartialSkills)
            {
                if (kv.Value.Lvl == theLvlBar)
                {
                    MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(kv.Value.ID);
                    foreach (int type in martialSkillInfo.TypeList)
                    {
                        int targetType = -1;
                        switch ((MartialSkillType)type)
                        {
                            case MartialSkillType.Force:
                                targetType = 2;
                                break;
                            case MartialSkillType.Dodge:
                                targetType = 1;
                                break;
                            case MartialSkillType.Fist:
                            case MartialSkillType.Sword:
                            case MartialSkillType.Blade:
                            case MartialSkillType.Staff:
                            case MartialSkillType.Hidden:
                                targetType = 0;
                                break;
                        }

                        if (targetType != -1)
                        {
                            if (!character.MartialAdditionMap.TryGetValue(targetType, out var gradeMap))
                            {
                                gradeMap = new Dictionary<int, int>();
                                character.MartialAdditionMap[targetType] = gradeMap;
                            }

                            // For example, with base 2 and limit 4 for a grade, the first
                            // qualifying skill stores 2, the second 3 and the third 4; a fourth is
                            // refused because 4 is not below the limit.
                            int limit = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MartialAdditionLimitMap[martialSkillInfo.Grade];
                            //不存在 或 加成值小于上限
                            if (!gradeMap.TryGetValue(martialSkillInfo.Grade, out var curMartialAdditionValue) ||
                                curMartialAdditionValue < limit)
                            {
                                // TryGetValue leaves 0 when the grade is absent, so a missing
                                // entry and a stored 0 both take the base-value branch.
                                if (curMartialAdditionValue > 0)
                                {
                                    //最多+1 但不能超过上限
                                    curMartialAdditionValue = Mathf.Clamp(curMartialAdditionValue + 1, 0, limit);//加成品质逐渐+1
                                }
                                else
                                {
                                    curMartialAdditionValue = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MartialAdditionMap[martialSkillInfo.Grade];
                                }
                                gradeMap[martialSkillInfo.Grade] = curMartialAdditionValue;
                            }
                        }
                    }
                }
            }
        }

        // Each target key is cast straight to CharacterPropertyType, so the summed bonus lands on
        // whichever stat has enum value 0, 1 or 2.
        foreach (var kv in character.MartialAdditionMap)
        {
            int add = 0;
            //不同种类功法的品阶增加
            foreach (var gradeFLevel in kv.Value)
            {
                add += gradeFLevel.Value;
            }
            // Targets whose grade bonuses sum to 0 or less add nothing.
            if (add > 0)
            {
                var stat = character.GetStat((CharacterPropertyType)kv.Key);
                if (stat == null)
                {
                    continue;
                }
                stat.ChangeConstant(StatSource.Martial, add);
            }
        }
    }

    //文武加成
    public void CalcLiterateAddition(Character character, bool set)
    {
        // Below level 500 the addition is ceil(Lvl / 31.25): level 100 gives ceil(3.2) = 4, and
        // 499 gives 16. At 500 or more it is 17. Without knowledge data the previous
        // LiterateAddition is kept, and with set false only that cached value is refreshed.
        var knowledgeSkillData = character.GetKnowledgeData(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.LiterateID);
        if (knowledgeSkillData != null)
        {
            if (knowledgeSkillData.Lvl < 500)
            {
                character.LiterateAddition = Mathf.CeilToInt(knowledgeSkillData.Lvl / 31.25f);
            }
            else
            {
                character.LiterateAddition = 17;
            }
        }

        if (set)
        {
            var wuXing = character.GetStat(CharacterPropertyType.WuXing);
            // The addition goes on WuXing as a Read-source constant, cleared and reapplied on each
            // full pass.
            wuXing?.ChangeConstant(StatSource.Read, character.LiterateAddition);
        }
    }

    /// <summary>
    /// Applies each equipped item with Use and without cascading. The entry with key 0 is skipped
    /// while Disarm is effective, and IDs without item data are skipped.
    /// </summary>
    void CalculateEquipmentProperty(Character character)
    {
        bool disarm = character.IsStateEffective(ModifierState.Disarm);
        foreach (var kv in character.EquipMap)
        {
            if (kv.Key == 0 && disarm)
            {
                continue;
            }
            ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(kv.Value);
            itemData?.EquipmentApply(character, StatAction.Use, false);
        }
    }

    /// <summary>
    /// Editor variant: equipment comes from the character's CharacterInfo template instead of a
    /// live EquipMap, and every template entry is applied.
    /// </summary>
    void CalculateEquipmentPropertyInEditor(Character character)
    {
        CharacterInfo chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(character.InfoID);
        foreach (var kv in chrInfo.EquipMap)
        {
            EditorEquipData item = kv.Value;

            item.EquipmentApply(character, StatAction.Use, false);
        }
    }

    /// <summary>
    /// Applies the properties of each setting and each characteristic, both under the ChrSetting
    /// source and without cascading; entries with no matching data are skipped.
    /// </summary>
    void CalculateChrSettingProperty(Character character)
    {
        List<CharacterSettingData> mCharacterSetting = character.characterSettings;

        if (mCharacterSetting != null)
        {
            foreach (var settingData in mCharacterSetting)
            {
                CharacterSetting curSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(settingData.type, settingData.index);
                if (curSetting != null)
                {
                    SetProperties(character, curSetting.Properties, StatAction.Use, StatSource.ChrSetting, false);
                }
            }
        }

        if (character.Characteristics != null)
        {
            foreach (var characteristic in character.Characteristics)
            {
                Characteristic curChrs = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(characteristic);
                if (curChrs != null)
                {
                    SetProperties(character, curChrs.Properties, StatAction.Use, StatSource.ChrSetting, false);
                }
            }
        }
    }

    void CalculateNatureProperty(Character character)
    {
        // Fixed bonuses per nature under the ChrNature source, where ChangeConstant adds points
        // and ChangeFactor a factor amount. Natures not listed add nothing, and a missing stat is
        // skipped by the null-conditional call.
        switch (character.GetNature())
        {
            case (int)ChrNature.Honest:
            {
                var damageReturn = character.GetStat(CharacterPropertyType.DamageReturn);
                damageReturn?.ChangeConstant(StatSource.ChrNature, 10);

                var maxHP = character.GetStat(CharacterPropertyType.HP);
                maxHP?.ChangeFactor(StatSource.ChrNature, 10);
                break;
            }
            case (int)ChrNature.Sinister:
            {
                var critHit = character.GetStat(CharacterPropertyType.CritHitChance);
                critHit?.ChangeConstant(StatSource.ChrNature, 10);

                var valueHitChance = character.GetStat(CharacterPropertyType.HitChance);
                valueHitChance?.ChangeConstant(StatSource.ChrNature, 100);
                break;
            }
            case (int)ChrNature.Cunning:
            {
                var valueDodgeChance = character.GetStat(CharacterPropertyType.DodgeChance);
                valueDodgeChance?.ChangeConstant(StatSource.ChrNature, 100);

                var atkSpeed = character.GetStat(CharacterPropertyType.AtkSpeed);
                atkSpeed?.ChangeFactor(StatSource.ChrNature, 10);
                break;
            }
            case (int)ChrNature.Cruel:
            {
                var atk = character.GetStat(CharacterPropertyType.Atk);
                atk?.ChangeFactor(StatSource.ChrNature, 10);

                var forceAtkAdd = character.GetStat(CharacterPropertyType.ForceAtk);
                forceAtkAdd?.ChangeFactor(StatSource.ChrNature, 10);

                var critHitDamage = character.GetStat(CharacterPropertyType.CritHitDamage);
                critHitDamage?.ChangeConstant(StatSource.ChrNature, 20);
                break;
            }
            case (int)ChrNature.Frank:
            {
                var valueCounterAttackChance = character.GetStat(CharacterPropertyType.CounterAttack);
                valueCounterAttackChance?.ChangeConstant(StatSource.ChrNature, 10);

                var antiCriHitChance = character.GetStat(CharacterPropertyType.AntiCriHitChance);
                antiCriHitChance?.ChangeConstant(StatSource.ChrNature, 10);
                break;
            }
        }
    }

    /// <summary>
    /// Applies the properties of every acupoint that is on, under the Channel source and without
    /// cascading. The channel root data for character.ID must exist, because it is read without a
    /// check.
    /// </summary>
    void CalcChannelProperty(Character character)
    {
        ChrChannelRootData channelRootData = SingletonMonoBehaviour<ChannelModel>.Instance
            .GetChannelRootData(character.ID);

        foreach (KeyValuePair<int, AcupointData> kv in channelRootData.AcupointDataMap)
        {
            int id = kv.Key;
            AcupointData acupointData = kv.Value;
            if (acupointData.IsOn)
            {
                AcupointInfo info = SingletonMonoBehaviour<ChannelModel>.Instance.GetAcupointInfo(id);
                // Acupoints without info or without properties are skipped.
                if (info != null && info.Properties != null)
                {
                    SetProperties(character, info.Properties, StatAction.Use, StatSource.Channel, false);
                }
            }
        }
    }

    #endregion

    #region 直接属性

    //伤害减免值
    bool UpdateRawDamageReduce(Character character)
    {
        // Every UpdateRaw method follows one pattern: read the old value, write a freshly computed
        // raw value, and return whether it changed, which is what UpdateStat uses to decide on a
        // cascade. Here GenGu 45 gives ceil(31.5) = 32.
        var stat = character.GetStat(CharacterPropertyType.DamageReduce);
        int oldValue = stat.CurrentValue;
        int rawGenGu = character.GetCurrentValue(CharacterPropertyType.GenGu);
        stat.SetCurrentRawValue(CalcDamageReduce(rawGenGu));
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawMaxLoad(Character character)
    {
        // Raw value is 500 plus 55 per point of LvLi; for example, LvLi 20 gives 1600.
        var stat = character.GetStat(CharacterPropertyType.MaxLoad);
        int oldValue = stat.CurrentValue;
        int rawLiLiang = character.GetCurrentValue(CharacterPropertyType.LvLi);
        stat.SetCurrentRawValue(500 + rawLiLiang * 55);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawMP(Character character)
    {
        // Writes the maximum rather than the current value, and the change test compares maxima.
        var stat = character.GetStat(CharacterPropertyType.MP);
        int oldValue = stat.MaxValue;
        int value = CalcMP(character);
        stat.SetMaxValueRaw(value);
        return stat.MaxValue != oldValue;
    }

    bool UpdateRawHP(Character character)
    {
        // Like UpdateRawMP, this sets and compares MaxValue; CalcHP reads GenGu, age and force
        // skills.
        var stat = character.GetStat(CharacterPropertyType.HP);
        int oldValue = stat.MaxValue;
        int value = CalcHP(character);
        stat.SetMaxValueRaw(value);
        return stat.MaxValue != oldValue;
    }

    bool UpdateRawBaseManaCost(Character character)
    {
        // Cost comes from CalcManaCost, which uses the shared special force list when a full pass
        // set it.
        var stat = character.GetStat(CharacterPropertyType.BaseManaCost);
        int oldValue = stat.CurrentValue;
        int value = CalcManaCost(character);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawAtk(Character character)
    {
        // The character's attack skill type selects both the equipped skill here and the basic
        // skill inside CalcAtk.
        var stat = character.GetStat(CharacterPropertyType.Atk);
        int oldValue = stat.CurrentValue;
        int atkType = character.GetAtkMartialSkillType();
        MartialSkillData equipedSkill = character.GetEquipedMartialSkillByType(atkType);
        int value = CalcAtk(character, atkType, equipedSkill);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawDef(Character character)
    {
        // The equipped skill of type 0 is passed, the same type CalcDef uses for its basic skill.
        var stat = character.GetStat(CharacterPropertyType.Def);
        int oldValue = stat.CurrentValue;
        int value = CalcDef(character, character.GetEquipedMartialSkillByType(0));
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawForceAtk(Character character)
    {
        // Uses the same attack-type selection as UpdateRawAtk, with CalcForceAtk's GenGu-based
        // formula.
        var stat = character.GetStat(CharacterPropertyType.ForceAtk);
        int oldValue = stat.CurrentValue;
        int atkType = character.GetAtkMartialSkillType();
        MartialSkillData equipedSkill = character.GetEquipedMartialSkillByType(atkType);
        int value = CalcForceAtk(character, atkType, equipedSkill);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawForceDef(Character character)
    {
        // The equipped type 0 skill feeds CalcForceDef, which also applies any martial special
        // factor.
        var stat = character.GetStat(CharacterPropertyType.ForceDef);
        int oldValue = stat.CurrentValue;
        int value = CalcForceDef(character, character.GetEquipedMartialSkillByType(0));
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawAtkSpeed(Character character)
    {
        // Both the basic and the equipped skill are of type 1, and ShenFa is read as its current
        // value.
        var stat = character.GetStat(CharacterPropertyType.AtkSpeed);
        int oldValue = stat.CurrentValue;
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(1);
        MartialSkillData equipedSkill = character.GetEquipedMartialSkillByType(1);
        int shenFaValue = character.GetCurrentValue(CharacterPropertyType.ShenFa);
        int value = CalcAtkSpeed(shenFaValue, basicSkill, equipedSkill);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawHitChance(Character character)
    {
        // The attack skill type selects the equipped skill and, inside CalcHitChance, the basic
        // skill.
        var stat = character.GetStat(CharacterPropertyType.HitChance);
        int oldValue = stat.CurrentValue;
        int atkType = character.GetAtkMartialSkillType();
        MartialSkillData equipedSkill = character.GetEquipedMartialSkillByType(atkType);
        int value = CalcHitChance(character, atkType, equipedSkill);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawPoZhao(Character character)
    {
        // The attack skill type selects both skills for CalcPoZhao.
        var stat = character.GetStat(CharacterPropertyType.PoZhao);
        int oldValue = stat.CurrentValue;
        int atkType = character.GetAtkMartialSkillType();
        MartialSkillData equipedSkill = character.GetEquipedMartialSkillByType(atkType);
        int value = CalcPoZhao(character, atkType, equipedSkill);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawForcePenetration(Character character)
    {
        // The attack skill type selects both skills for CalcForcePenetration.
        var stat = character.GetStat(CharacterPropertyType.ForcePenetration);
        int oldValue = stat.CurrentValue;
        int atkType = character.GetAtkMartialSkillType();
        MartialSkillData equipedSkill = character.GetEquipedMartialSkillByType(atkType);
        int value = CalcForcePenetration(character, atkType, equipedSkill);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawDodgeChance(Character character)
    {
        // The equipped type 1 skill is passed; CalcDodgeChance looks up the basic type 1 skill
        // itself.
        var stat = character.GetStat(CharacterPropertyType.DodgeChance);
        int oldValue = stat.CurrentValue;
        int value = CalcDodgeChance(character, character.GetEquipedMartialSkillByType(1));
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawParryChance(Character character)
    {
        // The skill comes from GetUsingParrySkill(false) rather than from a type slot.
        var stat = character.GetStat(CharacterPropertyType.ParryChance);
        int oldValue = stat.CurrentValue;
        int value = CalcParryChance(character, character.GetUsingParrySkill(false));
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawForceResistance(Character character)
    {
        // The equipped type 0 skill is passed, and CalcForceResistance applies any martial special
        // factor to it.
        var stat = character.GetStat(CharacterPropertyType.ForceResistance);
        int oldValue = stat.CurrentValue;
        int value = CalcForceResistance(character, character.GetEquipedMartialSkillByType(0));
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawSwordAttainment(Character character)
    {
        // Each attainment sums GetAttainment over skills whose TypeList contains a type int: 4
        // here, then 5 for Blade, 6 for Staff, 3 for Fist, 7 for Hidden, 0 for Force and 1 for
        // Dodge.
        var stat = character.GetStat(CharacterPropertyType.SwordAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 4);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawBladeAttainment(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.BladeAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 5);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawStaffAttainment(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.StaffAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 6);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawFistAttainment(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.FistAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 3);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawHiddenAttainment(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.HiddenAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 7);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawForceAttainment(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.ForceAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 0);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawDodgeAttainment(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.DodgeAttainment);
        int oldValue = stat.CurrentValue;
        int value = CalcAttainment(character, 1);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawPoisonResist(Character character)
    {
        // The basic type 0 skill's level counts, or 0 without one. For example, GenGu 40 and level
        // 100 give ceil(20 + 30) = 50.
        var stat = character.GetStat(CharacterPropertyType.PoisonResist);
        int oldValue = stat.CurrentValue;
        int rawGenGu = character.GetCurrentValue(CharacterPropertyType.GenGu);
        MartialSkillData basicForce = character.GetBasicMartialSkillByType(0);
        int forceLevel = 0;
        if (basicForce != null)
        {
            forceLevel = basicForce.Lvl;
        }
        int value = CalcPoisonResist(rawGenGu, forceLevel);
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawMovePoint(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.MovePoint);
        int oldValue = stat.CurrentValue;
        // Reads the DodgeAttainment stat's current value, so UpdateRawDodgeAttainment must run
        // first, as UpdateAllStat does. The value is 2 below 70, 3 from 70 to 149, and 4 from 150
        // up.
        int shenfaValue = character.GetStat(CharacterPropertyType.DodgeAttainment).CurrentValue;
        int count;
        if (shenfaValue < 70)
        {
            count = 0;
        }
        else if (shenfaValue < 150)
        {
            count = 1;
        }
        else
        {
            count = 2;
        }
        int value = 2 + count;
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawStopMoveLevel(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.StopMoveLevel);
        int oldValue = stat.CurrentValue;
        int value = 0;
        // The raw value is 1 when the effective level for type 1 is 150 or more, else 0.
        if (character.GetMartialSkillEffectiveLevel(1) >= 150)
        {
            value = 1;
        }
        stat.SetCurrentRawValue(value);
        return stat.CurrentValue != oldValue;
    }

    bool UpdateRawEquipLoad(Character character)
    {
        var stat = character.GetStat(CharacterPropertyType.EquipLoad);
        int oldValue = stat.CurrentValue;
        int rawLiLiang = character.GetCurrentValue(CharacterPropertyType.LvLi);
        // Raw value is 100 plus 20 per LvLi; for example, LvLi 20 gives 500.
        stat.SetCurrentRawValue(100 + rawLiLiang * 20);
        // UpdateEquipWeight runs even when the load is unchanged.
        character.UpdateEquipWeight();
        return stat.CurrentValue != oldValue;
    }

    #endregion

    /// <summary>
    /// Full recompute in a fixed order. Both flags are turned off so nothing cascades or notifies
    /// while stats are half rebuilt. Every stat's factors and constants are cleared first, so each
    /// source below applies its bonuses from empty instead of stacking on the previous pass.
    /// </summary>
    public void UpdateAllStat(Character character)
    {
        AllowUpdateRelateProperties = false;
        AllowOnStatValueChanged = false;
        foreach (var stat in character.Stats)
        {
            CharacterProperty property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo((CharacterPropertyType)stat.Key);
            // ChangeWithMaxValue stats cache their value before the clear, as UpdateStat does
            // before a handler.
            if (property.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
            {
                stat.Value.CacheValueForComplexStat();
            }
            stat.Value.ClearFactorAndConstant();
        }

        // The bonus passes all run before the raw formulas, which read attribute values through
        // GetCurrentValue and GetMaxValue.
        CalculateChrSettingProperty(character);
        CalculateNatureProperty(character);
        CalculateInjuryProperty(character);
        CalcPersistProperty(character);
        // Martial additions, the literate addition and the Easy-difficulty bonus apply only to
        // characters that have joined a school.
        if (character.IsJoinedSchool())
        {
            CalcAllMartialAddition(character);
            CalcLiterateAddition(character, true);
            if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty == GameDifficulty.Easy)
            {
                CalcNewbieAddition(character);
            }
        }

        CalculateModifierProperty(character);
        CalculatePoisonProperty(character);
        CalcChannelProperty(character);
        CalculateEquipmentProperty(character);

        // The order matters: UpdateRawMP must come before Atk and ForceAtk, which read the MP
        // maximum, and DodgeAttainment must come before MovePoint, which reads it.
        UpdateRawMaxLoad(character);
        UpdateRawDamageReduce(character);
        // The special force list is fetched once and shared by MP, HP and BaseManaCost. It is then
        // recycled and set to null, so later calls to those Calc methods fetch their own.
        m_SpecialForceList = ListPool<MartialSkillData>.Get();
        character.GetSpecialMartialSkillList(0, m_SpecialForceList);
        UpdateRawMP(character);
        UpdateRawHP(character);
        UpdateRawBaseManaCost(character);
        ListPool<MartialSkillData>.Recycle(m_SpecialForceList);
        m_SpecialForceList = null;
        UpdateRawAtk(character);
        UpdateRawDef(character);
        UpdateRawForceAtk(character);
        UpdateRawForceDef(character);
        UpdateRawAtkSpeed(character);
        UpdateRawHitChance(character);
        UpdateRawPoZhao(character);
        UpdateRawForcePenetration(character);
        UpdateRawDodgeChance(character);
        UpdateRawParryChance(character);
        UpdateRawForceResistance(character);
        UpdateRawSwordAttainment(character);
        UpdateRawBladeAttainment(character);
        UpdateRawFistAttainment(character);
        UpdateRawHiddenAttainment(character);
        UpdateRawStaffAttainment(character);
        UpdateRawForceAttainment(character);
        UpdateRawDodgeAttainment(character);
        UpdateRawPoisonResist(character);
        UpdateRawMovePoint(character);
        UpdateRawStopMoveLevel(character);

        // Cascading is re-enabled before modifiers are added or updated below, while notifications
        // stay off until the end.
        AllowUpdateRelateProperties = true;

        if (character.IsHuman())
        {
            // A human with no EquipMap entry under key 1 receives the static NoCloth modifier;
            // otherwise RemoveNoClothModifier runs.
            if (!character.EquipMap.ContainsKey(1))
            {
                character.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("NoCloth"), -1, 1);
            }
            else
            {
                character.RemoveNoClothModifier();
            }
        }

        // EquipLoad is recomputed after the modifier step, then the weapon overload, martial,
        // mood, tired and hunger modifiers are refreshed in that order.
        UpdateRawEquipLoad(character);
        character.UpdateWeaponOverLoadModifier();
        character.UpdateMartialModifier();
        character.UpdateMoodModifier();
        character.UpdateTiredModifier();
        character.UpdateHungerModifier();
        
        // Notifications stay disabled for the whole pass, so the pass itself raises no
        // OnStatValueChanged events.
        AllowOnStatValueChanged = true;
    }
    /// <summary>
    /// Reduced pass for the editor character: only the nature and template equipment bonuses are
    /// applied. There is no MaxLoad, BaseManaCost, MovePoint, StopMoveLevel or EquipLoad update and
    /// no modifier work. Both flags are restored together at the end.
    /// </summary>
    public void UpdateAllStatInEditor(EditorCharacter character)
    {
        AllowUpdateRelateProperties = false;
        AllowOnStatValueChanged = false;
        foreach (var stat in character.Stats)
        {
            CharacterProperty property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo((CharacterPropertyType)stat.Key);
            if (property.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
            {
                stat.Value.CacheValueForComplexStat();
            }
            stat.Value.ClearFactorAndConstant();
        }

        CalculateNatureProperty(character);
        CalculateEquipmentPropertyInEditor(character);

        UpdateRawDamageReduce(character);
        // The same shared list handling as the full pass, covering MP and HP only.
        m_SpecialForceList = ListPool<MartialSkillData>.Get();
        character.GetSpecialMartialSkillList(0, m_SpecialForceList);
        UpdateRawMP(character);
        UpdateRawHP(character);
        ListPool<MartialSkillData>.Recycle(m_SpecialForceList);
        m_SpecialForceList = null;
        UpdateRawAtk(character);
        UpdateRawDef(character);
        UpdateRawForceAtk(character);
        UpdateRawForceDef(character);
        UpdateRawAtkSpeed(character);
        UpdateRawHitChance(character);
        UpdateRawPoZhao(character);
        UpdateRawForcePenetration(character);
        UpdateRawDodgeChance(character);
        UpdateRawParryChance(character);
        UpdateRawForceResistance(character);
        UpdateRawSwordAttainment(character);
        UpdateRawBladeAttainment(character);
        UpdateRawFistAttainment(character);
        UpdateRawHiddenAttainment(character);
        UpdateRawStaffAttainment(character);
        UpdateRawForceAttainment(character);
        UpdateRawDodgeAttainment(character);
        UpdateRawPoisonResist(character);

        AllowUpdateRelateProperties = true;
        AllowOnStatValueChanged = true;
    }

    #region 各类型属性数值获取

    public int CalcDamageReduce(int gengu)
    {
        // Rounded up, so any positive GenGu gives at least 1.
        return Mathf.CeilToInt(gengu * 0.7f);
    }

    /// <summary>
    /// Returns the best single skill rather than a sum: each skill gives Lvl * (MPFactor *
    /// knowledge factor * 0.15 + 2), and an empty list gives 0. For example, level 100 with
    /// combined factor 10 gives 100 * 3.5 = 350.
    /// </summary>
    float GetMaxMPMartialValue(Character character, List<MartialSkillData> martialList)
    {
        float max = 0;
        foreach (var skill in martialList)
        {
            int lvl = skill.Lvl;
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill.ID);
            float factor = martialSkillInfo.GetProperty(MartialProperty.MPFactor) * martialSkillInfo.GetKnowledgeFactor(character);
            float value = lvl * (factor * 0.15f + 2f);
            if (value > max)
            {
                max = value;
            }
        }

        return max;
    }

    public int CalcMP(Character character, MartialSkillData equipedSkill = null)
    {
        // The result is GenGu * 10, plus the basic force term Lvl * (MPFactor * 0.1 + 2), plus one
        // extra term, rounded up. For example, GenGu 30, a basic level 100 with MPFactor 10, and a
        // best special of 350 give 300 + 300 + 350 = 950.
        int baseValue = character.GetCurrentValue(CharacterPropertyType.GenGu) * 10;

        MartialSkillData basicInnerMartial = character.GetBasicMartialSkillByType(0);
        float basicValue = 0;
        if (basicInnerMartial != null)
        {
            MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicInnerMartial.ID);
            int lvl = basicInnerMartial.Lvl;
            basicValue = lvl * (martialSkillInfo.GetProperty("MPFactor") * 0.1f + 2f);
        }

        float extraValue;
        // A given equipped skill replaces the special-list search. Otherwise, during a full pass
        // the shared list is used, and outside one a pooled list is fetched and recycled here.
        if (equipedSkill == null)
        {
            if (m_SpecialForceList != null)
            {
                extraValue = GetMaxMPMartialValue(character, m_SpecialForceList);
            }
            else
            {
                List<MartialSkillData> martialList = ListPool<MartialSkillData>.Get();
                character.GetSpecialMartialSkillList(0, martialList);
                extraValue = GetMaxMPMartialValue(character, martialList);
                ListPool<MartialSkillData>.Recycle(martialList);
            }
        }
        else
        {
            int lvl = equipedSkill.Lvl;
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            float factor = martialSkillInfo.GetProperty(MartialProperty.MPFactor) * martialSkillInfo.GetKnowledgeFactor(character); ;
            extraValue = lvl * (factor * 0.15f + 2f);
        }
        return Mathf.CeilToInt(baseValue + basicValue + extraValue);
    }

    /// <summary>
    /// Highest Lvl in the list, or 0 for an empty list.
    /// </summary>
    int GetMaxForceLevel(Character character, List<MartialSkillData> martialList)
    {
        int lvl = 0;
        foreach (var skill in martialList)
        {
            if (skill.Lvl > lvl)
            {
                lvl = skill.Lvl;
            }
        }

        return lvl;
    }

    /// <summary>
    /// The cost is 10 + ceil(0.2 * (highest special force level + basic force level / 2)), where
    /// the halving is integer division. For example, special 150 and basic 101 give 150 + 50 = 200,
    /// so 10 + 40 = 50.
    /// </summary>
    public int CalcManaCost(Character character)
    {
        int lvl;
        if (m_SpecialForceList != null)
        {
            lvl = GetMaxForceLevel(character, m_SpecialForceList);
        }
        else
        {
            List<MartialSkillData> martialList = ListPool<MartialSkillData>.Get();
            character.GetSpecialMartialSkillList(0, martialList);
            lvl = GetMaxForceLevel(character, martialList);
            ListPool<MartialSkillData>.Recycle(martialList);
        }

        var basicInnerMartial = character.GetBasicMartialSkillByType(0);
        if (basicInnerMartial != null)
        {
            lvl += basicInnerMartial.Lvl / 2;
        }

        return 10 + Mathf.CeilToInt(lvl * 0.2f);
    }

    /// <summary>
    /// Best single skill by Lvl * HPFactor * knowledge factor * HPFactorTable[grade]; an empty list
    /// gives 0.
    /// </summary>
    float GetMaxHPMartialValue(Character character, List<MartialSkillData> martialList)
    {
        float max = 0;
        foreach (var skill in martialList)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill.ID);
            float factor = martialSkillInfo.GetProperty(MartialProperty.HPFactor) * martialSkillInfo.GetKnowledgeFactor(character);
            float gradeFactor = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.HPFactorTable[martialSkillInfo.Grade];
            float value = skill.Lvl * factor * gradeFactor;
            if (value > max)
            {
                max = value;
            }
        }

        return max;
    }

    /// <summary>
    /// The base is 0 at age 0 or less, 100 + age * GenGu * 0.5 below 50, and 100 + GenGu * 25 from
    /// 50 on. The two formulas meet at age 50. Martial terms are summed, scaled by 0.01 and by 1 +
    /// GenGu / 100. For example, age 20 and GenGu 40 give base 500; a martial sum of 2000 adds 0.01
    /// * 2000 * 1.4 = 28, for 528.
    /// </summary>
    public int CalcHP(Character character, MartialSkillData equipedSkill = null)
    {
        MartialSkillData basicInnerMartial = character.GetBasicMartialSkillByType(0);
        int gen = character.GetCurrentValue(CharacterPropertyType.GenGu);
        int age = character.GetRealAge();

        float baseValue = 0;
        if (age > 0)
        {
            if (age < 50)
            {
                baseValue = 100 + age * gen * 0.5f;
            }
            else
            {
                baseValue = 100 + gen * 25;
            }
        }

        float basicValue = 0;
        if (basicInnerMartial != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicInnerMartial.ID);
            // The basic skill's term uses HPFactor and the grade table but no knowledge factor.
            basicValue += basicInnerMartial.Lvl * martialSkillInfo.GetProperty("HPFactor") *
                          SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.HPFactorTable[martialSkillInfo.Grade];
        }


        float extraValue = 0;
        // The extra term follows the same choice as CalcMP: the equipped skill if given, otherwise
        // the best of the special force list.
        if (equipedSkill == null)
        {
            if (m_SpecialForceList != null)
            {
                extraValue = GetMaxHPMartialValue(character, m_SpecialForceList);
            }
            else
            {
                List<MartialSkillData> martialList = ListPool<MartialSkillData>.Get();
                character.GetSpecialMartialSkillList(0, martialList);
                extraValue = GetMaxHPMartialValue(character, martialList);
                ListPool<MartialSkillData>.Recycle(martialList);
            }
        }
        else
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            float factor = martialSkillInfo.GetProperty(MartialProperty.HPFactor) * martialSkillInfo.GetKnowledgeFactor(character);
            float gradeFactor = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.HPFactorTable[martialSkillInfo.Grade];
            extraValue = equipedSkill.Lvl * factor * gradeFactor;
        }

        return Mathf.CeilToInt(baseValue + 0.01f * (basicValue + extraValue) * (1 + gen * 0.01f));
    }

    public int CalcAtk(Character character, int atkType, MartialSkillData equipedSkill)
    {
        // Reads the MP maximum, so UpdateRawMP must run before this in a full pass.
        int mp = character.GetMaxValue(CharacterPropertyType.MP);
        var basicSkill = character.GetBasicMartialSkillByType(atkType);
        int lilian = character.GetCurrentValue(CharacterPropertyType.Experience);
        int liliang = character.GetCurrentValue(CharacterPropertyType.LvLi);

        // Basic skill level times AtkFactor, plus equipped level times AtkFactor and knowledge
        // factor; only the equipped term is scaled by knowledge.
        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("AtkFactor");
        }

        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("AtkFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }

        // Truncated by the int cast. For example, LvLi 20, factor 1000, Experience 50 and MP 950
        // give 1.2 * 1000 * 0.02 = 24, plus 30, 10 and 19, for 83.
        return (int)((1 + liliang * 0.01f) * factor * 0.02 + liliang * 1.5d + lilian * 0.2f + mp * 0.02f);
    }

    public int CalcDef(Character character, MartialSkillData equipedSkill)
    {
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(0);
        int liliang = character.GetCurrentValue(CharacterPropertyType.LvLi);
        int wuxing = character.GetCurrentValue(CharacterPropertyType.WuXing);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("DefFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            float deffactor = martialSkillInfo.GetProperty("DefFactor");
            // Only the equipped skill's DefFactor is raised by a martial special, as DefFactor *
            // (1 + special factor).
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(equipedSkill.SpecialID, out var martialSpecial) &&
                martialSpecial.TryGetPropertyFactor("DefFactor", out var specialDefFactor))
            {
                deffactor *= 1 + specialDefFactor;
            }
            factor += equipedSkill.Lvl * deffactor * martialSkillInfo.GetKnowledgeFactor(character);
        }

        float attr = wuxing * 0.25f + liliang * 0.75f;

        // Attr weights LvLi 0.75 and WuXing 0.25. For example, attr 20 and factor 1000 give 1.2 *
        // 1000 * 0.03 + 40 = 76, truncated.
        return (int)((1 + attr * 0.01f) * factor * 0.03f + attr * 2f);
    }

    /// <summary>
    /// The same shape as CalcAtk with GenGu in place of LvLi, so it likewise needs the MP maximum
    /// already updated.
    /// </summary>
    public int CalcForceAtk(Character character, int atkType, MartialSkillData equipedSkill)
    {
        int genGu = character.GetCurrentValue(CharacterPropertyType.GenGu);
        int mp = character.GetMaxValue(CharacterPropertyType.MP);
        var basicSkill = character.GetBasicMartialSkillByType(atkType);
        int lilian = character.GetCurrentValue(CharacterPropertyType.Experience);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("ForceAtkFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("ForceAtkFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }

        return (int)((1 + genGu * 0.01f) * factor * 0.02f + genGu * 1.5d + lilian * 0.2f + mp * 0.02f);
    }

    public int CalcForceDef(Character character, MartialSkillData equipedSkill)
    {
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(0);
        int genGu = character.GetCurrentValue(CharacterPropertyType.GenGu);
        int wuxing = character.GetCurrentValue(CharacterPropertyType.WuXing);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("ForceDefFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            float forceDefFactor = martialSkillInfo.GetProperty("ForceDefFactor");
            // As in CalcDef, a martial special factor multiplies only the equipped skill's
            // ForceDefFactor.
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(equipedSkill.SpecialID, out var martialSpecial) &&
                martialSpecial.TryGetPropertyFactor("ForceDefFactor", out var specialForceDefFactor))
            {
                forceDefFactor *= 1 + specialForceDefFactor;
            }
            factor += equipedSkill.Lvl * forceDefFactor * martialSkillInfo.GetKnowledgeFactor(character);
        }

        // GenGu weighs 0.75 and WuXing 0.25, and the result is truncated like CalcDef.
        float attr = genGu * 0.75f + wuxing * 0.25f;

        return (int)((1 + attr * 0.01) * factor * 0.03f + attr * 2f);
    }

    /// <summary>
    /// Uses AtkSpeedFactorTable by grade instead of a skill property, with no knowledge factor. For
    /// example, ShenFa 25 and factor 10 give 1.5 * 10 * 2 + 100 = 130.
    /// </summary>
    public int CalcAtkSpeed(int shenfa, MartialSkillData basicSkill, MartialSkillData equipedSkill)
    {
        float factor = 0;
        if (basicSkill != null)
        {
            MartialSkillInfo basicMartial = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.AtkSpeedFactorTable[basicMartial.Grade];
        }

        if (equipedSkill != null)
        {
            MartialSkillInfo equipedMartial = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.AtkSpeedFactorTable[equipedMartial.Grade];
        }
        return (int)((1 + shenfa * 0.02) * factor * 2d + shenfa * 4);
    }

    public int CalcHitChance(Character character, int atkType, MartialSkillData equipedSkill)
    {
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(atkType);
        int shenfa = character.GetCurrentValue(CharacterPropertyType.ShenFa);
        int wuxing = character.GetCurrentValue(CharacterPropertyType.WuXing);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("HitChanceFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("HitChanceFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }

        // Attr weights ShenFa 0.75 and WuXing 0.25. For example, attr 20 and factor 1000 give
        // ceil(1.2 * 1000 * 0.0075 + 10) = 19.
        float attrValue = shenfa * 0.75f + wuxing * 0.25f;

        return Mathf.CeilToInt((1 + attrValue * 0.01f) * factor * 0.0075f + attrValue * 0.5f);
    }

    public int CalcPoZhao(Character character, int atkType, MartialSkillData equipedSkill)
    {
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(atkType);
        int liliang = character.GetCurrentValue(CharacterPropertyType.LvLi);
        int wuxing = character.GetCurrentValue(CharacterPropertyType.WuXing);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("PoZhaoFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("PoZhaoFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }

        // The same formula as CalcHitChance with LvLi weighed 0.75 and WuXing 0.25, rounded up.
        float attrValue = liliang * 0.75f + wuxing * 0.25f;

        return Mathf.CeilToInt((1 + attrValue * 0.01f) * factor * 0.0075f + attrValue * 0.5f);
    }

    public int CalcForcePenetration(Character character, int atkType, MartialSkillData equipedSkill)
    {
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(atkType);
        int genGu = character.GetCurrentValue(CharacterPropertyType.GenGu);
        int wuxing = character.GetCurrentValue(CharacterPropertyType.WuXing);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("ForcePenetrationFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("ForcePenetrationFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }
        // The same formula with GenGu weighed 0.75 and WuXing 0.25, rounded up.
        float attrValue = genGu * 0.75f + wuxing * 0.25f;
        return Mathf.CeilToInt((1 + attrValue * 0.01f) * factor * 0.0075f + attrValue * 0.5f);
    }

    public int CalcDodgeChance(Character character, MartialSkillData equipedSkill)
    {
        // The basic skill is of type 1, and ShenFa alone drives the attribute term; rounded up.
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(1);
        int shenfa = character.GetCurrentValue(CharacterPropertyType.ShenFa);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("DodgeFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("DodgeFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }

        return Mathf.CeilToInt((1 + shenfa * 0.01f) * factor * 0.0075f + shenfa * 0.5f);
    }

    public int CalcParryChance(Character character, MartialSkillData equipedSkill)
    {
        // The basic skill is of type 2, and LvLi alone drives the attribute term; rounded up.
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(2);
        int liliang = character.GetCurrentValue(CharacterPropertyType.LvLi);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("ParryFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            factor += equipedSkill.Lvl * martialSkillInfo.GetProperty("ParryFactor") * martialSkillInfo.GetKnowledgeFactor(character);
        }

        return Mathf.CeilToInt((1 + liliang * 0.01f) * factor * 0.0075f + liliang * 0.5f);
    }

    public int CalcForceResistance(Character character, MartialSkillData equipedSkill)
    {
        MartialSkillData basicSkill = character.GetBasicMartialSkillByType(0);
        int genGu = character.GetCurrentValue(CharacterPropertyType.GenGu);

        float factor = 0;
        if (basicSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSkill.ID);
            factor += basicSkill.Lvl * martialSkillInfo.GetProperty("ForceResistanceFactor");
        }
        if (equipedSkill != null)
        {
            var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipedSkill.ID);
            float forceResistanceFactor = martialSkillInfo.GetProperty("ForceResistanceFactor");
            // The equipped skill's factor may be raised by a martial special, as in CalcDef; GenGu
            // alone drives the attribute term.
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(equipedSkill.SpecialID, out var martialSpecial) &&
                martialSpecial.TryGetPropertyFactor("ForceResistanceFactor", out var specialForceResistance))
            {
                forceResistanceFactor *= 1 + specialForceResistance;
            }
            factor += equipedSkill.Lvl * forceResistanceFactor * martialSkillInfo.GetKnowledgeFactor(character);
        }

        return Mathf.CeilToInt((1 + genGu * 0.01f) * factor * 0.0075f + genGu * 0.5f);
    }

    public int CalcAttainment(Character character, int skillType)
    {
        int value = 0;
        // Returns 0 when the character has no info. Skill info is looked up by the dictionary key,
        // and skills with no info are skipped.
        CharacterInfo chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(character.InfoID);
        if (chrInfo != null)
        {
            // The sum runs for school members and for characters whose info does not set
            // CustomAttainment; a custom-attainment character outside a school keeps 0.
            if (character.IsJoinedSchool() || !chrInfo.CustomAttainment)
            {
                foreach (var kv in character.MartialSkills)
                {
                    MartialSkillData martialSkillData = kv.Value;
                    MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(kv.Key);
                    if (martialSkillInfo == null)
                    {
                        continue;
                    }
                    if (martialSkillInfo.TypeList.Contains(skillType))
                    {
                        value += martialSkillData.GetAttainment();
                    }
                }
            }

            // Outside a school, the sum is scaled by StandingAttainmentFactors[Gen] and rounded
            // up, but only when Gen is a valid index; otherwise it is returned unscaled.
            if (!character.IsJoinedSchool() && (character.Gen >= 0 && character.Gen < SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.StandingAttainmentFactors.Count))
            {
                value = Mathf.CeilToInt(value * SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.StandingAttainmentFactors[character.Gen]);
            }
        }
        return value;
    }

    public int CalcPoisonResist(int gengu, int basicForceLevel)
    {
        // Both terms add before a single round-up, so their fractional parts combine.
        return Mathf.CeilToInt(gengu * 0.5f + basicForceLevel * 0.3f);
    }

    #endregion
}

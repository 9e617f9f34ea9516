/*
 * Holds one character stat as a raw integer with a percentage modifier and a flat modifier, taking
 * its bounds, display factor and format from the CharacterModel singleton on each read.
 * SetPropertyType chooses which property's settings those lookups use. Per-source modifier totals
 * build up in lazily created maps, kept apart from the Factor and Constant fields that GetValue
 * applies.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// 人物属性
/// </summary>
public class BaseCharacterStat : ICharacterStat
{
    public StatType Type;
    protected CharacterPropertyType property;
    public int BaseValue = 0;
    public int Value = 0;
    public float Factor = 0;
    public float Constant = 0;
    protected Dictionary<int, float> FactorChangeMap;
    protected Dictionary<int, float> ConstantChangeMap;

    [NonSerializedProperty]
    public virtual int CurrentValue
    {
        get
        {
            CharacterProperty characterInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
            // Value is not clamped when it is written, so it can sit outside the range; only this
            // read bounds it.
            int currentValue = Mathf.Clamp(Value, characterInfo.minValue, characterInfo.maxValue);
            return currentValue;
        }
    }

    [NonSerializedProperty]
    public virtual int RawValue => Value;

    [NonSerializedProperty]
    public virtual int MaxValue
    {
        get
        {
            CharacterProperty info = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
            // Integer division: maxValue 1000 with ValueFactor 10 gives 100, and any remainder is
            // dropped.
            return info.maxValue / info.ValueFactor;
        }
    }

    [NonSerializedProperty]
    public virtual float CurrentValueNormalized
    {
        get
        {
            CharacterProperty info = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
            // Divides by the raw maxValue, not the display-scaled one; the 1f forces float
            // division, so 250 of 1000 gives 0.25.
            return CurrentValue * 1f / info.maxValue;
        }
    }

    public virtual void GetStatText(TextMeshProUGUI tmpText)
    {
        CharacterProperty info = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
        int value = CurrentValue / info.ValueFactor;
        tmpText.SetText(info.ValueFormat, value);
    }

    public virtual void ChangeFactor(StatSource source, float change)
    {
        FactorChangeMap ??= new Dictionary<int, float>();
        // A missing source leaves required at 0, so the first change stores the change itself; +5
        // then +3 from one source stores 8.
        FactorChangeMap.TryGetValue((int)source, out var required);
        FactorChangeMap[(int)source] = required + change;
    }

    public virtual void ChangeConstant(StatSource source, float change)
    {
        ConstantChangeMap ??= new Dictionary<int, float>();
        ConstantChangeMap.TryGetValue((int)source, out var required);
        ConstantChangeMap[(int)source] = required + change;
    }

    public virtual void ChangeCurrentRawValue(int change)
    {
        Value += change;
    }

    public virtual void SetCurrentRawValue(int value)
    {
        Value = value;
    }

    public virtual void SetMaxValueRaw(int change)
    {
    }

    public virtual void ClearFactorAndConstant()
    {
        Factor = 0;
        Constant = 0;
        // The maps are still null if no change was ever recorded.
        FactorChangeMap?.Clear();
        ConstantChangeMap?.Clear();
    }

    public void SetBaseValue(int baseValue)
    {
        BaseValue = baseValue;
    }

    public void SetPropertyType(CharacterPropertyType propertyType)
    {
        property = propertyType;
    }

    public virtual int GetValue(int value)
    {
        CharacterProperty info = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
        // Factor is a percentage: value 10, BaseValue 0, Factor 15, Constant 0 gives ceil(11.5) =
        // 12 before clamping.
        value = Mathf.CeilToInt((value + BaseValue) * (1 + Factor * 0.01f) + Constant);
        return Mathf.Clamp(value, info.minValue, info.maxValue);
    }

    public virtual void CacheValueForComplexStat()
    {
    }

    public Dictionary<int, float> GetFactorChangeMap() => FactorChangeMap;

    public Dictionary<int, float> GetConstantChangeMap() => ConstantChangeMap;
}

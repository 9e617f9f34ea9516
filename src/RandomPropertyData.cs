/*
 * RandomPropertyData is one rolled property stored on an item as [ID, Value, IsExcellent].
 * BaseRandomProperty and its subclasses are the configs that roll a value for a quality grade,
 * give a 1.5× "excellent" value and build a description. BaseRandomProperty.Convert reads the
 * "Type" field and hands each JSON object to the matching subclass. Quality is used directly as an
 * index into the per-grade value lists, so those lists need an entry for each grade used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// 物品自动生成的随机属性
/// </summary>
public class RandomPropertyData
{
    /// <summary>
    /// 随机属性ID
    /// </summary>
    public string ID;
    /// <summary>
    /// 是否是卓越属性
    /// </summary>
    public bool IsExcellent;
    /// <summary>
    /// 随机属性具体值
    /// </summary>
    public int Value;

    /// <summary>
    /// 导出到json
    /// </summary>
    public void Export(JsonStreamWriter writer)
    {
        // Positions matter: Convert reads index 0 as ID, 1 as value and 2 as the excellent flag.
        writer.WriteArrayStart();
        writer.Write(ID);
        writer.Write(Value);
        writer.Write(IsExcellent);
        writer.WriteArrayEnd();
    }

    /// <summary>
    /// mod属性转换
    /// </summary>
    public static RandomPropertyData Convert(IJsonWrapper input)
    {
        RandomPropertyData property = new RandomPropertyData();
        IList iList = input as IList;
        property.ID = (iList[0] as IJsonWrapper)?.GetString();
        property.Value = (iList[1] as IJsonWrapper).GetInt();
        // The excellent flag is optional, so two-element arrays leave IsExcellent false.
        if (iList.Count > 2)
        {
            property.IsExcellent = (iList[2] as IJsonWrapper).GetBoolean();
        }
        return property;
    }
}

/// <summary>
/// 随机属性基类
/// </summary>
public class BaseRandomProperty : ITreeViewData
{
    /// <summary>
    /// 随机属性ID
    /// </summary>
    public string ID;
    /// <summary>
    /// 随机属性名称
    /// </summary>
    public string Name;
    /// <summary>
    /// 随机属性组ID (每次随机时会各自随机产生不同的组，对于不同的组来说，可能存在部分随机属性发生产生冲突)
    /// </summary>
    public string GroupID;
    /// <summary>
    /// 随机属性类型
    /// </summary>
    public RandomPropertyType Type;
    /// <summary>
    /// 品级下限 (表示这个随机属性会在装备生成时，大于等于这个品级下限的情况下会自动产生)
    /// </summary>
    public int MinGrade;
    /// <summary>
    /// 品级上限 (表示这个随机属性会在装备生成时，小于等于这个品级上限的情况下会自动产生)
    /// </summary>
    public int MaxGrade;
    /// <summary>
    /// 物品类型列表 (表示存在多个属性的情况下，只会从类型包含的属性中选择一个属性生成在物品中)
    /// </summary>
    public List<int> AvailableTypeList;

    /// <summary>
    /// class数据转换
    /// </summary>
    public static BaseRandomProperty Convert(IJsonWrapper input)
    {
        // 获取随机属性类型
        int type = 0;
        // A null Type value leaves type at 0.
        IJsonWrapper temp = (IJsonWrapper)(input as IDictionary)["Type"];
        if (temp != null)
        {
            type = temp.GetInt();
        }
        // Simple, special and martial configs map fields by name through ToObject. Attack and
        // defence configs use their own ConvertTo, which also converts the nested Effect. Any
        // other type throws ArgumentOutOfRangeException.
        switch ((RandomPropertyType)type)
        {
            // 直接修改角色属性
            case RandomPropertyType.Simple:
                return input.ToObject<SimpleRandomProperty>();
            // 自身攻击特效
            case RandomPropertyType.AttackEffect:
                return AttackEffectProperty.ConvertTo(input);
            // 自身防御特效
            case RandomPropertyType.DefenceEffect:
                return DefenceEffectProperty.ConvertTo(input);
            // 特殊随机属性
            case RandomPropertyType.Special:
                return input.ToObject<SpecialRandomProperty>();
            // 武学等级随机属性
            case RandomPropertyType.Martial:
                return input.ToObject<MartialRandomProperty>();
            default:
                throw new System.ArgumentOutOfRangeException(nameof(input));
        }
    }

    /// <summary>
    /// 是否是指定的特殊随机属性类型，只对特殊随机属性类型生效
    /// </summary>
    public virtual bool IsSpecialRandomPropertyType(SpecialRandomPropertyType type)
    {
        // The base answer is false; only SpecialRandomProperty compares its own type.
        return false;
    }

    /// <summary>
    /// 获取指定品级下的随机属性值
    /// </summary>
    public virtual int GetRandomValue(int quality)
    {
        // The default roll is the quality itself; subclasses with value lists override this.
        return quality;
    }

    /// <summary>
    /// 获取指定品级下卓越属性值
    /// </summary>
    public virtual int GetExcellentValue(int quality)
    {
        // The default excellent value is also the quality itself.
        return quality;
    }

    /// <summary>
    /// 获取描述
    /// </summary>
    public virtual string GetDesc(int quality, int value, bool isExcellent)
    {
        // With no override, the description is empty.
        return string.Empty;
    }

    public string GetID()
    {
        return ID;
    }

    public TreeViewData Convert()
    {
        return TreeViewData.Get(this);
    }

    public string GetText()
    {
        return Name;
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        // Unlike PoisonEffect, random property entries never accept child data in the tree view.
        return false;
    }
}

/// <summary>
/// 简单类型随机属性 (直接修改角色属性)
/// </summary>
public class SimpleRandomProperty : BaseRandomProperty
{
    /// <summary>
    /// 修改的属性
    /// </summary>
    public AdditionalProperty AddProperty;
    /// <summary>
    /// 每个品级的最小属性值区间
    /// </summary>
    public List<int> MinValues;
    /// <summary>
    /// 每个品级的最大属性值区间
    /// </summary>
    public List<int> MaxValues;

    /// <summary>
    /// 获取指定品级下的随机属性值
    /// </summary>
    public override int GetRandomValue(int quality)
    {
        // The integer Random.Range excludes its upper bound, so the +1 makes the max inclusive;
        // min 3 and max 5 yields 3, 4 or 5.
        return Random.Range(MinValues[quality], MaxValues[quality] + 1);
    }

    /// <summary>
    /// 获取指定品级下卓越属性值
    /// </summary>
    public override int GetExcellentValue(int quality)
    {
        // 如果是负面属性，则最小值要乘以1.5
        CharacterProperty chrProperty = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(AddProperty.property);
        // Properties flagged Negative use 1.5× the grade's minimum (min 4 gives 6); all others use
        // 1.5× the maximum (max 10 gives 15), rounded up.
        if (chrProperty != null && chrProperty.HasFlag(ChrPropertyFlags.Negative))
        {
            return Mathf.CeilToInt(MinValues[quality] * 1.5f);
        }

        return Mathf.CeilToInt(MaxValues[quality] * 1.5f);
    }

    /// <summary>
    /// 获取描述
    /// </summary>
    public override string GetDesc(int quality, int value, bool isExcellent)
    {
        // 卓越属性时直接返回具体数值
        if (isExcellent)
        {
            // Excellent rolls show only their value, with no range suffix.
            return AddProperty.GetDetail(value);
        }
        else
        {
            return AddProperty.GetDetail(value) + GetValueRange(quality);
        }
    }

    /// <summary>
    /// 获取随机属性值区间的描述
    /// </summary>
    private string GetValueRange(int quality)
    {
        // An unknown property gives no range text, so the description is just the detail.
        CharacterProperty chrProperty = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(AddProperty.property);
        if (chrProperty == null)
        {
            return string.Empty;
        }

        int minValue = MinValues[quality];
        int maxValue = MaxValues[quality]; ;
        // 如果配置的属性值有被乘以一定倍数，修改展示的属性值
        if (chrProperty.ValueFactor > 1 && (!AddProperty.IsFactor || chrProperty.HasFlag(ChrPropertyFlags.Percentage)))
        {
            // Integer division drops fractions; with ValueFactor 100, a configured range of
            // 150–300 displays as 1–3.
            minValue /= chrProperty.ValueFactor;
            maxValue /= chrProperty.ValueFactor;
        }

        string format;
        // A percent sign is added when the property is a factor or is flagged Percentage.
        if (!AddProperty.IsFactor && !chrProperty.HasFlag(ChrPropertyFlags.Percentage))
        {
            format = "<color=#808080>[{0}-{1}]</color>";
        }
        else
        {
            format = "<color=#808080>[{0}-{1}]%</color>";
        }

        // 反转为负
        if (chrProperty.HasFlag(ChrPropertyFlags.Negative))
        {
            // For negative properties the bounds are negated and swapped, so a range of 2 to 5
            // displays as [-5--2].
            return Singleton<LocalizationManager>.Instance.Format(format, -maxValue, -minValue);
        }
        else
        {
            return Singleton<LocalizationManager>.Instance.Format(format, minValue, maxValue);
        }
    }
}

/// <summary>
/// 武学技能随机属性
/// </summary>
public class MartialRandomProperty : BaseRandomProperty
{
    /// <summary>
    /// 武学技能ID
    /// </summary>
    public string MartialID;
    /// <summary>
    /// 每个品级的最小属性值区间
    /// </summary>
    public List<int> MinValues;
    /// <summary>
    /// 每个品级的最大属性值区间
    /// </summary>
    public List<int> MaxValues;

    /// <summary>
    /// 获取指定品级下的随机属性值
    /// </summary>
    public override int GetRandomValue(int quality)
    {
        // Same inclusive roll as SimpleRandomProperty: the +1 makes MaxValues part of the range.
        return Random.Range(MinValues[quality], MaxValues[quality] + 1);
    }

    /// <summary>
    /// 获取指定品级下卓越属性值
    /// </summary>
    public override int GetExcellentValue(int quality)
    {
        // There is no negative-property branch here; the excellent value is always ceil(1.5 × the
        // grade's max).
        return Mathf.CeilToInt(MaxValues[quality] * 1.5f);
    }

    /// <summary>
    /// 获取描述
    /// </summary>
    public override string GetDesc(int quality, int value, bool isExcellent)
    {
        // An unknown skill ID gives an empty description, whether or not the roll is excellent.
        MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(MartialID);
        if (skillInfo != null)
        {
            // 卓越属性时直接返回具体数值
            if (isExcellent)
            {
                // Excellent text shows the skill name and value only; the other branch adds the
                // grade's min and max.
                return Singleton<LocalizationManager>.Instance.FormatTextID(
                "957", skillInfo.GetName(), value.ToString());
            }
            else
            {
                int minValue = MinValues[quality];
                int maxValue = MaxValues[quality];
                return Singleton<LocalizationManager>.Instance.FormatTextID(
                    ConstText.MartialRandomPropertyText, skillInfo.GetName(), value.ToString(), minValue.ToString(), maxValue.ToString());
            }
        }
        return string.Empty;
    }
}

/// <summary>
/// 特殊随机属性 (只存在单个类型)
/// </summary>
public class SpecialRandomProperty : BaseRandomProperty
{
    /// <summary>
    /// 特殊随机属性类型
    /// </summary>
    public SpecialRandomPropertyType specialRandomPropertyType;

    /// <summary>
    /// 是否是指定的特殊随机属性类型，只对特殊随机属性类型生效
    /// </summary>
    public override bool IsSpecialRandomPropertyType(SpecialRandomPropertyType type)
    {
        // This is the only override, so other property kinds never match a special type.
        return specialRandomPropertyType == type;
    }

    /// <summary>
    /// 获取描述
    /// </summary>
    public override string GetDesc(int quality, int value, bool isExcellent)
    {
        // The text comes from item game data keyed by the type's int value, and quality and value
        // are ignored; a missing entry gives an empty string.
        if (SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SpecialRandomPropertyInfoMap.TryGetValue((int)specialRandomPropertyType, out var data))
        {
            return data.Desc;
        }
        return string.Empty;
    }
}

/// <summary>
/// 攻击特效属性
/// </summary>
public class AttackEffectProperty : BaseRandomProperty
{
    /// <summary>
    /// 特效数据实例
    /// </summary>
    public AttackEffect Effect;
    /// <summary>
    /// 品级随机概念类型 (0-概率，1-效果数值)
    /// </summary>
    public int RandomValueType;
    /// <summary>
    /// 品级随机概率的乘法系数
    /// </summary>
    public float ValueFactor;
    /// <summary>
    /// 品级随机值
    /// </summary>
    public List<RandomValueInt> RandomValues;

    /// <summary>
    /// 获取指定品级下的随机属性值
    /// </summary>
    public override int GetRandomValue(int quality)
    {
        // The grade's RandomValueInt entry produces the roll; quality indexes RandomValues
        // directly.
        return RandomValues[quality].GetValue();
    }

    /// <summary>
    /// 获取指定品级下卓越属性值
    /// </summary>
    public override int GetExcellentValue(int quality)
    {
        // Excellent is ceil(1.5 × the grade's Max); for example, Max 7 gives 10.5, which rounds up
        // to 11.
        return Mathf.CeilToInt(RandomValues[quality].Max * 1.5f);
    }

    /// <summary>
    /// 获取生成的攻击特效
    /// </summary>
    public AttackEffect GetAttackEffect(int value)
    {
        // Type 0 writes value × ValueFactor into the effect's temporary probability, any other
        // type into its temporary effect value; value 12 with factor 0.5 gives 6. The stored
        // Effect field is adjusted, so each call replaces the last temporary value.
        if (RandomValueType == 0)
        {
            Effect.SetTempProbability(value * ValueFactor);
        }
        else
        {
            Effect.SetTempEffectValue(value * ValueFactor);
        }
        return Effect;
    }

    /// <summary>
    /// 获取描述
    /// </summary>
    public override string GetDesc(int quality, int value, bool isExcellent)
    {
        // The same adjustment as GetAttackEffect is applied first, so the description reflects the
        // given value.
        if (RandomValueType == 0)
        {
            Effect.SetTempProbability(value * ValueFactor);
        }
        else
        {
            Effect.SetTempEffectValue(value * ValueFactor);
        }

        // 卓越属性时直接返回具体数值
        if (isExcellent)
        {
            return Singleton<LocalizationManager>.Instance.FormatTextID("1411", Effect.Name, Effect.GetDesc());
        }
        else
        {
            int minValue = RandomValues[quality].Min;
            int maxValue = RandomValues[quality].Max;
            // For non-excellent rolls the grade's min and max are also passed to the effect, so
            // its description can include the range.
            Effect.SetRageValue((minValue, maxValue));
            return Singleton<LocalizationManager>.Instance.FormatTextID("1411", Effect.Name, Effect.GetDesc());
        }
    }

    /// <summary>
    /// wrapper属性转class
    /// </summary>
    public static AttackEffectProperty ConvertTo(IJsonWrapper input)
    {
        // The lists are created up front, so missing or null keys leave them empty; missing scalar
        // keys leave defaults.
        AttackEffectProperty effectProperty = new AttackEffectProperty
        {
            RandomValues = new List<RandomValueInt>(),
            AvailableTypeList = new List<int>(),
        };

        // Without an "Effect" key, Effect stays null.
        if (input.TryGetData("Effect", out var data))
        {
            effectProperty.Effect = AttackEffect.Convert(data);
        }

        if (input.TryGetData("ID", out data)) { effectProperty.ID = data?.GetString(); }
        if (input.TryGetData("Name", out data)) { effectProperty.Name = data?.GetString(); }
        if (input.TryGetData("GroupID", out data)) { effectProperty.GroupID = data?.GetString(); }
        if (input.TryGetData("Type", out data)) { effectProperty.Type = (RandomPropertyType)data.GetInt(); }
        if (input.TryGetData("MinGrade", out data)) { effectProperty.MinGrade = data.GetInt(); }
        if (input.TryGetData("MaxGrade", out data)) { effectProperty.MaxGrade = data.GetInt(); }
        if (input.TryGetData("RandomValueType", out data)) { effectProperty.RandomValueType = data.GetInt(); }
        if (input.TryGetData("ValueFactor", out data)) { effectProperty.ValueFactor = (float)data.GetDouble(); }
        // A present but null RandomValues entry is skipped rather than enumerated.
        if (input.TryGetData("RandomValues", out data) && data != null)
        {
            foreach (IJsonWrapper item in (IEnumerable)data)
            {
                effectProperty.RandomValues.Add(item.ToObject<RandomValueInt>());
            }
        }
        if (input.TryGetData("AvailableTypeList", out data) && data != null)
        {
            foreach (IJsonWrapper item in (IEnumerable)data)
            {
                effectProperty.AvailableTypeList.Add(item.GetInt());
            }
        }

        return effectProperty;
    }
}

/// <summary>
/// 防御特效属性
/// </summary>
public class DefenceEffectProperty : BaseRandomProperty
{
    /// <summary>
    /// 特效数据实例
    /// </summary>
    public DefenceEffect Effect;
    /// <summary>
    /// 品级随机概念类型 (0-概率，1-效果数值)
    /// </summary>
    public int RandomValueType;
    /// <summary>
    /// 品级随机概率的乘法系数
    /// </summary>
    public float ValueFactor;
    /// <summary>
    /// 品级随机值
    /// </summary>
    public List<RandomValueInt> RandomValues;

    /// <summary>
    /// 获取指定品级下的随机属性值
    /// </summary>
    public override int GetRandomValue(int quality)
    {
        return RandomValues[quality].GetValue();
    }

    /// <summary>
    /// 获取指定品级下卓越属性值
    /// </summary>
    public override int GetExcellentValue(int quality)
    {
        return Mathf.CeilToInt(RandomValues[quality].Max * 1.5f);
    }

    /// <summary>
    /// 获取生成的防御特效
    /// </summary>
    public DefenceEffect GetDefenceEffect(int value)
    {
        // Mirrors the attack version: type 0 scales into probability, any other type into effect
        // value, and the stored Effect field is changed.
        if (RandomValueType == 0)
        {
            Effect.SetTempProbability(value * ValueFactor);
        }
        else
        {
            Effect.SetTempEffectValue(value * ValueFactor);
        }
        return Effect;
    }

    /// <summary>
    /// 获取描述
    /// </summary>
    public override string GetDesc(int quality, int value, bool isExcellent)
    {
        // The value is applied before the text is built, just as in the attack version.
        if (RandomValueType == 0)
        {
            Effect.SetTempProbability(value * ValueFactor);
        }
        else
        {
            Effect.SetTempEffectValue(value * ValueFactor);
        }

        // 卓越属性时直接返回具体数值
        if (isExcellent)
        {
            // Uses text "1412" where the attack version uses "1411"; otherwise the two branches
            // match the attack version.
            return Singleton<LocalizationManager>.Instance.FormatTextID("1412", Effect.Name, Effect.GetDesc());
        }
        else
        {
            int minValue = RandomValues[quality].Min;
            int maxValue = RandomValues[quality].Max;
            Effect.SetRageValue((minValue, maxValue));
            return Singleton<LocalizationManager>.Instance.FormatTextID("1412", Effect.Name, Effect.GetDesc());
        }
    }

    /// <summary>
    /// wrapper属性转class
    /// </summary>
    public static DefenceEffectProperty ConvertTo(IJsonWrapper input)
    {
        // Reads the same keys as AttackEffectProperty.ConvertTo, but builds the nested effect with
        // DefenceEffect.Convert.
        DefenceEffectProperty effectProperty = new DefenceEffectProperty
        {
            RandomValues = new List<RandomValueInt>(),
            AvailableTypeList = new List<int>(),
        };

        if (input.TryGetData("Effect", out var data))
        {
            effectProperty.Effect = DefenceEffect.Convert(data);
        }

        if (input.TryGetData("ID", out data)) { effectProperty.ID = data?.GetString(); }
        if (input.TryGetData("Name", out data)) { effectProperty.Name = data?.GetString(); }
        if (input.TryGetData("GroupID", out data)) { effectProperty.GroupID = data?.GetString(); }
        if (input.TryGetData("Type", out data)) { effectProperty.Type = (RandomPropertyType)data.GetInt(); }
        if (input.TryGetData("MinGrade", out data)) { effectProperty.MinGrade = data.GetInt(); }
        if (input.TryGetData("MaxGrade", out data)) { effectProperty.MaxGrade = data.GetInt(); }
        if (input.TryGetData("RandomValueType", out data)) { effectProperty.RandomValueType = data.GetInt(); }
        if (input.TryGetData("ValueFactor", out data)) { effectProperty.ValueFactor = (float)data.GetDouble(); }
        if (input.TryGetData("RandomValues", out data) && data != null)
        {
            foreach (IJsonWrapper item in (IEnumerable)data)
            {
                effectProperty.RandomValues.Add(item.ToObject<RandomValueInt>());
            }
        }
        if (input.TryGetData("AvailableTypeList", out data) && data != null)
        {
            foreach (IJsonWrapper item in (IEnumerable)data)
            {
                effectProperty.AvailableTypeList.Add(item.GetInt());
            }
        }

        return effectProperty;
    }
}

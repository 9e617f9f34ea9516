/*
 * Converts JSON-backed template data to and from runtime objects and formats it for display.
 * AdditionalProperty pairs a character property with an effect type and a VariableValue; Convert
 * and Export use the same key names. Its text methods fetch the property's info from
 * CharacterModel, scale the number by ValueFactor, pick a colored rich-text template by sign,
 * percentage mode and the Negative flag, and fill it with GetName. VariableValue is either a
 * literal number or a formula ID resolved through FormularModel, evaluated with the caller's
 * Context or one obtained from ContextModel.
 */
using System;
using System.Text;
using Custom;
using LitJson;
using UnityEngine;

public class AdditionalProperty
{
    public PropertyEffectType effectType;
    public CharacterPropertyType property;
    public bool IsFactor;
    public VariableValue Value;

    /// <summary>
    /// Keys missing from input leave defaults: zero-valued enums, IsFactor false and Value null.
    /// </summary>
    public static AdditionalProperty Convert(IJsonWrapper input)
    {
        var res = new AdditionalProperty();

        IJsonWrapper mapItem;
        if(input.TryGetData("effectType", out mapItem))
            res.effectType = (PropertyEffectType)mapItem.GetInt();
        if(input.TryGetData("property", out mapItem))
            res.property = (CharacterPropertyType)mapItem.GetInt();
        if(input.TryGetData("IsFactor", out mapItem))
            res.IsFactor = mapItem.GetBoolean();
        if (input.TryGetData("Value", out mapItem))
            res.Value = VariableValue.Convert(mapItem);
        return res;
    }

    /// <summary>
    /// Writes the same keys Convert reads, with enums as ints. Value is omitted when null, so
    /// reading the output back yields null again.
    /// </summary>
    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("effectType");
        writer.Write((int)effectType);
        writer.WritePropertyName("property");
        writer.Write((int)property);
        writer.WritePropertyName("IsFactor");
        writer.Write(IsFactor);
        if (Value != null)
        {
            writer.WritePropertyName("Value");
            Value.Export(writer);
        }
        writer.WriteObjectEnd(true);
    }

    /// <summary>
    /// Only the Add effect on a ComplexStat property gets the "最大" prefix; every other case returns
    /// the plain property name. Returns an empty string when CharacterModel has no info for the
    /// property.
    /// </summary>
    public string GetName()
    {
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.property);
        if (property != null)
        {
            switch (effectType)
            {
                case PropertyEffectType.Add:
                    if (property.HasFlag(ChrPropertyFlags.ComplexStat))
                        return $"最大{property.GetName()}";
                    else
                        return $"{property.GetName()}";
                case PropertyEffectType.Restore:
                    return $"{property.GetName()}";
                default:
                    return $"{property.GetName()}";
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Evaluates Value with no context, so a formula runs on a context from ContextModel, then
    /// formats through the float overload.
    /// </summary>
    public string GetDetail()
    {
        return GetDetail(Value.GetFloatValue());
    }

    /// <summary>
    /// Scaling happens unless the value is a factor on a non-percentage property. Here it is
    /// integer division, truncating toward zero, so 150 with ValueFactor 100 shows 1 and -150 shows
    /// -1.
    /// </summary>
    public string GetDetail(int value)
    {
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.property);
        if (property != null)
        {
            var sb = Util.GetStringBuilder();
            if (!IsFactor || property.HasFlag(ChrPropertyFlags.Percentage))
                value = value / property.ValueFactor;

            string format;
            // The percent suffix is used whenever IsFactor is set or the property has the
            // Percentage flag. A negative value prints its own minus sign while others get an
            // explicit plus, and the Negative flag swaps the two color tags between the two sign
            // cases.
            if(!IsFactor && !property.HasFlag(ChrPropertyFlags.Percentage))
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0)
                        format = "<color=#F03232>{0} {1}</color>";
                    else
                        format = "<color=#A8E283>{0} +{1}</color>";
                }
                else
                {
                    if (value < 0)
                        format = "<color=#A8E283>{0} {1}</color>";
                    else
                        format = "<color=#F03232>{0} +{1}</color>";
                }
            }
            else
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0)
                        format = "<color=#F03232>{0} {1}%</color>";
                    else
                        format = "<color=#A8E283>{0} +{1}%</color>";
                }
                else
                {
                    if (value < 0)
                        format = "<color=#A8E283>{0} {1}%</color>";
                    else
                        format = "<color=#F03232>{0} +{1}%</color>";
                }
            }

            // {0} is GetName's text, so an Add on a ComplexStat property carries its prefix.
            sb.AppendFormat(format, GetName(), value.ToString());

            var temp = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return temp;
        }
        else
            return string.Empty;
    }

    /// <summary>
    /// Same layout as the int overload, but the scaled value stays fractional and is rounded away
    /// from zero to two decimals: 1.234 becomes 1.24 and -1.234 becomes -1.24.
    /// </summary>
    public string GetDetail(float value)
    {
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.property);
        if (property != null)
        {
            var sb = Util.GetStringBuilder();
            if (!IsFactor || property.HasFlag(ChrPropertyFlags.Percentage))
                value = value / property.ValueFactor;
            // Example with ValueFactor 100: 12.5 scales to 0.125, times 100 is 12.5, which ceils
            // to 13, giving 0.13.
            if (value >= 0f)
                value = Mathf.CeilToInt(value * 100f) / 100f;
            else
                value = Mathf.FloorToInt(value * 100f) / 100f;

            string format;
            if (!IsFactor && !property.HasFlag(ChrPropertyFlags.Percentage))
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0f)
                        format = "<color=#F03232>{0} {1}</color>";
                    else
                        format = "<color=#A8E283>{0} +{1}</color>";
                }
                else
                {
                    if (value < 0f)
                        format = "<color=#A8E283>{0} {1}</color>";
                    else
                        format = "<color=#F03232>{0} +{1}</color>";
                }
            }
            else
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0f)
                        format = "<color=#F03232>{0} {1}%</color>";
                    else
                        format = "<color=#A8E283>{0} +{1}%</color>";
                }
                else
                {
                    if (value < 0f)
                        format = "<color=#A8E283>{0} {1}%</color>";
                    else
                        format = "<color=#F03232>{0} +{1}%</color>";
                }
            }

            sb.AppendFormat(format, GetName(), value.ToString());

            var temp = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return temp;
        }
        else
            return string.Empty;
    }

    // 带数值的整条说明
    public string GetDetailWithDot(float value)
    {
        // Same scaling, rounding and template choice as GetDetail(float), except every template
        // starts with "·". When the property info is missing, the result is "·" alone rather than
        // empty.
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.property);
        if (property != null)
        {
            var sb = Util.GetStringBuilder();
            if (!IsFactor || property.HasFlag(ChrPropertyFlags.Percentage))
                value = value / property.ValueFactor;
            if (value >= 0f)
                value = Mathf.CeilToInt(value * 100f) / 100f;
            else
                value = Mathf.FloorToInt(value * 100f) / 100f;

            string format;
            if (!IsFactor && !property.HasFlag(ChrPropertyFlags.Percentage))
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0f)
                        format = "·<color=#F03232>{0} {1}</color>";
                    else
                        format = "·<color=#A8E283>{0} +{1}</color>";
                }
                else
                {
                    if (value < 0f)
                        format = "·<color=#A8E283>{0} {1}</color>";
                    else
                        format = "·<color=#F03232>{0} +{1}</color>";
                }
            }
            else
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0f)
                        format = "·<color=#F03232>{0} {1}%</color>";
                    else
                        format = "·<color=#A8E283>{0} +{1}%</color>";
                }
                else
                {
                    if (value < 0f)
                        format = "·<color=#A8E283>{0} {1}%</color>";
                    else
                        format = "·<color=#F03232>{0} +{1}%</color>";
                }
            }

            sb.AppendFormat(format, GetName(), value.ToString());

            var temp = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return temp;
        }
        else
            return "·";
    }

    /// <summary>
    /// Builds a sentence-style line: the leading 减少 or 增加 gives the direction, so the number is
    /// printed through Mathf.Abs without a sign. Plain values use the 点 wording and the others a
    /// percent sign, with the property name last. Example: -3 on a plain non-Negative property with
    /// ValueFactor 1 yields 减少, a colored 3, 点, then the name.
    /// </summary>
    public string GetDescDetail(int value)
    {
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.property);
        if (property != null)
        {
            var sb = Util.GetStringBuilder();
            if (!IsFactor || property.HasFlag(ChrPropertyFlags.Percentage))
                value = value / property.ValueFactor;

            string format;
            if (!IsFactor && !property.HasFlag(ChrPropertyFlags.Percentage))
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0)
                        format = "减少<color=#FF0000>{1}</color>点{0}";
                    else
                        format = "增加<color=#00FF00>{1}</color>点{0}";
                }
                else
                {
                    if (value < 0)
                        format = "减少<color=#00FF00>{1}</color>点{0}";
                    else
                        format = "增加<color=#FF0000>{1}</color>点{0}";
                }
            }
            else
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0)
                        format = "减少<color=#FF0000>{1}%</color>{0}";
                    else
                        format = "增加<color=#00FF00>{1}%</color>{0}";
                }
                else
                {
                    if (value < 0)
                        format = "减少<color=#00FF00>{1}%</color>{0}";
                    else
                        format = "增加<color=#FF0000>{1}%</color>{0}";
                }
            }

            sb.AppendFormat(format, GetName(), Mathf.Abs(value).ToString());

            var temp = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return temp;
        }
        else
            return string.Empty;
    }

    /// <summary>
    /// Like GetDescDetail(int) but with the float rounding. Its templates carry no direction word,
    /// so once the absolute value is printed the sign shows only through which color tag is picked.
    /// </summary>
    public string GetDescDetail(float value)
    {
        var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(this.property);
        if (property != null)
        {
            var sb = Util.GetStringBuilder();
            if (!IsFactor || property.HasFlag(ChrPropertyFlags.Percentage))
                value = value / property.ValueFactor;
            if (value >= 0f)
                value = Mathf.CeilToInt(value * 100f) / 100f;
            else
                value = Mathf.FloorToInt(value * 100f) / 100f;

            string format;
            if (!IsFactor && !property.HasFlag(ChrPropertyFlags.Percentage))
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0f)
                        format = "<color=#FF0000>{1}</color>点{0}";
                    else
                        format = "<color=#00FF00>{1}</color>点{0}";
                }
                else
                {
                    if (value < 0f)
                        format = "<color=#00FF00>{1}</color>点{0}";
                    else
                        format = "<color=#FF0000>{1}</color>点{0}";
                }
            }
            else
            {
                if (!property.HasFlag(ChrPropertyFlags.Negative))
                {
                    if (value < 0f)
                        format = "<color=#FF0000>{1}%</color>{0}";
                    else
                        format = "<color=#00FF00>{1}%</color>{0}";
                }
                else
                {
                    if (value < 0f)
                        format = "<color=#00FF00>{1}%</color>{0}";
                    else
                        format = "<color=#FF0000>{1}%</color>{0}";
                }
            }

            sb.AppendFormat(format, GetName(), Mathf.Abs(value).ToString());

            var temp = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return temp;
        }
        else
            return string.Empty;
    }
}

/// <summary>
/// 数值变量，计算出当前有效的值
/// </summary>
public class VariableValue : IFormularIDCheck
{
    #region 属性
    public VariableValueType Type;
    public string value;
    #endregion

    #region 方法
    /// <summary>
    /// Returns null for null input; absent keys leave Type at its zero value and value null.
    /// </summary>
    public static VariableValue Convert(IJsonWrapper input)
    {
        if (input == null)
            return null;

        var res = new VariableValue();

        IJsonWrapper mapItem;
        if (input.TryGetData("Type", out mapItem))
            res.Type = (VariableValueType)mapItem.GetInt();

        if (input.TryGetData("value", out mapItem))
            res.value = mapItem?.GetString();

        return res;
    }

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("Type");
        writer.Write((int)Type);
        writer.WritePropertyName("value");
        writer.Write(value);
        writer.WriteObjectEnd(true);
    }

    /// <summary>
    /// A Value type parses the text as an int, and a failed or null parse yields 0; a Formular type
    /// treats the text as a formula ID. Any other Type returns 0.
    /// </summary>
    public int GetValue(Context context = null)
    {
        var result = 0;
        switch (Type)
        {
            case VariableValueType.Value:
                int.TryParse(this.value, out result);
                break;
            case VariableValueType.Formular:
                var formular = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(this.value);
                if (formular != null)
                {
                    try
                    {
                        // With no caller context, one is fetched from ContextModel and handed back
                        // through Recycle after the calculation. A caller's context is used as is
                        // and is not recycled here.
                        if (context == null)
                        {
                            context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                            result = (int)formular.Calculate(context);
                            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                        }
                        else
                            result = (int)formular.Calculate(context);
                    }
                    catch (Exception e)
                    {
                        // Calculation errors are logged and become 0 instead of propagating to the
                        // caller.
                        Debug.Log(e.Message + "\n" + e.StackTrace);
                        result = 0;
                    }
                }
                else
                    result = 0;
                break;
        }
        return result;
    }

    /// <summary>
    /// Mirrors GetValue but parses with float.TryParse and returns the formula result without
    /// truncation.
    /// </summary>
    public float GetFloatValue(Context context = null)
    {
        var result = 0f;
        switch (Type)
        {
            case VariableValueType.Value:
                float.TryParse(this.value, out result);
                break;
            case VariableValueType.Formular:
                var formular = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(this.value);
                if (formular != null)
                {
                    try
                    {
                        if (context == null)
                        {
                            context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                            result = formular.Calculate(context);
                            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                        }
                        else
                            result = formular.Calculate(context);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message + "\n" + e.StackTrace);
                        result = 0f;
                    }
                }
                else
                    result = 0f;
                break;
        }
        return result;
    }

    /// <summary>
    /// Renames a formula reference: only a Formular-type value exactly equal to oldID is replaced,
    /// and the return value says whether that happened. Literal values never change.
    /// </summary>
    public bool UpdateFormualrID(string oldID, string newID)
    {
        var res = false;
        if (Type == VariableValueType.Formular && value != null && value.Equals(oldID))
        {
            res = true;
            value = newID;
        }
        return res;
    }
    #endregion
}

/*
 * Holds a single-valued character stat. The constructor seeds Value from the property's start
 * value or a random roll. CurrentValue then derives the shown number from Value + BaseValue,
 * applying Factor and Constant and clamping on every read. Modifier changes only adjust Factor and
 * Constant, while raw-value changes go through the base class and are then clamped. Export and
 * Convert write and read Value and BaseValue as a compact JSON object.
 */
using LitJson;
using TMPro;
using UnityEngine;

/// <summary>
/// A stat whose shown value is Value + BaseValue scaled by modifiers; it has no separate
/// current/max pair.
/// </summary>
public class SimpleCharacterStat : BaseCharacterStat
{
	public SimpleCharacterStat()
	{
	}

	public SimpleCharacterStat(CharacterPropertyType property, int baseValue)
	{
		Type = StatType.Simple;
		base.property = property;
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		BaseValue = baseValue;
		if (propertyInfo.HasFlag(ChrPropertyFlags.RandomStartValue))
		{
			// The int Range excludes its top, so adding one makes UpperLimit a possible roll;
			// BaseValue is still kept here, not zeroed.
			Value = Random.Range(propertyInfo.LowerLimit, propertyInfo.UpperLimit + 1);
		}
		else
		{
			Value = propertyInfo.StartValue;
		}
	}

	public override int CurrentValue
	{
		get
		{
			CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
			// Example: raw 50, Factor 10, Constant 2 gives ceil(55 + 2) = 57, then clamped to the
			// property range.
			int val = Mathf.CeilToInt((float)RawValue * (1f + Factor * 0.01f) + Constant);
			return Mathf.Clamp(val, propertyInfo.minValue, propertyInfo.maxValue);
		}
	}

	public override int RawValue => Value + BaseValue;

	public override void GetStatText(TextMeshProUGUI tmpText)
	{
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		int num = CurrentValue / propertyInfo.ValueFactor;
		// The second number shown is the property's cap, not a per-character max.
		int num2 = propertyInfo.maxValue / propertyInfo.ValueFactor;
		tmpText.SetText(propertyInfo.ValueFormat, num, num2);
	}

	public override void ChangeFactor(StatSource source, float change)
	{
		// No clamp is needed afterwards, because CurrentValue reapplies Factor and Constant and
		// clamps again on each read.
		base.ChangeFactor(source, change);
		Factor += change;
	}

	public override void ChangeConstant(StatSource source, float change)
	{
		base.ChangeConstant(source, change);
		Constant += change;
	}

	public override void SetCurrentRawValue(int value)
	{
		// The base class makes the change first, and only then is Value pulled back into range.
		base.SetCurrentRawValue(value);
		ClampCurrentValueRaw();
	}

	public override void ChangeCurrentRawValue(int change)
	{
		base.ChangeCurrentRawValue(change);
		ClampCurrentValueRaw();
	}

	private void ClampCurrentValueRaw()
	{
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		// Value is clamped so that Value + BaseValue stays inside the property's min..max range.
		Value = Mathf.Clamp(Value, propertyInfo.minValue - BaseValue, propertyInfo.maxValue - BaseValue);
	}

	public void Export(JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("t");
		writer.Write((int)Type);
		// Zero fields are omitted, and Convert leaves a missing field at 0, so the stat still
		// reads back the same.
		if (BaseValue != 0)
		{
			writer.WritePropertyName("b");
			writer.Write(BaseValue);
		}
		if (Value != 0)
		{
			writer.WritePropertyName("v");
			writer.Write(Value);
		}
		writer.WriteObjectEnd(true);
	}

	public static SimpleCharacterStat Convert(IJsonWrapper input)
	{
		SimpleCharacterStat simpleCharacterStat = new SimpleCharacterStat();
		simpleCharacterStat.Type = StatType.Simple;
		// Each field tries the short key first and falls back to the long name if it is absent.
		if (input.TryGetData("b", out var value) || input.TryGetData("BaseValue", out value))
		{
			simpleCharacterStat.BaseValue = value.GetInt();
		}
		if (input.TryGetData("v", out value) || input.TryGetData("Value", out value))
		{
			simpleCharacterStat.Value = value.GetInt();
		}
		return simpleCharacterStat;
	}
}

/*
 * A character stat with a current Value and a computed maximum. The maximum takes maxValueRaw plus
 * BaseValue, scales it by Factor percent, adds Constant, reduces it by an injury percentage
 * clamped to -100..0, and clamps the result to the property's range. When the property has
 * ChangeWithMaxValue, each change to Factor, Constant or injury keeps the current value at the
 * same fraction of the new maximum. CacheValueForComplexStat and SetMaxValueRaw do the same across
 * a change to the raw maximum. Export and Convert write and read Type, BaseValue, Value and
 * maxValueRaw, and reading also accepts the full field names.
 */
using LitJson;
using TMPro;
using UnityEngine;

public class ComplexCharacterStat : BaseCharacterStat
{
	public int maxValueRaw;

	/// <summary>
	/// Set by CacheValueForComplexStat, it holds the current-to-maximum fraction until the next
	/// SetMaxValueRaw applies it.
	/// </summary>
	private bool Cached;

	private float CacheValue;

	/// <summary>
	/// Raw injury percentage; it can build up beyond -100 or above 0, but every read clamps it to
	/// -100..0.
	/// </summary>
	private int InjuryFactor;

	public ComplexCharacterStat()
	{
	}

	public ComplexCharacterStat(CharacterPropertyType property, int baseValue)
	{
		Type = StatType.Complex;
		base.property = property;
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		// The int Random.Range excludes its upper bound, so adding 1 makes UpperLimit reachable;
		// baseValue is ignored in this branch.
		if (propertyInfo.HasFlag(ChrPropertyFlags.RandomStartValue))
		{
			maxValueRaw = Random.Range(propertyInfo.LowerLimit, propertyInfo.UpperLimit + 1);
			BaseValue = 0;
		}
		else
		{
			maxValueRaw = propertyInfo.StartValue;
			BaseValue = baseValue;
		}
		if (propertyInfo.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
		{
			Value = MaxValue;
		}
		else
		{
			Value = 0;
		}
	}

	public override int CurrentValue => Value;

	public override int MaxValue
	{
		get
		{
			CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
			int num = Mathf.Clamp(InjuryFactor, -100, 0);
			// For example, raw 80 plus base 20 gives 100, Factor 10 makes it 110, Constant 5 makes
			// it 115, and injury -20 gives 92 after rounding up.
			int val = Mathf.CeilToInt(((float)(maxValueRaw + BaseValue) * (1f + Factor * 0.01f) + Constant) * (1f + (float)num * 0.01f));
			return Mathf.Clamp(val, propertyInfo.minValue, propertyInfo.maxValue);
		}
	}

	public override int RawValue => maxValueRaw + BaseValue;

	public override float CurrentValueNormalized
	{
		get
		{
			// Avoids dividing by zero, so a zero maximum reads as 0.
			if (MaxValue == 0)
			{
				return 0f;
			}
			return (float)CurrentValue * 1f / (float)MaxValue;
		}
	}

	public int GetInjuryFactor()
	{
		return Mathf.Clamp(InjuryFactor, -100, 0);
	}

	public override void GetStatText(TextMeshProUGUI tmpText)
	{
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		// Both values use integer division by ValueFactor before formatting.
		int num = CurrentValue / propertyInfo.ValueFactor;
		int num2 = MaxValue / propertyInfo.ValueFactor;
		tmpText.SetText(propertyInfo.ValueFormat, num, num2);
	}

	/// <summary>
	/// The fraction is measured before this method changes Factor, and reapplied afterwards with
	/// rounding up: 50 of 100, with the maximum becoming 150, gives 75. A zero maximum treats the
	/// stat as full.
	/// </summary>
	public override void ChangeFactor(StatSource source, float change)
	{
		base.ChangeFactor(source, change);
		int maxValue = MaxValue;
		float num = 1f;
		if (maxValue != 0)
		{
			num = (float)Value * 1f / (float)maxValue;
		}
		Factor += change;
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		if (propertyInfo.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
		{
			Value = Mathf.CeilToInt((float)MaxValue * num);
			ClampCurrentValueRaw();
		}
	}

	/// <summary>
	/// Same fraction-keeping step as ChangeFactor, applied to Constant.
	/// </summary>
	public override void ChangeConstant(StatSource source, float change)
	{
		base.ChangeConstant(source, change);
		int maxValue = MaxValue;
		float num = 1f;
		if (maxValue != 0)
		{
			num = (float)Value * 1f / (float)maxValue;
		}
		Constant += change;
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		if (propertyInfo.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
		{
			Value = Mathf.CeilToInt((float)MaxValue * num);
			ClampCurrentValueRaw();
		}
	}

	/// <summary>
	/// Same fraction-keeping step, applied to the raw InjuryFactor, which is clamped only when
	/// read.
	/// </summary>
	public void ChangeInjuryFactor(int change)
	{
		int maxValue = MaxValue;
		float num = 1f;
		if (maxValue != 0)
		{
			num = (float)Value * 1f / (float)maxValue;
		}
		InjuryFactor += change;
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		if (propertyInfo.HasFlag(ChrPropertyFlags.ChangeWithMaxValue))
		{
			Value = Mathf.CeilToInt((float)MaxValue * num);
			ClampCurrentValueRaw();
		}
	}

	public override void ClearFactorAndConstant()
	{
		base.ClearFactorAndConstant();
		InjuryFactor = 0;
	}

	/// <summary>
	/// Clamps the raw maximum so that raw plus base stays in the property range, then applies any
	/// cached fraction once and clears it.
	/// </summary>
	public override void SetMaxValueRaw(int value)
	{
		maxValueRaw = value;
		ClampMaxValueRaw();
		if (Cached)
		{
			Value = Mathf.CeilToInt((float)MaxValue * CacheValue);
			ClampCurrentValueRaw();
			CacheValue = 0f;
			Cached = false;
		}
	}

	public override void SetCurrentRawValue(int value)
	{
		base.SetCurrentRawValue(value);
		ClampCurrentValueRaw();
	}

	/// <summary>
	/// Stores a fraction only if none is pending, so repeated calls keep the first one until
	/// SetMaxValueRaw uses it.
	/// </summary>
	public override void CacheValueForComplexStat()
	{
		if (!Cached)
		{
			CacheValue = 1f;
			if (MaxValue != 0)
			{
				CacheValue = (float)Value * 1f / (float)MaxValue;
			}
			Cached = true;
		}
	}

	public override void ChangeCurrentRawValue(int change)
	{
		base.ChangeCurrentRawValue(change);
		ClampCurrentValueRaw();
	}

	private void ClampCurrentValueRaw()
	{
		Value = Mathf.Clamp(Value, 0, MaxValue);
	}

	private void ClampMaxValueRaw()
	{
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
		maxValueRaw = Mathf.Clamp(maxValueRaw, propertyInfo.minValue - BaseValue, propertyInfo.maxValue - BaseValue);
	}

	/// <summary>
	/// Zero fields are left out, and Convert leaves missing fields at 0, so they read back
	/// unchanged; Factor, Constant and InjuryFactor are not written.
	/// </summary>
	public void Export(JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("t");
		writer.Write((int)Type);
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
		if (maxValueRaw != 0)
		{
			writer.WritePropertyName("mv");
			writer.Write(maxValueRaw);
		}
		writer.WriteObjectEnd(true);
	}

	/// <summary>
	/// Applies no clamping, and the property is not set here.
	/// </summary>
	public static ComplexCharacterStat Convert(IJsonWrapper input)
	{
		ComplexCharacterStat complexCharacterStat = new ComplexCharacterStat();
		complexCharacterStat.Type = StatType.Complex;
		if (input.TryGetData("v", out var value) || input.TryGetData("Value", out value))
		{
			complexCharacterStat.Value = value.GetInt();
		}
		if (input.TryGetData("b", out value) || input.TryGetData("BaseValue", out value))
		{
			complexCharacterStat.BaseValue = value.GetInt();
		}
		if (input.TryGetData("mv", out value) || input.TryGetData("maxValueRaw", out value))
		{
			complexCharacterStat.maxValueRaw = value.GetInt();
		}
		return complexCharacterStat;
	}
}

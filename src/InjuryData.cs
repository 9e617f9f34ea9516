/*
 * Holds one character injury: its ID, status, clamped progress and treatment effect, saved to and
 * restored from JSON. Progress sets a severity level, which picks text and a recovery factor from
 * ClinicModel's game data, and a positive TreatEffect boosts recovery speed. UpdateEffect applies
 * stat penalties scaled by progress and keeps them in EffectValues, so later calls apply only the
 * change and RemoveEffect can undo exactly what was applied.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class InjuryData
{
	public string ID;

	public int Status;

	private int progress;

	public int TreatEffect;

	/// <summary>
	/// The last penalty applied for each property. It is not exported, so it starts empty after
	/// loading.
	/// </summary>
	private Dictionary<int, int> EffectValues;

	public int Progress
	{
		get
		{
			return progress;
		}
		set
		{
			// Values are clamped to 0..100000, so -5 becomes 0 and 120000 becomes 100000; Convert
			// also goes through this setter.
			progress = Mathf.Clamp(value, 0, 100000);
		}
	}

	/// <summary>
	/// Writes the short keys "0" to "3"; Convert also accepts the long field names as a fallback.
	/// </summary>
	public void Export(JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("0");
		writer.Write(ID);
		writer.WritePropertyName("1");
		writer.Write(Status);
		writer.WritePropertyName("2");
		writer.Write(Progress);
		writer.WritePropertyName("3");
		writer.Write(TreatEffect);
		writer.WriteObjectEnd(true);
	}

	public static InjuryData Convert(IJsonWrapper input)
	{
		InjuryData injuryData = new InjuryData();
		if (input.TryGetData("0", out var data) || input.TryGetData("ID", out data))
		{
			injuryData.ID = data?.GetString();
		}
		if (input.TryGetData("1", out data) || input.TryGetData("Status", out data))
		{
			injuryData.Status = data.GetInt();
		}
		if (input.TryGetData("2", out data) || input.TryGetData("Progress", out data))
		{
			injuryData.Progress = data.GetInt();
		}
		if (input.TryGetData("3", out data) || input.TryGetData("TreatEffect", out data))
		{
			injuryData.TreatEffect = data.GetInt();
		}
		return injuryData;
	}

	public string GetStatusText()
	{
		int tid = SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.InjuryStatusTextList[Status];
		return Singleton<LocalizationManager>.Instance.GetText(tid);
	}

	public Dictionary<int, int> GetEffectValues()
	{
		return EffectValues;
	}

	/// <summary>
	/// Level bands on Progress: 0..10000 gives 0, 10001..60000 gives 1, 60001..85000 gives 2, and
	/// anything higher gives 3. For example, 60000 is still level 1.
	/// </summary>
	public int GetLevel()
	{
		if (Progress <= 10000)
		{
			return 0;
		}
		if (Progress <= 60000)
		{
			return 1;
		}
		if (Progress <= 85000)
		{
			return 2;
		}
		return 3;
	}

	public string GetLevelText()
	{
		int level = GetLevel();
		int tid = SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.InjuryLevelTextList[level];
		return Singleton<LocalizationManager>.Instance.GetText(tid);
	}

	/// <summary>
	/// Speed is gengu × the RecoverFactor property as a percent × the level factor × bonusFactor;
	/// once treated, that is multiplied by 2 plus TreatEffect percent. Example: gengu 50, property
	/// 80, level factor 1 and bonus 1 give 40, and TreatEffect 30 makes it 40 × 2.3 = 92. An
	/// unknown injury ID returns gengu unchanged.
	/// </summary>
	public int GetRecoverSpeed(int gengu, float bonusFactor)
	{
		InjuryInfo injuryInfoByID = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(ID);
		if (injuryInfoByID == null)
		{
			return gengu;
		}
		int property = injuryInfoByID.GetProperty(InjuryInfoProperty.RecoverFactor);
		float num = (float)gengu * (float)property * 0.01f * SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.RecoverFactor[GetLevel()] * bonusFactor;
		if (TreatEffect > 0)
		{
			num *= 2f + (float)TreatEffect * 0.01f;
		}
		return Mathf.CeilToInt(num);
	}

	public void ClearEffectValues()
	{
		EffectValues?.Clear();
	}

	public void UpdateEffect(InjuryInfo injuryInfo, Character character)
	{
		foreach (KeyValuePair<int, float> item in injuryInfo.FactorMap)
		{
			if (!(item.Value <= 0f))
			{
				InjuryFactorInfo injuryFactorInfo = SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.InjuryFactorInfoList[item.Key];
				if (character.GetStat(injuryFactorInfo.EffectProperty) is ICharacterStat characterStat)
				{
					if (EffectValues == null)
					{
						EffectValues = new Dictionary<int, int>();
					}
					EffectValues.TryGetValue((int)injuryFactorInfo.EffectProperty, out var value);
					// The penalty is minus Progress × factor, truncated, and never zero, so a
					// present injury always costs at least 1. For example, Progress 20000 with
					// factor 0.001 gives -20, and Progress 500 gives -1.
					int num = -(int)((float)Progress * item.Value);
					if (num == 0)
					{
						num = -1;
					}
					// Applying num - value, the difference from the previous penalty, keeps
					// repeated calls from stacking. For example, moving from -20 to -30 applies
					// -10.
					EffectValues[(int)injuryFactorInfo.EffectProperty] = num;
					if (injuryFactorInfo.EffectProperty == CharacterPropertyType.HP)
					{
						(characterStat as ComplexCharacterStat).ChangeInjuryFactor(num - value);
					}
					else if (injuryFactorInfo.IsPercent)
					{
						characterStat.ChangeFactor(StatSource.Injury, num - value);
					}
					else
					{
						characterStat.ChangeConstant(StatSource.Injury, num - value);
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes each stored penalty by applying its negation. For an unknown injury ID it instead
	/// queues a full stat refresh for the character.
	/// </summary>
	public void RemoveEffect(Character character)
	{
		InjuryInfo injuryInfoByID = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(ID);
		if (injuryInfoByID == null)
		{
			SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(character.ID);
			return;
		}
		foreach (KeyValuePair<int, float> item in injuryInfoByID.FactorMap)
		{
			InjuryFactorInfo injuryFactorInfo = SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.InjuryFactorInfoList[item.Key];
			if (character.GetStat(injuryFactorInfo.EffectProperty) is ICharacterStat characterStat && EffectValues != null && EffectValues.TryGetValue((int)injuryFactorInfo.EffectProperty, out var value))
			{
				if (injuryFactorInfo.EffectProperty == CharacterPropertyType.HP)
				{
					(characterStat as ComplexCharacterStat).ChangeInjuryFactor(-value);
				}
				else if (injuryFactorInfo.IsPercent)
				{
					characterStat.ChangeFactor(StatSource.Injury, -value);
				}
				else
				{
					characterStat.ChangeConstant(StatSource.Injury, -value);
				}
			}
		}
	}
}

/*
 * Describes an injury type: numeric properties under string keys, stat factors by factor index, a
 * texture name, and localized name and description text.
 */
using System.Collections.Generic;
using LitJson;

public class InjuryInfo
{
	public string ID;

	public int Type;

	public Dictionary<string, int> Properties;

	public Dictionary<int, float> FactorMap;

	public string TextureName;

	private LanguageData mLanguageData;

	public int GetProperty(InjuryInfoProperty prop)
	{
		// A missing property key yields 0.
		Properties.TryGetValue(EnumExtension.FastToString(prop, (int)prop), out var value);
		return value;
	}

	public void SetProperty(InjuryInfoProperty prop, int value)
	{
		Properties[EnumExtension.FastToString(prop, (int)prop)] = value;
	}

	public LanguageData GetLanguageData()
	{
		return mLanguageData;
	}

	public void SetLanguageData(LanguageData data)
	{
		mLanguageData = data;
	}

	public string GetName()
	{
		return mLanguageData.GetText("Name");
	}

	public string GetDesc()
	{
		return mLanguageData.GetText("Desc");
	}

	public string GetShortName()
	{
		string name = GetName();
		// Names longer than two characters are cut to their first two.
		if (name.Length > 2)
		{
			return name.Substring(0, 2);
		}
		return name;
	}
}

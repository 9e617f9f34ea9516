/*
 * XML-mapped settings for one character property (flags, localization ids, value limits and
 * display scaling), with helpers for flag tests, text lookup and a tooltip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom;

[Xml("CharacterPropertyConfig")]
public class CharacterProperty
{
	public ChrPropertyCategory category;

	public CharacterPropertyType property;

	public ChrPropertyFlags flags;

	public int SortId;

	public int NameID;

	public int DescID;

	public string ValueFormat;

	public int minValue;

	public int maxValue;

	public int LowerLimit;

	public int UpperLimit;

	public int ValueFactor;

	public int StartValue;

	public bool ShowInEditor;

	public List<CharacterPropertyType> effectProperties;

	public bool HasFlag(ChrPropertyFlags checkFlag)
	{
		// True only if every bit of checkFlag is set, so a zero mask always passes.
		return (this.flags & checkFlag) == checkFlag;
	}

	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(this.NameID);
	}

	public string GetDesc()
	{
		return Singleton<LocalizationManager>.Instance.GetText(this.DescID);
	}

	public string GetTooltip()
	{
		string result = string.Empty;
		StringBuilder stringBuilder = Util.GetStringBuilder();
		// Only factors above 1 add a note, and the result stays empty otherwise; with factor 10, a
		// stored value of 10 displays as 1.
		if (this.ValueFactor > 1)
		{
			stringBuilder.AppendFormat("·<indent=1em>此属性在面板中的显示数值与实际数值的比为{0}，即实际数值为{0}时，面板显示为1</indent>\n", this.ValueFactor);
		}
		if (stringBuilder.Length > 0)
		{
			result = stringBuilder.ToString();
		}
		Util.RecycleStringBuiler(stringBuilder);
		return result;
	}
}

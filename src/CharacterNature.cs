/*
 * XML-mapped nature record holding text keys resolved through the LocalizationManager singleton,
 * an integer-to-integer factor map and icon settings.
 */
using System.Collections.Generic;
using UnityEngine;

[Xml("CharacterNature")]
public class CharacterNature
{
	public string NameID;

	public string DescID;

	public Dictionary<int, int> FactorMap;

	public string Icon;

	public Color IconColor;

	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(this.NameID);
	}

	public string GetDesc()
	{
		return Singleton<LocalizationManager>.Instance.GetText(this.DescID);
	}
}

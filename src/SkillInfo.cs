/*
 * Skill definition data with experience levels, experience gain, injury chances and a localized
 * name.
 */
using System.Collections.Generic;

public class SkillInfo
{
	public int Type;
	public int NameID;
	public string Desc;
	public List<int> ExpLevel;
	public float GainExp;
	public int[] InjuredChance;

	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(NameID);
	}
}

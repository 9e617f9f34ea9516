/*
 * Plain data for one characteristic: name and description, extra properties, mutual exclusions,
 * bit flags, item and knowledge preferences, modifier replacements and alliance limits.
 */
using System.Collections.Generic;

public class Characteristic
{
	public string ID;
	public ulong ModID;
	public string Name;
	public string Desc;
	public bool CanRandom;
	public List<AdditionalProperty> Properties;
	[System.Obsolete]
	public string Mutex;
	public List<string> MutexList;
	public CharacteristicFlags Flags;
	public int FavorItemType;
	public int HateItemType;
	[System.Obsolete]
	public int FavorSkill;
	[System.Obsolete]
	public int HateSkill;
	public string FavorKnowledge;
	public string HateKnowledge;
	public Dictionary<string, string> ReplaceModifierMap;
	public bool OnlyIdleMan;
	public List<string> ExclusiveAllianceIDs;

	public string GetName()
	{
		return Name;
	}

	public string GetDesc()
	{
		return Desc;
	}

	public bool CheckFlag(CharacteristicFlags flag)
	{
		// True only if every bit of the given mask is set, so a combined mask needs all its bits
		// and a zero mask always returns true.
		return (Flags & flag) == flag;
	}
}

/*
 * Static description of a mining area: region, localized name ID, and starting reserve per ore.
 */
using System.Collections.Generic;

public class StopeAreaInfo
{
	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(this.NameID);
	}

	public string ID;

	public string CommonRegionId;

	public int NameID;

	public Dictionary<string, int> OreMap;
}

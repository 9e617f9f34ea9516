/*
 * Stores MartialSpecial entries under integer keys, together with a NextID counter and a
 * string-to-int map.
 */
using System.Collections.Generic;

public class MartialSpecialGameData
{
	public int NextID;

	public Dictionary<string, int> XuanyuanEnvSpecialMap;

	public Dictionary<int, MartialSpecial> DataMap;
}

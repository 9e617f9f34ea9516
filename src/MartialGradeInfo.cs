/*
 * Holds per-grade display data: a localized name ID, the colour used by GetColorName, and an int
 * map.
 */
using System.Collections.Generic;

public class MartialGradeInfo
{
	public int NameID;

	public string Color;

	public Dictionary<int, int> AttainmentMap;
}

/*
 * Game data with a version list and two int-keyed flag maps.
 */
using System.Collections.Generic;

public class ArchiveGameData : BaseGameData
{
	public List<int> VersionList;
	public Dictionary<int, bool> FixVersionMap;
	public Dictionary<int, bool> FixModVersionMap;
}

/*
 * Holds per-user collection flags keyed by string ID; two of the three maps are marked Obsolete.
 */
using System;
using System.Collections.Generic;

public class MartialSkillUserData
{
	public Dictionary<string, bool> CollectedSkillMap;
	[Obsolete]
	public Dictionary<string, bool> CollectedKnowledgeBookMap;
	[Obsolete]
	public Dictionary<string, bool> CollectedKnowledgeMap;
}

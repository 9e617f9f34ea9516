/*
 * Describes one chokepoint: a level cap plus the property requirements that GetChokepointText
 * lists.
 */
using System.Collections.Generic;

public class MartialChokepointInfo
{
	public int MaxLevel;

	public List<PropertyRequirement> PropertyRequirements;
}

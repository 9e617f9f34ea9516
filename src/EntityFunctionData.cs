/*
 * Plain data holder with a single list of integers, ContainInteractions.
 */
using System.Collections.Generic;

public class EntityFunctionData
{
	public EntityFunctionData()
	{
	}

	public List<int> ContainInteractions;
}

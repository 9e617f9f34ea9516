/*
 * Pairs one pooled behavior tree with its AI state. Reset returns both to an unused, reusable
 * condition.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public class MapEntityAIData
{
	public bool Using;
	public MapEntityAI EntityAI;
	public BehaviorTree AITree;

	public void Reset()
	{
		AITree.name = "recycled";
		Using = false;
		BehaviorManager.instance.RestartBehavior(AITree);
		EntityAI.Reset();
	}
}

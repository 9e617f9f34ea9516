/// <summary>
/// Groups the AI record, character and map entity that one behavior tree acts on. SharedAIData
/// wraps it so the tree's tasks can read it through one shared variable.
/// </summary>
public class AIData
{
	public MapEntityAI AI { get; private set; }
	public Character AIChr { get; private set; }
	public CharacterEntity AIEntity { get; private set; }

	public void Init(MapEntityAI entityAI, Character character, CharacterEntity entity)
	{
		AI = entityAI;
		AIChr = character;
		AIEntity = entity;
	}
}

public class SharedAIData : BehaviorDesigner.Runtime.SharedVariable<AIData>
{
	public static implicit operator SharedAIData(AIData value)
	{
		return new SharedAIData { Value = value };
	}
}

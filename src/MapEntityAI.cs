/*
 * Holds the runtime state that one AI-driven map entity keeps between behavior-tree ticks: its
 * type, chosen interaction, status, tick bucket, and int and string arguments keyed by AIArgType.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapEntityAI
{
	public string EntityID;
	public EntityAIType AIType;
	public int InteractionType;
	public AIStatus Status;
	public int UpdateID;
	public bool Releasing;
	public bool Running;
	public Dictionary<int, int> IntArgs;
	public Dictionary<int, string> StringArgs;
	public List<NavigationStep> NavigationList;
	public int CurNavigationStep;

	public void SwitchStatus(AIStatus status)
	{
		if (Status != status)
		{
			Status = status;
			EventDispatcher.Broadcast("Map.RefreshEntityItem", EntityID);
		}
	}

	public void Reset()
	{
		// Clears args, navigation and status, but leaves identity, tick bucket, interaction type
		// and Releasing for the caller to set.
		NavigationList.Clear();
		IntArgs.Clear();
		StringArgs.Clear();
		Status = AIStatus.Normal;
		Running = false;
	}

	public void SetIntArg(AIArgType argType, int value)
	{
		IntArgs[(int)argType] = value;
	}

	public void RemoveIntArg(AIArgType argType)
	{
		IntArgs.Remove((int)argType);
	}

	public void SetStringArg(AIArgType argType, string value)
	{
		StringArgs[(int)argType] = value;
	}

	public void RemoveStringArg(AIArgType argType)
	{
		StringArgs.Remove((int)argType);
	}

	public int GetIntArgValue(AIArgType argType)
	{
		if (IntArgs.TryGetValue((int)argType, out int value))
		{
			return value;
		}

		// A missing int arg reads as -1, which cannot be told apart from a stored -1.
		return -1;
	}

	public string GetStringArgValue(AIArgType argType)
	{
		if (StringArgs.TryGetValue((int)argType, out string value))
		{
			return value;
		}

		return string.Empty;
	}
}

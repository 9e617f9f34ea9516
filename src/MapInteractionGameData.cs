/*
 * Game-data container holding integer ID lists for each kind of interaction target, achievements
 * keyed by string, and general interactions keyed by integer.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapInteractionGameData : BaseGameData
{
	public List<int> CharacterInteractionList;

	public List<int> ItemInteractionList;

	public List<int> EnvironmentInteractionList;

	public List<int> CorpseInteractionList;

	public List<int> PlayerInteractionList;

	public List<int> TiedUpInteractionList;

	public Dictionary<string, InteractionAchievement> AchievementMap;

	public Dictionary<int, GeneralInteraction> GeneralInteractionMap;
}

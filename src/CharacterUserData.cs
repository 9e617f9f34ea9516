/*
 * Per-save character state. It holds the player roster, the next ID to assign, every character by
 * ID, travel groups with their last group ID, and per-character martial preset groups.
 */
using System.Collections.Generic;
using UnityEngine;


public class CharacterUserData
{
    public List<int> PlayerChrIDList;
    public int NextChrID;
    public int LeaderChrID;

    public Dictionary<int, Character> ChrMap;
    public Dictionary<int, bool> HiddenTitleChrMap;
    public List<int> DefenderList;
    public List<int> ImpartKnowledgeList;
    public Dictionary<int, List<int>> CharacterListCache;


    public int LastGroupID;
    public List<TravelGroup> TravelGroups;

    public Dictionary<int, MartialPresetGroup> ChrMartialPresetGroups;
    public List<int> UnlockedMartialSpecialList;
}

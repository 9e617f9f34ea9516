/*
 * Tracks modifiers for one Character. Init stores the owner, and two private collections map
 * string keys to sets of int IDs and list int IDs.
 */
using Custom;
using UnityEngine;
using System.Collections.Generic;

public class ModifierManager
{
    private Dictionary<string, HashSet<int>> templateToInstances = new Dictionary<string, HashSet<int>>();
    private List<int> instanceIDList = new List<int>();

    private Character Owner;

    public void Init(Character owner)
    {
        Owner = owner;
    }

    public void ApplyModifier(Modifier modifier, bool isAura, BattleActionResultData resultData)
    {
    }
}

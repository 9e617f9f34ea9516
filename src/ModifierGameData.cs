/*
 * Plain data holders for modifiers: a group with an ID and name, per-user active modifiers keyed
 * by int plus a string-to-float record map, a mod-supplied group list, and saved game data built
 * on BaseGameData.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModifierGroup
{
    public string ID;
    public string Name;
}

public class ModifierUserData
{
    /// <summary>
    /// 当前处于生效状态的修饰器列表
    /// </summary>
    public Dictionary<int, Modifier> ModifierMap;
    /// <summary>
    /// 是否生效过的记录
    /// </summary>
    public Dictionary<string, float> GuTimeMap;
    /// <summary>
    /// Starts at -1 rather than 0; nothing in these classes assigns it.
    /// </summary>
    public int CurModifierID = -1;
}

public class ModifierModGameData
{
    public List<ModifierGroup> ModifierGroups;
}

public class ModifierGameData: BaseGameData
{
    public int NextID;
    public List<ModifierGroup> ModifierGroups;
    public Dictionary<string, string> StaticModifierIDMap;
    public List<string> ModifierTriggerEventList;
    public Dictionary<int, ModifierStateInfo> ModifierStateInfoMap;
    public List<string> GuList;
}

/*
 * Setup and outcome state for one battle. Reset clears the flags, settings, ID and both rosters
 * but keeps Type, ModId and Result.
 */
using System.Collections.Generic;

public class BattleData
{
    public bool Setted;
    public BattleType Type;
    public ulong ModId;
    public string BattleID;
    public List<int> Players;
    public List<int> Enemies;
    public BattleSettings Settings;

    public bool ForceOver;
    public BattleResult Result;

    public void Reset()
    {
        Setted = false;
        ForceOver = false;
        Settings = BattleSettings.None;
        BattleID = null;
        // The lists are cleared rather than replaced, so they must be non-null.
        Players.Clear();
        Enemies.Clear();
    }
}

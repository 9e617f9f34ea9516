/*
 * Data for a gambling game: per-user first-prize numbers, a dice text table, and odds entries
 * keyed by integer.
 */
using System.Collections.Generic; using UnityEngine; using Random = UnityEngine.Random;

public class GambleUserData
{
    public Dictionary<string, int[]> FirstPrizeNumberMap;
}

public class GambleGameData : BaseGameData
{
    public string[][] DiceTextTable;
    public Dictionary<int, OddsInfo> OddsMap;
}

public class OddsInfo
{
    public string NameID;
    public string DescID;
    public int Odds;
}

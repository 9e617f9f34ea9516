/*
 * Two field-only data classes without behaviour: a user-data record with a prison term and last
 * location, and a game-data record extending BaseGameData.
 */
using System;
using System.Collections.Generic;
public class CriminalUserData
{
    public int RemainingPrisonTerm;
    public string LastLocationID;
    [Obsolete]
    public List<string> CacheFollowers;
}
public class CriminalGameData : BaseGameData
{
    public string DialogID;
    public Dictionary<string, string> PrisonDoorRegionMap;
    public string[] PrisonRegion;
    public int CriminalForWitness;
    public string PrisonFood;
}

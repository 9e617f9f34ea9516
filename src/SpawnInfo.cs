/*
 * Plain spawn configuration holders: SpawnInfo keys SpawnEntityInfo entries by int and adds a
 * refresh interval.
 */
using System.Collections.Generic;

public class SpawnEntityInfo
{
    public int ID;
    public List<string> OptionalEntityInfoIDList;
    public int SpawnCount;
    public string LocationID;
    public string RegionID;
    public string SpawnDesc;
}

public class SpawnInfo
{
    public int ID;
    public Dictionary<int, SpawnEntityInfo> SpawnEntityInfos;
    public int RefreshInterval;
}

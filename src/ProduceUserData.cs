/*
 * Saved production state: ProduceData entries keyed by an int id.
 */
using System.Collections.Generic;

public class ProduceUserData
{
    public Dictionary<int, ProduceData> ProduceDataMap;
}

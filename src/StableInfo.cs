/*
 * Links a location and region to a map of costs keyed by string.
 */
using System.Collections.Generic;

public class StableInfo
{
    public string Location;
    public string Region;
    public Dictionary<string, int> CostMap;
}

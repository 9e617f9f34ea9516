/*
 * Holds a MaxID value and EnvironmentObjData entries keyed by integer ID.
 */
using System.Collections.Generic;

public class EnvironmentObjUserData
{
    public int MaxID;
    public Dictionary<int, EnvironmentObjData> mEnvObjDataDict;
}

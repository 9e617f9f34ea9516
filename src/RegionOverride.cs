/*
 * Stores per-region text overrides keyed by RegionOverrideStringValue cast to int; the dictionary
 * is created on the first write.
 */
using System.Collections.Generic;

public class RegionOverride
{
    public string Id; // regionID
    public Dictionary<int, string> StringValues;

    /// <summary>
    /// Null or empty values are ignored, so clearing an override needs RemoveStringValue.
    /// </summary>
    public void SetStringValue(RegionOverrideStringValue key, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        if (StringValues == null)
        {
            StringValues = new Dictionary<int, string>();
        }
        StringValues[(int)key] = value;
    }

    public void RemoveStringValue(RegionOverrideStringValue key)
    {
        if (StringValues != null)
        {
            StringValues.Remove((int)key);
        }
    }

    /// <summary>
    /// On a miss, including when the dictionary is missing, value is set to null.
    /// </summary>
    public bool TryGetStringValue(RegionOverrideStringValue key, out string value)
    {
        if (StringValues != null && StringValues.TryGetValue((int)key, out value)) { return true; }
        value = null;
        return false;
    }
}

/*
 * Pairs a string-to-string map with string-keyed child bundles; both start null.
 */
using System.Collections.Generic;

public class DataBundle {
    public Dictionary<string, string> DataJsonMap;

    public Dictionary<string, DataBundle> ChildMap;
}

using System;
using UnityEngine;

/// <summary>
/// A built-in effect prefab, found by its name; native effects belong to no mod.
/// </summary>
[Serializable]
public class NativeFX : IEditableAsset
{
    public string Name;
    [NonSerialized]
    public GameObject Prefab;

    public bool _Native => true;
    public ulong _ModId => 0;
    public string LongName => Name;
}

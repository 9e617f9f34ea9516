using System;
using UnityEngine;

/// <summary>
/// A sprite the animation editor can use: a built-in one (loaded by its name) or one from a mod,
/// whose long name carries the mod ID in front of the name.
/// </summary>
[Serializable]
public class AnimSprite : IEditableAsset
{
    public string Name;
    [NonSerialized]
    public bool IsNative;
    [NonSerialized]
    public ulong ModId;
    [NonSerialized]
    public Sprite Sprite;

    public bool _Native => IsNative;
    public ulong _ModId => ModId;
    public string LongName => IsNative ? Name : $"{ModId}-{Name}";
}

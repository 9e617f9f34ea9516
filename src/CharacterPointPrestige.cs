/*
 * Serializable prestige setting that pairs an upper limit with a factor, both integers that
 * default to 0.
 */
using System;

[Serializable]
public struct CharacterPointPrestige
{
    public int UpperLimit;

    public int Factor;
}

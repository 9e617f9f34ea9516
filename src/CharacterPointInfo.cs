/*
 * Serializable character point amount with Min and Max fields, all 0 by default.
 */
using System;

[Serializable]
public struct CharacterPointInfo
{
    public int Amount;

    public int Min;

    public int Max;
}

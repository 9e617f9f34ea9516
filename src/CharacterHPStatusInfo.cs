/*
 * Serializable pair of a health percentage and a description ID, both 0 by default.
 */
using System;

[Serializable]
public struct CharacterHPStatusInfo {
    public int HPPercent;

    public int DescID;
}

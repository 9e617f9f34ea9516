/*
 * Serializable character point categories (Attribute, Knowledge and Martial), with Count at 3.
 */
using System;

[Serializable]
public enum CharacterPointType
{
    Attribute,
    Knowledge,
    Martial,
    Count
}

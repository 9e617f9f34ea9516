/*
 * Serializable building categories from Sect (0) to Entertainment (5), with Count at 6.
 */
using System;

[Serializable]
public enum BuildingCategory
{
    Sect,
    Living,
    Production,
    Martial,
    Estate,
    Entertainment,
    Count
}

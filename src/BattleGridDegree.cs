/*
 * Encodes grid rotations in 60-degree steps as signed values: CCW300 is -5, CW0 is 0 and CW300 is
 * 5, so value times 60 gives degrees, with negatives meaning counterclockwise. Count follows CW300
 * and so equals 6, not the 11 rotation members.
 */
using System;

[Serializable]
public enum BattleGridDegree
{
    CCW300 = -5,
    CCW240,
    CCW180,
    CCW120,
    CCW60,
    CW0,
    CW60,
    CW120,
    CW180,
    CW240,
    CW300,
    Count
}

/*
 * Serializable record of one wine slot: its ID, whether it repeats, and the wine it currently
 * holds.
 */
using System;

[Serializable]
public class WineFieldData
{
    // 格位ID
    public int ID;

    // 是否连作
    public bool Cyclic;
    
    // 酿酒
    public WineData Wine;
}

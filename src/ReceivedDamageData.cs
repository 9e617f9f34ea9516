/*
 * Damage taken in battle, with its damage type, injury ID and source type.
 */
using UnityEngine;

public class ReceivedDamageData
{
    private int damage;
    public int Damage
    {
        get
        {
            return damage;
        }
        set
        {
            // Negative values are stored as 0, so setting -5 leaves Damage at 0.
            damage = Mathf.Clamp(value, 0, int.MaxValue);
        }
    }
    public BattleDamageType DamageType;
    public string InjuryID;
    public DamageSourceType SourceType;
    public void Reset()
    {
        Damage = 0;
        // Reset restores WaiGong as the damage type and leaves SourceType unchanged.
        DamageType = BattleDamageType.WaiGong;
        InjuryID = null;
    }
}

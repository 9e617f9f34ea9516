/// <summary>
/// Sub-types of the items worn in the special (carried) equipment slot: a carried weapon, or a
/// calabash or a drum, which a character's description does not mention as carried weapons.
/// </summary>
public enum CarryType
{
    Weapon,
    Calabash,
    Drum
}

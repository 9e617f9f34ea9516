/*
 * Nine equipment kinds numbered 0 to 8, closed by Count at 9.
 */
using System;

[Serializable]
public enum EquipmentType
{
	Cloth,
	Special,
	Gloves,
	Sword,
	Blade,
	Staff,
	Hidden,
	Armor,
	Tool,
	Count
}

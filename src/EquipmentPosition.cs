/*
 * Five labeled equipment slots numbered 0 to 4, with Count at 5.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum EquipmentPosition
{
	[Description("武器")]
	Weapon,
	[Description("衣服")]
	Body,
	[Description("宝物")]
	Special,
	[Description("护甲")]
	Armor,
	[Description("工具")]
	Tool,
	Count
}

/*
 * Five genders numbered 0 to 4, with Count at 5; GenderRequirement holds the matching bits.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum GenderType
{
	[Description("男性")]
	Male,
	[Description("女性")]
	Female,
	[Description("动物")]
	Animal,
	[Description("阴阳人")]
	Eunuch,
	[Description("机关人")]
	Robot,
	Count
}

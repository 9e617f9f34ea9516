/*
 * Each value is a single bit, 1 shifted left by the matching GenderType (Eunuch 8 = 1 << 3), so
 * several can be ORed into one mask.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum GenderRequirement
{
	[Description("男")]
	Male = 1,
	[Description("女")]
	Female = 2,
	[Description("动物")]
	Animal = 4,
	[Description("阴阳人")]
	Eunuch = 8,
	[Description("机关人")]
	Robot = 0x10
}

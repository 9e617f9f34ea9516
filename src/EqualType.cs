/*
 * Two-way comparison choice, with Equal as 0 and NotEqual as 1.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum EqualType
{
	[Description("等于")]
	Equal,
	[Description("不等于")]
	NotEqual
}

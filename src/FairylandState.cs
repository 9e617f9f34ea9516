/*
 * Three labeled states, with Close (0) as the default value.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum FairylandState
{
	[Description("关闭")]
	Close,
	[Description("开启")]
	Open,
	[Description("完成")]
	Finish
}

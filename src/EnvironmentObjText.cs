/*
 * Lists the eleven editable text slots of an environment object, each with a Chinese label and an
 * editor tooltip, closed by Count.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum EnvironmentObjText
{
	[Description("默认名字")]
	[ToolTip("默认状态下显示的名字")]
	DefaultName,
	[Description("默认描述")]
	[ToolTip("默认状态下显示的描述")]
	DefaultDesc,
	[Description("打开状态的名字")]
	[ToolTip("打开状态下显示的名字")]
	SwitchName,
	[Description("打开状态的描述")]
	[ToolTip("打开状态下显示的描述")]
	SwitchDesc,
	/// <summary>
	/// Per the tooltips, these two operation names fall back to 打开 and 关闭, the same labels
	/// GeneralInteractionType gives SwitchOn and SwitchOff.
	/// </summary>
	[Description("【打开】交互的名字")]
	[ToolTip("当实体为“可开关”时，在默认状态下实体交互面板上将显示“打开”交互，未设置该名字时，默认显示“打开”，否则显示设置的互动名字")]
	SwitchOnOperationName,
	[Description("【关闭】交互的名字")]
	[ToolTip("当实体为“可开关”时，在打开状态下实体交互面板上将显示“关闭”交互，未设置该名字时，默认显示“关闭”，否则显示设置的互动名字")]
	SwitchOffOperationName,
	[Description("打开动作消息")]
	[ToolTip("执行“打开”交互时显示的消息，如“你打开了门”")]
	SwitchOnOperationDesc,
	[Description("关闭动作消息")]
	[ToolTip("执行“关闭”交互时显示的消息，如“你关闭了门”")]
	SwitchOffOperationDesc,
	[Description("打开时显示消息")]
	[ToolTip("由默认状态切换至打开状态时显示的消息，如“大门吱地一声打开了”")]
	SwitchOnMessage,
	[Description("关闭时显示消息")]
	[ToolTip("由打开状态切换至默认状态时显示的消息，如“大门吱地一声自己关上了”")]
	SwitchOffMessage,
	[Description("【采集】交互的名字")]
	[ToolTip("设置【采集】交互显示的名字，默认显示为采集")]
	GatherName,
	/// <summary>
	/// Equals 11, the number of text slots above, so it can size an array indexed by this enum.
	/// </summary>
	Count
}

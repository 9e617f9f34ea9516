/*
 * Groups functions into 39 catalogs numbered 0 to 38, each with a Chinese display label, and has
 * no Count member. HideInPanelTriggerFunctionList marks a catalog to be left out of a panel's
 * trigger function list, and five members carry it.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum FunctionCatalog
{
	[Description("通用")]
	Common,
	[Description("组")]
	List,
	[Description("玩家")]
	Player,
	[Description("阵营")]
	Alliance,
	[Description("物品")]
	Item,
	[Description("物品组")]
	ItemGroup,
	[Description("角色")]
	Character,
	[Description("角色组")]
	CharacterGroup,
	[Description("地图")]
	Map,
	[Description("地图实体")]
	MapEntity,
	[Description("地图实体组")]
	MapEntityGroup,
	[Description("环境物")]
	EnvironmentObj,
	[Description("触发器")]
	Trigger,
	[Description("对话框")]
	Dialog,
	[Description("输入框")]
	InputField,
	[Description("消息")]
	Message,
	[Description("任务")]
	Quest,
	[Description("随机任务")]
	RandomQuest,
	[Description("战斗")]
	Battle,
	[Description("战斗实体")]
	BattleEntity,
	[Description("战斗实体组")]
	BattleEntityGroup,
	[Description("战斗位置")]
	BattleCell,
	[Description("知识")]
	Knowledge,
	[Description("武功")]
	Martial,
	[Description("状态效果")]
	Modifier,
	[Description("状态效果组")]
	ModifierGroup,
	[Description("建筑")]
	Building,
	[Description("时间")]
	Time,
	[Description("运算")]
	Math,
	[Description("变量")]
	Variable,
	[Description("文本")]
	String,
	[Description("整数")]
	Int,
	[Description("小数")]
	Float,
	/// <summary>
	/// The flag is set per member: TerrainEffect, between Aura and JianghuAssembly, lacks it while
	/// its neighbours carry it.
	/// </summary>
	[Description("弟子历练")]
	[CustomFlag("HideInPanelTriggerFunctionList")]
	DiscipleAdventure,
	[Description("光环效果")]
	[CustomFlag("HideInPanelTriggerFunctionList")]
	Aura,
	[Description("地面效果")]
	TerrainEffect,
	[Description("江湖集会")]
	[CustomFlag("HideInPanelTriggerFunctionList")]
	JianghuAssembly,
	[Description("副本")]
	[CustomFlag("HideInPanelTriggerFunctionList")]
	Dungeon,
	/// <summary>
	/// Labeled 弃用 (deprecated) and flagged like the other hidden catalogs.
	/// </summary>
	[Description("弃用")]
	[CustomFlag("HideInPanelTriggerFunctionList")]
	Obsolete
}

/*
 * Enumerates the placeholder parameters that text can carry, 30 of them before Count. Each tooltip
 * lists the texts the parameter may appear in, and HideInEditor keeps a member out of the editor.
 * A CustomFlag of "Quest" or "Battle" sorts a member under the same names as FormatParamUsage's
 * two values. Members without a flag, such as ITEM and the hidden REGION to EntityIT run, fall in
 * neither group.
 */
using System;

[Serializable]
public enum FormatParamType
{
	/// <summary>
	/// Each tooltip is a set of newline-separated entries, each wrapped in an indent=1em rich-text
	/// tag, so it shows as an indented list of the texts where the parameter applies.
	/// </summary>
	[ToolTip("可用于以下文本：\n·<indent=1em>角色特性描述中，表示角色姓名</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息（指定NPC）”和“显示游戏消息（指定NPC）”中，表示NPC的姓名</indent>\n·<indent=1em>实体编辑器的文本中，表示实体自身名字</indent>\n·<indent=1em>实体交互的进度文本中，表示被交互的实体名字</indent>\n·<indent=1em>任务编辑器的任务文本中，表示关联实体的名字</indent>")]
	[CustomFlag("Quest")]
	ENTITY,
	[ToolTip("可用于以下文本：\n·<indent=1em>物品使用文本中，表示使用物品的角色姓名</indent>\n·<indent=1em>角色背景的描述中，表示角色人称代词</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息”、“添加队列消息（指定NPC）”、“显示游戏消息”、“显示游戏消息（指定NPC）”和“显示带消息类型的游戏消息”中，优先表示触发玩家角色姓名，否则表示掌门姓名</indent>\n·<indent=1em>实体编辑器的文本中，表示掌门姓名</indent>\n·<indent=1em>实体交互的进度文本中，表示发起交互的玩家角色姓名</indent>\n·<indent=1em>任务编辑器的任务文本中，表示掌门姓名</indent>")]
	[CustomFlag("Quest")]
	PLAYER,
	/// <summary>
	/// REGION through EntityIT carry only HideInEditor: no tooltip and no usage flag.
	/// </summary>
	[HideInEditor]
	REGION,
	[HideInEditor]
	MAP,
	[HideInEditor]
	Dress,
	[HideInEditor]
	Carry,
	[HideInEditor]
	Armor,
	[HideInEditor]
	Weapon,
	[HideInEditor]
	EntityIT,
	[ToolTip("可用于以下文本：\n·<indent=1em>状态效果的描述中，表示拥有此效果的角色的人称代词</indent>\n·<indent=1em>毒性的描述文本中，表示中毒角色的人称代词</indent>\n·<indent=1em>实体编辑器的文本中，表示掌门的人称代词</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息”、“添加队列消息（指定NPC）”、“显示游戏消息”、“显示游戏消息（指定NPC）”和“显示带消息类型的游戏消息”中，优先表示触发玩家角色人称代词，否则表示掌门人称代词</indent>\n·<indent=1em>任务编辑器的任务文本中，表示掌门的人称代词</indent>")]
	[CustomFlag("Quest")]
	IT,
	[ToolTip("可用于以下文本：\n·<indent=1em>地图编辑器的地图名字、地点名字、地点描述中，表示玩家门派名字</indent>\n·<indent=1em>实体编辑器的文本中，表示玩家门派名字</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息”、“添加队列消息（指定NPC）”、“显示游戏消息”、“显示游戏消息（指定NPC）”和“显示带消息类型的游戏消息”中，表示玩家门派名字</indent>\n·<indent=1em>任务编辑器的任务文本中，表示玩家门派名字</indent>")]
	[CustomFlag("Quest")]
	School,
	[ToolTip("可用于以下文本：\n·<indent=1em>物品使用文本中，表示使用的物品</indent>\n·<indent=1em>实体交互的进度文本中，表示选择的物品</indent>")]
	ITEM,
	[ToolTip("可用于以下文本：\n·<indent=1em>实体编辑器的文本中，表示NPC对掌门的尊称，随好感度变化</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息（指定NPC）”和“显示游戏消息（指定NPC）”中，表示NPC对触发玩家角色或掌门的尊称，随好感度变化</indent>\n·<indent=1em>任务编辑器的任务文本中，表示NPC对掌门的尊称，随好感度变化</indent>")]
	[CustomFlag("Quest")]
	RESPECT,
	[ToolTip("可用于以下文本：\n·<indent=1em>实体编辑器的文本中，表示NPC对掌门的蔑称</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息（指定NPC）”和“显示游戏消息（指定NPC）”中，表示NPC对触发玩家角色或掌门的蔑称</indent>\n·<indent=1em>任务编辑器的任务文本中，表示NPC对掌门的蔑称</indent>")]
	[CustomFlag("Quest")]
	RUDE,
	[ToolTip("可用于以下文本：\n·<indent=1em>实体编辑器的文本中，表示NPC的阵营名字</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息（指定NPC）”和“显示游戏消息（指定NPC）”中，表示NPC的阵营名字</indent>\n·<indent=1em>任务编辑器的任务文本中，表示NPC的阵营名字</indent>")]
	[CustomFlag("Quest")]
	Alliance,
	[ToolTip("可用于以下文本：\n·<indent=1em>实体编辑器的文本中，表示NPC对自己的谦称</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息（指定NPC）”和“显示游戏消息（指定NPC）”中，表示NPC对自己的谦称</indent>\n·<indent=1em>任务编辑器的任务文本中，表示NPC对自己的谦称</indent>")]
	[CustomFlag("Quest")]
	SELF,
	[ToolTip("可用于以下文本：\n·<indent=1em>实体编辑器的文本中，表示NPC的粗鲁自称</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息（指定NPC）”和“显示游戏消息（指定NPC）”中，表示NPC的粗鲁自称</indent>\n·<indent=1em>任务编辑器的任务文本中，表示NPC的粗鲁自称</indent>")]
	[CustomFlag("Quest")]
	SELFRUDE,
	/// <summary>
	/// PetName and SIBLING are hidden but still flagged for Quest, unlike the unflagged hidden run
	/// above.
	/// </summary>
	[HideInEditor]
	[CustomFlag("Quest")]
	PetName,
	[HideInEditor]
	[CustomFlag("Quest")]
	SIBLING,
	/// <summary>
	/// For DURATION, MODIFIER, ENTRY and SUBEFFECT, the tooltip says that in a move's description
	/// the parameter must be followed by an index that picks which status effect it refers to, such
	/// as the first or the second.
	/// </summary>
	[ToolTip("可用于以下文本：\n·<indent=1em>攻击和防御效果的描述文本中，表示状态效果的持续回合数</indent>\n·<indent=1em>招式的描述文本中，表示状态效果的持续回合数，后面需要加上序号指定是第几个状态效果</indent>\n·<indent=1em>状态效果的描述文本中，表示效果的剩余回合数</indent>")]
	[CustomFlag("Battle")]
	DURATION,
	[ToolTip("可用于以下文本：\n·<indent=1em>攻击和防御效果的描述文本中，表示要附加或获得的状态效果名字</indent>\n·<indent=1em>招式的描述文本中，表示要附加或获得的状态效果名字，后面需要加上序号指定是第几个状态效果</indent>")]
	[CustomFlag("Battle")]
	MODIFIER,
	/// <summary>
	/// Probability and EffectValue keep Battle tooltips but are hidden from the editor.
	/// </summary>
	[ToolTip("可用于以下文本：\n·<indent=1em>攻击和防御效果的描述文本中，表示效果触发几率</indent>")]
	[CustomFlag("Battle")]
	[HideInEditor]
	Probability,
	[ToolTip("可用于以下文本：\n·<indent=1em>攻击和防御效果的描述文本中，表示效果数值</indent>")]
	[CustomFlag("Battle")]
	[HideInEditor]
	EffectValue,
	/// <summary>
	/// Per the tooltips, PlayerName is the respectful address that includes the surname, while
	/// APPELLATION is the respectful address with no name at all.
	/// </summary>
	[ToolTip("可用于以下文本：\n·<indent=1em>实体编辑器的文本中，表示NPC对掌门的带姓尊称</indent>\n·<indent=1em>在触发器的“创建对话框（显示角色形象）”、“添加队列消息”、“添加队列消息（指定NPC）”、“显示游戏消息”、“显示游戏消息（指定NPC）”和“显示带消息类型的游戏消息”中，表示NPC对触发玩家角色或掌门的带姓尊称</indent>\n·<indent=1em>任务编辑器的任务文本中，表示NPC对掌门的带姓尊称</indent>")]
	[CustomFlag("Quest")]
	PlayerName,
	[ToolTip("可用于以下文本：\n·<indent=1em>状态效果的描述文本中，表示该效果的施法角色名字</indent>")]
	[CustomFlag("Battle")]
	Target,
	[ToolTip("可用于以下文本：\n·<indent=1em>任务编辑器的任务文本中，表示NPC对掌门不带姓名的尊称</indent>")]
	[CustomFlag("Quest")]
	APPELLATION,
	[ToolTip("可用于以下文本：\n·<indent=1em>毒性的描述文本中，表示中毒角色的名字</indent>\n·<indent=1em>状态效果的描述文本中，表示拥有该效果的角色名字</indent>")]
	[CustomFlag("Battle")]
	NAME,
	[ToolTip("可用于以下文本：\n·<indent=1em>任务编辑器的任务文本中，表示玩家的姓</indent>")]
	[CustomFlag("Quest")]
	SURNAME,
	[ToolTip("可用于以下文本：\n·<indent=1em>攻击和防御效果的描述文本中，表示要附加或获得的状态效果的具体影响</indent>\n·<indent=1em>招式的描述文本中，表示要附加或获得的状态效果的具体影响，后面需要加上序号指定是第几个状态效果</indent>")]
	[CustomFlag("Battle")]
	ENTRY,
	[ToolTip("可用于以下文本：\n·<indent=1em>攻击和防御效果的描述文本中，表示对应状态效果中所有攻击/防御效果的描述</indent>\n·<indent=1em>招式的描述文本中，表示对应状态效果中所有攻击/防御效果的描述，后面需要加上序号指定是第几个状态效果</indent>")]
	[CustomFlag("Battle")]
	SUBEFFECT,
	/// <summary>
	/// Equals 30, the number of parameters above, counting hidden ones too.
	/// </summary>
	Count
}

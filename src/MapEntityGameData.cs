using System.Collections.Generic;

/// <summary>
/// Shared configuration tables for map entities, mostly integer enum values mapped to other enum
/// values.
/// </summary>
public class MapEntityGameData : BaseGameData
{
    public string corpseInfoID;

    /// <summary>
    /// 偷窃仇恨
    /// </summary>
    public int HatredForStealing;

    /// <summary>
    /// 击打仇恨
    /// </summary>
    public int HatredForHitting;

    /// <summary>
    /// 复仇仇恨（偷窃、击打仇恨转换值，受NPC精神属性影响）
    /// </summary>
    public int RevengeHatred;

    /// <summary>
    /// 击杀仇恨
    /// </summary>
    public int KillHatred;

    //刷新实体类型（Key：类型枚举）
    public Dictionary<int, EntityFunctionData> EntityFunctionDataMap;

    //实体属性（Key：属性枚举，Value：转换值，比如说交互属性和战斗属性转换）
    public Dictionary<int, int> AttributeToPropertyMap;

    //实体属性（Key：属性枚举，Value：转换值，比如说处于战斗状态时，Npc的交互方式修改为战斗）
    public Dictionary<int, int> AttributeToFunctionMap;

    public Dictionary<string, int> InteractionToFunctionMap;

    /// <summary>
    /// 实体交互类型Icon
    /// </summary>
    public string[] EntityTypeTextureNames;

    //场景生物的排序
    public Dictionary<int, SpawnInfo> SpawnInfoMap;

    public Dictionary<int, int> EntityTypeSortIDMap;

    /// <summary>
    /// 在属性外部单独枚举转换，目的是减少属性枚举的上限（64位数）
    /// </summary>
    public Dictionary<int, int> EntityPropertyConvertMap;
}

using UnityEngine;

/// <summary>
/// Definition of an equipment type: its slot, sort order and tooltip texts.
/// </summary>
public class EquipmentTypeInfo
{
    /// <summary>
    /// 装备类型ID
    /// </summary>
	public int ID;

    /// <summary>
    /// 名字ID
    /// </summary>
    public string nameID;

    /// <summary>
    /// 排序ID
    /// </summary>
    public int SortID;

    /// <summary>
    /// 是否可镶嵌
    /// </summary>
    public bool CanEnchase;

    /// <summary>
    /// 装备部位
    /// </summary>
    public int equipPos;

    /// <summary>
    /// 显示位置 -格式化 -道具tips
    /// </summary>
    public int ShowFormatTextID;

    /// <summary>
    /// 显示位置 - NPC tips
    /// </summary>
    public int NPCEquipTextID;
}

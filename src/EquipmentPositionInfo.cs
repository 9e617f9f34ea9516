using UnityEngine;

/// <summary>
/// Names an equipment slot.
/// </summary>
public class EquipmentPositionInfo
{
    /// <summary>
    /// 装备部位ID
    /// </summary>
	public int ID;

    /// <summary>
    /// 名字ID
    /// </summary>
    public int NameID;
}

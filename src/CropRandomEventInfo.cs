using Custom;
using UnityEngine;
using LitJson;

/// <summary>
/// Weighted random event for a field, with the work needed to clear it.
/// </summary>
public class CropRandomEventInfo
{
    /// <summary>
    /// 名字ID
    /// </summary>
    public int NameID;

    /// <summary>
    /// 名字ID
    /// </summary>
    public int ProcessNameID;

    /// <summary>
    /// 概率权重
    /// </summary>
    public int Weight;

    /// <summary>
    /// 需要的工作量
    /// </summary>
    public int RequiredWorkLoad;
}

using LitJson;
using UnityEngine;

/// <summary>
/// 奇遇宝箱
/// </summary>
public class Treasure
{
    /// <summary>
    /// 物品信息ID
    /// </summary>
    public string ItemInfoID;
    /// <summary>
    /// 随机数量下限
    /// </summary>
    public int MinAmount;
    /// <summary>
    /// 随机数量上限
    /// </summary>
    public int MaxAmount;

    /// <summary>
    /// 获取数量
    /// </summary>
    /// <returns></returns>
    public int GetAmount()
    {
        // The +1 includes MaxAmount, because the int Random.Range upper bound is exclusive.
        return Random.Range(MinAmount, MaxAmount + 1);
    }
}

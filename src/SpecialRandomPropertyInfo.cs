using UnityEngine;
using LitJson;

/// <summary>
/// 特殊随机属性信息
/// </summary>
public class SpecialRandomPropertyInfo
{
    /// <summary>
    /// 全名
    /// </summary>
    public string Name;
    /// <summary>
    /// 描述
    /// </summary>
    public string Desc;
}

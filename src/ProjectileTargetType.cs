/// <summary>
/// 弹射物的目标类型
/// </summary>
public enum ProjectileTargetType
{
    /// <summary>
    /// 实体坐标
    /// </summary>
    TransTarget,

    /// <summary>
    /// 位置矢量
    /// </summary>
    PosTarget,
}

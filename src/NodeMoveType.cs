/// <summary>
/// 布局节点的移动方式
/// </summary>
public enum NodeMoveType
{
    /// <summary>
    /// 向上移动
    /// </summary>
    Up,

    /// <summary>
    /// 移动到中间
    /// </summary>
    Middle,

    /// <summary>
    /// 向下移动
    /// </summary>
    Down,
}

/// <summary>
/// 效果计时方式
/// </summary>
public enum ModifierTimerMode
{
    /// <summary>
    /// 现实时间的有效期
    /// </summary>
    RealTime,

    /// <summary>
    /// 回合数的有效期
    /// </summary>
    Turn,
}

/// <summary>
/// 玩家常量属性
/// </summary>
public enum PlayerConstantProperty
{
    /// <summary>
    /// Declared order gives indexes 0 to 8 for the player's constant thresholds and rates.
    /// </summary>
    StaminaLackThreshold,   // 精力不足阈值
    StaminaUseUpThreshold,  // 精力耗尽阈值
    HungerLackThreshold,    // 饥饿不足阈值
    HungerUseUpThreshold,   // 饥饿耗尽阈值
    MoodLowThreshold,       // 心情低落阈值
    MoodBadThreshold,       // 心情不佳阈值
    /// <summary>
    /// StressIncrease and StressRecover below are rates, not thresholds.
    /// </summary>
    StressHighThreshold,    // 压力值过高阈值
    StressIncrease,         // 压力上升
    StressRecover,          // 压力回复
}

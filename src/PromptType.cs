/// <summary>
/// 提示的类型
/// </summary>
public enum PromptType
{
    /// <summary>
    /// Declared order gives values 0 to 2.
    /// </summary>
    Stable,         // 马厩
    EscortAgency,   // 镖局
    Festival,       // 节日
}

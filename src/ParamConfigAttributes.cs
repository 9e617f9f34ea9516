/// <summary>
/// 参数配置的标记
/// </summary>
public enum ParamConfigAttributes
{
    /// <summary>
    /// Bit values that may be combined; None means no special handling.
    /// </summary>
    None = 0,

    /// <summary>
    /// 多参数 存放在一个ArgStrings变量
    /// 按照顺序使用
    /// 其他情况存放在不同的ArgString0...N变量
    /// </summary>
    Multi = 1 << 0,
    /// <summary>
    /// 其他ArgString与ModId组合注册
    /// </summary>
    RegisterWithModId = 1 << 1,
    /// <summary>
    /// 本身String参数连同ModId一同分割
    /// </summary>
    SplitOnRegister = 1 << 2,
    /// <summary>
    /// 注册时不处理数值
    /// </summary>
    IgnoreOnRegister = 1 << 3,
}


/// <summary>
/// 配置的整数值对应的索引
/// </summary>
public enum ParamConfigIntValue
{
    /// <summary>
    /// Index positions into a config's integer values, so the order is the lookup contract: default
    /// enum id at 0, min at 1, max at 2.
    /// </summary>
    DefaultEnumID,

    MinValue,

    MaxValue,
}


/// <summary>
/// 配置的字符串值对应的索引
/// </summary>
public enum ParamConfigStringValue
{
    /// <summary>
    /// Index 0 holds the text for true, index 1 the text for false.
    /// </summary>
    TrueText,

    FalseText,
}

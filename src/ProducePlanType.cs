public enum ProducePlanType
{
    /// <summary>
    /// Only Remain and Repeat use the count X.
    /// </summary>
    Once,   //持续制造直到材料用光
    Remain, //制造直到剩余材料为 X
    Repeat, //制造 X 次
    /// <summary>
    /// Count stays last and equals the number of plan types.
    /// </summary>
    Count,
}

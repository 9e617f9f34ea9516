/// <summary>
/// 装备品质说明
/// </summary>
public enum QualityEffect
{
    /// <summary>
    /// Index of each per-quality value; Value is a percentage of the base price.
    /// </summary>
    Durability, //该品质的耐久值为多少
    Value, //该品质带来的金钱加成百分比（取原价的百分之几）
    AdditionalProperty, //会有多少个附加属性
}

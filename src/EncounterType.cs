/// <summary>
/// Kinds of random encounter outcome; Count follows the last real kind.
/// </summary>
public enum EncounterType
{
    GetItem,//获取物品
    LoseItem,//损失物品
    DamageItem,//损坏物品
    LearnMartial,//领悟武学
    Hurt,//气血损伤
    IncreaseMoral,//增加声望
    ReduceHatred,//降低仇恨
    AttributesGrow,//角色属性成长
    Count
}

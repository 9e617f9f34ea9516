/// <summary>
/// 奖品类型
/// </summary>
public enum PrizeType
{
    /// <summary>
    /// Declared order gives values 0 to 4; reordering changes which prize a stored value means.
    /// </summary>
    TouCai,     //头彩
    ShuangDui,  //双对
    QiXing,     //七星
    SanXing,    //三星
    KongPan,    //空盘
}

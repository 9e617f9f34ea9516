/// <summary>
/// 武功运用后作用在双方上的效果
/// </summary>
public enum PerformEffect
{
    /// <summary>
    /// 目标气势清零
    /// </summary>
    ClearSP = 0,

    /// <summary>
    /// 连击
    /// </summary>
    Combo = 1,

    /// <summary>
    /// 偷取正面效果
    /// </summary>
    StealBuff = 2,

    /// <summary>
    /// 移除目标正面效果
    /// </summary>
    PurgeBuff = 3,

    /// <summary>
    /// 移除目标负面效果
    /// </summary>
    PurgeDebuff = 4,

    /// <summary>
    /// 移除自身负面效果
    /// </summary>
    PurgeSelfDebuff = 5,

    /// <summary>
    /// 秒杀敌人
    /// </summary>
    OneHitKill = 6,

    /// <summary>
    /// 重置CD时间
    /// </summary>
    ResetCD = 7,

    /// <summary>
    /// Values are explicit and contiguous from 0 to 21; entries here lack a summary and are named
    /// only.
    /// </summary>
    DispelAllMatePoison = 8,

    DamageCloth = 9,

    IgnoreDefence = 10,

    IgnoreHuajing = 11,

    /// <summary>
    /// 移除目标毒性效果
    /// </summary>
    DispelPoison = 12,

    /// <summary>
    /// A damage-change effect distinct from the outer-force and inner-force variants at 15 and 16.
    /// </summary>
    ChangeDamage = 13,

    Critattack = 14,

    ChangeWaigongDamage = 15,

    ChangeNeigongDamage = 16,

    MustBeCritical = 17,

    Knockback = 18,

    IgnoreShield = 19,

    /// <summary>
    /// Later additions continue the sequence; the next free value is 22.
    /// </summary>
    HitWithoutFail = 20,

    AdditionalAttack = 21,
}

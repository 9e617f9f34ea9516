/*
 * Collects the outcome of one exchange between an attacker and a defender: the result flags, heal
 * and MP figures, skill-supplied damage modifiers and the final physical and force damage. The
 * damage setters clamp at zero. MoveDamage and TotalDamage sum those parts, and TotalDamage also
 * adds the extra damages; neither returns less than zero. Reset zeroes most fields and hands each
 * queued PerformModifier back to BattleManager before clearing the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleActionResultData
{
    public int AttackerId;
    public int DefenderId;
    public BattleActionResult Result = BattleActionResult.Null;
    public int HealHP = 0;
    public int LostMP = 0;
    public int HuajinDamage = 0;//化劲伤害

    //技能额外修饰数据
    public float GainMPFactor = 0;//获取内力系数
    public float GainHPFactor = 0;//获取气血系数， 注意：不是实际HP
    //伤害修正
    public float ExtraWaigongDamageFactor = 0;//外功额外伤
    public float ExtraNeigongDamageFactor = 0;//内功额外伤
    /// <summary>
    /// These two lists and PostTargetModifierList are not allocated in this class, and Reset
    /// iterates or clears all three, so they must be assigned before the first Reset.
    /// </summary>
    public List<float> IndependentWaigongDamageFactors;
    public List<float> IndependentNeigongDamageFactors;
    public float ExtraDamage = 0;//外功和内功的比例造成的额外伤害(物理伤害的一部分)

    //修正穿透度 正值忽略对应比例的防御 负值增加对应比例的防御
    public float IgnoreDefenceFactor = 0;
    //修正暴击伤害
    public float ExtraCriticalDamage = 0;
    public float ExtraCritRate = 0;
    //修正暴击伤害
    public float LockedCriticalDamage = 0;
    //额外回避
    public float ExtraDodge = 0;
    //技能伤害
    public float ExtraWaigongDamage = 0;
    public float ExtraNeigongDamage = 0;
    public float ExtraSpecialDamage = 0; //用于非常规伤害，分类不明确时使用，行为决定在什么时候加什么伤害
    public float ExtraPoisonDamage = 0;
    public bool IgnoreHuajing = false;//忽视化劲
    public bool IgnoreShield = false;//忽视护盾
    public bool HitWithoutFail = false; //必定命中
    public bool ForceCrit = false;//暴击
    public bool SpecialDodge = false;//特殊回避（轻云流月）
    public bool IsBadEffect = false;//有害效果

    public int BackStabLevel = 0;//背刺等级
    public BodyPart AttackBodyPart;//打中的部位

    public List<PerformModifier> PostTargetModifierList;

    private float physicalDamage = 0;//最终物理伤害
    private float forceDamage = 0;//最终真气伤害

    /// <summary>
    /// AttackerId, DefenderId, BackStabLevel and AttackBodyPart are not reset and carry over from
    /// the previous use until overwritten.
    /// </summary>
    public void Reset()
    {
        HitWithoutFail = false;
        IgnoreHuajing = false;
        IgnoreShield = false;
        IsBadEffect = false;
        ForceCrit = false;
        SpecialDodge = false;
        IgnoreDefenceFactor = 0;
        ExtraWaigongDamageFactor = 0;
        ExtraNeigongDamageFactor = 0;
        ExtraCriticalDamage = 0;
        ExtraCritRate = 0;
        ExtraDodge = 0;
        LockedCriticalDamage = 0;
        ExtraDamage = 0;
        ExtraWaigongDamage = 0;
        ExtraNeigongDamage = 0;
        ExtraSpecialDamage = 0;
        ExtraPoisonDamage = 0;
        Result = BattleActionResult.Null;
        PhysicalDamage = 0;
        ForceDamage = 0;
        HealHP = 0;
        LostMP = 0;
        HuajinDamage = 0;
        GainMPFactor = 0;
        GainHPFactor = 0;
        // Each modifier goes back to the manager's pool before the list is emptied; clearing first
        // would drop them without recycling.
        foreach (var modifier in PostTargetModifierList)
        {
            BattleManager.Instance.RecyclePerformModifier(modifier);
        }
        PostTargetModifierList.Clear();

        IndependentWaigongDamageFactors.Clear();
        IndependentNeigongDamageFactors.Clear();
    }

    public float PhysicalDamage
    {
        get { return physicalDamage; }
        // Negative input is stored as 0; for example, setting -12.5 stores 0.
        set { physicalDamage = Mathf.Clamp(value, 0, float.MaxValue); }
    }

    public float ForceDamage
    {
        get { return forceDamage; }
        set { forceDamage = Mathf.Clamp(value, 0, float.MaxValue); }
    }

    public float MoveDamage
    {
        get { return Mathf.Clamp(PhysicalDamage + ForceDamage, 0, float.MaxValue); }
    }

    public float TotalDamage
    {
        // The extra terms are not clamped on their own. With PhysicalDamage 100, ForceDamage 20
        // and ExtraSpecialDamage -150, the sum is -30 and the property returns 0.
        get { return Mathf.Clamp(PhysicalDamage + ForceDamage + ExtraWaigongDamage + ExtraNeigongDamage + ExtraSpecialDamage + ExtraPoisonDamage, 0, float.MaxValue); }
    }
}

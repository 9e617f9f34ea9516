/*
 * Holds a move's hit-check flags, formula strings, trigger ID, modifiers and effects.
 */
using System.Collections.Generic;

public class PerformInfo
{
    public HitCheckType HitCheckType;

    public string WaigongFormular;
    public string NeigongFormular;
    public string HealFormular;

    /// <summary>
    /// 技能按ID而多样性体现在这里
    /// </summary>
    public string TriggerID;
    public List<PerformModifierInfo> PerformModifiers;

    public List<PerformEffectInfo> PerformEffects;

    public bool HitCheck(HitCheckType hitCheckType)
    {
        // True only when every requested flag is set; requesting no flags returns true.
        return (HitCheckType & hitCheckType) == hitCheckType;
    }
}

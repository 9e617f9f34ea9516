/*
 * Holds one configured effect of a martial move and applies it through TakeEffect. TakeEffect
 * checks a series of conditions in order: the chokepoint requirement, the optional result-flag
 * mask, the config's target requirement, then per-type eligibility for combo and crit, and finally
 * either the TriggerID trigger or a random roll. Only after every check passes does it change the
 * entities or the result data and run the action trigger. Contexts taken from ContextModel carry
 * self, target and the result to value evaluation and triggers, and are recycled before leaving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PerformEffectInfo
{
    public PerformEffect EffectType;

    /// <summary>
    /// 只有有效的招式才会触发特效
    /// </summary>
    public int ChokeRequirement;

    public AttackEffectTriggerType TriggerType;

    [Obsolete]
    public List<BattleActionResult> OptionalResults;

    /// <summary>
    /// Flag mask over the action result; None disables the filter.
    /// </summary>
    public BattleActionResult OptionalResult;
    /// <summary>
    /// 优先级大于概率，如果配置有效的Trigger，概率不再生效
    /// </summary>
    public string TriggerID;
    /// <summary>
    /// Trigger looked up after the effect is applied; if no trigger is found, nothing extra runs.
    /// </summary>
    public string ActionTriggerID;
    /// <summary>
    /// Chance in 0..1 compared against Random.value; it is consulted only when TriggerID is null,
    /// and 0 or less means the effect always passes.
    /// </summary>
    public float Probability;

    /// <summary>
    /// Evaluated against the effect context on each use; how the number is read depends on
    /// EffectType (a count, a factor, a combo length or a repel distance).
    /// </summary>
    public VariableValue Value;

    public void TakeEffect(                     //施加 Effect (根据 EffectType)
        BattleEntity self, BattleEntity target, BattleActionResultData resultData)
    {
        // Only a strictly lower chokepoint rejects, so a requirement of 0 against a chokepoint of
        // 0 passes.
        if (self.CurrentAction.AtkMartialData.Chokepoint < ChokeRequirement) return;

        if (resultData != null && OptionalResult != BattleActionResult.None)
        {
            // Any shared flag passes: a mask with two flags accepts a result carrying either one
            // of them.
            if ((resultData.Result & OptionalResult) == 0)
                return;
        }

        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(EffectType); //由 effectType 获得 config
        // Rejects a missing target before any branch dereferences it.
        if (config.RequireTarget && target == null)
            return;

        // These eligibility checks run before the trigger or probability gate, so a rejected
        // effect never executes TriggerID or consumes a roll.
        switch (EffectType)
        {
            case PerformEffect.Combo:
                // No combo is granted during a multi-move action or while a combo is already in
                // effect.
                if (self.CurrentAction.MultiMove || self.CurrentAction.IsComboEffecting)
                    return;
                if (self.Chr.IsStateEffective(ModifierState.CannotCombo))
                    return;
                break;
            case PerformEffect.Critattack:
                if (!self.CurrentAction.AtkMartialData.AllowCriticalHit()) return;
                if (!self.CurrentAction.AtkMoveInfo.AllowCriticalHit()) return;
                if (self.Chr.IsStateEffective(ModifierState.CannotCrit) ||
                    target.Chr.IsStateEffective(ModifierState.AvoidCrit))
                    return;
                // Critattack also needs positive move damage, so a hit that deals 0 damage never
                // becomes critical.
                if (resultData.MoveDamage <= 0) return;
                break;
            case PerformEffect.MustBeCritical:
                if (!self.CurrentAction.AtkMartialData.AllowCriticalHit()) return;
                if (!self.CurrentAction.AtkMoveInfo.AllowCriticalHit()) return;
                // Unlike Critattack, the target's AvoidCrit state is not checked here.
                if (self.Chr.IsStateEffective(ModifierState.CannotCrit)) return;
                if (resultData.MoveDamage <= 0) return;
                break;
            default:
                break;
        }

        // A configured TriggerID replaces the probability roll entirely; its context is recycled
        // before the possible early return.
        if (TriggerID != null)                      //如果 effect 的 Trigger 不为空 (高优先级)
        {
            Context context = ContextModel.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerBattleEntity, self);
            context.SetObjectArg(ContextArgType.CasterBattleEntity, self);
            context.SetObjectArg(ContextArgType.TargetBattleEntity, target);
            bool existed = TriggerModel.Instance.ExecuteIgnoreEvent(TriggerID, false, context);
            ContextModel.Instance.Recycle(context);
            if (!existed)
                return;
        }
        else if (Probability > 0 && UnityEngine.Random.value > Probability)   //如果trigger无效，并且随机概率 > 预设 probability,则返回 (生效概率)
            return;

        // Second context, which also carries the result data; it feeds Value and the action
        // trigger and is recycled at the end.
        Context c = ContextModel.Instance.GetContext();
        c.SetObjectArg(ContextArgType.TriggerBattleEntity, self);
        c.SetObjectArg(ContextArgType.CasterBattleEntity, self);
        c.SetObjectArg(ContextArgType.TargetBattleEntity, target);
        c.SetObjectArg(ContextArgType.BattleActionResult, resultData);
        switch (EffectType)
        {
            case PerformEffect.ClearSP: //清除 目标的 SP值
                target.SP = 0;
                break;
            case PerformEffect.Combo:
                // ComboCount only ever rises: with an existing 3 and a value of 2, it stays 3.
                self.CurrentAction.AdditionalAttackCountMap.Clear();
                int v = Value.GetValue(c);
                if (self.CurrentAction.ComboCount < v)
                    self.CurrentAction.ComboCount = v;
                break;
            case PerformEffect.StealBuff:       //可以理解为 purge magic 
                MartialSkillModel.Instance.StealBuff(self, target, Value.GetValue(c), resultData); //当前玩家，目标，预设 effect 的 value，结果数据
                break;
            case PerformEffect.PurgeBuff:       //驱散增益
                target.Chr.PurgeModifier(Value.GetValue(c), true, false);
                break;
            case PerformEffect.PurgeDebuff:     //驱散减益
                target.Chr.PurgeModifier(Value.GetValue(c), false, true);
                break;
            case PerformEffect.PurgeSelfDebuff: //驱散自身减益
                self.Chr.PurgeModifier(Value.GetValue(c), false, true);
                break;
            case PerformEffect.DispelPoison:    //驱逐毒物 (清楚用element type 中毒的目标)
                target.Chr.PurgePoisonModifier(Value.GetValue(c));
                break;
            case PerformEffect.OneHitKill:      //一击击杀
                target.Die(self.ID);
                break;
            case PerformEffect.ResetCD:         //重置 当前武功的 CD
                self.ResetMoveCD(self.CurrentAction.AtkMartialInfo.ID, self.CurrentAction.AtkMoveInfo.ID);
                break;
            case PerformEffect.DispelAllMatePoison:   //驱逐所有同伴的中毒状态
                using (ListPool<BattleEntity>.Block(out var list))
                {
                    BattleManager.Instance.GetAliveEntityList(self.Team, list);
                    foreach (var entity in list)
                    {
                        // Passes -1 instead of Value to every living teammate, including self if
                        // alive.
                        entity.Chr.PurgePoisonModifier(-1);
                    }
                }
                break;
            case PerformEffect.DamageCloth:         //毁坏当前 target 装甲
                // The body item is destroyed only when one is equipped, its info is found and it
                // lacks NoDamaged; it is unequipped before deletion.
                if (target.Chr.TryGetEquipItem((int)EquipmentPosition.Body, out var cloth) &&
                    ItemModel.Instance.TryGetItemInfo (cloth.InfoID, out var clothInfo) &&
                    !clothInfo.CheckAttributes(ItemInfoAttributes.NoDamaged))
                {
                    target.Unequip(cloth);
                    ItemModel.Instance.DeleteItem(cloth);
                }
                break;
            case PerformEffect.IgnoreDefence:
                // The factor is clamped to 0..1 and only raised: an existing 0.5 with a value of
                // 1.4 becomes 1.
                float f = Mathf.Clamp(Value.GetFloatValue(c), 0, 1);
                if (resultData.IgnoreDefenceFactor < f)     //如果resultdate 的ignoredefence 比 f 低，则赋值
                    resultData.IgnoreDefenceFactor = f;
                break;
            case PerformEffect.IgnoreHuajing:
                resultData.IgnoreHuajing = true;
                break;
            case PerformEffect.IgnoreShield:
                resultData.IgnoreShield = true;
                break;
            case PerformEffect.HitWithoutFail:
                // Applies to every entry in the caster's ResultMap, not just resultData.
                foreach (var r in self.ResultMap)
                {
                    r.Value.HitWithoutFail = true;
                }
                break;
            case PerformEffect.ChangeDamage:
                // The lower bound is -1, so a value of -1.5 adds -1. Factors accumulate across
                // effects; without resultData, the amount is added to every ResultMap entry.
                float d = Mathf.Clamp(Value.GetFloatValue(c), -1, float.MaxValue);
                if (resultData != null)
                {
                    resultData.ExtraWaigongDamageFactor += d;
                    resultData.ExtraNeigongDamageFactor += d;
                }
                else
                {
                    foreach (var r in self.ResultMap)
                    {
                        r.Value.ExtraWaigongDamageFactor += d;
                        r.Value.ExtraNeigongDamageFactor += d;
                    }
                }
                break;
            case PerformEffect.Critattack:
                // ORs Critical into the existing flags without clearing the others.
                resultData.Result |= BattleActionResult.Critical;
                break;
            case PerformEffect.MustBeCritical:
                resultData.ForceCrit = true;
                resultData.Result |= BattleActionResult.Critical;
                break;
            case PerformEffect.ChangeWaigongDamage:
                // Same clamping and fallback as ChangeDamage, applied to the waigong factor only.
                float wd = Mathf.Clamp(Value.GetFloatValue(c), -1, float.MaxValue);
                if (resultData != null)
                {
                    resultData.ExtraWaigongDamageFactor += wd;
                }
                else
                {
                    foreach (var r in self.ResultMap)
                    {
                        r.Value.ExtraWaigongDamageFactor += wd;
                    }
                }
                break;
            case PerformEffect.ChangeNeigongDamage:
                float nd = Mathf.Clamp(Value.GetFloatValue(c), -1, float.MaxValue);
                if (resultData != null)
                {
                    resultData.ExtraNeigongDamageFactor += nd;
                }
                else
                {
                    foreach (var r in self.ResultMap)
                    {
                        r.Value.ExtraNeigongDamageFactor += nd;
                    }
                }
                break;
            case PerformEffect.Knockback:
                // No knockback when both stand on the same cell; the repel count is clamped to
                // 1..10, so a value of 0 gives 1 and 15 gives 10.
                if (self.GridPos != target.GridPos)
                {
                    target.RepelledCount = Mathf.Clamp((Value.GetValue(c)), 1, 10);
                }
                break;
            default:
                break;
        }

        // Runs after the switch for every effect type, with the full context.
        Trigger trigger = TriggerModel.Instance.GetTrigger(ActionTriggerID);
        if (trigger != null)
        {
            TriggerModel.Instance.ExecuteAction(trigger, c);
        }

        ContextModel.Instance.Recycle(c);
    }
}

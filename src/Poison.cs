/*
 * MixedPoison holds a poison skill's settings (skill level, uses left, poisoner ID) plus a list of
 * effect ID and factor pairs, and is written to and read back from a compact JSON object by Export
 * and Convert. Poison is one active poison wound on a target character: an effect ID, a power
 * factor, progress on a 0–100000 scale and a cached EffectValue. UpdateEffectValue rebuilds
 * EffectValue from the PoisonEffect config, the skill level, the progress and the target's poison
 * resistance. TakeEffect and IncreaseProgress raise progress and then call it, and
 * ApplyEffectProperty and RemoveEffect add or withdraw the resulting stat change. TakeEffect,
 * IncreaseProgress, ApplyEffectProperty, UpdateEffectValue and RemoveEffect each start by looking
 * up the target and the effect config by ID, and stop when either is missing.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// 复合毒
/// </summary>
public class MixedPoison
{
    /// <summary>
    /// 技能等级
    /// </summary>
    public int SkillLevel;
    /// <summary>
    /// 施毒剩余使用次数
    /// </summary>
    public int RemainTimes;
    /// <summary>
    /// 施毒角色ID
    /// </summary>
    public int EmpoisonChrID;
    /// <summary>
    /// 毒效果数据
    /// </summary>
    public List<PoisonEffectData> PoisonEffects;

    /// <summary>
    /// 导出到json
    /// </summary>
    public void Export(JsonStreamWriter writer)
    {
        // Keys "0" and "1" are positional. "0" is [SkillLevel, RemainTimes, EmpoisonChrID] and "1"
        // is a list of [EffectID, Factor] pairs, and Convert reads them back in the same order.
        // For example, level 20, 3 uses and poisoner 7 with one effect "A" at 1.5 gives
        // {"0":[20,3,7],"1":[["A",1.5]]}.
        writer.WriteObjectStart();
        // 配置信息
        writer.WritePropertyName("0");
        writer.WriteArrayStart();
        writer.Write(SkillLevel);
        writer.Write(RemainTimes);
        writer.Write(EmpoisonChrID);
        writer.WriteArrayEnd();
        // 毒效果
        writer.WritePropertyName("1");
        writer.WriteArrayStart();
        // foreach throws on a null list, so PoisonEffects must be set before export; instances
        // built by Convert always have a list.
        foreach (var data in PoisonEffects)
        {
            writer.WriteArrayStart();
            writer.Write(data.EffectID);
            writer.Write(data.Factor);
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
        writer.WriteObjectEnd();
    }


    /// <summary>
    /// wrapper属性转class
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static MixedPoison Convert(IJsonWrapper input)
    {
        // The effect list starts empty, so a missing "1" key gives no effects rather than null,
        // and a missing "0" key leaves the three ints at 0.
        MixedPoison poison = new MixedPoison
        {
            PoisonEffects = new List<PoisonEffectData>(),
        };

        IJsonWrapper data;
        if (input.TryGetData("0", out data))
        {
            // 基本属性
            IList list = data as IList;
            // The indexes must match the order Export writes: 0 is skill level, 1 is remaining
            // uses, 2 is poisoner ID.
            poison.SkillLevel = (list[0] as IJsonWrapper).GetInt();
            poison.RemainTimes = (list[1] as IJsonWrapper).GetInt();
            poison.EmpoisonChrID = (list[2] as IJsonWrapper).GetInt();
        }
        if (input.TryGetData("1", out data))
        {
            foreach (IJsonWrapper item in (IEnumerable)data)
            {
                // 毒效果效果
                IList list = item as IList;
                // Each inner array is [EffectID, Factor]. A null ID entry becomes a null EffectID
                // through ?., and the factor is read as a double and narrowed to float.
                poison.PoisonEffects.Add(new PoisonEffectData
                {
                    EffectID = (list[0] as IJsonWrapper)?.GetString(),
                    Factor = (float)(list[1] as IJsonWrapper).GetDouble(),
                });
            }
        }

        return poison;
    }
}

/// <summary>
/// 毒效果数据
/// </summary>
public class PoisonEffectData
{
    /// <summary>
    /// 毒效果ID
    /// </summary>
    public string EffectID;
    /// <summary>
    /// 效果系数
    /// </summary>
    public float Factor;
}

/// <summary>
/// 毒
/// </summary>
public class Poison
{
    /// <summary>
    /// 毒效果处理结果
    /// </summary>
    public enum PoisonEffectResult
    {
        /// <summary>
        /// 待移除
        /// </summary>
        PendingRemoval,
        /// <summary>
        /// 无效，未触发
        /// </summary>
        NotEffective,
        /// <summary>
        /// 正常
        /// </summary>
        Normal,
        /// <summary>
        /// 警告
        /// </summary>
        Warning,
        /// <summary>
        /// 游戏结束
        /// </summary>
        GameOver,
    }

    /// <summary>
    /// 伤口ID
    /// </summary>
    public int ID;
    /// <summary>
    /// 触发的毒效果
    /// </summary>
    public string EffectID;
    /// <summary>
    /// 触发的毒效果系数
    /// </summary>
    public float PowerFactor;
    /// <summary>
    /// 伤口状态
    /// </summary>
    public int Status;
    /// <summary>
    /// 疗伤效果
    /// </summary>
    public int TreatEffect;
    /// <summary>
    /// 伤口进度
    /// </summary>
    public int Progress;
    /// <summary>
    /// 技能等级
    /// </summary>
    public int SkillLevel;
    /// <summary>
    /// 施加方角色ID
    /// </summary>
    public int PoisonerID;
    /// <summary>
    /// 目标角色ID
    /// </summary>
    public int TargetID;
    /// <summary>
    /// 进度更新季度
    /// </summary>
    public int UpdateQuarter;
    /// <summary>
    /// 效果值
    /// </summary>
    public int EffectValue;

    /// <summary>
    /// 获取状态文本
    /// </summary>
    public string GetStatusText()
    {
        // Status is used directly as an index into the configured status text list, so it must
        // stay within that list's range; the text ID is then resolved through localization.
        int textID = SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.InjuryStatusTextList[Status];
        return Singleton<LocalizationManager>.Instance.GetText(textID);
    }

    /// <summary>
    /// 计算恢复速度
    /// </summary>
    public int GetRecoverSpeed(int gengu)
    {
        // 效果为：极深 < 很深 < 较深 < 浅
        float speed = gengu * (1f - SkillLevel * 0.001f) * SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.RecoverFactor[GetLevel()];

        // 疗伤效果
        if (TreatEffect > 0)
        {
            // Treatment multiplies the speed by 1.5 plus 1% per point, so TreatEffect 20 gives
            // ×1.7; at 0 or below, no bonus applies.
            speed *= 1.5f + TreatEffect * 0.01f;
        }

        // Base speed is gengu × (1 − 0.001 × SkillLevel) × RecoverFactor[level], rounded up, so
        // SkillLevel 1000 brings it to 0. Example: gengu 50, SkillLevel 100, factor 0.8 gives 36,
        // and with TreatEffect 20 gives 61.2, which rounds up to 62.
        return Mathf.CeilToInt(speed);
    }

    /// <summary>
    /// 获取伤口等级 (0-浅，1-较深，2-深，3-重)
    /// </summary>
    public int GetLevel()
    {
        // Bands on the 0–100000 progress scale are: up to 10000 gives 0, up to 60000 gives 1, up
        // to 85000 gives 2, and anything above gives 3. For example, 60000 is level 1 and 60001 is
        // level 2. The result indexes RecoverFactor and InjuryLevelTextList, so both need four
        // entries.
        if (Progress <= 10000)
        {
            return 0;
        }
        else if (Progress <= 60000)
        {
            return 1;
        }
        else if (Progress <= 85000)
        {
            return 2;
        }
        else
        {
            return 3;
        }
    }

    /// <summary>
    /// 获取伤口等级文本
    /// </summary>
    public string GetLevelText()
    {
        // Uses the same four bands as GetRecoverSpeed, so the text always matches the band that
        // recovery uses.
        int index = GetLevel();
        int textID = SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.InjuryLevelTextList[index];
        return Singleton<LocalizationManager>.Instance.GetText(textID);
    }

    /// <summary>
    /// 覆盖当前毒伤效果
    /// </summary>
    public bool TryCoverPoison(PoisonEffectData newEffectData, int skillLevel)
    {
        bool isCover = false;
        // Only an effect with the same ID as this wound can replace it; any other ID returns false
        // without touching the wound.
        if (EffectID == newEffectData.EffectID)
        {
            isCover = true;
        }

        if (isCover)
        {
            // 存在缺失的配置数据
            PoisonEffect effect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectID);
            // Even with matching IDs, a missing config returns false and changes nothing. On
            // success, only the skill level and power factor are overwritten, and Progress is
            // kept.
            if (effect != null)
            {
                SkillLevel = skillLevel;
                PowerFactor = newEffectData.Factor;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 毒发
    /// </summary>
    public PoisonEffectResult TakeEffect(int triggerType)
    {
        // Removal checks run first and in order: missing target, missing config, then a dead or
        // hidden map entity. Each returns PendingRemoval before any progress is added.
        Character targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(TargetID);
        if (targetChr == null)
        {
            return PoisonEffectResult.PendingRemoval;
        }
        // 存在缺失的配置数据
        PoisonEffect effectData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectID);
        if (effectData == null)
        {
            return PoisonEffectResult.PendingRemoval;
        }
        MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(TargetID);
        // 实体已死亡或隐藏时移除
        if (entity != null && (entity.State == EntityState.Dead || entity.State == EntityState.Hide))
        {
            return PoisonEffectResult.PendingRemoval;
        }
        // 无效，未触发
        if (triggerType != 0 && effectData.TriggerType != (PoisonTriggerType)triggerType)
        {
            // A triggerType of 0 matches any effect; any other value must equal the effect's own
            // trigger type, cast from the int.
            return PoisonEffectResult.NotEffective;
        }
        // 战斗中内力消耗不做任何效果
        if (effectData.TriggerType == PoisonTriggerType.OnCostMP && effectData.Type == PoisonEffectType.ReduceMP)
        {
            // An MP-reduction effect triggered by MP cost is always reported as not effective, so
            // it never advances progress.
            return PoisonEffectResult.NotEffective;
        }

        // 存在且为战斗中的生物实体对象，则直接发起攻击
        BattleEntity battleEntity = BattleManager.Instance.GetEntityByChrID(TargetID);
        // The description goes to the battle log when the target is in battle. Otherwise, if the
        // target has a map entity, it is recorded at the location when the player is at the same
        // place (for characters outside a school), or in the school record. With neither a battle
        // entity nor a map entity the wound is marked for removal, and progress is not advanced.
        if (battleEntity != null)
        {
            string desc = effectData.GetEffectDesc(targetChr);
            if (desc.Length > 0)
            {
                EventDispatcher.Broadcast<string>("Battle.AddRecord", desc);
            }
        }
        else if (entity != null)
        {
            // 毒效果记录到当前所在地
            if (!targetChr.IsJoinedSchool())
            {
                // 角色在附近时增加记录
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    string desc = effectData.GetEffectDesc(targetChr);
                    if (desc.Length > 0)
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, desc);
                    }
                }
            }
            else
            {
                // 记录的门派的消息记录
                string desc = effectData.GetEffectDesc(targetChr);
                if (desc.Length > 0)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, CustomColor.Normal, desc);
                }
            }
        }
        else
        {
            return PoisonEffectResult.PendingRemoval;
        }

        // The progress from before this tick is kept because the lethal check below requires the
        // wound to be full both before and after the tick.
        int currentProgress = Progress;
        // 根据技能等级来增加进度
        int progress = Mathf.CeilToInt(effectData.AddProgress * (1 + SkillLevel * 0.002f));
        // The increase is ceil(AddProgress × (1 + 0.002 × SkillLevel)); for example, AddProgress
        // 5000 at level 100 adds 6000. The sum is clamped to 0–100000.
        Progress = Mathf.Clamp(Progress + progress, 0, 100000);

        // EffectValue is refreshed from the new progress before any damage below uses it.
        UpdateEffectValue(true);

        // 中毒状态 【最终效果】 【实际效果为0-1000】之间。0%代表无效，100%代表完全不受毒影响
        float factor = 1f - targetChr.GetCurrentValue(CharacterPropertyType.PoisonResist) * 0.001f;
        // 战斗中直接实施伤害
        if (battleEntity != null)
        {
            // 主要效果 掉血损伤
            switch (effectData.Type)
            {
                // Each case scales EffectValue by factor = 1 − resist/1000, so resist 250 gives
                // 0.75, and EffectValue 40 then deals ceil(30) = 30. Resist 1000 gives 0.
                case PoisonEffectType.Damage:
                    {
                        // 通过对应免疫能力降低毒影响
                        int value = Mathf.CeilToInt(EffectValue * factor);
                        // Damage has a null source and is tagged with the poison damage type and
                        // the injury ID from poison game data.
                        battleEntity.ReceiveDamage(null, value, BattleDamageType.Poison, SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonInjuryID, DamageSourceType.Poison);
                        break;
                    }
                // 主要效果 内力损伤
                case PoisonEffectType.ReduceMP:
                    {
                        // 通过对应免疫能力降低毒影响
                        int value = Mathf.CeilToInt(EffectValue * factor);
                        battleEntity.ReduceMP(value, true, true);
                        break;
                    }
                // 主要效果 耐力损伤
                case PoisonEffectType.ReduceSP:
                    {
                        // 通过对应免疫能力降低毒影响
                        int value = Mathf.CeilToInt(EffectValue * factor);
                        battleEntity.ReduceSP(value, true);
                        break;
                    }
            }
        }

        // 没有命门时死亡
        if (effectData.Deadly && battleEntity == null)
        {
            // Death only happens outside battle, and only when progress was already 100000 before
            // this tick and still is. A wound that first reaches full progress therefore kills on
            // the following tick.
            if (Progress >= 100000 && currentProgress >= 100000)
            {
                // 门派中
                if (targetChr.IsJoinedSchool())
                {
                    // If the school member is the player's leader, a message is shown that ends
                    // the game when finished, and GameOver is returned at once.
                    if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                    {
                        QuestMessageData questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                        questMessageData.OnFinish = () =>
                        {
                            // 游戏结束播放CG
                            SingletonMonoBehaviour<GlobalManager>.Instance.EndGame(true);

                        };
                        string content = Singleton<LocalizationManager>.Instance.FormatTextID("241", targetChr.GetName());
                        questMessageData.AddMessage(string.Empty, content);
                        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessageData);
                        return PoisonEffectResult.GameOver;
                    }
                    else
                    {
                        // Other school members get a prompt and a school record, and their entity
                        // is queued for destruction; the method then returns Normal.
                        string content = Singleton<LocalizationManager>.Instance.FormatTextID("241", targetChr.GetName());
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                        {
                            Buttons = PromptButton.Yes,
                            Content = content,
                            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        });
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, content);
                        // entity is non-null here, because the case with no battle entity and no
                        // map entity already returned PendingRemoval above.
                        SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entity.ID, true);
                    }
                }
                else
                {
                    // Characters outside a school die unless their entity has NoDeath, in which
                    // case the wound is marked for removal instead.
                    if (!entity.HasProperty(EntityProperty.NoDeath))
                    {
                        // 角色在附近时增加记录
                        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                        {
                            // The death line is recorded only when the player is at the same
                            // location and region.
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, effectData.GetDeathDesc(targetChr));
                        }
                        entity.Die(false);
                    }
                    else
                    {
                        return PoisonEffectResult.PendingRemoval;
                    }
                }
            }
            else if (Progress >= 90000 && targetChr.IsJoinedSchool())
            {
                // From 90000 up, without the lethal condition, only school members produce
                // Warning; others fall through to Normal.
                return PoisonEffectResult.Warning;
            }
        }

        // Also reached after a non-leader school member is queued for destruction or an outside
        // character dies above.
        return PoisonEffectResult.Normal;
    }

    /// <summary>
    /// 增加毒进度
    /// </summary>
    public void IncreaseProgress(float factor)
    {
        // Same guards as TakeEffect, but here they simply return without signalling removal.
        Character targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(TargetID);
        if (targetChr == null)
        {
            return;
        }
        // 存在缺失的配置数据
        PoisonEffect effectData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectID);
        if (effectData == null)
        {
            return;
        }

        // Raising progress this way clears any treatment bonus and resets the status index to 0.
        TreatEffect = 0;  // 疗伤效果重置
        Status = 0;  // 重置状态    
        // 根据技能等级来增加进度
        int progress = Mathf.CeilToInt(effectData.AddProgress * (1 + SkillLevel * 0.004f) * 2 * factor);
        // The increase is ceil(AddProgress × (1 + 0.004 × SkillLevel) × 2 × factor), which weights
        // skill twice as much as TakeEffect. For example, 5000 at level 100 with factor 0.5 gives
        // 7000. Zero or negative results are ignored, so progress never drops here.
        if (progress > 0)
        {
            Progress = Mathf.Clamp(Progress + progress, 0, 100000);
            UpdateEffectValue(true);
        }
    }

    /// <summary>
    /// 应用效果属性
    /// </summary>
    public void ApplyEffectProperty()
    {
        // Uses the same target and config guards as the other methods, returning silently when
        // either is missing.
        Character targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(TargetID);
        if (targetChr == null)
        {
            return;
        }
        // 存在缺失的配置数据
        PoisonEffect effectData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectID);
        if (effectData == null)
        {
            return;
        }

        // 只对属性修改生效
        if (effectData.Type != PoisonEffectType.None)
        {
            // Only stat-changing effects (type None) have a property to apply; damage, MP and SP
            // types act in TakeEffect instead.
            return;
        }

        // The whole cached EffectValue is applied with Use and without updating related
        // properties. RemoveEffect later withdraws the same amount with UnUse.
        ICharacterStat stat = targetChr.GetStat(effectData.EffectProperty.property);
        if (stat != null)
        {
            // 设置属性值
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperty(targetChr, effectData.EffectProperty, EffectValue, CharacterStatUtility.StatAction.Use, StatSource.Poison, false);
        }
    }

    /// <summary>
    /// 更新效果数值
    /// </summary>
    public void UpdateEffectValue(bool updateRelateProperty)
    {
        // The scaling used below is CalcEnhanceFactor(SkillLevel, Progress) × PowerFactor, so
        // PowerFactor 0 zeroes every result.
        Character targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(TargetID);
        if (targetChr == null)
        {
            return;
        }
        // 存在缺失的配置数据
        PoisonEffect effectData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectID);
        if (effectData == null)
        {
            return;
        }

        // 毒书中的增强系数
        float enhanceFactor = effectData.CalcEnhanceFactor(SkillLevel, Progress) * PowerFactor;

        // 只对属性修改生效
        if (effectData.Type == PoisonEffectType.None)
        {
            // With no matching stat on the target, EffectValue is left unchanged and nothing is
            // applied.
            ICharacterStat stat = targetChr.GetStat(effectData.EffectProperty.property);
            if (stat != null)
            {
                // 状态的减免
                float factor = 1f - targetChr.GetCurrentValue(CharacterPropertyType.PoisonResist) * 0.001f;
                // The previous value is kept so that only the difference is sent to SetProperty.
                // For example, going from −10 to −14 applies −4, which keeps the applied total
                // equal to EffectValue.
                int orgValue = EffectValue;  // 原始值

                // 新数值
                EffectValue = effectData.EffectProperty.Value.GetValue();
                // Positive values round up and negative values round down, so both move away from
                // zero. For example, 7 × 1.3 × 0.8 = 7.28 gives 8, and −7.28 gives −8.
                if (EffectValue > 0)
                {
                    EffectValue = Mathf.CeilToInt(EffectValue * enhanceFactor * factor);
                }
                else
                {
                    EffectValue = Mathf.FloorToInt(EffectValue * enhanceFactor * factor);
                }

                // 设置属性值
                SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperty(targetChr, effectData.EffectProperty, EffectValue - orgValue, CharacterStatUtility.StatAction.Use, StatSource.Poison, updateRelateProperty);
            }
        }
        else
        {
            // Damage, MP and SP effects store ceil(BaseEffectValue × enhanceFactor) without
            // resistance, which TakeEffect applies later. For example, base 20 with level 100
            // (+0.3) and progress 50000 (+0.75), both enabled, gives 41.
            EffectValue = Mathf.CeilToInt(effectData.BaseEffectValue * enhanceFactor);
        }
    }

    /// <summary>
    /// 移除毒效果
    /// </summary>
    public void RemoveEffect()
    {
        // Uses the same guards as the other methods; when either lookup fails, nothing is
        // withdrawn.
        Character targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(TargetID);
        if (targetChr == null)
        {
            return;
        }
        // 存在缺失的配置数据
        PoisonEffect effectData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(EffectID);
        if (effectData == null)
        {
            return;
        }

        // 只对属性修改生效
        if (effectData.Type == PoisonEffectType.None)
        {
            // The cached EffectValue is withdrawn with UnUse, so it must still equal the amount
            // that was applied.
            ICharacterStat stat = targetChr.GetStat(effectData.EffectProperty.property);
            if (stat != null)
            {
                // 设置属性值
                SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperty(targetChr, effectData.EffectProperty, EffectValue, CharacterStatUtility.StatAction.UnUse, StatSource.Poison, true);
            }
        }
    }
}

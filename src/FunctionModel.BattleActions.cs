/*
 * Runs battle-related script actions and queries. Each private handler takes a CustomFunction and
 * a Context, evaluates the function's positional arguments against that context, then acts on
 * BattleEntity objects, the BattleManager singleton or other model singletons. Arguments are read
 * in one of two ways: directly through function.GetArg(i).GetValue(context), where the
 * FunctionReturnData wrapper is passed to RecycleReturnData as soon as its value has been copied
 * into a local, or through the GetArg*Value helpers. Action handlers return null. Query handlers
 * fill a FunctionReturnData from GetReturnData and return it. Many handlers stop early on an
 * exited battle, a missing entity, a missing Chr or a dead entity, and then never evaluate the
 * arguments that follow.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// 自定义function
/// </summary>
public partial class FunctionModel : ModelBase<FunctionModel>, IModel {

    /// <summary>
    /// 造成MP伤害
    /// </summary>
    private FunctionReturnData MPDamageEntity(CustomFunction function, Context context) {
        // Argument 0 is evaluated and its wrapper recycled at once. The entity reference has
        // already been copied into a local, so it stays usable after RecycleReturnData.
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        // The amount and percent flag (arguments 1 and 2) are only evaluated for a live entity
        // that has a Chr. A null or dead entity leaves them unevaluated.
        if (entity?.Chr != null && entity.IsAlive) {
            var valueData = function.GetArg(1).GetValue(context);
            float value = valueData.FloatValue;
            RecycleReturnData(valueData);

            valueData = function.GetArg(2).GetValue(context);
            bool isPercent = valueData.BoolValue;
            RecycleReturnData(valueData);

            // Zero or negative amounts do nothing, so this handler can only take MP away, never
            // add it.
            if (value > 0)
            {
                if (isPercent)
                {
                    // In percent mode the value is a percentage of max MP: with max MP 250 and
                    // value 10, 250 * 10 * 0.01 = 25.
                    value = entity.Chr.GetMaxValue(CharacterPropertyType.MP) * value * 0.01f;
                }
                // CeilToInt rounds fractional damage up, so 24.1 becomes 25 and any positive flat
                // amount removes at least 1 MP.
                entity.ReduceMP(Mathf.CeilToInt(value), true, true);
            }
        }
        return null;
    }

    /// <summary>
    /// 播放战斗特效（没有在战斗屏幕上的单位也播放）（可以是多个特效，延迟一点点播放的并不算，是一起播放）
    /// </summary>
    private FunctionReturnData PlayBattleEffect(CustomFunction function, Context context)
    {
        // Effects are skipped entirely once BattleState is Exited.
        if (BattleManager.Instance.BattleState == BattleState.Exited)
            return null;

        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity == null)
            return null;
        // The effect name is argument 3, while position and direction offset are arguments 1 and
        // 2. A name that resolves to no NativeFX, or to one without a Prefab, ends the call before
        // any further arguments are read.
        var nativeFXName = GetArgObjectValue<string>(function, 3, context);
        EditableAssetsManager.GetNativeFX(nativeFXName, out NativeFX nativeFX);
        if (nativeFX == null || nativeFX.Prefab == null)
            return null;
        // The view is looked up before the delay branch but is only used on the immediate path.
        var view = BattleManager.Instance.GetEntityViewByID(entity.ID);

        int posInt = GetArgIntValue(function, 1, context);
        float fxDirOffset = GetArgFloatValue(function, 2, context);
        float delay = GetArgFloatValue(function, 4, context);
        // A positive delay queues the effect through AddDelayedEffect, keyed by entity ID and
        // effect name, with true as the first flag. A delay of zero or less plays the effect at
        // once on the view's AnimPlayer, with -1 as the trigger argument.
        if (delay > 0)
            BattleManager.Instance.AddDelayedEffect(true, entity.ID, nativeFXName, (BattleEffectPosition) posInt, delay, fxDirOffset);
        else
            BattleManager.Instance.PlayNativeEffectOnEntityByTrigger(-1, view.AnimPlayer, nativeFX, (BattleEffectPosition) posInt, fxDirOffset);

        return null;
    }
    /// <summary>
    /// Custom-FX counterpart of PlayBattleEffect. Its arguments are entity, position, FXData name
    /// and delay, with no direction offset. The delayed queue gets false as its first flag and 0 as
    /// the offset, and the effect only needs to resolve to an FXData, with no prefab check.
    /// </summary>
    private FunctionReturnData PlayBattleEffectCustom(CustomFunction function, Context context)
    {
        if (BattleManager.Instance.BattleState == BattleState.Exited)
            return null;

        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity == null)
            return null;
        var fxName = GetArgObjectValue<string>(function, 2, context);
        EditableAssetsManager.GetFX(fxName, out FXData fxData);
        if (fxData == null)
            return null;

        int posInt = GetArgIntValue(function, 1, context);
        float delay = GetArgFloatValue(function, 3, context);
        if (delay > 0)
            BattleManager.Instance.AddDelayedEffect(false, entity.ID, fxName, (BattleEffectPosition) posInt, delay, 0);
        else
        {
            // Unlike PlayBattleEffect, the entity view is fetched only when the effect plays
            // immediately.
            var view = BattleManager.Instance.GetEntityViewByID(entity.ID);
            BattleManager.Instance.PlayCustomEffectOnEntityByTrigger(-1, view.AnimPlayer, fxData, (BattleEffectPosition) posInt);    
        }

        return null;
    }
    /// <summary>
    /// Plays a NativeFX at a grid cell's world position instead of on an entity. Its arguments are
    /// cell ID, direction, effect name and delay. An ID that TryGetCell cannot resolve skips the
    /// whole call without reading the other arguments.
    /// </summary>
    private FunctionReturnData PlayBattleEffectInBattleCell(CustomFunction function, Context context)
    {
        if (BattleManager.Instance.BattleState == BattleState.Exited)
            return null;

        int cellID = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.mGrid.TryGetCell(cellID, out BattleGridCell cell))
        {
            var nativeFXName = GetArgObjectValue<string>(function, 2, context);
            EditableAssetsManager.GetNativeFX(nativeFXName, out NativeFX nativeFX);
            if (nativeFX == null || nativeFX.Prefab == null)
                return null;
            
            float direction = GetArgFloatValue(function, 1, context);
            float delay = GetArgFloatValue(function, 3, context);
            // Delayed cell effects use the AddDelayedEffect overload that takes no
            // BattleEffectPosition and is keyed by cell ID rather than entity ID. Immediate ones
            // use cell.transform.position as the spawn point.
            if (delay > 0)
                BattleManager.Instance.AddDelayedEffect(true, cellID, nativeFXName, delay, direction);
            else
                BattleManager.Instance.PlayNativeEffectAtPointByTrigger(-1, nativeFX, cell.transform.position, direction);
        }

        return null;
    }
    /// <summary>
    /// Cell-targeted FXData variant. Its arguments are cell ID, FXData name and delay. No direction
    /// is read or passed on either the delayed or the immediate path.
    /// </summary>
    private FunctionReturnData PlayBattleEffectCustomInBattleCell(CustomFunction function, Context context)
    {
        if (BattleManager.Instance.BattleState == BattleState.Exited)
            return null;

        int cellID = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.mGrid.TryGetCell(cellID, out BattleGridCell cell))
        {
            var fxName = GetArgObjectValue<string>(function, 1, context);
            EditableAssetsManager.GetFX(fxName, out FXData fxData);
            if (fxData == null)
                return null;
            
            float delay = GetArgFloatValue(function, 2, context);
            if (delay > 0)
                BattleManager.Instance.AddDelayedEffect(false, cellID, fxName, delay);
            else
                BattleManager.Instance.PlayCustomEffectAtPointByTrigger(-1, fxData, cell.transform.position);
        }

        return null;
    }
    /// <summary>
    /// 移除战斗特效
    /// </summary>
    private FunctionReturnData RemoveBattleEffect(CustomFunction function, Context context) {
        // Argument 0 is handed to RemovePlayingEffect as a trigger ID. Nothing here checks that an
        // effect with that ID is still playing.
        int triggerID = GetArgIntValue(function, 0, context);
        BattleManager.Instance.RemovePlayingEffect(triggerID);
        return null;
    }
    /// <summary>
    /// 刷新战斗命令选项
    /// </summary>
    private FunctionReturnData RefreshBattleCommandButton(CustomFunction function, Context context) {
        // Reads no arguments; it only broadcasts the Battle.RefreshCommand event and leaves the
        // refresh to whatever listens for it.
        EventDispatcher.Broadcast("Battle.RefreshCommand");
        return null;
    }
    /// <summary>
    /// 投入伤气
    /// </summary>
    private FunctionReturnData DoModifierDamage(CustomFunction function, Context context) {
        // The modifier ID (argument 0) and target (argument 1) are both evaluated before either is
        // checked, so both are read even when one of them is invalid.
        var modifierIDData = function.GetArg(0).GetValue(context);
        var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierIDData.IntValue);
        RecycleReturnData(modifierIDData); //回收资源
        var entityData = function.GetArg(1).GetValue(context);
        var target = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        // The remaining arguments are read in order: value, damage type, percent flag, then a
        // name.
        if (modifier != null && (target?.Chr != null) && target.IsAlive)
        {
            var valueData = function.GetArg(2).GetValue(context);
            float value = valueData.FloatValue;
            RecycleReturnData(valueData);

            var damageTypeData = function.GetArg(3).GetValue(context);
            int damageType = damageTypeData.IntValue;
            RecycleReturnData(damageTypeData);

            var isPercentData = function.GetArg(4).GetValue(context);
            bool isPercent = isPercentData.BoolValue;
            RecycleReturnData(isPercentData);
            
            // A null or empty argument 5 falls back to InjuryModel's mGameData.NeishangID, which
            // is then passed on to MartialSkillModel.DoModifierDamage.
            var petNameData = function.GetArg(5).GetValue(context);
            var petName = petNameData.ObjectValue as string;
            if (string.IsNullOrEmpty(petName))
                petName = SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID;
            RecycleReturnData(petNameData);

            // Non-positive values are ignored, just as in MPDamageEntity.
            if (value > 0)
            {
                if(isPercent)
                {
                    // Percent mode scales max HP here, not MP: value 5 against max HP 1200 gives
                    // 1200 * 5 * 0.01 = 60.
                    value = target.Chr.GetMaxValue(CharacterPropertyType.HP) * value * 0.01f;
                }
                // Unlike MPDamageEntity, the amount is passed on as a float without rounding, and
                // the int damage type is cast directly to BattleDamageType.
                SingletonMonoBehaviour<MartialSkillModel>.Instance.DoModifierDamage(target, modifier, value, (BattleDamageType)damageType, petName);
            }
        }
        return null;
    }
    /// <summary>
    /// 造成MP伤害
    /// </summary>
    private FunctionReturnData DoModifierMPDamage(CustomFunction function, Context context) {
        // Same flow as DoModifierDamage without the damage type and name. Its arguments are
        // modifier ID, target, value and percent flag.
        var modifierIDData = function.GetArg(0).GetValue(context);
        var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierIDData.IntValue);
        RecycleReturnData(modifierIDData); //回收资源
        var entityData = function.GetArg(1).GetValue(context);
        var target = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (modifier != null && (target?.Chr != null) && target.IsAlive)
        {
            var valueData = function.GetArg(2).GetValue(context);
            float value = valueData.FloatValue;
            RecycleReturnData(valueData);

            var isPercentData = function.GetArg(3).GetValue(context);
            bool isPercent = isPercentData.BoolValue;
            RecycleReturnData(isPercentData);

            if (value > 0)
            {
                if (isPercent)
                {
                    // Percent is taken of max MP, and the float result goes to MartialSkillModel
                    // unrounded.
                    value = target.Chr.GetMaxValue(CharacterPropertyType.MP) * value * 0.01f;
                }
                SingletonMonoBehaviour<MartialSkillModel>.Instance.DoModifierMPDamage(target, modifier, value);
            }
        }
        return null;
    }
    /// <summary>
    /// 恢复实体HP
    /// </summary>
    private FunctionReturnData RecoverEntityHP(CustomFunction function, Context context)
    {
        // Heals the entity given as argument 0. Its arguments are entity, amount, percent flag and
        // show-message flag.
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity?.Chr != null && entity.IsAlive) 
        {
            var valueData = function.GetArg(1).GetValue(context);
            float value = valueData.FloatValue;
            RecycleReturnData(valueData);

            var isPercentData = function.GetArg(2).GetValue(context);
            bool isPercent = isPercentData.BoolValue;
            RecycleReturnData(isPercentData);

            // The show-message flag is read through the helper rather than the GetArg/Recycle pair
            // used for the arguments above it.
            bool showMsg = GetArgBoolValue(function, 3, context);

            // There is no positive-value check here, so a zero or negative amount still reaches
            // RestoreHP after rounding.
            if (isPercent)
            {
                value = entity.Chr.GetMaxValue(CharacterPropertyType.HP) * value * 0.01f;
            }
            // CeilToInt rounds up: 10 percent of 333 max HP is 33.3, restored as 34.
            int restoreVal = Mathf.CeilToInt(value);
            entity.RestoreHP(restoreVal, showMsg, true);
        }
        return null;
    }
    /// <summary>
    /// 回复人物HP
    /// </summary>
    private FunctionReturnData RecoverChrHP(CustomFunction function, Context context)
    {
        // Finds the target through a character ID. The character must exist in CharacterModel and
        // have a battle entity from GetEntityByChrID, and that entity must be alive with a Chr;
        // otherwise arguments 1 to 3 are never read.
        int chrID = GetArgIntValue(function, 0, context);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr == null)
            return null;

        var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
        if (entity?.Chr != null && entity.IsAlive)
        {
            float value = GetArgFloatValue(function, 1, context);
            bool isPercent = GetArgBoolValue(function, 2, context);
            bool showMsg = GetArgBoolValue(function, 3, context);

            if (isPercent)
            {
                // The percentage is taken from the entity's Chr, not from the chr found above.
                value = entity.Chr.GetMaxValue(CharacterPropertyType.HP) * value * 0.01f;
            }
            int restoreVal = Mathf.CeilToInt(value);
            entity.RestoreHP(restoreVal, showMsg, true);
        }
        
        return null;
    }
    /// <summary>
    /// 恢复实体MP
    /// </summary>
    private FunctionReturnData RecoverEntityMP(CustomFunction function, Context context)
    {
        // MP version of RecoverEntityHP, with the same argument order, the same lack of a
        // positive-value check and the same round-up.
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity?.Chr != null && entity.IsAlive) 
        {
            var valueData = function.GetArg(1).GetValue(context);
            float value = valueData.FloatValue;
            RecycleReturnData(valueData);

            var isPercentData = function.GetArg(2).GetValue(context);
            bool isPercent = isPercentData.BoolValue;
            RecycleReturnData(isPercentData);

            bool showMsg = GetArgBoolValue(function, 3, context);

            if (isPercent)
            {
                value = entity.Chr.GetMaxValue(CharacterPropertyType.MP) * value * 0.01f;
            }
            int restoreVal = Mathf.CeilToInt(value);
            entity.RestoreMP(restoreVal, showMsg, true);
        }
        return null;
    }
    /// <summary>
    /// 移除BattleEntity身上的bool值
    /// </summary>
    private FunctionReturnData RemoveBattleEntityRoundFlag(CustomFunction function, Context context)
    {
        // The flag is addressed by context.CurModID together with the key from argument 1. A null
        // entity makes the call a no-op, but the key is still evaluated.
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        string roundFlagKey = GetArgObjectValue<string>(function, 1, context);
        entity?.RemoveRoundFlag(context.CurModID, roundFlagKey);
        return null;
    }
    /// <summary>
    /// 设置BattleEntity身上的bool值
    /// </summary>
    private FunctionReturnData SetBattleEntityRoundFlag(CustomFunction function, Context context)
    {
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        string roundFlagKey = GetArgObjectValue<string>(function, 1, context);
        // The flag value is read as an int and passed as-is to SetRoundFlag under the same
        // CurModID and key addressing that RemoveBattleEntityRoundFlag uses.
        int val = GetArgIntValue(function, 2, context);
        entity?.SetRoundFlag(context.CurModID, roundFlagKey, val);
        return null;
    }
    /// <summary>
    ///  战斗单位转身看向另一个战斗单位
    /// </summary>
    private FunctionReturnData SetBattleEntityFaceToTarget(CustomFunction function, Context context)
    {
        // Turns toward the target's GridPos. The target (argument 1) is only evaluated once the
        // turning entity exists, and either being null ends the call.
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity == null)
            return null;
        var target = GetArgObjectValue<BattleEntity>(function, 1, context);
        if (target == null)
            return null;
        entity.TurnFaceTo(target.GridPos);
        return null;
    }
    /// <summary>
    ///  开关战斗中的休息AI
    /// </summary>
    private FunctionReturnData SetBattleEntityRestAI(CustomFunction function, Context context)
    {
        // Here the entity is argument 1 and the on/off switch is argument 0, the reverse of the
        // entity-first order most handlers use.
        var entity = GetArgObjectValue<BattleEntity>(function, 1, context);
        if (entity == null)
            return null;

        bool enable = GetArgBoolValue(function, 0, context);//true打开
        // The flag is stored inverted: passing true sets DisableRest to false, which turns the
        // rest AI on.
        entity.DisableRest = !enable;
        return null;
    }
    /// <summary>
    /// 修改战斗单位朝向
    /// </summary>
    private FunctionReturnData SetBattleEntityFaceToDirection(CustomFunction function, Context context)
    {
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity == null)
            return null;

        // Argument 1 is cast straight to BattleGridDirection. This uses the TurnFaceTo overload
        // that takes a direction, not a grid position.
        var faceTo = GetArgIntValue(function, 1, context);
        entity.TurnFaceTo((BattleGridDirection)faceTo);
        return null;
    }
    /// <summary>
    /// 设置临时值
    /// </summary>
    private FunctionReturnData SetBattleEntityTempValue(CustomFunction function, Context context)
    {
        // Temp values are stored under context.CurModID and the key from argument 1. The key and
        // value are only read when the entity exists.
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;

        RecycleReturnData(entityData);
        if (entity != null)
        {
            string valueKey = GetArgObjectValue<string>(function, 1, context);
            int val = GetArgIntValue(function, 2, context);
            entity.SetTempValue(context.CurModID, valueKey, val);
        }
        return null;
    }
    /// <summary>
    /// 设置浮点数临时值
    /// </summary>
    private FunctionReturnData SetBattleEntityTempValueFloat(CustomFunction function, Context context)
    {
        // Same as SetBattleEntityTempValue, but the value is read as a float and stored through
        // SetTempValueFloat.
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;

        RecycleReturnData(entityData);
        if (entity != null)
        {
            string valueKey = GetArgObjectValue<string>(function, 1, context);
            float val = GetArgFloatValue(function, 2, context);
            entity.SetTempValueFloat(context.CurModID, valueKey, val);
        }
        return null;
    }
    /// <summary>
    /// 设置某单位的嘲讽
    /// </summary>
    private FunctionReturnData SetEntityTaunted(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity != null)
        {
            // Taunted gets the raw int from argument 1, with no clamping or validation here.
            int val = GetArgIntValue(function, 1, context);
            entity.Taunted = val;
        }
        return null;
    }
    /// <summary>
    /// 回复人物MP
    /// </summary>
    private FunctionReturnData RecoverChrMP(CustomFunction function, Context context)
    {
        // MP version of RecoverChrHP: same character-to-entity lookup, same argument order, and
        // the result is rounded up before RestoreMP.
        int chrID = GetArgIntValue(function, 0, context);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr == null)
            return null;

        var entity = BattleManager.Instance.GetEntityByChrID(chr.ID);
        if (entity?.Chr != null && entity.IsAlive)
        {
            float value = GetArgFloatValue(function, 1, context);
            bool isPercent = GetArgBoolValue(function, 2, context);
            bool showMsg = GetArgBoolValue(function, 3, context);

            if (isPercent)
            {
                value = entity.Chr.GetMaxValue(CharacterPropertyType.MP) * value * 0.01f;
            }
            int restoreVal = Mathf.CeilToInt(value);
            entity.RestoreMP(restoreVal, showMsg, true);
        }
        
        return null;
    }
    /// <summary>
    /// 重置轻功冷却时间
    /// </summary>
    private FunctionReturnData ResetMoveCooldown(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity != null)
        {
            //arg1: skillID/index
            var skillIDData = function.GetArg(1).GetValue(context);
            var skillMoveID = skillIDData.ObjectValue as string;
            RecycleReturnData(skillIDData);
            // The ID uses the skill/index form, so "abc/2" splits into skill "abc" and int.Parse
            // turns "2" into move index 2 for ResetMoveCD. An empty string skips the reset.
            if (skillMoveID.Length > 0)
            {
                var pair = skillMoveID.Split('/');
                string skillStrID = pair[0];
                string index = pair[1];
                int moveIndex = int.Parse(index);
                entity.ResetMoveCD(skillStrID, moveIndex);
            }
        }
        return null;
    }
    /// <summary>
    /// 获取战斗单位本轮造成的总伤害
    /// </summary>
    private FunctionReturnData GetBattleEntityDamage(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        // The return data is fetched even for a null entity, in which case IntValue stays as
        // GetReturnData left it.
        var returnData = GetReturnData();
        if (entity != null)
        {
            returnData.IntValue = entity.GetTotalDamage();
        }
        return returnData;
    }
    /// <summary>
    /// 复活战斗实体
    /// </summary>
    private FunctionReturnData ReviveBattleEntity(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity != null) 
        {
            var view = BattleManager.Instance.GetEntityViewByID(entity.ID);
            // A revive is only tried when the entity's view is neither changing into nor already
            // in BattleEntityStateFall.
            if (!view.IsChangingState<BattleEntityStateFall>()
                && !view.IsCurrentState<BattleEntityStateFall>())
            {
                // Only a successful Revive raises GenericEntityRevive; if Revive returns false, no
                // trigger fires.
                if (entity.Revive())
                {
                    //专门造一个明确的Context
                    var newContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    newContext.SetObjectArg(ContextArgType.TriggerBattleEntity, entity);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.GenericEntityRevive, newContext);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(newContext);
                }
            }
        }
        return null;
    }
    /// <summary>
    /// 获取战斗单位A造成给B的伤害
    /// </summary>
    private FunctionReturnData GetBattleEntityDamage_AtoB(CustomFunction function, Context context)
    {
        var entityData_A = function.GetArg(0).GetValue(context);
        var entity_A = entityData_A.ObjectValue as BattleEntity;
        RecycleReturnData(entityData_A);
        
        var entityData_B = function.GetArg(1).GetValue(context);
        var entity_B = entityData_B.ObjectValue as BattleEntity;
        RecycleReturnData(entityData_B);

        var returnData = GetReturnData();
        // Both entities must be non-null. The damage is A's GetTotalDamage overload keyed by B's
        // ID; otherwise the return value is left untouched.
        if (entity_A != null && entity_B != null)
        {
            returnData.IntValue = entity_A.GetTotalDamage(entity_B.ID);
        }
        return returnData;
    }
    /// <summary>
    /// 获取 玩家点击的格子的ID
    /// </summary>
    private FunctionReturnData ClickedCellID(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        // If the context carries no ClickedCellID, 1024 is returned in its place.
        if(!context.TryGetIntArg(ContextArgType.ClickedCellID, out int cellID))
        {
            cellID = 1024;
        }
        returnData.IntValue = cellID;

        return returnData;
    }
    /// <summary>
    /// 获取 战斗单位位于的格子的ID
    /// </summary>
    private FunctionReturnData GetBattleEntityGridCell(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        // A null entity, or a GridPos that TryGetCell cannot resolve, both give the same 1024
        // fallback as ClickedCellID.
        if(entity!=null && BattleManager.Instance.mGrid.TryGetCell(entity.GridPos, out BattleGridCell gridCell))
        {
            returnData.IntValue = gridCell.ID;
        }
        else
        {
            returnData.IntValue = 1024;
        }
        return returnData;
    }
    /// <summary>
    /// 获取 战斗单位上次所在位置的格子ID
    /// </summary>
    private FunctionReturnData GetBattleEntityLastGridCell(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity!=null)
        {
            // LastCellID is returned as stored, with no grid lookup; only a null entity gives
            // 1024.
            returnData.IntValue = entity.LastCellID;
        }
        else
        {
            returnData.IntValue = 1024;
        }
        return returnData;
    }
    /// <summary>
    /// 获取 释放目标点的格子的ID
    /// </summary>
    private FunctionReturnData GetCastGridCell(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        // Ignores its arguments and uses the entity whose ID is BattleManager.CurrentEntityID. The
        // cell comes from that entity's CurrentAction.CastPoint and is only resolved while the
        // action is InUse; otherwise 1024 is returned.
        var entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
        if(entity!=null && entity.CurrentAction.InUse && BattleManager.Instance.mGrid.TryGetCell(entity.CurrentAction.CastPoint, out BattleGridCell gridCell))
        {
            returnData.IntValue = gridCell.ID;
        }
        else
        {
            returnData.IntValue = 1024;
        }
        return returnData;
    }
    /// <summary>
    /// 获取战斗单位此回合受到的总伤害
    /// </summary>
    private FunctionReturnData GetBattleEntityRecievedDamage(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        // Same pattern as GetBattleEntityDamage but reads GetRecievedDamage, and a null entity
        // again leaves IntValue unset.
        var returnData = GetReturnData();
        if (entity != null)
        {
            returnData.IntValue = entity.GetRecievedDamage();
        }
        return returnData;
    }
    /// <summary>
    /// 获取上次播放的战斗特效，实际上就是TriggerID
    /// </summary>
    private FunctionReturnData GetLastPlayedEffectID(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        // Reads no arguments and returns BattleManager.LastPlayedEffectID as it stands at the
        // moment of the call.
        returnData.IntValue = BattleManager.Instance.LastPlayedEffectID;
        return returnData;
    }
    /// <summary>
    /// 获取招式释放范围（0自身1异形十2三列3三行4十字5一列6一行7金钟罩）
    /// </summary>
    private FunctionReturnData GetMartialMoveCastArea(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        string skillMoveID = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(skillMoveID))
        {
            var pair = skillMoveID.Split('/');
            // Only a two-part ID is looked up. A non-numeric index leaves TryParse's out value at
            // 0, so "abc/x" queries move 0 of "abc".
            if (pair.Length == 2)
            {
                int.TryParse(pair[1], out int moveIndex);
                if (SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMoveInfo(pair[0],
                    moveIndex, out MartialMoveInfo moveInfo))
                {
                    // If TryGetMoveInfo fails, or the ID is empty or not two-part, IntValue stays
                    // as GetReturnData left it.
                    returnData.IntValue = moveInfo.GetCastArea();
                }
            }
        }
        return returnData;
    }
    /// <summary>
    /// 重置该单位所有轻功的CD
    /// </summary>
    private FunctionReturnData ResetAllMoveCooldown(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        // A null entity makes this a no-op.
        entity?.ResetAllMoveCD();

        return null;
    }
    /// <summary>
    /// 设置当前轻功CD
    /// </summary>
    private FunctionReturnData SetMoveCooldown(CustomFunction function, Context context) {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);

        if (entity != null)
        {
            var skillMoveIDData = function.GetArg(1).GetValue(context);
            var skillMoveID = skillMoveIDData.ObjectValue as string;
            RecycleReturnData(skillMoveIDData);
            // Mode and value are only read once the skill ID is non-empty. For example, "abc/1"
            // with mode Set and value 3 passes ("abc", 1, Set, 3) to SetMoveCD.
            if (skillMoveID.Length > 0)
            {
                var pair = skillMoveID.Split('/');
                string skillStrID = pair[0];
                string index = pair[1];
                int moveIndex = int.Parse(index);

                var modeData = function.GetArg(2).GetValue(context);
                int modeInt = modeData.IntValue;
                RecycleReturnData(modeData);

                var valueData = function.GetArg(3).GetValue(context);
                int value = valueData.IntValue;
                RecycleReturnData(valueData);

                entity.SetMoveCD(skillStrID, moveIndex, (ValueAlterMode) modeInt, value);
            }
        }
        return null;
    }
    /// <summary>
    /// 修改战斗实体的SP
    /// </summary>
    private FunctionReturnData SetEntitySP(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);

        // All three arguments are evaluated and recycled before the entity null check, unlike most
        // handlers here, which check first.
        var modeData = function.GetArg(1).GetValue(context);
        int modeInt = modeData.IntValue;
        RecycleReturnData(modeData);

        var valueData = function.GetArg(2).GetValue(context);
        int value = valueData.IntValue;
        RecycleReturnData(valueData);

        if(entity != null)
        {
            // Each mode clamps the result to 0..SPMax from BattleModel's game data. With SPMax 10,
            // Increase 5 from SP 8 gives 13, clamped to 10, and Decrease 5 from SP 3 gives -2,
            // clamped to 0. Any mode value outside the three cases leaves SP unchanged.
            switch ((ValueAlterMode)modeInt)
            {
                case ValueAlterMode.Increase:
                    entity.SP = Mathf.Clamp(entity.SP + value, 0, SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax);
                    break;

                case ValueAlterMode.Decrease:
                    entity.SP = Mathf.Clamp(entity.SP - value, 0, SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax);
                    break;

                case ValueAlterMode.Set:
                    entity.SP = Mathf.Clamp(value, 0, SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax);
                    break;
            }
        }
        return null;
    }
    /// <summary>
    /// 修改战斗实体的速度值
    /// </summary>
    private FunctionReturnData SetEntitySpeedValue(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);

        var modeData = function.GetArg(1).GetValue(context);
        int modeInt = modeData.IntValue;
        RecycleReturnData(modeData);

        var valueData = function.GetArg(2).GetValue(context);
        float value = valueData.FloatValue;
        RecycleReturnData(valueData);

        if (entity != null)
        {
            // The speed value is clamped to 0..100 in every mode: SpeedValue 90 plus 25 gives 100,
            // and Set -5 gives 0. Unknown modes change nothing.
            switch ((ValueAlterMode)modeInt)
            {
                case ValueAlterMode.Increase:
                    entity.SpeedValue = Mathf.Clamp(entity.SpeedValue + value, 0f, 100);
                    break;

                case ValueAlterMode.Decrease:
                    entity.SpeedValue = Mathf.Clamp(entity.SpeedValue - value, 0f, 100);
                    break;

                case ValueAlterMode.Set:
                    entity.SpeedValue = Mathf.Clamp(value, 0f, 100f);
                    break;
            }
        }
        return null;
    }
    /// <summary>
    /// 设置下一个下一个行动的单位
    /// </summary>
    private FunctionReturnData SetNextActEntity(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);

        // The ID is added only if it is absent, so calling this twice for one entity queues it
        // once. Separate calls append in the order they are made.
        if(entity!=null && !BattleManager.Instance.NextActEntityIDs.Contains(entity.ID))
        {
            BattleManager.Instance.NextActEntityIDs.Add(entity.ID);
        }
        return null;
    }
    /// <summary>
    /// 更新战斗单位可用技能（重新读取技能）
    /// </summary>
    private FunctionReturnData UpdateBattleEntityMoves(CustomFunction function, Context context)
    {
        //arg0: BattleEntity
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);

        if (entity?.Chr != null)
        {
            // The list is cleared first because GetEquipedActiveMoves is handed this same list to
            // fill.
            entity.EquipedActiveMovesList.Clear();
            entity.Chr.GetEquipedActiveMoves(entity.EquipedActiveMovesList);
        }
        return null;
    }
    /// <summary>
    /// 设置敌方战斗编队
    /// </summary>
    private FunctionReturnData SetEnemyBattleFormation(CustomFunction function, Context context)
    {
        // Formations can only be set while BattleState is Exited. This setter and
        // SetPlayerBattleFormation differ only in the last argument, 0 here and 1 there, and both
        // pass context.CurModID.
        if (BattleManager.Instance.BattleState != BattleState.Exited)
            return null;

        int formationID = GetArgIntValue(function, 0, context);
        BattleManager.Instance.SetBattleFormation(context.CurModID, formationID, 0);
        return null;
    }
    /// <summary>
    /// 设置主角战斗编队
    /// </summary>
    private FunctionReturnData SetPlayerBattleFormation(CustomFunction function, Context context)
    {
        if (BattleManager.Instance.BattleState != BattleState.Exited)
            return null;

        int formationID = GetArgIntValue(function, 0, context);
        BattleManager.Instance.SetBattleFormation(context.CurModID, formationID, 1);
        return null;
    }
    /// <summary>
    /// 设置本轮动作结算的总物理伤害
    /// </summary>
    private FunctionReturnData SetBattleActionResultPhysicalDamage(CustomFunction function, Context context)
    {
        // Acts only when the context carries a BattleActionResultData; otherwise the damage
        // argument is never evaluated. The value replaces PhysicalDamage rather than adding to it.
        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        if (resultData != null)
        {
            var dmgData = function.GetArg(0).GetValue(context);
            int totalDmg = dmgData.IntValue;
            RecycleReturnData(dmgData);
            resultData.PhysicalDamage = totalDmg;
        }
        return null;
    }
    /// <summary>
    /// 设置本轮动作结算的总内力伤害
    /// </summary>
    private FunctionReturnData SetBattleActionResultForceDamage(CustomFunction function, Context context)
    {
        // Same as the physical version, but overwrites ForceDamage.
        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        if (resultData != null)
        {
            var dmgData = function.GetArg(0).GetValue(context);
            int totalDmg = dmgData.IntValue;
            RecycleReturnData(dmgData);
            resultData.ForceDamage = totalDmg;
        }
        return null;
    }
    /// <summary>
    /// 设置当前战斗单位进行的武功攻击（需要在BattleEntity_ON_COMMAND_ACTION_WILL_START里设置方能生效）
    /// </summary>
    private FunctionReturnData SetBattleAction(CustomFunction function, Context context)
    {
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        // The guards run in order: the entity has a Chr, its CurrentAction is InUse, the action is
        // Martial, and the view is currently in BattleEntityStateCommandAction. Failing any of
        // them leaves the action unchanged.
        if (entity?.Chr == null || !entity.CurrentAction.InUse)
            return null;
        if (entity.CurrentAction.ActionType != BattleActionType.Martial)
            return null;
        var view = BattleManager.Instance.GetEntityViewByID(entity.ID);
        if (!view.IsCurrentState<BattleEntityStateCommandAction>())
            return null;

        string skillMoveID = GetArgObjectValue<string>(function, 1, context);
        if (!string.IsNullOrEmpty(skillMoveID))
        {
            //arg1: skillID/index
            var pair = skillMoveID.Split('/');
            if (pair.Length == 2)
            {
                string skillStrID = pair[0];
                // "abc/3" selects move 3 of skill "abc". The swap needs both the character's own
                // skill data and MartialSkillModel's skill info for that ID.
                int moveIndex = int.Parse(pair[1]);

                //新武学招式
                var newMartial = entity.Chr.GetMartialSkillDataByID(skillStrID);
                var newMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillStrID);

                if (newMartial != null && newMartialInfo != null)
                {
                    //新武学招式数据
                    var newMove = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetMoves(skillStrID, moveIndex);
                    // The new move's TargetType property is read as an int and compared, after a
                    // cast, with the current action's BattleActionTargetType.
                    int newMoveTargetType = newMove.GetProperty(MartialMoveProperty.TargetType);

                    //比较目标类型是否一致
                    var curAction = entity.CurrentAction;
                    if (curAction.TargetType == (BattleActionTargetType)newMoveTargetType
                        && curAction.Targets.Count > 0) //且是攻击，因为非攻击动作没有目标
                    {
                        // Before the swap, the move being replaced has its full CDTime applied
                        // with ValueAlterMode.Set, so it still goes on cooldown even though it
                        // will not be used.
                        if (curAction.AtkMoveInfo != null)
                        {
                            //设置旧的轻功的CD
                            entity.SetMoveCD(curAction.AtkMartialData.ID, curAction.AtkMoveInfo.ID, ValueAlterMode.Set,
                                curAction.AtkMoveInfo.GetProperty(MartialMoveProperty.CDTime));
                        }

                        //目标类型一致才覆盖武学和招式
                        curAction.AtkMartialData = newMartial;
                        // AtkMartialData, AtkMartialInfo and AtkMoveInfo are replaced together,
                        // while the action's targets are kept.
                        curAction.AtkMartialInfo = newMartialInfo;
                        curAction.AtkMoveInfo = newMove;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// 解锁一个武学绝技
    /// </summary>
    private FunctionReturnData UnlockMartialSpecial(CustomFunction function, Context context)
    {
        int specialMartialID = GetArgIntValue(function, 0, context);
        // The ID is unlocked only if MartialSkillModel knows a MartialSpecial for it; unknown IDs
        // are ignored.
        if (SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(specialMartialID, out MartialSpecial _))
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.UnlockMartialSpecial(specialMartialID);
        }
        return null;
    }
    /// <summary>
    /// 是否已收集武功
    /// </summary>
    private FunctionReturnData IsMartialCollected(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        string martialSkillID = GetArgObjectValue<string>(function, 0, context);

        bool expectBool = GetArgBoolValue(function, 1, context);
        // The result is whether the collected state equals argument 1, so passing false turns the
        // call into a "not collected" test.
        returnData.BoolValue = SingletonMonoBehaviour<MartialSkillModel>.Instance.HasCollectMartial(martialSkillID) == expectBool;
        return returnData;
    }
    /// <summary>
    /// 是否已解锁武学绝技
    /// </summary>
    private FunctionReturnData IsMartialSpecialUnlocked(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        int martialSpecialID = GetArgIntValue(function, 0, context);

        bool expectBool = GetArgBoolValue(function, 1, context);
        // Same expect-bool comparison as IsMartialCollected, checked against the
        // UnlockedMartialSpecialList in CharacterModel's user data.
        returnData.BoolValue = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.UnlockedMartialSpecialList.Contains(martialSpecialID) == expectBool;
        return returnData;
    }
    /// <summary>
    /// 获取一个环境对象可以触发的武学绝技ID
    /// </summary>
    private FunctionReturnData GetMartialSpecialFromEnvObj(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        string envObjName = GetArgObjectValue<string>(function, 0, context);
        // Looks up the environment object's name in XuanyuanEnvSpecialMap and returns -1 when the
        // name is not there.
        if(SingletonMonoBehaviour<MartialSkillModel>.Instance.SpecialGameData.XuanyuanEnvSpecialMap
            .TryGetValue(envObjName, out int specialID))
        {
            returnData.IntValue = specialID;
        }
        else
        {
            returnData.IntValue = -1;
        }

        return returnData;
    }
    /// <summary>
    /// 祛除情绪（气泡）
    /// </summary>
    private FunctionReturnData PurgeDebuff(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity?.Chr == null)
            return null;

        var emotionPriorityData = function.GetArg(1).GetValue(context);
        int emotionPriority = emotionPriorityData.IntValue;
        RecycleReturnData(emotionPriorityData);

        var petNameData = function.GetArg(2).GetValue(context);
        var petName = petNameData.ObjectValue as string;
        RecycleReturnData(petNameData);
        // Passes the priority with flags false and true, plus the optional name from argument 2.
        // PurgeBuff passes the flags reversed, and PurgeDebuffWithoutMsg passes no name.
        entity.Chr.PurgeModifier(emotionPriority, false, true, petName);

        return null;
    }
    /// <summary>
    /// 祛除渡气（气链）
    /// </summary>
    private FunctionReturnData PurgeBuff(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity?.Chr == null)
            return null;

        var emotionPriorityData = function.GetArg(1).GetValue(context);
        int emotionPriority = emotionPriorityData.IntValue;
        RecycleReturnData(emotionPriorityData);

        var petNameData = function.GetArg(2).GetValue(context);
        var petName = petNameData.ObjectValue as string;
        RecycleReturnData(petNameData);
        // The flags are the reverse of PurgeDebuff (true, false), and the name is passed on the
        // same way.
        entity.Chr.PurgeModifier(emotionPriority, true, false, petName);

        return null;
    }
    /// <summary>
    /// 祛除情绪气泡和气链
    /// </summary>
    private FunctionReturnData PurgeModifier(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity?.Chr == null)
            return null;

        var modifierIDData = function.GetArg(1).GetValue(context);
        // Purges one specific modifier, looked up by ID, instead of by priority. An unknown ID
        // ends the call before the name argument is read.
        var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierIDData.IntValue);
        RecycleReturnData(modifierIDData);
        if (modifier == null)
            return null;

        var petNameData = function.GetArg(2).GetValue(context);
        var petName = petNameData.ObjectValue as string;
        RecycleReturnData(petNameData);
        entity.Chr.PurgeModifier(modifier, petName);

        return null;
    }
    /// <summary>
    /// 祛除情绪（气泡），与PurgeDebuff唯一不同是不会展示文字
    /// </summary>
    private FunctionReturnData PurgeDebuffWithoutMsg(CustomFunction function, Context context)
    {
        var entityData = function.GetArg(0).GetValue(context);
        var entity = entityData.ObjectValue as BattleEntity;
        RecycleReturnData(entityData);
        if (entity?.Chr == null)
            return null;

        var emotionPriorityData = function.GetArg(1).GetValue(context);
        int emotionPriority = emotionPriorityData.IntValue;
        RecycleReturnData(emotionPriorityData);
        
        // Uses the same flags as PurgeDebuff, but this variant reads no name argument and passes
        // none to PurgeModifier.
        entity.Chr.PurgeModifier(emotionPriority, false, true);

        return null;
    }
}

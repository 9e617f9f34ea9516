/*
 * Implements the script functions that the script editor's interpreter calls to read modifiers,
 * battle entities, items and battle action results, and to write one item property. Each handler
 * evaluates its arguments with GetArg(n).GetValue(context), reads the fields it needs, and returns
 * spent argument results through RecycleReturnData so the pooled FunctionReturnData objects can be
 * reused. The value handed back is either a fresh object from GetReturnData or the first
 * argument's own result overwritten in place, and that reused object is not recycled. Lookups go
 * through the model singletons and BattleManager, and lists handed to scripts come from the
 * Context. Missing entities, characters, modifiers or items mostly yield -1 for IDs, 0 for
 * numbers, or an untouched fresh result.
 */
using Custom;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 脚本编辑器function函数具体实现
/// </summary>
public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region Modifier 

    /// <summary>
    /// Counts the purgeable modifiers on the entity's character, passing argument 1 as the buff
    /// flag of GetPurgeableModifierCount. Argument 1 is only evaluated once a character exists, so
    /// a missing entity returns 0 without running it.
    /// </summary>
    private FunctionReturnData PurgeableModifierCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var entity = tempResult.ObjectValue as BattleEntity;
        // The entity reference has already been read out, so the argument's pooled result can go
        // back before any lookup is done.
        RecycleReturnData(tempResult);

        // The `as` cast turns a non-entity argument into null, so this one check covers a wrong
        // argument type, a null entity and an entity with no character.
        if (entity?.Chr != null)
        {
            tempResult = function.GetArg(1).GetValue(context);
            bool isBuff = tempResult.BoolValue;
            RecycleReturnData(tempResult);

            result.IntValue = entity.Chr.GetPurgeableModifierCount(isBuff);
        }
        else
        {
            result.IntValue = 0;
        }

        return result;
    }

    /// <summary>
    /// Returns the count from GetPurgeablePoisonModifierCount for the entity's character, or 0 when
    /// there is no entity or character; it takes a single argument.
    /// </summary>
    private FunctionReturnData DispellablePoisonCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var entity = tempResult.ObjectValue as BattleEntity;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.IntValue = entity.Chr.GetPurgeablePoisonModifierCount();
        }
        else
        {
            result.IntValue = 0;
        }

        return result;
    }

    /// <summary>
    /// Returns the count from GetPoisonModifierCount for the entity's character, or 0 when the
    /// argument is not an entity or the entity has no character.
    /// </summary>
    private FunctionReturnData PoisonCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var entity = tempResult.ObjectValue as BattleEntity;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.IntValue = entity.Chr.GetPoisonModifierCount();
        }
        else
        {
            result.IntValue = 0;
        }

        return result;
    }

    /// <summary>
    /// Same flow as PurgeableModifierCount, but the count comes from GetModifierCount with the buff
    /// flag in argument 1, which is only evaluated when a character exists.
    /// </summary>
    private FunctionReturnData ModifierCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var entity = tempResult.ObjectValue as BattleEntity;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            tempResult = function.GetArg(1).GetValue(context);
            bool isBuff = tempResult.BoolValue;
            RecycleReturnData(tempResult);

            result.IntValue = entity.Chr.GetModifierCount(isBuff);
        }
        else
        {
            result.IntValue = 0;
        }

        return result;
    }

    /// <summary>
    /// Argument 0 holds a modifier ID, and its result object becomes the return value. IntValue is
    /// overwritten with the modifier's CasterID, or with -1 when ModifierModel knows no modifier
    /// with that ID.
    /// </summary>
    private FunctionReturnData ModifierCasterChr(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(result.IntValue);
        if (modifier == null)
        {
            result.IntValue = -1;
            return result;
        }

        result.IntValue = modifier.CasterID;

        return result;
    }

    /// <summary>
    /// Same reuse of argument 0's result as ModifierCasterChr, but returns the modifier's OwnerID,
    /// or -1 when the ID matches no modifier.
    /// </summary>
    private FunctionReturnData ModifierTargetChr(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(result.IntValue);
        if (modifier == null)
        {
            result.IntValue = -1;
            return result;
        }

        result.IntValue = modifier.OwnerID;
        return result;
    }

    /// <summary>
    /// Resolves a modifier ID to the battle entity of the character that cast it. The result's
    /// ObjectValue is null when the modifier is unknown, and otherwise holds whatever
    /// GetEntityByChrID returns.
    /// </summary>
    private FunctionReturnData ModifierCasterEntity(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(result.IntValue);

        // Reset clears the modifier ID and any other leftovers in the reused argument result, so
        // only ObjectValue carries meaning on return.
        result.Reset();

        if (modifier == null)
        {
            result.ObjectValue = null;
            return result;
        }

        // The modifier stores a character ID, not an entity, so BattleManager maps that character
        // to its entity in the current battle.
        BattleEntity entity = BattleManager.Instance.GetEntityByChrID(modifier.CasterID);
        result.ObjectValue = entity;
        return result;
    }

    /// <summary>
    /// Same as ModifierCasterEntity, but the modifier's OwnerID is mapped to an entity instead of
    /// its CasterID.
    /// </summary>
    private FunctionReturnData ModifierTargetEntity(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(result.IntValue);

        result.Reset();

        if (modifier == null)
        {
            result.ObjectValue = null;
            return result;
        }

        BattleEntity entity = BattleManager.Instance.GetEntityByChrID(modifier.OwnerID);
        result.ObjectValue = entity;
        return result;
    }

    /// <summary>
    /// Returns the first modifier on the entity's character whose ID string matches argument 1. The
    /// bool from TryGetFirstModifierID is ignored, so its out value is returned whether or not a
    /// match was found. The -1 here only comes from a missing entity or character, in which case
    /// argument 1 is never evaluated.
    /// </summary>
    private FunctionReturnData GetBattleEntityModifier(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;
        if (entity?.Chr == null)
        {
            result.IntValue = -1;
            return result;
        }

        var tempResult = function.GetArg(1).GetValue(context);
        var id = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        entity.Chr.TryGetFirstModifierID(id, out int modifierID);
        result.IntValue = modifierID;
        return result;
    }

    /// <summary>
    /// Fills a context list with the IDs of every modifier on the entity's character that matches
    /// argument 1, and returns it as ObjectValue. Without a character the fresh result is returned
    /// with no list set, and argument 1 is not evaluated.
    /// </summary>
    private FunctionReturnData GetBattleEntityModifierList(CustomFunction function, Context context)
    {
        var tempResult = function.GetArg(0).GetValue(context);
        var entity = tempResult.ObjectValue as BattleEntity;
        RecycleReturnData(tempResult);

        FunctionReturnData result = GetReturnData();

        if (entity?.Chr == null)
        {
            return result;
        }

        tempResult = function.GetArg(1).GetValue(context);
        // This handler reads StringValue, while GetChrModifierList reads ObjectValue as a string
        // for the same kind of argument.
        string modifierIDText = tempResult.StringValue;

        RecycleReturnData(tempResult);

        // The list comes from the Context rather than a local pool, so it is still available after
        // this call returns and can be handed to the script.
        List<int> list = context.GetIntList();
        entity.Chr.GetModifierIDList(modifierIDText, list);

        result.ObjectValue = list;
        return result;
    }

    /// <summary>
    /// Same as GetBattleEntityModifier, but it matches by group ID through
    /// TryGetFirstModifierIDByGroup, and that call's bool result is likewise ignored.
    /// </summary>
    private FunctionReturnData GetBattleEntityGroupModifier(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;
        if (entity?.Chr == null)
        {
            result.IntValue = -1;
            return result;
        }

        var tempResult = function.GetArg(1).GetValue(context);
        var groupID = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        entity.Chr.TryGetFirstModifierIDByGroup(groupID, out int modifierID);
        result.IntValue = modifierID;
        return result;
    }

    /// <summary>
    /// Finds a modifier on the recipient (argument 0) that matches argument 2 and was cast by the
    /// character of argument 1. Returns the first match in the order GetModifierIDList fills the
    /// list, or -1 when either entity lacks a character or nothing matches.
    /// </summary>
    private FunctionReturnData GetBattleEntityModifierByCaster(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var recieptant = tempResult.ObjectValue as BattleEntity;
        RecycleReturnData(tempResult);

        if (recieptant?.Chr == null)
        {
            result.IntValue = -1;
            return result;
        }

        tempResult = function.GetArg(1).GetValue(context);
        var caster = tempResult.ObjectValue as BattleEntity;
        RecycleReturnData(tempResult);

        if (caster?.Chr == null)
        {
            result.IntValue = -1;
            return result;
        }

        tempResult = function.GetArg(2).GetValue(context);
        var id = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        // ListPool.Block lends a temporary list and takes it back when the using block ends,
        // including on the early return inside the loop, so the list must not leave this block.
        using (ListPool<int>.Block(out var list))
        {
            recieptant.Chr.GetModifierIDList(id, list);
            foreach (var modifierID in list)
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                // For example, suppose the recipient's matching IDs are [12, 15] and the caster's
                // character ID is 7. If modifier 12 was cast by character 3 and modifier 15 by
                // character 7, the result is 15.
                if (modifier.CasterID == caster.Chr.ID)
                {
                    result.IntValue = modifier.ID;
                    return result;
                }
            }
        }

        result.IntValue = -1;
        return result;
    }

    /// <summary>
    /// Character-ID version of GetBattleEntityModifier: argument 0 is resolved through
    /// CharacterModel, and its result object is reused for the returned modifier ID or for -1.
    /// </summary>
    private FunctionReturnData GetChrModifier(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(result.IntValue);
        if (chr == null)
        {
            result.IntValue = -1;
            return result;
        }

        var tempResult = function.GetArg(1).GetValue(context);
        var id = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        chr.TryGetFirstModifierID(id, out int modifierID);
        result.IntValue = modifierID;
        return result;
    }

    /// <summary>
    /// Character-ID version of GetBattleEntityModifierList. An unknown character returns the fresh
    /// result with no list and leaves argument 1 unevaluated.
    /// </summary>
    private FunctionReturnData GetChrModifierList(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(tempResult.IntValue);
        RecycleReturnData(tempResult);

        if (chr == null)
        {
            return result;
        }

        tempResult = function.GetArg(1).GetValue(context);
        string idText = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        List<int> list = context.GetIntList();
        chr.GetModifierIDList(idText, list);

        result.ObjectValue = list;
        return result;
    }

    /// <summary>
    /// Character-ID version of GetBattleEntityGroupModifier. The out value of
    /// TryGetFirstModifierIDByGroup is returned without checking whether a match was found.
    /// </summary>
    private FunctionReturnData GetChrGroupModifier(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(result.IntValue);
        if (chr == null)
        {
            result.IntValue = -1;
            return result;
        }

        var tempResult = function.GetArg(1).GetValue(context);
        var groupID = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        chr.TryGetFirstModifierIDByGroup(groupID, out int modifierID);
        result.IntValue = modifierID;
        return result;
    }

    /// <summary>
    /// Returns a modifier's TotalDamage as a float, or 0 when the ID is unknown. The Reset clears
    /// the modifier ID out of IntValue, so the reused object carries only the damage.
    /// </summary>
    private FunctionReturnData GetModifierTotalDamage(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(result.IntValue);

        result.Reset();

        if (modifier == null)
        {
            result.FloatValue = 0;
            return result;
        }

        result.FloatValue = modifier.TotalDamage;
        return result;
    }
    #endregion 

    #region BattleEntity 

    /// <summary>
    /// Returns the character ID of the entity's character, or -1. The result object of argument 0
    /// is reused, so only IntValue is rewritten.
    /// </summary>
    private FunctionReturnData GetBattleEntityChr(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;
        if (entity?.Chr != null)
        {
            result.IntValue = entity.Chr.ID;
        }
        else
        {
            result.IntValue = -1;
        }
        return result;
    }

    /// <summary>
    /// Maps a battle entity to the ID of its map entity through its character ID. After the Reset,
    /// a missing character leaves the result empty.
    /// </summary>
    private FunctionReturnData GetMapEntityByBattleEntity(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        result.Reset();

        if (entity?.Chr != null)
        {
            result.ObjectValue = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(entity.Chr.ID);
        }

        return result;
    }

    /// <summary>
    /// Returns the ConversionFactor of the martial skill named by argument 0. An unknown skill ID
    /// leaves the fresh result untouched.
    /// </summary>
    private FunctionReturnData GetMartialConversionFactor(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        string skillID = GetArgObjectValue<string>(function, 0, context);
        var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);

        if (skillInfo != null)
        {
            result.FloatValue = skillInfo.ConversionFactor;
        }

        return result;
    }

    /// <summary>
    /// Returns the KnowledgeID of the skill's ImpactKnowledge. ObjectValue is left unset when the
    /// skill is unknown or has no ImpactKnowledge.
    /// </summary>
    private FunctionReturnData GetKnowledgeOfMartial(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        string skillID = GetArgObjectValue<string>(function, 0, context);
        var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);

        if (skillInfo?.ImpactKnowledge != null)
        {
            result.ObjectValue = skillInfo.ImpactKnowledge.KnowledgeID;
        }

        return result;
    }

    /// <summary>
    /// Reads the attack martial data from the entity's CurrentAction, so the value reflects the
    /// action in progress. The null-conditional chain yields null when the entity or its action is
    /// missing.
    /// </summary>
    private FunctionReturnData GetBattleEntityAtkMartial(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;
        result.ObjectValue = entity?.CurrentAction?.AtkMartialData;
        return result;
    }

    /// <summary>
    /// Unlike GetBattleEntityAtkMartial, this asks the character for its attack martial skill
    /// through GetAtkMartialSkill instead of reading the current action.
    /// </summary>
    private FunctionReturnData GetBattleEntityAttackMartial(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        if (entity?.Chr != null)
        {
            result.ObjectValue = entity.Chr.GetAtkMartialSkill();
        }

        return result;
    }

    /// <summary>
    /// Returns the character's second attack martial skill from GetSecondAtkMartialSkill, reusing
    /// argument 0's result.
    /// </summary>
    private FunctionReturnData GetBattleEntitySecondAttackMartial(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        if (entity?.Chr != null)
        {
            result.ObjectValue = entity.Chr.GetSecondAtkMartialSkill();
        }

        return result;
    }

    /// <summary>
    /// Builds one "key/value" string for each entry of EquipedActiveMovesList, so an entry with key
    /// K and value 3 becomes "K/3". A null entity returns the fresh result with no list set.
    /// </summary>
    private FunctionReturnData GetBattleEntityMoveList(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity == null)
        {
            return result;
        }

        List<string> strings = context.GetStringList();
        foreach (var item in entity.EquipedActiveMovesList)
        {
            strings.Add(Singleton<LocalizationManager>.Instance.Format("{0}/{1}", item.Key, item.Value.ToString()));
        }

        result.ObjectValue = strings;
        return result;
    }

    private FunctionReturnData GetBattleEntityAtkMoveInfo(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        // The string is taken with ToString before the pooled builder is handed back, because the
        // builder may be reused after recycling. The result is "martialID/moveID" when martial
        // info exists, and an empty string otherwise.
        StringBuilder stringBuilder = Util.GetStringBuilder();
        if (entity?.CurrentAction?.AtkMartialInfo != null)
        {
            stringBuilder.Append(entity.CurrentAction.AtkMartialInfo.ID).Append("/").Append(entity.CurrentAction.AtkMoveInfo.ID);
        }

        result.ObjectValue = stringBuilder.ToString();
        Util.RecycleStringBuiler(stringBuilder);

        return result;
    }

    /// <summary>
    /// 返回BattleEntity的属性，例如GetBattleEntityProperty(@selected, PropertyType.Power)
    /// </summary>
    private FunctionReturnData GetBattleEntityProperty(CustomFunction function, Context context)
    {
        // Reads the character's current value of a property; GetBattleEntityBaseProperty and
        // GetBattleEntityPropertyMax read the raw and maximum values instead.
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        var tempResult = function.GetArg(1).GetValue(context);
        // Argument 1 is evaluated even when the entity is missing. Its int is cast straight to
        // CharacterPropertyType, so scripts pass the enum's numeric value.
        int propertyType = tempResult.IntValue;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.IntValue = entity.Chr.GetCurrentValue((CharacterPropertyType)propertyType);
        }
        else
        {
            result.IntValue = 0;
        }
        return result;
    }

    /// <summary>
    /// Converts a defence stat into a damage reduction through CalcDefDamageReduction, using
    /// ForceDef when argument 1 is true and Def otherwise. A missing character returns the fresh
    /// result before argument 1 is evaluated.
    /// </summary>
    private FunctionReturnData GetBattleEntityDefDamageReduction(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var chr = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (chr?.Chr == null)
        {
            return result;
        }

        bool isForce = GetArgBoolValue(function, 1, context);
        if (isForce)
        {
            result.FloatValue = SingletonMonoBehaviour<MartialSkillModel>.Instance
                .CalcDefDamageReduction(chr.Chr.GetCurrentValue(CharacterPropertyType.ForceDef));
        }
        else
        {
            result.FloatValue = SingletonMonoBehaviour<MartialSkillModel>.Instance
                .CalcDefDamageReduction(chr.Chr.GetCurrentValue(CharacterPropertyType.Def));
        }
        return result;
    }

    /// <summary>
    /// Returns the RawValue of the character's stat object for the given property type, or 0
    /// without a character.
    /// </summary>
    private FunctionReturnData GetBattleEntityBaseProperty(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        var tempResult = function.GetArg(1).GetValue(context);
        int propertyType = tempResult.IntValue;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.IntValue = entity.Chr.GetStat((CharacterPropertyType)propertyType).RawValue;
        }
        else
        {
            result.IntValue = 0;
        }
        return result;
    }

    /// <summary>
    /// Returns the battle entity's own ID rather than its character's ID, or -1 when argument 0 is
    /// not an entity.
    /// </summary>
    private FunctionReturnData GetBattleEntityID(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            result.IntValue = entity.ID;
        }
        else
        {
            result.IntValue = -1;
        }
        return result;
    }

    /// <summary>
    /// Returns the character's maximum value for the property type in argument 1, or 0 without a
    /// character.
    /// </summary>
    private FunctionReturnData GetBattleEntityPropertyMax(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        var tempResult = function.GetArg(1).GetValue(context);
        int propertyType = tempResult.IntValue;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.IntValue = entity.Chr.GetMaxValue((CharacterPropertyType)propertyType);
        }
        else
        {
            result.IntValue = 0;
        }
        return result;
    }

    /// <summary>
    /// Returns the extra attacks the attacker still has against the defender. The count is looked
    /// up in the attacker's CurrentAction.AdditionalAttackCountMap under the defender's entity ID.
    /// </summary>
    private FunctionReturnData GetBattleEntityRemainingChaseCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var attacker = GetArgObjectValue<BattleEntity>(function, 0, context);
        var defender = GetArgObjectValue<BattleEntity>(function, 1, context);
        if (attacker != null && defender != null)
        {
            // TryGetValue sets chaseCount to 0 when the defender has no entry, so a missing entry
            // reads as zero remaining.
            attacker.CurrentAction.AdditionalAttackCountMap.TryGetValue(defender.ID, out int chaseCount);
            result.IntValue = chaseCount;
        }

        return result;
    }

    /// <summary>
    /// Returns ComboCount from the entity's current action, and leaves the fresh result untouched
    /// for a null entity.
    /// </summary>
    private FunctionReturnData GetBattleEntityRemainingComboCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            result.IntValue = entity.CurrentAction.ComboCount;
        }

        return result;
    }

    /// <summary>
    /// Returns the entity's SP as a float, and leaves the fresh result untouched when the argument
    /// is not an entity.
    /// </summary>
    private FunctionReturnData GetBattleEntitySP(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            result.FloatValue = entity.SP;
        }
        return result;
    }

    /// <summary>
    /// Reads an int temporary value from the entity using the context's CurModID and the key in
    /// argument 1. The key is only evaluated when the entity exists.
    /// </summary>
    private FunctionReturnData GetBattleEntityTempValue(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            var key = GetArgObjectValue<string>(function, 1, context);
            result.IntValue = entity.GetTempValue(context.CurModID, key);
        }
        return result;
    }

    /// <summary>
    /// Float version of GetBattleEntityTempValue, looked up with the same CurModID and key.
    /// </summary>
    private FunctionReturnData GetBattleEntityTempValueFloat(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            var key = GetArgObjectValue<string>(function, 1, context);
            result.FloatValue = entity.GetTempValueFloat(context.CurModID, key);
        }
        return result;
    }

    /// <summary>
    /// Returns the entity's SpeedValue as a float, or leaves the fresh result untouched for a null
    /// entity.
    /// </summary>
    private FunctionReturnData GetEntitySpeedValue(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            result.FloatValue = entity.SpeedValue;
        }
        return result;
    }

    /// <summary>
    /// Returns the martial skill the character has for the type number in argument 1, calling
    /// GetMartialSkillByType with true. Without a character the result is string.Empty rather than
    /// null.
    /// </summary>
    private FunctionReturnData GetBattleEntitySpecificTypeMartial(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        var tempResult = function.GetArg(1).GetValue(context);
        int martialType = tempResult.IntValue;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.ObjectValue = entity.Chr.GetMartialSkillByType(martialType, true);
        }
        else
        {
            result.ObjectValue = string.Empty;
        }

        return result;
    }

    /// <summary>
    /// Second-skill version of GetBattleEntitySpecificTypeMartial, also falling back to
    /// string.Empty without a character.
    /// </summary>
    private FunctionReturnData GetBattleEntitySpecificTypeSecondMartial(CustomFunction function, Context context)
    {
        var result = function.GetArg(0).GetValue(context);
        var entity = result.ObjectValue as BattleEntity;

        var tempResult = function.GetArg(1).GetValue(context);
        int martialType = tempResult.IntValue;
        RecycleReturnData(tempResult);

        if (entity?.Chr != null)
        {
            result.ObjectValue = entity.Chr.GetSecondMartialSkillByType(martialType);
        }
        else
        {
            result.ObjectValue = string.Empty;
        }

        return result;
    }

    /// <summary>
    /// Returns the value of GetUsingParrySkill(true) for the entity's character, and leaves the
    /// fresh result untouched otherwise.
    /// </summary>
    private FunctionReturnData GetUsingParryMartial(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity?.Chr != null)
        {
            result.ObjectValue = entity.Chr.GetUsingParrySkill(true);
        }

        return result;
    }

    /// <summary>
    /// Returns the character's skill data for the skill ID in argument 1, which is only evaluated
    /// once a character exists.
    /// </summary>
    private FunctionReturnData GetBattleEntitySpecificMartial(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity?.Chr != null)
        {
            var skillID = GetArgObjectValue<string>(function, 1, context);
            result.ObjectValue = entity.Chr.GetMartialSkillDataByID(skillID);
        }

        return result;
    }

    #endregion 

    #region Item 

    /// <summary>
    /// Reads a property from static item info found by the info ID string in argument 0.
    /// GetItemProperty instead reads an item instance found by its int ID.
    /// </summary>
    private FunctionReturnData GetItemInfoProperty(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        // The bool from TryGetItemInfo is ignored; the null check on itemInfo decides whether
        // argument 1 is read.
        SingletonMonoBehaviour<ItemModel>.Instance
          .TryGetItemInfo(tempResult.ObjectValue as string, out var itemInfo);
        RecycleReturnData(tempResult);

        if (itemInfo != null)
        {
            tempResult = function.GetArg(1).GetValue(context);
            int propertyType = tempResult.IntValue;
            RecycleReturnData(tempResult);

            result.IntValue = itemInfo.GetProperty((ItemProperty)propertyType);
        }

        return result;
    }

    /// <summary>
    /// Collects the item IDs equipped by the character whose ID is argument 0, keeping only IDs
    /// that ItemModel still resolves. The list is attached before the lookups, so an unknown
    /// character yields an empty list rather than none.
    /// </summary>
    private FunctionReturnData GetEquipedDataList(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        List<int> list = context.GetIntList();
        result.ObjectValue = list;

        int id = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
        if (chr?.EquipMap != null)
        {
            foreach (var kvp in chr.EquipMap)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(kvp.Value);
                if (itemData != null)
                {
                    list.Add(kvp.Value);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Copies the IDs of valid items of the given type number from the Backpack inventory into a
    /// context list.
    /// </summary>
    private FunctionReturnData GetItemDataListInBackpackByType(CustomFunction function, Context context)
    {
        var tempResult = function.GetArg(0).GetValue(context);
        int type = tempResult.IntValue;
        RecycleReturnData(tempResult);

        FunctionReturnData result = GetReturnData();
        List<int> list = context.GetIntList();

        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(type, list);
        result.ObjectValue = list;

        return result;
    }

    /// <summary>
    /// Despite "Inventory" in its name, this reads the Vault inventory, through the same
    /// CopyValidItemsByTypeTo call used for the backpack.
    /// </summary>
    private FunctionReturnData GetItemDataListInInventoryByType(CustomFunction function, Context context)
    {
        var tempResult = function.GetArg(0).GetValue(context);
        int type = tempResult.IntValue;
        RecycleReturnData(tempResult);

        FunctionReturnData result = GetReturnData();
        List<int> list = context.GetIntList();

        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(type, list);
        result.ObjectValue = list;

        return result;
    }

    /// <summary>
    /// Returns the item IDs in the backpack of the map entity whose instance ID is argument 0. An
    /// unknown entity or a null backpack yields an empty list.
    /// </summary>
    private FunctionReturnData GetItemDataListInEntity(CustomFunction function, Context context)
    {
        var tempResult = function.GetArg(0).GetValue(context);
        string instanceID = tempResult.ObjectValue as string;
        RecycleReturnData(tempResult);

        FunctionReturnData result = GetReturnData();
        List<int> list = context.GetIntList();

        var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(instanceID);
        if (data != null)
        {
            var backpack = data.GetBackpackList(true);
            if (backpack != null)
            {
                // Iterating backwards lets RemoveAt drop unresolvable IDs from the list returned
                // by GetBackpackList without skipping an element. It also means the output comes
                // out reversed: a backpack of [4, 9, 6] with 9 unresolvable is left as [4, 6], and
                // the handler returns [6, 4].
                for (int i = backpack.Count - 1; i >= 0; i--)
                {
                    if (SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpack[i]) == null)
                    {
                        backpack.RemoveAt(i);
                        continue;
                    }

                    list.Add(backpack[i]);
                }
            }
        }

        result.ObjectValue = list;

        return result;
    }

    /// <summary>
    /// Reads a property of an item instance, passing true to GetProperty. GetItemBaseValue reads
    /// Value with false, so the two can differ for the same item.
    /// </summary>
    private FunctionReturnData GetItemProperty(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(tempResult.IntValue);
        RecycleReturnData(tempResult);

        if (itemData != null)
        {
            tempResult = function.GetArg(1).GetValue(context);
            int propertyType = tempResult.IntValue;
            RecycleReturnData(tempResult);

            result.IntValue = itemData.GetProperty((ItemProperty)propertyType, true);
        }

        return result;
    }

    /// <summary>
    /// Returns the item's Value property as GetProperty reports it with the false flag, or leaves
    /// the result untouched for an unknown item.
    /// </summary>
    private FunctionReturnData GetItemBaseValue(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(tempResult.IntValue);
        RecycleReturnData(tempResult);

        if (itemData != null)
        {
            result.IntValue = itemData.GetProperty(ItemProperty.Value, false);
        }

        return result;
    }

    /// <summary>
    /// Returns the SubType from the item info whose ID string is argument 0, or leaves the result
    /// untouched when no info is found.
    /// </summary>
    private FunctionReturnData GetItemInfoSubtype(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        string infoID = GetArgObjectValue<string>(function, 0, context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out ItemInfo data))
        {
            result.IntValue = data.SubType;
        }

        return result;
    }

    /// <summary>
    /// Goes from the item instance's int ID to its InfoID, and then to that info's Grade.
    /// </summary>
    private FunctionReturnData GetItemGrade(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(tempResult.IntValue);
        RecycleReturnData(tempResult);

        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo data))
        {
            result.IntValue = data.Grade;
        }
        return result;
    }

    /// <summary>
    /// Writes the int in argument 2 to the item property numbered by argument 1. Arguments 1 and 2
    /// are only evaluated when the item exists. The handler returns null instead of a pooled
    /// result, so the call yields no value.
    /// </summary>
    private FunctionReturnData SetItemProperty(CustomFunction function, Context context)
    {
        var tempResult = function.GetArg(0).GetValue(context);
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(tempResult.IntValue);
        RecycleReturnData(tempResult);

        if (itemData != null)
        {
            tempResult = function.GetArg(1).GetValue(context);
            int type = tempResult.IntValue;
            RecycleReturnData(tempResult);

            tempResult = function.GetArg(2).GetValue(context);
            int value = tempResult.IntValue;
            RecycleReturnData(tempResult);

            itemData.SetProperty((ItemProperty)type, value);
        }

        return null;
    }

    /// <summary>
    /// Returns 1 when the character has an item equipped under slot key 1, and 0 otherwise,
    /// including for an unknown character; the equipped item itself is not used.
    /// </summary>
    private FunctionReturnData GetCharacterClothCount(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var tempResult = function.GetArg(0).GetValue(context);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(tempResult.IntValue);
        RecycleReturnData(tempResult);

        ItemData itemData;
        if (chr != null && chr.TryGetEquipItem(1, out itemData))
        {
            result.IntValue = 1;
        }
        else
        {
            result.IntValue = 0;
        }

        return result;
    }

    /// <summary>
    /// Returns GetEnrollPrestige for the character whose ID is argument 0, or leaves the result
    /// untouched for an unknown ID.
    /// </summary>
    private FunctionReturnData GetCharacterEnrollPrestige(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        int chrID = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            result.IntValue = chr.GetEnrollPrestige();
        }

        return result;
    }

    /// <summary>
    /// Takes the BattleActionResultData that the caller stored in the Context rather than reading
    /// an argument. The float damage is rounded up, so 12.1 gives 13, and 0 is returned when no
    /// result data is present.
    /// </summary>
    private FunctionReturnData GetBattleActionResultPhysicalDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        result.IntValue = resultData != null ? Mathf.CeilToInt(resultData.PhysicalDamage) : 0;

        return result;
    }

    /// <summary>
    /// Force-damage version of the action result read, rounded up the same way.
    /// </summary>
    private FunctionReturnData GetBattleActionResultForceDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        result.IntValue = resultData != null ? Mathf.CeilToInt(resultData.ForceDamage) : 0;

        return result;
    }

    /// <summary>
    /// Returns MoveDamage from the current action result, rounded up, or 0 without result data.
    /// </summary>
    private FunctionReturnData GetBattleActionResultDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        result.IntValue = resultData != null ? Mathf.CeilToInt(resultData.MoveDamage) : 0;

        return result;
    }

    /// <summary>
    /// Sums PhysicalDamage over every entry in the attacker's ResultMap and rounds up once at the
    /// end. Two hits of 2.3 each give 4.6, which becomes 5, not the 6 that rounding each hit would
    /// give.
    /// </summary>
    private FunctionReturnData GetMoveTotalPhysicalDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        float damage = 0;
        var attacker = GetArgObjectValue<BattleEntity>(function, 0, context);

        if (attacker != null)
        {
            foreach (var kvp in attacker.ResultMap)
            {
                damage += kvp.Value.PhysicalDamage;
            }
        }

        result.IntValue = Mathf.CeilToInt(damage);

        return result;
    }

    /// <summary>
    /// Same single-rounding sum as GetMoveTotalPhysicalDamage, but over ForceDamage.
    /// </summary>
    private FunctionReturnData GetMoveTotalForceDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        float damage = 0;
        var attacker = GetArgObjectValue<BattleEntity>(function, 0, context);

        if (attacker != null)
        {
            foreach (var kvp in attacker.ResultMap)
            {
                damage += kvp.Value.ForceDamage;
            }
        }

        result.IntValue = Mathf.CeilToInt(damage);

        return result;
    }

    /// <summary>
    /// Builds a crit rate as a whole percent from the action's ExtraCritRate, the attacker's
    /// CritHitChance and the current move's CriticalBonus. For example, ExtraCritRate 0.25 gives
    /// 25, plus a CritHitChance of 20 and a bonus of 5, for 50.
    /// </summary>
    private FunctionReturnData GetBattleActionResultActualCritRate(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        if (resultData != null)
        {
            // The cast truncates toward zero, so an ExtraCritRate of 0.159 adds 15, not 16.
            result.IntValue = (int)(resultData.ExtraCritRate * 100);
            var attacker = BattleManager.Instance.GetEntityByID(resultData.AttackerId);
            if (attacker?.Chr != null)
            {
                result.IntValue += attacker.Chr.GetCurrentValue(CharacterPropertyType.CritHitChance);
                if (attacker.CurrentAction?.AtkMoveInfo != null)
                {
                    result.IntValue += attacker.CurrentAction.AtkMoveInfo.GetProperty(MartialMoveProperty.CriticalBonus);
                }
            }

            // The sum can go negative: -0.5 gives -50, and adding 20 gives -30, which is clamped
            // to 0. The clamp is also applied when the attacker cannot be found.
            result.IntValue = Mathf.Max(0, result.IntValue);
        }

        return result;
    }

    /// <summary>
    /// Returns the attacker's crit damage multiplier for this result as a percent, rounded up, so
    /// 1.5 gives 150. It is 0 when the result data or the attacker is missing.
    /// </summary>
    private FunctionReturnData GetBattleActionResultActualCritDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        if (resultData != null)
        {
            var attacker = BattleManager.Instance.GetEntityByID(resultData.AttackerId);
            if (attacker != null)
            {
                result.IntValue = Mathf.CeilToInt(attacker.GetCritHitDamage(resultData) * 100);
            }
        }

        return result;
    }

    /// <summary>
    /// Builds a dodge rate as a whole percent from ExtraDodge times 100, truncated, plus a tenth of
    /// the defender's DodgeChance, then clamps at 0.
    /// </summary>
    private FunctionReturnData GetBattleActionResultActualDodgeRate(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        if (resultData != null)
        {
            result.IntValue = (int)(resultData.ExtraDodge * 100);
            var defender = BattleManager.Instance.GetEntityByID(resultData.DefenderId);
            if (defender?.Chr != null)
            {
                // Integer division drops the remainder: a DodgeChance of 157 adds 15, so an
                // ExtraDodge of 0.25 gives a total of 40.
                result.IntValue += defender.Chr.GetCurrentValue(CharacterPropertyType.DodgeChance) / 10;
            }

            result.IntValue = Mathf.Max(0, result.IntValue);
        }

        return result;
    }

    /// <summary>
    /// HuajinDamage is returned as it is, with no rounding, unlike the other damage reads, and is 0
    /// without result data.
    /// </summary>
    private FunctionReturnData GetBattleActionResultHuajinDamage(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var resultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        result.IntValue = resultData != null ? resultData.HuajinDamage : 0;

        return result;
    }
    #endregion 
}

/*
 * Script-callable handlers for battle and trigger functions, each taking a CustomFunction and the
 * current Context. Handlers that act on the game read their arguments by index with
 * GetArg(i).GetValue(context), copy out the needed value, and pass the FunctionReturnData to
 * RecycleReturnData before using that value; they return null. Query handlers get a result object
 * from GetReturnData, fill IntValue, ObjectValue or CompoundValue, and return it. Many queries
 * read a slot of the Context keyed by ContextArgType and fall back to -1 or an empty string when
 * the slot is absent. FunctionParamConfig holds per-parameter metadata whose lookup maps are
 * created on first write.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    private List<string> TypeList = new List<string>();

    /// <summary>
    /// Argument 0 is the target entity and argument 1 a modifier id. When the entity or its Chr is
    /// null the handler returns before argument 1 is evaluated.
    /// </summary>
    private FunctionReturnData PurgeBuffWithoutMsg(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);

        BattleEntity entity = argReturn.ObjectValue as BattleEntity;
        // The entity reference has already been copied out, so the argument's return data can be
        // recycled before the null check.
        RecycleReturnData(argReturn);
        if (entity?.Chr == null)
        {
            return null;
        }

        argReturn = function.GetArg(1).GetValue(context);
        int id = argReturn.IntValue;
        RecycleReturnData(argReturn);

        entity.Chr.PurgeModifier(id, true, false, null);
        return null;
    }

    /// <summary>
    /// Unlike PurgeBuffWithoutMsg, the id in argument 1 is resolved to a Modifier through
    /// ModifierModel first, and the Modifier object is passed to PurgeModifier. An id with no
    /// modifier makes the handler do nothing.
    /// </summary>
    private FunctionReturnData PurgeModifierWithoutMsg(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);

        var entity = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);
        if (entity?.Chr == null)
        {
            return null;
        }

        argReturn = function.GetArg(1).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(argReturn.IntValue);
        RecycleReturnData(argReturn);

        if (modifier == null)
        {
            return null;
        }

        entity.Chr.PurgeModifier(modifier, null);
        return null;
    }

    /// <summary>
    /// Argument 1 is the number of poisons to dispel and argument 2 the poison type. The type
    /// becomes null when the argument value is not a string, and it is forwarded to
    /// PurgePoisonModifier as it is.
    /// </summary>
    private FunctionReturnData DispelPoison(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);

        var entity = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);
        if (entity?.Chr == null)
        {
            return null;
        }

        argReturn = function.GetArg(1).GetValue(context);
        int dispelPoisonNum = argReturn.IntValue;
        RecycleReturnData(argReturn);

        argReturn = function.GetArg(2).GetValue(context);
        string dispelPoisonType = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        entity.Chr.PurgePoisonModifier(dispelPoisonNum, dispelPoisonType);
        return null;
    }

    /// <summary>
    /// Keyed by a function name string. Each value has the same signature as the handlers in this
    /// file, so any of them can be stored here.
    /// </summary>
    private Dictionary<string, Func<CustomFunction, Context, FunctionReturnData>> mFuncHandlerMap = new Dictionary<string, Func<CustomFunction, Context, FunctionReturnData>>();
    /// <summary>
    /// The message in argument 1 is evaluated only when argument 0 yields an entity. A null or
    /// empty message sends nothing. Listeners receive the entity's ID, not the entity.
    /// </summary>
    private FunctionReturnData ShowBattleFloatingMsg(CustomFunction function, Context context)
    {
        var entity = this.GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            string floatingMsg = this.GetArgObjectValue<string>(function, 1, context);
            if (!string.IsNullOrEmpty(floatingMsg))
            {
                EventDispatcher.Broadcast<int, string>("Battle.ShowNormalFloatingText", entity.ID, floatingMsg);
            }
        }
        return null;
    }

    /// <summary>
    /// Appends the message to the battle description through BattleManager. ShowBattleMsgAfter and
    /// ShowBattleMsgImmediate differ only in where the text goes. Null or empty text is skipped in
    /// all three.
    /// </summary>
    private FunctionReturnData ShowBattleMsg(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        string msg = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        if (!string.IsNullOrEmpty(msg))
        {
            BattleManager.Instance.AppendBattleDesc(msg);
        }

        return null;
    }

    /// <summary>
    /// Same as ShowBattleMsg, but the text goes to AppendBattleDescAfterHit.
    /// </summary>
    private FunctionReturnData ShowBattleMsgAfter(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        string msg = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        if (!string.IsNullOrEmpty(msg))
        {
            BattleManager.Instance.AppendBattleDescAfterHit(msg);
        }

        return null;
    }

    /// <summary>
    /// Same as ShowBattleMsg, but the text is broadcast as a "Battle.AddRecord" event instead of
    /// being handed to BattleManager.
    /// </summary>
    private FunctionReturnData ShowBattleMsgImmediate(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        string msg = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        if (!string.IsNullOrEmpty(msg))
        {
            EventDispatcher.Broadcast<string>("Battle.AddRecord", msg);
        }

        return null;
    }

    /// <summary>
    /// Arguments are an entity, a move id of the form "martialId/moveIndex", and a float cost.
    /// Nothing here checks for a null entity or a malformed id: the entity must be non-null and the
    /// id must contain '/' followed by an integer, otherwise the split, the index or int.Parse
    /// throws.
    /// </summary>
    private FunctionReturnData SetMartialMoveExtraMPCost(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        var entity = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);

        argReturn = function.GetArg(1).GetValue(context);
        string moveName = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        argReturn = function.GetArg(2).GetValue(context);
        float cost = argReturn.FloatValue;
        RecycleReturnData(argReturn);

        // Example: "abc/2" gives martialId "abc" and moveIndex 2. Any parts after a second '/' are
        // ignored.
        string[] args = moveName.Split('/');
        string martialId = args[0];
        int moveIndex = int.Parse(args[1]);

        Dictionary<int, int> costMap;
        // The inner map for a martial id is created the first time one of its moves gets a cost.
        // Later calls for the same move overwrite that entry.
        if (!entity.MartialMoveExtraMPMap.TryGetValue(martialId, out costMap))
        {
            costMap = new Dictionary<int, int>();
            entity.MartialMoveExtraMPMap[martialId] = costMap;
        }

        // The cost is rounded up, so 3.2 is stored as 4 and -1.5 as -1.
        costMap[moveIndex] = Mathf.CeilToInt(cost);
        return null;
    }

    private FunctionReturnData ForceAutoBattle(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        // The bool is read from the argument before it is recycled.
        BattleManager.Instance.ForceAutoBattle(argReturn.BoolValue);
        RecycleReturnData(argReturn);

        return null;
    }

    /// <summary>
    /// Argument 1 is a count of forced rests. A null entity is ignored.
    /// </summary>
    private FunctionReturnData ForceRest(CustomFunction function, Context context)
    {
        var entity = this.GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            int count = this.GetArgIntValue(function, 1, context);
            // Negative counts are clamped, so -3 is stored as 0.
            if (count < 0)
            {
                count = 0;
            }

            entity.ForcedRestCount = count;
        }
        return null;
    }

    /// <summary>
    /// When there is no entity, IntValue is left as GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData GetForcedRestCount(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        var entity = this.GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            ret.IntValue = entity.ForcedRestCount;
        }
        return ret;
    }

    private FunctionReturnData SetIgnoreTimeLimit(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        // The argument is inverted: passing true calls SetIgnoreTimeLimit(false).
        BattleManager.Instance.SetIgnoreTimeLimit(!argReturn.BoolValue);
        RecycleReturnData(argReturn);

        return null;
    }

    private FunctionReturnData KillBattleEntity(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        var entity = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);
        if (entity != null)
        {
            // Null entities are skipped. The arguments to Die are passed unchanged.
            entity.Die(-1, true);
        }

        return null;
    }

    /// <summary>
    /// Argument 0 is the recipient and argument 1 the infector. Argument 2, the number of targets,
    /// is evaluated only when both are non-null. One poison is picked at random from the infector's
    /// poison modifiers and copied onto alive entities of the team opposite the recipient, leaving
    /// out the infector. infector.Chr is used without a null check.
    /// </summary>
    private FunctionReturnData InfectPoison(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        var recipient = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);

        argReturn = function.GetArg(1).GetValue(context);
        var infector = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);

        if (recipient != null && infector != null)
        {
            argReturn = function.GetArg(2).GetValue(context);
            int transferNum = argReturn.IntValue;
            RecycleReturnData(argReturn);

            // The lists come from ListPool in using blocks, so they go back to the pool when each
            // block ends.
            using (ListPool<Modifier>.Block(out var poisonList))
            {
                infector.Chr.GetPoisonModifierList(poisonList);
                // An infector with no poison modifiers ends the handler without any change.
                if (poisonList.Count > 0)
                {
                    Modifier poisonToTransfer = poisonList.GetRandomValue();

                    using (ListPool<BattleEntity>.Block(out var enemyList))
                    {
                        // 1 - Team assumes two teams numbered 0 and 1: a recipient on team 0
                        // gathers the alive entities of team 1, and the reverse.
                        BattleManager.Instance.GetAliveEntityList(1 - recipient.Team, enemyList);

                        // Scans from the end and breaks after the first match, so at most one
                        // entry with the infector's ID is removed.
                        for (int i = enemyList.Count - 1; i >= 0; i--)
                        {
                            if (enemyList[i].ID == infector.ID)
                            {
                                enemyList.RemoveAt(i);
                                break;
                            }
                        }

                        // -1 means every gathered entity. For example, with 3 entities left,
                        // transferNum becomes 3. Other negative values make the loop below run
                        // zero times.
                        if (transferNum == -1)
                        {
                            transferNum = enemyList.Count;
                        }

                        if (enemyList.Count > 0)
                        {
                            // The list is reordered before the first transferNum entries are
                            // taken. For example, with 4 entities and transferNum 2, two of them
                            // receive the poison.
                            enemyList.RandomSort();

                            for (int i = 0; i < enemyList.Count && i < transferNum; i++)
                            {
                                BattleEntity targetEnemy = enemyList[i];
                                // The new modifier is attributed to the recipient's character ID
                                // and copies the poison's InfoID, Duration and Stack, with the
                                // infector's current turn.
                                Modifier enemyPoison = targetEnemy.Chr.AddModifier(recipient.Chr.ID, poisonToTransfer.InfoID, infector.CurrentTurn, poisonToTransfer.Duration, poisonToTransfer.Stack);

                                if (poisonToTransfer.CustomValues != null)
                                {
                                    // The Dictionary copy constructor gives each target its own
                                    // CustomValues, so later edits to one poison do not reach the
                                    // source or the other targets.
                                    enemyPoison.CustomValues = new Dictionary<string, int>(poisonToTransfer.CustomValues);
                                }

                            }
                        }
                    }
                }
            }


        }

        return null;
    }

    /// <summary>
    /// The arguments are read out of order: argument 1 (the entity) comes first, and argument 0
    /// (the active flag) and argument 2 (the move id) are evaluated only when the entity is
    /// non-null.
    /// </summary>
    private FunctionReturnData SetMoveActive(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(1).GetValue(context);
        var entity = argReturn.ObjectValue as BattleEntity;
        RecycleReturnData(argReturn);

        if (entity != null)
        {
            argReturn = function.GetArg(0).GetValue(context);
            bool active = argReturn.BoolValue;
            RecycleReturnData(argReturn);

            argReturn = function.GetArg(2).GetValue(context);
            string moveId = argReturn.ObjectValue as string;
            RecycleReturnData(argReturn);

            if (!string.IsNullOrEmpty(moveId))
            {
                string[] idParts = moveId.Split('/');
                // Only ids with exactly two parts are applied. For example, "abc/1/2" is ignored.
                if (idParts.Length == 2)
                {
                    string martialId = idParts[0];
                    int moveIndex;
                    // A non-numeric index is not rejected: TryParse leaves 0 on failure, so
                    // "abc/x" targets move 0.
                    int.TryParse(idParts[1], out moveIndex);
                    entity.SetMoveActive(martialId, moveIndex, active);
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Argument 0 is a team number and argument 1 a formation id. Both are forwarded to
    /// BattleManager without validation.
    /// </summary>
    private FunctionReturnData SetZhenFa(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        int team = argReturn.IntValue;
        RecycleReturnData(argReturn);

        argReturn = function.GetArg(1).GetValue(context);
        string formationId = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        BattleManager.Instance.SetTeamZhenFa(team, formationId);
        return null;
    }

    /// <summary>
    /// Same as SetZhenFa, but applies the formation to the character whose id is in argument 0.
    /// </summary>
    private FunctionReturnData SetZhenFaForChr(CustomFunction function, Context context)
    {
        FunctionReturnData argReturn = function.GetArg(0).GetValue(context);
        int chrId = argReturn.IntValue;
        RecycleReturnData(argReturn);

        argReturn = function.GetArg(1).GetValue(context);
        string formationId = argReturn.ObjectValue as string;
        RecycleReturnData(argReturn);

        BattleManager.Instance.SetChrZhenFa(chrId, formationId);
        return null;
    }

    private FunctionReturnData SkipRestAction(CustomFunction function, Context context)
    {
        // Takes no arguments. It only sets the context's Returned flag, and whatever runs the
        // context reacts to that flag.
        context.Returned = true;
        return null;
    }

    private FunctionReturnData SkipLoop(CustomFunction function, Context context)
    {
        // Takes no arguments. It only sets the context's Breaked flag.
        context.Breaked = true;
        return null;
    }

    private FunctionReturnData EnableAllianceParticipateCompetition(CustomFunction function, Context context)
    {
        // The switch is argument 0 and the alliance id argument 1, while the model call takes them
        // in the reverse order.
        bool onOff = GetArgBoolValue(function, 0, context);
        string allianceId = this.GetArgObjectValue<string>(function, 1, context);
        SingletonMonoBehaviour<WulinCompetitionModel>.Instance.EnableAllianceParticipateCompetition(allianceId, onOff);
        return null;
    }

    private FunctionReturnData ManipulatedItem(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // Falls back to -1 when the context has no manipulated item. TriggerPlayer,
        // CurDynamicTrigger, TriggerItem, MovedCharacter, GetFilterTerrainEffect and Modifier use
        // the same pattern.
        if (!context.TryGetIntArg(ContextArgType.ManipulatedItem, out int itemID))
        {
            itemID = -1;
        }

        ret.IntValue = itemID;

        return ret;
    }

    private FunctionReturnData ManipulatedItemAmount(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // The result of TryGetIntArg is ignored, so a missing slot yields whatever TryGetIntArg
        // leaves in its out parameter rather than -1. ClickedDialogButtonID, LoopInt, GivedMoney,
        // CostMP, RecoveredMP and RecoveredHP behave the same way.
        context.TryGetIntArg(ContextArgType.ManipulatedItemAmount, out var amount);
        ret.IntValue = amount;

        return ret;
    }

    private FunctionReturnData TriggerPlayer(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int playerID))
        {
            playerID = -1;
        }

        ret.IntValue = playerID;

        return ret;
    }

    private FunctionReturnData CurTrigger(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // Dereferences the trigger without a null check, so the context must hold a CurTrigger.
        // The result is the trigger's ID, not the trigger.
        ret.ObjectValue = context.GetObjectArg<Trigger>(ContextArgType.CurTrigger).ID;

        return ret;
    }

    private FunctionReturnData CurDynamicTrigger(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.CurDynamicTrigger, out var curDynamicTriggerID))
        {
            curDynamicTriggerID = -1;
        }

        ret.IntValue = curDynamicTriggerID;
        return ret;
    }

    private FunctionReturnData LastDynamicTrigger(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // Read from TriggerModel's user data, not from the context.
        ret.IntValue = TriggerModel.Instance.mUserData.LastDynamicTriggerID;
        return ret;
    }

    private FunctionReturnData ClickedDialogButtonID(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        context.TryGetIntArg(ContextArgType.ClickedButtonID, out var buttonID);
        ret.IntValue = buttonID;
        return ret;
    }

    private FunctionReturnData InputContent(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = context.GetObjectArg<string>(ContextArgType.InputContent);
        // A missing input becomes an empty string, so callers never get null here.
        if (ret.ObjectValue == null)
        {
            ret.ObjectValue = string.Empty;
        }

        return ret;
    }

    private FunctionReturnData LoopInt(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        context.TryGetIntArg(ContextArgType.LoopInt, out var loopIndex);
        ret.IntValue = loopIndex;

        return ret;
    }

    private FunctionReturnData GivedMoney(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        context.TryGetIntArg(ContextArgType.ManipulatedMoney, out var givedMoney);
        ret.IntValue = givedMoney;

        return ret;
    }

    private FunctionReturnData TriggerMapEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // With no trigger entity the null-conditional yields a null ObjectValue. The typed
        // variants below return an empty string instead.
        ret.ObjectValue = context.GetObjectArg<MapEntityData>(ContextArgType.TriggerMapEntity)?.ID;

        return ret;
    }

    private FunctionReturnData TriggerCharacterEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        var entityData = context.GetObjectArg<MapEntityData>(ContextArgType.TriggerMapEntity);
        // Returns the entity ID only when the triggering map entity is a character, otherwise an
        // empty string. TriggerItemEntity and TriggerEnvObjEntity apply the same check for items
        // and environment objects.
        if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
        {
            ret.ObjectValue = entityData.ID;
        }
        else
        {
            ret.ObjectValue = string.Empty;
        }

        return ret;
    }

    private FunctionReturnData LastCreatedMapEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = TriggerModel.Instance.mUserData.LastCreatedEntityID;

        return ret;
    }

    private FunctionReturnData LastCreatedCharacterEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = TriggerModel.Instance.mUserData.LastCreatedEntityID;

        return ret;
    }


    private FunctionReturnData TriggerItemEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        var entityData = context.GetObjectArg<MapEntityData>(ContextArgType.TriggerMapEntity);
        if (entityData != null && entityData.GetEntityType() == MapEntityType.Item)
        {
            ret.ObjectValue = entityData.ID;
        }
        else
        {
            ret.ObjectValue = string.Empty;
        }

        return ret;
    }

    private FunctionReturnData TriggerEnvObjEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        var entityData = context.GetObjectArg<MapEntityData>(ContextArgType.TriggerMapEntity);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.EnvironmentObj)
        {
            ret.ObjectValue = entityData.ID;
        }
        else
        {
            ret.ObjectValue = string.Empty;
        }

        return ret;
    }

    private FunctionReturnData TriggerCharacter(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // Reads the same TriggerMapEntity slot as TriggerCharacterEntity, but returns the
        // character's TargetID, or -1 when the slot is absent or not a character.
        CharacterEntity characterEntity = context.GetObjectArg<CharacterEntity>(ContextArgType.TriggerMapEntity);

        if (characterEntity != null && characterEntity.GetEntityType() == MapEntityType.Character)
        {
            ret.IntValue = characterEntity.TargetID;
        }
        else
        {
            ret.IntValue = -1;
        }

        return ret;
    }

    private FunctionReturnData TriggerItem(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.TriggerItem, out int item))
        {
            item = -1;
        }

        ret.IntValue = item;
        return ret;
    }

    private FunctionReturnData TriggerItemInfo(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // Returned as stored. No empty-string fallback is applied.
        ret.ObjectValue = context.GetObjectArg<string>(ContextArgType.TriggerItemInfo);

        return ret;
    }

    private FunctionReturnData MovedCharacter(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.MovedCharacter, out int character))
        {
            character = -1;
        }

        ret.IntValue = character;
        return ret;
    }

    private FunctionReturnData TriggerBattleEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // The entity object itself is returned, not its ID. Other battle-entity queries return
        // objects too, so they can feed the entity arguments of the handlers above.
        ret.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
        return ret;
    }

    private FunctionReturnData TriggerTerrainEffect(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (context.TryGetIntArg(ContextArgType.TriggerTerrainEffect, out int terrainEffectID))
        {
            ret.IntValue = terrainEffectID;
        }
        else
        {
            ret.IntValue = -1;
        }

        return ret;
    }

    private FunctionReturnData GetTerrainEffectByCellId(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        int cellID = this.GetArgIntValue(function, 0, context);
        // -1 marks a cell without a terrain effect.
        if (BattleManager.Instance.TryGetTerrainEffectIdByCellId(cellID, out var terrainEffectID))
        {
            ret.IntValue = terrainEffectID;
        }
        else
        {
            ret.IntValue = -1;
        }
        return ret;
    }

    private FunctionReturnData GetFilterTerrainEffect(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.FilterTerrainEffect, out int terrainEffect))
        {
            terrainEffect = -1;
        }

        ret.IntValue = terrainEffect;
        return ret;
    }

    private FunctionReturnData GetLastCreatedTerrainEffec(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.IntValue = BattleManager.Instance.LastCreatedTerrainEffectId;
        return ret;
    }

    private FunctionReturnData GetTerrainEffectsByTypeAndOwner(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // The list is obtained from the context. When argument 0 has no entity, it is returned
        // without BattleManager filling it.
        var idList = context.GetIntList();
        BattleEntity entity = this.GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            // The compound key in argument 1 is evaluated only when there is an owner.
            // BattleManager fills idList with the owner's matching effect ids.
            CompoundKey typeAndId = GetArgCompoundValue(function, 1, context);
            BattleManager.Instance.GetTerrainEffectsByTypeAndOwner(entity.ID, typeAndId, idList);
        }

        ret.ObjectValue = idList;
        return ret;
    }

    private FunctionReturnData GetTerrainEffectTemplateIdByInstance(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        int id = this.GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.TryGetTerrainEffectInstance(id, out var instance))
        {
            ret.CompoundValue = instance.TemplateID;
        }
        else
        {
            // An unknown instance id yields CompoundKey(0UL, -1) instead of leaving CompoundValue
            // unset.
            ret.CompoundValue = new CompoundKey(0UL, -1);
        }

        return ret;
    }

    private FunctionReturnData MurdererBattleEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.MurdererBattleEntity);
        return ret;
    }

    private FunctionReturnData DamageBattleEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.DamageBattleEntity);
        return ret;
    }

    private FunctionReturnData GetBattleEntityByChrID(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        int chrID = this.GetArgIntValue(function, 0, context);
        ret.ObjectValue = BattleManager.Instance.GetEntityByChrID(chrID);

        return ret;
    }

    private FunctionReturnData GetBattleEntityByID(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        int id = this.GetArgIntValue(function, 0, context);
        ret.ObjectValue = BattleManager.Instance.GetEntityByID(id);

        return ret;
    }

    private FunctionReturnData GetBattleEntityInGridCell(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        int cellId = this.GetArgIntValue(function, 0, context);
        // When the cell id is unknown, ObjectValue is left as GetReturnData supplied it.
        if (BattleManager.Instance.mGrid.TryGetCell(cellId, out var cell))
        {
            ret.ObjectValue = BattleManager.Instance.GetEntityByID(cell.EntityId);
        }

        return ret;
    }

    private FunctionReturnData CasterBattleEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);

        return ret;
    }

    private FunctionReturnData CurrentBattleEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // Resolved through BattleManager's CurrentEntityID, not from the context.
        ret.ObjectValue = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);

        return ret;
    }

    private FunctionReturnData TargetBattleEntity(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.TargetBattleEntity);

        return ret;
    }

    private FunctionReturnData RecieveDamage(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        // The damaged entity comes from the TriggerBattleEntity slot of the context, not from a
        // function argument. IntValue is set only when that entity has current damage data.
        BattleEntity entity = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
        if (entity != null)
        {
            if (entity.TryGetCurrentDamageData(out var data))
            {
                ret.IntValue = data.Damage;
            }
        }

        return ret;
    }

    private FunctionReturnData RecieveDamageType(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        BattleEntity entity = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
        if (entity != null)
        {
            if (entity.TryGetCurrentDamageData(out var data))
            {
                // The damage type enum is returned as its integer value.
                ret.IntValue = (int)data.DamageType;
            }
        }

        return ret;
    }

    private FunctionReturnData LastTrauma(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            ret.IntValue = entity.LastTrauma;
        }

        return ret;
    }

    private FunctionReturnData LastInternalInjury(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            ret.IntValue = entity.LastInternalInjury;
        }

        return ret;
    }

    private FunctionReturnData CostMP(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        context.TryGetIntArg(ContextArgType.CostMP, out var costMP);
        ret.IntValue = costMP;

        return ret;
    }

    private FunctionReturnData RecoveredMP(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        context.TryGetIntArg(ContextArgType.RecoveredMP, out var recoveredMP);
        ret.IntValue = recoveredMP;

        return ret;
    }

    private FunctionReturnData RecoveredHP(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        context.TryGetIntArg(ContextArgType.RecoveredHP, out var recoveredHP);
        ret.IntValue = recoveredHP;

        return ret;
    }

    private FunctionReturnData TriggerMartial(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        ret.ObjectValue = context.GetObjectArg<MartialSkillData>(ContextArgType.TriggerMartial);
        return ret;
    }

    private FunctionReturnData Modifier(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.Modifier, out int id))
        {
            id = -1;
        }

        ret.IntValue = id;
        return ret;
    }

    private FunctionReturnData GetTauntLevel(CustomFunction function, Context context)
    {
        var ret = GetReturnData();
        var entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            ret.IntValue = entity.Taunted;
        }

        return ret;
    }

    private FunctionReturnData ExecuteFunction(CustomFunction function, Context context)
    {
        // Does nothing unless the context's CurModID is 0. Otherwise the name in argument 0 is
        // executed with the same context.
        if (context.CurModID != 0)
        {
            return null;
        }

        string funcName = GetArgObjectValue<string>(function, 0, context);
        TriggerFunction.Execute(funcName, context);

        return null;
    }

    private FunctionReturnData SetTime(CustomFunction function, Context context)
    {
        int deltaTime = this.GetArgIntValue(function, 0, context);
        // Adds the argument as a delta through AddTime rather than setting an absolute time.
        TimeModel.Instance.AddTime(deltaTime);

        return null;
    }

    private Stack<FunctionReturnData> ReturnDataStack = new Stack<FunctionReturnData>();
}

/// <summary>
/// Metadata for one function parameter. The value maps stay null until the first Set call, and the
/// Try methods treat a null map as an empty one.
/// </summary>
public class FunctionParamConfig
{
    public string ArgType;
    public string Name;
    public ParamConfigAttributes Attributes;

    public Dictionary<int, string> EnumTexts;
    public Dictionary<string, int> IntValueMap;
    public Dictionary<string, string> StringValueMap;

    public bool TryGetIntValue(string key, out int value)
    {
        // Assigned first because the out parameter must be set on every path, including when
        // IntValue Map is null. A false result then leaves value at 0.
        value = 0;

        return IntValueMap != null && IntValueMap.TryGetValue(key, out value);
    }

    public bool TryGetStringValue(string key, out string value)
    {
        value = null;

        // Same pattern as TryGetIntValue: value stays null when the map is absent or lacks the
        // key.
        return StringValueMap != null && StringValueMap.TryGetValue(key, out value);
    }

    public void SetIntValue(string key, int value)
    {
        if (IntValueMap == null)
        {
            IntValueMap = new Dictionary<string, int>();
        }

        // The indexer overwrites an existing key instead of throwing, as Add would.
        IntValueMap[key] = value;
    }

    public void SetStringValue(string key, string value)
    {
        if (StringValueMap == null)
        {
            StringValueMap = new Dictionary<string, string>();
        }

        StringValueMap[key] = value;
    }
}

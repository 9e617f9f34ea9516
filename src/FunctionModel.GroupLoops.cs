/*
 * Implements script-function handlers, most of which loop over a list or a set of game entities.
 * Each loop puts one element at a time into a filter slot of the shared Context and runs the
 * action arguments through LoopAction; a false result from LoopAction stops the loop early. Before
 * the loop, each handler saves whatever the slot held; afterwards it puts that value back, or
 * clears the slot if it was empty, so loops can be nested. The Select handlers first test every
 * candidate against condition arguments in an Enum slot, then loop over the ones that passed. The
 * rest of the file handles branching, inventory changes, caching values in the context, and
 * clearing records or popups.
 */
using System;
using System.Collections.Generic;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    /// <summary>
    /// Param 0 must evaluate to a List&lt;string&gt; of knowledge IDs and param 1 holds the
    /// actions. A null list, a list of another type, or an empty list skips everything and returns
    /// null without touching the context.
    /// </summary>
    private FunctionReturnData ForKnowledgeIDListDoAction(CustomFunction function, Context context)
    {
        var knowledgeIDListReturnData = function.GetArg(0).GetValue(context);
        var knowledgeIDList = knowledgeIDListReturnData.ObjectValue as List<string>;
        // The return data is recycled as soon as the list reference is taken, so the code below
        // reads only the list and not the wrapper.
        RecycleReturnData(knowledgeIDListReturnData);
        if (knowledgeIDList != null && knowledgeIDList.Count > 0)
        {
            // The IDs are copied into a pooled list so that actions that change the source list
            // cannot disturb the foreach, since List<T> enumeration throws if its list is
            // modified.
            var knowledgeIDListCopy = ListPool<string>.Get();
            foreach (string knowledgeID in knowledgeIDList)
            {
                knowledgeIDListCopy.Add(knowledgeID);
            }

            var argList = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, argList);

            // The previous slot value is kept for nesting. For example, if an outer loop has set
            // "a" and this loop visits "x" then "y", the slot holds "a" again afterwards rather
            // than a leftover "y".
            string oldValue = context.GetObjectArg<string>(ContextArgType.FilterKnowledgeID);
            foreach (string knowledgeID in knowledgeIDListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterKnowledgeID, knowledgeID);
                if (LoopAction(argList, context) == false)
                {
                    break;
                }
            }

            // With no earlier value, the slot is removed, so later code cannot see the last
            // visited ID.
            if (oldValue != null)
            {
                context.SetObjectArg(ContextArgType.FilterKnowledgeID, oldValue);
            }
            else
            {
                context.RemoveObjectArg(ContextArgType.FilterKnowledgeID);
            }
            // Both pooled lists go back to their pools only on this path; the empty-list path
            // never takes any from the pool.
            ListPool<string>.Recycle(knowledgeIDListCopy);
            ListPool<FunctionArg>.Recycle(argList);
        }

        return null;
    }

    /// <summary>
    /// Works the same way as the knowledge-ID loop, using alliance strings from param 0 and the
    /// FilterAlliance slot.
    /// </summary>
    private FunctionReturnData ForAllianceListDoAction(CustomFunction function, Context context)
    {
        var allianceListReturnData = function.GetArg(0).GetValue(context);
        var allianceList = allianceListReturnData.ObjectValue as List<string>;
        RecycleReturnData(allianceListReturnData);
        if (allianceList != null && allianceList.Count > 0)
        {
            var allianceListCopy = ListPool<string>.Get();
            foreach (string alliance in allianceList)
            {
                allianceListCopy.Add(alliance);
            }

            var argList = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, argList);

            string oldValue = context.GetObjectArg<string>(ContextArgType.FilterAlliance);
            foreach (string alliance in allianceListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterAlliance, alliance);
                if (LoopAction(argList, context) == false)
                {
                    break;
                }
            }

            if (oldValue != null)
            {
                context.SetObjectArg(ContextArgType.FilterAlliance, oldValue);
            }
            else
            {
                context.RemoveObjectArg(ContextArgType.FilterAlliance);
            }
            ListPool<string>.Recycle(allianceListCopy);
            ListPool<FunctionArg>.Recycle(argList);
        }

        return null;
    }

    /// <summary>
    /// Works the same way as the other string loops, using the FilterModifierInfo slot. The copy is
    /// made with AddRange instead of an element-by-element loop.
    /// </summary>
    private FunctionReturnData ForModifierInfoGroupDoAction(CustomFunction function, Context context)
    {
        var modifierInfoListReturnData = function.GetArg(0).GetValue(context);
        var modifierInfoList = modifierInfoListReturnData.ObjectValue as List<string>;
        RecycleReturnData(modifierInfoListReturnData);
        if (modifierInfoList != null && modifierInfoList.Count > 0)
        {
            var idListCopy = ListPool<string>.Get();
            var argsCopy = ListPool<FunctionArg>.Get();
            idListCopy.AddRange(modifierInfoList);
            function.GetArgListByParamIndex(1, argsCopy);
            string lastIndex = context.GetObjectArg<string>(ContextArgType.FilterModifierInfo);
            foreach (var i in idListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterModifierInfo, i);
                if (LoopAction(argsCopy, context) == false)
                {
                    break;
                }
            }

            // Unlike the other string loops, the saved value is tested with IsNullOrEmpty, so an
            // empty-string previous value is removed instead of put back.
            if (!string.IsNullOrEmpty(lastIndex))
            {
                context.SetObjectArg(ContextArgType.FilterModifierInfo, lastIndex);
            }
            else
            {
                context.RemoveObjectArg(ContextArgType.FilterModifierInfo);
            }
            ListPool<string>.Recycle(idListCopy);
            ListPool<FunctionArg>.Recycle(argsCopy);
        }

        return null;
    }

    /// <summary>
    /// Param 0 must be a List&lt;int&gt; of modifier IDs. The slot is an int slot, so the previous
    /// value is read with TryGetIntArg.
    /// </summary>
    private FunctionReturnData ForModifierGroupDoAction(CustomFunction function, Context context)
    {
        var modifierListReturnData = function.GetArg(0).GetValue(context);
        var modifierList = modifierListReturnData.ObjectValue as List<int>;
        RecycleReturnData(modifierListReturnData);
        if (modifierList != null && modifierList.Count > 0)
        {
            var idListCopy = ListPool<int>.Get();
            var argsCopy = ListPool<FunctionArg>.Get();
            idListCopy.AddRange(modifierList);
            function.GetArgListByParamIndex(1, argsCopy);
            // The bool from TryGetIntArg, not the value itself, decides whether the slot is
            // restored. This keeps a stored 0 apart from an absent slot: a previous 0 is written
            // back as 0.
            bool exit = context.TryGetIntArg(ContextArgType.FilterModifier, out int lastIndex);
            foreach (var i in idListCopy)
            {
                context.SetIntArg(ContextArgType.FilterModifier, i);
                if (LoopAction(argsCopy, context) == false)
                {
                    break;
                }
            }

            if (exit)
            {
                context.SetIntArg(ContextArgType.FilterModifier, lastIndex);
            }
            else
            {
                context.RemoveIntArg(ContextArgType.FilterModifier);
            }
            ListPool<int>.Recycle(idListCopy);
            ListPool<FunctionArg>.Recycle(argsCopy);
        }

        return null;
    }

    /// <summary>
    /// Param 0 must be a List&lt;object&gt; of recipe materials. Each element is stored in
    /// FilterMaterial as an object, and the earlier value is read back typed as RecipeMaterial.
    /// </summary>
    private FunctionReturnData ForRecipeMaterialListDoAction(CustomFunction function, Context context)
    {
        var recipeMaterialListReturnData = function.GetArg(0).GetValue(context);
        var recipeMaterialList = recipeMaterialListReturnData.ObjectValue as List<object>;
        RecycleReturnData(recipeMaterialListReturnData);
        if (recipeMaterialList != null && recipeMaterialList.Count > 0)
        {
            var recipeMartialListCopy = ListPool<object>.Get();
            foreach (object recipeMartial in recipeMaterialList)
            {
                recipeMartialListCopy.Add(recipeMartial);
            }

            var argList = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, argList);

            var oldValue = context.GetObjectArg<RecipeMaterial>(ContextArgType.FilterMaterial);
            foreach (object recipeMaterial in recipeMartialListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterMaterial, recipeMaterial);
                if (LoopAction(argList, context) == false)
                {
                    break;
                }
            }
            if (oldValue != null)
            {
                context.SetObjectArg(ContextArgType.FilterMaterial, oldValue);
            }
            else
            {
                context.RemoveObjectArg(ContextArgType.FilterMaterial);
            }
            ListPool<object>.Recycle(recipeMartialListCopy);
            ListPool<FunctionArg>.Recycle(argList);
        }

        return null;
    }

    /// <summary>
    /// Int-keyed item loop that follows the same pattern as the modifier loop, using the FilterItem
    /// slot and TryGetIntArg to tell a saved 0 from no value.
    /// </summary>
    private FunctionReturnData ForItemGroupDoAction(CustomFunction function, Context context)
    {
        var itemListReturnData = function.GetArg(0).GetValue(context);
        var itemList = itemListReturnData.ObjectValue as List<int>;
        RecycleReturnData(itemListReturnData);
        if (itemList != null && itemList.Count > 0)
        {
            var idListCopy = ListPool<int>.Get();
            var argsCopy = ListPool<FunctionArg>.Get();
            idListCopy.AddRange(itemList);
            function.GetArgListByParamIndex(1, argsCopy);
            bool exit = context.TryGetIntArg(ContextArgType.FilterItem, out int lastIndex);

            foreach (var i in idListCopy)
            {
                context.SetIntArg(ContextArgType.FilterItem, i);
                if (LoopAction(argsCopy, context) == false)
                {
                    break;
                }
            }

            if (exit)
            {
                context.SetIntArg(ContextArgType.FilterItem, lastIndex);
            }
            else
            {
                context.RemoveIntArg(ContextArgType.FilterItem);
            }
            ListPool<int>.Recycle(idListCopy);
            ListPool<FunctionArg>.Recycle(argsCopy);
        }

        return null;
    }

    /// <summary>
    /// Item-info loop over strings with the FilterItemInfo slot. A null saved value means the slot
    /// is removed afterwards.
    /// </summary>
    private FunctionReturnData ForItemInfoGroupDoAction(CustomFunction function, Context context)
    {
        var itemListReturnData = function.GetArg(0).GetValue(context);
        var itemList = itemListReturnData.ObjectValue as List<string>;
        RecycleReturnData(itemListReturnData);
        if (itemList != null && itemList.Count > 0)
        {
            var idListCopy = ListPool<string>.Get();
            var argsCopy = ListPool<FunctionArg>.Get();
            idListCopy.AddRange(itemList);
            function.GetArgListByParamIndex(1, argsCopy);
            string lastIndex = context.GetObjectArg<string>(ContextArgType.FilterItemInfo);

            foreach (var i in idListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterItemInfo, i);
                if (LoopAction(argsCopy, context) == false)
                {
                    break;
                }
            }

            if (lastIndex != null)
            {
                context.SetObjectArg(ContextArgType.FilterItemInfo, lastIndex);
            }
            else
            {
                context.RemoveObjectArg(ContextArgType.FilterItemInfo);
            }
            ListPool<string>.Recycle(idListCopy);
            ListPool<FunctionArg>.Recycle(argsCopy);
        }

        return null;
    }

    /// <summary>
    /// Param 0 must be a List&lt;object&gt; of battle entities, copied with AddRange. The previous
    /// FilterBattleEntity value is read as BattleEntity and restored only when it is non-null.
    /// </summary>
    private FunctionReturnData ForBattleEntityGroupDoAction(CustomFunction function, Context context)
    {
        var battleEntityListReturnData = function.GetArg(0).GetValue(context);
        var battleEntityList = battleEntityListReturnData.ObjectValue as List<object>;
        RecycleReturnData(battleEntityListReturnData);
        if (battleEntityList != null && battleEntityList.Count > 0)
        {
            var battleEntityListCopy = ListPool<object>.Get();
            battleEntityListCopy.AddRange(battleEntityList);

            var argList = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, argList);

            var oldEntity = context.GetObjectArg<BattleEntity>(ContextArgType.FilterBattleEntity);
            foreach (var battleEntity in battleEntityListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterBattleEntity, battleEntity);
                if (LoopAction(argList, context) == false)
                {
                    break;
                }
            }
            if (oldEntity != null)
            {
                context.SetObjectArg(ContextArgType.FilterBattleEntity, oldEntity);
            }
            else
            {
                context.RemoveObjectArg(ContextArgType.FilterBattleEntity);
            }
            ListPool<object>.Recycle(battleEntityListCopy);
            ListPool<FunctionArg>.Recycle(argList);
        }

        return null;
    }

    /// <summary>
    /// Two phases. First, every entity in the battle manager's map is put in the EnumBattleEntity
    /// slot and tested against all condition args from param 0. Then the param 1 actions run once
    /// per entity that passed, in the FilterBattleEntity slot.
    /// </summary>
    private FunctionReturnData SelectConditionalBattleEntityDoAction(CustomFunction function, Context context)
    {
        var condArgList = ListPool<FunctionArg>.Get();
        var battleEntityIDList = ListPool<BattleEntity>.Get();
        function.GetArgListByParamIndex(0, condArgList);

        Dictionary<int, BattleEntity> mEntityMap = BattleManager.Instance.GetEntityMap();

        // Filtering finishes before any action runs, so actions cannot change which entities were
        // chosen; they only see the pooled result list.
        foreach (var kvp in mEntityMap)
        {
            context.SetObjectArg(ContextArgType.EnumBattleEntity, kvp.Value);
            // The conditions are joined with AND, and evaluation stops at the first false. With no
            // conditions, every entity passes.
            bool isPassed = true;
            foreach (var arg in condArgList)
            {
                FunctionReturnData condResult = arg.GetValue(context);
                if (condResult.BoolValue == false)
                {
                    isPassed = false;
                    break;
                }
            }
            if (isPassed)
            {
                battleEntityIDList.Add(kvp.Value);
            }
            // The Enum slot is removed after each candidate, so nothing is left in it once
            // filtering ends.
            context.RemoveObjectArg(ContextArgType.EnumBattleEntity);
        }

        // The pooled arg list is reused for the actions. Clearing it first means it cannot still
        // hold condition args when it is filled from param 1.
        condArgList.Clear();

        function.GetArgListByParamIndex(1, condArgList);
        BattleEntity oldValue = context.GetObjectArg<BattleEntity>(ContextArgType.FilterBattleEntity);

        foreach (var battleEntity in battleEntityIDList)
        {
            context.SetObjectArg(ContextArgType.FilterBattleEntity, battleEntity);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (oldValue != null)
        {
            context.SetObjectArg(ContextArgType.FilterBattleEntity, oldValue);
        }
        else
        {
            context.RemoveObjectArg(ContextArgType.FilterBattleEntity);
        }

        ListPool<BattleEntity>.Recycle(battleEntityIDList);
        ListPool<FunctionArg>.Recycle(condArgList);

        return null;
    }

    /// <summary>
    /// Sums a formula over a list of battle entities and returns the total as a float. Param 0 is
    /// the List&lt;object&gt; of entities and param 1 is the formula name. For example, if the
    /// formula gives 2, 3 and 5 for three entities, the result is 10. An empty list, a wrong type
    /// or an unknown formula gives 0.
    /// </summary>
    private FunctionReturnData ForBattleEntityGroupCaculate(CustomFunction function, Context context)
    {
        float result = 0;
        var battleEntityListReturnData = function.GetArg(0).GetValue(context);
        var battleEntityList = battleEntityListReturnData.ObjectValue as List<object>;
        RecycleReturnData(battleEntityListReturnData);

        if (battleEntityList != null && battleEntityList.Count > 0)
        {
            var formulaStrReturnData = function.GetArg(1).GetValue(context);
            var formulaStr = formulaStrReturnData.ObjectValue as string;
            // The formula is found by its string through FormularModel. A null result skips the
            // loop, and the result stays 0.
            var formula = FormularModel.Instance.GetFormula(formulaStr);
            RecycleReturnData(formulaStrReturnData);

            if (formula != null)
            {
                var oldEntity = context.GetObjectArg<BattleEntity>(ContextArgType.FilterBattleEntity);
                // This loop runs over the evaluated list itself rather than a pooled copy, and it
                // has no early exit: every entity is added to the sum.
                foreach (var battleEntity in battleEntityList)
                {
                    context.SetObjectArg(ContextArgType.FilterBattleEntity, battleEntity);
                    result += formula.Calculate(context);
                }
                // The slot is removed first and then set again only if there was an earlier
                // entity. The result matches the if/else restore used in the other loops.
                context.RemoveObjectArg(ContextArgType.FilterBattleEntity);
                if (oldEntity != null)
                {
                    context.SetObjectArg(ContextArgType.FilterBattleEntity, oldEntity);
                }
            }
        }

        var ret = GetReturnData();
        ret.FloatValue = result;
        return ret;
    }

    /// <summary>
    /// Map-entity loop over string IDs with the FilterMapEntity slot. The restore step removes the
    /// slot and then sets it back when there was an earlier value.
    /// </summary>
    private FunctionReturnData ForMapEntityGroupDoAction(CustomFunction function, Context context)
    {
        var mapEntityListReturnData = function.GetArg(0).GetValue(context);
        var mapEntityList = mapEntityListReturnData.ObjectValue as List<string>;
        RecycleReturnData(mapEntityListReturnData);

        if (mapEntityList != null && mapEntityList.Count > 0)
        {
            var mapEntityListCopy = ListPool<string>.Get();
            foreach (var mapEntity in mapEntityList)
            {
                mapEntityListCopy.Add(mapEntity);
            }

            var argList = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, argList);

            string oldValue = context.GetObjectArg<string>(ContextArgType.FilterMapEntity);
            foreach (string mapEntity in mapEntityListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterMapEntity, mapEntity);
                if (LoopAction(argList, context) == false)
                {
                    break;
                }
            }
            context.RemoveObjectArg(ContextArgType.FilterMapEntity);
            if (oldValue != null)
            {
                context.SetObjectArg(ContextArgType.FilterMapEntity, oldValue);
            }

            ListPool<string>.Recycle(mapEntityListCopy);
            ListPool<FunctionArg>.Recycle(argList);
        }

        return null;
    }

    /// <summary>
    /// Character-entity loop over string IDs from param 0, using the FilterCharacterEntity slot and
    /// the same remove-then-restore order as the map-entity loop.
    /// </summary>
    private FunctionReturnData ForCharacterEntityListDoAction(CustomFunction function, Context context)
    {
        var entityListReturnData = function.GetArg(0).GetValue(context);
        var entityList = entityListReturnData.ObjectValue as List<string>;
        RecycleReturnData(entityListReturnData);
        if (entityList != null && entityList.Count > 0)
        {
            var entityListCopy = ListPool<string>.Get();
            foreach (string entity in entityList)
            {
                entityListCopy.Add(entity);
            }

            var argList = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, argList);

            string oldValue = context.GetObjectArg<string>(ContextArgType.FilterCharacterEntity);
            foreach (string entity in entityListCopy)
            {
                context.SetObjectArg(ContextArgType.FilterCharacterEntity, entity);
                if (LoopAction(argList, context) == false)
                {
                    break;
                }
            }
            context.RemoveObjectArg(ContextArgType.FilterCharacterEntity);
            if (oldValue != null)
            {
                context.SetObjectArg(ContextArgType.FilterCharacterEntity, oldValue);
            }

            ListPool<string>.Recycle(entityListCopy);
            ListPool<FunctionArg>.Recycle(argList);
        }

        return null;
    }

    /// <summary>
    /// Filters the character IDs that are keys of the user's ChrMap by running the param 0
    /// conditions with each ID in the EnumCharacter int slot. It then runs the param 1 actions for
    /// each ID that passed, in the FilterCharacter slot.
    /// </summary>
    private FunctionReturnData SelectConditionalCharacterDoAction(CustomFunction function, Context context)
    {
        var condArgList = ListPool<FunctionArg>.Get();
        var characterList = ListPool<int>.Get();

        function.GetArgListByParamIndex(0, condArgList);

        // The loop goes over the dictionary's keys only. The order of the results follows the
        // dictionary's enumeration order.
        foreach (int character in CharacterModel.Instance.mUserData.ChrMap.Keys)
        {
            context.SetIntArg(ContextArgType.EnumCharacter, character);
            bool isPass = true;
            foreach (var arg in condArgList)
            {
                FunctionReturnData condResult = arg.GetValue(context);
                if (condResult.BoolValue == false)
                {
                    isPass = false;
                    break;
                }
            }

            if (isPass)
            {
                characterList.Add(character);
            }
            context.RemoveIntArg(ContextArgType.EnumCharacter);
        }

        condArgList.Clear();
        function.GetArgListByParamIndex(1, condArgList);
        // TryGetIntArg tells a previous 0 apart from no previous value, so the slot is restored or
        // removed correctly.
        bool hasLastIndex = context.TryGetIntArg(ContextArgType.FilterCharacter, out int lastIndexValue);

        foreach (var index in characterList)
        {
            context.SetIntArg(ContextArgType.FilterCharacter, index);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (hasLastIndex)
        {
            context.SetIntArg(ContextArgType.FilterCharacter, lastIndexValue);
        }
        else
        {
            context.RemoveIntArg(ContextArgType.FilterCharacter);
        }

        ListPool<int>.Recycle(characterList);
        ListPool<FunctionArg>.Recycle(condArgList);

        return null;
    }

    /// <summary>
    /// Filters map entities whose type is Character, testing each key in the EnumCharacterEntity
    /// slot. It then runs the param 1 actions for each key that passed, in FilterCharacterEntity.
    /// </summary>
    private FunctionReturnData SelectConditionalCharacterEntityDoAction(CustomFunction function, Context context)
    {
        var condArgList = ListPool<FunctionArg>.Get();
        var characterList = ListPool<string>.Get();

        function.GetArgListByParamIndex(0, condArgList);

        foreach (var kvp in MapEntityModel.Instance.mUserData.mEntityDataDict)
        {
            // Entities that are not characters are skipped before the Enum slot is set, so the
            // conditions only ever see character entity keys.
            if (kvp.Value.GetEntityType() != MapEntityType.Character)
            {
                continue;
            }

            context.SetObjectArg(ContextArgType.EnumCharacterEntity, kvp.Key);
            bool isPass = true;
            foreach (var arg in condArgList)
            {
                FunctionReturnData condResult = arg.GetValue(context);
                if (condResult.BoolValue == false)
                {
                    isPass = false;
                    break;
                }
            }

            if (isPass)
            {
                characterList.Add(kvp.Key);
            }
            context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
        }

        condArgList.Clear();
        function.GetArgListByParamIndex(1, condArgList);
        var lastIndex = context.GetObjectArg<string>(ContextArgType.FilterCharacterEntity);

        foreach (var index in characterList)
        {
            context.SetObjectArg(ContextArgType.FilterCharacterEntity, index);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (lastIndex != null)
        {
            context.SetObjectArg(ContextArgType.FilterCharacterEntity, lastIndex);
        }
        else
        {
            context.RemoveObjectArg(ContextArgType.FilterCharacterEntity);
        }

        ListPool<string>.Recycle(characterList);
        ListPool<FunctionArg>.Recycle(condArgList);

        return null;
    }

    /// <summary>
    /// Same two phases as the character-entity selection, but over every map entity with no type
    /// filter, using the EnumMapEntity and FilterMapEntity slots.
    /// </summary>
    private FunctionReturnData SelectConditionalMapEntityDoAction(CustomFunction function, Context context)
    {
        var condArgList = ListPool<FunctionArg>.Get();
        var mapEntityList = ListPool<string>.Get();

        function.GetArgListByParamIndex(0, condArgList);

        foreach (var kvp in MapEntityModel.Instance.mUserData.mEntityDataDict)
        {
            context.SetObjectArg(ContextArgType.EnumMapEntity, kvp.Key);
            bool isPass = true;
            foreach (var arg in condArgList)
            {
                FunctionReturnData condResult = arg.GetValue(context);
                if (condResult.BoolValue == false)
                {
                    isPass = false;
                    break;
                }
            }

            if (isPass)
            {
                mapEntityList.Add(kvp.Key);
            }
            context.RemoveObjectArg(ContextArgType.EnumMapEntity);
        }

        condArgList.Clear();
        function.GetArgListByParamIndex(1, condArgList);
        var lastIndex = context.GetObjectArg<string>(ContextArgType.FilterMapEntity);

        foreach (var index in mapEntityList)
        {
            context.SetObjectArg(ContextArgType.FilterMapEntity, index);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (lastIndex != null)
        {
            context.SetObjectArg(ContextArgType.FilterMapEntity, lastIndex);
        }
        else
        {
            context.RemoveObjectArg(ContextArgType.FilterMapEntity);
        }

        ListPool<string>.Recycle(mapEntityList);
        ListPool<FunctionArg>.Recycle(condArgList);

        return null;
    }

    /// <summary>
    /// Region-limited form of the character-entity selection. Param 0 is the region ID, param 1 the
    /// conditions and param 2 the actions, so the param indexes are one higher than in the unscoped
    /// version.
    /// </summary>
    private FunctionReturnData SelectARegionConditionalCharacterEntityDoAction(CustomFunction function, Context context)
    {
        var regionId = GetArgObjectValue<string>(function, 0, context);
        // If the region lookup fails, the method returns before any pooled list is taken, so there
        // is nothing to recycle on that path.
        if (!TryGetRegionInfoFromMapRegion(regionId, out var regionInfo))
        {
            return null;
        }

        var condArgList = ListPool<FunctionArg>.Get();
        var resultList = ListPool<string>.Get();
        function.GetArgListByParamIndex(1, condArgList);

        foreach (var characterEntityId in regionInfo.EntityIDList)
        {
            var entityData = MapEntityModel.Instance.GetEntityData(characterEntityId);
            // IDs with no entity data, or whose entity is not a character, are skipped without
            // being tested against the conditions.
            if (entityData == null || entityData.GetEntityType() != MapEntityType.Character)
            {
                continue;
            }

            context.SetObjectArg(ContextArgType.EnumCharacterEntity, characterEntityId);
            var isPass = true;
            foreach (var arg in condArgList)
            {
                FunctionReturnData condResult = arg.GetValue(context);
                if (!condResult.BoolValue)
                {
                    isPass = false;
                    break;
                }
            }

            if (isPass)
            {
                resultList.Add(characterEntityId);
            }
            context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
        }

        condArgList.Clear();
        function.GetArgListByParamIndex(2, condArgList);
        var lastIndex = context.GetObjectArg<string>(ContextArgType.FilterCharacterEntity);

        foreach (var characterEntityId in resultList)
        {
            context.SetObjectArg(ContextArgType.FilterCharacterEntity, characterEntityId);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (lastIndex != null)
        {
            context.SetObjectArg(ContextArgType.FilterCharacterEntity, lastIndex);
        }
        else
        {
            context.RemoveObjectArg(ContextArgType.FilterCharacterEntity);
        }

        ListPool<string>.Recycle(resultList);
        ListPool<FunctionArg>.Recycle(condArgList);
        return null;
    }

    /// <summary>
    /// Map-wide character-entity selection. Candidates come from every region of the map info found
    /// by param 0, and then from every region of the map data that TryGetMapData returns, if any.
    /// Param 1 holds the conditions and param 2 the actions.
    /// </summary>
    private FunctionReturnData SelectAMapConditionalCharacterEntityDoAction(CustomFunction function, Context context)
    {
        var mapId = GetArgObjectValue<string>(function, 0, context);
        // A null or empty map ID, or a map with no info, returns null before any pooled list is
        // taken.
        if (string.IsNullOrEmpty(mapId))
        {
            return null;
        }

        var mapInfo = MapModel.Instance.GetMapInfo(mapId);
        if (mapInfo == null)
        {
            return null;
        }

        var condArgList = ListPool<FunctionArg>.Get();
        var resultList = ListPool<string>.Get();

        function.GetArgListByParamIndex(1, condArgList);

        foreach (var kv in mapInfo.RegionDataDict)
        {
            var regionInfo = kv.Value;
            foreach (var characterEntityId in regionInfo.EntityIDList)
            {
                var entityData = MapEntityModel.Instance.GetEntityData(characterEntityId);
                if (entityData == null || entityData.GetEntityType() != MapEntityType.Character)
                {
                    continue;
                }

                context.SetObjectArg(ContextArgType.EnumCharacterEntity, characterEntityId);
                var isPass = true;
                foreach (var arg in condArgList)
                {
                    FunctionReturnData condResult = arg.GetValue(context);
                    if (!condResult.BoolValue)
                    {
                        isPass = false;
                        break;
                    }
                }

                if (isPass)
                {
                    resultList.Add(characterEntityId);
                }

                context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
            }
        }

        // The second source is checked with the same condition args. Entities that pass are added
        // after those from the map info, so the actions see the map-info entities first.
        if (MapModel.Instance.TryGetMapData(mapId, out var prioritizeMapData))
        {
            foreach (var kv in prioritizeMapData.RegionDataDict)
            {
                var regionInfo = kv.Value;
                foreach (var characterEntityId in regionInfo.EntityIDList)
                {
                    var entityData = MapEntityModel.Instance.GetEntityData(characterEntityId);
                    if (entityData == null || entityData.GetEntityType() != MapEntityType.Character)
                    {
                        continue;
                    }

                    context.SetObjectArg(ContextArgType.EnumCharacterEntity, characterEntityId);
                    var isPass = true;
                    foreach (var arg in condArgList)
                    {
                        FunctionReturnData condResult = arg.GetValue(context);
                        if (!condResult.BoolValue)
                        {
                            isPass = false;
                            break;
                        }
                    }

                    if (isPass)
                    {
                        resultList.Add(characterEntityId);
                    }

                    context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
                }
            }
        }

        // Clearing the list lets it take the param 2 action args, which are run once per collected
        // ID in the FilterCharacterEntity slot.
        condArgList.Clear();
        function.GetArgListByParamIndex(2, condArgList);
        var lastIndex = context.GetObjectArg<string>(ContextArgType.FilterCharacterEntity);

        foreach (var characterEntityId in resultList)
        {
            context.SetObjectArg(ContextArgType.FilterCharacterEntity, characterEntityId);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (lastIndex != null)
        {
            context.SetObjectArg(ContextArgType.FilterCharacterEntity, lastIndex);
        }
        else
        {
            context.RemoveObjectArg(ContextArgType.FilterCharacterEntity);
        }

        ListPool<string>.Recycle(resultList);
        ListPool<FunctionArg>.Recycle(condArgList);
        return null;
    }

    /// <summary>
    /// Region-limited map-entity selection. Param 0 is the region ID, param 1 the conditions and
    /// param 2 the actions. Unlike the character version, it only skips IDs that have no entity
    /// data and applies no type filter.
    /// </summary>
    private FunctionReturnData SelectARegionConditionalMapEntityDoAction(CustomFunction function, Context context)
    {
        var regionId = GetArgObjectValue<string>(function, 0, context);
        if (!TryGetRegionInfoFromMapRegion(regionId, out var regionInfo))
        {
            return null;
        }

        var condArgList = ListPool<FunctionArg>.Get();
        var resultList = ListPool<string>.Get();
        function.GetArgListByParamIndex(1, condArgList);

        foreach (var mapEntityId in regionInfo.EntityIDList)
        {
            var entityData = MapEntityModel.Instance.GetEntityData(mapEntityId);
            if (entityData is null)
            {
                continue;
            }

            context.SetObjectArg(ContextArgType.EnumMapEntity, mapEntityId);
            var isPass = true;
            foreach (var arg in condArgList)
            {
                FunctionReturnData condResult = arg.GetValue(context);
                if (!condResult.BoolValue)
                {
                    isPass = false;
                    break;
                }
            }

            if (isPass)
            {
                resultList.Add(mapEntityId);
            }
            context.RemoveObjectArg(ContextArgType.EnumMapEntity);
        }

        condArgList.Clear();
        function.GetArgListByParamIndex(2, condArgList);
        var lastIndex = context.GetObjectArg<string>(ContextArgType.FilterMapEntity);

        foreach (var mapEntityId in resultList)
        {
            context.SetObjectArg(ContextArgType.FilterMapEntity, mapEntityId);
            if (LoopAction(condArgList, context) == false)
            {
                break;
            }
        }

        if (lastIndex != null)
        {
            context.SetObjectArg(ContextArgType.FilterMapEntity, lastIndex);
        }
        else
        {
            context.RemoveObjectArg(ContextArgType.FilterMapEntity);
        }

        ListPool<string>.Recycle(resultList);
        ListPool<FunctionArg>.Recycle(condArgList);
        return null;
    }

    /// <summary>
    /// If/else for scripts. All param 0 conditions must be true, and evaluation stops at the first
    /// false. When they pass, the param 1 args are run; otherwise the param 2 args are run. With no
    /// conditions the check passes, so param 1 runs.
    /// </summary>
    private FunctionReturnData ConditionalControl(CustomFunction function, Context context)
    {
        bool isPassed = true;

        var condArgList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(0, condArgList);
        for (int i = 0; i < condArgList.Count; ++i)
        {
            var result = condArgList[i].GetValue(context);
            bool cond = result.BoolValue;
            // Each condition's return data is recycled right after its bool is read, before the
            // loop may break.
            RecycleReturnData(result);
            if (cond == false)
            {
                isPassed = false;
                break;
            }
        }
        // The condition list goes back to the pool before the branch list is taken, so only one
        // pooled list is held at a time.
        ListPool<FunctionArg>.Recycle(condArgList);

        var actionArgList = ListPool<FunctionArg>.Get();
        if (isPassed)
        {
            function.GetArgListByParamIndex(1, actionArgList);
        }
        else
        {
            function.GetArgListByParamIndex(2, actionArgList);
        }

        // Branch args are run only for their side effects; their return values are not used.
        for (int i = 0; i < actionArgList.Count; ++i)
        {
            actionArgList[i].GetValue(context);
        }
        ListPool<FunctionArg>.Recycle(actionArgList);

        return null;
    }

    /// <summary>
    /// Adds items to the Vault inventory. The args are read in this order: amount (int), info ID
    /// (string), data ID (int), and a bool that chooses whether the add message is queued (InQueue)
    /// or not shown (None).
    /// </summary>
    private FunctionReturnData CreateInventoryItem(CustomFunction function, Context context)
    {
        var intData = function.GetArg(0).GetValue(context);
        var amount = intData.IntValue;
        RecycleReturnData(intData);

        var stringData = function.GetArg(1).GetValue(context);
        var infoId = stringData.ObjectValue as string;
        RecycleReturnData(stringData);

        intData = function.GetArg(2).GetValue(context);
        var dataId = intData.IntValue;
        RecycleReturnData(intData);

        var boolData = function.GetArg(3).GetValue(context);
        bool isShow = boolData.BoolValue;
        RecycleReturnData(boolData);

        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, infoId, amount, dataId, isShow ? MsgShowType.InQueue : MsgShowType.None);

        return null;
    }

    /// <summary>
    /// Takes amount items with the given info ID from the Vault, passing false as the flag and
    /// showing no message.
    /// </summary>
    private FunctionReturnData RemoveInventoryItem(CustomFunction function, Context context)
    {
        var intData = function.GetArg(0).GetValue(context);
        var amount = intData.IntValue;
        RecycleReturnData(intData);

        var stringData = function.GetArg(1).GetValue(context);
        var infoId = stringData.ObjectValue as string;
        RecycleReturnData(stringData);

        ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, infoId, amount, false, MsgShowType.None);

        return null;
    }

    /// <summary>
    /// Same as RemoveInventoryItem except that it passes true for the flag that the plain removal
    /// passes false.
    /// </summary>
    private FunctionReturnData RemoveInventoryItemWithoutPoisoned(CustomFunction function, Context context)
    {
        var intData = function.GetArg(0).GetValue(context);
        var amount = intData.IntValue;
        RecycleReturnData(intData);

        var stringData = function.GetArg(1).GetValue(context);
        var infoId = stringData.ObjectValue as string;
        RecycleReturnData(stringData);

        ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, infoId, amount, true, MsgShowType.None);

        return null;
    }

    /// <summary>
    /// Removes by data ID instead of info ID: param 0 is the amount and param 1 is the int data ID.
    /// </summary>
    private FunctionReturnData RemoveInventoryItemData(CustomFunction function, Context context)
    {
        var intData = function.GetArg(0).GetValue(context);
        var amount = intData.IntValue;
        RecycleReturnData(intData);

        intData = function.GetArg(1).GetValue(context);

        ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, intData.IntValue, amount, MsgShowType.None);
        // The return data is recycled only after its IntValue has been passed to
        // ConsumeItemByDataID, because the value is read straight from it.
        RecycleReturnData(intData);

        return null;
    }

    /// <summary>
    /// Stores a value in the context cache under an int key from param 0. The value of param 1 is
    /// taken according to its ReturnType, and int, float and bool are boxed so that every entry is
    /// stored as an object.
    /// </summary>
    private FunctionReturnData CacheObj(CustomFunction function, Context context)
    {
        var intData = function.GetArg(0).GetValue(context);
        var key = intData.IntValue;
        RecycleReturnData(intData);

        FunctionReturnData data = function.GetArg(1).GetValue(context);
        // A ReturnType outside these four cases caches nothing, but the return data is still
        // recycled below.
        switch (data.ReturnType)
        {
            case FunctionReturnType.Object:
                context.CacheObj(key, data.ObjectValue);
                break;
            case FunctionReturnType.Int:
                context.CacheObj(key, (object)data.IntValue);
                break;
            case FunctionReturnType.Float:
                context.CacheObj(key, (object)data.FloatValue);
                break;
            case FunctionReturnType.Bool:
                context.CacheObj(key, (object)data.BoolValue);
                break;
        }
        RecycleReturnData(data);

        return null;
    }

    /// <summary>
    /// Same as CacheObj, but the key is read from StringValue of param 0, so it uses the
    /// string-keyed CacheObj overload.
    /// </summary>
    private FunctionReturnData CacheObjWithStringKey(CustomFunction function, Context context)
    {
        var stringData = function.GetArg(0).GetValue(context);
        var key = stringData.StringValue;
        RecycleReturnData(stringData);

        FunctionReturnData data = function.GetArg(1).GetValue(context);
        switch (data.ReturnType)
        {
            case FunctionReturnType.Object:
                context.CacheObj(key, data.ObjectValue);
                break;
            case FunctionReturnType.Int:
                context.CacheObj(key, (object)data.IntValue);
                break;
            case FunctionReturnType.Float:
                context.CacheObj(key, (object)data.FloatValue);
                break;
            case FunctionReturnType.Bool:
                context.CacheObj(key, (object)data.BoolValue);
                break;
        }
        RecycleReturnData(data);
        return null;
    }

    /// <summary>
    /// Uses no function args. It broadcasts the "Battle.ClearRecord" event, so any clearing is done
    /// by the event's listeners, not here.
    /// </summary>
    private FunctionReturnData ClearBattleRecord(CustomFunction function, Context context)
    {
        EventDispatcher.Broadcast("Battle.ClearRecord");
        return null;
    }

    /// <summary>
    /// Uses no function args and passes the clear straight to RecordModel.
    /// </summary>
    private FunctionReturnData ClearRecord(CustomFunction function, Context context)
    {
        RecordModel.Instance.ClearRecord();
        return null;
    }

    /// <summary>
    /// Uses no function args or context; it passes -1 to CloseAllPopUpExceptFor.
    /// </summary>
    private FunctionReturnData ClosePopup(CustomFunction function, Context context)
    {
        UIManager.Instance.CloseAllPopUpExceptFor(-1);
        return null;
    }
}

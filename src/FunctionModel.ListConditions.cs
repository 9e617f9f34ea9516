    /*
     * Evaluates condition nodes of a scripted function tree, each turning its evaluated arguments
     * and game state into a boolean carried in a FunctionReturnData. Arguments are read by index,
     * either through the GetArg* helpers or by calling GetValue on the argument and handing the
     * result back with RecycleReturnData once its value has been copied out. Some methods build a
     * fresh result with GetReturnData, while others reuse the result of argument 0 as their return
     * value. The Any and All list conditions walk a list and publish each element into the Context
     * under an enumeration slot while nested child conditions run. They clear that slot before
     * moving on, so children only see the element currently under test.
     */
    using Custom;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Custom.Distribution;
    
    public partial class FunctionModel : ModelBase<FunctionModel>, IModel
    {
        /// <summary>
        /// Reuses the result of argument 0 (the family id) as the return value and forces it to
        /// false first, so an unknown relation yields false. Arguments 1 and 2 are evaluated only
        /// when a relation exists. If the alliance data for that id is missing, the comparison uses
        /// 0 in place of the relation's actual value, so the threshold and compare type still
        /// decide the result.
        /// </summary>
        FunctionReturnData CheckPlayerFamilyRelationValue(CustomFunction function, Context context)
        {
            FunctionReturnData ret = function.GetArg(0).GetValue(context);
            string playerFamilyId = ret.ObjectValue as string;
            ret.BoolValue = false;

            AllianceRelationForSchool relation;
            if (SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(playerFamilyId, out relation))
            {
                var targetValue = function.GetArg(1).GetValue(context);
                var value = targetValue.IntValue;
                // Recycled right after its int is copied out, so the same variable can be reused
                // for argument 2.
                RecycleReturnData(targetValue);
                targetValue = function.GetArg(2).GetValue(context);
                var compareType = targetValue.IntValue;
                RecycleReturnData(targetValue);

                var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(playerFamilyId);
                if (allianceData != null)
                {
                    // Custom.Util.Compare receives the compare type exactly as the script supplied
                    // it; this method does not interpret its numeric meaning.
                    ret.BoolValue = Custom.Util.Compare(relation.GetActualValue(), value, compareType);
                }
                else
                {
                    ret.BoolValue = Custom.Util.Compare(0, value, compareType);
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Argument order is objective (0), compare type (1) and target (2). A compare type of 0
        /// selects equality, and any other value selects inequality; for example, objective "a",
        /// target "a" and compare type 1 give false.
        /// </summary>
        FunctionReturnData CompareAccumulatePoint(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var objective = GetArgObjectValue<string>(function, 0, context);
            var compareType = GetArgIntValue(function, 1, context);
            var target = GetArgObjectValue<string>(function, 2, context);

            if(compareType == 0)
            {
                ret.BoolValue = objective == target;
            }
            else
            {
                ret.BoolValue = objective != target;
            }

            return ret;
        }
        
        /// <summary>
        /// The result is true only when the global DisableInvade flag differs from argument 0. For
        /// example, DisableInvade true with argument false gives true, and DisableInvade false with
        /// argument false gives false.
        /// </summary>
        FunctionReturnData GetAllianceInvadeBoolValue(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var targetValue = GetArgBoolValue(function, 0, context);

            ret.BoolValue = !(SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.DisableInvade ==
                          targetValue);

            return ret;
        }
        
        /// <summary>
        /// Argument 1 is evaluated only if alliance data exists for the id in argument 0. Otherwise
        /// BoolValue is left as GetReturnData produced it.
        /// </summary>
        FunctionReturnData GetSpecificAllianceInvadeFlag(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var id = GetArgObjectValue<string>(function, 0, context);

            var userData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(id);

            if (userData != null)
            {
                var value = GetArgIntValue(function, 1, context);
                ret.BoolValue = userData.InvadeFlag == value;
            }

            return ret;
        }

        /// <summary>
        /// Argument 1 is the expected outcome and argument 2 is cast to AllianceType to pick which
        /// test runs. A type value outside the three handled cases leaves BoolValue as
        /// GetReturnData produced it. When the alliance info is missing, the result is false
        /// whatever the expected outcome is.
        /// </summary>
        FunctionReturnData CheckAllianceType(CustomFunction function, Context context)
        {
            var ret = GetReturnData();
            var id = GetArgObjectValue<string>(function, 0, context);
            var userData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(id);
            if (userData == null)
            {
                ret.BoolValue = false;
            }
            else
            {
                var targetValue = GetArgBoolValue(function, 1, context);
                var type = GetArgIntValue(function, 2, context);
                switch ((AllianceType)type)
                {
                    case AllianceType.Normal:
                        // Normal means neither flag is set. For example, IsFamily true, IsJiazu
                        // false, type Normal and expected true give false.
                        ret.BoolValue = (userData.IsFamily == false && userData.IsJiazu == false) == targetValue;
                        break;
                    case AllianceType.Sect:
                        // The Sect case reads IsFamily, and the Family case below reads IsJiazu.
                        ret.BoolValue = userData.IsFamily == targetValue;
                        break;
                    case AllianceType.Family:
                        ret.BoolValue = userData.IsJiazu == targetValue;
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Both argument results are recycled once their strings are read, and a fresh result
        /// carries the answer. The static string.Equals compares ordinally and counts two nulls as
        /// equal, so two non-string arguments compare as true.
        /// </summary>
        FunctionReturnData CompareStringValue(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            string sValue = ret.ObjectValue as string;

            RecycleReturnData(ret);
            ret = function.GetArg(1).GetValue(context);
            string dValue = ret.ObjectValue as string;
            RecycleReturnData(ret);

            var result = GetReturnData();
            result.BoolValue = string.Equals(sValue, dValue);

            return result;
        }
        
        /// <summary>
        /// Null and the empty string both count as empty, and argument 1 says whether emptiness is
        /// what should make the result true.
        /// </summary>
        FunctionReturnData IsStringEmpty(CustomFunction function, Context context)
        {
            var content = GetArgObjectValue<string>(function, 0, context);
            var target = GetArgBoolValue(function, 1, context);
            var ret = GetReturnData();
            ret.BoolValue = string.IsNullOrEmpty(content) == target;
            return ret;
        }

        /// <summary>
        /// Argument 0 must evaluate to a List&lt;int&gt;. Any other object makes the as cast
        /// produce null, and the result is then left as GetReturnData produced it.
        /// </summary>
        FunctionReturnData CheckCharacterListContainCharacter(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;

            RecycleReturnData(ret);
            ret = function.GetArg(1).GetValue(context);
            var character = ret.IntValue;
            RecycleReturnData(ret);

            var result = GetReturnData();

            if (list != null)
                result.BoolValue = list.Contains(character);

            return result;
        }

        /// <summary>
        /// Argument 1 is not evaluated when the list is null, because the method returns first.
        /// Entities are matched by ID rather than by reference, so a different instance with the
        /// same ID counts as contained.
        /// </summary>
        FunctionReturnData CheckBattleEntityListContainEntity(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var list = GetArgObjectValue<List<object>>(function, 0, context);
            if (list == null)
                return ret;

            var entity = GetArgObjectValue<BattleEntity>(function, 1, context);
            if(entity != null)
            {
                // The foreach casts each element to BattleEntity, so the list must hold only
                // non-null BattleEntity instances for e.ID to be read.
                foreach(BattleEntity e in list)
                {
                    if(e.ID == entity.ID)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }
            
            return ret;
        }

        /// <summary>
        /// A null list returns before argument 1 is read. A null or empty id never matches, and ids
        /// are compared with ordinal string equality, stopping at the first hit.
        /// </summary>
        FunctionReturnData CheckKnowledgeListContain(CustomFunction function, Context context)
        {
            var ret = GetReturnData();
            var list = GetArgObjectValue<List<string>>(function, 0, context);
            if (list == null)
                return ret;

            var content = GetArgObjectValue<string>(function, 1, context);

            if(!string.IsNullOrEmpty(content))
            {
                foreach(var id in list)
                {
                    if(id == content)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }


            return ret;
        }
        
        /// <summary>
        /// The two ids come from arguments 0 and 2, while the expected outcome sits between them at
        /// argument 1. For example, "k1" and "k1" with expected false give false.
        /// </summary>
        FunctionReturnData CompareKnowledgeId(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var id1 = GetArgObjectValue<string>(function, 0, context);
            var id2 = GetArgObjectValue<string>(function, 2, context);
            var target = GetArgBoolValue(function, 1, context);

            ret.BoolValue = (id1 == id2) == target;
            
            return ret;
        }

        /// <summary>
        /// Same lookup as the knowledge list check: a null list returns early, an empty id never
        /// matches, and the scan stops at the first ordinal match.
        /// </summary>
        FunctionReturnData CheckAllianceListContain(CustomFunction function, Context context)
        {
            var ret = GetReturnData();
            var list = GetArgObjectValue<List<string>>(function, 0, context);
            if (list == null)
                return ret;

            var content = GetArgObjectValue<string>(function, 1, context);

            if (!string.IsNullOrEmpty(content))
            {
                foreach (var id in list)
                {
                    if (id == content)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Same lookup as the knowledge list check, applied to the list and id given in arguments 0
        /// and 1.
        /// </summary>
        FunctionReturnData CheckMartialListContain(CustomFunction function, Context context)
        {
            var ret = GetReturnData();
            var list = GetArgObjectValue<List<string>>(function, 0, context);
            if (list == null)
                return ret;

            var content = GetArgObjectValue<string>(function, 1, context);

            if (!string.IsNullOrEmpty(content))
            {
                foreach (var id in list)
                {
                    if (id == content)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Same lookup as the knowledge list check. The loop over the list could be replaced by
        /// List.Contains without changing the result, because the empty-id guard runs first.
        /// </summary>
        FunctionReturnData CheckMoveListContain(CustomFunction function, Context context)
        {
            var ret = GetReturnData();
            var list = GetArgObjectValue<List<string>>(function, 0, context);
            if (list == null)
                return ret;

            var content = GetArgObjectValue<string>(function, 1, context);

            if (!string.IsNullOrEmpty(content))
            {
                foreach (var id in list)
                {
                    if (id == content)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Integer membership test like the character list check. A non-List&lt;int&gt; argument 0
        /// leaves the result as GetReturnData produced it.
        /// </summary>
        FunctionReturnData CheckBattleGridCellListContainCell(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;

            RecycleReturnData(ret);
            ret = function.GetArg(1).GetValue(context);
            var cell = ret.IntValue;
            RecycleReturnData(ret);

            var result = GetReturnData();

            if (list != null)
                result.BoolValue = list.Contains(cell);

            return result;
        }

        /// <summary>
        /// The item is read through StringValue, not ObjectValue. A null list or an empty item
        /// leaves the result as GetReturnData produced it.
        /// </summary>
        FunctionReturnData CheckMapRegionListContainItem(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;

            RecycleReturnData(ret);
            ret = function.GetArg(1).GetValue(context);
            var item = ret.StringValue;
            RecycleReturnData(ret);

            var result = GetReturnData();

            if (list != null && !string.IsNullOrEmpty(item))
                result.BoolValue = list.Contains(item);

            return result;
        }

        /// <summary>
        /// Integer membership test like the character list check, for modifier ids.
        /// </summary>
        FunctionReturnData CheckModifierListContainModifier(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;

            RecycleReturnData(ret);
            ret = function.GetArg(1).GetValue(context);
            var modifier = ret.IntValue;
            RecycleReturnData(ret);

            var result = GetReturnData();

            if (list != null)
                result.BoolValue = list.Contains(modifier);

            return result;
        }

        /// <summary>
        /// Succeeds as soon as one element of the List&lt;int&gt; in argument 0 satisfies every
        /// child condition collected from parameter 1. For example, with list [3, 7] and children
        /// C1 and C2: element 3 fails C2, then element 7 passes both, so the result is true. A null
        /// or empty list gives false. An empty child list makes the first element pass.
        /// </summary>
        FunctionReturnData AnyItemListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;
            // The pooled list is returned to ListPool at the end. Every path through this method
            // reaches that Recycle call.
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Each child reads the current element from the EnumItem slot, so the slot is
                    // set before the children run.
                    context.SetIntArg(ContextArgType.EnumItem, list[i]);

                    bool allTrue = true;
                    for (int j = 0; j < childCondition.Count; j++)
                    {
                        var subType = childCondition[j].GetValue(context);
                        var subResult = subType.BoolValue;
                        RecycleReturnData(subType);
                        // Children are ANDed with short-circuiting, so later children are not
                        // evaluated once one fails.
                        if (subResult == false)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    // The slot is removed before the next element or the final return, so children
                    // evaluated after this method never see a leftover element.
                    context.RemoveIntArg(ContextArgType.EnumItem);
                    if (allTrue)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over the character ids in argument 0, published to children through the
        /// EnumCharacter slot. It follows the same rules as the item version: a null or empty list
        /// gives false.
        /// </summary>
        FunctionReturnData AnyCharacterListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    context.SetIntArg(ContextArgType.EnumCharacter, list[i]);

                    bool allTrue = true;
                    for (int j = 0; j < childCondition.Count; j++)
                    {
                        var subType = childCondition[j].GetValue(context);
                        var subResult = subType.BoolValue;
                        RecycleReturnData(subType);
                        if (subResult == false)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    context.RemoveIntArg(ContextArgType.EnumCharacter);
                    if (allTrue)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over the modifier ids in argument 0, published through the EnumModifier slot.
        /// A null or empty list gives false.
        /// </summary>
        FunctionReturnData AnyModifierListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    context.SetIntArg(ContextArgType.EnumModifier, list[i]);

                    bool allTrue = true;
                    for (int j = 0; j < childCondition.Count; j++)
                    {
                        var subType = childCondition[j].GetValue(context);
                        var subResult = subType.BoolValue;
                        RecycleReturnData(subType);
                        if (subResult == false)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    context.RemoveIntArg(ContextArgType.EnumModifier);
                    if (allTrue)
                    {
                        ret.BoolValue = true;
                        break;
                    }
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Requires every element to satisfy all child conditions and stops at the first element
        /// that fails one. It starts from true, so a null or empty list gives true. For example,
        /// with list [3, 7], where 3 passes and 7 fails a child, the result is false.
        /// </summary>
        FunctionReturnData AllItemListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    context.SetIntArg(ContextArgType.EnumItem, list[i]);

                    bool allTrue = true;
                    for (int j = 0; j < childCondition.Count; j++)
                    {
                        var subType = childCondition[j].GetValue(context);
                        var subResult = subType.BoolValue;
                        RecycleReturnData(subType);
                        if (subResult == false)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    context.RemoveIntArg(ContextArgType.EnumItem);
                    if (!allTrue)
                    {
                        ret.BoolValue = false;
                        break;
                    }
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over character ids through the EnumCharacter slot. A null or empty list gives
        /// true.
        /// </summary>
        FunctionReturnData AllCharacterListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    context.SetIntArg(ContextArgType.EnumCharacter, list[i]);

                    bool allTrue = true;
                    for (int j = 0; j < childCondition.Count; j++)
                    {
                        var subType = childCondition[j].GetValue(context);
                        var subResult = subType.BoolValue;
                        RecycleReturnData(subType);
                        if (subResult == false)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    context.RemoveIntArg(ContextArgType.EnumCharacter);
                    if (!allTrue)
                    {
                        ret.BoolValue = false;
                        break;
                    }
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over modifier ids through the EnumModifier slot. A null or empty list gives
        /// true.
        /// </summary>
        FunctionReturnData AllModifierListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<int>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    context.SetIntArg(ContextArgType.EnumModifier, list[i]);

                    bool allTrue = true;
                    for (int j = 0; j < childCondition.Count; j++)
                    {
                        var subType = childCondition[j].GetValue(context);
                        var subResult = subType.BoolValue;
                        RecycleReturnData(subType);
                        if (subResult == false)
                        {
                            allTrue = false;
                            break;
                        }
                    }

                    context.RemoveIntArg(ContextArgType.EnumModifier);
                    if (!allTrue)
                    {
                        ret.BoolValue = false;
                        break;
                    }
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over the List&lt;object&gt; in argument 0. Each element is placed with
        /// SetObjectArg under EnumBattleEntity rather than as an int.
        /// </summary>
        FunctionReturnData AnyBattleEntityListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<object>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            // Unlike the int list variants, this loop reads list.Count without first testing the
            // list, so argument 0 must evaluate to a List<object>.
            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumBattleEntity, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumBattleEntity);
                if (allTrue)
                {
                    ret.BoolValue = true;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over the battle entity list. It starts from true, so an empty list gives true,
        /// and it stops at the first element that fails a child.
        /// </summary>
        FunctionReturnData AllBattleEntityListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<object>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumBattleEntity, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumBattleEntity);
                if (!allTrue)
                {
                    ret.BoolValue = false;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over the List&lt;string&gt; of map entities in argument 0, published through
        /// EnumMapEntity. Argument 0 must be a List&lt;string&gt;, because Count is read directly.
        /// </summary>
        FunctionReturnData AnyMapEntityListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumMapEntity, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumMapEntity);
                if (allTrue)
                {
                    ret.BoolValue = true;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over map entity strings. An empty list gives true, and the slot is cleared
        /// after each element.
        /// </summary>
        FunctionReturnData AllMapEntityListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumMapEntity, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumMapEntity);
                if (!allTrue)
                {
                    ret.BoolValue = false;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over the character entity strings in argument 0, using the EnumCharacterEntity
        /// object slot.
        /// </summary>
        FunctionReturnData AnyCharacterEntityListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumCharacterEntity, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
                if (allTrue)
                {
                    ret.BoolValue = true;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over martial ids. Each id is set as an object arg under EnumMartialID, and an
        /// empty list gives true.
        /// </summary>
        FunctionReturnData AllMartialListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumMartialID, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumMartialID);
                if (!allTrue)
                {
                    ret.BoolValue = false;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over martial ids through EnumMartialID. An empty list gives false.
        /// </summary>
        FunctionReturnData AnyMartialListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumMartialID, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumMartialID);
                if (allTrue)
                {
                    ret.BoolValue = true;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over knowledge ids through EnumKnowledgeID. An empty list gives true.
        /// </summary>
        FunctionReturnData AllKnowledgeListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumKnowledgeID, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumKnowledgeID);
                if (!allTrue)
                {
                    ret.BoolValue = false;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Any-match over knowledge ids through EnumKnowledgeID. An empty list gives false.
        /// </summary>
        FunctionReturnData AnyKnowledgeListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = false;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumKnowledgeID, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumKnowledgeID);
                if (allTrue)
                {
                    ret.BoolValue = true;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// All-match over character entity strings through EnumCharacterEntity. An empty list gives
        /// true.
        /// </summary>
        FunctionReturnData AllCharacterEntityListCondition(CustomFunction function, Context context)
        {
            var ret = function.GetArg(0).GetValue(context);
            var list = ret.ObjectValue as List<string>;
            var childCondition = ListPool<FunctionArg>.Get();
            function.GetArgListByParamIndex(1, childCondition);

            ret.BoolValue = true;

            for (int i = 0; i < list.Count; i++)
            {
                context.SetObjectArg(ContextArgType.EnumCharacterEntity, list[i]);

                bool allTrue = true;
                for (int j = 0; j < childCondition.Count; j++)
                {
                    var subType = childCondition[j].GetValue(context);
                    var subResult = subType.BoolValue;
                    RecycleReturnData(subType);
                    if (subResult == false)
                    {
                        allTrue = false;
                        break;
                    }
                }

                context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
                if (!allTrue)
                {
                    ret.BoolValue = false;
                    break;
                }
            }

            ListPool<FunctionArg>.Recycle(childCondition);
            return ret;
        }

        /// <summary>
        /// Argument 0's result doubles as the return value, so only the argument 1 and argument 2
        /// results are recycled. When argument 2 is true the strings must be equal; when it is
        /// false they must differ.
        /// </summary>
        FunctionReturnData CheckMapRegion(CustomFunction function, Context context)
        {
            FunctionReturnData ret = function.GetArg(0).GetValue(context);
            FunctionReturnData targetValue = function.GetArg(1).GetValue(context);

            var objective = ret.ObjectValue as string;
            var target = targetValue.ObjectValue as string;

            RecycleReturnData(targetValue);

            targetValue = function.GetArg(2).GetValue(context);
            var compareValue = targetValue.BoolValue;

            RecycleReturnData(targetValue);

            if (compareValue)
            {
                ret.BoolValue = string.Equals(objective, target);
            }
            else
            {
                ret.BoolValue = !string.Equals(objective, target);
            }

            return ret;
        }

        /// <summary>
        /// The result is true when the region's attribute check equals argument 1. If argument 0
        /// cannot be split into map and region ids, or no such region exists, the check counts as
        /// false and the result is the negation of argument 1. For example, a missing region with
        /// expected false gives true. Argument 2 is evaluated only after a successful split.
        /// </summary>
        FunctionReturnData CheckRegionAttributes(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var mapRegion = GetArgObjectValue<string>(function, 0, context);
            var target = GetArgBoolValue(function, 1, context);
            string mapId, regionId;
            if (TrySplitMapRegion(mapRegion, out mapId, out regionId))
            {
                var regionAttributes = (RegionAttributes)GetArgIntValue(function, 2, context);
                var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapId, regionId);
                if (region != null)
                {
                    ret.BoolValue = region.CheckAttributes(regionAttributes) == target;
                }
                else
                {
                    ret.BoolValue = !target;
                }
            }
            else
            {
                ret.BoolValue = !target;
            }

            return ret;
        }

        /// <summary>
        /// The result is true when the region's existence matches argument 1, so expected false
        /// with a missing region gives true. A string that cannot be split is treated as a region
        /// that does not exist.
        /// </summary>
        FunctionReturnData ValidateRegion(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var mapRegion = GetArgObjectValue<string>(function, 0, context);
            var target = GetArgBoolValue(function, 1, context);
            string mapId, regionId;
            if (!TrySplitMapRegion(mapRegion, out mapId, out regionId))
            {
                ret.BoolValue = !target;
            }
            else
            {
                var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapId, regionId);
                ret.BoolValue = (region != null) == target;
            }

            return ret;
        }

        /// <summary>
        /// The flag name comes from argument 0, whose result is reused as the return value. The
        /// flag is looked up before argument 1 is evaluated.
        /// </summary>
        FunctionReturnData CheckMapFlag(CustomFunction function, Context context)
        {
            FunctionReturnData ret = function.GetArg(0).GetValue(context);
            var objective = ret.ObjectValue as string;

            var flag = SingletonMonoBehaviour<MapModel>.Instance.GetFlag(objective);

            var targetValue = function.GetArg(1).GetValue(context);
            var target = targetValue.BoolValue;

            RecycleReturnData(targetValue);

            ret.BoolValue = flag == target;

            return ret;
        }

        /// <summary>
        /// Argument 0 is the expected outcome and argument 1 the flag name. Inside a mod (CurModID
        /// not 0), a non-empty name is formatted with the pattern {0}_{1} from the mod id and the
        /// name, so countdown flags are looked up per mod.
        /// </summary>
        FunctionReturnData CheckCountdownFlag(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var targetValue = function.GetArg(0).GetValue(context);
            var target = targetValue.BoolValue;

            RecycleReturnData(targetValue);

            targetValue = function.GetArg(1).GetValue(context);
            var content = targetValue.ObjectValue as string;
            RecycleReturnData(targetValue);
            if (!string.IsNullOrEmpty(content) && context.CurModID != 0)
                content = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", context.CurModID.ToString(), content);

            ret.BoolValue = SingletonMonoBehaviour<TriggerModel>.Instance.HasCountdownFlag(content) == target;

            return ret;
        }

        /// <summary>
        /// Argument 0 is a mod id in text form. An empty string leaves the result as GetReturnData
        /// produced it. If ulong.TryParse fails, modId is set to 0, so the lookup then tests the
        /// enabled list for 0.
        /// </summary>
        FunctionReturnData CheckLoadedMod(CustomFunction function, Context context)
        {
            var result = GetReturnData();

            var content = GetArgObjectValue<string>(function, 0, context);
            if (!string.IsNullOrEmpty(content))
            {
                ulong modId;
                ulong.TryParse(content, out modId);
                result.BoolValue = ModManager.mEnableModList.Contains(modId);
            }

            return result;
        }

        /// <summary>
        /// Argument 0 is the expected outcome and argument 1 the weather value. The result is true
        /// when the current weather's equality with that value matches the expectation.
        /// </summary>
        FunctionReturnData CheckWeather(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var targetValue = function.GetArg(0).GetValue(context);
            var target = targetValue.BoolValue;
            RecycleReturnData(targetValue);
            targetValue = function.GetArg(1).GetValue(context);
            var weatherJudge = targetValue.IntValue;
            RecycleReturnData(targetValue);

            ret.BoolValue = (SingletonMonoBehaviour<TimeModel>.Instance.mUserData.Weather == weatherJudge) == target;

            return ret;
        }

        /// <summary>
        /// Works like XNOR: true when both arguments hold the same value.
        /// </summary>
        FunctionReturnData CompareBoolValue(CustomFunction function, Context context)
        {
            var ret = GetReturnData();

            var bool1 = GetArgBoolValue(function, 0, context);
            var bool2 = GetArgBoolValue(function, 1, context);

            ret.BoolValue = (bool1 == bool2);

            return ret;
        }

        /// <summary>
        /// Argument 0's result is reused as the return value. The ordinal string equality of
        /// arguments 0 and 1 must match argument 2.
        /// </summary>
        FunctionReturnData CheckMap(CustomFunction function, Context context)
        {
            FunctionReturnData ret = function.GetArg(0).GetValue(context);
            var objective = ret.ObjectValue as string;

            FunctionReturnData targetValue = function.GetArg(1).GetValue(context);
            var target = targetValue.ObjectValue as string;
            RecycleReturnData(targetValue);

            targetValue = function.GetArg(2).GetValue(context);
            var compareValue = targetValue.BoolValue;
            RecycleReturnData(targetValue);

            ret.BoolValue = string.Equals(objective, target) == compareValue;

            return ret;
        }

        /// <summary>
        /// Argument 2 is compared against the map's MapType cast to int, and argument 1 is the
        /// expected outcome. When no map info exists for the id, BoolValue is left as GetReturnData
        /// produced it.
        /// </summary>
        FunctionReturnData CheckMapType(CustomFunction function, Context context)
        {
             var mapId = GetArgObjectValue<string>(function, 0, context);

            var targetValue = GetArgBoolValue(function, 1, context);

            var judgeType = GetArgIntValue(function, 2, context);

            var ret = GetReturnData();

            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapId);

            if (mapInfo != null)
            {
                ret.BoolValue = ((int)mapInfo.MapType == judgeType) == targetValue;
            }

            return ret;
        }
    }

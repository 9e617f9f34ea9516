/*
 * Supplies the evaluators that custom script functions dispatch to for battle, item, map-entity,
 * region and quest values. Each takes the calling CustomFunction and the Context, evaluates its
 * arguments with GetArg(i).GetValue(context) or the GetArg*Value helpers, and writes the answer
 * into a FunctionReturnData. That result either comes from GetReturnData or is the evaluated first
 * argument reused in place. Argument results that are not returned are handed back with
 * RecycleReturnData. Map positions travel as location/region strings, built with a pooled
 * StringBuilder and parsed with TrySplitMapRegion. The methods that move items or entities act for
 * their side effect and return null.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using Custom;

//自订函数类型Model
public partial class FunctionModel : ModelBase<FunctionModel>
{
    #region 自订函数类型相对应执行的方法
    /// <summary>
    /// Takes no arguments and reads the battle action result from the context. When the context
    /// holds none, the float result is default, that is 0.
    /// </summary>
    private FunctionReturnData GetBattleActionResultIgnoreDefenceFactor(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        BattleActionResultData battleActionResultData = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);
        funcResult.FloatValue = battleActionResultData == null ? default : battleActionResultData.IgnoreDefenceFactor;
        return funcResult;
    }

    /// <summary>
    /// Argument 0 is a battle entity and argument 1 a martial skill ID string. Returns the
    /// Chokepoint of the entity character's skill data for that ID, and 0 when the entity, its
    /// character or the skill is missing.
    /// </summary>
    private FunctionReturnData GetBattleEntityMartialChoke(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        var entity = arg0Result.ObjectValue as BattleEntity;
        // The entity reference is copied to a local before the argument result is recycled, so
        // nothing after this line reads arg0Result.
        RecycleReturnData(arg0Result);
        if (entity?.Chr == null)
        {
            funcResult.IntValue = 0;
            return funcResult;
        }

        // Argument 1 is evaluated only after the entity check passes, so its expression never runs
        // on the early-exit path.
        FunctionReturnData arg1Result = function.GetArg(1).GetValue(context);
        var moveID = arg1Result.ObjectValue as string;
        RecycleReturnData(arg1Result);

        var moveData = entity.Chr.GetMartialSkillDataByID(moveID);
        if (moveData != null)
        {
            funcResult.IntValue = moveData.Chokepoint;
        }
        else
        {
            funcResult.IntValue = 0;
        }
        return funcResult;
    }

    /// <summary>
    /// Argument 0 is a character ID and argument 1 a martial skill ID. When either lookup fails,
    /// the result is left as GetReturnData produced it, and argument 1 is not evaluated if the
    /// character is missing.
    /// </summary>
    private FunctionReturnData CalculateMartialExpPerPoint(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        int chrID = GetArgIntValue(function, 0, context);
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            string skillID = GetArgObjectValue<string>(function, 1, context);
            MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
            if (skillInfo != null)
            {
                // The second argument is true only when the character has not joined a school. Any
                // fractional part of the value is dropped by the (int) cast.
                funcResult.IntValue = (int)chr.GetMartialImprovePerPotential(skillInfo, !chr.IsJoinedSchool());
            }
        }
        return funcResult;
    }

    /// <summary>
    /// Unlike GetBattleEntityMartialChoke, this takes the MartialSkillData object itself as
    /// argument 0. It returns -1 rather than 0 when the argument is not such an object.
    /// </summary>
    private FunctionReturnData GetMartialChoke(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MartialSkillData martialSkillData = arg0Result.ObjectValue as MartialSkillData;
        RecycleReturnData(arg0Result);
        if (martialSkillData != null)
        {
            funcResult.IntValue = martialSkillData.Chokepoint;
        }
        else
        {
            funcResult.IntValue = -1;
        }
        return funcResult;
    }


    /// <summary>
    /// Argument 0 is a battle entity. Argument 1 is a string of the form skillID/index, for example
    /// "skillA/3", which becomes GetMoves("skillA", 3). The cost is the move's MPCost property
    /// scaled by the character's current BaseManaCost.
    /// </summary>
    private FunctionReturnData GetBattleEntityMoveBaseMPCost(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        var entity = arg0Result.ObjectValue as BattleEntity;
        RecycleReturnData(arg0Result);
        if (entity?.Chr == null)
        {
            funcResult.IntValue = 0;
            return funcResult;
        }

        FunctionReturnData arg1Result = function.GetArg(1).GetValue(context);
        // The string must contain a '/' followed by an integer. Otherwise indexing dataArray[1] or
        // int.Parse throws.
        string[] dataArray = (arg1Result.ObjectValue as string).Split('/');
        RecycleReturnData(arg1Result);

		MartialMoveInfo data = MartialSkillModel.Instance.GetMoves(dataArray[0], int.Parse(dataArray[1]));
        if (data != null)
        {
            int mpCost = entity.Chr.GetCurrentValue(CharacterPropertyType.BaseManaCost);
            // CeilToInt rounds any fraction up, for example 0.5 × 15 = 7.5 gives 8.
            funcResult.IntValue = Mathf.CeilToInt(data.GetFloatProperty(MartialMoveProperty.MPCost) * mpCost);
        }
        else
        {
            funcResult.IntValue = 0;
        }
        return funcResult;
    }


    /// <summary>
    /// Argument 0 is a camp value and argument 1 a CharacterPropertyType as an int. Scans the
    /// living entities of that camp and returns the one with the highest current value of the
    /// property, or null when none are alive. Because the comparison is strict, the first entity in
    /// list order wins a tie, and an entity whose value is exactly int.MinValue is never chosen.
    /// </summary>
    private FunctionReturnData GetMaxPropertyEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData campValueResult = function.GetArg(0).GetValue(context);
        int campValue = campValueResult.IntValue;
        RecycleReturnData(campValueResult);

        FunctionReturnData propertyTypeResult = function.GetArg(1).GetValue(context);
        CharacterPropertyType propertyType = (CharacterPropertyType)propertyTypeResult.IntValue;
        RecycleReturnData(propertyTypeResult);

        // 取出所有角色战斗阵营列表
        int propertyValue = int.MinValue;
        BattleEntity needEntity = null;
        // The pooled list is released when the using scope ends at method exit, after the scan has
        // finished with it.
        using var pooledList = ListPool<BattleEntity>.Block(out var entityList);
        BattleManager.Instance.GetEntityList(campValue, entityList);

        foreach (BattleEntity entity in entityList)
        {
            if (!entity.IsAlive) continue;
            int curPropertyValue = entity.Chr.GetCurrentValue(propertyType);
            if (curPropertyValue > propertyValue)
            {
                propertyValue = curPropertyValue;
                needEntity = entity;
            }
        }

        funcResult.ObjectValue = needEntity;

        return funcResult;
    }

    /// <summary>
    /// Mirror of GetMaxPropertyEntity that keeps the lowest current value instead. Ties go to the
    /// first entity in list order, an entity at exactly int.MaxValue is never chosen, and the
    /// result is null when no entity is alive.
    /// </summary>
    private FunctionReturnData GetMinPropertyEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData campValueResult = function.GetArg(0).GetValue(context);
        int campValue = campValueResult.IntValue;
        RecycleReturnData(campValueResult);

        FunctionReturnData propertyTypeResult = function.GetArg(1).GetValue(context);
        CharacterPropertyType propertyType = (CharacterPropertyType)propertyTypeResult.IntValue;
        RecycleReturnData(propertyTypeResult);

        // 取出所有角色战斗阵营列表
        int propertyValue = int.MaxValue;
        BattleEntity needEntity = null;
        using var pooledList = ListPool<BattleEntity>.Block(out var entityList);
        BattleManager.Instance.GetEntityList(campValue, entityList);

        foreach (BattleEntity entity in entityList)
        {
            if (!entity.IsAlive) continue;
            int curPropertyValue = entity.Chr.GetCurrentValue(propertyType);
            if (curPropertyValue < propertyValue)
            {
                propertyValue = curPropertyValue;
                needEntity = entity;
            }
        }
        funcResult.ObjectValue = needEntity;

        return funcResult;
    }

    /// <summary>
    /// Left maps to FaceLeft and every other Forward value maps to FaceRight. When argument 0 is
    /// not a battle entity, the result is left untouched.
    /// </summary>
    private FunctionReturnData GetBattleEntityFace(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity != null)
        {
            //EntityForward为面向左右方向，而DirectionHoriz是中英文描述方向的枚举，两者非同一类型。
            funcResult.IntValue = entity.Forward == EntityForward.Left ? (int)DirectionHoriz.FaceLeft : (int)DirectionHoriz.FaceRight;
        }

        return funcResult;
    }

    /// <summary>
    /// Returns the team number of the battle entity in argument 0. A missing entity gives 0, which
    /// cannot be told apart from a real team 0.
    /// </summary>
    private FunctionReturnData GetBattleEntityTeam(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        var entity = arg0Result.ObjectValue as BattleEntity;
        RecycleReturnData(arg0Result);
        if (entity != null)
        {
            funcResult.IntValue = entity.Team;
        }
        else
        {
            funcResult.IntValue = 0;
        }

        return funcResult;
    }

    /// <summary>
    /// Assumes teams are numbered 0 and 1, so 1 - Team flips them: team 0 gives 1 and team 1 gives
    /// 0. A missing entity also yields 0, the same as the opposite of team 1.
    /// </summary>
    private FunctionReturnData GetBattleEntityOppositeTeam(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        var entity = arg0Result.ObjectValue as BattleEntity;
        RecycleReturnData(arg0Result);
        if (entity != null)
        {
            funcResult.IntValue = 1 - entity.Team;
        }
        else
        {
            funcResult.IntValue = 0;
        }

        return funcResult;
    }

    private FunctionReturnData GetItemDataAmount(CustomFunction function, Context context)
    {
        // The evaluated argument object itself is returned. Its IntValue is first read as the item
        // data ID and then overwritten with the amount, which is why it is not recycled.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(funcResult.IntValue);
        funcResult.IntValue = itemData != null ? itemData.Amount : 0;

        return funcResult;
    }

    /// <summary>
    /// Reuses the argument result the same way. ObjectValue becomes the item's InfoID, or an empty
    /// string when no item has that data ID, while IntValue still holds the data ID that was passed
    /// in.
    /// </summary>
    private FunctionReturnData GetItemDataInfoID(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(funcResult.IntValue);
        funcResult.ObjectValue = itemData != null ? itemData.InfoID : string.Empty;

        return funcResult;
    }

    // 回传装备道具镶嵌次数
    private FunctionReturnData GetItemEnchaseCount(CustomFunction function, Context context)
    {
        // The result keeps its initial value when the item or its enchase list is missing.
        // Otherwise it is the number of entries in the list.
        FunctionReturnData funcResult = GetReturnData();
        int itemDataID = GetArgIntValue(function, 0, context);

        ItemData itemData = ItemModel.Instance.GetItemDataByID(itemDataID);
        if (itemData?.EnchaseList != null)
        {
            funcResult.IntValue = itemData.EnchaseList.Count;
        }
        return funcResult;
    }

    // 回传Vault内道具数量
    private FunctionReturnData GetOwnedItemAmount(CustomFunction function, Context context)
    {
        // Argument 0 is an item info ID string. The argument result is reused as the return value,
        // so its ObjectValue still holds that ID after IntValue is set to the vault count.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string itemInfoID = funcResult.ObjectValue as string;
        funcResult.IntValue = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(itemInfoID, false);

        return funcResult;
    }

    // 回传Vault内道具数量(排除中毒检查)
    private FunctionReturnData GetOwnedItemAmountWithoutPoisoned(CustomFunction function, Context context)
    {
        // Identical to GetOwnedItemAmount except that true is passed as the second argument of
        // GetItemAmount.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string itemInfoID = funcResult.ObjectValue as string;
        funcResult.IntValue = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(itemInfoID, true);

        return funcResult;
    }

    // 回传Backpack内道具数量
    private FunctionReturnData GetBackpackItemAmount(CustomFunction function, Context context)
    {
        // Same pattern as the vault version but counts the Backpack inventory, passing false as
        // the second argument of GetItemAmount.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string itemInfoID = funcResult.ObjectValue as string;
        funcResult.IntValue = ItemModel.Instance.Inventory[InventoryType.Backpack].GetItemAmount(itemInfoID, false);

        return funcResult;
    }

    // 回传Backpack内道具数量(排除中毒检查)
    private FunctionReturnData GetBackpackItemAmountWithoutPoisoned(CustomFunction function, Context context)
    {
        // Backpack count with true passed to GetItemAmount, matching the vault variant above.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string itemInfoID = funcResult.ObjectValue as string;
        funcResult.IntValue = ItemModel.Instance.Inventory[InventoryType.Backpack].GetItemAmount(itemInfoID, true);

        return funcResult;
    }

    private FunctionReturnData GetItemWeight(CustomFunction function, Context context)
    {
        // Argument 0 is an item data ID. The reused result holds the item's Weight property,
        // fetched with true as the second flag, or 0 when the item does not exist.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(funcResult.IntValue);
        if (itemData != null)
        {
            funcResult.IntValue = itemData.GetProperty(ItemProperty.Weight, true);
        }
        else
        {
            funcResult.IntValue = 0;
        }
        return funcResult;
    }

    private FunctionReturnData GetSpareLoad(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        funcResult.IntValue = ItemModel.Instance.GetSpareLoad();
        return funcResult;
    }

    /// <summary>
    /// Argument 0 is an alliance ID. The result is left unchanged when no AllianceInfo matches it.
    /// </summary>
    private FunctionReturnData GetAllianceMoral(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string allianceID = GetArgObjectValue<string>(function, 0, context);
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(allianceID);
        if (allianceInfo != null)
        {
            funcResult.IntValue = allianceInfo.Moral;
        }
        return funcResult;
    }

    /// <summary>
    /// Argument 0 is the source item data ID and argument 1 is passed to CloneItemData as
    /// clonePossession. Argument 1 is evaluated only when the source item exists. The result is the
    /// new item's ID, or -1 when the source is missing.
    /// </summary>
    private FunctionReturnData ClonedItem(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        int oriDataID = GetArgIntValue(function, 0, context);
        ItemData oriItemData = ItemModel.Instance.GetItemDataByID(oriDataID);
        if (oriItemData != null)
        {
            bool clonePossession = GetArgBoolValue(function, 1, context);
            ItemData newItemData = ItemModel.Instance.CloneItemData(oriItemData, clonePossession);
            funcResult.IntValue = newItemData.ID;
        }
        else
        {
            funcResult.IntValue = -1;
        }
        return funcResult;
    }

    private FunctionReturnData GetMoney(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        funcResult.IntValue = ItemModel.Instance.GetMoney();
        return funcResult;
    }

    /// <summary>
    /// The int overload of Random.Range excludes its upper bound, so the result is one of 0 through
    /// 4.
    /// </summary>
    private FunctionReturnData GetRandomItemQuality(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        funcResult.IntValue = UnityEngine.Random.Range(0, 5);
        return funcResult;
    }

    /// <summary>
    /// Acts as a type filter. The entity ID from argument 0 comes back unchanged only when it names
    /// a Character map entity, and as an empty string otherwise.
    /// </summary>
    private FunctionReturnData GetChrEntityFromMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string);
        RecycleReturnData(arg0Result);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
        {
            funcResult.ObjectValue = entityData.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// The entity's InfoID is used as the point-store key. The result keeps its initial value when
    /// the entity or the store info is missing.
    /// </summary>
    private FunctionReturnData GetShopAccumulatePointID(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string entityID = (GetArgObjectValue<string>(function, 0, context));

        if (MapEntityModel.Instance.TryGetEntityData(entityID, out var entityData))
        {
            PointStoreInfo info = PointStoreModel.Instance.GetStoreInfo(entityData.InfoID);
            if (info != null)
            {
                funcResult.ObjectValue = info.AccumulatePointID;
            }
        }
        return funcResult;
    }

    /// <summary>
    /// Maps a character ID to the ID of its map entity. The entity must be a CharacterEntity, or
    /// the result is an empty string.
    /// </summary>
    private FunctionReturnData GetChrEntityFromCharacter(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        int chrID = arg0Result.IntValue;
        RecycleReturnData(arg0Result);

        var entityData = MapEntityModel.Instance.GetEntityByChrID(chrID) as CharacterEntity;
        if (entityData != null)
        {
            funcResult.ObjectValue = entityData.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// For a Corpse entity, returns the EntityID stored in its CorpseData target. Any other entity
    /// type, or a missing entity, gives an empty string.
    /// </summary>
    private FunctionReturnData GetEntityAssociatedWithCorpse(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string);
        RecycleReturnData(arg0Result);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.Corpse)
        {
            var targetData = entityData.GetTarget<CorpseData>();
            funcResult.ObjectValue = targetData.EntityID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Type filter like GetChrEntityFromMapEntity. It passes the ID back only for Corpse entities.
    /// </summary>
    private FunctionReturnData GetCorpseEntityFromMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string);
        RecycleReturnData(arg0Result);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.Corpse)
        {
            funcResult.ObjectValue = entityData.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// The entity must be a CorpseEntity. When it is missing or has no CorpseData target, the value
    /// falls back to 3.
    /// </summary>
    private FunctionReturnData GetCorpseDecayValue(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        var entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string) as CorpseEntity;
        RecycleReturnData(arg0Result);

        if (entityData != null)
        {
            var targetData = entityData.GetTarget<CorpseData>();
            funcResult.IntValue = targetData != null ? targetData.Decaying : 3;
        }
        else
        {
            funcResult.IntValue = 3;
        }

        return funcResult;
    }

    /// <summary>
    /// Performs the same Character-type filter as GetChrEntityFromMapEntity.
    /// </summary>
    private FunctionReturnData GetMapEntityFromCharacterEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string);
        RecycleReturnData(arg0Result);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
        {
            funcResult.ObjectValue = entityData.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Type filter that passes the ID back only for Item map entities, and returns an empty string
    /// otherwise.
    /// </summary>
    private FunctionReturnData GetItemEntityFromMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string);
        RecycleReturnData(arg0Result);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.Item)
        {
            funcResult.ObjectValue = entityData.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Type filter that passes the ID back only for EnvironmentObj map entities, and returns an
    /// empty string otherwise.
    /// </summary>
    private FunctionReturnData GetEnvEntityFromMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        FunctionReturnData arg0Result = function.GetArg(0).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(arg0Result.ObjectValue as string);
        RecycleReturnData(arg0Result);

        if (entityData != null && entityData.GetEntityType() == MapEntityType.EnvironmentObj)
        {
            funcResult.ObjectValue = entityData.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Returns the ID of the entity currently being interacted with only when it is a Character,
    /// and an empty string otherwise.
    /// </summary>
    private FunctionReturnData GetInteractingCharacterEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        if (MapModel.Instance.InteractingEntity != null
            && MapModel.Instance.InteractingEntity.GetEntityType() == MapEntityType.Character)
        {
            funcResult.ObjectValue = MapModel.Instance.InteractingEntity.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }
        return funcResult;
    }

    /// <summary>
    /// Returns the current interacting entity's ID whatever its type, or an empty string when there
    /// is none.
    /// </summary>
    private FunctionReturnData GetInteractingEntity(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        if (MapModel.Instance.InteractingEntity != null)
        {
            funcResult.ObjectValue = MapModel.Instance.InteractingEntity.ID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }
        return funcResult;
    }

    private FunctionReturnData GetMarkedMapRegion(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string[] temporaryMarkedPositions = MapModel.Instance.GetTemporaryMarkedPosition();
        StringBuilder sb = Util.GetStringBuilder();
        // Joins the first two elements of the marked-position array as location/region, so the
        // array must hold at least two entries.
        sb.Append(temporaryMarkedPositions[0]).Append("/").Append(temporaryMarkedPositions[1]);
        funcResult.ObjectValue = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return funcResult;
    }

    private FunctionReturnData GetPlayerMapRegion(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        // Builds the player's current position as location/region from the stored user data.
        string locationID = MapModel.Instance.mUserData.LocationID;
        string regionID = MapModel.Instance.mUserData.RegionID;
        StringBuilder sb = Util.GetStringBuilder();
        sb.Append(locationID).Append("/").Append(regionID);
        funcResult.ObjectValue = sb.ToString();
        Util.RecycleStringBuiler(sb);

        return funcResult;
    }

    /// <summary>
    /// Passes argument 0 through when it is a non-empty string. Otherwise the result is left
    /// unchanged.
    /// </summary>
    private FunctionReturnData GetEntityID(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string entityID = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(entityID))
        {
            funcResult.ObjectValue = entityID;
        }

        return funcResult;
    }

    private FunctionReturnData GetPlayerRegionID(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        // Returns only the region part, with no location prefix, unlike GetPlayerMapRegion.
        funcResult.ObjectValue = MapModel.Instance.mUserData.RegionID;

        return funcResult;
    }

    /// <summary>
    /// Argument 0 is read as a map ID. Returns mapID/regionID for a region picked at random from
    /// GetRandomRegionIDList. The result is null when the map is unknown or the list is empty.
    /// </summary>
    private FunctionReturnData GetRandomMapRegion(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        FunctionReturnData regionIDResult = function.GetArg(0).GetValue(context);
        string mapID = regionIDResult.ObjectValue as string;

        MapInfo mapInfo = MapModel.Instance.GetMapInfo(mapID);
        funcResult.ObjectValue = null;
        if (mapInfo != null)
        {
            using var pooledList2 = ListPool<string>.Block(out var regionIDList);
            MapModel.Instance.GetRandomRegionIDList(mapID, regionIDList);
            if (regionIDList.Count > 0)
            {
                string regionID = regionIDList.GetRandomValue();
                StringBuilder sb = Util.GetStringBuilder();
                sb.Append(mapID).Append("/").Append(regionID);
                funcResult.ObjectValue = sb.ToString();
                Util.RecycleStringBuiler(sb);
            }
        }

        return funcResult;
    }

    private FunctionReturnData GetLastPlayerMapRegion(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string lastLocationID = MapModel.Instance.mUserData.LastLocationID;
        string lastRegionID = MapModel.Instance.mUserData.LastRegionID;

        // Both parts must be non-empty, otherwise the result is an empty string rather than a
        // half-built position like "loc/".
        if (!string.IsNullOrEmpty(lastLocationID) && !string.IsNullOrEmpty(lastRegionID))
        {
            StringBuilder sb = Util.GetStringBuilder();
            sb.Append(lastLocationID).Append("/").Append(lastRegionID);
            funcResult.ObjectValue = sb.ToString();
            Util.RecycleStringBuiler(sb);
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Argument 0 is a location/region string. The result stays null when the string does not
    /// split, the region is unknown, or no exit qualifies.
    /// </summary>
    private FunctionReturnData GetRandomMapRegionAdjoin(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        funcResult.ObjectValue = null;
        FunctionReturnData regionIDResult = function.GetArg(0).GetValue(context);
        string regionID = regionIDResult.ObjectValue as string;
        RecycleReturnData(regionIDResult);

        if (TrySplitMapRegion(regionID, out var mapID, out var regionIDStr))
        {
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(mapID, regionIDStr);
            if (regionInfo != null)
            {


                using var pooledList = ListPool<ExitInfo>.Block(out var exitInfoList);
                // Only Normal exits without a trigger ID are collected, and one of them is picked
                // at random. The returned position is that exit's destination LocationID/RegionID,
                // not the starting region.
                foreach (ExitInfo exitInfo in regionInfo.ExitInfoList)
                {
                    // 不自动移动时没有触发发点的Exit才算相邻区域
                    if (exitInfo.Type == ExitType.Normal && string.IsNullOrEmpty(exitInfo.TriggerID))
                    {
                        exitInfoList.Add(exitInfo);
                    }
                }

                if (exitInfoList.Count > 0)
                {
                    ExitInfo exitInfo = exitInfoList.GetRandomValue();
                    StringBuilder sb = Util.GetStringBuilder();
                    sb.Append(exitInfo.LocationID).Append("/").Append(exitInfo.RegionID);
                    funcResult.ObjectValue = sb.ToString();
                    Util.RecycleStringBuiler(sb);
                }
            }
        }

        return funcResult;
    }

    /// <summary>
    /// Argument 0 is an item data ID. Both the TreasureLocation and TreasureRegion custom strings
    /// must be present, and they are joined through the "{0}/{1}" format into a location/region
    /// string.
    /// </summary>
    private FunctionReturnData GetTreasureMapPosition(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        int itemID = GetArgIntValue(function, 0, context);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
        if (itemData != null)
        {
            if (itemData.TryGetCustomStringValue(ItemStringValueType.TreasureLocation, out string locationID)
                && itemData.TryGetCustomStringValue(ItemStringValueType.TreasureRegion, out string regionID))
            {
                funcResult.ObjectValue = Singleton<LocalizationManager>.Instance.Format(
                    "{0}/{1}", locationID, regionID);
            }
        }
        return funcResult;
    }

    private FunctionReturnData GetEntityMapRegion(CustomFunction function, Context context)
    {
        // Reuses the argument result. The entity ID string in ObjectValue is replaced by the
        // entity's current location/region, or by an empty string when the entity is unknown.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string entityID = funcResult.ObjectValue as string;

        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null)
        {
            StringBuilder sb = Util.GetStringBuilder();
            funcResult.ObjectValue = sb.Append(entityData.LocationID).Append("/").Append(entityData.RegionID).ToString();
            Util.RecycleStringBuiler(sb);
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    private FunctionReturnData EntityOriginRegion(CustomFunction function, Context context)
    {
        // Same as GetEntityMapRegion but uses the entity's origin location and region instead of
        // its current ones.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string entityID = funcResult.ObjectValue as string;

        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null)
        {
            StringBuilder sb = Util.GetStringBuilder();
            funcResult.ObjectValue = sb.Append(entityData.OriginLocationID).Append("/").Append(entityData.OriginRegionID).ToString();
            Util.RecycleStringBuiler(sb);
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Returns the number of entity IDs listed for the region, or 0 for an unknown region. When the
    /// location/region string cannot be split, the result is left unchanged.
    /// </summary>
    private FunctionReturnData GetRegionEntityAmount(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();

        string regionID = GetArgObjectValue<string>(function, 0, context);
        if (TrySplitMapRegion(regionID, out var locationID, out var regionIDStr))
        {
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(locationID, regionIDStr);
            if (regionInfo != null)
            {
                funcResult.IntValue = regionInfo.EntityIDList.Count;
            }
            else
            {
                funcResult.IntValue = 0;
            }
        }

        return funcResult;
    }

    private FunctionReturnData GetRegionSpecificEntityAmount(CustomFunction function, Context context)
    {
        // Argument 0 (a location/region string) is reused as the return value, and argument 1 is
        // an entity InfoID. The amount is always written, so it is 0 on any failed lookup.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);

        FunctionReturnData entityInfoIDResult = function.GetArg(1).GetValue(context);
        string regionID = funcResult.ObjectValue as string;
        string entityInfoID = entityInfoIDResult.ObjectValue as string;
        RecycleReturnData(entityInfoIDResult);

        int amount = 0;
        if (TrySplitMapRegion(regionID, out var locationID, out var regionIDStr))
        {
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(locationID, regionIDStr);
            if (regionInfo != null)
            {
                foreach (string entityID in regionInfo.EntityIDList)
                {
                    MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
                    // Each listed entity ID is expected to resolve to entity data, because InfoID
                    // is read without a null check.
                    if (entityData.InfoID.Equals(entityInfoID))
                    {
                        if (entityData.GetEntityType() == MapEntityType.Item)
                        {
                            // 道具特例，计算数量有几个计算Amount的数量
                            ItemData itemData = entityData.GetTarget<ItemData>();
                            // Item entities add their stack Amount, while other entities add 1
                            // each. For example, two matching item stacks of 3 and 5 give 8.
                            amount += itemData.Amount;
                        }
                        else
                        {
                            amount++;
                        }
                    }
                }
            }
        }

        funcResult.IntValue = amount;

        return funcResult;
    }

    /// <summary>
    /// Despite the variable name, argument 0 is looked up as a map entity ID, and argument 1 is an
    /// item InfoID. The method sums the Amount of every matching item in that entity's backpack
    /// list.
    /// </summary>
    private FunctionReturnData GetEnvObjSpecificItemAmount(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);

        FunctionReturnData itemIDResult = function.GetArg(1).GetValue(context);
        string regionID = funcResult.ObjectValue as string;
        string itemID = itemIDResult.ObjectValue as string;
        RecycleReturnData(itemIDResult);

        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(regionID);
        List<int> dataList = entityData.GetBackpackList(true);

        int amount = 0;
        if (dataList != null)
        {
            // Iterates backwards so that RemoveAt, which prunes IDs with no ItemData, does not
            // shift unvisited entries. As a side effect, the list returned by GetBackpackList
            // loses those dangling IDs.
            for (int i = dataList.Count - 1; i >= 0; i--)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(dataList[i]);
                if (itemData == null)
                {
                    dataList.RemoveAt(i);
                    continue;
                }

                if (itemData.InfoID.Equals(itemID))
                {
                    int itemAmount = itemData.Amount;
                    amount += itemAmount;
                }
            }
        }

        funcResult.IntValue = amount;

        return funcResult;
    }

    /// <summary>
    /// Arguments are read out of order: 1 is the item data ID, 2 the target entity ID, and 0 the
    /// amount, which is evaluated only after both lookups succeed. The item moves from the Vault
    /// into the entity's backpack list, and the method always returns null.
    /// </summary>
    private FunctionReturnData MoveItemToEntityBackpack(CustomFunction function, Context context)
    {
        FunctionReturnData itemIDResult = function.GetArg(1).GetValue(context);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(itemIDResult.IntValue);
        RecycleReturnData(itemIDResult);
        if (itemData == null)
        {
            return null;
        }

        FunctionReturnData entityIDResult = function.GetArg(2).GetValue(context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityIDResult.ObjectValue as string);
        RecycleReturnData(entityIDResult);
        if (entityData == null)
        {
            return null;
        }

        // 先检查数量
        FunctionReturnData amountResult = function.GetArg(0).GetValue(context);
        // Clamps the requested amount to between 1 and the stack size. For example, 0 becomes 1,
        // and 10 against a stack of 4 becomes 4.
        int amount = Mathf.Clamp(amountResult.IntValue, 1, itemData.Amount);
        RecycleReturnData(amountResult);
        // The move also requires the item's info entry to exist and the entity to have a backpack
        // list.
        if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
        {
            List<int> dataList = entityData.GetBackpackList(false);
            if (dataList != null)
            {
                ItemModel.Instance.Inventory.MoveInventoryItemTo(itemData, amount, InventoryType.Vault, dataList, true);
            }
        }

        return null;
    }

    /// <summary>
    /// Argument 0 is the source entity, argument 2 the item data ID and argument 1 the amount. The
    /// item must already be listed in that entity's backpack. The amount is passed to
    /// MoveItemToInventory unclamped, and the method always returns null.
    /// </summary>
    private FunctionReturnData MoveItemToPlayerBackpack(CustomFunction function, Context context)
    {
        string entityID = GetArgObjectValue<string>(function, 0, context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData == null)
        {
            return null;
        }

        List<int> dataList = entityData.GetBackpackList(true);
        if (dataList == null)
        {
            return null;
        }

        int itemDataID = GetArgIntValue(function, 2, context);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(itemDataID);
        if (itemData == null || dataList.Contains(itemData.ID) == false)
        {
            return null;
        }
        int amount = GetArgIntValue(function, 1, context);
        ItemModel.Instance.Inventory.MoveItemToInventory(itemData, amount, dataList, InventoryType.Backpack);
        return null;
    }

    /// <summary>
    /// Moves the entity named by argument 0 with MoveEntityToRandomCity and returns null. An
    /// unknown entity ID does nothing.
    /// </summary>
    private FunctionReturnData MoveToMainCity(CustomFunction function, Context context)
    {
        string entityID = GetArgObjectValue<string>(function, 0, context);
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null)
        {
            MapModel.Instance.MoveEntityToRandomCity(entityData, false);
        }

        return null;
    }

    private FunctionReturnData GetMapFromMapRegion(CustomFunction function, Context context)
    {
        // Reuses the argument result and replaces the location/region string with just its
        // location part, or with an empty string when it does not split.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        string regionID = funcResult.ObjectValue as string;
        if (TrySplitMapRegion(regionID, out var mapID, out _))
        {
            funcResult.ObjectValue = mapID;
        }
        else
        {
            funcResult.ObjectValue = string.Empty;
        }

        return funcResult;
    }

    /// <summary>
    /// Argument 0 is a location/region string and argument 1 a direction int, which is read only
    /// after the region is found. Returns the destination of the passable exit in that direction as
    /// location/region. The result is left unchanged when the string does not split, the region is
    /// unknown, or no passable exit exists.
    /// </summary>
    private FunctionReturnData GetNeighbourRegion(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string regionID = GetArgObjectValue<string>(function, 0, context);
        if (TrySplitMapRegion(regionID, out var mapID, out var tempRegionID))
        {
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(mapID, tempRegionID);
            if (regionInfo == null)
            {
                return funcResult;
            }

            int direction = GetArgIntValue(function, 1, context);

            ExitInfo exitInfo = regionInfo.GetPassableExitInfo(direction, null);
            if (exitInfo == null)
            {
                return funcResult;
            }

            StringBuilder sb = Util.GetStringBuilder();
            sb.Append(exitInfo.LocationID).Append("/").Append(exitInfo.RegionID);
            funcResult.ObjectValue = sb.ToString();
            Util.RecycleStringBuiler(sb);
        }
        return funcResult;
    }

    private FunctionReturnData BuildingAmount(CustomFunction function, Context context)
    {
        // Reuses the argument result. Its IntValue holds a building type and is replaced by the
        // count of buildings of that type whose status is Finished.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        int buildType = funcResult.IntValue;
        funcResult.IntValue = BuildingModel.Instance.GetBuildingCount(buildType, CityBuildStatus.Finished);
        return funcResult;
    }

    private FunctionReturnData DiscipleAmount(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        // Returns the value of CharacterModel.GetPlayerChrAmount.
        funcResult.IntValue = CharacterModel.Instance.GetPlayerChrAmount();
        return funcResult;
    }

    private FunctionReturnData InjuryProgress(CustomFunction function, Context context)
    {
        // The reused argument's IntValue is zeroed first, but its ObjectValue is still read as the
        // battle entity. The result is 0 unless the entity, its character and the injury in
        // argument 1 all exist.
        FunctionReturnData funcResult = function.GetArg(0).GetValue(context);
        funcResult.IntValue = 0;

        var entity = funcResult.ObjectValue as BattleEntity;
        if (entity?.Chr != null)
        {
            FunctionReturnData injuryIDResult = function.GetArg(1).GetValue(context);
            var injuryID = injuryIDResult.ObjectValue as string;
            RecycleReturnData(injuryIDResult);

            InjuryData injuryData = entity.Chr.GetInjuryData(injuryID);
            if (injuryData != null)
            {
                funcResult.IntValue = injuryData.Progress;
            }
        }

        return funcResult;
    }

    private FunctionReturnData GetCurRandomQuest(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        // Takes no arguments and reads the quest from the context's TriggerRandomQuest slot.
        funcResult.ObjectValue = context.GetObjectArg<RandomQuestData>(ContextArgType.TriggerRandomQuest);
        return funcResult;
    }

    /// <summary>
    /// 获取某NPC的随机任务(没有未结束任务时返回NULL)
    /// </summary>
    private FunctionReturnData GetEntityRandomQuest(CustomFunction function, Context context)
    {
        FunctionReturnData funcResult = GetReturnData();
        string entityID = GetArgObjectValue<string>(function, 0, context);
        // Argument 0 is a map entity ID. The lookup result is stored as it is, without any checks.
        RandomQuestData questData = RandomQuestModel.Instance.GetQuestDataByEntityID(entityID);
        funcResult.ObjectValue = questData;
        return funcResult;
    }

    #endregion
}

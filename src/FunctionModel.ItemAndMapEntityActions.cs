/*
 * Implements condition and action handlers on FunctionModel for modifiers, battle entities, cached
 * values, items, alliances, disciples and map entities. Each handler takes a CustomFunction and a
 * Context and evaluates its arguments by index. Pooled FunctionReturnData is handed back through
 * RecycleReturnData once its value has been copied out. Condition handlers fill a pooled result
 * from GetReturnData with a BoolValue, most of them as "observed fact == bool argument", so a
 * single argument picks the polarity. Action handlers change model singletons and return null.
 * Flagged map entities get the same mod-ID prefix when they are created and when they are removed,
 * so both sides compare the same flag string.
 */
using System;
using System.Linq;
using Custom;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region Modifier
    
    /// <summary>
    /// Condition on a modifier definition rather than a live entity. Arguments: 0 is the modifier
    /// ID string, 1 is the expected bool, and 2 is the ModifierState as an int. If no modifier
    /// matches, arguments 1 and 2 are never evaluated and BoolValue stays as GetReturnData supplied
    /// it.
    /// </summary>
    private FunctionReturnData CheckModifierInfoStateAvoid(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        // The modifier ID is copied out before the data is recycled, so the same local can be
        // reused for the next argument.
        FunctionReturnData modifierArg = function.GetArg(0).GetValue(context);
        ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifierArg.StringValue);
        RecycleReturnData(modifierArg);
        if (modifierInfo != null)
        {
            modifierArg = function.GetArg(1).GetValue(context);
            bool check = modifierArg.BoolValue;
            RecycleReturnData(modifierArg);
            modifierArg = function.GetArg(2).GetValue(context);
            ModifierState state = (ModifierState)modifierArg.IntValue;
            RecycleReturnData(modifierArg);
            // Example: if the modifier avoids the state and argument 1 is true, the result is
            // true; if argument 1 is false, the same modifier gives false.
            result.BoolValue = modifierInfo.IsStateAvoided(state) == check;
        }
        return result;
    }
    
    /// <summary>
    /// Arguments are read in the order 0, 2, 1: two IDs and then the polarity flag.
    /// </summary>
    private FunctionReturnData CompareModifierInfo(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        string modID = GetArgObjectValue<string>(function, 0, context);
        string checkID = GetArgObjectValue<string>(function, 2, context);
        bool checkNot = GetArgBoolValue(function, 1, context);
        
        // The static string.Equals treats two null IDs as equal. Example: "a" vs "a" with argument
        // 1 true gives true, while "a" vs "b" needs argument 1 false to give true.
        result.BoolValue = string.Equals(modID, checkID) == checkNot;
        return result;
    }
    
    /// <summary>
    /// Checks whether a state is effective on the character behind a BattleEntity. Arguments: 0 is
    /// the entity, 1 is the polarity, and 2 is the ModifierState as an int. All three are evaluated
    /// before the null check.
    /// </summary>
    private FunctionReturnData CheckModifierState(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        FunctionReturnData entityArg = function.GetArg(0).GetValue(context);
        // A non-BattleEntity object or a null object becomes null here and falls through to the
        // missing-entity branch.
        var battleEntity = entityArg.ObjectValue as BattleEntity;
        RecycleReturnData(entityArg);
        
        entityArg = function.GetArg(1).GetValue(context);
        bool stateNot = entityArg.BoolValue;
        RecycleReturnData(entityArg);
        
        entityArg = function.GetArg(2).GetValue(context);
        ModifierState state = (ModifierState)entityArg.IntValue;
        RecycleReturnData(entityArg);
        
        // Both the entity and its Chr must exist; a missing character counts as "state not
        // effective".
        if (battleEntity?.Chr != null)
        {
            result.BoolValue = battleEntity.Chr.IsStateEffective(state) == stateNot;
        }
        else
        {
            result.BoolValue = !stateNot;
        }
        
        return result;
    }

    /// <summary>
    /// Has the same argument layout and missing-entity rule as CheckModifierState, but asks the
    /// character whether it holds the state through ContainModifierState rather than whether the
    /// state is effective.
    /// </summary>
    private FunctionReturnData ContainModifierState(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        FunctionReturnData entityArg = function.GetArg(0).GetValue(context);
        var battleEntity = entityArg.ObjectValue as BattleEntity;
        RecycleReturnData(entityArg);
        
        entityArg = function.GetArg(1).GetValue(context);
        bool stateNot = entityArg.BoolValue;
        RecycleReturnData(entityArg);
        
        entityArg = function.GetArg(2).GetValue(context);
        ModifierState state = (ModifierState)entityArg.IntValue;
        RecycleReturnData(entityArg);

        if (battleEntity?.Chr != null)
        {
            result.BoolValue = battleEntity.Chr.ContainModifierState(state) == stateNot;
        }
        else
        {
            // A missing entity or character counts as not containing the state, so the result is
            // simply the inverse of argument 1.
            result.BoolValue = !stateNot;
        }

        return result;
    }
    
    /// <summary>
    /// Has the same layout as the two handlers above, but tests IsStateAvoid on the character; a
    /// missing entity counts as not avoiding the state.
    /// </summary>
    private FunctionReturnData CheckModifierStateAvoid(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        FunctionReturnData entityArg = function.GetArg(0).GetValue(context);
        var battleEntity = entityArg.ObjectValue as BattleEntity;
        RecycleReturnData(entityArg);
        
        entityArg = function.GetArg(1).GetValue(context);
        bool stateNot = entityArg.BoolValue;
        RecycleReturnData(entityArg);
        
        entityArg = function.GetArg(2).GetValue(context);
        ModifierState state = (ModifierState)entityArg.IntValue;
        RecycleReturnData(entityArg);
        
        if (battleEntity?.Chr != null)
        {
            result.BoolValue = battleEntity.Chr.IsStateAvoid(state) == stateNot;
        }
        else
        {
            result.BoolValue = !stateNot;
        }

        return result;
    }
    
    #endregion

    #region Character

    /// <summary>
    /// Condition on the entity's DisableRest flag. Argument 0 is the BattleEntity and argument 1 is
    /// the bool to compare against.
    /// </summary>
    private FunctionReturnData GetBattleEntityRestAIState(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        bool isActive = GetArgBoolValue(function, 1, context);
        
        // A null entity always gives false, whatever argument 1 says. Otherwise the result is true
        // when DisableRest differs from argument 1; for example, DisableRest false with argument 1
        // true gives true.
        result.BoolValue = (entity != null && !(entity.DisableRest == isActive));
        return result;
    }
    
    #endregion

    #region Map

    /// <summary>
    /// Tests whether MapEntityModel knows the entity ID in argument 0. Argument 1 says whether
    /// existence or absence is the wanted outcome.
    /// </summary>
    private FunctionReturnData ValidateMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        string entityID = GetArgObjectValue<string>(function, 0, context);
        bool isActive = GetArgBoolValue(function, 1, context);
        
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
        // Example: a missing entity with argument 1 false gives true, and a missing entity with
        // argument 1 true gives false.
        result.BoolValue = (entityData != null) == isActive;
        
        return result;
    }
    
    #endregion

    #region Battle

    /// <summary>
    /// Argument 1 true asks for a non-null BattleEntity; argument 1 false asks for a null one,
    /// which includes an argument that is not a BattleEntity at all.
    /// </summary>
    private FunctionReturnData ValidateBattleEntity(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        bool isActive = GetArgBoolValue(function, 1, context);
        result.BoolValue = (entity != null) == isActive;
        return result;
    }
    
    #endregion
    
    #region Game Cache

    /// <summary>
    /// Stores argument 1 in the context's cache under the int key from argument 0, so later
    /// functions running with the same Context can read it. It always reports true.
    /// </summary>
    private FunctionReturnData CacheObjCondition(CustomFunction function, Context context)
    {
        // This pooled data is not recycled; it is reused as the returned result after its key has
        // been read.
        FunctionReturnData tempArg = function.GetArg(0).GetValue(context);
        int key = tempArg.IntValue;
        
        FunctionReturnData valueArg = function.GetArg(1).GetValue(context);
        // The stored value keeps its runtime type. Any ReturnType other than the four listed
        // stores nothing, but the handler still returns true.
        switch (valueArg.ReturnType)
        {
            case FunctionReturnType.Object:
                context.CacheObj(key, valueArg.ObjectValue);
                break;
            case FunctionReturnType.Int:
                context.CacheObj(key, valueArg.IntValue);
                break;
            case FunctionReturnType.Float:
                context.CacheObj(key, valueArg.FloatValue);
                break;
            case FunctionReturnType.Bool:
                context.CacheObj(key, valueArg.BoolValue);
                break;
        }
        
        RecycleReturnData(valueArg);
        tempArg.BoolValue = true;
        return tempArg;
    }
    
    /// <summary>
    /// Same as CacheObjCondition, except that argument 0 is read through StringValue and used as a
    /// string key in the context cache.
    /// </summary>
    private FunctionReturnData CacheObjConditionWithStringKey(CustomFunction function, Context context)
    {
        FunctionReturnData tempArg = function.GetArg(0).GetValue(context);
        string key = tempArg.StringValue;
        
        FunctionReturnData valueArg = function.GetArg(1).GetValue(context);
        switch (valueArg.ReturnType)
        {
            case FunctionReturnType.Object:
                context.CacheObj(key, valueArg.ObjectValue);
                break;
            case FunctionReturnType.Int:
                context.CacheObj(key, valueArg.IntValue);
                break;
            case FunctionReturnType.Float:
                context.CacheObj(key, valueArg.FloatValue);
                break;
            case FunctionReturnType.Bool:
                context.CacheObj(key, valueArg.BoolValue);
                break;
        }
        
        RecycleReturnData(valueArg);
        tempArg.BoolValue = true;
        return tempArg;
    }
    
    /// <summary>
    /// Caches into the TriggerModel singleton instead of the Context, so the value outlives the
    /// current context. Argument 0 is the key, read as an object cast to string.
    /// </summary>
    private FunctionReturnData CacheGlobalObjCondition(CustomFunction function, Context context)
    {
        FunctionReturnData keyArg = function.GetArg(0).GetValue(context);
        // If argument 0 does not hold a string object, the key becomes null and is passed to
        // CacheObj unchanged.
        string key = keyArg.ObjectValue as string;
        
        FunctionReturnData valueArg = function.GetArg(1).GetValue(context);
        switch (valueArg.ReturnType)
        {
            case FunctionReturnType.Object:
                SingletonMonoBehaviour<TriggerModel>.Instance.CacheObj(key, valueArg.ObjectValue);
                break;
            case FunctionReturnType.Int:
                SingletonMonoBehaviour<TriggerModel>.Instance.CacheObj(key, valueArg.IntValue);
                break;
            case FunctionReturnType.Float:
                SingletonMonoBehaviour<TriggerModel>.Instance.CacheObj(key, valueArg.FloatValue);
                break;
            case FunctionReturnType.Bool:
                SingletonMonoBehaviour<TriggerModel>.Instance.CacheObj(key, valueArg.BoolValue);
                break;
        }
        
        RecycleReturnData(valueArg);
        // As in the context variants, the key's pooled data becomes the true result instead of
        // being recycled.
        keyArg.BoolValue = true;
        return keyArg;
    }
    
    #endregion
    
    #region Item
    
    /// <summary>
    /// Action that enchases an item info onto an existing item. Argument 0 is the runtime item data
    /// ID and argument 1 is the info ID of the piece to enchase.
    /// </summary>
    private FunctionReturnData AddItemEnchase(CustomFunction function, Context context)
    {
        int dataID = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(dataID);
        // An unknown data ID passes a null InfoID to TryGetItemInfo. Only a weapon base item
        // continues.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo)
            && itemInfo.IsWeapon())
        {
            // Argument 1 is evaluated only after the base item has passed the weapon check.
            string extraInfoID = GetArgObjectValue<string>(function, 1, context);
            // The extra item must carry the Enchase attribute; otherwise nothing changes and no
            // error is raised.
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(extraInfoID, out ItemInfo extraItemInfo)
                && extraItemInfo.CheckAttributes(ItemInfoAttributes.Enchase))
            {
                itemData.EnchaseItem(extraInfoID);
            }
        }
        
        return null;
    }

    /// <summary>
    /// Clears every enchased entry from the item with data ID argument 0. An unknown ID, or an item
    /// whose EnchaseList is null, is left alone.
    /// </summary>
    private FunctionReturnData ClearItemEnchaseList(CustomFunction function, Context context)
    {
        int dataID = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(dataID);
        if (itemData != null)
        {
            itemData.EnchaseList?.Clear();
        }
        
        return null;
    }
    
    /// <summary>
    /// Calls Collect(false) on the item info named by argument 0. An unknown info ID does nothing.
    /// </summary>
    private FunctionReturnData CollectItemInfo(CustomFunction function, Context context)
    {
        string infoID = GetArgObjectValue<string>(function, 0, context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out ItemInfo itemInfo))
        {
            itemInfo.Collect(false);
        }
        
        return null;
    }
    
    /// <summary>
    /// Adds new backpack items by info ID. Arguments: 0 is the amount, 1 is the info ID, and 2 is
    /// the expiry days. Gain messages use MsgShowType.All.
    /// </summary>
    private FunctionReturnData CreateBackpackItem(CustomFunction function, Context context)
    {
        FunctionReturnData amountParam = function.GetArg(0).GetValue(context);
        int amount = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(1).GetValue(context);
        // An info ID argument that is not a string becomes null and is passed to AddItem as null.
        string infoID = amountParam.ObjectValue as string;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(2).GetValue(context);
        int expireDays = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, infoID, amount, expireDays, MsgShowType.All);
        return null;
    }
    
    /// <summary>
    /// Puts copies of an existing item into the backpack. Arguments: 0 is the amount, 1 is the
    /// source data ID, and 2 is excludeEnchase. An amount of exactly 0 returns before any other
    /// argument is evaluated.
    /// </summary>
    private FunctionReturnData CreateBackpackItemFromItem(CustomFunction function, Context context)
    {
        int amount = GetArgIntValue(function, 0, context);
        if (amount == 0)
        {
            return null;
        }
        
        int dataID = GetArgIntValue(function, 1, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(dataID);
        
        // The pooled list is returned to ListPool when the using block ends, including on early
        // exits from the block.
        using (ListPool<ItemData>.Block(out var itemList))
        {
            bool excludeEnchase = GetArgBoolValue(function, 2, context);
            // CloneItemData fills itemList with the copies. Their Amount values are what get
            // added, not the raw amount argument.
            SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(itemData, amount, excludeEnchase, itemList);
            if (itemList.Count > 0)
            {
                foreach (ItemData item in itemList)
                {
                    // Each copy is added silently with MsgShowType.None, so several copies do not
                    // produce several messages.
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, item, item.Amount, MsgShowType.None);
                }
                
                //如果是在飞航时获得物品, 附加获得道具的提示信息
                if (MapModel.IsTraveling)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo);
                    // One combined gain message is shown with the source item and the requested
                    // amount. It is shown only while MapModel.IsTraveling is set; otherwise the
                    // gain stays silent.
                    SingletonMonoBehaviour<ItemModel>.Instance.ShowItemGainMessage(InventoryType.Backpack, MsgShowType.All, itemInfo, itemData, amount);
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Vault counterpart of CreateBackpackItemFromItem. Arguments: 0 is the amount, 1 is the source
    /// data ID, 2 is the record flag, and 3 is excludeEnchase. Argument 3 is evaluated before
    /// argument 2.
    /// </summary>
    private FunctionReturnData CreateInventoryItemFromItem(CustomFunction function, Context context)
    {
        int amount = GetArgIntValue(function, 0, context);
        if (amount == 0)
        {
            return null;
        }
        
        int dataID = GetArgIntValue(function, 1, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(dataID);
        
        using (ListPool<ItemData>.Block(out var itemList))
        {
            bool excludeEnchase = GetArgBoolValue(function, 3, context);
            SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(itemData, amount, excludeEnchase, itemList);
            if (itemList.Count > 0)
            {
                foreach (ItemData item in itemList)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, item, item.Amount, MsgShowType.None);
                }
                
                // The record flag is evaluated only when cloning produced at least one item.
                bool record = GetArgBoolValue(function, 2, context);
                if (record)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo);
                    // When requested, a single Record-type message for the whole amount follows
                    // the silent per-copy adds.
                    SingletonMonoBehaviour<ItemModel>.Instance.ShowItemGainMessage(InventoryType.Vault, MsgShowType.Record, itemInfo, itemData, amount);
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Same arguments as CreateBackpackItem (amount, info ID, expiry days), but goes through
    /// TryAddBackpackItem. Its result is ignored, and no message type is passed here.
    /// </summary>
    private FunctionReturnData TryCreateBackpackItem(CustomFunction function, Context context)
    {
        FunctionReturnData amountParam = function.GetArg(0).GetValue(context);
        int amount = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(1).GetValue(context);
        string infoID = amountParam.ObjectValue as string;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(2).GetValue(context);
        int expireDays = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.TryAddBackpackItem(infoID, amount, expireDays);
        return null;
    }
    
    /// <summary>
    /// Consumes an amount of a backpack item by info ID, showing float text. Argument 0 is the
    /// amount and argument 1 is the info ID.
    /// </summary>
    private FunctionReturnData RemoveBackpackItem(CustomFunction function, Context context)
    {
        FunctionReturnData amountParam = function.GetArg(0).GetValue(context);
        int amount = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(1).GetValue(context);
        string infoID = amountParam.ObjectValue as string;
        RecycleReturnData(amountParam);
        // The fourth argument here is false; RemoveBackpackItemWithoutPoisoned below is identical
        // except that it passes true.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, infoID, amount, false, MsgShowType.FloatText);
        return null;
    }
    
    /// <summary>
    /// Same as RemoveBackpackItem, but passes true as the fourth ConsumeItemByInfoID argument.
    /// </summary>
    private FunctionReturnData RemoveBackpackItemWithoutPoisoned(CustomFunction function, Context context)
    {
        FunctionReturnData amountParam = function.GetArg(0).GetValue(context);
        int amount = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(1).GetValue(context);
        string infoID = amountParam.ObjectValue as string;
        RecycleReturnData(amountParam);
        
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, infoID, amount, true, MsgShowType.FloatText);
        return null;
    }
    
    /// <summary>
    /// Consumes by runtime data ID instead of info ID. Argument 0 is the amount and argument 1 is
    /// the data ID.
    /// </summary>
    private FunctionReturnData RemoveBackpackItemData(CustomFunction function, Context context)
    {
        FunctionReturnData amountParam = function.GetArg(0).GetValue(context);
        int amount = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        amountParam = function.GetArg(1).GetValue(context);
        // The data ID is read inline from the pooled argument, so the recycle has to come after
        // this call rather than before it.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, amountParam.IntValue, amount, MsgShowType.FloatText);
        RecycleReturnData(amountParam);
        return null;
    }
    
    /// <summary>
    /// Comparison delegate that orders items by descending Grade of their item infos.
    /// </summary>
    private int SortByGrade(ItemData item1, ItemData item2)
    {
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item1.InfoID, out ItemInfo itemInfo1);
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item2.InfoID, out ItemInfo itemInfo2);
        // The negation reverses the order. Example: grades 3 and 1 make CompareTo positive, so the
        // result is negative and the grade-3 item sorts first.
        return -itemInfo1.Grade.CompareTo(itemInfo2.Grade);
    }
    
    /// <summary>
    /// Deducts argument 0 from the player's money by adding its negation, with MsgShowType.All.
    /// </summary>
    private FunctionReturnData ConsumeMoney(CustomFunction function, Context context)
    {
        FunctionReturnData amountParam = function.GetArg(0).GetValue(context);
        int amount = amountParam.IntValue;
        RecycleReturnData(amountParam);
        
        // Example: amount 50 becomes AddMoney(-50). A negative amount argument therefore adds
        // money.
        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-amount, MsgShowType.All);
        return null;
    }
    #endregion
    
    #region Alliance

    /// <summary>
    /// Writes argument 0 straight into the alliance user data's DisableInvade; true and false are
    /// both stored as given.
    /// </summary>
    private FunctionReturnData DisableAllianceInvade(CustomFunction function, Context context)
    {
        var disableInvade = GetArgBoolValue(function, 0, context);
        SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.DisableInvade = disableInvade;

        return null;
    }

    /// <summary>
    /// Sets the InvadeFlag int on one alliance. Argument 0 is the alliance ID and argument 1 is the
    /// flag value.
    /// </summary>
    private FunctionReturnData DisableSpecificAllianceInvade(CustomFunction function, Context context)
    {
        string allianceId = GetArgObjectValue<string>(function, 0, context);
        var alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(allianceId);
        if (alliance != null)
        {
            // The flag argument is evaluated only when the alliance exists, so an unknown ID
            // leaves every alliance unchanged.
            int invadeFlag = GetArgIntValue(function, 1, context);
            alliance.InvadeFlag = invadeFlag;
        }

        return null;
    }
    #endregion
    
    #region Adherent
    
    /// <summary>
    /// Makes the character with ID argument 0 leave as a disciple, using the Dismissal quit type.
    /// An unknown character ID does nothing.
    /// </summary>
    private FunctionReturnData DismissDisciple(CustomFunction function, Context context)
    {
        int chrID = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            chr.OnDiscipleQuit(CharacterModel.DiscipleQuitType.Dismissal);
        }
         
        return null;
    }
    
    #endregion
    
    #region Map Entity Operation
    
    /// <summary>
    /// Creates argument 1 map entities of info name argument 2 and places them in the region named
    /// by argument 0. The ID of the last entity created is then recorded for later triggers.
    /// </summary>
    private FunctionReturnData CreateMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var regionText = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        // TrySplitMapRegion turns the region text into a map ID and a region ID; if it fails, the
        // handler does nothing.
        if (TrySplitMapRegion(regionText, out string mapID, out string regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            // An unknown region returns before the amount and info arguments are evaluated.
            if (regionInfo == null)
            {
                return null;
            }
            
            FunctionReturnData amountArg = function.GetArg(1).GetValue(context);
            int amount = amountArg.IntValue;
            RecycleReturnData(amountArg);
            
            FunctionReturnData infoNameArg = function.GetArg(2).GetValue(context);
            var infoName = infoNameArg.ObjectValue as string;
            RecycleReturnData(infoNameArg);
            
            // This list is taken and recycled by hand rather than through a Block, so any new exit
            // added between Get and Recycle must also recycle it.
            var entities = ListPool<MapEntityData>.Get();
            SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData(infoName, amount, entities);
            for (int i = 0; i < entities.Count; i++)
            {
                // CreateEntityData only builds the data; MoveEntity is what places each entity
                // into the target map region.
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, entities[i]);
            }

            if (entities.Count > 0)
            {
                // entities[^1] is the final element. When several entities are created, only the
                // last one's ID is kept in LastCreatedEntityID.
                SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.LastCreatedEntityID = entities[^1].ID;
            }
            
            ListPool<MapEntityData>.Recycle(entities);
        }
        
        return null;
    }
    
    /// <summary>
    /// Single-entity variant: argument 1 is used as the data ID handed to CreateEntityData along
    /// with the info name in argument 2, instead of an amount.
    /// </summary>
    private FunctionReturnData CreateMapEntityWithID(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var regionText = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        if (TrySplitMapRegion(regionText, out string mapID, out string regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo == null)
            {
                return null;
            }
            
            FunctionReturnData dataIDArg = function.GetArg(1).GetValue(context);
            string dataID = dataIDArg.ObjectValue as string;
            RecycleReturnData(dataIDArg);

            FunctionReturnData infoNameArg = function.GetArg(2).GetValue(context);
            var infoName = infoNameArg.ObjectValue as string;
            RecycleReturnData(infoNameArg);
            
            var mapEntity =
                SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData(infoName, dataID);

            // A null result from CreateEntityData leaves both the map and LastCreatedEntityID
            // untouched.
            if (mapEntity != null)
            {
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, mapEntity);
                SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.LastCreatedEntityID = mapEntity.ID;
            }
        }
        
        return null;
    }

    /// <summary>
    /// 在指定地图位置创建地图环境实体对象并添加指定标识
    /// </summary>
    private FunctionReturnData CreateMapEntityWithFlag(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var regionText = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        if (TrySplitMapRegion(regionText, out string mapID, out string regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo == null)
            {
                return null;
            }

            FunctionReturnData amountArg = function.GetArg(1).GetValue(context);
            int amount = amountArg.IntValue;
            RecycleReturnData(amountArg);

            FunctionReturnData infoNameArg = function.GetArg(2).GetValue(context);
            string infoName = infoNameArg.ObjectValue as string;
            RecycleReturnData(infoNameArg);
            
            FunctionReturnData flagArg = function.GetArg(3).GetValue(context);
            string flag = flagArg.ObjectValue as string;
            RecycleReturnData(flagArg);
            // A non-empty flag is prefixed with the current mod ID. Example: mod 12 and flag
            // "boss" give "12_boss". With mod ID 0, or an empty or null flag, the flag is used
            // unchanged.
            if (!string.IsNullOrEmpty(flag) && context.CurModID != 0)
            {
                flag = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", context.CurModID.ToString(), flag);
            }
            
            var entities = ListPool<MapEntityData>.Get();
            SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData(infoName, amount, entities);
            for (int i = 0; i < entities.Count; i++)
            {
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, entities[i]);
                // The flag is set on every created entity, even when it is null or empty. Removal
                // by flag must apply the same prefix to find these entities.
                SingletonMonoBehaviour<TriggerModel>.Instance.SetEntityFlag(entities[i].ID, flag);
            }

            if (entities.Count > 0)
            {
                SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.LastCreatedEntityID = entities[^1].ID;
            }
            
            ListPool<MapEntityData>.Recycle(entities);
        }
        
        return null;
    }
    
    /// <summary>
    /// Drops freshly generated items into a region as map entities. Arguments: 0 is the region
    /// text, 1 is the amount, 2 is the item info name, and 3 is the expiry days.
    /// LastCreatedEntityID is not updated here.
    /// </summary>
    private FunctionReturnData CreateItemInRegion(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var regionText = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        // Parses with Custom.Util.ParseMapRegionText instead of TrySplitMapRegion; the map and
        // region lookups below take the place of a success flag.
        var (mapID, regionID) = Custom.Util.ParseMapRegionText(regionText);
        
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
        if (mapInfo == null)
        {
            return null;
        }

        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
        if (regionInfo == null)
        {
            return null;
        }

        FunctionReturnData amountArg = function.GetArg(1).GetValue(context);
        int amount = amountArg.IntValue;
        RecycleReturnData(amountArg);

        FunctionReturnData infoNameArg = function.GetArg(2).GetValue(context);
        var infoName = infoNameArg.ObjectValue as string;
        RecycleReturnData(infoNameArg);
        FunctionReturnData expireDaysArg = function.GetArg(3).GetValue(context);
        int expireDays = expireDaysArg.IntValue;
        RecycleReturnData(expireDaysArg);

        using (ListPool<ItemData>.Block(out var itemDataList))
        {
            // The item data is generated first. Each generated item's Amount and ID then drive the
            // entity creation below.
            SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(infoName, itemDataList, amount,
                expireDays);
            foreach (var itemData in itemDataList)
            {
                using (ListPool<MapEntityData>.Block(out var itemEntityList))
                {
                    // The target ID links each new map entity to the generated item data through
                    // its ID. A fresh pooled list is used per item and returned when its block
                    // ends.
                    SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(infoName,
                        itemData.Amount, itemEntityList, itemData.ID);
                    foreach (var entity in itemEntityList)
                    {
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, entity);
                    }
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Drops copies of an existing item into a region. Arguments: 0 is the amount, 1 is the source
    /// data ID, 2 is the region text, and 3 is excludeEnchase. They are evaluated in the order 0,
    /// 2, 1, 3.
    /// </summary>
    private FunctionReturnData CreateItemInRegionFromItem(CustomFunction function, Context context)
    {
        int amount = GetArgIntValue(function, 0, context);
        // An amount of 0 returns before the region or the item is looked up.
        if (amount == 0)
        {
            return null;
        }
        
        var regionText = GetArgObjectValue<string>(function, 2, context);
        var (mapID, regionID) = Custom.Util.ParseMapRegionText(regionText);
        
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
        if (mapInfo == null)
        {
            return null;
        }

        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
        if (regionInfo == null)
        {
            return null;
        }
        
        int dataID = GetArgIntValue(function, 1, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(dataID);
        
        using (ListPool<ItemData>.Block(out var itemList))
        {
            bool excludeEnchase = GetArgBoolValue(function, 3, context);
            SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(itemData, amount, excludeEnchase, itemList);
            if (itemList.Count > 0)
            {
                foreach (var item in itemList)
                {
                    using (ListPool<MapEntityData>.Block(out var itemEntityList))
                    {
                        // Entities take the source item's InfoID but each copy's own Amount and
                        // ID, so every copy gets its own map entities.
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(itemData.InfoID,
                            item.Amount, itemEntityList, item.ID);
                        foreach (var entity in itemEntityList)
                        {
                            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(mapID, regionID, entity);
                        }
                    }
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Schedules the map entity whose ID is argument 0 for destruction. Unknown IDs and characters
    /// currently fighting are skipped.
    /// </summary>
    private FunctionReturnData RemoveMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var entityID = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
        if (entity == null)
        {
            return null;
        }
        
        // should not remove entity during battle
        if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
        {
            return null;
        }
        
        // The ID is handed to the destruction list rather than removed right here.
        SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
        return null;
    }
    
    /// <summary>
    /// Schedules for destruction every entity in map argument 0 whose InfoID equals argument 1,
    /// skipping characters in battle. The map must have a MapInfo, even when runtime MapData
    /// exists.
    /// </summary>
    private FunctionReturnData RemoveEntityInMap(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var mapID = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);

        if (mapInfo == null)
        {
            return null;
        }
        
        FunctionReturnData infoNameArg = function.GetArg(1).GetValue(context);
        var infoName = infoNameArg.ObjectValue as string;
        RecycleReturnData(infoNameArg);
        // Regions held in the runtime MapData are scanned first.
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(mapID, out MapData mapData))
        {
            foreach (var regionPair in mapData.RegionDataDict)
            {
                foreach (var entityID in regionPair.Value.EntityIDList)
                {
                    MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    if (entity.InfoID.Equals(infoName))
                    {
                        // should not remove entity during battle
                        if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
                        {
                            continue;
                        }
                        
                        SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
                    }
                }
            }    
        }
        
        // Then the MapInfo regions are scanned, skipping any key that MapData already covered, so
        // each region's list is taken from MapData when present and from MapInfo otherwise.
        foreach (var regionPair in mapInfo.RegionDataDict)
        {
            // The null check covers the case where TryGetMapData found no data.
            if (mapData != null && mapData.RegionDataDict.ContainsKey(regionPair.Key))
            {
                continue;
            }
            
            foreach (var entityID in regionPair.Value.EntityIDList)
            {
                MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                if (entity.InfoID.Equals(infoName))
                {
                    // should not remove entity during battle
                    if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
                    {
                        continue;
                    }
                    
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Schedules for destruction the entities of info name argument 1 in one region, walking that
    /// region's EntityIDList. Characters in battle are skipped.
    /// </summary>
    private FunctionReturnData RemoveRegionEntity(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var regionText = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        if (TrySplitMapRegion(regionText, out string mapID, out string regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo == null)
            {
                return null;
            }
            
            FunctionReturnData infoNameArg = function.GetArg(1).GetValue(context);
            var infoName = infoNameArg.ObjectValue as string;
            RecycleReturnData(infoNameArg);
            foreach (var entityID in regionInfo.EntityIDList)
            {
                MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                if (entity.InfoID.Equals(infoName))
                {
                    // should not remove entity during battle
                    if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
                    {
                        continue;
                    }
                    
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// remove map entity with flag in one region
    /// </summary>
    private FunctionReturnData RemoveRegionEntityWithFlag(CustomFunction function, Context context)
    {
        FunctionReturnData regionTextArg = function.GetArg(0).GetValue(context);
        var regionText = regionTextArg.ObjectValue as string;
        RecycleReturnData(regionTextArg);
        if (TrySplitMapRegion(regionText, out string mapID, out string regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo == null)
            {
                return null;
            }

            FunctionReturnData flagArg = function.GetArg(1).GetValue(context);
            string flag = flagArg.ObjectValue as string;
            RecycleReturnData(flagArg);
            // Applies the same mod-ID prefix as CreateMapEntityWithFlag, so a flag set by the
            // current mod is found again.
            if (!string.IsNullOrEmpty(flag) && context.CurModID != 0)
            {
                flag = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", context.CurModID.ToString(), flag);
            }
            foreach (var entityID in regionInfo.EntityIDList)
            {
                // The flag is tested before the entity lookup; the lookup then filters out IDs
                // that MapEntityModel no longer knows.
                if (SingletonMonoBehaviour<TriggerModel>.Instance.CheckEntityFlag(entityID, flag))
                {
                    MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    
                    if (entity == null)
                    {
                        continue;
                    }
                    
                    // should not remove entity during battle
                    if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
                    {
                        continue;
                    }
                    
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// remove map entity with flag in one map
    /// </summary>
    private FunctionReturnData RemoveMapEntityWithFlag(CustomFunction function, Context context)
    {
        var mapID = GetArgObjectValue<string>(function, 0, context);
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
        if (mapInfo == null)
        {
            return null;
        }

        var flag = GetArgObjectValue<string>(function, 1, context);
        if (string.IsNullOrEmpty(flag))
        {
            return null;
        }

        if (context.CurModID != 0)
        {
            flag = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", context.CurModID.ToString(), flag);
        }
        
        // MapInfo regions are walked first and then MapData regions, with no skipping of shared
        // region keys. An ID listed in both is therefore handed to AddToDestructionList once per
        // list.
        foreach (var regionPair in mapInfo.RegionDataDict)
        {
            foreach (var entityID in regionPair.Value.EntityIDList)
            {
                if (SingletonMonoBehaviour<TriggerModel>.Instance.CheckEntityFlag(entityID, flag))
                {
                    MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    
                    if (entity == null)
                    {
                        continue;
                    }
                    
                    // should not remove entity during battle
                    if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
                    {
                        continue;
                    }
                    
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
                }
            }
        }
        
        // The runtime MapData is optional; without it, only the MapInfo regions above are
        // searched.
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(mapID, out MapData mapData))
        {
            foreach (var regionPair in mapData.RegionDataDict)
            {
                foreach (var entityID in regionPair.Value.EntityIDList)
                {
                    if (SingletonMonoBehaviour<TriggerModel>.Instance.CheckEntityFlag(entityID, flag))
                    {
                        MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                        if (entity == null)
                        {
                            continue;
                        }
                        
                        // should not remove entity during battle
                        if (entity is CharacterEntity characterEntity && BattleManager.Instance.IsBattleEntity(characterEntity.TargetID))
                        {
                            continue;
                        }
                        
                        SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID);
                    }
                }
            }    
        }

        return null;
    }
    
    #endregion
}

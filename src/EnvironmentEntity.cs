/*
 * Models a switchable, lockable piece of map scenery. It wraps an EnvironmentObjData target, which
 * is resolved from TargetID in Init or UpdateTargetId, and keeps an unlock flag and a list of held
 * item IDs; both are saved under JSON keys "2" and "3" alongside the base entity fields. Switch,
 * Reset and Gather all end up toggling or resetting the target, broadcasting
 * "Map.RefreshEntityItem", logging a record when the player stands at the entity's position, and
 * firing any-entity and specific-entity triggers with a pooled context. Interaction queries filter
 * configured interactions by property, state mask, the target's on state and the lock. Methods
 * that dereference Target need Init or UpdateTargetId to have found data first.
 */
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Map scenery that can be switched on or off, locked, and hold items in BackPackList.
/// </summary>
public class EnvironmentEntity : MapEntityData
{
    /// <summary>
    /// Stays null until Init or UpdateTargetId runs, and stays null if the model has no data for
    /// TargetID. Callers reach it only through GetTarget&lt;T&gt;.
    /// </summary>
    private EnvironmentObjData Target;
    /// <summary>
    /// Has effect only for entity infos with the Locked function (see NeedUnLock). Reset sets it
    /// back to false.
    /// </summary>
    public bool UnLocked;
    /// <summary>
    /// Holds item IDs, not item objects. Each ID is resolved through ItemModel.GetItemDataByID, and
    /// IDs that no longer resolve are skipped or dropped by Init, Release and Gather.
    /// </summary>
    public List<int> BackPackList;

    /// <summary>
    /// Creates TempValues and BackPackList before Convert runs, so input without key "3" gives an
    /// empty list rather than null. Example: {"2":1,"3":[5,9]} yields UnLocked true and
    /// BackPackList [5,9].
    /// </summary>
    public static EnvironmentEntity ConvertTo(IJsonWrapper input)
    {
        EnvironmentEntity environment = new EnvironmentEntity
        {
            TempValues = new Dictionary<int, int>(),
            BackPackList = new List<int>()
        };
        Convert(environment, input);

        // Key "2" is the unlock flag stored as 1 or 0. Any other number reads as locked.
        if (input.TryGetData("2", out var data))
        {
            environment.UnLocked = data.GetInt() == 1;
        }
        if (input.TryGetData("3", out data))
        {
            foreach (IJsonWrapper item in data)
            {
                environment.BackPackList.Add(item.GetInt());
            }
        }
        return environment;
    }

    /// <summary>
    /// base.Export writes its properties inside the object opened here, so the base fields and keys
    /// "2" and "3" share one JSON object. An empty list is omitted, and ConvertTo turns a missing
    /// "3" back into an empty list, so a round trip keeps it empty.
    /// </summary>
    public override void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        base.Export(writer);

        // The unlock flag is always written, even when false. The backpack under key "3" is
        // written only when it is not empty.
        writer.WritePropertyName("2");
        writer.Write(UnLocked ? 1 : 0);

        if (BackPackList != null && BackPackList.Count > 0)
        {
            writer.WritePropertyName("3");
            writer.WriteArrayStart();
            foreach (var item in BackPackList)
            {
                writer.Write(item);
            }
            writer.WriteArrayEnd();
        };

        writer.WriteObjectEnd();
    }

    /// <summary>
    /// CloneObject makes the copy. Only when the source has a null TempValues or BackPackList does
    /// the clone get a new empty collection in its place.
    /// </summary>
    public override MapEntityData CloneEntity()
    {
        var newEntityData = this.CloneObject();
        if (TempValues == null)
        {
            newEntityData.TempValues = new Dictionary<int, int>();
        }
        if (BackPackList == null)
        {
            newEntityData.BackPackList = new List<int>();
        }
        return newEntityData;
    }

    /// <summary>
    /// Only entity infos with the Locked function can need unlocking. All others report false.
    /// </summary>
    public bool NeedUnLock()
    {
        var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(InfoID);
        if (infoData != null && infoData.HaveFunctionValue(EntityFunctionType.Locked))
        {
            // With the Locked function, the result is the inverse of the flag, so a new or reset
            // entity (UnLocked false) needs unlocking.
            return !UnLocked;
        }
        return false;
    }

    /// <summary>
    /// Changing the lock state does nothing on entities without the Locked function.
    /// </summary>
    public void SetLockState(bool setLock)
    {
        var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(InfoID);
        if (infoData != null && infoData.HaveFunctionValue(EntityFunctionType.Locked))
        {
            // setLock true stores UnLocked false. The refresh is broadcast whenever the info
            // allows locking, even if the value did not change.
            UnLocked = !setLock;
            EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
        }
    }

    /// <summary>
    /// Leaves BackPackList null. ConvertTo fills it, and CloneEntity fills it in the copy. Both
    /// constructors set Type to 2.
    /// </summary>
    public EnvironmentEntity()
    {
        Type = 2;
    }

    /// <summary>
    /// This constructor creates the backpack list itself, but not TempValues.
    /// </summary>
    public EnvironmentEntity(string id, string infoID, int targetID) : base(id, infoID, targetID)
    {
        Type = 2;
        BackPackList = new List<int>();
    }

    /// <summary>
    /// Building info 20 takes its name from the shop type when the type is 0 or more. Otherwise it
    /// uses the building's localized name. With no Target, the default name comes from the entity
    /// info.
    /// </summary>
    public override string GetName()
    {
        if (Target != null)
        {
            var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(ID);
            if (building != null)
            {
                var info = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(building.InfoID);
                if (info.ID == 20)
                {
                    var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(building.ID);
                    if (shopData.Type >= 0)
                    {
                        return SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopTypeName(shopData.Type);
                    }
                    else
                    {
                        return Singleton<LocalizationManager>.Instance.GetText(info.NameID);
                    }
                }
            }
            // Reached when no building is tied to this entity ID, or when the building info is not
            // 20.
            return Target.GetName();
        }
        var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(InfoID);
        var data = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(infoData.TargetID);
        return data.GetLanguageText("DefaultName", false);
    }

    public override string GetFullName()
    {
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(ID);
        if (building != null)
        {
            var info = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(building.InfoID);
            // Info 20 is checked before BuildStatus, so a shop building returns its shop or
            // localized name even while under construction, without the prefix.
            if (info.ID == 20)
            {
                var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(building.ID);
                if (shopData.Type >= 0)
                {
                    return SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopTypeName(shopData.Type);
                }
                else
                {
                    return Singleton<LocalizationManager>.Instance.GetText(info.NameID);
                }
            }

            // A building whose BuildStatus is 0 gets the in-construction prefix before its name.
            if (building.BuildStatus == 0)
            {
                return Singleton<LocalizationManager>.Instance.GetText(ConstText.BuildingInConstruction) + Target.GetFullName();
            }
        }
        // Unlike GetName, this path has no branch for a null Target.
        return Target.GetFullName();
    }

    /// <summary>
    /// Shows a placeholder text when the info is missing, and marks entities whose ModID is not 0.
    /// </summary>
    public override string GetEditorName()
    {
        var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(InfoID);
        // The null-conditional calls let a missing entity info or a missing environment info fall
        // through to the placeholder below.
        var data = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(infoData?.TargetID);
        string local = data?.GetLanguageText("DefaultName", false);
        if (local == null)
        {
            local = "<color=#ff0000>已丢失实体</color>";
        }
        if (ModID == 0)
        {
            return local;
        }
        else
        {
            // The format puts the marker text ({1}) before the name ({0}).
            return Singleton<LocalizationManager>.Instance.Format("{1} {0}", local, "<color=#00ff00>模组</color>");
        }
    }

    public override string GetDesc()
    {
        // A non-empty custom description wins. Without one, the target's description is used, or
        // null when there is no Target.
        if (!string.IsNullOrEmpty(CustomDesc))
        {
            return CustomDesc;
        }
        return Target?.GetDesc();
    }

    public override void UpdateTargetId(int targetId)
    {
        TargetID = targetId;
        // Re-resolves Target right away, so later name, switch and interaction calls use the new
        // data. It becomes null if no data exists for the new ID.
        Target = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjData(TargetID);
    }

    public override T GetTarget<T>()
    {
        // Returns null both when Target is null and when it is not a T.
        return Target as T;
    }

    /// <summary>
    /// Returns before the base Init when no environment data exists. On first creation it either
    /// rolls a random backpack or drops IDs that no longer resolve to items.
    /// </summary>
    public override void Init(bool firstTime, bool randomBackpack = true)
    {
        Target = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjData(TargetID);
        if (Target == null)
        {
            return;
        }
        base.Init(firstTime, randomBackpack);
        if (firstTime)
        {
            if (randomBackpack)
            {
                // The rolled backpack is not checked against ItemModel here, unlike the stored
                // list in the else branch.
                RandomBackpack();
            }
            else
            {
                if (BackPackList != null)
                {
                    // The loop walks backwards so that RemoveAt does not skip entries.
                    for (var i = BackPackList.Count - 1; i >= 0; i--)
                    {
                        // Example: [5,9,12] with 9 no longer resolving. i=2 keeps 12, i=1 removes
                        // 9, i=0 keeps 5, giving [5,12].
                        ItemData tempItemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(BackPackList[i]);
                        if (tempItemData == null)
                        {
                            BackPackList.RemoveAt(i);
                        }
                    }
                }
            }
        }
    }

    public override List<int> GetBackpackList(bool readOnly)
    {
        // readOnly is ignored. The live list is returned, so a caller that changes it changes the
        // entity, and it can be null for an entity built with the parameterless constructor and
        // not filled afterward.
        return BackPackList;
    }

    /// <summary>
    /// Order matters. The entity is restored and moved home first, then its backpack is rerolled
    /// and it is relocked. The reset events fire only while State is Normal.
    /// </summary>
    public override void Reset(bool updateShowState)
    {
        base.Reset(updateShowState);
        // Target is reset before the move home and the backpack roll. Reset dereferences Target
        // without a check.
        Target.Reset();
        if (!Dynamic)
        {
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(OriginLocationID, OriginRegionID, this);
        }
        RandomBackpack();
        if (updateShowState)
        {
            UpdateShowState(false);
        }
        // The relock applies whether or not the info has the Locked function, unlike SetLockState,
        // which checks first.
        UnLocked = false;
        if (State == EntityState.Normal)
        {
            var envData = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(Target.InfoID);
            // The refresh and the record depend on the player's position, but the triggers below
            // fire wherever the player is.
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(LocationID, RegionID))
            {
                EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
                // Reset logs the text stored under SwitchOffMessage, the same key Switch uses when
                // turning off. Empty text adds no record.
                var recordText = envData.GetLanguageText("SwitchOffMessage");
                if (recordText.Length > 0)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, recordText);
                }
            }

            // The context taken from the pool is returned with Recycle after both trigger calls.
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Reset);
            context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    public override void ReturnHome()
    {
        // Same move as in Reset, without resetting the target, the backpack or the lock. Dynamic
        // entities are left where they are.
        if (!Dynamic)
        {
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(OriginLocationID, OriginRegionID, this);
        }
    }

    /// <summary>
    /// After the base scan, visibility is updated only for Normal or Hide state.
    /// </summary>
    public override void Scan()
    {
        base.Scan();
        if (State == EntityState.Normal || State == EntityState.Hide)
        {
            UpdateShowState(true);
        }
    }

    public override MapEntityType GetEntityType()
    {
        return MapEntityType.EnvironmentObj;
    }

    /// <summary>
    /// Deletes the held items that still resolve and skips the stale IDs, then clears the list.
    /// </summary>
    public override void Release(bool isDead)
    {
        // The forward loop is fine here because nothing is removed until the Clear. isDead is not
        // used.
        for (int i = 0; i < BackPackList.Count; i++)
        {
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(BackPackList[i]);
            if (itemData != null)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemData);
            }
        }
        BackPackList.Clear();
        // The list is cleared before the target is released. A null Target is skipped.
        Target?.Release();
    }

    public override void RandomBackpack()
    {
        // Adds nothing to the base roll. Init and Reset both reach the base behavior through this
        // override.
        base.RandomBackpack();
    }

    public void Switch()
    {
        // Passes the opposite of the current state, so this overload always gets past the equality
        // check in Switch(bool).
        Switch(!Target.IsOn);
    }

    /// <summary>
    /// Switching to the current state does nothing, so no events fire twice. Switching on calls
    /// CheckToReset before the message and the On triggers.
    /// </summary>
    public void Switch(bool isOn)
    {
        if (Target.IsOn == isOn)
        {
            return;
        }
        // The branch below reads Target.IsOn again after Target.Switch, so it follows the state
        // the target reports, not the isOn argument.
        Target.Switch();
        EventDispatcher.Broadcast("Map.RefreshEntityItem", ID);
        var envData = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(Target.InfoID);
        if (Target.IsOn)
        {
            // CheckToReset runs only when switching on, and before the record and the On triggers.
            CheckToReset();
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(LocationID, RegionID))
            {
                var recordText = envData.GetLanguageText("SwitchOnMessage");
                if (recordText.Length > 0)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, recordText);
                }
            }

            // This block matches the Off branch except for MapEntityEvent.On. The any-entity
            // trigger fires before the specific one, and the context is recycled only after both.
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.On);
            context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
        else
        {
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(LocationID, RegionID))
            {
                var recordText = envData.GetLanguageText("SwitchOffMessage");
                if (recordText.Length > 0)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, recordText);
                }
            }

            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerMapEntity, this);
            context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Off);
            context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it. First come the environment interactions
    /// from the game data, then the interactions of each entity function.
    /// </summary>
    public override void GetGeneralInteractions(List<GeneralInteraction> interactions)
    {
        var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(InfoID);
        var envData = Target;
        foreach (int id in SingletonMonoBehaviour<MapInteractionModel>.Instance.mGameData.EnvironmentInteractionList)
        {
            GeneralInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(id);
            if (interaction == null)
            {
                continue;
            }
            // The state test passes only when every bit of State is set in AvailableState. For
            // example, AvailableState 3 with State 2 gives 3&2 = 2 and passes, while State 4 gives
            // 3&4 = 0 and fails.
            if (HasProperty(interaction.RequiredProperty) && ((interaction.AvailableState & State) == State) && !HasProperty(interaction.ExclusiveProperty))
            {
                interactions.Add(interaction);
            }
        }
        // Function interactions are filtered by switch and lock state. PutInAndTakeOut needs the
        // entity to be on if it is switchable, and also unlocked.
        if (infoData.EntityFunctionMap != null)
        {
            foreach (var kvp in infoData.EntityFunctionMap)
            {
                // Functions are taken from the keys of EntityFunctionMap. The map values are not
                // read.
                var functionData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetFunctionData(kvp.Key);

                foreach (int id in functionData.ContainInteractions)
                {
                    GeneralInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(id);
                    if (HasProperty(interaction.RequiredProperty) && ((interaction.AvailableState & State) == State) && !HasProperty(interaction.ExclusiveProperty))
                    {
                        switch (interaction.Type)
                        {
                            // Gather shares the off-only rule with SwitchOn. Gather switches the
                            // entity on, so Gather is hidden again afterward.
                            case GeneralInteractionType.Gather:
                            case GeneralInteractionType.SwitchOn:
                                if (!envData.IsOn)
                                {
                                    interactions.Add(interaction);
                                }
                                break;
                            case GeneralInteractionType.SwitchOff:
                                if (envData.IsOn)
                                {
                                    interactions.Add(interaction);
                                }
                                break;
                            case GeneralInteractionType.UnLock:
                                if (NeedUnLock())
                                {
                                    interactions.Add(interaction);
                                }
                                break;
                            case GeneralInteractionType.PutInAndTakeOut:
                                // Example: a switchable entity that is off is hidden, even if
                                // unlocked. A switchable entity that is on but still locked is
                                // hidden. A non-switchable, unlocked entity shows it.
                                if (infoData.HaveFunctionValue(EntityFunctionType.Switchable) && !envData.IsOn)
                                {
                                    break;
                                }
                                if (!NeedUnLock())
                                {
                                    interactions.Add(interaction);
                                }
                                break;
                            default:
                                // Other interaction types need only the property and state test
                                // above.
                                interactions.Add(interaction);
                                break;
                        }
                    }
                }
            }
        }
    }

    public override void GetSpecialInteractions(List<string> interactions)
    {
        var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(InfoID);
        if (infoData.SpecialInteractions != null)
        {
            // Only IDs from the entity info are checked here. Global interactions are added below
            // if they attach to environments.
            foreach (var id in infoData.SpecialInteractions)
            {
                var interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(id);
                // AvailableSwitchFlag 0 means any state, 1 means only while off, and 2 means only
                // while on.
                if ((interaction.AvailableSwitchFlag == 0
                    || (interaction.AvailableSwitchFlag == 1 && !Target.IsOn)
                    || (interaction.AvailableSwitchFlag == 2 && Target.IsOn))
                    && ((interaction.AvailableState & State) == State)
                    && interaction.CanShow())
                {
                    interactions.Add(id);
                }

            }
        }

        foreach (var id in SingletonMonoBehaviour<MapInteractionModel>.Instance.GlobalInteractionList)
        {
            SpecialInteraction interaction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(id);
            if (interaction.IsAttachType(InteractionGlobalAttachType.Environment)
                && (interaction.AvailableSwitchFlag == 0
                    || (interaction.AvailableSwitchFlag == 1 && !Target.IsOn)
                    || (interaction.AvailableSwitchFlag == 2 && Target.IsOn))
                && ((interaction.AvailableState & State) == State))
            {
                // CanShow is checked last, after the attach type, switch flag and state mask
                // tests, so it runs only for interactions that passed them.
                if (!interaction.CanShow())
                {
                    continue;
                }
                interactions.Add(id);
            }
        }
    }

    /// <summary>
    /// Closes the detail panel and switches the entity on, which fires the On events before the
    /// items move. Then every resolvable item goes to the player's backpack in full, with no load
    /// check, and the list is emptied.
    /// </summary>
    public void Gather()
    {
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.EntityDetail);
        // Switch(true) does nothing when the entity is already on, so gathering an entity that is
        // on fires no triggers.
        Switch(true);
        if (BackPackList != null && BackPackList.Count > 0)
        {
            foreach (var itemID in BackPackList)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                if (itemData == null)
                {
                    continue;
                }
                // Skipped IDs are still removed by the Clear below, without a DeleteItem as in
                // Release.
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var info))
                {
                    continue;
                }
                // The item's full Amount is added, and a record message is shown for it.
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, itemData.Amount, MsgShowType.Record);
            }
            BackPackList.Clear();
        }
    }
}

/*
 * Handles the player's interactions with the entity currently selected on the map: gathering,
 * ferries, switches, corpses, entering, consulting a character about knowledge, unlocking, and
 * paid services at a brothel. Each handler reads MapModel's InteractingEntity and checks or
 * unwraps it to the type it expects. Most handlers report to the player through RecordModel. They
 * notify scripts by filling a pooled Context with an event number, the entity and the leader's ID,
 * firing AnyEntityEvent and then SpecificEntityEvent, and recycling the Context. Ship and Consult
 * do their work later, in callbacks that PanelEntityDetail runs, and Consult nests a further
 * callback for the progress panel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// Gathers from an environment entity. If its object info names a required tool, the tool is
    /// looked for first in the equipment of dispatched characters, then in the backpack, and the
    /// player is told which tool is needed when neither has it. Objects without a tool requirement
    /// are gathered directly. Scripted events fire afterwards in every branch, including when no
    /// tool was found.
    /// </summary>
    private void Gather() {
        MapEntityData interactingEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        EnvironmentEntity environmentEntity;
        // Entities that are not environment entities are ignored entirely, so no event fires for
        // them.
        if ((environmentEntity = (interactingEntity as EnvironmentEntity)) != null) {
            MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(interactingEntity.InfoID);
            // The entity info's TargetID selects the environment object's game data. A null result
            // falls through to the plain Gather in the else branch.
            EnvironmentObjInfo envObjInfo = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(entityInfo.TargetID, DataType.Game, 0UL);
            if (envObjInfo != null && envObjInfo.RequiredTool != null) {
                bool toolFound = false;
                // Dispatched characters are checked in list order. The first one whose equipment
                // entry under key 4 holds an item with an InfoID equal to RequiredTool does the
                // gathering. The loop breaks right after, so this loop makes at most one
                // GatherWithTool call.
                using (List<int>.Enumerator enumerator = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.GetEnumerator()) {
                    while (enumerator.MoveNext()) {
                        Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(enumerator.Current);
                        int id;
                        // Characters with nothing under key 4 are skipped, and toolFound is left
                        // unchanged.
                        if (chrByID.EquipMap.TryGetValue(4, out id)) {
                            ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
                            // A missing item compares as null, which differs from the non-null
                            // RequiredTool, so it is skipped like a wrong tool.
                            if (((itemDataByID != null) ? itemDataByID.InfoID : null) != envObjInfo.RequiredTool) {
                                continue;
                            }
                            toolFound = true;
                            // True here marks an equipped tool; the backpack path passes false
                            // with the leader instead. Both ref arguments let GatherWithTool
                            // reassign these locals.
                            this.GatherWithTool(chrByID, itemDataByID, true, ref environmentEntity, ref envObjInfo);
                            break;
                        }
                    }
                }
                // Reached only without an equipped match. A backpack copy is used with the leader
                // as the gatherer, whichever characters are dispatched.
                if (!toolFound) {
                    ItemData itemData;
                    if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory.TryGetItemByInfoId(InventoryType.Backpack, envObjInfo.RequiredTool, out itemData)) {
                        toolFound = true;
                        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                        this.GatherWithTool(leader, itemData, false, ref environmentEntity, ref envObjInfo);
                    }
                }
                // Neither source had the tool, so a float text names it using the item's localized
                // Name. If the tool ID has no item info, nothing is shown and nothing is gathered.
                if (!toolFound) {
                    ItemInfo info;
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(envObjInfo.RequiredTool, out info)) {
                        string content = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.NeedToolToGather, new object[]
                        {
                            info.GetText("Name")
                        });
                        SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(content);
                    }
                }
            }
            else {
                // Objects with no info or no required tool are gathered by the entity itself, with
                // no tool or character involved.
                environmentEntity.Gather();
            }
            // Event 21 is sent with the original interacting entity whatever the gathering
            // outcome. The Context is recycled only after both TriggerEvent calls, since each one
            // reads its arguments.
            Character leader2 = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 21);
            ctx.SetObjectArg(ContextArgType.TriggerMapEntity, interactingEntity);
            ctx.SetIntArg(ContextArgType.TriggerPlayer, leader2.ID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        }
    }
    /// <summary>
    /// Offers ferry destinations from the interacting entity's location and region. With at least
    /// one route, PanelEntityDetail receives the routes plus a label callback and a selection
    /// callback, and the method returns without firing an event. With no routes, event 28 fires
    /// instead.
    /// </summary>
    private void Ship() {
        MapEntityData targetEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        List<object> itemList;
        // itemList is borrowed from a pool for the span of the using block.
        using (ListPool<object>.Block(out itemList)) {
            SingletonMonoBehaviour<MapModel>.Instance.GetFerryInfoList(targetEntity.LocationID, targetEntity.RegionID, ref itemList);
            if (itemList.Count > 0) {
                // The first callback builds each row's label from text 1561 with the destination
                // map's and region's names. Both lookups use the ferry's LocationID.
                PanelEntityDetail.SetArgs(null, itemList, delegate (object item)
                {
                    FerryInfo ferryInfo = item as FerryInfo;
                    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(ferryInfo.LocationID);
                    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(ferryInfo.LocationID, ferryInfo.RegionID);
                    return Singleton<global::LocalizationManager>.Instance.FormatTextID("1561", new object[]
                    {
                        mapInfo.GetName(),
                        regionInfo.GetName()
                    });
                }, delegate (object item)
                {
                    // On selection, the fare is deducted only when money covers ferryInfo.Cost;
                    // otherwise the FreeForShip text replaces PayForShip and the trip still
                    // happens. For example, with 80 money and a cost of 100, nothing is deducted
                    // and the player still travels.
                    FerryInfo ferryInfo = item as FerryInfo;
                    StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
                    if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() >= ferryInfo.Cost) {
                        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-ferryInfo.Cost, MsgShowType.All);
                        stringBuilder.Append(Singleton<global::LocalizationManager>.Instance.GetText(ConstText.PayForShip));
                    }
                    else {
                        stringBuilder.Append(Singleton<global::LocalizationManager>.Instance.GetText(ConstText.FreeForShip));
                    }
                    if (ferryInfo.MoveToBoat) {
                        stringBuilder.Append(Singleton<global::LocalizationManager>.Instance.GetText(ConstText.SailText));
                    }
                    // The ENTITY placeholder in the assembled text is filled with the name of the
                    // ferry entity, captured from the enclosing method.
                    stringBuilder.ReplaceParam("ENTITY", targetEntity.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, stringBuilder.ToString());
                    // The builder goes back to its pool only after ToString, so the record holds
                    // its own string.
                    Custom.Util.RecycleStringBuiler(stringBuilder);
                    // Routes with MoveToBoat travel through TransferByShip; other routes use
                    // MoveTo with both flags true. The record is always written before either
                    // move.
                    if (ferryInfo.MoveToBoat) {
                        SingletonMonoBehaviour<MapModel>.Instance.TransferByShip(ferryInfo.LocationID, ferryInfo.RegionID);
                        return;
                    }
                    SingletonMonoBehaviour<MapModel>.Instance.MoveTo(ferryInfo.LocationID, ferryInfo.RegionID, true, true);
                });
                return;
            }
            // With no routes from here, scripts learn of the interaction through event 28 instead.
            Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 28);
            ctx.SetObjectArg(ContextArgType.TriggerMapEntity, targetEntity);
            ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        }
    }
    /// <summary>
    /// Turns an environment object on unless it still needs unlocking, in which case only the
    /// ContainerLocked text is recorded. Event 29 is sent before Switch(true) runs, so triggers see
    /// the state from before the change. The description text is recorded only when the player
    /// stands at the entity's location and region, and the random quest system is told last.
    /// </summary>
    private void SwitchOn() {
        EnvironmentEntity interactingEntity;
        if ((interactingEntity = (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as EnvironmentEntity)) != null) {
            if (!interactingEntity.NeedUnLock()) {
                Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 29);
                ctx.SetObjectArg(ContextArgType.TriggerMapEntity, SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
                ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(interactingEntity.LocationID, interactingEntity.RegionID)) {
                    // The object data's InfoID selects the info whose localized
                    // SwitchOnOperationDesc text becomes the record.
                    string languageText = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(interactingEntity.GetTarget<EnvironmentObjData>().InfoID, DataType.Game, 0UL).GetLanguageText("SwitchOnOperationDesc", true);
                    // An empty description text adds no record.
                    if (languageText.Length > 0) {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, languageText);
                    }
                }
                // Switch runs after the triggers and the record. RandomQuestModel then receives
                // the entity ID with an empty argument array.
                interactingEntity.Switch(true);
                SingletonMonoBehaviour<RandomQuestModel>.Instance.TryInteraction(RandomQuestInteractionType.SwitchOn, interactingEntity.ID, new object[0]);
                return;
            }
            // A locked object records ContainerLocked and fires neither an event nor a quest
            // interaction.
            string text = Singleton<global::LocalizationManager>.Instance.GetText(ConstText.ContainerLocked);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
    }
    /// <summary>
    /// Mirrors SwitchOn with event 30, the SwitchOffOperationDesc text, Switch(false) and
    /// RandomQuestInteractionType.SwitchOff. A locked object gets the same ContainerLocked record.
    /// </summary>
    private void SwitchOff() {
        EnvironmentEntity interactingEntity;
        if ((interactingEntity = (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as EnvironmentEntity)) != null) {
            if (!interactingEntity.NeedUnLock()) {
                Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 30);
                ctx.SetObjectArg(ContextArgType.TriggerMapEntity, SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
                ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(interactingEntity.LocationID, interactingEntity.RegionID)) {
                    string languageText = SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(interactingEntity.GetTarget<EnvironmentObjData>().InfoID, DataType.Game, 0UL).GetLanguageText("SwitchOffOperationDesc", true);
                    if (languageText.Length > 0) {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, languageText);
                    }
                }
                interactingEntity.Switch(false);
                SingletonMonoBehaviour<RandomQuestModel>.Instance.TryInteraction(RandomQuestInteractionType.SwitchOff, interactingEntity.ID, new object[0]);
                return;
            }
            string text = Singleton<global::LocalizationManager>.Instance.GetText(ConstText.ContainerLocked);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
    }
    /// <summary>
    /// Acts only on corpse entities, and only when CorpseModel.Decapitate reports success for the
    /// corpse data at the entity's location and region. On success, the entity's row is refreshed
    /// and event 32 is sent to scripts; on failure nothing else happens here.
    /// </summary>
    private void Decapitate() {
        MapEntityData interactingEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        CorpseEntity corpseEntity;
        if ((corpseEntity = (interactingEntity as CorpseEntity)) != null) {
            CorpseData target = corpseEntity.GetTarget<CorpseData>();
            if (SingletonMonoBehaviour<CorpseModel>.Instance.Decapitate(target, interactingEntity.LocationID, interactingEntity.RegionID)) {
                // The refresh broadcast carries the entity ID and goes out before the trigger
                // events. Its listeners therefore run after the decapitation but before any script
                // reaction.
                EventDispatcher.Broadcast<string>("Map.RefreshEntityItem", corpseEntity.ID);
                Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 32);
                ctx.SetObjectArg(ContextArgType.TriggerMapEntity, interactingEntity);
                ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
            }
        }
    }
    /// <summary>
    /// Sends event 33 for an environment entity whose object data has IsOn false. When IsOn is true
    /// or the entity has another type, the call does nothing. The method itself moves nobody; any
    /// effect comes from the triggers.
    /// </summary>
    private void Enter() {
        MapEntityData interactingEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        EnvironmentEntity environmentEntity;
        if ((environmentEntity = (interactingEntity as EnvironmentEntity)) != null && !environmentEntity.GetTarget<EnvironmentObjData>().IsOn) {
            Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 33);
            ctx.SetObjectArg(ContextArgType.TriggerMapEntity, interactingEntity);
            ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        }
    }
    /// <summary>
    /// Lets the leader learn knowledge from a character. Rows are the knowledge IDs the character
    /// holds at Rank 2 or more whose info has a MaxTeachLevel above zero; a character with none
    /// gets the NoKnowledgeConsult record. The character's impression of the leader is read once
    /// here and captured by both panel callbacks, so it reflects the moment the panel opened.
    /// </summary>
    private void Consult() {
        MapEntityData targetEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        CharacterEntity characterEntity;
        if ((characterEntity = (targetEntity as CharacterEntity)) != null) {
            Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(characterEntity.TargetID);
            // A missing character, a null skill dictionary and an empty one all fall through to
            // the NoKnowledgeConsult record at the end.
            if (chrByID != null && chrByID.KnowledgeSkills != null && chrByID.KnowledgeSkills.Count > 0) {
                Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                List<object> itemList;
                using (ListPool<object>.Block(out itemList)) {
                    ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrByID.ID);
                    // Impression comes from the consulted character's social data toward the
                    // leader's ID, not the other way around.
                    int impression = socialData.GetImpression(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                    using (Dictionary<string, KnowledgeSkillData>.Enumerator enumerator = chrByID.KnowledgeSkills.GetEnumerator()) {
                        while (enumerator.MoveNext()) {
                            KeyValuePair<string, KnowledgeSkillData> keyValuePair = enumerator.Current;
                            // A Rank 1 skill is skipped. A Rank 3 skill is also skipped if its
                            // info is missing or its MaxTeachLevel is 0.
                            if (keyValuePair.Value.Rank >= 2) {
                                KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(keyValuePair.Key);
                                if (knowledgeInfoByID == null || knowledgeInfoByID.MaxTeachLevel <= 0) {
                                    continue;
                                }
                                itemList.Add(keyValuePair.Key);
                            }
                        }
                    }
                    // If every skill was filtered out, the player sees the same message as for
                    // having no skills, and leaving the using block returns the list to the pool.
                    if (itemList.Count == 0) {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<global::LocalizationManager>.Instance.GetText(ConstText.NoKnowledgeConsult));
                        return;
                    }
                    // Each row label is text 1559 filled with the knowledge name and the highest
                    // level the character will teach at the captured impression.
                    PanelEntityDetail.SetArgs(null, itemList, delegate (object item)
                    {
                        string text = item as string;
                        KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(text);
                        KnowledgeSkillData knowledgeData = chrByID.GetKnowledgeData(text);
                        int maxTeachableLevel = knowledgeData.GetMaxTeachableLevel(impression);
                        return Singleton<global::LocalizationManager>.Instance.FormatTextID("1559", new object[]
                        {
                            knowledgeInfoByID.GetName(),
                            maxTeachableLevel
                        });
                    }, delegate (object item)
                    {
                        // Selection runs a chain of refusals, each of which records a message and
                        // returns. The leader is refused for impression below RequiredFavor, for
                        // lacking both the skill and a prerequisite, and for being at or above the
                        // teacher's level, at MaxTeachLevel, or at the teachable cap. A skill that
                        // cannot be upgraded ends the chain silently, and a failed trigger
                        // condition ends it last.
                        string knowledgeID = item as string;
                        KnowledgeSkillInfo targetKnowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
                        if (impression < targetKnowledgeInfo.RequiredFavor) {
                            string content = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[0], new object[]
                            {
                                chrByID.GetName(),
                                Singleton<global::LocalizationManager>.Instance.GetRespect(chrByID, leader)
                            });
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content);
                            return;
                        }
                        KnowledgeSkillData knowledgeData = chrByID.GetKnowledgeData(knowledgeID);
                        KnowledgeSkillData leaderKnowledgeData = leader.GetKnowledgeData(knowledgeID);
                        // Starts at 10 and is later clamped to between 1 and the number of levels
                        // the leader can still gain from this teacher.
                        int targetLevel = 10;
                        int maxTeachableLevel = knowledgeData.GetMaxTeachableLevel(impression);
                        // A leader without the skill counts as level 0. The level checks below are
                        // skipped in that case, because each one requires leaderKnowledgeData.
                        int currentLevel = (leaderKnowledgeData != null) ? leaderKnowledgeData.Lvl : 0;
                        string missingKnowledgeID;
                        // CanLearnKnowledge is asked only when the leader lacks the skill. Its out
                        // parameter names the prerequisite shown in the refusal text.
                        if (leaderKnowledgeData == null && !leader.CanLearnKnowledge(knowledgeID, out missingKnowledgeID)) {
                            KnowledgeSkillInfo missingKnowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(missingKnowledgeID);
                            string content2 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[2], new object[]
                            {
                                chrByID.GetName(),
                                Singleton<global::LocalizationManager>.Instance.GetRespect(chrByID, leader),
                                missingKnowledgeInfo.GetName(),
                                targetKnowledgeInfo.GetName()
                            });
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content2);
                            return;
                        }
                        // An existing skill that IsKnowledgeUpgradable rejects ends the consult
                        // without any record from this method.
                        if (leaderKnowledgeData != null && !leader.IsKnowledgeUpgradable(knowledgeID, false, true)) {
                            return;
                        }
                        // A leader at level 5 consulting a teacher at level 5 is refused here; the
                        // teacher must be strictly higher.
                        if (leaderKnowledgeData != null && currentLevel >= knowledgeData.Lvl) {
                            string text2 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[1], new object[]
                            {
                                chrByID.GetName(),
                                targetKnowledgeInfo.GetName()
                            });
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
                            return;
                        }
                        // This check is against the knowledge's own MaxTeachLevel, independent of
                        // this teacher and of impression.
                        if (leaderKnowledgeData != null && currentLevel >= targetKnowledgeInfo.MaxTeachLevel) {
                            string text3 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[3], new object[]
                            {
                                chrByID.GetName()
                            });
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text3);
                            return;
                        }
                        // With a teachable cap of 6 at this impression, a leader at level 6 is
                        // refused, while one at level 4 continues.
                        if (leaderKnowledgeData != null && currentLevel >= maxTeachableLevel) {
                            string text4 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[7], new object[]
                            {
                                chrByID.GetName()
                            });
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text4);
                            return;
                        }
                        bool conditionMet = true;
                        // A knowledge with a TriggerID must also pass that condition. It is
                        // checked in a fresh Context holding the consulted entity and the leader,
                        // and a failure simply ends without a message.
                        if (targetKnowledgeInfo.TriggerID != null) {
                            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                            context.SetObjectArg(ContextArgType.TriggerMapEntity, targetEntity);
                            context.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
                            if (!SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(targetKnowledgeInfo.TriggerID, true, context)) {
                                conditionMet = false;
                            }
                            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                        }
                        if (conditionMet) {
                            // With a cap of 6 and the leader at level 2, Clamp(10, 1, 4) requests
                            // 4 levels. A new learner at level 0 with a cap of 3 requests 3.
                            targetLevel = Mathf.Clamp(targetLevel, 1, maxTeachableLevel - currentLevel);
                            // onSettle runs when the progress panel completes. ConsultKnowledge
                            // returns the levels actually gained, and both result texts are
                            // recorded only when that number is above zero. The second text reads
                            // the leader's level after the gain.
                            Action onSettle = delegate ()
                            {
                                int gainedLevel = leader.ConsultKnowledge(knowledgeID, targetLevel);
                                if (gainedLevel > 0) {
                                    string content4 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.ConsultResultText[1], new object[]
                                    {
                                        chrByID.GetName(),
                                        targetKnowledgeInfo.GetName()
                                    });
                                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content4);
                                    string content5 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.ConsultResultText[0], new object[]
                                    {
                                        gainedLevel,
                                        targetKnowledgeInfo.GetName(),
                                        leader.GetKnowledgeData(knowledgeID).Lvl
                                    });
                                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content5);
                                }
                            };
                            List<string> narrateTextList;
                            // The progress panel receives the single ConsultText narration, the
                            // values 1f and 1, and onSettle. OpenUnique is called while the list
                            // is still borrowed inside the using block.
                            using (ListPool<string>.Block(out narrateTextList)) {
                                narrateTextList.Add(Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.ConsultText, new object[]
                                {
                                    chrByID.GetName(),
                                    targetKnowledgeInfo.GetName()
                                }));
                                PanelInteractionProgress.SetArgs(1f, 1, narrateTextList, null, onSettle);
                                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress, new object[0]);
                            }
                        }
                    });
                    return;
                }
            }
            // Reached for a character entity whose character is missing or has no usable knowledge
            // skills; other entity types produce nothing.
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<global::LocalizationManager>.Instance.GetText(ConstText.NoKnowledgeConsult));
        }
    }
    /// <summary>
    /// Fires event 36 for an environment entity whose object data has IsOn false. Only when neither
    /// trigger call returns true is the random quest system asked to handle the unlock. Both
    /// triggers always run, because they are evaluated into separate variables before the check.
    /// </summary>
    private void UnLock() {
        MapEntityData interactingEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        EnvironmentEntity environmentEntity;
        if ((environmentEntity = (interactingEntity as EnvironmentEntity)) != null && !environmentEntity.GetTarget<EnvironmentObjData>().IsOn) {
            Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 36);
            ctx.SetObjectArg(ContextArgType.TriggerMapEntity, interactingEntity);
            ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            bool anyTriggered = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
            bool specificTriggered = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
            if (anyTriggered || specificTriggered) {
                return;
            }
            SingletonMonoBehaviour<RandomQuestModel>.Instance.TryInteraction(RandomQuestInteractionType.UnLock, interactingEntity.ID, new object[0]);
        }
    }

    /// <summary>
    /// Gates a paid drink with the interacting character, then hands off to DrinkInteraction. The
    /// gates run in this order: gender pairing between target and leader, the leader's mourning
    /// time, SocialContactModel.DemandLoyalty, and whether money covers a fixed cost of 1000. The
    /// cost is passed to the interaction object, not deducted here.
    /// </summary>
    private void DrinkInBrothel()
    {
        MapEntityData targetEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        Character target = targetEntity.GetTarget<Character>();
        Character playerChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // A target with gender value 1 accepts only a leader with value 0 and otherwise records
        // text 1074. A target with value 0 accepts only a leader with value 1 and otherwise
        // records text 1562. A target with any other value ends the method silently.
        if (target.GetGender() == 1)
        {
            if (playerChr.GetGender() != 0)
            {
                string content = Singleton<global::LocalizationManager>.Instance.FormatTextID("1074", new object[]
                {
                    targetEntity.GetName(),
                    Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                });
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content);
                return;
            }
        }
        else
        {
            if (target.GetGender() == 0)
            {
                if (playerChr.GetGender() != 1)
                {
                    string content2 = Singleton<global::LocalizationManager>.Instance.FormatTextID("1562", new object[]
                    {
                        targetEntity.GetName(),
                        Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                    });
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content2);
                    return;
                }
            }
            else
            {
                return;
            }
        }
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
        // The mourning time is compared directly against TotalMinutes. While it is still ahead,
        // text 1331 is recorded and nothing is bought.
        if (socialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
        {
            string content = Singleton<global::LocalizationManager>.Instance.GetText("1331");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content);
            return;
        }

        // A true result from DemandLoyalty blocks the service with text 1245.
        if (SingletonMonoBehaviour<SocialContactModel>.Instance.DemandLoyalty(playerChr, socialData))
        {
            string content2 = Singleton<global::LocalizationManager>.Instance.GetText("1245");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content2);
            return;
        }
        int cost = 1000;
        // With 999 money the player is refused with NotEnoughMoneyAtTravel showing 1000; exactly
        // 1000 passes.
        if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < cost)
        {
            string content3 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.NotEnoughMoneyAtTravel, new object[]
            {
                cost
            });
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content3);
            return;
        }
        // After the pairing gate, a leader with value 1 can only reach here with a target of value
        // 0, and one with value 0 only with a target of value 1. Each leader value therefore maps
        // to one interaction method.
        if(playerChr.GetGender() == 1)
        {
            new DrinkInteraction { targetEntity = targetEntity, playerChr = playerChr, cost = cost }.DrinkInKitchen();
        }
        else if (playerChr.GetGender() == 0)
        {
            new DrinkInteraction { targetEntity = targetEntity, playerChr = playerChr, cost = cost }.DrinkInBrothel();
        }
    }

    /// <summary>
    /// Uses the same gate sequence and fixed cost of 1000 as DrinkInBrothel, but dispatches to the
    /// kitchen or brothel variant of ListenSongInteraction by the leader's gender value.
    /// </summary>
    private void ListenMusicInBrothel()
    {
        MapEntityData targetEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        Character target = targetEntity.GetTarget<Character>();
        Character playerChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // Pairing rules match DrinkInBrothel: text 1074 or 1562 on a mismatch, and a silent return
        // for any other target value.
        if (target.GetGender() == 1)
        {
            if (playerChr.GetGender() != 0)
            {
                string content = Singleton<global::LocalizationManager>.Instance.FormatTextID("1074", new object[]
                {
                    targetEntity.GetName(),
                    Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                });
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content);
                return;
            }
        }
        else
        {
            if (target.GetGender() == 0)
            {
                if (playerChr.GetGender() != 1)
                {
                    string content2 = Singleton<global::LocalizationManager>.Instance.FormatTextID("1562", new object[]
                    {
                        targetEntity.GetName(),
                        Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                    });
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content2);
                    return;
                }
            }
            else
            {
                return;
            }
        }
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
        if (socialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
        {
            string content = Singleton<global::LocalizationManager>.Instance.GetText("1331");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content);
            return;
        }

        if (SingletonMonoBehaviour<SocialContactModel>.Instance.DemandLoyalty(playerChr, socialData))
        {
            string content2 = Singleton<global::LocalizationManager>.Instance.GetText("1245");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content2);
            return;
        }
        int cost = 1000;
        if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < cost)
        {
            string content3 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.NotEnoughMoneyAtTravel, new object[]
            {
                cost
            });
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content3);
            return;
        }
        if (playerChr.GetGender() == 1)
        {
            new ListenSongInteraction { targetEntity = targetEntity, playerChr = playerChr, cost = cost }.ListenSongInKitchen();
        }
        else if (playerChr.GetGender() == 0)
        {
            new ListenSongInteraction { targetEntity = targetEntity, playerChr = playerChr, cost = cost }.ListenSongInBrothel();
        }
    }

    /// <summary>
    /// Prices the service piecewise from the target's appearance: 40 per point up to 30, then 1500
    /// plus 50 per point above 30 up to 40, then 2500 plus 50 per point above 40. Appearance 25
    /// gives 1000, 30 gives 1200, 31 gives 1550, 40 gives 2000 and 45 gives 2750. Zero gives zero,
    /// and the first branch has no lower bound.
    /// </summary>
    public int GetWhoreCost(int appearance)
    {
        if(appearance <= 30)
        {
            return appearance * 40;
        }
        if(appearance <= 40)
        {
            return 1500 + (appearance - 30) * 50;
        }
        return 2500 + (appearance - 40) * 50;
    }
    /// <summary>
    /// Applies the same pairing, mourning and loyalty gates as the other brothel handlers, then
    /// three more. These check the leader's stamina against the stamina cost of general interaction
    /// 40, money against GetWhoreCost of the target's appearance, and the target's impression of
    /// the leader. Nothing is spent here; the costs go on to StartWhore or WhoreInteraction.
    /// </summary>
    private void SexInBrothel()
    {
        MapEntityData targetEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        Character target = targetEntity.GetTarget<Character>();
        Character playerChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        if (target.GetGender() == 1)
        {
            if (playerChr.GetGender() != 0)
            {
                string content = Singleton<global::LocalizationManager>.Instance.FormatTextID("1074", new object[]
                {
                    targetEntity.GetName(),
                    Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                });
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content);
                return;
            }
        }
        else
        {
            if (target.GetGender() == 0)
            {
                if (playerChr.GetGender() != 1)
                {
                    string content2 = Singleton<global::LocalizationManager>.Instance.FormatTextID("1562", new object[]
                    {
                        targetEntity.GetName(),
                        Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                    });
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content2);
                    return;
                }
            }
            else
            {
                return;
            }
        }
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
        if (socialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
        {
            string content = Singleton<global::LocalizationManager>.Instance.GetText("1331");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content);
            return;
        }

        if (SingletonMonoBehaviour<SocialContactModel>.Instance.DemandLoyalty(playerChr, socialData))
        {
            string content2 = Singleton<global::LocalizationManager>.Instance.GetText("1245");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content2);
            return;
        }

        // Stamina is checked before money, so a leader short on both sees only the stamina
        // message, recorded as a system record.
        int staminaCost = GetGeneralInteraction(40).StaminaCost;
        if (playerChr.GetCurrentValue(CharacterPropertyType.Stamina) < staminaCost)
        {
            string content = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.NoStaminaForInteraction, Singleton<global::LocalizationManager>.Instance.GetText(ConstText.You));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, content);
            return;
        }
        // The price follows the target's current appearance at the moment of the interaction,
        // through the piecewise table in GetWhoreCost.
        int cost = GetWhoreCost(target.GetCurrentValue(CharacterPropertyType.Appearance));
        if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < cost)
        {
            string content3 = Singleton<global::LocalizationManager>.Instance.FormatTextID(ConstText.NotEnoughMoneyAtTravel, new object[]
            {
                cost
            });
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, content3);
            return;
        }

        ChrSocialData targetSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(target.ID);
        // Impression is read from the target's side toward the leader, and 50000 or more is
        // required. Below that, the refusal text depends on the target's gender value: 1089 for
        // value 1 and 1569 otherwise.
        if (targetSocialData.GetImpression(playerChr.ID) < 50000)
        {
            if (target.GetGender() == 1)
            {
                string content2 = Singleton<global::LocalizationManager>.Instance.FormatTextID("1089", new object[]
                {
                    target.GetName(),
                    Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                });
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content2);
            }
            else
            {
                string content5 = Singleton<global::LocalizationManager>.Instance.FormatTextID("1569", new object[]
                {
                    target.GetName(),
                    Singleton<global::LocalizationManager>.Instance.GetRespect(target, playerChr)
                });
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, content5);
            }
            return;
        }

        // A leader with value 1 goes through StartWhore in this class, and one with value 0
        // through a new WhoreInteraction. Both receive the same cost, stamina cost and entity.
        if (playerChr.GetGender() == 1)
        {
            StartWhore(target, playerChr, cost, staminaCost, targetEntity);
        }
        else if (playerChr.GetGender() == 0)
        {
            new WhoreInteraction { targetChr = target, playerChr = playerChr, cost = cost, staminaCost = staminaCost, targetEntity = targetEntity }.Whore();
        }
    }
}

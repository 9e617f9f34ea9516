/*
 * Maps trigger command names to private static handlers and runs them; each handler scripts one
 * game event by reading and changing the shared singleton models for map, items, characters,
 * triggers, school and UI. Execute finds a handler by reflection on its C# method name, caches the
 * delegate in FunctionMap, and invokes it with a Context that carries arguments such as the
 * manipulated item or the current trigger. Many handlers open a UI panel and leave the real work
 * to a local callback, so state changes only when the player confirms or a progress bar completes.
 * Some handlers share trigger variables: one writes the stealing item and alliance variables, and
 * another fills in the alliance later.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom.Distribution;
using UnityEngine;
using Random = UnityEngine.Random;
using Util = Custom.Util;

public class TriggerFunction
{
    /// <summary>
    /// Cache of resolved handlers keyed by the exact name passed to Execute. It starts empty and
    /// gains an entry the first time each name is resolved, so reflection runs at most once per
    /// name that matches a method.
    /// </summary>
    private static Dictionary<string, Action<Context>> FunctionMap = new Dictionary<string, Action<Context>>();

    /// <summary>
    /// Runs the handler called funcName. The cached delegate is used when present; otherwise the
    /// method is looked up and cached before the call.
    /// </summary>
    public static void Execute(string funcName, Context context)
    {
        if (!FunctionMap.TryGetValue(funcName, out Action<Context> action))
        {
            Type type = typeof(TriggerFunction);
            // The lookup matches the C# method name, not the string in TriggerCommandMethod.
            // "init_stealing_itemInfoList" therefore finds nothing here, while
            // "InitStealingItemInfoList" does. Only non-public static methods are searched, which
            // covers every handler in this class.
            var method = type.GetMethod(funcName,
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (method != null)
            {
                // A null target binds the static method directly. The method must take exactly one
                // Context and return void, or CreateDelegate cannot build an Action<Context> from
                // it.
                action = (Action<Context>) Delegate.CreateDelegate(typeof(Action<Context>), null, method);
                FunctionMap[funcName] = action;
            }
        }

        action(context);
    }

    [TriggerCommandMethod("Xuanyuan_ThinkWall_BattleSuccess")]
    private static void Xuanyuan_ThinkWall_BattleSuccess(Context context)
    {
        // The interacting entity's InfoID selects which martial special this wall grants. Entities
        // with no entry in XuanyuanEnvSpecialMap end the command with no message and no unlock.
        if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.SpecialGameData.XuanyuanEnvSpecialMap.TryGetValue(
            SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.InfoID, out int specialID))
        {
            return;
        }

        // The local function captures specialID and runs only when the quest message finishes.
        // Until then the battle entities and the lock stay as they are. It removes every entity
        // whose flag map contains "xuanyuandong_battle" and then unlocks the special.
        void unlockSpecial()
        {
            foreach (var pair in SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.EntityFlagMap)
            {
                if (pair.Value.ContainsKey("xuanyuandong_battle"))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(pair.Key,false);
                }
            }

            SingletonMonoBehaviour<CharacterModel>.Instance.UnlockMartialSpecial(specialID);
        }

        QuestMessageData questMessageData = PanelQuestMessage.GetQuestMessageData();
        // OnFinish must be set before ShowQuestMessage so the unlock is tied to this message
        // sequence.
        questMessageData.OnFinish = unlockSpecial;

        EnvironmentObjInfo environmentObjInfo =
            SingletonMonoBehaviour<EnvironmentObjModel>.Instance.GetEnvObjInfo(SingletonMonoBehaviour<MapModel>.Instance
                .InteractingEntity.InfoID, DataType.Game, 0UL);

        // The two messages are added in order: the environment object's "SwitchOnMessage" text
        // first, then localized text 1721. Both are shown in a single ShowQuestMessage call.
        questMessageData.AddMessage(string.Empty,
            environmentObjInfo.GetLanguageText("SwitchOnMessage", true));
        questMessageData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1721"));
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessageData);
    }

    [TriggerCommandMethod("Xuanyuan_ThinkWall_BattleFailed")]
    private static void Xuanyuan_ThinkWall_BattleFailed(Context context)
    {
        // Failure logs text 1720 and runs the same cleanup of "xuanyuandong_battle" entities as
        // the success path, but it unlocks no special.
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1720");
        foreach (var pair in SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.EntityFlagMap)
        {
            if (pair.Value.ContainsKey("xuanyuandong_battle"))
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(pair.Key,false);
            }
        }
    }

    [TriggerCommandMethod("init_stealing_itemInfoList")]
    private static void InitStealingItemInfoList(Context context)
    {
        // Both trigger variables are written here and read later, including by
        // CheckStealingAlliance. "stealing_itemInfo" holds an item info ID, and
        // "stealing_alliance" holds the AllianceId of the martial skill inside that item.
        TriggerVariableData itemInfoIDVariable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("stealing_itemInfo");
        TriggerVariableData allianceVariable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("stealing_alliance");
        
        int myMoral = SingletonMonoBehaviour<SchoolModel>.Instance.Moral;
        using var temp = ListPool<AllianceInfo>.Block(out var alliances);
        foreach (var pair in SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap)
        {
            // Only base-game alliances (ModID 0) that are families and whose key is not "2" are
            // candidates.
            if (pair.Value.ModID != 0 || !pair.Value.IsFamily || pair.Key == "2")
            {
                continue;
            }
            // A negative product means the player's moral and the alliance's moral have opposite
            // signs, so that alliance is skipped. When either value is zero the product is zero
            // and the alliance stays a candidate.
            if(myMoral*pair.Value.Moral < 0)
            {
                continue;
            }

            alliances.Add(pair.Value);
        }
        // Sorts by the school's relation value, highest first. An alliance with no relation record
        // counts as 0, and ties fall back to ascending ID. Example: A at 30, B with no record, C
        // at -10 sorts as A, B, C.
        alliances.Sort((info1, info2) =>
        {
            int rank1f = 0;
            int rank2f = 0;
            if(SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(info1.ID, out var alliance1))
                rank1f = alliance1.RelationValue;
            if(SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(info2.ID, out var alliance2))
                rank2f = alliance2.RelationValue;
            if (rank1f != rank2f)
                return -rank1f.CompareTo(rank2f);
            return info1.ID.CompareTo(info2.ID);
        });
        
        using var temp2 = ListPool<string>.Block(out var itemInfoList);
        // Only the top-ranked alliance after the sort is used. Its goods are filtered to items
        // whose SubType is 24 and Grade is 2.
        foreach (var itemPair in alliances[0].GoodsInfoList)
        {
            if(SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemPair.ItemInfoID, out var itemInfo))
            {
                if(itemInfo.SubType == 24 && itemInfo.Grade == 2)
                    itemInfoList.Add(itemPair.ItemInfoID);
            }
        }
        // One qualifying item is chosen at random. The alliance variable is then derived from that
        // item's contained martial skill; it is written only when the item info exists and has a
        // ContainMartial field, and otherwise keeps its previous value.
        itemInfoIDVariable.StringValue = itemInfoList.GetRandomValue();
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoIDVariable.StringValue, out var itemInfo1))
        {
            if (itemInfo1.TryGetStringField(ItemInfoStringField.ContainMartial, out string martialID))
            {
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                allianceVariable.StringValue = skillInfo.AllianceId;
            }
        }
    }
    
    /// <summary>
    /// Fills "stealing_alliance" from the stored "stealing_itemInfo" using the same ContainMartial
    /// lookup as InitStealingItemInfoList. It does nothing when the alliance variable already has a
    /// value, so an alliance that is already set is never overwritten.
    /// </summary>
    [TriggerCommandMethod("check_stealing_alliance")]
    private static void CheckStealingAlliance(Context context)
    {
        TriggerVariableData allianceVariable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("stealing_alliance");
        if (string.IsNullOrEmpty(allianceVariable.StringValue))
        {
            TriggerVariableData itemInfoIDVariable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("stealing_itemInfo");
            ItemInfo itemInfo1;
            if(SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoIDVariable.StringValue, out itemInfo1))
            {
                if (itemInfo1.TryGetStringField(ItemInfoStringField.ContainMartial, out string martialID))
                {
                    var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                    allianceVariable.StringValue = skillInfo.AllianceId;
                }
            }
        }
    }

    /// <summary>
    /// Registers a two-way ferry route. ferryInfoMap is keyed by "location/region" of the departure
    /// point, and each inner map is keyed the same way by destination. Missing containers are
    /// created on demand. Existing routes are left untouched, so repeated calls add nothing and
    /// keep any costs already stored.
    /// </summary>
    [TriggerCommandMethod("add_ferryinfo_jiangxiadao")]
    private static void AddFerryInfo_JiangXiaDao(Context context)
    {
        var info1 = "jiangxiadao/1";
        var info2 = "hangzhou-wai/jiaxinggang";
        if (SingletonMonoBehaviour<MapModel>.Instance.mUserData.ferryInfoMap == null)
        {
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.ferryInfoMap =
                new Dictionary<string, Dictionary<string, FerryInfo>>();
        }

        if (!SingletonMonoBehaviour<MapModel>.Instance.mUserData.ferryInfoMap.TryGetValue(info1,out var dict1))
        {
            dict1 = new Dictionary<string, FerryInfo>();
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.ferryInfoMap[info1] = dict1;
        }

        if (!dict1.TryGetValue(info2, out var ferryInfo))
        {
            // This direction, from "jiangxiadao/1" to "hangzhou-wai/jiaxinggang", costs 0. The
            // reverse route below costs 300.
            ferryInfo = new FerryInfo()
            {
                LocationID = "hangzhou-wai",
                RegionID = "jiaxinggang",
                Cost = 0,
                MoveToBoat = true
            };
            dict1[info2] = ferryInfo;
        }
        
        

        if (!SingletonMonoBehaviour<MapModel>.Instance.mUserData.ferryInfoMap.TryGetValue(info2, out var dict2))
        {
            dict2 = new Dictionary<string, FerryInfo>();
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.ferryInfoMap[info2] = dict2;
        }

        if (!dict2.TryGetValue(info1, out var ferryInfo2))
        {
            ferryInfo2 = new FerryInfo()
            {
                LocationID = "jiangxiadao",
                RegionID = "1",
                Cost = 300,
                MoveToBoat = true
            };
            dict2[info1] = ferryInfo2;
        }
    }
    
    [TriggerCommandMethod("set_next_act_entity")]
    private static void SetNextActEntity(Context context)
    {
        // The cached "entityId" must be a boxed int, because unboxing with (int) requires that
        // exact type.
        int entityId = (int) context.GetObjCache("entityId");
        // Inserting at index 0 puts this entity ahead of any entities already queued. The Contains
        // check keeps a second call from adding a duplicate, and in that case the existing
        // position is left as it is.
        if (!BattleManager.Instance.NextActEntityIDs.Contains(entityId))
        {
            BattleManager.Instance.NextActEntityIDs.Insert(0, entityId);
        }
    }

    [TriggerCommandMethod("open_appreciate")]
    private static void OpenAppreciate(Context context)
    {
        SingletonMonoBehaviour<AppreciateModel>.Instance.OpenAppreciate();
    }

    [TriggerCommandMethod("use_item_wumingxinfa")]
    private static void UseItem_Wumingxinfa(Context context)
    {
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // A positive "wumingxinfa" flag on the leader means the item was already used
        // successfully. Only text 1518 is logged and no prompt opens.
        int flag0 = SingletonMonoBehaviour<TriggerModel>.Instance.GetCharacterFlagValue(chr.ID, "wumingxinfa");
        if (flag0 > 0)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1518");
        }
        else
        {
            // Runs when the OK/Cancel prompt closes. Requirements are checked only at this point:
            // at least 50000 potential, then at least 8000 max MP. Potential is checked first, so
            // a leader missing both sees only text 1530.
            void confirmCallback(bool confirm)
            {
                if (confirm)
                {
                    if (chr.Potential < 50000)
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1530");
                    }
                    else if (chr.GetMaxValue(CharacterPropertyType.MP) < 8000)
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1529");
                    }
                    else
                    {
                        using var temp = ListPool<string>.Block(out var tipsList);
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1520"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1521"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1522"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1523"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1524"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1525"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1526"));
                        tipsList.Add(Singleton<LocalizationManager>.Instance.GetText("1527"));

                        // All effects are applied here, after the progress panel completes. The
                        // leader is flagged, one "wumingxinfa" is consumed from the backpack,
                        // 50000 potential is removed, and each attribute from LvLi through Lucky
                        // rises by 2. The requirements are not checked again at this point.
                        void successCallback()
                        {
                            SingletonMonoBehaviour<TriggerModel>.Instance.SetCharacterFlag(chr.ID, "wumingxinfa", 1);
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal,
                                "1528");
                            context.TryGetIntArg(ContextArgType.UsedItemPlace, out int usedItemPlace);
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(
                                usedItemPlace == 1 ? InventoryType.Backpack : InventoryType.Backpack,
                                "wumingxinfa",
                                1, false, MsgShowType.None);
                            chr.AddPotential(-50000, false);
                            // The loop depends on the enum order: every CharacterPropertyType
                            // value from LvLi to Lucky inclusive receives the increase.
                            for (CharacterPropertyType type = CharacterPropertyType.LvLi;
                                type <= CharacterPropertyType.Lucky;
                                type++)
                            {
                                chr?.ChangeAttribute(type, 2, ValueAlterMode.Increase);
                            }
                        }

                        PanelInteractionProgress.SetArgs(16, 8, tipsList, null, successCallback);
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
                    }
                }
            }

            // Opening the prompt is the only immediate effect of this branch. Everything else
            // waits on confirmCallback.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData()
                {
                    Buttons = PromptButton.OK | PromptButton.Cancel, Content = Singleton<LocalizationManager>.Instance.GetText("1519"),
                    Callback = confirmCallback
                });
        }
    }
    
    [TriggerCommandMethod("use_item_yinchongxiang")]
    private static void UseItem_Yinchongxiang(Context context)
    {
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
        // The item works only while the leader's dispatch type is Travel. Otherwise the
        // OnlyUseInMap text is logged as a system record.
        if (workData.Dispatch != DispatchType.Travel)
        {
            var str = Singleton<LocalizationManager>.Instance.GetText(ConstText.OnlyUseInMap);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
            return;
        }

        // A "huozhe" count of exactly 0 in the backpack stops the command with text 1447. This
        // item is checked here but is not consumed by this handler.
        if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CompareItemAmount("huozhe",
            false, 0, CompareType.Equal))
        {
            string str = Singleton<LocalizationManager>.Instance.GetText("1447");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            return;
        }

        // The stored queue of results is topped up to 40 entries only once it drops below 4.
        // Example: with 3 left, 37 weighted-random IDs from Noxious_Insect_Map are appended to
        // reach 40. This keeps at least the 4 entries the callback removes.
        if (SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List.Count < 4)
        {
            int addCount = 40 - SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List.Count;
            for (int i = 0; i < addCount; i++)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List.Add(
                    Util.GetRandomByWeight(
                        SingletonMonoBehaviour<ItemModel>.Instance.mGameData.Noxious_Insect_Map, 1f));
            }
        }

        // The manipulated item's data ID is captured now and used by the callback once the
        // progress bar completes.
        context.TryGetIntArg(ContextArgType.ManipulatedItem, out int itemID);
        using var temp = ListPool<string>.Block(out var stringList);

        stringList.Add(Singleton<LocalizationManager>.Instance.GetText("1448"));
        stringList.Add(Singleton<LocalizationManager>.Instance.GetText("1449"));
        stringList.Add(Singleton<LocalizationManager>.Instance.GetText("1450"));
        void callback()
        {
            // The item is fetched again by ID because it may no longer exist when the progress bar
            // completes. In that case nothing is consumed or granted.
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if (itemData == null)
            {
                return;
            }

            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, itemID,
                1, MsgShowType.FloatText);

            using var temp2 = DictionaryPool<string, int>.Block(out var genDict);
            string itemInfoID;
            // Takes the last four queue entries, newest first. Each one is added to the backpack
            // and removed from the end, and genDict counts duplicates so the summary shows one
            // entry per item.
            for (int i = 0; i < 4; i++)
            {
                itemInfoID = SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List[
                    SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List.Count - 1];
                genDict.TryGetValue(itemInfoID, out var num);
                genDict[itemInfoID] = num + 1;
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack,
                    itemInfoID, 1, 0, MsgShowType.None);
                SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List.RemoveAt(
                    SingletonMonoBehaviour<ItemModel>.Instance.mUserData.Noxious_Insect_List.Count - 1);
            }

            StringBuilder stringBuilder = Util.GetStringBuilder();
            foreach (var pair in genDict)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(pair.Key, out var itemInfo))
                {
                    // Each item adds "name×count，". Example: two of X and one of Y give "X×2，Y×1，"
                    // before the trailing separator is trimmed.
                    stringBuilder.AppendFormat("{0}×{1}，", itemInfo.GetText("Name"),
                        pair.Value.ToString());
                }
            }

            // Removes the final separator character. The length check covers the case where no
            // item info was found and nothing was appended.
            if (stringBuilder.Length > 0)
            {
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }

            string message = Singleton<LocalizationManager>.Instance.FormatTextID("1451", stringBuilder.ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, message);
            // The builder came from Util.GetStringBuilder and is returned here only after ToString
            // has produced the message.
            Util.RecycleStringBuiler(stringBuilder);
        }
        // Starts the progress panel that invokes callback. The item is consumed only when that
        // callback runs.
        PanelInteractionProgress.SetArgs(4.5f, 3, stringList, null, callback);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
    }

    [TriggerCommandMethod("use_item_xiaoyaoling")]
    private static void UseItem_Xiaoyaoling(Context context)
    {
        MapInfo curMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurLocation();
        // Travel is allowed only from a City map whose current region is shown on the map. Both
        // checks log the same text 1441.
        if (curMapInfo.MapType != MapInfoType.City)
        {
            string str = Singleton<LocalizationManager>.Instance.GetText("1441");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
            return;
        }

        RegionInfo curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        if (!curRegionInfo.IsShownOnMap)
        {
            string str = Singleton<LocalizationManager>.Instance.GetText("1441");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
            return;
        }
        List<string> cityList = SingletonMonoBehaviour<MapModel>.Instance.GetMainCityMapList();

        // Button IDs are indexes into cityList. The extra button sent with ID cityList.Count, and
        // any larger ID, returns without consuming the token or moving.
        void callback(int id)
        {
            if (id >= cityList.Count)
                return;
            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(cityList[id]);
            // On a valid choice one "gaibang-lingpai" is consumed, the destination is logged in
            // cyan, the party moves to that map's start region, and the character detail panel is
            // closed.
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack,
                "gaibang-lingpai", 1, false, MsgShowType.FloatText);
            string str = Singleton<LocalizationManager>.Instance.FormatTextID("1443",
                mapInfo.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Cyan, str);
            SingletonMonoBehaviour<MapModel>.Instance.MoveTo(mapInfo.ID, mapInfo.StartRegionID, true, true);
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
        }
        var data = new DialogData()
        {
            Content = Singleton<LocalizationManager>.Instance.GetText("1442"),
            DialogID = "Gaibang_Xiaoyaoling",
            Type = DialogType.Custom,
            Callback = callback
        };
        // The dialog is opened first. Its buttons are then broadcast to it, tagged with the same
        // "Gaibang_Xiaoyaoling" DialogID.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, data);

        // A button is created for each main city except the current one, except missing map infos,
        // and except non-base maps (ModID other than 0). Each button keeps its original list index
        // as its ID, so the callback can index cityList directly even when entries are skipped.
        for (int i = 0; i < cityList.Count; i++)
        {
            string cityID = cityList[i];
            if (cityID == curMapInfo.ID)
                continue;
            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(cityID);
            if (mapInfo == null || mapInfo.ModID != 0)
                continue;
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0,
                "Gaibang_Xiaoyaoling", i, mapInfo.GetName());
        }

        // The final button carries ID cityList.Count and the LetItGo text, which the callback
        // treats as cancel.
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0,
            "Gaibang_Xiaoyaoling", cityList.Count, Singleton<LocalizationManager>.Instance.GetText(ConstText.LetItGo));
    }

    [TriggerCommandMethod("use_item_wudaofu0")]
    private static void WudaoFu0(Context context)
    {
        // Like the wudaofu handlers that follow, this forwards the manipulated item's data ID to
        // the matching WudaoModel method. It does nothing when the context has no ManipulatedItem
        // argument.
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu0(itemId);
        }
    }

    [TriggerCommandMethod("use_item_wudaofu1")]
    private static void WudaoFu1(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu1(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu2")]
    private static void WudaoFu2(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu2(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu3")]
    private static void WudaoFu3(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu3(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu4")]
    private static void WudaoFu4(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu4(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu5")]
    private static void WudaoFu5(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu5(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu6")]
    private static void WudaoFu6(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu6(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu7")]
    private static void WudaoFu7(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu7(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu8")]
    private static void WudaoFu8(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu8(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu9")]
    private static void WudaoFu9(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu9(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu10")]
    private static void WudaoFu10(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu10(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu11")]
    private static void WudaoFu11(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu11(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu12")]
    private static void WudaoFu12(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu12(itemId);
        }
    }
    
    [TriggerCommandMethod("use_item_wudaofu13")]
    private static void WudaoFu13(Context context)
    {
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId))
        {
            SingletonMonoBehaviour<WudaoModel>.Instance.UseWudaoFu13(itemId);
        }
    }

    [TriggerCommandMethod("start_wandering")]
    private static void StartWandering(Context context)
    {
        // Starts map travel through MapModel with no checks of its own.
        SingletonMonoBehaviour<MapModel>.Instance.Travel();
    }

    /// <summary>
    /// 解除主角锁定，玩家自由活动
    /// </summary>
    [TriggerCommandMethod("start_game")]
    private static void StartGame(Context context)
    {
        // Runs when the prologue panel finishes and moves the game from the overture into free
        // play. Travel and overture flags are cleared, only the leader is left dispatched, and
        // time is unstopped. Backpack items are moved home, the party is moved to "home" region
        // "0", the constant UI opens and "NewGameStepTwo" is broadcast.
        void callback()
        {
            MapModel.IsTraveling = false;
            GameTempValue.IsOverture = false;
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Clear();
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Add(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            SingletonMonoBehaviour<TimeModel>.Instance.TimeStop = 0;
            SingletonMonoBehaviour<ItemModel>.Instance.MoveBackpackItemWhenBackHome();
            SingletonMonoBehaviour<MapModel>.Instance.MoveTo("home", "0", true, true);
            SingletonMonoBehaviour<GlobalManager>.Instance.OpenConstantUI();
            EventDispatcher.Broadcast("NewGameStepTwo");
            SingletonMonoBehaviour<SchoolModel>.Instance.SetStartValue();
            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo("initialmap0");
            // Each follower's target is reset to -1 before FollowerSet is cleared, so no entity
            // keeps following once the set is empty.
            foreach (var id in SingletonMonoBehaviour<MapEntityModel>.Instance.FollowerSet)
            {
                var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
                entity.UpdateTargetId(-1);
            }
            SingletonMonoBehaviour<MapEntityModel>.Instance.FollowerSet.Clear();
            // Every entity in every region of "initialmap0" is queued for destruction, removing
            // the opening map's contents.
            foreach (var pair in mapInfo.RegionDataDict)
            {
                var regionInfo = pair.Value;
                foreach (var id in regionInfo.EntityIDList)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(id, false);
                }
            }

            // Each player character loses its custom title and gets a new map entity created from
            // PlayerChrInfoID. That entity is placed at "home" region "0". The code reads
            // entities[0], so the create call must produce at least one entity.
            foreach (var chrId in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrId);
                chr.CustomTitle = null;
                using var temp = ListPool<MapEntityData>.Block(out var entities);

                SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID, 1,
                    entities, chrId);
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity("home", "0", entities[0]);
            }

            // Moral is updated last, after school start values and the characters have been set
            // up.
            SingletonMonoBehaviour<SchoolModel>.Instance.UpdateMoral();
        }

        // Navigation is stopped before the prologue opens. The cast to Action turns the local
        // function into a delegate object that can be passed as a panel argument.
        SingletonMonoBehaviour<MapModel>.Instance.StopNavigation();
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prologue, SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.SecondSceneTexts, (Action)callback);
    }

    [TriggerCommandMethod("zuiquan_effect")]
    private static void ZuiquanEffect(Context context)
    {
        var entity = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
        string modifierTag = "eot-hanchang";
        // Does nothing when the battle entity already has an "eot-hanchang" modifier, so the
        // effect never stacks.
        if (entity.Chr.TryGetFirstModifierID(modifierTag, out var value))
        {
            return;
        }
        if (entity.Chr.IsJoinedSchool())
        {
            // School members must supply an item of subtype 21 from the inventory list of that
            // subtype's ParentType.
            SubItemTypeInfo subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(21);
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(entity.Chr.ID);
            var inventoryType = workData.Dispatch == DispatchType.Travel ? InventoryType.Backpack : InventoryType.Backpack;
            var inventoryList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[inventoryType]
                .GetInventoryList(subItemTypeInfo.ParentType);
            ItemData targetItem = null;
            ItemInfo targetItemInfo = null;
            int targetGrade = -1;
            // Picks the highest-grade item of subtype 21 that is not poisoned. Because the
            // comparison is strictly greater, the first item found wins among equal grades.
            // Starting targetGrade at -1 lets any grade of 0 or more qualify.
            foreach (var itemDataId in inventoryList)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataId);
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) &&
                    itemInfo.SubType == 21 && itemInfo.Grade > targetGrade && !itemData.IsPoisoned())
                {
                    targetGrade = itemInfo.Grade;
                    targetItem = itemData;
                    targetItemInfo = itemInfo;
                }
            }
            
            if (targetItem != null)
            {
                // One unit is taken directly from the stack. The item is deleted only when its
                // amount reaches exactly 0, and the UI is notified for the item's resource type.
                targetItem.Amount-= 1;
                if (targetItem.Amount == 0)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(inventoryList, targetItem);
                }
                SingletonMonoBehaviour<ItemModel>.Instance.NotifyUIResourceChanged(targetItemInfo.GetProperty(ItemProperty.ResourceType));
                // The modifier's value is 1 plus the item's grade; for example, a grade 3 item
                // gives 4. When no suitable item is found, no modifier is added.
                entity.Chr.AddModifier(entity.Chr.ID, modifierTag, entity.CurrentTurn, -1, 1 + targetGrade);
            }
        }
        else
        {
            // Characters outside a school get a fixed value of 5 without spending any item.
            entity.Chr.AddModifier(entity.Chr.ID, modifierTag, entity.CurrentTurn, -1, 5);
        }
    }

    /// <summary>
    /// 周江月炼丹奖励
    /// </summary>
    [TriggerCommandMethod("alchemy_bonus")]
    private static void AlchemyBonus(Context context)
    {
        var entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // The logged line is formatted with the interacting entity's target character and the
        // leader.
        string str = TextFormater.FormatDialogueText(Singleton<LocalizationManager>.Instance.GetText("1958"),
            entity.GetTarget<Character>(), leader);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
        int num1 = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
            .GetItemAmount("task-danyao0");
        int num2 = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
            .GetItemAmount("task-danyao1");
        // The full backpack stock of both pills is consumed, even when the amount is 0.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, "task-danyao0",
            num1, false);
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, "task-danyao1",
            num2, false);
        // Each "task-danyao0" pays 125 and each "task-danyao1" pays 225. Example: 3 and 4 pay 375
        // + 900 = 1275.
        int num3 = num1 * 125 +
                   num2 * 225;
        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(num3);
        var itemRewards = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("yangzhou_liandan_rewards");
        var itemCount = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("yangzhou_liandan_count");
        // A "task-danyao1" counts as two points. Every 8 points earn one reward and the remainder
        // carries over in the variable. Example: a previous 5 plus 3 + 4×2 gives 16, which is 2
        // rewards with 0 left.
        itemCount.IntValue += num1 + num2 * 2;
        int rewards = itemCount.IntValue / 8;
            itemCount.IntValue = itemCount.IntValue % 8;
        using var temp = DictionaryPool<string, int>.Block(out var rewardItemDict);
        // Each reward is a random entry from "yangzhou_liandan_rewards". Random.value below 0.5
        // also adds one "julingsan", about half the time. Counts are merged first so each item is
        // added once with its total.
        for (int i = 0; i < rewards; i++)
        {
            string itemInfoId = itemRewards.StringList.GetRandomValue();
            rewardItemDict.TryGetValue(itemInfoId, out var num);
            rewardItemDict[itemInfoId] = num + 1;
            if (Random.value < 0.5f)
            {
                rewardItemDict.TryGetValue("julingsan", out var num2_);
                rewardItemDict["julingsan"] = num2_ + 1;
            }
        }

        foreach (var pair in rewardItemDict)
        {
            var itemInfoId = pair.Key;
            int num = pair.Value;
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemInfoId, num,
                0, MsgShowType.All);
        }

        // The broadcast asks the entity detail view to show its inquiry list again after the
        // exchange.
        EventDispatcher.Broadcast("EntityDetail.ShowInquiryList");
    }

    /// <summary>
    /// 扬州周江月药材加工
    /// </summary>
    [TriggerCommandMethod("process_herb")]
    private static void ProcessHerb(Context context)
    {
        // Processing costs 25 money per herb. The command stops early, with a dialogue line, when
        // the player cannot afford even one or holds no "task-caoyao".
        int cost = 25;
        var entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < cost)
        {
            string str = TextFormater.FormatDialogueText(Singleton<LocalizationManager>.Instance.GetText("1960"),
                entity.GetTarget<Character>(), leader);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            return;
        }
        
        var num1 = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
            .GetItemAmount("task-caoyao");
        if (num1 == 0)
        {
            string str = TextFormater.FormatDialogueText(Singleton<LocalizationManager>.Instance.GetText("1959"),
                entity.GetTarget<Character>(), leader);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            return;
        }

        // Receives the amount chosen in the edit panel. It charges value × 25, consumes that many
        // herbs and adds the same number of "task-paozhiyaocai".
        void callback(int value)
        {
            string value2 = Singleton<LocalizationManager>.Instance.GetText("1962");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, value2);
            value2 = Singleton<LocalizationManager>.Instance.FormatTextID("1963", entity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, value2);
            SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-value * cost);
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack,"task-caoyao", value, false);
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, "task-paozhiyaocai", value, 0);
        }
        var uiArgs = PanelEditAmount.GetArgs();
        uiArgs.MinValue = 1;
        // The maximum is the smaller of what money allows and herbs held. Example: 130 money and
        // 10 herbs give min(5, 10) = 5. The early returns guarantee a maximum of at least 1,
        // matching MinValue.
        uiArgs.MaxValue = Mathf.Min(SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() / cost, num1);
        uiArgs.CurValue = uiArgs.MaxValue;
        uiArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1961");
        uiArgs.Cost = cost;
        uiArgs.CostLabel = Singleton<LocalizationManager>.Instance.GetText("1781");
        uiArgs.Callback = callback;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
    }

    /// <summary>
    /// 扬州周江月用药材炼丹
    /// </summary>
    [TriggerCommandMethod("process_alchemy")]
    private static void ProcessAlchemy(Context context)
    {
        var trigger = context.GetObjectArg<Trigger>(ContextArgType.CurTrigger);
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        int lvl = leader.GetKnowledgeLevel("medicine");
        // Between 1 and 5 processed herbs are used per run. Clamp raises a count of 0 to 1.
        int num = Mathf.Clamp(SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
            .GetItemAmount("task-paozhiyaocai"), 1, 5);
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, "task-paozhiyaocai",
            num, false, MsgShowType.FloatText);
        int consume = 0;
        int consume2 = 0;
        // Each herb rolls Random.Range(0, 450), which gives 0 to 449. It becomes the better pill
        // "task-danyao1" when the medicine level exceeds the roll, so level 90 succeeds about 20%
        // of the time and level 450 or more always does.
        for (int i = 0; i < num; i++)
        {
            if (lvl > Random.Range(0, 450))
            {
                consume2++;
            }
            else
            {
                consume++;
            }
        }

        // Any better pill selects trigger text "2" and 90000–120000 medicine experience; otherwise
        // text "1" and 30000–40000 apply. Experience is granted only while the level is below 250,
        // because the integer Random.Range excludes its upper bound.
        if (consume2 > 0)
        {
            string str = trigger.GetText("2");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            if (lvl < 250)
            {
                var knowledgeData = leader.LearnKnowledgeSkill("medicine");
                knowledgeData.GainExp(leader, Random.Range(90000, 120001));
                str = trigger.GetText("6");
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            }
        }
        else
        {
            string str = trigger.GetText("1");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            if (lvl < 250)
            {
                var knowledgeData = leader.LearnKnowledgeSkill("medicine");
                knowledgeData.GainExp(leader, Random.Range(30000, 40001));
                str = trigger.GetText("6");
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            }
        }

        // consume2 + consume equals num, which is at least 1 after the clamp.
        if (consume2 + consume > 0)
        {
            foreach (int chrId in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrId);
                int val = chr.GetCurrentValue(CharacterPropertyType.Lucky);
                // Each dispatched character rolls potential between consume×40 + consume2×80 and
                // consume×45 + consume2×85 inclusive. Example: 2 normal and 1 better pill give a
                // roll from 160 to 175.
                int luck = Random.Range(consume * 40 + consume2 * 80,
                    consume * 45 + consume2 * 85 + 1);
                float rate = 1f;
                // Non-leaders get 70%, and a luck check with Lucky multiplies the rate by 1.2.
                // Example: a non-leader who rolled 170 and passed the check gets ceil(170 × 0.84)
                // = ceil(142.8) = 143.
                if (chrId != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    rate = 0.7f;
                }

                if (Util.IsLuckEffected(val, 0.01f))
                {
                    rate *= 1.2f;
                }

                luck = Mathf.CeilToInt(luck * rate);
                chr.AddPotential(luck);
            }
        }

        // Pills are added after potential is granted: consume2 of "task-danyao1" and consume of
        // "task-danyao0".
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, "task-danyao1", consume2
            , 0, MsgShowType.All);
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, "task-danyao0", consume,
            0, MsgShowType.All);
    }

    [TriggerCommandMethod("open_fairyland")]
    private static void OpenFairyLand(Context context)
    {
        // The "as" cast gives null when the cached "fairyId" is not a string. The close and finish
        // handlers below read the same key.
        string fairyId = context.GetObjCache("fairyId") as string;
        SingletonMonoBehaviour<FairylandModel>.Instance.OpenFairyland(fairyId);
    }

    [TriggerCommandMethod("close_fairyland")]
    private static void CloseFairyLand(Context context)
    {
        string fairyId = context.GetObjCache("fairyId") as string;
        SingletonMonoBehaviour<FairylandModel>.Instance.CloseFairyLand(fairyId);
    }

    [TriggerCommandMethod("finish_fairyland")]
    private static void FinishFairyLand(Context context)
    {
        string fairyId = context.GetObjCache("fairyId") as string;
        SingletonMonoBehaviour<FairylandModel>.Instance.FinishFairyland(fairyId);
    }

    /// <summary>
    /// 初始化无毒堂问诊事件
    /// </summary>
    [TriggerCommandMethod("init_mushroom_wudaodaily")]
    static void InitMushroom_WuduDaily(Context context)
    {
        // Trigger variable "54" receives the combined answer text built from the second element of
        // each chosen line.
        var variable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("54");
        var questData = context.GetObjectArg<RandomQuestData>(ContextArgType.TriggerRandomQuest);
        // The main entity is EntityIDList[1], and indexes 2 to 5 are used below, so the quest must
        // list at least six entity IDs.
        string mainEntityID = questData.EntityIDList[1];
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(mainEntityID);
        var trigger = context.GetObjectArg<Trigger>(ContextArgType.CurTrigger);
        using var temp = ListPool<int>.Block(out var curLines);
        using var temp2 = ListPool<CompoundData<string, string>>.Block(out var curTexts);
        // One random line is chosen from each list in WuduDailyTexts. The format calls read
        // indexes 0 to 4, so at least five lists are required, and each must be non-empty.
        foreach (var cachedList in SingletonMonoBehaviour<RandomQuestModel>.Instance.mGameData.WuduDailyTexts)
        {
            int idx = Random.Range(0, cachedList.Count);
            curLines.Add(idx);
            curTexts.Add(cachedList[idx]);
        }
        
        // The main entity's description is built from the first element of each chosen line. The
        // variable gets the second elements from the same picks.
        string str0 = Singleton<LocalizationManager>.Instance.Format(trigger.GetText("0"), curTexts[0].Item1, curTexts[1].Item1,
            curTexts[2].Item1, curTexts[3].Item1, curTexts[4].Item1);
        entityData.CustomDesc = str0;
        str0 = Singleton<LocalizationManager>.Instance.Format(trigger.GetText("1"), curTexts[0].Item2, curTexts[1].Item2,
            curTexts[2].Item2, curTexts[3].Item2, curTexts[4].Item2);
        variable.StringValue = str0;
        
        // Entities 2 to 5 each get a description in which list i-1 uses a different line. newIdx
        // adds 1 to Count-1 and wraps, so with at least two lines it never equals the original.
        // Example: Count 4 and original 2 give 3, 0 or 1. The replacement stays in curTexts, so
        // later entities also carry the earlier replacements.
        for (int i = 2; i < 6; i++)
        {
            var cachedList = SingletonMonoBehaviour<RandomQuestModel>.Instance.mGameData.WuduDailyTexts[i - 1];
            var entityData2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(questData.EntityIDList[i]);
            int newIdx = curLines[i - 1] + Random.Range(1, cachedList.Count);
            newIdx %= cachedList.Count;
            curTexts[i-1] = cachedList[newIdx];
            str0 = Singleton<LocalizationManager>.Instance.Format(trigger.GetText("0"), curTexts[0].Item1, curTexts[1].Item1,
                curTexts[2].Item1, curTexts[3].Item1, curTexts[4].Item1);
            entityData2.CustomDesc = str0;
        }
        
        
    }

    /// <summary>
    /// 按主角阶位初始化五毒日常敌人的实力
    /// </summary>
    [TriggerCommandMethod("init_enemy_wudaodaily")]
    static void InitEnemy_WuduDaily(Context context)
    {
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // The enemy being set up is the entity created most recently by the trigger model, and chr
        // is its target character.
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.LastCreatedEntityID);
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entityData.TargetID);
        int rank = leader.GetRank();
        var battleDef = chr.GetStat(CharacterPropertyType.Def);
        var speed = chr.GetStat(CharacterPropertyType.ForceDef);
        var baseHp = chr.GetStat(CharacterPropertyType.HP);
        string m_id;
        int m_lvl;
        string m_name;
        int five;
        // The leader's rank picks a tier. Below 5 gives tier 1, 5 to 7 gives tier 2, and 8 or more
        // gives tier 3. Each tier raises the Def, ForceDef and HP bases, the base attribute value
        // and the martial skill suffix.
        if (rank < 5)
        {
            five = 30;
            battleDef.SetBaseValue(1500);
            speed.SetBaseValue(1500);
            baseHp.SetBaseValue(3500);
            m_lvl = 1;
            // The character's InfoID chooses the skill family and modifier tag. "106" and any
            // other ID fall to the default case.
            switch (chr.InfoID)
            {
                case "103":
                    m_id = "wugong1";
                    m_name = "320";
                    break;
                case "105":
                    m_id = "zhizhu1";
                    m_name = "323";
                    break;
                case "106":
                default:
                    m_id = "xiezi1";
                    m_name = "324";
                    break;
            }

        }
        else if(rank < 8)
        {
            five = 50;
            battleDef.SetBaseValue(2500);
            speed.SetBaseValue(2500);
            baseHp.SetBaseValue(7000);
            m_lvl = 2;
            switch (chr.InfoID)
            {
                case "103":
                    m_id = "wugong2";
                    m_name = "320";
                    break;
                case "105":
                    m_id = "zhizhu2";
                    m_name = "323";
                    break;
                case "106":
                default:
                    m_id = "xiezi2";
                    m_name = "324";
                    break;
                
            }
        }
        else
        {
            five = 75;
            battleDef.SetBaseValue(3500);
            speed.SetBaseValue(3500);
            baseHp.SetBaseValue(10500);
            m_lvl = 3;
            switch (chr.InfoID)
            {
                case "103":
                    m_id = "wugong3";
                    m_name = "320";
                    break;
                case "105":
                    m_id = "zhizhu3";
                    m_name = "323";
                    break;
                case "106":
                default:
                    m_id = "xiezi3";
                    m_name = "324";
                    break;
                
            }
        }
        // Every attribute from LvLi to Lucky in enum order gets the tier's flat base value: 30, 50
        // or 75.
        for (CharacterPropertyType characterPropertyType = CharacterPropertyType.LvLi; characterPropertyType <= CharacterPropertyType.Lucky; characterPropertyType++)
        {
            var stat = chr.GetStat(characterPropertyType);
            stat.SetBaseValue(five);
        }

        // The modifier found under the m_name tag gets its "lvl" custom value set to the tier.
        // Nothing happens when no such modifier exists.
        if (chr.TryGetFirstModifierID(m_name, out int modifierId))
        {
            var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierId);
            if (modifier != null)
            {
                modifier.SetCustomValue("lvl", m_lvl);
            }
        }
        // The chosen skill is set to level 500 and placed in equipment slots 1 to 3.
        chr.ChangeMartialSkillLevel(m_id, 500, ValueAlterMode.Set);
        chr.EquipMartials[3] = m_id;
        chr.EquipMartials[1] = m_id;
        chr.EquipMartials[2] = m_id;
        // Stats are recomputed after the base values and skills change. Filling HP and MP to their
        // maximums must come after this, so the new maximums are used.
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(chr);
        chr.UpdateMartialRank();
        chr.SetStatRawValue(CharacterPropertyType.HP, chr.GetMaxValue(CharacterPropertyType.HP));
        chr.SetStatRawValue(CharacterPropertyType.MP, chr.GetMaxValue(CharacterPropertyType.MP));
    }

    [TriggerCommandMethod("try_unlock_achivement_zhixian13")]
    static void TryUnlockAchivement_Zhixian13(Context context)
    {
        // The "zhixian_13" achievement unlocks through the distribution channel only when
        // IsProvokeBattleTriggered(0) returns false.
        if (!SingletonMonoBehaviour<BattleModel>.Instance.IsProvokeBattleTriggered(0))
            DistributionManager.Instance.Channel.UnlockAchievement("zhixian_13", true);
    }
}

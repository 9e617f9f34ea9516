/*
 * Runs debug actions by name. Execute looks up a private static method of this class by
 * reflection, binds it as a System.Action and caches the delegate. Some actions change game state
 * at once through singleton models, such as items, skills, time, buildings and timers. Most open a
 * chain of UI panels instead: a selection panel whose callback opens another panel, ending in an
 * integer or enum editor whose callback applies the value. Nested lambdas capture the earlier
 * picks, such as character IDs, skill IDs or an alliance ID, so the last callback can apply the
 * change to all of them.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;

public class DebugFunctions
{
    /// <summary>
    /// Holds delegates by method name. Execute fills it on first use, and no code here removes
    /// entries, so each bound action is reflected only once per process.
    /// </summary>
    private static Dictionary<string, System.Action> FunctionMap = new Dictionary<string, System.Action>();

    /// <summary>
    /// Case-sensitive name lookup: the first Execute("SetTime") reflects on this class and caches
    /// the delegate, and later calls with the same name take it straight from FunctionMap.
    /// </summary>
    public static void Execute(string funcName)
    {
        System.Action func;
        if (!FunctionMap.TryGetValue(funcName, out func))
        {
            var type = typeof(DebugFunctions);
            // Static | NonPublic limits the search to non-public static members, so the public
            // Execute and any instance methods are never matched.
            var method = type.GetMethod(funcName, BindingFlags.Static | BindingFlags.NonPublic);
            if (method != null)
            {
                // Binding to System.Action only works for a void method with no parameters;
                // CreateDelegate throws ArgumentException for any other signature. The null target
                // is what a static method needs.
                func = (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), null, method);
                // Only names that resolved to a method are cached, so a name with no method goes
                // through reflection again on every call.
                FunctionMap[funcName] = func;
            }
        }

        func();
    }

    /// <summary>
    /// Clears every obstacle entity from the map. It then places at most one of each listed
    /// construction into building regions that hold no school building and whose numeric ID fits
    /// the current school level, and completes each one at once.
    /// </summary>
    private static void AllBuilding()
    {
        var buildingMap = SingletonMonoBehaviour<ObstacleModel>.Instance.GetAllObstacles();
        foreach (var v in buildingMap)
        {
            var building = v.Value;
            // Every character listed on a building is unscheduled before any entity is destroyed.
            foreach (var chrID in building.ChrList)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
            }
        }

        // The keys are copied into a separate list before destruction, so the loop does not depend
        // on buildingMap staying unchanged; enumerating a Dictionary's Keys while it changes
        // throws InvalidOperationException.
        using (ListPool<string>.Block(out var list))
        {
            list.AddRange(buildingMap.Keys);
            foreach (var entityID in list)
                SingletonMonoBehaviour<MapEntityModel>.Instance.DestructEntityImmediate(entityID,
                    EntityDestructType.Remove);
        }

        buildingMap.Clear();

        // Construction IDs are tried in this order. The i-th ID is paired with the i-th region
        // after reordering, so at most min(20, free regions) placements happen.
        var constructionList = new[]
        {
            19, 0, 1, 2, 3, 4, 5, 6, 7, 8, 10, 11, 14, 17, 18, 12, 22, 23, 25, 26
        };

        // The school level sets the highest region number that may be used: level 0 allows up to
        // 42, level 1 up to 49, level 2 up to 63, and any other value up to 77.
        var schoolLevel = SingletonMonoBehaviour<SchoolModel>.Instance.GetSchoolLevel();
        var regionMaxCount = 0;
        if (schoolLevel == 0)
            regionMaxCount = 42;
        else if (schoolLevel == 1)
            regionMaxCount = 49;
        else if (schoolLevel == 2)
            regionMaxCount = 63;
        else
            regionMaxCount = 77;

        using (ListPool<string>.Block(out var emptyBuildingRegions))
        {
            // Region IDs are strings that are later parsed as integers, so every building region
            // ID on the home map must be numeric or int.Parse throws FormatException.
            var buildingIDList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(
                SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, RegionAttributes.BuildingRegion);

            foreach (var buildingID in buildingIDList)
            {
                var regionInfo =
                    SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(
                        SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, buildingID);

                var hasSchoolBuilding = false;
                // A region counts as occupied as soon as one of its entities has the
                // SchoolBuilding property; the search stops at the first match.
                foreach (var entityID in regionInfo.EntityIDList)
                {
                    var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    if (entityData.HasProperty(EntityProperty.SchoolBuilding))
                    {
                        hasSchoolBuilding = true;
                        break;
                    }
                }

                if (!hasSchoolBuilding)
                {
                    // Example: at school level 1 the limit is 49, so region "50" is skipped and
                    // "49" is kept.
                    if (int.Parse(buildingID) > regionMaxCount) continue;

                    emptyBuildingRegions.Add(buildingID);
                }
            }

            if (emptyBuildingRegions.Count > 0)
            {
                // The order RandomSort leaves decides which region each construction ID is paired
                // with.
                emptyBuildingRegions.RandomSort();

                // The loop ends at whichever list runs out first. With 5 free regions, only the
                // first 5 construction IDs are considered.
                for (int i = 0; i < constructionList.Length && i < emptyBuildingRegions.Count; i++)
                {
                    var constructionID = constructionList[i];
                    var temp = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount(constructionID,
                        CityBuildStatus.Count);
                    // A construction whose count is already above zero is skipped, but its index
                    // is still used, so its paired region stays empty. Example: if ID 19 exists,
                    // region index 0 is left unused and ID 0 goes to index 1.
                    if (temp > 0) continue;

                    var building = SingletonMonoBehaviour<BuildingModel>.Instance.AddBuilding(constructionID,
                        SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, emptyBuildingRegions[i]);

                    // FinishBuilding is called on the building AddBuilding just returned, so each
                    // placed construction is completed in the same step.
                    SingletonMonoBehaviour<BuildingModel>.Instance.FinishBuilding(building);
                }
            }
        }
    }

    /// <summary>
    /// Sets each started escort order's CurrentDistance to ObjectDistance plus ChangedDistance. For
    /// example, 300 and -20 give 280. If Data or StartedOrderMap is null, nothing changes.
    /// </summary>
    private static void CompleteEscort()
    {
        if (SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.Data?.StartedOrderMap != null)
            foreach (var kv in SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.Data.StartedOrderMap)
            {
                var order = kv.Value;
                order.CurrentDistance = order.ObjectDistance + order.ChangedDistance;
            }
    }

    private static void SetAccumulatePoint()
    {
        // Two steps. The selection panel returns a point ID, then an integer editor bounded by 0
        // and PointLimit returns the value.
        System.Action<string> callback = (id) =>
        {
            // id is captured here, so the value entered later goes to the point entry picked in
            // the first panel.
            System.Action<int> callback = (value) =>
            {
                // ValueAlterMode.Set replaces the stored points rather than adding to them.
                SingletonMonoBehaviour<PointStoreModel>.Instance.SetAccumulatePoint(id, value, ValueAlterMode.Set,
                    false, -1);
            };

            PanelEditorInteger.Open(SingletonMonoBehaviour<PointStoreModel>.Instance.mGameData.PointLimit, 0,
                SingletonMonoBehaviour<PointStoreModel>.Instance.mGameData.PointLimit, "设置积分", callback);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAccumulatePoint,
            new object[] {callback});
    }

    private static void SetPrestige()
    {
        // The entered value is passed to ChangePrestige with MsgShowType.None.
        System.Action<int> callback = (value) =>
        {
            SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(value, MsgShowType.None);
        };

        // Both the start and the upper bound come from PrestigeInterval[1], so that array needs at
        // least two elements. The lower bound passed is 1.
        PanelEditorInteger.Open(SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PrestigeInterval[1], 1,
            SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PrestigeInterval[1], "增加声望", callback);
    }

    private static void ChangePosition()
    {
        // Moves to the Key and Value of the first selected pair. The callback reads list[0], so
        // the panel must return at least one pair.
        System.Action<List<KeyValuePair<string, string>>> callback = (list) =>
        {
            SingletonMonoBehaviour<MapModel>.Instance.MoveTo(list[0].Key, list[0].Value, true, true);
        };
        // The region panel receives the current LocationID, then 1, then the callback.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion, new object[]
        {
            SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, 1, callback
        });
    }

    private static void TriggerSchoolEvent()
    {
        // Both flags are set together: daily events are enabled and DailyEventChance becomes 1.
        SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.EnableDailyEvent = true;
        SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.DailyEventChance = 1;
    }

    private static void AddMartial()
    {
        using (ListPool<string>.Block(out var skillIDList))
        {
            // The skill list is filled with -1 as the filter and passed to the panel through the
            // static SetArgs, because OpenUnique itself gets an empty argument array.
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillList(-1, skillIDList);
            System.Action<List<string>> callback = (list) =>
            {
                // Each skill ID picked in the panel is collected; int.MaxValue as the limit leaves
                // no practical cap on how many can be picked.
                foreach (var id in list)
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill(id);
            };

            PanelSelectMartialSkill.SetArgs(skillIDList, callback, int.MaxValue);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill, new object[] { });
        }
    }

    private static void AddAllMartial()
    {
        // Collects every entry returned by GetAllMartialSkillInfos, including those marked
        // Unavailable.
        foreach (var kv in SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos())
            SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill(kv.Key);
    }

    private static void AddAllAvailableMartial()
    {
        foreach (var kv in SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos())
        {
            var info = kv.Value;
            // Unlike AddAllMartial, entries flagged Unavailable are skipped.
            if (info.Unavailable)
                continue;

            SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill(kv.Key);
        }
    }

    private static void AddItem()
    {
        System.Action<List<string>> callback = (itemInfoIDList) =>
        {
            // Amount cap rule: 99999 normally, and 100000000 only when exactly one item is picked
            // and it is MoneyID. Picking money together with any other item keeps the cap at
            // 99999.
            var maxCount = 99999;
            if (itemInfoIDList.Count == 1 &&
                itemInfoIDList[0] == SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID) maxCount = 100000000;

            System.Action<int> amountCallback = (amount) =>
            {
                foreach (var itemInfoID in itemInfoIDList)
                {
                    ItemInfo itemInfo;
                    // Picked IDs without an ItemInfo are skipped without notice.
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out itemInfo))
                    {
                        // Equipment and books are added one at a time, as each is presumably
                        // a separate instance. Other types are added as one stack of amount.
                        if (itemInfo.Type == (int) ItemType.Equipment || itemInfo.Type == (int) ItemType.Book)
                            for (var i = 0; i < amount; i++)
                                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(
                                    InventoryType.Vault, itemInfoID, 1, 0);
                        else
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault,
                                itemInfoID, amount);
                    }
                }
            };

            // One amount is asked for and applied to every picked item.
            PanelEditorInteger.Open(1, 1, maxCount, "数量", amountCallback);
        };

        using (ListPool<ItemInfo>.Block(out var itemInfoList))
        {
            // Fills the pooled list with item infos using -1 as the type, then passes the list, 10
            // and the callback to the item list panel.
            SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfoList);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList,
                new object[] {itemInfoList, 10, callback});
        }
    }

    private static void AddAllItem()
    {
        // Puts every item whose info exists and is not Unavailable into the Vault.
        var map = SingletonMonoBehaviour<ItemModel>.Instance.GetAllItemInfoMap();
        foreach (var kv in map)
        {
            var itemInfoID = kv.Key;
            ItemInfo itemInfo;
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out itemInfo))
                continue;
            if (!itemInfo.Unavailable)
            {
                var amount = 1;
                // Items with MaxStack 1 are added once; all other items are added as 1000 in a
                // single call.
                if (itemInfo.MaxStack == 1)
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemInfoID,
                        amount);
                else
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemInfoID,
                        1000);
            }
        }
    }

    /// <summary>
    /// Follows the same path as AddItem, but targets the Backpack and passes 0 and MsgShowType.All
    /// on every AddItem call.
    /// </summary>
    private static void AddItemToBackpack()
    {
        System.Action<List<string>> callback = (itemInfoIDList) =>
        {
            var maxCount = 99999;
            if (itemInfoIDList.Count == 1 &&
                itemInfoIDList[0] == SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID) maxCount = 100000000;

            System.Action<int> amountCallback = (amount) =>
            {
                foreach (var itemInfoID in itemInfoIDList)
                {
                    ItemInfo itemInfo;
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out itemInfo))
                    {
                        // Equipment and books are added in amount separate calls of 1. Other types
                        // get one call for the whole amount.
                        if (itemInfo.Type == (int) ItemType.Equipment || itemInfo.Type == (int) ItemType.Book)
                            for (var i = 0; i < amount; i++)
                                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(
                                    InventoryType.Backpack, itemInfoID, 1, 0,
                                    MsgShowType.All);
                        else
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack,
                                itemInfoID, amount, 0, MsgShowType.All);
                    }
                }
            };

            PanelEditorInteger.Open(1, 1, maxCount, "数量", amountCallback);
        };

        using (ListPool<ItemInfo>.Block(out var itemInfoList))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfoList);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList,
                new object[] {itemInfoList, 10, callback});
        }
    }

    private static void SetChrMartialLevel()
    {
        // Three steps: pick characters, then skills, then a level. Each closure keeps the earlier
        // picks, so the final callback sets every picked skill on every picked character.
        System.Action<List<int>> callback = (chrIDList) =>
        {
            using (ListPool<string>.Block(out var skillIDList))
            {
                SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillList(-1, skillIDList);
                System.Action<List<string>> callback = (list) =>
                {
                    System.Action<int> amountCallback = (level) =>
                    {
                        foreach (var chrID in chrIDList)
                        {
                            // Each character ID comes from GetPlayerChrIDList through the
                            // selection panel, and GetChrByID resolves it when the level is
                            // applied.
                            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                            foreach (var skillID in list)
                                chr.ChangeMartialSkillLevel(skillID, level, ValueAlterMode.Set);
                        }
                    };

                    // The level range passed is 0 to 500, starting at 500; ValueAlterMode.Set
                    // overwrites the current level.
                    PanelEditorInteger.Open(500, 0, 500, "等级", amountCallback);
                };

                PanelSelectMartialSkill.SetArgs(skillIDList, callback, int.MaxValue);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill, new object[] { });
            }
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetChrKnowledgeLevel()
    {
        // Same flow as SetChrMartialLevel, but for knowledge skills. The knowledge panel is opened
        // with its own args object instead of static SetArgs.
        System.Action<List<int>> callback = (chrIDList) =>
        {
            System.Action<List<string>> skillCallback = (knowledgeIDList) =>
            {
                System.Action<int> levelCallback = (level) =>
                {
                    foreach (var chrID in chrIDList)
                    {
                        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                        foreach (var knowledgeID in knowledgeIDList)
                            chr.ChangeKnowledgeSkillLevel(knowledgeID, level, ValueAlterMode.Set);
                    }
                };

                PanelEditorInteger.Open(500, 0, 500, "等级", levelCallback);
            };

            var args = new SelectKnowledgeArgs
            {
                KnowledgeIDList = new List<string>(SingletonMonoBehaviour<KnowledgeModel>.Instance
                    .GetAllKnowledgeSkillInfos().Keys),
                MaxCount = int.MaxValue,
                Callback = skillCallback,
                ChrID = -1
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectKnowledge, new object[] {args});
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetChrAllMartialLevel()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            // The full skill map is fetched once, when the characters are chosen, and read when
            // the level arrives, so every skill in it is set for each character.
            var martialInfoMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
            System.Action<int> levelCallback = (level) =>
            {
                foreach (var chrID in chrIDList)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    foreach (var kv in martialInfoMap)
                        chr.ChangeMartialSkillLevel(kv.Key, level, ValueAlterMode.Set);
                }
            };

            PanelEditorInteger.Open(500, 0, 500, "等级", levelCallback);
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetChrAllAvailableMartialLevel()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            var martialInfoMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
            System.Action<int> levelCallback = (level) =>
            {
                foreach (var chrID in chrIDList)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    foreach (var kv in martialInfoMap)
                    {
                        // Differs from SetChrAllMartialLevel only in skipping entries marked
                        // Unavailable.
                        if (kv.Value.Unavailable)
                            continue;

                        chr.ChangeMartialSkillLevel(kv.Key, level, ValueAlterMode.Set);
                    }
                }
            };

            PanelEditorInteger.Open(500, 0, 500, "等级", levelCallback);
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetChrProperty()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            // The enum editor is given typeof(CharacterPropertyType) and returns the picked member
            // as an int, which is cast back to look up the property's range.
            System.Action<int> propertyCallback = (chrProperty) =>
            {
                System.Action<int> levelCallback = (value) =>
                {
                    foreach (var chrID in chrIDList)
                    {
                        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                        chr.ChangeAttribute((CharacterPropertyType) chrProperty, value, ValueAlterMode.Set);
                    }
                };

                var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(
                    (CharacterPropertyType) chrProperty);
                // Properties flagged ComplexStat use 0 as the lower bound; all others use the
                // property's own minValue. The upper bound is always maxValue.
                if (property.HasFlag(ChrPropertyFlags.ComplexStat))
                    PanelEditorInteger.Open(property.maxValue, 0, property.maxValue, "设置属性", levelCallback);
                else
                    PanelEditorInteger.Open(property.maxValue, property.minValue, property.maxValue, "设置属性",
                        levelCallback);
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
                new object[] {typeof(CharacterPropertyType), propertyCallback});
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetChrCoreProperty()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            System.Action<int> levelCallback = (value) =>
            {
                foreach (var chrID in chrIDList)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    // Steps through the enum by incrementing from LvLi up to and including WenShi,
                    // so every member whose numeric value lies between those two gets the same
                    // value.
                    for (var chrProperty = CharacterPropertyType.LvLi;
                         chrProperty <= CharacterPropertyType.WenShi;
                         chrProperty++)
                        chr.ChangeAttribute(chrProperty, value, ValueAlterMode.Set);
                }
            };

            // The editor's range for all properties in that span is taken from GenGu's property
            // info.
            var property = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(
                CharacterPropertyType.GenGu);
            PanelEditorInteger.Open(property.maxValue, property.minValue, property.maxValue, "设置四维属性",
                levelCallback);
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetZhenqi()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            System.Action<int> levelCallback = (value) =>
            {
                // The entered value is passed to AddZhenqi once per picked character.
                foreach (var chrID in chrIDList)
                    SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(chrID, value);
            };

            // MaxZhenqi is cast to int for both the start and the upper bound; the lower bound is
            // 0.
            PanelEditorInteger.Open((int) SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxZhenqi, 0,
                (int) SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxZhenqi, "设置真气",
                levelCallback);
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void SetTime()
    {
        System.Action<int> callback = (timeNumber) =>
        {
            // The editor's result is turned into a total quarter count. Only values at or after
            // the current TotalQuarters are applied, so earlier times are ignored.
            var totalQuarters = SingletonMonoBehaviour<TimeModel>.Instance.CalcTotalQuarters(timeNumber);
            if (totalQuarters >= SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters)
                SingletonMonoBehaviour<TimeModel>.Instance.mUserData.mGameNow = totalQuarters * 900;
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorTime, new object[] {0, callback});
    }

    private static void SetAllianceRelation()
    {
        System.Action<string> callback = (allianceID) =>
        {
            System.Action<int> amountCallback = (level) =>
            {
                // The picked enum level selects a relation info, and the alliance's relation is
                // set to that level's MaxValue rather than to a typed number.
                var relationInfo =
                    SingletonMonoBehaviour<AllianceModel>.Instance.GetRelationInfo(
                        (AllianceRelationLevel) level);
                var value = relationInfo.MaxValue;
                SingletonMonoBehaviour<SchoolModel>.Instance.ChangeAllianceRelationValue(allianceID, value,
                    ValueAlterMode.Set, MsgShowType.Record, true);
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
                new object[] {typeof(AllianceRelationLevel), amountCallback});
        };

        // The alliance panel receives "0" and the callback; the same pair is used by the other
        // alliance actions below.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAlliance, new object[] {"0", callback});
    }

    private static void AddAllianceOwnFavor()
    {
        System.Action<string> callback = (allianceID) =>
        {
            System.Action<int> amountCallback = (value) =>
            {
                // ValueAlterMode.Increase adds the entered amount, which ranges from 1 to
                // FavorLimit.
                SingletonMonoBehaviour<AllianceModel>.Instance.ChangeAllianceOwnFavor(allianceID, value,
                    ValueAlterMode.Increase, MsgShowType.Record);
            };

            PanelEditorInteger.Open(SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FavorLimit, 1,
                SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FavorLimit, "增加人情", amountCallback);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAlliance, new object[] {"0", callback});
    }

    private static void Invade()
    {
        System.Action<string> callback = (allianceID) =>
        {
            // The highest rank is the alliance's intruder count minus one. If it has no intruders
            // and ModID is 0, the system normal intruder count minus one is used instead. Example:
            // 3 intruders allow ranks 0 to 2.
            var maxLevel = -1;
            var info = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceID);
            if (info.IntruderList.Count > 0)
                maxLevel = info.IntruderList.Count - 1;
            else if (info.ModID == 0)
                maxLevel = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemNormalIntruderInfos.Count - 1;

            // Any other alliance leaves maxLevel at -1 and no editor opens. An empty system list
            // also gives -1.
            if (maxLevel == -1)
                return;

            System.Action<int> amountCallback = (rank) =>
            {
                // SetInvade must run before Invade, so the invasion uses the alliance and rank
                // just chosen.
                SingletonMonoBehaviour<SchoolModel>.Instance.SetInvade(allianceID, rank, false);
                SingletonMonoBehaviour<SchoolModel>.Instance.Invade();
            };

            PanelEditorInteger.Open(0, 0, maxLevel, "入侵难度", amountCallback);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAlliance, new object[] {"0", callback});
    }

    private static void TryInvade()
    {
        // Schedules the next invasion check one quarter after the current TotalQuarters.
        SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.NextInvadeTime =
            SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 1;
    }

    private static void SetPotential()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            foreach (var chrID in chrIDList)
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                // Every picked character gets the fixed potential 200000; no editor is shown.
                chr.Potential = 200000;
            }
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void AddInjury()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            System.Action<string> injuryCallback = (injuryID) =>
            {
                foreach (var chrID in chrIDList)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    // The injury picked in the second panel is added with the fixed amount 100000
                    // to every picked character.
                    chr.AddInjury(injuryID, 100000);
                }
            };

            // The injury panel is opened with OpenUniqueInLayer at layer 2, with only the callback
            // as its argument.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.SelectInjury, 2,
                new object[] {injuryCallback});
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = int.MaxValue,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void AddModifier()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            // MaxCount 1 below limits selection, and only chrIDList[0] is used. The character is
            // resolved before the modifier panel opens.
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrIDList[0]);
            // The modifier is added with the fixed arguments 14400 and 1.
            System.Action<string> modifierCallback = (modifierID) => { chr.AddModifier(modifierID, 14400, 1); };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.SelectModifier, 2,
                new object[] {modifierCallback, null});
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = 1,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void RecoverPlayer()
    {
        System.Action<List<int>> callback = (chrIDList) =>
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrIDList[0]);
            // Recover is called on the single picked character with all four flags true.
            chr.Recover(true, true, true, true);
        };

        var args = new SelectCharacterArgs
        {
            Callback = callback,
            CanCancel = true,
            MaxCount = 1,
            ChrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList()
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] {args});
    }

    private static void FinishAllResearch()
    {
        // This list is taken with Get and returned with Recycle by hand, not with a using block.
        var list = ListPool<TechResearchData>.Get();
        // The list is filled completely before any research is finished, so the loop walks a fixed
        // set of entries.
        SingletonMonoBehaviour<TechnologyModel>.Instance.GetAllResearches(list);

        for (var i = 0; i < list.Count; i++)
            SingletonMonoBehaviour<TechnologyModel>.Instance.OnResearchFinish(list[i], true);

        ListPool<TechResearchData>.Recycle(list);
    }

    private static void UpdateBountyBoard()
    {
        // Sets the next bounty time to the current quarter count.
        SingletonMonoBehaviour<BountyModel>.Instance.mUserData.NextBountyTime =
            SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters;
        // The challenge timer reads TotalQuarters from the time model's user data, while the
        // bounty timer reads the model's TotalQuarters property.
        SingletonMonoBehaviour<ChallengeModel>.Instance.mUserData.NextQuestTime =
            SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters;
    }

    private static void GenerateRandomQuest()
    {
        // Asks RandomQuestModel to generate quest data right away.
        SingletonMonoBehaviour<RandomQuestModel>.Instance.GenerateQuestData();
    }

    private static void RefreshTravelShop()
    {
        // Sets the next travel shop time to the current quarter count.
        SingletonMonoBehaviour<ShopModel>.Instance.mUserData.NextTravelShop =
            SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters;
    }

    private static void SetQuestSage()
    {
        System.Action<string> callback = (questID) =>
        {
            // A null or empty quest ID from the panel ends the flow with no stage editor.
            if (!string.IsNullOrEmpty(questID))
            {
                var info = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(questID);
                System.Action<int> stageCallback = (stage) =>
                {
                    // The stage chosen in the second panel is set on the quest captured from the
                    // first.
                    SingletonMonoBehaviour<QuestModel>.Instance.SetQuestStage(questID, stage);
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectQuestStage,
                    new object[] {info, stageCallback});
            }
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectQuest, new object[] {"", callback});
    }

    private static void SearchCharacterPos()
    {
        // Looks for the first character whose name equals the entered text exactly and adds a
        // record of its map and region names joined by a dash.
        System.Action<string> callback = (name) =>
        {
            foreach (var kv in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.ChrMap)
            {
                if (kv.Value.GetName() == name)
                {
                    var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(kv.Key);
                    // A character found by name but with no map entity adds no record.
                    if (entityData != null)
                    {
                        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData.LocationID);
                        var regionInfo =
                            SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID,
                                entityData.RegionID);
                        // Null-conditional calls pass null names when map or region info is
                        // missing, instead of throwing.
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal,
                            Singleton<LocalizationManager>.Instance.Format("{0}-{1}", mapInfo?.GetName(),
                                regionInfo?.GetName()));
                    }

                    // The search stops at the first name match even if no record was added, so
                    // later characters with the same name are never checked.
                    break;
                }
            }
        };

        // The string editor starts empty and uses MultiLineSubmit as its input line type.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
            new object[] {new EditorStringArgs(string.Empty, callback, TMP_InputField.LineType.MultiLineSubmit)});
    }

    private static void UnlockAllPerception()
    {
        // Calls UnlockMartialSpecial for every key in the special game data map.
        foreach (var kv in SingletonMonoBehaviour<MartialSkillModel>.Instance.SpecialGameData.DataMap)
            SingletonMonoBehaviour<CharacterModel>.Instance.UnlockMartialSpecial(kv.Key);
    }
}

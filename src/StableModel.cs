/*
 * Runs the stable building: a member sent out first heads to a prepared area, then travels in
 * repeated legs, and each leg ends in a roll for a random event whose requirements are checked
 * against that member and whose result trigger can change game state. mUserData holds the saved
 * per-member work data, unlocked areas, staff count and daily money counters, while mGameData
 * holds static tables such as areas, event groups and triggers. GameUpdate advances the legs on
 * each broadcast and TriggerEvent picks and records events. A member whose backpack is full is
 * queued and unscheduled after the update loop. Quarter and day events add visitor income and pay
 * staff wages, and LoadExcelData is a static tool that rebuilds the event groups from a
 * spreadsheet and saves them.
 */
using Cysharp.Text;
using Custom;
using Custom.Distribution;
using ExcelDataReader;
using LitJson;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// 马厩模块
/// </summary>
public class StableModel : ModelBase<StableModel>, IBuildingModel, IModel
{
    /// <summary>
    /// Matches bracketed tags made only of letters, such as "[NAME]". Group 1 captures the letters,
    /// and the whole match, brackets included, is what FormatMsg replaces, so a tag with digits
    /// such as "[A1]" is not matched.
    /// </summary>
    public static readonly Regex TextFormatParamRegex = new Regex(@"\[([A-Za-z]+)\]", RegexOptions.Compiled);

    /// <summary>
    /// Set in InitModel and used here only to report a failed game data load.
    /// </summary>
    private ILogService mLogService;

    /// <summary>
    /// Saved state: per-member work data keyed by character ID, unlocked areas, the food, wallet
    /// and area prepared for the next dispatch, staff count and the today and yesterday counters.
    /// It is null between UnloadUserData and the next LoadUserData.
    /// </summary>
    public StableUserData mUserData;
    /// <summary>
    /// Static tables read in LoadGameData. LoadUserData reads DefaultWallet and DefaultArea from
    /// it, so game data must be loaded before user data.
    /// </summary>
    public StableGameData mGameData;

    /// <summary>
    /// Collects the record text of one TriggerEvent call: it is cleared at the start of the call,
    /// filled through AddStableRecord, and written out as one stable record at the end.
    /// </summary>
    private StringBuilder m_RecordStringBuilder;
    /// <summary>
    /// Becomes true when AddStableRecord receives a non-description line during the current
    /// TriggerEvent call, and decides whether a divider line closes that call's record.
    /// </summary>
    private bool m_HasResultRecord;

    /// <summary>
    /// Registers the instance with BuildingModel and subscribes to the update and time events.
    /// Every handler reads mUserData, so the events must not fire before user data is loaded.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Stable";

        // One builder is created here and reused by every TriggerEvent call.
        m_RecordStringBuilder = new StringBuilder();

        BuildingModel.Instance.AddModel(12, Instance);

        // GameUpdate advances every travelling member each time this event is broadcast.
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        
        // Quarter changes drive the visitor income countdown, and day changes roll over the daily
        // counters and pay wages.
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
        EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
    }

    void IModel.LoadGameData()
    {
        // A failed load is only logged. Later code such as LoadUserData and GameUpdate reads
        // mGameData without checking it.
        if (!GlobalManager.Instance.TryGetGameData<StableGameData>(GameDataType.Stable, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// A null path builds fresh data, and so does a path whose load returns null. Fresh data has
    /// BuildingID -1 until AddBuilding stores a real ID, and starts with the game data's default
    /// wallet.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<StableUserData>(mName, DataType.User, path);

            if (mUserData == null)
            {
                // Fallback for a save path that holds no stable data; it matches the new-game
                // branch below.
                mUserData = new StableUserData
                {
                    WorkDataMap = new Dictionary<int, StableWorkData>(),
                    AreaDataMap = new Dictionary<string, StableAreaData>(),
                    mPrepareFoodList = new List<int>(),
                    BuildingID = -1,
                    ScheduleAreaMap = new Dictionary<int, string>(),
                    mPrepareWallet = mGameData.DefaultWallet
                };
            }
        }
        else
        {
            mUserData = new StableUserData
            {
                WorkDataMap = new Dictionary<int, StableWorkData>(),
                AreaDataMap = new Dictionary<string, StableAreaData>(),
                mPrepareFoodList = new List<int>(),
                BuildingID = -1,
                ScheduleAreaMap = new Dictionary<int, string>(),
                mPrepareWallet = mGameData.DefaultWallet
            };
        }

        // Older saves may lack these fields, so defaults are filled in after loading.
        if (string.IsNullOrEmpty(mUserData.mPrepareArea))
        {
            mUserData.mPrepareArea = mGameData.DefaultArea;
        }

        if (mUserData.NeedRemoveChrList == null)
        {
            mUserData.NeedRemoveChrList = new List<int>();
        }
    }

    void IModel.UnloadUserData()
    {
        // After this, every method and event handler that reads mUserData needs LoadUserData to
        // run again first.
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.SaveGame(string path)
    {
        // Saved under mName, which InitModel sets to "Stable", so loading must use the same name.
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Stores the ID that records and broadcasts elsewhere read as mUserData.BuildingID, then
    /// copies it into the data of each stable-type region.
    /// </summary>
    public void AddBuilding(int buildingID)
    {
        mUserData.BuildingID = buildingID;

        Dictionary<string, CommonRegionData> regionMap = CommonRegionModel.Instance.GetAllRegionDataMap();

        foreach (var pair in regionMap)
        {
            CommonRegionInfo regionInfo = CommonRegionModel.Instance.GetRegionInfo(pair.Key);
            // Every stable-type region is linked to this one building ID.
            if (regionInfo.Type == CommonRegionType.Stable)
            {
                CommonRegionData regionData = pair.Value;
                regionData.BuildingID = buildingID;
            }
        }
    }

    public void AddGameBuilding(int buildingID)
    {
    }

    public void OnBuildingDestroyed(int buildingID)
    {
        
    }

    public List<int> GetChrList(int buildingID)
    {
        List<int> chrList = new List<int>();

        return chrList;
    }

    /// <summary>
    /// When a member leaves the school, their backpack and food items are deleted rather than
    /// returned to the vault. The entry is then removed and the character unscheduled. A character
    /// with no stable work data is ignored.
    /// </summary>
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        if (mUserData.WorkDataMap.TryGetValue(chrID, out StableWorkData workData))
        {
            foreach (int itemID in workData.Backpack)
            {
                ItemModel.Instance.DeleteItem(itemID);
            }

            foreach (int itemID in workData.FoodList)
            {
                ItemModel.Instance.DeleteItem(itemID);
            }

            mUserData.WorkDataMap.Remove(chrID);

            CharacterModel.Instance.UnScheduleChr(chrID);

            EventDispatcher.Broadcast("Stable.RemoveWorker", chrID);
            EventDispatcher.Broadcast("Building.UpdateBuildingItem", mUserData.BuildingID);
        }
    }

    /// <summary>
    /// Returns each carried backpack and food stack to the vault at its full amount, refunds any
    /// wallet money to the player, puts the work data back in the pool and removes the entry. Item
    /// IDs with no item data are skipped. A character not in WorkDataMap is ignored.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        if (mUserData.WorkDataMap.TryGetValue(chrID, out StableWorkData workData))
        {
            foreach (int itemID in workData.Backpack)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
                if (itemData != null)
                {
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, itemData, itemData.Amount, MsgShowType.None);
                }
            }

            // ScheduleChr keeps an existing list and appends to it, so clearing here makes a
            // reused pooled object start with an empty list.
            workData.Backpack.Clear();

            foreach (int itemID in workData.FoodList)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
                if (itemData != null)
                {
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, itemData, itemData.Amount, MsgShowType.None);
                }
            }

            workData.FoodList.Clear();

            if (workData.Wallet > 0)
            {
                ItemModel.Instance.AddMoney(workData.Wallet, MsgShowType.None);
                // Zeroing matters because ScheduleChr may hand this pooled object out again, and
                // it assigns Wallet only when it has money to give.
                workData.Wallet = 0;
            }
            
            // 回收工作数据
            GenericPool<StableWorkData>.Recycle(workData);

            // The entry is removed after recycling; until then the map still points at the pooled
            // object.
            mUserData.WorkDataMap.Remove(chrID);

            CharacterModel.Instance.UnScheduleChr(chrID);

            EventDispatcher.Broadcast("Building.UpdateBuildingItem", mUserData.BuildingID);
            EventDispatcher.Broadcast("Stable.RemoveWorker", chrID);
            EventDispatcher.Broadcast("Stable.UpdateStableInfo");
        }
    }

    /// <summary>
    /// Returns the food the member should eat next, or buys one with the member's wallet when they
    /// carry none. Returns null when the character has no stable work data or no listed item passes
    /// the grade, class and price checks. The result is meant for ConsumeFood.
    /// </summary>
    public ItemData SelectFood(Character character)
    {
        StableWorkData workData = GetWorkData(character.ID);
        if (workData != null)
        {
            // The first food in the list is eaten first, and nothing is bought while any food
            // remains.
            if (workData.FoodList.Count > 0)
            {
                return ItemModel.Instance.GetItemDataByID(workData.FoodList[0]);
            }
            else
            {
                // The shared purchase list is shuffled in place, so each purchase tries items in a
                // new random order.
                MapEntityAIModel.Instance.mGameData.PurchaseFoodList.RandomSort();
                foreach (string itemInfoID in MapEntityAIModel.Instance.mGameData.PurchaseFoodList)
                {
                    if (ItemModel.Instance.TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
                    {
                        // Food of grade g needs rank at least 3g; for example grade 2 needs rank
                        // 6.
                        if (itemInfo.Grade * 3 > character.GetRank())
                        {
                            continue;
                        }

                        //玩家学生不能选酒
                        if (itemInfo.SubType == (int)ItemSubType.Wine && character.ChrClass == (int)CharacterClass.Bonze)
                        {
                            continue;
                        }

                        // The price is the item's Value property, compared with the member's
                        // wallet rather than the player's money.
                        int price = itemInfo.GetProperty(ItemProperty.Value);

                        // Only the first affordable item is bought, and its full price leaves the
                        // wallet before the item is generated.
                        if (price <= workData.Wallet)
                        {
                            // The pooled list is returned when the using block ends; only its
                            // first generated item is recorded in FoodList.
                            using (ListPool<ItemData>.Block(out List<ItemData> buyList))
                            {
                                workData.Wallet -= price;
                                ItemModel.Instance.GenerateItemDataFromInfo(itemInfoID, buyList);

                                ItemData itemData = buyList[0];
                                workData.FoodList.Add(itemData.ID);

                                // The purchase record is formatted from the character's name, the
                                // price and the item's full name, and added to the building's
                                // records.
                                string content = LocalizationManager.Instance.FormatTextID("40381", character.GetName(), price.ToString(), itemData.GetFullName());
                                BuildingModel.Instance.AddRecord(mUserData.BuildingID, content);

                                EventDispatcher.Broadcast("Stable.UpdateWorker", character.ID);

                                return itemData;
                            }
                        }
                    }
                }
            }
        }

        // Reached when the character is not a stable worker or every listed item was skipped.
        return null;
    }

    /// <summary>
    /// Expects itemData to be one of the member's carried foods, as returned by SelectFood. For
    /// example a stack of 3 drops to 2, while a stack of 1 reaches 0 and is deleted. A character
    /// without work data is ignored.
    /// </summary>
    public void ConsumeFood(int chrID, ItemData itemData)
    {
        StableWorkData workData = GetWorkData(chrID);
        if (workData != null)
        {
            // A stack loses one unit per meal; the last unit removes it from the food list and
            // deletes the item.
            int amount = itemData.Amount;
            amount--;

            if (amount > 0)
            {
                itemData.Amount = amount;
            }
            else
            {
                workData.FoodList.Remove(itemData.ID);
                ItemModel.Instance.DeleteItem(itemData);
            }

            EventDispatcher.Broadcast("Stable.UpdateWorker", chrID);
        }
    }

    /// <summary>
    /// Uses the stored building ID.
    /// </summary>
    public string GetDispatchName(int chrID)
    {
        return GetDispatchName(mUserData.BuildingID, chrID);
    }

    /// <summary>
    /// Gives an empty string for characters with no stable work data. Only during the Head leg of
    /// stable travel does the name include the target area, formatted into a per-status text. In
    /// every other case the generic dispatch name for the school dispatch type is used.
    /// </summary>
    public string GetDispatchName(int buildingID, int chrID)
    {
        StableWorkData workData = GetWorkData(chrID);
        if (workData == null)
        {
            return string.Empty;
        }

        string dispatchName;

        WorkData schoolWorkData = SchoolModel.Instance.GetWorkData(chrID);
        if (schoolWorkData.Dispatch == DispatchType.StableTravel)
        {
            if (workData.Status == StableTravelStatus.Head)
            {
                StableAreaInfo areaInfo = GetAreaInfo(workData.AreaID);

                // The area's name is the only format argument of the status text.
                int nameTextID = GetWorkStatusNameTextID(workData.Status);
                dispatchName = LocalizationManager.Instance.Format(nameTextID, areaInfo.GetName());
            }
            else
            {
                dispatchName = CharacterModel.Instance.GetDispatchNameByType((int) schoolWorkData.Dispatch);
            }
        }
        else
        {
            dispatchName = CharacterModel.Instance.GetDispatchNameByType((int) schoolWorkData.Dispatch);
        }

        return dispatchName;
    }

    /// <summary>
    /// Counts members currently holding stable work data.
    /// </summary>
    public int GetChrCount()
    {
        return mUserData.WorkDataMap.Count;
    }

    public int GetChrCount(int buildingID)
    {
        return mUserData.WorkDataMap.Count;
    }

    /// <summary>
    /// True while at least one member holds stable work data.
    /// </summary>
    public bool IsWorking(int buildingID)
    {
        return mUserData.WorkDataMap.Count > 0;
    }

    /// <summary>
    /// Returns null when the character is not working at the stable, and callers check for that.
    /// </summary>
    public StableWorkData GetWorkData(int chrID)
    {
        mUserData.WorkDataMap.TryGetValue(chrID, out StableWorkData workData);
        return workData;
    }

    /// <summary>
    /// Returns the live map rather than a copy, so changes made through it affect the saved data.
    /// </summary>
    public Dictionary<int, StableWorkData> GetAllWorkDataMap()
    {
        return mUserData.WorkDataMap;
    }

    /// <summary>
    /// Members on StableTravel pass through two phases. In Head, progress climbs toward the area's
    /// HeadProgress and then switches to Travel at zero. In Travel, progress climbs toward the
    /// global TravelProgress and TriggerEvent runs. Members whose school dispatch is something else
    /// keep their entry but do not advance.
    /// </summary>
    private void GameUpdate()
    {
        foreach (var pair in mUserData.WorkDataMap)
        {
            StableWorkData workData = pair.Value;
            Character chr = CharacterModel.Instance.GetChrByID(workData.ChrID);

            WorkData schoolWorkData = SchoolModel.Instance.GetWorkData(chr.ID);

            if (schoolWorkData.Dispatch == DispatchType.StableTravel)
            {
                StableAreaInfo areaInfo = GetAreaInfo(workData.AreaID);

                if (workData.Status == StableTravelStatus.Head)
                {
                    // Work speed scales the progress added, so a faster member needs fewer updates
                    // per leg.
                    float workSpeed = chr.GetWorkSpeed(DispatchType.StableTravel);

                    // For example DeltaGameTime 0.5 with speed 2 adds 1 per update.
                    workData.Progress += TimeModel.Instance.DeltaGameTime * workSpeed;
                    // The school's work progress is the 0 to 1 fraction of the current leg; for
                    // example 30 of HeadProgress 120 shows 0.25.
                    schoolWorkData.Progress = workData.Progress / areaInfo.HeadProgress;

                    if (workData.Progress >= areaInfo.HeadProgress)
                    {
                        // Progress resets to 0 instead of carrying over; for example 121 of
                        // HeadProgress 120 starts Travel at 0 and the extra 1 is dropped.
                        workData.Status = StableTravelStatus.Travel;
                        workData.Progress = 0;

                        EventDispatcher.Broadcast("Character.UpdateDispatch", chr.ID);
                        EventDispatcher.Broadcast("Stable.UpdateWorker", chr.ID);
                    }
                }
                else if (workData.Status == StableTravelStatus.Travel)
                {
                    float workSpeed = chr.GetWorkSpeed(DispatchType.StableTravel);

                    workData.Progress += TimeModel.Instance.DeltaGameTime * workSpeed;
                    // The Travel leg is measured against one global TravelProgress, while the Head
                    // leg used the area's own HeadProgress.
                    schoolWorkData.Progress = workData.Progress / mGameData.TravelProgress;

                    // Reaching TravelProgress rolls one event; TriggerEvent resets progress or
                    // queues a return, and a miss still writes a "nothing happened" record.
                    if (workData.Progress >= mGameData.TravelProgress)
                    {
                        if (!TriggerEvent(chr, areaInfo))
                        {
                            // The miss message is formatted with an empty alliance ID and written
                            // to the stable records and the building's records directly, without
                            // going through AddStableRecord.
                            string msg = FormatMsg(LocalizationManager.Instance.GetText("1251"), chr, areaInfo.MapID, string.Empty);
                            RecordModel.Instance.AddRecord(RecordType.Stable, msg);
                            BuildingModel.Instance.AddRecord(mUserData.BuildingID, msg);
                        }
                    }
                }
            }
        }

        // Removals are deferred to here because UnScheduleChr deletes from WorkDataMap, which
        // cannot change while the loop above is enumerating it.
        if (mUserData.NeedRemoveChrList.Count > 0)
        {
            // For each queued member the items and wallet are returned through UnScheduleChr, a
            // return message naming the character goes to the building and school records, and a
            // prompt opens when the player's Stable prompt setting is on.
            foreach (int chrID in mUserData.NeedRemoveChrList)
            {
                UnScheduleChr(chrID);

                EventDispatcher.Broadcast("Stable.RemoveWorker", chrID);

                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                var content = LocalizationManager.Instance.FormatTextID(ConstText.StableFullReturn, chr.GetName());
                BuildingModel.Instance.AddRecord(mUserData.BuildingID, content);
                RecordModel.Instance.AddRecord(RecordType.School, content);

                if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Stable))
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = content,
                        YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                }
            }
            
            // Cleared only after the loop, since changing the list while enumerating it would
            // throw, and so the same IDs are not handled again on the next update.
            mUserData.NeedRemoveChrList.Clear();
        }
    }

    // 触发随机事件
    private bool TriggerEvent(Character chr, StableAreaInfo areaInfo)
    {
        // The per-call record state is reset so text from an earlier call is not written out
        // again.
        m_RecordStringBuilder.Clear();
        m_HasResultRecord = false;

        bool isTravelSuccess = false;
        StableWorkData workData = GetWorkData(chr.ID);
        // One group of events is picked at random, then shuffled, so the first event in that group
        // whose requirements all pass is the one that fires and the loop stops there.
        List<StableEvent> stableEvents = mGameData.StableEvents.GetRandomValue();
        // RandomSort shuffles the stored group list in place, so the game data's order changes on
        // every call. An empty group fires nothing.
        stableEvents.RandomSort();

        foreach (var stableEvent in stableEvents)
        {
            // 地点要求
            if (stableEvent.LocationRequirements != null && !stableEvent.LocationRequirements.Contains(areaInfo.MapID))
            {
                continue;
            }

            // 观念要求
            if (!stableEvent.IsMoralMatched(chr, workData.MoralType))
            {
                continue;
            }

            // 属性要求
            if (stableEvent.PropertyRequirements != null)
            {
                // Every property requirement must pass, and the first failing one stops the check.
                bool matched = true;
                foreach (var property in stableEvent.PropertyRequirements)
                {
                    if (!property.Check(chr))
                    {
                        matched = false;
                        break;
                    }
                }

                if (!matched)
                {
                    continue;
                }
            }

            // 知识要求
            if (stableEvent.KnowledgeRequirements != null)
            {
                // Like properties, every knowledge requirement must pass.
                bool matched = true;
                foreach (var knowledge in stableEvent.KnowledgeRequirements)
                {
                    if (!knowledge.Check(chr))
                    {
                        matched = false;
                        break;
                    }
                }

                if (!matched)
                {
                    continue;
                }
            }

            // 品级要求
            if (stableEvent.RankRequirement != null)
            {
                // A null rank requirement means none; otherwise it is compared against the
                // character's current rank.
                if (!stableEvent.RankRequirement.Check(chr.GetRank()))
                {
                    continue;
                }
            }

            // 性别要求
            if (stableEvent.GenderRequirements != 0)
            {
                if (!stableEvent.GenderRequirements.IsMatchGender(chr.GetGender()))
                {
                    continue;
                }
            }

            // 性分要求
            if (stableEvent.NatureRequirements != 0)
            {
                if (!stableEvent.NatureRequirements.IsMatchNature(chr.Nature))
                {
                    continue;
                }
            }

            // 金钱要求
            if (stableEvent.MoneyRequirement != null)
            {
                // The money requirement is compared against the member's wallet, not the player's
                // money.
                if (!stableEvent.MoneyRequirement.Check(workData.Wallet))
                {
                    continue;
                }
            }

            // 门派
            string allianceID = null;

            if (stableEvent.ChooseAlliance)
            {
                // With no relation requirement any alliance in the area may be picked by weight;
                // with one, only alliances whose relation level passes are kept, and if none pass
                // the event is skipped.
                if (stableEvent.RelationRequirement == null)
                {
                    // 加权随机选一个门派
                    allianceID = Util.GetRandomByWeight(areaInfo.AllianceWeightMap);
                }
                else
                {
                    // 加权随机选一个满足关系要求的门派
                    using (DictionaryPool<string, int>.Block(out Dictionary<string, int> weightMap))
                    {
                        foreach (var pair in areaInfo.AllianceWeightMap)
                        {
                            SchoolModel.Instance.TryGetAllianceRelation(pair.Key, out AllianceRelationForSchool relation);
                            if (stableEvent.RelationRequirement.Check((int)relation.GetActualLevel()))
                            {
                                // Passing alliances keep their original weights, so their relative
                                // odds stay the same; for example with A weighted 1 and B weighted
                                // 3, if only B passes then B is always chosen.
                                weightMap[pair.Key] = pair.Value;
                            }
                        }

                        if (weightMap.Count > 0)
                        {
                            allianceID = Util.GetRandomByWeight(weightMap);
                        }
                    }
                }

                if (allianceID == null)
                {
                    continue;
                }
            }

            // The description is formatted with the chosen alliance, or null when the event does
            // not choose one. It goes to the stable record buffer as a description line, to the
            // building's records, and to the character's social record when they have social data.
            string desc = FormatMsg(stableEvent.Desc, chr, areaInfo.MapID, allianceID);
            AddStableRecord(desc, true);
            BuildingModel.Instance.AddRecord(mUserData.BuildingID, desc);

            ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(chr.ID);
            if (socialData != null)
            {
                socialData.AddRecord(desc);
            }

            // 结果
            if (stableEvent.ResultTrigger != -1)
            {
                // ResultTrigger -1 means no result; any other value must be a key in
                // StableTriggers, which the importer guarantees by creating a placeholder.
                Trigger trigger = mGameData.StableTriggers[stableEvent.ResultTrigger];
                // The context passes the character ID and, when one was chosen, the alliance ID to
                // the trigger's conditions and actions.
                Context ctx = ContextModel.Instance.GetContext();
                ctx.SetIntArg(ContextArgType.TriggerPlayer, chr.ID);
                if (allianceID != null)
                {
                    ctx.SetObjectArg(ContextArgType.TriggerStableAlliance, allianceID);
                }

                TriggerModel.Instance.ExecuteIgnoreEvent(trigger, ctx);
                // The context is recycled right after execution, so the trigger must not keep it.
                ContextModel.Instance.Recycle(ctx);
            }

            // An event counts as a success once its description is recorded, whether or not it has
            // a result trigger.
            isTravelSuccess = true;
            break;
        }

        // The divider is added only when a non-description record was added through
        // AddStableRecord during this call, which a trigger action may do.
        if (m_HasResultRecord)
        {
            AddStableRecord("┈┈┈┈┈┈┈┈┈┈┈", false);
        }

        // The buffer is written as one stable record entry; nothing is written when no event fired
        // and no action added text.
        if (m_RecordStringBuilder.Length > 0)
        {
            RecordModel.Instance.AddRecord(RecordType.Stable, m_RecordStringBuilder.ToString());
        }

        // Progress resets whether or not an event fired, so the next travel leg starts from zero.
        workData.Progress = 0;

        // A full backpack does not unschedule here because GameUpdate is still iterating
        // WorkDataMap; the ID is queued and removed after that loop ends.
        if (workData.Backpack.Count >= mGameData.BackpackCapacity)
        {
            // The member keeps their entry and current status until GameUpdate's removal pass
            // unschedules them.
            mUserData.NeedRemoveChrList.Add(chr.ID);
        }
        else
        {
            // The member starts another Travel leg from zero progress.
            workData.Status = StableTravelStatus.Travel;

            EventDispatcher.Broadcast("Character.UpdateDispatch", chr.ID);
            EventDispatcher.Broadcast("Stable.UpdateWorker", chr.ID);
        }

        return isTravelSuccess;
    }

    /// <summary>
    /// Description lines end with a line-height tag and a newline. Other lines use AppendLine and
    /// mark that a result was recorded. The buffer is cleared at the start of each TriggerEvent
    /// call, so text added outside such a call is lost.
    /// </summary>
    public void AddStableRecord(string msg, bool isDesc)
    {
        if (isDesc)
        {
            m_RecordStringBuilder.Append(msg);
            m_RecordStringBuilder.Append("<line-height=115%>\n");
        }
        else
        {
            m_HasResultRecord = true;
            m_RecordStringBuilder.AppendLine(msg);
        }
    }

    /// <summary>
    /// Without any tag the message is returned unchanged and no builder is taken.
    /// StringBuilder.Replace replaces every copy of a tag, so the first match does all the work;
    /// for example "[NAME] met [NAME]" is fully replaced on the first match and the second match is
    /// skipped. Tag names are case-sensitive: NAME, IT, MAP, School and Alliance.
    /// </summary>
    private string FormatMsg(string msg, Character chr, string mapID, string allianceID)
    {
        // Each distinct [Tag] is replaced once across the whole message; unknown tags are left in
        // the text.
        MatchCollection matches = TextFormatParamRegex.Matches(msg);
        if (matches.Count > 0)
        {
            // The builder comes from Util's pool and is handed back with RecycleStringBuiler after
            // ToString.
            StringBuilder sb = Util.GetStringBuilder();
            sb.Append(msg);
            
            using (DictionaryPool<string, string>.Block(out Dictionary<string, string> texts))
            {
                foreach (Match match in matches)
                {
                    if (texts.ContainsKey(match.Value))
                    {
                        continue;
                    }

                    string tag = match.Value;
                    string text = match.Groups[1].Value;

                    // The dictionary only records which tags have been handled; its values are
                    // never read.
                    texts[tag] = text;

                    switch (text)
                    {
                        case "NAME":
                            sb.Replace(tag, chr.GetName());
                            break;
                        case "IT":
                            sb.Replace(tag, chr.GetPersonalPronoun());
                            break;
                        case "MAP":
                            // mapID is the area's MapID, passed in by the caller.
                            MapInfo mapInfo = MapModel.Instance.GetMapInfo(mapID);
                            sb.Replace(tag, mapInfo.GetName());
                            break;
                        case "School":
                            sb.Replace(tag, SchoolModel.Instance.mUserData.SchoolName);
                            break;
                        case "Alliance":
                            AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(allianceID);
                            if (allianceInfo != null)
                            {
                                // The alliance name is wrapped in a yellow color tag.
                                sb.Replace(tag, LocalizationManager.Instance.Format("<color=#ffff00>{0}</color>", allianceInfo.GetName()));
                            }
                            else
                            {
                                // A missing alliance, as when the event picks none, turns the tag
                                // into empty text.
                                sb.Replace(tag, string.Empty);
                            }
                            
                            break;
                        // Any other tag text stays in the message as written.
                        default:
                            break;
                    }
                }
            }

            msg = sb.ToString();

            Util.RecycleStringBuiler(sb);
        }

        return msg;
    }

    // 调度
    public bool ScheduleChr(int chrID, int moralType)
    {
        int buildingID = mUserData.BuildingID;
        // Unscheduling first takes the member off any other work before the stable work data is
        // set.
        ScheduleModel.Instance.UnScheduleChr(chrID);

        Character chr = CharacterModel.Instance.GetChrByID(chrID);

        // An existing entry is reused with whatever its lists already hold; otherwise a pooled
        // object is taken and added.
        if (!mUserData.WorkDataMap.TryGetValue(chrID, out StableWorkData workData))
        {
            workData = GenericPool<StableWorkData>.Get();
            mUserData.WorkDataMap.Add(chrID, workData);
        }

        workData.ChrID = chrID;
        workData.Progress = 0;
        workData.AreaID = mUserData.mPrepareArea;
        workData.Status = StableTravelStatus.Head;
        workData.MoralType = moralType;

        // The wallet is capped by the money the player holds; for example holding 50 with a
        // prepared wallet of 80 sends 50 and leaves the player with 0.
        int wallet = Mathf.Min(ItemModel.Instance.GetMoney(), mUserData.mPrepareWallet);
        // When the wallet is zero or less, Wallet is left as it was, which is 0 for an object that
        // UnScheduleChr recycled.
        if (wallet > 0)
        {
            workData.Wallet = wallet;
            ItemModel.Instance.AddMoney(-wallet, MsgShowType.None);
        }

        // These checks cover a work data object whose lists are null, so the AddRange below and
        // later backpack use do not fail.
        if (workData.FoodList == null)
        {
            workData.FoodList = new List<int>();
        }

        // The prepared food is handed to this member and the prepare list emptied, so each batch
        // goes to one member only.
        workData.FoodList.AddRange(mUserData.mPrepareFoodList);
        mUserData.mPrepareFoodList.Clear();

        if (workData.Backpack == null)
        {
            workData.Backpack = new List<int>();
        }

        // GameUpdate only advances members whose school work data shows StableTravel.
        CharacterModel.Instance.ScheduleChr(chrID, (int)DispatchType.StableTravel, buildingID);

        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
        EventDispatcher.Broadcast("Stable.AddWorker", chrID);
        EventDispatcher.Broadcast("Stable.UpdateStableInfo");

        return true;
    }

    /// <summary>
    /// Moves part of a vault stack into the prepared food for the next dispatch. For example a
    /// stack of 5 with amount 2 makes a clone holding 2 whose ID joins the prepare list, and
    /// ConsumeItemByDataID takes 2 from the vault stack.
    /// </summary>
    public void FoodInventoryToPrepare(ItemData itemData, int amount)
    {
        ItemData newItemData = ItemModel.Instance.CloneItemData(itemData, false);
        newItemData.Amount = amount;

        // A clone with the chosen amount is made before the vault stack is reduced, so the
        // prepared food keeps its own item ID.
        ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, itemData.ID, amount);

        mUserData.mPrepareFoodList.Add(newItemData.ID);
    }

    /// <summary>
    /// Unlocks an area once; an area ID already in AreaDataMap is ignored, so the map connection
    /// and broadcast happen only on the first call.
    /// </summary>
    public void AddArea(string regionID, string areaID)
    {
        if (!mUserData.AreaDataMap.ContainsKey(areaID))
        {
            StableAreaData areaData = new StableAreaData
            {
                AreaID = areaID,
                RegionID = regionID
            };

            mUserData.AreaDataMap[areaID] = areaData;

            MapModel.Instance.ConnectMap(areaID);

            EventDispatcher.Broadcast("Stable.UpdateStableInfo");
        }
    }

    public Dictionary<string, StableAreaData> GetAllAreaDataMap()
    {
        return mUserData.AreaDataMap;
    }

    /// <summary>
    /// Returns null for an area ID that has no entry in the game data.
    /// </summary>
    public StableAreaInfo GetAreaInfo(string areaID)
    {
        mGameData.AreaInfoMap.TryGetValue(areaID, out StableAreaInfo areaInfo);
        return areaInfo;
    }

    public int GetWorkStatusNameTextID(StableTravelStatus workStatus)
    {
        // The status enum value is used as the index into the name table, so the table must have
        // an entry for each status.
        return mGameData.WorkStatusNameMap[(int)workStatus];
    }

    /// <summary>
    /// Every quarter advances a countdown, and income is rolled once it reaches UpdateInterval; for
    /// example an interval of 4 rolls income on every fourth quarter. A pedestrian total of 0, or
    /// staff fully out travelling, gives no visitors and no income.
    /// </summary>
    public void OnQuarterChanged()
    {
        mUserData.UpdateCountdown++;

        // The countdown goes back to 0 each time it reaches the interval, so counting restarts for
        // the next roll.
        if (mUserData.UpdateCountdown >= mGameData.UpdateInterval)
        {
            mUserData.UpdateCountdown = 0;

            Dictionary<string, CommonRegionData> regionMap = CommonRegionModel.Instance.GetAllRegionDataMap();

            int pedestrianVolume = 0;
            foreach (var pair in regionMap)
            {
                string regionID = pair.Key;
                CommonRegionInfo regionInfo = CommonRegionModel.Instance.GetRegionInfo(regionID);
                if (regionInfo.Type == CommonRegionType.Stable)
                {
                    pedestrianVolume += regionInfo.PedestrianVolume;
                }
            }

            // Visitors this interval are random in [0, total pedestrian volume), then limited by
            // staff not out travelling; for example ManPower 5 with 2 travelling caps it at 3.
            int chrCount = Random.Range(0, pedestrianVolume);
            chrCount = Mathf.Min(chrCount, mUserData.ManPower - mUserData.WorkDataMap.Count);

            if (chrCount > 0)
            {
                // Income is BorrowPrice per visitor; for example 3 visitors at 10 each gives 30.
                int income = mGameData.BorrowPrice * chrCount;

                // IncomeToday accumulates over the day's rolls until OnDayChanged moves it to
                // yesterday.
                mUserData.IncomeToday += income;
                ItemModel.Instance.AddMoney(income, MsgShowType.None);

                EventDispatcher.Broadcast("Stable.UpdateStableInfo");

                string content = LocalizationManager.Instance.FormatTextID(ConstText.StableConsume, chrCount, income);
                BuildingModel.Instance.AddRecord(mUserData.BuildingID, content);
            }
        }
    }

    /// <summary>
    /// Buys one staff member at ManPowerPrice and adds that price to today's expense. If the player
    /// cannot pay, a system record is added and nothing else changes.
    /// </summary>
    public void AddManPower()
    {
        if (ItemModel.Instance.GetMoney() >= mGameData.ManPowerPrice)
        {
            ItemModel.Instance.AddMoney(-mGameData.ManPowerPrice, MsgShowType.All);
            mUserData.ManPower += 1;
            mUserData.ExpendToday += mGameData.ManPowerPrice;
        }
        else
        {
            string content = LocalizationManager.Instance.GetText(ConstText.StableNoMoneyPurchaseManPower);
            RecordModel.Instance.AddRecord(RecordType.System, content);
        }
    }

    /// <summary>
    /// Counts the regions whose info type is Stable.
    /// </summary>
    public int GetStableCount()
    {
        Dictionary<string, CommonRegionData> regionMap = CommonRegionModel.Instance.GetAllRegionDataMap();

        int count = 0;
        foreach (var pair in regionMap)
        {
            string regionID = pair.Key;
            CommonRegionInfo regionInfo = CommonRegionModel.Instance.GetRegionInfo(regionID);
            if (regionInfo.Type == CommonRegionType.Stable)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Moves each today counter into yesterday and zeroes it, then pays wages for as many staff as
    /// the player's money covers.
    /// </summary>
    private void OnDayChanged(int elapsedDays)
    {
        mUserData.UseTimeYesterday = mUserData.UseTimeToday;
        mUserData.UseTimeToday = 0;

        mUserData.ConsumerYesterday = mUserData.ConsumerToday;
        mUserData.ConsumerToday = 0;

        mUserData.IncomeYesterday = mUserData.IncomeToday;
        mUserData.IncomeToday = 0;

        // Yesterday's expense is copied before today's is overwritten with the wage, so wages
        // count toward the new day.
        mUserData.ExpendYesterday = mUserData.ExpendToday;

        // Only as many staff as the money covers are paid; for example 25 money at daily cost 10
        // pays 2 staff for 20, even with more staff on hand.
        int manPowerCount = ItemModel.Instance.GetMoney() / mGameData.ManPowerDailyCost;
        int count = Mathf.Min(manPowerCount, mUserData.ManPower);

        int allCost = 0;
        if (count > 0)
        {
            allCost = mGameData.ManPowerDailyCost * count;
            ItemModel.Instance.AddMoney(-allCost, MsgShowType.None);

            string content = LocalizationManager.Instance.FormatTextID(ConstText.StableDailyCost, allCost);
            BuildingModel.Instance.AddRecord(mUserData.BuildingID, content);
        }

        // ExpendToday is set rather than added to, so the new day starts with only the wage just
        // paid; AddManPower adds to it later in the day.
        mUserData.ExpendToday = allCost;

        EventDispatcher.Broadcast("Stable.UpdateStableInfo");
    }

    /// <summary>
    /// Writes the static stable game data through GlobalManager; LoadExcelData calls this in play
    /// mode.
    /// </summary>
    public void SaveInfo()
    {
        GlobalManager.Instance.SaveGameData(GameDataType.Stable);
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }

    /// <summary>
    /// 从excel表中读取静态数据
    /// </summary>
    public static void LoadExcelData()
    {
        // Called before any JsonMapper use below.
        GlobalManager.Instance.RegisterJsonExporter();

        // 读取Json
        StableGameData gameData;
        if (Application.isPlaying)
        {
            gameData = Instance.mGameData;
        }
        else
        {
            // path holds the file's text, not a path, and that text is parsed as StableGameData.
            string path = FileUtil.ReadGameText("Game/Stable.json");
            gameData = JsonMapper.ToObject<StableGameData>(path);
        }

        string selectedFilePath = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (selectedFilePath.Length > 0)
        {
            // The groups are cleared here and again when the sheet is found, so if no sheet has
            // the expected name, the data is saved with no events.
            gameData.StableEvents.Clear();

            using (FileStream stream = File.Open(selectedFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (IExcelDataReader excelReader = ExcelReaderFactory.CreateReader(stream)) 
                {
                    do
                    {
                        // The sheet name must match exactly.
                        if (excelReader.Name.Equals("马厩随机事件"))
                        {
                            excelReader.Read();
                            gameData.StableEvents.Clear();
                            // The first Read skips the header row; each later row is one event,
                            // and rows whose first cell is not an integer are ignored.
                            while (excelReader.Read()) // Read Rows
                            {
                                if (int.TryParse(excelReader.GetValue(0)?.ToString(), out int groupID))
                                {
                                    List<StableEvent> sameIDEvents;
                                    // Group IDs must appear in ascending order starting at 0 with
                                    // no gaps: an ID equal to the current group count opens a new
                                    // group, and any other ID is used as an index into existing
                                    // groups, so a skipped or out-of-range ID throws.
                                    if (groupID == gameData.StableEvents.Count)
                                    {
                                        sameIDEvents = new List<StableEvent>();
                                        gameData.StableEvents.Add(sameIDEvents);
                                    }
                                    else
                                    {
                                        sameIDEvents = gameData.StableEvents[groupID];
                                    }

                                    StableEvent eventItem = new StableEvent();
                                    eventItem.GroupID = groupID;
                                    // A non-numeric trigger cell leaves ResultTrigger at 0 rather
                                    // than -1, so such a row still gets a result trigger with key
                                    // 0.
                                    int.TryParse(excelReader.GetValue(11)?.ToString(), out eventItem.ResultTrigger);
                                    if (eventItem.ResultTrigger != -1)
                                    {
                                        // A placeholder trigger with empty conditions and actions
                                        // is created for each new trigger ID so TriggerEvent can
                                        // always index StableTriggers by ResultTrigger.
                                        if (!gameData.StableTriggers.ContainsKey(eventItem.ResultTrigger))
                                        {
                                            gameData.StableTriggers[eventItem.ResultTrigger] = new Trigger() { ID = string.Empty, mConditions = new List<CustomFunction>(), mActions = new List<CustomFunction>() };
                                        }
                                    }
                                    // MoralFlag comes from column 12, and a non-numeric cell
                                    // leaves it at 0.
                                    int.TryParse(excelReader.GetValue(12)?.ToString(), out eventItem.MoralFlag);

                                    // The event is added to its group before its remaining fields
                                    // are filled in; later assignments still show because the list
                                    // holds the same object.
                                    sameIDEvents.Add(eventItem);
                                    
                                    // An empty description cell becomes an empty string.
                                    eventItem.Desc = excelReader.GetValue(1)?.ToString() ?? string.Empty;
                                    string locationRequirements = excelReader.GetValue(2)?.ToString();
                                    if (!string.IsNullOrEmpty(locationRequirements))
                                    {
                                        eventItem.LocationRequirements = new List<string>();
                                        // Locations are split on '|' and stored as written, with
                                        // no trimming; for example "m1|m2" gives two map IDs to
                                        // compare against the area's MapID.
                                        string[] locations = locationRequirements.Split('|');
                                        foreach (string location in locations)
                                        {
                                            eventItem.LocationRequirements.Add(location);
                                        }
                                    }
                                    string propertyRequirements = excelReader.GetValue(3)?.ToString();
                                    if (!string.IsNullOrEmpty(propertyRequirements))
                                    {
                                        eventItem.PropertyRequirements = new System.Collections.Generic.List<PropertyRequirement>();
                                        string[] propertys = propertyRequirements.Split('|');
                                        foreach (string property in propertys)
                                        {
                                            // Each property term is either "name≥value" (stored as
                                            // Equal|Greater) or "name＜value" with a full-width
                                            // less-than; any term without "≥" is split on "＜", so
                                            // a term with neither sign makes the int.Parse of the
                                            // second part throw.
                                            if (property.Contains("≥"))
                                            {
                                                string[] propertyValue = property.Split('≥');
                                                CharacterPropertyType temp;
                                                // An unknown property name is not reported: TryParse
                                                // leaves the enum at its default value.
                                                Enum.TryParse(propertyValue[0], out temp);
                                                // Combining the Equal and Greater flags makes this
                                                // greater-or-equal; for example a term with 5 after
                                                // "≥" passes at 5 and above.
                                                PropertyRequirement requirement = new PropertyRequirement(temp,(int)CompareType.Equal|(int)CompareType.Greater, int.Parse(propertyValue[1]));
                                                eventItem.PropertyRequirements.Add(requirement);
                                            }
                                            else
                                            {
                                                string[] propertyValue = property.Split('＜');
                                                CharacterPropertyType temp;
                                                Enum.TryParse(propertyValue[0], out temp);
                                                PropertyRequirement requirement = new PropertyRequirement(temp,(int)CompareType.Less, int.Parse(propertyValue[1]));
                                                eventItem.PropertyRequirements.Add(requirement);
                                            }
                                        }
                                    }
                                    string knowledgeRequirements = excelReader.GetValue(4)?.ToString();
                                    if (!string.IsNullOrEmpty(knowledgeRequirements))
                                    {
                                        eventItem.KnowledgeRequirements = new System.Collections.Generic.List<KnowledgeRequirement>();
                                        string[] knowledges = knowledgeRequirements.Split('|');
                                        foreach (string knowledge in knowledges)
                                        {
                                            // A knowledge term with "≥" is stored as
                                            // CompareType.Greater alone, whereas property terms
                                            // combine Equal and Greater. Terms without "≥" are
                                            // split on the full-width "＜".
                                            if (knowledge.Contains("≥"))
                                            {
                                                string[] knowledgeValue = knowledge.Split('≥');
                                                KnowledgeRequirement requirement = new KnowledgeRequirement()
                                                {
                                                    CompareType = (int)CompareType.Greater,
                                                    KnowledgeID = knowledgeValue[0],
                                                    Value = int.Parse(knowledgeValue[1])
                                                };
                                                eventItem.KnowledgeRequirements.Add(requirement);
                                            }
                                            else
                                            {
                                                string[] knowledgeValue = knowledge.Split('＜');
                                                KnowledgeRequirement requirement = new KnowledgeRequirement()
                                                {
                                                    CompareType = (int)CompareType.Less,
                                                    KnowledgeID = knowledgeValue[0],
                                                    Value = int.Parse(knowledgeValue[1])
                                                };
                                                eventItem.KnowledgeRequirements.Add(requirement);
                                            }
                                        }
                                    }
                                    string rankRequirement = excelReader.GetValue(5)?.ToString();
                                    if (!string.IsNullOrEmpty(rankRequirement))
                                    {
                                        eventItem.RankRequirement = new CommonRequirement();
                                        if (rankRequirement.StartsWith("≥"))
                                        {
                                            eventItem.RankRequirement.CompareType = (int)CompareType.Greater;
                                        }
                                        else
                                        {
                                            eventItem.RankRequirement.CompareType = (int)CompareType.Less;
                                        }
                                        // Rank, money and relation cells start with a
                                        // one-character comparison sign that is stripped before
                                        // parsing; for example "≥3" gives Greater with 3, and any
                                        // other first character is read as Less.
                                        eventItem.RankRequirement.Value = int.Parse(rankRequirement.Remove(0, 1));
                                    }
                                    string genderRequirement = excelReader.GetValue(6)?.ToString();
                                    if (!string.IsNullOrEmpty(genderRequirement))
                                    {
                                        // The gender and nature cells are parsed as integers and
                                        // cast to their enum types, so a non-numeric cell throws.
                                        eventItem.GenderRequirements = (GenderRequirement)int.Parse(genderRequirement);
                                    }
                                    string natureRequirement = excelReader.GetValue(7)?.ToString();
                                    if (!string.IsNullOrEmpty(natureRequirement))
                                    {
                                        eventItem.NatureRequirements = (NatureRequirement)int.Parse(natureRequirement);
                                    }
                                    string moneyRequirement = excelReader.GetValue(8)?.ToString();
                                    if (!string.IsNullOrEmpty(moneyRequirement))
                                    {
                                        eventItem.MoneyRequirement = new CommonRequirement();
                                        if (moneyRequirement.StartsWith("≥"))
                                        {
                                            eventItem.MoneyRequirement.CompareType = (int)CompareType.Greater;
                                        }
                                        else
                                        {
                                            eventItem.MoneyRequirement.CompareType = (int)CompareType.Less;
                                        }
                                        eventItem.MoneyRequirement.Value = int.Parse(moneyRequirement.Remove(0, 1));
                                    }
                                    // Column 9 is read with GetBoolean, so it must hold a boolean
                                    // cell value.
                                    eventItem.ChooseAlliance = excelReader.GetBoolean(9);
                                    string relationRequirement = excelReader.GetValue(10)?.ToString();
                                    if (!string.IsNullOrEmpty(relationRequirement))
                                    {
                                        eventItem.RelationRequirement = new CommonRequirement();
                                        if (relationRequirement.StartsWith("≥"))
                                        {
                                            eventItem.RelationRequirement.CompareType = (int)CompareType.Greater;
                                        }
                                        else
                                        {
                                            eventItem.RelationRequirement.CompareType = (int)CompareType.Less;
                                        }
                                        eventItem.RelationRequirement.Value = int.Parse(relationRequirement.Remove(0, 1));
                                    }
                                }
                            }

                            // Only the first sheet with this name is read; the loop stops after
                            // it.
                            break;
                        }
                    } while (excelReader.NextResult());
                }
            }
            
            // In play mode the in-memory game data was edited directly and is saved through
            // GlobalManager; in the editor the JSON read above is written back to the same file.
            if (Application.isPlaying)
            {
                Instance.SaveInfo();
            }
            else
            {
                JsonMapper.ToJson(FileUtil.GameDataDir + "Game/Stable.json", gameData, false, true);
            }
        }
    }
}

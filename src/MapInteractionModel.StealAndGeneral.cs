/*
 * Resolves a steal attempt and runs several other map interactions. A steal first counts toward
 * school statistics and fires entity-event triggers. If no trigger handles it, a random roll picks
 * the success or failure path. Success moves the item into the inventory or drops it on the map,
 * and raises the stealing skill. Failure escalates by the target's alliance, from criminal value
 * and police checks to hatred, warnings or an attack. The rest looks up and runs general
 * interactions, reports achievements, renames or deletes special interactions across all map
 * entity infos, wears down gathering tools, imports the general-interaction sheet from Excel into
 * JSON, and holds small closure classes for paid leisure interactions that apply their effects
 * when a progress panel completes.
 */
using System;
using UnityEngine;
using System.Linq;
using LitJson;
using System.IO;
using ExcelDataReader;
using Custom;
using System.Collections.Generic;
using Custom.Distribution;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// 地图特殊交互数据（不包括通用交互）
    /// </summary>
    private Dictionary<string, SpecialInteraction> mSpecialInteractionMap = new Dictionary<string, SpecialInteraction>();
    /// <summary>
    /// 存放全局通用交互的ID的列表
    /// </summary>
    public List<string> GlobalInteractionList = new List<string>();

    /// <summary>
    /// The steal count is raised before the triggers run, so it grows even when a trigger takes
    /// over and no roll happens.
    /// </summary>
    private void OnStealComplete(Character thief, string targetEntityID, ItemData stealItem, float successRate, bool isEquiped)
    {
        SingletonMonoBehaviour<SchoolModel>.Instance.AddStealCount(1);
        MapEntityData targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(targetEntityID);
        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapEntityEvent, (int)MapEntityEvent.Steal);
        context.SetIntArg(ContextArgType.ManipulatedItem, stealItem.ID);
        context.SetIntArg(ContextArgType.ManipulatedItemAmount, stealItem.Amount);
        context.SetObjectArg(ContextArgType.TriggerMapEntity, targetEntity);
        context.SetIntArg(ContextArgType.TriggerPlayer, thief.ID);
        // Both results are stored before they are tested, so the specific-entity trigger still
        // fires when the any-entity trigger has already returned true.
        bool tigger1 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, context);
        bool tigger2 = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, context);
        // The context is recycled here because nothing after this point reads it; the success and
        // failure paths get the entity and item directly.
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        // A handling trigger replaces the built-in outcome entirely: no roll, no item transfer, no
        // penalties.
        if (tigger1 || tigger2)
        {
            return;
        }
        // With successRate 0.7, rolls below 0.7 take the success path, so about 70% of attempts
        // succeed; a rate of 0 or less never succeeds.
        if (UnityEngine.Random.value < successRate)
        {
            OnStealSuccess(thief, targetEntity, stealItem, isEquiped);
        }
        else
        {
            OnStealFailed(thief, targetEntity, stealItem);
        }
    }

    /// <summary>
    /// Removes the item from the target, logs the theft, grants stealing experience, then gives the
    /// item to the thief or drops it at the target's location.
    /// </summary>
    private void OnStealSuccess(Character thief, MapEntityData targetEntity, ItemData stealItem, bool isEquiped)
    {
        // A null result means the thief has no stealing skill, and the experience block below is
        // skipped.
        KnowledgeSkillData knowledgeData = thief.GetKnowledgeData("stealing");
        
        // Equipped items are taken off the target character, and its detail view is refreshed;
        // other items leave the target's backpack by item ID, and the null-conditional makes a
        // missing backpack a no-op.
        if (isEquiped)
        {
            targetEntity.GetTarget<Character>().UnEquipItem(stealItem);
            EventDispatcher.Broadcast<string>("EntityDetail.RefreshDesc", targetEntity.ID);
        }
        else
        {
            targetEntity.GetBackpackList(true)?.Remove(stealItem.ID);
        }
        // Refreshes the stolen-item selection list so the taken item drops out of it; on success
        // that panel stays open, unlike the failure path.
        EventDispatcher.Broadcast("SelectStolenItem.RefreshItemList");

        // The amount is read once and reused for the record text, the backpack attempt and any
        // dropped entities.
        int count = stealItem.Amount;
        string itemName = stealItem.GetFullName(count);
        var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SucceedStealing, itemName);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);

        // Experience is granted only below level 500.
        if (knowledgeData != null && knowledgeData.Lvl < 500)
        {
            ItemInfo itemInfo;
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(stealItem.InfoID, out itemInfo);
            int itemValue = stealItem.GetProperty(ItemProperty.Value);
            int requireExp = knowledgeData.GetRequireExp();
            // Worked example: requireExp 8000, item value 100 and grade 2 give 8000×0.125 +
            // log10(100)×5000 + 2²×1000 = 1000 + 10000 + 4000 = 15000 experience.
            int gainExp = Mathf.CeilToInt(requireExp * 0.125f + Mathf.Log10(itemValue) * 5000 + Mathf.Pow(itemInfo.Grade, 2) * 1000);

            // The level is saved before GainExp so a level-up can be detected and announced with
            // the new level.
            int originLevel = knowledgeData.Lvl;
            knowledgeData.GainExp(thief, gainExp);
            if (knowledgeData.Lvl > originLevel)
            {
                var skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID("stealing");
                var rumor = Singleton<LocalizationManager>.Instance.FormatTextID("318", thief.GetName(), skillInfo.GetName(), thief.GetKnowledgeData(skillInfo.ID).Lvl.ToString());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, rumor);
            }
        }

        // When the backpack refuses the item, it is turned into map entities at the target's
        // location instead of being lost.
        if (!SingletonMonoBehaviour<ItemModel>.Instance.Inventory.TryAddBackpackItem(stealItem, count, MsgShowType.None))
        {
            List<MapEntityData> entityList = ListPool<MapEntityData>.Get();
            // The call fills the pooled list and may add more than one entity, which is why each
            // one is set up in a loop.
            SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(stealItem.InfoID, count, entityList, stealItem.ID);
            for (int i = 0; i < entityList.Count; i++)
            {
                entityList[i].SetTemporaryValue(EntityTempValue.DropFromCharacter, 1);
                // Each dropped entity is marked for removal 48 quarters after the current total;
                // at 1000 quarters it expires at 1048.
                entityList[i].SetTemporaryValue(EntityTempValue.DestructTime, SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 48);
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(targetEntity.LocationID, targetEntity.RegionID, entityList[i]);
            }
            // The list goes back to the pool only after every entity has been moved onto the map.
            ListPool<MapEntityData>.Recycle(entityList);

            // The leader gets the first-person overload message; any other thief gets the
            // third-person one with PLAYER filled in.
            if (thief.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                string str = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedStealingForOverload[0]);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            }
            else
            {
                string str = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedStealingForOverload[1]);
                str = str.ReplaceParam("PLAYER", thief.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
            }
        }
    }

    /// <summary>
    /// Closes the item selection, grants a little experience, logs the discovery, then reacts
    /// according to the target's alliance.
    /// </summary>
    private void OnStealFailed(Character thief, MapEntityData targetEntity, ItemData stealItem)
    {
        KnowledgeSkillData knowledgeData = thief.GetKnowledgeData("stealing");

        // Failure ends the stealing session by closing the selection panel; success only refreshes
        // it.
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.SelectStolenItem);
        if (knowledgeData != null && knowledgeData.Lvl < 500)
        {
            int originLevel = knowledgeData.Lvl;
            // A failed attempt earns 2.5% of the required experience, rounded up: 8000 required
            // gives 200.
            knowledgeData.GainExp(thief, Mathf.CeilToInt((knowledgeData.GetRequireExp()) * 0.025f));
            if (knowledgeData.Lvl > originLevel)
            {
                var skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID("stealing");
                var rumor = Singleton<LocalizationManager>.Instance.FormatTextID("318", thief.GetName(), skillInfo.GetName(), thief.GetKnowledgeData(skillInfo.ID).Lvl.ToString());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, rumor);
            }
        }
        string itemName = stealItem.GetName();

        // The pooled builder is reused for the challenger rumor below and returned to the pool at
        // the end of the method.
        var sb = Util.GetStringBuilder();
        if (thief.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.DiscoverStealing[0]));
        }
        else
        {
            sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.DiscoverStealing[1]));
            sb.ReplaceParam("PLAYER", thief.GetName());
        }
        // The shared placeholders are replaced after the template is chosen, so they apply to both
        // the leader and the companion version.
        sb.ReplaceParam("ENTITY", targetEntity.GetName());
        sb.ReplaceParam("ITEM", itemName);
        sb.ReplaceParam("RUDE", Singleton<LocalizationManager>.Instance.GetRudeAppellation(targetEntity.GetTarget<Character>(), thief));
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Yellow, sb.ToString());

        // The target's alliance drives every penalty below; a positive GainCriminalValue is added
        // to the thief on every branch.
        AllianceInfo alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(targetEntity.GetTarget<Character>().Alliance);
        if (alliance.GainCriminalValue > 0)
        {
            SingletonMonoBehaviour<CriminalModel>.Instance.AddCriminalValue(thief.ID, alliance.GainCriminalValue);
        }

        // Government targets only run the police check below. Other targets get their own reaction
        // unless the next condition stops it.
        if (alliance.ID != SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.GovernmentID)
        {
            // Short-circuit evaluation means the police check runs only for civilian targets; when
            // it returns true, the target's own reaction is skipped.
            if (alliance.ID != SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CivilianID || 
                !SingletonMonoBehaviour<CriminalModel>.Instance.CrimeInFrontOfPolice(targetEntity.LocationID, targetEntity.RegionID, thief.ID))
            {
                // Stealing from the current challenger spreads a rumor and costs the school
                // prestige, instead of raising the target's hatred.
                if (SingletonMonoBehaviour<ChallengeModel>.Instance.GetChallengerID().Equals(targetEntity.ID))
                {
                    sb.Clear();
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.StealChallenger));
                    sb.ReplaceParam("PLAYER", thief.GetName());
                    sb.ReplaceParam("School", SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName);
                    sb.ReplaceParam("ENTITY", targetEntity.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, sb.ToString());
                    // Called with 0.1 and 50; no hatred or theft count changes on this branch.
                    SingletonMonoBehaviour<SchoolModel>.Instance.LostPrestigeByPercentage(0.1f, 50);
                }
                else
                {
                    (targetEntity as CharacterEntity).IncreaseHatredOfLeader(SingletonMonoBehaviour<MapEntityModel>.Instance.mGameData.HatredForStealing);

                    // The theft counter is kept as a temporary value on the target and rises by
                    // one on every failed attempt that reaches this branch.
                    int stolenTimes;
                    targetEntity.TryGetTempValue(EntityTempValue.StolenTimes, out stolenTimes);
                    stolenTimes++;
                    targetEntity.SetTemporaryValue(EntityTempValue.StolenTimes, stolenTimes);
                    // Example: the first two failures give a warning; the third and every later
                    // one announce the kill intent, unless the target has NoAttack.
                    if (stolenTimes >= 3 && !targetEntity.HasProperty(EntityProperty.NoAttack))
                    {
                        var str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.KillThief, targetEntity.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);

                        // A target that is already a battle enemy is not told to attack again.
                        if (!BattleManager.Instance.IsBattleEnemy(targetEntity.TargetID))
                        {
                            (targetEntity as CharacterEntity).AttemptToKillPlayer(false);
                        }
                    }
                    else
                    {
                        // For the leader the thief name is the second-person pronoun; for
                        // companions it is their own name.
                        if (thief.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                        {
                            var str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.WarnThief, "你", targetEntity.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
                        }
                        else
                        {
                            var str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.WarnThief, thief.GetName(), targetEntity.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
                        }
                    }
                }
            }
        }
        else
        {
            // For government targets only the police check runs, and its result is not used.
            SingletonMonoBehaviour<CriminalModel>.Instance.CrimeInFrontOfPolice(targetEntity.LocationID, targetEntity.RegionID, thief.ID);
        }

        // Returned on every path, after the builder's last use.
        Util.RecycleStringBuiler(sb);
    }

    /// <summary>
    /// 通过类型获取通用交互的显示名
    /// </summary>
    public string GetGeneralInteractionName(int type)
    {
        // Returns the localized name, or null when the type has no configured entry.
        if (mGameData.GeneralInteractionMap.TryGetValue(type, out GeneralInteraction generalInteraction))
        {
            return Singleton<LocalizationManager>.Instance.GetText(generalInteraction.NameID);
        }
        return null;
    }

    /// <summary>
    /// 通过类型获取通用交互
    /// </summary>
    public GeneralInteraction GetGeneralInteraction(int type)
    {
        // Returns the out value, which is null for an unknown type.
        mGameData.GeneralInteractionMap.TryGetValue(type, out GeneralInteraction generalInteraction);
        return generalInteraction;
    }

    /// <summary>
    /// 执行指定类型的通用交互
    /// </summary>
    public void GeneralInteraction(int type)
    {
        // Unlike the lookups above, this does not check for the type first, so the type must
        // already be registered in the function map.
        GeneralInteractionFunctionMap[type].Invoke();
    }

    /// <summary>
    /// 触发成就计数
    /// </summary>
    public void SetAchievement(string interactionID)
    {
        // Unknown interaction IDs are ignored. Stat-based achievements move forward by one per
        // call; the others are unlocked directly.
        if (mGameData.AchievementMap.TryGetValue(interactionID, out InteractionAchievement achivementInfo))
        {
            DistributionChannel channel = DistributionManager.Instance.Channel;
            if (achivementInfo.HasStat) channel.AddAchievement(achivementInfo.AchievementID, 1);
            else channel.UnlockAchievement(achivementInfo.AchievementID);
        }
    }

    /// <summary>
    /// Renames a special interaction: re-keys it in the map, moves its stored data to the new ID,
    /// and updates every map entity info that refers to it. Returns false and changes nothing if
    /// targetID is already taken, which also covers srcID equal to targetID.
    /// </summary>
    public bool SetMapInteractionID(string srcID, string targetID, ulong modID)
    {
        SpecialInteraction data = GetSpecialInteraction(srcID);
        if (!mSpecialInteractionMap.ContainsKey(targetID))
        {
            // The data type comes from the modID argument, and that value is also used to delete
            // the old stored data.
            DataType dataType = ModManager.GetDataTypeByModID(modID);
            // The ID is changed on the object itself before it is re-keyed, so the saved data
            // carries the new ID.
            data.ID = targetID;
            mSpecialInteractionMap.Remove(srcID);
            mSpecialInteractionMap.Add(targetID, data);
            // The old stored entry is deleted before the new one is saved, so the old ID does not
            // remain in storage.
            Singleton<DataManager>.Instance.DeleteData(InteractionPath + srcID, dataType, modID);
            SaveSpecialInteracion(targetID);
            var map = SingletonMonoBehaviour<MapEntityModel>.Instance.GetALLMapEntityInfoMap();
            foreach (var kv in map)
            {
                MapEntityInfo mapEntityInfo = kv.Value;
                if (mapEntityInfo.SpecialInteractions != null)
                {
                    // Only the first occurrence of srcID in each entity's list is replaced, and
                    // only entities that changed are saved.
                    int index = mapEntityInfo.SpecialInteractions.IndexOf(srcID);
                    if (index >= 0)
                    {
                        mapEntityInfo.SpecialInteractions[index] = targetID;
                        SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(mapEntityInfo);
                    }
                }
            }
            return true;
        }
        else
        {
            Debug.Log("交互[" + targetID + "]已存在");
            return false;
        }
    }

    /// <summary>
    /// 删除一项特殊交互
    /// </summary>
    public void DeleteInteraction(string id)
    {
        // Unknown IDs are ignored. Otherwise the interaction leaves the map and storage, using its
        // own ModID, and each entity info that listed it is saved.
        SpecialInteraction data = GetSpecialInteraction(id);
        if (data != null)
        {
            mSpecialInteractionMap.Remove(id);
            DataType dataType = ModManager.GetDataTypeByModID(data.ModID);
            Singleton<DataManager>.Instance.DeleteData(InteractionPath + id, dataType, data.ModID);
            var map = SingletonMonoBehaviour<MapEntityModel>.Instance.GetALLMapEntityInfoMap();
            foreach (var kv in map)
            {
                MapEntityInfo mapEntityInfo = kv.Value;
                // List.Remove drops only the first matching entry and returns true only when
                // something was removed, so unchanged entities are not saved.
                if (mapEntityInfo.SpecialInteractions != null && mapEntityInfo.SpecialInteractions.Remove(id))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(mapEntityInfo);
                }
            }
        }
    }

    /// <summary>
    /// Logs the action, wears down the tool, breaks it at zero durability or less, and gathers in
    /// every case, even on the use that breaks the tool.
    /// </summary>
    private void GatherWithTool(Character chr, ItemData tool, bool isEquiped, ref EnvironmentEntity environmentEntity, ref EnvironmentObjInfo envObjInfo)
    {
        string str = envObjInfo.GetLanguageText("SwitchOnOperationDesc");
        str = str.ReplaceParam("PLAYER", chr.GetName());
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);

        // Example: durability 5 and ReduceToolDurability 3 leave 2; the next use reaches -1 and
        // breaks the tool.
        tool.SetProperty(ItemProperty.Durability, tool.GetProperty(ItemProperty.Durability) - envObjInfo.ReduceToolDurability);
        if (tool.GetProperty(ItemProperty.Durability) <= 0)
        {
            var text = Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.ToolBrokenText), tool.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            // An equipped tool is unequipped first and then deleted from backpack storage.
            if (isEquiped) chr.UnEquipItem(tool);
            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(tool, ItemStorageType.Backpack);
        }
        environmentEntity.Gather();
    }

    /// <summary>
    /// 导出Excel表中的地图通用交互数据到游戏路径的JSON文件
    /// </summary>
    public static void LoadExcelData()
    {
        // Starts from the existing JSON so its other data is kept; only the general-interaction
        // map is rebuilt from the sheet.
        SingletonMonoBehaviour<GlobalManager>.Instance.RegisterJsonExporter();

        string jsonString = FileUtil.ReadGameText("Game/MapInteraction.json");
        MapInteractionGameData generalInteractionGameData = JsonMapper.ToObject<MapInteractionGameData>(jsonString);
        generalInteractionGameData.GeneralInteractionMap.Clear();

        // Cancelling the dialog gives an empty path, and then nothing is read or written.
        string path = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (path.Length > 0)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (ExcelDataReader.IExcelDataReader excelReader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        // Sheets are visited in order through NextResult; only the one with this
                        // name is read, and the loop stops after it.
                        if (excelReader.Name.Equals("通用交互"))
                        {
                            // This first Read skips the header row before the data loop.
                            excelReader.Read();
                            while (excelReader.Read())
                            {
                                // The first row whose first cell is not an integer ends the
                                // import, so rows after a blank line are ignored. An empty cell
                                // reads as null and also ends the import.
                                if (!int.TryParse(excelReader.GetValue(0)?.ToString(), out int id))  // 空行
                                    break;
                                // Column 1 is not read. Columns 3 to 6 go through int.Parse, which
                                // throws on a non-numeric cell.
                                GeneralInteraction data = new GeneralInteraction
                                {
                                    Type = (GeneralInteractionType)id,
                                    NameID = excelReader.GetValue(2).ToString(),
                                    StaminaCost = int.Parse(excelReader.GetValue(3).ToString()),
                                    RequiredProperty = (EntityProperty)int.Parse(excelReader.GetValue(4).ToString()),
                                    ExclusiveProperty = (EntityProperty)int.Parse(excelReader.GetValue(5).ToString()),
                                    AvailableState = (EntityState)int.Parse(excelReader.GetValue(6).ToString()),
                                    HideFromEnemy = excelReader.GetBoolean(7),
                                    HideWhenFollow = excelReader.GetBoolean(8)
                                };
                                // Assigning by index lets a later row with the same ID replace an
                                // earlier one.
                                generalInteractionGameData.GeneralInteractionMap[id] = data;
                            }
                            break;
                        }
                    } while (excelReader.NextResult());
                }
            }
            // Writing sits inside the path check, so a cancelled dialog leaves the game JSON as it
            // was.
            JsonMapper.ToJson(FileUtil.GameDataDir + "Game/MapInteraction.json", generalInteractionGameData, false, true);
        }
    }

    /// <summary>
    /// Holds the target, player and price for the drink interactions, so the completion callback
    /// can read them when the progress panel finishes.
    /// </summary>
    private sealed class DrinkInteraction
    {
        public MapEntityData targetEntity;

        public Character playerChr;

        public int cost;

        /// <summary>
        /// Builds three dialogue lines and opens the progress panel with a length of 4.5. Only on
        /// completion does it apply the modifier, raise the target's impression, upset mates who
        /// share the player's position, and charge the cost.
        /// </summary>
        internal void DrinkInBrothel()
        {
            List<string> dialogues;
            // The pooled list is handed back when the using block ends, after the panel has been
            // given its arguments and opened.
            using (ListPool<string>.Block(out dialogues))
            {
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1071", targetEntity.GetName()));
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1072", targetEntity.GetName()));
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1073", targetEntity.GetName()));
                Action OnComplete = () => {
                    var str = Singleton<LocalizationManager>.Instance.GetText("1075");
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, str);
                    playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("DrinkInBrothel"), 1440);
                    (targetEntity as CharacterEntity).ChangeImpressionOfLeader(10000, true);

                    ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
                    // Only mates that resolve to a character entity at the player's current
                    // position lose impression and get a message.
                    foreach (int mateID in chrSocialData.MateList)
                    {
                        CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateID) as CharacterEntity;
                        if (mate != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mate.LocationID, mate.RegionID))
                        {
                            mate.ChangeImpressionOfLeader(-10000, true);

                            str = Singleton<LocalizationManager>.Instance.FormatTextID("1170", mate.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, str);
                        }     
                    }

                    // Money is taken only when the interaction completes, and the positive cost is
                    // negated into a deduction.
                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-this.cost);
                };
                PanelInteractionProgress.SetArgs(3f * 1.5f, 3, dialogues, null, OnComplete);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }

        /// <summary>
        /// Same effects as the brothel version, including the same modifier; only the dialogue text
        /// IDs differ.
        /// </summary>
        internal void DrinkInKitchen()
        {
            List<string> dialogues;
            using (ListPool<string>.Block(out dialogues))
            {
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1565", targetEntity.GetName()));
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1566", targetEntity.GetName()));
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1567", targetEntity.GetName()));
                Action OnComplete = () => {
                    var str = Singleton<LocalizationManager>.Instance.GetText("1075");
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, str);
                    playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("DrinkInBrothel"), 1440);
                    (targetEntity as CharacterEntity).ChangeImpressionOfLeader(10000, true);

                    ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
                    foreach (int mateID in chrSocialData.MateList)
                    {
                        CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateID) as CharacterEntity;
                        if (mate != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mate.LocationID, mate.RegionID))
                        {
                            mate.ChangeImpressionOfLeader(-10000, true);

                            str = Singleton<LocalizationManager>.Instance.FormatTextID("1170", mate.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, str);
                        }               
                    }

                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-this.cost);
                };
                PanelInteractionProgress.SetArgs(3f * 1.5f, 3, dialogues, null, OnComplete);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }
    }

    /// <summary>
    /// Holds the target, player and price for the song interactions. Unlike drinking, completion
    /// does not change the target's impression.
    /// </summary>
    private sealed class ListenSongInteraction
    {
        public MapEntityData targetEntity;

        public Character playerChr;

        public int cost;

        /// <summary>
        /// Two dialogue lines, the second picked at random, with a panel length of 3; completion
        /// applies the listening modifier, the mate penalty and the cost.
        /// </summary>
        internal void ListenSongInBrothel()
        {
            List<string> dialogues;
            using (ListPool<string>.Block(out dialogues))
            {
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1076", targetEntity.GetName()));
                // The integer Range excludes its upper bound, so with four texts the index is 0 to
                // 3, always a valid entry.
                string songText = ConstText.WhoringSongTexts[UnityEngine.Random.Range(0, ConstText.WhoringSongTexts.Length)];
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID(songText, targetEntity.GetName()));
                Action OnComplete = () =>
                {
                    var str = Singleton<LocalizationManager>.Instance.GetText("1087");
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, str);
                    playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("ListenInBrothel"), 1440);

                    ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
                    foreach (int mateID in chrSocialData.MateList)
                    {
                        CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateID) as CharacterEntity;
                        if (mate != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mate.LocationID, mate.RegionID))
                        {
                            mate.ChangeImpressionOfLeader(-10000, true);

                            str = Singleton<LocalizationManager>.Instance.FormatTextID("1170", mate.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, str);
                        }
                    }

                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-this.cost);
                };
                PanelInteractionProgress.SetArgs(3f, 2, dialogues, null, OnComplete);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }

        /// <summary>
        /// Same as the brothel version apart from the first dialogue text ID.
        /// </summary>
        internal void ListenSongInKitchen()
        {
            List<string> dialogues;
            using (ListPool<string>.Block(out dialogues))
            {
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1568", targetEntity.GetName()));
                string songText = ConstText.WhoringSongTexts[UnityEngine.Random.Range(0, ConstText.WhoringSongTexts.Length)];
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID(songText, targetEntity.GetName()));
                Action OnComplete = () =>
                {
                    var str = Singleton<LocalizationManager>.Instance.GetText("1087");
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, str);
                    playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("ListenInBrothel"), 1440);

                    ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
                    foreach (int mateID in chrSocialData.MateList)
                    {
                        CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateID) as CharacterEntity;
                        if (mate != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mate.LocationID, mate.RegionID))
                        {
                            mate.ChangeImpressionOfLeader(-10000, true);

                            str = Singleton<LocalizationManager>.Instance.FormatTextID("1170", mate.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, str);
                        }
                    }

                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-this.cost);
                };
                PanelInteractionProgress.SetArgs(3f, 2, dialogues, null, OnComplete);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }
    }

    private sealed partial class WhoreInteraction
    {
        /// <summary>
        /// targetChr supplies the names and stat changes, and targetEntity supplies the location
        /// for the social records, so the caller must set both for the same target.
        /// </summary>
        public Character targetChr;

        public Character playerChr;

        public int cost;

        public int staminaCost;

        public MapEntityData targetEntity;

        /// <summary>
        /// On completion: two modifiers, one sex count each for player and target, a mate penalty
        /// five times that of the other interactions, the money cost, a stamina cost, and a social
        /// record for both sides.
        /// </summary>
        internal void Whore()
        {
            List<string> dialogues;
            using (ListPool<string>.Block(out dialogues))
            {
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1090", targetChr.GetName()));
                dialogues.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1091", targetChr.GetName()));
                dialogues.Add(Singleton<LocalizationManager>.Instance.GetText("1092"));
                Action OnComplete = () =>
                {
                    var str = Singleton<LocalizationManager>.Instance.FormatTextID("1093", targetChr.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Lime, str);
                    playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("SexInBrothel"), 1440);
                    // Integer division gives 720, half the length of the first modifier.
                    playerChr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Sex"), 1440 / 2);

                    playerChr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);
                    targetChr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);

                    ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(playerChr.ID);
                    foreach (int mateID in chrSocialData.MateList)
                    {
                        CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateID) as CharacterEntity;
                        if (mate != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mate.LocationID, mate.RegionID))
                        {
                            mate.ChangeImpressionOfLeader(-50000, true);

                            str = Singleton<LocalizationManager>.Instance.FormatTextID("1170", mate.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, str);
                        }
                    }

                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-this.cost);
                    // Stamina is taken only on completion, together with the money.
                    playerChr.ChangeStatRawValue(CharacterPropertyType.Stamina, -staminaCost);

                    // Map and region names come from the target entity's location and are written
                    // into both characters' social records.
                    string mapName = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(targetEntity.LocationID).GetName();
                    string regionName = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID).GetName();
                    SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(playerChr.ID, ConstText.PlayerWhore, mapName, regionName, targetEntity.GetName());
                    SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(targetChr.ID, ConstText.EntityAcceptWhore, mapName, regionName, playerChr.GetName());
                };
                PanelInteractionProgress.SetArgs(3f * 1.5f, 3, dialogues, null, OnComplete);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }
    }
}

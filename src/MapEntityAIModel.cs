/*
 * Loads the AI game data and provides helpers the AI actions call for part-time work pay, shop
 * purchases and disciple eligibility. Among the IModel hooks, only InitModel and LoadGameData do
 * work: they store the log service and name and load MapEntityAIGameData into mGameData. BuyCloth,
 * BuyWeapon and BuyArmor generate one item through ItemModel and equip it. They charge the
 * entity's money unless it is on its alliance's family map, and add record texts when the player
 * stands at the entity's position. BuyFood and BuyWine return an item instead, and BuyMedicine
 * fills a list.
 */
using System.Collections.Generic;
using System.Text;
using Custom;
using Custom.Distribution;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class MapEntityAIModel : ModelBase<MapEntityAIModel>, IModel
{
    /// <summary>
    /// Stored in InitModel and used when game data fails to load.
    /// </summary>
    private ILogService mLogService;
    /// <summary>
    /// EntityDoPartTimeWork and every Buy method except BuyCloth read this field, so LoadGameData
    /// has to have succeeded before they are called.
    /// </summary>
    public MapEntityAIGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "MapEntityAI";
    }

    void IModel.LoadGameData()
    {
        // On failure, an error is logged and nothing else happens.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<MapEntityAIGameData>(GameDataType.MapEntityAI, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
        }
    }

    /// <summary>
    /// The info, user-data and save hooks have no work here, because the model holds only loaded
    /// game data and the log service.
    /// </summary>
    void IModel.LoadInfo()
    {
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.SaveGame(string path)
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    void IModel.UnloadUserData()
    {
    }

    /// <summary>
    /// 兼职
    /// </summary>
    public void EntityDoPartTimeWork(CharacterEntity characterEntity, int workTime)
    {
        // Pay is workTime × WorkMoney, scaled by a random factor between 0.9 and 1.1 and rounded
        // up. For example, workTime 4 and WorkMoney 10 with factor 0.93 gives 37.2, which rounds
        // up to 38.
        int workMoney = Mathf.CeilToInt(workTime * mGameData.WorkMoney * Random.Range(0.9f, 1.1f)); //根据工作时间来计算收入
        // Zero or negative pay, e.g. from workTime 0, adds no money and writes no record.
        if (workMoney > 0)
        {
            characterEntity.AddMoney(workMoney);
            //生成留言
            string workMapName = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(characterEntity.LocationID)?.GetName();
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(characterEntity.LocationID, characterEntity.RegionID);
            string workRegionName = regionInfo?.GetName();
            // Shop regions (RegionShopType above 0) also train a knowledge skill picked by shop
            // type. Any shop type not listed in the switch trains contact. Other regions only
            // record the pay.
            if (regionInfo != null && regionInfo.RegionShopType > 0)
            {
                //技能提升
                string knowledgeID = ((ShopType)regionInfo.RegionShopType) switch
                {
                    ShopType.Smith or ShopType.Weapon => "smithing",
                    ShopType.Medicine => "medicine",
                    ShopType.Cloth or ShopType.Armor or ShopType.Jewel => "handwork",
                    ShopType.Food => "cooking",
                    ShopType.Flower => "planting",
                    _ => "contact"
                };
                // The knowledge is practiced for the same workTime that set the pay.
                characterEntity.GetTarget<Character>().PracticeKnowledge(knowledgeID, workTime, 1);
                KnowledgeSkillInfo knowledgeSkillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
                // The record carries the map name, region name, pay and knowledge name; the name
                // is null if the ID has no knowledge info.
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(characterEntity.TargetID, "60005", workMapName, workRegionName, workMoney.ToString(), knowledgeSkillInfo?.GetName());
            }
            else
            {
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(characterEntity.TargetID, ConstText.EntityWork, workMapName, workRegionName, workMoney.ToString());
            }
        }
    }

    /// <summary>
    /// Returns one generated food item, or null when no listed ID has item info or every ID is
    /// skipped. No money is charged here.
    /// </summary>
    public ItemData BuyFood(CharacterEntity entity)
    {
        // Shuffles the configured list in place, so the first usable ID after shuffling is
        // returned.
        mGameData.PurchaseFoodList.RandomSort();
        Character character = entity.GetTarget<Character>();
        foreach (string itemID in mGameData.PurchaseFoodList)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo info))
            {
                // Subtypes 19 and 20 are skipped for characters whose ChrClass is 1.
                if ((info.SubType == 19 || info.SubType == 20) && character.ChrClass == 1)
                {
                    continue;
                }
                // The pooled list goes back to the pool when the using block ends, and only its
                // first generated ItemData is returned.
                using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas);
                    return itemDatas[0];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first affordable wine in shuffled order after charging its Value. Returns null
    /// when no wine is affordable.
    /// </summary>
    public ItemData BuyWine(CharacterEntity entity)
    {
        mGameData.PurchaseWineList.RandomSort();
        int money = entity.GetMoney();
        foreach (string itemID in mGameData.PurchaseWineList)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo info))
            {
                int cost = info.GetProperty(ItemProperty.Value);
                // Money is read once before the loop. At most one wine is bought, because the loop
                // returns on the first purchase.
                if (money < cost)
                {
                    continue;
                }
                entity.CostMoney(cost);
                using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas);
                    return itemDatas[0];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks a random default cloth ID for the character's gender from CharacterModel data,
    /// generates it at a random quality and equips it.
    /// </summary>
    public void BuyCloth(CharacterEntity entity)
    {
        Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entity.TargetID);
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(character.Alliance);
        string itemID = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DefaultClothsMap[character.Gender].GetRandomValue();
        using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas, quality: SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
            character.EquipItem(itemDatas[0]);
            // Away from the family map, the charge is the Value read from the generated ItemData.
            // On the family map the item is free.
            if (allianceInfo.FamilyMapID != entity.LocationID)
            {
                entity.CostMoney(itemDatas[0].GetProperty(ItemProperty.Value, false));
            }
            //自动购买无文本
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                // Inside the player-position check, the buy text is skipped at home, while the
                // equip text below is written either way.
                if (allianceInfo.FamilyMapID != entity.LocationID)
                {
                    string detail = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EntityBuy, entity.GetName(), itemDatas[0].GetFullName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, detail);
                }
                //脱装备文本
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo itemInfo);
                // Item info is fetched again only to find the equipment type for the equip text.
                EquipmentTypeInfo equipmentTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
                // An NPCEquipTextID of -1 means the equipment type writes no equip text.
                if (equipmentTypeInfo.NPCEquipTextID != -1)
                {
                    string drawEquipText = Singleton<LocalizationManager>.Instance.GetText(equipmentTypeInfo.NPCEquipTextID);
                    // The pooled builder is returned with RecycleStringBuiler after the record is
                    // added.
                    StringBuilder builder = Util.GetStringBuilder();
                    builder.AppendFormat(drawEquipText, entity.GetName(), itemDatas[0].GetFullName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, builder.ToString());
                    Util.RecycleStringBuiler(builder);
                }
            }
        }
    }

    /// <summary>
    /// Buys a random weapon from PurchaseWeaponList whose SubType is in weaponTypes. Away from home
    /// it must also be affordable at its listed Value; at home any matching weapon qualifies.
    /// Nothing happens if no ID qualifies.
    /// </summary>
    public void BuyWeapon(CharacterEntity entity, List<int> weaponTypes)
    {
        Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entity.TargetID);
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(character.Alliance);
        int money = entity.GetMoney();
        // Home means the entity's location equals its alliance's FamilyMapID. At home the price
        // filter and the charge are both skipped.
        bool isHome = entity.LocationID == allianceInfo.FamilyMapID;
        using (ListPool<string>.Block(out List<string> satisfyList))
        {
            foreach (string itemID in mGameData.PurchaseWeaponList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo info))
                {
                    if (weaponTypes.Contains(info.SubType))
                    {
                        // The filter uses the item info's Value, while the charge below reads
                        // Value from the generated ItemData. For example, with money 500 and
                        // weapons listed at 300 and 600, only the 300 one qualifies.
                        if (isHome || money >= info.GetProperty(ItemProperty.Value))
                        {
                            satisfyList.Add(itemID);
                        }
                    }
                }
            }
            // One ID is drawn at random from all qualifying weapons.
            if (satisfyList.Count > 0)
            {
                string itemID = satisfyList.GetRandomValue();
                using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas, quality: SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
                    character.EquipItem(itemDatas[0]);
                    if (!isHome)
                    {
                        entity.CostMoney(itemDatas[0].GetProperty(ItemProperty.Value, false));
                    }
                    //自动购买无文本
                    if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    {
                        // As in BuyCloth, the buy text is skipped at home and the equip text is
                        // written either way.
                        if (!isHome)
                        {
                            string detail = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EntityBuy, entity.GetName(), itemDatas[0].GetFullName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, detail);
                        }
                        //脱装备文本
                        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo itemInfo);
                        EquipmentTypeInfo equipmentTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
                        if (equipmentTypeInfo.NPCEquipTextID != -1)
                        {
                            string drawEquipText = Singleton<LocalizationManager>.Instance.GetText(equipmentTypeInfo.NPCEquipTextID);
                            StringBuilder builder = Util.GetStringBuilder();
                            builder.AppendFormat(drawEquipText, entity.GetName(), itemDatas[0].GetFullName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, builder.ToString());
                            Util.RecycleStringBuiler(builder);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same flow as BuyWeapon over PurchaseArmorList, without a subtype filter.
    /// </summary>
    public void BuyArmor(CharacterEntity entity)
    {
        Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entity.TargetID);
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(character.Alliance);
        int money = entity.GetMoney();
        // At home every listed armor qualifies and nothing is charged.
        bool isHome = entity.LocationID == allianceInfo.FamilyMapID;
        using (ListPool<string>.Block(out List<string> satisfyList))
        {
            foreach (string itemID in mGameData.PurchaseArmorList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo info))
                {
                    if (isHome || money >= info.GetProperty(ItemProperty.Value))
                    {
                        satisfyList.Add(itemID);
                    }
                }
            }
            if (satisfyList.Count > 0)
            {
                string itemID = satisfyList.GetRandomValue();
                using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas, quality: SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
                    character.EquipItem(itemDatas[0]);
                    if (!isHome)
                    {
                        entity.CostMoney(itemDatas[0].GetProperty(ItemProperty.Value, false));
                    }
                    //自动购买无文本
                    if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    {
                        if (!isHome)
                        {
                            string detail = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EntityBuy, entity.GetName(), itemDatas[0].GetFullName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, detail);
                        }
                        //脱装备文本
                        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo itemInfo);
                        EquipmentTypeInfo equipmentTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
                        if (equipmentTypeInfo.NPCEquipTextID != -1)
                        {
                            string drawEquipText = Singleton<LocalizationManager>.Instance.GetText(equipmentTypeInfo.NPCEquipTextID);
                            StringBuilder builder = Util.GetStringBuilder();
                            builder.AppendFormat(drawEquipText, entity.GetName(), itemDatas[0].GetFullName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, builder.ToString());
                            Util.RecycleStringBuiler(builder);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends bought medicines to medicineList and charges their total once at the end. First, if
    /// the character has injuries or poison, the first fitting heal medicine in shuffled order is
    /// bought. Then up to two battle medicines are bought. Away from home each purchase is paid
    /// from the running budget allMoney; at home everything is free and allMoney does not change.
    /// </summary>
    public void BuyMedicine(CharacterEntity entity, ref List<ItemData> medicineList)
    {
        Character character = entity.GetTarget<Character>();
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(character.Alliance);
        bool isHome = entity.LocationID == allianceInfo.FamilyMapID;
        int money = entity.GetMoney();
        // allMoney is a working budget. The final charge is money minus whatever budget remains.
        int allMoney = money;
        // The heal phase runs only when InjuryMap or PoisonList is non-empty.
        if ((character.InjuryMap != null && character.InjuryMap.Count > 0) || (character.PoisonList != null && character.PoisonList.Count > 0))
        {
            mGameData.PurchaseHealMedicineList.RandomSort();
            foreach (string itemID in mGameData.PurchaseHealMedicineList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out var info))
                {
                    if (info.TreatableInjuries != null)
                    {
                        if (character.InjuryMap != null)
                        {
                            bool result = false;
                            // An item fits if any injury it can treat is present in the
                            // character's InjuryMap.
                            foreach (var injuryItem in info.TreatableInjuries.InjuryList)
                            {
                                if (character.InjuryMap.TryGetValue(injuryItem.InjuryID, out InjuryData injuryData))
                                {
                                    result = true;
                                    break;
                                }
                            }
                            if (result)
                            {
                                bool canBuy = false;
                                if (isHome)
                                {
                                    canBuy = true;
                                }
                                else
                                {
                                    int cost = info.GetProperty(ItemProperty.Value);
                                    if (allMoney >= cost)
                                    {
                                        allMoney -= cost;
                                        canBuy = true;
                                    }
                                }
                                if (canBuy)
                                {
                                    using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                                    {
                                        SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas);
                                        medicineList.Add(itemDatas[0]);
                                    }
                                    // This break and the one in the poison branch end the heal
                                    // loop, so at most one heal medicine is bought.
                                    break;
                                }
                            }
                        }
                    }
                    // The poison branch accepts any item with TreatablePoison while any poison is
                    // present, without matching specific poisons. It is also reached for items
                    // whose injury branch bought nothing.
                    if (info.TreatablePoison != null)
                    {
                        if (character.PoisonList != null && character.PoisonList.Count > 0)
                        {
                            bool canBuy = false;
                            if (isHome)
                            {
                                canBuy = true;
                            }
                            else
                            {
                                int cost = info.GetProperty(ItemProperty.Value);
                                if (allMoney >= cost)
                                {
                                    allMoney -= cost;
                                    canBuy = true;
                                }
                            }
                            if (canBuy)
                            {
                                using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                                {
                                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas);
                                    medicineList.Add(itemDatas[0]);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        // Counts battle medicines bought in this phase only.
        int buyNum = 0;
        mGameData.PurchaseBattleMedicineList.RandomSort();
        foreach (string itemID in mGameData.PurchaseBattleMedicineList)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out ItemInfo info))
            {
                bool canBuy = false;
                if (isHome)
                {
                    canBuy = true;
                }
                else
                {
                    int cost = info.GetProperty(ItemProperty.Value);
                    if (allMoney >= cost)
                    {
                        allMoney -= cost;
                        canBuy = true;
                    }
                }
                if (canBuy)
                {
                    buyNum++;
                    using (ListPool<ItemData>.Block(out List<ItemData> itemDatas))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(itemID, itemDatas);
                        medicineList.Add(itemDatas[0]);
                    }
                }
                // The loop stops after two purchases or once the budget falls below 300, even when
                // the current item was not affordable. For example, money 450 and a cost of 200
                // leaves 250, so it stops after one. At home, a starting amount under 300 stops
                // after the first item.
                if (allMoney < 300 || buyNum >= 2)
                {
                    break;
                }
            }
        }
        // One charge covers both phases. With money 800 and purchases of 200 and 400, 200 remains
        // and 600 is charged. At home cost2 is 0, so nothing is charged.
        int cost2 = money - allMoney;
        if (cost2 > 0)
        {
            entity.CostMoney(cost2);
        }
    }

    /// <summary>
    /// 自动变更弟子时，可变更的状态
    /// </summary>
    public bool CanBeDiscipleAITarget(int targetChrID)
    {
        // A character with no work data is never eligible.
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(targetChrID);
        if (workData == null)
        {
            return false;
        }
        // Rejects a Schedule of Travel, KeepShop, Show, StableTravel, Escort, Outing or
        // Introspection, and a Dispatch of Sleeping. Schedule and Dispatch are checked as separate
        // fields.
        if (workData.Schedule == DispatchType.Travel || workData.Dispatch == DispatchType.Sleeping || workData.Schedule is DispatchType.KeepShop or DispatchType.Show or DispatchType.StableTravel or DispatchType.Escort or DispatchType.Outing or DispatchType.Introspection)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The mod hooks do nothing, and GetModFileCount reports 0.
    /// </summary>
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
}

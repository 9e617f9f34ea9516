/*
 * Applies the effects of using an item to a character and holds related helpers for enrollment
 * prestige, food preference, mood and beauty modifiers, food choice and characteristics.
 * ApplyItemEffect looks up the ItemInfo in ItemModel. Items with a PaperMartialType property go to
 * OnMartialPaperUsed, which grants skill experience. Other items first treat injuries and poisons
 * one unit at a time to work out how many units are used, then scale stat, potential, zhenqi and
 * modifier effects by that count. The result is the number of units consumed, which also drives
 * ItemUsedCountMap for items with UseLimitCount. Skill level changes go through
 * OnSingleMartialSkillLevelChanged, which refreshes either the affected stats or queues a full
 * stat update, then updates rank and broadcasts the change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Custom;

public partial class Character
{
    /// <summary>
    /// 吃物品增加属性
    /// </summary>
    public int ApplyItemEffect(ItemData itemData, int availableAmount = 1, bool showMsg = true)
    {
        // Returns the number of units used, or 0 when the item info is unknown or a martial paper
        // had no effect. availableAmount is only an upper bound: treatment items can stop early
        // once nothing is left to heal.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
        {
            var itemSubType = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(itemInfo.SubType);
            if (itemSubType?.AddModifierID != null)
            {
                // Applied once per call, not scaled by the amount used. It runs before the paper
                // and non-paper split, so martial papers get it as well, even when the paper
                // itself has no effect.
                AddModifier(itemSubType.AddModifierID, 720, 1);//默认12小时
            }

            // Martial papers consume at most one unit whatever availableAmount is, so their usage
            // count below rises by exactly 1.
            if (itemInfo.Properties.TryGetValue("PaperMartialType", out int martialType))
            {
                if (OnMartialPaperUsed(itemData, itemInfo, martialType, showMsg))
                {
                    if (itemInfo.Properties.ContainsKey("UseLimitCount"))
                    {
                        int count = 0;
                        if (ItemUsedCountMap != null)
                        {
                            ItemUsedCountMap.TryGetValue(itemInfo.ID, out count);
                        }
                        else
                        {
                            // The map is created lazily on the first counted use, so it can still
                            // be null for a character that never used a limited item.
                            ItemUsedCountMap = new Dictionary<string, int>();
                        }
                        ItemUsedCountMap[itemInfo.ID] = count + 1;
                    }
                    return 1;
                }
                else
                {
                    // Returning 0 tells the caller nothing was consumed, e.g. when the paper has
                    // no PaperExp or no skill could take the experience; the use count is then
                    // left unchanged.
                    return 0;
                }
            }
            else
            {
                int useAmount = 0;
                // Each loop pass consumes one unit and applies one dose to every matching injury
                // and to the poisons. The loop stops when a dose leaves nothing pending or when
                // availableAmount runs out. Example: availableAmount 5 and an injury needing three
                // doses gives useAmount 3.
                if (itemInfo.TreatableInjuries != null || itemInfo.TreatablePoison != null)
                {
                    while (availableAmount > useAmount)
                    {
                        ++useAmount;
                        // Stays true unless a treated injury is still present after this dose;
                        // injuries the character does not have are ignored and do not keep the
                        // loop running.
                        bool injuryCompled = true;
                        if (itemInfo.TreatableInjuries != null && InjuryMap != null)
                        {
                            foreach (var treatInjury in itemInfo.TreatableInjuries.InjuryList)
                            {
                                if (InjuryMap.TryGetValue(treatInjury.InjuryID, out InjuryData injuryData))
                                {
                                    int treatValue = treatInjury.TreatValue;
                                    // When a CriticalValue is set and the injury's progress is
                                    // above it, the dose drops to 20% rounded up: a TreatValue of
                                    // 50 becomes 10, and 7 becomes ceil(1.4) = 2.
                                    if (itemInfo.TreatableInjuries.CriticalValue > 0 && injuryData.Progress > itemInfo.TreatableInjuries.CriticalValue)
                                    {
                                        treatValue = Mathf.CeilToInt(treatValue * 0.2f);
                                    }
                                    // When RecoverInjury returns true the injury is removed here;
                                    // otherwise the flag makes the loop try another unit.
                                    if (RecoverInjury(injuryData.ID, treatValue))
                                    {
                                        RemoveInjury(injuryData.ID);
                                    }
                                    else
                                    {
                                        injuryCompled = false;
                                    }
                                }
                            }
                        }

                        bool poisonCompled = true;
                        if (itemInfo.TreatablePoison != null && PoisonList != null)
                        {
                            using (ListPool<int>.Block(out List<int> poisonList))
                            {
                                poisonList.AddRange(PoisonList);
                                poisonList.Sort(SingletonMonoBehaviour<PoisonModel>.Instance.SortPoisonList);

                                // minIndex limits how many poisons one dose reaches, counted from
                                // the end of PoisonList; MaxCount -1 means all. Example: 5 poisons
                                // and MaxCount 2 give minIndex 3, so indices 4 and 3 are treated;
                                // MaxCount 10 gives min(10, 5) = 5 and minIndex 0.
                                int minIndex = itemInfo.TreatablePoison.MaxCount == -1 ? 0 : PoisonList.Count - Mathf.Min(itemInfo.TreatablePoison.MaxCount, PoisonList.Count);
                                // Walking backwards lets RemovePoisonByIndex(i) drop an entry
                                // without shifting the indices still to be visited.
                                for (int i = PoisonList.Count - 1; i >= minIndex; --i)
                                {
                                    var po = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(PoisonList[i]);
                                    int treatValue = itemInfo.TreatablePoison.Value;
                                    // Same rule as for injuries: above the critical progress the
                                    // dose falls to 20% rounded up.
                                    if (itemInfo.TreatablePoison.CriticalValue > 0 && po.Progress > itemInfo.TreatablePoison.CriticalValue)
                                    {
                                        treatValue = Mathf.CeilToInt(treatValue * 0.2f);
                                    }
                                    if (RecoverPosion(po, treatValue))
                                    {
                                        RemovePoisonByIndex(i);
                                    }
                                    else
                                    {
                                        poisonCompled = false;
                                    }
                                }
                            }
                        }

                        // Both flags true means this dose left nothing to treat, so no further
                        // unit is consumed.
                        if (injuryCompled && poisonCompled)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Items without treatment data always consume the full availableAmount.
                    useAmount = availableAmount;
                }

                if (showMsg)
                {
                    StringBuilder sb = Util.GetStringBuilder();
                    string desc = itemInfo.GetText("EffectiveUseDesc");
                    if (!string.IsNullOrEmpty(desc))
                    {
                        sb.Append(desc);
                    }

                    // The morale loss for the "head" item sits inside the showMsg block, so it
                    // only happens when messages are shown.
                    if (itemData.InfoID.Equals("head"))
                    {
                        ChangeStatRawValue(CharacterPropertyType.Moral, -1);
                        sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.EatHeadReduceMoral));
                    }

                    if (sb.Length > 0)
                    {
                        // The ITEM placeholder gets the name for useAmount units, so the record
                        // reflects the count actually consumed.
                        sb.ReplaceParam("ITEM", itemData.GetFullName(useAmount));
                        sb.ReplaceParam("PLAYER", GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.UseItem, sb.ToString());
                    }
                    // The pooled builder is returned whether or not a record was written.
                    Util.RecycleStringBuiler(sb);
                }

                //修炼资质
                int potential = itemInfo.GetProperty(ItemProperty.Potential);
                if (potential > 0)
                {
                    // Only as many units count as are needed to reach MaxPotential, clamped to
                    // 1..useAmount. Example: max 100, current 70, potential 10 per unit and
                    // useAmount 5 give 30 / 10 = 3 units and +30. At the cap the clamp still
                    // grants one unit's worth.
                    int v = Mathf.Clamp(Mathf.CeilToInt((SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxPotential - Potential) / potential), 1, useAmount);
                    AddPotential(potential * v, false);
                }

                //真气
                int zhenqi = itemInfo.GetProperty(ItemProperty.Zhenqi);
                if (zhenqi > 0)
                {
                    var data = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(ID);
                    float v = data.Zhenqi;
                    // Same capping as potential, with a float current value. Example: max 1000,
                    // current 950 and 20 per unit give 2.5, ceil 3, so +60 if useAmount is at
                    // least 3.
                    int v1 = Mathf.Clamp(Mathf.CeilToInt((SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxZhenqi - v) / zhenqi), 1, useAmount);
                    SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(ID, zhenqi * v1);
                }

                if (itemInfo.AddProperties != null)
                {
                    // Only Add-type entries are stored, summed per property, in ChangedConsts or
                    // ChangedFactors. The stat change itself is applied by SetProperties after the
                    // loop.
                    foreach (var addProp in itemInfo.AddProperties)
                    {
                        if (addProp.effectType == PropertyEffectType.Add)
                        {
                            var propInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(addProp.property);
                            // Flat values, and factor values on properties flagged as percentages,
                            // go to ChangedConsts; factor values on other properties go to
                            // ChangedFactors.
                            if (!addProp.IsFactor || propInfo.HasFlag(ChrPropertyFlags.Percentage))
                            {
                                if (ChangedConsts == null)
                                {
                                    ChangedConsts = new Dictionary<int, float>();
                                }
                                ChangedConsts.TryGetValue((int)(addProp.property), out float oldValue);
                                // Adds to any earlier total; a missing key reads as 0. Example:
                                // value 2, useAmount 3 and a stored 4 give 10.
                                ChangedConsts[(int)addProp.property] = addProp.Value.GetFloatValue() * useAmount + oldValue;
                            }
                            else
                            {
                                if (ChangedFactors == null)
                                {
                                    ChangedFactors = new Dictionary<int, float>();
                                }
                                ChangedFactors.TryGetValue((int)(addProp.property), out float oldValue);
                                ChangedFactors[(int)addProp.property] = addProp.Value.GetFloatValue() * useAmount + oldValue;
                            }
                        }
                    }
                    // Receives the whole AddProperties list, including entries that are not
                    // Add-type, along with useAmount.
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(this, itemInfo.AddProperties, CharacterStatUtility.StatAction.Use, StatSource.Other, true, useAmount);
                }

                if (itemInfo.Modifiers != null)
                {
                    foreach (var item in itemInfo.Modifiers)
                    {
                        // Modifier durations scale with units used: 120 per unit over 3 units
                        // gives 360.
                        AddModifier(item.Key, item.Value * useAmount, 1);
                    }
                }

                //吃菜
                if (itemInfo.Type == (int)ItemType.CookedFood && IsJoinedSchool())
                {
                    //投毒概率
                    int itemValue = itemInfo.GetProperty(ItemProperty.Value);
                    // Only food worth PoisoningFoodValue or less can cause food poisoning, and the
                    // roll happens once per call regardless of useAmount.
                    if (itemValue <= SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.PoisoningFoodValue)
                    {
                        float random = UnityEngine.Random.value;
                        // Random.value lies in [0, 1], so PoisoningProbality acts as a 0..1
                        // chance.
                        if (random < SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.PoisoningProbality)
                        {
                            //食物中毒
                            int poisoningProgressMin = SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.PoisoningProgressMin;
                            int poisoningProgressMax = SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.PoisoningProgressMax;
                            // The integer overload of Random.Range excludes the maximum, so
                            // progress is in [min, max - 1].
                            int progress = UnityEngine.Random.Range(poisoningProgressMin, poisoningProgressMax);
                            AddInjury(SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.PoisoningInjuryID, progress);

                            string effectText = Singleton<LocalizationManager>.Instance.Format(SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.PoisoningDescID, GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, effectText);
                        }
                    }

                    //是否喜好食物
                    int value = GetItemPreferenceFlag(itemInfo.SubType);
                    // 2 means favored and 0 means hated; the neutral value 1 adds no preference
                    // modifier.
                    if (value == 2)
                    {
                        AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("FavorFood"), 720, 1);
                    }
                    else if (value == 0)
                    {
                        AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("HateFood"), 720, 1);
                    }

                    //菜品档增加心情修正
                    if (SingletonMonoBehaviour<KitchenModel>.Instance.mGameData.MealGradeMood.TryGetValue(itemInfo.Grade, out string modifierID))
                    {
                        // The meal grade modifier lasts 1440, twice the 720 used for the
                        // preference modifiers.
                        AddModifier(modifierID, 1440, 1);
                    }
                }

                if (itemInfo.Properties.TryGetValue("RestLevel", out int restLevel))
                {
                    // Using a RestLevel item creates a hidden indoor rest room region on the
                    // current map and moves there. The whole stack is placed in that region and
                    // removed from the backpack.
                    var newRegion = SingletonMonoBehaviour<MapModel>.Instance.CreateDynamicRegion(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, "RestRoom0");
                    SingletonMonoBehaviour<MapModel>.Instance.SetDynamicRestroom(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, newRegion.ID);
                    // The origin map and region are stored on the item before MoveTo runs further
                    // down.
                    itemData.SetCustomStringValue(ItemStringValueType.OriginMap, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID);
                    itemData.SetCustomStringValue(ItemStringValueType.OriginRegion, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID);

                    // Property key 0 holds the item's rest level.
                    newRegion.PropertyMap = new Dictionary<int, int>() { { 0, restLevel } };
                    newRegion.Attributes = RegionAttributes.RestRoom | RegionAttributes.CanRest;
                    newRegion.IsShownOnMap = false;
                    newRegion.IsIndoor = true;
                    if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, out var mapData))
                    {
                        // The override gives the new region the item's name and description; it is
                        // skipped if the map data cannot be found.
                        var regionOverride = mapData.AddRegionOverride(newRegion.ID);
                        regionOverride.SetStringValue(RegionOverrideStringValue.Name, itemData.GetName());
                        regionOverride.SetStringValue(RegionOverrideStringValue.Desc, itemData.GetDesc());
                    }
                    SingletonMonoBehaviour<MapModel>.Instance.MoveTo(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, newRegion.ID, true);
                    // The whole stack (itemData.Amount) is dropped, not useAmount, and then the
                    // item is removed from the backpack.
                    var entityList = SingletonMonoBehaviour<ItemModel>.Instance.DropItemInMap(itemData, itemData.Amount, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, newRegion.ID);
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].RemoveItem(itemInfo.Type, itemData);
                    foreach (var entity in entityList)
                    {
                        // Each dropped entity is tagged with PlaceFlag 1.
                        entity.SetTemporaryValue(EntityTempValue.PlaceFlag, 1);
                    }
                }

                // Poison carried by this item instance passes to the character, except for the
                // Guqin subtype. The records are only written when AddPoison succeeds and the
                // poisoner id is not -1.
                if (itemData.ContainPoison != null && itemInfo.SubType != (int)ItemSubType.Guqin)
                {
                    if (AddPoison(itemData.ContainPoison.EmpoisonChrID, itemData.ContainPoison, 1) && itemData.ContainPoison.EmpoisonChrID != -1)
                    {
                        if (IsJoinedSchool() && showMsg)
                        {
                            // The school record also needs showMsg, but the social contact record
                            // below is written either way.
                            string text = Singleton<LocalizationManager>.Instance.FormatTextID("991", itemData.GetName(), GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                        }
                        SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(ID, "60002", itemData.GetName());
                    }
                }

                if (itemInfo.PoisonEffects != null && itemInfo.PoisonEffects.Count > 0)
                {
                    // Poison knowledge decides how many of the item's effects are known: level /
                    // 125 + 1, clamped to 1..4. Level 0 gives 1, 260 gives 3 and 500 or more gives
                    // 4. One of the known effects is picked at random, so PoisonEffects must hold
                    // at least unlockLevel entries.
                    int knowledgeLevel = GetKnowledgeLevel(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID);
                    int unlockLevel = Mathf.Clamp(knowledgeLevel / 125 + 1, 1, 4);
                    int index = UnityEngine.Random.Range(0, unlockLevel);
                    var poisonEffect = itemInfo.PoisonEffects[index];
                    AddPoison(ID, poisonEffect);
                    if (IsJoinedSchool())
                    {
                        StringBuilder sb = Util.GetStringBuilder();
                        for (int i = 0; i < unlockLevel; i++)
                        {
                            // Only effects that UnlockPoisonEffect reports as newly unlocked are
                            // listed; effects it cannot find are skipped.
                            if (SingletonMonoBehaviour<ItemModel>.Instance.UnlockPoisonEffect(itemInfo.ID, itemInfo.PoisonEffects[i].EffectID))
                            {
                                PoisonEffect poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(itemInfo.PoisonEffects[i].EffectID);
                                if (poison == null)
                                {
                                    continue;
                                }
                                sb.AppendLine(Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", itemData.GetName(), poison.GetText("Name")));
                            }
                        }
                        if (sb.Length > 0)
                        {
                            // The message panel opens only when at least one new effect was
                            // listed.
                            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.Message, Singleton<LocalizationManager>.Instance.GetText("962"), sb.ToString());
                        }
                        Util.RecycleStringBuiler(sb);
                    }
                }

                if (SingletonMonoBehaviour<ItemModel>.Instance.mGameData.TreasureMaps.ContainsKey(itemInfo.ID))
                {
                    SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(18);

                    // The stored treasure location is read back; if the map or region cannot be
                    // resolved, the treasure map is initialised again before the panel opens with
                    // this item.
                    itemData.TryGetCustomStringValue(ItemStringValueType.TreasureLocation, out var mapId);
                    itemData.TryGetCustomStringValue(ItemStringValueType.TreasureRegion, out var regionId);
                    var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapId);
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapId, regionId);
                    if (mapInfo == null || regionInfo == null)
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.InitTreasureMap(itemData);
                    }

                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TreasureMap, itemData);
                }

                if (itemInfo.ID == SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RepairMaterialID)
                {
                    // The configured repair material opens the repair panel in item mode after its
                    // other effects.
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.RepairEquip, PanelRepairEquip.RepairType.Item);
                }

                if (itemInfo.Properties.ContainsKey("UseLimitCount"))
                {
                    int count = 0;
                    if (ItemUsedCountMap != null)
                    {
                        ItemUsedCountMap.TryGetValue(itemInfo.ID, out count);
                    }
                    else
                    {
                        ItemUsedCountMap = new Dictionary<string, int>();
                    }
                    // Here the count grows by useAmount, unlike the martial paper path, which
                    // always adds 1.
                    ItemUsedCountMap[itemInfo.ID] = count + useAmount;
                }

                return useAmount;
            }
        }
        // An item id missing from ItemModel consumes nothing.
        return 0;
    }

    private bool OnMartialPaperUsed(ItemData itemData, ItemInfo itemInfo, int martialType, bool showMsg)
    {
        // Returns true only when a skill received the paper's experience. A missing or
        // non-positive PaperExp returns false at once, with no message.
        itemInfo.Properties.TryGetValue("PaperExp", out int paperExp);
        if (!(paperExp > 0))
        {
            return false;
        }

        // maxGrade is the highest skill grade the paper covers; skills above it get reduced
        // experience further down.
        int maxGrade = itemData.GetProperty(ItemProperty.PaperMaxGrade, true);
        using (DictionaryPool<int, List<MartialSkillData>>.Block(out Dictionary<int, List<MartialSkillData>> skillBuckets))
        {
            //卷子记载的最高品级到1级划分桶
            foreach (var item in MartialSkills)
            {
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value.ID);
                if (skillInfo == null || !skillInfo.TypeList.Contains(martialType))
                {
                    continue;
                }
                int upgrades = GetMartialPotentialUpgrades(item.Value, false, out _);
                if (upgrades > 0)
                {
                    if (!skillBuckets.TryGetValue(skillInfo.Grade, out var tempList))
                    {
                        tempList = ListPool<MartialSkillData>.Get();
                        skillBuckets[skillInfo.Grade] = tempList;
                    }
                    tempList.Add(item.Value);
                }
            }

            //从最高品级往下挑选有没开满的武功给它加经验， 如果没有，从最高品级往上挑选， 如果还没有，加特性经验
            MartialSkillData martialSkillData = null;
            // Grades maxGrade down to 0 are searched first. Example: maxGrade 2 with buckets at
            // grades 1 and 3 picks a random grade 1 skill; grade 3 is only used when no bucket
            // exists in 0..2.
            for (int i = maxGrade; i >= 0; --i)
            {
                if (skillBuckets.TryGetValue(i, out var temp))
                {
                    martialSkillData = temp.GetRandomValue<MartialSkillData>();
                    break;
                }
            }
            if (martialSkillData == null)
            {
                // Falls back to grades above maxGrade, checking 4 first, so the highest available
                // grade wins; grades above 4 are never checked.
                for (int i = 4; i > maxGrade; --i)
                {
                    if (skillBuckets.TryGetValue(i, out var temp))
                    {
                        martialSkillData = temp.GetRandomValue<MartialSkillData>();
                        break;
                    }
                }
            }
            if (martialSkillData != null)
            {
                bool upgraded = false;
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillData.ID);
                if (skillInfo.Grade > maxGrade)
                {
                    // A skill above the paper's grade gets 20% of the experience rounded up: 100
                    // becomes 20, 7 becomes 2.
                    paperExp = Mathf.CeilToInt(paperExp * 0.2f);
                }
                int maxUpgrades = GetMartialPotentialUpgrades(martialSkillData, false, out _);
                // GainExp is capped by the skill's remaining upgrades; on a level change the stats
                // refresh, with a full recompute when the level reaches 500.
                if (martialSkillData.GainExp(paperExp, maxUpgrades))
                {
                    upgraded = true;
                    OnSingleMartialSkillLevelChanged(martialSkillData.ID, martialSkillData.Lvl == 500);
                }

                if (showMsg)
                {
                    StringBuilder sb = Util.GetStringBuilder();
                    string desc = itemInfo.GetText("EffectiveUseDesc");
                    if (!string.IsNullOrEmpty(desc))
                    {
                        sb.Append(desc);
                    }
                    if (sb.Length > 0)
                    {
                        sb.ReplaceParam("ITEM", itemData.GetFullName());
                        sb.ReplaceParam("PLAYER", GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.UseItem, sb.ToString());
                    }
                    Util.RecycleStringBuiler(sb);

                    // The reading record is written whenever showMsg is set, and a second record
                    // with the new level follows only on an upgrade.
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ReadPaperMsg, GetName(), itemInfo.GetText("Name"), skillInfo.GetColorName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                    if (upgraded)
                    {
                        text = Singleton<LocalizationManager>.Instance.FormatTextID("318", GetName(), skillInfo.GetName(), martialSkillData.Lvl.ToString());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                    }
                }
                return true;
            }
            else
            {
                // No eligible skill: a float text is shown and false is returned, so
                // ApplyItemEffect consumes nothing and the usage count stays unchanged.
                var text = Singleton<LocalizationManager>.Instance.GetText("600");
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                return false;
            }
        }
    }

    /// <summary>
    /// 武功等级改变
    /// </summary>
    public void OnSingleMartialSkillLevelChanged(string martialID, bool updateAllStat)
    {
        // The partial path refreshes only stats tied to this skill's types. For a type whose
        // equipped slot holds this skill, it refreshes that type's equip properties and modifier;
        // effect properties are refreshed for every type. The full path queues the character for a
        // complete stat update instead.
        if (!updateAllStat)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            foreach (var type in skillInfo.TypeList)
            {
                // A skill counts as equipped for a type only when that type's EquipMartials slot
                // holds exactly this id.
                bool equipped = EquipMartials.TryGetValue(type, out string id) && id.Equals(martialID);
                var typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
                if (equipped)
                {
                    //【属性更新】装备类型等级包含此武功类型加成
                    foreach (var prop in typeInfo.EquipProperties)
                    {
                        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(prop, this);
                    }

                    UpdateMartialModifier(type, skillInfo);
                }

                //【属性更新】技艺影响的属性
                foreach (var prop in typeInfo.EffectProperties)
                {
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(prop, this);
                }
            }
        }
        else
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(ID);
        }
        UpdateMartialRank();
        // Rank update and broadcast happen on both paths, after the stat refresh.
        EventDispatcher.Broadcast("Character.OnMartialChanged", ID, martialID);
    }

    /// <summary>
    /// 武功等级改变
    /// </summary>
    private void OnMartialSkillLevelChanged(MartialSkillInfo martialInfo)
    {
        // Unlike the method above, this one always queues a full stat update.
        SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(ID);
        UpdateMartialRank();
        EventDispatcher.Broadcast("Character.OnMartialChanged", ID, martialInfo.ID);
    }

    public bool IsInSchool()
    {
        // True only when work data exists and reports working in the school.
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(ID);
        if (workData != null && workData.WorkingInSchool())
        {
            return true;
        }

        return false;
    }

    public int GetEnrollPrestige()
    {
        var factorArray = ListPool<int>.Get();
        var bestInfoArray = ListPool<int>.Get();

        //角色武学能力总和
        int value = 0;
        // Sums current values of every property from LvLi to JunQ inclusive, so it relies on those
        // enum members being contiguous.
        for (CharacterPropertyType propType = CharacterPropertyType.LvLi; propType <= CharacterPropertyType.JunQ; ++propType)
        {
            value += GetCurrentValue(propType);
        }
        factorArray.Add(value);

        //卷子5本平均等级，共5本卷子，默认25级
        value = 0;
        foreach (var knowledgeID in SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList)
        {
            value += GetKnowledgeLevel(knowledgeID);
        }
        // Integer division: a knowledge total of 130 gives 5.
        value /= 25;
        factorArray.Add(value);

        // Each of the two factors goes through its own tier table; the larger result is kept.
        for (int i = 0; i < 2; i++)
        {
            bool found = false;
            int amount = factorArray[i];
            var prestiges = SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.CharacterPointPrestiges[i];
            var characterPoints = SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PointInfoTable[i];
            for (int j = 0; j < characterPoints.Length; j++)
            {
                var control = characterPoints[j];
                // Picks the first tier whose Amount is at least the factor value.
                if (amount > control.Amount)
                {
                    continue;
                }

                found = true;
                var prestige = prestiges[j];
                //采用阶信用公式计算
                if (prestige.Factor == 0)
                {
                    bestInfoArray.Add(0);
                }
                else
                {
                    // Continues from the previous tier: its UpperLimit plus the excess over its
                    // Amount times this tier's Factor. Example: previous Amount 100 and UpperLimit
                    // 1000, Factor 4, amount 250 give 1000 + 150 × 4 = 1600. Tier 0 must have
                    // Factor 0, since j - 1 is -1 there.
                    bestInfoArray.Add(prestiges[j - 1].UpperLimit + (amount - characterPoints[j - 1].Amount) * prestige.Factor);
                }
                break;
            }

            if (!found)
            {
                // Above every tier the value extends from the second-to-last tier using the last
                // tier's Factor, so both tables must have the same length and at least two tiers.
                bestInfoArray.Add(prestiges[prestiges.Count - 2].UpperLimit + (amount - characterPoints[prestiges.Count - 2].Amount) * prestiges[prestiges.Count - 1].Factor);
            }
        }
        int result = Mathf.Max(bestInfoArray[0], bestInfoArray[1]);

        // Each rank above 6 adds 500: rank 8 adds 1000.
        if (rank > 6)
        {
            result += (rank - 6) * 500;
        }

        //增加可以影响资格因素
        int factor = GetCurrentValue(CharacterPropertyType.RequiredPrestige);
        // RequiredPrestige is a percentage, and the result is scaled by 0.8. Example: 2000 with
        // factor 10 gives ceil(2000 × 1.1 × 0.8) = 1760, before clamping to PrestigeInterval.
        result = Mathf.CeilToInt(result * (1 + factor * 0.01f) * 0.8f);

        //根据xml设定调整值
        result = Mathf.Clamp(result, SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PrestigeInterval[0], SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.PrestigeInterval[1]);

        // These lists come from ListPool.Get rather than a Block scope, so they are recycled by
        // hand here before returning.
        ListPool<int>.Recycle(factorArray);
        ListPool<int>.Recycle(bestInfoArray);
        return result;
    }

    /// <summary>
    /// 需要考虑角色特性
    /// </summary>
    public int GetItemPreferenceFlag(int itemSubType)
    {
        // Returns 2 for favored, 0 for hated and 1 otherwise, including when there are no
        // characteristics. Characteristics are checked in order and the first match wins; within
        // one characteristic, favor is checked before hate.
        if (Characteristics != null)
        {
            foreach (var characteristicID in Characteristics)
            {
                var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(characteristicID);
                if (info != null)
                {
                    if (info.FavorItemType == itemSubType)
                    {
                        return 2;
                    }
                    if (info.HateItemType == itemSubType)
                    {
                        return 0;
                    }
                }
            }
        }
        return 1;
    }

    public void UpdateMoodModifier()
    {
        if (!IsJoinedSchool())
        {
            return;
        }
        // Mood is clamped to 20000..95000 and split into 15000-wide bands: 20000 gives 0, 50000
        // gives 2, 50001 gives 3 and 95000 gives 5. MoodsModifierList therefore needs 6 entries.
        int mood = Mathf.Clamp(GetCurrentValue(CharacterPropertyType.Mood), 20000, 95000);
        int level = Mathf.CeilToInt((mood - 20000f) / 15000f);
        if (!HasModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MoodsModifierList[level]))
        {
            // Duration -1 is passed for these level-based modifiers; the modifier is only added
            // when not already present.
            AddModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MoodsModifierList[level], -1, 1);
        }
    }

    public void UpdateBeautyModifier(int beauty)
    {
        // Thresholds map to BeautyModifierList indexes: 100+ → 4, 80+ → 3, 40+ → 2, 20+ → 1 and
        // 10+ → 0, each added only if missing.
        if (beauty >= 100)
        {
            if (!HasModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[4]))
            {
                AddModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[4], -1, 1);
            }
        }
        else if (beauty >= 80)
        {
            if (!HasModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[3]))
            {
                AddModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[3], -1, 1);
            }
        }
        else if (beauty >= 40)
        {
            if (!HasModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[2]))
            {
                AddModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[2], -1, 1);
            }
        }
        else if (beauty >= 20)
        {
            if (!HasModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[1]))
            {
                AddModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[1], -1, 1);
            }
        }
        else if (beauty >= 10)
        {
            if (!HasModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[0]))
            {
                AddModifier(SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList[0], -1, 1);
            }
        }
        else
        {
            // Below 10, every beauty modifier is removed.
            foreach (var item in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BeautyModifierList)
            {
                RemoveModifier(item);
            }
        }
    }

    public bool TryChooseFood(InventoryType inventoryType, out ItemData food)
    {
        // The pooled list is filled in comparer order, so the first entry is the best food for
        // this character; on false, food is null.
        using (ListPool<ItemData>.Block(out List<ItemData> foodList))
        {
            ChooseFoods(inventoryType, foodList);
            if (foodList.Count > 0)
            {
                food = foodList[0];
                return true;
            }
            food = null;
            return false;
        }
    }

    public void ChooseFoods(InventoryType inventoryType, List<ItemData> foodList)
    {
        // Appends to the caller's list, which must already be sorted by the same comparer;
        // TryChooseFood passes an empty one.
        var invList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[inventoryType].GetInventoryList((int)ItemType.CookedFood);
        if (invList.Count == 0)
        {
            return;
        }

        var comparer = SingletonMonoBehaviour<ItemModel>.Instance.GetItemComparer<ChooseFoodComparer>(ItemCompareType.ChooseFood);
        // The comparer instance comes from ItemModel and is set to this character before any
        // search, so its ordering is per character.
        comparer.SetChrId(ID);
        foreach (var itemid in invList)
        {
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemid);
            // Items rejected by FilterItemForFood are never candidates.
            if (!SingletonMonoBehaviour<ItemModel>.Instance.FilterItemForFood(itemData))
            {
                continue;
            }
            if (foodList.Count == 0)
            {
                foodList.Add(itemData);
            }
            else
            {
                // A negative BinarySearch result is the bitwise complement of the insertion point,
                // so ~index restores it. On an equal match the new item goes in at the found
                // index.
                int index = foodList.BinarySearch(itemData, comparer);
                if (index < 0)
                {
                    index = ~index;
                }
                foodList.Insert(index, itemData);
            }
        }
    }

    public CharacteristicFlags GetCharacteristicFlags()
    {
        // ORs the flags of every known characteristic; unknown ids are skipped and an empty or
        // null list gives 0.
        CharacteristicFlags flags = 0;
        if (Characteristics != null)
        {
            foreach (var id in Characteristics)
            {
                var characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(id);
                if (characteristic == null)
                {
                    continue;
                }
                flags |= characteristic.Flags;
            }
        }
        return flags;
    }

    public bool ContainCharacteristicFlag(CharacteristicFlags flags)
    {
        if (Characteristics != null)
        {
            foreach (var id in Characteristics)
            {
                var characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(id);
                // True as soon as any characteristic passes CheckFlag; unknown ids are skipped.
                if (characteristic != null && characteristic.CheckFlag(flags))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public string GetTrainingMartialID()
    {
        // A character without playerData reports an empty string; the setters below need
        // playerData to be non-null.
        if (playerData != null)
        {
            return playerData.mTrainingMartialID;
        }
        return string.Empty;
    }

    public void SetTrainingMartialID(string martialID)
    {
        playerData.mTrainingMartialID = martialID;
        // Both events fire after the id is stored, so listeners read the new value.
        EventDispatcher.Broadcast("Character.UpdateTrainingMartial", ID);
        EventDispatcher.Broadcast("Character.UpdateDispatch", ID);
    }

    public void SetLearningKnowledgeID(string knowledgeID)
    {
        //将要学习的知识ID
        playerData.KnowledgeID = knowledgeID;
        EventDispatcher.Broadcast("Character.UpdateDispatch", ID);
        EventDispatcher.Broadcast("Character.OnKnowlegeChanged", ID, knowledgeID);
    }

    public int GetMartialDamageFactor(string martialID)
    {
        bool disarmed = IsStateEffective(ModifierState.Disarm);
        int factor = 0;
        // Sums the martial random property value of every equipped item for this skill; an empty
        // slot id or an unknown item adds nothing.
        foreach (var item in EquipMap)
        {
            if (item.Key == 0 && disarmed)
            {
                continue;//key为0的是武器，被缴械时无法发挥武器加成
            }

            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(item.Value);

            if (itemData != null)
            {
                factor += itemData.GetMartialRandomPropertyValue(martialID);
            }
        }
        return factor;
    }

    /// <summary>
    /// 从性格初始化列表中随机几个性格出来并且排重
    /// </summary>
    public void RandomCharacteristics()
    {
        // Characteristics must already be non-null. The map holds ids that are either chosen or
        // blocked by mutex or exclusion rules.
        Characteristics.Clear();
        using (DictionaryPool<string, bool>.Block(out Dictionary<string, bool> map))
        {
            if (characterSettings != null)
            {
                //从性格配置表中挑选性格
                foreach (var item in characterSettings)
                {
                    // Settings are processed in order, so one setting's exclusive list blocks only
                    // later settings and the random fill, not characteristics already added.
                    var setting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(item.type, item.index);
                    if (setting?.InclusiveCharacteristics != null)
                    {
                        foreach (var id in setting.InclusiveCharacteristics)
                        {
                            // The map check stops duplicates and ids blocked by mutex entries of
                            // earlier picks.
                            if (!map.ContainsKey(id))
                            {
                                Characteristics.Add(id);
                                map[id] = true;
                                var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(id);
                                // Mutex partners of a chosen characteristic are blocked for every
                                // later choice.
                                if (info?.MutexList != null)
                                {
                                    foreach (var str in info.MutexList)
                                    {
                                        map[str] = true;
                                    }
                                }
                            }
                        }
                    }

                    //记录与后面要添加的互斥的特性
                    if (setting?.ExclusiveCharacteristics != null)
                    {
                        foreach (var id in setting.ExclusiveCharacteristics)
                        {
                            map[id] = true;
                        }
                    }
                }

            }

            // Random filling only runs when fewer than three characteristics came from the
            // settings.
            if (Characteristics.Count < 3)
            {
                //不足三条时随机补充一些
                bool canEnroll = false;
                var chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(InfoID);
                if (chrInfo != null && chrInfo.CanEnroll)
                {
                    canEnroll = true;
                }

                using (ListPool<string>.Block(out List<string> pool))
                {
                    foreach (var item in SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap)
                    {
                        if (map.ContainsKey(item.Key))
                        {
                            //如果已经存在互斥性格，直接跳过
                            continue;
                        }
                        var info = item.Value;
                        // Characteristics that cannot be randomised are skipped, as are ones
                        // limited to idle characters when this character's info does not allow
                        // enrolling.
                        if (!info.CanRandom || (!canEnroll && info.OnlyIdleMan))
                        {
                            continue;//判断性格是否能随机获得
                        }
                        if (info.ExclusiveAllianceIDs != null && info.ExclusiveAllianceIDs.Contains(Alliance))
                        {
                            continue;//与联盟互斥
                        }
                        bool result = false;
                        // Skips candidates whose own MutexList names a characteristic already
                        // chosen.
                        if (info.MutexList != null)
                        {
                            foreach (var id in Characteristics)
                            {
                                if (info.MutexList.Contains(id))
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }

                        if (result)
                        {
                            continue;
                        }

                        pool.Add(info.ID);
                        // Blocks later candidates named in this candidate's MutexList, even though
                        // this candidate may not be picked.
                        if (info.MutexList != null)
                        {
                            foreach (var str in info.MutexList)
                            {
                                map[str] = true;
                            }
                        }
                    }

                    // The integer Range excludes its maximum: with 0 chosen it adds 1 to 3, with 2
                    // chosen exactly 1, so the total never goes above three.
                    int amount = UnityEngine.Random.Range(1, 4 - Characteristics.Count);
                    for (int i = 0; i < amount && pool.Count > 0; i++)
                    {
                        var id = pool.GetRandomValue<string>();
                        // Removing the picked id keeps one id from being added twice; the loop
                        // also ends early if the pool runs dry.
                        pool.Remove(id);
                        Characteristics.Add(id);
                    }
                }
            }
        }
    }
}

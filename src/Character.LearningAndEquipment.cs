/*
 * Extends the character with sleep dispatching, equipment and backpack handling, monk ordination,
 * and the learning, levelling and slotting of martial and knowledge skills. Most state lives on
 * the character itself: EquipMap, Backpack, MartialSkills, KnowledgeSkills, EquipMartials,
 * SecondEquipMartials and TotalEquipWeight. Definitions come from singleton models such as
 * MartialSkillModel, KnowledgeModel and ItemModel. Stat-affecting changes mostly just register the
 * character with CharacterModel.AddUpdateAllStatCharacter, and GetStat runs that pending full
 * recompute the next time a stat is read; ApplyMartialPreset recomputes at once instead. Skill
 * progress stops at level 500, and limit prerequisites keep a skill strictly below the skills they
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;
using System;
using System.Linq;

    public partial class Character
    {
        /// <summary>
        /// Sends the character to rest according to what its work data says it was doing, choosing
        /// a destination in each branch. Every branch ends with the UpdateChrDispatch broadcast.
        /// </summary>
        public void AutoSleep(WorkData workData)
        {
            // Captured before any dispatch call, so the final broadcast reports the building the
            // character was assigned to when sleep began, even if a dispatch below changes the
            // work data.
            int preBuildingID = workData.DispatchBuildingID;
            // Characters on an explore schedule sleep at the forest building, and the forest
            // worker info is told to refresh.
            if (SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workData.Schedule))
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.DispatchChr(ID, 8, SingletonMonoBehaviour<ForestModel>.Instance.GetForestBuildingID());
                EventDispatcher.Broadcast("Forest.UpdateWorkerInfo", ID);
            }
            else if (workData.Dispatch == DispatchType.StableTravel)
            {
                // Stable travellers pay the area's sleep cost from the travel wallet. A wallet
                // exactly equal to the cost is enough and is left at zero.
                StableWorkData stableWorkData = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(ID);
                StableAreaInfo stableAreaInfo = SingletonMonoBehaviour<StableModel>.Instance.GetAreaInfo(stableWorkData.AreaID);
                if (stableWorkData.Wallet >= stableAreaInfo.SleepCost)
                {
                    stableWorkData.Wallet -= stableAreaInfo.SleepCost;
                    // The character is dispatched only after paying, and goes to the stable's own
                    // building.
                    SingletonMonoBehaviour<CharacterModel>.Instance.DispatchChr(ID, 8, SingletonMonoBehaviour<StableModel>.Instance.mUserData.BuildingID);
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StableSleepCostMoney, new object[]
                    {
                        GetName(),
                        stableAreaInfo.SleepCost,
                        stableAreaInfo.GetName()
                    });
                    SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(SingletonMonoBehaviour<StableModel>.Instance.mUserData.BuildingID, text);
                    EventDispatcher.Broadcast("Stable.UpdateWorker", ID);
                }
                else
                {
                    // Without enough money the character is taken off the stable schedule instead
                    // of being dispatched. The message goes to the building log and the School
                    // record list, and also to a confirm-only dialog if stable prompts are on.
                    SingletonMonoBehaviour<StableModel>.Instance.UnScheduleChr(ID);
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StableNoMoneySleep, GetName());
                    SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(SingletonMonoBehaviour<StableModel>.Instance.mUserData.BuildingID, text);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                    if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Stable))
                    {
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                        {
                            Content = text,
                            Buttons = PromptButton.Yes,
                            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                        });
                    }
                }
            }
            else if (workData.Dispatch == DispatchType.Introspection)
            {
                // Introspection keeps the character at the building it was already assigned to and
                // only changes the dispatch code to 8.
                SingletonMonoBehaviour<CharacterModel>.Instance.DispatchChr(ID, 8, preBuildingID);
            }
            else
            {
                // Everyone else goes to the house that lists this character. When no house has
                // them, they get dispatch code 8 with building -1.
                HouseData houseDataByChrID = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByChrID(ID);
                if (houseDataByChrID != null)
                {
                    SingletonMonoBehaviour<HouseModel>.Instance.DispatchChr(houseDataByChrID.ID, ID);
                }
                else
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.DispatchChr(ID, 8, -1);
                }
            }
            // Sent with the building captured at the start, so listeners can refresh both the old
            // building and the character.
            EventDispatcher.Broadcast("UpdateChrDispatch", preBuildingID, ID);
        }

        /// <summary>
        /// 卸下装备
        /// </summary>
        /// <param name="itemData"></param>
        public void UnEquipItem(ItemData itemData)
        {
            // A null item is ignored.
            if (itemData == null)
            {
                return;
            }

            ItemInfo itemInfoByID;
            // With a known item definition the full unequip runs. EquipMap is keyed by slot and
            // holds only item IDs, so the slot is found by scanning its values for this item's ID.
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfoByID))
            {
                foreach (KeyValuePair<int, int> keyValuePair in EquipMap)
                {
                    int key = keyValuePair.Key;
                    int value = keyValuePair.Value;
                    if (value == itemData.ID)
                    {
                        // Property key 10 is dropped from the item before its slot is cleared.
                        itemData.PropertyMap.Remove(10);
                        // The dictionary is changed inside the foreach, so the loop breaks right
                        // after and never advances the enumerator over the modified map. Only the
                        // first slot holding the ID is cleared.
                        EquipMap.Remove(key);
                        // Weapons only queue a full stat recompute. Other gear undoes its stat
                        // effects through EquipmentApply with UnUse, may add NoCloth, and
                        // refreshes the carried weight.
                        if (itemInfoByID.IsWeapon())
                        {
                            SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(ID);
                        }
                        else
                        {
                            itemData.EquipmentApply(this, CharacterStatUtility.StatAction.UnUse, true);
                            int equipType = itemInfoByID.GetEquipType();
                            EquipmentTypeInfo equipmentTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(equipType);
                            // Taking off gear whose equip type has equipPos 1 adds the NoCloth
                            // modifier.
                            if (equipmentTypeInfo.equipPos == 1)
                            {
                                this.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("NoCloth"), -1, 1);
                            }

                            // Only the non-weapon branch recomputes TotalEquipWeight.
                            UpdateEquipWeight();
                        }

                        EventDispatcher.Broadcast("Character.OnEquipChanged", ID);
                        break;
                    }
                }
            }
            else
            {
                // If the item definition is missing, the item is still removed from its slot and a
                // stat recompute is queued. There is no stat reversal, no weight update and no
                // OnEquipChanged event.
                foreach (KeyValuePair<int, int> keyValuePair2 in EquipMap)
                {
                    if (keyValuePair2.Value == itemData.ID)
                    {
                        EquipMap.Remove(keyValuePair2.Key);
                        SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(ID);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the Characteristics list exists and contains the nudism entry.
        /// </summary>
        public bool LikeNaked()
        {
            return Characteristics != null && Characteristics.Contains("nudism");
        }

        /// <summary>
        /// Unequips whatever sits in slot pos and can put its ID back into the backpack. An empty
        /// slot does nothing, and the backpack never receives a duplicate ID.
        /// </summary>
        public void UnEquipItem(int pos, bool moveToBackpack)
        {
            if (TryGetEquipItem(pos, out var item))
            {
                UnEquipItem(item);
                if (moveToBackpack)
                {
                    AddItemIdToBackpack(item.ID);
                }
            }
        }

        /// <summary>
        /// Switches the character between class 0 and class 1, renaming them, editing their
        /// portrait and updating any map quest entity they are bound to. Turning it on does nothing
        /// if they are already class 1; turning it off does nothing unless they are currently class
        /// 1.
        /// </summary>
        public void Tonsure(bool tonsure)
        {
            if (tonsure)
            {
                if (ChrClass == 1)
                {
                    return;
                }

                ChrClass = 1;
                // The current name is kept in LaityName so that turning tonsure off can restore
                // it.
                LaityName = Name;
                Name = Singleton<LocalizationManager>.Instance.GenerateMonkName(Gen, Gender);
                bool firstTimeLoad = false;
                // A custom image is preferred. The info image is used only when no custom one
                // exists, and firstTimeLoad marks that case.
                if (!SingletonMonoBehaviour<CharacterModel>.Instance.TryGetCustomChrImage(ID, out var charImageSet) &&
                    SingletonMonoBehaviour<CharacterModel>.Instance.TryGetChrInfoImage(ID, out charImageSet))
                {
                    firstTimeLoad = true;
                }

                // Without a part dictionary the portrait is left alone, but the name change still
                // happens.
                if (charImageSet?.PartDict != null)
                {
                    if (firstTimeLoad)
                    {
                        // The info image set is not edited directly. The result of Clone() is
                        // edited and stored instead.
                        charImageSet = charImageSet.Clone();
                    }

                    // Parts keyed 0, 11 and 1 lose their sprite name if they are present.
                    if (charImageSet.PartDict.TryGetValue(0, out var charImagePart))
                    {
                        charImagePart.SPName = null;
                    }

                    if (charImageSet.PartDict.TryGetValue(11, out charImagePart))
                    {
                        charImagePart.SPName = null;
                    }

                    if (charImageSet.PartDict.TryGetValue(1, out charImagePart))
                    {
                        charImagePart.SPName = null;
                    }

                    // Stored as the custom image, so later calls take the custom branch and skip
                    // the clone.
                    SingletonMonoBehaviour<CharacterModel>.Instance.SetCustomChrImage(ID, charImageSet);
                }

                // For a character tied to a map entity, the quest entity's displayed name is
                // updated and the map item is refreshed. The refresh fires even when no quest
                // entity data is found.
                string entityIDByChrID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(ID);
                if (entityIDByChrID != null)
                {
                    RandomQuestEntityData mapEntityByID = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestEntityData(entityIDByChrID);
                    if (mapEntityByID != null)
                    {
                        mapEntityByID.Name = Name;
                    }

                    EventDispatcher.Broadcast("Map.RefreshEntityItem", entityIDByChrID);
                }
            }
            else if (ChrClass == 1)
            {
                ChrClass = 0;
                // Restores the saved name, or generates a new one when none was saved. LaityName
                // is left set.
                if (LaityName != null)
                {
                    Name = LaityName;
                }
                else
                {
                    Name = Singleton<LocalizationManager>.Instance.GenerateChineseName(Gender, null);
                }

                bool firstTimeLoad = false;
                if (!SingletonMonoBehaviour<CharacterModel>.Instance.TryGetCustomChrImage(ID, out var charImageSet) &&
                    SingletonMonoBehaviour<CharacterModel>.Instance.TryGetChrInfoImage(ID, out charImageSet))
                {
                    firstTimeLoad = true;
                }

                if (charImageSet?.PartDict != null)
                {
                    if (firstTimeLoad)
                    {
                        charImageSet = charImageSet.Clone();
                    }

                    // Turning tonsure off gives a random hairstyle rather than restoring the
                    // earlier parts.
                    charImageSet.RandomHair();
                    SingletonMonoBehaviour<CharacterModel>.Instance.SetCustomChrImage(ID, charImageSet);
                }

                // The map entity name is synced the same way as when tonsure is applied.
                string entityIDByChrID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityIDByChrID(ID);
                if (entityIDByChrID != null)
                {
                    RandomQuestEntityData mapEntityByID = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestEntityData(entityIDByChrID);
                    if (mapEntityByID != null)
                    {
                        mapEntityByID.Name = Name;
                    }

                    EventDispatcher.Broadcast("Map.RefreshEntityItem", entityIDByChrID);
                }
            }
        }

        /// <summary>
        /// Creates the list on first use and ignores IDs already present, so each item ID appears
        /// at most once.
        /// </summary>
        public void AddItemIdToBackpack(int itemID)
        {
            if (Backpack == null)
            {
                Backpack = new List<int>();
            }

            if (!Backpack.Contains(itemID))
            {
                Backpack.Add(itemID);
            }
        }

        /// <summary>
        /// The item is deleted from the item store under PersonalBackpack even when Backpack is
        /// null or did not hold the ID.
        /// </summary>
        public void DeleteItemFromBackpack(int itemID)
        {
            if (Backpack != null)
            {
                Backpack.Remove(itemID);
            }

            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemID, ItemStorageType.PersonalBackpack);
        }

        /// <summary>
        /// Joined means player data exists and has a join date. Several logs and load penalties
        /// below depend on this.
        /// </summary>
        public bool IsJoinedSchool()
        {
            return playerData != null && playerData.JoinDate != null;
        }

        /// <summary>
        /// A null ID, a missing skill map or an unlearned skill all give null.
        /// </summary>
        public MartialSkillData GetMartialSkillDataByID(string skillID)
        {
            if (skillID == null)
            {
                return null;
            }

            MartialSkillData result = null;
            if (MartialSkills != null)
            {
                MartialSkills.TryGetValue(skillID, out result);
            }

            return result;
        }

        /// <summary>
        /// Works like the martial lookup, but an empty string is also treated as no ID.
        /// </summary>
        public KnowledgeSkillData GetKnowledgeData(string knowledgeID)
        {
            if (string.IsNullOrEmpty(knowledgeID))
            {
                return null;
            }

            KnowledgeSkillData result = null;
            if (KnowledgeSkills != null)
            {
                KnowledgeSkills.TryGetValue(knowledgeID, out result);
            }

            return result;
        }

        /// <summary>
        /// Unlearned or unnamed knowledge counts as level 0.
        /// </summary>
        public int GetKnowledgeLevel(string knowledgeID)
        {
            if (string.IsNullOrEmpty(knowledgeID))
            {
                return 0;
            }

            if (KnowledgeSkills != null && KnowledgeSkills.TryGetValue(knowledgeID, out var value))
            {
                return value.Lvl;
            }

            return 0;
        }

        /// <summary>
        /// Decides whether a learned martial skill may gain levels right now. The checks run in
        /// order: learned, defined, below 500, gender and nature allowed, positive
        /// ConversionFactor, current chokepoint requirements met, and the MartialLimit
        /// prerequisite. Messages are logged only when showLog is set and the character has joined
        /// the school.
        /// </summary>
        public bool CanImproveMartialSkill(string skillID, bool showLog)
        {
            MartialSkillData martialSkillData = GetMartialSkillDataByID(skillID);
            if (martialSkillData == null)
            {
                return false;
            }

            MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
            if (martialSkillInfo == null)
            {
                return false;
            }

            // At the level 500 cap the message is a floating text, not a record.
            if (martialSkillData.Lvl >= 500)
            {
                if (showLog && IsJoinedSchool())
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.MartialMaxLevel);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                }

                return false;
            }

            // Gender, nature and ConversionFactor failures return false without any message.
            if (martialSkillInfo.GenderFlag.IsMatchGender(GetGender()) == false)
            {
                return false;
            }

            if (martialSkillInfo.NatureFlag.IsMatchNature(GetNature()) == false)
            {
                return false;
            }

            if (martialSkillInfo.ConversionFactor <= 0f)
            {
                return false;
            }

            // Requirements are checked only while the skill sits at its chokepoint. A chokepoint
            // with no info entry or no requirement list passes.
            if (martialSkillData.ReachedChokePoint())
            {
                MartialChokepointInfo chokepointInfo = martialSkillInfo.GetChokepointInfo(martialSkillData.Chokepoint);
                if (chokepointInfo != null)
                {
                    bool flag = true;
                    if (flag && chokepointInfo.PropertyRequirements != null)
                    {
                        foreach (PropertyRequirement propertyRequirement in chokepointInfo.PropertyRequirements)
                        {
                            int val;
                            CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(propertyRequirement.PropertyType);
                            if (!propertyInfo.HasFlag(ChrPropertyFlags.ComplexStat))
                            {
                                val = GetCurrentValue(propertyRequirement.PropertyType);
                            }
                            else
                            {
                                val = GetMaxValue(propertyRequirement.PropertyType);
                            }
                            // Every requirement must pass. The first failing one stops the loop.
                            if (!propertyRequirement.Check(this))
                            {
                                flag = false;
                                break;
                            }
                        }
                    }

                    if (!flag)
                    {
                        if (showLog && IsJoinedSchool())
                        {
                            string text2 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NeedBreakthrough, GetName(), martialSkillInfo.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text2);
                        }

                        return false;
                    }
                }
            }

            // MartialLimit keeps this skill strictly below each listed skill: the listed skill
            // must be learned and at a higher level. With a listed skill at level 120, this skill
            // can improve at 119 but not at 120.
            if (martialSkillInfo.PrerequisiteMap != null && martialSkillInfo.PrerequisiteMap.TryGetValue("MartialLimit", out var value))
            {
                foreach (KeyValuePair<string, int> keyValuePair in value.DataMap)
                {
                    MartialSkillData martialSkillDataByID = GetMartialSkillDataByID(keyValuePair.Key);
                    if (martialSkillDataByID == null || martialSkillData.Lvl >= martialSkillDataByID.Lvl)
                    {
                        if (showLog && IsJoinedSchool())
                        {
                            // The message needs the listed skill's definition. Without it the
                            // check still fails, but nothing is logged.
                            MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(keyValuePair.Key);
                            if (skillInfoByID != null)
                            {
                                string text3 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.MartialLimit, GetName(), skillInfoByID.GetName(), martialSkillInfo.GetName());
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text3);
                            }
                        }

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns 0 with null tips for an unlearned skill; otherwise delegates to the data
        /// overload.
        /// </summary>
        public int GetMartialPotentialUpgrades(string martialId, bool getTips, out string tips)
        {
            MartialSkillData martialSkillDataByID = GetMartialSkillDataByID(martialId);
            if (martialSkillDataByID == null)
            {
                tips = null;
                return 0;
            }

            return GetMartialPotentialUpgrades(martialSkillDataByID, getTips, out tips);
        }

        /// <summary>
        /// Counts how many more levels the skill may gain in the current character state, and can
        /// explain a zero result in tips. The ceiling starts at 500, may drop to the MaxLevel of
        /// the first upcoming chokepoint whose requirements fail, and may drop further to the
        /// lowest MartialLimit skill level. The result is that ceiling minus the current level.
        /// </summary>
        public int GetMartialPotentialUpgrades(MartialSkillData martialSkillData, bool getTips, out string tips)
        {
            tips = null;
            // Nothing is left at the cap. tips is filled only when getTips is set, so callers can
            // get null tips with a zero result.
            if (martialSkillData.Lvl >= 500)
            {
                if (getTips)
                {
                    tips = Singleton<LocalizationManager>.Instance.GetText(ConstText.MartialMaxLevel);
                }

                return 0;
            }

            MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillData.ID);
            if (skillInfoByID == null)
            {
                return 0;
            }

            // Gender and nature mismatches return 0, each with its own text ID for the tip.
            if (skillInfoByID.GenderFlag.IsMatchGender(GetGender()) == false)
            {
                if (getTips)
                {
                    tips = Singleton<LocalizationManager>.Instance.FormatTextID("1943", GetName(), skillInfoByID.GetColorName());
                }

                return 0;
            }

            if (skillInfoByID.NatureFlag.IsMatchNature(GetNature()) == false)
            {
                if (getTips)
                {
                    tips = Singleton<LocalizationManager>.Instance.FormatTextID("1944", GetName(), skillInfoByID.GetColorName());
                }

                return 0;
            }

            // A non-positive ConversionFactor returns 0 without tips.
            if (skillInfoByID.ConversionFactor <= 0f)
            {
                return 0;
            }

            int num = 500;
            if (skillInfoByID.ChokepointInfos != null)
            {
                // Unlike CanImproveMartialSkill, this scans every chokepoint from the current one
                // onward. Chokepoints without a requirement list are skipped, and ones whose
                // requirements all pass let the scan go on.
                for (int i = martialSkillData.Chokepoint; i < skillInfoByID.ChokepointInfos.Count; i++)
                {
                    MartialChokepointInfo martialChokepointInfo = skillInfoByID.ChokepointInfos[i];
                    if (martialChokepointInfo.PropertyRequirements != null)
                    {
                        bool flag = true;
                        foreach (PropertyRequirement propertyRequirement in martialChokepointInfo.PropertyRequirements)
                        {
                            int val;
                            CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(propertyRequirement.PropertyType);
                            if (!propertyInfo.HasFlag(ChrPropertyFlags.ComplexStat))
                            {
                                val = GetCurrentValue(propertyRequirement.PropertyType);
                            }
                            else
                            {
                                val = GetMaxValue(propertyRequirement.PropertyType);
                            }

                            if (!propertyRequirement.Check(this))
                            {
                                // A failing chokepoint whose MaxLevel is at or below the current
                                // level blocks all progress now. One above it sets the ceiling to
                                // its MaxLevel and ends the scan; at level 80, a failing
                                // chokepoint with MaxLevel 100 sets the ceiling to 100.
                                if (martialChokepointInfo.MaxLevel <= martialSkillData.Lvl)
                                {
                                    if (getTips)
                                    {
                                        tips = Singleton<LocalizationManager>.Instance.FormatTextID("1945", GetName(), propertyInfo.GetName(), skillInfoByID.GetColorName());
                                    }

                                    return 0;
                                }

                                flag = false;
                                num = martialChokepointInfo.MaxLevel;
                                break;
                            }
                        }

                        if (!flag)
                        {
                            break;
                        }
                    }
                }
            }

            // Each MartialLimit skill lowers the ceiling to its own level when that is lower, and
            // the skill that did so is remembered for the tip. An unlearned listed skill returns 0
            // at once without tips; a listed skill with no definition is ignored.
            if (skillInfoByID.PrerequisiteMap != null && skillInfoByID.PrerequisiteMap.TryGetValue("MartialLimit", out var value))
            {
                MartialSkillInfo martialSkillInfo = null;
                foreach (KeyValuePair<string, int> keyValuePair in value.DataMap)
                {
                    MartialSkillData martialSkillDataByID = GetMartialSkillDataByID(keyValuePair.Key);
                    if (martialSkillDataByID == null)
                    {
                        return 0;
                    }

                    MartialSkillInfo curSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(keyValuePair.Key);
                    if (curSkillInfo == null)
                    {
                        continue;
                    }

                    if (num > martialSkillDataByID.Lvl)
                    {
                        num = martialSkillDataByID.Lvl;
                        martialSkillInfo = curSkillInfo;
                    }
                }

                // Continuing the example, a limit skill at level 90 lowers the ceiling to 90,
                // leaving 10 levels. If the limit skill were at level 80, progress would be
                // blocked entirely.
                if (num <= martialSkillData.Lvl)
                {
                    if (getTips && martialSkillInfo != null)
                    {
                        tips = Singleton<LocalizationManager>.Instance.FormatTextID("1946", GetName(), martialSkillInfo.GetColorName(), skillInfoByID.GetColorName());
                    }

                    return 0;
                }
            }

            // Always positive here: every path that reaches this line has a ceiling above the
            // current level.
            return num - martialSkillData.Lvl;
        }

        /// <summary>
        /// Checks whether a knowledge skill can advance. It must be defined, learnable if not yet
        /// learned, below 500, and below every KnowledgeLimit skill; when needBook is set, a
        /// collected book must also cover the current level. showLog affects only the cap and limit
        /// messages.
        /// </summary>
        public bool IsKnowledgeUpgradable(string skillID, bool needBook = true, bool showLog = false)
        {
            KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(skillID);
            if (knowledgeInfoByID == null)
            {
                return false;
            }

            KnowledgeSkillData knowledgeData = GetKnowledgeData(skillID);
            // Unlearned knowledge is treated as level 0 for every check below.
            int num = (knowledgeData != null) ? knowledgeData.Lvl : 0;
            string text;
            if (knowledgeData == null && !CanLearnKnowledge(skillID, out text))
            {
                return false;
            }

            if (num >= 500)
            {
                if (showLog)
                {
                    string text2 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[5], knowledgeInfoByID.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text2);
                }
                return false;
            }
            // Same strict rule as MartialLimit: every listed knowledge must be learned and at a
            // higher level than this one.
            if (knowledgeInfoByID.PrerequisiteMap != null && knowledgeInfoByID.PrerequisiteMap.TryGetValue("KnowledgeLimit", out var value))
            {
                foreach (KeyValuePair<string, int> keyValuePair in value.DataMap)
                {
                    KnowledgeSkillData knowledgeData2 = GetKnowledgeData(keyValuePair.Key);
                    if (knowledgeData2 == null || num >= knowledgeData2.Lvl)
                    {
                        if (showLog)
                        {
                            KnowledgeSkillInfo knowledgeInfoByID2 = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(keyValuePair.Key);
                            if (knowledgeInfoByID2 != null)
                            {
                                string text3 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[4], knowledgeInfoByID2.GetName(), knowledgeInfoByID.GetName());
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text3);
                            }
                        }

                        return false;
                    }
                }
            }

            // A book qualifies when it has been collected and its range, from MinLvl inclusive to
            // MaxLvl exclusive, contains the current level. A book with MinLvl 0 and MaxLvl 100
            // covers levels 0 to 99, so level 100 needs another book.
            if (needBook)
            {
                bool result = false;
                if (knowledgeInfoByID.KnowledgeBooks != null)
                {
                    foreach (KnowledgeBook knowledgeBook in knowledgeInfoByID.KnowledgeBooks)
                    {
                        if (knowledgeBook.MinLvl <= num && num < knowledgeBook.MaxLvl && SingletonMonoBehaviour<KnowledgeModel>.Instance.HasCollectKnowledgeBook(knowledgeBook.InfoID))
                        {
                            result = true;
                            break;
                        }
                    }
                }

                // With no book list, no book can qualify, so the result is false.
                return result;
            }

            return true;
        }

        /// <summary>
        /// Learns a martial skill at level 1, or returns the existing data unchanged. Only a new or
        /// null entry is created, logged, announced with Character.OnMartialAdded and passed to
        /// OnMartialSkillLevelChanged.
        /// </summary>
        public MartialSkillData LearnMartialSkill(string skillID, bool showLog = true)
        {
            if (MartialSkills == null)
            {
                MartialSkills = new Dictionary<string, MartialSkillData>();
            }

            MartialSkillData martialSkillData;
            if (MartialSkills.TryGetValue(skillID, out martialSkillData))
            {
                if (martialSkillData != null)
                {
                    return martialSkillData;
                }
            }

            martialSkillData = new MartialSkillData
            {
                ID = skillID,
                Exp = 0,
                Lvl = 1
            };
            // The indexer is used so that a stored null entry is overwritten.
            MartialSkills[skillID] = martialSkillData;
            MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
            if (showLog)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.LearnMartialMsg, GetName(), skillInfoByID.GetColorName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
            }

            EventDispatcher.Broadcast("Character.OnMartialAdded", ID, skillID);
            OnMartialSkillLevelChanged(skillInfoByID);
            return martialSkillData;
        }

        /// <summary>
        /// Learns knowledge at level 0, whereas martial skills start at 1, or returns the stored
        /// entry as is. Only a new entry triggers Character.UpdateKnowledgeList.
        /// </summary>
        public KnowledgeSkillData LearnKnowledgeSkill(string skillID)
        {
            if (KnowledgeSkills == null)
            {
                KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
            }

            KnowledgeSkillData knowledgeSkillData;
            if (KnowledgeSkills.TryGetValue(skillID, out knowledgeSkillData))
            {
                return knowledgeSkillData;
            }

            knowledgeSkillData = new KnowledgeSkillData
            {
                ID = skillID,
                Exp = 0,
                Lvl = 0
            };
            KnowledgeSkills.Add(skillID, knowledgeSkillData);
            EventDispatcher.Broadcast("Character.UpdateKnowledgeList", ID);
            return knowledgeSkillData;
        }

        /// <summary>
        /// Grants experience in the knowledge that a dispatch type requires, learning it first if
        /// needed. Dispatch types with no info or no required knowledge give nothing, and a skill
        /// at 500 gains nothing.
        /// </summary>
        public void UpdateSchoolKnowledgeExpByWork(DispatchType dispatchType, float time, float factor = 1f, float extraExp = 0)
        {
            DispatchInfo dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)dispatchType);
            if (dispatchInfo == null || dispatchInfo.RequiredKnowledge == null)
            {
                return;
            }

            KnowledgeSkillData knowledgeSkillData = GetKnowledgeData(dispatchInfo.RequiredKnowledge);
            if (knowledgeSkillData == null)
            {
                knowledgeSkillData = LearnKnowledgeSkill(dispatchInfo.RequiredKnowledge);
            }

            if (knowledgeSkillData.Lvl >= 500)
            {
                return;
            }

            SchoolKnowledgeInfo schoolKnowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetSchoolKnowledgeInfo(knowledgeSkillData.ID);
            // Experience is ceil((WorkExp * time * factor + extraExp) * (favor flag + 1) * 0.5).
            // With WorkExp 2, time 3, factor 1 and no extra, a favor flag of 0 gives 3 and a flag
            // of 1 gives 6.
            int num = Mathf.CeilToInt((schoolKnowledgeInfo.WorkExp * time * factor + (float)extraExp) * (float)(GetKnowledgeFavorFlag(knowledgeSkillData.ID) + 1) * 0.5f);
            knowledgeSkillData.GainExp(this, num, int.MaxValue, false, false);
        }

        /// <summary>
        /// Works like the work version without the time term, and also announces a level-up.
        /// msgShowType chooses record, floating text, both or none.
        /// </summary>
        public void UpdateSchoolKnowledgeExp(string knowledgeID, float factor, float extraExp = 0, MsgShowType msgShowType = MsgShowType.All)
        {
            KnowledgeSkillData knowledgeSkillData = GetKnowledgeData(knowledgeID);
            if (knowledgeSkillData == null)
            {
                knowledgeSkillData = LearnKnowledgeSkill(knowledgeID);
            }

            // The old level is kept so a level-up can be detected after GainExp.
            int lvl = knowledgeSkillData.Lvl;
            if (lvl >= 500)
            {
                return;
            }

            SchoolKnowledgeInfo schoolKnowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetSchoolKnowledgeInfo(knowledgeSkillData.ID);
            // With WorkExp 5, factor 0.3, no extra and favor flag 0, the raw value is 0.75, which
            // CeilToInt turns into 1. Any positive product grants at least 1.
            int num = Mathf.CeilToInt((schoolKnowledgeInfo.WorkExp * factor + extraExp) * (float)(GetKnowledgeFavorFlag(knowledgeSkillData.ID) + 1) * 0.5f);
            knowledgeSkillData.GainExp(this, num, int.MaxValue, false, false);
            if (knowledgeSkillData.Lvl > lvl && msgShowType != MsgShowType.None)
            {
                KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeSkillData.ID);
                // The party leader is addressed with the localized You text instead of their name.
                string text = this.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID ? Singleton<LocalizationManager>.Instance.GetText(ConstText.You) : GetName();
                string text2 = Singleton<LocalizationManager>.Instance.FormatTextID("1773", text, knowledgeInfoByID.GetName());
                switch (msgShowType)
                {
                    case MsgShowType.Record:
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
                        break;
                    case MsgShowType.FloatText:
                        SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text2);
                        break;
                    case MsgShowType.All:
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text2);
                        break;
                }
            }
        }

        /// <summary>
        /// Brings martial passive modifiers in line with the slotted skills. It starts from every
        /// held modifier flagged MartialActive, strikes off each one the slotted skills still want,
        /// adds wanted ones that were missing, and removes whatever is left.
        /// </summary>
        public void UpdateMartialModifier()
        {
            Dictionary<string, bool> activeModifiers;
            // The dictionary is borrowed from a pool and returned when the using block ends, so it
            // must not be kept beyond this method.
            using (DictionaryPool<string, bool>.Block(out activeModifiers))
            {
                foreach (KeyValuePair<string, List<int>> kvp in ModifierIDMap)
                {
                    if (kvp.Value.Count > 0)
                    {
                        ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(kvp.Key);
                        if (modifierInfoByID != null && modifierInfoByID.HasFlag(ModifierFlags.MartialActive))
                        {
                            activeModifiers[modifierInfoByID.ID] = true;
                        }
                    }
                }

                // Attack-type slots count only when they match the character's current attack
                // martial type. Other slots always count.
                int skillType = GetAtkMartialSkillType();
                foreach (KeyValuePair<int, string> equipMartial in EquipMartials)
                {
                    int skillTypeId = equipMartial.Key;
                    MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(skillTypeId);
                    if (skillTypeInfo.IsAttackType && skillType != skillTypeId)
                    {
                        continue;
                    }

                    MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(equipMartial.Value);
                    // Only the skill's first passive move for that slot is used, with the modifier
                    // chosen for the skill's current chokepoint. An empty ID adds nothing.
                    if (skillInfoByID?.PassiveMovesListMap != null && skillInfoByID.PassiveMovesListMap.TryGetValue(skillTypeId, out var value) && value.Count > 0)
                    {
                        MartialSkillData martialSkillDataByID = GetMartialSkillDataByID(skillInfoByID.ID);
                        int chokepoint = martialSkillDataByID.Chokepoint;
                        MartialMoveInfo moveInfo = skillInfoByID.GetMoveInfo(value[0]);
                        string passiveModifierID = moveInfo.GetPassiveModifierID(chokepoint, null);
                        // Remove returns true when the modifier is already held, which keeps it
                        // and also prevents adding it twice.
                        if (passiveModifierID.Length > 0 && !activeModifiers.Remove(passiveModifierID))
                        {
                            AddModifier(passiveModifierID, -1, 1);
                        }
                    }
                }

                // Anything not claimed above is stale and gets removed.
                foreach (KeyValuePair<string, bool> keyValuePair2 in activeModifiers)
                {
                    RemoveModifier(keyValuePair2.Key, true);
                }
            }
        }

        /// <summary>
        /// Brings the passive modifier of one skill in one slot up to date, skipping skills with
        /// ModID 0. The pooled set is passed to GetPassiveModifierID, and whatever it holds
        /// afterwards, apart from the modifier being kept, is removed below.
        /// </summary>
        public void UpdateMartialModifier(int skillType, MartialSkillInfo martialSkillInfo)
        {
            if (martialSkillInfo == null)
            {
                return;
            }

            if (martialSkillInfo.ModID == 0)
            {
                return;
            }

            HashSet<string> oldModifiers;
            using (HashSetPool<string>.Block(out oldModifiers))
            {
                // Stays empty when the skill has no passive move for this slot, so nothing is
                // added.
                string passiveModifierID = string.Empty;
                if (martialSkillInfo.PassiveMovesListMap != null && martialSkillInfo.PassiveMovesListMap.TryGetValue(skillType, out var value) && value.Count > 0)
                {
                    MartialSkillData martialSkillDataByID = GetMartialSkillDataByID(martialSkillInfo.ID);
                    MartialMoveInfo moveInfo = martialSkillInfo.GetMoveInfo(value[0]);
                    passiveModifierID = moveInfo.GetPassiveModifierID(martialSkillDataByID.Chokepoint, oldModifiers);
                }

                MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(skillType);
                // An attack slot that is not the current attack type adds nothing, but the removal
                // loop still runs.
                if (!skillTypeInfo.IsAttackType || GetAtkMartialSkillType() == skillType)
                {
                    if (passiveModifierID.Length > 0 && !oldModifiers.Remove(passiveModifierID))
                    {
                        AddModifier(passiveModifierID, -1, 1);
                    }
                }

                foreach (string modifierID in oldModifiers)
                {
                    RemoveModifier(modifierID, true);
                }
            }
        }

        /// <summary>
        /// Clears both clothing-related modifiers, NoCloth and LikeNaked.
        /// </summary>
        public void RemoveNoClothModifier()
        {
            this.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("NoCloth"), true);
            this.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("LikeNaked"), true);
        }

        /// <summary>
        /// Returns the cached total, which only UpdateEquipWeight refreshes.
        /// </summary>
        public int GetTotalEquipWeight()
        {
            return TotalEquipWeight;
        }

        /// <summary>
        /// Appends every slot and item ID pair to the caller's list without clearing the list
        /// first.
        /// </summary>
        public void GetEquipList(List<KeyValuePair<int, int>> result)
        {
            foreach (KeyValuePair<int, int> item in this.EquipMap)
            {
                result.Add(item);
            }
        }

        /// <summary>
        /// Recomputes the carried weight from the Weight property of every equipped item that still
        /// exists, then sets or clears the EquipLoad modifier.
        /// </summary>
        public void UpdateEquipWeight()
        {
            TotalEquipWeight = 0;
            foreach (KeyValuePair<int, int> kvp in EquipMap)
            {
                ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(kvp.Value);
                if (itemDataByID != null)
                {
                    TotalEquipWeight += itemDataByID.GetProperty(ItemProperty.Weight, true);
                }
            }

            if (IsJoinedSchool())
            {
                // The penalty applies only to school members, and only when the weight is strictly
                // above the EquipLoad value. A weight of 55 against 50 adds it; 50 against 50
                // removes it.
                if (this.TotalEquipWeight > GetCurrentValue(CharacterPropertyType.EquipLoad))
                {
                    AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("EquipLoad"), -1, 1);
                }
                else
                {
                    RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("EquipLoad"), true);
                }
            }
            else
            {
                RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("EquipLoad"), true);
            }
        }

        /// <summary>
        /// Adds WeaponOverLoad when the item in slot 0 is too heavy for the LvLi value. An empty
        /// slot counts as weight 0, and non-members never keep the modifier.
        /// </summary>
        public void UpdateWeaponOverLoadModifier()
        {
            if (IsJoinedSchool())
            {
                int num = 0;
                if (TryGetEquipItem(0, out var item))
                {
                    num = item.GetProperty(ItemProperty.Weight, true);
                }

                // This is integer division. A weight of 129 gives 12, which does not exceed an
                // LvLi of 12; 130 gives 13, which does.
                if (num / 10 > GetCurrentValue(CharacterPropertyType.LvLi))
                {
                    AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("WeaponOverLoad"), -1, 1);
                }
                else
                {
                    RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("WeaponOverLoad"), true);
                }
            }
            else
            {
                RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("WeaponOverLoad"), true);
            }
        }

        /// <summary>
        /// Replaces both martial loadouts with a preset. An entry naming a skill the character has
        /// not learned, or one with no definition, is dropped and leaves its slot empty. Stats are
        /// recomputed at once rather than queued.
        /// </summary>
        public void ApplyMartialPreset(MartialPreset martialPreset)
        {
            if (EquipMartials == null)
            {
                EquipMartials = new Dictionary<int, string>();
            }

            if (SecondEquipMartials == null)
            {
                SecondEquipMartials = new Dictionary<int, string>();
            }

            EquipMartials.Clear();
            SecondEquipMartials.Clear();
            foreach (KeyValuePair<int, string> keyValuePair in martialPreset.MainMartialMap)
            {
                if (GetMartialSkillDataByID(keyValuePair.Value) != null && SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(keyValuePair.Value) != null)
                {
                    EquipMartials[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            foreach (KeyValuePair<int, string> kvp in martialPreset.SecondMartialMap)
            {
                if (GetMartialSkillDataByID(kvp.Value) != null && SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(kvp.Value) != null)
                {
                    SecondEquipMartials[kvp.Key] = kvp.Value;
                }
            }

            SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(this);
        }

        /// <summary>
        /// Slots a learned martial skill at a position its TypeList allows, then queues a stat
        /// recompute. An unknown skill, a position the skill does not allow, or the same skill
        /// already in the slot does nothing.
        /// </summary>
        public void EquipMartialSkill(int martialSkillPos, string martialSkillID)
        {
            if (string.IsNullOrEmpty(martialSkillID) || !this.MartialSkills.ContainsKey(martialSkillID))
            {
                return;
            }

            MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillID);
            if (skillInfoByID == null)
            {
                return;
            }

            if (!skillInfoByID.TypeList.Contains(martialSkillPos))
            {
                return;
            }

            string text;
            if (this.EquipMartials.TryGetValue(martialSkillPos, out text) && text == martialSkillID)
            {
                return;
            }

            this.EquipMartials[martialSkillPos] = martialSkillID;
            SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(ID);
        }

        /// <summary>
        /// Makes the same checks for the second loadout, which is created when first needed, but
        /// queues no stat recompute.
        /// </summary>
        public void EquipSecondMartialSkill(int martialSkillPos, string martialSkillID)
        {
            if (string.IsNullOrEmpty(martialSkillID) || !MartialSkills.ContainsKey(martialSkillID))
            {
                return;
            }

            var skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillID);
            if (skillInfoByID == null)
            {
                return;
            }

            if (!skillInfoByID.TypeList.Contains(martialSkillPos))
            {
                return;
            }

            if (SecondEquipMartials == null)
            {
                SecondEquipMartials = new Dictionary<int, string>();
            }

            SecondEquipMartials[martialSkillPos] = martialSkillID;
        }

        /// <summary>
        /// A recompute is queued only when a slot was actually cleared.
        /// </summary>
        public void UnEquipMartialSkill(int martialSkillPos)
        {
            if (EquipMartials.Remove(martialSkillPos))
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(ID);
            }
        }

        /// <summary>
        /// Safe to call when the second loadout is null, and queues no recompute.
        /// </summary>
        public void UnEquipSecondMartialSkill(int martialSkillPos)
        {
            SecondEquipMartials?.Remove(martialSkillPos);
        }

        public GenderTypeInfo GetGenderInfo()
        {
            return SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(this.Gender);
        }

        /// <summary>
        /// Reads a stat, first running any full recompute queued by AddUpdateAllStatCharacter. The
        /// pending mark is cleared before UpdateAllStat runs, so a GetStat made during that update
        /// does not start another pass. An unknown property returns null without running the
        /// recompute.
        /// </summary>
        public ICharacterStat GetStat(CharacterPropertyType propertyKey)
        {
            if (Stats.TryGetValue((int)propertyKey, out var stat))
            {
                if (SingletonMonoBehaviour<CharacterModel>.Instance.IsUpdateAllStatCharacter(ID))
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.RemoveUpdateAllStatCharacter(ID);
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(this);
                }
            }

            return stat;
        }
    }

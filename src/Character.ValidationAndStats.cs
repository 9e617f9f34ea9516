/*
 * Repairs a character's saved data after load and keeps its stats and modifiers in step as values
 * change. Validate rebuilds the Stats table from the configured property list. It drops equipment,
 * poisons, settings, traits and skills whose definitions no longer resolve in the singleton
 * models, fills in settings when none were saved, and then recomputes martial rank and all stats.
 * Raw stat edits go through SetStatRawValue or ChangeStatRawValue, then OnStatRawValueChanged,
 * then OnStatValueChanged, so dependent stats and the Tired and Hungry modifiers follow each
 * change. Other members handle moral changes, equipping, weapon-type matching and automatic eating
 * by dispatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using TMPro;

public partial class Character
{
    /// <summary>
    /// Returns false only when Info is null, before anything is touched; otherwise it repairs the
    /// character in place and returns true. The order matters: settings are generated before their
    /// martial skills are merged, skills are pruned before equip slots are checked, and
    /// UpdateMartialRank and UpdateAllStat run last so they see the cleaned data.
    /// </summary>
    public bool Validate()
    {
        if (Info == null)
        {
            return false;
        }
        // Gen is forced into 0..8, so 11 becomes 8 and -2 becomes 0.
        Gen = Mathf.Clamp(Gen, 0, 8);

        SingletonMonoBehaviour<SocialContactModel>.Instance.AddSocialData(ID);

        if (EquipMap == null)
        {
            EquipMap = new Dictionary<int, int>();
        }

        // tmpStats starts as the set of every existing stat key, and each configured property
        // removes its key in the next loop. Whatever is left afterwards is a stat the
        // configuration no longer lists. The pooled dictionary is recycled near the end of
        // Validate.
        Dictionary<int, bool> tmpStats = DictionaryPool<int, bool>.Get();
        foreach (var kvp in this.Stats)
        {
            tmpStats[kvp.Key] = true;
        }

        foreach (var kvp in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap)
        {
            var key = (CharacterPropertyType)kvp.Key;
            tmpStats.Remove((int)key);
            var property = kvp.Value;
            // An existing stat keeps its values and only has its property type reset. A missing
            // stat is created from the base value in Info.Properties, which stays 0 when Info has
            // no entry for that key.
            var stat = GetStat(key);
            if (stat == null)
            {
                int value;
                Info.Properties.TryGetValue((int)key, out value);
                // The ComplexStat flag on the configured property decides which stat class is
                // built; both are stored under the same int key.
                if (property.HasFlag(ChrPropertyFlags.ComplexStat))
                {
                    stat = new ComplexCharacterStat(property.property, value);
                    this.Stats[(int)key] = stat;
                }
                else
                {
                    stat = new SimpleCharacterStat(property.property, value);
                    this.Stats[(int)key] = stat;
                }
            }
            else
            {
                stat.SetPropertyType(key);
            }
        }

        // Stale stats are removed only after the configuration loop. Because tmpStats is a
        // separate dictionary, Stats is not modified while it is being enumerated.
        foreach (var kvp in tmpStats)
        {
            this.Stats.Remove(kvp.Key);
        }

        // Only slots 0 through 4 are checked. An id that no longer resolves to an item is dropped
        // from EquipMap; otherwise the item is stamped again with this character as its wearer.
        for (int equipPos = 0; equipPos < 5; equipPos++)
        {
            int equipId;
            if (EquipMap.TryGetValue(equipPos, out equipId))
            {
                var equipment = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(equipId);
                if (equipment == null)
                {
                    EquipMap.Remove(equipPos);
                }
                else
                {
                    equipment.SetProperty(ItemProperty.WearerID, this.ID);
                }
            }
        }

        // An alliance id that doesn't resolve falls back to the quest alliance from game data. The
        // usage derived from the alliance selects the pool that random settings are drawn from,
        // both here and in the repair loop below.
        AllianceInfo alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(Alliance);
        if (alliance == null)
        {
            Alliance = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.QuestAllianceID;
            alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(Alliance);
        }

        ChrSettingUsage usage;
        if (alliance.IsFamily)
        {
            usage = ChrSettingUsage.Family;
        }
        else if (alliance.IsJiazu)
        {
            usage = ChrSettingUsage.Jiazu;
        }
        else
        {
            usage = ChrSettingUsage.Other;
        }

        // Settings are only generated when none were saved. A random roll creates one entry per
        // type from Family up to Count, in enum order, and traits are rolled after the settings
        // they may depend on.
        if (characterSettings == null)
        {
            if (Info.RandomChrSetting)
            {
                characterSettings = new List<CharacterSettingData>();
                for (ChrSettingType type = ChrSettingType.Family; type < ChrSettingType.Count; type++)
                {
                    var data = new CharacterSettingData()
                    {
                        type = type,
                        index = SingletonMonoBehaviour<CharacterModel>.Instance.GetRandomChrSettingID(type, Gender, usage),
                    };
                    AddCharacterSetting(data);
                }
                if (Characteristics == null)
                {
                    Characteristics = new List<string>();
                }
                RandomCharacteristics();
            }
            else if (Info.CharacterSettings != null)
            {
                // With RandomChrSetting off, the settings listed in Info are copied through
                // AddCharacterSetting. If Info lists none, characterSettings stays null and no
                // traits are rolled at this point.
                characterSettings = new List<CharacterSettingData>();
                foreach (var data in Info.CharacterSettings)
                {
                    AddCharacterSetting(data);
                }
                if (Characteristics == null)
                {
                    Characteristics = new List<string>();
                }
                RandomCharacteristics();
            }
        }

        if (PoisonList != null)
        {
            // Poisons are walked from the end so RemovePoisonByIndex can drop entry i without
            // shifting the entries still to visit. An id that resolves to no poison passes a null
            // EffectID on, and any null effect removes the entry.
            for (int i = PoisonList.Count - 1; i >= 0; i--)
            {
                var poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(PoisonList[i]);
                var effect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poison?.EffectID);
                if (effect == null)
                {
                    RemovePoisonByIndex(i);
                }
            }
        }

        if (characterSettings != null)
        {
            // Walked backwards for the same reason as the poisons. A broken setting at index 0, or
            // in a list of two or fewer, is rerolled with a new random index of its type and
            // reapplied rather than removed. For example, in a list of five, a broken entry at
            // index 3 is removed, but a broken entry at index 0 is rerolled.
            for (int i = characterSettings.Count - 1; i >= 0; i--)
            {
                var settingData = characterSettings[i];
                var chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(settingData.type, settingData.index);
                if (chrSetting == null)
                {
                    if (i == 0 || characterSettings.Count <= 2)
                    {
                        settingData.index = SingletonMonoBehaviour<CharacterModel>.Instance.GetRandomChrSettingID(settingData.type, Gender, usage);
                        ApplyCharacterSetting(settingData);
                    }
                    else
                    {
                        RemoveCharacterSetting(i);
                    }
                }
                else
                {
                    if (chrSetting.MartialSkillMap != null)
                    {
                        // Each martial skill a valid setting grants is merged into MartialSkills.
                        // Unknown skill ids are skipped, new skills are added at the granted
                        // level, and existing skills are only ever raised. A skill known at level
                        // 3 becomes 5 when the setting grants 5, but stays 3 when it grants 2.
                        foreach (var kvp in chrSetting.MartialSkillMap)
                        {
                            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(kvp.Key) == null)
                            {
                                continue;
                            }
                            MartialSkillData skillData;
                            if (!MartialSkills.TryGetValue(kvp.Key, out skillData))
                            {
                                skillData = new MartialSkillData() { ID = kvp.Key, Lvl = kvp.Value };
                                MartialSkills.Add(kvp.Key, skillData);
                            }
                            else if (skillData.Lvl < kvp.Value)
                            {
                                skillData.Lvl = kvp.Value;
                            }
                        }
                    }
                }
            }
        }

        if (Characteristics != null)
        {
            // Only humans keep traits; for anyone else the list is set to null. Unresolved trait
            // ids are removed from the end, and a list emptied this way is rolled again when the
            // character has at least one setting.
            if (IsHuman())
            {
                for (int i = Characteristics.Count - 1; i >= 0; i--)
                {
                    var characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(Characteristics[i]);
                    if (characteristic == null)
                    {
                        Characteristics.RemoveAt(i);
                    }
                }
                if (Characteristics.Count == 0 && characterSettings != null && characterSettings.Count > 0)
                {
                    RandomCharacteristics();
                }
            }
            else
            {
                Characteristics = null;
            }
        }

        // A training skill id that no longer resolves to a skill is cleared, while the rest of
        // playerData is left as it is.
        if (playerData?.mTrainingMartialID != null)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(playerData.mTrainingMartialID);
            if (skillInfo == null)
            {
                playerData.mTrainingMartialID = null;
            }
        }

        // Ids to drop are collected first and removed after the loop, because removing from
        // MartialSkills while enumerating it would throw. The pooled list is returned when the
        // using block ends.
        using (ListPool<string>.Block(out var removeMartial))
        {
            foreach (var item in MartialSkills)
            {
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Key);
                if (skillInfo == null)
                {
                    removeMartial.Add(item.Key);
                }
            }

            foreach (var item in removeMartial)
            {
                MartialSkills.Remove(item);
            }
        }

        using (ListPool<int>.Block(out var removeMartialIds))
        {
            // A slot whose equipped skill id no longer resolves is removed. The same pooled list
            // is then cleared and reused for SecondEquipMartials.
            foreach (var item in this.EquipMartials)
            {
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value);
                if (skillInfo == null)
                {
                    removeMartialIds.Add(item.Key);
                }
            }
            foreach (var item in removeMartialIds)
            {
                EquipMartials.Remove(item);
            }

            if (this.SecondEquipMartials != null)
            {
                removeMartialIds.Clear();
                foreach (var item in this.SecondEquipMartials)
                {
                    var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value);
                    if (skillInfo == null)
                    {
                        removeMartialIds.Add(item.Key);
                    }
                }
                foreach (var item in removeMartialIds)
                {
                    SecondEquipMartials.Remove(item);
                }
            }
        }

        if (KnowledgeSkills != null)
        {
            using (ListPool<string>.Block(out var removeKnowledge))
            {
                foreach (var item in KnowledgeSkills)
                {
                    var skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(item.Key);
                    if (skillInfo == null)
                    {
                        removeKnowledge.Add(item.Key);
                    }
                }

                foreach (var item in removeKnowledge)
                {
                    KnowledgeSkills.Remove(item);
                }
            }
        }

        // Here the key of each equip map is checked against the skill's TypeList, so the key acts
        // as a martial type. In EquipMartials, a skill that doesn't list its slot type is swapped
        // for the highest-grade non-basic learned skill of that type, and left in place when none
        // exists.
        using (DictionaryPool<int, string>.Block(out var changeDict))
        {
            foreach (var item in this.EquipMartials)
            {
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value);
                if (skillInfo != null)
                {
                    if (!skillInfo.TypeList.Contains(item.Key))
                    {
                        var martialId = GetMaxLevelSpecialMartialID(item.Key);
                        if (martialId != null)
                        {
                            changeDict.Add(item.Key, martialId);
                        }
                    }
                }
            }

            foreach (var item in changeDict)
            {
                this.EquipMartials[item.Key] = item.Value;
            }

            // In SecondEquipMartials a mismatched entry is removed outright rather than swapped;
            // only the keys of changeDict are used in this pass.
            if (this.SecondEquipMartials != null)
            {
                changeDict.Clear();
                foreach (var item in this.SecondEquipMartials)
                {
                    var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value);
                    if (skillInfo != null)
                    {
                        if (!skillInfo.TypeList.Contains(item.Key))
                        {
                            changeDict.Add(item.Key, string.Empty);
                        }
                    }
                }

                foreach (var item in changeDict)
                {
                    this.SecondEquipMartials.Remove(item.Key);
                }
            }
        }

        // These recomputations run only after all pruning, so the rank and stats are derived from
        // resolvable skills, equipment and settings.
        DictionaryPool<int, bool>.Recycle(tmpStats);
        UpdateDisabledJobs();
        UpdateMartialRank();

        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(this);

        return true;
    }

    /// <summary>
    /// Scans learned skills for the highest Grade among those whose TypeList contains martialType
    /// and that are not basic skills, and returns that skill's id. It returns null when nothing
    /// qualifies. Because the comparison is strict and starts at 0, a grade must be above 0 to be
    /// chosen, and on a tie the first skill enumerated wins.
    /// </summary>
    public string GetMaxLevelSpecialMartialID(int martialType)
    {
        string martialId = null;
        int lvl = 0;
        foreach (var item in MartialSkills)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Key);
            if (skillInfo.Grade > lvl && skillInfo.TypeList.Contains(martialType) && !SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(item.Key))
            {
                martialId = skillInfo.ID;
                lvl = skillInfo.Grade;
            }
        }
        return martialId;
    }

    /// <summary>
    /// Returns the learned skill with the highest Lvl, keeping the first one enumerated on a tie.
    /// It returns null when MartialSkills is empty or every level is 0 or less.
    /// </summary>
    public MartialSkillData GetMaxLevelMartialID()
    {
        MartialSkillData skillData = null;
        int level = 0;
        foreach (var item in MartialSkills)
        {
            var data = item.Value;
            if (data.Lvl > level)
            {
                skillData = data;
                level = data.Lvl;
            }
        }
        return skillData;
    }

    /// <summary>
    /// 获取自身的武学等级，由0-8，0对应最高品阶为下三品，8对应最高品阶超越无双
    /// </summary>
    /// <returns></returns>
    public int GetRank()
    {
        return rank;
    }

    /// <summary>
    /// 更新武学等级
    /// </summary>
    public void UpdateMartialRank()
    {
        // For each martial type, martialQuality holds the best rank point among learned skills
        // that list that type. Skills whose info doesn't resolve are ignored, and a type with no
        // entry reads back as 0.
        using (DictionaryPool<int, float>.Block(out Dictionary<int, float> martialQuality))
        {
            foreach (var item in MartialSkills)
            {
                var skillData = item.Value;
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Key);
                if (skillInfo == null)
                {
                    continue;
                }
                foreach (var type in skillInfo.TypeList)
                {
                    float quality;
                    martialQuality.TryGetValue(type, out quality);
                    float p = skillData.GetRankPoint();
                    if (quality < p)
                    {
                        martialQuality[type] = p;
                    }
                }
            }

            float mindQuality; //心法
            martialQuality.TryGetValue(0, out mindQuality);
            float bodyQuality; //身法
            martialQuality.TryGetValue(1, out bodyQuality);
            // Weapon quality is the best value over every type from Fist up to Count, so only the
            // strongest weapon type counts toward the rank.
            float weaponQuality = 0f; //武器
            for (MartialSkillType i = MartialSkillType.Fist; i < MartialSkillType.Count; i++)
            {
                float value;
                martialQuality.TryGetValue((int)i, out value);
                weaponQuality = Mathf.Max(weaponQuality, value);
            }

            // When Info.gender is 2, the rank averages only body and weapon quality; otherwise it
            // averages all three, rounding up before GetSkillRankByLevel. With mind 40, body 55
            // and weapon 70, the three-way average is 165/3 = 55. The two-way average is 125/2 =
            // 62.5, which rounds up to 63.
            if (Info != null && Info.gender == 2)
            {
                int quality = Mathf.CeilToInt((bodyQuality + weaponQuality) / 2);
                rank = MartialSkillModel.GetSkillRankByLevel(quality);
            }
            else
            {
                int quality = Mathf.CeilToInt((mindQuality + bodyQuality + weaponQuality) / 3);
                rank = MartialSkillModel.GetSkillRankByLevel(quality);
            }
        }
    }

    /// <summary>
    /// Non-humans give 0. A human with Moral at 0 or above who is not in the robber alliance gives
    /// -1, and any other human gives 1. So Moral 0 outside the robbers gives -1, Moral -5 gives 1,
    /// and Moral 20 inside the robber alliance gives 1.
    /// </summary>
    public int GetMoralValueOnKilled()
    {
        if (!IsHuman())
        {
            return 0;
        }
        var moral = GetCurrentValue(CharacterPropertyType.Moral);
        if (moral >= 0 && Alliance != SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// A property the character has no stat for reads as 0, the same as GetMaxValue below.
    /// </summary>
    public int GetCurrentValue(CharacterPropertyType property)
    {
        var stat = GetStat(property);
        if (stat == null)
        {
            return 0;
        }
        return stat.CurrentValue;
    }

    /// <summary>
    /// Writes "-" when the character has no such stat; otherwise the stat formats its own text into
    /// the component.
    /// </summary>
    public void GetStatText(CharacterPropertyType property, TextMeshProUGUI tmpText)
    {
        var stat = GetStat(property);
        if (stat == null)
        {
            tmpText.text = "-";
        }
        else
        {
            stat.GetStatText(tmpText);
        }
    }

    public int GetMaxValue(CharacterPropertyType property)
    {
        var stat = GetStat(property);
        if (stat == null)
        {
            return 0;
        }
        return stat.MaxValue;
    }

    /// <summary>
    /// Recomputes the seven attainment stats one at a time through CharacterStatUtility, leaving
    /// every other stat as it is.
    /// </summary>
    public void UpdateAttainment()
    {
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.SwordAttainment, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.BladeAttainment, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.HiddenAttainment, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.FistAttainment, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.StaffAttainment, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.ForceAttainment, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.DodgeAttainment, this);
    }

    /// <summary>
    /// A zero change returns at once, with no message and no modifier. Messages show the magnitude,
    /// so a change of -5 is reported through ReduceChrMoral as 5. None suppresses messages while
    /// still letting modifiers apply; Record writes to the system record, and any other value shows
    /// float text.
    /// </summary>
    public void ChangeMoral(int value, bool addModifier = true, MsgShowType msgShowType = MsgShowType.Record)
    {
        if (value == 0)
        {
            return;
        }
        ChangeStatRawValue(CharacterPropertyType.Moral, value);

        if (msgShowType != MsgShowType.None)
        {
            string msg;
            if (value > 0)
            {
                msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.IncreaseChrMoral, GetName(), value.ToString());
            }
            else
            {
                msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ReduceChrMoral, GetName(), (-value).ToString());
            }
            if (msgShowType == MsgShowType.Record)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(msg);
            }
        }
        if (addModifier)
        {
            // The nature reaction mirrors on the sign of the change. On a drop, Frank and Honest
            // characters get modifier "141" with text "1709", and Sinister and Cruel characters
            // get "142" with "1710"; a rise swaps the two. Any other nature gets no modifier or
            // extra message.
            if (value < 0)
            {
                switch ((ChrNature)Nature)
                {
                    case ChrNature.Frank:
                    case ChrNature.Honest:
                        if (msgShowType != MsgShowType.None)
                        {
                            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1709", GetName());
                            if (msgShowType == MsgShowType.Record)
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                            }
                            else
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(msg);
                            }
                        }
                        AddModifier("141", 1440, 1);
                        break;
                    case ChrNature.Sinister:
                    case ChrNature.Cruel:
                        if (msgShowType != MsgShowType.None)
                        {
                            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1710", GetName());
                            if (msgShowType == MsgShowType.Record)
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                            }
                            else
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(msg);
                            }
                        }
                        AddModifier("142", 1440, 1);
                        break;
                }
            }
            else
            {
                switch ((ChrNature)Nature)
                {
                    case ChrNature.Frank:
                    case ChrNature.Honest:
                        if (msgShowType != MsgShowType.None)
                        {
                            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1710", GetName());
                            if (msgShowType == MsgShowType.Record)
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                            }
                            else
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(msg);
                            }
                        }
                        AddModifier("142", 1440, 1);
                        break;
                    case ChrNature.Sinister:
                    case ChrNature.Cruel:
                        if (msgShowType != MsgShowType.None)
                        {
                            string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1709", GetName());
                            if (msgShowType == MsgShowType.Record)
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                            }
                            else
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(msg);
                            }
                        }
                        AddModifier("141", 1440, 1);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the stat is missing. The before and after values are read back from the
    /// stat itself, so the change passed on is what the stat reports, not the requested value.
    /// </summary>
    public void SetStatRawValue(CharacterPropertyType propName, int value)
    {
        var stat = GetStat(propName);
        if (stat == null)
        {
            return;
        }
        int lastValue = stat.CurrentValue;
        stat.SetCurrentRawValue(value);
        OnStatRawValueChanged(propName, lastValue, stat.CurrentValue);
    }

    /// <summary>
    /// Same flow as SetStatRawValue, but it adds a delta instead of setting a value. ChangeMoral
    /// uses this method for Moral.
    /// </summary>
    public void ChangeStatRawValue(CharacterPropertyType propName, int change)
    {
        var stat = GetStat(propName);
        if (stat == null)
        {
            return;
        }
        int lastValue = stat.CurrentValue;
        stat.ChangeCurrentRawValue(change);
        OnStatRawValueChanged(propName, lastValue, stat.CurrentValue);
    }

    /// <summary>
    /// Returns early if the current value did not actually move. For non-complex properties, each
    /// listed effect property is recomputed before the threshold handling in OnStatValueChanged
    /// runs; complex stats skip that recomputation.
    /// </summary>
    private void OnStatRawValueChanged(CharacterPropertyType property, int lastValue, int currentValue)
    {
        int change = currentValue - lastValue;
        if (change == 0)
        {
            return;
        }
        var propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(property);
        if (!propertyInfo.HasFlag(ChrPropertyFlags.ComplexStat))
        {
            if (propertyInfo.effectProperties != null)
            {
                foreach (var effectProperty in propertyInfo.effectProperties)
                {
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(effectProperty, this);
                }
            }
        }

        OnStatValueChanged(property, lastValue, currentValue, change);
    }

    /// <summary>
    /// Gender 4 is skipped. Tired is added below StaminaUseUpThreshold and removed only above
    /// StaminaLackThreshold, and between the two the current state stays. If the thresholds were 10
    /// and 30, stamina 5 would add Tired, 20 would leave it unchanged, and 35 would remove it.
    /// </summary>
    public void UpdateTiredModifier()
    {
        if (Gender == 4)
        {
            return;
        }
        var stamina = GetCurrentValue(CharacterPropertyType.Stamina);
        var threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("StaminaUseUpThreshold");
        if (stamina < threshold)
        {
            AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Tired"), -1, 1);
        }
        else
        {
            threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("StaminaLackThreshold");
            if (stamina > threshold)
            {
                RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Tired"));
            }
        }
    }

    /// <summary>
    /// Same two-threshold pattern as UpdateTiredModifier, using the Hunger stat, the Hunger
    /// thresholds and the Hungry modifier, and again skipping gender 4.
    /// </summary>
    public void UpdateHungerModifier()
    {
        if (Gender == 4)
        {
            return;
        }
        var hunger = GetCurrentValue(CharacterPropertyType.Hunger);
        var threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("HungerUseUpThreshold");
        if (hunger < threshold)
        {
            AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Hungry"), -1, 1);
        }
        else
        {
            threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("HungerLackThreshold");
            if (hunger > threshold)
            {
                RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Hungry"));
            }
        }
    }

    /// <summary>
    /// Unlike the Update methods, this reacts to a crossing. Stamina adds Tired only when it falls
    /// from at or above UseUp to below it, and removes Tired only when it rises from at or below
    /// Lack to above it. A rise in Hunger removes Hungry whenever the new value is above Lack,
    /// whatever the previous value was.
    /// </summary>
    public void OnStatValueChanged(CharacterPropertyType property, int lastValue, int currentValue, int change)
    {
        switch (property)
        {
            case CharacterPropertyType.Stamina:
                if (change > 0)
                {
                    var threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("StaminaLackThreshold");
                    if (lastValue <= threshold && currentValue > threshold)
                    {
                        RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Tired"), true);
                    }
                }
                else if (change < 0)
                {
                    var threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("StaminaUseUpThreshold");
                    if (lastValue >= threshold && currentValue < threshold)
                    {
                        AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Tired"), -1, 1);
                    }
                }
                break;
            case CharacterPropertyType.Hunger:
                if (change > 0)
                {
                    var threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("HungerLackThreshold");
                    if (currentValue > threshold)
                    {
                        RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Hungry"), true);
                    }
                }
                else if (change < 0)
                {
                    var threshold = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("HungerUseUpThreshold");
                    if (lastValue >= threshold && currentValue < threshold)
                    {
                        AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Hungry"), -1, 1);
                    }
                }
                break;
            // The remaining handled properties rerun their dependent update on any change, in
            // either direction; properties not listed here cause no extra work.
            case CharacterPropertyType.EquipLoad:
                UpdateEquipWeight();
                break;
            case CharacterPropertyType.LvLi:
                UpdateWeaponOverLoadModifier();
                break;
            case CharacterPropertyType.Mood:
                UpdateMoodModifier();
                break;
        }
    }

    /// <summary>
    /// Removes the previous dispatch's lack-tool debuff when that dispatch defines one. It then
    /// resets workData.Progress to 1 and broadcasts the dispatch update. The map entity refresh is
    /// broadcast only when the character's entity stands at the player's current location and
    /// region.
    /// </summary>
    public void OnDispatchChanged(WorkData workData, DispatchType lastDispatch)
    {
        DispatchInfo lastDispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)lastDispatch);
        if (lastDispatchInfo?.LackToolDebuffID != null)
        {
            RemoveModifier(lastDispatchInfo.LackToolDebuffID, true);
        }

        workData.Progress = 1;
        EventDispatcher.Broadcast("Character.UpdateDispatch", ID);

        var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(ID);
        if (entity != null && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID 
            , entity.RegionID))
        {
            EventDispatcher.Broadcast("Map.RefreshEntityItem", entity.ID);
        }
    }

    /// <summary>
    /// Appends to results without clearing the list. For each type from Sword up to Count, it takes
    /// the character's skill of that type and skips missing, level-0 or unresolved skills,
    /// recording the skill's level point. Every type within 50 of the best adds its weapon subtype,
    /// so sword 300, fist 260 and staff 240 add sword and fist.
    /// </summary>
    public void GetMatchedWeaponTypes(List<int> results)
    {
        float qualityMax = 0f;
        using (DictionaryPool<int, float>.Block(out Dictionary<int, float> typeMartialQuality))
        {
            for (int i = (int)MartialSkillType.Sword; i < (int)MartialSkillType.Count; i++)
            {
                var martial = GetMartialSkillByType(i, true);
                if (martial == null || martial.Lvl == 0)
                {
                    continue;
                }
                var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martial.ID);
                if (skillInfo == null)
                {
                    continue;
                }

                float quality = martial.GetLevelPoint(this);
                typeMartialQuality[i] = quality;
                if (quality > qualityMax)
                {
                    qualityMax = quality;
                }
            }
            foreach (var kvp in typeMartialQuality)
            {
                if (Mathf.Abs(kvp.Value - qualityMax) <= 50f)
                {
                    var typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(kvp.Key);
                    results.Add(typeInfo.WeaponSubType);
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 when the item info doesn't resolve, when the slot was empty, or when the
    /// displaced item was deleted. It returns the displaced id when reserveItem keeps that item or
    /// when the id no longer resolves to an item. If the item is already in its slot, its own id
    /// comes back and nothing changes.
    /// </summary>
    public int EquipItem(ItemData itemData, ItemStorageType storageType = ItemStorageType.None, bool reserveItem = false)
    {
        int result = -1;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
        {
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(this.ID);
            var equipmentTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
            if (EquipMap.TryGetValue(equipmentTypeInfo.equipPos, out var equippedId))
            {
                result = equippedId;
                if (result == itemData.ID)
                {
                    return result;
                }
                var unequipData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(result);
                if (unequipData != null)
                {
                    // Before the displaced item is stored or deleted, it loses property key 10 and
                    // its stat effects are undone with UnUse. With reserveItem, it goes to the
                    // Backpack inventory while traveling and to the Vault otherwise, or to the
                    // personal backpack when the character has no work data.
                    unequipData.PropertyMap.Remove(10);
                    unequipData.EquipmentApply(this, CharacterStatUtility.StatAction.UnUse, true);
                    if (reserveItem)
                    {
                        if (workData != null)
                        {
                            var storageInventoryType = workData.Dispatch == DispatchType.Travel ? InventoryType.Backpack : InventoryType.Vault;
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[storageInventoryType].GetInventoryList(itemInfo.Type).Add(unequipData);
                        }
                        else
                        {
                            AddItemIdToBackpack(result);
                        }
                    }
                    else
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(result, ItemStorageType.None);
                        result = -1;
                    }
                }
            }
            itemData.SetProperty(ItemProperty.WearerID, this.ID);
            this.EquipMap[equipmentTypeInfo.equipPos] = itemData.ID;
            // The new item is taken out of its source: the personal backpack, the Vault, or the
            // shared Backpack for every other storage type, None included.
            if (storageType == ItemStorageType.PersonalBackpack)
            {
                Backpack?.Remove(itemData.ID);
            }
            else
            {
                var storageInventoryType = storageType == ItemStorageType.Vault ? InventoryType.Vault : InventoryType.Backpack;
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory[storageInventoryType].RemoveItem(itemInfo.Type, itemData);
            }
            if (workData != null)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.NotifyUIInventoyChanged(workData.Dispatch == DispatchType.Travel ? InventoryType.Backpack : InventoryType.Vault, itemInfo.Type);
            }
            // Weapons defer their recompute by queuing the character for a full stat update. Other
            // equipment applies its effects and refreshes equip weight right away, and slot 1
            // first removes the no-cloth modifier.
            if (itemInfo.IsWeapon())
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.AddUpdateAllStatCharacter(this.ID);
            }
            else
            {
                if (equipmentTypeInfo.equipPos == 1)
                {
                    RemoveNoClothModifier();
                }
                itemData.EquipmentApply(this, CharacterStatUtility.StatAction.Use, true);
                this.UpdateEquipWeight();
            }
            EventDispatcher.Broadcast("Character.OnEquipChanged", ID);
        }
        return result;
    }

    /// <summary>
    /// Chooses a food source from the dispatch. An explore schedule eats forest food first; when
    /// there is none, it falls back to Vault food, and only if such food is found is the character
    /// taken off the forest schedule.
    /// </summary>
    public void AutoEat(WorkData workData)
    {
        if (SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workData.Dispatch))
        {
            var foodData = SingletonMonoBehaviour<ForestModel>.Instance.SelectFood(this.ID);
            if (foodData != null)
            {
                ApplyItemEffect(foodData, 1, false);
                SingletonMonoBehaviour<ForestModel>.Instance.ConsumeFood(this.ID, foodData);
            }
            else
            {
                if (TryChooseFood(InventoryType.Vault, out var item))
                {
                    SingletonMonoBehaviour<ForestModel>.Instance.UnScheduleChr(this.ID);
                    UseItem(item, 1, false, useFromVault: true);
                }
            }
        }
        else if (workData.Dispatch == DispatchType.StableTravel)
        {
            // On stable travel with no stable food, the shortage is logged to the building and
            // school records and may raise a prompt. The character is then taken off the stable
            // schedule before trying Vault food, whether or not any is found.
            var foodData = SingletonMonoBehaviour<StableModel>.Instance.SelectFood(this);
            if (foodData != null)
            {
                ApplyItemEffect(foodData, 1, false);
                SingletonMonoBehaviour<StableModel>.Instance.ConsumeFood(this.ID, foodData);
            }
            else
            {
                var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.StableNoFoodReturn, GetName());
                SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(SingletonMonoBehaviour<StableModel>.Instance.mUserData.BuildingID, text);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Stable))
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                    {
                        Content = text,
                        Buttons = PromptButton.Yes,
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    });
                }
                SingletonMonoBehaviour<StableModel>.Instance.UnScheduleChr(this.ID);
                if (TryChooseFood(InventoryType.Vault, out var item))
                {
                    UseItem(item, 1, false, useFromVault: true);
                }
            }
        }
        else if (workData.Dispatch == DispatchType.Introspection)
        {
            // During introspection, the character eats from the Vault only when penalty data
            // exists and ForbidEat is false; without penalty data nothing is eaten.
            PenaltyData penaltyData;
            if (SingletonMonoBehaviour<PenaltyRoomModel>.Instance.TryGetPenaltyData(this.ID, out penaltyData))
            {
                if (!penaltyData.ForbidEat)
                {
                    if (TryChooseFood(InventoryType.Vault, out var item))
                    {
                        UseItem(item, 1, false, useFromVault: true);
                    }
                }
            }
        }
        else
        {
            // Every other dispatch eats from the Vault when TryChooseFood finds something, and
            // otherwise does nothing.
            if (TryChooseFood(InventoryType.Vault, out var foodData))
            {
                UseItem(foodData, 1, false, useFromVault: true);
            }
        }
    }
}

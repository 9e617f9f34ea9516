/*
 * Covers a character's poison state and its setup from its template data. Battle-time poison is
 * read from ModifierIDMap, which maps modifier info IDs to lists of live modifier instance IDs,
 * and resolved through ModifierModel. Lasting poisons are kept as IDs in PoisonList and resolved
 * through PoisonModel, and every removal path goes through RemovePoisonByIndex or RemovePoisonByID
 * so model records, events and clinic state stay in step. Recover and RefreshEquipment restore
 * injuries, poison, equipment, HP and MP. Init builds Stats from the property catalog, and
 * UpdateData re-syncs a non-player character's age, skills and equipment from Info, then refreshes
 * settings, characteristics, image and stats for every character.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Custom;

public partial class Character
{
    /// <summary>
    /// Skips keys whose instance list is empty, so a key left with no live instances is not
    /// counted, and returns on the first info carrying the Poison flag.
    /// </summary>
    public bool ContainsPoisonModifier()
    {
        using (Dictionary<string, List<int>>.Enumerator enumerator = this.ModifierIDMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, List<int>> keyValuePair = enumerator.Current;
                if (keyValuePair.Value.Count > 0)
                {
                    ModifierInfo modifierInfoByID = ModifierModel.Instance.GetModifierInfoByID(keyValuePair.Key);
                    if (modifierInfoByID.HasFlag(ModifierFlags.Poison))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts modifier instances, not distinct IDs: each matching key adds the length of its list.
    /// For example, key A (buff) with 3 instances and key B (not buff) with 2 give 3 for
    /// isBuff=true and 2 for false. Any info without IsBuff counts toward the false side.
    /// </summary>
    public int GetModifierCount(bool isBuff)
    {
        int num = 0;
        using (Dictionary<string, List<int>>.Enumerator enumerator = this.ModifierIDMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, List<int>> keyValuePair = enumerator.Current;
                if (keyValuePair.Value.Count > 0)
                {
                    ModifierInfo modifierInfoByID = ModifierModel.Instance.GetModifierInfoByID(keyValuePair.Key);
                    if (modifierInfoByID.HasFlag(ModifierFlags.IsBuff) == isBuff)
                    {
                        num += keyValuePair.Value.Count;
                    }
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Returns true when at least one matching modifier was found and removed, otherwise false with
    /// nothing changed. IDs are collected first, so RemoveModifier runs only after the dictionary
    /// enumerator has been disposed and not while ModifierIDMap is being walked.
    /// </summary>
    public bool PurgePoisonModifier(int count, string dispelMsg = null)
    {
        List<int> list;
        bool result;
        // The pooled list is only valid inside this using block and must not be kept after it.
        using (ListPool<int>.Block(out list))
        {
            using (Dictionary<string, List<int>>.Enumerator enumerator = this.ModifierIDMap.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, List<int>> keyValuePair = enumerator.Current;
                    if (keyValuePair.Value.Count > 0)
                    {
                        ModifierInfo modifierInfoByID = ModifierModel.Instance.GetModifierInfoByID(keyValuePair.Key);
                        // Both flags are passed as one combined mask; whether every bit or any bit
                        // has to match is decided by ModifierInfo.HasFlag.
                        if (modifierInfoByID.HasFlag(ModifierFlags.Purgeable | ModifierFlags.Poison))
                        {
                            foreach (int num in keyValuePair.Value)
                            {
                                list.Add(num);
                            }
                        }
                    }
                }
            }
            if (list.Count > 0)
            {
                BattleEntity entityByChrID = BattleManager.Instance.GetEntityByChrID(this.ID);
                BattleEntityView entityViewByID = BattleManager.Instance.GetEntityViewByID(entityByChrID.ID);
                // The builder comes from Util's pool and is handed back at the end, after ToString
                // has been read.
                StringBuilder stringBuilder = Util.GetStringBuilder();
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.PurgeDebuffText);
                EventDispatcher.Broadcast<int, string>("Battle.ShowBesideFloatingText", entityByChrID.ID, "<color=#00ff00>解除</color>");
                // The optional message opens the text on its own line, with its Attacker parameter
                // replaced by this character's name.
                if (dispelMsg.Length > 0)
                {
                    stringBuilder.AppendLine(dispelMsg);
                    stringBuilder.ReplaceParam("Attacker", this.GetName());
                }
                // A count of -1 means no limit. With int.MaxValue the break below is never
                // reached, so every collected modifier is removed.
                if (count == -1)
                {
                    count = int.MaxValue;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    // Collected IDs are taken in dictionary order, so a limited count removes the
                    // first ones found. For example, count 2 with 5 IDs removes list[0] and
                    // list[1].
                    if (i >= count)
                    {
                        break;
                    }
                    int id = list[i];
                    Modifier modifier = ModifierModel.Instance.GetModifier(id);
                    ModifierInfo modifierInfoByID2 = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
                    // Each removed modifier adds one line built from the localized template, with
                    // the character name and the modifier name as arguments.
                    stringBuilder.AppendFormat(text, this.GetName(), modifierInfoByID2.GetText("Name"));
                    // A newline goes between entries but not after the last one written. With 5
                    // IDs and count 2, i=0 appends "\n" and i=1 (count-1) does not.
                    if (i != list.Count - 1 && i != count - 1)
                    {
                        stringBuilder.Append("\n");
                    }
                    this.RemoveModifier(modifier, modifierInfoByID2, true);
                }
                // All removals are written to the battle description as a single entry.
                BattleManager.Instance.AppendBattleDesc(stringBuilder.ToString());
                Util.RecycleStringBuiler(stringBuilder);
                result = true;
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, and adds only the first instance of each
    /// matching info ID, even when several instances are stacked.
    /// </summary>
    public void GetPoisonModifierList(List<Modifier> result)
    {
        using (Dictionary<string, List<int>>.Enumerator enumerator = this.ModifierIDMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, List<int>> keyValuePair = enumerator.Current;
                if (keyValuePair.Value.Count > 0)
                {
                    ModifierInfo modifierInfoByID = ModifierModel.Instance.GetModifierInfoByID(keyValuePair.Key);
                    if (modifierInfoByID.HasFlag(ModifierFlags.Purgeable | ModifierFlags.Poison))
                    {
                        Modifier modifier = ModifierModel.Instance.GetModifier(keyValuePair.Value[0]);
                        result.Add(modifier);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs each untreated poison. A triggerType of 0 is the timed path, gated by each poison's
    /// UpdateQuarter; any other value applies every untreated poison at once and leaves the
    /// schedule alone.
    /// </summary>
    public void UpdatePoisonEffect(int triggerType)
    {
        if (this.PoisonList != null && this.PoisonList.Count > 0)
        {
            // A character that is immune, by AvoidPoison state or the Gender check, loses all
            // existing poisons here instead of suffering them.
            if (this.IsStateEffective(ModifierState.AvoidPoison) || this.Gender == 4)
            {
                this.ClearPoison();
                return;
            }
            if (triggerType == 0)
            {
                bool flag = false;
                // The loop walks backwards because RemovePoisonByIndex shrinks PoisonList; indices
                // below the current one stay valid.
                for (int i = this.PoisonList.Count - 1; i >= 0; i--)
                {
                    Poison poison = PoisonModel.Instance.GetPoison(this.PoisonList[i]);
                    if (poison != null)
                    {
                        if (poison.UpdateQuarter > TimeModel.Instance.TotalQuarters)
                        {
                            continue;
                        }
                        // The next tick is booked before the status check, so a treated poison
                        // still moves its schedule forward. With TotalQuarters 100 and UpdateTime
                        // 4, the next tick is due at 104.
                        poison.UpdateQuarter = TimeModel.Instance.TotalQuarters + PoisonModel.Instance.mGameData.UpdateTime;
                        if (poison.Status != (int)InjuryStatus.Untreated)
                        {
                            continue;
                        }
                        // PendingRemoval drops the poison at once; Warning only raises the flag,
                        // which is reported after the loop.
                        Poison.PoisonEffectResult poisonEffectResult = poison.TakeEffect(triggerType);
                        if (poisonEffectResult == Poison.PoisonEffectResult.PendingRemoval)
                        {
                            this.RemovePoisonByIndex(i);
                        }
                        else if (poisonEffectResult == Poison.PoisonEffectResult.Warning)
                        {
                            flag = true;
                        }
                    }
                    else
                    {
                        // IDs that no longer resolve in PoisonModel are pruned from the list.
                        this.RemovePoisonByIndex(i);
                    }
                }
                // One float text per call, however many poisons returned Warning.
                if (flag)
                {
                    RecordModel.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.FormatTextID("1754", new object[]
                    {
                        this.GetName()
                    }));
                    return;
                }
            }
            else
            {
                for (int j = this.PoisonList.Count - 1; j >= 0; j--)
                {
                    Poison poison2 = PoisonModel.Instance.GetPoison(this.PoisonList[j]);
                    if (poison2 != null)
                    {
                        if (poison2.Status == (int)InjuryStatus.Untreated)
                        {
                            Poison.PoisonEffectResult poisonEffectResult2 = poison2.TakeEffect(triggerType);
                            if (poisonEffectResult2 == Poison.PoisonEffectResult.PendingRemoval)
                            {
                                this.RemovePoisonByIndex(j);
                            }
                        }
                    }
                    else
                    {
                        this.RemovePoisonByIndex(j);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false without any change when the character is immune. Each effect in the mix either
    /// merges into the first existing poison whose TryCoverPoison accepts it or creates a new
    /// poison. Every touched poison then gets IncreaseProgress(factor). If two effects merge into
    /// the same poison, it appears twice in the list and gets progress twice.
    /// </summary>
    public bool AddPoison(int poisonerID, MixedPoison mixedPoison, float factor)
    {
        if (this.IsStateEffective(ModifierState.AvoidPoison))
        {
            return false;
        }
        if (this.Gender == 4)
        {
            return false;
        }
        if (this.PoisonList == null)
        {
            this.PoisonList = new List<int>();
        }
        List<Poison> list;
        using (ListPool<Poison>.Block(out list))
        {
            for (int i = 0; i < mixedPoison.PoisonEffects.Count; i++)
            {
                PoisonEffectData effectData = mixedPoison.PoisonEffects[i];
                bool flag = false;
                // PoisonList entries are assumed to resolve; the first poison that accepts the
                // cover wins and the search stops.
                foreach (int poisonID in this.PoisonList)
                {
                    Poison poison = PoisonModel.Instance.GetPoison(poisonID);
                    if (poison.TryCoverPoison(effectData, mixedPoison.SkillLevel))
                    {
                        list.Add(poison);
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    // The new poison is added to PoisonList before its fields are set.
                    // UpdateQuarter puts its first timed tick one UpdateTime interval from now.
                    Poison poison2 = PoisonModel.Instance.GeneratePoison();
                    this.PoisonList.Add(poison2.ID);
                    list.Add(poison2);
                    poison2.EffectID = effectData.EffectID;
                    poison2.PowerFactor = effectData.Factor;
                    poison2.SkillLevel = mixedPoison.SkillLevel;
                    poison2.PoisonerID = poisonerID;
                    poison2.TargetID = this.ID;
                    poison2.UpdateQuarter = TimeModel.Instance.TotalQuarters + PoisonModel.Instance.mGameData.UpdateTime;
                    // Listeners get the new poison before any progress has been applied to it.
                    EventDispatcher.Broadcast<int, Poison>("Character.AddPoison", this.ID, poison2);
                }
            }
            // Progress is applied only after every effect has been placed, so merged and new
            // poisons get the same factor.
            using (List<Poison>.Enumerator enumerator2 = list.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    Poison poison3 = enumerator2.Current;
                    poison3.IncreaseProgress(factor);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Single-effect form: skill level 0 and a fixed progress step of 1, applied to the covered
    /// poison or to the new one after its AddPoison broadcast.
    /// </summary>
    public bool AddPoison(int poisonerID, PoisonEffectData effectData)
    {
        if (this.IsStateEffective(ModifierState.AvoidPoison))
        {
            return false;
        }
        if (this.Gender == 4)
        {
            return false;
        }
        if (this.PoisonList == null)
        {
            this.PoisonList = new List<int>();
        }
        bool flag = false;
        foreach (int poisonID in this.PoisonList)
        {
            Poison poison = PoisonModel.Instance.GetPoison(poisonID);
            if (poison.TryCoverPoison(effectData, 0))
            {
                poison.IncreaseProgress(1f);
                flag = true;
                break;
            }
        }
        if (!flag)
        {
            Poison poison2 = PoisonModel.Instance.GeneratePoison();
            this.PoisonList.Add(poison2.ID);
            poison2.EffectID = effectData.EffectID;
            poison2.PowerFactor = effectData.Factor;
            poison2.SkillLevel = 0;
            poison2.PoisonerID = poisonerID;
            poison2.TargetID = this.ID;
            poison2.UpdateQuarter = TimeModel.Instance.TotalQuarters + PoisonModel.Instance.mGameData.UpdateTime;
            EventDispatcher.Broadcast<int, Poison>("Character.AddPoison", this.ID, poison2);
            poison2.IncreaseProgress(1f);
        }
        return true;
    }

    /// <summary>
    /// The ID is taken out of PoisonList even when PoisonModel has no record for it. Effect
    /// removal, the event, model removal and the clinic stop happen only when the record exists.
    /// </summary>
    public void RemovePoisonByID(int poisonID)
    {
        List<int> list = this.PoisonList;
        if (list != null)
        {
            list.Remove(poisonID);
        }
        Poison poison = PoisonModel.Instance.GetPoison(poisonID);
        if (poison != null)
        {
            // The RemovePoison broadcast comes before PoisonModel.RemovePoison is called. The
            // clinic is told only for characters that have joined a school.
            poison.RemoveEffect();
            EventDispatcher.Broadcast<int, int>("Character.RemovePoison", this.ID, poisonID);
            PoisonModel.Instance.RemovePoison(poisonID);
            if (this.IsJoinedSchool())
            {
                ClinicModel.Instance.StopPatientPoison(this.ID, poisonID);
            }
        }
    }

    /// <summary>
    /// An out-of-range index is ignored, but PoisonList must already exist. The ID is read before
    /// RemoveAt so it can still be used for the model cleanup below.
    /// </summary>
    public void RemovePoisonByIndex(int index)
    {
        if (index >= 0 && index < this.PoisonList.Count)
        {
            int num = this.PoisonList[index];
            this.PoisonList.RemoveAt(index);
            Poison poison = PoisonModel.Instance.GetPoison(num);
            if (poison != null)
            {
                poison.RemoveEffect();
                EventDispatcher.Broadcast<int, int>("Character.RemovePoison", this.ID, num);
                PoisonModel.Instance.RemovePoison(num);
                if (this.IsJoinedSchool())
                {
                    ClinicModel.Instance.StopPatientPoison(this.ID, num);
                }
            }
        }
    }

    public void ClearPoison()
    {
        if (this.PoisonList != null)
        {
            // The list is cleared from the end, so each RemovePoisonByIndex call removes the
            // current last element.
            for (int i = this.PoisonList.Count - 1; i >= 0; i--)
            {
                this.RemovePoisonByIndex(i);
            }
        }
    }

    /// <summary>
    /// Restores the character in a fixed order: injuries and diseases, then poisons, then
    /// equipment, and finally HP and MP set to their maximum values.
    /// </summary>
    public void Recover(bool clearInjury = true, bool clearDisease = true, bool clearPoison = true, bool refreshEquipment = true)
    {
        if (this.InjuryMap != null)
        {
            List<string> list;
            using (ListPool<string>.Block(out list))
            {
                // Keys are gathered first and removed in a second pass, so RemoveInjury never runs
                // while InjuryMap is being enumerated.
                foreach (KeyValuePair<string, InjuryData> keyValuePair in this.InjuryMap)
                {
                    InjuryInfo injuryInfoByID = InjuryModel.Instance.GetInjuryInfoByID(keyValuePair.Value.ID);
                    // Entries whose InjuryInfo cannot be found are always removed. For example,
                    // with clearInjury=true and clearDisease=false, injuries and unknown entries
                    // go and diseases stay.
                    if (injuryInfoByID == null || (injuryInfoByID.Type == (int)InjuryType.Injury && clearInjury) || (injuryInfoByID.Type == (int)InjuryType.Disease && clearDisease))
                    {
                        list.Add(keyValuePair.Key);
                    }
                }
                foreach (string injuryID in list)
                {
                    this.RemoveInjury(injuryID);
                }
            }
        }
        if (clearPoison)
        {
            this.ClearPoison();
        }
        // Equipment is refilled only for characters that have not joined a school.
        if (refreshEquipment && !this.IsJoinedSchool())
        {
            this.RefreshEquipment(false);
        }
        // HP and MP are set last, after injuries, poisons and equipment have been handled.
        this.SetStatRawValue(CharacterPropertyType.HP, this.GetMaxValue(CharacterPropertyType.HP));
        this.SetStatRawValue(CharacterPropertyType.MP, this.GetMaxValue(CharacterPropertyType.MP));
    }

    /// <summary>
    /// Fills the five equipment slots, 0 to 4, and does nothing when Info is missing. An empty slot
    /// is filled from the preset's random equipment first, with Info.EquipMap as the fallback. Slot
    /// 1 is left empty when LikeNaked holds, and an item already in it is taken off, with a record
    /// message when showMsg is set.
    /// </summary>
    public void RefreshEquipment(bool showMsg)
    {
        if (this.Info == null)
        {
            return;
        }
        for (int i = 0; i < 5; i++)
        {
            int itemID;
            if (!this.EquipMap.TryGetValue(i, out itemID))
            {
                if (i != 1 || !this.LikeNaked())
                {
                    ItemData itemData;
                    // Preset generation takes priority; the editor template is used only when
                    // there is no preset or it produces nothing.
                    if (this.Info.Preset != null && this.Info.Preset.GenerateRandomEquipment(this, i, true, out itemData))
                    {
                        this.EquipItem(itemData, ItemStorageType.None, false);
                        if (showMsg)
                        {
                            Singleton<LocalizationManager>.Instance.ShowItemEquipMsg(this, itemData);
                        }
                    }
                    else
                    {
                        EditorEquipData editorEquipData;
                        if (this.Info.EquipMap.TryGetValue(i, out editorEquipData))
                        {
                            ItemData itemData2 = editorEquipData.CreateItem(i, this, true);
                            this.EquipItem(itemData2, ItemStorageType.None, false);
                            if (showMsg)
                            {
                                Singleton<LocalizationManager>.Instance.ShowItemEquipMsg(this, itemData2);
                            }
                        }
                    }
                }
            }
            else if (i == 1 && this.LikeNaked())
            {
                ItemData itemDataByID = ItemModel.Instance.GetItemDataByID(itemID);
                if (itemDataByID != null && showMsg)
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1489", new object[]
                    {
                        this.GetName(),
                        itemDataByID.GetName()
                    });
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                }
                // The item is taken off in every case; showMsg controls only the record line,
                // which also needs the item data to resolve.
                this.UnEquipItem(i, true);
            }
        }
    }

    /// <summary>
    /// Shows the player's group instead of the name only when the user setting is on and the player
    /// data has a non-empty group.
    /// </summary>
    public string GetGroupOrName()
    {
        if (GlobalUserSettingManager.Setting.ShowCharacterGroup && this.playerData != null && !string.IsNullOrEmpty(this.playerData.Group))
        {
            return this.playerData.Group;
        }
        return this.Name;
    }

    /// <summary>
    /// Call only when Info is set, since it is read without a check. Creates one stat per entry in
    /// the property catalog, so any Stats entry missing from the catalog is never created here.
    /// Then zeroes the base values that the preset marks as random and registers the character with
    /// SocialContactModel.
    /// </summary>
    public void Init()
    {
        if (!this.Info.NeedRandomName)
        {
            this.Name = this.Info.GetName();
        }
        this.ChrClass = (int)this.Info.Class;
        this.UpdateID = CharacterModel.Instance.GetUpdateID();
        using (Dictionary<int, CharacterProperty>.Enumerator enumerator = CharacterModel.Instance.mGameData.ChrPropertyInfoMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, CharacterProperty> keyValuePair = enumerator.Current;
                CharacterProperty value = keyValuePair.Value;
                int num = (int)value.property;
                int value2;
                // A property absent from Info.Properties leaves value2 at 0, so the stat starts at
                // 0.
                this.Info.Properties.TryGetValue(num, out value2);
                // The ComplexStat flag on the catalog entry decides which stat class backs this
                // index.
                if (value.HasFlag(ChrPropertyFlags.ComplexStat))
                {
                    ComplexCharacterStat value3 = new ComplexCharacterStat(value.property, value2);
                    this.Stats[num] = value3;
                }
                else
                {
                    SimpleCharacterStat value4 = new SimpleCharacterStat(value.property, value2);
                    this.Stats[num] = value4;
                }
            }
        }
        if (this.Info.Preset != null)
        {
            if (this.Info.Preset.RandomProperty)
            {
                foreach (CharacterPropertyType property in CharacterModel.Instance.mGameData.TalentPropertyList)
                {
                    this.GetStat(property).SetBaseValue(0);
                }
            }
            if (this.Info.Preset.RandomMoral)
            {
                this.GetStat(CharacterPropertyType.Moral).SetBaseValue(0);
            }
            if (this.Info.Preset.RandomExp)
            {
                this.GetStat(CharacterPropertyType.Experience).SetBaseValue(0);
            }
        }
        SocialContactModel.Instance.AddSocialData(this.ID);
    }

    /// <summary>
    /// The block guarded by playerData == null re-syncs only non-player characters from their
    /// template, replacing age, name, base stats, skills and equipment. Settings, characteristics,
    /// martial rank, appearance, disabled jobs and stat recalculation run for every character that
    /// has Info.
    /// </summary>
    public void UpdateData()
    {
        if (this.Info == null)
        {
            return;
        }
        if (this.playerData == null)
        {
            this.ChrClass = (int)this.Info.Class;
            this.Alliance = this.Info.AllianceID;
            this.Gen = this.Info.Generation;
            if (this.Info.Preset != null && this.Info.Preset.RandomAge)
            {
                // Random.Range with int arguments excludes the upper bound, so the +1 makes MaxAge
                // reachable. Min 20 and Max 25 give an age from 20 to 25.
                this.SetAge(UnityEngine.Random.Range(this.Info.Preset.MinAge, this.Info.Preset.MaxAge + 1));
            }
            else
            {
                this.SetAge(this.Info.age);
            }
            if (!this.Info.NeedRandomName)
            {
                this.Name = this.Info.GetName();
            }
            // Gender is synced from Info only when the preset has no gender list. A changed gender
            // with NeedRandomName gets a newly generated name for the new gender.
            if (this.Info.Preset == null || this.Info.Preset.Genders == null || this.Info.Preset.Genders.Count == 0)
            {
                if (this.Gender != this.Info.gender)
                {
                    this.Gender = this.Info.gender;
                    if (this.Info.NeedRandomName)
                    {
                        this.Name = Singleton<LocalizationManager>.Instance.GenerateChineseName(this.Gender, null);
                    }
                }
            }
            foreach (KeyValuePair<int, CharacterProperty> keyValuePair in CharacterModel.Instance.mGameData.ChrPropertyInfoMap)
            {
                CharacterProperty value = keyValuePair.Value;
                int index = (int)value.property;
                int currentRawValue;
                this.Info.Properties.TryGetValue(index, out currentRawValue);
                // Properties in DefaultPlayerPropertyMap are skipped and keep their current base
                // values; only catalog properties with a stat object are reset.
                if (!CharacterModel.Instance.mGameData.DefaultPlayerPropertyMap.ContainsKey(index))
                {
                    ICharacterStat stat = this.GetStat(value.property);
                    if (stat != null)
                    {
                        stat.SetBaseValue(currentRawValue);
                    }
                }
            }
            List<string> list;
            using (ListPool<string>.Block(out list))
            {
                // The list starts with every current martial skill key; each key still in the
                // template is struck off, and whatever is left is deleted below.
                foreach (KeyValuePair<string, MartialSkillData> keyValuePair2 in this.MartialSkills)
                {
                    list.Add(keyValuePair2.Key);
                }
                // The equipped-skill maps are rebuilt from scratch, so Add below cannot collide
                // with an old slot key.
                this.EquipMartials.Clear();
                if (this.SecondEquipMartials != null)
                {
                    this.SecondEquipMartials.Clear();
                }
                if (this.Info.MartialSkillMap != null)
                {
                    foreach (KeyValuePair<string, ChrInfoMartial> keyValuePair3 in this.Info.MartialSkillMap)
                    {
                        MartialSkillInfo skillInfoByID = MartialSkillModel.Instance.GetSkillInfoByID(keyValuePair3.Key);
                        // A template skill whose info is missing is skipped without being struck
                        // off, so a character that already had it loses it.
                        if (skillInfoByID == null)
                        {
                            continue;
                        }
                        list.Remove(keyValuePair3.Key);
                        MartialSkillData martialSkillData;
                        if (!this.MartialSkills.TryGetValue(keyValuePair3.Key, out martialSkillData))
                        {
                            // Kept skills get a newly rolled level from the template range on
                            // every sync, not just when they are first added.
                            this.MartialSkills[keyValuePair3.Key] = new MartialSkillData
                            {
                                ID = keyValuePair3.Key,
                                Lvl = Util.GetRandomValue(keyValuePair3.Value.Lvl, keyValuePair3.Value.MaxLvl + 1)
                            };
                        }
                        else
                        {
                            martialSkillData.Lvl = Util.GetRandomValue(keyValuePair3.Value.Lvl, keyValuePair3.Value.MaxLvl + 1);
                        }
                    }
                }
                foreach (string key in list)
                {
                    this.MartialSkills.Remove(key);
                }
                if (this.Info.EquipMartialSkillMap != null)
                {
                    foreach (KeyValuePair<int, string> keyValuePair4 in this.Info.EquipMartialSkillMap)
                    {
                        // Only skills that survived the sync can be equipped; template slots
                        // naming a removed skill stay empty.
                        if (this.MartialSkills.ContainsKey(keyValuePair4.Value))
                        {
                            this.EquipMartials.Add(keyValuePair4.Key, keyValuePair4.Value);
                        }
                    }
                }
                if (this.Info.SecondEquipMartialSkillMap != null)
                {
                    if (this.SecondEquipMartials == null)
                    {
                        this.SecondEquipMartials = new Dictionary<int, string>();
                    }
                    foreach (KeyValuePair<int, string> keyValuePair5 in this.Info.SecondEquipMartialSkillMap)
                    {
                        if (this.MartialSkills.ContainsKey(keyValuePair5.Value))
                        {
                            this.SecondEquipMartials.Add(keyValuePair5.Key, keyValuePair5.Value);
                        }
                    }
                }
            }
            List<string> list3;
            using (ListPool<string>.Block(out list3))
            {
                if (this.KnowledgeSkills != null)
                {
                    foreach (KeyValuePair<string, KnowledgeSkillData> keyValuePair6 in this.KnowledgeSkills)
                    {
                        list3.Add(keyValuePair6.Key);
                    }
                }
                if (this.Info.KnowledgeMap != null)
                {
                    // Knowledge skills follow the martial pattern but have no info check: every
                    // template key is kept and its level re-rolled.
                    foreach (KeyValuePair<string, ChrInfoKnowledge> keyValuePair7 in this.Info.KnowledgeMap)
                    {
                        list3.Remove(keyValuePair7.Key);
                        if (this.KnowledgeSkills == null)
                        {
                            this.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
                        }
                        KnowledgeSkillData knowledgeSkillData;
                        if (!this.KnowledgeSkills.TryGetValue(keyValuePair7.Key, out knowledgeSkillData))
                        {
                            this.KnowledgeSkills[keyValuePair7.Key] = new KnowledgeSkillData
                            {
                                ID = keyValuePair7.Key,
                                Lvl = Util.GetRandomValue(keyValuePair7.Value.Lvl, keyValuePair7.Value.MaxLvl + 1)
                            };
                        }
                        else
                        {
                            knowledgeSkillData.Lvl = Util.GetRandomValue(keyValuePair7.Value.Lvl, keyValuePair7.Value.MaxLvl + 1);
                        }
                    }
                }
                foreach (string key2 in list3)
                {
                    Dictionary<string, KnowledgeSkillData> knowledgeSkills = this.KnowledgeSkills;
                    // KnowledgeSkills can still be null when neither the character nor the
                    // template had any, and then there is nothing to remove.
                    if (knowledgeSkills == null)
                    {
                        continue;
                    }
                    knowledgeSkills.Remove(key2);
                }
            }
            // Each slot takes, in order: preset random equipment (which replaces and deletes any
            // current item), else the Info.EquipMap template, else an emptied slot.
            for (int i = 0; i < 5; i++)
            {
                bool flag = true;
                ItemData itemData;
                if (this.Info.Preset != null && this.Info.Preset.GenerateRandomEquipment(this, i, false, out itemData))
                {
                    flag = false;
                    int key3;
                    if (this.EquipMap.TryGetValue(i, out key3))
                    {
                        ItemModel.Instance.DeleteItem(key3, ItemStorageType.None);
                    }
                    this.EquipMap[i] = itemData.ID;
                    itemData.SetProperty(ItemProperty.WearerID, this.ID);
                }
                if (flag)
                {
                    bool flag2 = true;
                    EditorEquipData editorEquipData;
                    if (this.Info.EquipMap.TryGetValue(i, out editorEquipData))
                    {
                        int itemID;
                        if (this.EquipMap.TryGetValue(i, out itemID))
                        {
                            ItemData itemDataByID = ItemModel.Instance.GetItemDataByID(itemID);
                            // An existing item is kept only when its InfoID matches the template;
                            // then only its quality is synced, and durability is updated when the
                            // quality changed. Any other item is deleted and a new one created.
                            if (itemDataByID == null || !itemDataByID.InfoID.Equals(editorEquipData.InfoID))
                            {
                                ItemModel.Instance.DeleteItem(itemID, ItemStorageType.None);
                            }
                            else
                            {
                                int property = editorEquipData.GetProperty(ItemProperty.Quality, true);
                                if (itemDataByID.GetProperty(ItemProperty.Quality, true) != property)
                                {
                                    itemDataByID.SetProperty(ItemProperty.Quality, property);
                                    itemDataByID.UpdateDurability();
                                }
                                flag2 = false;
                            }
                        }
                    }
                    else
                    {
                        // A slot with no template entry is emptied and its item deleted.
                        flag2 = false;
                        int key4;
                        if (this.EquipMap.TryGetValue(i, out key4))
                        {
                            ItemModel.Instance.DeleteItem(key4, ItemStorageType.None);
                            this.EquipMap.Remove(i);
                        }
                    }
                    if (flag2)
                    {
                        ItemData itemData2 = editorEquipData.CreateItem(i, this, true);
                        itemData2.SetProperty(ItemProperty.WearerID, this.ID);
                        this.EquipMap[i] = itemData2.ID;
                    }
                }
            }
        }
        List<CharacterSettingData> list4 = this.Info.CharacterSettings;
        if (list4 != null)
        {
            if (this.characterSettings == null)
            {
                this.characterSettings = new List<CharacterSettingData>();
            }
            // A negative difference means the template has more settings, and the trim loop does
            // not run. Four current settings against two in the template remove index 3, then
            // index 2.
            int num = this.characterSettings.Count - this.Info.CharacterSettings.Count;
            for (int j = 0; j < num; j++)
            {
                this.RemoveCharacterSetting(this.characterSettings.Count - 1);
            }
            bool flag3 = false;
            for (int k = 0; k < this.Info.CharacterSettings.Count; k++)
            {
                CharacterSettingData characterSettingData = this.Info.CharacterSettings[k];
                if (this.characterSettings.Count > k)
                {
                    CharacterSettingData characterSettingData2 = this.characterSettings[k];
                    // A setting is rewritten and re-applied only when its type or index differs;
                    // missing ones are appended. Any change re-rolls all characteristics.
                    if (characterSettingData2.type != characterSettingData.type || characterSettingData2.index != characterSettingData.index)
                    {
                        flag3 = true;
                        characterSettingData2.type = characterSettingData.type;
                        characterSettingData2.index = characterSettingData.index;
                        this.ApplyCharacterSetting(characterSettingData2);
                    }
                }
                else
                {
                    flag3 = true;
                    this.AddCharacterSetting(characterSettingData, true);
                }
            }
            if (flag3)
            {
                this.Characteristics.Clear();
                this.RandomCharacteristics();
            }
        }
        else
        {
            // A template with no settings list drops the character's settings entirely.
            this.characterSettings = null;
        }
        // Non-human characters never keep characteristics; a human with settings but no
        // characteristics list gets a new list and a fresh roll.
        if (!this.IsHuman())
        {
            this.Characteristics = null;
        }
        else if (this.Characteristics == null && this.characterSettings != null && this.characterSettings.Count > 0)
        {
            this.Characteristics = new List<string>();
            this.RandomCharacteristics();
        }
        this.UpdateMartialRank();
        ICharacterStat stat2 = this.GetStat(CharacterPropertyType.Appearance);
        // A random-image character gets an image set, some parts are cleared according to class
        // and age, and appearance is computed from the final set. Otherwise a fixed ImageSet
        // without CustomSP sets appearance to the upper bound (Item2) of its range.
        if (this.Info.RandomImage)
        {
            CharacterImageSet characterImageSet = CharacterModel.Instance.AddChrImage(this.ID, false);
            if (this.ChrClass == 1)
            {
                CharacterImagePart characterImagePart;
                if (characterImageSet.PartDict.TryGetValue(0, out characterImagePart))
                {
                    characterImagePart.SPName = null;
                }
                if (characterImageSet.PartDict.TryGetValue(11, out characterImagePart))
                {
                    characterImagePart.SPName = null;
                }
                if (characterImageSet.PartDict.TryGetValue(1, out characterImagePart))
                {
                    characterImagePart.SPName = null;
                }
            }
            // Part 9 is randomized at 30 and over for genders 0 and 3, and only when it is empty;
            // under 16 it is cleared. Ages 16 to 29 leave it as generated.
            if (this.GetRealAge() >= 30)
            {
                if (this.Gender == 0 || this.Gender == 3)
                {
                    CharacterImagePart characterImagePart2;
                    if (characterImageSet.PartDict.TryGetValue(9, out characterImagePart2) && characterImagePart2.SPName == null)
                    {
                        characterImagePart2.RandomSP(this.Gender, true);
                    }
                }
            }
            else if (this.GetRealAge() < 16)
            {
                CharacterImagePart characterImagePart3;
                if (characterImageSet.PartDict.TryGetValue(9, out characterImagePart3))
                {
                    characterImagePart3.SPName = null;
                }
            }
            stat2.SetCurrentRawValue(CharacterModel.Instance.GetAppearanceFromImageSet(characterImageSet));
        }
        else if (this.Info.ImageSet != null && this.Info.ImageSet.CustomSP == null)
        {
            ValueTuple<int, int> appearanceRangeFromImageSet = CharacterModel.Instance.GetAppearanceRangeFromImageSet(this.Info.ImageSet);
            stat2.SetCurrentRawValue(appearanceRangeFromImageSet.Item2);
        }
        // Disabled jobs and all stats are recomputed last, after every input above has been
        // synced.
        this.UpdateDisabledJobs();
        CharacterStatUtility.Instance.UpdateAllStat(this);
    }
}

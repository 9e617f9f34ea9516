/*
 * Resolves which martial skills, moves and battle buffs a character uses from its equipment and
 * equip maps, and edits its attributes and its skill and knowledge levels. Most lookups start from
 * the item in equip slot 0. That item's equip type is mapped to a skill type, or to 3 when there
 * is no item or no item info. The skill is then sought in EquipMartials, then in the character's
 * learned basic skill, then in the model's default basic skill. EquipMartials and
 * SecondEquipMartials map skill types to skill IDs that are expected to be keys in MartialSkills,
 * and RemoveMartialSkill keeps this true by dropping matching entries from both maps. Removal,
 * SetAllMartialSkillLevel and CopyMartials finish by calling UpdateMartialRank and queuing the
 * character for a full stat update through CharacterModel.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public partial class Character
{
	/// <summary>
	/// Looks up the item ID stored in EquipMap for the slot and resolves it through ItemModel.
	/// Returns false with itemData null when the slot is empty or the ID resolves to no item data.
	/// </summary>
	public bool TryGetEquipItem(int equipPos, out ItemData itemData)
	{
		itemData = null;
		if (!EquipMap.TryGetValue(equipPos, out var id))
		{
			return false;
		}

		itemData = ItemModel.Instance.GetItemDataByID(id);
		return itemData != null;
	}

    /// <summary>
    /// Maps the HP injury factor onto a status row by adding it to 100, so an injury factor of -30
    /// looks up status 70. The HP stat must be a ComplexCharacterStat for the cast to yield an
    /// object.
    /// </summary>
    public CharacterHPStatusInfo GetHPStatus()
    {
		var injuryFactor = (GetStat(CharacterPropertyType.HP) as ComplexCharacterStat).GetInjuryFactor(); // 先获取伤势影响
		int statusfactor = 100 + injuryFactor;
        var data = CharacterModel.Instance.GetHPStatusInfo(statusfactor);
        return data;
    }

    /// <summary>
    /// Returns the localized text for the DescID of the status row that GetHPStatus picks.
    /// </summary>
    public string GetHealthDesc()
    {
        var data = GetHPStatus();
        return Singleton<LocalizationManager>.Instance.GetText(data.DescID);
    }

    /// <summary>
    /// Slot 0 is treated as the weapon slot throughout this code. With no weapon, or with an ID
    /// that resolves to no item, the localized punch name is returned.
    /// </summary>
    public string GetWeaponName()
    {
        if (EquipMap.TryGetValue(0, out var weaponId))
        {
            var itemData = ItemModel.Instance.GetItemDataByID(weaponId);
            if (itemData != null)
            {
                return itemData.GetName();
            }
        }

        return Singleton<LocalizationManager>.Instance.GetText(ConstText.PunchName);
    }

    /// <summary>
    /// Gives the skill type used for attacking: the weapon's equip type mapped through
    /// MartialSkillModel, or 3 when slot 0 is empty or the weapon's info is missing. The method is
    /// virtual, so a subclass can choose the type differently.
    /// </summary>
    public virtual int GetAtkMartialSkillType()
    {
        var skillType = 3; // default punch
        if (TryGetEquipItem(0, out var weapon))
        {
            if (ItemModel.Instance.TryGetItemInfo(weapon.InfoID, out var itemInfo))
            {
                var equipType = itemInfo.GetEquipType();
                skillType = MartialSkillModel.Instance.GetTypeByEquipType(equipType);
            }
        }

        return skillType;
    }

    /// <summary>
    /// Returns the equipped skill ID for the attack type only if the character knows that skill,
    /// meaning the ID is a key in MartialSkills. Otherwise it returns the model's basic skill ID
    /// for the type, even when the character does not hold that basic skill.
    /// </summary>
    public (int type, string skillID) GetAtkMartialTypeAndId()
    {
        var skillType = GetAtkMartialSkillType();
        if (EquipMartials.TryGetValue(skillType, out var skillID))
        {
            if (MartialSkills.ContainsKey(skillID))
            {
                return (skillType, skillID);
            }
        }

        var basicSkillID = MartialSkillModel.Instance.GetBasicMartialSkillID(skillType);
        return (skillType, basicSkillID);
    }

    public MartialSkillData GetAtkMartialSkill()
    {
        // The bool result is not needed here: a missing weapon leaves weapon null, and
        // GetMartialSkillByWeapon treats null as punch type 3.
        TryGetEquipItem(0, out var weapon);
        return GetMartialSkillByWeapon(weapon);
    }

    /// <summary>
    /// Derives the type the same way as GetMartialSkillByWeapon but looks only at
    /// SecondEquipMartials. It returns null, with no fallback, when no second skill is equipped for
    /// that type.
    /// </summary>
    public MartialSkillData GetSecondAtkMartialSkill()
    {
        TryGetEquipItem(0, out var weapon);
        int skillType = 3; // default punch
        if (weapon != null && ItemModel.Instance.TryGetItemInfo(weapon.InfoID, out var itemInfo))
        {
            var equipType = itemInfo.GetEquipType();
            skillType = MartialSkillModel.Instance.GetTypeByEquipType(equipType);
        }

        return GetSecondMartialSkillByType(skillType);
    }

    /// <summary>
    /// A null weapon, or one whose InfoID has no item info, gives type 3. The type then goes
    /// through GetMartialSkillByType with its full fallback chain.
    /// </summary>
    public MartialSkillData GetMartialSkillByWeapon(ItemData weapon)
    {
        int skillType = 3; // default punch
        if (weapon != null && ItemModel.Instance.TryGetItemInfo(weapon.InfoID, out var itemInfo))
        {
            var equipType = itemInfo.GetEquipType();
            skillType = MartialSkillModel.Instance.GetTypeByEquipType(equipType);
        }

        return GetMartialSkillByType(skillType);
    }

    /// <summary>
    /// Maps an item info ID, not an equipped item, to a skill type and returns the ID equipped in
    /// EquipMartials for that type. Returns null when nothing is equipped for the type. An unknown
    /// info ID uses type 3.
    /// </summary>
    public string GetMatchedMartialID(string infoID)
    {
        int skillType = 3; // default punch
        if (ItemModel.Instance.TryGetItemInfo(infoID, out var itemInfo))
        {
            var equipType = itemInfo.GetEquipType();
			skillType = MartialSkillModel.Instance.GetTypeByEquipType(equipType);
		}
        EquipMartials.TryGetValue(skillType, out var result);
        return result;
    }

    /// <summary>
    /// Picks the first normal move for the attack skill type. If the skill's info has no normal
    /// move list for that type, or the list is empty, the move comes from the model's default basic
    /// skill for the type. The returned skill data is still the one from GetAtkMartialSkill.
    /// </summary>
    public (MartialSkillData skillData, MartialMoveInfo move) GetAtkMartialMove()
    {
        var skill = GetAtkMartialSkill();
        var skillType = GetAtkMartialSkillType();

        var info = MartialSkillModel.Instance.GetSkillInfoByID(skill.ID);
        if (!info.NormalMovesListMap.TryGetValue(skillType, out var moveIDs) || moveIDs.Count == 0)
        {
            var defaultSkill = MartialSkillModel.Instance.GetDefaultBasicMartialSkill(skillType);
            info = MartialSkillModel.Instance.GetSkillInfoByID(defaultSkill.ID);
            moveIDs = info.NormalMovesListMap[skillType];
        }

        // Index 0 is read, so after the fallback the move list must contain at least one entry.
        var moveID = moveIDs[0];
        var moveInfo = info.GetMoveInfo(moveID);
        return (skill, moveInfo);
    }

    /// <summary>
    /// Succeeds only when an ID is equipped for the type and that ID is also present in
    /// MartialSkills. An equip entry whose ID is not in MartialSkills yields false.
    /// </summary>
    public bool TryGetEquipedMartial(int skillType, out MartialSkillData martial)
    {
        if (EquipMartials.TryGetValue(skillType, out var martialID) && MartialSkills.TryGetValue(martialID, out martial))
        {
            return true;
        }

        martial = null;
        return false;
    }

    /// <summary>
    /// Works like TryGetEquipedMartial for the secondary slots. A null SecondEquipMartials map
    /// counts as nothing equipped.
    /// </summary>
    public bool TryGetEquipedSecondMartial(int skillType, out MartialSkillData martial)
    {
        if (SecondEquipMartials != null && SecondEquipMartials.TryGetValue(skillType, out var martialID) 
                     && MartialSkills.TryGetValue(martialID, out martial))
        {
            return true;
        }

        martial = null;
        return false;
    }

    /// <summary>
    /// Computes the level point as the skill level times the grade factor for the skill's grade,
    /// using grade 0 when the skill has no info. For example, a level 40 skill whose grade factor
    /// is 1.5 gives 60. GetMartialSkillByType is called with defaults on, so it is expected to
    /// return a skill for every type.
    /// </summary>
    public float GetMartialLevelPoint(int martialType)
    {
        var martial = GetMartialSkillByType(martialType);
        var info = MartialSkillModel.Instance.GetSkillInfoByID(martial.ID);
        int grade = info != null ? info.Grade : 0;
        float baseLevelPoint = martial.Lvl * MartialSkillModel.Instance.mGameData.GradeFactorTable[grade];
        return baseLevelPoint;
    }

    /// <summary>
    /// Returns only the equipped skill for the type, with no basic or default fallback. Returns
    /// null when nothing is equipped or the equipped ID is not in MartialSkills.
    /// </summary>
    public MartialSkillData GetEquipedMartialSkillByType(int skillType)
    {
        MartialSkillData martialData = null;
        if (EquipMartials.TryGetValue(skillType, out var skillID))
        {
            MartialSkills.TryGetValue(skillID, out martialData);
        }
        return martialData;
    }

    /// <summary>
    /// Secondary counterpart of GetEquipedMartialSkillByType. Returns null when SecondEquipMartials
    /// is null.
    /// </summary>
    public MartialSkillData GetEquipedSecondMartialSkillByType(int skillType)
    {
        MartialSkillData martialData = null;
        if (SecondEquipMartials != null && SecondEquipMartials.TryGetValue(skillType, out var skillID))
        {
            MartialSkills.TryGetValue(skillID, out martialData);
        }
        return martialData;
    }

    /// <summary>
    /// Returns the character's own learned copy of the basic skill for the type, or null if it has
    /// not learned it. The model's default object is not used here.
    /// </summary>
    public MartialSkillData GetBasicMartialSkillByType(int skillType)
    {
        var skillID = MartialSkillModel.Instance.GetBasicMartialSkillID(skillType);
        MartialSkills.TryGetValue(skillID, out var martial);
        return martial;
    }

    /// <summary>
    /// Resolves in this order: the equipped skill the character knows, then its learned basic skill
    /// for the type, then, only when getDefault is true, the model's default basic skill object.
    /// With getDefault false the result can be null.
    /// </summary>
    public MartialSkillData GetMartialSkillByType(int skillType, bool getDefault = true)
    {
        MartialSkillData martialData = null;
        if (EquipMartials.TryGetValue(skillType, out var skillID))
        {
            MartialSkills.TryGetValue(skillID, out martialData);
        }

        if (martialData == null)
        {
            var basicID = MartialSkillModel.Instance.GetBasicMartialSkillID(skillType);
            MartialSkills.TryGetValue(basicID, out martialData);
        }

        if (martialData == null && getDefault)
        {
            martialData = MartialSkillModel.Instance.GetDefaultBasicMartialSkill(skillType);
        }

        return martialData;
    }

    /// <summary>
    /// Secondary lookup with no fallback. Returns null when the map is absent, no ID is equipped
    /// for the type, or the ID is not in MartialSkills.
    /// </summary>
    public MartialSkillData GetSecondMartialSkillByType(int skillType)
    {
        if (SecondEquipMartials == null) return null;
        MartialSkillData martialData = null;
        if (SecondEquipMartials.TryGetValue(skillType, out var skillID))
        {
            MartialSkills.TryGetValue(skillID, out martialData);
        }
        return martialData;
    }

    /// <summary>
    /// Chooses the skill used for parrying, which is type 2. The equipped type-2 skill is set aside
    /// when it lists no more than one of the types 3 to 7 and not the current attack type; in that
    /// case the skill equipped for the attack type is used if its info also lists type 2. If that
    /// check fails, control falls through to the basic skill, and getBasicSkill false makes that
    /// path return null.
    /// </summary>
    public MartialSkillData GetUsingParrySkill(bool getBasicSkill = true)
    {
        // 优先取装备的, 如果是招架类，而且有攻击走位，优先攻击走位，没有走格挡
        var skillType = 2;
        if (EquipMartials.TryGetValue(skillType, out var skillID) && MartialSkills.TryGetValue(skillID, out var martialData))
        {
            var skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
            if (skillInfo != null)
            {
                // A single-entry TypeList is returned as is, without checking the attack type.
                if (skillInfo.TypeList.Count == 1)
                {
                    // 只有平手类型
                    return martialData;
                }

                var atkSkillType = GetAtkMartialSkillType();
                // 两个类型相同，直接使用该武功
                if (skillInfo.TypeList.Contains(atkSkillType))
                    return martialData;

                // 体术、精神攻击武功除外
                bool isWaigongType = false;
                // Checks types 3 through 7 inclusive. A skill that lists none of them is kept for
                // parrying whatever the weapon is.
                for (int i = 3; i < 8; i++)
                {
                    if (skillInfo.TypeList.Contains(i))
                    {
                        isWaigongType = true;
                        break;
                    }
                }

                if (!isWaigongType)
                {
                    // 不是外功
                    return martialData;
                }

                // For example, a type-2 skill that also lists type 4, while the weapon gives
                // attack type 5, reaches this point. If the skill equipped under type 5 lists type
                // 2, it is used; otherwise the basic fallback below runs.
                if (EquipMartials.TryGetValue(atkSkillType, out var equipedSkillID))
                {
                    skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(equipedSkillID);
                    if (skillInfo != null && skillInfo.TypeList.Contains(skillType))
                    {
                        return MartialSkills[equipedSkillID];
                    }
                }
            }
        }

        // Reached when no type-2 skill is equipped, the equipped skill is not in MartialSkills,
        // its info is missing, or the attack-type swap did not apply.
        if (getBasicSkill)
        {
            var basicSkillID = MartialSkillModel.Instance.GetBasicMartialSkillID(skillType);
            if (!MartialSkills.TryGetValue(basicSkillID, out martialData))
            {
                martialData = MartialSkillModel.Instance.GetDefaultBasicMartialSkill(skillType);
            }
            return martialData;
        }

        return null;
    }

    /// <summary>
    /// Applies an Increase, Decrease or Set to a stat. Nothing happens when the property has no
    /// stat. Each of the three modes reports the value before and after the change through
    /// OnStatRawValueChanged.
    /// </summary>
    public void ChangeAttribute(CharacterPropertyType property, int amount, ValueAlterMode alterMode)
    {
        var info = CharacterModel.Instance.GetPropertyInfo(property);
        var stat = GetStat(property);
        if (stat != null)
        {
            switch (alterMode)
            {
                case ValueAlterMode.Increase:
                    var oldValue1 = stat.CurrentValue;
                    // Dynamic and ComplexStat properties take the change as a StatSource.Other
                    // constant, and the net offset per property is accumulated in ChangedConsts.
                    // All other properties have their current raw value changed directly.
                    if (info.HasFlag(ChrPropertyFlags.Dynamic) || info.HasFlag(ChrPropertyFlags.ComplexStat))
                    {
                        if (ChangedConsts == null)
                        {
                            ChangedConsts = new Dictionary<int, float>();
                        }

                        // TryGetValue leaves the previous sum at 0 for a property seen for the
                        // first time. For example, +5 then +3 stores 8, and a later Decrease of 2
                        // stores 6.
                        ChangedConsts.TryGetValue((int)property, out var originChangedAdd);
                        ChangedConsts[(int)property] = amount + originChangedAdd;
                        stat.ChangeConstant(StatSource.Other, amount);
                    }
                    else
                    {
                        stat.ChangeCurrentRawValue(amount);
                    }

                    OnStatRawValueChanged(property, oldValue1, stat.CurrentValue);
                    break;
                case ValueAlterMode.Decrease:
                    var oldValue2 = stat.CurrentValue;
                    if (info.HasFlag(ChrPropertyFlags.Dynamic) || info.HasFlag(ChrPropertyFlags.ComplexStat))
                    {
                        if (ChangedConsts == null)
                        {
                            ChangedConsts = new Dictionary<int, float>();
                        }

                        ChangedConsts.TryGetValue((int)property, out var lastAddValue);
                        ChangedConsts[(int)property] = lastAddValue - amount;
                        stat.ChangeConstant(StatSource.Other, -amount);
                    }
                    else
                    {
                        stat.ChangeCurrentRawValue(-amount);
                    }

                    OnStatRawValueChanged(property, oldValue2, stat.CurrentValue);
                    break;
                // On a ComplexStat, Set writes the current raw value. On a plain stat that is not
                // Dynamic, the base is zeroed before SetStatRawValue. On a Dynamic property that
                // is not ComplexStat, no value is written. In all three cases ChangedConsts is
                // left untouched.
                case ValueAlterMode.Set:
                    var oldValue3 = stat.CurrentValue;
                    if (info.HasFlag(ChrPropertyFlags.ComplexStat))
                    {
                        stat.SetCurrentRawValue(amount);
                    }
                    else if (!info.HasFlag(ChrPropertyFlags.Dynamic))
                    {
                        stat.SetBaseValue(0);
                        SetStatRawValue(property, amount);
					}

                    OnStatRawValueChanged(property, oldValue3, stat.CurrentValue);
                    break;
            }
        }
    }


    /// <summary>
    /// Ignores skill IDs that have no info in the model. A skill the character lacks is created
    /// before the level is written. Experience is reset to 0 each time the code gets past the
    /// removal check. OnMartialSkillLevelChanged fires only when the level actually changes.
    /// </summary>
    public void ChangeMartialSkillLevel(string martialSkillID, int amount, ValueAlterMode alterMode)
    {
        var info = MartialSkillModel.Instance.GetSkillInfoByID(martialSkillID);
        if (info == null)
        {
            return;
        }

        var currentLevel = 0;
        if (MartialSkills.TryGetValue(martialSkillID, out var data))
        {
            currentLevel = data.Lvl;
        }

        switch (alterMode)
        {
            case ValueAlterMode.Increase:
                currentLevel += amount;
                break;
            case ValueAlterMode.Decrease:
                currentLevel -= amount;
                break;
            case ValueAlterMode.Set:
                currentLevel = amount;
                break;
        }

        // Clamps the level to 0..500; for example, level 480 with an Increase of 50 gives 530,
        // which becomes 500. Only a Set that ends at 0, including a Set to a negative amount,
        // removes the skill. An Increase or Decrease that reaches 0 keeps or creates an entry at
        // level 0.
        var level = Mathf.Clamp(currentLevel, 0, 500);
        if (alterMode == ValueAlterMode.Set && level == 0)
        {
            RemoveMartialSkill(martialSkillID);
            return;
        }

        if (data == null)
        {
            data = new MartialSkillData { ID = martialSkillID };
            MartialSkills.Add(martialSkillID, data);
        }

        var lastLevel = data.Lvl;
        data.Lvl = level;
        data.Exp = 0;
        if (lastLevel != level)
        {
            OnMartialSkillLevelChanged(info);
        }
    }

    /// <summary>
    /// Unlike martial skills, any mode that ends at 0 after clamping to 0..500 removes the
    /// knowledge. It also broadcasts Character.OnKnowledgeRemoved even when the character never had
    /// that knowledge. OnKnowledgeLevelChanged fires on every call.
    /// </summary>
    public void ChangeKnowledgeSkillLevel(string knowledgeID, int amount, ValueAlterMode alterMode)
    {
        var currentLevel = 0;
        KnowledgeSkillData data = null;
        if (KnowledgeSkills != null && KnowledgeSkills.TryGetValue(knowledgeID, out data))
        {
            currentLevel = data.Lvl;
        }

        switch (alterMode)
        {
            case ValueAlterMode.Increase:
                currentLevel += amount;
                break;
            case ValueAlterMode.Decrease:
                currentLevel -= amount;
                break;
            case ValueAlterMode.Set:
                currentLevel = amount;
                break;
        }

        // For example, level 10 with a Decrease of 15 gives -5, which clamps to 0 and removes the
        // knowledge.
        currentLevel = Mathf.Clamp(currentLevel, 0, 500);
        if (currentLevel == 0)
        {
            KnowledgeSkills?.Remove(knowledgeID);
            EventDispatcher.Broadcast("Character.OnKnowledgeRemoved", ID, knowledgeID);
        }
        else
        {
            if (data == null)
            {
                data = new KnowledgeSkillData { ID = knowledgeID };
                // The knowledge dictionary is created only when the first positive level is
                // written.
                if (KnowledgeSkills == null)
                {
                    KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
                }

                KnowledgeSkills.Add(knowledgeID, data);
            }

            data.Lvl = currentLevel;
            data.Exp = 0;
        }

        OnKnowledgeLevelChanged(knowledgeID);
    }

    /// <summary>
    /// Removes the skill and every entry in both equip maps whose value is that ID, so no slot
    /// keeps pointing at it. The stat update, rank refresh and removal broadcast happen only when
    /// the skill was present.
    /// </summary>
    public void RemoveMartialSkill(string martialID)
    {
        if (string.IsNullOrEmpty(martialID)) return;
        if (MartialSkills != null && MartialSkills.ContainsKey(martialID))
        {
            MartialSkills.Remove(martialID);
            if (EquipMartials != null)
            {
                // Keys are first collected into a pooled list, because a Dictionary cannot be
                // modified while it is being enumerated.
                using (ListPool<int>.Block(out var removeKeys))
                {
                    foreach (var pair in EquipMartials)
                    {
                        if (pair.Value.Equals(martialID))
                        {
                            removeKeys.Add(pair.Key);
                        }
                    }

                    foreach (var key in removeKeys)
                    {
                        EquipMartials.Remove(key);
                    }
                }
            }

            if (SecondEquipMartials != null)
            {
                using (ListPool<int>.Block(out var removeKeys))
                {
                    foreach (var pair in SecondEquipMartials)
                    {
                        if (pair.Value.Equals(martialID))
                        {
                            removeKeys.Add(pair.Key);
                        }
                    }

                    foreach (var key in removeKeys)
                    {
                        SecondEquipMartials.Remove(key);
                    }
                }
            }
            CharacterModel.Instance.AddUpdateAllStatCharacter(ID);
            UpdateMartialRank();
            EventDispatcher.Broadcast("Character.OnMartialRemoved", ID, martialID);
        }
    }

    /// <summary>
    /// Overwrites Lvl on every learned skill with no clamping and no per-skill level-change
    /// callback. Rank and stats are refreshed once at the end.
    /// </summary>
    public void SetAllMartialSkillLevel(int amount)
    {
        foreach (var pair in MartialSkills)
        {
            var data = pair.Value;
            data.Lvl = amount;
        }

        UpdateMartialRank();
        CharacterModel.Instance.AddUpdateAllStatCharacter(ID);
    }

    /// <summary>
    /// Returns half the learned basic skill's level, using integer division, plus the full level of
    /// the equipped skill. For example, basic 25 and equipped 40 give 12 + 40 = 52. If the equipped
    /// skill is the basic one, its level is counted both ways.
    /// </summary>
    public int GetMartialSkillEffectiveLevel(int skillType)
    {
        int result = 0;
        MartialSkillData data = GetBasicMartialSkillByType(skillType);
        MartialSkillData equiped = GetEquipedMartialSkillByType(skillType);
        if (data != null)
        {
            result += data.Lvl / 2;
        }

        if (equiped != null)
        {
            result += equiped.Lvl;
        }

        return result;
    }

    /// <summary>
    /// Adds knowledge level / 25 times SkillEffectFactor to the base speed from the dispatch info,
    /// then scales the sum by WorkEfficiency as a percentage. For example, base 1, knowledge level
    /// 50, factor 0.5 and efficiency 120 give (1 + 1) * 1.2 = 2.4.
    /// </summary>
    public float GetWorkSpeed(DispatchType dispatchType)
    {
        var dispatchTypeInfo = CharacterModel.Instance.GetDispatchInfo((int)dispatchType);
        float workSpeed = dispatchTypeInfo.BaseWorkSpeed;
        if (dispatchTypeInfo != null && dispatchTypeInfo.RequiredKnowledge != null)
        {
            var knowledge = GetKnowledgeData(dispatchTypeInfo.RequiredKnowledge);
            if (knowledge != null)
            {
                workSpeed += knowledge.Lvl / 25f * dispatchTypeInfo.SkillEffectFactor;
            }
        }

        var workEfficiency = GetCurrentValue(CharacterPropertyType.WorkEfficiency);
        workSpeed *= workEfficiency * 0.01f;
        return workSpeed;
    }

    /// <summary>
    /// 获取其装备的主动技能列表，结果为 技能ID 和 招式ID 的列表。用完之后一定把result清除。
    /// </summary>
    /// <param name="result"></param>
    public void GetEquipedActiveMoves(List<KeyValuePair<string, int>> result)
    {
        // Appends to result without clearing it. For each type from GetEquipedMartialTypeList, it
        // adds the primary skill's active moves, then the secondary skill's moves except for parry
        // type 2, as (skill ID, move) pairs.
        using (ListPool<int>.Block(out var usingMoves))
        using (ListPool<int>.Block(out var typeList))
        {
            GetEquipedMartialTypeList(typeList);
            for (int i = 0; i < typeList.Count; i++)
            {
                var type = typeList[i];
                MartialSkillData data;
                // Type 2 uses GetUsingParrySkill instead of the equip map. A parry skill that
                // resolves to a basic skill adds no moves.
                if (type != 2)
                {
                    data = GetEquipedMartialSkillByType(type);
                }
                else
                {
                    // get using parry skill
                    data = GetUsingParrySkill();
                    if (MartialSkillModel.Instance.IsBasicSkill(data.ID))
                    {
                        data = null;
                    }
                }

                if (data == null)
                {
                    continue;
                }

                var info = MartialSkillModel.Instance.GetSkillInfoByID(data.ID);
                if (info == null)
                {
                    continue;
                }

                var typeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(type);

                // The pooled usingMoves list is reused for each skill, so it is cleared before
                // each GetActiveMoves call fills it.
                usingMoves.Clear();
                data.GetActiveMoves(type, usingMoves);
                foreach (var move in usingMoves)
                {
                    result.Add(new KeyValuePair<string, int>(data.ID, move));
                }

                // try get second martial skill move
                if (type != 2)
                {
                    // Secondary skills exist only for non-parry types. The primary moves for this
                    // type have already been added before these checks can skip.
                    data = GetEquipedSecondMartialSkillByType(type);
                    if (data == null)
                    {
                        continue;
                    }
                    info = MartialSkillModel.Instance.GetSkillInfoByID(data.ID);
                    if (info == null)
                    {
                        continue;
                    }
                    usingMoves.Clear();
                    data.GetActiveMoves(type, usingMoves);
                    foreach (var move in usingMoves)
                    {
                        result.Add(new KeyValuePair<string, int>(data.ID, move));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends each distinct, non-empty BattleBuff ID from the primary and secondary skills of
    /// every type in GetEquipedMartialTypeList. As in GetEquipedActiveMoves, parry type 2 has no
    /// secondary skill and drops a basic parry skill.
    /// </summary>
    public void GetEffectiveMartialBattleBuffInfoIds(List<string> list)
    {
        using (ListPool<int>.Block(out var typeList))
        {
            GetEquipedMartialTypeList(typeList);
            for (int i = 0; i < typeList.Count; i++)
            {
                var type = typeList[i];
                MartialSkillData data;
                MartialSkillData subData;
                if (type != 2)
                {
                    data = GetEquipedMartialSkillByType(type);
                    subData = GetEquipedSecondMartialSkillByType(type);
                }
                else
                {
                    // get using parry skill
                    data = GetUsingParrySkill();
                    subData = null;
                    if (MartialSkillModel.Instance.IsBasicSkill(data.ID))
                    {
                        data = null;
                    }
                }

                // The null-conditionals let a type with no primary or secondary skill, or with a
                // skill that has no info, pass through without adding anything.
                var info = MartialSkillModel.Instance.GetSkillInfoByID(data?.ID);

                if (!string.IsNullOrEmpty(info?.BattleBuff))
                {
                    // The Contains check keeps each buff ID only once, even when several types
                    // share a skill or a buff.
                    if (!list.Contains(info.BattleBuff))
                    {
                        list.Add(info.BattleBuff);
                    }
                }
                
                info = MartialSkillModel.Instance.GetSkillInfoByID(subData?.ID);
                if (!string.IsNullOrEmpty(info?.BattleBuff))
                {
                    if (!list.Contains(info.BattleBuff))
                    {
                        list.Add(info.BattleBuff);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the attack type first, then the fixed types 0, 1 and 2. It appends without clearing, so
    /// callers pass an empty pooled list.
    /// </summary>
    public void GetEquipedMartialTypeList(List<int> result)
    {
        result.Add(GetAtkMartialSkillType());
        result.Add(0);
        result.Add(1);
        result.Add(2);
    }

    /// <summary>
    /// Makes this character's skills mirror target's by rebuilding MartialSkills and both equip
    /// maps, copying only IDs known to the model and only their levels. Knowledge is cleared and
    /// copied only when copyKnowledge is true. Only knowledge that a copied skill's ImpactKnowledge
    /// names, at a level above 0 on target, is copied.
    /// </summary>
    public void CopyMartials(Character target, int martialGroupIndex = -1, bool copyKnowledge = false)
    {
        MartialSkills.Clear();
        EquipMartials.Clear();
        if (SecondEquipMartials == null)
        {
            SecondEquipMartials = new Dictionary<int, string>();
        }
        SecondEquipMartials.Clear();
        
        if (KnowledgeSkills == null)
        {
            KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
        }

        if (copyKnowledge)
        {
            KnowledgeSkills.Clear();
        }

        foreach (var pair in target.MartialSkills)
        {
            var info = MartialSkillModel.Instance.GetSkillInfoByID(pair.Key);
            if (info == null) continue;
            MartialSkills[pair.Key] = new MartialSkillData { ID = pair.Key, Lvl = pair.Value.Lvl };
            if (copyKnowledge)
            {
                if (info.ImpactKnowledge != null && info.ImpactKnowledge.KnowledgeID != null &&
                    target.KnowledgeSkills.TryGetValue(info.ImpactKnowledge.KnowledgeID, out var knowledgeData) &&
                    knowledgeData.Lvl > 0)
                {
                    if (!KnowledgeSkills.ContainsKey(info.ImpactKnowledge.KnowledgeID))
                    {
                        KnowledgeSkills[info.ImpactKnowledge.KnowledgeID] =
                            new KnowledgeSkillData { ID = info.ImpactKnowledge.KnowledgeID, Lvl = knowledgeData.Lvl };
                    }
                }
            }
        }

        // The equip layout comes from target's current maps, or from target's martial preset when
        // target has joined a school and an index other than -1 is given.
        if (!target.IsJoinedSchool() || martialGroupIndex == -1)
        {
            foreach (var pair in target.EquipMartials)
            {
                // An equip entry is kept only when GetMartialSkillDataByID finds its ID on this
                // character after the skill copy above.
                var data = GetMartialSkillDataByID(pair.Value);
                if (data == null) continue;
                EquipMartials[pair.Key] = pair.Value;
            }
            if(target.SecondEquipMartials!=null)
            {
                foreach (var pair in target.SecondEquipMartials)
                {
                    var data = GetMartialSkillDataByID(pair.Value);
                    if (data == null) continue;
                    SecondEquipMartials[pair.Key] = pair.Value;
                }
            }    
        }
        else
        {
            // For example, index 7 clamps to preset 3.
            var presetIndex = Mathf.Clamp(martialGroupIndex, 0, 3);
            var presetGroup = CharacterModel.Instance.GetMartialPresetGroup(target.ID);
            var preset = presetGroup.GetPreset(presetIndex);
            foreach (var pair in preset.MainMartialMap)
            {
                var data = GetMartialSkillDataByID(pair.Value);
                if (data == null) continue;
                EquipMartials[pair.Key] = pair.Value;
            }
            foreach (var pair in preset.SecondMartialMap)
            {
                var data = GetMartialSkillDataByID(pair.Value);
                if (data == null) continue;
                SecondEquipMartials[pair.Key] = pair.Value;
            }
        }

        UpdateMartialRank();
        CharacterModel.Instance.AddUpdateAllStatCharacter(ID);
    }

    /// <summary>
    /// Builds an auto-equipped copy of target. It sets four attributes from target, then copies
    /// skills and their related knowledge as CopyMartials does with copyKnowledge. For each type,
    /// the non-basic skill with the highest level point becomes the main skill and the runner-up
    /// the secondary. A weapon and clothing are generated through ItemModel, and the belt and
    /// necklace come from target.
    /// </summary>
    public void CopyAndAutoEquipItem(Character target)
    {
        ChangeAttribute(CharacterPropertyType.LvLi, target.GetCurrentValue(CharacterPropertyType.LvLi),
            ValueAlterMode.Set);
        ChangeAttribute(CharacterPropertyType.GenGu, target.GetCurrentValue(CharacterPropertyType.GenGu),
            ValueAlterMode.Set);
        ChangeAttribute(CharacterPropertyType.ShenFa, target.GetCurrentValue(CharacterPropertyType.ShenFa),
            ValueAlterMode.Set);
        ChangeAttribute(CharacterPropertyType.WuXing, target.GetCurrentValue(CharacterPropertyType.WuXing),
            ValueAlterMode.Set);

        MartialSkills.Clear();
        EquipMartials.Clear();
        if (SecondEquipMartials == null)
        {
            SecondEquipMartials = new Dictionary<int, string>();
        }
        else
        {
            SecondEquipMartials.Clear();
        }

        if (KnowledgeSkills == null)
        {
            KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
        }
        else
        {
            KnowledgeSkills.Clear();
        }

        // Creates one pooled list per skill type, 0 through 7. The lists and the dictionary are
        // recycled once the equip maps are filled.
        var typeToSkillPairMap = DictionaryPool<int, List<MartialSkillData>>.Get();
        for (int i = 0; i < 8; i++)
        {
            typeToSkillPairMap[i] = ListPool<MartialSkillData>.Get();
        }

        foreach (var pair in target.MartialSkills)
        {
            var info = MartialSkillModel.Instance.GetSkillInfoByID(pair.Key);
            if (info == null) continue;
            var data = new MartialSkillData { ID = pair.Key, Lvl = pair.Value.Lvl };
            MartialSkills[pair.Key] = data;
            if (info.ImpactKnowledge != null && info.ImpactKnowledge.KnowledgeID != null &&
                target.KnowledgeSkills.TryGetValue(info.ImpactKnowledge.KnowledgeID, out var knowledgeData) &&
                knowledgeData.Lvl > 0)
            {
                if (!KnowledgeSkills.ContainsKey(info.ImpactKnowledge.KnowledgeID))
                {
                    KnowledgeSkills[info.ImpactKnowledge.KnowledgeID] =
                        new KnowledgeSkillData { ID = info.ImpactKnowledge.KnowledgeID, Lvl = knowledgeData.Lvl };
                }
            }

            // 非基础武功列表
            if (!MartialSkillModel.Instance.IsBasicSkill(pair.Key))
            {
                // A skill with several types is a candidate in each of those types' lists, so it
                // can end up equipped under more than one type.
                foreach (var type in info.TypeList)
                {
                    typeToSkillPairMap[type].Add(data);
                }
            }
        }

        Comparison<MartialSkillData> sortByLevelPointDescending = (martialA, martialB) =>
        {
            var infoA = MartialSkillModel.Instance.GetSkillInfoByID(martialA.ID);
            var infoB = MartialSkillModel.Instance.GetSkillInfoByID(martialB.ID);
            var lvPointA = Mathf.CeilToInt(martialA.GetLevelPoint(this));
            var lvPointB = Mathf.CeilToInt(martialB.GetLevelPoint(this));
            return -lvPointA.CompareTo(lvPointB);
        };

        // Shuffling first varies the order among skills whose rounded level points are equal. For
        // example, 12.1 and 12.9 both round up to 13 and tie.
        foreach (var pair in typeToSkillPairMap)
        {
            pair.Value.RandomSort();
            pair.Value.Sort(sortByLevelPointDescending);
            if (pair.Value.Count > 0)
            {
                EquipMartials[pair.Key] = pair.Value[0].ID;
            }

            if (pair.Value.Count > 1)
            {
                SecondEquipMartials[pair.Key] = pair.Value[1].ID;
            }
        }

        // Runs before the rank check below, which decides the weapon quality range.
        UpdateMartialRank();

        foreach (var pair in typeToSkillPairMap)
        {
            ListPool<MartialSkillData>.Recycle(pair.Value);
        }

        DictionaryPool<int, List<MartialSkillData>>.Recycle(typeToSkillPairMap);

        // Orders attack types so those with an equipped skill come first, highest level point
        // first. The first entry's WeaponSubType picks the default weapon, so SkillTypeInfoMap
        // must contain at least one attack type.
        using (ListPool<MartialSkillTypeInfo>.Block(out var sortedAttackTypeInfos))
        {
            foreach (var pair in MartialSkillModel.Instance.mGameData.SkillTypeInfoMap)
            {
                if (pair.Value.IsAttackType)
                {
                    sortedAttackTypeInfos.Add(pair.Value);
                }

                sortedAttackTypeInfos.RandomSort();
            }

            sortedAttackTypeInfos.Sort((itemA, itemB) =>
            {
                var skillA = GetEquipedMartialSkillByType(itemA.ID);
                var skillB = GetEquipedMartialSkillByType(itemB.ID);
                if (skillA == null && skillB == null)
                {
                    return 0;
                }

                if (skillA == null)
                {
                    return 1;
                }

                if (skillB == null)
                {
                    return -1;
                }

                var infoA = MartialSkillModel.Instance.GetSkillInfoByID(skillA.ID);
                var infoB = MartialSkillModel.Instance.GetSkillInfoByID(skillB.ID);
                var lvPointA = Mathf.CeilToInt(skillA.GetLevelPoint(this));
                var lvPointB = Mathf.CeilToInt(skillB.GetLevelPoint(this));
                return -lvPointA.CompareTo(lvPointB);
            });

            int minQuality;
            int maxQuality;

            // Rank 10 and above uses quality 2 to 4, rank 6 to 9 uses 1 to 3, and lower ranks use
            // 0 to 2. For example, rank 7 uses minQuality 1 for the lookup and maxQuality 3 for
            // generation.
            if (rank >= 10)
            {
                minQuality = 2;
                maxQuality = 4;
            }
            else if (rank >= 6)
            {
                minQuality = 1;
                maxQuality = 3;
            }
            else
            {
                minQuality = 0;
                maxQuality = 2;
            }

            ItemModel.Instance.TryGetDefaultWeaponID(sortedAttackTypeInfos[0].WeaponSubType, minQuality,
                out var winner);
            using (ListPool<ItemData>.Block(out var result))
            {
                // Without a matching default weapon, slot 0 is emptied, so the copy attacks with
                // punch type 3.
                if (!string.IsNullOrEmpty(winner))
                {
                    ItemModel.Instance.GenerateItemDataFromInfo(winner, result, 1, maxQuality);
                    EquipItem(result[0], ItemStorageType.None, false);
                }
                else
                {
                    UnEquipItem(0, false);
                }

                result.Clear();

                // Clothing is a random pick from the default list for the character's gender,
                // generated with a quality cap of 2.
                if (CharacterModel.Instance.mGameData.DefaultClothsMap.TryGetValue(Gender, out var clothsIDList))
                {
                    ItemModel.Instance.GenerateItemDataFromInfo(clothsIDList.GetRandomValue(), result, 1, 2);
                    EquipItem(result[0], ItemStorageType.None, false);
                }
            }

            // The belt in slot 3 and the necklace in slot 2 come from target through CloneItemData
            // instead of being generated.
            if (target.TryGetEquipItem(3, out var beltItemData))
            {
                var beltCopy = ItemModel.Instance.CloneItemData(beltItemData, false);
                EquipItem(beltCopy, ItemStorageType.None, false);
            }

            if (target.TryGetEquipItem(2, out var necklaceItemData))
            {
                var necklaceCopy = ItemModel.Instance.CloneItemData(necklaceItemData, false);
                EquipItem(necklaceCopy, ItemStorageType.None, false);
            }
        }
    }

    /// <summary>
    /// Returns null when there is no injury map, the ID is null or empty, or no entry matches.
    /// </summary>
    public InjuryData GetInjuryData(string injuryID)
    {
        if (InjuryMap != null && !string.IsNullOrEmpty(injuryID))
        {
            InjuryMap.TryGetValue(injuryID, out var data);
            return data;
        }

        return null;
    }
}

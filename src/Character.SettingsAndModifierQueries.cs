/*
 * Computes a character's carried weight, tears the character down on removal or when they leave
 * the school, applies stored character settings, and queries and prunes the modifiers held in
 * ModifierIDMap. ModifierIDMap maps a modifier info ID to a list of live modifier IDs, and most
 * queries skip empty lists and resolve info and modifier objects through ModifierModel. Removal
 * passes first collect targets into a pooled list or dictionary and only then call RemoveModifier,
 * keeping removal outside the enumeration of ModifierIDMap. ContainState and AvoidState are only
 * as current as the last UpdateModifierStates call, and the state checks and GetTauntEntityID read
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//包含角色自身信息
public partial class Character
{
	public int GetBackpackWeight()
	{
		// Sums in a long so large weight-times-amount totals cannot overflow int; the final return
		// clamps the total to int.MaxValue.
		long num = 0;
		if (Backpack != null)
		{
			foreach (var itemID in Backpack)
			{
				var itemData = ItemModel.Instance.GetItemDataByID(itemID);
				// Items whose info lookup fails add nothing to the total.
				if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
				{
					if (!itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
					{
						// Ordinary items add weight times stack size, e.g. weight 3 with amount 4
						// adds 12.
						num += itemData.GetProperty(ItemProperty.Weight) * itemData.Amount;
					}
					else
					{
						// Money adds its amount divided by 50 with integer division, so 120 adds 2
						// and 49 adds nothing.
						num += itemData.Amount / 50;
					}
				}
			}
		}
		return num > int.MaxValue ? int.MaxValue : (int)num;
	}

	/// <summary>
	/// Deletes equipped and backpack items, removes every modifier and poison, and then runs the
	/// school-leaving cleanup with the Dead quit type if the character had joined.
	/// </summary>
	public void OnRemoved()
	{
		foreach (var equip in EquipMap)
		{
			ItemModel.Instance.DeleteItem(equip.Value);
		}
		if (Backpack != null)
		{
			foreach (var itemID in Backpack)
			{
				ItemModel.Instance.DeleteItem(itemID, ItemStorageType.PersonalBackpack);
			}
		}
		foreach (var pair in ModifierIDMap)
		{
			foreach (int modifierID in pair.Value)
			{
				ModifierModel.Instance.RemoveModifier(modifierID);
			}
		}
		if (PoisonList != null)
		{
			// Iterates backwards so removing by index never shifts an entry that has not been
			// visited yet.
			for (int i = PoisonList.Count - 1; i >= 0; i--)
			{
				RemovePoisonByIndex(i);
			}
		}
		if (IsJoinedSchool())
		{
			OnDiscipleQuit(CharacterModel.DiscipleQuitType.Dead);
		}
	}

	/// <summary>
	/// Runs quit-type-specific effects first, then the shared cleanup. Dead matches no switch case,
	/// and it also skips the re-homing branch at the end, so a dead character is only unregistered.
	/// </summary>
	public void OnDiscipleQuit(CharacterModel.DiscipleQuitType quitType)
	{
		switch (quitType)
		{
			case CharacterModel.DiscipleQuitType.Dismissal:
				{
					SocialContactModel.Instance.AddRecord(ID, "60052", SchoolModel.Instance.mUserData.SchoolName);
					int leaderChrID = CharacterModel.Instance.mUserData.LeaderChrID;
					foreach (var pair in CharacterModel.Instance.mUserData.PlayerChrIDList)
					{
						// The leader and the departing character are excluded from the
						// notification loop.
						if (pair == leaderChrID || pair == ID) continue;
						var socialData = SocialContactModel.Instance.GetSocialData(pair);
						// Only remaining disciples who count the leaver as a relative or friend
						// get the RelativeLeave modifier.
						if (socialData.RelationMap.TryGetValue(ID, out var relation) && (relation.IsRelative() || relation.IsFriend()))
						{
							var playerDisciple = CharacterModel.Instance.GetChrByID(pair);
							playerDisciple.AddModifier(ModifierModel.Instance.GetStaticModifierID("RelativeLeave"), 7200, 1);
						}
					}
					break;
				}
			case CharacterModel.DiscipleQuitType.Betray:
				{
					SchoolModel.Instance.LostPrestigeByPercentage(0.03f, SchoolModel.Instance.mGameData.BetrayLostPrestige,
						MsgShowType.Record, -1);
					SocialContactModel.Instance.AddRecord(ID, "60053", SchoolModel.Instance.mUserData.SchoolName);
					break;
				}
		}
		var allBuildingData = BuildingModel.Instance.GetAllBuildingData();
		foreach (var pair in allBuildingData)
		{
			var buildingData = pair.Value;
			// Only buildings whose BuildStatus is 0 have this character taken off their
			// construction schedule.
			if (buildingData.BuildStatus == 0)
			{
				BuildingModel.Instance.UnScheduleConstruction(buildingData.ID, ID);
			}
		}
		// Every building model is told the character left, whatever the building status.
		foreach (var pair in BuildingModel.Instance.mBuildingModelMap)
		{
			pair.Value.OnDiscipleQuitSchool(ID);
		}
		SchoolModel.Instance.RemoveWorkData(ID);
		ScheduleModel.Instance.RemoveScheduleData(ID);
		MapModel.Instance.mUserData.DispatchedChrIDList.Remove(ID);
		CharacterModel.Instance.mUserData.PlayerChrIDList.Remove(ID);
		EventDispatcher.Broadcast("Character.RemovePlayerChr", ID);
		var entityData = MapEntityModel.Instance.GetEntityByChrID(ID);
		if (entityData != null)
		{
			MapEntityAIManager.Instance.RemoveEntityAIData(entityData.ID);
			// Characters who leave alive are returned to the world. Their impression of the leader
			// is reset, AI is restored if the entity has HaveAI, and JoinDate is cleared. Their
			// alliance is then reassigned.
			if (quitType != CharacterModel.DiscipleQuitType.Dead)
			{
				var socialData = SocialContactModel.Instance.GetSocialData(ID);
				socialData.SetImpression(CharacterModel.Instance.mUserData.LeaderChrID, 0);
				if (entityData.HasProperty(EntityProperty.HaveAI))
				{
					MapEntityAIManager.Instance.AddEntityAI(entityData.ID, EntityAIType.Entity);
				}
				playerData.JoinDate = null;
				var chrInfo = CharacterModel.Instance.GetChrInfoByID(InfoID);
				var allianceInfo = AllianceModel.Instance.GetAllianceInfo(chrInfo.AllianceID);
				// A missing or family alliance falls back to the idle alliance, so no character is
				// put back into a family.
				if (allianceInfo != null && !allianceInfo.IsFamily)
				{
					Alliance = chrInfo.AllianceID;
				}
				else
				{
					Alliance = AllianceModel.Instance.mGameData.IdleManAllianceID;
				}
				// Checks the final alliance, so a character whose own alliance is the idle one is
				// also registered as an idle man.
				if (Alliance == AllianceModel.Instance.mGameData.IdleManAllianceID)
				{
					AllianceModel.Instance.AddIdleMan(entityData.ID);
				}
				// If the move back to the origin location fails, the entity is placed at a random
				// common spawn location instead.
				if (!MapModel.Instance.MoveEntity(entityData.OriginLocationID, entityData.OriginRegionID, entityData))
				{
					var randomLocationID = AllianceModel.Instance.mGameData.CommonSpawnLocationList.GetRandomValue();
					entityData.RandomPlace(randomLocationID);
				}
				CharacterStatUtility.Instance.UpdateAllStat(this);
			}
		}
	}

	public void AddPotential(float value, bool showMsg = false)
	{
		// Clamped to the range from 0 to MaxPotential. For example, Potential 95 plus 10 with a
		// maximum of 100 gives 100, while the message still shows the requested 10.
		Potential = Mathf.Clamp(Potential + value, 0, CharacterModel.Instance.mGameData.MaxPotential);
		if (showMsg)
		{
			RecordModel.Instance.AddRecord(CustomColor.Normal, 
				Singleton<LocalizationManager>.Instance.FormatTextID("1550", GetName(), value.ToString()));
		}
	}

	/// <summary>
	/// Returns 2 for a favored knowledge, 0 for a hated one and 1 otherwise. The first
	/// characteristic that matches either way decides the result. The flag is cached in
	/// FavorKnowledgeMap, so later characteristic changes do not alter it for an already queried
	/// ID.
	/// </summary>
	public int GetKnowledgeFavorFlag(string knowledgeID)
	{
		if (FavorKnowledgeMap == null) FavorKnowledgeMap = new Dictionary<string, int>();
		if (!FavorKnowledgeMap.TryGetValue(knowledgeID, out int flag))
		{
			flag = 1;
			if (Characteristics != null)
			{
				foreach (var characteristicID in Characteristics)
				{
					var characteristic = CharacterModel.Instance.GetCharacteristic(characteristicID);
					if (characteristic?.FavorKnowledge == knowledgeID)
					{
						flag = 2;
						break;
					}
					else if (characteristic?.HateKnowledge == knowledgeID)
					{
						flag = 0;
						break;
					}
				}
			}
			FavorKnowledgeMap[knowledgeID] = flag;
		}
		return flag;
	}
	
	/// <summary>
	/// Appends the setting and applies it only when apply is true. DisabledJobs is not rebuilt
	/// here.
	/// </summary>
	public void AddCharacterSetting(CharacterSettingData chrSettingData, bool apply = false)
	{
		if (characterSettings == null)
		{
			characterSettings = new List<CharacterSettingData>();
		}
		characterSettings.Add(chrSettingData);
		if (apply)
		{
			ApplyCharacterSetting(chrSettingData);
		}
	}

	/// <summary>
	/// Requires characterSettings to exist and the index to be in range. It only drops the stored
	/// entry, so call UpdateDisabledJobs to refresh banned jobs.
	/// </summary>
	public void RemoveCharacterSetting(int index)
	{
		characterSettings.RemoveAt(index);
	}

	/// <summary>
	/// Rebuilds the set from scratch. A character outside the school ends with an empty or null
	/// set, so CanWork allows every job.
	/// </summary>
	public void UpdateDisabledJobs()
	{
		DisabledJobs?.Clear();
		if (IsJoinedSchool() && characterSettings != null)
		{
			foreach (var settingData in characterSettings)
			{
				var chrSetting = CharacterModel.Instance.GetChrSetting(settingData.type, settingData.index);
				if (chrSetting?.BanJobs != null)
				{
					foreach (var dispatchType in chrSetting.BanJobs)
					{
						if (DisabledJobs == null)
						{
							DisabledJobs = new HashSet<int>();
						}
						DisabledJobs.Add(dispatchType);
					}
				}
			}
		}
	}

	public bool CanWork(int dispatchType)
	{
		// A null set means nothing is banned.
		return DisabledJobs == null || !DisabledJobs.Contains(dispatchType);
	}
	
	public void ApplyCharacterSettings()
	{
		if (characterSettings != null)
		{
			foreach (var chrSettingData in characterSettings)
			{
				ApplyCharacterSetting(chrSettingData);
			}
		}
		UpdateDisabledJobs();
	}

	/// <summary>
	/// Equipment only fills empty wear slots with a fresh clone that is marked as worn by this
	/// character, so existing gear is kept.
	/// </summary>
	public void ApplyCharacterSetting(CharacterSettingData chrSettingData)
	{
		var chrSetting = CharacterModel.Instance.GetChrSetting(chrSettingData.type, chrSettingData.index);
		if (chrSetting == null) return;
		if (chrSetting.EquipMap != null)
		{
			foreach (var pair in chrSetting.EquipMap)
			{
				var itemData = pair.Value;
				int wearType = pair.Key;
				if (!EquipMap.ContainsKey(wearType))
				{
					var newItem = ItemModel.Instance.CloneItemData(itemData);
					EquipMap[wearType] = newItem.ID;
					newItem.SetProperty(ItemProperty.WearerID, ID);
				}
			}
		}
		if (chrSetting.MartialSkillMap != null)
		{
			foreach (var pair in chrSetting.MartialSkillMap)
			{
				// Skills unknown to MartialSkillModel are skipped. Known skills are added or
				// raised to the setting's level and are never lowered.
				if (MartialSkillModel.Instance.GetSkillInfoByID(pair.Key) == null)
				{
					continue;
				}
				if (!MartialSkills.TryGetValue(pair.Key, out var msSkillData))
				{
					msSkillData = new MartialSkillData() { ID = pair.Key, Lvl = pair.Value };
					MartialSkills.Add(pair.Key, msSkillData);
				}
				else if (msSkillData.Lvl < pair.Value)
				{
					msSkillData.Lvl = pair.Value;
				}
			}
		}
		if (chrSetting.KnowledgeMap != null)
		{
			if (KnowledgeSkills == null)
			{
				KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
			}
			foreach (var pair in chrSetting.KnowledgeMap)
			{
				// Knowledge values act as deltas. A new entry is created only for a positive
				// value, and an existing level that drops to 0 or below is removed, e.g. level 3
				// plus -3 removes the skill. Each application adds the delta again.
				if (!KnowledgeSkills.TryGetValue(pair.Key, out var knoSkillData))
				{
					if (pair.Value > 0)
					{
						knoSkillData = new KnowledgeSkillData() { ID = pair.Key, Lvl = pair.Value };
						KnowledgeSkills.Add(pair.Key, knoSkillData);
					}
				}
				else
				{
					knoSkillData.Lvl += pair.Value;
					if (knoSkillData.Lvl <= 0)
					{
						KnowledgeSkills.Remove(pair.Key);
					}
				}
			}
		}
	}

	/// <summary>
	/// Appends to result without clearing it first.
	/// </summary>
	public void GetAllModifierIDList(List<int> result)
	{
		foreach (var pair in ModifierIDMap)
		{
			if (pair.Value.Count > 0)
			{
				result.AddRange(pair.Value);
			}
		}
	}

	/// <summary>
	/// Returns the largest single shield, not the sum. Shields of 30 and 50 give 50, and no shield
	/// gives 0.
	/// </summary>
	public int GetShieldValue()
	{
		int shieldValue = 0;
		foreach (var pair in ModifierIDMap)
		{
			foreach (var modifierID in pair.Value)
			{
				var modifier = ModifierModel.Instance.GetModifier(modifierID);
				if (modifier.ShieldValue <= 0) continue;
				if (modifier.ShieldValue > shieldValue)
				{
					shieldValue = modifier.ShieldValue;
				}
			}
		}
		return shieldValue;
	}

	public bool HasShield()
	{
		foreach (var pair in ModifierIDMap)
		{
			foreach (var modifierID in pair.Value)
			{
				var modifier = ModifierModel.Instance.GetModifier(modifierID);
				if (modifier.ShieldValue > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Removes only modifiers flagged RemoveOnCasterDie whose caster matches casterID.
	/// </summary>
	public void RemoveModifierOnCasterDie(int casterID)
	{
		using (ListPool<KeyValuePair<Modifier, ModifierInfo>>.Block(out var removeList))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				foreach (var modifierID in modifierIDList)
				{
					var modifier = ModifierModel.Instance.GetModifier(modifierID);
					var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
					if (modifierInfo.HasFlag(ModifierFlags.RemoveOnCasterDie) && modifier.CasterID == casterID)
					{
						removeList.Add(new KeyValuePair<Modifier, ModifierInfo>(modifier, modifierInfo));
					}
				}
			}
			foreach (var pair in removeList)
			{
				RemoveModifier(pair.Key, pair.Value, true);
			}
		}
	}

	/// <summary>
	/// Every modifier whose info has a nonzero AttackRemoveCount is passed to RemoveModifier with
	/// that count, after the enumeration has finished.
	/// </summary>
	public void RemoveModifierAfterAttack()
	{
		using (DictionaryPool<int, int>.Block(out var removeMap))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				if (modifierIDList.Count > 0)
				{
					var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
					if (modifierInfo.AttackRemoveCount != 0)
					{
						foreach (var modifierID in modifierIDList)
						{
							removeMap[modifierID] = modifierInfo.AttackRemoveCount;
						}
					}
				}
			}
			foreach (var pair in removeMap)
			{
				RemoveModifier(pair.Key, pair.Value, true);
			}
		}
	}

	/// <summary>
	/// Same pattern as RemoveModifierAfterAttack, using DamageRemoveCount.
	/// </summary>
	public void RemoveModifierAfterDamage()
	{
		using (DictionaryPool<int, int>.Block(out var removeMap))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				if (modifierIDList.Count > 0)
				{
					var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
					if (modifierInfo.DamageRemoveCount != 0)
					{
						foreach (var modifierID in modifierIDList)
						{
							removeMap[modifierID] = modifierInfo.DamageRemoveCount;
						}
					}
				}
			}
			foreach (var pair in removeMap)
			{
				RemoveModifier(pair.Key, pair.Value, true);
			}
		}
	}

	/// <summary>
	/// Infos that cannot be found are skipped, and results is appended to without clearing.
	/// </summary>
	public void GetModifierIDListWithFlag(ModifierFlags flags, List<int> results)
	{
		foreach (var pair in ModifierIDMap)
		{
			var modifierIDList = pair.Value;
			if (modifierIDList.Count > 0)
			{
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				if (modifierInfo != null && modifierInfo.HasFlag(flags))
				{
					foreach (var modifierID in modifierIDList)
					{
						results.Add(modifierID);
					}
				}
			}
		}
	}

	public void GetModifierIDListWithoutFlag(ModifierFlags flags, List<int> results)
	{
		foreach (var pair in ModifierIDMap)
		{
			var modifierIDList = pair.Value;
			if (modifierIDList.Count > 0)
			{
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				if (modifierInfo != null && !modifierInfo.HasFlag(flags))
				{
					foreach (var modifierID in modifierIDList)
					{
						results.Add(modifierID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Skips infos hidden in battle and infos whose refresh type does not match. Each remaining
	/// modifier computes its values into a pooled list, which is fed to SetProperties against the
	/// info's Properties.
	/// </summary>
	public void UpdateModifierProperties(ModifierRefreshType refreshType)
	{
		foreach (var pair in ModifierIDMap)
		{
			if (pair.Value.Count == 0)
				continue;
			var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
			if ((modifierInfo == null || modifierInfo.HasFlag(ModifierFlags.HideInBattle)) ||
			    !modifierInfo.CheckRefreshType(refreshType))
				continue;
			foreach (int modifierID in pair.Value)
			{
				var modifier = ModifierModel.Instance.GetModifier(modifierID);
				if (modifier == null)
					continue;
				using (ListPool<float>.Block(out var results))
				{
					modifier.UpdateProperties(results);
					CharacterStatUtility.Instance.SetProperties(this, modifierInfo.Properties, results,
						CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
				}
			}
		}
	}

	/// <summary>
	/// Modifiers are gathered first and triggered afterwards, so effects run outside the
	/// enumeration of ModifierIDMap.
	/// </summary>
	public void TakeEffectOverTime(bool isTurnEnd)
	{
		using (ListPool<Modifier>.Block(out var updateList))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				if (modifierIDList.Count == 0)
					continue;
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				if (modifierInfo == null || modifierInfo.HasFlag(ModifierFlags.HideInBattle))
					continue;
				foreach (int modifierID in modifierIDList)
				{
					var modifier = ModifierModel.Instance.GetModifier(modifierID);
					if (modifier == null)
						continue;
					updateList.Add(modifier);
				}
			}
			foreach (var modifier in updateList)
			{
				modifier.TakeEffectOverTime(isTurnEnd);
			}
		}
	}

	/// <summary>
	/// Only UseInBattle modifiers lose one EffectCount per call and are removed at 0 or below. For
	/// example, a count of 2 survives the first battle and is removed after the second.
	/// </summary>
	public void RemoveModifierAfterBattle()
	{
		using (ListPool<KeyValuePair<Modifier, ModifierInfo>>.Block(out var removeList))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				foreach (var modifierID in modifierIDList)
				{
					var modifier = ModifierModel.Instance.GetModifier(modifierID);
					var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
					if (modifierInfo.HasFlag(ModifierFlags.UseInBattle))
					{
						modifier.EffectCount--;
						if (modifier.EffectCount <= 0)
						{
							removeList.Add(new KeyValuePair<Modifier, ModifierInfo>(modifier, modifierInfo));
						}
					}
				}
			}
			foreach (var pair in removeList)
			{
				RemoveModifier(pair.Key, pair.Value, true);
			}
		}
	}

	/// <summary>
	/// Returns -1 if the character avoids taunts or no taunt's caster is alive in battle. Otherwise
	/// it returns the battle entity ID, not the character ID, of the caster of the taunt with the
	/// latest StartTurn. For example, taunts starting on turns 3 and 5 pick the turn-5 caster.
	/// </summary>
	public int GetTauntEntityID()
	{
		if (IsStateAvoid(ModifierState.Taunt))
			return -1;
		using (ListPool<Modifier>.Block(out var modifierList))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				if (modifierIDList.Count == 0)
					continue;
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				if (modifierInfo.ContainStates(ModifierState.Taunt))
				{
					foreach (var modifierID in modifierIDList)
					{
						var modifier = ModifierModel.Instance.GetModifier(modifierID);
						if (modifier == null)
							continue;
						var caster = BattleManager.Instance.GetEntityByChrID(modifier.CasterID);
						if (caster != null && caster.IsAlive)
						{
							modifierList.Add(modifier);
						}
					}
				}
			}
			if (modifierList.Count > 0)
			{
				if (modifierList.Count > 1)
				{
					modifierList.Sort((modifier1, modifier2) => -modifier1.StartTurn.CompareTo(modifier2.StartTurn));
				}
				//返回最近的嘲讽效果施放者ID
				var caster = BattleManager.Instance.GetEntityByChrID(modifierList[0].CasterID);
				return caster.ID;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the first list's first ID for the group in dictionary enumeration order, or -1 with
	/// false if there is none.
	/// </summary>
	public bool TryGetFirstModifierIDByGroup(string groupID, out int modifierID)
	{
		foreach (var pair in ModifierIDMap)
		{
			var modifierIDList = pair.Value;
			if (modifierIDList.Count > 0)
			{
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				if (modifierInfo.GroupID == groupID)
				{
					modifierID = modifierIDList[0];
					return true;
				}
			}
		}
		modifierID = -1;
		return false;
	}

	public void GetModifierInfoIDListByGroup(string groupID, List<string> result)
	{
		foreach (var pair in ModifierIDMap)
		{
			var modifierIDList = pair.Value;
			if (modifierIDList.Count > 0)
			{
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				if (modifierInfo.GroupID == groupID)
				{
					result.Add(pair.Key);
				}
			}
		}
	}

	public void GetAllModifierInfoIDList(List<string> result)
	{
		foreach (var pair in ModifierIDMap)
		{
			var modifierIDList = pair.Value;
			if (modifierIDList.Count > 0)
			{
				result.Add(pair.Key);
			}
		}
	}

	/// <summary>
	/// A null or empty info ID, or an empty list, yields false and -1.
	/// </summary>
	public bool TryGetFirstModifierID(string modifierInfoID, out int modifierID)
	{
		if (!string.IsNullOrEmpty(modifierInfoID) && ModifierIDMap.TryGetValue(modifierInfoID, out var modifierIDList) &&
		    modifierIDList.Count > 0)
		{
			modifierID = modifierIDList[0];
			return true;
		}
		modifierID = -1;
		return false;
	}

	public void GetModifierIDList(string modifierInfoID, List<int> result)
	{
		if (!string.IsNullOrEmpty(modifierInfoID) && ModifierIDMap.TryGetValue(modifierInfoID, out var modifierIDList) &&
		    modifierIDList.Count > 0)
		{
			result.AddRange(modifierIDList);
		}
	}

	/// <summary>
	/// Resets both masks, then ORs in the states of every info that still has live modifiers.
	/// </summary>
	public void UpdateModifierStates()
	{
		ContainState = AvoidState = 0;
		foreach (var pair in ModifierIDMap)
		{
			var modifierIDList = pair.Value;
			if (modifierIDList.Count > 0)
			{
				var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
				ContainState |= modifierInfo.ContainState;
				AvoidState |= modifierInfo.AvoidState;
			}
		}
	}

	/// <summary>
	/// Removes, with count 1, every modifier whose info has both the CounteractDebuff flag and the
	/// AvoidDebuff state.
	/// </summary>
	public void CounteractDebuff()
	{
		using (ListPool<int>.Block(out var removeList))
		{
			foreach (var pair in ModifierIDMap)
			{
				var modifierIDList = pair.Value;
				if (modifierIDList.Count > 0)
				{
					var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(pair.Key);
					if (modifierInfo.HasFlag(ModifierFlags.CounteractDebuff) &&
						modifierInfo.ContainStates(ModifierState.AvoidDebuff))
					{
						removeList.AddRange(modifierIDList);
					}
				}
			}
			foreach (int modifierID in removeList)
			{
				RemoveModifier(modifierID, 1, true);
			}
		}
	}

	public bool ContainModifierState(ModifierState state)
	{
		// True only when every bit of state is present.
		return (ContainState & state) == state;
	}

	public bool IsStateEffective(ModifierState state)
	{
		// Avoidance wins: if a state is both contained and avoided, it is not effective.
		if ((AvoidState & state) == state) return false;
		if ((ContainState & state) == state) return true;
		return false;
	}

	public bool IsStateAvoid(ModifierState state)
	{
		return (AvoidState & state) == state;
	}

	public bool HasModifier(string modifierInfoID)
	{
		return ModifierIDMap.TryGetValue(modifierInfoID, out var modifierIDList) && modifierIDList.Count > 0;
	}

	/// <summary>
	/// These overloads forward to the full AddModifier and differ only in the aura flag and the
	/// optional result data.
	/// </summary>
	public Modifier AddModifier(int casterID, string modifierInfoID, int startTurn, int rounds, int stack)
	{
		return AddModifier(casterID, modifierInfoID, startTurn, rounds, stack, false);
	}

	public Modifier AddAuraModifier(int casterID, string modifierInfoID, int startTurn, int rounds, int stack)
	{
		return AddModifier(casterID, modifierInfoID, startTurn, rounds, stack, true);
	}

	public Modifier AddModifier(int casterID, string modifierInfoID, int startTurn, int rounds, int stack, BattleActionResultData resultData)
	{
		return AddModifier(casterID, modifierInfoID, startTurn, rounds, stack, false, resultData);
	}
}

/*
 * Holds one martial skill's data along with the editing and display helpers built on it. The text
 * getters read mLanguageData, which SetLanguageData stores and also passes down to each move
 * trigger, so it must run before GetName, GetDesc or any requirement text. Animation IDs live in
 * CommonAnimIDsMap as slot lists per skill type, filled by InitCommonAnim or SetAnimID and
 * resolved through AnimInfoMap. Grade indexes the shared MartialGradeList held by
 * MartialSkillModel. The editing helpers add and remove effects, anims and prerequisites and
 * rename formula or modifier IDs across moves, and emptied effect lists and prerequisite maps
 * revert to null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom;

public class MartialSkillInfo : IFormularIDCheck, IModifierIDCheck
{
	public string ID;
	public ulong ModID;
	public bool ForbidWrite;
	public bool AvoidAutoEquip;
	public int Grade;
	public int Feature;
	public List<int> TypeList;
	public GenderRequirement GenderFlag;
	public NatureRequirement NatureFlag;
	public Dictionary<string, SkillPrerequisite> PrerequisiteMap;
	public List<PropertyRequirement> PropertyRequirements;
	public float ConversionFactor;
	public string BattleBuff;
	[Obsolete]
	public Dictionary<int, int> CommonAnimIDMap;
	/// <summary>
	/// Per skill type, a list of anim IDs indexed by AvatarAnimType; lists created here get nine
	/// zero slots, and zero means no anim.
	/// </summary>
	public Dictionary<int, List<int>> CommonAnimIDsMap;
	public Dictionary<string, int> Properties;
	public Dictionary<int, MartialMoveInfo> MovesInfoMap;
	public Dictionary<int, List<int>> NormalMovesListMap;
	public Dictionary<int, List<int>> ActiveMovesListMap;
	public Dictionary<int, List<int>> PassiveMovesListMap;
	public MartialImpactKnowledge ImpactKnowledge;
	public bool HaveRandomProperty;
	public bool Unavailable;
	public int NextMovesID;
	public string Catalog;
	public string AllianceId;
	public List<AttackEffect> AttackEffectList;
	public List<DefenceEffect> DefenceEffectList;
	public Dictionary<int, AvatarAnimInfo> AnimInfoMap;
	public List<MartialChokepointInfo> ChokepointInfos;
	/// <summary>
	/// Set only by SetLanguageData; every text getter except GetGradeName dereferences it.
	/// </summary>
	private LanguageData mLanguageData;
	/// <summary>
	/// Written by ValidateTriggers: true after it finds an invalid trigger, false otherwise.
	/// </summary>
	public bool NeedFix;

	public int GetProperty(int propType)
	{
		// Casts the int to the enum, which then becomes its name, so all three overloads end in
		// the string lookup.
		return GetProperty((MartialProperty)propType);
	}

	public int GetProperty(MartialProperty propType)
	{
		return GetProperty(propType.FastToString((int)propType));
	}

	public int GetProperty(string propName)
	{
		int result;
		// A missing name leaves result at 0, so absent properties read as zero instead of
		// throwing.
		Properties.TryGetValue(propName, out result);
		return result;
	}

	public Dictionary<int, MartialMoveInfo> GetAllMovesInfoMap()
	{
		return MovesInfoMap;
	}

	public List<int> GetMovesInfoIDList(int skillType)
	{
		List<int> result;
		// Reads the normal-move list, not the active or passive ones; an unknown skill type yields
		// null.
		NormalMovesListMap.TryGetValue(skillType, out result);
		return result;
	}

	public MartialMoveInfo GetMoveInfo(int movesID)
	{
		MartialMoveInfo result;
		MovesInfoMap.TryGetValue(movesID, out result);
		return result;
	}

	public LanguageData GetLanguageData()
	{
		return mLanguageData;
	}

	/// <summary>
	/// Besides storing data, this walks every move that has triggers, finds the child entry keyed
	/// by the move ID as text, creates a child with an empty Map for any trigger key that lacks
	/// one, and hands that child to the trigger. It therefore adds entries to the passed data's
	/// ChildMaps.
	/// </summary>
	public void SetLanguageData(LanguageData data)
	{
		mLanguageData = data;
		foreach (KeyValuePair<int, MartialMoveInfo> pair in MovesInfoMap)
		{
			if (pair.Value.TriggerMap == null)
			{
				continue;
			}
			// The lookup key is the move ID as a string, e.g. move 12 uses "12"; a null result
			// skips the move.
			LanguageData languageData = data[pair.Key.ToString()];
			if (languageData == null)
			{
				continue;
			}
			foreach (KeyValuePair<string, Trigger> pair2 in pair.Value.TriggerMap)
			{
				// A ChildMap is only created for an entry whose move actually has triggers to
				// attach.
				if (languageData.ChildMap == null)
				{
					languageData.ChildMap = new Dictionary<string, LanguageData>();
				}
				LanguageData value;
				if (!languageData.ChildMap.TryGetValue(pair2.Key, out value))
				{
					value = new LanguageData
					{
						ID = pair2.Value.ID,
						Type = 13,
						Map = new Dictionary<string, string>(),
					};
					languageData.ChildMap[pair2.Key] = value;
				}
				pair2.Value.SetLanguageData(value);
			}
		}
	}

	public string GetName()
	{
		return mLanguageData.GetText("Name");
	}

	public string GetColorName()
	{
		// Grade is a direct index into the shared grade list, so it has to fall within that list's
		// range.
		MartialGradeInfo martialGradeInfo = MartialSkillModel.Instance.mGameData.MartialGradeList[Grade];
		string result = Util.SetTextColor(martialGradeInfo.Color, mLanguageData.GetText("Name"));
		return result;
	}

	public string GetDesc()
	{
		return mLanguageData.GetText("Desc");
	}

	public string GetBattleBuffDesc()
	{
		return mLanguageData.GetText("BattleBuffDesc");
	}

	public string GetMovesText(int movesID, string key)
	{
		// The null-conditional returns null when there is no child entry for the move ID.
		return mLanguageData[movesID.ToString()]?.GetText(key);
	}

	public string GetGradeName()
	{
		return LocalizationManager.Instance.GetText(MartialSkillModel.Instance.mGameData.MartialGradeList[Grade].NameID);
	}

	public bool HasSpecialEffect()
	{
		if (AttackEffectList != null && AttackEffectList.Count > 0)
		{
			return true;
		}
		if (DefenceEffectList != null && DefenceEffectList.Count > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds one bulleted line per requirement group: property requirements, martial levels,
	/// knowledge levels, a practice-limit line, and then gender and nature lines, which appear only
	/// when not all five options are allowed. Returns string.Empty when nothing was appended, and
	/// the pooled builder is recycled in either case.
	/// </summary>
	public string GetRequirementsText()
	{
		StringBuilder stringBuilder = Util.GetStringBuilder();
		if (PropertyRequirements != null && PropertyRequirements.Count > 0)
		{
			List<PropertyRequirement> value;
			// Copies into a pooled list before sorting so the stored PropertyRequirements order
			// stays unchanged.
			using (ListPool<PropertyRequirement>.Block(out value))
			{
				value.AddRange(PropertyRequirements);
				MartialSkillModel.Instance.SortPropertyRequirements(value);
				stringBuilder.Append("·<indent=1em>");
				for (int i = 0; i < value.Count; i++)
				{
					PropertyRequirement propertyRequirement = value[i];
					string propertyName = CharacterModel.Instance.GetPropertyName(propertyRequirement.PropertyType);
					// Each entry is the property name, then the comparison text, then the value;
					// e.g. a requirement with value 30 ends in 30.
					stringBuilder.Append(propertyName).Append(((CompareType)propertyRequirement.CompareType).GetString())
						.Append(propertyRequirement.Value);
					// The full-width comma is placed between entries only, never after the last
					// one.
					if (i != value.Count - 1)
					{
						stringBuilder.Append("，");
					}
				}
				stringBuilder.Append("</indent>\n");
			}
		}
		if (PrerequisiteMap != null)
		{
			if (PrerequisiteMap.TryGetValue("MartialLevel", out var value2) && value2.DataMap.Count > 0)
			{
				stringBuilder.Append("·<indent=1em>");
				int num = 0;
				foreach (KeyValuePair<string, int> item in value2.DataMap)
				{
					// An unknown skill ID gives a null name, and Append writes nothing for it,
					// which leaves just the comparison and the level.
					string name = MartialSkillModel.Instance.GetSkillInfoByID(item.Key)?.GetName();
					stringBuilder.Append(name).Append(CompareType.GreaterOrEqual.GetString())
						.Append(item.Value);
					if (num != value2.DataMap.Count - 1)
					{
						stringBuilder.Append("，");
					}
					num++;
				}
				stringBuilder.Append("</indent>\n");
			}
			if (PrerequisiteMap.TryGetValue("KnowledgeLevel", out value2) && value2.DataMap.Count > 0)
			{
				stringBuilder.Append("·<indent=1em>");
				foreach (KeyValuePair<string, int> item2 in value2.DataMap)
				{
					string name2 = KnowledgeModel.Instance.GetKnowledgeInfoByID(item2.Key)?.GetName();
					// Knowledge IDs that resolve to no name are left out entirely, unlike in the
					// martial-level branch.
					if (name2 != null)
					{
						stringBuilder.Append(name2).Append(CompareType.GreaterOrEqual.GetString())
							.Append(item2.Value);
						stringBuilder.Append("，");
					}
				}
				stringBuilder.Append("</indent>\n");
			}
			if (PrerequisiteMap.TryGetValue("MartialLimit", out var value3) && value3.DataMap.Count > 0)
			{
				// The names are collected in a separate pooled builder, joined with 、, and
				// inserted into the localized PracticeLimit text.
				StringBuilder stringBuilder2 = Util.GetStringBuilder();
				foreach (KeyValuePair<string, int> item3 in value3.DataMap)
				{
					if (stringBuilder2.Length > 0)
					{
						stringBuilder2.Append("、");
					}
					MartialSkillInfo skillInfoByID = MartialSkillModel.Instance.GetSkillInfoByID(item3.Key);
					if (skillInfoByID != null)
					{
						stringBuilder2.Append(skillInfoByID.GetName());
					}
				}
				stringBuilder.AppendLine(LocalizationManager.Instance.FormatTextID(ConstText.PracticeLimit, stringBuilder2.ToString()));
				Util.RecycleStringBuiler(stringBuilder2);
			}
		}
		// When all five flags are set there is no restriction, so the line is skipped; any
		// narrower mask lists each matching gender index from 0 to 4 by its localized name.
		if (GenderFlag != (GenderRequirement.Male | GenderRequirement.Female | GenderRequirement.Animal | GenderRequirement.Eunuch | GenderRequirement.Robot))
		{
			StringBuilder stringBuilder3 = Util.GetStringBuilder();
			for (int j = 0; j < 5; j++)
			{
				if (GenderFlag.IsMatchGender(j))
				{
					if (stringBuilder3.Length > 0)
					{
						stringBuilder3.Append("、");
					}
					GenderTypeInfo genderTypeInfo = CharacterModel.Instance.GetGenderTypeInfo(j);
					stringBuilder3.Append(LocalizationManager.Instance.GetText(genderTypeInfo.NameID));
				}
			}
			stringBuilder.AppendFormat(LocalizationManager.Instance.GetText(ConstText.ExtraMartialRequirementFormat), stringBuilder3.ToString());
			stringBuilder.Append("\n");
			Util.RecycleStringBuiler(stringBuilder3);
		}
		// Follows the same scheme as the gender line, over the five nature indices.
		if (NatureFlag != (NatureRequirement.Frank | NatureRequirement.Sinister | NatureRequirement.Cunning | NatureRequirement.Cruel | NatureRequirement.Honest))
		{
			StringBuilder stringBuilder4 = Util.GetStringBuilder();
			for (int k = 0; k < 5; k++)
			{
				if (NatureFlag.IsMatchNature(k))
				{
					if (stringBuilder4.Length > 0)
					{
						stringBuilder4.Append("、");
					}
					CharacterNature characterNature = CharacterModel.Instance.GetCharacterNature(k);
					stringBuilder4.Append(LocalizationManager.Instance.GetText(characterNature.NameID));
				}
			}
			stringBuilder.AppendFormat(LocalizationManager.Instance.GetText(ConstText.ExtraMartialRequirementFormat), stringBuilder4.ToString());
			stringBuilder.Append("\n");
			Util.RecycleStringBuiler(stringBuilder4);
		}
		string result = string.Empty;
		if (stringBuilder.Length > 0)
		{
			result = stringBuilder.ToString();
		}
		Util.RecycleStringBuiler(stringBuilder);
		return result;
	}

	/// <summary>
	/// Produces one line per chokepoint, numbered from 1. Entries with requirements use text 1545
	/// with the number, MaxLevel and the joined requirements, and entries without use text 1544
	/// with the number and MaxLevel. E.g. MaxLevel 10 with two requirements followed by MaxLevel 20
	/// with none gives a 1545 line for "1" and 10, a newline, then a 1544 line for "2" and 20.
	/// </summary>
	public string GetChokepointText()
	{
		StringBuilder stringBuilder = Util.GetStringBuilder();
		StringBuilder stringBuilder2 = Util.GetStringBuilder();
		if (ChokepointInfos != null && ChokepointInfos.Count > 0)
		{
			for (int i = 0; i < ChokepointInfos.Count; i++)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append("\n");
				}
				MartialChokepointInfo martialChokepointInfo = ChokepointInfos[i];
				if (martialChokepointInfo.PropertyRequirements != null && martialChokepointInfo.PropertyRequirements.Count > 0)
				{
					for (int j = 0; j < martialChokepointInfo.PropertyRequirements.Count; j++)
					{
						if (stringBuilder2.Length > 0)
						{
							stringBuilder2.Append("，");
						}
						PropertyRequirement propertyRequirement = martialChokepointInfo.PropertyRequirements[j];
						string propertyName = CharacterModel.Instance.GetPropertyName(propertyRequirement.PropertyType);
						stringBuilder2.Append(propertyName).Append(((CompareType)propertyRequirement.CompareType).GetString())
							.Append(propertyRequirement.Value);
					}
					stringBuilder.AppendFormat(LocalizationManager.Instance.GetText("1545"), (i + 1).ToString(), martialChokepointInfo.MaxLevel, stringBuilder2.ToString());
					// Clearing the inner builder makes the next chokepoint's requirement list, and
					// its comma check, start empty.
					stringBuilder2.Clear();
				}
				else
				{
					stringBuilder.AppendFormat(LocalizationManager.Instance.GetText("1544"), (i + 1).ToString(), martialChokepointInfo.MaxLevel);
				}
			}
		}
		string result = stringBuilder.ToString();
		Util.RecycleStringBuiler(stringBuilder);
		Util.RecycleStringBuiler(stringBuilder2);
		return result;
	}

	/// <summary>
	/// Resets skillType's slot list to zeros (creating nine slots if none exists), then copies slot
	/// values from the first other entry met whose skill type is an attack type, up to the shorter
	/// list's length. E.g. if entry 3 is an attack type holding [5, 6, 0, ...], initialising type 7
	/// gives 7 the same values.
	/// </summary>
	public void InitCommonAnim(int skillType)
	{
		if (CommonAnimIDsMap == null)
		{
			CommonAnimIDsMap = new Dictionary<int, List<int>>();
		}
		if (!CommonAnimIDsMap.TryGetValue(skillType, out var value))
		{
			value = new List<int>();
			CommonAnimIDsMap[skillType] = value;
			for (int i = 0; i < 9; i++)
			{
				value.Add(0);
			}
		}
		else
		{
			for (int j = 0; j < value.Count; j++)
			{
				value[j] = 0;
			}
		}
		foreach (KeyValuePair<int, List<int>> item in CommonAnimIDsMap)
		{
			if (item.Key == skillType)
			{
				continue;
			}
			MartialSkillTypeInfo skillTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(item.Key);
			if (skillTypeInfo != null && skillTypeInfo.IsAttackType)
			{
				for (int k = 0; k < item.Value.Count && k < value.Count; k++)
				{
					value[k] = item.Value[k];
				}
				// Only one source is copied, so with several attack types the choice follows
				// dictionary enumeration order.
				break;
			}
		}
	}

	public bool HasAnimID(int skillType, AvatarAnimType animType)
	{
		if (CommonAnimIDsMap == null)
		{
			return false;
		}
		int num = (int)animType;
		if (CommonAnimIDsMap.TryGetValue(skillType, out var value) && num < value.Count)
		{
			// Slots filled by InitCommonAnim or SetAnimID start at 0, which counts as absent;
			// only a positive ID is treated as present.
			return value[num] > 0;
		}
		return false;
	}

	public int GetAnimID(int skillType, AvatarAnimType animType)
	{
		if (CommonAnimIDsMap == null)
		{
			return 0;
		}
		int num = (int)animType;
		// An unknown skill type or an out-of-range anim type returns 0, the same value an empty
		// slot holds.
		if (CommonAnimIDsMap.TryGetValue(skillType, out var value) && num < value.Count)
		{
			return value[num];
		}
		return 0;
	}

	public AvatarAnimInfo GetAnimInfo(int skillType, AvatarAnimType animType)
	{
		if (CommonAnimIDsMap == null || AnimInfoMap == null)
		{
			return null;
		}
		int num = (int)animType;
		// When no slot matches, ID 0 is still looked up in AnimInfoMap, so an entry stored under
		// ID 0 would be returned.
		int num2 = 0;
		if (CommonAnimIDsMap.TryGetValue(skillType, out var value) && num < value.Count)
		{
			num2 = value[num];
		}
		AnimInfoMap.TryGetValue(num2, out var value2);
		return value2;
	}

	/// <summary>
	/// Creates the nine-slot zero list the first time a skill type is used, then writes animID into
	/// the animType slot; unlike InitCommonAnim, it leaves the other slots as they are.
	/// </summary>
	public void SetAnimID(int skillType, AvatarAnimType animType, int animID)
	{
		if (CommonAnimIDsMap == null)
		{
			CommonAnimIDsMap = new Dictionary<int, List<int>>();
		}
		if (!CommonAnimIDsMap.TryGetValue(skillType, out var value))
		{
			value = new List<int>();
			for (int i = 0; i < 9; i++)
			{
				value.Add(0);
			}
			CommonAnimIDsMap[skillType] = value;
		}
		value[(int)animType] = animID;
	}

	public List<int> GetActiveMoves(int skillType)
	{
		List<int> result = null;
		if (ActiveMovesListMap != null)
		{
			ActiveMovesListMap.TryGetValue(skillType, out result);
		}
		return result;
	}

	public void AddAttackEffect()
	{
		if (AttackEffectList == null)
		{
			AttackEffectList = new List<AttackEffect>();
		}
		AttackEffect attackEffect = AttackEffect.Get();
		// The new ID is the last element's ID plus one, not the maximum: IDs [0, 1, 4] give 5.
		if (AttackEffectList.Count == 0)
		{
			attackEffect.ID = 0;
		}
		else
		{
			attackEffect.ID = AttackEffectList[AttackEffectList.Count - 1].ID + 1;
		}
		AttackEffectList.Add(attackEffect);
	}

	public void AddDefenceEffect()
	{
		if (DefenceEffectList == null)
		{
			DefenceEffectList = new List<DefenceEffect>();
		}
		DefenceEffect defenceEffect = DefenceEffect.Get();
		if (DefenceEffectList.Count == 0)
		{
			defenceEffect.ID = 0;
		}
		else
		{
			// Uses the same numbering as attack effects: the last element's ID plus one, or 0 for
			// an empty list.
			defenceEffect.ID = DefenceEffectList[DefenceEffectList.Count - 1].ID + 1;
		}
		DefenceEffectList.Add(defenceEffect);
	}

	public void RemoveAttackEffect(int idx)
	{
		// Removing the last effect sets the list to null, so HasSpecialEffect treats it as absent
		// and the next AddAttackEffect restarts IDs at 0.
		AttackEffectList.RemoveAt(idx);
		if (AttackEffectList.Count == 0)
		{
			AttackEffectList = null;
		}
	}

	public void RemoveDefenceEffect(int idx)
	{
		// Follows the same null-when-empty rule as RemoveAttackEffect.
		DefenceEffectList.RemoveAt(idx);
		if (DefenceEffectList.Count == 0)
		{
			DefenceEffectList = null;
		}
	}

	public void RemovePrerequisite(string key)
	{
		if (PrerequisiteMap != null)
		{
			PrerequisiteMap.Remove(key);
			// An emptied map becomes null, which the null check in GetRequirementsText then skips.
			if (PrerequisiteMap.Count == 0)
			{
				PrerequisiteMap = null;
			}
		}
	}

	/// <summary>
	/// Walks only the moves listed in ActiveMovesListMap and returns true if any of them reported a
	/// change.
	/// </summary>
	public bool UpdateFormualrID(string oldID, string newID)
	{
		bool result = false;
		foreach (KeyValuePair<int, List<int>> item in ActiveMovesListMap)
		{
			foreach (int item2 in item.Value)
			{
				MartialMoveInfo moveInfo = GetMoveInfo(item2);
				if (moveInfo.UpdateFormualrID(oldID, newID))
				{
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Renames in every move in MovesInfoMap, then replaces exact matches of oldID on attack and
	/// defence effects; returns true if anything changed.
	/// </summary>
	public bool UpdateModifierID(string oldID, string newID)
	{
		bool result = false;
		foreach (MartialMoveInfo value2 in MovesInfoMap.Values)
		{
			if (value2.UpdateModifierID(oldID, newID))
			{
				result = true;
			}
		}
		if (AttackEffectList != null)
		{
			foreach (AttackEffect attackEffect in AttackEffectList)
			{
				if (attackEffect.ModifierID != null && attackEffect.ModifierID.Equals(oldID))
				{
					attackEffect.ModifierID = newID;
					result = true;
				}
			}
		}
		if (DefenceEffectList != null)
		{
			foreach (DefenceEffect defenceEffect in DefenceEffectList)
			{
				if (defenceEffect.ModifierID != null && defenceEffect.ModifierID.Equals(oldID))
				{
					defenceEffect.ModifierID = newID;
					result = true;
				}
			}
		}
		return result;
	}

	public AvatarAnimInfo GetAnimInfo(int animID)
	{
		if (AnimInfoMap != null)
		{
			AnimInfoMap.TryGetValue(animID, out var value);
			return value;
		}
		return null;
	}

	public void GetAnimInfoList(List<AvatarAnimInfo> animList)
	{
		if (AnimInfoMap == null)
		{
			return;
		}
		// Appends to the caller's list without clearing it first.
		foreach (KeyValuePair<int, AvatarAnimInfo> item in AnimInfoMap)
		{
			AvatarAnimInfo value = item.Value;
			animList.Add(value);
		}
	}

	/// <summary>
	/// IDs start from 0 here, so the first anim gets ID 1; CopyAnim starts from 0 too, so a first copy
	/// also gets ID 1.
	/// </summary>
	public AvatarAnimInfo AddAnim()
	{
		AvatarAnimInfo avatarAnimInfo = new AvatarAnimInfo();
		avatarAnimInfo.Name = "";
		avatarAnimInfo.Properties = new Dictionary<string, int>();
		if (AnimInfoMap == null)
		{
			AnimInfoMap = new Dictionary<int, AvatarAnimInfo>();
		}
		// Gaps are not reused: existing keys {1, 4} give the new anim ID 5.
		int num = 0;
		foreach (KeyValuePair<int, AvatarAnimInfo> item in AnimInfoMap)
		{
			int key = item.Key;
			if (key > num)
			{
				num = key;
			}
		}
		avatarAnimInfo.ID = num + 1;
		AnimInfoMap.Add(avatarAnimInfo.ID, avatarAnimInfo);
		return avatarAnimInfo;
	}

	public AvatarAnimInfo CopyAnim(AvatarAnimInfo targetAnimInfo)
	{
		// The clone gets a new ID the same way AddAnim assigns one, so the source keeps its own
		// entry.
		AvatarAnimInfo avatarAnimInfo = targetAnimInfo.CloneObject(true);
		if (AnimInfoMap == null)
		{
			AnimInfoMap = new Dictionary<int, AvatarAnimInfo>();
		}
		int num = 0;
		foreach (KeyValuePair<int, AvatarAnimInfo> item in AnimInfoMap)
		{
			int key = item.Key;
			if (key > num)
			{
				num = key;
			}
		}
		avatarAnimInfo.ID = num + 1;
		AnimInfoMap.Add(avatarAnimInfo.ID, avatarAnimInfo);
		return avatarAnimInfo;
	}

	public MartialChokepointInfo GetChokepointInfo(int chokepointLevel)
	{
		// chokepointLevel is a zero-based index; values at or past Count give null.
		if (ChokepointInfos != null && ChokepointInfos.Count > chokepointLevel)
		{
			return ChokepointInfos[chokepointLevel];
		}
		return null;
	}

	public float GetKnowledgeFactor(Character character)
	{
		if (ImpactKnowledge != null)
		{
			return ImpactKnowledge.GetAdditionalFactor(character);
		}
		// 1 is the neutral multiplier used when the skill has no impact knowledge.
		return 1f;
	}

	/// <summary>
	/// Checks every trigger on the active moves and records the outcome in NeedFix; the first
	/// invalid trigger returns false at once, and having no active moves counts as valid.
	/// </summary>
	public bool ValidateTriggers()
	{
		if (ActiveMovesListMap == null || ActiveMovesListMap.Count == 0)
		{
			NeedFix = false;
			return true;
		}
		foreach (KeyValuePair<int, List<int>> item in ActiveMovesListMap)
		{
			foreach (int item2 in item.Value)
			{
				MartialMoveInfo moveInfo = GetMoveInfo(item2);
				// Missing moves and moves without triggers are skipped rather than treated as
				// invalid.
				if (moveInfo?.TriggerMap == null || moveInfo.TriggerMap.Count == 0)
				{
					continue;
				}
				foreach (KeyValuePair<string, Trigger> item3 in moveInfo.TriggerMap)
				{
					if (!item3.Value.Validate())
					{
						NeedFix = true;
						return false;
					}
				}
			}
		}
		NeedFix = false;
		return true;
	}
}

/*
 * Loads, serves, edits and saves martial skill definitions, and holds the battle arithmetic that
 * turns a move's raw damage into what a target actually takes. The IModel hooks fill the static
 * tables (mGameData, SpecialGameData, the basic-skill set) and the skill map mMartialInfoMap, then
 * layer mod skills and per-save collection data on top. Skill lookups go through that map, keyed
 * by skill ID, so the later hooks depend on earlier ones: AfterLoadGameData and AfterLoadUserData
 * resolve IDs against the map that LoadInfo fills. Editor methods add, clone, rename and save
 * skills, writing one folder per skill under the martial info path and fixing references in
 * character data. LoadExcelData is a separate static tool that rewrites the effect-config tables
 * of the game JSON from a chosen workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using Custom;
using Custom.Distribution;
using ExcelDataReader;
using LitJson;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Other code in this file reaches this model through
/// SingletonMonoBehaviour&lt;MartialSkillModel&gt;.Instance, for example as the target of the
/// auto-perform delegates.
/// </summary>
public class MartialSkillModel : ModelBase<MartialSkillModel>, IModel
{
	void IModel.InitModel(ILogService logService)
	{
		this.mLogService = logService;
		this.mName = "MartialSkill";
		// The comparer orders requirements by the SortId of each property's info in CharacterModel
		// rather than by enum value. It is built once here and reused by SortPropertyRequirements,
		// so that method must not run before InitModel, and CharacterModel must be able to answer
		// GetPropertyInfo when it does.
		this.m_PropertyRequirementComparison = delegate(PropertyRequirement a, PropertyRequirement b)
		{
			CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(a.PropertyType);
			CharacterProperty propertyInfo2 = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(b.PropertyType);
			return propertyInfo.SortId.CompareTo(propertyInfo2.SortId);
		};
		// A mod ID of zero in this event makes UnloadModGameData drop every mod-owned skill; a
		// nonzero ID drops only that mod's skills.
		EventDispatcher.AddListener<ulong>("UnloadModGameData", new Action<ulong>(this.UnloadModGameData));
	}

	void IModel.LoadGameData()
	{
		// A failed load is only logged and the method goes on, so the loop below reads
		// SkillTypeInfoMap from whatever mGameData the call left behind.
		if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<MartialSkillGameData>(GameDataType.MartialSkill, out this.mGameData))
		{
			this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
		}
		// SpecialGameData backs TryGetMartialSpecial and is written back by PackGameData and
		// SaveSpecialGameData.
		this.SpecialGameData = Singleton<DataManager>.Instance.Load<MartialSpecialGameData>("MartialSpecial", DataType.Game, null, 0UL, false);
		// The set is rebuilt from scratch on each call, one entry per skill type's basic skill;
		// IsBasicSkill, GetEquipSkillsMap and SortMartialList read it and would fail on null
		// before this runs.
		this.m_BasicSkillIds = new HashSet<string>();
		foreach (KeyValuePair<int, MartialSkillTypeInfo> keyValuePair in this.mGameData.SkillTypeInfoMap)
		{
			this.m_BasicSkillIds.Add(keyValuePair.Value.BasicSkill.ID);
		}
	}

	void IModel.LoadInfo()
	{
		this.LoadAllInfoFromApplicationPath();
	}

	/// <summary>
	/// Binds each move listed in AutoPerformCheckMap to a private method of this class, found by
	/// reflection under the pattern AutoPerformCheck_{0}_{1} filled with the skill key and move ID.
	/// For skill martial0 and move 3 that yields AutoPerformCheck_martial0_3 below. Renaming either
	/// the method or the skill breaks the binding: GetMethod returns null and CreateDelegate throws
	/// on a null method.
	/// </summary>
	void IModel.AfterLoadGameData()
	{
		Type type = typeof(MartialSkillModel);
		foreach (KeyValuePair<string, List<int>> keyValuePair in this.mGameData.AutoPerformCheckMap)
		{
			// The skill must already be in mMartialInfoMap (filled by LoadInfo); a missing skill
			// or move makes the calls below dereference null.
			MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(keyValuePair.Key);
			using (List<int>.Enumerator enumerator2 = keyValuePair.Value.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					int id = enumerator2.Current;
					MartialMoveInfo moveInfo = skillInfoByID.GetMoveInfo(id);
					string text = Singleton<LocalizationManager>.Instance.Format("AutoPerformCheck_{0}_{1}", keyValuePair.Key, id.ToString());
					MethodInfo method = type.GetMethod(text, BindingFlags.NonPublic | BindingFlags.Instance);
					// The delegate is bound to the singleton Instance rather than to this; the
					// check methods shown read only their arguments.
					moveInfo.SetAutoPerformCheckFunc((Func<BattleEntity, List<BattleEntity>, bool>)Delegate.CreateDelegate(typeof(Func<BattleEntity, List<BattleEntity>, bool>), SingletonMonoBehaviour<MartialSkillModel>.Instance, method));
				}
			}
		}
	}

	public override void PackGameData()
	{
		// The pack uses the same BuildPackData shape that LoadAllInfoFromApplicationPath reads
		// back, so the two must change together.
		BuildPackData<MartialSkillInfo> buildPackData = new BuildPackData<MartialSkillInfo>
		{
			DataMap = this.mMartialInfoMap,
			TextMap = new Dictionary<string, LanguageData>()
		};
		foreach (KeyValuePair<string, MartialSkillInfo> keyValuePair in this.mMartialInfoMap)
		{
			// Keys come from a dictionary, so Add never meets a duplicate here; each skill's text
			// is stored beside it under the same ID.
			buildPackData.TextMap.Add(keyValuePair.Key, keyValuePair.Value.GetLanguageData());
		}
		JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("Martial"), buildPackData, true, false, null);
		JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("MartialSpecial"), this.SpecialGameData, true, false, null);
	}

	public void LoadModGameData(ModInfo modInfo)
	{
		// A null mod is ignored rather than treated as the base game.
		if (modInfo == null)
		{
			return;
		}
		ValueTuple<DataType, ulong> dataTypeAndModID = ModManager.GetDataTypeAndModID(modInfo);
		DataType item = dataTypeAndModID.Item1;
		ulong item2 = dataTypeAndModID.Item2;
		// If GetModPaths yields null, LoadAllSkillInfo scans the mod's martial info folder itself.
		this.LoadAllSkillInfo(item, item2, modInfo.GetModPaths(this.mName));
	}

	int IModel.GetModFileCount(ModInfo modInfo)
	{
		ValueTuple<DataType, ulong> dataTypeAndModID = ModManager.GetDataTypeAndModID(modInfo);
		DataType item = dataTypeAndModID.Item1;
		ulong item2 = dataTypeAndModID.Item2;
		List<string> modPaths = modInfo.GetModPaths(this.mName);
		// The list GetModPaths returns is cleared and refilled in place with the mod's skill
		// folder names, so the count is the number of folders found, not the number of skills that
		// will load.
		modPaths.Clear();
		Singleton<DataManager>.Instance.GetAllDirName(ref modPaths, "Martial/MartialInfo/", item, -1, item2);
		return modPaths.Count;
	}

	public void UnloadModGameData(ulong modID)
	{
		List<string> list;
		// IDs are gathered first and removed after the loop because removing from a Dictionary
		// while enumerating it throws. Only skills with a nonzero ModID qualify, so base-game
		// skills always stay; modID 0 removes every mod skill, and, say, modID 7 removes only
		// skills whose ModID is 7.
		using (ListPool<string>.Block(out list))
		{
			foreach (KeyValuePair<string, MartialSkillInfo> keyValuePair in this.mMartialInfoMap)
			{
				MartialSkillInfo value = keyValuePair.Value;
				if (value.ModID > 0UL && (modID == 0UL || modID == value.ModID))
				{
					list.Add(value.ID);
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				string key = list[i];
				this.mMartialInfoMap.Remove(key);
			}
		}
	}

	void IModel.UnloadUserData()
	{
		// After this HasCollectMartial answers false, but CollectMartialSkill and
		// AfterLoadUserData read mUserData without a null check.
		this.mUserData = null;
	}

	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		// A null path, or a load that yields null, falls through to building fresh save data
		// below.
		if (path != null)
		{
			this.mUserData = Singleton<DataManager>.Instance.Load<MartialSkillUserData>(this.mName, DataType.User, path, 0UL, false);
			if (this.mUserData != null)
			{
				return;
			}
		}
		this.mUserData = new MartialSkillUserData
		{
			CollectedSkillMap = new Dictionary<string, bool>()
		};
		// A fresh save starts with each skill type's basic skill collected, then the configured
		// initial skills; indexer assignment lets the two lists overlap without throwing.
		foreach (KeyValuePair<int, MartialSkillTypeInfo> keyValuePair in this.mGameData.SkillTypeInfoMap)
		{
			this.mUserData.CollectedSkillMap[keyValuePair.Value.BasicSkill.ID] = true;
		}
		foreach (string key in this.mGameData.InitialMartialIDList)
		{
			this.mUserData.CollectedSkillMap[key] = true;
		}
	}

	void IModel.AfterLoadUserData()
	{
		List<string> list;
		using (ListPool<string>.Block(out list))
		{
			// Drops collected IDs that no longer resolve to a loaded skill, for example skills of
			// a mod that was unloaded. Keys are gathered first and removed after, since the map
			// cannot change while it is enumerated.
			foreach (KeyValuePair<string, bool> keyValuePair in this.mUserData.CollectedSkillMap)
			{
				MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(keyValuePair.Key);
				if (skillInfoByID == null)
				{
					list.Add(keyValuePair.Key);
				}
			}
			foreach (string key in list)
			{
				this.mUserData.CollectedSkillMap.Remove(key);
			}
		}
	}

	void IModel.SaveMod(ulong modID)
	{
		// Only skills whose ModID equals modID are written; see SaveAllMartialInfos.
		this.SaveAllMartialInfos(modID);
	}

	void IModel.SaveGame(string path)
	{
		Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path, 0UL, false);
	}

	public string GetMartialPropertyName(string key)
	{
		// The dictionary indexer throws KeyNotFoundException for a key not in
		// MartialPropertyNameMap.
		return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.MartialPropertyNameMap[key]);
	}

	public Dictionary<string, MartialSkillInfo> GetAllMartialSkillInfos()
	{
		// Returns the live map, not a copy; anything a caller adds or removes changes the model
		// directly.
		return this.mMartialInfoMap;
	}

	public MartialSkillInfo GetSkillInfoByID(string key)
	{
		// Null or empty keys return null without touching the map; an unknown key also returns
		// null through TryGetValue's default.
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		MartialSkillInfo result;
		this.mMartialInfoMap.TryGetValue(key, out result);
		return result;
	}

	public bool TryGetMoveInfo(string martialID, int moveID, out MartialMoveInfo moveInfo)
	{
		// False covers both a missing skill and a skill without that move; moveInfo is null in
		// either case.
		moveInfo = null;
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(martialID);
		if (skillInfoByID != null)
		{
			moveInfo = skillInfoByID.GetMoveInfo(moveID);
			return moveInfo != null;
		}
		return false;
	}

	public bool TryGetMartialSpecial(int id, out MartialSpecial martialSpecial)
	{
		// SpecialGameData is only set by LoadGameData, so this must not run before it.
		return this.SpecialGameData.DataMap.TryGetValue(id, out martialSpecial);
	}

	private void LoadSkillInfoByID(string key, DataType dataType = DataType.Game, ulong modID = 0UL)
	{
		// The file lives in a folder named after the skill and shares its name, e.g. key abc loads
		// Martial/MartialInfo/abc/abc.
		string path = "Martial/MartialInfo/" + key + "/" + key;
		MartialSkillInfo martialSkillInfo = Singleton<DataManager>.Instance.Load<MartialSkillInfo>(path, dataType, null, modID, false);
		// A file whose ModID differs from the requested modID is dropped without a warning; the
		// warning further down covers only a file that failed to load.
		if (martialSkillInfo != null && martialSkillInfo.ModID == modID)
		{
			// Without stored text the skill gets placeholder text: each MartialTexts value from
			// Name up to Count becomes a key whose value is its Chinese label followed by the
			// skill ID, and each move gets a child entry keyed by its ID with a numbered
			// placeholder name, the same layout AddMartialSkill and AddMoves produce.
			LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData(1, key, dataType, modID);
			if (languageData == null)
			{
				languageData = new LanguageData
				{
					ID = martialSkillInfo.ID,
					Type = 1,
					Map = new Dictionary<string, string>(),
					ChildMap = new Dictionary<string, LanguageData>()
				};
				for (MartialTexts martialTexts = MartialTexts.Name; martialTexts < MartialTexts.Count; martialTexts++)
				{
					languageData.Map.Add(EnumExtension.FastToString<MartialTexts>(martialTexts, (int)martialTexts), martialTexts.ToChinese() + martialSkillInfo.ID);
				}
				foreach (KeyValuePair<int, MartialMoveInfo> keyValuePair in martialSkillInfo.MovesInfoMap)
				{
					MartialMoveInfo value = keyValuePair.Value;
					LanguageData value2 = new LanguageData
					{
						ID = value.ID.ToString(),
						Map = new Dictionary<string, string>()
					};
					value2.SetText("Name", "招式名称" + value.ID);
					languageData.ChildMap[value.ID.ToString()] = value2;
				}
				Debug.LogWarning(string.Format("武功文本丢失:{0} {1}", modID, key));
			}
			martialSkillInfo.SetLanguageData(languageData);
			// Indexer assignment lets a later load with the same key replace an earlier entry, so
			// a mod folder can override a skill of the same ID.
			this.mMartialInfoMap[key] = martialSkillInfo;
			return;
		}
		if (martialSkillInfo == null)
		{
			Debug.LogWarning(string.Format("武功信息丢失:{0} {1}", modID, key));
		}
	}

	private void LoadAllSkillInfo(DataType dataType, ulong modID, List<string> pathList)
	{
		// With no list given, every directory under the martial info path for this data type and
		// mod is loaded; each directory name is taken as the skill key.
		if (pathList == null)
		{
			pathList = new List<string>();
			Singleton<DataManager>.Instance.GetAllDirName(ref pathList, "Martial/MartialInfo/", dataType, -1, modID);
		}
		for (int i = 0; i < pathList.Count; i++)
		{
			string key = pathList[i];
			this.LoadSkillInfoByID(key, dataType, modID);
		}
	}

	private void LoadAllInfoFromApplicationPath()
	{
		// Reads the single packed file PackGameData writes, rather than one file per skill.
		BuildPackData<MartialSkillInfo> buildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<MartialSkillInfo>>("Martial/MartialInfo/MartialInfo", DataType.Game, null, 0UL, false);
		if (buildPackData == null)
		{
			// On failure the method returns before touching mMartialInfoMap, which keeps its
			// current contents, initially an empty dictionary.
			this.mLogService.LogError(this.mName + "读取游戏数据失败。");
			return;
		}
		// The pack's own dictionary becomes the model's map, replacing whatever was loaded before,
		// including any mod skills.
		this.mMartialInfoMap = buildPackData.DataMap;
		foreach (KeyValuePair<string, MartialSkillInfo> keyValuePair in this.mMartialInfoMap)
		{
			LanguageData languageData;
			if (buildPackData.TextMap.TryGetValue(keyValuePair.Key, out languageData))
			{
				// Type is forced to 1, the same value LoadSkillInfoByID and AddMartialSkill give
				// skill text; skills without a text entry are left without language data set here.
				languageData.Type = 1;
				keyValuePair.Value.SetLanguageData(languageData);
			}
		}
		// Once each skill holds its text, the pack's text map is released; DataMap stays shared
		// with mMartialInfoMap.
		buildPackData.TextMap = null;
	}

	public MartialSkillTypeInfo GetSkillTypeInfo(int type)
	{
		// The indexer throws for a type missing from SkillTypeInfoMap.
		return this.mGameData.SkillTypeInfoMap[type];
	}

	public bool HasCollectMartial(string skillKey)
	{
		// Unlike CollectMartialSkill, this tolerates a null key and missing save data.
		return skillKey != null && this.mUserData != null && this.mUserData.CollectedSkillMap.ContainsKey(skillKey);
	}

	public bool CollectMartialSkill(string skillKey)
	{
		// Returns true only when an existing skill is newly added to the collection; empty keys,
		// unknown skills and already collected skills return false.
		if (string.IsNullOrEmpty(skillKey))
		{
			return false;
		}
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(skillKey);
		if (skillInfoByID == null)
		{
			return false;
		}
		if (!this.mUserData.CollectedSkillMap.ContainsKey(skillKey))
		{
			this.mUserData.CollectedSkillMap.Add(skillKey, true);
			DistributionChannel channel = DistributionManager.Instance.Channel;
			// Achievements are checked only when a distribution channel exists and reports InitOK,
			// and only on a new collection.
			if (channel != null && channel.InitOK)
			{
				// The count includes basic and initial skills from a fresh save. The test is
				// strictly greater: an entry with Amount 10 unlocks at the 11th collected skill,
				// and every threshold already passed is unlocked again on each later collection.
				int count = this.mUserData.CollectedSkillMap.Count;
				for (int i = 0; i < this.mGameData.CollectAchievementList.Count; i++)
				{
					MartialCollectAchievement martialCollectAchievement = this.mGameData.CollectAchievementList[i];
					if (count > martialCollectAchievement.Amount)
					{
						channel.UnlockAchievement(martialCollectAchievement.AchievementID, true);
					}
				}
			}
			return true;
		}
		return false;
	}

	public void GetSkillList(int type, List<string> list)
	{
		foreach (KeyValuePair<string, MartialSkillInfo> keyValuePair in this.mMartialInfoMap)
		{
			// Type -1 selects every skill. Matching keys are appended, so the caller must clear
			// the list if it wants only this result.
			if (type == -1 || keyValuePair.Value.TypeList.Contains(type))
			{
				list.Add(keyValuePair.Key);
			}
		}
	}

	public Dictionary<int, List<string>> GetEquipSkillsMap(List<string> skillIDList, int skillType)
	{
		// The result always has exactly one key, skillType, even when no skill matches.
		Dictionary<int, List<string>> dictionary = new Dictionary<int, List<string>>
		{
			{
				skillType,
				new List<string>()
			}
		};
		using (List<string>.Enumerator enumerator = skillIDList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string key = enumerator.Current;
				// Basic skills are left out. Each remaining ID must exist in the map, because its
				// TypeList is read without a null check.
				if (!this.IsBasicSkill(key))
				{
					MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(key);
					if (skillInfoByID.TypeList.Contains(skillType))
					{
						dictionary[skillType].Add(key);
					}
				}
			}
		}
		return dictionary;
	}

	public MartialSkillRankData GetSkillRankData(int rank)
	{
		// A rank past the end clamps to the last entry: with 5 entries, rank 9 returns entry 4. A
		// negative rank is not clamped and the array index throws.
		if (rank < this.mGameData.SkillRankDataArray.Length)
		{
			return this.mGameData.SkillRankDataArray[rank];
		}
		return this.mGameData.SkillRankDataArray[this.mGameData.SkillRankDataArray.Length - 1];
	}

	public string GetMoveIconName(int skillType, int grade)
	{
		// An out-of-range type falls back to row 0 and grade is capped at 4, so each icon row
		// needs at least five entries; negative values are not clamped.
		if (skillType >= this.mGameData.SkillIcons.Count)
		{
			skillType = 0;
		}
		if (grade > 4)
		{
			grade = 4;
		}
		return this.mGameData.SkillIcons[skillType][grade];
	}

	public string GetSkillRankName(int rank)
	{
		// Unlike GetSkillRankData, the rank is not clamped here.
		return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.SkillRankDataArray[rank].NameID);
	}

	public int GetTypeByEquipType(int equipType)
	{
		int result;
		// An equip type missing from WeaponSkillMap yields 0, int's default from TryGetValue.
		this.mGameData.WeaponSkillMap.TryGetValue(equipType, out result);
		return result;
	}

	public static int GetSkillRankByLevel(int level)
	{
		// Levels at or below zero map to rank 0; otherwise ranks step every 50 levels: 1 to 49
		// give 1, 50 gives 2, 499 gives 10, and MaxLevel 500 gives 11.
		if (level <= 0)
		{
			return 0;
		}
		return level / 50 + 1;
	}

	public bool IsBasicSkill(string skillID)
	{
		// m_BasicSkillIds is built in LoadGameData; calling before that throws on the null set.
		return this.m_BasicSkillIds.Contains(skillID);
	}

	public bool IsBasicSkill(MartialSkillInfo skillInfo)
	{
		return skillInfo != null && this.m_BasicSkillIds.Contains(skillInfo.ID);
	}

	public MartialSkillData GetDefaultBasicMartialSkill(int skillType)
	{
		return this.mGameData.SkillTypeInfoMap[skillType].BasicSkill;
	}

	/// <summary>
	/// Lets a defender with much more MP push damage back onto the attacker. Only the
	/// human-versus-human case with attack skill type 3 and checkReturnDamage set gets this far.
	/// </summary>
	public void ApplyForceReturn(BattleEntity self, BattleEntity target, bool checkReturnDamage)
	{
		if (!checkReturnDamage)
		{
			return;
		}
		if (!(self.Chr.IsHuman() && target.Chr.IsHuman()))
		{
			return;
		}
		if (self.CurrentAction.AtkMoveInfo.SkillType != 3)
		{
			return;
		}
		int currentValue = target.Chr.GetCurrentValue(CharacterPropertyType.MP);
		// MP is compared on different scales. Attacker MP 1000 gives 50, target MP 9000 gives 200,
		// so num is -150; a negative result means the target's MP outweighs the attacker's.
		int num = self.Chr.GetCurrentValue(CharacterPropertyType.MP) / 20 - currentValue / 45;
		if (num < 0)
		{
			int effectiveForceLevel = self.EffectiveForceLevel;
			int effectiveForceLevel2 = target.EffectiveForceLevel;
			// The attacker adds a random bonus in [0, level / 3), the upper bound excluded for
			// Unity's int Random.Range, and loses the roll when the total is still below the
			// target's force level. A level under 3 makes the range empty and the bonus 0.
			int num2 = effectiveForceLevel / 3;
			if (effectiveForceLevel + Random.Range(0, num2) < effectiveForceLevel2)
			{
				// The deficit becomes positive and the damage is four times it: -150 becomes 150
				// and 600 damage.
				num = -num;
				int damage = num * 4;
				for (int i = 0; i < 4; i++)
				{
					// The thresholds double from 200: 200, 400, 800, 1600. A deficit of 150 uses
					// message 0 and 500 uses message 2; at 1600 or more the i == 3 branch uses
					// message 4. The message varies but the damage does not, and in every case it
					// lands on self with target as its source.
					if ((float)num < 200f * Mathf.Pow(2f, (float)i))
					{
						string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.BattleForceDamage[i]);
						BattleManager.Instance.AppendBattleDesc(text);
						self.ReceiveDamage(target, damage, BattleDamageType.Return, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, DamageSourceType.Fanzhen);
						return;
					}
					if (i == 3)
					{
						string text2 = Singleton<LocalizationManager>.Instance.GetText(ConstText.BattleForceDamage[i + 1]);
						BattleManager.Instance.AppendBattleDesc(text2);
						self.ReceiveDamage(target, damage, BattleDamageType.Return, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, DamageSourceType.Fanzhen);
						return;
					}
				}
			}
		}
	}

	public float CalcDefDamageReduction(float def)
	{
		// Defence gives diminishing reduction: 0 gives 0, 1200 gives 0.5, 3600 gives 0.75, and no
		// finite positive value reaches 1.
		return def / (def + 1200f);
	}

	/// <summary>
	/// Applies one resolved hit to the target. Immunity states zero the damage first. With positive
	/// MoveDamage, non-Special moves pass through a multiplier chain, defence and MP absorption
	/// before delivery, then follow SP gain, drains, extra damage, damage return and MP loss.
	/// Without it, only a force-resist message may be written. RemoveModifierAfterDamage runs at
	/// the end of every path.
	/// </summary>
	public void DoDamage(BattleEntity attackEntity, BattleEntity targetEntity, BattleActionResultData resultData, string injuryID)
	{
		MartialSkillData atkMartialData = attackEntity.CurrentAction.AtkMartialData;
		MartialMoveInfo atkMoveInfo = attackEntity.CurrentAction.AtkMoveInfo;
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(atkMartialData.ID);
		float num = 1f;
		// Invulnerable blocks the whole hit, extra damages and drains included, because everything
		// else sits in the else branch; Special moves pass through all three immunity checks.
		if (targetEntity.Chr.IsStateEffective(ModifierState.Invulnerable) && !atkMoveInfo.CheckEffectType(MoveEffectType.Special))
		{
			resultData.PhysicalDamage = 0f;
			resultData.ForceDamage = 0f;
			BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneDamageText));
			EventDispatcher.Broadcast<int, string>("Battle.ShowNormalFloatingText", targetEntity.ID, "免疫");
		}
		else
		{
			if (targetEntity.Chr.IsStateEffective(ModifierState.AvoidPhysicalDamage) && !atkMoveInfo.CheckEffectType(MoveEffectType.Special))
			{
				// The floating text appears only if physical damage was actually blocked, but the
				// damage and its extra part are zeroed either way; the force check below mirrors
				// this.
				if (resultData.PhysicalDamage > 0f)
				{
					BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.GetText(ConstText.AvoidPhysicalDamage));
					EventDispatcher.Broadcast<int, string>("Battle.ShowNormalFloatingText", targetEntity.ID, "免疫外伤");
				}
				resultData.PhysicalDamage = 0f;
				resultData.ExtraWaigongDamage = 0f;
			}
			if (targetEntity.Chr.IsStateEffective(ModifierState.AvoidForceDamage) && !atkMoveInfo.CheckEffectType(MoveEffectType.Special))
			{
				if (resultData.ForceDamage > 0f)
				{
					BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.GetText(ConstText.AvoidForceDamage));
					EventDispatcher.Broadcast<int, string>("Battle.ShowNormalFloatingText", targetEntity.ID, "免疫内伤");
				}
				resultData.ForceDamage = 0f;
				resultData.ExtraNeigongDamage = 0f;
			}
			if (resultData.MoveDamage > 0f)
			{
				int currentValue = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.Huajin);
				MartialSkillTypeInfo skillTypeInfo = this.GetSkillTypeInfo(atkMoveInfo.SkillType);
				if (!atkMoveInfo.CheckEffectType(MoveEffectType.Special))
				{
					int rank = attackEntity.Chr.GetRank();
					int rank2 = targetEntity.Chr.GetRank();
					// num starts at 1 and each rank of difference adds 0.04: rank 5 against rank 3
					// gives 1.08.
					num += (float)(rank - rank2) * 0.04f;
					if (skillTypeInfo.RelateAttainment != -1)
					{
						int num2 = attackEntity.Chr.GetCurrentValue((CharacterPropertyType)skillTypeInfo.RelateAttainment) - targetEntity.Chr.GetCurrentValue((CharacterPropertyType)skillTypeInfo.RelateAttainment);
						// The attainment gap is clamped to [-50, 100] at 0.002 each, so it shifts
						// num by -0.10 to +0.20.
						num += (float)Mathf.Clamp(num2, -50, 100) * 0.002f;
					}
					int currentValue2 = attackEntity.Chr.GetCurrentValue(CharacterPropertyType.ForceAttainment);
					int currentValue3 = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.ForceAttainment);
					// The force attainment gap is clamped to ±100 at 0.001 each, so ±0.10. Traced:
					// a rank gap of +2 (0.08), a relevant attainment gap of +120 clamped to 100
					// (0.20) and a force gap of -30 (-0.03) give num = 1.25.
					num += (float)Mathf.Clamp(currentValue2 - currentValue3, -100, 100) * 0.001f;
					// From here physical (num3) and force (num4) multipliers diverge; the extra
					// factors and combo bonus add to num, while everything after multiplies.
					float num3 = num + resultData.ExtraWaigongDamageFactor;
					float num4 = num + resultData.ExtraNeigongDamageFactor;
					if (attackEntity.CurrentAction.IsComboEffecting)
					{
						float num5 = (float)attackEntity.Chr.GetCurrentValue(CharacterPropertyType.ComboDamage) * 0.01f;
						num3 += num5;
						num4 += num5;
					}
					// Each independent factor multiplies on its own: factors 0.1 and 0.2 give ×1.1
					// × 1.2 = ×1.32, not ×1.3.
					foreach (float num6 in resultData.IndependentWaigongDamageFactors)
					{
						num3 *= 1f + num6;
					}
					foreach (float num7 in resultData.IndependentNeigongDamageFactors)
					{
						num4 *= 1f + num7;
					}
					// More targets spread the hit: 1 target keeps ×1.0, 2 give ×0.85, 3 give
					// ×0.70, 4 or more ×0.55, and an empty target list is treated as 1.
					num3 *= 1.15f - 0.15f * (float)Mathf.Clamp(attackEntity.CurrentAction.Targets.Count, 1, 4);
					num4 *= 1.15f - 0.15f * (float)Mathf.Clamp(attackEntity.CurrentAction.Targets.Count, 1, 4);
					float num8 = 0f;
					if (skillTypeInfo.DamageProperty != -1)
					{
						// Damage properties are percentages summed into num8: the skill type's
						// property plus the feature's, applied together as one multiplier below.
						num8 += (float)attackEntity.Chr.GetCurrentValue((CharacterPropertyType)skillTypeInfo.DamageProperty) * 0.01f;
					}
					MartialSkillInfo atkMartialInfo = attackEntity.CurrentAction.AtkMartialInfo;
					MartialFeature martialFeature = this.mGameData.MartialFeatureList[atkMartialInfo.Feature];
					// The counter factor is looked up with the target's attack skill feature, so
					// the target must have one and it must exist in the map.
					MartialSkillData atkMartialSkill = targetEntity.Chr.GetAtkMartialSkill();
					MartialSkillInfo skillInfoByID2 = this.GetSkillInfoByID(atkMartialSkill.ID);
					if (martialFeature.DamageProperty != -1)
					{
						num8 += (float)attackEntity.Chr.GetCurrentValue((CharacterPropertyType)martialFeature.DamageProperty) * 0.01f;
					}
					num3 *= 1f + num8;
					num4 *= 1f + num8;
					float num9;
					if (martialFeature.DamageFactorMap.TryGetValue(skillInfoByID2.Feature, out num9))
					{
						num3 *= 1f + num9;
						num4 *= 1f + num9;
					}
					if (resultData.Result.CheckFlag(BattleActionResult.Critical))
					{
						float critHitDamage = attackEntity.GetCritHitDamage(resultData);
						num3 *= critHitDamage;
						num4 *= critHitDamage;
					}
					num3 *= resultData.AttackBodyPart.DamageFactor;
					num4 *= resultData.AttackBodyPart.DamageFactor;
					if (skillTypeInfo.IsAttackType && attackEntity.Chr.IsStateEffective(ModifierState.Disarm))
					{
						num3 *= 0.65f;
						num4 *= 0.65f;
					}
					// Floors keep the multipliers slightly positive, so heavy penalties shrink
					// damage to a hundredth instead of zeroing or negating it.
					if (num3 <= 0f)
					{
						num3 = 0.01f;
					}
					if (num4 <= 0f)
					{
						num4 = 0.01f;
					}
					resultData.PhysicalDamage *= num3;
					resultData.ForceDamage *= num4;
					// Flat ExtraDamage joins the larger of the two parts; a tie goes to physical.
					if (resultData.PhysicalDamage >= resultData.ForceDamage)
					{
						resultData.PhysicalDamage += resultData.ExtraDamage;
					}
					else
					{
						resultData.ForceDamage += resultData.ExtraDamage;
					}
					float num10 = (float)targetEntity.Chr.GetCurrentValue(CharacterPropertyType.Def);
					float num11 = (float)targetEntity.Chr.GetCurrentValue(CharacterPropertyType.ForceDef);
					// IgnoreDefence clears both defences; otherwise IgnoreDefenceFactor reduces
					// only physical defence: Def 1200 at factor 0.5 becomes 600, cutting reduction
					// from 0.5 to 600/1800 ≈ 0.33.
					if (attackEntity.Chr.IsStateEffective(ModifierState.IgnoreDefence))
					{
						num10 = 0f;
						num11 = 0f;
					}
					else if (resultData.IgnoreDefenceFactor > 0f)
					{
						num10 *= 1f - resultData.IgnoreDefenceFactor;
					}
					resultData.PhysicalDamage *= 1f - this.CalcDefDamageReduction(num10);
					resultData.ForceDamage *= 1f - this.CalcDefDamageReduction(num11);
					// Unless the attacker has Toujin or the hit sets IgnoreHuajing, the target's
					// MP absorbs part of each part: Item1 is what remains, Item2 is added to
					// HuajinDamage for the energy-block text further down.
					if (!attackEntity.Chr.IsStateEffective(ModifierState.Toujin) && !resultData.IgnoreHuajing)
					{
						ValueTuple<float, int> valueTuple = targetEntity.ReduceDamageByMP(resultData.PhysicalDamage);
						resultData.PhysicalDamage = valueTuple.Item1;
						resultData.HuajinDamage += valueTuple.Item2;
						valueTuple = targetEntity.ReduceDamageByMP(resultData.ForceDamage);
						resultData.ForceDamage = valueTuple.Item1;
						resultData.HuajinDamage += valueTuple.Item2;
					}
				}
				else
				{
					// num is still 1 on this path because every adjustment above is inside the
					// non-Special branch, so Special moves arrive here with their damage unchanged
					// and skip defence and MP absorption.
					resultData.PhysicalDamage *= num;
					resultData.ForceDamage *= num;
				}
				string text = string.Empty;
				// A move with its own HitDesc text replaces the parry, force-resist and severity
				// messages, and both parts are delivered even when zero.
				Dictionary<string, LanguageData> childMap = skillInfoByID.GetLanguageData().ChildMap;
				LanguageData languageData;
				if (childMap.TryGetValue(atkMoveInfo.ID.ToString(), out languageData))
				{
					text = languageData.GetText("HitDesc");
				}
				if (!string.IsNullOrEmpty(text))
				{
					BattleManager.Instance.AppendBattleDesc(text);
					if (!atkMoveInfo.CheckEffectType(MoveEffectType.Special))
					{
						resultData.PhysicalDamage = targetEntity.ReceiveMoveDamage(attackEntity, resultData.PhysicalDamage, BattleDamageType.WaiGong, injuryID, null);
						resultData.ForceDamage = targetEntity.ReceiveMoveDamage(attackEntity, resultData.ForceDamage, BattleDamageType.NeiGong, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, null);
					}
					else
					{
						resultData.PhysicalDamage = targetEntity.ReceiveMoveDamage(attackEntity, resultData.PhysicalDamage, BattleDamageType.Special, injuryID, null);
						resultData.ForceDamage = targetEntity.ReceiveMoveDamage(attackEntity, resultData.ForceDamage, BattleDamageType.Special, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, null);
					}
				}
				else
				{
					if (resultData.Result.CheckFlag(BattleActionResult.Parry))
					{
						BattleManager.Instance.AppendParryMsg(attackEntity, targetEntity);
					}
					if (resultData.PhysicalDamage > 0f)
					{
						resultData.PhysicalDamage = targetEntity.ReceiveMoveDamage(attackEntity, resultData.PhysicalDamage, atkMoveInfo.CheckEffectType(MoveEffectType.Special) ? BattleDamageType.Special : BattleDamageType.WaiGong, injuryID, delegate(int damage)
						{
							// The severity text is picked from the physical damage as a share of
							// max HP, 300 against 1000 giving 0.3, and is skipped on a parry or
							// when nothing got through.
							if (damage > 0 && !resultData.Result.CheckFlag(BattleActionResult.Parry))
							{
								int maxValue = targetEntity.Chr.GetMaxValue(CharacterPropertyType.HP);
								int descTextID = SingletonMonoBehaviour<BattleModel>.Instance.GetDamageTypeDesc(atkMoveInfo.DamageType, (double)resultData.PhysicalDamage * 1.0 / (double)maxValue);
								BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.GetText(descTextID));
							}
						});
					}
					if (resultData.Result.CheckFlag(BattleActionResult.ForceResist))
					{
						BattleManager.Instance.AppendForceResistMsg(attackEntity);
					}
					if (resultData.ForceDamage > 0f)
					{
						resultData.ForceDamage = targetEntity.ReceiveMoveDamage(attackEntity, resultData.ForceDamage, atkMoveInfo.CheckEffectType(MoveEffectType.Special) ? BattleDamageType.Special : BattleDamageType.NeiGong, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, delegate(int damage)
						{
							if (damage > 0 && !resultData.Result.CheckFlag(BattleActionResult.ForceResist))
							{
								BattleManager.Instance.AppendForceEffectMsg(attackEntity);
							}
						});
					}
				}
				// Each hit has a 25% chance to give the target 20 SP, capped at SPMax, unless
				// NotGainSP is in effect.
				if (!targetEntity.Chr.IsStateEffective(ModifierState.NotGainSP) && Random.value < 0.25f)
				{
					targetEntity.SP += 20f;
					if (targetEntity.SP >= SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax)
					{
						targetEntity.SP = SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax;
					}
				}
				// HP drain adds the move's HPRecover and the attacker's GainHP as percentages plus
				// GainHPFactor: 10 and 5 give 0.15, and MoveDamage 200 yields CeilToInt(30) = 30.
				// The text shows what RestoreHP returns, not the request.
				float num12 = ((float)atkMoveInfo.GetProperty(MartialMoveProperty.HPRecover) + (float)attackEntity.Chr.GetCurrentValue(CharacterPropertyType.GainHP)) * 0.01f + resultData.GainHPFactor;
				if (num12 > 0f && resultData.MoveDamage > 0f)
				{
					int num13 = Mathf.CeilToInt(resultData.MoveDamage * num12);
					num13 = attackEntity.RestoreHP(num13, false, false);
					if (num13 > 0)
					{
						attackEntity.AddBattleTextValue(BattleTextType.HealthDrain, num13);
					}
				}
				// MP drain follows the same pattern with GainMP and GainMPFactor only.
				float num14 = (float)attackEntity.Chr.GetCurrentValue(CharacterPropertyType.GainMP) * 0.01f + resultData.GainMPFactor;
				if (num14 > 0f && resultData.MoveDamage > 0f)
				{
					int num15 = Mathf.CeilToInt(resultData.MoveDamage * num14);
					num15 = attackEntity.RestoreMP(num15, false, false);
					if (num15 > 0)
					{
						attackEntity.AddBattleTextValue(BattleTextType.EnergyDrain, num15);
					}
				}
				if (resultData.ExtraWaigongDamage > 0f)
				{
					// Extra outer damage is cut by defence and absorbed by MP whatever
					// IgnoreDefence, Toujin or IgnoreHuajing say, and it is delivered as effect
					// damage, not move damage.
					float currentValue4 = (float)targetEntity.Chr.GetCurrentValue(CharacterPropertyType.Def);
					resultData.ExtraWaigongDamage *= 1f - this.CalcDefDamageReduction(currentValue4);
					ValueTuple<float, int> valueTuple = targetEntity.ReduceDamageByMP(resultData.ExtraWaigongDamage);
					resultData.HuajinDamage += valueTuple.Item2;
					resultData.ExtraWaigongDamage = targetEntity.ReceiveDamage(attackEntity, valueTuple.Item1, BattleDamageType.WaiGong, injuryID, DamageSourceType.Effect);
				}
				if (resultData.ExtraNeigongDamage > 0f)
				{
					float currentValue5 = (float)targetEntity.Chr.GetCurrentValue(CharacterPropertyType.ForceDef);
					resultData.ExtraNeigongDamage *= 1f - this.CalcDefDamageReduction(currentValue5);
					ValueTuple<float, int> valueTuple = targetEntity.ReduceDamageByMP(resultData.ExtraNeigongDamage);
					resultData.HuajinDamage += valueTuple.Item2;
					resultData.ExtraNeigongDamage = targetEntity.ReceiveDamage(attackEntity, valueTuple.Item1, BattleDamageType.NeiGong, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, DamageSourceType.Effect);
				}
				if (resultData.ExtraPoisonDamage > 0f)
				{
					int currentValue6 = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
					// Poison resist removes 0.1% per point: resist 300 leaves 70%, resist 1000
					// leaves nothing.
					resultData.ExtraPoisonDamage *= 1f - (float)currentValue6 * 0.001f;
					ValueTuple<float, int> valueTuple = targetEntity.ReduceDamageByMP(resultData.ExtraPoisonDamage);
					resultData.HuajinDamage += valueTuple.Item2;
					resultData.ExtraPoisonDamage = targetEntity.ReceiveDamage(attackEntity, valueTuple.Item1, BattleDamageType.Poison, injuryID, DamageSourceType.Effect);
				}
				if (resultData.ExtraSpecialDamage > 0f)
				{
					// Extra special damage skips defence, resist and MP absorption.
					resultData.ExtraSpecialDamage = targetEntity.ReceiveDamage(attackEntity, resultData.ExtraSpecialDamage, BattleDamageType.Special, injuryID, DamageSourceType.Effect);
				}
				int currentValue7 = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.DamageReturn);
				if (currentValue7 > 0 && resultData.MoveDamage > 0f && !attackEntity.Chr.IsStateEffective(ModifierState.AvoidDamageReturn))
				{
					// Damage return is a percentage of MoveDamage rounded up: 15 against 200 gives
					// 30, sent back to the attacker as inner-injury damage.
					int num17 = Mathf.CeilToInt((float)currentValue7 * resultData.MoveDamage * 0.01f);
					attackEntity.ReceiveDamage(targetEntity, num17, BattleDamageType.Return, SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, DamageSourceType.DamageReturn);
				}
				if (resultData.LostMP > 0)
				{
					targetEntity.ReduceMP(resultData.LostMP, true, true);
				}
				// HuajinDamage totals every MP absorption above, both from the move and from the
				// extra damage.
				if (resultData.HuajinDamage > 0)
				{
					targetEntity.AddBattleTextValue(BattleTextType.EnergyBlock, resultData.HuajinDamage);
					targetEntity.TriggerMPCostEvent(resultData.HuajinDamage);
				}
				if ((double)resultData.TotalDamage == 0.0)
				{
					BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.GetText("50079"));
				}
			}
			else if (resultData.Result.CheckFlag(BattleActionResult.ForceResist))
			{
				// Reached only when the hit had no move damage and was force-resisted: skill type
				// 7 draws a random line from one list, any other nonzero type from another, and
				// type 0 writes nothing.
				if (atkMoveInfo.SkillType == 7)
				{
					int num18 = Random.Range(0, ConstText.BattleHiddenForceDefence.Length);
					string text3 = Singleton<LocalizationManager>.Instance.GetText(ConstText.BattleHiddenForceDefence[num18]);
					BattleManager.Instance.AppendBattleDesc(text3);
				}
				else if (atkMoveInfo.SkillType != 0)
				{
					int num16 = Random.Range(0, ConstText.BattleForceDefence.Length);
					string text2 = Singleton<LocalizationManager>.Instance.GetText(ConstText.BattleForceDefence[num16]);
					BattleManager.Instance.AppendBattleDesc(text2);
				}
			}
		}
		// Runs on every path, including full invulnerability.
		targetEntity.Chr.RemoveModifierAfterDamage();
	}

	public int DoModifierDamage(BattleEntity targetEntity, Modifier modifier, float damage, BattleDamageType damageType, string injuryID, bool showMsg = true)
	{
		// Applies one tick of a modifier's damage. Outer damage meets Def and inner damage meets
		// ForceDef; other types meet poison resist only when the modifier is flagged Poison or the
		// type is Poison. A Poison-flagged modifier dealing outer damage therefore meets defence
		// only.
		ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
		switch (damageType)
		{
		case BattleDamageType.WaiGong:
		{
			int currentValue = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.Def);
			// Def 300 gives reduction 300/1500 = 0.2, so 100 damage becomes 80.
			damage *= 1f - this.CalcDefDamageReduction((float)currentValue);
			break;
		}
		case BattleDamageType.NeiGong:
		{
			int currentValue2 = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.ForceDef);
			damage *= 1f - this.CalcDefDamageReduction((float)currentValue2);
			break;
		}
		default:
			if (modifierInfoByID.HasFlag(ModifierFlags.Poison) || damageType == BattleDamageType.Poison)
			{
				int currentValue3 = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
				damage *= 1f - (float)currentValue3 * 0.001f;
			}
			break;
		}
		if (showMsg)
		{
			string text = modifierInfoByID.GetText("EffectDesc");
			// The effect text is written even when the tick ends up dealing nothing.
			if (text.Length > 0)
			{
				text = TextFormater.FormatText(TextFormater.InputTextType.Modifier, text, modifier, null, null);
				BattleManager.Instance.AppendBattleDesc(text);
			}
		}
		int result = 0;
		// Damage is rounded up before delivery; zero or negative damage calls nothing and returns
		// 0. With no attacker, null is passed as the source.
		if (damage > 0f)
		{
			result = targetEntity.ReceiveDamage(null, Mathf.Ceil(damage), damageType, injuryID, DamageSourceType.Modifier);
		}
		return result;
	}

	public int DoModifierMPDamage(BattleEntity targetEntity, Modifier modifier, float damage, bool showMsg = true)
	{
		// A dead target takes nothing and gets no message.
		if (!targetEntity.IsAlive)
		{
			return 0;
		}
		ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
		if (showMsg)
		{
			string text = modifierInfoByID.GetText("EffectDesc");
			if (text.Length > 0)
			{
				text = TextFormater.FormatText(TextFormater.InputTextType.Modifier, text, modifier, null, null);
				BattleManager.Instance.AppendBattleDesc(text);
			}
		}
		int result = 0;
		if (damage > 0f)
		{
			if (modifierInfoByID.HasFlag(ModifierFlags.Poison))
			{
				int currentValue = targetEntity.Chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
				// Poison-flagged MP drain is reduced 0.1% per resist point and rounded up: 50
				// against resist 200 gives 40.
				result = Mathf.CeilToInt(damage * (1f - (float)currentValue * 0.001f));
			}
			else
			{
				result = Mathf.CeilToInt(damage);
			}
			targetEntity.ReduceMP(result, true, true);
		}
		return result;
	}

	public void StealBuff(BattleEntity self, BattleEntity target, int count, BattleActionResultData resultData)
	{
		// -1 means no limit.
		if (count == -1)
		{
			count = int.MaxValue;
		}
		List<int> list;
		using (ListPool<int>.Block(out list))
		{
			target.Chr.GetModifierIDListWithFlag(ModifierFlags.IsBuff, list);
			if (list.Count == 0)
			{
				return;
			}
			// The buff list is shuffled, so when count is smaller than the number of buffs, which
			// ones are taken is random.
			list.RandomSort<int>();
			StringBuilder stringBuilder = Util.GetStringBuilder();
			string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.StealBuffText);
			foreach (int num in list)
			{
				Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(num);
				// IDs that no longer resolve to a modifier are skipped and do not use up the
				// count.
				if (modifier != null)
				{
					ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
					stringBuilder.AppendFormat(text, self.Chr.GetName(), target.Chr.GetName(), modifierInfoByID.GetText("Name"));
					// The thief gets the same modifier and stack count; a duration of 0 becomes 1,
					// so a stolen buff lasts at least one turn. It is added to self before being
					// removed from target.
					self.Chr.AddModifier(self.Chr.ID, modifierInfoByID.ID, self.CurrentTurn, (modifier.Duration == 0) ? 1 : modifier.Duration, modifier.Stack, resultData);
					target.Chr.RemoveModifier(modifier, modifierInfoByID, true);
					count--;
					if (count == 0)
					{
						break;
					}
				}
			}
			// All steal messages go out as a single battle line; the pooled StringBuilder is
			// returned after.
			BattleManager.Instance.AppendBattleDesc(stringBuilder.ToString());
			Util.RecycleStringBuiler(stringBuilder);
		}
	}

	public float CalcMoveDamage(int attack, float factor, float damageFactor)
	{
		// Damage grows linearly with attack times factor plus a flat base of 3: attack 500 at
		// factor 1.2 gives 600, then (6 + 3) × damageFactor 2 = 18. Zero attack still yields 3 ×
		// damageFactor.
		float num = (float)attack * factor;
		return (num * 0.01f + 3f) * damageFactor;
	}

	public int CalcMoveHealValue(int attack, float factor, float healFactor)
	{
		// Same formula as CalcMoveDamage, truncated toward zero: 8.9 becomes 8.
		float num = (float)attack * factor;
		float num2 = (num * 0.01f + 3f) * healFactor;
		return (int)num2;
	}

	public void SortPropertyRequirements(List<PropertyRequirement> list)
	{
		// Orders by CharacterModel's SortId through the comparer from InitModel, unlike the
		// enum-value order SaveMartialInfo stores.
		list.Sort(this.m_PropertyRequirementComparison);
	}

	public void SaveSpecialGameData()
	{
		Singleton<DataManager>.Instance.Save("MartialSpecial", this.SpecialGameData, DataType.Game, null, 0UL, false);
	}

	public void SaveMartialInfo(string martialID)
	{
		// An unknown ID passes null to the overload, which dereferences it.
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(martialID);
		this.SaveMartialInfo(skillInfoByID);
	}

	public void SaveMartialInfo(MartialSkillInfo martialSkillInfo)
	{
		// Normalizes the skill before writing: TypeList sorted, zero-valued move properties
		// dropped, triggers stamped with the skill's ModID, empty attack-type normal move lists
		// given a default move, move ID lists sorted, requirements ordered by enum value.
		martialSkillInfo.TypeList.Sort();
		foreach (KeyValuePair<int, MartialMoveInfo> keyValuePair in martialSkillInfo.MovesInfoMap)
		{
			List<string> list;
			// Zero-valued keys are collected first and removed after the loop, since Properties
			// cannot change while enumerated.
			using (ListPool<string>.Block(out list))
			{
				foreach (KeyValuePair<string, float> keyValuePair2 in keyValuePair.Value.Properties)
				{
					if (keyValuePair2.Value == 0f)
					{
						list.Add(keyValuePair2.Key);
					}
				}
				foreach (string key in list)
				{
					keyValuePair.Value.Properties.Remove(key);
				}
			}
			if (keyValuePair.Value.TriggerMap != null)
			{
				foreach (KeyValuePair<string, Trigger> keyValuePair3 in keyValuePair.Value.TriggerMap)
				{
					keyValuePair3.Value.ModID = martialSkillInfo.ModID;
				}
			}
		}
		using (Dictionary<int, List<int>>.Enumerator enumerator3 = martialSkillInfo.NormalMovesListMap.GetEnumerator())
		{
			while (enumerator3.MoveNext())
			{
				KeyValuePair<int, List<int>> keyValuePair4 = enumerator3.Current;
				List<int> value2 = keyValuePair4.Value;
				// An attack-type entry with no normal moves gets a default single-target move with
				// cast and counter distance 1. AddMoves looks the skill up by ID, so it must be in
				// the map. It adds to MovesInfoMap, whose loop has already finished, while this
				// loop walks NormalMovesListMap.
				if (value2.Count == 0)
				{
					MartialSkillTypeInfo skillTypeInfo = this.GetSkillTypeInfo(keyValuePair4.Key);
					if (skillTypeInfo.IsAttackType)
					{
						MartialMoveInfo martialMoveInfo = this.AddMoves(martialSkillInfo.ID, MartialMoveType.Normal);
						martialMoveInfo.MoveEffectType = MoveEffectType.Common;
						martialMoveInfo.SetProperty(MartialMoveProperty.CastAreaType, 0);
						martialMoveInfo.SetProperty(MartialMoveProperty.CastDistanceMin, 1);
						martialMoveInfo.SetProperty(MartialMoveProperty.CastDistanceMax, 1);
						martialMoveInfo.SetProperty(MartialMoveProperty.CounterDistanceMin, 1);
						martialMoveInfo.SetProperty(MartialMoveProperty.CounterDistanceMax, 1);
						martialMoveInfo.SetProperty(MartialMoveProperty.CastAreaRadius, 0);
						value2.Add(martialMoveInfo.ID);
					}
				}
				value2.Sort(delegate(int movesID1, int movesID2)
				{
					return movesID1.CompareTo(movesID2);
				});
			}
		}
		if (martialSkillInfo.PropertyRequirements != null && martialSkillInfo.PropertyRequirements.Count > 1)
		{
			// Stored order is the enum value of each property type, not the SortId order
			// SortPropertyRequirements uses; lists with fewer than two items are left alone.
			martialSkillInfo.PropertyRequirements.Sort(delegate(PropertyRequirement requirement1, PropertyRequirement requirement2)
			{
				int num = (int)requirement1.PropertyType;
				int value3 = (int)requirement2.PropertyType;
				return num.CompareTo(value3);
			});
		}
		// The ModID picks the data type, so a mod skill is written into its mod's folder and a
		// base skill into the game data.
		DataType dataType = ModManager.GetDataTypeByModID(martialSkillInfo.ModID);
		Singleton<DataManager>.Instance.Save("Martial/MartialInfo/" + martialSkillInfo.ID + "/" + martialSkillInfo.ID, martialSkillInfo, dataType, null, martialSkillInfo.ModID, false);
		LanguageData languageData = martialSkillInfo.GetLanguageData();
		if (languageData != null)
		{
			// Text is saved only when the skill has language data, under the skill's ID and ModID.
			Singleton<LocalizationManager>.Instance.SaveLanguageData(1, martialSkillInfo.ID, languageData, martialSkillInfo.ModID);
		}
	}

	public void SaveAllMartialInfos(ulong modID)
	{
		// modID 0 saves the base-game skills. SaveMartialInfo changes the skill's own collections
		// but not mMartialInfoMap, so this enumeration is not disturbed.
		foreach (KeyValuePair<string, MartialSkillInfo> keyValuePair in this.mMartialInfoMap)
		{
			MartialSkillInfo value = keyValuePair.Value;
			if (value.ModID == modID)
			{
				this.SaveMartialInfo(value);
			}
		}
	}

	public MartialSkillInfo AddMartialSkill(string ID, ulong modID)
	{
		// The new skill has empty move and type collections and is only in memory; it reaches disk
		// on the next SaveMartialInfo.
		MartialSkillInfo martialSkillInfo = new MartialSkillInfo
		{
			ID = ID,
			ModID = modID,
			TypeList = new List<int>(),
			NormalMovesListMap = new Dictionary<int, List<int>>(),
			ActiveMovesListMap = new Dictionary<int, List<int>>(),
			PassiveMovesListMap = new Dictionary<int, List<int>>(),
			MovesInfoMap = new Dictionary<int, MartialMoveInfo>(),
			Properties = new Dictionary<string, int>()
		};
		LanguageData languageData = new LanguageData
		{
			ID = martialSkillInfo.ID,
			Type = 1,
			Map = new Dictionary<string, string>(),
			ChildMap = new Dictionary<string, LanguageData>()
		};
		// Placeholder text uses the same layout as LoadSkillInfoByID: each MartialTexts label
		// followed by the skill ID.
		for (MartialTexts martialTexts = MartialTexts.Name; martialTexts < MartialTexts.Count; martialTexts++)
		{
			languageData.Map.Add(EnumExtension.FastToString<MartialTexts>(martialTexts, (int)martialTexts), martialTexts.ToChinese() + martialSkillInfo.ID);
		}
		martialSkillInfo.SetLanguageData(languageData);
		Array values = Enum.GetValues(typeof(GenderRequirement));
		// Every declared GenderRequirement and NatureRequirement value is ORed in, so a new skill
		// starts with all of their bits set.
		foreach (object obj in values)
		{
			GenderRequirement genderRequirement = (GenderRequirement)obj;
			martialSkillInfo.GenderFlag = (martialSkillInfo.GenderFlag | genderRequirement);
		}
		Array values2 = Enum.GetValues(typeof(NatureRequirement));
		foreach (object obj2 in values2)
		{
			NatureRequirement natureRequirement = (NatureRequirement)obj2;
			martialSkillInfo.NatureFlag = (martialSkillInfo.NatureFlag | natureRequirement);
		}
		// Add throws if the ID is already in the map.
		this.mMartialInfoMap.Add(martialSkillInfo.ID, martialSkillInfo);
		return martialSkillInfo;
	}

	/// <summary>
	/// Fills animation entries for each of types 3 to 7 that the skill has. Clip names are a
	/// prefix, an underscore and the lowercased animation type, the prefix being the skill's own ID
	/// when specialAnim is set or else that type's basic skill ID: basic skill xyz gives xyz_idle.
	/// Clips already present are skipped, so repeated calls add nothing twice.
	/// </summary>
	public void AddBasicAnims(string martialID, bool specialAnim)
	{
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(martialID);
		if (skillInfoByID != null)
		{
			if (skillInfoByID.AnimInfoMap == null)
			{
				skillInfoByID.AnimInfoMap = new Dictionary<int, AvatarAnimInfo>();
			}
			HashSet<string> block;
			using (HashSetPool<string>.Block(out block))
			{
				foreach (KeyValuePair<int, AvatarAnimInfo> keyValuePair in skillInfoByID.AnimInfoMap)
				{
					// The set holds only clip names present before this call; anims added below
					// are not put into it.
					block.Add(keyValuePair.Value.ClipName);
				}
				for (int i = 3; i < 8; i++)
				{
					if (skillInfoByID.TypeList.Contains(i))
					{
						MartialSkillInfo martialSkillInfo;
						if (specialAnim)
						{
							martialSkillInfo = skillInfoByID;
						}
						else
						{
							string basicMartialSkillID = this.GetBasicMartialSkillID(i);
							martialSkillInfo = this.GetSkillInfoByID(basicMartialSkillID);
						}
						MartialSkillTypeInfo skillTypeInfo = this.GetSkillTypeInfo(i);
						// Walks every AvatarAnimType value from Idle up to Leave inclusive.
						for (AvatarAnimType avatarAnimType = AvatarAnimType.Idle; avatarAnimType <= AvatarAnimType.Leave; avatarAnimType++)
						{
							string text;
							if (avatarAnimType == AvatarAnimType.Leave)
							{
								// Leave reuses the Idle clip name rather than a clip of its own.
								text = martialSkillInfo.ID + "_" + AvatarAnimType.Idle.ToString().ToLowerInvariant();
							}
							else
							{
								text = martialSkillInfo.ID + "_" + avatarAnimType.ToString().ToLowerInvariant();
							}
							if (!block.Contains(text))
							{
								AvatarAnimInfo avatarAnimInfo = skillInfoByID.AddAnim();
								avatarAnimInfo.Name = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", skillTypeInfo.GetName(), avatarAnimType.ToChinese());
								avatarAnimInfo.ClipName = text;
								if (avatarAnimType == AvatarAnimType.Idle)
								{
									// A newly added Idle clip also fills the Leave slot for this
									// type when none is set.
									if (!skillInfoByID.HasAnimID(i, AvatarAnimType.Leave))
									{
										skillInfoByID.SetAnimID(i, AvatarAnimType.Leave, avatarAnimInfo.ID);
									}
								}
								else if (avatarAnimType == AvatarAnimType.Leave)
								{
									// A Leave anim is never assigned to a slot here; continue
									// skips the assignment below.
									continue;
								}
								// Existing slot assignments are kept; only empty slots take the
								// new anim.
								if (!skillInfoByID.HasAnimID(i, avatarAnimType))
								{
									skillInfoByID.SetAnimID(i, avatarAnimType, avatarAnimInfo.ID);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Renames a skill, or deletes it when newID is null, and rewrites references in character
	/// info, other skills' prerequisites and character settings. Only data with the same ModID as
	/// the skill is touched. The skill must exist; the only false return is a newID already in use.
	/// </summary>
	public bool SetMartialID(string oldID, string newID)
	{
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(oldID);
		if (newID != null && this.GetSkillInfoByID(newID) != null)
		{
			return false;
		}
		if (newID != null)
		{
			// The object is renamed in place and saved under the new ID before the old entry and
			// folder are deleted, so the data is on disk under the new name first. Until then the
			// map holds it under both keys.
			skillInfoByID.ID = newID;
			skillInfoByID.GetLanguageData().ID = newID;
			this.mMartialInfoMap.Add(newID, skillInfoByID);
			this.SaveMartialInfo(newID);
		}
		// This removes the oldID key and folder; with a null newID it is a plain delete.
		this.DeleteMartialInfoByEditor(oldID);
		foreach (KeyValuePair<string, CharacterInfo> keyValuePair in SingletonMonoBehaviour<CharacterModel>.Instance.mChrInfoMap)
		{
			CharacterInfo value = keyValuePair.Value;
			if (value.ModID == skillInfoByID.ModID)
			{
				bool flag = false;
				ChrInfoMartial item;
				if (value.MartialSkillMap.TryGetValue(oldID, out item))
				{
					flag = true;
					value.MartialSkillMap.Remove(oldID);
					if (newID != null)
					{
						item.ID = newID;
						value.MartialSkillMap[newID] = item;
					}
				}
				// The pooled list is taken and returned by hand, cleared between the two equip
				// maps; changes are applied after each scan, since the maps cannot change during
				// enumeration.
				List<int> list = ListPool<int>.Get();
				foreach (KeyValuePair<int, string> keyValuePair2 in value.EquipMartialSkillMap)
				{
					if (keyValuePair2.Value.Equals(oldID))
					{
						flag = true;
						list.Add(keyValuePair2.Key);
					}
				}
				foreach (int key in list)
				{
					if (newID != null)
					{
						value.EquipMartialSkillMap[key] = newID;
					}
					else
					{
						value.EquipMartialSkillMap.Remove(key);
					}
				}
				list.Clear();
				if (value.SecondEquipMartialSkillMap != null)
				{
					foreach (KeyValuePair<int, string> keyValuePair3 in value.SecondEquipMartialSkillMap)
					{
						if (keyValuePair3.Value.Equals(oldID))
						{
							flag = true;
							list.Add(keyValuePair3.Key);
						}
					}
					foreach (int key2 in list)
					{
						if (newID != null)
						{
							value.SecondEquipMartialSkillMap[key2] = newID;
						}
						else
						{
							value.SecondEquipMartialSkillMap.Remove(key2);
						}
					}
				}
				ListPool<int>.Recycle(list);
				if (flag)
				{
					// A character is written back only if one of its three maps actually
					// referenced the skill.
					SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(value);
				}
			}
		}
		foreach (KeyValuePair<string, MartialSkillInfo> keyValuePair4 in this.mMartialInfoMap)
		{
			MartialSkillInfo value2 = keyValuePair4.Value;
			if (value2.ModID == skillInfoByID.ModID)
			{
				bool flag2 = false;
				if (value2.PrerequisiteMap != null)
				{
					SkillPrerequisite skillPrerequisite;
					// Prerequisites keyed MartialLevel and MartialLimit carry their value over to
					// the new ID, and an entry left empty is removed entirely.
					if (value2.PrerequisiteMap.TryGetValue("MartialLevel", out skillPrerequisite) && skillPrerequisite.DataMap != null && skillPrerequisite.DataMap.ContainsKey(oldID))
					{
						flag2 = true;
						if (newID != null)
						{
							skillPrerequisite.DataMap[newID] = skillPrerequisite.DataMap[oldID];
						}
						skillPrerequisite.DataMap.Remove(oldID);
						if (skillPrerequisite.DataMap.Count == 0)
						{
							value2.PrerequisiteMap.Remove("MartialLevel");
						}
					}
					if (value2.PrerequisiteMap.TryGetValue("MartialLimit", out skillPrerequisite) && skillPrerequisite.DataMap != null && skillPrerequisite.DataMap.ContainsKey(oldID))
					{
						flag2 = true;
						if (newID != null)
						{
							skillPrerequisite.DataMap[newID] = skillPrerequisite.DataMap[oldID];
						}
						skillPrerequisite.DataMap.Remove(oldID);
						if (skillPrerequisite.DataMap.Count == 0)
						{
							value2.PrerequisiteMap.Remove("MartialLimit");
						}
					}
				}
				if (flag2)
				{
					this.SaveMartialInfo(value2);
				}
			}
		}
		// Character settings are saved once, for the whole mod, after all maps are scanned.
		bool flag3 = false;
		foreach (Dictionary<string, CharacterSetting> dictionary in SingletonMonoBehaviour<CharacterModel>.Instance.mChrSettingMaps)
		{
			foreach (KeyValuePair<string, CharacterSetting> keyValuePair5 in dictionary)
			{
				CharacterSetting value3 = keyValuePair5.Value;
				if (value3.ModID == skillInfoByID.ModID)
				{
					int levelNum;
					if (value3.MartialSkillMap != null && value3.MartialSkillMap.TryGetValue(oldID, out levelNum))
					{
						flag3 = true;
						if (newID != null)
						{
							value3.MartialSkillMap[newID] = levelNum;
						}
						value3.MartialSkillMap.Remove(oldID);
						if (value3.MartialSkillMap.Count == 0)
						{
							// An emptied map becomes null rather than staying empty.
							value3.MartialSkillMap = null;
						}
					}
				}
			}
		}
		if (flag3)
		{
			SingletonMonoBehaviour<CharacterModel>.Instance.SaveAllChrSettings(skillInfoByID.ModID);
		}
		return true;
	}

	private void DeleteMartialInfoByEditor(string martialID)
	{
		// The skill must exist; a null lookup makes the ModID read throw. Its ModID picks which
		// data type's folder is deleted.
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(martialID);
		this.mMartialInfoMap.Remove(martialID);
		DataType dataType = ModManager.GetDataTypeByModID(skillInfoByID.ModID);
		Singleton<DataManager>.Instance.DeleteDir("Martial/MartialInfo/" + martialID, dataType, null, skillInfoByID.ModID);
	}

	public MartialMoveInfo AddMoves(string martialSkillID, MartialMoveType type)
	{
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(martialSkillID);
		if (skillInfoByID != null)
		{
			// IDs come from the skill's NextMovesID counter, post-incremented, so they only grow
			// and a deleted move's ID is not handed out again here.
			MartialMoveInfo martialMoveInfo = new MartialMoveInfo
			{
				ID = skillInfoByID.NextMovesID++,
				MovesType = type,
				RequiredChoke = 0,
				BodyParts = new List<int>()
			};
			LanguageData value = new LanguageData
			{
				ID = martialMoveInfo.ID.ToString(),
				Map = new Dictionary<string, string>()
			};
			value.SetText("Name", "招式名称" + martialMoveInfo.ID);
			// Only non-normal moves get a PerformInfo.
			if (type != MartialMoveType.Normal)
			{
				martialMoveInfo.PerformInfo = new PerformInfo();
			}
			// The placeholder name uses the same layout as LoadSkillInfoByID, keyed by the move's
			// ID.
			skillInfoByID.GetLanguageData().ChildMap[martialMoveInfo.ID.ToString()] = value;
			martialMoveInfo.AnimInfoID = 0;
			martialMoveInfo.Properties = new Dictionary<string, float>();
			// Every new move starts with a KnockbackOffset of 20 and no animation.
			martialMoveInfo.SetProperty(MartialMoveProperty.KnockbackOffset, 20);
			skillInfoByID.MovesInfoMap[martialMoveInfo.ID] = martialMoveInfo;
			return martialMoveInfo;
		}
		// Null means the skill ID was not found.
		return null;
	}

	/// <summary>
	/// Copies a move from the origin skill into martialSkillInfo, which may be a different skill.
	/// The copy takes the destination's next ID and ModID, and its text is copied from the origin's
	/// entry for the original move ID. Only MovesInfoMap and the text receive it, not any per-type
	/// move list. Null means the origin skill was not found.
	/// </summary>
	public MartialMoveInfo CloneMoves(MartialSkillInfo martialSkillInfo, string originMartialID, MartialMoveInfo originMoves)
	{
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(originMartialID);
		if (skillInfoByID != null)
		{
			MartialMoveInfo martialMoveInfo = Extension.CloneObject<MartialMoveInfo>(originMoves, true);
			if (martialMoveInfo.TriggerMap != null)
			{
				foreach (KeyValuePair<string, Trigger> keyValuePair in martialMoveInfo.TriggerMap)
				{
					keyValuePair.Value.ModID = martialSkillInfo.ModID;
				}
			}
			martialMoveInfo.ID = martialSkillInfo.NextMovesID++;
			LanguageData languageData = Extension.CloneObject<LanguageData>(skillInfoByID.GetLanguageData()[originMoves.ID.ToString()], true);
			languageData.ID = martialMoveInfo.ID.ToString();
			martialSkillInfo.GetLanguageData().ChildMap[martialMoveInfo.ID.ToString()] = languageData;
			martialSkillInfo.MovesInfoMap[martialMoveInfo.ID] = martialMoveInfo;
			return martialMoveInfo;
		}
		return null;
	}

	/// <summary>
	/// The skill is cloned without its private fields (false): every public field, collections and
	/// moves included, is copied deeply, so editing the clone's moves leaves the original alone. The
	/// one private field, the text, is then set to a deep copy of the source's text under the new ID.
	/// Add throws if targetID already exists.
	/// </summary>
	public MartialSkillInfo CloneMartial(MartialSkillInfo targetSkillInfo, string targetID, ulong modID)
	{
		MartialSkillInfo martialSkillInfo = Extension.CloneObject<MartialSkillInfo>(targetSkillInfo, false);
		// Every copied move's triggers are restamped with the new ModID, the same stamping
		// SaveMartialInfo and CloneMoves apply.
		if (martialSkillInfo.MovesInfoMap != null)
		{
			foreach (KeyValuePair<int, MartialMoveInfo> keyValuePair in martialSkillInfo.MovesInfoMap)
			{
				if (keyValuePair.Value.TriggerMap != null)
				{
					foreach (KeyValuePair<string, Trigger> keyValuePair2 in keyValuePair.Value.TriggerMap)
					{
						keyValuePair2.Value.ModID = modID;
					}
				}
			}
		}
		martialSkillInfo.ID = targetID;
		martialSkillInfo.ModID = modID;
		LanguageData languageData = Extension.CloneObject<LanguageData>(targetSkillInfo.GetLanguageData(), true);
		languageData.ID = targetID;
		martialSkillInfo.SetLanguageData(languageData);
		this.mMartialInfoMap.Add(martialSkillInfo.ID, martialSkillInfo);
		return martialSkillInfo;
	}

	public MartialMoveInfo GetMoves(string skillID, int movesID)
	{
		// Looks up by move ID; null when either skill or move is missing.
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(skillID);
		if (skillInfoByID != null)
		{
			MartialMoveInfo moveInfo = skillInfoByID.GetMoveInfo(movesID);
			return moveInfo;
		}
		return null;
	}

	public MartialMoveInfo GetMoves(string skillID, int skillType, int movesIndex)
	{
		MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(skillID);
		if (skillInfoByID != null)
		{
			// Looks up by position in the skill type's normal move list: index 0 is the lowest ID
			// after SaveMartialInfo sorts it. A missing type key throws, and only an index past
			// the end returns null.
			List<int> list = skillInfoByID.NormalMovesListMap[skillType];
			if (list.Count > movesIndex)
			{
				MartialMoveInfo moveInfo = skillInfoByID.GetMoveInfo(list[movesIndex]);
				return moveInfo;
			}
		}
		return null;
	}

	public void SetMovesLevel(string skillID, int movesIndex, int level)
	{
		// movesIndex goes to the two-argument GetMoves, so it is looked up as a move ID, not as a
		// position.
		MartialMoveInfo moves = this.GetMoves(skillID, movesIndex);
		if (moves != null)
		{
			moves.RequiredChoke = level;
		}
	}

	public void SetMovesProperty(string skillID, int movesID, string key, int value)
	{
		MartialMoveInfo moves = this.GetMoves(skillID, movesID);
		if (moves != null)
		{
			// Values are stored as floats; the int overload only converts.
			moves.Properties[key] = (float)value;
		}
	}

	public void SetMovesProperty(string skillID, int movesID, string key, float value)
	{
		MartialMoveInfo moves = this.GetMoves(skillID, movesID);
		if (moves != null)
		{
			moves.Properties[key] = value;
		}
	}

	public string GetBasicMartialSkillID(int skillType)
	{
		// The indexer throws for a type missing from SkillTypeInfoMap.
		return this.mGameData.SkillTypeInfoMap[skillType].BasicSkill.ID;
	}

	/// <summary>
	/// Basic skills sort first, then by Grade ascending, then by ID. Both skills must exist when
	/// neither or both are basic, because their Grade and ID are read without a null check.
	/// </summary>
	public int SortMartialList(string skillID1, string skillID2)
	{
		bool flag = this.IsBasicSkill(skillID1);
		bool flag2 = this.IsBasicSkill(skillID2);
		if (flag == flag2)
		{
			MartialSkillInfo skillInfoByID = this.GetSkillInfoByID(skillID1);
			MartialSkillInfo skillInfoByID2 = this.GetSkillInfoByID(skillID2);
			if (skillInfoByID.Grade != skillInfoByID2.Grade)
			{
				return skillInfoByID.Grade.CompareTo(skillInfoByID2.Grade);
			}
			return skillInfoByID.ID.CompareTo(skillInfoByID2.ID);
		}
		else
		{
			if (flag)
			{
				return -1;
			}
			return 1;
		}
	}

	public AttackEffectConfig GetEffectConfig(AttackEffectType effectType)
	{
		// The dictionary is keyed by the enum's int value, as LoadExcelData builds it; an
		// unconfigured type throws.
		return this.mGameData.AttackEffectConfigs[(int)effectType];
	}

	public DefenceEffectConfig GetEffectConfig(DefenceEffectType effectType)
	{
		return this.mGameData.DefenceEffectConfigs[(int)effectType];
	}

	public PerformEffectConfig GetPerformEffectConfig(PerformEffect effectType)
	{
		return this.mGameData.PerformEffectConfigs[(int)effectType];
	}

	public bool IsTriggerFlagMatched(AttackEffectType effectType, CombatEffectTriggerFlag triggerFlag)
	{
		AttackEffectConfig effectConfig = this.GetEffectConfig(effectType);
		// Exact equality, not a bit test: a config whose flag has more bits set than triggerFlag
		// does not match.
		return effectConfig.TriggerFlag == triggerFlag;
	}

	public bool IsTriggerFlagMatched(DefenceEffectType effectType, CombatEffectTriggerFlag triggerFlag)
	{
		DefenceEffectConfig effectConfig = this.GetEffectConfig(effectType);
		return effectConfig.TriggerFlag == triggerFlag;
	}

	private bool AutoPerformCheck_xiuluoyinshagong_7(BattleEntity self, List<BattleEntity> targets)
	{
		// The move is auto-performed only while the first target lacks the debuff-yinshahanqi
		// modifier; targets must hold at least one entry.
		BattleEntity battleEntity = targets[0];
		int num;
		return !battleEntity.Chr.TryGetFirstModifierID("debuff-yinshahanqi", out num);
	}

	private bool AutoPerformCheck_liangyicangfengjue_3(BattleEntity self, List<BattleEntity> targets)
	{
		// Auto-perform fires once HP is at or below 80% of max; the four checks below use the same
		// rule.
		ICharacterStat stat = self.Chr.GetStat(CharacterPropertyType.HP);
		return stat.CurrentValueNormalized <= 0.8f;
	}

	private bool AutoPerformCheck_martial0_3(BattleEntity self, List<BattleEntity> targets)
	{
		ICharacterStat stat = self.Chr.GetStat(CharacterPropertyType.HP);
		return stat.CurrentValueNormalized <= 0.8f;
	}

	private bool AutoPerformCheck_martial3_3(BattleEntity self, List<BattleEntity> targets)
	{
		ICharacterStat stat = self.Chr.GetStat(CharacterPropertyType.HP);
		return stat.CurrentValueNormalized <= 0.8f;
	}

	private bool AutoPerformCheck_martial4_3(BattleEntity self, List<BattleEntity> targets)
	{
		ICharacterStat stat = self.Chr.GetStat(CharacterPropertyType.HP);
		return stat.CurrentValueNormalized <= 0.8f;
	}

	private bool AutoPerformCheck_martial5_3(BattleEntity self, List<BattleEntity> targets)
	{
		ICharacterStat stat = self.Chr.GetStat(CharacterPropertyType.HP);
		return stat.CurrentValueNormalized <= 0.8f;
	}

	/// <summary>
	/// Editor-only import: starts from the current game JSON and rebuilds the attack, defence and
	/// perform effect tables from worksheets with matching names, other sheets being ignored. A
	/// table whose sheet is missing keeps its JSON value. Cancelling the file panel, an empty path,
	/// writes nothing.
	/// </summary>
	public static void LoadExcelData()
	{
		SingletonMonoBehaviour<GlobalManager>.Instance.RegisterJsonExporter();
		string text = FileUtil.ReadGameText("Game/MartialSkill.json");
		MartialSkillGameData martialSkillGameData = JsonMapper.ToObject<MartialSkillGameData>(text);
		string text2 = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
		if (text2.Length > 0)
		{
			using (FileStream fileStream = File.Open(text2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				using (IExcelDataReader excelDataReader = ExcelReaderFactory.CreateReader(fileStream, null))
				{
					do
					{
						if (excelDataReader.Name.Equals("攻击效果配置"))
						{
							// The first row of each sheet is skipped, and rows are read until the
							// first one with an empty first cell.
							excelDataReader.Read();
							martialSkillGameData.AttackEffectConfigs = new Dictionary<int, AttackEffectConfig>();
							martialSkillGameData.SortedAttackEffectTypes = new List<AttackEffectType>();
							while (excelDataReader.Read())
							{
								string @string = excelDataReader.GetString(0);
								if (string.IsNullOrEmpty(@string))
								{
									break;
								}
								AttackEffectConfig attackEffectConfig = new AttackEffectConfig();
								AttackEffectType key;
								// The parse result is ignored: an unknown name leaves the enum's
								// default value and overwrites that slot while adding it to the
								// sorted list again.
								Enum.TryParse<AttackEffectType>(@string, out key);
								martialSkillGameData.AttackEffectConfigs[(int)key] = attackEffectConfig;
								martialSkillGameData.SortedAttackEffectTypes.Add(key);
								// Cells are read at fixed column positions; a bad number or bool
								// throws, which aborts the import before anything is written.
								attackEffectConfig.SortID = int.Parse(excelDataReader.GetValue(1).ToString());
								attackEffectConfig.ValueDesc = ((excelDataReader.GetValue(2) != null) ? excelDataReader.GetValue(2).ToString() : null);
								attackEffectConfig.EditModifier = bool.Parse(excelDataReader.GetValue(3).ToString());
								attackEffectConfig.EditStack = bool.Parse(excelDataReader.GetValue(4).ToString());
								attackEffectConfig.EditDamageMultiplier = bool.Parse(excelDataReader.GetValue(5).ToString());
								attackEffectConfig.IsFactorValue = bool.Parse(excelDataReader.GetValue(6).ToString());
								attackEffectConfig.IsDamageActionRequired = bool.Parse(excelDataReader.GetValue(7).ToString());
								attackEffectConfig.RequireTarget = bool.Parse(excelDataReader.GetValue(8).ToString());
								attackEffectConfig.MinInt = int.Parse(excelDataReader.GetValue(9).ToString());
								attackEffectConfig.MaxInt = int.Parse(excelDataReader.GetValue(10).ToString());
								attackEffectConfig.MinFloat = float.Parse(excelDataReader.GetValue(11).ToString());
								attackEffectConfig.MaxFloat = float.Parse(excelDataReader.GetValue(12).ToString());
								attackEffectConfig.RequireAttackTriggerType = (AttackEffectTriggerTypeFlag)int.Parse(excelDataReader.GetValue(13).ToString());
								attackEffectConfig.Comment = excelDataReader.GetValue(14).ToString();
								// Exclusive actions are pipe-separated integers: 1|4 gives two
								// entries; an empty cell leaves the list null.
								string string2 = Convert.ToString(excelDataReader.GetValue(15));
								if (!string.IsNullOrEmpty(string2))
								{
									attackEffectConfig.ExclusiveActions = new List<BattleActionType>();
									string[] array = string2.Split(new char[]
									{
										'|'
									});
									foreach (string s in array)
									{
										attackEffectConfig.ExclusiveActions.Add((BattleActionType)int.Parse(s));
									}
								}
								attackEffectConfig.TriggerFlag = (CombatEffectTriggerFlag)int.Parse(excelDataReader.GetValue(16).ToString());
							}
						}
						else if (excelDataReader.Name.Equals("防御效果配置"))
						{
							excelDataReader.Read();
							martialSkillGameData.DefenceEffectConfigs = new Dictionary<int, DefenceEffectConfig>();
							martialSkillGameData.SortedDefenceEffectTypes = new List<DefenceEffectType>();
							while (excelDataReader.Read())
							{
								string string3 = excelDataReader.GetString(0);
								if (string.IsNullOrEmpty(string3))
								{
									break;
								}
								DefenceEffectConfig defenceEffectConfig = new DefenceEffectConfig();
								DefenceEffectType key2;
								Enum.TryParse<DefenceEffectType>(string3, out key2);
								martialSkillGameData.DefenceEffectConfigs[(int)key2] = defenceEffectConfig;
								martialSkillGameData.SortedDefenceEffectTypes.Add(key2);
								defenceEffectConfig.SortID = int.Parse(excelDataReader.GetValue(1).ToString());
								defenceEffectConfig.ValueDesc = ((excelDataReader.GetValue(2) != null) ? excelDataReader.GetValue(2).ToString() : null);
								defenceEffectConfig.EditModifier = bool.Parse(excelDataReader.GetValue(3).ToString());
								defenceEffectConfig.EditStack = bool.Parse(excelDataReader.GetValue(4).ToString());
								defenceEffectConfig.IsFactorValue = bool.Parse(excelDataReader.GetValue(5).ToString());
								defenceEffectConfig.CheckRealDamage = bool.Parse(excelDataReader.GetValue(6).ToString());
								defenceEffectConfig.ShowDamageTypeEdit = bool.Parse(excelDataReader.GetValue(7).ToString());
								defenceEffectConfig.MinInt = int.Parse(excelDataReader.GetValue(8).ToString());
								defenceEffectConfig.MaxInt = int.Parse(excelDataReader.GetValue(9).ToString());
								defenceEffectConfig.MinFloat = float.Parse(excelDataReader.GetValue(10).ToString());
								defenceEffectConfig.MaxFloat = float.Parse(excelDataReader.GetValue(11).ToString());
								defenceEffectConfig.Comment = excelDataReader.GetValue(12).ToString();
								// Trigger types use the same pipe-separated form as the attack
								// sheet's exclusive actions.
								string string4 = Convert.ToString(excelDataReader.GetValue(13));
								if (!string.IsNullOrEmpty(string4))
								{
									defenceEffectConfig.RequireDefenceTriggerType = new List<DefenceEffectTriggerType>();
									string[] array2 = string4.Split(new char[]
									{
										'|'
									});
									foreach (string s2 in array2)
									{
										defenceEffectConfig.RequireDefenceTriggerType.Add((DefenceEffectTriggerType)int.Parse(s2));
									}
								}
								defenceEffectConfig.TriggerFlag = (CombatEffectTriggerFlag)int.Parse(excelDataReader.GetValue(14).ToString());
							}
						}
						else if (excelDataReader.Name.Equals("招式效果配置"))
						{
							excelDataReader.Read();
							martialSkillGameData.PerformEffectConfigs = new Dictionary<int, PerformEffectConfig>();
							martialSkillGameData.SortedPerformEffectTypes = new List<PerformEffect>();
							while (excelDataReader.Read())
							{
								string string5 = excelDataReader.GetString(0);
								if (string.IsNullOrEmpty(string5))
								{
									break;
								}
								PerformEffectConfig performEffectConfig = new PerformEffectConfig();
								PerformEffect performEffect;
								Enum.TryParse<PerformEffect>(string5, out performEffect);
								// The perform sheet adds to the sorted list before the dictionary,
								// the reverse of the other two sheets; the result is the same.
								martialSkillGameData.SortedPerformEffectTypes.Add(performEffect);
								martialSkillGameData.PerformEffectConfigs[(int)performEffect] = performEffectConfig;
								performEffectConfig.SortId = int.Parse(excelDataReader.GetValue(1).ToString());
								performEffectConfig.Name = excelDataReader.GetValue(2).ToString();
								performEffectConfig.Desc = excelDataReader.GetValue(3).ToString();
								performEffectConfig.ValueDesc = ((excelDataReader.GetValue(4) != null) ? excelDataReader.GetValue(4).ToString() : null);
								performEffectConfig.IsFactorValue = bool.Parse(excelDataReader.GetValue(5).ToString());
								performEffectConfig.MinInt = int.Parse(excelDataReader.GetValue(6).ToString());
								performEffectConfig.MaxInt = int.Parse(excelDataReader.GetValue(7).ToString());
								performEffectConfig.MinFloat = float.Parse(excelDataReader.GetValue(8).ToString());
								performEffectConfig.MaxFloat = float.Parse(excelDataReader.GetValue(9).ToString());
								performEffectConfig.RequireTarget = bool.Parse(excelDataReader.GetValue(10).ToString());
								performEffectConfig.RequireTriggerType = (AttackEffectTriggerTypeFlag)int.Parse(excelDataReader.GetValue(11).ToString());
							}
						}
					}
					while (excelDataReader.NextResult());
				}
			}
			// Only the file at the end is rewritten; configs already in memory in mGameData are
			// not refreshed.
			JsonMapper.ToJson(FileUtil.GameDataDir + "Game/MartialSkill.json", martialSkillGameData, false, true, null);
		}
	}

	/// <summary>
	/// Keyed by skill ID and holding base and mod skills together, each skill's ModID telling them
	/// apart.
	/// </summary>
	private Dictionary<string, MartialSkillInfo> mMartialInfoMap = new Dictionary<string, MartialSkillInfo>();

	public static int NextEffectID = 1;

	private const string MartialInfoPath = "Martial/MartialInfo/";

	private ILogService mLogService;

	/// <summary>
	/// Reaches rank 11 through GetSkillRankByLevel.
	/// </summary>
	public const int MaxLevel = 500;

	/// <summary>
	/// Null after UnloadUserData until LoadUserData runs again.
	/// </summary>
	public MartialSkillUserData mUserData;

	public MartialSkillGameData mGameData;

	public MartialSpecialGameData SpecialGameData;

	/// <summary>
	/// Set in InitModel; SortPropertyRequirements fails on null before then.
	/// </summary>
	private Comparison<PropertyRequirement> m_PropertyRequirementComparison;

	/// <summary>
	/// Null until LoadGameData fills it with each skill type's basic skill ID.
	/// </summary>
	private HashSet<string> m_BasicSkillIds;
}

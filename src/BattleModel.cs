/*
 * Keeps the battle state in one model: the static battle game data, the per-save user data, and
 * maps keyed by mod ID. Those maps hold each mod's extra formations and actions and its
 * terrain-effect templates with their localization trees, and entry 0 holds the base set. The
 * IModel hooks drive the lifecycle: InitModel creates the maps and subscribes to unload events,
 * LoadGameData and LoadInfo fill the base data, LoadModGameData adds a mod, and SaveMod writes one
 * back. Loading, cloning and removing templates update the template map and the language map
 * together, so each template stays linked to its LanguageData child. The other methods are lookups
 * and small mappings used during battle.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using LitJson;
using UnityEngine;

public class BattleModel : ModelBase<BattleModel>, IModel
{
  private ILogService mLogService;
  public BattleGameData mGameData;
  public BattleUserData mUserData;
  /// <summary>
  /// Per-mod formations and actions keyed by mod ID. LoadModGameData fills it, and AddFormation and
  /// AddModAction create entries on demand.
  /// </summary>
  public Dictionary<ulong, ModBattleData> ModBattleDataMap;
  /// <summary>
  /// Terrain-effect template sets keyed by mod ID. Entry 0 is loaded by LoadInfo and survives
  /// UnloadModGameData(0).
  /// </summary>
  public Dictionary<ulong, TerrainEffectTemplateData> TerrainEffectTemplateDataMap;
  public const int MaxDefenderCount = 15;
  /// <summary>
  /// Per-mod root LanguageData whose ChildMap holds one entry per template, keyed by the template
  /// ID as a string. It is kept keyed by the same mods as TerrainEffectTemplateDataMap.
  /// </summary>
  private Dictionary<ulong, LanguageData> TerrainEffectLanguageDataMap;

  void IModel.InitModel(ILogService logService)
  {
    this.mLogService = logService;
    this.mName = "Battle";
    this.ModBattleDataMap = new Dictionary<ulong, ModBattleData>();
    this.TerrainEffectTemplateDataMap = new Dictionary<ulong, TerrainEffectTemplateData>();
    this.TerrainEffectLanguageDataMap = new Dictionary<ulong, LanguageData>();
    // The global UnloadModGameData event is routed to the private handler below, which reads the
    // maps created just above.
    EventDispatcher.AddListener<ulong>("UnloadModGameData", (Action<ulong>) (modID => this.UnloadModGameData(modID)));
  }

  void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
  {
    // Saved data is loaded only when a path is given. A null path goes straight to the default
    // setup.
    if (path != null)
      this.mUserData = Singleton<DataManager>.Instance.Load<BattleUserData>("BattleData", DataType.User, path);
    // Loaded data is kept as is. The defaults below are built only when there was no path or Load
    // returned null.
    if (this.mUserData != null)
      return;
    this.mUserData = new BattleUserData()
    {
      TravelerPosList = new List<Vector2Int>(),
      DefenderPosList = new List<Vector2Int>()
    };
    // Reads entries 0 to 4 of mEntityDoublePosList, so that list needs at least five items. Each x
    // is negated before the doubled-to-axial conversion; for example, doubled (2, 1) becomes (-2,
    // 1). DefenderPosList is left empty.
    for (int index = 0; index < 5; ++index)
    {
      Vector2Int entityDoublePos = BattleManager.Instance.mEntityDoublePosList[index];
      Vector2Int doubledCoords = new Vector2Int(-entityDoublePos.x, entityDoublePos.y);
      Vector2Int vector2Int = BattleManager.Instance.mGrid.DoubledCoord2Axial(doubledCoords);
      this.mUserData.TravelerPosList.Add(vector2Int);
    }
  }

  void IModel.AfterLoadUserData()
  {
  }

  void IModel.LoadGameData()
  {
    // On failure an error is logged and nothing else happens. The lookups below use mGameData
    // without null checks, so they require a successful load.
    if (SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<BattleGameData>(GameDataType.Battle, out this.mGameData))
      return;
    this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
  }

  /// <summary>
  /// Loads the base terrain-effect templates under mod ID 0.
  /// </summary>
  void IModel.LoadInfo() => this.LoadTerrainEffectTemplateData(0UL);

  public override void PackGameData()
  {
    // Both writes use the indexer on entry 0, so the base template set and its language tree must
    // already be loaded, or KeyNotFoundException is thrown.
    JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("TerrainEffect"), (object) this.TerrainEffectTemplateDataMap[0UL], true, false);
    JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("TerrainEffectLocalization"), (object) this.TerrainEffectLanguageDataMap[0UL], true, false);
  }

  void IModel.AfterLoadGameData()
  {
  }

  void IModel.UnloadUserData() => this.mUserData = (BattleUserData) null;

  void IModel.SaveGame(string path)
  {
    Singleton<DataManager>.Instance.Save("BattleData", (object) this.mUserData, DataType.User, path);
  }

  public void LoadModGameData(ModInfo modInfo)
  {
    // Resolves where the mod's data is stored and its numeric ID. Both are used for the battle
    // data and the terrain-effect templates.
    ValueTuple<DataType, ulong> modDataTypeAndModId = Custom.Distribution.ModManager.GetDataTypeAndModID(modInfo);
    DataType type = modDataTypeAndModId.Item1;
    ulong id = modDataTypeAndModId.Item2;
    ModBattleData modBattleData = Singleton<DataManager>.Instance.Load<ModBattleData>(this.mName, type, modID: id);
    // A missing file leaves any existing entry for this ID untouched, and the templates are still
    // loaded below.
    if (modBattleData != null)
      this.ModBattleDataMap[id] = modBattleData;
    this.LoadTerrainEffectTemplateData(id);
  }

  /// <summary>
  /// ID 0 clears the data of every mod but puts the base terrain-effect entries back. Any other ID
  /// removes only that mod's entries, and an absent ID is a no-op.
  /// </summary>
  private void UnloadModGameData(ulong modID)
  {
    if (modID == 0UL)
    {
      this.ModBattleDataMap.Clear();
      // Entry 0 is read with the indexer, so it must exist in both maps or this throws before
      // anything is cleared.
      TerrainEffectTemplateData templateDataMap = this.TerrainEffectTemplateDataMap[0UL];
      LanguageData languageDataMap = this.TerrainEffectLanguageDataMap[0UL];
      this.TerrainEffectTemplateDataMap.Clear();
      this.TerrainEffectLanguageDataMap.Clear();
      this.TerrainEffectTemplateDataMap[0UL] = templateDataMap;
      this.TerrainEffectLanguageDataMap[0UL] = languageDataMap;
    }
    else
    {
      this.ModBattleDataMap.Remove(modID);
      this.TerrainEffectTemplateDataMap.Remove(modID);
      this.TerrainEffectLanguageDataMap.Remove(modID);
    }
  }

  public BattleValueInfo GetBattleValueInfo(BattleValueType type)
  {
    BattleValueInfo battleValueInfo;
    // Returns null for types that are missing from the map. GetBattleTextInfo below works the same
    // way.
    return !this.mGameData.BattleValueInfoMap.TryGetValue((int) type, out battleValueInfo) ? (BattleValueInfo) null : battleValueInfo;
  }

  public BattleTextInfo GetBattleTextInfo(BattleTextType type)
  {
    BattleTextInfo battleTextInfo;
    return !this.mGameData.BattleTextInfoMap.TryGetValue((int) type, out battleTextInfo) ? (BattleTextInfo) null : battleTextInfo;
  }

  public BattleValueType GetBattleValueType(BattleDamageType type)
  {
    // Return and Fanzhen share the reflect style. Any damage type not listed keeps this WaigongDmg
    // default.
    BattleValueType battleValueType = BattleValueType.WaigongDmg;
    switch (type)
    {
      case BattleDamageType.WaiGong:
        battleValueType = BattleValueType.WaigongDmg;
        break;
      case BattleDamageType.NeiGong:
        battleValueType = BattleValueType.NeigongDmg;
        break;
      case BattleDamageType.Special:
        battleValueType = BattleValueType.TrueDmg;
        break;
      case BattleDamageType.Return:
      case BattleDamageType.Fanzhen:
        battleValueType = BattleValueType.ReflectDmg;
        break;
      case BattleDamageType.Poison:
        battleValueType = BattleValueType.PoisonDmg;
        break;
      case BattleDamageType.RedirectionDamage:
        battleValueType = BattleValueType.RedirectedDmg;
        break;
    }
    return battleValueType;
  }

  public BattleTextType GetBattleTextType(BattleDamageType type)
  {
    // Same mapping as GetBattleValueType, but into text types, with the same WaigongDmg fallback.
    BattleTextType battleTextType = BattleTextType.WaigongDmg;
    switch (type)
    {
      case BattleDamageType.WaiGong:
        battleTextType = BattleTextType.WaigongDmg;
        break;
      case BattleDamageType.NeiGong:
        battleTextType = BattleTextType.NeigongDmg;
        break;
      case BattleDamageType.Special:
        battleTextType = BattleTextType.TrueDmg;
        break;
      case BattleDamageType.Return:
      case BattleDamageType.Fanzhen:
        battleTextType = BattleTextType.ReflectDmg;
        break;
      case BattleDamageType.Poison:
        battleTextType = BattleTextType.PoisonDmg;
        break;
      case BattleDamageType.RedirectionDamage:
        battleTextType = BattleTextType.RedirectedDmg;
        break;
    }
    return battleTextType;
  }

  /// <summary>
  /// Swaps teams 0 and 1: 2 - 0 - 1 = 1 and 2 - 1 - 1 = 0. Other inputs are not clamped; for
  /// example, team 2 gives -1.
  /// </summary>
  public int GetOppositeTeam(int team) => 2 - team - 1;

  public int GetDamageTypeDesc(int type, double hurtRatio)
  {
    int damageTypeDesc = 0;
    MoveDamageTypeInfo moveDamageTypeInfo;
    if (this.mGameData.MoveDamageTypeInfoMap.TryGetValue(type, out moveDamageTypeInfo))
    {
      // Defaults to the last entry, used when hurtRatio is at or above every threshold. An empty
      // DescList would make this index -1 and throw.
      damageTypeDesc = moveDamageTypeInfo.DescList[moveDamageTypeInfo.DescList.Count - 1].Value;
      // Takes the first threshold that hurtRatio is below, so DescList must be in ascending key
      // order. With keys 0.3, 0.6 and 1.0, a ratio of 0.45 gives the second value and 1.2 falls
      // back to the last. Unknown types return 0.
      for (int index = 0; index < moveDamageTypeInfo.DescList.Count; ++index)
      {
        WritableKeyValuePair<float, int> desc = moveDamageTypeInfo.DescList[index];
        if (hurtRatio < (double) desc.Key)
        {
          damageTypeDesc = desc.Value;
          break;
        }
      }
    }
    return damageTypeDesc;
  }

  public MoveDamageTypeInfo GetMoveDamageTypeInfo(int type)
  {
    MoveDamageTypeInfo moveDamageTypeInfo;
    this.mGameData.MoveDamageTypeInfoMap.TryGetValue(type, out moveDamageTypeInfo);
    // Null for unknown types.
    return moveDamageTypeInfo;
  }

  public int GetDamageStatusDesc(int ratio)
  {
    // Returns the DescID of the first entry whose Value the ratio reaches, so the list must run
    // from the highest Value down. With values 80, 50 and 0, a ratio of 60 gives the second entry.
    // A ratio below every value, or an empty list, returns -1.
    for (int index = 0; index < this.mGameData.DamageStatusInfoList.Count; ++index)
    {
      DamageStatusInfo damageStatusInfo = this.mGameData.DamageStatusInfoList[index];
      if (ratio >= damageStatusInfo.Value)
        return damageStatusInfo.DescID;
    }
    return -1;
  }

  public CommonBattleAction GetCommonAction(CommonBattleActionType type)
  {
    // Indexes the list by the enum's numeric value, so the list order must match
    // CommonBattleActionType. A value out of range throws.
    return this.mGameData.CommonBattleActions[(int) type];
  }

  public List<CommonBattleAction> GetCommonActions() => this.mGameData.CommonBattleActions;

  public string GetWeaponParryMsg()
  {
    // Random.Range's int upper bound is exclusive, so every message ID has an equal chance. An
    // empty array gives index 0 and throws. The four message getters below work the same way.
    int index = UnityEngine.Random.Range(0, this.mGameData.WeaponParryMsg.Length);
    return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.WeaponParryMsg[index]);
  }

  public string GetUnarmedParryMsg()
  {
    int index = UnityEngine.Random.Range(0, this.mGameData.UnarmedParryMsg.Length);
    return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.UnarmedParryMsg[index]);
  }

  public string GetWeaponParryHiddenMsg()
  {
    int index = UnityEngine.Random.Range(0, this.mGameData.WeaponParryHiddenMsg.Length);
    return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.WeaponParryHiddenMsg[index]);
  }

  public string GetUnarmedParryHiddenMsg()
  {
    int index = UnityEngine.Random.Range(0, this.mGameData.UnarmedParryHiddenMsg.Length);
    return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.UnarmedParryHiddenMsg[index]);
  }

  public string GetDodgeMsg()
  {
    int index = UnityEngine.Random.Range(0, this.mGameData.DodgeMsg.Length);
    return Singleton<LocalizationManager>.Instance.GetText(this.mGameData.DodgeMsg[index]);
  }

  public string GetTeamFilterText(int type)
  {
    // Indices out of range give an empty string instead of throwing.
    return type >= 0 && type < this.mGameData.BattleTeamFilterTexts.Count ? Singleton<LocalizationManager>.Instance.GetText(this.mGameData.BattleTeamFilterTexts[type]) : string.Empty;
  }

  public string GetCastAreaText(int type)
  {
    string id;
    // Types not in the map give an empty string.
    return this.mGameData.BattleCastAreaDescMap.TryGetValue(type, out id) ? Singleton<LocalizationManager>.Instance.GetText(id) : string.Empty;
  }

  public ZhenFa GetZhenFa(string id)
  {
    // Null or empty IDs return null before the lookup, because a null key would make TryGetValue
    // throw ArgumentNullException.
    if (string.IsNullOrEmpty(id))
      return (ZhenFa) null;
    ZhenFa zhenFa;
    this.mGameData.ZhenFaMap.TryGetValue(id, out zhenFa);
    return zhenFa;
  }

  public bool CheckTeam(int filter, int selfTeam, int targetTeam)
  {
    // Filter 0 accepts only the other team and filter 1 only the same team. Filter 2, and any
    // other value, accepts everyone.
    switch (filter)
    {
      case 0:
        return selfTeam != targetTeam;
      case 1:
        return selfTeam == targetTeam;
      case 2:
      default:
        return true;
    }
  }

  public EntityForward GetForwardByDirection(BattleGridDirection direction)
  {
    // Any direction not on the left side, including values not listed, faces Right.
    switch (direction)
    {
      case BattleGridDirection.Left:
      case BattleGridDirection.LeftUp:
      case BattleGridDirection.LeftDown:
        return EntityForward.Left;
      default:
        return EntityForward.Right;
    }
  }

  /// <summary>
  /// Adds an empty formation with the next free ID. For mod 0 it goes into the base game data,
  /// whose map is created if absent; for other mods it goes into that mod's ModBattleData, which is
  /// created on demand. IDs come from a post-increment, so NextFormationID 3 gives ID 3 and leaves
  /// the counter at 4. Dictionary.Add throws if the counter points at an ID already in use.
  /// </summary>
  public void AddFormation(ulong modID)
  {
    if (modID == 0UL)
    {
      if (this.mGameData.BattleFormationMap == null)
        this.mGameData.BattleFormationMap = new Dictionary<int, BattleFormation>();
      BattleFormation battleFormation = new BattleFormation()
      {
        ID = this.mGameData.NextFormationID++,
        ModID = 0UL,
        Name = "未命名",
        PosList = new List<Vector2Int>()
      };
      this.mGameData.BattleFormationMap.Add(battleFormation.ID, battleFormation);
    }
    else
    {
      ModBattleData modBattleData;
      if (!this.ModBattleDataMap.TryGetValue(modID, out modBattleData))
      {
        modBattleData = new ModBattleData()
        {
          BattleFormationMap = new Dictionary<int, BattleFormation>(),
          CommonBattleActions = new Dictionary<int, CommonBattleAction>()
        };
        this.ModBattleDataMap[modID] = modBattleData;
      }
      BattleFormation battleFormation = new BattleFormation()
      {
        ID = modBattleData.NextFormationID++,
        ModID = 0UL,
        Name = "未命名",
        PosList = new List<Vector2Int>()
      };
      modBattleData.BattleFormationMap.Add(battleFormation.ID, battleFormation);
    }
  }

  public BattleFormation GetFormation(ulong modID, int id)
  {
    // Returns null when the base map, the mod entry or the formation ID is missing.
    if (modID == 0UL)
    {
      if (this.mGameData.BattleFormationMap == null)
        return (BattleFormation) null;
      BattleFormation formation;
      this.mGameData.BattleFormationMap.TryGetValue(id, out formation);
      return formation;
    }
    ModBattleData modBattleData;
    if (!this.ModBattleDataMap.TryGetValue(modID, out modBattleData))
      return (BattleFormation) null;
    BattleFormation modFormation;
    modBattleData.BattleFormationMap.TryGetValue(id, out modFormation);
    return modFormation;
  }

  public bool TryGetAura(CompoundKey id, out AuraInfo auraInfo)
  {
    // Only the ID part of the key is used for this lookup.
    return this.mGameData.AuraInfoMap.TryGetValue(id.ID, out auraInfo);
  }

  public void AddModAction(ulong modID)
  {
    ModBattleData modBattleData;
    // Makes sure the mod has a ModBattleData with empty formation and action maps, creating one if
    // none exists.
    if (!this.ModBattleDataMap.TryGetValue(modID, out modBattleData))
    {
      modBattleData = new ModBattleData()
      {
        BattleFormationMap = new Dictionary<int, BattleFormation>(),
        CommonBattleActions = new Dictionary<int, CommonBattleAction>()
      };
      this.ModBattleDataMap[modID] = modBattleData;
    }
    CommonBattleAction commonBattleAction = new CommonBattleAction();
  }

  public bool TryGetProvokeBattlePreset(int id, out ProvokeBattlePreset preset)
  {
    return this.mGameData.ProvokeBattlePresetMap.TryGetValue(id, out preset);
  }

  /// <summary>
  /// Finds the entity's preset through EntityProvokeBattleIdMap and applies it without the region
  /// check. It returns true whenever a preset was found, even if StartBattle then fails to prepare
  /// the battle.
  /// </summary>
  public bool TryTriggerProvokeBattle(string entityId)
  {
    int id;
    ProvokeBattlePreset provokeBattlePreset;
    if (!this.mGameData.EntityProvokeBattleIdMap.TryGetValue(entityId, out id) || !this.mGameData.ProvokeBattlePresetMap.TryGetValue(id, out provokeBattlePreset))
      return false;
    provokeBattlePreset.Apply(false);
    return true;
  }

  /// <summary>
  /// Applies the preset only when one of its helpers is in the player's region. Unknown IDs do
  /// nothing.
  /// </summary>
  public void TriggerProvokeBattle(int id)
  {
    ProvokeBattlePreset provokeBattlePreset;
    if (!this.mGameData.ProvokeBattlePresetMap.TryGetValue(id, out provokeBattlePreset))
      return;
    provokeBattlePreset.Apply(true);
  }

  public void AddProvokeBattleRecord(int id)
  {
    // Requires mUserData to be loaded. The record map is created on first use.
    Dictionary<int, ProvokeBattleRecord> provokeBattleRecordMap = this.mUserData.ProvokeBattleRecordMap;
    if (provokeBattleRecordMap == null)
      provokeBattleRecordMap = this.mUserData.ProvokeBattleRecordMap = new Dictionary<int, ProvokeBattleRecord>();
    ProvokeBattleRecord provokeBattleRecord;
    // An existing record is left unchanged, even if its Triggered is false.
    if (provokeBattleRecordMap.TryGetValue(id, out provokeBattleRecord))
      return;
    provokeBattleRecord = new ProvokeBattleRecord()
    {
      Id = id,
      Triggered = true
    };
    provokeBattleRecordMap[id] = provokeBattleRecord;
  }

  public bool IsProvokeBattleTriggered(int id)
  {
    ProvokeBattleRecord battleRecord;
    // False when there is no map, no record, or a record not marked as triggered.
    return this.mUserData.ProvokeBattleRecordMap != null && this.mUserData.ProvokeBattleRecordMap.TryGetValue(id, out battleRecord) && battleRecord.Triggered;
  }

  /// <summary>
  /// Works as get-or-create. It builds the mod's root LanguageData and the template's child when
  /// they are missing and returns the child. A new child has a default Name and an empty Desc.
  /// Because it inserts, calling it for a template that does not exist still adds a language entry,
  /// which SaveTerrainEffectTemplateData will then write.
  /// </summary>
  public LanguageData GetTerrainEffectLanguageData(CompoundKey key)
  {
    LanguageData languageDataMap;
    if (!this.TerrainEffectLanguageDataMap.TryGetValue(key.ModID, out languageDataMap))
    {
      languageDataMap = new LanguageData()
      {
        Type = 20,
        ID = "TerrainEffect",
        ChildMap = new Dictionary<string, LanguageData>()
      };
      this.TerrainEffectLanguageDataMap[key.ModID] = languageDataMap;
    }
    string childKey = key.ID.ToString();
    LanguageData languageData;
    if (!languageDataMap.ChildMap.TryGetValue(childKey, out languageData))
    {
      languageData = new LanguageData()
      {
        ID = childKey,
        Type = 20,
        Map = new Dictionary<string, string>(),
        ChildMap = new Dictionary<string, LanguageData>()
      };
      languageData.Map["Name"] = "未命名";
      languageData.Map["Desc"] = string.Empty;
      languageDataMap.ChildMap[childKey] = languageData;
    }
    return languageData;
  }

  /// <summary>
  /// Creates the mod's root if it is absent, then replaces any existing child for this template ID.
  /// </summary>
  public void AddTerrainEffectLanguageData(CompoundKey key, LanguageData effectLanguageData)
  {
    LanguageData languageDataMap;
    if (!this.TerrainEffectLanguageDataMap.TryGetValue(key.ModID, out languageDataMap))
    {
      languageDataMap = new LanguageData()
      {
        Type = 20,
        ID = "TerrainEffect",
        ChildMap = new Dictionary<string, LanguageData>()
      };
      this.TerrainEffectLanguageDataMap[key.ModID] = languageDataMap;
    }
    string childKey = key.ID.ToString();
    languageDataMap.ChildMap[childKey] = effectLanguageData;
  }

  public void SaveTerrainEffectTemplateData(ulong modID)
  {
    DataType dataTypeByModId = Custom.Distribution.ModManager.GetDataTypeByModID(modID);
    TerrainEffectTemplateData templateData;
    // A mod with no template set saves nothing, not even its language tree.
    if (!this.TerrainEffectTemplateDataMap.TryGetValue(modID, out templateData))
      return;
    Singleton<DataManager>.Instance.Save("TerrainEffect/Data", (object) templateData, dataTypeByModId, modID: modID);
    LanguageData languageData;
    // If the mod has no language tree, languageData stays null and is passed on as null.
    this.TerrainEffectLanguageDataMap.TryGetValue(modID, out languageData);
    Singleton<LocalizationManager>.Instance.SaveLanguageData(20, string.Empty, languageData, modID);
  }

  public bool TryGetTerrainEffectTemplate(CompoundKey id, out TerrainEffectTemplate template)
  {
    // The out value is null whenever false is returned, whether the mod set or the template ID is
    // missing.
    template = (TerrainEffectTemplate) null;
    TerrainEffectTemplateData templateData;
    return this.TerrainEffectTemplateDataMap.TryGetValue(id.ModID, out templateData) && templateData.TemplateMap.TryGetValue(id.ID, out template);
  }

  public bool TryGetTerrainEffectTemplate(
    ulong modID,
    int id,
    out TerrainEffectTemplate template)
  {
    template = (TerrainEffectTemplate) null;
    TerrainEffectTemplateData templateData;
    return this.TerrainEffectTemplateDataMap.TryGetValue(modID, out templateData) && templateData.TemplateMap.TryGetValue(id, out template);
  }

  /// <summary>
  /// Creates the mod's template set on demand and gives the new template the current
  /// NextTemplateID, then advances the counter. Removals never lower the counter, so freed IDs are
  /// not handed out again here. No language entry is made here; the first
  /// GetTerrainEffectLanguageData call creates one.
  /// </summary>
  public TerrainEffectTemplate AddTerrainEffectTemplate(ulong modID)
  {
    TerrainEffectTemplateData templateData;
    if (!this.TerrainEffectTemplateDataMap.TryGetValue(modID, out templateData))
    {
      templateData = new TerrainEffectTemplateData()
      {
        TemplateMap = new Dictionary<int, TerrainEffectTemplate>()
      };
      this.TerrainEffectTemplateDataMap[modID] = templateData;
    }
    int nextTemplateId = templateData.NextTemplateID;
    ++templateData.NextTemplateID;
    TerrainEffectTemplate effectTemplate = new TerrainEffectTemplate()
    {
      ID = new CompoundKey(modID, nextTemplateId),
      Catalog = "未命名",
      IsNativeFX = false,
      VisualEffectName = string.Empty,
      MaxTriggerCount = 0,
      TriggerMap = new Dictionary<int, Trigger>()
    };
    templateData.TemplateMap[nextTemplateId] = effectTemplate;
    return effectTemplate;
  }

  /// <summary>
  /// Copies srcTemplate into the set for modID under a new ID. It copies the source's language
  /// entry, creating a default one if the source had none, and registers the copy under the new
  /// key. The copy is also attached to the clone.
  /// </summary>
  public TerrainEffectTemplate CloneTerrainEffectTemplate(
    ulong modID,
    TerrainEffectTemplate srcTemplate)
  {
    TerrainEffectTemplateData templateData;
    if (!this.TerrainEffectTemplateDataMap.TryGetValue(modID, out templateData))
    {
      templateData = new TerrainEffectTemplateData()
      {
        TemplateMap = new Dictionary<int, TerrainEffectTemplate>()
      };
      this.TerrainEffectTemplateDataMap[modID] = templateData;
    }
    int nextTemplateId = templateData.NextTemplateID;
    ++templateData.NextTemplateID;
    TerrainEffectTemplate toClone = srcTemplate.CloneObject<TerrainEffectTemplate>();
    // The new ID must be set before the language entry is registered under toClone.ID below.
    toClone.ID = new CompoundKey(modID, nextTemplateId);
    LanguageData data = this.GetTerrainEffectLanguageData(srcTemplate.ID).CloneObject<LanguageData>(true);
    this.AddTerrainEffectLanguageData(toClone.ID, data);
    toClone.SetLanguageData(data);
    // Every trigger in the clone's TriggerMap gets ModID set to the target mod.
    foreach (KeyValuePair<int, Trigger> keyValuePair in toClone.TriggerMap)
      keyValuePair.Value.ModID = modID;
    templateData.TemplateMap[nextTemplateId] = toClone;
    return toClone;
  }

  /// <summary>
  /// Removes the template and its language child. A mod with no template set makes it a no-op, and
  /// an absent template ID is ignored by Remove.
  /// </summary>
  public void RemoveTerrainEffectTemplate(CompoundKey id)
  {
    TerrainEffectTemplateData templateData;
    if (!this.TerrainEffectTemplateDataMap.TryGetValue(id.ModID, out templateData))
      return;
    templateData.TemplateMap.Remove(id.ID);
    LanguageData languageData;
    // Skipped if the mod has templates but no language map.
    if (this.TerrainEffectLanguageDataMap.TryGetValue(id.ModID, out languageData))
      languageData.ChildMap.Remove(id.ID.ToString());
  }

  /// <summary>
  /// Loads a mod's template file and its language tree, using an empty root when no tree loads. It
  /// then replaces both map entries and links each template to its language child, creating default
  /// children for templates that have no text. When the template file is missing, nothing changes,
  /// including the language map.
  /// </summary>
  public void LoadTerrainEffectTemplateData(ulong modID)
  {
    DataType dataTypeByModId = Custom.Distribution.ModManager.GetDataTypeByModID(modID);
    TerrainEffectTemplateData effectTemplateData = Singleton<DataManager>.Instance.Load<TerrainEffectTemplateData>("TerrainEffect/Data", dataTypeByModId, modID: modID);
    if (effectTemplateData == null)
      return;
    LanguageData effectLanguageData = Singleton<LocalizationManager>.Instance.LoadLanguageData(20, string.Empty, dataTypeByModId, modID);
    if (effectLanguageData == null)
    {
      effectLanguageData = new LanguageData()
      {
        Type = 20,
        ID = "TerrainEffect",
        ChildMap = new Dictionary<string, LanguageData>()
      };
    }
    // Both entries are replaced together so the two maps stay keyed by the same mods.
    this.TerrainEffectLanguageDataMap[modID] = effectLanguageData;
    this.TerrainEffectTemplateDataMap[modID] = effectTemplateData;
    // The language root is stored before this loop because GetTerrainEffectLanguageData looks it
    // up by mod ID. Otherwise it would create a separate empty root.
    foreach (KeyValuePair<int, TerrainEffectTemplate> keyValuePair in effectTemplateData.TemplateMap)
    {
      CompoundKey key = new CompoundKey(modID, keyValuePair.Key);
      LanguageData terrainEffectLanguageData = this.GetTerrainEffectLanguageData(key);
      keyValuePair.Value.SetLanguageData(terrainEffectLanguageData);
    }
  }

  /// <summary>
  /// For mod 0, rebuilds the entity-to-preset index from every preset's Helpers and saves the
  /// global battle data. A helper listed in several presets maps to the last one enumerated. For
  /// other mods, writes that mod's ModBattleData, and only if an entry exists.
  /// </summary>
  public void SaveInfo(ulong modID)
  {
    if (modID == 0UL)
    {
      this.mGameData.EntityProvokeBattleIdMap.Clear();
      foreach (KeyValuePair<int, ProvokeBattlePreset> keyValuePair in this.mGameData.ProvokeBattlePresetMap)
      {
        ProvokeBattlePreset battlePreset = keyValuePair.Value;
        foreach (string helper in battlePreset.Helpers)
          this.mGameData.EntityProvokeBattleIdMap[helper] = battlePreset.Id;
      }
      SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Battle);
    }
    else
    {
      DataType dataTypeByModId = Custom.Distribution.ModManager.GetDataTypeByModID(modID);
      ModBattleData data;
      if (!this.ModBattleDataMap.TryGetValue(modID, out data))
        return;
      Singleton<DataManager>.Instance.Save(this.mName, (object) data, dataTypeByModId, modID: modID);
    }
  }

  /// <summary>
  /// Saves the mod's battle data first, then its terrain-effect templates and language tree.
  /// </summary>
  void IModel.SaveMod(ulong modID)
  {
    this.SaveInfo(modID);
    this.SaveTerrainEffectTemplateData(modID);
  }

  int IModel.GetModFileCount(ModInfo modInfo) => 0;
}

/*
 * Keeps the catalog of poison effects from the base game and from mods, their localized texts, and
 * each save's map of poison instances, and carries out poisoning of items and of characters met on
 * the map. InitModel must run first: it creates the shared dictionaries that LoadInfo and
 * LoadModGameData fill and UnloadModGameData prunes. LoadUserData sets mUserData, which GetPoison,
 * GeneratePoison, RemovePoison and SortPoisonList read. The editor methods rename, add, clone or
 * delete effects in the same maps and write them back per mod through SavePoisonEffectMap. Two
 * small data classes for production work and pending products follow the model.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using DG.Tweening;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Object = System.Object;
using Steamworks.Data;
using LitJson;
using Color = UnityEngine.Color;

public class PoisonModel : ModelBase<PoisonModel>,IModel,IBuildingModel
{
    public PoisonGameData mGameData;   //静态数据包 类型是自定义的
    public PoisonUserData mUserData;   //玩家存档数据包
    
    /// <summary>
    /// Orders poison IDs by the Progress of their Poison instances, highest first: it compares
    /// poison2 with poison1, so progresses 30 and 70 sort as 70, 30. It looks each ID up in the
    /// current save's data, so it needs mUserData to be loaded.
    /// </summary>
    public Comparison<int> SortPoisonList;   //sort函数
    /// <summary>
    /// Key 0 holds the base game's language root. Every other key is a mod ID, and each root's
    /// ChildMap maps effect IDs to their texts.
    /// </summary>
    private Dictionary<ulong, LanguageData> LanguageDataMap;  //字典 Key是Mod ID
    /// <summary>
    /// Holds base-game and mod effects together; each effect's own ModID tells them apart.
    /// </summary>
    private Dictionary<string, PoisonEffect> PoisonEffectMap; //字典 Key是效果的ID 
    /// <summary>
    /// Filled only by LoadInfo, so it lists base-game effect IDs and never mod ones.
    /// </summary>
    private List<string> DefaultPoisonEffectIDList;    //默认的毒性ID列表

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// Creates the three collections before any load step uses them. It also registers this model
    /// with the building module and subscribes to mod unloading.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        LanguageDataMap = new Dictionary<ulong, LanguageData>();
        PoisonEffectMap = new Dictionary<string, PoisonEffect>();
        DefaultPoisonEffectIDList = new List<string>();

        mName = "Poison";
        
        // 注册到建筑模块
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel(22, SingletonMonoBehaviour<PoisonModel>.Instance); 
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        // 设置排序
        SortPoisonList = (id1, id2) =>
        {
            Poison poison1 = GetPoison(id1);
            Poison poison2 = GetPoison(id2);
            return poison2.Progress.CompareTo(poison1.Progress);
        };
    }

    void IModel.LoadGameData()   //加载所有的游戏数据  游戏模块产生的游戏数据
    {   //检查数据是否加载
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Poison, out mGameData))
        {
            Debug.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    /// <summary>
    /// Reads the base game's effects and language data and files the language root under key 0. If
    /// the effect file loads but has no language data, an empty root is made so later lookups and
    /// saves still find one. Nothing is added when the effect file is missing.
    /// </summary>
    void IModel.LoadInfo() //加载模块有关的所有信息
    {
        //手动加载数据
        Dictionary<string, PoisonEffect> dict = Singleton<DataManager>.Instance.Load<Dictionary<string, PoisonEffect>>(mName + "/PoisonEffect", DataType.Game);
        if(dict != null)
        {
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Poison, string.Empty, DataType.Game);
            if(languageData == null)
            {
                languageData = new LanguageData
                {
                    Type = (int)LocalizationType.Poison,
                    ID = "PoisonEffect",
                    ChildMap = new Dictionary<string, LanguageData>()
                };
            }
            // Key 0 is the base-game slot that PackGameData and the editor methods look up.
            LanguageDataMap[0] = languageData;
            foreach (var variable in dict)
            {
                PoisonEffectMap[variable.Key] = variable.Value;
                DefaultPoisonEffectIDList.Add(variable.Key);
            }
        }
    }
    
    /// <summary>
    /// Writes the whole effect map, mod entries included if any are loaded, plus the base language
    /// root. It relies on LoadInfo having stored key 0.
    /// </summary>
    public override void PackGameData()
    {
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("Poison"), PoisonEffectMap, true);
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("PoisonLocalization"),  LanguageDataMap[0], true);
    }

    /// <summary>
    /// Loads one mod's effects and language root, using the data type and ID that ModManager
    /// derives from the mod info. Only entries whose ModID equals this mod's ID are merged. An
    /// entry with the same key as an existing effect replaces it.
    /// </summary>
    public void LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
        (DataType dataType, ulong modID) = Custom.Distribution.ModManager.GetDataTypeAndModID(modInfo);
        Dictionary<string, PoisonEffect> dict = Singleton<DataManager>.Instance.Load<Dictionary<string, PoisonEffect>>(mName + "/PoisonEffect", dataType, null, modID);
        if(dict != null)
        {
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Poison, string.Empty, dataType, modID);
            if (languageData == null)
            {
                languageData = new LanguageData
                {
                    Type = (int)LocalizationType.Poison,
                    ID = "PoisonEffect",
                    ChildMap = new Dictionary<string, LanguageData>()
                };
            }
            LanguageDataMap[modID] = languageData;
            foreach (var variable in dict)
            {
                if(variable.Value.ModID == modID)
                {
                    PoisonEffectMap[variable.Key] = variable.Value;                  
                }
            }
        }
    }
    
    /// <summary>
    /// Removes mod effects when a mod is unloaded. Base-game effects (ModID 0) always stay, and
    /// modID 0 removes the effects of every mod. Keys are gathered in a pooled list first, because
    /// removing from a Dictionary while enumerating it throws.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        using (ListPool<string>.Block(out List<string> listKey))
        {
            foreach (var variable in PoisonEffectMap)
            {
                if (variable.Value.ModID > 0 && (modID == 0 || modID == variable.Value.ModID))
                {
                    listKey.Add(variable.Key);
                }
            }
            foreach (var variable in listKey)
            {
                PoisonEffectMap.Remove(variable);
            }
        }
    }
    /// <summary>
    /// A null path starts a fresh save. A path whose load returns null also falls back to an empty
    /// poison map, so mUserData is never null after this call.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if(path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<PoisonUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new PoisonUserData
                {
                    PoisonMap = new Dictionary<int, Poison>()
                };
            }
        }
        else
        {
            mUserData = new PoisonUserData
            {
                PoisonMap = new Dictionary<int, Poison>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }
        
    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Gathers the effects owned by modID into a pooled dictionary and saves them under that mod's
    /// data type. The language root is saved only when one exists for the mod. SetPoisonEffectID,
    /// DeleteEffect and IModel.SaveMod call it.
    /// </summary>
    public void SavePoisonEffectMap(ulong modID)
    {
        DataType dataType = Custom.Distribution.ModManager.GetDataTypeByModID(modID);
        using (DictionaryPool<string, PoisonEffect>.Block(out Dictionary<string, PoisonEffect> dict))
        {
            foreach (var variable in PoisonEffectMap)
            {
                if(variable.Value.ModID == modID)
                {
                    dict[variable.Key] = variable.Value;                  
                }
            }
            Singleton<DataManager>.Instance.Save(mName + "/PoisonEffect", dict, dataType, null, modID);
        }
        
        if (LanguageDataMap.TryGetValue(modID, out LanguageData languageData))
        {
            Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Poison, string.Empty, languageData, modID);
        }
    }
    
    /// <summary>
    /// Returns null when the mod has no language root or the root has no entry for the effect.
    /// </summary>
    public LanguageData GetPoisonEffectLanguageData(ulong modID, string effectID)
    {
        if(LanguageDataMap.TryGetValue(modID, out LanguageData languageData))
        {
            if(languageData.ChildMap.TryGetValue(effectID, out LanguageData curLanguageData))
            {
                return curLanguageData;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Creates the mod's language root on first use. The entry is stored under its own ID, so an
    /// entry with the same ID replaces the old one.
    /// </summary>
    public void AddPoisonEffectLanguageData(ulong modID, LanguageData languageData)
    {
        if(!LanguageDataMap.TryGetValue(modID, out LanguageData curLanguageData))
        {
            curLanguageData = new LanguageData
            {
                Type = (int)LocalizationType.Poison,
                ID = "PoisonEffect",
                ChildMap = new Dictionary<string, LanguageData>()
            };
            LanguageDataMap[modID] = curLanguageData;
        }
        curLanguageData.ChildMap[languageData.ID] = languageData;
    }

    public void RemovePoisonEffectLanguageData(ulong modID, string effectID)
    {
        if(LanguageDataMap.TryGetValue(modID, out LanguageData curLanguageData))
        {
            curLanguageData.ChildMap.Remove(effectID);
        }
    }
    /// <summary>
    /// Returns null for a null or empty key as well as for an unknown one.
    /// </summary>
    public PoisonEffect GetPoisonEffect(string key)  //获取毒性数据
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        PoisonEffectMap.TryGetValue(key, out PoisonEffect result);
        return result;
    }
    /// <summary>
    /// Returns null for an unknown ID; needs mUserData loaded.
    /// </summary>
    public Poison GetPoison(int id)  //获取毒物实例数据
    {
        mUserData.PoisonMap.TryGetValue(id, out Poison result);
        return result;
    }
    
    
    public bool IsItemCanEmpoison(int itemID)  //检查物品是否能下毒被侦测
    {
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
        return IsItemCanEmpoison(itemData);
    }
    /// <summary>
    /// An item qualifies only if its info exists and it is equipment or has the Useable attribute.
    /// Its subtype's EnableEmpoison flag then decides the result. A null item or a missing info
    /// gives false.
    /// </summary>
    public bool IsItemCanEmpoison(ItemData itemData)//检查物品是否能下毒被侦测
    {
        if (itemData == null)
        {
            return false;
        }
        
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
        {
            return false;
        }

        if (itemInfo.Type != (int)ItemType.Equipment && !itemInfo.CheckAttributes(ItemInfoAttributes.Useable))
        {
            return false;
        }
        
        SubItemTypeInfo subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(itemInfo.SubType);
        return subItemTypeInfo.EnableEmpoison;
    }
    
    public void RemovePoison(int id)   //移除毒物实例数据
    {
        mUserData.PoisonMap.Remove(id);
    }
    
    
    /// <summary>
    /// Moves the poison carried by poisonItemID onto one unit of targetItemID and returns the ID of
    /// the poisoned unit. The stored skill level is the lower of the character's poison knowledge
    /// and the poison's own level: 300 against 120 gives 120.
    /// </summary>
    public int Empoison(int chrID,int poisonItemID,int targetItemID, bool inSchool)
    {
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        ItemData srcItemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(poisonItemID);
        ItemData destItemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(targetItemID);
        int skillLevel = Mathf.Min(chr.GetKnowledgeLevel(mGameData.PoisonKnowledgeID), srcItemData.ContainPoison.SkillLevel);
        ItemData newItemData = destItemData;
        bool needGenerateNewItemData = false;
        // With a stack of 5, one clone with Amount 1 is poisoned and the stack drops to 4. A
        // single item is poisoned in place and keeps its own ID.
        if(destItemData.Amount > 1)
        {
            needGenerateNewItemData = true;
            newItemData = SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(destItemData);
            newItemData.Amount = 1;
            destItemData.Amount -= 1;
        }
        
        // The effect list is copied into a new List, so later edits to either list do not reach
        // the other. RemainTimes comes from the capped skill level.
        newItemData.ContainPoison = new MixedPoison
        {
            SkillLevel = skillLevel,
            EmpoisonChrID = chrID,
            PoisonEffects = new List<PoisonEffectData>(srcItemData.ContainPoison.PoisonEffects),
            RemainTimes = CalcEffectTimes(skillLevel)
        };
        
        // The school case adds the clone to and uses the poison from the Vault; otherwise the
        // Backpack is used. The clone is added only when a stack was split, because an item
        // poisoned in place is already held.
        if (inSchool)
        {
            if (needGenerateNewItemData)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, newItemData, 1, MsgShowType.None);
            }
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, poisonItemID, 1, MsgShowType.None);
        }
        else
        {
            if (needGenerateNewItemData)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, newItemData, 1, MsgShowType.None);
            }
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, poisonItemID, 1, MsgShowType.None);
        }
        
        return newItemData.ID;
    }
    

    /// <summary>
    /// Maps a trigger type to a text ID and localizes it. Returns null when the type has no text
    /// ID.
    /// </summary>
    public string GetTriggerTypeText(int triggertType)
    {
        if (mGameData.PoisonTriggerTypeTextMap.TryGetValue(triggertType, out string text))
        {
            return Singleton<LocalizationManager>.Instance.GetText(text);
        }
        
        return null;
    }
    
    public string GetEffectTypeText(int effectType)
    {
        if (mGameData.PoisonEffectTypeTextMap.TryGetValue(effectType, out string text))
        {
            return Singleton<LocalizationManager>.Instance.GetText(text);
        }
        
        return null;
    }

    /// <summary>
    /// Uses post-increment, so the new poison takes the saved NextPoisonID and the counter moves on
    /// by one. The poison is registered in the save before it is returned.
    /// </summary>
    public Poison GeneratePoison()
    {
        Poison poison = new Poison
        {
            ID = mUserData.NextPoisonID++,

        };
        mUserData.PoisonMap[poison.ID] = poison;
        return poison;
    }
    
    /// <summary>
    /// Shuffles the shared default list in place and appends its first entries to result, which is
    /// not cleared. The count is clamped to between 1 and Count - 1: with 6 defaults, a request for
    /// 10 adds 5 and a request for 0 adds 1.
    /// </summary>
    public void GetRandomDefaultPoisonEffectID(int count, List<string> result)
    {
        DefaultPoisonEffectIDList.RandomSort();
        count = Mathf.Clamp(count, 1, DefaultPoisonEffectIDList.Count - 1);
        for (int i = 0; i < count; i++)
        {
            result.Add(DefaultPoisonEffectIDList[i]);
        }
    }
    

    
    /// <summary>
    /// Returns a value from 0 to 1 that OnEmpoisonComplete compares with Random.value.
    /// </summary>
    public float GetEmpoisonSuccessRate(Character self, MapEntityData targetEntity, Character target)  //计算下毒的成功概率
    {
        //对于昏迷和被束缚的敌人，下毒成功率直接100%
        if (targetEntity.State == EntityState.Comatose || targetEntity.State == EntityState.TiedUp)
        {
            // A comatose or tied-up target skips every factor below.
            return 1.0f;
        }
        
        ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(target.ID);
        
        int selfSkillLevel = self.GetKnowledgeLevel(mGameData.PoisonKnowledgeID);
        int targetSkillLevel = target.GetKnowledgeLevel(mGameData.PoisonKnowledgeID);
        int diffRank = Mathf.Clamp(target.GetRank() - self.GetRank(), -4, 4);
        int impression = chrSocialData.GetImpression(self.ID);
        // Base factor from the poisoner's skill. Skill 250 gives 250/500 × (1 + 0.1) = 0.55.
        float rate = selfSkillLevel / (selfSkillLevel + 250.0f) * (1 + selfSkillLevel / 2500.0f);
        // Each point of the target's poison skill cuts the rate by 0.1%: 100 points take 0.55 to
        // 0.495.
        rate *= (1 - targetSkillLevel * 0.001f);
        // impression / 1000 is integer division, so an impression between -999 and 999 has no
        // effect. An impression of 50000 gives 50 / 200 = 0.25 and raises 0.495 to about 0.619.
        rate *= (1 + ((impression / 1000) / 200.0f));
        // The rank gap is clamped to ±4, so the factor runs from 0.2 to 1.8. A target two ranks
        // higher gives 0.6, taking 0.619 to about 0.371.
        rate *= (1 - diffRank * 0.2f);
        rate = Mathf.Min(rate, 1.0f);
        return rate;
    }
    
    /// <summary>
    /// Starts the timed poisoning on the entity the map model is interacting with. It checks
    /// stamina, builds the progress text and lowers the poisoner's morals. It then opens the
    /// progress panel, whose completion callback runs OnEmpoisonComplete.
    /// </summary>
    public void Empoison(Character poisoner, ItemData poisonItem)  //执行下毒操作，成功则目标会中毒，失败则会被识破
    {
        //下毒消耗行动力
        GeneralInteraction interactionInfo = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(35);
        // Without enough stamina it shows a floating text and returns before any moral change or
        // panel.
        if (poisoner.GetCurrentValue(CharacterPropertyType.Stamina) < interactionInfo.StaminaCost)
        {
            EventDispatcher.Broadcast("Record.AddFloatText", Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.InteractionNoStamina, interactionInfo.GetName()));
            return;
        }
        
        StringBuilder stringBuilder = Custom.Util.GetStringBuilder();

        // The leader gets a first-person text. Anyone else gets a text whose PLAYER parameter is
        // filled with the poisoner's name.
        if (poisoner.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText("1007"));
        }
        else
        {
            stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText("1008"));
            stringBuilder.ReplaceParam("PLAYER", poisoner.GetName());
        }
		stringBuilder.ReplaceParam("ENTITY", SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.GetName());
        string text = stringBuilder.ToString();
        Custom.Util.RecycleStringBuiler(stringBuilder);

        // 降低道德值
        poisoner.ChangeMoral(-2, true, MsgShowType.Record);

        using (ListPool<string>.Block(out List<string> textList))
        {
            Action onComplete = () =>
            {
                OnEmpoisonComplete(poisoner, poisonItem);
            };
            textList.Add(text);
            // The callback captures the poisoner and the poison item, so the result is resolved
            // only when the progress bar completes.
            PanelInteractionProgress.SetArgs(1f, 1, textList, null, onComplete);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }
    
    
    /// <summary>
    /// 到达时间完成下毒
    /// </summary>
    /// <param name="poisoner">下毒的角色</param>
    private void OnEmpoisonComplete(Character poisoner, ItemData poisonItem)
    {
        // Resolves the attempt on the map model's current interacting entity, which the attempt
        // also started on. On success the target receives the poison, and AddPoison's result picks
        // between two record texts. On failure the target reacts either way; the poison item is
        // used up from the backpack after any outcome.
        StringBuilder p_stringBuilder = Custom.Util.GetStringBuilder();

        MapEntityData entityData = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        // AddPoison is called with the poisoner's ID, the item's mixed poison and 1.
        Character target = entityData.GetTarget<Character>();
        
        //成功概率
        if (UnityEngine.Random.value < GetEmpoisonSuccessRate(poisoner, entityData, target))
        {
            // 成功下毒提示
            if (target.AddPoison(poisoner.ID, poisonItem.ContainPoison, 1))
            {
                p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1013"));
            }
            else
            {
                p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1014"));
            }
            p_stringBuilder.ReplaceParam("ENTITY", target.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, p_stringBuilder.ToString());
        }
        
        //下毒触发战斗
        else 
        {
            // Failure looks up the region the entity stands in to see whether fighting is allowed.
            RegionInfo region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
            
            //若区域禁止战斗，则无法触发战斗
            if (region.CheckAttributes(RegionAttributes.ForbidFight) || entityData.HasProperty(EntityProperty.NoAttack))
            {
                // Only human targets produce a record text. The second line differs between the
                // leader and another poisoner.
                if (target.IsHuman())
                {
                    p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1011"));
                    if (!(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID == poisoner.ID))
                    {
                        p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1584"));
                    }
                    else
                    {
                        p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1585"));
                    }
                    p_stringBuilder.ReplaceParam("ENTITY", target.GetName());
                    p_stringBuilder.ReplaceParam("PLAYER", poisoner.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, p_stringBuilder.ToString());
                }
                
                CharacterEntity characterEntity = entityData as CharacterEntity;
                // Where fighting is not allowed, the target's impression of the leader is cut by
                // 100000 in place of a fight.
                characterEntity.ChangeImpressionOfLeader(-100000, true, MsgShowType.Record);
                
            }
            else
            {
                if (target.IsHuman())
                {
                    p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1011"));
                    p_stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1012"));
                    p_stringBuilder.ReplaceParam("ENTITY", target.GetName());
                    p_stringBuilder.ReplaceParam("PLAYER", poisoner.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, p_stringBuilder.ToString());
                }
                
                CharacterEntity characterEntity = entityData as CharacterEntity;
                // In other regions the target's hatred of the leader grows by the map's hit
                // amount.
                characterEntity.IncreaseHatredOfLeader(SingletonMonoBehaviour<MapEntityModel>.Instance.mGameData.HatredForHitting, 0f);

                // It starts an attack only if its target is not already a battle enemy, so it does
                // not enter the same fight twice.
                if (!BattleManager.Instance.IsBattleEnemy(characterEntity.TargetID))
                {
                    characterEntity.AttemptToKillPlayer(false);
                }
            }
        }
        
        Custom.Util.RecycleStringBuiler(p_stringBuilder);
        // Runs after either outcome, so a failed attempt still uses up the poison.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, poisonItem.ID, 1, MsgShowType.None);
    }    

    /// <summary>
    /// Integer division: with base 3 and factor 100, skill 250 gives 3 + 2 = 5 uses. The factor
    /// must not be zero.
    /// </summary>
    public int CalcEffectTimes(int skillLevel)
    {
        return mGameData.BaseEffectTimes + skillLevel / mGameData.TimesFactor;
    }
    


#region 编辑相关
    /// <summary>
    /// Comparer for editor lists. IDs with no effect sort before known ones, and two unknown IDs
    /// are equal. Known effects sort by Type, then by TriggerType, then by ID string.
    /// </summary>
    public int SortEffectList(string id1, string id2)
    {
        PoisonEffect item1 = GetPoisonEffect(id1);
        PoisonEffect item2 = GetPoisonEffect(id2);
        if (item1 == null && item2 == null)
        {
            return 0;
        }
        if (item1 == null)
        {
            return -1;
        }
        if (item2 == null)
        {
            return 1;
        }
        if (item1.Type != item2.Type)
        {
            return item1.Type.CompareTo(item2.Type);
        }
        if (item1.TriggerType != item2.TriggerType)
        {
            return item1.TriggerType.CompareTo(item2.TriggerType);
        }
        return id1.CompareTo(id2);
    }
    
    /// <summary>
    /// Renames an effect, or deletes it when newID is null. It returns false without changes when
    /// newID is already a key. On success every item info that refers to oldID is updated, changed
    /// item infos are saved, and the owning mod's effect map is saved.
    /// </summary>
    public bool SetPoisonEffectID(string oldID, string newID)
    {
        PoisonEffect poisonEffect = GetPoisonEffect(oldID);
        if(newID == null || !PoisonEffectMap.ContainsKey(newID))
        {
            if (newID != null)
            {
                poisonEffect.ID = newID;
                poisonEffect.ID = newID;
                // The same language entry object is given the new ID and filed under it. The old
                // key is removed right after.
                LanguageData languageData = GetPoisonEffectLanguageData(poisonEffect.ModID, oldID);
                languageData.ID = newID;
                PoisonEffectMap.Add(newID, poisonEffect);
                AddPoisonEffectLanguageData(poisonEffect.ModID, languageData);
            }
            
            RemovePoisonEffectLanguageData(poisonEffect.ModID, oldID);
            PoisonEffectMap.Remove(oldID);
            foreach(var variable in SingletonMonoBehaviour<ItemModel>.Instance.mItemInfoMap)
            {
                ItemInfo itemInfo = variable.Value;
                if (itemInfo.PoisonEffects != null)
                {
                    bool change = false;
                    // Walks backwards so that RemoveAt does not shift entries that have not been
                    // checked yet.
                    for (int i = itemInfo.PoisonEffects.Count - 1; i >= 0; --i)
                    {
                        if(itemInfo.PoisonEffects[i].EffectID == oldID)
                        {
                            change = true;
                            if (newID != null)
                            {
                                itemInfo.PoisonEffects[i].EffectID = newID;
                            }
                            else
                            {
                                itemInfo.PoisonEffects.RemoveAt(i);
                            }
                        }
                    }
                    if (change)
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.SaveItemInfo(variable.Key);
                    }
                }
            }
            SavePoisonEffectMap(poisonEffect.ModID);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Groups effect IDs by their Catalog text into a dictionary sorted by catalog name, and sorts
    /// each group with SortEffectList. The result always has at least one group.
    /// </summary>
    public SortedDictionary<string, EditorPoisonEffectRoot> GetCatalogMap()
    {
        SortedDictionary<string, EditorPoisonEffectRoot> result = new SortedDictionary<string, EditorPoisonEffectRoot>();
        foreach (var variable in PoisonEffectMap)
        {
            PoisonEffect poisonEffect = variable.Value;
            string catalogName = poisonEffect.GetText("Catalog");
            // An effect with an empty catalog is moved to the default group, and that name is
            // written back into the effect.
            if (catalogName.Length == 0)
            {
                catalogName = "默认";
                poisonEffect.SetText("Catalog", catalogName);
            }
            if (!result.TryGetValue(catalogName, out EditorPoisonEffectRoot tagHashRoot))
            {
                tagHashRoot = new EditorPoisonEffectRoot
                {
                    Name = catalogName,
                    EffectIDList = new List<string>()
                };
                result.Add(catalogName, tagHashRoot);
            }
            tagHashRoot.EffectIDList.Add(poisonEffect.ID);
        }

        foreach (var variable in result)
        {
            variable.Value.EffectIDList.Sort(SortEffectList);
        }
        // With no effects at all, one empty default group is returned so callers have a group to
        // show.
        if (result.Count == 0)
        {
            EditorPoisonEffectRoot editorPoisonEffectRoot = new EditorPoisonEffectRoot
            {
                Name = "默认",
                EffectIDList = new List<string>()
            };
            result.Add(editorPoisonEffectRoot.Name, editorPoisonEffectRoot);
        }
        return result;
    }

    /// <summary>
    /// Creates an effect with fixed starting values, its language entry and a default name. The
    /// indexer replaces any effect already under newID. Nothing is saved here; SavePoisonEffectMap
    /// does that later.
    /// </summary>
    public PoisonEffect AddEffect(string newID, ulong modID)
    {
        PoisonEffect poisonEffect = new PoisonEffect
        {
            ID = newID,
            BaseEffectValue = 1,
            AddProgress = 2000,
            Value = 10,
            SkillEffectValue = true,
            ProgressEffectValue = true,
            Type = PoisonEffectType.None,
            ModID = modID,
            TextureName = "0",
            TriggerType = PoisonTriggerType.None,
            EffectProperty = new AdditionalProperty
            {
                effectType = PropertyEffectType.Add,
                IsFactor = false,
                property = CharacterPropertyType.Atk,
                Value = new VariableValue
                {
                    Type = VariableValueType.Value,
                    value = "-1"
                }
            },
        };
        LanguageData languageData = new LanguageData
        {
            ID = poisonEffect.ID,
            Type = (int)LocalizationType.Poison,
            Map = new Dictionary<string, string>()
        };
        poisonEffect.SetText("Name", "未命名毒性");
        AddPoisonEffectLanguageData(modID, languageData);
        PoisonEffectMap[newID] = poisonEffect;
        return poisonEffect;
    }

    /// <summary>
    /// Returns null and changes nothing when newID is taken. Otherwise it clones the effect and its
    /// language entry with CloneObject(true) and files both under newID in the given mod.
    /// </summary>
    public PoisonEffect CloneEffect(PoisonEffect originEffect, string newID, ulong modID)
    {
        if(!PoisonEffectMap.ContainsKey(newID))
        {
            PoisonEffect poisonEffect = originEffect.CloneObject(true);
            poisonEffect.ID = newID;
            poisonEffect.ModID = modID;
            
            PoisonEffectMap.Add(poisonEffect.ID, poisonEffect);
            
            // The language entry is read from the source effect's own mod and stored under the
            // target mod, so an effect can be cloned across mods.
            LanguageData languageData = GetPoisonEffectLanguageData(originEffect.ModID, originEffect.ID).CloneObject(true);
            languageData.ID = newID;
            AddPoisonEffectLanguageData(modID, languageData);
            return poisonEffect;
        }
        return null;
    }

    /// <summary>
    /// Unlike AddEffect and CloneEffect, it saves the owning mod's effects at once. An unknown ID
    /// does nothing.
    /// </summary>
    public void DeleteEffect(string id)
    {
        PoisonEffect poisonEffect = GetPoisonEffect(id);
        if (poisonEffect != null)
        {
            PoisonEffectMap.Remove(id);
            RemovePoisonEffectLanguageData(poisonEffect.ModID, id);
            SavePoisonEffectMap(poisonEffect.ModID);
        }
    }
    
    /// <summary>
    /// Appends entries with Factor 1 in dictionary order and stops as soon as the list holds 4
    /// items. Because it checks the list's total count, items already in the list count toward that
    /// 4.
    /// </summary>
    public void GetFourEffect(List<PoisonEffectData> list)//获取毒性效果
    {
        foreach (var variable in PoisonEffectMap)
        {
            list.Add(new PoisonEffectData
            {
                EffectID = variable.Key,
                Factor = 1
            });
            if(list.Count == 4)
            {
                break;
            }
        }
    }
    /// <summary>
    /// Maps each effect's display name to its ID. When two effects share a name, the one enumerated
    /// later wins.
    /// </summary>
    public void GetEffectNameToIDMap(Dictionary<string, string> map)
    {
        foreach (var variable in PoisonEffectMap)
        {
            map[variable.Value.GetText("Name")] = variable.Key;
        }
    }
    
#endregion

    /// <summary>
    /// Each building hook does nothing or returns 0 or an empty string, so the building module gets
    /// neutral answers from this model.
    /// </summary>
    void IBuildingModel.AddBuilding(int buildingID)
    {
    }
    
    void IBuildingModel.OnBuildingDestroyed(int buildingID)
    {
    }
    
    void IBuildingModel.UnScheduleChr(int chrID)  //角色被脚本设定为空闲，外出也属于空闲行为
    {
    }
    
    int IBuildingModel.GetChrCount(int buildingID)
    {
        return 0;
    }

    String IBuildingModel.GetDispatchName(int buildingID, int chrID)
    {
        return string.Empty;
    }
    
    
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)  //弟子离开门派
    {
    }

    /// <summary>
    /// Saves this mod's effects and language texts through SavePoisonEffectMap.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
        SavePoisonEffectMap(modID);
    }
    
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }
}

/// <summary>
/// Holds one character's progress on a production recipe: the work done so far and the time of its
/// next check.
/// </summary>
public class ProduceWorkData
{
    public int ChrID;  //角色ID
    public float CheckTime;  //检测点
    public float CurrentWorkAmount;  //当前工作量
    public string RecipeID;  //制作配方id
}

/// <summary>
/// A recipe queued for production, with its plan type and the number planned.
/// </summary>
public class PendingProduct
{
    public string RecipeID;
    public ProducePlanType PlanType;
    private int plannedAmount;

    public int PlannedAmount
    {
        get { return plannedAmount; }
        // Out-of-range values are clamped rather than rejected: 120000 is stored as 99999 and -5
        // as 0.
        set { plannedAmount = Mathf.Clamp(value, 0, 99999); }
    }
}

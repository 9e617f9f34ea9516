/*
 * Rewrites game data already held by the model singletons (characters, items, martial skills,
 * modifiers, triggers, quests, maps, shops, point stores and crops) in place, with one static
 * method for each set of changes. Every method takes a mod id and a save flag, and touches only
 * records whose ModID equals that id; Fix4021 instead works on the game data fetched for that id.
 * Edits are made to the objects the models hand out. When save is true, most methods then write
 * their records back through the owning model, some per record and some once per pack after the
 * loop. Fix4011 makes its edits only when save is true, and Fix2017, Fix2026, Fix2029, Fix2030 and
 * Fix2031 never call a save method. Nested trigger functions are walked breadth-first with a
 * pooled queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only static methods and one constant, so it keeps no state of its own; everything read or
/// changed lives in the model singletons reached through their Instance properties.
/// </summary>
public class ModFixer
{
    /// <summary>
    /// The retired item attribute bit (128, the unused flag between IsMoney and NonConsumable) that
    /// Fix2026 clears. It is not in ItemInfoAttributes, whose member count sets the Excel import's
    /// column layout.
    /// </summary>
    private const ItemInfoAttributes GrindCoreMartialRarity = (ItemInfoAttributes)128;

    /// <summary>
    /// Gives each of the pack's characters whose AllianceID is null or empty the AllianceID "0";
    /// characters that already have any other AllianceID are left unchanged.
    /// </summary>
    public static void Fix2017(ulong modID, bool save)
    {
        Dictionary<string, CharacterInfo> chrInfoMap = CharacterModel.Instance.GetAllChrInfoMap();
        foreach (var pair in chrInfoMap)
        {
            var chrInfo = pair.Value;
            if (chrInfo.ModID == modID)
            {
                if (String.IsNullOrEmpty(chrInfo.AllianceID))
                {
                    chrInfo.AllianceID = "0";
                }
            }
        }
    }
    
    /// <summary>
    /// Clears the GrindCoreMartialRarity bit from the Attributes of every item in the pack, leaving
    /// every other attribute bit as it was.
    /// </summary>
    public static void Fix2026(ulong modID, bool save)
    {
        foreach (var pair in ItemModel.Instance.mItemInfoMap)
        {
            if (pair.Value.ModID == modID)
            {
                // The complement keeps all other bits: Attributes 129 (128 plus 1) becomes 1, and
                // an item that lacks bit 128 is unchanged, so running this again has no effect.
                pair.Value.Attributes &= (ItemInfoAttributes)(~GrindCoreMartialRarity);
            }
        }
    }
    
    /// <summary>
    /// Sets CastDistanceMin and CastDistanceMax to 0 on every active move of the pack's skills
    /// whose CastAreaType property is 1 or 4; moves with any other area type keep their distances.
    /// </summary>
    public static void Fix2029(ulong modID, bool save)
    {
        Dictionary<string, MartialSkillInfo> martialSkillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var pair in martialSkillInfos)
        {
            var skillInfo = pair.Value;
            // Skills are filtered on the given modID, so this step touches only the skills of
            // that pack.
            if (skillInfo.ModID != modID || skillInfo.ActiveMovesListMap == null)
            {
                continue;
            }
            foreach (var keyValuePair in skillInfo.ActiveMovesListMap)
            {
                foreach (int moveID in keyValuePair.Value)
                {
                    var moveInfo = skillInfo.GetMoveInfo(moveID);
                    // Move ids that GetMoveInfo does not resolve are passed over, so one missing
                    // move does not stop the rest of the list.
                    if (moveInfo == null)
                    {
                        continue;
                    }

                    int area = moveInfo.GetProperty((int)MartialMoveProperty.CastAreaType);
                    
                    if (area == 4 || area == 1)
                    {
                        moveInfo.SetProperty((int)MartialMoveProperty.CastDistanceMin, 0);
                        moveInfo.SetProperty((int)MartialMoveProperty.CastDistanceMax, 0);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Resets the attack and force factors of the normal moves in the pack's skills, but only in
    /// move lists whose skill type is an attack type.
    /// </summary>
    public static void Fix2030(ulong modID, bool save)
    {
        Dictionary<string, MartialSkillInfo> martialSkillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var pair in martialSkillInfos)
        {
            var skillInfo = pair.Value;
            if (skillInfo.ModID != modID || skillInfo.NormalMovesListMap == null)
            {
                continue;
            }
            foreach (var keyValuePair in skillInfo.NormalMovesListMap)
            {
                // Empty move lists are skipped before the type lookup, so GetSkillTypeInfo is only
                // asked about types that actually hold moves.
                if (keyValuePair.Value.Count <= 0)
                {
                    continue;
                }
                var skillTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(keyValuePair.Key);
                if (!skillTypeInfo.IsAttackType)
                {
                    continue;
                }
                // MoveType is read from the skill, not the move, so the ForceFactor decision is
                // the same for every move in this list.
                int moveType = skillInfo.GetProperty((int)MartialProperty.MoveType);
                foreach (int moveID in keyValuePair.Value)
                {
                    var moveInfo = skillInfo.GetMoveInfo(moveID);
                    if (moveInfo == null)
                    {
                        continue;
                    }
                    // AtkFactor is always set to 100; ForceFactor is also set to 100 only when the
                    // skill's MoveType is nonzero, so with MoveType 0 it keeps whatever value it
                    // had.
                    moveInfo.SetProperty((int)MartialMoveProperty.AtkFactor, 100);
                    if (moveType != 0)
                    {
                        moveInfo.SetProperty((int)MartialMoveProperty.ForceFactor, 100);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works in two stages. First it sets the value of every ChangePercentDamage defence effect to
    /// "1" on the pack's skills, items and modifiers. Then, for the pack's skills, it copies the
    /// cast distances of the first move in each attack-type normal list into the mark cast range.
    /// </summary>
    public static void Fix2031(ulong modID, bool save)
    {
        Dictionary<string, MartialSkillInfo> allMartialSkillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in allMartialSkillInfos)
        {
            if (kv.Value.ModID == modID)
            {
                if (kv.Value.DefenceEffectList != null)
                {
                    foreach (DefenceEffect defenceEffect in kv.Value.DefenceEffectList)
                    {
                        if (defenceEffect.EffectType == DefenceEffectType.ChangePercentDamage)
                        {
                            // The whole EffectValue is replaced by a new VariableValue, so only
                            // its value field ("1") is set and every other field takes its default
                            // rather than keeping its earlier setting.
                            defenceEffect.EffectValue = new VariableValue
                            {
                                value = 1.ToString()
                            };
                        }
                    }
                }

                var skillInfo = kv.Value;
                if (skillInfo.ModID == modID && skillInfo.NormalMovesListMap != null)
                {
                    foreach (var keyValuePair in skillInfo.NormalMovesListMap)
                    {
                        // The Count check guards the Value[0] read below; lists with no moves are
                        // skipped.
                        if (keyValuePair.Value.Count > 0)
                        {
                            var skillTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(keyValuePair.Key);
                            if (!skillTypeInfo.IsAttackType)
                            {
                                continue;
                            }
                            // Only the first move id of each list is read, so any later moves in
                            // the list keep their mark cast range.
                            var moveInfo = skillInfo.GetMoveInfo(keyValuePair.Value[0]);
                            if (moveInfo == null)
                            {
                                continue;
                            }

                            // Copies the cast distance into the mark cast range one to one:
                            // CastDistanceMin 2 and CastDistanceMax 5 give MarkCastRangeMin 2 and
                            // MarkCastRangeMax 5.
                            moveInfo.SetProperty((int)MartialMoveProperty.MarkCastRangeMin,
                                moveInfo.GetProperty((int)MartialMoveProperty.CastDistanceMin));
                            moveInfo.SetProperty((int)MartialMoveProperty.MarkCastRangeMax,
                                moveInfo.GetProperty((int)MartialMoveProperty.CastDistanceMax));
                        }
                    }
                }
            }
        }

        // Items get the same ChangePercentDamage rewrite as the skills above; items without a
        // DefenceEffectList are passed over.
        Dictionary<string, ItemInfo> itemInfos = ItemModel.Instance.mItemInfoMap;
        foreach (var o in itemInfos)
        {
            if (o.Value.ModID == modID)
            {
                if (o.Value.DefenceEffectList != null)
                {
                    foreach (DefenceEffect defenceEffect in o.Value.DefenceEffectList)
                    {
                        if (defenceEffect.EffectType == DefenceEffectType.ChangePercentDamage)
                        {
                            defenceEffect.EffectValue = new VariableValue
                            {
                                value = 1.ToString()
                            };
                        }
                    }
                }
            }
        }
        
        // Modifiers get the same ChangePercentDamage rewrite, which completes the defence-effect
        // pass over skills, items and modifiers.
        Dictionary<string, ModifierInfo> modifierInfos = ModifierModel.Instance.ModifierInfoMap;
        foreach (var o in modifierInfos)
        {
            if (o.Value.ModID == modID)
            {
                if (o.Value.DefenceEffectList != null)
                {
                    foreach (DefenceEffect defenceEffect in o.Value.DefenceEffectList)
                    {
                        if (defenceEffect.EffectType == DefenceEffectType.ChangePercentDamage)
                        {
                            defenceEffect.EffectValue = new VariableValue
                            {
                                value = 1.ToString()
                            };
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs a series of independent passes over the pack's triggers, items, characteristics,
    /// character settings, characters, map entities and shops, rewriting fields into the form the
    /// rest of the code reads. Each pass saves on its own terms when save is true.
    /// </summary>
    public static void Fix3000(ulong modID, bool save)
    {
        // 修复Trigger
        Dictionary<string, Trigger> triggerMap = TriggerModel.Instance.GetAllTriggers();
        foreach (var kv in triggerMap)
        {
            if (kv.Value.ModID == modID)
            {
                if (kv.Value.mActions != null)
                {
                    // Walks the trigger's action functions breadth-first. The top-level actions
                    // are queued first, and each nested function found in an argument is queued
                    // behind them. The pooled queue is only used inside this using block.
                    using (QueuePool<CustomFunction>.Block(out var functionQueue))
                    {
                        var actions = kv.Value.mActions;
                        foreach (var mAction in actions)
                        {
                            functionQueue.Enqueue(mAction);
                        }
                        while (functionQueue.Count > 0)
                        {
                            var customFunction = functionQueue.Dequeue();
                            // A SetVariable function is renamed to SetTriggerVariable, and its own
                            // arguments are not queued, so any functions nested inside it are not
                            // visited.
                            if (customFunction.FuncType == "SetVariable")
                            {
                                customFunction.FuncType = "SetTriggerVariable";
                            }
                            else
                            {
                                foreach (FunctionArg functionArg in customFunction.ArgList)
                                {
                                    // Only arguments with ValueType 0 have their FunctionValue
                                    // queued; arguments of any other value type are treated as
                                    // leaves.
                                    if (functionArg.ValueType == 0)
                                    {
                                        functionQueue.Enqueue(functionArg.FunctionValue);
                                    }
                                }
                            }
                        }
                    }

                    // Saving sits inside the mActions check, so a trigger of the pack with no
                    // action list is neither changed nor saved.
                    if (save)
                    {
                        TriggerModel.Instance.SaveTrigger(kv.Value);
                    }
                }
            }
        }
        // 修复Item
        foreach (var kv in ItemModel.Instance.mItemInfoMap)
        {
            if (kv.Value.ModID == modID)
            {
                // The "Projectile" property holds a key into ProjectileMap. The value found there
                // is written to ProjectileSP, and the property is then removed, so a second run
                // finds nothing to move.
                if (kv.Value.Properties.TryGetValue("Projectile", out var pid))
                {
                    // When pid is not in ProjectileMap, TryGetValue leaves art at its type's
                    // default, and that default is still written to ProjectileSP below.
                    ItemModel.Instance.mGameData.ProjectileMap.TryGetValue(pid, out var art);
                    kv.Value.SetStringField(ItemInfoStringField.ProjectileSP, art);
                    kv.Value.Properties.Remove("Projectile");
                }
                // Every item of the pack is saved, whether or not it had a Projectile property.
                if (save)
                {
                    ItemModel.Instance.SaveItemInfo(kv.Key);
                }
            }
        }

        foreach (var kv in CharacterModel.Instance.mCharacteristicMap)
        {
            if (kv.Value.ModID == modID)
            {
                // A Mutex of "-1" counts as no mutex. Any other non-null value becomes the single
                // entry of MutexList, and Mutex is cleared.
                if (kv.Value.Mutex != null && kv.Value.Mutex != "-1")
                {
                    kv.Value.MutexList = new List<string> { kv.Value.Mutex };
                    kv.Value.Mutex = null;
                }

                // FavorSkill and HateSkill are indexes into SchoolKnowledgeIDList. For example,
                // FavorSkill 2 selects the third id. An index outside the list leaves
                // FavorKnowledge or HateKnowledge unchanged.
                if (kv.Value.FavorSkill >= 0 && kv.Value.FavorSkill < KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.Count)
                {
                    kv.Value.FavorKnowledge = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList[kv.Value.FavorSkill];
                }
                if (kv.Value.HateSkill >= 0 && kv.Value.HateSkill < KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.Count)
                {
                    kv.Value.HateKnowledge = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList[kv.Value.HateSkill];
                }
            }
        }
        // Characteristics are saved once for the whole pack, after every one of them has been
        // rewritten.
        if (save)
        {
            CharacterModel.Instance.SaveAllCharacteristics(modID);
        }

        foreach (Dictionary<string, CharacterSetting> dic in CharacterModel.Instance.mChrSettingMaps)
        {
            foreach (var kv in dic)
            {
                var charSetting = kv.Value;
                if (charSetting.ModID == modID)
                {
                    if (charSetting.SkillMap != null)
                    {
                        // KnowledgeMap is replaced rather than merged, so it ends up holding
                        // exactly the entries converted from SkillMap.
                        charSetting.KnowledgeMap = new Dictionary<string, int>();
                        foreach (var kv2 in charSetting.SkillMap)
                        {
                            // Each SkillMap key is an index into SchoolKnowledgeIDList, and each
                            // value is multiplied by 25: an entry with key 0 and value 3 becomes
                            // the first school knowledge id with 75.
                            var id = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList[kv2.Key];
                            charSetting.KnowledgeMap.Add(id, kv2.Value * 25);
                        }
                    }
                    
                }
            }
        }
        
        if (save)
        {
            CharacterModel.Instance.SaveAllChrSettings(modID);
        }

        foreach (var kv in CharacterModel.Instance.mChrInfoMap)
        {
            CharacterInfo info = kv.Value;
            if (info.ModID != modID)
            {
                continue;
            }
            // When the preset has RandomSkill, every school knowledge gets the preset's SkillPoint
            // range scaled by 25 as its level range. Existing entries for other knowledge ids are
            // kept.
            if (info.Preset != null)
            {
                if (info.Preset.RandomSkill)
                {
                    // The scaling matches the SkillMap conversion above: SkillPoint Min 2 and Max
                    // 4 give Lvl 50 and MaxLvl 100.
                    int min = info.Preset.SkillPoint.Min * 25;
                    int max = info.Preset.SkillPoint.Max * 25;
                    if (info.KnowledgeMap == null)
                    {
                        info.KnowledgeMap = new Dictionary<string, ChrInfoKnowledge>();
                    }

                    foreach (string knowledge in KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList)
                    {
                        // The indexer overwrites any existing entry for the same knowledge id
                        // instead of throwing, as Add would do for a key that is already present.
                        info.KnowledgeMap[knowledge] = new ChrInfoKnowledge
                        {
                            ID = knowledge,
                            Lvl = min,
                            MaxLvl = max
                        };
                    }
                }
                // RandomMartial copies the preset's martial level range onto every martial skill
                // the character already has; no martial skill is added.
                if (info.Preset.RandomMartial && info.MartialSkillMap != null)
                {
                    foreach (KeyValuePair<string, ChrInfoMartial> martialPair in info.MartialSkillMap)
                    {
                        martialPair.Value.Lvl = info.Preset.MartialLevelMin;
                        martialPair.Value.MaxLvl = info.Preset.MartialLevelMax;
                    }
                }
            }
            // Every character of the pack is saved, including those without a preset.
            if (save)
            {
                CharacterModel.Instance.SaveChrInfo(info);
            }
        }

        foreach (var kv in MapEntityModel.Instance.mEntityInfoDict)
        {
            MapEntityInfo entityInfo = kv.Value;
            if (kv.Value.ModID != modID)
            {
                continue;
            }

            // The ItemPool dictionary is turned into an ItemPools list holding a single pool of
            // type 0. Its items are appended in the dictionary's enumeration order, and ItemPool
            // is then nulled so the conversion is not repeated.
            if (kv.Value.ItemPool != null)
            {
                kv.Value.ItemPools = new List<ItemPool>();
                kv.Value.ItemPools.Add(new ItemPool
                {
                    PoolType = 0,
                    ItemList = new List<RandomItem>()
                });
                List<RandomItem> list = kv.Value.ItemPools[0].ItemList;
                foreach (KeyValuePair<string, RandomItem> keyValuePair2 in kv.Value.ItemPool)
                {
                    list.Add(keyValuePair2.Value);
                }
                kv.Value.ItemPool = null;
            }

            // For each attribute key in AttributeToPropertyMap that the entity has, the mapped
            // property bits are ORed in. Bits that are already set are kept, and no bit is ever
            // cleared.
            foreach (var kv2 in MapEntityModel.Instance.mGameData.AttributeToPropertyMap)
            {
                if (entityInfo.CheckAttributes((EntityAttributes)kv2.Key))
                {
                    entityInfo.Property |= (EntityProperty)kv2.Value;
                }
            }
            // Each attribute the entity has in AttributeToFunctionMap turns the mapped function
            // on. EntityFunctionMap is created only when the first such attribute is found, so an
            // entity with none keeps a null map.
            foreach (var kv2 in MapEntityModel.Instance.mGameData.AttributeToFunctionMap)
            {
                if (entityInfo.CheckAttributes((EntityAttributes)kv2.Key))
                {
                    if (entityInfo.EntityFunctionMap == null)
                    {
                        entityInfo.EntityFunctionMap = new Dictionary<int, bool>();
                    }

                    entityInfo.EntityFunctionMap[kv2.Value] = true;
                }
            }
            if (save)
            {
                MapEntityModel.Instance.SaveEntityInfo(entityInfo);
            }
        }

        foreach (var kv in ShopModel.Instance.ShopInfoMap)
        {
            if (kv.Value.ModID == modID)
            {
                // Shops of type 16 become type 15; shops of every other type are left alone.
                if (kv.Value.Type == 16)
                {
                    kv.Value.Type = 15;
                }
            }
        }
        // Shops are saved once for the whole pack through SaveByEditor, after the loop.
        if (save)
        {
            ShopModel.Instance.SaveByEditor(modID);
        }
    }
    
    /// <summary>
    /// Renumbers alliance member presets and pads each list to nine entries, then rewrites region
    /// data on the pack's maps. Each changed record is saved on its own when save is true.
    /// </summary>
    public static void Fix3013(ulong modID, bool save)
    {
        foreach (var kv in AllianceModel.Instance.AllianceInfoMap)
        {
            AllianceInfo allianceInfo = kv.Value;
            if (allianceInfo.ModID != modID)
            {
                continue;
            }
            
            if (allianceInfo.MemberPrestList != null)
            {
                // Generation is set to the list position, so existing presets are renumbered 0, 1,
                // 2 in their current order.
                for (int i = 0; i < allianceInfo.MemberPrestList.Count; i++)
                {
                    allianceInfo.MemberPrestList[i].Generation = i;
                }
            }
            else
            {
                allianceInfo.MemberPrestList = new List<AllianceEntityInfo>();
            }
            
            // Pads the list up to nine entries with the following generations. A list of 4 keeps
            // generations 0 to 3 and gains 5 new entries, 4 to 8. A list that already holds nine
            // or more entries is neither padded nor cut.
            for (int i = allianceInfo.MemberPrestList.Count; i < 9; i++)
            {
                allianceInfo.MemberPrestList.Add(new AllianceEntityInfo
                {
                    Generation = i
                });
            }

            if (save)
            {
                AllianceModel.Instance.SaveAllianceInfo(kv.Key);
            }
        }
        
        foreach (var kv in MapModel.Instance.mMapInfoDict)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            // fix 标注regionPos
            MapModel.Instance.SetRegionPos(kv.Key, false);
            foreach (var kv2 in kv.Value.RegionDataDict)
            {
                // A RegionShopType of 0 is changed to -1; any other value is kept.
                if (kv2.Value.RegionShopType == 0) {
                    kv2.Value.RegionShopType = -1;
                }
            }
            if (save)
            {
                MapModel.Instance.SaveMapByEditor(kv.Key, true);
            }
        }
    }
    
    /// <summary>
    /// For stages that trace an entity but have no TraceEntityList, creates that list with
    /// TraceEntityIdx as its only entry.
    /// </summary>
    public static void Fix3015(ulong modID, bool save)
    {
        foreach (var kv in RandomQuestModel.Instance.mQuestInfoMap)
        {
            if (kv.Value.ModID != modID || kv.Value.QuestStages == null)
            {
                continue;
            }

            // Quests of the pack without a stage list are skipped above, so QuestStages is
            // non-null here.
            foreach (var stage in kv.Value.QuestStages)
            {
                // Stages that already have a TraceEntityList are left as they are, so a repeat run
                // adds nothing.
                if (stage.HasTraceEntity && stage.TraceEntityList == null)
                {
                    stage.TraceEntityList = new List<int>();
                    stage.TraceEntityList.Add(stage.TraceEntityIdx);
                }
            }

            if (save)
            {
                RandomQuestModel.Instance.SaveQuestInfo(kv.Key);
            }
        }
    }
    /// <summary>
    /// Moves a stage's DynamicTriggerIdx into a new DynamicTriggerList, but only when the index
    /// points inside the quest's TriggerList.
    /// </summary>
    public static void Fix3016(ulong modID, bool save)
    {
        foreach (var kv in RandomQuestModel.Instance.mQuestInfoMap)
        {
            RandomQuestInfo questInfo = kv.Value;
            if (questInfo.ModID != modID || questInfo.QuestStages == null)
            {
                continue;
            }

            foreach (var stage in questInfo.QuestStages)
            {
                // The index must fall inside TriggerList. With 3 triggers, index 2 is moved and
                // index 3 is skipped; a negative index means no trigger.
                if (stage.DynamicTriggerIdx >= 0 && questInfo.TriggerList != null && questInfo.TriggerList.Count > stage.DynamicTriggerIdx)
                {
                    stage.DynamicTriggerList = new List<int>();
                    stage.DynamicTriggerList.Add(stage.DynamicTriggerIdx);
                    // Setting the index to -1 makes the first check fail on a later run, so the
                    // list is built only once.
                    stage.DynamicTriggerIdx = -1;
                }
            }

            if (save)
            {
                RandomQuestModel.Instance.SaveQuestInfo(kv.Key);
            }
        }
    }
    
    /// <summary>
    /// Builds QuestStageMap from the QuestStages list, giving the stages sequential ids, and then
    /// drops the list.
    /// </summary>
    public static void Fix3018(ulong modID, bool save)
    {
        foreach (var kv in QuestModel.Instance.mQuestInfoMap)
        {
            QuestInfo questInfo = kv.Value;
            if (questInfo.ModID != modID)
            {
                continue;
            }

            // The map is replaced for every quest of the pack, so a quest whose QuestStages is
            // null ends up with an empty map.
            questInfo.QuestStageMap = new Dictionary<int, QuestStage>();
            if (questInfo.QuestStages != null)
            {
                // Stage ids follow list order starting at 0. Three stages get ids 0, 1 and 2, and
                // NextStageID becomes 3, the first id still free.
                int nextID = 0;
                foreach (var stage in questInfo.QuestStages)
                {
                    stage.ID = nextID;
                    questInfo.QuestStageMap[nextID] = stage;
                    nextID++;
                }

                questInfo.NextStageID = nextID;
                questInfo.QuestStages = null;
            }

            if (save)
            {
                QuestModel.Instance.SaveQuestInfo(kv.Key);
            }
        }
    }
    
    /// <summary>
    /// Sets NextTextID on each stage from its last message, and sets every stage's NextStage to -1.
    /// It reads QuestStageMap, the map Fix3018 builds.
    /// </summary>
    public static void Fix3029(ulong modID, bool save)
    {
        foreach (var kv in QuestModel.Instance.mQuestInfoMap)
        {
            QuestInfo questInfo = kv.Value;
            if (questInfo.ModID != modID)
            {
                continue;
            }

            foreach (var stagePair in questInfo.QuestStageMap)
            {
                QuestStage stage = stagePair.Value;
                if (stage.MessageList != null && stage.MessageList.Count > 0)
                {
                    // The last message's TextID must parse as an integer, and the next free id is
                    // one past it: TextID "12" gives NextTextID 13. Stages without messages keep
                    // their NextTextID.
                    stage.NextTextID = Int32.Parse(stage.MessageList[stage.MessageList.Count -1].TextID) + 1;
                }
                stage.NextStage = -1;
            }

            if (save)
            {
                QuestModel.Instance.SaveQuestInfo(kv.Key);
            }
        }
    }
    
    /// <summary>
    /// Scales the map position of every shown map in the pack by 1.5; maps that are not shown keep
    /// their position.
    /// </summary>
    public static void Fix3049(ulong modID, bool save)
    {
        foreach (var kv in MapModel.Instance.mMapInfoDict)
        {
            MapInfo mapInfo = kv.Value;
            if (mapInfo.ModID != modID || !mapInfo.IsShow)
            {
                continue;
            }

            // Each run multiplies again: a position of (100, 40) becomes (150, 60) after one run
            // and (225, 90) after two.
            mapInfo.Posx *= 1.5f;
            mapInfo.Posy *= 1.5f;
            if (save)
            {
                MapModel.Instance.SaveMapByEditor(kv.Key, true);
            }
        }
    }
    
    /// <summary>
    /// Derives each character setting's Usage flags from its OnlyBeginning, NoFamily and NoJiazu
    /// flags, then saves the pack's settings once.
    /// </summary>
    public static void Fix4006(ulong modID, bool save)
    {
        foreach (var kv in CharacterModel.Instance.mChrSettingMaps)
        {
            foreach (var kv2 in kv)
            {
                CharacterSetting charSetting = kv2.Value;
                if (charSetting.ModID != modID)
                {
                    continue;
                }

                // OnlyBeginning wins over the other two flags. Usage becomes Begining alone, and
                // NoFamily and NoJiazu are not read.
                if (charSetting.OnlyBeginning)
                {
                    charSetting.Usage = ChrSettingUsage.Begining;
                }
                else {
                    // Starts from all four usages and removes the excluded ones. For example,
                    // NoFamily true and NoJiazu false give Begining, Other and Jiazu.
                    charSetting.Usage = ChrSettingUsage.Begining | ChrSettingUsage.Other | ChrSettingUsage.Family | ChrSettingUsage.Jiazu;
                    if (charSetting.NoFamily) {
                        charSetting.Usage &= ~ChrSettingUsage.Family;
                    }
                    if (charSetting.NoJiazu) {
                        charSetting.Usage &= ~ChrSettingUsage.Jiazu;
                    }
                }
            }
        }
        
        if (save)
        {
            CharacterModel.Instance.SaveAllChrSettings(modID);
        }
    }
    
    /// <summary>
    /// Copies a skill's CommonAnimIDMap into the animation ids of each of its attack types through
    /// SetAnimID, then clears CommonAnimIDMap.
    /// </summary>
    public static void Fix4010(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            
            if (kv.Value.CommonAnimIDMap == null)
            {
                continue;
            }
            
            // Each attack type in TypeList receives every entry of the common map, with the map
            // key cast to AvatarAnimType. Types that are not attack types get nothing.
            foreach (var typeID in kv.Value.TypeList)
            {
                var skillTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(typeID);
                if (skillTypeInfo.IsAttackType)
                {
                    foreach (var pair in kv.Value.CommonAnimIDMap)
                    {
                        kv.Value.SetAnimID(typeID, (AvatarAnimType)pair.Key, pair.Value);
                    }
                }
            }
            // The common map is nulled for every skill of the pack that had one, including skills
            // with no attack type, whose entries are then not copied anywhere.
            kv.Value.CommonAnimIDMap = null;
        }
        
        if (save)
        {
            MartialSkillModel.Instance.SaveAllMartialInfos(modID);
        }
    }

    /// <summary>
    /// Adds a fourth argument (ParamIndex 3, ValueType 4, BoolValue false) to every RecoverChrHP,
    /// RecoverChrMP, RecoverEntityHP and RecoverEntityMP function. This covers the pack's triggers
    /// and the triggers held in its modifiers' TriggerMaps.
    /// </summary>
    public static void Fix4011(ulong modID, bool save)
    {
        // Every edit here sits inside this check, so with save false nothing is changed at all.
        if (save)
        {
            var triggers = TriggerModel.Instance.GetAllTriggers();
            foreach (var kv in triggers)
            {
                if (kv.Value.ModID != modID)
                {
                    continue;
                }
                // The queue is taken from the pool with Get and handed back with Recycle once this
                // trigger's walk ends.
                var queue = QueuePool<CustomFunction>.Get();
                if (kv.Value.mEvents != null)
                {
                    foreach (var customFunction in kv.Value.mEvents)
                    {
                        queue.Enqueue(customFunction);
                    }
                }

                if (kv.Value.mConditions != null)
                {
                    foreach (var customFunction in kv.Value.mConditions)
                    {
                        queue.Enqueue(customFunction);
                    }
                }

                if (kv.Value.mActions != null)
                {
                    foreach (var customFunction in kv.Value.mActions)
                    {
                        queue.Enqueue(customFunction);
                    }
                }

                // Breadth-first walk over events, conditions and actions. Any argument with a
                // non-null FunctionValue queues that function, whatever the argument's ValueType.
                while (queue.Count > 0)
                {
                    var customFunction = queue.Dequeue();
                    foreach (var arg in customFunction.ArgList)
                    {
                        if (arg.FunctionValue != null)
                        {
                            queue.Enqueue(arg.FunctionValue);
                        }
                    }

                    if (customFunction.FuncType != "RecoverChrHP"
                        && customFunction.FuncType != "RecoverChrMP"
                        && customFunction.FuncType != "RecoverEntityHP"
                        && customFunction.FuncType != "RecoverEntityMP")
                    {
                        continue;
                    }
                    // The argument is appended on each run, so a function processed twice gains
                    // two extra arguments.
                    customFunction.ArgList.Add(new FunctionArg { ParamIndex = 3, ValueType = 4, BoolValue = false });
                }
        
                QueuePool<CustomFunction>.Recycle(queue);
            }
            // Triggers are saved together for the pack after all of them are updated, and before
            // the modifier pass begins.
            TriggerModel.Instance.SaveByEditor(modID);
            
            var modifierMap = ModifierModel.Instance.ModifierInfoMap;
            foreach (var pair in modifierMap)
            {
                if (pair.Value.ModID != modID)
                {
                    continue;
                }
                if (pair.Value.TriggerMap == null)
                {
                    continue;
                }
                // Each trigger in a modifier's TriggerMap gets the same walk and the same added
                // argument as the standalone triggers above.
                foreach (var kv2 in pair.Value.TriggerMap)
                {
                    var queue = QueuePool<CustomFunction>.Get();
                    if (kv2.Value.mEvents != null)
                    {
                        foreach (var customFunction in kv2.Value.mEvents)
                        {
                            queue.Enqueue(customFunction);
                        }
                    }
                    if (kv2.Value.mConditions != null)
                    {
                        foreach (var customFunction in kv2.Value.mConditions)
                        {
                            queue.Enqueue(customFunction);
                        }
                    }
                    if (kv2.Value.mActions != null)
                    {
                        foreach (var customFunction in kv2.Value.mActions)
                        {
                            queue.Enqueue(customFunction);
                        }
                    }
                    while (queue.Count > 0)
                    {
                        var customFunction = queue.Dequeue();
                        foreach (var arg in customFunction.ArgList)
                        {
                            if (arg.FunctionValue != null)
                            {
                                queue.Enqueue(arg.FunctionValue);
                            }
                        }
                        if (customFunction.FuncType != "RecoverChrHP"
                            && customFunction.FuncType != "RecoverChrMP"
                            && customFunction.FuncType != "RecoverEntityHP"
                            && customFunction.FuncType != "RecoverEntityMP")
                        {
                            continue;
                        }
                        customFunction.ArgList.Add(new FunctionArg { ParamIndex = 3, ValueType = 4, BoolValue = false });
                    }
                    QueuePool<CustomFunction>.Recycle(queue);
                }
            }
            // Modifiers are saved together for the pack once their triggers are updated.
            ModifierModel.Instance.SaveAllModifierInfo(modID);
        }
    }

    /// <summary>
    /// Folds each perform modifier's and perform effect's OptionalResults list into its single
    /// OptionalResult value with bitwise OR, then nulls the list.
    /// </summary>
    public static void Fix4016(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            // flag records whether any list was folded in this skill, so only skills that actually
            // changed are saved.
            bool flag = false;
            if (kv.Value.ActiveMovesListMap != null)
            {
                foreach (var pair in kv.Value.ActiveMovesListMap)
                {
                    foreach (var moveId in pair.Value)
                    {
                        var moveInfo = kv.Value.GetMoveInfo(moveId);
                        if (moveInfo == null)
                        {
                            continue;
                        }
                        // The null-conditional means a move without PerformInfo is skipped here
                        // instead of throwing.
                        if (moveInfo.PerformInfo?.PerformModifiers != null)
                        {
                            foreach (var performModifier in moveInfo.PerformInfo.PerformModifiers)
                            {
                                if (performModifier.OptionalResults != null)
                                {
                                    flag = true;
                                    foreach (var optionalResult in performModifier.OptionalResults)
                                    {
                                        // ORing keeps bits that are already set: values 1 and 4
                                        // folded into an OptionalResult of 0 give 5.
                                        performModifier.OptionalResult |= optionalResult;
                                    }
                                    // Nulling the list makes a repeat run skip this modifier, so
                                    // the fold is done only once.
                                    performModifier.OptionalResults = null;
                                }
                            }
                        }
                        if (moveInfo.PerformInfo?.PerformEffects != null)
                        {
                            foreach (var performEffectInfo in moveInfo.PerformInfo.PerformEffects)
                            {
                                if (performEffectInfo.OptionalResults != null)
                                {
                                    flag = true;
                                    foreach (var optionalResult in performEffectInfo.OptionalResults)
                                    {
                                        performEffectInfo.OptionalResult |= optionalResult;
                                    }
                                    performEffectInfo.OptionalResults = null;
                                }
                            }
                        }
                    }
                }
            }
            if (flag && save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Key);
            }
        }
    }
    /// <summary>
    /// Sets the value of every IgnoreDefence effect to the fixed number "0.5". This covers the
    /// attack effects of the pack's skills, modifiers and items and the perform effects of its
    /// skills' active moves.
    /// </summary>
    public static void Fix4018(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            var flag = false;
            if (kv.Value.AttackEffectList != null && kv.Value.AttackEffectList.Count > 0)
            {
                foreach (var attackEffectInfo in kv.Value.AttackEffectList)
                {
                    if (attackEffectInfo.EffectType == AttackEffectType.IgnoreDefence)
                    {
                        flag = true;
                        // A new VariableValue of type Value replaces any earlier value, whatever
                        // it held before.
                        attackEffectInfo.EffectValue = new VariableValue();
                        attackEffectInfo.EffectValue.Type = VariableValueType.Value;
                        attackEffectInfo.EffectValue.value = "0.5";
                    }
                }
            }
            if (kv.Value.ActiveMovesListMap != null)
            {
                foreach (var pair in kv.Value.ActiveMovesListMap)
                {
                    foreach (var moveId in pair.Value)
                    {
                        var moveInfo = kv.Value.GetMoveInfo(moveId);
                        if (moveInfo == null)
                        {
                            continue;
                        }
                        if (moveInfo.PerformInfo?.PerformEffects != null)
                        {
                            foreach (var performEffectInfo in moveInfo.PerformInfo.PerformEffects)
                            {
                                // Perform effects get the same "0.5" value as attack effects, and
                                // flag is shared with them, so one save covers both kinds of
                                // change.
                                if (performEffectInfo.EffectType == PerformEffect.IgnoreDefence)
                                {
                                    flag = true;
                                    performEffectInfo.Value = new VariableValue
                                    {
                                        Type = VariableValueType.Value,
                                        value = "0.5"
                                    };
                                }
                            }
                        }
                    }
                }
            }
            // Only skills in which at least one IgnoreDefence effect was found are saved.
            if (flag && save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Value);
            }
        }
        // Modifiers get the same attack-effect rewrite and are saved one by one when changed.
        foreach (var kv in ModifierModel.Instance.ModifierInfoMap)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.AttackEffectList == null || kv.Value.AttackEffectList.Count == 0)
            {
                continue;
            }
            var flag = false;
            foreach (var attackEffectInfo in kv.Value.AttackEffectList)
            {
                if (attackEffectInfo.EffectType == AttackEffectType.IgnoreDefence)
                {
                    flag = true;
                    attackEffectInfo.EffectValue = new VariableValue();
                    attackEffectInfo.EffectValue.Type = VariableValueType.Value;
                    attackEffectInfo.EffectValue.value = "0.5";
                }
            }
            if (flag && save)
            {
                ModifierModel.Instance.SaveModifierInfo(kv.Value);
            }
        }
        // Items get the same attack-effect rewrite and are saved by key when changed.
        foreach (var kv in ItemModel.Instance.mItemInfoMap)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.AttackEffectList == null || kv.Value.AttackEffectList.Count == 0)
            {
                continue;
            }
            var flag = false;
            foreach (var attackEffectInfo in kv.Value.AttackEffectList)
            {
                if (attackEffectInfo.EffectType == AttackEffectType.IgnoreDefence)
                {
                    flag = true;
                    attackEffectInfo.EffectValue = new VariableValue();
                    attackEffectInfo.EffectValue.Type = VariableValueType.Value;
                    attackEffectInfo.EffectValue.value = "0.5";
                }
            }
            if (flag && save)
            {
                ItemModel.Instance.SaveItemInfo(kv.Key);
            }
        }
    }
    
    /// <summary>
    /// Renames each crop in the pack's farm data after the colorless name of its first product's
    /// first item.
    /// </summary>
    public static void Fix4021(ulong modID, bool save)
    {
        // When the pack has no farm game data, nothing is done.
        var gameData = FarmModel.Instance.GetModGameData(modID);
        if (gameData != null)
        {
            var flag = false;
            foreach (var kv in gameData.CropInfoMap)
            {
                if (kv.Value.Products == null)
                {
                    continue;
                }
                if (kv.Value.Products.Count == 0)
                {
                    continue;
                }
                // Crops are skipped when there is no first product or that product lists no items,
                // so the index reads below stay in range.
                if (kv.Value.Products[0].ItemList == null || kv.Value.Products[0].ItemList.Count == 0)
                {
                    continue;
                }
                // Only when the item id resolves does the crop take its ColorlessName; a crop
                // whose item is not found keeps its NameID.
                if (ItemModel.Instance.TryGetItemInfo(kv.Value.Products[0].ItemList[0].InfoID, out var itemInfo))
                {
                    flag = true;
                    kv.Value.NameID = itemInfo.ColorlessName;
                }
            }
            // Farm data is saved once for the pack, and only when at least one crop was renamed.
            if (flag && save)
            {
                FarmModel.Instance.SaveInfo(modID);
            }
        }
    }
    /// <summary>
    /// Calls Fix on every battle effect config in the animation infos of the pack's skills.
    /// </summary>
    public static void Fix4022(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.AnimInfoMap == null || kv.Value.AnimInfoMap.Count == 0)
            {
                continue;
            }
            foreach (var kv2 in kv.Value.AnimInfoMap)
            {
                if (kv2.Value.EffectList != null)
                {
                    foreach (var battleEffectConfig in kv2.Value.EffectList)
                    {
                        battleEffectConfig.Fix();
                    }
                }
            }
            // Every skill with a non-empty AnimInfoMap is saved, even when none of its animations
            // has an effect list.
            if (save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Key);
            }
        }
    }
    /// <summary>
    /// Marks every effect over time as negative on the pack's modifiers that lack the IsBuff flag,
    /// then saves the pack's modifiers once.
    /// </summary>
    public static void Fix4023(ulong modID, bool save)
    {
        // flag is shared across all modifiers, so one changed modifier is enough to trigger the
        // single save at the end.
        bool flag = false;
        foreach (var kv in ModifierModel.Instance.ModifierInfoMap)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.EffectOverTimes == null || kv.Value.EffectOverTimes.Count <= 0)
            {
                continue;
            }
            // Buff modifiers are left unchanged. For all others, every effect over time gets
            // IsNegative set to true.
            if (!kv.Value.HasFlag(ModifierFlags.IsBuff))
            {
                flag = true;
                foreach (var effectOverTime in kv.Value.EffectOverTimes)
                {
                    effectOverTime.IsNegative = true;
                }
            }
        }
        if (flag && save)
        {
            ModifierModel.Instance.SaveAllModifierInfo(modID);
        }
    }
    /// <summary>
    /// Sets the value of every Knockback perform effect on the pack's skills' active moves to the
    /// fixed number "1". Only skills where such an effect was found are saved.
    /// </summary>
    public static void Fix4024(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.ActiveMovesListMap == null || kv.Value.ActiveMovesListMap.Count == 0)
            {
                continue;
            }
            var flag = false;
            foreach (var pair in kv.Value.ActiveMovesListMap)
            {
                foreach (var moveId in pair.Value)
                {
                    var moveInfo = kv.Value.GetMoveInfo(moveId);
                    if (moveInfo == null)
                    {
                        continue;
                    }
                    if (moveInfo.PerformInfo.PerformEffects == null)
                    {
                        continue;
                    }
                    foreach (var performEffectInfo in moveInfo.PerformInfo.PerformEffects)
                    {
                        if (performEffectInfo.EffectType == PerformEffect.Knockback)
                        {
                            flag = true;
                            performEffectInfo.Value = new VariableValue
                            {
                                Type = VariableValueType.Value,
                                value = 1.ToString()
                            };
                        }
                    }
                }
            }
            if (flag && save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Value);
            }
        }
    }

    /// <summary>
    /// Sets trigger types on the perform effects and perform modifiers of every active move in the
    /// pack's skills.
    /// </summary>
    public static void Fix5002(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.ActiveMovesListMap == null || kv.Value.ActiveMovesListMap.Count == 0)
            {
                continue;
            }
            var flag = false;
            foreach (var pair in kv.Value.ActiveMovesListMap)
            {
                foreach (var moveId in pair.Value)
                {
                    var moveInfo = kv.Value.GetMoveInfo(moveId);
                    if (moveInfo == null)
                    {
                        continue;
                    }
                    if (moveInfo.PerformInfo.PerformEffects != null && moveInfo.PerformInfo.PerformEffects.Count > 0)
                    {
                        flag = true;
                        foreach (var performEffectInfo in moveInfo.PerformInfo.PerformEffects)
                        {
                            // Each perform effect takes the default trigger type stored for its
                            // effect type, looked up by the type's integer value. The default map
                            // must hold an entry for every effect type that appears.
                            performEffectInfo.TriggerType = MartialSkillModel.Instance.mGameData.DefaultPerformEffectTriggerTypeMap[(int)performEffectInfo.EffectType];
                        }
                    }
                    if (moveInfo.PerformInfo.PerformModifiers != null && moveInfo.PerformInfo.PerformModifiers.Count > 0)
                    {
                        flag = true;
                        foreach (var performModifierInfo in moveInfo.PerformInfo.PerformModifiers)
                        {
                            // All perform modifiers get OnMoveCast, whatever their trigger type
                            // was before.
                            performModifierInfo.TriggerType = AttackEffectTriggerType.OnMoveCast;
                        }
                    }
                }
            }
            if (flag && save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Value);
            }
        }
    }

    /// <summary>
    /// Converts each active move's SubMoveList of ids into a ChildMoveList of ChildMove entries,
    /// then nulls SubMoveList.
    /// </summary>
    public static void Fix5005(ulong modID, bool save)
    {
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.ActiveMovesListMap == null || kv.Value.ActiveMovesListMap.Count == 0)
            {
                continue;
            }
            var flag = false;
            foreach (var pair in kv.Value.ActiveMovesListMap)
            {
                foreach (var moveId in pair.Value)
                {
                    var moveInfo = kv.Value.GetMoveInfo(moveId);
                    // Moves with no sub-moves are skipped, which also skips moves already
                    // converted, since their SubMoveList is null.
                    if (moveInfo == null || moveInfo.SubMoveList == null || moveInfo.SubMoveList.Count == 0)
                    {
                        continue;
                    }
                    flag = true;
                    // ChildMoveList is replaced, and the child moves keep the order of
                    // SubMoveList. Each one starts with Show false.
                    moveInfo.ChildMoveList = new List<ChildMove>();
                    foreach (var subMoveId in moveInfo.SubMoveList)
                    {
                        var childMove = new ChildMove()
                        {
                            ID = subMoveId,
                            Show = false
                        };
                        moveInfo.ChildMoveList.Add(childMove);
                    }
                    moveInfo.SubMoveList = null;
                }
            }
            if (flag && save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Value);
            }
        }
    }

    /// <summary>
    /// Runs three passes, each with its own save: it resets shop goods quality, renumbers
    /// point-store goods, and fills in missing move effect types and attack factors on the pack's
    /// skills.
    /// </summary>
    public static void Fix5008(ulong modID, bool save)
    {
        var flag = false;
        foreach (var kv in ShopModel.Instance.ShopInfoMap)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            // Every goods entry of the pack's shops gets Quality -1.
            if (kv.Value.GoodsList != null && kv.Value.GoodsList.Count > 0)
            {
                flag = true;
                foreach (var shopItem in kv.Value.GoodsList)
                {
                    shopItem.Quality = -1;
                }
            }
        }
        if (flag && save)
        {
            ShopModel.Instance.SaveByEditor(modID);
        }
        // flag is reset so that the point-store save depends only on point-store changes.
        flag = false;
        foreach (var kv in PointStoreModel.Instance.StoreInfoMap)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            // NextGoodsID is reset even for stores without goods. Goods are then numbered from 0
            // in list order: three goods get ids 0, 1 and 2, and NextGoodsID ends at 3.
            kv.Value.NextGoodsID = 0;
            if (kv.Value.ExchangeGoodsList != null)
            {
                flag = true;
                foreach (var exchangeGood in kv.Value.ExchangeGoodsList)
                {
                    exchangeGood.ID = kv.Value.NextGoodsID++;
                }
            }
        }
        if (flag && save)
        {
            PointStoreModel.Instance.SaveByEditor(modID);
        }
        var skillInfos = MartialSkillModel.Instance.GetAllMartialSkillInfos();
        foreach (var kv in skillInfos)
        {
            // flag is reset at the top of each skill, so every skill is saved only for its own
            // changes.
            flag = false;
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.NormalMovesListMap == null)
            {
                continue;
            }
            foreach (var pair in kv.Value.NormalMovesListMap)
            {
                int normalType = pair.Key;
                var normalTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(normalType);
                if (!normalTypeInfo.IsAttackType)
                {
                    continue;
                }
                foreach (var moveId in pair.Value)
                {
                    var moveInfo =  kv.Value.GetMoveInfo(moveId);
                    if (moveInfo != null)
                    {
                        // Moves in attack-type normal lists whose MoveEffectType is 0 get Common.
                        if (moveInfo.MoveEffectType == 0)
                        {
                            flag = true;
                            moveInfo.MoveEffectType = MoveEffectType.Common;
                        }
                        // The factors are reset only when both are 0. A move with AtkFactor 0 and
                        // ForceFactor 50 keeps both values.
                        if (moveInfo.GetProperty((int)MartialMoveProperty.AtkFactor) == 0 && moveInfo.GetProperty((int)MartialMoveProperty.ForceFactor) == 0)
                        {
                            flag = true;
                            moveInfo.SetProperty((int)MartialMoveProperty.AtkFactor, 100);
                            moveInfo.SetProperty((int)MartialMoveProperty.ForceFactor, 100);
                        }
                    }
                }
            }
            if (flag && save)
            {
                MartialSkillModel.Instance.SaveMartialInfo(kv.Value);
            }
        }
    }
    /// <summary>
    /// Gives unique ids to point-store goods that share the id 0 and raises NextGoodsID above the
    /// largest id in use. The stores are then saved once for the pack when anything changed.
    /// </summary>
    public static void Fix5011(ulong modID, bool save)
    {
        var flag = false;
        foreach (var kv in PointStoreModel.Instance.StoreInfoMap)
        {
            if (kv.Value.ModID != modID)
            {
                continue;
            }
            if (kv.Value.ExchangeGoodsList != null)
            {
                // zeroList collects the goods whose ID is 0. The pooled list is only used inside
                // this using block.
                using (ListPool<ExchangeGoods>.Block(out var zeroList))
                {
                    // maxID starts at -1, so a store with an empty goods list never needs
                    // NextGoodsID raised.
                    int maxID = -1;
                    foreach (var exchangeGoods in kv.Value.ExchangeGoodsList)
                    {
                        if (exchangeGoods.ID == 0)
                        {
                            zeroList.Add(exchangeGoods);
                        }
                        if (maxID < exchangeGoods.ID)
                        {
                            maxID = exchangeGoods.ID;
                        }
                    }

                    // Ensures NextGoodsID is above every id in use before new ids are handed out.
                    // For example, ids 0, 3, 0, 0 with NextGoodsID 2 give maxID 3, and NextGoodsID
                    // becomes 4.
                    if (kv.Value.NextGoodsID <= maxID)
                    {
                        flag = true;
                        kv.Value.NextGoodsID = maxID + 1;
                    }

                    if (zeroList.Count > 1)
                    {
                        flag = true;
                        // The first zero-id goods keeps 0, and the rest take ids from NextGoodsID.
                        // Continuing the example, the second and third zeros become 4 and 5, and
                        // NextGoodsID ends at 6. Goods with other ids are never renumbered.
                        for (int i = 1; i < zeroList.Count; i++)
                        {
                            zeroList[i].ID = kv.Value.NextGoodsID++;
                        }
                    }
                }
            }
        }
        if (flag && save)
        {
            PointStoreModel.Instance.SaveByEditor(modID);
        }
    }
    
    /// <summary>
    /// Copies each stage's numeric ID into its StringId as text, so ID 4 becomes "4", and saves
    /// every quest of the pack when save is true.
    /// </summary>
    public static void Fix6006(ulong modID, bool save)
    {
        foreach (var kv in QuestModel.Instance.mQuestInfoMap)
        {
            QuestInfo questInfo = kv.Value;
            if (questInfo.ModID != modID)
            {
                continue;
            }

            foreach (var stagePair in questInfo.QuestStageMap)
            {
                QuestStage stage = stagePair.Value;
                stage.StringId = stage.ID.ToString();
            }

            if (save)
            {
                QuestModel.Instance.SaveQuestInfo(kv.Key);
            }
        }
    }
    
    
    /// <summary>
    /// Gives every dialog option of the pack's random quest stages a text id and a tooltip id based
    /// on its position. Quests where any stage has options are saved.
    /// </summary>
    public static void Fix6016(ulong modID, bool save)
    {
        foreach (var kv in RandomQuestModel.Instance.mQuestInfoMap)
        {
            var questInfo = kv.Value;
            if (questInfo.ModID != modID)
            {
                continue;
            }

            bool flag = false;
            // The null-conditional Count check skips quests without a stage list, and stages
            // without options, instead of throwing on them.
            if (questInfo.QuestStages?.Count > 0)
            {
                foreach (var stage in questInfo.QuestStages)
                {
                    if (stage.DialogOptionList?.Count > 0)
                    {
                        for (int i = 0; i < stage.DialogOptionList.Count; i++)
                        {
                            // The ids depend only on position. The third option gets "option2" and
                            // "tooltip2", and any earlier ids are overwritten.
                            string textId = "option" + i;
                            string tooltipId = "tooltip" + i;
                            stage.DialogOptionList[i].TextId = textId;
                            stage.DialogOptionList[i].TooltipId = tooltipId;
                        }
                        // NextDialogTextId becomes the option count, the first position not used:
                        // three options give 3.
                        stage.NextDialogTextId = stage.DialogOptionList.Count;
                        flag = true;
                    }
                }
            }

            if (flag && save)
            {
                RandomQuestModel.Instance.SaveQuestInfo(kv.Key);
            }
        }
    }
}

/*
 * Runs a multi-stage tower run. LoadGameData and LoadUserData must run before anything else, since
 * every other method reads their config and progress. GenerateStage rebuilds the tower map for a
 * stage, fills its rooms with cushions and enemy waves, boxes, tuteng, stairs, traps and a gate,
 * and records every spawned entity ID in the user data. A cushion's index links StartBattle to
 * OnBattleEnd, which pays points on a win and ends the run on a loss. NextStage advances after
 * five wins, and LeaveTower clears the run's entities, box items and related modifiers. A
 * CurrentStage of -1 means no run is active.
 */
using UnityEngine;
using Custom;
using Custom.Distribution;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The IModel members are implemented explicitly, so the lifecycle methods can only be called
/// through an IModel reference, not directly on WudaoModel.
/// </summary>
public class WudaoModel : ModelBase<WudaoModel>, IModel
{
    /// <summary>
    /// Kept from InitModel and used to report a failed game-data load.
    /// </summary>
    private ILogService mLogService;
    /// <summary>
    /// Per-save progress for the tower. LoadUserData replaces it, UnloadUserData nulls it, and
    /// SaveGame writes it under the key held in mName.
    /// </summary>
    public WudaoUserData mUserData;
    /// <summary>
    /// Static tower configuration. The stage builders, rewards and item effects all index into its
    /// lists and maps without a null check, so LoadGameData must have filled it first.
    /// </summary>
    public WudaoGameData mGameData;

    #region IModel
    /// <summary>
    /// Sets mName, which is both the save key and the log prefix, and subscribes OnBattleEnd to
    /// every battle end. OnBattleEnd filters out battles of other types itself.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService=logService;
        mName="WudaoTower";
        EventDispatcher.AddListener<BattleData>("Battle.OnBattleEnd",OnBattleEnd);
    }

    void IModel.LoadGameData()
    {
        // A failed lookup is only logged; the model keeps running, and later reads of mGameData
        // depend on this having succeeded.
        if(!GlobalManager.Instance.TryGetGameData<WudaoGameData>(GameDataType.WudaoTower,out mGameData))
        {
            mLogService.LogError(mName+"Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// A null path means there is no save to read, so fresh progress is created. A path whose load
    /// returns null is treated the same way.
    /// </summary>
    void IModel.LoadUserData(string path,List<ulong> srcModList,List<ulong> newModList)
    {
        if(path!=null)
        {
            // Uses mName as the key, the same key SaveGame writes under, so changing mName would
            // stop earlier saves from loading.
            mUserData=DataManager.Instance.Load<WudaoUserData>(mName,DataType.User,path,0ul,false);
            if(mUserData==null)
            {
                mUserData=new WudaoUserData();
                // A MaxFinisedStage of -1 makes EnterTower offer only the first option, because
                // (-1+1)/5 is 0. A CurrentStage of -1 makes IsStageOn report that no run is
                // active.
                mUserData.MaxFinisedStage=-1;
                mUserData.CurrentStage=-1;
            }
        }
        else
        {
            mUserData=new WudaoUserData();
            mUserData.MaxFinisedStage=-1;
            mUserData.CurrentStage=-1;
        }
    }

    void IModel.UnloadUserData()
    {
        // Any method that reads mUserData needs another LoadUserData call after this.
        mUserData=null;

    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.SaveGame(string path)
    {
        // Writes the current progress under the mName key that LoadUserData reads back.
        DataManager.Instance.Save(mName,mUserData,DataType.User,path,0ul,false);
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }
    #endregion IModel

    /// <summary>
    /// WeaponMap is keyed by equip type, and each list is indexed by weapon level. Returns null
    /// when the type has no list or the level is past its end, e.g. a three-entry list gives
    /// entries for levels 0 to 2 and null for level 3.
    /// </summary>
    private string GetWeaponID(int equipType,int level)
    {
        List<string> weaponIDList;
        if(mGameData.WeaponMap.TryGetValue(equipType,out weaponIDList)&&weaponIDList.Count>level)
        {
            return weaponIDList[level];
        }
        return null;
    }

    /// <summary>
    /// Turns a freshly created enemy entity into a fighter. It copies skills and equip slots from a
    /// random killer-alliance preset, then equips a weapon of the enemy's WeaponLevel. After that
    /// it adds difficulty stacks and random buffs and sets flat stats and attainments.
    /// uniqueBuffMap is shared by all enemies of one wave, so a unique buff goes to at most one
    /// enemy per wave.
    /// </summary>
    private void InitEnemy(CharacterEntity entity,WudaoStageInfo stageInfo,WudaoEnemyInfo enemyInfo,Dictionary<string,bool> uniqueBuffMap)
    {
        var chr=entity.GetTarget<Character>();
        var allianceID=MapEntityAIModel.Instance.mGameData.KillerAllianceList.GetRandomValue();
        var alliance=AllianceModel.Instance.GetAllianceInfo(allianceID);
        // Gen is clamped to 0..7 to pick a preset, e.g. Gen 9 uses the preset at index 7. The
        // alliance's MemberPrestList therefore needs at least as many entries as the clamped index
        // needs.
        var data=alliance.MemberPrestList[Mathf.Clamp(chr.Gen,0,7)];
        var chrInfo=CharacterModel.Instance.GetChrInfoByID(data.TemplateID);
        foreach(var pair in chrInfo.MartialSkillMap)
        {
            var skillInfo=MartialSkillModel.Instance.GetSkillInfoByID(pair.Key);
            var skillData=new MartialSkillData()
            {
                ID=pair.Key,
                Lvl=pair.Value.Lvl
            };
            chr.MartialSkills[pair.Key]=skillData;
            // Skills that carry a knowledge get that knowledge at its MaxLvl. When two skills
            // share a knowledge, the entry ends at the larger of their MaxLvl values rather than
            // being duplicated.
            if(skillInfo.ImpactKnowledge!=null&&skillInfo.ImpactKnowledge.KnowledgeID!=null)
            {
                if(chr.KnowledgeSkills==null)
                {
                    chr.KnowledgeSkills=new Dictionary<string, KnowledgeSkillData>();
                }
                KnowledgeSkillData knowledgeSkillData;
                if(!chr.KnowledgeSkills.TryGetValue(skillInfo.ImpactKnowledge.KnowledgeID,out knowledgeSkillData))
                {
                    chr.KnowledgeSkills[skillInfo.ImpactKnowledge.KnowledgeID]=new KnowledgeSkillData()
                    {
                        ID=skillInfo.ImpactKnowledge.KnowledgeID,
                        Lvl=skillInfo.ImpactKnowledge.MaxLvl,
                    };
                }
                else if(knowledgeSkillData.Lvl<skillInfo.ImpactKnowledge.MaxLvl)
                {
                    knowledgeSkillData.Lvl=skillInfo.ImpactKnowledge.MaxLvl;
                }
            }
            // Only skills whose grade equals the enemy's MartialGrade have their level replaced by
            // MartialLevel; the others keep the template level.
            if(skillInfo.Grade==enemyInfo.MartialGrade)
            {
                skillData.Lvl=enemyInfo.MartialLevel;
            }
        }
        foreach(var pair in chrInfo.EquipMartialSkillMap)
        {
            chr.EquipMartials[pair.Key]=pair.Value;
        }
        // The second equip set is built only when the template has one; otherwise the character's
        // existing value is left as it is.
        if(chrInfo.SecondEquipMartialSkillMap!=null)
        {
            chr.SecondEquipMartials=new Dictionary<int, string>();
            foreach(var pair in chrInfo.SecondEquipMartialSkillMap)
            {
                chr.SecondEquipMartials[pair.Key]=pair.Value;
            }
        }
        // The random preset weapon is used only for its equip type. The weapon actually equipped
        // comes from WeaponMap at the enemy's WeaponLevel, and if either lookup fails the enemy
        // gets no new weapon.
        var itemID=chrInfo.Preset.WeaponList.GetRandomValue();
        ItemInfo itemInfo;
        if(ItemModel.Instance.TryGetItemInfo(itemID,out itemInfo))
        {
            var weaponID=GetWeaponID(itemInfo.GetEquipType(),enemyInfo.WeaponLevel);
            if(weaponID!=null)
            {
                using(ListPool<ItemData>.Block(out var list))
                {
                    // CreateEntityData-style generation appends into the pooled list, and only the
                    // first generated item is equipped.
                    ItemModel.Instance.GenerateItemDataFromInfo(weaponID,list,1,4);
                    chr.EquipItem(list[0],ItemStorageType.None,false);
                }
            }
        }
        // A stage with zero stacks adds no difficulty modifier at all.
        if(stageInfo.DifficultyModifierStack>0)
        {
            chr.AddModifier(mGameData.DifficultyModifierID,-1,stageInfo.DifficultyModifierStack);
        }
        // The weighted index is itself the number of buffs to add. Weights of [50,30,20] give no
        // buff half the time, one buff 30% of the time and two buffs 20% of the time.
        int randomIdx=Util.GetRandomIdxByWeight(enemyInfo.BuffCountProbabilityList,1);
        int count=randomIdx;
        if(randomIdx>0)
        {
            using(DictionaryPool<string, bool>.Block(out var ifGroupCountMap))
            {
                var builder=Util.GetStringBuilder();
                // Shuffles the shared config list in place, so each enemy walks the modifiers in a
                // new random order and takes the first eligible ones.
                mGameData.WudaoEnemyModifiers.RandomSort();
                foreach(var info in mGameData.WudaoEnemyModifiers)
                {
                    // Skips modifiers that are marked unique and were already given to another
                    // enemy of the same wave.
                    if(uniqueBuffMap.ContainsKey(info.ModifierInfoID))
                    {
                        continue;
                    }
                    // ifGroupCountMap is new for each enemy, so an enemy gets at most one modifier
                    // per group, while different enemies may share a group.
                    if(info.GroupID!=null&&ifGroupCountMap.ContainsKey(info.GroupID))
                    {
                        continue;
                    }
                    if(info.IsUnique)
                    {
                        uniqueBuffMap[info.ModifierInfoID]=true;
                    }
                    if(info.GroupID!=null)
                    {
                        ifGroupCountMap[info.GroupID]=true;
                    }
                    chr.AddModifier(info.ModifierInfoID,-1,1);
                    var modifierInfo=ModifierModel.Instance.GetModifierInfoByID(info.ModifierInfoID);
                    // Each applied modifier's name is added to the title in magenta. The loop
                    // breaks before the separating space once the quota is met, so two buffs give
                    // "A B". If the list runs out first, fewer buffs than drawn are applied.
                    builder.AppendFormat("<color=#ff00ff>{0}</color>",modifierInfo.GetText("Name"));
                    count--;
                    if(count<=0)
                    {
                        break;
                    }
                    builder.Append(" ");
                }
                // The title is set only when at least one buff was drawn, and it replaces any
                // earlier CustomTitle.
                chr.CustomTitle=builder.ToString();
                Util.RecycleStringBuiler(builder);
            }
        }
        // Every property from LvLi through StealthLv inclusive gets the same raw value. This
        // relies on those enum members being contiguous.
        for(CharacterPropertyType propType=CharacterPropertyType.LvLi;propType<= CharacterPropertyType.StealthLv;propType++)
        {
            chr.SetStatRawValue(propType,enemyInfo.Property);
        }
        // Derived stats are recomputed after the raw values are set. The attainment loop below
        // runs after this so the recompute does not touch its values.
        CharacterStatUtility.Instance.UpdateAllStat(chr);
        chr.UpdateMartialRank();
        // Skill types whose RelateAttainment is -1 have no linked property. Each linked one is
        // zeroed and then increased by the enemy's Attainment.
        foreach(var pair in MartialSkillModel.Instance.mGameData.SkillTypeInfoMap)
        {
            if(pair.Value.RelateAttainment==-1)
            {
                continue;
            }
            chr.SetStatRawValue((CharacterPropertyType)pair.Value.RelateAttainment,0);
            chr.ChangeAttribute((CharacterPropertyType)pair.Value.RelateAttainment,enemyInfo.Attainment,ValueAlterMode.Increase);
        }
    }

    /// <summary>
    /// Clamps the stage into the table, so a CurrentStage of -1 reads entry 0, and stage 20 with 15
    /// entries reads entry 14.
    /// </summary>
    private WudaoStageInfo GetStageInfo(int stage)
    {
        stage=Mathf.Clamp(stage,0,mGameData.WudaoStageInfos.Count-1);
        var stageInfo=mGameData.WudaoStageInfos[stage];
        return stageInfo;
    }
    
    /// <summary>
    /// Returns false only when the tower map has no MapInfo. It regenerates the dungeon, resets
    /// exploration and per-stage tracking, and then fills room lists 3, 4, 2 and 5 and the start
    /// region.
    /// </summary>
    public bool GenerateStage(int stage)
    {
        var mapInfo=MapModel.Instance.GetMapInfo(mGameData.MapID);
        if(mapInfo==null)
        {
            return false;
        }
        MapModel.Instance.GenereateDungeon(mGameData.MapID);
        MapData mapData;
        if(MapModel.Instance.TryGetMapData(mGameData.MapID,out mapData))
        {
            //设置该地图所有场景未探索
            foreach(var pair in mapData.RegionDataDict)
            {
                MapModel.Instance.UnsetRegionExplored(mapData.ID,pair.Key);
            }
        }
        // The four tracking collections are created when absent, e.g. on fresh user data, and
        // cleared otherwise, so they only describe the stage being built.
        if(mUserData.EnemyIDMap==null)
        {
            mUserData.EnemyIDMap=new Dictionary<int, List<string>>();
        }
        else
        {
            mUserData.EnemyIDMap.Clear();
        }
        if(mUserData.CushionMap==null)
        {
            mUserData.CushionMap=new Dictionary<int, string>();
        }
        else
        {
            mUserData.CushionMap.Clear();
        }
        // DeleteEntities queues every ID in this list, so NextStage must call it before
        // GenerateStage clears the list.
        if(mUserData.CreatedEntityIDList==null)
        {
            mUserData.CreatedEntityIDList=new List<string>();
        }
        else
        {
            mUserData.CreatedEntityIDList.Clear();
        }
        if(mUserData.TrapRegionMap==null)
        {
            mUserData.TrapRegionMap=new Dictionary<string, bool>();
        }
        else
        {
            mUserData.TrapRegionMap.Clear();
        }
        // Resetting BonusFactor limits UseWudaoFu3's multiplier to one stage, and the zeroed win
        // count restarts NextStage's five-win gate.
        mUserData.BonusFactor=0;
        mUserData.FinishedCountInCurrentStage=0;
        stage=Mathf.Clamp(stage,0,mGameData.WudaoStageInfos.Count-1);
        var stageInfo=GetStageInfo(stage);
        // The shown stage number is stage+1, so stage 0 is displayed as the first floor.
        mapData.Name=LocalizationManager.Instance.FormatTextID("1325",LocalizationManager.Instance.GetChineseNumber(stage+1));
        foreach(var pair in mapData.RegionDataDict)
        {
            // The flags are ORed in, so any attributes the regenerated regions already had are
            // kept.
            pair.Value.Attributes|=RegionAttributes.NeedExplore;
            pair.Value.Attributes|=RegionAttributes.ForbidCompete;
            pair.Value.Attributes|=RegionAttributes.ForbidFight;
        }
        // idx follows the position in room list 3 and still advances for regions missing from
        // RegionDataDict. Index gaps can therefore appear, but an index always matches its list
        // position.
        if(mapData.RoomListMap.TryGetValue(3,out var volumeOneRoomList))
        {
            int idx=0;
            foreach(var regionID in volumeOneRoomList)
            {
                if(!mapData.RegionDataDict.ContainsKey(regionID))
                {
                    idx++;
                    continue;
                }
                using(ListPool<MapEntityData>.Block(out var dataList))
                {
                    //垫子
                    MapEntityModel.Instance.CreateEntityData(mGameData.CushionID,1,dataList);
                    // Every spawned entity ID goes into CreatedEntityIDList so DeleteEntities can
                    // remove it at the next stage or on leaving.
                    mUserData.CreatedEntityIDList.Add(dataList[0].ID);
                    MapModel.Instance.MoveEntity(mapData.ID,regionID,dataList[0]);
                    // The cushion stores its index under IndexFlagID. StartBattle reads it back to
                    // find this wave in EnemyIDMap, and OnBattleEnd uses it to find this cushion
                    // in CushionMap.
                    TriggerModel.Instance.SetEntityCustomValue(dataList[0].ID,mGameData.IndexFlagID,idx);
                    mUserData.CushionMap[idx]=dataList[0].ID;
                    //敌人
                    mUserData.EnemyIDMap[idx]=new List<string>();
                    // Rented per cushion and returned after the wave, so unique buffs are tracked
                    // within one wave only.
                    var uniqueBuffMap=DictionaryPool<string,bool>.Get();
                    int enemyCount=mGameData.EnemyCountEachWave.GetValue();
                    for(int i=0;i<enemyCount;i++)
                    {
                        // Cleared on every pass because CreateEntityData appends and the code
                        // always reads element 0.
                        dataList.Clear();
                        int randomIdx=Util.GetRandomIdxByWeight(stageInfo.EnemyProbabilityList,1);
                        // The weighted index from the stage's EnemyProbabilityList is used
                        // directly on WudaoEnemyInfos, so both lists must line up entry for entry.
                        var enemyInfo=mGameData.WudaoEnemyInfos[randomIdx];
                        MapEntityModel.Instance.CreateEntityData(enemyInfo.EntityInfoID,1,dataList);
                        var entityData=dataList[0];
                        mUserData.EnemyIDMap[idx].Add(entityData.ID);
                        mUserData.CreatedEntityIDList.Add(dataList[0].ID);
                        MapModel.Instance.MoveEntity(mapData.ID,regionID,entityData);
                        InitEnemy(entityData as CharacterEntity,stageInfo,enemyInfo,uniqueBuffMap);
                    }
                    DictionaryPool<string,bool>.Recycle(uniqueBuffMap);
                }
                idx++;
            }
        }
        // The first four regions of room list 4 each get a box. Random.Range with ints excludes
        // the upper bound, so 1 to 3 of these boxes are flagged empty. The list needs at least
        // four entries.
        if(mapData.RoomListMap.TryGetValue(4,out var volumeTwoRoomList))
        {
            int emptyCount=Random.Range(1, 4);
            for(int i=0;i<4;i++)
            {
                string regionID=volumeTwoRoomList[i];
                if(!mapData.RegionDataDict.ContainsKey(regionID))
                {
                    continue;
                }
                using(ListPool<MapEntityData>.Block(out var dataList))
                {
                    MapEntityModel.Instance.CreateEntityData(mGameData.BoxID,1,dataList);
                    mUserData.CreatedEntityIDList.Add(dataList[0].ID);
                    MapModel.Instance.MoveEntity(mapData.ID,regionID,dataList[0]);
                    // The empty flags go to the earliest boxes in list order. A region skipped for
                    // not existing does not use up a flag.
                    if(emptyCount>0)
                    {
                        emptyCount--;
                        TriggerModel.Instance.SetEntityCustomValue(dataList[0].ID,mGameData.EmptyFlagID,1);
                    }
                }
            }
            // Stages 0-4 use table 0, 5-9 table 1 and 10-14 table 2, clamped to the number of
            // tables. E.g. stage 7 gives 7/5 = 1.
            int flagIdx=Mathf.Clamp(stage/5, 0, mGameData.TutengProbabilityList.Count-1);
            var probabilityList=mGameData.TutengProbabilityList[flagIdx];
            for(int i=4;i<volumeTwoRoomList.Count;i++)
            {
                string regionID=volumeTwoRoomList[i];
                if(!mapData.RegionDataDict.ContainsKey(regionID))
                {
                    continue;
                }
                using(ListPool<MapEntityData>.Block(out var dataList))
                {
                    int randomIdx=Util.GetRandomIdxByWeight(probabilityList,1);
                    // The index drawn from the probability table also indexes TutengIDList, so
                    // each table must be no longer than that list.
                    MapEntityModel.Instance.CreateEntityData(mGameData.TutengIDList[randomIdx],1,dataList);
                    mUserData.CreatedEntityIDList.Add(dataList[0].ID);
                    MapModel.Instance.MoveEntity(mapData.ID,regionID,dataList[0]);
                }
            }
            // Half of the stages get one trap in room list 4. It may land on a box or tuteng room,
            // and TriggerTrap removes it once it fires.
            if(Random.value<0.5f)
            {
                var regionID=volumeTwoRoomList.GetRandomValue();
                mUserData.TrapRegionMap[regionID]=true;
            }
        }
        // The room list is copied before shuffling so the map's own order stays intact. Then 2 to
        // 5 of its regions are marked as traps, so the list needs at least that many entries.
        if(mapData.RoomListMap.TryGetValue(2,out var volumeThreeRoomList))
        {
            int count=Random.Range(2,6);
            using(ListPool<string>.Block(out var list))
            {
                list.AddRange(volumeThreeRoomList);
                list.RandomSort();
                for(int i=0;i<count;i++)
                {
                    mUserData.TrapRegionMap[list[i]]=true;
                }
            }
        }
        if(mapData.RoomListMap.TryGetValue(5,out var volumeFiveRoomList))
        {
            foreach(var regionID in volumeFiveRoomList)
            {
                if(!mapData.RegionDataDict.ContainsKey(regionID))
                {
                    continue;
                }
                using(ListPool<MapEntityData>.Block(out var dataList))
                {
                    MapEntityModel.Instance.CreateEntityData(mGameData.StairID,1,dataList);
                    mUserData.CreatedEntityIDList.Add(dataList[0].ID);
                    MapModel.Instance.MoveEntity(mapData.ID,regionID,dataList[0]);
                }
            }
        }
        // A gate entity is placed in the start region, where EnterTower and NextStage move the
        // party.
        if(mapData.RegionDataDict.ContainsKey(mapInfo.StartRegionID))
        {
            using(ListPool<MapEntityData>.Block(out var dataList))
            {
                MapEntityModel.Instance.CreateEntityData(mGameData.GateID,1,dataList);
                mUserData.CreatedEntityIDList.Add(dataList[0].ID);
                MapModel.Instance.MoveEntity(mapData.ID,mapInfo.StartRegionID,dataList[0]);
            }    
        }
        return true;
    }

    /// <summary>
    /// Looks up the wave for the cushion's stored index and does nothing when there is none. The
    /// battle itself starts from the callback after a 1.5 interaction progress panel. The callback
    /// reads entities and modifiers at the time it runs, not when StartBattle is called.
    /// </summary>
    public void StartBattle(MapEntityData cushionEntity)
    {
        int index=TriggerModel.Instance.GetEntityCustomValue(cushionEntity.ID,mGameData.IndexFlagID);
        if(mUserData.EnemyIDMap.TryGetValue(index,out var entityIDList))
        {
            System.Action callback=()=>
            {
                using(ListPool<int>.Block(out var allianceList))
                using(ListPool<int>.Block(out var enemyIDList))
                {
                    // Stored for OnBattleEnd, which uses it to pay for and remove this cushion's
                    // wave.
                    mUserData.CurrentBattleIndex=index;
                    allianceList.AddRange(MapModel.Instance.mUserData.DispatchedChrIDList);
                    foreach(var entityID in entityIDList)
                    {
                        var entityData=MapEntityModel.Instance.GetEntityData(entityID);
                        // Enemies whose entity data no longer resolves are left out of the battle.
                        if(entityData!=null)
                        {
                            enemyIDList.Add(entityData.TargetID);
                        }
                    }     
                    var leader=CharacterModel.Instance.GetLeader();
                    // Each battle uses one leader stack of wudao_tuteng3, which TouchTuteng grants
                    // three at a time, and strips five difficulty stacks from every enemy in the
                    // wave.
                    if(leader.HasModifier("wudao_tuteng3"))
                    {
                        leader.RemoveModifier("wudao_tuteng3",1);
                        foreach(var entityID in entityIDList)
                        {
                            var entityData=MapEntityModel.Instance.GetEntityData(entityID);
                            var chr=entityData?.GetTarget<Character>();
                            chr?.RemoveModifier(mGameData.DifficultyModifierID,5);
                        }
                    }             
                    BattleManager.Instance.TryPrepareBattle(BattleType.Wudao,(BattleSettings)12,allianceList,enemyIDList);
                }
            };
            string content=Singleton<LocalizationManager>.Instance.GetText("1326");
            var dataList=ListPool<string>.Get();
            dataList.Add(content);
            PanelInteractionProgress.SetArgs(1.5f,1,dataList,null,callback);
            UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
            ListPool<string>.Recycle(dataList);
        }
    }

    /// <summary>
    /// Ignores battles of other types. A win records the result, counts towards NextStage's
    /// five-win gate, queues the cushion and the wave for destruction and pays points. A loss ends
    /// the run through LeaveTower.
    /// </summary>
    public void OnBattleEnd(BattleData battleData)
    {
        if(battleData.Type!=BattleType.Wudao)
        {
            return;
        }
        if(battleData.Result==BattleResult.PlayerWin)
        {
            //计算功德
            var stageInfo=GetStageInfo(mUserData.CurrentStage);
            string record=Singleton<LocalizationManager>.Instance.GetText("1327");
            RecordModel.Instance.AddRecord(CustomColor.Normal,record);
            mUserData.FinishedCountInCurrentStage++;
            //取出所有敌人对象，计算功德点,标记为待删除
            int bonus=0;
            if(mUserData.CushionMap.TryGetValue(mUserData.CurrentBattleIndex,out var cushionID))
            {
                MapEntityModel.Instance.AddToDestructionList(cushionID,false);
            }
            // Each enemy's bonus comes from the first WudaoEnemyInfos entry with a matching
            // EntityInfoID. Enemies with no match add nothing.
            if(mUserData.EnemyIDMap.TryGetValue(mUserData.CurrentBattleIndex,out var entityIDList))
            {
                foreach(var entityID in entityIDList)
                {
                    MapEntityModel.Instance.AddToDestructionList(entityID,false);
                    var entityData=MapEntityModel.Instance.GetEntityData(entityID);
                    if(entityData!=null)
                    {
                        foreach(var info in mGameData.WudaoEnemyInfos)
                        {
                            if(info.EntityInfoID==entityData.InfoID)
                            {
                                bonus+=info.Bonus;
                                break;
                            }
                        }
                    }
                }              
            }
            if(bonus>0)
            {
                // The base sum is scaled by the stage and the item factor and rounded up. E.g. 33
                // with a stage factor of 0.25 and a user factor of 0.5 gives 33*1.25*1.5 = 61.875,
                // rounded up to 62.
                bonus=Mathf.CeilToInt(bonus*(1f+stageInfo.BonusFactor)*(1f+mUserData.BonusFactor));
                PointStoreModel.Instance.SetAccumulatePoint(mGameData.PointID,bonus,ValueAlterMode.Increase);
            }
        }
        else
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1333");
            RecordModel.Instance.AddRecord(CustomColor.Normal,record);
            LeaveTower();
        }
    }

    /// <summary>
    /// Needs more than zero keys in the backpack. It offers start options for stages 0, 5 and 10,
    /// up to the one unlocked by MaxFinisedStage, plus a final leave button.
    /// </summary>
    public void EnterTower()
    {
        if(ItemModel.Instance.Inventory[InventoryType.Backpack].CompareItemAmount(mGameData.KeyID,false,0,CompareType.Greater))
        {
            string option="wudao_start";
            // E.g. a MaxFinisedStage of -1 gives 0 (first option only), 4 gives 1, 13 gives 14/5 =
            // 2, and 14 also gives 2 after clamping.
            int maxOptionIndex=Mathf.Clamp((mUserData.MaxFinisedStage+1)/5,0,2);
            System.Action<int> callback=(id)=>
            {
                // Ids above maxOptionIndex belong to the leave button added after the loop, so it
                // closes without starting anything.
                if(id>maxOptionIndex)
                {
                    return;
                }
                string record=Singleton<LocalizationManager>.Instance.GetText("1329");
                RecordModel.Instance.AddRecord(CustomColor.Normal,record);
                var mapInfo=MapModel.Instance.GetMapInfo(mGameData.MapID);
                if(mapInfo!=null)
                {
                    // Options map to stage 0, 5 or 10. GenerateStage runs before CurrentStage is
                    // assigned, so its totem table lookup uses the chosen stage passed to it.
                    var stage=id*5;
                    GenerateStage(stage);
                    MapModel.Instance.MoveTo(mapInfo.ID,mapInfo.StartRegionID);
                    // The key is consumed only on this path, after the stage is built and the
                    // party is moved.
                    ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack,mGameData.KeyID,1);
                    mUserData.CurrentStage=stage;
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Dialog,new DialogData(){Content="请选择要前往的层数",DialogID=option,Type=DialogType.Custom,Callback=callback});
            for(int i=0;i<=maxOptionIndex;i++)
            {
                int stage=i*5;
                // Button ids 0..maxOptionIndex match the callback's id*5 mapping, and the labels
                // show stage+1, i.e. 1, 6 and 11.
                EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton",0ul,option,i,Singleton<LocalizationManager>.Instance.FormatTextID("1330",stage+1));
            }
            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton",0ul,option,maxOptionIndex+1,Singleton<LocalizationManager>.Instance.GetText(ConstText.LetItGo));
        }
        else
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1328");
            RecordModel.Instance.AddRecord(RecordType.System,record);
        }
    }

    /// <summary>
    /// Coroutine that shows two messages and waits each frame until the panel's OnFinish sets step.
    /// Only then does it mark the tower cleared, unlock the achievement if the distribution channel
    /// is ready, give the leader +5 on every property from LvLi to StealthLv, and leave.
    /// </summary>
    IEnumerator AllStageFinished()
    {
        int step=0;
        System.Action onFinish=()=>
        {
            step=1;
        };
        QuestMessageData messageData=PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        messageData.OnFinish=onFinish;
        messageData.AddMessage("",Singleton<LocalizationManager>.Instance.GetText("1351"));
        messageData.AddMessage("",Singleton<LocalizationManager>.Instance.GetText("1333"));
        RecordModel.Instance.ShowQuestMessage(messageData);
        while(step==0)
        {
            yield return 1;
        }
        // Once set, later clears of the last stage skip this sequence, and NextStage just leaves.
        mUserData.AllStageFinished=true;
        var channel=Custom.Distribution.DistributionManager.Instance.Channel;
        if(channel!=null&&channel.InitOK)
        {
            channel.UnlockAchievement("wudaota_finished",true);
        }
        var leader=CharacterModel.Instance.GetLeader();
        for(CharacterPropertyType propType=CharacterPropertyType.LvLi;propType<= CharacterPropertyType.StealthLv;propType++)
        {
            leader?.ChangeAttribute(propType,5,ValueAlterMode.Increase);
        }
        LeaveTower();
    }

    /// <summary>
    /// Refuses with a red record until five battles of the current stage are won. MaxFinisedStage
    /// is raised before the final-stage check, so clearing stage 14 unlocks the highest EnterTower
    /// option.
    /// </summary>
    public void NextStage()
    {
        if(mUserData.FinishedCountInCurrentStage>=5)
        {
            var mapInfo=MapModel.Instance.GetMapInfo(mGameData.MapID);
            if(mUserData.CurrentStage>mUserData.MaxFinisedStage)
            {
                mUserData.MaxFinisedStage=mUserData.CurrentStage;
            }
            // Stage 14 and above is the last stage; no stage 15 is ever generated from here.
            if(mUserData.CurrentStage>=14)
            {
                //通关
                if(!mUserData.AllStageFinished)
                {
                    StartCoroutine(AllStageFinished());
                }
                else
                {
                    string record=Singleton<LocalizationManager>.Instance.GetText("1333");
                    RecordModel.Instance.AddRecord(CustomColor.Normal,record);
                    LeaveTower();
                }
            }
            else
            {
                //删掉所有缓存的实体对象
                DeleteEntities();
                // The stage goes up before GenerateStage, so the new map and the points formulas
                // use the next stage.
                mUserData.CurrentStage++;
                GenerateStage(mUserData.CurrentStage);
                MapModel.Instance.MoveTo(mapInfo.ID,mapInfo.StartRegionID);
            }
        }
        else
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1332");
            RecordModel.Instance.AddRecord(CustomColor.Red,record);
        }
    }

    /// <summary>
    /// Queues every tracked entity, then every entity still in the tower map's regions. Characters
    /// that have joined a school are skipped there, so they are not removed with the tower's own
    /// entities.
    /// </summary>
    private void DeleteEntities()
    {
        foreach(var id in mUserData.CreatedEntityIDList)
        {
            MapEntityModel.Instance.AddToDestructionList(id,false);
        }
        if(MapModel.Instance.TryGetMapData(mGameData.MapID,out var mapData))
        {
            foreach(var pair in mapData.RegionDataDict)
            {
                foreach(var id in pair.Value.EntityIDList)
                {
                    var data=MapEntityModel.Instance.GetEntityData(id);
                    if(data!=null&&!(data is CharacterEntity chrEntity&&chrEntity.GetTarget<Character>()?.IsJoinedSchool()==true))
                    {
                        MapEntityModel.Instance.AddToDestructionList(id,false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Strips every modifier listed in RelateModifierIDList from each dispatched character, so
    /// run-only buffs do not outlast the tower.
    /// </summary>
    private void DeleteModifiers()
    {
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            foreach(var modifierID in mGameData.RelateModifierIDList)
            {
                chr.RemoveModifier(modifierID);
            }
        }
    }

    /// <summary>
    /// Removes every backpack item whose info ID appears in any box pool, whether or not that copy
    /// came from a box.
    /// </summary>
    private void DeleteItems()
    {
        foreach(var pool in mGameData.BoxItemPools)
        {
            foreach(var item in pool.ItemList)
            {
                ItemModel.Instance.Inventory.ConsumeAllItemByInfoID(InventoryType.Backpack,item.InfoID);
            }
        }
    }

    /// <summary>
    /// True while a run is active; LeaveTower sets the stage back to -1.
    /// </summary>
    public bool IsStageOn()
    {
        return mUserData.CurrentStage>=0;
    }

    /// <summary>
    /// The move happens only when the party is on the tower map. The cleanup runs in every case.
    /// </summary>
    public void LeaveTower()
    {
        mUserData.CurrentStage=-1;
        if(MapModel.Instance.mUserData.LocationID==mGameData.MapID)
        {
            MapModel.Instance.MoveTo(mGameData.EntranceMapID,mGameData.EntranceRegionID);
        }
        DeleteEntities();
        DeleteItems();
        DeleteModifiers();
    }

    /// <summary>
    /// One leader stack of wudao_tuteng3's sibling wudao_tuteng4 is used per box and doubles that
    /// box's reward. Empty boxes pay points, and the other boxes roll every item pool. The box
    /// entity is switched at the end either way.
    /// </summary>
    public void OpenBox(MapEntityData entityData)
    {
        string record=Singleton<LocalizationManager>.Instance.FormatTextID("1340",entityData.GetName());
        RecordModel.Instance.AddRecord(CustomColor.Normal,record);
        bool hasTutengBuff=false;
        var leader=CharacterModel.Instance.GetLeader();
        if(leader.HasModifier("wudao_tuteng4"))
        {
            hasTutengBuff=true;
            leader.RemoveModifier("wudao_tuteng4",1);
        }
        if(TriggerModel.Instance.GetEntityCustomValue(entityData.ID,mGameData.EmptyFlagID)==1)
        {
            record=Singleton<LocalizationManager>.Instance.FormatTextID("1341",entityData.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal,record);
            // Random.Range(20,41) yields 20..40 as ints, and each five stages add 10. E.g. stage 7
            // gives 30..50, or 60..100 with the doubling buff.
            int pointCount=Random.Range(20,41)+(mUserData.CurrentStage/5)*10;
            if(hasTutengBuff)
            {
                pointCount*=2;
            }
            PointStoreModel.Instance.SetAccumulatePoint(mGameData.PointID,pointCount,ValueAlterMode.Increase);
        }
        else
        {
            using(ListPool<int>.Block(out var dataIDList))
            {
                foreach(var pool in mGameData.BoxItemPools)
                {
                    pool.GenerateItem(dataIDList);
                }
                foreach(var dataID in dataIDList)
                {
                    var data=ItemModel.Instance.GetItemDataByID(dataID);
                    if(hasTutengBuff)
                    {
                        // The doubling is applied to the generated data before it is added, and
                        // the doubled amount is passed to AddItem.
                        data.Amount*=2;
                    }
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack,data,data.Amount,MsgShowType.Record);
                }
            }
        } 
        (entityData as EnvironmentEntity).Switch();
    }
    /// <summary>
    /// Remove returns true only for a region that still holds a trap, so each trap fires once. A
    /// coin flip then picks an injury or a poison for every dispatched character.
    /// </summary>
    public void TriggerTrap(string regionID)
    {

        if(mUserData.TrapRegionMap.Remove(regionID))
        {
            if(Random.value<0.5f)
            {
                //外伤
                var injuryInfo=mGameData.TrapInjuryTextList.GetRandomValue<string[]>();
                string record=Singleton<LocalizationManager>.Instance.GetText(injuryInfo[1]);
                if(MapModel.Instance.mUserData.DispatchedChrIDList.Count>1)
                {
                    // Switches the singular second-person pronoun to its plural form when more
                    // than one character is dispatched.
                    record=record.Replace("你","你们");
                }
                UIManager.Instance.OpenUnique(PanelEnum.Prompt,new PromptData()
                {
                    Content=record,
                    Buttons=PromptButton.Yes,
                    YesText=Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                });
                RecordModel.Instance.AddRecord(CustomColor.Red,record);
                foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    var chr=CharacterModel.Instance.GetChrByID(chrID);
                    // The injury amount grows with each five stages: 20000 for stages 0-4, 40000
                    // for 5-9 and 60000 for 10-14.
                    chr.AddInjury(injuryInfo[0],20000+((mUserData.CurrentStage/5)*20000));
                }
            }
            else
            {
                //毒伤
                using(ListPool<string>.Block(out var idList))
                {
                    // Fills idList with two random default poison effects, each added with a
                    // factor of 1.
                    PoisonModel.Instance.GetRandomDefaultPoisonEffectID(2,idList);
                    MixedPoison poison=new MixedPoison()
                    {
                        SkillLevel=200+((mUserData.CurrentStage/5)*150),
                        EmpoisonChrID=-1,
                        PoisonEffects=new List<PoisonEffectData>(),
                        RemainTimes=-1,
                    };
                    foreach(var effectID in idList)
                    {
                        poison.PoisonEffects.Add(new PoisonEffectData()
                        {
                            EffectID=effectID,
                            Factor=1
                        });
                    }
                    var record=Singleton<LocalizationManager>.Instance.GetText("1346");
                    if(MapModel.Instance.mUserData.DispatchedChrIDList.Count>1)
                    {
                        record=record.Replace("你","你们");
                    }
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt,new PromptData()
                    {
                        Content=record,
                        Buttons=PromptButton.Yes,
                        YesText=Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                    });
                    RecordModel.Instance.AddRecord(CustomColor.Red,record);
                    foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                    {
                        var chr=CharacterModel.Instance.GetChrByID(chrID);
                        // The same MixedPoison object is handed to each dispatched character.
                        chr.AddPoison(-1,poison,2);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Switches the tuteng first, then applies the effect for its InfoID. An InfoID not listed
    /// below only gets switched.
    /// </summary>
    public void TouchTuteng(MapEntityData entityData)
    {
        (entityData as EnvironmentEntity).Switch();
        switch(entityData.InfoID)
        {
            case "wudaota-tuteng0":
            {
                // Heals every dispatched character and every assistant entity that still resolves
                // to a character.
                foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    var chr=CharacterModel.Instance.GetChrByID(chrID);
                    chr?.Recover();
                }
                foreach(var entityID in MapEntityModel.Instance.AssistantSet)
                {
                    var assisatntData=MapEntityModel.Instance.GetEntityData(entityID);
                    var chr=assisatntData?.GetTarget<Character>();
                    chr?.Recover();
                }
                string record=Singleton<LocalizationManager>.Instance.GetText("1347");
                RecordModel.Instance.AddRecord(RecordType.Travel,record);
                break;
            }
            case "wudaota-tuteng1":
            {
                // Pays 250..300 points plus 200 for each five stages, e.g. 450..500 at stage 5.
                int count=Random.Range(250,301)+(mUserData.CurrentStage/5)*200;
                PointStoreModel.Instance.SetAccumulatePoint(mGameData.PointID,count,ValueAlterMode.Increase);
                break;
            }
            case "wudaota-tuteng2":
            {
                foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    var chr=CharacterModel.Instance.GetChrByID(chrID);
                    chr?.AddModifier("wudao_tuteng2");
                }
                string record=Singleton<LocalizationManager>.Instance.GetText("1348");
                RecordModel.Instance.AddRecord(RecordType.Travel,record);
                break;
            }
            case "wudaota-tuteng3":
            {
                var leader=CharacterModel.Instance.GetLeader();
                // Three stacks, one of which StartBattle uses per battle.
                leader?.AddModifier("wudao_tuteng3",-1,3);
                string record=Singleton<LocalizationManager>.Instance.GetText("1349");
                RecordModel.Instance.AddRecord(RecordType.Travel,record);
                break;
            }
            case "wudaota-tuteng4":
            {
                var leader=CharacterModel.Instance.GetLeader();
                // Three stacks, one of which OpenBox uses per box to double its reward.
                leader?.AddModifier("wudao_tuteng4",-1,3);
                string record=Singleton<LocalizationManager>.Instance.GetText("1350");
                RecordModel.Instance.AddRecord(RecordType.Travel,record);
                break;
            }
            case "wudaota-tuteng5":
            {
                // One roll of 80..120 plus 40 for each five stages is given to every dispatched
                // character alike.
                int potential=Random.Range(80,121)+(mUserData.CurrentStage/5)*40;
                foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    var chr=CharacterModel.Instance.GetChrByID(chrID);
                    chr?.AddPotential(potential);
                }
                RecordModel.Instance.ShowTravePotentialGainMsg(potential);
                break;
            }
        }

    }

    /// <summary>
    /// Lets an item be used only on the tower map during an active run, recording the reason
    /// whenever it refuses.
    /// </summary>
    private bool CanUseFu()
    {
        if(MapModel.Instance.mUserData.LocationID!=mGameData.MapID)
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1334");
            RecordModel.Instance.AddRecord(RecordType.System,record);
            return false;
        }
        if(!IsStageOn())
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1335");
            RecordModel.Instance.AddRecord(RecordType.System,record);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Records the item's use text and consumes one from the backpack. When the item has no data or
    /// its info ID has no entry in FuUseDescMap, nothing is recorded or consumed; the caller still
    /// goes on to apply its effect.
    /// </summary>
    private void ConsumeFu(int itemID)
    {
        var data = ItemModel.Instance.GetItemDataByID(itemID);
        if(data!=null&&mGameData.FuUseDescMap.TryGetValue(data.InfoID,out var textID))
        {
            var itemName=data.GetFullName(1);
            var record=Singleton<LocalizationManager>.Instance.FormatTextID(textID,itemName);
            RecordModel.Instance.AddRecord(CustomColor.Normal,record);
            ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack,itemID,1);
        }
    }

    /// <summary>
    /// Adds wudao_item0 to every enemy of every wave in the current stage whose entity still
    /// resolves.
    /// </summary>
    public void UseWudaoFu0(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        foreach(var pair in mUserData.EnemyIDMap)
        {
            foreach(var entityID in pair.Value)
            {
                var entityData=MapEntityModel.Instance.GetEntityData(entityID);
                if(entityData!=null)
                {
                    var chr=entityData.GetTarget<Character>();
                    chr?.AddModifier("wudao_item0");
                }
            }
        }
    }

    /// <summary>
    /// Same as UseWudaoFu0 but with wudao_item1.
    /// </summary>
    public void UseWudaoFu1(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        foreach(var pair in mUserData.EnemyIDMap)
        {
            foreach(var entityID in pair.Value)
            {
                var entityData=MapEntityModel.Instance.GetEntityData(entityID);
                if(entityData!=null)
                {
                    var chr=entityData.GetTarget<Character>();
                    chr?.AddModifier("wudao_item1");
                }
            }
        }
    }
    /// <summary>
    /// Clears all remaining traps. It refuses without consuming the item when there are none left.
    /// </summary>
    public void UseWudaoFu2(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        if(mUserData.TrapRegionMap.Count==0)
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1336");
            RecordModel.Instance.AddRecord(RecordType.System,record);
            return;
        }
        ConsumeFu(itemID);
        mUserData.TrapRegionMap.Clear();
    }

    /// <summary>
    /// Sets BonusFactor to 0.5, so OnBattleEnd multiplies the battle bonus by 1.5 until the next
    /// GenerateStage resets it. It refuses while a factor is already active.
    /// </summary>
    public void UseWudaoFu3(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        if(mUserData.BonusFactor>0f)
        {
            string record=Singleton<LocalizationManager>.Instance.GetText("1337");
            RecordModel.Instance.AddRecord(RecordType.System,record);
            return;
        }
        ConsumeFu(itemID);
        mUserData.BonusFactor=0.5f;
    }

    /// <summary>
    /// This and the matching methods for items 5-10, 12 and 13 add one named modifier to each
    /// dispatched character; DeleteModifiers removes those listed in RelateModifierIDList on
    /// leaving.
    /// </summary>
    public void UseWudaoFu4(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item4";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    public void UseWudaoFu5(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item5";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }
    public void UseWudaoFu6(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item6";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    public void UseWudaoFu7(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item7";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    public void UseWudaoFu8(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item8";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    public void UseWudaoFu9(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item9";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    public void UseWudaoFu10(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item10";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    /// <summary>
    /// Marks every region of the tower map explored and broadcasts a refresh. It returns before
    /// consuming the item when the map data is missing.
    /// </summary>
    public void UseWudaoFu11(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        if(!MapModel.Instance.TryGetMapData(mGameData.MapID,out var mapData))
        {
            return;
        }
        ConsumeFu(itemID);
        foreach(var pair in mapData.RegionDataDict)
        {
            MapModel.Instance.SetRegionExplored(mGameData.MapID,pair.Key);
        }
        EventDispatcher.Broadcast("MapOverview.Refresh");
    }
    public void UseWudaoFu12(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item12";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }

    public void UseWudaoFu13(int itemID)
    {
        if(!CanUseFu())
        {
            return;
        }
        ConsumeFu(itemID);
        string modifierID="wudao_item13";
        foreach(var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            var chr=CharacterModel.Instance.GetChrByID(chrID);
            chr?.AddModifier(modifierID);
        }
    }
}

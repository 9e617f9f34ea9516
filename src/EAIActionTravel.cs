/*
 * A Behavior Designer action that sends an AI character to another map, either its alliance's
 * family map or a random main city. OnStart asks CanTravel whether a trip is due; CanTravel stores
 * the destination in the AI's MapID and RegionID string args. OnStart then looks in the current
 * map's start region for a cart driver and, if one is found, plans a step-by-step route there in
 * ai.NavigationList. OnUpdate walks that route one step per tick before jumping to the
 * destination, or jumps straight away when no route exists. OnEnd returns the route steps to the
 * map model and, after a trip home, restocks and trains the character.
 */
using System.Collections.Generic;
using UnityEngine;

public class EAIActionTravel : BehaviorDesigner.Runtime.Tasks.Action
{
    /// <summary>
    /// Shared blackboard data that gives access to the moving entity, its AI state and its
    /// character record; each method reads it fresh.
    /// </summary>
    public SharedAIData mAIData;
    /// <summary>
    /// Region that holds a cart driver. It is empty when none was found or no route to it exists,
    /// and its Length decides which branch OnUpdate takes.
    /// </summary>
    private string StableRegionID;
    /// <summary>
    /// Result of CanTravel, cached in OnStart so that OnUpdate and OnEnd act only when a
    /// destination was actually chosen.
    /// </summary>
    private bool canTravel;
    /// <summary>
    /// Set by CanTravel when the destination is the family map; OnEnd uses it to run the homecoming
    /// rewards.
    /// </summary>
    private bool backFamily;

    //-----------------------------------------------------------
    public override void OnStart()
    {
        var entity = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        base.OnStart();
        // CanTravel also writes the destination args and the next-travel time, so it must run
        // before anything reads those args.
        canTravel = CanTravel();
        if (!canTravel) return;

        //查找该区域附近是否有驿站
        StableRegionID = string.Empty;
        // Only the start region of the entity's current map is searched. A missing map leaves
        // StableRegionID empty, so OnUpdate jumps straight to the target.
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        var regionInfo = mapInfo != null ? SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapInfo.ID, mapInfo.StartRegionID) : null;
        if (regionInfo != null)
        {
            foreach (var entityId in regionInfo.EntityIDList)
            {
                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityId);
                var info = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityData.InfoID);
                // The first entity that offers the CartDriver function marks the region as the
                // stable; the break below stops the search there.
                if (info.HaveFunctionValue(EntityFunctionType.CartDriver))
                {
                    StableRegionID = regionInfo.ID;
                    // If the entity already stands in that region, no route is built and OnUpdate
                    // finds it there on the first tick.
                    if (entity.RegionID != StableRegionID)
                    {
                        // The old route is cleared and the step counter reset, so OnUpdate starts
                        // at the first step of the new route.
                        ai.NavigationList.Clear();
                        SingletonMonoBehaviour<MapEntityModel>.Instance.Navigation(entity.ID, entity.LocationID, StableRegionID, ai.NavigationList, true);
                        ai.CurNavigationStep = 0;
                        // An empty route means the stable can't be reached; clearing
                        // StableRegionID makes OnUpdate fall back to the direct move.
                        if (ai.NavigationList.Count == 0)
                        {
                            StableRegionID = string.Empty;
                        }
                    }
                    break;
                }
            }
        }
    }
    //-----------------------------------------------------------
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        // Failure tells the tree that no trip is due this time.
        if(!canTravel)
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        var entity = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        if (StableRegionID.Length > 0)
        {
            if (entity.RegionID == StableRegionID)
            {
                OnReachStable();
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            }
            // One step is taken per tick, returning Running until the list is used up. For
            // example, a 3-step route gives 3 Running ticks, and the fourth tick ends either in
            // the region check above or in the fallback below.
            if (ai.NavigationList.Count > ai.CurNavigationStep)
            {
                var step = ai.NavigationList[ai.CurNavigationStep];
                entity.MoveTo(step.Direction, step.MapID, step.RegionID, true);
                ai.CurNavigationStep++;
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Running;
            }
            
            // When the steps run out without reaching the stable region, the trip still completes
            // as if the stable had been reached.
            OnReachStable();
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        //如果去目的地的路径为空则直接游荡至目标地
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            // Messages go to the player's record only when the player shares the entity's
            // position. This is checked before the move for leaving and after it for arriving.
            var leaveMsg = Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityLeaveMsg);
            leaveMsg = leaveMsg.ReplaceParam("ENTITY", entity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, leaveMsg);
        }
        // With no stable route, the entity is moved to the stored destination in a single tick.
        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(
            ai.GetStringArgValue(AIArgType.MapID), 
            ai.GetStringArgValue(AIArgType.RegionID), entity);
        if(SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            var arriveMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1106", entity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, arriveMsg);
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }
    //-----------------------------------------------------------
    private void OnReachStable()
    {
        // Moves the entity from the stable to the stored destination. It logs a cart-specific
        // leave message, then an arrival message that depends on whether the destination map has a
        // stable.
        var entity = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            var leaveMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1097", entity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, leaveMsg);
        }

        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(
            ai.GetStringArgValue(AIArgType.MapID),
            ai.GetStringArgValue(AIArgType.RegionID), entity);
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            //到达驿站
            var stable = SingletonMonoBehaviour<MapModel>.Instance.GetStableInfo(entity.LocationID);
            // A destination with stable info gets the 1099 arrival text; any other gets 1106, the
            // same text the direct move in OnUpdate uses.
            if (stable != null)
            {
                var arriveMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1099", entity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, arriveMsg);
            }
            else
            {
                var arriveMsg = Singleton<LocalizationManager>.Instance.FormatTextID("1106", entity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, arriveMsg);
            }
        }
    }
    //-----------------------------------------------------------
    private void RecycleNavigationList()
    {
        // Hands each step back to MapModel.RecycleStep, then empties the list.
        var ai = mAIData.Value.AI;
        foreach(var step in ai.NavigationList)
        {
            SingletonMonoBehaviour<MapModel>.Instance.RecycleStep(step);
        }
        ai.NavigationList.Clear();
    }
    //-----------------------------------------------------------
    public override void OnEnd()
    {
        var entity = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        var chr = mAIData.Value.AIChr;

        // Recycling runs before the early return, so the route is released even when the AI is
        // releasing or no trip happened.
        RecycleNavigationList();
        if (ai.Releasing || !canTravel) return;
        // Homecoming rewards run only after a trip whose destination was the family map.
        if (backFamily)
        {
            var backpackItemIDList = entity.GetBackpackList(true);
            if (backpackItemIDList != null)
            {
                // Backpack items are scanned from last to first. An item that contains a martial
                // skill is learned only if the character lacks that skill and CanLearnMartial
                // allows it.
                for (int i = backpackItemIDList.Count - 1; i >= 0; i--)
                {
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpackItemIDList[i]);
                    ItemInfo itemInfo;
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfo))
                    {
                        if (itemInfo.TryGetStringField(ItemInfoStringField.ContainMartial, out string martialID))
                        {
                            if (chr.MartialSkills != null && chr.MartialSkills.ContainsKey(martialID))
                            {
                                continue;
                            }
                            if (!chr.CanLearnMartial(martialID))
                            {
                                continue;
                            }
                            chr.LearnMartialSkill(martialID);
                            var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                            if (martialInfo != null)
                            {
                                // The social record is written whenever the skill info exists; the
                                // message to the player is written only when the player shares the
                                // entity's position.
                                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, "642", chr.GetName(), itemData.GetName(), martialInfo.GetColorName());
                                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                                {
                                    var msg = Singleton<LocalizationManager>.Instance.FormatTextID("630", chr.GetName(), itemData.GetName());
                                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
                                }
                            }
                        }
                    }
                }
            }

            // RandomBackpack runs after the scan above, so the scan sees the items carried home.
            entity.RandomBackpack();
            //钱袋
            var moneyIdx = Mathf.Clamp(chr.Gen, 0, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.AIMoneyList.Count - 1);
            var moneyValue = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.AIMoneyList[moneyIdx].GetValue();
            entity.AddMoney(moneyValue);

            // Characters above Gen 5 get a high-level weapon of random quality in equip slot 0 and
            // armor in slot 3, each only if that slot is empty.
            if (chr.Gen > 5)
            {
                if (!chr.EquipMap.ContainsKey(0))
                {
                    var infoID = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HighLevelWeaponList.GetRandomValue();
                    // The pooled list goes back to the pool when the using block ends, so the
                    // generated item is equipped inside it; list[0] is the single item requested.
                    using (ListPool<ItemData>.Block(out var list))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(
                        infoID, list, 1, SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
                        chr.EquipItem(list[0]);
                    }
                }
                if (!chr.EquipMap.ContainsKey(3))
                {
                    var infoID = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HighLevelArmorList.GetRandomValue();
                    using (ListPool<ItemData>.Block(out var list))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(
                        infoID, list, 1, SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
                        chr.EquipItem(list[0]);
                    }
                }
            }
            //当身上武功都大于400时随机学习家族的杂学武功
            var flag = true;
            // A null skill map is replaced by an empty one. An empty map leaves flag true, so a
            // character with no skills also gets an alliance skill.
            if (chr.MartialSkills == null)
            {
                chr.MartialSkills = new System.Collections.Generic.Dictionary<string, MartialSkillData>();
            }
            // flag stays true only if every known skill is at level 400 or more.
            foreach (var pair in chr.MartialSkills)
            {
                if (pair.Value.Lvl < 400)
                {
                    flag = false;
                    break;
                }
            }
            if (flag)
            {
                var flag1 = false;
                var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
                // Extra skills are tried first, gated by the alliance's ExtraMartialCondition when
                // one is set; the context is recycled right after the check.
                if (allianceInfo.ExtraMartialList != null)
                {
                    var flag2 = true;
                    if (!string.IsNullOrEmpty(allianceInfo.ExtraMartialCondition))
                    {
                        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        flag2 = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(allianceInfo.ExtraMartialCondition, false, context);
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                    }
                    if (flag2)
                    {
                        // The list is shuffled in place, so the first learnable unknown skill is a
                        // random pick; the break limits this to one skill.
                        allianceInfo.ExtraMartialList.RandomSort();
                        foreach (var martialID in allianceInfo.ExtraMartialList)
                        {
                            if (!chr.MartialSkills.ContainsKey(martialID) && chr.CanLearnMartial(martialID))
                            {
                                flag1 = true;
                                chr.LearnMartialSkill(martialID);
                                var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, "60098", martialInfo.GetColorName());
                                break;
                            }
                        }
                    }
                }
                // Common skills are the fallback when there is no extra list, its condition fails,
                // or none of its skills could be learned.
                if (!flag1 && allianceInfo.CommonMartialList != null)
                {
                    allianceInfo.CommonMartialList.RandomSort();
                    foreach (var martialID in allianceInfo.CommonMartialList)
                    {
                        if (!chr.MartialSkills.ContainsKey(martialID) && chr.CanLearnMartial(martialID))
                        {
                            chr.LearnMartialSkill(martialID);
                            var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, "60098", martialInfo.GetColorName());
                            break;
                        }
                    }
                }
            }

            // Cleared here as well as at the start of each CanTravel call.
            backFamily = false;
        }
    }
    //-----------------------------------------------------------
    private bool CanTravel()
    {
        // Decides whether a trip starts now. If one does, it writes the destination into the MapID
        // and RegionID args and sets backFamily.
        var entity = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        var chr = mAIData.Value.AIChr;
        bool isOutside = false;
        backFamily = false;
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        // An entity on a Normal map, with no map info, or in a region without exits counts as
        // outside and may leave regardless of the travel timer.
        if (mapInfo == null || mapInfo.MapType == MapInfoType.Normal) //在大地图上
        {
            isOutside = true;
        }
        else //在出口建筑上
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            if (regionInfo.ExitInfoList == null || regionInfo.ExitInfoList.Count == 0)
                isOutside = true;
        }
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // Starting a trip pushes NextTravel forward by a random TravelInterval, whichever
        // condition let it through.
        if (isOutside || SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextTravel))
        {
            socialData.SetTime(SocialTimeEnum.NextTravel,
                SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.TravelInterval.GetValue());
            //优先跑路回家
            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
            // Going home wins over a city trip only when all of these hold: the alliance exists,
            // the character hasn't betrayed it, the family map exists and isn't the current map,
            // and the separate NextBackFamily timer has expired.
            if (allianceInfo != null && !chr.Betrayed)
            {
                var familyMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(allianceInfo.FamilyMapID);
                if (familyMapInfo != null && entity.LocationID != allianceInfo.FamilyMapID){
                    if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextBackFamily)) {
                        socialData.SetTime(SocialTimeEnum.NextBackFamily,
                        SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.BackFamilyInterval.GetValue());
                        ai.SetStringArg(AIArgType.MapID, familyMapInfo.ID);
                        ai.SetStringArg(AIArgType.RegionID, familyMapInfo.StartRegionID);
                        backFamily = true;
                        return true;
                    }
                }
            }

            // Otherwise a random main city other than the current map is chosen. Remove drops only
            // the first matching entry from the pooled copy, leaving mainCityMap itself unchanged.
            var mainCityMap = SingletonMonoBehaviour<MapModel>.Instance.GetMainCityMapList();
            using (ListPool<string>.Block(out var validPool))
            {
                validPool.AddRange(mainCityMap);
                validPool.Remove(entity.LocationID);
                var targetMap = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(validPool.GetRandomValue());
                ai.SetStringArg(AIArgType.MapID, targetMap.ID);
                ai.SetStringArg(AIArgType.RegionID, targetMap.StartRegionID);
                return true;
            }
        }
        // Inside an exit building with the travel timer still running, no trip starts.
        return false;
    }
}

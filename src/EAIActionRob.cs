/*
 * A behavior-tree action in which an AI character robs another character in its region.
 * GetRobTarget picks a random eligible victim that carries items. OnUpdate sets the interaction
 * cooldown and predicts a fight. A win moves part of one random item from victim to robber; a loss
 * injures the robber; records and player-visible messages are written either way. After any
 * attempt the robber relocates to a random main city other than the current map.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class EAIActionRob : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        string targetID = GetRobTarget();
        if (targetID == null)
        {
            return TaskStatus.Failure;
        }

        CharacterEntity selfEntity = mAIData.Value.AIEntity;
        MapEntityAI selfAI = mAIData.Value.AI;
        Character self = mAIData.Value.AIChr;
        ChrSocialData selfData = SocialContactModel.Instance.GetSocialData(self.ID);
        selfData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
        CharacterEntity enemyEntity = MapEntityModel.Instance.GetEntityData(targetID) as CharacterEntity;
        // The cooldown is already spent here, and a vanished target still counts as Success.
        if (enemyEntity == null)
        {
            return TaskStatus.Success;
        }

        var enemyAIData = MapEntityAIManager.Instance.GetMapEntityAIData(enemyEntity.ID);
        if (enemyAIData.EntityAI.Status != AIStatus.Normal)
        {
            //other side is a free man that is doing something
            BehaviorManager.instance.RestartBehavior(enemyAIData.AITree);
        }

        // Item IDs are copied into a pooled list that is released when the method returns. An
        // empty or null backpack skips the whole robbery but still returns Success.
        using var _ = ListPool<int>.Block(out var tempList);
        Character enemy = enemyEntity.GetTarget<Character>();
        var enemyItemList = enemyEntity.GetBackpackList();
        if (enemyItemList != null)
        {
            tempList.AddRange(enemyItemList);
        }

        if (tempList.Count > 0)
        {
            // The moral cost is paid on every attempt, before the outcome is known.
            self.ChangeStatRawValue(CharacterPropertyType.Moral, -5);
            ItemData stolenItemData = ItemModel.Instance.GetItemDataByID(tempList.GetRandomValue());
            //predict battle
            List<int> team1 = ListPool<int>.Get();
            team1.Add(self.ID);
            List<int> team2 = ListPool<int>.Get();
            team2.Add(enemy.ID);
            bool bWin = BattleManager.Instance.PredictBattle(team1, team2);
            ListPool<int>.Recycle(team1);
            ListPool<int>.Recycle(team2);

            if (bWin)
            {
                //find money
                ItemData movedItemData = ItemModel.Instance.CloneItemData(stolenItemData, false);
                int moneyMoved;
                if (stolenItemData.InfoID == ItemModel.Instance.mGameData.MoneyID)
                {
                    // Money moves half, rounded down, plus one: 9 coins moves 5 and leaves 4, and
                    // a single coin moves 1 and deletes the stack. Any other item moves one unit.
                    moneyMoved = (stolenItemData.Amount / 2) + 1;
                }
                else
                {
                    moneyMoved = 1;
                }

                movedItemData.Amount = moneyMoved;
                // A stack survives only if it is larger than the moved amount; otherwise the item
                // is removed from the victim's backpack.
                if (stolenItemData.Amount > moneyMoved)
                    stolenItemData.Amount -= moneyMoved;
                else
                    enemy.DeleteItemFromBackpack(stolenItemData.ID);

                var mapInfo = MapModel.Instance.GetMapInfo(selfEntity.LocationID);
                var regionInfo = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
                SocialContactModel.Instance.AddRecord(self.ID, ConstText.EntityRob, mapInfo.GetName(), regionInfo.GetName(), enemy.GetName(), movedItemData.GetFullName());
                SocialContactModel.Instance.AddRecord(enemy.ID, ConstText.EntityRobbed, mapInfo.GetName(), regionInfo.GetName(), self.GetName(), movedItemData.GetFullName());

                //player near or present
                if (MapModel.Instance.IsPlayerPosition(selfEntity.LocationID, selfEntity.RegionID))
                {
                    string message = Singleton<LocalizationManager>.Instance.FormatTextID("1110", self.GetName(), enemy.GetName(), movedItemData.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, message);
                }

                List<int> entityItemList = selfEntity.GetBackpackList(false);
                // The clone goes into the robber's entity backpack list.
                ItemModel.Instance.MoveItem(movedItemData, movedItemData.Amount, null, entityItemList, false);

                // The victim's injury is 10000 to 30000, because the int overload excludes 30001.
                enemy.AddInjury("yushang", Random.Range(10000, 30001));
                ChrSocialData enemySocialData = SocialContactModel.Instance.GetSocialData(enemy.ID);
                // The victim's hatred toward the robber grows by HatredForStealing, which feeds
                // the hatred checks of the revenge actions.
                enemySocialData.ChangeHatred(self.ID, MapEntityModel.Instance.mGameData.HatredForStealing, 0f);
            }
            else
            {
                var mapInfo = MapModel.Instance.GetMapInfo(selfEntity.LocationID);
                var regionInfo = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
                // On a loss the records name the item the robber went for, and nothing changes
                // hands.
                SocialContactModel.Instance.AddRecord(self.ID, ConstText.EntityRobFail, mapInfo.GetName(), regionInfo.GetName(), enemy.GetName(), stolenItemData.GetName());
                SocialContactModel.Instance.AddRecord(enemy.ID, ConstText.EntityRobbedFail, mapInfo.GetName(), regionInfo.GetName(), self.GetName(), stolenItemData.GetName());

                //player near or present
                if (MapModel.Instance.IsPlayerPosition(selfEntity.LocationID, selfEntity.RegionID))
                {
                    string failMsgID = "1111";
                    string failMsg = Singleton<LocalizationManager>.Instance.FormatTextID(failMsgID, self.GetName(), enemy.GetName(), stolenItemData.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, failMsg);
                }

                self.AddInjury("yushang", Random.Range(10000, 30001));
            }

            //run away
            List<string> mainCityMapList = MapModel.Instance.GetMainCityMapList();
            // Named __ because _ is already taken by the earlier pooled block in this method.
            using var __ = ListPool<string>.Block(out var tempList1);
            tempList1.AddRange(mainCityMapList);
            tempList1.Remove(selfEntity.LocationID);
            // Passes RandomPlace a random main city other than the current map.
            selfEntity.RandomPlace(tempList1.GetRandomValue());
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Collects each character in self's region that has AI, is in the Normal state and holds at
    /// least one item, then returns one at random, or null if none qualify.
    /// </summary>
    string GetRobTarget()
    {
        CharacterEntity selfEntity = mAIData.Value.AIEntity;
        Character self = mAIData.Value.AIChr;
        ChrSocialData selfData = SocialContactModel.Instance.GetSocialData(self.ID);
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
        using var _ = ListPool<string>.Block(out var tempList);
        foreach (string targetID in regionInfo.EntityIDList)
        {
            if (targetID == selfEntity.ID)
                continue;

            if (MapEntityModel.Instance.GetEntityData(targetID) is CharacterEntity entity && MapEntityAIManager.Instance.HaveAI(targetID) && entity.State == EntityState.Normal)
            {
                //like person
                if (selfData.GetHatred(entity.TargetID) < 15 &&
                    selfData.GetImpression(entity.TargetID) > 15000)
                {
                    continue;
                }

                //school member
                if (entity.GetTarget<Character>().IsJoinedSchool())
                    continue;

                //is player's follower
                if (MapEntityModel.Instance.IsFollower(entity.ID))
                    continue;

                List<int> backpackList = entity.GetBackpackList();
                if (backpackList != null && backpackList.Count > 0)
                {
                    tempList.Add(targetID);
                }
            }
        }

        if (tempList.Count > 0)
        {
            return tempList.GetRandomValue();
        }

        return null;
    }
}

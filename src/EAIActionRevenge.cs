/*
 * A behavior-tree action in which an AI character settles a grudge with the most hated eligible
 * character in its region. GetRevengeTarget picks that target. OnUpdate then starts the
 * interaction cooldown, restarts the target's tree if it is busy, predicts the fight, writes
 * records and player-visible messages, injures both sides and sends the loser to a random main
 * city other than the current map. It returns Failure only when no target qualifies.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class EAIActionRevenge : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        // A null target ends the task before any cooldown or other state is touched.
        string targetID = GetRevengeTarget();
        if (targetID == null)
        {
            return TaskStatus.Failure;
        }

        CharacterEntity selfEntity = mAIData.Value.AIEntity;
        Character self = mAIData.Value.AIChr;
        ChrSocialData selfData = SocialContactModel.Instance.GetSocialData(self.ID);
        // The cooldown is set before the fight, so it applies whichever side wins.
        selfData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
        CharacterEntity enemyEntity = MapEntityModel.Instance.GetEntityData(targetID) as CharacterEntity;
        var enemyAIData = MapEntityAIManager.Instance.GetMapEntityAIData(enemyEntity.ID);
        if (enemyAIData.EntityAI.Status != AIStatus.Normal)
        {
            //other side is a free man that is doing something
            BehaviorManager.instance.RestartBehavior(enemyAIData.AITree);
        }

        //predict battle
        Character enemy = enemyEntity.GetTarget<Character>();
        // Each side is a one-character team; both pooled lists go back to the pool right after the
        // prediction and must not be used after that.
        List<int> team1 = ListPool<int>.Get();
        team1.Add(self.ID);
        List<int> team2 = ListPool<int>.Get();
        team2.Add(enemy.ID);
        bool bWin = BattleManager.Instance.PredictBattle(team1, team2);
        ListPool<int>.Recycle(team1);
        ListPool<int>.Recycle(team2);

        // write to record
        bool bPlayerExist = MapModel.Instance.IsPlayerPosition(selfEntity.LocationID, selfEntity.RegionID);
        if (bPlayerExist)
        {
            // The int overload of Random.Range excludes its upper bound, so every index into the
            // template array is valid.
            string templateID = ConstText.DiscoverEnemy[UnityEngine.Random.Range(0, ConstText.DiscoverEnemy.Length)];
            string message = Singleton<LocalizationManager>.Instance.FormatTextID(templateID, self.GetName(), enemy.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, message);
        }


        MapInfo mapInfo = MapModel.Instance.GetMapInfo(selfEntity.LocationID);
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
        if (bWin)
        {
            // Win: the records mirror each other, the winner takes 20000 and the loser 60000 of
            // the same injury, and the grudge is settled. Hatred of -100 can never be picked again
            // by GetRevengeTarget, which needs hatred above 0.
            selfData.AddRecord(ConstText.EntityRevengeWin, mapInfo.GetName(), regionInfo.GetName(), enemy.GetName());
            ChrSocialData enemySocialData = SocialContactModel.Instance.GetSocialData(enemy.ID);
            enemySocialData.AddRecord(ConstText.EntityRevengeLose, mapInfo.GetName(), regionInfo.GetName(), self.GetName());
            self.AddInjury("yushang", 20000);
            enemy.AddInjury("yushang", 60000);
            selfData.SetImpression(enemy.ID, 0);
            selfData.SetHatred(enemy.ID, -100);
            //message if player is present
            if (bPlayerExist)
            {
                string templateID = ConstText.RevengeMsg[UnityEngine.Random.Range(0, ConstText.RevengeMsg.Length)];
                // Template arguments are winner, then loser; the loss branch swaps them.
                string localMsg = Singleton<LocalizationManager>.Instance.FormatTextID(templateID, self.GetName(), enemy.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Cyan, localMsg);
                // Only the loser's entity is refreshed on the map.
                EventDispatcher.Broadcast("Map.RefreshEntityItem", enemyEntity.ID);
            }

            //run
            List<string> mainCityMapList = MapModel.Instance.GetMainCityMapList();
            // The city list is copied into a pooled list, released when this block ends, so
            // removing the current map leaves the list MapModel returned unchanged.
            using var _ = ListPool<string>.Block(out var tempList);
            tempList.AddRange(mainCityMapList);
            tempList.Remove(selfEntity.LocationID);
            var randomMap = MapModel.Instance.GetMapInfo(tempList.GetRandomValue());
            // The loser flees: this branch moves the enemy, the loss branch moves self.
            enemyEntity.MoveTo(-1, randomMap.ID, randomMap.StartRegionID, true);
        }
        else
        {
            selfData.AddRecord(ConstText.EntityRevengeLose, mapInfo.GetName(), regionInfo.GetName(), enemy.GetName());
            ChrSocialData enemySocialData = SocialContactModel.Instance.GetSocialData(enemy.ID);
            enemySocialData.AddRecord(ConstText.EntityRevengeWin, mapInfo.GetName(), regionInfo.GetName(), self.GetName());
            enemy.AddInjury("yushang", 20000);
            self.AddInjury("yushang", 60000);
            //message if player is present
            if (bPlayerExist)
            {
                string templateID = ConstText.RevengeMsg[UnityEngine.Random.Range(0, ConstText.RevengeMsg.Length)];
                string localMsg = Singleton<LocalizationManager>.Instance.FormatTextID(templateID, enemy.GetName(), self.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Cyan, localMsg);
                EventDispatcher.Broadcast("Map.RefreshEntityItem", selfEntity.ID);
            }

            //run
            List<string> mainCityMapList = MapModel.Instance.GetMainCityMapList();
            using var _ = ListPool<string>.Block(out var tempList);
            tempList.AddRange(mainCityMapList);
            // This branch excludes the enemy's map, where the win branch excluded self's map.
            tempList.Remove(enemyEntity.LocationID);
            var randomMap = MapModel.Instance.GetMapInfo(tempList.GetRandomValue());
            selfEntity.MoveTo(-1, randomMap.ID, randomMap.StartRegionID, true);
        }
        return TaskStatus.Success;
    }

    /// <summary>
    /// Returns the entity ID with the highest hatred that reaches RevengeHatred, or null. Hatred
    /// must also exceed maxHatred, which starts at 0, so zero or negative hatred never qualifies,
    /// and ties keep the first one found. Example: threshold 50 and hatreds 40, 70, 70 give the
    /// first 70.
    /// </summary>
    string GetRevengeTarget()
    {
        CharacterEntity selfEntity = mAIData.Value.AIEntity;
        Character self = mAIData.Value.AIChr;
        ChrSocialData selfData = SocialContactModel.Instance.GetSocialData(self.ID);
        string result = null;
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
        int maxHatred = 0;
        foreach (string targetID in regionInfo.EntityIDList)
        {
            if (targetID == selfEntity.ID)
                continue;

            // Only character entities with interactable AI in the Normal state count; hatred is
            // looked up by the character's TargetID, not by the entity ID.
            if (MapEntityModel.Instance.GetEntityData(targetID) is CharacterEntity entity && entity.HaveInteractableAI() && entity.State == EntityState.Normal)
            {
                //school member
                if (entity.GetTarget<Character>().IsJoinedSchool())
                    continue;

                //is player's follower
                if (MapEntityModel.Instance.IsFollower(targetID))
                    continue;

                int hatred = selfData.GetHatred(entity.TargetID);
                if (hatred >= MapEntityModel.Instance.mGameData.RevengeHatred && hatred > maxHatred)
                {
                    maxHatred = hatred;
                    result = targetID;
                }
            }
        }

        return result;
    }
}

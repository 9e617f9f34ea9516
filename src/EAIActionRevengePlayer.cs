/*
 * A behavior-tree action in which an AI character takes revenge on the player's party while the
 * player travels. GetRevengeChrID runs a chain of gates, then picks a hated dispatched character
 * or the mate. OnUpdate sets the one-per-trip flag and the cooldowns. It then either moves the
 * revenger to the player or spawns hired killers there, giving the top-ranked killer a paper item.
 * Both paths hand the outcome to SocialContactModel.RevengePlayer.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class EAIActionRevengePlayer : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character character = mAIData.Value.AIChr;
        int targetChrID = GetRevengeChrID();
        // GetRevengeChrID returns -1 when any gate fails, and there is no separate check for it,
        // so failure rests on this lookup not yielding a CharacterEntity.
        if (MapEntityModel.Instance.GetEntityByChrID(targetChrID) is not CharacterEntity targetEntity)
        {
            return TaskStatus.Failure;
        }

        Character target = targetEntity.GetTarget<Character>();

        // Once HaveRevenger is set, GetRevengeChrID rejects every later attempt while the flag
        // stays set.
        MapEntityAIManager.Instance.mAIFlag |= AIFlag.HaveRevenger;
        ChrSocialData selfData = SocialContactModel.Instance.GetSocialData(character.ID);
        selfData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
        selfData.SetTime(SocialTimeEnum.NextRevengePlayer, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.RevengePlayerCDTime);
        // This global cooldown is shared by all revengers and lasts 2880 to 4320 minutes, because
        // the int overload excludes 4321. GetRevengeChrID checks it before the per-character
        // NextRevengePlayer time.
        SocialContactModel.Instance.mUserData.PublicRevengeTime = TimeModel.Instance.TotalMinutes + UnityEngine.Random.Range(2880, 4321);
        SocialContactModel.Instance.CurrentRevengerID = character.ID;
        SocialContactModel.Instance.CurrentRevengeTargetID = target.ID;

        // Hatred at or above KillHatred makes this a killing revenge in either path.
        bool bKill = selfData.GetHatred(target.ID) >= MapEntityModel.Instance.mGameData.KillHatred;
        // With one or no dispatched character the revenger always comes in person; otherwise it is
        // a coin flip.
        if (MapModel.Instance.mUserData.DispatchedChrIDList.Count <= 1 || UnityEngine.Random.value < 0.5f)
        {
            //normal revenge
            entity.MoveTo(-1, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID, false);
            MapInfo mapInfo = MapModel.Instance.GetMapInfo(entity.LocationID);
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            // Map and region names are read from the entity after the MoveTo call.
            selfData.AddRecord(ConstText.EntityRevenge, mapInfo.GetName(), regionInfo.GetName(), targetEntity.GetName());
            ChrSocialData playerData = SocialContactModel.Instance.GetSocialData(targetEntity.TargetID);
            playerData.AddRecord(ConstText.EntityBeRevenge, mapInfo.GetName(), regionInfo.GetName(), character.GetName());
            SocialContactModel.Instance.RevengePlayer(entity, targetEntity, bKill);
        }
        else
        {
            // Killers are initialised two ranks above the revenger.
            int rank = character.GetRank() + 2;
            List<string> enemies = new List<string>();
            // One killer is spawned per dispatched character except the last. With three
            // dispatched, killers are made for indices 0 and 1, each initialised against that
            // character and moved to the player's map and region.
            for (int i = 0; i < MapModel.Instance.mUserData.DispatchedChrIDList.Count - 1; i++)
            {
                int railyardChrID = MapModel.Instance.mUserData.DispatchedChrIDList[i];
                Character enemy = CharacterModel.Instance.GenerateCharacter(MapEntityAIModel.Instance.mGameData.KillerInfoID);
                CharacterModel.Instance.InitKiller(enemy, CharacterModel.Instance.GetChrByID(railyardChrID), rank);
                // Declared inside the loop, so each pooled list is released at the end of its
                // iteration; tempList[0] is the one entity just created.
                using var _ = ListPool<MapEntityData>.Block(out var tempList);
                MapEntityModel.Instance.CreateEntityDataWithTargetID(enemy.InfoID, 1, tempList, enemy.ID);
                MapModel.Instance.MoveEntity(MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID,
                    tempList[0]);
                enemies.Add(tempList[0].ID);
            }

            selfData.AddRecord("60078", target.GetName());
            SocialContactModel.Instance.RevengePlayer(enemies, bKill);
            // The negated comparison sorts by rank, highest first.
            enemies.Sort((enemyID1, enemyID2) =>
            {
                var entity1 = MapEntityModel.Instance.GetEntityData(enemyID1);
                var entity2 = MapEntityModel.Instance.GetEntityData(enemyID2);
                Character char1 = entity1.GetTarget<Character>();
                Character char2 = entity2.GetTarget<Character>();
                return -char1.GetRank().CompareTo(char2.GetRank());
            });
            // Resetting to -1 lets any rank of 0 or more win. With strict > after the descending
            // sort, the first enemy in the list becomes the assassin.
            rank = -1;
            //assassin with highest rank takes the paper
            Character assassin = null;
            foreach (string enemyID in enemies)
            {
                var enemyEntity = MapEntityModel.Instance.GetEntityData(enemyID);
                Character enemy = enemyEntity.GetTarget<Character>();
                if (enemy.GetRank() > rank)
                {
                    rank = enemy.GetRank();
                    assassin = enemy;
                }
            }

            if (assassin != null)
            {
                // The new paper goes into the assassin's backpack. Its readable text names target
                // and revenger, with a different text ID when bKill is set.
                using var _ = ListPool<ItemData>.Block(out var tempList);
                ItemModel.Instance.GenerateItemDataFromInfo(MapEntityAIModel.Instance.mGameData.KillerPaperID,
                    tempList);
                assassin.AddItemIdToBackpack(tempList[0].ID);
                if (bKill)
                {
                    tempList[0].SetCustomStringValue(ItemStringValueType.ReadContent,
                        Singleton<LocalizationManager>.Instance.FormatTextID("1229", target.GetName(), character.GetName()));
                }
                else
                {
                    tempList[0].SetCustomStringValue(ItemStringValueType.ReadContent,
                        Singleton<LocalizationManager>.Instance.FormatTextID("1252", target.GetName(), character.GetName()));
                }
            }
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Returns a party character ID to take revenge on, or -1. The gates run in order: the player
    /// is traveling, there is no revenger yet this trip, chasing is allowed, self has a non-null
    /// and empty injury map, and both the global and personal cooldowns have passed.
    /// </summary>
    int GetRevengeChrID()
    {
        if (!MapModel.IsTraveling)
        {
            return -1;
        }

        //can revenge at most once in one trip
        if (MapEntityAIManager.Instance.HaveFlag(AIFlag.HaveRevenger))
        {
            return -1;
        }

        if (!MapEntityAIManager.CanChasePlayer())
        {
            return -1;
        }

        Character selfChr = mAIData.Value.AIChr;

        //injured
        if (selfChr.InjuryMap == null || selfChr.InjuryMap.Count > 0)
        {
            return -1;
        }

        //no revenge for a while after the last revenge on the player
        if (SocialContactModel.Instance.mUserData.PublicRevengeTime >
            TimeModel.Instance.TotalMinutes)
        {
            return -1;
        }

        ChrSocialData selfData = SocialContactModel.Instance.GetSocialData(selfChr.ID);
        if (TimeModel.Instance.TotalMinutes < selfData.GetTime(SocialTimeEnum.NextRevengePlayer))
        {
            return -1;
        }

        // Candidates are dispatched characters whose hatred reaches RevengeHatred; a missing
        // relation excludes them.
        using var _ = ListPool<int>.Block(out var tempList);
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            ChrRelation relation = selfData.GetRelation(chrID, true);
            if (relation == null || relation.Hatred < MapEntityModel.Instance.mGameData.RevengeHatred)
            {
                continue;
            }

            tempList.Add(chrID);
        }

        // The mate, if it is a character entity, joins under the same rule; the empty branch just
        // skips it.
        if (MapEntityModel.Instance.GetEntityData(MapEntityModel.Instance.mUserData.MateID) is CharacterEntity mate)
        {
            ChrRelation relation = selfData.GetRelation(mate.TargetID, true);
            if (relation == null || relation.Hatred < MapEntityModel.Instance.mGameData.RevengeHatred)
            {
            }
            else
            {
                tempList.Add(mate.TargetID);
            }
        }

        if (tempList.Count > 0)
        {
            // One qualifying candidate is picked at random.
            return tempList.GetRandomValue();
        }

        return -1;
    }
}

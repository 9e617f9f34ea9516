/*
 * Has a character confront a nearby wrongdoer and settles the fight with a predicted battle.
 * GetPunishTarget enforces the punish cooldown and filters the region for low-morality characters
 * who have not joined a school and have no relation to the punisher; OnUpdate fails if it finds
 * none. Otherwise OnUpdate sets the interaction and punish cooldowns, interrupts the target's
 * current AI and predicts the outcome. It then applies morality gain, injury, hatred and social
 * records according to which side wins. Player messages appear only when the fight happens in the
 * player's region.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

// 惩恶AI行为
public class EAIActionPunish : Action
{
    public SharedAIData mAIData = null;


    public override TaskStatus OnUpdate()
    {
        string targetID = GetPunishTarget();
        if (targetID == null)
        {
            return TaskStatus.Failure;
        }

        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI entityAI = mAIData.Value.AI;
        Character attacker = mAIData.Value.AIChr;

        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(attacker.ID);
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        // The next punish attempt comes 720 to 1439 minutes later, which is from 12 hours up to
        // just under 24.
        socialData.SetTime(SocialTimeEnum.NextPunish, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + Random.Range(12 * 60, 24 * 60));

        CharacterEntity chrData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(targetID) as CharacterEntity;
        // If the target entity has disappeared, the cooldowns still stand and the task reports
        // success without a fight.
        if (chrData != null)
        {
            MapEntityAIData aiData = Singleton<MapEntityAIManager>.Instance.GetMapEntityAIData(chrData.ID);
            // A target whose AI is busy with another activity has its behaviour tree restarted.
            if (aiData.EntityAI.Status != AIStatus.Normal)
            {
                BehaviorDesigner.Runtime.BehaviorManager.instance.RestartBehavior(aiData.AITree);
            }

            Character target = chrData.GetTarget<Character>();

            // 惩恶所得声望
            int prestigeValue = Mathf.Abs(target.GetCurrentValue(CharacterPropertyType.Moral)) / 8 + 1;
            List<int> attackers = ListPool<int>.Get();
            attackers.Add(attacker.ID);
            List<int> defenders = ListPool<int>.Get();
            defenders.Add(target.ID);
            // The pooled lists are needed only for the prediction call and are recycled right
            // after it.
            bool successful = BattleManager.Instance.PredictBattle(attackers, defenders);
            ListPool<int>.Recycle(attackers);
            ListPool<int>.Recycle(defenders);

            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1173", attacker.GetName(), target.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }

            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            ChrSocialData targetSocial = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(target.ID);
            if (successful)
            {
                attacker.ChangeStatRawValue(CharacterPropertyType.Moral, prestigeValue);
                socialData.AddRecord(ConstText.EntityPunish, mapInfo.GetName(), regionInfo.GetName(), target.GetName());
                targetSocial.AddRecord(ConstText.EntityBePunished, mapInfo.GetName(), regionInfo.GetName(), attacker.GetName());

                // The winner leaves the target with an injury of 25000 to 40000 and gives the
                // target 4 to 9 points of hatred toward the attacker.
                target.AddInjury(SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, Random.Range(25000, 40001));
                targetSocial.ChangeHatred(attacker.ID, Random.Range(4, 10));

                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1198", attacker.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);

                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1174", attacker.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }
            }
            else
            {
                // Losing still earns half the morality, clamped to the range 1..100: a value of 7
                // becomes 3, and a value of 2 becomes 1.
                attacker.ChangeStatRawValue(CharacterPropertyType.Moral, Mathf.Clamp(prestigeValue / 2, 1, 100));
                socialData.AddRecord(ConstText.EntityPunishFailed, mapInfo.GetName(), regionInfo.GetName(), target.GetName());
                targetSocial.AddRecord(ConstText.EntityBePunishedFailed, mapInfo.GetName(), regionInfo.GetName(), attacker.GetName());

                // On a loss the attacker takes an injury from the same range, and the target gains
                // no hatred.
                attacker.AddInjury(SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.NeishangID, Random.Range(25000, 40001));

                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1199", target.GetName(), attacker.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);

                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1175", target.GetName(), attacker.GetName(), Singleton<LocalizationManager>.Instance.GetSelfRudeAppellation(target));
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }
            }
        }

        return TaskStatus.Success;
    }

    private string GetPunishTarget()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;

        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // No search happens until the NextPunish time set in OnUpdate has passed.
        if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes < socialData.GetTime(SocialTimeEnum.NextPunish)) return null;

        RegionInfo mapRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        // Candidates are gathered in a pooled list, and one is picked at random inside the block
        // before the list is released.
        using (ListPool<string>.Block(out List<string> idList))
        {
            for (int i = 0; i < mapRegion.EntityIDList.Count; i++)
            {
                string entityID = mapRegion.EntityIDList[i];
                if (entityID == entity.ID) continue;

                CharacterEntity chrData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) as CharacterEntity;
                if (chrData == null || !Singleton<MapEntityAIManager>.Instance.HaveAI(entityID) || chrData.State != EntityState.Normal) continue;

                // 自身正在跟随他人时不惩罚
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entity.ID)) continue;

                Character target = chrData.GetTarget<Character>();

                // 声望过低才惩罚
                if (target.GetCurrentValue(CharacterPropertyType.Moral) >= -10) continue;

                // 已加入门派的人物不作为惩罚对象
                if (target.IsJoinedSchool()) continue;

                ChrRelation relations = socialData.GetRelation(target.ID);
                // Any recorded relation with the target, of any kind, rules them out. A null
                // relation or an empty relation list does not.
                if (relations?.RelationList != null && relations.RelationList.Count > 0) continue;

                int impression = socialData.GetImpression(chrData.TargetID);
                // Characters the punisher thinks well of, with an impression above 30000, are
                // spared.
                if (impression > 30000) continue;

                idList.Add(entityID);
            }

            if (idList.Count > 0)
            {
                return idList.GetRandomValue();
            }
        }

        return null;
    }

}

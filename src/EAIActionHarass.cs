/*
 * Behavior-tree action in which an AI character approaches a character of the other gender in its
 * region, who then accepts or rebuffs it. GetHarassTarget selects the target. OnUpdate rolls
 * acceptance from the actor's contact knowledge and appearance and writes paired social records.
 * It raises the actor's impression of the target and moves the target's impression of the actor up
 * or down. It then starts the interaction cooldown and, when the player is in that region, posts
 * gender-specific text followed by the target's reaction. The task fails only when no target is
 * found.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionHarass : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var targetEntityID = GetHarassTarget();
        // A null ID means there is no candidate, and nothing is changed.
        if (targetEntityID == null) return TaskStatus.Failure;
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(targetEntityID);
        var targetCharacterEntity = targetEntity as CharacterEntity;
        var targetChr = targetCharacterEntity.GetTarget<Character>();
        int hatredValue;
        var agree = false;
        var contactSkillLevel = chr.GetKnowledgeLevel("contact");
        var appearance = chr.GetCurrentValue(CharacterPropertyType.Appearance);
        // The roll succeeds when Random.Range(0, percent), with its upper bound excluded, exceeds
        // 40, so percent must reach 42 for any chance. For example, contact level 100 and
        // appearance 35 give percent 45 and a 4 in 45 chance.
        var percent = Mathf.CeilToInt(contactSkillLevel * 0.1f + appearance);
        if (Random.Range(0, percent) > 40)
        {
            agree = true;
        }

        //地图日志
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        var mapName = mapInfo.GetName();
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        var regionName = regionInfo.GetName();
        // Accepted and rebuffed outcomes write different record keys on both sides.
        if (agree)
        {
            hatredValue = 5000;
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, ConstText.EntityHarassAgree,
                mapName, regionName, targetEntity.GetName());
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(targetChr.ID,
                ConstText.EntityBeHarassedAgree, mapName, regionName, entity.GetName());
        }
        else
        {
            hatredValue = -5000;
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, ConstText.EntityHarass, mapName,
                regionName, targetEntity.GetName());
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(targetChr.ID, ConstText.EntityBeHarassed,
                mapName, regionName, entity.GetName());
        }


        // The actor's impression of the target always rises by 5000. The target's impression of
        // the actor moves by +5000 on acceptance and by -5000 on refusal.
        SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(chr.ID, targetChr.ID,
            5000);

        if (hatredValue != 0)
        {
            SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(targetChr.ID, chr.ID, hatredValue);
        }

        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);


        //冷却时间
        socialData.SetTime(SocialTimeEnum.NextInteraction
            , SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes +
              SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);

        // Player-facing text is posted only when the encounter happens in the player's current
        // region.
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            string text;
            // Gender 0 uses the male templates with two arguments. Any other value uses the female
            // templates, which also take a respect term from the localization manager.
            if (chr.Gender == 0)
            {
                var str = ConstText.MaleHarassTexts[Random.Range(0, ConstText.MaleHarassTexts.Length)];
                text = Singleton<LocalizationManager>.Instance.FormatTextID(str, chr.GetName(), targetChr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
            else
            {
                var respect = Singleton<LocalizationManager>.Instance.GetRespect(chr, targetChr);
                var str = ConstText.FemaleHarassTexts[Random.Range(0, ConstText.FemaleHarassTexts.Length)];
                text = Singleton<LocalizationManager>.Instance.FormatTextID(str, chr.GetName(), targetChr.GetName(),
                    respect);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }

            // A reaction line follows: text 1116 after a refusal and 1117 after acceptance.
            if (!agree)
            {
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1116", targetChr.GetName(),
                    chr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
            else
            {
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1117", targetChr.GetName(),
                    chr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Returns a random qualifying entity ID from the actor's region, or null. The actor must first
    /// pass WantRelationshipWithOthers.
    /// </summary>
    private string GetHarassTarget()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        if (!SingletonMonoBehaviour<SocialContactModel>.Instance.WantRelationshipWithOthers(chr, socialData))
        {
            return null;
        }

        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        using (ListPool<string>.Block(out var entityList))
        {
            foreach (var entityID in regionInfo.EntityIDList)
            {
                if (entityID == entity.ID) continue;
                // flag is the same for every entity in the loop. While the map is moving, updating
                // or teleporting, travelling characters are passed over.
                var flag = SingletonMonoBehaviour<MapModel>.Instance.IsMoving ||
                           SingletonMonoBehaviour<MapModel>.Instance.IsUpdating ||
                           SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting;
                var characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) as CharacterEntity;
                // Only character entities in the Normal state that have AI qualify, and the party
                // leader is always excluded.
                if (characterEntity is not { State: EntityState.Normal } ||
                    !Singleton<MapEntityAIManager>.Instance.HaveAI(entityID)) continue;
                var targetChr = characterEntity.GetTarget<Character>();
                if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                    continue;
                var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(targetChr.ID);
                if (workData is { Dispatch: DispatchType.Travel } && flag)
                    continue;
                // An existing relation with a non-null RelationList excludes the target, and so
                // does an impression below 5000.
                var chrRelation = socialData.GetRelation(targetChr.ID, true);
                if (chrRelation?.RelationList != null)
                    continue;
                if (socialData.GetImpression(targetChr.ID) < 5000)
                    continue;
                // 1 - chr.Gender selects the other of the gender values 0 and 1. The target must
                // also be under 40 in real age with an appearance of at least 25.
                if (targetChr.Gender == 1 - chr.Gender &&
                    targetChr.GetRealAge() < 40 && targetChr.GetCurrentValue(CharacterPropertyType.Appearance) >= 25)
                {
                    entityList.Add(entityID);
                }
            }

            if (entityList.Count > 0)
                return entityList.GetRandomValue();
        }

        return null;
    }
}

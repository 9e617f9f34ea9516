/*
 * Makes an AI character marry the lover it likes best among candidates at its own location.
 * OnUpdate asks GetMarryChr for a partner. GetMarryChr runs the shared proposal check, walks the
 * character's LoverList and keeps the candidate with the highest impression that passes every
 * filter. When a partner is found, OnUpdate sets the next-interaction time, moves the entity onto
 * the partner's location and region, calls Marry, and adds one record per spouse if the player is
 * at the entity's position after the move. The task returns Success whether or not a partner was
 * found.
 */
using BehaviorDesigner.Runtime.Tasks;

public class EAIActionMarry : Action
{
    /// <summary>
    /// Shared behavior-tree variable. Its value supplies the acting entity (AIEntity) and its
    /// character (AIChr), and both methods read it on each call.
    /// </summary>
    public SharedAIData mAIData;
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character character = mAIData.Value.AIChr;
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(character.ID);
        Character destChr = GetMarryChr(socialData);
        // Finding no candidate is not reported as failure: the task returns Success, the same
        // status as after a wedding.
        if (destChr == null)
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
        // The cooldown is set before the marriage. The next interaction becomes allowed at the
        // current TotalMinutes plus InteractionCDTime, e.g. 600 + 120 = 720.
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        CharacterEntity destEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(destChr.ID) as CharacterEntity;
        // The entity moves first, so the IsPlayerPosition check below tests the place where the
        // wedding happens.
        entity.MoveTo(-1, destEntity.LocationID, destEntity.RegionID, false);
        // Marry takes the acting character's ID and the TargetID of the partner's entity.
        SingletonMonoBehaviour<SocialContactModel>.Instance.Marry(character.ID, destEntity.TargetID, true);
        // Records are written only when the wedding place is the player's current location and
        // region.
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            // Gender value 1 selects text 1128 and any other value selects 1129. Both get the
            // actor's name first, then the partner's.
            if (character.GetGender() == 1)
            {
                string tip = Singleton<LocalizationManager>.Instance.FormatTextID("1128", character.GetName(), destChr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, tip);
            }
            else
            {
                string tip = Singleton<LocalizationManager>.Instance.FormatTextID("1129", character.GetName(), destChr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, tip);
            }
            // The partner's record swaps the argument order, putting the partner's name first.
            // Gender value 1 selects 1130, and any other value selects 1131.
            if (destChr.GetGender() == 1)
            {
                string tip = Singleton<LocalizationManager>.Instance.FormatTextID("1130", destChr.GetName(), character.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, tip);
            }
            else
            {
                string tip = Singleton<LocalizationManager>.Instance.FormatTextID("1131", destChr.GetName(), character.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, tip);
            }
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }

    /// <summary>
    /// Returns the best-liked lover that passes every filter. It returns null when the common
    /// proposal check fails or no lover passes.
    /// </summary>
    private Character GetMarryChr(ChrSocialData socialData)
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character character = mAIData.Value.AIChr;
        //共同条件检查
        if (!SingletonMonoBehaviour<SocialContactModel>.Instance.CheckProposalCommonCondition(socialData))
        {
            return null;
        }

        // Starting at -1 lets a candidate with impression 0 win, while candidates at -1 or lower
        // are never picked. Because the comparison is strict, ties keep the earlier lover in
        // LoverList order; e.g. impressions 30, 50, 50 pick the second lover.
        int maxImpression = -1;
        Character marryChr = null;
        foreach (int chrID in socialData.LoverList)
        {
            Character destChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            // Skips IDs with no character and characters for which IsJoinedSchool is true.
            if (destChr == null || destChr.IsJoinedSchool())
            {
                continue;
            }
            CharacterEntity destEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID) as CharacterEntity;
            // A candidate needs a character entity on the map that has an AI registered in
            // MapEntityAIManager.
            if (destEntity == null || !Singleton<MapEntityAIManager>.Instance.HaveAI(destEntity.ID))
            {
                continue;
            }
            // Only the location has to match, so the region may differ. The candidate's entity
            // must also be in the Normal state.
            if (entity.LocationID != destEntity.LocationID || !destEntity.CheckState(EntityState.Normal))
            {
                continue;
            }
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(destEntity.LocationID, destEntity.RegionID);
            // The candidate's region must exist and must not carry ForbidAIChase, since the actor
            // moves into that region.
            if (regionInfo == null || regionInfo.CheckAttributes(RegionAttributes.ForbidAIChase))
            {
                continue;
            }
            ChrSocialData destSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(destEntity.TargetID);
            // A candidate is skipped while its Mourning time still lies after the current
            // TotalMinutes.
            if (destSocialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
            {
                continue;
            }
            // Final check of the candidate's entity against the actor's character ID.
            if (!destEntity.CanMarry(character.ID))
            {
                continue;
            }
            int impressionVaue = socialData.GetImpression(chrID);
            if (impressionVaue > maxImpression)
            {
                marryChr = destChr;
                maxImpression = impressionVaue;
            }
        }
        return marryChr;
    }
}

/*
 * Makes an AI character marry one of its lovers whose school work data is dispatched on Travel,
 * and walks the actor to the player's location and region. GetMarryChr applies the shared proposal
 * check. It then requires the actor to share the player's location and CanChasePlayer to allow
 * chasing, and picks the highest-impression lover that passes the filters. When no partner is
 * found, this action returns Failure, unlike EAIActionMarry. Records are written with no
 * player-position check.
 */
using BehaviorDesigner.Runtime.Tasks;

public class EAIActionMarryPlayer : Action
{
    /// <summary>
    /// Shared behavior-tree variable supplying the acting entity and its character.
    /// </summary>
    public SharedAIData mAIData;

    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character character = mAIData.Value.AIChr;
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(character.ID);
        Character destChr = GetMarryChr(socialData);
        if (destChr == null)
        {
            // Failure here, whereas EAIActionMarry returns Success when it finds no partner.
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        // The destination is the player's location and region from MapModel user data, not the
        // partner entity's position.
        entity.MoveTo(-1, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, false);
        // This version passes the partner as destChr.ID.
        SingletonMonoBehaviour<SocialContactModel>.Instance.Marry(character.ID, destChr.ID, true);
        // Records are added on every successful marriage. The text ID is chosen by gender value in
        // the same way as in EAIActionMarry.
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
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }

    private Character GetMarryChr(ChrSocialData socialData)
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character character = mAIData.Value.AIChr;
        //共同条件检查
        if (!SingletonMonoBehaviour<SocialContactModel>.Instance.CheckProposalCommonCondition(socialData))
        {
            return null;
        }
        // Only LocationID is compared with the player's, so the actor's region can differ.
        if (entity.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
        {
            return null;
        }
        // Even at the same location, nothing happens unless MapEntityAIManager allows chasing the
        // player.
        if (!MapEntityAIManager.CanChasePlayer())
        {
            return null;
        }
        int maxImpression = -1;
        Character marryChr = null;
        foreach (int chrID in socialData.LoverList)
        {
            Character destChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if (destChr == null)
            {
                continue;
            }
            WorkData destWorkData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
            // Lovers with no work data, or whose Dispatch is anything other than Travel, are
            // skipped.
            if (destWorkData == null || destWorkData.Dispatch != DispatchType.Travel)
            {
                continue;
            }
            // The character stored as LeaderChrID in user data is never chosen.
            if (chrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                continue;
            }
            CharacterEntity destEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID) as CharacterEntity;
            // The partner's entity only has to exist. It is not checked for location, state, AI or
            // region.
            if (destEntity == null)
            {
                continue;
            }
            //检查重丧
            ChrSocialData destSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(destEntity.TargetID);
            // A lover is skipped while their Mourning time still lies after the current
            // TotalMinutes.
            if (destSocialData.GetTime(SocialTimeEnum.Mourning) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
            {
                continue;
            }
            if (!destEntity.CanMarry(character.ID))
            {
                continue;
            }
            // Same selection as in EAIActionMarry: the first strict maximum wins, so ties keep the
            // earlier lover.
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

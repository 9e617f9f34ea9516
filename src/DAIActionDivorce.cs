/*
 * Behavior tree action in which an AI character divorces a chosen partner, unless it is loyal. It
 * reports success in every case.
 */
using BehaviorDesigner.Runtime.Tasks;
public class DAIActionDivorce : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity AIEntity = mAIData.Value.AIEntity;
        Character AIChr = mAIData.Value.AIChr;
        //仁厚的角色不会离异，终止任务
        if (AIChr.ContainCharacteristicFlag(CharacteristicFlags.Loyal))
        {
            // Loyal characters end the task with success and do nothing, which is the same result
            // as when no divorceable target is found.
            return TaskStatus.Success;
        }
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(AIChr.ID);
        if (socialData.TryGetDivorceableEntityForDAI(AIChr, out CharacterEntity targetEntity))
        {
            // Puts the next social interaction off by InteractionCDTime minutes from now, before
            // the move and the divorce happen.
            socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);

            Character targetChr = targetEntity.GetTarget<Character>();

            //瞬移至目标位置
            if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                // When the target is the leader, the AI jumps to the player's current location and
                // region instead of the target entity's own position.
                AIEntity.MoveTo(-1, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID);
            }
            else
            {
                AIEntity.MoveTo(-1, targetEntity.LocationID, targetEntity.RegionID);
            }

            //进行离异行为
            SocialContactModel.Instance.Divorce(AIChr, targetChr, true);

            // Messages are recorded only for targets other than the leader, and only when the AI
            // has ended up at the player's position. The second message depends on whether the
            // target's nature is Sinister or Cruel.
            if (targetChr.ID != CharacterModel.Instance.mUserData.LeaderChrID)
            {
                //检测是否在玩家的位置
                if (MapModel.Instance.IsPlayerPosition(AIEntity.LocationID, AIEntity.RegionID))
                {
                    string text = LocalizationManager.Instance.FormatTextID("1149", AIChr.GetName(), targetChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    switch ((ChrNature)targetChr.GetNature())
                    {
                        case ChrNature.Sinister:
                        case ChrNature.Cruel:
                            {
                                text = LocalizationManager.Instance.FormatTextID("1151", targetChr.GetName());
                                break;
                            }
                        default:
                            {
                                text = LocalizationManager.Instance.FormatTextID("1150", targetChr.GetName());
                                break;
                            }
                    }
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                }
            }
        }

        return TaskStatus.Success;
    }
}

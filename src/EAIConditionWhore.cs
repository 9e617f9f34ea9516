/*
 * A Behavior Designer conditional that decides whether the character goes on a paid visit. On
 * success it leaves the target for the follow-up action in the AI args: MapID as the current map,
 * RegionID as a random CanWhore region, and Money as the rolled cost.
 */
using UnityEngine;

[System.Serializable]
public class EAIConditionWhore : BehaviorDesigner.Runtime.Tasks.Conditional
{
    public SharedAIData mAIData;

    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var ai = mAIData.Value.AI;
        // Fails for gender values other than 0, characters with no info record, ChrClass 1, or
        // characters that don't want a relationship.
        if (chr.GetGender() != 0)
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
        var chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chr.InfoID);
        if(chrInfo == null || chr.ChrClass == 1)
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        if(!SingletonMonoBehaviour<SocialContactModel>.Instance.WantRelationshipWithOthers(chr, socialData))
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
        // The cost is rolled once here and stored in the Money arg, so the action charges this
        // same amount.
        var whoreCost = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.WhoreCost.GetValue();
        if (entity.GetMoney() < whoreCost){
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }

        // Nature scales the chance: Cunning passes about half the time and Honest or Frank about
        // one time in ten. Any other nature always passes, since Random.value never exceeds 1.
        float probabilityMultiplier = 1.0f;
        var nature = chr.GetNature();
        switch((ChrNature)nature)
        {
            case ChrNature.Cunning:
                probabilityMultiplier = 0.5f;
                break;
            case ChrNature.Honest:
            case ChrNature.Frank:
                probabilityMultiplier = 0.1f;
                break;
        }
        if (Random.value > probabilityMultiplier)
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }

        var whoreRegionList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.CanWhore);
        // No suitable region on the current map means failure, even after the roll passed.
        if (whoreRegionList != null && whoreRegionList.Count > 0)
        {
            ai.SetStringArg(AIArgType.MapID, entity.LocationID);
            ai.SetStringArg(AIArgType.RegionID, whoreRegionList.GetRandomValue());
            ai.SetIntArg(AIArgType.Money, whoreCost);
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
    }
}

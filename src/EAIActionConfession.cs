/*
 * Keeps the AI character in Confession status for 60 in-game minutes. It then restores Normal
 * status, raises negative moral by a nature-based random amount, starts the interaction cooldown
 * and records where the confession took place. OnStart sets the deadline, OnUpdate waits for it,
 * and OnEnd applies the results.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

/// <summary>
/// 执行忏悔
/// </summary>
public class EAIActionConfession : Action
{
    public SharedAIData mAIData;
    /// <summary>
    /// Absolute deadline in TimeModel total minutes, set in OnStart.
    /// </summary>
    private int EndTime;

    public override void OnStart()
    {
        base.OnStart();
        mAIData.Value.AI.SwitchStatus(AIStatus.Confession);
        EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 60;
    }

    public override TaskStatus OnUpdate()
    {
        if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= EndTime)
        {
            return TaskStatus.Success;
        }
        return TaskStatus.Running;
    }

    public override void OnEnd()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI ai = mAIData.Value.AI;
        Character chr = mAIData.Value.AIChr;
        // When the AI is being released, the task ends without restoring status or changing moral.
        if (ai.Releasing)
        {
            return;
        }
        base.OnEnd();
        ai.SwitchStatus(AIStatus.Normal);

        //回复属性和道德
        int cMin = 1;
        int cMax = 10;
        switch ((ChrNature)chr.Nature)
        {
            case ChrNature.Frank:
            case ChrNature.Honest:
                cMin = 15;
                cMax = 30;
                break;
            case ChrNature.Sinister:
                cMin = 5;
                cMax = 20;
                break;
            case ChrNature.Cunning:
            case ChrNature.Cruel:
                cMin = 5;
                cMax = 10;
                break;
        }
        int curMoral = chr.GetCurrentValue(CharacterPropertyType.Moral);
        // Random.Range with ints excludes its upper bound, hence cMax + 1. The clamp stops at
        // zero: an Honest character at moral -8 rolls 15 to 30 but gains only 8, ending at 0.
        int rd = Mathf.Clamp(Random.Range(cMin, cMax + 1), 1, 0 - curMoral);
        chr.ChangeStatRawValue(CharacterPropertyType.Moral, rd);

        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        MapInfo map = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        RegionInfo region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        socialData.AddRecord(ConstText.EntityConfession, map.GetName(), region.GetName());
    }
}

/*
 * Runs a reading session that practises the knowledge skill stored in the AI's KnowledgeID
 * argument. OnStart switches the AI to reading and picks a random duration from the ReadTime
 * range. Each OnUpdate feeds the minutes elapsed since the previous tick into PracticeKnowledge.
 * The task succeeds when the skill is missing, practice reports it cannot continue, stamina falls
 * below the rest threshold, or the duration runs out. OnEnd restores normal status, logs what was
 * read and starts the interaction cooldown.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionRead : Action
{
    public SharedAIData mAIData = null;

    private int StartTime = 0;
    private int EndTime = 0;


    public override void OnStart()
    {

        MapEntityAI entityAI = mAIData.Value.AI;
        base.OnStart();

        entityAI.SwitchStatus(AIStatus.Reading);
        // Int Random.Range excludes Max, so the duration runs from Min to Max - 1 minutes.
        int duration = UnityEngine.Random.Range(SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.ReadTime.Min, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.ReadTime.Max);
        StartTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes;
        EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + duration;
    }

    public override TaskStatus OnUpdate()
    {
        MapEntityAI entityAI = mAIData.Value.AI;
        Character chr = mAIData.Value.AIChr;
        KnowledgeSkillData skillData = chr.GetKnowledgeData(entityAI.GetStringArgValue(AIArgType.KnowledgeID));

        if (skillData == null)
        {
            return TaskStatus.Success;
        }

        // 修习经过时间
        int speed = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes - StartTime;
        bool goOn = chr.PracticeKnowledge(entityAI.GetStringArgValue(AIArgType.KnowledgeID), speed, 4f);
        StartTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes;
        // The practice result is checked before the stamina and time limits, so a skill that can
        // go no further ends the task even with time left.
        if (!goOn)
        {
            return TaskStatus.Success;
        }

        if (chr.GetCurrentValue(CharacterPropertyType.Stamina) < SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RestStaminaThreshold || 
            SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= EndTime) 
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Running;
    }

    public override void OnEnd()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI entityAI = mAIData.Value.AI;
        Character entityChr = mAIData.Value.AIChr;
        // During release nothing is reset or recorded.
        if (entityAI.Releasing)
        {
            return;
        }

        base.OnEnd();

        entityAI.SwitchStatus(AIStatus.Normal);

        KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(entityAI.GetStringArgValue(AIArgType.KnowledgeID));
        // The social record needs the knowledge definition for its name. Without the definition,
        // only the cooldown is set.
        if (knowledgeInfo != null)
        {
            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(entityChr.ID, "60101", mapInfo.GetName(), regionInfo.GetName(), knowledgeInfo.GetName());
        }

        // 记录上次交互时间
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(entityChr.ID);
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
    }

}

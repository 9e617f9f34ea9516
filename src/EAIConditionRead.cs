/*
 * Decides whether a character at home should read, and which knowledge to practise. The current
 * location must be the alliance's family map, and the character must know at least one knowledge
 * skill. It collects the skills whose definition lists books, sorts them by level starting from
 * the lowest, and takes the first one that can still be upgraded. On success it writes the
 * knowledge, the map and a random reading region into the AI arguments that the read action uses.
 */
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

// 准备修习知识条件任务
public class EAIConditionRead : Conditional
{
    public SharedAIData mAIData = null;


    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI entityAI = mAIData.Value.AI;
        Character chr = mAIData.Value.AIChr;

        TaskStatus taskStatus = TaskStatus.Failure;

        // 只有在家才可修习
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
        // With no alliance info the comparison is against null, so a character that has a location
        // ID fails here.
        if (entity.LocationID != allianceInfo?.FamilyMapID) return taskStatus;

        if (chr.KnowledgeSkills == null || chr.KnowledgeSkills.Count == 0) return taskStatus;

        using (ListPool<KnowledgeSkillData>.Block(out var knowledgeSkills))
        {
            // 找到能修习的知识技能
            foreach (var item in chr.KnowledgeSkills)
            {
                KnowledgeSkillInfo skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(item.Key);

                // 配置里没有配置知识对应书物则无法修习
                if (skillInfo.KnowledgeBooks == null) continue;

                knowledgeSkills.Add(item.Value);
            }

            // 按等级排序。
            knowledgeSkills.Sort((KnowledgeSkillData item1, KnowledgeSkillData item2) =>
            {
                return item1.Lvl.CompareTo(item2.Lvl);
            });

            foreach (KnowledgeSkillData skill in knowledgeSkills)
            {
                string knowledgeID = skill.ID;

                // 检查
                if (!chr.IsKnowledgeUpgradable(knowledgeID)) continue;

                // 需要在地图上寻找阅览点   
                List<string> idList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.CanRead);
                if (idList != null && idList.Count > 0)
                {
                    entityAI.SetStringArg(AIArgType.KnowledgeID, knowledgeID);
                    entityAI.SetStringArg(AIArgType.MapID, entity.LocationID);
                    entityAI.SetStringArg(AIArgType.RegionID, idList.GetRandomValue());

                    // 选完之后直接return
                    taskStatus = TaskStatus.Success;
                    break;
                }
            }
            return taskStatus;
        }
    }

}

/*
 * Defines one stage of a quest: its messages, links to other stages, trigger settings, options,
 * requirement ids, rewards and stages to reset. GetName marks obsolete stages, and
 * TryGetInteractionTrigger resolves the InteractionTrigger string through TriggerModel.
 */
using System.Collections.Generic;

public class QuestStage
{
    public int ID;
    public List<QuestMessage> MessageList;
    public string StringId;
    public int NextTextID;
    public int SortID;
    public bool EndStage;
    public bool TriggerOnly;
    public string Name;
    public int GainPrestige;
    public int GainPotential; //天赋奖励
    public List<WritableKeyValuePair<string, int>> AllianceRelations;
    public Dictionary<string, int> FavorMap;
    public Dictionary<string, int> RewardItemMap;
    public Dictionary<string, string> EntityTalkMsgMap;
    public List<int> ResetStages; // 阶段重置，重置之后可触发之前的触发
    public string AchievementID; // 达成的成就ID
    public string InteractionTrigger; // 交互配置字符串

    /// <summary>
    /// 死亡替换阶段
    /// </summary>
    public int ReplaceStage;
    
    public string LocationID;
    public string RegionID;
    public string EntityID;
    public int NextStage;
    public int PreStage;
    public QuestTriggerType TriggerType;
    public string TriggerEntityID;
    public string TriggerMapID;
    public string TriggerRegionID;
    public string TriggerBattleID;
    public BattleResult RequiredBattleResult;
    public string TriggerID;
    public string ConditionTrigger;
    public string EndTrigger;// 结算逻辑
    public List<QuestOption> Options;
    public List<int> Requirements;// 任务要求
    public bool Obsolete;

    public string GetName()
    {
        if (Obsolete)
        {
            // Obsolete stages have their name passed through the localization formatter with a
            // colored rich-text prefix.
            return Singleton<LocalizationManager>.Instance.Format("<<color=#ffff00>废弃</color>>{0}", Name);
        }
        return Name;
    }

    /// <summary>
    /// An empty string returns false without a lookup; otherwise the result is true only if
    /// TriggerModel returns a trigger.
    /// </summary>
    public bool TryGetInteractionTrigger(out Trigger trigger)
    {
        if (string.IsNullOrEmpty(InteractionTrigger))
        {
            trigger = null;
            return false;
        }
        trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(InteractionTrigger);
        return trigger != null;
    }
}

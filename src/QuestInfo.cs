/*
 * Describes a quest definition: its flags, prerequisite, requirement and stage maps, and the
 * localized texts held in a LanguageData. Per-stage texts live in child entries of that
 * LanguageData keyed by the stage's StringId, and the text methods fill an empty StringId from the
 * stage's numeric ID first. SetLanguageData must be called before GetName or any stage text
 * method, and the stage text methods also need QuestStageMap set, since neither is null-checked
 * there; GetStage and the Try methods handle a null map themselves.
 */
using System.Collections.Generic;

public class QuestInfo
{
    public string ID;
    public ulong ModID;
    public bool MainQuest;
    public bool RepeatQuest;
    public int NextStageID;
    public int NextRequirementID;
    public string Catalog;
    public string PreQuest; // 需要的前置任务
    public Dictionary<int, QuestRequirement> RequirementMap; // 任务要求
    [System.Obsolete] public List<QuestStage> QuestStages;
    public Dictionary<int, QuestStage> QuestStageMap;

    private LanguageData m_LanguageData;

    public LanguageData GetLanguageData()
    {
        return m_LanguageData;
    }
    public void SetLanguageData(LanguageData languageData) { m_LanguageData = languageData; }

    public string GetName()
    {
        return m_LanguageData.GetText("Name");
    }
    /// <summary>
    /// Unknown stage ids are ignored; a child language entry with an empty map is created on first
    /// write.
    /// </summary>
    public void SetStageText(int stageId, string key, string text)
    {
        if (!QuestStageMap.TryGetValue(stageId, out var stage))
        {
            return;
        }
        // E.g. a stage with ID 3 and no StringId gets "3", written back to the stage so later
        // lookups use the same key.
        if (string.IsNullOrEmpty(stage.StringId))
        {
            stage.StringId = stage.ID.ToString();
        }
        if (!m_LanguageData.ChildMap.TryGetValue(stage.StringId, out var stageLanguageData))
        {
            stageLanguageData = new LanguageData
            {
                ID = stage.StringId,
                Map = new Dictionary<string, string>(),
            };
            m_LanguageData.ChildMap[stage.StringId] = stageLanguageData;
        }
        stageLanguageData.SetText(key, text);
    }

    /// <summary>
    /// Returns null for an unknown stage or when no child entry exists, and never creates one.
    /// </summary>
    public string GetStageText(int stageId, string key)
    {
        if (!QuestStageMap.TryGetValue(stageId, out var stage))
        {
            return null;
        }
        if (string.IsNullOrEmpty(stage.StringId))
        {
            stage.StringId = stage.ID.ToString();
        }
        if (m_LanguageData.ChildMap.TryGetValue(stage.StringId, out var stageLanguageData))
        {
            return stageLanguageData.GetText(key);
        }
        return null;
    }

    /// <summary>
    /// An empty key or unknown stage does nothing, and a missing child entry is not created.
    /// </summary>
    public void UnsetStageText(int stageId, string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        if (!QuestStageMap.TryGetValue(stageId, out var stage))
        {
            return;
        }
        if (string.IsNullOrEmpty(stage.StringId))
        {
            stage.StringId = stage.ID.ToString();
        }
        if (m_LanguageData.ChildMap.TryGetValue(stage.StringId, out var stageLanguageData))
        {
            stageLanguageData.Map?.Remove(key);
        }
    }

    public QuestStage GetStage(int id)
    {
        if (QuestStageMap == null)
        {
            return null;
        }
        QuestStageMap.TryGetValue(id, out var stage);
        return stage;
    }

    public bool TryGetStage(int id, out QuestStage stage)
    {
        if (QuestStageMap == null)
        {
            stage = null;
            return false;
        }
        return QuestStageMap.TryGetValue(id, out stage);
    }

    /// <summary>
    /// Assigned first so the null-map return path still sets the out value.
    /// </summary>
    public bool TryGetRequirenment(int id, out QuestRequirement requirement)
    {
        requirement = null;
        if (RequirementMap == null)
        {
            return false;
        }
        return RequirementMap.TryGetValue(id, out requirement);
    }
}

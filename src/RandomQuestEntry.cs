/*
 * Field-only data types describing one stage of a random quest and the triggers it uses. A stage
 * links to other stages by integer index through PreStage, NextStage and each dialog option's own
 * NextStage. It owns lists of messages with weighted text keys, dialog options, and integer trace
 * and trigger indices. None of these types contain logic, so any ordering or validation belongs to
 * the code that reads them.
 */
using System;
using System.Collections.Generic;

public class RandomStageMessage
{ 
    public int EntityIdx;
    public Dictionary<string, int> TextWeightMap;
}

public class RandomStageDialogOption
{
    public string TextId;
    public string TooltipId;
    public string ConditionTrigger;
    public int NextStage;
}

public class RandomQuestStage
{
    public string Name;
    public int Index;
    public int PreStage;
    public bool EndStage;
    public int NextStage;
    public int EntityIdx;
    public int PosIdx;
    public int EventTriggerIdx;
    public int FinishTriggerIdx;
    public int ItemIdx;
    public RandomQuestInteractionType InteractionType;
    public int ContentType;
    public List<RandomStageMessage> MessageList;
    public int NextDialogTextId;
    public List<RandomStageDialogOption> DialogOptionList;
    public int RewardItemIdx;
    public int Prestige;
    public int Potential;
    public int Favor;
    public bool Repeat;
    public bool OpenTrace;
    public bool CloseTrace;
    public bool RefreshTrace;
    public int AllianceRelation;
    public bool Hide;
    public bool OpenHold;
    public bool CloseHold;
    public bool ResetDuration;
    public bool HasTraceEntity;
    public bool HasTracePos;
    public List<int> TraceEntityList;
    public List<int> TracePosList;
    public List<int> DynamicTriggerList;

    /// <summary>
    /// Both single-index fields are marked Obsolete, while the stage also declares the list fields
    /// TraceEntityList and DynamicTriggerList above.
    /// </summary>
    [Obsolete]
    public int TraceEntityIdx;
    [Obsolete]
    public int DynamicTriggerIdx;
}

public class RandomQuestTriggerInfo
{
    public string TriggerID;
    public bool AutoRegister;
}

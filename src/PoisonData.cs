/*
 * Data shapes for poison: tuning values loaded as game data, and per-save state holding a counter
 * with poisons keyed by integer id.
 */
using System.Collections.Generic;

public class PoisonGameData : BaseGameData
{
    public int UpdateTime;//间隔几小时执行一次进步函数结算

    public string PoisonInjuryID;//对应的病症类型
    public string PoisonKnowledgeID;//对应的知识

    public int BaseEffectTimes;
    public int TimesFactor;


    /// <summary>
    /// Maps an integer grade to a template id string.
    /// </summary>
    public Dictionary<int, string> GradeToPoisonTemplateMap;
    /// <summary>
    /// 触发方式文本映射
    /// </summary>
    public Dictionary<int, string> PoisonTriggerTypeTextMap;
    public Dictionary<int, string> PoisonEffectTypeTextMap;
}

public class PoisonUserData
{
    public int NextPoisonID;
    public Dictionary<int, Poison> PoisonMap;
}

using System;
using System.Collections.Generic;

/// <summary>
/// 游戏数据
/// </summary>
[Serializable]
public class WineWorkshopGameData : BaseGameData
{
    // 酿酒状态名称
    public string[] StatusNameTable;

    // 增加田地个数
    public List<string> FieldCountResearchIDList;

    // 研究需要知识点
    public string RequiredKnowledge;
}

/*
 * Configures one entity a random quest spawns: its type, gender support, alliance generation,
 * movement, attack and marker flags, with MapRegionIdx, AllianceIdx, MovePositionIdx and
 * ContextArgIdx referring to list positions elsewhere in the quest template.
 */
using System.Collections.Generic;

public class RandomQuestEntityInfo
{
    public RandomQuestEntityType Type;
    public string Name;
    public int GenderFlag;              // 男女支持 bit位
    public bool AskPos;                 // 确保找到出现位置
    public int MapRegionIdx;            // 当前实体关联的地块
    public int AllianceIdx;
    public int MinAllianceGeneration;
    public int AllianceGeneration;
    public bool ActiveAttack;
    public bool MoveOnCreate;
    public int MovePositionIdx;
    public bool ReturnOnEnd;            // 灭亡回地块，只能单体，必须关联地块
    public bool ForbidMove;             // 禁止移动，被禁止会立即返回初始位置
    public bool ShowMark;
    public int TeamID;
    public int ContextArgIdx;
    public EntityProperty ExtraProperty;
    public Dictionary<string, int> mEntityInfoWeightMap;
    public Dictionary<string, int> mEntityDataWeightMap;
}

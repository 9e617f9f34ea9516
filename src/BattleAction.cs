/*
 * Holds the working state of one battle action: the chosen skill and move, the targets, the
 * projectiles, the combo and chase flags and the cast points. The object is meant to be reused.
 * The constructor allocates the three collections once, and Reset empties them in place rather
 * than replacing them. IsTarget checks whether an entity is in Targets by comparing entity IDs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 这块都是战斗时，保存一次item使用的数据，开始有item的时候，创建并填充一个这里的对象。结束的时候将其清空重置。
/// </summary>
public class BattleAction
{
    public bool InUse = false;//是否整个使用完成
    public bool InMove = false;//是否正在移动状态
    public BattleActionType ActionType = BattleActionType.Attack;//行动类型
    public BattleActionTargetType TargetType = BattleActionTargetType.Specific;//行动目标类型
    public MartialSkillData AtkMartialData;//用到的攻击技能
    public MartialSkillInfo AtkMartialInfo;//用到的攻击技能信息
    public MartialMoveInfo AtkMoveInfo;//用到的攻击招式
    public List<BattleEntity> Targets;//所有目标
    public List<ProjectileView> ProjectileViewList;//投射物队列
    public int ComboCount;//连击计数
    public bool IsComboEffecting;//是否在连击中
    public bool IsChaseEffecting;//是否在追击中
    public float CounterDamage;//反击伤害
    public CommonBattleAction CommonAction;//通用行动
    public Dictionary<int, int> AdditionalAttackCountMap;//额外攻击次数的计数器表（指连击、追击这样的情况）

    public bool MultiMove = false;
    public int MultiMoveIndex;
    public int ParentMoveID;

    public Vector2Int ActionPoint;//施法施技点
    public int Direction;//方向（-1：不变，0：右，1：左）
    public Vector2Int CastPoint;//目标点

    public int TotalHP;
    public float HealReferValue;
    public int Taunted;
    public float Resistance;
    public float UndeadValue;

    public BattleAction()
    {
        Targets = new List<BattleEntity>();
        ProjectileViewList = new List<ProjectileView>();
        AdditionalAttackCountMap = new Dictionary<int, int>();
    }

    /// <summary>
    /// Reset leaves ActionPoint, CastPoint, TotalHP, HealReferValue, Taunted, Resistance and
    /// UndeadValue untouched, so they keep their old values until something overwrites them.
    /// </summary>
    public void Reset()
    {
        InUse = false;
        CounterDamage = 0;
        InMove = false;
        ActionType = BattleActionType.Attack;
        TargetType = BattleActionTargetType.Specific;

        AtkMartialData = null;
        AtkMartialInfo = null;
        AtkMoveInfo = null;
        CommonAction = null;
        ComboCount = 0;
        IsComboEffecting = false;
        IsChaseEffecting = false;
        MultiMove = false;
        MultiMoveIndex = 0;
        ParentMoveID = 0;
        // Clearing rather than reassigning keeps the constructor's collections, so these fields
        // are not left null after Reset.
        ProjectileViewList.Clear();
        Targets.Clear();
        AdditionalAttackCountMap.Clear();

        // Direction goes back to -1, meaning unchanged, and not to 0, which would mean right.
        Direction = -1;
    }

    public bool IsTarget(BattleEntity target)
    {
        if (Targets == null || Targets.Count == 0)
            return false;

        foreach (var tg in Targets)
        {
            // Matching is by ID, so two distinct BattleEntity objects with the same ID count as
            // the same target; target itself must not be null.
            if (tg.ID == target.ID)
                return true;
        }

        return false;
    }
}

/*
 * Describes an aura and applies its modifiers. The owner receives SelfModifierID, and each living
 * entity in the given ID list whose team passes TeamFilter receives AttachedModifierID. For each
 * target, the IDs of the characters already contributing an attached modifier are recorded, so one
 * owner adds that modifier to a target only once.
 */
using System.Collections.Generic;
using UnityEngine;

public class AuraInfo
{
    public CompoundKey ID;
    public int Radius;
    public BattleTeamFilter TeamFilter;
    public string SelfModifierID;
    public string AttachedModifierID;

    public void ApplyEffect(BattleEntity owner, List<int> entityIDList)
    {
        var chr = owner.Chr;
        if (!string.IsNullOrEmpty(SelfModifierID))
        {
            // The self modifier is added on each call; it is not checked against the source list
            // used for targets.
            chr.AddModifier(owner.Chr.ID, SelfModifierID, owner.CurrentTurn, -1, 1);
        }
        foreach (var targetEntityID in entityIDList)
        {
            var targetEntity = BattleManager.Instance.GetEntityByID(targetEntityID);
            // Missing or dead entities are skipped. The owner itself passes when its ID is in the
            // list and the filter is not Enemy, since its team equals its own.
            if (targetEntity == null || !targetEntity.IsAlive || !IsTeamMatched(targetEntity.Team, owner.Team))
                continue;
            ApplyEffect(owner, targetEntity);
        }
    }

    public void ApplyEffect(BattleEntity owner, BattleEntity target)
    {
        if (string.IsNullOrEmpty(AttachedModifierID))
            return;
        if (!target.AuraModifierSourceCharacters.TryGetValue(AttachedModifierID, out var sourceList))
        {
            sourceList = new List<int>();
            target.AuraModifierSourceCharacters[AttachedModifierID] = sourceList;
        }
        if (!sourceList.Contains(owner.Chr.ID)) // 每个装饰器孵化的光环，对同个 Entity 添加的效果仅执行一次，不会重复执行
        {
            sourceList.Add(owner.Chr.ID);
            target.Chr.AddAuraModifier(owner.Chr.ID, AttachedModifierID, target.CurrentTurn, -1, 1);
        }
    }

    public bool IsTeamMatched(int teamA, int teamB)
    {
        switch (TeamFilter)
        {
            case BattleTeamFilter.Enemy:
                return teamA != teamB;
            case BattleTeamFilter.Teammate:
                return teamA == teamB;
            default:
                return true;
        }
    }
}

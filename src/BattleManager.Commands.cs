using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Commands of the acting entity: move range, cast range and area, their undo, and the automatic
/// command used by the enemy side, auto battle and taunts.
/// </summary>
public partial class BattleManager
{
    private readonly List<BattleGridCell> mReachableCells = new List<BattleGridCell>();
    private readonly List<BattleGridCell> mCastScopeCells = new List<BattleGridCell>();
    private readonly List<BattleGridCell> mCastAreaCells = new List<BattleGridCell>();

    #region Move scope

    /// <summary>
    /// Marks the cells the entity can walk to this turn. Walking next to an enemy costs its stop
    /// level on top of the step; occupied cells block the way. With includeSelf the entity's own
    /// cell is marked too, so it may stay.
    /// </summary>
    public void ShowMoveScope(int entityID, bool includeSelf = false)
    {
        HideMoveScope();
        BattleEntity entity = GetEntityByID(entityID);
        if (entity == null)
            return;
        FetchReachableCells(entity, mReachableCells);
        foreach (BattleGridCell cell in mReachableCells)
        {
            if (!includeSelf && cell.AxialPos == entity.GridPos)
                continue;
            cell.SetState(BattleGridCellState.Reachable);
        }
    }

    public void HideMoveScope()
    {
        foreach (BattleGridCell cell in mReachableCells)
        {
            if (cell.mState == BattleGridCellState.Reachable)
                cell.SetState(BattleGridCellState.Normal);
        }
        mReachableCells.Clear();
    }

    /// <summary>
    /// Cells within the entity's move points, its own cell first; empty moves when it cannot
    /// move.
    /// </summary>
    private void FetchReachableCells(BattleEntity entity, List<BattleGridCell> result)
    {
        result.Clear();
        if (!mGrid.TryGetCell(entity.GridPos, out var startCell))
            return;
        foreach (var pair in mGrid.CellDict)
        {
            pair.Value.Visited = false;
            pair.Value.RemainMovePoint = -1;
            pair.Value.StopLevel = 0;
        }
        // Cells beside a living enemy hold the walker back by that enemy's stop level.
        foreach (var pair in mEntities)
        {
            BattleEntity other = pair.Value;
            if (!other.IsAlive || other.Team == entity.Team || !mGrid.TryGetCell(other.GridPos, out var otherCell))
                continue;
            int stop = other.Chr.GetCurrentValue(CharacterPropertyType.StopMoveLevel);
            foreach (int id in otherCell.Neighbors)
            {
                if (mGrid.TryGetCell(id, out var near) && near.StopLevel < stop)
                    near.StopLevel = stop;
            }
        }

        int movePoint = entity.Chr.IsStateEffective(ModifierState.CannotMove) ? 0 : entity.Chr.GetCurrentValue(CharacterPropertyType.MovePoint);
        startCell.RemainMovePoint = movePoint;
        startCell.Visited = true;
        result.Add(startCell);
        var open = ListPool<BattleGridCell>.Get();
        open.Add(startCell);
        while (open.Count > 0)
        {
            BattleGridCell cell = open[0];
            open.RemoveAt(0);
            foreach (int id in cell.Neighbors)
            {
                // Occupied cells block the way, as they do for the walk itself (AStarNavigation).
                if (!mGrid.TryGetCell(id, out var next) || next.EntityId >= 0)
                    continue;
                int remain = cell.RemainMovePoint - 1 - next.StopLevel;
                if (remain < 0 || remain <= next.RemainMovePoint)
                    continue;
                next.RemainMovePoint = remain;
                if (!next.Visited)
                {
                    next.Visited = true;
                    result.Add(next);
                }
                open.Add(next);
            }
        }
        ListPool<BattleGridCell>.Recycle(open);
    }

    /// <summary>
    /// The acting entity walks to the clicked reachable cell.
    /// </summary>
    public void MoveTo(Vector2Int axialPos)
    {
        BattleEntity entity = GetEntityByID(CurrentEntityID);
        if (entity == null)
            return;
        HideMoveScope();
        entity.CurrentAction.ActionPoint = axialPos;
        entity.CurrentAction.InMove = true;
    }

    /// <summary>
    /// Puts the acting entity back on the cell it stood on before its move this turn.
    /// </summary>
    public void RevertMove()
    {
        BattleEntity entity = GetEntityByID(CurrentEntityID);
        if (entity == null)
            return;
        BattleAction action = entity.CurrentAction;
        if (action.ActionPoint != entity.GridPos && mGrid.TryGetCell(action.ActionPoint, out var movedCell) && movedCell.EntityId == entity.ID)
        {
            movedCell.EntityId = -1;
        }
        mGrid.AddEntity(entity.GridPos, entity.ID);
        action.ActionPoint = entity.GridPos;
        action.CastPoint = entity.GridPos;
        action.InMove = false;
        entity.Moved = false;
        entity.ConfirmMoved = false;
        entity.TurnFaceTo(entity.ForwardBeforeMoved);
        entity.ResetPos();
    }

    /// <summary>
    /// Drops the half-chosen action but keeps where the entity stands.
    /// </summary>
    public void RevertAction()
    {
        BattleEntity entity = GetEntityByID(CurrentEntityID);
        if (entity == null)
            return;
        BattleAction action = entity.CurrentAction;
        Vector2Int actionPoint = action.ActionPoint;
        bool inMove = action.InMove;
        action.Reset();
        action.ActionPoint = actionPoint;
        action.CastPoint = actionPoint;
        action.InMove = inMove;
    }

    #endregion

    #region Cast scope and area

    /// <summary>
    /// Marks the cells the acting entity's chosen move can be cast on from where it will stand.
    /// </summary>
    public void ShowCastScope()
    {
        HideCastScope();
        BattleEntity entity = GetEntityByID(CurrentEntityID);
        if (entity == null)
            return;
        BattleAction action = entity.CurrentAction;
        if (action.ActionType == BattleActionType.Attack || action.AtkMoveInfo == null)
        {
            FetchEntityAttackMartial(entity);
        }
        int min = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastDistanceMin);
        int max = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastDistanceMax);
        var list = ListPool<BattleGridCell>.Get();
        mGrid.FetchGridsInRange(action.ActionPoint, min, max, list);
        foreach (BattleGridCell cell in list)
        {
            cell.SetState(BattleGridCellState.InCastScope);
            mCastScopeCells.Add(cell);
        }
        ListPool<BattleGridCell>.Recycle(list);
    }

    public void HideCastScope()
    {
        HideCastArea();
        foreach (BattleGridCell cell in mCastScopeCells)
        {
            cell.SetState(BattleGridCellState.Normal);
        }
        mCastScopeCells.Clear();
    }

    private void HideCastArea()
    {
        foreach (BattleGridCell cell in mCastAreaCells)
        {
            cell.SetState(mCastScopeCells.Contains(cell) ? BattleGridCellState.InCastScope : BattleGridCellState.Normal);
        }
        mCastAreaCells.Clear();
    }

    /// <summary>
    /// Shows the area the chosen move would hit when cast on the hovered cell.
    /// </summary>
    public void ShowCastArea(Vector2Int castPos)
    {
        HideCastArea();
        BattleEntity entity = GetEntityByID(CurrentEntityID);
        if (entity == null || entity.CurrentAction.AtkMoveInfo == null || !IsInCastScope(castPos))
            return;
        BattleAction action = entity.CurrentAction;
        BattleGridDirection direction = mGrid.GetRelativeDirection(action.ActionPoint, castPos);
        mGrid.FetchCastAreaGridList(action.AtkMoveInfo, castPos, direction, mCastAreaCells);
        foreach (BattleGridCell cell in mCastAreaCells)
        {
            cell.SetState(BattleGridCellState.InCastArea);
        }
    }

    private bool IsInCastScope(Vector2Int pos)
    {
        foreach (BattleGridCell cell in mCastScopeCells)
        {
            if (cell.AxialPos == pos)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Commits the chosen move on the hovered cell when it hits at least one entity.
    /// </summary>
    public void ConfirmCastArea()
    {
        BattleEntity entity = GetEntityByID(CurrentEntityID);
        if (entity == null || entity.CurrentAction.AtkMoveInfo == null)
            return;
        if (!mGrid.TryGetCell(BattleGrid.SelectedCellId, out var cell) || !IsInCastScope(cell.AxialPos))
            return;
        BattleAction action = entity.CurrentAction;
        action.Targets.Clear();
        if (!FetchTargets(entity, action.AtkMoveInfo, action.ActionPoint, cell.AxialPos, action.Targets))
            return;
        action.CastPoint = cell.AxialPos;
        action.InMove = true;
        entity.SetCurrentAction(true);
        HideCastScope();
        ChangeState<BattleStateCommandAction>();
    }

    private bool FetchTargets(BattleEntity entity, MartialMoveInfo moveInfo, Vector2Int actionPoint, Vector2Int castPos, List<BattleEntity> targets)
    {
        BattleGridDirection direction = mGrid.GetRelativeDirection(actionPoint, castPos);
        int teamFilter = moveInfo.GetProperty(MartialMoveProperty.CastTeamFilter);
        var mask = ListPool<Vector2Int>.Get();
        mGrid.FetchCastAreaMask(moveInfo, mask);
        mGrid.FetchCastableEnties(mask, castPos, direction, -1, teamFilter, entity.Team, targets);
        ListPool<Vector2Int>.Recycle(mask);
        return targets.Count > 0;
    }

    #endregion

    #region Automatic command

    /// <summary>
    /// The normal attack: the first normal move of the martial art the entity attacks with.
    /// </summary>
    public void FetchEntityAttackMartial(BattleEntity entity)
    {
        var (skillData, move) = entity.Chr.GetAtkMartialMove();
        BattleAction action = entity.CurrentAction;
        action.AtkMartialData = skillData;
        action.AtkMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillData.ID);
        action.AtkMoveInfo = move;
    }

    /// <summary>
    /// The entity rests where it stands.
    /// </summary>
    public void AutoRest(BattleEntity entity)
    {
        BattleAction action = entity.CurrentAction;
        action.Reset();
        action.ActionType = BattleActionType.CommonAction;
        action.TargetType = BattleActionTargetType.Self;
        action.CommonAction = SingletonMonoBehaviour<BattleModel>.Instance.GetCommonAction(CommonBattleActionType.Rest);
        action.ActionPoint = entity.GridPos;
        action.CastPoint = entity.GridPos;
        action.InMove = true;
        entity.SetCurrentAction(true);
    }

    /// <summary>
    /// Chooses a move, where to stand and where to cast it: usable moves in their priority order,
    /// then the normal attack, each from the nearest reachable cell that hits someone. When
    /// nothing can be hit the entity walks towards the nearest enemy and rests there.
    /// </summary>
    public void AutoBattleCommand(BattleEntity entity, bool markAuto)
    {
        mAlreadyAutoBattle = markAuto;
        HideMoveScope();
        HideCastScope();
        BattleAction action = entity.CurrentAction;
        action.Reset();

        var cells = ListPool<BattleGridCell>.Get();
        FetchReachableCells(entity, cells);
        // Taunted entities only move and strike; they never choose a move of their own.
        bool taunted = entity.Chr.IsStateEffective(ModifierState.Taunt);
        var moves = ListPool<KeyValuePair<MartialSkillInfo, MartialMoveInfo>>.Get();
        if (!taunted)
        {
            entity.GetUsableMoves(moves);
        }

        bool found = false;
        foreach (var pair in moves)
        {
            action.AtkMartialData = entity.Chr.GetMartialSkillDataByID(pair.Key.ID);
            action.AtkMartialInfo = pair.Key;
            action.AtkMoveInfo = pair.Value;
            action.ActionType = BattleActionType.Martial;
            action.TargetType = (BattleActionTargetType)pair.Value.GetProperty(MartialMoveProperty.TargetType);
            if (TryPlanAction(entity, cells, action))
            {
                found = true;
                break;
            }
        }
        if (!found)
        {
            action.Reset();
            action.ActionType = BattleActionType.Attack;
            action.TargetType = BattleActionTargetType.Specific;
            FetchEntityAttackMartial(entity);
            found = TryPlanAction(entity, cells, action);
        }
        if (!found)
        {
            BattleGridCell best = GetCellNearestToEnemy(entity, cells);
            AutoRest(entity);
            if (best != null)
            {
                action.ActionPoint = best.AxialPos;
                action.CastPoint = best.AxialPos;
            }
        }
        else
        {
            action.InMove = true;
            entity.SetCurrentAction(true);
        }
        ListPool<KeyValuePair<MartialSkillInfo, MartialMoveInfo>>.Recycle(moves);
        ListPool<BattleGridCell>.Recycle(cells);
    }

    private bool TryPlanAction(BattleEntity entity, List<BattleGridCell> cells, BattleAction action)
    {
        action.Targets.Clear();
        switch (action.TargetType)
        {
            case BattleActionTargetType.Self:
                action.Targets.Add(entity);
                action.ActionPoint = entity.GridPos;
                action.CastPoint = entity.GridPos;
                return true;
            case BattleActionTargetType.All:
                int filter = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastTeamFilter);
                foreach (var pair in mEntities)
                {
                    if (pair.Value.IsAlive && SingletonMonoBehaviour<BattleModel>.Instance.CheckTeam(filter, entity.Team, pair.Value.Team))
                        action.Targets.Add(pair.Value);
                }
                action.ActionPoint = entity.GridPos;
                action.CastPoint = entity.GridPos;
                return action.Targets.Count > 0;
        }

        int min = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastDistanceMin);
        int max = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastDistanceMax);
        int teamFilter = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastTeamFilter);
        // The cells are in walking order, so the first cell that reaches a target is the nearest.
        foreach (BattleGridCell cell in cells)
        {
            foreach (var pair in mEntities)
            {
                BattleEntity target = pair.Value;
                if (!target.IsAlive || !SingletonMonoBehaviour<BattleModel>.Instance.CheckTeam(teamFilter, entity.Team, target.Team))
                    continue;
                int distance = BattleGrid.GetAxialLength(cell.AxialPos, target.GridPos);
                if (distance < min || distance > max)
                    continue;
                if (FetchTargets(entity, action.AtkMoveInfo, cell.AxialPos, target.GridPos, action.Targets))
                {
                    action.ActionPoint = cell.AxialPos;
                    action.CastPoint = target.GridPos;
                    return true;
                }
            }
        }
        return false;
    }

    private BattleGridCell GetCellNearestToEnemy(BattleEntity entity, List<BattleGridCell> cells)
    {
        BattleGridCell best = null;
        int bestDistance = int.MaxValue;
        foreach (BattleGridCell cell in cells)
        {
            foreach (var pair in mEntities)
            {
                if (!pair.Value.IsAlive || pair.Value.Team == entity.Team)
                    continue;
                int distance = BattleGrid.GetAxialLength(cell.AxialPos, pair.Value.GridPos);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = cell;
                }
            }
        }
        return best;
    }

    #endregion

    #region Prediction and rewards

    /// <summary>
    /// Settles a fight without playing it: each side's strength is its fighters' attack times
    /// their staying power, and team0 wins with the share of the total strength it holds.
    /// </summary>
    public bool PredictBattle(List<int> team0, List<int> team1)
    {
        float strength0 = GetTeamStrength(team0);
        float strength1 = GetTeamStrength(team1);
        if (strength0 + strength1 <= 0f)
        {
            return false;
        }
        return UnityEngine.Random.value * (strength0 + strength1) < strength0;
    }

    private float GetTeamStrength(List<int> team)
    {
        float strength = 0f;
        foreach (int chrID in team)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if (chr == null)
                continue;
            strength += GetCombatPower(chr);
        }
        return strength;
    }

    private float GetCombatPower(Character chr)
    {
        float attack = chr.GetCurrentValue(CharacterPropertyType.Atk) + chr.GetCurrentValue(CharacterPropertyType.ForceAtk);
        float defence = chr.GetCurrentValue(CharacterPropertyType.Def) + chr.GetCurrentValue(CharacterPropertyType.ForceDef);
        float life = chr.GetCurrentValue(CharacterPropertyType.HP) + chr.GetCurrentValue(CharacterPropertyType.MP) * 0.5f;
        float speed = 1f + chr.GetCurrentValue(CharacterPropertyType.AtkSpeed) / 5000f;
        return Mathf.Max(1f, attack) * speed * (life + defence * 10f);
    }

    /// <summary>
    /// Experience for fighting the opponent: a tenth of the opponent's power in attack and
    /// defence, scaled by how much stronger than the gainer it is (from half to double).
    /// </summary>
    public int CalcGainExperience(Character gainer, Character opponent)
    {
        float opponentScore = GetExperienceScore(opponent);
        float gainerScore = Mathf.Max(1f, GetExperienceScore(gainer));
        float ratio = Mathf.Clamp(opponentScore / gainerScore, 0.5f, 2f);
        return Mathf.Max(1, Mathf.RoundToInt(opponentScore * 0.1f * ratio));
    }

    /// <summary>
    /// Potential is a tenth of the experience rounded up; the result screen adds the gainer's potential factor as a bonus.
    /// </summary>
    public int CalcGainPotential(Character gainer, Character opponent)
    {
        return Mathf.CeilToInt(CalcGainExperience(gainer, opponent) / 10f);
    }

    private float GetExperienceScore(Character chr)
    {
        return chr.GetCurrentValue(CharacterPropertyType.Atk) + chr.GetCurrentValue(CharacterPropertyType.ForceAtk)
            + chr.GetCurrentValue(CharacterPropertyType.Def) + chr.GetCurrentValue(CharacterPropertyType.ForceDef)
            + chr.GetMaxValue(CharacterPropertyType.HP) * 0.1f;
    }

    /// <summary>
    /// 0 when struck from the front, 1 from the side and 2 from behind the target.
    /// </summary>
    public int GetBackStabLevel(Vector2Int attackerPos, BattleEntity target)
    {
        if (attackerPos == target.GridPos)
            return 0;
        BattleGridDirection direction = mGrid.GetRelativeDirection(target.GridPos, attackerPos);
        EntityForward side = SingletonMonoBehaviour<BattleModel>.Instance.GetForwardByDirection(direction);
        if (side == target.Forward)
            return 0;
        bool straight = direction == BattleGridDirection.Left || direction == BattleGridDirection.Right;
        return straight ? 2 : 1;
    }

    #endregion
}

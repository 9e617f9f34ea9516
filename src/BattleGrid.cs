/*
 * Models a hexagonal battle board in axial coordinates (q in x, r in y) and answers geometry
 * questions about it. Two dictionaries resolve cells: CellIDMap turns an axial position into an ID
 * and CellDict turns that ID into the BattleGridCell, so every position lookup goes through both.
 * Shape queries build offsets around an origin, can turn them in 60-degree steps through cube
 * coordinates, then shift them onto a cast position before looking cells up. Pathfinding writes
 * per-search scratch values (Cost, Parent) onto the cells themselves, and a static SelectedCellId
 * is what cells compare against when their contents change.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleGrid
{
    /// <summary>
    /// GetTransPos turns these two into world-space spacing between hex centres.
    /// </summary>
    public float Radius;
    public float Spacing;

    public int HalfWidth;
    /// <summary>
    /// Cell count across is 2*half+1, so halfWidth 3 gives 7; Height is also the row stride used by
    /// Axial2ID and GetCellID.
    /// </summary>
    public int Width;
    public int HalfHeight;
    public int Height;
    /// <summary>
    /// Column bounds in doubled coordinates for CheckDoubledPos; halfWidth 3 and halfHeight 2 give
    /// -4 and 4.
    /// </summary>
    public int DoubledXMin;
    public int DoubledXMax;

    /// <summary>
    /// Axial position to cell ID; both maps start empty in the constructor, so every lookup fails
    /// until entries are added.
    /// </summary>
    public Dictionary<Vector2Int, int> CellIDMap;
    public Dictionary<int, BattleGridCell> CellDict;
    public const int NullCellId = 1024;

    public BattleGrid(float radius, float spacing, int halfWidth, int halfHeight)
    {
        Radius = radius;
        Spacing = spacing;
        HalfWidth = halfWidth;
        Width = halfWidth * 2 + 1;
        HalfHeight = halfHeight;
        Height = halfHeight * 2 + 1;
        DoubledXMin = -halfWidth * 2 + halfHeight;
        DoubledXMax = halfWidth * 2 - halfHeight;

        CellIDMap = new Dictionary<Vector2Int, int>();
        CellDict = new Dictionary<int, BattleGridCell>();
    }

    /// <summary>
    /// 清除地图上格子记录的EntityId和TerrainEffectId
    /// </summary>
    public void Clear()
    {
        // Each cell is reset through its property setters. The EntityId setter broadcasts only for
        // values of 0 or more, so no target event is sent. The hovered cell's TerrainEffectId
        // setter re-evaluates its tooltip.
        foreach (var (cellID, cell) in CellDict)
        {
            cell.EntityId = -1;
            cell.TerrainEffectId = -1;
        }
    }
     /// <summary>
     /// Two-step lookup, position to ID and then ID to cell; cell stays null when either step
     /// misses.
     /// </summary>
     public bool TryGetCell(Vector2Int gridID, out BattleGridCell cell)
    {
        cell = null;
        if (CellIDMap.TryGetValue(gridID, out var cellID))
        {
            return CellDict.TryGetValue(cellID, out cell);
        }
        return false;
    }
    
    /// <summary>
    /// Treats srcPos as an offset from the origin, turns it rotationDegree 60-degree steps in cube
    /// space, then adds castPos. Example: offset (1,0) with one step becomes (1,-1), so castPos
    /// (2,2) looks up (3,1).
    /// </summary>
    public bool TryGetCell(Vector2Int srcPos,Vector2Int castPos,int rotationDegree, out BattleGridCell cell)
    {
        var cubePos = Axial2Cube(srcPos);
        cubePos = RotateCubePos(cubePos, rotationDegree);
        var axialPos = Cube2Axial(cubePos);
        return TryGetCell(castPos+axialPos, out cell);
    }

    public bool TryGetCell(int gridID, out BattleGridCell cell)
    {
        return CellDict.TryGetValue(gridID, out cell);
    }

    /// <summary>
    /// Does nothing when the position has no cell.
    /// </summary>
    public void AddEntity(Vector2Int gridID, int entityID)
    {
        if (TryGetCell(gridID, out var cell))
        {
            cell.EntityId = entityID;
        }
    }

    /// <summary>
    /// Row-major ID with Height as stride: with Height 5, (2,1) gives 11. GetCellID uses the same
    /// formula.
    /// </summary>
    public int Axial2ID(Vector2Int axial)
    {
        return axial.x * Height + axial.y;
    }

    public Vector2 GetTransPos(Vector2Int axialPos)
    {
        var x = axialPos.x;
        var y = axialPos.y;
        // Each step in q moves one hex width (Radius*sqrt(3) plus Spacing) and each step in r
        // shifts half that sideways and one row vertically. With Radius 1 and Spacing 0, (1,0)
        // gives about (1.732, -2.5).
        var offsetX = (Radius * Mathf.Sqrt(3) + Spacing) * x + (Radius * Mathf.Sqrt(3) + Spacing) / 2 * y;
        var offsetY = (Radius * 3 / 2 + Spacing * Mathf.Sqrt(2) / 2) * (y - 1) - 1;
        return new Vector2(offsetX, offsetY);
    }

    public Vector2Int Axial2DoubledCoord(Vector2Int axialPos)
    {
        // Doubled column is 2q + r with the row unchanged, so axial (1,2) becomes (4,2).
        var x = axialPos.x * 2 + axialPos.y;
        var y = axialPos.y;
        return new Vector2Int(x, y);
    }

    public Vector2Int DoubledCoord2Axial(Vector2Int doubledPos)
    {
        // Inverse of Axial2DoubledCoord: x - y is even for any position it produced, so (4,2)
        // gives exactly (1,2).
        var x = (doubledPos.x - doubledPos.y) / 2;
        var y = doubledPos.y;
        return new Vector2Int(x, y);
    }
    
    public bool HaveCell(Vector2Int axialPos)
    {
        return CellIDMap.ContainsKey(axialPos);
    }
     public bool CheckDoubledPos(Vector2 doubledPos)
    {
        // Edges count as inside; anything beyond DoubledXMin/DoubledXMax or outside ±HalfHeight
        // rows is rejected.
        if(doubledPos.x<DoubledXMin ||doubledPos.x >DoubledXMax||doubledPos.y<-HalfHeight||doubledPos.y>HalfHeight)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    public Vector2Int GetDirectionAxialOffset(int direction)
    {
        // Direction i+3 is the reverse of direction i, and any value outside 0 to 4 falls through
        // to the (-1,1) step.
        switch (direction)
        {
            case 0:
                return new Vector2Int(0, 1);
            case 1:
                return new Vector2Int(1, 0);
            case 2:
                return new Vector2Int(1, -1);
            case 3:
                return new Vector2Int(0, -1);
            case 4:
                return new Vector2Int(-1, 0);
            case 5:
            default:
                return new Vector2Int(-1, 1);
        }
    }

    public bool TryGetNeighbourCell(BattleGridCell srcCell, int direction, int distance,out BattleGridCell neighbourCell)
    {
        // Jumps distance steps straight along the direction and checks only the landing cell,
        // ignoring cells in between. Offsets and lookups go through BattleManager.Instance.mGrid
        // rather than this instance.
        var directionOffset = BattleManager.Instance.mGrid.GetDirectionAxialOffset(direction);
        var offset = directionOffset * distance;
        var neighbourAxial = srcCell.AxialPos + offset;
        return BattleManager.Instance.mGrid.TryGetCell(neighbourAxial, out neighbourCell);
    }

    public void GetNeighbourCells(BattleGridCell srcCell, int direction, int range, List<int> list)
    {
        var directionOffset = BattleManager.Instance.mGrid.GetDirectionAxialOffset(direction);
        // Appends IDs of cells 1 to range steps along the direction, skipping positions without a
        // cell instead of stopping; the list is not cleared first.
        for (int i = 1; i <= range; i++)
        {
            var offset = directionOffset * i;
            var neighbourAxial = srcCell.AxialPos + offset;
            if (BattleManager.Instance.mGrid.TryGetCell(neighbourAxial, out var neighbourCell))
            {
                list.Add(neighbourCell.ID);
            }
        }
    }

    public BattleGridDirection GetRelativeDirection(Vector2Int srcAxial, Vector2Int targetAxial)
    {
        Vector2Int vec;
        // For distances over 1 the line to the target is sampled 1/dis of the way in cube space
        // and CubeAround picks the nearest cell, giving the first step. Example: (0,0) to (2,0)
        // has distance 2, samples cube (1,-1,0), so the step is (1,0) and the result is Right.
        var dis = GetAxialLength(targetAxial - srcAxial);
        if (dis > 1)
        {
            var cube1 = Axial2Cube(srcAxial);
            var cube2 = Axial2Cube(targetAxial);
            float step = 1.0f / dis;
            var x_1 = Mathf.Lerp(cube1.x, cube2.x, step);
            var y_1 = Mathf.Lerp(cube1.y, cube2.y, step);
            var z_1 = Mathf.Lerp(cube1.z, cube2.z, step);
            var cube3 = CubeAround(new Vector3(x_1,y_1,z_1));
            var axial3 = Cube2Axial(cube3);
            vec = axial3 - srcAxial;
        }
        else if (dis == 1)
        {
            vec = targetAxial - srcAxial;
        }
        else
        {
            return BattleGridDirection.Right;
        }

        // Step mapping matches GetDirectionAxialOffset: (0,1) RightUp, (0,-1) LeftDown, (1,0)
        // Right, (-1,0) Left, (1,-1) RightDown, (-1,1) LeftUp.
        if (vec.x == 0 )
        {
            if (vec.y == 1)
            {
                return BattleGridDirection.RightUp;
            }
            else
            {
                return BattleGridDirection.LeftDown;
            }
        }
        else if (vec.y == 0)
        {
            if (vec.x == 1)
            {
                return BattleGridDirection.Right;
            }
            else
            {
                return BattleGridDirection.Left;
            }
        }
        else
        {
            if (vec.x >0)
            {
                return BattleGridDirection.RightDown;
            }
            else
            {
                return BattleGridDirection.LeftUp;
            }
        }
    }

    public static void GetAdjacentDirection(int direction,List<int> list)
    {
        // The two directions on either side: direction 0 gives 5 and 1, direction 5 gives 4 and 0.
        var d1 = (direction + 5) % 6;
        var d2 = (direction + 7) % 6;
        list.Add(d1);
        list.Add(d2);
    }

    //获取在distance内的格子
    /// <summary>
    /// 获取在distance内的格子
    /// </summary>
    /// <param name="centerAxial"></param>
    /// <param name="distanceMin"></param>
    /// <param name="distanceMax"></param>
    /// <param name="result"></param>
    public void FetchHexgonInRange(Vector2Int centerAxial,int distanceMin,int distanceMax,List<Vector2Int> result)
    {
        // Bounding j by both ±distanceMax and -i±distanceMax keeps i+j in range too, which yields
        // the hex disc. Offsets nearer than distanceMin are dropped, so min 0 and max 1 gives 7
        // positions and min = max = 2 gives a 12-position ring. Positions are added whether or not
        // a cell exists there.
        for (int i = -distanceMax; i <= distanceMax; i++)
        {
            for (int j = Mathf.Max(-distanceMax, -i - distanceMax); j <= Mathf.Min(distanceMax, -i + distanceMax); j++)
            {
                var pos = new Vector2Int(i, j);
                if(GetAxialLength(pos)<distanceMin)
                {
                    continue;
                }
                pos += centerAxial;
                result.Add(pos);
            }
        }
    }
    public void FetchGridIDsInRange(Vector2Int centerAxial,int distanceMin,int distanceMax,List<int> result)
    {
        // Same disc or ring scan, keeping only positions that have a cell and appending their IDs.
        for (int i = -distanceMax; i <= distanceMax; i++)
        {
            for (int j = Mathf.Max(-distanceMax, -i - distanceMax); j <= Mathf.Min(distanceMax, -i + distanceMax); j++)
            {
                var pos = new Vector2Int(i, j);
                if(GetAxialLength(pos)<distanceMin)
                {
                    continue;
                }
                pos += centerAxial;
                if (TryGetCell(pos, out var cell))
                {
                    result.Add(cell.ID);
                }
            }
        }
    }
//获取指定深度范围内的可用中心ID
public void FetchAvailableGridIDsInRange(Vector2Int centerAxial, int distanceMin, int distanceMax, List<int> result)
    {
        // As FetchGridIDsInRange, but the cell must also report IsAvailable.
        for (int i = -distanceMax; i <= distanceMax; i++)
        {
            for (int j = Mathf.Max(-distanceMax, -i - distanceMax); j <= Mathf.Min(distanceMax, -i + distanceMax); j++)
            {
                var pos = new Vector2Int(i, j);
                if (GetAxialLength(pos) < distanceMin)
                {
                    continue;
                }

                pos += centerAxial;
                if (TryGetCell(pos, out var cell) && cell.IsAvailable())
                {
                    result.Add(cell.ID);
                }
            }
        }
    }
    public void FetchGridsInRange(Vector2Int centerAxial,int distanceMin,int distanceMax,List<BattleGridCell> result)
    {
        // Same scan, appending the cells themselves.
        for (int i = -distanceMax; i <= distanceMax; i++)
        {
            for (int j = Mathf.Max(-distanceMax, -i - distanceMax); j <= Mathf.Min(distanceMax, -i + distanceMax); j++)
            {
                var pos = new Vector2Int(i, j);
                if(GetAxialLength(pos)<distanceMin)
                {
                    continue;
                }
                pos += centerAxial;
                if (TryGetCell(pos, out var cell))
                {
                    result.Add(cell);
                }
            }
        }
    }
    public void FetchGridsInRange(Vector2Int castPos,int distanceMin,int distanceMax,int rotationDegree,List<BattleGridCell> result)
    {
        // Offsets are rotated around the origin before castPos is added; a disc or ring maps onto
        // itself under any 60-degree turn, so rotation only changes the order of appended cells.
        for (int i = -distanceMax; i <= distanceMax; i++)
        {
            for (int j = Mathf.Max(-distanceMax, -i - distanceMax); j <= Mathf.Min(distanceMax, -i + distanceMax); j++)
            {
                var pos = new Vector2Int(i, j);
                if(GetAxialLength(pos)<distanceMin)
                {
                    continue;
                }
                if (TryGetCell(pos, castPos,rotationDegree, out var cell))
                {
                    result.Add(cell);
                }
            }
        }
    }
    
    public Vector3Int RotateCubePosCW(Vector3Int cubePos)
    {
        // One 60-degree turn in cube space; six turns return the input. Axial (1,0) becomes
        // (1,-1), moving GetDirectionAxialOffset index 1 to index 2.
        return new Vector3Int(-cubePos.z, -cubePos.x, -cubePos.y);
    }

    public Vector3Int RotateCubePosCCW(Vector3Int cubePos)
    {
        // Inverse of RotateCubePosCW: applying one after the other returns the input.
        return new Vector3Int(-cubePos.y, -cubePos.z, -cubePos.x);
    }

    public Vector3Int RotateCubePos(Vector3Int cubePos, int degree)
    {
        // degree counts 60-degree steps, not an angle; adding 6 before the modulo turns -1 into 5,
        // so values from -6 upward reduce to 0..5 clockwise turns.
        var realDegree = (degree + 6) % 6;
        for (int i = 0; i < realDegree; i++)
        {
            cubePos = RotateCubePosCW(cubePos);
        }

        return cubePos;
    }
    /// <summary>
    /// 获取以castPos为安装轴，方向为direction得释放游标出的范围内的格子；
    /// 核心逻辑为以原型为方向的基础下，进行对应偏移，再对偏移量作出坐标系转换，使得整合效果和旋转后的角度正确；
    /// 另外需要确定deirection为第一个点的方向
    /// </summary>
    /// <param name="moveInfo"></param>
    /// <param name="castPos"></param>
    /// <param name="direction"></param>
    /// <param name="result"></param>
    public void FetchCastAreaGridList(MartialMoveInfo moveInfo,Vector2Int castPos,BattleGridDirection direction,List<BattleGridCell> result)
    {
        int areaType = moveInfo.GetProperty(MartialMoveProperty.CastAreaType);
        int areaRadius = moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius);

        // The enum value minus one is the number of turns applied to every offset below.
        var d= (int)direction-1;
        switch (areaType)
        {
            // 点
            case (int)BattleCastAreaType.Point:
                // Rotating (0,0) leaves it in place, so a point area is castPos itself.
                if(TryGetCell(Vector2Int.zero, castPos,d, out var cell1))
                {
                    result.Add(cell1);
                }
                break;
            // 直线
            case (int)BattleCastAreaType.Line:
                // Cells 1 to areaRadius along the unrotated (1,0) axis, not including castPos.
                for (int i = 1; i <= areaRadius; i++)
                {
                    if (TryGetCell(new Vector2Int(i, 0), castPos,d, out var cell2))
                    {
                        result.Add(cell2);
                    }
                }

                break;
            // 圆
            case (int)BattleCastAreaType.Circle:
                FetchGridsInRange(castPos, 0, areaRadius,d, result);
                break;
            // 圆环
            case (int)BattleCastAreaType.Ring:
                FetchGridsInRange(castPos,areaRadius,areaRadius,d, result);
                break;
            // 扇形
            case (int)BattleCastAreaType.Sector:
                // Radius 1 is special-cased to the three neighbours in directions 0, 1 and 2.
                if(areaRadius==1)
                {
                    if (TryGetCell(new Vector2Int(0, 1), castPos,d, out var cell3))
                    {
                        result.Add(cell3);
                    }

                    if (TryGetCell(new Vector2Int(1, 0), castPos,d, out var cell4))
                    {
                        result.Add(cell4);
                    }

                    if (TryGetCell(new Vector2Int(1, -1), castPos,d, out var cell5))
                    {
                        result.Add(cell5);
                    }
                }
                else
                {
                    // The wedge is every (i,j) with i, j ≥ 0 and i+j ≤ areaRadius; the using
                    // declaration disposes the pooled list handle when this else branch ends.
                    using var _l0 = ListPool<Vector2Int>.Block(out var axialList);
                    for (int i = 0; i <= areaRadius; i++)
                    {
                        for (int j = 0; j <= areaRadius-i; j++)
                        {
                            axialList.Add(new Vector2Int(i, j));
                        }
                    }
                    // (0,0) is added first, so this drops castPos; radius 2 leaves five offsets:
                    // (0,1), (0,2), (1,0), (1,1), (2,0).
                    axialList.RemoveAt(0);
                    foreach (var pos in axialList)
                    {
                        if (TryGetCell(pos, castPos,d, out var cell6))
                        {
                            result.Add(cell6);
                        }
                    }
                }

                break;
        }
        // When nothing matched, including an unknown area type, the cell with ID 0 is appended;
        // the count includes entries already in result on entry.
        if (result.Count == 0)
        {
            TryGetCell(0, out var cell7);
            result.Add(cell7);
        }
    }
    
    /// <summary>
    /// Produces the same shapes as FetchCastAreaGridList as raw unrotated offsets, without any cell
    /// lookup, in the form FetchCastableEnties takes.
    /// </summary>
    public void FetchCastAreaMask(MartialMoveInfo moveInfo,List<Vector2Int> result)
    {
        int areaType = moveInfo.GetProperty(MartialMoveProperty.CastAreaType);
        int areaRadius = moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius);

        switch (areaType)
        {
            // 点
            case (int)BattleCastAreaType.Point:
                result.Add(new Vector2Int(0, 0));
                break;
            // 直线
            case (int)BattleCastAreaType.Line:
                for (int i = 1; i <= areaRadius; i++)
                {
                    result.Add(new Vector2Int(i, 0));
                }

                break;
            // 圆
            case (int)BattleCastAreaType.Circle:
                FetchHexgonInRange(Vector2Int.zero, 0, areaRadius, result);
                break;
            // 圆环
            case (int)BattleCastAreaType.Ring:
                FetchHexgonInRange(Vector2Int.zero,areaRadius,areaRadius, result);
                break;
            // 扇形
            case (int)BattleCastAreaType.Sector:
                if(areaRadius==1)
                {
                    result.Add(new Vector2Int(0, 1));
                    result.Add(new Vector2Int(1, 0));
                    result.Add(new Vector2Int(1, -1));
                }
                else
                {
                    for (int i = 0; i <= areaRadius; i++)
                    {
                        for (int j = 0; j <= areaRadius-i; j++)
                        {
                            result.Add(new Vector2Int(i, j));
                        }
                    }
                    // With an empty result on entry, index 0 holds (0,0), so this leaves the wedge
                    // without its apex.
                    result.RemoveAt(0);
                }
                break;
        }
        // Unknown area types fall back to the single origin offset.
        if(result.Count == 0)result.Add(Vector2Int.zero);
    }

    /// <summary>
    /// 获得区域内可施放的武将,
    /// </summary>
    /// <param name="castAreaMask"></param>
    /// <param name="castPos"></param>
    /// <param name="direction"></param>
    /// <param name="specificTargetID"></param>
    /// <param name="teamFilter"></param>
    /// <param name="team"></param>
    /// <param name="result"></param>
    public void FetchCastableEnties(List<Vector2Int> castAreaMask,Vector2Int castPos,BattleGridDirection direction,int specificTargetID, int teamFilter, int team, List<BattleEntity> result)
    {
        // Each mask offset is turned by d and moved onto castPos as FetchCastAreaGridList does, so
        // a mask from FetchCastAreaMask with the same direction covers the same cells.
        var d= (int)direction-1;
        foreach (var mask in castAreaMask)
        {
            // specificTargetID -1 accepts any occupant; otherwise only the cell holding that
            // entity ID passes.
            if (TryGetCell(mask, castPos,d, out var cell) && (specificTargetID == -1||cell.EntityId==specificTargetID))
            {
                var targetEntity = BattleManager.Instance.GetEntityByID(cell.EntityId);
                // Empty cells, dead entities and entities that the team filter rejects relative to
                // team are skipped.
                if (targetEntity != null && targetEntity.IsAlive && SingletonMonoBehaviour<BattleModel>.Instance.CheckTeam(teamFilter, team, targetEntity.Team))
                {
                  result.Add(targetEntity);
                }
            }
        }
    }

    /// <summary>
    /// Best-first search over cell.Neighbors that avoids occupied cells. On success it appends the
    /// route after whatever results already holds, ordered from the first step to targetCell,
    /// without startCell; equal start and target, or no route, add nothing.
    /// </summary>
    public void AStarNavigation(BattleGridCell startCell, BattleGridCell targetCell, List<BattleGridCell> results)
    {
        if(startCell.ID == targetCell.ID)
        {
            return;
        }
        var opens = ListPool<BattleGridCell>.Get();
        var closes = ListPool<BattleGridCell>.Get();
        // Cost and Parent live on the cells, so each search overwrites values left by the previous
        // one.
        startCell.Cost = 0;
        startCell.Parent = -1;
        opens.Add(startCell);
        while(opens.Count>0)
        {
            // opens is kept sorted by ascending Cost, so its front is the cheapest candidate.
            var cell = opens[0];
            opens.RemoveAt(0); 
            closes.Add(cell);
            if(cell.ID == targetCell.ID)
            {
                var node = cell;
                // Parent links run from target back to start; inserting each node at the same
                // index pushes earlier inserts right, so route S-A-B adds [A, B].
                var index = results.Count;
                while (node.ID!=startCell.ID)
                {
                    results.Insert(index,node);
                    TryGetCell(node.Parent,out node);
                }
                break;
            }
            foreach (var neighborCellId in cell.Neighbors)
            {
                if (TryGetCell(neighborCellId, out var neighborCell))
                {
                    // Every occupied cell is blocked, the target included, so an occupied target
                    // is never reached.
                    if (neighborCell.EntityId >= 0)
                        continue;
                    var notAllowed = false;
                    foreach (var close in closes)
                    {
                        if (close.ID == neighborCellId)
                        {
                            notAllowed = true;
                            break;
                        }

                    }
                    if(notAllowed)continue;
                    var existInOpen = false;
                    foreach (var open in opens)
                    {
                        if (open.ID == neighborCellId)
                        {
                            existInOpen = true;
                            break;
                        }
                    }
                    if(!existInOpen)
                    {
                        neighborCell.Parent = cell.ID;
                        // Priority is straight-line distance to the target plus the cell's
                        // StopLevel plus straight-line distance from the start, not the walked
                        // length; a cell already in opens keeps its first cost and parent.
                        neighborCell.Cost = GetAxialLength(neighborCell.AxialPos,targetCell.AxialPos)+neighborCell.StopLevel+GetAxialLength(neighborCell.AxialPos,startCell.AxialPos);
                        var index = 0;
                        // Insertion goes before the first strictly higher cost, so ties stay in
                        // arrival order.
                        for (; index < opens.Count; index++)
                        {
                            if (opens[index].Cost>neighborCell.Cost)
                                break;
                        }
                        opens.Insert(index,neighborCell);
                    }
                }
            }
        }
        // Both the break on success and an exhausted open list reach here.
        ListPool<BattleGridCell>.Recycle(opens);
        ListPool<BattleGridCell>.Recycle(closes);
    }
    
    
    public void SetCellPosIndex(List<Vector2Int> posList)
    {
        // Every cell is reset first. Listed positions that have a cell then become Editable with
        // their index in posList; positions without a cell are skipped but still use up an index.
        foreach (var (cellID, cell) in CellDict)
        {
            cell.PosIndex = -1;
            cell.SetState(BattleGridCellState.Normal);
        }
        for (int i = 0; i < posList.Count; i++)
        {
            var pos = posList[i];
            if (TryGetCell(pos, out var cell))
            {
                cell.PosIndex = i;
                cell.SetState(BattleGridCellState.Editable);
            }

        }
    }
    
    public void RestState()
    {
        // Same reset as the first loop of SetCellPosIndex.
        foreach (var (cellID, cell) in CellDict)
        {
            cell.PosIndex = -1;
            cell.SetState(BattleGridCellState.Normal);
        }
    }
    
    public int GetCellID(Vector2Int gridPos)
    {
        // Same formula as Axial2ID.
        return gridPos.x * Height + gridPos.y;
    }

    public static int GetAxialLength(Vector2Int src, Vector2Int target)
    {
        var dir = target - src;
        return GetAxialLength(dir);
    }

    public static int GetAxialLength(Vector2Int direction)
    {
        // Hex distance in axial form: with opposite signs the larger magnitude wins, otherwise
        // magnitudes add, so (2,-1) gives 2 and (2,1) gives 3.
        if (direction.x * direction.y < 0)
        {
            return Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
        }
        else
        {
            return Mathf.Abs(direction.x) + Mathf.Abs(direction.y);
        }
    }

    //取圆球中的整体坐标
    private static Vector3Int CubeAround(Vector3 cubeFloat)
    {
        // Rounds each component, then rebuilds the one with the largest rounding error from the
        // other two so x+y+z stays 0, giving the hex nearest the fractional point.
        var cubeInt = new Vector3Int(Mathf.RoundToInt(cubeFloat.x), Mathf.RoundToInt(cubeFloat.y),
            Mathf.RoundToInt(cubeFloat.z));
        var dx = Mathf.Abs(cubeInt.x - cubeFloat.x);
        var dy = Mathf.Abs(cubeInt.y - cubeFloat.y);
        var dz = Mathf.Abs(cubeInt.z - cubeFloat.z);
        if (dx > dy && dx > dz)
        {
            cubeInt.x = -cubeInt.y - cubeInt.z;
        }
        else if (dy > dz)
        {
            cubeInt.y = -cubeInt.x - cubeInt.z;
        }
        else
        {
            cubeInt.z = -cubeInt.x - cubeInt.y;
        }

        return cubeInt;
    }

    public static Vector3Int Axial2Cube(Vector2Int axial)
    {
        // Cube form is (q+r, -q, -r), which sums to 0; Cube2Axial reads q and r back from the
        // negated y and z.
        var x = axial.x + axial.y;
        var y = -axial.x;
        var z = -axial.y;
        return new Vector3Int(x, y, z);
    }

    public static Vector2Int Cube2Axial(Vector3Int cube)
    {
        var x = -cube.y;
        var y = -cube.z;
        return new Vector2Int(x, y);
    }
    
    // 判断两格是否在同一条线上
    public static bool IsInALine(Vector2Int pointA,Vector2Int pointB)
    {
        // Cells share a hex line when their cube difference has a zero component: (0,0) and (0,3)
        // differ by (3,0,-3) and pass, and a cell is in line with itself.
        var cube1 = Axial2Cube(pointA);
        var cube2 = Axial2Cube(pointB);
        // 两点向量 x,y,z有一个为0就代表在一条线上
        var vec = cube2 - cube1;
        return vec.x == 0 || vec.y == 0 || vec.z == 0;
    }

    public static EntityForward GetForward(Vector2Int srcAxial, Vector2Int targetAxial)
    {
        
        Vector2Int vec;
        // Same first-step search as GetRelativeDirection, reduced to two facings: steps (0,1),
        // (1,0) and (1,-1) give Right, the other three give Left, and distance 0 gives Right.
        var dis = GetAxialLength(targetAxial - srcAxial);
        if (dis > 1)
        {
            var cube1 = Axial2Cube(srcAxial);
            var cube2 = Axial2Cube(targetAxial);
            float step = 1.0f / dis;
            var x_1 = Mathf.Lerp(cube1.x, cube2.x, step);
            var y_1 = Mathf.Lerp(cube1.y, cube2.y, step);
            var z_1 = Mathf.Lerp(cube1.z, cube2.z, step);
            var cube3 = CubeAround(new Vector3(x_1,y_1,z_1));
            var axial3 = Cube2Axial(cube3);
            vec = axial3 - srcAxial;
        }
        else if (dis == 1)
        {
            vec = targetAxial - srcAxial;
        }
        else
        {
            return EntityForward.Right;
        }

        if (vec.x == 0 )
        {
            if (vec.y == 1)
            {
                return EntityForward.Right;
            }
            else
            {
                return EntityForward.Left;
            }
        }
        else if (vec.y == 0)
        {
            if (vec.x == 1)
            {
                return EntityForward.Right;
            }
            else
            {
                return EntityForward.Left;
            }
        }
        else
        {
            if (vec.x >0)
            {
                return EntityForward.Right;
            }
            else
            {
                return EntityForward.Left;
            }
        }
    }
    
    /// <summary>
    /// Compares Vector2Int keys with == and hashes them with the struct's own GetHashCode.
    /// </summary>
    private class KeyComparer:IEqualityComparer<Vector2Int>
    {
        public bool Equals(Vector2Int x,Vector2Int y)
        {
            return x == y;
        }

        public int GetHashCode(Vector2Int obj)
        {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    /// ID of the cell under the pointer, written by BattleGridCell.OnMouseEnter; it starts at
    /// NullCellId and OnMouseExit does not reset it.
    /// </summary>
    public static int SelectedCellId = NullCellId;
}

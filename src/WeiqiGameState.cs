/*
 * Keeps a Go board as incremental bookkeeping: each point maps to a colour, a group list, a
 * liberty list and a liberty count. Every stone of a group is given the same list instances, so an
 * update made through any member reaches the whole group. Positions are encoded as x*100+y; -2
 * means a pass and -1 means no ko point. Init builds the tables either from scratch or from a
 * kifu. DoMove then checks IsLegal, places the stone, lets UpdateNeighbors merge groups and take
 * liberties away, and calls RemoveGroup on any opposing group left with none. GetLegalMoves caches
 * its scan until the next legal DoMove clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
// ReSharper disable InconsistentNaming

/// <summary>
/// 围棋游戏状态
/// Position是用数字表示，黑棋:-1；白棋:1
/// x是横坐标(由左向右)，y是纵坐标（由下向上）
/// </summary>
public class WeiqiGameState
{
    // 空间信息部分
    private Dictionary<int, int> mBoard; // 棋盘上的位置和归属 0代表空白 1白棋 -1黑棋

    /// <summary>
    /// Coordinates run from 0 to mSize-1 on both axes, and the x*100+y code stays distinct only
    /// while mSize is at most 100.
    /// </summary>
    private int mSize; // 棋盘大小

    // 游戏信息部分
    private double mKomi;
    private int mCurPlayer; // 下一个落子的人 -1 黑棋 1白棋
    /// <summary>
    /// -1 means no forbidden point; DoMove resets it on each legal move and sets it only after a
    /// single-stone capture that forms a ko.
    /// </summary>
    private int mKo; // 劫争禁着点位置

    private List<int> mHandicaps; // 让子点的posi
    /// <summary>
    /// Each legal move appends its position, including -2 for a pass.
    /// </summary>
    private List<int> mHistory; // 下子点的posi

    private int mNumBlackPrisoners; // 黑棋提子数
    private int mNumWhitePrisoners; // 白棋提子数

    // 用于判定 双方停手
    private bool mIsEndOfGame; // 游戏是否结束 双方停手
    private int mPassesWhite; // 白棋停手的次数
    private int mPassesBlack; // 黑棋停手的次数

    // 下面保存棋盘每个点周围的空白点
    private Dictionary<int, List<int>> mLibertySets;

    // 该点的气数
    private Dictionary<int, int> mLibertyCounts;

    // 该点所在的棋子组
    private Dictionary<int, List<int>> mGroupSets;

    //缓存
    private List<int> mLegalMoveCache;
    /// <summary>
    /// Legal eye points are kept apart from mLegalMoveCache so GetLegalMoves can leave them out;
    /// both caches are null whenever they are stale.
    /// </summary>
    private List<int> mLegalEyesCache;

    //该点存在了多久，以回合为单位
    private Dictionary<int, int> mStoneAges;

    // == 检查
    private bool mEnforceSuperko; // 禁止全劫

    #region init

    /// <summary>
    /// Builds the tables for an empty board: each point's liberty list starts as all of its
    /// orthogonal neighbours, liberty counts and stone ages start at -1 (no stone), and group lists
    /// start empty. CreateNeighborsCache runs before these loops because Neighbors reads the cache
    /// for mSize.
    /// </summary>
    public void Init(int size = 19, float komi = 7.5f, bool enforce_superko = false)
    {
        mBoard = new Dictionary<int, int>();

        mSize = size;
        mKomi = komi;
        // Black (-1) moves first and no ko point is set.
        mCurPlayer = -1;
        mKo = -1;
        mKomi = komi;
        mHandicaps = new List<int>();
        mHistory = new List<int>();

        mNumBlackPrisoners = 0;
        mNumWhitePrisoners = 0;

        mIsEndOfGame = false;
        mPassesWhite = 0;
        mPassesBlack = 0;

        // 把每一个点周围的空白点保存到cache 
        CreateNeighborsCache(); 

        // 获取空白点
        mLibertySets = new Dictionary<int, List<int>>();
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                // The list is copied because UpdateNeighbors removes entries from liberty lists,
                // and those removals must not alter the shared neighbour cache.
                mLibertySets[position] = new List<int>(Neighbors(position));
            }
        }

        // 棋盘每个点的气数 未计算
        mLibertyCounts = new Dictionary<int, int>();
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                mLibertyCounts[position] = -1;
            }
        }

        // 保存每个点所在的棋子组
        mGroupSets = new Dictionary<int, List<int>>();
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                mGroupSets[position] = new List<int>();
            }
        }

        //初始化石头的年龄列表
        mStoneAges = new Dictionary<int, int>();
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                mStoneAges[position] = -1;
            }
        }
    }

    /// <summary>
    /// Rebuilds the state from a kifu in two passes. First all colours are read, then groups and
    /// liberties are built, because grouping reads the colours of neighbours that have not been
    /// visited yet.
    /// </summary>
    public void Init(WeiqiKifuData kifu)
    {
        mBoard = new Dictionary<int, int>();

        //初始化参数
        mSize = kifu.Size;
        mKomi = kifu.Komi;
        mCurPlayer = kifu.CurrentPlayer;
        mKo = kifu.Ko;

        mHistory = new List<int>();

        mNumBlackPrisoners = 0;
        mNumWhitePrisoners = 0;

        mIsEndOfGame = false;
        mPassesWhite = 0;
        mPassesBlack = 0;

        // 创造一个这个棋盘大小的空白点的缓存 
        CreateNeighborsCache();

        // 获取空白点
        mGroupSets = new Dictionary<int, List<int>>();
        mLibertySets = new Dictionary<int, List<int>>();

        // 棋盘每个点的气数
        mLibertyCounts = new Dictionary<int, int>();

        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                int color;
                // Keys are the x*100+y code as a string, so point (3,4) is looked up as "304"; a
                // missing key means an empty point.
                if (!kifu.Board.TryGetValue(position.ToString(), out color))
                {
                    color = 0;
                }
                
                mBoard[position] = color;
            }
        }

        // Points are visited in ascending code order (x outer, y inner). The left (x-1) and lower
        // (y-1) neighbours are the only ones with smaller codes, so they are already grouped when
        // a stone is reached.
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                if (mBoard[position] != 0)
                {
                    //计算连接数和将此部分纳入团块（保留已经计算过的临近棋块的相关数据）
                    List<int> groupSets = new List<int>();
                    groupSets.Add(position);
                    List<int> libertySets = new List<int>();
                    List<int> neighbors = Neighbors(position);
                    for (int i = 0; i < neighbors.Count; i++)
                    {
                        int npos = neighbors[i];
                        // 空白
                        if (mBoard[npos] == 0)
                        {
                            if (!libertySets.Contains(npos))
                            {
                                libertySets.Add(npos);
                            }

                            continue;
                        }

                        // 已经计算过的同色棋子                           
                        if (npos < position)
                        {
                            if (mBoard[position] == mBoard[npos])
                            {
                                // Union builds a new list, which is why every member is reassigned
                                // below. Example: with black stones at 303 and 304, stone 303 gets
                                // liberties 203, 302 and 403. At 304, liberty 204 is added, then
                                // 303's group and liberties are merged in, then 404 and 305 are
                                // added, giving group {304, 303} with 6 liberties.
                                groupSets = groupSets.Union(mGroupSets[npos]).ToList();
                                libertySets = libertySets.Union(mLibertySets[npos]).ToList();
                            }
                        }
                    }

                    int liberCount = libertySets.Count;

                    //同一团块所有棋子的相关数据都设置为和团块连接的数据
                    foreach (int go in groupSets)
                    {
                        // All members point at the same list instances, which lets later updates
                        // through one stone reach the whole group.
                        mGroupSets[go] = groupSets;
                        mLibertySets[go] = libertySets;
                        mLibertyCounts[go] = liberCount;
                    }

                    continue;
                }

                // 空棋子就设置为没有计算连接数
                mLibertyCounts[position] = -1;
                // An empty point's liberty list holds its empty neighbours, and IsSuicide reads
                // its count.
                List<int> nextNeighbors = Neighbors(position);
                mLibertySets[position] = new List<int>();
                foreach (int npos in nextNeighbors)
                {
                    if (mBoard[npos] == 0)
                    {
                        if (!mLibertySets[position].Contains(npos))
                        {
                            mLibertySets[position].Add(npos);
                        }
                    }
                }
            }
        }

        //初始化石头的年龄列表
        mStoneAges = new Dictionary<int, int>();
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                mStoneAges[position] = -1;
            }
        }
    }

    #endregion

    #region export

    public void ExportToKifu(WeiqiKifuData kifu)
    {
    }

    #endregion

    #region object func

    //position => x,y 坐标转换
    private int GetPosByXY(int x, int y)
    {
        // Packs coordinates as x*100+y, so (3,4) becomes 304. GetPosX and GetPosY undo this with /
        // and %, which round-trips only for 0 <= y < 100.
        return x * 100 + y;
    }

    private int GetPosX(int position)
    {
        return position / 100;
    }

    private int GetPosY(int position)
    {
        return position % 100;
    }

    //获得这个点对应组(棋子集合)
    private List<int> GetGroup(int position)
    {
        return mGroupSets[position];
    }

    // 获得这个棋子周围的组(棋子集合)列表
    private List<List<int>> GetGroupsAround(int position)
    {
        List<List<int>> groupList = new List<List<int>>();
        List<int> neighborsList = Neighbors(position);
        for (int i = 0; i < neighborsList.Count; i++)
        {
            List<int> neighbors = GetGroup(neighborsList[i]);
            // Contains compares list references. Because group members share one list, each
            // neighbouring group is added once, and a zero-length group list is skipped.
            if (neighbors.Count > 0 && !groupList.Contains(neighbors))
            {
                groupList.Add(neighbors);
            }
        }

        return groupList;
    }

    //在棋盘内
    private bool OnBoard(int x, int y)
    {
        if ((x >= 0 && y >= 0) && (x < mSize && y < mSize))
        {
            return true;
        }

        return false;
    }


    //在棋盘内
    private bool OnBoard(int position)
    {
        // A pass (-2) decodes to x 0 and y -2, so it is off the board.
        int x = GetPosX(position);
        int y = GetPosY(position);
        return OnBoard(x, y);
    }

    //增加了每个size的周围空白点的缓存
    private void CreateNeighborsCache()
    {
        // Built once per board size in this dictionary; Copy hands the same dictionary to the
        // copy, so it is not rebuilt there.
        if (!mNeighborsCache.ContainsKey(mSize))
        {
            mNeighborsCache[mSize] = new Dictionary<int, List<int>>();

            //遍历棋盘
            for (int x = 0; x < mSize; x++)
            {
                for (int y = 0; y < mSize; y++)
                {
                    // The order is left, down, right, up; corner points get 2 entries and edge
                    // points get 3.
                    List<int> neighborsList = new List<int>();
                    //超出边界的跳过
                    if (OnBoard(x - 1, y))
                    {
                        neighborsList.Add(GetPosByXY(x - 1, y));
                    }

                    if (OnBoard(x, y - 1))
                    {
                        neighborsList.Add(GetPosByXY(x, y - 1));
                    }

                    if (OnBoard(x + 1, y))
                    {
                        neighborsList.Add(GetPosByXY(x + 1, y));
                    }

                    if (OnBoard(x, y + 1))
                    {
                        neighborsList.Add(GetPosByXY(x, y + 1));
                    }

                    int position = GetPosByXY(x, y);
                    mNeighborsCache[mSize][position] = neighborsList;
                }
            }
        }
    }

    //返回这点的相邻点list,上下左右
    private List<int> Neighbors(int position)
    {
        // Returns the cached list itself, so callers must not modify it.
        return mNeighborsCache[mSize][position];
    }

    //返回这点的斜线点(向上是为y,往右x)
    private List<int> GetDiagonals(int position)
    {
        List<int> diagonalsList = new List<int>();

        int x = GetPosX(position);
        int y = GetPosY(position);

        if (OnBoard(x - 1, y - 1))
        {
            diagonalsList.Add(GetPosByXY(x - 1, y - 1));
        }

        if (OnBoard(x + 1, y + 1))
        {
            diagonalsList.Add(GetPosByXY(x + 1, y + 1));
        }

        if (OnBoard(x + 1, y - 1))
        {
            diagonalsList.Add(GetPosByXY(x + 1, y - 1));
        }

        if (OnBoard(x - 1, y + 1))
        {
            diagonalsList.Add(GetPosByXY(x - 1, y + 1));
        }

        return diagonalsList;
    }

    //计算并利用下棋所在位置和附近位置的空白点，计算出连通点数
    private void UpdateNeighbors(int position)
    {
        int x = GetPosX(position);
        int y = GetPosY(position);

        List<int> groupList = new List<int>(); //这点对应组(棋子集合)
        groupList.Add(position);
        // Starts from the empty neighbours recorded while this point was empty. This method must
        // be called after mBoard[position] holds the new colour, because the same-colour test
        // reads it.
        List<int> libertyList = mLibertySets[position]; //相连的空点

        List<int> neighborsList = Neighbors(position); //上下左右的棋子位置
        // 遍历检查临近的位置是否可以连通
        for (int i = 0; i < neighborsList.Count; i++)
        {
            int npos = neighborsList[i];
            int nx = GetPosX(npos);
            int ny = GetPosY(npos);
            // Each neighbour loses this point as a liberty. For a stone neighbour the list is its
            // group's shared list, so the whole group loses the liberty at once, and a group
            // touching the point on two sides loses it only once.
            mLibertySets[npos].Remove(position); //相邻点剩余气(空白点数)

            // 对方棋子
            if (mBoard[npos] == -mCurPlayer)
            {
                //对方团块气（空白点）个数等于对方棋子剩余空白节点数
                int libertyCount = mLibertySets[npos].Count;
                // Only the count is refreshed here; capturing a group left at zero liberties is
                // done in DoMove.
                List<int> groups = mGroupSets[npos];
                for (int j = 0; j < groups.Count; j++)
                {
                    int posi = groups[j];
                    mLibertyCounts[posi] = libertyCount;
                }

                continue;
            }
            
            if (mBoard[position] == mBoard[npos])
            {
                // 同一团块有所连通
                groupList = groupList.Union(mGroupSets[npos]).ToList();
                // Example: black plays 304 beside black 303, whose group liberties were {203, 302,
                // 403, 304}. The Remove above leaves {203, 302, 403}, and merging these with the
                // new stone's own {204, 404, 305} gives 6 liberties.
                libertyList = libertyList.Union(mLibertySets[npos]).ToList();
            }
        }

        int libertyCountInGroup = libertyList.Count;
        // Every merged stone, including stones of groups joined through this one, is pointed at
        // the new lists.
        for (int i = 0; i < groupList.Count; i++)
        {
            int posi = groupList[i];
            mGroupSets[posi] = groupList;
            mLibertySets[posi] = libertyList;
            mLibertyCounts[posi] = libertyCountInGroup;
        }
    }

    // 移除棋子团队
    private void RemoveGroup(List<int> group)
    {
        //消除
        for (int i = 0; i < group.Count; i++)
        {
            int position = group[i];
            // Colours are cleared for the whole group first, so that in the next loop a removed
            // stone's neighbours from the same group already read as empty and become its
            // liberties.
            mBoard[position] = 0;
        }

        //重新刷新被移除棋子及相邻棋子的连通情况
        for (int i = 0; i < group.Count; i++)
        {
            int position = group[i];
            // Only dictionary entries are replaced; the group list being iterated is not changed,
            // so the loop stays valid.
            mGroupSets[position] = new List<int>();
            mLibertySets[position] = new List<int>();
            mLibertyCounts[position] = -1;
            mStoneAges[position] = -1;
            List<int> neighbors = Neighbors(position);
            for (int j = 0; j < neighbors.Count; j++) // 这个点相邻的点
            {
                int npos = neighbors[j];
                // 空白处找本点
                if (mBoard[npos] == 0)
                {
                    if (!mLibertySets[position].Contains(npos))
                    {
                        mLibertySets[position].Add(npos);
                    }
                    continue;
                }

                // 别的棋子处加入本点并计算气数
                if (!mLibertySets[npos].Contains(position))
                {
                    // The Contains check stops double counting when one surviving group touches
                    // several removed points, or touches one point from two sides. The group's
                    // count is then reset from its shared list.
                    mLibertySets[npos].Add(position);
                }

                List<int> goList = mGroupSets[npos];
                for (int k = 0; k < goList.Count; k++)
                {
                    int go = goList[k];
                    mLibertyCounts[go] = mLibertySets[npos].Count;
                }
            }
        }
    }

    //复制一份数据到新的元素对象中
    private WeiqiGameState Copy()
    {
        // Deep-copies the state. The legal-move caches are not copied and start as null in the
        // copy, so it recomputes them on first use.
        WeiqiGameState copygame = new WeiqiGameState();
        copygame.mBoard = new Dictionary<int, int>(mBoard);
        copygame.mSize = this.mSize;
        copygame.mKomi = this.mKomi;
        copygame.mCurPlayer = this.mCurPlayer;
        copygame.mKo = this.mKo;
        copygame.mHandicaps = mHandicaps == null ? null : new List<int>(mHandicaps);
        copygame.mHistory = new List<int>(mHistory);
        copygame.mNumBlackPrisoners = this.mNumBlackPrisoners;
        copygame.mNumWhitePrisoners = this.mNumWhitePrisoners;
        copygame.mIsEndOfGame = this.mIsEndOfGame;
        copygame.mPassesWhite = this.mPassesWhite;
        copygame.mPassesBlack = this.mPassesBlack;
        copygame.mEnforceSuperko = this.mEnforceSuperko;
        copygame.mStoneAges = new Dictionary<int, int>(mStoneAges);
        // Shared rather than copied, since the cache depends only on board size.
        copygame.mNeighborsCache = this.mNeighborsCache;
        //存储所有棋子的气
        copygame.mLibertySets = new Dictionary<int, List<int>>();
        // Each group gets one list copy, so in the copy the positions of one group still share a
        // list instance.
        foreach (int pos in mLibertySets.Keys)
        {
            if (copygame.mLibertySets.ContainsKey(pos)) continue;
            List<int> libertyCopy = new List<int>(mLibertySets[pos]);
            copygame.mLibertySets[pos] = libertyCopy;
            List<int> srcGroup;
            if (mGroupSets.TryGetValue(pos, out srcGroup))
                foreach (int go in srcGroup) copygame.mLibertySets[go] = libertyCopy;
        }

        copygame.mLibertyCounts = new Dictionary<int, int>(mLibertyCounts);
        //存储所有棋子的组
        copygame.mGroupSets = new Dictionary<int, List<int>>();
        foreach (int pos in mGroupSets.Keys)
        {
            if (copygame.mGroupSets.ContainsKey(pos)) continue;
            List<int> groupCopy = new List<int>(mGroupSets[pos]);
            copygame.mGroupSets[pos] = groupCopy;
            // Uses the same one-copy-per-group scheme as the liberty lists, while an empty point
            // keeps its own zero-length list.
            foreach (int go in mGroupSets[pos]) copygame.mGroupSets[go] = groupCopy;
        }

        return copygame;
    }

    #endregion

    #region 判断是否为法则的下子

    /// <summary>
    /// 判断这个位置是否 自杀
    /// </summary>
    /// <param name="position">落子位置</param>
    /// <returns></returns>
    public bool IsSuicide(int position)
    {
        int x = GetPosX(position);
        int y = GetPosY(position);
        // For an empty point this is its count of empty neighbours; any empty neighbour gives the
        // move a liberty, so it is not suicide.
        int libertyCount = mLibertySets[position].Count;

        //下子的位置没有气
        if (libertyCount == 0)
        {
            // Example: a point whose four neighbours are white stones, each group having two
            // liberties, is suicide for black.
            List<int> neighborsList = Neighbors(position); //判断这个要下子的点周围是否能找到相同的棋子(相同是指自己连起来的那片棋子)
            for (int i = 0; i < neighborsList.Count; i++)
            {
                int posi = neighborsList[i];
                bool liberty = mBoard[posi] == mCurPlayer; //下这个棋周围有这个颜色的点
                // This neighbour's group count includes the point being played. More than one
                // liberty means a friendly group still has one after joining, and exactly one
                // means an enemy group is captured.
                bool noCapture = mLibertySets[posi].Count > 1; //该点所在团块有大于一的气

                //若周围有自己这一团的棋子 有气
                if (liberty && noCapture)
                {
                    return false;
                }

                //若周围有敌方的棋子 且能被提走
                if (mBoard[posi] == -mCurPlayer && !noCapture)
                {
                    return false;
                }
            }
            //不满足以上两条 则结局是没气了 不是法则的子 返回提示
            return true;
        }

        return false;
    }

    /// <summary>
    /// 推断这个点是否是法则的落子位置
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    private bool IsLegal(int position)
    {
        // A pass is always legal and is tested first because it is off the board. After it,
        // occupancy is checked before IsSuicide, which assumes an empty point and judges for
        // mCurPlayer.
        if (position == -2)
        {
            return true;
        }

        //不合法情况1 ： 不在棋盘上
        if (!OnBoard(position))
        {
            return false;
        }

        //不合法情况2 ： 这个点已经下棋子了
        if (mBoard[position] != 0)
        {
            return false;
        }

        //不合法情况3 ： 判断这个要下子的点周围是否能找到相同的棋子(相同是指自己连起来的那片棋子)属于自杀
        if (IsSuicide(position))
        {
            return false;
        }

        //不合法情况4 ： 劫争禁着点
        if (position == mKo)
        {
            // mKo holds only the one point forbidden for the very next move.
            return false;
        }

        return true;
    }

    /// <summary>
    /// 该点周围的点是否都是owner的
    /// </summary>
    /// <param name="position"></param>
    /// <param name="owner"></param>
    /// <returns></returns>
    public bool IsEyeish(int position, int owner)
    {
        // Occupied points never count. An edge or corner point needs only its 3 or 2 on-board
        // neighbours to match.
        if (mBoard[position] != 0)
        {
            return false;
        }

        List<int> nearNeighborsList = Neighbors(position);
        for (int i = 0; i < nearNeighborsList.Count; i++)
        {
            int posi = nearNeighborsList[i];
            if (mBoard[posi] != owner)
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// 这个点是否为owner的眼
    /// </summary>
    /// <param name="position"></param>
    /// <param name="owner"></param>
    /// <param name="stack"></param>
    /// <returns></returns>
    public bool IsEye(int position, int owner, List<int> stack = null)
    {
        if (stack == null)
        {
            stack = new List<int>();
        }

        //周围不全是自己的棋子 肯定不能成为自己的眼
        if (!IsEyeish(position, owner))
        {
            return false;
        }

        int bad_diagonal_count = 0;
        List<int> neighborsList = Neighbors(position);
        // Off-board diagonals count as nothing, so an edge or corner point tolerates no bad
        // diagonal while an interior point tolerates one. For example, an interior point with one
        // enemy diagonal is an eye, but with two it is not.
        int threshold = 1;
        if (neighborsList.Count != 4) {
            threshold = 0;
        }
        List<int> diagonalList = GetDiagonals(position);

        for (int i = 0; i < diagonalList.Count; i++)
        {
            int posi = diagonalList[i];
            if (mBoard[posi] == -owner)
            {
                bad_diagonal_count += 1;
            }
            else if (mBoard[posi] == 0 && !stack.Contains(posi))
            {
                // The stack holds the points on the current recursion path. Two empty diagonals
                // that would each check the other therefore do not recurse forever, and an empty
                // diagonal already on the stack counts as good.
                stack.Add(position);
                if (!IsEye(posi, owner, stack))
                {
                    bad_diagonal_count += 1;
                }

                // Pops this point so that sibling diagonals see the same path.
                stack.RemoveAt(stack.Count - 1);
            }

            if (bad_diagonal_count > threshold)
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    #region late

    /// <summary>
    /// 玩家是否在此处征吃
    /// </summary>
    /// <param name="position"></param>
    /// <param name="prey"></param>
    /// <param name="remainingAttempts"></param>
    /// <returns></returns>
    public bool IsLadderCapture(int position, int prey, int remainingAttempts = 80)
    {
        return false;
    }

    /// <summary>
    /// 判定 是否能逃出征子
    /// </summary>
    /// <param name="position"></param>
    /// <param name="prey"></param>
    /// <param name="remainingAttempts"></param>
    /// <returns></returns>
    public bool IsLadderEscape(int position, int prey, int remainingAttempts = 80)
    {
        return false;
    }

    #endregion

    #region game play

    #region 检查合法点

    /// <summary>
    /// 找出棋盘上合法的下子位置
    /// </summary>
    /// <param name="includeEyes">是否包含眼</param>
    /// <returns></returns>
    public List<int> GetLegalMoves(bool includeEyes = true)
    {
        // The cache lasts until a legal DoMove sets it to null. Without eyes the cached list
        // itself is returned rather than a copy; with eyes a new merged list is returned.
        if (mLegalMoveCache != null)
        {
            if (includeEyes)
                return mLegalMoveCache.Union(mLegalEyesCache).ToList();
            else
                return mLegalMoveCache;
        }

        mLegalMoveCache = new List<int>();
        mLegalEyesCache = new List<int>();
        // Passes are never listed because only on-board points are scanned, and the eye test is
        // from the side to move.
        for (int x = 0; x < mSize; x++)
        {
            for (int y = 0; y < mSize; y++)
            {
                int position = GetPosByXY(x, y);
                if (IsLegal(position))
                {
                    if (!IsEye(position, mCurPlayer))
                    {
                        mLegalMoveCache.Add(position);
                    }
                    else
                    {
                        mLegalEyesCache.Add(position);
                    }
                }
            }
        }

        // This second call finds the cache filled and returns through the branch above.
        return GetLegalMoves(includeEyes);
    }

    public int GetWinner()
    {
        int winner = 0;
        return winner;
    }

    //让子点落子自由权
    private void PlaceHandicaps(List<int> positions)
    {
    }

    //查库哪位玩家在下棋
    private int GetCurrentPlayer()
    {
        return mCurPlayer;
    }

    /// <summary>
    /// 在该点落子
    /// </summary>
    /// <param name="position"></param>
    /// <param name="color"></param>
    public void DoMove(int position, int color = 0)
    {
        // A zero colour means the side to move; legality below is still judged for mCurPlayer
        // whatever colour is given.
        if (color == 0)
        {
            color = mCurPlayer;
        }

        //记忆这一步 防止走子无效还恢复到上一手
        int tempPlayer = mCurPlayer;

        //点法则为能落子的点
        if (IsLegal(position))
        {
            // Any previous ko is lifted and both legal-move caches are invalidated before the
            // board changes.
            mKo = -1;
            mLegalMoveCache = null;
            mLegalEyesCache = null;

            //已有棋子的年龄增加
            for (int x = 0; x < mSize; x++)
            {
                for (int y = 0; y < mSize; y++)
                {
                    int pos = GetPosByXY(x, y);
                    // Ages of -1 mark empty points and stay put, while each existing stone gets
                    // one older on every legal move, passes included.
                    if (mStoneAges[pos] >= 0)
                    {
                        //年龄++
                        mStoneAges[pos]++;
                    }
                }
            }

            //不是停手则落子
            if (position != -2)
            {
                mBoard[position] = color; //下子

                // 广播 点击 落子事件
                EventDispatcher.Broadcast<int, int>("Weiqi.DoMove", position, color);

                // UpdateNeighbors must run after the colour is set and before the capture scan,
                // which reads the liberty lists it refreshes.
                UpdateNeighbors(position); //更新旁边空白处计数
                // Set after the ageing loop so that the new stone starts at 0.
                mStoneAges[position] = 0; //刷新棋子存活年龄为0
                List<int> neighborsList = Neighbors(position);
                for (int i = 0; i < neighborsList.Count; i++)
                {
                    int posi = neighborsList[i];

                    // -1 黑棋 1白棋

                    //若点对方的色 且剩余气为0
                    if (mBoard[posi] == -color && mLibertySets[posi].Count == 0)
                    {
                        // A group touching the new stone on two sides shares one list and is
                        // removed on the first hit. On the second hit its points already read as
                        // empty, so its prisoners are not counted twice.
                        List<int> oppGroup = mGroupSets[posi]; //得到对方这个棋对应的团队
                        // The size is read before RemoveGroup so that it can be added to the
                        // prisoner count.
                        int lenBefore = oppGroup.Count;
                        RemoveGroup(oppGroup); //移除对方的团队

                        //色是-1是落黑棋 被杀死 加的白棋
                        if (color == -1)
                        {
                            mNumWhitePrisoners += lenBefore;
                        }
                        else
                        {
                            //色是1是落白棋 被杀死 加的黑棋
                            mNumBlackPrisoners += lenBefore;
                        }

                        // 广播 吃子事件
                        EventDispatcher.Broadcast<List<int>>("Weiqi.DoCapture", oppGroup);

                        //只提了一个子 且自己的下子位置只有一口气的单子 则被提位置成为劫争禁着点
                        if (lenBefore == 1)
                        {
                            // RemoveGroup has just given the new stone the captured point as a
                            // liberty. Example: black plays 505 with no empty neighbours and takes
                            // a lone white stone at 405. Black's stone now has one liberty, 405,
                            // and is a group of one, so 405 becomes the ko point for white's next
                            // move.
                            bool libertiesEquals = mLibertySets[position].Count == 1; //判定自身气（除掉吃掉点后）等于1
                            bool groupEquals = mGroupSets[position].Count == 1;       // 团队个数为1

                            //两种情况全部满足即形成劫
                            if (libertiesEquals && groupEquals)
                            {
                                mKo = posi;
                            }
                        }
                    }
                }
            }
            else
            {
                //停手次数++
                if (color == -1)
                {
                    mPassesBlack++;
                }

                if (color == 1)
                {
                    mPassesWhite++;
                }
            }

            // The turn passes to the opposite of the colour actually played, which can differ from
            // mCurPlayer when a colour is given.
            mCurPlayer = -color; //回合结束 获取另一方为下棋对象
            mHistory.Add(position); //记录落子的棋子点
        }
        //若玩家所下的位置不是法则点 则不跳过此回合(自杀点或禁入点 不能改变玩家位置)
        else
        {
            // An illegal move leaves the board, caches and ko untouched, and the same side stays
            // to move.
            mCurPlayer = tempPlayer;
            Debug.Log("禁手-->" + GetPosX(position) + "," + GetPosY(position)); //提示下子不符合法则
        }
    }

    #endregion

    #endregion

    // 各种缓存
    private Dictionary<int, Dictionary<int, List<int>>> mNeighborsCache =
        new Dictionary<int, Dictionary<int, List<int>>>();
}

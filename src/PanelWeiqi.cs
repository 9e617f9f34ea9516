/*
 * Runs a Go problem on screen. Show takes a WeiqiKifuData, InitBoard draws the grid lines and
 * derives the spacing, and StartGame has WeiqiModel start from the kifu's ID while the panel
 * places the kifu's starting stones. Board clicks become a board position that is sent to
 * WeiqiModel.DoMove, and stones are drawn only when the "Weiqi.DoMove" and "Weiqi.DoCapture"
 * events arrive. OnDoMove checks each move against the kifu's Answer list in order and ends the
 * game on the first mismatch or after the last answer. When the turn passes to the other side,
 * Update plays the next answer move after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelWeiqi : PanelBase
{
    private ItemList mBoardLineHorizonItemList;
    private ItemList mBoardLineVerticalItemList;
    private ItemList mStoneItemList;
    private RectTransform mStoneRootTrans;
    /// <summary>
    /// Distance between neighbouring lines in the stone root's local units; with a 720-wide root
    /// and a 19-line kifu it is 720 / 18 = 40.
    /// </summary>
    private float mGridSize;

    /// <summary>
    /// Board position to the stone item drawn there; taken from DictionaryPool in Show and handed
    /// back in Hide, so it is only valid while the panel is shown.
    /// </summary>
    private Dictionary<int, TransformContainer> mStoneMap;

    private WeiqiKifuData mCurKifu;
    /// <summary>
    /// Side to move, flipped by negation after each correct move; OnDoMove compares it with
    /// mCurKifu.CurrentPlayer to tell when the reply is due.
    /// </summary>
    private int mCurrentPlayer;
    /// <summary>
    /// Index into mCurKifu.Answer of the next expected move; it equals Answer.Count once the puzzle
    /// is solved.
    /// </summary>
    private int mCurStoneIdx;

    private RectTransform mLastHandFlagRectTrans;

    private ItemList mRecordItemList;
    private ScrollRect mMsgScrollRect;

    /// <summary>
    /// One cached WaitForEndOfFrame, reused by every ScrollMessage run.
    /// </summary>
    private WaitForEndOfFrame MsgScrollInterval = new WaitForEndOfFrame();

    /// <summary>
    /// mIsOver blocks board clicks after success or failure; mWaitingAnswer blocks them while the
    /// automatic reply is pending.
    /// </summary>
    private bool mIsOver = false;
    private bool mWaitingAnswer = false;
    /// <summary>
    /// Seconds between the player's correct move and the automatic reply.
    /// </summary>
    private float WaitingDuration = 0.5f;
    private float mCurWatingDuration = 0;

    public override void Init(params object[] args)
    {
        mBoardLineHorizonItemList = mContainer["HorizonLineRoot"].ItemList;
        mBoardLineHorizonItemList.Init();
        mBoardLineVerticalItemList = mContainer["VerticalLineRoot"].ItemList;
        mBoardLineVerticalItemList.Init();

        mStoneItemList = mContainer["StoneItemList"].ItemList;
        mStoneItemList.Init();
        mStoneRootTrans = mContainer["StoneItemList"].rectTransform;

        mLastHandFlagRectTrans = mContainer["LastHandFlag"].rectTransform;

        mContainer["BoardMask"].SetOnClick(OnBoardMaskClick);

        // Registered in Init and removed in UnInit, so these handlers stay subscribed across Show
        // and Hide.
        EventDispatcher.AddListener<int, int>("Weiqi.DoMove", OnDoMove);
        EventDispatcher.AddListener<List<int>>("Weiqi.DoCapture", OnDoCapture);

        mRecordItemList = mContainer["RecordItemList"].ItemList;
        mRecordItemList.Init();
        mMsgScrollRect = mContainer["RecordScrollView"].ScrollRect;

        mContainer["ExitBtn"].SetButtonOnClick(OnExitBtnClick);
    }

    /// <summary>
    /// Once mWaitingAnswer is set, deltaTime is summed until it reaches 0.5 s. The flag and timer
    /// are then cleared and the answer at mCurStoneIdx is sent to the model, to be judged by
    /// OnDoMove like any other move when its DoMove event arrives.
    /// </summary>
    public void Update()
    {
        if(isOpen && mWaitingAnswer)
        {
            mCurWatingDuration += Time.deltaTime;
            if(mCurWatingDuration >= WaitingDuration)
            {
                mWaitingAnswer = false;
                mCurWatingDuration = 0;
                int answerPos = mCurKifu.Answer[mCurStoneIdx];
                SingletonMonoBehaviour<WeiqiModel>.Instance.DoMove(answerPos, 0);
            }
        }
    }

    public override void UnInit()
    {
        EventDispatcher.RemoveListener<int, int>("Weiqi.DoMove", OnDoMove);
        EventDispatcher.RemoveListener<List<int>>("Weiqi.DoCapture", OnDoCapture);
    }

    public override void Show(params object[] args)
    {
        // Every piece of per-game state is reset here, so a reopened panel starts a clean game.
        mRecordItemList.Clear(true);
        mIsOver = false;
        mWaitingAnswer = false;
        mCurWatingDuration = 0;
        mStoneMap = DictionaryPool<int, TransformContainer>.Get();
        mCurStoneIdx = 0;
        // With no arguments mCurKifu stays null, and no board lines or starting stones are built.
        if (args.Length != 0)
        {
            mCurKifu = (WeiqiKifuData)args[0];
        }
        else
        {
            mCurKifu = null;
        }

        // The last-move marker stays hidden until SetStone places a stone, and the exit button
        // appears only when the game ends.
        mContainer["LastHandFlag"].Active = false;
        mContainer["ExitBtn"].Active = false;

        // InitBoard reads mCurKifu.Size only when a kifu is given, since mCurKifu can be null when
        // Show gets no arguments.
        InitBoard();
        StartGame();
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        DictionaryPool<int, TransformContainer>.Recycle(mStoneMap);
    }

    /// <summary>
    /// Clears the previous board. For a given kifu it creates Size-1 horizontal and Size-1 vertical
    /// line items (18 each for 19 lines) and sets mGridSize. The stone map is cleared in every
    /// case, so Show must take mStoneMap from the pool before this runs.
    /// </summary>
    public void InitBoard()
    {
        mBoardLineHorizonItemList.Clear(true);
        mBoardLineVerticalItemList.Clear(true);
        if (mCurKifu != null)
        {
            mBoardLineHorizonItemList.InstantiateItemList(mCurKifu.Size - 1);
            mBoardLineVerticalItemList.InstantiateItemList(mCurKifu.Size - 1);
            mGridSize = mStoneRootTrans.rect.width / (mCurKifu.Size - 1);
        }
        mStoneMap.Clear();
        mStoneItemList.Clear(true);
    }

    /// <summary>
    /// Must run after InitBoard, because SetStone positions each starting stone with mGridSize.
    /// Board keys are position numbers stored as strings, and the values are colors. mCurrentPlayer
    /// starts as the kifu's side to move, which is the side the clicks play for.
    /// </summary>
    private void StartGame()
    {
        if(mCurKifu != null)
        {
            SingletonMonoBehaviour<WeiqiModel>.Instance.StartGameFromKifu(mCurKifu.ID);
            foreach(string posStr in mCurKifu.Board.Keys)
            {
                int pos = int.Parse(posStr);
                int color = mCurKifu.Board[posStr];
                SetStone(pos, color);
            }

            mCurrentPlayer = mCurKifu.CurrentPlayer;
        }
    }

    private void OnBoardMaskClick(GameObject go, PointerEventData eventData)
    {
        if(!mIsOver && !mWaitingAnswer)
        {
            Vector2 localPos;
            // A null camera suits a Screen Space Overlay canvas; pressPosition is where the
            // pointer went down, converted into mStoneRootTrans local coordinates.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(mStoneRootTrans, eventData.pressPosition, null, out localPos);
            Debug.Log("mask click: " + eventData.pressPosition + "---rect pos: " + localPos);
            int stonePos = GetStonePos(localPos);
            Debug.Log("stone pos:" + stonePos);
            // Every click during play, outside the reply delay, goes to the model; OnDoMove then
            // decides whether the move matches the solution.
            SingletonMonoBehaviour<WeiqiModel>.Instance.DoMove(stonePos, 0);
        }
        
    }

    /// <summary>
    /// Snaps a local point to the nearest line by adding half a cell before the int cast. With a
    /// 40-unit grid, x = 55 gives (55 + 20) / 40 = 1.875, column 1, and x = 61 gives 2.025, column
    /// 2. The cast truncates toward zero, so x = -30 also gives column 0.
    /// </summary>
    private int GetStonePos(Vector2 rectPos)
    {
        int col = (int)((rectPos.x + mGridSize / 2) / mGridSize);
        int row = (int)((rectPos.y + mGridSize / 2) / mGridSize);
        return SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosByXY(col, row);
    }

    /// <summary>
    /// Draws or recolors the stone at stonePos, reusing the existing item there or creating a new
    /// one, and places it at (col, row) times mGridSize, the inverse of GetStonePos. Color -1 is
    /// black and every other value is white. The last-move marker always jumps to this stone,
    /// including for the starting stones placed by StartGame.
    /// </summary>
    private TransformContainer SetStone(int stonePos, int color)
    {
        int col = SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosX(stonePos);
        int row = SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosY(stonePos);
        TransformContainer stonContainer;
        if (!mStoneMap.TryGetValue(stonePos, out stonContainer))
        {
            Transform stone = mStoneItemList.InstantiateItem(-1);
            stonContainer = mContainer[stone];
        }
        var stoneRectTrans = stonContainer.GetComponent<RectTransform>();
        var pos = new Vector2(col * mGridSize, row * mGridSize);
        stoneRectTrans.anchoredPosition = pos;
        mStoneMap[stonePos] = stonContainer;
        Image stoneImage = stonContainer.Image;
        if (color == -1)
        {
            stoneImage.color = Color.black;
        }
        else
        {
            stoneImage.color = Color.white;
        }
        // Move numbers start hidden on every placed stone; SetStoneIdx is what shows one.
        stonContainer["IndexText"].Active = false;

        mLastHandFlagRectTrans.gameObject.SetActive(true);
        mLastHandFlagRectTrans.anchoredPosition = pos;

        return stonContainer;
    }

    /// <summary>
    /// Shows Idx on the stone at position; positions with no stone are ignored.
    /// </summary>
    private void SetStoneIdx(int position, int Idx)
    {
        TransformContainer stonContainer;
        if (mStoneMap.TryGetValue(position, out stonContainer))
        {
            stonContainer["IndexText"].Active = true;
            stonContainer["IndexText"].Text.text = Idx.ToString();
        }
    }

    /// <summary>
    /// Destroys the stone item and drops its map entry; returns false and changes nothing when no
    /// stone is at stonePos.
    /// </summary>
    private bool RemoveStone(int stonePos)
    {
        TransformContainer stonContainer;
        if(mStoneMap.TryGetValue(stonePos, out stonContainer))
        {
            mStoneItemList.RemoveItem(stonContainer.transform, true);
            mStoneMap.Remove(stonePos);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Handler for "Weiqi.DoMove"; the stone is drawn before the move is judged. A position equal
    /// to Answer[mCurStoneIdx] advances the index and flips the side. Reaching Answer.Count posts a
    /// win message, shows the exit button and reports the kifu finished. Any other position posts a
    /// failure message and ends the game.
    /// </summary>
    private void OnDoMove(int position, int color)
    {
        SetStone(position, color);
        if(position == mCurKifu.Answer[mCurStoneIdx])
        {
            mCurStoneIdx++;
            mCurrentPlayer = -mCurrentPlayer;
            if(mCurKifu.Answer.Count == mCurStoneIdx)
            {
                mIsOver = true;

                int tmpId = SingletonMonoBehaviour<WeiqiModel>.Instance.GetRandomWinTextID();
                string text = Singleton<LocalizationManager>.Instance.GetText(tmpId);
                AddRecord(text);

                mContainer["ExitBtn"].Active = true;
                SingletonMonoBehaviour<WeiqiModel>.Instance.FinishKifu(mCurKifu.ID);
            }
            else
            {
                // With a three-move Answer, the player's move takes the index to 1 and hands the
                // turn over, so the reply is scheduled. The reply takes it to 2 and hands the turn
                // back, so nothing is scheduled. The player's last move reaches 3 and wins.
                if(mCurrentPlayer != mCurKifu.CurrentPlayer)
                {
                    // wait for answer;
                    mWaitingAnswer = true;
                }
            }

        }
        else
        {
            int tmpId = SingletonMonoBehaviour<WeiqiModel>.Instance.GetRandomFailedTextID();
            string text = Singleton<LocalizationManager>.Instance.GetText(tmpId);
            AddRecord(text);

            mContainer["ExitBtn"].Active = true;
            mIsOver = true;
        }
    }

    /// <summary>
    /// Handler for "Weiqi.DoCapture"; listed positions without a stone are skipped by RemoveStone.
    /// </summary>
    private void OnDoCapture(List<int> captureList)
    {
        for (int i = 0;i < captureList.Count; ++i)
        {
            RemoveStone(captureList[i]);
        }
    }

    /// <summary>
    /// Appends one line to the record list and scrolls it to the bottom at the end of the frame.
    /// </summary>
    private void AddRecord(string msg)
    {
        Transform messageTrans = mRecordItemList.InstantiateItem(-1);
        TransformContainer msgContainer = mContainer[messageTrans];
        msgContainer.Text.text = msg;

        StartCoroutine(ScrollMessage());
    }

    /// <summary>
    /// Waits for the end of the frame so the new entry is in the content layout before scrolling; a
    /// vertical normalized position of 0 is the bottom of the ScrollRect.
    /// </summary>
    private IEnumerator ScrollMessage()
    {
        yield return MsgScrollInterval;
        mMsgScrollRect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Closes this panel and opens the character list as a unique panel.
    /// </summary>
    private void OnExitBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterList);
    }
}

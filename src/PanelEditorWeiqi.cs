/*
 * Edits the kifu held by WeiqiModel: the kifu list, the stones of the selected kifu, its size,
 * komi, side to move and answer sequence, plus a table mapping map entity IDs to kifu IDs.
 * Selecting a kifu row sets mCurKifuIdx, and UpdateKifuInfo then loads that kifu into the fields
 * and redraws the board and stones. Colors are ints throughout: -1 is black, 1 is white and 0 is
 * empty. In setup mode, board clicks set or clear stones directly in mCurKifu.Board. In answer
 * mode, clicks go to WeiqiModel.DoMove instead, and the Weiqi.DoMove and Weiqi.DoCapture handlers
 * draw the result and record it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class PanelEditorWeiqi : PanelBase
{
    private List<WeiqiKifuData> mKifuDataList;
    private ItemList mKifuItemlist;
    /// <summary>
    /// Index into mKifuDataList of the selected row; only UpdateKifuInfo reads it.
    /// </summary>
    private int mCurKifuIdx;

    private ItemList mMapEntityItemlist;
    /// <summary>
    /// Set by the toggle of any map entity row; AddToEntityBtn and RemoveMapEntityBtn act on it.
    /// </summary>
    private string mCurMapEntityId;

    private ItemList mBoardLineHorizonItemList;
    private ItemList mBoardLineVerticalItemList;
    private ItemList mStoneItemList;
    private RectTransform mStoneRootTrans;
    /// <summary>
    /// Drawn stones keyed by the model's integer position, so each position holds at most one stone
    /// object. mCurKifu.Board holds the same positions as strings.
    /// </summary>
    private Dictionary<int, TransformContainer> mStoneMap = new Dictionary<int, TransformContainer>();
    /// <summary>
    /// Distance between adjacent board lines in StoneItemList's local units, computed by
    /// UpdateBoard.
    /// </summary>
    private float mGridSize;

    private WeiqiKifuData mCurKifu;

    /// <summary>
    /// The color a setup click places: -1 black, 1 white, 0 removes the stone.
    /// </summary>
    private int mCurOperation;

    private ItemList mAnswerStoneItemList;

    private bool mAutoChangeColor = false;
    /// <summary>
    /// While true, board clicks become model moves and incoming moves are appended to the answer.
    /// </summary>
    private bool mEditAnswer = false;

    /// <summary>
    /// Side to move as chosen by CurrentBlackToggle: -1 for black, 1 for white.
    /// </summary>
    private int mCurrentPlayer;

    public override void Init(params object[] args)
    {
        mKifuItemlist = mContainer["KifuItemList"].ItemList;
        mKifuItemlist.Init();

        mMapEntityItemlist = mContainer["MapEntityItemList"].ItemList;
        mMapEntityItemlist.Init();

        mContainer["BlackToggle"].SetToggleOnValueChanged(OnBlackToggleValueChanged);
        mContainer["WhiteToggle"].SetToggleOnValueChanged(OnWhiteToggleValueChanged);
        mContainer["EmptyToggle"].SetToggleOnValueChanged(OnEmptyToggleValueChanged);
        // Listeners are attached before isOn is set, so whenever setting isOn changes a toggle,
        // its handler runs and seeds mCurOperation (and, below, mCurrentPlayer).
        mContainer["BlackToggle"].Toggle.isOn = true;

        mContainer["AutoChangeColorToggle"].SetToggleOnValueChanged(OnAutoChangeColorToggleValueChanged);

        mContainer["CurrentBlackToggle"].SetToggleOnValueChanged(OnCurrentBlackToggleValueChanged);
        mContainer["CurrentBlackToggle"].Toggle.isOn = true;

        mContainer["EditAnswerToggle"].SetToggleOnValueChanged(OnEditAnswerToggleValueChanged);

        mAnswerStoneItemList = mContainer["AnswerStoneList"].ItemList;
        mAnswerStoneItemList.Init();

        mBoardLineHorizonItemList = mContainer["HorizonLineRoot"].ItemList;
        mBoardLineHorizonItemList.Init();

        mBoardLineVerticalItemList = mContainer["VerticalLineRoot"].ItemList;
        mBoardLineVerticalItemList.Init();

        mStoneItemList = mContainer["StoneItemList"].ItemList;
        mStoneItemList.Init();
        mStoneRootTrans = mContainer["StoneItemList"].rectTransform;

        mContainer["AddKifuBtn"].SetButtonOnClick(OnAddKifuBtnClick);
        mContainer["SaveKifuBtn"].SetButtonOnClick(OnSaveKifuBtnClick);

        mContainer["AddMapEntityBtn"].SetButtonOnClick(OnAddMapEntityBtnClick);
        mContainer["RemoveMapEntityBtn"].SetButtonOnClick(OnRemoveMapEntityBtnClick);

        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);

        mContainer["BoardMask"].SetOnClick(OnBoardMaskClick);

        UpdateKifuList();
        UpdateMapEntityList();

        // Each subscription must be matched by a RemoveListener call in UnInit with the same
        // handler.
        EventDispatcher.AddListener<int, int>("Weiqi.DoMove", OnDoMove);
        EventDispatcher.AddListener<List<int>>("Weiqi.DoCapture", OnDoCapture);
    }

    public override void UnInit()
    {
        EventDispatcher.RemoveListener<int, int>("Weiqi.DoMove", OnDoMove);
        EventDispatcher.RemoveListener<List<int>>("Weiqi.DoCapture", OnDoCapture);
    }

    private Action<int> mCallback;
    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            // Optional; OnOKBtnClick passes the selected kifu's ID to it.
            mCallback = args[0] as Action<int>;
        }
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public void UpdateKifuList()
    {
        mKifuDataList = SingletonMonoBehaviour<WeiqiModel>.Instance.GetAllKifuList();
        mKifuItemlist.Clear(true);
        for (int i = 0; i < mKifuDataList.Count; i++)
        {
            // The loop variable is copied because every closure would otherwise share the one i
            // and select index mKifuDataList.Count.
            var kifuIdx = i;
            WeiqiKifuData kifuData = mKifuDataList[i];
            var trans = mKifuItemlist.InstantiateItem();
            var container = mContainer[trans];
            container["IDText"].Text.text = kifuData.ID.ToString();
            container["Toggle"].SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    mCurKifuIdx = kifuIdx;
                    UpdateKifuInfo();
                }
            });
            container["AddToEntityBtn"].SetButtonOnClick(() =>
            {
                // Binds this kifu to whichever entity row was toggled last.
                SingletonMonoBehaviour<WeiqiModel>.Instance.SetMapEntity(mCurMapEntityId, kifuData.ID);
                UpdateMapEntityList();
            });
        }
    }

    public void UpdateKifuInfo()
    {
        mCurKifu = mKifuDataList[mCurKifuIdx];
        // The listener is detached before the field is set, so loading a kifu does not fire an
        // edit back into it; each gets its listener attached again after.
        mContainer["SizeInputField"].SetInputFieldOnEndEdit(null);
        mContainer["SizeInputField"].InputField.text = mCurKifu.Size.ToString();
        mContainer["SizeInputField"].SetInputFieldOnEndEdit(OnSizeInputFieldEndEdit);
        mContainer["KomiInputField"].SetInputFieldOnEndEdit(null);
        mContainer["KomiInputField"].InputField.text = mCurKifu.Komi.ToString();
        mContainer["KomiInputField"].SetInputFieldOnEndEdit(OnKomiInputFieldEndEdit);

        UpdateBoard();
        UpdateStones();

        UpdateAnswerStoneList();

        // Setting these toggles fires their handlers when the value changes, so a kifu always
        // loads in black setup mode with answer editing off.
        mContainer["BlackToggle"].Toggle.isOn = true;
        mContainer["EditAnswerToggle"].Toggle.isOn = false;
    }

    public void UpdateAnswerStoneList()
    {
        mAnswerStoneItemList.Clear(true);
        for (int i = 0; i < mCurKifu.Answer.Count; i++)
        {
            var pos = mCurKifu.Answer[i];
            var trans = mAnswerStoneItemList.InstantiateItem();
            var container = mContainer[trans];
            container["AnswerIdxText"].Text.text = (i + 1).ToString();
            var x = SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosX(pos);
            var y = SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosY(pos);
            container["AnswerPosText"].Text.text = "(" + x + "," + y + ")";
            // Answer moves alternate, starting with the side to move. With CurrentPlayer -1,
            // entries 1, 3 and 5 show black and entries 2 and 4 show white.
            int answerPlayer = mCurKifu.CurrentPlayer;
            if (i % 2 == 1)
            {
                answerPlayer = -answerPlayer;
            }
            // Any value other than -1, including 0, shows white.
            if (answerPlayer == -1)
            {
                container["AnswerColor"].Image.color = Color.black;
            }
            else
            {
                container["AnswerColor"].Image.color = Color.white;
            }
        }
    }

    public void UpdateBoard()
    {
        // Builds Size - 1 line items in each direction, for example 18 each for size 19.
        mBoardLineHorizonItemList.InstantiateItemList(mCurKifu.Size - 1);
        mBoardLineVerticalItemList.InstantiateItemList(mCurKifu.Size - 1);
        // A size of 19 in a rect 360 wide gives 360 / 18 = 20 units per step. Drawn stones are
        // cleared here and come back only through UpdateStones, while mCurKifu.Board keeps its
        // entries.
        mGridSize = mStoneRootTrans.rect.width / (mCurKifu.Size - 1);
        mStoneMap.Clear();
        mStoneItemList.Clear(true);
    }

    private void UpdateStones()
    {
        if (mCurKifu != null)
        {
            foreach (string pos in mCurKifu.Board.Keys)
            {
                // Board keys are positions stored as strings by OnBoardMaskClick; they are parsed
                // back to the ints the model uses.
                int position = int.Parse(pos);
                int color = mCurKifu.Board[pos];
                SetStone(position, color);
            }
        }
    }

    /// <summary>
    /// 创建新棋谱
    /// </summary>
    private void OnAddKifuBtnClick()
    {
        SingletonMonoBehaviour<WeiqiModel>.Instance.AddKifu();
        UpdateKifuList();
    }

    private void OnSaveBtnClick()
    {
        SingletonMonoBehaviour<WeiqiModel>.Instance.SaveInfo();
    }

    private void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnOKBtnClick()
    {
        // With no kifu selected, mCurKifu is null and the callback is skipped.
        if (mCurKifu != null)
        {
            mCallback?.Invoke(mCurKifu.ID);
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnSizeInputFieldEndEdit(string content)
    {
        // int.Parse throws on text that is not a whole number, before mCurKifu is touched.
        int newSize = int.Parse(content);
        if (mCurKifu != null)
        {
            mCurKifu.Size = newSize;
            UpdateBoard();
        }
    }

    private void OnKomiInputFieldEndEdit(string content)
    {
        float newKomi = float.Parse(content);
        if (mCurKifu != null)
        {
            mCurKifu.Komi = newKomi;
        }
    }

    private void OnSaveKifuBtnClick()
    {
        // Saves only the loaded kifu; SaveBtn's SaveInfo call is separate.
        SingletonMonoBehaviour<WeiqiModel>.Instance.SaveKifu(mCurKifu);
    }

    private void OnCurrentBlackToggleValueChanged(bool isOn)
    {
        // Checked means black (-1) and unchecked means white (1). The answer list is recolored
        // because its colors depend on the side to move.
        if (isOn)
        {
            mCurrentPlayer = -1;
        }
        else
        {
            mCurrentPlayer = 1;
        }
        if (mCurKifu != null)
        {
            mCurKifu.CurrentPlayer = mCurrentPlayer;
            UpdateAnswerStoneList();
        }
    }

    private void OnBlackToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            mCurOperation = -1;
        }
    }

    private void OnWhiteToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            mCurOperation = 1;
        }
    }

    private void OnEmptyToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            mCurOperation = 0;
        }
    }

    private void OnAutoChangeColorToggleValueChanged(bool isOn)
    {
        mAutoChangeColor = isOn;
    }

    private void OnEditAnswerToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            // Restarts the model's game from the stored kifu, then replays the recorded answer
            // with color 0 and numbers each replayed position 1, 2, 3 and so on.
            SingletonMonoBehaviour<WeiqiModel>.Instance.StartGameFromKifu(mCurKifu.ID);

            for (int i = 0; i < mCurKifu.Answer.Count; i++)
            {
                var pos = mCurKifu.Answer[i];
                SingletonMonoBehaviour<WeiqiModel>.Instance.DoMove(pos, 0);
                SetStoneIdx(pos, i + 1);
            }
        }

        // The flag is set only after the replay, so any Weiqi.DoMove handled during the replay is
        // drawn but not appended to Answer a second time.
        mEditAnswer = isOn;
    }

    private void OnBoardMaskClick(GameObject go, PointerEventData eventData)
    {
        // pressPosition is where the pointer went down, converted into StoneItemList's local
        // space.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(mStoneRootTrans, eventData.pressPosition, null, out Vector2 rectPos);
        Debug.Log("mask click: " + eventData.pressPosition + "---rect pos: " + rectPos);
        int stonePos = GetStonePos(rectPos);
        Debug.Log("stone pos:" + stonePos);

        if (mEditAnswer)
        {
            // Nothing is drawn here; a stone appears and Answer grows only through OnDoMove.
            SingletonMonoBehaviour<WeiqiModel>.Instance.DoMove(stonePos, 0);

        }
        else
        {
            if (mCurOperation == 0)
            {
                // The Board entry is removed only when a drawn stone existed at that position.
                if (RemoveStone(stonePos))
                {
                    mCurKifu.Board.Remove(stonePos.ToString());
                }
            }
            else
            {
                SetStone(stonePos, mCurOperation);
                // Writing by key replaces any earlier color at that position rather than adding a
                // second entry.
                mCurKifu.Board[stonePos.ToString()] = mCurOperation;
            }
        }
    }

    private int GetStonePos(Vector2 rectPos)
    {
        // Adding half a cell before truncating rounds to the nearest line. With mGridSize 20 and x
        // = 31, (31 + 10) / 20 = 2.05, which gives column 2.
        var posX = (int)((rectPos.x + mGridSize / 2f) / mGridSize);
        var posY = (int)((rectPos.y + mGridSize / 2f) / mGridSize);
        return SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosByXY(posX, posY);
    }

    private TransformContainer SetStone(int stonePos, int color)
    {
        var posX = SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosX(stonePos);
        var posY = SingletonMonoBehaviour<WeiqiModel>.Instance.GetPosY(stonePos);
        TransformContainer item;
        // Reusing the mapped item means placing onto an occupied position recolors the stone there
        // instead of stacking a new one.
        if (!mStoneMap.TryGetValue(stonePos, out item))
        {
            var trans = mStoneItemList.InstantiateItem();
            item = mContainer[trans];
        }

        var rectTransform = item.GetComponent<RectTransform>();
        // Uses the same grid step and origin as GetStonePos, so a clicked intersection and its
        // drawn stone line up.
        var localPos = new Vector3(posX * mGridSize, posY * mGridSize);
        rectTransform.anchoredPosition = localPos;
        mStoneMap[stonePos] = item;

        var image = item.Image;
        if (color == -1)
        {
            image.color = Color.black;
        }
        else
        {
            image.color = Color.white;
        }
        // The index label is hidden on every placement; SetStoneIdx shows it again for answer
        // moves.
        item["IndexText"].Active = false;

        return item;
    }

    private void SetStoneIdx(int position, int Idx)
    {
        TransformContainer item;
        // Positions with no drawn stone are skipped.
        if (mStoneMap.TryGetValue(position, out item))
        {
            item["IndexText"].Active = true;
            item["IndexText"].Text.text = Idx.ToString();
        }
    }

    private bool RemoveStone(int stonePos)
    {
        TransformContainer item;
        if (mStoneMap.TryGetValue(stonePos, out item))
        {
            mStoneItemList.RemoveItem(item.transform);
            mStoneMap.Remove(stonePos);
            return true;
        }
        else
        {
            return false;
        }
    }

    private void OnDoMove(int position, int color)
    {
        // Moves from the model are drawn whether or not answer editing is on. Only in answer mode
        // is the position added to Answer and labelled with the new count.
        SetStone(position, color);
        if (mEditAnswer)
        {
            mCurKifu.Answer.Add(position);
            UpdateAnswerStoneList();
            SetStoneIdx(position, mCurKifu.Answer.Count);
        }
    }

    private void OnDoCapture(List<int> captureList)
    {
        for (int i = 0; i < captureList.Count; i++)
        {
            // Only drawn stones are removed; mCurKifu.Board is left as it is.
            RemoveStone(captureList[i]);
        }
    }

    private void UpdateMapEntityList()
    {
        mMapEntityItemlist.Clear(true);
        var mapEntityKifuMap = SingletonMonoBehaviour<WeiqiModel>.Instance.GetMapEntityKifuMap();
        if (mapEntityKifuMap != null)
        {
            foreach (var pairs in mapEntityKifuMap)
            {
                var entityID = pairs.Key;
                var kifuID = pairs.Value;
                var trans = mMapEntityItemlist.InstantiateItem();
                var container = mContainer[trans];
                container["MapEntityIDText"].Text.text = entityID.ToString();
                MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityID);
                if (entityInfo != null)
                {
                    container["MapEntityNameText"].Text.text = entityInfo.GetName();
                }
                else
                {
                    // A fixed label is shown when MapEntityModel has no info for the ID.
                    container["MapEntityNameText"].Text.text = "未指定MapEntity";
                }
                container["KifuIDText"].Text.text = kifuID.ToString();
                // The handler ignores isOn, so switching a row off also selects its entity.
                container["Toggle"].SetToggleOnValueChanged((isOn) =>
                {
                    mCurMapEntityId = entityID;
                });

                container["MapEntityIDBtn"].SetButtonOnClick(() =>
                {
                    Action<string> callback = (selectedEntityID) =>
                    {
                        if (entityID != selectedEntityID)
                        {
                            SingletonMonoBehaviour<WeiqiModel>.Instance.SetMapEntity(selectedEntityID, kifuID);
                            SingletonMonoBehaviour<WeiqiModel>.Instance.RemoveMapEntity(entityID);
                            UpdateMapEntityList();
                        }
                    };
                });
            }
        }
    }

    private void OnAddMapEntityBtnClick()
    {
        SingletonMonoBehaviour<WeiqiModel>.Instance.SetMapEntity("-1", 0);
        UpdateMapEntityList();
    }

    private void OnRemoveMapEntityBtnClick()
    {
        SingletonMonoBehaviour<WeiqiModel>.Instance.RemoveMapEntity(mCurMapEntityId);
        UpdateMapEntityList();
    }
}

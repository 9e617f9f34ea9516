/*
 * Shows every cell of the current battle grid as a toggle placed by its axial coordinates, and
 * returns the chosen cell ID through the callback on confirm. Init builds the toggles once and
 * records them by cell key in ToggleMap, which Show uses to turn on the preselected cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelSelectBattleCell : PanelBase
{
    public ItemList CellList;

    private int CurID;

    private Action<int> Callback;

    private Dictionary<int, Toggle> ToggleMap;

    private const float Radius = 30f;

    private const float Spacing = 5f;

    public override void Init(params object[] args)
    {
        ToggleMap = DictionaryPool<int, Toggle>.Get();
        InitCellList();
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // args[0] is the current cell ID and args[1] the callback; an ID with no toggle falls back
        // to cell key 0.
        CurID = (int)args[0];
        Callback = args[1] as Action<int>;
        if (!ToggleMap.TryGetValue(CurID, out var value))
        {
            CurID = 0;
            value = ToggleMap[0];
        }

        value.SetIsOnWithoutNotify(value: true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
        DictionaryPool<int, Toggle>.Recycle(ToggleMap);
    }

    /// <summary>
    /// Converts axial hex coordinates to a local position. A column step is 30·√3 + 5 ≈ 56.96, and
    /// each row shifts by half that and rises about 48.54. For example, (1, 1) gives about (85.44,
    /// 48.54).
    /// </summary>
    private Vector2 GetTransPos(Vector2Int axialPos)
    {
        int x = axialPos.x;
        int y = axialPos.y;
        float x2 = (30f * Mathf.Sqrt(3f) + 5f) * (float)x + (30f * Mathf.Sqrt(3f) + 5f) * 0.5f * (float)y;
        float y2 = (45f + 5f * Mathf.Sqrt(2f) * 0.5f) * (float)y;
        return new Vector2(x2, y2);
    }

    private void InitCellList()
    {
        CellList.Init(null);
        using Dictionary<int, BattleGridCell>.Enumerator enumerator = BattleManager.Instance.mGrid.CellDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            KeyValuePair<int, BattleGridCell> cell = enumerator.Current;
            Vector2Int axialPos = cell.Value.AxialPos;
            TransformContainer transformContainer = mContainer[CellList.InstantiateItem(-1, active: true)];
            transformContainer.transform.localPosition = GetTransPos(axialPos);
            transformContainer["Text"].TextMeshProUGUI.SetText("{0}", cell.Key);
            // Each loop pass has its own copy of the cell, so every toggle records its own cell
            // ID.
            transformContainer.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (isOn)
                {
                    CurID = cell.Value.ID;
                }
            });
            ToggleMap[cell.Key] = transformContainer.Toggle;
        }
    }

    public override void OnConfirm()
    {
        // Reports CurID whether or not the user changed the selection.
        Callback(CurID);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}

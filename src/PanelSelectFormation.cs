/*
 * Lets the player pick a battle formation of one type and previews its slots on a hex grid. Init
 * builds the cell grid once: two cells for each entry of the battle manager's doubled-coordinate
 * list, the second mirrored across x, and records each cell's container by grid cell ID. Show
 * reads the filter type, the current formation ID and the callback. UpdateFormationList then fills
 * toggles from built-in or mod data and turns one on. Its toggle handler sets CurrentData and
 * repaints the cells through UpdateCellList. OnConfirm passes the selected formation's ID to the
 * callback and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Custom;
using Custom.Distribution;
using System;
using System.Collections.Generic;

public class PanelSelectFormation : PanelBase
{
    public ItemList FormationList;
    public ItemList CellList;
    private BattleFormation CurrentData;
    /// <summary>
    /// Toggle transform instance ID to formation key, rewritten on each list refresh so handlers
    /// bound once always read the formation the toggle now shows.
    /// </summary>
    private Dictionary<int, int> UIIDMap;
    /// <summary>
    /// Grid cell ID to its preview container, filled once in InitCellList and read by
    /// UpdateCellList.
    /// </summary>
    private Dictionary<int, TransformContainer> UIContainerMap;
    private Action<int> Callback;
    private int FilterType;
    /// <summary>
    /// Hex radius and gap in local UI units, used only by GetTransPos.
    /// </summary>
    private const float Radius = 30;
    private const float Spacing = 5;

    public override void Init(params object[] args)
    {
        UIIDMap = DictionaryPool<int, int>.Get();
        UIContainerMap = DictionaryPool<int, TransformContainer>.Get();
        InitCellList();
        FormationList.Init();
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        FilterType = (int)args[0];
        var curFormationid = (int)args[1];
        Callback = args[2] as Action<int>;
        CurrentData = SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(ModManager.CurModID, curFormationid);
        // A preselected formation of another type is dropped, so the list falls back to its first
        // entry.
        if (CurrentData != null && CurrentData.Type != FilterType)
        {
            CurrentData = null;
        }

        UpdateFormationList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIIDMap);
        DictionaryPool<int, TransformContainer>.Recycle(UIContainerMap);
    }

    /// <summary>
    /// Converts axial hex coordinates (q, r) to a local position for pointy-top hexes: each q adds
    /// Radius*sqrt(3)+Spacing in x, each r adds half that in x plus 1.5*Radius+Spacing*sqrt(2)/2 in
    /// y. Example: (1, 0) gives about (56.96, 0), and (0, 1) gives about (28.48, 48.54).
    /// </summary>
    private Vector2 GetTransPos(Vector2Int axialPos)
    {
        int q = axialPos.x;
        int r = axialPos.y;
        float pos_x = (Radius * Mathf.Sqrt(3) + Spacing) * q + (Radius * Mathf.Sqrt(3) + Spacing) * 0.5f * r;
        float pos_y = (Radius * 1.5f + Spacing * Mathf.Sqrt(2) * 0.5f) * r;
        return new Vector2(pos_x, pos_y);
    }

    private void InitCellList()
    {
        CellList.Init();
        // Each position yields two cells in order, at list indexes 2i and 2i+1; UpdateCellList
        // relies on this pairing to reset both.
        foreach (var item in BattleManager.Instance.mEntityDoublePosList)
        {
            Vector2Int axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(item);
            var container = mContainer[CellList.InstantiateItem(-1, true)];
            container.transform.localPosition = GetTransPos(axialPos);
            // A cell absent from the grid still gets a container but no map entry, so no formation
            // can ever highlight it.
            if (BattleManager.Instance.mGrid.TryGetCell(axialPos, out BattleGridCell cell))
            {
                UIContainerMap[cell.ID] = container;
            }

            // Mirror of the same position, with x negated in doubled coordinates.
            axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(new Vector2Int(-item.x, item.y));
            container = mContainer[CellList.InstantiateItem(-1, true)];
            container.transform.localPosition = GetTransPos(axialPos);
            if (BattleManager.Instance.mGrid.TryGetCell(axialPos, out cell))
            {
                UIContainerMap[cell.ID] = container;
            }
        }
    }

    private void UpdateFormationList()
    {
        // Switch-off is allowed while toggles are cleared and one is re-selected, then disabled at
        // the end so one toggle stays on from then on.
        mContainer[FormationList.transform].ToggleGroup.allowSwitchOff = true;
        Toggle firstToggle = null;
        int index = 0;

        // Mod ID 0 reads built-in formation data; any other ID reads that mod's map, and the list
        // stays empty when the mod has no battle data.
        if (ModManager.CurModID == 0)
        {
            // 内置数据
            if (SingletonMonoBehaviour<BattleModel>.Instance.mGameData.BattleFormationMap != null)
            {
                foreach (var item in SingletonMonoBehaviour<BattleModel>.Instance.mGameData.BattleFormationMap)
                {
                    if (item.Value.Type != FilterType)
                    {
                        continue;
                    }

                    // index counts only formations that match FilterType, so toggles stay packed
                    // from 0.
                    var container = mContainer[FormationList.GetOrCreateItem(index++, true)];
                    var instanceID = container.transform.GetInstanceID();
                    container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", item.Key.ToString(), item.Value.Name);
                    // Remembers the incoming formation's toggle so it can be selected after the
                    // loop.
                    if (CurrentData != null && CurrentData.ID == item.Value.ID)
                    {
                        firstToggle = container.Toggle;
                    }

                    // Cleared without notify so no handler fires while the list is being rebuilt.
                    container.Toggle.SetIsOnWithoutNotify(false);
                    // The handler is bound once per toggle and looks the formation key up at fire
                    // time.
                    if (!UIIDMap.ContainsKey(instanceID))
                    {
                        container.SetToggleOnValueChanged(isOn =>
                        {
                            if (UIIDMap.TryGetValue(instanceID, out int intID))
                            {
                                CurrentData = SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(ModManager.CurModID, intID);
                                UpdateCellList();
                            }
                        });
                    }
                    UIIDMap[instanceID] = item.Key;
                }
            }
        }
        else
        {
            // mod数据
            if (SingletonMonoBehaviour<BattleModel>.Instance.ModBattleDataMap.TryGetValue(ModManager.CurModID, out var modBattleData))
            {
                foreach (var item in modBattleData.BattleFormationMap)
                {
                    if (item.Value.Type != FilterType)
                    {
                        continue;
                    }

                    // Mirrors the built-in branch, reading formations from this mod's map instead.
                    var container = mContainer[FormationList.GetOrCreateItem(index++, true)];
                    var instanceID = container.transform.GetInstanceID();
                    container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", item.Key.ToString(), item.Value.Name);
                    if (CurrentData != null && CurrentData.ID == item.Value.ID)
                    {
                        firstToggle = container.Toggle;
                    }

                    container.Toggle.SetIsOnWithoutNotify(false);
                    if (!UIIDMap.ContainsKey(instanceID))
                    {
                        container.SetToggleOnValueChanged(isOn =>
                        {
                            if (UIIDMap.TryGetValue(instanceID, out int intID))
                            {
                                CurrentData = SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(ModManager.CurModID, intID);
                                UpdateCellList();
                            }
                        });
                    }
                    UIIDMap[instanceID] = item.Key;
                }
            }
        }

        // Drops toggles beyond the number of matching formations.
        FormationList.TrimItem(index);

        // The toggle is set without notify and its event is then fired by hand, so CurrentData and
        // the cells update even when the toggle was already on. Otherwise the first row is used,
        // and with no rows the cells are just reset.
        if (firstToggle != null)
        {
            firstToggle.SetIsOnWithoutNotify(true);
            firstToggle.onValueChanged.Invoke(true);
        }
        else if (FormationList.Count > 0)
        {
            mContainer[FormationList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[FormationList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
        else
        {
            UpdateCellList();
        }

        mContainer[FormationList.transform].ToggleGroup.allowSwitchOff = false;
    }

    /// <summary>
    /// Resets every cell to translucent grey with no text, then paints each slot of CurrentData
    /// green with its order number. Numbers advance only for slots found in the grid and the map,
    /// so slots A, missing, C are labelled 0 and 1.
    /// </summary>
    private void UpdateCellList()
    {
        for (int i = 0; i < BattleManager.Instance.mEntityDoublePosList.Count; i++)
        {
            var container = mContainer[CellList.GetItem(i * 2)];
            container["Text"].TextMeshProUGUI.text = string.Empty;
            container.Image.color = new Color(0.75f, 0.75f, 0.75f, 0.5f);

            container = mContainer[CellList.GetItem(1 + i * 2)];
            container["Text"].TextMeshProUGUI.text = string.Empty;
            container.Image.color = new Color(0.75f, 0.75f, 0.75f, 0.5f);
        }

        if (CurrentData != null)
        {
            int index = 0;
            foreach (var axialPos in CurrentData.PosList)
            {
                if (BattleManager.Instance.mGrid.TryGetCell(axialPos, out BattleGridCell cell)
                    && UIContainerMap.TryGetValue(cell.ID, out var container))
                {
                    container["Text"].TextMeshProUGUI.SetText("{0}", index);
                    container.Image.color = new Color(0f, 1f, 0f, 0.5f);
                    index++;
                }
            }
        }
    }

    /// <summary>
    /// With nothing selected, the panel closes without calling back.
    /// </summary>
    public override void OnConfirm()
    {
        if (CurrentData != null)
        {
            Callback.Invoke(CurrentData.ID);
        }

        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}

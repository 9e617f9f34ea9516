/*
 * Edits battle formations inside the battle scene; each formation is a name, a team side and an
 * ordered list of axial grid positions. Init wires the editor buttons, the input fields, the side
 * toggles and two dispatcher events, and Show then rebuilds the formation list, whose toggles load
 * the chosen formation into CurrentData and redraw it through ShowCurrentData and UpdatePosList.
 * Moving one position takes two steps: "EditorFormation.StartEditState" records EditingIndex and
 * locks the panel, and "EditorFormation.ExchangePos" or OnCancel ends the edit. Which formation
 * map is used depends on ModManager.CurModID: 0 reads the base game data, and any other id reads
 * that mod's entry in ModBattleDataMap. Update moves each numbered position label onto its grid
 * cell every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ExcelDataReader;
using UnityEngine.Events;
using Custom.Distribution;

public class PanelEditorFormation : PanelBase
{
    public EditorPanel EditorPanel;

    public TMP_InputField NameInput;
    public TMP_InputField AmountInput;

    public ItemList FormationList;
    public ItemList PosList;

    public Toggle ToggleEnemy;
    public Toggle TogglePlayer;

    /// <summary>
    /// The formation being edited. A formation toggle's handler sets it, and Show and a confirmed
    /// delete reset it to null.
    /// </summary>
    private BattleFormation CurrentData;

    /// <summary>
    /// Maps a list item's transform instance ID to the config key of the formation it currently
    /// shows. Each reused item registers its toggle handler only once, and the handler reads this
    /// map to learn which formation to load.
    /// </summary>
    private Dictionary<int, int> UIIDMap;

    /// <summary>
    /// True from StartEditState until ExchangePos or OnCancel ends the edit. OnCancel reads it to
    /// decide whether Esc aborts the edit or leaves the panel.
    /// </summary>
    private bool Editing = false;
    /// <summary>
    /// Index in CurrentData.PosList of the slot being moved. It is taken from the edited cell's
    /// PosIndex and set to -1 once the edit ends.
    /// </summary>
    private int EditingIndex;

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);

        EditorPanel.CreateButton("添加", OnNewBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteBtn);

        // Pooled dictionary, handed back in UnInit.
        UIIDMap = DictionaryPool<int, int>.Get();

        PosList.Init();
        FormationList.Init();

        NameInput.onEndEdit.AddListener(delegate (string value)
        {
            if (NameInput.wasCanceled)
            {
                // 此处为false则按Esc键不会关闭界面
                GameTempValue.CanCancel = false;
            }

            // The name is stored even when the edit was cancelled. Only the first list item whose
            // toggle is on gets its label rewritten, as "ID-name", for example "3-Vanguard".
            CurrentData.Name = value;
            for (int i = 0; i < FormationList.Count; i++)
            {
                TransformContainer container = mContainer[FormationList.GetItem(i)];
                if (container.Toggle.isOn)
                {
                    container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}-{1}", CurrentData.ID.ToString(), value);
                    return;
                }
            }
        });

        AmountInput.onEndEdit.AddListener(delegate (string value)
        {
            if (AmountInput.wasCanceled)
            {
                // 此处为false则按Esc键不会关闭界面
                GameTempValue.CanCancel = false;
            }

            int amount;
            // TryParse leaves amount at 0 on non-numeric text, so "abc" becomes 0. The clamp maps
            // "55" to 40 and "-3" to 0, and the field is rewritten to show the clamped value.
            int.TryParse(value, out amount);
            amount = Mathf.Clamp(amount, 0, 40);
            AmountInput.text = amount.ToString();

            if (amount < CurrentData.PosList.Count)
            {
                // 数量减少
                int removeCount = CurrentData.PosList.Count - amount;
                // Slots are removed from the end, so the remaining slots keep their indices and
                // their numbered labels.
                for (int i = 0; i < removeCount; i++)
                {
                    CurrentData.PosList.RemoveAt(CurrentData.PosList.Count - 1);
                }
            }
            else
            {
                // 数量增加
                int addCount = amount - CurrentData.PosList.Count;

                // An equal amount also reaches this branch, but with addCount 0 nothing is added.
                using (ListPool<BattleGridCell>.Block(out List<BattleGridCell> selectableCelsl))
                {
                    // The candidate cells come from mEntityDoublePosList in doubled coordinates.
                    // They are used as-is for the enemy side and with x negated for the player
                    // side, and only cells whose PosIndex is -1 are kept.
                    foreach (var pos in BattleManager.Instance.mEntityDoublePosList)
                    {
                        Vector2Int axialPos;
                        if (CurrentData.Type == (int)BattleTeam.TEAM_ENEMY)
                        {
                            axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(pos);
                        }
                        else
                        {
                            axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(new Vector2Int(-pos.x, pos.y));
                        }

                        BattleGridCell cell;
                        if (BattleManager.Instance.mGrid.TryGetCell(axialPos, out cell) && cell.PosIndex == -1)
                        {
                            selectableCelsl.Add(cell);
                        }
                    }
                    // New slots take the first addCount candidates, in mEntityDoublePosList order.
                    for (int i = 0; i < addCount; i++)
                    {
                        CurrentData.PosList.Add(selectableCelsl[i].AxialPos);
                    }
                }
            }

            // Rebuilds the labels and pushes the new slot list to the grid.
            UpdatePosList();
        });

        // Turning a side on mirrors every slot's doubled x coordinate, so doubled (4,2) becomes
        // (-4,2) and the formation moves to the other half. A toggle turning off does nothing
        // here. ShowCurrentData sets these toggles without notify, so loading a formation never
        // mirrors it.
        ToggleEnemy.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (isOn)
            {
                CurrentData.Type = (int)BattleTeam.TEAM_ENEMY;
                for (int i = 0; i < CurrentData.PosList.Count; i++)
                {
                    var doublePos = BattleManager.Instance.mGrid.Axial2DoubledCoord(CurrentData.PosList[i]);
                    CurrentData.PosList[i] = BattleManager.Instance.mGrid.DoubledCoord2Axial(new Vector2Int(-doublePos.x, doublePos.y));
                }
                UpdatePosList();
            }
        });

        // Same mirror as the enemy toggle. Each side switch flips the positions exactly once.
        TogglePlayer.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (isOn)
            {
                CurrentData.Type = (int)BattleTeam.TEAM_PLAYER;
                for (int i = 0; i < CurrentData.PosList.Count; i++)
                {
                    var doublePos = BattleManager.Instance.mGrid.Axial2DoubledCoord(CurrentData.PosList[i]);
                    CurrentData.PosList[i] = BattleManager.Instance.mGrid.DoubledCoord2Axial(new Vector2Int(-doublePos.x, doublePos.y));
                }
                UpdatePosList();
            }
        });
        // StartEditState and ExchangePos run only when these events are raised; UnInit removes
        // both listeners.
        EventDispatcher.AddListener<BattleGridCell>("EditorFormation.StartEditState", StartEditState);
        EventDispatcher.AddListener<int, Vector2Int>("EditorFormation.ExchangePos", ExchangePos);
    }

    public override void Show(params object[] args)
    {
        // Enables the RTS camera, resets its zoom and position, and widens its left limit to -18.
        // Hide restores a symmetric limit of -limitXMax.
        BattleManager.Instance.mRTSCamera.enabled = true;
        BattleManager.Instance.mRTSCamera.zoomPos = 1f;
        BattleManager.Instance.SceneCamera.transform.position = new Vector3(0,0,-10);
        BattleManager.Instance.mRTSCamera.limitXMin = -18;
        // With CurrentData null, UpdateFormationList finds no match by ID and selects the first
        // formation.
        Editing = false;
        CurrentData = null;

        UpdateFormationList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        BattleManager.Instance.mRTSCamera.enabled = false;
        // Leaves the grid through RestState so cell markings from editing do not persist.
        BattleManager.Instance.mGrid.RestState();
        BattleManager.Instance.mRTSCamera.limitXMin = -BattleManager.Instance.mRTSCamera.limitXMax;
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIIDMap);
        EventDispatcher.RemoveListener<BattleGridCell>("EditorFormation.StartEditState", StartEditState);
        EventDispatcher.RemoveListener<int, Vector2Int>("EditorFormation.ExchangePos", ExchangePos);
    }

    /// <summary>
    /// Creates one label per slot, numbered from 0, then tells the grid the slot positions through
    /// SetCellPosIndex. The label count then equals CurrentData.PosList.Count, and Update relies on
    /// that when it indexes both lists with the same i. With no formation the list stays empty.
    /// </summary>
    private void UpdatePosList()
    {
        PosList.Clear();

        if (CurrentData == null)
        {
            return;
        }

        int index = 0;
        foreach (var pos in CurrentData.PosList)
        {
            TransformContainer container = mContainer[PosList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.SetText("{0}", index++);
        }

        BattleManager.Instance.mGrid.SetCellPosIndex(CurrentData.PosList);
    }

    /// <summary>
    /// Fills list items by index with the formations of the current mod, selects the previously
    /// current formation by ID or else the first item, and clears the editor when there are no
    /// formations at all.
    /// </summary>
    private void UpdateFormationList()
    {
        // 因为默认的Toggle是不允许全关闭的，需要去掉Toggle的不允许全关闭属性
        mContainer[FormationList.transform].ToggleGroup.allowSwitchOff = true;
        // Holds the toggle of the formation whose ID matches CurrentData, so the selection
        // survives an add.
        Toggle firstToggle = null;

        int index = 0;
        if (ModManager.CurModID == 0)
        {
            if (BattleModel.Instance.mGameData.BattleFormationMap != null)
            {
                foreach (var item in BattleModel.Instance.mGameData.BattleFormationMap)
                {
                    TransformContainer container = mContainer[FormationList.GetOrCreateItem(index++)];
                    int uiInstanceID = container.transform.GetInstanceID();
                    container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}-{1}", item.Key.ToString(), item.Value.Name);
                    if (CurrentData != null && CurrentData.ID == item.Value.ID)
                    {
                        firstToggle = container.Toggle;
                    }
                    // All toggles are cleared without events; allowSwitchOff, set just above, lets
                    // them all be off at once.
                    container.Toggle.SetIsOnWithoutNotify(false);

                    // 如果没有添加过UI事件，才添加UI事件监听（用于通过UI的ID查找配置表的ID）
                    if (!UIIDMap.ContainsKey(uiInstanceID))
                    {
                        // The handler does not check isOn, so it also runs when an item's toggle
                        // turns off.
                        container.SetToggleOnValueChanged((isOn) =>
                        {
                            if (UIIDMap.TryGetValue(uiInstanceID, out int cfgID))
                            {
                                // GetFormation uses CurModID as it is at click time.
                                CurrentData = BattleModel.Instance.GetFormation((Custom.Distribution.ModManager.CurModID), cfgID);
                                ShowCurrentData();
                            }
                        });
                    }

                    // 键为UI的ID，值为配置表的ID
                    UIIDMap[uiInstanceID] = item.Key;
                }
            }
        } else 
        {
            // If the current mod has no entry in ModBattleDataMap, index stays 0 and the list ends
            // up empty.
            if (BattleModel.Instance.ModBattleDataMap.TryGetValue(ModManager.CurModID, out ModBattleData battleDatas)) 
            {
                foreach (var item in battleDatas.BattleFormationMap)
                {
                    TransformContainer container = mContainer[FormationList.GetOrCreateItem(index++)];
                    int uiInstanceID = container.transform.GetInstanceID();
                    container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}-{1}", item.Key.ToString(), item.Value.Name);
                    if (CurrentData != null && CurrentData.ID == item.Value.ID)
                    {
                        firstToggle = container.Toggle;
                    }
                    container.Toggle.SetIsOnWithoutNotify(false);
                    // 如果没有添加过UI事件，才添加UI事件监听（用于通过UI的ID查找配置表的ID）
                    if (!UIIDMap.ContainsKey(uiInstanceID))
                    {
                        container.SetToggleOnValueChanged((isOn) =>
                        {
                            if (UIIDMap.TryGetValue(uiInstanceID, out int cfgID))
                            {
                                CurrentData = BattleModel.Instance.GetFormation(Custom.Distribution.ModManager.CurModID, cfgID);
                                ShowCurrentData();
                            }
                        });
                    }

                    // 键为UI的ID，值为配置表的ID
                    UIIDMap[uiInstanceID] = item.Key;
                }
            }
        }        

        // Here index equals the number of formations just shown.
        FormationList.TrimItem(index);

        // The edit fields are locked while there is no formation to edit.
        AmountInput.interactable = FormationList.Count > 0;
        NameInput.interactable = FormationList.Count > 0;
        ToggleEnemy.interactable = FormationList.Count > 0;
        TogglePlayer.interactable = FormationList.Count > 0;

        if (firstToggle != null)
        {
            // The toggle is set on silently and its handler invoked directly, so the formation
            // loads through the same handler a click uses.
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
            // 清空所有数据
            AmountInput.text = string.Empty;
            // With no formations left, the name, the slot labels and the grid state are all
            // cleared.
            NameInput.text = string.Empty;
            PosList.Clear();
            BattleManager.Instance.mGrid.RestState();
        }
        // Restores the group rule that one toggle must stay on.
        mContainer[FormationList.transform].ToggleGroup.allowSwitchOff = false;
    }

    /// <summary>
    /// Copies CurrentData into the fields. Any type other than enemy shows as player.
    /// </summary>
    private void ShowCurrentData()
    {
        NameInput.text = CurrentData.Name;
        AmountInput.text = CurrentData.PosList.Count.ToString();
        ToggleEnemy.SetIsOnWithoutNotify(CurrentData.Type == (int)BattleTeam.TEAM_ENEMY);
        TogglePlayer.SetIsOnWithoutNotify(CurrentData.Type != (int)BattleTeam.TEAM_ENEMY);

        UpdatePosList();
    }

    /// <summary>
    /// CurrentData is unchanged, so the rebuilt list keeps the same formation selected.
    /// </summary>
    private void OnNewBtn() 
    {
        BattleModel.Instance.AddFormation(Custom.Distribution.ModManager.CurModID);
        UpdateFormationList();
    }

    private void OnDeleteBtn() 
    {
        // Without a loaded formation there is nothing to delete.
        if (CurrentData == null)
        {
            return;
        }

        // Runs after the prompt closes. On confirm, it removes CurrentData.ID from the current
        // mod's map, and the null CurrentData makes the rebuild select the first remaining
        // formation. OnSaveBtn is the only place here that calls SaveInfo.
        Action<bool> cb = (confirm) =>
        {
            if (confirm) 
            {
                if (Custom.Distribution.ModManager.CurModID == 0)
                {
                    BattleModel.Instance.mGameData.BattleFormationMap.Remove(CurrentData.ID);

                }
                else
                {
                    if (BattleModel.Instance.ModBattleDataMap.TryGetValue(Custom.Distribution.ModManager.CurModID, out var battleDatas)) 
                    {
                        battleDatas.BattleFormationMap.Remove(CurrentData.ID);
                    }
                }

                CurrentData = null;
                UpdateFormationList();
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Confirm | PromptButton.Cancel, Content = "是否确定删除？", Callback = cb });
    }

    private void OnSaveBtn() 
    {
        BattleModel.Instance.SaveInfo(Custom.Distribution.ModManager.CurModID);
    }

    /// <summary>
    /// Marks every entity slot cell on the current side as Selectable and the clicked cell as
    /// Editing. It then disables the panel's CanvasGroup so other controls do not respond mid-edit,
    /// and records the cell's PosIndex as the slot being moved.
    /// </summary>
    private void StartEditState(BattleGridCell editingCell) 
    {
        foreach (var pos in BattleManager.Instance.mEntityDoublePosList)
        {
            Vector2Int axialPos;
            if (CurrentData.Type == (int)BattleTeam.TEAM_ENEMY)
            {
                axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(pos);
            }
            else
            {
                axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(new Vector2Int(-pos.x, pos.y));
            }

            BattleGridCell cell;
            if (BattleManager.Instance.mGrid.TryGetCell(axialPos, out cell)) 
            {
                cell.SetState(BattleGridCellState.Selectable);
            }
        }
        editingCell.SetState(BattleGridCellState.Editing);
        Editing = true;
        mContainer.CanvasGroup.interactable = false;
        EditingIndex = editingCell.PosIndex;
    }

    /// <summary>
    /// A targetIndex of -1 means the target cell holds no slot, so the edited slot moves to
    /// targetPos. Otherwise the two slots swap; for example, EditingIndex 2 and targetIndex 5
    /// exchange their positions. The edit state is then cleared and the panel unlocked.
    /// </summary>
    private void ExchangePos(int targetIndex, Vector2Int targetPos)
    {
        if (targetIndex != -1) 
        {
            Vector2Int temp = CurrentData.PosList[EditingIndex];
            Vector2Int temp2 = CurrentData.PosList[targetIndex];
            CurrentData.PosList[EditingIndex] = temp2;
            CurrentData.PosList[targetIndex] = temp;
        }
        else
        {
            CurrentData.PosList[EditingIndex] = targetPos;
        }
        
        UpdatePosList();
        EditingIndex = -1;
        Editing = false;
        mContainer.CanvasGroup.interactable = true;
        BattleManager.Instance.mGrid.SetCellPosIndex(CurrentData.PosList);

    }

    /// <summary>
    /// Each frame, every label is placed over its slot's cell. The cell's world position goes
    /// through SceneCamera to screen space, then to canvas-local space with a null camera.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        for (int i = 0; i < PosList.Count; i++)
        {
            Vector2Int axialPos = CurrentData.PosList[i];
            TransformContainer container = mContainer[PosList.GetItem(i)];

            BattleGridCell cell;
            if (BattleManager.Instance.mGrid.TryGetCell(axialPos, out cell))
            {
                Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(BattleManager.Instance.SceneCamera, cell.transform.position);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(UILayer.canvas.transform as RectTransform, screenPos, null, out Vector2 localPos);
                container.rectTransform.localPosition = localPos;
            }
            else
            {
                // A slot whose cell is not in the grid has its label placed at local zero.
                container.rectTransform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Passed to EditorPanel.Init. During an edit, cancel leaves PosList untouched and redraws the
    /// cells through SetCellPosIndex. Otherwise it returns to EditorMain for the base game or to
    /// the mod editor, then closes this panel.
    /// </summary>
    public override void OnCancel()
    {
        if (Editing)
        {
            EditingIndex = -1;
            Editing = false;
            mContainer.CanvasGroup.interactable = true;
            BattleManager.Instance.mGrid.SetCellPosIndex(CurrentData.PosList);
        }
        else
        {
            
            if (Custom.Distribution.ModManager.CurModID == 0)
            {
                UIManager.Instance.OpenUnique(PanelEnum.EditorMain);
            }
            else
            {
                PanelBase modEditor = UIManager.Instance.GetUniquePanel(PanelEnum.ModEditor);
                UIManager.Instance.ShowPanel(modEditor, true);
            }

            UIManager.Instance.Close(this);
        }
    }
}

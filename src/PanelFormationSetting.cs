/*
 * Lets the player place their characters on hex cells before a battle. Init makes one cell view
 * per grid cell from BattleManager's grid, and adds buttons only to the player-side cells, found
 * by negating x of each position in mEntityDoublePosList. Show draws enemies in red with their
 * names and the player's characters in green. A click on an occupied player cell starts editing,
 * and the next click swaps the two positions in the user data position list or moves the character
 * to an empty cell, then redraws. Traveler positions are used outside Invade battles and defender
 * positions in them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PanelFormationSetting : PanelBase
{
    public ItemList CellList;
    
    /// <summary>
    /// Grid cell ID to its cell view, filled once in InitCellList.
    /// </summary>
    Dictionary<int, TransformContainer> CellUIMap;
    /// <summary>
    /// Grid cell ID to its index in the current position list; rebuilt on every
    /// UpdatePlayerPosList.
    /// </summary>
    Dictionary<int, int> CellIndexMap;
    /// <summary>
    /// Cell view Transform instance ID to grid cell ID, used by the click handlers to find their
    /// cell.
    /// </summary>
    Dictionary<int, int> CellIDMap;
    /// <summary>
    /// Characters placed on the field; the character at index i stands on position i of the
    /// position list.
    /// </summary>
    List<int> PlayerChrIDList;
    /// <summary>
    /// True between the click that selects a character and the click that places it.
    /// </summary>
    private bool Editing;
    private int SelectedCellID;
    
    /// <summary>
    /// Radius and Spacing set the hex size and gap used by GetTransPos.
    /// </summary>
    private const float Radius = 45.0f;
    private const float Spacing = 5.0f;
    /// <summary>
    /// Green marks player cells and edit targets, red enemies, yellow the selected cell, grey idle
    /// cells.
    /// </summary>
    private Color green = new Color(0, 1, 0, 0.5f);
    private Color red = new Color(1, 0, 0, 0.5f);
    private Color yellow = new Color(1, 1, 0, 1);
    private Color grey = new Color(0.75f, 0.75f, 0.75f, 0.25f);

    public override void Init(params object[] args)
    {
        CellUIMap = DictionaryPool<int, TransformContainer>.Get();
        CellIndexMap = DictionaryPool<int, int>.Get();
        CellIDMap = DictionaryPool<int, int>.Get();
        PlayerChrIDList = ListPool<int>.Get();
        // Needs the pooled maps taken just above, since InitCellList fills CellUIMap and
        // CellIDMap.
        InitCellList();
        mContainer["root/ConfirmBtn"].SetButtonOnClick(OnConfirm);
    }

    public override void Show(params object[] args)
    {
        Editing = false;
        // Enemy positions are updated before ShowEnemyPosList reads them.
        BattleManager.Instance.UpdateEnemyPositions();
        ShowEnemyPosList();
        UpdatePlayerPosList();
    }
    
    public override void Refresh(params object[] args){ }

    public override void Hide(){ }
    public override void UnInit()
    {
        DictionaryPool<int, TransformContainer>.Recycle(CellUIMap);
        DictionaryPool<int, int>.Recycle(CellIndexMap);
        DictionaryPool<int, int>.Recycle(CellIDMap);
        ListPool<int>.Recycle(PlayerChrIDList);
    }
    

    private void InitCellList()
    {
        CellList.Init();
        //战场区域初始化
        foreach (var keyValuePair in BattleManager.Instance.mGrid.CellDict)
        {
            TransformContainer trans = mContainer[CellList.InstantiateItem()];
            trans.transform.localPosition = GetTransPos(keyValuePair.Value.AxialPos);
            CellUIMap[keyValuePair.Key] = trans;
            CellIDMap[trans.transform.GetInstanceID()] = keyValuePair.Key;
        }

        foreach (var pos in BattleManager.Instance.mEntityDoublePosList)
        {
            // Mirrors an enemy-side doubled coordinate to the player side, e.g. (4, 2) becomes
            // (-4, 2).
            var targetPos = new Vector2Int(-pos.x, pos.y);
            var axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(targetPos);
            var trans = CellUIMap[BattleManager.Instance.mGrid.GetCellID(axialPos)];
            // Transition None keeps the cell's Image color as set by this panel, and navigation
            // None keeps these buttons out of keyboard and pad navigation.
            Button btn = trans.transform.gameObject.AddComponent<Button>();
            btn.transition = Selectable.Transition.None;
            btn.navigation = new Navigation { mode = Navigation.Mode.None };
            var insID = trans.transform.GetInstanceID();
            
            btn.onClick.AddListener(() =>
            {
                if (!Editing)
                {
                    // Editing starts only on a cell that has a position index with a character on
                    // it; empty cells and positions beyond the character count are ignored.
                    if (CellIDMap.TryGetValue(insID, out var cellID) && CellIndexMap.TryGetValue(cellID, out var index) &&
                        PlayerChrIDList.Count > index)
                    {
                        Editing = true;
                        SetCellsColor(green);
                        SelectedCellID = cellID;
                        var image = CellUIMap[cellID];
                        image.Image.color = yellow;
                    }
                }
                else
                {
                    Editing = false;
                    if (CellIDMap.TryGetValue(insID, out var newCellID))
                    {
                        // -1 marks a target cell that has no entry in the position list.
                        if(!CellIndexMap.TryGetValue(newCellID, out var newIndex))
                        {
                            newIndex = -1;
                        }
                        // Example: selecting the cell of index 0 and then that of index 2 swaps
                        // their coordinates, so the two characters trade cells; clicking the
                        // selected cell again swaps an index with itself and changes nothing.
                        var lastIndex = CellIndexMap[SelectedCellID];
                        if (BattleManager.Instance.GetBattleType() != BattleType.Invade)
                        {
                            if (newIndex != -1)
                            {
                                var lastPos = BattleModel.Instance.mUserData.TravelerPosList[lastIndex];
                                var newPos = BattleModel.Instance.mUserData.TravelerPosList[newIndex];
                                BattleModel.Instance.mUserData.TravelerPosList[lastIndex] = newPos;
                                BattleModel.Instance.mUserData.TravelerPosList[newIndex] = lastPos;
                            }
                            else
                            {
                                // An empty target cell receives the selected character by writing
                                // that cell's axial position at its index.
                                if (BattleManager.Instance.mGrid.TryGetCell(newCellID, out var newCell))
                                {
                                    BattleModel.Instance.mUserData.TravelerPosList[lastIndex] = newCell.AxialPos;
                                }
                            }
                        }
                        else
                        {
                            if (newIndex != -1)
                            {
                                var lastPos = BattleModel.Instance.mUserData.DefenderPosList[lastIndex];
                                var newPos = BattleModel.Instance.mUserData.DefenderPosList[newIndex];
                                BattleModel.Instance.mUserData.DefenderPosList[lastIndex] = newPos;
                                BattleModel.Instance.mUserData.DefenderPosList[newIndex] = lastPos;
                            }
                            else
                            {
                                if (BattleManager.Instance.mGrid.TryGetCell(newCellID, out var newCell))
                                {
                                    BattleModel.Instance.mUserData.DefenderPosList[lastIndex] = newCell.AxialPos;
                                }
                            }
                        }
                    }
                    // Redraws from the edited list, which also replaces the green and yellow of
                    // edit mode.
                    UpdatePlayerPosList();
                }
            });
        }
    }

    /// <summary>
    /// Example: axial (1, 0) gives x ≈ 82.94, y = 0, and (0, 1) gives x ≈ 41.47, y ≈ 71.04.
    /// </summary>
    private Vector2 GetTransPos(Vector2Int axialPos)
    {
        int q = axialPos.x;
        int r = axialPos.y;
        // 计算实际际中的位置
        float x = (Radius * Mathf.Sqrt(3) + Spacing) * q + (Radius * Mathf.Sqrt(3) + Spacing) * 0.5f * r;
        float y = (67.5f + Spacing * Mathf.Sqrt(2) * 0.5f) * r;

        return new Vector2(x, y);
    }

    void ShowEnemyPosList()
    {
        // Enemy-side cells are used without mirroring and reset to grey before enemies are marked.
        foreach (var pos in BattleManager.Instance.mEntityDoublePosList)
        {
            var axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(pos);
            var trans = CellUIMap[BattleManager.Instance.mGrid.GetCellID(axialPos)];
            trans["Text"].TextMeshProUGUI.text = string.Empty;
            trans.Image.color = grey;
        }
        var enemyList = BattleManager.Instance.GetBattleEnemies();
        for (var i = 0; i < enemyList.Count; i++)
        {
            var enemy = CharacterModel.Instance.GetChrByID(enemyList[i]);
            // Each enemy is drawn on the cell that GetNextGridPos returns for it.
            var nextPos = BattleManager.Instance.GetNextGridPos(1, enemy.ID);
            var trans = CellUIMap[BattleManager.Instance.mGrid.GetCellID(nextPos)];
            trans.Image.color = red;
            trans["Text"].TextMeshProUGUI.text = enemy.GetName();
        }
    }

    private void UpdatePlayerPosList()
    {
        CellIndexMap.Clear();
        PlayerChrIDList.Clear();
        
        foreach (var pos in BattleManager.Instance.mEntityDoublePosList)
        {
            var targetPos = new Vector2Int(-pos.x, pos.y);
            var axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(targetPos);
            var trans = CellUIMap[BattleManager.Instance.mGrid.GetCellID(axialPos)];
            trans["Text"].TextMeshProUGUI.text = string.Empty;
            trans.Image.color = grey;
        }
        // At most 5 characters outside Invade battles and 15 in them; only characters for which
        // IsJoinedSchool is true are counted, in GetBattlePlayers order.
        var maxAmount = BattleManager.Instance.GetBattleType() != BattleType.Invade ? 5 : 15;
        var battlePlayers = BattleManager.Instance.GetBattlePlayers();
        foreach (var id in battlePlayers)
        {
            var chr = CharacterModel.Instance.GetChrByID(id);
            if (chr.IsJoinedSchool())
            {
                PlayerChrIDList.Add(id);
                if (PlayerChrIDList.Count == maxAmount) break;
            }
        }
        List<Vector2Int> PosList;
        if (BattleManager.Instance.GetBattleType() != BattleType.Invade)
        {
            PosList = BattleModel.Instance.mUserData.TravelerPosList;
        }
        else
        {
            PosList = BattleModel.Instance.mUserData.DefenderPosList;
        }

        // Every position gets an index even when no character is on it, so such cells stay grey
        // yet can still be targets of a swap.
        for (var index = 0; index < PosList.Count; index++)
        {
            var playerPos = PosList[index];
            var cellID = BattleManager.Instance.mGrid.GetCellID(playerPos);
            var trans = CellUIMap[cellID];
            CellIndexMap[cellID] = index;
            if (PlayerChrIDList.Count > index)
            {
                trans.Image.color = green;
                var playerChr = CharacterModel.Instance.GetChrByID(PlayerChrIDList[index]);
                trans["Text"].TextMeshProUGUI.text = playerChr.GetName();
            }
        }
    }

    /// <summary>
    /// Colors only the player-side cells, mirrored as in InitCellList.
    /// </summary>
    private void SetCellsColor(Color color)
    {
        foreach (var pos in BattleManager.Instance.mEntityDoublePosList)
        {
            var targetPos = new Vector2Int(-pos.x, pos.y);
            var axialPos = BattleManager.Instance.mGrid.DoubledCoord2Axial(targetPos);
            var trans = CellUIMap[BattleManager.Instance.mGrid.GetCellID(axialPos)];
            trans.Image.color = color;
        }
    }

    public override void OnCancel()
    {
    }

    public override void OnConfirm()
    {
        // Only closes; positions were already written to the user data on each edit.
        UIManager.Instance.Close(this);
    }
}

/*
 * Represents one hex cell as a Unity component that holds its ID, coordinates, neighbour IDs and
 * occupant, and tints its SpriteRenderer by state. The EntityId and TerrainEffectId setters push
 * UI updates only when the cell matches BattleGrid.SelectedCellId, which OnMouseEnter sets. Clicks
 * go either to formation editing or to the battle command states, then raise the grid-cell click
 * triggers. Cost, Parent and StopLevel serve BattleGrid.AStarNavigation, and PosIndex serves its
 * formation helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BattleGridCell:MonoBehaviour
{
    public int ID;
    /// <summary>
    /// 轴向坐标系
    /// </summary>
    public Vector2Int AxialPos;
    
    /// <summary>
    /// 立方坐标系
    /// </summary>
    public Vector3Int CubePos;

    public BattleGridCellState mState;

    /// <summary>
    /// IDs of adjacent cells that AStarNavigation expands; IDs with no cell are skipped there.
    /// </summary>
    public List<int> Neighbors;
    /// <summary>
    /// All state tints are translucent; the plain cell is nearly invisible at alpha 0.05.
    /// </summary>
    private static Color Default = new Color(1f, 1f, 1f, 0.05f);
    private static Color Reachable = new Color(0, 1, 0, 0.1f);
    private static Color InCastScope = new Color(0,0.8f,0,0.1f);
    private static Color InCastArea = new Color(0f, 1f, 0f, 0.3f);

    private int entityId;
    public int EntityId
    {
        get=>entityId;
        set
        {
            entityId = value;
            // The target event fires only for the hovered cell and only when an entity is placed,
            // so clearing to -1 sends nothing.
            if(BattleGrid.SelectedCellId == ID && value>=0)
                EventDispatcher.Broadcast("Battle.SetTargetEntity", value);
        }
    }

    private int terrainEffectId;

    public int TerrainEffectId
    {
        get=>terrainEffectId;
        set
        {
            terrainEffectId = value;
            // Re-evaluated on every change to the hovered cell, which also hides the tooltip when
            // the new ID has no effect.
            if(BattleGrid.SelectedCellId == ID)ShowTerrainEffectTooltip();
        }
    }
    public int RemainMovePoint;

    /// <summary>
    /// Extra path cost that AStarNavigation adds for this cell.
    /// </summary>
    public int StopLevel;
    public bool Visited;
    public int EnemyDistance;
    private bool IsTooltipShowing;
    private int TooltipPanelId;

    // 在编辑战斗阵型界面的时候排布位置
    public int PosIndex; 
    /// <summary>
    /// Scratch values from the last AStarNavigation: search priority, and the ID of the cell this
    /// one was reached from (-1 for the start).
    /// </summary>
    public int Cost;
    public int Parent;

    public override int GetHashCode()
    {
        return base.GetHashCode();
        
    }

    /// <summary>
    /// 使用ID进行比对；
    /// 但是ID不是强保证 ；
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public override bool Equals(object other)
    {
        var g= other as BattleGridCell;
        // Two cells are equal when their IDs match, whatever the object.
        return g != null && g.ID==ID;
    }

    public void SetState(BattleGridCellState state)
    {
        mState = state;
        // mState is read by OnMouseDown; InCastArea, Editable and Selectable share one tint, and
        // unknown states use Default.
        switch (state)
        {
            case BattleGridCellState.Editing:
                SpriteRenderer.color = Color.yellow;
                break;
            case BattleGridCellState.Reachable:
                SpriteRenderer.color = Reachable;
                break;
            case BattleGridCellState.InCastScope:
                SpriteRenderer.color = InCastScope; 
                break;
            case BattleGridCellState.InCastArea:
            case BattleGridCellState.Editable:
            case BattleGridCellState.Selectable:
                SpriteRenderer.color = InCastArea;
                break;
            case BattleGridCellState.Normal:
            default:
                SpriteRenderer.color = Default;
                break;
        }
    }
    
    private SpriteRenderer mSpriteRenderer;
    private SpriteRenderer SpriteRenderer {
        get
        {
            // Fetched once from the same GameObject and then cached.
            if (mSpriteRenderer ==null)
                mSpriteRenderer = GetComponent<SpriteRenderer>();
            return mSpriteRenderer;
        } 
    }

    private void OnMouseDown()
    {
        // Clicks that land on UI elements are ignored.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        if (GameTempValue.EditorMode)
        {
            // An Editable cell starts editing, a Selectable one swaps with PosIndex, and other
            // states do nothing.
            if (mState == BattleGridCellState.Editable)
            {
                EventDispatcher.Broadcast("EditorFormation.StartEditState",this);
            }else if (mState == BattleGridCellState.Selectable)
            {
                EventDispatcher.Broadcast("EditorFormation.ExchangePos",PosIndex,AxialPos);
            }
        }
        else
        {
            if(BattleManager.Instance.BattleState == BattleState.Exited)
            {
                return;
            }
            var isPerformAction = false;
            // Commands run only while the battle is neither switching state nor paused: a
            // Reachable cell moves in the move state, and any cell confirms the area in the scope
            // state.
            if (!BattleManager.Instance.IsChangingState()&&!BattleManager.Instance.Paused)
            {
                if (BattleManager.Instance.IsCurrentState<BattleStateCommandMove>())
                {
                    if (mState == BattleGridCellState.Reachable)
                    {
                        BattleManager.Instance.MoveTo(AxialPos);
                        isPerformAction = true;
                    }
                }
                else if (BattleManager.Instance.IsCurrentState<BattleStateCommandScope>() )
                {
                    BattleManager.Instance.ConfirmCastArea();
                    isPerformAction = true;
                } 
            }
            // When no command ran, clicking an occupied cell targets that entity and opens the
            // read-only detail panel listing every entity's character ID.
            if(!isPerformAction)
            {
                var entity = BattleManager.Instance.GetEntityByID(EntityId);
                if (entity != null)
                {
                    EventDispatcher.Broadcast("Battle.SetTargetEntity", EntityId);
                    using var _l0 = ListPool<int>.Block(out var allChrIDs);
                    foreach (var pair in BattleManager.Instance.mEntities)
                    {
                        allChrIDs.Add(pair.Value.Chr.ID);
                    }

                    var setting = new PanelDynamicSetting()
                    {
                        Layer = -1,
                        EnabledFlags = PanelSettingFlags.EnableBlocker,
                        DisabledFlags = PanelSettingFlags.ShowRecord
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList,setting, allChrIDs, entity.Chr.ID, UIAccess.ReadOnly);
                }
            }

            // Click triggers fire whenever not paused, even after a command ran; the context is
            // recycled after both events.
            if (BattleManager.Instance.Paused == false)
            {
                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetIntArg(ContextArgType.ClickedCellID, ID);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleGridCellClickedEvent,context);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleGridCellAnyClickedEvent,context);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }
        }
    }

    private void OnMouseEnter()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        // Set first so the property setters treat this cell as hovered.
        BattleGrid.SelectedCellId = ID;
        if (BattleManager.Instance.IsCurrentState<BattleStateCommandScope>()&&!BattleManager.Instance.IsChangingState())
        {
            BattleManager.Instance.ShowCastArea(AxialPos);
        }

        if (EntityId >= 0)
        {
            EventDispatcher.Broadcast("Battle.SetTargetEntity", EntityId);
        }
        ShowTerrainEffectTooltip();
        
    }
    
    private void OnMouseExit()
    {
        // Only the tooltip closes; SelectedCellId keeps this ID until another cell is entered.
        HideTerrainEffectTooltip();
    }

    /// <summary>
    /// 判定当前格子内是否有人，有人的话就不可用）
    /// </summary>
    /// <returns></returns>
    public bool IsAvailable()
    {
        // A cell counts as free when no entity view exists for its EntityId or that view is in the
        // fall state.
        var targetEntityView = BattleManager.Instance.GetEntityViewByID(EntityId);
        if (targetEntityView == null)
        {
            return true;
        }
        if (targetEntityView.IsCurrentState<BattleEntityStateFall>() == true)
        {
            return true;
        }

        return false;
    }

    private void ShowTerrainEffectTooltip()
    {
        // The tooltip opens only when both the effect instance and its template resolve; otherwise
        // any open tooltip is closed, and the panel ID is kept for that close.
        if (BattleManager.Instance.TryGetTerrainEffectInstance(TerrainEffectId, out var terrainEffectInstance)&& SingletonMonoBehaviour<BattleModel>.Instance.TryGetTerrainEffectTemplate(terrainEffectInstance.TemplateID,out var terrainEffectTemplate))
        {
            IsTooltipShowing = true;
            var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TerrainEffectTooltip,terrainEffectTemplate,terrainEffectInstance);
            TooltipPanelId = panel.PanelID;
        }
        else
        {
            HideTerrainEffectTooltip();
        }
    }
    
    private void HideTerrainEffectTooltip()
    {
        // The flag stops a second close and stops closing a panel this cell never opened.
        if (!IsTooltipShowing)
        {
            return;
        }
        IsTooltipShowing = false;
        SingletonMonoBehaviour<UIManager>.Instance.Close(TooltipPanelId);
    }
}

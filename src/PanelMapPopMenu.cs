/*
 * Builds a context popup for a clicked small-map region. Show takes a SmallMapUIItem as args[0]
 * and asks MapModel, MapEntityModel, BuildingModel and ObstacleModel which action buttons apply.
 * It counts the visible buttons to size the Root rect, places the popup beside the item, and picks
 * a background sprite and padding from the placement result. The building and obstacle found
 * during Show are cached in fields for the Detail, Demolish and Debris handlers, and Hide clears
 * both. Every handler closes the popup, and several also close or refresh the small map.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelMapPopMenu : PanelBase
{
    /// <summary>
    /// Index 1 is used when the placement helper in Show returns true and index 0 otherwise, so the
    /// array needs at least two sprites.
    /// </summary>
    [SerializeField] private Sprite[] m_Backgrounds;
    /// <summary>
    /// Its spacing and top/bottom padding feed the Root height calculation, and its left/right
    /// padding is swapped to match the chosen background.
    /// </summary>
    [SerializeField] private VerticalLayoutGroup m_LayoutGroup;

    private SmallMapUIItem UIItem;
    /// <summary>
    /// Set in Show only through the assignment inside the entity-loop condition; read by
    /// OnDetailBtn and OnDemolishBtn, and reset to null in Hide.
    /// </summary>
    private BuildingData mBuildingData;
    /// <summary>
    /// Set in Show through the assignment inside the obstacle condition, so it can hold an obstacle
    /// even when that condition then fails on NeedClear; read by OnDebrisBtn and reset in Hide.
    /// </summary>
    private ObstacleData m_Debris;

    public override void Init(params object[] args)
    {
        // The plain Button closes the popup without taking any action.
        mContainer["Button"].SetButtonOnClick(() =>
        {
            UIManager.Instance.Close(this);
        });
        mContainer["EditNoteBtn"].SetButtonOnClick(OnEditNoteBtn);
        mContainer["DeleteMarkBtn"].SetButtonOnClick(OnDeleteMarkBtn);
        mContainer["MoveBtn"].SetButtonOnClick(OnMoveBtn);
        mContainer["TeleportBtn"].SetButtonOnClick(OnTeleportBtn);

        mContainer["DetailBtn"].SetButtonOnClick(OnDetailBtn);
        mContainer["BuildBtn"].SetButtonOnClick(OnBuildBtn);
        mContainer["DemolishBtn"].SetButtonOnClick(OnDemolishBtn);
        mContainer["DebrisBtn"].SetButtonOnClick(OnDebrisBtn);
    }

    public override void Show(params object[] args)
    {
        // Every later step reads MapID, RegionID or transform from this item, so args[0] must be a
        // SmallMapUIItem; any other type gives null here.
        UIItem = args[0] as SmallMapUIItem;

        // Counts the visible buttons; it drives both the NoneText toggle and the Root height.
        int enableItemCount = 0;
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            enableItemCount += 1;
            mContainer["TeleportBtn"].Active = true;
        }
        else
        {
            mContainer["TeleportBtn"].Active = false;
        }

        //移动 = 可以直接去的地块(地块可达)
        if (SingletonMonoBehaviour<MapModel>.Instance.CanNavigationTo(UIItem.MapID, UIItem.RegionID))
        {
            enableItemCount += 1;
            mContainer["MoveBtn"].Active = true;
        }
        else
        {
            mContainer["MoveBtn"].Active = false;
        }

        // These four are switched off first because the loop below only turns buttons on, so a
        // previous Show on this instance cannot leave one visible.
        mContainer["BuildBtn"].Active = false;
        mContainer["DemolishBtn"].Active = false;
        mContainer["DetailBtn"].Active = false;
        mContainer["DebrisBtn"].Active = false;
        RegionInfo info = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(UIItem.MapID, UIItem.RegionID);

        if (info.CheckAttributes(RegionAttributes.BuildingRegion))
        {
            // The loop stops at the first school building that has building data, or the first
            // obstacle that has data and is not yet NeedClear. Entities without data are skipped.
            foreach (string entityID in info.EntityIDList)
            {
                MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                if (entityData == null)
                {
                    continue;
                }
                // The assignment only runs for SchoolBuilding entities because of
                // short-circuiting, and it stores null when no building matches.
                if (entityData.HasProperty(EntityProperty.SchoolBuilding) && (mBuildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(entityID)) != null)
                {
                    mContainer["DetailBtn"].Active = true;
                    enableItemCount += 1;
                    //据点等级为1且据点ID为8(初始据点)时，可拆除
                    if (mBuildingData.BuildStatus == 1 && mBuildingData.InfoID == 8)
                    {
                        mContainer["DemolishBtn"].Active = true;
                        enableItemCount += 1;
                    }
                    break;
                }
                // Because of the order in this condition, m_Debris keeps an obstacle whose
                // NeedClear is true even though its button stays hidden. That is enough to hide
                // BuildBtn below.
                if (entityData.HasProperty(EntityProperty.Obstacle) && (m_Debris = SingletonMonoBehaviour<ObstacleModel>.Instance.GetObstacleData(entityID)) != null && !m_Debris.NeedClear)
                {
                    mContainer["DebrisBtn"].Active = true;
                    enableItemCount += 1;
                    break;
                }
            }
            // Build is offered only when the region yielded neither building data nor any obstacle
            // data. This relies on Hide having reset both fields before this Show.
            if (m_Debris == null && mBuildingData == null)
            {
                mContainer["BuildBtn"].Active = true;
                enableItemCount += 1;
            }
        }

        // A mark enables two buttons at once, hence the count of 2; markData itself is not used
        // here.
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(UIItem.MapID, UIItem.RegionID, out MapMark markData))
        {
            enableItemCount += 2;
            mContainer["EditNoteBtn"].Active = true;
            mContainer["DeleteMarkBtn"].Active = true;
        }
        else
        {
            mContainer["EditNoteBtn"].Active = false;
            mContainer["DeleteMarkBtn"].Active = false;
        }

        mContainer["NoneText"].Active = enableItemCount == 0;

        RectTransform UITrans = (this.UIItem.transform as RectTransform);
        var rootRectTransform = mContainer["Root"].rectTransform;
        // With no buttons, Root gets a fixed height of 46 so that NoneText alone fits.
        if (enableItemCount == 0)
        {
            rootRectTransform.sizeDelta = new Vector2(rootRectTransform.sizeDelta.x, 46);
        }
        else
        {
            // Each button counts as 36 tall. Example: 3 buttons, spacing 4 and padding 10 top and
            // 10 bottom gives 3*36 + 2*4 + 20 = 136.
            rootRectTransform.sizeDelta = new Vector2(rootRectTransform.sizeDelta.x, enableItemCount * 36 + (enableItemCount - 1) * m_LayoutGroup.spacing + m_LayoutGroup.padding.top + m_LayoutGroup.padding.bottom);
        }
        
        // The placement helper's boolean chooses the sprite and mirrors the horizontal padding
        // (8/15 versus 15/8). This does not affect the height set above, which uses only
        // top/bottom padding.
        if (SetChildPositionRelativeToTarget(UIDirection.TopRight, UIDirection.TopLeft, UITrans, 1))
        {
            mContainer["Root"].Image.sprite = m_Backgrounds[1];
            m_LayoutGroup.padding.left = 8;
            m_LayoutGroup.padding.right = 15;
        }
        else
        {
            mContainer["Root"].Image.sprite = m_Backgrounds[0];
            m_LayoutGroup.padding.left = 15;
            m_LayoutGroup.padding.right = 8;
        }
        // The padding is changed after sizing, so the layout is marked for rebuild to apply it.
        LayoutRebuilder.MarkLayoutForRebuild(rootRectTransform);
    }
    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Both caches must be null before the next Show, because its Build test treats any
        // leftover value as something found in the region.
        mBuildingData = null;
        m_Debris = null;
    }


    public override void UnInit()
    {

    }

    private void OnEditNoteBtn()
    {
        // The return value is ignored; the button is only visible when Show found a mark, and its
        // Note seeds the note panel.
        SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(UIItem.MapID, UIItem.RegionID, out MapMark markData);

        // The callback saves the edited note against the same map and region that the popup was
        // opened for.
        System.Action<string> OnOk = (note) =>
        {
            SingletonMonoBehaviour<MapModel>.Instance.SetMarkNote(UIItem.MapID, UIItem.RegionID, note);
        };
        UIManager.Instance.OpenUnique(PanelEnum.MapNote, UIItem.transform, markData.Note, OnOk);
        UIManager.Instance.Close(this);
    }
    private void OnDeleteMarkBtn()
    {
        SingletonMonoBehaviour<MapModel>.Instance.RemoveMapMark(UIItem.MapID, UIItem.RegionID);
        // The item is sent along so the small map can redraw that region's mark.
        EventDispatcher.Broadcast("SmallMap.UpdateMark", UIItem);
        UIManager.Instance.Close(this);
    }

    private void OnMoveBtn()
    {
        RegionInfo info = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(UIItem.MapID, UIItem.RegionID);
        // 如果需要探索且已经探索, 再次点击地图还能移动, 导致可以移动到地图探索连接两边的地点.
        if (!info.CheckAttributes(RegionAttributes.NeedExplore) || SingletonMonoBehaviour<MapModel>.Instance.IsRegionExplored(UIItem.MapID, UIItem.RegionID))
        {
            UIManager.Instance.CloseUnique(PanelEnum.SmallMap);
            UIManager.Instance.Close(this);
            // When the player time scale is 0, the X1 key event is broadcast before navigation
            // starts.
            if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
            {
                EventDispatcher.Broadcast("Main.X1KeyDown");
            }
            SingletonMonoBehaviour<MapModel>.Instance.StartNavigation(UIItem.MapID, UIItem.RegionID);
        }
        else
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1372"));
            UIManager.Instance.Close(this);
        }
    }

    private void OnTeleportBtn()
    {
        // MoveTo is called directly, bypassing the exploration check that OnMoveBtn performs.
        SingletonMonoBehaviour<MapModel>.Instance.MoveTo(UIItem.MapID, UIItem.RegionID, true, true);
        UIManager.Instance.Close(this);
        UIManager.Instance.CloseUnique(PanelEnum.SmallMap);
    }

    private void OnDetailBtn()
    {
        // If no building was cached, the popup just closes.
        if (mBuildingData != null)
        {
            SingletonMonoBehaviour<BuildingModel>.Instance.OpenBuildingUI(mBuildingData.ID);
        }
        UIManager.Instance.Close(this);
    }

    private void OnBuildBtn()
    {
        // Opens building selection for this region, anchored to the item's RectTransform.
        UIManager.Instance.OpenUnique(PanelEnum.SelectBuilding, UIItem.RegionID, (this.UIItem.transform as RectTransform));
        UIManager.Instance.Close(this);
    }

    private void OnDemolishBtn()
    {
        // The name is read before RemoveHouse so the notice text can still use it after the
        // removal.
        string name = mBuildingData.GetName();
        SingletonMonoBehaviour<HouseModel>.Instance.RemoveHouse(mBuildingData.ID);
        // After the change, the small map is set to show the home map and refreshed.
        PanelSmallMap.SetArgs(SmallMapMode.Show, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID);
        UIManager.Instance.RefreshUniquePanel(PanelEnum.SmallMap);
        UIManager.Instance.Close(this);

        SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.FormatTextID("1974", name));
    }
    private void OnDebrisBtn()
    {
        // Show offered this button only for an obstacle whose NeedClear was false, and this call
        // flags it for clearing.
        SingletonMonoBehaviour<ObstacleModel>.Instance.SetClear(m_Debris.EntityID, true);
        PanelSmallMap.SetArgs(SmallMapMode.Show, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID);
        UIManager.Instance.RefreshUniquePanel(PanelEnum.SmallMap);
        UIManager.Instance.Close(this);
    }
}

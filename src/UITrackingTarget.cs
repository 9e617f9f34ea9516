/*
 * Shows one clickable tracking target, either an entity or a map region, as a labelled button.
 * SetData stores the type and IDs in TargetIDs and sets the label. A left click opens the small
 * map at the target's region. A right click starts navigation there after several checks. The
 * hover tooltip text is built on demand from the same stored IDs. For entities, each handler looks
 * up the entity's current location at the time it runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITrackingTarget : MonoBehaviour
{
    public TrackingTargetType Type;
    /// <summary>
    /// Entity targets use only index 0 and store null at 1; Location targets hold the map ID at 0
    /// and the region ID at 1.
    /// </summary>
    public string[] TargetIDs;//用于保存Entity ◆ {ID} 或 Location ◆ {mapID} ◆ {regionID}

    [SerializeField] private Button m_Button = null;
    [SerializeField] private TextMeshProUGUI m_Text = null;
    [SerializeField] private ToolTip m_Tooltip = null;

    void Awake()
    {
        // Allocated here, so SetData called before Awake would find no array to write into.
        TargetIDs = new string[2];

        m_Button.onClick.AddListener(OnItemClicked);
        // Right clicks are routed through UIClickListener on the button's GameObject to the
        // navigation handler.
        UIClickListener.Get(m_Button.gameObject).mOnRightClick = OnItemRightClicked;

        // The tooltip calls OpenTooltipPanel whenever it opens, so it reflects the latest Type and
        // IDs.
        m_Tooltip.InitFixedPositionPanel(PanelEnum.ToolTip, OpenTooltipPanel);
    }

    private void OnItemClicked()
    {
        switch (Type)
        {
            case TrackingTargetType.Entity:
                {
                    MapEntityData data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(TargetIDs[0]);
                    if (data == null)
                        break;
                    // The small map opens only if the region exists; a missing entity or region
                    // makes the click do nothing.
                    if (SingletonMonoBehaviour<MapModel>.Instance.IsRegionExist(data.LocationID, data.RegionID))
                    {
                        PanelSmallMap.SetArgs(SmallMapMode.Show, data.LocationID, data.RegionID, true);
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SmallMap);
                    }
                }
                break;
            case TrackingTargetType.Location:
                {
                    if (SingletonMonoBehaviour<MapModel>.Instance.IsRegionExist(TargetIDs[0], TargetIDs[1]))
                    {
                        PanelSmallMap.SetArgs(SmallMapMode.Show, TargetIDs[0], TargetIDs[1], true);
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SmallMap);
                    }
                }
                break;
            default:
                break;
        }
    }

    private void OnItemRightClicked(GameObject go, PointerEventData eventData)
    {
        string mapID;
        string regionID;

        switch (Type)
        {
            case TrackingTargetType.Entity:
                {
                    MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(TargetIDs[0]);
                    if (entityData == null)
                        return;
                    mapID = entityData.LocationID;
                    regionID = entityData.RegionID;
                }
                break;
            // Any type other than Entity is treated as a location here.
            case TrackingTargetType.Location:
            default:
                mapID = TargetIDs[0];
                regionID = TargetIDs[1];
                break;
        }

        // Navigation requires, in order: a resolvable region, CanNavigationTo, and exploration
        // when the region needs it; failing any check returns early.
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
        if (regionInfo == null)
            return;

        if (!SingletonMonoBehaviour<MapModel>.Instance.CanNavigationTo(mapID, regionID))
            return;

        if (regionInfo.CheckAttributes(RegionAttributes.NeedExplore) && !SingletonMonoBehaviour<MapModel>.Instance.IsRegionExplored(mapID, regionID))
        {
            // Unexplored regions that need exploring show a localized float text instead of
            // starting navigation.
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(LocalizationManager.Instance.GetText("1372"));
            return;
        }

        // When PlayerTimeScale is 0, "Main.X1KeyDown" is broadcast before navigation starts.
        if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
        {
            EventDispatcher.Broadcast("Main.X1KeyDown");
        }
        SingletonMonoBehaviour<MapModel>.Instance.StartNavigation(mapID, regionID);
    }

    /// <summary>
    /// Returns null when the entity, map or region lookup fails; otherwise picks one of two text
    /// IDs by CanNavigationTo and formats it with the map and region names.
    /// </summary>
    private PanelBase OpenTooltipPanel()
    {
        switch (Type)
        {
            case TrackingTargetType.Entity:
                {
                    MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(TargetIDs[0]);
                    if (entityData == null)
                        return null;

                    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData.LocationID);
                    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);

                    if (mapInfo != null && regionInfo != null)
                    {
                        string textID;
                        if (SingletonMonoBehaviour<MapModel>.Instance.CanNavigationTo(mapInfo.ID, regionInfo.ID))
                        {
                            textID = "1317";
                        }
                        else
                        {
                            textID = "1254";
                        }

                        string content = LocalizationManager.Instance.FormatTextID(textID, mapInfo.GetName(), regionInfo.GetName());
                        return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, content);
                    }
                }
                break;
            case TrackingTargetType.Location:
                {
                    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(TargetIDs[0]);
                    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(TargetIDs[0], TargetIDs[1]);

                    if (mapInfo != null && regionInfo != null)
                    {
                        string textID;
                        if (SingletonMonoBehaviour<MapModel>.Instance.CanNavigationTo(mapInfo.ID, regionInfo.ID))
                        {
                            textID = "1317";
                        }
                        else
                        {
                            textID = "1254";
                        }

                        string content = LocalizationManager.Instance.FormatTextID(textID, mapInfo.GetName(), regionInfo.GetName());
                        return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, content);
                    }
                }
                break;
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// Entities are labelled with their name or ConstText.Unknown; locations with "map，region" or
    /// ConstText.UnknownPos when either lookup fails.
    /// </summary>
    public void SetData(TrackingTargetType type, string id1, string id2)
    {
        Type = type;
        TargetIDs[0] = id1;
        TargetIDs[1] = id2;

        switch (type)
        {
            case TrackingTargetType.Entity:
                {
                    MapEntityData data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(TargetIDs[0]);
                    if (data != null)
                    {
                        m_Text.text = data.GetName();
                    }
                    else
                    {
                        m_Text.text = LocalizationManager.Instance.GetText(ConstText.Unknown);
                    }
                }
                break;
            case TrackingTargetType.Location:
                {
                    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(TargetIDs[0]);
                    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(TargetIDs[0], TargetIDs[1]);
                    if (mapInfo != null && regionInfo != null)
                    {
                        string mapName = mapInfo.GetName();
                        string regionName = regionInfo.GetName();
                        m_Text.text = LocalizationManager.Instance.Format("{0}，{1}", mapName, regionName);
                    }
                    else
                    {
                        m_Text.text = LocalizationManager.Instance.GetText(ConstText.UnknownPos);
                    }
                }
                break;
            default:
                break;
        }
    }
}

/*
 * Edits one map as a grid of region cells joined by connection lines. A map chosen in the map
 * picker is loaded, UpdateSize lays out a grid centred on coordinate (0,0) that is large enough
 * for every region, and UpdateMap places each region in its cell and draws one line per
 * connection. Cell clicks and right-click menu entries either act at once (create, edit, delete,
 * multi-select) or switch Mode, so that the next click on a highlighted cell completes a connect,
 * disconnect or move. Region data lives in MapModel's RegionInfo objects and the grid only mirrors
 * it, so each edit changes RegionInfo first and then rebuilds the cells or just the lines. Update
 * handles arrow keys that shift the whole map and the Delete key for a clicked line, and OnCancel
 * steps back out of a mode, then a selection, then the panel.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Text;
using Custom;
using Custom.Distribution;

public class PanelEditorMapOverview : PanelBase
{
    /// <summary>
    /// View state for one grid cell, kept in UIRegionMap by grid coordinate and reused across
    /// rebuilds. RegionID is null for an empty cell. Optional marks a cell that the pending
    /// Connect, Disconnect or Move may target. Selected marks a Ctrl-click multi-selection, which
    /// the Edit and Delete buttons act on.
    /// </summary>
    private class UIRegion
    {
        public TransformContainer Container;//容器
        public string RegionID;//关联区域
        public bool Optional;//可选中
        public bool Selected;//已选中
    }

    /// <summary>
    /// Explicit equality for the grid-coordinate keys of UIRegionMap: both components are compared
    /// with ==, and hashing uses Vector2Int's own hash.
    /// </summary>
    private class KeyComparer : IEqualityComparer<Vector2Int>
    {
        public bool Equals(Vector2Int x, Vector2Int y)
        {
            return x == y;
        }

        public int GetHashCode(Vector2Int obj)
        {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    /// The pending two-step operation. Any value other than None makes the toolbar buttons ignore
    /// clicks and changes what a cell click does, until the step finishes or OnCancel resets it.
    /// </summary>
    private enum EditMode
    {
        None,
        Connect,//连接区域
        Disconnect,//断开区域
        Move,//移动区域
        DeleteLine,//删除连线
    }

    /// <summary>
    /// Pools of cell and line items; GetRegionItem and GetLineItem reuse their items by index.
    /// </summary>
    public ItemList RegionList;
    public ItemList LineList;

    public EditorPanel EditorPanel;

    EditMode Mode = EditMode.None;//模式
    /// <summary>
    /// Grid key of the region whose Connect, Disconnect or Move was started from the right-click
    /// menu; the completing click reads it to find the source region.
    /// </summary>
    Vector2Int EditingKey;//编辑区域

    /// <summary>
    /// Odd counts set by UpdateSize, so the grid runs from -Count/2 to +Count/2 around coordinate 0
    /// on each axis.
    /// </summary>
    int ColumnCount;//每行个数
    int RowCount;//总行数

    /// <summary>
    /// Line clicked in DeleteLine mode; when Delete is pressed, its instance ID finds the connected
    /// pair in UILineMap.
    /// </summary>
    Transform m_selectedLine;//选中的线

    /// <summary>
    /// Null until a map is loaded; the Save, Edit and Delete buttons do nothing while it is null.
    /// </summary>
    MapInfo CurMapInfo;//当前地图信息

    float RegionWidth;//区域宽度
    float RegionHeight;//区域高度
    /// <summary>
    /// Gap between neighbouring cells on both axes, and also the length of a straight line item.
    /// </summary>
    float LineLength;//连线长度
    /// <summary>
    /// Length given to diagonal line items: the diagonal of a LineLength square, about 28.28 for a
    /// LineLength of 20.
    /// </summary>
    float SlantLength;//斜角连线长度

    /// <summary>
    /// Maps a grid coordinate to its cell. UpdateSize creates entries on demand and no entry is
    /// ever removed, so a coordinate keeps its cell object when the grid grows or shrinks.
    /// </summary>
    Dictionary<Vector2Int, UIRegion> UIRegionMap;//区域映射
    /// <summary>
    /// Maps the Unity instance ID of a cell item's transform to the grid key the item currently
    /// shows. Click handlers capture the instance ID and resolve the key through this map at click
    /// time, because UpdateSize may give a reused item a different key.
    /// </summary>
    Dictionary<int, Vector2Int> UIIDMap;//区域ID映射
    /// <summary>
    /// Maps the instance ID of a line item's RectTransform to the IDs of the two regions it joins;
    /// the first is the region whose exit drew the line.
    /// </summary>
    Dictionary<int, KeyValuePair<string, string>> UILineMap;//连线映射

    /// <summary>
    /// Every RegionAttributes value, filled once in Init, so tooltips can test each flag.
    /// </summary>
    List<RegionAttributes> m_RegionAttributesList;//区域特性列表
    /// <summary>
    /// Regions picked with Ctrl-click; the list is taken from the pool in Show and returned in
    /// Hide.
    /// </summary>
    List<UIRegion> m_SelectedUIRegionList;//选中的区域列表

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);

        EditorPanel.CreateButton("读取", OnLoadBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("编辑", OnEditBtn);
        EditorPanel.CreateButton("删除", OnDeleteBtn);
        EditorPanel.CreateButton("触发器", OnTriggerBtn);
        

        // Only UIRegionMap is a plain dictionary; the three pooled collections are given back in
        // UnInit.
        UIRegionMap = new Dictionary<Vector2Int, UIRegion>(new KeyComparer());
        UIIDMap = DictionaryPool<int, Vector2Int>.Get();
        UILineMap = DictionaryPool<int, KeyValuePair<string, string>>.Get();
        m_RegionAttributesList = ListPool<RegionAttributes>.Get();


        RegionList.Init(null);
        LineList.Init(null);

        // Cell size is read from the region item template's RectTransform, so all spacing in
        // GetLocalPosition, UpdateSize and the line placement follows the prefab.
        RectTransform rectTransform = RegionList.m_template as RectTransform;
        RegionWidth = rectTransform.rect.width;
        RegionHeight = rectTransform.rect.height;
        LineLength = 20;
        SlantLength = LineLength * Mathf.Sqrt(2);

        Array array = Enum.GetValues(typeof(RegionAttributes));
        foreach (RegionAttributes eventID in array)
        {
            m_RegionAttributesList.Add(eventID);
        }
    }

    public override void Show(params object[] args)
    {
        // Each opening starts with a fresh selection list, no mode, no marked line and no map. The
        // map content stays hidden until OnLoadBtn loads a map.
        m_SelectedUIRegionList = ListPool<UIRegion>.Get();

        Mode = EditMode.None;
        m_selectedLine = null;
        CurMapInfo = null;

        mContainer["Content"].Active = false;
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Returns the list taken in Show; Show and Hide must stay paired.
        ListPool<UIRegion>.Recycle(m_SelectedUIRegionList);
    }

    public override void UnInit()
    {
        DictionaryPool<int, Vector2Int>.Recycle(UIIDMap);
        DictionaryPool<int, KeyValuePair<string, string>>.Recycle(UILineMap);
        ListPool<RegionAttributes>.Recycle(m_RegionAttributesList);
    }

    #region Button

    private void OnLoadBtn()
    {
        // Ignored while any mode is active, as are the Save, Edit and Delete buttons.
        if (Mode != EditMode.None)
            return;

        // Runs when the picker reports back. It loads the first chosen map and its entities
        // through the editor loaders, stops scrolling, moves the map root back to the origin,
        // rebuilds the grid, drops the old selection and shows the content.
        Action<List<string>> callback = locationIDs => 
        {
            SingletonMonoBehaviour<MapModel>.Instance.LoadMapByEditor(locationIDs[0], 0ul);
            SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntitiesByEditor(locationIDs[0]);
            CurMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationIDs[0]);
            mContainer["Content/Scroll View"].ScrollRect.StopMovement();
            mContainer["MapRoot"].rectTransform.anchoredPosition = Vector2.zero;
            // UpdateSize must run before UpdateMap. UpdateSize sizes the grid to the new map's
            // coordinates and clears every cell, and UpdateMap then fills the cells that hold
            // regions.
            UpdateSize();
            UpdateMap();
            m_SelectedUIRegionList.Clear();

            mContainer["Content"].Active = true;
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMap, CurMapInfo?.ID, callback, 1, ModManager.CurModID);
    }

    private void OnSaveBtn()
    {
        if (Mode != EditMode.None)
            return;

        if (CurMapInfo == null)
            return;

        // Writes the loaded map back through MapModel's editor save calls: first the map, then its
        // mod, then each origin entity whose LocationID is this map.
        SingletonMonoBehaviour<MapModel>.Instance.SetRegionPos(CurMapInfo.ID, false);
        SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(CurMapInfo.ID, true);
        SingletonMonoBehaviour<MapModel>.Instance.SaveByEditor(CurMapInfo.ModID);
        foreach (var item in SingletonMonoBehaviour<MapEntityModel>.Instance.OriginEntityDict)
        {
            if (item.Value.LocationID.Equals(CurMapInfo.ID))
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityDataByEditor(item.Value);
            }
        }
    }

    private void OnEditBtn()
    {
        if (Mode != EditMode.None)
            return;

        if (CurMapInfo == null)
            return;

        // Opens the region editor for all Ctrl-selected regions at once. When it returns, each
        // edited region's cell is redrawn on its own, with no full rebuild.
        if (m_SelectedUIRegionList.Count > 0)
        {
            using (ListPool<RegionInfo>.Block(out List<RegionInfo> regionList))
            {
                foreach (var uIRegion in m_SelectedUIRegionList)
                {
                    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
                    regionList.Add(regionInfo);
                }

                Action<List<RegionInfo>> callback = regions =>
                {
                    foreach (var regionInfo in regions)
                    {
                        // The cell is found by the region's current coordinate, so the region must
                        // still lie in the grid built by the last UpdateSize.
                        UIRegion uIRegion = UIRegionMap[regionInfo.GetCoord()];
                        SetRegionInfo(uIRegion);
                    }
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorRegion, regionList, callback);
            }
        }
    }

    private void OnDeleteBtn()
    {
        if (Mode != EditMode.None)
            return;

        if (CurMapInfo == null)
            return;

        // Set once any region is removed; only then are the centre and start IDs repaired and the
        // grid rebuilt.
        bool flag = false;
        foreach (var uIRegion in m_SelectedUIRegionList)
        {
            // Stops before the last region could be removed. For example, three selected empty
            // regions on a three-region map delete the first two, and the loop then breaks with
            // one region left.
            if (CurMapInfo.RegionDataDict.Count < 2)
                break;

            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
            // Regions holding entities are skipped without a message here, whereas DeleteRegion
            // shows a prompt.
            if (regionInfo.EntityIDList.Count > 0)
                continue;

            flag = true;

            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                RegionInfo adjoinRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
                // Walks backwards so that RemoveAt does not shift entries still to be checked.
                // This removes every exit in the neighbour that points back at the deleted region.
                for (int i = adjoinRegionInfo.ExitInfoList.Count - 1; i >= 0; i--)
                {
                    ExitInfo info = adjoinRegionInfo.ExitInfoList[i];
                    if (info.RegionID.Equals(uIRegion.RegionID))
                    {
                        adjoinRegionInfo.ExitInfoList.RemoveAt(i);
                    }
                }
            }

            CurMapInfo.RegionDataDict.Remove(uIRegion.RegionID);
            CurMapInfo.GetLanguageData().ChildMap.Remove(uIRegion.RegionID);  //删除语言表里对应信息
            // Marks the cell empty at once; UpdateSize below resets it anyway.
            uIRegion.RegionID = null;
        }

        if (flag)
        {
            // If the centre or start region was deleted, the first key the dictionary enumerates
            // takes its place. At least one region remains whenever flag is set, because deletion
            // only happens from two or more regions.
            if (!CurMapInfo.RegionDataDict.ContainsKey(CurMapInfo.MapCenterID))
            {
                foreach (var item in CurMapInfo.RegionDataDict)
                {
                    CurMapInfo.MapCenterID = item.Key;
                    break;
                }
            }

            if (!CurMapInfo.RegionDataDict.ContainsKey(CurMapInfo.StartRegionID))
            {
                foreach (var item in CurMapInfo.RegionDataDict)
                {
                    CurMapInfo.StartRegionID = item.Key;
                    break;
                }
            }

            UpdateSize();
            UpdateMap();
            this.m_SelectedUIRegionList.Clear();
        }
    }

    private void OnTriggerBtn()
    {
        // Unlike the other buttons, this one works in any mode and without a loaded map.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, 0ul, null, null);
    }

    #endregion

    #region UpdateUI

    private Vector2 GetLocalPosition(int x, int y)
    {
        // Cell centre in map-root space: the coordinate times cell size plus gap. With a 100 by 60
        // cell and LineLength 20, coordinate (2, -1) lands at (240, -80).
        return new Vector2(x * (RegionWidth + LineLength), y * (RegionHeight + LineLength));
    }

    TransformContainer GetRegionItem(int index)
    {
        // Reuses the item already at this index, or instantiates a new one; UpdateSize trims the
        // surplus afterwards.
        if (RegionList.Count > index)
        {
            return mContainer[RegionList.GetItem(index)];
        }
        else
        {
            return mContainer[RegionList.InstantiateItem()];
        }
    }

    TransformContainer GetLineItem(int index)
    {
        // Same reuse rule as GetRegionItem. The click handler is attached only when an item is
        // first created, and a reused item keeps it. Clicking a line enters DeleteLine mode and
        // marks that line for the Delete key in Update.
        if (LineList.Count > index)
        {
            return mContainer[LineList.GetItem(index)];
        }
        else
        {
            TransformContainer container = mContainer[LineList.InstantiateItem()];
            container.SetButtonOnClick(() =>
            {
                Mode = EditMode.DeleteLine;
                m_selectedLine = container.transform;
                container["mark"].Active = true;
            });
            return container;
        }
    }

    /// <summary>
    /// 移动地图
    /// </summary>
    void MoveMap(int direction)
    {
        // Shifts every region's coordinates by one DirectionArray step, so the whole map slides
        // one cell across the grid; the arrow keys in Update pass indices 1, 6, 3 and 4.
        // Connections are stored as direction plus region ID, so they survive the shift unchanged.
        if (CurMapInfo == null)
            return;

        Direction dir = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[direction];
        foreach (var item in CurMapInfo.RegionDataDict)
        {
            item.Value.CoordX += dir.x;
            item.Value.CoordY += dir.y;
        }
        UpdateSize();
        UpdateMap();
    }

    /// <summary>
    /// 更新尺寸大小
    /// </summary>
    void UpdateSize()
    {
        // Sizes the grid from the region farthest from 0 on each axis, with at least 11 cells and
        // one spare ring. For example, a region at x = 7 gives (7 + 1) * 2 + 1 = 17 columns
        // spanning -8 to 8, leaving empty edge cells where new regions can be placed.
        int maxCoordX = 0, maxCoordY = 0;
        foreach (var item in CurMapInfo.RegionDataDict)
        {
            int x = Mathf.Abs(item.Value.CoordX);
            int y = Mathf.Abs(item.Value.CoordY);
            if (x > maxCoordX)
            {
                maxCoordX = x;
            }
            if (y > maxCoordY)
            {
                maxCoordY = y;
            }
        }
        ColumnCount = Mathf.Max((maxCoordX + 1) * 2 + 1, 11);
        RowCount = Mathf.Max((maxCoordY + 1) * 2 + 1, 11);

        // Root size is the cells plus the gaps between them plus a margin of 20. Seventeen columns
        // of 100-wide cells give 1700 + 16 * 20 + 20 = 2040.
        float width = ColumnCount * RegionWidth + (ColumnCount - 1) * LineLength + 20;
        float height = RowCount * RegionHeight + (RowCount - 1) * LineLength + 20;
        mContainer["MapRoot"].rectTransform.sizeDelta = new Vector2(width, height);

        int halfX = ColumnCount / 2;
        int halfY = RowCount / 2;
        int index = 0;
        // Items are assigned column by column, with x outer and y inner, so index = (x + halfX) *
        // RowCount + (y + halfY).
        for (int x = -halfX; x <= halfX; x++)
        {
            for (int y = -halfY; y <= halfY; y++)
            {
                Vector2Int key = new Vector2Int(x, y);
                TransformContainer container = GetRegionItem(index++);
                if (!UIRegionMap.TryGetValue(key, out UIRegion cellRegion))
                {
                    cellRegion = new UIRegion();
                    UIRegionMap[key] = cellRegion;
                }
                // Every cell is cleared to empty here. UpdateMap must follow to put the regions
                // back, which is why each caller calls both.
                cellRegion.RegionID = null;
                cellRegion.Container = container;
                cellRegion.Optional = false;
                cellRegion.Selected = false;
                container.transform.localPosition = GetLocalPosition(x, y);
                SetRegionInfo(cellRegion);

                // Listeners are attached only the first time an item's instance ID is seen. They
                // look up their cell through UIIDMap when fired, because the item's key is
                // rewritten below on every rebuild.
                int instanceID = container.transform.GetInstanceID();
                if (!UIIDMap.ContainsKey(instanceID))
                {
                    ClickHandler clickHandler = container.GetComponent<ClickHandler>();
                    // Right-click on an occupied, non-highlighted cell while no mode is active
                    // opens a five-item popup next to the cell, offering move, connect,
                    // disconnect, entity editing and delete for that region.
                    clickHandler.onRightClick.AddListener(() =>
                    {
                        UIRegion uIRegion = UIRegionMap[UIIDMap[instanceID]];

                        if (uIRegion.RegionID != null && !uIRegion.Optional && Mode == EditMode.None)
                        {
                            ClearSelected();

                            container.rectTransform.GetWorldCorners(GlobalManager.Corners);
                            // Corner index 2 of GetWorldCorners is the top-right corner; a null
                            // camera converts it as for a screen-space overlay canvas.
                            Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);

                            PanelPopupMenu.SetArgs(5, UIDirection.TopLeft, pos, container.rectTransform, mContainer["Content"].rectTransform, 115);
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PopupMenu);

                            UnityAction unityAction = () 
                                            => MoveRegionAction(instanceID);
                            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "移动", unityAction);
                            unityAction = () 
                                            => ConnectRegionAction(instanceID);
                            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "连接", unityAction);
                            unityAction = () 
                                            => DisconnectRegionAction(instanceID);
                            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 2, "断开", unityAction);
                            unityAction = () 
                                            => EditRegionEntityAction(instanceID);
                            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 3, "实体", unityAction);
                            unityAction = () 
                                            => DeleteRegionAction(instanceID);
                            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 4, "删除", unityAction);
                        }
                    });
                    // Left-click dispatch. An empty cell creates a region when no mode is active,
                    // or is the drop target in Move. An occupied, non-highlighted cell opens the
                    // editor, or with Left Ctrl held toggles the region in the multi-selection. A
                    // highlighted cell completes the pending Connect, Disconnect or Move.
                    clickHandler.onClick.AddListener(() =>
                    {
                        UIRegion uIRegion = UIRegionMap[UIIDMap[instanceID]];

                        if (uIRegion.RegionID == null)
                        {
                            if (Mode == EditMode.None)
                            {
                                ClearSelected();

                                NewRegionAction(instanceID);
                            }
                            else if (Mode == EditMode.Move)
                            {
                                MoveRegion(instanceID);
                            }
                            return;
                        }

                        if (!uIRegion.Optional)
                        {
                            if (Mode == EditMode.None)
                            {
                                if (!Input.GetKey(KeyCode.LeftControl))
                                {
                                    ClearSelected();
                                    EditRegionAction(instanceID);
                                }
                                else
                                {
                                    uIRegion.Selected = !uIRegion.Selected;
                                    if (uIRegion.Selected)
                                    {
                                        m_SelectedUIRegionList.Add(uIRegion);
                                    }
                                    else
                                    {
                                        m_SelectedUIRegionList.Remove(uIRegion);
                                    }
                                    UpdateRegionFlag(uIRegion);
                                }
                            }
                        }
                        else
                        {
                            if (Mode == EditMode.Connect)
                            {
                                ConnectRegion(instanceID);
                            }
                            else if (Mode == EditMode.Disconnect)
                            {
                                DisconnectRegion(instanceID);
                            }
                            else if (Mode == EditMode.Move)
                            {
                                MoveRegion(instanceID);
                            }
                        }
                    });

                    // Tooltip text is built each time the tooltip opens: the region description,
                    // then one green line per attribute flag that is set, then one line per
                    // entity's editor name. An empty cell yields no tooltip.
                    Func<PanelBase> openFunc = () =>
                    {
                        UIRegion uIRegion = UIRegionMap[UIIDMap[instanceID]];
                        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
                        if (regionInfo == null)
                            return null;

                        StringBuilder stringBuilder = Util.GetStringBuilder();
                        stringBuilder.AppendLine(regionInfo.GetDesc());

                        // Attributes is a flag set in which zero means none, so the per-flag loop
                        // is skipped.
                        if ((int)regionInfo.Attributes != 0)
                        {
                            foreach (var attribute in m_RegionAttributesList)
                            {
                                if (regionInfo.CheckAttributes(attribute))
                                {
                                    stringBuilder.AppendLine(Singleton<LocalizationManager>.Instance.Format("<color=#00ff00>·{0}</color>", attribute.ToChinese()));
                                }
                            }
                        }
                        if (regionInfo.EntityIDList.Count > 0)
                        {
                            foreach (var entityID in regionInfo.EntityIDList)
                            {
                                MapEntityData entityData =  SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
                                stringBuilder.AppendFormat("·{0}\n", entityData.GetEditorName());
                            } 
                        }

                        PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, stringBuilder.ToString());
                        // The builder goes back to the pool after its text has been handed to the
                        // tooltip.
                        Util.RecycleStringBuiler(stringBuilder);
                        return panel;
                    };
                    container.ToolTip.Init(PanelEnum.ToolTip, openFunc);
                }
                // Rewritten on every rebuild, because the item at this index may now show a
                // different coordinate.
                UIIDMap[instanceID] = key;
            }
        }
        // Removes the items beyond the cell count, which matters when the grid shrinks.
        RegionList.TrimItem(index);
    }

    /// <summary>
    /// 更新区域信息
    /// </summary>
    void SetRegionInfo(UIRegion uIRegion)
    {
        // Redraws one cell from its RegionInfo. When GetRegionInfo returns null, the empty look is
        // shown; otherwise the cell shows name, ID, the highlight flag, the undiscovered mark and
        // the entity count.
        TransformContainer container = uIRegion.Container;
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
        if (regionInfo == null)
        {
            container["EmptyRoot"].Active = true;
            container["NormalRoot"].Active = false;
            container["Flag"].Active = false;
            container["Undiscovered"].Active = false;
            return;
        }

        container["EmptyRoot"].Active = false;
        container["NormalRoot"].Active = true;
        container["Name"].TextMeshProUGUI.text = regionInfo.GetName();
        container["ID"].TextMeshProUGUI.text = regionInfo.ID;
        container["Flag"].Active = uIRegion.Optional || uIRegion.Selected;

        container["Undiscovered"].Active = regionInfo.CheckAttributes(RegionAttributes.NeedExplore);

        if (regionInfo.EntityIDList.Count > 0)
        {
            container["AmountRoot"].Active = true;
            container["Amount"].TextMeshProUGUI.SetText("{0}", regionInfo.EntityIDList.Count);
        }
        else
        {
            container["AmountRoot"].Active = false;
        }
    }

    void UpdateRegionFlag(UIRegion uIRegion)
    {
        // Updates only the highlight, shown while a cell is a mode target or selected; this is
        // enough whenever the region data is unchanged.
        TransformContainer container = uIRegion.Container;
        container["Flag"].Active = uIRegion.Optional || uIRegion.Selected;
    }

    void ClearSelected()
    {
        // Clears each highlight and the list together, so Selected and m_SelectedUIRegionList stay
        // in step.
        foreach (var item in m_SelectedUIRegionList)
        {
            item.Selected = false;
            UpdateRegionFlag(item);
        }
        m_SelectedUIRegionList.Clear();
    }

    void NewRegionAction(int instanceID)
    {
        // Opens the region template picker. The new region is created from the chosen template at
        // the clicked cell's coordinate, read from UIIDMap when the callback runs. The grid is
        // then rebuilt so that it can grow around a region placed on the edge.
        Action<string> callback = templateID => 
        {
            Vector2Int key = UIIDMap[instanceID];
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.CreateRegionInfo(CurMapInfo.ID, null, templateID);
            regionInfo.CoordX = key.x;
            regionInfo.CoordY = key.y;
            UpdateSize();
            UpdateMap();
        }; 
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CreateRegion, callback);
    }

    void EditRegionAction(int instanceID)
    {
        // Opens the region editor for this one region and redraws only its cell when the editor
        // reports back.
        UIRegion uIRegion = UIRegionMap[UIIDMap[instanceID]];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
        using (ListPool<RegionInfo>.Block(out List<RegionInfo> regionList))
        {
            regionList.Add(regionInfo);

            Action<List<RegionInfo>> callback = regions =>
            {
                SetRegionInfo(uIRegion);
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorRegion, regionList, callback);
        }
    }

    bool DeleteRegion(int instanceID)
    {
        // Deletes one region unless it is the last one, or it holds entities, in which case a
        // prompt explains why. Returns true only when the region was removed, so that the caller
        // rebuilds the grid.
        if (CurMapInfo.RegionDataDict.Count < 2)
            return false;

        UIRegion uIRegion = UIRegionMap[UIIDMap[instanceID]];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
        if (regionInfo.EntityIDList.Count > 0)
        {
            string content = "区域存在实体，无法删除。";
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = content,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
            return false;
        }

        // Moves the centre and then the start ID to the first other key the dictionary enumerates;
        // with at least two regions, such a key always exists.
        if (CurMapInfo.MapCenterID.Equals(uIRegion.RegionID))
        {
            foreach (var item in CurMapInfo.RegionDataDict)
            {
                if (item.Key.Equals(uIRegion.RegionID))
                    continue;

                CurMapInfo.MapCenterID = item.Key;
                break;
            }
        }

        if (CurMapInfo.StartRegionID.Equals(uIRegion.RegionID))
        {
            foreach (var item in CurMapInfo.RegionDataDict)
            {
                if (item.Key.Equals(uIRegion.RegionID))
                    continue;

                CurMapInfo.StartRegionID = item.Key;
                break;
            }
        }

        // Before the region itself goes, every exit in an adjoining region that points back at it
        // is removed; each list is walked backwards so RemoveAt does not skip entries.
        foreach (var exitInfo in regionInfo.ExitInfoList)
        {
            RegionInfo adjoinRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
            for (int i = adjoinRegionInfo.ExitInfoList.Count - 1; i >= 0; i--)
            {
                ExitInfo info = adjoinRegionInfo.ExitInfoList[i];
                if (info.RegionID.Equals(uIRegion.RegionID))
                {
                    adjoinRegionInfo.ExitInfoList.RemoveAt(i);
                }
            }
        }

        CurMapInfo.RegionDataDict.Remove(uIRegion.RegionID);
        CurMapInfo.GetLanguageData().ChildMap.Remove(uIRegion.RegionID);  //删除语言表里对应信息
        uIRegion.RegionID = null;
        return true;
    }

    void EditRegionEntityAction(int instanceID)
    {
        // Opens the entity editor for this region. On return, UpdateMap redraws all cells so the
        // entity counts refresh.
        UIRegion uIRegion = UIRegionMap[UIIDMap[instanceID]];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);

        Action callback = () =>
        {
            UpdateMap();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorRegionEntity, CurMapInfo.ID, regionInfo, callback);
    }

    void DeleteRegionAction(int instanceID)
    {
        // The grid is rebuilt only after a successful delete.
        if (DeleteRegion(instanceID))
        {
            UpdateSize();
            UpdateMap();
        }
    }

    int GetDirection(Vector2Int value)
    {
        // Maps a coordinate offset to its index in DirectionArray; an offset that matches no entry
        // returns 0.
        for (int i = 0; i < SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray.Length; i++)
        {
            Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[i];
            if (direction.x == value.x && direction.y == value.y)
            {
                return i;
            }
        }
        return 0;
    }

    void ConnectRegionAction(int instanceID)
    {
        // Starts a connect. For each of direction indices 0 to 7 not yet used by one of this
        // region's exits, the neighbouring cell in that direction is highlighted if it holds a
        // region. Mode becomes Connect only when at least one candidate exists; with none, the
        // menu entry does nothing.
        EditingKey = UIIDMap[instanceID];
        UIRegion uIRegion = UIRegionMap[EditingKey];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);

        using (HashSetPool<int>.Block(out HashSet<int> directionSet))
        {
            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                directionSet.Add(exitInfo.Direction);
            }

            for (int i = 0; i < 8; i++)
            {
                if (directionSet.Contains(i))
                    continue;

                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[i];
                Vector2Int key = new Vector2Int(regionInfo.CoordX + direction.x, regionInfo.CoordY + direction.y);
                if (UIRegionMap.TryGetValue(key, out UIRegion adjoinUIRegion))
                {
                    if (adjoinUIRegion.RegionID != null)
                    {
                        Mode = EditMode.Connect;
                        adjoinUIRegion.Optional = true;
                        adjoinUIRegion.Container["Flag"].Active = true;
                    }
                }
            }
        }
    }

    void ConnectRegion(int instanceID)
    {
        // Completes a connect by adding a matching exit to each region, each pointing at the other
        // with the direction of the offset between them. For example, a neighbour one cell at (1,
        // 1) gets a forward exit for offset (1, 1) and a return exit for (-1, -1).
        Mode = EditMode.None;

        UIRegion adjoinUIRegion = UIRegionMap[UIIDMap[instanceID]];
        UIRegion uIRegion = UIRegionMap[EditingKey];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
        RegionInfo adjoinRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, adjoinUIRegion.RegionID);

        Vector2Int value = new Vector2Int(adjoinRegionInfo.CoordX - regionInfo.CoordX, adjoinRegionInfo.CoordY - regionInfo.CoordY);
        ExitInfo exitInfo = new ExitInfo()
        {
            Direction = GetDirection(value),
            LocationID = CurMapInfo.ID,
            RegionID = adjoinRegionInfo.ID
        };
        regionInfo.ExitInfoList.Add(exitInfo);

        value = new Vector2Int(regionInfo.CoordX - adjoinRegionInfo.CoordX, regionInfo.CoordY - adjoinRegionInfo.CoordY);
        exitInfo = new ExitInfo()
        {
            Direction = GetDirection(value),
            LocationID = CurMapInfo.ID,
            RegionID = regionInfo.ID
        };
        adjoinRegionInfo.ExitInfoList.Add(exitInfo);

      
        // Clears every highlight left by ConnectRegionAction, whether or not it was clicked.
        foreach (var tmp_uIRegion in UIRegionMap)
        {
            if (tmp_uIRegion.Value.Optional)
            {
                tmp_uIRegion.Value.Optional = false;
                UpdateRegionFlag(tmp_uIRegion.Value);
            }
        }

        // Cell contents are unchanged, so redrawing the lines is enough.
        UpdateLines();
    }

    void DisconnectRegionAction(int instanceID)
    {
        // Mirror of ConnectRegionAction: highlights the neighbours in directions this region
        // already uses, and enters Disconnect only if one of them holds a region.
        EditingKey = UIIDMap[instanceID];
        UIRegion uIRegion = UIRegionMap[EditingKey];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);

        using (HashSetPool<int>.Block(out HashSet<int> directionSet))
        {
            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                directionSet.Add(exitInfo.Direction);
            }

            for (int i = 0; i < 8; i++)
            {
                if (!directionSet.Contains(i))
                    continue;

                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[i];
                Vector2Int key = new Vector2Int(regionInfo.CoordX + direction.x, regionInfo.CoordY + direction.y);
                if (UIRegionMap.TryGetValue(key, out UIRegion adjoinUIRegion))
                {
                    if (adjoinUIRegion.RegionID != null)
                    {
                        Mode = EditMode.Disconnect;
                        adjoinUIRegion.Optional = true;
                        adjoinUIRegion.Container["Flag"].Active = true;
                    }
                }
            }
        }
    }

    void DisconnectRegion(int instanceID)
    {
        // Completes a disconnect by removing the exits between the two regions in both directions,
        // matching direction, this map and the other region's ID. Each list is walked backwards so
        // RemoveAt leaves entries still to be checked in place.
        Mode = EditMode.None;

        UIRegion adjoinUIRegion = UIRegionMap[UIIDMap[instanceID]];
        UIRegion uIRegion = UIRegionMap[EditingKey];
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
        RegionInfo adjoinRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, adjoinUIRegion.RegionID);

        Vector2Int value = new Vector2Int(adjoinRegionInfo.CoordX - regionInfo.CoordX, adjoinRegionInfo.CoordY - regionInfo.CoordY);
        int direction = GetDirection(value);
        for (int i = regionInfo.ExitInfoList.Count - 1; i >= 0; i--)
        {
            ExitInfo exitInfo = regionInfo.ExitInfoList[i];
            if (exitInfo.Direction == direction && exitInfo.LocationID == CurMapInfo.ID && exitInfo.RegionID == adjoinRegionInfo.ID)
            {
                regionInfo.ExitInfoList.RemoveAt(i);
            }
        }

        value = new Vector2Int(regionInfo.CoordX - adjoinRegionInfo.CoordX, regionInfo.CoordY - adjoinRegionInfo.CoordY);
        direction = GetDirection(value);
        for (int i = adjoinRegionInfo.ExitInfoList.Count - 1; i >= 0; i--)
        {
            ExitInfo exitInfo = adjoinRegionInfo.ExitInfoList[i];
            if (exitInfo.Direction == direction && exitInfo.LocationID == CurMapInfo.ID && exitInfo.RegionID == regionInfo.ID)
            {
                adjoinRegionInfo.ExitInfoList.RemoveAt(i);
            }
        }

        foreach (var tmp_uIRegion in UIRegionMap)
        {
            if (tmp_uIRegion.Value.Optional)
            {
                tmp_uIRegion.Value.Optional = false;
                UpdateRegionFlag(tmp_uIRegion.Value);
            }
        }

        UpdateLines();
    }

    void MoveRegionAction(int instanceID)
    {
        // Starts a move. A breadth-first walk over exits within this map marks every region
        // connected to the chosen one as Optional. The group then moves together, and MoveRegion
        // can treat cells the group already occupies as free. Only the chosen cell shows its flag;
        // the others are marked without a redraw.
        Mode = EditMode.Move;

        EditingKey = UIIDMap[instanceID];
        UIRegion uIRegion = UIRegionMap[EditingKey];
        uIRegion.Container["Flag"].Active = true;

        Queue<Vector2Int> keyQueue = QueuePool<Vector2Int>.Get();
        HashSet<string> tmpSet = HashSetPool<string>.Get();
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegion.RegionID);
        keyQueue.Enqueue(regionInfo.GetCoord());
        while (keyQueue.Count > 0)
        {
            Vector2Int key = keyQueue.Dequeue();
            UIRegion uIRegionTemp = UIRegionMap[key];
            uIRegionTemp.Optional = true;
            RegionInfo regionInfoTemp = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, uIRegionTemp.RegionID);
            foreach (var exitInfo in regionInfoTemp.ExitInfoList)
            {
                // Exits to other maps are not followed, and neither are regions already expanded.
                if (exitInfo.LocationID != CurMapInfo.ID || tmpSet.Contains(exitInfo.RegionID))
                    continue;

                RegionInfo nextRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
                keyQueue.Enqueue(nextRegionInfo.GetCoord());
            }
            tmpSet.Add(regionInfoTemp.ID);
        }
        QueuePool<Vector2Int>.Recycle(keyQueue);
        HashSetPool<string>.Recycle(tmpSet);
    }

    void MoveRegion(int instanceID)
    {
        // Completes a move to the clicked cell. A second breadth-first walk places the chosen
        // region at the clicked key and each connected region at its parent's new key plus its
        // exit's direction step. For example, a region with one exit whose step is (1, 0), dropped
        // at (2, 1), puts its neighbour at (3, 1).
        Vector2Int key = UIIDMap[instanceID];
        // Dropping the region on its own cell does nothing and leaves Move active.
        if (key == EditingKey)
            return;

        UIRegion uIRegionEditing = UIRegionMap[EditingKey];

        bool flag = true;
 
        Queue<Vector2Int> keyQueue = QueuePool<Vector2Int>.Get();
        Queue<string> idQueue = QueuePool<string>.Get();
        HashSet<string> tmpSet = HashSetPool<string>.Get();
        List<RegionInfo> regionInfoList = ListPool<RegionInfo>.Get();
        List<Vector2Int> keyList = ListPool<Vector2Int>.Get();
        // keyQueue and idQueue are filled and emptied in step, so each target key pairs with the
        // region ID that will move there.
        idQueue.Enqueue(uIRegionEditing.RegionID);
        keyQueue.Enqueue(key);
        while (idQueue.Count > 0)
        {
            Vector2Int tmp_key = keyQueue.Dequeue();
            // A target fails when it is off the current grid or holds a region outside the
            // highlighted group; the move is then abandoned and Move stays active for another
            // click.
            if (!UIRegionMap.TryGetValue(tmp_key, out UIRegion uIRegion) || (uIRegion.RegionID != null && !uIRegion.Optional))
            {
                flag = false;
                break;
            }

            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, idQueue.Dequeue());
            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                if (exitInfo.LocationID != CurMapInfo.ID || tmpSet.Contains(exitInfo.RegionID))
                    continue;

                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                Vector2Int nextKey = tmp_key + new Vector2Int(direction.x, direction.y);

                idQueue.Enqueue(exitInfo.RegionID);
                keyQueue.Enqueue(nextKey);
            }

            regionInfoList.Add(regionInfo);
            keyList.Add(tmp_key);
            tmpSet.Add(regionInfo.ID);
        }

        // Coordinates are written only after every target has been checked, so a failed move
        // leaves the map untouched.
        if (flag)
        {
            Mode = EditMode.None;
            for (int i = 0; i < regionInfoList.Count; i++)
            {
                RegionInfo tmp_regionInfo = regionInfoList[i];
                Vector2Int coord = keyList[i];
                tmp_regionInfo.CoordX = coord.x;
                tmp_regionInfo.CoordY = coord.y;
            }
            UpdateSize();
            UpdateMap();
        }

        QueuePool<Vector2Int>.Recycle(keyQueue);
        QueuePool<string>.Recycle(idQueue);
        HashSetPool<string>.Recycle(tmpSet);
        ListPool<RegionInfo>.Recycle(regionInfoList);
        ListPool<Vector2Int>.Recycle(keyList);
    }

    /// <summary>
    /// 更新地图
    /// </summary>
    void UpdateMap()
    {
        // Puts every region into the cell at its coordinate and redraws all lines. A connection
        // stored in both regions is drawn once, from whichever region is walked first, and exits
        // to other maps are never drawn. Each line is rotated from straight up toward its
        // direction: step (1, 0) gives -90 degrees and step (1, 1) gives -45.
        UILineMap.Clear();

        HashSet<string> set = HashSetPool<string>.Get();
        int lineIndex = 0;
        foreach (var item in CurMapInfo.RegionDataDict)
        {
            // The cell is found by coordinate, so UpdateSize must already cover this region's
            // coordinate.
            UIRegion key = UIRegionMap[item.Value.GetCoord()];
            key.RegionID = item.Key;
            key.Optional = false;
            key.Selected = false;

            TransformContainer container = key.Container;
            Vector3 container_pos = container.transform.localPosition;
            SetRegionInfo(key);

            for (int i = 0; i < 8; i++)
            {
                ExitInfo exitInfo = item.Value.GetExitInfo(i);
                if (exitInfo == null || exitInfo.LocationID != CurMapInfo.ID)
                {
                    continue;
                }
                // Skips exits to regions already walked, whose loop has already drawn this
                // connection.
                if (set.Contains(exitInfo.RegionID))
                {
                    continue;
                }

                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                TransformContainer lineContainer = GetLineItem(lineIndex++);
                RectTransform rectTransform = lineContainer.rectTransform;
                int rectID = rectTransform.GetInstanceID();
                UILineMap[rectID] = new KeyValuePair<string, string>(item.Key, exitInfo.RegionID);

                // Half of one cell-plus-gap step along the direction is the middle of the gap.
                // With cells 100 wide and LineLength 20, an east line sits 60 to the right of the
                // cell centre.
                rectTransform.anchoredPosition = new Vector2(container_pos.x + direction.x * (RegionWidth + LineLength) * 0.5f,
                   container_pos.y + direction.y * (RegionHeight + LineLength) * 0.5f);
                rectTransform.localEulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, new Vector2(direction.x, direction.y)));

                // Straight lines span the plain gap and diagonal ones the longer SlantLength.
                if (direction.IsStraight())
                {
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, LineLength);
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, SlantLength);
                }
            }
            set.Add(item.Key);
        }
        LineList.TrimItem(lineIndex);
        HashSetPool<string>.Recycle(set);
    }

    void UpdateLines()
    {
        // Redraws only the lines, by the same rules as UpdateMap, and leaves cell contents and
        // highlights alone. It is used after connect, disconnect and line deletion, which change
        // exits but not positions.
        HashSet<string> set = HashSetPool<string>.Get();
        int lineIndex = 0;
        foreach (var item in CurMapInfo.RegionDataDict)
        {
            UIRegion key = UIRegionMap[item.Value.GetCoord()];

            TransformContainer container = key.Container;
            Vector3 container_pos = container.transform.localPosition;

            for (int i = 0; i < 8; i++)
            {
                ExitInfo exitInfo = item.Value.GetExitInfo(i);
                if (exitInfo == null || exitInfo.LocationID != CurMapInfo.ID)
                {
                    continue;
                }
                if (set.Contains(exitInfo.RegionID))
                {
                    continue;
                }

                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                TransformContainer lineContainer = GetLineItem(lineIndex++);
                RectTransform rectTransform = lineContainer.rectTransform;
                int rectID = rectTransform.GetInstanceID();
                UILineMap[rectID] = new KeyValuePair<string, string>(item.Key, exitInfo.RegionID);

                rectTransform.anchoredPosition = new Vector2(container_pos.x + direction.x * (RegionWidth + LineLength) * 0.5f,
                   container_pos.y + direction.y * (RegionHeight + LineLength) * 0.5f);
                rectTransform.localEulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, new Vector2(direction.x, direction.y)));

                if (direction.IsStraight())
                {
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, LineLength);
                }
                else
                {
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, SlantLength);
                }
            }
            set.Add(item.Key);
        }
        LineList.TrimItem(lineIndex);
        HashSetPool<string>.Recycle(set);
    }

    #endregion

    void Update()
    {
        // Runs every frame but acts only while the panel is open and not covered by another panel.
        if (!isOpen)
            return;

        if (Mode == EditMode.None)
        {
            // Testing anyKeyDown first skips the arrow-key checks on frames with no key press.
            if (Input.anyKeyDown && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out _))
            {
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    MoveMap(1);
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    MoveMap(6);
                }
                else if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    MoveMap(3);
                }
                else if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    MoveMap(4);
                }
            }
        }
        else if (Mode == EditMode.DeleteLine)
        {
            if (Input.GetKeyDown(KeyCode.Delete) && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out _))
            {
                if (m_selectedLine)
                {
                    Mode = EditMode.None;

                    int rectID = m_selectedLine.GetInstanceID();
                    // The mark is cleared and the mode reset before the lookup, so a line missing
                    // from UILineMap simply ends the mode.
                    mContainer[m_selectedLine]["mark"].Active = false;
                    m_selectedLine = null;
                    if (UILineMap.TryGetValue(rectID, out KeyValuePair<string, string> pair))
                    {
                        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, pair.Key);
                        RegionInfo adjoinRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurMapInfo.ID, pair.Value);

                        // Removes the connection from both regions, each exit found by the
                        // offset-derived direction and the other region's ID, then redraws only
                        // the lines.
                        Vector2Int value = new Vector2Int(adjoinRegionInfo.CoordX - regionInfo.CoordX, adjoinRegionInfo.CoordY - regionInfo.CoordY);
                        int direction = GetDirection(value);
                        for (int i = regionInfo.ExitInfoList.Count - 1; i >= 0; i--)
                        {
                            ExitInfo exitInfo = regionInfo.ExitInfoList[i];
                            if (exitInfo.Direction == direction && exitInfo.LocationID == CurMapInfo.ID && exitInfo.RegionID == adjoinRegionInfo.ID)
                            {
                                regionInfo.ExitInfoList.RemoveAt(i);
                            }
                        }

                        value = new Vector2Int(regionInfo.CoordX - adjoinRegionInfo.CoordX, regionInfo.CoordY - adjoinRegionInfo.CoordY);
                        direction = GetDirection(value);
                        for (int i = adjoinRegionInfo.ExitInfoList.Count - 1; i >= 0; i--)
                        {
                            ExitInfo exitInfo = adjoinRegionInfo.ExitInfoList[i];
                            if (exitInfo.Direction == direction && exitInfo.LocationID == CurMapInfo.ID && exitInfo.RegionID == regionInfo.ID)
                            {
                                adjoinRegionInfo.ExitInfoList.RemoveAt(i);
                            }
                        }
                        UpdateLines();
                    }
                }
            }
        }
    }

    public override void OnCancel()
    {
        // Cancel steps back one level at a time. First it leaves the active mode, unmarking a
        // chosen line and rebuilding to drop the highlights. Otherwise it clears the selection,
        // and otherwise it closes the panel, asking first whether to save when a map is loaded.
        if (Mode != EditMode.None)
        {
            Mode = EditMode.None;
            if (m_selectedLine)
            {
                mContainer[m_selectedLine]["mark"].Active = false;
                m_selectedLine = null;
            }

            // UpdateMap resets Optional and Selected on every region cell, which removes the
            // mode's highlights.
            UpdateMap();
        }
        else
        {
            if (m_SelectedUIRegionList.Count > 0)
            {
                ClearSelected();
            }
            else
            {
                if (CurMapInfo != null)
                {
                    // Saves when the prompt reports true, then closes the panel whatever value the
                    // prompt passes.
                    Action<bool> callback = confirm =>
                    {
                        if (confirm)
                        {
                            OnSaveBtn();
                        }
                        base.OnCancel();
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Content = "关闭前是否保存当前地图？", Callback = callback, Buttons = PromptButton.Yes | PromptButton.No | PromptButton.Cancel });
                }
                else
                {
                    base.OnCancel();
                }
            }
        }
    }
}

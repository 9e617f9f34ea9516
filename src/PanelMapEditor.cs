/*
 * Edits one map at a time in the Unity editor UI: its regions, the exits that link them in eight
 * directions, the entities placed in them, and a set of map flags that only preview which exits
 * would be visible. Init wires every widget once, Show borrows pooled lists that Hide hands back,
 * and opening a map loads it through MapModel and MapEntityModel before UpdateRegionList rebuilds
 * the region dropdown. The dropdown's change event feeds OnRegionSelect, which sets mCurRegionID
 * and calls ShowRegionInfo to refresh the entity list and both exit views. mRegionIDList stays
 * index-aligned with the dropdown options, and edits pass through CanEditMap or CanEditMapEntity,
 * which compare mod IDs with ModManager.CurModID.
 */
using System.Collections.Generic;
using System.Linq;
using Custom.Distribution;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EventType = UnityEngine.EventType;

/// <summary>
/// Panel hosted by UIManager; mContainer (widget lookup by name or transform) and isOpen are
/// inherited, since this class does not declare them.
/// </summary>
public class PanelMapEditor : PanelBase
{
    /// <summary>
    /// Shared editor frame: Init gives it the close handler and adds the open, save-map and
    /// save-entities buttons.
    /// </summary>
    public EditorPanel EditorPanel;
    /// <summary>
    /// Tree of entity templates for the chosen catalog type; selecting a leaf creates entities in
    /// the current region (see OnTreeViewSelected).
    /// </summary>
    public TreeViewEntity CatalogTree;
    /// <summary>
    /// Data source behind CatalogTree, cleared and refilled by UpdateCatalogList from mCatalogType.
    /// </summary>
    public TreeViewEntityData TreeViewEntityData;
    /// <summary>
    /// Substring filter over tree item names; an empty value on end of edit restores every node.
    /// </summary>
    public TMP_InputField FilterNameInput;
    /// <summary>
    /// Virtualized list whose row count is set with SetDynamicTotalCount and whose rows are filled
    /// by InitEntityItem reading EntityIDList by index.
    /// </summary>
    public ItemList EntityItemList;
    /// <summary>
    /// Holds the region boxes of the overview map; its RectTransform is sized in InitSmallMap and
    /// moved in OnShowMapBtnClick, and its template size gives HalfRegionWidth and
    /// HalfRegionHeight.
    /// </summary>
    public ItemList mAllRegionList;
    /// <summary>
    /// Connector lines drawn between region boxes on the overview map.
    /// </summary>
    public ItemList LineList;
    /// <summary>
    /// One toggle per entity type, created in Init; turning one on switches the catalog tree to
    /// that type.
    /// </summary>
    public ItemList CatalogToggleItemList;
    public ItemList FlagItemList;
    /// <summary>
    /// Indexed by direction 0 to 7 in UpdateExit, so it needs at least eight lists, one per
    /// direction slot around the center region.
    /// </summary>
    public ItemList[] RegionItemLists;

    public InfoButtonUI ShopTypeBtn;
    public InfoButtonUI IconBtn;
    public InfoButtonUI BattleBGBtn;
    
    /// <summary>
    /// Empty means no map is open; most handlers check this before touching MapModel.
    /// </summary>
    private string mCurLocationID;
    private string mCurRegionID;
    private CustomDropdown mRegionDropdown;
    /// <summary>
    /// Region IDs of the open map in dropdown order; index i here is option i in mRegionDropdown,
    /// so every insert or removal must hit both at the same index.
    /// </summary>
    private List<string> mRegionIDList;
    /// <summary>
    /// Used as a set of flags that are switched on (values are only ever true); passed to
    /// GetExitInfos and GetDisplayableExitInfo so exit views show what a player holding these flags
    /// would see. Cleared whenever a map is opened.
    /// </summary>
    private Dictionary<string, bool> mMapFlags;
    private ItemList mAllExitItemList;
    
    /// <summary>
    /// Cached delegate handed to the exit editor; it refreshes both the per-direction view and the
    /// full exit list after an exit changes.
    /// </summary>
    private System.Action mEditExitCallback;

    /// <summary>
    /// False lists only the current region's entities; true lists every entity of the open map and
    /// changes row labels in InitEntityItem.
    /// </summary>
    private bool ShowAllEntities = false;
    
    /// <summary>
    /// Half the size of a region box, taken from the template in Init; used to start a connector
    /// line at the box edge rather than its center.
    /// </summary>
    private float HalfRegionWidth;
    private float HalfRegionHeight;

    /// <summary>
    /// Both lists are taken from ListPool in Show and returned in Hide, so they only exist while
    /// the panel is shown.
    /// </summary>
    private List<string> FlagIDList;
    private List<string> EntityIDList;
    
    /// <summary>
    /// Runs once per panel instance: binds buttons, toggles, dropdown and lists; per-open state is
    /// reset in Show instead.
    /// </summary>
    public override void Init(params object[] args)
    {
        // The editor frame's close button goes through OnCloseBtnClick, which offers to save
        // before closing.
        EditorPanel.Init(OnCloseBtnClick);
        EditorPanel.CreateButton("打开地图", OnOpenBtnClick);
        EditorPanel.CreateButton("保存地图", OnSaveMapBtnClick);
        EditorPanel.CreateButton("保存实体", OnSaveEntitiesBtnClick);
        
        // The name, description, attributes and property buttons each switch to a batch edit over
        // regions picked from a list when left Ctrl is held; the tooltips set here describe that.
        mContainer["NameEditBtn"].SetButtonOnClick(OnNameEditBtnClick);
        mContainer["NameEditBtn"].ToolTip.Init(PanelEnum.ToolTip, "按住左Ctrl键点击，可批量修改地点名字");
        mContainer["DescEditBtn"].SetButtonOnClick(OnDescEditBtnClick);
        mContainer["DescEditBtn"].ToolTip.Init(PanelEnum.ToolTip, "按住左Ctrl键点击，可批量修改地点描述");
        mContainer["NewRegionBtn"].SetButtonOnClick(OnNewRegionBtnClick);
        mContainer["DeleteRegionBtn"].SetButtonOnClick(OnDeleteRegionBtnClick);
        mContainer["AddRegionEntityBtn"].SetButtonOnClick(OnAddRegionEntityBtnClick);
        mContainer["ShownToggle"].SetToggleOnValueChanged(OnShownToggle);
        mContainer["IndoorToggle"].SetToggleOnValueChanged(OnIndoorToggle);
        mContainer["ShowMapBtn"].SetButtonOnClick(OnShowMapBtnClick);
        mContainer["CloseMapBtn"].SetButtonOnClick(OnCloseMapBtnClick);
        mContainer["SetStartBtn"].SetButtonOnClick(OnSetStartBtnClick);
        mContainer["SetMapCenterBtn"].SetButtonOnClick(OnSetMapCenterBtnClick);
        mContainer["EditAttributesBtn"].SetButtonOnClick(OnEditAttributesBtn);
        mContainer["EditPropertyBtn"].SetButtonOnClick(OnEditPropertyBtn);
        mContainer["EditAttributesBtn"].ToolTip.Init(PanelEnum.ToolTip, "按住左Ctrl键点击，可批量修改地点特性");
        mContainer["EditPropertyBtn"].ToolTip.Init(PanelEnum.ToolTip, "按住左Ctrl键点击，可批量修改地点属性");
        mContainer["SetMapCenterBtn"].ToolTip.Init(PanelEnum.ToolTip, "将当前区域设为地图总览的起点，生成地图总览时将从该区域开始遍历");
        mContainer["SetStartBtn"].ToolTip.Init(PanelEnum.ToolTip, "将当前区域设为地图起点，通过马车或坐船进入该地图时将移动到当前区域");
        
        // The region ID edit button is forced visible while the move-region button is hidden but
        // still wired.
        mContainer["RegionIDEditBtn"].Active = true;
        mContainer["RegionIDEditBtn"].SetButtonOnClick(OnRegionIDEditBtnClick);
        
        mContainer["MoveRegionBtn"].Active = false;
        mContainer["MoveRegionBtn"].SetButtonOnClick(OnMoveRegionBtnClick);
        
        // Created once and reused across shows; Hide clears them rather than dropping them.
        mRegionIDList = new List<string>();
        mMapFlags = new Dictionary<string, bool>();
        
        // Every region selection, including those made by code assigning mRegionDropdown.value,
        // ends in OnRegionSelect.
        mRegionDropdown = mContainer["RegionDropdown"].GetComponent<CustomDropdown>();
        mRegionDropdown.onValueChanged.AddListener(OnRegionSelect);
        
        BattleBGBtn.SetOnEditBtn(OnBattleBGSelectBtn);
        BattleBGBtn.SetOnClearBtn(OnBattleBGClearBtn);
        
        ShopTypeBtn.SetOnEditBtn(OnEditShopTypeBtn);
        ShopTypeBtn.SetOnClearBtn(OnClearShopTypeBtn);
        
        IconBtn.SetOnEditBtn(OnIconSelectBtn);
        IconBtn.SetOnClearBtn(OnIconClearBtn);

        EntityItemList.Init(InitEntityItem);
        mAllRegionList.Init();
        LineList.Init();

        // The template is read as a RectTransform; a template of 100 by 50 would give half extents
        // of 50 and 25.
        RectTransform template = mAllRegionList.m_template as RectTransform;
        HalfRegionWidth = template.rect.width * 0.5f;
        HalfRegionHeight = template.rect.height * 0.5f;
        
        // Eight exit edit buttons named EditBtn0 to EditBtn7, one per direction slot.
        for (int dir = 0; dir < 8; dir++)
        {
            // A C# for loop shares one variable across iterations, so each lambda needs its own
            // copy; without it every button would see dir after the loop ends, which is 8.
            int tempDir = dir;
            mContainer["EditBtn" + dir].SetButtonOnClick(() =>
            {
                if (CanEditMap())
                {
                    OnExitEditBtn(tempDir);
                }
            });
        }

        foreach (var itemList in RegionItemLists)
        {
            itemList.Init();
        }
        
        // The all-exit list lives inside the container tree rather than in a serialized field, so
        // it is looked up by name.
        mAllExitItemList = mContainer["AllExitItemList"].ItemList;
        mAllExitItemList.Init();
        // Stored once so the same delegate instance is passed each time an exit editor opens.
        mEditExitCallback = OnEditExitInfoCallback;
        
        FlagItemList.Init(InitFlagItem);

        mContainer["AddFlagBtn"].SetButtonOnClick(OnAddFlagBtnClick);

        // The two entity-list toggles act only when turned on, so switching between them rebuilds
        // the list once, not once for the toggle going off as well.
        mContainer["CurEntityListToggle"].SetToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                ShowAllEntities = false;
                ShowEntityList(true);
            }
        });
        mContainer["AllEntityListToggle"].SetToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                ShowAllEntities = true;
                ShowEntityList(true);
            }
        });

        CatalogToggleItemList.Init();
        // Creates one catalog toggle for each MapEntityType from Character up to int value 3;
        // catalogType copies the value so each toggle's lambda keeps its own type.
        for (MapEntityType i = MapEntityType.Character; (int) i < 4; i++)
        {
            int catalogType = (int) i;
            var container = mContainer[CatalogToggleItemList.InstantiateItem()];
            container["Label"].TextMeshProUGUI.text = i.ToChinese();
            // Turning a catalog toggle on records the type, clears the name filter and rebuilds
            // the tree for that type.
            container.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    mCatalogType = catalogType;
                    FilterNameInput.text = string.Empty;
                    UpdateCatalogList();
                }
            });
        }
        
        CatalogTree.NodeSelected.AddListener(OnTreeViewSelected);
        // On end of edit, a cancelled edit clears GameTempValue.CanCancel; then an empty value
        // shows every node and any other value filters by name.
        FilterNameInput.onEndEdit.AddListener((string value) =>
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }

            if (string.IsNullOrEmpty(value))
            {
                ResetNameFilter();
            }
            else
            {
                FilterByName();
            }
        });
        
        mContainer["CloseEntityRootBtn"].SetButtonOnClick(() =>
        {
            mContainer["EntityRoot"].Active = false;
        });
    }

    /// <summary>
    /// Writes the region's shown-on-map flag; if no map is loaded or it belongs to another mod, the
    /// toggle is put back with SetIsOnWithoutNotify, so the click is undone without re-entering
    /// this handler.
    /// </summary>
    private void OnShownToggle(bool isOn)
    {
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
        if (mapInfo == null || mapInfo.ModID != ModManager.CurModID)
        {
            mContainer["ShownToggle"].Toggle.SetIsOnWithoutNotify(!isOn);
            return;
        }

        var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        region.IsShownOnMap = isOn;
        // The dropdown label depends on IsShownOnMap (see GetRegionNameInDropdown), so the current
        // option's text is rebuilt.
        mRegionDropdown.options[mRegionDropdown.value].text = GetRegionNameInDropdown(mCurLocationID, region);
    }
    
    /// <summary>
    /// Same guard as OnShownToggle, then writes the region's indoor flag; no label depends on it.
    /// </summary>
    private void OnIndoorToggle(bool isOn)
    {
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
        if (mapInfo == null || mapInfo.ModID != ModManager.CurModID)
        {
            mContainer["IndoorToggle"].Toggle.SetIsOnWithoutNotify(!isOn);
            return;
        }

        var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        region.IsIndoor = isOn;
    }

    public override void UnInit()
    {

    }

    /// <summary>
    /// Resets to a no-map state each time the panel opens: borrows the pooled lists, hides content
    /// and overview, and selects the first catalog type.
    /// </summary>
    public override void Show(params object[] args)
    {
        EntityIDList = ListPool<string>.Get();
        FlagIDList = ListPool<string>.Get();
        
        mCurRegionID = string.Empty;
        mCurLocationID = string.Empty;
        mContainer["ContentRoot"].Active = false;
        mContainer["MapRoot"].Active = false;
        mContainer["Title"].Text.text = string.Empty;

        // All catalog toggles are cleared without events, then the first is set on and its event
        // raised by hand, so the catalog handler runs even if that toggle was already on.
        for (var i = 0; i < CatalogToggleItemList.Count; i++)
        {
            mContainer[CatalogToggleItemList.GetItem(i)].Toggle.SetIsOnWithoutNotify(false);
        }
        
        mContainer[CatalogToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[CatalogToggleItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
    }

    public override void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// Drops per-open state; list counts are set to zero before the backing lists go back to the
    /// pool, so the virtualized lists no longer count rows in them.
    /// </summary>
    public override void Hide()
    {
        mRegionIDList.Clear();
        mMapFlags.Clear();
        TreeViewEntityData.Clear();
        
        EntityItemList.SetDynamicTotalCount(0);
        FlagItemList.SetDynamicTotalCount(0);
        
        ListPool<string>.Recycle(EntityIDList);
        ListPool<string>.Recycle(FlagIDList);
    }

    /// <summary>
    /// Opens the entity picker, clearing the name filter only when it was closed; an already open
    /// picker keeps its filter text.
    /// </summary>
    private void ShowEntitySelectRoot()
    {
        if (mContainer["EntityRoot"].Active)
        {
            return;
        }
        
        FilterNameInput.text = string.Empty;
        mContainer["EntityRoot"].Active = true;
    }

    /// <summary>
    /// Rebuilds the tree from scratch for mCatalogType, which Show and the catalog toggles set
    /// before calling this.
    /// </summary>
    private void UpdateCatalogList()
    {
        TreeViewEntityData.Clear();
        TreeViewEntityData.UpdateData(0, mCatalogType, null);
    }

    /// <summary>
    /// With a map open, asks whether to save first; a true answer saves the map and its entities,
    /// and the panel closes whenever the prompt's callback runs, whatever the answer. With no map
    /// open it closes at once.
    /// </summary>
    public void OnCloseBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            System.Action<bool> onPromptCallback = (bool confirm) =>
            {
                if (confirm)
                {
                    OnSaveMapBtnClick();
                    OnSaveEntitiesBtnClick();
                }
                
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData
                {
                    Content = "关闭前是否保存当前地图？",
                    Callback = onPromptCallback,
                    Buttons = PromptButton.Yes | PromptButton.No | PromptButton.Cancel,
                });
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }
    
    /// <summary>
    /// Cancel closes one layer at a time: the entity picker first, then the overview map, and only
    /// then the panel through the save prompt.
    /// </summary>
    public override void OnCancel()
    {
        if (mContainer["EntityRoot"].Active)
        {
            mContainer["EntityRoot"].Active = false;
            return;
        }
        if (mContainer["MapRoot"].Active)
        {
            mContainer["MapRoot"].Active = false;
            return;
        }
        OnCloseBtnClick();
    }

    /// <summary>
    /// Without left Ctrl, edits the current region's name; with it, picks regions in a list and
    /// gives them all one name. Both paths need an open map and an editable one.
    /// </summary>
    public void OnNameEditBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            if (CanEditMap())
            {
                if (!Input.GetKey(KeyCode.LeftControl))
                {
                    // Captured before the editor opens, so the callback writes to this region even
                    // if the selection changes meanwhile.
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);

                    System.Action<string> onEditCallback = (string value) =>
                    {
                        // The name is stored in the region's language data under the Name key; the
                        // label, the current dropdown option and the center box of the exit view
                        // are then updated to match.
                        regionInfo.GetLanguageData().Map["Name"] = value;
                        
                        mContainer["RegionName"].TextMeshProUGUI.text = value;
                        mRegionDropdown.options[mRegionDropdown.value].text = GetRegionNameInDropdown(mCurLocationID, regionInfo);
                        mRegionDropdown.RefreshShownValue();

                        mContainer["CenterRegion"]["Name"].TextMeshProUGUI.text = value;
                    };
                    
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
                        new EditorStringArgs(regionInfo.GetName(), onEditCallback, TMP_InputField.LineType.SingleLine));
                }
                else
                {
                    System.Action<List<KeyValuePair<string, string>>> onCallback =
                        (List<KeyValuePair<string, string>> mapRegions) =>
                        {

                            // Batch callback: the string editor starts empty and its result is
                            // written to every picked region.
                            System.Action<string> onEditCallback = (string value) =>
                            {
                                foreach (var kv in mapRegions)
                                {
                                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance
                                        .GetRegionInfo(kv.Key, kv.Value);
                                    regionInfo.GetLanguageData().Map["Name"] = value;
                                    // The option index is found by region ID in mRegionIDList,
                                    // which mirrors the dropdown options.
                                    var index = mRegionIDList.IndexOf(kv.Value);
                                    mRegionDropdown.options[index].text = GetRegionNameInDropdown(kv.Key, regionInfo);
                                    if (kv.Value.Equals(mCurRegionID))
                                    {
                                        mContainer["RegionName"].TextMeshProUGUI.text = value;
                                        mRegionDropdown.RefreshShownValue();
                                    }
                                }
                                // Refreshes the whole region view once after all picked regions
                                // are renamed.
                                ShowRegionInfo();
                            };

                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
                                new EditorStringArgs(string.Empty, onEditCallback,
                                    TMP_InputField.LineType.SingleLine));
                        };
                    
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion,
                        mCurLocationID, int.MaxValue, onCallback);
                }
            }
        }
    }
    
    /// <summary>
    /// Same two paths as the name edit, but for the Desc key and with a multi-line editor; only the
    /// description label needs refreshing.
    /// </summary>
    public void OnDescEditBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            if (CanEditMap())
            {
                if (!Input.GetKey(KeyCode.LeftControl))
                {
                    var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
                    System.Action<string> onEditCallback = (string value) =>
                    {
                        regionData.GetLanguageData().Map["Desc"] = value;
                        
                        mContainer["RegionDesc"].TextMeshProUGUI.text = value;
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
                        new EditorStringArgs(regionData.GetDesc(), onEditCallback,
                            TMP_InputField.LineType.MultiLineSubmit));
                }
                else
                {
                    System.Action<List<KeyValuePair<string, string>>> onCallback =
                        (List<KeyValuePair<string, string>> mapRegions) =>
                        {

                            System.Action<string> onEditCallback = (string value) =>
                            {
                                foreach (var kv in mapRegions)
                                {
                                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance
                                        .GetRegionInfo(kv.Key, kv.Value);
                                    regionInfo.GetLanguageData().Map["Desc"] = value;
                                    if (kv.Value.Equals(mCurRegionID))
                                    {
                                        mContainer["RegionDesc"].TextMeshProUGUI.text = value;
                                    }
                                }
                            };

                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
                                new EditorStringArgs(string.Empty, onEditCallback,
                                    TMP_InputField.LineType.MultiLineSubmit));
                        };
                    
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion,
                        mCurLocationID, int.MaxValue, onCallback);
                }
            }
        }
    }

    /// <summary>
    /// Offers to save the open map before the map picker appears; with nothing open it goes
    /// straight to the picker.
    /// </summary>
    public void OnOpenBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            System.Action<bool> onPromptCallback = (bool confirm) =>
            {
                if (confirm)
                {
                    OnSaveMapBtnClick();
                    OnSaveEntitiesBtnClick();
                }
                
                OpenMap();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData
                {
                    Content = "打开新地图前是否保存当前地图",
                    Callback = onPromptCallback,
                    Buttons = PromptButton.Yes | PromptButton.No | PromptButton.Cancel,
                });
        }
        else
        {
            OpenMap();
        }
    }

    /// <summary>
    /// Opens the map picker for the current mod and loads the first chosen map with its entities,
    /// starting at the map's start region.
    /// </summary>
    private void OpenMap()
    {
        System.Action<List<string>> onCallback = (List<string> locationIDs) =>
        {
            // Flags are per map preview, so they are cleared and the flag list is rebuilt with
            // scroll reset before the new map loads.
            mMapFlags.Clear();
            UpdateAllFlagList(true);
            mContainer["ContentRoot"].Active = true;
            // The map info is read before loading to learn which mod owns it, as LoadMapByEditor
            // needs that mod ID.
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationIDs[0]);
            SingletonMonoBehaviour<MapModel>.Instance.LoadMapByEditor(locationIDs[0], mapInfo.ModID);
            // mCurLocationID must be set before UpdateRegionList, because OnRegionSelect does
            // nothing while it is empty.
            mCurLocationID = locationIDs[0];
            OnCloseMapBtnClick();
            SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntitiesByEditor(mCurLocationID);

            mCurRegionID = mapInfo.StartRegionID;
            mContainer["Title"].Text.text = mapInfo.ID + " - " + mapInfo.GetName();
            // Rebuilding the dropdown selects mCurRegionID and, through the selection event, shows
            // the region.
            UpdateRegionList();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMap, 
            mCurLocationID, onCallback, 1, ModManager.CurModID);
    }

    /// <summary>
    /// Label for a dropdown option: name and ID, prefixed with a red tag when the region has no
    /// exits (null or empty list) or a different red tag when it is hidden on the map. The no-exit
    /// check comes first, so a hidden region without exits gets only the first tag.
    /// </summary>
    private string GetRegionNameInDropdown(string mapID, RegionInfo regionInfo)
    {
        string content;
        if (regionInfo.ExitInfoList == null || regionInfo.ExitInfoList.Count == 0)
        {
            content = Singleton<LocalizationManager>.Instance.Format("<color=#ff0000>[独]</color>{0}（{1}）",
                regionInfo.GetName(), regionInfo.ID);
        }
        else if (!regionInfo.IsShownOnMap)
        {
            content = Singleton<LocalizationManager>.Instance.Format("<color=#ff0000>[隐]</color>{0}（{1}）",
                regionInfo.GetName(), regionInfo.ID);
        }
        else
        {
            content = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", regionInfo.GetName(), regionInfo.ID);
        }

        return content;
    }

    /// <summary>
    /// Rebuilds the dropdown from the open map's regions and selects mCurRegionID, falling back to
    /// the first option when that ID is absent.
    /// </summary>
    private void UpdateRegionList()
    {
        mRegionDropdown.ClearOptions();
        mRegionIDList.Clear();
        var optionIndex = 0;
        var mapData = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
        foreach (var kv in mapData.RegionDataDict)
        {
            mRegionIDList.Add(kv.Value.ID);
        }
        // Sorted with Custom.Util.numericComparer; option i is then built from mRegionIDList[i],
        // keeping both aligned.
        mRegionIDList.Sort(Custom.Util.numericComparer);
        
        var n = mRegionIDList.Count;
        for (var i = 0; i < n; i++)
        {
            var regionID = mRegionIDList[i];
            var regionInfo = mapData.RegionDataDict[regionID];
            var optionData = new Dropdown.OptionData
            {
                text = GetRegionNameInDropdown(mCurLocationID, regionInfo),
            };
            mRegionDropdown.options.Add(optionData);
            if (regionID.Equals(mCurRegionID))
            {
                optionIndex = i;
            }
        }
        // Assigning an unchanged value raises no change event, so the event is raised by hand;
        // either way OnRegionSelect runs and the region view is rebuilt.
        if (mRegionDropdown.value != optionIndex)
        {
            mRegionDropdown.value = optionIndex;
        }
        else
        {
            mRegionDropdown.onValueChanged.Invoke(optionIndex);
        }
        
        mRegionDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Ignored while no map is open, so clearing or filling the dropdown before a map loads has no
    /// effect.
    /// </summary>
    public void OnRegionSelect(int index)
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            mCurRegionID = mRegionIDList[index];

            ShowRegionInfo();
        }
    }

    /// <summary>
    /// Follows an exit: within the open map it selects the target through the dropdown (an ID not
    /// in the list does nothing); for another map it offers to save, then loads that map and its
    /// entities and selects the target region.
    /// </summary>
    public void OnRegionBtnClick(string locationID, string regionID)
    {
        if (locationID.Equals(mCurLocationID))
        {
            var n = mRegionIDList.Count;
            for (var i = 0; i < n; i++)
            {
                if (regionID.Equals(mRegionIDList[i]))
                {
                    mRegionDropdown.value = i;
                    mRegionDropdown.RefreshShownValue();
                    return;
                }
            }
        }
        else
        {
            System.Action<bool> onPromptCallback = (bool confirm) =>
            {
                if (confirm)
                {
                    OnSaveMapBtnClick();
                    OnSaveEntitiesBtnClick();
                }
                
                // Unlike OpenMap, mCurLocationID is set before loading and the map flags are kept;
                // mCurRegionID is set before UpdateRegionList so the target region is the one
                // selected.
                mContainer["ContentRoot"].Active = true;
                
                var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationID);
                mCurLocationID = locationID;
                SingletonMonoBehaviour<MapModel>.Instance.LoadMapByEditor(locationID, mapInfo.ModID);
                SingletonMonoBehaviour<MapEntityModel>.Instance.LoadEntitiesByEditor(mCurLocationID);

                mCurRegionID = regionID;
                mContainer["Title"].Text.text = mapInfo.ID + " - " + mapInfo.GetName();
                UpdateRegionList();
                OnCloseMapBtnClick();
            };
            
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData
                {
                    Content = "将要跳转到其他地图，是否保存当前地图？",
                    Callback = onPromptCallback,
                    Buttons = PromptButton.Yes | PromptButton.No | PromptButton.Cancel,
                });
        }
    }

    /// <summary>
    /// Clears the battle background of the current region and its label, for editable maps only.
    /// </summary>
    private void OnBattleBGClearBtn()
    {
        var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        if (region != null)
        {
            if (CanEditMap())
            {    
                region.BattleBG = string.Empty;
                BattleBGBtn.SetText(region.BattleBG);
            }
        }
    }

    /// <summary>
    /// Opens the image picker; the chosen sprite's LongName is stored with a .png suffix added when
    /// missing, so forest becomes forest.png and forest.png stays as it is.
    /// </summary>
    private void OnBattleBGSelectBtn()
    {
        var centerRegionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        if (centerRegionData != null)
        {
            if (CanEditMap())
            {
                var panelImagePicker = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
                panelImagePicker.OnSelect = (AnimSprite s) =>
                {
                    if (s.LongName.EndsWith(".png"))
                    {
                        centerRegionData.BattleBG = s.LongName;
                    }
                    else
                    {
                        centerRegionData.BattleBG = s.LongName + ".png";
                    }
                    BattleBGBtn.SetText(centerRegionData.BattleBG);
                };
            }
        }
    }
    
        
    /// <summary>
    /// Clears the region's custom icon and its label, for editable maps only.
    /// </summary>
    private void OnIconClearBtn()
    {
        var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        if (region != null)
        {
            if (CanEditMap())
            {    
                region.CustomIcon = string.Empty;
                IconBtn.SetText(region.CustomIcon);
            }
        }
    }

    /// <summary>
    /// Same picker flow as the battle background, storing into CustomIcon with the same .png rule.
    /// </summary>
    private void OnIconSelectBtn()
    {
        var centerRegionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        if (centerRegionData != null)
        {
            if (CanEditMap())
            {
                var panelImagePicker = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
                panelImagePicker.OnSelect = (AnimSprite s) =>
                {
                    if (s.LongName.EndsWith(".png"))
                    {
                        centerRegionData.CustomIcon = s.LongName;
                    }
                    else
                    {
                        centerRegionData.CustomIcon = s.LongName + ".png";
                    }
                    IconBtn.SetText(centerRegionData.CustomIcon);
                };
            }
        }
    }
    
    /// <summary>
    /// Fills the region detail view from MapModel for mCurRegionID, then rebuilds the entity list
    /// and both exit views.
    /// </summary>
    public void ShowRegionInfo()
    {
        var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);

        mContainer["RegionIDText"].TextMeshProUGUI.text = regionData.ID;
        mContainer["RegionName"].TextMeshProUGUI.text = regionData.GetName();
        mContainer["RegionDesc"].TextMeshProUGUI.text = regionData.GetDesc();

        // A negative RegionShopType means no shop (OnClearShopTypeBtn stores -1); zero or more is
        // shown as that ShopType's label.
        if (regionData.RegionShopType >= 0)
        {
            ShopTypeBtn.SetText(((ShopType)regionData.RegionShopType).ToChinese());
        }
        else
        {
            ShopTypeBtn.SetText(string.Empty);
        }

        IconBtn.SetText(regionData.CustomIcon);
        BattleBGBtn.SetText(regionData.BattleBG);
        
        ShowEntityList(true);
        
        UpdateExit();
        UpdateAllExitList();
    }

    /// <summary>
    /// Refills EntityIDList and resizes the virtualized list; scrollToTop is false after edits so
    /// the view keeps its place.
    /// </summary>
    public void ShowEntityList(bool scrollToTop)
    {
        EntityIDList.Clear();

        if (!ShowAllEntities)
        {
            var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
            if (regionData != null)
            {
                // In current-region mode the region's own list is sorted in place, so the model's
                // order changes too, and then copied.
                regionData.EntityIDList.Sort(SingletonMonoBehaviour<MapEntityModel>.Instance.SortEditorEntityList);
                EntityIDList.AddRange(regionData.EntityIDList);
            }
        }
        else
        {
            // In all-entities mode the IDs of every region are gathered and only the copy is
            // sorted.
            var mapData = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
            if (mapData != null)
            {
                foreach (var kv in mapData.RegionDataDict)
                {
                    var regionInfo = kv.Value;
                    EntityIDList.AddRange(regionInfo.EntityIDList);
                }
                EntityIDList.Sort(SingletonMonoBehaviour<MapEntityModel>.Instance.SortEditorEntityList);
            }
        }
        
        EntityItemList.SetDynamicTotalCount(EntityIDList.Count, scrollToTop);
    }

    /// <summary>
    /// Called by the virtualized list for each row it shows; index is into EntityIDList.
    /// </summary>
    private void InitEntityItem(Transform trans, int index)
    {
        var entityID = EntityIDList[index];
        var container = mContainer[trans];

        var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        if (!ShowAllEntities)
        {
            container["Name"].TextMeshProUGUI.text = entityInfo.GetEditorName();
        }
        else
        {
            // In all-entities mode the row also names the entity's region, as editor name - region
            // name(region ID).
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityInfo.LocationID, entityInfo.RegionID);
            container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}({2})", 
                entityInfo.GetEditorName(), regionInfo.GetName(), regionInfo.ID);
        }
        container["EntityID"].TextMeshProUGUI.text = entityID;
        
        // Edit and delete are checked against the entity's own mod ID, not the map's, so entities
        // owned by another mod are refused even inside an editable map.
        container["EditBtn"].SetButtonOnClick(() =>
        {
            if (CanEditMapEntity(entityID))
            {
                OnEditEntityBtn(entityID);
            }
        });
        container["DeleteBtn"].SetButtonOnClick(() =>
        {
            if (CanEditMapEntity(entityID))
            {
                OnDeleteEntityBtn(entityID);
            }
        });
    }
    
    /// <summary>
    /// Refuses to open the entity editor when the entity's template (InfoID) is gone and tells the
    /// user to delete the entity; otherwise edits it and refreshes the list without scrolling.
    /// </summary>
    public void OnEditEntityBtn(string entityID)
    {
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityData.InfoID);
        if (entityInfo == null)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData
                {
                    Buttons = PromptButton.Yes,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Content = "实体关联的实体模板不存在，请删除该实体"
                });
            return;
        }
        
        System.Action onCallback = () =>
        {
            ShowEntityList(false);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditMapEntityData, 
            entityID, onCallback, ModManager.CurModID);
    }

    /// <summary>
    /// Rebuilds the exit view: the center box with the region's toggles, and around it one list per
    /// direction with the exits visible under the active flags.
    /// </summary>
    public void UpdateExit()
    {
        var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);

        mContainer["CenterRegion"]["Name"].TextMeshProUGUI.text = regionData.GetName();
        mContainer["CenterRegion"]["ID"].TextMeshProUGUI.text = regionData.ID;
        // Set without notify so showing a region does not fire OnShownToggle or OnIndoorToggle and
        // write back into the model.
        mContainer["ShownToggle"].Toggle.SetIsOnWithoutNotify(regionData.IsShownOnMap);
        mContainer["IndoorToggle"].Toggle.SetIsOnWithoutNotify(regionData.IsIndoor);

        for (var i = 0; i < 8; i++)
        {
            var itemList = RegionItemLists[i];
            itemList.Clear();

            // The pooled list returns to ListPool when the using block ends; GetExitInfos fills it
            // for direction i, filtered by mMapFlags.
            using (ListPool<ExitInfo>.Block(out var displayableExitInfos))
            {
                regionData.GetExitInfos(i, displayableExitInfos, mMapFlags);
                foreach (var exitInfo in displayableExitInfos)
                {
                    // The target may be missing, so its name is read with ?. and shows blank
                    // instead of throwing.
                    var targetRegionInfo =
                        SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);

                    var container = mContainer[itemList.InstantiateItem()];
                    container["Name"].TextMeshProUGUI.text = targetRegionInfo?.GetName();
                    container["ID"].TextMeshProUGUI.text = exitInfo.RegionID;

                    // The map label appears only for exits that lead into another map.
                    if (exitInfo.LocationID.Equals(mCurLocationID))
                    {
                        container["Location"].Active = false;
                    }
                    else
                    {
                        container["Location"].Active = true;
                        var locationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(exitInfo.LocationID);
                        container["Location"].TextMeshProUGUI.text = exitInfo.LocationID + "-" + locationInfo?.GetName();
                    }

                    container["Region"].SetButtonOnClick(() =>
                    {
                        OnRegionBtnClick(exitInfo.LocationID, exitInfo.RegionID);
                    });
                    
                    // Right click opens the exit's condition editor, left click follows the exit.
                    container["Region"].SetOnRightClick((GameObject go, PointerEventData pointerData) =>
                    {
                        if (CanEditMap())
                        {
                            OnEditConditionBtn(exitInfo);
                        }
                    });

                    container["DeleteBtn"].SetButtonOnClick(() =>
                    {
                        if (CanEditMap())
                        {
                            // Deletes both sides of the link: the reverse exit on the target,
                            // found at direction 7 - Direction (exit 2 pairs with 5), and then
                            // this exit. Another map's change is saved at once, as saving the open
                            // map does not cover it.
                            targetRegionInfo?.RemoveExitInfo(7 - exitInfo.Direction, mCurLocationID, mCurRegionID);
                            regionData.RemoveExitInfo(exitInfo.Direction, exitInfo.LocationID, exitInfo.RegionID);
                            if (!exitInfo.LocationID.Equals(mCurLocationID))
                            {
                                SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(exitInfo.LocationID, true);
                            }

                            UpdateExit();
                            UpdateAllExitList();
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Lists every exit of the current region, without the flag filter that UpdateExit applies.
    /// </summary>
    public void UpdateAllExitList()
    {
        var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
        mAllExitItemList.Clear();
        for (var i = 0; i < regionData.ExitInfoList.Count; i++)
        {
            var exitInfo = regionData.ExitInfoList[i];
            var container = mContainer[mAllExitItemList.InstantiateItem()];
            
            var locationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(exitInfo.LocationID);
            var exitRegionInfo =
                SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
            // Direction label comes from the game data's DirectionSighMap, indexed by the exit's
            // direction.
            container["ExitDirectionText"].Text.text = SingletonMonoBehaviour<MapModel>.Instance.mGameData
                .DirectionSighMap[exitInfo.Direction];
            container["ExitLocationText"].TextMeshProUGUI.text
                = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", locationInfo?.GetName(), exitInfo.LocationID);
            container["ExitRegionText"].TextMeshProUGUI.text
                = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", exitRegionInfo?.GetName(), exitInfo.RegionID);

            // Flag text stays empty for a Normal exit or one without a required flag; flag-shown
            // and flag-pass exits show the flag in green, flag-hidden exits in red.
            if (string.IsNullOrEmpty(exitInfo.RequiredFlag) || exitInfo.Type == ExitType.Normal)
            {
                container["FlagText"].TextMeshProUGUI.text = string.Empty;
            }
            else
            {
                switch (exitInfo.Type)
                {
                    case ExitType.ShowDependsFlag:
                    case ExitType.PassDependsFlag:
                    {
                        container["FlagText"].TextMeshProUGUI.text 
                            = Singleton<LocalizationManager>.Instance.Format("<color=#00ff00>{0}</color>", exitInfo.RequiredFlag);
                        break;
                    }
                    case ExitType.HideDependsFlag:
                    {
                        container["FlagText"].TextMeshProUGUI.text
                            = Singleton<LocalizationManager>.Instance.Format("<color=#ff0000>{0}</color>", exitInfo.RequiredFlag);
                        break;
                    }
                }
            }

            container["EditExitBtn"].SetButtonOnClick(() =>
            {
                if (CanEditMap())
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditExitInfo, 
                        exitInfo, mEditExitCallback);
                }
            });
            container["RemoveExitBtn"].SetButtonOnClick(() =>
            {
                if (CanEditMap())
                {
                    // Same two-sided removal as the delete button in UpdateExit.
                    exitRegionInfo?.RemoveExitInfo(7 - exitInfo.Direction, mCurLocationID, mCurRegionID);
                    regionData.RemoveExitInfo(exitInfo.Direction, exitInfo.LocationID, exitInfo.RegionID);
                    if (!exitInfo.LocationID.Equals(mCurLocationID))
                    {
                        SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(exitInfo.LocationID, true);
                    }

                    UpdateExit();
                    UpdateAllExitList();
                }
            });
        }
    }

    /// <summary>
    /// Runs after the exit editor applies a change; both exit views read the region's exits, so
    /// both are rebuilt.
    /// </summary>
    private void OnEditExitInfoCallback()
    {
        UpdateExit();
        UpdateAllExitList();
    }

    /// <summary>
    /// The region is resolved before the prompt; on Yes the entity is removed from MapEntityModel
    /// and from that region's ID list, and the list is refreshed in place.
    /// </summary>
    public void OnDeleteEntityBtn(string entityID)
    {
        var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityInfo.LocationID, entityInfo.RegionID);


        System.Action<bool> onCallback = (bool confirm) =>
        {
            if (confirm)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.RemoveEntityByEditor(entityID);
                regionInfo.EntityIDList.Remove(entityID);
                ShowEntityList(false);
            }
        };

        var content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", entityID);
        
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
            new PromptData
            {
                Content = content,
                Callback = onCallback,
                Buttons = PromptButton.Yes | PromptButton.Cancel,
            });
    }

    /// <summary>
    /// Asks for a template, creates the region in the open map and selects it; assigning the
    /// dropdown value fires OnRegionSelect, which shows the new region.
    /// </summary>
    public void OnNewRegionBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            if (CanEditMap())
            {
                System.Action<string> onCallback = (string templateID) =>
                {
                    var newRegion = CreateNewRegion(mCurLocationID, templateID);
                    for (var i = 0; i < mRegionIDList.Count; i++)
                    {
                        if (newRegion.ID.Equals(mRegionIDList[i]))
                        {
                            mRegionDropdown.value = i;
                            mRegionDropdown.RefreshShownValue();
                            return;
                        }
                    }
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CreateRegion, onCallback);
            }
        }
    }

    /// <summary>
    /// Editable only when the open map belongs to the current mod; otherwise shows a one-button
    /// notice and returns false. The map must be loaded, as its info is read without a null check.
    /// </summary>
    private bool CanEditMap()
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID).ModID == ModManager.CurModID)
        {
            return true;
        }

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Content = "系统地图无法修改。",
            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            Buttons = PromptButton.Yes,
        });
        return false;
    }
    
    /// <summary>
    /// Same rule as CanEditMap, applied to the entity's own ModID.
    /// </summary>
    private bool CanEditMapEntity(string entityID)
    {
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        if (entityData.ModID == ModManager.CurModID)
        {
            return true;
        }

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Content = "系统实体无法修改。",
            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            Buttons = PromptButton.Yes,
        });
        return false;
    }

    /// <summary>
    /// Creates a region through MapModel and, when it belongs to the open map, inserts its ID and
    /// option at the same index so the two lists stay aligned.
    /// </summary>
    public RegionInfo CreateNewRegion(string locationID, string templateID)
    {
        var newRegion = SingletonMonoBehaviour<MapModel>.Instance.CreateRegionInfo(locationID, null, templateID);

        if (mCurLocationID == locationID)
        {
            // Inserts before the first ID that compares greater: with 1, 2, 5 and a new 3, the
            // loop stops at 5 with index 2, giving 1, 2, 3, 5.
            var index = 0;
            foreach (var regionID in mRegionIDList)
            {
                if (newRegion.ID.CompareTo(regionID) == -1)
                {
                    break;
                }

                index++;
            }

            mRegionIDList.Insert(index, newRegion.ID);
            var optionData = new Dropdown.OptionData
            {
                text = GetRegionNameInDropdown(locationID, newRegion),
            };
            mRegionDropdown.options.Insert(index, optionData);
        }

        return newRegion;
    }

    /// <summary>
    /// Deletes the current region, but only when it has no entities and at least one other region
    /// remains, so a map is never left empty.
    /// </summary>
    public void OnDeleteRegionBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurRegionID) && mRegionDropdown.options.Count > 1)
        {
            if (CanEditMap())
            {
                var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurLocationID, mCurRegionID);
                if (regionData.EntityIDList != null && regionData.EntityIDList.Count > 0)
                {
                    var content = "当前区域存在实体，无法删除。";
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = content,
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                    return;
                }
            
                var mapData = SingletonMonoBehaviour<MapModel>.Instance.mMapInfoDict[mCurLocationID]; 
                // If the region is the map center or the start, those move to the first other
                // region found in the dictionary's enumeration order.
                if (mapData.MapCenterID.Equals(mCurRegionID))
                {
                    foreach (var kv in mapData.RegionDataDict)
                    {
                        if (!kv.Key.Equals(mCurRegionID))
                        {
                            mapData.MapCenterID = kv.Key;
                            break;
                        }
                    }
                }

                if (mapData.StartRegionID.Equals(mCurRegionID))
                {
                    foreach (var kv in mapData.RegionDataDict)
                    {
                        if (!kv.Key.Equals(mCurRegionID))
                        {
                            mapData.StartRegionID = kv.Key;
                            break;
                        }
                    }
                }
                
                // Removes, from every region of this map, each exit whose RegionID equals the
                // deleted ID; walking the list backwards keeps RemoveAt from skipping the item
                // after a removed one.
                foreach (var kv in mapData.RegionDataDict)
                {
                    var curRegion = kv.Value;
                    for (var i = curRegion.ExitInfoList.Count - 1; i >= 0; i--)
                    {
                        var exitInfo = curRegion.ExitInfoList[i];
                        if (exitInfo.RegionID.Equals(mCurRegionID))
                        {
                            curRegion.ExitInfoList.RemoveAt(i);
                        }
                    }
                }
                mapData.RegionDataDict.Remove(mCurRegionID);
                // The region's text entry in the map's language data is removed along with the
                // region itself.
                mapData.GetLanguageData().ChildMap.Remove(mCurRegionID);
                // Option and ID are removed at the current index; the dropdown value still holds
                // that index and is corrected below.
                var curIndex = mRegionDropdown.value;
                mRegionDropdown.options.RemoveAt(curIndex);
                mRegionIDList.RemoveAt(curIndex);
                // With three options and index 2 deleted, value 2 equals the new count, so it
                // steps back to 1 and the setter fires selection. With index 1 deleted, value 1
                // now names the old third region, so OnRegionSelect is called by hand since the
                // value did not change.
                if (curIndex > 0)
                {
                    if (mRegionDropdown.value == mRegionDropdown.options.Count)
                    {
                        mRegionDropdown.value = curIndex - 1;
                    }
                    else
                    {
                        OnRegionSelect(mRegionDropdown.value);
                    }
                }
                else if (mRegionDropdown.options.Count > 0) 
                {
                    OnRegionSelect(0);
                }
                mRegionDropdown.RefreshShownValue();
            }
        }
    }

    /// <summary>
    /// Adds an exit in direction dir from the current region, either to a picked region or to a new
    /// one, optionally adding the reverse exit on the other side.
    /// </summary>
    public void OnExitEditBtn(int dir)
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            var regionData = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);

            // The current region and every region it already exits to are passed to the region
            // picker as its default selection.
            var defaultSelectedRegion = ListPool<KeyValuePair<string, string>>.Get();
            defaultSelectedRegion.Add(new KeyValuePair<string, string>(mCurLocationID, mCurRegionID));
            if (regionData.ExitInfoList != null)
            {
                foreach (var exitInfo in regionData.ExitInfoList)
                {
                    defaultSelectedRegion.Add(new KeyValuePair<string, string>(exitInfo.LocationID, exitInfo.RegionID));
                }
            }


            System.Action<string, string, bool> onCallback = (string locationID, string regionID, bool isAutoSetExit) =>
            {
                // Reverse direction pairs as 7 - dir: an exit at 0 is answered by one at 7.
                var reverseDir = 7 - dir;
                // An empty regionID means create a new region in the chosen map from a template
                // and link to it.
                if (string.IsNullOrEmpty(regionID))
                {
                    System.Action<string> onEditCallback = (string templateID) =>
                    {
                        var newRegion = CreateNewRegion(locationID, templateID);

                        if (isAutoSetExit)
                        {
                            var exitInfo1 = new ExitInfo
                            {
                                Direction = reverseDir,
                                LocationID = mCurLocationID,
                                RegionID = mCurRegionID,
                                TriggerID = null,
                            };
                            newRegion.ExitInfoList.Add(exitInfo1);
                            // A new region in another map is saved at once, as saving the open map
                            // does not cover it.
                            if (!locationID.Equals(mCurLocationID))
                            {
                                SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(locationID, true);
                            }
                        }
                        
                        var exitInfo2 = new ExitInfo
                        {
                            Direction = dir,
                            LocationID = locationID,
                            RegionID = newRegion.ID,
                            TriggerID = null,
                        };
                        regionData.ExitInfoList.Add(exitInfo2);
                        // Rebuilding the dropdown refreshes the tags that depend on exits and
                        // shows the current region again.
                        UpdateRegionList();

                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CreateRegion, onEditCallback);
                }
                else
                {
                    if (isAutoSetExit)
                    {
                        var newRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID, regionID);
                        
                        // With an existing target, the reverse exit is added only if the same
                        // direction, map and region is not already there, so linking twice does
                        // not duplicate it.
                        var hasReverseDir = false;
                        foreach (var exitInfo in newRegion.ExitInfoList)
                        {
                            if (exitInfo.Direction == reverseDir && exitInfo.LocationID.Equals(mCurLocationID) && exitInfo.RegionID.Equals(mCurRegionID))
                            {
                                hasReverseDir = true;
                                break;
                            }
                        }

                        if (!hasReverseDir)
                        {
                            var exitInfo1 = new ExitInfo
                            {
                                Direction = reverseDir,
                                LocationID = mCurLocationID,
                                RegionID = mCurRegionID,
                                TriggerID = null,
                            };
                            newRegion.ExitInfoList.Add(exitInfo1);
                            if (!locationID.Equals(mCurLocationID))
                            {
                                SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(locationID, true);
                            }
                        }
                    }

                    // The forward exit gets the same duplicate check before it is added.
                    var hasDir = false;
                    foreach (var exitInfo in regionData.ExitInfoList)
                    {
                        if (exitInfo.Direction == dir && exitInfo.LocationID.Equals(locationID) && exitInfo.RegionID.Equals(regionID))
                        {
                            hasDir = true;
                            break;
                        }
                    }

                    if (!hasDir)
                    {
                        var exitInfo1 = new ExitInfo
                        {
                            Direction = dir,
                            LocationID = locationID,
                            RegionID = regionID,
                            TriggerID = null,
                        };
                        regionData.ExitInfoList.Add(exitInfo1);
                    }
                    
                    UpdateRegionList();
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectRegion, 
                mCurLocationID, defaultSelectedRegion, onCallback);
        }
    }

    public void OnEditConditionBtn(ExitInfo exitInfo)
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditExitInfo, exitInfo, mEditExitCallback);
    }

    public void OnAddRegionEntityBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            ShowEntitySelectRoot();
        }
    }

    /// <summary>
    /// Creates entities from a selected template leaf in the current region; with left Ctrl an
    /// amount is asked for first, otherwise one entity is made.
    /// </summary>
    private void OnTreeViewSelected(TreeNode<ITreeViewEntityItem> node)
    {
        if (node.Item is TreeViewEntityItem item)
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                System.Action<int> onCallback = (int amount) =>
                {
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
                    using (ListPool<MapEntityData>.Block(out var entityDataList))
                    {
                        // Every created entity is stamped with the current mod and with the
                        // current map and region as both its position and its origin, then added
                        // to the region's list.
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataByEditor(item.ID, amount, ModManager.CurModID, entityDataList);
                        foreach (var entityData in entityDataList)
                        {
                            entityData.ModID = ModManager.CurModID;
                            entityData.RegionID = mCurRegionID;
                            entityData.LocationID = mCurLocationID;
                            entityData.OriginLocationID = mCurLocationID;
                            entityData.OriginRegionID = mCurRegionID;
                            regionInfo.AddEntityID(entityData.ID);
                        }
                    }
                    
                    ShowEntityList(false);
                    
                    // Scrolls to the last row once the list is rebuilt.
                    EntityItemList.LookatByIdx(EntityIDList.Count - 1);
                };

                // The amount cap is 100, or the item's MaxStack when the template is an item
                // stacking above 1: a MaxStack of 999 gives 999, a MaxStack of 1 keeps 100.
                var amountLimit = 100;

                var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(item.ID);
                if (entityInfo.Type == MapEntityType.Item 
                    && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(entityInfo.TargetID, out var itemInfo))
                {
                    if (itemInfo.MaxStack > 1)
                    {
                        amountLimit = itemInfo.MaxStack;
                    }
                }
                
                PanelEditorInteger.Open(1, 1, amountLimit, "数量", onCallback);
            }
            else
            {
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurRegionID);
                using (ListPool<MapEntityData>.Block(out var entityDataList))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataByEditor(item.ID, 1, ModManager.CurModID, entityDataList);
                    var entityData = entityDataList[0];
                    entityData.ModID = ModManager.CurModID;
                    entityData.RegionID = mCurRegionID;
                    entityData.LocationID = mCurLocationID;
                    entityData.OriginLocationID = mCurLocationID;
                    entityData.OriginRegionID = mCurRegionID;
                    regionInfo.AddEntityID(entityData.ID);
                }
                
                ShowEntityList(false);
                EntityItemList.LookatByIdx(EntityIDList.Count - 1);
            }
            
            // Clears the tree selection once the entities are made, so no node stays selected.
            CatalogTree.DeselectAll();
        }
    }

    /// <summary>
    /// Makes every node visible on both tree levels; the visibility changes raise no events, so
    /// CollectionChanged is called by hand inside the Begin/EndUpdate batch.
    /// </summary>
    private void ResetNameFilter()
    {
        CatalogTree.Nodes.BeginUpdate();
        foreach (var kingdom in CatalogTree.Nodes)
        {
            foreach (var category in kingdom.Nodes)
            {
                category.SetVisibleWithoutNotify(true);
            }
            kingdom.SetVisibleWithoutNotify(true);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();
    }
    
    /// <summary>
    /// Shows only leaves whose name contains the filter text (case-sensitive), hides groups with no
    /// visible leaf, and scrolls to the first match.
    /// </summary>
    private void FilterByName()
    {
        TreeNode<ITreeViewEntityItem> firstMatchNode = null;
        CatalogTree.Nodes.BeginUpdate();
        foreach (var kingdom in CatalogTree.Nodes)
        {
            var hasMatch = false;
            foreach (var category in kingdom.Nodes)
            {
                var item = category.Item as TreeViewEntityItem;
                category.SetVisibleWithoutNotify(item.Name.Contains(FilterNameInput.text));
                if (category.IsVisible)
                {
                    hasMatch = true;
                    if (firstMatchNode == null)
                    {
                        firstMatchNode = category;
                    }
                }
            }
            kingdom.SetVisibleWithoutNotify(hasMatch);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();

        if (firstMatchNode != null)
        {
            CatalogTree.ScrollToAnimated(firstMatchNode);
        }
    }
    
    /// <summary>
    /// Region positions are computed before the map is saved, then the current mod's data is saved.
    /// </summary>
    public void OnSaveMapBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            SetRegionPos();
            SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(mCurLocationID, true);
            SingletonMonoBehaviour<MapModel>.Instance.SaveByEditor(ModManager.CurModID);
        }
    }
    
    /// <summary>
    /// Saves every origin entity whose LocationID is the open map, whichever mod owns it.
    /// </summary>
    public void OnSaveEntitiesBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            foreach (var kv in SingletonMonoBehaviour<MapEntityModel>.Instance.OriginEntityDict)
            {
                if (kv.Value.LocationID.Equals(mCurLocationID))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityDataByEditor(kv.Value);
                }
            }
        }
    }
    
    /// <summary>
    /// Builds and shows the overview, then moves its content so the current region is in view.
    /// </summary>
    public void OnShowMapBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurLocationID))
        {
            SetRegionPos();
            InitSmallMap();
            mContainer["MapRoot"].SetActive(true);

            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
            var mapCenter = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapInfo.ID, mapInfo.MapCenterID);
            var curRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapInfo.ID, mCurRegionID);
            // Offset is minus the center box's position minus the grid step between current and
            // center: with center position (300, 150) and the current region 2 columns and 1 row
            // away, the content goes to (-300 - 240, -150 - 70) = (-540, -220).
            var (mapAreaRootCenterX, mapAreaRootCenterY) = mapInfo.GetCenterPos(mapCenter, 100, 50, 20);
            var mapAreaRootTransform =
                ((Component)mAllRegionList).transform.GetComponent<RectTransform>();
            mapAreaRootTransform.anchoredPosition =
                new Vector2(-mapAreaRootCenterX - (curRegion.CoordX - mapCenter.CoordX) * 120, -mapAreaRootCenterY - (curRegion.CoordY - mapCenter.CoordY) * 70);
        }
    }

    public void OnCloseMapBtnClick()
    {
        mContainer["MapRoot"].SetActive(false);
    }

    /// <summary>
    /// Asks MapModel to compute region positions for the open map; called before saving and before
    /// drawing the overview.
    /// </summary>
    public void SetRegionPos()
    {
        SingletonMonoBehaviour<MapModel>.Instance.SetRegionPos(mCurLocationID, false);
    }
    
    /// <summary>
    /// Draws the overview by breadth-first walk from the map center over exits that the active
    /// flags make visible, placing each region one grid step from the region that found it.
    /// </summary>
    public void InitSmallMap()
    {
        var mapAreaRootTransform =
            ((Component)mAllRegionList).transform.GetComponent<RectTransform>(); 
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
        var (width, height) = mapInfo.GetMapSize(100, 50, 20);
        mapAreaRootTransform.sizeDelta = new Vector2(width, height);
        
        mAllRegionList.Clear();
        LineList.Clear();

        // The two queues are always filled and emptied together, so the position dequeued belongs
        // to the region dequeued with it.
        var waitingExplorePairs = new Queue<KeyValuePair<string, string>>();
        var waitingPoss = new Queue<Vector2>();
        // Per map, the regions already queued; seeded with the center so it is never queued twice.
        var exploredVisibleLocations = new Dictionary<string, Dictionary<string, bool>>();
        // Regions of the open map already drawn, used to draw a link between two regions only
        // once.
        var exploredLocationRegions = DictionaryPool<string, bool>.Get();
        var exploredCoords = new Dictionary<int, Dictionary<int, bool>>();
        
        var mapCenter = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurLocationID, mapInfo.MapCenterID);
        var startPair = new KeyValuePair<string, string>(mCurLocationID, mapCenter.ID);
        waitingExplorePairs.Enqueue(startPair);
        var excludeRegions = new Dictionary<string, bool> { [mapCenter.ID] = true };
        exploredVisibleLocations.Add(mCurLocationID, excludeRegions);
        
        var (centerPosX, centerPosY) = mapInfo.GetCenterPos(mapCenter, 100, 50, 20);
        waitingPoss.Enqueue(new Vector2(centerPosX, centerPosY));
        while (waitingExplorePairs.Count > 0)
        {
            var exploredPair = waitingExplorePairs.Dequeue();
            var mapID = exploredPair.Key;
            var regionID = exploredPair.Value;
        
            // init current region
            var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            var container = mContainer[mAllRegionList.InstantiateItem()];
            var targetPos = waitingPoss.Dequeue();
            container.transform.localPosition = targetPos;
            container["Name"].TextMeshProUGUI.text = region.GetName();

            // Color precedence: white, then red for the current region, yellow for the map center
            // and green for the start region, each later one winning.
            container["Name"].TextMeshProUGUI.color = Color.white;
            container["ExploreMark"].Active = region.CheckAttributes(RegionAttributes.NeedExplore);

            if (mapID == mCurLocationID)
            {
                if (region.ID == mCurRegionID)
                {
                    container["Name"].TextMeshProUGUI.color = Color.red;
                }

                if (region.ID == mapInfo.MapCenterID)
                {
                    container["Name"].TextMeshProUGUI.color = Color.yellow;
                }

                if (region.ID == mapInfo.StartRegionID)
                {
                    container["Name"].TextMeshProUGUI.color = Color.green;
                }
            }

            container["ID"].TextMeshProUGUI.text = region.ID;
            if (mCurLocationID == mapID)
            {
                container["MapName"].Active = false;
            }
            else
            {
                container["MapName"].Active = true;
                container["MapName"].TextMeshProUGUI.text = mapID;
            }
        
            // Clicking a box of the open map other than the current region closes the overview and
            // selects that region through the dropdown.
            container["Region"].SetButtonOnClick(() =>
            {
                if (mapID == mCurLocationID && region.ID != mCurRegionID)
                {
                    mContainer["MapRoot"].SetActive(false);
                    var n = mRegionIDList.Count;
                    for (var i = 0; i < n; i++)
                    {
                        if (region.ID == mRegionIDList[i])
                        {
                            mRegionDropdown.value = i;
                            mRegionDropdown.RefreshShownValue();
                            break;
                        }
                    }
                }
            });
        
            // Regions of other maps are drawn but not expanded, so the walk stays inside the open
            // map.
            if (mCurLocationID != mapID)
            {
                continue;
            }
        
            for (int i = 0; i < 8; i++)
            {
                // GetDisplayableExitInfo gives at most one exit per direction under the active
                // flags; a null result means nothing shows there.
                var exitInfo = region.GetDisplayableExitInfo(i, mMapFlags);
                if (exitInfo == null)
                {
                    continue;
                }
                
                // An exit back to the same region is skipped.
                if (exitInfo.LocationID.Equals(mapID) && exitInfo.RegionID.Equals(regionID))
                {
                    continue;
                }

                if (!exploredVisibleLocations.TryGetValue(exitInfo.LocationID, out var exploredRegions))
                {
                    exploredRegions = DictionaryPool<string, bool>.Get();
                    exploredVisibleLocations.Add(exitInfo.LocationID, exploredRegions);
                }

                // A region is placed where it is first reached; exits to it found later draw lines
                // but do not move it.
                if (!exploredRegions.ContainsKey(exitInfo.RegionID))
                {
                    exploredRegions.Add(exitInfo.RegionID, true);
                    var nextExplorePair = new KeyValuePair<string, string>(exitInfo.LocationID, exitInfo.RegionID);
                    waitingExplorePairs.Enqueue(nextExplorePair);
                    var direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                    waitingPoss.Enqueue(new Vector2(targetPos.x + direction.x * 120,
                        targetPos.y + direction.y * 70));
                }

                // A link to a region of the open map that has already been drawn is skipped, since
                // that region drew the line when it was drawn; links into other maps are always
                // drawn.
                if (exitInfo.LocationID != mapID || !exploredLocationRegions.ContainsKey(exitInfo.RegionID))
                {
                    var curDirection = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                    var line = LineList.InstantiateItem() as RectTransform;
                    // The line starts at the box edge in the exit's direction and is rotated by
                    // the signed angle from up to that direction; straight and diagonal directions
                    // get different lengths.
                    line.anchoredPosition = new Vector2(targetPos.x + curDirection.x * HalfRegionWidth, 
                        targetPos.y + curDirection.y * HalfRegionHeight);
                    line.localEulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, 
                        new Vector2(curDirection.x, curDirection.y)));
                    
                    if (curDirection.IsStraight())
                    {
                        line.sizeDelta = new Vector2(line.sizeDelta.x, 20.0f);
                    }
                    else
                    {
                        line.sizeDelta = new Vector2(line.sizeDelta.x, 28.2842f);
                    }
                }
            }
            // Marked only after all its exits are handled, so lines from this region to itself are
            // not suppressed here.
            exploredLocationRegions[region.ID] = true;
        }
    }

    /// <summary>
    /// Stores the current region as the map's start region.
    /// </summary>
    public void OnSetStartBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            if (CanEditMap())
            {
                SingletonMonoBehaviour<MapModel>.Instance.mMapInfoDict[mCurLocationID].StartRegionID = mCurRegionID;
            }
        }
    }

    /// <summary>
    /// Stores the current region as the map center, where the overview walk begins.
    /// </summary>
    public void OnSetMapCenterBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            if (CanEditMap())
            {
                SingletonMonoBehaviour<MapModel>.Instance.mMapInfoDict[mCurLocationID].MapCenterID = mCurRegionID;
            }
        }   
    }

    /// <summary>
    /// Without left Ctrl, edits the current region's attribute flags starting from its value; with
    /// it, the editor starts at 0 and its result replaces the attributes of every picked region.
    /// </summary>
    private void OnEditAttributesBtn()
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            if (CanEditMap())
            {
                if (!Input.GetKey(KeyCode.LeftControl))
                {
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurLocationID, mCurRegionID);
                    System.Action<int> onCallback = (int value) =>
                    {
                        regionInfo.Attributes = (RegionAttributes) value;
                    };

                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnumFlag,
                        typeof(RegionAttributes), (int) regionInfo.Attributes, onCallback);
                }
                else
                {
                    System.Action<List<KeyValuePair<string, string>>> onCallback = (List<KeyValuePair<string, string>> mapRegions) =>
                    {

                        System.Action<int> onEditCallback = (int value) =>
                        {
                            foreach (var kv in mapRegions)
                            {
                                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(kv.Key, kv.Value);
                                regionInfo.Attributes = (RegionAttributes) value;
                            }
                        };
                        
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnumFlag, 
                            typeof(RegionAttributes), 0, onEditCallback);
                    };
                    
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion, 
                        mCurLocationID, int.MaxValue, onCallback);
                }
            }
        }
    }

    /// <summary>
    /// Edits the region property map; the result replaces its contents entirely (clear, then copy),
    /// so keys removed in the editor are dropped. A null map is created first.
    /// </summary>
    private void OnEditPropertyBtn()
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            if (CanEditMap())
            {
                if (!Input.GetKey(KeyCode.LeftControl))
                {
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurLocationID, mCurRegionID);
                    System.Action<Dictionary<int, int>> onCallback = (Dictionary<int, int> valueMap) =>
                    {
                        if (regionInfo.PropertyMap == null)
                        {
                            regionInfo.PropertyMap = new Dictionary<int, int>();
                        }
                        else
                        {
                            regionInfo.PropertyMap.Clear();
                        }
                        
                        foreach (var kv in valueMap)
                        {
                            regionInfo.PropertyMap[kv.Key] = kv.Value;
                        }
                    };

                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorPropertyDict,
                        typeof(RegionProperty), regionInfo.PropertyMap, onCallback);
                }
                else
                {
                    // Batch path: the editor opens with no map, and its result replaces the
                    // properties of every picked region.
                    System.Action<List<KeyValuePair<string, string>>> onCallback = 
                        (List<KeyValuePair<string, string>> mapRegions) =>
                    {

                        System.Action<Dictionary<int, int>> onEditCallback = (Dictionary<int, int> valueMap) =>
                        {
                            foreach (var kv in mapRegions)
                            {
                                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(kv.Key, kv.Value);
                                if (regionInfo.PropertyMap == null)
                                {
                                    regionInfo.PropertyMap = new Dictionary<int, int>();
                                }
                                else
                                {
                                    regionInfo.PropertyMap.Clear();
                                }
                                
                                foreach (var pair in valueMap)
                                {
                                    regionInfo.PropertyMap[pair.Key] = pair.Value;
                                }
                            }
                        };
                        
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorPropertyDict, 
                            typeof(RegionProperty), null, onEditCallback);
                    };
                    
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion, 
                        mCurLocationID, int.MaxValue, onCallback);
                }
            }

        }
    }

    /// <summary>
    /// Stores the chosen ShopType as its int value and shows its label.
    /// </summary>
    private void OnEditShopTypeBtn()
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            if (CanEditMap())
            {
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurLocationID, mCurRegionID);
                System.Action<int> onCallback = (int value) =>
                {
                    regionInfo.RegionShopType = value;
                    ShopTypeBtn.SetText(((ShopType)regionInfo.RegionShopType).ToChinese());
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ShopType), onCallback);
            }
        }
    }

    /// <summary>
    /// -1 marks no shop, which ShowRegionInfo tests with &gt;= 0.
    /// </summary>
    private void OnClearShopTypeBtn()
    {
        if (!string.IsNullOrEmpty(mCurRegionID))
        {
            if (CanEditMap())
            {
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mCurLocationID, mCurRegionID);
                regionInfo.RegionShopType = -1;
                ShopTypeBtn.SetText(string.Empty);
            }
        }
    }

    /// <summary>
    /// Renames the current region's ID when the new ID differs; only if MapModel accepts the rename
    /// is mCurRegionID switched, before the rebuild, so the renamed region stays selected.
    /// </summary>
    private void OnRegionIDEditBtnClick()
    {
        if (CanEditMap())
        {
            System.Action<string> onCallback = (string targetID) =>
            {
                if (!string.Equals(targetID, mCurRegionID))
                {
                    var curID = mCurRegionID;
                    if (SingletonMonoBehaviour<MapModel>.Instance.SetRegionID(mCurLocationID, curID, targetID))
                    {
                        mCurRegionID = targetID;
                        UpdateRegionList();
                    }
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs("ID", mCurRegionID, TMP_InputField.LineType.SingleLine, onCallback));
        }
    }

    /// <summary>
    /// -1 until a catalog toggle turns on; Show turns on the first one.
    /// </summary>
    private int mCatalogType = -1;
    
    /// <summary>
    /// Refills FlagIDList from the base game data when the current mod ID is 0, otherwise from the
    /// mod's game data, which may be missing or hold no flags.
    /// </summary>
    private void UpdateAllFlagList(bool resetPos)
    {
        FlagIDList.Clear();

        if (ModManager.CurModID != 0)
        {
            var modGameData = SingletonMonoBehaviour<MapModel>.Instance.GetModGameData(ModManager.CurModID);
            if (modGameData?.AllMapFlags != null)
            {
                foreach (var flagItem in modGameData.AllMapFlags)
                {
                    FlagIDList.Add(flagItem);
                }
            }
        }
        else
        {
            foreach (var item in SingletonMonoBehaviour<MapModel>.Instance.mGameData.AllMapFlags)
            {
                FlagIDList.Add(item);
            }
        }
        
        FlagItemList.SetDynamicTotalCount(FlagIDList.Count, resetPos);
    }
    
    /// <summary>
    /// A flag row's toggle mirrors whether the flag is in mMapFlags; switching it updates the set
    /// and rebuilds the per-direction exits, the only view that filters by flags.
    /// </summary>
    private void InitFlagItem(Transform transform, int index)
    {
        var flag = FlagIDList[index];
        var container = mContainer[transform];
        container["FlagText"].TextMeshProUGUI.text = flag;
        container.Toggle.SetIsOnWithoutNotify(mMapFlags.ContainsKey(flag));

        container.SetToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                mMapFlags[flag] = true;
            }
            else
            {
                mMapFlags.Remove(flag);
            }
            UpdateExit();
        });
        // Removing a flag deletes it from the same source UpdateAllFlagList reads and from the
        // active set, then rebuilds the list keeping its position.
        container["RemoveFlagBtn"].SetButtonOnClick(() =>
        {
            if (ModManager.CurModID != 0)
            {
                var modGameData = SingletonMonoBehaviour<MapModel>.Instance.GetModGameData(ModManager.CurModID);
                modGameData.AllMapFlags?.Remove(flag);
            }
            else
            {
                SingletonMonoBehaviour<MapModel>.Instance.mGameData.AllMapFlags.Remove(flag);
            }
            mMapFlags.Remove(flag);
            UpdateAllFlagList(false);
        });
    }

    /// <summary>
    /// Adds a flag that is neither empty nor already present; for a mod the text first goes through
    /// Custom.Util.CheckInfoID with the mod ID, and the list then scrolls to the new last row.
    /// </summary>
    private void OnAddFlagBtnClick()
    {
        System.Action<string> onEditCallback = (string content) =>
        {
            if (ModManager.CurModID == 0)
            {
                if (!string.IsNullOrEmpty(content) && !SingletonMonoBehaviour<MapModel>.Instance.mGameData.AllMapFlags.Contains(content))
                {
                    SingletonMonoBehaviour<MapModel>.Instance.mGameData.AllMapFlags.Add(content);
                    UpdateAllFlagList(false);
                    FlagItemList.LookatByIdx(FlagIDList.Count - 1);
                }
            }
            else
            {
                var modGameData = SingletonMonoBehaviour<MapModel>.Instance.GetModGameData(ModManager.CurModID);
                if (modGameData != null)
                {
                    content = Custom.Util.CheckInfoID(content, ModManager.CurModID);
                    if (!string.IsNullOrEmpty(content) && !modGameData.AllMapFlags.Contains(content))
                    {
                        modGameData.AllMapFlags.Add(content);
                        UpdateAllFlagList(false);
                        FlagItemList.LookatByIdx(FlagIDList.Count - 1);
                    }
                }
            }
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
            new EditorStringArgs("地图标记", string.Empty, TMP_InputField.LineType.SingleLine, onEditCallback));
    }

    /// <summary>
    /// Moves the current region into the first picked map through MapModel, then shows whichever
    /// region of the open map the dictionary yields first.
    /// </summary>
    private void OnMoveRegionBtnClick()
    {
        System.Action<List<string>> onCallback = (List<string> targetMapIDs) =>
        {
            SingletonMonoBehaviour<MapModel>.Instance.CutRegionToOtherMap(mCurLocationID, mCurRegionID,
                targetMapIDs[0]);
            var mapData = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mCurLocationID);
            var regionDict = mapData.RegionDataDict.GetEnumerator();
            regionDict.MoveNext();
            mCurRegionID = regionDict.Current.Key;
            ShowRegionInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMap, 
            null, onCallback, 1);
    }

    /// <summary>
    /// Each frame while open and not covered by another panel, pressing V toggles the overview map,
    /// unless the entity picker is open.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        if (Input.anyKeyDown)
        {
            if (!SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out var _))
            {
                if (!mContainer["EntityRoot"].Active)
                {
                    if (Input.GetKeyDown(KeyCode.V))
                    {
                        if (!mContainer["MapRoot"].Active)
                        {
                            OnShowMapBtnClick();
                        }
                        else
                        {
                            OnCloseMapBtnClick();
                        }
                    }
                }
            }
        }
    }
}

/*
 * Drives a farm building panel: a grid of field cells, a list of the characters dispatched to the
 * building, and the decoration and record sub-panels. Init wires the buttons and lists once and
 * takes the pooled field-index map. Show takes per-showing pools for character items and the
 * selection set, loads the farm data, builds both lists and subscribes to farm events; Hide undoes
 * all of this, so Show must run before any event or button handler. Event handlers ignore other
 * buildings and redraw one field, one character or a whole list. In batch mode each field shows a
 * toggle that feeds SelectedSet, and the batch buttons plant or clear every selected field at
 * once.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 田地
/// </summary>
public class PanelFarm : PanelBase
{
    /// <summary>
    /// Item list whose items are the field cells. UpdateField and UpdateFieldStatus fetch a cell
    /// using the field's ID as its position, so IDs are expected to match indexes in FieldDataList.
    /// </summary>
    private ItemList mFieldList;
    private ItemList mChrList;

    private FarmData mFarmData;
    /// <summary>
    /// Maps a character ID to its item in mChrList. InitChrItem fills it, and it is used to update
    /// or remove a single entry. It is taken from the pool in Show and recycled in Hide.
    /// </summary>
    private Dictionary<int, Transform> mChrItemMap;
    /// <summary>
    /// Maps a field cell's transform instance ID to the index of the field it currently shows. It
    /// also marks which cells already have their click, tooltip and toggle listeners, so listeners
    /// are added once per cell while the index is rewritten on every UpdateFieldList. It lives from
    /// Init to UnInit.
    /// </summary>
    private Dictionary<int, int> FieldUIIndexMap;
    /// <summary>
    /// Indexes of the fields ticked in batch mode; it is valid only between Show and Hide.
    /// </summary>
    private HashSet<int> SelectedSet;

    private int mBuildingID;

    /// <summary>
    /// When true, field cells stop acting as buttons and show selection toggles, and the batch
    /// buttons replace the batch entry button.
    /// </summary>
    private bool BatchMode = false;
    private PanelDecoration mPanelDecoration;
    private PanelBuildingRecord mBuildingRecord;

    // 介绍 种植 设施 记录
    private string[] ContentRootNames = new string[] { "介绍", "种植", "设施", "记录" };
    /// <summary>
    /// Transform names of the tab content roots, passed to PanelBuildingRoot in the same order as
    /// ContentRootNames.
    /// </summary>
    private string[] ContentRootTransNames = new string[] { "SummaryRoot", "MainRoot", "PanelDecoration", "PanelBuildingRecord" };

    public override void Init(params object[] args)
    {
        // The map is taken here rather than in Show so that listener bookkeeping survives Hide and
        // Show, and field cells that stay alive keep their handlers.
        FieldUIIndexMap = DictionaryPool<int, int>.Get();

        // Entering batch mode swaps the buttons and redraws every field so that the toggles
        // appear.
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/BatchBtn"].SetButtonOnClick(() =>
        {
            BatchMode = true;
            UpdateOperationButtons();
            UpdateFieldList();
        });
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/CancelBtn"].SetButtonOnClick(OnCancelBatchBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/RemoveBtn"].SetButtonOnClick(OnBatchRemoveBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/FarmBtn"].SetButtonOnClick(OnBatchFarmBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].SetToggleOnValueChanged(OnSelectAllToggle);

        mFieldList = mContainer["FieldList"].ItemList;
        mFieldList.Init(null);
        mChrList = mContainer["ChrList"].ItemList;
        mChrList.Init(null);

        mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
        mPanelDecoration.Init(this);

        mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
        mBuildingRecord.Init(this);

        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(14);
    }

    public override void UnInit()
    {
        mPanelDecoration.UnInit();
        mBuildingRecord.UnInit();

        // Returns the field-index map taken in Init.
        DictionaryPool<int, int>.Recycle(FieldUIIndexMap);
    }

    public override void Show(params object[] args)
    {
        // Each showing starts outside batch mode, with the select-all toggle cleared.
        BatchMode = false;
        UpdateOperationButtons();

        // Fresh pooled collections are taken for each showing and Hide recycles them, so handlers
        // that touch them must run only while the panel is shown.
        mChrItemMap = DictionaryPool<int, Transform>.Get();
        SelectedSet = HashSetPool<int>.Get();

        mBuildingID = (int)args[0];
        // The event handlers compare the broadcast building ID against this data's ID.
        mFarmData = SingletonMonoBehaviour<FarmModel>.Instance.mUserData.Data;

        PanelBuildingRoot buildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        buildingRoot.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);

        // The character and field lists are built before the listeners are registered.
        ShowChrList(mBuildingID);
        UpdateFieldList();

        // 注册事件
        EventDispatcher.AddListener<int, FieldData>("Farm.UpdateField", OnUpdateField);

        EventDispatcher.AddListener<int>("Farm.UpdateChrList", ShowChrList);
        EventDispatcher.AddListener<int>("Farm.AddChr", InitChrItem);
        EventDispatcher.AddListener<int, int>("Farm.UpdateChrItem", OnUpdateChrItem);
        // UpdateChrDispatch goes to the same handler as Farm.UpdateChrItem and refreshes the
        // character's status line.
        EventDispatcher.AddListener<int, int>("UpdateChrDispatch", OnUpdateChrItem);
        EventDispatcher.AddListener<int, int>("Farm.RemoveChrItem", RemoveChrItem);

        EventDispatcher.AddListener<int>("Farm.UpdateFieldList", OnUpdateFieldList);   
        EventDispatcher.AddListener<int>("Farm.UpdateStatus", UpdateFieldStatus);

        mPanelDecoration.Show(args);
        mBuildingRecord.Show(mBuildingID);
    }

    public override void Refresh(params object[] args)
    {
       
    }

    public override void Hide()
    {
        mBuildingRecord.Hide();
        mPanelDecoration.Hide();

        // Recycles the collections taken in Show and drops the farm data, then removes the
        // listeners that would reach them.
        DictionaryPool<int, Transform>.Recycle(mChrItemMap);
        HashSetPool<int>.Recycle(SelectedSet);
        mFarmData = null;

        EventDispatcher.RemoveListener<int, FieldData>("Farm.UpdateField", OnUpdateField);

        EventDispatcher.RemoveListener<int>("Farm.UpdateChrList", ShowChrList);
        EventDispatcher.RemoveListener<int>("Farm.AddChr", InitChrItem);
        EventDispatcher.RemoveListener<int, int>("Farm.UpdateChrItem", OnUpdateChrItem);
        EventDispatcher.RemoveListener<int, int>("UpdateChrDispatch", OnUpdateChrItem);
        EventDispatcher.RemoveListener<int, int>("Farm.RemoveChrItem", RemoveChrItem);

        EventDispatcher.RemoveListener<int>("Farm.UpdateFieldList", OnUpdateFieldList);
        EventDispatcher.RemoveListener<int>("Farm.UpdateStatus", UpdateFieldStatus);

        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
    }

    /// <summary>
    /// Redraws one field when the event is for this panel's farm data.
    /// </summary>
    private void OnUpdateField(int buildingID, FieldData fieldData)
    {
        if (mFarmData.ID == buildingID)
        {
            UpdateField(fieldData);
        }
    }

    private void OnUpdateChrItem(int buildingID, int chrID)
    {
        if (mFarmData.ID == buildingID)
        {
            UpdateChrItem(chrID);
        }
    }

    private void OnUpdateFieldList(int buildingID)
    {
        if (buildingID == mFarmData.ID)
        {
            UpdateFieldList();
        }
    }

    /// <summary>
    /// Rebuilds the character list from scratch: it clears all items, then creates one for each
    /// entry in DispatchedChrMap, overwriting mChrItemMap entries by character ID.
    /// </summary>
    public void ShowChrList(int buildingID)
    {
        if (buildingID == mFarmData.ID)
        {
            mChrList.Clear(true);
            foreach (var chrInfo in mFarmData.DispatchedChrMap)
            {
                InitChrItem(chrInfo.Key);
            }
        }
    }

    /// <summary>
    /// Creates a character item and records it in mChrItemMap before calling UpdateChrItem, because
    /// that call finds the status text through the map. The item's button opens the character
    /// detail panel for this character.
    /// </summary>
    public void InitChrItem(int chrID)
    {
        TransformContainer item = mContainer[mChrList.InstantiateItem(-1, true)];
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        mChrItemMap[chrID] = item.transform;

        item["Name"]["Text"].TextMeshProUGUI.text = chr.GetName();
        UpdateChrItem(chrID);
        item["DetailBtn"].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
        });
    }

    /// <summary>
    /// Checks the building against mBuildingID, not mFarmData.ID. A character ID with no item is
    /// ignored.
    /// </summary>
    private void RemoveChrItem(int buildingID, int chrID)
    {
        if (buildingID == mBuildingID)
        {
            Transform item;
            if (mChrItemMap.TryGetValue(chrID, out item))
            {
                mChrList.RemoveItem(mChrItemMap[chrID], true);
                mChrItemMap.Remove(chrID);
            }
        }
    }

    /// <summary>
    /// Sets the status line from the farm model's dispatch name for this building. Characters
    /// without an item are skipped.
    /// </summary>
    public void UpdateChrItem(int chrID)
    {
        Transform item;
        if (mChrItemMap.TryGetValue(chrID, out item))
        {
            TransformContainer container = mContainer[item];
            container["Status"].TextMeshProUGUI.text = SingletonMonoBehaviour<FarmModel>.Instance.GetDispatchName(mBuildingID, chrID);
        }
    }

    /// <summary>
    /// Shows the batch entry button outside batch mode and the cancel, remove, plant and select-all
    /// controls inside it. The select-all toggle is reset without notifying, because notifying
    /// would run OnSelectAllToggle and change SelectedSet.
    /// </summary>
    private void UpdateOperationButtons()
    {
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/BatchBtn"].Active = !BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/CancelBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/RemoveBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/FarmBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].Active = BatchMode;

        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].Toggle.SetIsOnWithoutNotify(false);
    }

    private void UpdateSelectAllToggle()
    {
        // Ticked only when every field is selected; for example, 3 selected out of 4 fields leaves
        // it off. It is set without notifying so it does not call back into OnSelectAllToggle.
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].Toggle.SetIsOnWithoutNotify(SelectedSet.Count == mFarmData.FieldDataList.Count);
    }

    /// <summary>
    /// Reuses the cell at this position if one exists, otherwise instantiates a new one.
    /// </summary>
    private TransformContainer GetFieldItem(int index)
    {
        if (mFieldList.Count > index)
        {
            return mContainer[mFieldList.GetItem(index)];
        }
        else
        {
            return mContainer[mFieldList.InstantiateItem(-1, true)];
        }
    }

    /// <summary>
    /// Syncs the cell grid with FieldDataList: each position gets a cell, the cell is redrawn, and
    /// its instance ID is mapped to the position. Handlers are attached only to cells not yet in
    /// FieldUIIndexMap. They read the index back from the map when they fire, so a reused cell
    /// always acts on the field it shows now. TrimItem then receives the field count.
    /// </summary>
    public void UpdateFieldList()
    {
        for (int i = 0; i < mFarmData.FieldDataList.Count; i++)
        {
            FieldData fieldData = mFarmData.FieldDataList[i];
            // The cell must exist before UpdateField runs, because UpdateField looks it up by
            // field ID.
            TransformContainer container = GetFieldItem(i);
            UpdateField(fieldData);
            // 如果都初始化好了，就不用重复添加
            int transInstanceID = container.transform.GetInstanceID();
            if (!FieldUIIndexMap.ContainsKey(transInstanceID))
            {
                // Tooltip source: opens the crop detail panel for a planted field whose crop info
                // is known, and otherwise returns null.
                System.Func<PanelBase> callback = () =>
                {
                    int index;
                    if (FieldUIIndexMap.TryGetValue(transInstanceID, out index))
                    {
                        if (mFarmData.FieldDataList.Count > index)
                        {
                            FieldData currfieldData = mFarmData.FieldDataList[index];

                            if (currfieldData.Crop != null)
                            {
                                CropInfo cropInfo = SingletonMonoBehaviour<FarmModel>.Instance.GetCropInfo(currfieldData.Crop.ModID, currfieldData.Crop.CropType);
                                if (cropInfo != null)
                                {
                                    PanelBase panelBase = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CropDetail, currfieldData);
                                    return panelBase;
                                }
                            }
                        }
                    }
                    return null;
                };
                container.ToolTip.InitFixedPositionPanel(PanelEnum.CropDetail, callback);

                // Click handler: a field with known crop info gets a popup menu to plant or
                // remove. An empty field, or one whose crop info is not found, goes straight to
                // crop selection.
                container.SetButtonOnClick(() =>
                {
                    int index;
                    if (FieldUIIndexMap.TryGetValue(transInstanceID, out index))
                    {
                        if (mFarmData.FieldDataList.Count > index)
                        {
                            FieldData currfieldData = mFarmData.FieldDataList[index];

                            if (currfieldData.Crop != null)
                            {
                                CropInfo cropInfo = SingletonMonoBehaviour<FarmModel>.Instance.GetCropInfo(currfieldData.Crop.ModID, currfieldData.Crop.CropType);
                                if (cropInfo != null)
                                {
                                    // GetWorldCorners fills the corners in the order bottom-left,
                                    // top-left, top-right, bottom-right, so index 2 anchors the
                                    // menu at the cell's top-right. A null camera converts the
                                    // point as for a screen-space overlay canvas.
                                    container.rectTransform.GetWorldCorners(GlobalManager.Corners);
                                    Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
                                    PanelPopupMenu.SetArgs(2, UIDirection.TopLeft, screenPos, 115);
                                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(
                                        PanelEnum.PopupMenu);

                                    UnityAction action = () =>
                                    {
                                        OnFarmBtn(currfieldData);
                                    };
                                    // Menu entries are broadcast after the popup is opened, at
                                    // positions 0 and 1. Each action captures the field that was
                                    // read at click time.
                                    EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "种植", action);
                                    action = () =>
                                    {
                                        OnRemoveCropBtn(currfieldData);
                                    };
                                    EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "移除", action);
                                }
                                else
                                {
                                    OnFarmBtn(currfieldData);
                                }
                            }
                            else
                            {
                                OnFarmBtn(currfieldData);
                            }
                        }
                    }
                });

                // Batch toggle: adds or removes this cell's field index in SelectedSet, then
                // re-evaluates select-all.
                container["Toggle"].Toggle.onValueChanged.AddListener((bool isOn) =>
                {
                    int index;
                    if (FieldUIIndexMap.TryGetValue(transInstanceID, out index))
                    {
                        if (mFarmData.FieldDataList.Count > index)
                        {
                            if (isOn)
                            {
                                SelectedSet.Add(index);
                            }
                            else
                            {
                                SelectedSet.Remove(index);
                            }
                            UpdateSelectAllToggle();
                        }
                    }
                });
            }
            // Written on every pass, for old and new cells alike, so the stored index follows the
            // cell's current position.
            FieldUIIndexMap[transInstanceID] = i;
        }
        mFieldList.TrimItem(mFarmData.FieldDataList.Count);
    }

    public void UpdateField(FieldData fieldData)
    {
        // A known crop shows its name and hides the plus marker; an empty field or an unknown crop
        // clears the name and shows the plus. In batch mode the button is disabled, and the toggle
        // shows the selection without firing its listener.
        TransformContainer container = mContainer[mFieldList.GetItem(fieldData.ID)];

        if (fieldData.Crop != null)
        {
            CropInfo cropInfo = SingletonMonoBehaviour<FarmModel>.Instance.GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);
            if (cropInfo != null)
            {
                container["Name"].TextMeshProUGUI.text = cropInfo.GetName();
                container["plus"].Active = false;
            }
            else
            {
                container["Name"].TextMeshProUGUI.text = string.Empty;
                container["plus"].Active = true;
            }
        }
        else
        {
            container["Name"].TextMeshProUGUI.text = string.Empty;
            container["plus"].Active = true;
        }

        if (BatchMode)
        {
            container.Button.interactable = false;
            container["Toggle"].Active = true;
            // SelectedSet holds list indexes, but here it is checked with the field ID, which
            // relies on the two being equal.
            container["Toggle"].Toggle.SetIsOnWithoutNotify(SelectedSet.Contains(fieldData.ID));
        }
        else
        {
            container["Toggle"].Active = false;
            container.Button.interactable = true;
        }

        UpdateFieldStatus(fieldData.ID);
    }

    /// <summary>
    /// The warning shows when a known crop has stopped growing or lacks seed, and the ripe flag
    /// shows when it is ripe. Both are hidden for empty fields and unknown crops. fieldID serves as
    /// both the cell position and the list index.
    /// </summary>
    public void UpdateFieldStatus(int fieldID)
    {
        TransformContainer container = mContainer[mFieldList.GetItem(fieldID)];
        FieldData fieldData = mFarmData.FieldDataList[fieldID];
        if (fieldData.Crop == null)
        {
            container["Warning"].Active = false;
            container["RipeFlag"].Active = false;
        }
        else
        {
            CropInfo cropInfo = SingletonMonoBehaviour<FarmModel>.Instance.GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);
            if (cropInfo != null)
            {
                container["Warning"].Active = fieldData.Crop.Status == (int)CropState.StopGrowing || fieldData.Crop.LackSeed;
                container["RipeFlag"].Active = fieldData.Crop.Status == (int)CropState.Riped;
            }
            else
            {
                container["Warning"].Active = false;
                container["RipeFlag"].Active = false;
            }
        }
    }

    /// <summary>
    /// Opens crop selection. The chosen crop is planted only if it can grow in the current season;
    /// otherwise a system record reports the failure and the field is left unchanged.
    /// </summary>
    public void OnFarmBtn(FieldData fieldData)
    {
        System.Action<CropInfo>  callback = delegate (CropInfo cropInfo)
        {
            if (cropInfo.CanGrowIn(SingletonMonoBehaviour<TimeModel>.Instance.mUserData.Season))
            {
                // A fresh crop waits for seeding, with no assigned character, no progress and no
                // products.
                fieldData.Crop = new CropData
                {
                    ModID = cropInfo.ModID,
                    CropType = cropInfo.ID,
                    ChrID = -1,
                    Status = (int)CropState.WaitSeeding,
                    GrowedTime = 0,
                    WorkProgress = new float[5],
                    EventType = -1,
                    Products = new Dictionary<string, int>(),
                };
                
                // Integer division runs before the doubling. For example, a RandomEventInterval of
                // 30 gives a roll of 0..29, a sum of 30..59, 10..19 after dividing by 3, and
                // 20..38 after doubling. The result is added to TotalMinutes.
                int interval = (SingletonMonoBehaviour<FarmModel>.Instance.mGameData.RandomEventInterval + Random.Range(0, SingletonMonoBehaviour<FarmModel>.Instance.mGameData.RandomEventInterval)) / 3 * 2;
                fieldData.Crop.NextRandomEventCheckTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + interval;

            	UpdateField(fieldData);
			}
            else
            {
                string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.FarmFailed, cropInfo.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, content);
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCrop, callback);
    }

    private void OnRemoveCropBtn(FieldData fieldData)
    {
        // Removal goes through the farm model; the cell is then redrawn from the same FieldData
        // object.
        SingletonMonoBehaviour<FarmModel>.Instance.RemoveCrop(mBuildingID, fieldData.ID);
        UpdateField(fieldData);
    }

    /// <summary>
    /// Plants one chosen crop in every selected field, each with its own random event roll, then
    /// clears the selection and redraws all fields. Nothing opens when nothing is selected, and a
    /// season mismatch plants none of the fields.
    /// </summary>
    private void OnBatchFarmBtn()
    {
        if (SelectedSet.Count > 0)
        {
            System.Action<CropInfo> callback = delegate (CropInfo cropInfo)
            {
                if (cropInfo.CanGrowIn(SingletonMonoBehaviour<TimeModel>.Instance.mUserData.Season))
                {
                    foreach (var item in SelectedSet)
                    {
                        FieldData fieldData = mFarmData.FieldDataList[item];
                        fieldData.Crop = new CropData
                        {
                            ModID = cropInfo.ModID,
                            CropType = cropInfo.ID,
                            ChrID = -1,
                            Status = (int)CropState.WaitSeeding,
                            GrowedTime = 0,
                            WorkProgress = new float[5],
                            EventType = -1,
                            Products = new Dictionary<string, int>(),
                        };
                        
                        int interval = (SingletonMonoBehaviour<FarmModel>.Instance.mGameData.RandomEventInterval + Random.Range(0, SingletonMonoBehaviour<FarmModel>.Instance.mGameData.RandomEventInterval)) / 3 * 2;
                        fieldData.Crop.NextRandomEventCheckTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + interval;
                    }
                    // Batch mode stays on after planting.
                    SelectedSet.Clear();
                	UpdateSelectAllToggle();
                    UpdateFieldList();
				}
                else
                {
                    string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.FarmFailed, cropInfo.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, content);
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCrop, callback);
        }
    }

    /// <summary>
    /// Clears the crop in every selected field through the farm model, then empties the selection
    /// and redraws; batch mode stays on.
    /// </summary>
    private void OnBatchRemoveBtn()
    {
        if (SelectedSet.Count > 0)
        {
            foreach (var item in SelectedSet)
            {
                FieldData fieldData = mFarmData.FieldDataList[item];
                SingletonMonoBehaviour<FarmModel>.Instance.RemoveCrop(mBuildingID, fieldData.ID);
            }
            SelectedSet.Clear();
            UpdateSelectAllToggle();
            UpdateFieldList();
        }
    }

    /// <summary>
    /// Leaves batch mode and drops the selection. The redraw hides the toggles and re-enables the
    /// cell buttons.
    /// </summary>
    private void OnCancelBatchBtn()
    {
        BatchMode = false;
        UpdateOperationButtons();
        SelectedSet.Clear();
        UpdateFieldList();
    }

    /// <summary>
    /// Selecting all adds every index from 0 to Count-1; the full redraw then pushes the state onto
    /// every cell toggle.
    /// </summary>
    private void OnSelectAllToggle(bool isOn)
    {
        if (isOn)
        {
            for (int i = 0; i < mFarmData.FieldDataList.Count; i++)
            {
                SelectedSet.Add(i);
            }
        }
        else
        {
            SelectedSet.Clear();
        }
        UpdateFieldList();
    }

    /// <summary>
    /// In batch mode, cancel leaves batch mode; only outside batch mode does it fall back to the
    /// base behaviour.
    /// </summary>
    public override void OnCancel()
    {
        if (BatchMode)
        {
            OnCancelBatchBtn();
        }
        else
        {
            base.OnCancel();
        }
    }
}

/*
 * Drives the wine workshop building screen: a list of characters dispatched to the workshop, and a
 * list of wine fields that can each be given a recipe, cleared, or switched between repeating and
 * one-time brewing. Show reads the workshop data from WineWorkshopModel, sets up the
 * PanelBuildingRoot tabs and two sub-panels, builds both lists and subscribes to workshop events,
 * most filtered by building ID; Hide undoes this. In batch mode each field shows a toggle,
 * selected field indices are kept in SelectedSet, and the batch buttons apply one action to every
 * selected field. Field code uses a field's ID as its index in FieldDataList and in the item list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class PanelWineWorkshop : PanelBase
{
    public ItemList mFieldList;
    public ItemList mChrList;
    WineWorkshopData mWorkshopData;

    /// <summary>
    /// Character ID to its list item; filled by InitChrItem and used to update or remove that item.
    /// Taken from the pool in Show and returned in Hide.
    /// </summary>
    private Dictionary<int, Transform> mChrItemMap;

    /// <summary>
    /// Maps a field item's Unity instance ID to that item's current index in FieldDataList. It
    /// lives from Init to UnInit because field items keep their listeners across shows, and those
    /// listeners look up their index here each time they run.
    /// </summary>
    private Dictionary<int, int> FieldUIIndexMap;

    /// <summary>
    /// Tab labels, paired index by index with the transform names in the next array; both go to
    /// PanelBuildingRoot.Init in Show.
    /// </summary>
    private string[] ContentRootNames = { "介绍", "酿酒", "设施", "记录" };
    private string[] ContentRootTransNames = { "SummaryRoot", "MainRoot", "PanelDecoration", "PanelBuildingRecord" };

    private int mBuildingID;

    // batch operation
    private bool BatchMode;
    /// <summary>
    /// Indices into FieldDataList of the fields selected in batch mode; taken from the pool in Show
    /// and returned in Hide.
    /// </summary>
    private HashSet<int> SelectedSet;

    private PanelDecoration mPanelDecoration;
    private PanelBuildingRecord mBuildingRecord;

    public override void Init(params object[] args)
    {
        FieldUIIndexMap = DictionaryPool<int, int>.Get();

        // button
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/BatchBtn"].SetButtonOnClick(() =>
        {
            // Entering batch mode swaps the button row and redraws every field with its selection
            // toggle.
            BatchMode = true;
            UpdateOperationButtons();
            UpdateFieldList();
        });

        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/CancelBtn"].SetButtonOnClick(OnCancelBatchBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/RemoveBtn"].SetButtonOnClick(OnBatchRemoveBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/NewWineBtn"].SetButtonOnClick(OnBatchNewWineBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/RepeatBtn"].SetButtonOnClick(OnBatchRepeatBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/OneTimeBtn"].SetButtonOnClick(OnBatchOneTimeBtn);
        Container["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].SetToggleOnValueChanged(OnSelectAllToggle);
        mFieldList.Init();
        mChrList.Init();

        // Sub-panels found under this panel's container, initialised once here and then shown,
        // hidden and uninitialised along with this panel.
        mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
        mPanelDecoration.Init(this);

        mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
        mBuildingRecord.Init(this);
    }

    public override void UnInit()
    {
        mPanelDecoration.UnInit();
        mBuildingRecord.UnInit();

        DictionaryPool<int, int>.Recycle(FieldUIIndexMap);
    }

    /// <summary>
    /// Batch mode is off on every open. The workshop data is assigned before PanelBuildingRoot and
    /// both lists are built, since all of them read it. Listeners are added after the first build
    /// and removed in Hide, so workshop events are handled only while the panel is shown.
    /// </summary>
    public override void Show(params object[] args)
    {
        BatchMode = false;
        UpdateOperationButtons();
        mChrItemMap = DictionaryPool<int, Transform>.Get();

        SelectedSet = HashSetPool<int>.Get();

        mWorkshopData = SingletonMonoBehaviour<WineWorkshopModel>.Instance.mUserData.WorkshopData;

        mBuildingID = mWorkshopData.ID;
        PanelBuildingRoot root = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        root.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);

        ShowChrList(mBuildingID);
        UpdateFieldList();

        EventDispatcher.AddListener<int, WineFieldData>("WineWorkshop.UpdateField", OnUpdateField);
        EventDispatcher.AddListener<int>("WineWorkshop.UpdateFieldStatus", UpdateFieldStatus);
        EventDispatcher.AddListener<int>("WineWorkshop.UpdateChrList", ShowChrList);
        EventDispatcher.AddListener<int>("WineWorkshop.AddChr", InitChrItem);
        EventDispatcher.AddListener<int, int>("WineWorkshop.UpdateChrItem", OnUpdateChrItem);
        // "UpdateChrDispatch" and "WineWorkshop.UpdateChrItem" share one handler, which only
        // refreshes the character's status text.
        EventDispatcher.AddListener<int, int>("UpdateChrDispatch", OnUpdateChrItem);
        EventDispatcher.AddListener<int, int>("WineWorkshop.RemoveChrItem", RemoveChrItem);
        EventDispatcher.AddListener<int>("WineWorkshop.UpdateFieldList", OnUpdateFieldList);

        mPanelDecoration.Show(args);
        mBuildingRecord.Show(mBuildingID);
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// mChrItemMap and SelectedSet go back to their pools and are replaced on the next Show. The
    /// listeners are removed in the same call that nulls mWorkshopData, so no workshop handler runs
    /// against the nulled data.
    /// </summary>
    public override void Hide()
    {
        mBuildingRecord.Hide();
        mPanelDecoration.Hide();

        DictionaryPool<int, Transform>.Recycle(mChrItemMap);
        HashSetPool<int>.Recycle(SelectedSet);

        mWorkshopData = null;
        EventDispatcher.RemoveListener<int, WineFieldData>("WineWorkshop.UpdateField", OnUpdateField);
        EventDispatcher.RemoveListener<int>("WineWorkshop.UpdateFieldStatus", UpdateFieldStatus);
        EventDispatcher.RemoveListener<int>("WineWorkshop.UpdateChrList", ShowChrList);
        EventDispatcher.RemoveListener<int>("WineWorkshop.AddChr", InitChrItem);
        EventDispatcher.RemoveListener<int, int>("WineWorkshop.UpdateChrItem", OnUpdateChrItem);
        EventDispatcher.RemoveListener<int, int>("UpdateChrDispatch", OnUpdateChrItem);
        EventDispatcher.RemoveListener<int, int>("WineWorkshop.RemoveChrItem", RemoveChrItem);
        EventDispatcher.RemoveListener<int>("WineWorkshop.UpdateFieldList", OnUpdateFieldList);

        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
    }

    /// <summary>
    /// Events carrying another building's ID are dropped; the same check guards the other
    /// building-ID handlers.
    /// </summary>
    private void OnUpdateField(int buildingID, WineFieldData fieldData)
    {
        if(mWorkshopData.ID == buildingID)
        {
            UpdateField(fieldData);
        }
    }

    private void OnUpdateChrItem(int buildingID, int chrID)
    {
        if(mWorkshopData.ID == buildingID)
        {
            UpdateChrItem(chrID);
        }
    }

    private void OnUpdateFieldList(int buildingID)
    {
        if(buildingID == mWorkshopData.ID)
        {
            UpdateFieldList();
        }
    }

    /// <summary>
    /// BatchBtn is shown only outside batch mode, and the other batch controls only inside it. The
    /// select-all toggle is reset without notification, so OnSelectAllToggle, which rebuilds the
    /// field list, does not run.
    /// </summary>
    private void UpdateOperationButtons()
    {
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/BatchBtn"].Active = !BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/CancelBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/RemoveBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/RepeatBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/OneTimeBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/NewWineBtn"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].Active = BatchMode;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].Toggle.SetIsOnWithoutNotify(false);
    }

    /// <summary>
    /// Select-all turns on only when every field is selected, e.g. 6 of 6. It is set without
    /// notification so it doesn't in turn select or clear everything.
    /// </summary>
    private void UpdateSelectAllToggle()
    {
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/buttonroot/SelectAllToggle"].Toggle.SetIsOnWithoutNotify(SelectedSet.Count == mWorkshopData.FieldDataList.Count);
    }

    /// <summary>
    /// Rebuilds the list with one item per key of DispatchedChrMap and ignores other buildings.
    /// Clearing the list does not clear mChrItemMap; InitChrItem overwrites the entry for each
    /// character it creates.
    /// </summary>
    public void ShowChrList(int buildingID)
    {
        if (buildingID == mWorkshopData.ID)
        {
            mChrList.Clear(true);
            foreach (int chrID in mWorkshopData.DispatchedChrMap.Keys)
            {
                InitChrItem(chrID);
            }
        }
    }

    /// <summary>
    /// Also the direct "WineWorkshop.AddChr" handler, which has no building check. The transform is
    /// stored in mChrItemMap before UpdateChrItem, which finds the item through that map. The
    /// detail button captures chrID and opens that character's detail panel.
    /// </summary>
    public void InitChrItem(int chrID)
    {
        Transform tf = mChrList.InstantiateItem();
        TransformContainer container = mContainer[tf];

        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);

        mChrItemMap[chrID] = container.transform;
        container["Name"]["Text"].TextMeshProUGUI.text = chr.GetName();
        UpdateChrItem(chrID);
        container["DetailBtn"].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
        });
    }

    /// <summary>
    /// Destroys and forgets the item for chrID; characters without an item are ignored.
    /// </summary>
    private void RemoveChrItem(int buildingID, int chrID)
    {
        if (buildingID == mBuildingID)
        {
            if (mChrItemMap.TryGetValue(chrID, out Transform tf))
            {
                mChrList.RemoveItem(mChrItemMap[chrID], true);
                mChrItemMap.Remove(chrID);
            }
        }
    }

    /// <summary>
    /// Sets the status text from the model's dispatch name for this building; does nothing for
    /// characters without an item.
    /// </summary>
    public void UpdateChrItem(int chrID)
    {
        if (mChrItemMap.TryGetValue(chrID, out Transform tf))
        {
            TransformContainer container = mContainer[tf];
            container["Status"].TextMeshProUGUI.text = SingletonMonoBehaviour<WineWorkshopModel>.Instance.GetDispatchName(mBuildingID, chrID);
        }
    }

    /// <summary>
    /// Reuses item i for field i and refreshes it. The tooltip, click and toggle callbacks are
    /// attached only the first time that item object is seen, keyed by instance ID, so repeated
    /// refreshes don't stack listeners. TrimItem is then given the field count.
    /// </summary>
    public void UpdateFieldList()
    {
        for (int i = 0;i < mWorkshopData.FieldDataList.Count; ++i)
        {
            WineFieldData fieldData = mWorkshopData.FieldDataList[i];
            Transform tf = mFieldList.GetOrCreateItem(i);
            TransformContainer container = mContainer[tf];
            UpdateField(fieldData);

            int idInstance = tf.GetInstanceID();
            if (!FieldUIIndexMap.ContainsKey(idInstance))
            {
                // The tooltip factory opens WineDetail only when the field now at this item's
                // index holds a wine whose recipe leads to known item info. In every other case,
                // including an index past the list end, it returns null.
                container["Background"].ToolTip.InitFixedPositionPanel(PanelEnum.WineDetail, () =>
                {
                    if(FieldUIIndexMap.TryGetValue(idInstance, out int index))
                    {
                        if(mWorkshopData.FieldDataList.Count > index)
                        {
                            WineFieldData curIndexFieldData = mWorkshopData.FieldDataList[index];
                            if (curIndexFieldData.Wine != null)
                            {
                                RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(curIndexFieldData.Wine.RecipeID);
                                ItemInfo wineInfo;
                                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out wineInfo))
                                {
                                    PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.WineDetail, curIndexFieldData);
                                    return panel;
                                }
                            }
                        }
                    }
                    return null;
                });

                // Clicking a field whose wine resolves to item info opens a popup menu. A field
                // with no wine, or with a recipe that doesn't resolve, goes straight to recipe
                // selection.
                container.SetButtonOnClick(() =>
                {
                    if (FieldUIIndexMap.TryGetValue(idInstance, out int index))
                    {
                        if(mWorkshopData.FieldDataList.Count > index)
                        {
                            WineFieldData curFieldData = mWorkshopData.FieldDataList[index];
                            if (curFieldData.Wine != null)
                            {
                                RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(curFieldData.Wine.RecipeID);
                                ItemInfo wineInfo;
                                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out wineInfo))
                                {

                                    // GetWorldCorners fills the corners clockwise from
                                    // bottom-left, so index 2 is the top-right corner; it is
                                    // converted to a screen point with a null camera to place the
                                    // popup.
                                    container.rectTransform.GetWorldCorners(GlobalManager.Corners);
                                    Vector2 worldToScreen = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);

                                    // The popup is configured before it opens, and its slots 0, 1
                                    // and 2 are then filled through PopupMenu_SetItem broadcasts.
                                    PanelPopupMenu.SetArgs(3, PanelBase.UIDirection.TopLeft, worldToScreen, 115);
                                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PopupMenu);

                                    // Each action captures curFieldData, the field object found at
                                    // click time, so it acts on that field even if the list is
                                    // refreshed later.
                                    UnityEngine.Events.UnityAction action = () =>
                                    {
                                        OnNewWineBtn(curFieldData);
                                    };
                                    EventDispatcher.Broadcast<int, string, UnityEngine.Events.UnityAction>(Events.EventType.PopupMenu_SetItem, 0, "更换", action);

                                    action = () =>
                                    {
                                        OnRemoveWineBtn(curFieldData);
                                    };
                                    EventDispatcher.Broadcast<int, string, UnityEngine.Events.UnityAction>(Events.EventType.PopupMenu_SetItem, 1, "移除", action);

                                    // Both branches flip Cyclic and refresh the field's status
                                    // icons; only the label of slot 2 differs, offering the
                                    // opposite of the current mode.
                                    if (curFieldData.Cyclic)
                                    {
                                        action = () =>
                                        {
                                            curFieldData.Cyclic = !curFieldData.Cyclic;
                                            UpdateFieldStatus(curFieldData.ID);
                                        };
                                        EventDispatcher.Broadcast<int, string, UnityEngine.Events.UnityAction>(Events.EventType.PopupMenu_SetItem, 2, "单次酿制", action);
                                    }
                                    else
                                    {
                                        action = () =>
                                        {
                                            curFieldData.Cyclic = !curFieldData.Cyclic;
                                            UpdateFieldStatus(curFieldData.ID);
                                        };
                                        EventDispatcher.Broadcast<int, string, UnityEngine.Events.UnityAction>(Events.EventType.PopupMenu_SetItem, 2, "循环酿制", action);
                                    }
                                }
                                else
                                {
                                    OnNewWineBtn(curFieldData);
                                }
                            }
                            else
                            {
                                OnNewWineBtn(curFieldData);
                            }
                        }
                    }
                });

                // Adds or removes this item's current index in SelectedSet and keeps select-all in
                // step. UpdateField sets the toggle without notification, so this runs only on
                // user input.
                container["Toggle"].Toggle.onValueChanged.AddListener((bool isOn)=>
                {
                    if (FieldUIIndexMap.TryGetValue(idInstance, out int index))
                    {
                        if(mWorkshopData.FieldDataList.Count > index)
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

            // Rewritten on every pass, so a reused item's callbacks follow its current index.
            FieldUIIndexMap[idInstance] = i;
        }
        mFieldList.TrimItem(mWorkshopData.FieldDataList.Count);
    }

    /// <summary>
    /// Looks the item up by fieldData.ID, so the ID must equal the field's index. The name is blank
    /// and the "plus" marker shown unless the wine's recipe resolves to item info. In batch mode
    /// the button is disabled and the toggle shown, set silently from SelectedSet; otherwise the
    /// toggle is hidden and the button re-enabled.
    /// </summary>
    public void UpdateField(WineFieldData fieldData)
    {
        TransformContainer container = mContainer[mFieldList.GetItem(fieldData.ID)];
        if (fieldData.Wine == null)
        {
            container["Name"].TextMeshProUGUI.text = string.Empty;
            container["plus"].Active = true;
        }
        else
        {
            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
            ItemInfo wineInfo;
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out wineInfo))
            {
                container["Name"].TextMeshProUGUI.text = wineInfo.GetText("Name");
                container["plus"].Active = false;
            }
            else
            {
                container["Name"].TextMeshProUGUI.text = string.Empty;
                container["plus"].Active = true;
            }
        }

        if (BatchMode)
        {
            container.Button.interactable = false;
            container["Toggle"].Active = true;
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
    /// Also the "WineWorkshop.UpdateFieldStatus" handler, which carries no building ID. The warning
    /// and repeat icons follow the wine's LackMaterial and the field's Cyclic flag; both are hidden
    /// for empty fields or recipes that don't resolve.
    /// </summary>
    public void UpdateFieldStatus(int fieldID)
    {
        TransformContainer container = mContainer[mFieldList.GetItem(fieldID)];
        WineFieldData fieldData = mWorkshopData.FieldDataList[fieldID];
        if (fieldData.Wine == null)
        {
            container["Warning"].Active = false;
            container["Repeat"].Active = false;
        }
        else
        {
            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
            ItemInfo wineInfo;
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out wineInfo))
            {
                container["Warning"].Active = fieldData.Wine.LackMaterial;
                container["Repeat"].Active = fieldData.Cyclic;
            }
            else
            {
                container["Warning"].Active = false;
                container["Repeat"].Active = false;
            }
        }
    }

    /// <summary>
    /// Opens the recipe picker with 6 and a callback. When a recipe is picked, the field gets a new
    /// WineData in status 0 with ChrID -1 and the recipe's amount as harvest, replacing any wine
    /// already there, and the field is redrawn.
    /// </summary>
    public void OnNewWineBtn(WineFieldData fieldData)
    {
        System.Func<RecipeInfo, bool> selectRecipe = (RecipeInfo recipe) =>
        {
            fieldData.Wine = new WineData
            {
                Status = 0,
                ChrID = -1,
                Harvest = recipe.Amount,
                RecipeID = recipe.ID,
            };

            UpdateField(fieldData);
            UpdateFieldStatus(fieldData.ID);
            return true;
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectRecipe, 6, selectRecipe);
    }

    /// <summary>
    /// Removal goes through the model by field ID; this method redraws nothing itself.
    /// </summary>
    private void OnRemoveWineBtn(WineFieldData fieldData)
    {
        if (fieldData != null)
        {
            SingletonMonoBehaviour<WineWorkshopModel>.Instance.RemoveWine(fieldData.ID);
        }
    }

    /// <summary>
    /// Removes the wine from every selected field through the model, then redraws the whole list;
    /// the selection is kept.
    /// </summary>
    private void OnBatchRemoveBtn()
    {
        if (SelectedSet.Count > 0)
        {
            foreach (int index in SelectedSet)
            {
                WineFieldData fieldData = mWorkshopData.FieldDataList[index];
                SingletonMonoBehaviour<WineWorkshopModel>.Instance.RemoveWine(fieldData.ID);
            }

            UpdateFieldList();
        }
    }

    /// <summary>
    /// Leaves batch mode and clears the selection; the redraw hides every toggle and re-enables the
    /// field buttons.
    /// </summary>
    private void OnCancelBatchBtn()
    {
        BatchMode = false;
        UpdateOperationButtons();
        SelectedSet.Clear();
        UpdateFieldList();
    }

    /// <summary>
    /// The callback reads SelectedSet when a recipe is picked, not when this button is pressed. It
    /// gives every selected field the same kind of new WineData before one full redraw.
    /// </summary>
    private void OnBatchNewWineBtn()
    {
        if (SelectedSet.Count > 0)
        {
            System.Func<RecipeInfo, bool> selectRecipe = (RecipeInfo recipe) =>
            {
                foreach (int index in SelectedSet)
                {
                    WineFieldData fieldData = mWorkshopData.FieldDataList[index];
                    fieldData.Wine = new WineData
                    {
                        Status = 0,
                        ChrID = -1,
                        Harvest = recipe.Amount,
                        RecipeID = recipe.ID,
                    };
                }
                UpdateFieldList();
                return true;
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectRecipe, 6, selectRecipe);
        }
    }

    /// <summary>
    /// Marks each selected field as repeating and refreshes only its icons; the index is passed
    /// where UpdateFieldStatus expects a field ID.
    /// </summary>
    private void OnBatchRepeatBtn()
    {
        if (SelectedSet.Count > 0)
        {
            foreach (int index in SelectedSet)
            {
                WineFieldData fieldData = mWorkshopData.FieldDataList[index];
                fieldData.Cyclic = true;
                UpdateFieldStatus(index);
            }
        }
    }

    /// <summary>
    /// Same as OnBatchRepeatBtn, but sets one-time brewing.
    /// </summary>
    private void OnBatchOneTimeBtn()
    {
        if (SelectedSet.Count > 0)
        {
            foreach (int index in SelectedSet)
            {
                WineFieldData fieldData = mWorkshopData.FieldDataList[index];
                fieldData.Cyclic = false;
                UpdateFieldStatus(index);
            }
        }
    }

    /// <summary>
    /// On selects indices 0 to Count-1 (0 to 5 for six fields), and off clears the set. The full
    /// redraw then sets every toggle silently.
    /// </summary>
    private void OnSelectAllToggle(bool isOn)
    {
        if (isOn)
        {
            for (int i = 0; i < mWorkshopData.FieldDataList.Count; ++i)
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
    /// A cancel in batch mode only leaves batch mode; the next cancel goes to the base handling.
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

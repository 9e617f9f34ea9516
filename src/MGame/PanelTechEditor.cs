/*
 * Runs an in-game editor for a technology tree held by TechnologyModel. Init wires the buttons and
 * item lists once, and Show must follow it: Show fills the two "add" dropdowns from the model's
 * value and flag maps, then calls UpdateAll. UpdateAll rebuilds the node grid (UpdateTree,
 * DrawTechTree) and the inspector for the research in TechnologyModel.Instance.CurSelectResearch,
 * which is the selection state both halves share. Edits write straight into the selected
 * TechResearchInfo and its LanguageData, and each handler rebuilds the list it changed. Nothing is
 * written out until a Save button calls SaveInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MGame
{
    public class PanelTechEditor : PanelBase
    {
        /// <summary>
        /// String keys passed to the mContainer indexer and to row containers to reach individual
        /// UI elements.
        /// </summary>
        public static class UIElement
        {
            public const string SaveBtn = "SaveBtn";
            public const string SaveCloseBtn = "SaveCloseBtn";
            public const string CloseBtn = "CloseBtn";
            public const string RevertBtn = "RevertBtn";
            public const string RefreshModuleBtn = "RefreshModuleBtn";
            public const string ModuleSearchInput = "ModuleSearchInput";
            public const string ModuleList = "ModuleList";
            public const string ModuleToggle = "ModuleToggle";
            public const string ModuleNameText = "ModuleNameText";
            public const string OpenModuleEditorBtn = "OpenModuleEditorBtn";
            public const string TechTreePanel = "TechTreePanel";
            public const string NewTechBtn = "NewTechBtn";
            public const string ClearTreeBtn = "ClearTreeBtn";
            public const string TreeView = "TreeView";
            public const string ResearchItemList = "ResearchItemList";
            public const string ResearchPhantom = "ResearchPhantom";
            public const string TechName = "TechName";
            public const string PreditionToggle = "PreditionToggle";
            public const string RemoveBtn = "RemoveBtn";
            public const string TechInspector = "TechInspector";
            public const string ResearchNameInput = "ResearchNameInput";
            public const string ResearchIdInputField = "ResearchIdInputField";
            public const string InitStatusToggle = "InitStatusToggle";
            public const string AddCostBtn = "AddCostBtn";
            public const string CostItemList = "CostItemList";
            public const string CostItemBtn = "CostItemBtn";
            public const string CostItemText = "CostItemText";
            public const string CostAmountInputField = "CostAmountInputField";
            public const string RemoveCostBtn = "RemoveCostBtn";
            public const string ProgressInput = "ProgressInput";
            public const string MoneyInput = "MoneyInput";
            public const string PrestigeInput = "PrestigeInput";
            public const string SchoolLevelInput = "SchoolLevelInput";
            public const string TechNameConfig = "TechNameConfig";
            public const string TechDescConfig = "TechDescConfig";
            public const string ContentText = "ContentText";
            public const string TextIdBtn = "TextIdBtn";
            public const string TechValueList = "TechValueList";
            public const string ItemDrop = "ItemDrop";
            public const string Ratio = "Ratio";
            public const string Addition = "Addition";
            public const string DeleteBtn = "DeleteBtn";
            public const string ValueDesc = "ValueDesc";
            public const string NewValueItemDrop = "NewValueItemDrop";
            public const string AddNewValueBtn = "AddNewValueBtn";
            public const string TechFlagList = "TechFlagList";
            public const string FlagDesc = "FlagDesc";
            public const string NewFlagValueDrop = "NewFlagValueDrop";
            public const string AddNewFlagBtn = "AddNewFlagBtn";

            public const string Text = "Text";
        }

        /// <summary>
        /// Dropdown option that also carries its TechItem, so a handler can cast the selected
        /// option back and read the item's ID. The option text is the map key.
        /// </summary>
        private class ItemOption : Dropdown.OptionData
        {
            public TechItem item;
        }

        /// <summary>
        /// Item list for the selected research's cost rows, rebuilt on every UpdateInspectorInfo
        /// call.
        /// </summary>
        private ItemList mCostItemList;

        /// <summary>
        /// Rect that pointer screen positions are converted into while a node is dragged, so grid
        /// maths uses its local space.
        /// </summary>
        private RectTransform mResearchItemRoot;
        private ItemList mResearchItemList;
        /// <summary>
        /// Marker that shows the target grid cell during a drag and is hidden otherwise.
        /// </summary>
        private RectTransform mResearchPhantom;

        /// <summary>
        /// Size of one grid cell in UI units. A research at X=2, Y=-1 is placed at (300, -100).
        /// </summary>
        private const int ResearchGridX = 150;
        private const int ResearchGridY = 100;

        /// <summary>
        /// Everything here is bound once. Data-dependent bindings are made in the Update* methods,
        /// which can run many times.
        /// </summary>
        public override void Init(params object[] args)
        {
            mContainer[UIElement.ModuleList].ItemList.Init();

            mResearchItemRoot = mContainer[UIElement.ResearchItemList].rectTransform;
            mResearchItemList = mContainer[UIElement.ResearchItemList].ItemList;
            mResearchItemList.Init();
            mResearchPhantom = mContainer[UIElement.ResearchPhantom].rectTransform;

            mContainer[UIElement.TechValueList].ItemList.Init();
            mContainer[UIElement.TechFlagList].ItemList.Init();
            mContainer[UIElement.SaveBtn].SetButtonOnClick(() =>
            {
                TechnologyModel.Instance.SaveInfo();
            });
            // Saves first and then closes, so the panel is still open while SaveInfo runs.
            mContainer[UIElement.SaveCloseBtn].SetButtonOnClick(() =>
            {
                TechnologyModel.Instance.SaveInfo();
                UIManager.Instance.Close(this);
            });
            mContainer[UIElement.CloseBtn].SetButtonOnClick(() =>
            {
                UIManager.Instance.Close(this);
            });
            mContainer[UIElement.RevertBtn].SetButtonOnClick(() =>
            {
                UpdateAll();
            });
            // Redraws the tree and inspector from the model's current in-memory data.
            mContainer[UIElement.RefreshModuleBtn].SetButtonOnClick(() =>
            {
                UpdateAll();
            });
            mContainer[UIElement.OpenModuleEditorBtn].SetButtonOnClick(() =>
            {
                UIManager.Instance.OpenUnique(PanelEnum.TechModuleEditor);
            });

            // Asks for a new research ID in the string editor panel. An empty ID is ignored, and
            // if AddNewResearch returns null nothing on screen changes.
            mContainer[UIElement.NewTechBtn].SetButtonOnClick(() =>
            {
                Action<string> onEndEditCallback = (newID) =>
                {
                    if (!string.IsNullOrEmpty(newID))
                    {
                        TechResearchInfo newResearch = TechnologyModel.Instance.AddNewResearch(newID);
                        if (newResearch != null)
                        {
                            // The new research is selected before the redraw, so it is highlighted
                            // and shown in the inspector.
                            TechnologyModel.Instance.SelectResearch(newResearch);
                            UpdateTree();
                            UpdateInspector();
                        }
                    }
                };

                EditorStringArgs editorArgs = new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, onEndEditCallback);
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, editorArgs);
            });
            // The inspector is redrawn as well as the tree, so it reflects the selection as it
            // stands after the tree is cleared.
            mContainer[UIElement.ClearTreeBtn].SetButtonOnClick(() =>
            {
                TechnologyModel.Instance.ClearCurTree();
                UpdateTree();
                UpdateInspector();
            });
            // Adds the value item chosen in the dropdown to the selected research, then rebuilds
            // only the value list.
            mContainer[UIElement.AddNewValueBtn].SetButtonOnClick(() =>
            {
                Dropdown dropDown = mContainer[UIElement.NewValueItemDrop].Dropdown;
                if (dropDown.value >= 0)
                {
                    ItemOption option = dropDown.options[dropDown.value] as ItemOption;
                    string itemId = option.item.ID;
                    TechnologyModel.Instance.AddNewValueIntoResearch(itemId, 1, 0);
                    UpdateValueList();
                }
            });
            // Same pattern as the value button, for flags.
            mContainer[UIElement.AddNewFlagBtn].SetButtonOnClick(() =>
            {
                Dropdown dropDown = mContainer[UIElement.NewFlagValueDrop].Dropdown;
                if (dropDown.value >= 0)
                {
                    ItemOption option = dropDown.options[dropDown.value] as ItemOption;
                    string itemId = option.item.ID;
                    TechnologyModel.Instance.AddNewFlagIntoResearch(itemId);
                    UpdateFlagList();
                }
            });

            mCostItemList = mContainer[UIElement.CostItemList].ItemList;
            mCostItemList.Init();
            // The cost button uses a named handler because it must read the selection at click
            // time.
            mContainer[UIElement.AddCostBtn].SetButtonOnClick(OnAddCostBtnClick);
        }

        public override void UnInit()
        {

        }

        /// <summary>
        /// Options use the map key as text and keep the item in ItemOption, so the add buttons can
        /// recover the item ID. Both dropdowns start at the first option.
        /// </summary>
        public override void Show(params object[] args)
        {
            LoadModuleOptionData();
            var valueMap = TechnologyModel.Instance.mGameData.ValueMap;
            List<Dropdown.OptionData> valueOptionList = new List<Dropdown.OptionData>();
            foreach (var valuePair in valueMap)
            {
                valueOptionList.Add(new ItemOption() { text = valuePair.Key, item = valuePair.Value });
            }
            mContainer[UIElement.NewValueItemDrop].Dropdown.options = valueOptionList;
            mContainer[UIElement.NewValueItemDrop].Dropdown.value = 0;

            var flagMap = TechnologyModel.Instance.mGameData.FlagMap;
            List<Dropdown.OptionData> flagOptionList = new List<Dropdown.OptionData>();
            foreach (var flagPair in flagMap)
            {
                flagOptionList.Add(new ItemOption() { text = flagPair.Key, item = flagPair.Value });
            }
            mContainer[UIElement.NewFlagValueDrop].Dropdown.options = flagOptionList;
            mContainer[UIElement.NewFlagValueDrop].Dropdown.value = 0;

            UpdateAll();
        }

        public override void Refresh(params object[] args)
        {

        }

        public override void Hide()
        {

        }

        private void LoadModuleOptionData()
        {

        }

        /// <summary>
        /// Tree first, then inspector. Both read the same CurSelectResearch.
        /// </summary>
        private void UpdateAll()
        {
            UpdateTree();
            UpdateInspector();
        }

        /// <summary>
        /// With no tree loaded, the panel stays visible but its buttons and view are hidden, so a
        /// new tech cannot be added to a missing tree. Otherwise the grid is drawn.
        /// </summary>
        private void UpdateTree()
        {
            TechTreeInfo treeInfo = TechnologyModel.Instance.mGameData.TreeInfo;
            if (treeInfo == null)
            {
                mContainer[UIElement.TechTreePanel].Active = true;
                mContainer[UIElement.NewTechBtn].Active = false;
                mContainer[UIElement.ClearTreeBtn].Active = false;
                mContainer[UIElement.TreeView].Active = false;
            }
            else
            {
                mContainer[UIElement.TechTreePanel].Active = true;
                mContainer[UIElement.NewTechBtn].Active = true;
                mContainer[UIElement.ClearTreeBtn].Active = true;
                mContainer[UIElement.TreeView].Active = true;

                DrawTechTree();
            }
        }

        /// <summary>
        /// Rebuilds every node from scratch. Each node is placed at its grid cell, draggable to a
        /// new cell, clickable to select, removable, and has a toggle that marks it as a
        /// precondition of the selected research. Every handler captures the selection as it was at
        /// draw time, so any change that alters selection or preconditions calls DrawTechTree
        /// again.
        /// </summary>
        private void DrawTechTree()
        {
            mResearchItemList.Clear();

            TechResearchInfo curSelectResearch = TechnologyModel.Instance.CurSelectResearch;
            var researchMap = TechnologyModel.Instance.GetAllResearchInfoMap();
            foreach (var pair in researchMap)
            {
                var researchID = pair.Key;
                var research = pair.Value;

                Transform researchTrans = mResearchItemList.InstantiateItem();
                TransformContainer researchContainer = new TransformContainer(researchTrans);
                // The stored grid coordinates are multiplied by the cell size. For example, (1,
                // -2) lands at (150, -200).
                researchContainer.rectTransform.anchoredPosition = new Vector2(research.X * ResearchGridX, research.Y * ResearchGridY);
                // Runs for every node, so the phantom is hidden after each redraw until a drag
                // starts.
                mResearchPhantom.gameObject.SetActive(false);
                researchContainer.SetOnBeginDrag((obj, eventData) =>
                {
                    mResearchPhantom.gameObject.SetActive(true);
                });
                // Snaps the phantom to the cell under the pointer. Casting to int truncates toward
                // zero: local (320, -250) gives grid (2, -2) and phantom (300, -200), and (-40,
                // 30) is clamped to (0, 0). X may not go left of the origin and Y may not go above
                // it.
                researchContainer.SetOnDrag((obj, eventData) =>
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(mResearchItemRoot, eventData.position, eventData.pressEventCamera, out Vector2 localPoint);
                int gridX = (int)(localPoint.x / ResearchGridX);
                    if (gridX < 0)
                    {
                        gridX = 0;
                    }
                    int gridY = (int)(localPoint.y / ResearchGridY);
                    if (gridY > 0)
                    {
                        gridY = 0;
                    }
                    mResearchPhantom.localPosition = new Vector2(gridX * ResearchGridX, gridY * ResearchGridY);

                    Debug.Log($"drag-->x:{gridX},y:{gridY}");
                });
                // Uses the same snapping as the drag, then moves the node and writes the cell back
                // into the research's X and Y. Only this step changes the data; the drag itself
                // only moves the phantom.
                researchContainer.SetOnEndDrag((obj, eventData) =>
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(mResearchItemRoot, eventData.position, eventData.pressEventCamera, out Vector2 localPoint);
                int gridX = (int)(localPoint.x / ResearchGridX);
                    if (gridX < 0)
                    {
                        gridX = 0;
                    }
                    int gridY = (int)(localPoint.y / ResearchGridY);
                    if (gridY > 0)
                    {
                        gridY = 0;
                    }
                    RectTransform t = researchTrans.GetComponent<RectTransform>();
                    t.anchoredPosition = new Vector2(gridX * ResearchGridX, gridY * ResearchGridY);

                    research.X = gridX;
                    research.Y = gridY;
                    mResearchPhantom.gameObject.SetActive(false);
                    Debug.Log($"end-->x:{gridX},y:{gridY}");
                });
                // The selected research is tinted red and every other node white.
                researchContainer.Image.color = curSelectResearch == research ? Color.red : Color.white;
                // Selecting redraws the whole tree, because highlight and toggle state depend on
                // the selection.
                researchContainer.SetOnClick((obj, eventData) =>
                {
                    TechnologyModel.Instance.SelectResearch(research);
                    DrawTechTree();
                    UpdateInspector();
                });
                researchContainer[UIElement.TechName].Text.text = research.GetName();
                researchContainer[UIElement.RemoveBtn].SetButtonOnClick(() =>
                {
                    // Only the tree is redrawn after removal. The inspector is not refreshed here.
                    TechnologyModel.Instance.RemoveResearchFromTree(research);
                    DrawTechTree();
                });
                // The toggle reads "this node is a precondition of the selected research", so it
                // is hidden when nothing is selected.
                researchContainer[UIElement.PreditionToggle].Active = curSelectResearch != null;
                // Disabled for the selected node itself and for a node that already requires the
                // selected one, which blocks a direct two-node loop.
                researchContainer[UIElement.PreditionToggle].Toggle.interactable = curSelectResearch != null && curSelectResearch != research && !research.PreconditionList.Contains(curSelectResearch.ID);
                // Listeners are cleared before isOn is set, so the initial state does not run the
                // handler below and change data.
                researchContainer[UIElement.PreditionToggle].Toggle.onValueChanged.RemoveAllListeners();
                researchContainer[UIElement.PreditionToggle].Toggle.isOn = curSelectResearch != null && curSelectResearch.PreconditionList.Contains(research.ID);
                // Turning the toggle on adds this node's ID to the selected research's
                // preconditions, unless that would close a loop. Turning it off removes the ID.
                researchContainer[UIElement.PreditionToggle].Toggle.onValueChanged.AddListener((value) =>
                {
                    if (value)
                    {
                        if (curSelectResearch != null)
                        {
                            // 构建下一级
                            var researchIDList = TechnologyModel.Instance.mGameData.TreeInfo.ResearchInfoList;
                            // Collects this node's direct preconditions as the first level of a
                            // level-by-level walk down the precondition chain.
                            List<TechResearchInfo> nextList = new List<TechResearchInfo>();
                            foreach (var preResearchID in research.PreconditionList)
                            {
                                TechResearchInfo nextInfo = TechnologyModel.Instance.GetResearchInfoById(preResearchID);
                                nextList.Add(nextInfo);
                            }

                            // Each pass swaps in the next level until a level is empty. Example:
                            // with C selected and B toggled, where B needs A and A needs C, the
                            // first level is [A] and the next is [C]. C matches the selection, so
                            // the link is refused.
                            while (nextList.Count > 0)
                            {
                                List<TechResearchInfo> nextNextList = new List<TechResearchInfo>();
                                foreach (var nextInfo in nextList)
                                {
                                    if (nextInfo == curSelectResearch)
                                    {
                                        Debug.LogWarning("Deteced A Ring After Set Precondition");
                                        // Setting isOn false here runs this handler again with
                                        // false. Remove then finds no ID (it was never added) and
                                        // returns early without a redraw.
                                        researchContainer[UIElement.PreditionToggle].Toggle.isOn = false;
                                        return;
                                    }
                                    foreach (var preResearchID in nextInfo.PreconditionList)
                                    {
                                        TechResearchInfo nextNextInfo = TechnologyModel.Instance.GetResearchInfoById(preResearchID);
                                        nextNextList.Add(nextNextInfo);
                                    }
                                }
                                nextList = nextNextList;
                            }
                            // Only reached when the walk ends without meeting the selection.
                            curSelectResearch.PreconditionList.Add(research.ID);
                        }
                    }
                    else
                    {
                        if (curSelectResearch != null)
                        {
                            // If the ID was not in the list, there was no change, and the redraw
                            // is skipped.
                            if (!curSelectResearch.PreconditionList.Remove(research.ID))
                                return;
                        }
                    }
                    // Redraws so that toggle interactability and state for all nodes reflect the
                    // new preconditions.
                    DrawTechTree();
                });
            }
        }

        /// <summary>
        /// Hides the inspector when nothing is selected. The three methods called below read
        /// CurSelectResearch and need it non-null.
        /// </summary>
        private void UpdateInspector()
        {
            TechResearchInfo curResearch = TechnologyModel.Instance.CurSelectResearch;
            if (curResearch == null)
            {
                mContainer[UIElement.TechInspector].Active = false;
            }
            else
            {
                mContainer[UIElement.TechInspector].Active = true;
                UpdateInspectorInfo();
                UpdateValueList();
                UpdateFlagList();
            }
        }

        /// <summary>
        /// Rebuilds every inspector field for the selected research and rebinds its handlers. Many
        /// handlers call this method again after an edit, so the view always comes from the data.
        /// </summary>
        private void UpdateInspectorInfo()
        {
            TechResearchInfo curResearch = TechnologyModel.Instance.CurSelectResearch;
            //刷新UI
            mContainer[UIElement.ResearchIdInputField].InputField.text = curResearch.ID;
            mContainer[UIElement.ResearchIdInputField].InputField.onEndEdit.RemoveAllListeners();
            mContainer[UIElement.ResearchIdInputField].InputField.onEndEdit.AddListener((value) =>
            {
                if (curResearch.ID != value && !string.IsNullOrEmpty(value))
                {
                }
            });
            // The handler is cleared before isOn is set, so showing the value does not write it
            // back into InitStatus.
            mContainer[UIElement.InitStatusToggle].SetToggleOnValueChanged(null);
            // Only Completed shows as on. Any other status shows as off, and it becomes Locked if
            // the toggle is changed.
            mContainer[UIElement.InitStatusToggle].Toggle.isOn = curResearch.InitStatus == ResearchStatus.Completed;
            mContainer[UIElement.InitStatusToggle].SetToggleOnValueChanged((isOn) =>
            {
                curResearch.InitStatus = isOn ? ResearchStatus.Completed : ResearchStatus.Locked;
            });

            //刷新道具列表
            mCostItemList.Clear();
            // CostMap may be null, in which case no cost rows are shown; OnAddCostBtnClick creates
            // it on first use.
            if (curResearch.CostMap != null)
            {
                foreach (KeyValuePair<string, int> pair in curResearch.CostMap)
                {
                    string itemInfoID = pair.Key;
                    // If the ID is not known, itemInfo stays null and the row shows empty text
                    // through the ?. access.
                    ItemModel.Instance.TryGetItemInfo(pair.Key, out ItemInfo itemInfo);
                    Transform item = mCostItemList.InstantiateItem();
                    var itemContainer = mContainer[item];

                    itemContainer[UIElement.CostItemText].Text.text = itemInfo?.GetText("Name");
                    // Swaps this cost row's item for the one picked in the selection panel.
                    itemContainer[UIElement.CostItemBtn].SetButtonOnClick(() =>
                    {
                        Action<List<string>> onItemSelected = (itemInfoIDs) =>
                        {
                            string selectedItemInfoID = itemInfoIDs[0];
                            // A pick that is already in the map, or that is the same item, is
                            // ignored. Otherwise the old key is replaced and the amount resets to
                            // 1. For example, {wood: 5} with stone picked becomes {stone: 1}.
                            if (!curResearch.CostMap.ContainsKey(selectedItemInfoID) && itemInfoID != selectedItemInfoID)
                            {
                                curResearch.CostMap.Add(selectedItemInfoID, 1);
                                curResearch.CostMap.Remove(itemInfoID);
                                UpdateInspectorInfo();
                            }
                        };
                        // The pooled list is handed back when the using block ends, after
                        // OpenUnique has been called with it.
                        using (ListPool<ItemInfo>.Block(out var itemList))
                        {
                            ItemModel.Instance.GetItemInfoListByType(-1, itemList);
                            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemList, 1, onItemSelected);
                        }
                    });
                    itemContainer[UIElement.CostAmountInputField].InputField.text = $"{pair.Value}";
                    // Empty text keeps the old amount, but the redraw still runs and puts that
                    // amount back into the field. int.Parse throws on text that is not an integer.
                    itemContainer[UIElement.CostAmountInputField].SetInputFieldOnEndEdit((content) =>
                    {
                        if (!string.IsNullOrEmpty(content))
                        {
                            curResearch.CostMap[itemInfoID] = int.Parse(content);
                        }
                        UpdateInspectorInfo();
                    });
                    // Removing an entry rebuilds the list so that later rows no longer point at a
                    // missing key.
                    itemContainer[UIElement.RemoveCostBtn].SetButtonOnClick(() =>
                    {
                        curResearch.CostMap.Remove(itemInfoID);
                        UpdateInspectorInfo();
                    });
                }
            }

            //其他属性
            mContainer[UIElement.ProgressInput].InputField.text = curResearch.TotalProgress.ToString();
            // Listeners are removed before each add because this method runs on every rebuild.
            // Without that, handlers from earlier calls would also fire, and could write into a
            // research that was selected before.
            mContainer[UIElement.ProgressInput].InputField.onEndEdit.RemoveAllListeners();
            mContainer[UIElement.ProgressInput].InputField.onEndEdit.AddListener((value) =>
            {
                // int.Parse throws on empty or non-numeric text, so in that case the value is not
                // assigned. The same applies to the three fields below.
                curResearch.TotalProgress = int.Parse(value);
            });

            mContainer[UIElement.MoneyInput].InputField.text = curResearch.Cost.ToString();
            mContainer[UIElement.MoneyInput].InputField.onEndEdit.RemoveAllListeners();
            mContainer[UIElement.MoneyInput].InputField.onEndEdit.AddListener((value) =>
            {
                curResearch.Cost = int.Parse(value);
            });

            mContainer[UIElement.PrestigeInput].InputField.text = curResearch.RequiredPrestige.ToString();
            mContainer[UIElement.PrestigeInput].InputField.onEndEdit.RemoveAllListeners();
            mContainer[UIElement.PrestigeInput].InputField.onEndEdit.AddListener((value) =>
            {
                curResearch.RequiredPrestige = int.Parse(value);
            });

            mContainer[UIElement.SchoolLevelInput].InputField.text = curResearch.RequireSchoolLevel.ToString();
            mContainer[UIElement.SchoolLevelInput].InputField.onEndEdit.RemoveAllListeners();
            mContainer[UIElement.SchoolLevelInput].InputField.onEndEdit.AddListener((value) =>
            {
                curResearch.RequireSchoolLevel = int.Parse(value);
            });

            //文字配置
            TransformContainer nameConfig = mContainer[UIElement.TechNameConfig];
            TransformContainer descConfig = mContainer[UIElement.TechDescConfig];
            {
                // Both the content text and the button label show the current localized name.
                nameConfig[UIElement.ContentText].Text.text = curResearch.GetName();
                nameConfig[UIElement.TextIdBtn][UIElement.Text].Text.text = curResearch.GetName();
                nameConfig[UIElement.TextIdBtn].SetButtonOnClick(() =>
                {
                    Action<string> onEndEdit = (value) =>
                    {
                        // Writes the name into the research's LanguageData under "Name". The tree
                        // is redrawn too, because nodes show the name.
                        curResearch.GetLanguageData().SetText("Name", value);
                        DrawTechTree();
                        UpdateInspectorInfo();
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curResearch.GetName(), onEndEdit, TMP_InputField.LineType.MultiLineSubmit));
                });
                descConfig[UIElement.ContentText].Text.text = curResearch.GetDesc();
                descConfig[UIElement.TextIdBtn][UIElement.Text].Text.text = curResearch.GetDesc();
                descConfig[UIElement.TextIdBtn].SetButtonOnClick(() =>
                {
                    Action<string> onEndEdit = (value) =>
                    {
                        // Only the inspector is redrawn, because descriptions do not appear on
                        // tree nodes.
                        curResearch.GetLanguageData().SetText("Desc", value);
                        UpdateInspectorInfo();
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curResearch.GetDesc(), onEndEdit, TMP_InputField.LineType.MultiLineSubmit));
                });
            }
        }

        /// <summary>
        /// Opens the item picker for a new cost entry. The research is read when the button is
        /// clicked, so the callback writes into that research even if the selection changes later.
        /// </summary>
        private void OnAddCostBtnClick()
        {
            TechResearchInfo curResearch = TechnologyModel.Instance.CurSelectResearch;
            Action<List<string>> onItemSelected = (selectedItemInfoIDs) =>
            {
                // The map is created on first use, which is why UpdateInspectorInfo checks for
                // null.
                if (curResearch.CostMap == null)
                {
                    curResearch.CostMap = new Dictionary<string, int>();
                }
                // Only the first picked ID is used. An item already in the map is ignored, and a
                // new one starts with amount 1.
                if (!curResearch.CostMap.ContainsKey(selectedItemInfoIDs[0]))
                {
                    curResearch.CostMap.Add(selectedItemInfoIDs[0], 1);
                    UpdateInspectorInfo();
                }
            };
            using (ListPool<ItemInfo>.Block(out var itemList))
            {
                ItemModel.Instance.GetItemInfoListByType(-1, itemList);
                UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemList, 1, onItemSelected);
            }
        }

        /// <summary>
        /// Rebuilds one row per value entry of the selected research. Each row has a dropdown of
        /// all value items, ratio and addition fields, a delete button, and a localized
        /// description. The description text is kept in languageData.ChildMap under the entry's
        /// current item ID, and ChildMap is indexed directly by that ID.
        /// </summary>
        private void UpdateValueList()
        {
            var valueList = mContainer[UIElement.TechValueList].ItemList;
            valueList.Clear();
            TechResearchInfo curResearch = TechnologyModel.Instance.CurSelectResearch;
            LanguageData languageData = curResearch.GetLanguageData();
            foreach (var valueItem in curResearch.ValueList)
            {
                //编辑数值
                string itemId = valueItem.ItemId;
                string moduleId = valueItem.ModuleId;
                Transform listElement = valueList.InstantiateItem();
                TransformContainer listContainer = new TransformContainer(listElement);
                Dropdown itemDrop = listContainer[UIElement.ItemDrop].Dropdown;
                var valueMap = TechnologyModel.Instance.mGameData.ValueMap;
                List<Dropdown.OptionData> valueOptionList = new List<Dropdown.OptionData>();
                // Cleared before options and value are set, so choosing the row's current item
                // below does not count as a user change.
                itemDrop.onValueChanged.RemoveAllListeners();
                foreach (var valuePair in valueMap)
                {
                    valueOptionList.Add(new ItemOption() { text = valuePair.Key, item = valuePair.Value });
                }
                itemDrop.options = valueOptionList;
                // Selects the option whose item ID matches this entry. The loop stops at the first
                // match.
                for (int i = 0; i < itemDrop.options.Count; i++)
                {
                    ItemOption option = itemDrop.options[i] as ItemOption;
                    if (option.item.ID == itemId)
                    {
                        itemDrop.value = i;
                        break;
                    }
                }


                // When the item changes, the entry's language data is moved to the new key and its
                // ID updated. For example, ChildMap["atk"] becomes ChildMap["def"] with data.ID
                // "def", and the entry's ItemId becomes "def".
                itemDrop.onValueChanged.AddListener((value) =>
                {
                    if (itemDrop.value >= 0)
                    {
                        LanguageData data = languageData.ChildMap[valueItem.ItemId];
                        languageData.ChildMap.Remove(valueItem.ItemId);
                        valueItem.ItemId = (itemDrop.options[itemDrop.value] as ItemOption).item.ID;
                        data.ID = valueItem.ItemId;
                        languageData.ChildMap[valueItem.ItemId] = data;

                    }
                });
                listContainer[UIElement.Ratio].InputField.text = $"{valueItem.Ratio}";
                listContainer[UIElement.Ratio].InputField.onEndEdit.RemoveAllListeners();
                listContainer[UIElement.Ratio].InputField.onEndEdit.AddListener((value) =>
                {
                    // float.Parse throws on text that is not a number, and the old value then
                    // stays. The field is not rebuilt here, so the description is refreshed only
                    // on the next UpdateValueList.
                    valueItem.Ratio = float.Parse(value);
                });

                listContainer[UIElement.Addition].InputField.text = $"{valueItem.Addition}";
                listContainer[UIElement.Addition].InputField.onEndEdit.RemoveAllListeners();
                listContainer[UIElement.Addition].InputField.onEndEdit.AddListener((value) =>
                {
                    valueItem.Addition = float.Parse(value);
                });
                listContainer[UIElement.DeleteBtn].SetButtonOnClick(() =>
                {
                    TechnologyModel.Instance.RemoveValueFromResearch(valueItem);
                    UpdateValueList();
                });
                //处理文案
                TransformContainer desc = listContainer[UIElement.ValueDesc];
                // The description text is used as a format string, with Ratio and Addition passed
                // as its two arguments.
                desc[UIElement.ContentText].Text.text = Singleton<LocalizationManager>.Instance.Format(
                    languageData.ChildMap[valueItem.ItemId].GetText("Desc"),
                    valueItem.Ratio.ToString(), valueItem.Addition.ToString());
                desc[UIElement.TextIdBtn][UIElement.Text].Text.text = "编辑";
                // Edits the raw description template, not the formatted text, and rebuilds the
                // list so the new template is formatted.
                desc[UIElement.TextIdBtn].SetButtonOnClick(() =>
                {
                    Action<string> onEndEdit = (value) =>
                    {
                        languageData.ChildMap[valueItem.ItemId].SetText("Desc", value);
                        UpdateValueList();
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(languageData.ChildMap[valueItem.ItemId].GetText("Desc"), onEndEdit, TMP_InputField.LineType.MultiLineSubmit));
                });
            }
        }

        /// <summary>
        /// Does the same as UpdateValueList for flags. It first drops any flag whose item ID fails
        /// ValidModuleAndFlag, and the description is shown without formatting.
        /// </summary>
        private void UpdateFlagList()
        {
            var flagList = mContainer[UIElement.TechFlagList].ItemList;
            flagList.Clear();
            TechResearchInfo curResearch = TechnologyModel.Instance.CurSelectResearch;
            LanguageData languageData = curResearch.GetLanguageData();
            // Iterates a copy, because RemoveFlagFromResearch can remove entries from FlagList
            // inside this loop, and changing a list while iterating it throws.
            foreach (var flagItem in curResearch.FlagList.ToList())
            {
                string itemId = flagItem.ItemId;
                if (!TechnologyModel.Instance.ValidModuleAndFlag(itemId))
                {
                    // An invalid flag is removed from the research and gets no row.
                    TechnologyModel.Instance.RemoveFlagFromResearch(flagItem);
                    continue;
                }
                Transform listElement = flagList.InstantiateItem();
                TransformContainer listContainer = new TransformContainer(listElement);
                Dropdown itemDrop = listContainer[UIElement.ItemDrop].Dropdown;
                var flagMap = TechnologyModel.Instance.mGameData.FlagMap;
                // Listeners are removed before the current option is selected, so selecting it
                // does not move language data.
                itemDrop.onValueChanged.RemoveAllListeners();
                List<Dropdown.OptionData> flagOptionList = new List<Dropdown.OptionData>();
                foreach (var flagPair in flagMap)
                {
                    flagOptionList.Add(new ItemOption() { text = flagPair.Key, item = flagPair.Value });
                }
                itemDrop.options = flagOptionList;
                for (int i = 0; i < itemDrop.options.Count; i++)
                {
                    ItemOption option = itemDrop.options[i] as ItemOption;
                    if (option.item.ID == itemId)
                    {
                        itemDrop.value = i;
                        break;
                    }
                }


                itemDrop.onValueChanged.AddListener((value) =>
                {
                    if (itemDrop.value >= 0)
                    {
                        // Flag text is moved to the new ID, which the description lookup below
                        // uses.
                        LanguageData data = languageData.ChildMap[flagItem.ItemId];
                        languageData.ChildMap.Remove(flagItem.ItemId);
                        flagItem.ItemId = (itemDrop.options[itemDrop.value] as ItemOption).item.ID;
                        data.ID = flagItem.ItemId;
                        languageData.ChildMap[flagItem.ItemId] = data;
                    }
                });
                // Deleting rebuilds the list from the research's remaining flags.
                listContainer[UIElement.DeleteBtn].SetButtonOnClick(() =>
                {
                    TechnologyModel.Instance.RemoveFlagFromResearch(flagItem);
                    UpdateFlagList();
                });
                TransformContainer desc = listContainer[UIElement.FlagDesc];
                // Flag descriptions are shown as stored, with no format arguments, unlike value
                // descriptions.
                desc[UIElement.ContentText].Text.text = languageData.ChildMap[flagItem.ItemId].GetText("Desc");
                desc[UIElement.TextIdBtn][UIElement.Text].Text.text = "编辑";
                desc[UIElement.TextIdBtn].SetButtonOnClick(() =>
                {
                    Action<string> onEndEdit = (value) =>
                    {
                        languageData.ChildMap[flagItem.ItemId].SetText("Desc", value);
                        UpdateFlagList();
                    };
                    // Edits the description stored under the flag's current item ID, then rebuilds
                    // the list so the new text shows.
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(languageData.ChildMap[flagItem.ItemId].GetText("Desc"), onEndEdit, TMP_InputField.LineType.MultiLineSubmit));
                });
            }
        }
    }
}

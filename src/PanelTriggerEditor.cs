/*
 * Lets a user browse, create, edit, filter and save the triggers of one mod. The left CatalogTree
 * holds catalog nodes with trigger items under them. Selecting a catalog shows a bulk list of its
 * triggers' Enable, AutoDisable and Ignore flags. Selecting a trigger sets mCurID and fills three
 * TreeViews from that Trigger's mEvents, mConditions and mActions. Every edit, drag, paste, create
 * and delete writes straight into the Trigger objects held by TriggerModel.Instance. Each change
 * lands either in one of the trigger's top-level lists or in a parent CustomFunction's ArgList.
 * Init must run once to wire the listeners, and Show must run before each use to supply the mod
 * ID, the trigger to select and an optional result callback.
 */
using System;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using DG.Tweening;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EventType = Events.EventType;

/// <summary>
/// PanelBase lifecycle: Init wires every listener once, Show reads the arguments and rebuilds the
/// catalog, and Hide clears the catalog data and the bulk list.
/// </summary>
public class PanelTriggerEditor : PanelBase
{
    /// <summary>
    /// Mod ID taken from Show's first argument. It is passed to ID checks, trigger creation and
    /// copying, saving and the variable panel, and its being nonzero is compared with a catalog's
    /// IsMod in the F2 rename shortcut.
    /// </summary>
    private ulong mModID;

    public EditorPanel EditorPanel;
    
    /// <summary>
    /// Top-level nodes are catalogs (TreeViewTriggerCatalog) and their children are trigger items
    /// (TreeViewTriggerItem); handlers cast with as on that two-level shape.
    /// </summary>
    public TreeViewTrigger CatalogTree;
    /// <summary>
    /// Fills CatalogTree in UpdateCatalogList and is cleared in Hide.
    /// </summary>
    public TreeViewTriggerData TreeViewData;

    /// <summary>
    /// ID of the trigger shown on the right, used by nearly every handler to fetch the Trigger. It
    /// is emptied when a catalog is selected or a trigger is deleted, and the IsNullOrEmpty guards
    /// then turn trigger-only actions into no-ops.
    /// </summary>
    private string mCurID = string.Empty;
    
    /// <summary>
    /// Tree of nested conditions: top-level nodes are the trigger's conditions, and
    /// TriggerComponentChildRoot nodes under a function hold the functions passed as its arguments.
    /// </summary>
    private TreeView mConditionTree;
    /// <summary>
    /// Tree of the trigger's events; its drag handler only reorders mEvents, so events are handled
    /// as a flat list.
    /// </summary>
    private TreeView mEventTree;
    /// <summary>
    /// Tree of actions, nested the same way as the condition tree and guarded by
    /// AddedDataValidation.
    /// </summary>
    private TreeView mActionTree;
    
    /// <summary>
    /// Toggle group under TriggerContent; DeleteTriggerFunction reads its first active toggle to
    /// find the node to delete.
    /// </summary>
    private CustomToggleGroup mTriggerToggleGroup;
    
    /// <summary>
    /// One row per trigger of the selected catalog, with the Trigger object itself as each row's
    /// data.
    /// </summary>
    public DynamicItemList BulkEditItemList;
    /// <summary>
    /// These three toggles write their flag onto every trigger of the selected catalog.
    /// UpdateBulkEditList sets them on when at least one trigger has the flag.
    /// </summary>
    public Toggle BulkEnableToggle;
    public Toggle BulkAutoDisableToggle;
    public Toggle BulkIgnoreToggle;
    
    /// <summary>
    /// Result callback from Show's third argument. When non-null the select button is shown and
    /// OnConfirm passes mCurID to it.
    /// </summary>
    private Action<string> mCallback;
    
    /// <summary>
    /// Controls of the two mutually exclusive filters: by trigger name, or by a function used
    /// inside triggers.
    /// </summary>
    public TMPro.TMP_InputField FilterNameInput;
    public Toggle FilterNameToggle;
    public Toggle FilterFunctionToggle;
    
    /// <summary>
    /// Raw text of the name filter, split on '|' in FilterByName; empty means no name filter is
    /// applied.
    /// </summary>
    private string FilterTriggerName;
    /// <summary>
    /// Function type picked for the function filter. Non-empty means that filter is active, which
    /// Hide passes to TreeViewData.Clear and ResetFunctionFilter tests before resetting each
    /// trigger's filter state.
    /// </summary>
    private string FilterFunctionName;

    /// <summary>
    /// Section buttons for events, conditions and actions; each opens a copy/paste menu covering
    /// that whole section.
    /// </summary>
    [SerializeField]
    private Button m_EventOperationBtn;
    [SerializeField]
    private Button m_ConditionOperationBtn;
    [SerializeField]
    private Button m_ActionOperationBtn;
    
    /// <summary>
    /// Comment field whose wasCanceled flag OnEndEditComment reads.
    /// </summary>
    [SerializeField] 
    private InputField m_CommentInputField;
    
    /// <summary>
    /// Trigger details are shown and hidden through alpha and blocksRaycasts rather than SetActive.
    /// TryGetSelectedNode treats blocksRaycasts as the sign that a trigger is on screen.
    /// </summary>
    [SerializeField]
    private CanvasGroup m_TriggerInfoCanvas;              
    /// <summary>
    /// Counterpart of m_TriggerInfoCanvas, made visible when a catalog is selected; the two are
    /// always swapped together.
    /// </summary>
    [SerializeField]
    private CanvasGroup m_BulkEditRootCanvas;

    /// <summary>
    /// Registers the toolbar buttons, the section and tree listeners, the flag toggles, the catalog
    /// selection logic and the filters. The bindings read fields such as mCurID when they fire, not
    /// when they are registered.
    /// </summary>
    public override void Init(params object[] args)
    {
        // OnCancel is handed to the EditorPanel as its cancel handler before any buttons are
        // created on it.
        EditorPanel.Init(OnCancel);
        
        EditorPanel.CreateButton("新触发器", OnNewTriggerBtn);
        
        EditorPanel.CreateButton("新事件 Alt+1", CreateEvent);
        
        EditorPanel.CreateButton("新条件 Alt+2", CreateCondition);
        
        EditorPanel.CreateButton("新动作 Alt+3", CreateAction);
        
        EditorPanel.CreateButton("保存当前 Ctrl+S", OnSaveTriggerBtn);
        EditorPanel.CreateButton("全部保存 Ctrl+Shift+S", OnSaveBtn);
        
        EditorPanel.CreateButton("编辑变量", OnEditVariableBtn);
        
        // Opens the function list without a callback, unlike the function filter's search button,
        // which passes one.
        EditorPanel.CreateButton("功能查询",() =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.TriggerFunctionList);
        });

        // Only visible when Show received a callback, see Show.
        mContainer["SelectBtn"].SetButtonOnClick(OnConfirm);
        
        // Each section button passes its own RectTransform so the popup is anchored to that
        // button's corner.
        m_EventOperationBtn.onClick.AddListener(() =>
        {
            OnOperationBtnClick(TriggerComponentType.Event,m_EventOperationBtn.transform as RectTransform);
        });

        m_ConditionOperationBtn.onClick.AddListener(() =>
        {
            OnOperationBtnClick(TriggerComponentType.Condition,m_ConditionOperationBtn.transform as RectTransform);
        });

        m_ActionOperationBtn.onClick.AddListener(() =>
        {
            OnOperationBtnClick(TriggerComponentType.Action,m_ActionOperationBtn.transform as RectTransform);
        });

        // Rows are filled by index through UpdateBulkEditItem; OnBulkEditItemInstantiate wires the
        // toggles of each newly instantiated row.
        BulkEditItemList.Init(DynamicItemList.UIDataType.Generic,UpdateBulkEditItem);
        BulkEditItemList.onDynamicItemInstantiate += OnBulkEditItemInstantiate;
        // Applies the flag to every trigger under the selected node, which is a catalog whenever
        // the bulk panel is visible.
        BulkEnableToggle.onValueChanged.AddListener(isOn =>
        {
            foreach (var item in CatalogTree.SelectedNode.Nodes)
            {
                TreeViewTriggerItem triggerItem = item.Item as TreeViewTriggerItem;
                Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                trigger.Enable = isOn;
            }

            // Rows are updated with SetIsOnWithoutNotify so each row's own listener does not write
            // the same value to its trigger a second time.
            for (int i = 0; i < BulkEditItemList.Count; i++)
            {
                TransformContainer container = mContainer[BulkEditItemList.GetItemInList(i)];
                container["EnableToggle"].Toggle.SetIsOnWithoutNotify(isOn);
            }
        });
        // Same pattern as the bulk Enable toggle, for AutoDisable.
        BulkAutoDisableToggle.onValueChanged.AddListener(isOn =>
        {
            foreach (var item in CatalogTree.SelectedNode.Nodes)
            {
                TreeViewTriggerItem triggerItem = item.Item as TreeViewTriggerItem;
                Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                trigger.AutoDisable = isOn;
            }
            
            for (int i = 0; i < BulkEditItemList.Count; i++)
            {
                TransformContainer container = mContainer[BulkEditItemList.GetItemInList(i)];
                container["AutoDisableToggle"].Toggle.SetIsOnWithoutNotify(isOn);
            }
        });
        // Same pattern as the bulk Enable toggle, for Ignore.
        BulkIgnoreToggle.onValueChanged.AddListener(isOn =>
        {
            foreach (var item in CatalogTree.SelectedNode.Nodes)
            {
                TreeViewTriggerItem triggerItem = item.Item as TreeViewTriggerItem;
                Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                trigger.Ignore = isOn;
            }
            
            for (int i = 0; i < BulkEditItemList.Count; i++)
            {
                TransformContainer container = mContainer[BulkEditItemList.GetItemInList(i)];
                container["IgnoreToggle"].Toggle.SetIsOnWithoutNotify(isOn);
            }
        });
        
        //添加触发器设置
        mContainer["EnableToggle"].Toggle.onValueChanged.AddListener((isOn) =>
        {
            // ShowTriggerInfo sets these toggles through isOn, which notifies, so this listener
            // also runs on display and writes back the value just read. With mCurID empty (catalog
            // selected) nothing is written.
            if (!string.IsNullOrEmpty(mCurID))
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.Enable = isOn;
            }
        });
        mContainer["EnableToggle"].ToolTip.Init(PanelEnum.ToolTip, "此项决定触发器在第一次进行游戏时的起始状态，触发器的事件只有在触发器开启且被注册时才有效");
        mContainer["AutoDisableToggle"].Toggle.onValueChanged.AddListener((isOn) =>
        {
            if (!string.IsNullOrEmpty(mCurID))
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.AutoDisable = isOn;
            }
        });
        mContainer["AutoDisableToggle"].ToolTip.Init(PanelEnum.ToolTip,
            "勾选后，在事件成功触发、且条件通过并执行动作后将自动关闭当前触发器；通过其他方式运行触发器时不会检查此选项，仅在通过事件触发的情况下才会检查此选项");
        mContainer["IgnoreToggle"].Toggle.onValueChanged.AddListener((isOn) =>
        {
            if (!string.IsNullOrEmpty(mCurID))
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.Ignore = isOn;
            }
        });
        mContainer["IgnoreToggle"].ToolTip.Init(PanelEnum.ToolTip,"此项控制触发器的事件是否会被注册，勾选后，触发器的事件将不会被触发；此选项只影响事件的触发，通过其他方式关联的触发器（如武功编辑器中的释放条件触发器），会忽略事件，直接检查条件并在条件通过后执行动作");
        //右部树
        mTriggerToggleGroup = mContainer["TriggerContent"].GetComponent<CustomToggleGroup>();
        
        // Double-click edits a node, right-click opens its context menu, and drag end keeps
        // mEvents in the order shown.
        mEventTree = mContainer["EventTree"].TreeView;
        mEventTree.onDoubleClick.AddListener(node =>
        {
            OnEditItem(node);
        });
        mEventTree.onRightClick.AddListener(node =>
        {
            OnNodeRightClick(TriggerComponentType.Event,node);
        });
        // Events have no nesting, so a drag is a reorder: remove then insert at the new index.
        // Example: [A,B,C] with C dropped at index 0 gives [A,B] after Remove, then [C,A,B].
        mEventTree.onNodeDragEnd.AddListener((treeViewData, originParentData, curParentData, index) =>
        {
            CustomFunction function = treeViewData.mContent as CustomFunction;
            Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
            trigger.mEvents.Remove(function);
            trigger.mEvents.Insert(index, function);
        });
        
        mConditionTree = mContainer["ConditionTree"].TreeView;
        mConditionTree.onDoubleClick.AddListener(node =>
        {
            OnEditItem(node);
        });
        mConditionTree.onRightClick.AddListener(node =>
        {
            OnNodeRightClick(TriggerComponentType.Condition,node);
        });
        // A condition can be a top-level entry in mConditions or an argument of another function
        // under one of its child-root nodes. The handler first detaches the function from where it
        // was, then attaches it where it was dropped.
        mConditionTree.onNodeDragEnd.AddListener((treeViewData, originParentData, curParentData, index) =>
        {
            CustomFunction function = treeViewData.mContent as CustomFunction;

            FunctionArg arg = null;
            // A null origin parent means the node was top-level, so it is removed from the
            // trigger's own list.
            if (originParentData == null)
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.mConditions.Remove(function);
            }
            else
            {
                TriggerComponentChildRoot triggerComponentChildRoot = originParentData.mContent as TriggerComponentChildRoot;

                // The origin parent is a child-root node, and its parent holds the CustomFunction
                // that owns the argument. The existing FunctionArg is kept so it can be reused at
                // the new place.
                CustomFunction parentFunction = originParentData.mParent.mContent as CustomFunction;
                arg = parentFunction.GetArgByFunctionValue(function);
                
                if (arg != null)
                {
                    parentFunction.RemoveArg(arg);
                }
            }

            // Dropped at top level: the function goes back into mConditions at the drop index and
            // any detached FunctionArg is dropped.
            if (curParentData == null)
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.mConditions.Insert(index, function);
            }
            else
            {
                TriggerComponentChildRoot triggerComponentChildRoot = curParentData.mContent as TriggerComponentChildRoot;
                
                CustomFunction parentFunction = curParentData.mParent.mContent as CustomFunction;
                // Coming from top level there is no FunctionArg yet, so one is built for the
                // target slot. Otherwise the detached one is retargeted to the new child root's
                // ParamIndex.
                if (arg == null)
                {
                    arg = new FunctionArg()
                    {
                        ParamIndex = triggerComponentChildRoot.ParamIndex,
                        FunctionValue = function
                    };
                }
                else
                {
                    arg.ParamIndex = triggerComponentChildRoot.ParamIndex;
                }
                
                // SortIdx records the current order as the tie-breaker for the Sort below.
                // List.Sort is not stable, so without it arguments sharing a ParamIndex could
                // change order.
                for (int i = 0; i < parentFunction.ArgList.Count; ++i)
                {
                    parentFunction.ArgList[i].SortIdx = i;
                }
                
                parentFunction.ArgList.Sort((arg1, arg2) =>
                {
                    if (arg1.ParamIndex != arg2.ParamIndex)
                    {
                        return arg1.ParamIndex.CompareTo(arg2.ParamIndex);
                    }
                        
                    return arg1.SortIdx.CompareTo(arg2.SortIdx);
                });
                
                // Finds where the target slot starts: the position of the first argument with the
                // same ParamIndex. The drop index counts within that slot. Example: ParamIndex
                // values [0,1,1,2], target slot 1, index 1 gives originIndex 1 and an insert at
                // position 2. If no argument has that ParamIndex the loop ends at Count.
                int originIndex = 0;
                foreach (var argItem in parentFunction?.ArgList)
                {
                    if (argItem.ParamIndex == arg.ParamIndex)
                    {
                        break;
                    }

                    originIndex++;
                }
                
                parentFunction.ArgList.Insert(originIndex + index, arg);
            }
        });
        
        // Action tree: same double-click, right-click and drag handling as the condition tree,
        // plus a check on what may be added.
        mActionTree = mContainer["ActionTree"].TreeView;
        mActionTree.onDoubleClick.AddListener(node =>
        {
            OnEditItem(node);
        });
        // Returns false for a CustomFunction whose config is missing or whose ReturnType is
        // SingleCondition or TriggerEvent. Because of short-circuiting, a missing config never
        // reaches the ReturnType read on the right. Non-function data is always accepted.
        mActionTree.AddedDataValidation = (treeViewData) =>
        {
            if(treeViewData.mContent is CustomFunction customFunction)
            {
                FunctionConfig functionConfig = FunctionModel.Instance.GetFunctionConfig(customFunction.FuncType);
                
                if (!(functionConfig != null && functionConfig.ReturnType != "SingleCondition") || functionConfig.ReturnType == "TriggerEvent")
                {
                    return false;
                }
            }

            return true;
        };
        mActionTree.onRightClick.AddListener(node =>
        {
            OnNodeRightClick(TriggerComponentType.Action,node);
        });
        // Same detach-then-attach logic as the condition tree's drag handler, applied to mActions
        // and the parent function's ArgList.
        mActionTree.onNodeDragEnd.AddListener((treeViewData, originParentData, curParentData, index) =>
        {
            CustomFunction function = treeViewData.mContent as CustomFunction;

            FunctionArg arg = null;
            if (originParentData == null)
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.mActions.Remove(function);
            }
            else
            {
                TriggerComponentChildRoot triggerComponentChildRoot = originParentData.mContent as TriggerComponentChildRoot;

                CustomFunction parentFunction = originParentData.mParent.mContent as CustomFunction;
                arg = parentFunction.GetArgByFunctionValue(function);
                
                if (arg != null)
                {
                    parentFunction.RemoveArg(arg);
                }
            }

            if (curParentData == null)
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.mActions.Insert(index, function);
            }
            else
            {
                TriggerComponentChildRoot triggerComponentChildRoot = curParentData.mContent as TriggerComponentChildRoot;
                
                CustomFunction parentFunction = curParentData.mParent.mContent as CustomFunction;
                if (arg == null)
                {
                    arg = new FunctionArg()
                    {
                        ParamIndex = triggerComponentChildRoot.ParamIndex,
                        FunctionValue = function
                    };
                }
                else
                {
                    arg.ParamIndex = triggerComponentChildRoot.ParamIndex;
                }
                
                for (int i = 0; i < parentFunction.ArgList.Count; ++i)
                {
                    parentFunction.ArgList[i].SortIdx = i;
                }
                
                parentFunction.ArgList.Sort((arg1, arg2) =>
                {
                    if (arg1.ParamIndex != arg2.ParamIndex)
                    {
                        return arg1.ParamIndex.CompareTo(arg2.ParamIndex);
                    }
                        
                    return arg1.SortIdx.CompareTo(arg2.SortIdx);
                });
                
                int originIndex = 0;
                foreach (var argItem in parentFunction?.ArgList)
                {
                    if (argItem.ParamIndex == arg.ParamIndex)
                    {
                        break;
                    }

                    originIndex++;
                }
                
                parentFunction.ArgList.Insert(originIndex + index, arg);
            }
        });
        
        // Selects the toggled node whenever its IsExpanded reads false inside this handler.
        CatalogTree.NodeToggle.AddListener((node) =>
        {
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });
        // NameInputField is shared: it shows the catalog name here or the trigger name in
        // ShowTriggerInfo, and OnEndEditName branches on the selected node's type.
        CatalogTree.NodeSelected.AddListener((selectedNode) =>
        {
            mContainer["RightRoot"].Active = true;
            
            if (selectedNode.Item is TreeViewTriggerCatalog triggerCatalog)
            {
                // Clearing mCurID makes the flag toggles, create buttons and other trigger-only
                // actions do nothing while a catalog is shown.
                mCurID = string.Empty;
                
                m_BulkEditRootCanvas.alpha = 1f;
                m_BulkEditRootCanvas.blocksRaycasts = true;
                
                m_TriggerInfoCanvas.alpha = 0f;
                m_TriggerInfoCanvas.blocksRaycasts = false;
                
                mContainer["NameInputField"].InputField.text = triggerCatalog.Name;
                
                // Fills the bulk list from this catalog's children and sets the three bulk
                // toggles.
                UpdateBulkEditList(selectedNode);
            }
            else if (selectedNode.Item is TreeViewTriggerItem tree)
            {
                mCurID = tree.ID;
                
                ShowTriggerInfo();
            }
        });

        // The ID field only displays the ID; IDs are entered through the dialogs opened by the new
        // and copy buttons.
        mContainer["IDInputField"].InputField.interactable = false;
        mContainer["CatalogInputField"].InputField.onEndEdit.AddListener(OnEndEditCatalog);
        mContainer["NameInputField"].InputField.onEndEdit.AddListener(OnEndEditName);
        
        mContainer["EditLocalizationBtn"].SetButtonOnClick(OnEditLocalizationBtnClick);
        
        mContainer["DeleteTriggerBtn"].SetButtonOnClick(OnDeleteTriggerBtn);
        mContainer["ReloadBtn"].SetButtonOnClick(OnReloadBtn);
        
        
        mContainer["CopyBtn"].SetButtonOnClick(OnCopyBtn);

        // Switching to name filtering clears any function filter, empties the name box and swaps
        // which filter row is visible.
        FilterNameToggle.onValueChanged.AddListener(isOn =>
        {
            if (isOn)
            {
                ResetFunctionFilter();
                FilterNameInput.SetTextWithoutNotify(string.Empty);
                FilterTriggerName = string.Empty;
                mContainer["LeftRoot/FilterRoot/FilterNameRoot"].Active = true;
                mContainer["LeftRoot/FilterRoot/FilterFunctionRoot"].Active = false;
            }
        });

        // Switching to function filtering clears the name filter and shows the function row with
        // an empty label and its clear button hidden.
        FilterFunctionToggle.onValueChanged.AddListener(isOn =>
        {
            if (isOn)
            {
                ResetNameFilter();
                
                FilterFunctionName = string.Empty;
                mContainer["LeftRoot/FilterRoot/FilterNameRoot"].Active = false;
                mContainer["LeftRoot/FilterRoot/FilterFunctionRoot"].Active = true;

                mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/Name"].TextMeshProUGUI.text = string.Empty;
                mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/ClearFilterBtn"].Active = false;
            }
        });
        
        FilterNameInput.onEndEdit.AddListener((value) =>
        {
            // An edit ended by cancel sets GameTempValue.CanCancel to false; every end-edit
            // handler in this panel does the same.
            if(FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            
            FilterTriggerName = value;
            // An empty entry shows all nodes again; anything else is applied by FilterByName.
            if (string.IsNullOrEmpty(value))
            {
                ResetNameFilter();
            }
            else
            {
                FilterByName();
            }
        });

        // The function list is opened with a callback. The chosen function type becomes
        // FilterFunctionName, its config Name is shown on the button and the filter is applied.
        mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn"].SetButtonOnClick(() =>
        {
            Action<string> callback = (value) =>
            {
                FilterFunctionName = value;
                FunctionConfig functionConfig = FunctionModel.Instance.GetFunctionConfig(value);

                // Reads functionConfig.Name without a null check, so the chosen type must have a
                // config.
                mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/Name"].TextMeshProUGUI.text = functionConfig.Name;
                mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/ClearFilterBtn"].Active = true;
                FilterByFunctionName();
            };
            
            UIManager.Instance.OpenUnique(PanelEnum.TriggerFunctionList, callback);
        });

        // Removes the function filter and returns the search button to its empty state.
        mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/ClearFilterBtn"].SetButtonOnClick(() =>
        {
            ResetFunctionFilter();
            
            mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/Name"].TextMeshProUGUI.text = string.Empty;
            mContainer["LeftRoot/FilterRoot/FilterFunctionRoot/SearchBtn/ClearFilterBtn"].Active = false;
        });
    }

    public override void UnInit()
    {

    }

    /// <summary>
    /// Expects args as [mod ID as a boxed ulong, trigger ID to select, Action&lt;string&gt;
    /// callback or null]. Unboxing args[0] to ulong throws InvalidCastException if any other
    /// numeric type was boxed.
    /// </summary>
    public override void Show(params object[] args)
    {
        FilterTriggerName = string.Empty;
        FilterFunctionName = string.Empty;
        
        // Set without notify so the name toggle's listener, which resets the function filter, does
        // not run during Show.
        FilterNameToggle.SetIsOnWithoutNotify(true);
        
        FilterNameInput.text = string.Empty;
        
        mContainer["LeftRoot/FilterRoot/FilterNameRoot"].Active = true;
        mContainer["LeftRoot/FilterRoot/FilterFunctionRoot"].Active = false;
        
        mModID = (ulong)args[0];
        string selectID = (string)args[1];
        mCallback = (Action<string>)args[2];

        // The select button appears only when a caller is waiting for a chosen trigger ID.
        mContainer["SelectBtn"].Active = mCallback != null;

        UpdateCatalogList(selectID);
    }

    public override void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// The flag tells TreeViewData.Clear whether a function filter was active when the panel
    /// closed.
    /// </summary>
    public override void Hide()
    {
        TreeViewData.Clear(!string.IsNullOrEmpty(FilterFunctionName));
        
        BulkEditItemList.ClearList();
    }

    /// <summary>
    /// Swaps to the trigger canvas and fills the ID, catalog, name, comment and flag controls from
    /// the Trigger for mCurID. It then rebuilds the three trees from the trigger's lists.
    /// </summary>
    private void ShowTriggerInfo()
    {
        m_BulkEditRootCanvas.alpha = 0f;
        m_BulkEditRootCanvas.blocksRaycasts = false;
        
        m_TriggerInfoCanvas.alpha = 1f;
        m_TriggerInfoCanvas.blocksRaycasts = true;
        
        Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
        mContainer["IDInputField"].InputField.text = trigger.ID;
        mContainer["CatalogInputField"].InputField.text = trigger.Catalog;
        mContainer["NameInputField"].InputField.text = trigger.TriggerName; 
        mContainer["Comment"].InputField.text = trigger.Comment;
        
        // Assigning isOn fires the toggle listeners registered in Init, which write the same
        // values back to the trigger.
        mContainer["EnableToggle"].Toggle.isOn = trigger.Enable;
        mContainer["AutoDisableToggle"].Toggle.isOn = trigger.AutoDisable;
        mContainer["IgnoreToggle"].Toggle.isOn = trigger.Ignore;
        
        UpdateEventList();
        UpdateConditionList();
        UpdateActionList();
        
        // Selects the first node of the first tree that has one, checking events, then conditions,
        // then actions.
        if (!mEventTree.SelecteFirstNode())
        {
            if (!mConditionTree.SelecteFirstNode())
            {
                mActionTree.SelecteFirstNode();
            }
        }
    }

    /// <summary>
    /// Rebuilds the catalog tree with selectTrigger as the node to select; the right side stays
    /// hidden when there are no catalogs.
    /// </summary>
    public void UpdateCatalogList(string selectTrigger)
    {
        TreeViewData.UpdateData(selectTrigger);
        mContainer["RightRoot"].Active = CatalogTree.Nodes.Count > 0;
    }

    /// <summary>
    /// Gathers the catalog's triggers, skipping IDs the model no longer returns, and computes each
    /// bulk flag as on if any trigger has it. Example: Enable values true, false, false give a
    /// checked bulk Enable toggle.
    /// </summary>
    private void UpdateBulkEditList(TreeNode<ITreeViewTriggerItem> selectedNode)
    {
        bool hasEnable = false;
        bool hasAutoDisable = false;
        bool hasIgnore = false;

        // ListPool.Block rents a list that goes back to the pool when the using block ends.
        using (ListPool<Trigger>.Block(out var triggers))
        {
            foreach (var item in selectedNode.Nodes)
            {
                TreeViewTriggerItem triggerItem = item.Item as TreeViewTriggerItem;
                Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                if (trigger == null)
                {
                    continue;
                }
                triggers.Add(trigger);

                if (trigger.Enable)
                {
                    hasEnable = true;
                }

                if (trigger.AutoDisable)
                {
                    hasAutoDisable = true;
                }

                if (trigger.Ignore)
                {
                    hasIgnore = true;
                }
            }
            
            BulkEditItemList.SetDataList(triggers);
            BulkEditItemList.UpdateList();
        }
        
        // Set without notify so showing the summary does not push the value onto every trigger
        // through the bulk listeners.
        BulkEnableToggle.SetIsOnWithoutNotify(hasEnable);
        BulkAutoDisableToggle.SetIsOnWithoutNotify(hasAutoDisable);
        BulkIgnoreToggle.SetIsOnWithoutNotify(hasIgnore);
    }
    
    /// <summary>
    /// Runs once per instantiated row. Rows can later show other data, so each toggle looks up the
    /// row's current Trigger when clicked rather than capturing one, and does nothing if the row
    /// has none.
    /// </summary>
    private void OnBulkEditItemInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["EnableToggle"].SetToggleOnValueChanged((isOn) =>
        {
            if (!BulkEditItemList.TryGetData<Trigger>(transform, out var data))
            {
                return;
            }

            data.Enable = isOn;
        });
        
        container["AutoDisableToggle"].SetToggleOnValueChanged((isOn) =>
        {
            if (!BulkEditItemList.TryGetData<Trigger>(transform, out var data))
            {
                return;
            }
            
            data.AutoDisable = isOn;
        });
        
        container["IgnoreToggle"].SetToggleOnValueChanged((isOn) =>
        {
            if (!BulkEditItemList.TryGetData<Trigger>(transform, out var data))
            {
                return;
            }
            
            data.Ignore = isOn;
        });
    }

    /// <summary>
    /// A trigger with no events (mEvents null or empty) is shown with a yellow asterisk before its
    /// name; others get a leading space in its place.
    /// </summary>
    private void UpdateBulkEditItem(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];

        BulkEditItemList.TryGetData<Trigger>(index, out var data);

        if (data.mEvents?.Count > 0)
        {
            container["Name"].TextMeshProUGUI.text = " " + data.TriggerName;
        }
        else
        {
            container["Name"].TextMeshProUGUI.text = "<color=#ffff00>*</color>" + data.TriggerName;
        }
        
        container["EnableToggle"].Toggle.SetIsOnWithoutNotify(data.Enable);
        container["AutoDisableToggle"].Toggle.SetIsOnWithoutNotify(data.AutoDisable);
        container["IgnoreToggle"].Toggle.SetIsOnWithoutNotify(data.Ignore);
    }

    /// <summary>
    /// The new trigger goes into the selected catalog, or into the parent catalog of a selected
    /// trigger. With nothing selected it goes into the catalog marked IsDefault.
    /// </summary>
    public void OnNewTriggerBtn()
    {
        TreeNode<ITreeViewTriggerItem> selectedNode = CatalogTree.SelectedNode;
        //选择默认的树节点
        if (selectedNode == null)
        {
            foreach (var item in CatalogTree.Nodes)
            {
                TreeViewTriggerCatalog catalog = item.Item as TreeViewTriggerCatalog;
                if (catalog.IsDefault)
                {
                    selectedNode = item;
                    break;
                }
            }
        }

        // selectedNode is captured when the button is clicked, not when the ID dialog is closed.
        Action<string> newIDAction = (newID) =>
        {
            if(string.IsNullOrEmpty(newID)) return;
                
            newID = Util.CheckInfoID(newID, mModID);
            Trigger trigger = TriggerModel.Instance.CreateTrigger(newID, mModID);
            // CreateTrigger returning null is reported to the user as an ID that already exists.
            if (trigger != null)
            {
                TreeNode<ITreeViewTriggerItem> categoryNode;
                // A node with no parent is a catalog; otherwise it is a trigger and its parent
                // catalog is used.
                if (selectedNode.Parent == null)
                {
                    categoryNode = selectedNode;
                }
                else
                {
                    categoryNode = selectedNode.Parent;
                }

                TreeViewTriggerCatalog selectedTriggerCatalog = categoryNode.Item as TreeViewTriggerCatalog;
                // The Trigger's Catalog string is kept equal to the name of the tree catalog it
                // sits under.
                trigger.Catalog = selectedTriggerCatalog.Name;
                TreeViewTriggerItem triggerTreeItem = new TreeViewTriggerItem(trigger.ID, trigger.TriggerName);
                TreeNode<ITreeViewTriggerItem> triggerTreeNode = new TreeNode<ITreeViewTriggerItem>(triggerTreeItem);
                categoryNode.Nodes.Add(triggerTreeNode);
                            
                // Selecting the new node fires NodeSelected, which sets mCurID and shows the
                // trigger.
                CatalogTree.ScrollTo(triggerTreeNode);
                CatalogTree.SelectNode(triggerTreeNode);
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = "已经存在相同ID的触发器",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                });
            }
        };
        
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMPro.TMP_InputField.LineType.SingleLine, newIDAction));
    }
    
    /// <summary>
    /// Saves all edited data of the mod with SaveByEditor, then SaveInfo.
    /// </summary>
    public void OnSaveBtn()
    {        
        TriggerModel.Instance.SaveByEditor(mModID);
        TriggerModel.Instance.SaveInfo(mModID);
    }
    
    /// <summary>
    /// Saves only the displayed trigger if there is one, but calls SaveInfo in either case.
    /// </summary>
    public void OnSaveTriggerBtn()
    {            
        Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
        if (trigger != null)
        {
            TriggerModel.Instance.SaveTrigger(trigger);
        }
        TriggerModel.Instance.SaveInfo(mModID);
    }
    
    /// <summary>
    /// Opens a two-item popup at the button's top-right corner (GetWorldCorners order is
    /// bottom-left, top-left, top-right, bottom-right). Item 0 copies the whole section and item 1
    /// pastes clipboard functions of the same component type.
    /// </summary>
    private void OnOperationBtnClick(TriggerComponentType componentType,RectTransform rect)
    {
        rect.GetWorldCorners(GlobalManager.Corners);
        // A null camera matches a Screen Space Overlay canvas, where world and screen positions
        // coincide.
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
        
        PanelPopupMenuInEditor.SetArgs(2, UIDirection.TopLeft, pos);
        UIManager.Instance.OpenUnique(PanelEnum.PopupMenuInEditor);

        Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
        List<CustomFunction> copyFunctions = trigger.GetFunctions(componentType);
        // With nothing to copy the item is still set but with a null action.
        if (copyFunctions.Count > 0)
        {
            UnityAction action = () => { FunctionModel.Instance.CopyFunctions(copyFunctions); };
            EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,0, "复制", action);
        }
        else
        {
            EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,0, "复制", null);
        }
        
        if (FunctionModel.Instance.TryGetFunctionsFromClipboard(componentType,out List<CustomFunction> functions))
        {
            UnityAction action = () =>
            {
                foreach (CustomFunction customFunction in functions)
                {
                    // Each pasted function is cloned with CloneObject(true) before being added,
                    // and is added at top level since no attached node is given.
                    CustomFunction customFunctionClone = customFunction.CloneObject(true);
                    TreeViewData treeViewData = customFunctionClone.Convert();
                    AddTriggerComponent(componentType,null, customFunctionClone,treeViewData);
                }
            };
            EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,1,"粘贴", action);
        }
        else
        {
            EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,1,"粘贴", null);
        }
    }

    /// <summary>
    /// Function nodes (no CopyChild attribute) get Edit, Copy and, for conditions only, a third
    /// item for linked text. Child-root nodes (with CopyChild) get Copy-all-children and
    /// Paste-into-this-slot.
    /// </summary>
    private void OnNodeRightClick(TriggerComponentType treeViewType,TreeViewNode node)
    {
        TreeViewData treeViewData = node.Data;
        
        // With a null camera this returns the mouse position's x and y unchanged.
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, Input.mousePosition);
        if(!treeViewData.CheckAttributes(TreeViewAttributes.CopyChild)) 
        {
            // The condition menu has three items, the other menus two.
            int index = treeViewType == TriggerComponentType.Condition ? 3 : 2;
            PanelPopupMenuInEditor.SetArgs(index, UIDirection.TopLeft, pos);
            UIManager.Instance.OpenUnique(PanelEnum.PopupMenuInEditor);
            
            // Edit also copies the function to the clipboard before opening the editor.
            UnityAction action = () =>
            {
                FunctionModel.Instance.CopyFunction(treeViewData.mContent as CustomFunction);
                OnEditItem(node);
            };
            EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,0, "编辑", action);
            
            
            action = () => { FunctionModel.Instance.CopyFunction(treeViewData.mContent as CustomFunction); };
            EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,1, "复制", action);

            if (treeViewType == TriggerComponentType.Condition)
            {
                action = () =>
                {
                    CustomFunction function = treeViewData.mContent as CustomFunction;

                    // The chosen text ID is stored on the condition with SetFailedTextID. The
                    // editor opens on the trigger's language data, preselecting the current
                    // FailedTextID or an empty string when it is null or empty.
                    Action<string> callback = value =>
                    {
                        function.SetFailedTextID(value);
                    };

                    Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                    
                    if (string.IsNullOrEmpty(function.FailedTextID))
                    {
                        UIManager.Instance.Open(PanelEnum.EditorLanguageData, trigger.GetLanguageData(), callback, string.Empty);
                    }
                    else
                    {
                        UIManager.Instance.Open(PanelEnum.EditorLanguageData, trigger.GetLanguageData(), callback, function.FailedTextID);
                    }
                };
                EventDispatcher.Broadcast<int, string, UnityAction>(EventType.PopupMenu_SetItem, 2, "关联文本", action);
            }
        }
        else
        {
            PanelPopupMenuInEditor.SetArgs(2, UIDirection.TopLeft, pos);
            UIManager.Instance.OpenUnique(PanelEnum.PopupMenuInEditor);
            
            // Copy clears the clipboard and then adds each child's function, keeping the clipboard
            // limited to this slot's contents; with no children the item has a null action.
            if(treeViewData.mChildren.Count > 0)
            {
                UnityAction action = () =>
                {
                    FunctionModel.Instance.ClearClipboard();

                    foreach (TreeViewData childTreeData in treeViewData.mChildren)
                    {
                        CustomFunction function = childTreeData.mContent as CustomFunction;     
                        FunctionModel.Instance.AddFunctionToClipboard(function);
                    }
                };
                EventDispatcher.Broadcast<int,string,UnityAction>(EventType.PopupMenu_SetItem,0, "复制", action);
            }
            else
            {
                EventDispatcher.Broadcast<int, string, UnityAction>(EventType.PopupMenu_SetItem, 0, "复制", null);
            }
            
            // The slot's ArgType decides which clipboard type may be pasted: TriggerEvent maps to
            // Event, SingleCondition to Condition, and anything else to Action.
            TriggerComponentChildRoot childRoot = treeViewData.mContent as TriggerComponentChildRoot;
            TriggerComponentType componentType;
            if (childRoot.ParamConfig.ArgType == "TriggerEvent")
            {
                componentType = TriggerComponentType.Event;
            }
            else if (childRoot.ParamConfig.ArgType == "SingleCondition")
            {
                componentType = TriggerComponentType.Condition;
            }
            else
            {
                componentType = TriggerComponentType.Action;
            }
            
            if (FunctionModel.Instance.TryGetFunctionsFromClipboard(componentType, out List<CustomFunction> functions))
            {
                UnityAction action = () =>
                {
                    foreach (CustomFunction customFunction in functions)
                    {
                        CustomFunction customFunctionClone = customFunction.CloneObject(true);
                        TreeViewData treeViewDataClone = customFunctionClone.Convert();
                        // Passing this child-root node makes AddTriggerComponent add each clone as
                        // an argument of the slot's parent function.
                        AddTriggerComponent(componentType, node, customFunctionClone,treeViewDataClone);
                    }
                };
                EventDispatcher.Broadcast<int, string, UnityAction>(EventType.PopupMenu_SetItem, 1, "粘贴", action);
            }
            else
            {
                EventDispatcher.Broadcast<int, string, UnityAction>(EventType.PopupMenu_SetItem, 1, "粘贴", null);
            }
        }
    }
    
    /// <summary>
    /// Asks for confirmation first. On confirm the trigger is removed from the model through
    /// SetTriggerID with a null new ID, and its node is removed from its catalog.
    /// </summary>
    public void OnDeleteTriggerBtn()
    {
        if(!string.IsNullOrEmpty(mCurID))
        {
            Action<bool> deleteTrigger = (confirm) =>
            {
                if (confirm)
                {
                    TriggerModel.Instance.SetTriggerID(mCurID, null);
                    mCurID = string.Empty;
                    mContainer["RightRoot"].Active = false;
                    
                    // Reads the selection when the prompt is answered, not when the button was
                    // pressed.
                    TreeNode<ITreeViewTriggerItem> categoryNode = CatalogTree.SelectedNode.Parent;
                    categoryNode.Nodes.Remove(CatalogTree.SelectedNode);

                    TreeViewTriggerCatalog triggerCatalog = categoryNode.Item as TreeViewTriggerCatalog;
                    // Revalidates the catalog after one of its triggers is gone.
                    triggerCatalog.Validate();
                }
            };
            
            string promptText = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mCurID);
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = promptText,
                Callback = deleteTrigger,
                Buttons = PromptButton.Yes | PromptButton.No,
            });
        }
    }

    /// <summary>
    /// After confirmation, reloads the displayed trigger from its mod's data, discarding unsaved
    /// edits, then redraws it and revalidates the tree entries.
    /// </summary>
    public void OnReloadBtn()
    {
        if(!string.IsNullOrEmpty(mCurID))
        {
            Action<bool> reloadTrigger = (confirm) =>
            {
                if (confirm)
                {
                    Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                    // A trigger with ModID 0 is left untouched even after the user confirms.
                    if (trigger.ModID == 0)
                    {
                        return;
                    }
                    ModInfo modInfo = ModManager.GetModInfo(trigger.ModID);
                    
                    TriggerModel.Instance.LoadTriggerByID(mCurID, modInfo);
                    
                    ShowTriggerInfo();
                    
                    TreeNode<ITreeViewTriggerItem> categoryNode = CatalogTree.SelectedNode.Parent;
                    TreeViewTriggerCatalog triggerCatalog = categoryNode.Item as TreeViewTriggerCatalog;
                    triggerCatalog.Validate();
                    
                    ValidateSelectedNode();
                }
            };
            
            string promptText = Singleton<LocalizationManager>.Instance.Format("将覆盖未保存的更改，是否确认重新加载{0}？", mCurID);
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = promptText,
                Callback = reloadTrigger,
                Buttons = PromptButton.Yes | PromptButton.No,
            });
        }
        
    }

    /// <summary>
    /// Callback of the ID dialog opened by OnCopyBtn; withText is passed on to CopyTrigger to
    /// decide whether texts are copied. The copy is placed in the current catalog the same way
    /// OnNewTriggerBtn places a new trigger.
    /// </summary>
    private void CopyTrigger(string newID,bool withText)
    {
        if(string.IsNullOrEmpty(newID))
        {
            return;
        }
        
        newID = Util.CheckInfoID(newID, mModID);
        Trigger trigger = TriggerModel.Instance.CopyTrigger(mCurID, newID, mModID, withText);
        if (trigger != null)
        {
            TreeNode<ITreeViewTriggerItem> selectedNode = CatalogTree.SelectedNode;

            TreeNode<ITreeViewTriggerItem> categoryNode;
            if (selectedNode.Parent == null)
            {
                categoryNode = selectedNode;
            }
            else
            {
                categoryNode = selectedNode.Parent;
            }
            
            TreeViewTriggerCatalog selectedTriggerCatalog = categoryNode.Item as TreeViewTriggerCatalog;
            trigger.Catalog = selectedTriggerCatalog.Name;
            TreeViewTriggerItem triggerTreeItem = new TreeViewTriggerItem(trigger.ID, trigger.TriggerName);
            TreeNode<ITreeViewTriggerItem> triggerTreeNode = new TreeNode<ITreeViewTriggerItem>(triggerTreeItem);
            categoryNode.Nodes.Add(triggerTreeNode);
            
            CatalogTree.ScrollTo(triggerTreeNode);
            CatalogTree.SelectNode(triggerTreeNode);
        }
        else
        {
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = "已经存在相同ID的触发器",
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
        }
    }

    /// <summary>
    /// The text option is offered only when the trigger has language entries (Map non-null and
    /// non-empty). The dialog starts with the current ID.
    /// </summary>
    private void OnCopyBtn()
    {
        if(string.IsNullOrEmpty(mCurID))
        {
            return;
        }
        
        Action<string,bool> onEnd = CopyTrigger;
        LanguageData languageData = TriggerModel.Instance.GetTrigger(mCurID).GetLanguageData();
        UIManager.Instance.OpenUnique(PanelEnum.EditorID, mCurID,languageData.Map != null && languageData.Map.Count > 0, onEnd);
    }
    
    /// <summary>
    /// An empty entry or a failed SetTriggerID restores the old ID in the field. On success the
    /// tree item takes the new ID and its catalog's children are re-sorted with
    /// TreeViewTrigger.comparison.
    /// </summary>
    public void OnEndEditID(string newID)
    {
        if (mContainer["IDInputField"].InputField.wasCanceled)
        {
            GameTempValue.CanCancel = false;
            
        }
       
        if(string.IsNullOrEmpty(newID))
        {
            mContainer["IDInputField"].InputField.text = mCurID;
            return;
        }

        newID = Util.CheckInfoID(newID, mModID);
        if(TriggerModel.Instance.SetTriggerID(mCurID, newID))
        {
            mContainer["IDInputField"].InputField.text = newID;
            TreeViewTriggerItem triggerItem = CatalogTree.SelectedNode.Item as TreeViewTriggerItem;
            triggerItem.ID = newID;
            TreeNode<ITreeViewTriggerItem> categoryNode = CatalogTree.SelectedNode.Parent;
            categoryNode.Nodes.Sort(TreeViewTrigger.comparison);
            // mCurID is updated only after SetTriggerID, which needs the old ID to find the
            // trigger.
            mCurID = newID;
        }
        else
        {
            mContainer["IDInputField"].InputField.text = mCurID;
        }
    }

    /// <summary>
    /// Typing a catalog name moves the trigger there, creating the catalog if no top-level node has
    /// that name. An empty or unchanged value restores the field.
    /// </summary>
    public void OnEndEditCatalog(string value)
    {
        if (mContainer["CatalogInputField"].InputField.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
        if (value.Length > 0 && trigger.Catalog != value)
        {
            trigger.Catalog = value;
            
            TreeNode<ITreeViewTriggerItem> targetCategory = null;
            foreach (var item in CatalogTree.Nodes)
            {
                TreeViewTriggerCatalog category = item.Item as TreeViewTriggerCatalog;
                if (category.Name == value)
                {
                    targetCategory = item;
                    break;
                }
            }

            // BeginUpdate and EndUpdate batch the remove, the optional new catalog and the add
            // into one tree update.
            CatalogTree.Nodes.BeginUpdate();

            TreeNode<ITreeViewTriggerItem> selectedTrigger = CatalogTree.SelectedNode;
            
            TreeNode<ITreeViewTriggerItem> originCategory = CatalogTree.SelectedNode.Parent;
            originCategory.Nodes.Remove(selectedTrigger);
            if (targetCategory == null)
            {
                // A new catalog is non-default, marked IsMod by ModManager.CurModID, and given a
                // child list sorted by the same comparison as existing catalogs.
                targetCategory = new TreeNode<ITreeViewTriggerItem>(new TreeViewTriggerCatalog(value, false, ModManager.CurModID != 0));
                targetCategory.Nodes = new ObservableList<TreeNode<ITreeViewTriggerItem>>();
                targetCategory.Nodes.Comparison = TreeViewTrigger.comparison;
                CatalogTree.Nodes.Add(targetCategory);
            }
            
            targetCategory.Nodes.Add(selectedTrigger);
            
            CatalogTree.Nodes.EndUpdate();

            //已经可见才处理
            if (selectedTrigger.IsVisible && selectedTrigger.Parent.IsVisible)
            {
                CatalogTree.ScrollTo(selectedTrigger);
                CatalogTree.SelectNode(selectedTrigger);
            }
        }
        else
        {
            mContainer["CatalogInputField"].InputField.text = trigger.Catalog;
        }
    }

    /// <summary>
    /// With a catalog selected this renames the catalog; with a trigger selected it renames the
    /// trigger.
    /// </summary>
    public void OnEndEditName(string value)
    {
        if (mContainer["NameInputField"].InputField.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        TreeNode<ITreeViewTriggerItem> selectedNode = CatalogTree.SelectedNode;
        if (selectedNode.Item is TreeViewTriggerCatalog treeViewTriggerCatalog)
        {
            // The default catalog cannot be renamed, and an empty name is refused.
            if(string.IsNullOrEmpty(value) || treeViewTriggerCatalog.IsDefault)
            {
                mContainer["NameInputField"].InputField.text = treeViewTriggerCatalog.Name;
                return;
            }
            
            // The name clash check runs over every catalog regardless of IsMod, unlike the F2
            // rename, which only compares catalogs with the same IsMod.
            bool hasSameCatalog = false;
            foreach (var item in CatalogTree.Nodes)
            {
                TreeViewTriggerCatalog category = item.Item as TreeViewTriggerCatalog;
                if (category.Name == value)
                {
                    hasSameCatalog = true;
                    break;
                }
            }
            if(hasSameCatalog)
            {
                mContainer["NameInputField"].InputField.text = treeViewTriggerCatalog.Name;
                return;
            }

            // Each child trigger's Catalog string follows the new name before the catalogs are
            // re-sorted.
            foreach (var item in selectedNode.Nodes)
            {
                TreeViewTriggerItem triggerItem = item.Item as TreeViewTriggerItem;
                Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                trigger.Catalog = value;
            }
            
            treeViewTriggerCatalog.Name = value;
            CatalogTree.Nodes.Sort(TreeViewTrigger.comparison);
        }
        else
        {
            TreeViewTriggerItem triggerItem = selectedNode.Item as TreeViewTriggerItem;
            Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
            // An empty trigger name is refused; otherwise both the Trigger and its tree item take
            // the new name.
            if (string.IsNullOrEmpty(value))
            {
                mContainer["NameInputField"].InputField.text = trigger.TriggerName;
            }
            else
            {
                trigger.TriggerName = value;
                triggerItem.Name = value;
            }
        }
    }

    #region 多语言
    
    /// <summary>
    /// Opens the trigger's language data for editing with no callback and no preselected entry.
    /// </summary>
    private void OnEditLocalizationBtnClick()
    {
        Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);

        UIManager.Instance.OpenUnique(PanelEnum.EditorLanguageData, trigger.GetLanguageData(), null, string.Empty);
    }
    
    #endregion
    
    /// <summary>
    /// Stores the comment text on the displayed trigger.
    /// </summary>
    public void OnEndEditComment(string value)
    {
        if (m_CommentInputField.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
        trigger.Comment = value;
    }
    
    #region 树型UI
    /// <summary>
    /// Clears the event tree and shows each event converted to TreeViewData. The pooled list is
    /// used only until Show returns.
    /// </summary>
    public void UpdateEventList()
    {
        using (ListPool<TreeViewData>.Block(out var treeViewDataList))
        {
            mEventTree.ResetTree();
            Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
            foreach (CustomFunction triggerEvent in trigger.mEvents)
            {
                treeViewDataList.Add(triggerEvent.Convert());
            }
            
            mEventTree.Show(treeViewDataList, false);
        }
    }
    
    /// <summary>
    /// Same rebuild as UpdateEventList, over mConditions.
    /// </summary>
    public void UpdateConditionList()
    {
        using (ListPool<TreeViewData>.Block(out var treeViewDataList))
        {
            mConditionTree.ResetTree();
            Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
            foreach (CustomFunction triggerCondition in trigger.mConditions)
            {
                treeViewDataList.Add(triggerCondition.Convert());
            }
            mConditionTree.Show(treeViewDataList, false);
        }
    }
    
    /// <summary>
    /// Same rebuild as UpdateEventList, over mActions.
    /// </summary>
    public void UpdateActionList()
    {
        using (ListPool<TreeViewData>.Block(out var treeViewDataList))
        {
            mActionTree.ResetTree();
            Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
            foreach (CustomFunction triggerAction in trigger.mActions)
            {
                treeViewDataList.Add(triggerAction.Convert());
            }
            mActionTree.Show(treeViewDataList, false);
        }
    }
    
    /// <summary>
    /// The selected node must be a trigger item with a catalog parent; on any other node a cast
    /// returns null.
    /// </summary>
    private void ValidateSelectedNode()
    {
        (CatalogTree.SelectedNode.Item as TreeViewTriggerItem).Validate();
        (CatalogTree.SelectedNode.Parent.Item as TreeViewTriggerCatalog).Validate();
    }
    
    /// <summary>
    /// Starts a new event as the first function type whose return type is TriggerEvent and opens
    /// the settings panel on it. A non-null result is copied in with Set and then attached where
    /// GetAttachedNote says.
    /// </summary>
    public void CreateEvent()
    {
        if (!string.IsNullOrEmpty(mCurID))
        {
            List<string> eventTypeList = FunctionModel.Instance.GetFuncListByReturnType("TriggerEvent");
            CustomFunction triggerEvent = new CustomFunction
            {
                FuncType = eventTypeList[0]
            };
            triggerEvent.InitArgs();
            
            Action<CustomFunction> newEvent = (triggerComponent) =>
            {
                if (triggerComponent != null)
                {
                    triggerEvent.Set(triggerComponent);
                    TreeViewData eventTreeView = triggerEvent.Convert();
                    
                    AddTriggerComponent(TriggerComponentType.Event,GetAttachedNote("TriggerEvent"),triggerEvent, eventTreeView);
                    ValidateSelectedNode();
                }
            };
            UIManager.Instance.Open(PanelEnum.TriggerSetting, triggerEvent, newEvent);
        }
    }

    /// <summary>
    /// Same flow as CreateEvent for conditions, using the SingleCondition return type.
    /// </summary>
    public void CreateCondition()
    {
        if (!string.IsNullOrEmpty(mCurID))
        {
            List<string> conditionList = FunctionModel.Instance.GetFuncListByReturnType("SingleCondition");
            CustomFunction triggerCondition = new CustomFunction
            {
                FuncType = conditionList[0]
            };
            triggerCondition.InitArgs();
            
            Action<CustomFunction> newCondition = (triggerComponent) =>
            {
                if (triggerComponent != null)
                {
                    triggerCondition.Set(triggerComponent);
                    
                    AddTriggerComponent(TriggerComponentType.Condition,GetAttachedNote("SingleCondition"), triggerCondition,triggerCondition.Convert());
                    ValidateSelectedNode();
                }
            };
            UIManager.Instance.Open(PanelEnum.TriggerSetting, triggerCondition, newCondition);
        }
    }

    /// <summary>
    /// Same flow as CreateEvent for actions, which are the functions whose return type is "Null".
    /// </summary>
    public void CreateAction()
    {
        if (!string.IsNullOrEmpty(mCurID))
        {
            List<string> conditionList = FunctionModel.Instance.GetFuncListByReturnType("Null");
            CustomFunction triggerAction = new CustomFunction
            {
                FuncType = conditionList[0]
            };
            triggerAction.InitArgs();
            Action<CustomFunction> newAction = (triggerComponent) =>
            {
                if (triggerComponent != null)
                {
                    triggerAction.Set(triggerComponent);
                    
                    AddTriggerComponent(TriggerComponentType.Action, GetAttachedNote("Null"), triggerAction,triggerAction.Convert());
                    ValidateSelectedNode();
                }
            };
            UIManager.Instance.Open(PanelEnum.TriggerSetting, triggerAction, newAction);
        }
    }

    /// <summary>
    /// Without an attached node the component goes to the matching tree's top level and the
    /// trigger's list through AddFunction. With one, it goes under that child-root node and becomes
    /// a FunctionArg of the function owning the slot.
    /// </summary>
    private void AddTriggerComponent(TriggerComponentType componentType, TreeViewNode attachedNode,CustomFunction function, TreeViewData treeViewData)
    {
        // TreeViewNode is used as a Unity component, so this uses UnityEngine.Object's bool
        // conversion, which is false for both null and destroyed objects.
        if (!attachedNode)
        {
            TreeView targetTree;
            switch (componentType)
            {
                case TriggerComponentType.Event:
                    targetTree = mEventTree;
                    break;
                case TriggerComponentType.Condition:
                    targetTree = mConditionTree;
                    break;
                default:
                    targetTree = mActionTree;
                    break;
            }

            targetTree.AddNode(treeViewData,null,true);
            Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
            trigger.AddFunction(componentType, function);
        }
        else
        {
            attachedNode.mTreeView.AddNode(treeViewData,attachedNode,true);

            // attachedNode is a child-root node; its parent node carries the CustomFunction that
            // receives the argument, and the child root supplies the ParamIndex.
            CustomFunction parentFunction = attachedNode.Parent.Data.mContent as CustomFunction;
            TriggerComponentChildRoot childRoot = attachedNode.Data.mContent as TriggerComponentChildRoot;

            FunctionArg arg = new FunctionArg()
            {
                FunctionValue = function,
                ParamIndex = childRoot.ParamIndex
            };
            
            parentFunction.AddArg(arg);
        }
    }

    /// <summary>
    /// Reports a selection only while the trigger canvas is active. The event, condition and action
    /// trees are checked in that order and the first with a selected node wins.
    /// </summary>
    private bool TryGetSelectedNode(out TreeViewNode selectedNode)
    {
        if (!m_TriggerInfoCanvas.blocksRaycasts)
        {
            selectedNode = null;
            return false;
        }
        
        if (mEventTree.TryGetSelectedNode(out selectedNode) ||
            mConditionTree.TryGetSelectedNode(out selectedNode) ||
            mActionTree.TryGetSelectedNode(out selectedNode))
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Decides where a new or pasted component of returnType goes. A selected function of the same
    /// return type gives its parent, so the new one becomes a sibling; that parent is null for a
    /// top-level node, meaning top level. A selected child root whose ArgType matches gives that
    /// node. Anything else gives null, which means top level.
    /// </summary>
    private TreeViewNode GetAttachedNote(string returnType)
    {
        if (!TryGetSelectedNode(out var selectedNode))
        {
            return null;
        }
        
        if (selectedNode.Data.mContent is CustomFunction selectedFunction)
        {
            FunctionConfig selectedTypeConfig = FunctionModel.Instance.GetFunctionConfig(selectedFunction.FuncType);

            if (selectedTypeConfig?.ReturnType == returnType)
            {
                return selectedNode.Parent;
            }

            return null;
        }

        if (selectedNode.Data.mContent is TriggerComponentChildRoot selectedChildContent)
        {
            if (selectedChildContent.ParamConfig?.ArgType == returnType)
            {
                return selectedNode;
            }

            return null;
        }
        
        return null;
    }

    #endregion

    #region 变量

    /// <summary>
    /// Passes the mod ID to the variable panel through its static SetArgs before opening it.
    /// </summary>
    public void OnEditVariableBtn()
    {
        PanelSelectTriggerVariable.SetArgs(mModID, string.Empty, null, null);
        UIManager.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
    }
    #endregion
    
    #region 筛选

    //显示所有节点——使用过滤器后可用
    private void ResetFilter()
    {
        // Every node is made visible without notify, followed by a single CollectionChanged inside
        // BeginUpdate/EndUpdate so the tree refreshes once.
        CatalogTree.Nodes.BeginUpdate();
        
        foreach (var category in CatalogTree.Nodes)
        {
            foreach (var trigger in category.Nodes)
            {
                trigger.SetVisibleWithoutNotify(true);
            }

            category.SetVisibleWithoutNotify(true);
        }
        CatalogTree.Nodes.CollectionChanged();
        
        CatalogTree.Nodes.EndUpdate();
    }
    
    //使用名称筛选时，选中当前的触发器
    private void ResetNameFilter()
    {
        // Clears the name, shows every node and scrolls back to the current selection.
        FilterTriggerName = string.Empty;
        ResetFilter();
        if (CatalogTree.SelectedNode != null)
        {
            CatalogTree.ScrollToAnimated(CatalogTree.SelectedNode);
        }
    }
    
    /// <summary>
    /// When a function filter was active, each trigger's own filter state is cleared with
    /// ResetFilter. A shown trigger's trees are then rebuilt and its first node reselected, as in
    /// ShowTriggerInfo.
    /// </summary>
    private void ResetFunctionFilter()
    {
        if (!string.IsNullOrEmpty(FilterFunctionName))
        {
            CatalogTree.Nodes.BeginUpdate();
            foreach (var category in CatalogTree.Nodes)
            {
                foreach (TreeNode<ITreeViewTriggerItem> trigger in category.Nodes)
                {
                    trigger.SetVisibleWithoutNotify(true);

                    Trigger triggerData = TriggerModel.Instance.GetTrigger((trigger.Item as TreeViewTriggerItem).ID);
                    triggerData.ResetFilter();
                }

                category.SetVisibleWithoutNotify(true);
            }
            CatalogTree.Nodes.CollectionChanged();
            CatalogTree.Nodes.EndUpdate();
            
            if (CatalogTree.SelectedNode != null)
            {
                if (CatalogTree.SelectedNode.Item is TreeViewTriggerItem)
                {
                    UpdateEventList();
                    UpdateConditionList();
                    UpdateActionList();

                    if (!mEventTree.SelecteFirstNode())
                    {
                        if (!mConditionTree.SelecteFirstNode())
                        {
                            mActionTree.SelecteFirstNode();
                        }
                    }
                }
            }
        }
        else
        {
            ResetFilter();
        }
        
        // FilterFunctionName is cleared only after the branch above, because the branch tests it.
        FilterFunctionName = string.Empty;
        if (CatalogTree.SelectedNode != null)
        {
            CatalogTree.ScrollToAnimated(CatalogTree.SelectedNode);
        }
    }
    
    /// <summary>
    /// Terms are split on '|', so "a|b" gives two terms and ContainsAnyFilter decides a match
    /// against either.
    /// </summary>
    private void FilterByName()
    {
        TreeNode<ITreeViewTriggerItem> firstSearchItem = null;
        string[] filterTriggerNames = FilterTriggerName.Split('|');
        CatalogTree.Nodes.BeginUpdate();
        foreach (var categoryNode in CatalogTree.Nodes)
        {
            bool hasItem = false;
            foreach (var triggerNode in categoryNode.Nodes)
            {
                TreeViewTriggerItem triggerItem = triggerNode.Item as TreeViewTriggerItem;
                triggerNode.SetVisibleWithoutNotify(triggerItem.Name.ContainsAnyFilter(filterTriggerNames));
                if (triggerNode.IsVisible)
                {
                    hasItem = true;
                    // Remembers the first matching trigger in tree order so it can be scrolled to
                    // and selected.
                    if (firstSearchItem == null)
                    {
                        firstSearchItem = triggerNode;
                    }
                }
            }

            //超级文件夹，始终显示
            TreeViewTriggerCatalog categoryData = categoryNode.Item as TreeViewTriggerCatalog;
            // The default catalog stays visible even with no matches; other catalogs are shown
            // only if a child matched.
            if (categoryData.IsDefault)
            {
                categoryNode.SetVisibleWithoutNotify(true);
            }
            else
            {
                categoryNode.SetVisibleWithoutNotify(hasItem);
            }
        }
        CatalogTree.Nodes.CollectionChanged();
        
        CatalogTree.Nodes.EndUpdate();
        
        // If nothing matches the previous selection stays; the right panel is hidden only when
        // there is no selection at all.
        if (firstSearchItem != null)
        {
            CatalogTree.ScrollToAnimated(firstSearchItem);
            CatalogTree.SelectNode(firstSearchItem);
        }
        
        if (CatalogTree.SelectedNode == null)
        {
            mContainer["RightRoot"].Active = false;
        }
    }

    //使用功能名称筛选，筛选包含此功能的触发器，可批量组合查询
    private void FilterByFunctionName()
    {
        // A trigger stays visible if any of its events, conditions or actions reports
        // Filter(FilterFunctionName) as true. The loops do not stop at the first match, so Filter
        // runs on every function of every trigger.
        TreeNode<ITreeViewTriggerItem> firstSearchItem = null;
        CatalogTree.Nodes.BeginUpdate();
        foreach (var categoryNode in CatalogTree.Nodes)
        {
            bool hasItem = false;
            foreach (var triggerNode in categoryNode.Nodes)
            {
                bool hasFilterFunction = false;
                TreeViewTriggerItem triggerItem = triggerNode.Item as TreeViewTriggerItem;
                Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                foreach (var function in trigger.mEvents)
                {
                    if (function.Filter(FilterFunctionName))
                    {
                        hasFilterFunction = true;
                    }
                }
                foreach (var function in trigger.mConditions)
                {
                    if (function.Filter(FilterFunctionName))
                    {
                        hasFilterFunction = true;
                    }
                }
                foreach (var function in trigger.mActions)
                {
                    if (function.Filter(FilterFunctionName))
                    {
                        hasFilterFunction = true;
                    }
                }

                triggerNode.SetVisibleWithoutNotify(hasFilterFunction);
                
                if (triggerNode.IsVisible)
                {
                    hasItem = true;
                    if (firstSearchItem == null)
                    {
                        firstSearchItem = triggerNode;
                    }
                }
            }

            //超级文件夹，始终显示
            TreeViewTriggerCatalog categoryData = categoryNode.Item as TreeViewTriggerCatalog;
            // Same visibility rule for catalogs as in FilterByName.
            if (categoryData.IsDefault)
            {
                categoryNode.SetVisibleWithoutNotify(true);
            }
            else
            {
                categoryNode.SetVisibleWithoutNotify(hasItem);
            }
        }
        CatalogTree.Nodes.CollectionChanged();
        
        CatalogTree.Nodes.EndUpdate();
        
        if (firstSearchItem != null)
        {
            CatalogTree.ScrollToAnimated(firstSearchItem);
            CatalogTree.SelectNode(firstSearchItem);
        }
        
        if (CatalogTree.SelectedNode == null)
        {
            mContainer["RightRoot"].Active = false;
        }
    }
    
    #endregion
    
    /// <summary>
    /// Deletes the tree node behind the first active toggle, if its data allows removal. Events are
    /// removed from mEvents. Top-level conditions and actions are removed from their list, and
    /// nested ones from their owning function's arguments.
    /// </summary>
    private void DeleteTriggerFunction()
    {
        TreeViewNode selectedNode = null;
        //遍历CustomToggle
        foreach (CustomToggle activeToggle in mTriggerToggleGroup.ActiveToggles())
        {
            selectedNode = activeToggle.GetComponentInParent<TreeViewNode>();
            break;
        }
        
        if (selectedNode != null && selectedNode.Data.CheckAttributes(TreeViewAttributes.Remove))
        {
            CustomFunction customFunction = selectedNode.Data.mContent as CustomFunction;
            if (selectedNode.mTreeView == mEventTree)
            {
                Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                trigger.mEvents.Remove(customFunction);
            }
            else if (selectedNode.mTreeView == mConditionTree)
            {
                if (selectedNode.Data.mParent == null)
                {
                    Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                    trigger.mConditions.Remove(customFunction);
                }
                else
                {
                    // For a nested node the data parent is the child root, and its parent holds
                    // the function whose FunctionArg wraps this one.
                    CustomFunction parentFunction = selectedNode.Data.mParent.mParent.mContent as CustomFunction;
                    FunctionArg arg = parentFunction.GetArgByFunctionValue(customFunction);
                    
                    if (arg != null)
                    {
                        parentFunction.RemoveArg(arg);
                    }
                }
            }
            else
            {
                if (selectedNode.Data.mParent == null)
                {
                    Trigger trigger = TriggerModel.Instance.GetTrigger(mCurID);
                    trigger.mActions.Remove(customFunction);
                }
                else
                {
                    CustomFunction parentFunction = selectedNode.Data.mParent.mParent.mContent as CustomFunction;
                    FunctionArg arg = parentFunction.GetArgByFunctionValue(customFunction);
                    
                    if (arg != null)
                    {
                        parentFunction.RemoveArg(arg);
                    }
                }
            }

            // The UI node is removed after the model change, then the trigger item and its catalog
            // are revalidated.
            selectedNode.mTreeView.RemoveNode(selectedNode);
            ValidateSelectedNode();
        }
    }
    
    /// <summary>
    /// If the function's type has no config, it is reset before editing to the first function of
    /// the return type its place expects. For a top-level node that comes from the tree; for a
    /// nested node, from the slot's ArgType.
    /// </summary>
    private void OnEditItem(TreeViewNode node)
    {
        if (node.Data.mContent is CustomFunction function)
        {
            FunctionConfig functionConfig = FunctionModel.Instance.GetFunctionConfig(function.FuncType);
            if (functionConfig == null)
            {
                string returnType;
                if (node.Parent == null)
                {
                    if (node.mTreeView == mEventTree)
                    {
                        returnType = "TriggerEvent";
                    }
                    else if (node.mTreeView == mConditionTree)
                    {
                        returnType = "SingleCondition";
                    }
                    else
                    {
                        returnType = "Null";
                    }
                }
                else
                {
                    TriggerComponentChildRoot childRoot = node.Parent.Data.mContent as TriggerComponentChildRoot;
                    returnType = childRoot.ParamConfig.ArgType;
                }

                List<string> funcList = FunctionModel.Instance.GetFuncListByReturnType(returnType);
                function.FuncType = funcList[0];
                function.InitArgs();
            }

            Action<CustomFunction> editEvent = (triggerComponent) =>
            {
                if (triggerComponent != null)
                {
                    function.Set(triggerComponent);
                    
                    // The edited function is converted again and replaces the node's data, so
                    // nested arguments are redrawn too.
                    node.mTreeView.RefreshNode(node, function.Convert());
                    ValidateSelectedNode();
                }
            };
            UIManager.Instance.Open(PanelEnum.TriggerSetting, function, editEvent);
        }
    }
    
    //快捷键
    private void Update()
    {
        if (isOpen)
        {
            if (!UIManager.Instance.IsCovered(this,out PanelBase panel) && !UIManager.Instance.IsFocusOnInputField())
            {
                if (Input.GetKey (KeyCode.LeftAlt))
                {
                    if (Input.GetKeyDown(KeyCode.Alpha1))
                    {
                        CreateEvent();
                    }
                    else if (Input.GetKeyDown(KeyCode.Alpha2))
                    {
                        CreateCondition();
                    }
                    else if (Input.GetKeyDown(KeyCode.Alpha3))
                    {
                        CreateAction();
                    }
                }
                else if (Input.GetKey (KeyCode.LeftControl))
                {
                    if (Input.GetKeyDown(KeyCode.C))
                    {
                        if (TryGetSelectedNode(out var selectedNode) && selectedNode.Data.CheckAttributes(TreeViewAttributes.Copy))
                        {
                            FunctionModel.Instance.CopyFunction(selectedNode.Data.mContent as CustomFunction);
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.V))
                    {
                        // Item1 of the clipboard entry is the function's return type, which picks
                        // the section and the attach point; Item2 is added as it is.
                        if (!string.IsNullOrEmpty(mCurID) && FunctionModel.Instance.TryGetFunctionFromClipboard(out var function))
                        {
                            switch (function.Item1)
                            {
                                case "TriggerEvent":
                                    TreeViewData data = function.Item2.Convert();
                                    AddTriggerComponent(TriggerComponentType.Event,GetAttachedNote(function.Item1),function.Item2,data);
                                    break;
                                case "SingleCondition":
                                    TreeViewData data2 = function.Item2.Convert();
                                    AddTriggerComponent(TriggerComponentType.Condition,GetAttachedNote(function.Item1),function.Item2,data2);
                                    break;
                                case "Null":
                                    TreeViewData data3 = function.Item2.Convert();
                                    AddTriggerComponent(TriggerComponentType.Action,GetAttachedNote(function.Item1),function.Item2,data3);
                                    break;
                            }
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.S))
                    {
                        if (Input.GetKey (KeyCode.LeftShift))
                        {
                            OnSaveBtn();
                        }
                        else
                        {
                            OnSaveTriggerBtn();
                        }
                    }
                }
                else
                {
                    if (Input.GetKeyDown(KeyCode.F2))
                    {
                        if(CatalogTree.SelectedNode != null)
                        {
                            TreeNode<ITreeViewTriggerItem> selectedNode = CatalogTree.SelectedNode;

                            if (selectedNode.Item is TreeViewTriggerCatalog catalog)
                            {
                                // Renaming by F2 is allowed only for a non-default catalog whose
                                // IsMod matches whether a mod is being edited (mModID nonzero).
                                if (!catalog.IsDefault && catalog.IsMod == (mModID != 0))
                                {
                                    Action<string> renameAction = (value) =>
                                    {
                                        if(string.IsNullOrEmpty(value)) return;

                                        bool hasSameCatalog = false;
                                        foreach (var item in CatalogTree.Nodes)
                                        {
                                            TreeViewTriggerCatalog category = item.Item as TreeViewTriggerCatalog;
                                            // Only catalogs with the same IsMod count as a name
                                            // clash here, and a clash silently cancels the rename.
                                            if (category.IsMod == catalog.IsMod && category.Name == value)
                                            {
                                                hasSameCatalog = true;
                                                break;
                                            }
                                        }
                                        if(hasSameCatalog)
                                        {
                                            return;
                                        }

                                        foreach (var item in selectedNode.Nodes)
                                        {
                                            TreeViewTriggerItem triggerItem = item.Item as TreeViewTriggerItem;
                                            Trigger trigger = TriggerModel.Instance.GetTrigger(triggerItem.ID);
                                            trigger.Catalog = value;
                                        }
            
                                        catalog.Name = value;
                                        CatalogTree.Nodes.Sort(TreeViewTrigger.comparison);
                                    };
                                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("修改分类名", catalog.Name, TMPro.TMP_InputField.LineType.SingleLine, renameAction));
                                    // Returning ends this frame's shortcut handling, so Delete or
                                    // E pressed in the same frame is ignored.
                                    return;
                                }
                            }
                            else
                            {
                                // F2 on a trigger focuses the name field, whose end-edit goes
                                // through OnEndEditName.
                                mContainer["NameInputField"].InputField.ActivateInputField();
                                return;
                            }
                        }
                    }

                    if (Input.GetKeyDown(KeyCode.Delete))
                    {
                        DeleteTriggerFunction();
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        if (TryGetSelectedNode(out var selectedNode))
                        {
                            OnEditItem(selectedNode);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless a caller gave a callback and a trigger is selected; otherwise it hands
    /// back mCurID and closes the panel.
    /// </summary>
    public override void OnConfirm()
    {
        if(mCallback == null || string.IsNullOrEmpty(mCurID))  return;
        
        mCallback(mCurID);
        
        UIManager.Instance.Close(this);
    }
}

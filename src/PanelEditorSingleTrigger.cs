/*
 * Edits one trigger's condition list and action list through two tree views and keeps the trigger
 * data in step with every tree change. Show takes the trigger, an optional close callback and
 * optional language data, then rebuilds both trees from mTrigger.mConditions and
 * mTrigger.mActions. A function nested in another appears two levels below it: its tree parent is
 * a TriggerComponentChildRoot node, and that node's parent holds the owning CustomFunction, whose
 * ArgList stores the nested function as a FunctionArg. Drag-end handlers, AddTriggerComponent and
 * the Delete key each change the tree and the matching list or ArgList together. Context menus
 * work by setting the shared popup panel's item count, opening it, then broadcasting each slot's
 * label and action, with clipboard work delegated to FunctionModel.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// 类名：PanelEditorSingleTrigger
/// 
/// 描述：编辑模式 => 单个触发器界面
/// 
/// 创建时间：2022/12/27
/// </summary>
public class PanelEditorSingleTrigger : PanelBase
{
    /// <summary>
    /// Init hands this panel the OnCancel handler and adds four toolbar buttons to it.
    /// </summary>
    public EditorPanel EditorPanel;

    /// <summary>
    /// Shows mTrigger.mConditions; its drag-end handler and Delete-key branch write back to that
    /// list or to a parent function's ArgList.
    /// </summary>
    private TreeView mConditionTree;
    /// <summary>
    /// Shows mTrigger.mActions; unlike the condition tree it has an AddedDataValidation predicate.
    /// </summary>
    private TreeView mActionTree;

    /// <summary>
    /// Set by Show; every tree handler and menu action reads it at event time, so Show must run
    /// before the user can interact.
    /// </summary>
    private Trigger mTrigger;
    /// <summary>
    /// Optional; when null, the localization button and the condition menu's linked-text item do
    /// nothing.
    /// </summary>
    private LanguageData mLanguageData;
    /// <summary>
    /// The Delete key takes the node from the first active toggle in this group rather than from
    /// TryGetSelectedNode.
    /// </summary>
    private CustomToggleGroup mTriggerToggleGroup;
    /// <summary>
    /// Invoked on every Hide; Show resets it to null when no second argument is passed, so a stale
    /// callback from an earlier Show never fires.
    /// </summary>
    private Action Callback;

    /// <summary>
    /// Wires buttons and tree events once; the closures read mTrigger and mLanguageData when they
    /// fire, not when they are registered.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);

        EditorPanel.CreateButton("新条件 Alt+2", CreateCondition);
        EditorPanel.CreateButton("新动作 Alt+3", CreateAction);
        EditorPanel.CreateButton("触发器文本", OnEditLocalizationBtnClick);
        EditorPanel.CreateButton("编辑变量", OnEditVariableBtn);

        // The button's RectTransform is passed on so the popup menu can be anchored at the
        // button's corner.
        TransformContainer conditionBtn = mContainer["RightRoot/TriggerRoot/Scroll View/Viewport/TriggerContent/ConditionTree/Title/OperationBtn"];
        conditionBtn.SetButtonOnClick(() => OnOperationBtnClick(TriggerComponentType.Condition, conditionBtn.rectTransform));
        
        TransformContainer actionBtn = mContainer["RightRoot/TriggerRoot/Scroll View/Viewport/TriggerContent/ActionTree/Title/OperationBtn"];
        actionBtn.SetButtonOnClick(() => OnOperationBtnClick(TriggerComponentType.Action, actionBtn.rectTransform));

        mTriggerToggleGroup = mContainer["TriggerContent"].GetComponent<CustomToggleGroup>();

        mConditionTree = mContainer["ConditionTree"].TreeView;

        mConditionTree.onDoubleClick.AddListener((TreeViewNode node) =>
        {
            OnEditItem(node);
        });

        mConditionTree.onRightClick.AddListener((TreeViewNode node) =>
        {
            OnNodeRightClick(TriggerComponentType.Condition, node);
        });

        // Moves the dragged function in the trigger data to match the tree. A null parent means
        // the node sat, or now sits, at the top level; otherwise the parent is a child-root node
        // whose own parent holds the owning function.
        mConditionTree.onNodeDragEnd.AddListener((TreeViewData treeViewData, TreeViewData originParentData, TreeViewData curParentData, int index) =>
        {
            CustomFunction curFunction = treeViewData.mContent as CustomFunction;
            FunctionArg arg = null;

            //移除原位的数据
            if (originParentData == null)
            {
                // Top-level conditions live directly in mTrigger.mConditions.
                mTrigger.mConditions.Remove(curFunction);
            }
            else
            {
                TriggerComponentChildRoot originComponent = originParentData.mContent as TriggerComponentChildRoot;
                // The owning function is the grandparent, because the direct parent is the
                // child-root node.
                CustomFunction originFunction = originParentData.mParent.mContent as CustomFunction;

                // The existing FunctionArg is kept so it can be reinserted below with only its
                // ParamIndex changed.
                arg = originFunction.GetArgByFunctionValue(curFunction);
                if (arg != null)
                {
                    originFunction.RemoveArg(arg);
                }
            }

            //添加新数据
            if(curParentData == null)
            {
                // index is the node's position among the new parent's children, which for the top
                // level is the list position.
                mTrigger.mConditions.Insert(index, curFunction);
            }
            else
            {
                TriggerComponentChildRoot curComponent = curParentData.mContent as TriggerComponentChildRoot;
                CustomFunction curFunc = curParentData.mParent.mContent as CustomFunction;

                if (arg == null)
                {
                    // Coming from the top level there is no arg yet, so one is built for the
                    // target child root's parameter slot.
                    arg = new FunctionArg() { ParamIndex = curComponent.ParamIndex, FunctionValue = curFunction };
                }
                else
                {
                    arg.ParamIndex = curComponent.ParamIndex;
                }
       
                // List.Sort is not stable, so each arg is stamped with its current position and
                // the comparer falls back to it; args sharing a ParamIndex keep their relative
                // order while the groups are ordered by ParamIndex.
                for (int i = 0; i < curFunc.ArgList.Count; i++)
                {
                    curFunc.ArgList[i].SortIdx = i;
                }

                curFunc.ArgList.Sort((arg1, arg2) =>
                {
                    if (arg1.ParamIndex != arg2.ParamIndex)
                    {
                        return arg1.ParamIndex.CompareTo(arg2.ParamIndex);
                    }

                    return arg1.SortIdx.CompareTo(arg2.SortIdx);
                });

                // After sorting, etcCount is the index of the first arg in the target ParamIndex
                // group, i.e. the number of args ahead of it. Example: ParamIndex values
                // [0,0,1,1], target 1, index 1: etcCount is 2 and the arg is inserted at 3, second
                // in its group. When no arg has the target ParamIndex, the loop ends with etcCount
                // equal to the list count.
                int etcCount = 0;
                foreach (var item in curFunc?.ArgList)
                {
                    if(item.ParamIndex == arg.ParamIndex)
                    {
                        break;
                    }

                    etcCount++;
                }

                curFunc.ArgList.Insert(etcCount + index, arg);
            }
        });

        mActionTree = mContainer["ActionTree"].TreeView;

        mActionTree.onDoubleClick.AddListener((TreeViewNode node) =>
        {
            OnEditItem(node);
        });

        // Returns false when the data is a function that has no config, or whose config ReturnType
        // is "SingleCondition" or "TriggerEvent"; non-function data and other return types pass.
        // The || short-circuits, so config.ReturnType is not read when config is null.
        mActionTree.AddedDataValidation = (TreeViewData treeViewData) =>
        {
            if (treeViewData.mContent is CustomFunction func)
            {
                FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(func.FuncType);
                if (!(config != null && config.ReturnType != "SingleCondition") || config.ReturnType == "TriggerEvent")
                {
                    return false;
                }
            }
            return true;
        };

        mActionTree.onRightClick.AddListener((TreeViewNode node) =>
        {
            OnNodeRightClick(TriggerComponentType.Action, node);
        });

        // Same steps as the condition tree's handler, except that top-level items move within
        // mTrigger.mActions.
        mActionTree.onNodeDragEnd.AddListener((TreeViewData treeViewData, TreeViewData originParentData, TreeViewData curParentData, int index) =>
        {
            CustomFunction curFunction = treeViewData.mContent as CustomFunction;
            FunctionArg arg = null;

            //移除原位的数据
            if (originParentData == null)
            {
                mTrigger.mActions.Remove(curFunction);
            }
            else
            {
                TriggerComponentChildRoot originComponent = originParentData.mContent as TriggerComponentChildRoot;
                CustomFunction originFunction = originParentData.mParent.mContent as CustomFunction;

                arg = originFunction.GetArgByFunctionValue(curFunction);
                if (arg != null)
                {
                    originFunction.RemoveArg(arg);
                }
            }

            //添加新数据
            if (curParentData == null)
            {
                mTrigger.mActions.Insert(index, curFunction);
            }
            else
            {
                TriggerComponentChildRoot curComponent = curParentData.mContent as TriggerComponentChildRoot;
                CustomFunction curFunc = curParentData.mParent.mContent as CustomFunction;

                if (arg == null)
                {
                    arg = new FunctionArg() { ParamIndex = curComponent.ParamIndex, FunctionValue = curFunction };
                }
                else
                {
                    arg.ParamIndex = curComponent.ParamIndex;
                }

                for (int i = 0; i < curFunc.ArgList.Count; i++)
                {
                    curFunc.ArgList[i].SortIdx = i;
                }

                curFunc.ArgList.Sort((arg1, arg2) =>
                {
                    if (arg1.ParamIndex != arg2.ParamIndex)
                    {
                        return arg1.ParamIndex.CompareTo(arg2.ParamIndex);
                    }

                    return arg1.SortIdx.CompareTo(arg2.SortIdx);
                });

                int etcCount = 0;
                foreach (var item in curFunc?.ArgList)
                {
                    if (item.ParamIndex == arg.ParamIndex)
                    {
                        break;
                    }

                    etcCount++;
                }

                curFunc.ArgList.Insert(etcCount + index, arg);
            }
        });
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// args[0] is required and must be a Trigger; args[1] (Action) and args[2] (LanguageData) are
    /// optional and reset to null when absent. Both trees are rebuilt from scratch.
    /// </summary>
    public override void Show(params object[] args)
    {
        mTrigger = (Trigger)args[0];

        if (args.Length > 1)
        {
            Callback = (Action)args[1];
        }
        else
        {
            Callback = null;
        }

        if (args.Length > 2)
            mLanguageData = (LanguageData)args[2];
        else
            mLanguageData = null;

        UpdateConditionList();
        UpdateActionList();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Callback is not cleared here, so hiding again without a new Show invokes it again.
    /// </summary>
    public override void Hide()
    {
        Callback?.Invoke();
    }

    //编辑本地化文本
    private void OnEditLocalizationBtnClick()
    {
        if (mLanguageData == null)
        {
            return;
        }

        // Opened with no selection callback and an empty preselected ID.
        UIManager.Instance.OpenUnique(PanelEnum.EditorLanguageData, mLanguageData, null, string.Empty);
    }

    /// <summary>
    /// The pooled list is returned to the pool when the using block ends; the tree is reset first
    /// so earlier nodes do not remain.
    /// </summary>
    public void UpdateConditionList()
    {
        using (ListPool<TreeViewData>.Block(out List<TreeViewData> itemList))
        {
            mConditionTree.ResetTree();
            foreach (var condition in mTrigger.mConditions)
            {
                itemList.Add(condition.Convert());
            }

            mConditionTree.Show(itemList, false);
        }
    }

    public void UpdateActionList()
    {
        using (ListPool<TreeViewData>.Block(out List<TreeViewData> itemList))
        {
            mActionTree.ResetTree();
            foreach (var action in mTrigger.mActions)
            {
                itemList.Add(action.Convert());
            }

            mActionTree.Show(itemList, false);
        }
    }

    /// <summary>
    /// Opens a two-slot menu for the whole list of one type: slot 0 copies all of its functions,
    /// slot 1 pastes clipboard functions at the top level. A slot with nothing to do is still
    /// broadcast, with a null action.
    /// </summary>
    private void OnOperationBtnClick(TriggerComponentType componentType, RectTransform rect)
    {
        rect.GetWorldCorners(GlobalManager.Corners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2 is the
        // button's top-right corner; a null camera converts for a screen-space overlay.
        Vector2 centerTop = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
        PanelPopupMenuInEditor.SetArgs(2, PanelBase.UIDirection.TopLeft, centerTop);
        UIManager.Instance.OpenUnique(PanelEnum.PopupMenuInEditor);

        // The copy closure reads this list only when the menu item is clicked.
        var functions = mTrigger.GetFunctions(componentType);
        if (functions.Count > 0)
        {
            UnityEngine.Events.UnityAction copyAction = () =>
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.CopyFunctions(functions);
            };

            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "复制", copyAction);
        }
        else
        {
            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "复制", (UnityEngine.Events.UnityAction)null);
        }

        //剪贴板数据是否匹配UI
        if (SingletonMonoBehaviour<FunctionModel>.Instance.TryGetFunctionsFromClipboard(componentType, out List<CustomFunction> funcList))
        {
            UnityEngine.Events.UnityAction pasteAction = () =>
            {
                foreach (var curFunction in funcList)
                {
                    var newFunction = curFunction.CloneObject(true);
                    var treeData = newFunction.Convert();
                    AddTriggerComponent(componentType, null, newFunction, treeData);
                }
            };

            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "粘贴", pasteAction);
        }
        else
        {
            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "粘贴", (UnityEngine.Events.UnityAction)null);
        }
    }

    //树状图节点右键点击事件中调用
    private void OnNodeRightClick(TriggerComponentType treeViewType, TreeViewNode node)
    {
        TreeViewData treeViewData = node.Data;
        // With a null camera the conversion keeps the mouse position's x and y unchanged.
        Vector2 mouseLocalPoint = RectTransformUtility.WorldToScreenPoint(null, Input.mousePosition);

        //根节点不是函数，而是触发器组件
        if (!treeViewData.CheckAttributes(TreeViewAttributes.CopyChild))
        {
            //如果不是根节点
            int itemCnt = treeViewType == TriggerComponentType.Condition ? 3 : 2;
            PanelPopupMenuInEditor.SetArgs(itemCnt, PanelBase.UIDirection.TopLeft, mouseLocalPoint);
            UIManager.Instance.OpenUnique(PanelEnum.PopupMenuInEditor);
 
            // The Edit item also copies the function to the clipboard before opening the editor.
            UnityEngine.Events.UnityAction action = () =>
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.CopyFunction(treeViewData.mContent as CustomFunction);
                OnEditItem(node);
            };

            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "编辑", action);

            action = () =>
            {
                SingletonMonoBehaviour<FunctionModel>.Instance.CopyFunction(treeViewData.mContent as CustomFunction);
            };
            EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "复制", action);

            if(treeViewType == TriggerComponentType.Condition)
            {
                // Lets the user pick a language entry whose ID is stored with SetFailedTextID; the
                // current FailedTextID is passed as the preselection, or an empty string when it
                // is null or empty.
                action = () =>
                {
                    if (mLanguageData == null)
                        return;

                    var triggerCondition = node.Data.mContent as CustomFunction;
                    if (triggerCondition != null)
                    {
                        Action<string> onSelectChange = (string value) =>
                        {
                            triggerCondition.SetFailedTextID(value);
                        };

                        if (string.IsNullOrEmpty(triggerCondition.FailedTextID))
                        {
                            UIManager.Instance.Open(PanelEnum.EditorLanguageData, mLanguageData, onSelectChange, string.Empty);
                        }
                        else
                        {
                            UIManager.Instance.Open(PanelEnum.EditorLanguageData, mLanguageData, onSelectChange, triggerCondition.FailedTextID);
                        }
                    }
                };

                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 2, "关联文本", action);
            }
        }
        //是触发器组件
        else
        {
            PanelPopupMenuInEditor.SetArgs(2, PanelBase.UIDirection.TopLeft, mouseLocalPoint);
            UIManager.Instance.OpenUnique(PanelEnum.PopupMenuInEditor);

            // Copying replaces the clipboard: it is cleared, then each child's function is added
            // in tree order.
            if(treeViewData.mChildren.Count > 0)
            {
                UnityEngine.Events.UnityAction copyAction = () =>
                {
                    SingletonMonoBehaviour<FunctionModel>.Instance.ClearClipboard();
                    foreach (var child in treeViewData.mChildren)
                    {
                        CustomFunction func = child.mContent as CustomFunction;
                        SingletonMonoBehaviour<FunctionModel>.Instance.AddFunctionToClipboard(func);
                    }
                };

                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "复制", copyAction);
            }
            else
            {
                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "复制", (UnityEngine.Events.UnityAction)null);
            }

            // The paste filter comes from the child root's ArgType: "TriggerEvent" maps to Event,
            // "SingleCondition" to Condition, and anything else to Action.
            TriggerComponentChildRoot component = treeViewData.mContent as TriggerComponentChildRoot;
            TriggerComponentType argType;
            if(component.ParamConfig.ArgType == "TriggerEvent")
            {
                argType = TriggerComponentType.Event;
            }
            else if (component.ParamConfig.ArgType == "SingleCondition")
            {
                argType = TriggerComponentType.Condition;
            }
            else
            {
                argType = TriggerComponentType.Action;
            }

            //粘贴区，需要剪贴板数据与该组件匹配
            if (SingletonMonoBehaviour<FunctionModel>.Instance.TryGetFunctionsFromClipboard(argType, out List<CustomFunction> funcList))
            {               
                UnityEngine.Events.UnityAction pasteAction = () =>
                {
                    foreach (var curFunction in funcList)
                    {
                        var newFunction = curFunction.CloneObject(true);
                        var treeData = newFunction.Convert();
                        // Pasted functions become args of this child root's owning function, each
                        // appended with the root's ParamIndex.
                        AddTriggerComponent(argType, node, newFunction, treeData);
                    }
                };

                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "粘贴", pasteAction);

            }
            else
            {
                EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "粘贴", (UnityEngine.Events.UnityAction)null);
            }

        }
    }

    /// <summary>
    /// Adds a function to the tree and to the data in one step. With no attached node it goes to
    /// the end of a top-level list; otherwise attachedNode must be a child-root node, and the
    /// function becomes an arg of that node's parent function.
    /// </summary>
    private void AddTriggerComponent(TriggerComponentType componentType, TreeViewNode attachedNode, 
        CustomFunction function, TreeViewData treeViewData)
    {
        //添加到数据末尾
        if (!attachedNode)
        {
            // Only Condition selects the condition tree; Action and Event both go to the action
            // tree.
            TreeView tree = componentType switch
            {
                TriggerComponentType.Condition => mConditionTree,
                _ => mActionTree,
            };

            tree.AddNode(treeViewData, null, true);

            mTrigger.AddFunction(componentType, function);
        }
        //插入到节点后面
        else
        {
            attachedNode.mTreeView.AddNode(treeViewData, attachedNode, true);

            CustomFunction parentFunc = attachedNode.Parent.Data.mContent as CustomFunction;
            TriggerComponentChildRoot component = attachedNode.Data.mContent as TriggerComponentChildRoot;

            // The new arg takes the child root's ParamIndex; AddArg decides where in ArgList it
            // goes.
            FunctionArg arg = new FunctionArg()
            {
                FunctionValue = function,
                ParamIndex = component.ParamIndex,
            };

            parentFunc.AddArg(arg);
        }
    }

    /// <summary>
    /// Starts from the first function whose return type is "SingleCondition" (funcList must not be
    /// empty) and opens the settings panel. A null result means the edit was cancelled; otherwise
    /// the edited values are copied in with Set and the condition is added where the current
    /// selection points.
    /// </summary>
    public void CreateCondition()
    {
        var funcList = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType("SingleCondition");

        CustomFunction triggerCondition = new CustomFunction()
        {
            FuncType = funcList[0],
        };
        triggerCondition.InitArgs();

        Action<CustomFunction> onEditEnd = (CustomFunction triggerComponent) =>
        {
            if (triggerComponent != null)
            {
                triggerCondition.Set(triggerComponent);
                // The attachment point is looked up when editing ends, so it follows the selection
                // at that moment.
                AddTriggerComponent(TriggerComponentType.Condition, GetAttachedNote("SingleCondition"), triggerCondition, triggerCondition.Convert());
            }
        };

        UIManager.Instance.Open(PanelEnum.TriggerSetting, triggerCondition, onEditEnd);
    }

    /// <summary>
    /// Same flow as CreateCondition, using return type "Null" and the action tree.
    /// </summary>
    public void CreateAction()
    {
        var funcList = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType("Null");
        CustomFunction triggerAction = new CustomFunction()
        {
            FuncType = funcList[0],
        };
        triggerAction.InitArgs();

        Action<CustomFunction> onEditEnd = (CustomFunction triggerComponent) =>
        {
            if (triggerComponent != null)
            {
                triggerAction.Set(triggerComponent);
                AddTriggerComponent(TriggerComponentType.Action, GetAttachedNote("Null"), triggerAction, triggerAction.Convert());
            }
        };

        UIManager.Instance.Open(PanelEnum.TriggerSetting, triggerAction, onEditEnd);
    }

    public void OnEditVariableBtn()
    {
        PanelSelectTriggerVariable.SetArgs(mTrigger.ModID, string.Empty, null, null);
        UIManager.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
    }

    /// <summary>
    /// Opens the settings panel for a function node and refreshes that node with the result.
    /// Non-function nodes are ignored.
    /// </summary>
    private void OnEditItem(TreeViewNode node)
    {
        if (node.Data.mContent is CustomFunction func)
        {
            CustomFunction function = func;

            var config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function.FuncType);

            //如果是子节点，此时需要联系父节点的参数配置，自动生成对应函数
            if (config == null)
            {
                string modifyType;
                if (node.Parent == null)
                {
                    if(node.mTreeView == mConditionTree)
                    {
                        modifyType = "SingleCondition";
                    }
                    else
                    {
                        modifyType = "Null";
                    }
                }
                else
                {
                    TriggerComponentChildRoot childComponent = node.Parent.Data.mContent as TriggerComponentChildRoot;
                    modifyType = childComponent.ParamConfig.ArgType;
                }

                var funcList = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(modifyType);
                function.FuncType = funcList[0];
                function.InitArgs();
            }

            Action<CustomFunction> onEditEnd = (CustomFunction triggerComponent) =>
            {
                if (triggerComponent != null)
                {
                    function.Set(triggerComponent);
                    // The node is redrawn from freshly converted data, so nested args changed in
                    // the editor show up too.
                    node.mTreeView.RefreshNode(node, function.Convert());
                }
            };

            UIManager.Instance.Open(PanelEnum.TriggerSetting, function, onEditEnd);
        }
    }

    /// <summary>
    /// The condition tree is asked first, so if both trees report a selection the condition node
    /// wins.
    /// </summary>
    private bool TryGetSelectedNode(out TreeViewNode selectedNode)
    {
        if (mConditionTree.TryGetSelectedNode(out selectedNode) || mActionTree.TryGetSelectedNode(out selectedNode))
        {
            return true;
        }

        return false;
    }

    //获取选中节点的父节点
    private TreeViewNode GetAttachedNote(string returnType)
    {
        //选中的节点
        //1、可能是函数节点
        //2、可能是子函数节点
        if(!TryGetSelectedNode(out TreeViewNode selectedNode))
        {
            return null;
        }

        if(selectedNode.Data.mContent is CustomFunction selectedNodeFunc)
        {
            var funcConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(selectedNodeFunc.FuncType);
            if(funcConfig?.ReturnType == returnType)
            {
                return selectedNode.Parent;
            }

            return null;
        }

        TriggerComponentChildRoot component = selectedNode.Data.mContent as TriggerComponentChildRoot;
        if (component.ParamConfig?.ArgType == returnType)
        {
            return selectedNode;
        }
        
        return null;
    }

    /// <summary>
    /// Handles keyboard shortcuts only while the panel is open and not covered by another panel.
    /// </summary>
    private void Update()
    {
        if (!isOpen || UIManager.Instance.IsCovered(this, out PanelBase coverPanel))
        {
            return;
        }

        #region 快捷键
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                CreateCondition();
            }
            else if(Input.GetKeyDown(KeyCode.Alpha3))
            {
                CreateAction();
            }
        }
        else if(Input.GetKey(KeyCode.LeftControl))
        {
            if(Input.GetKeyDown(KeyCode.C))
            {
                if(TryGetSelectedNode(out TreeViewNode node) && node.Data.CheckAttributes(TreeViewAttributes.Copy))
                {
                    SingletonMonoBehaviour<FunctionModel>.Instance.CopyFunction(node.Data.mContent as CustomFunction);
                }
            }
            else if(Input.GetKeyDown(KeyCode.V))
            {
                // The clipboard function is added as returned; only "SingleCondition" and "Null"
                // return types are handled, and others are ignored.
                if (SingletonMonoBehaviour<FunctionModel>.Instance.TryGetFunctionFromClipboard(out (string ReturnType, CustomFunction Function) result))
                {
                    switch (result.ReturnType)
                    {
                        case "SingleCondition":
                            {
                                var treeData = result.Function.Convert();
                                AddTriggerComponent(TriggerComponentType.Condition, GetAttachedNote(result.ReturnType), result.Function, treeData);
                                break;
                            }
                        case "Null":
                            {
                                var treeData = result.Function.Convert();
                                AddTriggerComponent(TriggerComponentType.Action, GetAttachedNote(result.ReturnType), result.Function, treeData);
                                break;
                            }
                    }
                }
            }
        }

        // The Alt and Ctrl shortcuts above still run while an input field has focus; Delete and E
        // are skipped so typing is not taken as a command.
        if (UIManager.Instance.IsFocusOnInputField())
        {
            return;
        }

        // Deletes the node of the first active toggle if it has the Remove attribute: a top-level
        // function leaves its trigger list, a nested one leaves its owner's ArgList (owner is two
        // data levels up, past the child root). The tree node is removed afterwards.
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            TreeViewNode node = null;
            foreach (var toggle in mTriggerToggleGroup.ActiveToggles())
            {
                node = toggle.GetComponentInParent<TreeViewNode>();
                break;
            }

            if (node != null && node.Data.CheckAttributes(TreeViewAttributes.Remove))
            {
                var functionValue = node.Data.mContent as CustomFunction;
                if (node.mTreeView == mConditionTree)
                {
                    if (node.Data.mParent == null)
                    {
                        mTrigger.mConditions.Remove(functionValue);
                    }
                    else
                    {
                        CustomFunction parentFunc = node.Data.mParent.mParent.mContent as CustomFunction;
                        FunctionArg arg = parentFunc.GetArgByFunctionValue(functionValue);
                        if (arg != null)
                        {
                            parentFunc.RemoveArg(arg);
                        }
                    }
                }
                else
                {
                    if (node.Data.mParent == null)
                    {
                        mTrigger.mActions.Remove(functionValue);
                    }
                    else
                    {
                        CustomFunction parentFunc = node.Data.mParent.mParent.mContent as CustomFunction;
                        FunctionArg arg = parentFunc.GetArgByFunctionValue(functionValue);
                        if (arg != null)
                        {
                            parentFunc.RemoveArg(arg);
                        }
                    }
                }

                node.mTreeView.RemoveNode(node);
            }
        }
        else if(Input.GetKeyDown(KeyCode.E))
        {
            if(TryGetSelectedNode(out TreeViewNode selectedNode))
            {
                OnEditItem(selectedNode);
            }
        }
        #endregion
    }
}

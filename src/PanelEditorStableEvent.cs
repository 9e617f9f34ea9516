/*
 * Lists every stable event from StableModel's game data, one row per event across all trigger
 * lists, each labelled with its group ID, a dot and its description. An event whose knowledge
 * requirements name a knowledge ID that KnowledgeModel cannot find has its description written to
 * the error log once. Events with a result trigger get an edit button that opens that trigger in
 * the single-trigger editor and paints the last opened row's name red. The button itself turns red
 * when the trigger's actions contain an AddInjury call at any depth of nesting.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;


public class PanelEditorStableEvent : PanelBase
{
    public ItemList mItemList;

    Trigger CopyTrigger;

    /// <summary>
    /// Row whose trigger was opened last; its name is shown red until another row is opened.
    /// Cleared in Hide.
    /// </summary>
    TransformContainer CurContainer = null;
    public override void Init(params object[] args)
    {
        mItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["SaveBtn"].SetButtonOnClick(() =>
        {
            StableModel.Instance.SaveInfo();
        });
    }

    public override void Show(params object[] args)
    {
        ShowList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // ShowList only appends, so the rows must be cleared here to avoid duplicates on the next
        // Show.
        mItemList.Clear(true);
        CopyTrigger = null;
        CurContainer = null;
    }

    public override void UnInit()
    {

    }

    void ShowList()
    {
        // StableEvents is a list of lists; rows follow the outer order, then the inner order.
        foreach (var triggerList in StableModel.Instance.mGameData.StableEvents)
        {
            foreach (var stableEvent in triggerList)
            {
                if (stableEvent.KnowledgeRequirements != null)
                {
                    foreach(var knowledgeReq in stableEvent.KnowledgeRequirements)
                    {
                        if(KnowledgeModel.Instance.GetKnowledgeInfoByID(knowledgeReq.KnowledgeID) == null)
                        {
                            Debug.LogError(stableEvent.Desc);
                            // Stops at the first missing ID, so each event logs its description at
                            // most once.
                            break;
                        }                        
                    }
                }

                TransformContainer container = mContainer[mItemList.InstantiateItem()];
                container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}.{1}", stableEvent.GroupID, stableEvent.Desc);
                container["Name"].TextMeshProUGUI.color = Color.white;
                
                // -1 marks an event with no result trigger; its edit button is hidden.
                if (stableEvent.ResultTrigger != -1)
                {
                    container["EditBtn"].Active = true;
                    container["EditBtn"].SetButtonOnClick(() =>
                    {
                        // The trigger is opened first, then the previous row's name goes back to
                        // white and this row's name turns red.
                        UIManager.Instance.Open(PanelEnum.EditorSingleTrigger, StableModel.Instance.mGameData.StableTriggers[stableEvent.ResultTrigger]);
                        if(CurContainer != null)
                        {
                            CurContainer["Name"].TextMeshProUGUI.color = Color.white;
                        }
                        CurContainer = container;
                        CurContainer["Name"].TextMeshProUGUI.color = Color.red;

                    });

                    // Breadth-first search of the trigger's action tree. It starts from the
                    // top-level actions and enqueues each argument whose ValueType is 0 and that
                    // holds a FunctionValue, so nested calls are searched too. The search stops at
                    // the first AddInjury.
                    Queue<CustomFunction> functionQueue = QueuePool<CustomFunction>.Get();
                    Trigger trigger = StableModel.Instance.mGameData.StableTriggers[stableEvent.ResultTrigger];
                    foreach (var function in trigger.mActions)
                    {
                        functionQueue.Enqueue(function);
                    }
                    bool Find = false;
                    while (functionQueue.Count > 0)
                    {
                        var func = functionQueue.Dequeue();
                        if (func.FuncType == "AddInjury")
                        {
                            Find = true;
                            break;
                        }
                            

                        foreach (var arg in func.ArgList)
                        {
                            if (arg.ValueType == 0 && arg.FunctionValue != null)
                            {
                                functionQueue.Enqueue(arg.FunctionValue);
                            }                               
                        }
                    }

                    if (Find)
                    {
                        container["EditBtn"].Button.image.color = Color.red;
                    }
                    else
                    {
                        container["EditBtn"].Button.image.color = Color.white;
                    }
                    
                    // The pooled queue is returned in both outcomes, because the early break
                    // leaves only the while loop.
                    QueuePool<CustomFunction>.Recycle(functionQueue);
                }
                else
                {
                    container["EditBtn"].Active = false;
                }                
            }
        }      
    }

}

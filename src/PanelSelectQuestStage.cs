/*
 * Lists a quest's stages so the player can pick one, returning the stage ID to a callback. The
 * first row stands for the state before the quest is taken, and the stage rows follow sorted by
 * ascending ID. Show needs the QuestInfo and an Action<int>, and Hide clears both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class PanelSelectQuestStage : PanelBase
{
    public ItemList ItemList;
    private System.Action<int> mCallback;
    private QuestInfo QuestInfo;

    public override void Init(params object[] args)
    {
        this.ItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        this.QuestInfo = args[0] as QuestInfo;
        mCallback = (Action<int>)args[1];
        // Old rows are cleared before the extra row and the stage rows are added again.
        this.ItemList.Clear(true);

        //默认初始阶段 ID = -1
        Transform newTrans = this.ItemList.InstantiateItem(-1, true);
        TransformContainer newContainer = mContainer[newTrans];
        newContainer["Name"].TextMeshProUGUI.text = "*未接取*";
        newContainer.SetButtonOnClick(() =>
        {
            mCallback?.Invoke(-1);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });

        List<QuestStage> list;
        // Stages are copied from the map into a pooled list so they can be sorted by ID. For
        // example, IDs 30, 10, 20 become 10, 20, 30.
        using (ListPool<QuestStage>.Block(out list))
        {
            foreach (var pair in this.QuestInfo.QuestStageMap)
            {
                list.Add(pair.Value);
            }

            list.Sort((QuestStage quest1, QuestStage quest2) =>
            {
                return quest1.ID.CompareTo(quest2.ID);
            });

            foreach (var stage in list)
            {
                Transform item = this.ItemList.InstantiateItem(-1, true);
                TransformContainer container = mContainer[item];
                // The label puts the ID in brackets before the name, so stage 10 reads "[10]"
                // followed by its name.
                string name = Singleton<LocalizationManager>.Instance.Format("[{0}]{1}", stage.ID.ToString(), stage.GetName());
                container["Name"].TextMeshProUGUI.text = name;
                container.SetButtonOnClick(() =>
                {
                    // stage is a per-iteration foreach variable, so each button returns its own
                    // stage ID.
                    mCallback?.Invoke(stage.ID);
                    SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                });
            }
        }
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        this.QuestInfo = null;
        mCallback = null;
    }

    public void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}

/*
 * Lists a quest's requirement entries and returns the chosen entry's integer key to a callback,
 * then closes. Show needs the quest as args[0] and an Action<int> as args[1]. Each row shows text
 * from the quest's language data.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class PanelSelectQuestObjective : PanelBase
{
    private System.Action<int> Callback;
    public ItemList ItemList;
    private QuestInfo Quest;

    public override void Init(params object[] args)
    {
        ItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        Quest = args[0] as QuestInfo;
        Callback = (Action<int>)args[1];
        // Rows from an earlier opening are cleared before the list is rebuilt.
        ItemList.Clear();
        // A quest with no requirement map shows an empty list.
        if (Quest.RequirementMap != null)
        {
            LanguageData langData = Quest.GetLanguageData();
            foreach (var pair in Quest.RequirementMap)
            {
                TransformContainer container = mContainer[ItemList.InstantiateItem()];
                container["Name"].Text.text = langData.GetText(pair.Value.TextID);
                // Each loop iteration gets its own pair variable, so each button reports its own
                // key.
                container.SetButtonOnClick(() =>
                {
                    Callback?.Invoke(pair.Key);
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
        Quest = null;
        Callback = null;
    }

    public override void UnInit()
    {
    }
}

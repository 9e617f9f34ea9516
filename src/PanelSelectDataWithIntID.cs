/*
 * Lets the user tick up to a maximum number of integer IDs from a list and returns the ticked IDs.
 * SetArgs has to be called before the panel is shown, because Show and every row read the static
 * Args. Show clears the previous selection and sizes the list, and InitItem draws and wires each
 * row. Each toggle change updates the shared selection set, then unlocks or locks the unticked
 * rows. OnConfirm returns a new list and closes the panel, but does nothing while nothing is
 * ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Custom;

public class PanelSelectDataWithIntID : PanelBase
{
    public ItemList mItemList;

    private HashSet<int> SelectedIDMap;

    /// <summary>
    /// The arguments are static, so every instance shares them and the latest SetArgs call decides
    /// what is shown next.
    /// </summary>
    private static SelectDataWithIntIDArgs Args;

    private class SelectDataWithIntIDArgs
    {
        public Func<int, string> TextFunc;
        public List<int> IDList;
        public int MaxCount;
        public Action<List<int>> Callback;
    }

    public static void SetArgs(List<int> list, Func<int, string> func,
        Action<List<int>> callback, int maxCount)
    {
        if (Args == null)
        {
            Args = new SelectDataWithIntIDArgs()
            {
                IDList = new List<int>(),
            };
        }
        else
        {
            // The ID list object is reused, and the caller's entries are copied into it, so later
            // changes to the caller's list do not reach the panel.
            Args.IDList.Clear();
        }

        Args.IDList.AddRange(list);
        Args.TextFunc = func;
        Args.Callback = callback;
        Args.MaxCount = maxCount;
    }

    #region Panel

    public override void Init(params object[] args)
    {
        // The selection set comes from a pool here and goes back to it in UnInit.
        SelectedIDMap = HashSetPool<int>.Get();
        mItemList.Init(InitItem);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
    }

    public override void Show(params object[] args)
    {
        SelectedIDMap.Clear();
        mItemList.SetDynamicTotalCount(Args.IDList.Count, false);
    }

    private void InitItem(Transform transform, int index)
    {
        var container = mContainer[transform];
        int id = Args.IDList[index];
        container["Name"].TextMeshProUGUI.text = Args.TextFunc(id);
        // With MaxCount 3 and three IDs ticked, only the ticked rows stay clickable, so they can
        // still be unticked.
        container.Toggle.interactable = SelectedIDMap.Count < Args.MaxCount || SelectedIDMap.Contains(id);
        container.Toggle.SetIsOnWithoutNotify(SelectedIDMap.Contains(id));

        container.SetToggleOnValueChanged((isOn) =>
        {
            // Membership is flipped rather than read from isOn, so the set and the toggle stay in
            // step as long as each click toggles once.
            if (SelectedIDMap.Contains(id))
            {
                SelectedIDMap.Remove(id);
            }
            else
            {
                SelectedIDMap.Add(id);
            }

            UpdateToggles();
        });
    }

    private void UpdateToggles()
    {
        // Only unticked rows change: they unlock below the maximum and lock at it, while ticked
        // rows always stay clickable.
        if (SelectedIDMap.Count < Args.MaxCount)
        {
            for (int i = 0; i < mItemList.Count; i++)
            {
                var container = mContainer[mItemList.GetItemInList(i)];
                if (!container.Toggle.isOn)
                {
                    container.Toggle.interactable = true;
                }
            }
        }
        else
        {
            for (int i = 0; i < mItemList.Count; i++)
            {
                var container = mContainer[mItemList.GetItemInList(i)];
                if (!container.Toggle.isOn)
                {
                    container.Toggle.interactable = false;
                }
            }
        }
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mItemList.SetDynamicTotalCount(0, false);
    }

    public override void UnInit()
    {
        HashSetPool<int>.Recycle(SelectedIDMap);
    }

    public override void OnConfirm()
    {
        if (SelectedIDMap.Count > 0)
        {
            // The set is copied into a new list so the callback never keeps the pooled set; the
            // order follows the set's enumeration.
            var list = new List<int>();
            list.AddRange(SelectedIDMap);

            Args.Callback(list);
            UIManager.Instance.Close(this);
        }
    }

    #endregion

}

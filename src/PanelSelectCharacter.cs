/*
 * Shows a scrolling list of characters as toggles, lets the player pick up to a maximum number of
 * them, and returns the chosen IDs through a callback. Show fills pooled collections from the
 * caller's arguments or from the character model. It lowers the limit to the list size, keeps only
 * the default picks that are in the list, and sorts the list so selected characters come first
 * before binding it. The list calls InitChrItem for each row it shows, and each row's toggle
 * reports to OnChrSelected. OnChrSelected updates the selected set, the OK button and the count
 * label, and at the limit it locks unselected rows through UpdateToggles. Hide returns the pooled
 * collections, so every handler depends on Show having run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Options the caller passes as the first Show argument; Show changes MaxCount in place when it is
/// larger than the candidate count.
/// </summary>
public class SelectCharacterArgs
{
    public int MaxCount;//可以选择的最大数量
    public Action<List<int>> Callback;
    public Func<int, string> ExtraTextFunc;
    /// <summary>
    /// Applied after the rule that selected characters come first; when null, the order follows the
    /// player's own character list instead.
    /// </summary>
    public Comparison<int> SortComparison;//自定义排序
    /// <summary>
    /// When null, Show asks the character model for the candidates, and ForbidLeader is used only
    /// in that case.
    /// </summary>
    public List<int> ChrIDList;
    /// <summary>
    /// IDs that are not among the candidates are dropped.
    /// </summary>
    public List<int> DefautSelectedList;
    /// <summary>
    /// When false, the close button is hidden and OnCancel does nothing, so the panel can only be
    /// left through OK.
    /// </summary>
    public bool CanCancel;
    public bool ForbidLeader;
    public string Title;
}

public class PanelSelectCharacter : PanelBase
{
    public ItemList ChrItemList;

    /// <summary>
    /// Pooled copy of the candidates, sorted in place, so the caller's own list is never reordered.
    /// </summary>
    private List<int> ChrIDList;
    private HashSet<int> SelectedChrIDSet;
    /// <summary>
    /// Keyed by the instance ID of a row transform, because the list reuses rows for different
    /// characters; the value's ChrID is rewritten on every bind.
    /// </summary>
    private Dictionary<int, UIChrItem> InstanceIDToUIMap;
    private SelectCharacterArgs mArg;

    public override void Init(params object[] args)
    {
        // InitChrItem binds a row whenever the list fills it, and RecycleImageItem frees that
        // row's portrait when the list recycles it.
        ChrItemList.Init(InitChrItem);
        ChrItemList.onItemRecycle += RecycleImageItem;

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["SelectAllBtn"].SetButtonOnClick(OnSelectAllBtn);
        mContainer["UnSelectAllBtn"].SetButtonOnClick(OnUnSelectAllBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // The pools give fresh collections on every Show, and Hide gives them back.
        SelectedChrIDSet = HashSetPool<int>.Get();
        InstanceIDToUIMap = DictionaryPool<int, UIChrItem>.Get();
        ChrIDList = ListPool<int>.Get();
        // args[0] must be a SelectCharacterArgs, because its fields are read below without a null
        // check.
        mArg = args[0] as SelectCharacterArgs;
        if (mArg.ChrIDList != null)
        {
            ChrIDList.AddRange(mArg.ChrIDList);
        }
        else
        {
            CharacterModel.Instance.GetDispatchableChrList(-1, ChrIDList, mArg.ForbidLeader);
        }
        // For example, MaxCount 5 with 3 candidates becomes 3, so the label reads "0/3" and rows
        // lock once 3 are picked.
        if (mArg.MaxCount > ChrIDList.Count)
        {
            mArg.MaxCount = ChrIDList.Count;
        }
        if (mArg.DefautSelectedList != null && mArg.DefautSelectedList.Count > 0)
        {
            // Temporary lookup set; with candidates {1,2,3} and defaults {2,9}, only 2 ends up
            // selected.
            using (HashSetPool<int>.Block(out var chrSet))
            {
                foreach (var chrID in ChrIDList)
                {
                    chrSet.Add(chrID);
                }
                foreach (var chrID in mArg.DefautSelectedList)
                {
                    if (chrSet.Contains(chrID))
                    {
                        SelectedChrIDSet.Add(chrID);
                    }
                }
            }
        }
        mContainer["CloseBtn"].Active = mArg.CanCancel;
        // OK is usable only while something is selected, and OnChrSelected keeps this up to date
        // afterwards.
        mContainer["OKBtn"].Button.interactable = SelectedChrIDSet.Count > 0;
        if (string.IsNullOrEmpty(mArg.Title))
        {
            mContainer["root/bg/Title/Text"].TextMeshProUGUI.text = "角色选择";
        }
        else
        {
            mContainer["root/bg/Title/Text"].TextMeshProUGUI.text = mArg.Title;
        }
        UpdateSelectCount();
        ShowChrList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Empties the list before the pooled collections go back; after Hide these fields must not
        // be used until the next Show.
        ChrItemList.SetDynamicTotalCount(0);
        DictionaryPool<int, UIChrItem>.Recycle(InstanceIDToUIMap);
        HashSetPool<int>.Recycle(SelectedChrIDSet);
        ListPool<int>.Recycle(ChrIDList);
    }

    public void OnOKBtnClick()
    {
        // Copied because the set returns to the pool in Hide; the order is the hash set's
        // enumeration order, not the display order.
        var finalList = new List<int>();
        foreach (var chrID in SelectedChrIDSet)
        {
            finalList.Add(chrID);
        }
        // Callback is called without a null check, so callers must always supply it.
        mArg.Callback(finalList);
        UIManager.Instance.Close(this);
    }

    private void UpdateSelectCount()
    {
        mContainer["SelectCount"].TextMeshProUGUI.SetText("{0}/{1}", SelectedChrIDSet.Count, mArg.MaxCount);
    }

    /// <summary>
    /// The checks use exact counts, so each one fires only on a transition: with MaxCount 3, going
    /// from 2 to 3 selected locks the other rows, and going from 3 to 2 unlocks them.
    /// </summary>
    public void OnChrSelected(int chrID, bool isSelected)
    {
        if (isSelected)
        {
            SelectedChrIDSet.Add(chrID);
            if (SelectedChrIDSet.Count == 1)
            {
                mContainer["OKBtn"].Button.interactable = true;
            }
            if (SelectedChrIDSet.Count == mArg.MaxCount)
            {
                UpdateToggles(false);
            }
        }
        else
        {
            SelectedChrIDSet.Remove(chrID);
            if (SelectedChrIDSet.Count == 0)
            {
                mContainer["OKBtn"].Button.interactable = false;
            }
            if (SelectedChrIDSet.Count == mArg.MaxCount - 1)
            {
                UpdateToggles(true);
            }
        }
        UpdateSelectCount();
    }

    /// <summary>
    /// Walks only the rows that currently exist and finds each row's character through the
    /// instance-ID map; selected rows keep their state so they can still be unticked, and rows
    /// bound later take their state from InitChrItem.
    /// </summary>
    public void UpdateToggles(bool interactable)
    {
        for (int i = 0; i < ChrItemList.Count; ++i)
        {
            var container = mContainer[ChrItemList.GetItemInList(i)];
            UIChrItem chrItem;
            if (InstanceIDToUIMap.TryGetValue(container.transform.GetInstanceID(), out chrItem))
            {
                if (!SelectedChrIDSet.Contains(chrItem.ChrID))
                {
                    container.Toggle.interactable = interactable;
                }
            }
        }
    }

    public void ShowChrList()
    {
        // Both branches put selected characters first; sorting happens only here in Show, so
        // ticking rows later does not move them.
        if (mArg.SortComparison != null)
        {
            ChrIDList.Sort((id1, id2) =>
            {
                bool isSelected1 = SelectedChrIDSet.Contains(id1);
                bool isSelected2 = SelectedChrIDSet.Contains(id2);
                if (isSelected1 != isSelected2)
                {
                    return isSelected1 ? -1 : 1;
                }
                return mArg.SortComparison(id1, id2);
            });
        }
        else
        {
            // Maps each candidate to its position in the player's list, and a missing ID gets
            // Int32.MaxValue so it sorts last; for example, with player list [7,4,9] and
            // candidates [9,5,4] none selected, the order becomes 4, 9, 5.
            using (DictionaryPool<int, int>.Block(out var indexMap))
            {
                foreach (var chrID in ChrIDList)
                {
                    int index = CharacterModel.Instance.mUserData.PlayerChrIDList.IndexOf(chrID);
                    if (index == -1)
                    {
                        indexMap[chrID] = Int32.MaxValue;
                    }
                    else
                    {
                        indexMap[chrID] = index;
                    }
                }

                ChrIDList.Sort((id1, id2) =>
                {
                    bool isSelected1 = SelectedChrIDSet.Contains(id1);
                    bool isSelected2 = SelectedChrIDSet.Contains(id2);
                    if (isSelected1 != isSelected2)
                    {
                        return isSelected1 ? -1 : 1;
                    }
                    // Every ID in ChrIDList was added above, so these lookups always find a value.
                    indexMap.TryGetValue(id1, out int index1);
                    indexMap.TryGetValue(id2, out int index2);
                    return index1.CompareTo(index2);
                });
            }
        }
        ChrItemList.SetDynamicTotalCount(ChrIDList.Count);
    }

    /// <summary>
    /// Sets the row count again without sorting, so the select-all and unselect-all buttons do not
    /// reorder rows.
    /// </summary>
    private void UpdateChrList()
    {
        ChrItemList.SetDynamicTotalCount(ChrIDList.Count);
    }

    private void InitChrItem(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        // index is the row's position in the already sorted ChrIDList.
        int chrID = ChrIDList[index];
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        container["Name"].TextMeshProUGUI.text = chr.GetGroupOrName();
        if (mArg.ExtraTextFunc != null)
        {
            // A caller's ExtraTextFunc replaces the default rank text.
            container["extra"].TextMeshProUGUI.SetText(mArg.ExtraTextFunc(chrID));
        }
        else
        {
            container["extra"].TextMeshProUGUI.SetText(LocalizationManager.Instance.Format(
                LocalizationManager.Instance.GetText(ConstText.SelectChrFlag_Rank), MartialSkillModel.Instance.GetSkillRankName(chr.GetRank())));
        }
        // Set without notifying, so binding a row does not call OnChrSelected and change the
        // selected set.
        container.Toggle.SetIsOnWithoutNotify(SelectedChrIDSet.Contains(chrID));
        // With MaxCount 2 and two already picked, unselected rows are disabled while the picked
        // ones stay usable.
        container.Toggle.interactable = SelectedChrIDSet.Contains(chrID) || (SelectedChrIDSet.Count < mArg.MaxCount);
        CharacterImageItem imageItem;
        // A portrait is created under ImageItem when the row has none; otherwise the existing
        // child is reused.
        if (container["ImageItem"].transform.childCount == 0)
        {
            imageItem = CharacterImageItem.Get(container["ImageItem"].transform, 0.5f, null);
        }
        else
        {
            imageItem = CharacterImageItem.Get(container["ImageItem"].transform.GetChild(0), null);
        }
        imageItem.SetCharacterImageSet(chr, false);

        int instanceID = transform.GetInstanceID();
        UIChrItem uiChrItem;
        // The toggle handler is attached only the first time a row is seen, and it reads
        // uiChrItem.ChrID when clicked, so it always reports the character bound most recently.
        if (!InstanceIDToUIMap.TryGetValue(instanceID, out uiChrItem))
        {
            uiChrItem = container["tooltip"].GetComponent<UIChrItem>();
            uiChrItem.Init(PanelEnum.DiscipleToolTip);
            InstanceIDToUIMap.Add(instanceID, uiChrItem);
            container.SetToggleOnValueChanged((bool isOn) => OnChrSelected(uiChrItem.ChrID, isOn));
        }
        uiChrItem.ChrID = chrID;
    }

    private void RecycleImageItem(Transform parent)
    {
        // Counterpart of the portrait creation in InitChrItem; it frees that portrait by the
        // child's instance ID.
        Transform root = parent.Find("ImageItem");
        if (root.childCount > 0)
        {
            int instanceID = root.GetChild(0).GetInstanceID();
            CharacterImageItem.Recycle(instanceID);
        }
    }

    private void OnSelectAllBtn()
    {
        // With MaxCount 3 and 1 already selected, remainCount is 2, so the first two unselected
        // characters in display order are added.
        int remainCount = Mathf.Min(mArg.MaxCount, ChrIDList.Count) - SelectedChrIDSet.Count;
        if (remainCount > 0)
        {
            foreach (int chrID in ChrIDList)
            {
                if (!SelectedChrIDSet.Contains(chrID))
                {
                    SelectedChrIDSet.Add(chrID);
                    --remainCount;
                    if (remainCount <= 0)
                        break;
                }
            }
        }
        if (SelectedChrIDSet.Count > 0)
        {
            mContainer["OKBtn"].Button.interactable = true;
        }
        UpdateSelectCount();
        UpdateChrList();
    }

    private void OnUnSelectAllBtn()
    {
        SelectedChrIDSet.Clear();
        mContainer["OKBtn"].Button.interactable = false;
        UpdateSelectCount();
        UpdateChrList();
    }

    /// <summary>
    /// Confirm input acts only while OK is enabled, meaning at least one character is selected.
    /// </summary>
    public override void OnConfirm()
    {
        if (mContainer["OKBtn"].Button.interactable)
        {
            OnOKBtnClick();
        }
    }

    public override void OnCancel()
    {
        if (mArg.CanCancel)
        {
            base.OnCancel();
        }
    }
}

/*
 * Lets the player choose techniques grouped by type, either one at a time or as a capped set.
 * SetArgs fills a static argument object with one ID list per type, plus the callback and the cap.
 * Show builds a tab for each type that has IDs and loads the first tab. The tab's list is sorted,
 * handed to SearchBar, filtered by name through CompareItem and drawn row by row through InitItem.
 * In multi-select, clicks collect IDs in SelectedIDList, which the second list draws through
 * InitSelectedItem; OK hands a copy to the callback and closes the panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Picker for techniques grouped by type. With MaxCount 1 a click returns the choice immediately.
/// Otherwise choices gather in a selected list and are confirmed with OK.
/// </summary>
public class PanelSelectMartialSkill : PanelBase
{
    public class UIArgs
    {
        public Dictionary<int, List<string>> SkillIDMap;
        public Action<List<string>> Callback;
        public int MaxCount;
    }

    /// <summary>
    /// Static and shared by every open; it stays null until SetArgs first runs, and Show reads it
    /// straight away, so SetArgs must come first.
    /// </summary>
    private static UIArgs Args;

    public ItemList TypeItemList;
    public ItemList SkillItemList;
    public ItemList SelectedItemList;
    SearchBar<string> SearchBar;
    /// <summary>
    /// Taken from the pool in Init and returned in UnInit. It keeps click order, and that order is
    /// the order passed to the callback.
    /// </summary>
    List<string> SelectedIDList;
    /// <summary>
    /// Set by a tab's handler just before UpdateSkillList reads it, so it always names an existing
    /// key.
    /// </summary>
    private int CurrentType;

    public static void SetArgs(List<string> skillIDList, Action<List<string>> callback, int maxCount = 1, int specificType = -1)
    {
        if (Args == null)
        {
            Args = new UIArgs();
            Args.SkillIDMap = new Dictionary<int, List<string>>();
            // Buckets exist only for types 0 to 7. An ID whose type is outside that range throws a
            // KeyNotFoundException when added.
            for (int i = 0; i < 8; i++)
            {
                Args.SkillIDMap[i] = new List<string>();
            }
        }
        else
        {
            // Later calls clear the lists in place, so keys 0 to 7 stay and no IDs carry over from
            // the previous call.
            foreach (var kvp in Args.SkillIDMap)
            {
                kvp.Value.Clear();
            }
        }

        // -1 sorts IDs into buckets by their own types, so one ID can appear under several tabs.
        // Any other value puts every ID under that one type.
        if (specificType == -1)
        {
            foreach (var skillID in skillIDList)
            {
                var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
                foreach (var type in martialInfo.TypeList)
                {
                    Args.SkillIDMap[type].Add(skillID);
                }
            }
        }
        else
        {
            // Here the IDs' own types are ignored. A specificType outside 0 to 7 throws the same
            // way as an out-of-range type.
            Args.SkillIDMap[specificType].AddRange(skillIDList);
        }

        Args.Callback = callback;
        Args.MaxCount = maxCount;
    }

    public override void Init(params object[] args)
    {
        SelectedIDList = ListPool<string>.Get();

        TypeItemList.Init();
        SelectedItemList.Init(InitSelectedItem);

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["ClearBtn"].SetButtonOnClick(OnClearBtn);

        SearchBar = new SearchBar<string>();
        SearchBar.Init(mContainer, SkillItemList, mContainer["root/SearchRoot/SearchBar"].TMP_InputField);
        SearchBar.OnInit = InitItem;
        SearchBar.Check = CompareItem;
    }

    public override void UnInit()
    {
        ListPool<string>.Recycle(SelectedIDList);
        SearchBar.UnInit();
    }

    public override void Show(params object[] args)
    {
        SearchBar.Reset();

        SelectedIDList.Clear();
        UpdateTypeList();
        UpdateSelectedList();
        // The selected list only shows when more than one pick is allowed. With MaxCount 0 or
        // less, clicks add nothing and OK stays a no-op.
        mContainer["SelectedRoot"].Active = Args.MaxCount > 1;
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        SkillItemList.SetDynamicTotalCount(0);
        SelectedItemList.SetDynamicTotalCount(0);
        SearchBar.Reset();
    }

    public void UpdateTypeList()
    {
        TypeItemList.Clear(true);
        foreach (var kvp in Args.SkillIDMap)
        {
            var type = kvp.Key;

            // Types with no IDs get no tab, so an empty bucket cannot be chosen.
            if (kvp.Value.Count == 0)
                continue;

            var container = mContainer[TypeItemList.InstantiateItem(-1)];
            MartialSkillTypeInfo typeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(type);
            container["TypeName"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(typeInfo.NameID);

            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    // Each lambda captures its own copy of type, so each tab loads its own bucket.
                    CurrentType = type;
                    UpdateSkillList();
                }
            });
        }

        if (TypeItemList.Count > 0)
        {
            // Sets the first tab without notify and then invokes its handler directly. This makes
            // the first tab load even if it was already on.
            mContainer[TypeItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[TypeItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
    }

    public void UpdateSkillList()
    {
        if (Args.SkillIDMap.TryGetValue(CurrentType, out var idList))
        {
            var basicSkillID = MartialSkillModel.Instance.GetBasicMartialSkillID(CurrentType);
            // Sorts the bucket in place: the type's basic technique first, then higher grade
            // first, then by ID.
            idList.Sort((skillID1, skillID2) =>
            {
                if (skillID1.Equals(skillID2))
                {
                    return 0;
                }
                if (skillID1.Equals(basicSkillID))
                {
                    return -1;
                }
                else if (skillID2.Equals(basicSkillID))
                {
                    return 1;
                }
                var info1 = MartialSkillModel.Instance.GetSkillInfoByID(skillID1);
                var info2 = MartialSkillModel.Instance.GetSkillInfoByID(skillID2);
                // A higher grade sorts first: grades 3 and 1 give -(3.CompareTo(1)) = -1, so grade
                // 3 comes first.
                if (info1.Grade != info2.Grade)
                {
                    return -info1.Grade.CompareTo(info2.Grade);
                }
                return info1.ID.CompareTo(info2.ID);
            });
            // The sort works on the bucket stored in Args, so the sorted order remains for later
            // opens until SetArgs refills it.
            SearchBar.SetDataList(idList);
        }
    }

    public void InitItem(int index, TransformContainer container, string skillID)
    {
        MartialSkillInfo info = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
        container["Name"].TextMeshProUGUI.text = info.GetColorName();
        container.SetButtonOnClick(() =>
        {
            // Single-select returns a one-element list and closes at once, without using
            // SelectedIDList.
            if (Args.MaxCount == 1)
            {
                var list = new List<string> { skillID };
                Args.Callback(list);
                UIManager.Instance.Close(this);
            }
            else
            {
                // Ignores clicks at the cap and duplicate IDs.
                if (SelectedIDList.Count < Args.MaxCount && !SelectedIDList.Contains(skillID))
                {
                    SelectedIDList.Add(skillID);
                    UpdateSelectedList();
                }
            }
        });
        // No character is passed, so the detail panel is not tied to anyone's requirements.
        container.ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, info, null, true);
    }

    private bool CompareItem(string skillID, string[] keywords)
    {
        var info = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
        var martialName = info.GetName();
        return martialName.ContainsAnyFilter(keywords);
    }

    private void InitSelectedItem(UnityEngine.Transform skillTrans, int skillIdx)
    {
        // Rows drawn while the panel is closed are skipped, so SelectedIDList is only read while
        // the panel is shown.
        if (!isOpen)
            return;

        TransformContainer container = mContainer[skillTrans];

        // skillIdx stays within range because the row count is always set from
        // SelectedIDList.Count in UpdateSelectedList.
        var skillID = SelectedIDList[skillIdx];
        var info = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
        container["Name"].TextMeshProUGUI.text = info.GetColorName();

        container.SetButtonOnClick(() =>
        {
            // Remove returns false if the ID is already gone, so a repeat click does not redraw
            // the list.
            if (SelectedIDList.Remove(skillID))
            {
                UpdateSelectedList();
            }
        });
    }

    private void UpdateSelectedList()
    {
        // Drops IDs that no longer resolve to a technique before the list is resized. Iterating
        // backwards keeps RemoveAt indices valid.
        for (int i = SelectedIDList.Count - 1; i >= 0; --i)
        {
            if (MartialSkillModel.Instance.GetSkillInfoByID(SelectedIDList[i]) == null)
            {
                SelectedIDList.RemoveAt(i);
            }
        }

        SelectedItemList.SetDynamicTotalCount(SelectedIDList.Count);
    }

    private void OnClearBtn()
    {
        SelectedIDList.Clear();
        UpdateSelectedList();
    }

    public void OnOKBtnClick()
    {
        // With nothing selected the panel stays open and the callback is not called.
        if (SelectedIDList.Count == 0)
            return;

        // The callback gets its own copy, because SelectedIDList is cleared on the next Show and
        // recycled in UnInit.
        var newIDList = new List<string>(SelectedIDList);
        Args.Callback(newIDList);
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        // Goes through the same empty check, so in single-select mode, where SelectedIDList stays
        // empty, confirming does nothing.
        OnOKBtnClick();
    }
}

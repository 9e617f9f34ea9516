/*
 * Pop-up that edits an item filter's grade and sub-type selections. Show copies the caller's
 * filter into a private working copy, and the toggles change only that copy. Confirm copies it
 * back, invokes the caller's callback and closes the panel, while the cancel buttons leave the
 * source filter untouched. The five grade toggles are built once in Init. Sub-type toggles are
 * rebuilt on each Show because they depend on the filter's item type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class PanelItemFilter : PanelBase
{
    /// <summary>
    /// Caller-owned filter; written only in OnConfirm.
    /// </summary>
    private ItemFilter SrcItemFilter;
    /// <summary>
    /// Created once in Init and reused; refilled from the source on every Show.
    /// </summary>
    private ItemFilter EditingItemFilter;
    private UnityEvent Callback;

    /// <summary>
    /// Parallel to SubTypeList: entry i is the sub-type ID of toggle item i. Taken from the pool in
    /// Show and returned in Hide.
    /// </summary>
    private List<int> SubTypeIDList;

    public ItemList GradeList;
    public ItemList SubTypeList;

    public Toggle AllGradeToggle;
    public Toggle AllTypeToggle;

    public override void Init(params object[] args)
    {
        GradeList.Init();
        SubTypeList.Init();
        InitGradeList();

        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
        mContainer["ResetBtn"].SetButtonOnClick(OnResetBtn);
        mContainer["Button"].SetButtonOnClick(OnCancel);
        AllGradeToggle.onValueChanged.AddListener(OnAllGradeToggle);
        AllTypeToggle.onValueChanged.AddListener(OnAllTypeToggle);

        EditingItemFilter = new ItemFilter();
    }

    public override void Show(params object[] args)
    {
        SubTypeIDList = ListPool<int>.Get();
        // Expected argument order: anchor RectTransform, the filter to edit, then the confirm
        // callback.
        RectTransform target = args[0] as RectTransform;
        SrcItemFilter = args[1] as ItemFilter;
        Callback = args[2] as UnityEvent;
        // Cloning must come before the toggle updates so the toggles reflect the caller's current
        // selection.
        EditingItemFilter.Clone(SrcItemFilter);
        UpdateGradeList();
        InitSubTypeList();
        UpdateSubTypeList();
        SetChildPositionRelativeToTarget(UIDirection.TopRight,UIDirection.TopLeft,target, 1);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        ListPool<int>.Recycle(SubTypeIDList);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Setting isOn with notification fires each grade toggle's own callback, which updates
    /// GradeSet. Those callbacks change the "all" toggle only without notify, so this handler is
    /// not re-entered.
    /// </summary>
    private void OnAllGradeToggle(bool isOn)
    {
        for(int i = 0; i < GradeList.Count; i++)
        {
            var container = mContainer[GradeList.GetItem(i)];
            container.Toggle.isOn = isOn;
        }
    }

    private void OnAllTypeToggle(bool isOn)
    {
        for (int i = 0; i < SubTypeList.Count; i++)
        {
            var container = mContainer[SubTypeList.GetItem(i)];
            container.Toggle.isOn = isOn;
        }
    }

    private void InitGradeList()
    {
        for (int i = 0; i < 5; i++)
        {
            // The loop variable is shared by every iteration of a for loop, so each closure needs
            // its own copy or all of them would see 5.
            int grade = i;
            var container = mContainer[GradeList.InstantiateItem()];
            container["Label"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("<color={0}>品级{1}</color>"
                , ItemModel.Instance.mGameData.GradeColor[i]
                , i.ToString());
            container.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    EditingItemFilter.GradeSet.Add(grade);
                    UpdateGradeAllToggle();
                }
                else
                {
                    EditingItemFilter.GradeSet.Remove(grade);
                    // Unchecking one grade clears the "all" toggle without notification, because a
                    // notified false would uncheck every grade.
                    AllGradeToggle.SetIsOnWithoutNotify(false);
                }
            });
        }
    }

    private void InitSubTypeList()
    {
        SubTypeList.Clear();
        foreach(var subTypeID in ItemModel.Instance.mGameData.SortedItemSubTypes)
        {
            int tempSubTypeID = subTypeID;
            if (ItemModel.Instance.mGameData.ItemSubTypeInfoMap.TryGetValue(subTypeID, out SubItemTypeInfo subItemTypeInfo))
            {
                // An ItemType of -1 lists every sub-type; otherwise only sub-types whose parent is
                // that type are listed. IDs with no info entry are skipped.
                if (EditingItemFilter.ItemType!=-1 && subItemTypeInfo.ParentType != EditingItemFilter.ItemType)
                {
                    continue;
                }
                SubTypeIDList.Add(subTypeID);
                var container = mContainer[SubTypeList.InstantiateItem()];
                container["Label"].TextMeshProUGUI.text = subItemTypeInfo.GetName();
                container.SetToggleOnValueChanged((bool isOn) =>
                {
                    if (isOn)
                    {
                        EditingItemFilter.SubTypeSet.Add(tempSubTypeID);
                        UpdateSubtypeAllToggle();
                    }
                    else
                    {
                        EditingItemFilter.SubTypeSet.Remove(tempSubTypeID);
                        AllTypeToggle.SetIsOnWithoutNotify(false);
                    }
                });
            }
        }
    }

    /// <summary>
    /// The "all" toggle is on only if every listed sub-type is selected, so an empty list turns it
    /// on.
    /// </summary>
    private void UpdateSubtypeAllToggle()
    {
        foreach(var subtypeID in SubTypeIDList)
        {
            if (!EditingItemFilter.SubTypeSet.Contains(subtypeID))
            {
                AllTypeToggle.SetIsOnWithoutNotify(false);
                return;
            }
        }
        AllTypeToggle.SetIsOnWithoutNotify(true);
    }

    private void UpdateGradeAllToggle()
    {
        for(int i = 0; i < 5; i++)
        {
            if (!EditingItemFilter.GradeSet.Contains(i))
            {
                AllGradeToggle.SetIsOnWithoutNotify(false);
                return;
            }
        }
        AllGradeToggle.SetIsOnWithoutNotify(true);
    }

    /// <summary>
    /// Syncs toggles to the set without notification, so their callbacks do not change GradeSet
    /// while it is being read.
    /// </summary>
    private void UpdateGradeList()
    {
        bool isAllOn = true;
        for (int i = 0; i < 5; i++)
        {
            var container = mContainer[GradeList.GetItem(i)];
            var isContains = EditingItemFilter.GradeSet.Contains(i);
            container.Toggle.SetIsOnWithoutNotify(isContains);
            if (!isContains)
            {
                isAllOn = false;
            }
        }
        AllGradeToggle.SetIsOnWithoutNotify(isAllOn);
    }

    private void UpdateSubTypeList()
    {
        bool isAllOn = true;
        for (int i = 0; i < SubTypeIDList.Count; i++)
        {
            int subTypeID = SubTypeIDList[i];
            var container = mContainer[SubTypeList.GetItem(i)];
            var isContains = EditingItemFilter.SubTypeSet.Contains(subTypeID);
            container.Toggle.SetIsOnWithoutNotify(isContains);
            if (!isContains)
            {
                isAllOn = false;
            }
        }
        AllTypeToggle.SetIsOnWithoutNotify(isAllOn);
    }

    /// <summary>
    /// Only the working copy is reset; the source filter changes only on confirm.
    /// </summary>
    private void OnResetBtn()
    {
        EditingItemFilter.Reset();
        UpdateGradeList();
        UpdateSubTypeList();
    }

    public override void OnConfirm()
    {
        SrcItemFilter.Clone(EditingItemFilter);
        Callback.Invoke();
        UIManager.Instance.Close(this);
    }
}

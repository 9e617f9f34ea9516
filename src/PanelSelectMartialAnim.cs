/*
 * Lets the user pick a martial skill animation, previewing it on the shared martial preview root
 * whose output is shown in m_PreviewImage. Show collects and sorts the IDs of skills with at least
 * one animation. UpdateAnimList flattens their animations into one row per animation, filtered by
 * skill name, and previews the first row. Selecting a row moves the checkmark and plays it; OK
 * returns the selected AvatarAnimInfo and cancel returns null. UIDataMap lives from Init to
 * UnInit, while the ID list and filtered rows are pooled per Show and Hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelSelectMartialAnim : PanelBase
{
    #region 变量

    [SerializeField]
    private RawImage m_PreviewImage;

    public ItemList mAnimItemList;
    public TMP_InputField SearchInput;

    /// <summary>
    /// Index into FilteredList; -1 while hidden, reset to 0 by every rebuild.
    /// </summary>
    private int SelectedIndex = -1;

    /// <summary>
    /// Maps a row transform's instance ID to the FilteredList index it shows, for the click handler
    /// registered once per transform.
    /// </summary>
    private Dictionary<int, int> UIDataMap;
    private List<string> MartialIDList;

    /// <summary>
    /// Each entry pairs a skill ID with one of its animations; e.g. skill A with two animations and
    /// B with one give rows A/0, A/1, B/0, and index 2 is B's animation.
    /// </summary>
    private List<KeyValuePair<string, AvatarAnimInfo>> FilteredList;

    private Action<AvatarAnimInfo> mCallback;

    #endregion

    #region 系统函数
    public override void Init(params object[] args)
    {
        UIDataMap = DictionaryPool<int, int>.Get();
        mAnimItemList.Init(InitItem);
        mContainer["PlayAnimBtn"].SetButtonOnClick(OnPlayAnimBtnClick);
        // OK goes through OnConfirm, so the button and the confirm key share one path.
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        SearchInput.onEndEdit.AddListener(value => 
        {
            if (SearchInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
                // Assigning text instead of calling SetTextWithoutNotify raises onValueChanged, so
                // the list is rebuilt without a filter.
                SearchInput.text = string.Empty;
            }
        });
        SearchInput.onValueChanged.AddListener(OnSearchInputValueChanged);


    }


    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIDataMap);
    }

    public override void Show(params object[] args)
    {
        // Cleared without notify because the lists the change handler reads are only fetched on
        // the next lines.
        SearchInput.SetTextWithoutNotify(string.Empty);
        MartialIDList = ListPool<string>.Get();
        FilteredList = ListPool<KeyValuePair<string, AvatarAnimInfo> >.Get();
        mCallback = (Action<AvatarAnimInfo>)args[0];
        
        var allMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach(var pair in allMartialInfo)
        {
            var info = pair.Value;
            if(info.AnimInfoMap != null && info.AnimInfoMap.Count > 0)
            {
                MartialIDList.Add(pair.Key);
            }
        }
        MartialIDList.Sort(SingletonMonoBehaviour<MartialSkillModel>.Instance.SortMartialList);
        // Registers this panel with the preview root under PanelID; Hide releases it with the
        // matching Dereference.
        BattleManager.Instance.MartialPreviewRoot.AddReference(PanelID, m_PreviewImage);

        UpdateAnimList();
    }

    public override void Refresh(params object[] args)
    {

    }



    public override void Hide()
    {
        SelectedIndex = -1;
        mCallback = null;
        ListPool<string>.Recycle(MartialIDList);
        ListPool<KeyValuePair<string, AvatarAnimInfo>>.Recycle(FilteredList);
        mAnimItemList.SetDynamicTotalCount(0, true);
        BattleManager.Instance.MartialPreviewRoot.Dereference(PanelID, m_PreviewImage);
    }
    #endregion

    #region 内部函数
    public void UpdateAnimList()
    {
        // The first row is preselected after every rebuild so the preview matches the checkmark.
        SelectedIndex = 0;

        FilteredList.Clear();
        foreach(var martialID in MartialIDList)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            // Filters by skill name with string.Contains, which is case-sensitive; every animation
            // of a matching skill is listed.
            if (string.IsNullOrEmpty(SearchInput.text) || skillInfo.GetName().Contains(SearchInput.text))
            {
                foreach (var pair in skillInfo.AnimInfoMap)
                {
                    FilteredList.Add(new KeyValuePair<string, AvatarAnimInfo>(skillInfo.ID, pair.Value));
                }
            }
        }

        mAnimItemList.SetDynamicTotalCount(FilteredList.Count, true);

        if (FilteredList.Count > 0)
        {
            OnPlayAnimBtnClick();
        }
    }

    void InitItem(Transform transform, int index)
    {
        if(!isOpen)
            return;

        var tfID = transform.GetInstanceID();
        var container = mContainer[transform];

        var pair = FilteredList[index];
        var animInfo = pair.Value;
        var battleInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(pair.Key);
        var str = Singleton<LocalizationManager>.Instance.Format("{0}<space=2em>{1}({2})",
                battleInfo.GetColorName(), animInfo.Name, animInfo.ID.ToString());
        container["Name"].TextMeshProUGUI.text = str;
        // The checkmark follows SelectedIndex on every bind, so recycled rows show the right
        // state.
        container["Checkmark"].Active = index == SelectedIndex;
        if (!UIDataMap.ContainsKey(tfID))
        {
            container.SetButtonOnClick(() =>
            {
                if(!UIDataMap.TryGetValue(tfID, out var id))
                    return;

                // Clicking the already selected row does nothing, so its preview is not replayed.
                if (container["Checkmark"].Active)
                    return;

                // The stored index, not the bind-time one, is used, so a recycled transform
                // selects what it shows now.
                SelectedIndex = id;
                HideAllCheckmarks();
                container["Checkmark"].Active = true;
                OnPlayAnimBtnClick();
            });
        }
        UIDataMap[tfID] = index;
    }

    void HideAllCheckmarks()
    {
        for(int index = 0; index < mAnimItemList.Count; index++)
        {
            var trans = mAnimItemList.GetItemInList(index);
            var container = mContainer[trans];
            container["Checkmark"].Active = false;
        }
    }

    void OnSearchInputValueChanged(string value)
    {
        UpdateAnimList();
    }

    void OnPlayAnimBtnClick()
    {
        // Guards an empty or out-of-range selection, e.g. after a search leaves no rows.
        if (SelectedIndex < 0 || SelectedIndex >= FilteredList.Count)
            return;

        BattleManager.Instance.MartialPreviewRoot.PlayAnim( FilteredList[SelectedIndex].Value );
    }

    public override void OnCancel()
    {
        if( mCallback != null )
        {
            mCallback.Invoke(null);
        }
        base.OnCancel();
    }

    public override void OnConfirm()
    {
        if (mCallback != null)
        {
            // An index outside FilteredList sends null, as cancel does; the panel closes whether
            // or not a callback is set.
            if(SelectedIndex != -1 && SelectedIndex < FilteredList.Count)
            {
                mCallback.Invoke( FilteredList[SelectedIndex].Value );
            }
            else
            {
                mCallback.Invoke(null);
            }
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    #endregion
}

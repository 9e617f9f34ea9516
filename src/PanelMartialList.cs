/*
 * Shows a filterable list of martial skills grouped by type, with a scope toggle that switches
 * between a caller-supplied ID list and every available skill. Callers fill the static argument
 * list through SetArgs before the panel opens, because Show reads it to work out which type
 * toggles to show. Turning a type toggle on rebuilds the pooled skill list, sorts it and hands it
 * to the search bar, which draws each row through InitItem and filters through CompareItem.
 * Clicking a row records the selection, marks it and opens the detail view. While the panel is
 * open and uncovered, Update maps W/S to moving between rows and A/D to cycling visible type
 * toggles.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelMartialList : PanelBase
{
    /// <summary>
    /// Row backgrounds alternate by index % 2, so this array needs at least two entries.
    /// </summary>
    public Color[] ItemColors;

    private ItemList mTypeList;
    private ItemList mMartialSkillList;

    /// <summary>
    /// Taken from the pool in Init and returned in UnInit. Each type toggle handler clears and
    /// refills it, and the same list is handed to the search bar.
    /// </summary>
    private List<MartialSkillInfo> CurMartialInfoList;
    /// <summary>
    /// Type value of the toggle that was last turned on; the toggle handler reads it when filtering
    /// skills by TypeList.
    /// </summary>
    private int mType;

    /// <summary>
    /// Kept apart from the rows so that a row redrawn by the search bar can restore its checkmark
    /// in InitItem.
    /// </summary>
    private string SelectedMartialID;
    private SearchBar<MartialSkillInfo> SearchBar;

    public class UIArg
    {
        public List<string> MartialIDList;
    }
    /// <summary>
    /// Static, so it is shared by every instance and outlives the panel. Show dereferences it, so
    /// SetArgs must have run before the first Show.
    /// </summary>
    static UIArg Arg;

    public MartialDetailUI MartialDetailUI;


    /// <summary>
    /// Creates the argument holder on first use, then copies the IDs into its own list with Clear
    /// and AddRange. The caller keeps ownership of its list and may reuse it afterwards.
    /// </summary>
    public static void SetArgs(List<string> martialList)
    {
        if (Arg == null)
        {
            Arg = new UIArg()
            {
                MartialIDList = new List<string>(),
            };
        }

        Arg.MartialIDList.Clear();
        Arg.MartialIDList.AddRange(martialList);
    }

    public override void Init(params object[] args)
    {
        // Matched by the Recycle call in UnInit.
        this.CurMartialInfoList = ListPool<MartialSkillInfo>.Get();

        MartialDetailUI.Init(mContainer["InfoRoot"]);


        mTypeList = mContainer["TypeToggles"].ItemList;
        mTypeList.Init();

        mMartialSkillList = mContainer["MartialSkillList"].ItemList;
        // Removed again in UnInit, so the handler is attached once per Init/UnInit pair.
        mMartialSkillList.onItemSelected += OnMartialItemSelected;

        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);

        // Creates the type toggles. This must happen before Show, which shows, hides and turns on
        // these toggles by position.
        InitTypeToggles();

        // Switching the scope re-fires the first visible type toggle so the list is rebuilt from the new
        // source. The first toggle may be hidden when only some types have sect techniques.
        mContainer["root/bg/ShowAllToggle"].SetToggleOnValueChanged((isOn) =>
        {
            if (isOn)
            {
                mContainer["root/bg/Title/Text"].TextMeshProUGUI.text = "江湖武学";
            }
            else
            {
                mContainer["root/bg/Title/Text"].TextMeshProUGUI.text = "门派武学";
            }

            if (this.mTypeList.Count > 0)
            {
                int firstIndex = 0;
                for (int i = 0; i < this.mTypeList.Count; i++)
                {
                    if (mContainer[this.mTypeList.GetItem(i)].transform.gameObject.activeSelf)
                    {
                        firstIndex = i;
                        break;
                    }
                }
                // If no toggle is active, firstIndex stays 0 and the first toggle is fired anyway.
                TransformContainer container = mContainer[this.mTypeList.GetItem(firstIndex)];
                // A toggle that is already on raises no change event. Setting it quietly and then
                // invoking onValueChanged directly makes the rebuild run in every case.
                container.Toggle.SetIsOnWithoutNotify(true);
                container.Toggle.onValueChanged.Invoke(true);
            }
        });

        this.SearchBar = new SearchBar<MartialSkillInfo>();
        this.SearchBar.Init(mContainer, this.mMartialSkillList, this.mContainer["root/bg/SearchRoot/SearchBar"].TMP_InputField);
        // Assigned after Init, and before any Show, so they are in place by the time SetDataList
        // first draws rows.
        this.SearchBar.OnInit = InitItem;
        this.SearchBar.Check = CompareItem;
    }

    public override void UnInit()
    {
        ListPool<MartialSkillInfo>.Recycle(this.CurMartialInfoList);

        mMartialSkillList.onItemSelected -= OnMartialItemSelected;

        this.SearchBar.UnInit();
    }

    /// <summary>
    /// Every open starts from the given-list scope, with the first type selected and no row
    /// selected. The scope toggle is reset without notify so that its handler does not rebuild the
    /// list before the type toggles are prepared.
    /// </summary>
    public override void Show(params object[] args)
    {
        this.mType = 0;
        this.SelectedMartialID = null;
        mMartialSkillList.Clear();
        mContainer["root/bg/Title/Text"].TextMeshProUGUI.text = "门派武学";
        mContainer["root/bg/ShowAllToggle"].Toggle.SetIsOnWithoutNotify(false);
        this.SearchBar.Reset();

        // The pooled dictionary maps a type to the number of given skills of that type, and it is
        // returned when the using block ends.
        using (DictionaryPool<int, int>.Block(out Dictionary<int, int> typeNum))
        {
            // 计算每种派系的数量
            foreach (string martialID in Arg.MartialIDList)
            {
                MartialSkillInfo martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                // A skill with several types counts once toward each of them. For example, a skill
                // with TypeList {1, 3} adds 1 to both typeNum[1] and typeNum[3].
                foreach (int type in martialInfo.TypeList)
                {
                    typeNum.TryGetValue(type, out int num);
                    typeNum[type] = num + 1;
                }
            }

            // 为派系筛选分配子控件
            ToggleGroup toggleGroup = mContainer["TypeToggles"].ToggleGroup;
            // Switch-off is allowed while every toggle is cleared. Otherwise the group would force
            // the last toggle still on back on. It is disabled again afterwards so the player
            // cannot leave every type off.
            toggleGroup.allowSwitchOff = true;

            bool isInit = false;
            for (int i = 0; i < this.mTypeList.Count; i++)
            {
                // Counts are looked up by toggle position i, and missing keys give 0, which hides
                // that toggle.
                typeNum.TryGetValue(i, out int num);

                Transform trans = this.mTypeList.GetItem(i);
                if (num > 0)
                {
                    mContainer[trans].Active = true;
                    Toggle toggle = mContainer[trans].Toggle;
                    toggle.SetIsOnWithoutNotify(false);

                    if (!isInit)
                    {
                        isInit = true;
                        // Only the first toggle whose type has skills is turned on, with notify,
                        // so its handler builds the list. If no type has any skills, no toggle
                        // turns on and the list stays cleared.
                        toggle.isOn = true;
                    }
                }
                else
                {
                    mContainer[trans].Active = false;
                }
            }

            toggleGroup.allowSwitchOff = false;
        }

        // The detail area is shown again only by ShowMartialInfo.
        mContainer["InfoRoot"].Active = false;
    }

    public override void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// Empties the pooled list but keeps it, because it is recycled only in UnInit.
    /// </summary>
    public override void Hide()
    {
        this.CurMartialInfoList.Clear();
        this.SearchBar.Reset();
    }

    public void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public void InitTypeToggles()
    {
        for (MartialSkillType m = MartialSkillType.Force; (int)m < 8; m++)
        {
            // Copied into a local variable on each loop pass so that each toggle's handler
            // captures its own type value rather than the loop variable.
            int type = (int)m;

            TransformContainer container = mContainer[mTypeList.InstantiateItem()];

            // A type with no entry in SkillTypeInfoMap gets a toggle with an empty label.
            string typeName = String.Empty;
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.SkillTypeInfoMap.TryGetValue(type, out MartialSkillTypeInfo martialTypeInfo))
            {
                typeName = Singleton<LocalizationManager>.Instance.GetText(martialTypeInfo.NameID);
            }
            container["Name"].TextMeshProUGUI.text = typeName;

            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    this.mType = type;
                    this.CurMartialInfoList.Clear();

                    // In the all-skills scope, every skill not marked Unavailable that has the
                    // type is listed. The given-list scope applies only the type check.
                    if (this.mContainer["root/bg/ShowAllToggle"].Toggle.isOn)
                    {
                        Dictionary<string, MartialSkillInfo> martialSkillList = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
                        foreach (KeyValuePair<string, MartialSkillInfo> pair in martialSkillList)
                        {
                            MartialSkillInfo martialSkillInfo = pair.Value;
                            if (martialSkillInfo.Unavailable)
                            {
                                continue;
                            }
                            if (!martialSkillInfo.TypeList.Contains(this.mType))
                            {
                                continue;
                            }

                            this.CurMartialInfoList.Add(martialSkillInfo);
                        }
                    }
                    else
                    {
                        foreach (string martialID in Arg.MartialIDList)
                        {
                            MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                            if (!martialSkillInfo.TypeList.Contains(this.mType))
                            {
                                continue;
                            }

                            this.CurMartialInfoList.Add(martialSkillInfo);
                        }
                    }

                    this.CurMartialInfoList.Sort(MartialSkillSortByGrade);
                    this.SearchBar.SetDataList(this.CurMartialInfoList);
                    // Asks the list to select the first row of the freshly sorted data.
                    mMartialSkillList.SelectItem(0);
                }
            });
        }
    }

    /// <summary>
    /// A skill matches the search when its display name contains any of the keywords.
    /// </summary>
    private bool CompareItem(MartialSkillInfo martialInfo, string[] keywords)
    {
        var martialName = martialInfo.GetName();

        return martialName.ContainsAnyFilter(keywords);
    }

    private void InitItem(int index, TransformContainer container, MartialSkillInfo martialInfo)
    {
        container.Image.color = ItemColors[index % 2];
        // The given-list scope shows whether the skill has a training-room summary. The all-skills
        // scope shows whether the skill has been collected. Only one of the two icons is ever
        // shown.
        if (!mContainer["root/bg/ShowAllToggle"].Toggle.isOn)
        {
            container["CollectIcon"].Active = false;
            container["SummaryIcon"].Active = SingletonMonoBehaviour<TrainingRoomModel>.Instance.ContainsSummary(martialInfo.ID);
        }
        else
        {
            container["SummaryIcon"].Active = false;
            container["CollectIcon"].Active = SingletonMonoBehaviour<MartialSkillModel>.Instance.HasCollectMartial(martialInfo.ID);
        }
        container["checkmark"].Image.enabled = (string.Equals(SelectedMartialID, martialInfo.ID));

        container["Name"].TextMeshProUGUI.text = martialInfo.GetColorName();
        // This handler holds the row's index and skill, so it stays correct only for the data the
        // row was last drawn with. InitItem rebinds it every time the row is redrawn.
        container.SetButtonOnClick(delegate ()
        {
            this.SelectedMartialID = martialInfo.ID;
            ShowMartialInfo(martialInfo);
            // Clears every row's checkmark before setting this one, so only one row is marked.
            HideMartialListCheckMark();
            container["checkmark"].Image.enabled = true;
            // Passes false as the second argument, unlike the call at 235.
            this.mMartialSkillList.SelectItem(index, false);
        });
    }

    private void HideMartialListCheckMark()
    {
        for (int i = 0; i < this.mMartialSkillList.Count; i++)
        {
            TransformContainer container = mContainer[mMartialSkillList.GetItemInList(i)];
            container["checkmark"].Image.enabled = false;
        }
    }

    /// <summary>
    /// Forwards list selection to the row's button, so a selection made through the list does the
    /// same work as a click. A null row is ignored.
    /// </summary>
    private void OnMartialItemSelected(int index)
    {
        Transform child = this.mMartialSkillList.GetItem(index);
        if (child != null)
        {
            mContainer[child].Button.onClick.Invoke();
        }
    }

    private void ShowMartialInfo(MartialSkillInfo martialInfo)
    {
        mContainer["InfoRoot"].Active = true; 

        // The detail view receives -1 along with the skill.
        MartialDetailUI.ShowInfo(-1, martialInfo);
    }

    /// <summary>
    /// Orders skills by ascending Grade, and by ID within a grade. For example, grades 3 and 1 put
    /// the grade-1 skill first, and two grade-2 skills are ordered by ID string comparison.
    /// </summary>
    private int MartialSkillSortByGrade(MartialSkillInfo martialInfo1, MartialSkillInfo martialInfo2)
    {
        if (martialInfo1.Grade != martialInfo2.Grade)
            return martialInfo1.Grade.CompareTo(martialInfo2.Grade);

        return martialInfo1.ID.CompareTo(martialInfo2.ID);
    }

    /// <summary>
    /// Collects only the visible type toggles, then turns on the one after the current toggle,
    /// wrapping to the first. For example, with three visible toggles and the third on, the first
    /// turns on. Setting isOn fires that toggle's handler, which rebuilds the list. If no toggle is
    /// on, nothing changes.
    /// </summary>
    private void SwitchToNextTab()
    {
        using (ListPool<Toggle>.Block(out List<Toggle> activeTypeToggles))
        {
            for (int i = 0; i < this.mTypeList.Count; i++)
            {
                var container = mContainer[this.mTypeList.GetItem(i)];
                if (container.transform.gameObject.activeSelf)
                {
                    activeTypeToggles.Add(container.Toggle);
                }
            }

            for (int i = 0; i < activeTypeToggles.Count; i++)
            {
                var toggle = activeTypeToggles[i];
                if (toggle.isOn)
                {
                    if (i == activeTypeToggles.Count - 1)
                    {
                        activeTypeToggles[0].isOn = true;
                    }
                    else
                    {
                        activeTypeToggles[i + 1].isOn = true;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mirror of SwitchToNextTab: the toggle before the current one turns on, and the first toggle
    /// wraps to the last visible one.
    /// </summary>
    private void SwitchToPreviousTab()
    {
        using (ListPool<Toggle>.Block(out List<Toggle> activeTypeToggles))
        {
            for (int i = 0; i < this.mTypeList.Count; i++)
            {
                var container = mContainer[this.mTypeList.GetItem(i)];
                if (container.transform.gameObject.activeSelf)
                {
                    activeTypeToggles.Add(container.Toggle);
                }
            }

            for (int i = 0; i < activeTypeToggles.Count; i++)
            {
                Toggle toggle = activeTypeToggles[i];
                if (toggle.isOn)
                {
                    if (i > 0)
                    {
                        activeTypeToggles[i - 1].isOn = true;
                    }
                    else
                    {
                        activeTypeToggles[activeTypeToggles.Count - 1].isOn = true;
                    }
                    break;
                }
            }
        }
    }

    private void Update()
    {

        if (!this.isOpen)
        {
            return;
        }

        if (SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out PanelBase coveredPanel))
        {
            return;
        }

        // Checked before the input-field test, so frames with no fresh key press return early.
        if (!Input.anyKeyDown)
        {
            return;
        }

        // Keeps letters typed into the search field from also moving the selection or the tab.
        if (SingletonMonoBehaviour<UIManager>.Instance.IsFocusOnInputField())
        {
            return;
        }

        // Only one of the four keys is acted on per frame, checked in the order S, W, A, D.
        if (Input.GetKeyDown(KeyCode.S))
        {
            this.mMartialSkillList.SwitchToNextItem();
        }
        else if (Input.GetKeyDown(KeyCode.W))
        {
            this.mMartialSkillList.SwitchToPreviousItem();
        }
        else if (Input.GetKeyDown(KeyCode.A))
        {
            SwitchToPreviousTab();
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            SwitchToNextTab();
        }
    }

}

/*
 * Lets the player pick martial skills, up to a cap, from the list passed to SetArgs, filtered by
 * type tabs and a search bar, and hands the chosen IDs to a callback on confirm. SetArgs must run
 * before Show, which reads the static argument, looks up the character, marks which skills it can
 * learn and enables only the tabs that have skills. Turning a tab on rebuilds the sorted list and
 * feeds it to the search bar, whose list-change event clears the selection and recounts selectable
 * rows. SelectedMap is shared by row toggles, the select-all toggle and the count display.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using TMPro;
using Custom;

public class PanelSelectMartialList : PanelBase
{
    /// <summary>
    /// Held statically between SetArgs and Show; MaxCount caps how many IDs SelectedMap may hold,
    /// and Callback receives the chosen IDs.
    /// </summary>
    public class UIArg
    {
        public List<string> MartialIDList;
        public int ChrID;
        public Action<List<string>> Callback;
        public int MaxCount;
    }

    public TextMeshProUGUI SelectedCountText;
    public ItemList TypeList;
    public ItemList MartialSkillList;
    public Color[] ItemColors;

    /// <summary>
    /// Shared by every instance and reused across calls; SetArgs refills its list in place instead
    /// of replacing the object.
    /// </summary>
    private static UIArg Arg;

    private List<MartialSkillInfo> CurMartialInfoList;
    private int Type;

    private Character Chr;
    private int CurrentSelectableCount;
    private SearchBar<MartialSkillInfo> SearchBar;
    /// <summary>
    /// Maps the instance ID of a row's transform to the skill ID that row currently shows, so a
    /// single toggle listener per reused row can find its skill.
    /// </summary>
    private Dictionary<int, string> UIDataMap;
    /// <summary>
    /// Skill IDs the character can learn, or every passed ID when no character was found; filled in
    /// Show.
    /// </summary>
    private HashSet<string> SelectableMap;
    private HashSet<string> SelectedMap;
    /// <summary>
    /// Built can't-learn tooltip per skill ID, so a row that is set up again does not rebuild it;
    /// an empty string means no unmet requirement.
    /// </summary>
    private Dictionary<string, string> m_TooltipMap;

    public static void SetArgs(int chrID, int maxCount, List<string> martialList, Action<List<string>> callback)
    {
        if (Arg == null)
        {
            Arg = new UIArg
            {
                MartialIDList = new List<string>(),
            };
        }

        // Clearing before AddRange keeps the reused list from carrying IDs over from an earlier
        // call.
        Arg.MartialIDList.Clear();
        Arg.ChrID = chrID;
        Arg.MaxCount = maxCount;
        Arg.MartialIDList.AddRange(martialList);
        Arg.Callback = callback;
    }

    public override void Init(params object[] args)
    {
        CurMartialInfoList = ListPool<MartialSkillInfo>.Get();
        UIDataMap = DictionaryPool<int, string>.Get();

        // Select-all: turning it on adds learnable skills from the current search results in order
        // until the cap is reached, so with MaxCount 3 and five learnable results only the first
        // three are added; turning it off removes every result from the selection.
        mContainer["SelectToggle"].Toggle.onValueChanged.AddListener((bool isOn) =>
        {
            var martialList = SearchBar.GetResults();
            foreach (var martial in martialList)
            {
                if (isOn)
                {
                    if (SelectedMap.Count < Arg.MaxCount)
                    {
                        if (SelectableMap.Contains(martial.ID))
                        {
                            SelectedMap.Add(martial.ID);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    SelectedMap.Remove(martial.ID);
                }
            }

            SearchBar.UpdateList(false);
            OnSelectedCountChanged();
        });

        TypeList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        // Tabs must exist before Show, which enables them and turns on the first usable one.
        InitTypeToggles();

        SearchBar = new SearchBar<MartialSkillInfo>();
        SearchBar.Init(mContainer, MartialSkillList, mContainer["root/bg/SearchRoot/SearchBar"].TMP_InputField);
        // Any list change, such as a new filter or tab, drops the whole selection and recounts how
        // many shown skills can be chosen; with no character every result counts.
        SearchBar.OnListChanged.AddListener(() =>
        {
            SelectedMap.Clear();
            CurrentSelectableCount = 0;
            var resultList = SearchBar.GetResults();

            if (Chr == null)
            {
                CurrentSelectableCount = resultList.Count;
            }
            else
            {
                foreach (var martialInfo in resultList)
                {
                    if (SelectableMap.Contains(martialInfo.ID))
                    {
                        ++CurrentSelectableCount;
                    }
                }
            }

            OnSelectedCountChanged();
        });
        // InitItem sets up each row and CompareItem decides whether a skill matches the typed
        // keywords.
        SearchBar.OnInit = InitItem;
        SearchBar.Check = CompareItem;
    }

    /// <summary>
    /// Returns the pools taken in Init; the hash sets and tooltip map are taken per Show and
    /// returned in Hide.
    /// </summary>
    public override void UnInit()
    {
        ListPool<MartialSkillInfo>.Recycle(CurMartialInfoList);
        DictionaryPool<int, string>.Recycle(UIDataMap);
        SearchBar.UnInit();
    }

    public override void Show(params object[] args)
    {
        Type = 0;
        SelectedMap = HashSetPool<string>.Get();
        SelectableMap = HashSetPool<string>.Get();
        m_TooltipMap = DictionaryPool<string, string>.Get();

        // Chr may be null, in which case every skill is selectable and no tooltips are built.
        Chr = CharacterModel.Instance.GetChrByID(Arg.ChrID);

        SearchBar.Reset();

        // typeMap counts skills per type ID across the passed list; a skill with several types
        // counts once for each of them.
        using (DictionaryPool<int, int>.Block(out var typeMap))
        {
            foreach (var martialID in Arg.MartialIDList)
            {
                var martial = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
                foreach (var type in martial.TypeList)
                {
                    typeMap.TryGetValue(type, out var count);
                    typeMap[type] = count + 1;
                }

                if (Chr == null || Chr.CanLearnMartial(martialID))
                {
                    SelectableMap.Add(martialID);
                }
            }

            // allowSwitchOff stays true while the toggles are reset, so all of them can be off at
            // once, then goes back to false so one tab always stays on.
            var toggleGroup = mContainer["TypeToggles"].ToggleGroup;
            toggleGroup.allowSwitchOff = true;
            var isOn = false;
            for (int i = 0; i < TypeList.Count; i++)
            {
                // Tab i shows type i - 1, so tab 0 is the all-types tab (-1) and stays usable even
                // with no counts; e.g. tab 3 is type 2 and is disabled if no skill has type 2.
                var type = i - 1;
                typeMap.TryGetValue(type, out var count);
                var item = TypeList.GetItem(i);
                if (type == -1 || count > 0)
                {
                    mContainer[item].Toggle.interactable = true;
                    var toggle = mContainer[item].Toggle;
                    toggle.SetIsOnWithoutNotify(false);
                    // Only the first usable tab is turned on with notification, which fires its
                    // listener and builds the list.
                    if (!isOn)
                    {
                        isOn = true;
                        toggle.isOn = true;
                    }
                }
                else
                {
                    mContainer[item].Toggle.interactable = false;
                }
            }
            toggleGroup.allowSwitchOff = false;
        }
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Returns the per-Show pools, so Show must run again before the sets are used.
        CurMartialInfoList.Clear();
        SearchBar.Reset();
        HashSetPool<string>.Recycle(SelectedMap);
        HashSetPool<string>.Recycle(SelectableMap);
        DictionaryPool<string, string>.Recycle(m_TooltipMap);
    }

    public void InitTypeToggles()
    {
        // Creates nine tabs for types -1 to 7 in order, matching the i - 1 mapping in Show; a type
        // with no entry in SkillTypeInfoMap gets a fixed text instead.
        for (int i = -1; i < 8; i++)
        {
            // The for loop variable is shared across iterations, so this copy gives each listener
            // its own type.
            int type = i;
            var container = mContainer[TypeList.InstantiateItem(-1)];
            var name = string.Empty;
            if (MartialSkillModel.Instance.mGameData.SkillTypeInfoMap.TryGetValue(type, out var typeInfo))
            {
                name = LocalizationManager.Instance.GetText(typeInfo.NameID);
            }
            else
            {
                name = LocalizationManager.Instance.GetText("113");
            }

            container["Name"].TextMeshProUGUI.text = name;

            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    // Only the on edge acts, so the old tab switching off in the group does
                    // nothing.
                    Type = type;
                    CurMartialInfoList.Clear();
                    foreach (var martialID in Arg.MartialIDList)
                    {
                        var martial = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
                        if (Type == -1 || martial.TypeList.Contains(Type))
                        {
                            CurMartialInfoList.Add(martial);
                        }
                    }
                    SelectedMap.Clear();
                    // Ascending by grade, with ID as a tiebreak so equal grades keep a fixed
                    // order.
                    CurMartialInfoList.Sort(MartialSkillSortByGrade);
                    SearchBar.SetDataList(CurMartialInfoList);
                    OnSelectedCountChanged();
                }
            });
        }
    }

    private bool CompareItem(MartialSkillInfo martialInfo, string[] keywords)
    {
        // True when the localized name contains any of the keywords.
        var name = martialInfo.GetName();
        return name.ContainsAnyFilter(keywords);
    }

    private void InitItem(int index, TransformContainer container, MartialSkillInfo martialInfo)
    {
        // Rows alternate between the first two colors by index: even rows use ItemColors[0], odd
        // rows ItemColors[1].
        container.Image.color = ItemColors[index % 2];
        var tooltip = string.Empty;

        // Built once per skill and only while a character is present; each failed gender, nature,
        // property, prerequisite skill level or knowledge level check adds one line.
        if (Chr != null && !m_TooltipMap.TryGetValue(martialInfo.ID, out tooltip))
        {
            var sb = Util.GetStringBuilder();
            if (!martialInfo.GenderFlag.IsMatchGender(Chr.GetGender()))
            {
                var genderTip = LocalizationManager.Instance.GetText(ConstText.NotMeetMartialGenderRequirement);
                sb.AppendLine(genderTip);
            }
            if (!martialInfo.NatureFlag.IsMatchNature(Chr.GetNature()))
            {
                var natureTip = LocalizationManager.Instance.GetText(ConstText.MartialNatureRequired);
                sb.AppendLine(natureTip);
            }
            if (martialInfo.PropertyRequirements!=null)
            {
                foreach (var requirement in martialInfo.PropertyRequirements)
                {
                    if (!requirement.Check(Chr))
                    {
                        var tip = LocalizationManager.Instance.FormatTextID(ConstText.MartialPropertyRequired, CharacterModel.Instance.GetPropertyName(requirement.PropertyType));
                        sb.AppendLine(tip);
                    }
                }
            }
            if (martialInfo.PrerequisiteMap != null)
            {
                if (martialInfo.PrerequisiteMap.TryGetValue("MartialLevel", out var martialPrerequisite))
                {
                    foreach (var kvp in martialPrerequisite.DataMap)
                    {
                        var martialData = Chr.GetMartialSkillDataByID(kvp.Key);
                        // A prerequisite skill the character lacks counts as below the required
                        // level.
                        if (martialData == null || martialData.Lvl < kvp.Value)
                        {
                            MartialSkillInfo info = MartialSkillModel.Instance.GetSkillInfoByID(kvp.Key);
                            // A prerequisite whose info cannot be found adds no line.
                            if (info != null)
                            {
                                var tip = LocalizationManager.Instance.FormatTextID(ConstText.MartialLevelRequired, info.GetName());
                                sb.AppendLine(tip);
                            }
                        }
                    }
                }

                if (martialInfo.PrerequisiteMap.TryGetValue("KnowledgeLevel", out var knowledgePrerequisite))
                {
                    foreach (var kvp in knowledgePrerequisite.DataMap)
                    {
                        var level = Chr.GetKnowledgeLevel(kvp.Key);
                        if (level < kvp.Value)
                        {
                            KnowledgeSkillInfo info = KnowledgeModel.Instance.GetKnowledgeInfoByID(kvp.Key);
                            if (info != null)
                            {
                                var levelTip = LocalizationManager.Instance.FormatTextID(ConstText.MartialLevelRequired, info.GetName());
                                sb.AppendLine(levelTip);
                            }
                        }
                    }
                }
            }

            tooltip = sb.ToString();
            // Cached even when empty, so learnable skills are not checked again.
            Util.RecycleStringBuiler(sb);
            m_TooltipMap[martialInfo.ID] = tooltip;
        }

        if (!string.IsNullOrEmpty(tooltip))
        {
            container["UnableToLearnIcon"].Active = true;
            container["UnableToLearnIcon"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, tooltip);
        }
        else
        {
            container["UnableToLearnIcon"].Active = false;
        }

        container["Name"].TextMeshProUGUI.text = martialInfo.GetColorName();
        container.ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, martialInfo,Chr, true);
        container.Toggle.SetIsOnWithoutNotify(SelectedMap.Contains(martialInfo.ID));
        // A row is usable if learnable and either already selected or the cap is not reached; with
        // MaxCount 2 and two picked, only those two rows stay usable.
        container.Toggle.interactable = !container["UnableToLearnIcon"].Active && (SelectedMap.Contains(martialInfo.ID) || SelectedMap.Count < Arg.MaxCount);

        // Rows are reused, so the listener is added once per row transform and reads the current
        // skill ID from UIDataMap at click time instead of capturing martialInfo.
        int instanceID = container.transform.GetInstanceID();
        if (!UIDataMap.ContainsKey(instanceID))
        {
            container.SetToggleOnValueChanged((isOn) =>
            {
                if (!UIDataMap.TryGetValue(instanceID, out var martialID))
                {
                    return;
                }
                // changed marks crossing the cap: reaching MaxCount must disable unselected rows
                // and dropping to MaxCount - 1 must enable them again; other counts need no sweep.
                var changed = false;
                if (isOn)
                {
                    if (SelectedMap.Add(martialID))
                    {
                        if (SelectedMap.Count == Arg.MaxCount)
                        {
                            changed = true;
                        }
                    }
                }
                else
                {
                    SelectedMap.Remove(martialID);
                    if (SelectedMap.Count == Arg.MaxCount - 1)
                    {
                        changed = true;
                    }
                }
                OnSelectedCountChanged();
                if (changed)
                {
                    var results = SearchBar.GetResults();
                    // Row i of the list is matched with result i; rows that do not exist are
                    // skipped.
                    for (int i = 0; i < results.Count; ++i)
                    {
                        var t = MartialSkillList.GetItem(i);
                        if (t != null)
                        {
                            // This sweep applies the same learnability and cap rule as InitItem on
                            // visible rows.
                            mContainer[t].Toggle.interactable = !mContainer[t]["UnableToLearnIcon"].Active && (SelectedMap.Contains(results[i].ID) || SelectedMap.Count < Arg.MaxCount);
                        }
                    }
                }
            });
        }

        // Written on every setup so a reused row points at the skill it now shows.
        UIDataMap[instanceID] = martialInfo.ID;
    }

    private void OnSelectedCountChanged()
    {
        // Shows on when something is selectable and the selection is full, at the cap or at every
        // selectable skill; e.g. cap 5 with 3 selectable and 3 picked shows on. Setting it without
        // notify avoids firing the bulk listener.
        mContainer["SelectToggle"].Toggle.SetIsOnWithoutNotify(CurrentSelectableCount > 0 && (SelectedMap.Count == Arg.MaxCount || SelectedMap.Count == CurrentSelectableCount));
        SelectedCountText.SetText("{0}", SelectedMap.Count);
        mContainer["OKBtn"].Button.interactable = SelectedMap.Count > 0;
    }

    private int MartialSkillSortByGrade(MartialSkillInfo martialInfo1, MartialSkillInfo martialInfo2)
    {
        if (martialInfo1.Grade != martialInfo2.Grade)
        {
            return martialInfo1.Grade.CompareTo(martialInfo2.Grade);
        }
        else
        {
            return martialInfo1.ID.CompareTo(martialInfo2.ID);
        }
    }

    /// <summary>
    /// Passes a new list of the selected IDs, in set enumeration order, to the callback and closes;
    /// with nothing selected it does nothing.
    /// </summary>
    public override void OnConfirm()
    {
        if (SelectedMap.Count > 0)
        {
            var selectList = new List<string>(SelectedMap);
            Arg.Callback(selectList);
            UIManager.Instance.Close(this);
        }
    }

    /// <summary>
    /// Collects usable tabs in order and turns on the one after the current one, wrapping from last
    /// to first, which fires that tab's listener.
    /// </summary>
    private void SwitchToNextTab()
    {
        using (ListPool<Toggle>.Block(out var togglePool))
        {
            for (int j = 0; j < TypeList.Count; j++)
            {
                var container = mContainer[TypeList.GetItem(j)];
                if (container.Toggle.interactable)
                {
                    togglePool.Add(container.Toggle);
                }
            }

            for (int index = 0; index < togglePool.Count; index++)
            {
                if (togglePool[index].isOn)
                {
                    if (index == togglePool.Count - 1)
                    {
                        togglePool[0].isOn = true;
                    }
                    else
                    {
                        togglePool[index + 1].isOn = true;
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same as SwitchToNextTab in the other direction, wrapping from the first usable tab to the
    /// last.
    /// </summary>
    private void SwitchToPreviousTab()
    {
        using (ListPool<Toggle>.Block(out var togglePool))
        {
            for (int j = 0; j < TypeList.Count; j++)
            {
                var container = mContainer[TypeList.GetItem(j)];
                if (container.Toggle.interactable)
                {
                    togglePool.Add(container.Toggle);
                }
            }

            for (int index = 0; index < togglePool.Count; index++)
            {
                if (togglePool[index].isOn)
                {
                    if (index > 0)
                    {
                        togglePool[index - 1].isOn = true;
                    }
                    else
                    {
                        togglePool[togglePool.Count - 1].isOn = true;
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// A and D step between tabs only while the panel is open, not covered and no input field has
    /// focus, so typing in the search bar does not switch tabs.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        if (!UIManager.Instance.IsCovered(this, out _))
        {
            if (Input.anyKeyDown && !UIManager.Instance.IsFocusOnInputField())
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    SwitchToPreviousTab();
                }
                else if (Input.GetKeyDown(KeyCode.D))
                {
                    SwitchToNextTab();
                }
            }
        }
    }
}

/*
 * Lets the player pick a starting background setting for a character. On Show it gathers every
 * CharacterSetting from the first setting map that has a nonzero weight, the Begining usage and a
 * compatible gender flag, and groups them by ModID. The left list shows the mod groups and the
 * right list shows the chosen group's settings. Choosing a mod row rebuilds the right list through
 * ShowStoryList, which also applies the search keyword, and typing in the search box reruns it
 * after a short delay. OK passes the selected setting ID to the callback given to Show and closes
 * the panel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom;
using Custom.Distribution;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class PanelSelectBackStory : PanelBase
{
    /// <summary>
    /// One mod's settings. Items is built from Settings after Settings is sorted, so both lists
    /// hold the same settings in the same order.
    /// </summary>
    private class ModGroup
    {
        public ulong ModID;
        public string Name;
        public readonly List<CharacterSetting> Settings = new List<CharacterSetting>();
        public readonly List<StoryItem> Items = new List<StoryItem>();
    }

    /// <summary>
    /// A setting paired with its display description, which is computed once per Show so that
    /// search matches the text the row shows.
    /// </summary>
    private class StoryItem
    {
        public CharacterSetting Setting;

        public string Desc;
    }

    private static class UIs
    {
        public const string ModName = "ModName";

        public const string Name = "Name";

        public const string Desc = "Desc";

        public const string OKBtn = "OKBtn";

        public const string CancelBtn = "CancelBtn";
    }

    /// <summary>
    /// Debounce delay in seconds between the last search keystroke and the refilter.
    /// </summary>
    private const float SearchRefreshDelay = 0.15f;

    /// <summary>
    /// Display name that GetModName returns for ModID 0.
    /// </summary>
    public const string VanillaModName = "原版";

    [SerializeField]
    private DynamicItemList m_modList;

    [SerializeField]
    private DynamicItemList m_storyList;

    [SerializeField]
    private TMPro.TMP_InputField m_searchInput;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_selectedText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_selectedModName;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_itemCountText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_modItemCountText;

    private Action<string> m_callback;

    private Character m_character;

    /// <summary>
    /// Setting ID passed to Show, used only to preselect its group and its row.
    /// </summary>
    private string m_currentSettingID;

    /// <summary>
    /// Row currently chosen and the value given to the callback on OK; it is null when the filtered
    /// list is empty.
    /// </summary>
    private string m_selectedSettingID;

    /// <summary>
    /// Group whose settings fill the story list; it stays null until ShowModList finds at least one
    /// group.
    /// </summary>
    private ModGroup m_selectedModGroup;

    private readonly List<ModGroup> m_modGroups = new List<ModGroup>();

    /// <summary>
    /// Filtered subset of the selected group's items and the data source of the story list; each
    /// ShowStoryList refills it in place.
    /// </summary>
    private readonly List<StoryItem> m_storyItems = new List<StoryItem>();

    public override void Init(params object[] args)
    {
        // Instantiate callbacks bind handlers once per pooled row, while update callbacks repaint
        // a row whenever it is reused for another index.
        m_modList.Init(DynamicItemList.UIDataType.Generic, OnModItemUpdate);
        m_modList.onDynamicItemInstantiate = (UnityAction<Transform>)Delegate.Combine(m_modList.onDynamicItemInstantiate, new UnityAction<Transform>(OnModItemInstantiate));
        m_storyList.Init(DynamicItemList.UIDataType.Generic, OnStoryItemUpdate);
        m_storyList.onDynamicItemInstantiate = (UnityAction<Transform>)Delegate.Combine(m_storyList.onDynamicItemInstantiate, new UnityAction<Transform>(OnStoryItemInstantiate));
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancelBtn);
        if (m_searchInput != null)
        {
            m_searchInput.onValueChanged.AddListener(OnSearchInputValueChanged);
            m_searchInput.onEndEdit.AddListener(delegate (string value)
            {
                // The flag is cleared only when editing ended by cancelling, not on submit or loss
                // of focus.
                if (m_searchInput.wasCanceled)
                {
                    GameTempValue.CanCancel = false;
                }
            });
            mContainer["CancelSearchBtn"].SetButtonOnClick(OnCancelSearchBtn);
        }
    }

    public override void Show(params object[] args)
    {
        // Arguments are optional and positional: setting ID, character, callback. A missing or
        // wrongly typed one becomes null.
        m_currentSettingID = ((args != null && args.Length != 0) ? (args[0] as string) : (null));
        m_character = ((args != null && args.Length > 1) ? (args[1] as Character) : (null));
        m_callback = ((args != null && args.Length > 2) ? (args[2] as Action<string>) : (null));
        if (m_searchInput != null)
        {
            // Cleared without notify so that no delayed filter is scheduled before the lists are
            // built.
            m_searchInput.SetTextWithoutNotify(string.Empty);
            UpdateSearchUI();
        }

        ShowModList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // ApplySearchFilter is found by name, so a pending delayed filter must be cancelled here
        // or it would rebuild the story list after the panel is hidden.
        CancelInvoke("ApplySearchFilter");
        m_modList.ClearList();
        m_storyList.ClearList();
    }

    public override void UnInit()
    {
        CancelInvoke("ApplySearchFilter");
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }

    public override void OnCancel()
    {
        OnCancelBtn();
    }

    private void ShowModList()
    {
        // Selection state is reset before rebuilding; ShowStoryList sets it again once a group is
        // chosen.
        m_selectedSettingID = null;
        m_selectedModGroup = null;
        string playerName = null;
        string genderText = null;
        // A value of 0 means there is no character and disables gender filtering; otherwise Gender
        // 0 maps to flag 1 and any other gender to 2.
        int genderFlag = 0;
        if (m_character != null)
        {
            playerName = m_character.GetName();
            GenderTypeInfo genderTypeInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(m_character.Gender);
            genderText = Singleton<LocalizationManager>.Instance.GetText(genderTypeInfo.PersonID);
            genderFlag = ((m_character.Gender == 0) ? 1 : 2);
        }

        m_modGroups.Clear();
        Dictionary<string, CharacterSetting> dictionary = SingletonMonoBehaviour<CharacterModel>.Instance.mChrSettingMaps[0];
        if (dictionary != null)
        {
            using (DictionaryPool<ulong, ModGroup>.Block(out var pool))
            {
                foreach (KeyValuePair<string, CharacterSetting> item in dictionary)
                {
                    CharacterSetting value = item.Value;
                    // Settings with zero weight or without the Begining usage are never offered.
                    if (value.Weight == 0 || !value.HasUsage(ChrSettingUsage.Begining))
                    {
                        continue;
                    }

                    // A setting with GenderFlag 0 fits anyone. For example, a character of Gender
                    // 0 (flag 1) skips settings whose flag is 2.
                    if (value.GenderFlag != 0 && genderFlag != 0 && value.GenderFlag != genderFlag)
                    {
                        continue;
                    }

                    // The pooled dictionary maps each ModID to its group, so each mod gets a
                    // single group; m_modGroups keeps the groups in the order they are found until
                    // the sort below.
                    if (!pool.TryGetValue(value.ModID, out var value2))
                    {
                        value2 = new ModGroup
                        {
                            ModID = value.ModID,
                            Name = GetModName(value.ModID)
                        };
                        pool.Add(value.ModID, value2);
                        m_modGroups.Add(value2);
                    }

                    value2.Settings.Add(value);
                }
            }
        }

        // Items are built after Settings is sorted, so list order follows the numeric ID comparer;
        // the descriptions get the player name and gender text filled in here.
        foreach (ModGroup modGroup in m_modGroups)
        {
            modGroup.Settings.Sort(ComparisonSetting);
            foreach (CharacterSetting setting in modGroup.Settings)
            {
                modGroup.Items.Add(new StoryItem
                {
                    Setting = setting,
                    Desc = GetDisplayDesc(setting, playerName, genderText)
                });
            }
        }

        // Groups are ordered by ModID, so ModID 0, when present, is first.
        m_modGroups.Sort((ModGroup group1, ModGroup group2) => group1.ModID.CompareTo(group2.ModID));
        m_modList.SetDataList(m_modGroups);
        m_modList.UpdateList(resetPos: true);
        // The starting group is the one holding m_currentSettingID, else the first group; with no
        // groups the story list is left as it was.
        ModGroup modGroup2 = null;
        if (!string.IsNullOrEmpty(m_currentSettingID))
        {
            foreach (ModGroup modGroup3 in m_modGroups)
            {
                foreach (CharacterSetting setting2 in modGroup3.Settings)
                {
                    if (setting2.ID == m_currentSettingID)
                    {
                        modGroup2 = modGroup3;
                        break;
                    }
                }

                if (modGroup2 != null)
                {
                    break;
                }
            }
        }

        if (modGroup2 == null && m_modGroups.Count > 0)
        {
            modGroup2 = m_modGroups[0];
        }

        if (modGroup2 != null)
        {
            // Passing m_currentSettingID makes ShowStoryList select that row if it survives the
            // search filter.
            ShowStoryList(modGroup2, m_currentSettingID);
            m_modList.LookatByIdx(m_modGroups.IndexOf(modGroup2));
        }

        // This counts mod groups, not settings.
        m_modItemCountText.text = Singleton<LocalizationManager>.Instance.Format("共计 {0} 项", m_modList.DataCount);
    }

    /// <summary>
    /// Fills the story list with the group's items that match the current keyword and picks a row:
    /// preferSettingID when it is in the filtered result, else the first row, else none. For
    /// example, if a search hides the chosen setting, the first match becomes selected.
    /// </summary>
    private void ShowStoryList(ModGroup group, string preferSettingID)
    {
        m_selectedModGroup = group;
        m_selectedSettingID = null;
        string searchKeyword = GetSearchKeyword();
        m_storyItems.Clear();
        foreach (StoryItem item in group.Items)
        {
            if (IsMatch(item, searchKeyword))
            {
                m_storyItems.Add(item);
            }
        }

        m_storyList.SetDataList(m_storyItems);
        // resetPos false keeps the scroll position while the filter changes.
        m_storyList.UpdateList(resetPos: false);
        int num = -1;
        if (!string.IsNullOrEmpty(preferSettingID))
        {
            for (int i = 0; i < m_storyItems.Count; i++)
            {
                if (m_storyItems[i].Setting.ID == preferSettingID)
                {
                    num = i;
                    break;
                }
            }
        }

        if (num < 0 && m_storyItems.Count > 0)
        {
            num = 0;
        }

        if (num >= 0)
        {
            m_selectedSettingID = m_storyItems[num].Setting.ID;
            m_storyList.LookatByIdx(num);
        }

        UpdateSelectedText();
        UpdateStatsText();
    }

    /// <summary>
    /// Runs once per pooled row, so handlers look up the row's current data through its transform
    /// instead of capturing a group.
    /// </summary>
    private void OnModItemInstantiate(Transform transform)
    {
        TransformContainer transformContainer = mContainer[transform];
        transformContainer.SetToggleOnValueChanged(delegate (bool isOn)
        {
            // Clicking the mod that is already selected does nothing, so the filtered list and the
            // selection stay as they are.
            if (isOn && m_modList.TryGetData(transform, out ModGroup data) && data.ModID != m_selectedModGroup.ModID)
            {
                ShowStoryList(data, m_selectedSettingID);
            }
        });
        // The tooltip shows the mod's name.
        Func<PanelBase> OpenPanel = () => {
            if (m_modList.TryGetData(transform, out ModGroup data))
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, data.Name);
            return null;
        };
        transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, OpenPanel);
    }

    /// <summary>
    /// Selecting a row only records its ID and updates the label; the list is not rebuilt.
    /// </summary>
    private void OnStoryItemInstantiate(Transform transform)
    {
        TransformContainer transformContainer = mContainer[transform];
        transformContainer.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn && m_storyList.TryGetData(transform, out StoryItem data))
            {
                m_selectedSettingID = data.Setting.ID;
                UpdateSelectedText();
            }
        });
        // The detail panel receives the character, which may be null, and the setting.
        Func<PanelBase> OpenPanel = () => {
            if (m_storyList.TryGetData(transform, out StoryItem data))
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ChrSettingInfo, m_character, data.Setting);
            return null;
        };
        transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ChrSettingInfo, OpenPanel);
    }

    private void OnModItemUpdate(Transform transform, int index)
    {
        if (!m_modList.TryGetData(index, out ModGroup data))
        {
            return;
        }

        TransformContainer transformContainer = mContainer[transform];
        transformContainer["ModName"].TextMeshProUGUI.text = data.Name;
        // The toggle is set without notify so that repainting a row cannot trigger ShowStoryList.
        transformContainer.Toggle.SetIsOnWithoutNotify(m_selectedModGroup == data);
    }

    private void OnStoryItemUpdate(Transform transform, int index)
    {
        if (!m_storyList.TryGetData(index, out StoryItem data))
        {
            return;
        }

        TransformContainer transformContainer = mContainer[transform];
        transformContainer["Name"].TextMeshProUGUI.text = data.Setting.Name;
        transformContainer["Desc"].TextMeshProUGUI.text = data.Desc;
        // The row toggle mirrors m_selectedSettingID, so a recycled row shows the correct state.
        transformContainer.Toggle.SetIsOnWithoutNotify(data.Setting.ID == m_selectedSettingID);
    }

    /// <summary>
    /// Orders settings by ID through Util.numericComparer.
    /// </summary>
    private static int ComparisonSetting(CharacterSetting setting1, CharacterSetting setting2)
    {
        return Util.numericComparer.Compare(setting1.ID, setting2.ID);
    }

    /// <summary>
    /// A ModID with no ModInfo falls back to the localized Unknown text.
    /// </summary>
    private static string GetModName(ulong modID)
    {
        if (modID == 0L)
        {
            return VanillaModName;
        }

        ModInfo modInfo = ModManager.GetModInfo(modID);
        return (modInfo == null) ? Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown) : modInfo.GetName();
    }

    /// <summary>
    /// PLAYER and IT placeholders are replaced only when a character was passed; without one, the
    /// raw description is kept. The builder comes from Util's pool and goes back to it, so the
    /// string is taken before the builder is recycled.
    /// </summary>
    private static string GetDisplayDesc(CharacterSetting setting, string playerName, string itPronoun)
    {
        StringBuilder stringBuilder = Util.GetStringBuilder();
        stringBuilder.Append(setting.GetDesc());
        if (playerName != null)
        {
            stringBuilder.ReplaceParam("PLAYER", playerName);
            stringBuilder.ReplaceParam("IT", itPronoun);
        }

        string result = stringBuilder.ToString();
        Util.RecycleStringBuiler(stringBuilder);
        return result;
    }

    /// <summary>
    /// Looks up the selected ID as a Family setting; when nothing is found, the label is emptied.
    /// </summary>
    private void UpdateSelectedText()
    {
        CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(ChrSettingType.Family, m_selectedSettingID);
        if (chrSetting != null)
        {
            m_selectedText.text = chrSetting.Name;
        }
        else
        {
            m_selectedText.text = string.Empty;
        }
    }

    private void OnSearchInputValueChanged(string value)
    {
        // Ignored while no group is selected, because there is nothing to filter.
        if (m_selectedModGroup != null)
        {
            ScheduleSearchFilter();
            UpdateSearchUI();
        }
    }

    private void OnCancelSearchBtn()
    {
        // Clearing the search applies at once instead of waiting for the delay.
        m_searchInput.SetTextWithoutNotify(string.Empty);
        CancelInvoke("ApplySearchFilter");
        ApplySearchFilter();
        UpdateSearchUI();
    }

    /// <summary>
    /// Restarting the timer on each keystroke means only the last change within 0.15 s rebuilds the
    /// list. Invoke and CancelInvoke find ApplySearchFilter by its name string, so renaming that
    /// method breaks them without a compile error.
    /// </summary>
    private void ScheduleSearchFilter()
    {
        CancelInvoke("ApplySearchFilter");
        Invoke("ApplySearchFilter", 0.15f);
    }

    /// <summary>
    /// Keeps the current selection if it still matches.
    /// </summary>
    private void ApplySearchFilter()
    {
        if (m_selectedModGroup != null)
        {
            ShowStoryList(m_selectedModGroup, m_selectedSettingID);
        }
    }

    private void UpdateSearchUI()
    {
        // The search icon shows while the box is empty and the clear button shows while it has
        // text.
        mContainer["SearchIcon"].Active = string.IsNullOrEmpty(m_searchInput.text);
        mContainer["CancelSearchBtn"].Active = !string.IsNullOrEmpty(m_searchInput.text);
    }

    private void UpdateStatsText()
    {
        m_selectedModName.text = m_selectedModGroup.Name;
        // The label switches to the match-count form whenever the box holds any text.
        if (m_searchInput != null && m_searchInput.text.Length > 0)
        {
            m_itemCountText.text = Singleton<LocalizationManager>.Instance.Format("匹配 {0} 项", m_storyList.DataCount);
        }
        else
        {
            m_itemCountText.text = Singleton<LocalizationManager>.Instance.Format("共计 {0} 项", m_storyList.DataCount);
        }
    }

    /// <summary>
    /// Returns null when there is no input box or the text is empty, otherwise the trimmed text.
    /// Whitespace-only input becomes an empty string, which IsMatch treats as matching everything.
    /// </summary>
    private string GetSearchKeyword()
    {
        if (m_searchInput == null)
        {
            return null;
        }

        string text = m_searchInput.text;
        return (string.IsNullOrEmpty(text)) ? null : text.Trim();
    }

    /// <summary>
    /// Case-insensitive substring search on the setting name, then on the filled-in description.
    /// For example, the keyword "tom" matches the name "Tomas".
    /// </summary>
    private static bool IsMatch(StoryItem item, string keyword)
    {
        if (string.IsNullOrEmpty(keyword))
        {
            return true;
        }

        if (!string.IsNullOrEmpty(item.Setting.Name) && item.Setting.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        return !string.IsNullOrEmpty(item.Desc) && item.Desc.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private void OnOKBtn()
    {
        // With nothing selected the panel still closes, but without calling back.
        if (!string.IsNullOrEmpty(m_selectedSettingID))
        {
            m_callback?.Invoke(m_selectedSettingID);
        }

        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnCancelBtn()
    {
        // Closes without calling back.
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}

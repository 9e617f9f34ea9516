/*
 * Runs the new-game screen, where the player shapes five starting characters, names the school and
 * picks a difficulty, then turns those choices into live game state. Init wires every widget once,
 * and Show rolls the five characters into parallel per-slot lists (ChrDatas, ChrImageSets,
 * SurnameList, PersonalNameList, RemainPoints) that share one slot index. Selecting a slot stores
 * it in ChrIndex, and every Update* method then redraws from ChrDatas[ChrIndex], so a character
 * must be selected before any handler that reads it can run. Slot 0 is the leader and draws on
 * LeaderPointsSet; the other four draw on DisciplePointsSet. Confirming runs StartGame, which
 * registers the characters, equips them, links them socially, records the archive header and opens
 * the prologue.
 */
using Custom;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// A panel driven through the PanelBase lifecycle overrides (Init, Show, Hide, UnInit) plus Unity's
/// per-frame Update for keyboard navigation.
/// </summary>
public class PanelCreateSchool : PanelBase
{
    public InputField  mSurnameInputField;
    public InputField  mPersonalNameInputField;
    public InputField  mSchoolNameInputField;
    public ItemList    NatureList;
    public ItemList    CharacterList;
    public ItemList    CharacteristicList;
    public ItemList    PropertyList;
    public ItemList    LevelList;
    [SerializeField]
    private DynamicItemList m_skillList;
    /// <summary>
    /// MaleToggle maps to Gender 0 and FemaleToggle to Gender 1; UpdateChrInfo sets them without
    /// notify so that just viewing a character does not regenerate its names.
    /// </summary>
    public Toggle      MaleToggle;
    public Toggle      FemaleToggle;
    /// <summary>
    /// The on and off colours are applied only to the difficulty items' icons, in
    /// InitDifficultyList.
    /// </summary>
    [SerializeField]
    private Color      m_ToggleOnColor;
    [SerializeField]
    private Color      m_ToggleOffColor;
    [SerializeField]
    private Transform  m_ImageItemRoot;
    [SerializeField]
    private TextMeshProUGUI m_RemainPointText;
    
    /// <summary>
    /// The per-slot lists here are filled in step by Show, one entry per slot, so the same index
    /// addresses the same character in each of them.
    /// </summary>
    private List<CharacterImageSet> ChrImageSets    = new List<CharacterImageSet>();
	/// <summary>
	/// Stays -1 until the first slot toggle fires; Show turns slot 0 on, which sets it to 0 before
	/// any other handler can index with it.
	/// </summary>
	private int                     ChrIndex       = -1;
	private List<Character>         ChrDatas       = new List<Character>();
	private List<string>            SurnameList    = new List<string>();
	private List<string>            PersonalNameList = new List<string>();
    /// <summary>
    /// Unspent talent points per slot; a positive value in any slot makes OnConfirmBtn ask before
    /// starting.
    /// </summary>
    private List<int>               RemainPoints   = new List<int>();

    /// <summary>
    /// Keyed by the instance ID of each property row's transform, so UpdateProperty can reach the
    /// row's UIPropertyItem from PropertyList.GetItem(i).
    /// </summary>
    private Dictionary<int, UIPropertyItem> UIPropertyItemMap = new Dictionary<int, UIPropertyItem>();
    /// <summary>
    /// Knowledge level offsets from the selected character's family setting; UpdateSkill fills it
    /// and OnSkillItemUpdate reads it while the list redraws.
    /// </summary>
    private Dictionary<string, int> m_knowledgeValueMap = new Dictionary<string, int>();
    private TransformContainer SettingContainer;
    /// <summary>
    /// Created at the end of Init and disposed in UnInit; every portrait refresh goes through it.
    /// </summary>
    private CharacterImageItem mCharacterImageItem;

    #region 界面方法
    /// <summary>
    /// Builds the static parts of the panel once: the nature, property and difficulty rows, the
    /// button and input listeners, and the portrait. Every listener reads ChrDatas[ChrIndex] when
    /// it fires, so none of them can be used before Show has made characters and a slot is
    /// selected.
    /// </summary>
    public override void Init(params object[] args)
    {
        SettingContainer = mContainer["Setting"];
        CharacterList.Init();
        CharacteristicList.Init();
        NatureList.Init();
        // Lets the nature group have no toggle on while its items are built; Show sets this back
        // to false after a character is selected, so a nature always stays chosen from then on.
        mContainer[NatureList.transform].ToggleGroup.allowSwitchOff = true;
        for (int i = (int)ChrNature.Frank; i < 5; ++i)
        {
            // The loop variable is copied so each closure keeps its own nature value and not the
            // loop's final one.
            int index = i;
            TransformContainer container = mContainer[NatureList.InstantiateItem()];
            // Only the switch-on event writes the nature, so the toggle being turned off when
            // another nature is picked does not overwrite it.
            container.SetToggleOnValueChanged((bool isOn) => {
                if (isOn)
                {
                    ChrDatas[ChrIndex].Nature = index;
                }
            });
            CharacterNature    info = CharacterModel.Instance.GetCharacterNature(index);
            // Colour tags are removed from the localized name before it is shown on the toggle;
            // the description goes to the tooltip unchanged.
            string textContent = TextFormater.StripColorTags(LocalizationManager.Instance.GetText(info.NameID));
            container["Text"].TextMeshProUGUI.text = textContent;
            container["icon"].Image.sprite = Util.GetSprite(info.Icon);
            container["icon"].Image.color = info.IconColor;
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, new object[]{LocalizationManager.Instance.GetText(info.DescID)});
        }

        mContainer["RandomBtn"].SetButtonOnClick(OnRandomBtn);
        mContainer["SelectBackStoryBtn"].SetButtonOnClick(OnSelectBackStoryBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirmBtn);

        // On end of edit, an empty surname is replaced with a generated one, and so is a surname
        // that the filter matches, alone or joined with the current personal name; otherwise the
        // typed text is kept. Every branch ends in SetSurname, so the stored list, the character's
        // Name and the slot label stay in step.
        mSurnameInputField.onEndEdit.AddListener((string value) => {
            if (value.Length == 0)
            {
                mSurnameInputField.text = LocalizationManager.Instance.GenerateSurname();
                SetSurname(ChrIndex, mSurnameInputField.text);
            }
            else
            {
                string filteredText;
                // The joined check catches text that only matches once both halves are put
                // together; the filtered output is not used.
                if (TextFilterManager.ApplyFilter(value, out filteredText) || TextFilterManager.ApplyFilter(value + mPersonalNameInputField.text, out filteredText))
                {
                    mSurnameInputField.text = LocalizationManager.Instance.GenerateSurname();
                    SetSurname(ChrIndex, mSurnameInputField.text);
                }
                else
                {
                    SetSurname(ChrIndex, value);
                }
            }
        });
        // Works the same way as the surname listener, except that replacements are generated for
        // the selected character's gender and the joined check puts the surname first.
        mPersonalNameInputField.onEndEdit.AddListener((string value) => {
            Character chrData = ChrDatas[ChrIndex];
            if (value.Length == 0)
            {
                mPersonalNameInputField.text = LocalizationManager.Instance.GeneratePersonalName(chrData.Gender);
                SetPersonalName(ChrIndex, mPersonalNameInputField.text);
            }
            else
            {
                string filteredText;
                if (TextFilterManager.ApplyFilter(value, out filteredText) || TextFilterManager.ApplyFilter(mSurnameInputField.text + value, out filteredText))
                {
                    mPersonalNameInputField.text = LocalizationManager.Instance.GeneratePersonalName(chrData.Gender);
                    SetPersonalName(ChrIndex, mPersonalNameInputField.text);
                }
                else
                {
                    SetPersonalName(ChrIndex, value);
                }
            }
        });
        // Switching to male regenerates both name parts and rolls a new random portrait set for
        // the new gender. The Gender != 0 guard makes a repeat on-event a no-op.
        MaleToggle.onValueChanged.AddListener((bool isOn) => {
            if (isOn)
            {
                Character chrData = ChrDatas[ChrIndex];
                if (chrData.Gender != 0)
                {
                    chrData.Gender = 0;
                    SurnameList[ChrIndex] = LocalizationManager.Instance.GenerateSurname();
                    PersonalNameList[ChrIndex] = LocalizationManager.Instance.GeneratePersonalName(chrData.Gender);
                    mSurnameInputField.text = SurnameList[ChrIndex];
                    mPersonalNameInputField.text = PersonalNameList[ChrIndex];

                    string fullName = SurnameList[ChrIndex] + PersonalNameList[ChrIndex];
                    mContainer[CharacterList.GetItem(ChrIndex)]["Name"].TextMeshProUGUI.text = fullName;
                    chrData.Name = fullName;
                    ChrImageSets[ChrIndex] = CharacterImageSet.GetRandom(chrData.Gender);
                    ItemData head;
                    chrData.TryGetEquipItem(1, out head);
                    // The item in equip slot 1 (null if that slot is empty) is passed to the
                    // portrait together with the age.
                    mCharacterImageItem.SetCharacterImageSet(ChrImageSets[ChrIndex], head?.InfoID, chrData.GetRealAge(), true);

                    // When the current family setting's GenderFlag is 2 after switching to male, a
                    // new setting is rolled, characteristics are rerolled and skills and
                    // properties are redrawn; the description is refreshed in every case because
                    // the name changed.
                    CharacterSetting chrSetting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
                    if (chrSetting.GenderFlag == 2)
                    {
                        RandomChrSetting();
                        RandomCharacteristic();
                        UpdateCharacteristic();
                        UpdateSkill();
                        UpdateProperty();
                    }
                    UpdateChrSettingDesc();
                }
            }
        });
        // Mirrors the male listener with Gender 1, and rerolls the family setting when GenderFlag
        // is 1.
        FemaleToggle.onValueChanged.AddListener((bool isOn) => {
            if (isOn)
            {
                Character chrData = ChrDatas[ChrIndex];
                if (chrData.Gender != 1)
                {
                    chrData.Gender = 1;
                    SurnameList[ChrIndex] = LocalizationManager.Instance.GenerateSurname();
                    PersonalNameList[ChrIndex] = LocalizationManager.Instance.GeneratePersonalName(chrData.Gender);
                    mSurnameInputField.text = SurnameList[ChrIndex];
                    mPersonalNameInputField.text = PersonalNameList[ChrIndex];

                    string fullName = SurnameList[ChrIndex] + PersonalNameList[ChrIndex];
                    mContainer[CharacterList.GetItem(ChrIndex)]["Name"].TextMeshProUGUI.text = fullName;
                    chrData.Name = fullName;
                    ChrImageSets[ChrIndex] = CharacterImageSet.GetRandom(chrData.Gender);
                    ItemData head;
                    chrData.TryGetEquipItem(1, out head);
                    mCharacterImageItem.SetCharacterImageSet(ChrImageSets[ChrIndex], head?.InfoID, chrData.GetRealAge(), true);

                    CharacterSetting chrSetting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
                    if (chrSetting.GenderFlag == 1)
                    {
                        RandomChrSetting();
                        RandomCharacteristic();
                        UpdateCharacteristic();
                        UpdateSkill();
                        UpdateProperty();
                    }

                    UpdateChrSettingDesc();
                }
            }
        });

        // Sets the SchoolNameExist marker when an existing family alliance already has exactly
        // this name (ordinal, case-sensitive compare). If the filter matches, the field is reset
        // to the default name literal, but the marker still reflects the text as it was before
        // that reset.
        mSchoolNameInputField.onEndEdit.AddListener((string value) => {
            bool exist = false;
            foreach (var allianceInfo in AllianceModel.Instance.GetAllAllianceInfo().Values)
            {
                if (allianceInfo.IsFamily)
                {
                    string name = allianceInfo.GetName();
                    if (string.Equals(name, value))
                    {
                        exist = true;
                        break;
                    }
                }
            }
            string filteredText;
            if (TextFilterManager.ApplyFilter(mSchoolNameInputField.text, out filteredText))
                mSchoolNameInputField.text = "云门";
            // OnConfirmBtn reads this marker's Active state, so a name that is already taken
            // blocks the start.
            mContainer["SchoolNameExist"].Active = exist;
        });

        // The skill list is virtualized: it calls OnSkillItemUpdate for each visible entry and
        // holds the school knowledge ID strings as its data.
        m_skillList.Init(DynamicItemList.UIDataType.String, OnSkillItemUpdate);
        m_skillList.SetDataList(KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList);

        PropertyList.Init();
        // One row per talent property, in TalentPropertyList order; UpdateProperty(int) and
        // UpdatePropertyButton rely on the row index matching that list index.
        for (int i = 0; i < CharacterModel.Instance.mGameData.TalentPropertyList.Count; ++i)
        {
            int index = i;
            CharacterPropertyType type = CharacterModel.Instance.mGameData.TalentPropertyList[i];
            TransformContainer container = mContainer[PropertyList.InstantiateItem()];
            CharacterProperty info = CharacterModel.Instance.GetPropertyInfo(type);
            UIPropertyItem uiItem = container["propertyTooltip"].GetComponent<UIPropertyItem>();
            // Registers the row's tooltip component under the row transform's instance ID for
            // later lookup.
            UIPropertyItemMap[container.transform.GetInstanceID()] = uiItem;
            uiItem.ChrProperty = type;
            uiItem.ChrID = -1;
            uiItem.InitFixedPositionPanel(PanelEnum.PropertyDetail);
            container["Name"].TextMeshProUGUI.text = info.GetName();
            // Minus starts disabled; UpdatePropertyButton later enables it only when the value is
            // above the point set's Min.
            container["MinusBtn"].Button.interactable = false;
            // Neither handler checks limits itself; they rely on UpdatePropertyButton disabling
            // the buttons at Min, at Max or when no points remain. Each click moves one point
            // between the stat and RemainPoints, redraws that row and the counter, then recomputes
            // which buttons are enabled.
            container["MinusBtn"].SetButtonOnClick(() => {
                Character chrData = ChrDatas[ChrIndex];
                int oldValue = chrData.GetCurrentValue(type);
                chrData.SetStatRawValue(type, oldValue - 1);
                ++RemainPoints[ChrIndex];
                m_RemainPointText.SetText("{0}", RemainPoints[ChrIndex]);
                UpdateProperty(index);
                UpdatePropertyButton();
            });
            container["AddBtn"].SetButtonOnClick(() => {
                Character chrData = ChrDatas[ChrIndex];
                int oldValue = chrData.GetCurrentValue(type);
                chrData.SetStatRawValue(type, oldValue + 1);
                --RemainPoints[ChrIndex];
                m_RemainPointText.SetText("{0}", RemainPoints[ChrIndex]);
                UpdateProperty(index);
                UpdatePropertyButton();
            });
        }
        // The family-setting tooltip is built by this factory when it opens, so it always shows
        // the setting of whichever character is selected at that moment.
        Func<PanelBase> funcFactory = () => {
            Character chrData = ChrDatas[ChrIndex];
            CharacterSetting chrSetting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
            return UIManager.Instance.OpenUnique(PanelEnum.ChrSettingInfo, chrData, chrSetting);
        };
        SettingContainer["Detail"].ToolTip.InitFixedPositionPanel(PanelEnum.ChrSettingInfo, funcFactory);
        mContainer["EditImageBtn"].SetButtonOnClick(OnEditImageBtn);

        // The portrait is drawn under m_ImageItemRoot at 0.625 scale.
        mCharacterImageItem = CharacterImageItem.Get(m_ImageItemRoot, scale:0.625f);
        InitDifficultyList();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Rolls five new characters, builds their list items and selects slot 0, which runs
    /// UpdateChrInfo for the first time. The per-slot lists are appended to, so their indices line
    /// up with the items instantiated here.
    /// </summary>
    public override void Show(params object[] args)
    {
        // Resets the school name to the default literal each time the panel is shown.
        mSchoolNameInputField.text = "云门";
        CharacterList.Clear(true);
        CharacterInfo chrInfo = CharacterModel.Instance.GetChrInfoByID(CharacterModel.Instance.mGameData.PlayerChrInfoID);
        for(int i = 0; i < 5; ++i)
        {
            int index = i;
            TransformContainer container = mContainer[CharacterList.InstantiateItem()];

            Character chrData = Character.Construct(CharacterModel.Instance.mGameData.PlayerChrInfoID);
            // Random.Range with int bounds excludes the maximum, so the gender is 0 or 1.
            chrData.Gender = UnityEngine.Random.Range(0, 2);
            chrData.Alliance = chrInfo.AllianceID;
            chrData.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
            // Each character is registered in the user data's ChrMap here, before StartGame adds
            // it as a player character.
            CharacterModel.Instance.mUserData.ChrMap[chrData.ID] = chrData;
            chrData.playerData = new PlayerCharacterData();
            chrData.Init();
            foreach(var pair in CharacterModel.Instance.mGameData.DefaultPlayerPropertyMap)
            {
                // Default player property values are written as base values for every rolled
                // character.
                chrData.GetStat((CharacterPropertyType)pair.Key).SetBaseValue(pair.Value);
            }
            ChrDatas.Add(chrData);
            ChrImageSets.Add(CharacterImageSet.GetRandom(chrData.Gender));
            SurnameList.Add(LocalizationManager.Instance.GenerateSurname());
            PersonalNameList.Add(LocalizationManager.Instance.GeneratePersonalName(chrData.Gender));
            chrData.Name = SurnameList[i] + PersonalNameList[i];

            // The family setting is always the first entry in characterSettings; the rest of the
            // panel reads characterSettings[0] as the family setting.
            chrData.AddCharacterSetting(new CharacterSettingData{type = ChrSettingType.Family, index = CharacterModel.Instance.GetRandomChrSettingID(ChrSettingType.Family, chrData.Gender, ChrSettingUsage.Begining)}, false);
            // Nature is drawn from 0 to 4, the same range the nature toggles cover.
            chrData.Nature = UnityEngine.Random.Range(0, 5);
            CharacterPointInfo talentPoint;
            CharacterPointInfo knowledgePoint;
            CharacterPointInfo martialPoint;
            // Slot 0 becomes the leader, with age 18, experience setting "0", the leader point
            // sets and the leader flag shown; the others get age 15, experience setting "2" and
            // the disciple point sets.
            if (i == 0)
            {
                chrData.Age = 18;
                chrData.AddCharacterSetting(new CharacterSettingData{type = ChrSettingType.Experience, index = "0"}, false);
                talentPoint = SchoolModel.Instance.mGameData.LeaderPointsSet[0];
                knowledgePoint = SchoolModel.Instance.mGameData.LeaderPointsSet[1];
                martialPoint = SchoolModel.Instance.mGameData.LeaderPointsSet[2];
                container["LeaderFlag"].Active = true;
            }
            else
            {
                chrData.Age = 15;
                chrData.AddCharacterSetting(new CharacterSettingData{type = ChrSettingType.Experience, index = "2"}, false);
                talentPoint = SchoolModel.Instance.mGameData.DisciplePointsSet[0];
                knowledgePoint = SchoolModel.Instance.mGameData.DisciplePointsSet[1];
                martialPoint = SchoolModel.Instance.mGameData.DisciplePointsSet[2];
                container["LeaderFlag"].Active = false;
            }
            // Runs after Age and both settings have been assigned.
            chrData.SetLifeSpan();
            // Every talent property starts at the point set's Min.
            for (int j = 0; j < CharacterModel.Instance.mGameData.TalentPropertyList.Count; ++j)
            {
                CharacterPropertyType type = CharacterModel.Instance.mGameData.TalentPropertyList[j];
                chrData.GetStat(type).SetCurrentRawValue(talentPoint.Min);
            }
            // The rest of the talent budget becomes spendable points; for example, an Amount of 30
            // with Min 3 over 6 properties leaves 30 - 18 = 12.
            RemainPoints.Add(talentPoint.Amount - talentPoint.Min * CharacterModel.Instance.mGameData.TalentPropertyList.Count);

            using (ListPool<int>.Block(out var knowledgeAmount)) {
                // Splits knowledgePoint.Amount into one random number per school knowledge, within
                // Min and Max.
                Util.GetRandomNumbers(knowledgePoint.Amount, knowledgePoint.Min, knowledgePoint.Max, KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.Count, knowledgeAmount);
                for (int j = 0; j < KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.Count; ++j)
                {
                    int value = knowledgeAmount[j];
                    if (value > 0)
                    {
                        // Each knowledge point is worth 25 levels, so a share of 2 gives level 50;
                        // knowledges with a share of 0 are not added at all.
                        KnowledgeSkillData data = new KnowledgeSkillData
                        {
                            ID = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList[j],
                            Lvl = value * 25
                        };
                        chrData.KnowledgeSkills[data.ID] = data;
                    }
                }
            
                // The pooled list is reused for the martial roll, so it has to be emptied first.
                knowledgeAmount.Clear();
                // Martial points are split over 8 skill types, and each type's basic skill gets
                // its share directly as the level.
                Util.GetRandomNumbers(martialPoint.Amount, martialPoint.Min, martialPoint.Max, 8, knowledgeAmount);
                for (int j = 0; j < 8; ++j)
                {
                    var martialType = MartialSkillModel.Instance.GetSkillTypeInfo(j);
                    // Unlike knowledge, every martial basic skill is stored, even one with a level
                    // of 0.
                    int value = knowledgeAmount[j];
                    MartialSkillData data = new MartialSkillData
                    {
                        ID = martialType.BasicSkill.ID,
                        Lvl = value
                    };
                    chrData.MartialSkills[martialType.BasicSkill.ID] = data;
                }
            }
            chrData.RandomCharacteristics();
            container["Name"].TextMeshProUGUI.text = chrData.Name;
            // The callback runs on both on and off changes without checking isOn, so ChrIndex ends
            // up as the slot of whichever toggle fired last. It then redraws the whole character
            // and the property buttons.
            container.SetToggleOnValueChanged((bool isOn) => {
                ChrIndex = index;
                UpdateChrInfo();
                UpdatePropertyButton();
            });
        }
        // Turning slot 0 on triggers its callback, which makes ChrIndex valid before the nature
        // group is locked on the next line.
        mContainer[CharacterList.GetItem(0)].Toggle.isOn = true;
        mContainer[NatureList.transform].ToggleGroup.allowSwitchOff = false;
    }

    public override void Hide()
    {
    }

    /// <summary>
    /// Releases the portrait created in Init.
    /// </summary>
    public override void UnInit()
    {
        mCharacterImageItem.Dispose();
    }
    #endregion

    #region 事件方法
    /// <summary>
    /// W moves the selection up and S moves it down. Input is ignored while the panel is closed,
    /// before Show has made characters, or while another panel covers this one.
    /// </summary>
    private void Update()
    {
        PanelBase coverPanel;
        if (!isOpen || ChrDatas.Count == 0 || UIManager.Instance.IsCovered(this, out coverPanel))
            return;
        // Skipped while any name field has focus, so typing W or S into a name does not switch
        // characters.
        if ((mSurnameInputField   != null && mSurnameInputField.isFocused)   ||
            (mPersonalNameInputField != null && mPersonalNameInputField.isFocused) ||
            (mSchoolNameInputField != null && mSchoolNameInputField.isFocused))
            return;
        if (Input.GetKeyDown(KeyCode.W))
        {
            SwitchCharacterSelection(-1);
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            SwitchCharacterSelection(1);
        }
    }

    /// <summary>
    /// Wraps around both ends by toggling the target slot on, which updates the view through that
    /// slot's callback.
    /// </summary>
    private void SwitchCharacterSelection(int offset)
    {
        int currentIndex = ChrIndex;
        // Treats "no selection yet" as slot 0.
        if (currentIndex < 0) currentIndex = 0;
        int total = ChrDatas.Count;
        // Adding total keeps the dividend non-negative: with 5 slots, moving up from 0 gives (0 -
        // 1 + 5) % 5 = 4, the last slot; moving down from 4 gives 9 % 5 = 0.
        int target = (currentIndex + offset + total) % total;
        mContainer[CharacterList.GetItem(target)].Toggle.isOn = true;
    }

    /// <summary>
    /// Leaves creation by ending the game through the global manager; OnCancel reaches this only
    /// after a confirmation prompt.
    /// </summary>
    private void OnCloseBtn()
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.EndGame();
    }

    /// <summary>
    /// Single place that keeps a slot's surname, full Name and list label in step; the description
    /// is refreshed because it contains the name.
    /// </summary>
    private void SetSurname(int index, string surname)
    {
        SurnameList[index] = surname;
        string fullName = SurnameList[index] + PersonalNameList[index];
        ChrDatas[index].Name = fullName;
        mContainer[CharacterList.GetItem(index)]["Name"].TextMeshProUGUI.text = fullName;
        UpdateChrSettingDesc();
    }

    /// <summary>
    /// Same as SetSurname, for the personal-name part.
    /// </summary>
    private void SetPersonalName(int index, string personalName)
    {
        PersonalNameList[index] = personalName;
        string fullName = SurnameList[index] + PersonalNameList[index];
        ChrDatas[index].Name = fullName;
        mContainer[CharacterList.GetItem(index)]["Name"].TextMeshProUGUI.text = fullName;
        UpdateChrSettingDesc();
    }

    /// <summary>
    /// Redraws everything for the selected slot: portrait, gender, names, setting description,
    /// characteristics, skills, properties and nature.
    /// </summary>
    private void UpdateChrInfo()
    {
        Character chrData = ChrDatas[ChrIndex];
        // Passes null as the slot-1 item here, whereas the gender and image-edit paths pass the
        // equipped item.
        mCharacterImageItem.SetCharacterImageSet(ChrImageSets[ChrIndex], null, chrData.GetRealAge(), true);
        // SetIsOnWithoutNotify keeps the gender listeners from firing, since those listeners
        // regenerate names and portraits.
        if (chrData.Gender == 0)
        {
            MaleToggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            FemaleToggle.SetIsOnWithoutNotify(true);
        }
        mSurnameInputField.text = SurnameList[ChrIndex];
        mPersonalNameInputField.text = PersonalNameList[ChrIndex];
        UpdateChrSettingDesc();
        UpdateCharacteristic();
        UpdateSkill();
        UpdateProperty();
        // The nature item is looked up by its list position using the character's Nature value.
        mContainer[NatureList.GetItem(chrData.Nature)].Toggle.SetIsOnWithoutNotify(true);
        // The backstory button is shown only for the leader slot, matching the guard in
        // OnSelectBackStoryBtn.
        mContainer["SelectBackStoryBtn"].Active = ChrIndex == 0;
    }

    /// <summary>
    /// Builds the four difficulty items for GameDifficulty values 0 to 3, each reading
    /// DifficultyInfoList at the same index.
    /// </summary>
    private void InitDifficultyList()
    {
        LevelList.Init();
        for (int i = 0; i <= 3; ++i)
        {
            GameDifficulty level = (GameDifficulty)i;
            var container = mContainer[LevelList.InstantiateItem()];
            GameDifficultyInfo info = SchoolModel.Instance.mGameData.DifficultyInfoList[i];
            container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(info.NameId);
            container["icon"].Image.sprite = Util.GetSprite(info.Icon);
            container["icon"].Image.color = m_ToggleOffColor;
            // Turning an item on stores its difficulty in the user data and lights its icon;
            // turning it off only dims the icon.
            container.SetToggleOnValueChanged((isOn) => {
                if (isOn)
                {
                    SchoolModel.Instance.mUserData.Difficulty = level;
                    container["icon"].Image.color = m_ToggleOnColor;
                } 
                else
                {
                    container["icon"].Image.color = m_ToggleOffColor;
                }
            });
            container["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, LocalizationManager.Instance.GetText(info.TooltipId));
        }
        // The first item is set on without notify and then its listener is invoked by hand, so
        // Difficulty is stored and the icon coloured even though no real change event happened.
        var normalToggle = mContainer[LevelList.GetItem(0)].Toggle;
        normalToggle.SetIsOnWithoutNotify(true);
        normalToggle.onValueChanged.Invoke(true);
    }

    /// <summary>
    /// Rerolls the selected character. The leader's family setting is kept, since the leader
    /// changes it through the backstory picker. Allocated talent points and RemainPoints are not
    /// reset; UpdateProperty only redraws them with the new setting's bonuses.
    /// </summary>
    private void OnRandomBtn()
    {
        if (ChrIndex != 0)
        {
            RandomChrSetting();
            UpdateChrSettingDesc();
        }
        RandomCharacteristic();
        UpdateCharacteristic();
        // Only knowledge skills are rerolled; martial skills keep their values from Show.
        RandomSkill();
        UpdateSkill();
        UpdateProperty();
    }

    /// <summary>
    /// Commits the five characters to game state. LeaderChrID is set first because later steps,
    /// including GetLeader and the deferred map action, read it.
    /// </summary>
    private void StartGame()
    {
        CharacterModel.Instance.mUserData.LeaderChrID = ChrDatas[0].ID;

        // The context is taken from the pool, used for the start trigger, and returned to the pool
        // right away.
        Context context = ContextModel.Instance.GetContext();
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.GameStartEvent, context);
        ContextModel.Instance.Recycle(context);

        EventDispatcher.Broadcast("NewGameStepOne");
        // Runs the filter again in case the name was never edited after Show, replacing a matched
        // name with the default before it is stored.
        if (TextFilterManager.ApplyFilter(mSchoolNameInputField.text, out var filteredText))
            mSchoolNameInputField.text = "云门";
        string schoolName = mSchoolNameInputField.text;
        SchoolModel.Instance.mUserData.SchoolName = schoolName;
        MapInfo mapInfo = MapModel.Instance.GetMapInfo("initialmap0");
        for (int i = 0; i < ChrDatas.Count; ++i)
        {
            Character chrData = ChrDatas[i];
            // Settings are applied before AddPlayerChr, and the name is rebuilt from the two parts
            // afterwards.
            chrData.ApplyCharacterSettings();
            CharacterModel.Instance.AddPlayerChr(chrData);
            chrData.Name = SurnameList[i] + PersonalNameList[i];
            // A character with nothing in slot 0 receives one generated "tiejian" item, marked
            // with this character as its wearer.
            if (!chrData.EquipMap.ContainsKey(0))
            {
                using (ListPool<ItemData>.Block(out var itemDataList))
                {
                    ItemModel.Instance.GenerateItemDataFromInfo("tiejian", itemDataList, amount: 1);
                    chrData.EquipMap[0] = itemDataList[0].ID;
                    itemDataList[0].SetProperty(ItemProperty.WearerID, chrData.ID);
                }
            }
            // A character with nothing in slot 1 receives a random entry from the gender's default
            // clothing list at a random quality, only when a list exists for that gender and
            // generation returned an item.
            if (!chrData.EquipMap.ContainsKey(1))
            {
                List<string> itemList;
                if (CharacterModel.Instance.mGameData.DefaultClothsMap.TryGetValue(chrData.Gender, out itemList))
                {
                    using (ListPool<ItemData>.Block(out var itemDataList))
                    {
                        ItemModel.Instance.GenerateItemDataFromInfo(itemList.GetRandomValue(), itemDataList, amount: 1, quality: ItemModel.Instance.RandomQuality());
                        if (itemDataList.Count > 0)
                        {
                            chrData.EquipMap[1] = itemDataList[0].ID;
                            itemDataList[0].SetProperty(ItemProperty.WearerID, chrData.ID);
                        }
                    }
                }
            }

            // Only the leader's name parts are stored on the school data; the leader also gets
            // MaxLoad set to 1000000.
            if (i == 0)
            {
                SchoolModel.Instance.mUserData.LeaderSurname = SurnameList[i];
                SchoolModel.Instance.mUserData.LeaderPersonalName = PersonalNameList[i];
                chrData.SetStatRawValue(CharacterPropertyType.MaxLoad, 1000000);
            }
            else
            {
                // Non-leaders get a title formatted from text ID "1045" with the school name, plus
                // a follower map entity, "xiaoshidi" or "xiaoshimei" by gender, placed in the
                // start region of initialmap0.
                chrData.CustomTitle = LocalizationManager.Instance.FormatTextID("1045", schoolName);
                using (ListPool<MapEntityData>.Block(out var dataList))
                {
                    if (chrData.Gender == 0)
                    {
                        MapEntityModel.Instance.CreateEntityDataWithTargetID("xiaoshidi", 1, dataList, chrData.ID);
                    }
                    else
                    {
                        MapEntityModel.Instance.CreateEntityDataWithTargetID("xiaoshimei", 1, dataList, chrData.ID);
                    }
                    MapModel.Instance.MoveEntity(mapInfo.ID, mapInfo.StartRegionID, dataList[0]);
                    MapEntityModel.Instance.SetFollower(dataList[0].ID, true);
                }
            }

            // Each pair is visited once from each side, so every direction of every pair receives
            // two 100000 impression changes.
            foreach (var otherData in ChrDatas)
            {
                if (otherData.ID == chrData.ID) continue;
                SocialContactModel.Instance.ChangeImpression(otherData.ID, chrData.ID, 100000);
                SocialContactModel.Instance.ChangeImpression(chrData.ID, otherData.ID, 100000);
            }
            // Appearance is derived from the final image set, which is also stored as the
            // character's custom image.
            chrData.SetStatRawValue(CharacterPropertyType.Appearance, CharacterModel.Instance.GetAppearanceFromImageSet(ChrImageSets[i]));
            CharacterModel.Instance.SetCustomChrImage(chrData.ID, ChrImageSets[i]);
            CharacterStatUtility.Instance.UpdateAllStat(chrData);
        }

        // Map entry, quest stage and the leader's dispatch are bundled into an action that is
        // handed to the prologue panel together with the opening texts.
        System.Action action = () => {
            GameTempValue.IsOverture = true;
            MapModel.IsTraveling = true;
            GlobalManager.Instance.OpenConstantUI();
            MapModel.Instance.EnterMap("initialmap0");
            MapModel.Instance.mUserData.DispatchedChrIDList.Add(CharacterModel.Instance.mUserData.LeaderChrID);
            QuestModel.Instance.SetQuestStage("newgame0", 0);
        };
        // The prologue opens before this panel closes and all audio stops.
        UIManager.Instance.OpenUnique(PanelEnum.Prologue, SchoolModel.Instance.mGameData.FirstSceneTexts, action);
        UIManager.Instance.Close(this);
        AudioManager.Instance.StopAll(false);

        Character leaderChrData = CharacterModel.Instance.GetLeader();
        // The archive header uses a timestamp as its ID, which is also stored as the last load
        // time. FixVersion takes the last entry of ArchiveDataFixIDs.
        ArchiveData archiveData = new ArchiveData
        {
            ID = Util.GetTimeStamp(),
            LeaderName = leaderChrData.GetName(),
            SchoolName = schoolName,
            Difficulty = SchoolModel.Instance.mUserData.Difficulty,
            FixVersion = ArchiveModel.Instance.ArchiveDataFixIDs[ArchiveModel.Instance.ArchiveDataFixIDs.Length - 1],
        };
        GlobalUserSettingManager.Setting.SetLastLoadTime(archiveData.ID);
        archiveData.SetMaxAutoSlotID(-1);
        // Both slot lists start empty; the 10 passed here is only the initial capacity of the
        // manual list.
        List<ArchiveSlotData> manualArchiveMap = new List<ArchiveSlotData>(10);
        archiveData.SetManualSlots(manualArchiveMap);
        List<ArchiveSlotData> autoArchiveMap = new List<ArchiveSlotData>();
        archiveData.SetAutoSlots(autoArchiveMap);
        ArchiveModel.Instance.CurArchiveData = archiveData;
    }

    /// <summary>
    /// Does nothing while the school name is empty or already taken. If any slot still has unspent
    /// talent points, it asks for confirmation (text "1490") before starting.
    /// </summary>
    private void OnConfirmBtn()
    {
        if (mSchoolNameInputField.text.Length == 0 || mContainer["SchoolNameExist"].Active)
        {
            return;
        }
        bool hasRemainPoint = false;
        foreach (int remainPoint in RemainPoints)
        {
            if (remainPoint > 0)
            {
                hasRemainPoint = true;
                break;
            }
        }
        if (hasRemainPoint)
        {
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Buttons = PromptButton.Confirm | PromptButton.Cancel,
                Content = LocalizationManager.Instance.GetText("1490"),
                Callback = (confirm) => {
                    if (confirm)
                    {
                        StartGame();
                    }
                }
            });
        }
        else
        {
            StartGame();
        }
    }

    /// <summary>
    /// Redraws every property row. Each row shows the raw stat plus the family setting's summed
    /// Talent-category bonus, rounded up; for example, bonuses of 1.2 and 0.5 sum to 1.7 and show
    /// as +2, while -0.5 rounds up to 0 and shows nothing.
    /// </summary>
    private void UpdateProperty()
    {
        Character chrData = ChrDatas[ChrIndex];
        CharacterSetting chrSetting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
        using (DictionaryPool<int, float>.Block(out var additionalPropertyMap))
        {
            // A setting may have no Properties list, in which case every offset is 0.
            if (chrSetting.Properties != null)
            {
                foreach (var additionalProperty in chrSetting.Properties)
                {
                    CharacterProperty info = CharacterModel.Instance.GetPropertyInfo(additionalProperty.property);
                    if (info.category == ChrPropertyCategory.Talent)
                    {
                        // TryGetValue leaves value at 0 when the property is missing, so several
                        // entries for one property add up.
                        additionalPropertyMap.TryGetValue((int)additionalProperty.property, out float value);
                        additionalPropertyMap[(int)additionalProperty.property] = value + additionalProperty.Value.GetFloatValue(null);
                    }
                }
            }
            for (int i = 0; i < CharacterModel.Instance.mGameData.TalentPropertyList.Count; ++i)
            {
                CharacterPropertyType type = CharacterModel.Instance.mGameData.TalentPropertyList[i];
                TransformContainer container = mContainer[PropertyList.GetItem(i)];
                additionalPropertyMap.TryGetValue((int)type, out var propertyOffset);
                int roundedAdditionalValue = Mathf.CeilToInt(propertyOffset);
                int originalValue = chrData.GetCurrentValue(type);
                container["ValueRoot/bg/Value"].TextMeshProUGUI.SetText("{0}", originalValue);
                // A positive offset is shown as green "+N", a negative one as red "N", and zero
                // clears the text.
                if (roundedAdditionalValue > 0)
                {
                    container["ValueRoot/AddValue"].TextMeshProUGUI.SetText("<color=#00ff00>+{0}</color>", roundedAdditionalValue);
                }
                else if (roundedAdditionalValue < 0)
                {
                    container["ValueRoot/AddValue"].TextMeshProUGUI.SetText("<color=#ff0000>{0}</color>", roundedAdditionalValue);
                }
                else
                {
                    container["ValueRoot/AddValue"].TextMeshProUGUI.text = string.Empty;
                }
                UIPropertyItem uiItem = UIPropertyItemMap[PropertyList.GetItem(i).GetInstanceID()];
                CharacterProperty propertyInfo = CharacterModel.Instance.GetPropertyInfo(type);
                // The tooltip gets raw value plus offset clamped to the property's range, while
                // the row text shows the raw value alone.
                uiItem.Value = Mathf.Clamp(originalValue + roundedAdditionalValue, propertyInfo.minValue, propertyInfo.maxValue);
            }
        }
        // Also refreshes the remaining-points counter, which the single-row overload leaves to its
        // callers.
        m_RemainPointText.SetText("{0}", RemainPoints[ChrIndex]);
    }

    /// <summary>
    /// Single-row version used by the add and minus buttons. It repeats the bonus sum, rounding and
    /// clamping of the full UpdateProperty but touches only propertyIndex and not the counter.
    /// </summary>
    private void UpdateProperty(int propertyIndex)
    {
        Character chrData = ChrDatas[ChrIndex];
        CharacterSetting chrSetting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
        using (DictionaryPool<int, float>.Block(out var additionalPropertyMap))
        {
            if (chrSetting.Properties != null)
            {
                foreach (var additionalProperty in chrSetting.Properties)
                {
                    CharacterProperty info = CharacterModel.Instance.GetPropertyInfo(additionalProperty.property);
                    if (info.category == ChrPropertyCategory.Talent)
                    {
                        additionalPropertyMap.TryGetValue((int)additionalProperty.property, out float value);
                        additionalPropertyMap[(int)additionalProperty.property] = value + additionalProperty.Value.GetFloatValue(null);
                    }
                }
            }
            CharacterPropertyType type = CharacterModel.Instance.mGameData.TalentPropertyList[propertyIndex];
            TransformContainer container = mContainer[PropertyList.GetItem(propertyIndex)];
            additionalPropertyMap.TryGetValue((int)type, out float propertyOffset);
            int roundedAdditionalValue = Mathf.CeilToInt(propertyOffset);
            int originalValue = chrData.GetCurrentValue(type);
            container["ValueRoot/bg/Value"].TextMeshProUGUI.SetText("{0}", originalValue);
            if (roundedAdditionalValue > 0)
            {
                container["ValueRoot/AddValue"].TextMeshProUGUI.SetText("<color=#00ff00>+{0}</color>", roundedAdditionalValue);
            }
            else if (roundedAdditionalValue < 0)
            {
                container["ValueRoot/AddValue"].TextMeshProUGUI.SetText("<color=#ff0000>{0}</color>", roundedAdditionalValue);
            }
            else
            {
                container["ValueRoot/AddValue"].TextMeshProUGUI.text = string.Empty;
            }
            UIPropertyItem uiItem = UIPropertyItemMap[PropertyList.GetItem(propertyIndex).GetInstanceID()];
            CharacterProperty propertyInfo = CharacterModel.Instance.GetPropertyInfo(type);
            uiItem.Value = Mathf.Clamp(originalValue + roundedAdditionalValue, propertyInfo.minValue, propertyInfo.maxValue);
        }
    }

    /// <summary>
    /// Recomputes each row's buttons from the selected slot's talent point set: minus only while
    /// the value is above Min, add only while it is below Max and points remain.
    /// </summary>
    private void UpdatePropertyButton()
    {
        CharacterPointInfo talentPoint;
        if (ChrIndex == 0)
        {
            talentPoint = SchoolModel.Instance.mGameData.LeaderPointsSet[0];
        }
        else
        {
            talentPoint = SchoolModel.Instance.mGameData.DisciplePointsSet[0];
        }
        for (int i = 0; i < PropertyList.Count; ++i)
        {
            TransformContainer container = mContainer[PropertyList.GetItem(i)];
            Character chrData = ChrDatas[ChrIndex];
            int value = chrData.GetCurrentValue(CharacterModel.Instance.mGameData.TalentPropertyList[i]);
            container["MinusBtn"].Button.interactable = value > talentPoint.Min;
            container["AddBtn"].Button.interactable = value < talentPoint.Max && RemainPoints[ChrIndex] > 0;
        }
    }

    /// <summary>
    /// Clears and rerolls the selected character's knowledge skills with the slot's knowledge point
    /// set, using the same split and 25-levels-per-point rule as Show.
    /// </summary>
    private void RandomSkill()
    {
        Character chrData = ChrDatas[ChrIndex];
        chrData.KnowledgeSkills.Clear();
        CharacterPointInfo pointInfo;
        if (ChrIndex == 0)
        {
            pointInfo = SchoolModel.Instance.mGameData.LeaderPointsSet[1];
        }
        else
        {
            pointInfo = SchoolModel.Instance.mGameData.DisciplePointsSet[1];
        }
        using (ListPool<int>.Block(out var knowledgeAmount))
        {
            Util.GetRandomNumbers(pointInfo.Amount, pointInfo.Min, pointInfo.Max, KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.Count, knowledgeAmount);
            for (int i = 0; i < KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.Count; ++i)
            {
                int value = knowledgeAmount[i];
                if (value > 0)
                {
                    KnowledgeSkillData data = new KnowledgeSkillData
                    {
                        ID = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList[i],
                        Lvl = value * 25
                    };
                    chrData.KnowledgeSkills[data.ID] = data;
                }
            }
        }
    }

    /// <summary>
    /// Loads the family setting's knowledge offsets before redrawing the list, because
    /// OnSkillItemUpdate reads m_knowledgeValueMap during UpdateList.
    /// </summary>
    private void UpdateSkill()
    {
        m_knowledgeValueMap.Clear();
        Character chrData = ChrDatas[ChrIndex];
        CharacterSetting chrSetting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
        if (chrSetting.KnowledgeMap != null)
        {
            foreach (var kv in chrSetting.KnowledgeMap)
            {
                m_knowledgeValueMap[kv.Key] = kv.Value;
            }
        }
        m_skillList.SetDataList(KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList);
        m_skillList.UpdateList();
    }

    /// <summary>
    /// Fills one skill entry: the character's level plus the setting offset, clamped to 0 to 500,
    /// the first two characters of the skill name, the school knowledge icon and a tooltip. Names
    /// must be at least two characters long, since Substring(0, 2) throws otherwise.
    /// </summary>
    private void OnSkillItemUpdate(Transform transform, int index)
    {
        Character chrData = ChrDatas[ChrIndex];
        m_skillList.TryGetData(index, out string id);
        int originLevel = chrData.GetKnowledgeLevel(id);
        // A knowledge that the setting does not mention gets an offset of 0.
        m_knowledgeValueMap.TryGetValue(id, out int offset);
        int finalLevel = Mathf.Clamp(originLevel + offset, 0, 500);
        SchoolKnowledgeInfo schoolKnowledgeInfo = KnowledgeModel.Instance.GetSchoolKnowledgeInfo(id);
        KnowledgeSkillInfo skillInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(id);
        var container = mContainer[transform];
        container["Name"].TextMeshProUGUI.text = skillInfo.GetName().Substring(0, 2);
        container["icon"].Image.sprite = Util.GetSprite(schoolKnowledgeInfo.Icon);
        container.ToolTip.InitFixedPositionPanel(PanelEnum.KnowledgeInfo, skillInfo);
        container["Value"].TextMeshProUGUI.SetText("{0}", finalLevel);
    }

    /// <summary>
    /// Replaces only the index of the family setting, drawing one that fits the character's gender
    /// for starting use, and stores the updated entry back at position 0.
    /// </summary>
    private void RandomChrSetting()
    {
        Character chrData = ChrDatas[ChrIndex];
        var chrSetting = chrData.characterSettings[0];
        chrSetting.index = CharacterModel.Instance.GetRandomChrSettingID(ChrSettingType.Family, chrData.Gender, ChrSettingUsage.Begining);
        chrData.characterSettings[0] = chrSetting;
    }

    private void RandomCharacteristic()
    {
        Character chrData = ChrDatas[ChrIndex];
        chrData.RandomCharacteristics();
    }

    /// <summary>
    /// Builds the family setting text with PLAYER replaced by the character's name and IT by their
    /// pronoun, then returns the pooled builder once the text has been set.
    /// </summary>
    private void UpdateChrSettingDesc()
    {
        var sb = Util.GetStringBuilder();
        Character chrData = ChrDatas[ChrIndex];
        CharacterSetting setting = CharacterModel.Instance.GetChrSetting(ChrSettingType.Family, chrData.characterSettings[0].index);
        sb.Append(setting.GetDesc());
        sb.ReplaceParam("PLAYER", chrData.GetName());
        sb.ReplaceParam("IT", chrData.GetPersonalPronoun());
        SettingContainer["Desc"].TextMeshProUGUI.SetText(sb);
        Util.RecycleStringBuiler(sb);
    }

    /// <summary>
    /// Rebuilds the characteristic items from scratch, one per characteristic, each with a detail
    /// tooltip.
    /// </summary>
    private void UpdateCharacteristic()
    {
        Character chrData = ChrDatas[ChrIndex];
        CharacteristicList.Clear(true);
        foreach (var chrID in chrData.Characteristics)
        {
            Characteristic chr = CharacterModel.Instance.GetCharacteristic(chrID);
            TransformContainer container = mContainer[CharacteristicList.InstantiateItem()];
            container.TextMeshProUGUI.text = chr.GetName();
            container.ToolTip.InitFixedPositionPanel(PanelEnum.CharacteristicDetail, chrData, chr);
        }
    }

    /// <summary>
    /// Routes the panel's confirm action through the same checks as the confirm button.
    /// </summary>
    public override void OnConfirm()
    {
        OnConfirmBtn();
    }

    /// <summary>
    /// Asks for confirmation before ending the game the same way the close button does.
    /// </summary>
    public override void OnCancel()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Buttons = PromptButton.Confirm | PromptButton.Cancel,
            Content = "是否确定返回？",
            Callback = (confirm) => {
                if (confirm)
                {
                    OnCloseBtn();
                }
            }
        });
    }

    /// <summary>
    /// Opens the image editor on CloneObject() of the current set and the character's age. The
    /// callback stores the returned set for the slot that is selected when it runs, then redraws
    /// the portrait with the slot-1 item.
    /// </summary>
    private void OnEditImageBtn()
    {
        System.Action<CharacterImageSet> callback = (imageSet) => {
            ChrImageSets[ChrIndex] = imageSet;
            ItemData head;
            ChrDatas[ChrIndex].TryGetEquipItem(1, out head);
            mCharacterImageItem.SetCharacterImageSet(imageSet, head?.InfoID, ChrDatas[ChrIndex].GetRealAge(), true);
        };
        UIManager.Instance.OpenUnique(PanelEnum.CharacterImageConfig, ChrImageSets[ChrIndex].CloneObject(), callback, ChrDatas[ChrIndex].GetRealAge());
    }

    /// <summary>
    /// Leader only. The callback keeps the leader's Character object, so the chosen backstory is
    /// written to the leader, but the refresh calls that follow it draw from whichever slot is
    /// selected at that time.
    /// </summary>
    private void OnSelectBackStoryBtn()
    {
        if (ChrIndex != 0) return;
        Character chrData = ChrDatas[ChrIndex];
        System.Action<string> callback = (id) => {
            chrData.characterSettings[0].index = id;
            UpdateChrSettingDesc();
            UpdateSkill();
            UpdateProperty();
        };
        // The current family setting index is passed so the picker can start from it.
        UIManager.Instance.OpenUnique(PanelEnum.SelectBackStory, chrData.characterSettings[0].index, chrData, callback);
    }
    #endregion
}

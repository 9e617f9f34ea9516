/*
 * Provides an editor panel for character settings held in CharacterModel.Instance.mChrSettingMaps.
 * The settings are grouped by an integer setting type and can be filtered to one mod ID. Choosing
 * a type toggle rebuilds the sorted DataList, which feeds a recycled scrolling list. Clicking a
 * row sets CurrentID, and ShowChrSettingInfo loads that entry into mChrSetting and refreshes every
 * detail section on the right. Edits from fields, toggles and selector callbacks write straight
 * into the shared model object, and the save button hands everything to SaveAllChrSettings.
 * Optional collections on a setting are kept null when empty: each removal path sets them back to
 * null, and each add path recreates them.
 */
using System;
using System.Collections.Generic;
using Custom;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class PanelEditorCharacterSetting : PanelBase
{
    public EditorPanel EditorPanel;
    public ItemList ChrSettingList;
    public ItemList mTypeToggleList;
    public ItemList mMartialSkillList;
    public ItemList mEquipList;
    public ItemList mExcludeCharacteristicList;
    public ItemList mWorkList;
    public ItemList mIncludeCharacteristicList;
    public ItemList mKnowledgeList;
    public ItemList UsageToggleList;
    public CharacterPropertyEdit PropertyEditComponent;

    /// <summary>
    /// Gender toggles, looked up once in Init; their listeners write 0, 1 or 2 into the current
    /// setting's GenderFlag.
    /// </summary>
    private Toggle AllToggle;
    private Toggle MaleToggle;
    private Toggle FemaleToggle;

    /// <summary>
    /// Integer key into mChrSettingMaps, set by the type toggles. It is compared with 0 to decide
    /// whether the first usage toggle is shown.
    /// </summary>
    private int CurrentSettingType = 0;
    /// <summary>
    /// ID of the selected setting. Empty means nothing is selected, which hides the right-hand
    /// panel and makes the handlers that test it do nothing.
    /// </summary>
    private string CurrentID;
    /// <summary>
    /// Mod whose settings are listed and saved. A value of 0 lists settings from every mod, and it
    /// is also the ModID given to new settings while it is 0.
    /// </summary>
    private ulong mModID;
    /// <summary>
    /// Usage flag values in the same order as the toggles built in Init, so index i here and item i
    /// of UsageToggleList refer to the same flag.
    /// </summary>
    private List<ChrSettingUsage> ChrSettingUsages;
    /// <summary>
    /// Settings of the current type that pass the mod filter, sorted by ID. A row index in
    /// ChrSettingList is an index into this list.
    /// </summary>
    private List<CharacterSetting> DataList;
    /// <summary>
    /// Maps a row Transform's instance ID to the setting ID that row currently shows, because the
    /// dynamic list reuses row objects for different entries.
    /// </summary>
    private Dictionary<int, string> UIIDMap;
    /// <summary>
    /// Setting shown on the right. ShowChrSettingInfo loads it, and every edit handler mutates it
    /// in place.
    /// </summary>
    private CharacterSetting mChrSetting = null;

    /// <summary>
    /// Builds the parts of the panel that do not depend on the selection: toolbar buttons, pooled
    /// collections, list callbacks, gender and usage toggles, work and equipment rows, and finally
    /// the type toggles.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("新建", OnCreateBtnClick);
        EditorPanel.CreateButton("保存", OnSaveBtnClick);
        // These three collections are taken from pools and handed back in UnInit.
        ChrSettingUsages = ListPool<ChrSettingUsage>.Get();
        UIIDMap = DictionaryPool<int, string>.Get();
        DataList = ListPool<CharacterSetting>.Get();

        mContainer["WeightRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "权重越大，随机的概率越高");
        ChrSettingList.Init(InitSettingItem);
        mTypeToggleList.Init(null);
        mMartialSkillList.Init(null);
        mEquipList.Init(null);

        PropertyEditComponent.Init(CharacterPropertyEdit.Usage.CharacterSetting);
        mExcludeCharacteristicList.Init(null);
        mIncludeCharacteristicList.Init(null);
        mWorkList.Init(null);
        mKnowledgeList.Init(null);
        mContainer["AddMartialSkillBtn"].SetButtonOnClick(OnAddMartialSkillBtnClick);
        mContainer["AddKnowledgeBtn"].SetButtonOnClick(OnAddKnowledgeBtnClick);
        mContainer["AddExcludeCharacteristicBtn"].SetButtonOnClick(OnAddExcludeCharacteristicBtn);
        mContainer["AddInclusiveCharacteristicBtn"].SetButtonOnClick(OnAddInclusiveCharacteristicBtn);
        
        //RightRoot
        mContainer["RightRoot/Viewport/Content/BasicRoot/DeleteBtn"].SetButtonOnClick(OnDeleteSettingBtn);
        mContainer["NameRoot"]["InputField"].SetInputFieldOnEndEdit(OnEndEditName);
        mContainer["DescRoot"]["Desc"].SetButtonOnClick(OnDescBtn);
        mContainer["WeightRoot"]["InputField"].SetInputFieldOnEndEdit(OnEndEditWeight);
            

        AllToggle = mContainer["AllToggle"].Toggle;
        MaleToggle = mContainer["MaleToggle"].Toggle;
        FemaleToggle = mContainer["FemaleToggle"].Toggle;
        // Each gender listener acts only when its toggle turns on, so the toggle group switching
        // the others off leaves GenderFlag alone.
        AllToggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                mChrSetting.GenderFlag = 0;
            }
        });
        MaleToggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                mChrSetting.GenderFlag = 1;
            }
        });
        FemaleToggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                mChrSetting.GenderFlag = 2;
            }
        });
        UsageToggleList.Init(null);
        var values = Enum.GetValues(typeof(ChrSettingUsage));
        // One toggle per enum value. The loop variable is captured per iteration, so each toggle
        // sets or clears only its own bit with OR and AND-NOT, leaving the other usage bits
        // intact.
        foreach (ChrSettingUsage usage in values)
        {
            ChrSettingUsages.Add(usage);
            TransformContainer tf = mContainer[UsageToggleList.InstantiateItem()];
            tf["Label"].Text.text = usage.ToChinese();
            tf.Toggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    mChrSetting.Usage |= usage;
                }
                else
                {
                    mChrSetting.Usage &= ~usage;
                }
            });
        }
        InitWorkRoot();

        InitEquipRoot();
        // Built last, because selecting the first type runs a listener that reaches into
        // UsageToggleList and loads the list, so the usage toggles must already exist.
        InitTypeToggleList();
    }

    public override void UnInit()
    {
        PropertyEditComponent.UnInit();
        ListPool<ChrSettingUsage>.Recycle(ChrSettingUsages);
        DictionaryPool<int, string>.Recycle(UIIDMap);
        ListPool<CharacterSetting>.Recycle(DataList);
    }

    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            // The first argument must be a boxed ulong, since unboxing to ulong fails for any
            // other boxed type. Without it, the panel lists settings from all mods.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }

        // Clearing the selection lets UpdateSettingList pick the first entry of the freshly built
        // list.
        CurrentID = string.Empty;
        
        UpdateSettingList(true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Empties the recycled list so no rows stay bound to old data while the panel is hidden.
        ChrSettingList.SetDynamicTotalCount(0);
    }

    /// <summary>
    /// Asks for an ID in the string editor. The callback normalises the ID with Util.CheckInfoID
    /// for the current mod and shows a prompt if the current type's map already holds it. Otherwise
    /// it adds a placeholder setting, selects it and reloads the list without resetting the scroll
    /// position.
    /// </summary>
    public void OnCreateBtnClick()
    {
        Action<string> OnClick = (newID) =>
        {
            newID = Util.CheckInfoID(newID,mModID);
            if (!CharacterModel.Instance.mChrSettingMaps[CurrentSettingType].ContainsKey(newID))
            {
                CharacterSetting data = new CharacterSetting()
                {
                    ID = newID,
                    ModID = mModID,
                    Name = "新设定",
                    Usage = (ChrSettingUsage)15,
                };
                // Base settings (mod 0) keep a localization key number in Desc, which OnDescBtn
                // parses. Mod settings keep the description text itself.
                if (data.ModID == 0)
                {
                    data.Desc = "-1";
                }
                else
                {
                    data.Desc = "描述";
                }
                CharacterModel.Instance.mChrSettingMaps[CurrentSettingType].Add(newID, data);
                CurrentID = newID;
                UpdateSettingList(false);
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "已存在相同ID",
                    YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                    
                });
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, OnClick));
    }

    /// <summary>
    /// Creates one toggle for every integer value from Family to Experience inclusive, stepping the
    /// enum with ++.
    /// </summary>
    public void InitTypeToggleList()
    {
        mTypeToggleList.Clear();
        for (ChrSettingType i = ChrSettingType.Family; i <= ChrSettingType.Experience; i++)
        {
            TransformContainer tf = mContainer[mTypeToggleList.InstantiateItem()];
            tf["Label"].Text.text = i.ToChinese();
            // Copied to a local so each closure keeps its own type value rather than the loop
            // variable.
            int type = (int)i;
            tf.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    CurrentSettingType = type;
                    // The first usage toggle is only visible while the selected type is 0.
                    mContainer[UsageToggleList.GetItem(0)].Active = CurrentSettingType == 0;
                    CurrentID = string.Empty;
                    UpdateSettingList(true);
                }
            });
        }

        // If this toggle was off, turning it on runs its listener, which selects that type and
        // loads its list.
        mContainer[mTypeToggleList.GetItem(0)].Toggle.isOn = true;
    }

    /// <summary>
    /// Creates a row for each dispatch entry 0 to 35 whose CanForbid is true. UpdateWorkList walks
    /// the same range with the same test, so the j-th row always matches the j-th forbiddable
    /// entry.
    /// </summary>
    public void InitWorkRoot()
    {
        mWorkList.Clear();
        for (int i = 0; i < 36; i++)
        {
            DispatchInfo info = CharacterModel.Instance.mGameData.DispatchInfoMap[i];
            if (info.CanForbid)
            {
                TransformContainer tf = mContainer[mWorkList.InstantiateItem()];
                tf["Name"].Text.text = LocalizationManager.Instance.GetText(info.nameID);
            }
        }
    }

    /// <summary>
    /// index is the dispatch-map key, not the row position. BanJobs is created on the first ban and
    /// set back to null when the last one is removed.
    /// </summary>
    public void OnWorkToggle(int index, bool isOn)
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            if (isOn)
            {
                if (mChrSetting.BanJobs == null)
                {
                    mChrSetting.BanJobs = new List<int>();
                }
                mChrSetting.BanJobs.Add(index);
            }
            else
            {
                mChrSetting.BanJobs.Remove(index);
                if (mChrSetting.BanJobs.Count == 0)
                {
                    mChrSetting.BanJobs = null;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds DataList from the current type's map, keeping entries of mModID (or all entries
    /// when mModID is 0), and sorts them by ID with Util.numericComparer.
    /// </summary>
    public void UpdateSettingList(bool resetPos)
    {
        DataList.Clear();
        // Hidden here, and shown again by ShowChrSettingInfo only when a setting ends up selected.
        mContainer["RightRoot"].Active = false;
        if (CharacterModel.Instance.mChrSettingMaps != null)
        {
            var chrSettings = CharacterModel.Instance.mChrSettingMaps[CurrentSettingType];
            foreach (var chrSettingPair in chrSettings)
            {
                var chrSetting = chrSettingPair.Value;
                if (mModID == 0 || mModID == chrSetting.ModID)
                {
                    DataList.Add(chrSetting);
                }
            }
            DataList.Sort((item1, item2) => Util.numericComparer.Compare(item1.ID, item2.ID));
        }
        // Show and type changes pass true for resetPos; create and delete pass false. The flag
        // goes straight to SetDynamicTotalCount.
        ChrSettingList.SetDynamicTotalCount(DataList.Count, resetPos);
        // With no selection, the first sorted entry becomes selected. An empty list leaves
        // CurrentID empty and the detail panel hidden.
        if (string.IsNullOrEmpty(CurrentID) && DataList.Count > 0)
        {
            CurrentID = DataList[0].ID;
        }
        ShowChrSettingInfo();
    }
    
    /// <summary>
    /// Binding callback for the recycled list, called with a row Transform and that row's index in
    /// DataList.
    /// </summary>
    private void InitSettingItem(Transform transform,int index)
    {
        int InstanceID = transform.GetInstanceID();
        TransformContainer container = mContainer[transform];
        CharacterSetting item = DataList[index];
        container["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}（{1}）", item.Name, item.ID);

        container["Checkmark"].Active = CurrentID == item.ID;
        // The click handler is attached only the first time a Transform is seen, and later rebinds
        // only update UIIDMap. The handler therefore reads the ID from the map at click time
        // instead of capturing item.
        if (!UIIDMap.ContainsKey(InstanceID))
        {
            container.SetButtonOnClick(() =>
            {
                string xID;
                if (!UIIDMap.TryGetValue(InstanceID, out xID))
                {
                    return;
                }
                // Clicking the row that is already marked does nothing.
                if (container["Checkmark"].Active)
                {
                    return;
                }
                CurrentID = xID;
                HideAllCheckmarks();
                container["Checkmark"].Active = true;
                ShowChrSettingInfo();
            });
        }
        UIIDMap[InstanceID] = item.ID;
    }

    /// <summary>
    /// Clears the mark on every row currently in the list, so only the clicked row ends up marked.
    /// </summary>
    private void HideAllCheckmarks()
    {
        for (int i = 0; i < ChrSettingList.Count; i++)
        {
            Transform tran = ChrSettingList.GetItemInList(i);
            TransformContainer tf = mContainer[tran];
            tf["Checkmark"].Active = false;
        }
    }


    /// <summary>
    /// Looks up the selected setting and asks for confirmation in a yes/no prompt. On yes, it
    /// removes CurrentID from the current type's map, clears the selection and reloads the list,
    /// which then selects the first remaining entry.
    /// </summary>
    private void OnDeleteSettingBtn()
    {
        CharacterSetting data = CharacterModel.Instance.GetChrSetting((ChrSettingType)CurrentSettingType, CurrentID);
        if (data == null)
        {
            return;
        }
        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                CharacterModel.Instance.mChrSettingMaps[CurrentSettingType].Remove(CurrentID);
                CurrentID = string.Empty;
                UpdateSettingList(false);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Buttons =  PromptButton.Yes | PromptButton.No,
            Content = "是否删除" + data.Name,
            Callback = callback,
        });
    }

    /// <summary>
    /// Relabels the marked row with the name and ID of the setting found under ID. OnEndEditName
    /// passes CurrentID, which is the setting of the marked row.
    /// </summary>
    public void UpdateSettingItem(string ID)
    {
        for (int i = 0; i < ChrSettingList.Count; i++)
        {
            Transform tran = ChrSettingList.GetItemInList(i);
            TransformContainer tf = mContainer[tran];
            if (tf["Checkmark"].Active)
            {
                CharacterSetting data = CharacterModel.Instance.GetChrSetting((ChrSettingType)CurrentSettingType, ID);
                if (data != null)
                {
                    tf["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}（{1}）", data.Name, data.ID);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Loads mChrSetting from CurrentID and pushes its values into every control on the right. The
    /// section refreshes read mChrSetting, so they run only after it is set here.
    /// </summary>
    public void ShowChrSettingInfo()
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            mContainer["RightRoot"].Active = true;
            mChrSetting = CharacterModel.Instance.mChrSettingMaps[CurrentSettingType][CurrentID];
            mContainer["NameRoot"]["InputField"].InputField.text = mChrSetting.Name;
            mContainer["DescRoot"]["Desc"]["Text"].Text.text = mChrSetting.GetDesc();
            mContainer["WeightRoot"]["InputField"].InputField.text = mChrSetting.Weight.ToString();
            // Share of the type's total weight. With weights 10, 30 and 60 in the type, a setting
            // of weight 10 gives 10 / 100 = 0.1, shown with the P format as a percentage. The
            // total includes settings hidden by the mod filter.
            mContainer["TotalWeight"].Text.text = LocalizationManager.Instance.Format("{0:P}", mChrSetting.Weight* 1f / GetTotalWeight());
            // Switch-off is allowed while the toggle is set from data and forbidden again
            // afterwards. Setting isOn raises the toggle's listener, which writes the flag back,
            // and any GenderFlag other than 0 or 1 selects the third toggle.
            mContainer["GenderRoot"].ToggleGroup.allowSwitchOff = true;
            if (mChrSetting.GenderFlag == 0)
            {
                AllToggle.isOn = true;
            }
            else if (mChrSetting.GenderFlag == 1)
            {
                MaleToggle.isOn = true;
            }
            else
            {
                FemaleToggle.isOn = true;
            }
            mContainer["GenderRoot"].ToggleGroup.allowSwitchOff = false;
            UpdateContent();
            for (int i = 0; i < ChrSettingUsages.Count; i++)
            {
                TransformContainer tf = mContainer[UsageToggleList.GetItem(i)];
                // SetIsOnWithoutNotify keeps the usage listeners from rewriting the flags while
                // the toggles are loaded.
                tf.Toggle.SetIsOnWithoutNotify(mChrSetting.HasUsage(ChrSettingUsages[i]));
            }
        }
        else
        {
            mContainer["RightRoot"].Active = false;
        }
    }

    /// <summary>
    /// j counts forbiddable entries only, matching the row order made by InitWorkRoot. type keeps
    /// the dispatch key that is stored in BanJobs.
    /// </summary>
    public void UpdateWorkList()
    {
        for (int i = 0, j=0; i < 36; i++)
        {
            DispatchInfo info = CharacterModel.Instance.mGameData.DispatchInfoMap[i];
            if (info.CanForbid)
            {
                int type = i;
                Toggle tf = mContainer[mWorkList.GetItem(j)]["Toggle"].Toggle;
                // Old listeners are removed before isOn is set, so loading the state does not call
                // OnWorkToggle and alter BanJobs. The new listener is added afterwards.
                tf.onValueChanged.RemoveAllListeners();
                tf.isOn = mChrSetting.BanJobs != null && mChrSetting.BanJobs.Contains(type);
                tf.onValueChanged.AddListener((isOn) =>
                {
                    OnWorkToggle(type, isOn);
                });
                j++;
            }
        }
    }
    
    
    private void UpdatePropertyList()
    {
        // Passes the selected ID and type to the property editor component, which was initialised
        // in Init for character-setting use.
        PropertyEditComponent.Show(CurrentID, CurrentSettingType);
    }
    
    /// <summary>
    /// Refreshes each detail section from mChrSetting. ShowChrSettingInfo calls this after setting
    /// mChrSetting.
    /// </summary>
    public void UpdateContent()
    {
        UpdatePropertyList();
        
        UpdateWorkList();
        
        ShowMartialSkills();
        
        ShowKnowledgeList();
        
        ShowCharacteristicList();
        
        ShowInclusiveCharacteristicList();
        
        UpdateEquipList();

    }


  
    /// <summary>
    /// Writes the name into the setting as soon as editing ends and relabels the marked row. It is
    /// ignored when nothing is selected.
    /// </summary>
    public void OnEndEditName(string content)
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            mChrSetting.Name = content;
            UpdateSettingItem(CurrentID);
        }
    }

    /// <summary>
    /// Base settings (ModID 0) edit Desc as a localization key number through the localization
    /// picker. Mod settings edit Desc as plain text in the string editor.
    /// </summary>
    public void OnDescBtn()
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            if (mChrSetting.ModID == 0)
            {
                Action<int> callback = (id) =>
                {
                    mChrSetting.Desc = id.ToString();
                    mContainer["DescRoot"]["Desc"]["Text"].Text.text = LocalizationManager.Instance.GetText(mChrSetting.Desc);
                };
                int xId;
                // A Desc that is not an integer opens the picker at 14500. The "-1" given to new
                // base settings does parse, so for those the picker opens at -1.
                if (!int.TryParse(mChrSetting.Desc, out xId))
                {
                    xId = 14500;
                }
                UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization, xId, callback);
            }
            else
            {
                Action<string> callback = (value) =>
                {
                    mChrSetting.Desc = value;
                    mContainer["DescRoot"]["Desc"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                    new EditorStringArgs(mChrSetting.Desc, callback, TMP_InputField.LineType.MultiLineSubmit));
            }
        }
    }

    /// <summary>
    /// An empty field counts as 0, and the field is rewritten to show it. The weight is then stored
    /// and the percentage refreshed the same way as in ShowChrSettingInfo.
    /// </summary>
    private void OnEndEditWeight(string value)
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            if (value.Length == 0)
            {
                value = "0";
                mContainer["WeightRoot"]["InputField"].InputField.text = "0";
            }
            int intValue = int.Parse(value);
            mChrSetting.Weight = intValue;
            mContainer["TotalWeight"].Text.text = LocalizationManager.Instance.Format("{0:P}",  mChrSetting.Weight* 1f / GetTotalWeight());
        }
    }

    /// <summary>
    /// Sums Weight over every setting of the current type, whatever its mod. When all weights are
    /// 0, the float division in the callers yields NaN.
    /// </summary>
    private int GetTotalWeight()
    {
        int total = 0;
        var chrSettings = CharacterModel.Instance.mChrSettingMaps[CurrentSettingType];
        foreach (var chrSettingPair in chrSettings)
        {
            total += chrSettingPair.Value.Weight;
        }

        return total;
    }

    public void OnSaveBtnClick()
    {
        // Saves through CharacterModel, using mModID as the mod whose settings are written.
        CharacterModel.Instance.SaveAllChrSettings(mModID);
    }

    /// <summary>
    /// Destroys and recreates the rows, one per skill key in the map's enumeration order, so the
    /// row index matches the index passed to UpdateMartialSkillItem.
    /// </summary>
    public void ShowMartialSkills()
    {
        mMartialSkillList.Clear();
        int index = 0;
        if (mChrSetting.MartialSkillMap != null)
        {
            foreach (var martialSkill in mChrSetting.MartialSkillMap)
            {
                string id = martialSkill.Key;
                mMartialSkillList.InstantiateItem();
                UpdateMartialSkillItem(index++, id);
            }
        }
    }

    /// <summary>
    /// Fills one row and binds its level field and delete button. The closures capture index and
    /// skillID, so they stay correct only until the next full rebuild.
    /// </summary>
    public void UpdateMartialSkillItem(int index, string skillID)
    {
        TransformContainer tf = mContainer[mMartialSkillList.GetItem(index)];
        MartialSkillInfo info = MartialSkillModel.Instance.GetSkillInfoByID(skillID);
        tf["Name"].Text.text = info.GetName();
        tf["Level"].InputField.text = mChrSetting.MartialSkillMap[skillID].ToString();
        tf["Level"].SetInputFieldOnEndEdit((value) =>
        {
            OnEndEditMartialSkillLevel(index, skillID, value);
        });
        tf["DeleteBtn"].SetButtonOnClick(() =>
        {
            OnDeleteMartialSkillBtnClick(skillID);
        });
    }

    public void OnDeleteMartialSkillBtnClick(string skillID)
    {
        mChrSetting.MartialSkillMap.Remove(skillID);
        if (mChrSetting.MartialSkillMap.Count == 0)
        {
            mChrSetting.MartialSkillMap = null;
        }
        ShowMartialSkills();
    }

    public void OnEndEditMartialSkillLevel(int index, string skillID, string value)
    {
        int level;
        // Unparsable text leaves level at 0, which the clamp raises to 1. For example, "abc"
        // becomes 1 and "900" becomes 500, and the field then shows the clamped value.
        int.TryParse(value, out level);
        level = Mathf.Clamp(level, 1, 500);
        mChrSetting.MartialSkillMap[skillID] = level;
        TransformContainer tf = mContainer[mMartialSkillList.GetItem(index)];
        tf["Level"].InputField.text = level.ToString();
    }

    public void OnAddMartialSkillBtnClick()
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            List<string> exceptions;
            // GetSkillList(-1, ...) fills a pooled list that is passed to the selection panel as
            // its exceptions. The list goes back to the pool when the using block ends.
            using (ListPool<string>.Block(out exceptions))
            {
                MartialSkillModel.Instance.GetSkillList(-1, exceptions);
                Action<List<string>> callback = (list) =>
                {
                    if (mChrSetting.MartialSkillMap == null)
                    {
                        mChrSetting.MartialSkillMap = new Dictionary<string, int>();
                    }
                    foreach (string skillID in list)
                    {
                        // Skills already in the map are skipped. A new skill is added at level 1
                        // and gets a row at index Count - 1, after the existing rows.
                        if (!mChrSetting.MartialSkillMap.ContainsKey(skillID))
                        {
                            mChrSetting.MartialSkillMap.Add(skillID, 1);
                            mMartialSkillList.InstantiateItem();
                            UpdateMartialSkillItem(mChrSetting.MartialSkillMap.Count - 1, skillID);
                        }
                    }
                };
                PanelSelectMartialSkill.SetArgs(exceptions, callback, int.MaxValue, -1);
                UIManager.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
            }
        }
    }

    /// <summary>
    /// Rebuilds the knowledge rows with the same pattern as ShowMartialSkills.
    /// </summary>
    public void ShowKnowledgeList()
    {
        mKnowledgeList.Clear();
        int index = 0;
        if (mChrSetting.KnowledgeMap != null)
        {
            foreach (var knowledgePair in mChrSetting.KnowledgeMap)
            {
                string id = knowledgePair.Key;
                mKnowledgeList.InstantiateItem();
                UpdateKnowledgeItem(index++, id);
            }
        }
    }

    public void UpdateKnowledgeItem(int index, string skillID)
    {
        TransformContainer tf = mContainer[mKnowledgeList.GetItem(index)];
        KnowledgeSkillInfo info = KnowledgeModel.Instance.GetKnowledgeInfoByID(skillID);
        tf["Name"].Text.text = info.GetName();
        tf["Level"].InputField.text = mChrSetting.KnowledgeMap[skillID].ToString();
        tf["Level"].SetInputFieldOnEndEdit((value) =>
        {
            OnEndEditKnowledgeLevel(index, skillID, value);
        });
        tf["DeleteBtn"].SetButtonOnClick(() =>
        {
            OnDeleteKnowledgeBtnClick(skillID);
        });
    }

    public void OnEndEditKnowledgeLevel(int index, string skillID, string value)
    {
        int level;
        int.TryParse(value, out level);
        // Knowledge levels may be negative: the range is -500 to 500. Unparsable text gives 0,
        // which the clamp leaves at 0.
        level = Mathf.Clamp(level, -500, 500);
        mChrSetting.KnowledgeMap[skillID] = level;
        TransformContainer tf = mContainer[mKnowledgeList.GetItem(index)];
        tf["Level"].InputField.text = level.ToString();
    }

    public void OnDeleteKnowledgeBtnClick(string skillID)
    {
        mChrSetting.KnowledgeMap.Remove(skillID);
        if (mChrSetting.KnowledgeMap.Count == 0)
        {
            mChrSetting.KnowledgeMap = null;
        }
        ShowKnowledgeList();
    }

    public void OnAddKnowledgeBtnClick()
    {
        if (!string.IsNullOrEmpty(CurrentID))
        {
            Action<List<string>> callback = (knowledgeIDList) =>
            {
                if (mChrSetting.KnowledgeMap == null)
                {
                    mChrSetting.KnowledgeMap = new Dictionary<string, int>();
                }
                foreach (string knowledgeID in knowledgeIDList)
                {
                    // The indexer assignment resets a knowledge that is already present to level
                    // 1, and then the whole list is rebuilt.
                    mChrSetting.KnowledgeMap[knowledgeID] = 1;
                }
                ShowKnowledgeList();
            };
            // The selector receives every knowledge ID known to KnowledgeModel, with no count
            // limit.
            SelectKnowledgeArgs args = new SelectKnowledgeArgs()
            {
                KnowledgeIDList = new List<string>(KnowledgeModel.Instance.GetAllKnowledgeSkillInfos().Keys),
                MaxCount = int.MaxValue,
                Callback = callback,
                ChrID = -1,
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
        }
    }
    
    /// <summary>
    /// Lists excluded characteristics. IDs that GetCharacteristic cannot resolve get no row but
    /// stay in the data.
    /// </summary>
    public void ShowCharacteristicList()
    {
        mExcludeCharacteristicList.Clear();
        if (mChrSetting.ExclusiveCharacteristics != null)
        {
            for (int i = 0; i < mChrSetting.ExclusiveCharacteristics.Count; i++)
            {
                string id = mChrSetting.ExclusiveCharacteristics[i];
                Characteristic characteristic = CharacterModel.Instance.GetCharacteristic(id);
                if (characteristic == null)
                {
                    continue;
                }
                TransformContainer tf = mContainer[mExcludeCharacteristicList.InstantiateItem()];
                tf["Name"].Text.text = characteristic.Name;
                // The delete closure captures the ID rather than the index, and rebuilds the list
                // after removal.
                tf["DeleteBtn"].SetButtonOnClick(() =>
                {
                    mChrSetting.ExclusiveCharacteristics.Remove(id);
                    if (mChrSetting.ExclusiveCharacteristics.Count == 0)
                    {
                        mChrSetting.ExclusiveCharacteristics = null;
                    }
                    ShowCharacteristicList();
                });
            }
            
        }
    }

    public void OnAddExcludeCharacteristicBtn()
    {
        // Adds each chosen characteristic once, ignoring ones already listed, then rebuilds the
        // rows.
        Action<List<string>> callback = (list) =>
        {
            if (mChrSetting.ExclusiveCharacteristics == null)
            {
                mChrSetting.ExclusiveCharacteristics = new List<string>();
            }
            foreach (string characteristicID in list)
            {
                if (!mChrSetting.ExclusiveCharacteristics.Contains(characteristicID))
                {
                    mChrSetting.ExclusiveCharacteristics.Add(characteristicID);
                }
            }
            ShowCharacteristicList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacteristic, false, callback);
    }

    /// <summary>
    /// Mirrors ShowCharacteristicList for the inclusive list, including skipping unresolved IDs.
    /// </summary>
    public void ShowInclusiveCharacteristicList()
    {
        mIncludeCharacteristicList.Clear();
        if (mChrSetting.InclusiveCharacteristics != null)
        {
            for (int i = 0; i < mChrSetting.InclusiveCharacteristics.Count; i++)
            {
                string id = mChrSetting.InclusiveCharacteristics[i];
                Characteristic characteristic = CharacterModel.Instance.GetCharacteristic(id);
                if (characteristic == null)
                {
                    continue;
                }
                TransformContainer tf = mContainer[mIncludeCharacteristicList.InstantiateItem()];
                tf["Name"].Text.text = characteristic.Name;
                tf["DeleteBtn"].SetButtonOnClick(() =>
                {
                    mChrSetting.InclusiveCharacteristics.Remove(id);
                    if(mChrSetting.InclusiveCharacteristics.Count == 0)
                    {
                        mChrSetting.InclusiveCharacteristics = null;
                    }
                    ShowInclusiveCharacteristicList();
                });
            }
        }
    }

    public void OnAddInclusiveCharacteristicBtn()
    {
        // Mirrors the exclusive add: new IDs are appended once, then the inclusive rows are
        // rebuilt.
        Action<List<string>> callback = (list) =>
        {
            if (mChrSetting.InclusiveCharacteristics == null)
            {
                mChrSetting.InclusiveCharacteristics = new List<string>();
            }
            foreach (string characteristicID in list)
            {
                if (!mChrSetting.InclusiveCharacteristics.Contains(characteristicID))
                {
                    mChrSetting.InclusiveCharacteristics.Add(characteristicID);
                }
            }
            ShowInclusiveCharacteristicList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacteristic, false, callback);
    }

    /// <summary>
    /// Creates rows for equipment positions 0 to 4. Each row's dropdown is filled in the order of
    /// GetQualityInfos, so a dropdown index is the quality value read and written in
    /// UpdateEquipList.
    /// </summary>
    public void InitEquipRoot()
    {
        ItemQualityInfo[] qualityInfos = ItemModel.Instance.GetQualityInfos();
        for (int i = 0; i < 5; i++)
        {
            Transform tran = mEquipList.InstantiateItem();
            TransformContainer tf = mContainer[tran];
            EquipmentPositionInfo posInfo = ItemModel.Instance.GetEquipmentPositionInfo(i);
            tf["EquipPosNameText"].Text.text = LocalizationManager.Instance.GetText(posInfo.NameID);
            tf["EquipQualityDropdown"].Dropdown.ClearOptions();
            List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
            for (int j = 0; j < qualityInfos.Length; j++)
            {
                ItemQualityInfo qualityInfo = qualityInfos[j];
                string qualitytext = LocalizationManager.Instance.GetText(qualityInfo.NameID);
                Dropdown.OptionData data = new Dropdown.OptionData(qualitytext);
                list.Add(data);
            }
            tf["EquipQualityDropdown"].Dropdown.AddOptions(list);
        }
    }

    /// <summary>
    /// For each of the five positions, shows DetailRoot when EquipMap holds an item there and
    /// EmptyRoot otherwise. Every button is rebound so its closure sees the current item.
    /// </summary>
    private void UpdateEquipList()
    {
        for (int i = 0; i < 5; i++)
        {
            ItemData equipItemData;
            Transform tran = mEquipList.GetItem(i);
            TransformContainer tf = mContainer[tran];
            if (mChrSetting.EquipMap!=null&&mChrSetting.EquipMap.TryGetValue(i, out equipItemData))
            {
                tf.Switch("DetailRoot");
                // info stays null when the lookup fails, and itemName is then null.
                ItemModel.Instance.TryGetItemInfo(equipItemData.InfoID, out ItemInfo info);
                string itemName = info?.GetText("Name");
                Func<PanelBase> showTips = () =>
                {
                    var args = ItemDetailUIArgs.Get();
                    args.Item = equipItemData;
                    var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                };
                tf["EquipNameText"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, showTips);
                tf["EquipNameText"].Text.text = itemName;
                // Listeners are removed before the value is set, so loading the stored quality
                // does not call SetProperty. The caption is set from the option at that index.
                tf["EquipQualityDropdown"].Dropdown.onValueChanged.RemoveAllListeners();
                int currentQuality = equipItemData.GetProperty(ItemProperty.Quality);
                tf["EquipQualityDropdown"].Dropdown.value = currentQuality;
                tf["EquipQualityDropdown"].Dropdown.captionText.text = tf["EquipQualityDropdown"].Dropdown.options[currentQuality].text;
                tf["EquipQualityDropdown"].Dropdown.onValueChanged.AddListener((quality) =>
                {
                    // A quality change writes into the ItemData stored in EquipMap, then rebuilds
                    // all five rows.
                    equipItemData.SetProperty(ItemProperty.Quality, quality);
                    UpdateEquipList();
                });
                int equipPosID = i;
                tf["GetOffBtn"].SetButtonOnClick(() =>
                {
                    mChrSetting.EquipMap.Remove(equipPosID);
                    if (mChrSetting.EquipMap.Count == 0)
                    {
                        mChrSetting.EquipMap = null;
                    }
                    UpdateEquipList();
                });
            }
            else
            {
                tf.Switch("EmptyRoot");
                int equipPosID = i;
                tf["WearBtn"].SetButtonOnClick(() =>
                {
                    // Only the first selected item info ID is used, and the generated item
                    // replaces whatever this position held.
                    Action<List<string>> callback = (itemInfoIDs) =>
                    {
                        if (mChrSetting.EquipMap == null)
                        {
                            mChrSetting.EquipMap = new Dictionary<int, ItemData>();
                        }
                
                        var item = ItemModel.Instance.GenerateItemDataFromInfoByEditor(itemInfoIDs[0],1,0);
                        mChrSetting.EquipMap[equipPosID] = item;

                        UpdateEquipList();
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, ItemModel.Instance.GetEquipInfoListByPos(equipPosID), 1, callback);
                });
            }
            
        }
    }
    
}

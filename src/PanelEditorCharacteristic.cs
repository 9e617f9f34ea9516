/*
 * Edits the game's characteristics (traits), which are held in CharacterModel.mCharacteristicMap.
 * Show sets a mod filter and rebuilds the left-hand list. Selecting a row stores its key in
 * mCurID, and ShowInfo then binds every editor widget to that entry through mCharacteristic.
 * Widget callbacks write straight into that shared object, so edits stay in memory until the save
 * button calls SaveAllCharacteristics. Init must run before Show, because it builds the flag rows
 * and dropdown options that ShowInfo later addresses by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelEditorCharacteristic : PanelBase
{
    public EditorPanel EditorPanel;
    public ItemList mCharacteristicList;
    public ItemList mFlagsList;
    public ItemList ModifierList;
    public ItemList MutexList;

    public CharacterPropertyEdit PropertyEditComponent;

    /// <summary>
    /// The entry being edited, fetched from mCharacteristicMap in ShowInfo; callbacks mutate this
    /// object in place, so changes show up in the model immediately.
    /// </summary>
    Characteristic mCharacteristic = null;
    /// <summary>
    /// Key of the selected entry; null or empty means nothing is selected, which makes the flag
    /// toggles and the name/description handlers do nothing.
    /// </summary>
    string mCurID;

    /// <summary>
    /// Flag values in the same order as the rows created in mFlagsList, so row i in ShowInfo always
    /// corresponds to CharacteristicFlagList[i].
    /// </summary>
    List<CharacteristicFlags> CharacteristicFlagList = new List<CharacteristicFlags>();
    /// <summary>
    /// Maps each listed characteristic ID to its row transform; rebuilt by UpdateCharacteristicList
    /// and read by UpdateCharacteristicItem to relabel a single row.
    /// </summary>
    Dictionary<string, Transform> UIMap = new Dictionary<string, Transform>();
    /// <summary>
    /// Dropdown index to item subtype key: index 0 holds -1 for the first option, then keys follow
    /// ItemSubTypeInfoMap enumeration order, matching the options added to both dropdowns. For
    /// example, keys 5 and 8 give SubTypeList [-1, 5, 8], so option 2 means subtype 8.
    /// </summary>
    List<int> SubTypeList = new List<int>();

    Dropdown favorTypeDropdown;
    Dropdown hateTypeDropdown;

    /// <summary>
    /// Zero lists every characteristic; any other value lists only entries with that ModID and is
    /// stamped on newly created ones.
    /// </summary>
    ulong mModID;

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("新建", OnCreateBtnClick);
        EditorPanel.CreateButton("保存", OnSaveBtnClick);
        EditorPanel.CreateButton("删除", OnDeleteBtn);

        PropertyEditComponent.Init(CharacterPropertyEdit.Usage.Characteristic);
        MutexList.Init();
        mCharacteristicList.Init();
        mFlagsList.Init();

        // 初始化特性类型
        var typeArr = Enum.GetValues(typeof(CharacteristicFlags));
        // One toggle row per enum value; the closure captures its own flag, so each toggle only
        // sets or clears that bit.
        foreach (CharacteristicFlags flag in typeArr)
        {
            CharacteristicFlagList.Add(flag);
            var go = mFlagsList.InstantiateItem();
            TransformContainer trans = mContainer[go];
            trans["Name"].Text.text = flag.ToChinese();
            trans.ToolTip.Init(PanelEnum.ToolTip, flag.GetCustomTooltip());
            trans.SetToggleOnValueChanged((bool isOn) =>
            {
                // ShowInfo assigns isOn for each row, which fires this callback, but mCurID is
                // already set then, so it just rewrites the bit to the value it already has.
                if (string.IsNullOrEmpty(mCurID))
                {
                    return;
                }
                if (isOn)
                {
                    // Sets the bit, e.g. Flags 0b01 with flag 0b10 becomes 0b11.
                    mCharacteristic.Flags |= flag;
                }
                else
                {
                    // Clears only this bit, e.g. 0b11 with flag 0b10 becomes 0b01.
                    mCharacteristic.Flags &= ~flag;
                }
            });
        }

        // 初始化物品子类型
        ModifierList.Init();
        favorTypeDropdown = mContainer["FavorItemType"]["TypeDropdown"].Dropdown;
        hateTypeDropdown = mContainer["HateItemType"]["TypeDropdown"].Dropdown;
        favorTypeDropdown.ClearOptions();
        hateTypeDropdown.ClearOptions();
        // First option pairs with the -1 at SubTypeList[0], the value OnCreateBtnClick gives
        // FavorItemType and HateItemType.
        favorTypeDropdown.options.Add(new Dropdown.OptionData("无"));
        hateTypeDropdown.options.Add(new Dropdown.OptionData("无"));
        SubTypeList.Add(-1);
        foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap)
        {
            SubTypeList.Add(pair.Key);
            var data = pair.Value;
            var text = Singleton<LocalizationManager>.Instance.GetText(data.NameID);
            var option = new Dropdown.OptionData(text);
            // The same OptionData instance is added to both dropdowns, so their option lists stay
            // index-aligned with SubTypeList.
            favorTypeDropdown.options.Add(option);
            hateTypeDropdown.options.Add(option);
        }

        mContainer["NameRoot"]["Name"].SetInputFieldOnEndEdit(OnNameEndEdit);
        mContainer["DescRoot"]["Desc"].SetInputFieldOnEndEdit(OnDescEndEdit);

        // 添加替换修正
        mContainer["AddModifierBtn"].SetButtonOnClick(() =>
        {
            // A picked modifier is mapped to itself; the replacement target is set later through
            // the Modifier1 button built in UpdateModifierList. Picking a key that already exists
            // resets its replacement to itself.
            Action<string> addAction = (string modifierID) => 
            {
                if (mCharacteristic.ReplaceModifierMap == null)
                {
                    mCharacteristic.ReplaceModifierMap = new Dictionary<string, string>();
                }
                mCharacteristic.ReplaceModifierMap[modifierID] = modifierID;
                UpdateModifierList();
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorModifier, addAction, null);
        });

        // 添加互斥
        mContainer["AddMutexBtn"].SetButtonOnClick(() =>
        {
            // Records the exclusion on both sides: each selected ID is added to this entry's list
            // and this ID to the other entry's list. The current ID and duplicates are skipped. An
            // empty result changes nothing and skips the refresh.
            Action<List<string>> actionCB = (List<string> resultList) =>
            {
                if (resultList.Count > 0)
                {
                    if (mCharacteristic.MutexList == null)
                    {
                        mCharacteristic.MutexList = new List<string>();
                    }
                    foreach (var chrID in resultList)
                    {
                        if (mCurID == chrID)
                        {
                            continue;
                        }
                        if (!mCharacteristic.MutexList.Contains(chrID))
                        {
                            mCharacteristic.MutexList.Add(chrID);
                            var characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(chrID);
                            if (characteristic.MutexList == null)
                            {
                                characteristic.MutexList = new List<string>();
                            }
                            if (!characteristic.MutexList.Contains(mCurID))
                            {
                                characteristic.MutexList.Add(mCurID);
                            }
                        }
                    }
                    
                    UpdateMutexList();
                }
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacteristic, false, actionCB);
        });

        // 设置喜好技能
        mContainer["FavorSkillBtn"].SetButtonOnClick(() =>
        {
            Action<List<string>> addAction = (List<string> knowledgeIDList) =>
            {
                // The picker is limited to one choice via MaxCount, so only the first ID is used.
                mCharacteristic.FavorKnowledge = knowledgeIDList[0];
                // The null-conditional makes an ID with no knowledge info show an empty label
                // instead of throwing.
                mContainer["FavorSkillBtn"]["Text"].Text.text = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(mCharacteristic.FavorKnowledge)?.GetName();
            };

            var args = new SelectKnowledgeArgs()
            {
                KnowledgeIDList = new List<string>(SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos().Keys),
                MaxCount = 1,
                Callback = addAction,
                ChrID = -1,
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
        });

        // 清除喜好技能
        mContainer["ClearFavorSkillBtn"].SetButtonOnClick(() =>
        {
            // Clearing sets the field to null, which ShowInfo later renders as an empty label
            // through the same null-conditional lookup.
            mCharacteristic.FavorKnowledge = null;
            mContainer["FavorSkillBtn"]["Text"].Text.text = null;
        });

        // 设置厌恶技能
        mContainer["HateSkillBtn"].SetButtonOnClick(() =>
        {
            // Mirrors the favor picker but writes HateKnowledge and its button label.
            Action<List<string>> addAction = (List<string> knowledgeIDList) =>
            {
                mCharacteristic.HateKnowledge = knowledgeIDList[0];
                mContainer["HateSkillBtn"]["Text"].Text.text = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(mCharacteristic.HateKnowledge)?.GetName();
            };

            var args = new SelectKnowledgeArgs()
            {
                KnowledgeIDList = new List<string>(SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos().Keys),
                MaxCount = 1,
                Callback = addAction,
                ChrID = -1,
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
        });

        // 清除厌恶技能
        mContainer["ClearHateSkillBtn"].SetButtonOnClick(() =>
        {
            mCharacteristic.HateKnowledge = null;
            mContainer["HateSkillBtn"]["Text"].Text.text = null;
        });
    }

    public override void UnInit()
    {
        PropertyEditComponent.UnInit();
    }

    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            // The argument is unboxed straight to ulong, so it must be a boxed ulong; a boxed int
            // would throw InvalidCastException.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        // Every Show rebuilds the list, dropping any previous selection and selecting the first
        // row if there is one.
        UpdateCharacteristicList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    public void OnCreateBtnClick()
    {
        
        Action<string> addAction = (string newID) =>
        {
            // The ID returned by CheckInfoID, not the typed text, becomes the key and is the one
            // checked for duplicates.
            newID = Custom.Util.CheckInfoID(newID, mModID);
            if (!SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap.ContainsKey(newID))
            {
                Characteristic info = new Characteristic();
                info.ID = newID;
                info.ModID = mModID;
                info.Name = "特性" + newID;
                info.Desc = "描述" + newID;
                info.FavorItemType = -1;
                info.HateItemType = -1;
                SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap.Add(info.ID, info);

                // The rebuild selects the first row, which is not necessarily the new entry.
                UpdateCharacteristicList();
            }
            else
            {
                // An existing key only opens a prompt; the map is left unchanged.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Content = "已存在相同ID的特性", YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Buttons = PromptButton.Yes});
            }
        };

        // Opens a single-line text editor starting empty; addAction runs with the entered ID.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.SingleLine, addAction));

    }

    public void UpdateCharacteristicList()
    {
        // Selection is cleared and the detail pane hidden before rebuilding, so no editor stays
        // bound to a row that no longer exists.
        mCurID = string.Empty;
        mCharacteristicList.Clear();
        UIMap.Clear();
        mContainer["RightRoot"].Active = false;
        if (SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap != null)
        {
            foreach (var pair in SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap)
            {
                string id = pair.Key;
                Characteristic chrInfo = SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap[id];
                // With a nonzero mod filter, entries from other mods are not listed.
                if (mModID != 0 && mModID != chrInfo.ModID)
                {
                    continue;
                }
                var go = mCharacteristicList.InstantiateItem();
                TransformContainer trans = mContainer[go];
                UIMap[id] = trans.transform;
                trans["Name"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", chrInfo.Name, chrInfo.ID);
                trans.SetToggleOnValueChanged((bool isOn) =>
                {
                    // Only the row being switched on acts; switching off is ignored, so selection
                    // follows whichever row becomes on.
                    if (isOn)
                    {
                        mCurID = id;
                        ShowInfo();
                    }
                });
                trans.Toggle.isOn = false;
            }
            // Turning the first row on fires its callback, which sets mCurID and calls ShowInfo.
            // With no rows, mCurID stays empty and the pane stays hidden.
            if (mCharacteristicList.Count > 0)
            {
                mContainer[mCharacteristicList.GetItem(0)].Toggle.isOn = true;
            }

        }
    }

    public void UpdateCharacteristicItem(string id)
    {
        // The id must be in UIMap, and the label is built from mCharacteristic, so callers pass
        // mCurID to keep the two in step.
        TransformContainer trans = mContainer[UIMap[id]];
        trans["Name"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", mCharacteristic.Name, mCharacteristic.ID);
    }

    public void ShowInfo()
    {
        if (!string.IsNullOrEmpty(mCurID))
        {
            mContainer["RightRoot"].Active = true;
            // The lookup throws if mCurID is no longer a key, so deletions must clear or rebuild
            // the selection first.
            mCharacteristic = SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap[mCurID];
            mContainer["NameRoot"]["Name"].InputField.text = mCharacteristic.Name;
            mContainer["DescRoot"]["Desc"].InputField.text = mCharacteristic.Desc;

            // 更新属性修改列表
            UpdatePropertyList();

            // 更新CharacteristicFlags
            for (int i = 0; i < CharacteristicFlagList.Count; i++)
            {
                // Relies on mFlagsList items keeping creation order so index i matches
                // CharacteristicFlagList[i].
                TransformContainer trans = mContainer[mFlagsList.GetItem(i)];
                trans.Toggle.isOn = mCharacteristic.CheckFlag(CharacteristicFlagList[i]);
            }
            
            // Listeners are removed before assigning value, because the Dropdown value setter
            // fires onValueChanged and would otherwise write the loaded value back. Removing them
            // also stops handlers from piling up across selections.
            favorTypeDropdown.onValueChanged.RemoveAllListeners();
            hateTypeDropdown.onValueChanged.RemoveAllListeners();

            favorTypeDropdown.value = SubTypeList.IndexOf(mCharacteristic.FavorItemType);
            hateTypeDropdown.value = SubTypeList.IndexOf(mCharacteristic.HateItemType);

            favorTypeDropdown.onValueChanged.AddListener(OnFavorTypeDropdownValueChanged);
            favorTypeDropdown.RefreshShownValue();

            hateTypeDropdown.onValueChanged.AddListener(OnHateTypeDropdownValueChanged);
            hateTypeDropdown.RefreshShownValue();

            UpdateMutexList();
            UpdateModifierList();
            mContainer["FavorSkillBtn"]["Text"].Text.text = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(mCharacteristic.FavorKnowledge)?.GetName();
            mContainer["HateSkillBtn"]["Text"].Text.text = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(mCharacteristic.HateKnowledge)?.GetName();

            // Same remove, assign, re-add pattern as the dropdowns: loading does not write back,
            // and each selection leaves exactly one listener bound to the current entry.
            Toggle randomToggle = mContainer["RandomToggle"].Toggle;
            randomToggle.onValueChanged.RemoveAllListeners();
            randomToggle.isOn = mCharacteristic.CanRandom;
            randomToggle.onValueChanged.AddListener((bool isOn) => 
            {
                mCharacteristic.CanRandom = isOn;
            });
            
            Toggle playerToggle = mContainer["PlayerToggle"].Toggle;
            playerToggle.onValueChanged.RemoveAllListeners();
            playerToggle.isOn = mCharacteristic.OnlyIdleMan;
            playerToggle.onValueChanged.AddListener((bool isOn) =>
            {
                mCharacteristic.OnlyIdleMan = isOn;
            });
        }
        else
        {
            mContainer["RightRoot"].Active = false;
        }
    }

    private void UpdateMutexList()
    {
        // Rebuilds one row per mutex ID; IDs with no matching characteristic get no row but stay
        // in the list.
        MutexList.Clear();
        if (mCharacteristic.MutexList != null)
        {
            foreach (var id in mCharacteristic.MutexList)
            {
                var insCharacteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(id);
                if (insCharacteristic != null)
                {
                    TransformContainer trans = mContainer[MutexList.InstantiateItem()];
                    trans["Name"].Text.text = insCharacteristic.Name;
                    // An emptied list is set back to null rather than left empty. This matches the
                    // null-means-none convention checked elsewhere. Both sides are removed here,
                    // so the other trait drops its entry too.
                    trans["DeleteBtn"].SetButtonOnClick(() => { mCharacteristic.MutexList.Remove(id); if (mCharacteristic.MutexList.Count == 0) { mCharacteristic.MutexList = null; } insCharacteristic.MutexList?.Remove(mCharacteristic.ID); if (insCharacteristic.MutexList != null && insCharacteristic.MutexList.Count == 0) { insCharacteristic.MutexList = null; } UpdateMutexList();});
                }
            }
        }
    }

    private void UpdateModifierList()
    {
        // One row per map entry: Modifier0 shows the key, Modifier1 the replacement. The buttons
        // run after the loop has ended, so removing from the map there does not disturb the
        // enumeration.
        ModifierList.Clear();
        if (mCharacteristic.ReplaceModifierMap != null)
        {
            foreach (var pair in mCharacteristic.ReplaceModifierMap)
            {
                var insModifier1 = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(pair.Key);
                var insModifier2 = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(pair.Value);
                TransformContainer trans = mContainer[ModifierList.InstantiateItem()];
                trans["Modifier0"].Text.text = insModifier1.GetText("Name");
                trans["Modifier1/Name"].Text.text = insModifier2.GetText("Name");
                // Delete removes the key and sets an emptied map back to null, matching the null
                // check above.
                trans["DeleteBtn"].SetButtonOnClick(() => { mCharacteristic.ReplaceModifierMap.Remove(pair.Key); if (mCharacteristic.ReplaceModifierMap.Count == 0) { mCharacteristic.ReplaceModifierMap = null; } UpdateModifierList(); });
                trans["Modifier1"].SetButtonOnClick(() => 
                {
                    Action<string> addAction = (string modifierID) =>
                    {
                        // Only the replacement value changes; the key the row was built for stays
                        // the same.
                        mCharacteristic.ReplaceModifierMap[pair.Key] = modifierID;
                        UpdateModifierList();
                    };
                    // The picker opens preloaded with the current replacement ID.
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorModifier, addAction, pair.Value);
                });
            }
        }
    }

    void OnFavorTypeDropdownValueChanged(int value)
    {
        // The index maps through SubTypeList, so option 0 stores -1.
        mCharacteristic.FavorItemType = SubTypeList[value];
    }
    void OnHateTypeDropdownValueChanged(int value)
    {
        mCharacteristic.HateItemType = SubTypeList[value];
    }

    private void UpdatePropertyList()
    {
        // Hands the entry's ID to the property editor, which shows that entry's property changes.
        PropertyEditComponent.Show(mCharacteristic.ID, -1);
    }

    private void OnDescEndEdit(string content)
    {
        if (!string.IsNullOrEmpty(mCurID))
        {
            // The list label shows name and ID only, but the row is still refreshed after a
            // description edit.
            mCharacteristic.Desc = content;
            UpdateCharacteristicItem(mCurID);
        }
    }

    private void OnNameEndEdit(string content)
    {
        if (!string.IsNullOrEmpty(mCurID))
        {
            mCharacteristic.Name = content;
            UpdateCharacteristicItem(mCurID);
        }
    }

    public void OnSaveBtnClick()
    {
        // Passes the current mod filter to CharacterModel. Every create, edit and delete made in
        // this panel exists only in memory until this runs.
        SingletonMonoBehaviour<CharacterModel>.Instance.SaveAllCharacteristics(mModID);
    }

    public void OnDeleteBtn()
    {
        // Deletion order: first strip this ID from every mutex partner, then remove the entry from
        // the map, then remove it from every character setting's inclusive and exclusive lists,
        // and finally clear the selection and rebuild. Partners missing from the map are skipped.
        if (!string.IsNullOrEmpty(mCurID))
        {
            if (mCharacteristic.MutexList != null)
            {
                foreach (var key in mCharacteristic.MutexList)
                {
                    var insCharacteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(key);
                    if (insCharacteristic == null)
                    {
                        continue;
                    }
                    insCharacteristic.MutexList?.Remove(mCharacteristic.ID);
                    // An emptied partner list is set back to null, matching the convention used in
                    // UpdateMutexList.
                    if (insCharacteristic.MutexList != null && insCharacteristic.MutexList.Count == 0)
                    {
                        insCharacteristic.MutexList = null;
                    }
                }
            }
            
            SingletonMonoBehaviour<CharacterModel>.Instance.mCharacteristicMap.Remove(mCurID);

            // 将所有默认有这些特性的角色移除掉这些特性
            foreach (var charSettingMap in SingletonMonoBehaviour<CharacterModel>.Instance.mChrSettingMaps)
            {
                foreach (var pair in charSettingMap)
                {
                    var value = pair.Value;
                    if (value.InclusiveCharacteristics != null && value.InclusiveCharacteristics.Contains(mCurID))
                    {
                        value.InclusiveCharacteristics.Remove(mCurID);
                    }
                    if (value.ExclusiveCharacteristics != null && value.ExclusiveCharacteristics.Contains(mCurID))
                    {
                        value.ExclusiveCharacteristics.Remove(mCurID);
                    }
                }
            }
            mCurID = null;
            // The rebuild selects the first remaining row, or hides the pane if none are left.
            UpdateCharacteristicList();
        }
    }
}

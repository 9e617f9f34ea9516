/*
 * Drives an item editor panel that edits one item at a time. Init wires every widget once. Show
 * takes an optional mod filter and selects a type. UpdateInfoList filters the item map into
 * CurrentItemInfoList, which backs a dynamic row list. Picking a row sets mCurrentItemInfo, the
 * single ItemInfo that almost every handler edits in place, and UpdateItemInfo copies its fields
 * back into the widgets. Handlers write straight into that object and refresh only the section
 * they touched, while a sub type change also strips data owned by other sub types. Show and Hide
 * take and return a pooled list, so they must stay paired.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using TMP_InputField = TMPro.TMP_InputField;
using Toggle = UnityEngine.UI.Toggle;

/// <summary>
/// Public fields are used directly as widgets. Most private widget fields are looked up through
/// mContainer by name in Init and kept for later refreshes.
/// </summary>
public class PanelEditorItem : PanelBase
{
    /// <summary>
    /// Hosts the toolbar. Init gives it a cancel callback and one button per editor action.
    /// </summary>
    public EditorPanel EditorPanel;
    /// <summary>
    /// Holds the poison effect rows created in Init by a loop of four. Row i edits PoisonEffects[i]
    /// of the current item.
    /// </summary>
    public ItemList PoisonEffectList;
    /// <summary>
    /// Rows are rebuilt from the current item's TriggerMap on every UpdateTriggerList call, one row
    /// per event key.
    /// </summary>
    public ItemList TriggerList;
    /// <summary>
    /// Turning this on creates a fresh TreatablePoison and turning it off sets it to null.
    /// Refreshes set it without notify so that showing an item never resets its poison data.
    /// </summary>
    public Toggle PoisonToggle;
    /// <summary>
    /// The three treat-poison boxes edit MaxCount, Value and CriticalValue. They are interactable
    /// only while the item has a TreatablePoison.
    /// </summary>
    public InputField TreatPoisonCountInput;
    public InputField TreatPoisonValueInput;
    public InputField TreatPoisonCritInput;
    /// <summary>
    /// Its text filters the item list by colorless name. Every change rebuilds the list, and a type
    /// switch clears it without notify.
    /// </summary>
    public TMP_InputField SearchInput;

    /// <summary>
    /// One row per ItemTypeInfo, built by UpdateTypeList. A row's position is the type index stored
    /// in mCurrentTypeIndex.
    /// </summary>
    private ItemList mTypeItemList;
    private InputField PaperMaxLevelInput;
    private InputField PaperExpInput;
    /// <summary>
    /// Dynamic list whose rows are bound by InitItem to entries of CurrentItemInfoList by index.
    /// </summary>
    private ItemList mItemInfoItemList;
    /// <summary>
    /// Its options run parallel to SubTypeList, so option index i stands for sub type
    /// SubTypeList[i].
    /// </summary>
    private Dropdown SubTypeDropdown;
    /// <summary>
    /// Option values are positions in the ItemModel unit array, and the chosen position is stored
    /// as the ItemUnit property.
    /// </summary>
    public SearchableDropdown mItemUnitDropdown;
    /// <summary>
    /// Survives Hide and Show, so reopening the panel reselects the last type.
    /// </summary>
    private int mCurrentTypeIndex = 0;
    /// <summary>
    /// Option 0 is a placeholder and options 1 and up follow MartialSkillType, which gives the +1
    /// offset used when reading and writing PaperMartialType.
    /// </summary>
    private Dropdown PaperDropdown;
    /// <summary>
    /// Options are added for each ResourceType from None up to Count. The selected option index is
    /// stored as the ResourceType property.
    /// </summary>
    private Dropdown ResourceDropdown;

    /// <summary>
    /// Set up for item usage in Init and shown for each selected item's ID in UpdateItemInfo.
    /// </summary>
    public CharacterPropertyEdit PropertyEditComponent;
    /// <summary>
    /// One row per ItemProperty whose usage includes Optional, in enumeration order. UpdateItemInfo
    /// finds rows by counting the same properties in the same order.
    /// </summary>
    private ItemList mPropertyItemList;
    private ItemList mAttackEffectItemList;
    private ItemList mDefenceEffectList;
    public ItemList mModifierItemList;
    /// <summary>
    /// Rows mirror TreatableInjuries.InjuryList and are rebuilt by UpdateInjuryList.
    /// </summary>
    private ItemList mHealInjuryList;

    private ItemList mFlagList;
    /// <summary>
    /// Flags that got a row, in row order. HideInEditor flags are left out, so position i here is
    /// flag row i.
    /// </summary>
    private List<ItemInfoAttributes> ItemInfoAttributeList = new List<ItemInfoAttributes>();

    private ItemList GenderFlagList;
    /// <summary>
    /// Every GenderRequirement value in row order. UpdateItemInfo pairs position i with gender row
    /// i.
    /// </summary>
    private List<GenderRequirement> ItemGenderFlags = new List<GenderRequirement>();

    private ItemList mBuildingPropertyItemList;
    /// <summary>
    /// The item being edited. It is null after a type switch or a delete until UpdateInfoList picks
    /// one. Most handlers use it without a null check, so they rely on a selection existing.
    /// </summary>
    private ItemInfo mCurrentItemInfo;
    /// <summary>
    /// Filtered and sorted items backing the dynamic list. It is a pooled list taken in Show and
    /// returned in Hide, so it is only valid while the panel is open.
    /// </summary>
    private List<ItemInfo> CurrentItemInfoList;

    /// <summary>
    /// Sub type IDs under the current item's type, in SortedItemSubTypes order, rebuilt for each
    /// item.
    /// </summary>
    private List<int> SubTypeList = new List<int>();
    /// <summary>
    /// Event keys in the same order as the AddTriggerBtn dropdown options. It is taken from the
    /// pool in Init and recycled in UnInit.
    /// </summary>
    private List<string> mTriggerEventList;
    /// <summary>
    /// Mod filter from Show. Zero shows every mod, and the value is also passed when creating,
    /// copying, renaming and saving items.
    /// </summary>
    private ulong mModID;

    /// <summary>
    /// Builds every fixed row and attaches every listener. The counts of property, flag, gender and
    /// poison rows are fixed here, and the index-based refresh loops in UpdateItemInfo depend on
    /// them. UnInit releases what this takes.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        // Each toolbar button is bound to the handler with the matching role further down: add,
        // copy, save current, save all, delete and import.
        EditorPanel.CreateButton("添加物品", OnAddItemBtnClick);
        EditorPanel.CreateButton("复制物品", OnCopyBtn);
        EditorPanel.CreateButton("保存当前", OnSaveBtnClick);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtnClick);
        EditorPanel.CreateButton("删除物品",OnDeleteBtn);
        EditorPanel.CreateButton("导入物品", OnImportItemBtn);

        TriggerList.Init();
        // The event key list is kept for the panel's lifetime and recycled in UnInit.
        mTriggerEventList = ListPool<string>.Get();
        // AddTriggerBtn is a dropdown. Picking an option adds a trigger for the event key at that
        // option's index in mTriggerEventList.
        mContainer["AddTriggerBtn"].SetDropdownOnValueChanged(OnTriggerDropdown);
        mTypeItemList = mContainer["TypeItemList"].ItemList;
        mTypeItemList.Init();

        mItemInfoItemList = mContainer["ItemInfoItemList"].ItemList;
        // InitItem is passed in to bind each dynamic row. onItemSelected lets a selection made by
        // the list itself run the row's toggle logic through OnItemSelected.
        mItemInfoItemList.Init(InitItem);
        mItemInfoItemList.onItemSelected += OnItemSelected;

        // The detail area starts on the basic tab. Each tab toggle below switches ItemInfoRoot
        // only when it turns on.
        mContainer["ItemInfoRoot"].Switch("BasicInfoTab");
        mContainer["BasicTabToggle"].Toggle.isOn = true;
        mContainer["BasicTabToggle"].SetToggleOnValueChanged(OnBasicTabToggleValueChanged);
        mContainer["PropertyTabToggle"].SetToggleOnValueChanged(OnPropertyTabToggelValueChanged);
        mContainer["DecorationTabToggle"].SetToggleOnValueChanged(OnDecorationTabToggelValueChanged);
        mContainer["PoisonEffectTabToggle"].SetToggleOnValueChanged(OnPoisonEffectTabToggelValueChanged);
        mContainer["TriggerTabToggle"].SetToggleOnValueChanged(OnTriggerTabToggelValueChanged);

        // 基本信息
        mContainer["NameLocalizationIDBtn"].SetButtonOnClick(OnNameLocalizationIDBtnClick);
        mContainer["DescLocalizationIDBtn"].SetButtonOnClick(OnDescLocalizationIDBtnClick);
        mContainer["EquipEffectTextBtn"].SetButtonOnClick(OnEquipEffectTextBtn);
        mContainer["ReadableContentBtn"].SetButtonOnClick(OnReadableContentBtn);
        mContainer["EffectiveUseDesc"].SetButtonOnClick(OnEffectiveUseDescEditBtn);
        mContainer["InfoIDEditBtn"].SetButtonOnClick(OnInfoIDEditBtnClick);

        // Each end-edit handler parses the text, applies its own range rule, writes the item and
        // writes the final value back into the box.
        mContainer["PriceInputField"].InputField.onEndEdit.AddListener(OnPriceInputFieldEndEdit);
        mContainer["GradeInputField"].InputField.onEndEdit.AddListener(OnGradeInputFieldEndEdit);
        mContainer["MaxStackInputField"].InputField.onEndEdit.AddListener(OnMaxStackInputFieldEndEdit);
        mContainer["PotentialInputField"].InputField.onEndEdit.AddListener(OnPotentialInputFieldEndEdit);
        mContainer["ZhenqiInputField"].InputField.onEndEdit.AddListener(OnZhenqiInputFieldEndEdit);

        SubTypeDropdown = mContainer["SubTypeDropdown"].Dropdown;
        // Besides user changes, UpdateItemInfo invokes this listener by hand for every shown item,
        // so its cleanup runs on each refresh.
        SubTypeDropdown.onValueChanged.AddListener(OnItemSubTypeDropdownValueChanged);

        mItemUnitDropdown.Init();
        ItemUnitInfo[] itemUnitInfos = SingletonMonoBehaviour<ItemModel>.Instance.GetItemUnitInfos();
        mItemUnitDropdown.onValueChanged.AddListener(OnItemUnitDropdownValueChanged);
        // Option i gets value i, so the stored ItemUnit is the index into the itemUnitInfos array.
        // An empty localized name shows a placeholder label instead of a blank option.
        for (int i = 0; i < itemUnitInfos.Length; i++)
        {
            ItemUnitInfo info = itemUnitInfos[i];
            string name = Singleton<LocalizationManager>.Instance.GetText(info.NameID);
            if (name.Length == 0)
            {
                name = "无";
            }
            mItemUnitDropdown.options.Add(new SearchableDropdown.OptionData(i, name));
        }

        ResourceDropdown = mContainer["ResourceTypeDropdown"].Dropdown;
        // ClearOptions runs first so the options are exactly the ResourceType range. Option index
        // then equals the value later stored as ResourceType.
        ResourceDropdown.ClearOptions();
        for (ResourceType i = ResourceType.None; i < ResourceType.Count; i++)
        {
            Dropdown.OptionData option = new Dropdown.OptionData(i.ToChinese());
            ResourceDropdown.options.Add(option);
        }
        PaperDropdown = mContainer["PaperMartialTypeDropdown"].GetComponent<Dropdown>();
        PaperDropdown.ClearOptions();
        // The placeholder goes in first, which shifts every martial type up by one option. For
        // example, type 0 becomes option 1.
        PaperDropdown.options.Add(new Dropdown.OptionData("无"));
        for (int i = 0; i < (int)MartialSkillType.Count; i++)
        {
            MartialSkillTypeInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(i);
            PaperDropdown.options.Add(new Dropdown.OptionData(info.GetName()));
        }
        // Writes happen in OnPaperDropdownValueChanged, while refreshes set the value without
        // notify so they never write back.
        PaperDropdown.onValueChanged.AddListener(OnPaperDropdownValueChanged);
        PaperMaxLevelInput = mContainer["PaperMaxLevelInputField"].InputField;
        PaperMaxLevelInput.onEndEdit.AddListener(value =>
        {
            // Max grade is forced into 0..4, and non-numeric text counts as 0. The box is
            // corrected without notify so the fix does not fire this handler again.
            if (!int.TryParse(value, out int maxLevel) || maxLevel < 0)
            {
                maxLevel = 0;
                PaperMaxLevelInput.SetTextWithoutNotify("0");
            }
            else if (maxLevel > 4)
            {
                maxLevel = 4;
                PaperMaxLevelInput.SetTextWithoutNotify("4");
            }
            // Example: typing 7 stores 4 and shows 4. Typing "abc" or -2 stores 0 and shows 0.
            mCurrentItemInfo.Properties["PaperMaxGrade"] = maxLevel;
        });
        PaperExpInput = mContainer["PaperExpInputField"].InputField;
        PaperExpInput.onEndEdit.AddListener(value =>
        {
            // An empty box is treated as 0 before int.Parse. Any other non-numeric text still
            // reaches int.Parse unchanged.
            if (value.Length == 0)
            {
                value = "0";
                PaperExpInput.text = "0";
            }
            mCurrentItemInfo.Properties["PaperExp"] = int.Parse(value);
        });

        // Opens the martial selection over every martial skill, and the confirmed skill becomes
        // the book's contained martial.
        mContainer["EditMartialBtn"].SetButtonOnClick(() =>
        {
            // skillList is a pooled list that goes back to the pool when the using block ends,
            // right after the selection panel is opened.
            using (ListPool<string>.Block(out List<string> skillList))
            {
                // 这里是全部武功
                SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillList(-1, skillList);
                Action<List<string>> onConfirm = list =>
                {
                    // list里只会有一个值，第一个值就是选中的值
                    string name = list[0];
                    MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(name);
                    // The chosen ID is stored even if no skill info is found. In that case the
                    // label text is set to null through the null-conditional call.
                    mCurrentItemInfo.SetStringField(ItemInfoStringField.ContainMartial, name);
                    mContainer["EditMartialBtn"]["Name"].Text.text = info?.GetName();
                };
                // 武功本内装武功，只能从1本武功中选择1种武功
                PanelSelectMartialSkill.SetArgs(skillList, onConfirm, 1, -1);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
            }
        });

        // 字段性属性
        mPropertyItemList = mContainer["PropertyList"].ItemList;
        mPropertyItemList.Init();
        Array enumAry = Enum.GetValues(typeof(ItemProperty));
        // Only properties whose usage includes Optional get a row. Other properties have their own
        // dedicated widgets or none.
        foreach (ItemProperty key in enumAry)
        {
            if (key.CheckUsage(ItemPropertyType.Optional))
            {
                // Each closure keeps the row's position, so row order must match the enumeration
                // order UpdateItemInfo walks.
                int index = mPropertyItemList.Count;
                string propKey = key.ToString();
                // Each new row's transform is wrapped by mContainer so its children can be reached
                // by name.
                TransformContainer container = mContainer[mPropertyItemList.InstantiateItem()];
                string propName = SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName(propKey);
                container["LabelText"].Text.text = propName;
                container["tooltip"].ToolTip.Init(PanelEnum.ToolTip, key.GetCustomTooltip());
                // The closure captures this row's index and key, so an edit always writes the same
                // property whichever item is selected.
                container["ValueInputField"].InputField.onEndEdit.AddListener(content => OnPropertyInputFieldEndEdit(index, propKey, content));
                // Rows start unticked without notify. UpdateItemInfo sets the real state for each
                // item.
                container["Toggle"].Toggle.SetIsOnWithoutNotify(false);
                container["Toggle"].Toggle.onValueChanged.AddListener(isOn => OnPropertyToggle(index, propKey, isOn));
            }
        }

        // 攻击特效
        mAttackEffectItemList = mContainer["HitEffectList"].ItemList;
        // Attack and defence effect rows are rebuilt per item. Init only prepares the lists and
        // the add buttons.
        mAttackEffectItemList.Init();
        mContainer["AddHitEffectBtn"].SetButtonOnClick(OnAddAttackEffectBtn);

        // 装备效果
        mDefenceEffectList = mContainer["DefenceEffectList"].ItemList;
        mDefenceEffectList.Init();
        mContainer["AddDefenceEffectBtn"].SetButtonOnClick(OnAddDefenceEffectBtn);

        // 修饰
        mModifierItemList.Init();
        mContainer["AddModifierBtn"].SetButtonOnClick(OnAddModifierBtnClick);

        // The sprite buttons open the image picker and store a .png name. The clear buttons remove
        // the string field and blank the matching label.
        mContainer["ProjectileBtn"].SetButtonOnClick(OnProjectileBtnClick);
        mContainer["ClearProjectileBtn"].SetButtonOnClick(OnClearProjectileBtnClick);
        mContainer["ClearMaleClothSpriteBtn"].SetButtonOnClick(OnClearMaleClothBtn);
        mContainer["ClearFemaleClothSpriteBtn"].SetButtonOnClick(OnClearFemaleClothBtn);
        mContainer["ClearDisguiseBtn"].SetButtonOnClick(OnClearDisguiseBtn);
        mContainer["DisguiseBtn"].SetButtonOnClick(OnDisguiseBtn);
        mContainer["MaleClothSpriteBtn"].SetButtonOnClick(OnMaleClothSpriteBtn);
        mContainer["FemaleClothSpriteBtn"].SetButtonOnClick(OnFemaleClothSpriteBtn);
        // Hovering the cloth buttons opens a fixed-position preview with 0 for male and 1 for
        // female, plus the ID of the current item at hover time.
        Func<PanelBase> clothPreview = () => SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterClothPreview, 0, mCurrentItemInfo.ID);
        mContainer["MaleClothSpriteBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.CharacterClothPreview, clothPreview);
        // Reassigning clothPreview does not affect the male tooltip. That tooltip already received
        // the first delegate, and the female tooltip gets this new one.
        clothPreview = () => SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterClothPreview, 1, mCurrentItemInfo.ID);
        mContainer["FemaleClothSpriteBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.CharacterClothPreview, clothPreview);
        mContainer["ColorBtn"].SetButtonOnClick(() =>
        {
            if (mCurrentItemInfo != null)
            {
                // Grade indexes GradeColor directly, and OnGradeInputFieldEndEdit keeps Grade in
                // 0..4.
                string color = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.GradeColor[mCurrentItemInfo.Grade];
                // Rebuilds Name by wrapping the colorless name in the grade's color, so an earlier
                // color is replaced rather than nested.
                mCurrentItemInfo.SetText("Name", Custom.Util.SetTextColor(color, mCurrentItemInfo.ColorlessName));
                // The list is refreshed with reset false so the row text picks up the new color.
                // Then the detail area redraws the name button.
                UpdateInfoList(false);
                UpdateItemInfo();
            }
        });
        // 受伤治疗
        mHealInjuryList = mContainer["InjuryList"].ItemList;
        mHealInjuryList.Init();
        mContainer["AddInjuryBtn"].SetButtonOnClick(() =>
        {
            // The injury selector returns an injury ID. The cure list is created on first use, and
            // each confirm appends a new entry even if that injury is already listed.
            Action<string> onConfirm = value =>
            {
                if (mCurrentItemInfo.TreatableInjuries == null)
                {
                    mCurrentItemInfo.TreatableInjuries = new TreatableInjuryList() { InjuryList = new List<TreatableInjury>(), CriticalValue = 0 };
                }
                // New cures start with TreatValue 100000, the top of the 1..100000 range the
                // amount field clamps to.
                mCurrentItemInfo.TreatableInjuries.InjuryList.Add(new TreatableInjury() { InjuryID = value, TreatValue = 100000 });
                UpdateInjuryList();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectInjury, onConfirm);
        });
        // Example: "-5" stores 0, "250000" stores 100000 and "abc" stores 0, and the box always
        // shows the stored value.
        mContainer["CriticalValueInput"].SetInputFieldOnEndEdit(value =>
        {
            if (mCurrentItemInfo?.TreatableInjuries != null)
            {
                // A failed parse leaves 0, and the value is then clamped to 0..100000. When the
                // item has no cure list, the box is just reset to "0".
                int.TryParse(value, out int crit);
                crit = Mathf.Clamp(crit, 0, 100000);
                mCurrentItemInfo.TreatableInjuries.CriticalValue = crit;
                mContainer["CriticalValueInput"].InputField.text = crit.ToString();
            }
            else
            {
                mContainer["CriticalValueInput"].InputField.text = "0";
            }
        });
        // 治毒
        PoisonToggle.onValueChanged.AddListener(isOn =>
        {
            // Without a selected item the toggle only changes visually. Nothing is created or
            // cleared.
            if (mCurrentItemInfo == null)
            {
                return;
            }
            if (isOn)
            {
                // Enabling poison cure always creates fresh defaults (Value 1, MaxCount 1, crit
                // 0). So turning it off and on again discards earlier values.
                mCurrentItemInfo.TreatablePoison = new TreatablePoison() { Value = 1, MaxCount = 1, CriticalValue = 0 };
            }
            else
            {
                mCurrentItemInfo.TreatablePoison = null;
            }
            // The refresh re-enables or disables the three poison boxes and shows the new numbers,
            // or zeros when off.
            UpdateTreatPoisonInfo();
        });

        // Each treat-poison box writes only while TreatablePoison exists. Otherwise it resets to
        // "0", which matches what UpdateTreatPoisonInfo shows for a disabled cure.
        TreatPoisonCritInput.onEndEdit.AddListener(value =>
        {
            if (mCurrentItemInfo?.TreatablePoison != null)
            {
                int.TryParse(value, out int crit);
                crit = Mathf.Clamp(crit, 0, 100000);
                mCurrentItemInfo.TreatablePoison.CriticalValue = crit;
                TreatPoisonCritInput.text = crit.ToString();
            }
            else
            {
                TreatPoisonCritInput.text = "0";
            }
        });
        TreatPoisonValueInput.onEndEdit.AddListener(value =>
        {
            if (mCurrentItemInfo?.TreatablePoison != null)
            {
                int.TryParse(value, out int val);
                // The cure value must be at least 1, while the critical value may be 0. The rounds
                // count below allows -1..10.
                val = Mathf.Clamp(val, 1, 100000);
                mCurrentItemInfo.TreatablePoison.Value = val;
                TreatPoisonValueInput.text = val.ToString();
            }
            else
            {
                TreatPoisonValueInput.text = "0";
            }
        });
        TreatPoisonCountInput.onEndEdit.AddListener(value =>
        {
            if (mCurrentItemInfo?.TreatablePoison != null)
            {
                int.TryParse(value, out int count);
                // Example: "-3" stores -1, "15" stores 10 and "abc" stores 0.
                count = Mathf.Clamp(count, -1, 10);
                mCurrentItemInfo.TreatablePoison.MaxCount = count;
                TreatPoisonCountInput.text = count.ToString();
            }
            else
            {
                TreatPoisonCountInput.text = "0";
            }
        });
        SearchInput.onValueChanged.AddListener(value =>
        {
            // mCurrentItemInfo is not cleared here, so the item being edited stays in the detail
            // area even when the new filter hides its row.
            UpdateInfoList(true);
        });
        SearchInput.onEndEdit.AddListener(value =>
        {
            // Cancelling the search box with Escape sets GameTempValue.CanCancel to false.
            if (SearchInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });

        // 物品属性
        mFlagList = mContainer["FlagList"].ItemList;
        mFlagList.Init();
        // Flags marked HideInEditor get no row and are never changed by this panel.
        Array flaggAry = Enum.GetValues(typeof(ItemInfoAttributes));
        foreach (ItemInfoAttributes flag in flaggAry)
        {
            if (flag.HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }
            ItemInfoAttributeList.Add(flag);
            TransformContainer container = mContainer[mFlagList.InstantiateItem()];
            container.ToolTip.Init(PanelEnum.ToolTip, flag.GetCustomTooltip());
            container["Label"].Text.text = flag.ToChinese();
            // Each toggle captures its own flag, so a change adds or removes exactly that
            // attribute on the current item.
            container.SetToggleOnValueChanged(isOn =>
            {
                if (mCurrentItemInfo != null)
                {
                    if (isOn)
                    {
                        mCurrentItemInfo.AddAttributes(flag);
                        if (flag == ItemInfoAttributes.Useable)
                        {
                            // Turning Useable on only reveals the use section. Its fields start
                            // from whatever the item already holds.
                            mContainer["UseRoot"].Active = true;
                        }
                    }
                    else
                    {
                        mCurrentItemInfo.RemoveAttributes(flag);
                        if (flag == ItemInfoAttributes.Useable)
                        {
                            // Unticking Useable hides the use section only when the sub type is
                            // not a hidden weapon. Hiding it also clears the data that section
                            // edits, and the matching fields are reset to "-1".
                            bool show = mCurrentItemInfo.CheckAttributes(ItemInfoAttributes.Useable) || mCurrentItemInfo.SubType == (int)ItemSubType.Hidden;
                            // Useable was removed just above, so show here is true only for the
                            // Hidden sub type.
                            mContainer["UseRoot"].Active = show;
                            if (!show)
                            {
                                mCurrentItemInfo.RemoveText("EffectiveUseDesc");
                                mContainer["EffectiveUseDesc"]["Text"].Text.text = string.Empty;
                                mCurrentItemInfo.Properties.Remove("Potential");
                                mContainer["PotentialInputField"].InputField.text = "-1";
                                mCurrentItemInfo.Properties.Remove("Zhenqi");
                                mContainer["ZhenqiInputField"].InputField.text = "-1";
                                mCurrentItemInfo.TreatableInjuries = null;
                                mHealInjuryList.Clear();
                                mCurrentItemInfo.Modifiers = null;
                                mModifierItemList.Clear();
                            }
                        }
                    }
                }
            });
        }
        GenderFlagList = mContainer["GenderFlagList"].ItemList;
        GenderFlagList.Init();
        Array genderFlagAry = Enum.GetValues(typeof(GenderRequirement));
        // Every GenderRequirement value gets a row, with no filter, so ItemGenderFlags stays
        // aligned with the rows.
        foreach (GenderRequirement flag in genderFlagAry)
        {
            ItemGenderFlags.Add(flag);
            TransformContainer container = mContainer[GenderFlagList.InstantiateItem()];
            container["Label"].Text.text = flag.ToChinese();
            container.SetToggleOnValueChanged(isOn =>
            {
                if (mCurrentItemInfo != null)
                {
                    if (isOn)
                    {
                        // Bits are OR-ed in on tick and masked out with the complement on untick,
                        // so other gender bits are left as they are.
                        mCurrentItemInfo.GenderFlag |= flag;
                    }
                    else
                    {
                        mCurrentItemInfo.GenderFlag &= ~flag;
                    }
                }
            });
        }

        mContainer["RecipeBtn"].SetButtonOnClick(() =>
        {
            // The current recipe ID is passed to the recipe editor and stays null when the item
            // has none. The label afterwards shows the name of the recipe's item, or empty text
            // when it cannot be found.
            mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainerRecipe, out string currentRecipeID);
            Action<string> onConfirm = (recipeID) =>
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.ContainerRecipe, recipeID);
                RecipeInfo info = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeID);
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(info?.ItemInfoID, out ItemInfo itemInfo))
                {
                    mContainer["RecipeBtn"]["Name"].Text.text = itemInfo.GetText("Name");
                }
                else
                {
                    mContainer["RecipeBtn"]["Name"].Text.text = string.Empty;
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorRecipe, currentRecipeID, onConfirm);
        });
        mContainer["ClearRecipeBtn"].SetButtonOnClick(() =>
        {
            // Clearing removes the string field and blanks the label right away, with no other
            // refresh.
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ContainerRecipe);
            mContainer["RecipeBtn"]["Name"].Text.text = string.Empty;
        });

        mContainer["ClearMartialBtn"].SetButtonOnClick(() =>
        {
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ContainMartial);
            mContainer["EditMartialBtn"]["Name"].Text.text = string.Empty;
        });

        mBuildingPropertyItemList = mContainer["BuildingPropertyItemList"].ItemList;
        // Building property rows are created per item in UpdateItemInfo, and Init only prepares
        // the list.
        mBuildingPropertyItemList.Init();

        #region 毒素ui
        PoisonEffectList.Init();
        for (int i = 1; i <= 4; i++)
        {
            // Row index 0..3 maps to PoisonEffects[index]. The factor is clamped to 0.01..10, and
            // unparsable text becomes 0.01.
            int index = i - 1;
            TransformContainer container = mContainer[PoisonEffectList.InstantiateItem()];
            // The button opens the poison effect editor on the entry at this row's index. Confirm
            // stores the picked effect ID and shows its name, or empty text if unknown.
            container["Button"].SetButtonOnClick(() =>
            {
                Action<string> onConfirm = (effectID) =>
                {
                    mCurrentItemInfo.PoisonEffects[index].EffectID = effectID;
                    PoisonEffect info = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(effectID);
                    if (info != null)
                    {
                        container["Button"]["Text"].Text.text = info.GetText("Name");
                    }
                    else
                    {
                        container["Button"]["Text"].Text.text = string.Empty;
                    }
                };
                SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorPoisonEffect, onConfirm, mCurrentItemInfo.PoisonEffects[index]);
            });
            container["InputField"].SetInputFieldOnEndEdit(text =>
            {
                // Example: "0" or "abc" becomes 0.01, "25" becomes 10 and "2.5" stays 2.5. The box
                // shows the stored value.
                float.TryParse(text, out float value);
                value = Mathf.Clamp(value, 0.01f, 10);
                mCurrentItemInfo.PoisonEffects[index].Factor = value;
                container["InputField"].InputField.text = value.ToString();
            });
        }
        #endregion
        PropertyEditComponent.Init(CharacterPropertyEdit.Usage.Item);
    }
    /// <summary>
    /// Pairs with Init. It releases the property component and returns the pooled trigger key list.
    /// </summary>
    public override void UnInit()
    {
        PropertyEditComponent.UnInit();
        ListPool<string>.Recycle(mTriggerEventList);
    }
    /// <summary>
    /// Takes a fresh pooled list for the item rows, reads the optional mod filter and rebuilds the
    /// type rows. Rebuilding the types in turn selects a type and fills the item list.
    /// </summary>
    public override void Show(params object[] args)
    {
        // A pooled list is taken on every Show and returned on Hide, so these calls must stay
        // paired.
        CurrentItemInfoList = ListPool<ItemInfo>.Get();
        if (args.Length > 0)
        {
            // An optional mod ID limits the list and new IDs to that mod. Without it the value is
            // 0, which shows every mod.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        UpdateTypeList();
    }

    public override void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// Pairs with Show. After this, InitItem stops binding rows because the panel is no longer
    /// open.
    /// </summary>
    public override void Hide()
    {
        // The dynamic list is emptied before the backing list goes back to the pool.
        mItemInfoItemList.SetDynamicTotalCount(0);
        ListPool<ItemInfo>.Recycle(CurrentItemInfoList);
    }

    /// <summary>
    /// Rebuilds one toggle row per item type. The remembered type is then turned on, and its
    /// listener fills the item list.
    /// </summary>
    public void UpdateTypeList()
    {
        mTypeItemList.Clear();
        List<ItemTypeInfo> typeInfoList = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfoList();
        for (int i = 0; i < typeInfoList.Count; i++)
        {
            Transform item = mTypeItemList.InstantiateItem();
            TransformContainer container = mContainer[item];
            // typeIndex is a per-iteration copy, so each toggle's closure keeps its own type index
            // and not the loop's final value.
            int typeIndex = i;
            ItemTypeInfo iti = typeInfoList[i];
            // Old listeners are removed before isOn is set false, so resetting a reused row does
            // not run an earlier type handler.
            container["Toggle"].Toggle.onValueChanged.RemoveAllListeners();
            container["Toggle"].Toggle.isOn = false;
            container["Toggle"].SetToggleOnValueChanged(isOn =>
            {
                // Switching type clears the selection and the search text so UpdateInfoList picks
                // the first item of the new type.
                if (isOn)
                {
                    mCurrentTypeIndex = typeIndex;
                    mCurrentItemInfo = null;
                    SearchInput.SetTextWithoutNotify(string.Empty);
                    UpdateInfoList(true);
                }
            });
            container["TypeNameText"].Text.text = Singleton<LocalizationManager>.Instance.GetText(iti.NameID);
            container.Active = true;
        }
        // Every toggle was set off above, so this assignment always changes the value and fires
        // that type's listener.
        if (mTypeItemList.Count > 0)
        {
            // Selects the remembered type when the panel shows again, and fires its toggle to fill
            // the item list.
            mContainer[mTypeItemList.GetItem(mCurrentTypeIndex)]["Toggle"].Toggle.isOn = true;
        }
    }

    /// <summary>
    /// 刷新物品列表
    /// </summary>
    public void UpdateInfoList(bool reset)
    {
        // Rebuilds the visible list from the type filter, the mod filter (0 means every mod) and
        // the search text. Search terms are split on '|', so "sword|blade" keeps names matching
        // either term.
        CurrentItemInfoList.Clear();
        ItemTypeInfo typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(mCurrentTypeIndex);

        // Walks the whole item map on every call. An item is kept only if its Type matches the ID
        // of the type at mCurrentTypeIndex and it passes the mod and search filters.
        foreach (KeyValuePair<string, ItemInfo> kv in SingletonMonoBehaviour<ItemModel>.Instance.mItemInfoMap)
        {
            if (kv.Value.Type != typeInfo.ID)
            {
                continue;
            }
            if (mModID != 0 && mModID != kv.Value.ModID)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(SearchInput.text))
            {
                string[] Keywords = SearchInput.text.Split('|');
                if (!kv.Value.ColorlessName.ContainsAnyFilter(Keywords))
                {
                    continue;
                }
            }

            CurrentItemInfoList.Add(kv.Value);
        }
        // Sorting happens before rows are bound, so row index i is the item's sorted position in
        // CurrentItemInfoList.
        ItemInfoSorter.Sort(CurrentItemInfoList);
        // An empty result hides the whole detail area, which keeps every detail handler
        // unreachable while mCurrentItemInfo is null.
        mContainer["ItemInfoRoot"].Active = CurrentItemInfoList.Count != 0;
        // When nothing is selected, the first sorted item is picked. An empty result hides the
        // detail area and keeps mCurrentItemInfo null.
        if (mCurrentItemInfo == null && CurrentItemInfoList.Count > 0)
        {
            mCurrentItemInfo = CurrentItemInfoList[0];
            mItemInfoItemList.SelectItem(0);
            UpdateItemInfo();
        }
        // The dynamic list learns the new count last, after the selection and detail refresh
        // above.
        mItemInfoItemList.SetDynamicTotalCount(CurrentItemInfoList.Count, reset);
    }

    /// <summary>
    /// Marks the row's toggle on without notify and then invokes its listener by hand. The row's
    /// selection logic runs even when the toggle was already on. A null row does nothing.
    /// </summary>
    private void OnItemSelected(int index)
    {
        Transform item = mItemInfoItemList.GetItem(index);
        if (item != null)
        {
            Toggle toggle = mContainer[item]["Toggle"].Toggle;
            toggle.SetIsOnWithoutNotify(true);
            toggle.onValueChanged.Invoke(true);
        }
    }

    /// <summary>
    /// Binds a reused row transform to the item at index in CurrentItemInfoList: tooltip, label,
    /// toggle behaviour and the selected mark.
    /// </summary>
    private void InitItem(Transform itemTransform, int index)
    {
        // Rows can be recycled after Hide has returned CurrentItemInfoList to the pool, so binding
        // stops once the panel is closed.
        if (!isOpen)
        {
            return;
        }
        ItemInfo itemInfo = CurrentItemInfoList[index];
        TransformContainer itemUI = mContainer[itemTransform];
        Func<PanelBase> showExtraInfo = () =>
        {
            // The detail tooltip opens ItemDetail for this row's item with the Alt key option
            // enabled.
            ItemDetailUIArgs args = ItemDetailUIArgs.Get();
            args.Info = itemInfo;
            args.EnableAltKey = true;
            PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            return panel;
        };
        itemUI.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, showExtraInfo);
        // The row label is the item's name followed by its ID in full-width parentheses.
        itemUI["ItemNameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", itemInfo.GetText("Name"), itemInfo.ID);
        itemUI["Toggle"].SetToggleOnValueChanged(isOn =>
        {
            if (isOn)
            {
                // Selecting sets the current item and redraws the details. All visible rows are
                // then unticked and this one is ticked again, so the rows act as a single-choice
                // group.
                mCurrentItemInfo = itemInfo;
                UpdateItemInfo();
                SetAllItemToggleOff();
                itemUI["Toggle"].Toggle.SetIsOnWithoutNotify(true);
                mItemInfoItemList.SelectItem(index);
            }
            else
            {
                // A selected row cannot be unticked by clicking it. Only picking another row moves
                // the selection.
                if (mCurrentItemInfo?.ID == itemInfo.ID)
                {
                    // 只能点击其他toggle关闭当前toggle
                    itemUI["Toggle"].Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
        // Recycled rows are re-marked by ID, so the selection follows the item and not the row
        // position.
        itemUI["Toggle"].Toggle.SetIsOnWithoutNotify(itemInfo.ID == mCurrentItemInfo?.ID);
    }

    /// <summary>
    /// Only instantiated rows are visited. Changes are made without notify so no row listener runs
    /// while clearing.
    /// </summary>
    private void SetAllItemToggleOff()
    {
        for (int i = 0; i < mItemInfoItemList.Count; ++i)
        {
            Transform item = mItemInfoItemList.GetItemInList(i);
            TransformContainer itemUI = mContainer[item];
            Toggle toggle = itemUI["Toggle"].Toggle;
            toggle.SetIsOnWithoutNotify(false);
        }
    }

    /// <summary>
    /// Asks for a new ID through the string editor. An empty answer does nothing. A taken ID shows
    /// a prompt, and otherwise the new item is added under the current type and saved.
    /// </summary>
    public void OnAddItemBtnClick()
    {
        Action<string> onConfirm = (string newID) =>
        {
            if (string.IsNullOrEmpty(newID))
            {
                return;
            }

            // CheckInfoID adjusts the typed ID for the current mod before it is used. The new item
            // is then saved at once.
            newID = Custom.Util.CheckInfoID(newID, mModID, 1.ToString());
            // A null return means an item with that ID already exists, and that case shows the
            // prompt below.
            ItemInfo info = SingletonMonoBehaviour<ItemModel>.Instance.AddItemInfo(mCurrentTypeIndex, newID, mModID);
            if (info != null)
            {
                UpdateInfoList(false);
                SingletonMonoBehaviour<ItemModel>.Instance.SaveItemInfo(newID);
                // Entity info is saved under the same new ID right after the item itself.
                SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(newID);
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "已存在相同ID的物品",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                });
            }

        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
            new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, onConfirm));
    }

    /// <summary>
    /// Copies the selected item under a new ID and selects the copy. Nothing is saved here, and a
    /// null copy result leaves the selection unchanged with no prompt.
    /// </summary>
    public void OnCopyBtn()
    {
        if (mCurrentItemInfo != null)
        {
            Action<string> onConfirm = (string newID) =>
            {
                if (string.IsNullOrEmpty(newID))
                {
                    return;
                }

                newID = Custom.Util.CheckInfoID(newID, mModID, 1.ToString());
                ItemInfo copyItemInfo = SingletonMonoBehaviour<ItemModel>.Instance.CopyItemInfo(mCurrentItemInfo, newID, mModID);
                if (copyItemInfo != null)
                {
                    // The copy is made current before the list refresh, so UpdateInfoList keeps it
                    // selected instead of picking the first item.
                    mCurrentItemInfo = copyItemInfo;
                    UpdateItemInfo();
                    UpdateInfoList(false);
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, onConfirm));
        }
    }

    /// <summary>
    /// Asks for confirmation with the item's ID in the text. Nothing happens without a selected
    /// item or when the user answers no.
    /// </summary>
    private void OnDeleteBtn()
    {
        if (mCurrentItemInfo != null)
        {
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    // Deletion goes through SetItemInfoID with a null target.
                    SingletonMonoBehaviour<ItemModel>.Instance.SetItemInfoID(mCurrentItemInfo.ID, null);
                    // Clearing the selection before the refresh makes UpdateInfoList pick the
                    // first remaining item of the filtered list.
                    mCurrentItemInfo = null;
                    UpdateInfoList(false);
                }
            };

            string text = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mCurrentItemInfo.ID);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = text,
                Callback = callback,
                Buttons = PromptButton.Yes | PromptButton.No,
            });
        }
    }

    /// <summary>
    /// Copies every section of mCurrentItemInfo into the widgets, so it must not be called while it
    /// is null. The sub type handler runs early and may strip data, and later sections then read
    /// the stripped item.
    /// </summary>
    private void UpdateItemInfo()
    {
        // 基础信息
        mContainer["InfoIDText"].Text.text = mCurrentItemInfo.ID;
        string name = mCurrentItemInfo.GetText("Name");
        mContainer["NameLocalizationIDBtn"]["Text"].Text.text = name;
        mContainer["ReadableContentBtn"]["Text"].Text.text = mCurrentItemInfo.GetText("ReadableContent");
        mContainer["DescLocalizationIDBtn"]["Text"].Text.text = mCurrentItemInfo.GetText("Desc");
        mContainer["EquipEffectTextBtn"]["Text"].Text.text = mCurrentItemInfo.GetText("EquipEffectText");
        mContainer["EffectiveUseDesc"]["Text"].Text.text = mCurrentItemInfo.GetText("EffectiveUseDesc");

        // 物品栏目
        SubTypeDropdown.ClearOptions();
        SubTypeList.Clear();

        // 按照表编号排序
        foreach (int subType in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemSubTypes)
        {
            SubItemTypeInfo subTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(subType);
            if (subTypeInfo.ParentType == mCurrentItemInfo.Type)
            {
                SubTypeList.Add(subType);
                SubTypeDropdown.options.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.Instance.GetText(subTypeInfo.NameID)));
            }
        }
        // IndexOf returns -1 when the item's sub type is not under its type. The clamp then picks
        // the first option. Invoking the listener afterwards writes that choice back into SubType
        // and re-applies all sub type visibility and cleanup. If the list is empty, Count - 1 is
        // -1, so the clamp yields -1.
        int subTypeOptionIndex = Mathf.Clamp(SubTypeList.IndexOf(mCurrentItemInfo.SubType), 0, SubTypeList.Count - 1);
        SubTypeDropdown.SetValueWithoutNotify(subTypeOptionIndex);
        // The value is set without notify and then the listener is invoked by hand. This makes the
        // handler run even when the option index matches the previous item's, which a plain value
        // change would skip.
        SubTypeDropdown.onValueChanged.Invoke(subTypeOptionIndex);
        // RefreshShownValue updates the caption, since the value was set without notify after the
        // options changed.
        SubTypeDropdown.RefreshShownValue();

        // 物品单位
        mCurrentItemInfo.Properties.TryGetValue("ItemUnit", out int unitType);
        mItemUnitDropdown.SetValue(unitType);

        // 资源类型
        ResourceDropdown.onValueChanged.RemoveAllListeners();
        mCurrentItemInfo.Properties.TryGetValue("ResourceType", out int resourceType);
        ResourceDropdown.value = resourceType;
        ResourceDropdown.onValueChanged.AddListener(OnResourceDropdownValueChanged);

        // Potential and Zhenqi are shown through GetProperty, and price comes from the Value
        // property.
        mContainer["PriceInputField"].InputField.text = mCurrentItemInfo.GetProperty(ItemProperty.Value).ToString();
        mContainer["GradeInputField"].InputField.text = mCurrentItemInfo.Grade.ToString();
        mContainer["MaxStackInputField"].InputField.text = mCurrentItemInfo.MaxStack.ToString();
        mContainer["PotentialInputField"].InputField.text = mCurrentItemInfo.GetProperty(ItemProperty.Potential).ToString();
        mContainer["ZhenqiInputField"].InputField.text = mCurrentItemInfo.GetProperty(ItemProperty.Zhenqi).ToString();
        // A missing or unknown martial ID leaves the label null through the null-conditional call.
        mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainMartial, out string martialID);
        MartialSkillInfo martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        mContainer["EditMartialBtn"]["Name"].Text.text = martialInfo?.GetName();
        mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string knowledgeID);
        KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
        mContainer["ContainKnowledgeRoot"]["Name"].Text.text = knowledgeInfo?.GetName();
        // The use section is visible for Useable items and for the Hidden sub type, the same rule
        // the flag toggle and sub type handler use.
        mContainer["UseRoot"].Active = mCurrentItemInfo.CheckAttributes(ItemInfoAttributes.Useable) || mCurrentItemInfo.SubType == (int)ItemSubType.Hidden;

        // The label is set here only when the recipe's item is found. Otherwise it keeps what the
        // sub type handler wrote a few lines above.
        mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainerRecipe, out string recipeID);
        RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeID);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo itemInfo))
        {
            mContainer["RecipeBtn"]["Name"].Text.text = itemInfo?.GetText("Name");
        }
        if (mCurrentItemInfo.Properties.TryGetValue("PaperMartialType", out int typeValue))
        {
            // PaperMartialType is stored zero-based, but option 0 of the dropdown is "无". So the
            // option index is the stored value plus one. For example, a stored 2 shows option 3.
            PaperDropdown.SetValueWithoutNotify(typeValue + 1);
        }
        else
        {
            PaperDropdown.SetValueWithoutNotify(0);
        }
        // A missing PaperMaxGrade or PaperExp reads as 0, and both are set without notify so no
        // end-edit handler runs.
        mCurrentItemInfo.Properties.TryGetValue("PaperMaxGrade", out int maxGradeValue);
        PaperMaxLevelInput.SetTextWithoutNotify(maxGradeValue.ToString());
        mCurrentItemInfo.Properties.TryGetValue("PaperExp", out int expValue);
        PaperExpInput.SetTextWithoutNotify(expValue.ToString());
        UpdateInjuryList();
        UpdateTreatPoisonInfo();

        // 文本属性
        Array values = Enum.GetValues(typeof(ItemProperty));
        // index counts only Optional properties, the same filter and order Init used to create the
        // rows, so GetItem(index) returns the matching row.
        int index = 0;
        foreach (ItemProperty key in values)
        {
            if (key.CheckUsage(ItemPropertyType.Optional))
            {
                string propKey = key.ToString();
                TransformContainer container = mContainer[mPropertyItemList.GetItem(index++)];
                container["Toggle"].Toggle.SetIsOnWithoutNotify(mCurrentItemInfo.Properties.ContainsKey(propKey));
                // The listener is invoked by hand so that each field's interactable state and text
                // follow the new item, even when the toggle state itself did not change.
                container["Toggle"].Toggle.onValueChanged.Invoke(mCurrentItemInfo.Properties.ContainsKey(propKey));
            }
        }
        // The property component is given the item ID. The meaning of -1 is defined by
        // CharacterPropertyEdit.
        PropertyEditComponent.Show(mCurrentItemInfo.ID, -1);
        UpdateAttackEffectList();     // 攻击特效
        UpdateDefenceEffectList();    // 防御特效
        UpdateModifierList();         // 修饰列表

        for (int i = 0; i < ItemInfoAttributeList.Count; i++)
        {
            ItemInfoAttributes flag = ItemInfoAttributeList[i];
            // Flag rows were created in ItemInfoAttributeList order, skipping HideInEditor flags,
            // so index i lines up with row i.
            TransformContainer container = mContainer[mFlagList.GetItem(i)];
            // Assigning isOn notifies, so a changed toggle runs the flag listener. That listener
            // only re-applies what the item already has, and the use data it clears on Useable off
            // was already cleared by the sub type handler.
            container.Toggle.isOn = mCurrentItemInfo.CheckAttributes(flag);
            bool interactable = true;
            // NoDamaged and NoRandomProperty can be edited only on equipment, and BatchUse only on
            // medicine. Flags not listed here stay editable.
            switch (flag)
            {
                case ItemInfoAttributes.NoDamaged:
                case ItemInfoAttributes.NoRandomProperty:
                    if (mCurrentItemInfo.Type != (int)ItemType.Equipment)
                    {
                        interactable = false;
                    }
                    break;
                case ItemInfoAttributes.Useable:
                case ItemInfoAttributes.Salable:
                case ItemInfoAttributes.Collectable:
                case ItemInfoAttributes.AllianceDemand:
                case ItemInfoAttributes.IsMoney:
                case ItemInfoAttributes.NonConsumable:
                case ItemInfoAttributes.Enchase:
                case ItemInfoAttributes.OnlyLeaderUse:
                case ItemInfoAttributes.DestroyOnDrop:
                case ItemInfoAttributes.UnableToGive:
                    break;
                case ItemInfoAttributes.BatchUse:
                    if (mCurrentItemInfo.Type != (int)ItemType.Medicine)
                    {
                        interactable = false;
                    }
                    break;
            }
            container.Toggle.interactable = interactable;
        }
        // Each gender toggle shows whether the item's GenderFlag has that value. A changed toggle
        // runs its listener, which writes the same bit back.
        for (int i = 0; i < ItemGenderFlags.Count; i++)
        {
            TransformContainer container = mContainer[GenderFlagList.GetItem(i)];
            container.Toggle.isOn = mCurrentItemInfo.GenderFlag.HasFlag(ItemGenderFlags[i]);
        }

        // 自定义建筑属性
        mBuildingPropertyItemList.Clear();
        // One row per BuildingProperty from Comfort up to Count. The enum name is the key in
        // BuildingProperties.
        for (BuildingProperty p = BuildingProperty.Comfort; p < BuildingProperty.Count; p++)
        {
            string propKey = p.ToString();
            TransformContainer propUI = mContainer[mBuildingPropertyItemList.InstantiateItem()];
            string propName = p.ToChinese();
            propUI["LabelText"].Text.text = propName;
            propUI["ValueInputField"].InputField.onEndEdit.RemoveAllListeners();
            // A building property counts as set when its key is present. The value box is enabled
            // only then, and its listeners are replaced because rows are rebuilt on every refresh.
            if (mCurrentItemInfo.BuildingProperties != null && mCurrentItemInfo.BuildingProperties.TryGetValue(propKey, out int propValue))
            {
                propUI["ValueInputField"].InputField.text = propValue.ToString();
                propUI["ValueInputField"].InputField.interactable = true;
            }
            else
            {
                propUI["ValueInputField"].InputField.text = string.Empty;
                propUI["ValueInputField"].InputField.interactable = false;
            }
            propUI["ValueInputField"].InputField.onEndEdit.AddListener(content =>
            {
                // Non-numeric text becomes 0, and negative values are raised to 0.
                int.TryParse(content, out int value);
                if (value < 0)
                {
                    value = 0;
                }
                propUI["ValueInputField"].InputField.text = value.ToString();
                // The dictionary is created only on the first write, so items with no building
                // properties keep it null.
                if (mCurrentItemInfo.BuildingProperties == null)
                {
                    mCurrentItemInfo.BuildingProperties = new Dictionary<string, int>();
                }
                mCurrentItemInfo.BuildingProperties[propKey] = value;
            });
            // Listeners are removed before isOn is set, so showing an item never adds a 0 entry
            // through the toggle handler.
            propUI["Toggle"].Toggle.onValueChanged.RemoveAllListeners();
            propUI["Toggle"].Toggle.isOn = mCurrentItemInfo.BuildingProperties != null && mCurrentItemInfo.BuildingProperties.ContainsKey(propKey);
            propUI["Toggle"].Toggle.onValueChanged.AddListener(isOn =>
            {
                propUI["ValueInputField"].InputField.interactable = isOn;
                if (isOn)
                {
                    if (mCurrentItemInfo.BuildingProperties == null)
                    {
                        mCurrentItemInfo.BuildingProperties = new Dictionary<string, int>();
                    }
                    // Turning a building property on keeps an existing value, or adds it as 0.
                    if (!mCurrentItemInfo.BuildingProperties.TryGetValue(propKey, out int value))
                    {
                        mCurrentItemInfo.BuildingProperties[propKey] = value;
                    }
                    propUI["ValueInputField"].InputField.text = value.ToString();
                }
                else
                {
                    // Turning off removes only the key. An emptied dictionary stays in place
                    // instead of becoming null.
                    mCurrentItemInfo.BuildingProperties.Remove(propKey);
                }
            });
        }

        // The poison rows, the trigger options and the trigger rows are refreshed last, from the
        // same current item.
        UpdatePoisonEffectList();
        UpdateTriggerDropdownOptions();
        UpdateTriggerList();
    }

    private void UpdateTriggerDropdownOptions()
    {
        Dropdown dropdown = mContainer["AddTriggerBtn"].Dropdown;
        dropdown.ClearOptions();
        mTriggerEventList.Clear();
        foreach (string eventKey in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.TriggerEventList)
        {
            // Only events the item has no trigger for are offered. mTriggerEventList holds their
            // keys in the same order as the dropdown options, so OnTriggerDropdown can map an
            // option index back to its key.
            if (mCurrentItemInfo.TriggerMap == null || !mCurrentItemInfo.TriggerMap.ContainsKey(eventKey))
            {
                FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(eventKey);
                // The label rewrites one wording in the config name to another, the same text
                // change used by the trigger rows and the change-event picker.
                dropdown.options.Add(new Dropdown.OptionData(config.Name.Replace("指定", "当前")));
                mTriggerEventList.Add(eventKey);
            }
        }
    }

    private void OnTriggerDropdown(int value)
    {
        // Every new trigger starts with ID "default" and empty condition and action lists. Its
        // language child is created alongside it and keyed by the same event key, so the two maps
        // stay paired.
        Trigger trigger = new Trigger() { ID = "default", ModID = mCurrentItemInfo.ModID, mConditions = new List<CustomFunction>(), mActions = new List<CustomFunction>() };
        if (mCurrentItemInfo.TriggerMap == null)
        {
            mCurrentItemInfo.TriggerMap = new Dictionary<string, Trigger>();
        }
        // The index comes from the dropdown, and it is valid only while mTriggerEventList matches
        // the current options. That is why the dropdown is rebuilt after every add or remove.
        mCurrentItemInfo.TriggerMap[mTriggerEventList[value]] = trigger;
        // The item's language data gets a child under the same event key as the trigger. This
        // child is the text store the single-trigger editor later receives.
        LanguageData data = mCurrentItemInfo.GetLanguageData();
        if (data.ChildMap == null)
        {
            data.ChildMap = new Dictionary<string, LanguageData>();
        }
        LanguageData child = new LanguageData() { ID = "default", Map = new Dictionary<string, string>(), Type = (int)LocalizationType.Trigger };
        data.ChildMap[mTriggerEventList[value]] = child;
        trigger.SetLanguageData(child);
        // The trigger rows are rebuilt first, then the options, which drops the event just added
        // from the dropdown.
        UpdateTriggerList();
        UpdateTriggerDropdownOptions();
    }

    /// <summary>
    /// Rebuilds one row per TriggerMap entry. Each row's closures capture that entry's key and
    /// trigger, so a row keeps acting on the same trigger until the next rebuild.
    /// </summary>
    private void UpdateTriggerList()
    {
        TriggerList.Clear();
        if (mCurrentItemInfo.TriggerMap != null)
        {
            foreach (KeyValuePair<string, Trigger> item in mCurrentItemInfo.TriggerMap)
            {
                FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(item.Key);
                TransformContainer container = mContainer[TriggerList.InstantiateItem()];

                container["EventBtn"]["Text"].Text.text = config.Name.Replace("指定", "当前");
                if (config.Comment != null)
                {
                    container["tooltip"].Active = true;
                    container["tooltip"].ToolTip.Init(PanelEnum.ToolTip, config.Comment);
                }
                else
                {
                    container["tooltip"].Active = false;
                }
                container["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removing a trigger also removes its language child. An empty TriggerMap is
                    // set back to null, so an item with no triggers keeps none.
                    mCurrentItemInfo.TriggerMap.Remove(item.Key);
                    mCurrentItemInfo.GetLanguageData().RemoveChild(item.Key);
                    if (mCurrentItemInfo.TriggerMap.Count == 0)
                    {
                        mCurrentItemInfo.TriggerMap = null;
                    }
                    UpdateTriggerDropdownOptions();
                    UpdateTriggerList();
                });
                container["EventBtn"].SetButtonOnClick(() =>
                {
                    Action callback = () =>
                    {
                        // trigger内部的更改就不用记录了
                    };
                    // The trigger and its language child are passed as objects, and the editor
                    // changes them in place. That is why the callback is empty.
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorSingleTrigger, item.Value, callback, mCurrentItemInfo.GetLanguageData().ChildMap[item.Key]);
                });
                container["ChangeBtn"].SetButtonOnClick(() =>
                {
                    // GetWorldCorners fills corners clockwise from bottom-left, so index 3 is the
                    // button's bottom-right corner. A null camera converts it for an overlay
                    // canvas.
                    container["EventBtn"].rectTransform.GetWorldCorners(GlobalManager.Corners);
                    Vector2 position = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[3]);
                    Func<string, string> getEventName = eventKey =>
                    {
                        FunctionConfig eventConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(eventKey);
                        return eventConfig.Name.Replace("指定", "当前");
                    };
                    Action<string> onSelect = key =>
                    {
                        // Picking the event the trigger already uses is a no-op. Without this
                        // check, the swap below would remove the key and then write it straight
                        // back, doing work for nothing.
                        if (key == item.Key)
                        {
                            return;
                        }
                        // 创建的新ID没有数据，这个时候要清理掉旧ID的数据
                        if (mCurrentItemInfo.TriggerMap.TryGetValue(key, out Trigger t))
                        {
                            // 存在绑定
                            mCurrentItemInfo.TriggerMap[item.Key] = t;
                            // Example: moving the trigger under event A to event B while B already
                            // has one puts B's trigger and text under A, then A's under B, so the
                            // two swap.
                            mCurrentItemInfo.GetLanguageData().ChildMap[item.Key] = t.GetLanguageData();
                        }
                        else
                        {
                            // 不存在绑定，直接移除
                            mCurrentItemInfo.TriggerMap.Remove(item.Key);
                            mCurrentItemInfo.GetLanguageData().RemoveChild(item.Key);
                        }
                        // The moved trigger keeps its own LanguageData object and is re-keyed
                        // under the new event. This keeps ChildMap keys in step with TriggerMap
                        // keys.
                        mCurrentItemInfo.TriggerMap[key] = item.Value;
                        mCurrentItemInfo.GetLanguageData().ChildMap[key] = item.Value.GetLanguageData();
                        UpdateTriggerDropdownOptions();
                        UpdateTriggerList();
                    };
                    // The picker lists every trigger event, including ones already used, and is
                    // sized to the event button's width. Picking a used event swaps the two
                    // triggers.
                    PanelItemSelectionBase<string>.SetArgs(PanelBase.UIDirection.TopRight, position, container["EventBtn"].rectTransform.rect.width,
                        SingletonMonoBehaviour<ItemModel>.Instance.mGameData.TriggerEventList, getEventName, onSelect);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.StringItemSelection);
                });
            }
        }
    }

    /// <summary>
    /// Everything is set without notify or through plain assignment. Firing the poison toggle here
    /// would replace the item's cure with fresh defaults or remove it.
    /// </summary>
    private void UpdateTreatPoisonInfo()
    {
        PoisonToggle.SetIsOnWithoutNotify(mCurrentItemInfo.TreatablePoison != null);
        TreatPoisonCountInput.interactable = mCurrentItemInfo.TreatablePoison != null;
        TreatPoisonCritInput.interactable = mCurrentItemInfo.TreatablePoison != null;
        TreatPoisonValueInput.interactable = mCurrentItemInfo.TreatablePoison != null;

        // With no cure, all three boxes show 0 and are not interactable.
        TreatPoisonCountInput.text = (mCurrentItemInfo.TreatablePoison != null ? mCurrentItemInfo.TreatablePoison.MaxCount : 0).ToString();
        TreatPoisonCritInput.text = (mCurrentItemInfo.TreatablePoison != null ? mCurrentItemInfo.TreatablePoison.CriticalValue : 0).ToString();
        TreatPoisonValueInput.text = (mCurrentItemInfo.TreatablePoison != null ? mCurrentItemInfo.TreatablePoison.Value : 0).ToString();
    }
    /// <summary>
    /// Rebuilds the injury rows. Each row captures its TreatableInjury object, so edits and removal
    /// act on that exact entry.
    /// </summary>
    private void UpdateInjuryList()
    {
        mHealInjuryList.Clear();
        if (mCurrentItemInfo.TreatableInjuries != null)
        {
            foreach (TreatableInjury item in mCurrentItemInfo.TreatableInjuries.InjuryList)
            {
                InjuryInfo info = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(item.InjuryID);
                TransformContainer container = mContainer[mHealInjuryList.InstantiateItem()];
                container["Name"].Text.text = info.GetName();
                container["Amount"].InputField.text = item.TreatValue.ToString();
                container["Amount"].SetInputFieldOnEndEdit(value =>
                {
                    int.TryParse(value, out int val);
                    // Example: "0" or "abc" stores 1, "250000" stores 100000 and "300" stores 300.
                    val = Mathf.Clamp(val, 1, 100000);
                    item.TreatValue = val;
                    container["Amount"].InputField.text = val.ToString();
                });
                container["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removing the last injury sets the whole TreatableInjuries to null instead of
                    // leaving an empty list. The critical value is then reset to 0 on the next
                    // refresh.
                    if (mCurrentItemInfo.TreatableInjuries.InjuryList.Count == 1)
                    {
                        mCurrentItemInfo.TreatableInjuries = null;
                    }
                    else
                    {
                        mCurrentItemInfo.TreatableInjuries.InjuryList.Remove(item);
                    }
                    UpdateInjuryList();
                });
            }
            // The critical box is filled here, so UpdateItemInfo needs no separate step for it.
            mContainer["CriticalValueInput"].InputField.text = mCurrentItemInfo.TreatableInjuries.CriticalValue.ToString();
        }
        else
        {
            mContainer["CriticalValueInput"].InputField.text = "0";
        }
    }

    /// <summary>
    /// Updates the fixed poison rows from PoisonEffects by row index. When PoisonEffects is null
    /// the rows are left untouched.
    /// </summary>
    private void UpdatePoisonEffectList()
    {
        if (mCurrentItemInfo.PoisonEffects != null)
        {
            for (int i = 0; i < PoisonEffectList.Count; i++)
            {
                TransformContainer container = mContainer[PoisonEffectList.GetItem(i)];
                PoisonEffect info = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(mCurrentItemInfo.PoisonEffects[i].EffectID);
                if (info != null)
                {
                    container["Button"]["Text"].Text.text = info.GetText("Name");
                    container["InputField"].InputField.text = mCurrentItemInfo.PoisonEffects[i].Factor.ToString();
                }
                else
                {
                    container["Button"]["Text"].Text.text = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds one row per modifier. The Modifiers key is the modifier ID and the value is the
    /// duration shown in the time box.
    /// </summary>
    private void UpdateModifierList()
    {
        mModifierItemList.Clear();
        if (mCurrentItemInfo.Modifiers != null)
        {
            foreach (KeyValuePair<string, int> item in mCurrentItemInfo.Modifiers)
            {
                string modifierID = item.Key;
                ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifierID);
                int duration = item.Value;
                Transform modifierItem = mModifierItemList.InstantiateItem();
                TransformContainer modifierUI = mContainer[modifierItem];
                modifierUI["ModifierText"].TextMeshProUGUI.text = modifierInfo?.GetText("Name");
                modifierUI["ModifierTimeInputField"].InputField.text = duration.ToString();
                modifierUI["ModifierTimeInputField"].SetInputFieldOnEndEdit(value =>
                {
                    // An empty box or 0 is stored as -1. New modifiers start at 0 and show "0"
                    // until edited. Other text still goes through int.Parse.
                    if (value.Length == 0 || int.Parse(value) == 0)
                    {
                        value = "-1";
                        modifierUI["ModifierTimeInputField"].InputField.text = value;
                    }
                    mCurrentItemInfo.Modifiers[modifierID] = int.Parse(value);
                });
                // The description comes from the modifier's language child, which
                // OnAddModifierBtnClick creates with empty text.
                string modifierDesc = mCurrentItemInfo.GetModifierDesc(modifierID);
                modifierUI["DescBtn"]["Text"].TextMeshProUGUI.text = modifierDesc;
                modifierUI["DescBtn"].ToolTip.Init(PanelEnum.ToolTip, modifierDesc);
                modifierUI["DescBtn"].SetButtonOnClick(() =>
                {
                    Action<string> onConfirm = value =>
                    {
                        // The new description is written into the modifier's language child, and
                        // the label and tooltip are updated in place without a rebuild.
                        mCurrentItemInfo.GetLanguageData()[modifierID].SetText("Desc", value);
                        modifierUI["DescBtn"]["Text"].TextMeshProUGUI.text = value;
                        modifierUI["DescBtn"].ToolTip.Init(PanelEnum.ToolTip, value);
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurrentItemInfo.GetModifierDesc(modifierID), onConfirm, TMP_InputField.LineType.MultiLineSubmit));
                });
                modifierUI["RemoveModifierBtn"].SetButtonOnClick(() =>
                {
                    // Removing deletes the modifier's entry, and an empty Modifiers map becomes
                    // null.
                    mCurrentItemInfo.Modifiers.Remove(modifierID);
                    if (mCurrentItemInfo.Modifiers.Count == 0)
                    {
                        mCurrentItemInfo.Modifiers = null;
                    }
                    // The modifier's language child goes with it. An empty ChildMap is set to
                    // null, just as an empty Modifiers map is.
                    mCurrentItemInfo.GetLanguageData().RemoveChild(modifierID);
                    if (mCurrentItemInfo.GetLanguageData().ChildMap.Count == 0)
                    {
                        mCurrentItemInfo.GetLanguageData().ChildMap = null;
                    }
                    UpdateModifierList();
                });
                modifierUI["ModifierBtn"].SetButtonOnClick(() =>
                {
                    Action<string> onConfirm = (selectedModifierID) =>
                    {
                        // The replacement is accepted only when it differs from the current
                        // modifier and is not already on the item. Otherwise two rows would end up
                        // sharing one Modifiers key.
                        if (!selectedModifierID.Equals(modifierID) && !mCurrentItemInfo.Modifiers.ContainsKey(selectedModifierID))
                        {
                            mCurrentItemInfo.Modifiers[selectedModifierID] = duration;
                            mCurrentItemInfo.Modifiers.Remove(modifierID);
                            // 编辑时直接替换ID，不影响州数据
                            mCurrentItemInfo.GetLanguageData().ChildMap[selectedModifierID] = mCurrentItemInfo.GetLanguageData().ChildMap[modifierID];
                            mCurrentItemInfo.GetLanguageData().ChildMap[selectedModifierID].ID = selectedModifierID;
                            mCurrentItemInfo.GetLanguageData().RemoveChild(modifierID);
                            UpdateModifierList();
                        }
                    };
                    // The modifier editor opens on the current ID and reports the chosen ID
                    // through onConfirm.
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorModifier, onConfirm, modifierID);
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds one row per attack effect. Each row captures its list index idx, which is valid
    /// until the list is reordered or shrinks. Every such change rebuilds the rows.
    /// </summary>
    private void UpdateAttackEffectList()
    {
        mAttackEffectItemList.Clear();
        if (mCurrentItemInfo.AttackEffectList != null)
        {
            for (int i=0;i< mCurrentItemInfo.AttackEffectList.Count; ++i)
            {
                int idx = i;
                AttackEffect effect = mCurrentItemInfo.AttackEffectList[i];
                Transform preItem = mAttackEffectItemList.InstantiateItem();
                TransformContainer preUI = mContainer[preItem];
                preUI["Name"].Text.text = effect.Name;
                preUI["Button"].SetButtonOnClick(() =>
                {
                    Action<AttackEffect> onConfirm = (AttackEffect newAttackEffect) =>
                    {
                        // The edited effect replaces the entry at idx, and the rows are rebuilt to
                        // show its name.
                        mCurrentItemInfo.AttackEffectList[idx] = newAttackEffect;
                        UpdateAttackEffectList();
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorAttackEffect, panelEnum, mCurrentItemInfo.AttackEffectList[idx], onConfirm);
                });
                preUI["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removal goes through RemoveAttackEffect. The rebuild renumbers the remaining
                    // rows.
                    mCurrentItemInfo.RemoveAttackEffect(idx);
                    UpdateAttackEffectList();
                });
                // The box shows the effect's current list position, which the end-edit handler
                // below treats as the target position.
                preUI["InputField"].InputField.text = idx.ToString();
                preUI["InputField"].SetInputFieldOnEndEdit(value =>
                {
                    int.TryParse(value, out int index);
                    // This moves the effect to the typed position. The index is clamped to
                    // 0..Count-1, so for example 9 in a list of 3 becomes 2. Remove-then-insert
                    // shifts the effects in between by one.
                    index = Mathf.Clamp(index, 0, mCurrentItemInfo.AttackEffectList.Count - 1);
                    preUI["InputField"].InputField.text = index.ToString();
                    if (index == idx)
                    {
                        return;
                    }
                    // Example: list [A,B,C] with row 0 typed 2. Removing A gives [B,C], and
                    // inserting at 2 gives [B,C,A].
                    AttackEffect attackEffect = mCurrentItemInfo.AttackEffectList[idx];
                    mCurrentItemInfo.AttackEffectList.RemoveAt(idx);
                    mCurrentItemInfo.AttackEffectList.Insert(index, attackEffect);
                    UpdateAttackEffectList();
                });
            }
        }
    }

    /// <summary>
    /// Same structure as the attack effect list, with edits, removal and reordering by typed
    /// position.
    /// </summary>
    private void UpdateDefenceEffectList()
    {
        mDefenceEffectList.Clear();
        if (mCurrentItemInfo.DefenceEffectList != null)
        {
            for (int i = 0; i < mCurrentItemInfo.DefenceEffectList.Count; ++i)
            {
                int idx = i;
                DefenceEffect effect = mCurrentItemInfo.DefenceEffectList[i];
                Transform preItem = mDefenceEffectList.InstantiateItem();
                TransformContainer preUI = mContainer[preItem];
                preUI["Name"].Text.text = effect.Name;
                preUI["Button"].SetButtonOnClick(() =>
                {
                    Action<DefenceEffect> onConfirm = (DefenceEffect newEffect) =>
                    {
                        mCurrentItemInfo.DefenceEffectList[idx] = newEffect;
                        UpdateDefenceEffectList();
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorDefenceEffect, panelEnum, mCurrentItemInfo.DefenceEffectList[idx], onConfirm);
                });
                preUI["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mCurrentItemInfo.RemoveDefenceEffect(idx);
                    UpdateDefenceEffectList();
                });
                preUI["InputField"].InputField.text = idx.ToString();
                preUI["InputField"].SetInputFieldOnEndEdit(value =>
                {
                    int.TryParse(value, out int index);
                    // Uses the same reordering rule as attack effects. The row index shown in the
                    // box is the effect's position in the list.
                    index = Mathf.Clamp(index, 0, mCurrentItemInfo.DefenceEffectList.Count - 1);
                    preUI["InputField"].InputField.text = index.ToString();
                    if (index == idx)
                    {
                        return;
                    }
                    // Example: list [A,B,C] with row 2 typed 0. Removing C gives [A,B], and
                    // inserting at 0 gives [C,A,B].
                    DefenceEffect effect = mCurrentItemInfo.DefenceEffectList[idx];
                    mCurrentItemInfo.DefenceEffectList.RemoveAt(idx);
                    mCurrentItemInfo.DefenceEffectList.Insert(index, effect);
                    UpdateDefenceEffectList();
                });
            }
        }
    }

    /// <summary>
    /// Runs on user clicks and also for every Optional property on each refresh, through the manual
    /// Invoke in UpdateItemInfo. For absent keys that clears the box, and for present keys it shows
    /// the stored value.
    /// </summary>
    public void OnPropertyToggle(int index, string key, bool isOn)
    {
        // The value box is editable only while the property is present on the item.
        mContainer[mPropertyItemList.GetItem(index)]["ValueInputField"].InputField.interactable = isOn;
        if (isOn)
        {
            // Turning a property on keeps any value it already has. A missing key is added with 0,
            // the default of the out value.
            if (!mCurrentItemInfo.Properties.TryGetValue(key, out int value))
            {
                mCurrentItemInfo.Properties[key] = value;
            }
            mContainer[mPropertyItemList.GetItem(index)]["ValueInputField"].InputField.text = value.ToString();
            // AvailableTimes and stacking exclude each other. Turning it on forces MaxStack to 1,
            // and OnMaxStackInputFieldEndEdit refuses any other value while the property exists.
            if (key == "AvailableTimes")
            {
                mCurrentItemInfo.MaxStack = 1;
                mContainer["MaxStackInputField"].InputField.text = "1";
            }
        }
        else
        {
            // Unticking removes the key entirely, so an unset property differs from one stored as
            // 0.
            mCurrentItemInfo.Properties.Remove(key);
            mContainer[mPropertyItemList.GetItem(index)]["ValueInputField"].InputField.text = string.Empty;
        }
    }

    /// <summary>
    /// Tab handlers act only when their toggle turns on. Switching to another tab happens when that
    /// tab's toggle turns on, so a turned-off toggle needs no action.
    /// </summary>
    public void OnBasicTabToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            mContainer["ItemInfoRoot"].Switch("BasicInfoTab");
        }
    }

    public void OnPropertyTabToggelValueChanged(bool isOn)
    {
        if (isOn)
        {
            mContainer["ItemInfoRoot"].Switch("PropertyInfoTab");
        }
    }
    public void OnDecorationTabToggelValueChanged(bool isOn)
    {
        if (isOn)
        {
            mContainer["ItemInfoRoot"].Switch("DecorationTab");
        }
    }
    public void OnPoisonEffectTabToggelValueChanged(bool isOn)
    {
        if (isOn)
        {
            mContainer["ItemInfoRoot"].Switch("PoisonEffectTab");
        }
    }
    public void OnTriggerTabToggelValueChanged(bool isOn)
    {
        if (isOn)
        {
            mContainer["ItemInfoRoot"].Switch("TriggerTab");
        }
    }
    /// <summary>
    /// Opens the modifier editor with no current ID. A confirmed new ID is added with duration 0
    /// and an empty language child, and the rows are rebuilt.
    /// </summary>
    private void OnAddModifierBtnClick()
    {
        Action<string> onConfirm = (string modifierID) =>
        {
            // Adding a modifier the item already has does nothing, so neither its duration nor its
            // language text is reset.
            if (mCurrentItemInfo.Modifiers != null && mCurrentItemInfo.Modifiers.ContainsKey(modifierID))
            {
            }
            else
            {
                if (mCurrentItemInfo.Modifiers == null)
                {
                    mCurrentItemInfo.Modifiers = new Dictionary<string, int>();
                }
                mCurrentItemInfo.Modifiers[modifierID] = 0;
                LanguageData data = mCurrentItemInfo.GetLanguageData();
                if (data.ChildMap == null)
                {
                    data.ChildMap = new Dictionary<string, LanguageData>();
                }
                // Each modifier gets a language child with an empty Name and Desc. GetModifierDesc
                // and the description editor expect it to be present.
                LanguageData child = new LanguageData() { ID = modifierID, Map = new Dictionary<string, string>() };
                child.SetText("Name", string.Empty);
                child.SetText("Desc", string.Empty);
                data.ChildMap[modifierID] = child;
                UpdateModifierList();
            }
        };
        // Open is called with null as the current modifier, which is what this add flow passes.
        SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorModifier, onConfirm, null);
    }

    /// <summary>
    /// Renames the current item. The typed ID goes through CheckInfoID with the mod ID first, and
    /// an unchanged ID is skipped.
    /// </summary>
    public void OnInfoIDEditBtnClick()
    {
        Action<string> onConfirm = (string targetID) =>
        {
            targetID = Custom.Util.CheckInfoID(targetID, mModID, 1.ToString());
            if (mCurrentItemInfo.ID != targetID)
            {
                // The ID changes only when SetItemInfoID reports success, and only then is the
                // displayed ID refreshed.
                if (SingletonMonoBehaviour<ItemModel>.Instance.SetItemInfoID(mCurrentItemInfo.ID, targetID))
                {
                    mContainer["InfoIDText"].Text.text = mCurrentItemInfo.ID;
                    UpdateInfoList(false);
                }
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mCurrentItemInfo.ID, TMP_InputField.LineType.MultiLineSubmit, onConfirm));
    }

    /// <summary>
    /// Adding goes through the item's own AddAttackEffect, and the rows are rebuilt to show the new
    /// entry.
    /// </summary>
    private void OnAddAttackEffectBtn()
    {
        mCurrentItemInfo.AddAttackEffect();
        UpdateAttackEffectList();
    }

    private void OnAddDefenceEffectBtn()
    {
        mCurrentItemInfo.AddDefenceEffect();
        UpdateDefenceEffectList();
    }

    /// <summary>
    /// Edits the name in a single-line-submit editor. The list is refreshed so the row label and
    /// search pick up the new name.
    /// </summary>
    public void OnNameLocalizationIDBtnClick()
    {
        Action<string> onConfirm = (string value) =>
        {
            mCurrentItemInfo.SetText("Name", value);
            // ColorlessName is kept in step with Name because both search and recoloring read it.
            mCurrentItemInfo.ColorlessName = TextFormater.StripColorTags(value);
            UpdateInfoList(false);
            UpdateItemInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurrentItemInfo.GetText("Name"), onConfirm, TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Desc and equip effect text are always stored, even when empty, unlike readable content and
    /// use description.
    /// </summary>
    public void OnDescLocalizationIDBtnClick()
    {
        Action<string> onConfirm = (string value) =>
        {
            mCurrentItemInfo.SetText("Desc", value);
            UpdateItemInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurrentItemInfo.GetText("Desc"), onConfirm, TMP_InputField.LineType.MultiLineSubmit));
    }

    public void OnEquipEffectTextBtn()
    {
        Action<string> onConfirm = (string value) =>
        {
            mCurrentItemInfo.SetText("EquipEffectText", value);
            UpdateItemInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurrentItemInfo.GetText("EquipEffectText"), onConfirm, TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// This is the only text editor here using MultiLineNewline, so Enter adds a line break instead
    /// of submitting.
    /// </summary>
    public void OnReadableContentBtn()
    {
        Action<string> onConfirm = (string value) =>
        {
            // An empty text removes the entry instead of storing an empty string.
            if (value.Length > 0)
            {
                mCurrentItemInfo.SetText("ReadableContent", value);
            }
            else
            {
                mCurrentItemInfo.RemoveText("ReadableContent");
            }
            UpdateItemInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurrentItemInfo.GetText("ReadableContent"), onConfirm, TMP_InputField.LineType.MultiLineNewline));
    }

    /// <summary>
    /// Only its own label is redrawn after the edit, without a full UpdateItemInfo.
    /// </summary>
    private void OnEffectiveUseDescEditBtn()
    {
        Action<string> onConfirm = (string value) =>
        {
            if (value.Length > 0)
            {
                mCurrentItemInfo.SetText("EffectiveUseDesc", value);
            }
            else
            {
                mCurrentItemInfo.RemoveText("EffectiveUseDesc");
            }
            mContainer["EffectiveUseDesc"]["Text"].Text.text = mCurrentItemInfo.GetText("EffectiveUseDesc");
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurrentItemInfo.GetText("EffectiveUseDesc"), onConfirm, TMP_InputField.LineType.MultiLineSubmit));
    }

    public void OnItemSubTypeDropdownValueChanged(int optionIndex)
    {
        // Changing the sub type wipes data that only another sub type uses: projectile, cloth and
        // disguise sprites, poison effects (a 毒物 keeps its own), contained martial, knowledge and recipe, paper
        // properties and use data. Switching away and back does not restore it.
        mCurrentItemInfo.SubType = SubTypeList[optionIndex];
        #region 投掷物
        // The projectile row is shown only for the Hidden sub type. Any other sub type drops the
        // projectile sprite.
        if (mCurrentItemInfo.SubType == (int)ItemSubType.Hidden)
        {
            mContainer["ProjectileRoot"].Active = true;
            mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ProjectileSP, out string projectileSP);
            mContainer["ProjectileNameText"].Text.text = projectileSP;
        }
        else
        {
            mContainer["ProjectileRoot"].Active = false;
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ProjectileSP);
        }
        #endregion
        #region MaleCloth/FemaleCloth
        // Cloth sprites for both genders and the disguise sprite exist only for the Cloth sub
        // type. They are shown here, or removed from the item.
        if (mCurrentItemInfo.SubType == (int)ItemSubType.Cloth)
        {
            mContainer["MaleCloth"].Active = true;
            mContainer["FemaleCloth"].Active = true;
            mCurrentItemInfo.TryGetStringField(ItemInfoStringField.MaleClothSP, out string maleCloth);
            // Labels are found by full path. The clear handlers below use the same paths.
            mContainer["root/ItemInfoRoot/BasicInfoTab/InfoRoot/MaleCloth/MaleClothSpriteBtn/SpName"].Text.text = maleCloth;
            mCurrentItemInfo.TryGetStringField(ItemInfoStringField.FemaleClothSP, out string femaleCloth);
            mContainer["root/ItemInfoRoot/BasicInfoTab/InfoRoot/FemaleCloth/FemaleClothSpriteBtn/SpName"].Text.text = femaleCloth;

            mContainer["DisguiseSpriteRoot"].Active = true;
            mCurrentItemInfo.TryGetStringField(ItemInfoStringField.DisguiseSP, out string disguise);
            mContainer["root/ItemInfoRoot/BasicInfoTab/InfoRoot/DisguiseSpriteRoot/DisguiseBtn/DisguiseText"].Text.text = disguise;
        }
        else
        {
            mContainer["MaleCloth"].Active = false;
            mContainer["FemaleCloth"].Active = false;
            mContainer["DisguiseSpriteRoot"].Active = false;
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.MaleClothSP);
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.FemaleClothSP);
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.DisguiseSP);
        }
        #endregion
        #region 四阶毒药
        if (mCurrentItemInfo.SubType == (int)ItemSubType.Poison)
        {
            mContainer["PoisonEffectTabToggle"].Active = true;
            // A poison pack gets its effect list filled by GetFourEffect only when it has none, so
            // existing effects survive a re-selection of the same sub type. The poison UI has
            // exactly four rows, and UpdatePoisonEffectList reads PoisonEffects by row index 0..3.
            if (mCurrentItemInfo.PoisonEffects == null)
            {
                mCurrentItemInfo.PoisonEffects = new List<PoisonEffectData>();
                SingletonMonoBehaviour<PoisonModel>.Instance.GetFourEffect(mCurrentItemInfo.PoisonEffects);
                UpdatePoisonEffectList();
            }
        }
        else
        {
            mContainer["PoisonEffectTabToggle"].Active = false;
            // 当前tab == 毒素
            if (mContainer["PoisonEffectTabToggle"].Toggle.isOn)
            {
                // The basic tab is turned on first because turning the poison toggle off does
                // nothing by itself. Without this, the detail area would stay on the hidden poison
                // page.
                mContainer["BasicTabToggle"].Toggle.isOn = true;
                mContainer["PoisonEffectTabToggle"].Toggle.isOn = false;
            }
            if (mCurrentItemInfo.SubType != (int)ItemSubType.PoisonMaterial) // make-poison reads a 毒物's effects
            {
                mCurrentItemInfo.PoisonEffects = null;
            }
        }
        #endregion
        // The contained martial is kept only for martial books. The label is then redrawn from
        // whatever remains.
        mContainer["ContainMartialRoot"].Active = mCurrentItemInfo.SubType == (int)ItemSubType.MartialBook;
        if (mCurrentItemInfo.SubType != (int)ItemSubType.MartialBook)
        {
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ContainMartial);
        }
        mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainMartial, out string martialID);
        MartialSkillInfo martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        mContainer["EditMartialBtn"]["Name"].Text.text = martialInfo?.GetName();

        mContainer["ContainKnowledgeRoot"].Active = mCurrentItemInfo.SubType == (int)ItemSubType.KnowledgeBook;
        if (mCurrentItemInfo.SubType != (int)ItemSubType.KnowledgeBook)
        {
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ContainKnowledge);
        }
        mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string knowledgeID);
        KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
        mContainer["ContainKnowledgeRoot"]["Name"].Text.text = knowledgeInfo?.GetName();

        // The recipe row applies to three sub types. Its Active state is read back just below to
        // decide whether the recipe field is removed.
        mContainer["ContainRecipeRoot"].Active = (mCurrentItemInfo.SubType == (int)ItemSubType.SpecialRecipe ||
            mCurrentItemInfo.SubType == (int)ItemSubType.CookBook) || mCurrentItemInfo.SubType == (int)ItemSubType.MedicineRecipe;
        if (!mContainer["ContainRecipeRoot"].Active)
        {
            mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ContainerRecipe);
        }
        mCurrentItemInfo.TryGetStringField(ItemInfoStringField.ContainerRecipe, out string recipeID);
        RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeID);
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo?.ItemInfoID, out ItemInfo itemInfo);
        mContainer["RecipeBtn"]["Name"].Text.text = itemInfo?.GetText("Name");

        // Paper type, max grade and exp exist only on martial paper items and are removed for
        // every other sub type.
        mContainer["PaperRoot"].Active = mCurrentItemInfo.SubType == (int)ItemSubType.MartialPaper;
        if (!mContainer["PaperRoot"].Active)
        {
            mCurrentItemInfo.Properties?.Remove("PaperMartialType");
            mCurrentItemInfo.Properties?.Remove("PaperMaxGrade");
            mCurrentItemInfo.Properties?.Remove("PaperExp");
        }
        if (mCurrentItemInfo.Properties.TryGetValue("PaperMartialType", out int typeValue))
        {
            PaperDropdown.SetValueWithoutNotify(typeValue + 1);
        }
        else
        {
            PaperDropdown.SetValueWithoutNotify(0);
        }
        mCurrentItemInfo.Properties.TryGetValue("PaperMaxGrade", out int maxGradeValue);
        // Assigning text raises onValueChanged, not onEndEdit, so the paper end-edit handlers do
        // not run from this refresh.
        PaperMaxLevelInput.text = maxGradeValue.ToString();
        mCurrentItemInfo.Properties.TryGetValue("PaperExp", out int expValue);
        PaperExpInput.text = expValue.ToString();

        // Use data stays for hidden weapons whatever the Useable flag says. Any other sub type
        // without Useable loses its use description, Potential, Zhenqi, injury cures and
        // modifiers. This mirrors the Useable toggle handler.
        if (mCurrentItemInfo.SubType == (int)ItemSubType.Hidden)
        {
            mContainer["UseRoot"].Active = true;
        }
        else
        {
            // The Hidden case was handled above, so show here depends only on the Useable flag.
            bool show = mCurrentItemInfo.CheckAttributes(ItemInfoAttributes.Useable) || mCurrentItemInfo.SubType == (int)ItemSubType.Hidden;
            mContainer["UseRoot"].Active = show;
            if (!show)
            {
                mCurrentItemInfo.RemoveText("EffectiveUseDesc");
                mContainer["EffectiveUseDesc"]["Text"].Text.text = string.Empty;
                mCurrentItemInfo.Properties.Remove("Potential");
                mContainer["PotentialInputField"].InputField.text = "-1";
                mCurrentItemInfo.Properties.Remove("Zhenqi");
                mContainer["ZhenqiInputField"].InputField.text = "-1";
                mCurrentItemInfo.TreatableInjuries = null;
                mHealInjuryList.Clear();
                mCurrentItemInfo.Modifiers = null;
                mModifierItemList.Clear();
            }
        }
    }

    /// <summary>
    /// 物品单位Dropdown被修改了
    /// </summary>
    /// <param name="unitIndex"></param>
    public void OnItemUnitDropdownValueChanged(int unitIndex)
    {
        // The dropdown option index is stored directly, matching the unit array position used when
        // the options were built.
        mCurrentItemInfo.Properties["ItemUnit"] = unitIndex;
    }

    /// <summary>
    /// Listens only outside the refresh in UpdateItemInfo, which detaches it while setting the
    /// value.
    /// </summary>
    public void OnResourceDropdownValueChanged(int type)
    {
        mCurrentItemInfo.Properties["ResourceType"] = type;
    }

    /// <summary>
    /// Non-numeric text stores 0. No range is applied, so negative prices are kept as typed.
    /// </summary>
    public void OnPriceInputFieldEndEdit(string content)
    {
        int.TryParse(content, out int value);
        mCurrentItemInfo.SetProperty("Value", value);
        mContainer["PriceInputField"].InputField.text = value.ToString();
    }

    public void OnGradeInputFieldEndEdit(string content)
    {
        // A non-numeric entry parses to 0, and the grade is clamped to 0..4. The same value
        // indexes GradeColor in the color button handler, so widening this range needs that table
        // to grow with it.
        int.TryParse(content, out int grade);
        // Example: "7" stores 4, "-1" stores 0 and "abc" stores 0.
        if (grade < 0)
        {
            grade = 0;
        }
        else if (grade > 4)
        {
            grade = 4;
        }
        mCurrentItemInfo.Grade = grade;
        mContainer["GradeInputField"].InputField.text = grade.ToString();
    }

    public void OnMaxStackInputFieldEndEdit(string content)
    {
        int.TryParse(content, out int value);
        // Equipment, and items with AvailableTimes, always stack to 1 and get a prompt. Everything
        // else is clamped to 1..100000.
        if (mCurrentItemInfo.Type == (int)ItemType.Equipment)
        {
            // Example: equipment with 50 typed stores 1 and shows a prompt. A plain item with "0"
            // stores 1, and one with "250000" stores 100000.
            value = 1;
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "装备不能进行堆叠",
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
        }
        else if (mCurrentItemInfo.Properties.ContainsKey("AvailableTimes"))
        {
            value = 1;
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "设置了可使用次数的物品不能进行堆叠",
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
        }
        else
        {
            if (value < 1)
            {
                value = 1;
            }
            else if (value > 100000)
            {
                value = 100000;
            }
        }
        mCurrentItemInfo.MaxStack = value;
        mContainer["MaxStackInputField"].InputField.text = value.ToString();
    }

    /// <summary>
    /// Potential and Zhenqi accept any integer, and non-numeric text stores 0. When the use section
    /// is cleared, the boxes show -1 after the keys are removed.
    /// </summary>
    public void OnPotentialInputFieldEndEdit(string content)
    {
        int.TryParse(content, out int value);
        mCurrentItemInfo.SetProperty("Potential", value);
        mContainer["PotentialInputField"].InputField.text = value.ToString();
    }

    public void OnZhenqiInputFieldEndEdit(string content)
    {
        int.TryParse(content, out int value);
        mCurrentItemInfo.SetProperty("Zhenqi", value);
        mContainer["ZhenqiInputField"].InputField.text = value.ToString();
    }

    private void OnProjectileBtnClick()
    {
        // The picker's OnSelect is replaced on every open, so only the latest button's field
        // receives the pick.
        PanelImagePicker panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.OnSelect = (AnimSprite s) =>
        {
            if (s.LongName.EndsWith(".png"))
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.ProjectileSP, s.LongName);
            }
            else
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.ProjectileSP, s.LongName + ".png");
            }
            // The full refresh runs the sub type handler, which writes the new projectile name
            // into its label.
            UpdateItemInfo();
        };
    }

    private void OnClearProjectileBtnClick()
    {
        // Clearing updates only the projectile label, with no full refresh.
        mCurrentItemInfo.RemoveStringField(ItemInfoStringField.ProjectileSP);
        mContainer["ProjectileNameText"].Text.text = string.Empty;
    }
    /// <summary>
    /// Same picker flow as the cloth buttons, storing the disguise sprite with a .png suffix.
    /// </summary>
    private void OnDisguiseBtn()
    {
        PanelImagePicker panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.OnSelect = (AnimSprite s) =>
        {
            if (s.LongName.EndsWith(".png"))
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.DisguiseSP, s.LongName);
            }
            else
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.DisguiseSP, s.LongName + ".png");
            }
            UpdateItemInfo();
        };
    }

    private void OnClearDisguiseBtn()
    {
        mCurrentItemInfo.RemoveStringField(ItemInfoStringField.DisguiseSP);
        // The label is found by the same full path the sub type handler uses to show the disguise
        // name.
        mContainer["root/ItemInfoRoot/BasicInfoTab/InfoRoot/DisguiseSpriteRoot/DisguiseBtn/DisguiseText"].Text.text = string.Empty;
    }

    private void OnClearFemaleClothBtn()
    {
        mCurrentItemInfo.RemoveStringField(ItemInfoStringField.FemaleClothSP);
        mContainer["root/ItemInfoRoot/BasicInfoTab/InfoRoot/FemaleCloth/FemaleClothSpriteBtn/SpName"].Text.text = string.Empty;
    }
    private void OnClearMaleClothBtn()
    {
        mCurrentItemInfo.RemoveStringField(ItemInfoStringField.MaleClothSP);
        mContainer["root/ItemInfoRoot/BasicInfoTab/InfoRoot/MaleCloth/MaleClothSpriteBtn/SpName"].Text.text = string.Empty;
    }

    private void OnMaleClothSpriteBtn()
    {
        PanelImagePicker panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.OnSelect = (AnimSprite s) =>
        {
            if (s.LongName.EndsWith(".png"))
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.MaleClothSP, s.LongName);
            }
            else
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.MaleClothSP, s.LongName + ".png");
            }
            UpdateItemInfo();
        };
    }

    private void OnFemaleClothSpriteBtn()
    {
        // Image picks are stored with a ".png" suffix that is added only when it is missing, so
        // "cloth_a" and "cloth_a.png" both become "cloth_a.png".
        PanelImagePicker panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.OnSelect = (AnimSprite s) =>
        {
            if (s.LongName.EndsWith(".png"))
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.FemaleClothSP, s.LongName);
            }
            else
            {
                mCurrentItemInfo.SetStringField(ItemInfoStringField.FemaleClothSP, s.LongName + ".png");
            }
            UpdateItemInfo();
        };
    }

    /// <summary>
    /// The row index and key are captured per row in Init. Example: "-3" stores 0 and "abc" stores
    /// 0, with no upper limit.
    /// </summary>
    public void OnPropertyInputFieldEndEdit(int index, string key, string content)
    {
        int.TryParse(content, out int value);
        if (value < 0)
        {
            value = 0;
        }
        TransformContainer container = mContainer[mPropertyItemList.GetItem(index)];
        container["ValueInputField"].InputField.text = value.ToString();
        mCurrentItemInfo.Properties[key] = value;
    }

    private void OnPaperDropdownValueChanged(int value)
    {
        // Choosing "无" (option 0) removes the martial type together with max grade and exp,
        // because those two only apply to a typed paper. Any other option stores value - 1.
        if (value > 0)
        {
            mCurrentItemInfo.Properties["PaperMartialType"] = value - 1;
        }
        else
        {
            mCurrentItemInfo.Properties.Remove("PaperMartialType");
            mCurrentItemInfo.Properties.Remove("PaperMaxGrade");
            mCurrentItemInfo.Properties.Remove("PaperExp");
        }
    }

    /// <summary>
    /// Saves only the selected item. Other edited items are not written by this call.
    /// </summary>
    public void OnSaveBtnClick()
    {
        if (mCurrentItemInfo != null)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.SaveItemInfo(mCurrentItemInfo.ID);
        }
    }

    /// <summary>
    /// Both calls get the mod filter, which is 0 when the panel was opened without one.
    /// </summary>
    public void OnSaveAllBtnClick()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.SaveAllItemInfo(mModID);
        SingletonMonoBehaviour<ItemModel>.Instance.SaveInfo(mModID);
    }

    /// <summary>
    /// Loads item data from the model's spreadsheet source. The list is not refreshed here.
    /// </summary>
    public void OnImportItemBtn()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.LoadExcelData();
    }

    /// <summary>
    /// Does nothing while the panel is closed, so key presses cannot move a list that has no
    /// backing data.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
        {
            return;
        }
        // S and W step through items, but only while no other panel covers this one and no input
        // field has focus. This keeps typing from moving the selection.
        if (Input.anyKeyDown && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out _) && !SingletonMonoBehaviour<UIManager>.Instance.IsFocusOnInputField())
        {
            // The else-if lets only one step happen per key-down check: S moves to the next item
            // and W to the previous one.
            if (Input.GetKeyDown(KeyCode.S))
            {
                mItemInfoItemList.SwitchToNextItem();
            }
            else if (Input.GetKeyDown(KeyCode.W))
            {
                mItemInfoItemList.SwitchToPreviousItem();
            }
        }
    }
}

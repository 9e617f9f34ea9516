/*
 * Editor panel for the random-property entries stored in ItemModel's RandomPropertyMap, keyed by
 * ID. A catalog tree groups entries under root nodes, one per property type. Picking an entry sets
 * CurID, and UpdateInfo fills the widgets for that entry's type. Listeners are built once in Init
 * and write every edit straight into the map entry for CurID, while the Update methods fill
 * widgets without notifying so they do not write back. Add, copy and rename keep each root's
 * sorted ID list and its tree children in the same order. Data is saved by the Save button and on
 * Hide; Import reloads it, and Generate rebuilds all martial entries from skill data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Panel state is the selected key CurID plus two lookup lists that run parallel to widget rows
/// built in Init. Every edit handler reads the entry through RandomPropertyMap[CurID], so they only
/// run while an entry is selected and the info root is visible.
/// </summary>
public class PanelEditorRandomProperty : PanelBase
{
    public InputField IDInput;
    public InputField GroupInput;
    public InputField MinGradeInput;
    public InputField MaxGradeInput;
    public TreeView CatalogTree;
    public ItemList AvailableTypeList;
    public ItemList PropertyList;
    public ItemList AttackEffectList;
    public ItemList DefenceEffectList;
    public ItemList SpecialList;
    public ItemList MartialList;
    public TabGroup TabGroup;
    public Dropdown PropertyDropdown;
    public Toggle FactorToggle;

    /// <summary>
    /// Subtype IDs in the same order as the rows created in AvailableTypeList, so row i stands for
    /// ItemSubTypeList[i] when UpdateInfo sets the toggles.
    /// </summary>
    List<int> ItemSubTypeList = new List<int>();
    /// <summary>
    /// Property types in the same order as the PropertyDropdown options, so a dropdown index maps
    /// straight to a CharacterPropertyType and back through IndexOf.
    /// </summary>
    List<CharacterPropertyType> SelectablePropertyList = new List<CharacterPropertyType>();
    /// <summary>
    /// Key of the entry being edited, or empty when the tree selection is not an entry (for example
    /// a root node) or the entry was just deleted.
    /// </summary>
    string CurID = string.Empty;

    /// <summary>
    /// Wires every widget exactly once and creates the fixed rows (subtype toggles, five quality
    /// rows per list, special options). Rows are built here rather than per entry, so UpdateInfo
    /// and its helpers only overwrite their values.
    /// </summary>
    public override void Init(params object[] args)
    {
        // Only entry nodes carry a BaseRandomProperty. Clicking anything else clears CurID and
        // hides the info root, which keeps the map-indexing handlers below out of reach.
        CatalogTree.onClick.AddListener((treeViewData) =>
        {
            if (treeViewData.mContent is BaseRandomProperty commonItem)
            {
                mContainer["BaiscInfoRoot"].Active = true;
                CurID = commonItem.ID;
                UpdateInfo();
            }
            else
            {
                CurID = string.Empty;
                mContainer["BaiscInfoRoot"].Active = false;
            }
        });

        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["CopyBtn"].SetButtonOnClick(OnCopyBtn);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
        mContainer["DeleteBtn"].SetButtonOnClick(OnDeleteBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["NameIDBtn"].SetButtonOnClick(OnNameBtn);
        mContainer["ImportBtn"].SetButtonOnClick(OnImportBtn);
        mContainer["GenerateBtn"].SetButtonOnClick(OnGenerateBtn);

        mContainer["MartialButton"].SetButtonOnClick(OnMartialBtn);

        #region 基础信息
        AvailableTypeList.Init();
        // Only subtypes whose ParentType is 2 get a toggle row. Their IDs are recorded in
        // ItemSubTypeList in the same order the rows are created.
        foreach (var kv in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap)
        {
            SubItemTypeInfo subTypeInfo = kv.Value;
            if (subTypeInfo.ParentType == 2)
            {
                ItemSubTypeList.Add(subTypeInfo.ID);
                TransformContainer container = mContainer[AvailableTypeList.InstantiateItem()];
                container["Name"].Text.text = Singleton<LocalizationManager>.Instance.GetText(subTypeInfo.NameID);
                // Adds the subtype to the entry's AvailableTypeList when checked and removes it
                // when unchecked. The list is created on first add, and Contains stops duplicates;
                // when the last ID is removed the list is set back to null, so an empty list is
                // always stored as null.
                container.SetToggleOnValueChanged((isOn) =>
                {
                    BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
                    if (isOn)
                    {
                        if (randomProperty.AvailableTypeList == null)
                        {
                            randomProperty.AvailableTypeList = new List<int>();
                        }
                        if (!randomProperty.AvailableTypeList.Contains(subTypeInfo.ID))
                        {
                            randomProperty.AvailableTypeList.Add(subTypeInfo.ID);
                        }
                    }
                    else
                    {
                        randomProperty.AvailableTypeList?.Remove(subTypeInfo.ID);
                        if (randomProperty.AvailableTypeList != null && randomProperty.AvailableTypeList.Count == 0)
                        {
                            randomProperty.AvailableTypeList = null;
                        }
                    }
                });
            }
        }

        // Renames the current entry. An empty ID or one already in the map is rejected by
        // restoring the old ID in the field. Otherwise the entry is moved to its new key and the
        // parent root's ID list is re-sorted.
        IDInput.onEndEdit.AddListener((value) =>
        {
            if (value.Length == 0)
            {
                IDInput.text = CurID;
                return;
            }
            if (SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.ContainsKey(value))
            {
                IDInput.text = CurID;
                return;
            }
            BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
            // The old key is removed before the entry is stored under the new one, so the map
            // never holds the same object under two IDs.
            SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.Remove(CurID);
            randomProperty.ID = value;
            SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[value] = randomProperty;
            TreeViewNode parent = CatalogTree.GetSelectedNode().Parent;
            if (parent.Data.mContent is EditorRandomPropertyRoot root)
            {
                root.RandomPropertyIDList.Remove(CurID);
                root.RandomPropertyIDList.Add(value);
                // After sorting, each child node's content is reassigned by position so the tree
                // order follows the sorted IDs. For example, renaming "b" to "z" in ["a","b","c"]
                // gives ["a","c","z"], and the third child now shows the renamed entry.
                root.RandomPropertyIDList.Sort();
                for (int i = 0; i < root.RandomPropertyIDList.Count; i++)
                {
                    parent.Data.mChildren[i].mContent = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[root.RandomPropertyIDList[i]];
                }
            }
            // CurID is switched only after the root list has used the old value for its Remove
            // call.
            CurID = value;
            CatalogTree.RefreshNode(parent);
            CatalogTree.GetSelectedNode().mContentToggle.isOn = true;
        });

        GroupInput.onEndEdit.AddListener((value) =>
        {
            BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
            randomProperty.GroupID = value;
        });

        // Any text is parsed (a failed parse gives 0) and clamped to 0..4. If the new minimum
        // passes the maximum, the maximum is raised to match. For example, typing 7 with MaxGrade
        // 2 stores MinGrade 4 and MaxGrade 4.
        MinGradeInput.onEndEdit.AddListener((value) =>
        {
            int.TryParse(value, out int num);
            num = UnityEngine.Mathf.Clamp(num, 0, 4);
            BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
            randomProperty.MinGrade = num;
            MinGradeInput.text = num.ToString();
            if (randomProperty.MinGrade > randomProperty.MaxGrade)
            {
                randomProperty.MaxGrade = randomProperty.MinGrade;
                MaxGradeInput.text = randomProperty.MaxGrade.ToString();
            }
        });
        // Mirror of the minimum handler. The value is clamped to 0..4, and if it drops below
        // MinGrade the minimum is lowered to match. For example, typing -3 with MinGrade 2 stores
        // 0 for both.
        MaxGradeInput.onEndEdit.AddListener((value) =>
        {
            int.TryParse(value, out int num);
            num = UnityEngine.Mathf.Clamp(num, 0, 4);
            BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
            randomProperty.MaxGrade = num;
            MaxGradeInput.text = num.ToString();
            if (randomProperty.MaxGrade < randomProperty.MinGrade)
            {
                randomProperty.MinGrade = randomProperty.MaxGrade;
                MinGradeInput.text = randomProperty.MinGrade.ToString();
            }
        });
        #endregion

        #region 加成属性
        // Rebuilds the dropdown from ChrPropertyInfoMap. Each option and its property type are
        // added in the same step, so dropdown index i and SelectablePropertyList[i] always match.
        PropertyDropdown.ClearOptions();
        foreach (var kv in SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap)
        {
            CharacterProperty cpt = kv.Value;
            PropertyDropdown.options.Add(new Dropdown.OptionData(cpt.GetName()));
            SelectablePropertyList.Add(cpt.property);
        }
        // Writes the chosen property into the Simple entry's AddProperty. The entry is cast with
        // as, so this only makes sense while a Simple entry is selected, which UpdateInfo makes
        // sure of by switching tabs.
        PropertyDropdown.onValueChanged.AddListener((value) =>
        {
            SimpleRandomProperty simpleRandomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SimpleRandomProperty;
            simpleRandomProperty.AddProperty.property = SelectablePropertyList[value];
        });
        FactorToggle.onValueChanged.AddListener((isOn) =>
        {
            SimpleRandomProperty simpleRandomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SimpleRandomProperty;
            simpleRandomProperty.AddProperty.IsFactor = isOn;
        });
        #endregion

        #region 特殊属性-攻击加成
        // Toggle on stores RandomValueType 0 and toggle off stores 1. UpdateAttackInfo reads the
        // same two values to decide which toggle to turn on.
        mContainer["root/BaiscInfoRoot/AttackEffect/ToggleRoot/ProbabilityToggle"].SetToggleOnValueChanged((isOn) =>
        {
            AttackEffectProperty property = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as AttackEffectProperty;
            property.RandomValueType = isOn ? 0 : 1;
        });
        // A failed float parse stores 0 as the factor.
        mContainer["root/BaiscInfoRoot/AttackEffect/FactorRoot/InputField"].SetInputFieldOnEndEdit((value) =>
        {
            float.TryParse(value, out float num);
            AttackEffectProperty property = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as AttackEffectProperty;
            property.ValueFactor = num;
        });
        // Opens the attack-effect editor with the current effect. The callback holds the entry
        // object taken at click time, so the returned effect goes to that entry even if CurID
        // changes while the editor is open; it then refreshes the attack widgets.
        mContainer["root/BaiscInfoRoot/AttackEffect/EffectItem"].SetButtonOnClick(() =>
        {
            AttackEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as AttackEffectProperty;
            System.Action<AttackEffect> callback = (effect) =>
            {
                randomProperty.Effect = effect;
                UpdateAttackInfo();
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorAttackEffect, this.panelEnum, randomProperty.Effect, callback);
        });
        #endregion

        #region 特殊属性-护甲加成
        // Same 0/1 mapping as the attack section, applied to DefenceEffectProperty.
        mContainer["root/BaiscInfoRoot/DefenceEffect/ToggleRoot/ProbabilityToggle"].SetToggleOnValueChanged((isOn) =>
        {
            DefenceEffectProperty property = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as DefenceEffectProperty;
            property.RandomValueType = isOn ? 0 : 1;
        });
        mContainer["root/BaiscInfoRoot/DefenceEffect/FactorRoot/InputField"].SetInputFieldOnEndEdit((value) =>
        {
            float.TryParse(value, out float num);
            DefenceEffectProperty property = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as DefenceEffectProperty;
            property.ValueFactor = num;
        });
        // Opens the defence-effect editor. Its callback holds the entry captured at click time and
        // refreshes the defence widgets after storing the result.
        mContainer["root/BaiscInfoRoot/DefenceEffect/EffectItem"].SetButtonOnClick(() =>
        {
            DefenceEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as DefenceEffectProperty;
            System.Action<DefenceEffect> callback = (effect) =>
            {
                randomProperty.Effect = effect;
                UpdateDefenceInfo();
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorDefenceEffect, this.panelEnum, randomProperty.Effect, callback);
        });
        #endregion

        #region 特殊属性-属性加成
        PropertyList.Init();
        // One row per quality index 0..4, labelled from GetQualityInfo. Each row edits
        // MinValues[index] and MaxValues[index] of a Simple entry.
        for (int i = 0; i < 5; i++)
        {
            // A C# for loop shares one i across iterations. Without this copy, every closure would
            // read i after the loop ends (5) and index past the five-element lists.
            int index = i;
            ItemQualityInfo qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(i);
            TransformContainer container = mContainer[PropertyList.InstantiateItem()];
            container["Quality"].Text.text = qualityInfo.GetName();
            // Stores the typed minimum, raising the maximum first if needed so the pair stays
            // ordered. For example, min 8 with max 3 stores 8 for both. Any unparsable text
            // becomes 0.
            container["MinInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                SimpleRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SimpleRandomProperty;
                int.TryParse(value, out int num);
                if (num > randomProperty.MaxValues[index])
                {
                    randomProperty.MaxValues[index] = num;
                    container["MaxInputField"].InputField.text = randomProperty.MaxValues[index].ToString();
                }
                randomProperty.MinValues[index] = num;
                container["MinInputField"].InputField.text = num.ToString();
            });
            // Stores the typed maximum, lowering the minimum first when the new maximum is
            // smaller. For example, max 2 with min 6 stores 2 for both.
            container["MaxInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                SimpleRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SimpleRandomProperty;
                int.TryParse(value, out int num);
                if (num < randomProperty.MinValues[index])
                {
                    randomProperty.MinValues[index] = num;
                    container["MinInputField"].InputField.text = randomProperty.MinValues[index].ToString();
                }
                randomProperty.MaxValues[index] = num;
                container["MaxInputField"].InputField.text = num.ToString();
            });
        }
        #endregion
        #region 特殊属性-攻击加成
        AttackEffectList.Init();
        // Quality rows for attack entries. Each row reads and writes one RandomValueInt in
        // RandomValues, one per quality index 0..4.
        for (int i = 0; i < 5; i++)
        {
            int index = i;
            ItemQualityInfo qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(i);
            TransformContainer container = mContainer[AttackEffectList.InstantiateItem()];
            container["Quality"].Text.text = qualityInfo.GetName();
            // Builds the new pair from the typed minimum and the old maximum. The maximum is
            // raised to the minimum when exceeded, and the whole RandomValueInt at this index is
            // replaced with the new pair.
            container["MinInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                AttackEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as AttackEffectProperty;
                int.TryParse(value, out int num);
                var range = randomProperty.RandomValues[index];
                int newmax = range.Max;
                if (num > range.Max)
                {
                    newmax = num;
                    container["MaxInputField"].InputField.text = newmax.ToString();
                }
                randomProperty.RandomValues[index] = new RandomValueInt { Min = num, Max = newmax };
                container["MinInputField"].InputField.text = num.ToString();
            });
            // Builds the new pair from the old minimum and the typed maximum, lowering the minimum
            // when the maximum falls below it. For example, range 4..9 with input 1 becomes 1..1.
            container["MaxInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                AttackEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as AttackEffectProperty;
                int.TryParse(value, out int num);
                var range = randomProperty.RandomValues[index];
                int newmin = range.Min;
                if (num < range.Min)
                {
                    newmin = num;
                    container["MinInputField"].InputField.text = newmin.ToString();
                }
                randomProperty.RandomValues[index] = new RandomValueInt { Min = newmin, Max = num };
                container["MaxInputField"].InputField.text = num.ToString();
            });
        }
        #endregion
        #region 特殊属性-护甲加成
        DefenceEffectList.Init();
        // Defence quality rows. They follow the same rules as the attack rows, but against
        // DefenceEffectProperty.RandomValues.
        for (int i = 0; i < 5; i++)
        {
            int index = i;
            ItemQualityInfo qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(i);
            TransformContainer container = mContainer[DefenceEffectList.InstantiateItem()];
            container["Quality"].Text.text = qualityInfo.GetName();
            // Keeps Min ≤ Max by raising the maximum to the typed minimum when needed, then
            // replaces the stored pair as a whole.
            container["MinInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                DefenceEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as DefenceEffectProperty;
                int.TryParse(value, out int num);
                var range = randomProperty.RandomValues[index];
                int newmax = range.Max;
                if (num > range.Max)
                {
                    newmax = num;
                    container["MaxInputField"].InputField.text = newmax.ToString();
                }
                randomProperty.RandomValues[index] = new RandomValueInt { Min = num, Max = newmax };
                container["MinInputField"].InputField.text = num.ToString();
            });
            // Keeps Min ≤ Max by lowering the minimum to the typed maximum when needed, then
            // replaces the stored pair as a whole.
            container["MaxInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                DefenceEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as DefenceEffectProperty;
                int.TryParse(value, out int num);
                var range = randomProperty.RandomValues[index];
                int newmin = range.Min;
                if (num < range.Min)
                {
                    newmin = num;
                    container["MinInputField"].InputField.text = newmin.ToString();
                }
                randomProperty.RandomValues[index] = new RandomValueInt { Min = newmin, Max = num };
                container["MaxInputField"].InputField.text = num.ToString();
            });
        }
        #endregion
        #region 特殊属性-其他属性
        SpecialList.Init();
        // One toggle row per entry in SpecialRandomPropertyInfoMap, in its enumeration order.
        // UpdateSpecialInfo relies on that same order when it walks the rows by position.
        foreach (var kv in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SpecialRandomPropertyInfoMap)
        {
            var item = kv;
            TransformContainer container = mContainer[SpecialList.InstantiateItem()];
            container["Name"].Text.text = item.Value.Name;
            container["Desc"].Text.text = item.Value.Desc;
            // Any toggle change, on or off, stores this row's key as the entry's special type. The
            // rows sit in a ToggleGroup with switch-off disabled, so user clicks turn a row on.
            container.Toggle.onValueChanged.AddListener((isOn) =>
            {
                SpecialRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SpecialRandomProperty;
                randomProperty.specialRandomPropertyType = (SpecialRandomPropertyType)item.Key;
            });
        }
        #endregion
        #region 特殊属性-武道属性
        MartialList.Init();
        // Martial quality rows. They edit the MinValues and MaxValues lists of a
        // MartialRandomProperty with the same ordering rule as the Simple rows.
        for (int i = 0; i < 5; i++)
        {
            // Per-iteration copy of the loop counter so each row's closures use their own quality
            // index.
            int index = i;
            ItemQualityInfo qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(i);
            TransformContainer container = mContainer[MartialList.InstantiateItem()];
            container["Quality"].Text.text = qualityInfo.GetName();
            // The typed minimum raises the maximum when it exceeds it, then is stored and echoed
            // back as normalized text (for example "abc" becomes 0).
            container["MinInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                MartialRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as MartialRandomProperty;
                int.TryParse(value, out int num);
                if (num > randomProperty.MaxValues[index])
                {
                    randomProperty.MaxValues[index] = num;
                    container["MaxInputField"].InputField.text = randomProperty.MaxValues[index].ToString();
                }
                randomProperty.MinValues[index] = num;
                container["MinInputField"].InputField.text = num.ToString();
            });
            // The typed maximum lowers the minimum when it is smaller, then is stored and echoed
            // back.
            container["MaxInputField"].InputField.onEndEdit.AddListener((value) =>
            {
                MartialRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as MartialRandomProperty;
                int.TryParse(value, out int num);
                if (num < randomProperty.MinValues[index])
                {
                    randomProperty.MinValues[index] = num;
                    container["MinInputField"].InputField.text = randomProperty.MinValues[index].ToString();
                }
                randomProperty.MaxValues[index] = num;
                container["MaxInputField"].InputField.text = num.ToString();
            });
        }
        #endregion
    }

    /// <summary>
    /// Each time the panel is shown, the catalog tree is rebuilt from current model data.
    /// </summary>
    public override void Show(params object[] args)
    {
        UpdateCatalogList();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Hiding the panel saves the model, so closing it persists edits without pressing Save.
    /// </summary>
    public override void Hide()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.SaveInfo();
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Clears the tree and rebuilds it from GetCatalogMap, converting each catalog entry into tree
    /// data.
    /// </summary>
    void UpdateCatalogList()
    {
        CatalogTree.ResetTree();
        List<TreeViewData> datas = ListPool<TreeViewData>.Get();
        var map = SingletonMonoBehaviour<ItemModel>.Instance.GetCatalogMap();
        foreach (var kv in map)
        {
            TreeViewData treeViewData = kv.Value.Convert();
            datas.Add(treeViewData);
        }
        CatalogTree.Show(datas);
        // The pooled list goes back to the pool only after Show has taken the data.
        ListPool<TreeViewData>.Recycle(datas);
    }
    /// <summary>
    /// Fills the shared fields for the selected entry and then hands off to the helper for its
    /// type. The tab is chosen by the type enum's name, so tab keys must equal RandomPropertyType
    /// names.
    /// </summary>
    void UpdateInfo()
    {
        BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
        TabGroup.Switch(randomProperty.Type.ToString());
        IDInput.text = randomProperty.ID;
        GroupInput.text = randomProperty.GroupID;
        mContainer["NameIDBtn"]["Text"].Text.text = randomProperty.Name;
        MinGradeInput.text = randomProperty.MinGrade.ToString();
        MaxGradeInput.text = randomProperty.MaxGrade.ToString();
        // Toggle row i matches ItemSubTypeList[i]. A null AvailableTypeList leaves every toggle
        // off. WithoutNotify stops the toggle listener from editing the entry while it is being
        // displayed.
        for (int i = 0; i < ItemSubTypeList.Count; i++)
        {
            mContainer[AvailableTypeList.GetItem(i)].Toggle.SetIsOnWithoutNotify(randomProperty.AvailableTypeList != null && randomProperty.AvailableTypeList.Contains(ItemSubTypeList[i]));
        }

        // Types without a case get only the shared fields filled.
        switch (randomProperty.Type)
        {
            case RandomPropertyType.Simple:
                UpdateSimpleInfo();
                break;
            case RandomPropertyType.AttackEffect:
                UpdateAttackInfo();
                break;
            case RandomPropertyType.DefenceEffect:
                UpdateDefenceInfo();
                break;
            case RandomPropertyType.Special:
                UpdateSpecialInfo();
                break;
            case RandomPropertyType.Martial:
                UpdateMartialInfo();
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// The dropdown index comes from the property's position in SelectablePropertyList. The five
    /// quality rows are filled from MinValues and MaxValues, which must each hold at least five
    /// items.
    /// </summary>
    void UpdateSimpleInfo()
    {
        SimpleRandomProperty simpleRandomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SimpleRandomProperty;
        PropertyDropdown.SetValueWithoutNotify(SelectablePropertyList.IndexOf(simpleRandomProperty.AddProperty.property));
        FactorToggle.SetIsOnWithoutNotify(simpleRandomProperty.AddProperty.IsFactor);
        for (int i = 0; i < 5; i++)
        {
            TransformContainer container = mContainer[PropertyList.GetItem(i)];
            container["MinInputField"].InputField.text = simpleRandomProperty.MinValues[i].ToString();
            container["MaxInputField"].InputField.text = simpleRandomProperty.MaxValues[i].ToString();
        }
    }
    /// <summary>
    /// RandomValueType 0 turns on the probability toggle and any other value turns on the value
    /// toggle. Neither fires its listener, so the stored value is not rewritten.
    /// </summary>
    void UpdateAttackInfo()
    {
        AttackEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as AttackEffectProperty;
        if (randomProperty.RandomValueType == 0)
        {
            mContainer["root/BaiscInfoRoot/AttackEffect/ToggleRoot/ProbabilityToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            mContainer["root/BaiscInfoRoot/AttackEffect/ToggleRoot/ValueToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
        mContainer["root/BaiscInfoRoot/AttackEffect/FactorRoot/InputField"].InputField.text = randomProperty.ValueFactor.ToString();
        mContainer["root/BaiscInfoRoot/AttackEffect/EffectItem/Name"].Text.text = randomProperty.Effect.Name;
        for (int i = 0; i < 5; i++)
        {
            var container = mContainer[AttackEffectList.GetItem(i)];
            container["MinInputField"].InputField.text = randomProperty.RandomValues[i].Min.ToString();
            container["MaxInputField"].InputField.text = randomProperty.RandomValues[i].Max.ToString();
        }
    }
    /// <summary>
    /// Same layout as UpdateAttackInfo, reading from DefenceEffectProperty and the defence widgets.
    /// </summary>
    void UpdateDefenceInfo()
    {
        DefenceEffectProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as DefenceEffectProperty;
        if (randomProperty.RandomValueType == 0)
        {
            mContainer["root/BaiscInfoRoot/DefenceEffect/ToggleRoot/ProbabilityToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            mContainer["root/BaiscInfoRoot/DefenceEffect/ToggleRoot/ValueToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
        mContainer["root/BaiscInfoRoot/DefenceEffect/FactorRoot/InputField"].InputField.text = randomProperty.ValueFactor.ToString();
        mContainer["root/BaiscInfoRoot/DefenceEffect/EffectItem/Name"].Text.text = randomProperty.Effect.Name;
        for (int i = 0; i < 5; i++)
        {
            var container = mContainer[DefenceEffectList.GetItem(i)];
            container["MinInputField"].InputField.text = randomProperty.RandomValues[i].Min.ToString();
            container["MaxInputField"].InputField.text = randomProperty.RandomValues[i].Max.ToString();
        }
    }
    /// <summary>
    /// The group is first allowed to have no toggle on, so SetAllTogglesOff can clear it without
    /// callbacks. Then the one row whose key matches the entry's type is turned on, and switch-off
    /// is disabled again.
    /// </summary>
    void UpdateSpecialInfo()
    {
        mContainer[SpecialList.transform].ToggleGroup.allowSwitchOff = true;
        mContainer[SpecialList.transform].ToggleGroup.SetAllTogglesOff(false);
        SpecialRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as SpecialRandomProperty;
        int i = 0;
        foreach (var kv in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SpecialRandomPropertyInfoMap)
        {
            // Rows are matched by position, assuming SpecialRandomPropertyInfoMap enumerates in
            // the same order as when Init created them.
            TransformContainer container = mContainer[SpecialList.GetItem(i++)];
            container.Toggle.SetIsOnWithoutNotify((int)randomProperty.specialRandomPropertyType == kv.Key);
        }
        mContainer[SpecialList.transform].ToggleGroup.allowSwitchOff = false;
    }
    /// <summary>
    /// The button text is cleared first, so an entry without MartialID, or whose ID finds no skill
    /// (null-conditional GetName), shows empty text.
    /// </summary>
    void UpdateMartialInfo()
    {
        MartialRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as MartialRandomProperty;
        mContainer["MartialButton"]["Text"].Text.text = string.Empty;
        if (!string.IsNullOrEmpty(randomProperty.MartialID))
        {
            MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(randomProperty.MartialID);
            mContainer["MartialButton"]["Text"].Text.text = martialSkillInfo?.GetName();
        }
        for (int i = 0; i < 5; i++)
        {
            TransformContainer container = mContainer[MartialList.GetItem(i)];
            container["MinInputField"].InputField.text = randomProperty.MinValues[i].ToString();
            container["MaxInputField"].InputField.text = randomProperty.MaxValues[i].ToString();
        }
    }
    /// <summary>
    /// Opens a string editor seeded with the current name. The callback holds the entry captured
    /// now; empty input is ignored, and a non-empty name updates the button text and the tree
    /// label.
    /// </summary>
    void OnNameBtn()
    {
        BaseRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID];
        System.Action<string> callback = (value) =>
        {
            if (value.Length > 0)
            {
                randomProperty.Name = value;
                mContainer["NameIDBtn"]["Text"].Text.text = randomProperty.Name;
                CatalogTree.UpdateSelectedNodeText();
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(randomProperty.Name, callback, TMP_InputField.LineType.MultiLineSubmit));
    }
    /// <summary>
    /// Does nothing without a tree selection. After an ID is entered, a new entry with defaults for
    /// the selected root's type is created, filed under that root in sorted order, and selected.
    /// </summary>
    void OnAddBtn()
    {
        TreeViewNode selectedNode = CatalogTree.GetSelectedNode();
        if (selectedNode != null)
        {
            System.Action<string> callback = (id) =>
            {
                // An ID already in the map is refused with a prompt, and nothing is created.
                if (!SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.ContainsKey(id))
                {
                    TreeViewNode nodeToRefresh;
                    // A selected root node is used as the parent directly. A selected entry node
                    // adds the new entry as its sibling under the same root.
                    if (selectedNode.Parent == null)
                    {
                        nodeToRefresh = selectedNode;
                    }
                    else
                    {
                        nodeToRefresh = selectedNode.Parent;
                    }
                    EditorRandomPropertyRoot root = nodeToRefresh.Data.mContent as EditorRandomPropertyRoot;
                    // The root's Type decides the subclass. Simple, Martial, AttackEffect and
                    // DefenceEffect entries get five quality slots with min 0 and max 1; Special
                    // gets no value lists. A type with no case stores nothing, and the map lookup
                    // after the switch then has no entry.
                    switch (root.Type)
                    {
                        case RandomPropertyType.Simple:
                            {
                                SimpleRandomProperty randomProperty = new SimpleRandomProperty
                                {
                                    ID = id,
                                    Type = RandomPropertyType.Simple,
                                    Name = id,
                                    AddProperty = new AdditionalProperty
                                    {
                                        effectType = PropertyEffectType.Add,
                                        property = CharacterPropertyType.LvLi,
                                    },
                                    MinValues = new List<int>(),
                                    MaxValues = new List<int>()
                                };
                                for (int i = 0; i < 5; i++)
                                {
                                    randomProperty.MinValues.Add(0);
                                }
                                for (int i = 0; i < 5; i++)
                                {
                                    randomProperty.MaxValues.Add(1);
                                }
                                SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[id] = randomProperty;
                            }
                            break;
                        case RandomPropertyType.AttackEffect:
                            {
                                AttackEffectProperty randomProperty = new AttackEffectProperty
                                {
                                    ID = id,
                                    Type = RandomPropertyType.AttackEffect,
                                    Name = id,
                                    Effect = AttackEffect.Get(),
                                    RandomValues = new List<RandomValueInt>()
                                };
                                randomProperty.Effect.Name = "攻击效果";
                                for (int i = 0; i < 5; i++)
                                {
                                    randomProperty.RandomValues.Add(new RandomValueInt
                                    {
                                        Min = 0,
                                        Max = 1
                                    });
                                }
                                SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[id] = randomProperty;
                            }
                            break;
                        case RandomPropertyType.DefenceEffect:
                            {
                                DefenceEffectProperty randomProperty = new DefenceEffectProperty
                                {
                                    ID = id,
                                    Type = RandomPropertyType.DefenceEffect,
                                    Name = id,
                                    Effect = DefenceEffect.Get(),
                                    RandomValues = new List<RandomValueInt>()
                                };
                                randomProperty.Effect.Name = "防御效果";
                                for (int i = 0; i < 5; i++)
                                {
                                    randomProperty.RandomValues.Add(new RandomValueInt
                                    {
                                        Min = 0,
                                        Max = 1
                                    });
                                }
                                SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[id] = randomProperty;
                            }
                            break;
                        case RandomPropertyType.Special:
                            {
                                SpecialRandomProperty randomProperty = new SpecialRandomProperty
                                {
                                    ID = id,
                                    Name = id,
                                    Type = RandomPropertyType.Special,
                                    specialRandomPropertyType = SpecialRandomPropertyType.Heavry
                                };
                                SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[id] = randomProperty;
                            }
                            break;
                        case RandomPropertyType.Martial:
                            {
                                MartialRandomProperty randomProperty = new MartialRandomProperty
                                {
                                    ID = id,
                                    Name = id,
                                    Type = RandomPropertyType.Martial,
                                    MinValues = new List<int>(),
                                    MaxValues = new List<int>()
                                };
                                for (int i = 0; i < 5; i++)
                                {
                                    randomProperty.MinValues.Add(0);
                                }
                                for (int i = 0; i < 5; i++)
                                {
                                    randomProperty.MaxValues.Add(1);
                                }
                                SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[id] = randomProperty;
                            }
                            break;
                    }
                    BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[id];
                    int index = 0;
                    root.RandomPropertyIDList.Add(id);
                    // The root's ID list is sorted before the children are re-pointed. The new
                    // node is attached under the root, then every child is reassigned in sorted-ID
                    // order. For example, adding "b" to ["a","c"] makes children a, b, c, and
                    // index becomes 1.
                    root.RandomPropertyIDList.Sort();
                    property.Convert().SetParent(nodeToRefresh.Data);
                    for (int i = 0; i < root.RandomPropertyIDList.Count; i++)
                    {
                        nodeToRefresh.Data.mChildren[i].mContent = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[root.RandomPropertyIDList[i]];
                    }
                    index = root.RandomPropertyIDList.IndexOf(id);
                    CatalogTree.RefreshNode(nodeToRefresh);
                    // After the refresh, the child at the new entry's sorted position is selected
                    // by turning its toggle on.
                    TreeViewNode child = CatalogTree.GetChildNode(nodeToRefresh.transform, index);
                    child.mContentToggle.isOn = true;
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = "此ID已存在，请重新设置ID",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                }
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(string.Empty, callback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }
    /// <summary>
    /// Removes the selected entry from the map and from its root's ID list, hides the info root,
    /// and removes the tree node. The ID list removal must happen before CurID is cleared, because
    /// it uses CurID.
    /// </summary>
    void OnDeleteBtn()
    {
        if (!string.IsNullOrEmpty(CurID))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.Remove(CurID);
            ((CatalogTree.GetSelectedNode().Parent.Data.mContent as EditorRandomPropertyRoot).RandomPropertyIDList).Remove(CurID);
            CurID = string.Empty;
            mContainer["BaiscInfoRoot"].Active = false;
            CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());
        }
    }
    /// <summary>
    /// TryGetValue leaves source null when CurID is empty or missing, so copying does nothing
    /// without a selected entry.
    /// </summary>
    void OnCopyBtn()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.TryGetValue(CurID, out BaseRandomProperty source);
        if (source != null)
        {
            System.Action<string> confirmCallback = (newID) =>
            {
                // A fresh ID gets a copy from CloneObject, stored under the new key with its ID
                // field updated. Used IDs bring up a prompt instead.
                if (!SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.ContainsKey(newID))
                {
                    BaseRandomProperty dest = source.CloneObject();
                    SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[newID] = dest;
                    dest.ID = newID;
                    TreeViewNode parent = CatalogTree.GetSelectedNode().Parent;
                    int index = 0;
                    // Same sorted insert as in OnAddBtn. If the parent is not a root, index stays
                    // 0 and the first child is selected.
                    if (parent.Data.mContent is EditorRandomPropertyRoot root)
                    {
                        root.RandomPropertyIDList.Add(newID);
                        root.RandomPropertyIDList.Sort();
                        dest.Convert().SetParent(parent.Data);
                        for (int i = 0; i < root.RandomPropertyIDList.Count; i++)
                        {
                            parent.Data.mChildren[i].mContent = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[root.RandomPropertyIDList[i]];
                        }
                        index = root.RandomPropertyIDList.IndexOf(newID);
                    }
                    CatalogTree.RefreshNode(parent);
                    TreeViewNode child = CatalogTree.GetChildNode(parent.transform, index);
                    child.mContentToggle.isOn = true;
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = "已存在相同ID的属性",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                }
            };
            // The prompt starts from the current ID, so the user edits it into the new one.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", CurID, TMP_InputField.LineType.MultiLineSubmit, confirmCallback));
        }
    }
    void OnSaveBtn()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.SaveInfo();
    }
    void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    /// <summary>
    /// Fills a pooled list through GetSkillList(-1, list) and hands it to the skill picker. The
    /// callback stores the first picked skill ID as the entry's MartialID and refreshes the martial
    /// widgets.
    /// </summary>
    void OnMartialBtn()
    {
        List<string> list;
        using (ListPool<string>.Block(out list))
        {
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillList(-1, list);
            System.Action<List<string>> cb = (result) =>
            {
                MartialRandomProperty randomProperty = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[CurID] as MartialRandomProperty;
                randomProperty.MartialID = result[0];
                UpdateMartialInfo();
            };
            PanelSelectMartialSkill.SetArgs(list, cb);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
        }
    }
    /// <summary>
    /// Reloads random properties through the model and rebuilds the tree. Unsaved edits in the map
    /// are subject to whatever LoadRandomProperties replaces.
    /// </summary>
    void OnImportBtn()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.LoadRandomProperties();
        UpdateCatalogList();
    }
    /// <summary>
    /// Replaces every Martial entry with generated ones. Existing martial entries are removed, then
    /// two entries ("_0" and "_1") are made for each qualifying skill, and the tree is rebuilt.
    /// </summary>
    void OnGenerateBtn()
    {
        List<string> keyList;
        using (ListPool<string>.Block(out keyList))
        {
            // Keys are collected first and removed in a second pass, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (var kv in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap)
            {
                if (kv.Value.Type == RandomPropertyType.Martial)
                {
                    keyList.Add(kv.Key);
                }
            }
            foreach (var key in keyList)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap.Remove(key);
            }
        }

        Dictionary<string, MartialSkillInfo> dict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        // Row 0 feeds the "_0" entries and row 1 feeds the "_1" entries. Column i is quality index
        // i, so quality 2 of a "_1" entry gets the range 15..24.
        int[][] minvalues = new int[][]
        {
            new int[] { 5,5,5,5,5 },
            new int[] { 15,15,15,15,15 },
        };
        int[][] maxvalues = new int[][]
        {
            new int[] { 7,9,11,13,15 },
            new int[] { 18,21,24,27,30 },
        };
        foreach (var kv in dict)
        {
            MartialSkillInfo info = kv.Value;
            // Only skills with HaveRandomProperty and Grade above 1 are used. A skill also needs
            // at least one attack-type entry in its TypeList, or it gets no entries.
            if (info.HaveRandomProperty && info.Grade > 1)
            {
                List<MartialSkillTypeInfo> typeInfoList;
                using (ListPool<MartialSkillTypeInfo>.Block(out typeInfoList))
                {
                    foreach (var type in info.TypeList)
                    {
                        MartialSkillTypeInfo typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
                        if (typeInfo.IsAttackType)
                        {
                            typeInfoList.Add(typeInfo);
                        }
                    }
                    if (typeInfoList.Count > 0)
                    {
                        MartialRandomProperty randomProperty = new MartialRandomProperty
                        {
                            ID = $"martial_{info.ID}_0",
                            Name = $"{info.GetName()}-0",
                            AvailableTypeList = new List<int>(),
                            GroupID = "MARTIAL",
                            MartialID = info.ID,
                            MinGrade = info.Grade == 4 ? 3 : info.Grade,
                            MaxGrade = info.Grade == 3 ? 4 : info.Grade,
                            MinValues = new List<int>(),
                            MaxValues = new List<int>(),
                            Type = RandomPropertyType.Martial
                        };
                        // The available-type list starts with subtype 7 and then adds the
                        // WeaponSubType of each attack type in the skill's list, in list order.
                        randomProperty.AvailableTypeList.Add(7);
                        foreach (var item in typeInfoList)
                        {
                            randomProperty.AvailableTypeList.Add(item.WeaponSubType);
                        }
                        foreach (var value in minvalues[0])
                        {
                            randomProperty.MinValues.Add(value);
                        }
                        foreach (var value in maxvalues[0])
                        {
                            randomProperty.MaxValues.Add(value);
                        }
                        // Stored by its generated ID, so regenerating overwrites rather than
                        // duplicates. Martial entries were already cleared above.
                        SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[randomProperty.ID] = randomProperty;
                        // The second entry has the same fields as the first except its "_1" ID and
                        // name suffix and the row-1 value ranges.
                        randomProperty = new MartialRandomProperty
                        {
                            ID = $"martial_{info.ID}_1",
                            Name = $"{info.GetName()}-1",
                            AvailableTypeList = new List<int>(),
                            GroupID = "MARTIAL",
                            MartialID = info.ID,
                            MinGrade = info.Grade == 4 ? 3 : info.Grade,
                            MaxGrade = info.Grade == 3 ? 4 : info.Grade,
                            MinValues = new List<int>(),
                            MaxValues = new List<int>(),
                            Type = RandomPropertyType.Martial
                        };
                        randomProperty.AvailableTypeList.Add(7);
                        foreach (var item in typeInfoList)
                        {
                            randomProperty.AvailableTypeList.Add(item.WeaponSubType);
                        }
                        foreach (var value in minvalues[1])
                        {
                            randomProperty.MinValues.Add(value);
                        }
                        foreach (var value in maxvalues[1])
                        {
                            randomProperty.MaxValues.Add(value);
                        }
                        SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RandomPropertyMap[randomProperty.ID] = randomProperty;
                    }
                }
            }
        }
        // The tree is rebuilt from the catalog data so the removed and generated entries show up.
        UpdateCatalogList();
    }
}

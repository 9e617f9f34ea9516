/*
 * Edits the CharacterProperty records in CharacterModel's game data through two lists: a sorted
 * list of records and a fixed list of detail rows for the selected record. Show copies the records
 * into mSortedInfoList, and UpdatePropertyList sorts them and builds one toggle row for each.
 * Turning a row on makes it mPropertyInfo and refreshes the detail rows, which Init builds once.
 * Double-clicking a detail row, or pressing Return after toggling it, opens an editor panel whose
 * callback writes the new value into mPropertyInfo, mostly by reflection through mFieldInfoMap,
 * then rewrites that row's Value text. Init must run before Show, since every later step uses the
 * rows and field map it builds.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorChrProperty : PanelBase
{
    /// <summary>
    /// Public fields of CharacterProperty keyed by name, filled once in Init; the edit callbacks
    /// look their field up here, so each fieldName they get must match a real field name.
    /// </summary>
    private Dictionary<string, FieldInfo> mFieldInfoMap = new Dictionary<string, FieldInfo>();
    /// <summary>
    /// Detail row for each field name, used by UpdateInfoItem and the Return-key shortcut to find
    /// the row whose Value text to rewrite.
    /// </summary>
    private Dictionary<string, TransformContainer> mContainerMap = new Dictionary<string, TransformContainer>();
    /// <summary>
    /// Help text shown when a detail row is toggled; a field with no entry clears the text instead.
    /// </summary>
    private Dictionary<string, string> mCommentMap = new Dictionary<string, string>();

    private ItemList mPropertyList;
    private ItemList mInfoList;
    private Text mCommentText;

    /// <summary>
    /// Record shown in the detail list; each edit callback writes into whatever record this points
    /// to when the callback runs, not when the editor opened.
    /// </summary>
    private CharacterProperty mPropertyInfo;
    /// <summary>
    /// Snapshot of the model's records made in Show; sorting reorders only this list, not the
    /// model's map.
    /// </summary>
    private List<CharacterProperty> mSortedInfoList;
    /// <summary>
    /// Name of the detail field last toggled on, read by the Delete and Return shortcuts in Update;
    /// the initial empty name matches no field.
    /// </summary>
    private string mFieldName = string.Empty;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
        // Maps every public field of CharacterProperty so edits can set values by name without
        // code for each field.
        foreach (FieldInfo f in typeof(CharacterProperty).GetFields())
        {
            mFieldInfoMap[f.Name] = f;
        }
        mPropertyList = mContainer["PropertyList"].ItemList;
        mPropertyList.Init(null);
        mInfoList = mContainer["InfoList"].ItemList;
        mInfoList.Init(null);
        mCommentText = mContainer["Comment"].Text;
        // The detail list stays hidden until UpdatePropertyList has a record to select.
        mContainer["InfoList"].SetActive(false);
        // Detail rows are created once here and reused for every record that is selected later.
        InitInfoItems();
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // Rebuilds the working list from the model each time the panel opens, so records added
        // since the last open are listed.
        mSortedInfoList = new List<CharacterProperty>(CharacterModel.Instance.mGameData.ChrPropertyInfoMap.Values);
        UpdatePropertyList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    /// <summary>
    /// Orders by category, then by property within a category. Example: category 1 against 2
    /// returns -1, so x sorts first; equal categories with property 5 against 3 return 1. Only a
    /// greater value yields 1; every other case, equal values included, yields -1.
    /// </summary>
    private int SortComparison(CharacterProperty x, CharacterProperty y)
    {
        if (x.category > y.category)
        {
            return 1;
        }
        else
        {
            if (x.category == y.category)
            {
                if (x.property > y.property)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }
    }

    private void UpdatePropertyList()
    {
        mPropertyList.Clear(true);
        // Sorting happens on every rebuild, so a record whose category was just edited moves to
        // its new place.
        mSortedInfoList.Sort(SortComparison);
        for (int i = 0; i < mSortedInfoList.Count; ++i)
        {
            var chrPropertyInfo = mSortedInfoList[i];
            var container = mContainer[mPropertyList.InstantiateItem(-1, false)];
            container["Name"].Text.text = chrPropertyInfo.property.ToString();
            container["Category"].Text.text = chrPropertyInfo.category.ToChinese();
            // Listeners are removed before isOn is reset, so setting it to false here cannot run a
            // handler left on the row.
            container.CustomToggle.onValueChanged.RemoveAllListeners();
            container.CustomToggle.isOn = false;
            container.SetCustomToggleOnValueChanged(isOn =>
            {
                // Only turning a toggle on selects a record; turning it off does nothing here.
                if (isOn)
                {
                    OnPropertyItemSelected(chrPropertyInfo);
                }
            });
            // Keeps the current record checked after a rebuild; the handler fires but does
            // nothing, because OnPropertyItemSelected ignores the record already selected.
            if (mPropertyInfo == chrPropertyInfo)
            {
                container.CustomToggle.isOn = true;
                mContainer["InfoList"].SetActive(true);
            }
            container.Active = true;
        }
        // With no record selected yet, turning the first row on fires its handler, which selects
        // that record and fills the detail rows.
        if (mPropertyInfo == null && mPropertyList.Count > 0)
        {
            mContainer[mPropertyList.GetItem(0)].CustomToggle.isOn = true;
            mContainer["InfoList"].SetActive(true);
        }
    }

    private void OnPropertyItemSelected(CharacterProperty propertyInfo)
    {
        // Selecting the record already shown skips the refresh.
        if (propertyInfo != mPropertyInfo)
        {
            mPropertyInfo = propertyInfo;
            UpdateInfoItems();
        }
    }

    private void InitInfoItems()
    {
        // Pooled list of field names in row-creation order, so the loop at the end can pair row i
        // with its field; it goes back to the pool when the method ends.
        List<string> fieldNameList = ListPool<string>.Get();
        var container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "种类";
        // The category callback also rebuilds the property list, because category is the first
        // sort key and the record may need to change position.
        container.SetOnDoubleClick((go, eventData) =>
        {
            System.Action<int> callback = (value) =>
            {
                mPropertyInfo.category = (ChrPropertyCategory)value;
                UpdateInfoItem("category", mPropertyInfo.category.ToChinese());
                UpdatePropertyList();
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ChrPropertyCategory), callback);
        });
        mContainerMap["category"] = container; fieldNameList.Add("category");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "名字";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // The second argument picks the localization class config used when the record has no
            // text yet; see EditText.
            EditText("NameID", 35);
        });
        mContainerMap["NameID"] = container; fieldNameList.Add("NameID");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "描述";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditText("DescID", 70);
        });
        mContainerMap["DescID"] = container; fieldNameList.Add("DescID");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "值的格式化字符串";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // Passes the current value read at double-click time, so the editor opens on the
            // latest text.
            EditStringValue("ValueFormat", mPropertyInfo.ValueFormat);
        });
        mContainerMap["ValueFormat"] = container; fieldNameList.Add("ValueFormat");
        mCommentMap["ValueFormat"] = "{0} = 当前值\n{1} = 当前最大值";

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "显示系数";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("ValueFactor", mPropertyInfo.ValueFactor);
        });
        mContainerMap["ValueFactor"] = container;
        fieldNameList.Add("ValueFactor");
        mCommentMap["ValueFactor"] = "显示时值要除的系数";

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "属性特性";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // Flags go to the editor as an int; EditEnumFlag turns the result back into the enum
            // type for display.
            EditEnumFlag("flags", typeof(ChrPropertyFlags), (int)mPropertyInfo.flags);
        });
        mContainerMap["flags"] = container; fieldNameList.Add("flags");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "在角色编辑器显示";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditBoolValue("ShowInEditor", mPropertyInfo.ShowInEditor);
        });
        mContainerMap["ShowInEditor"] = container; fieldNameList.Add("ShowInEditor");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "最小值";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("minValue", mPropertyInfo.minValue);
        });
        mContainerMap["minValue"] = container; fieldNameList.Add("minValue");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "最大值";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("maxValue", mPropertyInfo.maxValue);
        });
        mContainerMap["maxValue"] = container; fieldNameList.Add("maxValue");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "随机初始值下限";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("LowerLimit", mPropertyInfo.LowerLimit);
        });
        mContainerMap["LowerLimit"] = container; fieldNameList.Add("LowerLimit");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "随机初始值上限";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("UpperLimit", mPropertyInfo.UpperLimit);
        });
        mContainerMap["UpperLimit"] = container; fieldNameList.Add("UpperLimit");

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "初始值";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("StartValue", mPropertyInfo.StartValue);
        });
        mContainerMap["StartValue"] = container; fieldNameList.Add("StartValue");
        mCommentMap["StartValue"] = "没有“随机初始值”时生效，对于复合属性该值决定maxValueRaw";

        container = mContainer[mInfoList.InstantiateItem(-1, true)];
        container["Name"].Text.text = "影响属性";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // A null list is replaced with an empty one first, because EditEnumList reads its
            // Count; the edit can store null again if the list is left empty.
            if (mPropertyInfo.effectProperties == null)
            {
                mPropertyInfo.effectProperties = new List<CharacterPropertyType>();
            }
            EditEnumList<CharacterPropertyType>("effectProperties", mPropertyInfo.effectProperties);
        });
        mContainerMap["effectProperties"] = container; fieldNameList.Add("effectProperties");
        // Starts with no help text until a detail row is toggled.
        mCommentText.text = string.Empty;

        // Handlers are attached only after all rows exist. fieldName and curContainer are locals
        // of each iteration, so each handler keeps its own row's values. This needs
        // mInfoList.Count to equal the number of names added above.
        for (int i = 0; i < mInfoList.Count; ++i)
        {
            var fieldName = fieldNameList[i];
            var curContainer = mContainer[mInfoList.GetItem(i)];
            curContainer.SetCustomToggleOnValueChanged(isOn =>
            {
                OnInfoToggleValueChanged(curContainer, isOn, fieldName);
            });
        }
        ListPool<string>.Recycle(fieldNameList);
    }

    /// <summary>
    /// Rewrites every detail row's Value text from mPropertyInfo. It runs only from
    /// OnPropertyItemSelected, just after mPropertyInfo has been set to a record.
    /// </summary>
    private void UpdateInfoItems()
    {
        // Text fields hold IDs, so their rows show the localized text for the ID rather than the
        // number.
        mContainerMap["NameID"]["Value"].Text.text = LocalizationManager.Instance.GetText(mPropertyInfo.NameID);
        mContainerMap["DescID"]["Value"].Text.text = LocalizationManager.Instance.GetText(mPropertyInfo.DescID);
        mContainerMap["category"]["Value"].Text.text = mPropertyInfo.category.ToChinese();
        mContainerMap["flags"]["Value"].Text.text = mPropertyInfo.flags.ToChinese();
        if (mPropertyInfo.ShowInEditor)
        {
            mContainerMap["ShowInEditor"]["Value"].Text.text = "是";
        }
        else
        {
            mContainerMap["ShowInEditor"]["Value"].Text.text = "否";
        }
        mContainerMap["ValueFormat"]["Value"].Text.text = mPropertyInfo.ValueFormat;
        mContainerMap["minValue"]["Value"].Text.text = mPropertyInfo.minValue.ToString();
        mContainerMap["maxValue"]["Value"].Text.text = mPropertyInfo.maxValue.ToString();
        mContainerMap["StartValue"]["Value"].Text.text = mPropertyInfo.StartValue.ToString();
        mContainerMap["ValueFactor"]["Value"].Text.text = mPropertyInfo.ValueFactor.ToString();
        mContainerMap["LowerLimit"]["Value"].Text.text = mPropertyInfo.LowerLimit.ToString();
        mContainerMap["UpperLimit"]["Value"].Text.text = mPropertyInfo.UpperLimit.ToString();
        mContainerMap["effectProperties"]["Value"].Text.text = GetEnumListText(mPropertyInfo.effectProperties);
    }

    /// <summary>
    /// Casts each element to System.Enum and joins the ToChinese texts with " | "; a two-element
    /// list gives "first | second", and a null list gives empty text.
    /// </summary>
    private string GetEnumListText<T>(List<T> values)
    {
        if (values == null)
        {
            return string.Empty;
        }
        List<string> valueTextList = ListPool<string>.Get();
        for (int i = 0; i < values.Count; ++i)
        {
            var value = values[i];
            System.Enum enumValue = value as System.Enum;
            valueTextList.Add(enumValue.ToChinese());
        }
        var text = string.Join(" | ", valueTextList);
        ListPool<string>.Recycle(valueTextList);
        return text;
    }

    private void EditText(string fieldName, int classConfigID)
    {
        var fieldInfo = mFieldInfoMap[fieldName];
        // The unboxing cast needs the named field to hold an int.
        int textID = (int)fieldInfo.GetValue(mPropertyInfo);
        System.Action<int> callback = (id) =>
        {
            // An ID of -1 from the editor leaves the field and its row unchanged.
            if (id != -1)
            {
                fieldInfo.SetValue(mPropertyInfo, id);
                UpdateInfoItem(fieldName, LocalizationManager.Instance.GetText(id));
            }
        };
        // A record with no text yet (ID -1) opens the localization editor at the StartIndex of the
        // given class config instead of at an existing ID.
        if (textID == -1)
        {
            var classConfg = LocalizationManager.Instance.GetClassConfigByID(classConfigID);
            UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization,
                classConfg.StartIndex, callback);
        }
        else
        {
            UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization, textID, callback);
        }
    }

    private void EditEnumFlag(string fieldName, System.Type type, int enumValue)
    {
        // Stores the int from the editor by reflection, and builds the row text by converting that
        // int back to the given enum type.
        System.Action<int> callback = (value) =>
        {
            mFieldInfoMap[fieldName].SetValue(mPropertyInfo, value);
            UpdateInfoItem(fieldName, (System.Enum.ToObject(type, value) as System.Enum).ToChinese());
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorEnumFlag, type, enumValue, callback);
    }

    private void EditBoolValue(string fieldName, bool boolValue)
    {
        // Stores the chosen bool and writes its ToString text into the row.
        System.Action<bool> callback = (value) =>
        {
            mFieldInfoMap[fieldName].SetValue(mPropertyInfo, value);
            UpdateInfoItem(fieldName, value.ToString());
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorBoolean, boolValue, null, null, callback);
    }

    private void EditInteger(string fieldName, int intValue)
    {
        // Stores the chosen integer by reflection and shows it as decimal text.
        System.Action<int> callback = (value) =>
        {
            mFieldInfoMap[fieldName].SetValue(mPropertyInfo, value);
            UpdateInfoItem(fieldName, value.ToString());
        };
        // The editor limits input to the range -10000000 to 10000000.
        PanelEditorInteger.Open(intValue, -10000000, 10000000, "整数", callback);
    }

    private void EditStringValue(string fieldName, string stringValue)
    {
        // Stores and shows the edited string exactly as the editor returns it.
        System.Action<string> callback = (value) =>
        {
            mFieldInfoMap[fieldName].SetValue(mPropertyInfo, value);
            UpdateInfoItem(fieldName, value);
        };
        // Multi-line input, so format strings may contain line breaks.
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(string.Empty, stringValue, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback, null));
    }

    private void EditEnumList<T>(string fieldName, List<T> values)
    {
        // Copies the enum values into a pooled int list, which the enum-list editor edits in
        // place; func later turns those ints back into T in the same list object.
        var typedValueList = ListPool<int>.Get();
        for (int i = 0; i < values.Count; ++i)
        {
            typedValueList.Add(System.Convert.ToInt32(values[i]));
        }
        System.Action func = () =>
        {
            values.Clear();
            for (int i = 0; i < typedValueList.Count; ++i)
            {
                values.Add((T)System.Enum.ToObject(typeof(T), typedValueList[i]));
            }
            if (values.Count == 0)
            {
                // An emptied list is stored as null rather than empty; GetEnumListText then gives
                // empty text for the row.
                values = null;
            }
            mFieldInfoMap[fieldName].SetValue(mPropertyInfo, values);
            UpdateInfoItem(fieldName, GetEnumListText(values));
            // The pooled int list goes back to the pool here, once the editor has finished with
            // it.
            ListPool<int>.Recycle(typedValueList);
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorEnumList, typeof(T), typedValueList, func);
    }

    /// <summary>
    /// Assumes the name is a key of mContainerMap; every caller passes one of the names registered
    /// in InitInfoItems.
    /// </summary>
    private void UpdateInfoItem(string fieldName, string value)
    {
        mContainerMap[fieldName]["Value"].Text.text = value;
    }

    private void OnInfoToggleValueChanged(TransformContainer container, bool isOn, string fieldName)
    {
        // Help text changes on every toggle change, on or off.
        if (mCommentMap.TryGetValue(fieldName, out var comment))
        {
            mCommentText.text = comment;
        }
        else
        {
            mCommentText.text = string.Empty;
        }
        // Only turning a row on records its field, so mFieldName keeps the last selected field
        // after that row is turned off.
        if (isOn)
        {
            mFieldName = fieldName;
        }
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    private void OnSaveBtn()
    {
        // Saves both stores, since text edits change localization data while other edits change
        // the character records.
        CharacterModel.Instance.SaveInfo();
        LocalizationManager.Instance.Save();
    }

    /// <summary>
    /// Keyboard shortcuts, checked each frame while the panel is open.
    /// </summary>
    private void Update()
    {
        if (isOpen)
        {
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                // Delete sets minValue to -999999 or maxValue to 999999, but only when that row
                // was the last one toggled on; other fields ignore Delete.
                if (mFieldName.Equals("minValue"))
                {
                    mPropertyInfo.minValue = -999999;
                    UpdateInfoItem(mFieldName, mPropertyInfo.minValue.ToString());
                }
                else if (mFieldName.Equals("maxValue"))
                {
                    mPropertyInfo.maxValue = 999999;
                    UpdateInfoItem(mFieldName, mPropertyInfo.maxValue.ToString());
                }
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                // Return replays the last toggled row's double-click handler, which opens its
                // editor; the handler receives null event data.
                if (mContainerMap.TryGetValue(mFieldName, out var container))
                {
                    var clickListener = UIClickListener.Get(container.transform.gameObject);
                    clickListener.mOnDoublePointerClick(container.transform.gameObject, null);
                }
            }
        }
    }
}

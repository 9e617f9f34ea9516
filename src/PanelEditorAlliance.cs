/*
 * Drives an editor panel for alliance records, optionally limited to one MOD. The panel lists
 * alliances from AllianceModel and shows a fixed set of info rows for the selected one. Each row
 * opens another editor panel whose callback writes the new value back, through reflection or
 * language data, and refreshes the row text. Init must run before Show: it caches AllianceInfo's
 * public fields and builds every info row once, while each Show rebuilds only the alliance list.
 * The selected alliance in mAllianceInfo is the state shared by every edit callback, and the save
 * button writes all alliances plus character generations.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Custom;
using System;

public class PanelEditorAlliance : PanelBase
{
    /// <summary>
    /// Scratch list reused by GetRelationText to collect entries before joining them; it is cleared
    /// on each call.
    /// </summary>
    private readonly List<string> mStringList = new List<string>();
    /// <summary>
    /// Public fields of AllianceInfo keyed by name, so the generic editors can read and write a
    /// field from its row key alone.
    /// </summary>
    private readonly Dictionary<string, FieldInfo> mFieldInfoMap = new Dictionary<string, FieldInfo>();
    /// <summary>
    /// Info-list rows keyed by the same names used as AllianceInfo field keys; UpdateInfoItem and
    /// the toggle wiring find rows here.
    /// </summary>
    private readonly Dictionary<string, TransformContainer> mContainerMap = new Dictionary<string, TransformContainer>();
    /// <summary>
    /// Hint text shown in the comment box when the row with that key is toggled on; rows without an
    /// entry clear the box.
    /// </summary>
    private readonly Dictionary<string, string> mCommentMap = new Dictionary<string, string>();

    public EditorPanel EditorPanel;
    private ItemList mAllianceList;
    private ItemList mInfoList;
    private Text mCommentText;
    /// <summary>
    /// Alliance ID to its row in the alliance list, filled by InitAllianceItem and read by
    /// UpdateAllianceUIItem.
    /// </summary>
    private Dictionary<string, TransformContainer> mUIMap = new Dictionary<string, TransformContainer>();

    /// <summary>
    /// Alliance whose details are shown; stays null until the first list row is selected, and every
    /// info-row handler acts on it.
    /// </summary>
    private AllianceInfo mAllianceInfo;
    private ulong mModID; // 选择的MOD

    // 每批数量
    private int[] GenerateCountTable = new int[9]
    {
        6,6,6,7,7,7,6,5,0,
    };

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("新建", OnNewBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);

        // The field map must be filled before InitInfoItems, whose last loop wires a toggle only
        // for row keys found here.
        FieldInfo[] fieldInfoArray = typeof(AllianceInfo).GetFields();
        foreach (FieldInfo f in fieldInfoArray)
        {
            mFieldInfoMap[f.Name] = f;
        }

        mAllianceList = mContainer["AllianceList"].ItemList;
        mAllianceList.Init(null);
        mInfoList = mContainer["InfoList"].ItemList;
        mInfoList.Init(null);
        mCommentText = mContainer["Comment"].Text;

        // The details list stays hidden until InitAllianceItem adds the first alliance row and
        // shows it.
        mContainer["InfoList"].SetActive(false);
        mAllianceList.Clear(true);
        mInfoList.Clear(true);

        // Runs after mCommentText is assigned because InitInfoItems clears that text.
        InitInfoItems();
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // 根据MOD ID进来的，数据为指定Mod的数据
        if (args.Length > 0)
        {
            // Unboxing needs a boxed ulong; a boxed int or other numeric type throws
            // InvalidCastException.
            mModID = (ulong)args[0];
        }
        else
        {
            // Zero means no MOD filter: ShowAllianceList then lists every alliance, and new
            // alliances get ModID 0.
            mModID = 0;
        }

        ShowAllianceList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
    }

    /// <summary>
    /// Saves alliances of the current MOD, then makes each member template's character Generation
    /// equal its index in MemberPrestList.
    /// </summary>
    private void OnSaveBtn()
    {
        AllianceModel allianceModel = SingletonMonoBehaviour<AllianceModel>.Instance;
        allianceModel.SaveAllAllianceInfo(mModID);
        allianceModel.SaveByEditor();
        Singleton<LocalizationManager>.Instance.Save();

        // 保存一下角色的辈份
        foreach (var item in allianceModel.AllianceInfoMap)
        {
            // Only alliances of the current MOD with a preset list are handled, and IsJiazu
            // alliances are skipped.
            if (item.Value.ModID != mModID || item.Value.IsJiazu || item.Value.MemberPrestList == null)
            {
                continue;
            }

            for (int i = 0; i < item.Value.MemberPrestList.Count; i++)
            {
                CharacterInfo characterInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(item.Value.MemberPrestList[i].TemplateID);
                if (characterInfo != null)
                {
                    // The index is the generation: the template at index 3 gets Generation 3, and
                    // a character is saved only when its value differs.
                    if (characterInfo.Generation == i)
                    {
                        continue;
                    }

                    characterInfo.Generation = i;
                    SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(characterInfo);
                }
            }
        }
    }

    private void OnNewBtn()
    {
        // Runs after the ID prompt returns; the ID is first passed through Util.CheckInfoID with
        // the MOD ID before the duplicate check.
        Action<string> callback = newID =>
        {
            // MOD ID相同，ID才会相同（相同就不保存了）
            newID = Util.CheckInfoID(newID, mModID);

            if (SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap.ContainsKey(newID))
            {
                PromptData promptData = new PromptData
                {
                    Content = "阵营ID已存在",
                    Buttons = PromptButton.Yes,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, promptData);
                return;
            }

            AllianceInfo allianceInfo = new AllianceInfo
            {
                ID = newID,
                ModID = mModID,
                RelationMap = new Dictionary<string, AllianceRelation>(),
                IntruderList = new List<IntruderInfo>(),
                LeaderID = string.Empty,
                MemberPrestList = new List<AllianceEntityInfo>(),
            };
            // Seeds nine generation slots, 0 to 8, with counts taken from GenerateCountTable.
            for (int i = 0; i < 9; i++)
            {
                allianceInfo.MemberPrestList.Add(new AllianceEntityInfo
                {
                    Generation = i,
                    GenerateCount = GenerateCountTable[i],
                });
            }

            LanguageData languageData = new LanguageData
            {
                ID = newID,
                Map = new Dictionary<string, string>(),
                Type = (int)LocalizationType.Alliance,
            };
            // New alliances start with default name and description text in their language data.
            languageData.SetText("Name", "阵营名称");
            languageData.SetText("Desc", "阵营描述");
            allianceInfo.SetLanguageData(languageData);

            SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap[allianceInfo.ID] = allianceInfo;

            // Relation text is rebuilt only when rows already exist, since the first row
            // auto-selects an alliance and so mAllianceInfo is set only then.
            if (mAllianceList.Count > 0)
            {
                // 阵营数生变化
                UpdateInfoItem("RelationMap", GetRelationText());
            }

            InitAllianceItem(allianceInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("阵营ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, callback));
    }

    /// <summary>
    /// Rebuilds the alliance rows from scratch in numeric-aware ID order, keeping only alliances of
    /// the current MOD unless mModID is 0.
    /// </summary>
    private void ShowAllianceList()
    {
        mAllianceList.Clear(true);
        using (ListPool<string>.Block(out var nameList))
        {
            foreach (var item in SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap)
            {
                nameList.Add(item.Key);
            }
            // Sorting with Util.numericComparer fixes the row order regardless of dictionary
            // enumeration order.
            nameList.Sort(Util.numericComparer);

            foreach (var name in nameList)
            {
                // ModID不在ID里面，需要做判断
                AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(name);
                if (mModID == 0 || allianceInfo.ModID == mModID)
                {
                    InitAllianceItem(allianceInfo);
                }
            }
        }
    }

    /// <summary>
    /// Creates one row for the alliance, wires selection and removal, and auto-selects it when it
    /// is the only row.
    /// </summary>
    private void InitAllianceItem(AllianceInfo allianceInfo)
    {
        TransformContainer itemContainer = mContainer[mAllianceList.InstantiateItem()];
        // Registered before UpdateAllianceUIItem, which finds the row through mUIMap.
        mUIMap[allianceInfo.ID] = itemContainer;

        UpdateAllianceUIItem(allianceInfo.ID);

        itemContainer["ID"].Text.text = allianceInfo.ID;
        itemContainer["Name"].Text.text = allianceInfo.GetName();
        itemContainer.SetCustomToggleOnValueChanged(isOn =>
        {
            if (isOn)
            {
                OnAllianceItemSelected(allianceInfo);
            }
        });
        // Resetting without notify keeps row creation from firing a selection.
        itemContainer.CustomToggle.SetIsOnWithoutNotify(false);
        if (mAllianceList.Count == 1)
        {
            // Setting isOn here does notify, so OnAllianceItemSelected runs and fills the details
            // for the first row.
            itemContainer.CustomToggle.isOn = true;
            mContainer["InfoList"].SetActive(true);
        }

        itemContainer["RemoveBtn"].SetButtonOnClick(() =>
        {
            Action<bool> callback = confirm =>
            {
                if (confirm)
                {
                    // 删库不删表
                    SingletonMonoBehaviour<AllianceModel>.Instance.RemoveAllianceInfo(allianceInfo.ID);

                    // The whole list is rebuilt rather than one row removed, so selection falls
                    // back to the first remaining row.
                    ShowAllianceList();
                }
            };
            string message = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", allianceInfo.ID);
            PromptData promptData = new PromptData
            {
                Content = message,
                Callback = callback,
                Buttons = PromptButton.Yes | PromptButton.No,
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, promptData);
        });

        itemContainer.Active = true;
    }

    /// <summary>
    /// Returns null when no row is registered for the ID.
    /// </summary>
    private TransformContainer GetAllianceUIItem(string allianceID)
    {
        mUIMap.TryGetValue(allianceID, out TransformContainer itemContainer);
        return itemContainer;
    }

    /// <summary>
    /// Copies the alliance's current ID and localized name into its list row, used after the name
    /// is edited.
    /// </summary>
    private void UpdateAllianceUIItem(string allianceID)
    {
        TransformContainer itemContainer = GetAllianceUIItem(allianceID);
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceID);
        itemContainer["ID"].Text.text = allianceInfo.ID;
        itemContainer["Name"].Text.text = allianceInfo.GetName();
    }

    private void OnAllianceItemSelected(AllianceInfo allianceInfo)
    {
        // Reference comparison; re-selecting the same object skips the full refresh.
        if (allianceInfo == mAllianceInfo)
        {
            return;
        }

        mAllianceInfo = allianceInfo;
        UpdateInfoItems();
    }

    /// <summary>
    /// Builds every info row once, in display order, each keyed by the field it shows and given a
    /// double-click editor.
    /// </summary>
    private void InitInfoItems()
    {
        TransformContainer itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "ID";
        mContainerMap["ID"] = itemContainer;
        
        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "名字";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            EditText("Name");
        });
        mContainerMap["Name"] = itemContainer;

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "描述";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            EditText("Desc");
        });
        mContainerMap["Desc"] = itemContainer;

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "是否为门派";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            EditBoolValue("IsFamily", mAllianceInfo.IsFamily);
        });
        mContainerMap["IsFamily"] = itemContainer;

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "是否为家族";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            EditBoolValue("IsJiazu", mAllianceInfo.IsJiazu);
        });
        mContainerMap["IsJiazu"] = itemContainer;

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "家族姓氏";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            // Surname is editable only for IsJiazu alliances; otherwise the double-click does
            // nothing.
            if (mAllianceInfo.IsJiazu)
            {
                EditSurName("SurName");
            }
        });
        mContainerMap["SurName"] = itemContainer;
        mCommentMap["SurName"] = "非家族不需要编辑，至多两个字";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "阵营正邪值";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            // Moral is kept within -100 to 100 by the integer editor.
            EditInteger("Moral", -100, 100, "正邪值");
        });
        mContainerMap["Moral"] = itemContainer;

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "击杀后获得的罪恶值";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            EditInteger("GainCriminalValue", 0, 100, "罪恶值");
        });
        mContainerMap["GainCriminalValue"] = itemContainer;
        mCommentMap["GainCriminalValue"] = "玩家击杀此阵营成员时获得的罪恶值";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "门派所在地图";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            // The map can be picked only when IsFamily or IsJiazu is set.
            if (mAllianceInfo.IsFamily || mAllianceInfo.IsJiazu)
            {
                EditMap("FamilyMapID");
            }
        });
        mContainerMap["FamilyMapID"] = itemContainer;
        mCommentMap["FamilyMapID"] = "非门派不需要编辑";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "门派领袖";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            // Leader selection is available only when IsFamily is set.
            if (mAllianceInfo.IsFamily)
            {
                EditEntityInfoID("LeaderID");
            }
        });
        mContainerMap["LeaderID"] = itemContainer;
        mCommentMap["LeaderID"] = "非门派不需要编辑";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "随机成员模板信息";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            Action callbackEditor = () =>
            {
                // The member editor changes the list in place, so every row is refreshed when it
                // closes.
                UpdateInfoItems();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorAllianceEntityInfo, mAllianceInfo, callbackEditor);
        });
        mContainerMap["MemberPrestList"] = itemContainer;
        mCommentMap["MemberPrestList"] = "设置不同地位的随机成员，游戏中会按照设置的模板生成角色";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "随机成员生成地区";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            // Turns a map ID key into its display name, or null when MapModel has no such map.
            Func<object, string> FormatOptionText = (item) =>
            {
                string mapID = item as string;
                MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
                if (mapInfo != null)
                {
                    return mapInfo.GetName();
                }
                return null;
            };

            // Adds each map picked in the map selector to the weight table at weight 1; a map
            // already listed is reset to 1, and action runs after each add.
            Action<IDictionary, Action> AddOptionHandler = (dict, action) =>
            {
                Action<List<string>> callbackSelectMap = mapIDs =>
                {
                    foreach (var mapID in mapIDs)
                    {
                        if (string.IsNullOrEmpty(mapID))
                        {
                            continue;
                        }
                        dict[mapID] = 1;
                        action();
                    }
                };

                // int.MaxValue lets any number of maps be picked at once.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMap, null, callbackSelectMap, int.MaxValue);
            };

            Action callback = () =>
            {
                UpdateInfoItem("SpawnLocationMap", GetSpawnLocationMapText());
            };

            // The weight editor edits the dictionary in place, so it must exist before being
            // passed.
            if (mAllianceInfo.SpawnLocationMap == null)
            {
                mAllianceInfo.SpawnLocationMap = new Dictionary<string, int>();
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorWeightTable, mAllianceInfo.SpawnLocationMap, FormatOptionText, AddOptionHandler, callback);
        });
        mContainerMap["SpawnLocationMap"] = itemContainer;
        mCommentMap["SpawnLocationMap"] = "根据设置的地区权重表放置随机生成的成员";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "入侵者参考值类型";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            Action<int> callback = value =>
            {
                // The enum editor returns the choice as an int, converted back to
                // IntruderContrastType.
                mAllianceInfo.IntruderContrastType = (IntruderContrastType)value;
                UpdateInfoItem("IntruderContrastType", ((IntruderContrastType)mAllianceInfo.IntruderContrastType).ToChinese());
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(IntruderContrastType), callback);
        });
        mContainerMap["IntruderContrastType"] = itemContainer;
        mCommentMap["IntruderContrastType"] = "选择由“财富”还是“声望”影响入侵者的强度";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "入侵者";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            EditIntruder();
        });
        mContainerMap["IntruderList"] = itemContainer;
        mCommentMap["IntruderList"] = "此项只对门派阵营生效";

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "协助阵营";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            Action callbackEditor = () =>
            {
                UpdateInfoItem("AssistAllianceIDList", GetAssistAllianceListText());
            };
            // The selector edits the list in place, so a missing list is created first.
            if (mAllianceInfo.AssistAllianceIDList == null)
            {
                mAllianceInfo.AssistAllianceIDList = new List<string>();
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllianceList, callbackEditor, mAllianceInfo.AssistAllianceIDList);
        });
        mContainerMap["AssistAllianceIDList"] = itemContainer;

        itemContainer = mContainer[mInfoList.InstantiateItem(-1, true)];
        itemContainer["Name"].Text.text = "阵营兑换物品";
        itemContainer.SetOnDoubleClick((go, eventData) =>
        {
            Action callback = () =>
            {
                UpdateInfoItem("GoodsInfoList", GetGoodsListText());
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorAllianceGoods, mAllianceInfo, callback);
        });
        mContainerMap["GoodsInfoList"] = itemContainer;
        mCommentMap["GoodsInfoList"] = "编辑阵营人情点能够兑换的物品";

        mCommentText.text = string.Empty;
        // Only rows whose key is a public AllianceInfo field get a toggle handler that updates the
        // comment box.
        foreach (var item in mFieldInfoMap)
        {
            if (mContainerMap.TryGetValue(item.Key, out TransformContainer container))
            {
                container.SetCustomToggleOnValueChanged(isOn =>
                {
                    OnInfoToggleValueChanged(isOn, item.Key);
                });
            }
        }
    }

    /// <summary>
    /// Rewrites every row's value text from mAllianceInfo; callers must have set mAllianceInfo
    /// first.
    /// </summary>
    private void UpdateInfoItems()
    {
        mContainerMap["Name"]["Value"].Text.text = mAllianceInfo.GetName();
        mContainerMap["ID"]["Value"].Text.text = mAllianceInfo.ID;
        mContainerMap["Desc"]["Value"].Text.text = mAllianceInfo.GetDesc();
        if (mAllianceInfo.IsFamily)
        {
            mContainerMap["IsFamily"]["Value"].Text.text = "是";
        }
        else
        {
            mContainerMap["IsFamily"]["Value"].Text.text = "否";
        }
        if (mAllianceInfo.IsJiazu)
        {
            mContainerMap["IsJiazu"]["Value"].Text.text = "是";
        }
        else
        {
            mContainerMap["IsJiazu"]["Value"].Text.text = "否";
        }
        mContainerMap["SurName"]["Value"].Text.text = mAllianceInfo.SurName;
        mContainerMap["Moral"]["Value"].Text.text = mAllianceInfo.Moral.ToString();
        mContainerMap["LeaderID"]["Value"].Text.text = GetLeaderText();
        // A missing map yields null through the null-conditional, leaving the value empty.
        mContainerMap["FamilyMapID"]["Value"].Text.text = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mAllianceInfo.FamilyMapID)?.GetName();
        mContainerMap["IntruderContrastType"]["Value"].Text.text = ((IntruderContrastType)mAllianceInfo.IntruderContrastType).ToChinese();
        mContainerMap["IntruderList"]["Value"].Text.text = GetIntruderText();
        // GetMemberPresetText also normalises MemberPrestList, so a refresh can change the data.
        mContainerMap["MemberPrestList"]["Value"].Text.text = GetMemberPresetText();
        mContainerMap["GainCriminalValue"]["Value"].Text.text = mAllianceInfo.GainCriminalValue.ToString();
        UpdateInfoItem("AssistAllianceIDList", GetAssistAllianceListText());
        UpdateInfoItem("GoodsInfoList", GetGoodsListText());
        UpdateInfoItem("SpawnLocationMap", GetSpawnLocationMapText());
    }

    /// <summary>
    /// Returns null when the leader ID matches no map entity.
    /// </summary>
    private string GetLeaderText()
    {
        return SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(mAllianceInfo.LeaderID)?.GetName();
    }

    /// <summary>
    /// Builds "name(level)" entries joined with 、, skipping relations to unknown alliances and
    /// relations whose value is 0.
    /// </summary>
    private string GetRelationText()
    {
        mStringList.Clear();
        foreach (var item in mAllianceInfo.RelationMap)
        {
            AllianceInfo otherInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(item.Key);
            if (otherInfo == null || item.Value.RelationValue == 0)
            {
                continue;
            }
            string allianceName = otherInfo.GetName();
            string relationName = item.Value.Level.ToChinese();
            mStringList.Add(string.Format("{0}({1})", allianceName, relationName));
        }
        string result = string.Join("、", mStringList);
        return result;
    }

    private string GetIntruderText()
    {
        if (mAllianceInfo.IntruderList != null && mAllianceInfo.IntruderList.Count > 0)
        {
            return "已设置入侵者";
        }
        else
        {
            return "未设置入侵者";
        }
    }

    /// <summary>
    /// Pads MemberPrestList to nine entries and renumbers Generation by index before listing
    /// template names.
    /// </summary>
    private string GetMemberPresetText()
    {
        string result = "未设置";
        if (mAllianceInfo.MemberPrestList == null)
        {
            mAllianceInfo.MemberPrestList = new List<AllianceEntityInfo>();
        }
        else
        {
            // A list of 5 is renumbered 0 to 4 here, then entries 5 to 8 are added below; lists
            // longer than nine are kept as they are.
            for (int i = 0; i < mAllianceInfo.MemberPrestList.Count; i++)
            {
                mAllianceInfo.MemberPrestList[i].Generation = i;
            }
        }
        for (int i = mAllianceInfo.MemberPrestList.Count; i < 9; i++)
        {
            mAllianceInfo.MemberPrestList.Add(new AllianceEntityInfo { Generation = i });
        }

        StringBuilder builder = Util.GetStringBuilder();
        foreach (var item in mAllianceInfo.MemberPrestList)
        {
            // Entries with no template or an unknown character add nothing to the text.
            if (!string.IsNullOrEmpty(item.TemplateID))
            {
                CharacterInfo characterInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(item.TemplateID);
                if (characterInfo != null)
                {
                    builder.Append(characterInfo.GetName());
                    builder.Append("、");
                }
            }
        }

        if (builder.Length > 0)
        {
            // Drops the trailing 、; the separator is one character, so removing one character is
            // enough.
            builder.Remove(builder.Length - 1, 1);
            result = builder.ToString();
        }
        Util.RecycleStringBuiler(builder);
        return result;
    }

    /// <summary>
    /// Opens a single-choice entity selector seeded with the current leader and MOD, then stores
    /// the first returned ID in the named field.
    /// </summary>
    private void EditEntityInfoID(string fieldName)
    {
        Action<List<string>> callback = entityInfoIDList =>
        {
            FieldInfo fieldInfo = mFieldInfoMap[fieldName];
            // Only the first returned ID is used, so the list must hold at least one entry.
            fieldInfo.SetValue(mAllianceInfo, entityInfoIDList[0]);

            MapEntityInfo info = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityInfoIDList[0]);
            UpdateInfoItem(fieldName, info.GetName());
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntity, callback,1,mAllianceInfo.LeaderID, mModID);
    }

    /// <summary>
    /// Stores the entered surname in the named field, keeping at most its first two characters.
    /// </summary>
    private void EditSurName(string fieldName)
    {
        Action<string> callback = surname =>
        {
            if (surname.Length > 2)
            {
                // For example a three-character input keeps only its first two characters.
                surname = surname.Substring(0, 2);
            }
            FieldInfo fieldInfo = mFieldInfoMap[fieldName];
            fieldInfo.SetValue(mAllianceInfo, surname);
            UpdateInfoItem(fieldName, surname);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mAllianceInfo.SurName, callback, TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Edits localized text (Name or Desc) in the alliance's language data instead of an
    /// AllianceInfo field.
    /// </summary>
    private void EditText(string fieldName)
    {
        Action<string> callback = value =>
        {
            // 可以直接编辑，不存在修改原生数据问题
            mAllianceInfo.GetLanguageData().SetText(fieldName, value);
            UpdateInfoItems();
            // The list row shows the name too, so it is refreshed along with the details.
            UpdateAllianceUIItem(mAllianceInfo.ID);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mAllianceInfo.GetLanguageData().GetText(fieldName), callback, TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Edits an int field through reflection; the field must be an int or the cast of the boxed
    /// value fails.
    /// </summary>
    private void EditInteger(string fieldName, int minValue, int maxValue, string title)
    {
        FieldInfo fieldInfo = mFieldInfoMap[fieldName];
        // The value is read when the editor opens and passed as its starting value.
        int oldValue = (int)fieldInfo.GetValue(mAllianceInfo);
        Action<int> callback = value =>
        {
            fieldInfo.SetValue(mAllianceInfo, value);
            UpdateInfoItem(fieldName, value.ToString());
        };
        PanelEditorInteger.Open(oldValue, minValue, maxValue, title, callback);
    }

    /// <summary>
    /// Sets a bool field; value is only the editor's starting state.
    /// </summary>
    private void EditBoolValue(string fieldName, bool value)
    {
        FieldInfo fieldInfo = mFieldInfoMap[fieldName];
        Action<bool> callback = flag =>
        {
            fieldInfo.SetValue(mAllianceInfo, flag);

            // 只能是门派和家族中的一种
            if (flag == true)
            {
                // Turning one flag on turns the other off, so IsFamily and IsJiazu are never both
                // true after this edit.
                if (fieldName == "IsFamily")
                {
                    mFieldInfoMap["IsJiazu"].SetValue(mAllianceInfo, false);
                    UpdateInfoItem("IsJiazu", "否");
                }
                else if (fieldName == "IsJiazu")
                {
                    mFieldInfoMap["IsFamily"].SetValue(mAllianceInfo, false);
                    UpdateInfoItem("IsFamily", "否");
                }
                UpdateInfoItem(fieldName, "是");
            }
            else
            {
                UpdateInfoItem(fieldName, "否");
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorBoolean, value, null, null, callback);
    }

    /// <summary>
    /// Opens the relation editor and rebuilds the relation text when it closes.
    /// </summary>
    private void EditRelation()
    {
        Action callbackEditor = () =>
        {
            UpdateInfoItem("RelationMap", GetRelationText());
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorAllianceRelation, mAllianceInfo, callbackEditor);
    }

    /// <summary>
    /// The intruder editor changes the alliance directly; only the summary text is refreshed
    /// afterwards.
    /// </summary>
    private void EditIntruder()
    {
        Action callbackEditor = () =>
        {
            UpdateInfoItem("IntruderList", GetIntruderText());
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorAllianceIntruder, mAllianceInfo, callbackEditor);
    }

    /// <summary>
    /// Stores the first picked map ID in the named field; an empty first ID leaves the field
    /// unchanged.
    /// </summary>
    private void EditMap(string fieldName)
    {
        Action<List<string>> callbackEditor = mapIDs =>
        {
            if (!string.IsNullOrEmpty(mapIDs[0]))
            {
                FieldInfo fieldInfo = mFieldInfoMap[fieldName];
                fieldInfo.SetValue(mAllianceInfo, mapIDs[0]);
                // A full refresh is used because the map row shows a name looked up from the new
                // ID.
                UpdateInfoItems();
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMap, null, callbackEditor, 1);
    }

    /// <summary>
    /// Joins names of assist alliances with 、, skipping IDs that no longer resolve; empty when the
    /// list is null or empty.
    /// </summary>
    private string GetAssistAllianceListText()
    {
        var builder = Util.GetStringBuilder();
        if (this.mAllianceInfo.AssistAllianceIDList != null)
        {
            foreach (var id in this.mAllianceInfo.AssistAllianceIDList)
            {
                var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(id);
                if (allianceInfo != null)
                {
                    builder.Append(allianceInfo.GetName());
                    builder.Append("、");
                }
            }
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }
        }
        var result = builder.ToString();
        Util.RecycleStringBuiler(builder);
        return result;
    }

    /// <summary>
    /// Formats each map as "name(weight)" joined by 、; maps A weight 3 and B weight 1 give
    /// "A(3)、B(1)".
    /// </summary>
    private string GetSpawnLocationMapText()
    {
        var builder = Util.GetStringBuilder();
        if (this.mAllianceInfo.SpawnLocationMap != null)
        {
            int count = 0;
            foreach (var item in mAllianceInfo.SpawnLocationMap)
            {
                // An unknown map ID appends an empty name, giving only "(weight)".
                builder.AppendFormat("{0}({1})", SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(item.Key)?.GetName(), item.Value.ToString());
                // The running count leaves the separator off the last entry.
                if (count != mAllianceInfo.SpawnLocationMap.Count - 1)
                {
                    builder.Append("、");
                }
                ++count;
            }
        }
        var result = builder.ToString();
        Util.RecycleStringBuiler(builder);
        return result;
    }

    /// <summary>
    /// Lists item names of the exchange goods; a separator is added before each entry once the
    /// builder holds text.
    /// </summary>
    private string GetGoodsListText()
    {
        var builder = Util.GetStringBuilder();
        if (this.mAllianceInfo.GoodsInfoList != null)
        {
            foreach (AllianceGoodsInfo info in this.mAllianceInfo.GoodsInfoList)
            {
                if (builder.Length > 0)
                {
                    builder.Append("、");
                }

                // Goods whose item ID is not found add no name.
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(info.ItemInfoID, out ItemInfo itemInfo))
                {
                    builder.Append(itemInfo.GetText("Name"));
                }
            }
        }
        var result = builder.ToString();
        Util.RecycleStringBuiler(builder);
        return result;
    }

    /// <summary>
    /// Writes one row's value text; keys with no row are ignored.
    /// </summary>
    private void UpdateInfoItem(string fieldName, string value)
    {
        if (mContainerMap.TryGetValue(fieldName, out TransformContainer container))
        {
            container["Value"].Text.text = value;
        }
    }

    /// <summary>
    /// Only a toggle turning on changes the comment box, so toggling off keeps the last hint.
    /// </summary>
    private void OnInfoToggleValueChanged(bool isOn, string fieldName)
    {
        if (isOn)
        {
            if (mCommentMap.TryGetValue(fieldName, out string comment))
            {
                mCommentText.text = comment;
            }
            else
            {
                mCommentText.text = string.Empty;
            }
        }
    }
}

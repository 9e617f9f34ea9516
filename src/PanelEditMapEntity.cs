/*
 * Edits map entities. A catalog tree on the left lists the entities of the chosen catalog type,
 * and selecting one loads its MapEntityInfo from MapEntityModel into mEntityInfo, which every
 * widget on the right reads and writes in place. Init wires all widgets once, and Show must follow
 * with the mod ID as its first argument; it selects the first catalog, which rebuilds the tree and
 * the visible content sections. Each UpdateXxx method rebuilds one section's rows from
 * mEntityInfo, and most add, edit and delete handlers change the data first and then call that
 * method again. Changes reach storage only through the two save buttons, except comments, which
 * are saved through the character and environment object models as soon as they are edited.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Only one entity is edited at a time, held in mEntityInfo. Row handlers capture either an index
/// or an entry reference from the moment their rows were built, so nearly every change to a list is
/// followed by a full rebuild of that list, which captures fresh indices.
/// </summary>
public class PanelEditMapEntity : PanelBase
{
    /// <summary>
    /// Receives the cancel handler in Init, along with the buttons that save the current entity and
    /// that save all entities.
    /// </summary>
    public EditorPanel EditorPanel;
    /// <summary>
    /// A two-level tree: top nodes hold entity nodes. Both ResetNameFilter and FilterByName walk
    /// only these two levels.
    /// </summary>
    public TreeViewEntity CatalogTree;
    /// <summary>
    /// Data behind CatalogTree. UpdateCatalogList clears it and reloads it with UpdateData(0,
    /// mCatalogType) whenever the catalog type changes, and Hide clears it.
    /// </summary>
    public TreeViewEntityData TreeViewData;
    //名字过滤输入框
    public TMP_InputField FilterNameInput;
    /// <summary>
    /// Filled in Init with one toggle for each EntityFunctionType value, in Enum.GetValues order.
    /// UpdateFunctionList relies on row i matching the i-th enum value.
    /// </summary>
    public ItemList mFunctionList;
    /// <summary>
    /// Filled in Init with one toggle for each EntityProperty value, in Enum.GetValues order.
    /// UpdateAttributesList looks rows up by the same index.
    /// </summary>
    ItemList mAttributesList;

    ItemList mGreetingList;
    ItemList mDialogueList;
    ItemList SchoolTalkList;
    ItemList mAttackTextList;
    ItemList mTimeTableList;
    ItemList mBackpackList;
    ItemList mRandomTalkList;
    ItemList mConditionalTalkList;
    ItemList mConditionalGreetingList;
    ItemList mInteractionList;

    /// <summary>
    /// Edits the Comment stored on the character or environment object behind the selected entity,
    /// not a field of the entity itself.
    /// </summary>
    InputField mComment;

    /// <summary>
    /// One toggle per content section, in the order of ContentRootNames. Turning toggle i on
    /// switches ContentRoot to ContentRootTransNames[i].
    /// </summary>
    ItemList mContentToggleItemList;
    /// <summary>
    /// One toggle per MapEntityType from Character up to Count. The toggle's position equals the
    /// type's int value, which becomes mCatalogType.
    /// </summary>
    ItemList mCatalogToggleItemList;

    /// <summary>
    /// The entity being edited, taken directly from MapEntityModel, so every edit changes the
    /// model's own object. It is null until an entity node is selected; most button handlers check
    /// for that, while the Update methods assume it is set.
    /// </summary>
    MapEntityInfo mEntityInfo = null;
    /// <summary>
    /// Maps each interaction ID to its row container. UpdateInteractionList rebuilds it,
    /// GetSpecialInteractionUI reads it, and Hide clears it.
    /// </summary>
    Dictionary<string, TransformContainer> mInteractionUIMap = new Dictionary<string, TransformContainer>();
    /// <summary>
    /// -1 means no catalog is chosen yet. Show resets it to -1 so the first catalog toggle always
    /// counts as a change.
    /// </summary>
    private int mCatalogType = -1;

    //静态说明文本
    string[] ContentRootNames = new string[]{
        "基础设置",
        "交互列表",
        "主动攻击文本",
        "相遇文本",
        "条件相遇文本",
        "交谈文本",
        "条件交谈文本",
        "门派弟子对话",
        "询问列表",
        "随机文本",
        "背包物品",
        "时间表",
    };

    /// <summary>
    /// Child names under ContentRoot, parallel to ContentRootNames: entry i is the root that
    /// section toggle i shows. This array, ContentRootTooltip and ContentRootContainTypes must keep
    /// the same length and order as ContentRootNames, since all four are indexed with the same i.
    /// </summary>
    string[] ContentRootTransNames = new string[]{
        "AttributesRoot",
        "MapInteractionRoot",
        "AttackTextRoot",
        "GreetingRoot",
        "ConditionalGreetingRoot",
        "DialogueRoot",
        "ConditionalTalkRoot",
        "SchoolTalkRoot",
        "InquiryRoot",
        "RandomTalkRoot",
        "BackpackRoot",
        "TimeTableRoot",
    };

    /// <summary>
    /// Tooltip for each section, in the same order as ContentRootNames. An empty string means Init
    /// gives that toggle no tooltip.
    /// </summary>
    string[] ContentRootTooltip = new string[]{
        "",
        "",
        "实体主动攻击时显示的文本",
        "与玩家相遇时显示的文本",
        "与玩家相遇时按条件显示的文本",
        "交谈时显示的文本",
        "交谈时按条件显示的文本",
        "",
        "",
        "随机显示的文本",
        "设置实体在游戏中生成时携带的物品，多个物品列表同时生效",
        "实体出现和消失的时间表",
    };

    /// <summary>
    /// For each section, the catalog type values that may show it. UpdateCatalogList hides a
    /// section toggle when mCatalogType is not in its list. For example, catalog value 2 keeps
    /// sections 0, 1, 10 and 11 visible, and catalog value 1 keeps only sections 0, 1 and 11.
    /// </summary>
    List<List<int>> ContentRootContainTypes = new List<List<int>>()
    {
        new List<int>(){ 0, 1, 2 },
        new List<int>(){ 0, 1, 2 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0 },
        new List<int>(){ 0, 2 },
        new List<int>(){ 0, 1, 2 },
    };

    /// <summary>
    /// Clipboard for a single item pool. A pool row's copy button fills it, OnPasteListBtnClick
    /// appends a clone of it, and Hide resets it.
    /// </summary>
    ItemPool CopiedItemPool;
    /// <summary>
    /// Clipboard for a whole backpack. OnCopyBackpackBtn fills it, OnPasteBackpackBtn reads it, and
    /// Show clears it.
    /// </summary>
    List<ItemPool> CopiedItemPools = new List<ItemPool>();
    /// <summary>
    /// Clipboard for OnCopyContentBtn and OnPasteContentBtn, reset in Hide.
    /// </summary>
    MapEntityInfo CopiedEntityInfo;

    /// <summary>
    /// The value passed as Show's first argument.
    /// </summary>
    private ulong mModID;

    /// <summary>
    /// Builds every static row and binds every handler once. The attribute, function, content and
    /// catalog toggle rows are created here, while the chat, interaction, time table and backpack
    /// lists are only initialised and get their rows from the Update methods.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("保存当前", OnSaveBtn);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtn);
        mAttributesList = mContainer["AttributesList"].ItemList;
        mAttributesList.Init();
        // Rows are created in Enum.GetValues order; UpdateAttributesList later indexes them in the
        // same order, so both places must iterate the same enum.
        Array attributesArray = Enum.GetValues(typeof(EntityProperty));
        foreach (EntityProperty attribute in attributesArray)
        {
            Transform item = mAttributesList.InstantiateItem();
            TransformContainer container = mContainer[item];
            container["tooltip"].ToolTip.Init(PanelEnum.ToolTip, attribute.GetCustomTooltip());
            container["Name"].TextMeshProUGUI.text = attribute.ToChinese();
            // EntityProperty is combined as bit flags: turning a toggle on ORs its value into
            // Property, and turning it off clears the value with AND NOT. The closure captures
            // this iteration's attribute and container, so each toggle edits only its own flag.
            container.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (mEntityInfo == null)
                {
                    return;
                }
                if (isOn)
                {
                    // Turning on HaveAI is refused when the target character's gender is 2 or 4. A
                    // prompt is shown and the toggle is switched back without notification, so
                    // this handler does not run again and Property stays unchanged.
                    if (attribute == EntityProperty.HaveAI)
                    {
                        CharacterInfo chrInfo = CharacterModel.Instance.GetChrInfoByID(mEntityInfo.TargetID);
                        if (chrInfo.gender == 2 || chrInfo.gender == 4)
                        {
                            UIManager.Instance.OpenUnique(PanelEnum.Prompt, 
                                new PromptData
                                {
                                    Buttons = (PromptButton.Yes),
                                    Content = "非人类不能勾选AI",
                                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                                });
                            container.Toggle.SetIsOnWithoutNotify(false);
                            return;
                        }
                    }
                    mEntityInfo.Property |= attribute;
                }
                else
                {
                    mEntityInfo.Property &= ~attribute;
                }
                // The reset interval field only applies with ResetOnDeath or CycleReset, so its
                // root is shown whenever either flag is set after this change.
                mContainer["ResetIntervalRoot"].Active = mEntityInfo.HasProperty(EntityProperty.ResetOnDeath) || mEntityInfo.HasProperty(EntityProperty.CycleReset);
            });
        }

        mFunctionList.Init();
        attributesArray = Enum.GetValues(typeof(EntityFunctionType));
        foreach (EntityFunctionType attribute in attributesArray)
        {
            Transform item = mFunctionList.InstantiateItem();
            TransformContainer container = mContainer[item];
            container["tooltip"].ToolTip.Init(PanelEnum.ToolTip, attribute.GetCustomTooltip());
            container["Name"].TextMeshProUGUI.text = attribute.ToChinese();
            // EntityFunctionMap is kept null when it holds no functions. Enabling the first
            // function creates it, and removing the last one sets it back to null, so an entity
            // without functions stores no map.
            container.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (mEntityInfo == null)
                {
                    return;
                }
                if (isOn)
                {
                    if (mEntityInfo.EntityFunctionMap == null)
                    {
                        mEntityInfo.EntityFunctionMap = new Dictionary<int, bool>();
                    }
                    mEntityInfo.EntityFunctionMap[(int)attribute] = true;
                }
                else
                {
                    mEntityInfo.EntityFunctionMap.Remove((int)attribute);
                    if (mEntityInfo.EntityFunctionMap.Count == 0)
                    {
                        mEntityInfo.EntityFunctionMap = null;
                    }
                }
            });
        }

        // Each list is looked up by name in mContainer and initialised here; its rows are built
        // later by the matching UpdateXxx method whenever an entity is loaded or changed.
        mDialogueList = mContainer["DialogueList"].ItemList;
        mDialogueList.Init();
        SchoolTalkList = mContainer["SchoolTalkList"].ItemList;
        SchoolTalkList.Init();
        mAttackTextList = mContainer["AttackTextList"].ItemList;
        mAttackTextList.Init();
        mRandomTalkList = mContainer["RandomTalkList"].ItemList;
        mRandomTalkList.Init();
        mGreetingList = mContainer["GreetingList"].ItemList;
        mGreetingList.Init();
        mTimeTableList = mContainer["TimeTableList"].ItemList;
        mTimeTableList.Init();
        mBackpackList = mContainer["BackpackList"].ItemList;
        mBackpackList.Init();
        mInteractionList = mContainer["MapInteractionList"].ItemList;
        mInteractionList.Init();
        mConditionalTalkList = mContainer["ConditionalTalkList"].ItemList;
        mConditionalTalkList.Init();
        mConditionalGreetingList = mContainer["ConditionalGreetingList"].ItemList;
        mConditionalGreetingList.Init();
        InitInquiryUIComponent();

        // Binds the add buttons of each section and the copy and paste buttons for contents and
        // backpacks to the handlers defined below.
        mContainer["AddActionBtn"].SetButtonOnClick(OnAddInteractionBtn);
        mContainer["AddGreetingBtn"].SetButtonOnClick(OnAddGreetingBtnClick);
        mContainer["AddDialogueBtn"].SetButtonOnClick(OnAddDialogueBtnClick);
        mContainer["AddSchoolTalkBtn"].SetButtonOnClick(OnAddSchoolTalkBtnClick);
        mContainer["AddAttackTextBtn"].SetButtonOnClick(OnAddAttackTextBtnClick);
        mContainer["AddConditionalTalkBtn"].SetButtonOnClick(OnAddConditionalTalkBtnClick);
        mContainer["AddConditionalGreetingBtn"].SetButtonOnClick(OnAddConditionalGreetingBtnClick);
        mContainer["AddRandomTalkBtn"].SetButtonOnClick(OnAddRandomTalkBtnClick);
        mContainer["AddTimeTableBtn"].SetButtonOnClick(OnAddTimeTableBtnClick);
        mContainer["AppearDescRoot"]["EditBtn"].SetButtonOnClick(OnEditAppearDescBtnClick);
        mContainer["DisappearDescRoot"]["EditBtn"].SetButtonOnClick(OnEditDisappearDescBtnClick);
        mContainer["AppearDescRoot"]["ClearBtn"].SetButtonOnClick(OnClearAppearDescBtnClick);
        mContainer["DisappearDescRoot"]["ClearBtn"].SetButtonOnClick(OnClearDisappearDescBtnClick);
        mContainer["AddItemBtn"].SetButtonOnClick(OnAddItemBtnClick);
        mContainer["PasteListBtn"].SetButtonOnClick(OnPasteListBtnClick);
        mContainer["CopyBackpackBtn"].SetButtonOnClick(OnCopyBackpackBtn);
        mContainer["PasteBackpackBtn"].SetButtonOnClick(OnPasteBackpackBtn);
        mContainer["CopyContentBtn"].SetButtonOnClick(OnCopyContentBtn);
        mContainer["PasteContentBtn"].SetButtonOnClick(OnPasteContentBtn);

        mContainer["FaintDescRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "实体被打晕时显示的描述，为空时将显示系统默认描述");
        // The six description buttons (faint, die, awake, win, lose, destruct) share one pattern:
        // open the multi-line string editor prefilled with the entity's current text and, on
        // confirm, store the value under a fixed key of the entity's language data and show it on
        // the button. Nothing opens while no entity is selected.
        mContainer["FaintDescBtn"].SetButtonOnClick(delegate
        {
            if (mEntityInfo != null)
            {
                Action<string> onConfirm = (string value) =>
                {
                    mEntityInfo.GetLanguageData().Map["FaintDesc"] = value;
                    mContainer["FaintDescBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetFaintDesc(), onConfirm, lineType: TMP_InputField.LineType.MultiLineSubmit));
            }
        });

        mContainer["DieDescRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "实体被击杀时显示的描述，为空时将显示系统默认描述");
        mContainer["DieDescBtn"].SetButtonOnClick(delegate
        {
            if (mEntityInfo != null)
            {
                Action<string> onConfirm = (string value) =>
                {
                    mEntityInfo.GetLanguageData().Map["DieDesc"] = value;
                    mContainer["DieDescBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetDieDesc(), onConfirm, lineType: TMP_InputField.LineType.MultiLineSubmit));
            }
        });

        mContainer["AwakeDescRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "实体苏醒时显示的描述，为空时将显示系统默认描述");
        mContainer["AwakeDescBtn"].SetButtonOnClick(delegate
        {
            if (mEntityInfo != null)
            {
                Action<string> onConfirm = (string value) =>
                {
                    mEntityInfo.GetLanguageData().Map["AwakeDesc"] = value;
                    mContainer["AwakeDescBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetAwakeDesc(), onConfirm, lineType: TMP_InputField.LineType.MultiLineSubmit));
            }
        });

        mContainer["WinDescRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "实体切磋胜利时显示的描述，为空时将显示系统默认描述");
        mContainer["WinDescBtn"].SetButtonOnClick(delegate
        {
            if (mEntityInfo != null)
            {
                Action<string> onConfirm = (string value) =>
                {
                    // The win and lose texts are stored under the keys Win and Lose, while the
                    // editor is prefilled from GetWinCompeteDesc and GetLoseCompeteDesc.
                    mEntityInfo.GetLanguageData().Map["Win"] = value;
                    mContainer["WinDescBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetWinCompeteDesc(), onConfirm, lineType: TMP_InputField.LineType.MultiLineSubmit));
            }
        });

        mContainer["LoseDescRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "实体切磋失败时显示的描述，为空时将显示系统默认描述");
        mContainer["LoseDescBtn"].SetButtonOnClick(delegate
        {
            if (mEntityInfo != null)
            {
                Action<string> onConfirm = (string value) =>
                {
                    mEntityInfo.GetLanguageData().Map["Lose"] = value;
                    mContainer["LoseDescBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetLoseCompeteDesc(), onConfirm, lineType: TMP_InputField.LineType.MultiLineSubmit));
            }
        });

        // Unlike the other five description rows, UpdateEntityInfo never hides the destruct row by
        // entity type.
        mContainer["DestructDescRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "实体自动删除时的描述");
        mContainer["DestructDescBtn"].SetButtonOnClick(delegate 
        {
            if (mEntityInfo != null)
            {
                Action<string> onConfirm = (string value) =>
                {
                    mEntityInfo.GetLanguageData().Map["Destruct"] = value;
                    mContainer["DestructDescBtn"]["Text"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetDestructDesc(), onConfirm, lineType: TMP_InputField.LineType.MultiLineSubmit));
            }
        });

        mContentToggleItemList = mContainer["ContentToggleGroup"].ItemList;
        mContentToggleItemList.Init();
        for (int i = 0; i < ContentRootNames.Length; i++)
        {
            // idx copies i so each closure keeps its own section index. Only turning a toggle on
            // switches ContentRoot; turning one off does nothing, because the toggle that comes on
            // does the switch.
            int idx = i;
            Transform item = mContentToggleItemList.InstantiateItem();
            TransformContainer container = mContainer[item];
            container["Label"].TextMeshProUGUI.text = ContentRootNames[i];
            container.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (isOn)
                {
                    string uiRootName = ContentRootTransNames[idx];
                    mContainer["ContentRoot"].Switch(uiRootName);
                }
            });
            if (ContentRootTooltip[i].Length > 0)
            {
                container.ToolTip.Init(PanelEnum.ToolTip, ContentRootTooltip[i]);
            }
        }

        mCatalogToggleItemList = mContainer["CatalogToggleGroup"].ItemList;
        mCatalogToggleItemList.Init();
        // One toggle is made for each type from Character up to, but not including, Count. The
        // toggle index therefore equals the type's int value.
        for (var catalogType = MapEntityType.Character; catalogType < MapEntityType.Count; catalogType++)
        {
            // index is captured per toggle. The handler reloads only when the catalog actually
            // changes, so clicking the current catalog again keeps the tree as it is.
            int index = (int)catalogType;
            Transform item = mCatalogToggleItemList.InstantiateItem();
            TransformContainer container = mContainer[item];
            container["Label"].TextMeshProUGUI.text = catalogType.ToChinese();
            container.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (isOn)
                {
                    if (mCatalogType != index)
                    {
                        mCatalogType = index;

                        UpdateCatalogList();
                    }
                }
            });
        }

        // An empty entry is read as 1, anything below 1 is clamped to 1, and the field is
        // rewritten with the stored value. For example, typing 0 stores 1 and shows 1.
        mContainer["ResetInterval"].InputField.onEndEdit.AddListener(delegate (string content)
        {
            if (mEntityInfo != null)
            {
                if (content.Length == 0)
                {
                    content = "1";
                }
                int val = int.Parse(content);
                if (val < 1)
                {
                    val = 1;
                }
                mEntityInfo.ResetInterval = val;
                mContainer["ResetInterval"].InputField.text = val.ToString();
            }
        });

        mComment = mContainer["CommentRoot"]["InputField"].InputField;
        mComment.onEndEdit.AddListener(delegate (string a)
        {
            if (mEntityInfo != null)
            {
                // Only characters and environment objects carry a comment. For them the text is
                // written to their info object and saved through their model at once; for any
                // other type the field is emptied.
                if (mEntityInfo.Type == MapEntityType.Character)
                {
                    CharacterInfo chrInfo = CharacterModel.Instance.GetChrInfoByID(mEntityInfo.TargetID); 
                    chrInfo.Comment = mComment.text;
                    CharacterModel.Instance.SaveChrInfo(chrInfo);
                }
                else if (mEntityInfo.Type == MapEntityType.EnvironmentObj)
                {
                    EnvironmentObjInfo envObjInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(mEntityInfo.TargetID);
                    envObjInfo.Comment = mComment.text;
                    EnvironmentObjModel.Instance.SaveEnvObjInfo(envObjInfo.ID);
                }
                else
                {
                    mComment.text = string.Empty;
                }
            }
        });

        // Selects a node when its toggle leaves it not expanded, which runs the NodeSelected
        // handler below.
        CatalogTree.NodeToggle.AddListener(delegate (TreeNode<ITreeViewEntityItem> node)
        {
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });
        // Only TreeViewEntityItem nodes are entities. Selecting one loads its info by ID, shows
        // the right pane and refreshes every section. Any other node hides the right pane but
        // leaves mEntityInfo as it was.
        CatalogTree.NodeSelected.AddListener(delegate (TreeNode<ITreeViewEntityItem> selectNode)
        {
            if (selectNode.Item is TreeViewEntityItem treeViewEntityItem)
            {
                mContainer["RightRoot"].SetActive(true);
                mEntityInfo = MapEntityModel.Instance.GetEntityInfo(treeViewEntityItem.ID);

                UpdateEntityInfo();
            }
            else
            {
                mContainer["RightRoot"].SetActive(false);
            }
        });
        // A cancelled edit clears GameTempValue.CanCancel. The filter is then applied again: an
        // empty value shows every node, and anything else filters by name.
        FilterNameInput.onEndEdit.AddListener(delegate (string value)
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            //名称不含关键字
            if (string.IsNullOrEmpty(value))
            {
                ResetNameFilter();
            }
            else //名称包含关键字
            {
                FilterByName();
            }
        });
    }

    /// <summary>
    /// Pushes every field of mEntityInfo into the right pane and rebuilds each section, so it also
    /// serves as the full refresh after a paste. It requires mEntityInfo to be non-null.
    /// </summary>
    private void UpdateEntityInfo()
    {
        mContainer["IDRoot"]["IDText"].Text.text = mEntityInfo.ID;
        mContainer["IDRoot"]["NameText"].Text.text = mEntityInfo.GetName();
        mContainer["ResetIntervalRoot"].Active = mEntityInfo.HasProperty(EntityProperty.ResetOnDeath)
                                           || mEntityInfo.HasProperty(EntityProperty.CycleReset);
        mContainer["ResetInterval"].InputField.text = mEntityInfo.ResetInterval.ToString();

        // Characters get their comment and the five combat and state descriptions. Environment
        // objects get only their comment, and other types an empty comment. Rows that apply only
        // to characters are hidden below for every other type.
        if (mEntityInfo.Type == MapEntityType.Character)
        {
            CharacterInfo chrInfo = CharacterModel.Instance.GetChrInfoByID(mEntityInfo.TargetID);
            mComment.text = chrInfo.Comment;

            mContainer["AwakeDescBtn"]["Text"].Text.text = mEntityInfo.GetAwakeDesc();
            mContainer["DieDescBtn"]["Text"].Text.text = mEntityInfo.GetDieDesc();
            mContainer["FaintDescBtn"]["Text"].Text.text = mEntityInfo.GetFaintDesc();
            mContainer["WinDescBtn"]["Text"].Text.text = mEntityInfo.GetWinCompeteDesc();
            mContainer["LoseDescBtn"]["Text"].Text.text = mEntityInfo.GetLoseCompeteDesc();
        }
        else if (mEntityInfo.Type == MapEntityType.EnvironmentObj)
        {
            EnvironmentObjInfo envObjInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(mEntityInfo.TargetID);
            mComment.text = envObjInfo.Comment;
        }
        else
        {
            mComment.text = string.Empty;
        }
        mContainer["DestructDescBtn"]["Text"].Text.text = mEntityInfo.GetDestructDesc();

        mContainer["FaintDescRoot"].Active = mEntityInfo.Type == MapEntityType.Character;
        mContainer["DieDescRoot"].Active = mEntityInfo.Type == MapEntityType.Character;
        mContainer["AwakeDescRoot"].Active = mEntityInfo.Type == MapEntityType.Character;
        mContainer["WinDescRoot"].Active = mEntityInfo.Type == MapEntityType.Character;
        mContainer["LoseDescRoot"].Active = mEntityInfo.Type == MapEntityType.Character;

        UpdateAttributesList();
        UpdateFunctionList();
        UpdateInteractionList();
        UpdateGreetingList();
        UpdateDialogueList();
        UpdateSchoolTalkList();
        UpdateAttackTextList();
        UpdateConditionalTalkList();
        // ShowInquiryUI clears the selected inquiry before rebuilding, so an inquiry from the
        // previously shown entity never stays selected.
        ShowInquiryUI();
        UpdateConditionalGreetingList();
        UpdateRandomTalkList();
        UpdateTimeTableList();
        UpdateBackpackList();
    }

    /// <summary>
    /// args[0] must be a boxed ulong, because the unboxing cast fails for any other boxed type such
    /// as int. Show clears the name filter and the backpack clipboard, and shows no content section
    /// until the catalog reload below picks one.
    /// </summary>
    public override void Show(params object[] args)
    {
        FilterNameInput.text = string.Empty;
        CopiedItemPools.Clear();
        mModID = (ulong)args[0];
        mContainer["ContentRoot"].Switch(string.Empty);
        // Turning on the first catalog toggle loads its tree. The current type is reset and the
        // handler is invoked by hand, so the tree is rebuilt even when that catalog was current.
        mCatalogType = -1;
        mContainer[mCatalogToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[mCatalogToggleItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Drops the interaction row map, the content and single-pool clipboards, the tree data and the
    /// inquiry lists. The backpack clipboard is cleared in Show instead, and mEntityInfo is left as
    /// it is.
    /// </summary>
    public override void Hide()
    {
        mInteractionUIMap.Clear();
        CopiedEntityInfo = null;
        CopiedItemPool = null;
        TreeViewData.Clear();
        ClearInquiryUI();
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Keeps a CloneObject(true) result rather than the live model object, so the clipboard is a
    /// separate object from the entity being edited.
    /// </summary>
    void OnCopyContentBtn()
    {
        if (mEntityInfo != null)
        {
            CopiedEntityInfo = mEntityInfo.CloneObject(true);
        }
    }

    void OnPasteContentBtn()
    {
        // Pasting only works between entities of the same Type. The clipboard is cloned again,
        // then the current entity's ID, ModID, TargetID and language data object are put on the
        // clone, and the clone replaces the entity both in MapEntityModel's dictionary and in
        // mEntityInfo.
        if (mEntityInfo != null && CopiedEntityInfo != null && mEntityInfo.Type == CopiedEntityInfo.Type)
        {
            MapEntityInfo infoClone = CopiedEntityInfo.CloneObject(false);
            infoClone.ID = mEntityInfo.ID;
            infoClone.ModID = mEntityInfo.ModID;
            infoClone.TargetID = mEntityInfo.TargetID;
            infoClone.SetLanguageData(mEntityInfo.GetLanguageData());

            MapEntityModel.Instance.mEntityInfoDict[mEntityInfo.ID] = mEntityInfo = infoClone;

            // The kept language data object is then emptied and refilled from the clipboard. Plain
            // texts are copied key by key, and each child entry is set through the indexer to a
            // CloneObject(true) result rather than the clipboard's own child object.
            LanguageData srcLangData = CopiedEntityInfo.GetLanguageData();
            LanguageData destLangData = infoClone.GetLanguageData();
            destLangData.Map.Clear();
            if (srcLangData.Map != null)
            {
                foreach (KeyValuePair<string, string> valuePair in srcLangData.Map)
                {
                    destLangData.Map[valuePair.Key] = valuePair.Value;
                }
            }
            destLangData.ChildMap.Clear();
            if (srcLangData.ChildMap != null)
            {
                foreach (KeyValuePair<string, LanguageData> valuePair in srcLangData.ChildMap)
                {
                    destLangData[valuePair.Key] = valuePair.Value.CloneObject(true);
                }
            }

            // Every section may have changed, so the whole pane is rebuilt.
            UpdateEntityInfo();
        }
    }


    /// <summary>
    /// Hides the section toggles that ContentRootContainTypes does not allow for mCatalogType, and
    /// turns off any hidden toggle without notification. It then selects section 0, which the table
    /// allows for values 0, 1 and 2, and reloads the tree for the new type.
    /// </summary>
    void UpdateCatalogList()
    {
        for (int i = 0; i < mContentToggleItemList.Count; i++)
        {
            bool active = ContentRootContainTypes[i].Contains(mCatalogType);
            TransformContainer container = mContainer[mContentToggleItemList.GetItem(i)];
            container.Active = active;
            if (!active && container.Toggle.isOn)
            {
                container.Toggle.SetIsOnWithoutNotify(false);
            }
        }
        // The first toggle is set without notification and its handler is invoked directly, so
        // ContentRoot switches even when that toggle was already on.
        mContainer[mContentToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[mContentToggleItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);

        // The tree data is emptied first and then loaded for the new catalog type.
        TreeViewData.Clear();
        TreeViewData.UpdateData(0, mCatalogType);
    }

    //当名称过滤关键字为空时，列表取消过滤，显示所有缓存内容
    private void ResetNameFilter()
    {
        // Makes every top node and each of its direct children visible. Visibility is set without
        // notification between BeginUpdate and EndUpdate, and CollectionChanged is raised once, so
        // the tree redraws in a single pass.
        CatalogTree.Nodes.BeginUpdate();
        foreach (TreeNode<ITreeViewEntityItem> TopNode in CatalogTree.Nodes)
        {
            foreach (TreeNode<ITreeViewEntityItem> item in TopNode.Nodes)
            {
                item.SetVisibleWithoutNotify(true);
            }
            TopNode.SetVisibleWithoutNotify(true);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();

        // Showing all nodes may shift the selected node's position, so the view scrolls back to it
        // when there is one.
        if (CatalogTree.SelectedNode != null)
        {
            CatalogTree.ScrollToAnimated(CatalogTree.SelectedNode);
        }
    }

    //通过名称过滤
    private void FilterByName()
    {
        TreeNode<ITreeViewEntityItem> focusNode = null;
        CatalogTree.Nodes.BeginUpdate();
        // The filter text is split on '|' and each child name is tested with ContainsAnyFilter
        // against the pieces; for example, 'a|b' gives the pieces a and b.
        string[] filters = FilterNameInput.text.Split('|');
        foreach (TreeNode<ITreeViewEntityItem> TopNode in CatalogTree.Nodes)
        {
            // A top node stays visible only when at least one of its children is visible, so
            // groups with no match disappear.
            bool show = false;
            foreach (TreeNode<ITreeViewEntityItem> item in TopNode.Nodes)
            {
                //项捕获
                TreeViewEntityItem tnItem = item.Item as TreeViewEntityItem;
                item.SetVisibleWithoutNotify(tnItem.Name.ContainsAnyFilter(filters));
                if (item.IsVisible)
                {
                    show = true;
                    // The first visible child in tree order is remembered; after the update it is
                    // scrolled to and selected, which loads it through NodeSelected. When nothing
                    // matches, the selection and the loaded entity stay as they were.
                    if (focusNode == null)
                    {
                        focusNode = item;
                    }
                }
            }
            TopNode.SetVisibleWithoutNotify(show);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();

        if (focusNode != null)
        {
            CatalogTree.ScrollToAnimated(focusNode);
            CatalogTree.SelectNode(focusNode);
        }
    }


    /// <summary>
    /// Saves only the selected entity through MapEntityModel, and does nothing while none is
    /// selected.
    /// </summary>
    public void OnSaveBtn()
    {
        if (mEntityInfo != null)
        {
            MapEntityModel.Instance.SaveEntityInfo(mEntityInfo);
        }
    }

    /// <summary>
    /// Hands the save of every entity info to MapEntityModel.
    /// </summary>
    public void OnSaveAllBtn()
    {
        MapEntityModel.Instance.SaveAllInfoByEditor();
    }

    /// <summary>
    /// Row i is the toggle made in Init for the i-th EntityProperty value. Values marked
    /// HideInEditorAttribute are hidden and keep their toggle state. A value with a custom flag is
    /// shown only when the flag parses as a MapEntityType equal to the entity's Type, and values
    /// without a flag are always shown.
    /// </summary>
    public void UpdateAttributesList()
    {
        Array attributesArray = Enum.GetValues(typeof(EntityProperty));

        for (int i = 0; i < attributesArray.Length; i++)
        {
            TransformContainer container = mContainer[mAttributesList.GetItem(i)];
            EntityProperty attribute = (EntityProperty)attributesArray.GetValue(i);
            bool active = false;
            if (attribute.HasAttributes<HideInEditorAttribute>())
            {
                container.Active = false;
                continue;
            }
            string flag = attribute.GetCustomFlag();
            // A flag that fails to parse as a MapEntityType hides the row, just like a flag naming
            // another type.
            if (flag != null)
            {
                if (Enum.TryParse(flag, out MapEntityType specialType) && specialType == mEntityInfo.Type)
                {
                    active = true;
                }
            }
            else
            {
                active = true;
            }

            // The checked state is set without notification, so refreshing the list never writes
            // back to Property.
            container.Active = active;
            //属性是否包含（全局包含属性通过HaveProperty获取）
            container.Toggle.SetIsOnWithoutNotify(mEntityInfo.HasProperty(attribute));
        }
    }

    /// <summary>
    /// Uses the same visibility rule as UpdateAttributesList, without the HideInEditor check, and
    /// takes the checked state from HaveFunctionValue without notification.
    /// </summary>
    public void UpdateFunctionList()
    {
        Array attributesArray = Enum.GetValues(typeof(EntityFunctionType));

        for (int i = 0; i < attributesArray.Length; i++)
        {
            TransformContainer container = mContainer[mFunctionList.GetItem(i)];
            EntityFunctionType attribute = (EntityFunctionType)attributesArray.GetValue(i);
            bool active = false;
            string flag = attribute.GetCustomFlag();
            if (flag != null)
            {
                if (Enum.TryParse(flag, out MapEntityType specialType) && specialType == mEntityInfo.Type)
                {
                    active = true;
                }
            }
            else
            {
                active = true;
            }

            container.Active = active;
            container.Toggle.SetIsOnWithoutNotify(mEntityInfo.HaveFunctionValue(attribute));
        }
    }

    /// <summary>
    /// Rebuilds the interaction rows and mInteractionUIMap from SpecialInteractions. IDs that
    /// MapInteractionModel cannot resolve are dropped from the entity's list, so displaying the
    /// list also cleans it.
    /// </summary>
    public void UpdateInteractionList()
    {
        mInteractionList.Clear();
        mInteractionUIMap.Clear();
        if (mEntityInfo.SpecialInteractions != null)
        {
            // The resolved interactions are gathered in a pooled list first, because
            // SpecialInteractions is cleared and refilled afterwards and a list cannot be changed
            // while it is being enumerated.
            using (ListPool<SpecialInteraction>.Block(out List<SpecialInteraction> specialInteractions))
            {
                //先处理列表
                foreach (string interactionID in mEntityInfo.SpecialInteractions)
                {
                    SpecialInteraction specialInteraction = MapInteractionModel.Instance.GetSpecialInteraction(interactionID);
                    if (specialInteraction != null)
                    {
                        specialInteractions.Add(specialInteraction);
                    }
                }

                //赋值回去
                mEntityInfo.SpecialInteractions.Clear();
                for (int i = 0; i < specialInteractions.Count; i++)
                {
                    SpecialInteraction mapInteraction = specialInteractions[i];
                    mEntityInfo.SpecialInteractions.Add(mapInteraction.ID);

                    Transform item = mInteractionList.InstantiateItem();
                    TransformContainer container = mContainer[item];
                    mInteractionUIMap[mapInteraction.ID] = container;
                    // The row label shows the interaction's name followed by its ID in brackets,
                    // formatted through LocalizationManager.
                    container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{1} ({0})", mapInteraction.ID, mapInteraction.Name);
                    container["EditBtn"].SetButtonOnClick(delegate
                    {
                        OnEditInteractionBtn(mapInteraction.ID);
                    });
                    container["DeleteBtn"].SetButtonOnClick(delegate
                    {
                        OnDeleteInteraction(mapInteraction.ID);
                    });

                    //交互设置排序实现，将其放在这，不实现独立的组件
                    DraggableItem dragableItem = container["handle"].GetComponent<DraggableItem>();
                    DropTarget drogtarget = container["EditBtn"].GetComponent<DropTarget>();

                    // The drag handle and the drop target share the list's instance ID as ParentID
                    // and carry this row's index, so a drop pairs the dragged row's index with the
                    // target row's index.
                    dragableItem.ParentID = drogtarget.ParentID = mInteractionList.GetInstanceID();
                    drogtarget.Index = dragableItem.Index = i;
                    // A drop moves the dragged ID: it is removed at its old index, inserted at the
                    // target index, and the list is rebuilt so every row gets new indices. For [A,
                    // B, C], dragging A onto C removes index 0, giving [B, C], then inserts at 2,
                    // giving [B, C, A]. Dropping a row on itself does nothing.
                    dragableItem.onEndDrag = delegate (DropTarget target)
                    {
                        int trans_a = dragableItem.Index;
                        int trans_b = target.Index;
                        if (trans_a == trans_b)
                        {
                            return;
                        }

                        mEntityInfo.SpecialInteractions.RemoveAt(trans_a);
                        mEntityInfo.SpecialInteractions.Insert(trans_b, mapInteraction.ID);
                        UpdateInteractionList();
                    };
                }
            }
        }
    }

    /// <summary>
    /// Opens the interaction picker preselected on ID. The confirm callback replaces the entry at
    /// the index ID had when the button was pressed. Nothing opens when the ID no longer resolves.
    /// </summary>
    public void OnEditInteractionBtn(string ID)
    {
        SpecialInteraction specialInteraction = MapInteractionModel.Instance.GetSpecialInteraction(ID);
        if (specialInteraction != null)
        {
            int index = mEntityInfo.SpecialInteractions.IndexOf(ID);
            Action<string> action = id => mEntityInfo.SpecialInteractions[index] = id;

            UIManager.Instance.OpenUnique(PanelEnum.SelectMapInteraction, specialInteraction.ID, action);
        }
    }

    /// <summary>
    /// Removes the first occurrence of ID and sets the list to null once it is empty, so an entity
    /// with no interactions stores null.
    /// </summary>
    void OnDeleteInteraction(string ID)
    {
        mEntityInfo.SpecialInteractions.Remove(ID);
        if (mEntityInfo.SpecialInteractions.Count == 0)
        {
            mEntityInfo.SpecialInteractions = null;
        }
        UpdateInteractionList();
    }

    /// <summary>
    /// The picker opens with no preselection. A chosen ID is appended only when it is not already
    /// in the list, so duplicates are ignored, and the list is created on first use.
    /// </summary>
    private void OnAddInteractionBtn()
    {
        Action<string> action = delegate (string interactionID)
        {
            if (mEntityInfo.SpecialInteractions == null)
            {
                mEntityInfo.SpecialInteractions = new List<string>();
            }
            if (!mEntityInfo.SpecialInteractions.Contains(interactionID))
            {
                mEntityInfo.SpecialInteractions.Add(interactionID);
            }
            UpdateInteractionList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectMapInteraction, string.Empty, action);
    }

    /// <summary>
    /// Returns the row container built for an interaction ID in the last rebuild, or null when
    /// there is none.
    /// </summary>
    TransformContainer GetSpecialInteractionUI(string interactionID)
    {
        mInteractionUIMap.TryGetValue(interactionID, out TransformContainer transformContainer);
        return transformContainer;
    }

    /// <summary>
    /// Greeting texts live in the chat language's Map under the keys 0 to Count-1. Rows are built
    /// by reading each key in that range, and index copies i so each row's buttons address their
    /// own key.
    /// </summary>
    public void UpdateGreetingList()
    {
        mGreetingList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.Greeting);
        if (chatLanguage != null)
        {
            for (int i = 0; i < chatLanguage.Map.Count; i++)
            {
                int index = i;
                Transform item = mGreetingList.InstantiateItem();
                TransformContainer container = mContainer[item];
                container["Content"].TextMeshProUGUI.text = chatLanguage.GetText(i.ToString());
                container["EditBtn"].SetButtonOnClick(delegate
                {
                    OnEditGreetingBtnClick(index);
                });
                container["DeleteBtn"].SetButtonOnClick(delegate
                {
                    OnDeleteGreetingBtn(index);
                });
            }
        }
    }

    /// <summary>
    /// Removal goes through RemoveChatText with the row index; the rows are then rebuilt so each
    /// row's captured index matches its key again.
    /// </summary>
    public void OnDeleteGreetingBtn(int index)
    {
        //注意key是从0开始的
        mEntityInfo.RemoveChatText(EntityChatType.Greeting, index);

        UpdateGreetingList();
    }

    /// <summary>
    /// A new text uses Map.Count as its key: with keys 0, 1 and 2 present, the new key is 3. This
    /// relies on keys running without gaps from 0, the same assumption the display loop makes. A
    /// placeholder text is stored for the user to edit.
    /// </summary>
    public void OnAddGreetingBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.Greeting);
            string key = chatLanguage.Map.Count.ToString();
            chatLanguage.Map.Add(key, "Greeting");

            UpdateGreetingList();
        }
    }

    /// <summary>
    /// The editor opens prefilled with the text at the row's key; the callback overwrites that key
    /// and rebuilds the list.
    /// </summary>
    public void OnEditGreetingBtnClick(int index)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.Greeting);
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[index.ToString()] = value;
            UpdateGreetingList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[index.ToString()], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Same layout as the greeting list, for EntityChatType.Reply texts.
    /// </summary>
    public void UpdateDialogueList()
    {
        mDialogueList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.Reply);
        if (chatLanguage != null)
        {
            for (int i = 0; i < chatLanguage.Map.Count; i++)
            {
                int index = i;
                Transform item = mDialogueList.InstantiateItem();
                TransformContainer container = mContainer[item];
                container["Content"].TextMeshProUGUI.text = chatLanguage.GetText(i.ToString());
                container["EditBtn"].SetButtonOnClick(delegate
                {
                    OnEditDialogueBtnClick(index);
                });
                container["DeleteBtn"].SetButtonOnClick(delegate
                {
                    OnDeleteDialogueBtn(index);
                });
            }
        }
    }

    /// <summary>
    /// Same layout as the greeting list, for EntityChatType.AttackText texts.
    /// </summary>
    public void UpdateAttackTextList()
    {
        mAttackTextList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.AttackText);
        if (chatLanguage != null)
        {
            for (int i = 0; i < chatLanguage.Map.Count; i++)
            {
                int index = i;
                Transform item = mAttackTextList.InstantiateItem();
                TransformContainer container = mContainer[item];
                container["Content"].TextMeshProUGUI.text = chatLanguage.GetText(i.ToString());
                container["EditBtn"].SetButtonOnClick(delegate
                {
                    OnEditAttackTextBtnClick(index);
                });
                container["DeleteBtn"].SetButtonOnClick(delegate
                {
                    OnDeleteAttackTextBtn(index);
                });
            }
        }
    }

    public void OnDeleteDialogueBtn(int index)
    {
        //注意key是从0开始的
        mEntityInfo.RemoveChatText(EntityChatType.Reply, index);

        UpdateDialogueList();
    }

    /// <summary>
    /// Removes one text from the child map for one gender and closes the gap by shifting later keys
    /// down. With keys 0 to 3 and idx 1, key 1 is removed, key 1 takes the old 2, key 2 takes the
    /// old 3, and key 3 is removed, leaving keys 0 to 2.
    /// </summary>
    public void OnDeleteSchoolTalkBtn(string childMapKey, int idx)
    {
        LanguageData childData = mEntityInfo.GetChatLanguage(EntityChatType.SchoolTalk).ChildMap[childMapKey];
        if (childData != null)
        {
            int count = childData.Map.Count;
            childData.Map.Remove(idx.ToString());

            for (int i = idx + 1; i < count; i++)
            {
                childData.Map[(i - 1).ToString()] = childData.Map[i.ToString()];
            }
            childData.Map.Remove((count - 1).ToString());
        }

        UpdateSchoolTalkList();
    }

    /// <summary>
    /// Appends a placeholder reply text under key Map.Count, then rebuilds the dialogue rows.
    /// </summary>
    public void OnAddDialogueBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.Reply);
            string key = chatLanguage.Map.Count.ToString();
            chatLanguage.Map.Add(key, "缺省文本");

            UpdateDialogueList();
        }
    }

    public void OnDeleteAttackTextBtn(int index)
    {
        //注意key是从0开始的
        mEntityInfo.RemoveChatText(EntityChatType.AttackText, index);

        UpdateAttackTextList();
    }

    /// <summary>
    /// Appends a placeholder attack text under key Map.Count, then rebuilds the attack text rows.
    /// </summary>
    public void OnAddAttackTextBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.AttackText);
            string key = chatLanguage.Map.Count.ToString();
            chatLanguage.Map.Add(key, "缺省文本");

            UpdateAttackTextList();
        }
    }

    public void OnEditDialogueBtnClick(int index)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.Reply);
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[index.ToString()] = value;
            UpdateDialogueList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[index.ToString()], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// childMapKey picks the gender's child map and key picks the text inside it; the callback
    /// overwrites that text and rebuilds the school talk rows.
    /// </summary>
    public void OnSchoolTalkEditBtn(string childMapKey, string key)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.SchoolTalk).ChildMap[childMapKey];
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[key] = value;
            UpdateSchoolTalkList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[key], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    public void OnEditAttackTextBtnClick(int index)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.AttackText);
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[index.ToString()] = value;
            UpdateAttackTextList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[index.ToString()], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Conditional talk texts are grouped in child maps, one per condition value, and each row's
    /// input field shows its child map's key. Rows for all child maps go into one list, child map
    /// by child map, with keys 0 to Count-1 inside each.
    /// </summary>
    public void UpdateConditionalTalkList()
    {
        mConditionalTalkList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.ConditionalTalk);
        if (chatLanguage != null && chatLanguage.ChildMap != null)
        {
            foreach (KeyValuePair<string, LanguageData> valuePair in chatLanguage.ChildMap)
            {
                LanguageData childData = valuePair.Value;
                for (int i = 0; i < childData.Map.Count; i++)
                {
                    int index = i;
                    string key = index.ToString();
                    string text = childData.Map[key];
                    Transform item = mConditionalTalkList.InstantiateItem();
                    TransformContainer container = mContainer[item];
                    container["InputField"].InputField.text = valuePair.Key;
                    // Editing the condition moves this text to another child map, and entering the
                    // same key does nothing. The text is first taken out of its current child map
                    // with the same key shift a delete uses. A non-numeric entry becomes 0,
                    // because TryParse leaves 0 on failure, and negative values are clamped to 0,
                    // so typing -3 moves the text to child map 0.
                    container["InputField"].SetInputFieldOnEndEdit(delegate (string value)
                    {
                        if (string.Equals(value, valuePair.Key))
                        {
                            return;
                        }

                        int count = childData.Map.Count;
                        childData.Map.Remove(key);
                        for (int j = index + 1; j < count; j++)
                        {
                            childData.Map[(j - 1).ToString()] = childData.Map[j.ToString()];
                        }
                        childData.Map.Remove((count - 1).ToString());

                        int.TryParse(value, out int newKey);
                        if (newKey < 0)
                        {
                            newKey = 0;
                        }
                        value = newKey.ToString();
                        container["InputField"].InputField.text = value;

                        if (chatLanguage.ChildMap == null)
                        {
                            chatLanguage.ChildMap = new Dictionary<string, LanguageData>();
                        }
                        // The target child map is created when missing, and the text is appended
                        // under its Count as the key: a target holding keys 0 and 1 receives the
                        // text as 2.
                        if (!chatLanguage.ChildMap.TryGetValue(value, out LanguageData newChildData))
                        {
                            newChildData = new LanguageData
                            {
                                ID = value,
                                Map = new Dictionary<string, string>(),
                                Type = chatLanguage.Type
                            };
                            chatLanguage.ChildMap[value] = newChildData;
                        }
                        newChildData.Map[newChildData.Map.Count.ToString()] = text;

                        UpdateConditionalTalkList();
                    });

                    container["Content"].TextMeshProUGUI.text = text;
                    container["EditBtn"].SetButtonOnClick(delegate
                    {
                        OnEditConditionalTalkBtnClick(valuePair.Key, key);
                    });
                    container["DeleteBtn"].SetButtonOnClick(delegate
                    {
                        OnDeleteConditionalTalkBtn(valuePair.Key, index);
                    });
                }
            }
        }
    }

    //询问列表
    InquiryData m_SelectedInquiry;
    /// <summary>
    /// Every assignment, even of null or of the same inquiry, sets m_SelectedInquiryChanged.
    /// UpdateInquiryList checks that flag to decide whether to refresh the detail pane.
    /// </summary>
    InquiryData SelectedInquiry
    {
        get { return m_SelectedInquiry; }
        set
        {
            m_SelectedInquiryChanged = true;
            m_SelectedInquiry = value;
        }
    }

    /// <summary>
    /// Reset by ShowInquiryInfo once the detail pane shows the current selection.
    /// </summary>
    bool m_SelectedInquiryChanged = false;
    /// <summary>
    /// Lists fed through SetDataList. Each row is filled by the update callback passed to Init and
    /// gets its buttons once, in the onDynamicItemInstantiate handler.
    /// </summary>
    [SerializeField] DynamicItemList m_InquiryItemList;
    [SerializeField] DynamicItemList m_AnswerItemList;
    [SerializeField] TextMeshProUGUI m_QuestionText;

    [SerializeField] InfoButtonUI m_InquiryVisibilityBtn;
    [SerializeField] InfoButtonUI m_InquiryActionBtn;

    /// <summary>
    /// Binds the inquiry section once: the add buttons, the two trigger buttons, the question
    /// button and the two dynamic lists. The trigger and question handlers ignore clicks while no
    /// inquiry is selected.
    /// </summary>
    private void InitInquiryUIComponent()
    {
        mContainer["AddInquiryBtn"].SetButtonOnClick(OnAddInquiryBtnClick);
        mContainer["AddAnswerBtn"].SetButtonOnClick(OnAddAnswerBtn);

        m_InquiryVisibilityBtn.SetOnEditBtn(delegate
        {
            if (SelectedInquiry == null)
            {
                return;
            }

            // The trigger editor opens with the ID of the mod currently in edit, or 0 when there
            // is none, plus the current trigger ID. On confirm the ID is stored and the button
            // shows the trigger's name, or null when TriggerModel does not know the ID.
            Action<string> action = delegate (string value)
            {
                SelectedInquiry.VisibilityTrigger = value;
                Trigger trigger = TriggerModel.Instance.GetTrigger(value);
                m_InquiryVisibilityBtn.SetText(trigger != null ? trigger.TriggerName : null);
            };
            UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, Custom.Distribution.ModManager.CurInEditMod != null ? Custom.Distribution.ModManager.CurInEditMod.Id : 0, SelectedInquiry.VisibilityTrigger, action);
        });
        m_InquiryVisibilityBtn.SetOnClearBtn(delegate
        {
            if (SelectedInquiry == null)
            {
                return;
            }

            SelectedInquiry.VisibilityTrigger = null;
            m_InquiryVisibilityBtn.SetText(string.Empty);
        });

        // Same flow as the visibility trigger, applied to the trigger stored in TriggerID.
        m_InquiryActionBtn.SetOnEditBtn(delegate
        {
            if (SelectedInquiry == null)
            {
                return;
            }

            Action<string> action = delegate (string value)
            {
                SelectedInquiry.TriggerID = value;
                Trigger trigger = TriggerModel.Instance.GetTrigger(value);
                m_InquiryActionBtn.SetText(trigger != null ? trigger.TriggerName : null);
            };
            UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, Custom.Distribution.ModManager.CurInEditMod != null ? Custom.Distribution.ModManager.CurInEditMod.Id : 0, SelectedInquiry.TriggerID, action);
        });
        m_InquiryActionBtn.SetOnClearBtn(delegate
        {
            if (SelectedInquiry == null)
            {
                return;
            }

            SelectedInquiry.TriggerID = null;
            m_InquiryActionBtn.SetText(string.Empty);
        });

        mContainer["QuestionTextBtn"].SetButtonOnClick(delegate
        {
            if (SelectedInquiry == null)
            {
                return;
            }

            // After storing the new question, the one list row whose checkmark is on is relabelled
            // in place, with a placeholder when the question is empty, rather than rebuilding the
            // list.
            Action<string> action = delegate (string value)
            {
                SelectedInquiry.Question = value;
                m_QuestionText.text = value;
                for (int i = 0; i < m_InquiryItemList.Count; i++)
                {
                    TransformContainer container = mContainer[m_InquiryItemList.GetItemInList(i)];
                    if (container["checkmark"].Active)
                    {
                        container["MessageText"].TextMeshProUGUI.text = !string.IsNullOrEmpty(SelectedInquiry.Question) ? SelectedInquiry.Question : "未设置";
                        return;
                    }
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(SelectedInquiry.Question, action, lineType: TMP_InputField.LineType.MultiLineSubmit));
        });

        // Inquiry rows carry InquiryData objects and answer rows carry strings, which matches the
        // types read back with TryGetData.
        m_InquiryItemList.Init(DynamicItemList.UIDataType.Generic, UpdateInquiryItem);
        m_InquiryItemList.onDynamicItemInstantiate += OnInquiryItemInstantiate;

        m_AnswerItemList.Init(DynamicItemList.UIDataType.String, UpdateAnswerItem);
        m_AnswerItemList.onDynamicItemInstantiate += OnAnswerItemInstantiate;
    }

    /// <summary>
    /// Fills one inquiry row from its data: the question, or a placeholder when it is empty, and a
    /// checkmark only when this data is the selected inquiry, compared by reference.
    /// </summary>
    private void UpdateInquiryItem(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_InquiryItemList.TryGetData(index, out InquiryData inquiry);

        container["MessageText"].TextMeshProUGUI.text = !string.IsNullOrEmpty(inquiry.Question) ? inquiry.Question : "未设置";
        container["checkmark"].Active = inquiry == SelectedInquiry;
    }

    /// <summary>
    /// These buttons look up their data and index from the row's transform when clicked, not from a
    /// captured value, so they act on whatever data the row shows at that moment.
    /// </summary>
    private void OnInquiryItemInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container.SetButtonOnClick(delegate
        {
            if (m_InquiryItemList.TryGetData(transform, out InquiryData inquiry))
            {
                SelectedInquiry = inquiry;
                ShowInquiryInfo();
                InquiryToggleOn(transform);
            }
        });

        // Deleting the selected inquiry clears the selection first. UpdateInquiryList then selects
        // the first remaining inquiry, if any, and because the setter marks a change the detail
        // pane is refreshed. Deleting any other inquiry keeps the selection and the detail pane as
        // they are.
        container["DeleteBtn"].SetButtonOnClick(delegate
        {
            if (m_InquiryItemList.TryGetItemIndex(transform, out int index))
            {
                if (mEntityInfo.InquiryList[index] == SelectedInquiry)
                {
                    SelectedInquiry = null;
                }
                mEntityInfo.InquiryList.RemoveAt(index);
                UpdateInquiryList(false);
            }
        });
    }

    /// <summary>
    /// Turns the checkmark on for the target row and off for every other instantiated row.
    /// </summary>
    private void InquiryToggleOn(Transform target)
    {
        for (int i = 0; i < m_InquiryItemList.Count; i++)
        {
            TransformContainer container = mContainer[m_InquiryItemList.GetItemInList(i)];
            container["checkmark"].Active = container.transform == target;
        }
    }

    /// <summary>
    /// Entry point used when an entity is loaded: clears the selection, then rebuilds the list with
    /// its position reset, which selects the first inquiry if there is one.
    /// </summary>
    private void ShowInquiryUI()
    {
        SelectedInquiry = null;
        UpdateInquiryList(true);
    }

    /// <summary>
    /// Empties both dynamic lists when the panel hides.
    /// </summary>
    private void ClearInquiryUI()
    {
        m_InquiryItemList.ClearList();
        m_AnswerItemList.ClearList();
    }

    /// <summary>
    /// When nothing is selected and the entity has inquiries, the first one is selected. The list
    /// is then rebound to the entity's InquiryList, which may be null, and the detail pane is
    /// refreshed only when the selection was assigned since the last ShowInquiryInfo.
    /// </summary>
    private void UpdateInquiryList(bool resetPos)
    {
        if (SelectedInquiry == null && mEntityInfo.InquiryList != null && mEntityInfo.InquiryList.Count > 0)
        {
            SelectedInquiry = mEntityInfo.InquiryList[0];
        }

        m_InquiryItemList.SetDataList(mEntityInfo.InquiryList);
        m_InquiryItemList.UpdateList(resetPos);

        if (m_SelectedInquiryChanged)
        {
            ShowInquiryInfo();
        }
    }

    /// <summary>
    /// Shows the question and both trigger names of the selected inquiry, or clears them when
    /// nothing is selected, and always rebinds the answer list with its position reset.
    /// </summary>
    private void ShowInquiryInfo()
    {
        m_SelectedInquiryChanged = false;
        if (SelectedInquiry != null)
        {
            m_QuestionText.text = SelectedInquiry.Question;
            Trigger visibilityTrigger = TriggerModel.Instance.GetTrigger(SelectedInquiry.VisibilityTrigger);
            m_InquiryVisibilityBtn.SetText(visibilityTrigger != null ? visibilityTrigger.TriggerName : null);
            Trigger trigger = TriggerModel.Instance.GetTrigger(SelectedInquiry.TriggerID);
            m_InquiryActionBtn.SetText(trigger != null ? trigger.TriggerName : null);
        }
        else
        {
            m_QuestionText.text = string.Empty;
            m_InquiryVisibilityBtn.SetText(string.Empty);
            m_InquiryActionBtn.SetText(string.Empty);
        }

        UpdateAnswerList(true);
    }

    /// <summary>
    /// Writes the answer string at this index into the row's text.
    /// </summary>
    private void UpdateAnswerItem(Transform transform, int index)
    {
        m_AnswerItemList.TryGetData(index, out string answer);
        TransformContainer container = mContainer[transform];
        container["Text"].TextMeshProUGUI.text = answer;
    }

    /// <summary>
    /// Clicking an answer opens the string editor on it. The callback writes back at the index
    /// found at click time and refreshes the list without resetting its position; delete works the
    /// same way through that index.
    /// </summary>
    private void OnAnswerItemInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container.SetButtonOnClick(delegate
        {
            if (!m_AnswerItemList.TryGetItemIndex(transform, out int index))
            {
                return;
            }

            Action<string> action = delegate (string value)
            {
                SelectedInquiry.Answers[index] = value;
                UpdateAnswerList(false);
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(SelectedInquiry.Answers[index], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
        });

        container["DeleteBtn"].SetButtonOnClick(delegate
        {
            if (m_AnswerItemList.TryGetItemIndex(transform, out int index))
            {
                SelectedInquiry.Answers.RemoveAt(index);
                UpdateAnswerList(false);
            }
        });
    }

    private void UpdateAnswerList(bool resetPos)
    {
        // With no selected inquiry the answer list is bound to null data.
        m_AnswerItemList.SetDataList(SelectedInquiry?.Answers);
        m_AnswerItemList.UpdateList(resetPos);
    }

    /// <summary>
    /// Appends an inquiry with an empty question and no answers, creating the list on first use. An
    /// existing selection is kept; when there was none, UpdateInquiryList selects the first
    /// inquiry.
    /// </summary>
    private void OnAddInquiryBtnClick()
    {
        if (mEntityInfo != null)
        {
            if (mEntityInfo.InquiryList == null)
            {
                mEntityInfo.InquiryList = new List<InquiryData>();
            }

            mEntityInfo.InquiryList.Add(new InquiryData
            {
                Question = string.Empty,
                Answers = new List<string>()
            });

            UpdateInquiryList(false);
        }
    }

    /// <summary>
    /// Appends a placeholder answer to the selected inquiry, creating its list on first use, and
    /// does nothing when no inquiry is selected.
    /// </summary>
    private void OnAddAnswerBtn()
    {
        if (SelectedInquiry != null)
        {
            if (SelectedInquiry.Answers == null)
            {
                SelectedInquiry.Answers = new List<string>();
            }

            SelectedInquiry.Answers.Add("默认文本");

            UpdateAnswerList(false);
        }
    }



    /// <summary>
    /// Removes one text from a condition's child map with the same downward key shift as the school
    /// talk delete, then rebuilds the list.
    /// </summary>
    public void OnDeleteConditionalTalkBtn(string childMapKey, int idx)
    {
        LanguageData childData = mEntityInfo.GetChatLanguage(EntityChatType.ConditionalTalk).ChildMap[childMapKey];
        if (childData != null)
        {
            int count = childData.Map.Count;
            childData.Map.Remove(idx.ToString());

            for (int i = idx + 1; i < count; i++)
            {
                childData.Map[(i - 1).ToString()] = childData.Map[i.ToString()];
            }
            childData.Map.Remove((count - 1).ToString());
        }

        UpdateConditionalTalkList();
    }

    /// <summary>
    /// Makes sure a child map with key 0 exists, then adds a placeholder only to the first child
    /// map the dictionary enumeration yields. The new key is the smallest non-negative integer not
    /// yet used: with keys 0, 1 and 3 present, it is 2. The two breaks stop the search after one
    /// insertion.
    /// </summary>
    public void OnAddConditionalTalkBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.ConditionalTalk);
            if (chatLanguage.ChildMap == null)
            {
                chatLanguage.ChildMap = new Dictionary<string, LanguageData>();
            }
            if (chatLanguage.ChildMap.Count == 0)
            {
                chatLanguage.ChildMap.Add("0", new LanguageData
                {
                    ID = "0",
                    Map = new Dictionary<string, string>(),
                    Type = chatLanguage.Type
                });
            }
            foreach (KeyValuePair<string, LanguageData> valuePair in chatLanguage.ChildMap)
            {
                for (int i = 0; i < int.MaxValue; i++)
                {
                    if (!valuePair.Value.Map.ContainsKey(i.ToString()))
                    {
                        string key = i.ToString();
                        valuePair.Value.Map.Add(key, "缺省文本");

                        UpdateConditionalTalkList();
                        break;
                    }
                }
                break;
            }

        }
    }

    /// <summary>
    /// Edits one text inside a condition's child map, then rebuilds the conditional talk rows.
    /// </summary>
    public void OnEditConditionalTalkBtnClick(string childMapKey, string key)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.ConditionalTalk).ChildMap[childMapKey];
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[key] = value;
            UpdateConditionalTalkList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[key], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Uses the same grouping as conditional talk, but each child map key is a gender index chosen
    /// from a dropdown whose options run from GenderType.Male up to Count. The key is read with
    /// int.Parse, so child map keys here must be numeric.
    /// </summary>
    public void UpdateConditionalGreetingList()
    {
        mConditionalGreetingList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.ConditionalGreeting);
        if (chatLanguage != null && chatLanguage.ChildMap != null)
        {
            foreach (KeyValuePair<string, LanguageData> valuePair in chatLanguage.ChildMap)
            {
                LanguageData childData = valuePair.Value;
                for (int i = 0; i < childData.Map.Count; i++)
                {
                    int index = i;
                    string key = index.ToString();
                    string text = childData.Map[key];
                    Transform item = mConditionalGreetingList.InstantiateItem();
                    TransformContainer container = mContainer[item];

                    // Listeners are removed and the options rebuilt before the value is set, so
                    // setting Dropdown.value to the stored key cannot fire the move handler, which
                    // is bound only afterwards.
                    container["Dropdown"].Dropdown.onValueChanged.RemoveAllListeners();
                    container["Dropdown"].Dropdown.ClearOptions();
                    for (var gender = GenderType.Male; gender < GenderType.Count; gender++)
                    {
                        container["Dropdown"].Dropdown.options.Add(new Dropdown.OptionData(gender.ToChinese()));
                    }
                    container["Dropdown"].Dropdown.value = int.Parse(valuePair.Key);
                    container["Dropdown"].Dropdown.RefreshShownValue();

                    // Choosing another gender moves the text: it is removed from its child map
                    // with the usual key shift and appended under key Count in the child map for
                    // the chosen gender, which is created when missing.
                    container["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                    {
                        string stringKey = value.ToString();
                        int count = childData.Map.Count;
                        childData.Map.Remove(key);
                        for (int j = index + 1; j < count; j++)
                        {
                            childData.Map[(j - 1).ToString()] = childData.Map[j.ToString()];
                        }
                        childData.Map.Remove((count - 1).ToString());
                        if (chatLanguage.ChildMap == null)
                        {
                            chatLanguage.ChildMap = new Dictionary<string, LanguageData>();
                        }
                        if (!chatLanguage.ChildMap.TryGetValue(stringKey, out LanguageData newChildData))
                        {
                            newChildData = new LanguageData
                            {
                                ID = stringKey,
                                Map = new Dictionary<string, string>(),
                                Type = chatLanguage.Type
                            };
                            chatLanguage.ChildMap[stringKey] = newChildData;
                        }
                        newChildData.Map[newChildData.Map.Count.ToString()] = text;

                        UpdateConditionalGreetingList();
                    });

                    container["Content"].TextMeshProUGUI.text = text;
                    container["EditBtn"].SetButtonOnClick(delegate
                    {
                        OnEditConditionalGreetingBtnClick(valuePair.Key, key);
                    });
                    container["DeleteBtn"].SetButtonOnClick(delegate
                    {
                        OnDeleteConditionalGreetingBtn(valuePair.Key, index);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Same layout and gender dropdown as the conditional greeting list, applied to the school talk
    /// texts.
    /// </summary>
    public void UpdateSchoolTalkList()
    {
        SchoolTalkList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.SchoolTalk);
        if (chatLanguage != null && chatLanguage.ChildMap != null)
        {
            foreach (KeyValuePair<string, LanguageData> valuePair in chatLanguage.ChildMap)
            {
                LanguageData childData = valuePair.Value;
                for (int i = 0; i < childData.Map.Count; i++)
                {
                    int index = i;
                    string key = index.ToString();
                    string text = childData.Map[key];
                    Transform item = SchoolTalkList.InstantiateItem();
                    TransformContainer container = mContainer[item];

                    container["Dropdown"].Dropdown.onValueChanged.RemoveAllListeners();
                    container["Dropdown"].Dropdown.ClearOptions();
                    for (var gender = GenderType.Male; gender < GenderType.Count; gender++)
                    {
                        container["Dropdown"].Dropdown.options.Add(new Dropdown.OptionData(gender.ToChinese()));
                    }
                    container["Dropdown"].Dropdown.value = int.Parse(valuePair.Key);
                    container["Dropdown"].Dropdown.RefreshShownValue();

                    container["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                    {
                        string stringKey = value.ToString();
                        int count = childData.Map.Count;
                        childData.Map.Remove(key);
                        for (int j = index + 1; j < count; j++)
                        {
                            childData.Map[(j - 1).ToString()] = childData.Map[j.ToString()];
                        }
                        childData.Map.Remove((count - 1).ToString());
                        if (chatLanguage.ChildMap == null)
                        {
                            chatLanguage.ChildMap = new Dictionary<string, LanguageData>();
                        }
                        if (!chatLanguage.ChildMap.TryGetValue(stringKey, out LanguageData newChildData))
                        {
                            newChildData = new LanguageData
                            {
                                ID = stringKey,
                                Map = new Dictionary<string, string>(),
                                Type = chatLanguage.Type
                            };
                            chatLanguage.ChildMap[stringKey] = newChildData;
                        }
                        newChildData.Map[newChildData.Map.Count.ToString()] = text;

                        UpdateSchoolTalkList();
                    });

                    container["Content"].TextMeshProUGUI.text = text;
                    container["EditBtn"].SetButtonOnClick(delegate
                    {
                        OnSchoolTalkEditBtn(valuePair.Key, key);
                    });
                    container["DeleteBtn"].SetButtonOnClick(delegate
                    {
                        OnDeleteSchoolTalkBtn(valuePair.Key, index);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Removes one text from a gender's child map with the usual downward key shift, then rebuilds
    /// the conditional greeting rows.
    /// </summary>
    public void OnDeleteConditionalGreetingBtn(string childMapKey, int idx)
    {
        LanguageData childData = mEntityInfo.GetChatLanguage(EntityChatType.ConditionalGreeting).ChildMap[childMapKey];
        if (childData != null)
        {
            int count = childData.Map.Count;
            childData.Map.Remove(idx.ToString());

            for (int i = idx + 1; i < count; i++)
            {
                childData.Map[(i - 1).ToString()] = childData.Map[i.ToString()];
            }
            childData.Map.Remove((count - 1).ToString());
        }

        UpdateConditionalGreetingList();
    }

    /// <summary>
    /// Same insertion rule as OnAddConditionalTalkBtnClick: make sure child map 0 exists, then add
    /// a placeholder under the smallest free key of the first child map enumerated.
    /// </summary>
    public void OnAddConditionalGreetingBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.ConditionalGreeting);
            if (chatLanguage.ChildMap == null)
            {
                chatLanguage.ChildMap = new Dictionary<string, LanguageData>();
            }
            if (chatLanguage.ChildMap.Count == 0)
            {
                chatLanguage.ChildMap.Add("0", new LanguageData
                {
                    ID = "0",
                    Map = new Dictionary<string, string>(),
                    Type = chatLanguage.Type
                });
            }
            foreach (KeyValuePair<string, LanguageData> valuePair in chatLanguage.ChildMap)
            {
                for (int i = 0; i < int.MaxValue; i++)
                {
                    if (!valuePair.Value.Map.ContainsKey(i.ToString()))
                    {
                        string key = i.ToString();
                        valuePair.Value.Map.Add(key, "缺省文本");

                        UpdateConditionalGreetingList();
                        break;
                    }
                }
                break;
            }

        }
    }

    public void OnEditConditionalGreetingBtnClick(string childMapKey, string key)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.ConditionalGreeting).ChildMap[childMapKey];
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[key] = value;
            UpdateConditionalGreetingList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[key], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// Same insertion rule as the other conditional lists, applied to the school talk child maps.
    /// </summary>
    public void OnAddSchoolTalkBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.SchoolTalk);
            if (chatLanguage.ChildMap == null)
            {
                chatLanguage.ChildMap = new Dictionary<string, LanguageData>();
            }
            if (chatLanguage.ChildMap.Count == 0)
            {
                chatLanguage.ChildMap.Add("0", new LanguageData
                {
                    ID = "0",
                    Map = new Dictionary<string, string>(),
                    Type = chatLanguage.Type
                });
            }
            foreach (KeyValuePair<string, LanguageData> valuePair in chatLanguage.ChildMap)
            {
                for (int i = 0; i < int.MaxValue; i++)
                {
                    if (!valuePair.Value.Map.ContainsKey(i.ToString()))
                    {
                        string key = i.ToString();

                        valuePair.Value.Map.Add(key, "缺省文本");
                        UpdateSchoolTalkList();
                        break;
                    }
                }
                break;
            }

        }
    }

    /// <summary>
    /// Same layout as the greeting list, for EntityChatType.RandomTalk texts.
    /// </summary>
    public void UpdateRandomTalkList()
    {
        mRandomTalkList.Clear();

        LanguageData chatLanguage = mEntityInfo.GetChatLanguage(EntityChatType.RandomTalk);
        if (chatLanguage != null)
        {
            for (int i = 0; i < chatLanguage.Map.Count; i++)
            {
                int index = i;
                Transform item = mRandomTalkList.InstantiateItem();
                TransformContainer container = mContainer[item];
                container["Content"].TextMeshProUGUI.text = chatLanguage.GetText(i.ToString());
                container["EditBtn"].SetButtonOnClick(delegate
                {
                    OnEditRandomTalkBtnClick(index);
                });
                container["DeleteBtn"].SetButtonOnClick(delegate
                {
                    OnDeleteRandomTalkBtn(index);
                });
            }
        }
    }

    /// <summary>
    /// Removes the text through RemoveChatText, then rebuilds so each row's captured index matches
    /// its key again.
    /// </summary>
    public void OnDeleteRandomTalkBtn(int index)
    {
        //注意key是从0开始的
        mEntityInfo.RemoveChatText(EntityChatType.RandomTalk, index);

        UpdateRandomTalkList();
    }

    /// <summary>
    /// Appends a placeholder random text under key Map.Count, then rebuilds the rows.
    /// </summary>
    public void OnAddRandomTalkBtnClick()
    {
        if (mEntityInfo != null)
        {
            LanguageData chatLanguage = mEntityInfo.AddChatLanguage(EntityChatType.RandomTalk);
            string key = chatLanguage.Map.Count.ToString();
            chatLanguage.Map.Add(key, "缺省文本");

            UpdateRandomTalkList();
        }
    }

    public void OnEditRandomTalkBtnClick(int index)
    {
        LanguageData chatLangData = mEntityInfo.GetChatLanguage(EntityChatType.RandomTalk);
        Action<string> action = delegate (string value)
        {
            chatLangData.Map[index.ToString()] = value;
            UpdateRandomTalkList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(chatLangData.Map[index.ToString()], action, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    //时间表
    public void UpdateTimeTableList()
    {
        // Rebuilds one row per TimeTable. Date, reset and hour handlers write straight into the
        // captured TimeTable, while duration, probability and delete go through the row index.
        mTimeTableList.Clear();

        if (mEntityInfo.TimeTableList != null)
        {
            for (int i = 0; i < mEntityInfo.TimeTableList.Count; i++)
            {
                int index = i;
                TimeTable timeTable = mEntityInfo.TimeTableList[i];

                Transform item = mTimeTableList.InstantiateItem();
                TransformContainer container = mContainer[item];
                container["Years"]["InputField"].InputField.SetTextWithoutNotify(timeTable.DateTime.Years.ToString());
                container["Months"]["Dropdown"].Dropdown.SetValueWithoutNotify(timeTable.DateTime.Months);
                container["Days"]["Dropdown"].Dropdown.SetValueWithoutNotify(timeTable.DateTime.Days);
                // The hours dropdown has slots 0 to 11, each covering two hours, with slot 0
                // starting at hour 23. The slot is (Hours + 1) % 24 / 2, so hours 23 and 0 map to
                // slot 0, hours 1 and 2 to slot 1, and hour 12 to slot 6.
                container["Hours"]["Dropdown"].Dropdown.SetValueWithoutNotify((timeTable.DateTime.Hours + 1) % 24 / 2);
                container["Quarters"]["Dropdown"].Dropdown.SetValueWithoutNotify(timeTable.DateTime.Quarters);

                container["Duration"]["InputField"].InputField.SetTextWithoutNotify(timeTable.Duration.ToString());
                container["Probability"]["InputField"].InputField.SetTextWithoutNotify(timeTable.Probability.ToString());
                container["ResetToggle"].Toggle.SetIsOnWithoutNotify(timeTable.Reset);

                // A negative year becomes 0, and an unparseable entry also stores 0 because
                // TryParse sets result to 0 on failure; in both cases the field is reset to show
                // 0.
                container["Years"]["InputField"].SetInputFieldOnEndEdit(delegate (string value)
                {
                    if (int.TryParse(value, out int result))
                    {
                        if (result < 0)
                        {
                            result = 0;
                            container["Years"]["InputField"].InputField.text = "0";
                        }
                        timeTable.DateTime.Years = result;
                    }
                    else
                    {
                        timeTable.DateTime.Years = result;
                        container["Years"]["InputField"].InputField.text = "0";
                    }
                });
                container["Months"]["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                {
                    timeTable.DateTime.Months = value;
                });
                container["Days"]["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                {
                    timeTable.DateTime.Days = value;
                });
                container["Quarters"]["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                {
                    timeTable.DateTime.Quarters = value;
                });
                container["Hours"]["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                {
                    // Reverses the slot formula: a slot becomes hour (value * 2 + 23) % 24, so
                    // slot 0 gives 23, slot 1 gives 1 and slot 6 gives 11. When Quarters is 4 or
                    // more, one hour is added to pick the slot's second hour, so slot 1 gives 2.
                    int hours = (value * 2 + 23) % 24;
                    timeTable.DateTime.Hours = timeTable.DateTime.Quarters < 4 ? hours : hours + 1;
                });
                container["DeleteBtn"].SetButtonOnClick(delegate
                {
                    OnDeleteTimeBtnClick(index);
                });
                container["Duration"]["InputField"].SetInputFieldOnEndEdit(delegate (string content)
                {
                    OnDurationEndEdit(index, content);
                });
                container["Probability"]["InputField"].SetInputFieldOnEndEdit(delegate (string content)
                {
                    OnProbabilityEndEdit(index, content);
                });
                container["ResetToggle"].SetToggleOnValueChanged(delegate (bool isOn)
                {
                    timeTable.Reset = isOn;
                });
            }
        }

        // The appear and disappear descriptions belong to this section too and are read from the
        // entity's language data on every rebuild.
        string appearDesc = mEntityInfo.GetLanguageData().GetText("AppearDesc");
        mContainer["AppearDesc"].InputField.text = appearDesc;

        string disappearDesc = mEntityInfo.GetLanguageData().GetText("DisappearDesc");
        mContainer["DisappearDesc"].InputField.text = disappearDesc;
    }

    /// <summary>
    /// An empty entry becomes 1 and values below 1 are clamped to 1. The stored value is written
    /// back to the row found by index, so typing -5 shows 1.
    /// </summary>
    public void OnDurationEndEdit(int index, string content)
    {
        if (content.Length == 0)
        {
            content = "1";
        }
        int val = int.Parse(content);
        if (val < 1)
        {
            val = 1;
        }
        mEntityInfo.TimeTableList[index].Duration = val;
        TransformContainer container = mContainer[mTimeTableList.GetItem(index)];
        container["Duration"]["InputField"].InputField.text = val.ToString();
    }

    /// <summary>
    /// Clamped to the range 1 to 100, with an empty entry counting as 1: typing 150 stores 100 and
    /// typing 0 stores 1.
    /// </summary>
    public void OnProbabilityEndEdit(int index, string content)
    {
        if (content.Length == 0)
        {
            content = "1";
        }
        int val = int.Parse(content);
        if (val < 1)
        {
            val = 1;
        }
        else if (val > 100)
        {
            val = 100;
        }
        mEntityInfo.TimeTableList[index].Probability = val;
        TransformContainer container = mContainer[mTimeTableList.GetItem(index)];
        container["Probability"]["InputField"].InputField.text = val.ToString();
    }

    /// <summary>
    /// Removes the entry at the row's index and sets the list to null once it is empty, then
    /// rebuilds the rows.
    /// </summary>
    public void OnDeleteTimeBtnClick(int index)
    {
        mEntityInfo.TimeTableList.RemoveAt(index);
        if (mEntityInfo.TimeTableList.Count == 0)
        {
            mEntityInfo.TimeTableList = null;
        }

        UpdateTimeTableList();
    }

    public void OnAddTimeTableBtnClick()
    {
        if (mEntityInfo != null)
        {
            // New entries start at year 0, month 0, day 0, hour 23 and quarter 0, which appears as
            // slot 0 in the hours dropdown. They last 1 with probability 100, and the list is
            // created on first use.
            TimeTable timeTable = new TimeTable
            {
                DateTime = new GameDateTime()
                {
                    Years = 0,
                    Months = 0,
                    Days = 0,
                    Hours = 23,
                    Quarters = 0
                },
                Duration = 1,
                Probability = 100
            };
            if (mEntityInfo.TimeTableList == null)
            {
                mEntityInfo.TimeTableList = new List<TimeTable>();
            }
            mEntityInfo.TimeTableList.Add(timeTable);

            UpdateTimeTableList();
        }
    }

    /// <summary>
    /// Edits the appear description in the entity's language data and mirrors the confirmed value
    /// into the section's input field.
    /// </summary>
    public void OnEditAppearDescBtnClick()
    {
        if (mEntityInfo != null)
        {
            Action<string> confirmCallback = delegate (string value)
            {
                mEntityInfo.GetLanguageData().Map["AppearDesc"] = value;
                mContainer["AppearDesc"].InputField.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetLanguageData().GetText("AppearDesc"), confirmCallback, lineType: TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    public void OnEditDisappearDescBtnClick()
    {
        if (mEntityInfo != null)
        {
            Action<string> confirmCallback = delegate (string value)
            {
                mEntityInfo.GetLanguageData().Map["DisappearDesc"] = value;
                mContainer["DisappearDesc"].InputField.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mEntityInfo.GetLanguageData().GetText("DisappearDesc"), confirmCallback, lineType: TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Clears the text through SetText rather than removing the key, and empties the field.
    /// </summary>
    public void OnClearAppearDescBtnClick()
    {
        if (mEntityInfo != null)
        {
            mEntityInfo.GetLanguageData().SetText("AppearDesc", string.Empty);
            mContainer["AppearDesc"].InputField.text = string.Empty;
        }
    }

    public void OnClearDisappearDescBtnClick()
    {
        if (mEntityInfo != null)
        {
            mEntityInfo.GetLanguageData().SetText("DisappearDesc", string.Empty);
            mContainer["DisappearDesc"].InputField.text = string.Empty;
        }
    }

    //背包物品创建
    public void OnAddItemBtnClick()
    {
        // Appends an empty item pool, creating ItemPools on first use, then rebuilds the backpack
        // rows.
        if (mEntityInfo != null)
        {
            if (mEntityInfo.ItemPools == null)
            {
                mEntityInfo.ItemPools = new List<ItemPool>();
            }
            mEntityInfo.ItemPools.Add(new ItemPool
            {
                ItemList = new List<RandomItem>()
            });

            UpdateBackpackList();
        }
    }

    //粘贴物品列表
    public void OnPasteListBtnClick()
    {
        // Appends a fresh CloneObject result of the single-pool clipboard and leaves existing
        // pools in place. Nothing happens until a pool has been copied.
        if (mEntityInfo != null && CopiedItemPool != null)
        {
            if (mEntityInfo.ItemPools == null)
            {
                mEntityInfo.ItemPools = new List<ItemPool>();
            }
            mEntityInfo.ItemPools.Add(CopiedItemPool.CloneObject(true));

            UpdateBackpackList();
        }
    }

    /// <summary>
    /// Replaces the backpack clipboard with clones of every pool of the current entity. With no
    /// entity or no pools the clipboard ends up empty, and later backpack pastes are ignored.
    /// </summary>
    public void OnCopyBackpackBtn()
    {
        CopiedItemPools.Clear();
        if (mEntityInfo != null && mEntityInfo.ItemPools != null)
        {
            foreach (ItemPool itemPool in mEntityInfo.ItemPools)
            {
                CopiedItemPools.Add(itemPool.CloneObject(true));
            }
        }
    }

    /// <summary>
    /// Replaces all pools of the entity with new clones of the clipboard's pools, so the same
    /// clipboard can be pasted again. An empty clipboard leaves the backpack untouched.
    /// </summary>
    public void OnPasteBackpackBtn()
    {
        if (mEntityInfo != null && CopiedItemPools.Count > 0)
        {
            if (mEntityInfo.ItemPools == null)
            {
                mEntityInfo.ItemPools = new List<ItemPool>();
            }
            mEntityInfo.ItemPools.Clear();
            foreach (ItemPool copiedItemPool in CopiedItemPools)
            {
                mEntityInfo.ItemPools.Add(copiedItemPool.CloneObject(true));
            }

            UpdateBackpackList();
        }
    }

    /// <summary>
    /// Builds one row per item pool, labelled from 1 upward. Each row's handlers capture that
    /// ItemPool and its container, so edits inside a pool refresh only the row's item list through
    /// UpdatePoolItemList, while removing a pool rebuilds the whole backpack.
    /// </summary>
    public void UpdateBackpackList()
    {
        mBackpackList.Clear();

        if (mEntityInfo.ItemPools != null)
        {
            int idx = 0;
            foreach (ItemPool itemPool in mEntityInfo.ItemPools)
            {
                idx++;
                Transform item = mBackpackList.InstantiateItem();
                TransformContainer container = mContainer[item];
                container["ListName"].Text.text = "物品列表" + idx.ToString();

                container["Dropdown"].Dropdown.SetValueWithoutNotify(itemPool.PoolType);
                // Switching to type 0 sets every item's probability to 1. Switching to any other
                // type splits 1 evenly only when the pool holds more than one item, so four items
                // get 0.25 each; a single item keeps its probability.
                container["Dropdown"].SetDropdownOnValueChanged(delegate (int value)
                {
                    itemPool.PoolType = value;
                    if (value == 0)
                    {
                        foreach (RandomItem randomItem in itemPool.ItemList)
                        {
                            randomItem.Probability = 1f;
                        }
                        UpdatePoolItemList(container, itemPool);
                    }
                    else
                    {
                        if (itemPool.ItemList.Count > 1)
                        {
                            //平均分配百分比
                            float probability = 1f / itemPool.ItemList.Count;
                            foreach (RandomItem randomItem in itemPool.ItemList)
                            {
                                randomItem.Probability = probability;
                            }
                            UpdatePoolItemList(container, itemPool);
                        }
                    }
                });
                container["AddItemBtn"].SetButtonOnClick(delegate
                {
                    Action<List<string>> action = delegate (List<string> itemInfoIDList)
                    {
                        // For pool type 1, new items share what is left of 1 after the existing
                        // probabilities: with 0.5 already used and two items added, each gets
                        // 0.25. When the existing sum is 1 or more, new items get 0. For other
                        // pool types they get 1.
                        float val = 1f;
                        if (itemPool.PoolType == 1)
                        {
                            float restPro = 0;
                            //剩余概率
                            foreach (RandomItem randomItem in itemPool.ItemList)
                            {
                                restPro += randomItem.Probability;
                            }
                            if (restPro < 1f)
                            {
                                val = (1f - restPro) / itemInfoIDList.Count;
                            }
                            else
                            {
                                val = 0;
                            }
                        }

                        foreach (string ID in itemInfoIDList)
                        {
                            RandomItem randomItem = new RandomItem
                            {
                                InfoID = ID,
                                MinAmount = 1,
                                MaxAmount = 1,
                                Probability = val
                            };
                            itemPool.ItemList.Add(randomItem);
                        }
                        UpdatePoolItemList(container, itemPool);
                    };
                    // The item info list is borrowed from ListPool, filled with
                    // GetItemInfoListByType(-1, ...), and passed to the selection panel together
                    // with int.MaxValue and the callback above.
                    using (ListPool<ItemInfo>.Block(out List<ItemInfo> ItemInfos))
                    {
                        ItemModel.Instance.GetItemInfoListByType(-1, ItemInfos);
                        UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, ItemInfos, int.MaxValue, action);
                    }
                });

                // The drop-on-death toggle exists only for characters. Its handler is bound before
                // its state is set without notification, so loading the state never writes back to
                // the pool.
                if (mEntityInfo.Type == MapEntityType.Character)
                {
                    container["Toggle"].Active = true;
                    container["Toggle"].SetToggleOnValueChanged(delegate (bool isOn)
                    {
                        itemPool.CreateWhenDie = isOn;
                    });
                    container["Toggle"].Toggle.SetIsOnWithoutNotify(itemPool.CreateWhenDie);
                }
                else
                {
                    container["Toggle"].Active = false;
                }

                // Stores a clone of this pool in the single-pool clipboard, replacing any earlier
                // copy.
                container["CopyListBtn"].SetButtonOnClick(delegate
                {
                    CopiedItemPool = itemPool.CloneObject(true);
                });
                container["RemoveItemPoolBtn"].SetButtonOnClick(delegate
                {
                    if (mEntityInfo.ItemPools.Count == 0)
                    {
                        mEntityInfo.ItemPools = null;
                    }
                    else
                    {
                        mEntityInfo.ItemPools.Remove(itemPool);
                    }

                    UpdateBackpackList();
                });

                UpdatePoolItemList(container, itemPool);
            }
        }
    }

    /// <summary>
    /// Re-initialises the row's nested item list and rebuilds one entry per RandomItem. An entry
    /// whose InfoID ItemModel does not know shows an empty label but keeps its buttons.
    /// </summary>
    private void UpdatePoolItemList(TransformContainer container, ItemPool itemPool)
    {
        ItemList listItemList = container["ItemList"].ItemList;
        listItemList.Init();

        for (int i = 0; i < itemPool.ItemList.Count; i++)
        {
            int index = i;
            RandomItem randomItem = itemPool.ItemList[i];
            Transform transform = listItemList.InstantiateItem();
            TransformContainer tempContainer = container[transform];
            if (ItemModel.Instance.TryGetItemInfo(randomItem.InfoID, out ItemInfo itemInfo))
            {
                //显示百分比（向上取整到千分位）
                float showPro = Mathf.CeilToInt(randomItem.Probability * 1000f) / 10f;
                tempContainer["ItemBtn"]["Text"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}% - {1} [{2}~{3}]", showPro.ToString(),
                                                                                                        itemInfo.GetText("Name"),
                                                                                                        randomItem.MinAmount,
                                                                                                        randomItem.MaxAmount);
            }
            else
            {
                tempContainer["ItemBtn"]["Text"].Text.text = string.Empty;
            }

            // Removes the item at the index captured during this build; the rebuild that follows
            // captures fresh indices for the remaining entries.
            tempContainer["RemoveBtn"].SetButtonOnClick(delegate
            {
                itemPool.ItemList.RemoveAt(index);
                UpdatePoolItemList(container, itemPool);
            });
            tempContainer["ItemBtn"].SetButtonOnClick(delegate
            {
                OnBackpackItemBtn(container, itemPool, index);
            });
        }
    }

    /// <summary>
    /// Opens the random item editor on one item. The callback runs after editing and, for pool type
    /// 1 with more than one item, adjusts the other items before refreshing the row.
    /// </summary>
    public void OnBackpackItemBtn(TransformContainer container, ItemPool itemPool, int index)
    {
        Action afterCallback = delegate
        {
            if (itemPool.ItemList.Count > 1)
            {
                if (itemPool.PoolType == 1)
                {
                    //比例分配
                    if (Mathf.Approximately(itemPool.ItemList[index].Probability, 1f))
                    {
                        // When the edited item's probability is about 1, every other item in the
                        // pool is set to 0.
                        for (int i = 0; i < itemPool.ItemList.Count; i++)
                        {
                            if (i != index)
                            {
                                itemPool.ItemList[i].Probability = 0f;
                            }
                        }
                    }
                    else
                    {
                        //存在概率大于1则其他项按比例加减至1
                        float sum = 0f;
                        foreach (RandomItem randomItem in itemPool.ItemList)
                        {
                            sum += randomItem.Probability;
                        }
                        // Otherwise, when the total exceeds 1, the other items are scaled by (1 -
                        // edited) / (sum - edited) so the total returns to 1. With items at 0.8
                        // (just edited), 0.3 and 0.2, the sum is 1.3, the others sum to 0.5, and
                        // the factor 0.2 / 0.5 = 0.4 gives 0.12 and 0.08. A total of 1 or less is
                        // left as it is.
                        if (sum > 1)
                        {
                            float preSum = sum - itemPool.ItemList[index].Probability;
                            float newProbability = 1 - itemPool.ItemList[index].Probability;
                            float ProbabilityCoefficient = newProbability / preSum;
                            for (int i = 0; i < itemPool.ItemList.Count; i++)
                            {
                                if (i != index)
                                {
                                    itemPool.ItemList[i].Probability *= ProbabilityCoefficient;
                                }
                            }
                        }
                    }
                }
            }
            UpdatePoolItemList(container, itemPool);
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomItem, itemPool.ItemList[index], afterCallback);
    }
}

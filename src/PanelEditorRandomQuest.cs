/*
 * Runs the random-quest editor panel: a catalog tree of quests, an info pane with item, faction,
 * entity, map-region and trigger tabs, and a stage pane. Selecting a tree leaf loads a
 * RandomQuestInfo from RandomQuestModel into mCurQuest. UpdateCurQuestInfo then refills every
 * widget without notify and rebuilds the open tab and the stage list. Widget handlers write edits
 * straight into mCurQuest, the selected sub-object of each tab, or the quest's language data. The
 * data goes back to the model on the save button, and a new quest is saved once when it is
 * created. Entities, factions, items, map regions, triggers and stages refer to one another by
 * list index, so every delete, move or swap rewrites those indices, and Init attaches every
 * listener that the later methods rely on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIWidgets;
using Custom;
using System.Collections.Generic;
using System;
using Custom.Distribution;
using ExcelDataReader;

/// <summary>
/// Editor panel driven by the PanelBase lifecycle. Init wires every widget once, Show picks the mod
/// and fills the catalog, Hide empties the lists, and UnInit hands back pooled lists and removes
/// event listeners. Between these calls all state lives in the fields below and in the quest
/// objects they point at.
/// </summary>
public class PanelEditorRandomQuest : PanelBase
{
    /// <summary>
    /// Host of the top toolbar. Init gives it the cancel callback and then creates the new,
    /// duplicate, save, delete and group-editing buttons on it.
    /// </summary>
    public EditorPanel EditorPanel;
    /// <summary>
    /// Rows for the selected stage's trace entity or trace position indices. The same list serves
    /// both, and UpdateTraceEntityList decides which of the two it shows.
    /// </summary>
    public ItemList TraceEntityList;
    /// <summary>
    /// Rows for the selected stage's DynamicTriggerList. UpdateStageTriggerList rebuilds them in
    /// full whenever that list or the quest's trigger list changes.
    /// </summary>
    public ItemList RegisterDynamicTriggerList;
    public ItemList EntityPropertyList;

    //任务数据列表
    [SerializeField]
    private DynamicItemList m_RandomItemList;
    /// <summary>
    /// Dynamic list bound to mCurQuest.AllianceList. Its rows are reused for different indices, so
    /// the row handlers look up their data and index from the row transform each time they fire
    /// instead of capturing them.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_RandomAllianceList;
    /// <summary>
    /// Dynamic list bound to mCurQuest.EntityInfoList. Its drag handles reorder entities through
    /// SwapEntityInfo on the quest.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_RandomEntityList;
    /// <summary>
    /// Dynamic list whose data are only the string keys of one weight map of the selected entity.
    /// The weight itself is read from the map each time a row is drawn.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_EntityWeightItemList;
    /// <summary>
    /// Dynamic list bound to mCurQuest.MapRegionList. Row order is the index that entities and
    /// items store, so drags and deletes remap those references.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_MapRegionItemList;
    /// <summary>
    /// Dynamic list bound to the selected region's MapRegionWeightList. Binding a null list empties
    /// it.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_MapRegionWeightItemList;
    /// <summary>
    /// Holds one toggle per RandomQuestAttribute value, built once in Init. Row i always matches
    /// the i-th value of Enum.GetValues, which UpdateCurQuestInfo relies on when it reads the rows
    /// back.
    /// </summary>
    [SerializeField]
    private ItemList m_AttributeItemList;
    /// <summary>
    /// Plain list rebuilt from scratch by UpdateRandomItemInfo, one row per entry in the selected
    /// item's WeightItemMap.
    /// </summary>
    [SerializeField]
    private ItemList m_ItemWeightItemList;
    /// <summary>
    /// Plain list rebuilt from scratch by UpdateRandomAllianceInfo, one row per entry in the
    /// selected faction's AllianceWeightMap.
    /// </summary>
    [SerializeField]
    private ItemList m_AllianceWeightItemList;
    /// <summary>
    /// Dynamic list bound to mCurQuest.TriggerList. Its row index is the trigger index that
    /// quest-level and stage-level trigger references store.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_TriggerItemList;
    /// <summary>
    /// Plain list of the selected stage's messages, rebuilt by UpdateMessageList. Each message row
    /// holds its own nested list of weighted texts.
    /// </summary>
    [SerializeField]
    private ItemList m_StageMessageList;
    /// <summary>
    /// Dynamic list bound to the selected stage's DialogOptionList. It is shown when the stage
    /// content type is 1.
    /// </summary>
    [SerializeField]
    private DynamicItemList m_StageDialogOptionList;

    //信息界面信息标签切换
    [Space]
    [SerializeField]
    private Toggle m_ItemTabToggle;
    /// <summary>
    /// The five tab toggles choose which info tab is visible. Only the toggle that turns on
    /// rebuilds its tab, and UpdateCurQuestInfo replays the one that is on when another quest is
    /// loaded.
    /// </summary>
    [SerializeField]
    private Toggle m_AllianceTabToggle;
    [SerializeField]
    private Toggle m_EntityTabToggle;
    [SerializeField]
    private Toggle m_MapRegionTabToggle;
    [SerializeField]
    private Toggle m_TriggerTabToggle;
    /// <summary>
    /// The entity options below are written to m_SelectedEntity only while an entity is selected.
    /// UpdateSelectedEntityInfo loads them when the selection changes.
    /// </summary>
    [SerializeField]
    private Toggle m_ShowAskPosForEntityToggle;
    [SerializeField]
    private Toggle m_ShowQuestMarkForEntityToggle;
    /// <summary>
    /// Besides storing MoveOnCreate, this toggle shows or hides the move-position dropdown through
    /// UpdateEntityMovePositionDropdown.
    /// </summary>
    [SerializeField]
    private Toggle m_MoveOnCreateToggle;
    [SerializeField]
    private Toggle m_ReturnOnEndToggle;
    [SerializeField]
    private Toggle m_ForbidMoveToggle;
    [SerializeField]
    private Toggle m_MapRegionTraceToggle;

    //任务目录
    [Space]
    [SerializeField]
    private TreeViewCustom m_CatalogTree;
    /// <summary>
    /// Backing data for m_CatalogTree. UpdateCatalogList fills it with random-quest entries and
    /// Hide clears it.
    /// </summary>
    [SerializeField]
    private TreeViewCustomData m_TreeViewData;

    //任务信息界面
    [SerializeField]
    private CanvasGroup m_InfoCanvas;
    /// <summary>
    /// The info and stage canvases are shown together when a quest leaf is selected and hidden
    /// together when a catalog node is selected.
    /// </summary>
    [SerializeField]
    private CanvasGroup m_StageCanvas;

    //随机任务信息
    [Space]
    [SerializeField]
    private TMP_InputField m_IDInput;
    /// <summary>
    /// Catalog name of the quest. Applying an edit moves the selected tree node under the catalog
    /// node for the new name.
    /// </summary>
    [SerializeField]
    private TMP_InputField m_CatalogInput;
    [SerializeField]
    private TMP_InputField m_NameInput;
    /// <summary>
    /// Quest weight, kept at 0 or more by OnQuestWeightEndEdit.
    /// </summary>
    [SerializeField]
    private TMP_InputField m_WeightInput;
    /// <summary>
    /// Minimum and maximum duration. Each end-edit handler moves the other bound when needed, so
    /// DurationMin never ends up above DurationMax.
    /// </summary>
    [SerializeField]
    private TMP_InputField m_MinDurationInput;
    [SerializeField]
    private TMP_InputField m_MaxDurationInput;
    [SerializeField]
    private TMP_InputField m_RandomAllianceNameInput;
    [SerializeField]
    private TMP_InputField m_RandomItemNameInput;
    [SerializeField]
    private TMP_InputField m_RandomEntityNameInput;
    [SerializeField]
    private TMP_InputField m_AllianceRelationMinInput;
    [SerializeField]
    private TMP_InputField m_AllianceRelationMaxInput;
    [SerializeField]
    private TMP_InputField m_AllianceMoralMinInput;
    [SerializeField]
    private TMP_InputField m_AllianceMoralMaxInput;
    /// <summary>
    /// Context argument index, shown only for ContextArg entities and kept at 0 or more by
    /// OnContextArgIdxEndEdit.
    /// </summary>
    [SerializeField]
    private TMP_InputField m_ContextArgIdxInput;
    [SerializeField]
    private TMP_InputField m_TeamIdInput;
    /// <summary>
    /// Alliance generation bounds for family entities. Both are kept inside 0..8, and the minimum
    /// never ends up above the maximum.
    /// </summary>
    [SerializeField]
    private TMP_InputField m_AllianceMinGenInput;
    [SerializeField]
    private TMP_InputField m_AllianceMaxGenInput;
    [SerializeField]
    private TMP_InputField m_MapRegionNameInput;
    /// <summary>
    /// Fixed dungeon room index. UpdateDungeonRoomIdxInput makes it editable only while
    /// DungeonRegionIdx is 0 or more.
    /// </summary>
    [SerializeField]
    private TMP_InputField m_DungeonRoomIdxInput;
    [Space]
    [SerializeField]
    private Button m_AskDescBtn;
    /// <summary>
    /// Each of the four text buttons opens a string editor for one language entry of the quest, and
    /// each carries a tooltip that shows the current text.
    /// </summary>
    [SerializeField]
    private Button m_GenDescBtn;
    [SerializeField]
    private Button m_TraceTitleBtn;
    [SerializeField]
    private Button m_TraceDescBtn;

    /// <summary>
    /// Shows the dungeon map name, with edit and clear actions that set mCurQuest.DungeonMap.
    /// </summary>
    [SerializeField]
    private InfoButtonUI m_DungeonBtn;
    [Space]
    [SerializeField]
    private TMP_Dropdown m_GroupDropdown;
    /// <summary>
    /// Condition and generate trigger choices. Both keep a none row at 0, so the stored trigger
    /// index is always the row minus one.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_QuestConditionDropdown;
    [SerializeField]
    private TMP_Dropdown m_QuestActionDropdown;
    [SerializeField]
    private TMP_Dropdown m_EntityAllianceDropdown;
    /// <summary>
    /// Placement dropdowns for the selected random item. Row i is entity i or map region i, and the
    /// row index is stored on the item as is.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_ItemPlaceEntityDropdown;
    /// <summary>
    /// Reassigned in Init from the container entry named ItemPlaceTypeDropdown, so the serialized
    /// reference is replaced by that one.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_ItemPlaceTypeDropdown;
    /// <summary>
    /// The chosen row index is stored as the entity's GenderFlag as is.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_EntityGenderDropdown;
    [SerializeField]
    private TMP_Dropdown m_EntityTypeDropdown;
    /// <summary>
    /// Row i is map region i of the current quest, rebuilt by UpdateEntityPositionDropdown.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_EntityPositionDropdown;
    [SerializeField]
    private TMP_Dropdown m_ItemPositionDropdown;
    /// <summary>
    /// Move target for entities that move on creation. It is hidden unless MoveOnCreate is set.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_EntityMovePositionDropdown;
    /// <summary>
    /// The row index is the RandomQuestMapRegionType value and also the tab shown under
    /// MapRegionInfoRoot.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_MapRegionTypeDropdown;
    [SerializeField]
    private TMP_Dropdown m_MapRegionEntityDropdown;
    /// <summary>
    /// The row index is cast to Dungeon.TileType, counting from Entry.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_DungeonRoomTypeDropdown;

    /// <summary>
    /// Quest being edited, or null while a catalog node is selected. Handlers write straight into
    /// this object, and several of them read it without a check because their widgets are hidden
    /// while it is null.
    /// </summary>
    private RandomQuestInfo mCurQuest = null;
    private List<string> mQuestInfoList;
    private List<int> OptionalPropertyList;
    //---------------------------------------
    private List<int> GroupIdList;
    /// <summary>
    /// Interaction types offered in the stage type dropdown, in row order. Dialog is left out, so
    /// rows and enum values differ and this list converts between them in both directions.
    /// </summary>
    private List<RandomQuestInteractionType> AvailableInteractionList;
    /// <summary>
    /// ID of mCurQuest. Several handlers treat a non-empty value as meaning a quest is loaded, and
    /// OnEndEditID keeps it equal to the new ID after a rename.
    /// </summary>
    private string mCurQuestID;

    /// <summary>
    /// Selected entity of the entity tab. It is cleared when another quest is selected, and
    /// UpdateRandomEntityList then picks the first entity.
    /// </summary>
    private RandomQuestEntityInfo m_SelectedEntity;
    /// <summary>
    /// Separate clipboards for the two entity weight maps. Copy stores deep clones, so later edits
    /// of the source do not change what is pasted.
    /// </summary>
    private Dictionary<string, int> mEntityInfoWeightClipBoard; 
    private Dictionary<string, int> mEntityDataWeightClipboard;

    /// <summary>
    /// Selected faction of the faction tab, with its own weight clipboard below.
    /// </summary>
    private RandomQuestAllianceInfo m_SelectedAlliance = null;
    private Dictionary<string, int> mAllianceClipBoard = null;

    /// <summary>
    /// Selected random item and the clipboard used by the item weight copy and paste buttons.
    /// </summary>
    private RandomQuestItemInfo m_SelectedRandomItem;
    private Dictionary<string, RandomQuestItemWeightItem> mItemClipBoard = null;

    /// <summary>
    /// Selected map region and the clipboard for its weight list.
    /// </summary>
    private RandomQuestMapRegion m_SelectedMapRegion = null;
    private List<MapRegion> mMapRegionClipboard = null;

    /// <summary>
    /// Stage rows, their toggle group and the selected stage. UpdateStageItemList rebuilds the rows
    /// and UpdateCurStage fills the stage pane from m_SelectedStage.
    /// </summary>
    private ToggleGroup mStageToggleGroup;
    private ItemList mStageItemList;
    private RandomQuestStage m_SelectedStage;
    /// <summary>
    /// Mod id given to Show, where 0 means base-game data. New and duplicated quests are created
    /// under it, and OnSaveBtn chooses what to save by it.
    /// </summary>
    private ulong mModID;

    /// <summary>
    /// Runs once per panel instance. It builds dropdown options, attribute toggles and list
    /// callbacks and attaches every listener; the update methods called later assume all of these
    /// are in place.
    /// </summary>
    public override void Init(params object[] args)
    {
        // Created here because InitStageUIComponents, called further down, adds to it.
        AvailableInteractionList = new List<RandomQuestInteractionType>();
        EditorPanel.Init(OnCancel);
        // Of the toolbar actions, new, save and group editing work with no quest loaded; duplicate
        // and delete return at once when mCurQuest is null.
        EditorPanel.CreateButton("新建", OnNewBtn);
        EditorPanel.CreateButton("复制", OnDuplicateBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteBtn);
        EditorPanel.CreateButton("编辑分组", OnEditGroupBtn);

        // The pooled lists taken here are handed back in UnInit, so they live from Init to UnInit.
        OptionalPropertyList = ListPool<int>.Get();
        GroupIdList = ListPool<int>.Get();
        mQuestInfoList = ListPool<string>.Get();

        // Both lists are initialised here, before the stage pane instantiates any row in them.
        TraceEntityList.Init();
        RegisterDynamicTriggerList.Init();

        // The handler reads mCurQuest without a null check, so it relies on the catalog field
        // being reachable only while a quest is loaded.
        m_CatalogInput.onEndEdit.AddListener(delegate (string value)
        {
            // A cancelled edit still raises onEndEdit. Clearing CanCancel stops the same Escape
            // press from also closing the panel. Every input field in this panel does the same.
            if (m_CatalogInput.wasCanceled)
                GameTempValue.CanCancel = false;

            // Catalog edits are applied only when the quest belongs to the mod now being edited,
            // the text is non-empty, and it differs from the current catalog. Otherwise the field
            // only loses focus.
            if (mCurQuest.ModID == ModManager.CurModID && value.Length > 0 && mCurQuest.Catalog != value)
            {
                mCurQuest.Catalog = value;
                // The tree node is moved rather than rebuilt so that it stays selected.
                // BeginUpdate and EndUpdate batch the remove and add into one redraw.
                m_CatalogTree.Nodes.BeginUpdate();
                // The selected node is the quest leaf, and its parent is the catalog node it
                // currently sits under.
                var selectedNode = m_CatalogTree.SelectedNode;
                var oldCatalog = m_CatalogTree.SelectedNode.Parent;
                // Removing and then re-adding moves the same node object, so its item and its
                // selection survive the move.
                oldCatalog.Nodes.Remove(selectedNode);
                // The second argument asks for the mod catalog when the quest belongs to a mod.
                // Base and mod quests of the same catalog name then sit under different nodes.
                var newCatalog = m_CatalogTree.FindCatalogNode(value, mCurQuest.ModID != 0);
                // Adding the same node under the catalog node that FindCatalogNode returns
                // completes the move.
                newCatalog.Nodes.Add(selectedNode);
                m_CatalogTree.Nodes.EndUpdate();
            }
        });

        m_CatalogTree.NodeToggle.AddListener(delegate (TreeNode<ITreeViewCustomItem> node)
        {
            // Collapsing an expanded node does not select it. Only the expanding click selects it.
            if (!node.IsExpanded)
            {
                // SelectNode raises NodeSelected, and that handler shows or hides the panes
                // depending on the item of the node.
                m_CatalogTree.SelectNode(node);
            }
        });
        m_CatalogTree.NodeSelected.AddListener(delegate (TreeNode<ITreeViewCustomItem> selectedNode)
        {
            // Only leaf items are quests. Selecting a catalog node hides the info and stage panels
            // and clears the current quest, so any handler that reads mCurQuest assumes a leaf is
            // selected.
            if (selectedNode.Item is TreeViewCustomItem item)
            {
                // Per-quest selections are cleared first. Each list update then picks the first
                // entry of the new quest instead of keeping an object from the previous quest.
                m_SelectedRandomItem = null;
                m_SelectedAlliance = null;
                m_SelectedEntity = null;
                m_SelectedMapRegion = null;

                // The leaf's StringID is the quest ID that the model uses as its key.
                var randomQuestInfo = RandomQuestModel.Instance.GetQuestInfo(item.StringID);
                mCurQuestID = randomQuestInfo.ID;
                mCurQuest = randomQuestInfo;
                // UpdateCurQuestInfo runs after mCurQuest and the cleared selections are set,
                // because it rebuilds the open tab and the stage list from them.
                UpdateCurQuestInfo();

                // Alpha and blocksRaycasts are set together. A visible panel takes input, and a
                // hidden one lets clicks through.
                m_InfoCanvas.alpha = 1f;
                m_InfoCanvas.blocksRaycasts = true;
                m_StageCanvas.alpha = 1f;
                m_StageCanvas.blocksRaycasts = true;
            }
            else
            {
                // With a catalog node selected, both panes are hidden and stop taking input.
                m_InfoCanvas.alpha = 0f;
                m_InfoCanvas.blocksRaycasts = false;
                m_StageCanvas.alpha = 0f;
                m_StageCanvas.blocksRaycasts = false;
                // Clearing both makes the ID-guarded handlers and IsEditable treat the panel as
                // having no quest.
                mCurQuestID = null;
                mCurQuest = null;
            }
        });

        // Builds the stage type dropdown and the stage item and reward toggles. It fills
        // AvailableInteractionList, which was created at the top of Init.
        InitStageUIComponents();

        // Quest-level fields commit when editing ends, not on every keystroke.
        m_IDInput.onEndEdit.AddListener(OnEndEditID);
        m_NameInput.onEndEdit.AddListener(OnEndEditName);
        m_WeightInput.onEndEdit.AddListener(OnQuestWeightEndEdit);
        m_MinDurationInput.onEndEdit.AddListener(OnMinDurationEndEdit);
        m_MaxDurationInput.onEndEdit.AddListener(OnMaxDurationEndEdit);
        // This handler does not check for null. The toggle can only be reached while the info
        // panel is shown, and then a quest is selected.
        mContainer["EnableToggle"].SetToggleOnValueChanged((bool isOn) =>
        {
            mCurQuest.Enable = isOn;
        });

        // Each description button opens its editor on click and gets a tooltip that reads the
        // current text from mCurQuest at the moment it opens.
        m_AskDescBtn.onClick.AddListener(OnAskDescEditBtn);
        // openToolTip is reused for each button. Each InitFixedPositionPanel call receives the
        // delegate the variable holds at that moment, so assigning a new lambda afterwards does
        // not change tooltips set up earlier.
        Func<PanelBase> openToolTip = () =>
        {
            if (mCurQuest != null)
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, mCurQuest.GetAskDesc());
            return null;
        };
        // The tooltip opens a unique ToolTip panel with the ask description, or opens nothing
        // while no quest is loaded.
        mContainer[m_AskDescBtn.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);
        m_GenDescBtn.onClick.AddListener(OnGenDescEditBtn);
        openToolTip = () =>
        {
            if (mCurQuest != null)
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, mCurQuest.GetGenDesc());
            return null;
        };
        mContainer[m_GenDescBtn.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);

        m_TraceTitleBtn.onClick.AddListener(OnTraceTitleEditBtn);
        openToolTip = () =>
        {
            if (mCurQuest != null)
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, mCurQuest.GetTraceTitle());
            return null;
        };
        mContainer[m_TraceTitleBtn.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);

        m_TraceDescBtn.onClick.AddListener(OnTraceDescEditBtn);
        openToolTip = () =>
        {
            if (mCurQuest != null)
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, mCurQuest.GetTraceDesc());
            return null;
        };
        mContainer[m_TraceDescBtn.transform].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);

        m_DungeonBtn.SetOnEditBtn(OnDungeonEditBtn);
        m_DungeonBtn.SetOnClearBtn(OnDungeonClearBtn);

        // The trigger dropdowns start with only their none row. UpdateQuestTriggersDropdowns
        // appends one row per trigger after it.
        m_QuestConditionDropdown.ClearOptions();
        // Option 0 is "无" (none). Trigger dropdown values are the trigger index plus one, so index
        // -1 maps to option 0.
        m_QuestConditionDropdown.options.Add(new TMP_Dropdown.OptionData("无"));
        // Example: choosing row 3 stores ConditionTriggerIdx 2, and row 0 stores -1.
        m_QuestConditionDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (mCurQuest != null)
                //0 为'无'
                mCurQuest.ConditionTriggerIdx = value - 1;
        });
        m_QuestActionDropdown.ClearOptions();
        m_QuestActionDropdown.options.Add(new TMP_Dropdown.OptionData("无"));
        // Same rule as the condition dropdown: row r stores GenerateTriggerIdx r-1.
        m_QuestActionDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (mCurQuest != null)
                //0 为'无'
                mCurQuest.GenerateTriggerIdx = value - 1;
        });
        m_GroupDropdown.ClearOptions();
        m_GroupDropdown.options.Add(new TMP_Dropdown.OptionData("无"));
        // Example: with GroupIdList [4, 9], row 2 stores GroupId 9, and row 0 stores 0.
        m_GroupDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (mCurQuest != null)
            {
                // Group ids are not contiguous. GroupIdList keeps the id for each dropdown row in
                // order. Row 0 means no group, stored as 0.
                mCurQuest.GroupId = (value > 0) ? GroupIdList[value - 1] : 0;
            }
        });
        openToolTip = () =>
        {
            // The group tooltip shows the generate interval and maximum count. It assumes a quest
            // is selected.
            if (RandomQuestModel.Instance.TryGetGroup(mCurQuest.ModID, mCurQuest.GroupId, out RandomQuestGroup group))
            {
                // Both numbers come from the group found for the quest's ModID and GroupId. When
                // no group is found, no tooltip opens.
                string content = Singleton<LocalizationManager>.Instance.Format("间隔：{0}，最大数量：{1}", group.GenerateInterval.ToString(), group.MaxGenerateCount.ToString());
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, content);
            }
            return null;
        };
        mContainer["GroupTooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);

        // The ID field is set non-interactable here, although OnEndEditID is attached to it above.
        m_IDInput.interactable = false;

        // The property block starts hidden.
        mContainer["InfoRoot/ExtraInfoRoot/InfoTabGroup/EntityRoot/EntityInfoRoot/EntityPropertyRoot"].Active = false;
        m_AttributeItemList.Init();
        var attributeValues = Enum.GetValues(typeof(RandomQuestAttribute));
        // One toggle is created per value of RandomQuestAttribute, in enum order.
        // UpdateCurQuestInfo later reads the toggles back by the same index, so both loops must
        // walk the enum the same way.
        for (int i = 0; i < attributeValues.Length; ++i)
        {
            RandomQuestAttribute attribute = (RandomQuestAttribute)attributeValues.GetValue(i);
            // Each call adds the next row, so after the loop row i holds the toggle for
            // attributeValues[i].
            Transform item = m_AttributeItemList.InstantiateItem(-1, true);
            TransformContainer container = mContainer[item];
            container["Text"].TextMeshProUGUI.text = attribute.ToChinese();
            // The tooltip text comes from the attribute's GetCustomTooltip.
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, attribute.GetCustomTooltip());

            // attribute is declared inside the loop body, so each toggle's closure keeps its own
            // value.
            container.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (mCurQuest != null)
                {
                    if (isOn)
                    {
                        // The attributes are combined as bit flags. Turning a toggle on sets its
                        // bit and turning it off clears it, and the other flags are left alone.
                        mCurQuest.Attributes |= attribute;
                    }
                    else
                    {
                        mCurQuest.Attributes &= ~attribute;
                    }
                }
            });
        }

        // The tab handlers act only when isOn is true, so switching tabs rebuilds just the tab
        // being opened.
        m_ItemTabToggle.onValueChanged.AddListener(OnItemToggleValueChagned);
        m_AllianceTabToggle.onValueChanged.AddListener(OnAllianceToggleValueChagned);
        m_EntityTabToggle.onValueChanged.AddListener(OnEntityToggleValueChagned);
        m_MapRegionTabToggle.onValueChanged.AddListener(OnMapRegionToggleValueChagned);
        m_TriggerTabToggle.onValueChanged.AddListener(OnTriggerToggleValueChagned);

        // OnRandomItemUpdate fills a row each time it is shown for an index, and
        // OnRandomItemInstantiate attaches the row's buttons once per row object.
        m_RandomItemList.Init(DynamicItemList.UIDataType.Generic, OnRandomItemUpdate);
        m_RandomItemList.onDynamicItemInstantiate += OnRandomItemInstantiate;
        mContainer["AddRandomItemBtn"].SetButtonOnClick(OnAddRandomItemBtn);
        // Item weight rows are rebuilt whole; the four buttons add, clear, copy and paste the
        // selected item's WeightItemMap.
        m_ItemWeightItemList.Init();
        mContainer["AddItemWeightBtn"].SetButtonOnClick(OnAddItemWeightBtn);
        mContainer["ClearItemWeightBtn"].SetButtonOnClick(OnClearItemWeightBtn);
        mContainer["CopyItemWeightBtn"].SetButtonOnClick(OnCopyItemWeightBtn);
        mContainer["PasteItemWeightBtn"].SetButtonOnClick(OnPasteItemWeightBtn);
        // The dropdown reference is taken from the container entry rather than from the serialized
        // field.
        m_ItemPlaceTypeDropdown = mContainer["ItemPlaceTypeDropdown"].TMP_Dropdown;
        m_ItemPlaceTypeDropdown.ClearOptions();
        {
            // The pooled list is returned when the block scope ends. That is why it sits in its
            // own braces, after AddOptions has copied the strings.
            using var block = ListPool<string>.Block(out var optionDatas);
            // Dropdown rows run from None up to, but not including, Count. The row index equals the
            // enum value, which lets OnItemPlaceTypeDropdownValueChanged cast the index directly.
            for (RandomQuestItemPlaceType placeType = RandomQuestItemPlaceType.None; placeType < RandomQuestItemPlaceType.Count; placeType++)
            {
                optionDatas.Add(placeType.ToChinese());
            }
            m_ItemPlaceTypeDropdown.AddOptions(optionDatas);
        }
        m_ItemPlaceTypeDropdown.onValueChanged.AddListener(OnItemPlaceTypeDropdownValueChanged);
        // RefreshShownValue updates the caption after options were added directly.
        m_ItemPlaceTypeDropdown.RefreshShownValue();

        m_RandomItemNameInput.onEndEdit.AddListener(OnRandomItemNameEndEdit);
        // The row index is stored as PlaceEntityIdx; UpdateItemPlaceEntityDropdown keeps row i
        // equal to entity i.
        m_ItemPlaceEntityDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedRandomItem != null)
            {
                m_SelectedRandomItem.PlaceEntityIdx = value;
            }
        });
        // The row index is stored as PlaceMapRegionIdx; UpdateItemPositionDropdown keeps row i
        // equal to region i.
        m_ItemPositionDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedRandomItem != null)
            {
                m_SelectedRandomItem.PlaceMapRegionIdx = value;
            }
        });

        // The entity weight list holds string keys only. The weight values stay in the entity's
        // maps and are read per row.
        m_EntityWeightItemList.Init(DynamicItemList.UIDataType.String, OnEntityWeightUpdate);
        m_EntityWeightItemList.onDynamicItemInstantiate += OnEntityWeightInstantiate;
        m_RandomEntityList.Init(DynamicItemList.UIDataType.Generic, OnRandomEntityUpdate);
        m_RandomEntityList.onDynamicItemInstantiate += OnRandomEntityInstantiate;
        m_RandomEntityNameInput.onEndEdit.AddListener(OnRandomEntityNameEndEdit);
        m_EntityTypeDropdown.ClearOptions();
        // Rows start at RandomIdleMan. The handler below casts the row index straight to
        // RandomQuestEntityType, so this only lines up if RandomIdleMan is the enum's first value,
        // 0.
        for (RandomQuestEntityType entityType = RandomQuestEntityType.RandomIdleMan; entityType < RandomQuestEntityType.Count; entityType++)
        {
            m_EntityTypeDropdown.options.Add(new TMP_Dropdown.OptionData(entityType.ToChinese()));
        }
        // Changing the type redraws the entity pane, because the visible roots and the weight map
        // in use depend on the type.
        m_EntityTypeDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.Type = (RandomQuestEntityType)value;
                UpdateSelectedEntityInfo();
            }
        });
        // Add and copy append to EntityInfoList. The weight buttons act on whichever weight map
        // the entity's type uses.
        mContainer["AddEntityBtn"].SetButtonOnClick(OnAddEntityBtnClick);
        mContainer["CopyEntityBtn"].SetButtonOnClick(OnCopyEntityBtnClick);
        mContainer["AddEntityWeightBtn"].SetButtonOnClick(OnAddEntityWeightBtnClick);
        mContainer["ClearEntityWeightBtn"].SetButtonOnClick(OnClearEntityWeightBtn);
        mContainer["CopyEntityWeightBtn"].SetButtonOnClick(OnCopyEntityWeightBtn);
        mContainer["PasteEntityWeightBtn"].SetButtonOnClick(OnPasteEntityWeightBtn);
        // Rows are filled by UpdateEntityAllianceDropdown from AllianceList, with row i equal to
        // faction i.
        m_EntityAllianceDropdown.ClearOptions();
        m_EntityAllianceDropdown.onValueChanged.AddListener(OnEntityAllianceDropdown);
        // GenderFlag stores the raw dropdown row index.
        m_EntityGenderDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.GenderFlag = value;
            }
        });
        // Each toggle below writes one flag to m_SelectedEntity and does nothing while no entity
        // is selected.
        m_ShowAskPosForEntityToggle.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.AskPos = isOn;
            }
        });
        m_ShowQuestMarkForEntityToggle.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.ShowMark = isOn;
            }
        });
        // ContextArgIdx and TeamID commit through their own end-edit handlers, defined further
        // down.
        m_ContextArgIdxInput.onEndEdit.AddListener(OnContextArgIdxEndEdit);
        m_TeamIdInput.onEndEdit.AddListener(OnTeamIdEndEdit);
        // Row i is map region i, so the row index is stored directly as MapRegionIdx.
        m_EntityPositionDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.MapRegionIdx = value;
            }
        });
        // Row i is map region i, stored as the entity's move target.
        m_EntityMovePositionDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.MovePositionIdx = value;
            }
        });
        m_MoveOnCreateToggle.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.MoveOnCreate = isOn;
                // Rebuilding right after the flag changes shows or hides the move dropdown to
                // match it.
                UpdateEntityMovePositionDropdown();
            }
        });
        m_ReturnOnEndToggle.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.ReturnOnEnd = isOn;
            }
        });
        m_ForbidMoveToggle.onValueChanged.AddListener(delegate (bool isOn)
        {
            if (m_SelectedEntity != null)
            {
                m_SelectedEntity.ForbidMove = isOn;
            }
        });

        // Faction list wiring mirrors the item list: an update callback per shown row and an
        // instantiate callback once per row object.
        m_RandomAllianceList.Init(DynamicItemList.UIDataType.Generic, OnRandomAllianceUpdate);
        m_RandomAllianceList.onDynamicItemInstantiate += OnRandomAllianceInstantiate;
        mContainer["AddAllianceBtn"].SetButtonOnClick(OnAddAllianceBtnClick);
        // Faction weight rows are rebuilt by UpdateRandomAllianceInfo, and these buttons act on
        // the selected faction's AllianceWeightMap.
        m_AllianceWeightItemList.Init();
        mContainer["AddAllianceWeightBtn"].SetButtonOnClick(OnAddAllianceWeightBtn);
        mContainer["ClearAllianceWeightBtn"].SetButtonOnClick(OnClearAllianceWeightBtn);
        mContainer["CopyAllianceWeightBtn"].SetButtonOnClick(OnCopyAllianceWeightBtn);
        mContainer["PasteAllianceWeightBtn"].SetButtonOnClick(OnPasteAllianceWeightBtn);
        m_RandomAllianceNameInput.onEndEdit.AddListener(OnRandomAllianceNameEndEdit);
        // The range inputs clamp their value and move the opposite bound, so min never ends up
        // above max.
        m_AllianceRelationMinInput.onEndEdit.AddListener(OnAllianceRelationMinEndEdit);
        m_AllianceRelationMaxInput.onEndEdit.AddListener(OnAllianceRelationMaxEndEdit);
        m_AllianceMoralMinInput.onEndEdit.AddListener(OnAllianceMoralMinEndEdit);
        m_AllianceMoralMaxInput.onEndEdit.AddListener(OnAllianceMoralMaxEndEdit);
        // This handler checks m_SelectedEntity, not m_SelectedAlliance, because the generation
        // bounds are stored on the entity.
        m_AllianceMinGenInput.onEndEdit.AddListener(delegate (string value)
        {
            if (m_AllianceMinGenInput.wasCanceled)
                GameTempValue.CanCancel = false;

            if (m_SelectedEntity != null)
            {
                // Generation bounds are kept within 0..8. Input that is not a number, or is
                // negative, becomes 0. If the minimum passes the current maximum, the maximum is
                // raised to match, so min ≤ max always holds.
                if (!int.TryParse(value, out int minGen) || minGen < 0)
                {
                    minGen = 0;
                    m_AllianceMinGenInput.SetTextWithoutNotify("0");
                }
                else if (minGen > 8)
                {
                    minGen = 8;
                    m_AllianceMinGenInput.SetTextWithoutNotify("8");
                }
                // Example: max 2, new min 5. Both become 5.
                if (minGen > m_SelectedEntity.AllianceGeneration)
                {
                    // AllianceGeneration is the upper bound, so it and its input text are raised
                    // together.
                    m_SelectedEntity.AllianceGeneration = minGen;
                    m_AllianceMaxGenInput.SetTextWithoutNotify(minGen.ToString());
                }
                m_SelectedEntity.MinAllianceGeneration = minGen;
            }
        });
        m_AllianceMaxGenInput.onEndEdit.AddListener(delegate (string value)
        {
            if (m_AllianceMaxGenInput.wasCanceled)
                GameTempValue.CanCancel = false;

            if (m_SelectedEntity != null)
            {
                // Same 0..8 range as the minimum. A maximum below the current minimum pulls the
                // minimum down with it.
                if (!int.TryParse(value, out int maxGen) || maxGen < 0)
                {
                    maxGen = 0;
                    m_AllianceMaxGenInput.SetTextWithoutNotify("0");
                }
                else if (maxGen > 8)
                {
                    maxGen = 8;
                    m_AllianceMaxGenInput.SetTextWithoutNotify("8");
                }
                // Example: min 6, new max 3. Both become 3.
                if (maxGen < m_SelectedEntity.MinAllianceGeneration)
                {
                    m_SelectedEntity.MinAllianceGeneration = maxGen;
                    m_AllianceMinGenInput.SetTextWithoutNotify(maxGen.ToString());
                }
                m_SelectedEntity.AllianceGeneration = maxGen;
            }
        });

        // This handler does not check for null. The toggle is shown only while an entity is
        // selected.
        mContainer["ActiveAttackToggle"].SetToggleOnValueChanged(isOn =>
        {
            m_SelectedEntity.ActiveAttack = isOn;
        });

        // Trigger rows show the trigger name and the auto-register flag, and clicking a row opens
        // the trigger editor for it.
        m_TriggerItemList.Init(DynamicItemList.UIDataType.Generic, OnTriggerUpdate);
        m_TriggerItemList.onDynamicItemInstantiate += OnTriggerInstantiate;
        mContainer["AddTriggerBtn"].SetButtonOnClick(OnAddTriggerBtnClick);

        // Map region rows support selection, delete, and dragging to swap two regions.
        m_MapRegionItemList.Init(DynamicItemList.UIDataType.Generic, OnMapRegionUpdate);
        m_MapRegionItemList.onDynamicItemInstantiate += OnMapRegionInstantiate;

        // Renaming a region redraws the region list so the row label follows.
        m_MapRegionNameInput.onEndEdit.AddListener(OnMapRegionNameEndEdit);
        m_MapRegionTypeDropdown.ClearOptions();
        // Rows run from Entity up to, but not including, Count. The row index is cast straight back
        // to RandomQuestMapRegionType and is also used as the tab index in MapRegionInfoRoot.
        for (RandomQuestMapRegionType mapRegionType = RandomQuestMapRegionType.Entity; mapRegionType < RandomQuestMapRegionType.Count; ++mapRegionType)
        {
            m_MapRegionTypeDropdown.options.Add(new TMP_Dropdown.OptionData(mapRegionType.ToChinese()));
        }
        // The type handler also switches the region's tab and refreshes the room index field.
        m_MapRegionTypeDropdown.onValueChanged.AddListener(OnMapRegionTypeDropdownValueChanged);
        // The row index is stored as EntityIdx; UpdateMapRegionEntityDropdown keeps row i equal to
        // entity i.
        m_MapRegionEntityDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedMapRegion != null)
            {
                m_SelectedMapRegion.EntityIdx = value;
            }
        });
        m_MapRegionTraceToggle.onValueChanged.AddListener(delegate (bool isOn)
        {
            m_SelectedMapRegion.TracePos = isOn;
        });
        m_DungeonRoomTypeDropdown.ClearOptions();
        // Room types run from Entry through Room2, both included. The handler casts the row index
        // to Dungeon.TileType, which matches only when Entry is 0.
        for (Dungeon.TileType roomType = Dungeon.TileType.Entry; roomType <= Dungeon.TileType.Room2; ++roomType)
        {
            m_DungeonRoomTypeDropdown.options.Add(new TMP_Dropdown.OptionData(roomType.ToChinese()));
        }
        // The cast row index is stored as DungeonRegionType.
        m_DungeonRoomTypeDropdown.onValueChanged.AddListener(OnDungeonRoomTypeDropdownValueChanged);
        // These two toggles choose between a random room, stored as -1, and a fixed index starting
        // at 0. Each handler acts only when its toggle turns on.
        mContainer["DungeonRoomRandomToggle"].SetToggleOnValueChanged(OnDungeonRoomRandomToggleValueChanged);
        mContainer["DungeonRoomIdxToggle"].SetToggleOnValueChanged(OnDungeonRoomIdxToggleValueChanged);

        // Weight rows for the selected region. Each entry is a MapRegion with a map id, a region
        // id and a weight.
        m_MapRegionWeightItemList.Init(DynamicItemList.UIDataType.Generic, OnMapRegionWeightUpdate);
        m_MapRegionWeightItemList.onDynamicItemInstantiate += OnMapRegionWeightInstantiate;
        m_DungeonRoomIdxInput.onEndEdit.AddListener(delegate (string content)
        {
            if (m_DungeonRoomIdxInput.wasCanceled)
                GameTempValue.CanCancel = false;

            // A negative room index is forced to 0 here. The value -1 (random room) is set only
            // through the random toggle.
            if (!int.TryParse(content, out int idx) || idx < 0)
            {
                idx = 0;
                m_DungeonRoomIdxInput.SetTextWithoutNotify("0");
            }
            m_SelectedMapRegion.DungeonRegionIdx = idx;
        });
        mContainer["AddQuestMapRegionBtn"].SetButtonOnClick(OnAddQuestMapRegionBtn);
        mContainer["CopyQuestMapRegionBtn"].SetButtonOnClick(OnCopyQuestMapRegionBtn);
        mContainer["AddMapRegionWeightBtn"].SetButtonOnClick(OnAddMapRegionWeightBtn);
        mContainer["ClearMapRegionWeightBtn"].SetButtonOnClick(OnClearMapRegionWeightBtn);
        mContainer["CopyMapRegionWeightBtn"].SetButtonOnClick(OnCopyMapRegionWeightBtn);
        mContainer["PasteMapRegionWeightBtn"].SetButtonOnClick(OnPasteMapRegionWeightBtn);

        // The stage list and its toggle group are looked up from the container rather than
        // serialized.
        mStageItemList = mContainer["StageItemList"].ItemList;
        mStageItemList.Init();
        // Recycled stage rows lose their toggle listener and state through UnInitStageItemUI, so a
        // reused row does not reselect the stage it showed before.
        mStageItemList.onItemRecycle += UnInitStageItemUI;
        mStageToggleGroup = mContainer["StageItemList"].ToggleGroup;
        // Add and copy both append at the end of QuestStages.
        mContainer["AddStageItemBtn"].SetButtonOnClick(AddStageItemBtn);
        mContainer["CopyStageItemBtn"].SetButtonOnClick(CopyStageItemBtn);
        // These stage dropdowns store the row index directly; UpdateStageEntityDropdown and
        // UpdateStageTriggerDropdowns keep row i equal to entity i or trigger i.
        mContainer["StageInfoRoot"]["EntityIdxDropdown"].SetDropdownOnValueChanged(delegate (int value)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.EntityIdx = value;
            }
        });
        mContainer["StageInfoRoot"]["EventTriggerIdxDropdown"].SetDropdownOnValueChanged(delegate (int value)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.EventTriggerIdx = value;
            }
        });
        mContainer["StageInfoRoot"]["FinishTriggerIdxDropdown"].SetDropdownOnValueChanged(delegate (int value)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.FinishTriggerIdx = value;
            }
        });

        // Messages and dialog options share the QuestContentRoot area, and the content toggles
        // choose which one is shown.
        m_StageMessageList.Init();
        m_StageDialogOptionList.Init(DynamicItemList.UIDataType.Generic, OnStageDialogOptionUpdate);
        m_StageDialogOptionList.onDynamicItemInstantiate += OnStageDialogOptionInstantiate;
        var contentToggleRoot = mContainer["ContentToggleRoot"];
        // ContentToggleRoot children 1 to 3 are the content types 0 to 2. Child 0 is not a toggle.
        // Index 1 shows the dialog panel, and 0 and 2 show the message list.
        for (int i = 0; i <= 2; ++i)
        {
            // Each closure captures its own copy of the loop variable.
            int index = i;
            // The toggle for content type i is child i+1 of the root.
            Toggle cur = contentToggleRoot.transform.GetChild(i + 1).GetComponent<Toggle>();
            cur.onValueChanged.AddListener(delegate (bool isOn)
            {
                mContainer["QuestContentRoot"].Switch(index == 1 ? 1 : 0);
                // The handler writes m_SelectedStage without a null check, so it relies on a stage
                // being selected whenever these toggles can be clicked.
                m_SelectedStage.ContentType = index;
                if (index != 1)
                {
                    UpdateMessageList();
                }
                else
                {
                    UpdateDialogInfo();
                }
            });
        }
        // The title lives in the stage's language data, which is found by the stage's Index.
        mContainer["DialogTitleBtn"].SetButtonOnClick(delegate ()
        {
            var languageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
            // A default dialog title is written before the editor opens, so GetText always has an
            // entry to show.
            if (!languageData.Map.ContainsKey("DialogTitle"))
            {
                languageData.SetText("DialogTitle", "对话框标题");
            }
            // The callback stores the edited title and then reads it back through GetText for the
            // label.
            Action<string> callback = delegate (string value)
            {
                languageData.SetText("DialogTitle", value);
                mContainer["DialogTitleText"].TextMeshProUGUI.text = languageData.GetText("DialogTitle");
            };
            // The editor starts from the current title text.
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(languageData.GetText("DialogTitle"), callback, TMP_InputField.LineType.MultiLineSubmit));
        });

        // These events let other panels ask this one to rebuild dropdowns after entities or groups
        // change. They are removed again in UnInit.
        EventDispatcher.AddListener(Events.EventType.RandomQuest_UpdateItemPlaceEntityDropdown, UpdateItemPlaceEntityDropdown);
        EventDispatcher.AddListener(Events.EventType.RandomQuest_UpdateStageEntityDropdown, UpdateStageEntityDropdown);
        EventDispatcher.AddListener(Events.EventType.RandomQuest_UpdateGroupDropdown, UpdateGroupDropdown);
    }

    /// <summary>
    /// Counterpart of Init. It does not clear mCurQuest or the list widgets; Hide is what empties
    /// the lists.
    /// </summary>
    public override void UnInit()
    {
        // The pooled lists are taken in Init and handed back here. They must not be used after
        // UnInit.
        ListPool<string>.Recycle(mQuestInfoList);
        ListPool<int>.Recycle(OptionalPropertyList);
        ListPool<int>.Recycle(GroupIdList);

        // The same method groups are removed as were added in Init, so the dispatcher can match
        // them.
        EventDispatcher.RemoveListener(Events.EventType.RandomQuest_UpdateItemPlaceEntityDropdown, UpdateItemPlaceEntityDropdown);
        EventDispatcher.RemoveListener(Events.EventType.RandomQuest_UpdateStageEntityDropdown, UpdateStageEntityDropdown);
        EventDispatcher.RemoveListener(Events.EventType.RandomQuest_UpdateGroupDropdown, UpdateGroupDropdown);
    }

    /// <summary>
    /// Called each time the panel opens. When args[0] is present it must be a boxed ulong,
    /// otherwise the cast throws.
    /// </summary>
    public override void Show(params object[] args)
    {
        // The old ID is dropped here, while mCurQuest stays until a tree node is selected.
        mCurQuestID = null;
        if (args.Length > 0)
        {
            // The first Show argument is the mod id as a ulong. With no argument, 0 selects
            // base-game data, which changes what save writes.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        // Rebuilds the catalog tree for this session.
        UpdateCatalogList();
    }

    /// <summary>
    /// Has no work to do; the panel refreshes through Show, tree selection and its own event
    /// listeners.
    /// </summary>
    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Empties the tree data and every dynamic list. Selections and mCurQuest stay as they are
    /// until the next tree selection replaces them.
    /// </summary>
    public override void Hide()
    {
        m_TreeViewData.Clear();
        m_RandomItemList.ClearList();
        m_RandomAllianceList.ClearList();
        m_RandomEntityList.ClearList();
        m_EntityWeightItemList.ClearList();
        m_MapRegionItemList.ClearList();
        m_MapRegionWeightItemList.ClearList();
        m_TriggerItemList.ClearList();
        m_StageDialogOptionList.ClearList();
    }

    #region 基础功能
    /// <summary>
    /// Fills m_TreeViewData with random-quest entries, which the bound catalog tree then shows.
    /// </summary>
    private void UpdateCatalogList()
    {
        m_TreeViewData.UpdateData(TreeViewCustomItemType.RandomQuest, string.Empty, true, true);
    }

    /// <summary>
    /// Rebuilds the group rows from the groups of the quest's mod and selects the quest's group. It
    /// also runs when another panel raises RandomQuest_UpdateGroupDropdown.
    /// </summary>
    private void UpdateGroupDropdown()
    {
        // The event can arrive while no quest is loaded, and then there is nothing to show.
        if (mCurQuest is null)
            return;

        // selectIdx stays -1 when the quest's group is not found, so the dropdown falls back to
        // option 0, "无".
        int selectIdx = -1;
        int i = 0;
        // GroupIdList is rebuilt in step with the rows, so GroupIdList[i] always matches row i+1.
        GroupIdList.Clear();

        // With no group data for the mod, i stays 0 and only the none row is kept.
        if (RandomQuestModel.Instance.TryGetGroupGameData(mCurQuest.ModID, out RandomQuestGroupGameData groupData))
        {
            foreach (var pairs in groupData.Groups)
            {
                GroupIdList.Add(pairs.Key);
                TMP_Dropdown.OptionData type;
                // Existing option objects are reused and any extra rows are appended. Row 0 is
                // always "无", so the group at position i goes in row i+1.
                if (m_GroupDropdown.options.Count > i + 1)
                {
                    type = m_GroupDropdown.options[i + 1];
                }
                else
                {
                    type = new TMP_Dropdown.OptionData();
                    m_GroupDropdown.options.Add(type);
                }
                type.text = pairs.Value.Name;
                // Example: groups with keys 4 and 9 and a GroupId of 9 give selectIdx 1, which is
                // shown as row 2.
                if (pairs.Key == mCurQuest.GroupId)
                    selectIdx = i;
                ++i;
            }
        }

        // Rows past the group count are trimmed from the end. Example: 5 options and 2 groups
        // leaves 5-2-1 = 2 to remove, for 3 rows in total.
        int removeRange = m_GroupDropdown.options.Count - i - 1;
        for (int j = 0; j < removeRange; j++)
        {
            m_GroupDropdown.options.RemoveAt(m_GroupDropdown.options.Count - 1);
        }
        // RefreshShownValue updates the caption after the options list was changed directly.
        m_GroupDropdown.RefreshShownValue();
        m_GroupDropdown.SetValueWithoutNotify(selectIdx + 1);
    }

    /// <summary>
    /// Rebuilds the condition and generate trigger rows from TriggerList and re-selects both stored
    /// indices. It runs after any trigger is added, removed or replaced.
    /// </summary>
    private void UpdateQuestTriggersDropdowns()
    {
        // The trigger list is checked before the rows are built. The loop reads
        // trigger.TriggerName without checking for null.
        mCurQuest.ValidateTriggerList();
        for (int i = 0; i < mCurQuest.TriggerList.Count; ++i)
        {
            var triggerInfo = mCurQuest.TriggerList[i] as RandomQuestTriggerInfo;
            // The trigger is looked up by its stored ID in TriggerModel.
            var trigger = TriggerModel.Instance.GetTrigger(triggerInfo.TriggerID);
            // Labels are "index-name" so two triggers with the same name can be told apart. Both
            // dropdowns share the label and keep the leading "无" row.
            string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), trigger.TriggerName);

            TMP_Dropdown.OptionData type;
            // Existing option objects are reused and missing ones appended, as in
            // UpdateGroupDropdown.
            if (m_QuestConditionDropdown.options.Count > i + 1)
            {
                type = m_QuestConditionDropdown.options[i + 1];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_QuestConditionDropdown.options.Add(type);
            }
            type.text = content;

            if (m_QuestActionDropdown.options.Count > i + 1)
            {
                type = m_QuestActionDropdown.options[i + 1];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_QuestActionDropdown.options.Add(type);
            }
            type.text = content;
        }
        
        // Each dropdown is trimmed to the trigger count plus the "无" row.
        int removeRange = m_QuestConditionDropdown.options.Count - mCurQuest.TriggerList.Count - 1;
        for (int i = 0; i < removeRange; i++)
        {
            m_QuestConditionDropdown.options.RemoveAt(m_QuestConditionDropdown.options.Count - 1);
        }

        removeRange = m_QuestActionDropdown.options.Count - mCurQuest.TriggerList.Count - 1;
        for (int i = 0; i < removeRange; i++)
        {
            m_QuestActionDropdown.options.RemoveAt(m_QuestActionDropdown.options.Count - 1);
        }

        m_QuestConditionDropdown.RefreshShownValue();
        // Stored indices are shifted by one to skip "无". -1 shows as "无".
        m_QuestConditionDropdown.SetValueWithoutNotify(mCurQuest.ConditionTriggerIdx + 1);
        m_QuestActionDropdown.RefreshShownValue();
        m_QuestActionDropdown.SetValueWithoutNotify(mCurQuest.GenerateTriggerIdx + 1);
    }

    /// <summary>
    /// Refills every field from mCurQuest without raising change events, then replays whichever
    /// info tab is open so its list matches the new quest.
    /// </summary>
    public void UpdateCurQuestInfo()
    {
        // Nothing happens while no quest is loaded.
        if (mCurQuest != null)
        {
            // Every value is set without notify, so loading a quest does not run the write-back
            // handlers.
            m_IDInput.SetTextWithoutNotify(mCurQuest.ID);
            m_CatalogInput.SetTextWithoutNotify(mCurQuest.Catalog);
            mContainer["EnableToggle"].Toggle.SetIsOnWithoutNotify(mCurQuest.Enable);
            m_NameInput.SetTextWithoutNotify(mCurQuest.Name);
            m_WeightInput.SetTextWithoutNotify(mCurQuest.Weight.ToString());
            m_MinDurationInput.SetTextWithoutNotify(mCurQuest.DurationMin.ToString());
            m_MaxDurationInput.SetTextWithoutNotify(mCurQuest.DurationMax.ToString());
            mContainer["AskDesc"].TextMeshProUGUI.text = mCurQuest.GetAskDesc();
            mContainer["GenDesc"].TextMeshProUGUI.text = mCurQuest.GetGenDesc();
            mContainer["TraceTitle"].TextMeshProUGUI.text = mCurQuest.GetTraceTitle();
            mContainer["TraceDesc"].TextMeshProUGUI.text = mCurQuest.GetTraceDesc();
            // UpdateDungeonText reads mCurQuest, which is already set at this point.
            UpdateDungeonText();

            var attributeValues = Enum.GetValues(typeof(RandomQuestAttribute));
            for (int i = 0; i < attributeValues.Length; ++i)
            {
                RandomQuestAttribute attribute = (RandomQuestAttribute)attributeValues.GetValue(i);
                // Row i was created for attributeValues[i] in Init, so this reads the matching
                // toggle.
                Transform item = m_AttributeItemList.GetItem(i);
                var container = mContainer[item];
                // CheckAttributes tells whether the quest has this flag set.
                container.Toggle.SetIsOnWithoutNotify(mCurQuest.CheckAttributes(attribute));
            }

            // Trigger and group rows are rebuilt here because the newly loaded quest may have
            // different triggers and groups.
            UpdateQuestTriggersDropdowns();
            UpdateGroupDropdown();

            //更新子菜单信息
            if (m_ItemTabToggle.isOn)
                m_ItemTabToggle.onValueChanged.Invoke(true);
            else if (m_AllianceTabToggle.isOn)
                m_AllianceTabToggle.onValueChanged.Invoke(true);
            else if (m_EntityTabToggle.isOn)
                m_EntityTabToggle.onValueChanged.Invoke(true);
            else if (m_MapRegionTabToggle.isOn)
                m_MapRegionTabToggle.onValueChanged.Invoke(true);
            else if (m_TriggerTabToggle.isOn)
                m_TriggerTabToggle.onValueChanged.Invoke(true);

            //更新阶段信息
            m_SelectedStage = null;
            // m_SelectedStage is cleared just before, so the stage dropdowns are built with no
            // stage values, and UpdateStageItemList(true) then selects stage 0.
            UpdateStageEntityDropdown();
            // Stage trigger rows are built before the stage list, so they exist when
            // UpdateStageItemList selects stage 0 and fills the pane.
            UpdateStageTriggerDropdowns();
            UpdateStageItemList(true);
        }
    }

    /// <summary>
    /// Renames the quest and its tree item. For read-only quests the field reverts to the stored
    /// name.
    /// </summary>
    private void OnEndEditName(string value)
    {
        if (m_NameInput.wasCanceled)
            GameTempValue.CanCancel = false;

        // Read-only quests have the field reset to the stored value, and the edit is dropped.
        if (!IsEditable())
        {
            m_NameInput.SetTextWithoutNotify(mCurQuest.Name);
            return;
        }

        // A non-empty mCurQuestID is the check that a quest is loaded.
        if (!string.IsNullOrEmpty(mCurQuestID))
        {
            // An empty name is replaced with "未命名" (unnamed), so the tree item is never blank.
            if (string.IsNullOrEmpty(m_NameInput.text))
            {
                m_NameInput.SetTextWithoutNotify("未命名");
            }
            // Reads the field text rather than value, so the substituted default name is the one
            // stored.
            mCurQuest.Name = m_NameInput.text;
            TreeNode<ITreeViewCustomItem> selectedNode = m_CatalogTree.SelectedNode;
            TreeViewCustomItem selectedItem = selectedNode.Item as TreeViewCustomItem;
            // The tree item's name is updated too, so the catalog shows the new name without a
            // reload.
            selectedItem.Name = m_NameInput.text;
        }
    }

    /// <summary>
    /// The weight commits only for editable quests; otherwise the field reverts to the stored
    /// weight.
    /// </summary>
    private void OnQuestWeightEndEdit(string content)
    {
        if (m_WeightInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (!IsEditable())
        {
            m_WeightInput.SetTextWithoutNotify(mCurQuest.Weight.ToString());
            return;
        }

        if (!string.IsNullOrEmpty(mCurQuestID))
        {
            // The weight is clamped to 0 or more. Input that is not a number also becomes 0.
            if (!int.TryParse(content, out int value) || value < 0)
            {
                value = 0;
                m_WeightInput.SetTextWithoutNotify("0");
            }
            mCurQuest.Weight = value;
        }
    }

    /// <summary>
    /// Example: with max 10, entering 15 stores min 15 and raises max to 15. Entering -3 or letters
    /// stores 0 and leaves max as it is.
    /// </summary>
    private void OnMinDurationEndEdit(string content)
    {
        if (m_MinDurationInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (!IsEditable())
        {
            m_MinDurationInput.SetTextWithoutNotify(mCurQuest.DurationMin.ToString());
            return;
        }

        if (!string.IsNullOrEmpty(mCurQuestID))
        {
            if (!int.TryParse(content, out int value) || value < 0)
            {
                value = 0;
                m_MinDurationInput.SetTextWithoutNotify("0");
            }
            else if (value > mCurQuest.DurationMax)
            {
                mCurQuest.DurationMax = value;
                // The max field is given the entered text, which is the text that parsed to value.
                m_MaxDurationInput.SetTextWithoutNotify(content);
            }
            mCurQuest.DurationMin = value;
        }
    }

    /// <summary>
    /// Example: with min 8, entering 5 stores max 5 and lowers min to 5.
    /// </summary>
    private void OnMaxDurationEndEdit(string content)
    {
        if (m_MaxDurationInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (!IsEditable())
        {
            m_MaxDurationInput.SetTextWithoutNotify(mCurQuest.DurationMax.ToString());
            return;
        }

        if (!string.IsNullOrEmpty(mCurQuestID))
        {
            if (!int.TryParse(content, out int value) || value < 0)
            {
                value = 0;
                m_MaxDurationInput.SetTextWithoutNotify("0");
            }
            else if (value < mCurQuest.DurationMin)
            {
                mCurQuest.DurationMin = value;
                m_MinDurationInput.SetTextWithoutNotify(content);
            }
            mCurQuest.DurationMax = value;
        }
    }

    /// <summary>
    /// Renames the quest through the model. Empty input reverts the field to the current ID.
    /// </summary>
    private void OnEndEditID(string value)
    {
        if (m_IDInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (string.IsNullOrEmpty(value))
        {
            m_IDInput.SetTextWithoutNotify(mCurQuest.ID);
            return;
        }

        // CheckInfoID adjusts the ID for the current mod before the rename.
        string newQuestID = Util.CheckInfoID(value, ModManager.CurModID);
        // The rename fails when the model rejects the new ID, and the field then reverts. On
        // success the tree item takes the new ID and its catalog is re-sorted, because items are
        // ordered by ID.
        if (RandomQuestModel.Instance.SetQuestID(mCurQuest.ID, newQuestID))
        {
            // The field shows the adjusted ID, which can differ from what was typed.
            m_IDInput.SetTextWithoutNotify(newQuestID);
            TreeViewCustomItem selectedItem = m_CatalogTree.SelectedNode.Item as TreeViewCustomItem;
            selectedItem.StringID = newQuestID;
            TreeNode<ITreeViewCustomItem> catalog = m_CatalogTree.SelectedNode.Parent;
            catalog.Nodes.Sort(m_CatalogTree.GetComparison());
            // Kept equal to the new ID so the ID-guarded handlers keep treating a quest as loaded.
            mCurQuestID = newQuestID;
        }
        else
        {
            m_IDInput.SetTextWithoutNotify(mCurQuest.ID);
        }
    }

    /// <summary>
    /// Example: CurModID 0 allows any quest; CurModID 3 with a quest of ModID 0 is read-only;
    /// CurModID 3 with a quest of ModID 3 is editable. A null mCurQuest is never editable.
    /// </summary>
    private bool IsEditable()
    {
        // With no mod open, every quest can be edited. Inside a mod, only quests that belong to a
        // mod can be; base quests (ModID 0) are read-only.
        return mCurQuest != null && (ModManager.CurModID == 0u || mCurQuest.ModID != 0u);
    }

    /// <summary>
    /// The four description buttons share one pattern: open the string editor on the current text,
    /// and on confirm store the text under a fixed key and update the label.
    /// </summary>
    private void OnAskDescEditBtn()
    {
        if (mCurQuest != null)
        {
            Action<string> callback = delegate (string value)
            {
                // Description text is stored in the quest's language data under a fixed key, not
                // on the quest object.
                mCurQuest.GetLanguageData().SetText("AskDesc", value);
                mContainer["AskDesc"].TextMeshProUGUI.text = value;
            };
            // The editor starts from the text that GetAskDesc returns.
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurQuest.GetAskDesc(), callback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    private void OnGenDescEditBtn()
    {
        if (mCurQuest != null)
        {
            Action<string> callback = delegate (string value)
            {
                mCurQuest.GetLanguageData().SetText("GenDesc", value);
                mContainer["GenDesc"].TextMeshProUGUI.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurQuest.GetGenDesc(), callback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    private void OnTraceTitleEditBtn()
    {
        if (mCurQuest != null)
        {
            Action<string> callback = delegate (string value)
            {
                mCurQuest.GetLanguageData().SetText("TraceTitle", value);
                mContainer["TraceTitle"].TextMeshProUGUI.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurQuest.GetTraceTitle(), callback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    private void OnTraceDescEditBtn()
    {
        if (mCurQuest != null)
        {
            Action<string> callback = delegate (string value)
            {
                mCurQuest.GetLanguageData().SetText("TraceDesc", value);
                mContainer["TraceDesc"].TextMeshProUGUI.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurQuest.GetTraceDesc(), callback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Opens the map picker while a quest is loaded; the callback stores the chosen map id as
    /// DungeonMap.
    /// </summary>
    private void OnDungeonEditBtn()
    {
        if (!string.IsNullOrEmpty(mCurQuestID))
        {

            Action<List<string>> callback = delegate (List<string> mapIDList)
            {
                // Only the first selected map is used, and an empty selection leaves the dungeon
                // map as it was.
                if (mapIDList != null && mapIDList.Count > 0)
                {
                    mCurQuest.DungeonMap = mapIDList[0];
                    UpdateDungeonText();
                }
            };
            // The final 1 caps the map picker at one selection.
            UIManager.Instance.OpenUnique(PanelEnum.SelectMap, null, callback, 1);
        }
    }

    /// <summary>
    /// Clearing stores null, and UpdateDungeonText then shows an empty name.
    /// </summary>
    private void OnDungeonClearBtn()
    {
        mCurQuest.DungeonMap = null;
        UpdateDungeonText();
    }

    /// <summary>
    /// Shows the dungeon map name on m_DungeonBtn. It reads mCurQuest, so a quest must be loaded.
    /// </summary>
    private void UpdateDungeonText()
    {
        string dungeonMapText = string.Empty;
        // No name is shown when the map id is null or unknown.
        var mapInfo = MapModel.Instance.GetMapInfo(mCurQuest.DungeonMap);
        if (mapInfo != null)
        {
            dungeonMapText = mapInfo.GetName();
        }
        m_DungeonBtn.SetText(dungeonMapText);
    }

    #endregion

    #region 底图信息社界面
    /// <summary>
    /// Tab handlers switch the tab root first, then rebuild the tab's list and detail pane. The
    /// list update picks a default selection, which the detail update then shows.
    /// </summary>
    private void OnAllianceToggleValueChagned(bool isOn)
    {
        if (isOn)
        {
            mContainer["InfoTabGroup"].Switch("AllianceRoot");
            UpdateRandomAllianceList(true);
            UpdateRandomAllianceInfo();
        }
    }

    private void OnEntityToggleValueChagned(bool isOn)
    {
        if (isOn)
        {
            mContainer["InfoTabGroup"].Switch("EntityRoot");
            UpdateRandomEntityList(true);
            UpdateSelectedEntityInfo();
        }
    }

    private void OnTriggerToggleValueChagned(bool isOn)
    {
        if (isOn)
        {
            mContainer["InfoTabGroup"].Switch("TriggerRoot");
            UpdateTriggerItemList(true);
        }
    }

    private void OnItemToggleValueChagned(bool isOn)
    {
        if (isOn)
        {
            mContainer["InfoTabGroup"].Switch("ItemRoot");
            UpdateRandomItemList(true);
            UpdateRandomItemInfo();
        }
    }

    private void OnMapRegionToggleValueChagned(bool isOn)
    {
        if (isOn)
        {
            mContainer["InfoTabGroup"].Switch("MapRegionRoot");
            UpdateMapRegionItemList(true);
            UpdateSelectedMapRegion();
        }
    }
    #endregion

    #region 通用功能
    /// <summary>
    /// Asks for a new ID, creates the quest under mModID, adds it to the tree under a suitable
    /// catalog, selects it and saves it.
    /// </summary>
    public void OnNewBtn()
    {
        Action<string> callback = delegate (string questID)
        {
            if (string.IsNullOrEmpty(questID))
                return;

            // Closing the prompt with an empty ID creates nothing. CreateQuestInfo returns null
            // when the quest cannot be created, for example when the ID is already taken, and then
            // the tree is not touched.
            questID = Util.CheckInfoID(questID, ModManager.CurModID);
            // The ID is adjusted with ModManager.CurModID, while the quest is created under
            // mModID, the id given to Show.
            RandomQuestInfo quest = RandomQuestModel.Instance.CreateQuestInfo(questID, mModID);
            if (quest == null)
            {
                return;
            }
            // The catalog comes from the current tree selection when there is one.
            TreeNode<ITreeViewCustomItem> selectedNode = m_CatalogTree.SelectedNode;
            // With nothing selected, the default catalog is used. The loop assumes every root node
            // is a catalog.
            if (selectedNode == null)
            {
                foreach (TreeNode<ITreeViewCustomItem> node in m_CatalogTree.Nodes)
                {
                    if ((node.Item as TreeViewCustomCatalog).IsDefault)
                    {
                        selectedNode = node;
                        break;
                    }
                }
            }
            // A selected quest leaf means its parent catalog. A selected root catalog has no
            // parent and is used itself.
            TreeNode<ITreeViewCustomItem> catalogNode = selectedNode.Parent ?? selectedNode;
            // Mod quests must go under a mod catalog node, so a base catalog is swapped for the
            // mod catalog with the same name.
            if (quest.ModID > 0 && !catalogNode.Item.IsModCatalog())
            {
                // Example: for a mod quest, a base catalog named X is replaced by the mod catalog
                // node named X.
                catalogNode = m_CatalogTree.FindCatalogNode(catalogNode.Item.GetName(), true);
            }
            TreeViewCustomCatalog catalog = catalogNode.Item as TreeViewCustomCatalog;
            // The quest's Catalog is set to the name of the node it is placed under, so the data
            // and the tree agree.
            quest.Catalog = catalog.Name;
            TreeViewCustomItem item = new TreeViewCustomItem(TreeViewCustomItemType.RandomQuest, quest.ModID, quest.ID, quest.Name);
            TreeNode<ITreeViewCustomItem> newQuestNode = new TreeNode<ITreeViewCustomItem>(item);
            catalogNode.Nodes.Add(newQuestNode);
            // The tree scrolls to the new node before selecting it.
            m_CatalogTree.ScrollTo(newQuestNode);
            // Selecting the new node loads it into the editor, and the quest is then saved
            // straight away.
            m_CatalogTree.SelectNode(newQuestNode);
            RandomQuestModel.Instance.SaveQuestInfo(questID);
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, callback));
    }

    /// <summary>
    /// Duplicates mCurQuest under a new ID into the same catalog as the current quest, using the
    /// mod catalog when the copy is a mod quest.
    /// </summary>
    public void OnDuplicateBtn()
    {
        if (mCurQuest != null)
        {
            Action<string> callback = delegate (string newID)
            {
                if (string.IsNullOrEmpty(newID))
                {
                    return;
                }
                newID = Util.CheckInfoID(newID, ModManager.CurModID);
                // A null return means the ID already exists, and a prompt is shown. The copy goes
                // into the same catalog as the current quest.
                RandomQuestInfo quest = RandomQuestModel.Instance.DuplicateQuestInfo(mCurQuest, newID, mModID);
                if (quest != null)
                {
                    // mCurQuest is set only while a leaf is selected, so the selected node has a
                    // catalog parent here.
                    TreeNode<ITreeViewCustomItem> catalogNode = m_CatalogTree.SelectedNode.Parent;
                    if (quest.ModID > 0 && !catalogNode.Item.IsModCatalog())
                    {
                        catalogNode = m_CatalogTree.FindCatalogNode(catalogNode.Item.GetName(), true);
                    }
                    TreeViewCustomCatalog catalog = catalogNode.Item as TreeViewCustomCatalog;
                    quest.Catalog = catalog.Name;
                    TreeViewCustomItem item = new TreeViewCustomItem(TreeViewCustomItemType.RandomQuest, quest.ModID, quest.ID, quest.Name);
                    TreeNode<ITreeViewCustomItem> newQuestNode = new TreeNode<ITreeViewCustomItem>(item);
                    catalogNode.Nodes.Add(newQuestNode);
                    m_CatalogTree.ScrollTo(newQuestNode);
                    // Selecting the copy loads it into the editor. Unlike OnNewBtn, this path does
                    // not save the copy.
                    m_CatalogTree.SelectNode(newQuestNode);
                }
                else
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = "已存在相同ID的任务", YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Buttons = PromptButton.Yes });
                }
            };
            // The ID prompt starts from the current ID.
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mCurQuest.ID, TMP_InputField.LineType.MultiLineSubmit, callback));
        }
    }

    /// <summary>
    /// Saves the data for mModID: the base info or the mod's group data first, then every quest
    /// info.
    /// </summary>
    public void OnSaveBtn()
    {
        // Base-game and mod data are saved to different stores. In both cases all quest infos are
        // saved afterwards.
        if (mModID == 0)
        {
            RandomQuestModel.Instance.SaveInfo();
        }
        else
        {
            RandomQuestModel.Instance.SaveModGroupData(mModID);
        }
        RandomQuestModel.Instance.SaveAllQuestInfo(mModID);
    }

    /// <summary>
    /// Deletes the selected quest after a yes/no prompt. Inside a mod, base-game quests return here
    /// without a prompt.
    /// </summary>
    private void OnDeleteBtn()
    {
        // Inside a mod, base-game quests cannot be deleted.
        if (mCurQuest is null || (ModManager.CurModID > 0 && mCurQuest.ModID == 0))
            return;

        Action<bool> callback = delegate (bool confirm)
        {
            if (confirm)
            {
                // The model and the tree are both updated only after the user confirms.
                RandomQuestModel.Instance.DeleteQuest(mCurQuest.ID);
                // The selected leaf is removed from its catalog; mCurQuest itself is not cleared
                // here.
                TreeNode<ITreeViewCustomItem> catalog = m_CatalogTree.SelectedNode.Parent;
                catalog.Nodes.Remove(m_CatalogTree.SelectedNode);
            }
        };
        // The prompt text includes the quest name.
        string content = Singleton<LocalizationManager>.Instance.Format("是否确认删除{0}？", mCurQuest.Name);
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = content, Callback = callback, Buttons = PromptButton.Yes | PromptButton.No });
    }

    /// <summary>
    /// Groups are edited in a separate panel; UpdateGroupDropdown can then run through the
    /// RandomQuest_UpdateGroupDropdown event.
    /// </summary>
    private void OnEditGroupBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomQuestGroup);
    }

    #endregion

    #region 随机角色与团体
    /// <summary>
    /// Binds the faction list to AllianceList and redraws it. It reads mCurQuest, so a quest must
    /// be loaded.
    /// </summary>
    public void UpdateRandomAllianceList(bool resetPos)
    {
        // The first faction is picked when nothing is selected, so the info pane is never empty
        // while factions exist.
        if ((m_SelectedAlliance is null) && (mCurQuest.AllianceList.Count > 0))
        {
            m_SelectedAlliance = mCurQuest.AllianceList[0];
        }

        // The list is rebound each time, so it reflects adds and removes made directly on
        // AllianceList.
        m_RandomAllianceList.SetDataList(mCurQuest.AllianceList);
        m_RandomAllianceList.UpdateList(resetPos);
    }

    /// <summary>
    /// The row label is "index name", and the toggle is on only for the selected faction.
    /// </summary>
    private void OnRandomAllianceUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_RandomAllianceList.TryGetData(index, out RandomQuestAllianceInfo allianceInfo);
        
        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} {1}", index.ToString(), allianceInfo.Name);
        // Only the selected faction's row toggle is on.
        container.Toggle.SetIsOnWithoutNotify(m_SelectedAlliance == allianceInfo);
    }

    /// <summary>
    /// Runs once per row object. Its handlers read the row's current data from the transform when
    /// they fire.
    /// </summary>
    private void OnRandomAllianceInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["DeleteBtn"].SetButtonOnClick(delegate ()
        {
            // A row with no bound data ignores the click.
            if (!m_RandomAllianceList.TryGetData(transform, out RandomQuestAllianceInfo allianceInfo))
                return;

            // The delete handler reads the row's data and index from its transform. Rows are
            // reused, so a captured index would go stale.
            m_RandomAllianceList.TryGetItemIndex(transform, out int allianceIdx);
            //如果等于当前选中的团体，则选中其他团体
            if (m_SelectedAlliance == allianceInfo)
            {
                // The new selection is the previous faction, or the next one when the first is
                // removed. It becomes null when none is left.
                if (allianceIdx > 0)
                {
                    m_SelectedAlliance = mCurQuest.AllianceList[allianceIdx - 1];
                }
                else
                {
                    if (mCurQuest.AllianceList.Count > 1)
                    {
                        m_SelectedAlliance = mCurQuest.AllianceList[1];
                    }
                    else
                    {
                        m_SelectedAlliance = null;
                    }
                }
                UpdateRandomAllianceInfo();
            }
            // The selection is moved before the removal, while allianceIdx-1 and index 1 still
            // name the neighbours in the old list.
            mCurQuest.AllianceList.RemoveAt(allianceIdx);
            // Redraws after the removal so row labels show the new indices.
            UpdateRandomAllianceList(false);

            //更新实体信息
            foreach (RandomQuestEntityInfo entityInfo in mCurQuest.EntityInfoList)
            {
                // Entities keep their faction as an index into AllianceList. Indices above the
                // removed one move down by one. Entities that pointed at the removed faction fall
                // back to index 0, not to -1.
                if (entityInfo.AllianceIdx > allianceIdx)
                {
                    // Example: three factions, removing index 1: an entity at 2 moves to 1, one at
                    // 1 becomes 0, and one at 0 stays 0.
                    entityInfo.AllianceIdx--;
                }
                else if (entityInfo.AllianceIdx == allianceIdx)
                {
                    entityInfo.AllianceIdx = 0;
                }
            }
            // The entity faction dropdown shrinks by one row, and the selected entity's index is
            // shown again.
            UpdateEntityAllianceDropdown();
        });
        container.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn)
            {
                if (m_RandomAllianceList.TryGetData(transform, out RandomQuestAllianceInfo allianceInfo))
                {
                    m_SelectedAlliance = allianceInfo;
                    UpdateRandomAllianceInfo();

                    // Single-selection is kept by hand. Turning one row on clears the others
                    // without notify.
                    for (int i = 0; i < m_RandomAllianceList.Count; ++i)
                    {
                        // Row transforms are visited by their position in the list's items.
                        Transform itemTrans = m_RandomAllianceList.GetItemInList(i);
                        if (itemTrans == container.transform)
                        {
                            continue;
                        }
                        var cur = mContainer[itemTrans];
                        var toggle = cur.Toggle;
                        toggle.SetIsOnWithoutNotify(false);
                    }
                }
            }
            else
            {
                // Clicking the selected row again cannot turn it off.
                container.Toggle.SetIsOnWithoutNotify(true);
            }
        });
    }

    /// <summary>
    /// Fills the faction pane from m_SelectedAlliance and rebuilds its weight rows, or hides the
    /// pane when nothing is selected.
    /// </summary>
    private void UpdateRandomAllianceInfo()
    {
        if (m_SelectedAlliance != null)
        {
            mContainer["AllianceInfoRoot"].Active = true;
            // The shown index matches the position in AllianceList, and entities refer to factions
            // by that number.
            mContainer["AllianceInfoRoot"]["IndexText"].TextMeshProUGUI.SetText("{0}", mCurQuest.AllianceList.IndexOf(m_SelectedAlliance));
            m_RandomAllianceNameInput.SetTextWithoutNotify(m_SelectedAlliance.Name);
            m_AllianceRelationMinInput.SetTextWithoutNotify(m_SelectedAlliance.RelationMin.ToString());
            m_AllianceRelationMaxInput.SetTextWithoutNotify(m_SelectedAlliance.RelationMax.ToString());
            m_AllianceMoralMinInput.SetTextWithoutNotify(m_SelectedAlliance.MoralMin.ToString());
            m_AllianceMoralMaxInput.SetTextWithoutNotify(m_SelectedAlliance.MoralMax.ToString());

            // All weight rows are cleared before rebuilding, so rows of a previously selected
            // faction do not remain.
            m_AllianceWeightItemList.Clear(true);
            if (m_SelectedAlliance.AllianceWeightMap != null)
            {
                foreach (var pairs in m_SelectedAlliance.AllianceWeightMap)
                {
                    string allianceID = pairs.Key;
                    int weight = pairs.Value;
                    Transform item = m_AllianceWeightItemList.InstantiateItem(-1, true);
                    TransformContainer weightUI = mContainer[item];
                    // Weight keys are faction ids from AllianceModel, and the row shows that
                    // faction's name.
                    AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(allianceID);
                    weightUI["NameText"].TextMeshProUGUI.text = allianceInfo.GetName();
                    weightUI["WeightInputField"].InputField.SetTextWithoutNotify(weight.ToString());
                    // Each row's closures capture the faction id. The list is rebuilt after
                    // deletes, so ids stay in sync.
                    weightUI["WeightInputField"].SetInputFieldOnEndEdit(delegate (string content)
                    {
                        if (!int.TryParse(content, out int value) || value < 0)
                        {
                            value = 0;
                            weightUI["WeightInputField"].InputField.SetTextWithoutNotify("0");
                        }

                        // The weight is written under the faction id captured for this row.
                        m_SelectedAlliance.AllianceWeightMap[allianceID] = value;
                    });
                    weightUI["DeleteBtn"].SetButtonOnClick(delegate ()
                    {
                        m_SelectedAlliance.AllianceWeightMap.Remove(allianceID);
                        // Removing an entry rebuilds every row from the map.
                        UpdateRandomAllianceInfo();
                    });
                }
            }
        }
        else
        {
            mContainer["AllianceInfoRoot"].Active = false;
        }
    }

    /// <summary>
    /// Appends a new faction, selects it, and refreshes the list, the pane and the entity faction
    /// dropdown.
    /// </summary>
    private void OnAddAllianceBtnClick()
    {
        // New factions start with the widest default ranges: morality -100..100 and relation
        // -2000..2000.
        m_SelectedAlliance = new RandomQuestAllianceInfo() { MoralMin = -100, MoralMax = 100, RelationMin = -2000, RelationMax = 2000 };
        mCurQuest.AllianceList.Add(m_SelectedAlliance);
        UpdateRandomAllianceList(false);
        UpdateRandomAllianceInfo();
        // The entity faction dropdown gains a row for the new faction.
        UpdateEntityAllianceDropdown();
    }

    /// <summary>
    /// Opens the faction picker; the callback adds the chosen faction id with weight 1.
    /// </summary>
    private void OnAddAllianceWeightBtn()
    {
        if (m_SelectedAlliance != null)
        {
            Action<string> callback = delegate (string allianceID)
            {
                // The map is created on first use.
                if (m_SelectedAlliance.AllianceWeightMap == null)
                {
                    m_SelectedAlliance.AllianceWeightMap = new Dictionary<string, int>();
                }
                // A faction already present keeps its current weight. New ones start at 1.
                if (!m_SelectedAlliance.AllianceWeightMap.ContainsKey(allianceID))
                {
                    m_SelectedAlliance.AllianceWeightMap.Add(allianceID, 1);
                }
                UpdateRandomAllianceInfo();
            };
            // The "0" argument is passed through to the faction picker as is.
            UIManager.Instance.OpenUnique(PanelEnum.SelectAlliance, "0", callback);
        }
    }

    /// <summary>
    /// Clears every weight of the selected faction; a null map is left as null.
    /// </summary>
    private void OnClearAllianceWeightBtn()
    {
        if (m_SelectedAlliance?.AllianceWeightMap != null)
        {
            m_SelectedAlliance.AllianceWeightMap.Clear();
            UpdateRandomAllianceInfo();
        }
    }

    private void OnCopyAllianceWeightBtn()
    {
        if (m_SelectedAlliance?.AllianceWeightMap != null)
        {
            // The clipboard holds a deep copy, so later edits to the source do not change what
            // gets pasted.
            mAllianceClipBoard = m_SelectedAlliance.AllianceWeightMap.CloneObject(true);
            UpdateRandomAllianceInfo();
        }
    }

    /// <summary>
    /// Creates the map if needed even when the clipboard is empty, then merges the clipboard in.
    /// </summary>
    public void OnPasteAllianceWeightBtn()
    {
        if (m_SelectedAlliance != null)
        {
            if (m_SelectedAlliance.AllianceWeightMap is null)
                m_SelectedAlliance.AllianceWeightMap = new Dictionary<string, int>();
            
            if (mAllianceClipBoard != null)
            {
                // Pasting merges into the map. Clipboard keys overwrite matching weights and other
                // entries stay.
                foreach (var item in mAllianceClipBoard)
                    m_SelectedAlliance.AllianceWeightMap[item.Key] = item.Value;
            }
            
            UpdateRandomAllianceInfo();
        }
    }

    /// <summary>
    /// Renaming redraws the faction list and the entity faction dropdown, since both show the name.
    /// </summary>
    private void OnRandomAllianceNameEndEdit(string content)
    {
        if (m_RandomAllianceNameInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedAlliance != null)
        {
            m_SelectedAlliance.Name = content;
            UpdateRandomAllianceList(false);
            UpdateEntityAllianceDropdown();
        }
    }

    /// <summary>
    /// Example, if FriendinessInterval were {-50, 50}: entering 80 stores 50, entering -80 stores
    /// 0, and min 30 with max 10 raises max to 30.
    /// </summary>
    private void OnAllianceRelationMinEndEdit(string value)
    {
        if (m_AllianceRelationMinInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedAlliance != null)
        {
            int min;
            // The relation range comes from FriendinessInterval[0..1]. Values below the lower
            // bound, or input that is not a number, become 0, and values above the upper bound
            // become the upper bound. Min ≤ max is kept by moving the other bound.
            if (!int.TryParse(value, out min) || min < AllianceModel.Instance.mGameData.FriendinessInterval[0])
            {
                min = 0;
                m_AllianceRelationMinInput.SetTextWithoutNotify("0");
            }
            else if (min > AllianceModel.Instance.mGameData.FriendinessInterval[1])
            {
                min = AllianceModel.Instance.mGameData.FriendinessInterval[1];
                m_AllianceRelationMinInput.SetTextWithoutNotify(min.ToString());
            }
            if (min > m_SelectedAlliance.RelationMax)
            {
                m_SelectedAlliance.RelationMax = min;
                m_AllianceRelationMaxInput.SetTextWithoutNotify(min.ToString());
            }
            m_SelectedAlliance.RelationMin = min;
        }
    }

    /// <summary>
    /// Same clamping as the minimum. Example: with min 20, entering 5 stores max 5 and lowers min
    /// to 5.
    /// </summary>
    private void OnAllianceRelationMaxEndEdit(string value)
    {
        if (m_AllianceRelationMaxInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedAlliance != null)
        {
            int max;
            if (!int.TryParse(value, out max) || max < AllianceModel.Instance.mGameData.FriendinessInterval[0])
            {
                max = 0;
                m_AllianceRelationMaxInput.SetTextWithoutNotify("0");
            }
            else if (max > AllianceModel.Instance.mGameData.FriendinessInterval[1])
            {
                max = AllianceModel.Instance.mGameData.FriendinessInterval[1];
                m_AllianceRelationMaxInput.SetTextWithoutNotify(max.ToString());
            }
            if (max < m_SelectedAlliance.RelationMin)
            {
                m_SelectedAlliance.RelationMin = max;
                m_AllianceRelationMinInput.SetTextWithoutNotify(max.ToString());
            }
            m_SelectedAlliance.RelationMax = max;
        }
    }

    /// <summary>
    /// Example: -150 stores 0, 150 stores 100, and min 50 with max 20 raises max to 50.
    /// </summary>
    private void OnAllianceMoralMinEndEdit(string value)
    {
        if (m_AllianceMoralMinInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedAlliance != null)
        {
            // Morality is kept within -100..100. Values below -100, or input that is not a number,
            // become 0, and values above 100 become 100. Min and max pull each other so min ≤ max
            // holds.
            if (!int.TryParse(value, out int min) || min < -100)
            {
                min = 0;
                m_AllianceMoralMinInput.SetTextWithoutNotify("0");
            }
            else if (min > 100)
            {
                min = 100;
                m_AllianceMoralMinInput.SetTextWithoutNotify(min.ToString());
            }
            if (min > m_SelectedAlliance.MoralMax)
            {
                m_SelectedAlliance.MoralMax = min;
                m_AllianceMoralMaxInput.SetTextWithoutNotify(min.ToString());
            }
            m_SelectedAlliance.MoralMin = min;
        }
    }

    /// <summary>
    /// Example: with min 40, entering 10 stores max 10 and lowers min to 10.
    /// </summary>
    private void OnAllianceMoralMaxEndEdit(string value)
    {
        if (m_AllianceMoralMaxInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedAlliance != null)
        {
            if (!int.TryParse(value, out int max) || max < -100)
            {
                max = 0;
                m_AllianceMoralMaxInput.SetTextWithoutNotify("0");
            }
            else if (max > 100)
            {
                max = 100;
                m_AllianceMoralMaxInput.SetTextWithoutNotify(max.ToString());
            }
            if (max < m_SelectedAlliance.MoralMin)
            {
                m_SelectedAlliance.MoralMin = max;
                m_AllianceMoralMinInput.SetTextWithoutNotify(max.ToString());
            }
            m_SelectedAlliance.MoralMax = max;
        }
    }

    /// <summary>
    /// Negative or unparseable input becomes 0. m_SelectedEntity is read without a check; this
    /// field is shown only for ContextArg entities inside the entity pane, which is hidden when no
    /// entity is selected.
    /// </summary>
    private void OnContextArgIdxEndEdit(string value)
    {
        if (m_ContextArgIdxInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (!int.TryParse(value, out int idx) || idx < 0)
        {
            idx = 0;
            m_ContextArgIdxInput.SetTextWithoutNotify("0");
        }
        m_SelectedEntity.ContextArgIdx = idx;
    }

    /// <summary>
    /// Example: entering -4 stores -4, and entering letters stores 0.
    /// </summary>
    private void OnTeamIdEndEdit(string value)
    {
        if (m_TeamIdInput.wasCanceled)
            GameTempValue.CanCancel = false;

        // Team ids may be negative, and only input that is not a number becomes 0.
        if (!int.TryParse(value, out int teamID))
        {
            teamID = 0;
            m_TeamIdInput.SetTextWithoutNotify("0");
        }
        m_SelectedEntity.TeamID = teamID;
    }

    /// <summary>
    /// Rebuilds the entity faction rows as "i-name" and selects the entity's AllianceIdx.
    /// </summary>
    private void UpdateEntityAllianceDropdown()
    {
        // Entity faction rows have no "无" row, so the row index equals AllianceIdx.
        for (int i = 0; i < mCurQuest.AllianceList.Count; ++i)
        {
            var allianceInfo = mCurQuest.AllianceList[i] as RandomQuestAllianceInfo;
            string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), allianceInfo.Name);
            TMP_Dropdown.OptionData type;
            if (m_EntityAllianceDropdown.options.Count > i)
            {
                type = m_EntityAllianceDropdown.options[i];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_EntityAllianceDropdown.options.Add(type);
            }
            type.text = content;
        }
        // Rows past the faction count are removed from the end. Example: 4 rows and 2 factions
        // remove 2 rows.
        int removeRange = m_EntityAllianceDropdown.options.Count - mCurQuest.AllianceList.Count;
        for (int i = 0; i < removeRange; ++i)
        {
            m_EntityAllianceDropdown.options.RemoveAt(m_EntityAllianceDropdown.options.Count - 1);
        }
        m_EntityAllianceDropdown.RefreshShownValue();
        if (m_SelectedEntity != null)
        {
            m_EntityAllianceDropdown.SetValueWithoutNotify(m_SelectedEntity.AllianceIdx);
        }
    }

    /// <summary>
    /// Same pattern as the faction dropdown, listing map regions as "i-name".
    /// </summary>
    private void UpdateEntityPositionDropdown()
    {
        // Position rows match MapRegionList one to one, so the row index is the MapRegionIdx.
        for (int i = 0; i < mCurQuest.MapRegionList.Count; ++i)
        {
            var funcRegion = mCurQuest.MapRegionList[i] as RandomQuestMapRegion;
            string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), funcRegion.Name);
            TMP_Dropdown.OptionData type;
            if (m_EntityPositionDropdown.options.Count > i)
            {
                type = m_EntityPositionDropdown.options[i];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_EntityPositionDropdown.options.Add(type);
            }
            type.text = content;
        }
        int removeRange = m_EntityPositionDropdown.options.Count - mCurQuest.MapRegionList.Count;
        for (int i = 0; i < removeRange; ++i)
        {
            m_EntityPositionDropdown.options.RemoveAt(m_EntityPositionDropdown.options.Count - 1);
        }
        m_EntityPositionDropdown.RefreshShownValue();
        if (m_SelectedEntity != null)
        {
            m_EntityPositionDropdown.SetValueWithoutNotify(m_SelectedEntity.MapRegionIdx);
        }
    }
    #endregion

    #region 随机实体
    /// <summary>
    /// Binds the entity list to EntityInfoList and picks the first entity when nothing is selected.
    /// </summary>
    public void UpdateRandomEntityList(bool resetPos)
    {
        if ((m_SelectedEntity is null) && (mCurQuest.EntityInfoList.Count > 0))
        {
            m_SelectedEntity = mCurQuest.EntityInfoList[0];
        }

        m_RandomEntityList.SetDataList(mCurQuest.EntityInfoList);
        m_RandomEntityList.UpdateList(resetPos);
    }

    /// <summary>
    /// Besides the label and toggle, this keeps the drag handle and drop target indices equal to
    /// the row's index, because rows are reused for different indices.
    /// </summary>
    private void OnRandomEntityUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_RandomEntityList.TryGetData(index, out RandomQuestEntityInfo entityInfo);

        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} {1}", index.ToString(), entityInfo.Name);
        container.Toggle.SetIsOnWithoutNotify(m_SelectedEntity == entityInfo);

        //Setup DragAndDrop component
        var dragItem = container["DragHandle"].GetComponent<DraggableItem>();
        var dragDropTarget = container.GetComponent<DropTarget>();
        // The drop target and drag handle share the row index. A drop therefore swaps the dragged
        // entity with the one at the target row.
        dragDropTarget.Index = dragItem.Index = index;
    }

    /// <summary>
    /// Attaches delete, selection and drag handling once per row object.
    /// </summary>
    private void OnRandomEntityInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["DeleteBtn"].SetButtonOnClick(delegate()
        {
            if (!m_RandomEntityList.TryGetData(transform, out RandomQuestEntityInfo entityInfo))
                return;

            // The index is read from the row at the time of the click.
            m_RandomEntityList.TryGetItemIndex(transform, out int entityIdx);
            if (m_SelectedEntity == entityInfo)
            {
                // Same fallback as for factions. The previous entity is selected, or the next one
                // when the first is deleted, or null when the list becomes empty.
                if (entityIdx > 0)
                {
                    m_SelectedEntity = mCurQuest.EntityInfoList[entityIdx - 1];
                }
                else
                {
                    if (mCurQuest.EntityInfoList.Count > 1)
                    {
                        m_SelectedEntity = mCurQuest.EntityInfoList[1];
                    }
                    else
                    {
                        m_SelectedEntity = null;
                    }
                }
                UpdateSelectedEntityInfo();
            }

            // Removal goes through the quest, not the list directly, so index fix-ups elsewhere
            // are handled by that call.
            mCurQuest.RemoveEntityInfo(entityIdx); 
            // Redraws after the removal; the selection may already have moved to a neighbour.
            UpdateRandomEntityList(false);
        });
        // Same single-selection handling as the faction rows.
        container.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn)
            {
                if (m_RandomEntityList.TryGetData(transform, out RandomQuestEntityInfo entityInfo))
                {
                    m_SelectedEntity = entityInfo;
                    UpdateSelectedEntityInfo();

                    for (int i = 0; i < m_RandomEntityList.Count; ++i)
                    {
                        Transform itemTrans = m_RandomEntityList.GetItemInList(i);
                        if (itemTrans == container.transform)
                        {
                            continue;
                        }
                        var cur = mContainer[itemTrans];
                        var toggle = cur.Toggle;
                        toggle.SetIsOnWithoutNotify(false);
                    }
                }
            }
            else
            {
                container.Toggle.SetIsOnWithoutNotify(true);
            }
        });

        //初始化拖动
        var dragItem = container["DragHandle"].GetComponent<DraggableItem>();
        var dragDropTarget = container.GetComponent<DropTarget>();
        // The drag and drop pair is tagged with the ParentID set here.
        dragDropTarget.ParentID = dragItem.ParentID = m_RandomItemList.GetInstanceID();
        // On drop, the dragged row's current index and the target row's index are swapped in the
        // quest, and the list is redrawn.
        dragItem.onEndDrag = delegate (DropTarget target)
        {
            m_RandomEntityList.TryGetItemIndex(transform, out int currentIndex);
            // The swap goes through the quest, not the list.
            mCurQuest.SwapEntityInfo(currentIndex, target.Index);

            UpdateRandomEntityList(false);
        };
    }

    /// <summary>
    /// Renaming redraws the entity list so the row label follows.
    /// </summary>
    private void OnRandomEntityNameEndEdit(string content)
    {
        if (m_RandomEntityNameInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedEntity != null)
        {
            m_SelectedEntity.Name = content;
            UpdateRandomEntityList(false);
        }
    }

    /// <summary>
    /// Rebuilds the weight rows from the map for the entity's type. It reads m_SelectedEntity
    /// without a check, so callers run it only with an entity selected.
    /// </summary>
    private void UpdateEntityWeightItemList(bool resetPos)
    {
        // Only EntityInfo and EntityData types have weight maps, and each keeps its own map. Other
        // types show an empty list.
        if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
        {
            // The list of keys is taken from a pool and returned at the end of the scope, after
            // SetDataList has used it.
            using var block = ListPool<string>.Block(out var keys);
            foreach (var pairs in m_SelectedEntity.mEntityInfoWeightMap)
            {
                keys.Add(pairs.Key);
            }
            m_EntityWeightItemList.SetDataList(keys);
            m_EntityWeightItemList.UpdateList(resetPos);
        }
        else if (m_SelectedEntity.Type ==  RandomQuestEntityType.EntityData)
        {
            using var block = ListPool<string>.Block(out var keys);
            foreach (var pairs in m_SelectedEntity.mEntityDataWeightMap)
            {
                keys.Add(pairs.Key);
            }
            m_EntityWeightItemList.SetDataList(keys);
            m_EntityWeightItemList.UpdateList(resetPos);
        }
        else
        {
            m_EntityWeightItemList.ClearList();
        }
    }

    /// <summary>
    /// Labels each row "name（id）" and fills the weight from the map for the entity's current type.
    /// </summary>
    private void OnEntityWeightUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_EntityWeightItemList.TryGetData(index, out string entityID);

        if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
        {
            var entityInfo = MapEntityModel.Instance.GetEntityInfo(entityID);
            // Ids that cannot be resolved still get a row, labelled "未知实体" (unknown entity), so
            // they can be seen and deleted.
            string entityInfoName = entityInfo is null ? "未知实体" : entityInfo.GetName();
            container["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", entityInfoName, entityID);
            // A key missing from the map leaves weight at 0.
            m_SelectedEntity.mEntityInfoWeightMap.TryGetValue(entityID, out int weight);
            container["WeightInputField"].InputField.SetTextWithoutNotify(weight.ToString());
        }
        else
        {
            // Any type other than EntityInfo reads from the entity data map; for types without a
            // weight map the list is already empty.
            var entityData = MapEntityModel.Instance.GetOriginData(entityID);
            string entityInfoName = entityData is null ? "未知实体" : entityData.GetName();
            container["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", entityInfoName, entityID);
            m_SelectedEntity.mEntityDataWeightMap.TryGetValue(entityID, out int weight);
            container["WeightInputField"].InputField.SetTextWithoutNotify(weight.ToString());
        }
    }

    /// <summary>
    /// The row handlers read the key from the row at the time of the event.
    /// </summary>
    private void OnEntityWeightInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["WeightInputField"].SetInputFieldOnEndEdit(delegate (string content)
        {
            if (!m_EntityWeightItemList.TryGetData(transform, out string entityID))
                return;

            // Weights are clamped to 0 or more and written to the map that matches the entity's
            // current type.
            if (!int.TryParse(content, out int weight) || weight < 0)
            {
                weight = 0;
                container["WeightInputField"].InputField.SetTextWithoutNotify("0");
            }

            // The type is read when the edit ends, so the value goes into the map of the current
            // type.
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
            {
                m_SelectedEntity.mEntityInfoWeightMap[entityID] = weight;
            }
            else
            {
                m_SelectedEntity.mEntityDataWeightMap[entityID] = weight;
            }
        });
        container["DeleteBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_EntityWeightItemList.TryGetData(transform, out string entityID))
                return;

            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
            {
                m_SelectedEntity.mEntityInfoWeightMap.Remove(entityID);
            }
            else
            {
                m_SelectedEntity.mEntityDataWeightMap.Remove(entityID);
            }
            // Redraws from the map after the removal.
            UpdateEntityWeightItemList(false);
        });
    }

    /// <summary>
    /// 更新实体信息
    /// </summary>
    private void UpdateSelectedEntityInfo()
    {
        if (m_SelectedEntity != null)
        {
            //1. 设置基本数据
            mContainer["EntityInfoRoot"].Active = true;
            // The index shown is the entity's position in EntityInfoList.
            mContainer["EntityRoot"]["IndexText"].TextMeshProUGUI.text = mCurQuest.EntityInfoList.IndexOf(m_SelectedEntity).ToString();
            m_RandomEntityNameInput.SetTextWithoutNotify(m_SelectedEntity.Name);
            // The type's numeric value is used as the row index, matching the dropdown built from
            // RandomIdleMan onward.
            m_EntityTypeDropdown.SetValueWithoutNotify((int)m_SelectedEntity.Type);
            m_ShowAskPosForEntityToggle.SetIsOnWithoutNotify(m_SelectedEntity.AskPos);
            m_ShowQuestMarkForEntityToggle.SetIsOnWithoutNotify(m_SelectedEntity.ShowMark);
            m_TeamIdInput.SetTextWithoutNotify(m_SelectedEntity.TeamID.ToString());
            m_ForbidMoveToggle.SetIsOnWithoutNotify(m_SelectedEntity.ForbidMove);
            // The active-attack option is shown only for the fixed entity types and the two
            // new-family types.
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo || m_SelectedEntity.Type == RandomQuestEntityType.EntityData || m_SelectedEntity.Type == RandomQuestEntityType.RandomNewFamilyChr || m_SelectedEntity.Type == RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance)
            {
                mContainer["ActiveAttackToggle"].Active = true;
                mContainer["ActiveAttackToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedEntity.ActiveAttack);
            }
            else
            {
                mContainer["ActiveAttackToggle"].Active = false;
            }


            //2. 更新动态 UI
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo || m_SelectedEntity.Type == RandomQuestEntityType.EntityData)
            {
                // Fixed entity types show only the info root among these; the entity data type
                // also hides the position row.
                mContainer["EntityInfoRoot"]["GenderRoot"].Active = false;
                mContainer["EntityInfoRoot"]["AllianceRoot"].Active = false;
                mContainer["EntityInfoRoot"]["InfoRoot"].Active = true;
                mContainer["EntityInfoRoot"]["DataRoot"].Active = false;
                mContainer["EntityInfoRoot"]["ContextArgIdx"].Active = false;
                if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
                {
                    mContainer["EntityInfoRoot"]["EntityPosition"].Active = true;
                    UpdateEntityPositionDropdown();
                    // Weight maps are created on demand so the weight list can read them.
                    if (m_SelectedEntity.mEntityInfoWeightMap is null)
                        m_SelectedEntity.mEntityInfoWeightMap = new Dictionary<string, int>();
                }
                else
                {
                    mContainer["EntityInfoRoot"]["EntityPosition"].Active = false;
                    if (m_SelectedEntity.mEntityDataWeightMap is null)
                        m_SelectedEntity.mEntityDataWeightMap = new Dictionary<string, int>();
                }
            }
            else
            {
                // The position row starts hidden for random and context types; the new-family
                // branch turns it back on.
                mContainer["EntityInfoRoot"]["EntityPosition"].Active = false;
                if (m_SelectedEntity.Type == RandomQuestEntityType.RandomIdleMan)
                {
                    mContainer["EntityInfoRoot"]["GenderRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["AllianceRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["InfoRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["DataRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["ContextArgIdx"].Active = false;
                    // Idle men show the gender and data roots.
                    m_EntityGenderDropdown.SetValueWithoutNotify(m_SelectedEntity.GenderFlag);
                }
                else if (m_SelectedEntity.Type == RandomQuestEntityType.RandomNewFamilyChr || m_SelectedEntity.Type == RandomQuestEntityType.RandomNewFamilyChrWithNoAlliance)
                {
                    // New-family types show gender, faction and position.
                    mContainer["EntityInfoRoot"]["GenderRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["AllianceRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["InfoRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["DataRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["ContextArgIdx"].Active = false;
                    m_EntityGenderDropdown.SetValueWithoutNotify(m_SelectedEntity.GenderFlag);
                    // The faction dropdown and generation bounds are refreshed for family types.
                    UpdateEntityAllianceDropdown();
                    m_AllianceMinGenInput.SetTextWithoutNotify(m_SelectedEntity.MinAllianceGeneration.ToString());
                    m_AllianceMaxGenInput.SetTextWithoutNotify(m_SelectedEntity.AllianceGeneration.ToString());
                    mContainer["EntityInfoRoot"]["EntityPosition"].Active = true;
                    UpdateEntityPositionDropdown();
                }
                else if (m_SelectedEntity.Type == RandomQuestEntityType.RandomFamilyChr)
                {
                    // Family entities show the gender, faction and data roots but no position.
                    mContainer["EntityInfoRoot"]["GenderRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["AllianceRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["InfoRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["DataRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["ContextArgIdx"].Active = false;
                    m_EntityGenderDropdown.SetValueWithoutNotify(m_SelectedEntity.GenderFlag);
                    UpdateEntityAllianceDropdown();
                    m_AllianceMinGenInput.SetTextWithoutNotify(m_SelectedEntity.MinAllianceGeneration.ToString());
                    m_AllianceMaxGenInput.SetTextWithoutNotify(m_SelectedEntity.AllianceGeneration.ToString());
                }
                else if (m_SelectedEntity.Type == RandomQuestEntityType.ContextArg)
                {
                    // ContextArg entities show the data root and the context index field.
                    mContainer["EntityInfoRoot"]["GenderRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["AllianceRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["InfoRoot"].Active = false;
                    mContainer["EntityInfoRoot"]["DataRoot"].Active = true;
                    mContainer["EntityInfoRoot"]["ContextArgIdx"].Active = true;
                    m_ContextArgIdxInput.SetTextWithoutNotify(m_SelectedEntity.ContextArgIdx.ToString());
                }

                // isOn is assigned with notify, so the toggle handlers run and the move dropdown
                // is rebuilt as well.
                m_MoveOnCreateToggle.isOn = m_SelectedEntity.MoveOnCreate;
                // ReturnOnEnd is set the same way; its handler only stores the flag.
                m_ReturnOnEndToggle.isOn = m_SelectedEntity.ReturnOnEnd;
                // Also called directly, because assigning isOn raises the toggle handler only when
                // the value actually changes.
                UpdateEntityMovePositionDropdown();
            }
            // Weight rows are rebuilt for every type; types without a weight map get an empty
            // list.
            UpdateEntityWeightItemList(true);
        }
        else
        {
            mContainer["EntityInfoRoot"].Active = false;
        }
    }

    /// <summary>
    /// Shows the move dropdown only for entities that move on creation, listing regions as
    /// "i-name".
    /// </summary>
    private void UpdateEntityMovePositionDropdown()
    {
        // The move target dropdown is shown only when the entity moves on creation, and then it
        // lists map regions by index.
        if (!m_SelectedEntity.MoveOnCreate)
        {
            m_EntityMovePositionDropdown.gameObject.SetActive(false);
        }
        else
        {
            for (int i = 0; i < mCurQuest.MapRegionList.Count; ++i)
            {
                var funcRegion = mCurQuest.MapRegionList[i] as RandomQuestMapRegion;
                string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), funcRegion.Name);
                TMP_Dropdown.OptionData type;
                if (m_EntityMovePositionDropdown.options.Count > i)
                {
                    type = m_EntityMovePositionDropdown.options[i];
                }
                else
                {
                    type = new TMP_Dropdown.OptionData();
                    m_EntityMovePositionDropdown.options.Add(type);
                }
                type.text = content;
            }
            // Rows past the region count are trimmed, as in the other region dropdowns.
            int removeRange = m_EntityMovePositionDropdown.options.Count - mCurQuest.MapRegionList.Count;
            for (int i = 0; i < removeRange; ++i)
            {
                m_EntityMovePositionDropdown.options.RemoveAt(m_EntityMovePositionDropdown.options.Count - 1);
            }
            m_EntityMovePositionDropdown.RefreshShownValue();
            if (m_SelectedEntity != null)
            {
                m_EntityMovePositionDropdown.SetValueWithoutNotify(m_SelectedEntity.MovePositionIdx);
            }
            m_EntityMovePositionDropdown.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Adds an entity with default values, selects it, and refreshes the list, the pane and the
    /// stage entity dropdown.
    /// </summary>
    private void OnAddEntityBtnClick()
    {
        // New entities default to RandomIdleMan with empty weight maps, and their position is
        // shown when asked.
        RandomQuestEntityInfo entityInfo = new RandomQuestEntityInfo()
        {
            Type = RandomQuestEntityType.RandomIdleMan,
            mEntityDataWeightMap = new Dictionary<string, int>(),
            mEntityInfoWeightMap = new Dictionary<string, int>(),
            AskPos = true
        };
        mCurQuest.EntityInfoList.Add(entityInfo);
        m_SelectedEntity = entityInfo;
        UpdateRandomEntityList(false);
        UpdateSelectedEntityInfo();
        // The stage entity dropdown lists entities by index, so it must grow too.
        UpdateStageEntityDropdown();
    }

    private void OnCopyEntityBtnClick()
    {
        if (m_SelectedEntity != null)
        {
            // The copy is a deep clone appended at the end, and it becomes the selection.
            RandomQuestEntityInfo entityInfo = m_SelectedEntity.CloneObject(true);
            // The copy is appended, so the indices of existing entities do not change.
            mCurQuest.EntityInfoList.Add(entityInfo);
            m_SelectedEntity = entityInfo;
            UpdateRandomEntityList(false);
            UpdateSelectedEntityInfo();
            UpdateStageEntityDropdown();
        }
    }

    /// <summary>
    /// Stores the dropdown row as the faction index; row i is faction i.
    /// </summary>
    private void OnEntityAllianceDropdown(int num)
    {
        if (m_SelectedEntity != null)
        {
            m_SelectedEntity.AllianceIdx = num;
        }
    }

    /// <summary>
    /// Opens the picker that matches the entity's weight type; other types do nothing.
    /// </summary>
    private void OnAddEntityWeightBtnClick()
    {
        if (m_SelectedEntity != null)
        {
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
            {
                Action<List<string>> callback = delegate (List<string> entityList)
                {
                    // An empty pick changes nothing.
                    if (entityList.Count > 0)
                    {
                        for (int i = 0; i < entityList.Count; ++i)
                        {
                            // Picked entities get weight 1, and any weight they already had is
                            // overwritten.
                            m_SelectedEntity.mEntityInfoWeightMap[entityList[i]] = 1;
                        }
                        UpdateEntityWeightItemList(false);
                    }
                };
                // int.MaxValue lets the picker select any number of entities.
                UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntity, callback, int.MaxValue, null, 0ul);
            }
            else if (m_SelectedEntity.Type == RandomQuestEntityType.EntityData)
            {
                Action<List<string>> callback = delegate (List<string> entityList)
                {
                    if (entityList.Count > 0)
                    {
                        for (int i = 0; i < entityList.Count; ++i)
                        {
                            m_SelectedEntity.mEntityDataWeightMap[entityList[i]] = 1;
                        }
                        UpdateEntityWeightItemList(false);
                    }
                };
                // The data picker uses the same callback pattern; its -1 argument is passed
                // through as is.
                UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntityData, callback, int.MaxValue, -1);
            }
        }
    }

    /// <summary>
    /// Clears the weight map of the entity's current type; other types only redraw.
    /// </summary>
    public void OnClearEntityWeightBtn()
    {
        if (m_SelectedEntity != null)
        {
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
            {
                m_SelectedEntity.mEntityInfoWeightMap.Clear();
            }
            else if (m_SelectedEntity.Type == RandomQuestEntityType.EntityData)
            {
                m_SelectedEntity.mEntityDataWeightMap.Clear();
            }
            UpdateEntityWeightItemList(false);
        }
    }

    /// <summary>
    /// Copies the map of the entity's type into that type's clipboard.
    /// </summary>
    public void OnCopyEntityWeightBtn()
    {
        if (m_SelectedEntity != null)
        {
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
            {
                // Each entity type has its own clipboard, so a copy from one type cannot be pasted
                // into the other.
                mEntityInfoWeightClipBoard = m_SelectedEntity.mEntityInfoWeightMap.CloneObject(true);
            }
            else if (m_SelectedEntity.Type == RandomQuestEntityType.EntityData)
            {
                mEntityDataWeightClipboard = m_SelectedEntity.mEntityDataWeightMap.CloneObject(true);
            }
            UpdateEntityWeightItemList(false);
        }
    }

    /// <summary>
    /// Merges the clipboard of the entity's type into the matching map.
    /// </summary>
    public void OnPasteEntityWeightBtn()
    {
        if (m_SelectedEntity != null)
        {
            if (m_SelectedEntity.Type == RandomQuestEntityType.EntityInfo)
            {
                if (mEntityInfoWeightClipBoard != null)
                {
                    foreach (KeyValuePair<string, int> pairs in mEntityInfoWeightClipBoard)
                    {
                        // Pasting overwrites matching keys and keeps the rest.
                        m_SelectedEntity.mEntityInfoWeightMap[pairs.Key] = pairs.Value;
                    }
                }
            }
            else if (m_SelectedEntity.Type == RandomQuestEntityType.EntityData)
            {
                if (mEntityDataWeightClipboard != null)
                {
                    foreach (KeyValuePair<string, int> pairs in mEntityDataWeightClipboard)
                    {
                        m_SelectedEntity.mEntityDataWeightMap[pairs.Key] = pairs.Value;
                    }
                }
            }
            UpdateEntityWeightItemList(false);
        }
    }
    #endregion

    #region 任务触发器
    /// <summary>
    /// Binds the trigger rows to TriggerList and redraws them.
    /// </summary>
    private void UpdateTriggerItemList(bool resetPos)
    {
        m_TriggerItemList.SetDataList(mCurQuest.TriggerList);
        m_TriggerItemList.UpdateList(resetPos);
    }

    /// <summary>
    /// The row label is "index.name（id）", shown next to the auto-register toggle.
    /// </summary>
    private void OnTriggerUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_TriggerItemList.TryGetData(index, out RandomQuestTriggerInfo triggerInfo);
        var trigger = TriggerModel.Instance.GetTrigger(triggerInfo.TriggerID);
        // Trigger ids that do not resolve are shown as "未知触发器" (unknown trigger) instead of
        // failing.
        string triggerName = trigger is null ? "未知触发器" : trigger.TriggerName;

        container["Toggle"].Toggle.SetIsOnWithoutNotify(triggerInfo.AutoRegister);
        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}.{1}（{2}）", index.ToString(), triggerName, triggerInfo.TriggerID);
    }

    private void OnTriggerInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        // AutoRegister is written to the row's trigger info when toggled.
        container["Toggle"].SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (m_TriggerItemList.TryGetData(transform, out RandomQuestTriggerInfo triggerInfo))
                triggerInfo.AutoRegister = isOn;
        });
        container["DeleteBtn"].SetButtonOnClick(delegate ()
        {
            // A row with no index ignores the click.
            if (!m_TriggerItemList.TryGetItemIndex(transform, out int triggerIdx))
                return;

            // Trigger indices above the removed one shift down by one, and an index equal to it
            // becomes -1, meaning none. The same rule is applied to the quest's condition and
            // generate triggers, each stage's dynamic list, and its event and finish triggers.
            if (mCurQuest.ConditionTriggerIdx > triggerIdx)
            {
                // Example: triggers 0..3, removing 1: ConditionTriggerIdx 3 becomes 2, 1 becomes
                // -1, and 0 stays 0.
                mCurQuest.ConditionTriggerIdx--;
            }
            else if (mCurQuest.ConditionTriggerIdx == triggerIdx)
            {
                mCurQuest.ConditionTriggerIdx = -1;
            }
            if (mCurQuest.GenerateTriggerIdx > triggerIdx)
            {
                mCurQuest.GenerateTriggerIdx--;
            }
            else if (mCurQuest.GenerateTriggerIdx == triggerIdx)
            {
                mCurQuest.GenerateTriggerIdx = -1;
            }
            for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
            {
                var stage = mCurQuest.QuestStages[i] as RandomQuestStage;
                if (stage.DynamicTriggerList != null)
                {
                    for (int j = 0; j < stage.DynamicTriggerList.Count; ++j)
                    {
                        int idx = stage.DynamicTriggerList[j];
                        if (idx > triggerIdx)
                        {
                            stage.DynamicTriggerList[j] = idx - 1;
                        }
                        else if (idx == triggerIdx)
                        {
                            stage.DynamicTriggerList[j] = -1;
                        }
                    }
                }

                if (stage.EventTriggerIdx > triggerIdx)
                {
                    stage.EventTriggerIdx--;
                }
                else if (stage.EventTriggerIdx == triggerIdx)
                {
                    stage.EventTriggerIdx = -1;
                }
                if (stage.FinishTriggerIdx > triggerIdx)
                {
                    stage.FinishTriggerIdx--;
                }
                else if (stage.FinishTriggerIdx == triggerIdx)
                {
                    stage.FinishTriggerIdx = -1;
                }
            }

            // The removal happens last because every comparison above uses the index the trigger
            // had before removal.
            mCurQuest.TriggerList.RemoveAt(triggerIdx);
            // Every view that lists triggers by index is rebuilt after the removal.
            UpdateQuestTriggersDropdowns();
            UpdateStageTriggerDropdowns();
            UpdateStageTriggerList(m_SelectedStage);
            UpdateTriggerItemList(false);
        });
        // Clicking the row opens the trigger editor on the row's trigger, and the callback
        // replaces its id.
        container.SetButtonOnClick(delegate()
        {
            if (!m_TriggerItemList.TryGetData(transform, out RandomQuestTriggerInfo triggerInfo))
                return;

            Action<string> callback = delegate (string selectedTriggerID)
            {
                // Replacing the trigger keeps its index, so references stay valid. Only labels
                // need rebuilding.
                triggerInfo.TriggerID = selectedTriggerID;
                UpdateQuestTriggersDropdowns();
                UpdateStageTriggerDropdowns();
                UpdateStageTriggerList(m_SelectedStage);
                UpdateTriggerItemList(false);
            };

            // Triggers are edited under the mod being edited, with 0 meaning base game.
            UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod != null ? ModManager.CurInEditMod.Id : 0, triggerInfo.TriggerID, callback);
        });
    }

    /// <summary>
    /// Opens the trigger editor with no trigger; the callback appends the chosen one with
    /// AutoRegister off.
    /// </summary>
    private void OnAddTriggerBtnClick()
    {
        if (mCurQuest != null)
        {
            Action<string> callback = delegate (string selectedTriggerID)
            {
                RandomQuestTriggerInfo triggerInfo = new RandomQuestTriggerInfo()
                {
                    TriggerID = selectedTriggerID,
                    AutoRegister = false
                };
                // Appending keeps every existing trigger index valid.
                mCurQuest.TriggerList.Add(triggerInfo);
                UpdateQuestTriggersDropdowns();
                UpdateStageTriggerDropdowns();
                UpdateStageTriggerList(m_SelectedStage);
                UpdateTriggerItemList(false);
            };

            UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod != null ? ModManager.CurInEditMod.Id : 0u, null, callback);
        }
    }

    #endregion

    #region 随机道具
    /// <summary>
    /// Binds the item list to RandomItemList and picks the first item when nothing is selected.
    /// </summary>
    public void UpdateRandomItemList(bool resetPos)
    {
        if ((m_SelectedRandomItem is null) && (mCurQuest.RandomItemList.Count > 0))
        {
            m_SelectedRandomItem = mCurQuest.RandomItemList[0];
        }

        m_RandomItemList.SetDataList(mCurQuest.RandomItemList);
        m_RandomItemList.UpdateList(resetPos);
    }

    /// <summary>
    /// The row label is "index name", and only the selected item's toggle is on.
    /// </summary>
    private void OnRandomItemUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_RandomItemList.TryGetData(index, out RandomQuestItemInfo info);

        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} {1}", index.ToString(), info.Name);
        container.Toggle.SetIsOnWithoutNotify(m_SelectedRandomItem == info);
    }

    private void OnRandomItemInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["DeleteBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_RandomItemList.TryGetData(transform, out RandomQuestItemInfo info))
                return;

            // The index is read from the row at the time of the click.
            m_RandomItemList.TryGetItemIndex(transform, out int itemIdx);
            if (m_SelectedRandomItem == info)
            {
                // The selected item falls back to the previous one, or the next one, or null,
                // before the list shrinks.
                if (itemIdx > 0)
                {
                    m_SelectedRandomItem = mCurQuest.RandomItemList[itemIdx - 1];
                }
                else
                {
                    if (mCurQuest.RandomItemList.Count > 1)
                    {
                        m_SelectedRandomItem = mCurQuest.RandomItemList[1];
                    }
                    else
                    {
                        m_SelectedRandomItem = null;
                    }
                }
                UpdateRandomItemInfo();
            }
            // The item is removed after the new selection was chosen from the old list.
            mCurQuest.RandomItemList.RemoveAt(itemIdx);
            UpdateRandomItemList(false);

            // Stages refer to random items by index. Item and reward indices above the removed
            // item shift down by one, and ones equal to it become -1.
            foreach (RandomQuestStage stageInfo in mCurQuest.QuestStages)
            {
                // Example: removing item 1: ItemIdx 3 becomes 2, and ItemIdx 1 becomes -1.
                if (stageInfo.ItemIdx > itemIdx)
                {
                    stageInfo.ItemIdx--;
                }
                else if (stageInfo.ItemIdx == itemIdx)
                {
                    stageInfo.ItemIdx = -1;
                }
                if (stageInfo.RewardItemIdx > itemIdx)
                {
                    stageInfo.RewardItemIdx--;
                }
                else if (stageInfo.RewardItemIdx == itemIdx)
                {
                    stageInfo.RewardItemIdx = -1;
                }
            }
            // The stage item and reward dropdowns are rebuilt to the shorter list.
            UpdateStageItemDropdown();
        });
        container.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn)
            {
                if (m_RandomItemList.TryGetData(transform, out RandomQuestItemInfo info))
                {
                    m_SelectedRandomItem = info;
                    UpdateRandomItemInfo();

                    for (int i = 0; i < m_RandomItemList.Count; ++i)
                    {
                        Transform itemTrans = m_RandomItemList.GetItemInList(i);
                        if (itemTrans == container.transform)
                        {
                            continue;
                        }
                        var cur = mContainer[itemTrans];
                        var toggle = cur.Toggle;
                        toggle.SetIsOnWithoutNotify(false);
                    }
                }
            }
            else
            {
                container.Toggle.SetIsOnWithoutNotify(true);
            }
        });
    }

    /// <summary>
    /// Appends a new item through the quest and selects it.
    /// </summary>
    public void OnAddRandomItemBtn()
    {
        if (mCurQuest != null)
        {
            mCurQuest.AddRandomItemInfo();
            // AddRandomItemInfo appends, so the last entry is the new one.
            m_SelectedRandomItem = mCurQuest.RandomItemList[mCurQuest.RandomItemList.Count - 1];
            UpdateRandomItemList(false);
            UpdateRandomItemInfo();
        }
    }

    /// <summary>
    /// Rebuilds the item placement entity rows as "i-name". It also runs on the
    /// RandomQuest_UpdateItemPlaceEntityDropdown event.
    /// </summary>
    private void UpdateItemPlaceEntityDropdown()
    {
        for (int i = 0; i < mCurQuest.EntityInfoList.Count; ++i)
        {
            var entityInfo = mCurQuest.EntityInfoList[i] as RandomQuestEntityInfo;
            string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), entityInfo.Name);
            TMP_Dropdown.OptionData type;
            if (m_ItemPlaceEntityDropdown.options.Count > i)
            {
                type = m_ItemPlaceEntityDropdown.options[i];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_ItemPlaceEntityDropdown.options.Add(type);
            }
            type.text = content;
        }
        // Rows beyond the entity count are removed from the end.
        int removeRange = m_ItemPlaceEntityDropdown.options.Count - mCurQuest.EntityInfoList.Count;
        for (int i = 0; i < removeRange; ++i)
        {
            m_ItemPlaceEntityDropdown.options.RemoveAt(m_ItemPlaceEntityDropdown.options.Count - 1);
        }
        m_ItemPlaceEntityDropdown.RefreshShownValue();
        if (m_SelectedRandomItem != null)
        {
            // A negative placement index is set to 0 before display, so placement always names a
            // real row.
            if (m_SelectedRandomItem.PlaceEntityIdx < 0)
            {
                m_SelectedRandomItem.PlaceEntityIdx = 0;
            }
            m_ItemPlaceEntityDropdown.SetValueWithoutNotify(m_SelectedRandomItem.PlaceEntityIdx);
        }
    }

    /// <summary>
    /// Same pattern as the entity rows, listing map regions for PlaceMapRegionIdx.
    /// </summary>
    private void UpdateItemPositionDropdown()
    {
        for (int i = 0; i < mCurQuest.MapRegionList.Count; ++i)
        {
            var funcRegion = mCurQuest.MapRegionList[i] as RandomQuestMapRegion;
            string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), funcRegion.Name);
            TMP_Dropdown.OptionData type;
            if (m_ItemPositionDropdown.options.Count > i)
            {
                type = m_ItemPositionDropdown.options[i];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_ItemPositionDropdown.options.Add(type);
            }
            type.text = content;
        }
        int removeRange = m_ItemPositionDropdown.options.Count - mCurQuest.MapRegionList.Count;
        for (int i = 0; i < removeRange; ++i)
        {
            m_ItemPositionDropdown.options.RemoveAt(m_ItemPositionDropdown.options.Count - 1);
        }
        m_ItemPositionDropdown.RefreshShownValue();
        if (m_SelectedRandomItem != null)
        {
            if (m_SelectedRandomItem.PlaceMapRegionIdx < 0)
            {
                m_SelectedRandomItem.PlaceMapRegionIdx = 0;
            }
            m_ItemPositionDropdown.SetValueWithoutNotify(m_SelectedRandomItem.PlaceMapRegionIdx);
        }
    }

    /// <summary>
    /// Fills the item pane from m_SelectedRandomItem and rebuilds its weight rows, or hides the
    /// pane when nothing is selected.
    /// </summary>
    public void UpdateRandomItemInfo()
    {
        // Rows are cleared before the null check, so an empty selection leaves no rows behind.
        m_ItemWeightItemList.Clear(true);
        if (m_SelectedRandomItem != null)
        {
            mContainer["RandomItemInfoRoot"].Active = true;
            mContainer["ItemRoot"]["IndexText"].TextMeshProUGUI.SetText("{0}", mCurQuest.RandomItemList.IndexOf(m_SelectedRandomItem));
            m_RandomItemNameInput.SetTextWithoutNotify(m_SelectedRandomItem.Name);
            // The place type's numeric value is used as the dropdown row.
            m_ItemPlaceTypeDropdown.SetValueWithoutNotify((int)m_SelectedRandomItem.PlaceType);
            // PlaceType is used both as the dropdown row and as the tab index.
            mContainer["PlaceTypeRoot"].TabGroup.Switch((int)m_SelectedRandomItem.PlaceType);

            // Both placement dropdowns are rebuilt, and each may set a negative stored index to 0.
            UpdateItemPlaceEntityDropdown();
            UpdateItemPositionDropdown();

            foreach (KeyValuePair<string, RandomQuestItemWeightItem> pairs in m_SelectedRandomItem.WeightItemMap)
            {
                string itemInfoID = pairs.Key;
                RandomQuestItemWeightItem weightItem = pairs.Value;
                Transform item = m_ItemWeightItemList.InstantiateItem(-1, true);
                TransformContainer container = mContainer[item];

                // An unknown item id leaves the name text null.
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo itemInfo);
                // The name is read from the item info when one is found.
                container["NameText"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
                // Each row's closures capture its item id and weight entry; the list is rebuilt
                // after every removal.
                container["DeleteBtn"].SetButtonOnClick(delegate ()
                {
                    m_SelectedRandomItem.WeightItemMap.Remove(itemInfoID);
                    UpdateRandomItemInfo();
                });
                container["WeightInputField"].InputField.SetTextWithoutNotify(weightItem.Weight.ToString());
                container["WeightInputField"].SetInputFieldOnEndEdit(delegate (string content)
                {
                    if (!int.TryParse(content, out int value) || value < 0)
                    {
                        value = 0;
                        container["WeightInputField"].InputField.SetTextWithoutNotify("0");
                    }
                    weightItem.Weight = value;
                });
                container["MinInput"].InputField.SetTextWithoutNotify(weightItem.MinAmount.ToString());
                // Each amount is clamped to 0 or more on its own; the min and max inputs do not
                // adjust each other.
                container["MinInput"].SetInputFieldOnEndEdit(delegate (string content)
                {
                    if (!int.TryParse(content, out int value) || value < 0)
                    {
                        value = 0;
                        container["MinInput"].InputField.SetTextWithoutNotify("0");
                    }
                    weightItem.MinAmount = value;
                });
                container["MaxInput"].InputField.SetTextWithoutNotify(weightItem.MaxAmount.ToString());
                container["MaxInput"].SetInputFieldOnEndEdit(delegate (string content)
                {
                    if (!int.TryParse(content, out int value) || value < 0)
                    {
                        value = 0;
                        container["MaxInput"].InputField.SetTextWithoutNotify("0");
                    }
                    weightItem.MaxAmount = value;
                });
            }
        }
        else
        {
            mContainer["RandomItemInfoRoot"].Active = false;
        }
    }

    /// <summary>
    /// Opens an item picker over every item type; the callback adds new ids with default weights.
    /// </summary>
    public void OnAddItemWeightBtn()
    {
        if (m_SelectedRandomItem != null)
        {
            Action<List<string>> callback = delegate (List<string> idList)
            {
                foreach (string id in idList)
                {
                    // Items already in the map keep their settings. New ones start at weight 1
                    // with amount 1..1.
                    if (!m_SelectedRandomItem.WeightItemMap.ContainsKey(id))
                    {
                        m_SelectedRandomItem.WeightItemMap[id] = new RandomQuestItemWeightItem()
                        {
                            Weight = 1,
                            MinAmount = 1,
                            MaxAmount = 1
                        };
                    }
                }
                UpdateRandomItemInfo();
            };
            // The pooled item list is handed back when the method returns.
            using var block = ListPool<ItemInfo>.Block(out var list);
            // -1 asks the model for items of every type.
            SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, list);
            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, list, int.MaxValue, callback);
        }
    }

    /// <summary>
    /// Removes every weighted item from the selected item.
    /// </summary>
    public void OnClearItemWeightBtn()
    {
        if (m_SelectedRandomItem != null)
        {
            m_SelectedRandomItem.WeightItemMap.Clear();
            UpdateRandomItemInfo();
        }
    }

    /// <summary>
    /// Deep-copies the weight map into the item clipboard.
    /// </summary>
    public void OnCopyItemWeightBtn()
    {
        if (m_SelectedRandomItem != null)
        {
            mItemClipBoard = m_SelectedRandomItem.WeightItemMap.CloneObject(true);
            UpdateRandomItemInfo();
        }
    }

    /// <summary>
    /// Pasting overwrites matching ids and keeps the other entries.
    /// </summary>
    public void OnPasteItemWeightBtn()
    {
        if (m_SelectedRandomItem != null)
        {
            if (mItemClipBoard != null)
            {
                foreach (KeyValuePair<string, RandomQuestItemWeightItem> pairs in mItemClipBoard)
                {
                    // Pasted entries are copies of the clipboard objects, so each item owns its
                    // own weights.
                    m_SelectedRandomItem.WeightItemMap[pairs.Key] = pairs.Value.CloneObject(true);
                }
            }

            UpdateRandomItemInfo();
        }
    }

    /// <summary>
    /// Changing the place type also switches the place type tab through UpdateRandomItemInfo.
    /// </summary>
    private void OnItemPlaceTypeDropdownValueChanged(int index)
    {
        if (m_SelectedRandomItem != null)
        {
            m_SelectedRandomItem.PlaceType = (RandomQuestItemPlaceType)index;
            UpdateRandomItemInfo();
        }
    }

    /// <summary>
    /// Renaming redraws the item list so the row label follows.
    /// </summary>
    private void OnRandomItemNameEndEdit(string content)
    {
        if (m_RandomItemNameInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedRandomItem != null)
        {
            m_SelectedRandomItem.Name = content;
            UpdateRandomItemList(false);
        }
    }
    #endregion

    #region 随机场景
    /// <summary>
    /// Region name edits redraw the region list.
    /// </summary>
    private void OnMapRegionNameEndEdit(string content)
    {
        if (m_MapRegionNameInput.wasCanceled)
            GameTempValue.CanCancel = false;

        if (m_SelectedMapRegion != null)
        {
            m_SelectedMapRegion.Name = content;
            UpdateMapRegionItemList(false);
        }
    }

    /// <summary>
    /// Rebuilds the region entity rows as "i-name" and selects the region's EntityIdx.
    /// </summary>
    private void UpdateMapRegionEntityDropdown()
    {
        for (int i = 0; i < mCurQuest.EntityInfoList.Count; ++i)
        {
            var entityInfo = mCurQuest.EntityInfoList[i] as RandomQuestEntityInfo;
            string content = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), entityInfo.Name);
            TMP_Dropdown.OptionData type;
            if (m_MapRegionEntityDropdown.options.Count > i)
            {
                type = m_MapRegionEntityDropdown.options[i];
            }
            else
            {
                type = new TMP_Dropdown.OptionData();
                m_MapRegionEntityDropdown.options.Add(type);
            }
            type.text = content;
        }
        int removeRange = m_MapRegionEntityDropdown.options.Count - mCurQuest.EntityInfoList.Count;
        for (int i = 0; i < removeRange; ++i)
        {
            m_MapRegionEntityDropdown.options.RemoveAt(m_MapRegionEntityDropdown.options.Count - 1);
        }
        m_MapRegionEntityDropdown.RefreshShownValue();
        if (m_SelectedMapRegion != null)
        {
            m_MapRegionEntityDropdown.SetValueWithoutNotify(m_SelectedMapRegion.EntityIdx);
        }
    }

    /// <summary>
    /// Binds the region list to MapRegionList and picks the first region when nothing is selected.
    /// </summary>
    private void UpdateMapRegionItemList(bool resetPos)
    {
        if ((m_SelectedMapRegion is null) && (mCurQuest.MapRegionList.Count > 0))
        {
            m_SelectedMapRegion = mCurQuest.MapRegionList[0];
        }

        m_MapRegionItemList.SetDataList(mCurQuest.MapRegionList);
        m_MapRegionItemList.UpdateList(resetPos);
    }

    /// <summary>
    /// The row label is "index name", and the drag indices are kept equal to the row's index as in
    /// the entity list.
    /// </summary>
    private void OnMapRegionUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_MapRegionItemList.TryGetData(index, out RandomQuestMapRegion mapRegionInfo);

        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} {1}", index.ToString(), mapRegionInfo.Name);
        container.Toggle.SetIsOnWithoutNotify(m_SelectedMapRegion == mapRegionInfo);

        //Setup DragAndDrop component
        var dragItem = container["DragHandle"].GetComponent<DraggableItem>();
        var dragDropTarget = container.GetComponent<DropTarget>();
        dragDropTarget.Index = dragItem.Index = index;
    }

    /// <summary>
    /// Attaches delete, selection and drag handling once per region row.
    /// </summary>
    private void OnMapRegionInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["DeleteBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_MapRegionItemList.TryGetData(transform, out RandomQuestMapRegion mapRegionInfo))
                return;

            m_MapRegionItemList.TryGetItemIndex(transform, out int mapRegionIdx);
            if (m_SelectedMapRegion == mapRegionInfo)
            {
                // The selected region falls back to the previous one, or the next one, or null,
                // before it is removed.
                if (mapRegionIdx > 0)
                {
                    m_SelectedMapRegion = mCurQuest.MapRegionList[mapRegionIdx - 1];
                }
                else
                {
                    if (mCurQuest.MapRegionList.Count > 1)
                    {
                        m_SelectedMapRegion = mCurQuest.MapRegionList[1];
                    }
                    else
                    {
                        m_SelectedMapRegion = null;
                    }
                }
                UpdateSelectedMapRegion();
            }
            // Entity and item references to map regions by index are shifted to follow the removal;
            // stage references are not adjusted here.
            mCurQuest.MapRegionList.RemoveAt(mapRegionIdx);
            // Example: regions 0..3, removing 1: an index of 3 becomes 2, 1 becomes 0, and 0 stays
            // 0.
            RemapRegionIdx(idx => RemapRemovedRegionIdx(idx, mapRegionIdx));
            UpdateMapRegionItemList(false);
        });
        container.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn)
            {
                if (m_MapRegionItemList.TryGetData(transform, out RandomQuestMapRegion mapRegionInfo))
                {
                    m_SelectedMapRegion = mapRegionInfo;
                    UpdateSelectedMapRegion();

                    for (int i = 0; i < m_MapRegionItemList.Count; ++i)
                    {
                        Transform itemTrans = m_MapRegionItemList.GetItemInList(i);
                        if (itemTrans == container.transform)
                        {
                            continue;
                        }
                        var cur = mContainer[itemTrans];
                        var toggle = cur.Toggle;
                        toggle.SetIsOnWithoutNotify(false);
                    }
                }
            }
            else
            {
                container.Toggle.SetIsOnWithoutNotify(true);
            }
        });

        //Setup DragAndDrop component
        var dragItem = container["DragHandle"].GetComponent<DraggableItem>();
        var dragDropTarget = container.GetComponent<DropTarget>();
        // The drag and drop pair is tagged with the ParentID set here.
        dragDropTarget.ParentID = dragItem.ParentID = m_RandomItemList.GetInstanceID();
        dragItem.onEndDrag = delegate (DropTarget target)
        {
            m_MapRegionItemList.TryGetItemIndex(transform, out int currentIndex);
            // Dragging swaps the two regions in place.
            mCurQuest.MapRegionList.Swap(currentIndex, target.Index);
            // Example: dragging region 1 onto row 3 makes references to 1 point to 3 and
            // references to 3 point to 1.
            RemapRegionIdx(idx => SwapRegionIdx(idx, currentIndex, target.Index));

            UpdateMapRegionItemList(false);
        };
    }

    // Points every entity and item reference to a map region of the current quest by index at
    // the region's new index.
    private void RemapRegionIdx(Func<int, int> remap)
    {
        // Both the spawn position and the move target of each entity are remapped.
        foreach (RandomQuestEntityInfo entityInfo in mCurQuest.EntityInfoList)
        {
            entityInfo.MapRegionIdx = remap(entityInfo.MapRegionIdx);
            entityInfo.MovePositionIdx = remap(entityInfo.MovePositionIdx);
        }
        foreach (RandomQuestItemInfo itemInfo in mCurQuest.RandomItemList)
        {
            // Item placement regions go through the same remap.
            itemInfo.PlaceMapRegionIdx = remap(itemInfo.PlaceMapRegionIdx);
        }
    }

    /// <summary>
    /// Index after removing region removedIdx. Example with removedIdx 2: 5 gives 4, 2 gives 0, 1
    /// gives 1, and -1 stays -1.
    /// </summary>
    private static int RemapRemovedRegionIdx(int idx, int removedIdx)
    {
        if (idx > removedIdx)
            return idx - 1;
        return idx == removedIdx ? 0 : idx;
    }

    /// <summary>
    /// Index after swapping regions a and b. Example with a = 1 and b = 3: 1 gives 3, 3 gives 1,
    /// and 2 gives 2.
    /// </summary>
    private static int SwapRegionIdx(int idx, int a, int b)
    {
        if (idx == a)
            return b;
        return idx == b ? a : idx;
    }

    /// <summary>
    /// The model creates and appends the region and returns it as the new selection.
    /// </summary>
    public void OnAddQuestMapRegionBtn()
    {
        if (mCurQuest != null)
        {
            m_SelectedMapRegion = RandomQuestModel.Instance.AddMapRegion(mCurQuest);
            UpdateMapRegionItemList(false);
            UpdateSelectedMapRegion();
        }
    }

    /// <summary>
    /// Deep-copies the selected region, appends the copy and selects it.
    /// </summary>
    public void OnCopyQuestMapRegionBtn()
    {
        if (m_SelectedMapRegion != null)
        {
            RandomQuestMapRegion copiedInfo = m_SelectedMapRegion.CloneObject(true);
            m_SelectedMapRegion = copiedInfo;
            mCurQuest.MapRegionList.Add(copiedInfo);
            UpdateMapRegionItemList(false);
            UpdateSelectedMapRegion();
        }
    }

    /// <summary>
    /// A null selection binds a null list, which empties the weight rows.
    /// </summary>
    private void UpdateMapRegionWeightItemList(bool resetPos)
    {
        m_MapRegionWeightItemList.SetDataList(m_SelectedMapRegion?.MapRegionWeightList);
        m_MapRegionWeightItemList.UpdateList(resetPos);
    }

    /// <summary>
    /// Labels the row "map，region（mapId,regionId）", with placeholders when the map or region is
    /// unknown.
    /// </summary>
    private void OnMapRegionWeightUpdate(Transform transform, int index)
    {
        TransformContainer container = mContainer[transform];
        m_MapRegionWeightItemList.TryGetData(index, out MapRegion mapRegion);
        var mapInfo = MapModel.Instance.GetMapInfo(mapRegion.MapID);
        var regionInfo = MapModel.Instance.GetRegionInfo(mapRegion.MapID, mapRegion.RegionID);
        string mapName = mapInfo is null ? "未知地图" : mapInfo.GetName();
        string regionName = regionInfo is null ? "未知位置" : regionInfo.GetName();

        container["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}，{1}（{2},{3}）", mapName, regionName, mapRegion.MapID, mapRegion.RegionID);
        container["WeightInputField"].InputField.SetTextWithoutNotify(mapRegion.Weight.ToString());
    }

    /// <summary>
    /// The row handlers read the MapRegion entry from the row when they fire.
    /// </summary>
    private void OnMapRegionWeightInstantiate(Transform transform)
    {
        TransformContainer container = mContainer[transform];
        container["WeightInputField"].SetInputFieldOnEndEdit(delegate (string content)
        {
            if (!m_MapRegionWeightItemList.TryGetData(transform, out MapRegion mapRegion))
                return;

            if (!int.TryParse(content, out int weight) || weight < 0)
            {
                weight = 0;
                container["WeightInputField"].InputField.SetTextWithoutNotify("0");
            }
            mapRegion.Weight = weight;
        });
        container["DeleteBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_MapRegionWeightItemList.TryGetItemIndex(transform, out int mapRegionIdx))
                return;

            // The entry is removed by its row index from the selected region's list.
            m_SelectedMapRegion.MapRegionWeightList.RemoveAt(mapRegionIdx);
            UpdateMapRegionWeightItemList(false);
        });
    }

    /// <summary>
    /// Fills the region pane from m_SelectedMapRegion and rebuilds its weight rows.
    /// </summary>
    public void UpdateSelectedMapRegion()
    {
        if (m_SelectedMapRegion != null)
        {
            //设置基本信息
            mContainer["MapRegionInfoRoot"].Active = true;
            mContainer["MapRegionRoot"]["IndexText"].TextMeshProUGUI.SetText("{0}", mCurQuest.MapRegionList.IndexOf(m_SelectedMapRegion));
            m_MapRegionNameInput.SetTextWithoutNotify(m_SelectedMapRegion.Name);
            m_MapRegionTypeDropdown.SetValueWithoutNotify((int)m_SelectedMapRegion.Type);
            // The type handler is invoked by hand so the type tab and the room index field update
            // even though the value was set without notify.
            m_MapRegionTypeDropdown.onValueChanged.Invoke((int)m_SelectedMapRegion.Type);
            m_MapRegionTraceToggle.SetIsOnWithoutNotify(m_SelectedMapRegion.TracePos);

            //动态UI部分
            UpdateMapRegionEntityDropdown();

            // The room type's numeric value is used as the dropdown row.
            m_DungeonRoomTypeDropdown.SetValueWithoutNotify((int)m_SelectedMapRegion.DungeonRegionType);

            // DungeonRegionIdx -1 means a random room, and 0 or more is a fixed room index.
            if (m_SelectedMapRegion.DungeonRegionIdx < 0)
            {
                // Only the toggle that matches the stored index is set, without notify, so loading
                // a region does not rewrite DungeonRegionIdx.
                mContainer["DungeonRoomRandomToggle"].Toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                mContainer["DungeonRoomIdxToggle"].Toggle.SetIsOnWithoutNotify(true);
            }
            // The room index field follows the random or fixed choice.
            UpdateDungeonRoomIdxInput();
        }
        else
        {
            mContainer["MapRegionInfoRoot"].Active = false;
        }
        // The weight list is refreshed even when nothing is selected. With a null list the view is
        // emptied.
        UpdateMapRegionWeightItemList(true);
    }

    /// <summary>
    /// Opens the region picker; each picked map and region pair is appended as a MapRegion with
    /// weight 1.
    /// </summary>
    public void OnAddMapRegionWeightBtn()
    {
        if (m_SelectedMapRegion != null)
        {
            Action<List<KeyValuePair<string, string>>> callback = delegate (List<KeyValuePair<string, string>> mapRegionList)
            {
                foreach (var mapRegionPair in mapRegionList)
                {
                    // Entries are appended as picked; an entry for the same map and region is not
                    // merged.
                    m_SelectedMapRegion.MapRegionWeightList.Add(new MapRegion()
                    {
                        MapID = mapRegionPair.Key,
                        RegionID = mapRegionPair.Value,
                        Weight = 1
                    });
                }
                UpdateMapRegionWeightItemList(false);
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectAllRegion, string.Empty, int.MaxValue, callback);
        }
    }

    /// <summary>
    /// Removes every weight entry of the selected region.
    /// </summary>
    public void OnClearMapRegionWeightBtn()
    {
        if (m_SelectedMapRegion != null)
        {
            m_SelectedMapRegion.MapRegionWeightList.Clear();
            UpdateMapRegionWeightItemList(false);
        }
    }

    public void OnCopyMapRegionWeightBtn()
    {
        if (m_SelectedMapRegion != null)
        {
            // Deep-copies the weight list into the region clipboard.
            mMapRegionClipboard = m_SelectedMapRegion.MapRegionWeightList.CloneObject(true);
            UpdateMapRegionWeightItemList(false);
        }
    }

    public void OnPasteMapRegionWeightBtn()
    {
        if (m_SelectedMapRegion != null)
        {
            // The clipboard is cloned again so the pasted entries are separate objects. Pasting
            // appends, so pasting twice adds the entries twice.
            if (mMapRegionClipboard != null)
                m_SelectedMapRegion.MapRegionWeightList.AddRange(mMapRegionClipboard.CloneObject(true));
            UpdateMapRegionWeightItemList(false);
        }
    }

    /// <summary>
    /// Stores the type, shows the matching tab and refreshes the room index field.
    /// </summary>
    private void OnMapRegionTypeDropdownValueChanged(int index)
    {
        if (m_SelectedMapRegion != null)
        {
            m_SelectedMapRegion.Type = (RandomQuestMapRegionType)index;
            mContainer["MapRegionInfoRoot"].Switch((int)m_SelectedMapRegion.Type);
            UpdateDungeonRoomIdxInput();
        }
    }

    /// <summary>
    /// Stores the cast row as the dungeon room type.
    /// </summary>
    private void OnDungeonRoomTypeDropdownValueChanged(int index)
    {
        if (m_SelectedMapRegion != null)
        {
            m_SelectedMapRegion.DungeonRegionType = (Dungeon.TileType)index;
        }
    }

    /// <summary>
    /// Turning on the random toggle stores -1 and makes the index field read-only.
    /// </summary>
    private void OnDungeonRoomRandomToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            if (m_SelectedMapRegion != null)
            {
                m_SelectedMapRegion.DungeonRegionIdx = -1;
                UpdateDungeonRoomIdxInput();
            }
        }
    }

    /// <summary>
    /// Turning on the fixed toggle starts the index at 0 and makes the field editable.
    /// </summary>
    private void OnDungeonRoomIdxToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            if (m_SelectedMapRegion != null)
            {
                m_SelectedMapRegion.DungeonRegionIdx = 0;
                UpdateDungeonRoomIdxInput();
            }
        }
    }

    /// <summary>
    /// Reads m_SelectedMapRegion; every caller checks for a selection first.
    /// </summary>
    private void UpdateDungeonRoomIdxInput()
    {
        // The index field can be edited only for a fixed room.
        m_DungeonRoomIdxInput.interactable = m_SelectedMapRegion.DungeonRegionIdx >= 0;
        m_DungeonRoomIdxInput.SetTextWithoutNotify(m_SelectedMapRegion.DungeonRegionIdx.ToString());
    }

    #endregion

    #region 关卡
    /// <summary>
    /// Rebuilds the stage rows and their move buttons, then fills the stage pane. With reset true
    /// it selects stage 0, or nothing when there are no stages.
    /// </summary>
    private void UpdateStageItemList(bool reset)
    {
        // allowSwitchOff is turned on while rows are rebuilt, so toggles can be cleared without
        // the group forcing one back on. It is turned off again after the loop.
        mStageItemList.Clear(true);
        mStageToggleGroup.allowSwitchOff = true;

        if (reset)
        {
            if (mCurQuest.QuestStages.Count > 0)
            {
                m_SelectedStage = mCurQuest.QuestStages[0];
            }
            else
            {
                m_SelectedStage = null;
            }
        }

        // Used by the move buttons to rebind stage language entries by key.
        LanguageData stagesLanguageData = mCurQuest.GetLanguageData();
        for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
        {
            // Copied per row so the move buttons act on this row's position.
            var stageIndex = i;
            RandomQuestStage item = mCurQuest.QuestStages[i] as RandomQuestStage;
            // Index is reset on every rebuild, and language lookups for the stage depend on it.
            item.Index = i;
            // Rows are created inactive and turned on once filled.
            Transform listItem = mStageItemList.InstantiateItem(-1, false);
            TransformContainer container = mContainer[listItem];

            container["IdxText"].TextMeshProUGUI.text = i.ToString();
            container["StageName"].TextMeshProUGUI.text = item.Name;
            // The old listener is removed before the state is set, because recycled rows keep
            // their handlers.
            container["Toggle"].SetToggleOnValueChanged(null);
            // Only the selected stage's row starts on.
            container["Toggle"].Toggle.SetIsOnWithoutNotify(item == m_SelectedStage);
            container["Toggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (isOn)
                {
                    m_SelectedStage = item;
                    UpdateCurStage();
                }
            });
            // The first row has no backward button.
            container["BackwordBtn"].Active = i > 0;
            container["BackwordBtn"].SetButtonOnClick(delegate ()
            {
                // The language entries of this stage and the one before it are fetched before any
                // key changes.
                LanguageData preStageLanguageData = mCurQuest.GetStageLanguageData(stageIndex - 1);
                string prevID = (stageIndex - 1).ToString();
                LanguageData nowStageLanguageData = mCurQuest.GetStageLanguageData(stageIndex);
                string nowID = (stageIndex).ToString();
                nowStageLanguageData.ID = prevID;
                preStageLanguageData.ID = nowID;
                // Swapping stage i with stage i-1 also swaps their language entries, because stage
                // text is stored under the stage index as a string key. Example: moving stage 3
                // back makes entry "2" hold stage 3's old text and entry "3" hold stage 2's, with
                // each entry's ID set to match its new key.
                stagesLanguageData.ChildMap[prevID] = nowStageLanguageData;
                stagesLanguageData.ChildMap[nowID] = preStageLanguageData;

                // Every stage reference to either index is swapped so links follow the moved
                // stages. PreStage, NextStage and every dialog option's NextStage that pointed at
                // 2 now point at 3, and the reverse. References to other indices stay as they are.
                for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
                {
                    RandomQuestStage stage = mCurQuest.QuestStages[i] as RandomQuestStage;
                    if (stage.PreStage == stageIndex - 1)
                    {
                        stage.PreStage = stageIndex;
                    }
                    else if (stage.PreStage == stageIndex)
                    {
                        stage.PreStage = stageIndex - 1;
                    }
                    if (stage.NextStage == stageIndex - 1)
                    {
                        stage.NextStage = stageIndex;
                    }
                    else if (stage.NextStage == stageIndex)
                    {
                        stage.NextStage = stageIndex - 1;
                    }
                    if (stage.DialogOptionList != null)
                    {
                        for (int j = 0; j < stage.DialogOptionList.Count; ++j)
                        {
                            RandomStageDialogOption option = stage.DialogOptionList[j] as RandomStageDialogOption;
                            if (option.NextStage == stageIndex - 1)
                            {
                                option.NextStage = stageIndex;
                            }
                            else if (option.NextStage == stageIndex)
                            {
                                option.NextStage = stageIndex - 1;
                            }
                        }
                    }
                }
                // The list is reordered only after the references are rewritten. The rewrite
                // compares against the old positions, stageIndex and stageIndex-1.
                mCurQuest.QuestStages.RemoveAt(stageIndex);
                // The moved stage is taken out and put back one place earlier.
                mCurQuest.QuestStages.Insert(stageIndex - 1, item);
                // Rebuilding reassigns Index to every stage, matching the new order.
                UpdateStageItemList(false);
            });
            // The last row has no forward button.
            container["ForwardBtn"].Active = i < mCurQuest.QuestStages.Count - 1;
            container["ForwardBtn"].SetButtonOnClick(delegate ()
            {
                LanguageData nextStageLanguageData = mCurQuest.GetStageLanguageData(stageIndex + 1);
                string nextID = (stageIndex + 1).ToString();
                LanguageData nowStageLanguageData = mCurQuest.GetStageLanguageData(stageIndex);
                string nowID = (stageIndex).ToString();
                nowStageLanguageData.ID = nextID;
                nextStageLanguageData.ID = nowID;
                // This is the mirror of the backward move. Language entries for stageIndex and
                // stageIndex+1 trade keys and IDs, so text stays with its stage.
                stagesLanguageData.ChildMap[nextID] = nowStageLanguageData;
                stagesLanguageData.ChildMap[nowID] = nextStageLanguageData;

                // Any PreStage, NextStage or option NextStage equal to either index is swapped.
                // Example: moving stage 1 forward turns a link to 2 into a link to 1, and a link
                // to 1 into a link to 2.
                for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
                {
                    RandomQuestStage stage = mCurQuest.QuestStages[i] as RandomQuestStage;
                    if (stage.PreStage == stageIndex + 1)
                    {
                        stage.PreStage = stageIndex;
                    }
                    else if (stage.PreStage == stageIndex)
                    {
                        stage.PreStage = stageIndex + 1;
                    }
                    if (stage.NextStage == stageIndex + 1)
                    {
                        stage.NextStage = stageIndex;
                    }
                    else if (stage.NextStage == stageIndex)
                    {
                        stage.NextStage = stageIndex + 1;
                    }
                    if (stage.DialogOptionList != null)
                    {
                        for (int j = 0; j < stage.DialogOptionList.Count; ++j)
                        {
                            RandomStageDialogOption option = stage.DialogOptionList[j] as RandomStageDialogOption;
                            if (option.NextStage == stageIndex + 1)
                            {
                                option.NextStage = stageIndex;
                            }
                            else if (option.NextStage == stageIndex)
                            {
                                option.NextStage = stageIndex + 1;
                            }
                        }
                    }
                }
                // The stage is taken out and put back one place later.
                mCurQuest.QuestStages.RemoveAt(stageIndex);
                mCurQuest.QuestStages.Insert(stageIndex + 1, item);
                UpdateStageItemList(false);
            });
            container.Active = true;
        }
        // With the rows rebuilt, the group again keeps one row on.
        mStageToggleGroup.allowSwitchOff = false;

        // The pane is filled for m_SelectedStage, or hidden when there is none.
        UpdateCurStage();
    }

    /// <summary>
    /// Called when a stage row is recycled. The listener is removed before isOn is cleared, so
    /// clearing it does not change the selected stage.
    /// </summary>
    private void UnInitStageItemUI(Transform trans)
    {
        TransformContainer container = mContainer[trans];
        container["Toggle"].SetToggleOnValueChanged(null);
        container["Toggle"].Toggle.isOn = false;
    }

    /// <summary>
    /// Sets up the stage widgets whose listeners stay the same for every stage.
    /// </summary>
    private void InitStageUIComponents()
    {
        TMP_Dropdown typeDropdown = mContainer["StageInfoRoot"]["TypeDropdown"].TMP_Dropdown;
        typeDropdown.ClearOptions();
        // Dialog is left out of the type dropdown. AvailableInteractionList maps each dropdown row
        // back to its enum value, because rows no longer match enum values.
        for (RandomQuestInteractionType type = RandomQuestInteractionType.Talk; type < RandomQuestInteractionType.Count; ++type)
        {
            if (type == RandomQuestInteractionType.Dialog)
                continue;

            AvailableInteractionList.Add(type);
            typeDropdown.options.Add(new TMP_Dropdown.OptionData(type.ToChinese()));
        };
        typeDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.InteractionType = AvailableInteractionList[value];
                // The stage list is redrawn after a type change.
                UpdateStageItemList(false);
            }
        });
        UnityEngine.UI.Dropdown itemIdDropdown = mContainer["StageInfoRoot"]["ItemIdxDropdown"].Dropdown;
        // The item toggle turns item use on or off for the stage.
        mContainer["StageInfoRoot"]["ItemIdxToggle"].SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (m_SelectedStage != null)
            {
                // Turning item use on defaults to item 0, and off stores -1.
                m_SelectedStage.ItemIdx = isOn ? 0 : -1;
                itemIdDropdown.SetValueWithoutNotify(0);
                itemIdDropdown.interactable = isOn;
            }
            else
            {
                itemIdDropdown.interactable = false;
            }
        });
        // The row index is stored as the random item index.
        itemIdDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.ItemIdx = value;
            }
        });
        // The reward toggle and dropdown follow the same on/off rule as the item pair.
        UnityEngine.UI.Dropdown rewardDropdown = mContainer["StageInfoRoot"]["RewardItemIdxDropdown"].Dropdown;
        mContainer["StageInfoRoot"]["RewardItemIdxToggle"].SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.RewardItemIdx = isOn ? 0 : -1;
                rewardDropdown.SetValueWithoutNotify(0);
                rewardDropdown.interactable = isOn;
            }
            else
            {
                rewardDropdown.interactable = false;
            }
        });
        rewardDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (m_SelectedStage != null)
            {
                m_SelectedStage.RewardItemIdx = value;
            }
        });
    }

    /// <summary>
    /// Rebuilds the stage item and reward dropdowns from RandomItemList and syncs their toggles.
    /// </summary>
    private void UpdateStageItemDropdown()
    {
        if (m_SelectedStage is null)
            return;

        TransformContainer stageUI = mContainer["StageInfoRoot"];

        UnityEngine.UI.Dropdown itemIdDropdown = stageUI["ItemIdxDropdown"].Dropdown;
        // The toggle reflects whether the stored index still names an existing random item.
        bool hasItemID = mCurQuest.TryGetRandomItemInfo(m_SelectedStage.ItemIdx, out RandomQuestItemInfo _);
        // An index that names no item turns the toggle off and disables the dropdown.
        stageUI["ItemIdxToggle"].Toggle.SetIsOnWithoutNotify(hasItemID);
        itemIdDropdown.interactable = hasItemID;
        itemIdDropdown.ClearOptions();
        for (int i = 0; i < mCurQuest.RandomItemList.Count; ++i)
        {
            RandomQuestItemInfo info = mCurQuest.RandomItemList[i] as RandomQuestItemInfo;
            itemIdDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(), info.Name)));
        }
        // A missing item shows row 0 without changing the stored index.
        itemIdDropdown.SetValueWithoutNotify(hasItemID ? m_SelectedStage.ItemIdx : 0);
        itemIdDropdown.RefreshShownValue();

        UnityEngine.UI.Dropdown rewardDropdown = stageUI["RewardItemIdxDropdown"].Dropdown;
        hasItemID = mCurQuest.TryGetRandomItemInfo(m_SelectedStage.RewardItemIdx, out RandomQuestItemInfo _);
        stageUI["RewardItemIdxToggle"].Toggle.SetIsOnWithoutNotify(hasItemID);
        rewardDropdown.interactable = hasItemID;
        rewardDropdown.ClearOptions();
        for (int i = 0; i < mCurQuest.RandomItemList.Count; ++i)
        {
            RandomQuestItemInfo info = mCurQuest.RandomItemList[i] as RandomQuestItemInfo;
            rewardDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(Singleton<LocalizationManager>.Instance.Format("{0}-{1}", i.ToString(),info.Name)));
        }
        rewardDropdown.SetValueWithoutNotify(hasItemID ? m_SelectedStage.RewardItemIdx : 0);
        rewardDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Rebuilds the stage entity rows as "i - name". It runs on
    /// RandomQuest_UpdateStageEntityDropdown and after entities are added or copied.
    /// </summary>
    private void UpdateStageEntityDropdown()
    {
        TransformContainer stageUI = mContainer["StageInfoRoot"];

        UnityEngine.UI.Dropdown entityDropdown = stageUI["EntityIdxDropdown"].Dropdown;
        entityDropdown.ClearOptions();
        for (int i = 0; i < mCurQuest.EntityInfoList.Count; ++i)
        {
            RandomQuestEntityInfo info = mCurQuest.EntityInfoList[i] as RandomQuestEntityInfo;
            string content = i + " - " + info.Name;
            entityDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(content));
        }
        entityDropdown.RefreshShownValue();
        if (m_SelectedStage != null)
        {
            entityDropdown.SetValueWithoutNotify(m_SelectedStage.EntityIdx);
            // EntityIdx -1 hides the dropdown and clears the toggle.
            entityDropdown.gameObject.SetActive(m_SelectedStage.EntityIdx >= 0);
            stageUI["EntityIdxToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.EntityIdx >= 0);
        }
    }

    /// <summary>
    /// Rebuilds the event and finish trigger rows as "i - name", with a placeholder for unknown
    /// trigger ids.
    /// </summary>
    private void UpdateStageTriggerDropdowns()
    {
        TransformContainer stageUI = mContainer["StageInfoRoot"];

        UnityEngine.UI.Dropdown eventTriggerDropdown = stageUI["EventTriggerIdxDropdown"].Dropdown;
        UnityEngine.UI.Dropdown finishTriggerDropdown = stageUI["FinishTriggerIdxDropdown"].Dropdown;
        eventTriggerDropdown.ClearOptions();
        finishTriggerDropdown.ClearOptions();

        for (int i = 0; i < mCurQuest.TriggerList.Count; ++i)
        {
            RandomQuestTriggerInfo info = mCurQuest.TriggerList[i] as RandomQuestTriggerInfo;
            var trigger = TriggerModel.Instance.GetTrigger(info.TriggerID);
            string triggerName = trigger is null ? "未知触发器" : trigger.TriggerName;
            string content = i + " - " + triggerName;
            eventTriggerDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(content));
            finishTriggerDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(content));
        }

        eventTriggerDropdown.RefreshShownValue();
        finishTriggerDropdown.RefreshShownValue();

        if (m_SelectedStage != null)
        {
            // A dropdown whose stored index is -1 is hidden and its toggle cleared.
            eventTriggerDropdown.gameObject.SetActive(m_SelectedStage.EventTriggerIdx >= 0);
            finishTriggerDropdown.gameObject.SetActive(m_SelectedStage.FinishTriggerIdx >= 0);

            eventTriggerDropdown.SetValueWithoutNotify(m_SelectedStage.EventTriggerIdx);
            finishTriggerDropdown.SetValueWithoutNotify(m_SelectedStage.FinishTriggerIdx);

            stageUI["EventTriggerIdxToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.EventTriggerIdx >= 0);
            stageUI["FinishTriggerIdxToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.FinishTriggerIdx >= 0);
        }
    }

    /// <summary>
    /// Fills the stage pane from m_SelectedStage and attaches every per-stage listener again. The
    /// handlers read m_SelectedStage when they fire, so they follow later selections.
    /// </summary>
    private void UpdateCurStage()
    {
        TransformContainer stageUI = mContainer["StageInfoRoot"];
        if (m_SelectedStage != null)
        {
            stageUI.Active = true;

            //1. 更新组件
            int stageIndex = mCurQuest.QuestStages.IndexOf(m_SelectedStage);
            // Language data for this stage, captured by the trace and message handlers set up
            // below.
            var curLanguageData = mCurQuest.GetStageLanguageData(stageIndex);

            stageUI["IdxText"].TextMeshProUGUI.text = stageIndex.ToString();
            stageUI["StageName"].TextMeshProUGUI.text = m_SelectedStage.Name;
            // The name editor's callback redraws the stage list, which also refills this pane.
            stageUI["NameBtn"].SetButtonOnClick(delegate ()
            {
                Action<string> callback = delegate (string value)
                {
                    m_SelectedStage.Name = value;
                    UpdateStageItemList(false);
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("阶段名字", m_SelectedStage.Name, TMP_InputField.LineType.MultiLineSubmit, callback));
            });
            // An interaction type that is not in the dropdown (Dialog) is replaced with None.
            int intType = AvailableInteractionList.IndexOf(m_SelectedStage.InteractionType);
            if (intType == -1)
            {
                m_SelectedStage.InteractionType = RandomQuestInteractionType.None;
                intType = AvailableInteractionList.IndexOf(m_SelectedStage.InteractionType);
            }
            // The row comes from AvailableInteractionList, not from the enum value.
            stageUI["TypeDropdown"].TMP_Dropdown.SetValueWithoutNotify(intType);

            stageUI["EndToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.EndStage = isOn;
            });
            // Assigned with notify, after the listener is set, so the value is written back
            // unchanged.
            stageUI["EndToggle"].Toggle.isOn = m_SelectedStage.EndStage;

            stageUI["RepeatToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.Repeat = isOn;
            });
            // As with EndToggle, assigning isOn runs the handler only when the shown state differs
            // from the stored flag.
            stageUI["RepeatToggle"].Toggle.isOn = m_SelectedStage.Repeat;

            stageUI["HideToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.Hide = isOn;
            });
            stageUI["HideToggle"].Toggle.isOn = m_SelectedStage.Hide;

            stageUI["ResetDurationToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.ResetDuration = isOn;
            });
            stageUI["ResetDurationToggle"].Toggle.isOn = m_SelectedStage.ResetDuration;

            stageUI["OpenHoldToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.OpenHold = isOn;
            });

            // The hold and trace toggles are set without notify after their listeners are
            // attached.
            stageUI["OpenHoldToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.OpenHold);

            stageUI["CloseHoldToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.CloseHold = isOn;
            });
            stageUI["CloseHoldToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.CloseHold);

            // Opening trace also shows the trace log button and the trace entity area.
            stageUI["OpenTraceToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.OpenTrace = isOn;
                stageUI["TraceLogBtn"].Active = isOn;
                stageUI["TraceEntityRoot"].Active = isOn;
            });
            stageUI["OpenTraceToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.OpenTrace);

            stageUI["CloseTraceToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.CloseTrace = isOn;
            });
            stageUI["CloseTraceToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.CloseTrace);

            stageUI["RefreshTraceToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.RefreshTrace = isOn;
            });
            stageUI["RefreshTraceToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.RefreshTrace);
            stageUI["TraceLogBtn"].Active = m_SelectedStage.OpenTrace;
            // The trace log text is stored under a fixed key in the stage's language data.
            stageUI["TraceLogBtn"].SetButtonOnClick(delegate ()
            {
                // A default trace text is added before editing, so GetText has an entry.
                if (!curLanguageData.Map.ContainsKey("TraceLog"))
                {
                    curLanguageData.SetText("TraceLog", "追踪记录");
                }
                Action<string> callback = delegate (string value)
                {
                    curLanguageData.SetText("TraceLog", value);
                    UpdateCurStage();
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curLanguageData.GetText("TraceLog"), callback, TMP_InputField.LineType.MultiLineSubmit));
            });
            stageUI["TraceLogText"].TextMeshProUGUI.text = curLanguageData.GetText("TraceLog");
            stageUI["TraceEntityRoot"].Active = m_SelectedStage.OpenTrace;
            stageUI["TraceEntityToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.HasTraceEntity);
            stageUI["TracePosToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.HasTracePos);
            // Turning trace entity off clears its list, and turning it on rebuilds the trace rows.
            stageUI["TraceEntityToggle"].SetToggleOnValueChanged(delegate(bool isOn)
            {
                m_SelectedStage.HasTraceEntity = isOn;
                if (!isOn)
                {
                    m_SelectedStage.TraceEntityList?.Clear();
                }
                else
                {
                    UpdateTraceEntityList(m_SelectedStage);
                }
                stageUI["TraceBg"].Active = isOn;
                stageUI["TraceContent"].Active = isOn;
            });
            // Trace position works the same way with TracePosList.
            stageUI["TracePosToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.HasTracePos = isOn;
                if (!isOn)
                {
                    m_SelectedStage.TracePosList?.Clear();
                }
                else
                {
                    UpdateTraceEntityList(m_SelectedStage);
                }
                stageUI["TraceBg"].Active = isOn;
                stageUI["TraceContent"].Active = isOn;
            });
            UpdateTraceEntityList(m_SelectedStage);
            mContainer["AddTraceEntityBtn"].SetButtonOnClick(delegate ()
            {
                // Trace entities take priority over trace positions. New entries start at -1,
                // meaning unset.
                if (m_SelectedStage.HasTraceEntity)
                {
                    if (m_SelectedStage.TraceEntityList is null)
                    {
                        m_SelectedStage.TraceEntityList = new List<int>();
                    }
                    m_SelectedStage.TraceEntityList.Add(-1);
                    UpdateTraceEntityList(m_SelectedStage);
                }
                else if (m_SelectedStage.HasTracePos)
                {
                    if (m_SelectedStage.TracePosList is null)
                    {
                        m_SelectedStage.TracePosList = new List<int>();
                    }
                    m_SelectedStage.TracePosList.Add(-1);
                    UpdateTraceEntityList(m_SelectedStage);
                }
            });
            // The trace area is shown when either trace mode is on.
            stageUI["TraceBg"].Active = m_SelectedStage.HasTraceEntity || m_SelectedStage.HasTracePos;
            stageUI["TraceContent"].Active = m_SelectedStage.HasTraceEntity || m_SelectedStage.HasTracePos;

            stageUI["EntityIdxToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.EntityIdx >= 0);
            // Turning the entity option on defaults to entity 0, and turning it off stores -1.
            stageUI["EntityIdxToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.EntityIdx = isOn ? 0 : -1;
                stageUI["EntityIdxDropdown"].Active = isOn;
            });
            stageUI["EntityIdxDropdown"].Active = m_SelectedStage.EntityIdx >= 0;
            stageUI["EntityIdxDropdown"].Dropdown.SetValueWithoutNotify(m_SelectedStage.EntityIdx);

            stageUI["PreStageToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.PreStage >= 0);
            // Turning the pre-stage on starts at stage 0 and redraws the pane to show the
            // dropdown.
            stageUI["PreStageToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.PreStage = isOn ? 0 : -1;
                UpdateCurStage();
            });
            stageUI["PreStageDropdown"].Active = m_SelectedStage.PreStage >= 0;
            stageUI["PreStageDropdown"].Dropdown.ClearOptions();
            // The stage rows are built once and shared by the pre-stage and next-stage dropdowns.
            var optList = new List<string>();
            for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
            {
                RandomQuestStage item = mCurQuest.QuestStages[i] as RandomQuestStage;
                string content = i + " - " + item.Name;
                optList.Add(content);
            }
            stageUI["PreStageDropdown"].Dropdown.AddOptions(optList);
            stageUI["PreStageDropdown"].Dropdown.SetValueWithoutNotify(m_SelectedStage.PreStage);
            stageUI["PreStageDropdown"].SetDropdownOnValueChanged(delegate (int value)
            {
                m_SelectedStage.PreStage = value;
            });

            // End stages have no next-stage row.
            stageUI["NextStage"].Active = !m_SelectedStage.EndStage;
            stageUI["NextStageToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.NextStage >= 0);
            // The next stage follows the same on/off rule as the pre-stage.
            stageUI["NextStageToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.NextStage = isOn ? 0 : -1;
                UpdateCurStage();
            });
            stageUI["NextStageDropdown"].Active = m_SelectedStage.NextStage >= 0;
            stageUI["NextStageDropdown"].Dropdown.ClearOptions();
            stageUI["NextStageDropdown"].Dropdown.AddOptions(optList);
            stageUI["NextStageDropdown"].Dropdown.SetValueWithoutNotify(m_SelectedStage.NextStage);
            stageUI["NextStageDropdown"].SetDropdownOnValueChanged(delegate (int value)
            {
                m_SelectedStage.NextStage = value;
            });

            #region 动态触发器组件
            stageUI["EventTriggerIdxToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.EventTriggerIdx >= 0);
            // Event and finish triggers default to trigger 0 when turned on and to -1 when off.
            stageUI["EventTriggerIdxToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.EventTriggerIdx = isOn ? 0 : -1;
                stageUI["EventTriggerIdxDropdown"].Active = isOn;
            });
            stageUI["EventTriggerIdxDropdown"].Active = m_SelectedStage.EventTriggerIdx >= 0;
            stageUI["EventTriggerIdxDropdown"].Dropdown.SetValueWithoutNotify(m_SelectedStage.EventTriggerIdx);

            stageUI["FinishTriggerIdxToggle"].Toggle.SetIsOnWithoutNotify(m_SelectedStage.FinishTriggerIdx >= 0);
            stageUI["FinishTriggerIdxToggle"].SetToggleOnValueChanged(delegate (bool isOn)
            {
                m_SelectedStage.FinishTriggerIdx = isOn ? 0 : -1;
                stageUI["FinishTriggerIdxDropdown"].Active = isOn;
            });
            stageUI["FinishTriggerIdxDropdown"].Active = m_SelectedStage.FinishTriggerIdx >= 0;
            stageUI["FinishTriggerIdxDropdown"].Dropdown.SetValueWithoutNotify(m_SelectedStage.FinishTriggerIdx);
            
            UpdateStageTriggerList(m_SelectedStage);
            // New dynamic trigger entries start at -1 until an index is typed.
            mContainer["AddDynamicTriggerBtn"].SetButtonOnClick(delegate ()
            {
                if (m_SelectedStage.DynamicTriggerList is null)
                {
                    m_SelectedStage.DynamicTriggerList = new List<int>();
                }
                
                m_SelectedStage.DynamicTriggerList.Add(-1);
                UpdateStageTriggerList(m_SelectedStage);
            });
            #endregion

            // The item and reward dropdowns follow the selected stage.
            UpdateStageItemDropdown();

            // The reward inputs ignore text that does not parse and keep the last stored value.
            stageUI["PrestigeInputField"].InputField.text = m_SelectedStage.Prestige.ToString();
            stageUI["PrestigeInputField"].SetInputFieldOnEndEdit(delegate (string content)
            {
                if (int.TryParse(content, out int value))
                {
                    m_SelectedStage.Prestige = value;
                }
            });
            stageUI["PotentialInputField"].InputField.text = m_SelectedStage.Potential.ToString();
            stageUI["PotentialInputField"].SetInputFieldOnEndEdit(delegate (string content)
            {
                if (int.TryParse(content, out int value))
                {
                    m_SelectedStage.Potential = value;
                }
            });
            stageUI["FavorInputField"].InputField.text = m_SelectedStage.Favor.ToString();
            stageUI["FavorInputField"].SetInputFieldOnEndEdit(delegate (string content)
            {
                if (int.TryParse(content, out int value))
                {
                    m_SelectedStage.Favor = value;
                }
            });
            stageUI["AllianceRelationInputField"].InputField.text = m_SelectedStage.AllianceRelation.ToString();
            stageUI["AllianceRelationInputField"].SetInputFieldOnEndEdit(delegate (string content)
            {
                if (int.TryParse(content, out int value))
                {
                    m_SelectedStage.AllianceRelation = value;
                }
            });

            // Child 0 of ContentToggleRoot is skipped, so ContentType 0..2 maps to children 1..3.
            // Invoking the handler refreshes the message or dialog view.
            var contentToggle = stageUI["ContentToggleRoot"].transform.GetChild(m_SelectedStage.ContentType + 1).GetComponent<Toggle>();
            contentToggle.SetIsOnWithoutNotify(true);
            contentToggle.onValueChanged.Invoke(true);

            // Adds a message with no entity (-1) and one text under a new key.
            stageUI["AddMsgBtn"].SetButtonOnClick(delegate ()
            {
                if (m_SelectedStage.MessageList is null)
                {
                    m_SelectedStage.MessageList = new List<RandomStageMessage>();
                }

                RandomStageMessage item = new RandomStageMessage()
                {
                    EntityIdx = -1,
                    TextWeightMap = new Dictionary<string, int>()
                };
                m_SelectedStage.MessageList.Add(item);

                // New messages use the lowest unused numeric key in the stage language data.
                // Example: with keys "0" and "1" taken, the new text gets "2".
                for (int i = 0; i < int.MaxValue; i++)
                {
                    string newID = i.ToString();
                    if (!curLanguageData.Map.ContainsKey(newID))
                    {
                        // The new entry's text starts as its own key.
                        curLanguageData.Map[newID] = newID;
                        item.TextWeightMap[newID] = 1;
                        break;
                    }
                }

                UpdateMessageList();
            });

            // Adds a dialog option with no next stage and fresh text and tooltip ids.
            stageUI["AddOptionBtn"].SetButtonOnClick(delegate ()
            {
                if (m_SelectedStage.DialogOptionList is null)
                {
                    m_SelectedStage.DialogOptionList = new List<RandomStageDialogOption>();
                }

                // Option text and tooltip ids come from a counter on the stage. Removing an option
                // never hands its ids out again.
                RandomStageDialogOption option = new RandomStageDialogOption()
                {
                    NextStage = -1,
                    TextId = "option" + m_SelectedStage.NextDialogTextId,
                    TooltipId = "tooltip" + m_SelectedStage.NextDialogTextId
                };
                m_SelectedStage.NextDialogTextId++;
                // Only the option text gets a default entry here; no tooltip entry is written.
                curLanguageData.SetText(option.TextId, "对话框选项");

                m_SelectedStage.DialogOptionList.Add(option);

                UpdateStageDialogOptionList(false);
            });
            stageUI["RemoveStageBtn"].SetButtonOnClick(delegate ()
            {
                // Before a stage is removed, references above it shift down by one and references
                // to it become -1, meaning none. Example: removing stage 2 turns NextStage 4 into
                // 3 and NextStage 2 into -1.
                for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
                {
                    RandomQuestStage stage = mCurQuest.QuestStages[i] as RandomQuestStage;
                    if (stage.PreStage > stageIndex)
                    {
                        stage.PreStage--;
                    }
                    else if (stage.PreStage == stageIndex)
                    {
                        stage.PreStage = -1;
                    }
                    if (stage.NextStage > stageIndex)
                    {
                        stage.NextStage--;
                    }
                    else if (stage.NextStage == stageIndex)
                    {
                        stage.NextStage = -1;
                    }
                    if (stage.DialogOptionList != null)
                    {
                        for (int j = 0; j < stage.DialogOptionList.Count; ++j)
                        {
                            RandomStageDialogOption option = stage.DialogOptionList[j] as RandomStageDialogOption;
                            if (option.NextStage > stageIndex)
                            {
                                option.NextStage--;
                            }
                            else if (option.NextStage == stageIndex)
                            {
                                option.NextStage = -1;
                            }
                        }
                    }
                }

                // The stage is removed after all references were rewritten against the old
                // indices.
                mCurQuest.QuestStages.RemoveAt(stageIndex);
                // Language entries keyed by stage index are slid down to close the gap. The entry
                // for i+1 moves to key i and gets ID i, and the loop runs up to the new count.
                for (int i = stageIndex; i < mCurQuest.QuestStages.Count; ++i)
                {
                    // Example: 4 stages, removing stage 1: key 1 takes key 2's entry, key 2 takes
                    // key 3's, and key 3 is then removed.
                    mCurQuest.GetLanguageData().ChildMap[i.ToString()] = mCurQuest.GetLanguageData().ChildMap[(i + 1).ToString()];
                    mCurQuest.GetLanguageData().ChildMap[i.ToString()].ID = i.ToString();
                }
                // After the slide, the last key (equal to the new stage count) is a duplicate of
                // its lower neighbour, so it is dropped.
                mCurQuest.GetLanguageData().ChildMap.Remove(mCurQuest.QuestStages.Count.ToString());

                // Stage 0 is selected after a removal.
                UpdateStageItemList(true);
            });
        }
        else
        {
            stageUI.Active = false;
        }
    }

    /// <summary>
    /// Rebuilds the trace rows of a stage: entity indices when HasTraceEntity is set, otherwise
    /// positions when HasTracePos is set.
    /// </summary>
    private void UpdateTraceEntityList(RandomQuestStage questStage)
    {
        TraceEntityList.Clear(true);
        if (questStage.HasTraceEntity)
        {
            if (questStage.TraceEntityList != null)
            {
                int i = 0;
                foreach (var entityIdx in questStage.TraceEntityList)
                {
                    // Each row captures its own list position for its handlers; the list is
                    // rebuilt after every removal so the positions stay right.
                    int curIdx = i;
                    Transform item = TraceEntityList.InstantiateItem(-1, true);
                    TransformContainer entityContainer = mContainer[item];
                    entityContainer["InputField"].InputField.text = entityIdx.ToString();
                    entityContainer["InputField"].SetInputFieldOnEndEdit(delegate (string value)
                    {
                        // Unparseable input reads as 0. Values -1 and below become -1. A value
                        // already in the list is refused and set to -1, so each entry is unique.
                        int.TryParse(value, out int intValue);
                        if (intValue <= -1)
                        {
                            entityContainer["InputField"].InputField.text = "-1";
                            questStage.TraceEntityList[curIdx] = -1;
                        }
                        else
                        {
                            if (questStage.TraceEntityList[curIdx] != intValue)
                            {
                                if (questStage.TraceEntityList.Contains(intValue))
                                {
                                    entityContainer["InputField"].InputField.text = "-1";
                                    questStage.TraceEntityList[curIdx] = -1;
                                }
                                else
                                    questStage.TraceEntityList[curIdx] = intValue;
                            }
                        }
                    });
                    entityContainer["RemoveBtn"].SetButtonOnClick(delegate ()
                    {
                        // An empty list is stored as null instead of an empty list.
                        questStage.TraceEntityList.RemoveAt(curIdx);
                        if (questStage.TraceEntityList.Count == 0)
                        {
                            questStage.TraceEntityList = null;
                        }
                        UpdateTraceEntityList(questStage);
                    });
                    i++;
                }
            }
        }
        else if (questStage.HasTracePos)
        {
            if (questStage.TracePosList != null)
            {
                int i = 0;
                foreach (var entityIdx in questStage.TracePosList)
                {
                    int curIdx = i;
                    Transform item = TraceEntityList.InstantiateItem(-1, true);
                    TransformContainer entityContainer = mContainer[item];
                    entityContainer["InputField"].InputField.text = entityIdx.ToString();
                    entityContainer["InputField"].SetInputFieldOnEndEdit(delegate (string value)
                    {
                        int.TryParse(value, out int intValue);
                        if (intValue <= -1)
                        {
                            entityContainer["InputField"].InputField.text = "-1";
                            questStage.TracePosList[curIdx] = -1;
                        }
                        else
                        {
                            if (questStage.TracePosList[curIdx] != intValue)
                            {
                                if (questStage.TracePosList.Contains(intValue))
                                {
                                    entityContainer["InputField"].InputField.text = "-1";
                                    questStage.TracePosList[curIdx] = -1;
                                }
                                else
                                    questStage.TracePosList[curIdx] = intValue;
                            }
                        }
                    });
                    entityContainer["RemoveBtn"].SetButtonOnClick(delegate ()
                    {
                        questStage.TracePosList.RemoveAt(curIdx);
                        if (questStage.TracePosList.Count == 0)
                        {
                            questStage.TracePosList = null;
                        }
                        UpdateTraceEntityList(questStage);
                    });
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the dynamic trigger rows of a stage from its DynamicTriggerList.
    /// </summary>
    private void UpdateStageTriggerList(RandomQuestStage questStage)
    {
        RegisterDynamicTriggerList.Clear(true);
        if (questStage.DynamicTriggerList != null)
        {
            int i = 0;
            foreach (var triggerIdx in questStage.DynamicTriggerList)
            {
                int curIdx = i;
                Transform item = RegisterDynamicTriggerList.InstantiateItem(-1, true);
                TransformContainer entityContainer = mContainer[item];
                entityContainer["InputField"].InputField.text = triggerIdx.ToString();
                entityContainer["InputField"].SetInputFieldOnEndEdit(delegate (string value)
                {
                    // Unparseable input reads as 0. Example: with list [2, 5], typing 5 in row 0
                    // keeps 2 stored and shows -1.
                    int.TryParse(value, out int intValue);
                    // -1 or a duplicate is refused, and the field shows -1 while the stored value
                    // stays as it was.
                    if (intValue != -1 && !questStage.DynamicTriggerList.Contains(intValue))
                    {
                        questStage.DynamicTriggerList[curIdx] = intValue;
                    }
                    else
                    {
                        intValue = -1;
                    }
                    entityContainer["InputField"].InputField.text = intValue.ToString();
                });
                // An emptied list is stored as null, as with the trace lists.
                entityContainer["RemoveBtn"].SetButtonOnClick(delegate ()
                {
                    questStage.DynamicTriggerList.RemoveAt(curIdx);
                    if (questStage.DynamicTriggerList.Count == 0)
                    {
                        questStage.DynamicTriggerList = null;
                    }
                    UpdateStageTriggerList(questStage);
                });
                i++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the message rows of the selected stage, each with an entity index and its weighted
    /// texts.
    /// </summary>
    private void UpdateMessageList()
    {
        m_StageMessageList.Clear(true);
        RandomQuestStage questStage = m_SelectedStage;

        if (questStage.MessageList is null)
            return;

        // Stage text keys are looked up in the stage's language data, found by the stage's Index.
        LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
        for (int i = 0; i < questStage.MessageList.Count; ++i)
        {
            int index = i;
            var item = mContainer[m_StageMessageList.InstantiateItem(-1, true)];

            item["MsgIdxText"].TextMeshProUGUI.text = i.ToString();
            RandomStageMessage stageMessage = questStage.MessageList[i];
            item["EntityIdxInputField"].InputField.text = stageMessage.EntityIdx.ToString();
            // Unparseable input stores 0.
            item["EntityIdxInputField"].SetInputFieldOnEndEdit(delegate (string value)
            {
                int.TryParse(value, out int intValue);
                stageMessage.EntityIdx = intValue;
            });

            // Each message row's nested list is initialised before its text rows are added.
            item.ItemList.Init();
            bool first = true;
            foreach (var pairs in stageMessage.TextWeightMap)
            {
                string curKey = pairs.Key;
                Transform textItem = item.ItemList.InstantiateItem(-1, true);
                var textUI = item[textItem];

                // The text is read through the quest by stage Index and key.
                textUI["Msg"].TextMeshProUGUI.text = mCurQuest.GetStageMsgText(m_SelectedStage.Index, curKey);
                textUI.SetButtonOnClick(delegate ()
                {
                    Action<string> callback = delegate (string value)
                    {
                        curLanguageData.SetText(curKey, value);
                        textUI["Msg"].TextMeshProUGUI.text = value;
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curLanguageData.GetText(curKey), callback, TMP_InputField.LineType.MultiLineSubmit));
                });
                textUI["WeightInputField"].InputField.text = pairs.Value.ToString();
                // Unparseable weights are ignored and the old weight is kept.
                textUI["WeightInputField"].SetInputFieldOnEndEdit(delegate (string content)
                {
                    if (int.TryParse(content, out int value))
                    {
                        stageMessage.TextWeightMap[curKey] = value;
                    }
                });
                // The first text of every message cannot be removed, so a message always keeps at
                // least one text.
                if (first)
                {
                    textUI["RemoveTextWeightBtn"].Active = false;
                }
                else
                {
                    textUI["RemoveTextWeightBtn"].Active = true;
                    textUI["RemoveTextWeightBtn"].SetButtonOnClick(delegate ()
                    {
                        stageMessage.TextWeightMap.Remove(curKey);
                        // Removing a text also drops its language entry.
                        curLanguageData.Map.Remove(curKey);
                        UpdateMessageList();
                    });
                }
                first = false;
            }
            item["AddTextWeightBtn"].SetButtonOnClick(delegate ()
            {
                // New text keys use the same lowest-free-number rule as new messages.
                for (int j = 0; j < int.MaxValue; j++)
                {
                    string newID = j.ToString();
                    if (!curLanguageData.Map.ContainsKey(newID))
                    {
                        curLanguageData.Map[newID] = newID;
                        stageMessage.TextWeightMap[newID] = 1;
                        break;
                    }
                }

                UpdateMessageList();
            });
            item["RemoveMsgBtn"].SetButtonOnClick(delegate ()
            {
                // Removing a message removes all of its language texts first.
                foreach (var pairs in stageMessage.TextWeightMap)
                {
                    // The texts are removed through the quest by stage Index and key before the
                    // message itself.
                    mCurQuest.RemoveStageMsgText(m_SelectedStage.Index, pairs.Key);
                }
                // An emptied message list is stored as null.
                questStage.MessageList.RemoveAt(index);
                if (questStage.MessageList.Count == 0)
                {
                    questStage.MessageList = null;
                }
                UpdateMessageList();
            });
        }
    }

    /// <summary>
    /// Binds the option list to the selected stage's DialogOptionList and redraws it.
    /// </summary>
    private void UpdateStageDialogOptionList(bool resetPos)
    {
        m_StageDialogOptionList.SetDataList(m_SelectedStage.DialogOptionList);
        m_StageDialogOptionList.UpdateList(resetPos);
    }

    /// <summary>
    /// Fills an option row: the condition trigger name, the text, the tooltip and the next-stage
    /// rows.
    /// </summary>
    private void OnStageDialogOptionUpdate(Transform transform, int index)
    {
        TransformContainer optionUI = mContainer[transform];
        // The option is read by index straight from the stage's list.
        RandomStageDialogOption option = m_SelectedStage.DialogOptionList[index];
        LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);

        InfoButtonUI infoButton = optionUI["EditConditionBtn"].GetComponent<InfoButtonUI>();
        var trigger = TriggerModel.Instance.GetTrigger(option.ConditionTrigger);
        infoButton.SetText(trigger is null ? null : trigger.TriggerName);

        optionUI["OptionText"].TextMeshProUGUI.text = curLanguageData.GetText(option.TextId);
        optionUI["TooltipText"].TextMeshProUGUI.text = curLanguageData.GetText(option.TooltipId);

        //刷新 Dropdown
        TMP_Dropdown nextStageDropdown = optionUI["NextStageDropdown"].TMP_Dropdown;
        // Next-stage rows are reused and relabelled "i - name", so row i is stage i.
        for (int i = 0; i < mCurQuest.QuestStages.Count; ++i)
        {
            var stageInfo = mCurQuest.QuestStages[i] as RandomQuestStage;
            if (nextStageDropdown.options.Count > i)
            {
                nextStageDropdown.options[i].text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", i.ToString(), stageInfo.Name);
            }
            else
            {
                string content = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", i.ToString(), stageInfo.Name);
                nextStageDropdown.options.Add(new TMP_Dropdown.OptionData(content));
            }
        }
        int removeRange = nextStageDropdown.options.Count - mCurQuest.QuestStages.Count;
        if (removeRange > 0)
        {
            // Extra rows are cut from the end, so each row index stays equal to the stage index.
            nextStageDropdown.options.RemoveRange(mCurQuest.QuestStages.Count, removeRange);
        }
        // Selects the option's NextStage row without notify.
        nextStageDropdown.SetValueWithoutNotify(option.NextStage);
    }

    /// <summary>
    /// Runs once per option row object; its handlers look up the row's option at the time they
    /// fire.
    /// </summary>
    private void OnStageDialogOptionInstantiate(Transform transform)
    {
        TransformContainer optionUI = mContainer[transform];

        InfoButtonUI infoButton = optionUI["EditConditionBtn"].GetComponent<InfoButtonUI>();
        // The condition trigger is chosen in the trigger editor, under the mod being edited, or 0
        // when none is.
        infoButton.SetOnEditBtn(delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return;

            Action<string> callback = delegate (string value)
            {
                option.ConditionTrigger = value;
                var trigger = TriggerModel.Instance.GetTrigger(value);
                infoButton.SetText(trigger is null ? null : trigger.TriggerName);
            };

            UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod != null ? ModManager.CurInEditMod.Id : 0, option.ConditionTrigger, callback);
        });
        infoButton.SetOnClearBtn(delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return;

            // Clearing stores null and blanks the button label.
            option.ConditionTrigger = null;

            infoButton.SetText(string.Empty);
        });
        Func<PanelBase> openToolTip = delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return null;

            // The tooltip opens only for a trigger id that exists.
            if (TriggerModel.Instance.IsTriggerExist(option.ConditionTrigger))
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, option.ConditionTrigger);
            return null;
        };
        optionUI["EditConditionBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);

        // The text and tooltip buttons edit the option's language entries by their ids.
        optionUI["TextBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return;

            LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
            Action<string> callback = delegate (string value)
            {
                curLanguageData.SetText(option.TextId, value);
                optionUI["OptionText"].TextMeshProUGUI.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curLanguageData.GetText(option.TextId), callback, TMP_InputField.LineType.MultiLineSubmit));
        });
        openToolTip = delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return null;

            LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
            string text = curLanguageData.GetText(option.TextId);
            if (!string.IsNullOrEmpty(text))
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, text);
            return null;
        };
        optionUI["TextBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);
        optionUI["TooltipBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return;

            LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
            Action<string> callback = delegate (string value)
            {
                curLanguageData.SetText(option.TooltipId, value);
                optionUI["TooltipText"].TextMeshProUGUI.text = value;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(curLanguageData.GetText(option.TooltipId), callback, TMP_InputField.LineType.MultiLineSubmit));
        });
        openToolTip = delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return null;

            LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
            string text = curLanguageData.GetText(option.TooltipId);
            if (!string.IsNullOrEmpty(text))
                return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, text);
            return null;
        };
        optionUI["TooltipBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, openToolTip);
        TMP_Dropdown nextStageDropdown = optionUI["NextStageDropdown"].TMP_Dropdown;
        // Stores the chosen row as the option's NextStage.
        nextStageDropdown.onValueChanged.AddListener(delegate (int value)
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return;

            option.NextStage = value;
        });
        optionUI["RemoveOptionBtn"].SetButtonOnClick(delegate ()
        {
            if (!m_StageDialogOptionList.TryGetData(transform, out RandomStageDialogOption option))
                return;

            // The index is read from the row at the time of the click.
            m_StageDialogOptionList.TryGetItemIndex(transform, out int optionIdx);
            LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);
            // The option's text and tooltip entries are dropped along with it.
            curLanguageData.Map.Remove(option.TextId);
            curLanguageData.Map.Remove(option.TooltipId);

            m_SelectedStage.DialogOptionList.RemoveAt(optionIdx);

            UpdateStageDialogOptionList(false);
        });
    }

    /// <summary>
    /// Shows the dialog title and redraws the options from the top.
    /// </summary>
    private void UpdateDialogInfo()
    {
        LanguageData curLanguageData = mCurQuest.GetStageLanguageData(m_SelectedStage.Index);

        mContainer["DialogTitleText"].TextMeshProUGUI.text = curLanguageData.GetText("DialogTitle");
        UpdateStageDialogOptionList(true);
    }

    /// <summary>
    /// The model appends the new stage, and the redraw keeps the current selection.
    /// </summary>
    private void AddStageItemBtn()
    {
        if (mCurQuest != null)
        {
            RandomQuestModel.Instance.AddStage(mCurQuest);
            UpdateStageItemList(false);
        }
    }

    /// <summary>
    /// Copies the selected stage and its language entry to the end of the stage list.
    /// </summary>
    private void CopyStageItemBtn()
    {
        if (m_SelectedStage != null)
        {
            int index = mCurQuest.QuestStages.IndexOf(m_SelectedStage);
            // The copy goes at the end, so its language key is the old stage count. Example: with
            // 4 stages, the copy's text is stored under "4".
            string curIndex = mCurQuest.QuestStages.Count.ToString();

            RandomQuestStage copied = m_SelectedStage.CloneObject(true);
            // The stage language data is deep-cloned and given the new key as its ID.
            LanguageData languageCopied = mCurQuest.GetStageLanguageData(index).CloneObject(true);
            languageCopied.ID = curIndex;
            mCurQuest.GetLanguageData().ChildMap[curIndex] = languageCopied;
            // The stage is appended after its language entry is stored, matching the key taken
            // from the old count.
            mCurQuest.QuestStages.Add(copied);

            // The copy is not selected; the current stage stays selected.
            UpdateStageItemList(false);
        }
    }
    #endregion
}

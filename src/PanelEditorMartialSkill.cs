/*
 * Runs a Unity editor panel for creating, cloning, deleting, editing and saving martial skills and
 * their moves. Selecting a skill node in CatalogTree loads that skill from MartialSkillModel into
 * mMartialInfo and caches its language data. UpdateMartialInfo then fills the skill widgets, and
 * ShowMovesList rebuilds the normal, active and passive move trees from the per-type move id
 * lists. Clicking a move node sets mCurrentMove, and UpdateMovesInfo fills the move section, whose
 * handlers write straight back into that move object. The save buttons pass the edited objects to
 * MartialSkillModel and FormularModel, and UpdateMoveList then brings the tree nodes in line with
 * the move ids left in the lists. Init builds fixed rows that the refresh methods later fetch by
 * index, so it has to run before any skill is selected.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using System.Reflection;
using UIWidgets;
using Custom;
using Custom.Distribution;

/// <summary>
/// Editor panel for martial skills. It edits the selected skill in place through mMartialInfo, and
/// the moves of that skill through mCurrentMove. Most handlers dereference one of these without a
/// check, so they assume a catalog item and a move are selected first.
/// </summary>
public class PanelEditorMartialSkill : PanelBase
{
    /// <summary>
    /// Toolbar host. Init hands it OnCancel and adds five buttons to it: new, clone, save current,
    /// save all and delete.
    /// </summary>
    public EditorPanel EditorPanel;

    /// <summary>
    /// Catalog tree whose top-level nodes are catalogs and whose children are skills. Its
    /// NodeSelected event loads mMartialInfo, and the catalog field, add, clone, delete and F2
    /// rename handlers edit its nodes directly.
    /// </summary>
    public TreeViewCustom CatalogTree;
    /// <summary>
    /// Data source for the catalog tree. UpdateCatalogList fills it with martial entries on Show,
    /// and Hide clears it.
    /// </summary>
    public TreeViewCustomData TreeViewData;

    /// <summary>
    /// Shows ImpactKnowledge.MaxLvl of the selected skill. Its end-edit handler writes back only
    /// while ImpactKnowledge exists, and UpdateKnowledgeRoot blanks it when there is none.
    /// </summary>
    public InputField MaxKnowledgeLevelInput;
    /// <summary>
    /// Counterpart of MaxKnowledgeLevelInput for MinLvl. The two end-edit handlers keep Min &lt;=
    /// Max by moving the other bound when it is crossed.
    /// </summary>
    public InputField MinKnowledgeLevelInput;
    /// <summary>
    /// Shows ImpactKnowledge.Factor, which the knowledge tooltip multiplies by the level span and
    /// by 100.
    /// </summary>
    public InputField KnowledgeFactorInput;

    /// <summary>
    /// One row per entry of the current move's TriggerMap. UpdateTriggerList rebuilds it whenever
    /// the move or its triggers change.
    /// </summary>
    public ItemList TriggerList;
    /// <summary>
    /// Move stored by Ctrl+C through CopyMoveNode. It is kept when another skill is selected, so
    /// PasteMoveNode can paste it into a different skill. Pasting does not clear it, so the same
    /// move can be pasted more than once.
    /// </summary>
    private MartialMoveInfo mCopiedMove;
    /// <summary>
    /// ID of the skill that mCopiedMove came from. PasteMoveNode passes it to CloneMoves together
    /// with the target skill.
    /// </summary>
    private string mCopiedMartialID;

    /// <summary>
    /// Tree of per-type roots with the skill's normal moves under them. ShowMovesList rebuilds it
    /// for each skill.
    /// </summary>
    private TreeView mNormalMovesTree;
    /// <summary>
    /// Tree of active moves. Its click handler also rebuilds mSelectableSubMoveList, and its
    /// drag-end handler copies the new order into ActiveMovesListMap.
    /// </summary>
    private TreeView mActiveMovesTree;
    /// <summary>
    /// Tree of passive moves. The add and paste paths allow at most one move under each type root.
    /// </summary>
    private TreeView mPassiveMovesTree;
    /// <summary>
    /// Move shown in the move section. Only a click on a move node in one of the three trees
    /// replaces it. Selecting another skill leaves it as it was.
    /// </summary>
    private MartialMoveInfo mCurrentMove;
    /// <summary>
    /// Toggle group on SkillMovesRoot that spans the move trees. Its active toggle is taken as the
    /// selected move node by copy, paste and the move-name editor.
    /// </summary>
    private CustomToggleGroup mMovesToggleGroup;
    /// <summary>
    /// Says which moves tree was clicked last: 0 normal, 1 active, 2 passive. Paste compares it
    /// with (int)MartialMoveType, so these values must stay in step with that enum.
    /// </summary>
    private int mMovesTreeFlag = 0;

    /// <summary>
    /// Preview image that Show registers with MartialPreviewRoot under PanelID and that Hide
    /// releases again.
    /// </summary>
    [SerializeField]
    private RawImage m_PreviewImage;

    /// <summary>
    /// Selected skill, taken from MartialSkillModel and edited in place, so edits show up in the
    /// model object at once. It is set to null when the catalog selection is not a skill item.
    /// </summary>
    private MartialSkillInfo mMartialInfo;
    /// <summary>
    /// Language data of the selected skill. The NodeSelected handler sets it before
    /// UpdateMartialInfo reads names from it. Move texts are children keyed by the move id as a
    /// string, and trigger texts sit one level below those.
    /// </summary>
    private LanguageData mLanguageData;

    /// <summary>
    /// One toggle per GenderRequirement value. Each toggle sets or clears its own bit in the
    /// skill's GenderFlag.
    /// </summary>
    public ItemList GenderFlagList;
    /// <summary>
    /// One toggle per NatureRequirement value, built and read back the same way as GenderFlagList
    /// but for NatureFlag.
    /// </summary>
    public ItemList NatureFlagList;
    /// <summary>
    /// Rows for the skill's PropertyRequirements, rebuilt by UpdateRequirementList after every add,
    /// edit or remove.
    /// </summary>
    public ItemList RequirementList;

    /// <summary>
    /// Rows for the current move's PerformEffects, rebuilt by UpdatePerformEffectList.
    /// </summary>
    public ItemList PerformEffectList;
    /// <summary>
    /// Rows for the current move's ChildMoveList. Each row has a dropdown whose options come from
    /// mSelectableSubMoveList.
    /// </summary>
    public ItemList SubMoveList;
    /// <summary>
    /// Ids of the other active moves in the current move's skill type. A sub-move dropdown index is
    /// read as an index into this list, so the list and the rows have to be built for the same
    /// move.
    /// </summary>
    private List<int> mSelectableSubMoveList = new List<int>();
    /// <summary>
    /// Eight skill type toggles. Item i stands for type i, both when Init builds them and when
    /// UpdateMartialInfo binds them.
    /// </summary>
    private ItemList mTypeItemList;
    /// <summary>
    /// Rows for the prerequisite types that apply to skills. UpdatePrerequisiteList rebuilds them
    /// per skill.
    /// </summary>
    private ItemList mPrerequisiteItemList;
    /// <summary>
    /// Rows for the skill's AttackEffectList, each with edit, remove and position controls.
    /// </summary>
    private ItemList mAttackEffectItemList;
    /// <summary>
    /// Rows for the skill's DefenceEffectList, laid out like the attack effect rows.
    /// </summary>
    private ItemList mDefenceEffectList;
    /// <summary>
    /// Value fields for the properties of the skill's current types. UpdateMartialInfo rebuilds
    /// them every time it runs.
    /// </summary>
    private ItemList mMartialPropertiesItemList;
    /// <summary>
    /// Fixed value fields for the move properties that pass CheckShowFlag. InitMovesInfo makes them
    /// once, and UpdateMovesInfo fills them in the same order.
    /// </summary>
    private ItemList mMovesPropertiesItemList;
    /// <summary>
    /// One toggle per body part, in the order of the game data's BodyPartList.
    /// </summary>
    private ItemList mBodyPartList;
    /// <summary>
    /// One toggle per MoveEffectType name. UpdateMovesInfo reads toggle i as the flag 2^i.
    /// </summary>
    private ItemList mAttackTypeItemList;
    /// <summary>
    /// Rows for the current move's PerformModifiers, rebuilt by UpdatePerformModifierList.
    /// </summary>
    public ItemList mModifierItemList;
    /// <summary>
    /// One row per AvatarAnimType from Idle to Hurt_Down. Each row shows the anim id stored for
    /// SelectedAnimSkillType.
    /// </summary>
    private ItemList mAnimItemList;
    /// <summary>
    /// One toggle per attack type of the skill. The chosen toggle decides which type's anims
    /// mAnimItemList shows.
    /// </summary>
    private ItemList AnimSkillTypeToggleList;
    /// <summary>
    /// Rows for the skill's ChokepointInfos, rebuilt by UpdateChokepointInfos.
    /// </summary>
    private ItemList mChokepointItemList;

    /// <summary>
    /// Options follow BattleActionTargetType from Specific to All. The chosen index is stored as
    /// the TargetType move property.
    /// </summary>
    private Dropdown mTargetTypeDropdown;
    private Dropdown mCastAreaTypeDropdown;   //技能释放区
    private Dropdown CastTeamFilterDropdown;  //技能释放区域伤害对象的阵营
    /// <summary>
    /// Options run from GeShang to ZhuaShang. The chosen index is stored as the move's DamageType.
    /// </summary>
    private Dropdown mDamageTypeDropdown;
    /// <summary>
    /// Options run from Hurt_Up to Hurt_Down, and the stored BodyHurtAnimType is the option index.
    /// So a stored 0 means Hurt_Up, not AvatarAnimType 0.
    /// </summary>
    private Dropdown mBodyHurtAnimTypeDropdown;
    /// <summary>
    /// Options follow MartialFeatureList order. The chosen index is stored as the skill's Feature.
    /// </summary>
    private Dropdown mFeatureDropdown;
    /// <summary>
    /// The dodge, parry and force resist toggles each set or clear one HitCheckType bit on the
    /// current move's PerformInfo.
    /// </summary>
    private Toggle mDodgeToggle;
    private Toggle mParryToggle;
    private Toggle mForceResistToggle;
    private Toggle mHideToggle;           //战斗中隐藏
    private Toggle mHideDetailToggle;     //战斗中隐藏详情
    /// <summary>
    /// UpdateMovesInfo never hides this toggle, while HideToggle and HideDetailToggle are shown
    /// only for active moves.
    /// </summary>
    private Toggle mHideHitEffectToggle;  //战斗中隐藏命中表现
    public Toggle mForbidToggle;          //禁止覆盖
    public Toggle mRandomPropertyToggle;  //含有随机属性
    /// <summary>
    /// Shows the opposite of the skill's Unavailable flag, so an available skill has it on.
    /// </summary>
    public Toggle AvailableToggle;
    public Toggle AvoidAutoEquipToggle;

    /// <summary>
    /// Edits BattleBuff, a modifier id. The label shows the modifier as name(id), or nothing when
    /// the id does not resolve.
    /// </summary>
    public InfoButtonUI BattleBuffBtn;
    /// <summary>
    /// Edits the BattleBuffDesc text kept in the skill's language data.
    /// </summary>
    public InfoButtonUI BattleBuffDescBtn;

    /// <summary>
    /// Label of the perform trigger button. It shows the trigger name of the current move, or
    /// nothing when the id does not resolve.
    /// </summary>
    private TextMeshProUGUI PerformTriggerText;
    /// <summary>
    /// Skill type whose common anims are shown and edited. The AnimSkillTypeToggleList toggles set
    /// it, and the anim row buttons read it when they are clicked.
    /// </summary>
    private int SelectedAnimSkillType;

    /// <summary>
    /// Builds the fixed UI once and wires every handler. Later refreshes fetch items by index from
    /// the lists built here (type toggles, anim rows, body parts, attack types and move
    /// properties), so these loops must stay in step with the refresh loops. Most handlers read
    /// mMartialInfo or mCurrentMove when they run instead of capturing them.
    /// </summary>
    override public void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);

        EditorPanel.CreateButton("新建", OnAddSkillBtnClick);
        EditorPanel.CreateButton("复制", OnCloneSkillBtn);
        EditorPanel.CreateButton("保存当前", OnSaveMartialBtnClick);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtnClick);
        EditorPanel.CreateButton("删除", OnDeleteBtn);

        // Pooled list that maps add-trigger dropdown indices to event keys. UnInit gives it back
        // to the pool.
        mTriggerEventList = ListPool<string>.Get();
        this.TriggerList.Init();

        // Ids are fixed when a skill is created or cloned, so this field only shows them.
        mContainer["IDInputField"].InputField.interactable = false;
        mContainer["CastDistance"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "释放点的距离，0代表自己所在的格子，直线和扇形不能设置此项");
        mContainer["CounterDistance"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "可进行反击的距离");
        mContainer["CastAreaRadiuslRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "此项代表的范围不包括释放点所在格子，具体形状和范围请在游戏中试验。形状是点时不用设置此项；形状是直线时，此项表示直线的长度；形状是圆时，此项代表圆的半径；形状是扇形时，此项代表扇形的半径；形状是环时此项代表环的半径，环的范围只有最外一圈的格子");
        mContainer["CastTeamFilterRoot"]["Label"].ToolTip.Init(PanelEnum.ToolTip, "招式影响的目标类型");
        mContainer["AnimRoot"]["tooltip"].ToolTip.Init(PanelEnum.ToolTip, "包含进攻类型的武学（刀、剑、棍、拳脚、暗器）必须设置");
        // The tooltip text is built each time the tooltip opens, so it always uses the current
        // ImpactKnowledge values.
        mContainer["KnowledgeTooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, () =>
        {
            // The builder comes from a pool and is returned by RecycleStringBuiler after its text
            // has been copied out.
            StringBuilder content = Util.GetStringBuilder();
            content.AppendLine(Singleton<LocalizationManager>.Instance.GetText("2054")).AppendLine();
            var amount = 0;
            if (mMartialInfo.ImpactKnowledge != null)
            {
                // Worked number: at the grade 3 defaults, (350 - 225) * 0.002 * 100 = 25, so the
                // tooltip shows 25. When the skill has no ImpactKnowledge the amount stays 0.
                var originalAmount = (mMartialInfo.ImpactKnowledge.MaxLvl - mMartialInfo.ImpactKnowledge.MinLvl) * mMartialInfo.ImpactKnowledge.Factor * 100;
                amount = Mathf.RoundToInt(originalAmount);
            }
            content.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("2055", amount.ToString()));
            var result = content.ToString();
            Util.RecycleStringBuiler(content);
            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, result);
        });

        // Moves the selected skill to the catalog typed here. The skill node is taken out of its
        // old catalog node and put under the node FindCatalogNode returns.
        mContainer["CatalogInputField"].SetInputFieldOnEndEdit((value) =>
        {
            // Cancelling the edit with Escape still raises end-edit. Clearing CanCancel stops the
            // same key press from also closing the panel.
            if (mContainer["CatalogInputField"].InputField.wasCanceled)
			{
                GameTempValue.CanCancel = false;
			}
            // Only skills that belong to the mod being edited can be moved to another catalog. An
            // empty name or the same name puts the old text back in the field instead.
            if (mMartialInfo.ModID == ModManager.CurModID && value.Length > 0 && mMartialInfo.Catalog != value)
            {
                mMartialInfo.Catalog = value;
                // BeginUpdate and EndUpdate wrap the remove and the add, so the tree gets the move
                // as one batch of changes.
                CatalogTree.Nodes.BeginUpdate();
                var skillNode = CatalogTree.SelectedNode;
                // The selected node is taken to be this skill's node, so its parent is the catalog
                // the skill is leaving.
                var catalogNode = CatalogTree.SelectedNode.Parent;
                catalogNode.Nodes.Remove(skillNode);
                // The second argument picks the mod catalog or the base catalog, so a mod skill
                // never lands in a base catalog with the same name.
                var newCatalogNode = CatalogTree.FindCatalogNode(value, mMartialInfo.ModID > 0);
                newCatalogNode.Nodes.Add(skillNode);
                CatalogTree.Nodes.EndUpdate();
                // Scrolling and selecting only happen when the node is visible. The new catalog
                // may be collapsed.
                if (skillNode.IsVisible && skillNode.Parent.IsVisible)
                {
                    CatalogTree.ScrollTo(skillNode);
                    CatalogTree.SelectNode(skillNode);
                }
            }
            else
            {
                // A rejected edit is undone by putting the stored catalog name back into the
                // field.
                mContainer["CatalogInputField"].InputField.text = mMartialInfo.Catalog;
            }
        });

        PerformTriggerText = mContainer["PerformTriggerBtn"]["Text"].TextMeshProUGUI;
        // Opens the trigger editor on the current move's perform trigger. The DoAfter callback
        // stores the chosen id and updates the label. Nothing happens while no move is selected.
        mContainer["PerformTriggerBtn"].SetButtonOnClick(() =>
        {
            if (mCurrentMove != null)
            {
                // Reads mCurrentMove when the editor calls back, so the id goes to whichever move
                // is current at that moment.
                void DoAfter(string triggerID)
                {
                    mCurrentMove.PerformInfo.TriggerID = triggerID;
                    // An id that does not resolve to a trigger leaves the label empty.
                    PerformTriggerText.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(triggerID)?.TriggerName;
                }
                // With no mod open, the id 0 is passed to the trigger editor.
                long modID = ModManager.CurInEditMod != null ? (long)ModManager.CurInEditMod.Id : 0;
                // The mod id is cast through long to ulong, and the current trigger id and the
                // callback go with it.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)modID, mCurrentMove.PerformInfo.TriggerID, (Action<string>)DoAfter);
            }
        });

        // Clears the perform trigger id and blanks its label. It does nothing while no move is
        // selected.
        mContainer["ClearPerformTriggerBtn"].SetButtonOnClick(() =>
        {
            if (mCurrentMove != null)
            {
                mCurrentMove.PerformInfo.TriggerID = null;
                PerformTriggerText.text = string.Empty;
            }
        });

        // Physical formula picker. The chosen id is stored in WaigongFormular, and the button
        // label shows the formula name, or nothing when the id does not resolve.
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Physical/Button"].SetButtonOnClick(() =>
        {
            Action<string> doAfter = (formularID) =>
            {
                mCurrentMove.PerformInfo.WaigongFormular = formularID;
                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Physical/Button/text"].TextMeshProUGUI.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formularID)?.Name;
            };
            // Opened with Open rather than OpenUnique. The current id is passed together with the
            // callback.
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, mCurrentMove.PerformInfo.WaigongFormular, doAfter);
        });

        // Force formula picker. It stores its id in NeigongFormular and otherwise works like the
        // physical one.
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Force/Button"].SetButtonOnClick(() =>
        {
            Action<string> doAfter = (formularID) =>
            {
                mCurrentMove.PerformInfo.NeigongFormular = formularID;
                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Force/Button/text"].TextMeshProUGUI.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formularID)?.Name;
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, mCurrentMove.PerformInfo.NeigongFormular, doAfter);
        });

        // Heal formula picker. It stores its id in HealFormular and refreshes its own button
        // label.
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Heal/Button"].SetButtonOnClick(() =>
        {
            Action<string> doAfter = (formularID) =>
            {
                mCurrentMove.PerformInfo.HealFormular = formularID;
                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Heal/Button/text"].TextMeshProUGUI.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formularID)?.Name;
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, mCurrentMove.PerformInfo.HealFormular, doAfter);
        });

        // The three clear buttons set the matching formula id to null and blank its label. Like
        // the pickers, they need a selected move.
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Physical/ClearButton"].SetButtonOnClick(() =>
        {
            mCurrentMove.PerformInfo.WaigongFormular = null;
            mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Physical/Button/text"].TextMeshProUGUI.text = string.Empty;
        });

        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Force/ClearButton"].SetButtonOnClick(() =>
        {
            mCurrentMove.PerformInfo.NeigongFormular = null;
            mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Force/Button/text"].TextMeshProUGUI.text = string.Empty;
        });

        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Heal/ClearButton"].SetButtonOnClick(() =>
        {
            mCurrentMove.PerformInfo.HealFormular = null;
            mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Heal/Button/text"].TextMeshProUGUI.text = string.Empty;
        });

        // The shared toggle group gives the selected move node across all three move trees.
        mMovesToggleGroup = mContainer["SkillMovesRoot"].GetComponent<CustomToggleGroup>();

        mContainer["SkillNameBtn"].SetButtonOnClick(OnSkillNameBtnClick);
        mContainer["SkillDescBtn"].SetButtonOnClick(OnSkillDescBtnClick);

        // Type toggles are built once here. UpdateMartialInfo sets their state and handlers for
        // each skill.
        mTypeItemList = mContainer["TypeItemList"].ItemList;
        mTypeItemList.Init();
        // There are eight skill types, 0 to 7. The same count is used in UpdateMartialInfo, which
        // fetches the items by index, so both loops must change together.
        for (int i = 0; i < 8; ++i)
        {
            UnityEngine.Transform item = mTypeItemList.InstantiateItem();
            // Each toggle's label comes from the NameID of that type's info in MartialSkillModel.
            MartialSkillTypeInfo configInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(i);
            TransformContainer typeUI = mContainer[item];
            typeUI["TypeNameText"].Text.text = Singleton<LocalizationManager>.Instance.GetText(configInfo.NameID);
        }

        // Prerequisite rows are rebuilt for each skill by UpdatePrerequisiteList.
        mPrerequisiteItemList = mContainer["PrerequisiteItemList"].ItemList;
        mPrerequisiteItemList.Init();

        RequirementList.Init();
        // Adds a default requirement, creating the list on first use, and rebuilds the rows.
        mContainer["AddRequirementBtn"].SetButtonOnClick(() =>
        {
            if (mMartialInfo.PropertyRequirements == null)
            {
                mMartialInfo.PropertyRequirements = new List<PropertyRequirement>();
            }
            // A new requirement starts as LvLi with compare type 3 and value 0. The designer edits
            // it afterwards.
            mMartialInfo.PropertyRequirements.Add(new PropertyRequirement(CharacterPropertyType.LvLi, 3, 0));
            UpdateRequirementList();
        });

        // Bottleneck rows are rebuilt by UpdateChokepointInfos after every change.
        mChokepointItemList = mContainer["ChokepointList"].ItemList;
        mChokepointItemList.Init();
        mContainer["AddChokepointBtn"].SetButtonOnClick(() =>
        {
            if (mMartialInfo.ChokepointInfos == null)
            {
                mMartialInfo.ChokepointInfos = new List<MartialChokepointInfo>();
            }

            // A skill may have at most two bottlenecks. The move level input is clamped to 0..2
            // for the same reason.
            if (mMartialInfo.ChokepointInfos.Count < 2)
            {
                // A new bottleneck starts at level 299. The level field is clamped to 0..500
                // later.
                mMartialInfo.ChokepointInfos.Add(new MartialChokepointInfo() { MaxLevel = 299 });
                UpdateChokepointInfos();
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "瓶颈至多两个",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes,
                });
            }
        });

        // Picking an event in this dropdown adds a trigger for it. OnTriggerDropdown turns the
        // option index into an event key through mTriggerEventList.
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/TriggerRoot/PropertiesRoot/Scroll View/Viewport/TriggerList/AddRoot/AddTriggerBtn"].SetDropdownOnValueChanged((int value) =>
        {
            OnTriggerDropdown(value);
        });

        // The null checks cover toggles that change while no skill is selected. UpdateMartialInfo
        // sets these three without notify, so loading a skill does not write its values back.
        mForbidToggle.onValueChanged.AddListener((isOn) =>
        {
            if (mMartialInfo != null)
            {
                mMartialInfo.ForbidWrite = isOn;
            }
        });
        // The toggle shows whether the skill is available, and the stored Unavailable flag is its
        // opposite.
        AvailableToggle.onValueChanged.AddListener((isOn) =>
        {
            if (mMartialInfo != null)
            {
                mMartialInfo.Unavailable = !isOn;
            }
        });
        AvoidAutoEquipToggle.onValueChanged.AddListener((isOn) =>
        {
            if (mMartialInfo != null)
            {
                mMartialInfo.AvoidAutoEquip = isOn;
            }
        });

        // DevelopRoot starts hidden.
        mContainer["DevelopRoot"].Active = false;

        // Attack effect rows. The add button appends through AddAttackEffect and rebuilds the
        // rows.
        mAttackEffectItemList = mContainer["HitEffectList"].ItemList;
        mAttackEffectItemList.Init();
        mContainer["AddHitEffectBtn"].SetButtonOnClick(OnAddHitEffectBtn);

        // Defence effect rows. The add button appends through AddDefenceEffect and rebuilds the
        // rows.
        mDefenceEffectList = mContainer["DefenceEffectList"].ItemList;
        mDefenceEffectList.Init();
        mContainer["AddDefenceEffectBtn"].SetButtonOnClick(OnAddDefenceEffectBtn);

        // Skill property rows are rebuilt for each skill from the skill's types.
        mMartialPropertiesItemList = mContainer["MartialPropertiesItemList"].ItemList;
        mMartialPropertiesItemList.Init();

        // Anim rows are built once here. Only their id texts change when another skill type is
        // chosen.
        mAnimItemList = mContainer["ContentRoot/MaritalInfoRoot/BasicInfoRoot/Viewport/Content/AnimRoot/InfoRoot"].ItemList;
        mAnimItemList.Init();
        AnimSkillTypeToggleList = mContainer["ContentRoot/MaritalInfoRoot/BasicInfoRoot/Viewport/Content/AnimRoot/SkillTypeList"].ItemList;
        AnimSkillTypeToggleList.Init();
        // Animation rows are made in enum order from Idle to Hurt_Down. UpdateCommonAnimList gets row
        // (int)type back, so Idle must be 0 and the range must match in both places.
        for (AvatarAnimType type = AvatarAnimType.Idle; type <= AvatarAnimType.Hurt_Down; ++type)
        {
            // The loop variable is copied so that each lambda captures its own anim type.
            var subType = type;
            UnityEngine.Transform animItem = mAnimItemList.InstantiateItem();
            TransformContainer animUI = mContainer[animItem];
            // The row label is the localized name of the anim type.
            animUI["Label"].Text.text = type.ToChinese();
            // Opens the avatar editor on the current anim id. The callback stores the new id for
            // SelectedAnimSkillType, which it reads when it runs, and then refreshes the id texts.
            animUI["AnimIDBtn"].SetButtonOnClick(() =>
            {
                int oldAnimID = mMartialInfo.GetAnimID(SelectedAnimSkillType, subType);
                Action<int> setAnimID = (selectedAnimID) =>
                {
                    mMartialInfo.SetAnimID(SelectedAnimSkillType, subType, selectedAnimID);
                    UpdateCommonAnimList();
                };
                // The skill id and the old anim id are passed along with the callback.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorCharacterAvatar, setAnimID, mMartialInfo.ID, oldAnimID);
            });
            // Plays this row's anim for the selected skill type in the preview.
            animUI["AnimPlayBtn"].SetButtonOnClick(() =>
            {
                int animationID = mMartialInfo.GetAnimID(SelectedAnimSkillType, subType);
                PlayAnim(animationID);
            });
        }

        // Gender toggles are built once, one per enum value.
        GenderFlagList.Init();
        // Enum.GetValues returns the values sorted by number. Toggle order therefore follows the
        // bits from low to high, which UpdateMartialInfo relies on when it reads toggle i as bit
        // 2^i.
        var genderFlags = Enum.GetValues(typeof(GenderRequirement));
        // Each foreach iteration has its own flag variable, so every handler keeps its own value.
        foreach (GenderRequirement flag in genderFlags)
        {
            TransformContainer flagContainer = mContainer[GenderFlagList.InstantiateItem()];
            flagContainer["Label"].Text.text = flag.ToChinese();
            flagContainer.SetToggleOnValueChanged((isOn) =>
            {
                if (mMartialInfo != null)
                {
                    if (isOn)
                    {
                        // The toggles set and clear single bits of the flag enum. This assumes
                        // every value of GenderRequirement is one bit.
                        mMartialInfo.GenderFlag |= flag;
                    }
                    else
                    {
                        mMartialInfo.GenderFlag &= ~flag;
                    }
                }
            });
        }

        // Nature toggles mirror the gender ones, but work on NatureFlag.
        NatureFlagList.Init();
        var natureFlags = Enum.GetValues(typeof(NatureRequirement));
        foreach (NatureRequirement flag in natureFlags)
        {
            TransformContainer flagContainer = mContainer[NatureFlagList.InstantiateItem()];
            flagContainer["Label"].Text.text = flag.ToChinese();
            flagContainer.SetToggleOnValueChanged((isOn) =>
            {
                if (mMartialInfo != null)
                {
                    if (isOn)
                    {
                        mMartialInfo.NatureFlag |= flag;
                    }
                    else
                    {
                        mMartialInfo.NatureFlag &= ~flag;
                    }
                }
            });
        }

        // The hit check and hide toggles are looked up here. Their handlers are added further
        // down, after InitMovesInfo.
        mDodgeToggle = mContainer["DodgeToggle"].Toggle;
        mHideToggle = mContainer["HideToggle"].Toggle;
        mHideDetailToggle = mContainer["HideDetailToggle"].Toggle;
        mHideHitEffectToggle = mContainer["HideHitEffectToggle"].Toggle;
        mParryToggle = mContainer["ParryToggle"].Toggle;
        mForceResistToggle = mContainer["ForceResistToggle"].Toggle;

        // Adds a modifier to the current move's perform info and rebuilds the rows. It needs a
        // selected move.
        mContainer["AddModifierBtn"].SetButtonOnClick(() =>
        {
            // A new modifier starts with duration 1, stack 1 and the placeholder id "null". Until
            // a real modifier is picked, the list shows it as the default entry.
            var performModifier = new PerformModifierInfo()
            {
                Duration = new VariableValue() { value = "1" },
                Stack = new VariableValue() { value = "1" },
                ModifierID = "null"
            };
            if (mCurrentMove.PerformInfo.PerformModifiers == null)
            {
                mCurrentMove.PerformInfo.PerformModifiers = new List<PerformModifierInfo>();
            }
            mCurrentMove.PerformInfo.PerformModifiers.Add(performModifier);
            UpdatePerformModifierList();
        });
        mModifierItemList.Init();

        // Adds a PerformEffectInfo with default fields, creating the list on first use, and
        // rebuilds the rows.
        mContainer["AddEffectBtn"].SetButtonOnClick(() =>
        {
            var performEffect = new PerformEffectInfo();
            if (mCurrentMove.PerformInfo.PerformEffects == null)
            {
                mCurrentMove.PerformInfo.PerformEffects = new List<PerformEffectInfo>();
            }
            mCurrentMove.PerformInfo.PerformEffects.Add(performEffect);
            UpdatePerformEffectList();
        });
        PerformEffectList.Init();

        // Adds a sub-move that points at the first selectable move. The designer changes it
        // afterwards in the row's dropdown.
        mContainer["AddSubMoveBtn"].SetButtonOnClick(() =>
        {
            // Sub-moves can only come from other active moves of the same skill type. That list is
            // rebuilt when an active move is clicked.
            if (mSelectableSubMoveList.Count > 0)
            {
                if (mCurrentMove.ChildMoveList == null)
                {
                    mCurrentMove.ChildMoveList = new List<ChildMove>();
                }
                // ChildMove is built with only its ID set. Show starts at the type's default.
                var move = new ChildMove()
                {
                    ID = mSelectableSubMoveList[0]
                };
                mCurrentMove.ChildMoveList.Add(move);
                // A new row's index is the last position in ChildMoveList. Its remove and dropdown
                // handlers capture that index.
                CreateSubMoveContainer(mCurrentMove.ChildMoveList.Count - 1, mSelectableSubMoveList[0]);
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "没有可以添加的招式",
                    Buttons = PromptButton.Yes,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                });
            }
        });
        SubMoveList.Init();

        // Move property fields are made by InitMovesInfo further down, so this list has to be
        // initialised before that call.
        mMovesPropertiesItemList = mContainer["MovesPropertiesItemList"].ItemList;
        mMovesPropertiesItemList.Init();

        // Body part toggles are built once from the game data that CharacterModel holds.
        mBodyPartList = mContainer["BodyPartList"].ItemList;
        mBodyPartList.Init();
        for (int i = 0; i < SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BodyPartList.Length; ++i)
        {
            BodyPart bodyPart = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BodyPartList[i];
            var item = mContainer[mBodyPartList.InstantiateItem()];
            // The label is the localized part name followed by the part's damage factor.
            var bodyPartName = Singleton<LocalizationManager>.Instance.Format("{0}(伤害系数{1})", Singleton<LocalizationManager>.Instance.GetText(bodyPart.TextID), bodyPart.DamageFactor.ToString());
            item["Label"].Text.text = bodyPartName;
            // Each handler adds or removes this part's ID in the current move's BodyParts.
            // UpdateMovesInfo sets isOn with notify, so loading a move also runs the handlers of
            // toggles whose state changes.
            item.Toggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    // The Contains check keeps duplicate body part ids out, because Select All
                    // sets every toggle on again.
                    if (!mCurrentMove.BodyParts.Contains(bodyPart.ID))
                    {
                        mCurrentMove.BodyParts.Add(bodyPart.ID);
                    }
                }
                else
                {
                    mCurrentMove.BodyParts.Remove(bodyPart.ID);
                }
            });
        }
        // Turning every toggle on runs the handlers of the toggles that change, and those add the
        // missing ids.
        mContainer["SelectAllBtn"].SetButtonOnClick(() =>
        {
            for (int i = 0; i < mBodyPartList.Count; ++i)
            {
                mContainer[mBodyPartList.GetItem(i)].Toggle.isOn = true;
            }
        });
        // Turning the toggles off runs their handlers, which remove the ids one at a time.
        mContainer["UnSelectAllBtn"].SetButtonOnClick(() =>
        {
            for (int i = 0; i < mBodyPartList.Count; ++i)
            {
                mContainer[mBodyPartList.GetItem(i)].Toggle.isOn = false;
            }
            // The clear is done again after the toggles. If a toggle was already off, setting it
            // off does not fire its handler.
            mCurrentMove.BodyParts.Clear();
        });

        // Attack type toggles are built once. Their state and handlers are set per move in
        // UpdateMovesInfo.
        mAttackTypeItemList = mContainer["AttackTypeRoot"].ItemList;
        mAttackTypeItemList.Init();
        var typeList = Enum.GetNames(typeof(MoveEffectType));
        foreach (string typeName in typeList)
        {
            // Each item comes from an enum name, so TryParse succeeds for every one. Item i is
            // read back later as the flag 2^i, so the enum values must be single bits in rising
            // order.
            if (Enum.TryParse(typeName, out MoveEffectType type))
            {
                var item = mContainer[mAttackTypeItemList.InstantiateItem()];
                item["Name"].Text.text = type.ToChinese();
                // Each item gets the tooltip text of its enum value.
                item.ToolTip.Init(PanelEnum.ToolTip, type.GetCustomTooltip());
            }
        }

        // Add and remove buttons for the three move trees. Each acts on the selected node of its
        // own tree.
        mContainer["AddNormalMovesBtn"].SetButtonOnClick(OnAddNormalMovesBtn);
        mContainer["AddActiveMovesBtn"].SetButtonOnClick(OnAddActiveMovesBtn);
        mContainer["AddPassiveMovesBtn"].SetButtonOnClick(OnAddPassiveMovesBtn);
        mContainer["RemoveNormalMovesBtn"].SetButtonOnClick(OnRemoveNormalMovesBtn);
        mContainer["RemoveActiveMovesBtn"].SetButtonOnClick(OnRemoveActiveMovesBtn);
        mContainer["RemovePassiveMovesBtn"].SetButtonOnClick(OnRemovePassiveMovesBtn);

        // 战斗状态
        BattleBuffBtn.SetOnEditBtn(() =>
        {
            if (mMartialInfo == null)
            {
                return;
            }
            Action<string> callback = (modifierID) =>
            {
                mMartialInfo.BattleBuff = modifierID;
                UpdateBattleBuffText();
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorModifier, callback, mMartialInfo.BattleBuff);
        });
        // Clears BattleBuff and its label. The description text stays in the language data.
        BattleBuffBtn.SetOnClearBtn(() =>
        {
            if (mMartialInfo == null)
            {
                return;
            }
            mMartialInfo.BattleBuff = null;
            BattleBuffBtn.SetText(string.Empty);
        });
        // 战斗状态描述
        BattleBuffDescBtn.SetOnEditBtn(() =>
        {
            if (mMartialInfo == null)
            {
                return;
            }
            Action<string> callback = (value) =>
            {
                mMartialInfo.GetLanguageData().SetText("BattleBuffDesc", value);
                // The label shows the description only while BattleBuff resolves to a modifier.
                UpdateBattleBuffDescText();
            };
            var argsObject = new EditorStringArgs(mMartialInfo.GetBattleBuffDesc(), callback, TMP_InputField.LineType.MultiLineSubmit)
            {
                Usage = "Battle"
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
        });
        // Removes the BattleBuffDesc entry from the language data and blanks the label.
        BattleBuffDescBtn.SetOnClearBtn(() =>
        {
            if (mMartialInfo == null)
            {
                return;
            }
            mMartialInfo.GetLanguageData().RemoveText("BattleBuffDesc");
            BattleBuffDescBtn.SetText(string.Empty);
        });

        // UI预览按钮
        mContainer["PreviewBtn"].SetButtonOnClick(() =>
        {
            if (mMartialInfo != null)
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.MartialDetailPopup, mMartialInfo, null);
            }
        });

        // 相关知识
        mContainer["KnowledgeBtn"].SetButtonOnClick(() =>
        {
            if (mMartialInfo != null)
            {
                Action<List<string>> callback = (knowledgeIDList) =>
                {
                    if (mMartialInfo.ImpactKnowledge == null)
                    {
                        mMartialInfo.ImpactKnowledge = new MartialImpactKnowledge();
                        // Default knowledge range by grade: grade 2 or lower gets 75..200, grade 3
                        // gets 225..350, higher grades get 375..500. The same table is repeated in
                        // UpdateKnowledgeRoot's button handler, so keep both in step.
                        if (mMartialInfo.Grade <= 2)
                        {
                            mMartialInfo.ImpactKnowledge.MinLvl = 75;
                            mMartialInfo.ImpactKnowledge.MaxLvl = 200;
                            mMartialInfo.ImpactKnowledge.Factor = 0.0008f;
                        }
                        else if (mMartialInfo.Grade == 3)
                        {
                            mMartialInfo.ImpactKnowledge.MinLvl = 225;
                            mMartialInfo.ImpactKnowledge.MaxLvl = 350;
                            mMartialInfo.ImpactKnowledge.Factor = 0.002f;
                        }
                        else
                        {
                            mMartialInfo.ImpactKnowledge.MinLvl = 375;
                            mMartialInfo.ImpactKnowledge.MaxLvl = 500;
                            mMartialInfo.ImpactKnowledge.Factor = 0.0024f;
                        }
                        UpdateKnowledgeRoot();
                    }
                    // MaxCount is 1, so only the first id picked is used.
                    string knowledgeID = knowledgeIDList[0];
                    mMartialInfo.ImpactKnowledge.KnowledgeID = knowledgeID;
                    mContainer["KnowledgeBtn"]["Text"].Text.text = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID)?.GetName();
                };
                var addArgs = new SelectKnowledgeArgs()
                {
                    KnowledgeIDList = new List<string>(SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos().Keys),
                    MaxCount = 1,
                    Callback = callback,
                    ChrID = -1,
                };
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectKnowledge, addArgs);
            }
        });
        // Resets Min, Max and Factor to the grade defaults and keeps the chosen knowledge id.
        // Worked example: a grade 1 skill gets 75, 200 and 0.0008. It does nothing while no
        // knowledge is set.
        mContainer["UpdateKnowledgeBtn"].SetButtonOnClick(() =>
        {
            if (mMartialInfo != null && mMartialInfo.ImpactKnowledge != null)
            {
                if (mMartialInfo.Grade <= 2)
                {
                    mMartialInfo.ImpactKnowledge.MinLvl = 75;
                    mMartialInfo.ImpactKnowledge.MaxLvl = 200;
                    mMartialInfo.ImpactKnowledge.Factor = 0.0008f;
                }
                else if (mMartialInfo.Grade == 3)
                {
                    mMartialInfo.ImpactKnowledge.MinLvl = 225;
                    mMartialInfo.ImpactKnowledge.MaxLvl = 350;
                    mMartialInfo.ImpactKnowledge.Factor = 0.002f;
                }
                else
                {
                    mMartialInfo.ImpactKnowledge.MinLvl = 375;
                    mMartialInfo.ImpactKnowledge.MaxLvl = 500;
                    mMartialInfo.ImpactKnowledge.Factor = 0.0024f;
                }
                UpdateKnowledgeRoot();
            }
        });
        // Drops ImpactKnowledge entirely and blanks the button text and the three fields.
        mContainer["ClearKnowledge"].SetButtonOnClick(() =>
        {
            if (mMartialInfo != null)
            {
                mMartialInfo.ImpactKnowledge = null;
                mContainer["KnowledgeBtn"]["Text"].Text.text = string.Empty;
                MaxKnowledgeLevelInput.text = string.Empty;
                MinKnowledgeLevelInput.text = string.Empty;
                KnowledgeFactorInput.text = string.Empty;
            }
        });
        // Worked example: with Min 225, typing 100 stores Max 100 and pulls Min down to 100, and
        // typing 600 stores Max 500.
        MaxKnowledgeLevelInput.onEndEdit.AddListener((value) =>
        {
            if (mMartialInfo != null && mMartialInfo.ImpactKnowledge != null)
            {
                // Input that does not parse gives 0. The value is clamped to 0..500, and MinLvl is
                // lowered so that Min <= Max still holds.
                int.TryParse(value, out int maxLvl);
                maxLvl = Mathf.Clamp(maxLvl, 0, 500);
                mMartialInfo.ImpactKnowledge.MaxLvl = maxLvl;
                MaxKnowledgeLevelInput.text = maxLvl.ToString();
                if (mMartialInfo.ImpactKnowledge.MinLvl > maxLvl)
                {
                    mMartialInfo.ImpactKnowledge.MinLvl = maxLvl;
                    MinKnowledgeLevelInput.text = maxLvl.ToString();
                }
            }
        });
        // Worked example: with Max 200, typing 300 stores Min 300 and raises Max to 300.
        MinKnowledgeLevelInput.onEndEdit.AddListener((value) =>
        {
            if (mMartialInfo != null && mMartialInfo.ImpactKnowledge != null)
            {
                // Mirrors the max handler: MaxLvl is raised so that Max >= Min still holds.
                int.TryParse(value, out int minLvl);
                minLvl = Mathf.Clamp(minLvl, 0, 500);
                mMartialInfo.ImpactKnowledge.MinLvl = minLvl;
                MinKnowledgeLevelInput.text = minLvl.ToString();
                if (mMartialInfo.ImpactKnowledge.MaxLvl < minLvl)
                {
                    mMartialInfo.ImpactKnowledge.MaxLvl = minLvl;
                    MaxKnowledgeLevelInput.text = minLvl.ToString();
                }
            }
        });
        // Worked example: 0.5 stays 0.5, 3 becomes 1, and text that does not parse becomes 0.
        KnowledgeFactorInput.onEndEdit.AddListener((value) =>
        {
            if (mMartialInfo != null && mMartialInfo.ImpactKnowledge != null)
            {
                float.TryParse(value, out float factor);
                // The factor is clamped to 0..1. With the largest range of 500 levels, that gives
                // at most 50000 in the tooltip amount.
                factor = Mathf.Clamp(factor, 0, 1);
                mMartialInfo.ImpactKnowledge.Factor = factor;
                KnowledgeFactorInput.text = factor.ToString();
            }
        });

        // Feature options are filled once from MartialFeatureList, with color tags removed from
        // the names.
        mFeatureDropdown = mContainer["FeatureDropdown"].Dropdown;
        mFeatureDropdown.ClearOptions();
        foreach (MartialFeature martialFeature in SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialFeatureList)
        {
            string martialFeatureName = TextFormater.StripColorTags(Singleton<LocalizationManager>.Instance.GetText(martialFeature.NameID));
            mFeatureDropdown.options.Add(new Dropdown.OptionData(martialFeatureName));
        }
        // UpdateMartialInfo sets the index back from Feature, so option order has to stay the same
        // as MartialFeatureList.
        mFeatureDropdown.onValueChanged.AddListener((value) =>
        {
            if (mMartialInfo != null)
            {
                mMartialInfo.Feature = value;
            }
        });

        // Wires the move section. It needs mMovesPropertiesItemList and the toggles that were
        // initialised above.
        InitMovesInfo();

        mNormalMovesTree = mContainer["NormalMovesTree"].TreeView;
        // A root click hides the move section. A move click loads the move, refreshes the section
        // and plays its anim. Either way the flag records this tree for paste.
        mNormalMovesTree.onClick.AddListener((treeViewData) =>
        {
            mMovesTreeFlag = 0;
            if (treeViewData.mContent is EditorMoveRoot)
            {
                mContainer["MovesInfoRoot"].SetActive(false);
                mContainer["OtherRoot"].SetActive(false);
            }
            else if (treeViewData.mContent is EditorMoveData editorMoveData)
            {
                mCurrentMove = mMartialInfo.GetMoveInfo(editorMoveData.moveID);
                UpdateMovesInfo();
                OnMovesAnimPlayBtnClick();
            }
        });

        // Same as the normal tree, but a move click also rebuilds the sub-move choices before the
        // section is refreshed.
        mActiveMovesTree = mContainer["ActiveMovesTree"].TreeView;
        mActiveMovesTree.onClick.AddListener((treeViewData) =>
        {
            mMovesTreeFlag = 1;
            if (treeViewData.mContent is EditorMoveRoot)
            {
                mContainer["MovesInfoRoot"].SetActive(false);
                mContainer["OtherRoot"].SetActive(false);
            }
            else if (treeViewData.mContent is EditorMoveData editorMoveData)
            {
                mCurrentMove = mMartialInfo.GetMoveInfo(editorMoveData.moveID);

                // 生成可添加的子招式列表
                var activeMovesList = mMartialInfo.ActiveMovesListMap[mCurrentMove.SkillType];
                mSelectableSubMoveList.Clear();
                // With a single active move there is nothing else to choose, so the list stays
                // empty.
                if (activeMovesList.Count > 1)
                {
                    foreach (int moveID in activeMovesList)
                    {
                        if (moveID != mCurrentMove.ID)
                        {
                            mSelectableSubMoveList.Add(moveID);
                        }
                    }
                }

                // The list is rebuilt before UpdateMovesInfo because the sub-move rows built there
                // read it.
                UpdateMovesInfo();
                OnMovesAnimPlayBtnClick();
            }
        });

        // Runs after a node is dropped. index is the node's position under its new parent.
        mActiveMovesTree.onNodeDragEnd.AddListener((treeViewData, originParentData, curParentData, index) =>
        {
            // Both parents are assumed to be type roots. Only moves of one type can be reordered,
            // and the tree order is copied into ActiveMovesListMap.
            var originRootData = originParentData.mContent as EditorMoveRoot;
            var curRootData = curParentData.mContent as EditorMoveRoot;
            if (originRootData.SkillType != curRootData.SkillType)
            {
                // 目前只支持同分类内调整位置
                return;
            }
            // The dragged node's content is taken to be a move.
            int moveID = (treeViewData.mContent as EditorMoveData).moveID;
            var moveList = mMartialInfo.ActiveMovesListMap[originRootData.SkillType];
            // The move is removed first, then inserted at the tree's index, so the index is read
            // after the removal.
            moveList.Remove(moveID);
            // Worked example: list [5, 6, 7] and 5 dropped at index 2. Removing gives [6, 7], and
            // inserting at 2 gives [6, 7, 5].
            moveList.Insert(index, moveID);
        });

        mPassiveMovesTree = mContainer["PassiveMovesTree"].TreeView;
        // Passive clicks load the move but play no anim, unlike the other two trees.
        mPassiveMovesTree.onClick.AddListener((treeViewData) =>
        {
            mMovesTreeFlag = 2;
            if (treeViewData.mContent is EditorMoveRoot)
            {
                mContainer["MovesInfoRoot"].SetActive(false);
                mContainer["OtherRoot"].SetActive(false);
            }
            else if (treeViewData.mContent is EditorMoveData editorMoveData)
            {
                mCurrentMove = mMartialInfo.GetMoveInfo(editorMoveData.moveID);
                UpdateMovesInfo();
            }
        });

        // Impact factor options are a none entry followed by the properties from LvLi to LvJi.
        var impactFactorPropertyDropdown = mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/ImpactFactorRoot/Dropdown"].Dropdown;
        impactFactorPropertyDropdown.ClearOptions();
        impactFactorPropertyDropdown.options.Add(new Dropdown.OptionData()
        {
            text = "无"
        });
        for (CharacterPropertyType type = CharacterPropertyType.LvLi; type <= CharacterPropertyType.LvJi; type++)
        {
            impactFactorPropertyDropdown.options.Add(new Dropdown.OptionData()
            {
                text = type.ToChinese()
            });
        }
        // Worked example: option 1 stores LvLi, option 2 the property after it.
        impactFactorPropertyDropdown.onValueChanged.AddListener((value) =>
        {
            if (mCurrentMove != null)
            {
                // Dropdown option 0 means "none". It maps to the value just below LvLi, which
                // assumes that CharacterPropertyType.None is LvLi - 1.
                mCurrentMove.ImpactProperty = (CharacterPropertyType)(value - 1); // value = 0是无
            }
        });
        // The three hit check handlers each change one HitCheckType bit. UpdateMovesInfo sets
        // these toggles without notify, so loading a move does not run them.
        mDodgeToggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                mCurrentMove.PerformInfo.HitCheckType |= HitCheckType.Dodge;
            }
            else
            {
                mCurrentMove.PerformInfo.HitCheckType &= ~HitCheckType.Dodge;
            }
        });
        // The hide handlers write straight to the move and need a selected move.
        mHideToggle.onValueChanged.AddListener((isOn) =>
        {
            mCurrentMove.HideInBattle = isOn;
        });
        mHideDetailToggle.onValueChanged.AddListener((isOn) =>
        {
            mCurrentMove.HideDetail = isOn;
        });
        mHideHitEffectToggle.onValueChanged.AddListener((isOn) =>
        {
            mCurrentMove.HideHitEffect = isOn;
        });
        mParryToggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                mCurrentMove.PerformInfo.HitCheckType |= HitCheckType.Parry;
            }
            else
            {
                mCurrentMove.PerformInfo.HitCheckType &= ~HitCheckType.Parry;
            }
        });
        mForceResistToggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                mCurrentMove.PerformInfo.HitCheckType |= HitCheckType.ForceResist;
            }
            else
            {
                mCurrentMove.PerformInfo.HitCheckType &= ~HitCheckType.ForceResist;
            }
        });

        CatalogTree.NodeToggle.AddListener((node) =>
        {
            if (!node.IsExpanded)
            {
                // Collapsing a node selects it, so the detail view follows the catalog node that
                // was clicked.
                CatalogTree.SelectNode(node);
            }
        });

        // Loads the selected skill, or hides the skill view when the node is not a skill item.
        CatalogTree.NodeSelected.AddListener((selectedNode) =>
        {
            if (selectedNode.Item is TreeViewCustomItem treeViewItem)
            {
                // The skill is found by the item's StringID.
                mMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(treeViewItem.StringID);
                mContainer["MaritalInfoRoot"].Active = true;

                bool active = false;
                // The anim section only shows when at least one of the skill's types is an attack
                // type.
                foreach (int type in mMartialInfo.TypeList)
                {
                    var skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
                    if (skillTypeInfo.IsAttackType)
                    {
                        active = true;
                        break;
                    }
                }
                mContainer["AnimRoot"].Active = active;

                // Cached before UpdateMartialInfo, which reads names through it, and before any
                // move handler uses it.
                mLanguageData = mMartialInfo.GetLanguageData();
                // The move section stays hidden until a move node is clicked.
                mContainer["MovesInfoRoot"].SetActive(false);
                mContainer["OtherRoot"].SetActive(false);
                UpdateMartialInfo();
                // The move trees are rebuilt after the skill fields.
                ShowMovesList();
            }
            else
            {
                // Only mMartialInfo is cleared here. mCurrentMove keeps its last value.
                mContainer["MaritalInfoRoot"].Active = false;
                mMartialInfo = null;
            }
        });
    }

    /// <summary>
    /// Gives back the pooled trigger event list taken in Init.
    /// </summary>
    override public void UnInit()
    {
        ListPool<string>.Recycle(mTriggerEventList);
    }

    /// <summary>
    /// args[0], when given, is cast to ulong and used as the mod id being edited. Without args the
    /// panel edits base content with mod id 0.
    /// </summary>
    override public void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        // Scrolls the move section back to the top.
        mContainer["MovesInfoRoot"].ScrollRect.verticalNormalizedPosition = 1;

        // Fills the catalog tree with martial items.
        UpdateCatalogList();
        BattleManager.Instance.MartialPreviewRoot.AddReference(PanelID, m_PreviewImage);
    }

    override public void Refresh(params object[] args)
    {

    }

    /// <summary>
    /// Clears the catalog data and releases the preview image registered in Show.
    /// </summary>
    override public void Hide()
    {
        this.TreeViewData.Clear();
        BattleManager.Instance.MartialPreviewRoot.Dereference(PanelID, m_PreviewImage);
    }

    void UpdateCatalogList()
    {
        TreeViewData.UpdateData(TreeViewCustomItemType.Martial, string.Empty, true, true);
    }

    /// <summary>
    /// Shows BattleBuff as name(id), or blank text when the id does not resolve to a modifier.
    /// </summary>
    void UpdateBattleBuffText()
    {
        ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mMartialInfo.BattleBuff);
        if (modifierInfo != null)
        {
            BattleBuffBtn.SetText(Singleton<LocalizationManager>.Instance.Format("{0}({1})", modifierInfo.GetText("Name"), modifierInfo.ID));
        }
        else
        {
            BattleBuffBtn.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Shows the stored description only while BattleBuff resolves. A description left after the
    /// buff is cleared is hidden but kept.
    /// </summary>
    void UpdateBattleBuffDescText()
    {
        ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mMartialInfo.BattleBuff);
        if (modifierInfo != null)
        {
            BattleBuffDescBtn.SetText(mMartialInfo.GetBattleBuffDesc());
        }
        else
        {
            BattleBuffDescBtn.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Copies ImpactKnowledge into the knowledge button and the three fields, or blanks all four
    /// when it is null.
    /// </summary>
    void UpdateKnowledgeRoot()
    {
        if (mMartialInfo.ImpactKnowledge != null)
        {
            mContainer["KnowledgeBtn"]["Text"].Text.text = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(mMartialInfo.ImpactKnowledge.KnowledgeID)?.GetName();
            MaxKnowledgeLevelInput.text = mMartialInfo.ImpactKnowledge.MaxLvl.ToString();
            MinKnowledgeLevelInput.text = mMartialInfo.ImpactKnowledge.MinLvl.ToString();
            KnowledgeFactorInput.text = mMartialInfo.ImpactKnowledge.Factor.ToString();
        }
        else
        {
            mContainer["KnowledgeBtn"]["Text"].Text.text = string.Empty;
            MaxKnowledgeLevelInput.text = string.Empty;
            MinKnowledgeLevelInput.text = string.Empty;
            KnowledgeFactorInput.text = string.Empty;
        }
    }

    /// <summary>
    /// Fills every skill-level widget from mMartialInfo and rebinds the per-skill handlers. It runs
    /// on selection and again from inside a type toggle handler, so every step must be safe to
    /// repeat. It needs mMartialInfo and mLanguageData to be set.
    /// </summary>
    public void UpdateMartialInfo()
    {
        mContainer["IDInputField"].InputField.text = mMartialInfo.ID;
        mForbidToggle.SetIsOnWithoutNotify(mMartialInfo.ForbidWrite);
        AvoidAutoEquipToggle.SetIsOnWithoutNotify(mMartialInfo.AvoidAutoEquip);
        mRandomPropertyToggle.SetIsOnWithoutNotify(mMartialInfo.HaveRandomProperty);
        AvailableToggle.SetIsOnWithoutNotify(!mMartialInfo.Unavailable);
        mContainer["CatalogInputField"].InputField.text = mMartialInfo.Catalog;
        mContainer["SkillNameBtn"]["Text"].Text.text = mLanguageData.GetText("Name");
        mContainer["SkillDescBtn"]["Text"].Text.text = mLanguageData.GetText("Desc");
        // If the index changes, the Feature handler fires and writes the same value back.
        mFeatureDropdown.value = mMartialInfo.Feature;
        UpdateKnowledgeRoot();

        // Each list rebuild reads mMartialInfo directly and replaces all of its rows.
        UpdatePrerequisiteList();
        UpdateAttackEffectList();
        UpdateDefenceEffectList();
        UpdateRequirementList();
        UpdateChokepointInfos();

        mContainer["GradeInputField"].InputField.text = mMartialInfo.Grade.ToString();
        // The handler is rebound every time this refresh runs. This assumes SetInputFieldOnEndEdit
        // replaces the old listener rather than adding another one.
        mContainer["GradeInputField"].SetInputFieldOnEndEdit((content) =>
        {
            if (mContainer["GradeInputField"].InputField.wasCanceled)
			{
                GameTempValue.CanCancel = false;
			}
            // Text that does not parse gives grade 0, and the field text is not rewritten.
            int.TryParse(content, out int grade);
            mMartialInfo.Grade = grade;

            // 写入等级后对武功重新排序
            var catalogNode = CatalogTree.SelectedNode.Parent;
            catalogNode.Nodes.Sort(CatalogTree.GetComparison());
        });

        UpdateBattleBuffText();
        UpdateBattleBuffDescText();

        // The conversion factor is shown with float formatting.
        mContainer["ConversionFactorInputField"].InputField.text = mMartialInfo.ConversionFactor.ToString();
        mContainer["ConversionFactorInputField"].SetInputFieldOnEndEdit((content) =>
        {
            if (mContainer["ConversionFactorInputField"].InputField.wasCanceled)
			{
                GameTempValue.CanCancel = false;
			}
            // Text that does not parse leaves ConversionFactor as it was. The field is not
            // rewritten.
            if (float.TryParse(content, out float conversionFactor))
            {
                mMartialInfo.ConversionFactor = conversionFactor;
            }
        });

        // Same count and order as the type toggles built in Init. Item i stands for type i.
        for (int i = 0; i < 8; ++i)
        {
            // Copied so each handler keeps its own type.
            int skillType = i;
            var item = mTypeItemList.GetItem(i);
            TransformContainer typeUI = mContainer[item];

            typeUI.Toggle.SetIsOnWithoutNotify(mMartialInfo.TypeList.Contains(i));
            // Turning a type on sets up its properties, move lists, tree roots and anims. Turning
            // it off removes them again.
            typeUI.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    // SetIsOnWithoutNotify above keeps the toggle in step with TypeList, so this
                    // runs only on a real change and the type is added once.
                    mMartialInfo.TypeList.Add(skillType);
                    MartialSkillTypeInfo martialSkillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(skillType);
                    // Turning a type on adds its properties with value 0 and keeps values that are
                    // already there.
                    foreach (MartialProperty property in martialSkillTypeInfo.IncludedProperties)
                    {
                        if (!mMartialInfo.Properties.ContainsKey(property.ToString()))
                        {
                            mMartialInfo.Properties[property.ToString()] = 0;
                        }
                    }

                    // Type 0 gets no normal moves. Every other type starts with one normal move in
                    // a new tree root.
                    if (skillType != 0)
                    {
                        // Assigning the list replaces any normal list this type had before.
                        mMartialInfo.NormalMovesListMap[skillType] = new List<int>();
                        EditorMoveRoot editorMoveRoot = new EditorMoveRoot()
                        {
                            SkillType = skillType,
                        };
                        // Convert gives the tree data for the new type root.
                        TreeViewData rootTreeViewData = editorMoveRoot.Convert();

                        TreeViewNode node = mNormalMovesTree.AddNode(rootTreeViewData);
                        // AddMoves creates the move in the model for this skill and returns it
                        // with its new ID.
                        MartialMoveInfo moveInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.AddMoves(mMartialInfo.ID, MartialMoveType.Normal);
                        EditorMoveData editorMove = new EditorMoveData()
                        {
                            SkillID = mMartialInfo.ID,
                            moveID = moveInfo.ID,
                        };
                        mNormalMovesTree.AddNode(editorMove.Convert(), node);

                        // The root is read back from the added node, and its SkillType keys the
                        // list.
                        editorMoveRoot = node.Data.mContent as EditorMoveRoot;
                        mMartialInfo.NormalMovesListMap[editorMoveRoot.SkillType].Add(moveInfo.ID);
                        moveInfo.SkillType = editorMoveRoot.SkillType;

                        MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(skillType);
                        // For attack types, the first normal move holds the cast and counter
                        // range. It starts at distance 1 with area type 0 and radius 0.
                        if (skillTypeInfo.IsAttackType)
                        {
                            moveInfo.MoveEffectType = MoveEffectType.Common;
                            moveInfo.SetProperty(MartialMoveProperty.CastAreaType, 0);
                            moveInfo.SetProperty(MartialMoveProperty.CastDistanceMin, 1);
                            moveInfo.SetProperty(MartialMoveProperty.CastDistanceMax, 1);
                            moveInfo.SetProperty(MartialMoveProperty.CounterDistanceMin, 1);
                            moveInfo.SetProperty(MartialMoveProperty.CounterDistanceMax, 1);
                            moveInfo.SetProperty(MartialMoveProperty.CastAreaRadius, 0);
                        }
                    }

                    // Attack types also get their common anim set.
                    if (martialSkillTypeInfo.IsAttackType)
                    {
                        mMartialInfo.InitCommonAnim(skillType);
                    }

                    // Active and passive roots start empty.
                    mMartialInfo.ActiveMovesListMap[skillType] = new List<int>();
                    EditorMoveRoot editorMoveRoot1 = new EditorMoveRoot()
                    {
                        SkillType = skillType,
                    };
                    TreeViewData rootTreeViewData1 = editorMoveRoot1.Convert();
                    mActiveMovesTree.AddNode(rootTreeViewData1);

                    mMartialInfo.PassiveMovesListMap[skillType] = new List<int>();
                    EditorMoveRoot editorMoveRoot2 = new EditorMoveRoot()
                    {
                        SkillType = skillType,
                    };
                    TreeViewData rootTreeViewData2 = editorMoveRoot2.Convert();
                    mPassiveMovesTree.AddNode(rootTreeViewData2);
                }
                else
                {
                    // The type leaves TypeList before the remaining types are used to rebuild
                    // Properties.
                    mMartialInfo.TypeList.Remove(skillType);
                    // Turning a type off rebuilds Properties from the types that remain.
                    // Properties only the removed type used are dropped, and shared ones keep
                    // their values.
                    var properties = DictionaryPool<string, int>.Get();
                    foreach (var type in mMartialInfo.TypeList)
                    {
                        var skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
                        foreach (var property in skillTypeInfo.IncludedProperties)
                        {
                            // TryGetValue gives 0 for a property the skill did not have yet.
                            mMartialInfo.Properties.TryGetValue(property.ToString(), out int propertyValue);
                            properties[property.ToString()] = propertyValue;
                        }
                    }
                    // Worked example: type A has properties x and y, type B has y and z, and B is
                    // removed. x and y keep their values and z is dropped.
                    mMartialInfo.Properties.Clear();
                    foreach (var kv in properties)
                    {
                        mMartialInfo.Properties[kv.Key] = kv.Value;
                    }
                    // The pooled dictionary goes back after its entries have been copied.
                    DictionaryPool<string, int>.Recycle(properties);
                    // The move data and language entries of all three move kinds for this type are
                    // deleted, together with their tree roots.
                    if (mMartialInfo.NormalMovesListMap.TryGetValue(skillType, out List<int> moveList))
                    {
                        foreach (int moveID in moveList)
                        {
                            // Each move's texts are removed from the language data by move id, and
                            // then the move data is removed.
                            mMartialInfo.GetLanguageData().RemoveChild(moveID.ToString());
                            mMartialInfo.MovesInfoMap.Remove(moveID);
                        }
                        mMartialInfo.NormalMovesListMap.Remove(skillType);
                    }
                    // ListPool.Block supplies a pooled list that is used only inside this block.
                    using (ListPool<TreeViewNode>.Block(out var nodeList))
                    {
                        mNormalMovesTree.GetChildNodes(nodeList);
                        foreach (var treeViewData in nodeList)
                        {
                            // Top-level nodes are assumed to be EditorMoveRoot. Only the first
                            // root with the matching type is removed.
                            if ((treeViewData.Data.mContent as EditorMoveRoot).SkillType == skillType)
                            {
                                mNormalMovesTree.RemoveNode(treeViewData);
                                break;
                            }
                        }
                    }
                    if (mMartialInfo.ActiveMovesListMap.TryGetValue(skillType, out moveList))
                    {
                        foreach (int moveID in moveList)
                        {
                            mMartialInfo.GetLanguageData().RemoveChild(moveID.ToString());
                            mMartialInfo.MovesInfoMap.Remove(moveID);
                        }
                        mMartialInfo.ActiveMovesListMap.Remove(skillType);
                    }
                    using (ListPool<TreeViewNode>.Block(out var nodeList))
                    {
                        mActiveMovesTree.GetChildNodes(nodeList);
                        foreach (var treeViewData in nodeList)
                        {
                            if ((treeViewData.Data.mContent as EditorMoveRoot).SkillType == skillType)
                            {
                                mActiveMovesTree.RemoveNode(treeViewData);
                                break;
                            }
                        }
                    }
                    if (mMartialInfo.PassiveMovesListMap.TryGetValue(skillType, out moveList))
                    {
                        foreach (int moveID in moveList)
                        {
                            mMartialInfo.GetLanguageData().RemoveChild(moveID.ToString());
                            mMartialInfo.MovesInfoMap.Remove(moveID);
                        }
                        mMartialInfo.PassiveMovesListMap.Remove(skillType);
                    }
                    using (ListPool<TreeViewNode>.Block(out var nodeList))
                    {
                        mPassiveMovesTree.GetChildNodes(nodeList);
                        foreach (var treeViewData in nodeList)
                        {
                            if ((treeViewData.Data.mContent as EditorMoveRoot).SkillType == skillType)
                            {
                                mPassiveMovesTree.RemoveNode(treeViewData);
                                break;
                            }
                        }
                    }
                    // The move section may still show a deleted move, so it is hidden.
                    mContainer["MovesInfoRoot"].SetActive(false);
                    mContainer["OtherRoot"].SetActive(false);
                }

                // The whole skill view is refreshed again, so this rebinds every type toggle while
                // its own handler is still running.
                UpdateMartialInfo();

                // Checks again whether any attack type remains, the same way as the selection
                // handler.
                bool active = false;
                foreach (int type in mMartialInfo.TypeList)
                {
                    var skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
                    if (skillTypeInfo.IsAttackType)
                    {
                        active = true;
                        break;
                    }
                }
                mContainer["AnimRoot"].Active = active;
            });
        }

        // Switch-off is allowed for a moment so that all toggles can be rebuilt off. Then the
        // first attack type is turned on, which sets SelectedAnimSkillType, and switch-off is
        // forbidden again.
        mContainer[AnimSkillTypeToggleList.transform].ToggleGroup.allowSwitchOff = true;
        // Clear(true) removes the old rows before the skill's attack types are listed again.
        AnimSkillTypeToggleList.Clear(true);
        foreach (int type in mMartialInfo.TypeList)
        {
            var skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
            if (!skillTypeInfo.IsAttackType)
            {
                continue;
            }
            // Copied so each handler keeps its own type.
            int subType = type;
            var container = mContainer[AnimSkillTypeToggleList.InstantiateItem()];
            container["Label"].TextMeshProUGUI.text = skillTypeInfo.GetName();
            // The handler does not check isOn. It sets the selected type and refreshes the anim
            // ids whenever this toggle changes.
            container.SetToggleOnValueChanged((isOn) =>
            {
                SelectedAnimSkillType = subType;
                UpdateCommonAnimList();
            });
            // Every new toggle starts off, so turning one on below always counts as a change.
            container.Toggle.SetIsOnWithoutNotify(false);
        }
        if (AnimSkillTypeToggleList.Count > 0)
        {
            var item = mContainer[AnimSkillTypeToggleList.GetItem(0)];
            // Setting isOn with notify runs the handler, which picks the first attack type and
            // fills the anim ids. With no attack type nothing is turned on, and
            // SelectedAnimSkillType keeps its last value.
            item.Toggle.isOn = true;
        }
        mContainer[AnimSkillTypeToggleList.transform].ToggleGroup.allowSwitchOff = false;

        // Property rows are rebuilt from scratch for the current types.
        mMartialPropertiesItemList.Clear(true);
        // Collects the key of every property of the skill's types into a pooled set.
        using (HashSetPool<string>.Block(out var keySet))
        {
            foreach (int type in mMartialInfo.TypeList)
            {
                var skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
                foreach (MartialProperty property in skillTypeInfo.IncludedProperties)
                {
                    string key = property.FastToString((int)property);
                    keySet.Add(key);
                }
            }
            // Properties show in MartialPropertySortID order. Only keys that belong to the skill's
            // current types are listed.
            for (MartialPropertySortID id = MartialPropertySortID.DefFactor; id <= MartialPropertySortID.ForceResistanceFactor; id++)
            {
                // Keys come from MartialProperty names but are looked up by MartialPropertySortID
                // names, so the two enums need matching names for a row to show.
                string key = id.FastToString((int)id);
                if (!keySet.Contains(key))
                {
                    continue;
                }
                UnityEngine.Transform item = mMartialPropertiesItemList.InstantiateItem();
                var container = mContainer[item];
                // The label is the property's display name from MartialSkillModel.
                container["LabelText"].Text.text = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetMartialPropertyName(key);

                // A missing key is written as 0, so every listed property ends up in the saved
                // data.
                if (!mMartialInfo.Properties.TryGetValue(key, out int value))
                {
                    value = 0;
                    mMartialInfo.Properties[key] = 0;
                }
                container["ValueInputField"].InputField.text = value.ToString();
                // Each field's handler captures its own key and container.
                container["ValueInputField"].SetInputFieldOnEndEdit((content) =>
                {
                    if (container["ValueInputField"].InputField.wasCanceled)
			        {
                        GameTempValue.CanCancel = false;
			        }
                    // An empty or negative value becomes 0. int.Parse throws on text that is not a
                    // number, and the field's content type must prevent that.
                    if (content.Length == 0 || int.Parse(content) < 0)
                    {
                        container["ValueInputField"].InputField.text = "0";
                    }
                    // The stored value is read back from the field. Worked example: typing -5 sets
                    // the field to 0, so 0 is stored.
                    mMartialInfo.Properties[key] = int.Parse(container["ValueInputField"].InputField.text);
                });
            }
        }

        {
            // Toggle i matches flag bit 2^i. This relies on the enum values being 1, 2, 4 and so
            // on, in declaration order.
            int flag = 1;
            // Worked example: toggle 2 checks flag 4.
            for (int i = 0; i < GenderFlagList.Count; ++i)
            {
                TransformContainer flagContainer = mContainer[GenderFlagList.GetItem(i)];
                // Setting isOn fires the change handlers, which write the same bit back. That
                // leaves the flags unchanged.
                flagContainer.Toggle.isOn = mMartialInfo.GenderFlag.HasFlag((GenderRequirement)flag);
                flag *= 2;
            }
        }

        {
            // Same bit walk as for gender, but for NatureFlag.
            int flag = 1;
            for (int i = 0; i < NatureFlagList.Count; ++i)
            {
                TransformContainer flagContainer = mContainer[NatureFlagList.GetItem(i)];
                flagContainer.Toggle.isOn = mMartialInfo.NatureFlag.HasFlag((NatureRequirement)flag);
                flag *= 2;
            }
        }
    }

    /// <summary>
    /// Writes the anim id of each anim row for SelectedAnimSkillType. The row index is the
    /// AvatarAnimType value.
    /// </summary>
    void UpdateCommonAnimList()
    {
        for (AvatarAnimType type = AvatarAnimType.Idle; type <= AvatarAnimType.Hurt_Down; ++type)
        {
            int index = (int)type;
            UnityEngine.Transform animItem = mAnimItemList.GetItem(index);
            TransformContainer animUI = mContainer[animItem];
            // The id is read from the skill for the selected skill type and this row's anim type.
            int animID = mMartialInfo.GetAnimID(SelectedAnimSkillType, type);
            animUI["AnimIDText"].Text.text = animID.ToString();
        }
    }

    /// <summary>
    /// Rebuilds one row per prerequisite type that applies to skills. Each row is marked as set or
    /// not set.
    /// </summary>
    void UpdatePrerequisiteList()
    {
        mPrerequisiteItemList.Clear(true);
        for (PrerequisiteType type = PrerequisiteType.MartialLimit; type <= PrerequisiteType.KnowledgeLevel; type++)
        {
            // Each type's custom flag says which kinds of item it applies to.
            string flag = type.GetCustomFlag();
            // Only prerequisite types flagged "martial" or "all" apply to skills.
            if (flag == "martial" || flag == "all")
            {
                // Copies used by the handlers of this row.
                var prerequisiteType = type;
                string key = type.ToString();
                TransformContainer preUI = mContainer[mPrerequisiteItemList.InstantiateItem()];
                preUI["Type"].Text.text = type.ToChinese();
                preUI["Type"].ToolTip.Init(PanelEnum.ToolTip, type.GetCustomTooltip());
                // Stays null for a type that is not set, and the editor gets that null as its
                // starting value.
                SkillPrerequisite martialPrerequisite = null;
                if (mMartialInfo.PrerequisiteMap != null && mMartialInfo.PrerequisiteMap.TryGetValue(key, out martialPrerequisite))
                {
                    preUI["Name"].Text.text = "已设置";
                }
                else
                {
                    preUI["Name"].Text.text = "未设置";
                }

                // RemovePrerequisite takes the type name used as the map key.
                preUI["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mMartialInfo.RemovePrerequisite(key);
                    UpdatePrerequisiteList();
                });

                // Opens the prerequisite editor. Its result is stored under the type's key, or the
                // entry is removed when the result is empty.
                preUI["Button"].SetButtonOnClick(() =>
                {
                    System.Action<SkillPrerequisite> doAfter = (prerequisite) =>
                    {
                        // An empty prerequisite from the editor removes the entry instead of
                        // storing it.
                        if (prerequisite.DataMap.Count > 0)
                        {
                            // The map is created only when the first prerequisite is stored.
                            if (mMartialInfo.PrerequisiteMap == null)
                            {
                                mMartialInfo.PrerequisiteMap = new Dictionary<string, SkillPrerequisite>();
                            }

                            mMartialInfo.PrerequisiteMap[key] = prerequisite;
                        }
                        else
                        {
                            mMartialInfo.RemovePrerequisite(key);
                        }

                        UpdatePrerequisiteList();
                    };

                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorPrerequisite, prerequisiteType, martialPrerequisite, doAfter);
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds the requirement rows. Each label joins the property name, the compare text and the
    /// value.
    /// </summary>
    void UpdateRequirementList()
    {
        RequirementList.Clear(true);
        if (mMartialInfo.PropertyRequirements != null)
        {
            for (int i = 0; i < mMartialInfo.PropertyRequirements.Count; i++)
            {
                // Copied so the remove handler keeps this row's index.
                int index = i;
                PropertyRequirement requirement = mMartialInfo.PropertyRequirements[i];
                var item = mContainer[RequirementList.InstantiateItem()];
                string propertyName = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyName(requirement.PropertyType);
                item["Name"].Text.text = propertyName + ((CompareType)requirement.CompareType).GetString() + requirement.Value;
                item["Button"].SetButtonOnClick(() =>
                {
                    System.Action<CharacterPropertyType, int, int> callback = (propertyType, compareType, value) =>
                    {
                        // The callback writes into the requirement object captured for this row
                        // and then rebuilds the rows.
                        requirement.PropertyType = propertyType;
                        requirement.CompareType = compareType;
                        requirement.Value = value;
                        UpdateRequirementList();
                    };
                    // The editor gets the property type as an int, the compare type, the value and
                    // the callback.
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorPropertyRequirement, (int)requirement.PropertyType, requirement.CompareType, requirement.Value, callback);
                });

                // Removes by the row's index. The rebuild then gives every remaining row a fresh
                // index.
                item["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mMartialInfo.PropertyRequirements.RemoveAt(index);
                    if (mMartialInfo.PropertyRequirements.Count == 0)
                    {
                        // An empty list is stored as null, the same way as a skill that never had
                        // requirements.
                        mMartialInfo.PropertyRequirements = null;
                    }
                    UpdateRequirementList();
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds the bottleneck rows. Each has a level field, a remove button and its own
    /// requirement list.
    /// </summary>
    void UpdateChokepointInfos()
    {
        mChokepointItemList.Clear(true);
        if (mMartialInfo.ChokepointInfos != null)
        {
            for (int i = 0; i < mMartialInfo.ChokepointInfos.Count; i++)
            {
                int chokeIndex = i;
                MartialChokepointInfo chokepointInfo = mMartialInfo.ChokepointInfos[i];
                var chokeUI = mContainer[mChokepointItemList.InstantiateItem()];

                // The level field shows the bottleneck's MaxLevel.
                chokeUI["LevelInputField"].InputField.text = chokepointInfo.MaxLevel.ToString();
                chokeUI["LevelInputField"].SetInputFieldOnEndEdit((content) =>
                {
                    if (chokeUI["LevelInputField"].InputField.wasCanceled)
			        {
                        GameTempValue.CanCancel = false;
			        }
                    int.TryParse(content, out int level);
                    // Worked example: 700 becomes 500, and -3 becomes 0.
                    level = Mathf.Clamp(level, 0, 500);
                    chokepointInfo.MaxLevel = level;
                    // SetTextWithoutNotify writes the clamped value without running end-edit
                    // again.
                    chokeUI["LevelInputField"].InputField.SetTextWithoutNotify(level.ToString());
                });

                // Removing the last bottleneck stores null, as for the skill's requirement list.
                chokeUI["RemoveChokeBtn"].SetButtonOnClick(() =>
                {
                    mMartialInfo.ChokepointInfos.RemoveAt(chokeIndex);
                    if (mMartialInfo.ChokepointInfos.Count == 0)
                    {
                        mMartialInfo.ChokepointInfos = null;
                    }
                    UpdateChokepointInfos();
                });

                // Each bottleneck row carries its own nested ItemList, initialised on every
                // rebuild before rows are added.
                ItemList chokeRequirementList = chokeUI["ChokeRequirementList"].ItemList;
                chokeRequirementList.Init();
                if (chokepointInfo.PropertyRequirements != null)
                {
                    for (int j = 0; j < chokepointInfo.PropertyRequirements.Count; j++)
                    {
                        int index = j;
                        var requirement = chokepointInfo.PropertyRequirements[j];

                        var item = mContainer[chokeRequirementList.InstantiateItem()];
                        string propertyName = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyName(requirement.PropertyType);
                        item["Name"].Text.text = propertyName + ((CompareType)requirement.CompareType).GetString() + requirement.Value;
                        // Opens the requirement editor on this row's values. The result replaces
                        // the entry at the same index.
                        item["Button"].SetButtonOnClick(() =>
                        {
                            System.Action<CharacterPropertyType, int, int> callback = (propertyType, compareType, value) =>
                            {
                                // The requirement is replaced by a new object at the same index,
                                // so its order stays the same.
                                chokepointInfo.PropertyRequirements.RemoveAt(index);
                                chokepointInfo.PropertyRequirements.Insert(index, new PropertyRequirement(propertyType, compareType, value));
                                UpdateChokepointInfos();
                            };
                            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorPropertyRequirement, (int)requirement.PropertyType, requirement.CompareType, requirement.Value, callback);
                        });

                        // Removing the last requirement of a bottleneck stores null.
                        item["RemoveBtn"].SetButtonOnClick(() =>
                        {
                            chokepointInfo.PropertyRequirements.RemoveAt(index);
                            if (chokepointInfo.PropertyRequirements.Count == 0)
                            {
                                chokepointInfo.PropertyRequirements = null;
                            }
                            UpdateChokepointInfos();
                        });
                    }
                }
                // Bottleneck labels count from 1, so index 0 shows as 1.
                chokeUI["ChokeText"].Text.text = "瓶颈" + (chokeIndex + 1);
                // Adds a requirement to this bottleneck with the same default as the skill-level
                // list.
                chokeUI["AddChokeRequirementBtn"].SetButtonOnClick(() =>
                {
                    if (chokepointInfo.PropertyRequirements == null)
                    {
                        chokepointInfo.PropertyRequirements = new List<PropertyRequirement>();
                    }
                    chokepointInfo.PropertyRequirements.Add(new PropertyRequirement(CharacterPropertyType.LvLi, 3, 0));
                    UpdateChokepointInfos();
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds the attack effect rows, each with edit, remove and position controls.
    /// </summary>
    void UpdateAttackEffectList()
    {
        mAttackEffectItemList.Clear(true);
        if (mMartialInfo.AttackEffectList != null)
        {
            for (int i = 0; i < mMartialInfo.AttackEffectList.Count; i++)
            {
                // Copied so the handlers keep this row's index.
                int idx = i;
                AttackEffect attackEffect = mMartialInfo.AttackEffectList[i];
                UnityEngine.Transform item = mAttackEffectItemList.InstantiateItem();
                TransformContainer preUI = mContainer[item];
                preUI["Name"].Text.text = attackEffect.Name;
                // Opens the attack effect editor on the entry at this row's index. The result
                // replaces that entry.
                preUI["Button"].SetButtonOnClick(() =>
                {
                    System.Action<AttackEffect> doAfter = (newAttackEffect) =>
                    {
                        mMartialInfo.AttackEffectList[idx] = newAttackEffect;
                        UpdateAttackEffectList();
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorAttackEffect, panelEnum, mMartialInfo.AttackEffectList[idx], doAfter);
                });

                // RemoveAttackEffect takes the row's index, and the rows are then rebuilt.
                preUI["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mMartialInfo.RemoveAttackEffect(idx);
                    UpdateAttackEffectList();
                });

                // The position field starts with the row's own index.
                preUI["InputField"].InputField.text = idx.ToString();
                preUI["InputField"].SetInputFieldOnEndEdit((value) =>
                {
                    int newIdx;
                    int.TryParse(value, out newIdx);
                    // The reorder target is clamped to 0..Count-1. Worked example: with 3 effects,
                    // an input of 9 becomes 2.
                    newIdx = Mathf.Clamp(newIdx, 0, mMartialInfo.AttackEffectList.Count - 1);
                    preUI["InputField"].InputField.text = newIdx.ToString();
                    if (newIdx == idx)
                    {
                        return;
                    }
                    // Worked example: [a, b, c] and row 0 moved to 2. Removing gives [b, c], and
                    // inserting at 2 gives [b, c, a].
                    AttackEffect attackEffect1 = mMartialInfo.AttackEffectList[idx];
                    mMartialInfo.AttackEffectList.RemoveAt(idx);
                    mMartialInfo.AttackEffectList.Insert(newIdx, attackEffect1);
                    UpdateAttackEffectList();
                });
            }
        }
    }

    /// <summary>
    /// Same layout as UpdateAttackEffectList, for DefenceEffectList.
    /// </summary>
    void UpdateDefenceEffectList()
    {
        mDefenceEffectList.Clear(true);
        if (mMartialInfo.DefenceEffectList != null)
        {
            for (int i = 0; i < mMartialInfo.DefenceEffectList.Count; i++)
            {
                int idx = i;
                DefenceEffect defenceEffect = mMartialInfo.DefenceEffectList[i];
                UnityEngine.Transform item = mDefenceEffectList.InstantiateItem();
                TransformContainer preUI = mContainer[item];
                preUI["Name"].Text.text = defenceEffect.Name;
                preUI["Button"].SetButtonOnClick(() =>
                {
                    System.Action<DefenceEffect> doAfter = (newDefenceEffect) =>
                    {
                        mMartialInfo.DefenceEffectList[idx] = newDefenceEffect;
                        UpdateDefenceEffectList();
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorDefenceEffect, panelEnum, mMartialInfo.DefenceEffectList[idx], doAfter);
                });

                preUI["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mMartialInfo.RemoveDefenceEffect(idx);
                    UpdateDefenceEffectList();
                });

                preUI["InputField"].InputField.text = idx.ToString();
                preUI["InputField"].SetInputFieldOnEndEdit((value) =>
                {
                    int newIdx;
                    int.TryParse(value, out newIdx);
                    // Clamped like the attack effects. With 2 entries, -1 becomes 0.
                    newIdx = Mathf.Clamp(newIdx, 0, mMartialInfo.DefenceEffectList.Count - 1);
                    preUI["InputField"].InputField.text = newIdx.ToString();
                    if (newIdx == idx)
                    {
                        return;
                    }
                    DefenceEffect defenceEffect1 = mMartialInfo.DefenceEffectList[idx];
                    mMartialInfo.DefenceEffectList.RemoveAt(idx);
                    mMartialInfo.DefenceEffectList.Insert(newIdx, defenceEffect1);
                    UpdateDefenceEffectList();
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds all three move trees from the skill's per-type move lists, in TypeList order. A
    /// type with no entry in a map gets no root in that tree. Type 0, which the type toggle gives
    /// no normal list, has no normal root.
    /// </summary>
    public void ShowMovesList()
    {
        // Three pooled lists collect the root data for each tree.
        var normalTreeviewData = ListPool<TreeViewData>.Get();
        var activeTreeviewData = ListPool<TreeViewData>.Get();
        var passiveTreeviewData = ListPool<TreeViewData>.Get();

        foreach (int type in mMartialInfo.TypeList)
        {
            if (mMartialInfo.NormalMovesListMap.TryGetValue(type, out var moveList))
            {
                var martialTypeRoot = new EditorMoveRoot()
                {
                    SkillType = type,
                };

                TreeViewData rootTreeViewData = martialTypeRoot.Convert();
                foreach (int id in moveList)
                {
                    var moveData = new EditorMoveData()
                    {
                        SkillID = mMartialInfo.ID,
                        moveID = id,
                    };
                    // SetParent puts the move node under its type root in the tree data.
                    moveData.Convert().SetParent(rootTreeViewData);
                }
                normalTreeviewData.Add(rootTreeViewData);
            }

            if (mMartialInfo.ActiveMovesListMap.TryGetValue(type, out moveList))
            {
                var martialTypeRoot = new EditorMoveRoot()
                {
                    SkillType = type,
                };

                TreeViewData rootTreeViewData = martialTypeRoot.Convert();
                foreach (int id in moveList)
                {
                    var moveData = new EditorMoveData()
                    {
                        SkillID = mMartialInfo.ID,
                        moveID = id,
                    };
                    moveData.Convert().SetParent(rootTreeViewData);
                }
                activeTreeviewData.Add(rootTreeViewData);
            }

            if (mMartialInfo.PassiveMovesListMap.TryGetValue(type, out moveList))
            {
                var martialTypeRoot = new EditorMoveRoot()
                {
                    SkillType = type,
                };

                TreeViewData rootTreeViewData = martialTypeRoot.Convert();
                foreach (int id in moveList)
                {
                    var moveData = new EditorMoveData()
                    {
                        SkillID = mMartialInfo.ID,
                        moveID = id,
                    };
                    moveData.Convert().SetParent(rootTreeViewData);
                }
                passiveTreeviewData.Add(rootTreeViewData);
            }
        }

        // Each tree is reset before its new data is shown.
        mNormalMovesTree.ResetTree();
        mNormalMovesTree.Show(normalTreeviewData);
        mActiveMovesTree.ResetTree();
        // Unlike the normal tree, the active and passive trees are shown with the second argument
        // false.
        mActiveMovesTree.Show(activeTreeviewData, false);
        mPassiveMovesTree.ResetTree();
        mPassiveMovesTree.Show(passiveTreeviewData, false);

        // The pooled lists go back after each Show call has run.
        ListPool<TreeViewData>.Recycle(normalTreeviewData);
        ListPool<TreeViewData>.Recycle(activeTreeviewData);
        ListPool<TreeViewData>.Recycle(passiveTreeviewData);
    }

    /// <summary>
    /// After a save, move ids in the lists may differ from the tree nodes. This rewrites node ids
    /// by position, and a selected node that changed is invoked again to refresh the detail view.
    /// It assumes the children match the lists one to one.
    /// </summary>
    void UpdateMoveList()
    {
        // Walks the normal tree root by root. Child i of a root is matched to entry i of that
        // type's list.
        using (ListPool<TreeViewNode>.Block(out var nodeList))
        {
            mNormalMovesTree.GetChildNodes(nodeList);
            foreach (var node in nodeList)
            {
                var content = node.Data.mContent as EditorMoveRoot;
                if (mMartialInfo.NormalMovesListMap.TryGetValue(content.SkillType, out List<int> moveList))
                {
                    for (int i = 0; i < moveList.Count; ++i)
                    {
                        int moveID = moveList[i];
                        // Worked example: the list is [10, 12] and the nodes show [10, 11]. Node 1
                        // becomes 12 and its text is refreshed.
                        var subContent = node.Data.mChildren[i].mContent as EditorMoveData;
                        subContent.SkillID = mMartialInfo.ID;
                        if (subContent.moveID != moveID)
                        {
                            subContent.moveID = moveID;
                            TreeViewNode child = mNormalMovesTree.GetChildNode(node.transform, i);
                            child.UpdateText();
                            // Invoking the handler again for the selected node reloads the move
                            // section with the new id.
                            if (child.mContentToggle.isOn)
                            {
                                child.mContentToggle.onValueChanged.Invoke(true);
                            }
                        }
                    }
                }
            }
        }

        // Same matching for the active tree and ActiveMovesListMap.
        using (ListPool<TreeViewNode>.Block(out var nodeList))
        {
            mActiveMovesTree.GetChildNodes(nodeList);
            foreach (var node in nodeList)
            {
                var content = node.Data.mContent as EditorMoveRoot;
                if (mMartialInfo.ActiveMovesListMap.TryGetValue(content.SkillType, out List<int> moveList))
                {
                    for (int i = 0; i < moveList.Count; ++i)
                    {
                        int moveID = moveList[i];
                        var subContent = node.Data.mChildren[i].mContent as EditorMoveData;
                        subContent.SkillID = mMartialInfo.ID;
                        if (subContent.moveID != moveID)
                        {
                            subContent.moveID = moveID;
                            TreeViewNode child = mActiveMovesTree.GetChildNode(node.transform, i);
                            child.UpdateText();
                            if (child.mContentToggle.isOn)
                            {
                                child.mContentToggle.onValueChanged.Invoke(true);
                            }
                        }
                    }
                }
            }
        }

        // Same matching for the passive tree and PassiveMovesListMap.
        using (ListPool<TreeViewNode>.Block(out var nodeList))
        {
            mPassiveMovesTree.GetChildNodes(nodeList);
            foreach (var node in nodeList)
            {
                var content = node.Data.mContent as EditorMoveRoot;
                if (mMartialInfo.PassiveMovesListMap.TryGetValue(content.SkillType, out List<int> moveList))
                {
                    for (int i = 0; i < moveList.Count; ++i)
                    {
                        int moveID = moveList[i];
                        var subContent = node.Data.mChildren[i].mContent as EditorMoveData;
                        subContent.SkillID = mMartialInfo.ID;
                        if (subContent.moveID != moveID)
                        {
                            subContent.moveID = moveID;
                            TreeViewNode child = mPassiveMovesTree.GetChildNode(node.transform, i);
                            child.UpdateText();
                            if (child.mContentToggle.isOn)
                            {
                                child.mContentToggle.onValueChanged.Invoke(true);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a normal move under the selected root, or under the selected move's root. It does
    /// nothing when nothing is selected.
    /// </summary>
    void OnAddNormalMovesBtn()
    {
        var selectedNode = mNormalMovesTree.GetSelectedNode();
        if (selectedNode != null)
        {
            // The move is created in the model before its node and list entry exist.
            MartialMoveInfo moveInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.AddMoves(mMartialInfo.ID, MartialMoveType.Normal);
            EditorMoveData newNodeData = new EditorMoveData()
            {
                SkillID = mMartialInfo.ID,
                moveID = moveInfo.ID,
            };

            EditorMoveRoot rootData;
            // With a type root selected, the move goes under that root. With a move selected, it
            // goes under that move's parent.
            if (selectedNode.Parent == null)
            {
                mNormalMovesTree.AddNode(newNodeData.Convert(), selectedNode);
                rootData = selectedNode.Data.mContent as EditorMoveRoot;
            }
            else
            {
                mNormalMovesTree.AddNode(newNodeData.Convert(), selectedNode.Parent);
                rootData = selectedNode.Parent.Data.mContent as EditorMoveRoot;
            }

            // The list is indexed by the root's type, so that root must have a normal list.
            mMartialInfo.NormalMovesListMap[rootData.SkillType].Add(moveInfo.ID);
            // Only the first normal move of an attack type gets the default cast and counter
            // range.
            if (mMartialInfo.NormalMovesListMap[rootData.SkillType].Count == 1)
            {
                MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(rootData.SkillType);
                if (skillTypeInfo.IsAttackType)
                {
                    moveInfo.SetProperty(MartialMoveProperty.CastAreaType, 0);
                    moveInfo.SetProperty(MartialMoveProperty.CastDistanceMin, 1);
                    moveInfo.SetProperty(MartialMoveProperty.CastDistanceMax, 1);
                    moveInfo.SetProperty(MartialMoveProperty.CounterDistanceMin, 1);
                    moveInfo.SetProperty(MartialMoveProperty.CounterDistanceMax, 1);
                    moveInfo.SetProperty(MartialMoveProperty.CastAreaRadius, 0);
                }
            }
            // SkillType is set for every new normal move, whether or not it got range defaults.
            moveInfo.SkillType = rootData.SkillType;
        }
    }

    /// <summary>
    /// Removes the selected normal move from the list, the move map, the language data and the
    /// tree, in that order.
    /// </summary>
    void OnRemoveNormalMovesBtn()
    {
        var selectedNode = mNormalMovesTree.GetSelectedNode();
        // A node is removed only when its data carries the Remove attribute.
        if (selectedNode != null && selectedNode.Data.CheckAttributes(TreeViewAttributes.Remove))
        {
            var rootData = selectedNode.Data.mParent.mContent as EditorMoveRoot;
            var nodeData = selectedNode.Data.mContent as EditorMoveData;
            // Language data comes from the skill named in the node, which is set to this skill's
            // ID.
            var moveSkill = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(nodeData.SkillID);
            LanguageData movesLanguageData = moveSkill.GetLanguageData();
            var moveInfo = mMartialInfo.GetMoveInfo(nodeData.moveID);
            // The index is read before the removal so the first-move case can be told apart.
            int index = mMartialInfo.NormalMovesListMap[rootData.SkillType].IndexOf(nodeData.moveID);
            mMartialInfo.NormalMovesListMap[rootData.SkillType].Remove(nodeData.moveID);
            // When the first normal move of an attack type is removed, its range settings move to
            // the new first move, so the type keeps its range.
            if (moveInfo != null && index == 0 && mMartialInfo.NormalMovesListMap[rootData.SkillType].Count > 0)
            {
                MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(rootData.SkillType);
                if (skillTypeInfo.IsAttackType)
                {
                    // Worked example: list [3, 4, 5] and 3 removed. Index was 0 and [4, 5] remain,
                    // so move 4 gets 3's range values.
                    var targetMoveInfo = mMartialInfo.GetMoveInfo(mMartialInfo.NormalMovesListMap[rootData.SkillType][0]);
                    if (targetMoveInfo != null)
                    {
                        targetMoveInfo.SetProperty(MartialMoveProperty.CastAreaType, moveInfo.GetProperty(MartialMoveProperty.CastAreaType));
                        targetMoveInfo.SetProperty(MartialMoveProperty.CastDistanceMin, moveInfo.GetProperty(MartialMoveProperty.CastDistanceMin));
                        targetMoveInfo.SetProperty(MartialMoveProperty.CastDistanceMax, moveInfo.GetProperty(MartialMoveProperty.CastDistanceMax));
                        targetMoveInfo.SetProperty(MartialMoveProperty.CounterDistanceMin, moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMin));
                        targetMoveInfo.SetProperty(MartialMoveProperty.CounterDistanceMax, moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMax));
                        targetMoveInfo.SetProperty(MartialMoveProperty.CastAreaRadius, moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius));
                    }
                }
            }
            mMartialInfo.MovesInfoMap.Remove(nodeData.moveID);
            movesLanguageData.RemoveChild(nodeData.moveID.ToString());
            mNormalMovesTree.RemoveNode(selectedNode);
        }
    }

    /// <summary>
    /// Adds an active move under the selected root, or under the selected move's root, then updates
    /// the list and sets the move's SkillType.
    /// </summary>
    void OnAddActiveMovesBtn()
    {
        var selectedNode = mActiveMovesTree.GetSelectedNode();
        if (selectedNode != null)
        {
            MartialMoveInfo moveInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.AddMoves(mMartialInfo.ID, MartialMoveType.Active);
            EditorMoveData newNodeData = new EditorMoveData()
            {
                SkillID = mMartialInfo.ID,
                moveID = moveInfo.ID,
            };
            if (selectedNode.Parent == null)
            {
                var rootData = selectedNode.Data.mContent as EditorMoveRoot;
                mMartialInfo.ActiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                moveInfo.SkillType = rootData.SkillType;
                mActiveMovesTree.AddNode(newNodeData.Convert(), selectedNode);
            }
            else
            {
                var rootData = selectedNode.Parent.Data.mContent as EditorMoveRoot;
                mMartialInfo.ActiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                moveInfo.SkillType = rootData.SkillType;
                mActiveMovesTree.AddNode(newNodeData.Convert(), selectedNode.Parent);
            }
        }
    }

    /// <summary>
    /// Removes the selected active move. The move is looked up in MartialSkillModel by skill id and
    /// move id.
    /// </summary>
    void OnRemoveActiveMovesBtn()
    {
        var selectedNode = mActiveMovesTree.GetSelectedNode();
        if (selectedNode != null && selectedNode.Data.CheckAttributes(TreeViewAttributes.Remove))
        {
            var nodeData = selectedNode.Data.mContent as EditorMoveData;
            var moveInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetMoves(nodeData.SkillID, nodeData.moveID);
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(nodeData.SkillID);
            LanguageData movesLanguageData = skillInfo.GetLanguageData();
            // The list is updated only when the parent node is a type root.
            if (selectedNode.Data.mParent.mContent is EditorMoveRoot martialTypeRoot)
            {
                mMartialInfo.ActiveMovesListMap[martialTypeRoot.SkillType].Remove(nodeData.moveID);
            }
            mMartialInfo.MovesInfoMap.Remove(moveInfo.ID);
            movesLanguageData.RemoveChild(moveInfo.ID.ToString());
            mActiveMovesTree.RemoveNode(selectedNode);
        }
    }

    /// <summary>
    /// Adds the single passive move a type may hold. The limit is checked before AddMoves, so no
    /// move is created when it is reached.
    /// </summary>
    void OnAddPassiveMovesBtn()
    {
        var selectedNode = mPassiveMovesTree.GetSelectedNode();
        if (selectedNode != null)
        {
            if (selectedNode.Parent == null)
            {
                EditorMoveRoot rootData = selectedNode.Data.mContent as EditorMoveRoot;
                // Each type can have at most one passive move. A second add does nothing and shows
                // no message.
                if (mMartialInfo.PassiveMovesListMap[rootData.SkillType].Count > 0)
                {
                    return;
                }
            }
            else
            {
                EditorMoveRoot rootData = selectedNode.Parent.Data.mContent as EditorMoveRoot;
                if (mMartialInfo.PassiveMovesListMap[rootData.SkillType].Count > 0)
                {
                    return;
                }
            }

            MartialMoveInfo moveInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.AddMoves(mMartialInfo.ID, MartialMoveType.Passive);
            EditorMoveData newNodeData = new EditorMoveData()
            {
                SkillID = mMartialInfo.ID,
                moveID = moveInfo.ID,
            };
            if (selectedNode.Parent == null)
            {
                mPassiveMovesTree.AddNode(newNodeData.Convert(), selectedNode);
                EditorMoveRoot rootData = selectedNode.Data.mContent as EditorMoveRoot;
                mMartialInfo.PassiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                moveInfo.SkillType = rootData.SkillType;
            }
            else
            {
                mPassiveMovesTree.AddNode(newNodeData.Convert(), selectedNode.Parent);
                EditorMoveRoot rootData = selectedNode.Parent.Data.mContent as EditorMoveRoot;
                mMartialInfo.PassiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                moveInfo.SkillType = rootData.SkillType;
            }
        }
    }

    /// <summary>
    /// Removes the selected passive move from the list, the move map, the language data and the
    /// tree.
    /// </summary>
    void OnRemovePassiveMovesBtn()
    {
        var selectedNode = mPassiveMovesTree.GetSelectedNode();
        if (selectedNode != null && selectedNode.Data.CheckAttributes(TreeViewAttributes.Remove))
        {
            var rootData = selectedNode.Data.mParent.mContent as EditorMoveRoot;
            var nodeData = selectedNode.Data.mContent as EditorMoveData;
            var martialSkill = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(nodeData.SkillID);
            LanguageData movesLanguageData = martialSkill.GetLanguageData();
            mMartialInfo.PassiveMovesListMap[rootData.SkillType].Remove(nodeData.moveID);
            mMartialInfo.MovesInfoMap.Remove(nodeData.moveID);
            movesLanguageData.RemoveChild(nodeData.moveID.ToString());
            mPassiveMovesTree.RemoveNode(selectedNode);
        }
    }

    /// <summary>
    /// Wires the move-section widgets once: the text editors, level, anim, trail, projectile, icon,
    /// the dropdowns, the distance fields and one field per shown property. Every handler acts on
    /// mCurrentMove as it is when the handler runs.
    /// </summary>
    public void InitMovesInfo()
    {
        mContainer["MovesNameBtn"].SetButtonOnClick(OnMovesNameIDBtnClick);
        mContainer["MovesDescBtn"].SetButtonOnClick(OnMovesDescIDBtnClick);
        mContainer["MovesCastDescBtn"].SetButtonOnClick(OnMovesCastDescIDBtnClick);
        mContainer["MovesHitDescBtn"].SetButtonOnClick(OnMovesHitDescIDBtnClick);
        mContainer["MovesMissDescBtn"].SetButtonOnClick(OnMovesMissDescIDBtnClick);
        mContainer["Choke0TextBtn"].SetButtonOnClick(OnChoke0TextBtn);
        mContainer["Choke1TextBtn"].SetButtonOnClick(OnChoke1TextBtn);
        // Uses onEndEdit directly instead of SetInputFieldOnEndEdit. The handler still clears
        // CanCancel when the edit is cancelled.
        mContainer["MovesLevelInputField"].InputField.onEndEdit.AddListener(OnMovesLevelInputFieldEndEdit);
        mContainer["MovesAnimIDBtn"].SetButtonOnClick(OnMovesAnimIDBtnClick);
        mContainer["MovesAnimPlayBtn"].SetButtonOnClick(OnMovesAnimPlayBtnClick);

        // TrailRoot starts hidden. Its two buttons are wired anyway.
        mContainer["TrailRoot"].Active = false;
        mContainer["TrailRoot"]["TrailPresetBtn"].SetButtonOnClick(OnTrailPresetBtnClick);
        mContainer["TrailRoot"]["ClearTrailBtn"].SetButtonOnClick(OnClearTrailBtnClick);
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/CommonRoot/ProjectileRoot/ProjectileBtn"].SetButtonOnClick(OnProjectileBtnClick);
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/CommonRoot/ProjectileRoot/ClearProjectileBtn"].SetButtonOnClick(OnClearProjectileBtnClick);
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/CommonRoot/IconRoot/IconBtn"].SetButtonOnClick(OnIconBtnClick);
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/CommonRoot/IconRoot/ClearIconBtn"].SetButtonOnClick(OnClearIconBtnClick);

        mTargetTypeDropdown = mContainer["TargetTypeDropdown"].Dropdown;
        mTargetTypeDropdown.ClearOptions();
        // The option index is stored as TargetType, and UpdateMovesInfo sets it back as the index.
        // The options must therefore stay in enum order from Specific to All.
        for (BattleActionTargetType targetType = BattleActionTargetType.Specific; targetType <= BattleActionTargetType.All; ++targetType)
        {
            var option = new UnityEngine.UI.Dropdown.OptionData(targetType.ToChinese());
            mTargetTypeDropdown.options.Add(option);
        }
        mTargetTypeDropdown.onValueChanged.AddListener((value) =>
        {
            mCurrentMove.SetProperty(MartialMoveProperty.TargetType, value);
        });

        mBodyHurtAnimTypeDropdown = mContainer["BodyHurtAnimTypeDropdown"].Dropdown;
        mBodyHurtAnimTypeDropdown.ClearOptions();
        // Options start at Hurt_Up, so the stored value is an offset from Hurt_Up.
        for (AvatarAnimType animeType = AvatarAnimType.Hurt_Up; animeType <= AvatarAnimType.Hurt_Down; ++animeType)
        {
            var option = new Dropdown.OptionData(animeType.ToChinese());
            mBodyHurtAnimTypeDropdown.options.Add(option);
        }
        mBodyHurtAnimTypeDropdown.onValueChanged.AddListener((value) =>
        {
            mCurrentMove.SetProperty(MartialMoveProperty.BodyHurtAnimType, value);
        });

        mCastAreaTypeDropdown = mContainer["CastAreaTypeDropdown"].Dropdown;
        mCastAreaTypeDropdown.ClearOptions();
        // Options run from Point to Sector. The index is stored as CastAreaType and also decides
        // the distance lock.
        for (BattleCastAreaType areaType = BattleCastAreaType.Point; areaType <= BattleCastAreaType.Sector; ++areaType)
        {
            var option = new UnityEngine.UI.Dropdown.OptionData(areaType.ToChinese());
            mCastAreaTypeDropdown.options.Add(option);
        }
        mCastAreaTypeDropdown.onValueChanged.AddListener(OnCastAreaTypeDropdownValueChanged);

        CastTeamFilterDropdown = mContainer["CastTeamFilterDropdown"].Dropdown;
        CastTeamFilterDropdown.ClearOptions();
        // Team filter options run from Enemy to All. The index is stored as CastTeamFilter.
        for (BattleTeamFilter filter = BattleTeamFilter.Enemy; filter <= BattleTeamFilter.All; ++filter)
        {
            var option = new UnityEngine.UI.Dropdown.OptionData(filter.ToChinese());
            CastTeamFilterDropdown.options.Add(option);
        }
        CastTeamFilterDropdown.onValueChanged.AddListener(OnCastTeamFilterDropdownValueChanged);

        // The distance fields clamp their values and keep min <= max. The radius field only stores
        // text that parses.
        mContainer["CastDistanceMinInputField"].SetInputFieldOnEndEdit(OnCastDistanceMinInputFieldEndEdit);
        mContainer["CastDistanceMaxInputField"].SetInputFieldOnEndEdit(OnCastDistanceMaxInputFieldEndEdit);
        mContainer["CounterDistanceMinInputField"].SetInputFieldOnEndEdit(OnCounterDistanceMinInputFieldEndEdit);
        mContainer["CounterDistanceMaxInputField"].SetInputFieldOnEndEdit(OnCounterDistanceMaxInputFieldEndEdit);
        mContainer["CastAreaRadiusInputField"].SetInputFieldOnEndEdit(OnCastAreaRadiusInputFieldEndEdit);
        mContainer["NoCriticalHit"].SetToggleOnValueChanged(OnNoCriticalHitToggleValueChanged);
        mContainer["UseOnceToggle"].SetToggleOnValueChanged(OnUseOnceToggleValueChanged);
        mContainer["MoveToCastPoint"].SetToggleOnValueChanged(OnMoveToCastPointToggleValueChanged);

        mDamageTypeDropdown = mContainer["DamageTypeDropdown"].Dropdown;
        mDamageTypeDropdown.ClearOptions();
        // Damage type options are added in enum order, one per value.
        for (DamageType type = DamageType.GeShang; type <= DamageType.ZhuaShang; ++type)
        {
            var option = new UnityEngine.UI.Dropdown.OptionData(type.ToChinese());
            mDamageTypeDropdown.options.Add(option);
        }
        mDamageTypeDropdown.onValueChanged.AddListener((value) =>
        {
            mCurrentMove.DamageType = value;
        });

        // Only properties that pass CheckShowFlag get a row. UpdateMovesInfo walks the same range
        // with the same filter to find the rows by position.
        for (MartialMoveProperty property = MartialMoveProperty.AtkFactor; property <= MartialMoveProperty.ForcePenetration; property++)
        {
            if (property.CheckShowFlag())
            {
                // The property name is the key that SetMovesProperty writes.
                string propKey = property.ToString();
                var item = mMovesPropertiesItemList.InstantiateItem();
                var propUI = mContainer[item];
                propUI["LabelText"].Text.text = property.ToChinese();
                string tooltip = property.GetMovesPropertyComment();
                // Rows with no comment have their tooltip removed.
                if (tooltip.Length > 0)
                {
                    propUI["LabelText"].ToolTip.Init(PanelEnum.ToolTip, tooltip);
                }
                else
                {
                    propUI["LabelText"].ToolTip.UnInit();
                }

                // Float properties get a decimal field and the others an integer field. Each
                // handler parses with the matching type.
                if (property.IsFloat())
                {
                    propUI["ValueInputField"].InputField.contentType = InputField.ContentType.DecimalNumber;
                    propUI["ValueInputField"].InputField.onEndEdit.AddListener((content) =>
                    {
                        if (propUI["ValueInputField"].InputField.wasCanceled)
			            {
                            GameTempValue.CanCancel = false;
			            }
                        // Worked example: text abc fails to parse, so the field shows 0 and
                        // floatValue, left at 0 by TryParse, is stored.
                        if (!float.TryParse(content, out float floatValue))
                        {
                            propUI["ValueInputField"].InputField.text = "0";
                        }
                        // The value goes through MartialSkillModel by skill id and move id, not
                        // onto mCurrentMove directly.
                        SingletonMonoBehaviour<MartialSkillModel>.Instance.SetMovesProperty(mMartialInfo.ID, mCurrentMove.ID, propKey, floatValue);
                    });
                }
                else
                {
                    propUI["ValueInputField"].InputField.contentType = InputField.ContentType.IntegerNumber;
                    propUI["ValueInputField"].InputField.onEndEdit.AddListener((content) =>
                    {
                        if (propUI["ValueInputField"].InputField.wasCanceled)
			            {
                            GameTempValue.CanCancel = false;
			            }
                        // Same fallback as for floats: failed parsing shows and stores 0.
                        if (!int.TryParse(content, out int intValue))
                        {
                            propUI["ValueInputField"].InputField.text = "0";
                        }
                        SingletonMonoBehaviour<MartialSkillModel>.Instance.SetMovesProperty(mMartialInfo.ID, mCurrentMove.ID, propKey, intValue);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Fills the move section from mCurrentMove and shows only the parts that apply to its kind:
    /// normal, active or passive. Normal moves also lose data that only active moves use. It needs
    /// mCurrentMove and mLanguageData to be set.
    /// </summary>
    public void UpdateMovesInfo()
    {
        // MovesType 0 is the normal move.
        mContainer["MovesDescRoot"].Active = mCurrentMove.MovesType != 0;  // 普通招式没技能描述
        mContainer["Choke0TextRoot"].Active = mCurrentMove.MovesType != 0;  // 技能被动下具有成长性，普通招式没有瓶颈描述
        mContainer["Choke1TextRoot"].Active = mCurrentMove.MovesType != 0;
        // Cast text is hidden only for passive moves. Hit and miss text show only for active
        // moves.
        mContainer["MovesCastDescRoot"].Active = mCurrentMove.MovesType != MartialMoveType.Passive;
        mContainer["MovesHitDescRoot"].Active = mCurrentMove.MovesType == MartialMoveType.Active;
        mContainer["MovesMissDescRoot"].Active = mCurrentMove.MovesType == MartialMoveType.Active;
        mContainer["CommonRoot"].Active = mCurrentMove.MovesType != MartialMoveType.Passive; // 被动武学没有投射物和动作
        mContainer["AttackTypeRoot"].Active = mCurrentMove.MovesType != MartialMoveType.Passive; // 被动武学没有攻击方式
        mContainer["MovesInfoRoot"].Active = true;
        // Move texts come from the language child keyed by the move id.
        mContainer["MovesNameBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("Name");
        mContainer["MovesDescBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("Desc");
        mContainer["MovesCastDescBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("CastDesc");
        mContainer["MovesHitDescBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("HitDesc");
        mContainer["MovesMissDescBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("MissDesc");
        // Keys 0 and 1 hold the texts of the first and second bottleneck.
        mContainer["Choke0TextBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("0");
        mContainer["Choke1TextBtn"]["Text"].Text.text = mLanguageData[mCurrentMove.ID.ToString()].GetText("1");
        mContainer["MovesLevelInputField"].InputField.text = mCurrentMove.RequiredChoke.ToString();
        // Assigning value fires the dropdown handler when the index changes, which writes the same
        // value back to the move.
        mTargetTypeDropdown.value = mCurrentMove.GetProperty(MartialMoveProperty.TargetType);
        mBodyHurtAnimTypeDropdown.value = mCurrentMove.GetProperty(MartialMoveProperty.BodyHurtAnimType);
        mDamageTypeDropdown.value = mCurrentMove.DamageType;
        mContainer["MovesAnimIDText"].Text.text = mCurrentMove.AnimInfoID.ToString();
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/CommonRoot/ProjectileRoot/ProjectileBtn/ProjectileText"].Text.text = mCurrentMove.Projectile?.Name;
        mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/CommonRoot/IconRoot/IconBtn/Text"].Text.text = mCurrentMove.Icon;

        // The cast area and counter distance blocks start hidden and are turned on case by case
        // below.
        bool castAreaRootActive = false;
        bool counterDistanceActive = false;
        if (mCurrentMove.MovesType == MartialMoveType.Active)
        {
            castAreaRootActive = true;
            mContainer["OtherRoot"].Active = true;
        }
        else if (mCurrentMove.MovesType == MartialMoveType.Normal)
        {
            //普通招式不用设置施放方式 将原有数据清空
            mCurrentMove.Properties.Remove(MartialMoveProperty.CastTeamFilter.ToString());
            mCurrentMove.Properties.Remove(MartialMoveProperty.NoCriticalHit.ToString());
            // UseOnce and HideInBattle are reset too, because their toggles only show for active
            // moves.
            mCurrentMove.UseOnce = false;
            mCurrentMove.HideInBattle = false;
            // The move's skill type decides whether a normal move shows range settings.
            MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(mCurrentMove.SkillType);
            if (skillTypeInfo.IsAttackType && mMartialInfo.NormalMovesListMap.TryGetValue(mCurrentMove.SkillType, out var moveIdList))
            {
                mContainer["OtherRoot"].Active = true;
                // Only the first normal move of an attack type shows the cast and counter range.
                if (moveIdList.Count > 0 && moveIdList[0] == mCurrentMove.ID)
                {
                    castAreaRootActive = true;
                    counterDistanceActive = true;
                }
            }
            else
            {
                // Normal moves of non-attack types hide the projectile, attack type and other
                // sections.
                mContainer["CommonRoot"].Active = false;
                mContainer["AttackTypeRoot"].Active = false;
                mContainer["OtherRoot"].Active = false;
            }
        }
        else
        {
            // Passive moves hide the other section.
            mContainer["OtherRoot"].Active = false;
        }
        mContainer["CounterDistance"].Active = counterDistanceActive;
        mContainer["CastAreaRoot"].Active = castAreaRootActive;
        mContainer["CastDistanceMinInputField"].InputField.text = mCurrentMove.GetProperty(MartialMoveProperty.CastDistanceMin).ToString();
        mContainer["CastDistanceMaxInputField"].InputField.text = mCurrentMove.GetProperty(MartialMoveProperty.CastDistanceMax).ToString();
        mContainer["CounterDistanceMinInputField"].InputField.text = mCurrentMove.GetProperty(MartialMoveProperty.CounterDistanceMin).ToString();
        mContainer["CounterDistanceMaxInputField"].InputField.text = mCurrentMove.GetProperty(MartialMoveProperty.CounterDistanceMax).ToString();
        // The distance fields are filled before the area type is applied, so a locking type can
        // then overwrite them with 0.
        int castAreaType = mCurrentMove.GetProperty(MartialMoveProperty.CastAreaType);
        // When the value is unchanged, the dropdown does not fire. It is invoked by hand so that
        // the distance fields are locked or unlocked for this move.
        if (mCastAreaTypeDropdown.value == castAreaType)
        {
            mCastAreaTypeDropdown.onValueChanged.Invoke(mCastAreaTypeDropdown.value);
        }
        else
        {
            mCastAreaTypeDropdown.value = castAreaType;
        }

        // Set without notify so that loading a move does not write CastTeamFilter. Only active
        // moves can change it.
        CastTeamFilterDropdown.SetValueWithoutNotify(mCurrentMove.GetProperty(MartialMoveProperty.CastTeamFilter));
        CastTeamFilterDropdown.interactable = mCurrentMove.MovesType == MartialMoveType.Active;

        mContainer["CastAreaRadiusInputField"].InputField.text = mCurrentMove.GetProperty(MartialMoveProperty.CastAreaRadius).ToString();
        // No-critical and use-once are shown only for active moves, and their states are set
        // without notify.
        mContainer["NoCriticalHit"].Active = mCurrentMove.MovesType == MartialMoveType.Active;
        mContainer["NoCriticalHit"].Toggle.SetIsOnWithoutNotify(mCurrentMove.GetProperty(MartialMoveProperty.NoCriticalHit) > 0);
        mContainer["UseOnceToggle"].Active = mCurrentMove.MovesType == MartialMoveType.Active;
        mContainer["UseOnceToggle"].Toggle.SetIsOnWithoutNotify(mCurrentMove.UseOnce);

        // Both hide toggles are shown only for active moves.
        mHideToggle.gameObject.SetActive(mCurrentMove.MovesType == MartialMoveType.Active);
        mHideToggle.SetIsOnWithoutNotify(mCurrentMove.HideInBattle);
        mHideDetailToggle.gameObject.SetActive(mCurrentMove.MovesType == MartialMoveType.Active);
        mHideDetailToggle.SetIsOnWithoutNotify(mCurrentMove.HideDetail);
        mHideHitEffectToggle.SetIsOnWithoutNotify(mCurrentMove.HideHitEffect);
        // MoveToCastPoint is always hidden here, though its value is still loaded.
        mContainer["MoveToCastPoint"].Active = false;
        mContainer["MoveToCastPoint"].Toggle.SetIsOnWithoutNotify(mCurrentMove.GetProperty(MartialMoveProperty.MoveToCastPoint) > 0);

        // The attack type toggles are rebound for this move each time.
        for (int i = 0; i < mAttackTypeItemList.Count; ++i)
        {
            // Toggle i is the flag 2^i. For example, i = 3 gives 8.
            int type = (int)Mathf.Pow(2, i);
            TransformContainer item = mContainer[mAttackTypeItemList.GetItem(i)];
            // Listeners are removed before isOn is set, so loading a move does not write its own
            // flags back.
            item.Toggle.onValueChanged.RemoveAllListeners();
            item.Toggle.isOn = mCurrentMove.CheckEffectType((MoveEffectType)type);
            // The new handler captures type, so each toggle keeps its own flag.
            item.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    mCurrentMove.MoveEffectType |= (MoveEffectType)type;
                }
                else
                {
                    mCurrentMove.MoveEffectType &= ~(MoveEffectType)type;
                }
            });
        }

        if (mCurrentMove.MovesType != MartialMoveType.Normal)
        {
            mContainer["MoveEffectRoot"].Active = true;
            if (mCurrentMove.MovesType == MartialMoveType.Active)
            {
                mContainer["HitCheckRoot"].Active = true;
                mContainer["CustomFormularRoot"].Active = true;
                mContainer["PerformEffectRoot"].Active = true;
                mContainer["SubMovesRoot"].Active = true;
                mContainer["ImpactFactorRoot"].Active = true;
                mContainer["PerformTriggerRoot"].Active = true;
                // Target type can only be changed for active moves.
                mTargetTypeDropdown.interactable = true;
                mParryToggle.SetIsOnWithoutNotify(mCurrentMove.PerformInfo.HitCheck(HitCheckType.Parry));
                mDodgeToggle.SetIsOnWithoutNotify(mCurrentMove.PerformInfo.HitCheck(HitCheckType.Dodge));
                mForceResistToggle.SetIsOnWithoutNotify(mCurrentMove.PerformInfo.HitCheck(HitCheckType.ForceResist));

                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Physical/Button/text"].TextMeshProUGUI.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(mCurrentMove.PerformInfo.WaigongFormular)?.Name;
                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Force/Button/text"].TextMeshProUGUI.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(mCurrentMove.PerformInfo.NeigongFormular)?.Name;
                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/CustomFormularRoot/Heal/Button/text"].TextMeshProUGUI.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(mCurrentMove.PerformInfo.HealFormular)?.Name;
                // An out-of-range property is reset to None. The dropdown is then set to value + 1
                // to skip the "none" slot.
                if ((int)mCurrentMove.ImpactProperty > (int)CharacterPropertyType.LvJi)
                {
                    mCurrentMove.ImpactProperty = CharacterPropertyType.None;
                }
                // Worked example: None shows as option 0, the none slot, and LvLi shows as option
                // 1.
                mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/MoveEffectRoot/ImpactFactorRoot/Dropdown"].Dropdown.SetValueWithoutNotify((int)mCurrentMove.ImpactProperty + 1);

                UpdatePerformModifierList();
                UpdatePerformEffectList();
                UpdateSubMoveList();
                // The trigger label shows the perform trigger's name, or nothing when the id does
                // not resolve.
                PerformTriggerText.text = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(mCurrentMove.PerformInfo.TriggerID)?.TriggerName;
            }
            else
            {
                mContainer["HitCheckRoot"].Active = false;
                mContainer["CustomFormularRoot"].Active = false;
                mContainer["ImpactFactorRoot"].Active = false;
                mContainer["PerformTriggerRoot"].Active = false;
                mContainer["PerformEffectRoot"].Active = false;
                mContainer["SubMovesRoot"].Active = false;
                mTargetTypeDropdown.interactable = false;
                // Passive moves keep the modifier list. The modifier editor is told that the move
                // is passive.
                UpdatePerformModifierList();
            }
        }
        else
        {
            // Normal moves hide the whole effect section and cannot change target type.
            mContainer["MoveEffectRoot"].Active = false;
            mTargetTypeDropdown.interactable = false;
        }

        // isOn is set with notify, so the body part handlers run only for toggles whose state
        // changes.
        for (int i = 0; i < mBodyPartList.Count; ++i)
        {
            TransformContainer item = mContainer[mBodyPartList.GetItem(i)];
            // The toggle index is compared with the body part id. This assumes the ids equal their
            // positions in BodyPartList.
            item.Toggle.isOn = mCurrentMove.BodyParts.Contains(i);
        }

        // Running index into the move property rows that InitMovesInfo built.
        int moveMovesPropertyIndex = 0;
        for (MartialMoveProperty property = MartialMoveProperty.AtkFactor; property <= MartialMoveProperty.ForcePenetration; property++)
        {
            if (property.CheckShowFlag())
            {
                // The items were made in Init by the same CheckShowFlag filter, so the running
                // index matches them.
                var item = mMovesPropertiesItemList.GetItem(moveMovesPropertyIndex);
                var propUI = mContainer[item];
                string key = property.ToString();

                // Float properties are read with GetFloatProperty and the others with GetProperty.
                if (!property.IsFloat())
                {
                    propUI["ValueInputField"].InputField.text = mCurrentMove.GetProperty(property).ToString();
                }
                else
                {
                    propUI["ValueInputField"].InputField.text = mCurrentMove.GetFloatProperty(property).ToString();
                }

                // A normal move can only edit properties flagged for normal moves.
                if (mCurrentMove.MovesType == 0 && !property.CheckShowNormalFlag())
                {
                    propUI["ValueInputField"].InputField.interactable = false;
                }
                else
                {
                    propUI["ValueInputField"].InputField.interactable = true;
                }

                moveMovesPropertyIndex++;
            }
        }

        // The trigger list is built before the dropdown, which then offers only the unused events.
        UpdateTriggerList();
        UpdateTriggerDropdownOptions();
    }

    /// <summary>
    /// Rebuilds the modifier rows for the current move's perform info.
    /// </summary>
    void UpdatePerformModifierList()
    {
        mModifierItemList.Clear(true);
        if (mCurrentMove.PerformInfo.PerformModifiers != null)
        {
            for (int i = 0; i < mCurrentMove.PerformInfo.PerformModifiers.Count; i++)
            {
                // Copied so the handlers keep this row's index.
                int index = i;
                PerformModifierInfo modifierInfo = mCurrentMove.PerformInfo.PerformModifiers[i];
                var container = mContainer[mModifierItemList.InstantiateItem()];
                UpdatePerformModifierText(container, modifierInfo);
                container["ModifierBtn"].SetButtonOnClick(() =>
                {
                    Action<PerformModifierInfo> doAfter = (info) =>
                    {
                        // The edited modifier replaces the entry at the row's index, and only this
                        // row's label is refreshed.
                        mCurrentMove.PerformInfo.PerformModifiers[index] = info;
                        UpdatePerformModifierText(container, info);
                    };
                    // The third argument tells the editor whether the move is passive.
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorPerformModifier, mCurrentMove.PerformInfo.PerformModifiers[index], mCurrentMove.MovesType == MartialMoveType.Passive, (Action<PerformModifierInfo>)doAfter);
                });
                // Removing the last modifier stores null, as for the other empty lists here.
                container["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mCurrentMove.PerformInfo.PerformModifiers.RemoveAt(index);
                    if (mCurrentMove.PerformInfo.PerformModifiers.Count == 0)
                    {
                        mCurrentMove.PerformInfo.PerformModifiers = null;
                    }
                    UpdatePerformModifierList();
                });
            }
        }
    }

    /// <summary>
    /// Labels a modifier row as name(id), or with the default text when the id does not resolve, as
    /// for a new entry.
    /// </summary>
    void UpdatePerformModifierText(TransformContainer container, PerformModifierInfo performModifier)
    {
        ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(performModifier.ModifierID);
        if (info != null)
        {
            container["Name"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}({1})", info.GetText("Name"), info.ID);
        }
        else
        {
            container["Name"].Text.text = "缺省";
        }
    }

    /// <summary>
    /// Rebuilds the perform effect rows for the current move.
    /// </summary>
    void UpdatePerformEffectList()
    {
        PerformEffectList.Clear(true);
        if (mCurrentMove.PerformInfo.PerformEffects != null)
        {
            for (int i = 0; i < mCurrentMove.PerformInfo.PerformEffects.Count; i++)
            {
                int index = i;
                PerformEffectInfo performEffect = mCurrentMove.PerformInfo.PerformEffects[i];
                TransformContainer container = mContainer[PerformEffectList.InstantiateItem()];
                // The name comes from the config of the effect's type.
                PerformEffectConfig effectConfig = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetPerformEffectConfig(performEffect.EffectType);
                container["Name"].Text.text = effectConfig.Name;
                // The edited effect replaces the entry at the row's index, and the label follows
                // its new type.
                container["EffectBtn"].SetButtonOnClick(() =>
                {
                    Action<PerformEffectInfo> doAfter = (newEffect) =>
                    {
                        mCurrentMove.PerformInfo.PerformEffects[index] = newEffect;
                        PerformEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetPerformEffectConfig(newEffect.EffectType);
                        container["Name"].Text.text = config.Name;
                    };
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorPerformEffect, mCurrentMove.PerformInfo.PerformEffects[index], doAfter);
                });

                // Removing the last effect stores null and rebuilds the rows.
                container["RemoveBtn"].SetButtonOnClick(() =>
                {
                    mCurrentMove.PerformInfo.PerformEffects.RemoveAt(index);
                    if (mCurrentMove.PerformInfo.PerformEffects.Count == 0)
                    {
                        mCurrentMove.PerformInfo.PerformEffects = null;
                    }
                    UpdatePerformEffectList();
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds the sub-move rows, one per ChildMoveList entry, each with that entry's index.
    /// </summary>
    void UpdateSubMoveList()
    {
        SubMoveList.Clear(true);
        if (mCurrentMove.ChildMoveList != null)
        {
            for (int i = 0; i < mCurrentMove.ChildMoveList.Count; i++)
            {
                CreateSubMoveContainer(i, mCurrentMove.ChildMoveList[i].ID);
            }
        }
    }

    /// <summary>
    /// Builds one sub-move row. index is the entry's position in ChildMoveList and moveID is the id
    /// it should show. The dropdown lists the names of the moves in mSelectableSubMoveList.
    /// </summary>
    void CreateSubMoveContainer(int index, int moveID)
    {
        TransformContainer container = mContainer[SubMoveList.InstantiateItem()];

        // Listeners already on the dropdown are removed before new ones are added.
        container["MoveDropdown"].Dropdown.onValueChanged.RemoveAllListeners();
        container["MoveDropdown"].Dropdown.ClearOptions();
        foreach (int id in mSelectableSubMoveList)
        {
            // Option labels come from each move's Name text in the skill.
            container["MoveDropdown"].Dropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(mMartialInfo.GetMovesText(id, "Name")));
        }
        container["MoveDropdown"].SetDropdownOnValueChanged((value) =>
        {
            // ChildMove is copied out, changed and written back. That suggests it is a value type,
            // where changing the copy alone would not stick.
            var childMove = mCurrentMove.ChildMoveList[index];
            // Worked example: with choices [7, 9], picking option 1 stores 9.
            childMove.ID = mSelectableSubMoveList[value];
            mCurrentMove.ChildMoveList[index] = childMove;
        });
        // Removing the last sub-move stores null and rebuilds all rows, which gives them fresh
        // indices.
        container["RemoveBtn"].SetButtonOnClick(() =>
        {
            mCurrentMove.ChildMoveList.RemoveAt(index);
            if (mCurrentMove.ChildMoveList.Count == 0)
            {
                mCurrentMove.ChildMoveList = null;
            }
            UpdateSubMoveList();
        });
        // If the stored id is not among the choices, IndexOf gives -1.
        container["MoveDropdown"].Dropdown.SetValueWithoutNotify(mSelectableSubMoveList.IndexOf(moveID));
        // RefreshShownValue updates the caption, because the value was set without notify.
        container["MoveDropdown"].Dropdown.RefreshShownValue();
        // The show toggle writes back through a copy of the entry, the same way as the dropdown.
        container["ShowToggle"].SetToggleOnValueChanged((isOn) =>
        {
            var childMove = mCurrentMove.ChildMoveList[index];
            childMove.Show = isOn;
            mCurrentMove.ChildMoveList[index] = childMove;
        });
        // The toggle state is loaded without notify, so building a row writes nothing.
        container["ShowToggle"].Toggle.SetIsOnWithoutNotify(mCurrentMove.ChildMoveList[index].Show);
    }

    /// <summary>
    /// Edits the move name, then refreshes the selected tree node's text and the move section.
    /// </summary>
    public void OnMovesNameIDBtnClick()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["Name"] = value;
            // The selected toggle's node belongs to one of the move trees, and that tree refreshes
            // its selected node's label.
            foreach (CustomToggle toggle in mMovesToggleGroup.ActiveToggles())
            {
                TreeViewNode node = toggle.transform.GetComponentInParent<TreeViewNode>();
                node.mTreeView.UpdateSelectedNodeText();
            }
            UpdateMovesInfo();
        };
        // The name uses single-line submit input, while the descriptions below use newline input.
        var argsObject = new EditorStringArgs(movesLanguageData.Map["Name"], doAfter, TMP_InputField.LineType.MultiLineSubmit)
        {
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Edits the move description stored under Desc.
    /// </summary>
    public void OnMovesDescIDBtnClick()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["Desc"] = value;
            UpdateMovesInfo();
        };
        // An empty entry is added first so the editor has a value to start from.
        if (!movesLanguageData.Map.ContainsKey("Desc"))
        {
            movesLanguageData.Map.Add("Desc", string.Empty);
        }

        var argsObject = new EditorStringArgs(movesLanguageData.Map["Desc"], doAfter, TMP_InputField.LineType.MultiLineNewline)
        {
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Edits the cast text stored under CastDesc.
    /// </summary>
    public void OnMovesCastDescIDBtnClick()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["CastDesc"] = value;
            UpdateMovesInfo();
        };
        if (!movesLanguageData.Map.ContainsKey("CastDesc"))
        {
            movesLanguageData.Map.Add("CastDesc", string.Empty);
        }

        // The cast, hit and miss texts set ReplaceBattleMsg on the editor arguments, and the name
        // and description do not.
        var argsObject = new EditorStringArgs(movesLanguageData.Map["CastDesc"], doAfter, TMP_InputField.LineType.MultiLineNewline)
        {
            ReplaceBattleMsg = true,
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Edits the hit text stored under HitDesc.
    /// </summary>
    public void OnMovesHitDescIDBtnClick()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["HitDesc"] = value;
            UpdateMovesInfo();
        };
        if (!movesLanguageData.Map.ContainsKey("HitDesc"))
        {
            movesLanguageData.Map.Add("HitDesc", string.Empty);
        }

        var argsObject = new EditorStringArgs(movesLanguageData.Map["HitDesc"], doAfter, TMP_InputField.LineType.MultiLineNewline)
        {
            ReplaceBattleMsg = true,
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Edits the miss text stored under MissDesc.
    /// </summary>
    public void OnMovesMissDescIDBtnClick()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["MissDesc"] = value;
            UpdateMovesInfo();
        };
        if (!movesLanguageData.Map.ContainsKey("MissDesc"))
        {
            movesLanguageData.Map.Add("MissDesc", string.Empty);
        }

        var argsObject = new EditorStringArgs(movesLanguageData.Map["MissDesc"], doAfter, TMP_InputField.LineType.MultiLineNewline)
        {
            ReplaceBattleMsg = true,
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Edits the first bottleneck's text, stored under key 0.
    /// </summary>
    public void OnChoke0TextBtn()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["0"] = value;
            UpdateMovesInfo();
        };
        if (!movesLanguageData.Map.ContainsKey("0"))
        {
            movesLanguageData.Map.Add("0", string.Empty);
        }

        var argsObject = new EditorStringArgs(movesLanguageData.Map["0"], doAfter, TMP_InputField.LineType.MultiLineNewline)
        {
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Edits the second bottleneck's text, stored under key 1.
    /// </summary>
    public void OnChoke1TextBtn()
    {
        LanguageData movesLanguageData = mLanguageData.ChildMap[mCurrentMove.ID.ToString()];
        Action<string> doAfter = (value) =>
        {
            movesLanguageData.Map["1"] = value;
            UpdateMovesInfo();
        };
        if (!movesLanguageData.Map.ContainsKey("1"))
        {
            movesLanguageData.Map.Add("1", string.Empty);
        }

        var argsObject = new EditorStringArgs(movesLanguageData.Map["1"], doAfter, TMP_InputField.LineType.MultiLineNewline)
        {
            Usage = "Battle"
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, argsObject);
    }

    /// <summary>
    /// Stores the move's required bottleneck through MartialSkillModel.
    /// </summary>
    public void OnMovesLevelInputFieldEndEdit(string content)
    {
        if (mContainer["MovesLevelInputField"].InputField.wasCanceled)
			    {
                GameTempValue.CanCancel = false;
			    }
        // Worked example: 5 stores 2, and x stores 0.
        int.TryParse(content, out int data);
        // The move level is the required bottleneck, from 0 to 2.
        data = Mathf.Clamp(data, 0, 2); // 瓶颈目前最大数量是两个
        mContainer["MovesLevelInputField"].InputField.SetTextWithoutNotify(data.ToString());
        SingletonMonoBehaviour<MartialSkillModel>.Instance.SetMovesLevel(mMartialInfo.ID, mCurrentMove.ID, data);
    }

    /// <summary>
    /// Plays the current move's anim in the preview.
    /// </summary>
    void OnMovesAnimPlayBtnClick()
    {
        PlayAnim(mCurrentMove.AnimInfoID);
    }

    /// <summary>
    /// Picks the move's anim id in the avatar editor. The callback stores it and updates the label.
    /// </summary>
    public void OnMovesAnimIDBtnClick()
    {
        Action<int> doAfter = (animID) =>
        {
            mCurrentMove.AnimInfoID = animID;
            mContainer["MovesAnimIDText"].Text.text = animID.ToString();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorCharacterAvatar, doAfter, mMartialInfo.ID, mCurrentMove.AnimInfoID);
    }

    /// <summary>
    /// Picks a trail preset. The callback stores it and refreshes the move section.
    /// </summary>
    void OnTrailPresetBtnClick()
    {
        Action<string> doAfter = (preset) =>
        {
            mCurrentMove.TrailPreset = preset;
            UpdateMovesInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTrailPreset, doAfter);
    }
    /// <summary>
    /// Clears the trail preset and refreshes the move section.
    /// </summary>
    void OnClearTrailBtnClick()
    {
        mCurrentMove.TrailPreset = null;
        UpdateMovesInfo();
    }

    /// <summary>
    /// Opens the projectile editor on the current projectile. The result replaces it and the
    /// section is refreshed.
    /// </summary>
    void OnProjectileBtnClick()
    {
        Action<Projectile> doAfter = (projectile) =>
        {
            mCurrentMove.Projectile = projectile;
            UpdateMovesInfo();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorProjectile, mCurrentMove.Projectile, doAfter);
    }
    /// <summary>
    /// Clears the projectile and refreshes the move section.
    /// </summary>
    void OnClearProjectileBtnClick()
    {
        mCurrentMove.Projectile = null;
        UpdateMovesInfo();
    }

    /// <summary>
    /// Opens the image picker and sets its select callback, which stores the picked image as the
    /// move's icon.
    /// </summary>
    void OnIconBtnClick()
    {
        PanelImagePicker panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.OnSelect = (s) =>
        {
            // Worked example: a name without .png gets .png added, and a name ending in .png is
            // kept.
            if (s.LongName.EndsWith(".png"))
            {
                mCurrentMove.Icon = s.LongName;
            }
            else
            {
                mCurrentMove.Icon = s.LongName + ".png";
            }
            UpdateMovesInfo();
        };
    }

    /// <summary>
    /// Clears the icon and refreshes the move section.
    /// </summary>
    void OnClearIconBtnClick()
    {
        mCurrentMove.Icon = null;
        UpdateMovesInfo();
    }

    /// <summary>
    /// Worked example: typing 15 stores 10, and if max was 3 it is raised to 10.
    /// </summary>
    private void OnCastDistanceMinInputFieldEndEdit(string content)
    {
        if (mContainer["CastDistanceMinInputField"].InputField.wasCanceled)
			    {
                GameTempValue.CanCancel = false;
			    }
        int.TryParse(content, out int data);
        // Cast distance is clamped to 0..10. If the new min is above max, max is raised to match.
        data = Mathf.Clamp(data, 0, 10);
        int max = mCurrentMove.GetProperty(MartialMoveProperty.CastDistanceMax);
        if (max < data)
        {
            mContainer["CastDistanceMaxInputField"].InputField.text = data.ToString();
            mCurrentMove.SetProperty(MartialMoveProperty.CastDistanceMax, data);
        }
        mCurrentMove.SetProperty(MartialMoveProperty.CastDistanceMin, data);
        mContainer["CastDistanceMinInputField"].InputField.text = data.ToString();
    }

    /// <summary>
    /// Worked example: typing 2 with min 4 lowers min to 2.
    /// </summary>
    private void OnCastDistanceMaxInputFieldEndEdit(string content)
    {
        if (mContainer["CastDistanceMaxInputField"].InputField.wasCanceled)
			    {
                GameTempValue.CanCancel = false;
			    }
        int.TryParse(content, out int data);
        data = Mathf.Clamp(data, 0, 10);
        int min = mCurrentMove.GetProperty(MartialMoveProperty.CastDistanceMin);
        if (min > data)
        {
            mContainer["CastDistanceMinInputField"].InputField.text = data.ToString();
            mCurrentMove.SetProperty(MartialMoveProperty.CastDistanceMin, data);
        }
        mCurrentMove.SetProperty(MartialMoveProperty.CastDistanceMax, data);
        mContainer["CastDistanceMaxInputField"].InputField.text = data.ToString();
    }

    /// <summary>
    /// Worked example: typing 0 stores 1, and max is raised when it is below the new min.
    /// </summary>
    private void OnCounterDistanceMinInputFieldEndEdit(string content)
    {
        if (mContainer["CounterDistanceMinInputField"].InputField.wasCanceled)
		    {
                GameTempValue.CanCancel = false;
		    }
        int.TryParse(content, out int data);
        // Counter distance starts at 1, not 0.
        data = Mathf.Clamp(data, 1, 10);
        int max = mCurrentMove.GetProperty(MartialMoveProperty.CounterDistanceMax);
        if (max < data)
        {
            mContainer["CounterDistanceMaxInputField"].InputField.text = data.ToString();
            mCurrentMove.SetProperty(MartialMoveProperty.CounterDistanceMax, data);
        }
        mCurrentMove.SetProperty(MartialMoveProperty.CounterDistanceMin, data);
        mContainer["CounterDistanceMinInputField"].InputField.text = data.ToString();
    }

    /// <summary>
    /// Worked example: typing 12 stores 10, and min is lowered when it is above the new max.
    /// </summary>
    private void OnCounterDistanceMaxInputFieldEndEdit(string content)
    {
        if (mContainer["CounterDistanceMaxInputField"].InputField.wasCanceled)
		    {
                GameTempValue.CanCancel = false;
		    }
        int.TryParse(content, out int data);
        data = Mathf.Clamp(data, 1, 10);
        int min = mCurrentMove.GetProperty(MartialMoveProperty.CounterDistanceMin);
        if (min > data)
        {
            mContainer["CounterDistanceMinInputField"].InputField.text = data.ToString();
            mCurrentMove.SetProperty(MartialMoveProperty.CounterDistanceMin, data);
        }
        mCurrentMove.SetProperty(MartialMoveProperty.CounterDistanceMax, data);
        mContainer["CounterDistanceMaxInputField"].InputField.text = data.ToString();
    }

    /// <summary>
    /// Stores the area type and locks the cast distance for types 1 and 4. UpdateMovesInfo also
    /// calls this when it loads a move.
    /// </summary>
    private void OnCastAreaTypeDropdownValueChanged(int value)
    {
        mCurrentMove.SetProperty(MartialMoveProperty.CastAreaType, value);

        // Area types 1 and 4 lock the cast distance at 0. The tooltip says that lines and fans
        // cannot set it.
        bool distanceActive = !(value == 1 || value == 4);
        mContainer["CastDistanceMinInputField"].InputField.interactable = distanceActive;
        mContainer["CastDistanceMaxInputField"].InputField.interactable = distanceActive;
        // A lock writes 0 to both distances and to both fields.
        if (!distanceActive)
        {
            mCurrentMove.SetProperty(MartialMoveProperty.CastDistanceMin, 0);
            mCurrentMove.SetProperty(MartialMoveProperty.CastDistanceMax, 0);
            mContainer["CastDistanceMinInputField"].InputField.text = "0";
            mContainer["CastDistanceMaxInputField"].InputField.text = "0";
        }
    }

    private void OnCastTeamFilterDropdownValueChanged(int value)
    {
        mCurrentMove.SetProperty(MartialMoveProperty.CastTeamFilter, value);
    }

    /// <summary>
    /// Stores the cast area radius of the current move.
    /// </summary>
    private void OnCastAreaRadiusInputFieldEndEdit(string content)
    {
        if (mContainer["CastAreaRadiusInputField"].InputField.wasCanceled)
		    {
                GameTempValue.CanCancel = false;
		    }
        // Empty or non-numeric radius text leaves the stored value as it was.
        if (!string.IsNullOrEmpty(content))
        {
            if (int.TryParse(content, out int radius))
            {
                // Unlike the distance fields, the parsed radius is stored as typed, and the field
                // text is not rewritten.
                mCurrentMove.SetProperty(MartialMoveProperty.CastAreaRadius, radius);
            }
        }
    }

    /// <summary>
    /// These toggles store their state as a 1 or 0 move property.
    /// </summary>
    private void OnNoCriticalHitToggleValueChanged(bool isOn)
    {
        mCurrentMove.SetProperty(MartialMoveProperty.NoCriticalHit, isOn ? 1 : 0);
    }

    /// <summary>
    /// UseOnce is a plain field on the move, not a property.
    /// </summary>
    private void OnUseOnceToggleValueChanged(bool isOn)
    {
        mCurrentMove.UseOnce = isOn;
    }

    private void OnMoveToCastPointToggleValueChanged(bool isOn)
    {
        mCurrentMove.SetProperty(MartialMoveProperty.MoveToCastPoint, isOn ? 1 : 0);
    }

    /// <summary>
    /// Creates a skill in the selected catalog, or in the default catalog when nothing is selected.
    /// </summary>
    public void OnAddSkillBtnClick()
    {
        TreeNode<ITreeViewCustomItem> selectedNode = CatalogTree.SelectedNode;
        if (selectedNode == null)
        {
            foreach (TreeNode<ITreeViewCustomItem> catalog in CatalogTree.Nodes)
            {
                // With nothing selected, the new skill goes into the default catalog.
                if ((catalog.Item as TreeViewCustomCatalog).IsDefault)
                {
                    selectedNode = catalog;
                    break;
                }
            }
        }

        // Runs with the id from the generator or the prompt. Empty ids are ignored.
        Action<string> doAfter = (newID) =>
        {
            if (string.IsNullOrEmpty(newID))
            {
                return;
            }

            // The id passes through Util.CheckInfoID with mModID before the duplicate check.
            newID = Util.CheckInfoID(newID, mModID);
            // An id that is already in use shows a prompt instead.
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(newID) == null)
            {
                var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.AddMartialSkill(newID, mModID);
                // If the selection is a skill, its parent catalog is used. If it is a catalog,
                // that catalog is used.
                var newCatalogNode = selectedNode.Parent ?? selectedNode;
                // A mod skill is placed in the mod catalog with the same name.
                if (martialInfo.ModID > 0 && !newCatalogNode.Item.IsModCatalog())
                {
                    newCatalogNode = CatalogTree.FindCatalogNode(newCatalogNode.Item.GetName(), true);
                }
                // The catalog node's item gives the catalog name the skill is stored under.
                var newCatalog = newCatalogNode.Item as TreeViewCustomCatalog;
                // Catalog is set before SaveMartialInfo, so the saved skill carries it.
                martialInfo.Catalog = newCatalog.Name;
                // The tree item holds the mod id, the skill id and the display name.
                var item = new TreeViewCustomItem(TreeViewCustomItemType.Martial, martialInfo.ModID, martialInfo.ID, martialInfo.GetName());
                var newSkillNode = new TreeNode<ITreeViewCustomItem>(item, null, false);
                newCatalogNode.Nodes.Add(newSkillNode);
                CatalogTree.ScrollTo(newSkillNode);
                // Selecting the new node runs NodeSelected, which loads the skill into the editor.
                CatalogTree.SelectNode(newSkillNode);
                SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveMartialInfo(martialInfo);
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "已存在相同ID的武功",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes,
                });
            }
        };
        // Without a mod, the next id is generated and no prompt is shown. Mods prompt for the id.
        if (ModManager.CurModID == 0)
        {
            // Base content gets the next generated id and skips the prompt.
            string suggestID = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextStringId("Martial");
            doAfter(suggestID);
        }
        else
        {
            // Mods type the id, starting from empty text.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, doAfter));
        }
    }

    /// <summary>
    /// Clones the selected skill under a new id into the same catalog, or into the mod catalog of
    /// that name.
    /// </summary>
    public void OnCloneSkillBtn()
    {
        if (mMartialInfo != null)
        {
            Action<string> doAfter = (newID) =>
            {
                if (string.IsNullOrEmpty(newID))
                {
                    return;
                }

                newID = Util.CheckInfoID(newID, mModID);
                var skillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
                // The duplicate check looks in the model's full skill dictionary.
                if (!skillDict.ContainsKey(newID))
                {
                    // CloneMartial gets the source skill, the new id and the mod id.
                    var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.CloneMartial(mMartialInfo, newID, mModID);
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveMartialInfo(martialInfo);
                    // The selected node is this skill's node, so its parent is the source catalog.
                    var newCatalogNode = CatalogTree.SelectedNode.Parent;
                    if (martialInfo.ModID > 0 && !newCatalogNode.Item.IsModCatalog())
                    {
                        newCatalogNode = CatalogTree.FindCatalogNode(newCatalogNode.Item.GetName(), true);
                    }
                    var newCatalog = newCatalogNode.Item as TreeViewCustomCatalog;
                    martialInfo.Catalog = newCatalog.Name;
                    var item = new TreeViewCustomItem(TreeViewCustomItemType.Martial, martialInfo.ModID, martialInfo.ID, martialInfo.GetName());
                    var newSkillNode = new TreeNode<ITreeViewCustomItem>(item, null, false);
                    newCatalogNode.Nodes.Add(newSkillNode);
                    CatalogTree.ScrollTo(newSkillNode);
                    CatalogTree.SelectNode(newSkillNode);
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                    {
                        Content = "已存在相同ID的武功",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                }
            };
            if (ModManager.CurModID == 0)
            {
                string suggestID = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextStringId("Martial");
                doAfter(suggestID);
            }
            else
            {
                // The prompt starts with the source skill's id.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mMartialInfo.ID, TMP_InputField.LineType.MultiLineSubmit, doAfter));
            }
        }
    }

    /// <summary>
    /// Edits the skill name and copies it into the tree item's Name.
    /// </summary>
    public void OnSkillNameBtnClick()
    {
        if (mMartialInfo != null)
        {
            Action<string> doAfter = (value) =>
            {
                mMartialInfo.GetLanguageData().SetText("Name", value);
                mContainer["SkillNameBtn"]["Text"].Text.text = mMartialInfo.GetName();
                // The selected node is taken to be this skill's node.
                var treeViewItem = CatalogTree.SelectedNode;
                var item = treeViewItem.Item as TreeViewCustomItem;
                item.Name = value;
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mMartialInfo.GetName(), doAfter, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Edits the skill description and refreshes its label.
    /// </summary>
    public void OnSkillDescBtnClick()
    {
        if (mMartialInfo != null)
        {
            Action<string> doAfter = (value) =>
            {
                mMartialInfo.GetLanguageData().SetText("Desc", value);
                mContainer["SkillDescBtn"]["Text"].Text.text = mMartialInfo.GetDesc();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mMartialInfo.GetDesc(), doAfter, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Appends a new attack effect to the skill and rebuilds the rows.
    /// </summary>
    void OnAddHitEffectBtn()
    {
        mMartialInfo.AddAttackEffect();
        UpdateAttackEffectList();
    }

    /// <summary>
    /// Appends a new defence effect to the skill and rebuilds the rows.
    /// </summary>
    void OnAddDefenceEffectBtn()
    {
        mMartialInfo.AddDefenceEffect();
        UpdateDefenceEffectList();
    }

    /// <summary>
    /// Saves the selected skill, then matches the move nodes to the saved ids, then saves the
    /// formulas of the skill's mod.
    /// </summary>
    void OnSaveMartialBtnClick()
    {
        if (mMartialInfo != null)
        {
            SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveMartialInfo(mMartialInfo);
            // Comes after SaveMartialInfo so the trees pick up the ids the save leaves in the
            // lists.
            UpdateMoveList();
            SingletonMonoBehaviour<FormularModel>.Instance.SaveByEditor(mMartialInfo.ModID);
        }
    }

    /// <summary>
    /// Passes mModID to both save-all calls. Nodes are matched only while a skill is shown.
    /// </summary>
    public void OnSaveAllBtnClick()
    {
        SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveAllMartialInfos(mModID);
        SingletonMonoBehaviour<FormularModel>.Instance.SaveByEditor(mModID);
        if (mMartialInfo != null)
        {
            UpdateMoveList();
        }
    }

    /// <summary>
    /// Plays an anim of the selected skill in the preview. Ids with no anim info are ignored.
    /// </summary>
    void PlayAnim(int animInfoID)
    {
        if (mMartialInfo != null)
        {
            var animInfo = mMartialInfo.GetAnimInfo(animInfoID);
            if (animInfo != null)
            {
                BattleManager.Instance.MartialPreviewRoot.PlayAnim(animInfo);
            }
        }
    }

    /// <summary>
    /// Asks for confirmation, then removes the skill from the model and its node from the tree.
    /// </summary>
    void OnDeleteBtn()
    {
        if (mMartialInfo != null)
        {
            // While editing a mod, base game skills cannot be deleted.
            if (mModID > 0 && mMartialInfo.ModID == 0)
            {
                return;
            }
            Action<bool> doSomething = (confirm) =>
            {
                if (confirm)
                {
                    // The model call comes first, and then the node is removed from its catalog.
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.SetMartialID(mMartialInfo.ID, null);
                    var catalogNode = CatalogTree.SelectedNode.Parent;
                    catalogNode.Nodes.Remove(CatalogTree.SelectedNode);
                }
            };
            // The prompt text names the skill id.
            string content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mMartialInfo.ID);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = content,
                Callback = doSomething,
                Buttons = PromptButton.OkayCancel
            });
        }
    }

    /// <summary>
    /// Copies the selected move node when its data allows copying. Only the first active toggle is
    /// looked at.
    /// </summary>
    void CopyMoveNode()
    {
        foreach (CustomToggle toggle in mMovesToggleGroup.ActiveToggles())
        {
            TreeViewNode node = toggle.transform.GetComponentInParent<TreeViewNode>();
            if (node.Data.CheckAttributes(TreeViewAttributes.Copy))
            {
                mCopiedMartialID = mMartialInfo.ID;
                // Stores a clone made with CloneObject(true) and the source skill id.
                mCopiedMove = mMartialInfo.GetMoveInfo((node.Data.mContent as EditorMoveData).moveID).CloneObject(true);
            }
            break;
        }
    }

    /// <summary>
    /// Pastes the copied move into the tree that was clicked last, under the selected root or under
    /// the selected move's root.
    /// </summary>
    void PasteMoveNode()
    {
        if (mCopiedMove != null)
        {
            TreeViewNode node = null;
            foreach (CustomToggle toggle in mMovesToggleGroup.ActiveToggles())
            {
                node = toggle.transform.GetComponentInParent<TreeViewNode>();
                // 只选一个
                break;
            }
            if (node != null)
            {
                // A move can only be pasted into the tree of its own kind.
                if ((int)mCopiedMove.MovesType == mMovesTreeFlag)
                {
                    // The passive limit is checked before CloneMoves, so no clone is made when it
                    // is reached.
                    if (node.Parent == null)
                    {
                        EditorMoveRoot rootData = node.Data.mContent as EditorMoveRoot;
                        // Pasting keeps the limit of one passive move per type.
                        if (mMovesTreeFlag == 2 && mMartialInfo.PassiveMovesListMap[rootData.SkillType].Count > 0)
                        {
                            return;
                        }
                    }
                    else
                    {
                        EditorMoveRoot rootData = node.Parent.Data.mContent as EditorMoveRoot;
                        if (mMovesTreeFlag == 2 && mMartialInfo.PassiveMovesListMap[rootData.SkillType].Count > 0)
                        {
                            return;
                        }
                    }

                    // The clone may return null, and then nothing is added.
                    MartialMoveInfo moveInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.CloneMoves(mMartialInfo, mCopiedMartialID, mCopiedMove);
                    if (moveInfo != null)
                    {
                        EditorMoveData newNodeData = new EditorMoveData()
                        {
                            SkillID = mMartialInfo.ID,
                            moveID = moveInfo.ID,
                        };

                        // For a root the new node goes under it, and for a move it goes under that
                        // move's parent.
                        if (node.Parent == null)
                        {
                            EditorMoveRoot rootData = node.Data.mContent as EditorMoveRoot;
                            moveInfo.SkillType = rootData.SkillType;
                            node.mTreeView.AddNode(newNodeData.Convert(), node);
                            // The list map follows the flag, which the check above made equal to
                            // the copied move's type.
                            switch (mMovesTreeFlag)
                            {
                                case 0:
                                    mMartialInfo.NormalMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                                    break;
                                case 1:
                                    mMartialInfo.ActiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                                    break;
                                case 2:
                                    mMartialInfo.PassiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                                    break;
                            }
                        }
                        else
                        {
                            EditorMoveRoot rootData = node.Parent.Data.mContent as EditorMoveRoot;

                            switch (mMovesTreeFlag)
                            {
                                case 0:
                                    moveInfo.SkillType = rootData.SkillType;
                                    node.mTreeView.AddNode(newNodeData.Convert(), node.Parent);
                                    mMartialInfo.NormalMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                                    break;
                                case 1:
                                    moveInfo.SkillType = rootData.SkillType;
                                    node.mTreeView.AddNode(newNodeData.Convert(), node.Parent);
                                    mMartialInfo.ActiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                                    break;
                                case 2:
                                    moveInfo.SkillType = rootData.SkillType;
                                    node.mTreeView.AddNode(newNodeData.Convert(), node.Parent);
                                    mMartialInfo.PassiveMovesListMap[rootData.SkillType].Add(moveInfo.ID);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles keys every frame while the panel is open, not covered and no input field has focus.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        if (!SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out _) && !SingletonMonoBehaviour<UIManager>.Instance.IsFocusOnInputField())
        {
            //复制粘贴
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.C))
				{
                    CopyMoveNode();
				} 
                else
				{
                    if (Input.GetKeyDown(KeyCode.V))
                    {
                        PasteMoveNode();
                    }
                }
            }
            // F2 acts on the catalog tree selection whether or not Control is held.
            if (Input.GetKeyDown(KeyCode.F2))
            {
                var selectedNode = CatalogTree.SelectedNode;
                // F2 renames a catalog. The default catalog and catalogs of the other kind, mod or
                // base, cannot be renamed.
                if (selectedNode != null && selectedNode.Item is TreeViewCustomCatalog catalog && !catalog.IsDefault && catalog.IsMod == (mModID != 0))
                {
                    // Renames the catalog to value. Empty names are ignored.
                    Action<string> cb = (value) =>
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            return;
                        }
                        // Catalog names only need to be unique among catalogs of the same kind,
                        // mod or base.
                        bool exists = false;
                        foreach (TreeNode<ITreeViewCustomItem> catalogNode in CatalogTree.Nodes)
                        {
                            var c = catalogNode.Item as TreeViewCustomCatalog;
                            if (c.IsMod == catalog.IsMod && c.Name == value)
                            {
                                exists = true;
                                break;
                            }
                        }
                        // A name that is already used by a catalog of the same kind is ignored.
                        if (exists)
                        {
                            return;
                        }

                        // Every skill in the catalog gets the new catalog name.
                        foreach (TreeNode<ITreeViewCustomItem> node in selectedNode.Nodes)
                        {
                            var item = node.Item as TreeViewCustomItem;
                            MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.StringID);
                            skillInfo.Catalog = value;
                        }
                        catalog.Name = value;

                        // Catalogs are sorted again after the rename.
                        CatalogTree.Nodes.Sort(CatalogTree.GetComparison());
                    };

                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("修改分类名", catalog.Name, TMP_InputField.LineType.MultiLineSubmit, cb));
                }
            }
        }
    }

    /// <summary>
    /// Event keys in dropdown order: option i of the add-trigger dropdown is mTriggerEventList[i].
    /// </summary>
    private List<string> mTriggerEventList;
    /// <summary>
    /// Mod being edited, set in Show. It is 0 when editing base content.
    /// </summary>
    private ulong mModID;

    /// <summary>
    /// Rebuilds the add-trigger dropdown with the events the current move has no trigger for.
    /// </summary>
    void UpdateTriggerDropdownOptions()
    {
        Dropdown dropdown = mContainer["ContentRoot/MaritalInfoRoot/MovesInfoRoot/Viewport/content/TriggerRoot/PropertiesRoot/Scroll View/Viewport/TriggerList/AddRoot/AddTriggerBtn"].Dropdown;
        dropdown.ClearOptions();
        mTriggerEventList.Clear();
        // Only events the move does not already use are offered. mTriggerEventList keeps the
        // dropdown index for each event.
        foreach (string eventKey in SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MoveTriggerEventList)
        {
            if (mCurrentMove.TriggerMap == null || !mCurrentMove.TriggerMap.ContainsKey(eventKey))
            {
                // The option label is the event's function config name.
                var config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(eventKey);
                dropdown.options.Add(new Dropdown.OptionData(config.Name));
                mTriggerEventList.Add(eventKey);
            }
        }
    }

    /// <summary>
    /// Adds an empty trigger and its language data for the chosen event, then refreshes the list
    /// and the dropdown.
    /// </summary>
    void OnTriggerDropdown(int value)
    {
        // A new trigger starts with the id default, the skill's mod id and empty condition and
        // action lists.
        var trigger = new Trigger()
        {
            ID = "default",
            ModID = mMartialInfo.ModID,
            mConditions = new List<CustomFunction>(),
            mActions = new List<CustomFunction>(),
        };
        if (mCurrentMove.TriggerMap == null)
        {
            mCurrentMove.TriggerMap = new Dictionary<string, Trigger>();
        }
        // value indexes mTriggerEventList, which has to be the list built for the dropdown's
        // current options.
        mCurrentMove.TriggerMap[mTriggerEventList[value]] = trigger;
        // The move's language node is found by move id, and its child map is created on first use.
        LanguageData martialLanguageData = mLanguageData[mCurrentMove.ID.ToString()];
        if (martialLanguageData.ChildMap == null)
        {
            martialLanguageData.ChildMap = new Dictionary<string, LanguageData>();
        }
        var languageData = new LanguageData()
        {
            ID = "default",
            Map = new Dictionary<string, string>(),
            Type = 13
        };
        // Each trigger's language data is stored under the move's language node, with the event
        // key as its key.
        martialLanguageData.ChildMap[mTriggerEventList[value]] = languageData;
        // The trigger is linked to the language data stored under its event key.
        trigger.SetLanguageData(languageData);
        UpdateTriggerList();
        UpdateTriggerDropdownOptions();
    }

    /// <summary>
    /// Rebuilds one row per trigger of the current move, with remove, edit and change-event
    /// buttons.
    /// </summary>
    void UpdateTriggerList()
    {
        TriggerList.Clear(true);
        if (mCurrentMove.TriggerMap != null)
        {
            // The local functions and lambdas of each row capture item for that row.
            foreach (var item in mCurrentMove.TriggerMap)
            {
                var eventConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(item.Key);
                var container = mContainer[TriggerList.InstantiateItem()];
                container["EventBtn"]["Text"].Text.text = eventConfig.Name;
                // The tooltip shows only when the event config has a comment.
                if (eventConfig.Comment != null)
                {
                    container["tooltip"].Active = true;
                    container["tooltip"].ToolTip.Init(PanelEnum.ToolTip, eventConfig.Comment);
                }
                else
                {
                    container["tooltip"].Active = false;
                }

                // Removes the trigger and its language entry. An empty map becomes null.
                void RemoveTrigger()
                {
                    mCurrentMove.TriggerMap.Remove(item.Key);
                    mLanguageData[mCurrentMove.ID.ToString()].ChildMap?.Remove(item.Key);
                    if (mCurrentMove.TriggerMap.Count == 0)
                    {
                        mCurrentMove.TriggerMap = null;
                    }
                    UpdateTriggerDropdownOptions();
                    UpdateTriggerList();
                }

                // Opens the single trigger editor with the trigger and its language data.
                void OpenEditor()
                {
                    SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorSingleTrigger, item.Value, null, mLanguageData[mCurrentMove.ID.ToString()].ChildMap[item.Key]);
                }

                Action<string> ChangeTriggerEvent = (key) =>
                {
                    if (key == item.Key)
                    {
                        return;
                    }
                    var martialLanguageData = mLanguageData[mCurrentMove.ID.ToString()];
                    // When the target event already has a trigger, the two triggers swap events.
                    // Otherwise the trigger just moves to the new key.
                    if (mCurrentMove.TriggerMap.TryGetValue(key, out Trigger oldTrigger))
                    {
                        // Worked example: trigger A is on event X and trigger B on event Y, and A
                        // is moved to Y. Then X holds B and Y holds A.
                        mCurrentMove.TriggerMap[item.Key] = oldTrigger;
                        martialLanguageData.ChildMap[item.Key] = oldTrigger.GetLanguageData();
                    }
                    else
                    {
                        mCurrentMove.TriggerMap.Remove(item.Key);
                        martialLanguageData.ChildMap.Remove(item.Key);
                    }
                    mCurrentMove.TriggerMap[key] = item.Value;
                    martialLanguageData.ChildMap[key] = item.Value.GetLanguageData();
                    UpdateTriggerDropdownOptions();
                    UpdateTriggerList();
                };

                container["RemoveBtn"].SetButtonOnClick(RemoveTrigger);

                container["EventBtn"].SetButtonOnClick(OpenEditor);

                // Opens a selection list of all move trigger events next to the event button. The
                // chosen key goes to ChangeTriggerEvent.
                container["ChangeBtn"].SetButtonOnClick(() =>
                {
                    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
                    // index 3 is the bottom-right corner, which anchors the list in screen space.
                    container["EventBtn"].rectTransform.GetWorldCorners(GlobalManager.Corners);
                    Vector2 side = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[3]);
                    float width = container["EventBtn"].rectTransform.rect.width;
                    Func<string, string> action = (value) =>
                    {
                        var funcionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(value);
                        return funcionConfig.Name;
                    };
                    // The list shows every move trigger event, labelled through the function
                    // config names.
                    PanelItemSelectionBase<string>.SetArgs(UIDirection.TopRight, side, width, SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MoveTriggerEventList, action, ChangeTriggerEvent);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.StringItemSelection);
                });
            }
        }
    }
}

/*
 * Edits the modifier records held by ModifierModel through a panel with a catalog tree and several
 * editing panes. Selecting a tree node stores its ID in mCurModifierID, and UpdateModifierInfo
 * redraws every pane from that record. Most handlers wired in Init fetch the record again by that
 * ID when they fire and write the change straight into it, so edits live in the model until a save
 * button writes them out. The state, flag and refresh-type toggles are created once and later
 * matched to data by list position, so their build and redraw loops must walk the same order.
 * Trigger rows rely on TriggerMap and the language ChildMap sharing keys. An instantiated icon rig
 * renders into a render texture, which OnCreateIconBtn can save as a PNG.
 */
using UnityEngine;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// Init builds the widgets and wires the handlers, and UnInit releases the pooled lists and the
/// icon rig that Init created. Show and Hide bracket each opening of the panel.
/// </summary>
public class PanelEditorModifier : PanelBase
{
    /// <summary>
    /// Toolbar host. The order in which Init creates buttons sets the indices that ShowButton uses,
    /// so inserting a button shifts the index Show hides.
    /// </summary>
    public EditorPanel EditorPanel;
    /// <summary>
    /// One row per ID in the current record's AvoidModifierList. Right-clicking a row removes that
    /// ID.
    /// </summary>
    public ItemList AvoidModifierList;
    public ItemList EffectList;
    /// <summary>
    /// One row per entry in the current record's TriggerMap, rebuilt by UpdateTriggerList.
    /// </summary>
    public ItemList TriggerList;
    /// <summary>
    /// Code here treats the tree as two levels: top-level nodes hold TreeViewCustomCatalog and
    /// their children hold TreeViewCustomItem. The casts in the rename, add and validate code
    /// depend on that shape.
    /// </summary>
    public TreeViewCustom CatalogTree;
    /// <summary>
    /// Fills the tree in UpdateCatalogList and is cleared in Hide.
    /// </summary>
    public TreeViewCustomData TreeViewData;
    /// <summary>
    /// Rows for the record's AttackEffectList, each with edit, remove and a reorder index field.
    /// </summary>
    public ItemList mAttackEffectList;
    /// <summary>
    /// Rows for the record's DefenceEffectList, built the same way as the attack rows.
    /// </summary>
    public ItemList mDefenceEffectList;
    public ToolTip StackTooltip;
    public ToolTip GroupTooltip;
    public CharacterPropertyEdit PropertyEditComponent;

    /// <summary>
    /// Key every handler uses to fetch the ModifierInfo. Show sets it from its arguments. Node
    /// selection sets it to the item's StringID, or to string.Empty when a catalog is selected.
    /// </summary>
    string mCurModifierID;
    /// <summary>
    /// Pooled list of the keys of ModifierStateInfoMap in enumeration order. It also fixes the
    /// order of the items in mStateItemList.
    /// </summary>
    List<int> StateValues;
    ItemList mStateItemList;
    /// <summary>
    /// Flag toggles, one per ModifierFlags value in Enum.GetValues order.
    /// </summary>
    ItemList mFlagList;
    /// <summary>
    /// Refresh-type toggles, one per ModifierRefreshType value in Enum.GetValues order.
    /// </summary>
    ItemList RefreshTypeList;
    /// <summary>
    /// Event keys parallel to the trigger dropdown's options, so entry i is the event for option i.
    /// </summary>
    List<string> mTriggerEventList;
    /// <summary>
    /// Wrapper around the instantiated icon rig. Its Image, Name label and Camera are reached by
    /// child name.
    /// </summary>
    TransformContainer ModifierIconContainer;
    TMP_InputField IconNameInputField;
    TMP_InputField TextureNameInputField;
    /// <summary>
    /// Target texture of the rig camera, read back by OnCreateIconBtn.
    /// </summary>
    RenderTexture ModifierRT;
    /// <summary>
    /// Optional selection callback from Show. When set, OnConfirm passes it the current ID.
    /// </summary>
    Action<string> mCallback;

    /// <summary>
    /// CurrentImage and PreviewImage both show the icon. UpdateIconImage sets them the same way.
    /// </summary>
    public Image CurrentImage;
    public Image PreviewImage;

    /// <summary>
    /// Ends with a slash, so a file name can be appended directly.
    /// </summary>
    string ModifierPNGResourcePath;



    /// <summary>
    /// Wires each widget to a handler. The lambdas fetch the record when they fire rather than
    /// capturing it here, so they act on whatever modifier is selected at that moment.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        // Buttons get indices 0 to 5 in creation order: add, duplicate, save current, save all,
        // delete, and select current effect.
        EditorPanel.CreateButton("添加", OnAddModifierBtnClick);
        EditorPanel.CreateButton("复制", OnDuplicateBtn);
        EditorPanel.CreateButton("保存当前", OnSaveBtnClick);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtn);
        EditorPanel.CreateButton("删除", OnDeleteModifierBtnClick);


        EditorPanel.CreateButton("选择当前效果", OnConfirm);

        // Each ItemList is initialised before rows are instantiated into it, here and for the
        // lists set up below.
        mAttackEffectList.Init();
        mDefenceEffectList.Init();

        TriggerList.Init();

        mContainer["AddHitEffectBtn"].SetButtonOnClick(OnAddHitEffectBtn);
        mContainer["AddDefenceEffectBtn"].SetButtonOnClick(OnAddDefenceEffectBtn);

        // The tooltip text says one modifier per group may be present, with higher levels
        // replacing lower ones and, at equal level, the newer replacing the older.
        GroupTooltip.Init(PanelEnum.ToolTip, "同一个效果分组的效果身上只能存在一个，遵循高级覆盖低级、平级时新效果覆盖旧效果的规则");
        // Per the formula in this tooltip, a bonus of 10 at 3 stacks with ratio 0.5 gives 10 * (1
        // + 2 * 0.5) = 20.
        StackTooltip.Init(PanelEnum.ToolTip, "堆叠系数影响堆叠效果的属性附加值，附加的属性公式为：附加属性值 * (1 + (层数 - 1) * 堆叠系数)");

        // In the editor Application.dataPath is the project's Assets folder, so base-game icons
        // land under Resources in the project.
        ModifierPNGResourcePath = Application.dataPath + "/Resources/ForAssetBundles/Game/Modifiers/ModifierPNG/";
        // Taken from the pool here and recycled in UnInit.
        mTriggerEventList = ListPool<string>.Get();

        // The two tab toggles switch the EffectRoot tab group. Only the toggle being turned on
        // acts, so the toggle turning off does not switch the tab back.
        mContainer["BasicToggle"].SetToggleOnValueChanged((bool isOn) => {
            if (isOn)
            {
                mContainer["EffectRoot"].TabGroup.Switch("CommonEffectRoot");
            }
        });
        mContainer["TriggerToggle"].SetToggleOnValueChanged((bool isOn) => {
            if (isOn)
            {
                mContainer["EffectRoot"].TabGroup.Switch("TriggerRoot");
            }
        });
        // Invoking the event runs the listener directly without changing the toggle's own state,
        // which opens the common-effect tab at start.
        mContainer["BasicToggle"].Toggle.onValueChanged.Invoke(true);

        AvoidModifierList.Init();
        // Opens the modifier picker. The chosen ID is added to the current record and the avoid
        // list is redrawn.
        mContainer["AddAvoidModifierBtn"].SetButtonOnClick(() => {
            Action<string> callback = (string value) =>
            {
                // The list is created lazily, so a record that never avoids anything keeps a null
                // AvoidModifierList.
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
                if (modifierInfo.AvoidModifierList == null)
                {
                    modifierInfo.AvoidModifierList = new List<string>();
                }
                // Duplicate IDs are ignored.
                if (!modifierInfo.AvoidModifierList.Contains(value))
                {
                    modifierInfo.AvoidModifierList.Add(value);
                }
                UpdateAvoidModifierList();
            };
            // The trailing null is passed through to UIManager.Open as an extra panel argument.
            UIManager.Instance.Open(PanelEnum.SelectModifier, callback, null);
        });

        EffectList.Init();

        // The state list comes from the container and is filled by InitStateItemList, which also
        // builds StateValues.
        mStateItemList = mContainer["StateItemList"].ItemList;
        InitStateItemList();
        mFlagList = mContainer["Flags"].ItemList;
        mFlagList.Init();

        // RefreshTypeList must be initialised before InitRefreshTypeList instantiates its items,
        // just as mFlagList is before InitFlagList.
        RefreshTypeList = mContainer["BaiscInfoRoot/Viewport/Content/RefreshTypes"].ItemList;
        RefreshTypeList.Init();
        InitFlagList();
        InitRefreshTypeList();

        mContainer["NameIDBtn"].SetButtonOnClick(OnNameIDBtnClick);
        mContainer["DescIDBtn"].SetButtonOnClick(OnDescIDBtnClick);
        mContainer["BattleDescBtn"].SetButtonOnClick(OnBattleDescBtn);
        mContainer["EffectDescIDBtn"].SetButtonOnClick(OnEffectDescIDBtnClick);
        mContainer["RemoveDescIDBtn"].SetButtonOnClick(OnRemoveDescIDBtnClick);
        // AddTriggerBtn is a dropdown. Choosing an option adds a trigger for that event through
        // OnTriggerDropdown.
        mContainer["AddTriggerBtn"].SetDropdownOnValueChanged(OnTriggerDropdown);
        mContainer["AddEffectBtn"].SetButtonOnClick(OnAddEffectBtn);


        // The rig is instantiated from a prefab and destroyed in UnInit. Its camera's target
        // texture is kept for icon capture.
        GameObject obj = Singleton<ResourcesManager>.Instance.GetInstance("ModifierIconRoot.prefab", string.Empty) as GameObject;
        ModifierIconContainer = new TransformContainer(obj.transform);
        ModifierRT = ModifierIconContainer["Camera"].GetComponent<Camera>().targetTexture;

        TextureNameInputField = mContainer["TextureNameInputField"].GetComponent<TMP_InputField>();
        // Appends the extension when missing, so "fire" becomes "fire.png". The rewritten text is
        // what OnCreateIconBtn later uses as the file name.
        TextureNameInputField.onEndEdit.AddListener((string fileName) => {
            if (!fileName.EndsWith(".png"))
            {
                fileName += ".png";
                TextureNameInputField.text = fileName;
            }
        });

        IconNameInputField = mContainer["IconNameInputField"].GetComponent<TMP_InputField>();
        // Writes the short name to the record, then mirrors the shown value onto the images and
        // the icon rig.
        IconNameInputField.onEndEdit.AddListener((string value) => {
            var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            if (modifierInfo != null)
            {
                // The short name is set first. If the input was empty, the name read back from
                // GetShortName is shown instead, because the short name must have a value.
                modifierInfo.SetShortName(value);
                //短名称必须有值
                if (string.IsNullOrEmpty(value))
                {
                    value = modifierInfo.GetShortName();
                    IconNameInputField.SetTextWithoutNotify(value);
                }
                // The name label on the current and preview images is only used for default icons.
                // A custom icon shows its own texture.
                if (modifierInfo.CustomIcon == false)
                {
                    mContainer[CurrentImage.transform]["name"].TextMeshProUGUI.text = value;
                    mContainer[PreviewImage.transform]["name"].TextMeshProUGUI.text = value;
                }
            }
            // The rig label is set even when no record is selected, so a typed name still appears
            // on icons rendered by OnCreateIconBtn.
            ModifierIconContainer["Name"].TextMeshProUGUI.text = value;
        });

        mContainer["CraeteIconBtn"].SetButtonOnClick(OnCreateIconBtn);
        mContainer["SelectIconBtn"].SetButtonOnClick(OnSelectIconBtn);

        // Turning the default-icon toggle off marks the record as using a custom icon.
        // UpdateIconRoot then redraws both toggles and the images.
        mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/ToggleRoot/DefaultIconToggle"].SetToggleOnValueChanged((bool isOn) => {
            var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            if (modifierInfo != null)
            {
                // Turning the default icon on clears TextureName, so a custom texture is not kept.
                modifierInfo.CustomIcon = !isOn;
                if (!modifierInfo.CustomIcon)
                {
                    modifierInfo.TextureName = null;
                }
                UpdateIconRoot(modifierInfo);
            }
        });
        // Tints only the rig's background image. Nothing is written to the record, so the colour
        // affects only PNGs rendered by OnCreateIconBtn. The picker opens with "#FF0000".
        mContainer["BgColorBtn"].SetButtonOnClick(() => {
            Action<string> callback = (string htmlString) =>
            {
                Color color;
                // If parsing fails, the colour stays at its default value.
                ColorUtility.TryParseHtmlString(htmlString, out color);
                ModifierIconContainer["Image"].Image.color = color;
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectColor, "#FF0000", callback);
        });

        // Same as the background colour button, but tints the rig's name label.
        mContainer["TextColorBtn"].SetButtonOnClick(() => {
            Action<string> callback = (string htmlString) =>
            {
                Color color;
                ColorUtility.TryParseHtmlString(htmlString, out color);
                ModifierIconContainer["Name"].TextMeshProUGUI.color = color;
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectColor, "#FF0000", callback);
        });

        // Opens the group editor for the current mod. The chosen group ID is stored on the record
        // and its name is shown on the button.
        mContainer["EditGroupBtn"].SetButtonOnClick(() => {
            Action<string> callback = (string groupID) =>
            {
                var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
                modiferInfo.GroupID = groupID;
                mContainer["EditGroupBtn"]["Name"].Text.text = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierGroup(groupID).Name;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorModifierGroup, Custom.Distribution.ModManager.CurModID, callback);
        });
        // Clearing sets GroupID to null, which UpdateModifierInfo also shows as an empty name.
        mContainer["ClearGroupBtn"].SetButtonOnClick(() => {
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.GroupID = null;
            mContainer["EditGroupBtn"]["Name"].Text.text = string.Empty;
        });

        // Non-numeric input falls back to 1 and the field is rewritten to match. The stack and
        // count fields below follow the same rule.
        mContainer["GroupInput"].SetInputFieldOnEndEdit((string value) => {
            int level;
            if (!int.TryParse(value, out level))
            {
                level = 1;
                mContainer["GroupInput"].InputField.text = "1";
            }
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.GroupLevel = level;
        });

        mContainer["MaxStackInput"].SetInputFieldOnEndEdit((string value) => {
            int maxStack;
            if (!int.TryParse(value, out maxStack))
            {
                maxStack = 1;
                mContainer["MaxStackInput"].InputField.text = "1";
            }
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.MaxStack = maxStack;
        });

        // float.TryParse without a format provider uses the current culture, so the accepted
        // decimal separator follows the system locale.
        mContainer["StackRatioInput"].SetInputFieldOnEndEdit((string value) => {
            float stackRatio;
            if (!float.TryParse(value, out stackRatio))
            {
                stackRatio = 1f;
                mContainer["StackRatioInput"].InputField.text = "1";
            }
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.StackRatio = stackRatio;
        });
        // Stores DamageRemoveCount. The attack field below stores AttackRemoveCount with the same
        // parse rule.
        mContainer["RemoveStackInput"].SetInputFieldOnEndEdit((string value) => {
            int removeStack;
            if (!int.TryParse(value, out removeStack))
            {
                removeStack = 1;
                mContainer["RemoveStackInput"].InputField.text = "1";
            }
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.DamageRemoveCount = removeStack;
        });
        mContainer["AttackRemoveStackInput"].SetInputFieldOnEndEdit((string value) => {
            int removeStack;
            if (!int.TryParse(value, out removeStack))
            {
                removeStack = 1;
                mContainer["AttackRemoveStackInput"].InputField.text = "1";
            }
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.AttackRemoveCount = removeStack;
        });


        // Stores EffectCount with the same fall-back to 1.
        mContainer["EffectCountInputField"].SetInputFieldOnEndEdit((string value) => {
            int effectCount;
            if (!int.TryParse(value, out effectCount))
            {
                effectCount = 1;
                mContainer["EffectCountInputField"].InputField.text = "1";
            }
            var modiferInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modiferInfo.EffectCount = effectCount;
        });

        mContainer["ShieldValueInputField"].SetInputFieldOnEndEdit((string value) => {
            int shieldValue;
            // A parse failure gives 0, and negatives are clamped to 0, so the shield is never
            // negative.
            int.TryParse(value, out shieldValue);
            shieldValue = Mathf.Max(shieldValue, 0);
            // The field is rewritten on every edit, so "007" is shown as "7" and "-5" as "0".
            mContainer["ShieldValueInputField"].InputField.text = shieldValue.ToString();
            var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            modifierInfo.ShieldValue = shieldValue;
        });

        // The ID field is display-only. IDs are fixed when a record is added or duplicated.
        mContainer["IDInputField"].InputField.interactable = false;
        // Collapsing a node also selects it.
        CatalogTree.NodeToggle.AddListener((node) => {
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });
        // Only item nodes load a record. Catalog nodes, or a null selection, fall to the else
        // branch.
        CatalogTree.NodeSelected.AddListener((selectedNode) => {
            if (selectedNode.Item is TreeViewCustomItem item)
            {
                mContainer["BaiscInfoRoot"].Active = true;
                mContainer["EffectRoot"].Active = true;
                mContainer["StateRoot"].Active = true;
                // The ID is set before UpdateModifierInfo, which looks the record up by it.
                mCurModifierID = item.StringID;
                UpdateModifierInfo();
            }
            else
            {
                // With a catalog or nothing selected, the current ID is cleared and the editing
                // panes are hidden.
                mCurModifierID = string.Empty;
                mContainer["BaiscInfoRoot"].Active = false;
                mContainer["EffectRoot"].Active = false;
                mContainer["StateRoot"].Active = false;
            }
        });
        // Renames the current modifier's catalog and moves its tree node under the matching
        // catalog node.
        mContainer["CatalogInputField"].SetInputFieldOnEndEdit((string value) => {
            // A cancelled edit clears GameTempValue.CanCancel, and the value then goes through the
            // same check below.
            if (mContainer["CatalogInputField"].InputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            // The catalog only changes for an effect of the mod being edited, with a non-empty
            // name that differs from the current one. Any other input restores the old text.
            if (modifierInfo.ModID == Custom.Distribution.ModManager.CurModID && value.Length > 0 && modifierInfo.Catalog != value)
            {
                modifierInfo.Catalog = value;
                // The node is moved between parents inside one update batch. FindCatalogNode
                // creates the target catalog if it is missing.
                CatalogTree.Nodes.BeginUpdate();

                // The selected node is taken to be the modifier being edited, which holds when
                // selection set mCurModifierID.
                var curNode = CatalogTree.SelectedNode;
                var preParent = CatalogTree.SelectedNode.Parent;
                preParent.Nodes.Remove(curNode);
                // The side passed is taken from the record (ModID not 0), so a mod modifier lands
                // in a mod catalog of that name.
                var newParent = FindCatalogNode(value, modifierInfo.ModID != 0);
                newParent.Nodes.Add(curNode);
                CatalogTree.Nodes.EndUpdate();
                // The moved node is only scrolled to and reselected when it is visible, meaning
                // its new parent is expanded.
                if (curNode.IsVisible && curNode.Parent.IsVisible)
                {
                    CatalogTree.ScrollTo(curNode);
                    CatalogTree.SelectNode(curNode);
                }
            }
            else
            {
                mContainer["CatalogInputField"].InputField.text = modifierInfo.Catalog;
            }
        });

        // Switching between the contain and avoid views redraws the state toggles from the other
        // mask.
        mContainer["StateRoot/ToggleRoot/Toggle1"].SetToggleOnValueChanged((bool isOn) => {
            var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            if (modifierInfo == null)
            {
                return;
            }
            UpdateStateItemList(modifierInfo);
        });

        // Initialised for modifier use here, and shown for the current ID in UpdateModifierInfo.
        PropertyEditComponent.Init(CharacterPropertyEdit.Usage.Modifier);
    }

    /// <summary>
    /// The pooled lists go back to the pool, and the icon rig that Init instantiated is destroyed.
    /// </summary>
    public override void UnInit()
    {
        PropertyEditComponent.UnInit();
        // StateValues was taken from the pool in InitStateItemList and mTriggerEventList in Init.
        ListPool<int>.Recycle(StateValues);
        ListPool<string>.Recycle(mTriggerEventList);
        Object.Destroy(ModifierIconContainer.transform.gameObject);
    }

    public override void Show(params object[] args)
    {
        // args[0] must be an Action<string> or null, because the cast throws for any other type.
        // args[1] becomes null when it is not a string.
        mCallback = (Action<string>)args[0];
        // Button 5 is the sixth created, "选择当前效果". It is only shown when a caller passed a
        // selection callback.
        EditorPanel.ShowButton(5, mCallback != null);
        // The ID is given to the tree data through UpdateCatalogList.
        mCurModifierID = args[1] as string;
        UpdateCatalogList();

        // The icon rig is active only while the panel is shown, and Hide deactivates it again.
        ModifierIconContainer.Active = true;
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Dropping the callback means a later Show without one cannot confirm into a previous caller.
    /// </summary>
    public override void Hide()
    {
        mCallback = null;
        ModifierIconContainer.Active = false;
        TreeViewData.Clear();
    }

    void UpdateCatalogList()
    {
        // Loads modifier entries into the tree, passing the current ID along.
        TreeViewData.UpdateData(TreeViewCustomItemType.Modifier, mCurModifierID);
    }

    /// <summary>
    /// Builds one toggle per modifier state. Each toggle edits ContainState or AvoidState depending
    /// on Toggle1.
    /// </summary>
    void InitStateItemList()
    {
        mStateItemList.Init();
        StateValues = ListPool<int>.Get();

        foreach (var item in SingletonMonoBehaviour<ModifierModel>.Instance.mGameData.ModifierStateInfoMap)
        {
            StateValues.Add(item.Key);
        }
        
        // StateValues fixes the order of the state items. UpdateStateItemList walks it by index,
        // so both loops must use this same list.
        foreach (ModifierState state in StateValues)
        {
            // The foreach above declares ModifierState as its element type, so each int key is
            // cast to that enum.
            var item = mStateItemList.InstantiateItem();
            var container = mContainer[item];
            container["StateName"].Text.text = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierStateDesc(state);
            // Each item gets the state's description as its label and its tooltip text.
            container.ToolTip.Init(PanelEnum.ToolTip, state.GetCustomTooltip());
            container.SetToggleOnValueChanged((bool isOn) => {
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
                if (modifierInfo == null)
                {
                    return;
                }
                // Toggle1 chooses which mask the state toggles edit. When on they edit
                // ContainState, when off AvoidState. UpdateStateItemList reads the same toggle to
                // redraw.
                if (mContainer["StateRoot/ToggleRoot/Toggle1"].Toggle.isOn)
                {
                    if (isOn)
                    {
                        // Bitwise set and clear touch only this state's bits. For example, mask
                        // 0b0010 with state 0b0100 becomes 0b0110, and clearing that state returns
                        // it to 0b0010.
                        modifierInfo.ContainState |= state;
                    }
                    else
                    {
                        modifierInfo.ContainState &= ~state;
                    }
                }
                else
                {
                    if (isOn)
                    {
                        modifierInfo.AvoidState |= state;
                    }
                    else
                    {
                        modifierInfo.AvoidState &= ~state;
                    }
                }
            });
        }
    }


    /// <summary>
    /// Syncs the default and custom toggles and the custom-icon controls to the record, then
    /// redraws both images.
    /// </summary>
    void UpdateIconRoot(ModifierInfo modifierInfo)
    {
        // Switch-off is allowed briefly so both toggles can be set without the group forcing one
        // back on, then it is restored.
        mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/ToggleRoot"].ToggleGroup.allowSwitchOff = true;
        // SetIsOnWithoutNotify keeps the default-icon handler from firing and writing the record
        // back.
        mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/ToggleRoot/DefaultIconToggle"].Toggle.SetIsOnWithoutNotify(!modifierInfo.CustomIcon);
        mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/ToggleRoot/CustomIconToggle"].Toggle.SetIsOnWithoutNotify(modifierInfo.CustomIcon);
        mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/ToggleRoot"].ToggleGroup.allowSwitchOff = false;

        // With the default icon, the custom texture controls are made non-interactable and the
        // texture preview is hidden.
        if (!modifierInfo.CustomIcon)
        {
            mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/CustomIconRoot"].CanvasGroup.interactable = false;
            mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/CustomIconRoot/TextureImage"].Active = false;
        }
        else
        {
            mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/CustomIconRoot"].CanvasGroup.interactable = true;
            mContainer["BaiscInfoRoot/Viewport/Content/TextureRoot/CustomIconRoot/TextureImage"].Active = true;
            // For a custom icon, the rig label is reset to the record's short name.
            ModifierIconContainer["Name"].TextMeshProUGUI.text = modifierInfo.GetShortName();
        }
        UpdateIconImage(modifierInfo);
    }

    /// <summary>
    /// Default icons use the shared border sprite tinted with the modifier's colour, plus a name
    /// label in its text colour. Custom icons hide the label, use a white tint and show the texture
    /// sprite.
    /// </summary>
    void UpdateIconImage(ModifierInfo modifierInfo)
    {

        if (!modifierInfo.CustomIcon)
        {
            CurrentImage.sprite = Custom.Util.GetSprite("modifier_border.png");
            CurrentImage.color = modifierInfo.GetModifierColor();
            mContainer[CurrentImage.transform]["name"].TextMeshProUGUI.text = modifierInfo.GetShortName();
            mContainer[CurrentImage.transform]["name"].TextMeshProUGUI.color = modifierInfo.GetModifierTextColor();
            mContainer[CurrentImage.transform]["name"].Active = true;
            PreviewImage.sprite = Custom.Util.GetSprite("modifier_border.png");
            PreviewImage.color = modifierInfo.GetModifierColor();
            mContainer[PreviewImage.transform]["name"].TextMeshProUGUI.text = modifierInfo.GetShortName();
            mContainer[PreviewImage.transform]["name"].TextMeshProUGUI.color = modifierInfo.GetModifierTextColor();
            mContainer[PreviewImage.transform]["name"].Active = true;
        }
        else
        {
            mContainer[CurrentImage.transform]["name"].Active = false;
            CurrentImage.color = Color.white;
            // A missing or empty TextureName, or a sprite that cannot be loaded, leaves the sprite
            // null. A UI Image with no sprite draws a plain rectangle in its colour, here white.
            if (!string.IsNullOrEmpty(modifierInfo.TextureName))
            {
                Sprite sprite = Custom.Util.GetSprite(modifierInfo.TextureName);
                if (sprite != null)
                {
                    CurrentImage.sprite = sprite;
                }
                else
                {
                    CurrentImage.sprite = null;
                }
            }
            else
            {
                CurrentImage.sprite = null;
            }


            // The preview image repeats the same custom-icon logic as the current image.
            mContainer[PreviewImage.transform]["name"].Active = false;
            PreviewImage.color = Color.white;
            if (!string.IsNullOrEmpty(modifierInfo.TextureName))
            {
                var sprite = Custom.Util.GetSprite(modifierInfo.TextureName);
                if (sprite != null)
                {
                    PreviewImage.sprite = sprite;
                }
                else
                {
                    PreviewImage.sprite = null;
                }
            }
            else
            {
                PreviewImage.sprite = null;
            }
        }
    }

    /// <summary>
    /// Redraws every pane from the record for mCurModifierID. For an unknown ID nothing is changed,
    /// so the panes keep their previous content.
    /// </summary>
    public void UpdateModifierInfo()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo != null) 
        {
            mContainer["IDInputField"].InputField.text = modifierInfo.ID.ToString();
            // The preview image's tooltip opens the modifier preview panel at a fixed position for
            // this record.
            mContainer["PreviewImage"].ToolTip.InitFixedPositionPanel(PanelEnum.ModifierPreview, modifierInfo);
            mContainer["CatalogInputField"].InputField.text = modifierInfo.Catalog;

            // Each text button shows the record's current localized text for its key.
            mContainer["NameIDBtn"]["Text"].Text.text = modifierInfo.GetText("Name");
            mContainer["DescIDBtn"]["Text"].Text.text = modifierInfo.GetText("Desc");
            mContainer["BattleDescBtn"]["Text"].Text.text = modifierInfo.GetText("BattleDesc");
            mContainer["EffectDescIDBtn"]["Text"].Text.text = modifierInfo.GetText("EffectDesc");

            mContainer["RemoveDescIDBtn"]["Text"].Text.text = modifierInfo.GetText("RemoveDesc");

            // Sets the text without raising onValueChanged.
            IconNameInputField.SetTextWithoutNotify(modifierInfo.GetShortName());
            UpdateIconRoot(modifierInfo);

            // Options are rebuilt before the rows. Both read TriggerMap, and the dropdown shows
            // only events that have no row.
            UpdateTriggerDropdownOptions();
            UpdateTriggerList();


            // The record's properties are shown through the shared property editor, keyed by the
            // current ID.
            PropertyEditComponent.Show(mCurModifierID, -1);

            // Effect rows are cleared and rebuilt from EffectOverTimes. A null list leaves the
            // pane empty.
            EffectList.Clear(true);
            if (modifierInfo.EffectOverTimes != null)
            {
                foreach (var item in modifierInfo.EffectOverTimes)
                {
                    InitEffectItem(item);
                }
            }


            UpdateStateItemList(modifierInfo);

            // The same exclusivity rules as in the flag toggle handler are applied on load, so
            // data saved with both flags set is normalised before the toggles are drawn.
            if (modifierInfo.HasFlag(ModifierFlags.MartialActive))
            {
                modifierInfo.flags &= ~ModifierFlags.Purgeable;
            }
            if (modifierInfo.HasFlag(ModifierFlags.Poison))
            {
                modifierInfo.flags &= ~ModifierFlags.IsBuff;
            }
            // Flags are redrawn after the normalisation above. Refresh types come next because
            // their visibility depends on HideInBattle.
            UpdateFlagList();
            UpdateRefreshTypeList();
            if (modifierInfo.GroupID == null)
            {
                mContainer["EditGroupBtn"]["Name"].Text.text = string.Empty;
            }
            else
            {
                // The null-conditional leaves the label empty when the group ID no longer resolves
                // to a group.
                mContainer["EditGroupBtn"]["Name"].Text.text = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierGroup(modifierInfo.GroupID)?.Name;
            }
            // Numeric fields are filled from the record. Their end-edit handlers in Init write
            // parsed values back.
            mContainer["GroupInput"].InputField.text = modifierInfo.GroupLevel.ToString();
            mContainer["MaxStackInput"].InputField.text = modifierInfo.MaxStack.ToString();
            mContainer["EffectCountInputField"].InputField.text = modifierInfo.EffectCount.ToString();
            mContainer["ShieldValueInputField"].InputField.text = modifierInfo.ShieldValue.ToString();
            mContainer["RemoveStackInput"].InputField.text = modifierInfo.DamageRemoveCount.ToString();
            mContainer["AttackRemoveStackInput"].InputField.text = modifierInfo.AttackRemoveCount.ToString();
            // float.ToString uses the current culture, matching how StackRatioInput parses the
            // value.
            mContainer["StackRatioInput"].InputField.text = modifierInfo.StackRatio.ToString();

            // The avoid, attack and defence lists are rebuilt last.
            UpdateAvoidModifierList();

            UpdateAttackEffectList();
            UpdateDefenceEffectList();
        }
    }

    /// <summary>
    /// Sets each state toggle from the mask Toggle1 selects. Writing without notify keeps the item
    /// handlers from writing the values back into the record.
    /// </summary>
    void UpdateStateItemList(ModifierInfo modifierInfo)
    {
        int index = 0;
        if (mContainer["StateRoot/ToggleRoot/Toggle1"].Toggle.isOn)
        {
            // Item indices follow StateValues order, matching InitStateItemList.
            foreach (int value in StateValues)
            {
                ModifierState state = (ModifierState)value;
                // GetItem(index) assumes mStateItemList has exactly one item per StateValues
                // entry, which InitStateItemList sets up.
                var stateContainer = mContainer[mStateItemList.GetItem(index++)];
                stateContainer.Toggle.SetIsOnWithoutNotify(modifierInfo.ContainStates(state));
            }
        }
        else
        {
            foreach (int value in StateValues)
            {
                ModifierState state = (ModifierState)value;
                var stateContainer = mContainer[mStateItemList.GetItem(index++)];
                stateContainer.Toggle.SetIsOnWithoutNotify(modifierInfo.IsStateAvoided(state));
            }
        }
    }

    /// <summary>
    /// Creates one toggle per ModifierFlags value. Each toggle sets or clears its bit on the
    /// current record and then applies the exclusivity rules.
    /// </summary>
    void InitFlagList()
    {
        var flags = System.Enum.GetValues(typeof(ModifierFlags));
        foreach (ModifierFlags flag in flags)
        {
            var item = mFlagList.InstantiateItem();
            var container = mContainer[item];
            container.ToolTip.Init(PanelEnum.ToolTip, flag.GetCustomTooltip());
            // Each toggle's label comes from the flag's ToChinese text.
            container["Name"].Text.text = flag.ToChinese();
            container.SetToggleOnValueChanged((bool isOn) => {
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
                if (isOn)
                {
                    modifierInfo.flags |= flag;
                }
                else
                {
                    modifierInfo.flags &= ~flag;
                }
                // Two pairs of flags are mutually exclusive. When either pair is both set,
                // Purgeable or IsBuff is cleared and the toggles are refreshed to show it.
                bool check = false;
                // Purgeable gives way to MartialActive and IsBuff gives way to Poison, so turning
                // on Purgeable while MartialActive is set is undone at once.
                if (modifierInfo.HasFlag(ModifierFlags.Purgeable | ModifierFlags.MartialActive))
                {
                    check = true;
                    modifierInfo.flags &= ~ModifierFlags.Purgeable;
                }
                if (modifierInfo.HasFlag(ModifierFlags.IsBuff | ModifierFlags.Poison))
                {
                    check = true;
                    modifierInfo.flags &= ~ModifierFlags.IsBuff;
                }
                if (check)
                {
                    // The redraw is needed because the cleared flag's toggle would otherwise still
                    // show on.
                    UpdateFlagList();
                }
                // Toggling HideInBattle either way resets RefreshType to 0. The refresh types are
                // hidden while the flag is set.
                if (flag == ModifierFlags.HideInBattle)
                {
                    // Setting RefreshType to 0 clears every refresh-type bit at once.
                    modifierInfo.RefreshType = 0;
                    UpdateRefreshTypeList();
                }
            });
        }
    }


    /// <summary>
    /// Creates one toggle per ModifierRefreshType value. Each toggle sets or clears its bit in the
    /// record's RefreshType mask.
    /// </summary>
    void InitRefreshTypeList()
    {
        var types = System.Enum.GetValues(typeof(ModifierRefreshType));
        foreach (ModifierRefreshType item in types)
        {
            var t = RefreshTypeList.InstantiateItem();
            var container = mContainer[t];
            container.ToolTip.Init(PanelEnum.ToolTip, item.GetCustomTooltip());
            container["Name"].Text.text = item.ToChinese();
            container.SetToggleOnValueChanged((bool isOn) => {
                var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
                if (isOn)
                {
                    modifierInfo.RefreshType |= item;
                }
                else
                {
                    modifierInfo.RefreshType &= ~item;
                }
            });
        }
    }

    /// <summary>
    /// Redraws the flag toggles without notify, so no handler runs and no exclusivity check
    /// repeats.
    /// </summary>
    void UpdateFlagList()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        var flags = System.Enum.GetValues(typeof(ModifierFlags));
        int index = 0;
        // Toggles are matched to flags by position in Enum.GetValues, the same order InitFlagList
        // used to create them.
        foreach (ModifierFlags flag in flags)
        {
            var item = mFlagList.GetItem(index++);
            var container = mContainer[item];
            container.Toggle.SetIsOnWithoutNotify(modifierInfo.HasFlag(flag));
        }
    }

    /// <summary>
    /// While HideInBattle is set, the refresh-type block is hidden and its toggles are left as they
    /// are. They are redrawn the next time the block is shown.
    /// </summary>
    void UpdateRefreshTypeList()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo.HasFlag(ModifierFlags.HideInBattle))
        {
            mContainer["BaiscInfoRoot/Viewport/Content/RefreshTypes"].Active = false;
        }
        else
        {
            mContainer["BaiscInfoRoot/Viewport/Content/RefreshTypes"].Active = true;
            var types = System.Enum.GetValues(typeof(ModifierRefreshType));
            int index = 0;
            // Toggles are matched by enum order, as created in InitRefreshTypeList.
            foreach (ModifierRefreshType type in types)
            {
                var item = RefreshTypeList.GetItem(index++);
                var container = mContainer[item];
                container.Toggle.SetIsOnWithoutNotify(modifierInfo.CheckRefreshType(type));
            }
        }
    }

    /// <summary>
    /// Rebuilds the avoid rows, each labelled with the referenced modifier's Name.
    /// </summary>
    void UpdateAvoidModifierList()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        AvoidModifierList.Clear(true);
        if (modifierInfo.AvoidModifierList != null)
        {
            foreach (string modifierID in modifierInfo.AvoidModifierList)
            {
                // Each listed ID is resolved to its record to get the label text.
                var tempModifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifierID);
                var container = mContainer[AvoidModifierList.InstantiateItem()];
                container["Text"].Text.text = tempModifierInfo.GetText("Name");
                // The right-click handler captures this record and this ID, then rebuilds the
                // whole list, replacing these rows.
                container.SetOnRightClick((GameObject go, PointerEventData eventData) => {
                    // The list is set to null when its last entry is removed, mirroring its lazy
                    // creation.
                    modifierInfo.AvoidModifierList.Remove(modifierID);
                    // Remove drops only the first matching entry. The add path skips duplicates,
                    // so there is one entry per ID.
                    if (modifierInfo.AvoidModifierList.Count == 0)
                    {
                        modifierInfo.AvoidModifierList = null;
                    }
                    UpdateAvoidModifierList();
                });
            }
        }
    }

    //效果项

    void InitEffectItem(EffectOverTime effectItem)
    {
        // The record is captured when the row is built, so the remove button acts on this record
        // even after the selection changes.
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        var container = mContainer[EffectList.InstantiateItem()];
        SetEffectItemText(effectItem, container);

        container["Button"].SetButtonOnClick(() => {
            Action<EffectOverTime> callback = (EffectOverTime effect) =>
            {
                // Fields are copied into the existing object rather than replacing it, so the
                // reference in EffectOverTimes stays valid for removal.
                effectItem.EffectOnTurnEnd = effect.EffectOnTurnEnd;
                // EffectOnTurnEnd through Value are copied field by field. The Value object keeps
                // its identity and only its Type and value change.
                effectItem.EffectFlag = effect.EffectFlag;
                effectItem.Cumulate = effect.Cumulate;
                effectItem.IsNegative = effect.IsNegative;
                effectItem.DamageType = effect.DamageType;
                effectItem.InjuryID = effect.InjuryID;
                effectItem.IsPercentage = effect.IsPercentage;
                effectItem.IsStack = effect.IsStack;
                effectItem.Value.Type = effect.Value.Type;
                effectItem.Value.value = effect.Value.value;
                // The label is rebuilt from the edited copy, which now matches effectItem's
                // fields.
                SetEffectItemText(effect, container);
            };
            // The editor receives the live effectItem. Changes reach the record only through the
            // callback.
            UIManager.Instance.OpenUnique(PanelEnum.EditorEffectOverTime, effectItem, callback);
        });
        container["RemoveBtn"].SetButtonOnClick(() => {
            // The list is set to null once empty, matching its lazy creation in OnAddEffectBtn.
            modifierInfo.EffectOverTimes.Remove(effectItem);
            if (modifierInfo.EffectOverTimes.Count == 0)
            {
                modifierInfo.EffectOverTimes = null;
            }
            // Removing the row by transform leaves the other rows and their handlers in place.
            EffectList.RemoveItem(container.transform);
        });
    }

    /// <summary>
    /// Builds a row label from the resource (气血 or 内力), the damage or heal, the value for fixed
    /// values (with % when percentage), and the damage type for health damage.
    /// </summary>
    void SetEffectItemText(EffectOverTime effectItem, TransformContainer container)
    {
        // The builder comes from a pool and is returned after its text is taken.
        var stringBuilder = Custom.Util.GetStringBuilder();
        if (effectItem.EffectFlag == 0)
        {
            stringBuilder.Append("气血");
        }
        else
        {
            stringBuilder.Append("内力");
        }
        if (effectItem.IsNegative)
        {
            stringBuilder.Append("伤害");
        }
        else
        {
            stringBuilder.Append("恢复");
        }
        // Only fixed values are shown in brackets. Other VariableValue types add nothing here.
        if (effectItem.Value.Type == VariableValueType.Value)
        {
            if (effectItem.IsPercentage)
            {
                stringBuilder.AppendFormat("({0}%)", effectItem.Value.value);
            }
            else
            {
                stringBuilder.AppendFormat("({0})", effectItem.Value.value);
            }
        }
        // For example, EffectFlag 0, IsNegative true, a fixed value of "5" and IsPercentage true
        // give "气血伤害(5%)" followed by " - " and the damage type's text.
        if (effectItem.EffectFlag == 0 && effectItem.IsNegative)
        {
            stringBuilder.AppendFormat(" - {0}", effectItem.DamageType.ToChinese());
        }
        container["Text"].TextMeshProUGUI.text = stringBuilder.ToString();
        Custom.Util.RecycleStringBuiler(stringBuilder);
    }

    /// <summary>
    /// Rebuilds the dropdown options and mTriggerEventList together, so option i and entry i always
    /// name the same event.
    /// </summary>
    void UpdateTriggerDropdownOptions()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        var dropdown = mContainer["AddTriggerBtn"].Dropdown;
        dropdown.ClearOptions();
        mTriggerEventList.Clear();
        foreach (string eventName in SingletonMonoBehaviour<ModifierModel>.Instance.mGameData.ModifierTriggerEventList)
        {

            // Only events without a trigger are offered. A null TriggerMap means none are used, so
            // every event is listed.
            if (modifierInfo.TriggerMap == null || !modifierInfo.TriggerMap.ContainsKey(eventName))
            {
                // Each option is labelled with the event's function-config name, with "指定"
                // replaced by "当前".
                var funcData = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(eventName);
                dropdown.options.Add(new Dropdown.OptionData(funcData.Name.Replace("指定", "当前")));
                mTriggerEventList.Add(eventName);
            }
        }
    }
    void OnTriggerDropdown(int value)
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        // A new trigger starts with ID "default", the record's ModID, and empty condition and
        // action lists.
        var trigger = new Trigger()
        {
            ID = "default",
            ModID = modifierInfo.ModID,
            mConditions = new List<CustomFunction>(),
            mActions = new List<CustomFunction>()
        };
        if (modifierInfo.TriggerMap == null)
        {
            // TriggerMap is created lazily. The remove handler sets it back to null when it
            // becomes empty.
            modifierInfo.TriggerMap = new Dictionary<string, Trigger>();
        }
        // The dropdown index maps into mTriggerEventList, which UpdateTriggerDropdownOptions fills
        // in the same order as the options. Both lists must be rebuilt together or the index will
        // pick the wrong event.
        modifierInfo.TriggerMap[mTriggerEventList[value]] = trigger;

        // The language child is created under the event key next to the trigger.
        var languageData = modifierInfo.GetLanguageData();
        if (languageData.ChildMap == null)
        {
            languageData.ChildMap = new Dictionary<string, LanguageData>();
        }
        var childLanguageData = new LanguageData()
        {
            ID = "default",
            Map = new Dictionary<string, string>(),
            Type = (int)LocalizationType.Trigger
        };
        // Each trigger gets its own language child stored under the event key. Removal and rename
        // code relies on this one-to-one pairing.
        languageData.ChildMap[mTriggerEventList[value]] = childLanguageData;
        // The trigger is linked to its language child, which the change-event handler later reads
        // back via GetLanguageData.
        trigger.SetLanguageData(childLanguageData);
        UpdateTriggerList();
        // The list is rebuilt last so the event just added disappears from the dropdown. Options
        // only offer events without a trigger yet.
        UpdateTriggerDropdownOptions();
    }


    /// <summary>
    /// Builds one row per TriggerMap entry in dictionary enumeration order. Each row has remove,
    /// edit and change-event buttons.
    /// </summary>
    void UpdateTriggerList()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        TriggerList.Clear(true);
        if (modifierInfo.TriggerMap != null)
        {
            foreach (var item in modifierInfo.TriggerMap)
            {
                // Row labels use the same name rule as the dropdown, so an event looks the same in
                // both places.
                var funcData = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(item.Key);
                var container = mContainer[TriggerList.InstantiateItem()];
                container["EventBtn"]["Text"].Text.text = funcData.Name.Replace("指定", "当前");
                // The info icon appears only when the event config has a comment, and that comment
                // becomes its tooltip.
                if (funcData.Comment != null)
                {
                    container["tooltip"].Active = true;
                    container["tooltip"].ToolTip.Init(PanelEnum.ToolTip, funcData.Comment);
                }
                else
                {
                    container["tooltip"].Active = false;
                }
                container["RemoveBtn"].SetButtonOnClick(() => {
                    // The ChildMap entry is removed together with the trigger so the two maps keep
                    // the same keys. The map is set to null once empty, matching how it is created
                    // lazily in OnTriggerDropdown.
                    modifierInfo.TriggerMap.Remove(item.Key);
                    // ChildMap may be null, so the null-conditional skips removal then.
                    modifierInfo.GetLanguageData().ChildMap?.Remove(item.Key);
                    if (modifierInfo.TriggerMap.Count == 0)
                    {
                        modifierInfo.TriggerMap = null;
                    }
                    // The dropdown is rebuilt so the removed event can be chosen again. The
                    // selected node is then revalidated.
                    UpdateTriggerDropdownOptions();
                    UpdateTriggerList();
                    ValidateSelectedNode();
                });
                // Opens the single-trigger editor with the trigger and its language child. Closing
                // it revalidates the selected node.
                container["EventBtn"].SetButtonOnClick(() => {
                    Action callback = () => 
                    {
                        ValidateSelectedNode();
                    };
                    // The language sub-data is looked up by the same event key, so ChildMap must
                    // hold an entry for every key in TriggerMap.
                    UIManager.Instance.Open(PanelEnum.EditorSingleTrigger, item.Value, callback, modifierInfo.GetLanguageData().ChildMap[item.Key]);
                });
                // Opens a list of events next to the row for moving this trigger to another event
                // key.
                container["ChangeBtn"].SetButtonOnClick(() => {
                    // GetWorldCorners fills the corners as bottom-left, top-left, top-right,
                    // bottom-right, so index 3 is the button's bottom-right corner.
                    container["EventBtn"].rectTransform.GetWorldCorners(GlobalManager.Corners);
                    // A null camera converts the point as for a screen-space overlay canvas.
                    Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[3]);
                    // Formats list entries with the same name rule as the row labels.
                    Func<string, string> funcFormat = (value) =>
                    {
                        var eventConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(value);
                        return eventConfig.Name.Replace("指定", "当前");
                    };
                    Action<string> callback = (string key) =>
                    {
                        if (key == item.Key)
                        {
                            //如果选择了已存在的事件，不处理
                            return;
                        }
                        //优先取出子数据：如果目标key已存在子数据，使用目标key子数据覆盖原来的子数据
                        if (modifierInfo.TriggerMap.TryGetValue(key, out var value1))
                        {
                            // Choosing an event that already has a trigger swaps the two. Moving A
                            // to B leaves A holding B's old trigger and language, and B holding
                            // A's.
                            modifierInfo.TriggerMap[item.Key] = value1;
                            modifierInfo.GetLanguageData().ChildMap[item.Key] = value1.GetLanguageData();
                        }
                        else
                        {
                            // The old key is removed from both TriggerMap and ChildMap. ChildMap
                            // is assumed non-null here, because a trigger row only exists after
                            // OnTriggerDropdown has created it.
                            modifierInfo.TriggerMap.Remove(item.Key);
                            modifierInfo.GetLanguageData().ChildMap.Remove(item.Key);
                        }

                        //更新字典的key
                        modifierInfo.TriggerMap[key] = item.Value;
                        // The language child is taken back from the trigger itself, keeping
                        // ChildMap aligned with TriggerMap.
                        modifierInfo.GetLanguageData().ChildMap[key] = item.Value.GetLanguageData();

                        UpdateTriggerDropdownOptions();
                        UpdateTriggerList();
                    };

                    // The full event list is offered, including keys already in use, which is why
                    // the callback handles an existing key by swapping.
                    PanelItemSelectionBase<string>.SetArgs(
                        PanelBase.UIDirection.TopRight,
                        pos,
                        container["EventBtn"].rectTransform.rect.width,
                        SingletonMonoBehaviour<ModifierModel>.Instance.mGameData.ModifierTriggerEventList,
                        funcFormat,
                        callback);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.StringItemSelection);
                });
            }
        }

    }

    /// <summary>
    /// Adds a fixed-value effect of "1" with InjuryID "neishang", then appends its row without
    /// rebuilding the list.
    /// </summary>
    void OnAddEffectBtn()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        var effectItem = new EffectOverTime() 
        {
            Value = new VariableValue()
            {
                Type = VariableValueType.Value,
                value = "1"
            },
            InjuryID = "neishang"
        };
        if (modifierInfo.EffectOverTimes == null)
        {
            modifierInfo.EffectOverTimes = new List<EffectOverTime>();
        }
        modifierInfo.EffectOverTimes.Add(effectItem);
        InitEffectItem(effectItem);
    }

    /// <summary>
    /// Adds a new modifier under the selected catalog, or under the parent of a selected item. With
    /// nothing selected it uses the top-level catalog marked IsDefault.
    /// </summary>
    void OnAddModifierBtnClick()
    {
        TreeNode<ITreeViewCustomItem> parentNode = CatalogTree.SelectedNode;
        if (parentNode == null)
        {
            foreach (var item in CatalogTree.Nodes)
            {
                if ((item.Item as TreeViewCustomCatalog).IsDefault)
                {
                    parentNode = item;
                    break;
                }
            }
        }
        Action<string> callback = (string newID) =>
        {
            if (!string.IsNullOrEmpty(newID))
            {
                // The typed or generated ID is normalised for the current mod before the duplicate
                // check, so the check sees the stored form.
                newID = Custom.Util.CheckInfoID(newID, Custom.Distribution.ModManager.CurModID);
                if (!SingletonMonoBehaviour<ModifierModel>.Instance.ModifierInfoMap.ContainsKey(newID))
                {
                    // The record is created in the model first. The tree node is added afterwards
                    // under the resolved catalog.
                    var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.AddModifierInfo(newID, Custom.Distribution.ModManager.CurModID);
                    // A selected effect node is used via its parent catalog. A selected catalog
                    // node has no parent and is used itself.
                    var parentCatalogNode = parentNode.Parent ?? parentNode;

                    //如果新添加的Info是模组Info，并且当前打开的目录不是模组目录，就切换到相应的模组目录
                    if (modifierInfo.ModID > 0 && !parentCatalogNode.Item.IsModCatalog())
                    {
                        // A mod record under a base catalog is moved into the mod catalog of the
                        // same name, which FindCatalogNode creates if needed.
                        parentCatalogNode = FindCatalogNode(parentCatalogNode.Item.GetName(), true);
                    }

                    var catalog = parentCatalogNode.Item as TreeViewCustomCatalog;
                    modifierInfo.Catalog = catalog.Name;
                    var item = new TreeViewCustomItem(TreeViewCustomItemType.Modifier, modifierInfo.ModID, modifierInfo.ID, modifierInfo.GetText("Name"));
                    var node = new TreeNode<ITreeViewCustomItem>(item);
                    parentCatalogNode.Nodes.Add(node);
                    CatalogTree.ScrollTo(node);
                    // Selecting the new node fires NodeSelected, which loads the new record into
                    // the panes.
                    CatalogTree.SelectNode(node);
                }
                else
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = "此ID已存在，请重新设置ID", YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Buttons = PromptButton.Yes });
                }
            }
        };
        // Without a mod, IDs come from the global counter. Mod authors type their own ID, which is
        // then normalised by CheckInfoID.
        if (Custom.Distribution.ModManager.CurModID == 0)
        {
            // With no mod open, the next global number becomes the ID and the callback runs at
            // once, with no prompt.
            string id = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Modifier").ToString();
            callback(id);
        }
        else
        {
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.SingleLine, callback));
        }

    }

    /// <summary>
    /// Deletes the current record after confirmation and removes its tree node. An empty
    /// mCurModifierID does nothing.
    /// </summary>
    void OnDeleteModifierBtnClick()
    {
        if (!string.IsNullOrEmpty(mCurModifierID))
        {
            var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
            // While editing a mod, effects of the base game (ModID 0) cannot be deleted.
            if (Custom.Distribution.ModManager.CurModID > 0 && modifierInfo.ModID == 0)
            {
                return;
            }


            Action<bool> callback = (bool confirm) => {
                if (confirm)
                {
                    SingletonMonoBehaviour<ModifierModel>.Instance.DeleteModifierInfo(mCurModifierID);
                    // The tree node is removed at confirm time using the node selected then.
                    TreeNode<ITreeViewCustomItem> parentItem = CatalogTree.SelectedNode.Parent;
                    // The node is removed from its parent's children, which requires the selected
                    // node to have a parent catalog.
                    parentItem.Nodes.Remove(CatalogTree.SelectedNode);
                }
            };
            // The prompt text embeds the ID of the record being deleted.
            var content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mCurModifierID);
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = content, Callback = callback, Buttons = PromptButton.Yes | PromptButton.No });
        }
    }

    /// <summary>
    /// Clones the current record under a new ID and adds the copy to the tree next to the source,
    /// or in the matching mod catalog.
    /// </summary>
    void OnDuplicateBtn()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo != null)
        {
            Action<string> callback = (string newID) =>
            {
                if (!string.IsNullOrEmpty(newID))
                {
                    newID = Custom.Util.CheckInfoID(newID, Custom.Distribution.ModManager.CurModID);
                    // A null result means the ID already exists, which triggers the prompt below.
                    var newModifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.CloneModifierInfo(modifierInfo, newID, Custom.Distribution.ModManager.CurModID);
                    if (newModifierInfo != null)
                    {

                        // The copy goes into the parent catalog of the selected item node.
                        TreeNode<ITreeViewCustomItem> parentCatalogNode = CatalogTree.SelectedNode.Parent;

                        //如果复制出的目标ID对应的变量是模组变量，并且现在打开的目录中的变量不属于模组，将自动切换到相应的模组目录
                        if (newModifierInfo.ModID > 0 && !parentCatalogNode.Item.IsModCatalog())
                        {
                            parentCatalogNode = FindCatalogNode(parentCatalogNode.Item.GetName(), true);
                        }


                        var catalog = parentCatalogNode.Item as TreeViewCustomCatalog;
                        // The copy's Catalog is set to the catalog it is placed in, which may
                        // differ from the source's catalog after the mod switch.
                        newModifierInfo.Catalog = catalog.Name;
                        var item = new TreeViewCustomItem(TreeViewCustomItemType.Modifier, newModifierInfo.ModID, newModifierInfo.ID, newModifierInfo.GetText("Name"));
                        var node = new TreeNode<ITreeViewCustomItem>(item);
                        parentCatalogNode.Nodes.Add(node);
                        CatalogTree.ScrollTo(node);
                        CatalogTree.SelectNode(node);
                    }
                    else
                    {
                        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = "已存在相同ID的效果", YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Buttons = PromptButton.Yes });
                    }
                }
            };
            if (Custom.Distribution.ModManager.CurModID == 0)
            {
                string id = SingletonMonoBehaviour<GlobalManager>.Instance.GetNextID("Modifier").ToString();
                callback(id);
            }
            else
            {
                // In a mod, the ID prompt starts with the source's ID as text to edit.
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", modifierInfo.ID, TMP_InputField.LineType.SingleLine, callback));
            }
        }
    }

    /// <summary>
    /// Sets the localized name. Empty input is ignored, and the tree item's Name is updated so the
    /// node label follows.
    /// </summary>
    void OnNameIDBtnClick()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo == null)
        {
            return;
        }
        Action<string> callback = (string value) => {
            if (!string.IsNullOrEmpty(value))
            {
                modifierInfo.GetLanguageData().SetText("Name", value);
                mContainer["NameIDBtn"]["Text"].Text.text = value;
                var node = CatalogTree.SelectedNode;
                var item = node.Item as TreeViewCustomItem;
                item.Name = value;
            }
        };
        // This overload takes the current text, the callback and the line type. All text editors
        // here set Usage to "Battle".
        EditorStringArgs args = new EditorStringArgs(modifierInfo.GetText("Name"), callback, TMP_InputField.LineType.SingleLine);
        args.Usage = "Battle";
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
    }

    /// <summary>
    /// Edits the description as multi-line text. Unlike the name, empty input is stored.
    /// </summary>
    void OnDescIDBtnClick()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        Action<string> callback = (string value) => {
            modifierInfo.GetLanguageData().SetText("Desc", value);
            mContainer["DescIDBtn"]["Text"].Text.text = value;

        };
        if (modifierInfo != null)
        {
            EditorStringArgs args = new EditorStringArgs(modifierInfo.GetText("Desc"), callback, TMP_InputField.LineType.MultiLineNewline);
            args.Usage = "Battle";
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
        }
    }

    /// <summary>
    /// BattleDesc goes through modifierInfo.SetText, while the other text fields write to
    /// GetLanguageData() directly.
    /// </summary>
    void OnBattleDescBtn()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        Action<string> callback = (string value) => {
            modifierInfo.SetText("BattleDesc", value);
            mContainer["BattleDescBtn"]["Text"].Text.text = value;

        };
        if (modifierInfo != null)
        {
            EditorStringArgs args = new EditorStringArgs(modifierInfo.GetText("BattleDesc"), callback, TMP_InputField.LineType.MultiLineNewline);
            args.Usage = "Battle";
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
        }
    }

    /// <summary>
    /// Edits the effect description on one line, storing empty input as well.
    /// </summary>
    void OnEffectDescIDBtnClick()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        Action<string> callback = (string value) => {
            modifierInfo.GetLanguageData().SetText("EffectDesc", value);
            mContainer["EffectDescIDBtn"]["Text"].Text.text = value;
        };
        if (modifierInfo != null)
        {
            EditorStringArgs args = new EditorStringArgs(modifierInfo.GetText("EffectDesc"), callback, TMP_InputField.LineType.SingleLine);
            args.Usage = "Battle";
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
        }
    }

    /// <summary>
    /// Edits the remove description on one line, following the same pattern.
    /// </summary>
    void OnRemoveDescIDBtnClick()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        Action<string> callback = (string value) => {
            modifierInfo.GetLanguageData().SetText("RemoveDesc", value);
            mContainer["RemoveDescIDBtn"]["Text"].Text.text = value;
        };
        if (modifierInfo != null)
        {
            EditorStringArgs args = new EditorStringArgs(modifierInfo.GetText("RemoveDesc"), callback, TMP_InputField.LineType.SingleLine);
            args.Usage = "Battle";
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, args);
        }
    }

    public void OnSaveBtnClick()
    {
        // Saves only the record for the current ID.
        SingletonMonoBehaviour<ModifierModel>.Instance.SaveModifierInfo(mCurModifierID);
    }

    public void OnSaveAllBtn()
    {
        // Saves all records belonging to the mod being edited.
        SingletonMonoBehaviour<ModifierModel>.Instance.SaveAllModifierInfo(Custom.Distribution.ModManager.CurModID);
    }

    /// <summary>
    /// Captures the icon rig's render texture and writes it as a PNG under the name in the texture
    /// field. In a mod, the file is then imported and loaded as a sprite.
    /// </summary>
    void OnCreateIconBtn()
    {
        string fileName = TextureNameInputField.text;
        if (string.IsNullOrEmpty(fileName))
        {
            return;
        }
        // The active render texture is swapped so ReadPixels reads the icon camera's output, and
        // the previous one is restored afterwards.
        RenderTexture preRT = RenderTexture.active;
        // ReadPixels reads from RenderTexture.active, so the rig's texture must be made active
        // first.
        RenderTexture.active = ModifierRT;
        // The texture matches the render texture's size, with no mipmaps. EncodeToPNG reads the
        // CPU-side pixels that ReadPixels filled, so no Apply call is needed.
        Texture2D t = new Texture2D(ModifierRT.width, ModifierRT.height, TextureFormat.ARGB32, false);
        t.ReadPixels(new Rect(0, 0, ModifierRT.width, ModifierRT.height), 0, 0);

        byte[] bytes;
        bytes = t.EncodeToPNG();

        string path;
        // Base-game icons are written into the Resources folder. Mod icons go into the mod's Pic
        // folder and are imported as sprites for that mod.
        if (Custom.Distribution.ModManager.CurModID == 0)
        {
            // The file name from the field, usually ending in .png, is appended to the Resources
            // path.
            path = ModifierPNGResourcePath + fileName;
        }
        else
        {
            var modInfo = Custom.Distribution.ModManager.GetModInfo(Custom.Distribution.ModManager.CurModID);
            path = modInfo.EditorFolder + "/Pic/";
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path += fileName;
        }

        // FileMode.Create replaces an existing file of the same name.
        System.IO.FileStream file = System.IO.File.Open(path, System.IO.FileMode.Create);
        System.IO.BinaryWriter writer = new System.IO.BinaryWriter(file);
        writer.Write(bytes);
        file.Close();
        DestroyImmediate(t);
        // The previously active render texture is restored after the temporary texture is
        // destroyed.
        RenderTexture.active = preRT;
        writer.Close();
        if (Custom.Distribution.ModManager.CurModID != 0)
        {
            // Block hands out a pooled list that is returned when the using block ends.
            using (ListPool<string>.Block(out var paths))
            {
                paths.Add(path);
                var list = Custom.Distribution.ModManager.ImportAssetsIntoCurEditMod(paths, EditableAssetType.Sprite);
                // The first imported entry is loaded as a sprite for the mod being edited, so
                // GetSprite can find it afterwards.
                EditableAssetsManager.LoadSprite(list[0], Custom.Distribution.ModManager.CurInEditMod);
            }
        }
    }

    /// <summary>
    /// Lets a mod author pick an image as the custom texture. Outside a mod the button does
    /// nothing.
    /// </summary>
    void OnSelectIconBtn()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo != null)
        {
            if (Custom.Distribution.ModManager.CurModID != 0)
            {
                var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
                panel.OnSelect = (s) => {
                    // ".png" is appended when missing, matching the names created by the texture
                    // name field.
                    if (s.LongName.EndsWith(".png"))
                    {
                        modifierInfo.TextureName = s.LongName;
                    }
                    else
                    {
                        modifierInfo.TextureName = s.LongName + ".png";
                    }
                    UpdateIconRoot(modifierInfo);
                };
            }
        }
    }

    /// <summary>
    /// Rebuilds the attack rows. Every change through a row calls this again, so the captured
    /// indices match the list.
    /// </summary>
    void UpdateAttackEffectList()
    {
        mAttackEffectList.Clear(true);
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo.AttackEffectList != null)
        {
            for (int i = 0; i < modifierInfo.AttackEffectList.Count; i++)
            {
                // idx is copied per iteration so each closure keeps its own row index. Every edit
                // rebuilds the list, so indices stay current.
                int idx = i;
                var item = modifierInfo.AttackEffectList[i];
                var itemUI = mAttackEffectList.InstantiateItem();
                var preUI = mContainer[itemUI];
                preUI["Name"].Text.text = item.Name;
                preUI["Button"].SetButtonOnClick(() => {
                    Action<AttackEffect> callback = (AttackEffect newAttackEffect) => {
                        modifierInfo.AttackEffectList[idx] = newAttackEffect;
                        UpdateAttackEffectList();
                    };
                    // The editor gets the current entry. Its callback replaces the entry at idx
                    // and rebuilds the rows.
                    UIManager.Instance.Open(PanelEnum.EditorAttackEffect, panelEnum, modifierInfo.AttackEffectList[idx], callback);
                });
                preUI["RemoveBtn"].SetButtonOnClick(() => {
                    // Removal goes through the record's RemoveAttackEffect, then the rows are
                    // rebuilt.
                    modifierInfo.RemoveAttackEffect(idx);
                    UpdateAttackEffectList();
                });
                // Each row's field shows its index. Typing another index moves the entry there.
                preUI["InputField"].InputField.text = idx.ToString();
                preUI["InputField"].SetInputFieldOnEndEdit((string value) =>
                {
                    int.TryParse(value, out var newIdx);
                    // Unparseable text gives 0 from TryParse, and the value is clamped into range.
                    // With an empty list this code never runs, because no rows exist.
                    newIdx = Mathf.Clamp(newIdx, 0, modifierInfo.AttackEffectList.Count - 1);
                    // For example, with 3 entries, "9" becomes 2 and "-1" becomes 0, and the field
                    // shows the clamped value.
                    preUI["InputField"].InputField.text = newIdx.ToString();
                    if (newIdx == idx)
                    {
                        return;
                    }
                    var temp = modifierInfo.AttackEffectList[idx];
                    // The item is moved by removing and reinserting it. Because newIdx is clamped
                    // to Count-1 before the removal, it stays a valid insert position afterwards.
                    // For example, with 3 items, moving index 0 to 2 gives order [1,2,0].
                    modifierInfo.AttackEffectList.RemoveAt(idx);
                    // Inserting at newIdx after removal places the entry at exactly that final
                    // position.
                    modifierInfo.AttackEffectList.Insert(newIdx, temp);
                    UpdateAttackEffectList();
                });
            }
        }
    }
    /// <summary>
    /// The new entry comes from the record's AddAttackEffect. The rows are then rebuilt to show it.
    /// </summary>
    void OnAddHitEffectBtn()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo != null)
        {
            modifierInfo.AddAttackEffect();
            UpdateAttackEffectList();
        }
    }

    /// <summary>
    /// Mirrors UpdateAttackEffectList for the defence list, with the same edit, remove and reorder
    /// behaviour.
    /// </summary>
    void UpdateDefenceEffectList()
    {
        mDefenceEffectList.Clear(true);
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo.DefenceEffectList != null)
        {
            for (int i = 0; i < modifierInfo.DefenceEffectList.Count; i++)
            {
                int idx = i;
                var item = modifierInfo.DefenceEffectList[i];
                var itemUI = mDefenceEffectList.InstantiateItem();
                var preUI = mContainer[itemUI];
                preUI["Name"].Text.text = item.Name;
                preUI["Button"].SetButtonOnClick(() => {
                    Action<DefenceEffect> callback = (DefenceEffect newDefenceEffect) => {
                        modifierInfo.DefenceEffectList[idx] = newDefenceEffect;
                        UpdateDefenceEffectList();
                    };
                    UIManager.Instance.Open(PanelEnum.EditorDefenceEffect, panelEnum, modifierInfo.DefenceEffectList[idx], callback);
                });
                preUI["RemoveBtn"].SetButtonOnClick(() => {
                    modifierInfo.RemoveDefenceEffect(idx);
                    UpdateDefenceEffectList();
                });

                preUI["InputField"].InputField.text = idx.ToString();
                preUI["InputField"].SetInputFieldOnEndEdit((string value) =>
                {
                    int.TryParse(value, out var newIdx);
                    newIdx = Mathf.Clamp(newIdx, 0, modifierInfo.DefenceEffectList.Count - 1);
                    preUI["InputField"].InputField.text = newIdx.ToString();
                    if (newIdx == idx)
                    {
                        return;
                    }
                    // Same reorder rule as the attack list: remove, then insert at a clamped index
                    // within 0..Count-1.
                    var temp = modifierInfo.DefenceEffectList[idx];
                    // For example, with 4 entries, moving index 3 to 1 gives the order [0,3,1,2].
                    modifierInfo.DefenceEffectList.RemoveAt(idx);
                    modifierInfo.DefenceEffectList.Insert(newIdx, temp);
                    UpdateDefenceEffectList();
                });
            }
        }
    }
    /// <summary>
    /// Adds a defence entry through the record and rebuilds the rows.
    /// </summary>
    void OnAddDefenceEffectBtn()
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
        if (modifierInfo != null)
        {
            modifierInfo.AddDefenceEffect();
            UpdateDefenceEffectList();
        }
    }

    /// <summary>
    /// Hands the current ID to the caller that opened the panel with a callback, then closes the
    /// panel.
    /// </summary>
    public override void OnConfirm()
    {
        // Confirm does nothing unless a caller asked for a selection and an effect is selected.
        if (mCallback == null || string.IsNullOrEmpty(mCurModifierID))
        {
            return;
        }
        mCallback.Invoke(mCurModifierID);
        // The panel closes only after the callback has run.
        UIManager.Instance.Close(this);
    }


	/// <summary>
	/// Handles the F2 catalog-rename shortcut each frame while the panel is open and in front.
	/// </summary>
	private void Update()
	{
        // Shortcuts are skipped while the panel is closed, covered, or typing in a field.
        if (!isOpen || UIManager.Instance.IsCovered(this, out var coveringPanel))
        {
            return;
        }

        if (UIManager.Instance.IsFocusOnInputField())
        {
            return;
        }


        // GetKeyDown is true only in the frame the key is pressed, so holding F2 opens one prompt.
        if (Input.GetKeyDown(KeyCode.F2))
        {
            TreeNode<ITreeViewCustomItem> selectedNode = CatalogTree.SelectedNode;
            // F2 renames a catalog. The default catalog cannot be renamed, and only catalogs of
            // the current side (mod or base) can be.
            if (selectedNode != null && selectedNode.Item is TreeViewCustomCatalog catalog && !catalog.IsDefault && (catalog.IsMod == (Custom.Distribution.ModManager.CurModID != 0)))
            {
                Action<string> callback = (string value) =>
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    bool exists = false;
                    // Only top-level nodes are compared, and each is cast as a catalog.
                    foreach (var node in CatalogTree.Nodes)
                    {
                        var otherCatalog = node.Item as TreeViewCustomCatalog;
                        // A name already used by a catalog of the same side is ignored.
                        if (otherCatalog.IsMod == catalog.IsMod && otherCatalog.Name == value)
                        {
                            // A clash with a catalog of the other side is allowed, since base and
                            // mod catalogs are kept apart.
                            exists = true;
                            break;
                        }
                    }
                    if (exists)
                    {
                        return;
                    }
                    // Each child's Catalog field is updated so the saved data follows the new
                    // catalog name.
                    foreach (var childNode in selectedNode.Nodes)
                    {
                        // Each child is taken to be an item node whose StringID resolves to a
                        // record.
                        var childItem = childNode.Item as TreeViewCustomItem;
                        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(childItem.StringID);
                        modifierInfo.Catalog = value;
                    }
                    catalog.Name = value;
                    // The catalogs are re-sorted with the tree's comparison so the renamed catalog
                    // moves to its place.
                    CatalogTree.Nodes.Sort(CatalogTree.GetComparison());
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("修改分类名", catalog.Name, TMP_InputField.LineType.SingleLine, callback));
            }
        }
    }
    /// <summary>
    /// Finds the top-level catalog by name and mod side, creating a sorted empty one when none
    /// exists.
    /// </summary>
    TreeNode<ITreeViewCustomItem> FindCatalogNode(string catalogName, bool isMod)
    {
        // Only top-level nodes are searched. A catalog matches when both its name and its mod side
        // are equal.
        TreeNode<ITreeViewCustomItem> res = null;
        foreach (var item in CatalogTree.Nodes)
        {
            TreeViewCustomCatalog catalog = item.Item as TreeViewCustomCatalog;
            if (catalog.IsMod == isMod && catalog.Name == catalogName)
            {
                res = item;
                break;
            }
        }
        if (res == null)
        {
            // A new catalog has the given name and side, with false as its third constructor
            // argument.
            res = new TreeNode<ITreeViewCustomItem>(new TreeViewCustomCatalog(TreeViewCustomItemType.Modifier, catalogName, false, isMod));
            res.Nodes = new ObservableList<TreeNode<ITreeViewCustomItem>>();
            // The new catalog's child list gets the tree's comparison, the same one used to
            // re-sort the top-level catalogs.
            res.Nodes.Comparison = CatalogTree.GetComparison();
            CatalogTree.Nodes.Add(res);
        }
        return res;
    }

    /// <summary>
    /// Revalidates the selected effect item and its parent catalog after trigger changes.
    /// </summary>
    void ValidateSelectedNode()
    {
        (CatalogTree.SelectedNode.Item as TreeViewCustomItem).Validate();
        (CatalogTree.SelectedNode.Parent.Item as TreeViewCustomCatalog).Validate();
    }
}

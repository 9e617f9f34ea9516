/*
 * Edits terrain effect templates held by the battle model through a catalog tree. Selecting a tree
 * node loads a template into SelectedInfo. The field handlers write straight into it, and
 * UpdateInfo copies its values back into the widgets. Show fills the tree around a start key and
 * optionally takes a callback that receives the chosen ID; Hide reverses Show's tree data, event
 * listener and preview reference. Each event type holds at most one trigger in TriggerMap, and
 * each trigger's language data sits in the template's ChildMap under the trigger ID, which is the
 * event number as text. Add, duplicate, delete and catalog edits change the model and the tree
 * nodes together.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelTerrainEffectEditor : PanelBase
{
    /// <summary>
    /// Target for the shared FX preview root. It is registered under PanelID in Show and released
    /// in Hide, and OnEditFxBtn hides it until UpdatePreview turns it back on.
    /// </summary>
    [SerializeField] private RawImage m_PreviewImage;
    
    public EditorPanel EditorPanel;
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;
    
    /// <summary>
    /// Pool of rows with one row per existing trigger, refilled in event order by
    /// UpdateTriggerList.
    /// </summary>
    public ItemList TriggerList;
    
    public TMP_Dropdown FxTypeDropdown;
    public TMP_Dropdown TeamDropdown;
    public TMP_InputField CatalogInput;
    public TMP_InputField TriggerCountInput;
    
    public TextMeshProUGUI IdText;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI FxText;
    /// <summary>
    /// Offers only event types that have no trigger yet; choosing one creates a trigger for that
    /// event.
    /// </summary>
    public SearchableDropdown TriggerDropdown;
    public Toggle AllowExternalCreationToggle;

    /// <summary>
    /// Set only when Show receives arguments and cleared in Hide; while it is set the confirm
    /// button is shown and OnConfirm can return the selected template ID.
    /// </summary>
    private Action<CompoundKey> Callback;
    /// <summary>
    /// Template behind the selected tree node, filled by TryGetTerrainEffectTemplate's out
    /// argument; null when the node is not a template item or the lookup fails.
    /// </summary>
    private TerrainEffectTemplate SelectedInfo;

    /// <summary>
    /// The buttons are created in a fixed order, so index 5, which Show toggles, is the one wired
    /// to OnConfirm.
    /// </summary>
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加", OnAddEffectBnt);
        EditorPanel.CreateButton("复制", OnDuplicateEffectBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteEffectBtn);
        EditorPanel.CreateButton("重新读取", OnReloadBtn);
        EditorPanel.CreateButton("选择当前效果", OnConfirm);
            
        TriggerList.Init();

        TeamDropdown.ClearOptions();
        // Adds options in enum order from Enemy while the value is below 3;
        // OnTeamDropdownValueChanged and UpdateInfo treat the option index as the enum value
        // itself.
        for (BattleTeamFilter i = BattleTeamFilter.Enemy; (int)i < 3; i++)
        {
            TeamDropdown.options.Add(new TMP_Dropdown.OptionData(i.ToChinese()));
        }
        
        TeamDropdown.onValueChanged.AddListener(OnTeamDropdownValueChanged);
        FxTypeDropdown.onValueChanged.AddListener(OnFxTypeDropdownValueChanged);

        TriggerDropdown.Init();
        TriggerDropdown.onValueChanged.AddListener(OnTriggerDropdownValueChanged);
            
        CatalogTree.NodeToggle.AddListener(OnNodeToggled);
        CatalogTree.NodeSelected.AddListener(OnNodeSelected);
        CatalogInput.onEndEdit.AddListener(CatalogInputOnEndEdit);
        TriggerCountInput.onEndEdit.AddListener(TriggerCountInputOnEndEdit);
        AllowExternalCreationToggle.onValueChanged.AddListener(OnAllowExternalCreationToggleChanged);

        mContainer["NameBtn"].SetButtonOnClick(OnEditNameBtn);
        mContainer["DescBtn"].SetButtonOnClick(OnEditDescBtn);
        mContainer["FxBtn"].SetButtonOnClick(OnEditFxBtn);
        
        // Called when the tooltip is needed. It returns null, so nothing opens, when no template
        // is selected or its formatted description is empty; the null argument formats the
        // description without an effect instance.
        Func<PanelBase> getToolTipHandler = () =>
        {
            if (SelectedInfo == null) return null;
            string desc = SelectedInfo.GetFormatDesc(null);
            if (string.IsNullOrEmpty(desc)) return null;
            return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, desc);
        };
        mContainer["Desc"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, getToolTipHandler);
    }

    /// <summary>
    /// By default the key is the current mod with ID 0. When arguments are given, args[0] is the
    /// key to select and args[1] the result callback, so both must be supplied together.
    /// </summary>
    public override void Show(params object[] args)
    {
        CompoundKey key = new(ModManager.CurModID, 0);
        if (args.Length > 0)
        {
            key = (CompoundKey)args[0];
            Callback = (Action<CompoundKey>)args[1];
        }
        
        // The confirm button appears only when a caller waits for a result.
        EditorPanel.ShowButton(5, Callback != null);
        
        BattleManager.Instance.FxPreviewRoot.AddReference(PanelID, m_PreviewImage);
        
        // Builds the terrain effect tree around the key; the third argument is true only when
        // CurModID is 0.
        TreeViewData.UpdateData(TreeViewCustomItemType.TerrainEffect, key, ModManager.CurModID == 0, true);
            
        EventDispatcher.AddListener<int>(Events.EventType.UpdateFxPreview, UpdatePreview);
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Clearing Callback here stops a later Show without arguments from reusing the old callback
    /// and showing the confirm button.
    /// </summary>
    public override void Hide()
    {
        TreeViewData.Clear();
        Callback = null;
        EventDispatcher.RemoveListener<int>(Events.EventType.UpdateFxPreview, UpdatePreview);
        BattleManager.Instance.FxPreviewRoot.Dereference(PanelID, m_PreviewImage);
    }

    public override void UnInit()
    {
    }

    private void OnNodeToggled(TreeNode<ITreeViewCustomItem> node)
    {
        // node toggle会先于onnodeselected被调用，这里判断下没有展开的时候才设置为选中节点
        if (!node.IsExpanded)
        {
            CatalogTree.SelectNode(node); // 使用免搜索的selectnode接口
        }
    }
    
    /// <summary>
    /// Catalog nodes fail the type test and fall into the else branch, which hides the info and
    /// preview sections and clears the preview, the same as a failed template lookup.
    /// </summary>
    private void OnNodeSelected(TreeNode<ITreeViewCustomItem> node)
    {
        if (node.Item is TreeViewCustomItem item && 
            BattleModel.Instance.TryGetTerrainEffectTemplate(item.ModID, item.IntID, out SelectedInfo))
        {
            mContainer["BaiscInfoRoot"].Active = true;
            mContainer["PreviewRoot"].Active = true;
            
            UpdateInfo();
        }
        else
        {
            SelectedInfo = null;
            mContainer["BaiscInfoRoot"].Active = false;
            mContainer["PreviewRoot"].Active = false;
                
            BattleManager.Instance.FxPreviewRoot.Clear();
        }
    }

    /// <summary>
    /// Searches the top-level nodes one by one for a catalog with this name and mod flag, so a base
    /// catalog and a mod catalog can share a name. When none matches, it appends a new catalog node
    /// whose child list uses the tree's comparison. Callers therefore always get back a node they
    /// can add children to.
    /// </summary>
    private TreeNode<ITreeViewCustomItem> FindCatalogNode(string catalogName, bool isMod)
    {
        TreeNode<ITreeViewCustomItem> foundCatalogNode = null;
        foreach (TreeNode<ITreeViewCustomItem> catalogNode in CatalogTree.Nodes)
        {
            // Every top-level node is treated as a catalog by this cast.
            var treeViewCatalog = (TreeViewCustomCatalog)catalogNode.Item;
            if (treeViewCatalog.IsMod == isMod && treeViewCatalog.Name == catalogName)
            {
                foundCatalogNode = catalogNode;
                break;
            }
        }

        if (foundCatalogNode == null)
        {
            TreeViewCustomCatalog treeViewCatalog = new TreeViewCustomCatalog(TreeViewCustomItemType.TerrainEffect, catalogName, false, isMod);
            foundCatalogNode = new TreeNode<ITreeViewCustomItem>(treeViewCatalog);
            foundCatalogNode.Nodes = new ObservableList<TreeNode<ITreeViewCustomItem>>();
            foundCatalogNode.Nodes.Comparison = CatalogTree.GetComparison();
            CatalogTree.Nodes.Add(foundCatalogNode);
        }

        return foundCatalogNode;
    }

    /// <summary>
    /// Casts the selected node to an item and its parent to a catalog and validates both, item
    /// first. It runs after a trigger is edited or removed.
    /// </summary>
    private void ValidateSelectedNode()
    {
        (CatalogTree.SelectedNode.Item as TreeViewCustomItem).Validate();
        (CatalogTree.SelectedNode.Parent.Item as TreeViewCustomCatalog).Validate();
    }
    
    /// <summary>
    /// An empty entry, or the current name, just restores the field text. Any other name moves the
    /// selected node out of its old catalog and into the catalog with that name, which is created
    /// if needed and uses the template's mod flag (ModID not 0).
    /// </summary>
    private void CatalogInputOnEndEdit(string value)
    {
        if (CatalogInput.wasCanceled) GameTempValue.CanCancel = false;
        
        if (!string.IsNullOrEmpty(value) && SelectedInfo.Catalog != value)
        {
            SelectedInfo.Catalog = value;

            // BeginUpdate and EndUpdate bracket the remove and the add, so change notifications
            // are held back until the move is finished.
            CatalogTree.Nodes.BeginUpdate();
            
            // 从旧目录中移除
            TreeNode<ITreeViewCustomItem> curNode = CatalogTree.SelectedNode;
            TreeNode<ITreeViewCustomItem> oldParentCatalogNode = CatalogTree.SelectedNode.Parent;
            oldParentCatalogNode.Nodes.Remove(curNode);
            
            // 加入新目录中
            TreeNode<ITreeViewCustomItem> newParentCatalogNode = FindCatalogNode(value, SelectedInfo.ID.ModID != 0);
            newParentCatalogNode.Nodes.Add(curNode);

            CatalogTree.Nodes.EndUpdate();
            
            // The moved node is scrolled to and reselected only when both it and its new catalog
            // are visible.
            if (curNode.IsVisible && curNode.Parent.IsVisible)
            {
                CatalogTree.ScrollTo(curNode);
                CatalogTree.SelectNode(curNode);
            }
        }
        else
        {
            CatalogInput.SetTextWithoutNotify(SelectedInfo.Catalog);
        }
    }
    
    /// <summary>
    /// Accepts any integer 0 or above. Text that does not parse or is negative, such as "-2" or
    /// "abc", stores 0 and shows "0". The tooltip shows the maximum only when it is above 0.
    /// </summary>
    private void TriggerCountInputOnEndEdit(string value)
    {
        if (TriggerCountInput.wasCanceled) GameTempValue.CanCancel = false;

        if (int.TryParse(value, out int v) && v >= 0)
        {
            SelectedInfo.MaxTriggerCount = v;
        }
        else
        {
            SelectedInfo.MaxTriggerCount = 0;
            TriggerCountInput.SetTextWithoutNotify("0");
        }
    }

    private void OnFxTypeDropdownValueChanged(int value)
    {
        // Option 0 means native FX, matching how UpdateInfo sets the dropdown. The preview then
        // replays the same effect name under the new type.
        SelectedInfo.IsNativeFX = value == 0;
        
        BattleManager.Instance.FxPreviewRoot.Play(SelectedInfo.VisualEffectName, SelectedInfo.IsNativeFX);
    }
    
    private void OnTeamDropdownValueChanged(int value)
    {
        SelectedInfo.EffectedTeamType = (BattleTeamFilter)value;
    }

    /// <summary>
    /// Clears the options, then appends one for each event type, from TurnStart up to value 5, that
    /// has no trigger yet, so j counts the options added. Example: with triggers on two of the six
    /// types, four options remain.
    /// </summary>
    private void UpdateTriggerDropdownOptions()
    {
        TriggerDropdown.options.Clear();
        
        // Set of event keys already present in TriggerMap, taken from a pool and returned when the
        // using scope ends.
        using var _ = HashSetPool<int>.Block( out var usedEventTypes);
        foreach (var kvp in SelectedInfo.TriggerMap)
        {
            usedEventTypes.Add(kvp.Key);
        }

        int j = 0;    // 之所以不直接用循环索引是因为需要跳过已经存在的eventType
        for (TerrainEffectEvent i = TerrainEffectEvent.TurnStart; (int)i < 6; i++)
        {
            if (usedEventTypes.Contains((int)i))
                continue;

            if (TriggerDropdown.options.Count > j)
            {
                TriggerDropdown.options[j].ID = (int)i;
                TriggerDropdown.options[j].Text = i.ToChinese();
            }
            else
            {
                TriggerDropdown.options.Add(new SearchableDropdown.OptionData((int)i, i.ToChinese()));    
            }
                
            j++;
        }

        if (TriggerDropdown.options.Count > j)
        {
            int count = TriggerDropdown.options.Count - j;
            for (int i = 0; i < count; i++)
            {
                TriggerDropdown.options.RemoveAt(TriggerDropdown.options.Count - 1);
            }
        }
    }
    
    /// <summary>
    /// The received value is used as the TriggerMap key and, as text, as the trigger ID, so the
    /// dropdown entry's number decides the event. Assigning by index replaces any trigger already
    /// under that key.
    /// </summary>
    private void OnTriggerDropdownValueChanged(int value)
    {
        // 添加新触发器
        Trigger newTrigger = new Trigger
        {
            ID = value.ToString(),
            ModID = SelectedInfo.ID.ModID,
            mConditions = new List<CustomFunction>(),
            mActions = new List<CustomFunction>()
        };
        SelectedInfo.TriggerMap[value] = newTrigger;
        
        LanguageData languageDataTemp = BattleModel.Instance.GetTerrainEffectLanguageData(SelectedInfo.ID);
        LanguageData newLanguageData = new LanguageData
        {
            ID = newTrigger.ID,
            Type = (int)LocalizationType.Trigger,
            Map = new Dictionary<string, string>()
        };
        // Stores the language entry under the trigger ID so it stays paired with the TriggerMap
        // entry; the remove and change handlers update both sides together.
        languageDataTemp.ChildMap[newTrigger.ID] = newLanguageData;
        newTrigger.SetLanguageData(newLanguageData);
        
        UpdateTriggerDropdownOptions();
        UpdateTriggerList();
    }

    /// <summary>
    /// Walks event types in enum order rather than the dictionary, so rows come out sorted. The
    /// n-th trigger found reuses row n or instantiates a new row. Example: triggers on events 3 and
    /// 1 put event 1 in row 0 and event 3 in row 1.
    /// </summary>
    private void UpdateTriggerList()
    {
        int displayCount = 0;
        // 相同的事件不能重复，但是list还有序，不得不这么写效率低下的代码
        for (TerrainEffectEvent i = TerrainEffectEvent.TurnStart; (int)i < 6; i++)
        {
            if (!SelectedInfo.TriggerMap.TryGetValue((int)i, out Trigger trigger))
                continue;

            int curEventType = (int)i;  // lambda要用到循环变量
            LanguageData languageData = BattleModel.Instance.GetTerrainEffectLanguageData(SelectedInfo.ID);
        
            // item实例化
            TransformContainer container;
            if (TriggerList.Count > displayCount)
            {
                container = mContainer[TriggerList.GetItem(displayCount)];
            }
            else
            {
                container = mContainer[TriggerList.InstantiateItem(-1)];
            }
        
            // 设置语言包标题
            container["EventName"].TextMeshProUGUI.text = i.ToChinese();
        
            // 触发条件按钮点击事件
            container["EventBtn"].SetButtonOnClick(() =>
            {
                Action callback = new Action(() => ValidateSelectedNode());
                // Passes the trigger, a callback that revalidates the selected node, and the
                // trigger's language data to the single-trigger editor.
                UIManager.Instance.Open(PanelEnum.EditorSingleTrigger, trigger, callback, trigger.GetLanguageData());
            });
        
            // 删除按钮点击事件
            container["RemoveBtn"].SetButtonOnClick(() =>
            {
                // Removes the map entry and its language entry together; refreshing the dropdown
                // then offers the freed event again.
                SelectedInfo.TriggerMap.Remove(curEventType);
                languageData.ChildMap.Remove(trigger.ID);
                
                UpdateTriggerDropdownOptions();
                UpdateTriggerList();
                
                ValidateSelectedNode();
            });

            container["ChangeBtn"].SetButtonOnClick(() =>
            {
                // Offers event numbers 0 to 5 except the current one, including types already in
                // use; the callback handles those by swapping.
                using var _1 = ListPool<int>.Block(out var options);
            
                for (int j = 0; j < 6; j++)
                {
                    if (j == curEventType) continue;
                    options.Add(j);
                }
            
                // PanelItemDropdown下拉面板的出现位置在按钮下方
                container["EventBtn"].rectTransform.GetWorldCorners(GlobalManager.Corners);
                // Index 3 of GetWorldCorners is the bottom-right corner. A null camera converts as
                // for a screen-space overlay canvas.
                Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[3]);

                Func<int, string> toStr = delegate(int value)
                {
                    return ((TerrainEffectEvent)value).ToChinese();
                };
                // If the target type already has a trigger, that trigger takes over the current
                // type and ID, so the two swap places; otherwise the current entries are removed.
                // In both cases this trigger is then stored under the target type with the
                // matching ID. Example: moving the trigger on 2 to 4 while 4 is in use leaves the
                // old trigger from 4 under key "2" and this trigger under key "4".
                Action<int> callback = delegate(int type)
                {
                    if (SelectedInfo.TriggerMap.TryGetValue(type, out var temp))    // 说明当前要切换的事件类型已经存在
                    {
                        temp.ID = curEventType.ToString();
                        temp.GetLanguageData().ID = temp.ID;
                        SelectedInfo.TriggerMap[curEventType] = temp;
                        languageData.ChildMap[temp.ID] = temp.GetLanguageData();
                    }
                    else
                    {
                        SelectedInfo.TriggerMap.Remove(curEventType);
                        languageData.ChildMap.Remove(trigger.ID);    // 这里必须得用trigger.ID，不能用temp.ID，因为当前要切换的事件类型可能原本不存在map
                    }

                    trigger.ID = type.ToString();
                    trigger.GetLanguageData().ID = trigger.ID;
                    SelectedInfo.TriggerMap[type] = trigger;
                    languageData.ChildMap[trigger.ID] = trigger.GetLanguageData();
                    
                    UpdateTriggerDropdownOptions();
                    UpdateTriggerList();
                };
            
                // Set before the panel opens: direction, screen anchor, button width, the choices,
                // their labels and the callback.
                PanelItemSelectionBase<int>.SetArgs(UIDirection.TopRight, screenPosition, container["EventBtn"].rectTransform.rect.width, options, toStr, callback);
                UIManager.Instance.OpenUnique(PanelEnum.IntItemSelection);
            });
        
            displayCount++;
        }
        
        // Removes rows left over from a previous template or from a removed trigger.
        TriggerList.TrimItem(displayCount);
    }
    
    private void OnEditNameBtn()
    {
        if (SelectedInfo == null)
            return;
        
        // Empty names are ignored. A new name updates the template, the label and the currently
        // selected tree item.
        Action<string> callback = (value) =>
        {
            if (string.IsNullOrEmpty(value))
                return;
            
            SelectedInfo.SetName(value);
            NameText.text = value;
            
            // 更新树视图
            TreeNode<ITreeViewCustomItem> node = CatalogTree.SelectedNode;
            TreeViewCustomItem treeItem = node.Item as TreeViewCustomItem;
            treeItem.Name = value;
        };
        
        // MultiLineSubmit makes Enter submit the name, while the description editor uses
        // MultiLineNewline so Enter inserts a line break.
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, 
            new EditorStringArgs(SelectedInfo.GetName(), callback, TMP_InputField.LineType.MultiLineSubmit));
    }
    
    private void OnEditDescBtn()
    {
        if (SelectedInfo == null)
            return;
        
        // Unlike the name, an empty description is accepted; the label shows the formatted text.
        Action<string> callback = (value) =>
        {
            SelectedInfo.SetDesc(value);
            DescText.text = TextFormater.FormatText(TextFormater.InputTextType.Normal, value, null, null, null);
        };
        
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, 
            new EditorStringArgs(SelectedInfo.GetDesc(), callback, TMP_InputField.LineType.MultiLineNewline));
    }
    
    /// <summary>
    /// Hides the preview image before the picker opens; UpdatePreview shows it again for this
    /// panel. The current effect is looked up by name in the native or the regular FX assets
    /// according to IsNativeFX, and the chosen asset's LongName is written back.
    /// </summary>
    private void OnEditFxBtn()
    {
        m_PreviewImage.enabled = false;
        
        if (SelectedInfo.IsNativeFX)
        {
            NativeFX nativeFXData;
            EditableAssetsManager.GetNativeFX(SelectedInfo.VisualEffectName, out nativeFXData);
        
            Action<IEditableAsset> callback = (o) =>
            {
                NativeFX fxData = o as NativeFX;
                SelectedInfo.VisualEffectName = fxData.LongName;
                FxText.text = fxData.LongName;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.NativeFX, nativeFXData, callback);
        }
        else
        {
            FXData fxData;
            EditableAssetsManager.GetFX(SelectedInfo.VisualEffectName, out fxData);
            
            Action<IEditableAsset> callback = (o) =>
            {
                FXData fxData = o as FXData;
                SelectedInfo.VisualEffectName = fxData.LongName;
                FxText.text = fxData.LongName;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.FX, fxData, callback);
        }
    }
    
    private void OnAllowExternalCreationToggleChanged(bool value)
    {
        if (SelectedInfo == null)
            return;

        SelectedInfo.AllowExternalCreation = value;
    }
    
    /// <summary>
    /// Adds the new template under the target catalog, gives it that catalog's name, and scrolls to
    /// and selects its new node so OnNodeSelected loads it.
    /// </summary>
    private void OnAddEffectBnt()
    {
        TreeNode<ITreeViewCustomItem> node;
        
        if (CatalogTree.SelectedNode == null)
        {
            // 一个节点都没有则创建一个默认分类节点，添加到默认分类下
            node = FindCatalogNode("default", ModManager.CurModID != 0);
        }
        else
        {
            node = CatalogTree.SelectedNode.Parent ?? CatalogTree.SelectedNode;  // 添加到选中目录下，如果选中节点本身为目录的话，直接添加到这个目录
            // While editing a mod, a base catalog is replaced by the mod catalog of the same name,
            // which is created if it is missing.
            if (ModManager.CurModID > 0 && !node.Item.IsModCatalog())
            {
                node = FindCatalogNode(node.Item.GetName(), ModManager.CurModID != 0);
            }
        }
        
        TerrainEffectTemplate template = BattleModel.Instance.AddTerrainEffectTemplate(ModManager.CurModID);
        TreeViewCustomCatalog treeViewCatalog = (TreeViewCustomCatalog)node.Item;
        template.Catalog = treeViewCatalog.Name;
        
        TreeViewCustomItem treeItem = new TreeViewCustomItem(TreeViewCustomItemType.TerrainEffect, template.ID.ModID,
            template.ID.ID, template.GetName());
        TreeNode<ITreeViewCustomItem> addNode = new TreeNode<ITreeViewCustomItem>(treeItem);
        node.Nodes.Add(addNode);

        CatalogTree.ScrollTo(addNode);
        CatalogTree.SelectNode(addNode);
    }

    /// <summary>
    /// Uses the same catalog placement as adding, but always under the selected item's parent. The
    /// clone is made for the current mod from SelectedInfo.
    /// </summary>
    private void OnDuplicateEffectBtn()
    {
        if (SelectedInfo == null)
            return;

        TreeNode<ITreeViewCustomItem> node = CatalogTree.SelectedNode.Parent;
        if (ModManager.CurModID > 0 && !node.Item.IsModCatalog())
        {
            node = FindCatalogNode(node.Item.GetName(), ModManager.CurModID != 0);
        }
        
        TerrainEffectTemplate template = BattleModel.Instance.CloneTerrainEffectTemplate(ModManager.CurModID, SelectedInfo);
        TreeViewCustomCatalog treeViewCatalog = (TreeViewCustomCatalog)node.Item;
        template.Catalog = treeViewCatalog.Name;
        
        TreeViewCustomItem treeItem = new TreeViewCustomItem(TreeViewCustomItemType.TerrainEffect, template.ID.ModID,
            template.ID.ID, template.GetName());
        TreeNode<ITreeViewCustomItem> addNode = new TreeNode<ITreeViewCustomItem>(treeItem);
        node.Nodes.Add(addNode);

        CatalogTree.ScrollTo(addNode);
        CatalogTree.SelectNode(addNode);
    }
    
    private void OnSaveBtn()
    {
        BattleModel.Instance.SaveTerrainEffectTemplateData(ModManager.CurModID);
    }
    
    private void OnDeleteEffectBtn()
    {
        if (SelectedInfo == null)
            return;

        // Inside a mod, templates whose ModID is 0 cannot be deleted.
        if (ModManager.CurModID > 0 && SelectedInfo.ID.ModID == 0)
            return;

        // Runs when the prompt closes, so it reads SelectedInfo and the selected node as they are
        // at that moment.
        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                BattleModel.Instance.RemoveTerrainEffectTemplate(SelectedInfo.ID);
                
                TreeNode<ITreeViewCustomItem> parentNode = CatalogTree.SelectedNode.Parent;
                parentNode.Nodes.Remove(CatalogTree.SelectedNode);
            }
        };
        string content = Singleton<LocalizationManager>.Instance.Format("是否确认删除{0}？", SelectedInfo.GetName());
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Content = content, Callback = callback, Buttons = PromptButton.Confirm_Cancel
        });
    }
    
    private void OnReloadBtn()
    {
        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                // Reloads the current mod's data, then rebuilds the tree with key (0, 0) rather
                // than the selected ID.
                BattleModel.Instance.LoadTerrainEffectTemplateData(ModManager.CurModID);
                
                TreeViewData.Clear();
                TreeViewData.UpdateData(TreeViewCustomItemType.TerrainEffect, new CompoundKey((ulong)0, 0), ModManager.CurModID == 0, true);
            }
        };
        string content = "重新读取本地数据，将覆盖未保存的修改，是否继续？";
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Content = content, Callback = callback, Buttons = PromptButton.Confirm_Cancel
        });
    }
    
    public override void OnConfirm()
    {
        // Does nothing unless the panel was opened with a callback and a template is selected; the
        // panel closes only after the ID is handed back.
        if (Callback != null && SelectedInfo != null)
        {
            Callback(SelectedInfo.ID);
            UIManager.Instance.Close(this);
        }
    }

    /// <summary>
    /// Copies SelectedInfo into the widgets. The WithoutNotify setters keep the change handlers
    /// from writing back, and setting CatalogInput.text does not raise onEndEdit. The trigger
    /// dropdown, the trigger rows and the preview are rebuilt last.
    /// </summary>
    private void UpdateInfo()
    {
        IdText.SetText("{0}", SelectedInfo.ID.ID);
        NameText.text = SelectedInfo.GetName();
        DescText.text = SelectedInfo.GetDesc();
        FxText.text = SelectedInfo.VisualEffectName;

        FxTypeDropdown.SetValueWithoutNotify(SelectedInfo.IsNativeFX ? 0 : 1);
        TeamDropdown.SetValueWithoutNotify((int)SelectedInfo.EffectedTeamType);
        CatalogInput.text = SelectedInfo.Catalog;
        TriggerCountInput.SetTextWithoutNotify(SelectedInfo.MaxTriggerCount.ToString());
        
        AllowExternalCreationToggle.SetIsOnWithoutNotify(SelectedInfo.AllowExternalCreation);
        
        UpdateTriggerDropdownOptions();
        UpdateTriggerList();

        BattleManager.Instance.FxPreviewRoot.Play(SelectedInfo.VisualEffectName, SelectedInfo.IsNativeFX);
    }

    /// <summary>
    /// Reacts only to events carrying this panel's ID. It turns the image back on and replays the
    /// selected effect, or clears the preview when nothing is selected.
    /// </summary>
    private void UpdatePreview(int panelId)
    {
        if (panelId == PanelID)
        {
            if (!m_PreviewImage.enabled)
                m_PreviewImage.enabled = true;
            
            if (SelectedInfo != null)
            {
                BattleManager.Instance.FxPreviewRoot.Play(SelectedInfo.VisualEffectName, SelectedInfo.IsNativeFX);
            }
            else
            {
                BattleManager.Instance.FxPreviewRoot.Clear();
            }
        }
    }
}

/*
 * Drives an editor panel for environment objects: a catalog tree on one side and a detail pane for
 * the selected object on the other. Selecting an item node loads its info into mEnvironmentObjInfo
 * and fills the pane, and every later edit writes into that shared object. New, copy, rename-ID
 * and delete go through the model singletons and then patch the tree nodes in place rather than
 * rebuilding it. Show must run before use so that mModID and the tree data are set, and Hide
 * clears the tree data again.
 */
using Custom;
using Custom.Distribution;
using System;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public class PanelEnvironmentObjEditor : PanelBase
{
    public EditorPanel EditorPanel;
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;

    /// <summary>
    /// The object shown in the detail pane; it is set to null when a catalog node is selected, so
    /// handlers that check it do nothing until an item is picked.
    /// </summary>
    private EnvironmentObjInfo mEnvironmentObjInfo;
    public ItemList mTextList;

    /// <summary>
    /// Taken from Show's first argument, 0 when none is passed; it decides mod-side catalogs and
    /// the ID passed to Util.CheckInfoID.
    /// </summary>
    private ulong mModID;

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("新建", OnNewObjBtn);
        EditorPanel.CreateButton("复制", OnCopyObjBtn);
        EditorPanel.CreateButton("保存", OnSaveBtnClick);
        EditorPanel.CreateButton("删除", OnDeleteBtn);

        mContainer["IDRoot"]["EditBtn"].SetButtonOnClick(OnEditIDBtn);

        mContainer["CommentRoot"]["Comment"].InputField.onEndEdit.AddListener(OnEndEditComment);
        mContainer["CatalogInputField"].InputField.onEndEdit.AddListener(OnEndEditCatalog);

        mContainer["ImageBtn"].SetButtonOnClick(OnImageBtn);
        mContainer["RemoveImageBtn"].SetButtonOnClick(OnRemoveImageBtn);

        // This fires on a toggle; when the node is left not expanded, it is also selected.
        CatalogTree.NodeToggle.AddListener((UIWidgets.TreeNode<ITreeViewCustomItem> node) =>
        {
            if(!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });

        CatalogTree.NodeSelected.AddListener((UIWidgets.TreeNode<ITreeViewCustomItem> selectedNode) =>
        {
            // Catalog nodes are not TreeViewCustomItem, so the cast gives null and the else branch
            // hides the pane.
            TreeViewCustomItem selectedItem = selectedNode.Item as TreeViewCustomItem;
            if (null != selectedItem)
            {
                mContainer["InfoRoot"].SetActive(true);
                mEnvironmentObjInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(selectedItem.StringID, DataType.Game, 0);
                mContainer["InfoRoot"]["ID"].InputField.text = mEnvironmentObjInfo.ID + "";
                // Rows are looked up by the enum's integer value, which relies on the rows having
                // been instantiated in this same enum order in Init.
                for (EnvironmentObjText i = EnvironmentObjText.DefaultName; (int)i < 11; i++)
                {
                    string itemName = i.ToString();

                    var itemContainer = mContainer[mTextList.GetItem((int)i)];
                    itemContainer["ContentText"].Text.text = mEnvironmentObjInfo.GetLanguageText(itemName);
                }

                mContainer["CommentRoot"]["Comment"].InputField.text = mEnvironmentObjInfo.Comment;
                mContainer["CatalogInputField"].InputField.text = mEnvironmentObjInfo.Catalog;

                ShowImage();
            }
            else
            {
                mEnvironmentObjInfo = null;
                mContainer["InfoRoot"].SetActive(false);
            }
        });

        // One row is created per text enum value, in order, so row index and enum value stay
        // aligned for the selection handler.
        mTextList.Init(null);
        for (EnvironmentObjText i = EnvironmentObjText.DefaultName; (int)i < 11; i++)
        {
            string textName = i.ToString();

            var itemContainer = mContainer[mTextList.InstantiateItem()];
            itemContainer["Label"].Text.text = i.ToChinese();
            itemContainer["Label"].ToolTip.Init(PanelEnum.ToolTip, i.GetCustomTooltip());
            itemContainer["EditBtn"].SetButtonOnClick( () => 
            {
                // The language data is fetched when the button is clicked, so the callback edits
                // whichever object was selected at that moment.
                LanguageData languageData = mEnvironmentObjInfo.GetLanguageData();
                Action<string> callback = (value) =>
                {
                    // An empty entry leaves DefaultName with a placeholder, so the object always
                    // has a name, while any other key is removed from the map.
                    if (value.Length > 0)
                    {
                        languageData.SetText(textName, value);
                    }
                    else
                    {
                        if(textName == EnvironmentObjText.DefaultName.ToString())
                        {
                            value = "未命名";
                            languageData.SetText(textName, value);
                        }
                        else
                        {
                            languageData.Map?.Remove(textName);
                        }
                    }

                    // Only the DefaultName edit changes the tree label; the row text is updated in
                    // every case.
                    if (textName == EnvironmentObjText.DefaultName.ToString())
                    {
                        TreeViewCustomItem selectedItem = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
                        selectedItem.Name = value;
                    }
                    itemContainer["ContentText"].Text.text = value;
                };
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(languageData.GetText(textName), callback, TMPro.TMP_InputField.LineType.MultiLineNewline));
            });
        }
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            // Unboxing needs a boxed ulong exactly; a boxed int here throws InvalidCastException.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        UpdateCatalogList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Show rebuilds this through UpdateCatalogList, so each opening starts from fresh data.
        TreeViewData.Clear();
    }

    private void UpdateCatalogList()
    {
        TreeViewData.UpdateData(TreeViewCustomItemType.Environment, null, true, true);
    }

    #region EditorPanel按钮

    public void OnNewObjBtn()
    {
        var selectedNode = CatalogTree.SelectedNode;
        // With nothing selected, the first root catalog marked IsDefault is used as the target.
        if (selectedNode == null)
        {
            foreach (var node in CatalogTree.Nodes)
            {
                if ((node.Item as TreeViewCustomCatalog).IsDefault)
                {
                    selectedNode = node;
                    break;
                }
            }
        }

        Action<string> callback = (newID) =>
        {
            if (string.IsNullOrEmpty(newID))
                return;

            // The ID is normalised by Util.CheckInfoID before it is added, and the model returns
            // null when that ID already exists, which leads to the prompt below.
            newID = Util.CheckInfoID(newID, mModID, 2.ToString());
            EnvironmentObjInfo envObjInfo = EnvironmentObjModel.Instance.AddEnvObjInfo(newID, mModID);
            if (envObjInfo != null)
            {
                MapEntityInfo entityInfo = MapEntityModel.Instance.GenerateEntityInfo(envObjInfo.ID, MapEntityType.EnvironmentObj, mModID);

                // An item node resolves to its parent catalog, while a catalog node is used as is.
                var node = selectedNode.Parent ?? selectedNode;
                var catalog = node.Item as TreeViewCustomCatalog;
                // When editing a mod while a base catalog is chosen, the node is swapped for the
                // mod-side catalog with the same name, but the Catalog string still comes from the
                // original node.
                if (mModID > 0 && !node.Item.IsModCatalog())
                {
                    node = CatalogTree.FindCatalogNode(catalog.Name, true);
                }
                envObjInfo.Catalog = catalog.Name;
                var newNode = TreeViewData.GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Environment, envObjInfo.ModID, envObjInfo.ID, envObjInfo.GetLanguageText("DefaultName")));
                node.Nodes.Add(newNode);
                CatalogTree.ScrollTo(newNode);
                CatalogTree.SelectNode(newNode);

                // The entity info is saved first, then the object info.
                MapEntityModel.Instance.SaveEntityInfo(entityInfo.ID);
                EnvironmentObjModel.Instance.SaveEnvObjInfo(envObjInfo.ID);
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "已存在相同ID的环境物",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                });
            }
        };

        // Without a current mod, the ID is generated as "env_" plus the next "EnvObj" counter;
        // otherwise the user types it in the string editor.
        if (ModManager.CurModID == 0)
        {
            string newID = "env_" + GlobalManager.Instance.GetNextID("EnvObj").ToString();
            callback.Invoke(newID);
        }
        else
        {
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
        }
    }

    public void OnCopyObjBtn()
    {
        if (mEnvironmentObjInfo == null)
            return;

        Action<string> callback = (newID) =>
        {
            if (string.IsNullOrEmpty(newID))
                return;

            newID = Util.CheckInfoID(newID, mModID, 2.ToString());
            EnvironmentObjInfo newEnvObjInfo = EnvironmentObjModel.Instance.CopyEnvObjInfo(newID, mModID, mEnvironmentObjInfo);
            if (newEnvObjInfo != null)
            {
                MapEntityInfo entityInfo = MapEntityModel.Instance.CloneEntityInfo(MapEntityModel.Instance.GetEntityInfo(mEnvironmentObjInfo.ID), newID, mModID);

                // The copy lands in the same catalog as the source, taken from the selected node's
                // parent.
                var node = CatalogTree.SelectedNode.Parent;
                var catalog = node.Item as TreeViewCustomCatalog;
                if (mModID > 0 && !node.Item.IsModCatalog())
                {
                    node = CatalogTree.FindCatalogNode(catalog.Name, true);
                }
                newEnvObjInfo.Catalog = catalog.Name;
                var newNode = TreeViewData.GetSubNode(new TreeViewCustomItem(TreeViewCustomItemType.Environment, newEnvObjInfo.ModID, newEnvObjInfo.ID, newEnvObjInfo.GetLanguageText("DefaultName")));
                node.Nodes.Add(newNode);
                CatalogTree.ScrollTo(newNode);
                CatalogTree.SelectNode(newNode);

                MapEntityModel.Instance.SaveEntityInfo(entityInfo.ID);
                EnvironmentObjModel.Instance.SaveEnvObjInfo(newEnvObjInfo.ID);
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = "已存在相同ID的环境物",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                });
            }
        };

        if (ModManager.CurModID == 0)
        {
            string newID = "env_" + GlobalManager.Instance.GetNextID("EnvObj").ToString();
            callback.Invoke(newID);
        }
        else
        {
            // The string editor opens prefilled with the source ID.
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mEnvironmentObjInfo.ID, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
        }
    }

    public void OnSaveBtnClick()
    {
        EnvironmentObjModel.Instance.SaveAllEnvObjInfo(mModID);
    }

    public void OnDeleteBtn()
    {
        // Only objects whose ModID matches the current mod can be deleted; the same guard protects
        // ID and image edits.
        if (mEnvironmentObjInfo == null || mEnvironmentObjInfo.ModID != ModManager.CurModID)
            return;

        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                // Deletion is requested through SetEnvObjID with a null target ID.
                EnvironmentObjModel.Instance.SetEnvObjID(mEnvironmentObjInfo.ID, null);

                // The parent is captured first because the selected node is then recycled and
                // removed from it.
                var node = CatalogTree.SelectedNode.Parent;
                TreeViewData.RecycleSubNode(CatalogTree.SelectedNode);
                node.Nodes.Remove(CatalogTree.SelectedNode);
            }
        };

        string content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mEnvironmentObjInfo.ID);
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = content,
            Callback = callback,
            Buttons = PromptButton.No | PromptButton.Yes
        });
    }
    #endregion

    #region 右侧信息

    public void OnEndEditComment(string value)
    {
        mEnvironmentObjInfo.Comment = value;
    }

    public void OnEndEditCatalog(string value)
    {
        // When the edit was cancelled, GameTempValue.CanCancel is cleared.
        if (mContainer["CatalogInputField"].InputField.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }

        // A move needs a matching mod owner, a non-empty name and an actual change; otherwise the
        // field reverts to the stored catalog.
        if (mEnvironmentObjInfo.ModID == ModManager.CurModID && value.Length > 0 && mEnvironmentObjInfo.Catalog != value)
        {
            mEnvironmentObjInfo.Catalog = value;

            // BeginUpdate and EndUpdate batch the remove and add into one tree update.
            CatalogTree.Nodes.BeginUpdate();
            var node = CatalogTree.SelectedNode;
            var parentNode = CatalogTree.SelectedNode.Parent;
            parentNode.Nodes.Remove(node);
            // For mod objects the lookup targets mod-side catalogs.
            var newNode = CatalogTree.FindCatalogNode(value, mEnvironmentObjInfo.ModID != 0);
            newNode.Nodes.Add(node);
            CatalogTree.Nodes.EndUpdate();
            if (node.IsVisible && node.Parent.IsVisible)
            {
                CatalogTree.ScrollTo(node);
                CatalogTree.SelectNode(node);
            }
        }
        else
        {
            mContainer["CatalogInputField"].InputField.text = mEnvironmentObjInfo.Catalog;
        }
    }

    private void OnEditIDBtn()
    {
        if (mEnvironmentObjInfo == null || mEnvironmentObjInfo.ModID != ModManager.CurModID)
            return;

        Action<string> callback = (targetID) =>
        {
            if (string.IsNullOrEmpty(targetID))
                return;

            targetID = Util.CheckInfoID(targetID, mModID, 2.ToString());
            // The tree item is renamed and re-sorted only when the model reports success.
            bool succeed = EnvironmentObjModel.Instance.SetEnvObjID(mEnvironmentObjInfo.ID, targetID);
            if (succeed)
            {
                mContainer["InfoRoot"]["ID"].InputField.text = mEnvironmentObjInfo.ID;

                var item = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
                item.StringID = targetID;
                var parentNode = CatalogTree.SelectedNode.Parent;
                // Only the siblings are re-sorted, so the renamed item takes its new place within
                // its catalog.
                parentNode.Nodes.Sort(CatalogTree.GetComparison());
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mEnvironmentObjInfo.ID, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
    }

    private void ShowImage()
    {
        var sprite = Util.GetSprite(mEnvironmentObjInfo.CustomSP);
        // A Unity object converts to false when it is null or destroyed, so a missing sprite hides
        // the image.
        if (sprite)
        {
            mContainer["CharacterImageItem"]["Image"].Image.sprite = sprite;
            mContainer["CharacterImageItem"]["Image"].Image.enabled = true;
        }
        else
        {
            mContainer["CharacterImageItem"]["Image"].Image.enabled = false;
        }
    }

    private void OnImageBtn()
    {
        if (mEnvironmentObjInfo == null || mEnvironmentObjInfo.ModID != ModManager.CurModID)
            return;

        var panel = UIManager.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
        panel.OnSelect = (s) => {
            // The stored path always ends in ".png": for example "trees/oak" becomes
            // "trees/oak.png", while "oak.png" is kept as is.
            if (s.LongName.EndsWith(".png"))
            {
                mEnvironmentObjInfo.CustomSP = s.LongName;
            } else
            {
                mEnvironmentObjInfo.CustomSP = s.LongName + ".png";
            }
            // The picked sprite is shown directly, without reloading it from the stored path.
            mContainer["CharacterImageItem"]["Image"].Image.sprite = s.Sprite;
            mContainer["CharacterImageItem"]["Image"].Image.enabled = true;
        };
    }

    private void OnRemoveImageBtn()
    {
        if (mEnvironmentObjInfo == null || mEnvironmentObjInfo.ModID != ModManager.CurModID)
            return;

        // Clearing CustomSP to null is how an image is removed; ShowImage then finds no sprite.
        mEnvironmentObjInfo.CustomSP = null;
        mContainer["CharacterImageItem"]["Image"].Image.enabled = false;
    }
    #endregion

    /// <summary>
    /// Unity calls this every frame; F2 renames the selected catalog only while the panel is open
    /// and not covered.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
            return;

        if (UIManager.Instance.IsCovered(this, out _))
            return;

        if (Input.GetKeyDown(KeyCode.F2))
        {
            var selectedNode = CatalogTree.SelectedNode;

            // Only a non-default catalog whose mod flag matches the editing mode (mModID != 0) can
            // be renamed.
            if (selectedNode?.Item is TreeViewCustomCatalog catalog && !catalog.IsDefault && catalog.IsMod == (mModID != 0))
            {
                Action<string> callback = (value) =>
                {
                    if (string.IsNullOrEmpty(value))
                        return;

                    bool exist = false;
                    // A name already used by a root catalog of the same mod flag is rejected
                    // without any message.
                    foreach (var node in CatalogTree.Nodes)
                    {
                        var item = node.Item as TreeViewCustomCatalog;
                        if (item.IsMod == catalog.IsMod && item.Name == value)
                        {
                            exist = true;
                            break;
                        }
                    }

                    if (exist)
                        return;
                    // Each child object's Catalog field is rewritten before the catalog node
                    // itself is renamed and the roots are re-sorted.
                    foreach (var node in selectedNode.Nodes)
                    {
                        TreeViewCustomItem item = node.Item as TreeViewCustomItem;
                        EnvironmentObjInfo envObjInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(item.StringID, DataType.Game, 0);
                        envObjInfo.Catalog = value;
                    }
                    catalog.Name = value;
                    CatalogTree.Nodes.Sort(CatalogTree.GetComparison());
                };

                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("修改分类名", catalog.Name, TMPro.TMP_InputField.LineType.MultiLineSubmit, callback));
            }
        }
    }
}

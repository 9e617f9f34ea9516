/*
 * Runs an editor panel that lists formulas in a catalog tree and shows the selected formula's ID,
 * sort ID, catalog and description. From there the user can add, copy, edit, delete and save
 * formulas, or hand a chosen ID back to a caller. Show reads an optional starting formula ID from
 * args[0] and a selection callback from args[1], then fills the tree. Tree selection replaces
 * mFormular, which the edit, copy, delete, save and confirm handlers then act on. Changes are
 * accepted only when the formula's ModID equals ModManager.CurModID; otherwise the field is
 * restored from the formula. Hide clears the state and the tree data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Custom;
using UIWidgets;
using UnityEngine.Events;
using Custom.Distribution;
using TMPro;

public class PanelEditorFormularList : PanelBase
{
    public TreeViewCustom       CatalogTree;
    public TreeViewCustomData   TreeViewData;
    public EditorPanel          EditorPanel;

    /// <summary>
    /// Set by Show and by tree selection, and reset to null by Hide and by a confirmed delete.
    /// </summary>
    private Formular            mFormular;      // 当前选择公式
    /// <summary>
    /// Non-null only when a caller opened the panel to pick a formula; it decides whether SelectBtn
    /// is shown and whether OnConfirm does anything.
    /// </summary>
    private Action<string>      mCallback;      // 选择回调

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加", OnAddFormularBtnClick);
        EditorPanel.CreateButton("复制", OnCopyFormularBtn);
        EditorPanel.CreateButton("保存当前", OnSaveBtnClick);
        EditorPanel.CreateButton("全部保存", OnSaveAllBtnClick);
        EditorPanel.CreateButton("删除", OnRemoveFormularBtnClick);

        mContainer["SelectBtn"].SetButtonOnClick(OnConfirm);
        mContainer["EditBtn"].SetButtonOnClick(OnEditBtn);
        mContainer["IDInputField"].InputField.interactable = false;       // ID不可修改
        mContainer["SortIDRoot"].Active = true;
        mContainer["SortIDInput"].SetInputFieldOnEndEdit(OnSortIDInputEndEdit);

        mContainer["CatalogInputField"].SetInputFieldOnEndEdit((string value) => {
            if (mContainer["CatalogInputField"].InputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            // A catalog change needs three things: the formula belongs to the current mod, the
            // value is non-empty and the value differs from the current catalog. The node then
            // moves under the catalog node that FindCatalogNode returns, and the second argument
            // is true for non-zero ModIDs. Otherwise the field text goes back to the stored
            // catalog.
            if (mFormular.ModID == ModManager.CurModID && value.Length > 0 && mFormular.Catalog != value)
            {
                mFormular.Catalog = value;
                var node = CatalogTree.FindCatalogNode(value, mFormular.ModID != 0);
                CatalogTree.ChangeNodeParent(CatalogTree.SelectedNode, node);
            }
            else
            {
                mContainer["CatalogInputField"].InputField.text = mFormular.Catalog;
            }
        });

        // 如果当前节点未展开，也选中
        CatalogTree.NodeToggle.AddListener((node) => {
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });

        // 选择ID回调
        CatalogTree.NodeSelected.AddListener((selectedNode) => {
            // Only nodes whose Item is a TreeViewCustomItem load a formula; any other node hides
            // the description area.
            var item = selectedNode.Item as TreeViewCustomItem;
            if (item != null)
            {
                mContainer["DescRoot"].Active = true;

                mFormular = FormularModel.Instance.GetFormula(item.StringID);
                mContainer["IDInputField"].InputField.text = mFormular.ID;
                mContainer["SortIDInput"].InputField.text = mFormular.SortID;
                mContainer["CatalogInputField"].InputField.text = mFormular.Catalog;
                mContainer["Desc"].Text.text = mFormular.ToString();
            }
            else
            {
                mContainer["DescRoot"].Active = false;
            }
        });
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // With a null args[0], mFormular keeps its previous value, which is null after Hide.
        // args[1] must be an Action<string> or null, or the cast throws.
        if (args[0] != null)
        {
            mFormular = FormularModel.Instance.GetFormula(args[0] as string);
        }
        mCallback = (Action<string>)args[1];
        mContainer["SelectBtn"].Active = mCallback != null;
        UpdateCatalogList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mFormular = null;
        mCallback = null;
        TreeViewData.Clear();
    }

    private void UpdateCatalogList()
    {
        // mFormular?.ID is null when Show was called without a starting formula.
        TreeViewData.UpdateData(TreeViewCustomItemType.Formula, mFormular?.ID, true, true);
    }

    // 编辑时不能改变公式的ID
    void OnIDInputFieldEndEdit(string targetID)
    {
    }

    void OnSortIDInputEndEdit(string sortID)
    {
        // Formulas from another mod keep their sort ID, and the input shows the stored value
        // again.
        if (mFormular.ModID == ModManager.CurModID)
        {
            mFormular.SortID = sortID;
        }
        else
        {
            mContainer["SortIDInput"].InputField.text = mFormular.SortID;
        }
    }

    void OnEditBtn()
    {
        // Only formulas of the current mod can be opened in the formula editor.
        if (mFormular == null || mFormular.ModID != ModManager.CurModID)
        {
            return;
        }
        // Runs when the editor returns a formula. It replaces the map entry under the same ID,
        // renames the selected node and re-validates both the node and its parent catalog, so it
        // expects the selection not to have changed meanwhile.
        Action<Formular> callback = (newFormular) =>
        {
            mFormular = newFormular;
            FormularModel.Instance.FormularMap[mFormular.ID] = newFormular;

            var item = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
            item.Name = mFormular.Name;
            mContainer["Desc"].Text.text = mFormular.ToString();

            (CatalogTree.SelectedNode.Item as TreeViewCustomItem).Validate();
            (CatalogTree.SelectedNode.Parent.Item as TreeViewCustomCatalog).Validate();
        };
        UIManager.Instance.Open(PanelEnum.EditorFormular, mFormular, callback);
    }

    void OnAddFormularBtnClick()
    {
        // With nothing selected, the first top-level node whose catalog has IsDefault set becomes
        // the target.
        var selectedNode = CatalogTree.SelectedNode;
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

        Action<string> inputCallback = (newID) =>
        {
            // The ID is normalized by CheckInfoID before the duplicate check, so both generated
            // and typed IDs go through the same rule.
            newID = Util.CheckInfoID(newID, ModManager.CurModID);
            if (FormularModel.Instance.GetFormula(newID) == null)
            {
                var formular = FormularModel.Instance.AddFormular(newID, ModManager.CurModID);
                // A node with a parent is treated as a formula whose catalog is the parent, while
                // a node without one is the catalog itself.
                var targetNode = selectedNode.Parent != null ? selectedNode.Parent : selectedNode;
                
                // Mod公式增加在非Mod节点处
                if (formular.ModID > 0 && !targetNode.Item.IsModCatalog())
                {
                    // A mod formula placed under a non-mod catalog is moved to the mod catalog
                    // node of the same name, with the true flag passed to FindCatalogNode.
                    targetNode = CatalogTree.FindCatalogNode(targetNode.Item.GetName(), true);
                }
                
                // The formula's Catalog string is taken from the chosen node's name, so the model
                // and the tree agree before saving.
                formular.Catalog = targetNode.Item.GetName();
                CatalogTree.CreateNode(TreeViewCustomItemType.Formula, formular.ModID, formular.ID, formular.Name, targetNode);
                FormularModel.Instance.SaveFormular(formular);
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() {
                    Content = "已存在相同ID的公式",
                    YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes,
                });
            }
        };

        // 编辑器ID取ConfigEditor.xlsx的最大值
        if (ModManager.CurModID == 0)
        {
            // For CurModID 0 the next ID is generated and used at once with no prompt; for any
            // other mod the user types the ID.
            string id = GlobalManager.Instance.GetNextID("Formula").ToString();
            inputCallback(id);
        }
        else
        {
            // Mod ID不能出现生成po问题 由我们自行控制ID避免重复
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, inputCallback));
        }
    }

    void OnCopyFormularBtn()
    {
        if (mFormular != null)
        {
            Action<string> inputCallback = (newID) =>
            {
                newID = Util.CheckInfoID(newID, ModManager.CurModID);
                // A null result from CloneFormular is reported with the same duplicate-ID prompt
                // as when adding.
                var formular = FormularModel.Instance.CloneFormular(mFormular, newID, ModManager.CurModID);
                if (formular != null)
                {
                    // A selected formula node copies into its parent catalog; a selected catalog
                    // node without a parent copies into itself.
                    var targetNode = CatalogTree.SelectedNode.Parent != null ? CatalogTree.SelectedNode.Parent : CatalogTree.SelectedNode;

                    // Mod公式增加在非Mod节点处
                    if (formular.ModID > 0 && !targetNode.Item.IsModCatalog())
                    {
                        targetNode = CatalogTree.FindCatalogNode(targetNode.Item.GetName(), true);
                    }

                    formular.Catalog = targetNode.Item.GetName();
                    CatalogTree.CreateNode(TreeViewCustomItemType.Formula, formular.ModID, formular.ID, formular.Name, targetNode);
                    FormularModel.Instance.SaveFormular(formular);
                }
                else
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                    {
                        Content = "已存在相同ID的公式",
                        YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                }
            };
            // 编辑器ID取ConfigEdior.xlsx的最大值
            if (ModManager.CurModID == 0)
            {
                string id = GlobalManager.Instance.GetNextID("Formula").ToString();
                inputCallback(id);
            }
            else
            {
                // Mod ID不能出现生成po问题 由我们自行控制ID避免重复
                UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mFormular.ID, TMP_InputField.LineType.MultiLineSubmit, inputCallback));
            }
        }
    }

    void OnRemoveFormularBtnClick()
    {
        // Deleting needs a formula of the current mod and a selected node that is a formula item,
        // not a catalog.
        if (mFormular == null || mFormular.ModID != ModManager.CurModID || !(CatalogTree.SelectedNode?.Item is TreeViewCustomItem))
        {
            return;
        }
        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                // This runs only after the user confirms. It removes the model entry first, then
                // the node from its parent's children, and clears mFormular so later handlers see
                // no selection.
                FormularModel.Instance.RemoveFormular(mFormular);
                var parentNode = CatalogTree.SelectedNode.Parent;
                parentNode.Nodes.Remove(CatalogTree.SelectedNode);
                mFormular = null;
            }
        };
        var content = LocalizationManager.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mFormular.ID);
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = content, Callback = callback, Buttons = PromptButton.Yes | PromptButton.No });
    }

    public void OnSaveBtnClick()
    {
        if (mFormular != null)
        {
            FormularModel.Instance.SaveFormular(mFormular);
        }
    }

    public void OnSaveAllBtnClick()
    {
        // Saves every formula belonging to the current mod, whatever is selected.
        FormularModel.Instance.SaveByEditor(ModManager.CurModID);
    }

    public override void OnConfirm()
    {
        // Without a caller callback or a selected formula, confirming does nothing and the panel
        // stays open.
        if (mCallback == null || mFormular == null)
        {
            return;
        }
        mCallback(mFormular.ID);
        UIManager.Instance.Close(this);
    }
}

/*
 * Recipe editor. A catalog tree lists recipes, and selecting a recipe node shows its fields. Every
 * field writes straight into the selected RecipeInfo (mCurRecipeInfo) when editing ends. Material
 * rows are built one per material and indexed by item ID in mMaterialItemMap, so amount edits,
 * removals and item swaps can find their row again. Adding, copying and deleting go through
 * RecipeModel and mirror the change in the tree, and saving passes the current mod ID to the
 * model. When Show receives a callback, the Select button returns the chosen recipe's ID. Fields
 * are editable only when the recipe belongs to the current mod.
 */
using System;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PanelEditorRecipe : PanelBase
{
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;
    public EditorPanel EditorPanel;

    private ItemList mMaterialItemList;
    /// <summary>
    /// This is the recipe being edited. It is null while a catalog node is selected and after Hide.
    /// </summary>
    private RecipeInfo mCurRecipeInfo;

    private InputField mIDInputField;
    private InputField mProductAmountInputField;
    private InputField mWorkAmountInputField;
    private InputField mSkillLevelInputField;
    private InputField mFermentationTimeInput;
    private Dropdown mTypeDropdown;
    private Text mProductIDText;
    private Text mProductNameText;

    /// <summary>
    /// Set only when Show receives a second argument. It is invoked with the recipe ID from
    /// OnConfirm.
    /// </summary>
    private Action<string> mCallback;

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加配方", OnAddRecipeBtnClick);
        EditorPanel.CreateButton("复制配方", OnCopyBtn);
        EditorPanel.CreateButton("删除配方", OnDeleteRecipeBtn);
        EditorPanel.CreateButton("全部保存", OnSaveBtn);

        mMaterialItemList = mContainer["MaterialItemList"].ItemList;
        // Material rows are created manually through InstantiateItem, so no update callback is
        // passed.
        mMaterialItemList.Init(null);

        mIDInputField = mContainer["RecipeIDInputField"].InputField;

        mTypeDropdown = mContainer["RecipeTypeDropdown"].Dropdown;
        mTypeDropdown.ClearOptions();
        // Dropdown indices line up with RecipeType values from Cooking up to Count, so RecipeType
        // is stored as the option index (see OnTypeDropdownValueChanged).
        for (RecipeType type = RecipeType.Cooking; type < RecipeType.Count; type++)
        {
            var option = new Dropdown.OptionData(type.ToChinese());
            mTypeDropdown.options.Add(option);
        }
        mTypeDropdown.onValueChanged.AddListener(OnTypeDropdownValueChanged);

        mProductIDText = mContainer["ProductInfoIDText"].Text;
        mProductNameText = mContainer["ProductInfoNameText"].Text;
        mProductAmountInputField = mContainer["ProductAmountInputField"].InputField;
        mProductAmountInputField.onEndEdit.AddListener(OnEndEditProductAmount);
        mWorkAmountInputField = mContainer["WorkAmountInputField"].InputField;
        mWorkAmountInputField.onEndEdit.AddListener(OnEndEditWorkAmount);
        mSkillLevelInputField = mContainer["LevelInputField"].InputField;
        mSkillLevelInputField.onEndEdit.AddListener(OnEndEditLevel);
        mFermentationTimeInput = mContainer["FermentationTimeField"].InputField;
        mFermentationTimeInput.onEndEdit.AddListener(OnEndEditFermentationTime);

        mContainer["ProductItemBtn"].SetButtonOnClick(OnProductItemBtnClick);
        mContainer["AddMaterialBtn"].SetButtonOnClick(OnAddMaterialBtnClick);
        mContainer["SelectBtn"].SetButtonOnClick(OnConfirm);
        // When a toggle leaves a node collapsed, that node also becomes the selected node.
        CatalogTree.NodeToggle.AddListener((node) =>
        {
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });
        CatalogTree.NodeSelected.AddListener((selectedNode) =>
        {
            // Recipe leaves are TreeViewCustomItem. Any other node is treated as a catalog and
            // hides the info panel.
            if (selectedNode.Item is TreeViewCustomItem customItem)
            {
                //如果选中的是配方，则显示配方界面
                RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(customItem.StringID);
                mContainer["RecipeInfoRoot"].Active = true;
                OnRecipedItemSelect(recipeInfo);
            }
            else
            {
                //如果选中的是分类，则不显示信息界面
                mContainer["RecipeInfoRoot"].Active = false;
                mCurRecipeInfo = null;
            }
        });
        mContainer["CatalogInputField"].SetInputFieldOnEndEdit((string value) =>
        {
            // 判断是否取消
            if (mContainer["CatalogInputField"].InputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            // An empty entry or an unchanged name restores the field to the recipe's catalog. A
            // new name moves the selected recipe node under the catalog node found for it, and the
            // mod-side catalog is used when the recipe's ModID is non-zero.
            if (value.Length > 0 && mCurRecipeInfo.Catalog != value)
            {
                mCurRecipeInfo.Catalog = value;
                TreeNode<ITreeViewCustomItem> targetNode = CatalogTree.FindCatalogNode(value, mCurRecipeInfo.ModID != 0);//查找新Catalog的Node
                CatalogTree.ChangeNodeParent(CatalogTree.SelectedNode, targetNode);//将配方结点移到新Catalog分类
            }
            else
            {
                mContainer["CatalogInputField"].InputField.text = mCurRecipeInfo.Catalog;
            }
        });
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            // args[0] is a recipe ID. It becomes the initial selection that ShowRecipeList passes
            // to the tree.
            mCurRecipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(args[0] as string);
        }
        if (args.Length > 1)
        {
            // A callback in args[1] turns the panel into a picker by showing the Select button.
            mCallback = args[1] as Action<string>;
            mContainer["SelectBtn"].Active = true;
        }
        else
        {
            mContainer["SelectBtn"].Active = false;
        }

        ShowRecipeList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCurRecipeInfo = null;
        mCallback = null;
        TreeViewData.Clear();
    }

    public void ShowRecipeList()
    {
        // The current recipe ID, or null if there is none, is passed on so the tree can select
        // that recipe when it is built.
        TreeViewData.UpdateData(TreeViewCustomItemType.Recipe, mCurRecipeInfo?.ID, true, true);
    }

    public void OnRecipedItemSelect(RecipeInfo recipeInfo)
    {
        if (mCurRecipeInfo != recipeInfo)
        {
            mCurRecipeInfo = recipeInfo;
        }
        ShowRecipeInfo();
    }

    public void ShowRecipeInfo()
    {
        ItemModel itemModel = SingletonMonoBehaviour<ItemModel>.Instance;
        // If the product item cannot be found, the name label is cleared instead of showing stale
        // text.
        if (itemModel.TryGetItemInfo(mCurRecipeInfo.ItemInfoID, out ItemInfo itemInfo))
        {
            mProductNameText.text = itemInfo.GetText("Name");
        }
        else
        {
            mProductNameText.text = string.Empty;
        }

        mContainer["CatalogInputField"].InputField.text = mCurRecipeInfo.Catalog;
        mIDInputField.text = mCurRecipeInfo.ID;
        // The dropdown index equals the numeric RecipeType, the same mapping that
        // OnTypeDropdownValueChanged writes back.
        mTypeDropdown.SetValueWithoutNotify(mCurRecipeInfo.RecipeType);
        mProductIDText.text = mCurRecipeInfo.ItemInfoID;
        mProductAmountInputField.text = mCurRecipeInfo.Amount.ToString();
        mWorkAmountInputField.text = mCurRecipeInfo.WorkToMake.ToString();
        mSkillLevelInputField.text = mCurRecipeInfo.RequiredSkillLevel.ToString();
        mFermentationTimeInput.text = mCurRecipeInfo.FermentationTime.ToString();
        // Fermentation time is only shown for Wine recipes, both here and when the type dropdown
        // changes.
        if (mCurRecipeInfo.RecipeType == (int)RecipeType.Wine)
        {
            mContainer["FermentationTimeRoot"].Active = true;
        }
        else
        {
            mContainer["FermentationTimeRoot"].Active = false;
        }
        UpdateMaterialList();
        // Editing is allowed only when the recipe's ModID equals the current mod. For example, an
        // official recipe (ModID 0) opened while editing mod 3 becomes read-only, and the block
        // overlay covers its materials.
        mContainer["CatalogInputField"].InputField.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mTypeDropdown.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mSkillLevelInputField.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mWorkAmountInputField.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mProductAmountInputField.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mFermentationTimeInput.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mContainer["ProductItemBtn"].Button.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mContainer["AddMaterialBtn"].Button.interactable = mCurRecipeInfo.ModID == ModManager.CurModID;
        mContainer["RecipeInfoRoot/MaterialsRoot/block"].Active = mCurRecipeInfo.ModID != ModManager.CurModID;
    }

    /// <summary>
    /// Maps each material's InfoID to its row transform. InitMaterialItem, OnMaterialEditBtn and
    /// OnRemoveMaterialBtn keep it in step with the row list.
    /// </summary>
    private Dictionary<string, Transform> mMaterialItemMap = new Dictionary<string, Transform>();
    //存下每个材料的transform便于重新设置
    private void SetMaertialItem(TransformContainer container, RecipeMaterial material)
    {
        ItemModel itemModel = SingletonMonoBehaviour<ItemModel>.Instance;
        // An unknown ID leaves itemInfo null, so the name label is set to null.
        itemModel.TryGetItemInfo(material.InfoID, out ItemInfo itemInfo);
        container["ItemInfoIDText"].Text.text = material.InfoID;
        container["ItemInfoNameText"].Text.text = itemInfo?.GetText("Name");
        container["ItemAmountInputField"].InputField.text = material.Amount.ToString();
        // These handlers capture the material object itself, so they keep working after
        // OnMaterialEditBtn changes its InfoID and rebinds the row.
        container["RemoveBtn"].SetButtonOnClick(() =>
        {
            OnRemoveMaterialBtn(material.InfoID);
        });
        container["ItemInfoBtn"].SetButtonOnClick(() =>
        {
            OnMaterialEditBtn(material);
        });
        container["ItemAmountInputField"].SetInputFieldOnEndEdit((string value) =>
        {
            OnEndEditMaterialAmount(material, value);
        });
    }
    public void InitMaterialItem(RecipeMaterial material)
    {
        var item = mMaterialItemList.InstantiateItem();
        TransformContainer container = mContainer[item];
        SetMaertialItem(container, material);
        // Registers the row under its item ID so later edits can find it.
        mMaterialItemMap[material.InfoID] = container.transform;
    }

    public void UpdateMaterialList()
    {
        // The rows and the map are rebuilt together from the recipe's materials, so neither keeps
        // entries from a previously shown recipe.
        mMaterialItemList.Clear();
        mMaterialItemMap.Clear();
        foreach (var item in mCurRecipeInfo.Materials)
        {
            InitMaterialItem(item);
        }
    }

    public void OnMaterialEditBtn(RecipeMaterial material)
    {
        Action<List<string>> callback = (selectedItemInfos) =>
        {
            // Only the first selected item is used as the replacement.
            string infoID = selectedItemInfos[0];
            // Choosing an item that is already a material does nothing. Otherwise the row is
            // looked up under the old ID first, re-keyed to the new ID, and then rebound with the
            // updated material.
            if (!mCurRecipeInfo.ContainMaterial(infoID))
            {
                TransformContainer container = mContainer[mMaterialItemMap[material.InfoID]];
                mMaterialItemMap[infoID] = container.transform;
                mMaterialItemMap.Remove(material.InfoID);
                material.InfoID = infoID;
                SetMaertialItem(container, material);
            }
        };
        using (ListPool<ItemInfo>.Block(out List<ItemInfo> itemInfos))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfos);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfos, 1, callback);
        }
    }

    public void OnEndEditMaterialAmount(RecipeMaterial material, string value)
    {
        // Empty, non-numeric or below-1 amounts become 1, so parsing below always sees
        // a valid number.
        if (value.Length == 0 || !int.TryParse(value, out int parsedAmount) || parsedAmount < 1)
        {
            value = "1";
        }

        // After the check above, value always parses to at least 1. For example, "0" becomes "1"
        // and is stored as 1, while "25" is stored as 25.
        int resultAmount = 1;
        int.TryParse(value, out resultAmount);
        resultAmount = Mathf.Clamp(resultAmount, 1, int.MaxValue);
        material.Amount = resultAmount;
        // Writes the normalized amount back into the material's own row, found through the map.
        mContainer[mMaterialItemMap[material.InfoID]]["ItemAmountInputField"].InputField.text = resultAmount.ToString();
    }

    public void OnRemoveMaterialBtn(string key)
    {
        // Additions and swaps both check ContainMaterial, so at most one material has this ID. The
        // loop stops at the first match.
        for (int i = mCurRecipeInfo.Materials.Count - 1; i >= 0; i--)
        {
            if (mCurRecipeInfo.Materials[i].InfoID == key)
            {
                mCurRecipeInfo.Materials.RemoveAt(i);
                break;
            }
        }
        // Removes the row and its map entry after the data entry is removed.
        mMaterialItemList.RemoveItem(mMaterialItemMap[key]);
        mMaterialItemMap.Remove(key);
    }

    public void OnProductItemBtnClick()
    {
        if (mCurRecipeInfo == null) { return; }
        Action<List<string>> callback = (selectedItemInfos) =>
        {
            // The first selected item becomes the product.
            mCurRecipeInfo.ItemInfoID = selectedItemInfos[0];
            ItemModel itemModel = SingletonMonoBehaviour<ItemModel>.Instance;
            itemModel.TryGetItemInfo(mCurRecipeInfo.ItemInfoID, out ItemInfo itemInfo);
            mProductIDText.text = mCurRecipeInfo.ItemInfoID;
            mProductNameText.text = itemInfo?.GetText("Name");
            //产物变化后，列表上的名称应该也变化
            TreeViewCustomItem temp = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
            temp.Name = mCurRecipeInfo.GetProductName();
        };
        using (ListPool<ItemInfo>.Block(out List<ItemInfo> itemInfos))
        {
            // Only items whose SubType appears in this recipe type's SubItemTypeList are offered
            // as products.
            RecipeTypeInfo recipeType = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeTypeInfo(mCurRecipeInfo.RecipeType);
            ItemModel itemModel = SingletonMonoBehaviour<ItemModel>.Instance;
            foreach (var item in itemModel.mItemInfoMap)
            {
                if (recipeType.SubItemTypeList.Contains(item.Value.SubType))
                {
                    itemInfos.Add(item.Value);
                }
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfos, 1, callback);
        }
    }
    private void OnTypeDropdownValueChanged(int index)
    {
        // The dropdown index is stored directly as the recipe type.
        mCurRecipeInfo.RecipeType = index;
        if (mCurRecipeInfo.RecipeType == (int)RecipeType.Wine)
        {
            mContainer["FermentationTimeRoot"].Active = true;
        }
        else
        {
            mContainer["FermentationTimeRoot"].Active = false;
        }
    }
    public void OnEndEditProductAmount(string value)
    {
        if (mCurRecipeInfo != null)
        {
            // The product amount is at least 1. An empty entry, text or 0 becomes "1", so the
            // int.Parse below always succeeds.
            if (value.Length == 0 || !int.TryParse(value, out int productAmount) || productAmount < 1)
            {
                value = "1";
            }
            mCurRecipeInfo.Amount = int.Parse(value);
            mProductAmountInputField.text = value;
        }
    }

    public void OnEndEditWorkAmount(string value)
    {
        if (mCurRecipeInfo != null)
        {
            // A failed parse yields 0, so both bad text and values of 0 or less are stored as 1.
            int.TryParse(value, out int workAmount);
            if (!(workAmount > 0))
            {
                workAmount = 1;
            }
            mCurRecipeInfo.WorkToMake = workAmount;
            mWorkAmountInputField.text = workAmount.ToString();
        }
    }

    public void OnEndEditLevel(string value)
    {
        if (mCurRecipeInfo != null)
        {
            // The skill level is at least 0. For example, "-1" or "" becomes "0" before parsing.
            if (value.Length == 0 || !int.TryParse(value, out int level) || level < 0)
            {
                value = "0";
            }
            mCurRecipeInfo.RequiredSkillLevel = int.Parse(value);
            mSkillLevelInputField.text = value;
        }
    }
    public void OnEndEditFermentationTime(string value)
    {
        if (mCurRecipeInfo != null)
        {
            // A failed parse yields 0, and the clamp turns negative values into 0. For example,
            // "-3" is stored as 0.
            int.TryParse(value, out int time);
            time = Mathf.Clamp(time, 0, int.MaxValue);
            mCurRecipeInfo.FermentationTime = time;
            mFermentationTimeInput.text = time.ToString();
        }
    }

    public void OnAddMaterialBtnClick()
    {
        if (mCurRecipeInfo != null)
        {
            Action<List<string>> callback = (itemInfoIDs) =>
            {
                for (int i = 0; i < itemInfoIDs.Count; i++)
                {
                    string id = itemInfoIDs[i];
                    // IDs already in the recipe are skipped. Each new material starts with Amount
                    // 1 and gets its own row.
                    if (!mCurRecipeInfo.ContainMaterial(id))
                    {
                        RecipeMaterial material = new RecipeMaterial()
                        {
                            InfoID = id,
                            Amount = 1,
                        };
                        mCurRecipeInfo.Materials.Add(material);
                        InitMaterialItem(material);
                    }

                }
            };
            using (ListPool<ItemInfo>.Block(out List<ItemInfo> itemInfos))
            {
                SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfos);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfos, int.MaxValue, callback);
            }
        }
    }

    /// <summary>
    /// 添加配方按钮点击事件,打开输入ID界面，ID不为空且无已有的相同ID的信息则创建一个新的信息用于编辑
    /// </summary>
    public void OnAddRecipeBtnClick()
    {
        // New recipes go under the selected node. If nothing is selected, they go under the root
        // catalog marked as default.
        TreeNode<ITreeViewCustomItem> parentNode = CatalogTree.SelectedNode;
        if (parentNode == null)//如果没有选中结点，则使用默认分类
        {
            foreach (var nodeItem in CatalogTree.Nodes)
            {
                if ((nodeItem.Item as TreeViewCustomCatalog).IsDefault)
                {
                    parentNode = nodeItem;
                    break;
                }
            }
        }

        Action<string> callback = (string newID) =>
        {
            if (string.IsNullOrEmpty(newID))
            {
                return;
            }
            // The entered ID is passed through Util.CheckInfoID with the current mod before the
            // recipe is created.
            newID = Util.CheckInfoID(newID, ModManager.CurModID);
            // A null result means the ID is already in use, and the prompt below is shown.
            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.AddRecipe(newID, ModManager.CurModID);
            if (recipeInfo != null)
            {
                //处理父节点,如果为空的话则需要找到或创建ROOT下的一个分类
                TreeNode<ITreeViewCustomItem> fatherNode = parentNode.Item is TreeViewCustomItem ? parentNode.Parent : parentNode;
                //如果是Mod的ID，父结点有可能是官方ID则需要找Mod下的同名分类
                if (recipeInfo.ModID > 0 && !fatherNode.Item.IsModCatalog())
                {
                    fatherNode = CatalogTree.FindCatalogNode(fatherNode.Item.GetName(), true);
                }
                //修改recipeInfoCatalog
                recipeInfo.Catalog = fatherNode.Item.GetName();
                CatalogTree.CreateNode(TreeViewCustomItemType.Recipe, recipeInfo.ModID, recipeInfo.ID, recipeInfo.GetProductName(), fatherNode);
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = "此ID已存在，请重新设置ID",
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                    Buttons = PromptButton.Yes
                });
            }
        };

        // The ID entry starts empty.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, callback));
    }

    /// <summary>
    /// 配方删除按钮点击事件
    /// </summary>
    public void OnDeleteRecipeBtn()
    {
        if (mCurRecipeInfo == null)
        {
            return;
        }

        if (ModManager.CurModID > 0 && mCurRecipeInfo.ModID == 0)//试图删除官方配方，剔除
        {
            return;
        }

        var callback = new Action<bool>((confirm) =>
        {
            if (confirm)
            {
                // Removes the recipe from the model first, then detaches the selected node from
                // its parent catalog.
                SingletonMonoBehaviour<RecipeModel>.Instance.DeleteRecipe(mCurRecipeInfo.ID);
                TreeNode<ITreeViewCustomItem> fatherNode = CatalogTree.SelectedNode.Parent;
                fatherNode.Nodes.Remove(CatalogTree.SelectedNode);
            }
        });
        // The message names the recipe ID that will be deleted.
        string msg = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", mCurRecipeInfo.ID);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = msg,
            Callback = callback,
            Buttons = PromptButton.Yes | PromptButton.No
        });
    }

    /// <summary>
    /// 保存按钮点击事件
    /// </summary>
    public void OnSaveBtn()
    {
        // Saving passes the current mod ID to RecipeModel.
        SingletonMonoBehaviour<RecipeModel>.Instance.SaveInfo(ModManager.CurModID);
    }

    public override void OnConfirm()
    {
        // Both a callback from Show and a selected recipe are needed before anything is returned.
        if (mCallback == null || mCurRecipeInfo == null)
        {
            return;
        }
        mCallback.Invoke(mCurRecipeInfo.ID);
        // The panel closes only after the callback has received the ID.
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnCopyBtn()
    {
        if (mCurRecipeInfo != null)
        {
            Action<string> callback = (newID) =>
            {
                if (string.IsNullOrEmpty(newID))
                {
                    return;
                }
                newID = Util.CheckInfoID(newID, ModManager.CurModID);
                // The copy is made from the selected recipe. A null result shows the prompt below
                // instead of adding a node.
                RecipeInfo newRecipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.CopyRecipe(newID, mCurRecipeInfo, ModManager.CurModID);
                if (newRecipeInfo != null)
                {
                    //处理父节点,如果为空的话则需要找到或创建ROOT下的一个分类
                    TreeNode<ITreeViewCustomItem> fatherNode = CatalogTree.SelectedNode.Parent;
                    //如果是Mod的ID，父结点有可能是官方ID则需要找Mod下的同名分类
                    if (newRecipeInfo.ModID > 0 && !fatherNode.Item.IsModCatalog())
                    {
                        fatherNode = CatalogTree.FindCatalogNode(fatherNode.Item.GetName(), true);
                    }
                    //修改recipeInfoCatalog
                    newRecipeInfo.Catalog = fatherNode.Item.GetName();
                    CatalogTree.CreateNode(TreeViewCustomItemType.Recipe, newRecipeInfo.ModID, newRecipeInfo.ID, newRecipeInfo.GetProductName(), fatherNode);
                }
                else
                {
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = "已存在相同ID的效果",
                        YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes
                    });
                }
            };
            // The ID entry is prefilled with the source recipe's ID.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mCurRecipeInfo.ID, TMP_InputField.LineType.MultiLineSubmit, callback));
        }
    }

    public void OnImportBtn()
    {
        // Loads recipe data through RecipeModel.LoadExcelData.
        SingletonMonoBehaviour<RecipeModel>.Instance.LoadExcelData();
    }
}

/*
 * Drives a building's production screen inside an owning panel, whose container it borrows in
 * Init. Show takes a building ID, loads its produce data and fills two dynamic lists: pending
 * products and work in progress. It also fills the worker count and the recipe tree, where
 * clicking a recipe queues a product. Events for this building only set dirty flags, and Update
 * rebuilds each dirty list once, after refreshing the progress bars every frame. Clicking a
 * product enters an edit mode in which a ScrollListenerBlocker panel turns mouse-wheel steps into
 * swaps in the product order, until a touch ends it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

using Custom;
using UIWidgets;

public class PanelProduce : MonoBehaviour
{
    /// <summary>
    /// Taken from the owning panel in Init; every list item is looked up through it by transform.
    /// </summary>
    private TransformContainer mContainer;

    [SerializeField]
    private TreeViewCustom m_RecipeTreeView;

    [SerializeField]
    private TreeViewCustomData m_TreeViewData;

    [SerializeField]
    private DynamicItemList m_ProducingList;

    [SerializeField]
    private DynamicItemList m_ProductList;

    [SerializeField]
    private GameObject m_ScrollingMark;

    private int mBuildingID;
    private BuildingData mBuildingData;
    private BuildingInfo mBuildingInfo;

    private int mRecipeType;
    private RecipeTypeInfo mRecipeTypeInfo;

    private ProduceData m_ProduceData;

    /// <summary>
    /// Set by event handlers and by wheel swaps, and consumed in Update, so several changes in one
    /// frame cause a single rebuild.
    /// </summary>
    bool m_ProducingListDirty = false;
    bool m_ProductListDirty = false;

    /// <summary>
    /// While true, one product (m_ScrollingItemIndex) is being moved with the mouse wheel and the
    /// other items' buttons are disabled.
    /// </summary>
    bool m_Editing = false;
    int m_ScrollingItemIndex;

    /// <summary>
    /// Must run before Show, since Show fills the lists that are initialised here.
    /// </summary>
    public void Init(PanelBase panelBase)
    {
        mContainer = panelBase.Container;

        m_ProducingList.Init(DynamicItemList.UIDataType.Generic, OnProducingItemUpdate);
        m_ProducingList.onDynamicItemInstantiate += OnProducingItemInstantiate;
        m_ProductList.Init(DynamicItemList.UIDataType.Generic, OnProductItemUpdate);
        m_ProductList.onDynamicItemInstantiate += OnProductItemInstantiate;

        // 配方列表：点击添加到 产品清单 中
        m_RecipeTreeView.NodeSelected.AddListener(selectedNode =>
        {
            // Only leaf recipe items queue a product, and the list refreshes only if AddProduct
            // reports success; any other node just toggles open or closed.
            if (selectedNode.Item is TreeViewCustomItem item)
            {
                if (m_ProduceData.AddProduct(item.StringID))
                    UpdateProductList(false);
            }
            else
                selectedNode.IsExpanded = !selectedNode.IsExpanded;

            // Selection is cleared after every click, so the tree never keeps a selected node.
            m_RecipeTreeView.DeselectAll();
        });
    }

    public void UnInit()
    {
    }

    public void Show(params object[] args)
    {
        m_ProducingListDirty = false;
        m_ProductListDirty = false;
        m_Editing = false;

        // args[0] must be the building ID as a boxed int.
        mBuildingID = (int)args[0];
        m_ProduceData = SingletonMonoBehaviour<ProduceModel>.Instance.GetProduceData(mBuildingID);

        mBuildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(mBuildingID);
        // The building's InfoID leads to its recipe type, which filters the recipe tree and picks
        // the tech value used for the worker count.
        mBuildingInfo = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(mBuildingData.InfoID);
        mRecipeType = mBuildingInfo.RecipeType;
        mRecipeTypeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeTypeInfo(mRecipeType);

        // Opening passes true for resetPos; every later refresh in this class passes false.
        UpdateProductList(true);
        UpdateProducingList(true);
        UpdateWorkerAmount();

        m_TreeViewData.UpdateData(TreeViewCustomItemType.CollectedRecipe, mRecipeType, false, false);

        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(2);

        // Removed in Hide with the same handlers; each handler ignores events whose building ID is
        // not mBuildingID.
        EventDispatcher.AddListener<int>("Produce.UpdateProductList", UpdateProductList);
        EventDispatcher.AddListener<int>("Produce.UpdateProducingList", UpdateProducingList);
        EventDispatcher.AddListener<int, int>("Produce.UpdateProductItem", OnProductItemUpdate);
    }

    public void Hide()
    {
        // A null m_ProduceData makes Update do nothing while the panel is hidden.
        m_ProduceData = null;
        m_TreeViewData.Clear();
        m_ProductList.ClearList();
        m_ProducingList.ClearList();
        
        EventDispatcher.RemoveListener<int>("Produce.UpdateProductList", UpdateProductList);
        EventDispatcher.RemoveListener<int>("Produce.UpdateProducingList", UpdateProducingList);
        EventDispatcher.RemoveListener<int, int>("Produce.UpdateProductItem", OnProductItemUpdate);
    }

    /// <summary>
    /// 生产队列发生变化时，在下一次 Update 时更新
    /// </summary>
    /// <param name="buildingID"></param>
    private void UpdateProducingList(int buildingID)
    {
        if (buildingID == mBuildingID)
            m_ProducingListDirty = true;
    }

    /// <summary>
    /// Immediate rebuild; the int overload above only marks the list dirty for Update.
    /// </summary>
    private void UpdateProducingList(bool resetPos)
    {
        m_ProducingList.SetDataList(m_ProduceData.ProducingList);
        m_ProducingList.UpdateList(resetPos);
    }

    private void OnProducingItemUpdate(Transform transform, int index)
    {
        var container = mContainer[transform];
        m_ProducingList.TryGetData(index, out ProduceWorkData data);

        var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(data.RecipeID);
        if (recipeInfo != null)
        {
            container["Name"].TextMeshProUGUI.text = recipeInfo.GetProductName();

            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(data.ChrID);
            container["ChrName"].TextMeshProUGUI.text = chr?.GetName();

            // The bar shows CurrentWorkAmount against the recipe's WorkToMake.
            container["Fill"].Image.fillAmount = data.CurrentWorkAmount / recipeInfo.WorkToMake;
        }
        else
        {
            // A recipe ID with no info shows the localized Unknown text, no character name and an
            // empty bar.
            container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            container["ChrName"].TextMeshProUGUI.text = string.Empty;
            container["Fill"].Image.fillAmount = 0;
        }
    }

    private void OnProducingItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];

        // The index is looked up when the button is clicked rather than captured here, since this
        // handler is bound once per created transform while OnProducingItemUpdate fills it for an
        // index.
        container["RemoveBtn"].SetButtonOnClick(() => 
        {
            if (m_ProducingList.TryGetItemIndex(transform, out int idx))
            {
                m_ProduceData.RemoveProducingAt(idx);
                UpdateProducingList(false);
            }
        });
    }

    /// <summary>
    /// Called every frame from Update; it only touches items that currently have a transform, and
    /// fetches each item's data by transform, not by index.
    /// </summary>
    private void UpdateProducingItemProgress()
    {
        for (int i = 0; i < m_ProducingList.Count; i++)
        {
            var container = mContainer[m_ProducingList.GetItemInList(i)];
            if (m_ProducingList.TryGetData(container.transform, out ProduceWorkData data))
            {
                var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(data.RecipeID);
                if (recipeInfo != null)
                {
                    container["Fill"].Image.fillAmount = data.CurrentWorkAmount / recipeInfo.WorkToMake;
                }
                else
                {
                    container["Fill"].Image.fillAmount = 0;
                }
            }
        }
    }

    private void UpdateProductList(int buildingID)
    {
        if (buildingID == mBuildingID)
            m_ProductListDirty = true;
    }

    private void UpdateProductList(bool resetPos)
    {
        m_ProductList.SetDataList(m_ProduceData.ProductList);
        m_ProductList.UpdateList(resetPos);
    }

    /// <summary>
    /// Event entry point: refreshes one product row for this building, and only if that index
    /// currently has a transform.
    /// </summary>
    private void OnProductItemUpdate(int buildingId, int index)
    {
        if (buildingId == mBuildingID)
        {
            var tr = m_ProductList.GetItem(index);
            if (tr)
                OnProductItemUpdate(tr, index);
        }
    }

    private void OnProductItemUpdate(Transform transform, int index)
    {
        var container = mContainer[transform];
        m_ProductList.TryGetData(index, out PendingProduct data);

        var recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(data.RecipeID);
        if (recipeInfo != null)
        {
            container["ProductName"].TextMeshProUGUI.text = recipeInfo.GetProductName();
        }
        else
        {
            container["ProductName"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
        }

        // The first product is already at the top, so its TopBtn is disabled.
        container["TopBtn"].Button.interactable = index != 0;
        // Setting without notify and then invoking by hand makes the dropdown listener run even
        // when the value is unchanged, so the amount input is shown or hidden to match PlanType.
        container["PlanTypeDropdown"].TMP_Dropdown.SetValueWithoutNotify((int)data.PlanType);
        container["PlanTypeDropdown"].TMP_Dropdown.onValueChanged.Invoke((int)data.PlanType);
        // In edit mode every cancel button is off and only the row being moved stays clickable.
        container["CancelBtn"].Button.interactable = !m_Editing;
        container.Button.interactable = !m_Editing || index == m_ScrollingItemIndex;

        // Warns when the building lacks the decoration for the recipe or the materials are short.
        container["warning"].Active = !SingletonMonoBehaviour<RecipeModel>.Instance.BuildingHasDecoration(m_ProduceData.ID, data.RecipeID) || !SingletonMonoBehaviour<ItemModel>.Instance.HasEnoughMaterials(data.RecipeID);

        // 若为编辑模式则显示用于滚动的图标
        if (m_Editing && index == m_ScrollingItemIndex)
        {
            // The scroll mark is reparented onto the row being moved and stretched to fill it;
            // onTouch hides it again.
            m_ScrollingMark.transform.SetParent(transform, false);
            (m_ScrollingMark.transform as RectTransform).StretchRect();
            m_ScrollingMark.gameObject.SetActive(true);
        }
    }

    private void OnProductItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];

        container["PlanTypeDropdown"].TMP_Dropdown.onValueChanged.AddListener(value => 
        {
            if (!m_ProductList.TryGetData(transform, out PendingProduct product))
                return;

            product.PlanType = (ProducePlanType)value;
            switch (product.PlanType)
            {
                case ProducePlanType.Once:
                case ProducePlanType.Remain:
                    {
                        // Once and Remain show the amount input; the text is not overwritten while
                        // the player is typing in it.
                        container["InputRoot"].Active = true;
                        if (!container["InputField"].TMP_InputField.isFocused)
                            container["InputField"].TMP_InputField.SetTextWithoutNotify(product.PlannedAmount.ToString());
                        UpdateProductItemValueButtons(container, product);
                        break;
                    }
                case ProducePlanType.Repeat:
                    {
                        container["InputRoot"].Active = false;
                        break;
                    }
            }
        });

        container["InputField"].TMP_InputField.onEndEdit.AddListener(text => 
        {
            // 检查是否要取消点击物品选择界面按钮的计数
            if (container["InputField"].TMP_InputField.wasCanceled)
                GameTempValue.CanCancel = false;

            if (!m_ProductList.TryGetData(transform, out PendingProduct product))
                return;

            // Text that is not a number, or a negative value, becomes 0 and the field is reset,
            // e.g. "abc" or "-5" become 0; large values are stored as typed, and the increase
            // button is then disabled.
            if (!int.TryParse(text, out int amount) || amount < 0)
            {
                amount = 0;
                container["InputField"].TMP_InputField.SetTextWithoutNotify("0");
            }

            product.PlannedAmount = amount;
            UpdateProductItemValueButtons(container, product);
        });

        container["IncreaseBtn"].SetButtonOnClick(() => 
        {
            if (!m_ProductList.TryGetData(transform, out PendingProduct product))
                return;

            // Pre-increment, so the field shows the new amount.
            container["InputField"].TMP_InputField.SetTextWithoutNotify((++product.PlannedAmount).ToString());
            UpdateProductItemValueButtons(container, product);
        });

        container["DecreaseBtn"].SetButtonOnClick(() => 
        {
            if (!m_ProductList.TryGetData(transform, out PendingProduct product))
                return;

            container["InputField"].TMP_InputField.SetTextWithoutNotify((--product.PlannedAmount).ToString());
            UpdateProductItemValueButtons(container, product);
        });

        container["TopBtn"].SetButtonOnClick(() => 
        {
            if (m_ProductList.TryGetItemIndex(transform, out int idx))
            {
                m_ProduceData.ProductTop(idx);
                UpdateProductList(false);
            }
        });

        container["CancelBtn"].SetButtonOnClick(() => 
        {
            if (m_ProductList.TryGetItemIndex(transform, out int idx))
            {
                m_ProduceData.ProductList.RemoveAt(idx);
                UpdateProductList(false);
            }
        });

        // Clicking a row enters edit mode: the rebuild disables the other rows and shows the mark,
        // the blocker panel feeds wheel and touch events back here, and list scrolling stops.
        container.SetButtonOnClick(() => 
        {
            if (m_ProductList.TryGetItemIndex(transform, out int index))
            {
                m_Editing = true;
                m_ScrollingItemIndex = index;
                UpdateProductList(false);

                UnityAction<PointerEventData> onScroll = eventData =>
                {
                    // Wheel up swaps with the row above, e.g. index 3 swaps 2 and 3 and becomes 2;
                    // the index moves only when Swap reports success, and the rebuild waits for
                    // Update through the dirty flag.
                    if (eventData.scrollDelta.y > 0)
                    {
                        if (m_ProduceData.ProductList.Swap(m_ScrollingItemIndex - 1, m_ScrollingItemIndex))
                        {
                            --m_ScrollingItemIndex;
                            m_ProductList.LookatByIdx(m_ScrollingItemIndex);
                            m_ProductListDirty = true;
                        }
                    }
                    if (eventData.scrollDelta.y < 0)
                    {
                        if (m_ProduceData.ProductList.Swap(m_ScrollingItemIndex, m_ScrollingItemIndex + 1))
                        {
                            ++m_ScrollingItemIndex;
                            m_ProductList.LookatByIdx(m_ScrollingItemIndex);
                            m_ProductListDirty = true;
                        }
                    }
                };

                // Any touch leaves edit mode and rebuilds the list so every button is enabled
                // again.
                UnityAction onTouch = () =>
                {
                    m_Editing = false;
                    m_ScrollingMark.gameObject.SetActive(false);
                    UpdateProductList(false);
                };

                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ScrollListenerBlocker, onScroll, onTouch);

                m_ProductList.StopMovement();

            }
        });

        // Opens the detail panel for the row's recipe when its product-name tooltip is shown; it
        // returns null when the transform has no data.
        PanelBase OpenPanel()
        {
            if (!m_ProductList.TryGetData(transform, out PendingProduct product))
                return null;

            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(product.RecipeID);
            var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemAndRecipeDetail, recipeInfo, m_ProduceData.ID);
            return panel;
        }

        container["ProductName"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemAndRecipeDetail, OpenPanel);
    }

    private void UpdateProductItemValueButtons(TransformContainer container, PendingProduct product)
    {
        // The buttons keep the amount between 0 and 99999: increase is disabled at 99999 or more,
        // decrease at 0 or less.
        container["IncreaseBtn"].Button.interactable = product.PlannedAmount < 99999;
        container["DecreaseBtn"].Button.interactable = product.PlannedAmount > 0;
    }

    private void UpdateWorkerAmount()
    {
        // The tech value is truncated to an int for display.
        int max = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue(mRecipeTypeInfo.TechValueWorkerCount);
        mContainer["WorkerAmountText"].TextMeshProUGUI.SetText("{0}", max);
    }

    private void Update()
    {
        if (m_ProduceData == null)
            return;

        // Progress bars refresh every frame; the list rebuilds below run only when a flag is set.
        UpdateProducingItemProgress();

        if (m_ProducingListDirty)
        {
            m_ProducingListDirty = false;
            UpdateProducingList(false);
        }

        if (m_ProductListDirty)
        {
            m_ProductListDirty = false;
            UpdateProductList(false);
        }
    }
}

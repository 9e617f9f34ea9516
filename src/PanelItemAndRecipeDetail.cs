/*
 * Fills a recipe tooltip and sizes its scroll area. Show resets the scroll state, starts the
 * UpdateHeight coroutine, stores the recipe from args[0] and calls ShowInfo. ShowInfo rebuilds
 * every text row from m_TextList, moves each row under the BaseInfo, PropertyInfo, MaterialInfo or
 * DecorationInfo group, and hides any group left empty. At end of frame UpdateHeight caps the
 * area's height to the measured content, rebuilds the layout and calls UpdateScrollPrompt. That
 * call sets m_Scrollable, which TryScroll and the scroll listener then rely on.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Recipe tooltip: output amount, required knowledge, fermentation time, item text, materials with
/// owned counts, and required decorations; scrolls when content exceeds the height cap.
/// </summary>
public class PanelItemAndRecipeDetail : PanelBase
{
    [SerializeField] 
    private ItemList m_TextList;
    
    [SerializeField] 
    private LayoutElement m_ScrollLayoutElement;

    [SerializeField] 
    private ScrollRect m_ScrollRect;

    [SerializeField]
    private TextMeshProUGUI m_ControlPromptText;
    
    [SerializeField] 
    private GameObject m_PromptGameObject;

    [SerializeField] 
    private RectTransform m_ContentRectTrans;
    
    /// <summary>
    /// The recipe from the last Show; ShowInfo reads only this.
    /// </summary>
    private RecipeInfo m_CurRecipe;
    /// <summary>
    /// Handle of the running UpdateHeight pass, kept so the next Show can stop it.
    /// </summary>
    private Coroutine Coroutine;

    /// <summary>
    /// Written only by UpdateScrollPrompt and reset in Show, so TryScroll refuses input until the
    /// height pass has measured the content.
    /// </summary>
    private bool m_Scrollable;
    
    public override void Init(params object[] args)
    {
        // Rows are instantiated from this list in ShowInfo, and its Clear there drops the previous
        // recipe's rows.
        m_TextList.Init();
        // Every scroll movement rechecks whether the hint at the top should stay visible.
        m_ScrollRect.onValueChanged.AddListener(OnScrollValueChanged);
    }

    public override void Show(params object[] args)
    {
        m_Scrollable = false;
        // Starting at the top means the hint can show as soon as the height pass finds the content
        // taller than the cap.
        m_ScrollRect.verticalNormalizedPosition = 1f;
        
        // A still-running height pass from an earlier Show would write stale sizes.
        if (Coroutine != null)
        {
            StopCoroutine(Coroutine);
        }
        
        m_ControlPromptText.text = Singleton<LocalizationManager>.Instance.GetText("1788");  // 按ALT键查看详情
        // The coroutine waits until end of frame, so ShowInfo below fills the rows first.
        Coroutine = StartCoroutine(UpdateHeight());
        
        // The first argument must be a RecipeInfo; ShowInfo reads its fields without a null check.
        m_CurRecipe = args[0] as RecipeInfo;
        ShowInfo();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {

    }

    private void ShowInfo()
    {
        m_TextList.Clear();
        // The recipe type supplies both the required knowledge here and the building whose
        // decorations are checked further down.
        var recipeTypeInfo = RecipeModel.Instance.GetRecipeTypeInfo(m_CurRecipe.RecipeType);
        var knowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(recipeTypeInfo.RequiredKnowledge);
        string KnowledgeName = knowledgeInfo.GetName();
        //制作数量
        var tc = mContainer[m_TextList.InstantiateItem()];
        // The float overload fills the localized format's numeric placeholder with the output
        // amount.
        tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText("1415"), (float)m_CurRecipe.Amount);
        // Each row is created under the list's own parent, then moved into the group it belongs
        // to.
        tc.transform.SetParent(mContainer["BaseInfo"].transform);
        
        //所需知识与等级
        tc = mContainer[m_TextList.InstantiateItem()];
        tc.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID("1973", KnowledgeName, m_CurRecipe.RequiredSkillLevel.ToString());
        tc.transform.SetParent(mContainer["BaseInfo"].transform);
        
        //制作需求时间
        if (m_CurRecipe.RecipeType == (int)RecipeType.Wine)
        {
            // FermentationTime is in minutes; divide by 1440 for days, then by speed. E.g. 2880 at
            // speed 2 gives 1 day.
            float days = m_CurRecipe.FermentationTime / (60f * 24) / WineWorkshopModel.Instance.GetFermentationSpeed();
            if (days < 0.1f)
            {
                // Clamped so a very short time never shows as 0.
                days = 0.1f;
            }
            // Round up to two decimals: 1.234 becomes 1.24.
            days = Mathf.CeilToInt(days * 100f) / 100f;
            // 发酵时间
            tc = mContainer[m_TextList.InstantiateItem()];
            tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText("1404"), days);
            tc.transform.SetParent(mContainer["BaseInfo"].transform);
        }
        
        
        // If the item info is missing, the name falls back to the unknown text, the description is
        // emptied and the property group is hidden.
        if (ItemModel.Instance.TryGetItemInfo(m_CurRecipe.ItemInfoID, out var itemInfo))
        {
            mContainer["ItemName"].TextMeshProUGUI.text = itemInfo.GetText("Name");
            mContainer["Desc"].TextMeshProUGUI.text = itemInfo.GetText("Desc");

            using (ListPool<string>.Block(out var extraStr))
            {
                // Each string the item adds to the pooled list becomes one row; the group hides
                // when none are added.
                itemInfo.GetExtraDetail(extraStr);
                foreach (var value in extraStr)
                {
                    tc = mContainer[m_TextList.InstantiateItem()];
                    tc.TextMeshProUGUI.text = value;
                    tc.transform.SetParent(mContainer["PropertyInfo"].transform);
                }

                mContainer["PropertyInfo"].Active = extraStr.Count > 0;
            }

        }
        else
        {
            mContainer["ItemName"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            mContainer["Desc"].TextMeshProUGUI.text = string.Empty;
            mContainer["PropertyInfo"].Active = false;
        }
        
        //物品所需材料
        int cnt = 0;
        // Materials whose info cannot be found get no row and are not counted, so MaterialInfo
        // hides when none resolve.
        foreach(var v in m_CurRecipe.Materials)
        {
            string itemInfoID = v.InfoID;
            int amount = v.Amount;
            int ownAmout;
            if (ItemModel.Instance.TryGetItemInfo(itemInfoID, out var item))
            {
                tc = mContainer[m_TextList.InstantiateItem()];
                // Owned counts come only from the vault.
                ownAmout = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(itemInfoID, true);
                // Example: needing 5 while owning 3 shows the owned count in red as 3/5; owning 7
                // shows a plain 7/5.
                var materialCost = amount;
                
                // Short materials show the owned count in red, with the building that supplies it
                // when one is mapped.
                if (ownAmout < amount)
                {
                    //整体颜色变红
                    tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("{0}  <color=#ff0000>{1}</color>/{2}", item.GetText("Name"), ownAmout.ToString(), materialCost.ToString()));
                    //建筑有后显示对应的建筑名称
                    if (RecipeModel.Instance.mGameData.MaterialBuildingMap.TryGetValue(itemInfoID, out int buildingID))
                    {
                        // A mapped supplier building adds its name to the red line through a
                        // localized format.
                        var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingID);
                        tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.FormatTextID("1752", item.GetText("Name"), ownAmout.ToString(), materialCost.ToString(), buildingInfo.GetName()));
                    }
                    else
                    {
                        tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("{0} <color=#ff0000>{1}</color>/{2}", item.GetText("Name"), ownAmout.ToString(), materialCost.ToString()));
                    }
                }
                else
                {
                    tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.Format("{0}  {1}/{2}", item.GetText("Name"), ownAmout.ToString(), materialCost.ToString()));
                }

                tc.transform.SetParent(mContainer["MaterialInfo"].transform);
                cnt++;
            }
        }
        // cnt counts only materials that produced a row.
        mContainer["MaterialInfo"].Active = cnt > 0;

        //物品所需建筑
        int dCnt = 0;
        // A null or empty decoration list leaves dCnt at zero and hides the group.
        if (m_CurRecipe.RelyDecorations != null && m_CurRecipe.RelyDecorations.Count > 0)
        {
            for (int i=0;i<m_CurRecipe.RelyDecorations.Count;i++)
            {
                if (ItemModel.Instance.TryGetItemInfo(m_CurRecipe.RelyDecorations[i], out ItemInfo decInfo))
                {
                    tc = mContainer[m_TextList.InstantiateItem()];
                    // The finished building is fetched from the recipe type's building ID for each
                    // decoration.
                    var currentBuildInfo = BuildingModel.Instance.GetFinishedBuilding(recipeTypeInfo.BuildingID);
                    // Decorations already in the finished building show by plain name.
                    if (currentBuildInfo.HasDecoration(decInfo.ID))
                    {
                        tc.TextMeshProUGUI.SetText(decInfo.GetText("Name"));
                    }
                    else
                    {
                        // A decoration the building lacks is shown with its supplier building's
                        // name when one is mapped, otherwise by name alone with another text.
                        if (RecipeModel.Instance.mGameData.MaterialBuildingMap.TryGetValue(decInfo.ID, out int buildingID))
                        {
                            var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingID);
                            tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.FormatTextID("1753", decInfo.GetText("Name"), buildingInfo.GetName()));
                        }
                        else
                        {
                            tc.TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.FormatTextID("1751", decInfo.GetText("Name")));
                        }
                    }

                    tc.transform.SetParent(mContainer["DecorationInfo"].transform);
                    dCnt++;
                }
            }
        }

        mContainer["DecorationInfo"].Active = dCnt > 0;
    }
    
    private void OnScrollValueChanged(Vector2 pos)
    {
        UpdateScrollPrompt();
    }

    private void UpdateScrollPrompt()
    {
        // Scrollable only when content is really taller than the height cap; the Approximately
        // check ignores float noise.
        if (m_ContentRectTrans.rect.height > m_ScrollLayoutElement.minHeight 
            && !Mathf.Approximately(m_ContentRectTrans.rect.height, m_ScrollLayoutElement.minHeight))
        {
            m_Scrollable = true;
            // The hint shows only at the very top and hides once the user scrolls down.
            if (Mathf.Approximately(m_ScrollRect.normalizedPosition.y, 1f))
            {
                // Checking activeSelf first skips SetActive calls when the hint is already in the
                // wanted state.
                if (!m_PromptGameObject.activeSelf)
                {
                    m_PromptGameObject.SetActive(true);
                }
            }
            else if (m_ScrollRect.normalizedPosition.y < 1f)
            {
                if (m_PromptGameObject.activeSelf)
                {
                    m_PromptGameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Content fits within the cap, so no scrolling: the hint is hidden and TryScroll
            // returns false.
            m_Scrollable = false;
            if (m_PromptGameObject.activeSelf)
            {
                m_PromptGameObject.SetActive(false);
            }
        }
    }

    private IEnumerator UpdateHeight()
    {
        //获取文字信息, item生成需要时间
        yield return GlobalManager.WaitForEndOfFrame;
        // Height is capped at 700; taller content scrolls inside it.
        m_ScrollLayoutElement.minHeight = Mathf.Clamp(m_ContentRectTrans.rect.height, 0f, 700f);
        // Rebuilding now applies the new minHeight before UpdateScrollPrompt compares the two
        // heights in this same call.
        LayoutRebuilder.ForceRebuildLayoutImmediate(mContainer["Root"].rectTransform);

        // Example: content 900 high caps minHeight at 700, so 900 > 700 and the panel scrolls;
        // content 500 high sets minHeight to 500, the heights match, and it does not.
        UpdateScrollPrompt();
    }

    public override bool TryScroll(PointerEventData eventData)
    {
        // False lets the caller pass the scroll event on.
        if (!m_Scrollable)
        {
            return false;
        }
        
        // The event is handed to the ScrollRect, which moves the content; returning true reports
        // the event as used.
        m_ScrollRect.OnScroll(eventData);
        return true;
    }
}

/// <summary>
/// Fills a resource detail panel for the resource type given to Show. Money shows the stock, total
/// wealth and a fixed upper-limit text with no rows. Any other type hides those parts, gathers that
/// type's items, and adds one row per group with its summed amount, grouping food by grade and
/// everything else by item info ID. The stock text is the sum of all gathered item amounts.
/// </summary>
public class PanelResourceDetail : PanelBase
{
    public ItemList InfoList;
    public TMPro.TextMeshProUGUI UpperLimitText;
    public TMPro.TextMeshProUGUI StockText;
    public TMPro.TextMeshProUGUI WealthText;
    public UnityEngine.GameObject WealthGO;
    public UnityEngine.GameObject WealthDescGo;

    private int mResourceType;
    
    public override void Init(params object[] args)
    {
        // No fill callback is given; rows are created and filled directly in Show.
        InfoList.Init(null);
    }

    public override void Show(params object[] args)
    {
        mResourceType = (int) args[0];
        // Rows from the previous Show are cleared first, since every Show adds new rows.
        InfoList.Clear(true);
        if (mResourceType == (int) ResourceType.Money)
        {
            UpperLimitText.transform.parent.gameObject.SetActive(true);
            // The upper limit is a fixed literal rather than a value read from a model.
            UpperLimitText.text = "100000000";
            StockText.SetText("{0}", ItemModel.Instance.GetMoney());
            WealthText.SetText("{0}",SchoolModel.Instance.GetAllWealth());
            WealthGO.SetActive(true);
            WealthDescGo.SetActive(true);
        }
        else
        {
            WealthGO.SetActive(false);
            WealthDescGo.SetActive(false);
            UpperLimitText.transform.parent.gameObject.SetActive(false);
            // The pooled list is returned when the using block ends.
            using (ListPool<ItemData>.Block(out var items))
            {
                ItemModel.Instance.GetResourceItems(mResourceType, items);
                int stock = 0;
                if (mResourceType == (int) ResourceType.Food)
                {
                    using (DictionaryPool<int, int>.Block(out var itemGradeValueMap))
                    {
                        foreach (var itemData in items)
                        {
                            stock += itemData.Amount;
                            ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo);
                            // TryGetValue leaves amount at 0 for a grade not yet seen, so the
                            // first item of a grade starts its total. Example: food amounts of
                            // Normal 5, Normal 3 and Rare 2 give rows of 8 and 2 and a stock of
                            // 10.
                            itemGradeValueMap.TryGetValue(itemInfo.Grade, out var amount);
                            itemGradeValueMap[itemInfo.Grade] = amount += itemData.Amount;
                        }

                        // Rows follow dictionary enumeration order, which is not sorted by grade.
                        // Only grades that have items get a row, and an unlisted grade uses the
                        // same label as Normal.
                        foreach (var kvp in itemGradeValueMap)
                        {
                            string name = kvp.Key switch
                            {
                                (int) ItemGrade.Normal => "<color=#ffffff>白色品质食物</color>",
                                (int) ItemGrade.Good => "<color=#00ff00>绿色品质食物</color>",
                                (int) ItemGrade.Rare => "<color=#00b0f0>蓝色品质食物</color>",
                                (int) ItemGrade.Epic => "<color=#9933FF>紫色品质食物</color>",
                                (int) ItemGrade.Legend => "<color=#FF9900>橙色品质食物</color>",
                                _ => "<color=#ffffff>白色品质食物</color>"
                            };
                            var container = mContainer[InfoList.InstantiateItem(-1, true)];
                            container["Name"].TextMeshProUGUI.text = name;
                            container["Value"].TextMeshProUGUI.SetText("{0}", kvp.Value);
                        }
                    }
                }
                else
                {
                    using (DictionaryPool<string, int>.Block(out var infoValueMap))
                    {
                        foreach (var itemData in items)
                        {
                            stock += itemData.Amount;
                            // The same accumulation is keyed by InfoID, so stacks of one item type
                            // merge into a single row named from its item info.
                            infoValueMap.TryGetValue(itemData.InfoID, out var amount);
                            infoValueMap[itemData.InfoID] = amount += itemData.Amount;
                        }

                        foreach (var kvp in infoValueMap)
                        {
                            ItemModel.Instance.TryGetItemInfo(kvp.Key, out var itemInfo);
                            var container = mContainer[InfoList.InstantiateItem(-1, true)];
                            container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
                            container["Value"].TextMeshProUGUI.SetText("{0}", kvp.Value);
                        }
                    }
                }

                StockText.SetText("{0}", stock);
            }
        }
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
}

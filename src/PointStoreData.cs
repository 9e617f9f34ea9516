/*
 * Data classes for point-exchange shops. Accumulated point totals live in PointStoreUserData, and
 * each shop's purchases are tracked in a PointStoreData keyed by store ID. Goods come from either
 * PointStoreInfo or story triggers, and trigger-created goods keep their own ID counter and
 * purchase map. A good's price is computed from a formula or taken as its fixed Point value and
 * cached by UpdatePoint. Remaining stock is Stock minus the purchased count, and a Stock of zero
 * or less means unlimited.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Xml.Schema;
using UnityEngine;
using UnityEngine.UI;


public class ExchangeGoods
{
    // 商品id
    public int ID;

    // 是否是剧情创建的商品
    public bool CreateByTrigger;

    // 道具infoid
    public string ItemInfoID;

    // 库存数量
    public int Stock;

    // 兑换点数
    public int Point;

    // 公式计算点数
    public string PointFormula;

    // 最小的品质
    public int MinQuality;

    // 最大的品质
    public int MaxQuality;

    // 触发器ID
    public string TriggerID;

    // 提示消息
    public string Msg;

    // 实际使用的兑换点数
    private int CachePoint;

    /// <summary>
    /// Returns only the value cached by the last UpdatePoint call; before the first call it is 0.
    /// </summary>
    public int GetPoint()
    {
        return this.CachePoint;
    }

    /// <summary>
    /// 刷新点数，使用时需要保证引用暂停内容和道具是最新的
    /// </summary>
    public void UpdatePoint()
    {
        // A formula named by PointFormula takes precedence over the fixed Point. The item info ID
        // is passed into the context so the formula can price by item.
        Formular formula = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(this.PointFormula);
        if (formula != null)
        {
            try
            {
                Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetObjectArg(ContextArgType.TriggerItemInfo, this.ItemInfoID);
                // The formula result is truncated to int; for example, 12.9 becomes 12.
                this.CachePoint = (int)formula.Calculate(context);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message + "\n" + e.StackTrace);
                // Any exception during calculation is logged and prices the good at 0.
                this.CachePoint = 0;
            }
        }
        else
        {
            this.CachePoint = this.Point;
        }
    }
}

/// <summary>
/// 点数兑换-累计点数信息
/// </summary>
public class AccumulatePointInfo
{
    public ulong ModID;

    // 累计点数ID
    public string ID;

    // 累计点数名称，支持多语言
    public string Name;

    public string GetName()
    {
        // A ModID of 0 treats Name as a localization text ID; otherwise Name is returned as
        // written.
        if(this.ModID == 0UL)
        {
            return Singleton<LocalizationManager>.Instance.GetText(this.Name);
        }
        else
        {
            return this.Name;
        }
    }
}

/// <summary>
/// 点数兑换-兑换店数据
/// </summary>
public class PointStoreInfo
{
    public ulong ModID;

    // 累计点数name
    public string AccumulatePointID;

    // 下一个商品的ID
    public int NextGoodsID;

    // 兑换列表
    public List<ExchangeGoods> ExchangeGoodsList;
}

/// <summary>
/// 点数兑换-兑换商店数据
/// </summary>
public class PointStoreData
{
    // 兑换点数的店面定义
    public string EntityInfoID;

    // 每种兑换物的已购买数量
    [System.Obsolete]
    public Dictionary<string, int> ExchangedMap;

    // 已购买道具
    public Dictionary<int, int> ExchangedItemMap;

    // 下一个商品的ID
    public int NextCustomGoodsID;

    // 剧情创建的商品
    public List<ExchangeGoods> CustomGoodsList;

    // 剧情创建的已购买道具
    public Dictionary<int, int> ExchangedCustomItemMap;


    /// <summary>
    /// 增加兑换数量
    /// </summary>
    public void AddExchangeCount(ExchangeGoods goods, int count)
    {
        // Goods with a Stock of 0 record no purchases; GetStock reports them as unlimited anyway.
        if(goods.Stock == 0)
        {
            return;
        }

        // Trigger-created goods have IDs from a separate counter, so their counts go to a separate
        // map to avoid clashing with table-defined IDs.
        if (goods.CreateByTrigger)
        {
            if (this.ExchangedCustomItemMap == null)
            {
                this.ExchangedCustomItemMap = new Dictionary<int, int>();
            }

            ExchangedCustomItemMap.TryGetValue(goods.ID, out int exchanged);
            // Adds to any earlier count, which defaults to 0 through TryGetValue. For example, 2
            // bought before plus 3 now stores 5.
            ExchangedCustomItemMap[goods.ID] = count + exchanged;
        }
        else
        {
            ExchangedItemMap.TryGetValue(goods.ID, out int exchanged);
            ExchangedItemMap[goods.ID] = count + exchanged;
        }
    }

    /// <summary>
    /// 获取剩余库存，-1表示无限
    /// </summary>
    public int GetStock(ExchangeGoods goods)
    {
        // Only a positive Stock is finite; 0 or negative returns −1 for unlimited.
        if(goods.Stock > 0)
        {
            if (goods.CreateByTrigger)
            {
                if (this.ExchangedCustomItemMap == null)
                {
                    this.ExchangedCustomItemMap = new Dictionary<int, int>();
                }

                ExchangedCustomItemMap.TryGetValue(goods.ID, out int exchanged);
                // Clamped so overselling shows 0 instead of a negative value. For example, Stock 5
                // with 2 bought returns 3, and with 7 bought returns 0.
                int stock = Mathf.Clamp(goods.Stock - exchanged, 0, 999999);
                return stock;
            }
            else
            {
                ExchangedItemMap.TryGetValue(goods.ID, out int exchanged);
                int stock = Mathf.Clamp(goods.Stock - exchanged, 0, 999999);
                return stock;
            }
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// 添加兑换物
    /// </summary>
    public void AddExchangeGoods(ExchangeGoods goods)
    {
        if(this.CustomGoodsList == null)
        {
            this.CustomGoodsList = new List<ExchangeGoods>();
        }
        // Overwrites the good's ID with the post-incremented counter. On a new store the counter
        // starts at 0, so successive goods get 0, 1, 2 and so on.
        goods.ID = NextCustomGoodsID++;
        this.CustomGoodsList.Add(goods);
    }
}

/// <summary>
/// Per-save state shared by every point store.
/// </summary>
public class PointStoreUserData
{
    // 累计点数的总量，key:累计点数的ID
    public Dictionary<string, int> PointMap;

    // 兑换商店的建筑数据
    public Dictionary<string, PointStoreData> StoreDataMap;

    // 上一次消耗的点数，用于显示动效
    public int LastUsedPoint;

    // 上一次消耗的累计点数，用于显示动效
    public string LastUsedPointID;
}

/// <summary>
/// Static definitions of point types and shop goods, loaded as game data.
/// </summary>
public class PointStoreGameData : BaseGameData
{
    // 兑换点数界面累计象上限
    public int PointLimit;

    // 点数兑换累计点数定义表
    public Dictionary<string, AccumulatePointInfo> AccumulatePointInfoMap;

    // 点数兑换商店的商品数据，key:PointExchangeShop表定义的实体ID
    public Dictionary<string, PointStoreInfo> StoreInfoMap;
}

using BehaviorDesigner.Runtime;
using System.Collections.Generic;
using Custom;
using UnityEngine;

#region 持久化数据

/// <summary>
/// 演出记录
/// </summary>
public class TheatreShowData
{
}

#endregion

#region 游戏数据

/// <summary>
/// 剧目信息
/// </summary>
public class TheatreShowInfo
{
    public string ID;
    public int NameID;
    public int Progress;
}

/// <summary>
/// 工作数据
/// </summary>
public class TheatreWorkData
{
    public int ChrID;
    public float Progress;
    public string ShowID;
}

/// <summary>
/// 商品
/// </summary>
public class ShopItem
{
    /// <summary>
    /// 物品信息id
    /// </summary>
    public string InfoID;
    /// <summary>
    /// 最小数量
    /// </summary>
    public int MinAmount;
    /// <summary>
    /// 最大数量
    /// </summary>
    public int MaxAmount;
    /// <summary>
    /// 几率
    /// </summary>
    public float Probability;
    /// <summary>
    /// 季节，-1表示不受季节影响
    /// </summary>
    public int Season;
    /// <summary>
    /// 是否为独立物品
    /// </summary>
    public bool Constant;
    /// <summary>
    /// 品质，-1表示随机
    /// </summary>
    public int Quality;
    /// <summary>
    /// 每刷新一次，dirty变为true
    /// </summary>
    public bool Dirty;

    /// <summary>
    /// 排序ID，在物品信息表中排序得到
    /// </summary>
    private int sortID;

    /// <summary>
    /// 初始化排序ID
    /// </summary>
    /// <param name="id"></param>
    public void SetSortID(int id)
    {
        this.sortID = id;
    }

    /// <summary>
    /// 获取排序ID
    /// </summary>
    public int GetSortID()
    {
        return sortID;
    }

    /// <summary>
    /// 获取商品数量
    /// </summary>
    public int GetAmount()
    {
        // Random.Range with ints excludes the upper bound, so +1 makes MaxAmount reachable; the
        // result is at least 1 even if both bounds are 0 or less.
        int amount = Random.Range(MinAmount, MaxAmount + 1);
        if (amount < 1)
        {
            amount = 1;
        }
        return amount;
    }
}

/// <summary>
/// 指定物品刷新池
/// </summary>
public class ShopItemData
{
    public int InfoID;
    public List<int> ItemIDList;
}

#endregion

#region Mod数据

/// <summary>
/// 商品模板
/// </summary>
public class ShopTemplate
{
    public int Type;
    public int MaxGoodCount;
    public Dictionary<int, float> PurchasePriceRatioMap;
    public List<ShopItem> GoodsList;
}

/// <summary>
/// 商店信息
/// </summary>
public class ShopInfo
{
    /// <summary>
    /// Mod ID
    /// </summary>
    public ulong ModID;
    /// <summary>
    /// 类型
    /// </summary>
    public int Type;
    /// <summary>
    /// 是否使用模板
    /// </summary>
    public bool UseTemplate;
    /// <summary>
    /// 可以购买玩家物品
    /// </summary>
    public bool PurchasePlayerItem;
    /// <summary>
    /// 最大金钱数
    /// </summary>
    public int MaxMoney;
    /// <summary>
    /// 商品列表
    /// </summary>
    public List<ShopItem> GoodsList;
    /// <summary>
    /// 刷新时间间隔
    /// </summary>
    public int RefreshInterval;
    /// <summary>
    /// 购买价格比例  key为物品品质
    /// </summary>
    public Dictionary<int, float> PurchasePriceRatioMap;
}
#endregion

/// <summary>
/// 商品列表
/// </summary>
public class ShopData
{
    /// <summary>
    /// 昵称ID
    /// </summary>
    public string ID;
    /// <summary>
    /// 物品信息ID
    /// </summary>
    public string InfoID;
    /// <summary>
    /// 当前金钱
    /// </summary>
    public int CurrentMoney;
    /// <summary>
    /// 商品刷新间隔
    /// </summary>
    public int NextRefreshTime;
    /// <summary>
    /// true表示需要刷新商品
    /// </summary>
    public bool RefreshGoods;
    /// <summary>
    /// 物品列表
    /// </summary>
    public List<int> GoodsList;

    /// <summary>
    /// 生成新物品
    /// </summary>
    /// <param name="shopItem"></param>
    /// <returns></returns>
    public bool CreateNewGoods(ShopItem shopItem)
    {
        ItemInfo itemInfo;
        if (!ItemModel.Instance.TryGetItemInfo(shopItem.InfoID, out itemInfo))
        {
            return false;
        }
        //剔除不符合季节的物品
        else if (shopItem.Season >= 0 && shopItem.Season != TimeModel.Instance.mUserData.Season)
        {
            return false;
        }
        //概率生成
        else if (Random.value > shopItem.Probability)
        {
            return false;
        }
        else
        {
            // Item types 2 and 7 never stack here even with MaxStack above 1, so they take the
            // per-quality branch.
            bool stack = itemInfo.MaxStack > 1 && itemInfo.Type != 2 && itemInfo.Type != 7;
            //允许堆叠则生成指定数量的物品
            if (stack)
            {
                //根据最小最大数量随机商品数量
                ItemModel.Instance.GenerateShopItem(shopItem.InfoID, shopItem.GetAmount(), 0, GoodsList);
            }
            //不允许堆叠则生成每个ID物品1个
            else
            {
                var itemCount = shopItem.GetAmount();
                if (itemInfo.MaxStack > 1)
                {
                    //指定品质
                    if (shopItem.Quality != -1)
                    {
                        ItemModel.Instance.GenerateShopItem(shopItem.InfoID, itemCount, shopItem.Quality, GoodsList);
                    }
                    //任意品质
                    else
                    {
                        List<int> grades;
                        using (ListPool<int>.Block(out grades))
                        {
                            // One counter per quality 0 to 4; RandomQuality must return a value in
                            // that range or the index fails.
                            for (int i = 0; i < 5; i++)
                            {
                                grades.Add(0);
                            }
                            // Rolls a quality for each unit, then generates one stack per quality,
                            // e.g. 5 units rolled 0,0,2,2,2 give stacks of 2 and 3.
                            for (int i = 0; i < itemCount; i++)
                            {
                                //刷新商品
                                int quality = ItemModel.Instance.RandomQuality();
                                grades[quality] += 1;
                            }
                            for (int i = 0; i < grades.Count; i++)
                            {
                                if (grades[i] <= 0) continue;
                                ItemModel.Instance.GenerateShopItem(shopItem.InfoID, grades[i], i, GoodsList);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        //刷新商品
                        int quality = 0;
                        // Non-stackable items are made one at a time; only types 2 and 7 use the
                        // configured or a random quality, all others use quality 0.
                        if (itemInfo.Type == 2 || (itemInfo.Type == 7))
                        {
                            //武器随机品质
                            if (shopItem.Quality == -1)
                            {
                                quality = ItemModel.Instance.RandomQuality();
                            }
                            else
                            {
                                quality = shopItem.Quality;
                            }
                        }
                        ItemModel.Instance.GenerateShopItem(shopItem.InfoID, 1, quality, GoodsList);
                    }
                }
            }
            return true;
        }
    }
}

/// <summary>
/// 商店用户数据
/// </summary>
public class ShopUserData
{
    /// <summary>
    /// 商店数据
    /// </summary>
    public Dictionary<string, ShopData> ShopDataMap;
    /// <summary>
    /// 云游商店
    /// </summary>
    public bool TravelShopVisited;
    /// <summary>
    /// 云游商店数据
    /// </summary>
    public ShopData TravelShopData;
    /// <summary>
    /// 下一次云游商店来临 
    /// </summary>
    public int NextTravelShop;
    /// <summary>
    /// 云游商店的离开时间
    /// </summary>
    public int TravelShopLeaveTime;
    /// <summary>
    /// 自定义商品列表
    /// </summary>
    public Dictionary<string, List<ShopItem>> CustomShopItemMap;
}

/// <summary>
/// Mod游戏数据
/// </summary>
public class ShopModGameData
{
    /// <summary>
    /// 商店信息信息
    /// </summary>
    public Dictionary<string, ShopInfo> ShopInfoMap;
}

/// <summary>
/// 商店游戏数据
/// </summary>
public class ShopGameData : BaseGameData
{
    /// <summary>
    /// 商店信息
    /// </summary>
    public Dictionary<string, ShopInfo> ShopInfoMap;
    /// <summary>
    /// 商店模板
    /// </summary>
    public List<ShopTemplate> ShopTemplateList;
    /// <summary>
    /// 云游商人刷出地点
    /// </summary>
    public List<string> TravelShopIDs;
    /// <summary>
    /// 云游商店刷新时间
    /// </summary>
    public RandomValueInt TravelShopIntervalDays;
}

/*
 * Rolls loot. A RandomItem tests one entry against a supplied random value and generates ItemData
 * through ItemModel. An ItemPool runs its entries either independently or as one shared roll split
 * into probability bands, and RandomWeightItemInfo picks one entry by integer weight.
 * RecipeMaterial pairs an info ID with an amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomItem
{
    public string InfoID;
    public int MinAmount;
    public int MaxAmount;
    public float Probability;

    /// <summary>
    /// Succeeds only when randomValue is at most Probability, the info ID resolves and generation
    /// yields at least one item. The amount is drawn from MinAmount to MaxAmount inclusive, because
    /// the int Random.Range excludes its upper bound. Info types 2 and 7 also receive a random
    /// quality from 0 to 4.
    /// </summary>
    public bool CreateItem(float randomValue, List<int> itemList)
    {
        if (Probability <= 0 || randomValue > Probability)
            return false;

        if (!ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo))
            return false;

        int amount = Random.Range(MinAmount, MaxAmount + 1);

        using (ListPool<ItemData>.Block(out var generatedItems))
        {
            if (itemInfo.Type == 2 || itemInfo.Type == 7)
            {
                ItemModel.Instance.GenerateItemDataFromInfo(InfoID, generatedItems, amount, Random.Range(0, 5));
            }
            else
            {
                ItemModel.Instance.GenerateItemDataFromInfo(InfoID, generatedItems, amount);
            }

            if (generatedItems.Count > 0)
            {
                foreach (var itemData in generatedItems)
                {
                    itemList.Add(itemData.ID);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same roll as the ID-list overload, but it appends the ItemData objects themselves.
    /// </summary>
    public bool CreateItem(float randomValue, List<ItemData> itemList)
    {
        if (Probability <= 0 || randomValue > Probability)
            return false;

        if (!ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo))
            return false;

        int amount = Random.Range(MinAmount, MaxAmount + 1);

        using (ListPool<ItemData>.Block(out var generatedItems))
        {
            if (itemInfo.Type == 2 || itemInfo.Type == 7)
            {
                ItemModel.Instance.GenerateItemDataFromInfo(InfoID, generatedItems, amount, Random.Range(0, 5));
            }
            else
            {
                ItemModel.Instance.GenerateItemDataFromInfo(InfoID, generatedItems, amount);
            }

            if (generatedItems.Count > 0)
            {
                foreach (var itemData in generatedItems)
                {
                    itemList.Add(itemData);
                }
                return true;
            }
        }

        return false;
    }
}

public class ItemPool
{
    public int PoolType;    //0-道具池 1-掉落道具池
    public bool CreateWhenDie;  //是否建骨头时创建
    public List<RandomItem> ItemList;

    /// <summary>
    /// PoolType 0 rolls each entry with its own Random.value, so several entries can drop. Any
    /// other type makes one roll and subtracts each missed entry's Probability, so the
    /// probabilities act as consecutive bands. With 0.2 and 0.5, a roll of 0.6 misses the first
    /// entry, becomes 0.4 and hits the second. If an entry's item fails to generate, later entries
    /// are still tried.
    /// </summary>
    public void GenerateItem(List<int> itemList)
    {
        if (itemList == null)
            return;

        if (PoolType == 0)
        {
            foreach (var item in ItemList)
                item.CreateItem(Random.value, itemList);
        }
        else
        {
            float rand = Random.value;
            foreach (var item in ItemList)
            {
                if (item.CreateItem(rand, itemList))
                    break;

                rand -= item.Probability;
            }
        }
    }

    /// <summary>
    /// Same two modes, but it only adds rolled amounts per info ID into map, on top of any existing
    /// counts, without generating items. In mode 0 the test is strict (below Probability). In the
    /// band mode, an entry with an empty InfoID still takes its band and ends the roll.
    /// </summary>
    public void GenerateItem(Dictionary<string, int> map)
    {
        if (PoolType == 0)
        {
            foreach (var item in ItemList)
            {
                if (string.IsNullOrEmpty(item.InfoID))
                    continue;

                if (Random.value < item.Probability)
                {
                    int am = Random.Range(item.MinAmount, item.MaxAmount + 1);
                    map.TryGetValue(item.InfoID, out var amount);
                    map[item.InfoID] = amount + am;
                }
            }
        }
        else
        {
            float rand = Random.value;
            foreach (var item in ItemList)
            {
                if (rand <= item.Probability)
                {
                    if (!string.IsNullOrEmpty(item.InfoID))
                    {
                        int am = Random.Range(item.MinAmount, item.MaxAmount + 1);
                        map.TryGetValue(item.InfoID, out var amount);
                        map[item.InfoID] = amount + am;
                    }
                    break;
                }

                rand -= item.Probability;
            }
        }
    }
}

public class RandomWeightItemInfo
{
    public string InfoID;
    public int MinAmount;
    public int MaxAmount;
    public int Weight;

    /// <summary>
    /// Picks by cumulative weight. With weights 1, 3 and 6 the roll is 0 to 9: 0 picks the first
    /// entry, 1 to 3 the second and 4 to 9 the third. A zero total makes the roll 0, no entry
    /// drives it negative, and the first entry is returned. An empty list fails on list[0].
    /// </summary>
    public static RandomWeightItemInfo GetRandomItem(List<RandomWeightItemInfo> list)
    {
        int totalWeight = 0;
        for (int i = 0; i < list.Count; i++)
        {
            RandomWeightItemInfo weightInfo = list[i];
            totalWeight += weightInfo.Weight;
        }
        int rand = Random.Range(0, totalWeight);
        int index = 0;
        for (int i = 0; i < list.Count; i++)
        {
            rand -= list[i].Weight;
            if (rand < 0)
            {
                index = i;
                break;
            }
        }
        return list[index];
    }
}

public class RecipeMaterial
{
    public string InfoID;
    public int Amount;
}

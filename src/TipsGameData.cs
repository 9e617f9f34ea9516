/*
 * Holds the data behind on-screen tips: per-tip state with a count and text sub-entries, the
 * per-type settings from game data, and the saved tip map. TipData broadcasts Tips events whenever
 * its count or sub-entries change, so views can refresh. Sub-entries removed from any tip go into
 * one static pool and are reused by later additions on any tip.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[Serializable]
public class TipData
{
    public int ID;

    public int Type;

    public int Amount;  // -1为不显示数量信息

    /// <summary>
    /// 移除时间
    /// </summary>
    public int RemovalTime;

    public List<SubData> SubDatas;

    public class SubData
    {
        public int IntValue;

        public string StringValue;
    }

    public TipData() { }    // 无参构造器

    /// <summary>
    /// Shared by every TipData instance and never shrinks on its own; entries keep their old values
    /// until NewSubData overwrites both fields.
    /// </summary>
    private static Queue<SubData> CacheDatas = new Queue<SubData>();

    /// <summary>
    /// Always appends at the end of SubDatas, reusing a pooled entry when one exists.
    /// </summary>
    private void NewSubData(int intID, string stringID)
    {
        SubData data;
        if (CacheDatas.Count > 0)
        {
            data = CacheDatas.Dequeue();
        }
        else
        {
            data = new SubData();
        }
        data.IntValue = intID;
        data.StringValue = stringID;
        SubDatas.Add(data);
    }

    /// <summary>
    /// SubDatas stays null unless hasSubData is true, as it does with the parameterless
    /// constructor, and UpdateSubItem needs it non-null.
    /// </summary>
    public TipData(int type, int amount, bool hasSubData)
    {
        Type = type;
        Amount = amount;
        if (hasSubData)
        {
            SubDatas = new List<SubData>();
        }
    }

    public void SetItemAmount(int amount)
    {
        if (Amount == amount)
            return;

        Amount = amount;
        EventDispatcher.Broadcast("Tips.UpdateTip", this);

        // With a real count, the sub-entries are cut down to that many. Example: 5 entries with
        // amount 3 sends entries 4 and 3 to the pool and leaves indices 0 to 2.
        if (amount != -1 && SubDatas != null)
        {
            for (int i = SubDatas.Count - 1; i >= amount; --i)
            {
                CacheDatas.Enqueue(SubDatas[i]);    // 空出来的元素等待二次利用，数量等于amount的group编号为0~amount-1
                SubDatas.RemoveAt(i);
            }
            EventDispatcher.Broadcast("Tips.ClearSpareSubItem", Type, amount);
        }
    }

    /// <summary>
    /// 设置文本组件的文本
    /// </summary>
    public void SetText(TMPro.TextMeshProUGUI text)
    {
        // A count of -1 sets the description text alone; otherwise the count is passed to
        // TextMeshPro as a format argument.
        if (Amount == -1)
        {
            text.SetText(SingletonMonoBehaviour<TipsModel>.Instance.GetTipDescByType(Type));
        }
        else
        {
            text.SetText(SingletonMonoBehaviour<TipsModel>.Instance.GetTipDescByType(Type), Amount);
        }
    }

    /// <summary>
    /// 在Model数据更新时调用
    /// </summary>
    public void UpdateSubItem(int index, int intID, string stringID)
    {
        // An existing entry broadcasts only when its values actually change.
        if (SubDatas.Count > index)     // 若已经有子项存在
        {
            var subItem = SubDatas[index];
            if (subItem.IntValue != intID || subItem.StringValue != stringID)
            {
                subItem.IntValue = intID;
                subItem.StringValue = stringID;
                EventDispatcher.Broadcast("Tips.SetSubItem", index, Type);
            }
        }
        else
        {
            // The new entry is appended, so it sits at index only when index equals the current
            // count.
            NewSubData(intID, stringID);
            EventDispatcher.Broadcast("Tips.SetSubItem", index, Type);
        }
    }
}

public class TipInfo
{
    public int DescID;

    public int Importance;      // 重要度，越大越重要

    /// <summary>
    /// 是否闪烁，仅对带有显示数量的提示有效
    /// </summary>
    public bool Flickering;

    public bool ReserveData;    // 是否保留提示对应的存档数据。若不保留，则用完后调用移除函数，并不再将其保存到存档

    /// <summary>
    /// 自动移除
    /// </summary>
    public bool AutoRemove;

    public int RemoveInterval;  // 如果是自动移除，移除间隔时间，单位为秒（真实时间）

    public bool HasSubItem;     // 是否有文字子项，用于有多个文字描述时，如区域内有多个场景物体的情况，有新增和移除子项两个功能

    public TipSubItemKeyType SubItemKeyType;    // 区分不同子项的键值类型

    public TipSubItemType SubItemType;
}

public class TipsGameData : BaseGameData
{
    public TipInfo[] TipInfos;

    public List<int> StatTipTypes;      // 角色统计提示类型
}

public class TipsUserData
{
    public int NextTipID;

    public Dictionary<int, TipData> TipDataMap;
}

/*
 * Plain data for the escort agency: per-order progress, the agency's running state, table rows for
 * orders and random events, the saved user root and the game configuration. EscortAgencyData
 * derives used and total manpower from the started orders on every read. Its FreeManPower and
 * TotalMoney setters broadcast named events that listeners subscribe to. GetMaintenanceCost reads
 * MaintenanceCost from EscortAgencyModel's loaded game data, so that model must be set up first.
 */
using System;
using System.Collections.Generic;

// 订单数据结构（包含进度计算）
public class OrderData
{
    public int ID;               // 订单唯一ID
    public int Level;            // 订单等级（1-5）
    public int ChrID;            // 雇佣保镖的ID（-1表示未雇佣）
    public int ManPower;         // 所需人力
    public int Value;            // 货值
    public int ChangedValue = 0; // 剧情产生的货值变动
    public int ChangedPrestige = 0; // 剧情产生的声望变动
    public string LocationID;    // 目的地ID（如"LA"洛阳）
    public int ObjectDistance;   // 目标距离（格）
    public int ChangedDistance;   // 剧情产生的距离变动
    public float CurrentDistance; // 剩余距离（格）
    public int EventIndex;        // 触发的事件索引（-1表示无事件）
    public float Speed;          // 移动速度（格/天）
    public float ElapsedTime;    // 已用时间（天）
}

public class EscortAgencyData
{
    public int ID;                     // 保镖唯一标识
    public int NextOrderID = 0;        // 初始化订单ID计数器
    /// <summary>
    /// Backing field; assign through FreeManPower so the update event is sent.
    /// </summary>
    private int freeManPower;

    // 使用字典存储订单 {ID, OrderData}
    public Dictionary<int, OrderData> SelectableOrderMap;     // 待选订单
    public Dictionary<int, OrderData> StartedOrderMap;        // 进行中订单

    public int ElapsedDays = 0;

    /// <summary>
    /// 正在所有订单中使用的人力
    /// </summary>
    [NonSerializedProperty]
    public int UsingManPower
    {
        get
        {
            int value = 0;
            // Recomputed by a loop over started orders on each read; selectable orders are not
            // counted, and StartedOrderMap must not be null.
            foreach (var item in StartedOrderMap)
            {
                value += item.Value.ManPower;
            }
            return value;
        }
    }

    /// <summary>
    /// 总人力 = 空闲人力 + 使用中人力
    /// </summary>
    [NonSerializedProperty]
    public int TotalManPower { get => UsingManPower + FreeManPower; }
    public int FreeManPower
    {
        get => freeManPower; set
        {
            // The event is broadcast on every assignment, even when the value is unchanged.
            freeManPower = value;
            EventDispatcher.Broadcast("EscortAgency.UpdateFreeManPower");
        }
    }

    private int totalMoney;

    /// <summary>
    /// 总金钱
    /// </summary>
    public int TotalMoney { get => totalMoney; set {
            // Negative results clamp to 0, e.g. spending 150 out of 100 stores 0.
            totalMoney = UnityEngine.Mathf.Clamp(value, 0, int.MaxValue);
            EventDispatcher.Broadcast("EscortAgency.UpdateTotalMoneyr");
        } }

    /// <summary>
    /// 获取维护费用
    /// </summary>
    /// <returns></returns>
    public int GetMaintenanceCost()
    {
        // Cost is free plus started-order manpower, i.e. TotalManPower, times the per-person rate.
        // E.g. 3 free, started orders of 2 and 4, rate 5: (3+2+4)*5 = 45.
        int value = FreeManPower;
        foreach (var item in StartedOrderMap)
        {
            var orderData = item.Value;
            value+= orderData.ManPower;
        }
        return value * SingletonMonoBehaviour<EscortAgencyModel>.Instance.mGameData.MaintenanceCost;
    }
}


// 订单表
public class OrderInfo
{
    public int Level;
    public int[] ValueInterval;
    public int ManPower;
    public int RequiredRank;
    public int GainPrestige;
    public int LostPrestige;
}

// 事件权重条目
public class EscortEvent
{
    public string TriggeredDescID;    // 触发的事件描述ID
    public int Weight;                // 触发权重（0-100）

    public EscortEventEffectType EffectType;
    public float EffectRatio;       // 比例（如0.2表示20%）
    public float EffectAmount;        // 固定数值
}

// 主数据结构
public class EscortAgencyUserData
{
    [Obsolete]
    public Dictionary<int, EscortAgencyData> EscortAgencyDataMap;
    public EscortAgencyData Data;

    public bool AutoStartOrder = false;
    public Dictionary<int, bool> PermanentCharacterMap;
}

// 游戏数据结构
public class EscortAgencyGameData : BaseGameData
{
    public int ID;
    public int BaseManPowerPrice;
    public int RefreshOrderCount;

    public int BaseManPower;
    /// <summary>
    /// 维护费用
    /// </summary>
    public int MaintenanceCost;

    // 动态事件表（关联订单表名）
    public EscortEvent[] EventTable;
    public OrderInfo[] OrderInfoTable;

    /// <summary>
    /// 距离成本（每格成本金额）
    /// </summary>
    public float UnitDistanceCost; 

    // 距离映射表 (以格计数)
    public Dictionary<string, int> DistanceMap;

    /// <summary>
    /// 订单等级概率（根据声望值波动）
    /// 第一级为声望0-25的概率分布
    /// 第二级为声望26-50
    /// 第三级为声望51-75
    /// 第四级为76-100
    /// 第五级为大于100
    /// </summary>
    public float[][] OrderLevelProbability;
    /// <summary>
    /// 订单刷新所需天数
    /// </summary>
    public int RefreshOrderDays;
    /// <summary>
    /// 相关研究列表
    /// </summary>
    public List<string> RelateResearchList;
    /// <summary>
    /// 欠款声望丢失
    /// </summary>
    public int ArrearsLostPrestige;
}

/*
 * Holds the data model for a stable and travel system: static area and event definitions, the
 * player's changing stable state, and the tuning values in StableGameData, which extends
 * BaseGameData. Area names are looked up through the MapModel singleton. The requirement classes
 * pass their stored value and compare-type code to Custom.Util.Compare. StableEvent decides
 * whether a character fits an event's moral leaning.
 */
using UnityEngine;
using System.Collections.Generic;
using ExcelDataReader;

public class StableAreaInfo
{
    public string ID;
    public string MapID;
    public Dictionary<string,int> AllianceWeightMap;
    public List<string> MainAllianceList;
    public int SleepCost;
    public int HeadProgress;
    
    public string GetName()
    {
        // Finds the name through the map entry for MapID. If no map info exists, it returns an
        // empty string instead of null.
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(MapID);
        if (mapInfo != null)
        {
            return mapInfo.GetName();
        }
        return string.Empty;
    }
}

public class StableAreaData
{
    public string AreaID;
    public string RegionID;
}

public class KnowledgeRequirement
{
    public string KnowledgeID;//知识ＩＤ
    public int CompareType;   //比较类型
    public int Value;         //比较值
    
    //检查
    public bool Check(Character character)
    {
        var level = character.GetKnowledgeLevel(KnowledgeID);
        // The character's knowledge level is the left operand and Value the right one; CompareType
        // picks the comparison inside Custom.Util.Compare.
        return Custom.Util.Compare(level,Value,CompareType);
    }
}


public class CommonRequirement
{
    public int CompareType;   //比较类型
    public int Value;         //比较值
    
    //检查
    public bool Check(int value)
    {
        // The caller's value is the left operand, so one class can check money, rank or relation.
        return Custom.Util.Compare(value,Value,CompareType);
    }
}


public class StableEvent
{
    public int GroupID;
    public string Desc;                        //描述
    public int MoralFlag;                      //道德标签
    public List<string> LocationRequirements;                 //地点要求
    public List<PropertyRequirement>PropertyRequirements;     //属性要求
    public List<KnowledgeRequirement>KnowledgeRequirements;  //知识技能要求
    public CommonRequirement MoneyRequirement;               //金钱要求
    public CommonRequirement RankRequirement;                  //出身等级要求
    public GenderRequirement GenderRequirements;               //性别要求
    public NatureRequirement NatureRequirements;
    public bool ChooseAlliance;                                 //是否可以选择阵营
    public CommonRequirement RelationRequirement;              //关系要求
    public int ResultTrigger;                                  //结果触发器 指向结算触发器的ID
    
    
    //是否道德匹配
    //0,不继承道德偏向取决于ID
    //1,不继承道德偏向善
    //-1,不继承道德偏向恶
    public bool IsMoralMatched(Character character,int moralType)
    {
        // A MoralFlag of 0 means the event has no moral requirement.
        if (MoralFlag == 0)
        {
            return true;
        }
        else if (moralType == 0)    //继承事件可能性
        {
            // Here the character's current Moral decides. Flag 1 needs Moral >= 0, so a Moral of
            // exactly 0 counts as good; any other nonzero flag, such as -1, needs Moral < 0.
            if (MoralFlag == 1)
            {
                return character.GetCurrentValue(CharacterPropertyType.Moral) >= 0;
            }
            else
            {
                return character.GetCurrentValue(CharacterPropertyType.Moral) < 0;
            }
        }
        else
        {
            // The character's Moral is ignored and the flags must match exactly; for example, flag
            // -1 with moralType 1 returns false.
            return MoralFlag == moralType;
        }
    }
}
public class StableUserData
{
    public Dictionary<int, StableWorkData> WorkDataMap;

    /// <summary>
    /// Keyed by string; each StableAreaData pairs an AreaID with a RegionID.
    /// </summary>
    public Dictionary<string, StableAreaData> AreaDataMap;

    public List<int> mPrepareFoodList;
    
    public int mPrepareWallet;

    public string mPrepareArea;
    

    
    public int ManPower;   //人力
    
    
    /// <summary>
    /// Each Today/Yesterday pair keeps two days of figures; nothing in this class rolls them over.
    /// </summary>
    public int UseTimeToday;       //今日使用时间
    public int UseTimeYesterday;   //昨日使用时间
    
    public int ConsumerToday;       //今日消耗
    public int ConsumerYesterday;   //昨日消耗
    
    public int ExpendToday;        //今日支出
    public int ExpendYesterday;    //昨日支出
    
    public int IncomeToday;        //今日收入
    public int IncomeYesterday;    //昨日收入
    

    // 当前的马厩
    public int BuildingID;

    // 日程安排
    // stablePropertyID => stableEventID
    public Dictionary<int, string> ScheduleAreaMap;

    // 粮食更新倒计时
    public int UpdateCountdown;

    public List<int> NeedRemoveChrList;

    public int SetFood;
}

public class StableGameData : BaseGameData
{

    public List<List<StableEvent>> StableEvents;

    /// <summary>
    /// Keyed by int, the same type as StableEvent.ResultTrigger.
    /// </summary>
    public Dictionary<int, Trigger> StableTriggers;
    // 资产类型
    public Dictionary<string, StableAreaInfo> AreaInfoMap;
    public Dictionary<int, int> WorkTypeNameMap;
    public Dictionary<int, int> WorkStatusNameMap;
    

    // 食物容量 吃多了会影响理智
    public int FoodCapacity;     //多少兜食物随身带着是安全的
    
    public int BackpackCapacity;     //多少东西随身带着是安全的

    // 旅途长度
    public int TravelProgress;

    // 默认区域
    public string DefaultArea;

    // 默认钱
    public int DefaultWallet;

    // 最大人力
    public int MaxManPower;
    // 借款金额
    public int BorrowPrice;
    // 购买人力金额
    public int ManPowerPrice;
    // 人力维持费
    public int ManPowerDailyCost;

    // 自动准备食物的间隔
    public int UpdateInterval;
    
    
}

/*
 * Holds per-save school state (SchoolUserData), table-driven school configuration (SchoolGameData,
 * built on BaseGameData) and difficulty display entries. The save state keeps counters, flags and
 * maps whose keys follow their comments: relations by alliance ID and work data by character ID.
 * The configuration supplies texts, event pools, invasion timing, penalty ratios and price or
 * probability tables.
 */
using System.Collections.Generic;

public class GameDifficultyInfo
{
    public GameDifficulty Difficulty;
    public string NameId; //名称
    public string TooltipId; //描述
    public string Icon; //图标
}

public class SchoolUserData
{
    public string SchoolName;                     // 门派名
    public int Prestige;                          // 门派声望
    public bool EnableDailyEvent;                 // 是否开启日常事件                 
    public float DailyEventChance;                // 事件概率（不使用）
    public int NextInvadeTime;                    // 下次入侵的时间点
    public string InvadeAllianceID;               // 入侵目标门派ID
    public int InvadeIntruderIdx;                 // 入侵的人物ID
    public bool InvadeForRevenging;               // 是否因为复仇入侵
    public bool PrepareInvade;                    // 是否应该入侵（在NewState不应该入侵，在DecideState应该入侵）
    public List<int> EnrollChrIDList;             // 门徒标记数据 存chrid
    /// <summary>
    /// The Obsolete attribute makes any remaining use produce a compiler warning. EnrollChrIDList
    /// stores the same marking data by character ID.
    /// </summary>
    [System.Obsolete]
    public List<string> EnrollEntityIDList;       // 门徒标记数据
    /// <summary>
    /// A missing alliance key means no stored relation entry for that alliance.
    /// </summary>
    public Dictionary<string, AllianceRelationForSchool> RelationMap;  // 关系数值，key为allianceid
    /// <summary>
    /// Keys are character IDs, which WorkData also carries in its ChrID field.
    /// </summary>
    public Dictionary<int, WorkData> WorkDataMap; // 弟子工作数据，key为chrid
    public string LeaderSurname;                  // 掌门姓
    public string LeaderPersonalName;             // 掌门名
    public bool IronmanMode;                      // 铁人模式开关
    public bool NewbieMode;                       // 新人模式开关
    public bool HadDebug;                         // 是否开过调试模式 （开关过不能获得大成就）
    public int Qifu_End_Time;                     // 祈福时间戳记录，用于计算祈福时间
    public int Qifu_Flag;                         // 祈福的样式

    /// <summary>
    /// Each string key maps to an int used for both trigger records and intervals.
    /// </summary>
    public Dictionary<string, int> EventIntervalMap;// 日常事件触发记录和间隔

    public int Moral;                             // 门派道德值
    public GameDifficulty Difficulty;             // 新游戏难度
    public bool DisableEnroll;//入门考核                 

    /// <summary>
    /// These five counters are plain ints with no cap shown here.
    /// </summary>
    public int TreasureCount;               //宝箱树害虫触发计数
    public int RandomQuestCount;            //害虫任务触发计数
    public int StealCount;                  //秘籍倒卖触发计数
    public int BountyCount;                 //藏宝图倒卖触发计数
    public int DigCount;                    //挖掘触发计数
}

public class SchoolGameData:BaseGameData
{
    public List<PrologueDesc> FirstSceneTexts; // 开场场景解释
    public List<PrologueDesc> SecondSceneTexts; // 门派名场景解释
    public List<PrologueDesc> CreatedSchoolDescList; // 门派名选择之后文本
    public List<PrologueDesc> GameOverDescList; // 游戏结束文本
    public Dictionary<string, List<SchoolEvent>> SchoolEvents; // 门派事件总类
    /// <summary>
    /// This is paired with InvadeIntervalMax to bound the check interval. NextInvadeTime in the
    /// save data holds the resulting point in time.
    /// </summary>
    public int InvadeIntervalMin;  // 入侵检测最小时间间隔
    public int InvadeIntervalMax;  // 入侵检测最大时间间隔
    public float InvadeLoseMoneyRatio;  // 忙于战斗时，忽视打架事件的惩罚倍率
    public float NoDefendMoneyRatio;    // 被进攻时，拒绝进攻的惩罚倍率
    public int RelationReduceValue;    // 一次计算死亡后的关系减少值
    public float EventProbability;  // 门派日常事件触发概率

    //掌门势力ExtraData参数
    public int BetrayLostPrestige;

    public List<EnrollAction> EnrollActionList;

    //读表数据
    public Dictionary<string, int> InitialItemMap; // 初始化物品

    //掌门属性消耗列表
    public CharacterPointInfo[][] PointInfoTable;
    //掌门四属性价格表
    public List<CharacterPointInfo> LeaderPointsSet;
    //弟子四属性价格表
    public List<CharacterPointInfo> DisciplePointsSet;

    /// <summary>
    /// Nested lists, so inner lists may differ in length.
    /// </summary>
    public List<List<CharacterPointPrestige>> CharacterPointPrestiges;
    
    //可招募弟子数量项
    public List<EnrollCount> EnrollCountList;
    //弟子等级概率
    public List<RandomValueInt> EnrollLevelList;
    //每级门派声望
    public int[] PrestigeInterval;

    /// <summary>
    /// This is an array of floats kept separate from DiseaseList. No pairing between the two is
    /// enforced here.
    /// </summary>
    public float[] DiseaseChance;
    public List<string> DiseaseList;
    public List<string> RandomEquipList;
    public List<string> RandomMedicineList;//随机出现医品
    public List<GameDifficultyInfo> DifficultyInfoList;  //游戏难度模式
    /// <summary>
    /// String keys map to int counts.
    /// </summary>
    public Dictionary<string, int> AllianceDemandCountMap;//物资太多开始作怪配置
}

/*
 * Holds tuning values for map-entity AI. MapEntityAIModel.LoadGameData loads them, and the AI
 * actions and model helpers read them through mGameData. BuyFood and BuyWine shuffle
 * PurchaseFoodList and PurchaseWineList in place, so the order of those two lists changes at run
 * time.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapEntityAIGameData : BaseGameData
{
    //生命值（精力值）
    public int StaminaInitValue;

    //饥饿值
    public int HungerInitValue;
    //饥饿值触发阈值
    public int HungerThreshold;
    public int HungerCost; //一次的消耗
    public int HungerBuyFoodMoney; //吃饭的钱是多少银

    //工作金钱阈值
    public int WorkMoneyThreshold;
    //工作精力阈值
    public int WorkStaminaThreshold;
    //多少生命值挣多少钱（银子）
    public int WorkMoney;

    //休息精力阈值
    public int RestStaminaThreshold;

    //游荡消耗（每15分钟的消耗）
    public int StaminaCost;
    //休息精力回复值（每15分钟）
    public int RestStaminaRecover;
    public RandomValueInt TravelInterval;
    //闲暇期返回家中时间（一般用于大家族的随从回家）
    public RandomValueInt BackFamilyInterval;
    //交互和分居对好感度阈值
    public int SperateImpressionThreshold;

    //离婚对好感度
    public int DivorceImpressionThreshold;
    /// <summary>
    /// Minutes added to TimeModel.TotalMinutes to set a character's next interaction time after a
    /// marriage action.
    /// </summary>
    public int InteractionCDTime;

    //仇人全局追踪CD
    public int RevengePlayerCDTime;

    public RandomValueInt WhoreCost;
    public RandomValueInt EncounterCDTime;

    public RandomValueInt TrainTime;
    public RandomValueInt ReadTime;
    public RandomValueInt ZazenTime;

    public RandomValueInt GiftTime;
    public RandomValueInt GiftPlayerTime;
    public RandomValueInt WooLeaderTime;

    public RandomValueInt WalkEventTime;

    /// <summary>
    /// 化解仇恨任务ID库
    /// </summary>
    public string[] DissolveHatredQuestIDs;

    public List<string> EncounterHurtInjuryList;
    public List<string> EncounterIlllList;
    public RandomValueInt EncounterHurtInjuryProgress;

    public Dictionary<int, int> EntityInteractionWeightMap;
    public Dictionary<int, int> DiscipleInteractionWeightMap;

    public RandomValueInt EncounterIncreaseMoral;
    public RandomValueInt EncounterReduceHatred;

    public Dictionary<int, int> InteractionWeightMap;

    //物品名列表
    public List<string> PurchaseFoodList;
    //物品名列表
    public List<string> PurchaseWineList;

    /// <summary>
    /// Pool for BuyWeapon, filtered there by the requested weapon subtypes and by affordability.
    /// </summary>
    public List<string> PurchaseWeaponList;
    public List<string> HighLevelWeaponList;
    /// <summary>
    /// Pool for BuyArmor, filtered there by affordability only.
    /// </summary>
    public List<string> PurchaseArmorList;
    public List<string> HighLevelArmorList;

    /// <summary>
    /// Shuffled by BuyMedicine and scanned for one medicine when the character has injuries or
    /// poison. Each entry's TreatableInjuries or TreatablePoison decides whether it fits.
    /// </summary>
    public List<string> PurchaseHealMedicineList;
    /// <summary>
    /// Shuffled by BuyMedicine, which buys at most two entries from it.
    /// </summary>
    public List<string> PurchaseBattleMedicineList;


    public List<List<string>> GiftList;


    public int StartScheduleHourTime;
    public int DailyScheduleTime;

    public RandomValueInt BetMoney;

    public string KillerInfoID;
    public string RevengeKillerBattleID;
    public string RevengeBattleID;
    public string KillerPaperID;

    /// <summary>
    /// 杀手武器逻辑，先按品阶区分，再按变异条件，选择武器池（具体某种武器，如剑、弯刀）
    /// </summary>
    public List<Dictionary<int /*品阶*/, List<string> /*武器ID*/>> KillerWeapons;
    public List<string> KillerAllianceList;
    public List<RandomValueInt> AIMoneyList;

    /// <summary>
    /// 组，组内随机。再组间按概率抽取
    /// </summary>
    public List<List<RandomItem>> EncounterItems;

    public List<string> EncounterMartialList;

    public List<CharacterPropertyType> EncounterPropertyList;
}

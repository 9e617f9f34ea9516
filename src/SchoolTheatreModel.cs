/*
 * Holds theatre state by building ID, with two staff slots, manpower, popularity and today,
 * yesterday and total counters, plus a table of which shows are unlocked. LoadUserData builds that
 * unlock table from the show list in mGameData, so game data has to be loaded before user data.
 * Scheduling, staff counts, working status and idle manpower all read the record fetched by
 * building ID, which AddBuilding creates. ArrearsJudgment lowers every theatre's popularity by a
 * configured amount and never lets it drop below zero.
 */
using Custom;
using Custom.Distribution;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SchoolTheatreData
{
    public Int32 ID;
    public String CommonRegionID;
    /// <summary>
    /// Like CourtesanChrID, -1 means the slot is empty.
    /// </summary>
    public Int32 ProcuressChrID;
    public Int32 CourtesanChrID;
    public Int32 Popularity;
    public Int32 TotalManPower;
    /// <summary>
    /// Part of TotalManPower. GetIdleManPower returns the difference between the two.
    /// </summary>
    public Int32 BusyManPower;
    public Int32 VisitorToday;
    public Int32 VisitorYesterday;
    public Int32 VisitorTotal;
    public Int32 ConsumerToday;
    public Int32 ConsumerYesterday;
    public Int32 ConsumerTotal;
    public Int32 ExpendToday;
    public Int32 ExpendYesterday;
    public Int32 ExpendTotal;
    public Int32 IncomeToday;
    public Int32 IncomeYesterday;
    public List<Int32> GoodsList; //珍藏中的物品ID
}

public class SchoolTheatreUserData
{
    public Dictionary<Int32, SchoolTheatreData> TheatreDataMap;
    /// <summary>
    /// Keyed by show name. A fresh save starts with every show from the game data set to false.
    /// </summary>
    public Dictionary<String, Boolean> UnlockShowMap;
}

public class SchoolTheatreGameData : BaseGameData
{
    public Dictionary<String, TheatreShowInfo> ShowInfoMap;
    public Int32 GoodsItemType;
    public List<Int32> GoodsSubTypeList;
    public Int32 MaxManPower;
    public Int32 ManPowerPrice;
    public Int32 ManPowerSalary;
    public Int32 TicketPrice;
    public Single ArrearsReducePopularity;      // 欠薪扣除人气
    public Int32 MaxPopularity;                 // 人气上限
    /// <summary>
    /// 商品品阶权重表  Key1.品阶等级   Key2.物品品阶   Value<see cref=Int32>.权重  品阶等级越高，拿到good品阶的产品的权重会有提升
    /// </summary>
    public List<Dictionary<Int32, Int32>> GoodsGradeWeightMaps;
}

public partial class SchoolTheatreModel : ModelBase<SchoolTheatreModel>, IBuildingModel, IModel
{

    /// <summary>
    /// A new game, or a save that fails to load, gets empty maps and a locked entry for each show.
    /// A save that does load is kept as it is, with no entries added.
    /// </summary>
    void IModel.LoadUserData(String path, List<UInt64> srcModList, List<UInt64> newModList)
    {
        if (path != null)
        {
            this.mUserData = Singleton<DataManager>.Instance.Load<SchoolTheatreUserData>(mName, DataType.User, path);
            if (this.mUserData == null)
            {
                this.mUserData = new SchoolTheatreUserData
                {
                    TheatreDataMap = new Dictionary<Int32, SchoolTheatreData>(),
                    UnlockShowMap = new Dictionary<String, Boolean>()
                };
                foreach (String showName in mGameData.ShowInfoMap.Keys)
                {
                    this.mUserData.UnlockShowMap.Add(showName, false);
                }
            }
            return;
        }
        this.mUserData = new SchoolTheatreUserData
        {
            TheatreDataMap = new Dictionary<Int32, SchoolTheatreData>(),
            UnlockShowMap = new Dictionary<String, Boolean>()
        };
        foreach (String showName in mGameData.ShowInfoMap.Keys)
        {
            this.mUserData.UnlockShowMap.Add(showName, false);
        }
    }

    #region 排班

    /// <summary>
    /// Fills only the procuress slot, and only when it is empty. The character is removed from any
    /// other schedule first and is dispatched as KeepShop.
    /// </summary>
    public void ScheduleChr(Int32 buildingID, Int32 chrID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        if (theatreData.ProcuressChrID == -1)
        {
            SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
            theatreData.ProcuressChrID = chrID;
            SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.KeepShop, buildingID);
        }
    }

    public void UnScheduleTheatreChr(Int32 mbuildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(mbuildingID);
        if (theatreData != null)
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(theatreData.ProcuressChrID);
            theatreData.ProcuressChrID = -1;
        }
    }

    /// <summary>
    /// New theatres start with both slots empty and every counter at zero.
    /// </summary>
    public void AddBuilding(Int32 buildingID)
    {
        var theatreData = new SchoolTheatreData()
        {
            ID = buildingID,
            ProcuressChrID = -1,
            CourtesanChrID = -1,
            Popularity = 0,
            TotalManPower = 0,
            BusyManPower = 0,
            VisitorToday = 0,
            VisitorYesterday = 0,
            VisitorTotal = 0,
            ConsumerToday = 0,
            ConsumerYesterday = 0,
            ConsumerTotal = 0,
            ExpendToday = 0,
            ExpendYesterday = 0,
            ExpendTotal = 0,
            IncomeToday = 0,
            IncomeYesterday = 0,
            GoodsList = new List<int>()
        };

        if (this.mUserData.TheatreDataMap == null)
        {
            this.mUserData.TheatreDataMap = new Dictionary<Int32, SchoolTheatreData>();
        }
        if (!this.mUserData.TheatreDataMap.ContainsKey(buildingID))
        {
            this.mUserData.TheatreDataMap.Add(buildingID, theatreData);
        }
        else
        {
            Debug.Log((string)"添加剧场失败，建筑[" + buildingID + "]已存在");
        }
    }

    public Int32 GetChrCount(Int32 buildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        Int32 count = 0;
        if (theatreData.ProcuressChrID > 0)
        {
            ++count;
        }
        if (theatreData.CourtesanChrID > 0)
        {
            ++count;
        }
        return count;
    }

    /// <summary>
    /// Uses the procuress's work data when chrID matches that slot. Any other ID is answered from
    /// the courtesan slot.
    /// </summary>
    public String GetDispatchName(Int32 buildingID, Int32 chrID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        if (theatreData.ProcuressChrID == chrID)
        {
            WorkData procuressData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(theatreData.ProcuressChrID);
            return SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)procuressData.Dispatch);
        }
        else
        {
            WorkData courtesanData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(theatreData.CourtesanChrID);
            return SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)courtesanData.Dispatch);
        }
    }

    #endregion

    /// <summary>
    /// A theatre counts as working while at least one of its two slots is filled.
    /// </summary>
    public Boolean IsWorking(Int32 buildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        if (theatreData.ProcuressChrID == -1 && theatreData.CourtesanChrID == -1)
        {
            return false;
        }
        return true;
    }

    #region 观看

    /// <summary>
    /// True when any character dispatched to Show has this building as its dispatch target.
    /// </summary>
    public Boolean IsWatchingShow(Int32 buildingID)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetChrListBySchedule(DispatchType.Show).Exists(chrID => SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID).DispatchBuildingID == buildingID);
    }

    public Int32 GetTicketPrice()
    {
        return this.mGameData.TicketPrice;
    }

    #endregion

    #region 数据获取

    

    #endregion

    public void SetShopType(Int32 buildingID, Int32 type)
    {
    }

    #region 人力
    /// <summary>
    /// For example, 10 total and 4 busy leave 6 idle.
    /// </summary>
    public int GetIdleManPower(Int32 buildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);

        return theatreData.TotalManPower-theatreData.BusyManPower;

    }

        #endregion


        #region 欠薪减少人气
    public void ArrearsJudgment()
    {
        SchoolTheatreUserData theatreUserData = this.mUserData;
        foreach (var theatreData in theatreUserData.TheatreDataMap)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() >= this.mGameData.ManPowerSalary)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 2.5
                // removes 2 and 3.5 removes 4.
                theatreData.Value.Popularity -= Convert.ToInt32(this.mGameData.ArrearsReducePopularity);
                // Popularity is clamped at zero, so 1 minus 2 ends at 0.
                if (theatreData.Value.Popularity < 0)
                {
                    theatreData.Value.Popularity = 0;
                }
            }
        }
    }

    #endregion
}

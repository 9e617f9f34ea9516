using GameSctipt;
using ActionSection;
using ActionSection.Custom;
using ActionSection.Save;
using ActionSection.Trigger;
using ActionSection.World;
using ActionSection.World.Map;
using ActionSection.Query;
using Custom;
using DOTweenUI;
using Project;
using Role;
using Custom.Distribution;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using NPinyin;
using DG.Tweening;
using Spine;
using AnimationState = Spine.AnimationState;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SchoolTheatreData
{
    public Int32 ID;
    public String CommonRegionID;
    public Int32 ProcuressChrID;
    public Int32 CourtesanChrID;
    public Int32 Popularity;
    public Int32 TotalManPower;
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

public class SchoolTheatreModel : ModelBase<SchoolTheatreModel>, IBuildingModel
{
    private ILogService mLogService;
    public SchoolTheatreUserData mUserData;
    public SchoolTheatreGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "SchoolTheatre";
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int) BuildingType.SchoolTheatre, SingletonMonoBehaviour<SchoolTheatreModel>.Instance);
        EventDispatcher.AddListener<Int32>("Time.OnDayChanged", OnDayChanged);
    }

    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<SchoolTheatreGameData>(GameDataType.SchoolTheatre, out this.mGameData))
        {
            this.mLogService.LogError(this.mName + (string) "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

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
                // New or empty saves start with every configured show locked. This depends on game
                // data having loaded before user data.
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
        // Same initialisation as for a failed load: every show is listed as locked.
        foreach (String showName in mGameData.ShowInfoMap.Keys)
        {
            this.mUserData.UnlockShowMap.Add(showName, false);
        }
    }

    void IModel.UnloadUserData()
    {
        this.mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
        foreach (var item in this.mUserData.TheatreDataMap)
        {
            SchoolTheatreData theatreData = item.Value;
            if (string.IsNullOrEmpty(theatreData.CommonRegionID))
            {
                List<string> regionList = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionsByBuildingID(theatreData.ID);
                if (regionList.Count > 0)
                {
                    theatreData.CommonRegionID = regionList[0];
                }
            }

            // Goods with no item data are pruned after loading. The backwards loop keeps indices
            // valid during RemoveAt.
            for (int i = theatreData.GoodsList.Count - 1; i >= 0; i--)
            {
                int itemID = theatreData.GoodsList[i];
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                if (itemData == null)
                {
                    theatreData.GoodsList.RemoveAt(i);
                }
            }
        }
    }

    void IModel.SaveGame(String path)
    {
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path);
    }

    private void OnDayChanged(Int32 elapsedDays)
    {
        // Wages are judged before the daily rollover, so popularity changes land on the day that
        // is ending.
        ArrearsJudgment();

        foreach (var item in this.mUserData.TheatreDataMap)
        {
            // Only income rolls over here. The visitor, consumer and expense counters are not
            // touched by this handler.
            item.Value.IncomeYesterday = item.Value.IncomeToday;
            item.Value.IncomeToday = 0;
            EventDispatcher.Broadcast("SchoolTheatre.UpdateIncome", item.Key);
        }
    }

    #region 排班

    public void ScheduleChr(Int32 buildingID, Int32 chrID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        // Only the first slot is filled here, and only when it is empty (-1). The character is
        // cleared from other schedules first.
        if (theatreData.ProcuressChrID == -1)
        {
            SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
            theatreData.ProcuressChrID = chrID;
            SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.皮影戏讲解, buildingID);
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

    public void OnBuildingDestroyed(int buildingID)
    {
    }

    public void UnScheduleChr(Int32 chrID)
    {
        foreach (var item in this.mUserData.TheatreDataMap)
        {
            SchoolTheatreData theatreData = item.Value;
            // A character holds at most one slot per theatre. The first slot is checked first, and
            // the second slot is released through its own unschedule path.
            if (theatreData.ProcuressChrID == chrID)
            {
                theatreData.ProcuressChrID = -1;
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
            }
            else if (theatreData.CourtesanChrID == chrID)
            {
                theatreData.CourtesanChrID = -1;
                UnScheduleCourtesanChr(theatreData);
            }
        }
    }

    public Int32 GetChrCount(Int32 buildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        Int32 count = 0;
        // Counts slots whose ID is positive, giving a result of 0 to 2.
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
    /// Any character ID that is not in the first slot is treated as the second slot's character.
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

    public void OnDiscipleQuitSchool(Int32 chrID)
    {
        foreach (var item in this.mUserData.TheatreDataMap)
        {
            SchoolTheatreData theatreData = item.Value;
            if (theatreData.ProcuressChrID == chrID)
            {
                theatreData.ProcuressChrID = -1;
            }
            else if (theatreData.CourtesanChrID == chrID)
            {
                theatreData.CourtesanChrID = -1;
                UnScheduleCourtesanChr(theatreData);
            }
        }
    }

    #endregion

    public Boolean IsWorking(Int32 buildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);
        // The theatre counts as working while either slot is filled.
        if (theatreData.ProcuressChrID == -1 && theatreData.CourtesanChrID == -1)
        {
            return false;
        }
        return true;
    }

    #region 观看

    public Boolean IsWatchingShow(Int32 buildingID)
    {
        return SingletonMonoBehaviour<ScheduleChrModel>.Instance.IsWorking(DispatchType.观看演出, buildingID);
    }

    public Int32 GetTicketPrice()
    {
        return this.mGameData.TicketPrice;
    }

    #endregion

    #region 数据获取

    public Dictionary<Int32, SchoolTheatreData> GetAllTheatreDataMap()
    {
        return this.mUserData.TheatreDataMap;
    }

    public Boolean TryGetTheatreData(Int32 buildingID, out SchoolTheatreData shopData)
    {
        return this.mUserData.TheatreDataMap.TryGetValue(buildingID, out shopData);
    }

    public SchoolTheatreData GetTheatreData(Int32 buildingID)
    {
        this.mUserData.TheatreDataMap.TryGetValue(buildingID, out SchoolTheatreData theatreData);
        return theatreData;
    }

    

    #endregion

    public void SetShopType(Int32 buildingID, Int32 type)
    {
    }

    #region 人力
    public int GetIdleManPower(Int32 buildingID)
    {
        SchoolTheatreData theatreData = GetTheatreData(buildingID);

        // Idle manpower is total minus busy. Nothing here clamps it, so it is negative if busy
        // exceeds total.
        return theatreData.TotalManPower-theatreData.BusyManPower;

    }

        #endregion


        #region 欠薪减少人气
    public void ArrearsJudgment()
    {
        SchoolTheatreUserData theatreUserData = this.mUserData;
        foreach (var theatreData in theatreUserData.TheatreDataMap)
        {
            // For every theatre, the money check is made against a single salary amount.
            // Popularity then drops by the configured amount and is floored at 0.
            if (SingletonMonoBehaviour<ItemModel>.Instance.InventoryItemEnough(SingletonMonoBehaviour<ItemModel>.Instance.MoneyItemID, this.mGameData.ManPowerSalary))
            {
                // Convert.ToInt32 rounds the float to the nearest integer, with halves going to
                // even. For example, 2.5 becomes 2 and 3.5 becomes 4.
                theatreData.Value.Popularity -= Convert.ToInt32(this.mGameData.ArrearsReducePopularity);
                if (theatreData.Value.Popularity < 0)
                {
                    theatreData.Value.Popularity = 0;
                }
            }
        }
    }

    #endregion
}

/*
 * Keeps the player's active tips, at most one TipData per tip type in mUserData.TipDataMap, and
 * rebuilds them from the state of other models. Update calls UpdateTips about once per second of
 * unpaused time. UpdateTips scans characters, farm, wine workshop, clinic, buildings and
 * enrollments, then calls SetTip, SetSubItem or RemoveTip for each type. SetTip and SetSubItem
 * create a missing entry through AddTipData, which broadcasts Tips.AddTip, and RemoveTip
 * broadcasts Tips.RemoveTip. OnQuarterChanged drops auto-remove tips whose RemovalTime has been
 * reached.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using LitJson;
using UnityEngine;

public class TipsModel : ModelBase<TipsModel>, IModel
{
    /// <summary>
    /// The ints below are tip-type keys into mGameData.TipInfos, so each must match a configured
    /// entry or GetTipInfo returns null.
    /// </summary>
    private const int NoHouseTip = 0;
    private const int LackingHungerTip = 3;
    private const int LackingStaminaTip = 4;
    private const int LowMoodTip = 5;
    private const int NoWorkTip = 6;
    private const int NoChrRecruitRoom = 7;
    private const int PendingFarmTip = 8;
    private const int IllTip = 10;
    private const int NotAcceptedApplyTip = 12;
    private const int LackMedicineTip = 13;
    private const int StopGrowingTip = 14;
    private const int LackingMedicineSeed = 15;
    private const int NotProficientTip = 17;
    private const int MaxZhenqiTip = 18;
    private const int WaitMakingWineTip = 19;
    private const int LackMakingWineMaterialTip = 20;
    private const int WaitHarvestWineTip = 21;
    private const int DeadlyPoisonTip = 22;
    private const int NoProduceShop = 24;

    /// <summary>
    /// Seconds of unpaused time gathered since the last UpdateTips pass; Update resets it to 0, so
    /// any excess over one second is dropped.
    /// </summary>
    private float mTime = 0;

    private ILogService mLogService;
    public TipsGameData mGameData;
    public TipsUserData mUserData;

    /// <summary>
    /// Counts how many characters hit each character-based tip type during one pass, and gives
    /// AddStatCount the next sub-item index.
    /// </summary>
    private Dictionary<int, int> StatMap;


    /// <summary>
    /// Must run before any UpdateTips pass because it creates StatMap; it also hooks
    /// OnQuarterChanged to the quarter tick so auto-remove tips can expire.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Tips";
        StatMap = new Dictionary<int, int>();
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
    }

    void IModel.LoadGameData()
    {
        // On failure only an error is logged, so every later read of mGameData.TipInfos depends on
        // this load succeeding.
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Tips, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
            return;
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// With a null path, or when loading yields nothing, a fresh store is used whose tip IDs start
    /// at 1.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<TipsUserData>(mName, DataType.User, path);
        }

        if (mUserData == null)
        {
            mUserData = new TipsUserData
            {
                NextTipID = 1,
                TipDataMap = new Dictionary<int, TipData>()
            };
        }

        if (mUserData.TipDataMap == null)
        {
            mUserData.TipDataMap = new Dictionary<int, TipData>();
        }

        // Keys are collected first and removed after the loop because a Dictionary throws if it is
        // changed while being enumerated.
        using (ListPool<int>.Block(out List<int> removeTypeList))
        {
            foreach (KeyValuePair<int, TipData> item in mUserData.TipDataMap)
            {
                TipInfo tipInfo = GetTipInfo(item.Key);
                // GetTipInfo returns null for a type missing from the table, so such entries are
                // removed here.
                if (tipInfo == null)
                {
                    removeTypeList.Add(item.Key);
                }
                else if (!tipInfo.ReserveData)
                {
                    // Tips whose info does not reserve data keep their entry, but start the
                    // session with a zero amount and no sub-data.
                    item.Value.Amount = 0;
                    item.Value.SubDatas?.Clear();
                }
            }

            foreach (int type in removeTypeList)
            {
                mUserData.TipDataMap.Remove(type);
            }
        }
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveMod(ulong modID)
    {

    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {

    }

    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Tip types double as indices into the TipInfos array, and LoadUserData, AddTipData and
    /// OnQuarterChanged all read tip settings through this method.
    /// </summary>
    public TipInfo GetTipInfo(int type)
    {
        // An unknown type returns null.
        return type >= 0 && type < mGameData.TipInfos.Length ? mGameData.TipInfos[type] : null;
    }

    /// <summary>
    /// Returns the model's own dictionary rather than a copy, so changes a caller makes bypass the
    /// add and remove broadcasts.
    /// </summary>
    public Dictionary<int, TipData> GetAllTipMap()
    {
        return mUserData.TipDataMap;
    }

    private void Update()
    {
        // A nonzero TimeStop pauses refreshes without advancing the timer; after UnloadUserData
        // the null check below also stops them.
        if (TimeModel.Instance.TimeStop != 0)
        {
            return;
        }

        if (mUserData?.TipDataMap == null)
        {
            return;
        }

        mTime += Time.deltaTime;
        if (mTime > 1.0f)
        {
            mTime = 0;
            UpdateTips();
        }
    }

    /// <summary>
    /// The current count is used as the sub-item index before it is incremented. For example, three
    /// characters without a house fill sub-items 0, 1 and 2 with their IDs and leave
    /// StatMap[NoHouseTip] at 3.
    /// </summary>
    private void AddStatCount(int type, int intID, string stringID)
    {
        StatMap.TryGetValue(type, out int count);
        SetSubItem(count, type, intID, stringID);
        StatMap[type] = count + 1;
    }

    private void UpdateTips()
    {
        // Cleared each pass so the counts reflect only this scan; a type with no hits is then
        // removed in the StatTipTypes loop.
        StatMap.Clear();
        List<int> chrIDList = CharacterModel.Instance.GetPlayerChrIDList();
        int hungerThreshold = CharacterModel.Instance.GetConstantValue("HungerUseUpThreshold");
        int staminaThreshold = CharacterModel.Instance.GetConstantValue("StaminaUseUpThreshold");
        int moodThreshold = CharacterModel.Instance.GetConstantValue("MoodLowThreshold");
        for (int chrIndex = 0; chrIndex < chrIDList.Count; chrIndex++)
        {
            int chrID = chrIDList[chrIndex];
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
            {
                HouseData houseData = HouseModel.Instance.GetHouseByChrID(chrID);
                if (houseData == null)
                {
                    AddStatCount(TipsModel.NoHouseTip, chrID, null);
                }
            }
            {
                int hp = chr.GetCurrentValue(CharacterPropertyType.Hunger);
                if (hp < hungerThreshold)
                {
                    AddStatCount(TipsModel.LackingHungerTip, chrID, null);
                }
            }
            {
                int stamina = chr.GetCurrentValue(CharacterPropertyType.Stamina);
                if (stamina < staminaThreshold)
                {
                    AddStatCount(TipsModel.LackingStaminaTip, chrID, null);
                }
            }
            {
                int mood = chr.GetCurrentValue(CharacterPropertyType.Mood);
                // Unlike hunger and stamina, which need a value strictly below the threshold, mood
                // triggers at the threshold itself. With a threshold of 20, mood 20 raises the tip
                // but hunger 20 does not.
                if (mood <= moodThreshold)
                {
                    AddStatCount(TipsModel.LowMoodTip, chrID, null);
                }
            }
            {
                if (workData.Schedule == DispatchType.None)
                {
                    AddStatCount(TipsModel.NoWorkTip, chrID, null);
                }
            }
            {
                ChrChannelRootData channelRootData = ChannelModel.Instance.GetChannelRootData(chrID);
                // The tip appears as soon as stored Zhenqi reaches the game-wide maximum.
                if (channelRootData.Zhenqi >= CharacterModel.Instance.mGameData.MaxZhenqi)
                {
                    AddStatCount(TipsModel.MaxZhenqiTip, chrID, null);
                }
            }
            {
                if (chr.NeedTreat())
                {
                    AddStatCount(TipsModel.IllTip, chrID, null);
                }
            }
            {
                if (chr.HasDeadlyPoison())
                {
                    AddStatCount(TipsModel.DeadlyPoisonTip, chrID, null);
                }
            }
            {
                // The current Dispatch is cast to int to look up its info. A tip is added only
                // when that job names a required tool and the character carries its lack-tool
                // debuff, and the tool ID is stored as the sub-item's string.
                DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo((int)workData.Dispatch);
                if (dispatchInfo.RequiredTool != null && chr.HasModifier(dispatchInfo.LackToolDebuffID))
                {
                    AddStatCount(TipsModel.NotProficientTip, chrID, dispatchInfo.RequiredTool);
                }
            }
        }

        // Only types listed in StatTipTypes are set or removed here, each with its character
        // count. An entry that AddStatCount created for an unlisted type is left as it is.
        foreach (var item in mGameData.StatTipTypes)
        {
            if (StatMap.TryGetValue(item, out int count))
            {
                SetTip(item, count);
            }
            else
            {
                RemoveTip(item);
            }
        }

        int workerCount = FarmModel.Instance.GetWorkerCount();
        // Pending farm work raises a tip only while no workers are assigned; once any worker
        // exists, the tip is removed even if work is still pending.
        if (FarmModel.Instance.PendingCount > 0 && workerCount == 0)
        {
            SetTip(TipsModel.PendingFarmTip, FarmModel.Instance.PendingCount);
        }
        else
        {
            RemoveTip(TipsModel.PendingFarmTip);
        }

        if (FarmModel.Instance.StopGrowingCount > 0)
        {
            SetTip(TipsModel.StopGrowingTip, FarmModel.Instance.StopGrowingCount);
        }
        else
        {
            RemoveTip(TipsModel.StopGrowingTip);
        }

        using (ListPool<string>.Block(out List<string> idList))
        {
            FarmModel.Instance.GetLackSeedList(idList);
            if (idList.Count > 0)
            {
                for (int index = 0; index < idList.Count; index++)
                {
                    // Each lacking seed gets one sub-item at its list position, with the lack
                    // count as the int ID and the seed ID as the string. The tip amount is the
                    // number of listed seeds.
                    SetSubItem(index, TipsModel.LackingMedicineSeed, FarmModel.Instance.GetLackSeedCount(idList[index]), idList[index]);
                }

                SetTip(TipsModel.LackingMedicineSeed, idList.Count);
            }
            else
            {
                RemoveTip(TipsModel.LackingMedicineSeed);
            }
        }

        if (WineWorkshopModel.Instance.WaitProductionCount > 0)
        {
            SetTip(TipsModel.WaitMakingWineTip, WineWorkshopModel.Instance.WaitProductionCount);
        }
        else
        {
            RemoveTip(TipsModel.WaitMakingWineTip);
        }

        if (WineWorkshopModel.Instance.LackMaterialsCount > 0)
        {
            SetTip(TipsModel.LackMakingWineMaterialTip, WineWorkshopModel.Instance.LackMaterialsCount);
        }
        else
        {
            RemoveTip(TipsModel.LackMakingWineMaterialTip);
        }

        if (WineWorkshopModel.Instance.WaitHarvestCount > 0)
        {
            SetTip(TipsModel.WaitHarvestWineTip, WineWorkshopModel.Instance.WaitHarvestCount);
        }
        else
        {
            RemoveTip(TipsModel.WaitHarvestWineTip);
        }

        if (ClinicModel.Instance.NeedMedicine)
        {
            // The clinic gives only a yes/no state, so the tip is set with the default count of -1
            // instead of a number.
            SetTip(TipsModel.LackMedicineTip, -1);
        }
        else
        {
            RemoveTip(TipsModel.LackMedicineTip);
        }

        // 招募房间是否有弟子
        var buildingInfoMap = BuildingModel.Instance.GetAllBuildingData();
        int noChrRecruitRoomCount = 0;
        int noProduceShopCount = 0;

        // Buildings with status Building are checked for assigned characters. Other buildings are
        // checked as shops, and as theatres only when no shop data exists.
        foreach (var itemkv in buildingInfoMap)
        {
            var building = itemkv.Value;
            if (building.BuildStatus == (int)CityBuildStatus.Building)
            {
                if (building.ChrList.Count == 0)
                {
                    //添加提示
                    //招募房间没有弟子 建筑ID = building.ID
                    SetSubItem(noChrRecruitRoomCount, TipsModel.NoChrRecruitRoom, building.ID, null);
                    noChrRecruitRoomCount++;

                }
            }
            else
            {
                SchoolShopData shopData;
                if (SchoolShopModel.Instance.TryGetShopData(itemkv.Key, out shopData))
                {
                    // Only shop types at or past WineSale in the enum are checked, and a missing
                    // goods list counts as empty.
                    if (shopData.Type >= (int)SchoolShopType.WineSale && (shopData.GoodsList == null || shopData.GoodsList.Count == 0))
                    {
                        //提示商店没有商品 建筑ID = building.ID
                        SetSubItem(noProduceShopCount, TipsModel.NoProduceShop, building.ID, null);
                        noProduceShopCount++;
                    }
                }
                else
                {
                    SchoolTheatreData theatreData;
                    if (SchoolTheatreModel.Instance.TryGetTheatreData(itemkv.Key, out theatreData))
                    {
                        // Theatres share the shop counter, so their sub-items continue the same
                        // index sequence under NoProduceShop.
                        if (theatreData.GoodsList == null || theatreData.GoodsList.Count == 0)
                        {
                            //提示商店没有商品 建筑ID = building.ID
                            SetSubItem(noProduceShopCount, TipsModel.NoProduceShop, building.ID, null);
                            noProduceShopCount++;
                        }
                    }

                }
            }

        }

        if (noChrRecruitRoomCount > 0)
        {
            //添加提示
            SetTip(TipsModel.NoChrRecruitRoom, noChrRecruitRoomCount);//提示的个数
        }
        else
        {
            RemoveTip(TipsModel.NoChrRecruitRoom);
        }
        if (noProduceShopCount > 0)
        {
            //添加提示
            SetTip(TipsModel.NoProduceShop, noProduceShopCount);//提示的个数
        }
        else
        {
            RemoveTip(TipsModel.NoProduceShop);
        }


        if (SchoolModel.Instance.mUserData.EnrollChrIDList.Count > 0)
        {
            SetTip(TipsModel.NotAcceptedApplyTip, SchoolModel.Instance.mUserData.EnrollChrIDList.Count);
        }
        else
        {
            RemoveTip(TipsModel.NotAcceptedApplyTip);
        }
    }

    private void OnQuarterChanged()
    {
        // Expired types are collected first and removed after the loop, since RemoveTip changes
        // the dictionary being enumerated.
        using (ListPool<int>.Block(out List<int> removeList))
        {
            foreach (var item in mUserData.TipDataMap)
            {
                var type = item.Key;
                var tipInfo = GetTipInfo(type);

                if (!tipInfo.AutoRemove)
                {
                    continue;
                }

                // A tip expires once TotalQuarters reaches its RemovalTime.
                if (TimeModel.Instance.TotalQuarters < item.Value.RemovalTime)
                {
                    continue;
                }

                removeList.Add(type);
            }

            foreach (var type in removeList)
            {
                RemoveTip(type);
            }
        }
    }

    public TipData GetTipData(int type)
    {
        mUserData.TipDataMap.TryGetValue(type, out TipData tipData);
        return tipData;
    }

    /// <summary>
    /// Callers check for an existing entry first, since assigning by key would replace an active
    /// tip and give it a new ID. IDs come from NextTipID, which is saved with user data, so they
    /// keep rising across loads. For auto-remove tips, RemovalTime is the current quarter plus
    /// RemoveInterval: at quarter 100 with an interval of 4 it is 104, and OnQuarterChanged drops
    /// the tip at quarter 104.
    /// </summary>
    private TipData AddTipData(int type)
    {
        TipInfo tipInfo = GetTipInfo(type);
        TipData data = new TipData(type, 0, tipInfo.HasSubItem);
        data.ID = mUserData.NextTipID++;
        if (tipInfo.AutoRemove)
        {
            data.RemovalTime = TimeModel.Instance.TotalQuarters + tipInfo.RemoveInterval;
        }

        mUserData.TipDataMap[type] = data;
        // The broadcast comes after the entry is stored, so listeners can look the tip up, and
        // before the calling method applies its amount or sub-item.
        EventDispatcher.Broadcast("Tips.AddTip", data);
        return data;
    }

    /// <summary>
    /// Only the first call for a type broadcasts. Calling it every pass with the same count just
    /// sets the amount again.
    /// </summary>
    public void SetTip(int type, int count = -1)
    {
        if (!mUserData.TipDataMap.TryGetValue(type, out TipData data))
        {
            data = AddTipData(type);
        }

        data.SetItemAmount(count);
    }

    public void RemoveTip(int type)
    {
        // The event is sent only for a tip that was present, so the repeated RemoveTip calls of
        // each pass broadcast nothing.
        if (mUserData.TipDataMap.ContainsKey(type))
        {
            mUserData.TipDataMap.Remove(type);
            EventDispatcher.Broadcast("Tips.RemoveTip", type);
        }
    }

    /// <summary>
    /// Because the tip is created here, a sub-item can exist before SetTip gives the tip its
    /// amount.
    /// </summary>
    public void SetSubItem(int index, int type, int intID, string stringID)
    {
        if (!mUserData.TipDataMap.TryGetValue(type, out TipData data))
        {
            data = AddTipData(type);
        }

        data.UpdateSubItem(index, intID, stringID);
    }

    public string GetTipDescByType(int type)
    {
        // Unlike GetTipInfo, this has no range check, so type must be a valid index into TipInfos.
        return LocalizationManager.Instance.GetText(mGameData.TipInfos[type].DescID);
    }
}

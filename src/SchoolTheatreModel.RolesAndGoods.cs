/*
 * Runs each theatre building's daily trade from its per-building record in
 * mUserData.TheatreDataMap, keyed by building ID. Two character slots (ProcuressChrID and
 * CourtesanChrID, -1 when empty) feed Consume, which turns region pedestrian volume, popularity
 * and staffing into visitors, consumers, income and sold goods. OnDayChanged moves the day's
 * totals into the yesterday fields, pays wages and adjusts popularity. InitModel must run first to
 * register the model and the day listener, and LoadGameData fills mGameData. The user-data methods
 * need mUserData loaded, because UnloadUserData sets it to null.
 */
using Custom;
using System.Collections.Generic;


public partial class SchoolTheatreModel : ModelBase<SchoolTheatreModel>, IBuildingModel, IModel
{
    /// <summary>
    /// Set in InitModel; used here only to report a failed game-data load.
    /// </summary>
    private ILogService mLogService;
    public SchoolTheatreUserData mUserData;
    public SchoolTheatreGameData mGameData;

    /// <summary>
    /// Registers under building ID 21, the same ID that SellGoodsItem looks up for its empty-stock
    /// notice, and subscribes OnDayChanged to the day-change event.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "SchoolTheatre";

        BuildingModel.Instance.AddModel(21, this);
        EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
    }

    void IModel.LoadGameData()
    {
        // A failed load is only logged; loading then continues.
        if (!GlobalManager.Instance.TryGetGameData<SchoolTheatreGameData>(GameDataType.SchoolTheatre, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {

    }


    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    /// <summary>
    /// Repairs each loaded record. A missing CommonRegionID takes the first region listed for the
    /// building, and goods IDs with no item data are dropped so Consume and SellGoodsItem only meet
    /// known items.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        foreach (var kv in mUserData.TheatreDataMap)
        {
            var schoolTheatreData = kv.Value;
            if (string.IsNullOrEmpty(schoolTheatreData.CommonRegionID))
            {
                var regions = CommonRegionModel.Instance.GetRegionsByBuildingID(schoolTheatreData.ID);
                if (regions.Count > 0)
                {
                    schoolTheatreData.CommonRegionID = regions[0];
                }
            }
            // Walks backwards so RemoveAt never shifts an index not yet visited: for [a,b,c] with
            // b missing, i=2 keeps c, i=1 removes b, i=0 keeps a.
            for (int i = schoolTheatreData.GoodsList.Count - 1; i >= 0; i--)
            {
                var id = schoolTheatreData.GoodsList[i];
                var itemData = ItemModel.Instance.GetItemDataByID(id);
                if (itemData == null)
                {
                    schoolTheatreData.GoodsList.RemoveAt(i);
                }
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// An occupied slot is first released through UnScheduleChr, and the new character is taken off
    /// its other schedule before being stored and scheduled with dispatch value 26.
    /// </summary>
    public void ScheduleProcuressChr(int buildingID, int chrID)
    {
        var schoolTheatreData = GetTheatreData(buildingID);
        // UnScheduleChr clears this ID from both slots of every theatre, not only this building.
        if (schoolTheatreData.ProcuressChrID != -1) UnScheduleChr(schoolTheatreData.ProcuressChrID);
        ScheduleModel.Instance.UnScheduleChr(chrID);
        schoolTheatreData.ProcuressChrID = chrID;
        CharacterModel.Instance.ScheduleChr(chrID, 26, buildingID);
    }

    public void ScheduleCourtesanChr(int buildingID, int chrID)
    {
        var schoolTheatreData = GetTheatreData(buildingID);
        if (schoolTheatreData.CourtesanChrID != -1) UnScheduleChr(schoolTheatreData.CourtesanChrID);
        ScheduleModel.Instance.UnScheduleChr(chrID);
        schoolTheatreData.CourtesanChrID = chrID;
        CharacterModel.Instance.ScheduleChr(chrID, 27, buildingID);
    }

    public void OnBuildingDestroyed(int buildingID)
    {
    }

    /// <summary>
    /// Scans every theatre; a character holding two slots gets CharacterModel.UnScheduleChr called
    /// once per slot.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        foreach (var kv in mUserData.TheatreDataMap)
        {
            var data = kv.Value;

            if (data.ProcuressChrID == chrID)
            {
                data.ProcuressChrID = -1;
                CharacterModel.Instance.UnScheduleChr(chrID);
            }

            if (data.CourtesanChrID == chrID)
            {
                data.CourtesanChrID = -1;
                CharacterModel.Instance.UnScheduleChr(chrID);
            }
        }
    }

    //角色退学
    public void OnDiscipleQuitSchool(int chrID)
    {
        // Only resets the slots to -1, without calling CharacterModel.UnScheduleChr as
        // UnScheduleChr does.
        foreach (var kv in mUserData.TheatreDataMap)
        {
            var data = kv.Value;
            if (data.CourtesanChrID == chrID)
            {
                data.CourtesanChrID = -1;
            }
            if (data.ProcuressChrID == chrID)
            {
                data.ProcuressChrID = -1;
            }
        }
    }

    /// <summary>
    /// Returns the stored map itself, so changes made by callers go straight into saved user data.
    /// </summary>
    public Dictionary<int, SchoolTheatreData> GetAllTheatreDataMap()
    {
        return mUserData.TheatreDataMap;
    }

    public bool TryGetTheatreData(int buildingID, out SchoolTheatreData theatreData)
    {
        return mUserData.TheatreDataMap.TryGetValue(buildingID, out theatreData);
    }

    /// <summary>
    /// Returns null for an unknown building; the schedule methods, Consume and SellGoodsItem use
    /// the result without checking, so they need a known ID.
    /// </summary>
    public SchoolTheatreData GetTheatreData(int buildingID)
    {
        SchoolTheatreData data;
        mUserData.TheatreDataMap.TryGetValue(buildingID, out data);
        return data;
    }


    /// <summary>
    /// Does nothing unless the ProcuressChrID character is found, and then performs one sales pass
    /// that adds to the day's totals.
    /// </summary>
    public void Consume(int buildingID)
    {
        var schoolTheatreData = GetTheatreData(buildingID);

        var commonRegionInfo = CommonRegionModel.Instance.GetRegionInfo(schoolTheatreData.CommonRegionID);
        var mainChr = CharacterModel.Instance.GetChrByID(schoolTheatreData.ProcuressChrID);
        var courtesanChr = CharacterModel.Instance.GetChrByID(schoolTheatreData.CourtesanChrID);
        if (mainChr != null)
        {
            // The dispatch info looked up with 26 supplies the knowledge whose level, divided by
            // 25, becomes manageAbility.
            var workData = SchoolModel.Instance.GetWorkData(mainChr.ID);
            var dispatchInfo = CharacterModel.Instance.GetDispatchInfo(26);
            //掌班能力
            var manageAbility = (mainChr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge)) / 25;
            //工作掌柜姑娘数量
            var totalManPower = schoolTheatreData.TotalManPower;
            //最高的才艺等级加成(花魁)
            var maxTalentLevel = 0;

            // A courtesan adds one to the manpower and supplies Appearance as the talent level;
            // without one, talentFactor stays 0.5.
            if (courtesanChr != null)
            {
                maxTalentLevel = courtesanChr.GetCurrentValue(CharacterPropertyType.Appearance);
                totalManPower += 1;
            }
            //菜肴因素系数
            float commandFactor = 0.4f + manageAbility * 0.04f;
            //服务因素系数
            float talentFactor = 0.5f + maxTalentLevel * 0.015f;
            //随机因素系数，振幅为正负15%
            float randomFactor = 1.0f + (UnityEngine.Random.value * 2 - 1) * 0.15f;
            //最终客人量
            var visitorCount = UnityEngine.Mathf.CeilToInt((commonRegionInfo.PedestrianVolume + schoolTheatreData.Popularity * 0.1f) * commandFactor * talentFactor * randomFactor);
            //最终消耗本店菜肴消费量，振幅为正负20%
            var consumerCount = UnityEngine.Mathf.CeilToInt((totalManPower) * (1.0f + (UnityEngine.Random.value * 2 - 1) * 0.2f));
            // Worked example with randomFactor 1: manageAbility 10, Appearance 20,
            // PedestrianVolume 100, Popularity 50 give factors 0.8 and 0.8, so (100+5)*0.64=67.2
            // rounds up to 68 visitors. Manpower 4+1 gives 5 consumers, min(68,5)=5, and money is
            // TicketPrice*63 + TicketPrice*2.2*5 = TicketPrice*74.
            consumerCount = UnityEngine.Mathf.Min(visitorCount, consumerCount);
            // Accumulates across calls in one day; OnDayChanged moves the totals to the yesterday
            // fields and zeroes them.
            schoolTheatreData.VisitorToday += visitorCount;
            schoolTheatreData.ConsumerToday += consumerCount;

            // The manager's experience scales with visitors, the courtesan's with consumers.
            mainChr.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, 1, visitorCount, 0);
            if (courtesanChr != null)
            {
                courtesanChr.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, 1, consumerCount, 0);
            }

            //本次消耗金额 = 基础菜肴价格 * (客人量 - 消耗本店菜肴消费量) + 基础菜肴价格 * 售价溢价系数 * 本店消费量
            int currentMoney = UnityEngine.Mathf.CeilToInt(mGameData.TicketPrice * (visitorCount - consumerCount) + mGameData.TicketPrice * 2.2f * consumerCount);
            //掌班能力影响销售物品的品质概率
            int maxGrade;
            // Chooses the row of GoodsGradeWeightMaps: below 12 gives 0, 12–15 gives 1, 16–19
            // gives 2 and 20 or more gives 3.
            if (manageAbility < 12)
            {
                maxGrade = 0;
            }
            else if (manageAbility < 16)
            {
                maxGrade = 1;
            }
            else if (manageAbility < 20)
            {
                maxGrade = 2;
            }
            else
            {
                maxGrade = 3;
            }

            Dictionary<string, int> itemCountMap;
            // Both pooled collections go back to their pools when their using blocks end, so
            // neither may be kept past them.
            using (DictionaryPool<string, int>.Block(out itemCountMap))
            {
                List<ItemData> goodsList;
                using (ListPool<ItemData>.Block(out goodsList))
                {
                    //获取品阶范围
                    var randomGrade = Util.GetRandomByWeight(mGameData.GoodsGradeWeightMaps[maxGrade]);
                    //筛选当前售货列表
                    foreach (var itemID in schoolTheatreData.GoodsList)
                    {
                        // The grade ceiling is drawn once per pass and shared by every sale. Items
                        // without item info, or graded above the ceiling, are never offered.
                        var itemData = ItemModel.Instance.GetItemDataByID(itemID);
                        ItemInfo itemInfo;
                        if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo) || itemInfo.Grade > randomGrade) continue;
                        goodsList.Add(itemData);
                    }
                    // Makes at most consumerCount attempts, each skipped when Random.value is 0.5
                    // or less. A sale adds the item's Value to the money, takes one unit through
                    // SellGoodsItem and tallies the count by InfoID.
                    for (int i = 0; i < consumerCount; i++)
                    {
                        if (goodsList.Count == 0) break;

                        //50%概率失败
                        if (UnityEngine.Random.value <= 0.5f) continue;

                        //随机打乱顺序进行售卖
                        goodsList.RandomSort();
                        //按照随机顺序进行售卖
                        var itemData = goodsList[goodsList.Count - 1];
                        currentMoney += itemData.GetProperty(ItemProperty.Value, true);
                        var soldOut = SellGoodsItem(buildingID, itemData.ID);
                        //计算该物品的交易量
                        int itemAmount;
                        itemCountMap.TryGetValue(itemData.InfoID, out itemAmount);
                        itemCountMap[itemData.InfoID] = itemAmount + 1;
                        //当前物品售空了的话清除
                        if (soldOut)
                        {
                            // After the shuffle the sold item is the last element, so this removes
                            // exactly it and keeps the local list in step with GoodsList, which
                            // SellGoodsItem has already pruned.
                            goodsList.RemoveAt(goodsList.Count - 1);
                        }
                    }
                }
                // Doubles the whole pass total, goods sales included, before it is added and
                // recorded.
                if (SchoolModel.Instance.mUserData.Qifu_Flag == 1)
                {
                    //当前所得数额 = 本次消耗金额 * 祈福系数
                    currentMoney *= 2;
                }
                //添加金钱
                ItemModel.Instance.AddMoney(currentMoney);
                schoolTheatreData.IncomeToday += currentMoney;
                //本次交易的物品
                if (itemCountMap.Count > 0)
                {
                    // Each entry is written as name×count followed by a separator, so the list
                    // text ends with one.
                    var sb = Util.GetStringBuilder();
                    foreach (var kv in itemCountMap)
                    {
                        ItemInfo itemInfo;
                        ItemModel.Instance.TryGetItemInfo(kv.Key, out itemInfo);
                        sb.AppendFormat("{0}×{1}", itemInfo.GetText("Name"), kv.Value.ToString());
                        sb.Append("，");
                    }
                    string record = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TheatreConsume, visitorCount.ToString(), sb.ToString(), currentMoney.ToString());
                    BuildingModel.Instance.AddRecord(buildingID, record);
                    // The goods-list refresh is broadcast only when something sold.
                    EventDispatcher.Broadcast("SchoolTheatre.UpdateGoodsList", buildingID);
                }
                else
                {
                    // Record used when nothing sold, carrying only visitors and money.
                    string record = Singleton<LocalizationManager>.Instance.FormatTextID("40353", visitorCount.ToString(), currentMoney.ToString());
                    BuildingModel.Instance.AddRecord(buildingID, record);
                }
                EventDispatcher.Broadcast("SchoolTheatre.UpdateInfo", buildingID);
            }
        }
    }

    /// <summary>
    /// Runs once per theatre record. Money is read inside the loop, so each theatre's wages are
    /// paid from what earlier theatres left.
    /// </summary>
    void OnDayChanged(int elapsedDays)
    {
        foreach (var kv in mUserData.TheatreDataMap)
        {
            var schoolTheatreData = kv.Value;
            //刷新今日统计数据
            schoolTheatreData.VisitorYesterday = schoolTheatreData.VisitorToday;
            schoolTheatreData.VisitorToday = 0;
            schoolTheatreData.ConsumerYesterday = schoolTheatreData.ConsumerToday;
            schoolTheatreData.ConsumerToday = 0;
            schoolTheatreData.IncomeYesterday = schoolTheatreData.IncomeToday;
            schoolTheatreData.IncomeToday = 0;
            //扣除雇工费用
            schoolTheatreData.ExpendYesterday = schoolTheatreData.ExpendToday;
            //计算金钱最大支持人数
            var maxManPower = ItemModel.Instance.GetMoney() / mGameData.ManPowerSalary;
            //计算最终支付人数
            var giveManPower = UnityEngine.Mathf.Min(maxManPower, schoolTheatreData.TotalManPower);
            // Worked example: 250 money, salary 100 and TotalManPower 4 give 250/100=2 by integer
            // division, so 2 are paid, 200 is deducted, and the shortfall below cuts popularity.
            var needMoney = 0;
            if (giveManPower > 0)
            {
                needMoney = mGameData.ManPowerSalary * giveManPower;
                ItemModel.Instance.AddMoney(-needMoney);
                string record = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TheatrePaySalary, giveManPower, needMoney);
                BuildingModel.Instance.AddRecord(schoolTheatreData.ID, record);

            }
            schoolTheatreData.ExpendToday = needMoney;
            // The popularity cut is Popularity * ArrearsReducePopularity truncated; for example 80
            // * 0.1 removes 8, leaving 72.
            if (giveManPower < schoolTheatreData.TotalManPower)
            {
                //支付失败，降低人气
                int reducePopularity = (int)(schoolTheatreData.Popularity * mGameData.ArrearsReducePopularity);
                schoolTheatreData.Popularity -= reducePopularity;
                string record = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TheatreCantAffordSalary, reducePopularity);
                BuildingModel.Instance.AddRecord(schoolTheatreData.ID, record);
                RecordModel.Instance.AddRecord(RecordType.School, record);
            }
            //等级系数 = 昨日消耗量 * 0.1
            schoolTheatreData.Popularity += (int)(schoolTheatreData.ConsumerYesterday * 0.1f);
            //最大为100
            if (schoolTheatreData.Popularity > mGameData.MaxPopularity)
            {
                // The gain just above adds ConsumerYesterday * 0.1 truncated, so 25 consumers add
                // 2; any value over MaxPopularity is replaced with 100.
                schoolTheatreData.Popularity = 100;
            }
            EventDispatcher.Broadcast("SchoolTheatre.UpdateInfo", schoolTheatreData.ID);
        }
    }


    /// <summary>
    /// Ignores unknown buildings. It creates GoodsList if missing, then moves the given amount of
    /// the item from the vault into it.
    /// </summary>
    public void AddGoodsItem(int buildingID, int itemID, int amount, bool sort)
    {
        var schoolTheatreData = GetTheatreData(buildingID);
        if (schoolTheatreData != null)
        {
            var itemData = ItemModel.Instance.GetItemDataByID(itemID);
            if (schoolTheatreData.GoodsList == null)
            {
                schoolTheatreData.GoodsList = new List<int>();
            }
            ItemModel.Instance.Inventory.MoveInventoryItemTo(itemData, amount, InventoryType.Vault, schoolTheatreData.GoodsList, sort);
        }
    }

    /// <summary>
    /// Moves the amount back to the vault; it does nothing when the building or its goods list is
    /// missing.
    /// </summary>
    public void RemoveGoodsItem(int buildingID, int itemID, int amount, bool sort)
    {
        var schoolTheatreData = GetTheatreData(buildingID);
        if (schoolTheatreData?.GoodsList != null)
        {
            var itemData = ItemModel.Instance.GetItemDataByID(itemID);
            ItemModel.Instance.Inventory.MoveItemToInventory(itemData, amount, schoolTheatreData.GoodsList, InventoryType.Vault);
        }
    }

    /// <summary>
    /// Takes one unit off the item's stack. At zero or below, the ID leaves GoodsList, the item is
    /// deleted and an empty list posts a notice. It returns true only when the stack ran out, which
    /// Consume uses to drop the item from its local list.
    /// </summary>
    public bool SellGoodsItem(int buildingID, int itemID)
    {
        var schoolTheatreData = GetTheatreData(buildingID);
        var itemData = ItemModel.Instance.GetItemDataByID(itemID);
        itemData.Amount -= 1;
        if (itemData.Amount <= 0)
        {
            schoolTheatreData.GoodsList.Remove(itemID);
            ItemModel.Instance.DeleteItem(itemID);
            if (schoolTheatreData.GoodsList.Count == 0)
            {
                var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(21);
                var recordText = Singleton<LocalizationManager>.Instance.FormatTextID("1996", buildingInfo.GetName());
                RecordModel.Instance.AddFloatText(recordText);
                RecordModel.Instance.AddRecord(RecordType.School, recordText);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The mod hooks do nothing, and GetModFileCount always reports 0.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {

    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {

    }
}

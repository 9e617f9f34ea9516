/*
 * Runs a single escort agency building: user data holds one agency record, with selectable orders,
 * started orders and free manpower, while game data supplies the order, event and distance tables.
 * Each day change charges maintenance for all manpower and, every RefreshOrderDays days, rebuilds
 * the selectable orders. Each game update moves started orders forward by speed times game time
 * and settles any that reach their distance, paying money and prestige and spending the escort's
 * stamina, hunger and food. Orders move from SelectableOrderMap to StartedOrderMap only through
 * StartOrder, reached from AddChrSchedule or TryAutoStartOrder, and StartOrder rolls one weighted
 * event per order. AfterLoadGameData must run before RefreshOrder or CheckOrderEvent, because it
 * fills the location list and the total event weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Custom.Distribution;

public class EscortAgencyModel : ModelBase<EscortAgencyModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    /// <summary>
    /// Keys of DistanceMap, filled in AfterLoadGameData. RefreshOrder picks one entry at random for
    /// each order, so it needs at least one entry.
    /// </summary>
    private List<string> mLocationList = new List<string>();

    public EscortAgencyUserData mUserData;
    public EscortAgencyGameData mGameData;

    /// <summary>
    /// Sum of all EventTable weights. It is the exclusive upper bound of the roll in
    /// CheckOrderEvent.
    /// </summary>
    private int mEscortEventTotalWeight;

    /// <summary>
    /// Registers this instance with BuildingModel under the EscortAgency type and subscribes to day
    /// change, the per-frame update and research completion. The handlers read mUserData, so
    /// LoadUserData is expected to run before those events fire.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "EscortAgency";

        var buildMgr = SingletonMonoBehaviour<BuildingModel>.Instance;
        buildMgr.AddModel((int)BuildingType.EscortAgency, SingletonMonoBehaviour<EscortAgencyModel>.Instance);

        EventDispatcher.AddListener<int>(EventString.Time_OnDayChanged, OnDayChanged);
        EventDispatcher.AddListener(EventString.GameUpdate, GameUpdate);
        EventDispatcher.AddListener<string>("Tech.OnResearchFinish", OnResearchFinish);
    }

    void IModel.LoadGameData()
    {
        var manager = SingletonMonoBehaviour<GlobalManager>.Instance;
        if (!manager.TryGetGameData(GameDataType.EscortAgency, out mGameData))
        {
            // Only logs the failure. AfterLoadGameData then skips its setup because mGameData is
            // checked for null there.
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo() {}

    void IModel.AfterLoadGameData()
    {
        // Without game data, the location list stays empty and the total weight stays 0.
        if (mGameData != null)
        {
            //基于 mGameData.DistanceMap 初始化 location 部分数据
            foreach (var pair in mGameData.DistanceMap)
            {
                mLocationList.Add(pair.Key);
            }
            // 权重和
            mEscortEventTotalWeight = 0;
            foreach (var item in mGameData.EventTable)
            {
                mEscortEventTotalWeight += item.Weight;
            }
        }
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path means a new game with empty user data. A failed load also falls back to
        // empty data.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<EscortAgencyUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new EscortAgencyUserData();
            }
        }
        else
        {
            mUserData = new EscortAgencyUserData();
        }

        // Converts the older map keyed by building into the single Data field. The map is then set
        // to null, so this step does not run again on the next load.
        if (mUserData.EscortAgencyDataMap != null)
        {
            foreach (var pair in mUserData.EscortAgencyDataMap)
            {
                // Only the first enumerated entry is kept. Any further entries are discarded.
                mUserData.Data = pair.Value;
                break;
            }

            mUserData.EscortAgencyDataMap = null;
        }

        // TryAutoStartOrder and OnDiscipleQuitSchool use this map without a null check, so it must
        // exist after loading.
        if (mUserData.PermanentCharacterMap == null)
        {
            mUserData.PermanentCharacterMap = new Dictionary<int, bool>();
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData() { }

    void IModel.SaveMod(ulong modID) { }
    int IModel.GetModFileCount(ModInfo modInfo) => 0;
    void IModel.LoadModGameData(ModInfo modInfo) { }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /* 新一天开始时 */
    public void OnDayChanged(int elapsedDays)
    {
        // Counts the manpower units whose fee could not be paid today.
        int arrears = 0; // 支付不起护卫费的人数
        if (mUserData.Data != null)
        {
            // 天数计时
            mUserData.Data.ElapsedDays++;
            // 刷新订单
            if (mUserData.Data.ElapsedDays >= mGameData.RefreshOrderDays)
            {
                // The counter restarts at 0. With RefreshOrderDays = 3, orders refresh on every
                // third day change.
                mUserData.Data.ElapsedDays = 0;
                RefreshOrder();

                // 如果护卫机构已经解锁，且刷新订单时护卫机构处于打开状态
                if (SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.EscortAgency))
                {
                    // 上方提示刷新订单
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1926"));
                }
            }

            // 调度中人力数
            int manPower = mUserData.Data.FreeManPower;
            // Fees are due for all manpower, whether idle (FreeManPower) or tied up in started
            // orders.
            foreach (var pair in mUserData.Data.StartedOrderMap)
            {
                OrderData orderData = pair.Value;
                manPower += orderData.ManPower;
            }
            // 应发维护费
            int maintenanceCost = manPower * mGameData.MaintenanceCost;
            // 拥有银两数
            int finance  = SingletonMonoBehaviour<ItemModel>.Instance.GetMoney();

            // 如果银两数大于等于应发，则直接扣除维护费
            if (finance >= maintenanceCost)
            {
                // Example: 8 manpower at a MaintenanceCost of 10 costs 80. With 100 silver, 80 is
                // deducted and 20 remains.
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-maintenanceCost);
            }
            // 否则，优先补偿闲暇护卫费用，不够时再支付调度中护卫费用
            else
            {
                // 调度中根据付不起护卫费判断需要辞退的人数（向上取整）
                int tmp = Mathf.CeilToInt((float)(maintenanceCost - finance) / mGameData.MaintenanceCost);
                // 支付调度中的维护费
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-(manPower - tmp) * mGameData.MaintenanceCost);
                // The unpaid units only feed the prestige penalty. FreeManPower and the started
                // orders are left as they are.
                arrears += tmp;
            }
        }

        // Stays 0 when there is no agency or when the full fee was paid.
        if (arrears > 0)
        {
            // 拖欠的维护费惩罚名望值
            int prestigePenalty = arrears * mGameData.ArrearsLostPrestige;

            SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(-prestigePenalty);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText(ConstText.EscortArrears), prestigePenalty.ToString());
        }

    }

    /* 游戏更新 */
    public void GameUpdate()
    {
        // Does nothing until AddBuilding or GetEscortAgencyData has created the agency record.
        if (mUserData.Data != null)
            UpdateStartedOrders();
    }

    /// <summary>
    /// Weighted pick from EventTable, stored on the order together with its effect. StartOrder
    /// calls it once, when the order begins.
    /// </summary>
    private void CheckOrderEvent(OrderData orderData)
    {
        // Example with weights 50, 30 and 20: a roll of 65 is not below 50 and drops to 15. Since
        // 15 is below 30, index 1 is chosen.
        int roll = UnityEngine.Random.Range(0, mEscortEventTotalWeight);

        // If no entry matches, for example when all weights are 0, the order keeps its existing
        // EventIndex and change fields.
        for (int i = 0; i < mGameData.EventTable.Length; i++)
        {
            var item = mGameData.EventTable[i];
            if (roll < item.Weight)
            {
                // UpdateStartedOrders later uses this index to find the event's description text.
                orderData.EventIndex = i;
                
                switch (item.EffectType)
                {
                    case EscortEventEffectType.Distance:
                        // Extra distance added to ObjectDistance at completion. Example: 1000 *
                        // 0.2 + 50 = 250, so the order finishes at 1250.
                        orderData.ChangedDistance = (int)(orderData.ObjectDistance * item.EffectRatio + item.EffectAmount);
                        break;
                    
                    case EscortEventEffectType.CargoValue:
                        // Added to Value when the reward is computed. A negative result also
                        // triggers the cargo-loss branch at completion.
                        orderData.ChangedValue = (int)(orderData.Value * item.EffectRatio + item.EffectAmount);
                        break;
                    
                    case EscortEventEffectType.Prestige:
                        // A flat prestige amount that becomes the starting point for the order's
                        // prestige change.
                        orderData.ChangedPrestige = (int)item.EffectAmount;
                        break;
                }

                break;
            }
                
            roll -= item.Weight;
        }
    }

    /* 护卫工作 */
    public void UpdateStartedOrders()
    {
        // Finished order keys are collected here and removed after the loop, because removing from
        // a Dictionary while enumerating it throws InvalidOperationException.
        using (ListPool<int>.Block(out var finishedOrders))
        {
            foreach (var iter in mUserData.Data.StartedOrderMap)
            {
                OrderData orderData = iter.Value;
                // Game time builds up per order, and distance advances only once at least 1 unit
                // has built up.
                orderData.ElapsedTime += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;

                if (orderData.ElapsedTime >= 1f)
                {
                    // Travel days so far, rounded to one decimal place. Example: distance 7200 at
                    // speed 2 gives 7200 / 2 / 1440 = 2.5.
                    float oldDays = (float)Math.Round(orderData.CurrentDistance / orderData.Speed / 1440, 1, MidpointRounding.AwayFromZero);
                    // Moves by speed times the whole amount built up, for example 2 * 1.3 = 2.6.
                    // ElapsedTime then restarts from 0.
                    orderData.CurrentDistance += orderData.Speed * orderData.ElapsedTime;
                    orderData.ElapsedTime = 0;

                    // 与上次保存时的天数相比有更新才做Broadcast
                    float currentDays = (float)Math.Round(orderData.CurrentDistance / orderData.Speed / 1440, 1, MidpointRounding.AwayFromZero);
                    // The UI is notified only when the rounded day value changes, not on every
                    // step.
                    if (currentDays != oldDays)
                    {
                        EventDispatcher.Broadcast(EventString.EscortAgency_UpdateSpentTime, iter.Key);
                    }

                    // 护卫任务完成
                    if (orderData.CurrentDistance >= orderData.ObjectDistance + orderData.ChangedDistance)
                    {
                        string eventStr = string.Empty;

                        // 名望变化提示
                        string prestigeStr;
                        // 银两变化提示
                        string moneyStr;

                        // 护卫时依据目标等级获取的护卫特性信息
                        OrderInfo orderInfo = GetOrderInfo(orderData.Level);

                        // 解除日程
                        SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(orderData.ChrID);

                        // 护卫目标奖励白银比例受科技影响
                        float rewardRatio = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("escort_rewardratio");
                        int moneyReward = (int)((orderData.Value + orderData.ChangedValue) * rewardRatio + mGameData.UnitDistanceCost * orderData.ObjectDistance);
                        
                        // 名望
                        int prestigeChange = orderData.ChangedPrestige;
                        // 如果裹挟财货减少
                        if (orderData.ChangedValue < 0)
                        {
                            moneyReward += orderData.ChangedValue;
                            // Lost cargo replaces the level's GainPrestige with a LostPrestige
                            // penalty on top of the event's prestige change.
                            prestigeChange -= orderInfo.LostPrestige;
                        }
                        else
                        {
                            // 工作完成名望变化
                            prestigeChange += orderInfo.GainPrestige;
                        }
                        
                        // 名望奖励（负数即扣除）
                        SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(prestigeChange);
                        // 白银奖励（负数即扣除）
                        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(moneyReward);

                        // 累计护卫所得
                        mUserData.Data.TotalMoney += moneyReward;
                        // 结束护卫释放人力
                        mUserData.Data.FreeManPower += orderData.ManPower;

                        // Removed after the loop; see the note on the finishedOrders list.
                        finishedOrders.Add(iter.Key);

                        // 护卫消耗食物,消耗量等于整数化工作时间
                        var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(orderData.ChrID);
                        if (chrData != null)
                        {
                            // Integer division: a maximum stamina of 47 costs 47 / 4 = 11. A
                            // maximum hunger of 47 costs ceil(37.6) = 38.
                            int costStamina = chrData.GetMaxValue(CharacterPropertyType.Stamina);
                            // 每次消耗资质上限的25%
                            chrData.ChangeStatRawValue(CharacterPropertyType.Stamina, -(costStamina / 4));
                            
                            // 消耗饱食度为资质上限的80%
                            var costHunger = chrData.GetMaxValue(CharacterPropertyType.Hunger);
                            chrData.ChangeStatRawValue(CharacterPropertyType.Hunger, -Mathf.CeilToInt(costHunger * 0.8f));

                            // 消耗的食物数量
                            int costFoodAmount = Mathf.CeilToInt(currentDays); 
                            // cache food
                            using (ListPool<ItemData>.Block(out var foodCache))
                            {
                                // Takes foods in the order ChooseFoods lists them. Example: 3
                                // needed, a first stack of 2 is used up and 1 is still needed,
                                // then 1 is taken from the next stack. If the foods run out, the
                                // rest of the need is dropped.
                                chrData.ChooseFoods(InventoryType.Vault, foodCache);
                                foreach(var food in foodCache)
                                {
                                    // 剩余食物数量小于需求数量时全部使用
                                    if (food.Amount < costFoodAmount)
                                    {
                                        costFoodAmount -= food.Amount;
                                        chrData.UseItem(food, food.Amount, false, false, false, true);
                                    }
                                    // 剩余的食物足够，除尽即结束，否则用掉剩余部分后还需要更多的话切到下一种食物
                                    else
                                    {
                                        chrData.UseItem(food, costFoodAmount, false, false, false, true);
                                        break;
                                    }
                                }
                            }
                        }
                        // An empty name is used if the character no longer exists, so the record
                        // can still be formatted.
                        string chrName = chrData != null ? chrData.GetName() : string.Empty;

                        string locName = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(orderData.LocationID).GetName();

                        // 事件
                        var escortEventInfo = mGameData.EventTable[orderData.EventIndex];
                        // 有些事件不显示特殊影响
                        if (escortEventInfo.TriggeredDescID != null)
                            eventStr = Singleton<LocalizationManager>.Instance.GetText(escortEventInfo.TriggeredDescID);

                        // A negative reward selects the loss text and shows the amount as a
                        // positive number.
                        if (moneyReward >= 0)
                        {
                            // 自幼习武的护卫带回了价值银两A的财物
                            moneyStr = Singleton<LocalizationManager>.Instance.FormatTextID("40265", SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(moneyReward));
                        }
                        else
                        {
                            // 自幼习武的护卫在护送目标的途中不幸身亡，其携带的价值银两A的财物也丧失了。
                            moneyStr = Singleton<LocalizationManager>.Instance.FormatTextID("40266", SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(-moneyReward));
                        }

                        // Same pattern for prestige: negative changes are shown as a positive
                        // amount in the loss text.
                        if (prestigeChange >= 0)
                        {
                            prestigeStr = Singleton<LocalizationManager>.Instance.FormatTextID("40267", prestigeChange.ToString());
                        }
                        else
                        {
                            prestigeStr = Singleton<LocalizationManager>.Instance.FormatTextID("40268", (-prestigeChange).ToString());
                        }

                        string str = Singleton<LocalizationManager>.Instance.FormatTextID(
                                ConstText.EscortResult,
                                chrName,
                                locName,
                                eventStr,
                                moneyStr,
                                prestigeStr
                        );
                        // 护卫任务完成
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, str);

                        // 工作完成提示
                        var setting = GlobalUserSettingManager.Setting;
                        // The popup appears only when the player's prompt setting for this
                        // building is on. The record is written either way.
                        if (setting.IsPromptOn(PromptType.EscortAgency))
                        {
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                            {
                                Content = str,
                                Buttons = PromptButton.Yes,
                                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                            });
                        }
                        
                        EventDispatcher.Broadcast(EventString.Building_UpdateBuildingItem, mUserData.Data.ID);
                    }
                }


            }
            
            // Removal and the list refresh happen once, after all orders have been processed.
            if (finishedOrders.Count > 0)
            {
                foreach (var key in finishedOrders)
                {
                    mUserData.Data.StartedOrderMap.Remove(key);
                }
                // 刷新已进行中的护卫任务列表（任务完成后）
                EventDispatcher.Broadcast(EventString.EscortAgency_UpdateOrderList, false);
            }
        }
    }

    /* 刷新订单 */
    public void RefreshOrder()
    {
        // 可选订单Map先清空
        mUserData.Data.SelectableOrderMap.Clear();

        // 生成订单
        // 生成根据科技进度
        int escortLevel = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("escort_level");
        // The tech value is truncated to an int and used as a row index. Each row holds per-level
        // probabilities, with column j meaning order Level j + 1.
        var levelProbability = mGameData.OrderLevelProbability[escortLevel];

        float roll;
        for (int i = 0; i < mGameData.RefreshOrderCount; i++)
        {
            // One roll per order. The inner loop subtracts each probability until the roll fits.
            roll = UnityEngine.Random.value;
            for (int j = 0; j < levelProbability.Length; j++) // 第A级护卫目标，生成为随机等级Level
            {
                // Example with the row [0.6, 0.3, 0.1]: 0.75 is above 0.6 and drops to 0.15, which
                // is at most 0.3, so Level 2 is chosen. If the row sums to less than 1 and the
                // roll is higher, no order is made on that pass.
                if (roll <= levelProbability[j])
                {
                    // 等级对应订单的信息
                    var tmpOrderInfo = mGameData.OrderInfoTable[j];

                    // 目标的地理位置和行程
                    int randomIndex = UnityEngine.Random.Range(0, mLocationList.Count);

                    // 生成的订单，“未分配护卫，未开始”
                    OrderData tmpOrderData = new OrderData
                    {
                        ID = mUserData.Data.NextOrderID++,
                        Level = j + 1,
                        ChrID = -1,
                        Value = UnityEngine.Random.Range(tmpOrderInfo.ValueInterval[0], tmpOrderInfo.ValueInterval[1] + 1),
                        LocationID = mLocationList[randomIndex],
                        ObjectDistance = mGameData.DistanceMap[mLocationList[randomIndex]],
                        CurrentDistance = 0,
                        // 护卫速度将受科技影响
                        Speed = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("escort_speed"),
                    };
                    // Copied from the level's OrderInfo, and later deducted from FreeManPower by
                    // StartOrder.
                    tmpOrderData.ManPower = tmpOrderInfo.ManPower;

                    mUserData.Data.SelectableOrderMap[tmpOrderData.ID] = tmpOrderData;
                    break;
                }
                else
                {
                    roll -= levelProbability[j];
                    continue;
                }
            }

        }

        // 刷新可接护卫任务列表
        EventDispatcher.Broadcast(EventString.EscortAgency_UpdateOrderList, false);
    }

    /* 科研标签监听 */
    private void OnResearchFinish(string infoID)
    {
        // Reacts only to research IDs listed in RelateResearchList.
        if (mGameData.RelateResearchList.Contains(infoID))
        {
            if (mUserData.Data != null)
            {
                // 现存护卫目标速度也受到影响
                foreach (var iter in mUserData.Data.SelectableOrderMap)
                {
                    // Only selectable orders take the new speed. Started orders keep the speed
                    // they had when they began.
                    iter.Value.Speed = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("escort_speed");
                }
                // 刷新可接护卫任务列表
                EventDispatcher.Broadcast(EventString.EscortAgency_UpdateOrderList, false);
            }
        }
    }

    /* 指派弟子接收护卫任务 */
    public bool AddChrSchedule(int orderID, int chrID)
    {
        // 判断该订单是否已被取消
        if (mUserData.Data.SelectableOrderMap.TryGetValue(orderID, out OrderData orderData))
        {
            // Returns true only when the order has started. Every other outcome shows a float text
            // and returns false.
            var chrData = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            // 不可工作判断
            if (!Workable(chrData, true))
            {
                return false;
            }

            // Order levels start at 1 and the table index at 0.
            var orderInfo = mGameData.OrderInfoTable[orderData.Level - 1];
            // 弟子等级没有达到要求
            if (chrData.GetRank() < orderInfo.RequiredRank)
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EscortNotMatchRank);
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
            }
            else
            {
                // 剩余可用人力大于等于派遣所需
                if (mUserData.Data.FreeManPower >= orderData.ManPower)
                {
                    StartOrder(chrID, orderData);
                    string text1 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EscortStart, chrData.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text1);

                    return true;
                }
                else
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EscortLackManPower);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                }
            }
            
        }
        else // 所选订单已被取消
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EscortOrderCancel);
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
        }

        return false;
    }

    /// <summary>
    /// The order of steps matters: manpower is reserved, the order moves from the selectable map to
    /// the started map, and the event is rolled before travel begins, so ChangedDistance is fixed
    /// for the whole trip.
    /// </summary>
    private void StartOrder(int chrId, OrderData orderData)
    {
        // 剩余可用人力
        mUserData.Data.FreeManPower -= orderData.ManPower;

        // 订单移出可选订单列表
        mUserData.Data.SelectableOrderMap.Remove(orderData.ID);

        // 护卫订单
        mUserData.Data.StartedOrderMap[orderData.ID] = orderData;

        // 计算单次护卫工作事件的影响判定
        CheckOrderEvent(orderData);

        // 完善订单Data中的信息
        orderData.ChrID = chrId;

        // 计划调度
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrId);
        // The character is first removed from any other schedule, then scheduled as an escort for
        // this building.
        SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrId, (int)DispatchType.Escort, mUserData.Data.ID);
        EventDispatcher.Broadcast(EventString.Building_UpdateBuildingItem, mUserData.Data.ID);

        // 刷新已进行中的护卫任务列表
        EventDispatcher.Broadcast(EventString.EscortAgency_UpdateOrderList, false);
    }
    
    /// <summary>
    /// Fails when current stamina or current hunger is below its threshold from CharacterModel.
    /// With showMsg set, it also shows the matching float text.
    /// </summary>
    private bool Workable(Character character, bool showMsg)
    {
        // 弟子状态，jing气神小于阈值
        int stamina = character.GetCurrentValue(CharacterPropertyType.Stamina);
        int constStamina = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("StaminaLackThreshold");
        if (stamina < constStamina)
        {
            if (showMsg)
            {
                // 因体力不足提示
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1920", character.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
            }

            return false;
        }

        // 弟子状态，饥饿度大于阈值
        int currentHunger = character.GetCurrentValue(CharacterPropertyType.Hunger);
        int constHunger = SingletonMonoBehaviour<CharacterModel>.Instance.GetConstantValue("HungerLackThreshold");
        if (currentHunger < constHunger)
        {
            if (showMsg)
            {
                // 因饥饿度不足提示
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1921", character.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// 尝试自动分配护卫任务
    /// </summary>
    /// <param name="character">工作弟子</param>
    /// <returns>是否成功自动分配</returns>
    public bool TryAutoStartOrder(Character character, WorkData workData)
    {
        // Automatic dispatch needs the player's AutoStartOrder switch, an existing order map and
        // the character marked in PermanentCharacterMap. No messages are shown on failure.
        if (!mUserData.AutoStartOrder || mUserData.Data?.SelectableOrderMap == null)
        {
            return false;
        }
        else if (!mUserData.PermanentCharacterMap.ContainsKey(character.ID))
        {
            return false;
        }

        // 不具备工作条件
        if (!Workable(character, false))
        {
            return false;
        }
        
        OrderData matchedOrderData = null;
        // Takes the first order in enumeration order that fits both the free manpower and the
        // character's rank. Orders that do not fit are skipped.
        foreach (var iter in mUserData.Data.SelectableOrderMap)
        {
            // 剩余可用人力不足
            if (mUserData.Data.FreeManPower < iter.Value.ManPower)
            {
                continue;
            }

            var orderInfo = mGameData.OrderInfoTable[iter.Value.Level - 1];
            // 弟子等级没有达到要求
            if (character.GetRank() < orderInfo.RequiredRank)
            {
                continue;
            }

            matchedOrderData = iter.Value;
            break;
        }
    
        if (matchedOrderData != null)
        {
            StartOrder(character.ID, matchedOrderData);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Creates the single agency record only once. A later call with another building ID keeps the
    /// existing record and does not refresh orders.
    /// </summary>
    public void AddBuilding(int buildingID)
    {
        if (mUserData.Data == null)
        {
            mUserData.Data = new EscortAgencyData()
            {
                ID = buildingID,
                FreeManPower = mGameData.BaseManPower,
                NextOrderID = 0,
                SelectableOrderMap = new Dictionary<int, OrderData>(),
                StartedOrderMap = new Dictionary<int, OrderData>(),
            };

            // Fills the selectable orders right away, so a new agency does not wait for the next
            // refresh day.
            RefreshOrder();
        }
    }

    /// <summary>
    /// Creates the record on demand like AddBuilding, but without RefreshOrder. A record made here
    /// has no selectable orders until the next refresh.
    /// </summary>
    public EscortAgencyData GetEscortAgencyData(int buildingID)
    {
        if (mUserData.Data == null)
        {
            mUserData.Data = new EscortAgencyData()
            {
                ID = buildingID,
                FreeManPower = mGameData.BaseManPower,
                NextOrderID = 0,
                SelectableOrderMap = new Dictionary<int, OrderData>(),
                StartedOrderMap = new Dictionary<int, OrderData>(),
            };
        }

        return mUserData.Data;
    }

    public EscortEvent GetEscortEvent(int index)
    {
        return mGameData.EventTable[index];
    }

    public OrderInfo GetOrderInfo(int level)
    {
        // level starts at 1, as set in RefreshOrder. Level 1 maps to index 0.
        return mGameData.OrderInfoTable[level - 1];
    }

    /// <summary>
    /// Clears only the selectable orders. Started orders, manpower and the record itself are kept.
    /// </summary>
    public void OnBuildingDestroyed(int buildingID)
    {
        // 清空可选订单
        mUserData.Data.SelectableOrderMap.Clear();
    }

    public void UnScheduleChr(int chrID)
    {
        // 没有多方调配问题
    }

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        var data = mUserData.Data;
        if (data == null) return;

        // Orders held by a departing disciple are dropped without a reward; their ManPower is
        // returned to FreeManPower.
        using (ListPool<int>.Block(out var watingRemove))
        {
            foreach (var item in data.StartedOrderMap)
            {
                if (item.Value.ChrID == chrID)
                {
                    watingRemove.Add(item.Key);
                }
            }
            foreach (var item in watingRemove)
            {
                data.FreeManPower += data.StartedOrderMap[item].ManPower;
                data.StartedOrderMap.Remove(item);
            }
        }

        mUserData.PermanentCharacterMap.Remove(chrID);
    }

    /// <summary>
    /// Counts started orders, each of which occupies one character. Returns 0 when no agency record
    /// exists.
    /// </summary>
    int IBuildingModel.GetChrCount(int buildingID) => mUserData.Data?.StartedOrderMap.Count ?? 0;

    public string GetDispatchName(int buildingID, int chrID)
    {
        // The name comes from the character's work data in SchoolModel, not from this model's
        // orders.
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        var dispatchName = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
        return dispatchName;
    }

    /* 是否是正在护卫的弟子 */
    public bool IsCharacterWorking(int chrID)
    {
        if (mUserData.Data == null)
        {
            return false;
        }
        
        // Linear scan over the started orders, since they are keyed by order ID rather than
        // character ID.
        foreach (var iter in mUserData.Data.StartedOrderMap)
        {
            if (iter.Value.ChrID == chrID)
            {
                return true;
            }
        }

        return false;
    }
}

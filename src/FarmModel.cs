/*
 * Simulates a farm building whose fields hold crops that move through waiting-for-seed, seeding,
 * growing, stop-growing and ripe states, with characters dispatched to fields to do the manual
 * steps. The "GameUpdate" listener gathers game time, and each time the total reaches 1 it rescans
 * every field to refresh counters and growth. It then walks the dispatched-character map to
 * advance each assigned worker's job. Day changes pause or resume growth by season, and lucky
 * events can ripen growing crops at once. Per-save state lives in mUserData.Data, a field list
 * plus a character-to-field-index map kept in step with each crop's ChrID, while crop definitions
 * come from global game data or per-mod tables keyed by the pair (ModID, crop type). InitModel
 * must run before LoadUserData, because it creates LackSeedMap, which loading clears.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Custom.Distribution;
using Custom;

/// <summary>
/// Registered with BuildingModel under key 0 in InitModel and reached by the other paths here
/// through FarmModel.Instance.
/// </summary>
public class FarmModel : ModelBase<FarmModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    public FarmUserData mUserData;
    public FarmGameData mGameData;
    /// <summary>
    /// Game time gathered since the last full update. It is also the amount passed to growth and
    /// work progress during that update, so it is reset only after the update has used it.
    /// </summary>
    private float mElapsedTime = 0f;
    /// <summary>
    /// Crop tables for each mod ID other than 0. AddCropInfo and CopyCropInfo create entries on
    /// demand, LoadModGameData and AddModGameData replace them, and UnloadModGameData removes them.
    /// </summary>
    public Dictionary<ulong, FarmModGameData> ModGameDataMap;
    /// <summary>
    /// Seed ID mapped to the number of waiting fields that found none of that seed in the vault
    /// during the last full update. It is rebuilt from empty on every update.
    /// </summary>
    private Dictionary<string, int> LackSeedMap;

    /// <summary>
    /// Crops from the last update that need a worker or have work ready: growing with an unresolved
    /// event, waiting to seed with seed in stock, or in any state other than growing, stop-growing
    /// and waiting to seed.
    /// </summary>
    public int PendingCount { get; private set; }
    /// <summary>
    /// Crops found paused by season during the last update.
    /// </summary>
    public int StopGrowingCount { get; private set; }

    /// <summary>
    /// Runs every frame, but the field scan and work steps are gated by the elapsed-time check. The
    /// lucky-event check below runs on every frame.
    /// </summary>
    private void GameUpdate()
    {
        if (mUserData.Data == null)
        {
            return;
        }

        // For example, frames adding 0.4, 0.4 and 0.4 reach 1.2 on the third frame, so growth and
        // work in that update both use 1.2.
        mElapsedTime += TimeModel.Instance.DeltaGameTime;

        if (mElapsedTime >= 1)
        {
            PendingCount = 0;
            StopGrowingCount = 0;
            // The counters are rebuilt on every update, so readers see totals from the latest scan
            // only.
            LackSeedMap.Clear();

            for (int i = 0; i < mUserData.Data.FieldDataList.Count; i++)
            {
                FieldData fieldData = mUserData.Data.FieldDataList[i];

                if (fieldData.Crop != null)
                {
                    // Clearing every crop's ChrID here, then setting it again from
                    // DispatchedChrMap below, makes the map decide which character works which
                    // field on each update.
                    fieldData.Crop.ChrID = -1;

                    if (fieldData.Crop.Status == (int)CropState.StopGrowing)
                    {
                        StopGrowingCount++;
                    }
                    // 生长中更新减作农时
                    else if (fieldData.Crop.Status == (int)CropState.Growing)
                    {
                        // 若生长过程中存在未处理完的随机事件 则请求处理
                        if (fieldData.Crop.EventType != -1)
                        {
                            // A growing crop with a pending event needs a worker before it can
                            // grow further, so it counts as pending and its growth does not
                            // advance.
                            ++PendingCount;
                        }
                        else
                        {
                            // Growing with no event, so growth and the random-event roll are
                            // handled without a worker.
                            UpdateCropGrowth(fieldData);
                        }
                    }
                    else if (fieldData.Crop.Status == (int)CropState.WaitSeeding)
                    {
                        // Waiting crops are counted as pending only if their seed is in the vault,
                        // compared against 0 with CompareType.Greater.
                        CropInfo cropInfo = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

                        // 没找到该作物信息 则标记为缺少种子
                        if (cropInfo == null)
                        {
                            // A crop whose definition is gone is flagged as lacking seed but does
                            // not add to LackSeedMap, because there is no seed ID to count.
                            fieldData.Crop.SetLackSeed(fieldData.ID, true);
                        }
                        else
                        {
                            // 如果是“空闲”状态 则需要判断种子数量是否足够
                            if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(cropInfo.SeedID, true, 0, CompareType.Greater))
                            {
                                ++PendingCount;
                                fieldData.Crop.SetLackSeed(fieldData.ID, false);
                            }
                            else
                            {
                                // TryGetValue leaves count at 0 for an absent seed ID, so the
                                // first waiting field records 1 and a second field with the same
                                // seed records 2.
                                LackSeedMap.TryGetValue(cropInfo.SeedID, out int count);
                                LackSeedMap[cropInfo.SeedID] = count + 1;
                                fieldData.Crop.SetLackSeed(fieldData.ID, true);
                            }
                        }
                    } 
                    else
                    {
                        // Seeding, Riped or any other state that is not paused counts as pending
                        // work.
                        ++PendingCount;
                    }
                }
            }

            // The keys are copied into a pooled list because the loop removes entries from
            // DispatchedChrMap, and removing while enumerating the dictionary would throw. The
            // using block hands the list back to the pool.
            using (ListPool<int>.Block(out List<int> chrIDList))
            {
                foreach (KeyValuePair<int, int> kvp in mUserData.Data.DispatchedChrMap)
                {
                    chrIDList.Add(kvp.Key);
                }

                for (int i = 0; i < chrIDList.Count; i++)
                {
                    int chrID = chrIDList[i];

                    WorkData workData = SchoolModel.Instance.GetWorkData(chrID);

                    // A character with no work data is dropped from the map.
                    if (workData == null)
                    {
                        mUserData.Data.DispatchedChrMap.Remove(chrID);
                        continue;
                    }
                    // A character whose dispatch is not Cultivate stays in the map but gets no
                    // farm work on this update.
                    if (workData.Dispatch != DispatchType.Cultivate)
                    {
                        continue;
                    }

                    // The stored value is used directly as an index into FieldDataList.
                    int fieldIdx = mUserData.Data.DispatchedChrMap[chrID];
                    FieldData fieldData = mUserData.Data.FieldDataList[fieldIdx];

                    // The field was emptied after dispatch, so the stale entry is dropped.
                    if (fieldData.Crop == null)
                    {
                        mUserData.Data.DispatchedChrMap.Remove(chrID);
                        continue;
                    }
                    // Set before the state handlers run, because UpdateGrowingEvent and
                    // ProcessNotGrowingCrop read the worker from Crop.ChrID.
                    fieldData.Crop.ChrID = chrID;
                    // 生长状态处理
                    if (fieldData.Crop.Status == (int)CropState.Growing)
                    {
                        // An event is pending, so this worker advances it.
                        if (fieldData.Crop.EventType >= 0)
                        {
                            UpdateGrowingEvent(fieldData);
                        }
                        else
                        {
                            // Growing with no event leaves nothing for the worker. The map entry
                            // and ChrID are cleared before TryWork so the character counts as
                            // free, and TryWork only considers fields whose ChrID is -1.
                            mUserData.Data.DispatchedChrMap.Remove(chrID);
                            fieldData.Crop.ChrID = -1;
                            EventDispatcher.Broadcast<int, int>("Farm.UpdateChrItem", mUserData.Data.ID, chrID);
                            fieldData.Crop.WorkProgress[fieldData.Crop.Status] = 0;
                            fieldData.Crop.EventType = -1;

                            // The interval is spread by plus or minus ten percent and rounded up.
                            // For example, a RandomEventInterval of 60 gives 54 to 66 minutes
                            // until the next roll.
                            var interval = Mathf.CeilToInt(mGameData.RandomEventInterval * UnityEngine.Random.Range(0.9f, 1.1f));
                            fieldData.Crop.NextRandomEventCheckTime = TimeModel.Instance.TotalMinutes + interval;

                            // When no field has work, the character leaves the farm entirely and
                            // listeners are told about the changed dispatch.
                            if (!TryWork(chrID))
                            {
                                UnScheduleChr(mUserData.Data.ID, chrID);
                                EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
                            }
                        }
                    }
                    // 非生长状态处理
                    else if (fieldData.Crop.Status == (int)CropState.WaitSeeding || fieldData.Crop.Status == (int)CropState.Seeding || fieldData.Crop.Status == (int)CropState.Riped)
                    {
                        // States that need manual work go through the threshold-based state
                        // machine.
                        ProcessNotGrowingCrop(fieldData);
                    }
                }
            }

            // Reset after both loops, so growth and work progress used the full accumulated time.
            mElapsedTime = 0;
        }

        // When NextLuckyEventTime is reached it is pushed forward whether or not the event fires,
        // so there is at most one roll per LuckyEventInterval.
        if(TimeModel.Instance.TotalMinutes >= mUserData.NextLuckyEventTime)
        {
            // Skipped when the season value is 3. Otherwise it fires with probability
            // LuckyEventChance; for example, 0.2 fires on one roll in five.
            if(TimeModel.Instance.mUserData.Season !=3 && UnityEngine.Random.value < mGameData.LuckyEventChance)
            {
                ProcessLuckyEvent();
            }

            mUserData.NextLuckyEventTime = mGameData.LuckyEventInterval + TimeModel.Instance.TotalMinutes;
        }
    }

    /// <summary>
    /// Used whenever a crop's definition cannot be found. The crop becomes ripe so a worker can
    /// clear it, and the ripe branch of ProcessNotGrowingCrop then removes a crop whose definition
    /// is still missing.
    /// </summary>
    private void ChangeNullCropToRiped(CropData cropData)
    {
        cropData.Status = (int)CropState.Riped;

        // 随机事件中的农作物如果不在地里了 则处理中的随机事件不会完成 取消该随机事件的进行 当成没发生
        if (cropData.EventType != -1)
        {
            cropData.EventType = -1;
        }
    }

    /// <summary>
    /// For every planted crop, compares its state with whether its definition allows growth in the
    /// current season.
    /// </summary>
    private void OnDayChanged(int elapsedDays)
    {
        if(mUserData.Data == null)
        {
            return;
        }

        for (int i = 0; i < mUserData.Data.FieldDataList.Count; i++)
        {
            FieldData fieldData = mUserData.Data.FieldDataList[i];


            if (fieldData.Crop != null)
            {
                CropInfo cropInfo = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

                if (cropInfo == null)
                {
                    // With no definition the season checks are skipped and the crop is made ripe.
                    ChangeNullCropToRiped(fieldData.Crop);
                    continue;
                }

                // 不在不可生长季节时 若为未成熟状态则转为暂停生长状态 若为生长状态则项目转为等到派工人
                var canGrow = cropInfo.CanGrowIn(TimeModel.Instance.mUserData.Season);

                // 若处于“暂停生长”状态 但进入了可生长的季节则继续进入“生长中”状态
                if (fieldData.Crop.Status == (int)CropState.StopGrowing && canGrow)
                {
                    // After this switch canGrow is still true, so the following check cannot undo
                    // it on the same day.
                    fieldData.Crop.SwitchState(fieldData.ID, CropState.Growing);
                }

                // 若处于“生长中”状态 但进入了不可生长的季节则转换到“暂停生长”状态
                if (fieldData.Crop.Status == (int)CropState.Growing && !canGrow)
                {
                    fieldData.Crop.SwitchState(fieldData.ID, CropState.StopGrowing);
                    // A worker on a crop that has just paused (for example, one handling an event)
                    // is released and offered another field.
                    int chrID = fieldData.Crop.ChrID;
                    mUserData.Data.DispatchedChrMap.Remove(chrID);
                    fieldData.Crop.ChrID = -1;

                    var chr = CharacterModel.Instance.GetChrByID(chrID);

                    if (chr != null)
                    {
                        // If no other field has work, the character is unscheduled from the farm.
                        if (!TryWork(chrID))
                        {
                            UnScheduleChr(mUserData.Data.ID, chrID);
                            EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 生长中农作物更新
    /// </summary>
    /// <param name="fieldData"></param>
    private void UpdateCropGrowth(FieldData fieldData)
    {
        // 检查是否触发随机事件
        if (fieldData.Crop.NextRandomEventCheckTime <= TimeModel.Instance.TotalMinutes)
        {
            // The integer Random.Range excludes its upper bound, so the roll is 0 to 99 and is
            // walked through the weights cumulatively. With weights 10 and 20 and a roll of 25: 25
            // is not below 10, so it drops to 15, and 15 is below 20, which picks event 1. If the
            // weights sum to less than 100, the remaining rolls pick no event.
            int randomVal = UnityEngine.Random.Range(0, 100);

            for (int i = 0; i < mGameData.RandomEventTable.Length; i++)
            {
                if (randomVal < mGameData.RandomEventTable[i].Weight)
                {
                    // Storing the event index stops growth until a dispatched worker completes it.
                    // The work counter for the current state starts again from zero.
                    fieldData.Crop.EventType = i;
                    fieldData.Crop.WorkProgress[fieldData.Crop.Status] = 0;
                    CropRandomEventInfo eventInfo = GetRandomEventInfo(i);
                    break;
                }

                randomVal -= mGameData.RandomEventTable[i].Weight;
            }

            // 若没有触发任何事件 则当做完成 重置检查时间
            if (fieldData.Crop.EventType == -1)
            {
                // No event was chosen, so only the next check time moves forward.
                var interval = Mathf.CeilToInt(mGameData.RandomEventInterval * UnityEngine.Random.Range(0.9f, 1.1f));
                fieldData.Crop.NextRandomEventCheckTime = TimeModel.Instance.TotalMinutes + interval;
            }
        }

        // 若没有需要处理的随机事件 则更新生长进度
        if (fieldData.Crop.EventType == -1)
        {
            // Example trace: mElapsedTime 1.2, grow speed 1.0 and a GrowSpeed building property of
            // 20 give 1.2 × 1.0 × 1.2 = 1.44. In rain with a RainyGrowFactor of 1.5 that becomes
            // 2.16, which is added to GrowedTime.
            float growValue = mElapsedTime * GetGrowSpeed();

            BuildingData buildingData = BuildingModel.Instance.GetBuildingDataByID(mUserData.Data.ID);

            // 获取增产百分比
            int growSpeed = buildingData.GetProperty(BuildingProperty.GrowSpeed);
            growValue = growValue * (1 + (float)growSpeed * 0.01f);

            // 判断若为雨天 则额外增加一部分
            if(TimeModel.Instance.mUserData.Weather == (int)Weather.Rainy)
            {
                growValue = growValue * mGameData.RainyGrowFactor;
            }

            fieldData.Crop.GrowedTime += growValue;
            // The definition is looked up only after growth has been added.
            CropInfo cropInfo = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

            // 没找到该作物的数据 则直接转化为成熟状态
            if(cropInfo == null)
            {
                ChangeNullCropToRiped(fieldData.Crop);
                return;
            }

            // 生长时间达到该作物的成熟时间后切换到“已成熟”状态
            if (fieldData.Crop.GrowedTime >= cropInfo.GrowTime)
            {
                // The crop ripens once the accumulated GrowedTime reaches the definition's
                // GrowTime. For example, a GrowTime of 1440 needs a total of 1440.
                fieldData.Crop.SwitchState(fieldData.ID, CropState.Riped);
            }
        }
    }

    /// <summary>
    /// 在农作物生长中发生了随机事件 需要先处理该事件
    /// </summary>
    /// <param name="fieldData"></param>
    public void UpdateGrowingEvent(FieldData fieldData)
    {
        // Called from GameUpdate after the crop's ChrID has been set from the dispatch map.
        int chrID = fieldData.Crop.ChrID;

        WorkData workData = SchoolModel.Instance.GetWorkData(fieldData.Crop.ChrID);

        if (workData.Dispatch == DispatchType.Cultivate)
        {
            // This update's elapsed time goes to the crop's UpdateWorkProgress, and the counter
            // for the current status is then read back.
            fieldData.Crop.UpdateWorkProgress(mElapsedTime);

            CropRandomEventInfo eventInfo = GetRandomEventInfo(fieldData.Crop.EventType);
            // A requirement of 1 is used when the event index is no longer in the table.
            int requiredWorkload = 1;

            if (eventInfo != null)
            {
                requiredWorkload = eventInfo.RequiredWorkLoad;
            }

            // 需要根据当前状态确定作业量进度
            workData.Progress = fieldData.Crop.WorkProgress[fieldData.Crop.Status] / requiredWorkload;

            // When the requirement is met, the worker is released and the event is cleared. The
            // next event check is scheduled, the worker is offered other fields, and the result is
            // recorded.
            if (fieldData.Crop.WorkProgress[fieldData.Crop.Status] >= requiredWorkload)
            {
                // The map entry and ChrID are cleared before TryWork so the character can be
                // placed elsewhere.
                mUserData.Data.DispatchedChrMap.Remove(chrID);
                fieldData.Crop.ChrID = -1;
                EventDispatcher.Broadcast<int, int>("Farm.UpdateChrItem", mUserData.Data.ID, chrID);
                // 需要根据当前状态确定该状态序号
                fieldData.Crop.WorkProgress[fieldData.Crop.Status] = 0;
                fieldData.Crop.EventType = -1;

                var interval = Mathf.CeilToInt(mGameData.RandomEventInterval * UnityEngine.Random.Range(0.9f, 1.1f));
                fieldData.Crop.NextRandomEventCheckTime = TimeModel.Instance.TotalMinutes + interval;

                // 完成了该项目的角色处理 若找不到可派遣项目了则解除派遣
                if (!TryWork(chrID))
                {
                    UnScheduleChr(mUserData.Data.ID, chrID);
                    EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
                }

                // 随机事件结算记录
                if(eventInfo != null)
                {
                    // The record is written only when the event definition exists, and it uses the
                    // character's Name.
                    Character chr = CharacterModel.Instance.GetChrByID(chrID);
                    string eventName = LocalizationManager.Instance.GetText(eventInfo.NameID);
                    string progressName = LocalizationManager.Instance.GetText(eventInfo.ProcessNameID);
                    string record = LocalizationManager.Instance.FormatTextID(ConstText.FarmEventFinished, chr.Name, progressName, eventName);
                    BuildingModel.Instance.AddRecord(mUserData.Data.ID, record);
                }
            }
        }
    }

    /// <summary>
    /// 处理非生长状态的农作物
    /// </summary>
    /// <param name="fieldData">指向农作物数据的引用</param>
    public void ProcessNotGrowingCrop(FieldData fieldData)
    {
        // Advances the assigned worker on a WaitSeeding, Seeding or Riped crop. GameUpdate calls
        // it after setting ChrID.
        int chrID = fieldData.Crop.ChrID;

        // Looked up before the switch, because the Seeding and Riped branches put the character's
        // name into record text.
        Character chr = CharacterModel.Instance.GetChrByID(chrID);

        WorkData workData = SchoolModel.Instance.GetWorkData(chrID);

        if (workData.Dispatch == DispatchType.Cultivate)
        {
            fieldData.Crop.UpdateWorkProgress(mElapsedTime);

            // 若达到了某状态的作业量的阈值 则转换到下一状态 并重置该状态的阈值
            if (fieldData.Crop.WorkProgress[fieldData.Crop.Status] >= mGameData.WorkThreshold[fieldData.Crop.Status])
            {
                // Reset before the state changes, so the next state's counter starts from zero.
                fieldData.Crop.WorkProgress[fieldData.Crop.Status] = 0;
                workData.Progress = 0;

                // 模拟状态转换
                switch ((CropState)fieldData.Crop.Status)
                {
                    // 若正在等待播种 则需要先判断种子数量 足够的话再切换到播种状态
                    case CropState.WaitSeeding:
                        // Waiting to seed: one seed is consumed and the crop moves to Seeding, or,
                        // without seed, it is flagged and keeps waiting. The map entry is kept
                        // either way, so the same worker stays on the field.
                        CropInfo cropInfo = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

                        // 没找到该作物的相关数据 则直接转化为成熟状态
                        if (cropInfo == null)
                        {
                            // An unknown definition makes the crop ripe, and the harvest branch
                            // then removes it.
                            ChangeNullCropToRiped(fieldData.Crop);
                            break;
                        }

                        // 种子是否存在
                        if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(cropInfo.SeedID, true, 0, CompareType.Greater))
                        {
                            ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, cropInfo.SeedID, 1, true, MsgShowType.None);
                            fieldData.Crop.SwitchState(fieldData.ID, CropState.Seeding);
                            fieldData.Crop.SetLackSeed(fieldData.ID, false);
                        }
                        else
                        {
                            fieldData.Crop.SetLackSeed(fieldData.ID, true);
                        }

                        // Clears any event and growth left from before seeding.
                        fieldData.Crop.EventType = -1;
                        fieldData.Crop.GrowedTime = 0;
                        break;
                    // 若为播种状态则开始进行生长 切换到生长状态
                    case CropState.Seeding:
                        // Seeding finished: the worker is released and growth begins.
                        CropInfo info = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

                        if (info == null)
                        {
                            ChangeNullCropToRiped(fieldData.Crop);
                            break;
                        }
                        // Released before TryWork. The field is now growing with no event, so
                        // TryWork will not pick it again.
                        mUserData.Data.DispatchedChrMap.Remove(chrID);
                        fieldData.Crop.ChrID = -1;
                        fieldData.Crop.SwitchState(fieldData.ID, CropState.Growing);
                        // Called when growth starts; the Riped branch later reads Crop.Products.
                        fieldData.Crop.InitProducts();
                        fieldData.Crop.GrowedTime = 0;
                        var seedRecord = LocalizationManager.Instance.FormatTextID(ConstText.FarmSeedFinish, chr.GetName(), info.GetName());
                        BuildingModel.Instance.AddRecord(mUserData.Data.ID, seedRecord);

                        // This branch sends no dispatch broadcast of its own; the one at the end
                        // of the method covers every call.
                        if (!TryWork(chrID))
                        {
                            UnScheduleChr(mUserData.Data.ID, chrID);
                        }
                        break;
                    // 若成熟了则可以收获 根据作物的基础产量计算实际产量 有概率掉落种子 转换到空闲状态并重新派工
                    case CropState.Riped:
                        // Ripe: products are harvested, then the field goes back to waiting for
                        // seed with the same crop type.
                        CropInfo harvestInfo = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);
                        // 有初始产物的农作物 收获相应配置的物品数量 若初始产物有多个 则进行多次收获
                        if (harvestInfo != null)
                        {
                            if (fieldData.Crop.Products != null && fieldData.Crop.Products.Count > 0)
                            {
                                // 获取实际产量加成系数
                                DispatchInfo dispatchInfo = CharacterModel.Instance.GetDispatchInfo((int)workData.Dispatch);
                                var knows = chr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge);
                                int ratioIndex = knows / 25;

                                foreach (KeyValuePair<string, int> kvp in fieldData.Crop.Products)
                                {
                                    // A product whose item ID has no ItemInfo is skipped and added
                                    // nowhere.
                                    if (ItemModel.Instance.TryGetItemInfo(kvp.Key, out ItemInfo itemInfo))
                                    {
                                        var count = Util.Round(kvp.Value * mGameData.HarvestRatio[ratioIndex]);
                                        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, kvp.Key, count, 0, MsgShowType.None);
                                        var record = LocalizationManager.Instance.FormatTextID(ConstText.FarmCropHarvest, chr.GetName(), count.ToString(), itemInfo.GetText("Name"));
                                        BuildingModel.Instance.AddRecord(mUserData.Data.ID, record);
                                    }
                                }
                            }

                            // 概率掉落种子
                            if (UnityEngine.Random.value < 0.3f)
                            {
                                if (ItemModel.Instance.TryGetItemInfo(harvestInfo.SeedID, out var seedInfo))
                                {
                                    ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, harvestInfo.SeedID, 1, 0, MsgShowType.None);
                                    var record = LocalizationManager.Instance.FormatTextID(ConstText.FarmCropHarvest, chr.GetName(), "1", seedInfo.GetText("Name"));
                                    BuildingModel.Instance.AddRecord(mUserData.Data.ID, record);
                                }
                            }

                            // The crop stays planted and restarts the cycle, and all five
                            // WorkProgress slots are zeroed.
                            fieldData.Crop.ChrID = -1;
                            fieldData.Crop.SwitchState(fieldData.ID, CropState.WaitSeeding);
                            fieldData.Crop.EventType = -1;
                            fieldData.Crop.GrowedTime = 0;
                            fieldData.Crop.Products.Clear();

                            for (int i = 0; i < 5; ++i)
                            {
                                fieldData.Crop.WorkProgress[i] = 0;
                            }
                        }
                        else
                        {
                            // With no definition the crop is removed and the field becomes empty.
                            fieldData.Crop = null;
                        }

                        // Removed in both harvest outcomes. Because the harvested field now has
                        // ChrID -1 and waits for seed, TryWork may give the same character the
                        // same field again when seed is in stock.
                        mUserData.Data.DispatchedChrMap.Remove(chrID);

                        if (!TryWork(chrID))
                        {
                            UnScheduleChr(mUserData.Data.ID, chrID);
                        }
                        break;
                    // 没有农作物的空白状态 取消派遣当成没分配
                    default:
                        // Any other state frees the worker as if it had never been assigned.
                        fieldData.Crop.ChrID = -1;
                        mUserData.Data.DispatchedChrMap.Remove(chrID);

                        if (!TryWork(chrID))
                        {
                            UnScheduleChr(mUserData.Data.ID, chrID);
                        }
                        break;
                }

                // Sent after any state change so the worker list and field view refresh.
                EventDispatcher.Broadcast<int, int>("Farm.UpdateChrItem", mUserData.Data.ID, chrID);
                EventDispatcher.Broadcast<int, FieldData>("Farm.UpdateField", mUserData.Data.ID, fieldData);
            }
            else
            {
                // Below the threshold, the counter divided by the current state's threshold is
                // reported as the worker's progress.
                workData.Progress = fieldData.Crop.WorkProgress[fieldData.Crop.Status] / mGameData.WorkThreshold[fieldData.Crop.Status];
            }
        }

        // Sent on every call, including when the worker's dispatch is not Cultivate.
        EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
    }

    /// <summary>
    /// 获取随机事件信息
    /// </summary>
    /// <param name="type">随机事件信息在配置表中ID 即索引</param>
    /// <returns></returns>
    public CropRandomEventInfo GetRandomEventInfo(int type)
    {
        // A negative index, such as -1 for no event, and any index past the table give null.
        if (type >= 0 && mGameData.RandomEventTable.Length > type)
        {
            return mGameData.RandomEventTable[type];
        }

        return null;
    }

    void IModel.SaveGame(string path)
    {
        // Writes mUserData under the model name set in InitModel.
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    void IModel.InitModel(ILogService logService)
    {
        // Creates the maps that LoadUserData and the mod paths rely on, registers with
        // BuildingModel, and subscribes to the events that drive the updates.
        ModGameDataMap = new Dictionary<ulong, FarmModGameData>();
        LackSeedMap = new Dictionary<string, int>();

        mLogService = logService;
        mName = "Farm";
        BuildingModel.Instance.AddModel(0, FarmModel.Instance);

        // These listeners drive the update loop, farm expansion by research, season checks and mod
        // unloading.
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        EventDispatcher.AddListener<string>("Tech.OnResearchFinish", OnResearchFinish);
        EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    void IModel.LoadGameData()
    {
        // A failure is only logged, and loading continues.
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Farm, out mGameData))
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

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            // Used only when a path is given. A failed load, like a null path, falls back to a
            // fresh FarmUserData.
            mUserData = DataManager.Instance.Load<FarmUserData>(mName, DataType.User, path);

            if (mUserData == null)
            {
                mUserData = new FarmUserData();
            }
        }
        else
        {
            mUserData = new FarmUserData();
        }

        // If a FarmDataMap is present, its first enumerated value becomes Data and the map is set
        // to null, so this conversion runs once.
        if(mUserData.FarmDataMap != null)
        {
            foreach (var kvp in mUserData.FarmDataMap)
            {
                mUserData.Data = kvp.Value;
                break;
            }

            mUserData.FarmDataMap = null;
        }

        // Cleared so counts from an earlier save do not show before the first update.
        PendingCount = 0;
        LackSeedMap.Clear();
        StopGrowingCount = 0;
    }

    void IModel.AfterLoadUserData()
    {
        if (mUserData?.Data == null)
        {
            return;
        }

        // Pads the field list up to the "farm_capacity" tech value truncated to int. Capacity 8
        // with 6 fields adds fields 6 and 7; a capacity below the current count removes nothing.
        var fieldCount = (int)TechnologyModel.Instance.GetValue("farm_capacity");

        var missingCount = fieldCount - mUserData.Data.FieldDataList.Count;

        for (int i = 0; i < missingCount; ++i)
        {
            // Giving each new field its list position as ID keeps IDs equal to indexes, which
            // RemoveCrop relies on when it indexes by field ID.
            var fieldData = new FieldData()
            {
                ID = mUserData.Data.FieldDataList.Count
            };

            mUserData.Data.FieldDataList.Add(fieldData);
        }
    }

    void IModel.UnloadUserData()
    {
        // LoadUserData creates a new object on the next load.
        mUserData = null;
    }

    /// <summary>
    /// 尝试将角色派遣至农田中工作
    /// </summary>
    /// <param name="buildingID">角色所在的建筑ID</param>
    /// <param name="chrID">尝试派遣的角色ID</param>
    /// <param name="fieldIdx">地块索引 指定为-1则随机分配空闲的农田</param>
    /// <returns></returns>
    public bool ScheduleChr(int buildingID, int chrID, int fieldIdx)
    {
        // A fieldIdx of -1 takes the first workable field. On success the character is registered
        // as Cultivate in CharacterModel, while TryWorkField records the farm side.
        bool scheduleSuccess = false;

        if (mUserData.Data != null)
        {
            if (fieldIdx != -1)
            {
                if (TryWorkField(chrID, fieldIdx))
                {
                    CharacterModel.Instance.ScheduleChr(chrID, (int)DispatchType.Cultivate, buildingID);
                    EventDispatcher.Broadcast<int, int>("Farm.UpdateChrItem", mUserData.Data.ID, chrID);
                    scheduleSuccess = true;
                }
            }
            else
            {
                if (TryWork(chrID))
                {
                    CharacterModel.Instance.ScheduleChr(chrID, (int)DispatchType.Cultivate, buildingID);
                    EventDispatcher.Broadcast<int, int>("Farm.UpdateChrItem", mUserData.Data.ID, chrID);
                    scheduleSuccess = true;
                }
            }
        }

        return scheduleSuccess;
    }

    /// <summary>
    /// 判断是否有可以与人物进行作业的项目
    /// </summary>
    /// <returns></returns>
    public int CanWork()
    {
        // Returns the index of the first field with a crop, no worker and work available, or -1.
        // It assigns nothing but does update the lack-seed flag of each waiting field it passes.
        for (int i = 0; i < mUserData.Data.FieldDataList.Count; i++)
        {
            var fieldData = mUserData.Data.FieldDataList[i];

            if (fieldData.Crop != null && fieldData.Crop.ChrID == -1)
            {
                // 若是“空闲”状态 则需要判断种子数量是否足够
                if (fieldData.Crop.Status == (int)CropState.WaitSeeding)
                {
                    var info = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);
                    // A missing definition passes a null seed ID to the vault comparison.
                    if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(info?.SeedID, true, 0, CompareType.Greater))
                    {
                        fieldData.Crop.SetLackSeed(fieldData.ID, false);
                        return i;
                    }

                    fieldData.Crop.SetLackSeed(fieldData.ID, true);
                }
                // 若是“播种中”或已成熟状态则都可以与角色进行作业
                else if (fieldData.Crop.Status == (int)CropState.Seeding)
                {
                    return i;
                }
                else if(fieldData.Crop.Status == (int)CropState.Growing && fieldData.Crop.EventType != -1)
                {
                    // A growing crop counts only while an event is pending.
                    return i;
                }
                else if(fieldData.Crop.Status == (int)CropState.Riped)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// 尝试在农田中找到可以与角色进行作业的项目并进行派遣
    /// </summary>
    /// <param name="chrID">要进行派遣的人物ID</param>
    /// <returns></returns>
    public bool TryWork(int chrID)
    {
        bool canWork = false;

        // Scans fields in index order and stops at the first that accepts the character. It does
        // not touch CharacterModel, so callers use UnScheduleChr when it returns false.
        for (int i = 0; i < mUserData.Data.FieldDataList.Count; i++)
        {
            var fieldData = mUserData.Data.FieldDataList[i];

            if (fieldData.Crop != null && fieldData.Crop.ChrID == -1)
            {
                canWork = TryWorkField(chrID, i);

                if (canWork)
                {
                    break;
                }
            }
        }

        return canWork;
    }

    /// <summary>
    /// 指定以某地块进行角色派遣
    /// </summary>
    /// <param name="chrID">要进行派遣的人物ID</param>
    /// <param name="fieldIdx">指定地块索引</param>
    /// <returns></returns>
    public bool TryWorkField(int chrID, int fieldIdx)
    {
        // Expects the field to hold a crop; TryWork checks this before calling.
        FieldData fieldData = mUserData.Data.FieldDataList[fieldIdx];

        var buildingID = mUserData.Data.ID;

        // 若是“空闲”状态 则需要判断种子数量是否足够
        if (fieldData.Crop.Status == (int)CropState.WaitSeeding)
        {
            // Dispatching to a waiting field consumes one seed at once and moves it to Seeding, so
            // the worker's first job is the seeding step.
            var info = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

            if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(info?.SeedID, true, 0, CompareType.Greater))
            {
                fieldData.Crop.SetLackSeed(fieldData.ID, false);
                fieldData.Crop.SwitchState(fieldData.ID, CropState.Seeding);
                fieldData.Crop.ChrID = chrID;
                // The map entry and ChrID are set together so the two stay in step.
                mUserData.Data.DispatchedChrMap[chrID] = fieldIdx;
                ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, info.SeedID, 1, true, MsgShowType.None);

                EventDispatcher.Broadcast<int>("Farm.UpdateChrList", mUserData.Data.ID);
                EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
                EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
                return true;
            }

            // No seed: the field is flagged and false is returned.
            fieldData.Crop.SetLackSeed(fieldData.ID, true);
        }
        // 若是“播种中”、生长中有随机事件或已成熟状态则都可以与角色进行作业
        else if (fieldData.Crop.Status == (int)CropState.Seeding ||
                 (fieldData.Crop.Status == (int)CropState.Growing && fieldData.Crop.EventType != -1) ||
                 fieldData.Crop.Status == (int)CropState.Riped)
        {
            fieldData.Crop.ChrID = chrID;
            mUserData.Data.DispatchedChrMap[chrID] = fieldIdx;

            EventDispatcher.Broadcast<int>("Farm.UpdateChrList", mUserData.Data.ID);
            EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
            EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 取消角色的派遣
    /// </summary>
    /// <param name="buildingID">角色所在的建筑ID</param>
    /// <param name="chrID">目标角色ID</param>
    public void UnScheduleChr(int buildingID, int chrID)
    {
        if (mUserData.Data != null)
        {
            // The stored index is range-checked before use, and ChrID is cleared only when a crop
            // is present.
            if (mUserData.Data.DispatchedChrMap.TryGetValue(chrID, out int index))
            {
                if (mUserData.Data.FieldDataList.Count > index &&
                    index >= 0)
                {
                    var fieldData = mUserData.Data.FieldDataList[index];

                    if (fieldData.Crop != null)
                    {
                        fieldData.Crop.ChrID = -1;
                    }
                }

                mUserData.Data.DispatchedChrMap.Remove(chrID);
            }

            // CharacterModel is unscheduled and the broadcasts go out even when the character had
            // no map entry.
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);

            EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
            EventDispatcher.Broadcast<int>("Farm.UpdateChrList", buildingID);
        }
    }

    /// <summary>
    /// 取消指定角色的派遣
    /// </summary>
    /// <param name="chrID">角色ID</param>
    public void UnScheduleChr(int chrID)
    {
        // Shortcut that uses the farm's own building ID; it does nothing when no farm exists.
        if (mUserData.Data == null)
        {
            return;
        }

        UnScheduleChr(mUserData.Data.ID, chrID);
    }

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        if (mUserData.Data != null)
        {
            // Clears the field link and the map entry only; CharacterModel is not called here.
            if (mUserData.Data.DispatchedChrMap.TryGetValue(chrID, out int index))
            {
                if (mUserData.Data.FieldDataList.Count > index && index >= 0)
                {
                    mUserData.Data.FieldDataList[index].Crop.ChrID = -1;
                }

                mUserData.Data.DispatchedChrMap.Remove(chrID);
            }

            EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", mUserData.Data.ID);
            EventDispatcher.Broadcast<int>("Farm.UpdateChrList", mUserData.Data.ID);
        }
    }

    void IBuildingModel.AddBuilding(int buildingID)
    {
        // Only the first building creates farm data, so later calls keep the existing fields. The
        // fields get IDs 0 to capacity − 1, matching their indexes.
        if (mUserData.Data == null)
        {
            mUserData.Data = new FarmData()
            {
                ID = buildingID,
                DispatchedChrMap = new Dictionary<int, int>(),
                FieldDataList = new List<FieldData>()
            };

            //设定初始地块数量
            var fieldCount = (int)TechnologyModel.Instance.GetValue("farm_capacity");

            for (int i = 0; i < fieldCount; i++)
            {
                var fieldData = new FieldData()
                {
                    ID = i,
                };

                mUserData.Data.FieldDataList.Add(fieldData);
            }
        }
    }

    /// <summary>
    /// 向全局数据中添加一条农作物信息
    /// </summary>
    /// <param name="modID">所属mod的ID 为0说明不从属于任何mod</param>
    /// <returns></returns>
    public CropInfo AddCropInfo(ulong modID)
    {
        // Built-in crops take their ID from the global NextCropID, which only grows, so removed
        // IDs are not reused. For example, with NextCropID 5 the new crop gets 5 and the counter
        // becomes 6.
        if(modID == 0)
        {
            CropInfo newCropInfo = new CropInfo
            {
                SeasonFlags = new List<bool>(),
                GrowTime = 1440,
                ID = mGameData.NextCropID++,
                ModID = modID,
                Products = new List<ItemPool>(),
            };

            // Adds four season flags, indexes 0 to 3, all false.
            for (int i = 0; i <= 3; ++i)
            {
                newCropInfo.SeasonFlags.Add(false);
            }

            mGameData.CropInfoMap[newCropInfo.ID] = newCropInfo;
            return newCropInfo;
        }
        else
        {
            // Each mod's table is created on first use with NextID 0, so IDs are unique only
            // within a mod and both ModID and ID are needed to find a crop.
            if (!ModGameDataMap.TryGetValue(modID, out var modGameData))
            {
                modGameData = new FarmModGameData
                {
                    CropInfoMap = new Dictionary<int, CropInfo>(),
                    NextID = 0,
                };

                ModGameDataMap[modID] = modGameData;
            }

            var candidateID = modGameData.NextID++;

            var newCropInfo = new CropInfo()
            {
                SeasonFlags = new List<bool>(),
                GrowTime = 1440,
                ID = candidateID,
                ModID = modID,
                Products = new List<ItemPool>(),
                NameID = "未命名",
            };

            modGameData.CropInfoMap[candidateID] = newCropInfo;

            for (int i = 0; i <= 3; ++i)
            {
                newCropInfo.SeasonFlags.Add(false);
            }

            return newCropInfo;
        }
    }

    public CropInfo CopyCropInfo(CropInfo cropInfo, ulong modID)
    {
        // The copy keeps the source's settings, then gets a new ID from the target's counter and
        // may move to another mod. A built-in copy gets an empty NameID, and a mod copy gets the
        // placeholder name.
        var newInfo = cropInfo.CloneObject<CropInfo>();

        newInfo.ModID = modID;

        // 给定的mod为0说明是内置数据
        if (modID == 0)
        {
            newInfo.NameID = string.Empty;
            newInfo.ID = mGameData.NextCropID++;

            mGameData.CropInfoMap[newInfo.ID] = newInfo;
        }
        else
        {
            newInfo.NameID = "未命名";

            if (!ModGameDataMap.TryGetValue(modID, out var modGameData))
            {
                modGameData = new FarmModGameData
                {
                    CropInfoMap = new Dictionary<int, CropInfo>(),
                    NextID = 0,
                };

                ModGameDataMap[modID] = modGameData;
            }

            newInfo.ID = modGameData.NextID++;

            modGameData.CropInfoMap[newInfo.ID] = newInfo;
        }

        return newInfo;
    }

    /// <summary>
    /// 移除对某作物数据
    /// </summary>
    /// <param name="cropInfo"></param>
    public void RemoveCropInfo(CropInfo cropInfo)
    {
        // Crops still planted with this type then find no definition, and the update paths treat
        // them through ChangeNullCropToRiped or as lacking seed.
        if (cropInfo.ModID == 0)
        {
            mGameData.CropInfoMap.Remove(cropInfo.ID);
        }
        else
        {
            if (ModGameDataMap.TryGetValue(cropInfo.ModID, out var modGameData))
            {
                modGameData.CropInfoMap.Remove(cropInfo.ID);
            }
        }
    }

    /// <summary>
    /// 通过mod ID和作物种类 找到对应的农作物数据
    /// </summary>
    /// <param name="modID"></param>
    /// <param name="cropType">作物的种类 即ID</param>
    /// <returns></returns>
    public CropInfo GetCropInfo(ulong modID,int cropType)
    {
        // Returns null when the mod has no table or the type is not in it.
        if(modID == 0)
        {
            mGameData.CropInfoMap.TryGetValue(cropType, out var cropInfo);
            return cropInfo;
        }
        else
        {
            if(ModGameDataMap.TryGetValue(modID, out var modGameData))
            {
                modGameData.CropInfoMap.TryGetValue(cropType, out var cropInfo);
                return cropInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// 处理建筑销毁的逻辑 停止所有工作
    /// </summary>
    /// <param name="buildingID"></param>
    public void OnBuildingDestroyed(int buildingID)
    {
        if (mUserData.Data == null)
        {
            return;
        }

        mUserData.Data.StopWork();

        // Notifies listeners that the building's item changed after the farm data has been told to
        // stop work.
        EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        string dispatchName;

        // Builds the label shown for a character's current job: for a farm worker it depends on
        // the field's crop state, otherwise CharacterModel supplies it.
        WorkData chrWorkData = SchoolModel.Instance.GetWorkData(chrID);

        if (chrWorkData.Dispatch == DispatchType.Cultivate)
        {
            // The stored value is used as a list index.
            if (mUserData.Data.DispatchedChrMap.TryGetValue(chrID, out int fieldIdx) && fieldIdx >= 0)
            {
                var fieldData = mUserData.Data.FieldDataList[fieldIdx];

                if (fieldData.Crop != null)
                {
                    CropData cropData = fieldData.Crop;
                    CropInfo cropInfo = GetCropInfo(cropData.ModID, cropData.CropType);
                    string name = cropInfo?.GetName() ?? string.Empty;

                    switch ((CropState)cropData.Status)
                    {
                        case CropState.WaitSeeding:
                            dispatchName = LocalizationManager.Instance.FormatTextID(ConstText.FarmStatusWaitSeeding, name);
                            break;
                        case CropState.Seeding:
                            dispatchName = LocalizationManager.Instance.FormatTextID(ConstText.FarmStatusSeeding, name);
                            break;
                        case CropState.Growing:
                            // A growing crop with an event shows the event's process name
                            // formatted with the crop name; without an event it shows the patrol
                            // text.
                            var dispatchText = GetRandomEventInfo(cropData.EventType);

                            if(dispatchText == null)
                            {
                                dispatchName = LocalizationManager.Instance.GetText(ConstText.FarmStatusPatrol);
                            }
                            else
                            {
                                dispatchName = LocalizationManager.Instance.Format(dispatchText.ProcessNameID, name);
                            }

                            break;
                        case CropState.Riped:
                            dispatchName = LocalizationManager.Instance.FormatTextID(ConstText.FarmStatusHarvest, name);
                            break;
                        default:
                            dispatchName = LocalizationManager.Instance.GetText(ConstText.FarmStatusPatrol);
                            break;
                    }
                }
                else
                {
                    dispatchName = LocalizationManager.Instance.GetText(ConstText.FarmStatusPatrol);
                }
            }
            else
            {
                dispatchName = LocalizationManager.Instance.GetText(ConstText.FarmStatusPatrol);
            }
        }
        else
        {
            // A non-farm dispatch takes its name from CharacterModel.
            dispatchName = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)chrWorkData.Dispatch);
        }

        return dispatchName;
    }

    private void OnResearchFinish(string researchID)
    {
        if (mUserData.Data == null)
        {
            return;
        }

        // Only research listed in FieldCountResearchIDList enlarges the farm, using the same
        // padding as AfterLoadUserData.
        if (mGameData.FieldCountResearchIDList.Contains(researchID))
        {
            var fieldCount = (int)TechnologyModel.Instance.GetValue("farm_capacity");
            var missingCount = fieldCount - mUserData.Data.FieldDataList.Count;

            for (int i = 0; i < missingCount; ++i)
            {
                var fieldData = new FieldData()
                {
                    ID = mUserData.Data.FieldDataList.Count
                };

                mUserData.Data.FieldDataList.Add(fieldData);
            }

            EventDispatcher.Broadcast<int>("Farm.UpdateFieldList", mUserData.Data.ID);
        }
    }

    public int GetLackSeedCount(string seedID)
    {
        // Returns 0 for a seed that no field lacked during the last update.
        LackSeedMap.TryGetValue(seedID, out int count);
        return count;
    }

    public void GetLackSeedList(List<string> list)
    {
        // Appends to the caller's list without clearing it first.
        foreach (var kvp in LackSeedMap)
        {
            list.Add(kvp.Key);
        }
    }

    /// <summary>
    /// 获取农作物产出的实际速度 经过了一些科技树中农作物速度提升种因子加成
    /// </summary>
    /// <returns></returns>
    public float GetGrowSpeed()
    {
        // Read fresh on each call; UpdateCropGrowth uses it as the base multiplier per unit of
        // elapsed time.
        return TechnologyModel.Instance.GetValue("farm_growspeed");
    }

    /// <summary>
    /// 获取农作物初始产出量增加的百分比 经过了一些科技树中种植产量提升种因子加成
    /// </summary>
    /// <returns></returns>
    public float GetProductAmountRatio()
    {
        // Read fresh from the "farm_harvest" tech value on each call.
        return TechnologyModel.Instance.GetValue("farm_harvest");
    }

    /// <summary>
    /// 处理农业系统中的幸运事件
    /// </summary>
    private void ProcessLuckyEvent()
    {
        if(mUserData.Data == null)
        {
            return;
        }

        // The pooled list is handed back when the using block ends.
        using (ListPool<FieldData>.Block(out var readyCrops))
        {
            for (int i = 0; i < mUserData.Data.FieldDataList.Count; i++)
            {
                FieldData fieldData = mUserData.Data.FieldDataList[i];

                // 只能选取未成熟的作物
                if (fieldData.Crop != null && fieldData.Crop.Status == (int)CropState.Growing && fieldData.Crop.EventType == -1)
                {
                    // Only growing crops with no pending event are candidates.
                    readyCrops.Add(fieldData);
                }
            }

            if (readyCrops.Count > 0)
            {
                // After RandomSort the first affectCount entries are taken.
                readyCrops.RandomSort();

                //每次事件最多随机5-10个种田
                int affectCount = Mathf.Min(readyCrops.Count, UnityEngine.Random.Range(5, 10));

                // The integer Random.Range excludes 10, so the cap drawn is 5 to 9. With only 3
                // eligible fields, all 3 are affected.
                for(int i = 0; i < affectCount; i++)
                {
                    FieldData fieldData = readyCrops[i];
                    CropInfo cropInfo = GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);

                    if (cropInfo == null)
                    {
                        continue;
                    }

                    //将种田直接设为成熟
                    fieldData.Crop.GrowedTime = cropInfo.GrowTime;
                    // GrowedTime is set to the full GrowTime first so the ripe crop reads as fully
                    // grown.
                    fieldData.Crop.SwitchState(fieldData.ID, CropState.Riped);
                }

                //记录事件
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(RecordType.School, "1997");
            }
        }
    }

    /// <summary>
    /// 移除农田中的农作物 并取消对应派遣的人物的派遣状态
    /// </summary>
    /// <param name="buildingID">农业系统建筑ID</param>
    /// <param name="fieldID">农作物所在农田ID 并不是在农田列表中的索引</param>
    public void RemoveCrop(int buildingID, int fieldID)
    {
        // fieldID is used directly as a list index, which works while field IDs equal their
        // positions as the field-creating paths keep them.
        if (mUserData.Data != null)
        {
            if(mUserData.Data.FieldDataList.Count > fieldID)
            {
                FieldData fieldData = mUserData.Data.FieldDataList[fieldID];

                if(fieldData.Crop != null)
                {
                    int chrID = fieldData.Crop.ChrID;

                    if(chrID != -1)
                    {
                        // The entry is removed first. UnScheduleChr then finds no entry but still
                        // unschedules the character in CharacterModel and broadcasts.
                        mUserData.Data.DispatchedChrMap.Remove(chrID);
                        UnScheduleChr(mUserData.Data.ID, chrID);
                    }

                    fieldData.Crop = null;
                }
            }
        }
    }

    /// <summary>
    /// 获取工作中的角色数量
    /// </summary>
    /// <returns></returns>
    public int GetWorkerCount()
    {
        // Counts every map entry, including characters whose current dispatch is not Cultivate.
        if(mUserData.Data != null)
        {
            return mUserData.Data.DispatchedChrMap.Count;
        }
        else
        {
            return 0;
        }
    }

    public void LoadModGameData(ModInfo modInfo)
    {
        (DataType type, ulong modID) = ModManager.GetDataTypeAndModID(modInfo);

        // The data type and mod ID come from ModInfo. A loaded table replaces any existing entry,
        // and a null result leaves the map unchanged.
        var farmModGameData = DataManager.Instance.Load<FarmModGameData>(mName, type, path: null, modID);

        if (farmModGameData != null)
        {
            ModGameDataMap[modID] = farmModGameData;
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    private void UnloadModGameData(ulong modID)
    {
        // Mod ID 0 clears every mod table; built-in crops in mGameData are untouched.
        if (modID == 0)
        {
            ModGameDataMap.Clear();
        }
        else
        {
            ModGameDataMap.Remove(modID);
        }
    }

    public void SaveInfo(ulong modID = 0)
    {
        DataType type = ModManager.GetDataTypeByModID(modID);

        // A mod table is saved only if it is loaded. Mod ID 0 saves the global farm game data
        // instead.
        if (modID != 0)
        {
            if (ModGameDataMap.TryGetValue(modID, out var farmModGameData))
            {
                DataManager.Instance.Save(mName, farmModGameData, type, null, modID);
            }
        }
        else
        {
            GlobalManager.Instance.SaveGameData(GameDataType.Farm);
        }
    }

    public FarmModGameData GetModGameData(ulong modID)
    {
        // Returns null when no table is loaded for the mod.
        ModGameDataMap.TryGetValue(modID, out var modGameData);
        return modGameData;
    }

    public FarmModGameData AddModGameData(ulong modID)
    {
        // Replaces any existing table for the mod with an empty one. NextID is not set here.
        var modGameData = new FarmModGameData
        {
            CropInfoMap = new Dictionary<int, CropInfo>()
        };

        ModGameDataMap[modID] = modGameData;

        return modGameData;
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        // Ignores buildingID and counts all dispatched characters.
        if (mUserData.Data != null)
        {
            return mUserData.Data.DispatchedChrMap.Count;
        }
        else
        {
            return 0;
        }
    }

    void IModel.SaveMod(ulong modID)
    {
        // Saving a mod goes through the same path as SaveInfo.
        SaveInfo(modID);
    }
}

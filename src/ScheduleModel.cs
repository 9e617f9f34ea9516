/*
 * Picks and keeps a job for each character and moves characters between the models that own those
 * jobs. GameUpdate adds the elapsed game time to the current day's train, zazen and reading
 * counters of each ScheduleData, and OnDayChanged sets those counters back to zero. CheckSchedule
 * compares the counters with each character's quotas and then tries, in order: a strike when mood
 * is low, treatment, the quota-bound jobs, and finally a priority list of handlers that
 * AfterLoadGameData binds by name. A handler returns true when the character keeps or gets its
 * job, and it releases the previous job through UnScheduleChr before handing the character to the
 * owning model. ScheduleChr is the manual path for one chosen building and job, and it writes a
 * system record when it cannot comply. LoadGameData must run before AfterLoadGameData, and
 * LoadUserData must run before any per-character call, because each of them reads the data loaded
 * by the step before it.
 */
using Custom.Distribution;
using System.Collections.Generic;
using System;
using System.Reflection;

/// <summary>
/// Registered as a model: the IModel members are called by the loading and saving flow, and the
/// public members are called by other models and UI code through ModelBase's Instance.
/// </summary>
public class ScheduleModel : ModelBase<ScheduleModel>, IModel
{
    /// <summary>
    /// Set in InitModel; used only to report a failed game-data load.
    /// </summary>
    private ILogService mLogService;

    /// <summary>
    /// Per-character schedule state keyed by character ID, plus the CustomPriority switch; it is
    /// replaced in LoadUserData and set to null in UnloadUserData, so every per-character call
    /// needs a loaded game.
    /// </summary>
    public ScheduleUserData mUserData;

    /// <summary>
    /// Holds ScheduleTypeList, which gives both the default job priority order and the set of job
    /// types that get bound handlers.
    /// </summary>
    public ScheduleGameData mGameData;

    /// <summary>
    /// Sets mName, which is both the save key used by LoadUserData and SaveGame and the prefix of
    /// the load-error message, and subscribes to the day-change and per-frame game events that
    /// drive the daily counters.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "Schedule";
        EventDispatcher.AddListener<int>("Time.OnDayChanged", this.OnDayChanged);
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
    }

    /// <summary>
    /// Maps a job type ID from ScheduleTypeList to the private handler of the same DispatchType
    /// name; it is filled once in AfterLoadGameData and read by CheckSchedule's priority loop, and
    /// a type with no matching method has no entry and is skipped there.
    /// </summary>
    private Dictionary<int, Func<Character, WorkData, bool>> mFuncHandlerMap = new Dictionary< int, Func< Character, WorkData, bool >> ();

    /// <summary>
    /// Starts a new day's quota for every character by zeroing its three counters, whatever number
    /// of days has passed.
    /// </summary>
    private void OnDayChanged(int elapsedDays)
    {
        foreach (var pair in this.mUserData.ScheduleDataMap)
        {
            var scheduleData = pair.Value;

            scheduleData.TodayTrainTime = 0;
            scheduleData.TodayZazenTime = 0;
            scheduleData.TodayReadTime = 0;
        }
    }

    /// <summary>
    /// Runs on each game update and charges the frame's DeltaGameTime to the counter that matches
    /// the character's current Dispatch. At most one counter grows per character per frame, because
    /// the three tests compare against different values. For example, a character in Train for
    /// frames of 2 and 3 units reaches TodayTrainTime 5.
    /// </summary>
    private void GameUpdate()
    {
        foreach (var pair in this.mUserData.ScheduleDataMap)
        {
            var scheduleData = pair.Value;

            // The work data is looked up again on every frame, so a job change made by
            // CheckSchedule is counted starting with the next update.
            var workData = SchoolModel.Instance.GetWorkData(scheduleData.ChrID);

            if (workData.Dispatch == DispatchType.Train)
            {
                scheduleData.TodayTrainTime += TimeModel.Instance.DeltaGameTime;
            }
            if (workData.Dispatch == DispatchType.Zazen)
            {
                scheduleData.TodayZazenTime += TimeModel.Instance.DeltaGameTime;
            }
            if (workData.Dispatch == DispatchType.Reading)
            {
                scheduleData.TodayReadTime += TimeModel.Instance.DeltaGameTime;
            }
        }
    }

    /// <summary>
    /// Fetches this model's static tables from GlobalManager. On failure it only logs the error,
    /// leaving mGameData unset for AfterLoadGameData and GetScheduleTypeList.
    /// </summary>
    void IModel.LoadGameData()
    {
        if (GlobalManager.Instance.TryGetGameData(GameDataType.Schedule, out this.mGameData) == false)
        {
            this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    /// <summary>
    /// Binds each listed job type to a handler by reflection: the enum name of the type must equal
    /// the name of a private instance method that takes (Character, WorkData) and returns bool.
    /// GetMethod returns null when no such name exists, and that type is then left out of the map.
    /// A method with that name but a different signature makes CreateDelegate throw. A duplicate
    /// type in the list, or a second call, makes Dictionary.Add throw because the key already
    /// exists.
    /// </summary>
    void IModel.AfterLoadGameData()
    {
        for (var i = 0; i < this.mGameData.ScheduleTypeList.Count; i++)
        {
            var schedule = this.mGameData.ScheduleTypeList[i];

            var scheduleType = (DispatchType)schedule;
            var methodName = scheduleType.ToString();

            var methodInfo = typeof(ScheduleModel).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (methodInfo != null)
            {
                // The delegate is bound to ScheduleModel.Instance rather than this, so the
                // handlers act on whatever object the singleton holds when they are called.
                var delegateHandler = (Func<Character, WorkData, bool>)Delegate.CreateDelegate(typeof(Func<Character, WorkData, bool>), ScheduleModel.Instance, methodInfo);
                this.mFuncHandlerMap.Add(schedule, delegateHandler);
            }
        }
    }

    /// <summary>
    /// Restores the per-character schedules from the save at path, or starts empty when path is
    /// null or the load returns null. Both empty cases build a new dictionary, so ScheduleDataMap
    /// is never null after this call.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            this.mUserData = DataManager.Instance.Load<ScheduleUserData>(this.mName, DataType.User, path);
            if (this.mUserData == null)
            {
                this.mUserData = new ScheduleUserData();
                this.mUserData.ScheduleDataMap = new Dictionary<int, ScheduleData>();
            }
        }
        else
        {
            this.mUserData = new ScheduleUserData();
            this.mUserData.ScheduleDataMap = new Dictionary<int, ScheduleData>();
        }

        // Every loaded entry is initialised in the same way as a newly added one in
        // AddScheduleData, so loaded entries and new entries start from the same state.
        foreach(var scheduleDataPair in this.mUserData.ScheduleDataMap)
        {
            scheduleDataPair.Value.Init();
        }
    }

    void IModel.AfterLoadUserData()
    {
    }

    /// <summary>
    /// After this call, every method that reads mUserData, including the event handlers, needs
    /// another LoadUserData first.
    /// </summary>
    void IModel.UnloadUserData()
    {
        this.mUserData = null;
    }

    /// <summary>
    /// Writes mUserData under the key mName, which LoadUserData reads back.
    /// </summary>
    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(this.mName, this.mUserData, DataType.User, path);
    }

    /// <summary>
    /// Returns the game-data list itself, not a copy, so callers that change it change the default
    /// priority order and the list used by AfterLoadGameData.
    /// </summary>
    public List<int> GetScheduleTypeList()
    {
        return this.mGameData.ScheduleTypeList;
    }

    /// <summary>
    /// Creates an empty schedule with no priority entries and stores it with the indexer, which
    /// replaces any existing entry for chrID. The callers below only reach this point when no entry
    /// exists.
    /// </summary>
    private ScheduleData AddScheduleData(int chrID)
    {
        var scheduleData = new ScheduleData();
        scheduleData.ChrID = chrID;
        scheduleData.PriorityMap = new Dictionary<int, int>();
        scheduleData.Init();
        mUserData.ScheduleDataMap[chrID] = scheduleData;
        return scheduleData;
    }

    /// <summary>
    /// Never returns null for a loaded game: a character without an entry gets a new one, so
    /// DoExplore and CheckSchedule can write to the result directly.
    /// </summary>
    public ScheduleData GetScheduleData(int chrID)
    {
        if (!mUserData.ScheduleDataMap.TryGetValue(chrID, out var result))
        {
            result = AddScheduleData(chrID);
        }
        return result;
    }

    /// <summary>
    /// Adding the same character twice has no effect, so its existing priorities and counters are
    /// kept.
    /// </summary>
    public void AddChr(int chrID)
    {
        if (mUserData.ScheduleDataMap.ContainsKey(chrID))
        {
            return;
        }

        AddScheduleData(chrID);
    }

    /// <summary>
    /// Removing an absent ID has no effect; a later GetScheduleData for the same ID creates a new
    /// default entry.
    /// </summary>
    public void RemoveScheduleData(int chrID)
    {
        mUserData.ScheduleDataMap.Remove(chrID);
    }

    /// <summary>
    /// Asks every character's schedule to order its priorities; the result is used through
    /// GetSortedScheduleList when CustomPriority is on.
    /// </summary>
    public void SortSchedules()
    {
        foreach (var pair in mUserData.ScheduleDataMap)
        {
            var scheduleData = pair.Value;
            scheduleData.SortPriority();
        }
    }

    /// <summary>
    /// Runs the whole decision for one character and stops at the first step that keeps or sets a
    /// job. Order: low-mood strike, jobs not under schedule control, off-work treatment, escort
    /// orders, the three daily-quota jobs, then the priority list. When nothing in the list
    /// succeeds, the current job is released.
    /// </summary>
    public void CheckSchedule(Character chr)
    {
        var workData = SchoolModel.Instance.GetWorkData(chr.ID);
        var dispatchInfo = CharacterModel.Instance.GetDispatchInfo((int)workData.Dispatch);
        var scheduleData = GetScheduleData(chr.ID);
        
        //身心低落时先停止调度
        if (dispatchInfo.CanStrike)
        {
            var mood = chr.GetCurrentValue(CharacterPropertyType.Mood);
            var moodBadThreshold = CharacterModel.Instance.GetConstantValue("MoodBadThreshold");
            if (mood <= moodBadThreshold)
            {
                // Treatment takes precedence over the strike, so an injured character with low
                // mood is still sent to be treated.
                if (NeedsTreatment(chr, scheduleData, workData))
                {
                    return;
                }

                if (workData.Schedule != DispatchType.Strike)
                {
                    // An idle character is put on Strike with building -1. A character that still
                    // holds a job only has that job released on this pass.
                    if (workData.Schedule == DispatchType.None)
                    {
                        CharacterModel.Instance.ScheduleChr(chr.ID, (int)DispatchType.Strike, -1);
                    }
                    else
                    {
                        UnScheduleChr(chr, workData);
                    }
                }
                return;
            }
        }

        // Dispatch types that are not under schedule control are left as they are, for example a
        // job set by hand or by another system.
        if (!dispatchInfo.ControlBySchedule)
        {
            return;
        }

        // Off work, the character can only be sent for treatment or released; none of the job
        // handlers below are tried.
        if (workData.OffWork)
        {
            if (NeedsTreatment(chr, scheduleData, workData))
            {
                return;
            }

            if (workData.Schedule != DispatchType.None)
            {
                UnScheduleChr(chr, workData);
            }
            return;
        }

        if (EscortAgencyModel.Instance.TryAutoStartOrder(chr, workData)) 
        {
            return;
        }

        // Each daily quota is the stored time times 120 in game-time units. With TrainTime 2 the
        // limit is 240, so training is tried only while TodayTrainTime is below 240, and only when
        // schedule type 5 is switched on for the character. Treatment is checked before each quota
        // job, so an injured character does not go to train.
        if (scheduleData.TodayTrainTime < scheduleData.TrainTime * 120 && scheduleData.IsOn(5))
        {
            if (NeedsTreatment(chr, scheduleData, workData))
            {
                return;
            }

            if (Train(chr, workData))
            {
                return;
            }
        }

        if (scheduleData.TodayZazenTime < scheduleData.ZazenTime * 120 && scheduleData.IsOn(30))
        {
            if (NeedsTreatment(chr, scheduleData, workData))
            {
                return;
            }

            if (Zazen(chr, workData))
            {
                return;
            }
        }

        if (scheduleData.TodayReadTime < scheduleData.ReadTime * 120 && scheduleData.IsOn(31))
        {
            if (NeedsTreatment(chr, scheduleData, workData))
            {
                return;
            }

            if (Reading(chr, workData))
            {
                return;
            }
        }

        // With CustomPriority the character's own sorted list is used; otherwise every character
        // shares the game-data order.
        List<int> scheduleTypeList;
        if (mUserData.CustomPriority)
        {
            scheduleTypeList = scheduleData.GetSortedScheduleList();
        }
        else
        {
            scheduleTypeList = mGameData.ScheduleTypeList;
        }

        var result = false;
        // The loop stops at the first handler that returns true. A type is skipped when it is
        // switched off, when the character cannot do it, or when it has no bound handler.
        for (var i = 0; i < scheduleTypeList.Count && !result; i++)
        {
            var schedule = scheduleTypeList[i];

            if (scheduleData.IsOn(schedule) && chr.CanWork(schedule))
            {
                if (mFuncHandlerMap.TryGetValue(schedule, out var handler))
                {
                    result = handler(chr, workData);
                }
            }
        }

        // When no job in the list fits, any current job is released and the character is left idle
        // until the next check.
        if (result == false)
        {
            UnScheduleChr(chr, workData);
        }
    }

    //是否需要治疗，返回值指示是否应该结束当前调度检查
    private bool NeedsTreatment(Character chr, ScheduleData scheduleData, WorkData workData)
    {
        if (scheduleData.IsOn(25) && chr.CanWork(25) && SeeDoctor(chr, workData))
        {
            return true;
        }

        if (scheduleData.IsOn(14) && chr.CanWork(14) && Lying(chr, workData))
        {
            return true;
        }

        return false;
    }

    //巡诊
    private bool MedicalCare(Character chr, WorkData workData)
    {
        var first = false;

        // A negative result means no finished building of this type exists; the other handlers use
        // the same negative test.
        var finishedClinic = BuildingModel.Instance.GetFinishedBuildingID(11);

        if (finishedClinic < 0)
        {
            return false;
        }

        // A doctor treating keeps on, though his medicine was the vault's last.
        if (workData.Schedule == DispatchType.MedicalCare && ClinicModel.Instance.GetDoctorData(chr.ID)?.Status == 1)
        {
            return true;
        }

        // first is set by the first untreated case for which some medicine has a vault amount
        // above zero, and the patient loop stops at that point. Each untreated case sets the
        // shared NeedMedicine flag to true and clears it again once medicine is found, so when the
        // vault holds none of the medicine IDs the flag stays true.
        if (ClinicModel.Instance.mUserData.PatientDataMap != null)
        {
            foreach(var chrPair in ClinicModel.Instance.mUserData.PatientDataMap)
            {
                var chrId = chrPair.Key;
                var patientChr = CharacterModel.Instance.GetChrByID(chrId);

                //是否有未治疗的伤
                if (patientChr.InjuryMap != null)
                {
                    foreach (var injuryPair in patientChr.InjuryMap)
                    {
                        var injuryData = injuryPair.Value;
                        // Injuries with status 2 are skipped and do not count as needing
                        // treatment; poisons with status 2 are skipped in the same way below.
                        if (injuryData.Status == 2) continue;

                        ClinicModel.Instance.NeedMedicine = true;

                        foreach(var medicineId in ClinicModel.Instance.mGameData.MedicineID)
                        {
                            if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(medicineId, true, 0, CompareType.Greater))
                            {
                                first = true;
                                ClinicModel.Instance.NeedMedicine = false;
                                break;
                            }
                        }
                    }
                }

                //是否有未解毒的毒
                if (!first && patientChr.PoisonList != null)
                {
                    foreach (var poisonId in patientChr.PoisonList)
                    {
                        var poison = PoisonModel.Instance.GetPoison(poisonId);
                        if (poison == null) continue;
                        if (poison.Status == 2) continue;

                        ClinicModel.Instance.NeedMedicine = true;

                        foreach (var medicineId in ClinicModel.Instance.mGameData.MedicineID)
                        {
                            if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(medicineId, true, 0, CompareType.Greater))
                            {
                                first = true;
                                ClinicModel.Instance.NeedMedicine = false;
                                break;
                            }
                        }
                    }
                }

                if (first) break;
            }
        }

        if (first)
        {
            // A character who is already the doctor keeps the job without further checks.
            if (workData.Schedule == DispatchType.MedicalCare)
            {
                return true;
            }

            // Only one doctor is assigned by this path: with any doctor present, this character is
            // not chosen.
            if (ClinicModel.Instance.mUserData.DoctorDataMap.Count > 0)
            {
                return false;
            }

            // A character who is lying down as a patient is not moved to the doctor job.
            if (workData.Schedule == DispatchType.Lying)
            {
                return false;
            }

            if (workData.Schedule != DispatchType.None)
            {
                UnScheduleChr(chr, workData);
            }
            // The building ID from GetFinishedBuildingID(11), found at the start, is where the
            // doctor is placed.
            ClinicModel.Instance.ScheduleDoctor(chr.ID, finishedClinic);
            
            return true;
        }

        return false;
    }

    //就诊
    private bool SeeDoctor(Character chr, WorkData workData)
    {
        // A character with no injuries and no poisons never needs treatment; a null map or list
        // counts as empty.
        if ((chr.InjuryMap == null || chr.InjuryMap.Count == 0)
            && (chr.PoisonList == null || chr.PoisonList.Count == 0))
        {
            return false;
        }

        var finishedClinic = BuildingModel.Instance.GetFinishedBuildingID(11);

        if (finishedClinic < 0)
        {
            return false;
        }

        var first = false; //优先log  伤病 > 毒

        if (chr.InjuryMap != null)
        {
            foreach (var injuryPair in chr.InjuryMap)
            {
                var injuryData = injuryPair.Value;
                if (injuryData.Status == 2) continue;

                // The medicine scan here matches the one in MedicalCare but looks only at this
                // character. It shares the same NeedMedicine flag on ClinicModel, so the last
                // handler to run sets its value.
                ClinicModel.Instance.NeedMedicine = true;

                foreach (var medicineId in ClinicModel.Instance.mGameData.MedicineID)
                {
                    if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(medicineId, true, 0, CompareType.Greater))
                    {
                        ClinicModel.Instance.NeedMedicine = false;
                        first = true;
                        break;
                    }
                }
            }
        }

        if (first == false && chr.PoisonList != null)
        {
            foreach (var poisonId in chr.PoisonList)
            {
                var poison = PoisonModel.Instance.GetPoison(poisonId);
                if (poison == null) continue;
                if (poison.Status == 2) continue;

                ClinicModel.Instance.NeedMedicine = true;

                foreach (var medicineId in ClinicModel.Instance.mGameData.MedicineID)
                {
                    if (ItemModel.Instance.Inventory[InventoryType.Vault].CompareItemAmount(medicineId, true, 0, CompareType.Greater))
                    {
                        ClinicModel.Instance.NeedMedicine = false;
                        first = true;
                        break;
                    }
                }
            }
        }

        // Without an untreated case and some medicine, seeing a doctor would not help, so the
        // caller goes on to try Lying.
        if (first == false)
        {
            return false;
        }
        
        var patientData = ClinicModel.Instance.GetPatientData(chr.ID);
        // A character who is already a patient at this building keeps that place and is not
        // scheduled again.
        if (patientData != null && finishedClinic == patientData.BuildingID)
        {
            return true;
        }

        if (workData.Schedule != DispatchType.None)
        {
            UnScheduleChr(chr, workData);
        }
        ClinicModel.Instance.SchedulePatient(chr.ID, finishedClinic);

        return true;
    }

    //卧床休息
    private bool Lying(Character chr, WorkData workData)
    {
        //没生病且没中毒
        if ((chr.InjuryMap == null || chr.InjuryMap.Count == 0) 
            && (chr.PoisonList == null || chr.PoisonList.Count == 0))
        {
            return false;
        }
        
        var patientData = ClinicModel.Instance.GetPatientData(chr.ID);
        var finishedClinic = BuildingModel.Instance.GetFinishedBuildingID(11);

        // The house ID replaces the building ID only when the character has a house; otherwise the
        // negative ID is kept and passed to SchedulePatient.
        if (finishedClinic < 0)
        {
            var houseData = HouseModel.Instance.GetHouseByChrID(chr.ID);
            
            if (houseData != null)
            {
                finishedClinic = houseData.ID;
            }
        }

        // The same place test as in SeeDoctor: the character stays when already a patient at the
        // chosen building or house.
        if (patientData != null && finishedClinic == patientData.BuildingID)
        {
            return true;
        }

        if (workData.Schedule != DispatchType.None)
        {
            UnScheduleChr(chr, workData);
        }
        ClinicModel.Instance.SchedulePatient(chr.ID, finishedClinic);

        return true;
    }

    //耕种
    private bool Cultivate(Character chr, WorkData workData)
    {
        if (FarmModel.Instance.mUserData.Data != null)
        {
            if (workData.Schedule == DispatchType.Cultivate)
            {
                return true;
            }

            var slotId = FarmModel.Instance.CanWork();
            if (slotId >= 0)
            {
                if (workData.Schedule != DispatchType.None)
                {
                    UnScheduleChr(chr, workData);
                }
                // The farm's own data ID is used as the building ID, and the free slot found above
                // is used as the slot.
                FarmModel.Instance.ScheduleChr(FarmModel.Instance.mUserData.Data.ID, chr.ID, slotId);
                return true;
            }
        }
        return false;
    }

    //酿酒
    private bool MakeWine(Character chr, WorkData workData)
    {
        var finishedID = BuildingModel.Instance.GetFinishedBuildingID(23);

        if (finishedID < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.MakeWine)
        {
            return true;
        }

        if (WineWorkshopModel.Instance.TryWork(chr))
        {
            if (workData.Schedule != DispatchType.None)
            {
                UnScheduleChr(chr, workData);
            }
            CharacterModel.Instance.ScheduleChr(chr.ID, (int)DispatchType.MakeWine, finishedID);
            EventDispatcher.Broadcast("WineWorkshop.UpdateChrItem", finishedID, chr.ID);
            return true;
        }

        return false;
    }

    //建造
    private bool Build(Character chr, WorkData workData)
    {
        if (BuildingModel.Instance.mUserData.constructingBuildings.Count > 0)
        {
            if (workData.Schedule == DispatchType.Build)
            {
                return true;
            }

            // The current job is released before the BuildStatus test. When the first queued
            // building is not at status 0, the character is left with no job and false is
            // returned, so CheckSchedule tries the next type.
            if (workData.Schedule != DispatchType.None)
            {
                UnScheduleChr(chr, workData);
            }
            
            var buildingData = BuildingModel.Instance.GetBuildingDataByID(BuildingModel.Instance.mUserData.constructingBuildings[0]);
            if (buildingData.BuildStatus == 0)
            {
                BuildingModel.Instance.ScheduleConstruction(buildingData.ID, chr.ID);
                EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingData.ID);
                return true;
            }
        }
        return false;
    }

    //清场
    private bool Clear(Character chr, WorkData workData)
    {
        using (ListPool<ObstacleData>.Block(out var list))
        {
            ObstacleModel.Instance.GetNeedClearObstacleList(ref list);
            if (list.Count > 0)
            {
                // A character already on Clear keeps that job and is not moved to the first
                // obstacle in the list.
                if (workData.Schedule == DispatchType.Clear)
                {
                    return true;
                }

                if (workData.Schedule != DispatchType.None)
                {
                    UnScheduleChr(chr, workData);
                }

                var obstacle = list[0];
                ObstacleModel.Instance.ScheduleChr(chr.ID, obstacle.EntityID);
                EventDispatcher.Broadcast("Obstacle.UpdateChrList", obstacle.EntityID);
                return true;
            }

            return false;
        }
    }

    //研究
    private bool Technology(Character chr, WorkData workData)
    {
        var researchID = TechnologyModel.Instance.GetCurResearch();

        if (!string.IsNullOrEmpty(researchID))
        {
            var technologyReady = BuildingModel.Instance.GetFinishedBuildingID(7);
            if (technologyReady >= 0)
            {
                if (workData.Schedule == DispatchType.Technology)
                {
                    return true;
                }

                if (TechnologyModel.Instance.GetResearchChrList().Count < 3)
                {
                    if (workData.Schedule != DispatchType.None)
                    {
                        UnScheduleChr(chr, workData);
                    }
                    TechnologyModel.Instance.ScheduleChr(technologyReady, chr.ID);
                    return true;
                }
            }
        }

        return false;
    }

    //誊写
    private bool Writing(Character chr, WorkData workData)
    {
        var finishedId = BuildingModel.Instance.GetFinishedBuildingID(3);

        if (finishedId < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Writing)
        {
            return true;
        }
        if (!chr.CanWrite())
        {
            return false;
        }
        
        var classRoomData = ClassRoomModel.Instance.GetClassRoomData(finishedId);

        // schedule is the slot chosen by the class-room data, and ScheduleWriting uses it below.
        if (!classRoomData.TryGetAvailableWriteSchedule(chr, out var schedule))
        {
            return false;
        }

        if (workData.Schedule != DispatchType.None)
        {
            UnScheduleChr(chr, workData);
        }
        classRoomData.ScheduleWriting(chr.ID, schedule);
        return true;
    }

    //下厨
    private bool Cooking(Character chr, WorkData workData)
    {
        var finishedKitchen = BuildingModel.Instance.GetFinishedBuildingID(10);

        if (finishedKitchen < 0)
        {
            return false;
        }

        // A character whose schedule is already Cooking keeps it only while its actual Dispatch is
        // not None; otherwise false lets CheckSchedule try another job.
        if (workData.Schedule == DispatchType.Cooking)
        {
            return workData.Dispatch != DispatchType.None;
        }

        if (ProduceModel.Instance.TryScheduleChr(finishedKitchen, chr, workData))
        {
            return true;
        }

        return false;
    }

    //炼药
    private bool Alchemy(Character chr, WorkData workData)
    {
        var finishedDispensary = BuildingModel.Instance.GetFinishedBuildingID(6);

        if (finishedDispensary < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Alchemy)
        {
            return workData.Dispatch != DispatchType.None;
        }

        if (ProduceModel.Instance.TryScheduleChr(finishedDispensary, chr, workData))
        {
            return true;
        }

        return false;
    }

    //制衣
    private bool Tailor(Character chr, WorkData workData)
    {
        var finishedTailor = BuildingModel.Instance.GetFinishedBuildingID(17);

        if (finishedTailor < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Tailor)
        {
            return workData.Dispatch != DispatchType.None;
        }

        if (ProduceModel.Instance.TryScheduleChr(finishedTailor, chr, workData))
        {
            return true;
        }

        return false;
    }

    //手工艺
    private bool Handwork(Character chr, WorkData workData)
    {
        var finishedHandwork = BuildingModel.Instance.GetFinishedBuildingID(18);

        if (finishedHandwork < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Handwork)
        {
            return workData.Dispatch != DispatchType.None;
        }

        if (ProduceModel.Instance.TryScheduleChr(finishedHandwork, chr, workData))
        {
            return true;
        }

        return false;
    }

    //与工艺
    private bool Process(Character chr, WorkData workData)
    {
        var finishedWorkshop = BuildingModel.Instance.GetFinishedBuildingID(19);

        if (finishedWorkshop < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Process)
        {
            return workData.Dispatch != DispatchType.None;
        }

        if (ProduceModel.Instance.TryScheduleChr(finishedWorkshop, chr, workData))
        {
            return true;
        }

        return false;
    }

    //挖矿
    private bool Mine(Character chr, WorkData workData)
    {
        if (!StopeModel.Instance.mUserData.AutoSchedule)
        {
            return false;
        }

        var finishedID = BuildingModel.Instance.GetFinishedBuildingID(1);

        if (finishedID < 0)
        {
            return false;
        }
        
        var stopeData = StopeModel.Instance.GetStopeData();

        var curArea = stopeData.GetChrArea(chr.ID);
        string area = null;
        string order = null;

        // Candidate areas are ordered with the character's scheduled area first, when it exists,
        // then every other area, so the character stays in its area while that area still has
        // work.
        using var listScope = ListPool<StopeAreaData>.Block(out var areaDataList);
        var scheduleArea = StopeModel.Instance.GetChrScheduleArea(chr.ID);
        var scheduleAreaData = StopeModel.Instance.GetAreaData(scheduleArea);
        if (scheduleAreaData != null)
        {
            areaDataList.Add(scheduleAreaData);
        }
        
        var areaMap = StopeModel.Instance.GetAllAreaMap();
        foreach (var areaPair in areaMap)
        {
            if (areaPair.Key != scheduleArea)
            {
                areaDataList.Add(areaPair.Value);
            }
        }

        for (var j = 0; j < areaDataList.Count; j++)
        {
            var areaData = areaDataList[j];
            // Within an area, operations are tried from the last index to the first, and only
            // indexes present in AutoOperationList are used. For example, with three operations
            // and AutoOperationList {0, 2}, index 2 is tried, then index 0, and index 1 is never
            // tried. The first operation whose product has stock above zero is chosen.
            for (var k = StopeModel.Instance.mGameData.OperationList.Length - 1; k >= 0; k--)
            {
                if (!StopeModel.Instance.mUserData.AutoOperationList.Contains(k))
                {
                    continue;
                }

                var operation = StopeModel.Instance.mGameData.OperationList[k];
                if (areaData.ProductMap.TryGetValue(operation, out var productData))
                {
                    if (productData.Stock > 0)
                    {
                        area = areaData.ID;
                        order = operation;
                        break;
                    }
                }
            }

            // An area with no stocked operation is still chosen for prospecting when its total
            // reserve is above zero.
            if (string.IsNullOrEmpty(area) && areaData.GetTotalReserve() > 0)
            {
                area = areaData.ID;
                order = StopeModel.ProspectID;
            }

            if (!string.IsNullOrEmpty(area))
            {
                break;
            }
        }

        // When no area has work, a current miner is released; a character with another job keeps
        // it and false is returned.
        if (string.IsNullOrEmpty(area) || string.IsNullOrEmpty(order))
        {
            if (workData.Schedule == DispatchType.Mine)
            {
                UnScheduleChr(chr, workData);
            }
            return false;
        }

        // A current miner is updated in place. A new area also updates the remembered schedule
        // area, and within the same area the job changes only when the order differs from the one
        // recorded in WorkerMap.
        if (workData.Schedule == DispatchType.Mine)
        {
            if (area != curArea)
            {
                StopeModel.Instance.SetChrScheduleArea(chr.ID, area);
                stopeData.ChangeJob(chr.ID, area, order);
            }
            else
            {
                var curAreaData = StopeModel.Instance.GetAreaData(curArea);
                if (curAreaData.WorkerMap.TryGetValue(chr.ID, out var curOrder))
                {
                    if (curOrder != order)
                    {
                        stopeData.ChangeJob(chr.ID, area, order);
                    }
                }
            }
            return true;
        }
            
        if (workData.Schedule != DispatchType.None)
        {
            UnScheduleChr(chr, workData);
        }
        StopeModel.Instance.ScheduleChr(finishedID, chr.ID, area, order);
        return true;
    }

    /// <summary>
    /// Cutdown, Hunt and Gather are separate handlers so that AfterLoadGameData can bind each
    /// DispatchType name; all three use HandleExplore.
    /// </summary>
    private bool Cutdown(Character chr, WorkData workData)
    {
        return HandleExplore(chr, workData, DispatchType.Cutdown);
    }

    private bool Hunt(Character chr, WorkData workData)
    {
        return HandleExplore(chr, workData, DispatchType.Hunt);
    }

    private bool Gather (Character chr, WorkData workData)
    {
        return HandleExplore(chr, workData, DispatchType.Gather);
    }

    /// <summary>
    /// Forest jobs need automatic scheduling switched on in the forest data and a finished building
    /// found by GetFinishedBuildingID(15); DoExplore then does the placement.
    /// </summary>
    private bool HandleExplore(Character chr, WorkData workData, DispatchType dispatchType)
    {
        if (!ForestModel.Instance.mUserData.AutoSchedule)
        {
            return false;
        }

        var finishedForest = BuildingModel.Instance.GetFinishedBuildingID(15);
        if (finishedForest >= 0)
        {
            return DoExplore(chr, workData, finishedForest, dispatchType);
        }

        return false;
    }

    /// <summary>
    /// Finds a forest area with a free object for the given job and places the character there. It
    /// is public and is also called by ScheduleChr with a building chosen by hand. It returns false
    /// and releases a current worker of that type when every area is full.
    /// </summary>
    public bool DoExplore(Character chr, WorkData workData, int buildingID, DispatchType dispatchType)
    {
        var curWorkType = ForestModel.Instance.GetForestWorkTypeByDispatch((int)dispatchType);
        var scheduleData = GetScheduleData(chr.ID);

        // A character with no remembered area starts at the first area in the game data's initial
        // unlock list.
        if (string.IsNullOrEmpty(scheduleData.ForestArea))
        {
            scheduleData.ForestArea = ForestModel.Instance.mGameData.InitUnlockAreaList[0];
        }

        string targetArea = null;
        using var listScope = ListPool<ForestAreaData>.Block(out var areaList);
        var areaData = ForestModel.Instance.GetAreaData(scheduleData.ForestArea);
        areaList.Add(areaData);
        var workDataMap = ForestModel.Instance.GetAllWorkDataMap();
        var areaMap = ForestModel.Instance.GetAllAreaDataMap();
        foreach (var areaPair in areaMap)
        {
            if (areaPair.Key != scheduleData.ForestArea)
            {
                areaList.Add(areaPair.Value);
            }
        }

        for (var j = 0; j < areaList.Count; j++)
        {
            var forestAreaData = areaList[j];
            
            // An area has room when the total count of objects for this work type is greater than
            // the number of other characters on the same work there. For example, 3 objects and 2
            // other workers leaves room; 2 objects and 2 other workers does not. The character
            // itself is not counted, so its own place stays available.
            var forestTypeObjectList = forestAreaData.ObjMapList[curWorkType];

            var sum = 0;
            foreach(var pair in forestTypeObjectList)
            {
                sum += pair.Value;
            }

            var occupied = 0;
            foreach(var chrWorkPair in workDataMap)
            {
                var forestWorkData = chrWorkPair.Value;
                if (forestWorkData.AreaID == forestAreaData.ID
                    && forestWorkData.ChrID != chr.ID
                    && forestWorkData.ScheduledWork == curWorkType)
                {
                    occupied++;
                }
            }

            if (sum > occupied)
            {
                targetArea = forestAreaData.ID;
                break;
            }
        }

        if (string.IsNullOrEmpty(targetArea))
        {
            if (workData.Schedule == dispatchType)
            {
                UnScheduleChr(chr, workData);
            }
            return false;
        }

        // The chosen area is stored in the character's schedule data before any placement, so the
        // next search starts from it.
        scheduleData.ForestArea = targetArea;

        // A worker already on this job, in this area and on this work type, keeps its place and is
        // not scheduled again.
        if (workData.Schedule == dispatchType)
        {
            var workData2 = ForestModel.Instance.GetWorkData(chr.ID);
            if (scheduleData.ForestArea == workData2.AreaID && workData2.ScheduledWork == curWorkType)
            {
                return true;
            }
        }

        if (!string.IsNullOrEmpty(targetArea))
        {
            if (workData.Schedule != DispatchType.None)
            {
                UnScheduleChr(chr, workData);
            }
            // Food preparation is cancelled and prepared again for this character before
            // ForestModel places it.
            ForestModel.Instance.CancelPrepare();
            ForestModel.Instance.PrepareFood(chr);
            ForestModel.Instance.ScheduleChr(buildingID, chr.ID, scheduleData.ForestArea, (int)dispatchType);
            return true;
        }

        return false;
    }

    //训练
    private bool Train(Character chr, WorkData workData)
    {
        var finishedId = BuildingModel.Instance.GetFinishedBuildingID(4);

        if (finishedId < 0)
        {
            return false;
        }

        var trainingMartialID = chr.GetTrainingMartialID();
        var targetMartialID = trainingMartialID;
        if (chr.GetMartialPotentialUpgrades(trainingMartialID, false, out var err) <= 0)
        {
            //检查当前是否有可修炼的武学
            targetMartialID = chr.GetNextTrainMartialID();
        }

        // When the target changes, this pass only records the new training skill and returns true
        // when there is one; it does not call TrainingRoomModel here.
        if (targetMartialID != trainingMartialID)
        {
            //修炼武功可以突破时重新选择修炼武功
            chr.SetTrainingMartialID(targetMartialID);

            return !string.IsNullOrEmpty(targetMartialID);
        }

        // An empty target means nothing can be trained. A skill that can be learned is learned and
        // set as the training skill, and true is returned without placing the character in a room
        // on this pass.
        if (string.IsNullOrEmpty(targetMartialID))
        {
            //跳过习武，寻找可学习武功
            var newLearnMartialID = chr.GetNextLearnMartialID();
            if (newLearnMartialID != null)
            {
                chr.LearnMartialSkill(newLearnMartialID);
                chr.SetTrainingMartialID(newLearnMartialID);
                return true;
            }

            return false;
        }

        // The character is placed in the training room only when the target equals the current
        // training skill.
        if (workData.Schedule == DispatchType.Train)
        {
            return true;
        }
        if (workData.Schedule != DispatchType.None)
        {
            UnScheduleChr(chr, workData);
        }
        TrainingRoomModel.Instance.ScheduleChr(finishedId, chr.ID, targetMartialID);
        
        return true;
    }

    //读书
    private bool Reading(Character chr, WorkData workData)
    {
        var finishedClassRoom = BuildingModel.Instance.GetFinishedBuildingID(3);

        if (finishedClassRoom < 0)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Reading)
        {
            return true;
        }

        // The null-conditional operator lets a character without player data reach the check with
        // a null ID.
        var curKnowledgeID = chr.playerData?.KnowledgeID;

        if (!chr.IsKnowledgeUpgradable(curKnowledgeID) && ! chr.TrySetNextUpgradableKnowledgeID())
        {
            return false;
        }
        
        if (workData.Schedule != DispatchType.None)
        {
            UnScheduleChr(chr, workData);
        }
        ClassRoomModel.Instance.ScheduleReading(finishedClassRoom, chr);

        return true;
    }

    //打坐
    private bool Zazen(Character chr, WorkData workData)
    {
        var rootData = ChannelModel.Instance.GetChannelRootData(chr.ID);
        if (rootData.Zhenqi >= CharacterModel.Instance.mGameData.MaxZhenqi)
        {
            return false;
        }

        if (workData.Schedule == DispatchType.Zazen)
        {
            return true;
        }
        
        var quietroom = QuietroomModel.Instance.GetEmptyRoom();
        if (quietroom != null)
        {
            if (workData.Schedule != DispatchType.None)
            {
                UnScheduleChr(chr, workData);
            }
            QuietroomModel.Instance.ScheduleChr(quietroom.ID, chr.ID);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Releases the character from the job in its Schedule by calling the model that owns that job.
    /// A character whose Dispatch is Sleeping is also released from its house. Every handler above
    /// calls this before it assigns a new job, so this switch must cover any job type those
    /// handlers can leave behind.
    /// </summary>
    public void UnScheduleChr(Character chr, WorkData workData)
    {
        switch (workData.Schedule)
        {
            case DispatchType.MedicalCare:
                ClinicModel.Instance.UnScheduleDoctor(chr.ID);
                break;
            case DispatchType.Lying:
            case DispatchType.SeeDoctor:
                ClinicModel.Instance.UnSchedulePatient(chr.ID);
                break;
            case DispatchType.Cultivate:
                FarmModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Cooking:
                KitchenModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Build:
                // A building ID of -1 means no building is attached, and the job is cleared
                // through CharacterModel. With a building at BuildStatus 0, construction is
                // cancelled and the construction panel is closed.
                if (workData.ScheduleBuildingID != -1)
                {
                    var buildingData = BuildingModel.Instance.GetBuildingDataByID(workData.ScheduleBuildingID);
                    if (buildingData.BuildStatus == 0)
                    {
                        BuildingModel.Instance.UnScheduleConstruction(workData.ScheduleBuildingID, chr.ID);
                        UIManager.Instance.CloseUnique(PanelEnum.BuildingConstruction);
                    }
                }
                else
                {
                    CharacterModel.Instance.UnScheduleChr(chr.ID);
                }
                break;
            case DispatchType.Clear:
                ObstacleModel.Instance.Unschedule(chr.ID);
                break;
            case DispatchType.Technology:
                MainHallModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Writing:
                ClassRoomModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Alchemy:
                DispensaryModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Tailor:
                TailorModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Handwork:
                HandworkModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Process:
                WorkshopModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Mine:
                StopeModel.Instance.UnScheduleChr(chr.ID);
                break;
            // All four forest job types are released by ForestModel in the same way.
            case DispatchType.Explore:
                ForestModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Cutdown:
                ForestModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Hunt:
                ForestModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Gather:
                ForestModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Train:
                TrainingRoomModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.Zazen:
                QuietroomModel.Instance.UnScheduleChr(chr.ID);
                break;
            case DispatchType.MakeWine:
                WineWorkshopModel.Instance.UnScheduleChr(chr.ID);
                break;
            // Other job types are released through the model registered for the building's InfoID;
            // CharacterModel is used when no such model exists or no building is attached.
            default:
                if (workData.ScheduleBuildingID != -1)
                {
                    var buildingData = BuildingModel.Instance.GetBuildingDataByID(workData.ScheduleBuildingID);
                    if (buildingData.BuildStatus == 0)
                    {
                        BuildingModel.Instance.UnScheduleConstruction(workData.ScheduleBuildingID, chr.ID);
                        UIManager.Instance.CloseUnique(PanelEnum.BuildingConstruction);
                    }
                    else
                    {
                        var model = BuildingModel.Instance.GetModel(buildingData.InfoID);
                        if (model != null)
                        {
                            model.UnScheduleChr(chr.ID);
                        }
                        else
                        {
                            CharacterModel.Instance.UnScheduleChr(chr.ID);
                        }
                    }
                }
                else
                {
                    CharacterModel.Instance.UnScheduleChr(chr.ID);
                }
                break;
        }

        if (workData.Dispatch == DispatchType.Sleeping)
        {
            HouseModel.Instance.UnScheduleChr(chr.ID);
        }
    }

    /// <summary>
    /// Looks up the character and work data by ID and does nothing when either is missing; the
    /// eviction steps in ScheduleChr use this overload.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        var workData = SchoolModel.Instance.GetWorkData(chrID);
        if (chr != null && workData != null)
        {
            UnScheduleChr(chr, workData);
        }
    }

    /// <summary>
    /// Assigns a character to the job dispatchType at buildingID at a player's request. Some cases
    /// first remove an existing worker to make room, and failures write a localized system record.
    /// Cases that end with break fall through to the final return of false.
    /// </summary>
    public bool ScheduleChr(int chrID, int buildingID, int dispatchType)
    {
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        var buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        var workData = SchoolModel.Instance.GetWorkData(chrID);
        var dispatchInfo = CharacterModel.Instance.GetDispatchInfo(dispatchType);

        if (chr != null && workData != null)
        {
            // The skill check comes first for every type and logs the character's name, because a
            // job set by hand can ask for something the character cannot do.
            if (!chr.CanWork(dispatchType))
            {
                //单独控制调度时可能发生 需显示log
                var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoMatchedSkill, chr.GetName());
                RecordModel.Instance.AddRecord(RecordType.System, text);

                return false;
            }

            var scheduleType = (DispatchType)dispatchType;

            switch (scheduleType)
            {
                case DispatchType.MedicalCare:
                    // A random existing doctor is released first, so with one doctor in place the
                    // DoctorDataMap count check in MedicalCare no longer blocks this character.
                    if (ClinicModel.Instance.mUserData.DoctorDataMap.Count > 0)
                    {
                        var firstDoctorId = ClinicModel.Instance.mUserData.DoctorDataMap.GetRandomKey();
                        ClinicModel.Instance.UnScheduleDoctor(firstDoctorId);
                    }
                    if (MedicalCare(chr, workData))
                    {
                        return true;
                    }

                    var text0 = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoPatient);
                    RecordModel.Instance.AddRecord(RecordType.System, text0);
                    break;
                case DispatchType.Lying:
                case DispatchType.SeeDoctor:
                    {
                        // Manual bed rest and doctor visits are refused only when the character
                        // has no injury and no poison. No medicine check is made, and the
                        // character is placed at the chosen building.
                        if ((chr.InjuryMap == null || chr.InjuryMap.Count == 0)
                            && (chr.PoisonList == null || chr.PoisonList.Count == 0))
                        {
                            var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoInjuryLying);
                            RecordModel.Instance.AddRecord(RecordType.System, text);

                            return false;
                        }

                        var last = buildingID;
                        ClinicModel.Instance.SchedulePatient(chr.ID, last);

                        return true;
                    }
                case DispatchType.Cultivate:
                    // A random current farmer is released first so that the slot search below can
                    // find room. Unlike Cultivate, this path reads the farm data without a null
                    // check.
                    if (FarmModel.Instance.mUserData.Data.DispatchedChrMap.Count > 0)
                    {
                        var firstChrId = FarmModel.Instance.mUserData.Data.DispatchedChrMap.GetRandomKey();
                        UnScheduleChr(firstChrId);
                    }
                    var slotId = FarmModel.Instance.CanWork();
                    if (slotId >= 0)
                    {
                        if (workData.Schedule != DispatchType.None)
                        {
                            UnScheduleChr(chr, workData);
                        }
                        FarmModel.Instance.ScheduleChr(buildingID, chr.ID, slotId);
                        return true;
                    }
                    break;
                case DispatchType.Build:
                    if (buildingData.BuildStatus == 0)
                    {
                        if (workData.Schedule != DispatchType.None)
                        {
                            UnScheduleChr(chr, workData);
                        }

                        BuildingModel.Instance.ScheduleConstruction(buildingData.ID, chr.ID);
                        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingData.ID);
                    }
                    break;
                case DispatchType.Technology:
                    {
                        var researchID = TechnologyModel.Instance.GetCurResearch();
                        if (!string.IsNullOrEmpty(researchID))
                        {
                            // A random researcher is released first. With 3 researchers this
                            // leaves 2, so the limit test below lets the chosen character join.
                            if (TechnologyModel.Instance.GetResearchChrList().Count > 0)
                            {
                                var chrTemp = Extension.GetRandomValue(TechnologyModel.Instance.GetResearchChrList());

                                UnScheduleChr(chrTemp);
                            }

                            if (workData.Schedule == DispatchType.Technology)
                            {
                                return true;
                            }

                            if (TechnologyModel.Instance.GetResearchChrList().Count < 3)
                            {
                                if (workData.Schedule != DispatchType.None)
                                {
                                    UnScheduleChr(chr, workData);
                                }
                                TechnologyModel.Instance.ScheduleChr(buildingID, chr.ID);
                                return true;
                            }
                            else
                            {
                                RecordModel.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("700"));
                                return false;
                            }
                        }
                        else
                        {
                            RecordModel.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("699"));
                            return false;
                        }

                    }
                case DispatchType.Alchemy:
                case DispatchType.Cooking:
                case DispatchType.Tailor:
                case DispatchType.Handwork:
                case DispatchType.Process:
                    {
                        // When the character already has this production Dispatch, false is
                        // returned and nothing is changed.
                        if (workData.Dispatch == scheduleType)
                        {
                            return false;
                        }

                        if (ProduceModel.Instance.TryScheduleChr(buildingID, chr, workData))
                        {
                            return true;
                        }

                        var text3 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NothingToProduce, dispatchInfo.GetName());
                        RecordModel.Instance.AddRecord(RecordType.System, text3);

                        return false;
                    }
                // Uses the same area and operation search as Mine, but places the character at the
                // building chosen by hand, and it ignores the automatic-scheduling switch.
                case DispatchType.Mine:
                    {
                        var stopeData = StopeModel.Instance.GetStopeData();

                        var curArea = stopeData.GetChrArea(chr.ID);
                        string area = null;
                        string order = null;

                        using var listScope = ListPool<StopeAreaData>.Block(out var areaDataList);
                        var scheduleArea = StopeModel.Instance.GetChrScheduleArea(chr.ID);
                        var scheduleAreaData = StopeModel.Instance.GetAreaData(scheduleArea);
                        if (scheduleAreaData != null)
                        {
                            areaDataList.Add(scheduleAreaData);
                        }
                        
                        var areaMap = StopeModel.Instance.GetAllAreaMap();
                        foreach (var areaPair in areaMap)
                        {
                            if (areaPair.Key != scheduleArea)
                            {
                                areaDataList.Add(areaPair.Value);
                            }
                        }

                        for (var j = 0; j < areaDataList.Count; j++)
                        {
                            var areaData = areaDataList[j];
                            for (var k = StopeModel.Instance.mGameData.OperationList.Length - 1; k >= 0; k--)
                            {
                                if (!StopeModel.Instance.mUserData.AutoOperationList.Contains(k)) continue;

                                var operation = StopeModel.Instance.mGameData.OperationList[k];
                                if (areaData.ProductMap.TryGetValue(operation, out var productData))
                                {
                                    if (productData.Stock > 0)
                                    {
                                        area = areaData.ID;
                                        order = operation;
                                        break;
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(area) && areaData.GetTotalReserve() > 0)
                            {
                                area = areaData.ID;
                                order = StopeModel.ProspectID;
                            }

                            if (!string.IsNullOrEmpty(area))
                            {
                                break;
                            }
                        }

                        if (string.IsNullOrEmpty(area) || string.IsNullOrEmpty(order))
                        {
                            if (workData.Schedule == DispatchType.Mine)
                            {
                                UnScheduleChr(chr, workData);
                            }
                            return false;
                        }

                        if (workData.Schedule == DispatchType.Mine)
                        {
                            if (area != curArea)
                            {
                                StopeModel.Instance.SetChrScheduleArea(chr.ID, area);
                                stopeData.ChangeJob(chr.ID, area, order);
                            }
                            else
                            {

                                var curAreaData = StopeModel.Instance.GetAreaData(curArea);
                                if (curAreaData.WorkerMap.TryGetValue(chr.ID, out var curOrder))
                                {
                                    if (curOrder != order)
                                    {
                                        stopeData.ChangeJob(chr.ID, area, order);
                                    }
                                }
                            }

                            return true;
                        }

                        if (workData.Schedule != DispatchType.None)
                        {
                            UnScheduleChr(chr, workData);
                        }
                        StopeModel.Instance.ScheduleChr(buildingID, chr.ID, area, order);
                        break;
                    }
                case DispatchType.Cutdown:
                    return DoExplore(chr, workData, buildingID, DispatchType.Cutdown);
                case DispatchType.Hunt:
                    return DoExplore(chr, workData, buildingID, DispatchType.Hunt);
                case DispatchType.Gather:
                    return DoExplore(chr, workData, buildingID, DispatchType.Gather);
                case DispatchType.Train:
                    {
                        var trainingMartialID = chr.GetTrainingMartialID();
                        var targetMartialID = trainingMartialID;
                        // Same choice of training skill as Train, but the character is placed at
                        // once with the given building. A skill that could only be learned is not
                        // used here.
                        if (chr.GetMartialPotentialUpgrades(trainingMartialID, false, out var err) <= 0)
                        {
                            //检查当前是否有可修炼的武学
                            targetMartialID = chr.GetNextTrainMartialID();
                        }

                        if (!string.IsNullOrEmpty(targetMartialID))
                        {
                            TrainingRoomModel.Instance.ScheduleChr(buildingID, chr.ID, targetMartialID);
                            return true;
                        }

                        var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoMartialCanTrain);
                        RecordModel.Instance.AddRecord(RecordType.System, text);
                        return false;
                    }
                case DispatchType.Reading:
                    {
                        if (chr.IsKnowledgeUpgradable(chr.playerData.KnowledgeID) || chr.TrySetNextUpgradableKnowledgeID())
                        {
                            ClassRoomModel.Instance.ScheduleReading(buildingID, chr);
                            return true;
                        }

                        var text = Singleton<LocalizationManager>.Instance.GetText("1192");
                        RecordModel.Instance.AddRecord(RecordType.System, text);

                        return false;
                    }
                case DispatchType.Zazen:
                    {
                        var rootData = ChannelModel.Instance.GetChannelRootData(chr.ID);
                        if (rootData.Zhenqi >= CharacterModel.Instance.mGameData.MaxZhenqi)
                        {
                            var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.ZhenqiFull);
                            RecordModel.Instance.AddRecord(RecordType.System, text);
                            return false;
                        }

                        if (workData.Schedule == DispatchType.Zazen)
                        {
                            return true;
                        }
                        
                        // Targets the chosen quiet room rather than any empty one; a ChrID of 0 or
                        // more means the room is occupied, and that occupant is released first.
                        var quietroom = QuietroomModel.Instance.GetQuietroomData(buildingID);
                        if (quietroom != null)
                        {
                            if (quietroom.ChrID >= 0)
                            {
                                UnScheduleChr(quietroom.ChrID);
                            }
                            if (workData.Schedule != DispatchType.None)
                            {
                                UnScheduleChr(chr, workData);
                            }
                            QuietroomModel.Instance.ScheduleChr(quietroom.ID, chr.ID);
                            return true;
                        }

                        break;
                    }
                default:
                    {
                        // For any other type, this path releases the character's current building
                        // or job and returns false without making a new assignment.
                        if (workData.ScheduleBuildingID != -1)
                        {
                            var workBuilding = BuildingModel.Instance.GetBuildingDataByID(workData.ScheduleBuildingID);
                            if (workBuilding.BuildStatus == 0)
                            {
                                BuildingModel.Instance.UnScheduleConstruction(workData.ScheduleBuildingID, chr.ID);
                                UIManager.Instance.CloseUnique(PanelEnum.BuildingConstruction);
                            }
                            else
                            {
                                var buildingModel = BuildingModel.Instance.GetModel(workBuilding.InfoID);
                                if (buildingModel != null)
                                {
                                    buildingModel.UnScheduleChr(chr.ID);
                                }
                                else
                                {
                                    CharacterModel.Instance.UnScheduleChr(chr.ID);
                                }
                            }
                        }
                        else
                        {
                            CharacterModel.Instance.UnScheduleChr(chr.ID);
                        }
                        break;
                    }
            }
        }

        return false;
    }

    /// <summary>
    /// Relies on the numeric order of DispatchType: every value from Cutdown to Gather inclusive
    /// counts as a forest job.
    /// </summary>
    public bool IsScheduleExplore(DispatchType scheduleType)
    {
        var result = scheduleType >= DispatchType.Cutdown && scheduleType <= DispatchType.Gather;
        return result;
    }

    /// <summary>
    /// Nothing is saved per mod for this model.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {

    }

    /// <summary>
    /// Reports no mod files, so the mod loader has nothing to read for this model.
    /// </summary>
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }
    void IModel.LoadModGameData(ModInfo modInfo)
    {

    }
}

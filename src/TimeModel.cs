/*
 * Keeps the game clock, calendar, season and weather, and turns clock values into display text.
 * Update advances a seconds counter in the user data by real frame time times two multipliers
 * while the clock is unpaused. UpdateTime then works out whether a quarter (15 game minutes) has
 * passed and, if so, handles day and season rollover, rolls the weather, records announcements and
 * fires time events. LateUpdate broadcasts the late events and runs the autosave timer. Setting
 * PlayerTimeScale above zero and TimeStop to 0 is what starts the clock; loading or unloading user
 * data pauses it again.
 */
using System;
using Custom;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TimeModel : ModelBase<TimeModel>, IModel
{
    private ILogService mLogService;

    public TimeUserData mUserData;

    public TimeGameData mGameData;

    /// <summary>
    /// One-based count of game days reached so far, taken from whole days of the seconds counter
    /// plus one; UpdateTime compares against it to detect day changes.
    /// </summary>
    private int totalDays;

    /// <summary>
    /// 玩家设置的时间倍率
    /// </summary>
    public int PlayerTimeScale { get; set; }

    /// <summary>
    /// 游戏开始到现在度过的刻钟总数
    /// </summary>
    public int TotalQuarters => mUserData.TotalQuarters;

    /// <summary>
    /// 游戏开始到现在度过的天数总数
    /// </summary>
    public int TotalDays => totalDays;

    /// <summary>
    /// 游戏开始到现在度过的分钟总数
    /// </summary>
    public int TotalMinutes => mUserData.TotalMinutes;

    /// <summary>
    /// 每帧现实流逝的时间
    /// </summary>
    public float DeltaTime { get; private set; }

    /// <summary>
    /// 每帧游戏流逝的时间
    /// </summary>
    public float DeltaGameTime { get; private set; }

    /// <summary>
    /// 距上次自动存档经过的时间
    /// </summary>
    public float SaveElapsedTime;

    /// <summary>
    /// 获取游戏当前时间
    /// </summary>
    public GameDateTime GameDateTime
    {
        get
        {
            return mUserData.GameDateTime;
        }
    }

    /// <summary>
    /// 获取游戏流逝时间的乘数
    /// </summary>
    public int TimeScale => mGameData.TimeScale;

    /// <summary>
    /// 时间暂停状态，1为暂停
    /// </summary>
    public int TimeStop
    {
        get;
        set;
    }

    /// <summary>
    /// 本帧是否经过了刻钟
    /// </summary>
    private bool QuarterChanged;

    /// <summary>
    /// 待触发时间事件标志
    /// </summary>
    private bool EventTriggerFlag;

    /// <summary>
    /// Subscribes to the new-game step so the time triggers fire once at the start of a new game,
    /// and leaves the clock paused until other code sets TimeStop to 0.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Time";

        EventDispatcher.AddListener("NewGameStepOne", NewGameStepOne);

        TimeStop = 1;
    }

    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Time, out mGameData))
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

    /// <summary>
    /// A null path starts a fresh game clock; otherwise the saved TimeUserData is loaded, and a
    /// failed load flags verification failure and returns before the runtime state below is reset.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // 存档文件读取
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<TimeUserData>(mName, DataType.User, path);

            if (mUserData == null)
            {
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            // A fresh game starts at 06:00 of the first day; only the hour and minute of this
            // value are used.
            DateTime gameStartTime = new DateTime(1, 1, 1, 6, 0, 0);

            mUserData = new TimeUserData();
            mUserData.Season = 0;
            mUserData.Weather = 0;
            mUserData.GameDateTime = new GameDateTime();

            int hours = gameStartTime.Hour;
            int minutes = gameStartTime.Minute;

            // The clock counts game seconds from the start, so 06:00 becomes (6 * 60 + 0) * 60 =
            // 21600.
            mUserData.mGameNow = ((hours * 60) + minutes) * 60;

            mUserData.GameDateTime.UpdateTime(mUserData.mGameNow);
            mUserData.TotalQuarters = CalcTotalQuarters(mUserData.GameDateTime);
            // Example: with the counters seeded from 06:00, the minute total is simply the quarter
            // total times 15.
            mUserData.TotalMinutes = mUserData.TotalQuarters * 15;
        }
 
        // Seconds are scaled by 1e7 because TimeSpan counts 100-nanosecond ticks. For 21600
        // seconds TotalDays is 0.25, so totalDays starts at 1.
        var totalTime = new TimeSpan(Convert.ToInt64(mUserData.mGameNow * 1e7));
        totalDays = (int)totalTime.TotalDays + 1;

        // Player speed 0 plus TimeStop 1 leaves the clock stopped after every load until something
        // resumes it.
        PlayerTimeScale = 0;
        TimeStop = 1;
        EventTriggerFlag = false;
        SaveElapsedTime = 0;
    }

    void IModel.AfterLoadUserData()
    {

    }

    void IModel.UnloadUserData()
    {
        TimeStop = 1;
        mUserData = null;
        EventTriggerFlag = false;
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User,
            path);
    }

    /// <summary>
    /// Does nothing until a save is loaded. Events that AddTime deferred while stopped fire first,
    /// before this frame's advance. Example: deltaTime 0.02, TimeScale 60 and PlayerTimeScale 2 add
    /// 2.4 game seconds, and DeltaGameTime becomes 0.04 game minutes.
    /// </summary>
    private void Update()
    {
        if (!GameTempValue.SaveFileLoaded) return;

        QuarterChanged = false; // 重置每帧的刻钟更新标志

        if (TimeStop == 0 && PlayerTimeScale > 0)
        {
            if (EventTriggerFlag)
            {
                EventTriggerFlag = false;
                TriggerTimeEvent();
            }

            DeltaTime = Time.deltaTime;
            var timeAdd = Time.deltaTime * mGameData.TimeScale * PlayerTimeScale;

            DeltaGameTime = timeAdd / 60.0f;
            mUserData.mGameNow += timeAdd;

            EventDispatcher.Broadcast("GameUpdate");

            UpdateTime();
        }
    }

    /// <summary>
    /// Runs after every Update, so QuarterChanged still holds the value UpdateTime set this frame;
    /// Update clears it at the start of the next frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!GameTempValue.SaveFileLoaded)
            return;

        if (QuarterChanged)
        {
            EventDispatcher.Broadcast("Time.LateUpdateQuarter");
        }
        if (TimeStop == 0)
        {
            if (PlayerTimeScale > 0)
            {
                EventDispatcher.Broadcast("Time.LateGameUpdate");
            }
        }
        EventDispatcher.Broadcast("Time.LateUpdate");
        // 自动存档
        if (!GameTempValue.IsOverture && !GameTempValue.EndingGame
            && (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty == GameDifficulty.Master
            || GlobalUserSettingManager.Setting.AutoSave))
        {
            // The timer grows even while the clock is paused. It resets only when a save starts,
            // so a due save waits until the clock runs and the main panel is open and uncovered.
            SaveElapsedTime += Time.deltaTime;

            // Master difficulty uses a fixed 1800 seconds of real time; otherwise the setting's
            // ArchiveInterval is multiplied by 60.
            var arc = SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty == GameDifficulty.Master ? 
                1800 : GlobalUserSettingManager.Setting.ArchiveInterval * 60;

            if (SaveElapsedTime >= arc)
            {
                if (TimeStop == 0)
                {
                    PanelBase main = SingletonMonoBehaviour<UIManager>.Instance.GetUniquePanel(PanelEnum.Main);

                    PanelBase panel;
                    if (main != null && main.isOpen 
                        && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(main,out panel))
                    {
                        SaveElapsedTime = 0;
                        StartCoroutine(SingletonMonoBehaviour<ArchiveModel>.Instance.SaveAutoData());
                    }
                }
            }
        }
    }

    /// <summary>
    /// 判断现在的时间是否应流逝
    /// </summary>
    public bool Running()
    {
        return TimeStop == 0 && PlayerTimeScale > 0;
    }

    /// <summary>
    /// Fires the current-time trigger before the elapsed-time trigger, the reverse of
    /// TriggerTimeEvent, using one pooled context returned afterwards.
    /// </summary>
    private void NewGameStepOne()
    {
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.TimeEvent, context);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.ElapsedTimeEvent, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    /// <summary>
    /// 计算游戏进行到某个时间点时共计进行的刻钟数
    /// </summary>
    public int CalcTotalQuarters(GameDateTime gameDateTime)
    {
        // Uses 96 quarters per day, 30 days per month and 120 days per year. A zero year, month or
        // day, or an hour of 24, means "use the current clock's value". Odd hours add Quarters,
        // even hours add Quarters minus 4.
        int totalQuarters = 0;
        totalQuarters += ((gameDateTime.Years == 0 ? mUserData.GameDateTime.Years : gameDateTime.Years) - 1) * 120 * 4 * 24;
        totalQuarters += ((gameDateTime.Months == 0 ? mUserData.GameDateTime.Months : gameDateTime.Months) - 1) * 30 * 4 * 24;
        totalQuarters += ((gameDateTime.Days == 0 ? mUserData.GameDateTime.Days : gameDateTime.Days) - 1) * 4 * 24;

        int hour = gameDateTime.Hours == 24 ? mUserData.GameDateTime.Hours : gameDateTime.Hours;
        totalQuarters += hour * 4;

        if (hour % 2 == 1)
        {
            totalQuarters += gameDateTime.Quarters;
        }
        else
        {
            totalQuarters += (gameDateTime.Quarters - 4);
        }

        return totalQuarters;
    }

    /// <summary>
    /// 计算游戏进行到某个时间点时共计进行的刻钟数
    /// </summary>
    public int CalcTotalQuarters(int timeNumber)
    {
        // Unpacks a packed number laid out as Y MM? No: year = n / 1000000, month = next digit,
        // day = next two digits, hour = next two, quarter = last digit. Zero becomes 230, which is
        // hour 23 and quarter 0 of the current day.
        if (timeNumber == 0)
        {
            timeNumber = 230;
        }
        // Example: 1203052 gives year 1, month 2, day 3, hour 5 and quarter 2, so the total is 0 +
        // 2880 + 192 + 20 + 2 = 3094 quarters (hour 5 is odd).
        int year = timeNumber / 1000000;
        timeNumber %= 1000000;
        int month = timeNumber / 100000;
        timeNumber %= 100000;
        int day = timeNumber / 1000;
        timeNumber %= 1000;
        int hour = timeNumber / 10;
        int quarters = timeNumber % 10;

        int totalQuarters = 0;
        totalQuarters += ((year == 0 ? mUserData.GameDateTime.Years : year) - 1) * 120 * 4 * 24;
        totalQuarters += ((month == 0 ? mUserData.GameDateTime.Months : month) - 1) * 30 * 4 * 24;
        totalQuarters += ((day == 0 ? mUserData.GameDateTime.Days : day) - 1) * 4 * 24;

        int hours = hour == 24 ? mUserData.GameDateTime.Hours : hour;
        totalQuarters += hours * 4;

        if (hours % 2 == 1)
        {
            totalQuarters += quarters;
        }
        else
        {
            totalQuarters += (quarters - 4);
        }

        return totalQuarters;
    }

    /// <summary>
    /// Uses the same packed layout as CalcTotalQuarters(int) but stores the parts as they are; zero
    /// fields stay zero here.
    /// </summary>
    public GameDateTime ConvertToGameDateTime(int number)
    {
        GameDateTime gameDateTime = new GameDateTime();
        gameDateTime.Years = number / 1000000;
        number %= 1000000;
        gameDateTime.Months = number / 100000;
        number %= 100000;
        gameDateTime.Days = number / 1000;
        number %= 1000;
        gameDateTime.Hours = number / 10;
        gameDateTime.Quarters = number % 10;

        return gameDateTime;
    }

    /// <summary>
    /// 获取时长对应的中文表达
    /// </summary>
    public string GetDurationChineseDate(int duration, TimeUnit durationUnit, TimeUnit targetUnit)
    {
        // 转成秒
        if (durationUnit == TimeUnit.Minute)
        {
            duration *= 60;
        }
        else if (durationUnit == TimeUnit.Quater)
        {
            duration *= 900;
        }
        else if (durationUnit == TimeUnit.Hour)
        {
            duration *= 3600;
        }
        else if (durationUnit == TimeUnit.Day)
        {
            duration *= 86400;
        }

        var builder = Util.GetStringBuilder();

        // Every unit is first turned into seconds; the first unit matching targetUnit ends the
        // text with a rounded-up value. Example: 100 minutes is 6000 seconds; target Quater gives
        // "1时" then ceil(2400 / 900) = "3刻", so the result is "1时3刻".
        float day = duration / 86400f;
        if (targetUnit == TimeUnit.Day)
        {
            builder.Append(Mathf.CeilToInt(day));
            builder.Append("天");
            return builder.ToString();
        }

        if ((int)day > 0)
        {
            builder.Append((int)day);
            builder.Append("天");
        }

        duration = duration % 86400;

        float hour = duration / 3600f;
        if (targetUnit == TimeUnit.Hour)
        {
            builder.Append(Mathf.CeilToInt(hour));
            builder.Append("时");
            return builder.ToString();
        }

        if ((int)hour > 0)
        {
            builder.Append((int)hour);
            builder.Append("时");
        }

        duration = duration % 3600;
        if (targetUnit == TimeUnit.Quater)
        {
            builder.Append(Mathf.CeilToInt(duration / 900f));
            builder.Append("刻");
            return builder.ToString();
        }

        float min = duration / 60f;
        if (targetUnit == TimeUnit.Minute)
        {
            builder.Append(Mathf.CeilToInt(min));
            builder.Append("分");
            return builder.ToString();
        }

        // Reached for any other target unit and writes the whole minutes and the leftover seconds,
        // so 100 minutes gives "1时40分0秒".
        builder.Append((int)min);
        builder.Append("分");

        builder.Append(duration % 60);
        builder.Append("秒");

        var result = builder.ToString();
        Util.RecycleStringBuiler(builder);
        return result;
    }

    /// <summary>
    /// 获得总刻钟对应的时长。按天、时辰、刻划分
    /// </summary>
    public string GetDurationChineseDate(int totalQuarters)
    {
        var builder = Util.GetStringBuilder();

        // One day is 96 quarters and one 时辰 is 8 quarters (two hours). Example: 100 becomes 1 day
        // with 4 quarters left, and 0 hour units, so only the day and 刻 parts appear; zero gives
        // an empty string.
        int day = totalQuarters / 96;
        if (day > 0)
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetChineseNumber(day)).Append("天");
        }

        totalQuarters %= 96;

        int hour = totalQuarters / 8;
        if (hour > 0)
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetChineseNumber(hour)).Append("时辰");
        }

        totalQuarters %= 8;
        if (totalQuarters > 0)
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetChineseNumber(totalQuarters)).Append("刻");
        }

        var result = builder.ToString();
        Util.RecycleStringBuiler(builder);
        return result;
    }

    /// <summary>
    /// 转换为中文日期格式
    /// </summary>
    public string ConvertToChineseDate(int number)
    {
        using (var _ = ListPool<int>.Block(out var nums))
        {
            // The divider steps 1000000, 100000, 1000, 10, 1 to split year, month, two-digit day,
            // two-digit hour and quarter. Example: 1203052 gives 1, 2, 3, 5, 2.
            int divider = 1000000;
            for (int i = 0; i < 5; ++i)
            {
                nums.Add(number / divider);
                number %= divider;
                if (i == 3 || i == 0)
                {
                    divider /= 10;
                }
                else
                {
                    divider /= 100;
                }
            }

            string season = "0";
            if (nums[1] != 0)
            {
                // Month 0 keeps the literal "0" instead of a season name; otherwise month N reads
                // SeasonInfos[N - 1].
                season = Singleton<LocalizationManager>.Instance.GetText(mGameData.SeasonInfos[nums[1] - 1].NameID);
            }
            var timeText = Singleton<LocalizationManager>.Instance.GetText(ConstText.ChineseTimeWithoutColor);
            var result = string.Format(timeText, nums[0], season, nums[2], Singleton<LocalizationManager>.Instance.GetChineseHour(nums[3]), Singleton<LocalizationManager>.Instance.GetChineseQuarter(nums[4]));
            return result;
        }
    }

    /// <summary>
    /// 转换为简短的中文日期格式
    /// </summary>
    public string ConvertToShortChineseDate(int number)
    {
        using (var _ = ListPool<int>.Block(out var nums))
        {
            // The divider steps 1000, 100, 1 to split year, month and two-digit day. Example: 1203
            // gives 1, 2, 3.
            int divider = 1000;
            for (int i = 0; i < 3; ++i)
            {
                nums.Add(number / divider);
                number %= divider;
                if (i == 0)
                {
                    divider /= 10;
                }
                else
                {
                    divider /= 100;
                }
            }

            string season = "0";
            if (nums[1] != 0)
            {
                season = Singleton<LocalizationManager>.Instance.GetText(mGameData.SeasonInfos[nums[1] - 1].NameID);
            }
            var timeText = Singleton<LocalizationManager>.Instance.GetText(ConstText.ChineseTimeWithoutColor);
            var result = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ShortChineseDate, nums[0].ToString(), season, nums[2].ToString());
            return result;
        }
    }

    /// <summary>
    /// 调试命令调用，设置格式为 SetWeather(Int)
    /// </summary>
    public void SetWeather(int weather)
    {
        mUserData.Weather = weather;
        EventDispatcher.Broadcast("Main.UpdateWeather");
    }

    /// <summary>
    /// 获取游戏开始到现在度过的刻钟总数
    /// </summary>
    public int GetDisplayedTotalQuarters()
    {
        // Recomputed from the calendar fields, not read from the stored TotalQuarters counter.
        return CalcTotalQuarters(mUserData.GameDateTime);
    }

    /// <summary>
    /// 增加时间
    /// </summary>
    /// <param name="addQuarters">增加的刻钟数量</param>
    public void AddTime(int addQuarters)
    {
        // Zero or negative amounts are ignored. The date and season change at once, but the
        // quarter and minute counters and totalDays are left for UpdateTime to catch up on the
        // next running frame, which is also where day-change weather and events happen.
        if (addQuarters <= 0)
        {
            return;
        }

        // Example: 3 quarters is 3 * 15 * 60 = 2700 game seconds.
        var deltaTime = addQuarters * 15 * 60d; // 刻钟转化为秒
        mUserData.mGameNow += deltaTime;
        var gameTotalTime = new TimeSpan(Convert.ToInt64(mUserData.mGameNow * 1e7));
        mUserData.GameDateTime.UpdateTime(mUserData.mGameNow);

        // Months 2, 3 and 4 map to seasons 1 to 3, and any other month to 0. Unlike UpdateTime, no
        // season record or season-change event is produced here.
        switch (mUserData.GameDateTime.Months)
        {
            case 2:
                mUserData.Season = 1;
                break;
            case 3:
                mUserData.Season = 2;
                break;
            case 4:
                mUserData.Season = 3;
                break;
            default:
                mUserData.Season = 0;
                break;
        }

        EventDispatcher.Broadcast("Main.UpdateTime");

        // Compared with the not-yet-updated totalDays, so the date refresh is broadcast whenever
        // the jump crosses into a new day.
        if ((int)gameTotalTime.TotalDays + 1 > totalDays)
        {
            EventDispatcher.Broadcast("Main.UpdateDate");
        }

        // Events fire now if the clock runs; otherwise the flag makes the next running Update fire
        // them.
        if (Running())
        {
            TriggerTimeEvent();
        }
        else
        {
            EventTriggerFlag = true;
        }
    }

    /// <summary>
    /// 检查当前时间是否跨越了刻钟，如果跨越则触发对应事件
    /// </summary>
    private void UpdateTime()
    {
        // Minutes come from the seconds counter, and a quarter boundary counts only when the
        // whole-minute total divided by 15 exceeds the stored quarter count. Until then nothing
        // below runs.
        var gameTotalTime = new TimeSpan(Convert.ToInt64(mUserData.mGameNow * 1e7));

        mUserData.TotalMinutes = (int)gameTotalTime.TotalMinutes;
        int newQuarters = mUserData.TotalMinutes / 15;
        if (mUserData.TotalQuarters >= newQuarters)
        {
            return;
        }

        QuarterChanged = true;

        mUserData.TotalQuarters = newQuarters;
        mUserData.GameDateTime.UpdateTime(mUserData.mGameNow);
        int quarters = mUserData.GameDateTime.Quarters;

        bool dayChanged = false;
        bool seasonChanged = false;

        // 日期变更
        int diff = (int)gameTotalTime.TotalDays + 1 - totalDays;
        // diff may exceed 1 when a large advance skips several days. All of them are taken into
        // totalDays at once and handled as one change, with one weather roll; the count is passed
        // along with Time.OnDayChanged.
        if (diff > 0)
        {
            dayChanged = true;
            totalDays += diff;

            int season;
            switch (mUserData.GameDateTime.Months)
            {
                case 1:
                    season = 0;
                    break;
                case 2:
                    season = 1;
                    break;
                case 3:
                    season = 2;
                    break;
                case 4:
                    season = 3;
                    break;
                default:
                    season = 0;
                    break;
            }

            if (season != mUserData.Season)
            {
                // 季节变更
                mUserData.Season = season;

                string seasonDesc = Singleton<LocalizationManager>.Instance.GetText(mGameData.SeasonInfos[mUserData.Season].DescID);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Weather, seasonDesc);
                seasonChanged = true;
            }

            // A new random weather from the season's list is chosen on every day change. Rain
            // outside winter also adds a record.
            mUserData.Weather = mGameData.SeasonInfos[mUserData.Season].ContainWeathers.GetRandomValue();
            if (mUserData.Weather == (int)Weather.Rainy && mUserData.Season != (int)Season.Winter)
            {
                string rainyTip = Singleton<LocalizationManager>.Instance.GetText(ConstText.RainyTip);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Weather, rainyTip);
            }
        }

        // Announcements happen on quarters 0 and 4 of hours divisible by 3. Hours here is the hour
        // within the day (0 to 23), so the description index runs 0 to 7; seasons with no entry
        // for the weather get no announcement.
        if (quarters == 0 || quarters == 4)
        {
            // 每3小时报时
            if (gameTotalTime.Hours % 3 == 0)
            {
                List<int> stringIDs;
                if (mGameData.WeatherInfos[mUserData.Weather].DescIDs.TryGetValue(mUserData.Season, out stringIDs))
                {
                    int textID = stringIDs[gameTotalTime.Hours / 3];
                    string text = Singleton<LocalizationManager>.Instance.GetText(textID);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Weather, text);
                }
            }
        }

        EventDispatcher.Broadcast("Main.UpdateTime");

        if (dayChanged)
        {
            EventDispatcher.Broadcast("Time.OnDayChanged", diff);
            EditableAssetsManager.ClearRuntimeSprites();
        }
        if (seasonChanged)
        {
            EventDispatcher.Broadcast("Time.OnSeasonChanged");
        }

        // Time triggers fire on every quarter boundary, after the day and season broadcasts.
        TriggerTimeEvent();
        EventDispatcher.Broadcast("Time.UpdateQuarter");
    }

    private void TriggerTimeEvent()
    {
        // One pooled context serves both triggers and is returned to ContextModel afterwards.
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.ElapsedTimeEvent, context);
        SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.TimeEvent, context);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    /// <summary>
    /// 获取游戏的简短的日期文本
    /// </summary>
    public string GetShortChineseDate()
    {
        var season = Singleton<LocalizationManager>.Instance.GetText(mGameData.SeasonInfos[mUserData.Season].NameID);
        return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ShortChineseDate, GameDateTime.Years.ToString(), season, GameDateTime.Days.ToString());
    }

    /// <summary>
    /// 获取指定刻钟总数对应的简短的日期文本
    /// </summary>
    public string GetShortChineseDate(int totalQuarters)
    {
        if (totalQuarters > 0)
        {
            // The reusable TempGameDateTime is overwritten on each call. Quarters become seconds
            // (× 900) before conversion, and the season is looked up from Months - 1; zero or
            // negative input returns an empty string.
            TempGameDateTime.UpdateTime(totalQuarters * 15 * 60d);
            var years = TempGameDateTime.Years.ToString();
            var season = Singleton<LocalizationManager>.Instance.GetText(mGameData.SeasonInfos[TempGameDateTime.Months - 1].NameID);
            var day = TempGameDateTime.Days.ToString();
            return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ShortChineseDate, years, season, day);
        }
        else
            return string.Empty;
    }

    private GameDateTime TempGameDateTime = new GameDateTime();

    /// <summary>
    /// 获取指定节日的日期范围
    /// </summary>
    /// <param name="duration">节日时长，单位为刻</param>
    public string GetFestivalDate(GameDateTime dateTime, int duration)
    {
        // A zero month or day stands for "每" (every), meaning the festival recurs; a daily one (both
        // zero) takes it once, 每日.
        var season = dateTime.Months == 0 ? "每" : Singleton<LocalizationManager>.Instance.GetText(mGameData.SeasonInfos[dateTime.Months - 1].NameID);
        var day = dateTime.Days == 0 ? (dateTime.Months == 0 ? "" : "每") : dateTime.Days.ToString();

        // Applies the same odd/even hour rule as CalcTotalQuarters. Example: hour 5 with quarter 2
        // gives 22 quarters, shown as 5:30; a duration of 8 makes it 30 quarters, 7:30.
        // TimeSpan.Hours is the hour within a day, so an end time past midnight wraps.
        var timeQuarters = dateTime.Hours * 4;
        if (dateTime.Hours % 2 == 1)
        {
            timeQuarters += dateTime.Quarters;
        }
        else
        {
            timeQuarters += dateTime.Quarters - 4;
        }

        var gameTotalTime = new TimeSpan(Convert.ToInt64(timeQuarters * 15 * 60 * 1e7));

        timeQuarters += duration;
        var gameTotalTime2 = new TimeSpan(Convert.ToInt64(timeQuarters * 15 * 60 * 1e7));
        return Singleton<LocalizationManager>.Instance.FormatTextID("1382", season, day, gameTotalTime.Hours, gameTotalTime.Minutes, gameTotalTime2.Hours, gameTotalTime2.Minutes);
    }

    /// <summary>
    /// 返回当前游戏内时间，以中文计数返回
    /// </summary>
    public string GetChineseTime()
    {
        var time = Singleton<LocalizationManager>.Instance.GetChineseHour(mUserData.GameDateTime.Hours);
        var quarters = Singleton<LocalizationManager>.Instance.GetChineseQuarter(mUserData.GameDateTime.Quarters);
        return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TimeFormat, time, quarters);
    }

    /// <summary>
    /// 将时间段换算到特定的单位
    /// </summary>
    /// <param name="timePeriod">需要计算的时间</param>
    /// <param name="srcUnit">需要计算的时间单位</param>
    /// <param name="targetUnit">需要换算到的目标时间</param>
    public double ConvertTimePeriod(int timePeriod, TimeUnit srcUnit, TimeUnit targetUnit)
    {
        double calcTime;
        // Unknown source units are read as seconds, and unknown targets return seconds. Example: 3
        // hours is 10800 seconds, which gives 12 quarters.
        switch (srcUnit)
        {
            case TimeUnit.Minute:
                calcTime = timePeriod * 60;
                break;
            case TimeUnit.Quater:
                calcTime = timePeriod * 900;
                break;
            case TimeUnit.Hour:
                calcTime = timePeriod * 3600;
                break;
            case TimeUnit.Day:
                calcTime = timePeriod * 86400;
                break;
            default:
                calcTime = timePeriod;
                break;
        }

        double convertTime;
        switch (targetUnit)
        {
            case TimeUnit.Minute:
                convertTime = calcTime / 60;
                break;
            case TimeUnit.Quater:
                convertTime = calcTime / 900;
                break;
            case TimeUnit.Hour:
                convertTime = calcTime / 3600;
                break;
            case TimeUnit.Day:
                convertTime = calcTime / 86400;
                break;
            default:
                convertTime = calcTime;
                break;
        }

        return convertTime;
    }

    /// <summary>
    /// 返回当前天气文本
    /// </summary>
    public string GetWeatherText()
    {
        // Weather is an index into the game-data weather table; the same lookup backs
        // GetCurWeatherInfo.
        var weatherInfo = mGameData.WeatherInfos[mUserData.Weather];
        return Singleton<LocalizationManager>.Instance.GetText(weatherInfo.NameID);
    }

    /// <summary>
    /// 返回当前天气信息
    /// </summary>
    public WeatherInfo GetCurWeatherInfo()
    {
        var weatherInfo = mGameData.WeatherInfos[mUserData.Weather];
        return weatherInfo;
    }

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

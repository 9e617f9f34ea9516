/*
 * Runs timed festivals against the game clock and carries out each festival's behaviour. On each
 * "Time.UpdateQuarter" event, OnQuarterChanged checks every festival's window in total quarters
 * and adds or removes an entry in the saved user data. It also calls that festival's condition,
 * start and end handlers, which are private methods of this class found by name through reflection
 * and then cached. A festival fires when the player stands in its map region, either at start or
 * through TriggerFestivalEvent, and is then marked Triggered. Its trigger handler queues messages
 * whose finish callback calls OnMessageEnd, which runs the reward handler.
 */
using Custom;
using Custom.Distribution;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

public class FestivalModel : ModelBase<FestivalModel>, IModel
{
    /// <summary>
    /// Set in InitModel and used only to report a failed game-data load.
    /// </summary>
    private ILogService mLogService;
    public FestivalUserData mUserData;
    public FestivalGameData mGameData;

    /// <summary>
    /// Carries the partner chosen in Festival_QiXi_Trigger over to Festival_QiXi_MessageEnd. It
    /// lives only in memory, not in mUserData. It is cleared when the trigger starts and again
    /// after the reward is paid.
    /// </summary>
    private Character m_QixiPartner;

    /// <summary>
    /// Caches method name to bound handler delegate, filled lazily by ExecuteFunction so reflection
    /// runs only once for each name that resolves.
    /// </summary>
    private Dictionary<string, Action<FestivalInfo>> HandlerMap = new Dictionary<string, Action<FestivalInfo>>();
    /// <summary>
    /// Same cache as HandlerMap but for condition methods returning bool, filled by IsRunnable.
    /// </summary>
    private Dictionary<string, Func<FestivalInfo, bool>> ConditionMap = new Dictionary<string, Func<FestivalInfo, bool>>();

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Festival";
        // This subscription is the only thing that drives festival start and end; without it
        // OnQuarterChanged never runs and FestivalDataMap is never filled.
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
    }

    void IModel.LoadGameData()
    {
        // On failure the error is logged and loading goes on, so mGameData holds whatever
        // TryGetGameData left in it.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Festival, out mGameData))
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
            // Loads the saved festival state under mName ("Festival"), the same key SaveGame
            // writes with.
            mUserData = Singleton<DataManager>.Instance.Load<FestivalUserData>(mName, DataType.User, path, 0);
            if (mUserData == null)
            {
                // A missing or unreadable save falls back to an empty map, so later code can
                // assume FestivalDataMap is never null.
                mUserData = new FestivalUserData()
                {
                    FestivalDataMap = new Dictionary<int, FestivalData>()
                };
            }
        }
        else
        {
            // A null path means a new game: start with no active festivals.
            mUserData = new FestivalUserData()
            {
                FestivalDataMap = new Dictionary<int, FestivalData>()
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
        // A fresh FestivalUserData has no SunriseRandomValues, so ten values in [0,1] are
        // pre-rolled here. This must run after LoadUserData. Keeping the rolls in user data means
        // they are saved, and reloading does not reroll the sunrise outcome.
        if(mUserData.SunriseRandomValues == null)
        {
            mUserData.SunriseRandomValues = new List<float>();
            for(int i = 0; i < 10; i++)
            {
                mUserData.SunriseRandomValues.Add(UnityEngine.Random.value);
            }
        }
    }

    void IModel.UnloadUserData()
    {
        // After this, every method that reads mUserData needs LoadUserData to run again first.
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
        // Writes the active-festival map, its flags and the remaining sunrise rolls to the save at
        // path.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path, 0);
    }

    public bool IsFestivalStarted(int festivalType)
    {
        // An entry exists for the whole window even when the condition failed or DisableFestival
        // was called, so this is also true for disabled festivals.
        return mUserData.FestivalDataMap.ContainsKey(festivalType);
    }

    public bool TryGetFestivalInfo(int id, out FestivalInfo festivalInfo)
    {
        // Looks up static festival definitions by ID; the same ID keys both this map and the user
        // FestivalDataMap.
        return mGameData.FestivalInfoMap.TryGetValue(id, out festivalInfo);
    }

    public string GetCurrentFestivalText()
    {
        // With no active festivals it returns an empty string without borrowing a pooled builder.
        if (mUserData.FestivalDataMap.Count > 0)
        {
            // The builder comes from a pool and is handed back below only after ToString has
            // copied its text out.
            StringBuilder stringBulider = Util.GetStringBuilder();
            foreach (var item in mUserData.FestivalDataMap)
            {
                // Each active entry with a matching definition adds two formatted lines (name with
                // remaining time, then map and region names) and a blank line; disabled entries
                // are listed too.
                if(TryGetFestivalInfo(item.Key, out var festivalInfo))
                {
                    stringBulider.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("1246", festivalInfo.GetName(), festivalInfo.GetRemainTime().ToString()));
                    var locationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(festivalInfo.MapID);
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(festivalInfo.MapID, festivalInfo.RegionID);
                    // Null-conditional calls let a missing map or region pass a null name into the
                    // format instead of throwing.
                    stringBulider.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("1247", locationInfo?.GetName(), regionInfo?.GetName()));
                    stringBulider.AppendLine();
                }
            }
            string result = stringBulider.ToString();
            Util.RecycleStringBuiler(stringBulider);
            return result;
        }
        else
        {
            return string.Empty;
        }
    }

    public void TriggerFestivalEvent()
    {
        // Called from outside to fire a festival the player has just reached, such as after a
        // move.
        foreach (var item in mUserData.FestivalDataMap)
        {
            // Already-fired and disabled festivals are skipped, so each entry fires at most once
            // through this path.
            if (item.Value.Triggered || item.Value.Disabled)
            {
                continue;
            }
            if (mGameData.FestivalInfoMap.TryGetValue(item.Key, out var festivalInfo))
            {
                // Only a festival whose map and region match the player's current position is
                // fired.
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
                {
                    OnFestivalTrigger(festivalInfo);
                    // Stops after the first match, so at most one festival fires per call even
                    // when several share the player's region.
                    break;
                }
            }
        }
    }

    private void OnFestivalTrigger(FestivalInfo festivalInfo)
    {
        // Triggered is set before the handler runs. The Start handlers also call this method
        // directly when the player is already on site, and the flag then stops
        // TriggerFestivalEvent from firing the same festival again.
        if (mUserData.FestivalDataMap.TryGetValue(festivalInfo.ID, out var festivalData))
        {
            festivalData.Triggered = true;
        }
        // Runs the festival's trigger handler, which for most festivals queues the message
        // sequence.
        ExecuteFunction(festivalInfo.TriggerFunctionName, festivalInfo);
    }

    /// <summary>
    /// Reached from the OnFinish callbacks the trigger handlers set. It checks only game data, not
    /// user state, so the reward handler runs even if the festival window closed while the messages
    /// were showing.
    /// </summary>
    public void OnMessageEnd(int festivalType)
    {
        if (mGameData.FestivalInfoMap.TryGetValue(festivalType, out var festivalInfo))
        {
            ExecuteFunction(festivalInfo.MessageEndFunctionName, festivalInfo);
        }
    }

    private void OnQuarterChanged()
    {
        // Every definition is checked on every quarter, whether active or not, so starts and ends
        // are both caught on the first tick past a boundary.
        foreach (var item in mGameData.FestivalInfoMap)
        {
            var info = item.Value;
            // The window is half-open [start, start + Duration). For example, a start of 1000
            // quarters with Duration 8 is active for 1000 to 1007 and ends at 1008.
            var startTime = SingletonMonoBehaviour<TimeModel>.Instance.CalcTotalQuarters(info.StartTime);
            var endTime = startTime + info.Duration;
            var curTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters;
            if (curTime >= startTime && curTime < endTime)
            {
                // Start logic runs only on the first tick inside the window; later ticks find the
                // entry and do nothing.
                if (!mUserData.FestivalDataMap.ContainsKey(item.Key))
                {
                    var data = new FestivalData()
                    {
                        InfoID = item.Key
                    };
                    // The entry is stored before the condition check, so a festival that fails its
                    // condition stays recorded as disabled for the rest of its window instead of
                    // being re-checked each quarter.
                    mUserData.FestivalDataMap[item.Key] = data;
                    // An empty condition name, or one with no matching method, counts as passed.
                    if (IsRunnable(info.ConditionFunctionName, info))
                    {
                        ExecuteFunction(info.StartFcuntionName, info);
                        // Tells the trace log panel to add this festival only when it actually
                        // started.
                        EventDispatcher.Broadcast<PanelTraceLog.UpdateType, int>("TraceLog.UpdateFestivalTrace", PanelTraceLog.UpdateType.Add, item.Key);
                    }
                    else
                    {
                        // Disabled entries are ignored by TriggerFestivalEvent and skip the end
                        // handler when the window closes.
                        data.Disabled = true;
                    }
                }
            }
            else
            {
                // Outside the window, only festivals that were recorded as started need cleanup.
                if (mUserData.FestivalDataMap.TryGetValue(item.Key, out var festivalData))
                {
                    // The entry is removed before the end handler runs, so the handler already
                    // sees the festival as no longer started.
                    mUserData.FestivalDataMap.Remove(item.Key);
                    // A disabled festival already had its trace entry removed, either because it
                    // never added one or through DisableFestival, so its end handler and second
                    // removal are skipped.
                    if (!festivalData.Disabled)
                    {
                        ExecuteFunction(info.EndFunctionName, info);
                        EventDispatcher.Broadcast<PanelTraceLog.UpdateType, int>("TraceLog.UpdateFestivalTrace", PanelTraceLog.UpdateType.Remove, item.Key);
                    }
                }
            }
        }
    }

    public void DisableFestival(int id)
    {
        // Has no effect for a festival that is not currently active. The entry stays until the
        // window ends, and OnQuarterChanged then removes it without running the end handler.
        if (mUserData.FestivalDataMap.TryGetValue(id, out var festivalData))
        {
            festivalData.Disabled = true;
            EventDispatcher.Broadcast<PanelTraceLog.UpdateType, int>("TraceLog.UpdateFestivalTrace", PanelTraceLog.UpdateType.Remove, id);
        }
    }

    private bool IsRunnable(string funcName, FestivalInfo festivalInfo)
    {
        // No condition configured means the festival always runs.
        if (string.IsNullOrEmpty(funcName))
        {
            return true;
        }
        if (!ConditionMap.TryGetValue(funcName, out Func<FestivalInfo, bool> func))
        {
            var type = typeof(FestivalModel);
            // Lookup is limited to non-public instance methods of this class, so condition names
            // in game data must match a private method here. Its signature must be bool
            // (FestivalInfo), or delegate creation throws.
            MethodInfo method = type.GetMethod(funcName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                // The delegate is bound to the singleton FestivalModel.Instance, not to this, so
                // the handler acts on the singleton's state.
                func = (Func<FestivalInfo, bool>)Delegate.CreateDelegate(typeof(Func<FestivalInfo, bool>), FestivalModel.Instance, method);
                ConditionMap[funcName] = func;
                return func(festivalInfo);
            }
        }
        else
        {
            return func(festivalInfo);
        }
        // A name with no matching method falls through to true. Misses are not cached, so
        // reflection repeats on each call with that name.
        return true;
    }

    private void ExecuteFunction(string funcName, FestivalInfo festivalInfo)
    {
        // Festivals may leave any handler name empty, which means nothing to do for that stage.
        if (string.IsNullOrEmpty(funcName))
        {
            return;
        }
        if (!HandlerMap.TryGetValue(funcName, out Action<FestivalInfo> func))
        {
            var type = typeof(FestivalModel);
            // Same rules as IsRunnable: only a private instance method taking a FestivalInfo and
            // returning void can be bound.
            MethodInfo method = type.GetMethod(funcName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                func = (Action<FestivalInfo>)Delegate.CreateDelegate(typeof(Action<FestivalInfo>), FestivalModel.Instance, method);
                // Only found methods are cached; an unknown name is silently ignored and looked up
                // again next time.
                HandlerMap[funcName] = func;
                func(festivalInfo);
            }
        }
        else
        {
            func(festivalInfo);
        }
    }

    #region 星汉灿烂
    /// <summary>
    /// Start handler shared in shape by most festivals below: show a prompt if the player allows
    /// festival prompts, always log it as a rumor, and fire at once if the player is already in the
    /// region.
    /// </summary>
    private void Festival_ViewTide_Start(FestivalInfo festivalInfo)
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10000");
        // The prompt window respects the player's setting, but the rumor record below is added
        // either way.
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
        {
            OnFestivalTrigger(festivalInfo);
        }
    }

    /// <summary>
    /// End handler: announces the end through the same prompt setting and rumor record, with no
    /// other effect.
    /// </summary>
    private void Festival_ViewTide_End(FestivalInfo festivalInfo) 
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10001");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
    }

    /// <summary>
    /// Shows two lines of message, and the OnFinish callback sends the festival ID back through
    /// OnMessageEnd to Festival_ViewTide_MessageEnd.
    /// </summary>
    private void Festival_ViewTide_Trigger(FestivalInfo festivalInfo)
    {
        var msgData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10004"));
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10007"));
        msgData.OnFinish = () =>
        {
            OnMessageEnd(festivalInfo.ID);
        };
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(msgData);
    }

    /// <summary>
    /// Rewards every dispatched character using the stat GenGu, then logs one record naming the
    /// modifier.
    /// </summary>
    private void Festival_ViewTide_MessageEnd(FestivalInfo festivalInfo)
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID("special-guanchaoganwu");
        foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            var gengu = chr.GetCurrentValue(CharacterPropertyType.GenGu);
            // Potential is GenGu × 20 clamped to 100–1000. For example, GenGu 3 gives 60, raised
            // to 100; GenGu 30 gives 600; GenGu 60 gives 1200, capped at 1000.
            chr.AddPotential(Mathf.Clamp(gengu * 20, 100, 1000), false);
            // The modifier is applied only when its definition exists.
            if (modifierInfo != null)
            {
                chr.AddModifier(modifierInfo.ID, 5760, 1);
            }
            // The per-character flag makes the +1 GenGu bonus a once-only reward across all runs
            // of this festival.
            if (SingletonMonoBehaviour<TriggerModel>.Instance.GetCharacterFlagValue(id, "viewtide-reward") == 0)
            {
                // The chance is GenGu × 0.025. For example, GenGu 20 gives 0.5, and 40 or more
                // makes success all but certain.
                if(UnityEngine.Random.value < gengu * 0.025f)
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.SetCharacterFlag(id, "viewtide-reward", 1);
                    chr.ChangeAttribute(CharacterPropertyType.GenGu, 1, ValueAlterMode.Increase);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10015", chr.GetName()));
                }
            }
        }
        // If the modifier is missing, a null name is passed into the format.
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10008", modifierInfo?.GetText("Name")));
    }
    #endregion

    #region 天象圣辉
    /// <summary>
    /// Same start pattern as Festival_ViewTide_Start, with its own prompt text.
    /// </summary>
    private void Festival_WatchMeteor_Start(FestivalInfo festivalInfo)
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10005");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
        {
            OnFestivalTrigger(festivalInfo);
        }
    }

    private void Festival_WatchMeteor_End(FestivalInfo festivalInfo) 
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10006");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
    }

    /// <summary>
    /// Three message lines, then OnMessageEnd leads to Festival_WatchMeteor_MessageEnd.
    /// </summary>
    private void Festival_WatchMeteor_Trigger(FestivalInfo festivalInfo)
    {
        var msgData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10009"));
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10010"));
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10011"));
        msgData.OnFinish = () =>
        {
            OnMessageEnd(festivalInfo.ID);
        };
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(msgData);
    }
    /// <summary>
    /// Same reward shape as Festival_ViewTide_MessageEnd but driven by WuXing, with its own
    /// once-only flag and a different modifier duration.
    /// </summary>
    private void Festival_WatchMeteor_MessageEnd(FestivalInfo festivalInfo)
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID("special-liuxingganwu");
        foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            var wuxing = chr.GetCurrentValue(CharacterPropertyType.WuXing);
            // Example: WuXing 12 gives 240 potential, and the bonus chance is 0.3.
            chr.AddPotential(Mathf.Clamp(wuxing * 20, 100, 1000), false);
            if (modifierInfo != null)
            {
                chr.AddModifier(modifierInfo.ID, 4320, 1);
            }
            if (SingletonMonoBehaviour<TriggerModel>.Instance.GetCharacterFlagValue(id, "shenghu-reward") == 0)
            {
                if (UnityEngine.Random.value < wuxing * 0.025f)
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.SetCharacterFlag(id, "shenghu-reward", 1);
                    chr.ChangeAttribute(CharacterPropertyType.WuXing, 1, ValueAlterMode.Increase);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10016", chr.GetName()));
                }
            }
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10008", modifierInfo?.GetText("Name")));
    }
    #endregion

    #region 情人佳节
    private void Festival_QiXi_Start(FestivalInfo festivalInfo)
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10002");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
        {
            OnFestivalTrigger(festivalInfo);
        }
    }

    private void Festival_QiXi_End(FestivalInfo festivalInfo) 
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10003");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
    }

    /// <summary>
    /// Picks the leader's partner among character entities in the player's current region, then
    /// builds the message sequence. The extra partner lines appear only when a partner was found.
    /// </summary>
    private void Festival_QiXi_Trigger(FestivalInfo festivalInfo)
    {
        // Clears any partner left from an earlier run that never reached its message end.
        m_QixiPartner = null;

        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        MapEntityData partnerEntityData = null;
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(leader.ID);
        var curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        // Starting at -1 means a lover whose impression is -1 or lower is never chosen.
        var maximumIntimacy = -1;
        for (int i = 0; i < curRegionInfo.EntityIDList.Count; i++)
        {
            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(curRegionInfo.EntityIDList[i]);
            // Skips empty slots and non-character entities such as objects.
            if (entityData == null || entityData.GetEntityType() != MapEntityType.Character)
            {
                continue;
            }
            if (socialData.IsMate(entityData.TargetID))
            {
                // A mate's impression gets a 1000000 bonus so a mate outranks a lover. For
                // example, a mate at 500 scores 1000500 and beats a lover at 9000.
                var intimacy = socialData.GetImpression(entityData.TargetID) + 1000000;
                // Strict comparison keeps the first entity found when two score the same.
                if(intimacy > maximumIntimacy)
                {
                    maximumIntimacy = intimacy;
                    partnerEntityData = entityData;
                }
            }
            else if (socialData.IsLover(entityData.TargetID))
            {
                var intimacy = socialData.GetImpression(entityData.TargetID);
                if (intimacy > maximumIntimacy)
                {
                    maximumIntimacy = intimacy;
                    partnerEntityData = entityData;
                }
            }
        }

        var msgData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10017"));
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10018"));

        if (partnerEntityData != null)
        {
            // Stored so Festival_QiXi_MessageEnd can tell whether a partner was present and whom
            // to reward.
            m_QixiPartner = partnerEntityData.GetTarget<Character>();
            var respect = Singleton<LocalizationManager>.Instance.GetRespect(m_QixiPartner, leader);
            // These two lines are spoken by the partner entity, using a form of address chosen
            // from the partner toward the leader.
            msgData.AddMessage(partnerEntityData.ID, Singleton<LocalizationManager>.Instance.FormatTextID("10019", respect));
            msgData.AddMessage(partnerEntityData.ID, Singleton<LocalizationManager>.Instance.FormatTextID("10020", respect));
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("10021", m_QixiPartner.GetName()));
        }
        msgData.OnFinish = () =>
        {
            OnMessageEnd(festivalInfo.ID);
        };
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(msgData);
    }

    /// <summary>
    /// Gives potential and the festival modifier to every dispatched character. The leader gets
    /// extra rewards when a partner was found at trigger time.
    /// </summary>
    private void Festival_QiXi_MessageEnd(FestivalInfo festivalInfo)
    {
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID("special-qixiganwu");
        foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            // Integer Random.Range excludes its upper bound, so this is 1000–2000 inclusive.
            var potential = UnityEngine.Random.Range(1000, 2001);
            // The leader, with a partner, gets double potential (2000–4000) and a second modifier
            // on top of the shared one.
            if (id == leader.ID && m_QixiPartner != null)
            {
                chr.AddPotential(potential * 2, false);
                // When the festival modifier is not defined, null is passed as its ID.
                chr.AddModifier(modifierInfo != null ? modifierInfo.ID : null, 4320, 1);
                chr.AddModifier("special-qingyimianmian", 1440, 1);
            }
            else
            {
                chr.AddPotential(potential, false);
                chr.AddModifier(modifierInfo != null ? modifierInfo.ID : null, 4320, 1);
            }
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10008", modifierInfo?.GetText("Name")));
        if(m_QixiPartner != null)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.GetText("10023"));
            List<RandomItem> list;
            // Gender 1 picks gift list 1 and any other value picks list 0, so QiXiGifts must hold
            // both indexes.
            if(leader.Gender == 1)
            {
                list = mGameData.QiXiGifts[1];
            }
            else
            {
                list = mGameData.QiXiGifts[0];
            }
            var item = list.GetRandomValue();
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo))
            {
                // Items of Type 2 are added singly with a random quality; any other type is added
                // in the entry's MinAmount with quality 0.
                if (itemInfo.Type == 2)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, item.InfoID, 1, SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality(), MsgShowType.All);
                }
                else
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, item.InfoID, item.MinAmount, 0, MsgShowType.All);
                }
            }

            // Impression rises by 20000 in both directions between leader and partner.
            SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(leader.ID, m_QixiPartner.ID, 20000);
            SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(m_QixiPartner.ID, leader.ID, 20000);
            // Cleared so a later QiXi without a partner does not reuse this one.
            m_QixiPartner = null;
        }
    }
    #endregion

    #region 武林盟
    /// <summary>
    /// Same start pattern as the other announced festivals, with its own text.
    /// </summary>
    private void Festival_Wuliang_Start(FestivalInfo festivalInfo)
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10025");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
        {
            OnFestivalTrigger(festivalInfo);
        }
    }

    private void Festival_Wuliang_End(FestivalInfo festivalInfo) 
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10026");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
    }

    /// <summary>
    /// Two message lines, then OnMessageEnd leads to Festival_Wuliang_MessageEnd.
    /// </summary>
    private void Festival_Wuliang_Trigger(FestivalInfo festivalInfo)
    {
        var msgData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10027"));
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10028"));
        msgData.OnFinish = () =>
        {
            OnMessageEnd(festivalInfo.ID);
        };
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(msgData);
    }

    /// <summary>
    /// Reward shape of the earlier festivals driven by ShenFa. The modifier is applied without a
    /// null check, and the once-only flag is "xianrenjianwu-reward".
    /// </summary>
    private void Festival_Wuliang_MessageEnd(FestivalInfo festivalInfo)
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID("special-xianyingxuanqi");
        foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            var value = chr.GetCurrentValue(CharacterPropertyType.ShenFa);
            chr.AddPotential(Mathf.Clamp(value * 20, 100, 1000), false);
            chr.AddModifier(modifierInfo != null ? modifierInfo.ID : null, 4320, 1);
            if(SingletonMonoBehaviour<TriggerModel>.Instance.GetCharacterFlagValue(id, "xianrenjianwu-reward") == 0)
            {
                if(UnityEngine.Random.value < value * 0.025f)
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.SetCharacterFlag(id, "xianrenjianwu-reward", 1);
                    chr.ChangeAttribute(CharacterPropertyType.ShenFa, 1, ValueAlterMode.Increase);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10030", chr.GetName()));
                }
            }
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10008", modifierInfo?.GetText("Name")));
    }
    #endregion

    #region 飞瀑会
    /// <summary>
    /// Same start pattern as the other announced festivals, with its own text.
    /// </summary>
    private void Festival_Waterfall_Start(FestivalInfo festivalInfo)
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10029");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
        {
            OnFestivalTrigger(festivalInfo);
        }
    }

    private void Festival_Waterfall_End(FestivalInfo festivalInfo) 
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("10031");
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
    }

    /// <summary>
    /// Two message lines, then OnMessageEnd leads to Festival_Waterfall_MessageEnd.
    /// </summary>
    private void Festival_Waterfall_Trigger(FestivalInfo festivalInfo)
    {
        var msgData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10032"));
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10033"));
        msgData.OnFinish = () =>
        {
            OnMessageEnd(festivalInfo.ID);
        };
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(msgData);
    }

    /// <summary>
    /// Reward shape of the earlier festivals driven by LvLi, with its own modifier, duration and
    /// once-only flag.
    /// </summary>
    private void Festival_Waterfall_MessageEnd(FestivalInfo festivalInfo)
    {
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID("special-feipuganwu");
        foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            var lvli = chr.GetCurrentValue(CharacterPropertyType.LvLi);
            chr.AddPotential(Mathf.Clamp(lvli * 20, 100, 1000), false);
            chr.AddModifier(modifierInfo != null ? modifierInfo.ID : null, 5760, 1);
            if (SingletonMonoBehaviour<TriggerModel>.Instance.GetCharacterFlagValue(id, "waterfall-reward") == 0)
            {
                if (UnityEngine.Random.value < lvli * 0.025f)
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.SetCharacterFlag(id, "waterfall-reward", 1);
                    chr.ChangeAttribute(CharacterPropertyType.LvLi, 1, ValueAlterMode.Increase);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10034", chr.GetName()));
                }
            }
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.FormatTextID("10008", modifierInfo?.GetText("Name")));
    }
    #endregion

    #region 旭日佳兆
    /// <summary>
    /// Has no announcement; it only fires if the player is already in the region when it starts.
    /// </summary>
    private void Festival_Sunrise_Start(FestivalInfo festivalInfo)
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(festivalInfo.MapID, festivalInfo.RegionID))
        {
            OnFestivalTrigger(festivalInfo);
        }
    }

    /// <summary>
    /// Nothing to undo when this festival ends.
    /// </summary>
    private void Festival_Sunrise_End(FestivalInfo festivalInfo)
    {

    }

    /// <summary>
    /// The outcome comes from the last pre-rolled value, so the text shown here matches the reward
    /// paid in Festival_Sunrise_MessageEnd, which reads the same value.
    /// </summary>
    private void Festival_Sunrise_Trigger(FestivalInfo festivalInfo)
    {
        // Refills ten values once the stored rolls run out, so indexing the last element below
        // never hits an empty list.
        if(mUserData.SunriseRandomValues.Count == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                mUserData.SunriseRandomValues.Add(UnityEngine.Random.value);
            }
        }
        var value = mUserData.SunriseRandomValues[mUserData.SunriseRandomValues.Count - 1];
        var msgData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10048"));
        // Value up to 0.2 takes the best branch, above 0.2 up to 0.6 the middle one, and above 0.6
        // the last. About a fifth, two fifths and two fifths of uniform rolls.
        if (value <= 0.2f)
        {
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10038"));
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10039"));
        }
        else if (value <= 0.6f)
        {
            string text1;
            // Integer Range(0, 3) yields 0, 1 or 2; the default case covers 2.
            var i = UnityEngine.Random.Range(0, 3);
            switch (i)
            {
                case 0:
                    text1 = "10040";
                    break;
                case 1:
                    text1 = "10041";
                    break;
                default:
                    text1 = "10042";
                    break;
            }
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText(text1));
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10043"));
        }
        else
        {
            string text1;
            var i = UnityEngine.Random.Range(0, 3);
            switch (i)
            {
                case 0:
                    text1 = "10044";
                    break;
                case 1:
                    text1 = "10045";
                    break;
                default:
                    text1 = "10046";
                    break;
            }
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText(text1));
            msgData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("10047"));
        }
        msgData.OnFinish = () =>
        {
            OnMessageEnd(festivalInfo.ID);
        };
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(msgData);
    }

    /// <summary>
    /// Reads the same last value the trigger used, then removes it so the next sunrise uses the
    /// next stored roll. It needs the matching trigger to have run first, or the list may be empty.
    /// </summary>
    private void Festival_Sunrise_MessageEnd(FestivalInfo festivalInfo)
    {
        var value = mUserData.SunriseRandomValues[mUserData.SunriseRandomValues.Count - 1];
        mUserData.SunriseRandomValues.RemoveAt(mUserData.SunriseRandomValues.Count - 1);
        if (value <= 0.2f)
        {
            foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
                // Unlike the other reward handlers, missing characters are skipped here.
                if (chr != null)
                {
                    // Best branch: 1000 + 10 × (5–20) gives 1050–1200. A buddhism knowledge level
                    // of 300 or more adds the whole level; for example, 350 brings 1100 up to
                    // 1450.
                    var potential = 1000 + UnityEngine.Random.Range(5, 21) * 10;
                    var buddhismLevel = chr.GetKnowledgeLevel("buddhism");
                    if (buddhismLevel >= 300)
                    {
                        potential += buddhismLevel;
                    }
                    chr.AddPotential(potential, true);
                }
            }
        }
        else if(value <= 0.6f)
        {
            foreach (var id in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
                if (chr != null)
                {
                    var potential = 50 + UnityEngine.Random.Range(1, 6) * 5;
                    chr.AddPotential(potential, true);
                }
            }
        }
    }
    #endregion

    #region 武林大会
    /// <summary>
    /// Announces the map and region names in the prompt and rumor, then hands control to
    /// WulinCompetitionModel. The map and region must resolve, since their names are read without
    /// null checks.
    /// </summary>
    private void Festival_Competition_Start(FestivalInfo festivalInfo)
    {
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(festivalInfo.MapID);
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(festivalInfo.MapID, festivalInfo.RegionID);
        string prompt = Singleton<LocalizationManager>.Instance.FormatTextID("10050", mapInfo.GetName(), regionInfo.GetName());
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        SingletonMonoBehaviour<WulinCompetitionModel>.Instance.StartEvent();
    }

    /// <summary>
    /// The window's end is what starts the competition itself through WulinCompetitionModel.
    /// </summary>
    private void Festival_Competition_End(FestivalInfo festivalInfo)
    {
        SingletonMonoBehaviour<WulinCompetitionModel>.Instance.StartCompetition(true);
    }
    #endregion

    #region 轩辕之大会
    /// <summary>
    /// Like Festival_Competition_Start, but the prompt and the rumor use different texts and
    /// control passes to MartialCompeteModel.
    /// </summary>
    private void Festival_Xuanyuan_Start(FestivalInfo festivalInfo)
    {
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(festivalInfo.MapID);
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(festivalInfo.MapID, festivalInfo.RegionID);
        string prompt = Singleton<LocalizationManager>.Instance.FormatTextID("606", mapInfo.GetName(), regionInfo.GetName());
        if (GlobalUserSettingManager.Setting.IsPromptOn(PromptType.Festival))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, Content = prompt, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
        }
        string rumor = Singleton<LocalizationManager>.Instance.GetText("605");
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, rumor);
        SingletonMonoBehaviour<MartialCompeteModel>.Instance.StartEvent();
    }

    /// <summary>
    /// Logs the closing rumor and tells MartialCompeteModel the event is over; no prompt is shown.
    /// </summary>
    private void Festival_Xuanyuan_End(FestivalInfo festivalInfo)
    {
        string prompt = Singleton<LocalizationManager>.Instance.GetText("659");
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, prompt);
        SingletonMonoBehaviour<MartialCompeteModel>.Instance.EndEvent();
    }
    #endregion
}

/*
 * Runs a punishment room for characters: each one placed in it gets a PenaltyData that GameUpdate
 * ages by game time. At random intervals of about three to four days, a 30-second dialog asks
 * whether to release the character, and any answer other than No unschedules them. After seven
 * days in the room, each further full day of sadness either lowers loyalty through a modifier or,
 * with chance rising by 10% per day, makes the character leave. A leaving character's entity is
 * destroyed and a record is shown. The model registers itself with BuildingModel and holds a
 * single BuildingID for the room.
 */
using Custom;
using Custom.Distribution;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Per-character punishment timers, all in game-time units: Duration counts up, BegInterval counts
/// down to the next dialog, and SadDuration counts up toward the next daily check.
/// </summary>
public class PenaltyData
{
    public int ChrID;
    public bool ForbidEat;
    public float Duration;
    public float BegInterval;
    public float SadDuration;
}

public class PenaltyRoomUserData
{
    public int BuildingID;
    /// <summary>
    /// Keyed by character ID, so a character can hold only one entry.
    /// </summary>
    public Dictionary<int, PenaltyData> PenaltyDataMap;
}

/// <summary>
/// 禁闭工作
/// </summary>
public class PenaltyRoomModel : ModelBase<PenaltyRoomModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    public PenaltyRoomUserData mUserData;

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "PenaltyRoom";

        // Registers this singleton as the handler for PenaltyRoom buildings, so BuildingModel
        // routes calls such as AddBuilding here.
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.PenaltyRoom, SingletonMonoBehaviour<PenaltyRoomModel>.Instance);
        EventDispatcher.AddListener("GameUpdate", this.GameUpdate);
    }
    void IModel.LoadGameData()
    {
    }
    void IModel.LoadInfo()
    {
    }
    void IModel.AfterLoadGameData()
    {
    }

    #region Data
    /// <summary>
    /// 加载用户数据
    /// </summary>
    /// <param name="path"></param>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // Unlike ObstacleModel, the path is passed to Load without a null check. Whenever Load
        // returns null, an empty map is created.
        this.mUserData = Singleton<DataManager>.Instance.Load<PenaltyRoomUserData>(this.mName, DataType.User, path);
        if (this.mUserData == null)
        {
            this.mUserData = new PenaltyRoomUserData();
            this.mUserData.PenaltyDataMap = new Dictionary<int, PenaltyData>();
        }
    }

    /// <summary>
    /// Drops entries for characters that no longer exist. IDs are collected first because removing
    /// from PenaltyDataMap inside its own foreach would throw.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        using (ListPool<int>.Block(out List<int> removeList))
        {
            // 移除掉被删除的人物
            foreach (var pair in this.mUserData.PenaltyDataMap)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(pair.Key);
                if (chr == null)
                {
                    removeList.Add(pair.Key);
                }
            }
            foreach(int chrID in removeList)
            {
                this.mUserData.PenaltyDataMap.Remove(chrID);
            }
        }
    }

    /// <summary>
    /// 卸载用户数据
    /// </summary>
    void IModel.UnloadUserData()
    {
        this.mUserData = null;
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

    /// <summary>
    /// 保存游戏
    /// </summary>
    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path);
    }
    #endregion

    /// <summary>
    /// 添加建筑
    /// </summary>
    public void AddBuilding(int buildingID)
    {
        // Only one building ID is stored; a second room replaces the first, and every record and
        // dispatch uses the latest.
        this.mUserData.BuildingID = buildingID;
    }

    /// <summary>
    /// 解除建筑
    /// </summary>
    public void OnBuildingDestroyed(int buildingID)
    {
    }

    /// <summary>
    /// 安排人物派遣
    /// </summary>
    /// <param name="chrID"></param>
    /// <returns></returns>
    public bool ScheduleChr(int chrID)
    {
        // Only characters not already in the room are added. The method returns true either way.
        if (!this.mUserData.PenaltyDataMap.ContainsKey(chrID))
        {
            this.mUserData.PenaltyDataMap[chrID] = new PenaltyData()
            {
                ChrID = chrID,
                BegInterval = UnityEngine.Random.Range(3 * 24 * 60, 5185)
            };
            // The character is removed from ScheduleModel before CharacterModel dispatches them to
            // Introspection at the room, so they do not hold two schedules.
            SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
            SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.Introspection, this.mUserData.BuildingID);

            EventDispatcher.Broadcast(Events.EventType.PenaltyRoom_AddChrItem, chrID);
        }
        return true;
    }

    /// <summary>
    /// 解除人物派遣
    /// </summary>
    /// <param name="chrID"></param>
    public void UnScheduleChr(int chrID)
    {
        // Acts only on characters in the room. It unschedules first, then deletes the data, then
        // notifies the UI.
        if (this.mUserData.PenaltyDataMap.ContainsKey(chrID))
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
            this.mUserData.PenaltyDataMap.Remove(chrID);

            EventDispatcher.Broadcast(Events.EventType.PenaltyRoom_RemoveChrItem, chrID);
        }
    }

    /// <summary>
    /// 获取派遣人数
    /// </summary>
    public int GetChrCount(int buildingID)
    {
        // Counts every character in the map; the buildingID argument is not consulted.
        return this.mUserData.PenaltyDataMap.Count;
    }

    /// <summary>
    /// 获取派遣的工作名称
    /// </summary>
    public string GetDispatchName(int buildingID, int chrID)
    {
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        // Reads WorkData without a null check, so it expects a character that SchoolModel
        // currently tracks.
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
    }

    /// <summary>
    /// 弟子离开学府
    /// </summary>
    /// <param name="chrID"></param>
    public void OnDiscipleQuitSchool(int chrID)
    {
        // Same cleanup as UnScheduleChr in the opposite order, and without the RemoveChrItem
        // broadcast.
        if (this.mUserData.PenaltyDataMap.ContainsKey(chrID))
        {
            this.mUserData.PenaltyDataMap.Remove(chrID);
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
        }
    }

    public bool TryGetPenaltyData(int chrID, out PenaltyData penaltyData)
    {
        return this.mUserData.PenaltyDataMap.TryGetValue(chrID, out penaltyData);
    }

    /// <summary>
    /// Characters that leave are collected in removeList and processed after the loop, because
    /// UnScheduleChr removes from PenaltyDataMap.
    /// </summary>
    private void GameUpdate()
    {
        using (ListPool<int>.Block(out List<int> removeList))
        {
            // 计算接受禁闭调教的弟子情绪衰减
            foreach (var item in this.mUserData.PenaltyDataMap)
            {
                // 持续时间
                item.Value.Duration += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;

                // 感到不安的间隔
                item.Value.BegInterval -= SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
                // When the interval expires, it is re-rolled to a new 4320 to 5184 span and a
                // dialog opens. The else-if means no sadness accrues on that tick.
                if (item.Value.BegInterval <= 0f)
                {
                    item.Value.BegInterval = UnityEngine.Random.Range(3 * 24 * 60, 5185);
                    
                    // 弟子情绪不安
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                    string dialogID = "PenaltyRoom_" + item.Key;
                    // The lambda captures this iteration's item, so a later answer unschedules the
                    // right character. Yes, or any ID other than No, releases them.
                    System.Action<int> onSelect = (id) =>
                    {
                        if (id == (int)PromptButton.No)
                        {

                        }
                        else
                        {
                            // 解除安排
                            UnScheduleChr(item.Key);
                        }
                    };
                    // OpenUnique with a per-character DialogID; with no answer, the default No is
                    // chosen when the 30-second countdown ends. The two broadcasts then add Yes
                    // and No buttons to that dialog.
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
                    {
                        Content = Singleton<LocalizationManager>.Instance.FormatTextID("1517", chr.GetName(), chr.GetPersonalPronoun()),
                        DialogID = dialogID,
                        Type = DialogType.Custom,
                        DefaultBtnID = (int)PromptButton.No,
                        Countdown = 30f,
                        Callback = onSelect
                    });
                    EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0ul, dialogID, (int)PromptButton.Yes, Singleton<LocalizationManager>.Instance.GetText(ConstText.Yes));
                    EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0ul, dialogID, (int)PromptButton.No, Singleton<LocalizationManager>.Instance.GetText(ConstText.No));
                }
                else if(item.Value.Duration >= 7 * 24 * 60)
                {
                    // 情绪低落的持续减少弟子的忠诚
                    item.Value.SadDuration += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
                    if(item.Value.SadDuration >= 24 * 60)
                    {
                        // Each time SadDuration reaches a full day of 1440 units, it resets and
                        // one roll is made.
                        item.Value.SadDuration = 0;

                        // 离开学府的概率
                        int day = (int)item.Value.Duration / (24 * 60);
                        // Leave chance is 0.2 + (day − 7) × 0.1 with day truncated. It is 0.2 on
                        // day 7, 0.5 on day 10, and certain from day 15, since Random.value never
                        // exceeds 1.
                        if (UnityEngine.Random.value <= 0.2f + (day - 7) * 0.1f)
                        {
                            // 离开
                            removeList.Add(item.Key);
                        }
                        else
                        {
                            // 忠诚度减少
                            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item.Key);
                            if(chr != null)
                            {
                                // Failing the roll applies the "school-yiyu" modifier with
                                // arguments 1500 and 1 and logs a building record for it.
                                chr.AddModifier("school-yiyu", 1500, 1);
                                SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(mUserData.BuildingID,
                                    Singleton<LocalizationManager>.Instance.FormatTextID("1535", chr.GetName()));
                            }
                        }
                    }
                }
            }

            // 移除弟子
            if(removeList.Count > 0)
            {
                StringBuilder strBuilder = Util.GetStringBuilder();

                foreach (var chrID in removeList)
                {
                    // Unschedules before destroying the entity, so room data and dispatch are
                    // cleared even when no map entity is found.
                    this.UnScheduleChr(chrID);

                    // 记录弟子离开
                    MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID);
                    if(entityData != null)
                    {
                        string record = Singleton<LocalizationManager>.Instance.FormatTextID("1534", entityData.GetName());
                        strBuilder.AppendLine(record);

                        // 加入记录
                        SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(this.mUserData.BuildingID, record);

                        // 移除弟子
                        SingletonMonoBehaviour<MapEntityModel>.Instance.DestructEntityImmediate(entityData, EntityDestructType.Dead, true);
                    }
                }

                // All leave records are joined one per line into a single confirm prompt and a
                // School record.
                string content = strBuilder.ToString();
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Buttons = PromptButton.Yes,
                    Content = content,
                    YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                });
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, content);

                Util.RecycleStringBuiler(strBuilder);
            }
        }
    }
}

/*
 * Boots the game and runs its whole lifecycle. Start hooks the log and quit events, opens the
 * login panel and starts the Load coroutine, which registers JSON converters, sets up managers and
 * loads every model in ModelList on background tasks that it polls each frame. Errors from every
 * loading stage go into one StringBuilder; if any are present, an error message replaces the
 * normal post-load steps. StartGame, EndGame and UnLoadUserData then drive a session over the same
 * ModelList, and quitting goes through a confirmation prompt and the quitConfirmation flag. Game
 * data lives in GameDataMap, is saved at most once per frame per type, and a per-key counter hands
 * out sequential IDs.
 */
using UnityEngine.Events;
using System.Collections; using System.Collections.Generic; using System;
using UnityEngine; using System.Text;
using System.Security.Cryptography; using System.Threading.Tasks;
using DG.Tweening;
using Custom; using Custom.Distribution;
using Steamworks;

public class GlobalManager : SingletonMonoBehaviour<GlobalManager>
{
    /// <summary>
    /// Quit returns this flag to Application.wantsToQuit. It stays false until QuitWithoutConfrim
    /// sets it, so every other quit request is cancelled and turned into a prompt.
    /// </summary>
    public static bool quitConfirmation = false;
    public Services mServices;

    /// <summary>
    /// Load, Init, UnLoadUserData and SwitchEditModCoroutine all walk this list in its stored
    /// order. MaxProgress is sized from its count.
    /// </summary>
    public static List<IModel> ModelList = new List<IModel>();
    /// <summary>
    /// PackGameData calls a public PackGameData method on each entry by reflection.
    /// </summary>
    public static List<MonoBehaviour> ModelGOList = new List<MonoBehaviour>();

    /// <summary>
    /// Moves from CheckVersion to LoadData in Start, then to DataLoaded at the end of Load. It
    /// reaches DataLoaded even when loading reported errors.
    /// </summary>
    public GlobalState mGlobalState= GlobalState.CheckVersion;

    /// <summary>
    /// Keyed by GameDataType names. It stays null until LoadGameData runs on the loading task, and
    /// that method replaces a missing file with an empty map.
    /// </summary>
    Dictionary<string,BaseGameData> GameDataMap=null;

    public static bool VerificationFailed = false;

    public static Vector3[] Corners = new Vector3[4];

    #region  ProgressBar
    /// <summary>
    /// Load sets this to the model count plus one: one step per model's LoadInfo and one for the
    /// AfterLoadGameData pass.
    /// </summary>
    public static int MaxProgress = 0;
    public static int CurProgress = 0;

    public static int MaxModProgress = 0;
    public static int CurModProgress = 0;
    #endregion
    public static int CurrentArchiveVersion = 0;
    public static WaitForEndOfFrame WaitForEndOfFrame;

    /// <summary>
    /// The three CustomFunction lists below are null until Start creates them. The other Copied
    /// fields are never assigned here.
    /// </summary>
    public PerformModifierInfo CopiedPerformModifierInfo = null;

    public AttackEffect CopiedAttackEffect = null;
    public DefenceEffect CopiedDefenceEffect = null;
    public CustomFunction CopiedFunction = null;
    public FunctionArg CopiedFunctionArg = null;
    public BattleEffectConfig CopiedEffectConfig = null;
    public string CopiedFunctionArgType = null;
    public List<CustomFunction> CopiedEvents = null;
    public List<CustomFunction> CopiedConditions = null;
    public List<CustomFunction> CopiedActions = null;

    public MartialPreset CopiedMartialPreset = null;

    /// <summary>
    /// Holds the next value to hand out for each key. It stays null until LoadIDMap runs in Load,
    /// so GetNextID before then throws.
    /// </summary>
    Dictionary<string,int> SelfIncreasingIDMap = null;

    /// <summary>
    /// A key is present only while a save for that type is waiting for the end of the frame.
    /// </summary>
    Dictionary<string, bool> GameDataSaveFlagMap = new Dictionary<string, bool>();

    /// <summary>
    /// Filled only by PackGameData; GetPackGameDataDir depends on it.
    /// </summary>
    Dictionary<string, string> PackGameDataDirMap = null;

    private void Start()
    {
        // A handler returning false cancels the quit, which lets Quit show a prompt instead.
        Application.wantsToQuit += Quit;
        Application.logMessageReceived += LogCallback;
        // FileUtil is set up before its read and write methods are handed to LitJson as file
        // handlers.
        FileUtil.Init();
        LitJson.JsonMapper.RegisterFileHandler(FileUtil.ReadFileText, FileUtil.WriteFileText);
        Debug.developerConsoleVisible = false; 
        DOTween.Init(true, true, DG.Tweening.LogBehaviour.Default);
        DontDestroyOnLoad(gameObject);
        mGlobalState = GlobalState.LoadData;
        UIManager.Instance.Init();
        // UIManager must be initialised before any panel opens. Load later reports its outcome
        // over this login panel.
        UIManager.Instance.OpenUnique(PanelEnum.Login);
        CopiedEvents = new List<CustomFunction>();
        CopiedConditions = new List<CustomFunction>();
        CopiedActions = new List<CustomFunction>();
        // StartCoroutine runs Load up to its first yield straight away, so services and JSON
        // exporters exist before Start continues.
        StartCoroutine(Load());
        // The saved setting is used as an index into ResolutionList and must be within its range.
        Resolution resolution = GlobalUserSettingManager.ResolutionList[GlobalUserSettingManager.Setting.Resolution];
        Screen.SetResolution(resolution.width, resolution.height, GlobalUserSettingManager.Setting.IsFullScreen());
        Application.targetFrameRate = resolution.refreshRate;
    }

    
    private void LogCallback(string condition, string stackTrace, LogType logType)
    {
        // The empty catch keeps any exception thrown while showing the console panel from escaping
        // the log handler.
        try
        {
            // Messages with these two prefixes are dropped before the error check.
            if(condition.StartsWith("<RI.Hid>"))
            {
                return;
            }

            if(condition.StartsWith("FMOD"))
            {
                return;
            }
            if (logType == LogType.Exception || logType == LogType.Error)
            {
                // Only Error and Exception entries open the console, with the message followed by
                // its stack trace.
                UIManager.Instance.OpenUnique(PanelEnum.Console,LocalizationManager.Instance.Format("{0}\n{1}\n",condition,stackTrace));
            }
        }
        catch(Exception)
        {

        }
    }

    private bool Quit()
    {
        if (quitConfirmation)
        {
            return true;
        }
        else
        {
            // Passing false skips the auto-save branch, so a window-close request quits right
            // after "yes".
            RequestQuitConfirmation(false);
            return false;
        }
    }

    public void QuitWithoutConfrim()
    {
        // Unhooked first, so logs written during shutdown cannot open the console panel.
        Application.logMessageReceived -= LogCallback;
        quitConfirmation = true;
        ModManager.Shutdown();
        // Application.Quit raises wantsToQuit again. Quit now returns true because the flag was
        // just set.
        Application.Quit();
    }

    public void RequestQuitConfirmation(bool checkSave)
    {
        Action<bool> Callback = (bool confirm) =>
        {
            if (!confirm)
            {
                return;
            }

            // A save happens only when the caller asks for it and the school is on Master
            // difficulty. Every other confirmed case quits immediately.
            if(checkSave)
            {
                SchoolUserData userData = SchoolModel.Instance.mUserData;
                if (userData != null && userData.Difficulty == GameDifficulty.Master)
                {
                    UIManager.Instance.OpenUnique(PanelEnum.AutoSave);
                    StartCoroutine(AutoSave());
                }
                else
                {
                    QuitWithoutConfrim();
                }
            }
            else
            {
                QuitWithoutConfrim();
            }
        };

        // The callback does nothing unless the player picks Yes.
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes | PromptButton.No, Callback = Callback, Content = LocalizationManager.Instance.GetText("1541") });
    }

    IEnumerator AutoSave()
    {
        // One frame passes between opening the AutoSave panel and starting the save.
        yield return null;
        yield return SingletonMonoBehaviour<ArchiveModel>.Instance.SaveAuto();
        UIManager.Instance.CloseUnique(PanelEnum.AutoSave);
        // Runs only after the SaveAuto enumerator has finished.
        QuitWithoutConfrim();
    }


    /// <summary>
    /// Each value type gets both a plain exporter and a stream exporter. Both write x and y, or r,
    /// g, b and a, as separate properties of a JSON object. Game types register a Convert function,
    /// a stream Export function, or both, depending on the type.
    /// </summary>
    public void RegisterJsonExporter()
    {
        LitJson.JsonMapper.RegisterExporter<Vector2>((v, w) =>
        {
            w.WriteObjectStart();
            w.WritePropertyName("x");
            w.Write(v.x);
            w.WritePropertyName("y");
            w.Write(v.y);
            w.WriteObjectEnd();
        });
        LitJson.JsonMapper.RegisterExporter<Vector2Int>((v, w) =>
        {
            w.WriteObjectStart();
            w.WritePropertyName("x");
            w.Write(v.x);
            w.WritePropertyName("y");
            w.Write(v.y);
            w.WriteObjectEnd();
        });
        LitJson.JsonMapper.RegisterExporter<Color>((c, w) =>
        {
            w.WriteObjectStart();
            w.WritePropertyName("r");
            w.Write(c.r);
            w.WritePropertyName("g");
            w.Write(c.g);
            w.WritePropertyName("b");
            w.Write(c.b);
            w.WritePropertyName("a");
            w.Write(c.a);
            w.WriteObjectEnd();
        });
        LitJson.JsonMapper.RegisterStreamExporter<Vector2>((v, w) =>
        {
            w.WriteObjectStart();
            w.WritePropertyName("x");
            w.Write(v.x);
            w.WritePropertyName("y");
            w.Write(v.y);
            w.WriteObjectEnd();
        });
        LitJson.JsonMapper.RegisterStreamExporter<Vector2Int>((v, w) =>
        {
            w.WriteObjectStart();
            w.WritePropertyName("x");
            w.Write(v.x);
            w.WritePropertyName("y");
            w.Write(v.y);
            w.WriteObjectEnd();
        });
        LitJson.JsonMapper.RegisterStreamExporter<Color>((c, w) =>
        {
            w.WriteObjectStart();
            w.WritePropertyName("r");
            w.Write(c.r);
            w.WritePropertyName("g");
            w.Write(c.g);
            w.WritePropertyName("b");
            w.Write(c.b);
            w.WritePropertyName("a");
            w.Write(c.a);
            w.WriteObjectEnd();
        });
        LitJson.JsonMapper.RegisterObjectConvert<ChrSocialData>(ChrSocialData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<Character>(Character.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<CharacterImageSetMap>(CharacterImageSetMap.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<Modifier>(Modifier.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<ChrChannelRootData>(ChrChannelRootData.Convert);

        LitJson.JsonMapper.RegisterObjectConvert<ItemDataListUserData>(ItemDataListUserData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<MapEntityUserData>(MapEntityUserData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<FunctionArg>(FunctionArg.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<ItemFilter>(ItemFilter.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<RecipeInfo>(RecipeInfo.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<MapEntityData>(MapEntityData.Convert);

        LitJson.JsonMapper.RegisterObjectConvert<BaseRandomProperty>(BaseRandomProperty.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<ItemInfo>(ItemInfo.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<CropInfo>(CropInfo.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<AttackEffect>(AttackEffect.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<DefenceEffect>(DefenceEffect.Convert);

        LitJson.JsonMapper.RegisterObjectConvert<GlobalUserSetting>(GlobalUserSetting.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<ItemData>(ItemData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<EditorEquipData>(EditorEquipData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<BaseGameData>(BaseGameData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<StopeAreaData>(StopeAreaData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<CompoundKey>(CompoundKey.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<ExitInfo>(ExitInfo.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<PlayerInventoryData>(PlayerInventoryData.Convert);

        LitJson.JsonMapper.RegisterObjectConvert<TriggerEventKey>(TriggerEventKey.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<EventCacheData>(EventCacheData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<TriggerUserData>(TriggerUserData.Convert);
        LitJson.JsonMapper.RegisterObjectConvert<TriggerModGameData>(TriggerModGameData.Convert);

        LitJson.JsonMapper.RegisterStreamExporter<ChrSocialData>(ChrSocialData.Export);
        LitJson.JsonMapper.RegisterStreamExporter<Character>(Character.Export);
        LitJson.JsonMapper.RegisterStreamExporter<CharacterImageSetMap>(CharacterImageSetMap.Export);
        LitJson.JsonMapper.RegisterStreamExporter<Modifier>(Modifier.Export);
        LitJson.JsonMapper.RegisterStreamExporter<ChrChannelRootData>(ChrChannelRootData.Export);

        LitJson.JsonMapper.RegisterStreamExporter<ItemDataListUserData>(ItemDataListUserData.Export);
        LitJson.JsonMapper.RegisterStreamExporter<MapEntityUserData>(MapEntityUserData.Export);
        LitJson.JsonMapper.RegisterStreamExporter<FunctionArg>(FunctionArg.Export);
        LitJson.JsonMapper.RegisterStreamExporter<ItemFilter>(ItemFilter.Export);
        LitJson.JsonMapper.RegisterStreamExporter<RecipeInfo>(RecipeInfo.Export);
        LitJson.JsonMapper.RegisterStreamExporter<ItemInfo>(ItemInfo.Export);

        LitJson.JsonMapper.RegisterStreamExporter<Trigger>(Trigger.Export);

        LitJson.JsonMapper.RegisterStreamExporter<ItemData>(ItemData.Export);
        LitJson.JsonMapper.RegisterStreamExporter<StopeAreaData>(StopeAreaData.Export);
        LitJson.JsonMapper.RegisterStreamExporter<EditorEquipData>(EditorEquipData.Export);
        LitJson.JsonMapper.RegisterStreamExporter<CompoundKey>(CompoundKey.Export);
        LitJson.JsonMapper.RegisterStreamExporter<PlayerInventoryData>(PlayerInventoryData.Export);

        LitJson.JsonMapper.RegisterStreamExporter<TriggerEventKey>(TriggerEventKey.Export);
        LitJson.JsonMapper.RegisterStreamExporter<EventCacheData>(EventCacheData.Export);

        // Registers a validation function for PerformModifierInfo, alongside the converters and
        // exporters above.
        LitJson.JsonMapper.RegisterValidateFunc<PerformModifierInfo>(PerformModifierInfo.Validate);
    }

    IEnumerator Load()
    {
        UnityLogService logService = new UnityLogService();
        JsonSerializeService serializeService = new JsonSerializeService();
        // The log service built here is also passed to Init, which gives it to LocalizationManager
        // and to each model.
        mServices = new Services(logService, serializeService);
        RegisterJsonExporter();
        // Seeds Unity's random generator from the current clock, so each launch gets a different
        // sequence.
        UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
        yield return 0;
        Debug.LogFormat("VersionConfig[{0}.{1}.{2}]", GlobalConfigManager.VersionConfig.MainVersion, GlobalConfigManager.VersionConfig.FunctionVersion, GlobalConfigManager.VersionConfig.FixVersion);
        Debug.Log("MemorySize:" + SystemInfo.systemMemorySize + "MB");

        // This check only writes a log entry; loading goes on in every branch.
        if(!SteamClient.IsValid)
        {
            Debug.Log("piracy");
        }
        else
        {
            if(SteamClient.IsLoggedOn)
            {
                // The stat is read only when the Steam client is valid and logged on.
                int stat = SteamUserStats.GetStatInt("stat_anti");
                if (stat != 1132)
                {
                    Debug.Log("piracy");
                }
            }
        }

        yield return 0;
        // Each yield gives back one frame between start-up stages, so the login panel keeps
        // drawing.
        EditableAssetsManager.Init();
        yield return 0;
        SingletonMonoBehaviour<AudioManager>.Instance.Init();
        SingletonMonoBehaviour<AudioManager>.Instance.SetBackgroundMusicType(BackgroundMusicType.Login);
        yield return 0;
        CharacterImageManager.Init();
        yield return 0;
        // Only reads each model's Instance property. It runs before MaxProgress is taken, so the
        // count covers whatever ModelList holds by then.
        InitInstance();
        LoadIDMap();
        yield return 0;
        BattleManager.Instance.Init();
        yield return 0;
        MapEntityAIManager.Instance.Init();
        StartCoroutine(MapEntityAIManager.Instance.PreGenerateAI());
        TextFormater.Init();
        yield return 0;

        // With 10 models, MaxProgress is 11. The LoadInfo phase moves CurProgress to 10 and the
        // line after the AfterLoadGameData loop moves it to 11.
        MaxProgress = ModelList.Count + 1;
        CurProgress = 0;

        // Runs each model's InitModel one frame at a time before any game data is read.
        yield return Init(logService);
        ModManager.PreInit();

        List<IModel> syncLoadModelList = new List<IModel>();
        List<IModel> asyncLoadModelList = new List<IModel>();

        // Collects every exception from the stages below. A non-empty builder at the end switches
        // to the error path.
        StringBuilder sb = Util.GetStringBuilder();

        int finishedCount = 0;
        // Reads the shared game data first, then each model's own game data on one background
        // task. The seven listed model types are put in a list of their own.
        Task.Run(()=>
        {
            try
            {
                LoadGameData();
            }
            catch (Exception e)
            {
                sb.AppendLine(e.Message + "\n" + e.StackTrace);
            }

            foreach (IModel model in ModelList)
            {
                if (model is MapEntityModel
                    || model is CharacterModel
                    || model is MartialSkillModel
                    || model is ModifierModel
                    || model is MapModel
                    || model is ItemModel
                    || model is TriggerModel)
                {
                    syncLoadModelList.Add(model);
                }
                else
                {
                    asyncLoadModelList.Add(model);
                }

                try
                {
                    model.LoadGameData();
                }
                catch (Exception e)
                {
                    sb.AppendLine(e.Message + "\n" + e.StackTrace);
                }
                // Incremented whether or not LoadGameData threw, so the polling loop below always
                // ends once every model has been processed.
                finishedCount++;
            }
        });
        while(finishedCount != ModelList.Count)
        {
            yield return 1;
        }
        // Reused as the counter of finished per-model tasks in the next phase.
        finishedCount = 0;
        bool finish = false;
        foreach (IModel model in syncLoadModelList)
        {
            // Each model in syncLoadModelList runs LoadInfo on its own task, alongside the others.
            Task.Run(() =>
            {
                try
                {
                    model.LoadInfo();
                }
                catch (Exception e)
                {
                    sb.AppendLine(e.Message + "\n" + e.StackTrace);
                }
                CurProgress++;
                System.Threading.Interlocked.Increment(ref finishedCount);
            });
        }

        // The remaining models run LoadInfo one after another on a single task. It then spins
        // until every per-model task above has finished, so finish is set only when all LoadInfo
        // calls are done.
        Task.Run(() =>
        {
            try
            {
                foreach (IModel model in asyncLoadModelList)
                {
                    // An exception here ends this loop, and later models in the list skip
                    // LoadInfo; it is still caught below and finish is still set.
                    model.LoadInfo();
                    CurProgress++;
                }
                while (System.Threading.Volatile.Read(ref finishedCount) != syncLoadModelList.Count)
                {
                };
            }
            catch (Exception e)
            {
                sb.AppendLine(e.Message + "\n" + e.StackTrace);
            }

            finish = true;
        });
        while(!finish)
        {
            yield return 1;
        }
        

        // AfterLoadGameData runs on the main thread, one model per frame, only after every
        // LoadInfo call has finished.
        foreach (IModel model in ModelList)
        {
            try
            {
                model.AfterLoadGameData();
            }
            catch (Exception e)
            {
                sb.AppendLine(e.Message + "\n" + e.StackTrace);
            }
            yield return 1;
        }
        CurProgress++;
        try
        {
            CharacterModel.Instance.CheckGameData();
        }
        catch (Exception e)
        {
            sb.AppendLine(e.Message + "\n" + e.StackTrace);
        }
        yield return 1;

        // Any error closes the login panel and shows an error message. The mod initialisation and
        // announcement below are then skipped.
        if(sb.Length>0)
        {
            Debug.Log(sb.ToString());
            UIManager.Instance.CloseUnique(PanelEnum.Login);
            UIManager.Instance.OpenUnique(PanelEnum.Message, "错误", "游戏数据错误，请尝试检查游戏完整性");
        }
        else
        {
            ModManager.Init();
            yield return 0;
            UIManager.Instance.OpenUnique(PanelEnum.Announcement);
            yield return null;
        }

        mGlobalState = GlobalState.DataLoaded;
        // Sent on both paths, after mGlobalState reaches DataLoaded.
        EventDispatcher.Broadcast(Events.Data.UpdateState);
        Util.RecycleStringBuiler(sb);
        Debug.Log("游戏数据读取完成。");
    }

    void  InitInstance()
    {
        DataManager dataManager=DataManager.Instance;
        BattleManager battleManager = BattleManager.Instance;
        LocalizationManager localizationManager=Singleton<LocalizationManager>.Instance;
        TimeModel timeModel=TimeModel.Instance;
        ContextModel contextModel=ContextModel.Instance;

        ItemModel itemModel=ItemModel.Instance;
        ModifierModel modifierModel=ModifierModel.Instance;
        ChannelModel channelModel=ChannelModel.Instance;
        CharacterModel characterModel=CharacterModel.Instance;
        CharacterStatUtility characterStatUtility=CharacterStatUtility.Instance;
        SchoolModel schoolModel=SingletonMonoBehaviour<SchoolModel>.Instance;

        RecipeModel recipeModel=RecipeModel.Instance;
        
        ObstacleModel obstacleModel=ObstacleModel.Instance;
        BuildingModel buildingModel=BuildingModel.Instance;
        MainHallModel mainHallModel=MainHallModel.Instance;
        FarmModel farmModel=FarmModel.Instance;
        WineWorkshopModel wineWorkshopModel=WineWorkshopModel.Instance;
        PenaltyRoomModel penaltyRoomModel=PenaltyRoomModel.Instance;
        StopeModel stopeModel=StopeModel.Instance;
        MartialSkillModel martialSkillModel=MartialSkillModel.Instance;
        KnowledgeModel knowledgeModel=KnowledgeModel.Instance;
        TrainingRoomModel trainingRoomModel=TrainingRoomModel.Instance;
        ClassRoomModel classRoomModel=ClassRoomModel.Instance;
        QuietroomModel quietroomModel=QuietroomModel.Instance;
        SmithyModel smithyModel=SmithyModel.Instance;
        BattleModel battleModel=BattleModel.Instance;
        EscortAgencyModel escortAgencyModel = EscortAgencyModel.Instance;
        ProduceModel produceModel = ProduceModel.Instance;
        KitchenModel kitchenModel = KitchenModel.Instance;
        DispensaryModel dispensaryModel= DispensaryModel.Instance;
        TailorModel tailorModel= TailorModel.Instance;
        HandworkModel handworkModel= HandworkModel.Instance;
        WorkshopModel workshopModel= WorkshopModel.Instance;
        EnvironmentObjModel environmentObjModel= EnvironmentObjModel.Instance;
        CorpseModel corpesModel = CorpseModel.Instance;

        MapModel mapModel = MapModel.Instance;
        RandomQuestModel randomQuestModel = RandomQuestModel.Instance;
        MapEntityModel mapEntityModel = MapEntityModel.Instance;
        MapEntityAIModel mapEntityAIModel = MapEntityAIModel.Instance;
        AllianceModel allianceModel = AllianceModel.Instance;
        ShopModel shopModel = ShopModel.Instance;
        PointStoreModel pointStoreModel = PointStoreModel.Instance;
        RecordModel recordModel = RecordModel.Instance;
        TriggerModel triggerModel = TriggerModel.Instance;
        QuestModel questModel = QuestModel.Instance;
        ArchiveModel archiveModel=ArchiveModel.Instance;
        HouseModel houseModel = HouseModel.Instance;
        InjuryModel injuryMode = InjuryModel.Instance;
        PoisonModel poisonModel = PoisonModel.Instance;
        ClinicModel clinicModel = ClinicModel.Instance;
        ChallengeModel challengeModel=ChallengeModel.Instance;
        GambleModel gambleModel=GambleModel.Instance;
        TechnologyModel technologyModel = TechnologyModel.Instance;
        FormularModel formularModel = FormularModel.Instance;
        FunctionModel functionModel= FunctionModel.Instance;
        MapInteractionModel mapInteractionModel = MapInteractionModel.Instance;
        ForestModel forestModel= ForestModel.Instance;
        CriminalModel criminalModel= CriminalModel.Instance;
        BountyModel bountyModel= BountyModel.Instance;
        ScheduleModel scheduleModel=ScheduleModel.Instance;
        TipsModel tipsModel=TipsModel.Instance;
        GuideModel guideModel= GuideModel.Instance;
        MartialCompeteModel martialCompeteModel = MartialCompeteModel.Instance;
        WulinCompetitionModel wulinCompetitionModel = WulinCompetitionModel.Instance;
        WudaoModel wudaoModel = WudaoModel.Instance;
        FairylandModel fairylandModel = FairylandModel.Instance;
        AudioModel audioModel=AudioModel.Instance;
        SchoolShopModel schoolShopModel=SchoolShopModel.Instance;
        SchoolTheatreModel schoolTheatreModel= SchoolTheatreModel.Instance;
        SocialContactModel socialContactModel = SocialContactModel.Instance;
        StableModel stableModel = StableModel.Instance;
        CommonRegionModel commonRegionModel = CommonRegionModel.Instance;
        AppreciateModel appreciateModel= AppreciateModel.Instance;
        FestivalModel festivalModel = FestivalModel.Instance;
        MusicModel musicModel = MusicModel.Instance;
        WeiqiModel weiqiModel = WeiqiModel.Instance;
    }


    IEnumerator Init(UnityLogService logService)
    {
        // Localization is initialised before any model's InitModel runs.
        LocalizationManager.Instance.Init(logService, -1);
        foreach(IModel model in ModelList)
        {
            model.InitModel(logService);
            yield return 0;
        }
    }

    public void OpenConstantUI()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Main);
        UIManager.Instance.OpenUnique(PanelEnum.FloatingMsg);
        UIManager.Instance.OpenUnique(PanelEnum.Map);
        UIManager.Instance.OpenUnique(PanelEnum.TraceLog);
        UIManager.Instance.OpenUnique(PanelEnum.Record);
        UIManager.Instance.OpenUnique(PanelEnum.Tips);
        UIManager.Instance.OpenUnique(PanelEnum.CharacterList);
        UIManager.Instance.OpenUnique(PanelEnum.MapOverview);
    }

    public void StartGame()
    {
        // The context comes from ContextModel's pool and is handed back right after the event has
        // been triggered.
        Context context = ContextModel.Instance.GetContext();
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.GameLoadEvent, context);
        ContextModel.Instance.Recycle(context);

        GameTempValue.Reset();
        // Resets to zero, which clears the increment that StartEndGame leaves behind from the last
        // session.
        TimeModel.Instance.TimeStop = 0;
        OpenConstantUI();
        // Enters the map at the location stored in the loaded user data, so user data must already
        // be present.
        MapModel.Instance.EnterMap(MapModel.Instance.mUserData.LocationID);
        SchoolModel.Instance.CheckWorkData();
    }

    public void UnLoadUserData()
    {
        // Cleared before the models drop their data.
        GameTempValue.SaveFileLoaded = false;
        foreach (IModel model in ModelList)
        {
            model.UnloadUserData();
        }
        // Listeners hear this only after every model has unloaded its user data.
        EventDispatcher.Broadcast(Events.UnloadUserData);
    }

    public void EndGame(bool showPrompt)
    {
        // Resets the time scale so the prompt and the fade that follows run at normal speed.
        Time.timeScale = 1;
        if(showPrompt)
        {
            // The character found here is not used below.
            Character character = CharacterModel.Instance.GetChrByID(CharacterModel.Instance.mUserData.LeaderChrID);
            string text = LocalizationManager.Instance.GetText(ConstText.GameOver);
            text = text.ReplaceParam("School", SchoolModel.Instance.mUserData.SchoolName);
            Action<bool> yesCallback = (bool confirm) =>
            {
                if (confirm)
                {
                    StartEndGame();
                }
            };
            AudioManager.Instance.SetBackgroundMusicType(BackgroundMusicType.GameOver);
            // The prompt has only a Yes button; confirming it starts the fade-out teardown.
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Content = text, Callback = yesCallback, Buttons = PromptButton.Yes, YesText = LocalizationManager.Instance.GetText(ConstText.Confirm) });
        }
        else
        {
            StartEndGame();
        }
        
    }

    public IEnumerator EndGameCoroutine()
    {
        // Tears down at the end of the current frame, not in the middle of it.
        yield return new WaitForEndOfFrame();
        EndGame();
    }

    void StartEndGame()
    {
        // Raises TimeStop and sets EndingGame for the duration of the fade before EndGame runs.
        // StartGame later sets TimeStop back to zero.
        TimeModel.Instance.TimeStop++;
        GameTempValue.EndingGame = true;
        // EndGame is passed as the callback for this fade blocker.
        UIManager.Instance.AddFadeBlocker(10, 0.5f, EndGame);
    }

    public void EndGame()
    {
        // Closes every panel and stops all audio before mods are unloaded and every model drops
        // its user data. After that it goes back to the login panel.
        UIManager.Instance.CloseAll();
        UIManager.Instance.ShowAll();
        AudioManager.Instance.StopAll(true);
        AudioManager.Instance.SetBackgroundMusicType(BackgroundMusicType.Login);
        ModManager.UnloadMods(true);
        UnLoadUserData();
        UIManager.Instance.OpenUnique(PanelEnum.Login);
    }

    public void SwitchEditMod(ModInfo modInfo)
    {
        StartCoroutine(SwitchEditModCoroutine(modInfo));
    }

    IEnumerator SwitchEditModCoroutine(ModInfo modInfo)
    {
        // The AutoSave panel stays open until the mod data, the FixInfo step and the assets have
        // all been processed.
        UIManager.Instance.OpenUnique(PanelEnum.AutoSave, "正在打开模组……");
        yield return 1;
        StringBuilder erorrSb = Util.GetStringBuilder();

        // Starts at 1 to count the single task that loads the models with fewer files. Each model
        // with a large mod file count adds one more.
        int maxTaskCount = 1;
        int progress = 0;

        List<IModel> fewFilesModelList = new List<IModel>();

        // A model that throws is noted in the error log, so its task still counts as done.
        void LoadModGameData(IModel model)
        {
            try
            {
                model.LoadModGameData(modInfo);
            }
            catch (Exception e)
            {
                lock (erorrSb)
                {
                    erorrSb.AppendLine(e.Message).AppendLine(e.StackTrace);
                }
            }
        }

        foreach (IModel model in ModelList)
        {
            // Models with 50 or more mod files each get their own task. With 3 such models,
            // maxTaskCount ends at 4 and the loop below waits until progress reaches 4.
            if (model.GetModFileCount(modInfo) >= 50)
            {
                Task.Run(() =>
                {
                    LoadModGameData(model);
                    System.Threading.Interlocked.Increment(ref progress);
                });
                maxTaskCount++;
            }
            else
            {
                fewFilesModelList.Add(model);
            }
        }

        // The smaller models load one after another on one shared task, which adds a single step
        // to progress.
        Task.Run(() =>
        {
            foreach(IModel model in fewFilesModelList)
            {
                LoadModGameData(model);
            }
            System.Threading.Interlocked.Increment(ref progress);
        });

        // Polled once per frame; maxTaskCount is final by this point because the loop that set it
        // has finished.
        while (progress < maxTaskCount)
        {
            yield return 1;
        }
        try
        {
            // Runs only after every model has loaded its mod data. Cryptographic and other
            // failures are both logged the same way.
            ModManager.FixInfo(modInfo, true);
        }
        catch(CryptographicException e)
        {
            erorrSb.AppendLine(e.Message).AppendLine(e.StackTrace);
        }
        catch(Exception e)
        {
            erorrSb.AppendLine(e.Message).AppendLine(e.StackTrace);
        }

        // Assets load from the mod after its data and info have been processed.
        yield return EditableAssetsManager.LoadFromModCoroutine(modInfo,true);

        // Errors are only written to the log; no message panel is shown.
        if (erorrSb.Length > 0)
        {
            Debug.Log(erorrSb.ToString());
        }
        Util.RecycleStringBuiler(erorrSb);
        UIManager.Instance.CloseUnique(PanelEnum.AutoSave);
    }

    /// <summary>
    /// Creates an empty map, so every key's counter starts again at 0 after each load.
    /// </summary>
    public void LoadIDMap()
    {
        SelfIncreasingIDMap = new Dictionary<string, int>();
    }

    public void SaveIDMap()
    {
    }

    /// <summary>
    /// A missing key reads as 0, is stored as 1 and returns 0. The next call with the same key
    /// returns 1.
    /// </summary>
    public int GetNextID(string key)
    {
        SelfIncreasingIDMap.TryGetValue(key, out int value);
        SelfIncreasingIDMap[key] = value + 1;
        SaveIDMap();
        return value;
    }

    /// <summary>
    /// Returns strings like key_0, then key_1, using the same counter as GetNextID.
    /// </summary>
    public string GetNextStringId(string key)
    {
        return key + "_" + GetNextID(key).ToString();
    }

    void LoadGameData()
    {
        // A missing or unreadable combined file leaves null, which becomes an empty map below.
        GameDataMap= DataManager.Instance.Load<Dictionary<string, BaseGameData>>("GameData",DataType.Game);
        if (GameDataMap == null)
        {
            GameDataMap = new Dictionary<string, BaseGameData>();
        }
        // SaveGameData writes a type under its own name; that file is read over the one in GameData.
        foreach (string key in new List<string>(GameDataMap.Keys))
            GameDataMap[key] = DataManager.Instance.Load<BaseGameData>(key, DataType.Game) ?? GameDataMap[key];
    }

    public void SaveGameData(GameDataType type)
    {
        // Saves asked for in one frame are written once, at its end.
        if (GameDataSaveFlagMap.TryAdd(type.ToString(), true))
            StartCoroutine(SaveGameData(type.ToString()));
    }

    /// <summary>
    /// Writes the state at the end of the frame, so later changes in the same frame are included.
    /// Removing the key allows the next save to be scheduled.
    /// </summary>
    IEnumerator SaveGameData(string key)
    {
        yield return new WaitForEndOfFrame();
        // The key must already be in GameDataMap, or the indexer throws.
        DataManager.Instance.Save(key, GameDataMap[key], DataType.Game);
        GameDataSaveFlagMap.Remove(key);
    }

    /// <summary>
    /// Returns true whenever the key exists. result can still be null if the stored object is not a
    /// T.
    /// </summary>
    public bool TryGetGameData<T>(GameDataType type,out T result) where T:BaseGameData
    {
        result = null;
        if(GameDataMap.TryGetValue(type.ToString(),out BaseGameData value))
        {
            result =value as T ;
            return true;
        }
        return false;
    }

    public string GetPackGameDataDir(string key)
    {
        // PackGameData must have filled PackGameDataDirMap first, and the key must be present, or
        // this throws.
        return FileUtil.GameDataPackPath + PackGameDataDirMap[key];
    }

    public void PackGameData()
    {
        PackGameDataDirMap = DataManager.Instance.Load<Dictionary<string, string>>("PackGameDataDir", DataType.Game);
        foreach (var model in ModelGOList)
        {
            // Each entry's type needs a public parameterless method named PackGameData; if there
            // is none, GetMethod returns null and Invoke throws.
            model.GetType().GetMethod(nameof(PackGameData)).Invoke(model, null);
        }
        // Localization packs its data after every model has packed its own.
        Singleton<LocalizationManager>.Instance.PackGameData();
    }
}

/// <summary>
/// 界面的标记枚举
/// </summary>
public enum PanelEnum
{
    // 桌面UI
    Login = 0,          // 登入
    /// <summary>
    /// Values are explicit and sparse; gaps are not free to reuse if stored or configured ids
    /// already point to them.
    /// </summary>
    Main = 1,           // 主面板
    /// <summary>
    /// The numbers are the panel identifiers, so changing one changes which panel that id opens.
    /// </summary>
    Stope = 3,          // 矿场
    Dispatch = 4,       // 派遣
    Farm = 5,           // 庄园
    SelectRecipe = 6,   // 配方选择
    SelectCharacter = 7,// 人物选择
    Smithy = 8,           // 铁匠铺
    /// <summary>
    /// Values are not ordered by category; desktop, battle and editor panels are interleaved.
    /// </summary>
    SelectLevel = 10,       // 选取关卡
    LevelDetail = 11,       // 关卡详情页面
    Battle = 12,            // 战场
    BattleOver = 13,        // 战斗结束
    EditorMain = 14,       // 数据编辑
    EditorCharacter = 15, // 编辑角色数据
    EditorItem = 16, // 编辑物品数据
    EditorEquip = 17, // 编辑装备数据
    Prompt = 18,      // 弹窗提示页面
    Restaurant = 19,    // 酒馆
    ItemDetail = 21,    // 物品详情
    EditorLocalization = 22,
    Location = 25,      // 江湖地点
    EditorMartialSkill = 26,   // 编辑武功数据
    LocationEditor = 27,       // 地点编辑器
    LocationPosEditor = 28,    // 地点位置编辑器
    TrainingRoom = 29,  // 练功房
    SelectMartialSkill = 30,    // 选择可学习武功
    Travel = 31,            // 游历
    EscortAgency = 32,      // 镖局接镖
    Dispensary = 33,        // 药庄
    Map = 34,           // 地图
    MapEditor = 35,     // 地图编辑器
    Record = 36,        // 江湖异闻录记录
    SelectMap = 37,     // 选择地图
    SelectRegion = 38,  // 选择地点
    CreateEntityData = 39,  // 创建实体数据
    SelectConditionTarget = 40,  // 选择条件目标
    EnvironmentObjEditor = 41,   // 地图环境物编辑器
    EditMapInteraction = 42,    // 地图交互内容编辑
    SelectMapInteraction = 43,  // 选择地图交互内容
    EditorCharacterAvatar = 44, // 角色图像编辑器
    EditMapEntity = 45,         // 地图实体值编辑器
    Trade = 46,         // 交易
    Container = 47,     // 容器
    MainHall = 48,          // 天命神殿
    EditorRecipe = 49,      // 配方编辑器
    EditorQuest = 50,       // 任务编辑器
    EditorInteger = 52,     // 整数值编辑器
    EditorEnum = 53,        // 枚举值编辑器
    BattlePrepare = 55,     // 战斗准备
    EditorModifier = 56,    // 效果编辑器
    EditorCharacterSetting = 57,    // 人物问答项编辑
    ChrSettingInfo = 58,            // 性别人物选择
    CityOperation = 59,     // 建筑派遣
    BuildingDetail = 60,    // 建筑详情
    /// <summary>
    /// Some entries have no label; their name is the only description.
    /// </summary>
    Archive = 61,
    TriggerEditor = 62,
    TriggerSetting = 63,
    SelectMapEntityData = 64,
    EditorDouble = 65,      // 浮点数编辑
    EditorBoolean = 66,     // 布尔值编辑
    EditorString = 67,      // 字符串编辑
    SelectAllRegion = 68,     // 选择所有地点
    House = 69,             // 民居
    CharacterList = 70,     // 人物列表
    SelectTrigger = 71,     // 选择触发器
    EditMapEntityData = 72, // 编辑地图交互物参数
    EditExitInfo = 73,      // 编辑出入口区画信息
    EditorTime = 74,        // 编辑时间
    SelectQuest = 75,       // 选择任务
    SelectBackpack = 76,    // 选择背包
    TraceLog = 77,          // 踪迹日志
    Kitchen = 78,           // 后厨
    Clinic = 79,            // 医馆
    Stable = 80,            // 马厩
    Gate = 81,              // 江湖之门
    EditorRandomQuest = 83, // 编辑随机任务
    EditorRandomItem = 85,  // 编辑酒肆掉落物
    SelectStolenItem = 86,  // 选择窃取物品
    EntityDetail = 87,      // 实体创建详情
    MainCity = 90,          // 主城界面
    BuildingConstruction = 91,  // 建设界面
    SelectCrop = 92,        // 选择耕种作物
    SelectColor = 93,       // 选择颜色
    Gamble = 94,            // 额角
    Weiqi = 95,             // 围棋
    EditorWeiqi = 96,       // 围棋编辑器
    EditorAlliance = 97,            // 编辑帮派 
    SelectAlliance = 98,            // 请求帮助
    AllianceGiftGiving = 99,        // 帮派贡品送礼
    EditorAllianceRelation = 100,   // 编辑帮派关系
    EditorWeightTable = 101,        // 编辑权重表
    EditorSliderInteger = 102,      // 编辑滚动条整数数值
    EditorAllianceIntruder = 103,   // 编辑帮派入侵者
    SelectCharacterInfo = 104,      // 选择角色
    TravelPrepare = 105,            // 游历准备
    EditorFormular = 106,           // 编辑剧情公式
    EditorFormularList = 108,       // 编辑剧情公式列表
    EditAmount = 109,               // 选择编辑金钱
    SelectMapEntity = 111,          // 选择地图实体值
    EditorNormalItemList = 115,     // 编辑正常物品列表
    EditorNormalItem = 116,     // 编辑正常物品
    EditorRandomItemList = 117,     // 编辑随机物品列表
    EditorInjury = 118,             // 编辑内伤

    /// <summary>
    /// Blank lines only group entries; they do not affect values.
    /// </summary>
    Debug = 119,                    // Debug面板
    SelectTriggerVariable = 120,    //选择触发器变量
    EditorLanguageData = 121,       // 编辑本地化数据
    ClassRoom = 122,                // 教室
    InjuryDetail = 123,             // 内伤详情
    EditorAttackEffect = 124,       // 编辑攻击效果
    EditorPrerequisite = 125,       // 编辑知识和武功前置条件
    Prologue = 126,                 // 灰烬序章
    ModifierInfo = 127,             // 效果信息
    MovesInfo = 128,                // 招式信息
    Tips = 129,                     // 提示
    EditorDefenceEffect = 130,      // 编辑防御效果
    EditorFunctionArg = 132,        // 编辑函数参数

    EditorChrProperty = 134,        // 编辑角色属性
    EditorEnumFlag = 136,           // 枚举组合值编辑
    EditorEnumList = 137,           // 枚举值列表
    SelectEffect = 138,             // 选择效果
    SelectTrailPreset = 139,        // 选择踪迹预设
    CreateSchool = 140,             // 创建门派
    Forest = 141,                   // 漓江塔
    Bank = 142,                     // 钱庄
    EditorForest = 143,             // 漓江塔编辑器
    ForestObjectDetail = 144,       // 漓江塔物件详情
    EditorShop = 145,               // 商店编辑器
    EditorFloat = 146,              // 浮点值编辑器
    SelectString = 147,             //选择字符串内容
    LocationTip = 148,              //地点信息提示
    Forge = 149,                    // 锻造
    Option = 150,                   // 设置
    EditorTimePeriod = 151,         // 时间序列编辑器
    RegionPreview = 153,            // 地点预览
    TechTest = 158,                 //科技测试
    TechEditor = 159,               //科技编辑器
    TechModuleEditor = 160,         //科技模块编辑器
    EditorShopItem = 161,           //商店物品编辑器
    EditorShopItemList = 162,       //商店物品列表编辑器
    InitialMap = 163,               //初始地图
    TechTree = 164,                 //科技树
    Dialog = 165,                   //对话框
    BountyBoard = 167,              //悬赏榜
    EditorBounty = 168,             //赏金编辑器
    SelectQuestStage = 169,         //选择任务阶段
    EditorCharacteristic = 170,     //编辑特征
    SelectCompeteSkill = 172,       //选择切磋特长
    CharacteristicDetail = 173,     //特征详情
    EditorItemGroup = 175,          //物品组编辑器
    EditorModifierGroup = 176,      //效果组编辑器
    SelectMartialAnim = 178,         //选择武学动画
    Produce = 179,                  //制作
    TailorRoom = 180,               //裁缝房
    HandworkRoom = 181,             //女工房
    /// <summary>
    /// EditorPerformModifier and EditorPerformEffect carry the same inline label but are distinct
    /// panels with different ids.
    /// </summary>
    EditorPerformModifier = 182,    //武功使用后的临时效果编辑器
    Schedule = 183,                 //日程表
    Decoration = 185,               //装潢
    Workshop = 186,             //工作坊
    /// <summary>
    /// This ToolTip member is a panel id and has no relation to the ToolTip attribute used on other
    /// enums.
    /// </summary>
    ToolTip = 187,                //提示信息窗口
    ResourceDetail = 189,        //资源详情
    Quietroom = 191,            //静室
    PointShop = 193,            //点数兑换
    DiscipleToolTip = 194,     //弟子信息悬浮窗口
    PropertyDetail = 195,       //属性详情
    Setting = 196,              //游戏设置
    AutoSave = 197,             //自动存档
    CommonRegion = 199,         //过渡地点
    RegionShop = 200,       //地点商店
    SchoolShop = 201,       //门派商店
    SchoolTheatre = 202,        //门派剧场
    SaveArchive = 203,          //保存存档
    SelectItemList = 204,       //选择物品列表
    EditorCommonRegion = 205,   //编辑过渡地点
    BuildingRecord = 206,       //建筑简报
    ChangeShopType = 207,       //修改商品来源类型，例如酒肆、医馆
    SelectForest = 209,         //选择关卡
    ForestAreaDetail = 210,     //江湖试炼场关卡详情
    UnzipData = 211,            //解压数据
    EditorPropertyRequirement = 213,    //属性需求编辑器
    StopeAreaDetail = 215,      //金风铁矿区域详情信息
    /// <summary>
    /// Same label as EditorPerformModifier, different id.
    /// </summary>
    EditorPerformEffect = 216,  //武功使用后的临时效果编辑器
    SmallMap = 217,             //小地图
    HotKey = 218,               //快捷键设置一键式锁定对象
    AllianceShop = 219,         //帮派商店
    StablePrepare = 222,        //马厩出发
    EditString=223,             //编辑字符串
    Announcement = 224,         //系统公告
    RogueExchange = 225,        //崆峒派悬念界面
    RogueShop = 226,            //崆峒派商店

    /// <summary>
    /// Entries from here on use many scattered gaps; check the highest value, 378, before choosing
    /// a new id.
    /// </summary>
    Masker = 228,   //蒙版
    EditableAnimEditor = 229,
    ImagePicker = 230,
    ModEditor = 231,
    EditableAssetPicker = 232,//可编辑素材选择器
    SelectMod = 233,
    Busy = 235,                //繁忙遮罩器
    ImageConfig = 237,              //图片位置编辑器
    SelectAllianceList = 238,       //帮派列表
    EditorAllianceEntityInfo = 240, //帮派实体信息编辑器
    ModList = 244,                  //创意工坊Mod列表

    ModShop = 246,      // Mod商店
    EditorAllianceGoods = 247,      //编辑帮派商品
    SelectChrSetting = 248,         //选择角色性格
    Loading = 250,                  //游戏正在加载界面
    CreateRegion = 251,             //创建地点
    EditorTriggerConfig = 252,      //触发器编辑器
    CharacterImageConfig = 254,     //人物素材位置缩放编辑
    EditorRandomProperty = 255,     //编辑随机属性
    Enchase = 256,                  //镶嵌界面
    RepairEquip = 257,              //修复界面
    Appreciate = 258,               //鉴赏系统
    Message = 259,                  //江湖抄报

    SelectDataWithIntID = 260,      //选择数据
    Console = 261,                  // Debug控制台
    MartialList = 262,                  // 武功列表
    CharacterMartialList = 263,         // 角色武功列表
    MartialDetail = 264,                // 武功详情
    CharacterDetailWithList = 265,        // 角色详情（武功列表、刀剑榜）
    SelectMedicine = 266,               // 选择药品
    InteractionProgress = 267,          // 交互事件处理进度

    Book = 268,                 //书籍
    QuestMessage = 269,         //任务消息
    SelectKnowledge = 270,      //选择技能
    KnowledgeInfo = 271,        //技能信息

    SelectModifier = 272,       //选择效果
    EditorStable = 273,         //编辑马厩
    EditorPropertyDict = 274,   //编辑角色属性字典
    EditorKnowledge = 275,       //编辑技能
    SelectInjury = 276,
    EditorSingleTrigger=277,       //编辑单个触发器信息
    PoisonDetail = 278,         //毒详情
    EditorPoisonEffect = 279,   //编辑毒性效果
    PoisonRoom = 280,           //毒藏阁
    MakePoison = 281,           //制毒
    UnlockPoisonEffect = 282,   //解锁毒素
    Empoison = 283,             //复制毒素
    Poisoning = 284,            //下毒
    PlasticSurgery = 285,       //改容换貌
    ItemPopMenu = 286,          //物品弹出菜单
    TriggerFunctionList = 287,
    EditorPointStore = 288,
    EditorAccumulatePoint = 289,
    SelectAccumulatePoint = 290,
    PointsDetail = 292,
    SocialTooltip = 293,
    Obstacle = 294,
    Time = 295,
    Date = 296,
    MapOverview = 297,
    Blocker = 298,
    RandomQuest = 299,
    ItemFilter = 300,
    Invade = 301,
    EditorIntRange = 302,
    InputConfirm = 303,
    FloatingMsg = 304,
    EditorCrop = 305,
    Help = 306,
    EditorHelp = 307,
    MapPopMenu = 308,
    SelectBuilding = 309,
    EditorStableEvent = 310,
    SelectCharacteristic = 311,
    PopupMenu = 312,
    WineWorkshop = 313,
    CropDetail = 314,
    WineDetail = 315,
    EditorShopPrice = 316,
    GoodsSetting = 318,
    BackpackPrepare = 319,
    PutInItem = 320,
    TreasureMap = 321,
    InputField = 322,
    EditorProjectile = 323,
    EditorFormation = 324,
    SelectFormation = 325,
    FormationSetting = 326,
    PenaltyRoom = 327,
    Garden = 328,
    StringItemSelection = 329,
    EditorModHelp = 330,
    Reforge = 331,
    Test = 332,
    FadeBlocker = 333,
    SelectZhenfa = 334,
    SelectMove = 335,
    ModifierPreview = 336,
    EditorEnumArg = 337,
    FunctionConfig = 338,
    FunctionParamConfig = 339,
    EditorBattleAction = 340,
    SelectBattleCell = 341,
    EditorEffectOverTime = 342,
    EditorMapOverview = 343,
    SelectQuestObjective = 344,
    EditorMartialSpecial = 345,
    MartialSpecial = 346,
    QQGroup = 347,
    SelectMartialSpecial = 348,
    EditorRegion = 349,
    EditorRegionEntity = 350,
    CharacterClothPreview = 351,
    EditorGoods = 352,
    MartialDetailPopup = 353,
    EditorID = 354,
    InputAmount = 355,
    Inventory = 356,
    Calendar = 357,
    SelectMartialList = 358,
    PlayMusic = 359,
    SelectWeaponInBattle = 360,
    PopupMenuInEditor = 361,
    TerrainEffectEditor = 362,
    IntItemSelection = 363,
    TerrainEffectTooltip = 364,
    SelectGem = 365,
    ItemCompare = 366,
    ScrollListenerBlocker = 367,
    DefaultTravelItems = 368,
    MapNote = 369,
    MapOverviewTooltip = 370,
    ItemAndRecipeDetail = 371,
    MixedForge = 372,
    SelectEquip = 373,
    EditorRandomQuestGroup = 374,
    ImagePreview = 375,
    MartialSpecialTooltip = 376,
    ItemSorter = 377,
    /// <summary>
    /// The highest id of a screen that exists.
    /// </summary>
    SelectBackStory = 378,
    // UIManager only compares panels against these; this version has no such screens.
    RegionMap = 379,
    SubtabDetail = 380,
    Confirm = 381,
}

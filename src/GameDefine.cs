/*
 * Game-wide enums, small structs and string constants covering crafting, record placeholders, map
 * regions, shops, social timers, stats, tips, trigger variables, UI state and weiqi. Many enums
 * number from 0 in declaration order and end with a Count member whose value is the number of
 * members before it. RegionAttributes and TreeViewAttributes instead use powers of two, so their
 * values combine as bit sets. Description attributes hold Chinese labels, and some members also
 * carry ToolTip, RangeInt or LanguageText attributes.
 */
using System;
using System.ComponentModel;

/// <summary>
/// Count is 7, one past Wine at 6; each new recipe kind placed before Count raises it by one.
/// </summary>
public enum RecipeType
{
    [Description("菜品")]
    Cooking,
    [Description("药品")]
    Dispensary,
    [Description("衣服")]
    Armor,
    [Description("杂物")]
    Sundry,
    [Description("材料")]
    Material,
    [Description("武器")]
    Weapon,
    [Description("酒")]
    Wine,

    Count
}

/// <summary>
/// Unlabelled names with values 0 to 8 in declaration order, so inserting one renumbers every
/// member after it.
/// </summary>
public enum RecordPlaceHolder
{
    Attacker,
    Defender,
    AtkWeapon,
    BodyPart,
    DefWeapon,
    RecoverHP,
    PhysicalDamage,
    ForceDamage,
    SpecialDamage
}

public enum RecordType
{
    [Description("系统")]
    System,
    [Description("门派")]
    School,
    [Description("传闻")]
    Rumor,
    [Description("物品")]
    UseItem,
    [Description("游历")]
    Travel,
    [Description("四时")]
    Weather,
    [Description("任务")]
    Quest,
    [Description("历练")]
    Stable,

    Count
}

/// <summary>
/// Each member is a distinct power of two, from Cliff = 2^0 to AlwaysShowPreview = 2^21, so a
/// region's settings OR into one int, e.g. Cliff | ForbidFight | RestRoom = 1 + 2 + 64 = 67, and
/// one setting is tested by masking with it. No member is 0 and no Flags attribute is applied, so
/// ToString on a combined value such as 67 gives the number, not member names.
/// </summary>
public enum RegionAttributes
{
    [Description("悬崖")]
    [ToolTip("在有该属性的地点执行“跳”的动作时，直接结束游戏")]
    Cliff = 1,
    [Description("禁止攻击")]
    [ToolTip("在拥有该属性的地点无法攻击、偷窃和下毒")]
    ForbidFight = 2,
    [Description("禁止切磋")]
    [ToolTip("在拥有该属性的地点无法切磋")]
    ForbidCompete = 4,
    [Description("禁止生成随机NPC")]
    [ToolTip("拥有该属性的地点不会作为随机生成的NPC（如江湖散人、通缉犯、阵营随机成员等）的放置地点")]
    NotSpawnPosition = 8,
    [Description("未知区域")]
    [ToolTip("在地图中初始显示为未知区域，玩家初次进入后才显示名字")]
    NeedExplore = 16,
    [Description("禁止AI追踪")]
    [ToolTip("NPC的AI不会追踪到拥有该属性的地点")]
    ForbidAIChase = 32,
    [Description("休息区域")]
    [ToolTip("在休息区域玩家体力会持续恢复")]
    RestRoom = 64,
    [Description("AI休息地点")]
    [ToolTip("AI休息地点")]
    CanRest = 128,
    [Description("AI打坐地点")]
    [ToolTip("AI打坐地点")]
    CanZazen = 256,
    [Description("AI练功地点")]
    [ToolTip("AI练功地点")]
    CanTrain = 512,
    [Description("AI宿娼地点")]
    [ToolTip("AI宿娼地点")]
    CanWhore = 1024,
    [Description("AI赌博地点")]
    [ToolTip("AI赌博地点")]
    CanGamble = 2048,
    [Description("AI打工地点")]
    [ToolTip("AI打工地点")]
    CanWork = 4096,
    [Description("AI就医地点")]
    [ToolTip("AI就医地点")]
    CanHeal = 8192,
    [Description("阵营吃饭地点")]
    [ToolTip("AI在阵营所在地图的吃饭地点")]
    AllianceKitchen = 16384,
    [Description("阵营就医地点")]
    [ToolTip("AI在阵营所在地图的就医地点")]
    AllianceClinic = 32768,
    [Description("思过地点")]
    [ToolTip("AI思过地点")]
    Confessional = 65536,
    [Description("建筑地点")]
    [ToolTip("可以在此建造门派建筑的地点(门派内用)")]
    BuildingRegion = 131072,
    [Description("AI卖艺地点")]
    [ToolTip("AI卖艺地点")]
    CanPerformMartial = 262144,
    [Description("阵营读书地点")]
    [ToolTip("AI在阵营所在地图的读书地点")]
    CanRead = 524288,
    [Description("陷阱区域")]
    [ToolTip("玩家进入区域时会触发随机陷阱，陷阱触发一次后失效")]
    TrapRoom = 1048576,
    /// <summary>
    /// Per its tooltip, the preview shows even while NeedExplore still keeps the region unknown.
    /// </summary>
    [Description("始终显示预览")]
    [ToolTip("勾选后，即使是未知区域也始终显示预览（鼠标移到相邻地图格子时显示的信息）")]
    AlwaysShowPreview = 2097152
}

/// <summary>
/// The eight neighbours are listed row by row, top to bottom and left to right, with the centre
/// left out: 0 to 2 are the upper row, 3 and 4 the sides, and 5 to 7 the lower row. Turning a value
/// into a 3 by 3 cell index must skip the centre, e.g. Right = 4 is cell 5.
/// </summary>
public enum RegionDirection
{
    [Description("左上")]
    LeftUp,
    [Description("上方")]
    Up,
    [Description("右上")]
    RightUp,
    [Description("左方")]
    Left,
    [Description("右方")]
    Right,
    [Description("左下")]
    LeftDown,
    [Description("下方")]
    Down,
    [Description("右下")]
    RightDown
}

public enum RegionOverrideStringValue
{
    Name,
    Desc
}

/// <summary>
/// The RangeInt arguments repeat the 0 to 3 range stated in the tooltip, where 0 gives no buff.
/// </summary>
public enum RegionProperty
{
    [Description("休息效果")]
    [ToolTip("休息效果范围0~3，数值越高，体力恢复越快，充分休息后获得的buff效果越好，为0时没有buff加成；“充分休息”指在休息区域内停留至少120分钟")]
    [RangeInt(0, 3)]
    RestLevel
}

/// <summary>
/// Default is 0, so an unset template reads as Default; Count is 13, one past Pit.
/// </summary>
public enum RegionTemplateType
{
    [Description("默认")]
    Default,
    [Description("道路")]
    Road,
    [Description("村庄")]
    Village,
    [Description("城市")]
    City,
    [Description("建筑")]
    Building,
    [Description("山")]
    Mountain,
    [Description("森林")]
    Forest,
    [Description("沙漠")]
    Desert,
    [Description("沼泽")]
    Marsh,
    [Description("洞穴")]
    Cave,
    [Description("古墓")]
    Tomb,
    [Description("岛屿")]
    Island,
    [Description("矿井")]
    Pit,

    Count
}

/// <summary>
/// Locked is 0, so a default ResearchStatus is Locked.
/// </summary>
public enum ResearchStatus
{
    Locked,
    Unlocked,
    OnDeveloping,
    Completed
}

/// <summary>
/// None is 0, so a default ResourceType means no resource. Count is 6 and includes None, which
/// leaves five real resources.
/// </summary>
public enum ResourceType
{
    [Description("非资源")]
    None,
    [Description("金钱")]
    Money,
    [Description("木头")]
    Wood,
    [Description("食物")]
    Food,
    [Description("石头")]
    Stone,
    [Description("药物")]
    Herb,

    Count
}

/// <summary>
/// The four labelled shops take consecutive text keys 999 to 1002, while WineSale has no
/// LanguageText; Count is 5 and includes WineSale.
/// </summary>
public enum SchoolShopType
{
    [LanguageText("999")]
    Food,
    [LanguageText("1000")]
    Medicine,
    [LanguageText("1001")]
    Equipment,
    [LanguageText("1002")]
    Decoration,
    WineSale,

    Count
}

public enum SelfIncreasingID
{
    Character,
    Modifier,
    Interaction,
    Quest,
    EnvObj,
    Formula,
    Martial
}

/// <summary>
/// Custom is 0, so default(ShopType) is Custom. There is no Count member, and Jewel at 15 is the
/// highest value.
/// </summary>
public enum ShopType
{
    [Description("自定义")]
    Custom,
    [Description("铁匠铺")]
    Smith,
    [Description("药铺")]
    Medicine,
    [Description("食材铺")]
    FoodMaterial,
    [Description("杂货铺")]
    Sundry,
    [Description("衣服店")]
    Cloth,
    [Description("当铺")]
    Pawn,
    [Description("扇子店")]
    Fan,
    [Description("食物店")]
    Food,
    [Description("茶馆")]
    Tea,
    [Description("武器店")]
    Weapon,
    [Description("盔甲店")]
    Armor,
    [Description("水果店")]
    Fruit,
    [Description("花店")]
    Flower,
    [Description("书店")]
    Book,
    [Description("珠宝店")]
    Jewel
}

public enum SmallMapMarkType
{
    PlayerPosition,
    Temporary,
    House,
    Clearing,
    Abuilding,
    Harbour,
    Bounty,
    RandomQuest,
    Quest,
    Exit
}

public enum SmallMapMode
{
    Show,
    MoveBuilding
}

public enum SmallMapUIItemMode
{
    Disabled,
    Normal,
    Selectable
}

/// <summary>
/// As a struct it is copied on assignment, and an unset instance holds zero for NameID, DescID and
/// StaminaCost.
/// </summary>
public struct SmithyOperation
{
    public int NameID;
    public int DescID;
    public int StaminaCost;
}

/// <summary>
/// Count is 16, one past NextEntertainment at 15.
/// </summary>
public enum SocialTimeEnum
{
    NextTravel,
    NextRevengePlayer,
    NextGift,
    NextGiftPlayer,
    NextInteraction,
    NextEncounter,
    NextPunish,
    NextCheckJoinFamily,
    NextBackFamily,
    NextUseItem,
    NextWooLeader,
    NextWalkEvent,
    NextChangeRelationValue,
    Mourning,
    NextVisit,
    NextEntertainment,

    Count
}

public enum SortDirection
{
    Ascending,
    Descending
}

public struct SpecialInteractionContext
{
    public int SelectedID;
    public int SelectedAmount;
    public bool IsMoney;
}

public enum SpecialRandomPropertyType
{
    Heavry,
    Light,
    Valuable
}

public enum StableTravelStatus
{
    Head,
    Travel,

    Count
}

/// <summary>
/// Count is 11, one past Difficulty at 10.
/// </summary>
public enum StatSource
{
    Equip,
    Martial,
    Read,
    Modifier,
    ChrNature,
    ChrSetting,
    Injury,
    Poison,
    Channel,
    Other,
    Difficulty,

    Count
}

public enum StatType
{
    Simple,
    Complex
}

public enum StaticModifierKey
{
    BurstSeam,
    JoinSchool,
    CompeteWin,
    CompeteLose,
    NoCloth,
    LikeNaked,
    Hungry,
    Tired,
    Panicky,
    NoRoom,
    FavorFood,
    HateFood,
    Injured,
    Ill,
    EquipLoad,
    WeaponOverLoad,
    Enchase,
    ChaseFailed,
    ChaseSuccess,
    DrinkInBrothel,
    ListenInBrothel,
    SexInBrothel,
    Breakup,
    Divorce,
    MarryHappy,
    MarrySad,
    Sex,
    Drunk,
    Hatred,
    RelativeLeave,
    RelativeDie
}

/// <summary>
/// Count is 6; the events run from TurnStart at 0 to DamageReceived at 5.
/// </summary>
public enum TerrainEffectEvent
{
    [Description("回合开始时")]
    TurnStart,
    [Description("回合结束时")]
    TurnEnd,
    [Description("恢复气血时")]
    HealthRestored,
    [Description("恢复内力时")]
    EnergyRestored,
    [Description("损失内力时")]
    EnergyLost,
    [Description("受到伤害时")]
    DamageReceived,

    Count
}

/// <summary>
/// Units are declared from smallest to largest, so Second &lt; Minute &lt; Quater &lt; Hour &lt;
/// Day holds when comparing values; Count is 5.
/// </summary>
public enum TimeUnit
{
    Second,
    Minute,
    Quater,
    Hour,
    Day,

    Count
}

/// <summary>
/// Comparing values orders importance as Low &lt; Middle &lt; High.
/// </summary>
public enum TipImportance
{
    Low,
    Middle,
    High
}

public enum TipSubItemKeyType
{
    Int,
    String
}

public enum TipSubItemType
{
    None,
    Character,
    Building,
    CharacterItem,
    Seed,

    Count
}

/// <summary>
/// Count is 25, one past ShopNoGoodsToSell at 24.
/// </summary>
public enum TipType
{
    UnAssignHouse,
    FoodLack,
    FoodUseUp,
    ChrLowhunger,
    ChrLowStamina,
    ChrLowLoyalty,
    ChrIdle,
    ConstructionUnDispatch,
    FarmUnDispatch,
    BuildingDestroyed,
    ChrInjury,
    NeedMaterials,
    HasEnrolling,
    NeedMedicine,
    FarmStopGrowing,
    FarmLackSeed,
    BuildingLowDurability,
    LackTool,
    MaxZhenqi,
    WineWorkshopWaitProduction,
    WineWorkShopLackMaterials,
    WineWorkShopWaitHarvest,
    ChrPoison,
    TravelingMerchant,
    ShopNoGoodsToSell,

    Count
}

/// <summary>
/// Each value equals its constant's own name.
/// </summary>
internal static class ToolConsts
{
    public const string RotBar = "RotBar";
    public const string Center = "Center";
    public const string BarX = "BarX";
    public const string BarY = "BarY";
}

public enum TrackingTargetType
{
    Entity,
    Location
}

public enum TrackingType
{
    Festival,
    Quest,
    Bounty,
    RandomQuest
}

public enum TreatmentStatus
{
    Idle,
    Treat,

    Count
}

/// <summary>
/// None is 0 and every other member is a distinct power of two up to IsLeafNode = 256, so options
/// combine with bitwise OR, e.g. Remove | AddChild | Copy = 1 + 2 + 4 = 7, and an empty set is
/// None.
/// </summary>
public enum TreeViewAttributes
{
    None = 0,
    Remove = 1,
    AddChild = 2,
    Copy = 4,
    EditText = 8,
    Drag = 16,
    CopyChild = 32,
    HasFoucsBG = 64,
    CanSelsectTwo = 128,
    IsLeafNode = 256
}

public enum TreeViewCustomItemType
{
    Environment,
    Modifier,
    Quest,
    Martial,
    Character,
    Formula,
    Recipe,
    MapInteraction,
    Crop,
    TerrainEffect,
    RandomQuest,
    CollectedRecipe
}

public enum TriggerComponentType
{
    Event,
    Condition,
    Action
}

/// <summary>
/// Members are appended without grouping single and list forms, so a list type is not a fixed
/// offset from its element type: Alliance is 32 while AllianceList is 28. Inserting a member shifts
/// every later value.
/// </summary>
public enum TriggerVariableType
{
    [Description("整数")]
    Int,
    [Description("小数")]
    Float,
    [Description("文本")]
    String,
    [Description("布尔值")]
    Bool,
    [Description("角色")]
    Character,
    [Description("地图实体")]
    MapEntity,
    [Description("角色组")]
    CharacterList,
    [Description("角色实体组")]
    CharacterEntityList,
    [Description("武功种类")]
    MartialID,
    [Description("物品种类")]
    ItemInfo,
    [Description("物品种类组")]
    ItemInfoList,
    [Description("地图实体组")]
    MapEntityList,
    [Description("知识种类")]
    KnowledgeID,
    [Description("物品组")]
    ItemDataList,
    [Description("延迟触发器")]
    DelayTrigger,
    [Description("状态效果种类")]
    ModifierInfoID,
    [Description("状态效果种类组")]
    ModifierInfoIDList,
    [Description("状态效果")]
    Modifier,
    [Description("状态效果组")]
    ModifierList,
    [Description("整数组")]
    IntList,
    [Description("文本组")]
    StringList,
    [Description("武功种类组")]
    MartialIDList,
    [Description("知识种类组")]
    KnowledgeIDList,
    [Description("位置")]
    MapRegion,
    [Description("招式组")]
    MoveList,
    [Description("战斗位置组")]
    BattleGridCellIDList,
    [Description("角色种类")]
    CharacterInfo,
    [Description("小数组")]
    FloatValueList,
    [Description("阵营组")]
    AllianceList,
    [Description("位置组")]
    MapRegionList,
    [Description("地图实体种类组")]
    MapEntityInfoList,
    [Description("地面效果组")]
    TerrainEffectInstanceList,
    [Description("阵营")]
    Alliance
}

/// <summary>
/// The first four names match TriggerVariableType, but String and Bool swap places, Bool being 2
/// here and 3 there. A numeric cast between the two enums therefore turns String into Bool, and
/// only Int and Float line up.
/// </summary>
public enum TriggerVariableValueType
{
    Int,
    Float,
    Bool,
    String,
    IntList,
    StringList,
    FloatList
}

public enum TweenId
{
    BattleEffect,
    BattleFloatingText
}

public enum UIAccess
{
    Normal,
    ReadOnly,
    BattlePrepare
}

public static class UIAnim
{
    public const string OnOpen = "Open";
    public const string OnIdle = "Idle";
    public const string OnHide = "Hide";
}

public enum UIInteractionType
{
    General,
    Special,
    Inquiry,
    Quest,
    Custom
}

/// <summary>
/// NotActive is 0, so a default UIStatus is NotActive.
/// </summary>
public enum UIStatus
{
    NotActive,
    Show,
    Idle,
    Hiding,
    Refresh
}

/// <summary>
/// Per the labels, Increase adds, Decrease subtracts and Set assigns; Count is 3.
/// </summary>
public enum ValueAlterMode
{
    [Description("增加")]
    Increase,
    [Description("减少")]
    Decrease,
    [Description("设为")]
    Set,

    Count
}

public enum VariableFlag
{
    [Description("通用")]
    Common,
    [Description("角色")]
    Character,
    [Description("物品")]
    Item,
    [Description("状态")]
    Modifier,
    [Description("战斗位置")]
    BattleGridCell,

    Count
}

public enum VariableValueType
{
    [Description("数值")]
    Value,
    [Description("公式")]
    Formular,

    Count
}

/// <summary>
/// Black and White are -1 and 1, so negating one gives the other and Empty at 0 is unchanged;
/// Passing at -2 lies outside that pair. Count is set to 2 explicitly, the same value it would take
/// implicitly after White.
/// </summary>
public enum WeiqiPlayer
{
    Passing = -2,
    Black = -1,
    Empty = 0,
    White = 1,

    Count = 2
}

/// <summary>
/// Idle is 4, so a default WineStatus is WaitForProduction, not Idle; Count is 5.
/// </summary>
public enum WineStatus
{
    WaitForProduction,
    Brewing,
    InTheFermentation,
    Complete,
    Idle,

    Count
}

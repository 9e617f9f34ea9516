/// <summary>
/// Holds named values as public static fields: single strings, one-dimensional string arrays and
/// jagged string arrays. Every value is a string of decimal digits, not an int. Static initializers
/// set all fields when the type is first used, and no field is const or readonly. Assigning to a
/// field or to an array element therefore changes what every later reader in the process sees. The
/// class has no methods, so callers read fields directly and index arrays themselves, and each
/// array's Length sets the valid index range.
/// </summary>
public class ConstText {

    public static string EquipmentDetailName = "0";

    public static string NoneText = "2";

    public static string CriminalValueIncrease = "3";

    public static string CriminalDialogText = "4";

    public static string BuildFinish = "5";

    public static string FoundCriminal = "8";

    public static string AvailableTimes = "9";

    /// <summary>
    /// Eight elements, so valid indexes are 0–7. The first six run "11" to "16" and the last two
    /// are "49" and "50", so index 6 yields "49", not "17". Index 8 or above throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static string[] ChineseDigt = new string[]
    {
        "11",
        "12",
        "13",
        "14",
        "15",
        "16",
        "49",
        "50"
    };

    /// <summary>
    /// Ten elements, indexes 0–9. Index 0 holds "10". From index 1 on, the values run "17" to "25",
    /// so element i is the digit form of 16 + i; for example, i = 9 gives "25". This array has 10
    /// elements and ChineseDigt has 8, so indexes 8 and 9 are valid here but throw there.
    /// </summary>
    public static string[] ChineseNum = new string[]
    {
        "10",
        "17",
        "18",
        "19",
        "20",
        "21",
        "22",
        "23",
        "24",
        "25"
    };

    /// <summary>
    /// Ten elements holding "26" through "35" in order, so element i is the digit form of 26 + i; i
    /// = 4 gives "30". DiZhi has 12 elements, so indexes 10 and 11 are valid only in DiZhi.
    /// </summary>
    public static string[] TianGan = new string[]
    {
        "26",
        "27",
        "28",
        "29",
        "30",
        "31",
        "32",
        "33",
        "34",
        "35"
    };

    /// <summary>
    /// Twelve elements holding "36" through "47" in order, so element i is the digit form of 36 +
    /// i. Here i = 11 gives "47" and i = 12 throws. Stepping one counter through this array and
    /// TianGan together needs a separate bound for each: 12 here and 10 there.
    /// </summary>
    public static string[] DiZhi = new string[]
    {
        "36",
        "37",
        "38",
        "39",
        "40",
        "41",
        "42",
        "43",
        "44",
        "45",
        "46",
        "47"
    };

    public static string TimeFormat = "48";

    public static string IdleText = "51";

    public static string FinishResearch = "57";

    public static string CancelResearch = "58";

    public static string ArrestedMsg = "59";

    public static string BackpackOverload = "73";

    /// <summary>
    /// Two elements, so only indexes 0 and 1 are valid; any other index throws.
    /// </summary>
    public static string[] FailedStealingForOverload = new string[]
    {
        "74",
        "75"
    };

    public static string Yes = "76";

    public static string No = "77";

    public static string AllianceDemandText = "78";

    public static string NoFamilyRelation = "79";

    public static string FamilyNotAllowToGiveGift = "80";

    public static string RotHeadName = "81";

    public static string FailedPickingForOverload = "82";

    public static string FailedBuyingForOverload = "83";

    public static string ItemTypeText = "84";

    public static string Unknown = "85";

    /// <summary>
    /// UnknownPos holds "1445" while the fields around it hold two-digit values. Field order does
    /// not follow value order, so find a value by its field name, not by where it sits in this
    /// class.
    /// </summary>
    public static string UnknownPos = "1445";

    public static string RequiredLvli = "86";

    public static string LocationDesc = "96";

    public static string ChineseTimeWithoutColor = "97";

    public static string GiveItemDesc = "98";

    public static string CannotCutSkeleton = "99";

    public static string EntityEuqipText = "100";

    public static string StartChallenge = "104";

    public static string WinChallenge = "105";

    public static string LoseChallenge = "106";

    public static string NobodyAcceptChallenge = "107";

    public static string ChallengerFailingChat = "108";

    public static string ChallengerFailingLeave = "109";

    public static string ChallengerWiningChat = "110";

    public static string ChallengerWiningLeave = "111";

    public static string ChallengerCome = "112";

    public static string AllText = "113";

    public static string RotHeadDesc = "114";

    public static string Cancel = "115";

    public static string ComeDesc = "117";

    public static string GoDesc = "118";

    public static string DressDesc = "119";

    public static string CarryDesc = "120";

    public static string PayForRide = "121";

    public static string NotEnoughMoney = "122";

    public static string RideArrived = "123";

    public static string EntityLeaveMsg = "124";

    public static string PayForShip = "125";

    public static string ShipArrived = "126";

    public static string SailText = "127";

    public static string OnlyUseInMap = "129";

    public static string NotAllowUseInRestroom = "130";

    public static string NotAllowPick = "131";

    public static string PackItemText = "132";

    public static string WarnThief = "133";

    public static string CrimeInFrontOfPolice = "134";

    public static string PackItemBroken = "136";

    public static string FreeForShip = "138";

    public static string DoPartTimeWork = "142";

    /// <summary>
    /// Two elements, "143" then "144", at indexes 0 and 1.
    /// </summary>
    public static string[] StartStealing = new string[]
    {
        "143",
        "144"
    };

    public static string SucceedStealing = "145";

    /// <summary>
    /// Two elements whose values are not adjacent ("135" and "147"). The array order decides which
    /// one index 0 returns, not the numeric order.
    /// </summary>
    public static string[] DiscoverStealing = new string[]
    {
        "135",
        "147"
    };

    /// <summary>
    /// Index 0 holds "148" and index 1 holds "137", so the lower value comes second. Sorting the
    /// array would swap what each index yields.
    /// </summary>
    public static string[] CompeteInvite = new string[]
    {
        "148",
        "137"
    };

    public static string Confirm = "146";

    public static string CompeteAccepted = "149";

    public static string CompeteRefused = "150";

    public static string HitMsg = "151";

    public static string UnableCompete = "152";

    /// <summary>
    /// Two elements, indexes 0 and 1. GovernmentBeHitReply below is a separate scalar, not a third
    /// element.
    /// </summary>
    public static string[] BeHitReply = new string[]
    {
        "153",
        "154"
    };

    public static string GovernmentBeHitReply = "155";

    public static string KillThief = "156";

    public static string LocalCoagentMsg = "157";

    public static string GivingTargetMissed = "159";

    public static string InvadeFailed = "161";

    public static string InvadeSuccess = "162";

    public static string DiscipleDead = "163";

    public static string CannotMove = "166";

    public static string CannotInteract = "167";

    public static string AllianceInvade = "171";

    public static string NoDefender = "172";

    /// <summary>
    /// Four elements, "173" to "176". CompeteLoserMsg below has the same length, so one index in
    /// 0–3 is valid for both. For example, index 2 gives "175" here and "179" there.
    /// </summary>
    public static string[] CompeteWinerMsg = new string[]
    {
        "173",
        "174",
        "175",
        "176"
    };

    /// <summary>
    /// Four elements, "177" to "180", so element i is the digit form of 177 + i; index 3 gives
    /// "180".
    /// </summary>
    public static string[] CompeteLoserMsg = new string[]
    {
        "177",
        "178",
        "179",
        "180"
    };

    public static string InvadeLose = "183";

    public static string NPCRejectItem = "184";

    public static string NoStaminaForInteraction = "185";

    public static string IntereactionCostStamina = "187";

    public static string NotEnoughMoneyAtTravel = "247";

    public static string EliminateAlliance = "255";

    public static string NoSell = "260";

    public static string NotAllowUseItem = "261";

    public static string UseNotMatchGender = "266";

    public static string EscapeFailed = "268";

    public static string EscapeNoExit = "269";

    /// <summary>
    /// Three elements, "270" to "272". RevengeMsg below also has three ("273" to "275"), so the
    /// same index in 0–2 works in either array.
    /// </summary>
    public static string[] DiscoverEnemy = new string[]
    {
        "270",
        "271",
        "272"
    };

    public static string[] RevengeMsg = new string[]
    {
        "273",
        "274",
        "275"
    };

    public static string PrestigeDecrease = "276";

    public static string NewDisciple = "277";

    public static string CatchedInMap = "279";

    public static string PrestigeIncrease = "281";

    public static string PracticeLimit = "283";

    public static string ConfirmDismissal = "284";

    public static string DismissalMessage = "285";

    public static string PotentialUseUp = "286";

    public static string PracticeMartial = "287";

    public static string LeaderBusy = "288";

    public static string AllianceRelationChanged = "289";

    public static string BetrayMessage = "290";

    public static string AllianceRelationBetter = "291";

    public static string AllianceRelationWorsen = "292";

    public static string JoinDate = "293";

    public static string CharacterRank = "294";

    public static string CollectedRecipeExists = "299";

    public static string CharacterSatus = "303";

    public static string ShortChineseDate = "305";

    public static string CollectedSummaryExists = "306";

    public static string EquipmentBroken = "308";

    /// <summary>
    /// Two elements, "310" and "311". The scalars NoExitDesc and EscapeNoExit hold "331" and "269"
    /// and are separate fields.
    /// </summary>
    public static string[] NoExitToEscape = new string[]
    {
        "310",
        "311"
    };

    public static string GameOver = "312";

    public static string GainRandomItem = "313";

    public static string UseDetailName = "314";

    public static string CollectedMartialExists = "316";

    public static string AgeDesc = "319";

    public static string AgeLessDesc = "324";

    public static string WeaponBrokenFloatingMsg = "327";

    public static string ArmorBrokenFloatingMsg = "328";

    /// <summary>
    /// Holds "330" and "332". The value between them, "331", belongs to the scalar NoExitDesc
    /// declared next, not to this array.
    /// </summary>
    public static string[] CatchFamilyEnemy = new string[]
    {
        "330",
        "332"
    };

    public static string NoExitDesc = "331";

    public static string FarmFailed = "334";

    public static string PickItemMsg = "336";

    public static string InfiniteStockText = "337";

    public static string GainSkillExp = "338";

    public static string AnimalComatoseDesc = "339";

    public static string NoMoneyToSell = "340";

    public static string NoMoneyToPurchase = "341";

    public static string DeathDesc = "342";

    public static string AnimalDeathDesc = "343";

    public static string ExitDesc = "344";

    public static string NoPurchaseText = "345";

    public static string BookDetailName = "346";

    public static string UseCountUpToLimit = "348";

    public static string FailedToRepair = "349";

    /// <summary>
    /// Two elements, "350" and "351", at indexes 0 and 1.
    /// </summary>
    public static string[] UnderAttackText = new string[]
    {
        "350",
        "351"
    };

    public static string ConfirmRepair = "352";

    public static string AllianceDemandMsg = "354";

    /// <summary>
    /// Index 0 holds "355" and index 1 holds "256", a value far below its neighbours. This
    /// initializer alone fixes the array's order.
    /// </summary>
    public static string[] NPCPickItemDesc = new string[]
    {
        "355",
        "256"
    };

    public static string CurrencyFormat = "356";

    public static string ConfirmHitForAlliance = "357";

    public static string NotMeetMartialGenderRequirement = "358";

    public static string CollectMsg = "484";

    public static string CatchedInMapNoMoney = "485";

    public static string EnrollTitle = "486";

    public static string IdleMan_TalkBest = "487";

    public static string IdleMan_TalkWorst = "488";

    public static string FavorIncrease = "489";

    public static string FavorReduce = "490";

    public static string TalkMsg = "491";

    public static string AcceptHead = "494";

    public static string IdleMan_TalkNormal = "495";

    public static string DefaultRejectHead = "496";

    public static string ChildRejectHead = "497";

    public static string IdleMan_NormalGift = "498";

    public static string IdleMan_LikeGift = "499";

    public static string IdleMan_LowValueGift = "500";

    public static string IdleMan_HateGift = "501";

    public static string IdleMan_RequiredPrestige = "502";

    public static string IdleMan_Rank = "503";

    public static string IdleMan_Invite = "505";

    public static string IdleMan_LowPrestige = "506";

    public static string IdleMan_LowFavor = "507";

    public static string IdleMan_InviteSuccess = "508";

    public static string StealChallenger = "509";

    public static string KillChallenger = "510";

    public static string MartialLimit = "513";

    public static string MartialLevelRequired = "514";

    public static string MartialPropertyRequired = "515";

    public static string MartialNatureRequired = "516";

    public static string MartialMaxLevel = "517";

    public static string RainyTip = "518";

    public static string CannotMoveWhenTimeStop = "519";

    public static string NoBuildingNeddFix = "521";

    public static string EatHeadReduceMoral = "522";

    /// <summary>
    /// Jagged array with 3 rows of lengths 2, 1 and 3. A valid pick needs a row index in 0–2, then
    /// a column below that row's Length. For example, [1][1] throws IndexOutOfRangeException
    /// because row 1 holds only "526".
    /// </summary>
    public static string[][] FemaleSelfPolite = new string[][]
    {
        new string[]
        {
            "524",
            "525"
        },
        new string[]
        {
            "526"
        },
        new string[]
        {
            "527",
            "528",
            "529"
        }
    };

    /// <summary>
    /// Jagged array with 4 rows of lengths 3, 3, 2 and 3. Row 2 holds only "536" and "537", so
    /// [2][2] throws. Both female tables have 3 rows, so outer index 3 is valid here but throws
    /// there.
    /// </summary>
    public static string[][] MaleSelfPolite = new string[][]
    {
        new string[]
        {
            "530",
            "531",
            "532"
        },
        new string[]
        {
            "533",
            "534",
            "535"
        },
        new string[]
        {
            "536",
            "537"
        },
        new string[]
        {
            "523",
            "538",
            "539"
        }
    };

    /// <summary>
    /// Jagged array with 4 rows of lengths 2, 2, 2 and 3. Only row 3 has a third column ("554"), so
    /// [0][2] throws while [3][2] returns "554".
    /// </summary>
    public static string[][] MaleSelfRude = new string[][]
    {
        new string[]
        {
            "546",
            "547"
        },
        new string[]
        {
            "548",
            "549"
        },
        new string[]
        {
            "550",
            "551"
        },
        new string[]
        {
            "552",
            "553",
            "554"
        }
    };

    /// <summary>
    /// Jagged array with 3 rows of lengths 2, 1 and 4. Row 2 is the longest row of any of these
    /// four tables, so a column index of 3 is valid only at [2][3], which gives "545".
    /// </summary>
    public static string[][] FemaleSelfRude = new string[][]
    {
        new string[]
        {
            "540",
            "541"
        },
        new string[]
        {
            "542"
        },
        new string[]
        {
            "523",
            "543",
            "544",
            "545"
        }
    };

    public static string TravelersReduceMoral = "558";

    public static string TravelersIncreaseMoral = "559";

    public static string PaperNameText = "560";

    public static string PaperLevel = "566";

    public static string MartialNameText = "575";

    public static string ConfirmHitForCivil = "576";

    public static string PositionNone = "578";

    public static string NotNeedTreat = "586";

    public static string WaitDoctor = "587";

    public static string RecipeNameText = "588";

    public static string BeTreating = "589";

    public static string SelectChrFlag_Skill = "590";

    public static string SelectChrFlag_Rank = "591";

    public static string SelectChrFlag_CanWrite = "592";

    public static string GainPotential = "593";

    public static string HateText = "597";

    public static string ReadPaperMsg = "601";

    public static string ConfirmToGiftForMoral = "603";

    public static string WakeUpMsg = "604";

    public static string TravelHungerTips = "607";

    public static string RejectItem = "608";

    public static string FavorText = "609";

    public static string BeggarAcceptItemText = "610";

    public static string BonzeRejectItem = "611";

    public static string ConfirmHit = "612";

    public static string FamilyRejectHead = "614";

    /// <summary>
    /// Two elements, "2043" then "615". ItemGain below mirrors it with "2044" then "616", so the
    /// same index picks matching positions in both arrays.
    /// </summary>
    public static string[] ItemConsumed = new string[]
    {
        "2043",
        "615"
    };

    /// <summary>
    /// Parallel to ItemConsumed: index 0 holds the four-digit value and index 1 the three-digit
    /// one.
    /// </summary>
    public static string[] ItemGain = new string[]
    {
        "2044",
        "616"
    };

    public static string PutInItemDesc = "618";

    public static string TakeOutItemDesc = "619";

    public static string SameHeadReject = "620";

    public static string LeaderHeadReject = "621";

    public static string InvestigateResultDesc = "622";

    public static string KnowledgeNameText = "623";

    public static string ReplyDesc = "625";

    public static string ComatoseDesc = "626";

    public static string AwakeDesc = "627";

    public static string AskDesc = "629";

    public static string BountyTraceTitle = "632";

    public static string BountyDoneTip = "634";

    public static string PutInTargetMissed = "635";

    public static string ItemDestructMsg = "636";

    public static string ReplyChrNothingDesc = "637";

    public static string ReplyEnvObjNothingDesc = "638";

    public static string ConfirmToAllianeGift = "639";

    public static string NoMatchInjury = "644";

    public static string TravelTiredTips = "645";

    public static string DecapitateWithHand = "647";

    public static string DecapitateWithWeapon = "648";

    public static string CorpseNoHead = "649";

    public static string EndBountyMsg = "653";

    public static string FinishBountyDesc = "654";

    public static string EnemyGiftTips = "663";

    public static string HouseItemExist = "665";

    public static string ItemDecorationName = "668";

    public static string RankDesc = "674";

    /// <summary>
    /// Eight elements. The first two are "764" and "762" and the rest run "675" to "680", so index
    /// 2 yields "675". FemaleAppearance also has eight elements, so any index in 0–7 fits both.
    /// </summary>
    public static string[] MaleAppearance = new string[]
    {
        "764",
        "762",
        "675",
        "676",
        "677",
        "678",
        "679",
        "680"
    };

    /// <summary>
    /// Eight values, "681" to "688", in order, so element i is the digit form of 681 + i; i = 7
    /// gives "688".
    /// </summary>
    public static string[] FemaleAppearance = new string[]
    {
        "681",
        "682",
        "683",
        "684",
        "685",
        "686",
        "687",
        "688"
    };

    public static string EquipmentNotMatchGender = "691";

    public static string CanNotUnSchedule = "692";

    public static string ChrNotInSchoool = "695";

    public static string IntruderItem = "697";

    public static string ComposeSuccess = "723";

    public static string ComposeFail = "724";

    public static string EquipBroken = "729";

    /// <summary>
    /// Three elements, "730" to "732", at indexes 0–2.
    /// </summary>
    public static string[] ArrestOptionTexts = new string[]
    {
        "730",
        "731",
        "732"
    };

    public static string GainMoneyText = "733";

    public static string LostMoneyText = "734";

    public static string PayCriminalMoneyMsg = "735";

    public static string ImprisonMsg = "736";

    public static string ResistArrestMsg = "737";

    public static string PrisonTermTip = "738";

    public static string CriminalReleaseTip = "739";

    public static string RegionBuyConfirm = "754";

    public static string SchoolShopType = "755";

    public static string ItemAmount = "756";

    public static string TravelShopLeave = "758";

    public static string ExtraMartialRequirementFormat = "763";

    public static string MoveImpactFactorText = "765";

    public static string MoveCDText = "766";

    public static string MoveHealText = "769";

    public static string TravelText = "772";

    public static string DispatchStableTravel = "774";

    public static string StableStatusHead = "775";

    public static string StableStatusTravel = "776";

    public static string AllianceSkillCompeteChampion = "780";

    public static string AllianceSkillCompeteRank = "781";

    public static string AllianceSkillCompete = "782";

    public static string MoveCritBonus = "783";

    public static string ForestRefresh = "784";

    public static string AllianceOwnFavorIncrease = "794";

    public static string AllianceOwnFavorDecrease = "795";

    public static string NonHumanUnableCompete = "796";

    public static string NonHumanUnableTalk = "797";

    public static string NonHumanUnableSteal = "798";

    public static string MoveCurHPCost = "799";

    public static string FamilyNoDemandItem = "800";

    public static string NotEnoughHouse = "802";

    public static string ItemGenderRequirement = "807";

    public static string AlreadyBreakthrough = "812";

    public static string LearnMartialMsg = "815";

    public static string MartialFeatureText = "816";

    public static string PromptCountdown = "821";

    public static string BreakPrisonText = "822";

    public static string ChannelStatusOff = "830";

    public static string ChannelStatusOn = "831";

    public static string ContainerLocked = "833";

    public static string RobotFaintText = "836";

    public static string RobotWakeText = "837";

    public static string RobotDeathText = "838";

    public static string RogueSaleOut = "847";

    public static string RogueLackMoney = "848";

    public static string RogueLackBuySuccess = "849";

    public static string ChokeLackProperty = "850";

    public static string RoguelikeExchangeSuccess = "851";

    public static string RoguelikeLackScore = "852";

    public static string RoguelikeExchangeConfirm = "853";

    public static string RoguelikeGetScore = "854";

    public static string JumpToDeath = "863";

    public static string ForbidAttackInRegion = "864";

    public static string ForbidStealInRegion = "865";

    public static string ForbidCompeteInRegion = "866";

    public static string JoinSchoolText = "867";

    public static string BetrayerTitle = "868";

    public static string NoClothText = "870";

    public static string NeedToolToGather = "871";

    public static string GainItemFromNewMember = "873";

    public static string AvailableHoleText = "878";

    public static string MartialRandomPropertyText = "879";

    public static string CombatdEffectDescText = "880";

    public static string ForbidKillChild = "889";

    public static string LearningKnowledgeText = "891";

    public static string PracticeDefaultDesc = "892";

    public static string NoPetentialToPractice = "893";

    public static string ToolBrokenText = "894";

    public static string RecordName = "895";

    public static string RecordDesc = "896";

    public static string SummaryName = "897";

    public static string SummaryDesc = "898";

    public static string HeadName = "899";

    public static string ReduceRelationTips = "900";

    public static string CannotAttackFollower = "901";

    public static string CannotStealFollower = "902";

    public static string InviteText = "904";

    public static string NoKnowledgeConsult = "905";

    public static string NoTeachableChr = "919";

    public static string TeachingKnowledgeText = "920";

    public static string LearnKnowledgeSuccess = "921";

    /// <summary>
    /// Three elements, "922" to "924"; index 3 throws.
    /// </summary>
    public static string[] ClassRoomReadText = new string[]
    {
        "922",
        "923",
        "924"
    };

    public static string ReduceChrMoral = "925";

    public static string IncreaseChrMoral = "926";

    /// <summary>
    /// Eight elements: "927" to "933" at indexes 0–6, then "936" at index 7. The values "934" and
    /// "935" are skipped; they sit in ConsultText and ConsultResultText[0].
    /// </summary>
    public static string[] RejectConsult = new string[]
    {
        "927",
        "928",
        "929",
        "930",
        "931",
        "932",
        "933",
        "936"
    };

    public static string ConsultText = "934";

    /// <summary>
    /// Three elements: "935", "937" and "938". The value "936" is RejectConsult's last element, so
    /// this array's values are not contiguous.
    /// </summary>
    public static string[] ConsultResultText = new string[]
    {
        "935",
        "937",
        "938"
    };

    public static string EnterRestRoom = "939";

    public static string LeaveRestRoom = "940";

    public static string EnoughRest = "941";

    public static string CharacterFullStamina = "942";

    public static string Comma = "980";

    public static string Fullstop = "981";

    public static string InteractionNoStamina = "1010";

    public static string InteractionNoItem = "1465";

    public static string PunchName = "1020";

    /// <summary>
    /// Ten elements, "1077" to "1086", so element i is the digit form of 1077 + i. Valid indexes
    /// are 0–9.
    /// </summary>
    public static string[] WhoringSongTexts = new string[]
    {
        "1077",
        "1078",
        "1079",
        "1080",
        "1081",
        "1082",
        "1083",
        "1084",
        "1085",
        "1086"
    };

    public static string PersonalTime = "1105";

    /// <summary>
    /// Two elements. FemaleHarassTexts below holds the next two values, "1114" and "1115", and has
    /// the same length, so one index in 0–1 works for either array.
    /// </summary>
    public static string[] MaleHarassTexts = new string[]
    {
        "1112",
        "1113"
    };

    public static string[] FemaleHarassTexts = new string[]
    {
        "1114",
        "1115"
    };

    public static string You = "1154";

    public static string BuildingInConstruction = "1178";

    public static string BuildingRegionNotEmpty = "1179";

    public static string NoInjuryLying = "1180";

    public static string NoPatient = "1181";

    public static string ZhenqiFull = "1182";

    public static string NoMartialCanTrain = "1183";

    public static string EscortLocation = "1184";

    public static string OutingLocation = "1185";

    public static string ClearEnvObj = "1191";

    /// <summary>
    /// Two elements, "1209" and "1210", at indexes 0 and 1.
    /// </summary>
    public static string[] GiveTip = new string[]
    {
        "1209",
        "1210"
    };

    public static string Self = "1227";

    public static string MoveBuilding = "1236";

    /// <summary>
    /// Five elements: "1290" to "1293" at indexes 0–3, then "1299" at index 4.
    /// </summary>
    public static string[] ToastTexts = new string[]
    {
        "1290",
        "1291",
        "1292",
        "1293",
        "1299"
    };

    /// <summary>
    /// Nine elements in array order, not value order: "1269" to "1273" at indexes 0–4, "1301" to
    /// "1303" at 5–7, and "1274" last at index 8. Iterating from 0 to Length - 1 yields them in
    /// exactly this sequence.
    /// </summary>
    public static string[] PrepareWeddingTexts = new string[]
    {
        "1269",
        "1270",
        "1271",
        "1272",
        "1273",
        "1301",
        "1302",
        "1303",
        "1274"
    };

    /// <summary>
    /// Four elements with non-adjacent values: "1606", "1610", "1611" and "1630". Index 3 is the
    /// last valid one.
    /// </summary>
    public static string[] WulinCompetitonLoseTexts = new string[]
    {
        "1606",
        "1610",
        "1611",
        "1630"
    };

    /// <summary>
    /// Seven elements, "2045" to "2051", in order, so index 6 is the last valid one.
    /// SortDirectionTexts continues the run with "2052" and "2053".
    /// </summary>
    public static string[] ItemSortByTexts = new string[]
    {
        "2045",
        "2046",
        "2047",
        "2048",
        "2049",
        "2050",
        "2051"
    };

    /// <summary>
    /// Two elements, indexes 0 and 1.
    /// </summary>
    public static string[] SortDirectionTexts = new string[]
    {
        "2052",
        "2053"
    };

    /// <summary>
    /// Scalars from here on take four- and five-digit values grouped by name prefix, but the groups
    /// are not sorted by value. For example, CannotDispatch ("40223") precedes StopeProspect
    /// ("40200").
    /// </summary>
    public static string PurgeDebuffText = "50073";

    public static string PurgeBuffText = "50074";

    public static string StealBuffText = "50077";

    public static string CannotDispatch = "40223";

    public static string StopeProspect = "40200";

    public static string ProspectingProgress = "40202";

    public static string StopeProspectStatus = "40203";

    public static string StopeMineStatus = "40204";

    public static string StopeOperationTitle = "40205";

    public static string NoMatchedSkill = "40218";

    public static string WorkerInBuildingReachUpperLimit = "40239";

    public static string StopeSpecialOre = "40374";

    public static string StopeProspectOnce = "40375";

    public static string StopeGetOnce = "40376";

    public static string StopeGetCoal = "40380";

    public static string SmithyAddCoal = "40208";

    public static string SmithyCoalUseUp = "40209";

    public static string SmithyBlastFailed = "40210";

    public static string SmithyFire = "40211";

    public static string SmithyCooldown = "40212";

    public static string SmithyNoProduct = "40213";

    public static string SmithyNoCoal = "40214";

    public static string SmithyBlast = "40215";

    public static string SmithyNotAllowCooldown = "40216";

    public static string SmithyNotFired = "40217";

    public static string SmithyWeaponInfo = "40221";

    public static string SmithyForge = "40228";

    public static string SmithyRandomForge = "40229";

    public static string SmithyNoWorking = "40230";

    public static string SmithyConfirmMessage = "40231";

    public static string SmithyNotAllowLeave = "40232";

    public static string SmithyLackStamina = "40233";

    public static string SmithyFinish = "40234";

    public static string SmithyOver = "40236";

    public static string SmithyFailed = "40237";

    public static string SmithyOverFlow = "40238";

    public static string SmithyMaxCoal = "40349";

    public static string SmithyCritical = "40350";

    public static string SmithyPartDone = "40351";

    public static string SmithyPerfectForge = "40354";

    public static string SmithyEnchaseText = "40290";

    public static string FarmStatusPatrol = "40252";

    /// <summary>
    /// FarmStatusWaitSeeding holds "40338" although its neighbours hold "40252" and "40253". The
    /// value order again differs from declaration order.
    /// </summary>
    public static string FarmStatusWaitSeeding = "40338";

    public static string FarmStatusSeeding = "40253";

    public static string FarmStatusHarvest = "40255";

    public static string FarmCropHarvest = "40259";

    public static string FarmLocustPlagueNoEffect = "40326";

    public static string FarmLocustPlagueEffect = "40327";

    public static string FarmEventFinished = "40373";

    public static string FarmSeedFinish = "40379";

    public static string ProduceFreeState = "40224";

    public static string ProduceWorkState = "40225";

    public static string NothingToProduce = "40389";

    public static string DispensaryFreeState = "40260";

    public static string DispensaryWork = "40262";

    public static string DispensaryQueueFull = "40263";

    public static string DispensaryDone = "40227";

    public static string DispensaryFinish = "40256";

    public static string CookingFreeState = "40301";

    public static string CookingWork = "40303";

    public static string CookingQueueFull = "40304";

    public static string CookingDone = "40305";

    public static string CookingFinish = "40306";

    public static string CookingFailed = "40307";

    public static string Dining = "40308";

    public static string EscortOrderDesc = "40264";

    public static string EscortResult = "40270";

    public static string EscortStart = "40274";

    public static string DismissalFailed = "40276";

    public static string EscortStartedDetail = "40280";

    public static string EscortSpentTime = "40281";

    public static string EscortLackManPower = "40282";

    public static string EscortNotMatchRank = "40284";

    public static string EscortOrderCancel = "40285";

    public static string EscortManPowerPrize = "40235";

    public static string EscortNoMoneyPurchaseManPower = "40288";

    public static string EscortArrears = "40226";

    public static string MainHallSkillLabel = "40278";

    public static string MainHallChrSettingLabel = "40279";

    public static string MainHallBasicDesc = "40283";

    public static string ClinicSuccess = "40251";

    public static string ClinicFullRecovery = "40254";

    public static string ClinicPoisonSuccess = "40257";

    public static string CriticalText = "50009";

    public static string NoneDamageText = "50010";

    public static string BurstSeamText = "50011";

    public static string CriticalFloatingText = "50012";

    /// <summary>
    /// Five elements, "50028" to "50032", at indexes 0–4. BattleForceDefence below continues with
    /// "50033" to "50035".
    /// </summary>
    public static string[] BattleForceDamage = new string[]
    {
        "50028",
        "50029",
        "50030",
        "50031",
        "50032"
    };

    /// <summary>
    /// Three elements, indexes 0–2.
    /// </summary>
    public static string[] BattleForceDefence = new string[]
    {
        "50033",
        "50034",
        "50035"
    };

    /// <summary>
    /// A single element, so index 0 is the only valid one. BattleForceDefence has three elements,
    /// so an index taken from that array can throw here.
    /// </summary>
    public static string[] BattleHiddenForceDefence = new string[]
    {
        "50060"
    };

    /// <summary>
    /// Two elements. BattleHiddenForceAtk below has the same length, with "50064" and "50065", so
    /// index 0 or 1 fits both.
    /// </summary>
    public static string[] BattleForceAtk = new string[]
    {
        "50062",
        "50063"
    };

    public static string[] BattleHiddenForceAtk = new string[]
    {
        "50064",
        "50065"
    };

    public static string AvoidPhysicalDamage = "50067";

    public static string AvoidForceDamage = "50068";

    public static string TrainingRoomFreeState = "40340";

    public static string TrainingRoomBusyState = "40339";

    public static string NeedBreakthrough = "40341";

    public static string LackBreakthroughMedicine = "40343";

    public static string LackBreakthroughChannel = "40387";

    /// <summary>
    /// Two elements, "40286" then "40287". ClassRoomWriteTypeText also has two, so the same index
    /// in 0–1 works for both.
    /// </summary>
    public static string[] ClassRoomWriteDispatchText = new string[]
    {
        "40286",
        "40287"
    };

    public static string ClassRoomIdleText = "40302";

    public static string ClassRoomWriteFail = "40219";

    public static string ClassRoomRecordDone = "40220";

    public static string ClassRoomSummaryDone = "40222";

    public static string ClassRoomNoWork = "40333";

    /// <summary>
    /// Two elements, "40334" and "40335", at indexes 0 and 1.
    /// </summary>
    public static string[] ClassRoomWriteTypeText = new string[]
    {
        "40334",
        "40335"
    };

    public static string BreakThroughStatus = "40342";

    public static string BreakThroughSuccess = "40344";

    public static string BreakThroughFailed = "40345";

    public static string SellText = "40355";

    public static string AddTheatreManPower = "40356";

    public static string RemoveTheatreManPower = "40357";

    public static string TheatreConsume = "40358";

    public static string TheatrePaySalary = "40359";

    public static string TheatreCantAffordSalary = "40360";

    public static string TheatreNoMoneyPurchaseManPower = "40361";

    public static string StableConsume = "40362";

    public static string AddStableManPower = "40363";

    public static string StableDailyCost = "40364";

    public static string StableCantAfford = "40365";

    public static string StableNoMoneyPurchaseManPower = "40366";

    public static string StableAddManPower = "40367";

    public static string BuyRegionWithNoStable = "40368";

    public static string StableSleepCostMoney = "40369";

    public static string StableNoMoneySleep = "40370";

    public static string StableLoseMoney = "40382";

    public static string StableGetMoney = "40383";

    public static string StableGetItem = "40384";

    public static string StableNoFoodReturn = "40385";

    public static string StableFullReturn = "40386";

    public static string StableLackManpower = "40388";

    public static string ForestHarvest = "40378";

    public static string EntityWork = "60004";

    /// <summary>
    /// EntityBuy holds "1098" while the Entity-prefixed scalars around it hold "600xx" values. The
    /// Entity prefix of a name does not imply a value starting with "600".
    /// </summary>
    public static string EntityBuy = "1098";

    public static string EntityRevengeWin = "60008";

    public static string EntityRevengeLose = "60009";

    public static string EntityRevenge = "60058";

    public static string EntityBeRevenge = "60059";

    public static string EntityPickItem = "60016";

    public static string EntityConfession = "60065";

    public static string EntityPunish = "60066";

    public static string EntityBePunished = "60067";

    public static string EntityPunishFailed = "60068";

    public static string EntityBePunishedFailed = "60069";

    public static string EntityTalk = "60007";

    public static string EntityHarass = "60012";

    public static string EntityBeHarassed = "60013";

    public static string EntityHarassAgree = "60014";

    public static string EntityBeHarassedAgree = "60015";

    public static string EntityGambleWin = "60049";

    public static string EntityGambleLose = "60050";

    public static string EntityStole = "60018";

    public static string EntityStolen = "60019";

    public static string EntityStoleFail = "60020";

    public static string EntityStolenFail = "60021";

    public static string EntityRob = "60022";

    public static string EntityRobbed = "60023";

    public static string EntityRobEmpty = "60024";

    public static string EntityRobbedEmpty = "60025";

    public static string EntityRobFail = "60026";

    public static string EntityRobbedFail = "60027";

    public static string EntityCompeteWin = "60028";

    public static string EntityCompeteLose = "60029";

    public static string PlayerWhore = "60030";

    public static string EntityWhore = "60033";

    public static string EntityAcceptWhore = "60017";

    public static string EntitySex = "60077";

    public static string EntityTrain = "60032";

    public static string EntityZazen = "60031";

    public static string EntityChaseAgreed = "60035";

    public static string EntityChasedAgree = "60036";

    public static string EntityChaseRefused = "60037";

    public static string EntityChasedRefuse = "60038";

    public static string EntityMarryAgree = "60039";

    public static string EntityMarryRefused = "60040";

    public static string EntityMarriedRefuse = "60041";

    public static string EntityDivorce = "60043";

    public static string EntitySeparate = "60044";

    public static string EntityEncounterGetItem = "60045";

    public static string EntityEncounterLoseItem = "60046";

    public static string EntityEncounterDamageItem = "60047";

    public static string EntityEncounterHurt = "60054";

    public static string EntityEncounterIll = "60055";

    public static string EntityEncounterPoison = "60049";

    public static string EntityActionHeal = "60051";

    public static string EntityBetWin = "60056";

    public static string EntityBetLose = "60057";

    public static string EntityGift = "60060";

    public static string EntityGainGift = "60061";

    /// <summary>
    /// The last field holds "1321", a four-digit value after the "600xx" run. Values follow no
    /// ordering by declaration, even at the end of the class.
    /// </summary>
    public static string LetItGo = "1321";
}

/*
 * Opens every screen that has a Panel class, one xUnit case per PanelEnum value, and checks that
 * it opens, runs and closes without logging an error. Screens returns each value whose Panel type
 * derives from PanelBase and is not in Excluded. ScreenOpensAndCloses pauses the game, notes which
 * screens are open and clears the log. It then builds the arguments: for a building screen,
 * PlaceBuilding puts a building down and its ID is the argument; otherwise the value's Args
 * factory runs, or no arguments are passed. After opening and closing the screen, the case takes
 * the building down, closes any screen that appeared meanwhile and restores the speed. Built is
 * the state PlaceBuilding and TakeDownBuilding share, and the case fails if the open screens
 * changed or the log holds an error or exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Every PanelEnum value that has a screen class opens through UIManager with the arguments one of
/// its real callers passes, runs a few frames without an error in the log, and closes.
/// </summary>
[Collection("Game")]
public class ScreenTests
{
    /// <summary>
    /// xUnit hands in the "Game" collection's shared BootedGame, so every case runs against one
    /// running game. Whatever a case leaves behind (buildings, bought regions, open screens, game
    /// speed) is what the next case starts from, which is why the test restores each of these.
    /// </summary>
    public ScreenTests(BootedGame game) { }

    /// <summary>
    /// Packs its arguments into the object[] that UIManager.OpenUnique takes, so A(x, y) stands for
    /// new object[] { x, y } and A() gives an empty array.
    /// </summary>
    static object[] A(params object[] a) => a;
    /// <summary>
    /// Falls back to the first player character when GetLeader returns null, so factories that need
    /// a character always get one.
    /// </summary>
    static Character Chr => CharacterModel.Instance.GetLeader() ?? CharacterModel.Instance.GetChrByID(Ids[0]);
    /// <summary>
    /// Each read builds a new list, so Ids[0] and Ids.Last() in one factory come from separate
    /// copies of the same IDs.
    /// </summary>
    static List<int> Ids => new(CharacterModel.Instance.mUserData.PlayerChrIDList); // a copy: screens take over the list they are given
    /// <summary>
    /// Anchor rectangle for the popup and blocker screens: the UI manager's own RectTransform when
    /// it has one, otherwise a new GameObject named Anchor with a RectTransform, created on each
    /// read that falls back.
    /// </summary>
    static RectTransform Rect => UIManager.Instance.transform as RectTransform ?? new GameObject("Anchor").AddComponent<RectTransform>();
    /// <summary>
    /// Every screen that takes this ulong argument gets the same value, because each read returns
    /// the same constant.
    /// </summary>
    static ulong Mod => 0UL;

    /// <summary>Arguments as a real caller passes them (caller named); a value not listed opens with none.</summary>
    static readonly Dictionary<PanelEnum, Func<object[]>> Args = new()
    {
        [PanelEnum.SelectRecipe] = () => A(6, new Func<RecipeInfo, bool>(_ => true)), // PanelKitchen
        [PanelEnum.SelectCharacter] = () => A(new SelectCharacterArgs { Callback = _ => { }, CanCancel = true, ChrIDList = Ids, MaxCount = 5 }), // CharacterUIKnowledgePanel
        [PanelEnum.Prompt] = () => A(new PromptData { Content = "?", Callback = _ => { } }), // FairylandModel
        [PanelEnum.ItemDetail] = () => A(ItemArgs()), // PanelSelectEquip
        [PanelEnum.EditorMartialSkill] = () => A(Mod), // PanelEditorMain
        [PanelEnum.LocationPosEditor] = () => A(MapModel.Instance.mUserData.LocationID, new Action(() => { })), // PanelLocationEditor
        [PanelEnum.SelectMap] = () => A(null, new Action<List<string>>(_ => { }), int.MaxValue), // FunctionArg
        [PanelEnum.SelectRegion] = () => A(MapModel.Instance.mUserData.LocationID, new List<KeyValuePair<string, string>>(), new Action<string, string, bool>((_, _, _) => { })), // PanelMapEditor
        [PanelEnum.EditMapInteraction] = () => A(Mod), // PanelEditorMain
        [PanelEnum.SelectMapInteraction] = () => A("", new Action<string>(_ => { })), // PanelEditMapEntity
        [PanelEnum.EditorEnum] = () => A(typeof(BattleDamageType), new Action<int>(_ => { })), // PanelEditorAttackEffect
        [PanelEnum.EditorModifier] = () => new object[2], // PanelEditorMain
        [PanelEnum.ChrSettingInfo] = () => A(Chr, CharacterModel.Instance.mChrSettingMaps[0].Values.First()), // CharacterUIBasicPanel
        [PanelEnum.Archive] = () => A(ArchiveType.Load), // PanelLogin
        [PanelEnum.TriggerEditor] = () => A(Mod, "", new Action<string>(_ => { })), // FunctionArg
        [PanelEnum.SelectMapEntityData] = () => A(new Action<List<string>>(_ => { }), int.MaxValue, -1), // FunctionArg
        [PanelEnum.EditorDouble] = () => A(0.0, new Action<double>(_ => { })), // FunctionArg
        [PanelEnum.EditorBoolean] = () => A(false, null, null, new Action<bool>(_ => { })), // FunctionArg
        [PanelEnum.EditorString] = () => A(new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.MultiLineSubmit, _ => { })), // PanelEditorFormularList
        [PanelEnum.SelectAllRegion] = () => A(MapModel.Instance.mUserData.LocationID, 1, new Action<List<KeyValuePair<string, string>>>(_ => { })), // DebugFunctions
        [PanelEnum.SelectTrigger] = () => A("", new Action<string>(_ => { })), // FunctionArg
        [PanelEnum.EditExitInfo] = () => A(new ExitInfo(), new Action(() => { })), // PanelMapEditor
        [PanelEnum.EditorTime] = () => A(0, new Action<int>(_ => { })), // FunctionArg
        [PanelEnum.SelectQuest] = () => A("", new Action<string>(_ => { })), // DebugFunctions
        [PanelEnum.SelectBackpack] = () => A(new Action<ItemData, int, bool>((_, _, _) => { })), // MapInteractionModel
        [PanelEnum.EditorRandomItem] = () => A(new RandomItem(), new Action(() => { })), // PanelEditorRandomItemList
        [PanelEnum.SelectCrop] = () => A(new Action<CropInfo>(_ => { })), // PanelFarm
        [PanelEnum.SelectColor] = () => A("#FFFFFF", new Action<string>(_ => { })), // PanelEditorCharacter
        [PanelEnum.SelectAlliance] = () => A("0", new Action<string>(_ => { })), // DebugFunctions
        [PanelEnum.AllianceGiftGiving] = () => A(AllianceModel.Instance.mUserData.AllianceDataMap.Values.FirstOrDefault(), new Action(() => { })), // PanelMainHall
        [PanelEnum.EditorAllianceRelation] = () => A(AllianceModel.Instance.GetAllAllianceInfo().Values.First(), new Action(() => { })), // PanelEditorAlliance
        [PanelEnum.EditorWeightTable] = () => A(new Dictionary<string, int>(), new Func<object, string>(o => o.ToString()), new Action<IDictionary, Action>((_, _) => { }), new Action(() => { })), // PanelEditorAlliance
        [PanelEnum.SelectCharacterInfo] = () => A(new Action<List<string>>(_ => { }), 1), // FunctionArg
        [PanelEnum.TravelPrepare] = () => A(new Action<List<int>>(_ => { })), // MapModel
        [PanelEnum.EditorFormular] = () => A(null, new Action<Formular>(_ => { })), // FunctionArg
        [PanelEnum.EditorFormularList] = () => A(null, new Action<string>(_ => { })), // PanelEditorAttackEffect
        [PanelEnum.EditorNormalItem] = () => A(new NormalItem(), new Action(() => { })), // editor item lists
        [PanelEnum.EditorRandomItemList] = () => A(new List<RandomItem>(), new Action(() => { })), // editor item lists
        [PanelEnum.EditorLanguageData] = () => A(new LanguageData(), new Action<string>(_ => { }), string.Empty), // PanelEditorSingleTrigger
        [PanelEnum.EditorPrerequisite] = () => A(PrerequisiteType.KnowledgeLimit, null, new Action<SkillPrerequisite>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.Prologue] = () => A(SchoolModel.Instance.mGameData.SecondSceneTexts, new Action(() => { })), // SchoolModel
        [PanelEnum.ModifierInfo] = () => A(new Modifier()), // CharacterDetailUI
        [PanelEnum.EditorEnumFlag] = () => A(typeof(RegionProperty), 0, new Action<int>(_ => { })), // PanelMapEditor
        [PanelEnum.EditorEnumList] = () => A(typeof(RegionProperty), new List<int>(), new Action(() => { })), // FunctionArg
        [PanelEnum.SelectEffect] = () => A(new Action<string>(_ => { })), // editor effect pickers
        [PanelEnum.EditorFloat] = () => A(0.0f, new Action<float>(_ => { })), // FunctionArg
        [PanelEnum.SelectString] = () => A(new List<string> { "a" }, new Action<string>(_ => { })), // FunctionArg
        [PanelEnum.RegionPreview] = () => A(MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID), // ExitUIItem
        [PanelEnum.EditorShopItem] = () => A(new List<ShopItem> { ShopModel.Instance.mGameData.ShopInfoMap.Values.First().GoodsList[0] }, new Action(() => { })), // PanelEditorShopItemList
        [PanelEnum.EditorShopItemList] = () => A(ShopModel.Instance.mGameData.ShopInfoMap.Values.First(), new Action(() => { })), // PanelEditorShop
        [PanelEnum.TechTree] = () => A(new Action(() => { })), // TechModel
        [PanelEnum.Dialog] = () => A(new DialogData { Content = "?", DialogID = "Gaibang_Xiaoyaoling", Type = DialogType.Custom, Callback = _ => { } }), // TriggerFunction
        [PanelEnum.SelectQuestStage] = () => A(QuestModel.Instance.GetAllQuestInfoMap().Values.First(), new Action<int>(_ => { })), // DebugFunctions
        [PanelEnum.EditorModifierGroup] = () => A(Mod, new Action<string>(_ => { })), // PanelEditorModifier
        [PanelEnum.SelectMartialAnim] = () => A(new Action<AvatarAnimInfo>(_ => { })), // PanelEditorCharacterAvatar
        [PanelEnum.EditorPerformModifier] = () => A(new PerformModifierInfo(), false, new Action<PerformModifierInfo>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.ToolTip] = () => A("?"), // SimpleToolTip
        [PanelEnum.ResourceDetail] = () => A(1), // PanelMain
        [PanelEnum.DiscipleToolTip] = () => A(Chr.ID), // UIChrItem
        [PanelEnum.PropertyDetail] = () => A(Chr, CharacterPropertyType.LvLi), // UIPropertyItem
        [PanelEnum.AutoSave] = () => A(), // ArchiveModel
        [PanelEnum.SelectItemList] = () => A(new List<ItemInfo>(), int.MaxValue, new Action<List<string>>(_ => { })), // FunctionArg
        [PanelEnum.ChangeShopType] = () => A(Rect, new Action<int>(_ => { })), // PanelSchoolShop
        [PanelEnum.SelectForest] = () => A(new Action<string>(_ => { })), // PanelEditorForest
        [PanelEnum.EditorPropertyRequirement] = () => A(0, 0, 0, new Action<CharacterPropertyType, int, int>((_, _, _) => { })), // PanelEditorMartialSkill
        [PanelEnum.StopeAreaDetail] = () => A(StopeModel.Instance.mGameData.AreaInfoMap.Keys.First(), true), // PanelStope
        [PanelEnum.AllianceShop] = () => A(Chr.Alliance, false), // CharacterUIBasicPanel
        [PanelEnum.EditString] = () => A(new EditStringArgs("修改备注", "", 6, TMP_InputField.LineType.SingleLine, _ => { })), // CharacterUIBasicPanel
        [PanelEnum.EditableAssetPicker] = () => A(EditableAssetType.Anim, null, new Action<IEditableAsset>(_ => { })), // EditableAnimPlayer
        [PanelEnum.SelectMod] = () => A(new Action<ulong>(_ => { })), // PanelEditorMain
        [PanelEnum.Busy] = () => A("正在尝试删除"), // PanelModEditor
        [PanelEnum.SelectAllianceList] = () => A(new Action(() => { }), new List<string>()), // PanelEditorAlliance
        [PanelEnum.EditorAllianceGoods] = () => A(AllianceModel.Instance.GetAllAllianceInfo().Values.First(), new Action(() => { })), // PanelEditorAlliance
        [PanelEnum.SelectChrSetting] = () => A(0, new Action<CharacterSetting>(_ => { })), // PanelEditorCharacter
        [PanelEnum.CreateRegion] = () => A(new Action<string>(_ => { })), // PanelMapEditor
        [PanelEnum.EditorTriggerConfig] = () => A("F", null, new Action<string, FunctionConfig>((_, _) => { })), // PanelFunctionConfig
        [PanelEnum.CharacterImageConfig] = () => A(0), // PanelEditorCharacter
        [PanelEnum.RepairEquip] = () => A(PanelRepairEquip.RepairType.Smithy), // PanelSmithy
        [PanelEnum.Message] = () => A("提示", "?"), // UIManager
        [PanelEnum.Console] = () => A("?"), // GlobalManager
        [PanelEnum.MartialDetail] = () => A(MartialSkillModel.Instance.GetAllMartialSkillInfos().Values.FirstOrDefault(), null, true), // PanelEditorMartialSkill
        [PanelEnum.CharacterDetailWithList] = () => A(Ids, Ids[0], UIAccess.ReadOnly), // PanelInvade
        [PanelEnum.SelectMedicine] = () => A(new List<KeyValuePair<int, int>>(), new Action<int>(_ => { })), // PanelClinic
        [PanelEnum.Book] = () => A("?", "?", 0, Chr.ID), // ItemDetailUI
        [PanelEnum.SelectKnowledge] = () => A(new SelectKnowledgeArgs { KnowledgeIDList = new List<string>(), MaxCount = 1, Callback = _ => { }, ChrID = -1 }), // PanelEditorPrerequisite
        [PanelEnum.KnowledgeInfo] = () => A(KnowledgeModel.Instance.GetAllKnowledgeSkillInfos().Values.First()), // CharacterUIKnowledgePanel
        [PanelEnum.SelectModifier] = () => A(new Action<string>(_ => { }), null), // DebugFunctions
        [PanelEnum.EditorPropertyDict] = () => A(typeof(RegionProperty), new Dictionary<int, int>(), new Action<Dictionary<int, int>>(_ => { })), // PanelMapEditor
        [PanelEnum.EditorKnowledge] = () => A(Mod), // PanelEditorMain
        [PanelEnum.SelectInjury] = () => A(new Action<string>(_ => { })), // FunctionArg
        [PanelEnum.EditorSingleTrigger] = () => A(TriggerModel.Instance.GetAllTriggers().Values.First()), // PanelEditorStableEvent
        [PanelEnum.PoisonDetail] = () => A(new Poison()), // CharacterDetailUI
        [PanelEnum.EditorPoisonEffect] = () => new object[2], // PanelEditorMain
        [PanelEnum.Empoison] = () => A(false), // ItemDetailUI
        [PanelEnum.ItemPopMenu] = () => { PanelItemPopMenu.SetArgs(ItemArgs().Item, null, false); return A(Rect, Rect); }, // PanelInventory
        [PanelEnum.BuildingDetail] = () => A((int)BuildingType.House), // SelectBuildingUI
        [PanelEnum.EditorAccumulatePoint] = () => A(new Action(() => { })), // PanelEditorPointStore
        [PanelEnum.SelectAccumulatePoint] = () => A(new Action<string>(_ => { })), // DebugFunctions
        [PanelEnum.SocialTooltip] = () => A(SocialContactModel.Instance.GetSocialData(Chr.ID), SocialContactModel.Instance.GetSocialData(Ids.Last())), // CharacterUIContactPanel
        [PanelEnum.Blocker] = () => A(Rect), // GuideModel
        [PanelEnum.ItemFilter] = () => A(Rect, new ItemFilter(), new UnityEvent()), // ItemFilterUI
        [PanelEnum.Invade] = () => A("?", Ids, new Action<bool>(_ => { })), // SchoolModel
        [PanelEnum.EditorIntRange] = () => A(0, 1, new Action<int, int>((_, _) => { })), // FunctionArg
        [PanelEnum.InputConfirm] = () => A("?", "DELETE", new Action(() => { })), // PanelModEditor
        [PanelEnum.SelectBuilding] = () => A(MapModel.Instance.mUserData.RegionID, Rect), // PanelMapPopMenu
        [PanelEnum.SelectCharacteristic] = () => A(true, new Action<List<string>>(_ => { })), // FunctionArg
        [PanelEnum.CropDetail] = () => A(new FieldData()), // PanelFarm
        [PanelEnum.WineDetail] = () => A(new WineFieldData()), // PanelWineWorkshop
        [PanelEnum.EditorShopPrice] = () => A(ShopModel.Instance.mGameData.ShopInfoMap.Values.First(), new Action(() => { })), // PanelEditorShop
        [PanelEnum.BackpackPrepare] = () => A(100), // PanelTravelPrepare
        [PanelEnum.SelectBattleCell] = () => A(0, new Action<int>(_ => { })), // FunctionArg
        [PanelEnum.EditorEffectOverTime] = () => A(new EffectOverTime { Value = new VariableValue() }, new Action<EffectOverTime>(_ => { })), // PanelEditorModifier
        [PanelEnum.SelectQuestObjective] = () => A(QuestModel.Instance.GetAllQuestInfoMap().Values.First(), new Action<int>(_ => { })), // FunctionArg
        [PanelEnum.SelectMartialSpecial] = () => A(new Action<int>(_ => { })), // FunctionArg
        [PanelEnum.EditorRegion] = () => A(new List<RegionInfo> { MapModel.Instance.GetRegionInfo(MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID) }, new Action<List<RegionInfo>>(_ => { })), // PanelEditorCommonRegion
        [PanelEnum.CharacterClothPreview] = () => A(0, ""), // PanelEditorItem
        [PanelEnum.EditorGoods] = () => A(new List<ExchangeGoods> { new ExchangeGoods() }, new Action(() => { })), // PanelEditorAlliance
        [PanelEnum.MartialDetailPopup] = () => A(MartialSkillModel.Instance.GetAllMartialSkillInfos().Values.FirstOrDefault(), null), // PanelEditorMartialSkill
        [PanelEnum.EditorID] = () => A("", false, new Action<string, bool>((_, _) => { })), // PanelEditorLanguageData
        [PanelEnum.ItemCompare] = () => A(ItemArgs()), // CharacterUIEquipPanel
        [PanelEnum.ScrollListenerBlocker] = () => A(new UnityAction<PointerEventData>(_ => { }), new UnityAction(() => { })), // ScrollListener
        [PanelEnum.DefaultTravelItems] = () => A(0, 100), // PanelTravelPrepare
        [PanelEnum.MapNote] = () => A(Rect, "", new Action<string>(_ => { })), // PanelMapPopMenu
        [PanelEnum.SelectEquip] = () => A(-1, new Func<ItemData, bool>(_ => true), new Action<ItemData>(_ => { })),
        [PanelEnum.ImagePreview] = () => A(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)), // PanelEditorCharacter
        [PanelEnum.MartialSpecialTooltip] = () => A(0), // PanelMartialList
        [PanelEnum.ItemSorter] = () => A(Rect, new List<ItemSortOption>(), new Action<List<ItemSortOption>>(_ => { })), // ItemSorterUI
        [PanelEnum.SelectBackStory] = () => A(null, Chr, new Action<string>(_ => { })), // PanelEditorCharacter
        [PanelEnum.TreasureMap] = () => A(ItemArgs().Item), // ItemDetailUI
        [PanelEnum.EditorProjectile] = () => A(null, new Action<Projectile>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.SelectFormation] = () => A((int)BattleTeam.TEAM_ENEMY, 0, new Action<int>(_ => { })), // FunctionArg
        [PanelEnum.Reforge] = () => A(new List<ItemData>()), // PanelSmithy
        [PanelEnum.FadeBlocker] = () => A(new Action(() => { })), // MapModel
        [PanelEnum.SelectZhenfa] = () => A(new Action<string>(_ => { })), // FunctionArg
        [PanelEnum.SelectMove] = () => A(new Action<string, int>((_, _) => { })), // FunctionArg
        [PanelEnum.ModifierPreview] = () => A(new ModifierInfo()), // ModifierPreviewTooltip
        [PanelEnum.EditorEnumArg] = () => A(new Dictionary<int, string> { [0] = "a" }, new Action<int>(_ => { })), // FunctionArg
        [PanelEnum.FunctionParamConfig] = () => A(null, new Action<FunctionParamConfig>(_ => { })), // PanelFunctionConfig
        [PanelEnum.EditAmount] = () => { var a = PanelEditAmount.GetArgs(); a.MinValue = 1; a.MaxValue = a.CurValue = 4; a.Title = "?"; a.Callback = _ => { }; return A(); }, // TriggerFunction
        [PanelEnum.InputAmount] = () => { var a = PanelInputAmount.GetArgs(); a.MinValue = a.CurValue = 1; a.MaxValue = 10; a.Title = "?"; a.Callback = _ => { }; return A(); }, // PanelSelectBackpack
        [PanelEnum.PopupMenu] = () => { PanelPopupMenu.SetArgs(2, PanelBase.UIDirection.TopLeft, Vector2.zero, 115); return A(); }, // CharacterUIMartialPanel
        [PanelEnum.PopupMenuInEditor] = () => { PanelPopupMenuInEditor.SetArgs(2, PanelBase.UIDirection.TopLeft, Vector2.zero); return A(); }, // TriggerComponent
        [PanelEnum.IntItemSelection] = () => { PanelItemSelectionBase<int>.SetArgs(PanelBase.UIDirection.TopRight, Vector2.zero, 100, new List<int> { 0 }, i => i.ToString(), _ => { }); return A(); }, // PanelTerrainEffectEditor
        [PanelEnum.StringItemSelection] = () => { PanelItemSelectionBase<string>.SetArgs(PanelBase.UIDirection.TopRight, Vector2.zero, 100, new List<string> { "a" }, t => t, _ => { }); return A(); }, // PanelTriggerEditor
        [PanelEnum.SmallMap] = () => { PanelSmallMap.SetArgs(SmallMapMode.Show, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID, true); return A(); }, // PanelMap
        [PanelEnum.SelectGem] = () => { PanelSelectGem.SetArgs(Vector2.zero, new Dictionary<int, int>(), _ => { }); return A(); }, // PanelEnchase
        [PanelEnum.SelectTriggerVariable] = () => { PanelSelectTriggerVariable.SetArgs(Mod, string.Empty, null, null); return A(); }, // PanelTriggerEditor
        [PanelEnum.SelectDataWithIntID] = () => { PanelSelectDataWithIntID.SetArgs(new List<int> { 0 }, i => i.ToString(), _ => { }, 1); return A(); },
        [PanelEnum.InteractionProgress] = () => { PanelInteractionProgress.SetArgs(16, 8, new List<string> { "?" }, null, () => { }); return A(); }, // TriggerFunction
        [PanelEnum.MartialList] = () => { PanelMartialList.SetArgs(new List<string>(MartialSkillModel.Instance.GetAllMartialSkillInfos().Keys)); return A(); }, // CharacterUIMartialPanel
        [PanelEnum.SelectMartialList] = () => { PanelSelectMartialList.SetArgs(-1, int.MaxValue, new List<string>(), _ => { }); return A(); }, // PanelEditorCharacter
        [PanelEnum.SelectMartialSkill] = () => { PanelSelectMartialSkill.SetArgs(new List<string>(), _ => { }, int.MaxValue, -1); return A(); }, // FunctionArg
        [PanelEnum.CharacterMartialList] = () => { PanelCharacterMartialList.SetArgs(Chr.ID, true, 0, new List<string>(), _ => { }); return A(); }, // CharacterUIMartialPanel
        [PanelEnum.InputField] = () => { PanelInputField.SetArgs(Mod, "", "?"); return A(); }, // TriggerFunction
        [PanelEnum.EditorInteger] = () => { PanelEditorInteger.Open(0, 0, 10, "?", _ => { }); return A(); }, // FunctionArg (Open opens it; the case's open refreshes it)
        [PanelEnum.CharacteristicDetail] = () => A(Chr, CharacterModel.Instance.GetCharacteristic("calm")), // PanelMainHall
        [PanelEnum.InjuryDetail] = () => A(Chr, new InjuryData { ID = "cut" }), // CharacterDetailUI
        [PanelEnum.MakePoison] = () => A(InventoryType.Vault), // PanelPoisonRoom
        [PanelEnum.ForestAreaDetail] = () => A("area_forest", ForestModel.Instance.IsAreaDataExsist("area_forest")), // PanelForest
        [PanelEnum.EditorPerformEffect] = () => A(new PerformEffectInfo(), new Action<PerformEffectInfo>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.EditorAttackEffect] = () => A((int)PanelEnum.EditorMartialSkill, null, new Action<AttackEffect>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.EditorDefenceEffect] = () => A((int)PanelEnum.EditorMartialSkill, null, new Action<DefenceEffect>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.EditorAllianceIntruder] = () => A(AllianceModel.Instance.GetAllAllianceInfo().Values.First(), new Action(() => { })), // PanelEditorAlliance
        [PanelEnum.EditorAllianceEntityInfo] = () => A(AllianceModel.Instance.GetAllAllianceInfo().Values.First(), new Action(() => { })), // PanelEditorAlliance
        [PanelEnum.EditMapEntity] = () => A(Mod), // PanelEditorMain
        [PanelEnum.SelectMapEntity] = () => A(new Action<List<string>>(_ => { }), 1, null, Mod), // PanelEditorPointStore
        [PanelEnum.EditorRegionEntity] = () => A("home", MapModel.Instance.GetMapInfo("home").RegionDataDict.Values // PanelEditorMapOverview (a home region holding only the map data's own entities now: characters stroll)
            .Where(r => r.EntityIDList.All(id => MapEntityModel.Instance.GetOriginData(id) != null)).OrderByDescending(r => r.EntityIDList.Count).First(), new Action(() => { })),
        [PanelEnum.RegionShop] = () => A(MapModel.Instance.mUserData.LocationID), // MapInteractionModel
        [PanelEnum.Gamble] = () => { Disciple(); return A(new Action<int, int>((_, _) => { })); }, // MapInteractionModel
        [PanelEnum.PointShop] = () => { var m = PointStoreModel.Instance; var info = m.GetStoreInfo("bounty_officer"); return A(info, m.AddStoreData("bounty_officer"), m.GetAccumulatePointInfo(info.AccumulatePointID)); }, // MapInteractionModel
        [PanelEnum.TriggerSetting] = () => { var f = new CustomFunction { FuncType = FunctionModel.Instance.GetFuncListByReturnType("Null")[0] }; f.InitArgs(); return A(f, new Action<CustomFunction>(_ => { })); }, // PanelEditorSingleTrigger.CreateAction
        [PanelEnum.EditorFunctionArg] = () => { var f = new CustomFunction { FuncType = "PlayAudio" }; f.InitArgs(); return A(f, new Action(() => { }), f.ArgList[0], "String"); }, // PanelTriggerSetting
        [PanelEnum.Container] = () => { Disciple(); return A(true); }, // MapInteractionModel (extorting a character)
        [PanelEnum.EntityDetail] = () => { Disciple(); return A(); }, // the map's entity click
        [PanelEnum.Poisoning] = () => { Disciple(); return A(); }, // MapInteractionModel
        [PanelEnum.PutInItem] = () => { Disciple(); return A(); }, // MapInteractionModel
        [PanelEnum.RandomQuest] = () => A(Disciple()), // MapInteractionModel
        [PanelEnum.SelectStolenItem] = () => A(Disciple().ID, new Action<Character, string, ItemData, float, bool>((_, _, _, _, _) => { })), // MapInteractionModel
        [PanelEnum.Trade] = () => { ShopModel.Instance.TradeWithTravelingMerchant(); return A(ShopModel.Instance.mUserData.TravelShopData, InventoryType.Vault); }, // ShopModel (opens it; the case's open refreshes it)
        [PanelEnum.Weiqi] = () => A(WeiqiModel.Instance.GetKifu(1)), // a board on the map
        [PanelEnum.MapOverviewTooltip] = () => A(UIManager.Instance.GetUniquePanel(PanelEnum.MapOverview).GetComponentsInChildren<MapOverviewItem>(true).First()), // MapOverviewItem (a row of the open map overview)
        [PanelEnum.MapPopMenu] = () => { PanelSmallMap.SetArgs(SmallMapMode.Show, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID, true); return A(UIManager.Instance.OpenUnique(PanelEnum.SmallMap).GetComponentsInChildren<SmallMapUIItem>(true).First(i => i.MapID != null)); }, // PanelSmallMap (a region row of the open small map)
        [PanelEnum.EditorTimePeriod] = () => A(0, new Action<int>(_ => { }), (int)TimeUnit.Quater), // FunctionArg
        [PanelEnum.PlasticSurgery] = () => A(CharacterModel.Instance.GetChrImage(Chr, true), new Action<CharacterImageSet>(_ => { }), Chr.GetRealAge()), // MapInteractionModel
        [PanelEnum.StablePrepare] = () => { if (StableModel.Instance.GetAllAreaDataMap().Count == 0) Assert.True(CommonRegionModel.Instance.BuyRegion("stable1")); return A(Chr.ID); }, // PanelStable (the player's stable areas come from a bought stable region)
        [PanelEnum.SelectTrailPreset] = () => A(new Action<string>(_ => { })), // PanelEditorMartialSkill
        [PanelEnum.Obstacle] = () => A(ObstacleModel.Instance.GetAllObstacles().Keys.First()), // MapInteractionModel.Investigate
        [PanelEnum.ItemAndRecipeDetail] = () => A(RecipeModel.Instance.GetRecipeInfoByID("r_rice_dish"), -1), // PanelProduce
        [PanelEnum.EditMapEntityData] = () => A("home_chest", new Action(() => { }), Mod), // PanelEditorRegionEntity
        [PanelEnum.SchoolShop] = () => A(Bought("shop1")), // PanelMain.OpenBuildingUI (building info 20)
        [PanelEnum.Forest] = () => A(BuildingModel.Instance.GetFinishedBuildingID((int)BuildingType.Forest)), // PanelMain.OpenBuildingUI (the new game's forest lodge)
        [PanelEnum.SchoolTheatre] = () => A(Bought("theatre1")), // PanelMain.OpenBuildingUI (building info 21)
        [PanelEnum.GoodsSetting] = () => A(Bought("shop1"), true), // PanelSchoolShop
        [PanelEnum.PlayMusic] = () => { MusicModel.Instance.CollectMusic("score_guqin"); if (ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount("guqin") == 0) ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, "guqin", 1); return A(new Action<int, int, ItemInfo, MusicScore>((_, _, _, _) => { })); }, // MapModel.Play (at home: the vault's instrument)
        [PanelEnum.EditorCharacterAvatar] = () => A(new Action<int>(_ => { }), MartialSkillModel.Instance.GetAllMartialSkillInfos().Keys.First(), 0), // PanelEditorMartialSkill
    };

    /// <summary>Screens not opened here, each with its reason (another test opens it where it lives, or it can't open).</summary>
    static readonly Dictionary<PanelEnum, string> Excluded = new()
    {
        [PanelEnum.ModList] = "opened from Login's Start by ModTests",
        [PanelEnum.MovesInfo] = "opened inside a battle by BattleScreenTests",
        [PanelEnum.SelectWeaponInBattle] = "opened inside a battle by BattleScreenTests",
        [PanelEnum.TerrainEffectTooltip] = "opened inside a battle by BattleScreenTests",
        [PanelEnum.EditableAnimEditor] = "opened from the mod editor by AnimEditorTests (its placeholder prefab grows battle entity views with no entity, which that test switches off)",
    };

    /// <summary>Screens that open on a building of their type (PanelMain passes its ID): one is placed in the
    /// spare home region 25 and finished as the game does (BuildingModel.AddBuilding/FinishBuilding), and
    /// taken down again after the screen closes; the construction screen opens on an unfinished site.</summary>
    static readonly PanelEnum[] BuildingScreens =
    {
        PanelEnum.Farm, PanelEnum.Smithy, PanelEnum.TrainingRoom, PanelEnum.House, PanelEnum.Kitchen, PanelEnum.Clinic,
        PanelEnum.Stable, PanelEnum.ClassRoom, PanelEnum.TailorRoom, PanelEnum.HandworkRoom, PanelEnum.Workshop, PanelEnum.Quietroom,
        PanelEnum.WineWorkshop, PanelEnum.PenaltyRoom, PanelEnum.Garden, PanelEnum.EscortAgency, PanelEnum.Stope,
        PanelEnum.BuildingConstruction, PanelEnum.MainHall, PanelEnum.PoisonRoom, PanelEnum.Dispensary,
    };

    /// <summary>
    /// Set by PlaceBuilding, then read and cleared by TakeDownBuilding. A non-null value after the
    /// screen's finally block means this case placed a building that still stands.
    /// </summary>
    static BuildingData Built; // the building a building screen's case placed

    /// <summary>
    /// Pays for a building, places it in the home map and returns its ID, which the caller passes
    /// as the screen's single argument. The construction screen gets an unfinished House site;
    /// every other building screen gets a finished building of the type whose info names that
    /// screen.
    /// </summary>
    static int PlaceBuilding(PanelEnum screen)
    {
        var model = BuildingModel.Instance;
        // BuildingConstruction has no building info of its own to match on, so it is the one
        // screen that uses a site.
        bool site = screen == PanelEnum.BuildingConstruction;
        // First throws InvalidOperationException if no building info names the screen, and that
        // failure ends the case before anything is placed.
        var info = model.GetAllBuildingInfoMap().Values.First(i => site ? i.ID == (int)BuildingType.House : i.panelEnum == screen);
        // each building screen's case places a building (some twenty in all, beyond a new school's purse): its cost is given
        ItemModel.Instance.AddMoney(info.Cost, MsgShowType.None);
        // The money and each material are added before AddBuilding, so that placing the building
        // can draw on them. For example, a cost of 500 silver adds 500, and a material map of wood
        // 20 adds 20 wood to the vault.
        foreach (var m in info.MaterialMap)
            ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, m.Key, m.Value);
        // region 25, or the first free one where debris (an obstacle) has landed there
        string home = MapModel.Instance.mGameData.HomeMapID;
        // "25" is put ahead of the home map's region keys, so region 25 is tried first and the
        // rest are tried in dictionary order only when BuildingTests.Free rejects it. If 25 is
        // also a key it is simply checked twice. First throws when no region is free.
        Built = model.AddBuilding(info.ID, home, new[] { "25" }.Concat(MapModel.Instance.GetMapInfo(home).RegionDataDict.Keys).First(BuildingTests.Free));
        // The site skips FinishBuilding. TakeDownBuilding tells the two kinds apart by BuildStatus
        // and cancels the unfinished one instead of removing it.
        if (!site)
            model.FinishBuilding(Built);
        // The ID, not the BuildingData, is what PanelMain passes to these screens.
        return Built.ID;
    }

    /// <summary>
    /// Undoes PlaceBuilding after the screen has closed, so the next case finds the home region
    /// free and no extra room in the school.
    /// </summary>
    static void TakeDownBuilding()
    {
        var model = BuildingModel.Instance;
        // A building still in the Building status is an unfinished site, and only CancelConstruct
        // undoes it. RemoveBuilding is kept for finished buildings.
        if (Built.BuildStatus == (int)CityBuildStatus.Building)
            model.CancelConstruct(Built.ID);
        else
        {
            // RemoveBuilding waits until the finished building has left constructingBuildings, so
            // removal does not race the list's own update. The case fails if that has not happened
            // within the RunTime limit of 100.
            Assert.True(BuildingTests.RunTime(() => !model.mUserData.constructingBuildings.Contains(Built.ID), 100)); // the site leaves the list on the next tick
            // whom the schedule sent into the finished room (readers, once the library holds a book) leave it first
            if (model.mBuildingModelMap.TryGetValue(Built.InfoID, out var rooms))
                foreach (int chr in CharacterModel.Instance.GetPlayerChrIDList())
                    rooms.UnScheduleChr(chr);
            // The schedule entries for this building type are cleared before this call, so no
            // character is left assigned to a room that no longer exists.
            model.RemoveBuilding(Built.ID);
        }
        // Cleared so that a later case which places nothing does not try to take this building
        // down again.
        Built = null;
        // Two frames pass before the caller goes on to close leftover screens and compare the open
        // lists.
        Engine.RunFrames(2);
    }

    /// <summary>The player turns to a character on the map (MapModel.InteractingEntity): a disciple other than the leader,
    /// the one kind a fresh game surely has.</summary>
    static MapEntityData Disciple() => MapModel.Instance.InteractingEntity = MapEntityModel.Instance.mUserData.mEntityDataDict.Values
        .OfType<CharacterEntity>().First(e => e.TargetID != CharacterModel.Instance.mUserData.LeaderChrID && Ids.Contains(e.TargetID));

    /// <summary>The shop building of a common region the player buys as PanelRegionShop does (once; the building is finished at once).</summary>
    static int Bought(string region)
    {
        // Buys the common region as PanelRegionShop does, and returns the ID of the building that
        // comes with it.
        var m = CommonRegionModel.Instance;
        // The region is bought only when it has no data yet. SchoolShop and GoodsSetting both use
        // "shop1", so the second case reuses the first case's building instead of buying twice. A
        // failed purchase fails the case here.
        if (m.GetRegionData(region) == null) Assert.True(m.BuyRegion(region));
        // The building ID is read from the region data after the purchase, so it is the same for
        // every case that asks for the same region.
        return m.GetRegionData(region).BuildingID;
    }

    /// <summary>
    /// Item-detail arguments carrying a temporary "tiejian" item of amount 1. ItemDetail,
    /// ItemCompare, TreasureMap and ItemPopMenu all build theirs through this method.
    /// </summary>
    static ItemDetailUIArgs ItemArgs() { var a = ItemDetailUIArgs.Get(); a.Item = ItemModel.Instance.GetTempData("tiejian", 1); return a; }

    /// <summary>
    /// For each PanelEnum value, looks up the type "Panel" plus the value's name in PanelBase's
    /// assembly, so Farm looks for PanelFarm. GetType returns null when there is no such type, and
    /// IsAssignableFrom(null) is false, so values without a screen class yield no case. Excluded
    /// values are dropped too, and each one left becomes a one-element row for the theory.
    /// </summary>
    public static IEnumerable<object[]> Screens() => Enum.GetValues<PanelEnum>()
        .Where(e => typeof(PanelBase).IsAssignableFrom(typeof(PanelBase).Assembly.GetType("Panel" + e)) && !Excluded.ContainsKey(e))
        .Select(e => new object[] { e });

    /// <summary>
    /// Lists every value whose unique panel is open, in enum order. Two snapshots taken before and
    /// after a case therefore compare item by item with Assert.Equal.
    /// </summary>
    static PanelEnum[] OpenScreens() => Enum.GetValues<PanelEnum>().Where(UIManager.Instance.IsUniquePanelOpened).ToArray();
    /// <summary>The map screen's speed toggle for the speed (0 pauses the game).</summary>
    static void SetSpeed(int speed) => BootedGame.Panel<PanelMap>().GetComponentsInChildren<UnityEngine.UI.Toggle>(true)
        .First(t => t.name == (speed == 0 ? "PauseToggle" : "X" + speed + "Toggle")).isOn = true;
    // an autosave shows its panel (and hides the character list) while its writing task runs
    internal static bool NoSaveRunning() => Engine.RunUntil(() => !UIManager.Instance.IsUniquePanelOpened(PanelEnum.AutoSave), 3000, 10);

    /// <summary>
    /// One case per row from Screens, so each screen passes or fails on its own and a failure names
    /// the PanelEnum value.
    /// </summary>
    [Theory]
    [MemberData(nameof(Screens))]
    public void ScreenOpensAndCloses(PanelEnum screen)
    {
        // The school has to be confirmed before any screen opens, since many factories and
        // building screens read school, map and character data.
        NewGameSetup.EnsureSchoolConfirmed();
        // An autosave panel that is open now could close during the case, and then the before and
        // after lists of open screens would differ for a reason that has nothing to do with this
        // screen.
        Assert.True(NoSaveRunning());
        // the player pauses the game while he looks at a screen, so that no world event (a disciple's courtship,
        // the robbers) puts its own dialog up meanwhile; his speed is set back after
        int speed = TimeModel.Instance.PlayerTimeScale;
        // Uses the map's own PauseToggle, as a player would, rather than writing the time model
        // directly.
        SetSpeed(0);
        // Confirms that the toggle took effect; if the pause did not hold, a world event's dialog
        // could appear as an extra open screen.
        Assert.Equal(0, TimeModel.Instance.PlayerTimeScale);
        // When the screen was already open before the case, the finally block leaves it open. Only
        // a screen this case opened is closed or switched off.
        bool wasOpen = UIManager.Instance.IsUniquePanelOpened(screen);
        // Snapshot of the open screens. It is taken before the arguments are built, so a screen
        // that a factory opens (SmallMap for MapPopMenu, or the screens that EditorInteger and
        // Trade open through their own calls) counts as new and is closed afterwards.
        var openBefore = OpenScreens();
        // Cleared before the arguments are built, so errors raised while placing a building,
        // buying a region or running a factory count against this screen as well.
        Engine.ClearLog();
        // Chooses the arguments: a building screen gets its placed building's ID, a value in Args
        // gets what its factory returns, and any other value gets an empty array. Factories run
        // only here, so each lookup uses the game as it stands for this case. For example, Kitchen
        // places a kitchen and passes A(id), while Archive passes A(ArchiveType.Load).
        var args = BuildingScreens.Contains(screen) ? A(PlaceBuilding(screen)) : Args.TryGetValue(screen, out var make) ? make() : Array.Empty<object>();
        // Starts at null and false so the finally block can tell whether OpenUnique returned, and
        // whether the screen ever reported itself open.
        PanelBase panel = null;
        bool opened = false;
        try
        {
            // Opens the screen as its real callers do, with the prepared arguments spread over the
            // screen's open call.
            panel = UIManager.Instance.OpenUnique(screen, args);
            // Three frames give the screen's own updates and any coroutines started on open a
            // chance to run and log their errors.
            Engine.RunFrames(3);
            // The assignment sits inside the assert, so opened becomes true only when isOpen
            // holds. If the assert throws, opened stays false for the finally block.
            Assert.True(opened = panel.isOpen);
        }
        finally
        {
            // When OpenUnique threw, panel is still null, so the finally block looks up the
            // instance UIManager may already hold for this value and cleans it up.
            panel ??= UIManager.Instance.GetUniquePanel(screen);
            // A screen that was open before the case, or that UIManager never created, is left
            // alone.
            if (!wasOpen && panel != null)
            {
                // Only a panel still open is closed; closing one that has already shut itself is
                // skipped.
                if (panel.isOpen)
                    UIManager.Instance.Close(panel);
                // Deactivating the GameObject stops Unity from running the screen's updates even
                // though Close was never reached.
                if (!opened) // a screen that failed to open must not keep running into the next case
                    panel.gameObject.SetActive(false);
            }
        }
        // Only building-screen cases set Built, and TakeDownBuilding runs after the screen is
        // closed, so the screen is no longer open while its building is removed.
        if (Built != null)
            TakeDownBuilding();
        // Except keeps only screens absent from the earlier snapshot, so screens that were open
        // before the case stay open.
        foreach (var other in OpenScreens().Except(openBefore)) // a screen that hands over on closing (the mod editor back to Login)
            UIManager.Instance.Close(UIManager.Instance.GetUniquePanel(other));
        // Two frames let the closes finish before the checks below.
        Engine.RunFrames(2);
        // A save begun while the case ran must finish before the open screens are compared,
        // because its panel would otherwise show up as an extra open screen.
        Assert.True(NoSaveRunning());
        // Restores the speed read before the pause, through the same map toggle. A speed of 0
        // selects PauseToggle again, and 2 would select X2Toggle.
        SetSpeed(speed);
        // The arrays are compared element by element, so any screen left open or closed by the
        // case fails it, along with the PanelEnum value it failed on.
        Assert.Equal(openBefore, OpenScreens());
        // Only Error and Exception entries count, so warnings do not fail a case. Each entry keeps
        // its message followed by its stack trace, so the failure shows where the error was
        // raised.
        var errors = Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception).Select(e => e.message + "\n" + e.stackTrace).ToArray();
        // The failure message shows at most the first two errors, separated by dashes, while the
        // condition still fails on any error at all.
        Assert.True(errors.Length == 0, string.Join("\n---\n", errors.Take(2)));
    }
}

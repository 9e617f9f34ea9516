// To do some modification or handling 
public class Events
{
    /// <summary>
    /// Each constant is a compile-time string, and wherever these are compared it is the value, not
    /// the member name, that counts. Keys without a dotted prefix, like this one, share one flat
    /// space with the bare keys under Data, Editor, MapEntity, ModEditor and QuestMessage, so a new
    /// bare key must not repeat any of them.
    /// </summary>
    public const string OnMapEntityLeave = "OnMapEntityLeave";

    /// <summary>
    /// System event,Update processing logic every frame
    /// args[0]: float deltaTime
    /// args[1]: float unscaledDeltaTime
    /// </summary>
    public const string GameUpdate = "GameUpdate"; // 交给 Update函数处理逻辑
    /// <summary>
    /// Because these are const fields, C# copies each string into every assembly that reads it at
    /// compile time, so a changed value reaches other assemblies only after they are rebuilt.
    /// </summary>
    public const string UnloadModGameData = "UnloadModGameData";
    /// <summary>
    /// UnloadModGameData and UnloadUserData are two separate strings, so anything that must react
    /// to both has to be tied to each one.
    /// </summary>
    public const string UnloadUserData = "UnloadUserData";


    /// <summary>
    /// Distribute after selecting the role and go to the next interface
    /// </summary>
    public const string NewGameStepOne = "NewGameStepOne";
    /// <summary>
    /// A separate string from NewGameStepOne, so a listener for one step is not reached by the
    /// other.
    /// </summary>
    public const string NewGameStepTwo = "NewGameStepTwo";

    /// <summary>
    /// A bare key, distinct from Character.UpdateDispatch, which carries the Character prefix; the
    /// two are different strings.
    /// </summary>
    public const string UpdateChrDispatch = "UpdateChrDispatch"; // 将角色派遣到 据点
    /// <summary>
    /// A bare key; the Map group's PlayerMoveAnim is a separate Map-prefixed string, so the two
    /// never coincide.
    /// </summary>
    public const string OnPlayerMove = "OnPlayerMove"; // 在建筑之间通过左键或右键移动时触发的事件

    // 联盟系统
    public static class Alliance
    {
        /// <summary>
        /// Nested classes group keys by system, and most strings repeat the class name plus a dot,
        /// as in Alliance.UpdateDemand. That prefix is what keeps same-named members in different
        /// classes apart.
        /// </summary>
        public const string UpdateDemand = "Alliance.UpdateDemand";
    }

    // 战斗界面
    public static class Battle
    {
        /// <summary>
        /// Show normal floating text.
        /// </summary>
        /// <param name="arg1">ChrID</param>
        /// <param name="arg2">Text</param>
        public const string ShowNormalFloatingText = "Battle.ShowNormalFloatingText";

        /// <summary>
        /// Show floating text beside target.
        /// </summary>
        /// <param name="arg1">ChrID</param>
        /// <param name="arg2">Text</param>
        public const string ShowBesideFloatingText = "Battle.ShowBesideFloatingText";
        /// <summary>
        /// Battle.AddRecord, Building.AddRecord and Record.AddRecord are three different strings
        /// despite the shared member name, because each carries its own prefix.
        /// </summary>
        public const string AddRecord = "Battle.AddRecord"; // 添加一条文本信息
        public const string ClearRecord = "Battle.ClearRecord"; // 清除文本信息
        public const string SetOperationVisible = "Battle.SetOperationVisible";
        public const string EntityCommandMove = "Battle.EntityCommandMove";
        public const string SetCurAction = "Battle.SetCurAction";
        public const string UpdateTurn = "Battle.UpdateTurn";
        public const string ResetEntity = "Battle.ResetEntity";
        public const string ShowCommand = "Battle.ShowCommand";
        public const string HideCommand = "Battle.HideCommand";
        public const string RefreshCommand = "Battle.RefreshCommand";
        public const string SetCurEntity = "Battle.SetCurEntity";
        public const string HideCurEntity = "Battle.HideCurEntity";
        public const string SetTargetEntity = "Battle.SetTargetEntity";
        public const string HideTargetEntity = "Battle.HideTargetEntity";
        /// <summary>
        /// Battle key presses use this string key, whereas the map's key-down is the EventType
        /// member Map_ProcessKeyDown, so the two go through different key types.
        /// </summary>
        public const string ProcessKeyDown = "Battle.ProcessKeyDown";
        public const string ForceAutoBattle = "Battle.ForceAutoBattle";
        public const string AddEntity = "Battle.AddEntity";
        public const string HideBillboard = "Battle.HideBillboard";
        public const string ActiveBottomUI = "Battle.ActiveBottomUI";
        /// <summary>
        /// Every Battle value starts with the text Battle plus a dot, so a text search for that
        /// prefix finds the whole group.
        /// </summary>
        public const string OnBattleEnd = "Battle.OnBattleEnd";
    }

    // 建筑系统
    public static class Building
    {
        public const string UpdateChrList = "Building.UpdateChrList";
        public const string UpdateBuildingItem = "Building.UpdateBuildingItem"; // 更新底部列表 count
        public const string FinishBuilding = "Building.FinishBuilding"; // 建造或修改功能建筑之后的建筑刷新
        public const string AddBuilding = "Building.AddBuilding"; // 摆放建筑之后的建筑刷新
        public const string RemoveBuilding = "Building.RemoveBuilding"; // 移除建筑之后的建筑刷新
        public const string AfterAddBuilding = "Building.AfterAddBuilding"; // 将建筑类型添加到 mainCityTypeList之后更新下建筑菜单；
        /// <summary>
        /// The value starts with House and ends with OnDecorationChanged, unlike the member name
        /// and its Building class, so code that uses the literal must copy that text. Together with
        /// House.UpdateHouseInfo, these are the only two values starting with House.
        /// </summary>
        public const string OnDecorationListChanged = "House.OnDecorationChanged"; // 传入建筑 id
        public const string AddRecord = "Building.AddRecord";
        public const string RemoveFirstRecord = "Building.RemoveFirstRecord";
    }


    // 角色处理
    public static class Character
    {
        public const string UpdatePlayerChrList = "Character.UpdatePlayerChrList"; // 更新玩家列表，目前包括探索的 player team和camping的 player 列表

        public const string AddPlayerChr = "Character.AddPlayerChr"; // 添加角色
        public const string RemovePlayerChr = "Character.RemovePlayerChr";
        /// <summary>
        /// Add and Remove keys come in pairs for modifiers, injuries and poisons, with
        /// UpdateModifierStack as the only update key among them. Clinic has its own UpdateInjury
        /// and UpdatePoison under the Clinic prefix, which are different strings.
        /// </summary>
        public const string AddModifier = "Character.AddModifier"; // 添加 modifier
        public const string UpdateModifierStack = "Character.UpdateModifierStack"; // 更新 modifier
        public const string RemoveModifier = "Character.RemoveModifier"; // 移除 modifier
        public const string AddInjury = "Character.AddInjury"; // 添加伤口
        public const string RemoveInjury = "Character.RemoveInjury"; // 移除伤口
        public const string AddPoison = "Character.AddPoison"; // 添加内伤
        public const string RemovePoison = "Character.RemovePoison"; // 移除内伤

        public const string UpdateProgrees = "Character.UpdateProgrees"; // 更新角色任务进度

        public const string UpdateLocation = "Character.UpdateLocation";

        public const string UpdateDispatch = "Character.UpdateDispatch";
        public const string UpdateName = "Character.UpdateName";
        public const string UpdateBasicInfo = "Character.UpdateBasicInfo";
        public const string UpdateChrSetting = "Character.UpdateChrSetting";

        public const string OnMartialChanged = "Character.OnMartialChanged";
        public const string OnMartialSpecialChanged = "Character.OnMartialSpecialChanged";

        public const string UpdateTrainingMartial = "Character.UpdateTrainingMartial"; // 更新切磋武功

        public const string OnMartialAdded = "Character.OnMartialAdded"; // 添加武学
        public const string OnMartialRemoved = "Character.OnMartialRemoved";
        /// <summary>
        /// This value and OnKnowlegeExpChanged spell Knowlege, while OnKnowledgeRemoved spells
        /// Knowledge, so each literal must be copied exactly as it stands.
        /// </summary>
        public const string OnKnowlegeChanged = "Character.OnKnowlegeChanged";
        public const string OnKnowlegeExpChanged = "Character.OnKnowlegeExpChanged";

        public const string UpdateKnowledgeList = "Character.UpdateKnowledgeList"; // 更新所有武学

        public const string OnKnowledgeRemoved = "Character.OnKnowledgeRemoved";
        public const string OnEquipChanged = "Character.OnEquipChanged"; // 更新装备界面
        public const string AddContactRecord = "Character.AddContactRecord"; // 人物交互信息，占用时间的
        public const string RemoveFirstContactRecord = "Character.RemoveFirstContactRecord";
        public const string RelationChanged = "Character.RelationChanged"; // 亲密度
        public const string OnChrChannelChanged = "Character.OnChrChannelChanged";
        public const string OnChrAcupointChanged = "Character.OnChrAcupointChanged";
        public const string UpdateChannel = "Character.UpdateChannel";
        public const string OnChrZhenqiChanged = "Character.OnChrZhenqiChanged";
        public const string AddExperience = "Character.AddExperience";
        public const string RemoveFirstExperience = "Character.RemoveFirstExperience";
        /// <summary>
        /// OnNameChanged and UpdateName are separate strings in this class, so raising one does not
        /// stand in for the other.
        /// </summary>
        public const string OnNameChanged = "Character.OnNameChanged";
    }


    public static class ClassRoom
    {
        public const string OnUpdateWriteChrList = "ClassRoom.OnUpdateWriteChrList";
        public const string OnUpdateReadChrList = "ClassRoom.OnUpdateReadChrList"; // 更新上课和课程
        public const string OnUpdateScheduleList = "ClassRoom.OnUpdateScheduleList";

    }

    // 医馆
    public static class Clinic
    {
        public const string UpdateDoctorList = "Clinic.UpdateDoctorList";
        public const string UpdateDoctor = "Clinic.UpdateDoctor";
        public const string UpdatePatientList = "Clinic.UpdatePatientList";
        public const string UpdatePatient = "Clinic.UpdatePatient";
        public const string UpdateInjury = "Clinic.UpdateInjury";
        public const string UpdatePoison = "Clinic.UpdatePoison";
        public const string RemovePatientItem = "Clinic.RemovePatientItem";
    }

    public static class Data
    {
        /// <summary>
        /// This value has no Data prefix; it is the bare text UpdateState.
        /// </summary>
        public const string UpdateState = "UpdateState";
    }

    public static class Dialog
    {
        public const string OnSelectOption = "Dialog.OnSelectOption"; // 选择选项时触发的事件
        public const string CreateNoTooltipButton = "Dialog.CreateNoTooltipButton";
        public const string CreateButton = "Dialog.CreateButton";
    }

    public static class Editor
    {
        public static class EditFunction
        {
            /// <summary>
            /// Unlike OnConfirm beside it, this value has no EditFunction prefix and is just
            /// UpdateArgInfo.
            /// </summary>
            public const string UpdateArgInfo = "UpdateArgInfo";
            public const string OnConfirm = "EditFunction.OnConfirm";
        }

        public static class Map
        {
            /// <summary>
            /// Inside Editor, the simple name Map refers to this nested class rather than
            /// Events.Map, and its value is the bare ShowEntityList rather than a Map-prefixed
            /// string.
            /// </summary>
            public const string ShowEntityList = "ShowEntityList";
        }
    }

    public static class EditorFormation
    {
        public const string StartEditState = "EditorFormation.StartEditState";
        public const string ExchangePos = "EditorFormation.ExchangePos";
    }
    public static class EntityDetail
    {
        public const string UpdateExtraInfo = "EntityDetail.UpdateExtraInfo";
        public const string UpdateInteractions = "EntityDetail.UpdateInteractions"; // 更新交互按钮列表
        public const string UpdateFavor = "EntityDetail.UpdateFavor"; // 更新好感度
        public const string UpdateHatred = "EntityDetail.UpdateHatred";
        public const string OnInteraction = "EntityDetail.OnInteraction"; // 按下交互按钮
        public const string ShowInquiryList = "EntityDetail.ShowInquiryList";
        public const string ShowCustomList = "EntityDetail.ShowCustomList";
        public const string RefreshDesc = "EntityDetail.RefreshDesc";
    }

    public static class EscortAgency
    {
        public const string UpdateSpentTime = "EscortAgency.UpdateSpentTime";
        public const string UpdateOrderList = "EscortAgency.UpdateOrderList";
        public const string UpdateFreeManPower = "EscortAgency.UpdateFreeManPower";
        public const string UpdateTotalMoney = "EscortAgency.UpdateTotalMoneyr";
    }
    /// <summary>
    /// Unlike the string keys, these are enum members numbered implicitly from 0 in declaration
    /// order, from PopupMenu_SetItem = 0 to Map_ProcessKeyDown = 19. Inserting or reordering
    /// members changes the numbers of every member after the change, which matters wherever a value
    /// is stored or compared as an int.
    /// </summary>
    public enum EventType
    {
        PopupMenu_SetItem, // 设置弹出菜单的选项

        PenaltyRoom_RemoveChrItem, // 移除Panel中单个的监狱角色
        PenaltyRoom_AddChrItem, // 添加Panel中单个的监狱角色

        // new
        Battle_AddFloatingValue, /// 战斗界面 添加数值增减的跳动
        Battle_UpdateHotkey, /// 战斗界面快捷键更新
        PutInItem_UpdateList, /// 放入道具 更新列表

        PointChanged, // 联盟积分更新
        AllianceFavorChanged, // 联盟好感度更新
        ItemNameChanged, // 物品名称更新
        ItemCustomValuesChanged,
        UpdateFxPreview, // 特效预览
        TerrainEffectEditor_UpdatePreview, // 特效编辑器预览
        TravelPrepare_UpdateBackpack, // update when select item to add or remove;
        TravelPrepare_UpdateDefaultItems, // update when select default items;
        Loading_EnableModProgressUpdate, // 向 loading 场景发送启用 mod 进度更新的请求
        Loading_UpdateModName, // 更新 mod 名称
        RandomQuest_UpdateItemPlaceEntityDropdown,
        RandomQuest_UpdateStageEntityDropdown,
        RandomQuest_UpdateGroupDropdown,
        /// <summary>
        /// The last member, numbered 19; adding members after it is the only way to extend the enum
        /// without shifting any existing number.
        /// </summary>
        Map_ProcessKeyDown
    }

    public static class Farm
    {
        /// <summary>
        /// Farm and WineWorkshop share most member names, such as UpdateField, AddChr and
        /// UpdateChrList, but the prefixes keep all of their strings distinct.
        /// </summary>
        public const string UpdateField = "Farm.UpdateField";
        public const string UpdateStatus = "Farm.UpdateStatus";
        public const string AddChr = "Farm.AddChr";
        public const string UpdateChrList = "Farm.UpdateChrList";
        public const string UpdateChrItem = "Farm.UpdateChrItem";
        public const string RemoveChrItem = "Farm.RemoveChrItem";
        public const string UpdateFieldList = "Farm.UpdateFieldList";
    }

    public static class Forest
    {
        /// <summary>
        /// Forest and Stope both have an UpdateWorkerInfo member; the Forest and Stope prefixes
        /// make these two different strings.
        /// </summary>
        public const string UpdateWorkerInfo = "Forest.UpdateWorkerInfo";
        public const string AddWorkerInfo = "Forest.AddWorkerInfo";
        public const string RemoveWorkerInfo = "Forest.RemoveWorkerInfo";
        public const string UpdateAreaList = "Forest.UpdateAreaList";
    }

    public static class House
    {
        /// <summary>
        /// This value and Building.OnDecorationListChanged are the only two that start with House.
        /// </summary>
        public const string UpdateHouseInfo = "House.UpdateHouseInfo";
    }

    public static class InteractionProgress
    {
        public const string UpdateText = "InteractionProgress.UpdateText";
    }
    public static class Inventory
    {
        // 玩家道具栏或储藏室发生变化
        public const string OnVaultChanged = "Inventory.OnInventoryChanged"; // ContainerType 作为参数
        /// <summary>
        /// OnVaultChanged above holds Inventory.OnInventoryChanged, which differs from its member
        /// name, while this one's value matches its name.
        /// </summary>
        public const string OnBackpackChanged = "Inventory.OnBackpackChanged"; // ContainerType 作为参数
        public const string UpdateLockState = "Inventory.UpdateLockState"; // 更新道具栏上锁状态
    }

    public static class Kitchen
    {
        public const string UpdateChef = "Kitchen.UpdateChef";
        /// <summary>
        /// The value is Kitchen.UpdateProducingSlider, so it cannot be rebuilt from the member name
        /// UpdateCookingItem.
        /// </summary>
        public const string UpdateCookingItem = "Kitchen.UpdateProducingSlider"; // 更新炒菜进度条
        public const string UpdateProducingIndex = "Kitchen.UpdateProducingIndex"; // 更新正在用的炉灶
        public const string UpdateChrItem = "Kitchen.UpdateChrItem"; // 更新备选角色列表
        public const string UpdateWorkQueue = "Kitchen.UpdateWorkQueue"; // 更新工作队列
        public const string UpdateFailedCount = "Kitchen.UpdateFailedCount"; // 更新失败计数
        public const string AddChrItem = "Kitchen.AddChrItem"; // 添加备选角色列表的某个条目
        public const string RemoveChrItem = "Kitchen.RemoveChrItem "; // 移除一个角色条目
    }

    /// <summary>
    /// 主界面
    /// </summary>
    public static class Main
    {
        public const string UpdateResources = "Main.UpdateResources"; // 更新所有资源UI
        public const string UpdateTime = "Main.UpdateTime"; // update time text
        public const string UpdateDate = "Main.UpdateDate"; // update main ui date text
        /// <summary>
        /// UpdateResources and UpdateResource differ only by a trailing letter, so a one-character
        /// slip in a literal lands on the other key.
        /// </summary>
        public const string UpdateResource = "Main.UpdateResource"; // 特定id的物品更新ui

        public const string UpdateWeather = "Main.UpdateWeather";

        // UI Btn
        public const string TimePauseKeyDown = "Main.TimePauseKeyDown";
        /// <summary>
        /// Each of these key-down members has its own string, separate from TimePauseKeyDown, so
        /// none of them covers another.
        /// </summary>
        public const string X1KeyDown = "Main.X1KeyDown";
        public const string X2KeyDown = "Main.X2KeyDown";
        public const string X6KeyDown = "Main.X6KeyDown";
        // Bulid select
        public const string OpenBuildSelect = "Main.OpenBuildSelect";

        /// <summary>
        /// 建筑内相关Event
        /// </summary>
        public const string OpenBuildingUI = "Main.OpenBuildingUI"; // 查看已建成的建筑
        public const string OpenMainCityUI = "Main.OpenMainCityUI"; // 打开主城界面
        public const string CloseOpenedBuildingUI = "Main.CloseOpenedBuildingUI"; // 关闭相关界面
    }

    /// <summary>
    /// 主城
    /// </summary>
    public static class MainCity
    {
        public const string UpdateSelected = "MainCity.UpdateSelected";
        public const string SwitchToPanelMap = "MainCity.SwitchToPanelMap";
        public const string InitBuildings = "MainCity.InitBuildings"; // 初始化建筑状态

        public static class UnitArriveAction
        {
            /// <summary>
            /// Strings in the nested classes repeat the full path, so
            /// MainCity.UnitArriveAction.Enter and MainCity.UnitOperation.Enter stay distinct
            /// although both members are named Enter.
            /// </summary>
            public const string Enter = "MainCity.UnitArriveAction.Enter";
            public const string Build = "MainCity.UnitArriveAction.Build";
            public const string Remove = "MainCity.UnitArriveAction.Remove";
        }

        public static class UnitOperation
        {
            public const string Cancel = "MainCity.UnitOperation.Cancel";
            public const string Detail = "MainCity.UnitOperation.Detail";
            public const string Approach = "MainCity.UnitOperation.Approach";
            public const string Enter = "MainCity.UnitOperation.Enter";
            public const string Build = "MainCity.UnitOperation.Build"; // 建造
        }
    }

    public static class MainHall
    {
        public const string UpdateEnrollList = "MainHall.UpdateEnrollList";
        public const string UpdateCurResearch = "MainHall.UpdateCurResearch";
        public const string UpdateResearchChrList = "MainHall.UpdateResearchChrList";
        public const string SwitchToEnrollRoot = "MainHall.SwitchToEnrollRoot"; // 切换到报名界面
    }

    public static class Map
    {
        /// <summary>
        /// Outside Editor, the simple name Map inside Events resolves to this class; Editor.Map is
        /// a separate class whose value is unprefixed.
        /// </summary>
        public const string UpdateMapOnMove = "Map.UpdateMapOnMove"; // 更新地图绘制
        
        public const string ShowEntity = "Map.ShowEntity"; // 显示使用描述
        public const string UpdateEntityList = "Map.UpdateEntityList"; // 显示可交互实体列表
        
        public const string PlayerMoveAnim = "Map.PlayerMoveAnim";
        public const string RefreshEntityItem = "Map.RefreshEntityItem"; // 更新可交互实体列表的条目
        
        public const string UpdateExit = "Map.UpdateExit"; // 更新出口按钮
        public const string SwitchStealthGameBtn = "Map.SwitchStealthGameBtn";
        public const string SwitchToMainCity = "Map.SwitchToMainCity"; // 切换到主城界面
        public const string ShowMap = "Map.ShowMap"; // 进入地图显示地图按钮
        public const string UpdateCurrentRegions = "Map.UpdateCurrentRegions";//更新小地图地区信息
        public const string UpdateCenterRegion = "Map.UpdateCenterRegion";//更新当前所在地区信息（联动位置选择指针）
    }

    /// <summary>
    /// 事件每个 参数一致，但是侦听器的返回值不一样，内部处理逻辑也不一样
    /// </summary>
    public static class MapEntity
    {
        /// <summary>
        /// Both values are bare strings with no MapEntity prefix, sharing the flat space of
        /// OnMapEntityLeave at the top of Events.
        /// </summary>
        public const string MapEntityMove = "MapEntityMove";
        public const string MapEntityMapChanged = "MapEntityMapChanged";
    }

    public static class MapOverview
    {
        public const string UpdateOnMoveComplete = "MapOverview.UpdateOnMoveComplete"; // 不需要传参数
        public const string UpdateRegionUI = "MapOverview.UpdateRegionUI";
        public const string UpdateCurrentPos = "MapOverview.UpdateCurrentPos";
        public const string Refresh = "MapOverview.Refresh";

        /// <summary>
        /// OnRegionClicked exists here and under SmallMap; the MapOverview and SmallMap prefixes
        /// make them two separate strings.
        /// </summary>
        public const string OnRegionClicked = "MapOverview.OnRegionClicked";
        public const string OnRegionRightClicked = "MapOverview.OnRegionRightClicked";

    }

    public static class Message
    {
        /// <summary>
        /// Message.ShowMessage is apart from the QuestMessage values, which carry no prefix at all.
        /// </summary>
        public const string ShowMessage = "Message.ShowMessage";
    }

    public static class Mod
    {
        public const string OnUGCUpdate = "Mod.OnUGCUpdate"; // 更新Mod界面
        public const string UpdateModList = "Mod.UpdateModList"; // 有变化的时候会触发
    }

    public static class ModEditor
    {
        /// <summary>
        /// ModEditor values are bare strings, separate from the Mod-prefixed values above, but they
        /// share the flat space of unprefixed keys.
        /// </summary>
        public const string UpdateLocalMods = "UpdateLocalMods";
        // 更新当前打开的mod
        public const string UpdateCurMod = "UpdateCurMod";
        public const string UpdateModItem = "UpdateModItem";
    }

    public static class Obstacle
    {
        public const string FinishClear = "Obstacle.FinishClear"; // 完成清理会触发的事件
        public const string UpdateChrList = "Obstacle.UpdateChrList"; // 空地清理界面更新了可选角色
        public const string UpdateObstacle = "Obstacle.UpdateObstacle"; // 空地清理界面更新了障碍物信息
    }

    public static class Produce
    {
        public const string UpdateProductList = "Produce.UpdateProductList"; // 更新制造列表条目的材料充足信息
        public const string UpdateProductItem = "Produce.UpdateProductItem"; // 更新制造列表的条目
        public const string UpdateProducingList = "Produce.UpdateProducingList"; // 更新制造榜的信息
    }

    public static class QuestMessage
    {
        /// <summary>
        /// AddCommonMessage and AddCommonMessageWithName are distinct strings even though one is
        /// the start of the other.
        /// </summary>
        public const string AddCommonMessage = "AddCommonMessage";
        public const string AddCommonMessageWithName = "AddCommonMessageWithName";
        public const string AddMessageData = "AddMessageData";
        public const string CacheMessage = "CacheMessage";
    }

    public static class Quietroom
    {
        public const string UpdateQuietroom = "Quietroom.UpdateQuietroom";
    }

    public static class Record
    {
        public const string AddRecord = "Record.AddRecord";
        public const string ClearRecord = "Record.ClearRecord";

        public const string AddFloatText = "Record.AddFloatText";
        public const string ShowMask = "Record.ShowMask"; // 显示蒙版
    }

    public static class SaveArchive
    {
        public const string UpdateArchiveUI = "SaveArchive.UpdateArchiveUI";
    }

    public static class School
    {
        /// <summary>
        /// School, SchoolShop and SchoolTheatre are three prefixes; UpdateGoodsList exists under
        /// both SchoolShop and SchoolTheatre as two distinct strings.
        /// </summary>
        public const string UpdatePrestige = "School.UpdatePrestige";
        public const string UpdateMoral = "School.UpdateMoral";
    }

    public static class SchoolShop
    {
        public const string UpdateGoodsList = "SchoolShop.UpdateGoodsList";
        public const string UpdateIncome = "SchoolShop.UpdateIncome";
    }

    public static class SchoolTheatre
    {
        public const string UpdateInfo = "SchoolTheatre.UpdateInfo"; // 最下面信息栏
        public const string UpdateGoodsList = "SchoolTheatre.UpdateGoodsList"; // 中间每一行角色
    }

    public static class SelectStolenItem
    {
        public const string RefreshItemList = "SelectStolenItem.RefreshItemList";
    }

    /// <summary>
    /// 该类用于处理小地图触发的事件
    /// </summary>
    public static class SmallMap
    {
        public const string UpdateAfterMoveBuilding = "SmallMap.UpdateAfterMoveBuilding";
        public const string UpdateMark = "SmallMap.UpdateMark";
        public const string OnRegionClicked = "SmallMap.OnRegionClicked";
    }

    public static class Smithy
    {
        public const string DisplayMessage = "Smithy.DisplayMessage";
        public const string DisplayHyperLinkMessage = "Smithy.DisplayHyperLinkMessage";
        public const string Reset = "Smithy.Reset";
        public const string StartQuickForge = "Smithy.StartQuickForge";
        public const string ShowEditRoot = "Smithy.ShowEditRoot";
        public const string UpdatePart = "Smithy.UpdatePart";
        public const string UpdateStamina = "Smithy.UpdateStamina";
        public const string UpdateTemperature = "Smithy.UpdateTemperature";
        public const string UpdateCriticalLabel = "Smithy.UpdateCriticalLabel";
    }

    public static class Stable
    {
        public const string UpdateStableInfo = "Stable.UpdateStableInfo";
        public const string UpdateStableList = "Stable.UpdateStableList";
        public const string UpdateWorker = "Stable.UpdateWorker";
        public const string AddWorker = "Stable.AddWorker";
        public const string RemoveWorker = "Stable.RemoveWorker";
    }

    public static class Stope
    {
        public const string UpdateWorkerInfo = "Stope.UpdateWorkerInfo";
        public const string InitWorkerItem = "Stope.InitWorkerItem";
        public const string RemoveWorkerItem = "Stope.RemoveWorkerItem";
        public const string UpdateReserve = "Stope.UpdateReserve";
        public const string UpdateAreaItem = "Stope.UpdateAreaItem";
        public const string UpdateDiscoveredOreInfo = "Stope.UpdateDiscoveredOreInfo";
    }

    public static class Tech
    {
        public const string AddResearch = "Tech.AddResearch";
        public const string OnResearchFinish = "Tech.OnResearchFinish";
        public const string UpdateAllResearch = "Tech.UpdateAllResearch";
        public const string UpdateResearch = "Tech.UpdateResearch"; // 进度条更新
    }

    /// <summary>
    /// 时间系统
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// 每15秒会更新Quarter信息
        /// </summary>
        public const string UpdateQuarter = "Time.UpdateQuarter";

        /// <summary>
        /// 游戏逻辑结束后触发该时间 一旦触发表示一个回合结束
        /// </summary>
        public const string LateUpdateQuarter = "Time.LateUpdateQuarter";

        /// <summary>
        /// 游戏逻辑结束后 OnDayChanged 这个事件触发之前触发该事件
        /// </summary>
        public const string LateGameUpdate = "Time.LateGameUpdate";

        /// <summary>
        /// OnDayChanged后触发该事件
        /// </summary>
        public const string LateUpdate = "Time.LateUpdate";

        /// <summary>
        /// 一天变换一次 FrameUnitSystem 的Update中调用
        /// </summary>
        public const string OnDayChanged = "Time.OnDayChanged";
        /// <summary>
        /// Within the Events class, the simple name Time binds to this nested class, so code inside
        /// Events that means UnityEngine.Time has to qualify it.
        /// </summary>
        public const string OnSeasonChanged = "Time.OnSeasonChanged";

    }

    public static class Tips
    {
        public const string AddTip = "Tips.AddTip";
        public const string UpdateTip = "Tips.UpdateTip"; // 更新Tips信息
        public const string RemoveTip = "Tips.RemoveTip";
        public const string SetSubItem = "Tips.SetSubItem";
        public const string ClearSpareSubItem = "Tips.ClearSpareSubItem";
    }

    public static class TraceLog
    {
        public const string UpdateQuestTrace = "TraceLog.UpdateQuestTrace";
        public const string UpdateTracking = "TraceLog.UpdateTracking"; // 更新追踪
        public const string UpdateCountdown = "TraceLog.UpdateCountdown"; // 更新倒计时
        //随机任务委托更新
        public const string UpdateRandomQuestTrace = "TraceLog.UpdateRandomQuest";
        //悬赏任务委托更新
        public const string UpdateBountyTrace = "TraceLog.UpdateBountyTrace";
        //节日委托更新
        public const string UpdateFestivalTrace = "TraceLog.UpdateFestivalTrace";
    }

    public static class TrainingRoom
    {
        public const string InitChrItem = "TrainingRoom.InitChrItem";
        public const string UpdateChrItem = "TrainingRoom.UpdateChrItem";
        public const string RemoveChrItem = "TrainingRoom.RemoveChrItem";
    }

    public static class WineWorkshop
    {
        /// <summary>
        /// These seven members repeat Farm's names, except that UpdateFieldStatus takes the place
        /// of UpdateStatus; the WineWorkshop prefix keeps all seven strings apart from Farm's.
        /// </summary>
        public const string UpdateField = "WineWorkshop.UpdateField";
        public const string UpdateFieldStatus = "WineWorkshop.UpdateFieldStatus";
        public const string AddChr = "WineWorkshop.AddChr";
        public const string UpdateChrList = "WineWorkshop.UpdateChrList";
        public const string UpdateChrItem = "WineWorkshop.UpdateChrItem";
        public const string RemoveChrItem = "WineWorkshop.RemoveChrItem";
        public const string UpdateFieldList = "WineWorkshop.UpdateFieldList";
    }

    public static class Weiqi
    {
        /// <summary>
        /// Each value repeats the Weiqi prefix, so these stay apart from any bare DoMove or
        /// DoCapture string.
        /// </summary>
        public const string DoMove = "Weiqi.DoMove";
        public const string DoCapture = "Weiqi.DoCapture";
    }
}

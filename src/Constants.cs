/// <summary>
/// Shared constants. Event holds event keys named GroupEvent; each carries the same string as
/// Events.Group.Event, so listeners of either name hear the other's broadcasts.
/// </summary>
public static class Constants
{
    public static class Event
    {
        public const string GameUpdate = Events.GameUpdate;
        public const string NewGameStepTwo = Events.NewGameStepTwo;
        public const string BuildingAdd = Events.Building.AddBuilding;
        public const string BuildingAddRecord = Events.Building.AddRecord;
        public const string BuildingFinish = Events.Building.FinishBuilding;
        public const string BuildingRemove = Events.Building.RemoveBuilding;
        public const string BuildingRemoveFirstRecord = Events.Building.RemoveFirstRecord;
        public const string BuildingUpdateBuildingItem = Events.Building.UpdateBuildingItem;
        public const string BuildingUpdateChrList = Events.Building.UpdateChrList;
        public const string HouseOnDecorationChanged = Events.Building.OnDecorationListChanged;
        public const string HouseUpdateHouseInfo = Events.House.UpdateHouseInfo;
        public const string MainOpenBuildingUI = Events.Main.OpenBuildingUI;
        public const string MapUpdateCurrentRegions = Events.Map.UpdateCurrentRegions;
        public const string SmallMapUpdateAfterMoveBuilding = Events.SmallMap.UpdateAfterMoveBuilding;
    }
}

/// <summary>
/// Declares building bookkeeping keyed by integer building and character IDs: adding and destroying
/// buildings, per-building character counts, dispatch names, and removing a character's schedule.
/// </summary>
public interface IBuildingModel
{
    void AddBuilding(int buildingID);
    void OnBuildingDestroyed(int buildingID);
    void UnScheduleChr(int chrID);
    int GetChrCount(int buildingID);
    string GetDispatchName(int buildingID, int chrID);
    void OnDiscipleQuitSchool(int chrID);
}

/*
 * Building model for the main hall that keeps no state of its own. It registers itself with
 * BuildingModel and forwards character scheduling, counts and dispatch names to TechnologyModel.
 * Its save and load hooks do nothing.
 */
using System.Collections.Generic;

/// <summary>
/// 祖师堂
/// </summary>
public class MainHallModel : ModelBase<MainHallModel>, IBuildingModel, IModel
{
    void IModel.InitModel(ILogService logService)
    {
        mName = "MainHall";
        BuildingModel.Instance.AddModel(7, Instance);
    }
    void IModel.LoadGameData() { }
    void IModel.LoadInfo() { }
    void IModel.AfterLoadGameData() { }
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList) { }
    void IModel.AfterLoadUserData() { }
    void IModel.UnloadUserData() { }

    void IBuildingModel.AddBuilding(int buildingID)
    {

    }
    void IBuildingModel.OnBuildingDestroyed(int buildingID)
    {

    }
    public void UnScheduleChr(int chrID)
    {
        TechnologyModel.Instance.UnScheduleChr(chrID);
    }

    /// <summary>
    /// Ignores buildingID and reports the research character count, so every main hall building
    /// returns the same number.
    /// </summary>
    int IBuildingModel.GetChrCount(int buildingID)
    {
        return TechnologyModel.Instance.GetResearchChrCount();
    }
    string IBuildingModel.GetDispatchName(int buildingID, int chrID)
    {
        return TechnologyModel.Instance.GetDispatchName(buildingID, chrID);
    }
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        TechnologyModel.Instance.UnScheduleChr(chrID);
    }

    void IModel.SaveMod(ulong modID)
    {
    }
    /// <summary>
    /// Returns 0, matching SaveMod, which writes nothing for this model.
    /// </summary>
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }
    void IModel.SaveGame(string path)
    {
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}

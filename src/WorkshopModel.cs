/*
 * Registers a model for the general Workshop building type that keeps no state of its own. All its
 * building operations (unscheduling, disciples leaving, adding buildings, worker counts and
 * dispatch names) are forwarded to ProduceModel, which owns the workshop's production data. Its
 * data, save and mod hooks are empty, and GetModFileCount reports 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkshopModel : ModelBase<WorkshopModel>, IBuildingModel, IModel
{
    private ILogService mLogService = null;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Workshop";
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.Workshop, SingletonMonoBehaviour<WorkshopModel>.Instance);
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

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
    }

    void IModel.SaveGame(string path)
    {
    }

    public void UnScheduleChr(int chrID)
    {
        // Passes the building type so ProduceModel knows which kind of building to unschedule
        // from.
        SingletonMonoBehaviour<ProduceModel>.Instance.UnScheduleChr(BuildingType.Workshop, chrID);
    }

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        SingletonMonoBehaviour<ProduceModel>.Instance.OnDiscipleQuitSchool(chrID);
    }

    void IBuildingModel.AddBuilding(int buildingID)
    {
        // ProduceModel creates the production data for the new building.
        SingletonMonoBehaviour<ProduceModel>.Instance.AddBuilding(buildingID);
    }

    /// <summary>
    /// No cleanup happens here when the building is destroyed.
    /// </summary>
    public void OnBuildingDestroyed(int buildingID)
    {
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        // The worker count comes entirely from ProduceModel's records for this building.
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetChrCount(buildingID);
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetDispatchName(buildingID, chrID);
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}

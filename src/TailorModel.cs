/*
 * Registers this tailor-room model with BuildingModel at init and forwards tailor-room work to the
 * shared ProduceModel singleton: scheduling, departing disciples, added buildings, worker counts
 * and dispatch names. Tailoring therefore keeps no state of its own, and every save, load and mod
 * hook here is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Custom.Distribution;

public class TailorModel : ModelBase<TailorModel>, IBuildingModel, IModel
{
    private ILogService mLogService = null;

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "Tailor";
        // The registered object is the TailorModel singleton Instance rather than this, keyed by
        // the integer value of BuildingType.TailorRoom.
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.TailorRoom, SingletonMonoBehaviour<TailorModel>.Instance);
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
    void IModel.LoadUserData(string index, List<ulong> srcModList, List<ulong> newModList)
    {
    }
    void IModel.UnloadUserData()
    {
    }
    void IModel.AfterLoadUserData()
    {
    }
    void IModel.SaveGame(string path)
    {
    }

    public void UnScheduleChr(int chrID)
    {
        // Passes TailorRoom as the building type so ProduceModel can tell this unscheduling apart
        // from that of other producing buildings.
        SingletonMonoBehaviour<ProduceModel>.Instance.UnScheduleChr(BuildingType.TailorRoom, chrID);
    }
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        SingletonMonoBehaviour<ProduceModel>.Instance.OnDiscipleQuitSchool(chrID);
    }
    void IBuildingModel.AddBuilding(int buildingID)
    {
        SingletonMonoBehaviour<ProduceModel>.Instance.AddBuilding(buildingID);
    }
    public void OnBuildingDestroyed(int buildingID)
    {
    }
    int IBuildingModel.GetChrCount(int buildingID)
    {
        // ProduceModel's count comes back unchanged, with no tailor-specific adjustment.
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetChrCount(buildingID);
    }
    public string GetDispatchName(int buildingID, int chrID)
    {
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetDispatchName(buildingID, chrID);
    }

    void IModel.SaveMod(UInt64 modID)
    {
    }
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        int num = 0;
        // Always reports zero, so the tailor model contributes no mod files.
        return num;
    }
    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }
}

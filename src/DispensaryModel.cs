/*
 * Building model for the dispensary that forwards scheduling, quit, building-add, character-count
 * and dispatch-name calls to ProduceModel, passing BuildingType.Dispensary where a type is needed.
 * InitModel stores the log service, sets the model name and registers this instance with
 * BuildingModel under the Dispensary type key, so lookups of that type reach this model only after
 * InitModel has run. Building destruction and the load, save and mod hooks do nothing here, and
 * GetModFileCount reports zero files.
 */
using System.Collections.Generic;
using Custom.Distribution;

public class DispensaryModel : ModelBase<DispensaryModel>, IBuildingModel, IModel
{
    private ILogService mLogService;

    public void UnScheduleChr(int chrID)
    {
        // The building type is passed along with the character ID so ProduceModel unschedules the
        // character from dispensary work only.
        SingletonMonoBehaviour<ProduceModel>.Instance.UnScheduleChr(BuildingType.Dispensary, chrID);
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
    { }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetChrCount(buildingID);
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetDispatchName(buildingID, chrID);
    }

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Dispensary";

        // The integer value of BuildingType.Dispensary is the registration key.
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.Dispensary, SingletonMonoBehaviour<DispensaryModel>.Instance);
    }

    void IModel.LoadGameData() { }

    void IModel.LoadInfo() { }

    void IModel.AfterLoadGameData() { }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList) { }

    void IModel.AfterLoadUserData() { }

    void IModel.UnloadUserData() { }

    void IModel.SaveGame(string path) { }

    void IModel.SaveMod(ulong modID) { }

    /// <summary>
    /// default for int is 0, so this model reports no mod files.
    /// </summary>
    int IModel.GetModFileCount(ModInfo modInfo) => default;

    void IModel.LoadModGameData(ModInfo modInfo) { }
}

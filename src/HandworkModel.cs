/*
 * Plugs the handwork room into the building system. It registers as that building type's model and
 * forwards dispatch, staffing and disciple events to ProduceModel with the handwork room type or
 * building ID. Its load, save and mod steps do nothing.
 */
using Custom;
using Custom.Distribution;
using System.Collections.Generic;
using UnityEngine;

public class HandworkModel : ModelBase<HandworkModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;

        this.mName = "Handwork";

        // Registers this model for the HandworkRoom building type so BuildingModel can route that
        // type's building calls here.
        BuildingModel.Instance.AddModel((int)BuildingType.HandworkRoom, Instance);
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

    void IModel.UnloadUserData()
    {
    }

    void IModel.AfterLoadUserData()
    {

    }

    /// <summary>
    /// 保存游戏
    /// </summary>
    void IModel.SaveGame(string path)
    {
    }
    #region 人物安排


    public void UnScheduleChr(int chrID)
    {
        // Passes the HandworkRoom type so ProduceModel unschedules the character from this kind of
        // building.
        ProduceModel.Instance.UnScheduleChr(BuildingType.HandworkRoom, chrID);
    }
    #endregion

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        ProduceModel.Instance.OnDiscipleQuitSchool(chrID);
    }

    void IBuildingModel.AddBuilding(int buildingID)
    {
        ProduceModel.Instance.AddBuilding(buildingID);
    }

    /// <summary>
    /// Destroying a handwork room needs no extra handling here.
    /// </summary>
    public void OnBuildingDestroyed(int buildingID)
    {
        
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        // Staff counts live in ProduceModel's per-building data, not in this model.
        return ProduceModel.Instance.GetChrCount(buildingID);
    }

    public string GetDispatchName(int buildingID,int chrID)
    {
        return ProduceModel.Instance.GetDispatchName(buildingID, chrID);
    }
    #region Mod相关

    /// <summary>
    /// 保存模组信息
    /// </summary>
    /// <param name="modID"></param>
    void IModel.SaveMod(ulong modID)
    {

    }

    /// <summary>
    /// 获取mod中的文件数
    /// </summary>
    /// <param name="modInfo"></param>
    /// <returns></returns>
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {

    }
    #endregion
}

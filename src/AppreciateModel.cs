/*
 * Model that loads the Appreciate game data and opens its panel. InitModel must run before
 * LoadGameData, because the failure path logs through the stored log service and uses the name set
 * there. Every other user-data, save and mod hook does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class AppreciateModel : ModelBase<AppreciateModel>, IModel
{
	private ILogService mLogService;
	public AppreciateGameData mGameData;

    public void InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Appreciate";
    }

    void IModel.LoadGameData()
    {
	    // On failure it only logs an error, so later readers of mGameData must handle a missing
	    // load.
	    if (!GlobalManager.Instance.TryGetGameData<AppreciateGameData>(GameDataType.Appreciate, out mGameData))
	    {
		    mLogService.LogError(mName + "Model 游戏数据加载失败");
		    return;
	    }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    public void LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
    }

    public void AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
    }

    public void OpenAppreciate()
    {
	    // OpenUnique is used so the panel is opened as a unique instance.
	    UIManager.Instance.OpenUnique(PanelEnum.Appreciate);
    }

	void IModel.SaveMod(ulong modID)
	{
	}

     void IModel.SaveGame(string path)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        // The model reports no mod files of its own.
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}

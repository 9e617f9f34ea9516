/*
 * Owns the Weiqi data: game data (the next kifu ID, map-entity-to-kifu links, and win and fail
 * text ID lists), user data recording which kifus are finished, a per-ID cache of kifus, and one
 * active WeiqiGameState. The IModel hooks set mName, which keys the game and user data loads and
 * saves, and then load both. Other methods edit these in memory and write them only through
 * SaveInfo, SaveKifu and SaveGame. StartGame or StartGameFromKifu creates a fresh WeiqiGameState,
 * and DoMove forwards to it, so one of them must run before DoMove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Board maps the x*100+y code, as a decimal string, to -1 or 1. Ko is -1 for none, and
/// CurrentPlayer -1 means black, as read by WeiqiGameState.Init(kifu).
/// </summary>
[Serializable]
public class WeiqiKifuData
{
    public int ID;
    public int Size;
    public double Komi;
    public int Ko;
    public Dictionary<string, int> Board;
    public int CurrentPlayer;
    public List<int> Answer;
}

[Serializable]
public class WeiqiUserData
{
    public Dictionary<string, bool> KifuFinishMap;
}

/// <summary>
/// 游戏数据
/// </summary>
[Serializable]
public class WeiqiGameData
{
    // 下一个 kifu 的 ID
    public int NextKifuID;

    // MapEntityKifuMap
    public Dictionary<string, int> MapEntityKifuMap;

    // FailedTextIDList
    public List<int> FailedTextIDList;

    // WinTextIDList
    public List<int> WinTextIDList;
}

[CreateModel("Weiqi_Model", DataDirType.UserData)]
public class WeiqiModel : ModelBase<WeiqiModel>, IModel
{
    //围棋kifu配置
    private const string KifuPath = "Weiqi/WeiqiKifu";

    private ILogService mLogService;

    public WeiqiUserData mUserData;
    public WeiqiGameData mGameData;

    private WeiqiGameState mGameState;

    /// <summary>
    /// Kifus are cached by ID on their first successful load; failed loads are not cached and are
    /// retried on the next call.
    /// </summary>
    public Dictionary<int, WeiqiKifuData> mKifuMap = new Dictionary<int, WeiqiKifuData>();

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Weiqi";
    }

    /// <summary>
    /// Game data is loaded by mName, so InitModel must run first. On failure mGameData stays null
    /// and the failure is only logged.
    /// </summary>
    void IModel.LoadGameData()
    {
        mGameData = DataManager.Instance.Load<WeiqiGameData>(mName, DataType.Game);
        if (mGameData == null)
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// After this call mUserData is never null, because a null path or a failed load gives a fresh
    /// empty finish map.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<WeiqiUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new WeiqiUserData()
                {
                    KifuFinishMap = new Dictionary<string, bool>(),
                };
            }
        }
        else
        {
            mUserData = new WeiqiUserData()
            {
                KifuFinishMap = new Dictionary<string, bool>(),
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    public void SaveInfo()
    {
        DataManager.Instance.Save(mName, mGameData, DataType.Game);
    }

    public WeiqiKifuData GetKifu(int kifuID)
    {
        WeiqiKifuData kifu;
        if (!mKifuMap.TryGetValue(kifuID, out kifu))
        {
            // For example, ID 7 loads from "Weiqi/WeiqiKifu7".
            var path = $"{KifuPath}{kifuID}";
            kifu = DataManager.Instance.Load<WeiqiKifuData>(path, DataType.Game);
            if (kifu != null)
            {
                mKifuMap.Add(kifuID, kifu);
            }
        }

        return kifu;
    }

    public void SaveKifu(WeiqiKifuData kifuData)
    {
        var path = $"{KifuPath}{kifuData.ID}";
        DataManager.Instance.Save(path, kifuData, DataType.Game);
    }

    public void StartGame(int size, float komi = 7.5f)
    {
        mGameState = new WeiqiGameState();
        mGameState.Init(size, komi);
    }

    public void StartGameFromKifu(int kifuID)
    {
        mGameState = new WeiqiGameState();
        WeiqiKifuData kifu = GetKifu(kifuID);
        mGameState.Init(kifu);
    }

    public void DoMove(int position, int color = 0)
    {
        mGameState.DoMove(position, color);
    }

    public List<WeiqiKifuData> GetAllKifuList()
    {
        var ret = new List<WeiqiKifuData>();
        // IDs are assigned from 0 up to NextKifuID-1, so this walks every assigned ID and skips
        // any that fail to load.
        for (var i = 0; i < mGameData.NextKifuID; i++)
        {
            var kifu = GetKifu(i);
            if (kifu != null)
            {
                ret.Add(kifu);
            }
        }

        return ret;
    }

    public WeiqiKifuData AddKifu()
    {
        var kifu = new WeiqiKifuData();
        // Post-increment gives the new kifu the current counter and moves the counter on; SaveInfo
        // below persists the new counter value.
        kifu.ID = mGameData.NextKifuID++;
        kifu.Size = 19;
        kifu.Komi = 7.5;
        kifu.Ko = -1;
        kifu.Board = new Dictionary<string, int>();
        // These defaults mirror WeiqiGameState.Init: a 19x19 board, 7.5 komi, no ko and black (-1)
        // to move.
        kifu.CurrentPlayer = -1;
        kifu.Answer = new List<int>();
        SaveKifu(kifu);
        SaveInfo();
        return kifu;
    }

    /// <summary>
    /// This must match WeiqiGameState's encoding, because kifu Board keys are these codes as
    /// strings.
    /// </summary>
    public int GetPosByXY(int x, int y)
    {
        return x * 100 + y;
    }

    public int GetPosX(int position)
    {
        return position / 100;
    }

    public int GetPosY(int position)
    {
        return position % 100;
    }

    public Dictionary<string, int> GetMapEntityKifuMap()
    {
        return mGameData.MapEntityKifuMap;
    }
    
    public int GetMapEntityKifu(string mapEntityID)
    {
        int kifuID;
        // -1 is returned both when no map exists and when the ID is absent.
        if (mGameData.MapEntityKifuMap == null || !mGameData.MapEntityKifuMap.TryGetValue(mapEntityID.ToString(), out kifuID))
        {
            kifuID = -1;
        }

        return kifuID;
    }

    /// <summary>
    /// Changes stay in memory until SaveInfo writes the game data.
    /// </summary>
    public void SetMapEntity(string mapEntityID, int kifuID)
    {
        if (mGameData.MapEntityKifuMap == null)
        {
            mGameData.MapEntityKifuMap = new Dictionary<string, int>();
        }

        var idStr = mapEntityID.ToString();
        mGameData.MapEntityKifuMap[idStr] = kifuID;
    }

    public void RemoveMapEntity(string mapEntityID)
    {
        var idStr = mapEntityID.ToString();
        if (mGameData.MapEntityKifuMap != null && mGameData.MapEntityKifuMap.ContainsKey(idStr))
        {
            mGameData.MapEntityKifuMap.Remove(idStr);
        }
    }

    /// <summary>
    /// The flag stays in memory until SaveGame writes the user data; keys are the ID's decimal
    /// string.
    /// </summary>
    public void FinishKifu(int kifuID)
    {
        mUserData.KifuFinishMap[kifuID.ToString()] = true;
    }

    public bool GetKifuFinish(int kifuID)
    {
        bool finish;
        if (!mUserData.KifuFinishMap.TryGetValue(kifuID.ToString(), out finish))
        {
            finish = false;
        }

        return finish;
    }

    public int GetRandomFailedTextID()
    {
        // Random.Range with int bounds excludes the maximum, so the index runs from 0 to Count-1.
        var index = UnityEngine.Random.Range(0, mGameData.FailedTextIDList.Count);
        return mGameData.FailedTextIDList[index];
    }

    public int GetRandomWinTextID()
    {
        var index = UnityEngine.Random.Range(0, mGameData.WinTextIDList.Count);
        return mGameData.WinTextIDList[index];
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }
}

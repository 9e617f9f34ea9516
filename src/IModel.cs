/*
 * Declares a model's load and save steps. A log service is injected first; game data and info
 * loading are followed by an after-load hook. User data loads from a path with source and new mod
 * ID lists, then gets its own after-load hook and an unload step. Saving works per mod ID or to a
 * path.
 */
using System.Collections.Generic;
using Custom.Distribution;

public interface IModel
{
    void InitModel(ILogService logService);
    void LoadGameData();
    void LoadInfo();
    void AfterLoadGameData();
    void LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList);
    void AfterLoadUserData();
    void UnloadUserData();
    void SaveMod(ulong modID);
    void SaveGame(string path);
    int GetModFileCount(ModInfo modInfo);
    void LoadModGameData(ModInfo modInfo);
}

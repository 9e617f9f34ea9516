/*
 * Holds audio settings loaded from game data and turns sound names into AudioClips. InitModel
 * stores the log service, LoadGameData fetches AudioGameData, and AfterLoadGameData then builds a
 * RandomSequence over the hallucinate sound names. Game data must therefore be loaded before
 * GetRandomHallucinateSound is called. Clip lookup checks editable assets first and falls back to
 * resources.
 */
using Custom.Distribution;
using System.Collections.Generic;
using UnityEngine;

public class AudioGameData : BaseGameData
{
    public string BattleStart;

    public List<string> HallucinateSounds;

    public List<string> FartSounds;
}

public class AudioModel : ModelBase<AudioModel>, IModel
{
    private ILogService mLogService;
    public AudioGameData mGameData;
    private RandomSequence<string> m_HallucinateSounds;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Audio";
    }

    void IModel.LoadGameData()
    {
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Audio, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {
        m_HallucinateSounds = new RandomSequence<string>();
        m_HallucinateSounds.Init(mGameData.HallucinateSounds);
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

    public bool TryGetAudioClip(string name, out AudioClip clip)
    {
        var animAudio = EditableAssetsManager.GetAudio(name);
        clip = animAudio != null ? animAudio.Audio : null;
        // Unity's implicit bool on UnityEngine.Object treats a destroyed clip as missing too, so
        // the resources lookup runs when the editable asset is absent or carries no clip.
        if(! clip)
            clip = ResourcesManager.Instance.GetPrefab<AudioClip>(name);
        return clip ? true : false;
    }

    public AudioClip GetRandomHallucinateSound()
    {
        var name = m_HallucinateSounds.GetNext();
        // The bool result is ignored, so this returns null when neither source knows the name.
        TryGetAudioClip(name, out var clip);
        return clip;
    }

    public AudioClip GetRandomFartSound()
    {
        // Fart sounds are drawn through GetRandomValue on the list directly, not through a
        // RandomSequence like hallucinate sounds.
        var name = mGameData.FartSounds.GetRandomValue();
        TryGetAudioClip(name, out var clip);
        return clip;
    }

    void IModel.SaveMod(ulong modID)
    {
       
    }

    void IModel.SaveGame(string path)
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

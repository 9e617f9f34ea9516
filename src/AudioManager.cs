using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound: background music chosen by BackgroundMusicType (for Game, the current
/// map's own list when it has one), music started by scripts, one-shot sounds and one "unique"
/// preview sound at a time. Volumes come from the user settings. Init must run first.
/// </summary>
public class AudioManager : SingletonMonoBehaviour<AudioManager>
{
    public AudioClip ForgeAudio;
    public AudioClip ForgeCriticalAudio;

    private AudioSource mMusicSource;
    private AudioSource mSoundSource;
    private AudioSource mUniqueSource;

    private BackgroundMusicType mMusicType = BackgroundMusicType.Login;
    private List<string> mCustomBGMList;
    private string mCurMusicName;
    private bool mPlayingCustomMusic;

    public void Init()
    {
        mMusicSource = gameObject.AddComponent<AudioSource>();
        mMusicSource.playOnAwake = false;
        mMusicSource.loop = true;
        mSoundSource = gameObject.AddComponent<AudioSource>();
        mSoundSource.playOnAwake = false;
        mUniqueSource = gameObject.AddComponent<AudioSource>();
        mUniqueSource.playOnAwake = false;
        LoadAudioSetting();
    }

    /// <summary>
    /// Applies the volumes of the user settings; music plays at the setting's available volume.
    /// </summary>
    public void LoadAudioSetting()
    {
        GlobalUserSetting setting = GlobalUserSettingManager.Setting;
        mMusicSource.volume = setting.GetAvailableMusicVolume();
        mSoundSource.volume = setting.SoundVolume;
        mUniqueSource.volume = setting.SoundVolume;
    }

    public void SetBackgroundMusicType(BackgroundMusicType type)
    {
        mMusicType = type;
        if (!mPlayingCustomMusic)
        {
            PlayBackgroundMusic();
        }
    }

    /// <summary>
    /// The music list of the current map; an empty or null list falls back to the game's list.
    /// </summary>
    public void SetCustomBGMList(List<string> musics)
    {
        mCustomBGMList = musics;
        if (mMusicType == BackgroundMusicType.Game && !mPlayingCustomMusic)
        {
            PlayBackgroundMusic();
        }
    }

    private List<string> GetBGMList()
    {
        if (mMusicType == BackgroundMusicType.Game && mCustomBGMList != null && mCustomBGMList.Count > 0)
        {
            return mCustomBGMList;
        }
        List<string>[] lists = EditableAssetsManager.BGMLists;
        int index = (int)mMusicType;
        return lists != null && index < lists.Length ? lists[index] : null;
    }

    /// <summary>
    /// Keeps the current track when it is in the new list; otherwise loops a random track of the
    /// list, or stops when the list is empty.
    /// </summary>
    private void PlayBackgroundMusic()
    {
        List<string> list = GetBGMList();
        if (list == null || list.Count == 0)
        {
            mMusicSource.Stop();
            mCurMusicName = null;
            return;
        }
        if (mCurMusicName != null && list.Contains(mCurMusicName) && mMusicSource.isPlaying)
        {
            return;
        }
        string name = list[Random.Range(0, list.Count)];
        if (!SingletonMonoBehaviour<AudioModel>.Instance.TryGetAudioClip(name, out AudioClip clip))
        {
            mMusicSource.Stop();
            mCurMusicName = null;
            return;
        }
        mCurMusicName = name;
        mMusicSource.clip = clip;
        mMusicSource.loop = true;
        mMusicSource.Play();
    }

    /// <summary>
    /// Music started by a script replaces the background music until StopCustomMusic, or until it
    /// ends when it does not loop.
    /// </summary>
    public void PlayCustomMusic(AudioClip clip, bool loop)
    {
        mPlayingCustomMusic = true;
        mCurMusicName = null;
        mMusicSource.clip = clip;
        mMusicSource.loop = loop;
        mMusicSource.Play();
    }

    public void StopCustomMusic()
    {
        if (!mPlayingCustomMusic)
        {
            return;
        }
        mPlayingCustomMusic = false;
        mMusicSource.Stop();
        PlayBackgroundMusic();
    }

    private void Update()
    {
        if (mPlayingCustomMusic && !mMusicSource.isPlaying)
        {
            StopCustomMusic();
        }
    }

    public void PlayAudio(AudioClip clip)
    {
        if (clip != null)
        {
            mSoundSource.PlayOneShot(clip);
        }
    }

    public void PlayAudio(string name)
    {
        if (!string.IsNullOrEmpty(name) && SingletonMonoBehaviour<AudioModel>.Instance.TryGetAudioClip(name, out AudioClip clip))
        {
            PlayAudio(clip);
        }
    }

    public void PlayForgeAudio(bool critical = false)
    {
        PlayAudio(critical ? ForgeCriticalAudio : ForgeAudio);
    }

    /// <summary>
    /// One preview sound at a time: a new one cuts the previous one.
    /// </summary>
    public void PlayUniqueAudio(AudioClip clip)
    {
        mUniqueSource.Stop();
        if (clip != null)
        {
            mUniqueSource.clip = clip;
            mUniqueSource.Play();
        }
    }

    public void StopUniqueAudio()
    {
        mUniqueSource.Stop();
    }

    /// <summary>
    /// Stops every sound; the music too when stopMusic is set.
    /// </summary>
    public void StopAll(bool stopMusic)
    {
        mSoundSource.Stop();
        mUniqueSource.Stop();
        if (stopMusic)
        {
            mPlayingCustomMusic = false;
            mMusicSource.Stop();
            mCurMusicName = null;
        }
    }
}

/*
 * Unity asset, created from the ScriptableObjects/AudioData menu, that stores lists of music names
 * per game phase and returns the list for a BackgroundMusicType.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AudioData", menuName = "ScriptableObjects/AudioData", order = 1)]
public class AudioScriptableObject : ScriptableObject
{
    public List<string> LoginMusics;
    public List<string> GameMusics;
    public List<string> BattleMusics;
    public List<string> OverMusics;

    public List<string> GetMusics(BackgroundMusicType type)
    {
        switch (type)
        {
            case BackgroundMusicType.Login:
                return this.LoginMusics;
            case BackgroundMusicType.Battle:
                return this.BattleMusics;
            case BackgroundMusicType.GameOver:
                return this.OverMusics;
            // Any type other than Login, Battle or GameOver falls through to the in-game music
            // list.
            default:
                return this.GameMusics;
        }
    }
}

/*
 * Resolves native sprites, effects and audio by their LongName through ResourcesManager when Load
 * is called, storing each loaded object back on its entry. Sprite and audio entries are also
 * marked native. Each list is walked from the end, so removing an entry does not skip the next
 * one. Removal of entries whose asset failed to load is gated by removeInvalid.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeAssetCollection : ScriptableObject
{
    public List<AnimSprite> Sprites;

    public List<NativeFX> FX;

    public List<AnimAudio> Audios;

    public List<string>[] BGMLists;

    public void Load()
    {
        // needSave is set when an entry is dropped, recording that the asset list changed.
        bool needSave = false;
        bool removeInvalid = false;

        for(int i = Sprites.Count - 1; i >= 0; --i)
        {
            AnimSprite spriteData = Sprites[i];
            spriteData.IsNative = true;
            spriteData.Sprite = ResourcesManager.Instance.GetPrefab<Sprite>(spriteData.LongName);
            // With Unity's object truth test, !spriteData.Sprite is true both for null and for a
            // destroyed object.
            if(removeInvalid && !spriteData.Sprite)
            {
                needSave = true;
                Sprites.RemoveAt(i);

                Debug.Log(spriteData.LongName);
            }
        }

        for(int i = FX.Count - 1; i >= 0; --i)
        {
            NativeFX data = FX[i];
            data.Prefab = ResourcesManager.Instance.GetPrefab<GameObject>(data.LongName);
            if(removeInvalid && !data.Prefab)
            {
                needSave = true;
                FX.RemoveAt(i);

                Debug.Log(data.LongName);
            }
        }

        for(int i = Audios.Count - 1; i >= 0; --i)
        {
            AnimAudio audioData = Audios[i];
            audioData.IsNative = true;
            audioData.Audio = ResourcesManager.Instance.GetPrefab<AudioClip>(audioData.LongName);
            if(removeInvalid && !audioData.Audio)
            {
                needSave = true;
                Audios.RemoveAt(i);

                Debug.Log(audioData.LongName);
            }
        }
    }
}

/*
 * Looks up and loads the sprites, audio clips, animations and effects that players and editors
 * use, all held in static dictionaries keyed by long name. Init must run first. It clears and
 * refills the built-in maps and also empties the non-edit mod maps, so any mod loaded before Init
 * is lost. Mod loading then adds entries to RuntimeSprites and to either the main maps or the Edit
 * maps, as isEdit picks. Lookups check the Edit maps before the main maps, so the edited mod's
 * version of a name wins. Saving and deleting write JSON under the mod's EditorFolder and keep its
 * file list and config in step. UnloadMod removes entries by ModId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Custom.Distribution;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Registry of the assets that animations, effects and the editors use, by long name.
/// Built-in assets come from the NativeAssetCollection asset (sprites, effect prefabs, audio clips,
/// music lists) and from the NativeAnim data folder (Anim/*.canim, FX/*.cfx); their long name is
/// their name. Mod assets are files listed in the mod's file list ("Pic/", "Audio/", "Anim/",
/// "FX/") and are named "{modId}-{name}". Mod animations, effects and audio load with the mod;
/// mod pictures load when first asked for (RuntimeSprites caches them until ClearRuntimeSprites).
/// Assets of the mod being edited are kept apart in the Edit* maps; its pictures load at once.
/// </summary>
public static class EditableAssetsManager
{
    /// <summary>
    /// Passed as the prefab name to ResourcesManager; when it is missing, Init logs a warning and
    /// continues with files only.
    /// </summary>
    private const string NativeAssetCollectionName = "NativeAssetCollection.asset";
    private const string AnimExtension = ".canim";
    private const string FXExtension = ".cfx";
    /// <summary>
    /// Per-frame batch size in LoadFromModCoroutine; with 45 files it pauses after the 20th and the
    /// 40th, spreading the work over three frames.
    /// </summary>
    private const int FilesPerFrame = 20;

    public static Dictionary<string, AnimSprite> NativeSprites = new Dictionary<string, AnimSprite>();
    /// <summary>
    /// Every mod picture goes here whatever isEdit is, including the edited mod's pictures.
    /// </summary>
    public static Dictionary<string, AnimSprite> RuntimeSprites = new Dictionary<string, AnimSprite>();
    public static Dictionary<string, NativeFX> NativeFX = new Dictionary<string, NativeFX>();
    public static Dictionary<string, AnimAudio> LongNameAudios = new Dictionary<string, AnimAudio>();
    /// <summary>
    /// Edit* maps hold only the mod being edited and are checked first by GetAudio, GetAnim and
    /// GetFX.
    /// </summary>
    public static Dictionary<string, AnimAudio> EditLongNameAudios = new Dictionary<string, AnimAudio>();
    public static Dictionary<string, AnimData> LongNameAnims = new Dictionary<string, AnimData>();
    public static Dictionary<string, AnimData> EditLongNameAnims = new Dictionary<string, AnimData>();
    public static Dictionary<string, FXData> LongNameFX = new Dictionary<string, FXData>();
    public static Dictionary<string, FXData> EditLongNameFX = new Dictionary<string, FXData>();

    /// <summary>
    /// Built-in music names per BackgroundMusicType.
    /// </summary>
    public static List<string>[] BGMLists;

    public static GenericObjectPool<EditableAnimPlayer> AnimPool = new PrefabComponentPool<EditableAnimPlayer>();
    public static GenericObjectPool<EditableFXPlayer> FXPool = new PrefabComponentPool<EditableFXPlayer>();

    #region Init
    public static void Init()
    {
        // RuntimeSprites and the Edit* maps are not cleared here, so they survive a second Init.
        NativeSprites.Clear();
        NativeFX.Clear();
        LongNameAudios.Clear();
        LongNameAnims.Clear();
        LongNameFX.Clear();

        NativeAssetCollection collection = Singleton<ResourcesManager>.Instance.GetPrefab<NativeAssetCollection>(NativeAssetCollectionName);
        if (collection != null)
        {
            collection.Load();
            foreach (AnimSprite sprite in collection.Sprites)
            {
                // Indexer assignment, so a repeated long name keeps the last asset instead of
                // throwing.
                NativeSprites[sprite.LongName] = sprite;
            }
            foreach (NativeFX fx in collection.FX)
            {
                NativeFX[fx.LongName] = fx;
            }
            foreach (AnimAudio audio in collection.Audios)
            {
                LongNameAudios[audio.LongName] = audio;
            }
            // Only assigned when the collection exists; otherwise BGMLists keeps whatever it held
            // before.
            BGMLists = collection.BGMLists;
        }
        else
        {
            Debug.LogWarning("[EditableAssetsManager] " + NativeAssetCollectionName + " not found, no built-in sprites, effects or audio.");
        }

        // Built-in animations and effects come from the Anim and FX subfolders of this directory,
        // filtered by extension.
        string nativeDir = FileUtil.GameDataDir + EditableAnimConsts.NativeAnimDir + "/";
        foreach (string path in GetFiles(nativeDir + "Anim", AnimExtension))
        {
            AnimData anim = ReadAsset<AnimData>(path);
            if (anim != null)
            {
                // Marked native before being keyed. UnloadMod matches by ModId, so it removes
                // these only when their ModId equals the mod's.
                anim.IsNative = true;
                LongNameAnims[anim.LongName] = anim;
            }
        }
        foreach (string path in GetFiles(nativeDir + "FX", FXExtension))
        {
            FXData fx = ReadAsset<FXData>(path);
            if (fx != null)
            {
                fx.IsNative = true;
                LongNameFX[fx.LongName] = fx;
            }
        }
    }

    /// <summary>
    /// A missing folder gives an empty list, so Init just finds no files there.
    /// </summary>
    private static List<string> GetFiles(string dir, string extension)
    {
        List<string> files = new List<string>();
        if (Directory.Exists(dir))
        {
            FileUtil.GetFileList(dir, ref files, extension);
        }
        return files;
    }

    /// <summary>
    /// Returns null for a missing file or empty text, and callers skip null results.
    /// </summary>
    private static T ReadAsset<T>(string path) where T : class
    {
        if (!File.Exists(path))
        {
            return null;
        }
        string json = FileUtil.ReadFileText(path);
        return string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<T>(json);
    }
    #endregion

    #region Lookup
    /// <summary>
    /// The sprite under this long name; a mod picture not loaded yet is loaded now.
    /// </summary>
    public static AnimSprite GetSprite(string longName)
    {
        if (string.IsNullOrEmpty(longName))
        {
            return null;
        }
        // Built-in sprites are checked before the on-demand cache.
        if (NativeSprites.TryGetValue(longName, out AnimSprite sprite) || RuntimeSprites.TryGetValue(longName, out sprite))
        {
            return sprite;
        }
        // Both ModManager maps must know the long name. The picture is then found by simple name
        // in the owning mod's file list, and LoadSprite caches it so the next call hits
        // RuntimeSprites.
        if (ModManager.LongNameToModIDMap.TryGetValue(longName, out ulong modID)
            && ModManager.LongNameToSimpleNameMap.TryGetValue(longName, out string simpleName))
        {
            ModInfo mod = ModManager.GetModInfo(modID);
            if (mod != null && mod.FileList != null && mod.FileList.SimpleNamePictureDict.TryGetValue(simpleName, out FilePath filePath))
            {
                return LoadSprite(filePath, mod);
            }
        }
        return null;
    }

    /// <summary>
    /// May load and cache a mod picture as a side effect.
    /// </summary>
    public static bool IsSpriteExists(string longName)
    {
        return GetSprite(longName) != null;
    }

    /// <summary>
    /// The audio under this long name, the edited mod's first; null when unknown.
    /// </summary>
    public static AnimAudio GetAudio(string longName)
    {
        if (string.IsNullOrEmpty(longName))
        {
            return null;
        }
        if (EditLongNameAudios.TryGetValue(longName, out AnimAudio audio) || LongNameAudios.TryGetValue(longName, out audio))
        {
            return audio;
        }
        return null;
    }

    public static bool GetAnim(string longName, out AnimData anim)
    {
        // Cleared first so the out value is null when the name is empty; a failed TryGetValue also
        // leaves it null.
        anim = null;
        return !string.IsNullOrEmpty(longName)
            && (EditLongNameAnims.TryGetValue(longName, out anim) || LongNameAnims.TryGetValue(longName, out anim));
    }

    public static bool GetFX(string longName, out FXData fx)
    {
        fx = null;
        return !string.IsNullOrEmpty(longName)
            && (EditLongNameFX.TryGetValue(longName, out fx) || LongNameFX.TryGetValue(longName, out fx));
    }

    /// <summary>
    /// Built-in effect prefabs only; mod effects are FXData and live in LongNameFX.
    /// </summary>
    public static bool GetNativeFX(string longName, out NativeFX fx)
    {
        fx = null;
        return !string.IsNullOrEmpty(longName) && NativeFX.TryGetValue(longName, out fx);
    }
    #endregion

    #region Mod loading
    private static string GetModRoot(ModInfo mod)
    {
        // Local mods are read from EditorFolder, others from ContentFolder. Saving always writes
        // to EditorFolder.
        return mod.IsLocal ? mod.EditorFolder : mod.ContentFolder;
    }

    private static string GetFullPath(FilePath filePath, ModInfo mod)
    {
        return Path.Combine(GetModRoot(mod), filePath.FileRelatePath);
    }

    /// <summary>
    /// Loads a mod picture into RuntimeSprites, cut and pivoted by the mod's texture importer
    /// when it has an entry for the picture.
    /// </summary>
    public static AnimSprite LoadSprite(FilePath filePath, ModInfo mod)
    {
        Texture2D texture = Singleton<ResourcesManager>.Instance.LoadTexture(GetFullPath(filePath, mod));
        if (texture == null)
        {
            return null;
        }
        Sprite sprite;
        // The importer is keyed by simple file name. Without an entry, the whole texture becomes
        // one sprite pivoted at its centre (0.5, 0.5).
        if (mod.Importer != null && mod.Importer.SimpleNameToImporterDict.TryGetValue(filePath.SimpleFileName, out TextureImporter importer))
        {
            sprite = importer.CreateSprite(texture);
        }
        else
        {
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        // Name and ModId are set before LongName is read as the key, so the key follows the owning
        // mod.
        AnimSprite animSprite = new AnimSprite() { Name = filePath.SimpleFileName, IsNative = false, ModId = mod.Id, Sprite = sprite };
        RuntimeSprites[animSprite.LongName] = animSprite;
        return animSprite;
    }

    public static AnimAudio LoadAudio(FilePath filePath, ModInfo mod, bool isEdit)
    {
        // A clip that fails to load returns null and nothing is registered.
        AudioClip clip = WavReader.Load(GetFullPath(filePath, mod));
        if (clip == null)
        {
            return null;
        }
        AnimAudio audio = new AnimAudio() { Name = filePath.SimpleFileName, IsNative = false, ModId = mod.Id, Audio = clip };
        (isEdit ? EditLongNameAudios : LongNameAudios)[audio.LongName] = audio;
        return audio;
    }

    public static AnimData LoadAnim(FilePath filePath, ModInfo mod, bool isEdit)
    {
        AnimData anim = ReadAsset<AnimData>(GetFullPath(filePath, mod));
        if (anim == null)
        {
            return null;
        }
        // Both flags are overwritten from the owning mod whatever the file says, so the long name
        // always belongs to this mod.
        anim.IsNative = false;
        anim.ModId = mod.Id;
        (isEdit ? EditLongNameAnims : LongNameAnims)[anim.LongName] = anim;
        return anim;
    }

    public static FXData LoadFX(FilePath filePath, ModInfo mod, bool isEdit)
    {
        FXData fx = ReadAsset<FXData>(GetFullPath(filePath, mod));
        if (fx == null)
        {
            return null;
        }
        fx.IsNative = false;
        fx.ModId = mod.Id;
        (isEdit ? EditLongNameFX : LongNameFX)[fx.LongName] = fx;
        return fx;
    }

    private static void LoadFile(ModInfo mod, FilePath filePath, EditableAssetType type, bool isEdit)
    {
        // An asset type without a case here loads nothing.
        switch (type)
        {
            case EditableAssetType.Sprite:
                LoadSprite(filePath, mod);
                break;
            case EditableAssetType.Audio:
                LoadAudio(filePath, mod, isEdit);
                break;
            case EditableAssetType.Anim:
                LoadAnim(filePath, mod, isEdit);
                break;
            case EditableAssetType.FX:
                LoadFX(filePath, mod, isEdit);
                break;
        }
    }

    /// <summary>
    /// Loads the given files of one kind for the mod, then calls back.
    /// </summary>
    public static void LoadModFiles(ModInfo mod, List<FilePath> files, EditableAssetType type, bool isEdit, Action callback)
    {
        // Runs synchronously. The callback runs even when mod or files is null, so callers can
        // always chain on it.
        if (mod != null && files != null)
        {
            foreach (FilePath filePath in files)
            {
                LoadFile(mod, filePath, type, isEdit);
            }
        }
        callback?.Invoke();
    }

    /// <summary>
    /// Loads the mod's audio, animations and effects, a few files a frame. Pictures load on use,
    /// except for the mod being edited, whose pictures the asset pickers list.
    /// </summary>
    public static IEnumerator LoadFromModCoroutine(ModInfo mod, bool isEdit = false)
    {
        if (mod == null)
        {
            yield break;
        }
        if (mod.FileList == null)
        {
            // The file list is read from the mod's config on demand before the dictionaries below
            // are used.
            mod.LoadConfig();
        }
        int count = 0;
        // Outside edit mode an empty dictionary stands in for pictures, so they are skipped here
        // and loaded later by GetSprite.
        foreach ((Dictionary<string, FilePath> dict, EditableAssetType type) in new[]
        {
            (isEdit ? mod.FileList.SimpleNamePictureDict : new Dictionary<string, FilePath>(), EditableAssetType.Sprite),
            (mod.FileList.SimpleNameAudioDict, EditableAssetType.Audio),
            (mod.FileList.SimpleNameAnimDict, EditableAssetType.Anim),
            (mod.FileList.SimpleNameFXDict, EditableAssetType.FX),
        })
        {
            // A snapshot of the values, so a save that changes the file list while the coroutine
            // is paused between frames cannot break the enumeration.
            foreach (FilePath filePath in new List<FilePath>(dict.Values))
            {
                LoadFile(mod, filePath, type, isEdit);
                // One counter runs across all four kinds, so the pause falls every 20 files
                // overall, not every 20 of each kind.
                if (++count % FilesPerFrame == 0)
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Forgets every asset of the mod; with destroyAssets the loaded textures and clips are freed
    /// as well.
    /// </summary>
    public static void UnloadMod(ModInfo mod, bool destroyAssets)
    {
        if (mod == null)
        {
            return;
        }
        // Textures and clips are destroyed only when destroyAssets is set; animations and effects
        // hold no Unity object to free.
        RemoveModEntries(RuntimeSprites, mod.Id, s => s.ModId, s => destroyAssets ? (s.Sprite != null ? s.Sprite.texture : null) : null);
        RemoveModEntries(LongNameAudios, mod.Id, a => a.ModId, a => destroyAssets ? a.Audio : null);
        RemoveModEntries(EditLongNameAudios, mod.Id, a => a.ModId, a => destroyAssets ? a.Audio : null);
        RemoveModEntries(LongNameAnims, mod.Id, a => a.ModId, null);
        RemoveModEntries(EditLongNameAnims, mod.Id, a => a.ModId, null);
        RemoveModEntries(LongNameFX, mod.Id, f => f.ModId, null);
        RemoveModEntries(EditLongNameFX, mod.Id, f => f.ModId, null);
    }

    private static void RemoveModEntries<T>(Dictionary<string, T> dict, ulong modID, Func<T, ulong> getModID, Func<T, Object> getAsset)
    {
        // Keys are collected first because a dictionary cannot be changed while it is being
        // enumerated. The pooled list is recycled at the end.
        List<string> keys = ListPool<string>.Get();
        foreach (KeyValuePair<string, T> pair in dict)
        {
            if (getModID(pair.Value) == modID)
            {
                keys.Add(pair.Key);
            }
        }
        foreach (string key in keys)
        {
            Object asset = getAsset != null ? getAsset(dict[key]) : null;
            if (asset != null)
            {
                // Unity's Object.Destroy takes effect at the end of the frame, after the entry has
                // already left the map.
                Object.Destroy(asset);
            }
            dict.Remove(key);
        }
        ListPool<string>.Recycle(keys);
    }

    /// <summary>
    /// Frees the mod pictures loaded so far; they load again when next asked for.
    /// </summary>
    public static void ClearRuntimeSprites()
    {
        // This includes the edited mod's pictures, because LoadSprite always uses RuntimeSprites;
        // GetSprite loads them again on demand.
        foreach (AnimSprite sprite in RuntimeSprites.Values)
        {
            if (sprite.Sprite != null)
            {
                Object.Destroy(sprite.Sprite.texture);
            }
        }
        RuntimeSprites.Clear();
    }
    #endregion

    #region Mod saving
    private static ModInfo GetTargetMod(ulong modID, bool isEdit)
    {
        // In edit mode the currently edited mod is the target, whatever ModId the asset carried.
        return isEdit ? ModManager.CurInEditMod : ModManager.GetModInfo(modID);
    }

    /// <summary>
    /// Writes the animation to "Anim/{Name}.canim" of the edited mod (or of its own mod) and lists
    /// it in the mod's file list.
    /// </summary>
    public static void SaveModAnim(AnimData anim, bool isEdit)
    {
        ModInfo mod = GetTargetMod(anim.ModId, isEdit);
        if (mod == null)
        {
            Debug.LogWarning("No Mod Is In Editting");
            return;
        }
        // ModId is reassigned before LongName is read, so an asset saved into another mod is keyed
        // under that mod.
        anim.IsNative = false;
        anim.ModId = mod.Id;
        SaveModAsset(mod, anim.Name, "Anim", AnimExtension, JsonUtility.ToJson(anim, true), mod.FileList.SimpleNameAnimDict);
        (isEdit ? EditLongNameAnims : LongNameAnims)[anim.LongName] = anim;
    }

    public static void SaveModFX(FXData fx, bool isEdit)
    {
        ModInfo mod = GetTargetMod(fx.ModId, isEdit);
        if (mod == null)
        {
            Debug.LogWarning("No Mod Is In Editting");
            return;
        }
        fx.IsNative = false;
        fx.ModId = mod.Id;
        SaveModAsset(mod, fx.Name, "FX", FXExtension, JsonUtility.ToJson(fx, true), mod.FileList.SimpleNameFXDict);
        (isEdit ? EditLongNameFX : LongNameFX)[fx.LongName] = fx;
    }

    private static void SaveModAsset(ModInfo mod, string name, string folder, string extension, string json, Dictionary<string, FilePath> fileDict)
    {
        // The name "Walk" in "Anim" becomes Anim/Walk.canim, using the platform's path separator.
        // An entry of the same name is replaced.
        string relatePath = Path.Combine(folder, name) + extension;
        FileUtil.WriteFileText(Path.Combine(mod.EditorFolder, relatePath), json);
        fileDict[name] = new FilePath() { SimpleFileName = name, FileRelatePath = relatePath };
        // Persists the changed file list so the saved asset is found when the mod is next loaded.
        mod.SaveConfig();
    }

    public static void DeleteModAnim(AnimData anim, bool isEdit)
    {
        ModInfo mod = GetTargetMod(anim.ModId, isEdit);
        (isEdit ? EditLongNameAnims : LongNameAnims).Remove(anim.LongName);
        if (mod != null)
        {
            DeleteModAsset(mod, anim.Name, mod.FileList.SimpleNameAnimDict);
        }
    }

    public static void DeleteModFX(FXData fx, bool isEdit)
    {
        ModInfo mod = GetTargetMod(fx.ModId, isEdit);
        (isEdit ? EditLongNameFX : LongNameFX).Remove(fx.LongName);
        if (mod != null)
        {
            DeleteModAsset(mod, fx.Name, mod.FileList.SimpleNameFXDict);
        }
    }

    private static void DeleteModAsset(ModInfo mod, string name, Dictionary<string, FilePath> fileDict)
    {
        // A name missing from the file list deletes nothing and leaves the config unsaved.
        if (fileDict.TryGetValue(name, out FilePath filePath))
        {
            FileUtil.DeleteFile(Path.Combine(mod.EditorFolder, filePath.FileRelatePath));
            fileDict.Remove(name);
            mod.SaveConfig();
        }
    }
    #endregion
}

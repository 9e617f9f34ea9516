using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads the game's built-in assets by file name ("PanelLogin.prefab", "BackBlurMaterial.mat",
/// "icon.png") through the engine's resource loading, and image files from disk.
/// Init must finish before anything is loaded; it reports through its callback.
/// </summary>
public class ResourcesManager : Singleton<ResourcesManager>
{
    private bool mInitialized;

    /// <summary>
    /// Built-in assets are available as soon as the engine runs, so the callback is told at once
    /// that loading may start.
    /// </summary>
    public void Init(Action<bool> callback)
    {
        mInitialized = true;
        if (callback != null)
        {
            callback(mInitialized);
        }
    }

    /// <summary>
    /// The asset stored under this file name, or null. The extension picks the asset kind when T
    /// leaves it open.
    /// </summary>
    public T GetPrefab<T>(string name) where T : Object
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        if (typeof(T) == typeof(Object))
        {
            return LoadByExtension(name) as T;
        }
        return Resources.Load<T>(name);
    }

    /// <summary>
    /// A new instance of the asset stored under this file name: prefabs are instantiated into the
    /// scene, other assets (materials...) are copied. Null when there is no such asset. The bundle
    /// name is kept for the callers' sake: every built-in asset is found by its name alone.
    /// </summary>
    public Object GetInstance(string name, string bundleName = null)
    {
        Object asset = GetPrefab<Object>(name);
        if (asset == null)
        {
            Debug.LogWarning("[ResourcesManager] asset not found: " + name);
            return null;
        }
        return Object.Instantiate(asset);
    }

    /// <summary>
    /// Reads an image file into a new texture; null when the file is missing or not an image.
    /// </summary>
    public Texture2D LoadTexture(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }
        byte[] bytes = File.ReadAllBytes(path);
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(bytes))
        {
            Object.Destroy(texture);
            return null;
        }
        texture.name = Path.GetFileName(path);
        return texture;
    }

    /// <summary>
    /// Loads the image file and hands the texture (null when it can't be read) to the callback.
    /// </summary>
    public void GetTextureAsync(string path, Action<Texture2D> callback)
    {
        Texture2D texture = LoadTexture(path);
        if (callback != null)
        {
            callback(texture);
        }
    }

    private static Object LoadByExtension(string name)
    {
        string extension = Path.GetExtension(name).ToLowerInvariant();
        switch (extension)
        {
            case ".prefab":
                return Resources.Load<GameObject>(name);
            case ".mat":
                return Resources.Load<Material>(name);
            case ".png":
            case ".jpg":
            case ".jpeg":
                return Resources.Load<Sprite>(name);
            case ".wav":
            case ".ogg":
            case ".mp3":
                return Resources.Load<AudioClip>(name);
            default:
                return Resources.Load<Object>(name);
        }
    }
}

// The engine's part of the boot scene: the scene holds one object with GameStart, and the engine runs
// frames. Usage: dotnet run --project start [-- --data <folder>] [--frames N]
// The data folder (Application.dataPath and the others live under it) comes from --data, else from
// the GAME_DATA_FOLDER environment variable, else a folder under this machine's temp folder.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataFolder = Environment.GetEnvironmentVariable("GAME_DATA_FOLDER");
        int frames = 0;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") dataFolder = args[++i];
            else if (args[i] == "--frames") frames = int.Parse(args[++i]);
        }
        if (string.IsNullOrEmpty(dataFolder)) dataFolder = Path.Combine(Path.GetTempPath(), "game-headless");

        Boot(dataFolder, Path.Combine(AppContext.BaseDirectory, "data"));
        bool quit = frames > 0 ? RunFor(frames) : Engine.RunUntilQuit(int.MaxValue);
        Console.WriteLine(quit ? "Application quit." : $"Ran {frames} frames.");
        return Engine.ExitCode;
    }

    static bool RunFor(int frames)
    {
        Engine.RunFrames(frames);
        return Engine.QuitRequested;
    }

    /// <summary>
    /// Sets the engine up as the boot scene would have it: the shipped game data in place (installed where the
    /// data folder has none yet, as an installer would: what the data editor saved there stays), the UIRoot
    /// prefabs that code looks up by name, and the one object carrying GameStart.
    /// </summary>
    public static void Boot(string dataFolder, string shippedData)
    {
        Engine.Reset(dataFolder);
        if (Directory.GetFileSystemEntries(FileUtil.GameDataDir).Length == 0)
            InstallGameData(shippedData);
        RegisterPrefabs();
        new GameObject("GameStart").AddComponent<GameStart>();
    }

    /// <summary>The game data ships as plain JSON; the game reads it encrypted, as FileUtil writes it. The
    /// installed game's own folder (data/Data, Application.dataPath) is copied as is: its TrailPresets holds one
    /// blank placeholder trail preset (art the first commit lacks; the martial skill editor lists the file).</summary>
    public static void InstallGameData(string shippedData)
    {
        string installed = Path.Combine(shippedData, "Data");
        foreach (string file in Directory.Exists(installed) ? Directory.GetFiles(installed, "*", SearchOption.AllDirectories) : new string[0])
        {
            string target = Path.Combine(Application.dataPath, Path.GetRelativePath(installed, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
        string source = Path.Combine(shippedData, "game_data");
        if (!Directory.Exists(source)) return;
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(source, file).Replace('\\', '/');
            FileUtil.EncryptFile(file, FileUtil.GameDataDir + relative);
        }
    }

    /// <summary>
    /// UIRoot carries the scene's EventSystem and the layer template that UIManager pools a canvas
    /// per UI layer from.
    /// </summary>
    public static void RegisterPrefabs()
    {
        var root = new GameObject("UIRoot", typeof(UnityEngine.EventSystems.EventSystem));
        var template = new GameObject("LayerTemplate", typeof(RectTransform), typeof(Canvas));
        template.transform.SetParent(root.transform, false);
        Engine.RegisterPrefab(GameStart.Consts.UIRoot + GameStart.Consts.Suffix, root);
        PrefabParts.Register();
        AITreePrefabs.Register();
    }
}

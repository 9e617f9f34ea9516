/*
 * Owns the single GlobalUserSetting instance and the tables its index fields refer to. The first
 * read of Setting runs Initialization. It builds the resolution, fullscreen and default hotkey
 * tables, then loads the JSON file from the user data folder or creates and saves defaults. It
 * then repairs an out-of-range resolution and missing hotkeys. Save, GetHotKeyCode and ResetHotKey
 * use the setting field directly, so Setting must be read once before them.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GlobalUserSettingManager
{
    public static bool InitOK { get; private set; } = false;

    private static GlobalUserSetting setting;
    public static GlobalUserSetting Setting
    {
        get
        {
            // InitOK is set before Initialization runs, so a read of Setting during initialization
            // returns the field instead of starting initialization again.
            if (!InitOK)
            {
                InitOK = true;
                Initialization();
            }
            return setting;
        }
    }

    public const string DataPath = "setting.json";

    /// <summary>
    /// Indexes 0-6 are seven sizes at 60 Hz; when the screen's rate exceeds 60, indexes 7-13 repeat
    /// the same sizes at that rate.
    /// </summary>
    public static List<UnityEngine.Resolution> ResolutionList = new List<UnityEngine.Resolution>();

    public static List<FullScreenMode> FullScreenList = new List<FullScreenMode>();

    public static Dictionary<string, KeyCode> DefaultKeyMap = new Dictionary<string, KeyCode>();

    /// <summary>
    /// Appends to the static tables on each call. A second call duplicates the ResolutionList
    /// entries and throws in DefaultKeyMap.Add on a repeated key, so reach it only through Setting.
    /// </summary>
    public static void Initialization()
    {
        var resolution = Screen.currentResolution;
        var maxRefreshRate = resolution.refreshRate;
        ResolutionList.Add(new UnityEngine.Resolution() { width = 1280, height = 720, refreshRate = 60 });
        ResolutionList.Add(new UnityEngine.Resolution() { width = 1360, height = 768, refreshRate = 60 });
        ResolutionList.Add(new UnityEngine.Resolution() { width = 1366, height = 768, refreshRate = 60 });
        ResolutionList.Add(new UnityEngine.Resolution() { width = 1600, height = 900, refreshRate = 60 });
        ResolutionList.Add(new UnityEngine.Resolution() { width = 1920, height = 1080, refreshRate = 60 });
        ResolutionList.Add(new UnityEngine.Resolution() { width = 2560, height = 1440, refreshRate = 60 });
        ResolutionList.Add(new UnityEngine.Resolution() { width = 3840, height = 2160, refreshRate = 60 });
        if (maxRefreshRate > 60)
        {
            ResolutionList.Add(new UnityEngine.Resolution() { width = 1280, height = 720, refreshRate = maxRefreshRate });
            ResolutionList.Add(new UnityEngine.Resolution() { width = 1360, height = 768, refreshRate = maxRefreshRate });
            ResolutionList.Add(new UnityEngine.Resolution() { width = 1366, height = 768, refreshRate = maxRefreshRate });
            ResolutionList.Add(new UnityEngine.Resolution() { width = 1600, height = 900, refreshRate = maxRefreshRate });
            ResolutionList.Add(new UnityEngine.Resolution() { width = 1920, height = 1080, refreshRate = maxRefreshRate });
            ResolutionList.Add(new UnityEngine.Resolution() { width = 2560, height = 1440, refreshRate = maxRefreshRate });
            ResolutionList.Add(new UnityEngine.Resolution() { width = 3840, height = 2160, refreshRate = maxRefreshRate });
        }

        FullScreenList.Add(FullScreenMode.FullScreenWindow);
        FullScreenList.Add(FullScreenMode.Windowed);

        DefaultKeyMap.Add(HotkeyType.TimePause.ToString(), KeyCode.Space);
        DefaultKeyMap.Add(HotkeyType.BattlePause.ToString(), KeyCode.Space);
        DefaultKeyMap.Add(HotkeyType.AutoBattle.ToString(), KeyCode.F);
        DefaultKeyMap.Add(HotkeyType.BattleSpeed.ToString(), KeyCode.T);
        DefaultKeyMap.Add(HotkeyType.Cancel.ToString(), KeyCode.Escape);
        DefaultKeyMap.Add(HotkeyType.Speed0.ToString(), KeyCode.F1);
        DefaultKeyMap.Add(HotkeyType.Speed1.ToString(), KeyCode.F2);
        DefaultKeyMap.Add(HotkeyType.Speed3.ToString(), KeyCode.F3);
        DefaultKeyMap.Add(HotkeyType.Confirm.ToString(), KeyCode.Space);
        DefaultKeyMap.Add(HotkeyType.MiniMap.ToString(), KeyCode.M);
        DefaultKeyMap.Add(HotkeyType.QuickSave.ToString(), KeyCode.F5);
        DefaultKeyMap.Add(HotkeyType.QuickLoad.ToString(), KeyCode.F6);
        DefaultKeyMap.Add(HotkeyType.Travel.ToString(), KeyCode.Tab);
        DefaultKeyMap.Add(HotkeyType.Item.ToString(), KeyCode.B);
        DefaultKeyMap.Add(HotkeyType.Character.ToString(), KeyCode.R);
        DefaultKeyMap.Add(HotkeyType.Interaction0.ToString(), KeyCode.Alpha1);
        DefaultKeyMap.Add(HotkeyType.Interaction1.ToString(), KeyCode.Alpha2);
        DefaultKeyMap.Add(HotkeyType.Interaction2.ToString(), KeyCode.Alpha3);
        DefaultKeyMap.Add(HotkeyType.Interaction3.ToString(), KeyCode.Alpha4);
        DefaultKeyMap.Add(HotkeyType.Interaction4.ToString(), KeyCode.Alpha5);
        DefaultKeyMap.Add(HotkeyType.Interaction5.ToString(), KeyCode.Alpha6);
        DefaultKeyMap.Add(HotkeyType.Interaction6.ToString(), KeyCode.Alpha7);
        DefaultKeyMap.Add(HotkeyType.Interaction7.ToString(), KeyCode.Alpha8);
        DefaultKeyMap.Add(HotkeyType.Interaction8.ToString(), KeyCode.Alpha9);
        DefaultKeyMap.Add(HotkeyType.Interaction9.ToString(), KeyCode.Alpha0);

        try
        {
            // Any exception while reading or parsing leaves setting null, which takes the same
            // path as a missing file.
            setting = JsonMapper.ToObject<GlobalUserSetting>(FileUtil.UserDataDir + DataPath, false);
        }
        catch (Exception)
        {
            setting = null;
        }
        // Fresh defaults are written out immediately so the file exists for later loads.
        if (setting == null)
        {
            setting = new GlobalUserSetting();
            setting.Init();
            Save();
        }

        setting.OnLoad();

        // A saved index from a screen with more entries is recomputed from the current screen. For
        // example, 11 saved at 144 Hz is out of range when only 7 entries exist at 60 Hz.
        if (setting.Resolution >= ResolutionList.Count)
        {
            setting.InitResolution();
        }

        // Without saved hotkeys, every HotkeyType gets its default. With saved ones, only defaults
        // whose key is absent are added, so user bindings survive.
        if (null == setting.HotkeyMap)
        {
            setting.HotkeyMap = new Dictionary<string, KeyCode>();
            ResetHotKey();
        }
        else
        {
            foreach (var item in DefaultKeyMap)
            {
                if (!setting.HotkeyMap.ContainsKey(item.Key))
                {
                    setting.HotkeyMap[item.Key] = item.Value;
                }
            }
        }

        if (null == setting.GuideMap)
        {
            setting.GuideMap = new Dictionary<int, bool>();
        }
    }

    /// <summary>
    /// Writes whatever the field holds, so a call before Initialization passes null.
    /// </summary>
    public static void Save()
    {
        JsonMapper.ToJson(FileUtil.UserDataDir + DataPath, setting, false, true);
    }

    public static KeyCode GetHotKeyCode(string keyType)
    {
        // An unknown type yields default(KeyCode), which is KeyCode.None.
        setting.HotkeyMap.TryGetValue(keyType, out var keyCode);
        return keyCode;
    }

    public static KeyCode GetHotKeyCode(HotkeyType keyType)
    {
        return GetHotKeyCode(keyType.FastToString((int)keyType));
    }

    /// <summary>
    /// Every HotkeyType name must be a DefaultKeyMap key, or the indexer throws. It overwrites all
    /// bindings, also turns EightDirection back on, and does not save.
    /// </summary>
    public static void ResetHotKey()
    {
        Array enumArray = Enum.GetValues(typeof(HotkeyType));
        foreach (HotkeyType item in enumArray)
        {
            string key = item.ToString();
            setting.HotkeyMap[key] = DefaultKeyMap[key];
        }
        setting.EightDirection = true;
    }
}

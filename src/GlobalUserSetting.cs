/*
 * Holds the player's global preferences, hotkeys, guide flags, prompt switches, mod timestamps and
 * a color tag cache as one serializable object. A brand-new object gets its defaults from Init,
 * while Convert rebuilds one from a LitJson wrapper and supplies a default for most absent fields.
 * Resolution and FullscreenMode are indexes into GlobalUserSettingManager's ResolutionList and
 * FullScreenList, so those lists must be filled before InitResolution or IsFullScreen run. The mod
 * time, load time and prompt accessors tolerate a null map on read and create it on first write;
 * only SetLastLoadTime saves the file at once.
 */
using Custom;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GlobalUserSetting
{
    public float SoundVolume;

    public float MusicVolume;

    public float FontSize = 20.0f;

    public int ArchiveInterval;

    /// <summary>
    /// Index into GlobalUserSettingManager.FullScreenList: 0 is FullScreenWindow and 1 is Windowed.
    /// </summary>
    public int FullscreenMode;

    /// <summary>
    /// Index into GlobalUserSettingManager.ResolutionList, chosen by InitResolution or read from
    /// saved data; Initialization recomputes it when it is past the end of the list.
    /// </summary>
    public int Resolution;

    public bool AutoSave;

    public bool EightDirection;

    public bool ShowCharacterGroup;

    public bool HideCharacterImage;

    public bool AutoPutInStorage;

    public bool AutoPickItem;

    public bool AutoUseHanjing;

    public bool DisableCameraFollow;

    public bool AttackConfirm;

    public bool IgnoreLifeSpan;

    public bool AutoHidePanelBattleOver;

    public bool HideBattleRecord;

    /// <summary>
    /// （快捷键）Type => KeyCode
    /// </summary>
    public Dictionary<string, KeyCode> HotkeyMap;

    /// <summary>
    /// （新手引导）引导Id=>是否已读取
    /// </summary>
    public Dictionary<int, bool> GuideMap;

    /// <summary>
    /// （创意工坊）ModId => LastTime
    /// </summary>
    public Dictionary<ulong, long> ModLastOpenTimeMap;

    /// <summary>
    /// （管理界面）ModId => LastTime
    /// </summary>
    public Dictionary<string, long> LastLoadTimeMap;

    /// <summary>
    /// Returns 0 both when the map was never created and when the id has no entry, because
    /// TryGetValue leaves val at its default.
    /// </summary>
    public long GetModLastOpenTime(ulong id)
    {
        if (null == ModLastOpenTimeMap)
        {
            return 0;
        }
        ModLastOpenTimeMap.TryGetValue(id, out long val);
        return val;
    }

    /// <summary>
    /// Stamps the id with Util.GetTimeStampValue and creates the map on first use; unlike
    /// SetLastLoadTime, it does not save.
    /// </summary>
    public void SetModLastOpenTime(ulong id)
    {
        if (null == ModLastOpenTimeMap)
        {
            ModLastOpenTimeMap = new Dictionary<ulong, long>();
        }
        ModLastOpenTimeMap[id] = Util.GetTimeStampValue();
    }

    public long GetLastLoadTime(string id)
    {
        if (null == LastLoadTimeMap)
        {
            return 0;
        }
        LastLoadTimeMap.TryGetValue(id, out long val);
        return val;
    }

    /// <summary>
    /// Uses the same lookup and stamping as the mod-open pair, but keyed by string and followed by
    /// an immediate save. GlobalUserSettingManager.Save writes the manager's own setting object, so
    /// the change is persisted only when this method is called on that object.
    /// </summary>
    public void SetLastLoadTime(string id)
    {
        if (null == LastLoadTimeMap)
        {
            LastLoadTimeMap = new Dictionary<string, long>();
        }
        LastLoadTimeMap[id] = Util.GetTimeStampValue();
        GlobalUserSettingManager.Save();
    }

    /// <summary>
    /// （弹窗提示开关）
    /// </summary>
    public Dictionary<int, bool> PromptSwitchMap;

    /// <summary>
    /// A null map means every prompt is on, but once the map exists a missing type reads as off,
    /// because TryGetValue leaves isOn false; Convert relies on this when it removes EscortAgency
    /// to switch that prompt off.
    /// </summary>
    public bool IsPromptOn(PromptType type)
    {
        if (null == PromptSwitchMap)
        {
            return true;
        }
        PromptSwitchMap.TryGetValue((int)type, out bool isOn);
        return isOn;
    }

    public void SetPromptSwtich(PromptType type, bool value)
    {
        if (null == PromptSwitchMap)
        {
            PromptSwitchMap = new Dictionary<int, bool>();
        }
        PromptSwitchMap[(int)type] = value;
    }

    /// <summary>
    /// 自定义颜色替换相关数据,色号为key
    /// </summary>
    public Dictionary<string, string> ColorTagsMap;

    /// <summary>
    /// Builds and caches the opening rich-text color tag for each hex string, e.g. "#FF0000" gives
    /// "&lt;color=#FF0000&gt;". ColorTagsMap must be non-null here; Init and Convert both set it.
    /// </summary>
    public string GetColorTagPrefix(string colorHex)
    {
        if (!ColorTagsMap.TryGetValue(colorHex, out string prefix))
        {
            prefix = $"<color={colorHex}>";
            ColorTagsMap[colorHex] = prefix;
        }
        return prefix;
    }

    /// <summary>
    /// Throws if FullscreenMode is outside 0..1, the range of FullScreenList after Initialization;
    /// index 0 counts as full screen and index 1 as windowed.
    /// </summary>
    public bool IsFullScreen() 
    {
        return GlobalUserSettingManager.FullScreenList[FullscreenMode] != FullScreenMode.Windowed;
    }

    /// <summary>
    /// Playback uses half the stored value, e.g. a MusicVolume of 0.5 becomes 0.25.
    /// </summary>
    public float GetAvailableMusicVolume()
    {
        return MusicVolume * 0.5f;
    }

    /// <summary>
    /// Sets the defaults for a brand-new settings object. HotkeyMap and GuideMap stay null here and
    /// are filled afterwards by GlobalUserSettingManager.Initialization. InitResolution needs the
    /// manager's ResolutionList to be built already.
    /// </summary>
    public void Init()
    {
        SoundVolume = 0.5f;
        MusicVolume = 0.5f;
        AutoPickItem = false;
        AutoSave = true;
        FontSize = 20.0f;
        ArchiveInterval = 10;
        FullscreenMode = 0;
        EightDirection = true;
        ShowCharacterGroup = true;
        AutoPutInStorage = true;
        AutoUseHanjing = false;
        DisableCameraFollow = false;
        AttackConfirm = true;
        ColorTagsMap = new Dictionary<string, string>();
        InitResolution();
    }

    /// <summary>
    /// Picks the ResolutionList index that matches the screen's width, height and refresh rate
    /// exactly. Failing that, it takes the last index with the same size but a different rate, and
    /// failing that, index 0. A 1920x1080 screen at 144 Hz has 1920x1080 at 60 Hz (index 4) and at
    /// 144 Hz (index 11), so 11 is chosen. At 50 Hz, only index 4 shares the size, so 4 is used.
    /// </summary>
    public void InitResolution()
    {
        int minRefreshDelta = 0;
        Resolution = -1;
        for (int i = 0; i < GlobalUserSettingManager.ResolutionList.Count; i++)
        {
            UnityEngine.Resolution resolution = GlobalUserSettingManager.ResolutionList[i];
            if (Screen.currentResolution.width == resolution.width && Screen.currentResolution.height == resolution.height)
            {
                if (Screen.currentResolution.refreshRate == resolution.refreshRate)
                {
                    Resolution = i;
                    break;
                }
                else
                {
                    // Holds the latest index whose size matches but whose rate differs; later
                    // matches overwrite earlier ones.
                    minRefreshDelta = i;
                }
            }
        }

        // With no exact match, this falls back to the same-size index, or to 0 if no size matched.
        if (Resolution == -1)
        {
            Resolution = minRefreshDelta;
        }
    }

    /// <summary>
    /// Hook the manager calls after each load or creation; it has an empty body.
    /// </summary>
    public void OnLoad()
    {
    }

    /// <summary>
    /// Builds a setting from a LitJson wrapper and returns null for null input. Each scalar takes
    /// the stored value when its key exists. Most fall back to the same defaults as Init, and a few
    /// booleans stay false.
    /// </summary>
    public static GlobalUserSetting Convert(IJsonWrapper input)
    {
        if (null == input)
        {
            return null;
        }
        // GuideMap and HotkeyMap start empty, so they are non-null even when the JSON lacks those
        // keys.
        var globalUserSetting = new GlobalUserSetting()
        {
            GuideMap = new Dictionary<int, bool>(),
            HotkeyMap = new Dictionary<string, KeyCode>(),
        };
        if (input.TryGetData("SoundVolume", out var data))
        {
            globalUserSetting.SoundVolume = ((float)(data.GetDouble()));
        }
        else
        {
            globalUserSetting.SoundVolume = 0.5f;
        }
        if (input.TryGetData("MusicVolume", out data))
        {
            globalUserSetting.MusicVolume = ((float)(data.GetDouble()));
        }
        else
        {
            globalUserSetting.MusicVolume = 0.5f;
        }

        if (input.TryGetData("FontSize", out data))
        {
            globalUserSetting.FontSize = ((float)(data.GetDouble()));
        }
        else
        {
            globalUserSetting.FontSize = 20.0f;
        }

        
        if (input.TryGetData("ArchiveInterval", out data))
        {
            globalUserSetting.ArchiveInterval = ((int)(data.GetInt()));

        }
        else
        {
            globalUserSetting.ArchiveInterval = 10;
        }

        if (input.TryGetData("FullscreenMode", out data))
        {
            globalUserSetting.FullscreenMode = ((int)(data.GetInt()));

        }
        else
        {
            globalUserSetting.FullscreenMode = 0;
        }

        if (input.TryGetData("Resolution", out data))
        {
            globalUserSetting.Resolution = ((int)(data.GetInt()));

        }
        else
        {
            // Default index 4 is 1920x1080 at 60 Hz in the manager's ResolutionList, whereas Init
            // derives the index from the current screen.
            globalUserSetting.Resolution = 4;
        }

        if (input.TryGetData("AutoSave", out data))
        {
            globalUserSetting.AutoSave = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.AutoSave = true;
        }

        if (input.TryGetData("EightDirection", out data))
        {
            globalUserSetting.EightDirection = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.EightDirection = true;
        }

        if (input.TryGetData("ShowCharacterGroup", out data))
        {
            globalUserSetting.ShowCharacterGroup = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.ShowCharacterGroup = true;
        }

        // HideCharacterImage, AutoPickItem, AutoUseHanjing and DisableCameraFollow have no else
        // branch and keep false when absent.
        if (input.TryGetData("HideCharacterImage", out data))
        {
            globalUserSetting.HideCharacterImage = (data.GetBoolean());
        }

        if (input.TryGetData("AutoPutInStorage", out data))
        {
            globalUserSetting.AutoPutInStorage = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.AutoPutInStorage = true;
        }

        if (input.TryGetData("AutoPickItem", out data))
        {
            globalUserSetting.AutoPickItem = (data.GetBoolean());
        }
        if (input.TryGetData("AutoUseHanjing", out data))
        {
            globalUserSetting.AutoUseHanjing = (data.GetBoolean());
        }
        if (input.TryGetData("DisableCameraFollow", out data))
        {
            globalUserSetting.DisableCameraFollow = (data.GetBoolean());
        }

        if (input.TryGetData("AttackConfirm", out data))
        {
            globalUserSetting.AttackConfirm = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.AttackConfirm = true;
        }

        if (input.TryGetData("IgnoreLifeSpan", out data))
        {
            globalUserSetting.IgnoreLifeSpan = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.IgnoreLifeSpan = false;
        }

        if (input.TryGetData("AutoHidePanelBattleOver", out data))
        {
            globalUserSetting.AutoHidePanelBattleOver = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.AutoHidePanelBattleOver = false;
        }

        if (input.TryGetData("HideBattleRecord", out data))
        {
            globalUserSetting.HideBattleRecord = (data.GetBoolean());
        }
        else
        {
            globalUserSetting.HideBattleRecord = false;
        }
        if (input.TryGetData("HotkeyMap", out data))
        {
            globalUserSetting.HotkeyMap = new Dictionary<string, KeyCode>();
            // Each value is stored as an integer and cast to KeyCode. JSON object keys are
            // strings, so the number-keyed maps below parse them back.
            foreach (DictionaryEntry item in (IDictionary)data)
            {
                globalUserSetting.HotkeyMap.Add((string)item.Key, (KeyCode)((IJsonWrapper)item.Value).GetInt());
            }
        }
        if (input.TryGetData("GuideMap", out data))
        {
            globalUserSetting.GuideMap = new Dictionary<int, bool>();
            foreach (DictionaryEntry item in (IDictionary)data)
            {
                // int.Parse throws on a non-numeric key. Keys that parse to the same number, such
                // as "1" and "01", make Add throw.
                globalUserSetting.GuideMap.Add(int.Parse((string)item.Key), ((IJsonWrapper)item.Value).GetBoolean());
            }
        }
        if (input.TryGetData("ModLastOpenTimeMap", out data))
        {
            globalUserSetting.ModLastOpenTimeMap = new Dictionary<ulong, long>();
            foreach (DictionaryEntry item in (IDictionary)data)
            {
                globalUserSetting.ModLastOpenTimeMap.Add(ulong.Parse((string)item.Key), ((IJsonWrapper)item.Value).GetLong());
            }
        }
        if (input.TryGetData("LastLoadTimeMap", out data))
        {
            globalUserSetting.LastLoadTimeMap = new Dictionary<string, long>();
            foreach (DictionaryEntry item in (IDictionary)data)
            {
                globalUserSetting.LastLoadTimeMap.Add((string)item.Key, ((IJsonWrapper)item.Value).GetLong());
            }
        }

        // Created before the branch so that it is non-null either way, which makes IsPromptOn read
        // missing types as off rather than on.
        globalUserSetting.PromptSwitchMap = new Dictionary<int, bool>();
        if (input.TryGetData("PromptSwitchMap", out data))
        {
            foreach (DictionaryEntry item in (IDictionary)data)
            {
                globalUserSetting.PromptSwitchMap.Add(int.Parse((string)item.Key), ((IJsonWrapper)item.Value).GetBoolean());
            }
        }
        else
        {
            // With no saved map, every PromptType starts on. Then, if the separate
            // ShowEscortAgencyPropmt flag is false, EscortAgency is removed so that IsPromptOn
            // reports it off.
            Array array = Enum.GetValues(typeof(PromptType));
            foreach (int item in array)
            {
                globalUserSetting.PromptSwitchMap.Add(item, true);
            }

            bool isShowEscortAgencyPropmt = true;
            if (input.TryGetData("ShowEscortAgencyPropmt", out data))
            {
                isShowEscortAgencyPropmt = data.GetBoolean();
            }

            if (!isShowEscortAgencyPropmt)
            {
                globalUserSetting.PromptSwitchMap.Remove((int)PromptType.EscortAgency);
            }
        }

        // Always a fresh map seeded with any saved tags, so GetColorTagPrefix can use it without a
        // null check.
        globalUserSetting.ColorTagsMap = new Dictionary<string, string>();
        if (input.TryGetData("ColorTagsMap", out data))
        {
            foreach (DictionaryEntry item in (IDictionary)data)
            {
                globalUserSetting.ColorTagsMap.Add((string)item.Key, ((IJsonWrapper)item.Value).GetString());
            }
        }
        return globalUserSetting;
    }
}

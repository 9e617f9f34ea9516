using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SettingsTests
{
    readonly BootedGame game;
    public SettingsTests(BootedGame game) { this.game = game; }

    [Fact]
    public void AChangedHotKeyAndSettingAreSavedAndLoadedBack()
    {
        GlobalUserSetting setting = GlobalUserSettingManager.Setting;
        Assert.Equal(KeyCode.M, GlobalUserSettingManager.GetHotKeyCode(HotkeyType.MiniMap));
        setting.HotkeyMap[HotkeyType.MiniMap.ToString()] = KeyCode.N;
        float volume = setting.MusicVolume;
        setting.MusicVolume = 0.25f;
        GlobalUserSettingManager.Save();
        setting.HotkeyMap[HotkeyType.MiniMap.ToString()] = KeyCode.M;
        setting.MusicVolume = volume;

        string path = FileUtil.UserDataDir + GlobalUserSettingManager.DataPath;
        Assert.True(File.Exists(path));
        Assert.StartsWith(Path.GetFullPath(Engine.DataFolder), Path.GetFullPath(path));
        var loaded = JsonMapper.ToObject<GlobalUserSetting>(path, false);
        Assert.Equal(KeyCode.N, loaded.HotkeyMap[HotkeyType.MiniMap.ToString()]);
        Assert.Equal(0.25f, loaded.MusicVolume);
        GlobalUserSettingManager.Save();
    }
}

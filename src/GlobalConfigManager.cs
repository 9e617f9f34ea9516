/// <summary>
/// Holds process-wide static flags, with a Reset that restores most of them before a game starts,
/// and a three-part version number that GlobalConfigManager packs into one integer for comparison
/// through ConvertVersion.
/// </summary>
public class GameTempValue
{
    public static bool EditorMode = false;
    public static bool ModMode = false;
    /// <summary>
    /// Pressed ESC to ignore continue click.
    /// </summary>
    public static bool CanCancel = true;
    public static bool IsOverture = false;
    public static bool PreventTriggerMoveEvent = false;

    public static bool PressBackpackBtn = false;
    public static bool EndingGame = false;
    public static bool DisableMouse1 = false;
    public static bool SaveFileLoaded = false;

    /// <summary>
    /// 每次游戏开始前，重置静态值
    /// </summary>
    public static void Reset()
    {
        // SaveFileLoaded is the one flag Reset leaves untouched.
        DisableMouse1 = false;
        EndingGame = false;
        PressBackpackBtn = false;
        EditorMode = false;
        ModMode = false;
        CanCancel = true;
        IsOverture = false;
        PreventTriggerMoveEvent = false;
    }
}

public class GlobalConfig
{
    public int MainVersion;
    public int FunctionVersion;
    public int FixVersion;

    public override string ToString()
    {
        return $"{MainVersion.ToString()}.{FunctionVersion.ToString()}.{FixVersion.ToString()}";
    }

    public int GetVersion()
    {
        return GlobalConfigManager.ConvertVersion(MainVersion, FunctionVersion, FixVersion);
    }
}

public static class GlobalConfigManager
{
    /// <summary>
    /// 将三位版本号转换为整数，方便比较大小；
    /// </summary>
    public static int ConvertVersion(int main, int function, int fix)
    {
        // Example: version 0.6.17 becomes 0*1000000 + 6*1000 + 17 = 6017; ordering by this number
        // holds only while the function and fix parts stay below 1000.
        return main * 1000 * 1000 + function * 1000 + fix;
    }

    /// <summary>
    /// 这里写版本号
    /// </summary>
    public static GlobalConfig VersionConfig = new GlobalConfig {
        MainVersion = 0,
        FunctionVersion = 6,
        FixVersion = 17
    };
}

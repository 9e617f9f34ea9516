using System;

/// <summary>
/// 界面设置标志
/// </summary>
[Flags]
public enum PanelSettingFlags
{
    /// <summary>
    /// 使用时启用阻断器
    /// </summary>
    EnableBlocker = 1 << 0,

    /// <summary>
    /// 使用时将记录框置顶
    /// </summary>
    ShowRecord = 1 << 1
}

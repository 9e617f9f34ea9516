/*
 * Shared timing and display constants for the editable animation tools, with frames counted at 60
 * per second.
 */
using UnityEngine;

public static class EditableAnimConsts
{
    public const string NativeAnimDir = "NativeAnim"; // 原生动画根文件夹
    public const float FrameLength = 1.0f / 60.0f; // 帧长度（秒）
    public static Vector2 AnimRange = new Vector2(6, 6); // 动画可分配范围, 在此范围外被判定为需要重新分配动画空间
    public static Color NormalFrameColor = Color.blue; // 默认帧颜色
    public static Color SelectFrameColor = Color.yellow; // 选中帧颜色
    public static Color PlayingFrameColor = Color.red; // 播放时帧颜色
    public static Color ChangedColor = new Color(1, 0, 0, 0.4f); // 有改动的时候的颜色
    public static Color NormalColor = new Color(1, 1, 1, 0.4f); // 没改动的时候的颜色
    public const int ShowTimelineFrameCount = 121; // 显示的帧上限次数（一秒为单位）
    /// <summary>
    /// 121 frames of 1/60 s give about 2.017 s of timeline.
    /// </summary>
    public const float ShowTimelineFrameLength = ShowTimelineFrameCount * FrameLength; // 显示的时间，识界编辑器的时间轴的最大显示时间
    /// <summary>
    /// Frames 0 to 120 fill the 121 timeline slots, so a clip holds up to 2 s.
    /// </summary>
    public const int MaxFrameCount = ShowTimelineFrameCount - 1; // 一个动画的最大帧数
}

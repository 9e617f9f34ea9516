/// <summary>
/// Holds a UI layer's root transform and canvas, plus a serializable panel setting with a layer
/// number and two flag masks, where the disabled mask overrides the enabled one.
/// </summary>
public class UILayer
{
    public UnityEngine.Transform layerTrans; //UI根节点组件
    public UnityEngine.Canvas canvas;        //UI根节点Canvas组件
}

[System.Serializable]
public struct PanelDynamicSetting {
    public const int FlagsCount = 2;

    public int Layer;
    public PanelSettingFlags EnabledFlags; //开启次级设置标记位
    public PanelSettingFlags DisabledFlags;//关闭次级设置标记位

    /// <summary>
    /// A flag in both masks counts as off, so disabling wins.
    /// </summary>
    public bool IsSettingEffective(PanelSettingFlags flag) {
        if(this.DisabledFlags.HasFlag(flag)) return false;
        return this.EnabledFlags.HasFlag(flag);
    }

    /// <summary>
    /// True when the flag appears in either mask, whether it is on or off.
    /// </summary>
    public bool HasFlag(PanelSettingFlags flag) {
        return (this.EnabledFlags & flag) == flag || (this.DisabledFlags & flag) == flag;
    }

    /// <summary>
    /// Only adds bits and never clears them, so enabling a flag after disabling it still leaves it
    /// ineffective.
    /// </summary>
    public void EnableFlag(PanelSettingFlags flag, bool enable) {
        if(enable) {
            this.EnabledFlags |= flag;
        } else {
            this.DisabledFlags |= flag;
        }
    }
}

// Stand-in for NGUI's RealTime: time that ignores the time scale.
using UnityEngine;

public static class RealTime
{
    /// <summary>Seconds since the last frame, not scaled by Time.timeScale.</summary>
    public static float deltaTime => Time.unscaledDeltaTime;
}

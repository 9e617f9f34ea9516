using UnityEngine;

/// <summary>
/// A countdown of TimeCost time units measured from StartTime.
/// </summary>
public class CountdownData
{
    /// <summary>
    /// 开始时间
    /// </summary>
    public double StartTime;
    /// <summary>
    /// 花费的时间
    /// </summary>
    public double TimeCost;
}

/*
 * Plain data holders for intruder rewards, prestige levels, enrollment factors and school events,
 * plus WorkData, which tracks one disciple's work assignments. WorkData clamps its progress and
 * broadcasts every change, and its two queries look up dispatch info keyed by the weekly schedule
 * type.
 */
using System.Collections.Generic;

public class IntruderInfo
{
    public int BonusPrestige;
    public int ContrastValue;
    /// <summary>
    /// Keys here are strings, while SystemIntruderInfo keys the same kind of data by int.
    /// </summary>
    public Dictionary<string, IntruderData> IntruderDataMap;
}

public class SystemIntruderInfo
{
    public int BonusPrestige; // 奖励的声望
    public int RequirePrestige; // 领取奖励需要的声望
    public Dictionary<int, IntruderData> IntruderDataMap;
}

public class PrestigeInfo
{
    public int Level;
    public int NameID;
    public int MaxPrestige;
    /// <summary>
    /// A float array is used, so its length and meaning come from whoever fills it.
    /// </summary>
    public float[] DiscipleCountProbability;
}

public class EnrollAction
{
    public float Factor;
    public int BaseFavor;
}

/// <summary>
/// 门派事件数据
/// </summary>
public class SchoolEvent
{
    /// <summary>
    /// 事件注册标识
    /// </summary>
    public string ID;

    /// <summary>
    /// 事件概率初始权值
    /// </summary>
    public int Weight;

    /// <summary>
    /// 事件名
    /// </summary>
    public string Name;

    /// <summary>
    /// 杀手事件触发ID
    /// </summary>
    public string TriggerID;

    /// <summary>
    /// 程序调用函数名（动态函数不成立）
    /// </summary>
    public string FunctionName;

    /// <summary>
    /// 触发限定时间
    /// </summary>
    public int Interval;

    public string Catalog;
}

public class WorkData
{
    public int ChrID;                     // 弟子ID
    public DispatchType Dispatch;           // 派遣工作
    public DispatchType Schedule;           // 周程工作
    public int ScheduleBuildingID;        // 周程工作绑定建筑ID
    public int DispatchBuildingID;        // 派遣工作绑定建筑ID

    private float progress;
    public float Progress
    {
        get
        {
            return progress;
        }

        set
        {
            // Clamping keeps progress within 0 to 1, so setting 1.3 stores 1.0, and 1.0 is what
            // listeners receive.
            progress = UnityEngine.Mathf.Clamp(value, 0.0f, 1.0f);
            // Fires on every assignment, even when the clamped value is unchanged, and passes
            // ChrID with the stored value.
            EventDispatcher.Broadcast("Character.UpdateProgrees", ChrID, progress);
        }
    }                // 派遣工作进度
    public bool OffWork;                  // 是否下工(在派遣中无效)

    /// <summary>
    /// 是否能派遣
    /// </summary>
    /// <returns></returns>
    public bool Dispatchable()
    {
        // The lookup key is the Schedule type cast to int, not the Dispatch field.
        var info = CharacterModel.Instance.GetDispatchInfo((int)this.Schedule);

        return info.CanDispatch;
    }

    /// <summary>
    /// 是否在学堂派遣
    /// </summary>
    /// <returns></returns>
    public bool WorkingInSchool()
    {
        var info = CharacterModel.Instance.GetDispatchInfo((int)this.Schedule);

        return info.InSchool;
    }
}

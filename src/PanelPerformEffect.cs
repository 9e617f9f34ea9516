using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class PerformEffectConfig
{
    /// <summary>
    /// 方便查看调整顺序
    /// </summary>
    public int SortId;
    
    /// <summary>
    /// 词条名称
    /// </summary>
    public string Name;
    
    /// <summary>
    /// 效果描述
    /// </summary>
    public string Desc;
    
    /// <summary>
    /// 词条限制说明
    /// </summary>
    public string ValueDesc;

    /// <summary>
    /// 必须指定目标
    /// </summary>
    public bool RequireTarget;
    
    /// <summary>
    /// 生效相的时点
    /// </summary>
    public AttackEffectTriggerTypeFlag RequireTriggerType;

    /// <summary>
    /// Which of the Int or Float bounds below applies is not determined by the code shown.
    /// </summary>
    public bool IsFactorValue;
    
    public int MinInt;

    public int MaxInt;
    
    public float MinFloat;
    
    public float MaxFloat;
}

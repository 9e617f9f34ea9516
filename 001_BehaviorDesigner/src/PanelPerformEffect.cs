using System;
using Custom.Data;
using Custom.Game;
using DG.Tweening;
using GameData;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

[Flags]
public enum AttackEffectTriggerTypeFlag
{
    /// <summary>
    /// 出招前
    /// </summary>
    MoveCastPre = 1 << 0,
    /// <summary>
    /// 出招前2
    /// </summary>
    MoveCastPre2 = 1 << 1,
    /// <summary>
    /// 出招后
    /// </summary>
    MoveCastPost = 1 << 2,
    /// <summary>
    /// 出招后2
    /// </summary>
    MoveCastPost2 = 1 << 3,
    /// <summary>
    /// 命中前
    /// </summary>
    MoveHitPre = 1 << 4,
    /// <summary>
    /// 命中后
    /// </summary>
    MoveHitPost = 1 << 5,
    /// <summary>
    /// 修正伤害结果
    /// </summary>
    AdjustDamageResult = 1 << 6,
    /// <summary>
    /// 下一轮开始
    /// </summary>
    RoundBegin = 1 << 7,
}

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

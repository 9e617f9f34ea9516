/*
 * Serializable animation clip: a name, playback length and speed, a loop flag, and keyframe curves
 * for the sprite's transform, image and colour, five slot transforms and named event frames. Both
 * constructors and Clear give every curve field a fresh empty instance, so code that samples or
 * copies curves never meets a null curve. The FXData constructor then fills only the three sprite
 * curves the two types share. CopyTo writes into another clip's existing curve objects rather than
 * replacing them.
 */
using System;

[Serializable]
public class AnimData : IEditableData, IEditableAsset
{
    // 静态字段
    public string Name;
    /// <summary>
    /// IsNative and ModId are excluded from serialization, so a deserialized clip has them at their
    /// defaults of false and 0.
    /// </summary>
    [NonSerialized]
    public bool IsNative;
    [NonSerialized]
    public ulong ModId;
    public bool CirCle;
    public float Length;
    public float Speed;

    // 动态字段
    public TransformCurve SpriteTrans;
    public SpriteFrameCurve SpriteCurve;
    public ColorFrameCurve ColorCurve;

    // Trans
    public TransformCurve UpHurtSlotTrans;
    public TransformCurve MiddleHurtSlotTrans;
    public TransformCurve DownHurtSlotTrans;
    public TransformCurve HitEffectSlotTrans;
    public TransformCurve EnvEffectSlotTrans;
    public EventFrameCurve EventCurve;

    public bool _Native => IsNative;
    public ulong _ModId => ModId;
    /// <summary>
    /// Native clips use the bare name and others are prefixed with the mod id, so ModId 42 and Name
    /// "Slash" give "42-Slash".
    /// </summary>
    public string LongName => IsNative ? Name : $"{ModId}-{Name}";

    /// <summary>
    /// 创建新的空动画
    /// </summary>
    public AnimData(string name)
    {
        Name = name;
        Length = 0;
        Speed = 1;
        SpriteTrans = new TransformCurve();
        SpriteCurve = new SpriteFrameCurve();
        ColorCurve = new ColorFrameCurve();
        UpHurtSlotTrans = new TransformCurve();
        MiddleHurtSlotTrans = new TransformCurve();
        DownHurtSlotTrans = new TransformCurve();
        HitEffectSlotTrans = new TransformCurve();
        EnvEffectSlotTrans = new TransformCurve();
        EventCurve = new EventFrameCurve();
    }

    /// <summary>
    /// 通过特效数据创建
    /// </summary>
    public AnimData(FXData other)
    {
        Name = other.Name;
        Length = other.Length;
        Speed = other.Speed;
        SpriteTrans = new TransformCurve();
        SpriteCurve = new SpriteFrameCurve();
        ColorCurve = new ColorFrameCurve();
        UpHurtSlotTrans = new TransformCurve();
        MiddleHurtSlotTrans = new TransformCurve();
        DownHurtSlotTrans = new TransformCurve();
        HitEffectSlotTrans = new TransformCurve();
        EnvEffectSlotTrans = new TransformCurve();
        EventCurve = new EventFrameCurve();

        // Only the sprite transform, image and colour curves come from the effect. Slot transforms
        // and events stay empty, and CirCle stays false because the effect's IsLoop is not read.
        other.SpriteTrans.CopyTo(SpriteTrans);
        other.SpriteCurve.CopyTo(SpriteCurve);
        other.ColorCurve.CopyTo(ColorCurve);
    }

    /// <summary>
    /// Overwrites the target in place and does not copy ModId; each curve's CopyTo needs the
    /// target's curve objects to exist, which the constructors guarantee.
    /// </summary>
    public void CopyTo(AnimData other)
    {
        other.Name = Name;
        other.IsNative = IsNative;
        other.CirCle = CirCle;
        other.Length = Length;
        other.Speed = Speed;
        SpriteTrans.CopyTo(other.SpriteTrans);
        SpriteCurve.CopyTo(other.SpriteCurve);
        ColorCurve.CopyTo(other.ColorCurve);
        UpHurtSlotTrans.CopyTo(other.UpHurtSlotTrans);
        MiddleHurtSlotTrans.CopyTo(other.MiddleHurtSlotTrans);
        DownHurtSlotTrans.CopyTo(other.DownHurtSlotTrans);
        HitEffectSlotTrans.CopyTo(other.HitEffectSlotTrans);
        EnvEffectSlotTrans.CopyTo(other.EnvEffectSlotTrans);
        EventCurve.CopyTo(other.EventCurve);
    }

    /// <summary>
    /// Resets Length and swaps in new empty curves while keeping Name, Speed and CirCle; any
    /// outside reference to an old curve object no longer affects this clip.
    /// </summary>
    public void Clear()
    {
        Length = 0;
        SpriteTrans = new TransformCurve();
        SpriteCurve = new SpriteFrameCurve();
        ColorCurve = new ColorFrameCurve();
        UpHurtSlotTrans = new TransformCurve();
        MiddleHurtSlotTrans = new TransformCurve();
        DownHurtSlotTrans = new TransformCurve();
        HitEffectSlotTrans = new TransformCurve();
        EnvEffectSlotTrans = new TransformCurve();
        EventCurve = new EventFrameCurve();
    }
}

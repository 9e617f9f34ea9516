/*
 * Serializable effect clip: a name, length, speed, loop flag, sorting-order offset, and the sprite
 * transform, image and colour curves. It mirrors AnimData without slot or event curves. Each of
 * the two types has a constructor that copies these three shared curves from the other.
 */
using System;

[Serializable]
public class FXData : IEditableData, IEditableAsset
{
    // 静态字段
    public string Name;
    [NonSerialized]
    public bool IsNative;
    [NonSerialized]
    public ulong ModId;
    public bool IsLoop;
    public float Length;
    public float Speed;
    public int SortingOrderOffset;

    // 动态字段
    public TransformCurve SpriteTrans;
    public SpriteFrameCurve SpriteCurve;
    public ColorFrameCurve ColorCurve;

    public bool _Native => IsNative;
    public ulong _ModId => ModId;
    public string LongName => IsNative ? Name : $"{ModId}-{Name}";

    /// <summary>
    /// 创建新的空特效
    /// </summary>
    public FXData(string ID)
    {
        Name = ID;
        Length = 0;
        Speed = 1;
        SpriteTrans = new TransformCurve();
        SpriteCurve = new SpriteFrameCurve();
        ColorCurve = new ColorFrameCurve();
    }

    /// <summary>
    /// 通过动画数据创建
    /// </summary>
    public FXData(AnimData other)
    {
        Name = other.Name;
        Length = other.Length;
        Speed = other.Speed;
        SpriteTrans = new TransformCurve();
        SpriteCurve = new SpriteFrameCurve();
        ColorCurve = new ColorFrameCurve();

        // IsLoop and SortingOrderOffset keep their defaults of false and 0, since the clip's
        // CirCle is not read.
        other.SpriteTrans.CopyTo(SpriteTrans);
        other.SpriteCurve.CopyTo(SpriteCurve);
        other.ColorCurve.CopyTo(ColorCurve);
    }

    /// <summary>
    /// SortingOrderOffset and ModId are not copied.
    /// </summary>
    public void CopyTo(FXData other)
    {
        other.Name = Name;
        other.IsNative = IsNative;
        other.IsLoop = IsLoop;
        other.Length = Length;
        other.Speed = Speed;
        SpriteTrans.CopyTo(other.SpriteTrans);
        SpriteCurve.CopyTo(other.SpriteCurve);
        ColorCurve.CopyTo(other.ColorCurve);
    }

    /// <summary>
    /// Only Length and the curves are reset; Name, Speed, IsLoop and SortingOrderOffset are kept.
    /// </summary>
    public void Clear()
    {
        Length = 0;
        SpriteTrans = new TransformCurve();
        SpriteCurve = new SpriteFrameCurve();
        ColorCurve = new ColorFrameCurve();
    }
}

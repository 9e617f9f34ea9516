/*
 * Keyframe curves for the editable animations, keyed by integer frame index at 60 frames per
 * second. FrameCurve keeps its keys in FrameList, flattens them into two parallel serialized lists
 * before Unity serializes, and rebuilds FrameList after loading. Sample finds the keys around a
 * time and blends them with Lerp, which steps in the base class and interpolates in the vector,
 * rotation and colour subclasses. TransformCurve groups position, rotation and scale curves, and
 * EventFrameCurve adds a frame-to-name lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpriteFrameData
{
    public string FullName;
    [NonSerialized]
    public AnimSprite Sprite;
}

[Serializable]
public class FrameData<T> : IComparable<FrameData<T>>
{
    public int FrameIndex;
    public T Value;

    /// <summary>
    /// Ordering by FrameIndex lets FrameList.Sort put keys into the ascending order that Sample
    /// needs.
    /// </summary>
    public int CompareTo(FrameData<T> other)
    {
        return FrameIndex.CompareTo(other.FrameIndex);
    }
}

public class FrameCurve<T> : IFrameCurve, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<int> FrameIndices;
    [SerializeField]
    private List<T> FrameValues;
    public List<FrameData<T>> FrameList;

    public FrameCurve()
    {
        FrameList = new List<FrameData<T>>();
    }

    /// <summary>
    /// FrameIndices and FrameValues are kept parallel, so entry i of each describes the same key.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (FrameIndices == null)
            FrameIndices = new List<int>();
        else
            FrameIndices.Clear();

        if (FrameValues == null)
            FrameValues = new List<T>();
        else
            FrameValues.Clear();

        foreach (var frame in FrameList)
        {
            FrameIndices.Add(frame.FrameIndex);
            FrameValues.Add(frame.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        if (FrameList == null)
            FrameList = new List<FrameData<T>>();
        else
            FrameList.Clear();

        // Pairs are rebuilt by position over the length of FrameIndices, so FrameValues needs at
        // least as many entries.
        var count = FrameIndices.Count;
        for (var i = 0; i < count; i++)
        {
            FrameList.Add(new FrameData<T>() { FrameIndex = FrameIndices[i], Value = FrameValues[i] });
        }
    }

    /// <summary>
    /// Builds a new list of new key objects, but values are assigned as they are, so reference
    /// values such as SpriteFrameData or strings are shared with the source.
    /// </summary>
    public void CopyTo(FrameCurve<T> other)
    {
        other.FrameList = new List<FrameData<T>>(FrameList.Count);
        for (int count = FrameList.Count, i = 0; i < count; i++)
        {
            other.FrameList.Add(new FrameData<T>() { FrameIndex = FrameList[i].FrameIndex, Value = FrameList[i].Value });
        }
    }

    public void Clear()
    {
        FrameList.Clear();
    }

    /// <summary>
    /// Step interpolation: the earlier key's value holds until the next key is reached, which suits
    /// sprite and event curves.
    /// </summary>
    public virtual T Lerp(T from, T to, float lerp)
    {
        return lerp >= 1 ? to : from;
    }

    /// <summary>
    /// Expects FrameList in ascending FrameIndex order. Before the first key it blends from
    /// defaultValue at frame 0, and after the last key it holds the last value. With keys A at 0
    /// and B at 6, time 0.05 s gives frame 3 and a blend factor of (3 - 0) / 6 = 0.5.
    /// </summary>
    public void Sample(float time, out T value, T defaultValue)
    {
        var count = FrameList.Count;
        if (count == 0)
        {
            value = defaultValue;
            return;
        }

        var frameIndex = Mathf.RoundToInt(time / EditableAnimConsts.FrameLength);
        var prevFrame = new FrameData<T>() { FrameIndex = 0, Value = defaultValue };
        for (var i = 0; i < count; i++)
        {
            var frame = FrameList[i];
            if (frame.FrameIndex >= frameIndex)
            {
                // A key at frame 0 is returned as it is, since there is no earlier key to blend
                // from. Otherwise the Max guard keeps the divisor at least 1 when two keys share a
                // frame index.
                if (frame.FrameIndex == 0)
                    value = frame.Value;
                else
                    value = Lerp(prevFrame.Value, frame.Value, (float)(frameIndex - prevFrame.FrameIndex) / Mathf.Max(1, frame.FrameIndex - prevFrame.FrameIndex));
                return;
            }
            prevFrame = frame;
        }
        value = prevFrame.Value;
    }
}

[Serializable]
public class Vector3FrameCurve : FrameCurve<Vector3>
{
    public Vector3FrameCurve()
    {
        FrameList = new List<FrameData<Vector3>>();
    }

    public override Vector3 Lerp(Vector3 from, Vector3 to, float lerp)
    {
        return Vector3.Lerp(from, to, lerp);
    }
}

[Serializable]
public class QuaternionFrameCurve : FrameCurve<Quaternion>
{
    public QuaternionFrameCurve()
    {
        FrameList = new List<FrameData<Quaternion>>();
    }

    public override Quaternion Lerp(Quaternion from, Quaternion to, float lerp)
    {
        return Quaternion.Lerp(from, to, lerp);
    }
}

[Serializable]
public class ColorFrameCurve : FrameCurve<Color>
{
    public ColorFrameCurve()
    {
        FrameList = new List<FrameData<Color>>();
    }

    public override Color Lerp(Color from, Color to, float lerp)
    {
        return Color.Lerp(from, to, lerp);
    }
}

[Serializable]
public class SpriteFrameCurve : FrameCurve<SpriteFrameData>
{
    public SpriteFrameCurve()
    {
        FrameList = new List<FrameData<SpriteFrameData>>();
    }
}

[Serializable]
public class TransformCurve
{
    public Vector3FrameCurve PositionCurve;
    public QuaternionFrameCurve RotationCurve;
    public Vector3FrameCurve ScaleCurve;

    public TransformCurve()
    {
        PositionCurve = new Vector3FrameCurve();
        RotationCurve = new QuaternionFrameCurve();
        ScaleCurve = new Vector3FrameCurve();
    }

    public void CopyTo(TransformCurve other)
    {
        PositionCurve.CopyTo(other.PositionCurve);
        RotationCurve.CopyTo(other.RotationCurve);
        ScaleCurve.CopyTo(other.ScaleCurve);
    }

    public void Clear()
    {
        PositionCurve.Clear();
        RotationCurve.Clear();
        ScaleCurve.Clear();
    }

    /// <summary>
    /// Empty curves yield the rest pose: zero position, identity rotation and unit scale.
    /// </summary>
    public void Sample(float time, out Vector3 pos, out Quaternion rot, out Vector3 sca)
    {
        PositionCurve.Sample(time, out pos, Vector3.zero);
        RotationCurve.Sample(time, out rot, Quaternion.identity);
        ScaleCurve.Sample(time, out sca, Vector3.one);
    }
}

[Serializable]
public class EventFrameCurve : FrameCurve<string>
{
    public Dictionary<int, string> EventDict;

    public EventFrameCurve()
    {
        FrameList = new List<FrameData<string>>();
    }

    /// <summary>
    /// Must run before EventDict is read, since EventDict is null until then; a later key with the
    /// same frame index overwrites an earlier one.
    /// </summary>
    public void LoadEvents()
    {
        EventDict = new Dictionary<int, string>();
        foreach (var frame in FrameList)
        {
            EventDict[frame.FrameIndex] = frame.Value;
        }
    }
}

/*
 * Random ranges built on UnityEngine.Random.
 */
using System;
using Random = UnityEngine.Random;

public struct RandomValueInt
{
    public int Min;
    public int Max;
    public int GetValue()
    {
        // Unity's integer Range excludes its max, so adding 1 makes Max reachable: Min 2 and Max 4
        // give 2, 3 or 4.
        return Random.Range(Min, Max + 1);
    }
}

public struct RandomValueFloat
{
    public float Min;
    public float Max;
    public float GetValue()
    {
        //NOTES 这个实现会使得max被产生的概率略低一点
        return Random.Range(Min, Max);
    }
}

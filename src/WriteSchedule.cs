/*
 * Plain data for one classroom writing task: type, skill, worker, progress.
 */
using UnityEngine;

public class WriteSchedule
{
    public MartialWriteType WriteType;
    public string MartialID;
    public int WorkerChrID;
    public float ElapsedTime;
    public float Progress;
}

/*
 * Static production settings: per-queue maximum count and nested quality-level ratio lists.
 */
using System.Collections.Generic;

public class ProduceGameData : BaseGameData
{
    public int MaxCountPerQueue;
    public List<List<float>> QualityLevelRatios;
}

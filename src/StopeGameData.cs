/*
 * Mine configuration read from game data: per-ore mining thresholds, the prospect threshold, coal
 * chance, special ore table, initial state, and area descriptions with a default area.
 */
using System.Collections.Generic;

public class StopeGameData : BaseGameData
{
	public int ID;

	public int[] JobNameArray;

	public Dictionary<string, int> ThresholdMap;

	public string[] OperationList;

	public int ProspectThreshold;

	public float CoalProbability;

	public string[] SpecialMineTable;

	public string CoalInfoID;

	public float[] SpecialOreWeightTable;

	public StopeData InitData;

	public Dictionary<string, StopeAreaInfo> AreaInfoMap;

	public string DefaultAreaID;
}

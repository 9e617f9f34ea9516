/*
 * Holds region configuration as public fields only: keyed maps of building types, initial region
 * data, region info and demand info, plus interval, wallet-weight and alliance ID values, with no
 * behaviour.
 */
using System.Collections.Generic;
using Custom;
using LitJson;

public class CommonRegionGameData : BaseGameData
{
	public Dictionary<int, BuildingType> RegionBuildingTypeMap;

	public Dictionary<string, CommonRegionData> InitRegionDataMap;

	public Dictionary<string, CommonRegionInfo> RegionInfoMap;

	public int NextRegionID;

	public Dictionary<string, List<string>> ShopRegionListMap;

	public Dictionary<string, CommonRegionDemandInfo> mMapRegionDemandMap;

	/// <summary>
	/// Two-level lookup: a string key selects an inner map whose int keys lead to demand info.
	/// </summary>
	public Dictionary<string, Dictionary<int, CommonRegionDemandInfo>> mMapShopDemandMap;

	public List<CommonRegionDemandInfo> DemandInfoList;

	public int UpdateInterval;

	public List<Dictionary<int, float>> ConsumptionWalletWeightMap;

	public int PlayerAllianceID;

	public int NullAllianceID;

	public CommonRegionGameData()
	{
	}
}

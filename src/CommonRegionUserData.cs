/*
 * Plain data holders for regions, with no behaviour. They cover per-region state (building,
 * alliance, character list), demand timing and interval bounds, static region details such as
 * price, areas and traffic, and per-user maps that tie region keys to the player and to buildings.
 * The constructors are empty, so every list and map stays null until assigned.
 */
using System.Collections.Generic;

public class CommonRegionData
{

	public string ID;

	public int BuildingID;

	public int AllianceID;

	public List<int> ChrList;

	public CommonRegionData()
	{
	}
}

public class CommonRegionDemandData
{

	public int Time;

	public CommonRegionDemandData()
	{
	}
}

public class CommonRegionDemandInfo
{

	public string MapID;

	public CommonRegionType RegionType;

	public int ShopType;

	public int MinInterval;

	public int MaxInterval;

	public CommonRegionDemandInfo()
	{
	}
}

public class CommonRegionInfo
{

	public string ID;

	public string MapID;

	public string RegionID;

	public CommonRegionType Type;

	public int Price;

	public string ForestAreaID;

	public string StopeAreaID;

	public string StableAreaID;

	public int PedestrianVolume;

	public int Consumptionlevel;

	public string SellLocationId;

	public CommonRegionInfo()
	{
	}
}

public class CommonRegionUserData
{
	public Dictionary<string, CommonRegionData> RegionDataMap;

	public List<string> PlayerRegionList;

	/// <summary>
	/// Int key to a list of region key strings.
	/// </summary>
	public Dictionary<int, List<string>> BuildingRegionMap;

	public int UpdateCountdown;

	public CommonRegionUserData()
	{
	}
}

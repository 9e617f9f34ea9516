/*
 * Tracks which area each character works in for the single mine building, and moves characters
 * between areas and jobs.
 */
using System.Collections.Generic;

public class StopeData
{
	/// <summary>
	/// Moves a character to a job in the target area; the move is refused only when the target ore
	/// is in ProductMap with zero stock, so jobs absent from ProductMap, such as prospecting,
	/// always pass. The old entry is removed before the new one is set, so a move within one area
	/// keeps the new job.
	/// </summary>
	public void ChangeJob(int chrID, string targetAreaID, string targetJobObjectID)
	{
		string chrArea = this.GetChrArea(chrID);
		StopeAreaData areaData = SingletonMonoBehaviour<StopeModel>.Instance.GetAreaData(chrArea);
		StopeAreaData areaData2 = SingletonMonoBehaviour<StopeModel>.Instance.GetAreaData(targetAreaID);
		StopeProductData stopeProductData;
		if (areaData2.ProductMap.TryGetValue(targetJobObjectID, out stopeProductData) && stopeProductData.Stock == 0)
		{
			return;
		}
		areaData.WorkerMap.Remove(chrID);
		areaData2.WorkerMap[chrID] = targetJobObjectID;
		this.WorkerAreaMap[chrID] = targetAreaID;
		EventDispatcher.Broadcast<string>("Stope.UpdateAreaItem", chrArea);
		EventDispatcher.Broadcast<string>("Stope.UpdateAreaItem", targetAreaID);
		EventDispatcher.Broadcast<int, int>("Stope.UpdateWorkerInfo", this.ID, chrID);
		EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
	}

	/// <summary>
	/// Returns null when the character has no area.
	/// </summary>
	public string GetChrArea(int chrID)
	{
		string result;
		this.WorkerAreaMap.TryGetValue(chrID, out result);
		return result;
	}

	public int ID;

	public Dictionary<int, string> WorkerAreaMap;
}

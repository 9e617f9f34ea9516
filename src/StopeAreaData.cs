/*
 * Holds the state of one mining area: which characters work there and on which job, how far
 * prospecting has got, and each ore's stock, reserve and progress. The counting helpers filter
 * WorkerMap entries by whether the job is the shared prospect key and whether the school's work
 * data still shows a Mine dispatch. Convert reads two JSON layouts: a JobDataMap where each job
 * either carries a ProductData object or holds the prospect progress, or else flat
 * ProspectProgress and ProductMap properties. Export writes only the flat layout, so a load and
 * save turns the JobDataMap form into the flat one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class StopeAreaData
{
	/// <summary>
	/// Counts workers whose job is not the prospect key and whose school work data exists with a
	/// Mine dispatch; entries with missing or other work data are skipped, not removed.
	/// </summary>
	public int GetMinerCount()
	{
		int num = 0;
		foreach (KeyValuePair<int, string> keyValuePair in this.WorkerMap)
		{
			if (!keyValuePair.Value.Equals(StopeModel.ProspectID))
			{
				WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(keyValuePair.Key);
				if (workData != null && workData.Dispatch == DispatchType.Mine)
				{
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Mirror of GetMinerCount that counts only prospect-assigned workers still dispatched to Mine.
	/// </summary>
	public int GetProspectorCount()
	{
		int num = 0;
		foreach (KeyValuePair<int, string> keyValuePair in this.WorkerMap)
		{
			if (keyValuePair.Value.Equals(StopeModel.ProspectID))
			{
				WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(keyValuePair.Key);
				if (workData != null && workData.Dispatch == DispatchType.Mine)
				{
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Sums Reserve over every product; an empty ProductMap gives 0.
	/// </summary>
	public int GetTotalReserve()
	{
		int num = 0;
		foreach (KeyValuePair<string, StopeProductData> keyValuePair in this.ProductMap)
		{
			num += keyValuePair.Value.Reserve;
		}
		return num;
	}

	/// <summary>
	/// Appends to the caller's list without clearing it, adding only products with Reserve above
	/// zero; prospecting shuffles this list to choose which ore it uncovers.
	/// </summary>
	public void GetAvailableProducts(List<StopeProductData> result)
	{
		foreach (KeyValuePair<string, StopeProductData> keyValuePair in this.ProductMap)
		{
			if (keyValuePair.Value.Reserve > 0)
			{
				result.Add(keyValuePair.Value);
			}
		}
	}

	/// <summary>
	/// Both maps start empty, so a missing section leaves an empty map rather than null.
	/// </summary>
	public static StopeAreaData Convert(IJsonWrapper input)
	{
		StopeAreaData stopeAreaData = new StopeAreaData
		{
			WorkerMap = new Dictionary<int, string>(),
			ProductMap = new Dictionary<string, StopeProductData>()
		};
		IJsonWrapper jsonWrapper;
		if (input.TryGetData("ID", out jsonWrapper))
		{
			stopeAreaData.ID = ((jsonWrapper != null) ? jsonWrapper.GetString() : null);
		}
		// JobDataMap layout: each key is a job ID and its value may hold WorkLoad and ProductData.
		if (input.TryGetData("JobDataMap", out jsonWrapper))
		{
			foreach (object obj in ((IDictionary)jsonWrapper))
			{
				DictionaryEntry dictionaryEntry = (DictionaryEntry)obj;
				string itemID = dictionaryEntry.Key as string;
				IJsonWrapper jsonWrapper2 = dictionaryEntry.Value as IJsonWrapper;
				float num = 0f;
				IJsonWrapper jsonWrapper3;
				if (jsonWrapper2.TryGetData("WorkLoad", out jsonWrapper3))
				{
					num = (float)jsonWrapper3.GetDouble();
				}
				IJsonWrapper jsonWrapper4;
				jsonWrapper2.TryGetData("ProductData", out jsonWrapper4);
				// A job without ProductData is taken as the prospect job, so its WorkLoad becomes
				// ProspectProgress; if several such jobs appear, the last one read wins.
				if (jsonWrapper4 == null)
				{
					stopeAreaData.ProspectProgress = num;
				}
				else
				{
					// Only Stock and Reserve come from ProductData; ItemID comes from the key and
					// Progress from WorkLoad.
					StopeProductData stopeProductData = jsonWrapper4.ToObject<StopeProductData>();
					stopeAreaData.ProductMap.Add(itemID, new StopeProductData
					{
						ItemID = itemID,
						Stock = stopeProductData.Stock,
						Reserve = stopeProductData.Reserve,
						Progress = num
					});
				}
			}
		}
		else
		{
			// Flat layout, the same shape Export writes.
			if (input.TryGetData("ProspectProgress", out jsonWrapper))
			{
				stopeAreaData.ProspectProgress = (float)jsonWrapper.GetDouble();
			}
			if (input.TryGetData("ProductMap", out jsonWrapper))
			{
				foreach (object obj2 in ((IDictionary)jsonWrapper))
				{
					DictionaryEntry dictionaryEntry2 = (DictionaryEntry)obj2;
					string text = dictionaryEntry2.Key as string;
					StopeProductData stopeProductData2 = (dictionaryEntry2.Value as IJsonWrapper).ToObject<StopeProductData>();
					stopeAreaData.ProductMap.Add(text, stopeProductData2);
				}
			}
		}
		if (input.TryGetData("WorkerMap", out jsonWrapper))
		{
			foreach (object obj3 in ((IDictionary)jsonWrapper))
			{
				DictionaryEntry dictionaryEntry3 = (DictionaryEntry)obj3;
				int num2;
				// A key that does not parse becomes worker ID 0, and the indexer lets a later
				// entry overwrite an earlier one with the same ID instead of throwing.
				int.TryParse(dictionaryEntry3.Key as string, out num2);
				string value = (dictionaryEntry3.Value as IJsonWrapper)?.GetString();
				stopeAreaData.WorkerMap[num2] = value;
			}
		}
		return stopeAreaData;
	}

	/// <summary>
	/// Writes the flat layout: ID, ProspectProgress, WorkerMap with IDs written as text, then
	/// ProductMap with all four product fields; each object start is paired with an end in the same
	/// order.
	/// </summary>
	public static void Export(StopeAreaData areaData, JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("ID");
		writer.Write(areaData.ID);
		writer.WritePropertyName("ProspectProgress");
		writer.Write(areaData.ProspectProgress);
		writer.WritePropertyName("WorkerMap");
		writer.WriteObjectStart();
		foreach (KeyValuePair<int, string> keyValuePair in areaData.WorkerMap)
		{
			writer.WritePropertyName(keyValuePair.Key.ToString());
			writer.Write(keyValuePair.Value);
		}
		writer.WriteObjectEnd(true);
		writer.WritePropertyName("ProductMap");
		writer.WriteObjectStart();
		foreach (KeyValuePair<string, StopeProductData> keyValuePair2 in areaData.ProductMap)
		{
			writer.WritePropertyName(keyValuePair2.Key);
			writer.WriteObjectStart();
			writer.WritePropertyName("ItemID");
			writer.Write(keyValuePair2.Value.ItemID);
			writer.WritePropertyName("Stock");
			writer.Write(keyValuePair2.Value.Stock);
			writer.WritePropertyName("Reserve");
			writer.Write(keyValuePair2.Value.Reserve);
			writer.WritePropertyName("Progress");
			writer.Write(keyValuePair2.Value.Progress);
			writer.WriteObjectEnd(true);
		}
		writer.WriteObjectEnd(true);
		writer.WriteObjectEnd(true);
	}

	public string ID;

	/// <summary>
	/// Character ID to job: an ore item ID or StopeModel.ProspectID.
	/// </summary>
	public Dictionary<int, string> WorkerMap;

	/// <summary>
	/// Work accumulated toward the next prospecting threshold; only the remainder is kept after
	/// each find.
	/// </summary>
	public float ProspectProgress;

	/// <summary>
	/// Keyed by ore item ID, the same string used as a mining job in WorkerMap.
	/// </summary>
	public Dictionary<string, StopeProductData> ProductMap;
}

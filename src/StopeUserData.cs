/*
 * Saved mine state: building data, automation settings, per-area data, characters' preferred
 * areas, and the day countdown to the next reserve refill.
 */
using System;
using System.Collections.Generic;

public class StopeUserData
{
	[Obsolete]
	public Dictionary<int, StopeData> StopeDataMap;

	public StopeData Data;

	public bool AutoSchedule;

	public List<int> AutoOperationList;

	public Dictionary<string, StopeAreaData> StopeAreaDataMap;

	public Dictionary<int, string> mChrScheduleAreaMap;

	public int EarthquakeTime;
}

/*
 * Plain data holders for the clinic. ClinicUserData keeps per-ID patient and doctor state and a
 * string-keyed on/off pill map, while ClinicGameData holds tuning values and lookup maps,
 * including SpecificPillList entries keyed by int. The only logic is
 * SpecificPillList.GetIndexList, which appends a fixed three-index order chosen by a progress
 * threshold.
 */
using System.Collections.Generic;

public class ClinicData
{
	public int ID;
	public List<int> PatientList;

	public void StopWork()
	{
	}
}
public class ClinicDoctorData
{
	public int ChrID;
	public int Status;
	public int PatientID;
	public string InjuryID;
	public int PoisonID;
	public float Progress;
	public string UsedMedicineID;
}
public class SpecificPillList
{
	public int Id;
	public List<string> InjuryList;
	public List<string> ItemIdList;

	/// <summary>
	/// Appends three indexes in priority order chosen by progress: up to 30000 gives 0,1,2; up to
	/// 55000 gives 1,0,2; above that 2,1,0. For example, 40000 gives 1,0,2. The list is not cleared
	/// first.
	/// </summary>
	public void GetIndexList(int progress, List<int> list)
	{
		// Both thresholds are inclusive. Exactly 30000 still gives 0,1,2, exactly 55000 gives
		// 1,0,2, and 55001 is the first value that gives 2,1,0.
		if (progress <= 30000)
		{
			list.Add(0);
			list.Add(1);
			list.Add(2);
		}
		else if (progress <= 55000)
		{
			list.Add(1);
			list.Add(0);
			list.Add(2);
		}
		else
		{
			list.Add(2);
			list.Add(1);
			list.Add(0);
		}
	}
}
public class ClinicUserData
{
	public Dictionary<int, ClinicPatientData> PatientDataMap;
	public Dictionary<int, ClinicDoctorData> DoctorDataMap;
	public Dictionary<string, bool> SpecificPillEnableMap;
}
public class ClinicGameData : BaseGameData
{
	public int StartInjuryNameID;
	public int StartInjuryDescID;
	public int TreatWorkload;
	public List<int> TreatmentStatusTextList;
	public List<int> InjuryStatusTextList;
	public List<int> InjuryLevelTextList;
	public int BaseTreatValue;
	public int IncreaseTreatValue;
	public float[] RecoverFactor;
	public string[] MedicineID;
	public Dictionary<int, SpecificPillList> SpecificPillListMap;
	public Dictionary<string, int> SpecificPillMap;
	public Dictionary<string, float> MedicineEffectValueMap;
}

/*
 * Runs a clinic simulation in which characters are scheduled as doctors or as patients. On each
 * "GameUpdate" event, an idle doctor claims an untreated injury or poison of a patient by spending
 * one vault medicine. The doctor then builds up work until the treatment workload is met, and the
 * ailment is marked treated with a computed effect. Per-save state lives in mUserData as two maps
 * keyed by character ID, PatientDataMap and DoctorDataMap, linked to each other through DoctorID
 * and PatientID; tuning values come from mGameData. LoadUserData runs before AfterLoadUserData,
 * which drops entries whose schedule no longer fits, and patients with no injuries or poisons left
 * are released during the tick.
 */
using System.Collections.Generic;
using Custom.Distribution;
public class ClinicModel : ModelBase<ClinicModel>, IBuildingModel, IModel
{
	private ILogService mLogService;

	/// <summary>
	/// Per-save clinic state. SaveGame writes it, and UnloadUserData sets it to null.
	/// </summary>
	public ClinicUserData mUserData;

	/// <summary>
	/// Configuration filled by LoadGameData: the medicine list, treatment workload, treat values,
	/// recover factors and text-ID tables.
	/// </summary>
	public ClinicGameData mGameData;

	public bool NeedMedicine { get; set; }

	void IModel.InitModel(ILogService logService)
	{
		mLogService = logService;
		mName = "Clinic";
		// Registers this model with BuildingModel under key 11, the same key OnDiscipleQuitSchool
		// passes to GetFinishedBuildingID, and hooks GameUpdate to the per-tick event.
		SingletonMonoBehaviour<BuildingModel>.Instance.AddModel(11, SingletonMonoBehaviour<ClinicModel>.Instance);
		EventDispatcher.AddListener("GameUpdate", GameUpdate);
	}

	void IModel.LoadGameData()
	{
		// On failure only an error is logged, and loading goes on.
		if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<ClinicGameData>(GameDataType.Clinic, out mGameData))
		{
			mLogService.LogError(mName + "Model 游戏数据加载失败");
		}
	}

	void IModel.LoadInfo()
	{
	}

	void IModel.AfterLoadGameData()
	{
	}

	void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
	{
		// A null path starts with empty maps, and so does a save that fails to load. Older saves
		// that lack SpecificPillEnableMap get an empty one, so TreatInjury's ContainsKey lookup
		// always has a dictionary to query.
		if (path != null)
		{
			mUserData = Singleton<DataManager>.Instance.Load<ClinicUserData>(mName, DataType.User, path);
			if (mUserData == null)
			{
				mUserData = new ClinicUserData
				{
					PatientDataMap = new Dictionary<int, ClinicPatientData>(),
					DoctorDataMap = new Dictionary<int, ClinicDoctorData>(),
					SpecificPillEnableMap = new Dictionary<string, bool>()
				};
			}
			else if (mUserData.SpecificPillEnableMap == null)
			{
				mUserData.SpecificPillEnableMap = new Dictionary<string, bool>();
			}
		}
		else
		{
			mUserData = new ClinicUserData
			{
				PatientDataMap = new Dictionary<int, ClinicPatientData>(),
				DoctorDataMap = new Dictionary<int, ClinicDoctorData>(),
				SpecificPillEnableMap = new Dictionary<string, bool>()
			};
		}
	}

	void IModel.AfterLoadUserData()
	{
		// Keys are copied to a pooled list first because entries are removed from PatientDataMap
		// inside the loop, which would break a direct enumeration of the dictionary.
		using (ListPool<int>.Block(out var result))
		{
			foreach (KeyValuePair<int, ClinicPatientData> patientDatum in mUserData.PatientDataMap)
			{
				result.Add(patientDatum.Key);
			}
			for (int i = 0; i < result.Count; i++)
			{
				int num = result[i];
				if (!mUserData.PatientDataMap.TryGetValue(num, out var value))
				{
					continue;
				}
				// A patient whose character has no work data is dropped.
				WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(value.ChrID);
				if (workData == null)
				{
					mUserData.PatientDataMap.Remove(num);
					continue;
				}
				// A patient still seeing a doctor keeps its entry. If its linked doctor is now
				// recorded as treating someone else, the character is unscheduled.
				if (workData.Schedule == DispatchType.SeeDoctor)
				{
					ClinicDoctorData doctorData = GetDoctorData(value.DoctorID);
					if (doctorData != null && doctorData.PatientID != num)
					{
						SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(value.ChrID);
					}
				}
				else if (workData.Schedule == DispatchType.Lying)
				{
					// Lying patients survive the reload with their doctor link cleared, so a
					// doctor must claim them again through WaitPatient.
					if (value.DoctorID != -1)
					{
						value.DoctorID = -1;
					}
				}
				else
				{
					// Any other schedule means the character is no longer a clinic patient, so the
					// entry is discarded.
					mUserData.PatientDataMap.Remove(num);
				}
			}
		}
		using (ListPool<int>.Block(out var result2))
		{
			foreach (KeyValuePair<int, ClinicDoctorData> doctorDatum in mUserData.DoctorDataMap)
			{
				result2.Add(doctorDatum.Key);
			}
			// Doctors survive only while their work data exists and their schedule is still
			// MedicalCare.
			for (int j = 0; j < result2.Count; j++)
			{
				int num2 = result2[j];
				if (!mUserData.DoctorDataMap.TryGetValue(num2, out var value2))
				{
					continue;
				}
				WorkData workData2 = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(value2.ChrID);
				if (workData2 == null)
				{
					mUserData.DoctorDataMap.Remove(num2);
				}
				else if (workData2.Schedule != DispatchType.MedicalCare)
				{
					mUserData.DoctorDataMap.Remove(num2);
				}
				else
				{
					// An idle doctor survives the reload; a busy one only if its patient still exists
					// and is still scheduled to see a doctor.
					ClinicPatientData patientData = GetPatientData(value2.PatientID);
					WorkData workData3 = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(value2.PatientID);
					if (value2.Status != 0 && (patientData == null || workData3 == null || workData3.Schedule != DispatchType.SeeDoctor))
					{
						mUserData.DoctorDataMap.Remove(num2);
						SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(num2);
					}
				}
			}
		}
	}

	void IModel.UnloadUserData()
	{
		mUserData = null;
	}

	void IModel.SaveGame(string path)
	{
		Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
	}

	public void AddBuilding(int buildingID)
	{
	}

	/// <summary>
	/// Runs each tick in two phases: patients first, then doctors. Characters with no injuries and
	/// no poisons are gathered and released after the loop, because UnSchedulePatient removes them
	/// from PatientDataMap and doing that inside the foreach would break the enumeration.
	/// </summary>
	private void GameUpdate()
	{
		using (ListPool<Character>.Block(out var chrList))
		{
			// Returning here still gives the pooled list back through the using block.
			if (mUserData.PatientDataMap == null)
			{
				return;
			}
			foreach (KeyValuePair<int, ClinicPatientData> patientDatum in mUserData.PatientDataMap)
			{
				ClinicPatientData value = patientDatum.Value;
				Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(value.ChrID);
				if ((chrByID.InjuryMap == null || chrByID.InjuryMap.Count == 0) && (chrByID.PoisonList == null || chrByID.PoisonList.Count == 0))
				{
					chrList.Add(chrByID);
				}
				WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(value.ChrID);
				// The patient's work Progress climbs by DeltaTime and wraps to 0 once it reaches
				// 1. For example, 0.95 + 0.1 = 1.05 resets to 0, and the overshoot is discarded.
				workData.Progress += SingletonMonoBehaviour<TimeModel>.Instance.DeltaTime;
				if (workData.Progress >= 1f)
				{
					workData.Progress = 0f;
				}
			}
			foreach (Character item in chrList)
			{
				ClinicPatientData patientData = GetPatientData(item.ID);
				// The patient data is read before UnSchedulePatient removes it, so the recovery
				// record can still be filed under the patient's building.
				UnSchedulePatient(item.ID);
				string description = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClinicFullRecovery, item.GetName());
				if (patientData != null)
				{
					SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(patientData.BuildingID, description);
				}
			}
		}
		foreach (KeyValuePair<int, ClinicDoctorData> doctorDatum in mUserData.DoctorDataMap)
		{
			ClinicDoctorData value2 = doctorDatum.Value;
			// Doctors whose current dispatch is not MedicalCare are skipped this tick and keep
			// their state.
			if (SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(value2.ChrID).Dispatch != DispatchType.MedicalCare)
			{
				continue;
			}
			// Status 0 sends the doctor to look for work. Otherwise a non-empty InjuryID or a
			// non-negative PoisonID picks the treatment; the two stay exclusive because
			// WaitPatient and every reset set the other one to empty or -1.
			if (value2.Status == 0)
			{
				WaitPatient(value2);
			}
			else if (!string.IsNullOrEmpty(value2.InjuryID))
			{
				TreatInjury(value2);
			}
			else if (value2.PoisonID >= 0)
			{
				TreatPoison(value2);
			}
		}
	}

	/// <summary>
	/// Assigns the idle doctor to the first patient found with a status-0 injury, or failing that a
	/// status-0 poison, for which some medicine in MedicineID has vault stock above zero, not
	/// counting poisoned items. The first such medicine in list order loses one unit, and the
	/// ailment moves to status 1. The search stops after one assignment, so a doctor takes at most
	/// one job per call.
	/// </summary>
	private void WaitPatient(ClinicDoctorData doctorData)
	{
		foreach (KeyValuePair<int, ClinicPatientData> patientDatum in mUserData.PatientDataMap)
		{
			bool flag = false;
			ClinicPatientData value = patientDatum.Value;
			Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(value.ChrID);
			if (chrByID.InjuryMap != null)
			{
				bool flag2 = false;
				foreach (KeyValuePair<string, InjuryData> item in chrByID.InjuryMap)
				{
					InjuryData value2 = item.Value;
					if (value2.Status != 0)
					{
						continue;
					}
					// With no eligible medicine in the vault, every check fails: the injury stays
					// at status 0 and the doctor stays idle.
					foreach (string item2 in mGameData.MedicineID)
					{
						if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(item2, exceptPoisonedItem: true, 0, CompareType.Greater))
						{
							value2.Status = 1;
							doctorData.Status = 1;
							doctorData.UsedMedicineID = item2;
							doctorData.PatientID = chrByID.ID;
							doctorData.Progress = 0f;
							doctorData.InjuryID = value2.ID;
							doctorData.PoisonID = -1;
							// Links the patient back to this doctor. AfterLoadUserData compares
							// this pair when deciding whether to keep a patient.
							value.DoctorID = doctorData.ChrID;
							flag2 = true;
							flag = true;
							SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, item2, 1, exceptPoisoned: true);
							EventDispatcher.Broadcast("Clinic.UpdateDoctor", doctorData.ChrID);
							EventDispatcher.Broadcast("Character.UpdateDispatch", doctorData.ChrID);
							EventDispatcher.Broadcast("Clinic.UpdatePatient", doctorData.PatientID);
							EventDispatcher.Broadcast("Clinic.UpdateInjury", doctorData.PatientID, doctorData.InjuryID);
							break;
						}
					}
					if (flag2)
					{
						break;
					}
				}
			}
			// Poisons are only considered when no injury of this patient was assigned.
			if (!flag && chrByID.PoisonList != null)
			{
				bool flag3 = false;
				foreach (int poison in chrByID.PoisonList)
				{
					Poison poison2 = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poison);
					if (poison2.Status != 0)
					{
						continue;
					}
					foreach (string item3 in mGameData.MedicineID)
					{
						if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CompareItemAmount(item3, exceptPoisonedItem: true, 0, CompareType.Greater))
						{
							poison2.Status = 1;
							doctorData.Status = 1;
							doctorData.UsedMedicineID = item3;
							doctorData.PatientID = chrByID.ID;
							doctorData.Progress = 0f;
							// Clearing InjuryID makes GameUpdate route this doctor to TreatPoison.
							doctorData.InjuryID = string.Empty;
							doctorData.PoisonID = poison;
							value.DoctorID = doctorData.ChrID;
							flag3 = true;
							flag = true;
							SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, item3, 1, exceptPoisoned: true);
							EventDispatcher.Broadcast("Clinic.UpdateDoctor", doctorData.ChrID);
							EventDispatcher.Broadcast("Character.UpdateDispatch", doctorData.ChrID);
							EventDispatcher.Broadcast("Clinic.UpdatePatient", doctorData.PatientID);
							EventDispatcher.Broadcast("Clinic.UpdatePoison", doctorData.PatientID, doctorData.PoisonID);
							break;
						}
					}
					if (flag3)
					{
						break;
					}
				}
			}
			if (flag)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Advances an assigned injury treatment, and does nothing while the patient's dispatch is not
	/// Lying. The doctor's work Progress shows the fraction done before this tick; then work grows
	/// by work speed times DeltaGameTime. For example, with TreatWorkload 100, speed 5 and
	/// DeltaGameTime 2, the job finishes on the tenth tick. On completion the injury gets status 2
	/// and a TreatEffect, a record is filed and the doctor returns to idle.
	/// </summary>
	private void TreatInjury(ClinicDoctorData doctorData)
	{
		WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(doctorData.PatientID);
		if (workData.Dispatch != DispatchType.Lying)
		{
			return;
		}
		InjuryInfo injuryInfoByID = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(doctorData.InjuryID);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(doctorData.ChrID);
		WorkData workData2 = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(doctorData.ChrID);
		workData2.Progress = (float)doctorData.Progress / (float)mGameData.TreatWorkload;
		doctorData.Progress += chrByID.GetWorkSpeed(workData2.Dispatch) * SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
		if ((float)doctorData.Progress < (float)mGameData.TreatWorkload)
		{
			return;
		}
		DispatchInfo dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)workData2.Dispatch);
		ClinicPatientData patientData = GetPatientData(doctorData.PatientID);
		Character chrByID2 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(doctorData.PatientID);
		string name = injuryInfoByID.GetName();
		InjuryData injuryData = chrByID2.GetInjuryData(doctorData.InjuryID);
		injuryData.Status = 2;
		injuryData.TreatEffect = CalcTreatEffect(chrByID.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge), doctorData.UsedMedicineID);
		// Specific pills: the injury ID maps to a pill list, and GetIndexList picks indexes from
		// the injury's Progress. The first index that is in range, whose item ID is a key of
		// SpecificPillEnableMap and whose item is in the vault, is used on the patient once.
		if (mGameData.SpecificPillMap.TryGetValue(injuryData.ID, out var value) && mGameData.SpecificPillListMap.TryGetValue(value, out var value2))
		{
			using (ListPool<int>.Block(out var result))
			{
				value2.GetIndexList(injuryData.Progress, result);
				foreach (int item in result)
				{
					if (value2.ItemIdList.Count <= item)
					{
						continue;
					}
					string key = value2.ItemIdList[item];
					if (mUserData.SpecificPillEnableMap.ContainsKey(key) && SingletonMonoBehaviour<ItemModel>.Instance.Inventory.TryGetItemByInfoId(InventoryType.Vault, key, out var item2))
					{
						chrByID2.UseItem(item2, 1, triggerEvent: false, showMsg: false, useBeforeBattle: false, noChangeAmount: true);
						break;
					}
				}
			}
		}
		string description = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClinicSuccess, chrByID2.GetName(), name);
		SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(patientData.BuildingID, description);
		// Status 0 with PatientID -1, an empty InjuryID and PoisonID -1 sends the doctor back to
		// WaitPatient on the next tick.
		doctorData.Status = 0;
		doctorData.PatientID = -1;
		doctorData.Progress = 0;
		doctorData.InjuryID = string.Empty;
		doctorData.PoisonID = -1;
		patientData.DoctorID = -1;
		EventDispatcher.Broadcast("Clinic.UpdateDoctor", doctorData.ChrID);
		EventDispatcher.Broadcast("Character.UpdateDispatch", doctorData.ChrID);
		EventDispatcher.Broadcast("Clinic.UpdatePatient", chrByID2.ID);
		EventDispatcher.Broadcast("Clinic.UpdateInjury", chrByID2.ID, injuryInfoByID.ID);
		// Grants the doctor knowledge experience for the dispatch once per finished treatment.
		chrByID.UpdateSchoolKnowledgeExpByWork(workData2.Dispatch, 1f, 2f, 0f);
	}

	/// <summary>
	/// Follows the same progress and completion flow as TreatInjury, but for a poison and without
	/// the specific pill step. poisonID is saved before the reset so the final broadcast still
	/// names the treated poison. A missing poison skips only the status and effect update.
	/// </summary>
	private void TreatPoison(ClinicDoctorData doctorData)
	{
		WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(doctorData.PatientID);
		if (workData.Dispatch != DispatchType.Lying)
		{
			return;
		}
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(doctorData.ChrID);
		WorkData workData2 = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(doctorData.ChrID);
		workData2.Progress = (float)doctorData.Progress / (float)mGameData.TreatWorkload;
		doctorData.Progress += chrByID.GetWorkSpeed(workData2.Dispatch) * SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
		if ((float)doctorData.Progress < (float)mGameData.TreatWorkload)
		{
			return;
		}
		DispatchInfo dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)workData2.Dispatch);
		ClinicPatientData patientData = GetPatientData(doctorData.PatientID);
		Character chrByID2 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(doctorData.PatientID);
		Poison poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(doctorData.PoisonID);
		int poisonID = doctorData.PoisonID;
		string text = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poison?.EffectID)?.GetText("Name");
		if (poison != null)
		{
			poison.Status = 2;
			poison.TreatEffect = CalcTreatEffect(chrByID.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge), doctorData.UsedMedicineID);
		}
		string description = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClinicPoisonSuccess, chrByID2.GetName(), text);
		SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(patientData.BuildingID, description);
		doctorData.Status = 0;
		doctorData.PatientID = -1;
		doctorData.Progress = 0;
		doctorData.InjuryID = string.Empty;
		doctorData.PoisonID = -1;
		patientData.DoctorID = -1;
		EventDispatcher.Broadcast("Clinic.UpdateDoctor", doctorData.ChrID);
		EventDispatcher.Broadcast("Character.UpdateDispatch", doctorData.ChrID);
		EventDispatcher.Broadcast("Clinic.UpdatePatient", chrByID2.ID);
		EventDispatcher.Broadcast("Clinic.UpdatePoison", chrByID2.ID, poisonID);
		chrByID.UpdateSchoolKnowledgeExpByWork(workData2.Dispatch, 1f, 2f, 0f);
	}

	/// <summary>
	/// Each full 25 points of the given level adds one IncreaseTreatValue to BaseTreatValue, and
	/// the sum is scaled by the medicine's factor and rounded up. Example: level 60 gives 60 / 25 =
	/// 2 steps; with base 10, increase 5 and factor 1.5 that is (10 + 2 × 5) × 1.5 = 30. A medicine
	/// ID missing from MedicineEffectValueMap throws KeyNotFoundException.
	/// </summary>
	public int CalcTreatEffect(int medicineLevel, string medicineID)
	{
		int num = medicineLevel / 25;
		float num2 = mGameData.MedicineEffectValueMap[medicineID];
		return UnityEngine.Mathf.CeilToInt((float)(mGameData.BaseTreatValue + num * mGameData.IncreaseTreatValue) * num2);
	}

	public float GetRecoverBonus()
	{
		return SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("clinic_recoverspeed");
	}

	/// <summary>
	/// Returns null when no user data is loaded or the character has no doctor entry.
	/// </summary>
	public ClinicDoctorData GetDoctorData(int chrID)
	{
		if (mUserData == null)
		{
			return null;
		}
		mUserData.DoctorDataMap.TryGetValue(chrID, out var value);
		return value;
	}

	/// <summary>
	/// Returns null when no user data is loaded or the character has no patient entry.
	/// </summary>
	public ClinicPatientData GetPatientData(int chrID)
	{
		if (mUserData == null)
		{
			return null;
		}
		mUserData.PatientDataMap.TryGetValue(chrID, out var value);
		return value;
	}

	/// <summary>
	/// Adds an idle doctor entry and schedules the character under key 11. Dictionary.Add throws if
	/// the character already has a doctor entry, so a doctor must not be scheduled twice. Always
	/// returns true.
	/// </summary>
	public bool ScheduleDoctor(int chrID, int buildingID)
	{
		ClinicDoctorData clinicDoctorData = new ClinicDoctorData
		{
			ChrID = chrID,
			PatientID = -1,
			Progress = 0
		};
		mUserData.DoctorDataMap.Add(chrID, clinicDoctorData);
		SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, 11, buildingID);
		return true;
	}

	/// <summary>
	/// Releases a doctor and clears the patient's DoctorID link. An injury or poison still at
	/// status 1 goes back to 0 so another doctor's WaitPatient can claim it; status 2 is left
	/// alone. The doctor entry is then removed and the character unscheduled. An unknown doctor ID
	/// is ignored.
	/// </summary>
	public void UnScheduleDoctor(int chrID)
	{
		if (!mUserData.DoctorDataMap.TryGetValue(chrID, out var value))
		{
			return;
		}
		ClinicPatientData patientData = GetPatientData(value.PatientID);
		if (patientData != null)
		{
			patientData.DoctorID = -1;
		}
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(value.PatientID);
		if (chrByID != null)
		{
			if (chrByID.InjuryMap != null)
			{
				InjuryData injuryData = chrByID.GetInjuryData(value.InjuryID);
				if (injuryData != null)
				{
					if (injuryData.Status == 1)
					{
						injuryData.Status = 0;
					}
					EventDispatcher.Broadcast("Clinic.UpdateInjury", chrByID.ID, value.InjuryID);
				}
			}
			if (chrByID.PoisonList != null)
			{
				Poison poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(value.PoisonID);
				if (poison != null)
				{
					if (poison.Status == 1)
					{
						poison.Status = 0;
					}
					EventDispatcher.Broadcast("Clinic.UpdatePoison", chrByID.ID, value.PoisonID);
				}
			}
			EventDispatcher.Broadcast("Clinic.UpdatePatient", value.PatientID);
		}
		mUserData.DoctorDataMap.Remove(chrID);
		SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
		EventDispatcher.Broadcast("Clinic.UpdateDoctorList");
	}

	/// <summary>
	/// Uses the indexer, so scheduling an existing patient again replaces its entry and drops any
	/// doctor link. Building broadcasts are sent only for a non-negative building ID.
	/// </summary>
	public void SchedulePatient(int chrID, int buildingID)
	{
		ClinicPatientData clinicPatientData = new ClinicPatientData
		{
			ChrID = chrID,
			DoctorID = -1,
			BuildingID = buildingID
		};
		mUserData.PatientDataMap[chrID] = clinicPatientData;
		SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, 14, buildingID);
		EventDispatcher.Broadcast("Clinic.UpdatePatient", chrID);
		if (buildingID >= 0)
		{
			EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
			EventDispatcher.Broadcast("Clinic.UpdatePatientList", buildingID);
		}
	}

	/// <summary>
	/// Every status-1 injury and poison of the patient returns to 0, not only the one a doctor
	/// holds. The linked doctor is reset only if it is busy with this same patient. patientData
	/// stays usable after its map entry is removed, which supplies the building ID for the last
	/// broadcast.
	/// </summary>
	public void UnSchedulePatient(int chrID)
	{
		ClinicPatientData patientData = GetPatientData(chrID);
		if (patientData == null)
		{
			return;
		}
		ClinicDoctorData doctorData = GetDoctorData(patientData.DoctorID);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
		if (chrByID.InjuryMap != null)
		{
			foreach (KeyValuePair<string, InjuryData> item in chrByID.InjuryMap)
			{
				InjuryData value = item.Value;
				if (value.Status == 1)
				{
					value.Status = 0;
				}
			}
		}
		if (chrByID.PoisonList != null)
		{
			foreach (int poisonID in chrByID.PoisonList)
			{
				Poison poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poisonID);
				if (poison != null && poison.Status == 1)
				{
					poison.Status = 0;
				}
			}
		}
		if (doctorData != null && doctorData.Status != 0 && doctorData.PatientID == chrID)
		{
			doctorData.PatientID = -1;
			doctorData.Status = 0;
			doctorData.InjuryID = string.Empty;
			doctorData.PoisonID = -1;
			doctorData.Progress = 0;
			EventDispatcher.Broadcast("Character.UpdateDispatch", chrID);
			EventDispatcher.Broadcast("Clinic.UpdateDoctorList");
		}
		SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
		mUserData.PatientDataMap.Remove(chrID);
		EventDispatcher.Broadcast("Clinic.RemovePatientItem", chrID);
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", patientData.BuildingID);
	}

	public void OnBuildingDestroyed(int buildingID)
	{
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
	}

	/// <summary>
	/// treatmentStatus indexes TreatmentStatusTextList directly, so it must be within the list's
	/// range.
	/// </summary>
	public string GetTreatmentStatusText(int treatmentStatus)
	{
		int tid = mGameData.TreatmentStatusTextList[treatmentStatus];
		return Singleton<LocalizationManager>.Instance.GetText(tid);
	}

	/// <summary>
	/// Frees the patient's doctor only when it is working on exactly this injury ID; the injury's
	/// own status is not changed here. The patient update is broadcast whenever the patient exists.
	/// </summary>
	public void StopPatientInjury(int patientID, string injuryID)
	{
		ClinicPatientData patientData = GetPatientData(patientID);
		if (patientData == null)
		{
			return;
		}
		ClinicDoctorData doctorData = GetDoctorData(patientData.DoctorID);
		if (doctorData != null && doctorData.InjuryID == injuryID)
		{
			doctorData.Status = 0;
			doctorData.Progress = 0;
			doctorData.PatientID = -1;
			doctorData.InjuryID = string.Empty;
			doctorData.PoisonID = -1;
			patientData.DoctorID = -1;
			EventDispatcher.Broadcast("Clinic.UpdateDoctor", doctorData.ChrID);
			EventDispatcher.Broadcast("Character.UpdateDispatch", doctorData.ChrID);
		}
		EventDispatcher.Broadcast("Clinic.UpdatePatient", patientID);
	}

	/// <summary>
	/// The poison counterpart of StopPatientInjury, matching on PoisonID.
	/// </summary>
	public void StopPatientPoison(int patientID, int poisonID)
	{
		ClinicPatientData patientData = GetPatientData(patientID);
		if (patientData == null)
		{
			return;
		}
		ClinicDoctorData doctorData = GetDoctorData(patientData.DoctorID);
		if (doctorData != null && doctorData.PoisonID == poisonID)
		{
			doctorData.Status = 0;
			doctorData.Progress = 0;
			doctorData.PatientID = -1;
			doctorData.InjuryID = string.Empty;
			doctorData.PoisonID = -1;
			patientData.DoctorID = -1;
			EventDispatcher.Broadcast("Clinic.UpdateDoctor", doctorData.ChrID);
			EventDispatcher.Broadcast("Character.UpdateDispatch", doctorData.ChrID);
		}
		EventDispatcher.Broadcast("Clinic.UpdatePatient", patientID);
	}

	/// <summary>
	/// Routes by schedule: MedicalCare means a doctor, and any other schedule is handled as a
	/// patient. The building ID is captured before either call, so the closing broadcast uses the
	/// building the character had when the call began.
	/// </summary>
	public void UnScheduleChr(int chrID)
	{
		WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
		int scheduleBuildingID = workData.ScheduleBuildingID;
		DispatchType schedule = workData.Schedule;
		if (schedule == DispatchType.MedicalCare)
		{
			UnScheduleDoctor(chrID);
		}
		else
		{
			UnSchedulePatient(chrID);
		}
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", scheduleBuildingID);
	}

	/// <summary>
	/// Tries both roles, and each unschedule returns early when the character has no entry in its
	/// map. The refresh goes to the building that GetFinishedBuildingID returns for key 11, and is
	/// skipped when that ID is negative.
	/// </summary>
	public void OnDiscipleQuitSchool(int chrID)
	{
		UnScheduleDoctor(chrID);
		UnSchedulePatient(chrID);
		int finishedBuildingID = SingletonMonoBehaviour<BuildingModel>.Instance.GetFinishedBuildingID(11);
		if (finishedBuildingID >= 0)
		{
			EventDispatcher.Broadcast("Building.UpdateBuildingItem", finishedBuildingID);
		}
	}

	/// <summary>
	/// buildingID is not used; the name comes from the character's current dispatch.
	/// </summary>
	public string GetDispatchName(int buildingID, int chrID)
	{
		WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
		return SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
	}

	/// <summary>
	/// Only patients count, so doctors alone never make a building count as working.
	/// </summary>
	public bool IsWorking(int buildingID)
	{
		foreach (KeyValuePair<int, ClinicPatientData> patientDatum in mUserData.PatientDataMap)
		{
			if (patientDatum.Value.BuildingID == buildingID)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts patients at the building; doctors are not included.
	/// </summary>
	int IBuildingModel.GetChrCount(int buildingID)
	{
		int num = 0;
		foreach (KeyValuePair<int, ClinicPatientData> patientDatum in mUserData.PatientDataMap)
		{
			if (patientDatum.Value.BuildingID == buildingID)
			{
				num++;
			}
		}
		return num;
	}

	void IModel.SaveMod(ulong modID)
	{
	}

	int IModel.GetModFileCount(ModInfo modInfo)
	{
		return 0;
	}

	void IModel.LoadModGameData(ModInfo modInfo)
	{
	}
}

/*
 * Tracks one classroom's queue of martial-skill writing jobs, the characters writing them and the
 * characters reading there. WorkList holds every job, and a WorkerChrID of -1 marks a job as
 * unassigned. WritingDataMap indexes assigned jobs by worker, so a job's WorkerChrID and the map
 * must be changed together. The map is private and is filled only by Validate and ScheduleWriting,
 * so when the public lists are filled from elsewhere, Validate is what rebuilds it. Each tick,
 * ProcessWriting advances writers, turns finished jobs into results and reassigns freed writers,
 * while ProcessReading advances readers' knowledge practice; most changes broadcast ClassRoom or
 * Building events.
 */
using System.Collections.Generic;
using System.Text;
using Custom;

public class ClassRoomData
{
	public int ID;
	/// <summary>
	/// Every writing job, assigned or not, in queue order; TryGetAvailableWriteSchedule hands out
	/// the first eligible unassigned one.
	/// </summary>
	public List<WriteSchedule> WorkList;
	/// <summary>
	/// IDs of characters reading here; ScheduleReading never adds the same ID twice.
	/// </summary>
	public List<int> ReadingChrList;

	/// <summary>
	/// Worker character ID to the job that character is writing; each value is also in WorkList
	/// with WorkerChrID equal to its key.
	/// </summary>
	private Dictionary<int, WriteSchedule> WritingDataMap;

	public ClassRoomData()
	{
		WorkList = new List<WriteSchedule>();
		ReadingChrList = new List<int>();
		WritingDataMap = new Dictionary<int, WriteSchedule>();
	}

	/// <summary>
	/// Walks both lists backwards so RemoveAt does not shift entries that are still to be visited.
	/// Jobs whose martial skill no longer resolves are dropped, and their worker is unscheduled. A
	/// job whose worker no longer exists, or whose worker already holds another job in the map, is
	/// reset to -1. Readers that no longer exist are removed.
	/// </summary>
	public void Validate()
	{
		int num = WorkList.Count - 1;
		while (num >= 0)
		{
			WriteSchedule writeSchedule = WorkList[num];
			MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(writeSchedule.MartialID);
			if (skillInfoByID == null)
			{
				if (writeSchedule.WorkerChrID >= 0)
				{
					SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(writeSchedule.WorkerChrID);
				}
				WorkList.RemoveAt(num);
			}
			else if (writeSchedule.WorkerChrID >= 0)
			{
				// Because the scan runs from the end, the job nearest the end of WorkList keeps a
				// worker claimed by several jobs, and the earlier ones become unassigned.
				if (SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(writeSchedule.WorkerChrID) && !WritingDataMap.ContainsKey(writeSchedule.WorkerChrID))
				{
					WritingDataMap[writeSchedule.WorkerChrID] = writeSchedule;
				}
				else
				{
					writeSchedule.WorkerChrID = -1;
				}
			}
			num--;
		}
		for (int num2 = ReadingChrList.Count - 1; num2 >= 0; num2--)
		{
			if (!SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(ReadingChrList[num2]))
			{
				ReadingChrList.RemoveAt(num2);
			}
		}
	}

	/// <summary>
	/// Writers are counted from the map, so jobs with no worker add nothing.
	/// </summary>
	public int GetCharacterCount()
	{
		return WritingDataMap.Count + ReadingChrList.Count;
	}

	/// <summary>
	/// Appends to result without clearing it, and skips writers that no longer exist without
	/// removing them from the map.
	/// </summary>
	public void PopulateListWithWritingChrIds(List<int> result)
	{
		foreach (KeyValuePair<int, WriteSchedule> item in WritingDataMap)
		{
			if (SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(item.Key))
			{
				result.Add(item.Key);
			}
		}
	}

	public bool TryGetWritingSchedule(int chrId, out WriteSchedule schedule)
	{
		return WritingDataMap.TryGetValue(chrId, out schedule);
	}

	/// <summary>
	/// First frees any job the character already holds, so that same job can be handed back to it.
	/// Then it returns the first unassigned job in WorkList whose martial skill the character has
	/// at level 500 or more. It neither assigns the result nor unschedules the character in
	/// CharacterModel; ProcessWriting passes the result to ScheduleWriting.
	/// </summary>
	public bool TryGetAvailableWriteSchedule(Character character, out WriteSchedule writeSchedule)
	{
		if (WritingDataMap.TryGetValue(character.ID, out writeSchedule))
		{
			writeSchedule.WorkerChrID = -1;
			WritingDataMap.Remove(character.ID);
			EventDispatcher.Broadcast("ClassRoom.OnUpdateWriteChrList");
		}
		foreach (WriteSchedule work in WorkList)
		{
			if (work.WorkerChrID >= 0)
			{
				continue;
			}
			MartialSkillData martialSkillDataByID = character.GetMartialSkillDataByID(work.MartialID);
			// For example, a character with the skill at level 499 is skipped, and at level 500
			// the job is returned.
			if (martialSkillDataByID != null && martialSkillDataByID.Lvl >= 500)
			{
				writeSchedule = work;
				return true;
			}
		}
		writeSchedule = null;
		return false;
	}

	/// <summary>
	/// Returns the existing job with the same type and martial ID instead of adding a duplicate;
	/// only a newly added job triggers the broadcast.
	/// </summary>
	public WriteSchedule AddSchedule(MartialWriteType type, string martialId)
	{
		foreach (WriteSchedule work in WorkList)
		{
			if (work.WriteType == type && work.MartialID == martialId)
			{
				return work;
			}
		}
		WriteSchedule writeSchedule = new WriteSchedule();
		writeSchedule.WriteType = type;
		writeSchedule.MartialID = martialId;
		writeSchedule.WorkerChrID = -1;
		WorkList.Add(writeSchedule);
		EventDispatcher.Broadcast("ClassRoom.OnUpdateScheduleList");
		return writeSchedule;
	}

	/// <summary>
	/// Unlike AddSchedule, this does no duplicate check, and it broadcasts once after the batch,
	/// even when martialIds is empty.
	/// </summary>
	public void AddSchedules(MartialWriteType type, List<string> martialIds)
	{
		foreach (string martialId in martialIds)
		{
			WriteSchedule writeSchedule = new WriteSchedule();
			writeSchedule.WriteType = type;
			writeSchedule.MartialID = martialId;
			writeSchedule.WorkerChrID = -1;
			WorkList.Add(writeSchedule);
		}
		EventDispatcher.Broadcast("ClassRoom.OnUpdateScheduleList");
	}

	/// <summary>
	/// Resets ElapsedTime but keeps Progress, so a job taken over by another worker continues where
	/// it stopped. Any map entry for chrId is replaced, and the job it pointed to keeps its
	/// WorkerChrID unless it was freed beforehand, as TryGetAvailableWriteSchedule does.
	/// </summary>
	public void ScheduleWriting(int chrId, WriteSchedule schedule)
	{
		schedule.WorkerChrID = chrId;
		schedule.ElapsedTime = 0f;
		WritingDataMap[chrId] = schedule;
		SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrId, 12, ID);
		EventDispatcher.Broadcast("ClassRoom.OnUpdateWriteChrList");
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", ID);
	}

	/// <summary>
	/// The ID is stored once, but the character is rescheduled and the events are broadcast on
	/// every call.
	/// </summary>
	public void ScheduleReading(Character character)
	{
		if (!ReadingChrList.Contains(character.ID))
		{
			ReadingChrList.Add(character.ID);
		}
		SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(character.ID, 31, ID);
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", ID);
		EventDispatcher.Broadcast("ClassRoom.OnUpdateReadChrList");
	}

	/// <summary>
	/// Returns false, changing nothing, when chrId has no entry in the map.
	/// </summary>
	public bool UnscheduleWritingChr(int chrId)
	{
		if (!WritingDataMap.TryGetValue(chrId, out var value))
		{
			return false;
		}
		value.WorkerChrID = -1;
		WritingDataMap.Remove(chrId);
		SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrId);
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", ID);
		EventDispatcher.Broadcast("ClassRoom.OnUpdateWriteChrList");
		return true;
	}

	public bool UnscheduleReadingChr(int chrId)
	{
		if (!ReadingChrList.Remove(chrId))
		{
			return false;
		}
		SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrId);
		EventDispatcher.Broadcast("Building.UpdateBuildingItem", ID);
		EventDispatcher.Broadcast("ClassRoom.OnUpdateReadChrList");
		return true;
	}

	/// <summary>
	/// The job leaves WorkList before its worker is released. For an unassigned job this passes -1,
	/// which UnscheduleWritingChr handles like any ID that is absent from the map.
	/// </summary>
	public void RemoveSchedule(int index)
	{
		WriteSchedule writeSchedule = WorkList[index];
		WorkList.RemoveAt(index);
		UnscheduleWritingChr(writeSchedule.WorkerChrID);
		EventDispatcher.Broadcast("ClassRoom.OnUpdateScheduleList");
	}

	/// <summary>
	/// Elapsed game time builds up on each job and turns into progress only once at least one unit
	/// has gathered, at the worker's writing speed times the elapsed time: speed 2.5 with 1.2
	/// elapsed adds 3 to Progress. Finished workers are collected in a pooled list, and removal and
	/// reassignment happen after the loop, because RemoveSchedule and ScheduleWriting change
	/// WritingDataMap, which cannot be modified while it is being enumerated.
	/// </summary>
	public void ProcessWriting()
	{
		if (WritingDataMap.Count == 0)
		{
			return;
		}
		using (ListPool<int>.Block(out var value))
		{
			foreach (KeyValuePair<int, WriteSchedule> item in WritingDataMap)
			{
				int key = item.Key;
				WriteSchedule value2 = item.Value;
				WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(item.Key);
				// Writers not currently dispatched to writing keep their job but make no progress.
				if (workData.Dispatch != DispatchType.Writing)
				{
					continue;
				}
				// WorkData shows the progress from before this tick's increment, scaled from 0–100
				// down to 0–1.
				workData.Progress = value2.Progress / 100f;
				value2.ElapsedTime += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
				// Below one unit of elapsed time, nothing happens and time keeps building up.
				if (!(value2.ElapsedTime < 1f))
				{
					Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(key);
					if (chrByID != null)
					{
						value2.Progress += chrByID.GetWorkSpeed(DispatchType.Writing) * value2.ElapsedTime;
						if (value2.Progress >= 100f)
						{
							MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(value2.MartialID);
							// A Record job collects the martial skill, or else adds a book-record
							// item to the vault. Any other type collects a summary, or else adds a
							// book-summary item.
							if (value2.WriteType == MartialWriteType.Record)
							{
								string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClassRoomRecordDone, skillInfoByID.GetColorName());
								SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, content);
								if (SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill(skillInfoByID.ID))
								{
									StringBuilder stringBuilder = Util.GetStringBuilder();
									SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.CollectMsg), skillInfoByID.GetName()).ToString());
									Util.RecycleStringBuiler(stringBuilder);
								}
								else
								{
									using (ListPool<ItemData>.Block(out var value3))
									{
										// Generates one item into the pooled list and uses element
										// 0; its martial ID, name and description are set after it
										// has been added to the vault.
										SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo("book-record", value3, 1, 0);
										SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, value3[0], 1, MsgShowType.None);
										value3[0].SetCustomStringValue(ItemStringValueType.RelateMartialID, skillInfoByID.ID);
										value3[0].SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RecordName, skillInfoByID.GetColorName()));
										value3[0].SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RecordDesc, skillInfoByID.GetName()));
									}
								}
							}
							else
							{
								string content2 = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClassRoomSummaryDone, skillInfoByID.GetColorName());
								SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, content2);
								if (SingletonMonoBehaviour<TrainingRoomModel>.Instance.CollectSummary(skillInfoByID.ID))
								{
									string arg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SummaryName, skillInfoByID.GetColorName());
									StringBuilder stringBuilder2 = Util.GetStringBuilder();
									SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, stringBuilder2.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.CollectMsg), arg).ToString());
									Util.RecycleStringBuiler(stringBuilder2);
								}
								else
								{
									using (ListPool<ItemData>.Block(out var value4))
									{
										SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo("book-summary", value4, 1, 0);
										SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, value4[0], 1, MsgShowType.None);
										value4[0].SetCustomStringValue(ItemStringValueType.RelateMartialID, skillInfoByID.ID);
										value4[0].SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SummaryName, skillInfoByID.GetColorName()));
										value4[0].SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SummaryDesc, skillInfoByID.GetName()));
									}
								}
							}
							// Progress is not reset, so the job still counts as finished when
							// WorkList is swept below.
							value.Add(key);
						}
					}
					// The elapsed time is spent whenever at least one unit has gathered, even if
					// the character was not found, so a job whose worker is missing never
					// advances.
					value2.ElapsedTime = 0f;
				}
			}
			// Returning here still releases the pooled list through the using block.
			if (value.Count <= 0)
			{
				return;
			}
			// Goes backwards so RemoveAt keeps lower indices valid; RemoveSchedule also releases
			// each finished job's worker and removes it from the map.
			for (int num = WorkList.Count - 1; num >= 0; num--)
			{
				WriteSchedule writeSchedule = WorkList[num];
				if (writeSchedule.Progress >= 100f)
				{
					RemoveSchedule(num);
				}
			}
			// Only workers whose character was found were collected, so the lookup here is not
			// null-checked.
			foreach (int item2 in value)
			{
				Character chrByID2 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(item2);
				if (TryGetAvailableWriteSchedule(chrByID2, out var writeSchedule2))
				{
					ScheduleWriting(item2, writeSchedule2);
				}
			}
			EventDispatcher.Broadcast("ClassRoom.OnUpdateScheduleList");
		}
	}

	/// <summary>
	/// Progress rises by a third of the game time delta and reaches 1 after three units of time. At
	/// that point Progress times three, which is the elapsed time, is passed to PracticeKnowledge:
	/// Progress 1.05 passes 3.15. The reader is unscheduled if the character is gone, or if
	/// practice fails and no next upgradable knowledge can be set; otherwise Progress restarts at
	/// 0. The loop runs backwards because unscheduling removes from ReadingChrList.
	/// </summary>
	public void ProcessReading()
	{
		int num = ReadingChrList.Count - 1;
		while (num >= 0)
		{
			int num2 = ReadingChrList[num];
			WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(num2);
			if (workData.Dispatch == DispatchType.Reading)
			{
				workData.Progress += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime / 3f;
				if (workData.Progress >= 1f)
				{
					Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(num2);
					if (chrByID == null)
					{
						UnscheduleReadingChr(num2);
					}
					else if (!chrByID.PracticeKnowledge(chrByID.playerData.KnowledgeID, workData.Progress * 3f, 1f, needBook: true) && !chrByID.TrySetNextUpgradableKnowledgeID())
					{
						UnscheduleReadingChr(num2);
					}
					else
					{
						workData.Progress = 0f;
					}
				}
			}
			num--;
		}
	}
}

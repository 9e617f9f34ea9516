/*
 * Base class for entities on the map: identity, location, bit-mask state, property overrides and
 * an integer-keyed temp-value dictionary used for timers and flags. Convert picks the subclass
 * from a "Type" field, and the second Convert overload reads shared fields from a positional array
 * under "0" and temp values under "1", the same layout Export writes. GetShowState combines a
 * forced show flag with the info's time tables, and UpdateShowState applies the result, posting
 * appear or disappear text and map events when the player is present. Scan, CheckToReset and Reset
 * drive timed resets and destruction through TempValues entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class MapEntityData
{
	/// <summary>
	/// Looked up from MapEntityModel on first access and cached in m_Info; other methods here look
	/// the info up again instead of using this cache.
	/// </summary>
	[NonSerializedProperty]
	public MapEntityInfo Info
	{
		get
		{
			if (this.m_Info == null)
			{
				this.m_Info = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
			}
			return this.m_Info;
		}
	}

	/// <summary>
	/// Chooses the concrete subclass from the "Type" field, reading 0 when it is missing, and
	/// deserializes with LitJson's ToObject; any other type throws NotImplementedException.
	/// </summary>
	public static MapEntityData Convert(IJsonWrapper input)
	{
		int num = 0;
		IJsonWrapper jsonWrapper = (IJsonWrapper)((IDictionary)input)["Type"];
		if (jsonWrapper != null)
		{
			num = jsonWrapper.GetInt();
		}
		switch ((MapEntityType)num)
		{
		case MapEntityType.Character:
			return input.ToObject<CharacterEntity>();
		case MapEntityType.Item:
			return input.ToObject<ItemEntity>();
		case MapEntityType.EnvironmentObj:
			return input.ToObject<EnvironmentEntity>();
		case MapEntityType.Corpse:
			return input.ToObject<CorpseEntity>();
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Fills base fields from the array at key "0"; every index must match the order Export writes.
	/// </summary>
	public static void Convert(MapEntityData entity, IJsonWrapper input)
	{
		IJsonWrapper jsonWrapper;
		if (input.TryGetData("0", out jsonWrapper))
		{
			IList list = jsonWrapper;
			entity.Type = (list[0] as IJsonWrapper).GetInt();
			entity.ID = (list[1] as IJsonWrapper)?.GetString();
			IJsonWrapper jsonWrapper2 = list[2] as IJsonWrapper;
			// ModID can arrive as an int or a long JSON value, so both forms are read.
			if (jsonWrapper2.GetJsonType() == JsonType.Int)
			{
				entity.ModID = (ulong)jsonWrapper2.GetInt();
			}
			else
			{
				entity.ModID = (ulong)jsonWrapper2.GetLong();
			}
			entity.Dynamic = ((list[3] as IJsonWrapper).GetInt() == 1);
			entity.InfoID = (list[4] as IJsonWrapper)?.GetString();
			// Goes through UpdateTargetId so subclasses resolve their linked target while loading.
			entity.UpdateTargetId((list[5] as IJsonWrapper).GetInt());
			entity.LocationID = (list[6] as IJsonWrapper)?.GetString();
			entity.RegionID = (list[7] as IJsonWrapper)?.GetString();
			entity.OriginLocationID = (list[8] as IJsonWrapper)?.GetString();
			entity.OriginRegionID = (list[9] as IJsonWrapper)?.GetString();
			entity.OriginLocationChanged = ((list[10] as IJsonWrapper).GetInt() == 1);
			entity.State = (EntityState)(list[11] as IJsonWrapper).GetInt();
			entity.CustomDesc = (list[12] as IJsonWrapper)?.GetString();
			entity.UpdateFlag = (list[13] as IJsonWrapper).GetInt();
			entity.LastCheckTime = (list[14] as IJsonWrapper).GetInt();
			// Archives before version 4000 carry no AddedProperty at index 15, so it is reset, and
			// HideOnStartup is read only when the array has more than 16 entries. Newer archives
			// always carry indices 15 and 16, with RemovedProperty optional at 17.
			if (GlobalManager.CurrentArchiveVersion < 4000)
			{
				if (list.Count > 16)
				{
					entity.AddedProperty = default(EntityProperty);
					entity.HideOnStartup = (list[16] as IJsonWrapper).GetBoolean();
				}
			}
			else
			{
				entity.AddedProperty = (EntityProperty)(list[15] as IJsonWrapper).GetInt();
				entity.HideOnStartup = (list[16] as IJsonWrapper).GetBoolean();
				if (list.Count > 17)
				{
					entity.RemovedProperty = (EntityProperty)(list[17] as IJsonWrapper).GetInt();
				}
			}
		}
		// Temp values are stored as an object whose keys are the integer enum values as strings.
		// Dictionary.Add throws on a key already present, so TempValues must exist and hold none
		// of the saved keys beforehand.
		if (input.TryGetData("1", out jsonWrapper))
		{
			foreach (object obj in ((IDictionary)jsonWrapper))
			{
				DictionaryEntry dictionaryEntry = (DictionaryEntry)obj;
				entity.TempValues.Add(int.Parse(dictionaryEntry.Key as string), (dictionaryEntry.Value as IJsonWrapper).GetInt());
			}
		}
	}

	/// <summary>
	/// Writes an 18-element array in the order Convert reads it. Callers wrap this in an object, as
	/// ItemEntity.Export does.
	/// </summary>
	public virtual void Export(JsonStreamWriter writer)
	{
		writer.WritePropertyName("0");
		writer.WriteArrayStart();
		writer.Write(this.Type);
		writer.Write(this.ID);
		writer.Write(this.ModID);
		writer.Write(this.Dynamic ? 1 : 0);
		writer.Write(this.InfoID);
		writer.Write(this.TargetID);
		writer.Write(this.LocationID);
		writer.Write(this.RegionID);
		writer.Write(this.OriginLocationID);
		writer.Write(this.OriginRegionID);
		writer.Write(this.OriginLocationChanged ? 1 : 0);
		writer.Write((int)this.State);
		writer.Write(this.CustomDesc);
		writer.Write(this.UpdateFlag);
		writer.Write(this.LastCheckTime);
		writer.Write((int)this.AddedProperty);
		writer.Write(this.HideOnStartup);
		writer.Write((int)this.RemovedProperty);
		writer.WriteArrayEnd(true);
		// Key "1" is omitted when there are no temp values, and Convert then leaves TempValues as
		// it was.
		if (this.TempValues != null && this.TempValues.Count > 0)
		{
			writer.WritePropertyName("1");
			writer.WriteObjectStart();
			foreach (KeyValuePair<int, int> keyValuePair in this.TempValues)
			{
				writer.WritePropertyName(keyValuePair.Key.ToString());
				writer.Write(keyValuePair.Value);
			}
			writer.WriteObjectEnd(true);
		}
	}

	/// <summary>
	/// Leaves TempValues null; loaders such as ItemEntity.ConvertTo create the dictionary
	/// themselves.
	/// </summary>
	public MapEntityData()
	{
	}

	/// <summary>
	/// Starts with empty location strings and an empty temp dictionary; Type and State keep their
	/// default values.
	/// </summary>
	public MapEntityData(string id, string infoID, int targetID)
	{
		this.ID = id;
		this.InfoID = infoID;
		this.TargetID = targetID;
		this.LocationID = string.Empty;
		this.RegionID = string.Empty;
		this.OriginLocationID = string.Empty;
		this.OriginRegionID = string.Empty;
		this.OriginLocationChanged = false;
		this.TempValues = new Dictionary<int, int>();
	}

	public virtual string GetName()
	{
		return string.Empty;
	}

	public virtual string GetFullName()
	{
		return string.Empty;
	}

	public virtual string GetEditorName()
	{
		return string.Empty;
	}

	public virtual string GetDesc()
	{
		return string.Empty;
	}

	/// <summary>
	/// Strips color tags from the possibly rich-text result of GetName.
	/// </summary>
	public virtual string GetColorlessName()
	{
		return TextFormater.StripColorTags(this.GetName());
	}

	/// <summary>
	/// No-op here; subclasses override it to resolve their linked object.
	/// </summary>
	public virtual void UpdateTargetId(int targetId)
	{
	}

	public virtual T GetTarget<T>() where T : class
	{
		return default(T);
	}

	public virtual void Notify()
	{
	}

	public virtual void ReturnHome()
	{
	}

	public virtual void MeetPlayer()
	{
	}

	/// <summary>
	/// Decides visibility and changes nothing on the entity except LastCheckTime. The first
	/// time-table window containing the current quarter decides; outside every window the entity
	/// hides.
	/// </summary>
	public EntityStateResult GetShowState(MapEntityInfo entityInfo)
	{
		EntityStateResult result = default(EntityStateResult);
		int value;
		// A ShowFlag of 0 forces Normal and 1 forces Hide; any other value falls through to the
		// time tables.
		if (this.TryGetTempValue(EntityTempValue.ShowFlag, out value))
		{
			if (value == 0)
			{
				result.State = EntityState.Normal;
				return result;
			}
			if (value == 1)
			{
				result.State = EntityState.Hide;
				return result;
			}
		}
		// Without time tables, or before time data exists, the entity is always Normal.
		if (entityInfo.TimeTableList == null || entityInfo.TimeTableList.Count == 0 || SingletonMonoBehaviour<TimeModel>.Instance.mUserData == null)
		{
			result.State = EntityState.Normal;
			return result;
		}
		foreach (TimeTable timeTable in entityInfo.TimeTableList)
		{
			// The window is [start, start + Duration) in total quarters. Example: start 96 and
			// Duration 8 cover quarters 96 through 103.
			int num = SingletonMonoBehaviour<TimeModel>.Instance.CalcTotalQuarters(timeTable.DateTime);
			int num2 = num + timeTable.Duration;
			int totalQuarters = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters;
			if (totalQuarters >= num && totalQuarters < num2)
			{
				// A probability of 100 or more always shows the entity inside its window and
				// passes on the table's Reset request.
				if (timeTable.Probability >= 100)
				{
					result.State = EntityState.Normal;
					result.Reset = timeTable.Reset;
					result.ShowDesc = true;
					return result;
				}
				// Rolls once per window entry, tracked by LastCheckTime. Example: Probability 30
				// shows when Random.Range(0, 100) yields 0 to 29. Later checks in the same window
				// keep the current State.
				if (this.LastCheckTime < num || this.LastCheckTime >= num2)
				{
					this.LastCheckTime = totalQuarters;
					if (UnityEngine.Random.Range(0, 100) < timeTable.Probability)
					{
						result.State = EntityState.Normal;
						result.Reset = timeTable.Reset;
						result.ShowDesc = true;
						return result;
					}
					result.State = EntityState.Hide;
					result.ShowDesc = true;
					return result;
				}
				else
				{
					result.State = this.State;
					return result;
				}
			}
		}
		// Reached when no window contains the current quarter.
		result.State = EntityState.Hide;
		result.ShowDesc = true;
		return result;
	}

	/// <summary>
	/// Applies GetShowState to State. A change to Normal may Reset the entity when the time table
	/// asks and allowReset is true; Reset(false) does not call back into this method.
	/// </summary>
	public virtual void UpdateShowState(bool allowReset)
	{
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		EntityState state = this.State;
		EntityStateResult showState = this.GetShowState(entityInfo);
		this.State = showState.State;
		// Returns early when State is unchanged, so text and events are posted only on
		// transitions.
		if (state == this.State)
		{
			return;
		}
		if (this.State == EntityState.Normal)
		{
			if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(this.LocationID, this.RegionID))
			{
				if (showState.ShowDesc)
				{
					string text = entityInfo.GetAppearDesc();
					if (text.Length > 0)
					{
						text = TextFormater.FormatDialogueText(text, null, SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader(), -1);
						SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
					}
				}
				EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", this.ID, true);
			}
			// This Reset happens after the show event, so the regenerated target belongs to an
			// entity already shown.
			if (showState.Reset && allowReset)
			{
				this.Reset(false);
				return;
			}
		}
		else if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(this.LocationID, this.RegionID))
		{
			if (showState.ShowDesc)
			{
				string text2 = entityInfo.GetDisappearDesc();
				if (text2.Length > 0)
				{
					text2 = TextFormater.FormatDialogueText(text2, null, SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader(), -1);
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
				}
			}
			EventDispatcher.Broadcast<string, bool>("Map.ShowEntity", this.ID, false);
		}
	}

	/// <summary>
	/// Pins visibility through the ShowFlag temp value (0 show, 1 hide) that GetShowState checks
	/// first. Entities in other states, such as Dead, only store the flag.
	/// </summary>
	public void ForceShow(bool show)
	{
		if (show)
		{
			this.SetTemporaryValue(EntityTempValue.ShowFlag, 0);
		}
		else
		{
			this.SetTemporaryValue(EntityTempValue.ShowFlag, 1);
		}
		if (this.State == EntityState.Normal || this.State == EntityState.Hide)
		{
			this.UpdateShowState(false);
		}
	}

	/// <summary>
	/// Removes the pin so time tables decide again.
	/// </summary>
	public void CancelForceShow()
	{
		this.RemoveTemporaryValue(EntityTempValue.ShowFlag);
		if (this.State == EntityState.Normal || this.State == EntityState.Hide)
		{
			this.UpdateShowState(false);
		}
	}

	/// <summary>
	/// The base reset clears every temp value, including show flags, reset timers and counters.
	/// </summary>
	public virtual void Reset(bool updateShowState)
	{
		this.TempValues.Clear();
	}

	public virtual void Recover()
	{
	}

	public virtual MapEntityType GetEntityType()
	{
		return MapEntityType.Item;
	}

	public virtual void Release(bool isDead)
	{
	}

	/// <summary>
	/// Only the first initialisation sets the starting State. HideOnStartup also pins ShowFlag to
	/// 1, so the following GetShowState call keeps the entity hidden; without it, time tables may
	/// still hide it.
	/// </summary>
	public virtual void Init(bool firstTime, bool randomBackpack = true)
	{
		if (firstTime)
		{
			if (!this.HideOnStartup)
			{
				this.State = EntityState.Normal;
			}
			else
			{
				this.State = EntityState.Hide;
				this.SetTemporaryValue(EntityTempValue.ShowFlag, 1);
			}
			this.State = this.GetShowState(SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID)).State;
		}
	}

	public virtual void Die(bool killByPlayer = false)
	{
	}

	public void RandomPlace(string locationID)
	{
		SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(locationID, SingletonMonoBehaviour<MapModel>.Instance.GetRandomSpawnRegionID(locationID), this);
	}

	/// <summary>
	/// Needs both an AI registered for this ID and movement permission from RandomQuestModel.
	/// </summary>
	public bool HaveMoveableAI()
	{
		return Singleton<MapEntityAIManager>.Instance.HaveAI(this.ID) && SingletonMonoBehaviour<RandomQuestModel>.Instance.IsEntityMoveable(this.ID);
	}

	public bool HaveInteractableAI()
	{
		int num;
		// Additionally requires that no PauseAI temp value is set, whatever its value.
		return Singleton<MapEntityAIManager>.Instance.HaveAI(this.ID) && SingletonMonoBehaviour<RandomQuestModel>.Instance.IsEntityMoveable(this.ID) && !this.TryGetTempValue(EntityTempValue.PauseAI, out num);
	}

	/// <summary>
	/// Deletes every item in the current backpack list and clears it, then fills a writable list
	/// from each pool in the entity info not marked CreateWhenDie.
	/// </summary>
	public virtual void RandomBackpack()
	{
		List<int> backpackList = this.GetBackpackList(true);
		if (backpackList != null)
		{
			using (List<int>.Enumerator enumerator = backpackList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int id = enumerator.Current;
					SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(id, ItemStorageType.None);
				}
			}
			backpackList.Clear();
		}
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		if (entityInfo.ItemPools != null)
		{
			backpackList = this.GetBackpackList(false);
			foreach (ItemPool itemPool in entityInfo.ItemPools)
			{
				if (!itemPool.CreateWhenDie)
				{
					itemPool.GenerateItem(backpackList);
				}
			}
		}
	}

	public virtual MapEntityData CloneEntity()
	{
		MapEntityData result = Extension.CloneObject<MapEntityData>(this, false);
		return result;
	}

	/// <summary>
	/// Runs the per-scan timers. A due ResetTime resets the entity. Otherwise CycleReset entities
	/// count scans and reset when the count reaches the info's interval.
	/// </summary>
	public virtual void Scan()
	{
		int num;
		if (this.TryGetTempValue(EntityTempValue.ResetTime, out num) && SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters >= num)
		{
			this.Reset(true);
		}
		else
		{
			bool flag = false;
			MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
			if (this.HasProperty(EntityProperty.CycleReset))
			{
				int num2;
				this.TryGetTempValue(EntityTempValue.ResetInterval, out num2);
				// A missing counter reads as 0. Example: with interval 3, scans store 1, then 2,
				// and the third scan reaches 3 and resets, which clears the counter through
				// TempValues.Clear.
				num2++;
				if (num2 >= entityInfo.ResetInterval)
				{
					flag = true;
					this.Reset(true);
				}
				else
				{
					this.SetTemporaryValue(EntityTempValue.ResetInterval, num2);
				}
			}
			// An entity that was just reset, or is Comatose, skips the destruction check.
			if (!flag && !this.CheckState(EntityState.Comatose))
			{
				int num3;
				if (this.TryGetTempValue(EntityTempValue.DestructTime, out num3) && SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters >= num3)
				{
					// Removed first so the destruction is queued only once.
					this.RemoveTemporaryValue(EntityTempValue.DestructTime);
					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(this.ID, false);
					// The message is logged only when the player is at the entity's location. The
					// info's destruct text is used first, otherwise a fallback chosen by Type.
					if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(this.LocationID, this.RegionID))
					{
						string destructDesc = entityInfo.GetDestructDesc();
						if (!string.IsNullOrEmpty(destructDesc))
						{
							SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, destructDesc.ReplaceParam("ENTITY", this.GetName()));
						}
						else if (this.Type == 1)
						{
							ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(this.TargetID);
							if (itemDataByID != null)
							{
								SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ItemDestructMsg, new object[]
								{
									itemDataByID.GetName()
								}));
							}
						}
						else if (this.Type == 0)
						{
							string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EntityLeaveMsg);
							text = text.ReplaceParam("ENTITY", this.GetName());
							SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
						}
					}
				}
			}
		}
	}

	public virtual void OnDayUpdated(int elapsedDays)
	{
	}

	public virtual void GetGeneralInteractions(List<GeneralInteraction> interactions)
	{
	}

	/// <summary>
	/// Adds the info's own special interactions whose AvailableState covers every bit of State and
	/// whose CanShow passes; an info without a list adds nothing.
	/// </summary>
	public virtual void GetSpecialInteractions(List<string> interactions)
	{
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		if (entityInfo.SpecialInteractions != null)
		{
			using (List<string>.Enumerator enumerator = entityInfo.SpecialInteractions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string functionID = enumerator.Current;
					SpecialInteraction specialInteraction = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetSpecialInteraction(functionID);
					if ((specialInteraction.AvailableState & this.State) == this.State && specialInteraction.CanShow())
					{
						interactions.Add(functionID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Base entities have no backpack and return null; the callers here pass false when they add
	/// items to the returned list.
	/// </summary>
	public virtual List<int> GetBackpackList(bool readOnly = true)
	{
		return null;
	}

	/// <summary>
	/// Temp values are keyed by the EntityTempValue integer, which matches the string keys saved
	/// under "1".
	/// </summary>
	public bool TryGetTempValue(EntityTempValue valueName, out int value)
	{
		return this.TempValues.TryGetValue((int)valueName, out value);
	}

	public void SetTemporaryValue(EntityTempValue valueName, int value)
	{
		this.TempValues[(int)valueName] = value;
	}

	public void RemoveTemporaryValue(EntityTempValue valueName)
	{
		this.TempValues.Remove((int)valueName);
	}

	/// <summary>
	/// Runs after an entity is emptied or killed and clears all temp values first. ResetOnDeath
	/// schedules a reset; otherwise a Dead entity without CycleReset is queued for destruction.
	/// </summary>
	public void CheckToReset()
	{
		this.TempValues.Clear();
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		if (this.HasProperty(EntityProperty.ResetOnDeath))
		{
			// Example: at quarter 200 with interval 4, ResetTime becomes 205, and Scan resets the
			// entity once TotalQuarters reaches it.
			this.SetTemporaryValue(EntityTempValue.ResetTime, SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters + entityInfo.ResetInterval + 1);
			return;
		}
		if (!this.HasProperty(EntityProperty.CycleReset) && this.CheckState(EntityState.Dead))
		{
			SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(this.ID, true);
		}
	}

	/// <summary>
	/// Sets OriginLocationChanged, which is saved at array index 10. Reset and ReturnHome in
	/// ItemEntity move non-dynamic entities to this origin.
	/// </summary>
	public void SetOriginLocation(string locationID, string regionID)
	{
		this.OriginLocationChanged = true;
		this.OriginLocationID = locationID;
		this.OriginRegionID = regionID;
	}

	public void AddState(EntityState entityState)
	{
		this.State |= entityState;
	}

	/// <summary>
	/// State is a bit mask; true only when every requested bit is set.
	/// </summary>
	public bool CheckState(EntityState entityState)
	{
		return (this.State & entityState) == entityState;
	}

	/// <summary>
	/// Added and removed overrides stay exclusive per bit, so the latest AddProperty or
	/// RemoveProperty call for a bit wins.
	/// </summary>
	public void AddProperty(EntityProperty property)
	{
		this.AddedProperty |= property;
		this.RemovedProperty &= ~property;
	}

	public void RemoveProperty(EntityProperty property)
	{
		this.RemovedProperty |= property;
		this.AddedProperty &= ~property;
	}

	/// <summary>
	/// Effective properties are the info's set plus AddedProperty, minus RemovedProperty. Example:
	/// info with CycleReset and RemovedProperty CycleReset reports false. An unknown info reports
	/// false, and an empty property set checks true whenever the info exists.
	/// </summary>
	public bool HasProperty(EntityProperty property)
	{
		MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(this.InfoID);
		if (entityInfo == null)
		{
			return false;
		}
		EntityProperty entityProperty = (entityInfo.Property | this.AddedProperty) & ~this.RemovedProperty;
		return (entityProperty & property) == property;
	}

	/// <summary>
	/// Entity kind as an integer; ItemEntity sets 1, and Scan uses 0 for the generic leave message.
	/// </summary>
	public int Type;

	public string ID;

	/// <summary>
	/// A nonzero value makes the editor name add a tag; saved as int or long.
	/// </summary>
	public ulong ModID;

	/// <summary>
	/// ItemEntity's Reset and ReturnHome skip the move home for dynamic entities.
	/// </summary>
	public bool Dynamic;

	public string InfoID;

	/// <summary>
	/// ID of the linked object; set it through UpdateTargetId so subclasses refresh their cached
	/// target.
	/// </summary>
	public int TargetID;

	public string LocationID;

	public string RegionID;

	public string OriginLocationID;

	public string OriginRegionID;

	public bool OriginLocationChanged;

	public EntityState State;

	public string CustomDesc;

	public int UpdateFlag;

	/// <summary>
	/// Quarter of the last probability roll; a new roll happens only when this lies outside the
	/// current time-table window.
	/// </summary>
	public int LastCheckTime;

	/// <summary>
	/// Per-entity property overrides layered over the info's properties by HasProperty.
	/// </summary>
	public EntityProperty AddedProperty;

	public EntityProperty RemovedProperty;

	/// <summary>
	/// Read only on first Init, where it starts the entity hidden with ShowFlag pinned to 1.
	/// </summary>
	public bool HideOnStartup;

	/// <summary>
	/// Integer-keyed timers and flags such as show flag, reset and destruct times and scan
	/// counters; cleared wholesale by Reset and CheckToReset.
	/// </summary>
	public Dictionary<int, int> TempValues;

	/// <summary>
	/// Backing cache used only by the Info property.
	/// </summary>
	private MapEntityInfo m_Info;
}

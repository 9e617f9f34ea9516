/*
 * Script-callable handlers that let a CustomFunction act on map entities, characters, alliances,
 * battle state and stable travel results through the game's singleton models. Each handler
 * evaluates its arguments against the Context, looks up its target, and does nothing when the
 * lookup fails. Arguments are read either by GetArg(i).GetValue(context), copying the needed field
 * out before RecycleReturnData, or through the GetArg*Value helpers. Only GetEntityDataByID and
 * IsAllianceEntryAllowed return data; every other handler returns null. The tie-up handler shares
 * one hostage slot, mUserData.HostageID on MapEntityModel, across calls, and the stable travel
 * handlers add a localized line to StableModel's record for each change they make.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
	/// <summary>
	/// Arg 0 is an entity ID and arg 1 a combined region string that TrySplitMapRegion breaks into
	/// region info ID and region name. Arg 1 is evaluated only once the entity is found, and a
	/// string that will not split moves nothing.
	/// </summary>
	private FunctionReturnData MoveEntity(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		// The string is copied out before the return data is recycled, so nothing reads the
		// FunctionReturnData after it has been handed back.
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null)
		{
			value = function.GetArg(1).GetValue(context);
			string textValue = value.ObjectValue as string;
			RecycleReturnData(value);
			string regionInfoID;
			string regionName;
			if (TrySplitMapRegion(textValue, out regionInfoID, out regionName))
			{
				SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(regionInfoID, regionName, entityData);
			}
		}
		return null;
	}

	/// <summary>
	/// Works like MoveEntity, but also records the destination as the entity's origin location.
	/// </summary>
	private FunctionReturnData MoveEntityAndSetOriginPosition(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null)
		{
			value = function.GetArg(1).GetValue(context);
			string textValue = value.ObjectValue as string;
			RecycleReturnData(value);
			string regionInfoID;
			string regionName;
			// The && short-circuits, so the origin is set only when the split succeeds and
			// MapModel.MoveEntity reports success. A failed move leaves the old origin in place.
			if (TrySplitMapRegion(textValue, out regionInfoID, out regionName) && SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(regionInfoID, regionName, entityData))
			{
				entityData.SetOriginLocation(regionInfoID, regionName);
			}
		}
		return null;
	}

	/// <summary>
	/// Sets an entity's origin without moving it. Unlike the move handlers, both arguments are
	/// evaluated up front. The region must resolve through GetRegionInfo before the entity is even
	/// looked up, so an unknown region leaves the origin unchanged.
	/// </summary>
	private FunctionReturnData SetOriginLocation(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		value = function.GetArg(1).GetValue(context);
		string regionFullIDText = value.ObjectValue as string;
		RecycleReturnData(value);
		string regionInfoID;
		string regionName;
		if (TrySplitMapRegion(regionFullIDText, out regionInfoID, out regionName))
		{
			RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(regionInfoID, regionName);
			if (regionInfo != null)
			{
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
				if (entityData != null)
				{
					entityData.SetOriginLocation(regionInfoID, regionName);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The flag is inverted: arg 0 true sets StopDecay to false and lets the corpse decay, while
	/// false stops decay. Arg 1 is the entity ID.
	/// </summary>
	private FunctionReturnData StopCorpseDecaying(CustomFunction function, Context context)
	{
		bool argBoolValue = GetArgBoolValue(function, 0, context);
		string argObjectValue = GetArgObjectValue<string>(function, 1, context);
		// The as-cast yields null for entities that are not corpses, so other entity types are
		// ignored silently.
		CorpseEntity corpseEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(argObjectValue) as CorpseEntity;
		if (corpseEntity != null)
		{
			corpseEntity.GetTarget<CorpseData>().StopDecay = !argBoolValue;
		}
		return null;
	}

	/// <summary>
	/// Arg 0 is the entity ID and arg 1 says whether it follows the player.
	/// </summary>
	private FunctionReturnData SetEntityFollowPlayer(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string id = value.ObjectValue as string;
		RecycleReturnData(value);
		value = function.GetArg(1).GetValue(context);
		bool boolValue = value.BoolValue;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
		// Characters that have joined the school are left alone here, as they are in the tie-up,
		// coma and navigation handlers.
		if (entityData == null || (entityData.GetEntityType() == MapEntityType.Character && entityData.GetTarget<Character>().IsJoinedSchool()))
		{
			return null;
		}
		SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(id, boolValue);
		return null;
	}

	/// <summary>
	/// Arg 0 says tie (true) or release (false), and arg 1 is the entity ID. Only one hostage is
	/// tracked, in mUserData.HostageID, so tying a new entity first deals with the current one.
	/// </summary>
	private FunctionReturnData SetEntityTiedUp(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		bool boolValue = value.BoolValue;
		RecycleReturnData(value);
		// This branch runs only when tying and a hostage is already recorded. It decides whether
		// the old hostage can be let go before the new one is taken.
		if (boolValue && !string.IsNullOrEmpty(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID))
		{
			MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID);
			if (entityData != null && entityData.State == EntityState.TiedUp)
			{
				// If the current hostage is still tied up and following, the whole call returns
				// here. Arg 1 is never evaluated and no new hostage is taken. For example, with
				// hostage "A" tied and following, a call with (true, "B") changes nothing.
				if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entityData.ID))
				{
					return null;
				}
				// A tied hostage that is not following is freed to Normal. A hostage that is
				// missing or no longer tied keeps its state, and only the slot is cleared below.
				entityData.State = EntityState.Normal;
			}
			// Clearing the slot does not touch follower status. The old hostage's follower flag is
			// unchanged when it was not a follower or could not be found.
			SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID = null;
		}
		value = function.GetArg(1).GetValue(context);
		string argText = value.ObjectValue as string;
		RecycleReturnData(value);
		if (boolValue)
		{
			// The new hostage becomes tied up, is made a follower, and is stored as the hostage,
			// in that order. An unknown or school-joined target returns early, which leaves the
			// slot empty if it was cleared above.
			MapEntityData entityData2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(argText);
			if (entityData2 == null || (entityData2.GetEntityType() == MapEntityType.Character && entityData2.GetTarget<Character>().IsJoinedSchool()))
			{
				return null;
			}
			entityData2.State = EntityState.TiedUp;
			SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(argText, true);
			SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID = argText;
		}
		else
		{
			// On release, follower status is dropped only when the target is the recorded hostage.
			// Releasing some other tied entity just resets its state.
			if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID == argText)
			{
				SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID = null;
				SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(argText, false);
			}
			MapEntityData entityData3 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(argText);
			if (entityData3 == null)
			{
				return null;
			}
			// Only a TiedUp state is reset. Other states such as Comatose are kept.
			if (entityData3.State == EntityState.TiedUp)
			{
				entityData3.State = EntityState.Normal;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets a custom description, which may be null, and broadcasts "EntityDetail.RefreshDesc" with
	/// the entity ID so any detail view can reload it.
	/// </summary>
	private FunctionReturnData SetEntityDesc(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		value = function.GetArg(1).GetValue(context);
		string customDesc = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null)
		{
			entityData.CustomDesc = customDesc;
			EventDispatcher.Broadcast("EntityDetail.RefreshDesc", entityData.ID);
		}
		return null;
	}

	/// <summary>
	/// Same as SetEntityDesc, but clears the custom description instead of setting one.
	/// </summary>
	private FunctionReturnData SetEntityDescNull(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null)
		{
			entityData.CustomDesc = null;
			EventDispatcher.Broadcast("EntityDetail.RefreshDesc", entityData.ID);
		}
		return null;
	}

	/// <summary>
	/// No lookup takes place. The argument string is copied into a fresh return data from
	/// GetReturnData and returned as is, whether or not an entity with that ID exists.
	/// </summary>
	private FunctionReturnData GetEntityDataByID(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string objectValue = value.ObjectValue as string;
		RecycleReturnData(value);
		FunctionReturnData returnData = GetReturnData();
		returnData.ObjectValue = objectValue;
		return returnData;
	}

	/// <summary>
	/// Arg 1 is read only after the target is known to be a non-school CharacterEntity. True faints
	/// only a Normal character and false wakes only a Comatose one, so any other state makes the
	/// call a no-op.
	/// </summary>
	private FunctionReturnData SetEntityComatose(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData is CharacterEntity characterEntity)
		{
			if (characterEntity.GetTarget<Character>().IsJoinedSchool())
			{
				return null;
			}
			value = function.GetArg(1).GetValue(context);
			bool val = value.BoolValue;
			RecycleReturnData(value);
			if (val)
			{
				if (entityData.State == EntityState.Normal)
				{
					characterEntity.Faint(true);
				}
			}
			else if (entityData.State == EntityState.Comatose)
			{
				characterEntity.Awake(false);
			}
		}
		return null;
	}

	/// <summary>
	/// Faints a Normal, non-school character and can schedule a wake-up in quarters on TimeModel's
	/// clock.
	/// </summary>
	private FunctionReturnData SetEntityComatoseWithTime(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData is CharacterEntity characterEntity)
		{
			if (characterEntity.GetTarget<Character>().IsJoinedSchool())
			{
				return null;
			}
			value = function.GetArg(1).GetValue(context);
			int intValue = value.IntValue;
			RecycleReturnData(value);
			if (entityData.State == EntityState.Normal)
			{
				characterEntity.Faint(true);
				// The wake-up time is absolute: with TotalQuarters at 1000 and arg 1 equal to 8,
				// WakeUpTime is stored as 1008. A value of zero or below still faints the
				// character but sets no wake-up time here.
				if (intValue > 0)
				{
					characterEntity.SetTemporaryValue(EntityTempValue.WakeUpTime, SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters + intValue);
				}
			}
		}
		return null;
	}

	private FunctionReturnData RecoverEntity(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		// Recovery is skipped for characters that BattleManager reports as battle entities,
		// checked by the entity's TargetID.
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text) is CharacterEntity characterEntity && !BattleManager.Instance.IsBattleEntity((characterEntity).TargetID))
		{
			characterEntity.Recover();
		}
		return null;
	}

	/// <summary>
	/// Arg 0 is a numeric character ID. The battle check here uses the Character's own ID, and all
	/// four Recover flags are passed as true.
	/// </summary>
	private FunctionReturnData RecoverCharacter(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		int intValue = value.IntValue;
		// The int is already copied into intValue, so recycling after the lookup reads nothing
		// stale.
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		RecycleReturnData(value);
		if (chrByID != null && !BattleManager.Instance.IsBattleEntity(chrByID.ID))
		{
			chrByID.Recover(true, true, true, true);
		}
		return null;
	}

	/// <summary>
	/// Arg 1 is the recovery amount and must be positive. Every injury kind known to
	/// InjuryModel.InjuryInfoMap is tried on the character, and each one for which RecoverInjury
	/// returns true is removed.
	/// </summary>
	private FunctionReturnData RecoverAllInjury(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		int intValue = value.IntValue;
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		RecycleReturnData(value);
		if (chrByID != null)
		{
			value = function.GetArg(1).GetValue(context);
			int intValue2 = value.IntValue;
			RecycleReturnData(value);
			if (intValue2 > 0)
			{
				// The loop walks InjuryModel's map, not the character's own injury list, so
				// RemoveInjury does not change the collection being enumerated.
				foreach (KeyValuePair<string, InjuryInfo> item in SingletonMonoBehaviour<InjuryModel>.Instance.InjuryInfoMap)
				{
					if (chrByID.RecoverInjury(item.Key, intValue2))
					{
						chrByID.RemoveInjury(item.Key);
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Arg 1 names one injury and arg 2 is the amount. A non-positive amount short-circuits before
	/// RecoverInjury is called.
	/// </summary>
	private FunctionReturnData RecoverInjury(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		int intValue = value.IntValue;
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		RecycleReturnData(value);
		if (chrByID != null)
		{
			value = function.GetArg(1).GetValue(context);
			string text = value.ObjectValue as string;
			RecycleReturnData(value);
			value = function.GetArg(2).GetValue(context);
			int intValue2 = value.IntValue;
			RecycleReturnData(value);
			if (intValue2 > 0 && chrByID.RecoverInjury(text, intValue2))
			{
				chrByID.RemoveInjury(text);
			}
		}
		return null;
	}

	/// <summary>
	/// Calls Reset(true) on any existing entity, whatever its type.
	/// </summary>
	private FunctionReturnData ResetEntity(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null)
		{
			entityData.Reset(true);
		}
		return null;
	}

	/// <summary>
	/// The ID is forwarded without any lookup, so handling of unknown IDs is up to
	/// MapEntityModel.ReviveEntity.
	/// </summary>
	private FunctionReturnData ReviveEntity(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string entityID = value.ObjectValue as string;
		RecycleReturnData(value);
		SingletonMonoBehaviour<MapEntityModel>.Instance.ReviveEntity(entityID);
		return null;
	}

	/// <summary>
	/// The argument order is the reverse of the move handlers: arg 0 is the region string and arg 1
	/// the entity ID. The entity argument is evaluated only when the region splits.
	/// </summary>
	private FunctionReturnData ReviveEntityAtPosition(CustomFunction function, Context context)
	{
		string argObjectValue = GetArgObjectValue<string>(function, 0, context);
		if (TrySplitMapRegion(argObjectValue, out string regionInfoID, out string regionName))
		{
			string argObjectValue2 = GetArgObjectValue<string>(function, 1, context);
			SingletonMonoBehaviour<MapEntityModel>.Instance.ReviveEntityAtPosition(argObjectValue2, regionInfoID, regionName);
		}
		return null;
	}

	/// <summary>
	/// Arg 1 is the alliance ID and arg 0 the entry flag. The flag is evaluated only for a known
	/// alliance.
	/// </summary>
	private FunctionReturnData SetAllianceEntry(CustomFunction function, Context context)
	{
		string argObjectValue = GetArgObjectValue<string>(function, 1, context);
		AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(argObjectValue);
		if (allianceData != null)
		{
			bool argBoolValue = GetArgBoolValue(function, 0, context);
			allianceData.SetEntryFlag(argBoolValue);
		}
		return null;
	}

	/// <summary>
	/// Returns true when the alliance's entry state (EntryFlag &gt; 0) matches arg 1. With
	/// EntryFlag 2 and arg 1 true the result is true, and with arg 1 false it is false. For an
	/// unknown alliance, BoolValue is left as GetReturnData supplied it.
	/// </summary>
	private FunctionReturnData IsAllianceEntryAllowed(CustomFunction function, Context context)
	{
		FunctionReturnData returnData = GetReturnData();
		string argObjectValue = GetArgObjectValue<string>(function, 0, context);
		AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(argObjectValue);
		if (allianceData != null)
		{
			bool argBoolValue = GetArgBoolValue(function, 1, context);
			returnData.BoolValue = ((allianceData.EntryFlag > 0) == argBoolValue);
		}
		return returnData;
	}

	/// <summary>
	/// Arg 0 is written straight to DisableHostility, so true turns hostility off. Arg 1 is the
	/// alliance ID.
	/// </summary>
	private FunctionReturnData SetAllianceHostility(CustomFunction function, Context context)
	{
		string argObjectValue = GetArgObjectValue<string>(function, 1, context);
		AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(argObjectValue);
		if (allianceData != null)
		{
			bool argBoolValue = GetArgBoolValue(function, 0, context);
			allianceData.DisableHostility = argBoolValue;
		}
		return null;
	}

	private FunctionReturnData SetAllianceLockingRelationLevel(CustomFunction function, Context context)
	{
		string argObjectValue = GetArgObjectValue<string>(function, 0, context);
		AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(argObjectValue);
		if (allianceData != null)
		{
			// The integer is cast to AllianceRelationLevel without a range check. RelationLocked
			// is set together with the level.
			int argIntValue = GetArgIntValue(function, 1, context);
			allianceData.RelationLocked = true;
			allianceData.LockingRelationLevel = (AllianceRelationLevel)argIntValue;
		}
		return null;
	}

	/// <summary>
	/// Clears only the lock flag. LockingRelationLevel keeps its last value.
	/// </summary>
	private FunctionReturnData SetAllianceRelationLevelUnlocked(CustomFunction function, Context context)
	{
		string argObjectValue = GetArgObjectValue<string>(function, 0, context);
		AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(argObjectValue);
		if (allianceData != null)
		{
			allianceData.RelationLocked = false;
		}
		return null;
	}

	/// <summary>
	/// The character lookup only gates the call. BattleManager receives the raw ID from arg 0 and
	/// the position from arg 1.
	/// </summary>
	private FunctionReturnData SetBattlePosForChr(CustomFunction function, Context context)
	{
		int argIntValue = GetArgIntValue(function, 0, context);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(argIntValue);
		if (chrByID != null)
		{
			int argIntValue2 = GetArgIntValue(function, 1, context);
			BattleManager.Instance.SetCharacterPos(argIntValue, argIntValue2);
		}
		return null;
	}

	/// <summary>
	/// Arg 0 must evaluate to a BattleEntity object. The camera is pointed at the transform of that
	/// entity's view, found by ID.
	/// </summary>
	private FunctionReturnData SetCameraTarget(CustomFunction function, Context context)
	{
		BattleEntity argObjectValue = GetArgObjectValue<BattleEntity>(function, 0, context);
		if (argObjectValue != null)
		{
			BattleEntityView entityViewByID = BattleManager.Instance.GetEntityViewByID(argObjectValue.ID);
			BattleManager.Instance.SetCameraTarget(entityViewByID.transform);
		}
		return null;
	}

	/// <summary>
	/// The stable work entry is picked by the TriggerPlayer value from the context. The
	/// TryGetIntArg result is not checked, so a missing value falls through to GetWorkData with
	/// whatever the out value holds.
	/// </summary>
	private FunctionReturnData AddStableTravelItem(CustomFunction function, Context context)
	{
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		StableWorkData workData = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(intValue);
		if (workData != null)
		{
			int argIntValue = GetArgIntValue(function, 0, context);
			string argObjectValue = GetArgObjectValue<string>(function, 1, context);
			int num = GetArgIntValue(function, 2, context);
			// The pooled list is handed back when the using block ends, so the generated item IDs
			// must be copied into the backpack inside it.
			using (ListPool<ItemData>.Block(out var resultList))
			{
				// Arg 0 is a count: one GenerateItemDataFromInfo call per unit, each passing 1 and
				// 0 for its last two parameters. A count of 3 makes three calls, and every item
				// they add to resultList has its ID put in the backpack.
				for (int i = 0; i < argIntValue; i++)
				{
					SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(argObjectValue, resultList, 1, 0);
				}
				for (int j = 0; j < resultList.Count; j++)
				{
					ItemData itemData = resultList[j];
					workData.Backpack.Add(itemData.ID);
				}
			}
			// The record line is written only when the item info resolves. It is formatted with
			// the item's "Name" text and the requested count.
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(argObjectValue, out var info))
			{
				string text = Singleton<LocalizationManager>.Instance.FormatTextID("41502", info.GetText("Name"), argIntValue.ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
		}
		return null;
	}

	/// <summary>
	/// Changes the relation with the alliance named by TriggerStableAlliance by arg 0. When arg 1
	/// is true, the alliance's own favor changes by double that amount.
	/// </summary>
	private FunctionReturnData AddStableTravelAllianceRelation(CustomFunction function, Context context)
	{
		string objectArg = context.GetObjectArg<string>(ContextArgType.TriggerStableAlliance);
		int argIntValue = GetArgIntValue(function, 0, context);
		int num = argIntValue * 2;
		bool argBoolValue = GetArgBoolValue(function, 1, context);
		// Both changes pass the signed amount in Increase mode. For arg 0 = -3 with the flag set,
		// the relation gets -3 and the favor -6, and the records below show 3 and 6 through the
		// negative-case texts.
		SingletonMonoBehaviour<SchoolModel>.Instance.ChangeAllianceRelationValue(objectArg, argIntValue, ValueAlterMode.Increase, MsgShowType.None, false);
		if (argBoolValue)
		{
			SingletonMonoBehaviour<AllianceModel>.Instance.ChangeAllianceOwnFavor(objectArg, num, ValueAlterMode.Increase, MsgShowType.None, -1);
		}
		AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(objectArg);
		// Zero counts as a gain. Negative amounts use separate text IDs and are shown as positive
		// magnitudes.
		if (argIntValue >= 0)
		{
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41503", allianceInfo.GetName(), argIntValue.ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			if (argBoolValue)
			{
				text = Singleton<LocalizationManager>.Instance.FormatTextID("41505", allianceInfo.GetName(), num.ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
		}
		else
		{
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41504", allianceInfo.GetName(), (-argIntValue).ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			if (argBoolValue)
			{
				text = Singleton<LocalizationManager>.Instance.FormatTextID("41506", allianceInfo.GetName(), (-num).ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the signed arg 0 to the work entry's Wallet. The record text is chosen by sign and
	/// always shows a non-negative number.
	/// </summary>
	private FunctionReturnData AddStableTravelMoney(CustomFunction function, Context context)
	{
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		StableWorkData workData = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(intValue);
		if (workData != null)
		{
			int argIntValue = GetArgIntValue(function, 0, context);
			workData.Wallet += argIntValue;
			if (argIntValue >= 0)
			{
				string text = Singleton<LocalizationManager>.Instance.FormatTextID("41500", argIntValue.ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
			else
			{
				string text = Singleton<LocalizationManager>.Instance.FormatTextID("41501", (-argIntValue).ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
		}
		return null;
	}

	/// <summary>
	/// Applies the signed moral change to the trigger player's character and logs it with gain or
	/// loss text.
	/// </summary>
	private FunctionReturnData AddStableTravelMoral(CustomFunction function, Context context)
	{
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		if (chrByID != null)
		{
			int argIntValue = GetArgIntValue(function, 0, context);
			chrByID.ChangeAttribute(CharacterPropertyType.Moral, argIntValue, ValueAlterMode.Increase);
			if (argIntValue >= 0)
			{
				string text = Singleton<LocalizationManager>.Instance.FormatTextID("41509", argIntValue.ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
			else
			{
				string text = Singleton<LocalizationManager>.Instance.FormatTextID("41510", (-argIntValue).ToString());
				SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
			}
		}
		return null;
	}

	/// <summary>
	/// Arg 0 is a knowledge ID and arg 1 an experience amount. A non-positive amount returns before
	/// any change or record.
	/// </summary>
	private FunctionReturnData AddStableTravelSkillExp(CustomFunction function, Context context)
	{
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		if (chrByID != null)
		{
			string argObjectValue = GetArgObjectValue<string>(function, 0, context);
			int argIntValue = GetArgIntValue(function, 1, context);
			if (argIntValue <= 0)
			{
				return null;
			}
			// Only a learnable skill is learned, and experience is granted only if it can still be
			// upgraded, with int.MaxValue passed as the cap argument. The record below is written
			// whenever the character exists and the amount is positive, even if no experience was
			// gained.
			if (chrByID.CanLearnKnowledge(argObjectValue, out var _))
			{
				KnowledgeSkillData knowledgeSkillData = chrByID.LearnKnowledgeSkill(argObjectValue);
				if (chrByID.IsKnowledgeUpgradable(argObjectValue, false, false))
				{
					knowledgeSkillData.GainExp(chrByID, argIntValue, int.MaxValue, false, false);
				}
			}
			KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(argObjectValue);
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41507", knowledgeInfoByID.GetName(), argIntValue.ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		}
		return null;
	}

	/// <summary>
	/// Raises a knowledge skill level by a positive amount on the trigger player's character. The
	/// knowledge info is looked up first, for the name used in the record.
	/// </summary>
	private FunctionReturnData AddStableTravelSkillLvl(CustomFunction function, Context context)
	{
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		if (chrByID != null)
		{
			string argObjectValue = GetArgObjectValue<string>(function, 0, context);
			int argIntValue = GetArgIntValue(function, 1, context);
			if (argIntValue <= 0)
			{
				return null;
			}
			KnowledgeSkillInfo knowledgeInfoByID = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(argObjectValue);
			chrByID.ChangeKnowledgeSkillLevel(argObjectValue, argIntValue, ValueAlterMode.Increase);
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41508", knowledgeInfoByID.GetName(), argIntValue.ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		}
		return null;
	}

	/// <summary>
	/// Prestige belongs to SchoolModel, not a character, so no TriggerPlayer lookup is needed. The
	/// signed change is logged by sign like the other stable records.
	/// </summary>
	private FunctionReturnData AddStableTravelPrestige(CustomFunction function, Context context)
	{
		int argIntValue = GetArgIntValue(function, 0, context);
		SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(argIntValue, MsgShowType.None, -1);
		if (argIntValue >= 0)
		{
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41511", argIntValue.ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		}
		else
		{
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41512", (-argIntValue).ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		}
		return null;
	}

	/// <summary>
	/// Only positive amounts are added. They go to the point store under the bounty model's
	/// ContributionInfoID.
	/// </summary>
	private FunctionReturnData AddStableTravelBountyPoint(CustomFunction function, Context context)
	{
		int argIntValue = GetArgIntValue(function, 0, context);
		if (argIntValue <= 0)
		{
			return null;
		}
		SingletonMonoBehaviour<PointStoreModel>.Instance.SetAccumulatePoint(SingletonMonoBehaviour<BountyModel>.Instance.mGameData.ContributionInfoID, argIntValue, ValueAlterMode.Increase, false, -1);
		string text = Singleton<LocalizationManager>.Instance.FormatTextID("41515", argIntValue.ToString());
		SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		return null;
	}

	/// <summary>
	/// The amount check comes before the character lookup. A positive value is added as potential
	/// and logged only when the trigger character exists.
	/// </summary>
	private FunctionReturnData AddStableTravelExp(CustomFunction function, Context context)
	{
		int argIntValue = GetArgIntValue(function, 0, context);
		if (argIntValue <= 0)
		{
			return null;
		}
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(intValue);
		if (chrByID != null)
		{
			chrByID.AddPotential(argIntValue, false);
			string text = Singleton<LocalizationManager>.Instance.FormatTextID("41513", argIntValue.ToString());
			SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		}
		return null;
	}

	/// <summary>
	/// Unlike the character-based handlers, the player ID goes to ChannelModel.AddZhenqi without
	/// checking that a character exists, and the record is written regardless.
	/// </summary>
	private FunctionReturnData AddStableTravelZhenqi(CustomFunction function, Context context)
	{
		int argIntValue = GetArgIntValue(function, 0, context);
		if (argIntValue <= 0)
		{
			return null;
		}
		context.TryGetIntArg(ContextArgType.TriggerPlayer, out var intValue);
		SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(intValue, argIntValue);
		string text = Singleton<LocalizationManager>.Instance.FormatTextID("41514", argIntValue.ToString());
		SingletonMonoBehaviour<StableModel>.Instance.AddStableRecord(text, false);
		return null;
	}

	/// <summary>
	/// Sends a non-school character entity toward a region. Arg 1 is evaluated only after the
	/// entity check passes.
	/// </summary>
	private FunctionReturnData EntityNavigation(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text) is CharacterEntity characterEntity && !characterEntity.GetTarget<Character>().IsJoinedSchool())
		{
			value = function.GetArg(1).GetValue(context);
			string textValue = value.ObjectValue as string;
			RecycleReturnData(value);
			if (TrySplitMapRegion(textValue, out string regionInfoID, out string regionName))
			{
				characterEntity.Navigation(regionInfoID, regionName);
			}
		}
		return null;
	}

	/// <summary>
	/// Enrollment goes through SchoolModel using the entity ID string, and only for entities of
	/// type Character.
	/// </summary>
	private FunctionReturnData EnrollEntity(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
		{
			SingletonMonoBehaviour<SchoolModel>.Instance.EnrollChr(text, true);
		}
		return null;
	}

	/// <summary>
	/// Args are entity ID, item info ID, then two integers. Arg 3 goes in the
	/// GenerateItemDataFromInfo slot that AddStableTravelItem fills with 1, and arg 2 in the slot
	/// it fills with 0. All four are evaluated before the entity lookup.
	/// </summary>
	private FunctionReturnData CreateEntityBackpackItem(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string entityID = value.ObjectValue as string;
		RecycleReturnData(value);
		value = function.GetArg(1).GetValue(context);
		string objectValue = value.ObjectValue as string;
		RecycleReturnData(value);
		value = function.GetArg(2).GetValue(context);
		int intValue = value.IntValue;
		RecycleReturnData(value);
		value = function.GetArg(3).GetValue(context);
		int intValue2 = value.IntValue;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		// The null-conditional yields null for an unknown entity, so the single null check covers
		// both a missing entity and a missing backpack.
		List<int> backpackList = entityData?.GetBackpackList(false);
		if (backpackList != null)
		{
			using (ListPool<ItemData>.Block(out var resultList))
			{
				SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(objectValue, resultList, intValue2, intValue);
				foreach (ItemData item in resultList)
				{
					// Each generated item is moved with its full Amount into the backpack list,
					// with null as the source.
					SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(item, item.Amount, null, backpackList, true);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Removes up to arg 2 units of item kind arg 1, taking stacks from the back of the entity's
	/// backpack toward the front.
	/// </summary>
	private FunctionReturnData RemoveEntityBackpackItem(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string id = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
		if (entityData == null)
		{
			return null;
		}
		List<int> backpackList = entityData.GetBackpackList(true);
		if (backpackList != null)
		{
			value = function.GetArg(1).GetValue(context);
			string infoID = value.ObjectValue as string;
			RecycleReturnData(value);
			value = function.GetArg(2).GetValue(context);
			int intValue = value.IntValue;
			RecycleReturnData(value);
			int num = backpackList.Count - 1;
			// The reverse walk keeps RemoveAt from shifting entries that are still to be visited.
			// IDs with no ItemData are pruned whenever the walk reaches them.
			while (num >= 0)
			{
				ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpackList[num]);
				if (itemDataByID == null)
				{
					backpackList.RemoveAt(num);
				}
				else if (itemDataByID.InfoID.Equals(infoID))
				{
					// Whole stacks are deleted until the remainder fits in one stack, which is
					// then reduced. To remove 5 with stacks of 3 and then 4 from the back: the
					// 3-stack is deleted leaving 2 to remove, and the 4-stack drops to 2. If fewer
					// units exist, every matching stack goes and the loop ends.
					if (intValue >= itemDataByID.Amount)
					{
						intValue -= itemDataByID.Amount;
						SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemDataByID, ItemStorageType.PersonalBackpack);
						backpackList.RemoveAt(num);
					}
					else
					{
						itemDataByID.Amount -= intValue;
						intValue = 0;
					}
					// Stopping at zero means dangling IDs nearer the front are not pruned on this
					// call.
					if (intValue == 0)
					{
						break;
					}
				}
				num--;
			}
		}
		return null;
	}

	/// <summary>
	/// Arg 0 is the entity, arg 2 a specific item instance ID and arg 1 the amount. Only the last
	/// occurrence of that ID is handled, because the loop breaks after the first match from the
	/// back.
	/// </summary>
	private FunctionReturnData RemoveEntityBackpackItemByID(CustomFunction function, Context context)
	{
		string argObjectValue = GetArgObjectValue<string>(function, 0, context);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(argObjectValue);
		if (entityData == null)
		{
			return null;
		}
		List<int> backpackList = entityData.GetBackpackList(true);
		if (backpackList != null)
		{
			int argIntValue = GetArgIntValue(function, 2, context);
			int num = backpackList.Count - 1;
			while (num >= 0)
			{
				if (backpackList[num] != argIntValue)
				{
					num--;
					continue;
				}
				ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpackList[num]);
				if (itemDataByID == null)
				{
					backpackList.RemoveAt(num);
				}
				else
				{
					// The amount is evaluated only once a live match is found. An amount equal to
					// or above the stack size deletes the item. For example, a stack of 5 with
					// amount 5 is deleted, while amount 2 leaves 3.
					int argIntValue2 = GetArgIntValue(function, 1, context);
					if (itemDataByID.Amount > argIntValue2)
					{
						itemDataByID.Amount -= argIntValue2;
					}
					else
					{
						SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemDataByID, ItemStorageType.PersonalBackpack);
						backpackList.RemoveAt(num);
					}
				}
				break;
			}
		}
		return null;
	}

	/// <summary>
	/// Arg 1 is the entity and arg 0 a run flag: false pauses by setting the PauseAI temporary
	/// value to 1, and true removes it. Entities without the HaveAI property are skipped.
	/// </summary>
	private FunctionReturnData PauseCharacterEntityAI(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(1).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text) is CharacterEntity characterEntity && characterEntity.HasProperty(EntityProperty.HaveAI))
		{
			value = function.GetArg(0).GetValue(context);
			bool boolValue = value.BoolValue;
			RecycleReturnData(value);
			if (!boolValue)
			{
				characterEntity.SetTemporaryValue(EntityTempValue.PauseAI, 1);
			}
			else
			{
				characterEntity.RemoveTemporaryValue(EntityTempValue.PauseAI);
			}
		}
		return null;
	}

	private FunctionReturnData PickEntityBackpack(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text);
		if (entityData != null)
		{
			List<int> backpackList = entityData.GetBackpackList(true);
			if (backpackList != null)
			{
				// Each live item is added to the player's backpack inventory with its full amount
				// and a record message. Afterwards the list is cleared, which also drops IDs that
				// had no ItemData.
				foreach (int item in backpackList)
				{
					ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(item);
					if (itemDataByID != null)
					{
						SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemDataByID, itemDataByID.Amount, MsgShowType.Record);
					}
				}
				backpackList.Clear();
			}
		}
		return null;
	}

	private FunctionReturnData PickItemEntity(CustomFunction function, Context context)
	{
		FunctionReturnData value = function.GetArg(0).GetValue(context);
		string text = value.ObjectValue as string;
		RecycleReturnData(value);
		// Only ItemEntity targets are picked up. Other entity types are ignored.
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(text) is ItemEntity itemEntity)
		{
			itemEntity.PickUp();
		}
		return null;
	}

	/// <summary>
	/// Passes the numeric character ID from arg 0 straight to ChannelModel, with no lookup here.
	/// </summary>
	private FunctionReturnData SpecificCharacterBreakAllAcupoint(CustomFunction function, Context context)
	{
		int argIntValue = GetArgIntValue(function, 0, context);
		SingletonMonoBehaviour<ChannelModel>.Instance.BreakAllAcupointWithoutZhenqi(argIntValue);
		return null;
	}
}

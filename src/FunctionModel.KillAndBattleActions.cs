/*
 * Script-callable actions on FunctionModel that remove or kill map entities, change hatred, start
 * kill, compete and provoke battles, add battle targets, edit shops and point stores, set entity
 * temporary values and teleport the player. Each reads its arguments by evaluating
 * function.GetArg(n) against the Context, or through the GetArg* helpers, and hands evaluated
 * FunctionReturnData back with RecycleReturnData once the plain value has been copied out. Every
 * method returns null, so callers get no success signal. The kill methods scan region entity ID
 * lists in MapInfo and, for map-wide variants, also in MapData under the same key, skipping
 * characters that BattleManager reports as battle entities. The battle starters fill pooled ID
 * lists, combine BattleSettings flags and call BattleManager.TryPrepareBattle.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
	/// <summary>
	/// Queues every entity of the map named by argument 0 for destruction with the flag false. It
	/// scans the MapInfo regions first, then the MapData regions under the same key when MapModel
	/// has them. An ID that appears in both scans is passed to AddToDestructionList once per list
	/// that holds it.
	/// </summary>
	private FunctionReturnData RemoveAllEntityInMap(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string fullMapID = arg0.ObjectValue as string;
		// The string was already copied into a local, so the pooled return data can go back now
		// and must not be touched afterwards.
		RecycleReturnData(arg0);

		// With no MapInfo for the ID nothing is queued, and MapData is not consulted either, since
		// that pass is nested inside this check.
		MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(fullMapID);
		if (mapInfo != null)
		{
			foreach (RegionInfo regionInfo in mapInfo.RegionDataDict.Values)
			{
				foreach (string entityID in regionInfo.EntityIDList)
				{
					MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
					// IDs whose entity data no longer exists are skipped rather than queued.
					if (entityData == null)
						continue;

					// Only character entities are tested for battle membership; a character whose
					// TargetID is in the current battle stays, while every other entity type is
					// queued.
					if (entityData is CharacterEntity chrEntity && BattleManager.Instance.IsBattleEntity(chrEntity.TargetID))
						continue;

					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID, false);
				}
			}

			// Second pass over the MapData regions, with the same skip rules as the MapInfo pass.
			if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(fullMapID, out MapData mapData))
			{
				foreach (RegionInfo regionInfo in mapData.RegionDataDict.Values)
				{
					foreach (string entityID in regionInfo.EntityIDList)
					{
						MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
						if (entityData == null)
							continue;

						if (entityData is CharacterEntity chrEntity && BattleManager.Instance.IsBattleEntity(chrEntity.TargetID))
							continue;

						SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID, false);
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Changes character chrID's hatred toward targetChrID, then refreshes the entity detail panel
	/// when that panel is showing the affected character. With hatred value 10, Increase calls
	/// ChangeHatred(target, 10), Decrease calls ChangeHatred(target, -10), and Set replaces the
	/// stored value with 10.
	/// </summary>
	private FunctionReturnData SetHatred(CustomFunction function, Context context)
    {
		/* Arguments
		 *	0: 社交角色ID;
		 *	1: 仇恨对象ID;
		 *	2: 方式(对应ValueAlterMode);
		 *	3: 仇恨值;
		*/

		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		int chrID = arg0.IntValue;
		RecycleReturnData(arg0);

		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrID);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		int targetChrID = arg1.IntValue;
		RecycleReturnData(arg1);

		FunctionReturnData arg2 = function.GetArg(2).GetValue(context);
		// The raw int is cast without validation; a value matching none of the three cases below
		// falls through the switch and changes nothing.
		ValueAlterMode value = (ValueAlterMode)arg2.IntValue;
		RecycleReturnData(arg2);

		FunctionReturnData arg3 = function.GetArg(3).GetValue(context);
		int hatredValue = arg3.IntValue;
		RecycleReturnData(arg3);

		switch (value)
		{
			case ValueAlterMode.Increase:
				socialData.ChangeHatred(targetChrID, hatredValue);
				break;

			case ValueAlterMode.Decrease:
				socialData.ChangeHatred(targetChrID, -hatredValue);
				break;

			case ValueAlterMode.Set:
				socialData.SetHatred(targetChrID, hatredValue);
				break;
		}

		// The refresh event is sent only when all four checks pass: the target is the player's
		// leader, the EntityDetail panel is open, and the interacting entity is a character whose
		// TargetID equals chrID. That means the open panel shows the character whose hatred toward
		// the leader just changed.
		if (targetChrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID
			&& SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.EntityDetail)
			&& SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.Type == (int)MapEntityType.Character
			&& SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.TargetID == chrID)
			EventDispatcher.Broadcast("EntityDetail.UpdateHatred");

		return null;
	}

	/// <summary>
	/// Kills one entity by ID. If the entity is missing or is part of the current battle, nothing
	/// happens. Otherwise the entity's target is read as a Character: one that has not joined a
	/// school gets Die(), and one that has joined is queued for destruction with the flag true.
	/// </summary>
	private FunctionReturnData KillCharacterEntity(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string entityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		
		if (entityData == null)
			return null;

		if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
			return null;

		// GetTarget<Character>() is called without checking the entity type, so the caller is
		// expected to pass a character entity ID.
		Character chr = entityData.GetTarget<Character>();
		if (!chr.IsJoinedSchool())
			entityData.Die();
		else
			SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityID, true);

		return null;
	}

	/// <summary>
	/// Argument 0 is a combined region ID that TrySplitMapRegion breaks into map and region keys;
	/// if it cannot be split or the region is unknown, nothing happens. Argument 1, an InfoID, is
	/// evaluated only after the region is found. Matching characters are killed or queued by the
	/// same school rule as KillCharacterEntity.
	/// </summary>
	private FunctionReturnData KillChrEntityInfoInRegion(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string regionID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		if (TrySplitMapRegion(regionID, out string mapKey, out string regionKey))
		{
			RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapKey, regionKey);
			if (regionInfo == null)
				return null;

			FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
			string infoID = arg1.ObjectValue as string;
			RecycleReturnData(arg1);

			// Walks from the end, so if Die or AddToDestructionList removes the current ID from
			// this list, the indices still to be visited do not shift.
			for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
			{
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(regionInfo.EntityIDList[i]);
				// Skips missing entities, entities that are not CharacterEntity, and characters
				// with a different InfoID. The pattern variable chrEntity is used only once all
				// three tests pass.
				if (entityData == null || !(entityData is CharacterEntity chrEntity) || !entityData.InfoID.Equals(infoID))
					continue;

				if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
					continue;

				Character chr = chrEntity.GetTarget<Character>();
				if (!chr.IsJoinedSchool())
					entityData.Die();
				else
					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, true);
			}
		}

		return null;
	}

	/// <summary>
	/// Map-wide form of KillChrEntityInfoInRegion. Both arguments are evaluated up front, then
	/// every region of the map's MapInfo is scanned, followed by every region of its MapData when
	/// one exists under the same key.
	/// </summary>
	private FunctionReturnData KillChrEntityInfoInMap(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string fullMapKey = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		string infoID = arg1.ObjectValue as string;
		RecycleReturnData(arg1);

		MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(fullMapKey);
		// An unknown map returns early, so the MapData pass below is also skipped even if MapModel
		// holds data for this key.
		if (mapInfo == null)
			return null;

		foreach (RegionInfo regionInfo in mapInfo.RegionDataDict.Values)
		{
			for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
			{
				string entityID = regionInfo.EntityIDList[i];
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
				if (entityData == null || !(entityData is CharacterEntity chrEntity) || !entityData.InfoID.Equals(infoID))
					continue;

				if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
					continue;

				Character chr = chrEntity.GetTarget<Character>();
				if (!chr.IsJoinedSchool())
					entityData.Die();
				else
					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, true);
			}
		}

		// Second pass with identical filters and kill rules, over the regions kept in MapData.
		if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(fullMapKey, out MapData mapData))
		{
			foreach (RegionInfo regionInfo in mapData.RegionDataDict.Values)
			{
				for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
				{
					string entityID = regionInfo.EntityIDList[i];
					MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
					if (entityData == null || !(entityData is CharacterEntity chrEntity) || !entityData.InfoID.Equals(infoID))
						continue;

					if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
						continue;

					Character chr = chrEntity.GetTarget<Character>();
					if (!chr.IsJoinedSchool())
						entityData.Die();
					else
						SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, true);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Same as KillChrEntityInfoInRegion but with no InfoID filter, so every non-battle character
	/// entity in the region is handled. No second argument is read.
	/// </summary>
	private FunctionReturnData KillAllChrEntityInRegion(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string regionID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		if (TrySplitMapRegion(regionID, out string mapKey, out string regionKey))
		{
			RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapKey, regionKey);
			if (regionInfo == null)
				return null;

			// Reverse order for the same reason as in the InfoID variant: a removal during the
			// body must not shift unvisited indices.
			for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
			{
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(regionInfo.EntityIDList[i]);
				if (entityData == null || !(entityData is CharacterEntity chrEntity))
					continue;

				if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
					continue;

				Character chr = chrEntity.GetTarget<Character>();
				if (!chr.IsJoinedSchool())
					entityData.Die();
				else
					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, true);
			}
		}

		return null;
	}

	/// <summary>
	/// Kills every non-battle character entity on the map, first through MapInfo regions and then
	/// through MapData regions when present. It applies the same Die or destruction-queue choice by
	/// school membership.
	/// </summary>
	private FunctionReturnData KillAllChrEntityInMap(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string fullMapKey = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(fullMapKey);
		if (mapInfo == null)
			return null;

		foreach (RegionInfo regionInfo in mapInfo.RegionDataDict.Values)
		{
			for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
			{
				string entityID = regionInfo.EntityIDList[i];
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
				if (entityData == null || !(entityData is CharacterEntity chrEntity))
					continue;

				if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
					continue;

				Character chr = chrEntity.GetTarget<Character>();
				if (!chr.IsJoinedSchool())
					entityData.Die();
				else
					SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, true);
			}
		}

		// Entities listed under both MapInfo and MapData are met once per pass; the battle and
		// null checks are repeated each time.
		if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(fullMapKey, out MapData mapData))
		{
			foreach (RegionInfo regionInfo in mapData.RegionDataDict.Values)
			{
				for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
				{
					string entityID = regionInfo.EntityIDList[i];
					MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
					if (entityData == null || !(entityData is CharacterEntity chrEntity))
						continue;

					if (BattleManager.Instance.IsBattleEntity(entityData.TargetID))
						continue;

					Character chr = chrEntity.GetTarget<Character>();
					if (!chr.IsJoinedSchool())
						entityData.Die();
					else
						SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entityData.ID, true);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Starts a Kill battle from explicit arguments: 0 is the NPC entity ID, 1 a List&lt;int&gt; of
	/// dispatched character IDs, 2 a List&lt;string&gt; of target entity IDs, 3 canEscape and 4
	/// continueOnDefeat. If an argument of the wrong type is given for 1 or 2, the matching list
	/// stays empty instead of failing.
	/// </summary>
	private FunctionReturnData BattleForKill(CustomFunction function, Context context)
    {
		// Both lists come from ListPool and go back with ListPool.Recycle at the end of the method
		// after TryPrepareBattle has used them.
		List<int> dispatchedChrIDs = ListPool<int>.Get();
		List<int> targetChrIDs = ListPool<int>.Get();

		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string npcEntityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		// AddRange copies the IDs, so the pooled list does not depend on the argument value that
		// is recycled on the next line.
		if(arg1.ObjectValue is List<int> list)
			dispatchedChrIDs.AddRange(list);
		RecycleReturnData(arg1);

		FunctionReturnData arg2 = function.GetArg(2).GetValue(context);
		if (arg2.ObjectValue is List<string> entityIDs)
		{
			// Entity IDs are converted to their TargetIDs; IDs with no entity data are dropped, so
			// the target list can be shorter than the input list.
			foreach (string entityID in entityIDs)
			{
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
				if (entityData != null)
					targetChrIDs.Add(entityData.TargetID);
			}
		}
		RecycleReturnData(arg2);

		FunctionReturnData arg3 = function.GetArg(3).GetValue(context);
		bool canEscape = arg3.BoolValue;
		RecycleReturnData(arg3);

		FunctionReturnData arg4 = function.GetArg(4).GetValue(context);
		bool continueOnDefeat = arg4.BoolValue;
		RecycleReturnData(arg4);

		// Flags start from None and are ORed in. For example, canEscape false with
		// continueOnDefeat true gives settings equal to DisallowEscape alone.
		BattleSettings settings = BattleSettings.None;
		if (!canEscape)
			settings |= BattleSettings.DisallowEscape;

		if (!continueOnDefeat)
			settings |= BattleSettings.ContinueOnDefeat;

		// The battle is keyed by BattleType.Kill, the context's CurModID and the NPC entity ID.
		// Whether it actually starts is left to TryPrepareBattle.
		BattleManager.Instance.TryPrepareBattle(BattleType.Kill, context.CurModID, npcEntityID, settings, dispatchedChrIDs, targetChrIDs);
		
		ListPool<int>.Recycle(dispatchedChrIDs);
		ListPool<int>.Recycle(targetChrIDs);
		return null;
	}

	/// <summary>
	/// Variant of BattleForKill that takes the dispatched characters from the player's current
	/// dispatch list instead of an argument. The remaining arguments shift down by one: 0 NPC
	/// entity ID, 1 target entity IDs, 2 canEscape, 3 continueOnDefeat.
	/// </summary>
	private FunctionReturnData BattleForKillDefault(CustomFunction function, Context context)
    {
		List<int> dispatchedChrIDs = ListPool<int>.Get();
		List<int> targetChrIDs = ListPool<int>.Get();

		// Copies the user data's DispatchedChrIDList into the pooled list, so TryPrepareBattle
		// receives a separate list, not the stored one.
		dispatchedChrIDs.AddRange(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList);

		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string npcEntityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		if (arg1.ObjectValue is List<string> entityIDs)
		{
			foreach (string entityID in entityIDs)
			{
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
				if (entityData != null)
					targetChrIDs.Add(entityData.TargetID);
			}
		}
		RecycleReturnData(arg1);

		FunctionReturnData arg2 = function.GetArg(2).GetValue(context);
		bool canEscape = arg2.BoolValue;
		RecycleReturnData(arg2);

		FunctionReturnData arg3 = function.GetArg(3).GetValue(context);
		bool continueOnDefeat = arg3.BoolValue;
		RecycleReturnData(arg3);

		BattleSettings settings = BattleSettings.None;
		if (!canEscape)
			settings |= BattleSettings.DisallowEscape;

		if (!continueOnDefeat)
			settings |= BattleSettings.ContinueOnDefeat;

		BattleManager.Instance.TryPrepareBattle(BattleType.Kill, context.CurModID, npcEntityID, settings, dispatchedChrIDs, targetChrIDs);

		ListPool<int>.Recycle(dispatchedChrIDs);
		ListPool<int>.Recycle(targetChrIDs);
		return null;
	}

	/// <summary>
	/// Takes the same five arguments as BattleForKill. The only difference is that the settings
	/// start from DisallowAssist instead of None, so that flag is always set here.
	/// </summary>
	private FunctionReturnData BattleForKillWithoutAssistant(CustomFunction function, Context context)
    {
		List<int> dispatchedChrIDs = ListPool<int>.Get();
		List<int> targetChrIDs = ListPool<int>.Get();

		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string npcEntityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		if (arg1.ObjectValue is List<int> list)
			dispatchedChrIDs.AddRange(list);
		RecycleReturnData(arg1);

		FunctionReturnData arg2 = function.GetArg(2).GetValue(context);
		if (arg2.ObjectValue is List<string> entityIDs)
		{
			foreach (string entityID in entityIDs)
			{
				MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
				if (entityData != null)
					targetChrIDs.Add(entityData.TargetID);
			}
		}
		RecycleReturnData(arg2);

		FunctionReturnData arg3 = function.GetArg(3).GetValue(context);
		bool canEscape = arg3.BoolValue;
		RecycleReturnData(arg3);

		FunctionReturnData arg4 = function.GetArg(4).GetValue(context);
		bool continueOnDefeat = arg4.BoolValue;
		RecycleReturnData(arg4);

		// Escape and defeat flags are then ORed on top of DisallowAssist. With canEscape false and
		// continueOnDefeat true, this gives DisallowAssist | DisallowEscape.
		BattleSettings settings = BattleSettings.DisallowAssist;
		if (!canEscape)
			settings |= BattleSettings.DisallowEscape;

		if (!continueOnDefeat)
			settings |= BattleSettings.ContinueOnDefeat;

		BattleManager.Instance.TryPrepareBattle(BattleType.Kill, context.CurModID, npcEntityID, settings, dispatchedChrIDs, targetChrIDs);
		
		ListPool<int>.Recycle(dispatchedChrIDs);
		ListPool<int>.Recycle(targetChrIDs);
		return null;
	}

	/// <summary>
	/// Reads a character ID from argument 0 and passes it straight to
	/// BattleModel.TriggerProvokeBattle. Unlike the Kill battles, it builds no lists or settings
	/// here.
	/// </summary>
	private FunctionReturnData BattleForProvoke(CustomFunction function, Context context)
    {
		int chrID = GetArgIntValue(function, 0, context);
		SingletonMonoBehaviour<BattleModel>.Instance.TriggerProvokeBattle(chrID);
		return null;
	}

	/// <summary>
	/// Adds a target to the acting entity's current action, only during its pre-act state and only
	/// for martial or normal attack actions. A target already present is not added again, so results are
	/// never reset twice for the same target.
	/// </summary>
	private FunctionReturnData AddBattleActionTarget(CustomFunction function, Context context)
    {
		// The acting entity is found through BattleManager.CurrentEntityID; without a view for it,
		// for example outside a battle, the call does nothing.
		BattleEntityView curEntityView = BattleManager.Instance.GetEntityViewByID(BattleManager.Instance.CurrentEntityID);
		if(curEntityView == null)
			return null;

		if (!curEntityView.IsCurrentState<BattleEntityStatePreAct>())
			return null;

		// The entity is fetched by the same ID as the view and used without a null check.
		BattleEntity currentEntity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
		if (currentEntity.CurrentAction.ActionType != BattleActionType.Martial
			&& currentEntity.CurrentAction.ActionType != BattleActionType.Attack)
			return null;

		BattleEntity targetEntity = GetArgObjectValue<BattleEntity>(function, 0, context);
		if (targetEntity == null)
			return null;

		// Duplicates are detected by comparing IDs, not references, so a different BattleEntity
		// object with an ID already in Targets still counts as present.
		bool contain = false;
		foreach(BattleEntity entity in currentEntity.CurrentAction.Targets)
		{
			if(entity.ID == targetEntity.ID)
			{
				contain = true;
				break;
			}
		}
		
		if(!contain)
		{
			currentEntity.CurrentAction.Targets.Add(targetEntity);
			// The target is appended first and its result data, looked up by target ID, is then
			// reset, so the new target starts from cleared results for this action.
			currentEntity.GetResultData(targetEntity.ID).Reset();
		}

		return null;
	}

	/// <summary>
	/// Starts a one-on-one Compete battle. The dispatched list holds the single character from
	/// argument 1 and the target list holds the TargetID of the NPC entity from argument 2.
	/// Argument 0 is passed to TryPrepareBattle where the Kill battles pass the NPC entity ID.
	/// </summary>
	private FunctionReturnData BattleForCompete(CustomFunction function, Context context)
    {
		/* Arguments:
		 *	0: 战斗区域ID,
		 *	1: 我方匹配单位ID,
		 *	2: 对方匹配单位ID,
		 *	3: 失败结局能否逃跑,
		*/

		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string bvcKey = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		int dispatchedChrID = arg1.IntValue;
		RecycleReturnData(arg1);

		FunctionReturnData arg2 = function.GetArg(2).GetValue(context);
		string npcEntityID = arg2.ObjectValue as string;
		RecycleReturnData(arg2);

		FunctionReturnData arg3 = function.GetArg(3).GetValue(context);
		bool canEscape = arg3.BoolValue;
		RecycleReturnData(arg3);

		// If argument 2 does not resolve to a CharacterEntity, all four arguments have already
		// been read and recycled, but no battle is prepared.
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(npcEntityID) is CharacterEntity npcEntity)
		{
			// The lists live only inside these using blocks; the handles from ListPool.Block are
			// disposed when control leaves them, including by exception.
			using (ListPool<int>.Block(out List<int> dispatchedChrIDs))
			{
				using (ListPool<int>.Block(out List<int> targetChrIDs))
				{
					dispatchedChrIDs.Add(dispatchedChrID);
					targetChrIDs.Add(npcEntity.TargetID);

					// canEscape true gives None and false gives DisallowEscape; this battle type
					// has no defeat or assist options.
					BattleManager.Instance.TryPrepareBattle(BattleType.Compete,
						context.CurModID, bvcKey, canEscape ? BattleSettings.None : BattleSettings.DisallowEscape,
						dispatchedChrIDs, targetChrIDs);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Argument 0 is a bool passed to SetAssistant as place, and argument 1 is the entity ID.
	/// Entities that are missing, or whose Character target has joined a school, are ignored.
	/// GetTarget&lt;Character&gt;() is called on any entity type found.
	/// </summary>
	private FunctionReturnData SetAssistantEntity(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		bool place = arg0.BoolValue;
		RecycleReturnData(arg0);

		FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
		string entityID = arg1.ObjectValue as string;
		RecycleReturnData(arg1);

		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		if (entityData == null || entityData.GetTarget<Character>().IsJoinedSchool())
			return null;

		SingletonMonoBehaviour<MapEntityModel>.Instance.SetAssistant(entityID, place);
		return null;
	}

	/// <summary>
	/// Adds or removes one property on a character entity: argument 0 is the entity ID, 1 chooses
	/// add (true) or remove (false), and 2 is a script-side property number. Arguments 1 and 2 are
	/// evaluated only when the entity is a CharacterEntity.
	/// </summary>
	private FunctionReturnData SetCharacterEntityProperty(CustomFunction function, Context context)
    {
		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(GetArgObjectValue<string>(function, 0, context));
		if (entityData is CharacterEntity chrEntity)
		{
			bool shouldAdd = GetArgBoolValue(function, 1, context);
			int propVal = GetArgIntValue(function, 2, context);

			// The script number is translated through EntityPropertyConvertMap in the game data
			// before the cast to EntityProperty; a number with no entry changes nothing.
			if (!SingletonMonoBehaviour<MapEntityModel>.Instance.mGameData.EntityPropertyConvertMap.TryGetValue(propVal, out int realPropVal))
				return null;

			if (!shouldAdd)
				chrEntity.RemoveProperty((EntityProperty)realPropVal);
			else
				chrEntity.AddProperty((EntityProperty)realPropVal);
		}
		
		return null;
	}

	/// <summary>
	/// Adds a custom item to a shop. The store must exist as a map entity and have ShopData, and
	/// argument 1 must name a known item; each failed check returns before the later arguments are
	/// evaluated.
	/// </summary>
	private FunctionReturnData AddShopItem(CustomFunction function, Context context)
    {
		string storeID = GetArgObjectValue<string>(function, 0, context);
		if (!SingletonMonoBehaviour<MapEntityModel>.Instance.TryGetEntityData(storeID, out MapEntityData _))
			return null;

		ShopData shopData = SingletonMonoBehaviour<ShopModel>.Instance.GetShopData(storeID);
		if (shopData == null)
			return null;

		string itemInfoID = GetArgObjectValue<string>(function, 1, context);
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo _))
			return null;

		// The probability is clamped into [0, 1], so 1.5 becomes 1 and -0.2 becomes 0.
		float probability = Mathf.Clamp(GetArgFloatValue(function, 2, context), 0f, 1f);
		// Season and quality are both shifted down by one, so an argument of 1 is stored as 0 and
		// an argument of 0 as -1. The amounts are stored as given, with no check that min does not
		// exceed max.
		int season = GetArgIntValue(function, 3, context) - 1;
		int minAmount = GetArgIntValue(function, 4, context);
		int maxAmount = GetArgIntValue(function, 5, context);
		int quality = GetArgIntValue(function, 6, context) - 1;

		// Dirty is set to true on every item built here before it goes to AddCustomShopItem
		// together with the shop data.
		ShopItem shopItem = new ShopItem()
		{
			InfoID = itemInfoID,
			Season = season,
			MinAmount = minAmount,
			MaxAmount = maxAmount,
			Probability = probability,
			Quality = quality,
			Dirty = true
		};

		SingletonMonoBehaviour<ShopModel>.Instance.AddCustomShopItem(storeID, shopData, shopItem);

		return null;
	}

	/// <summary>
	/// Adds trigger-created exchange goods with a fixed point price to a point store. Arguments: 0
	/// store ID, 1 item ID, 2 stock, 3 point cost, 4 and 5 min and max quality, 6 trigger ID, 7
	/// message. The store needs both entity info and point store info, and the item must exist.
	/// </summary>
	private FunctionReturnData AddExchangeGoods_NumericPoint(CustomFunction function, Context context)
    {
		string storeID = GetArgObjectValue<string>(function, 0, context);
		
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(storeID) == null)
			return null;

		if (SingletonMonoBehaviour<PointStoreModel>.Instance.GetStoreInfo(storeID) == null)
			return null;

		string itemInfoID = GetArgObjectValue<string>(function, 1, context);
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo _))
			return null;

		// AddStoreData is reached only after all three checks pass, and its return value is the
		// store data that receives the goods.
		PointStoreData pointStoreData = SingletonMonoBehaviour<PointStoreModel>.Instance.AddStoreData(storeID);

		int stock = GetArgIntValue(function, 2, context);
		int point = GetArgIntValue(function, 3, context);
		int minQuality = GetArgIntValue(function, 4, context);
		int maxQuality = GetArgIntValue(function, 5, context);

		string triggerID = GetArgObjectValue<string>(function, 6, context);
		string msg = GetArgObjectValue<string>(function, 7, context);

		// Only the minimum is adjusted: with min 4 and max 2 both end up at 2, and max is never
		// raised.
		if (minQuality > maxQuality)
			minQuality = maxQuality;

		ExchangeGoods exchangeGoods = new ExchangeGoods()
		{
			CreateByTrigger = true,
			ItemInfoID = itemInfoID,
			Stock = stock,
			Point = point,
			MinQuality = minQuality,
			MaxQuality = maxQuality,
			TriggerID = triggerID,
			Msg = msg
		};

		pointStoreData.AddExchangeGoods(exchangeGoods);

		return null;
	}

	/// <summary>
	/// Same as AddExchangeGoods_NumericPoint except that argument 3 is a formula string. It is
	/// stored in PointFormula, and Point is not set.
	/// </summary>
	private FunctionReturnData AddExchangeGoods_FormularPoint(CustomFunction function, Context context)
    {
		string storeID = GetArgObjectValue<string>(function, 0, context);
	
		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(storeID) == null)
			return null;

		if (SingletonMonoBehaviour<PointStoreModel>.Instance.GetStoreInfo(storeID) == null)
			return null;

		string itemInfoID = GetArgObjectValue<string>(function, 1, context);
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo _))
			return null;

		PointStoreData pointStoreData = SingletonMonoBehaviour<PointStoreModel>.Instance.AddStoreData(storeID);

		int stock = GetArgIntValue(function, 2, context);
		string pointFormula = GetArgObjectValue<string>(function, 3, context);
		int minQuality = GetArgIntValue(function, 4, context);
		int maxQuality = GetArgIntValue(function, 5, context);

		string triggerID = GetArgObjectValue<string>(function, 6, context);
		string msg = GetArgObjectValue<string>(function, 7, context);

		// Same min/max adjustment as the numeric variant: min is pulled down to max when it is
		// larger.
		if (minQuality > maxQuality)
			minQuality = maxQuality;

		ExchangeGoods exchangeGoods = new ExchangeGoods()
		{
			CreateByTrigger = true,
			ItemInfoID = itemInfoID,
			Stock = stock,
			PointFormula = pointFormula,
			MinQuality = minQuality,
			MaxQuality = maxQuality,
			TriggerID = triggerID,
			Msg = msg
		};

		pointStoreData.AddExchangeGoods(exchangeGoods);

		return null;
	}

	/// <summary>
	/// Same as AddExchangeGoods_NumericPoint, but takes only six arguments; TriggerID and Msg are
	/// not read and keep their defaults on the new ExchangeGoods.
	/// </summary>
	private FunctionReturnData AddExchangeGoodsUnconditional_NumericPoint(CustomFunction function, Context context)
    {
		string storeID = GetArgObjectValue<string>(function, 0, context);

		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(storeID) == null)
			return null;

		if (SingletonMonoBehaviour<PointStoreModel>.Instance.GetStoreInfo(storeID) == null)
			return null;

		string itemInfoID = GetArgObjectValue<string>(function, 1, context);
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo _))
			return null;

		PointStoreData pointStoreData = SingletonMonoBehaviour<PointStoreModel>.Instance.AddStoreData(storeID);

		int stock = GetArgIntValue(function, 2, context);
		int point = GetArgIntValue(function, 3, context);
		int minQuality = GetArgIntValue(function, 4, context);
		int maxQuality = GetArgIntValue(function, 5, context);

		// The quality range is adjusted before the goods are built, exactly as in the triggered
		// variants.
		if (minQuality > maxQuality)
			minQuality = maxQuality;

		ExchangeGoods exchangeGoods = new ExchangeGoods()
		{
			CreateByTrigger = true,
			ItemInfoID = itemInfoID,
			Stock = stock,
			Point = point,
			MinQuality = minQuality,
			MaxQuality = maxQuality
		};

		pointStoreData.AddExchangeGoods(exchangeGoods);

		return null;
	}

	/// <summary>
	/// Formula-priced goods without trigger ID or message: argument 3 becomes PointFormula, and
	/// only arguments 0 to 5 are read.
	/// </summary>
	private FunctionReturnData AddExchangeGoodsUnconditional_FormularPoint(CustomFunction function, Context context)
    {
		string storeID = GetArgObjectValue<string>(function, 0, context);

		if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(storeID) == null)
			return null;

		if (SingletonMonoBehaviour<PointStoreModel>.Instance.GetStoreInfo(storeID) == null)
			return null;

		string itemInfoID = GetArgObjectValue<string>(function, 1, context);
		if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out ItemInfo _))
			return null;

		PointStoreData pointStoreData = SingletonMonoBehaviour<PointStoreModel>.Instance.AddStoreData(storeID);

		int stock = GetArgIntValue(function, 2, context);
		string pointFormula = GetArgObjectValue<string>(function, 3, context);
		int minQuality = GetArgIntValue(function, 4, context);
		int maxQuality = GetArgIntValue(function, 5, context);

		if (minQuality > maxQuality)
			minQuality = maxQuality;

		ExchangeGoods exchangeGoods = new ExchangeGoods()
		{
			CreateByTrigger = true,
			ItemInfoID = itemInfoID,
			Stock = stock,
			PointFormula = pointFormula,
			MinQuality = minQuality,
			MaxQuality = maxQuality
		};

		// CreateByTrigger is still set to true here, as in all four exchange-goods functions.
		pointStoreData.AddExchangeGoods(exchangeGoods);

		return null;
	}

	/// <summary>
	/// Passes the entity ID to AllianceModel.EntityBetray only when the entity exists and
	/// GetEntityType reports Character; other types are ignored.
	/// </summary>
	private FunctionReturnData CharacterEntityBetrayAlliance(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string entityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
			SingletonMonoBehaviour<AllianceModel>.Instance.EntityBetray(entityID);

		return null;
	}

    #region 地图实体相关

    /// <summary>
    /// Sets one temporary value on an entity: argument 1 is cast to an EntityTempValue key and
    /// argument 2 is the int value. Both are evaluated only when the entity from argument 0 exists.
    /// </summary>
    private FunctionReturnData SetEntityTempValue(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string entityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		if(entity != null)
		{
			FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
			EntityTempValue key = (EntityTempValue)arg1.IntValue;
			RecycleReturnData(arg1);

			FunctionReturnData arg2 = function.GetArg(2).GetValue(context);
			int value = arg2.IntValue;
			RecycleReturnData(arg2);

			entity.SetTemporaryValue(key, value);
		}

		return null;
	}

	/// <summary>
	/// Argument 1 is a delay in quarters that is turned into an absolute time: with TotalQuarters
	/// at 100 and a value of 8, DestructTime becomes 108. A value of zero or less changes nothing
	/// and does not clear an existing DestructTime.
	/// </summary>
	private FunctionReturnData SetEntityDestructTime(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string entityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		if (entity != null)
		{
			FunctionReturnData arg2 = function.GetArg(1).GetValue(context);
			int value = arg2.IntValue;
			RecycleReturnData(arg2);

			if(value > 0)
				entity.SetTemporaryValue(EntityTempValue.DestructTime, value + SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters);
		}

		return null;
	}

	/// <summary>
	/// Removes the temporary value whose key is argument 1, cast to EntityTempValue. The key is
	/// read only when the entity from argument 0 exists.
	/// </summary>
	private FunctionReturnData RemoveEntityTempValue(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string entityID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
		if (entity != null)
		{
			FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
			EntityTempValue key = (EntityTempValue)arg1.IntValue;
			RecycleReturnData(arg1);

			entity.RemoveTemporaryValue(key);
		}

		return null;
	}
    #endregion

    #region 传送

    /// <summary>
    /// Moves the player at once to the region named by argument 0, split into map and region keys.
    /// An ID that TrySplitMapRegion cannot split is ignored.
    /// </summary>
    private FunctionReturnData Teleport(CustomFunction function, Context context)
    {
		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string regionID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		if(TrySplitMapRegion(regionID, out string mapKey, out string regionKey))
			SingletonMonoBehaviour<MapModel>.Instance.MoveTo(mapKey, regionKey, true, true);

		return null;
	}

	/// <summary>
	/// Schedules a teleport to the region in argument 0 after argument 1 quarters. While the player
	/// already has the Teleporting state, the call returns before reading any argument, so no
	/// second teleport is requested.
	/// </summary>
	private FunctionReturnData DelayedTeleport(CustomFunction function, Context context)
    {
		if (SingletonMonoBehaviour<MapModel>.Instance.HasState(MapPlayerState.Teleporting))
			return null;

		FunctionReturnData arg0 = function.GetArg(0).GetValue(context);
		string regionID = arg0.ObjectValue as string;
		RecycleReturnData(arg0);

		if(TrySplitMapRegion(regionID, out string mapKey, out string regionKey))
		{
			// The delay is read only after the region ID has been split successfully; otherwise
			// argument 1 is never evaluated.
			FunctionReturnData arg1 = function.GetArg(1).GetValue(context);
			int quarterTime = arg1.IntValue;
			RecycleReturnData(arg1);

			SingletonMonoBehaviour<MapModel>.Instance.DelayedTeleport(mapKey, regionKey, quarterTime);
		}

		return null;
	}

	#endregion
}
